/*
 * Builds messages from resource strings: the one- and two-argument overloads wrap their strings in
 * an ArrayList for the list overload, which fetches the template and fills its placeholders with
 * String.Format.
 */
using System;
using System.Resources;
using System.Collections;
using System.Text;

namespace Beldavia.DexterraAdapter.BeldaviaV3Server
{
    public class ServerResources
    {
        private ResourceManager _resourceManager;

        public ServerResources()
        {
            // Lookup is keyed on the runtime type, so a derived class reads its own resource set.
            _resourceManager = new ResourceManager(this.GetType());
        }

        public string ConstructMessage(string resourceID, ArrayList args)
        {
            string TmpMsg = GetResourceString(resourceID);

            // With no args or an empty template, the template is returned unformatted and its
            // braces are left as written.
            if (args != null && args.Count > 0 && TmpMsg.Length > 0)
            {
                object[] Vars = (object[])args.ToArray(typeof(object));
                return String.Format(TmpMsg, Vars);
            }
            else 
            {
                return TmpMsg;
            }
        }

        public string ConstructMessage(string resourceID, string arg)
        {
            ArrayList alArgs = new ArrayList(1);
            alArgs.Add(arg);
            return ConstructMessage(resourceID, alArgs);
        }

        public string ConstructMessage(string resourceID, string arg1, string arg2)
        {
            ArrayList alArgs = new ArrayList(2);
            alArgs.Add(arg1);
            alArgs.Add(arg2);
            return ConstructMessage(resourceID, alArgs);
        }

        public string GetResourceString(string resourceID)
        {
            string sResourceString = _resourceManager.GetString(resourceID);

            // A missing key yields String.Empty instead of null, so ConstructMessage can read
            // Length safely.
            if (sResourceString == null)
            {
                return String.Empty;
            }
            else
            {
                return sResourceString;
            }
        }
    }
}
