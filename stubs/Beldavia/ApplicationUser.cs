// Stand-in for the Beldavia V3 client API: logging in. The datasource is the path of the SQLite file.
using System;
using System.IO;
using Beldavia.Core.Internals;
using Beldavia.Core.Proxies;

namespace Beldavia.Core.Security.ApplicationUser
{
    public class ApplicationUser
    {
        private ApplicationUser(string datasource)
        {
            Datasource = datasource;
        }

        internal string Datasource { get; private set; }

        public static ApplicationUser Login(BeldaviaEndPoint endPoint, string datasource, string userID, string password)
        {
            if (endPoint.ApplicationServer != string.Empty)
            {
                throw new BeldaviaException("Unknown application server: " + endPoint.ApplicationServer);
            }
            if (!File.Exists(datasource))
            {
                throw new BeldaviaException("Unknown datasource: " + datasource);
            }
            ApplicationUser user = new ApplicationUser(datasource);
            if (Database.Select(user, "SELECT USER_ID FROM MI_USERS WHERE USER_ID = @0 AND USER_PASSWORD = @1", userID, password).Count == 0)
            {
                throw new BeldaviaException("Invalid user ID or password.");
            }
            return user;
        }
    }
}
