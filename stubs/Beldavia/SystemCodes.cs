// Stand-in for the Beldavia V3 client API: system code tables, read from MI_SYSTEM_CODES, and the
// references between codes of two tables (MI_SYSTEM_CODE_REFS), followed both ways.
using System;
using System.Collections.Generic;
using System.Linq;
using Beldavia.Core.Internals;
using Beldavia.Core.Security.ApplicationUser;
using Beldavia.Core.SystemCodes.DataClasses;

namespace Beldavia.Core.SystemCodes
{
    public class SystemCodeReader
    {
        private SystemCodeReader()
        {
        }

        public SystemCodeTableCollection Tables { get; private set; }

        public static SystemCodeReader CreateInstance(ApplicationUser user)
        {
            SystemCodeReader reader = new SystemCodeReader { Tables = new SystemCodeTableCollection() };
            Dictionary<long, SystemCode> codes = new Dictionary<long, SystemCode>();
            foreach (object[] row in Database.Select(user, "SELECT SYCD_KEY, SYCD_TABLE_ID, SYCD_ID, SYCD_DISPLAY_ID, SYCD_DESCRIPTION, " +
                "SYCD_DEFAULT_DESCRIPTION, SYCD_IS_DEFAULT, SYCD_SEQUENCE_NUMBER, SYCD_STATUS FROM MI_SYSTEM_CODES ORDER BY SYCD_TABLE_ID, SYCD_SEQUENCE_NUMBER"))
            {
                SystemCode code = new SystemCode
                {
                    Key = Convert.ToInt64(row[0]), TableID = row[1].ToString(), Value = row[2].ToString(), DisplayValue = row[3].ToString(),
                    Description = row[4].ToString(), DefaultDescription = row[5].ToString(), IsDefault = Convert.ToBoolean(row[6]),
                    SequenceNumber = Convert.ToInt32(row[7]), Status = row[8].ToString()
                };
                codes[code.Key] = code;
                if (reader.Tables[code.TableID] == null)
                {
                    reader.Tables.Add(new SystemCodeTable { ID = code.TableID });
                }
                reader.Tables[code.TableID].Codes.Add(code);
            }
            foreach (object[] row in Database.Select(user, "SELECT SYCD_KEY, REF_SYCD_KEY FROM MI_SYSTEM_CODE_REFS"))
            {
                SystemCode code = codes[Convert.ToInt64(row[0])], reference = codes[Convert.ToInt64(row[1])];
                code.References.Add(reference);
                reference.References.Add(code);
            }
            return reader;
        }
    }
}

namespace Beldavia.Core.SystemCodes.DataClasses
{
    public enum SystemCodeProperty { ID, DisplayValue }

    public class SystemCodeTableCollection : List<SystemCodeTable>
    {
        public SystemCodeTable this[string id]
        {
            get { return Find(t => t.ID == id); }
        }
    }

    public class SystemCodeTable
    {
        public string ID { get; internal set; }
        public SystemCodeCollection Codes { get; } = new SystemCodeCollection();
    }

    public class SystemCodeCollection : List<SystemCode>
    {
        public new SystemCode this[int index]
        {
            get { return base[index]; }
        }

        public SystemCode this[long key]
        {
            get { return Find(c => c.Key == key); }
        }

        public SystemCodeCollection Find(SystemCodeProperty property, string value, bool ignoreCase)
        {
            SystemCodeCollection found = new SystemCodeCollection();
            found.AddRange(FindAll(c => string.Compare(c.Get(property), value, ignoreCase) == 0));
            return found;
        }

        public SystemCodeCollection Sort(SystemCodeProperty property, bool ascending, bool ignoreCase)
        {
            StringComparer comparer = ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;
            SystemCodeCollection sorted = new SystemCodeCollection();
            sorted.AddRange(ascending ? this.OrderBy(c => c.Get(property), comparer) : this.OrderByDescending(c => c.Get(property), comparer));
            return sorted;
        }
    }

    public class ReferencedSystemCodeCollection : SystemCodeCollection
    {
    }

    public class SystemCode
    {
        public long Key { get; internal set; }
        public string TableID { get; internal set; }
        public string Value { get; internal set; }
        public string DisplayValue { get; internal set; }
        public string Description { get; internal set; }
        public string DefaultDescription { get; internal set; }
        public bool IsDefault { get; internal set; }
        public int SequenceNumber { get; internal set; }
        public string Status { get; internal set; }
        public bool HasReferenceCodes { get { return References.Count > 0; } }

        internal List<SystemCode> References { get; } = new List<SystemCode>();

        internal string Get(SystemCodeProperty property)
        {
            return property == SystemCodeProperty.ID ? Value : DisplayValue;
        }

        public ReferencedSystemCodeCollection GetReferenceCodes()
        {
            ReferencedSystemCodeCollection codes = new ReferencedSystemCodeCollection();
            codes.AddRange(References);
            return codes;
        }

        public ReferencedSystemCodeCollection GetReferenceCodes(string tableID)
        {
            ReferencedSystemCodeCollection codes = new ReferencedSystemCodeCollection();
            codes.AddRange(References.Where(c => c.TableID == tableID));
            return codes;
        }
    }
}
