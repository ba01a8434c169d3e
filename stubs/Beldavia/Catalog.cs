// Stand-in for the Beldavia V3 client API: the catalog's folders (MI_FOLDERS) and stored queries
// (MI_CATALOG_ITEMS, MI_CTIT_QUERIES). Public folders are those whose path starts with "Public".
using System;
using System.Collections.Generic;
using Beldavia.Core.Internals;
using Beldavia.Core.Security.ApplicationUser;

namespace Beldavia.Core.Catalog.Manager
{
    public class CatalogManager
    {
        private readonly ApplicationUser _user;

        public CatalogManager(ApplicationUser user)
        {
            _user = user;
        }

        public FolderCollection PublicFolders
        {
            get
            {
                FolderCollection folders = new FolderCollection();
                foreach (object[] row in Database.Select(_user, "SELECT FLDR_KEY, FLDR_PATH FROM MI_FOLDERS WHERE FLDR_PATH LIKE 'Public%' ORDER BY FLDR_PATH"))
                {
                    folders.Add(new Folder { Key = Convert.ToInt64(row[0]), Path = row[1].ToString() });
                }
                return folders;
            }
        }

        /// <summary>Finds an item by its folder's path, '\', and its ID; null where there is none.</summary>
        public CatalogItem FindItemByPath(string path)
        {
            int split = path.LastIndexOf('\\');
            List<object[]> rows = Database.Select(_user, "SELECT Q.CTIT_QUERY_SOURCE FROM MI_FOLDERS F, MI_CATALOG_ITEMS CI " +
                "LEFT JOIN MI_CTIT_QUERIES Q ON Q.CTIT_KEY = CI.CTIT_KEY WHERE F.FLDR_KEY = CI.FLDR_KEY AND F.FLDR_PATH = @0 AND CI.CTIT_ID = @1",
                split < 0 ? string.Empty : path.Substring(0, split), path.Substring(split + 1));
            if (rows.Count == 0)
            {
                return null;
            }
            CatalogItem item = new CatalogItem();
            if (rows[0][0] != DBNull.Value)
            {
                item.Properties.Add(new CatalogItemProperty { Name = "Query Source", Value = rows[0][0] });
            }
            return item;
        }
    }

    public class FolderCollection : List<Folder>
    {
    }

    public class Folder
    {
        public long Key { get; internal set; }
        public string Path { get; internal set; }
    }

    public class CatalogItem
    {
        public CatalogItemProperties Properties { get; } = new CatalogItemProperties();
    }

    public class CatalogItemProperties : List<CatalogItemProperty>
    {
        public CatalogItemProperty FindItem(string name)
        {
            return Find(p => p.Name == name);
        }
    }

    public class CatalogItemProperty
    {
        internal string Name { get; set; }
        public object Value { get; internal set; }
    }
}
