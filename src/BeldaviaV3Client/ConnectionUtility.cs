using System.Xml.Serialization;

namespace Beldavia.DexterraAdapter.BeldaviaV3Client
{
	/// <summary>
	/// Summary description for ConnectionUtility.
	/// </summary>
	[XmlRoot(ElementName="ConnectionUtility", IsNullable=true)]
	public class ConnectionUtility
	{
		private const string	LOCAL_HOST			=	"<local host>";
		private string			_userID				=	string.Empty;
		private string			_password			=	string.Empty;
		private string			_datasource			=	string.Empty;
		private string			_appServer			=	string.Empty;

		public ConnectionUtility()
		{
		}

		/// <summary>
		/// Gets the UserID.
		/// </summary>
		public string UserID {get{return _userID;}set{_userID=value;}}
		/// <summary>
		/// Gets the Password.
		/// </summary>
		public string Password {get{return _password;}set{_password=value;}}
		/// <summary>
		/// Gets the Datasource.
		/// </summary>
		public string Datasource {get{return _datasource;}set{_datasource=value;}}
		/// <summary>
		/// Gets the Application Server.
		/// </summary>
		public string ApplicationServer {get{if(_appServer==LOCAL_HOST){return string.Empty;}else{return _appServer;}}set{if(value==LOCAL_HOST){_appServer=string.Empty;}else{_appServer=value;}}}
	}
}
