// Stand-in for the Beldavia V3 client API: units of measure and their conversion sets, read from MI_UOM_CONVERSIONS.
using System;
using System.Collections.Generic;
using Beldavia.Core.Internals;
using Beldavia.Core.Security.ApplicationUser;

namespace Beldavia.Core.Uom
{
    public class UomReader
    {
        private UomReader()
        {
        }

        public UomConversionSetCollection ConversionSets { get; private set; }

        public static UomReader CreateInstance(ApplicationUser user)
        {
            UomReader reader = new UomReader { ConversionSets = new UomConversionSetCollection() };
            foreach (object[] row in Database.Select(user, "SELECT UOM_CONV_KEY, UOM_SET_ID, UOM_FROM_ID, UOM_TO_ID, UOM_BASE, UOM_NUMERATOR, " +
                "UOM_DENOMINATOR, UOM_OFFSET FROM MI_UOM_CONVERSIONS ORDER BY UOM_SET_ID, UOM_CONV_KEY"))
            {
                string setID = row[1].ToString();
                if (reader.ConversionSets[setID] == null)
                {
                    reader.ConversionSets.Add(new UomConversionSet { ID = setID });
                }
                reader.ConversionSets[setID].Entries.Add(new UomConversionSetEntry
                {
                    Conversion = new UomConversion
                    {
                        Key = Convert.ToInt64(row[0]), From = new UnitOfMeasure(row[2].ToString()), To = new UnitOfMeasure(row[3].ToString()),
                        Base = Convert.ToDouble(row[4]), Numerator = Convert.ToDouble(row[5]), Denominator = Convert.ToDouble(row[6]), Offset = Convert.ToDouble(row[7])
                    }
                });
            }
            return reader;
        }
    }

    public class UnitOfMeasure
    {
        internal UnitOfMeasure(string id)
        {
            ID = id;
        }

        public string ID { get; private set; }
    }

    public class UomConversionSetCollection : List<UomConversionSet>
    {
        public UomConversionSet this[string id]
        {
            get { return Find(s => s.ID == id); }
        }
    }

    public class UomConversionSet
    {
        public string ID { get; internal set; }
        public List<UomConversionSetEntry> Entries { get; } = new List<UomConversionSetEntry>();
    }

    public class UomConversionSetEntry
    {
        public UomConversion Conversion { get; internal set; }
    }

    public class UomConversion
    {
        public long Key { get; internal set; }
        public UnitOfMeasure From { get; internal set; }
        public UnitOfMeasure To { get; internal set; }
        public double Base { get; internal set; }
        public double Numerator { get; internal set; }
        public double Denominator { get; internal set; }
        public double Offset { get; internal set; }
    }
}
