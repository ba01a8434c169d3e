/*
 * Holds the Beldavia-side description of one mapped field: its identifier, the field it is based
 * on, its owning family and family type, its data type and length. It also carries a special-field
 * flag and a position within a count of repeated "many" values. A new instance describes a
 * single-valued string field of an entity family with length -1, position 0 and count 1. The
 * constructor reassigns the same values the field initializers already set, so the defaults are
 * the same either way. Every property is a plain get/set with no validation.
 */
using System;

using Beldavia.Core.DataManager;
using Beldavia.Core.Internals;

namespace Beldavia.DexterraAdapter.BeldaviaV3Server
{
    public class BeldaviaField
    {
        /// <summary>
        /// These are the same family-type strings the adapter matches on; FamilyType starts as the
        /// entity value.
        /// </summary>
        private const string TYPE_ENTITY_FAMILIES = "TYPE_ENTITY_FAMILIES";
        private const string TYPE_RELATIONSHIP_FAMILIES = "TYPE_RELATIONSHIP_FAMILIES";

        private Boolean _isSpecialField = false;
        /// <summary>
        /// Position 0 with ManyCount 1 is the single-valued default; no property checks that the
        /// position stays below the count.
        /// </summary>
        private int _manyPosition = 0;
        private int _manyCount = 1;
        private Identifier _beldaviaField = new Identifier();
        private Identifier _beldaviaBasedOnField = new Identifier();
        private Identifier _beldaviaFamily = new Identifier();
        private string _beldaviaFamilyType = TYPE_ENTITY_FAMILIES;

        private DataType _fieldDataType = DataType.String;
        /// <summary>
        /// The length stays -1 until a caller assigns one.
        /// </summary>
        private int _fieldLength = -1;

        public BeldaviaField()
        {
            _beldaviaField = new Identifier();
            _beldaviaBasedOnField = new Identifier();
            _beldaviaFamily = new Identifier();
            _beldaviaFamilyType = TYPE_ENTITY_FAMILIES;

            _fieldDataType = DataType.String;
            _fieldLength = -1;
            _isSpecialField = false;
            _manyPosition = 0;
            _manyCount = 1;
        }

        public int ManyPosition
        {
            get { return _manyPosition; }
            set { _manyPosition = value; }
        }

        /// <summary>
        /// Represents the number of "many" fields
        /// </summary>
        public int ManyCount
        {
            get { return _manyCount; }
            set { _manyCount = value; }
        }

        public Identifier Field
        {
            get { return _beldaviaField; }
            set { _beldaviaField = value; }
        }

        public Identifier BasedOnField
        {
            get { return _beldaviaBasedOnField; }
            set { _beldaviaBasedOnField = value; }
        }

        public Identifier Family
        {
            get { return _beldaviaFamily; }
            set { _beldaviaFamily = value; }
        }

        public string FamilyType
        {
            get { return _beldaviaFamilyType; }
            set { _beldaviaFamilyType = value; }
        }


        public DataType FieldDataType
        {
            get { return _fieldDataType; }
            set { _fieldDataType = value; }
        }

        public Boolean IsSpecialField
        {
            get { return _isSpecialField; }
            set { _isSpecialField = value; }
        }

        public int Length
        {
            get { return _fieldLength; }
            set { _fieldLength = value; }
        }
    }
}
