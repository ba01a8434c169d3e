/*
 * Holds the folder key and ID together with the item key and ID, built from loosely typed values
 * such as DataRow cells. Any null or DBNull argument leaves its key at 0 or its ID empty. Non-null
 * keys go through Convert.ToInt64, which throws on values that cannot be converted, for example
 * the string "abc".
 */
using System;

namespace Beldavia.DexterraAdapter.BeldaviaV3Server
{
    public class CatalogItemContent
    {
        public long FolderKey;
        public string FolderID = String.Empty;
        public long ItemKey;
        public string ItemID = String.Empty;

        public CatalogItemContent(Object folderKey, Object folderID, Object itemKey, Object itemID)
        {
            if (folderKey != null && folderKey != DBNull.Value)
            {
                FolderKey = Convert.ToInt64(folderKey);
            }
            if (folderID != null && folderID != DBNull.Value)
            {
                FolderID = folderID.ToString();
            }
            if (itemKey != null && itemKey != DBNull.Value)
            {
                ItemKey = Convert.ToInt64(itemKey);
            }
            if (itemID != null && itemID != DBNull.Value)
            {
                ItemID = itemID.ToString();
            }
        }
    }
}
