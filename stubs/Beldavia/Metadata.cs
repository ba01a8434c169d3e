// Stand-in for the Beldavia V3 client API: family and field metadata, read from MI_FAMILIES and MI_FIELDS.
using System;
using System.Collections.Generic;
using Beldavia.Core.Internals;
using Beldavia.Core.Security.ApplicationUser;

namespace Beldavia.Core.Metadata
{
    public class MetadataReader
    {
        private MetadataReader()
        {
        }

        public FamilyCollection EntityFamilies { get; private set; }
        public FamilyCollection RelationshipFamilies { get; private set; }

        public static MetadataReader CreateInstance(ApplicationUser user)
        {
            MetadataReader reader = new MetadataReader { EntityFamilies = new FamilyCollection(), RelationshipFamilies = new FamilyCollection() };
            foreach (object[] row in Database.Select(user, "SELECT FMLY_KEY, FMLY_ID, FMLY_CAPTION, FMLY_IS_RELATIONSHIP FROM MI_FAMILIES ORDER BY FMLY_KEY"))
            {
                bool isRelationship = Convert.ToBoolean(row[3]);
                Family family = isRelationship ? new RelationshipFamily() : new Family();
                family.Key = Convert.ToInt64(row[0]);
                family.ID = row[1].ToString();
                family.Caption = row[2].ToString();
                (isRelationship ? reader.RelationshipFamilies : reader.EntityFamilies).Add(family);
                foreach (object[] f in Database.Select(user, "SELECT FLD_KEY, FLD_ID, FLD_CAPTION, FLD_DATA_TYPE, FLD_LENGTH, FLD_SEQ, " +
                    "FLD_MAX_VALUES, FLD_VALIDATION_TEXT, FLD_HELP_TEXT, FLD_IS_ID, FLD_IS_HTML, FLD_IS_SYSTEM, FLD_IS_CALCULATED, " +
                    "FLD_IS_DISABLED, FLD_IS_REQUIRED, FLD_PICKLIST, FLD_UOM FROM MI_FIELDS WHERE FMLY_KEY = @0 ORDER BY FLD_SEQ", family.Key))
                {
                    family.Fields.Add(new Field
                    {
                        Key = Convert.ToInt64(f[0]), ID = f[1].ToString(), Caption = f[2].ToString(),
                        DataType = (DataType)Enum.Parse(typeof(DataType), f[3].ToString()), Length = Convert.ToInt32(f[4]),
                        SequenceNumber = Convert.ToInt32(f[5]), MaxNumberOfValues = Convert.ToInt32(f[6]),
                        ValidationText = f[7].ToString(), HelpText = f[8].ToString(), IsIDField = Convert.ToBoolean(f[9]),
                        IsHtmlField = Convert.ToBoolean(f[10]), IsSystemField = Convert.ToBoolean(f[11]), IsCalculated = Convert.ToBoolean(f[12]),
                        IsDisabled = Convert.ToBoolean(f[13]), IsRequired = Convert.ToBoolean(f[14]),
                        PickList = f[15] as string, UnitOfMeasure = f[16] as string, Family = family
                    });
                }
            }
            return reader;
        }

        internal Family FindFamily(long key)
        {
            Family family = EntityFamilies.Find(f => f.Key == key) ?? RelationshipFamilies.Find(f => f.Key == key);
            if (family == null)
            {
                throw new BeldaviaException("Unknown family key: " + key);
            }
            return family;
        }
    }

    public class FamilyCollection : List<Family>
    {
        public Family FindItem(string id)
        {
            return Find(f => f.ID == id);
        }
    }

    public class Family
    {
        public long Key { get; internal set; }
        public string ID { get; internal set; }
        public string Caption { get; internal set; }
        public FieldCollection Fields { get; } = new FieldCollection();
    }

    public class RelationshipFamily : Family
    {
    }

    public class FieldCollection : List<Field>
    {
    }

    public class Field
    {
        internal long Key { get; set; }
        public string ID { get; internal set; }
        public string Caption { get; internal set; }
        public DataType DataType { get; internal set; }
        public int Length { get; internal set; }
        public int SequenceNumber { get; internal set; }
        public int MaxNumberOfValues { get; internal set; }
        public string ValidationText { get; internal set; }
        public string HelpText { get; internal set; }
        public bool IsIDField { get; internal set; }
        public bool IsHtmlField { get; internal set; }
        public bool IsSystemField { get; internal set; }
        public bool IsCalculated { get; internal set; }
        public Family Family { get; internal set; }
        internal bool IsDisabled { get; set; }
        internal bool IsRequired { get; set; }
        internal string PickList { get; set; }
        internal string UnitOfMeasure { get; set; }
    }
}
