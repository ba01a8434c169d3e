/*
 * Holds connection settings as XML-serializable strings: user ID, password, data source and
 * application server. Each starts empty. ApplicationServer treats the "<local host>" placeholder
 * as an empty string, so a stored or read value never equals the placeholder.
 */
using System;
using System.Xml.Serialization;

using Dexterra.Server.Adapter;
using Dexterra.Server.MetaData;

namespace Beldavia.DexterraAdapter.BeldaviaV3Server
{
    [XmlRoot(ElementName = "ConnectionUtility", IsNullable = true)]
    public class ConnectionUtility
    {
        /// <summary>
        /// Placeholder text that ApplicationServer converts to an empty string.
        /// </summary>
        private const string LOCAL_HOST = "<local host>";
        private string _userID = String.Empty;
        private string _password = String.Empty;
        private string _datasource = String.Empty;
        private string _appServer = String.Empty;

        public ConnectionUtility()
        {
        }

        public string UserID
        {
            get { return _userID; }
            set { _userID = value; }
        }

        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        public string Datasource
        {
            get { return _datasource; }
            set { _datasource = value; }
        }

        public string ApplicationServer
        {
            get
            {
                if (_appServer == LOCAL_HOST)
                    return String.Empty;
                return _appServer;
            }
            set
            {
                // For example, setting "<local host>" stores "" and reading gives ""; any other
                // value, null included, is stored unchanged.
                if (value == LOCAL_HOST)
                    _appServer = String.Empty;
                else
                    _appServer = value;
            }
        }
    }
}
