using System;
using System.Collections;
using System.Resources;

namespace Beldavia.DexterraAdapter.BeldaviaV3Client
{
	/// <summary>
	/// Util class for reading resource strings.
	/// </summary>
	public class ClientResources
	{
		private ResourceManager	_resourceManager;

		/// <summary>
		/// Constructor
		/// </summary>
		public ClientResources()
		{
			_resourceManager	=	new ResourceManager(this.GetType());
		}

        public string ConstructMessage(string resourceID, ArrayList args)
        {
            string errMsg = this.GetResourceString(resourceID);

            if (args != null && args.Count > 0 && errMsg.Length > 0)
            {
                return string.Format(errMsg, (object[])args.ToArray(typeof(Object)));
            }
            
              return errMsg;
        }
        

		/// <summary>
		/// Retrieves the IDS string resource for the given ID.
		/// </summary>
		/// <param name="resourceID">ID of the resource</param>
		/// <returns>The string resource</returns>
		public string GetResourceString(string resourceID)
		{
			string	strResource	=	_resourceManager.GetString(resourceID);

			if (strResource == null)
			{
				return string.Empty;
			}
			else
			{
				return strResource;
			}
		}
	}
}
