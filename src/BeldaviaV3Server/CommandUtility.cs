/*
 * Describes one adapter command as XML: the adapter deserializes a command's Definition.SourceText
 * into this type and branches on MetadataType. The public parameterless constructor and read/write
 * string properties are what XmlSerializer needs to round-trip it. Every backing field starts as
 * an empty string, so elements missing from the XML read back as empty. Only ReferenceTableID and
 * ReferenceCodeID turn an assigned null into an empty string; the other setters store null as
 * given.
 */
using System;
using System.Data;
using System.Xml.Serialization;
using Dexterra.Server.Adapter;
using Dexterra.Server.MetaData;

namespace Beldavia.DexterraAdapter.BeldaviaV3Server
{
    /// <summary>
    /// The XML root element must be named CommandUtility for deserialization to succeed.
    /// </summary>
    [XmlRoot(ElementName = "CommandUtility", IsNullable = true)]
    public class CommandUtility
    {
        private string _name = String.Empty;
        private string _commandType = String.Empty;
        private string _metadataType = String.Empty;
        private string _metadataID = String.Empty;
        private string _commandText = String.Empty;
        private string _clauses = String.Empty;
        private string _filtersXML = String.Empty;
        private string _columnsXML = String.Empty;
        private string _parametersXML = String.Empty;
        private string _referenceTableID = String.Empty;
        private string _referenceCodeID = String.Empty;

        public CommandUtility()
        {
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string CommandType
        {
            get { return _commandType; }
            set { _commandType = value; }
        }

        /// <summary>
        /// Compared by the adapter with the entity and relationship family strings to choose which
        /// Utility routine runs.
        /// </summary>
        public string MetadataType
        {
            get { return _metadataType; }
            set { _metadataType = value; }
        }

        /// <summary>
        /// Serialized under the property name MetadataObjectID, although the backing field is
        /// _metadataID.
        /// </summary>
        public string MetadataObjectID
        {
            get { return _metadataID; }
            set { _metadataID = value; }
        }

        public string ReferenceTableID
        {
            get { return _referenceTableID; }
            set 
            {
                // Keeps the getter from ever returning null, even when null is assigned directly
                // or through serialization.
                if (value == null)
                {
                    _referenceTableID = String.Empty; 
                }
                else
                {
                    _referenceTableID = value; 
                }
            }
        }

        public string ReferenceCodeID
        {
            get { return _referenceCodeID; }
            set 
            {
                if (value == null)
                {
                    _referenceCodeID = String.Empty;
                }
                else
                {
                    _referenceCodeID = value;
                }
            }
        }

        public string CommandText
        {
            get { return _commandText; }
            set { _commandText = value; }
        }

        public string Clauses
        {
            get { return _clauses; }
            set { _clauses = value; }
        }

        /// <summary>
        /// FiltersXML, ColumnsXML and ParametersXML carry nested XML as plain string text, not as
        /// parsed elements.
        /// </summary>
        public string FiltersXML
        {
            get { return _filtersXML; }
            set { _filtersXML = value; }
        }

        public string ColumnsXML
        {
            get { return _columnsXML; }
            set { _columnsXML = value; }
        }

        public string ParametersXML
        {
            get { return _parametersXML; }
            set { _parametersXML = value; }
        }
    }
}
