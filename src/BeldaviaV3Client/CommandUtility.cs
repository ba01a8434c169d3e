using System.Data;
using System.Data.SqlClient;
using System.Xml.Serialization;

namespace Beldavia.DexterraAdapter.BeldaviaV3Client
{
	/// <summary>
	/// Summary description for CommandUtility.
	/// </summary>
	[XmlRoot(ElementName="CommandUtility", IsNullable=true)]
	public class CommandUtility
	{
		private string	_name					=	string.Empty;
		private string	_commandType			=	string.Empty;
		private string	_metadataType			=	string.Empty;
		private string	_metadataID				=	string.Empty;
		private string	_commandText			=	string.Empty;
		private string	_clauses				=	string.Empty;
		private string	_filtersXML				=	string.Empty;
		private string	_columnsXML				=	string.Empty;
		private string	_parametersXML			=	string.Empty;
		private string	_referenceTableID		=	string.Empty;
		private string	_referenceCodeID		=	string.Empty;

		public CommandUtility()
		{
		}

		/// <summary>
		/// Gets the Name.
		/// </summary>
		public string Name {get{return _name;}set{_name=value;}}
		/// <summary>
		/// Gets the CommandType.
		/// </summary>
		public string CommandType {get{return _commandType;} set{_commandType=value;}}
		/// <summary>
		/// Gets the MetadataType.
		/// </summary>
		public string MetadataType {get{return _metadataType;} set{_metadataType=value;}}
		/// <summary>
		/// Gets the MetadataObjectID.
		/// </summary>
		public string MetadataObjectID{get{return _metadataID;}set{_metadataID=value;}}
		/// <summary>
		/// Gets the ReferenceTableID.
		/// </summary>
		public string ReferenceTableID{get{return _referenceTableID;}set{if(value==null){_referenceTableID=string.Empty;}else{_referenceTableID=value;}}}
		/// <summary>
		/// Gets the ReferenceCodeID.
		/// </summary>
		public string ReferenceCodeID{get{return _referenceCodeID;}set{if(value==null){_referenceCodeID=string.Empty;}else{_referenceCodeID=value;}}}
		/// <summary>
		/// Gets the CommandText.
		/// </summary>
		public string CommandText {get{return _commandText;} set{_commandText=value;}}
		/// <summary>
		/// Gets the Clauses.
		/// </summary>
		public string Clauses {get{return _clauses;}set{_clauses=value;}}
		/// <summary>
		/// Gets the FiltersXML.
		/// </summary>
		public string FiltersXML {get{return _filtersXML;}set{_filtersXML=value;}}
		/// <summary>
		/// Gets the ColumnsXML.
		/// </summary>
		public string ColumnsXML {get{return _columnsXML;}set{_columnsXML=value;}}
		/// <summary>
		/// Gets the ParametersXML.
		/// </summary>
		public string ParametersXML {get{return _parametersXML;}set{_parametersXML=value;}}
	}
}
