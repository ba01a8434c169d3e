/*
 * Connects a data-integration server to a back-end application: it logs in from an XML connection
 * string, lists the metadata objects a user can pick, describes each one as a DataTable schema,
 * and reads, inserts, updates and deletes rows for it. Each entry point gets an ApplicationUser,
 * either the connection object passed in or a fresh login through GetUser, and deserializes the
 * command's source XML into a CommandUtility whose MetadataType chooses the branch.
 * GetMetadataObjectDefinition builds columns through CreateColumn under the COL_ names, and
 * SelectRecords and the write methods later fill those same columns by name, so the constants tie
 * the two halves together. Context variables feed both text substitution in SQL
 * (ProcessQueryReplacement) and command parameter values. Failures are written to the Logger; the
 * write methods also record them in DataRow.RowError, and the query branch of SelectRecords and
 * the outer handlers of the write methods rethrow.
 */
using System;
using System.Diagnostics;
using System.Configuration;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Data;
using System.Text;
using System.Xml;
using Dexterra.Server.Adapter;
using Dexterra.Server.MetaData;
using Beldavia.Core.Proxies;
using Beldavia.Core.Internals;
using Beldavia.Core.SystemCodes;
using Beldavia.Core.SystemCodes.DataClasses;
using Beldavia.Core.Catalog.Manager;
using Beldavia.Core.Security.ApplicationUser;
using Beldavia.Core.Uom;
using Beldavia.Core.Metadata;
using Beldavia.Core.DataManager;
using Beldavia.Core.DataManager.DataClasses;
using Command = Beldavia.Core.DataManager.Command;

namespace Beldavia.DexterraAdapter.BeldaviaV3Server
{
	/// <summary>
	/// Utility is the class that has methods that get called by the BSArchitect 
	/// and the Beldavia Adapter to either get metadata or data.
	/// </summary>
	public partial class Utility
	{
		/// <summary>
		/// Passed as the source argument of every Logger.WriteLine call, so all log lines from this
		/// class carry the same tag.
		/// </summary>
		private const string ADAPTER_NAME = "Beldavia V3 Adapter";
		/// <summary>
		/// Request type tokens. Incoming type strings are upper-cased with ToUpperInvariant before
		/// they are compared, so these values must stay upper case or no branch will ever match.
		/// </summary>
		private const string TYPE_ENTITY_FAMILIES = "TYPE_ENTITY_FAMILIES";
		private const string TYPE_RELATIONSHIP_FAMILIES = "TYPE_RELATIONSHIP_FAMILIES";
		private const string TYPE_SYSTEM_CODES = "TYPE_SYSTEM_CODES";
		private const string TYPE_UOMS = "TYPE_UOMS";
		private const string TYPE_QUERIES = "TYPE_QUERIES";
		private const string TYPE_QUERIES_STORED = "TYPE_QUERIES_STORED";
		private const string TYPE_METADATA = "TYPE_METADATA";
		private const string TYPE_QUERY_PARAMETERS = "TYPE_QUERY_PARAMETERS";
		/// <summary>
		/// Subtypes used only by GetAvailableMetadataObjects; both read the system code table ID
		/// from the context variable named by VAR_SYSTEM_CODE_TABLE_ID.
		/// </summary>
		private const string SUBTYPE_REF_SYSTEM_CODE_TABLES = "SUBTYPE_REF_SYSTEM_CODE_TABLES";
		private const string SUBTYPE_REF_SYSTEM_CODES = "SUBTYPE_REF_SYSTEM_CODES";
		private const string VAR_SYSTEM_CODE_TABLE_ID = "VAR_SYSTEM_CODE_TABLE_ID";
		
		/// <summary>
		/// COMMAND_SELECT seeds the generated SQL in SelectRecords and is one of the keywords
		/// QueryIsSelect searches for; INSERT, UPDATE and DELETE are the other keywords that test
		/// uses.
		/// </summary>
		private const string COMMAND_SELECT = "SELECT";
		private const string COMMAND_SELECT_FOR_UPDATE = "SELECT_FOR_UPDATE";
		private const string COMMAND_INSERT = "INSERT";
		private const string COMMAND_UPDATE = "UPDATE";
		private const string COMMAND_DELETE = "DELETE";
		private const string MULTI_VALUE_TYPE = "MultiValue";

		/// <summary>
		/// Column names of a system code table. GetMetadataObjectDefinition creates columns with
		/// these names and SelectRecords fills them by the same names, so any rename must be made
		/// in both places at once.
		/// </summary>
		private static string COL_SC_KEY = "SYCD_KEY";
		private static string COL_SC_TABLE_ID = "SYCD_TABLE_ID";
		private static string COL_SC_ID = "SYCD_ID";
		private static string COL_SC_DISPLAY_VALUE = "SYCD_DISPLAY_ID";
		private static string COL_SC_DESC = "SYCD_DESCRIPTION";
		private static string COL_SC_DEFAULT_DESC = "SYCD_DEFAULT_DESCRIPTION";
		private static string COL_SC_IS_DEFAULT = "SYCD_IS_DEFAULT";
		private static string COL_SC_HAS_REFERENCE_CODES = "SYCD_HAS_REFERENCE_CODES";
		private static string COL_SC_REFERENCE_KEY = "SYCD_REFERENCE_KEY";
		private static string COL_SC_REFERENCE_TABLE_ID = "SYCD_REFERENCE_TABLE_ID";
		private static string COL_SC_REFERENCE_CODE_ID = "SYCD_REFERENCE_CODE_ID";
		private static string COL_SC_SEQUENCE_NUMBER = "SYCD_SEQUENCE_NUMBER";
		private static string COL_SC_STATUS = "SYCD_STATUS";

		/// <summary>
		/// Column names for unit-of-measure conversion rows; they are defined in
		/// GetMetadataObjectDefinition and filled by name in the TYPE_UOMS branch of SelectRecords.
		/// </summary>
		private static string COL_UOM_CONV_KEY = "UOM_CONV_KEY";
		private static string COL_UOM_CONV_FROM_ID = "UOM_CONV_FROM_ID";
		private static string COL_UOM_CONV_TO_ID = "UOM_CONV_TO_ID";
		private static string COL_UOM_CONV_BASE = "UOM_CONV_BASE";
		private static string COL_UOM_CONV_NUMERATOR = "UOM_CONV_NUMERATOR";
		private static string COL_UOM_CONV_DENOMINATOR = "UOM_CONV_DENOMINATOR";
		private static string COL_UOM_CONV_OFFSET = "UOM_CONV_OFFSET";

		/// <summary>
		/// Column names for the field-description rows produced for TYPE_METADATA;
		/// FIELD_VALID_VALUES_LIST holds picklist values joined with ITEM_SEPARATOR.
		/// </summary>
		private static string COL_FIELD_KEY = "FIELD_KEY";
		private static string COL_FIELD_ID = "FIELD_ID";
		private static string COL_FIELD_FAMILY_ID = "FIELD_FAMILY_ID";
		private static string COL_FIELD_SEQUENCE_NBR = "FIELD_SEQUENCE_NBR";
		private static string COL_FIELD_CAPTION = "FIELD_CAPTION";
		private static string COL_FIELD_DATA_TYPE = "FIELD_DATA_TYPE";
		private static string COL_FIELD_LENGTH = "FIELD_LENGTH";
		private static string COL_FIELD_UOM = "FIELD_UOM";
		private static string COL_FIELD_MAX_NBR_VALUES = "FIELD_MAX_NBR_VALUES";
		private static string COL_FIELD_VALIDATION_TEXT = "FIELD_VALIDATION_TEXT";
		private static string COL_FIELD_HELP_TEXT = "FIELD_HELP_TEXT";
		private static string COL_FIELD_VALID_VALUES_LIST = "FIELD_VALID_VALUES_LIST";
		private static string COL_FIELD_IS_ID = "FIELD_IS_ID";
		private static string COL_FIELD_IS_HTML = "FIELD_IS_HTML";
		private static string COL_FIELD_IS_SYSTEM = "FIELD_IS_SYSTEM";
		private static string COL_FIELD_IS_DISABLED = "FIELD_IS_DISABLED";
		private static string COL_FIELD_IS_REQUIRED = "FIELD_IS_REQUIRED";

		/// <summary>
		/// Columns of the query-parameter table. PARAMETER_VALUES holds the XML text returned by
		/// GetParameterList, which is why it is created as a Text column of MAX_TEXT_LENGTH.
		/// </summary>
		private static string COL_PARAMETER_ID = "PARAMETER_ID";
		private static string COL_PARAMETER_POSITION = "PARAMETER_POSITION";
		private static string COL_PARAMETER_CAPTION = "PARAMETER_CAPTION";
		private static string COL_PARAMETER_DATA_TYPE = "PARAMETER_DATA_TYPE";
		private static string COL_PARAMETER_DEFAULT = "PARAMETER_DEFAULT";
		private static string COL_PARAMETER_VALUES = "PARAMETER_VALUES";

		/// <summary>
		/// Key columns that get special handling: SelectRecords leaves them unbracketed in the
		/// select list, the write methods never copy them into fields, and after a save they are
		/// written back from the saved object's keys.
		/// </summary>
		private static string COL_ENTY_KEY = "ENTY_KEY";
		private static string COL_REL_KEY = "ENRL_KEY";
		private static string COL_ENTY_PRED_KEY = "PRED_ENTY_KEY";
		private static string COL_ENTY_SUCC_KEY = "SUCC_ENTY_KEY";

		/// <summary>
		/// Names of the extended properties that CreateColumn attaches to each DataColumn so the
		/// consumer can read the actual ID and the ID, required and system flags.
		/// </summary>
		private static string PROP_ACTUAL_ID = "ACTUAL_ID";
		private static string PROP_IS_ID = "ID";
		private static string PROP_IS_SYSTEM_FIELD = "IS_SYSTEM_FIELD";
		private static string PROP_IS_REQUIRED = "IS_REQUIRED";

		private static int PROP_POS_IS_SYSTEM_FIELD = 0;
		private static int PROP_POS_ACTUAL_ID = 1;

		/// <summary>
		/// MAX_TEXT_LENGTH is the MaxLength of every Text column; MIN_TEXT_LENGTH is the MaxLength
		/// given to String columns whose stated length is zero or negative.
		/// </summary>
		private static int MAX_TEXT_LENGTH = 100000;
		private static int MIN_TEXT_LENGTH = 1;
		/// <summary>
		/// Joins value and caption in list entries (for example "ID|Caption") and separates
		/// picklist values in FIELD_VALID_VALUES_LIST.
		/// </summary>
		private static string ITEM_SEPARATOR = "|";
		/// <summary>
		/// Written in place of null or DBNull cells when a row is turned into text for log lines
		/// and row errors.
		/// </summary>
		private static string NULL_VALUE = "NULL";
		/// <summary>
		/// The two string columns of the value-list table that GetParameterList serializes to XML.
		/// </summary>
		private static string COL_VALUE = "VALUE";
		private static string COL_DISPLAY_VALUE = "DISPLAY_VALUE";

		public Utility() { }

		/// <summary>
		/// Method attempts to log into Beldavia.
		/// </summary>
		/// <param name="connectionText">The connection text.</param>
		/// <returns>True/False, True if successfuly connected to Beldavia</returns>
		internal static bool CanConnect(ref Logger logger, string connectionText)
		{
			// Success depends only on GetUser returning a user; GetUser logs login failures and
			// returns null, so this call never throws for a bad connection string.
			return (GetUser(ref logger, connectionText) != null);
		}

		/// <summary>
		/// Method attempts to get a logged in user.
		/// </summary>
		/// <param name="connectionText">The connection text string.</param>
		/// <returns>Returns the application user</returns>
		internal static ApplicationUser GetUser(ref Logger logger, string connectionText)
		{
			ConnectionUtility			connectionUtility = null;
			ApplicationUser				user = null;

			try
			{
				// The connection text is XML for a ConnectionUtility; a malformed string throws
				// here and lands in the catch below, which gives a null user.
				connectionUtility = (ConnectionUtility)XmlUtils.Deserialize(typeof(ConnectionUtility), connectionText);
				// The endpoint comes only from the ApplicationServer string; the data source, user
				// ID and password from the same XML go to Login.
				BeldaviaEndPoint endPoint = GetBeldaviaEndPoint(connectionUtility.ApplicationServer);
				user = ApplicationUser.Login(endPoint, connectionUtility.Datasource, connectionUtility.UserID, connectionUtility.Password);
			}
			catch (Exception e) 
			{ 
				// Any failure during parsing, endpoint creation or login is logged with its stack
				// trace, and null becomes the result instead of an exception.
				logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, e.Message + "\n\n" + e.StackTrace);
				user = null;
			}
			return user;
		}

		/// <summary>
		/// Method to return a list of selectable metadata objects.
		/// </summary>
		/// <param name="connectionText">The connection text string.</param>
		/// <param name="type">The type of object that is being requested, one of the TYPE_ or SUBTYPE_ values.</param>
		/// <returns>Returns an ArrayList of object Strings</returns>
		internal static ArrayList GetAvailableMetadataObjects(ref Logger logger, string connectionText, string type, Context context)
		{
			// Each entry is "value|caption" joined by ITEM_SEPARATOR. The list stays empty when
			// login fails, when the type is not recognised, or when an exception is caught below.
			ArrayList	list = new ArrayList();
			// Called outside the try block because GetUser handles its own errors and returns null
			// on failure.
			ApplicationUser user = GetUser(ref logger, connectionText);

			try
			{
				// Upper-casing makes the type match case-insensitive, so "type_uoms" picks the
				// TYPE_UOMS branch. A null type throws here and is logged, which gives an empty
				// list.
				type = type.ToUpperInvariant();

				if (user != null)
				{
					// Entity families are listed as "ID|Caption", so the caption is what the user
					// sees and the ID is what comes back in later calls as the metadata object ID.
					if (type == TYPE_ENTITY_FAMILIES)
					{
						MetadataReader reader = MetadataReader.CreateInstance(user);
						for (int i = 0; i < reader.EntityFamilies.Count; i++)
						{
							list.Add(reader.EntityFamilies[i].ID + ITEM_SEPARATOR + reader.EntityFamilies[i].Caption);
						}
					}
					else if (type == TYPE_RELATIONSHIP_FAMILIES)
					{
						MetadataReader reader = MetadataReader.CreateInstance(user);
						for (int i = 0; i < reader.RelationshipFamilies.Count; i++)
						{
							list.Add(reader.RelationshipFamilies[i].ID + ITEM_SEPARATOR + reader.RelationshipFamilies[i].Caption);
						}
					}
					else if ((type == TYPE_QUERIES_STORED) || (type == TYPE_QUERY_PARAMETERS))
					{
						// Stored queries and query parameters share one list: both are picked by
						// catalog path, and the path is later resolved with FindItemByPath.
						CatalogManager	cm = new CatalogManager(user);
						FolderCollection	fc = null;
						Folder	f = null;
					
						if (cm != null)
						{
							fc = cm.PublicFolders;
						
							for (int i = 0; i < fc.Count; i++)
							{
								Command	cmd = new Command(user);
								Rowset		results = null;
								// Returns the IDs of the catalog items in one folder that have a
								// matching query row; the folder key is bound through the single
								// numeric parameter added below.
								string		sql = "SELECT CI.CTIT_ID FROM MI_CATALOG_ITEMS CI, MI_CTIT_QUERIES Q " +
									"WHERE CI.FLDR_KEY = (? :n) AND CI.CTIT_KEY = Q.CTIT_KEY";
								f = fc[i];
								cmd.Parameters.Add(new CommandParameter(DataType.Numeric, f.Key));
								cmd.CommandText = sql;
								// Runs once per public folder, so the list holds the stored
								// queries of every public folder, one folder at a time.
								results = cmd.Execute(0, 70000, RowsetMode.ReadOnly);
								for(int j = 0; j < results.Rows.Count; j++)
								{
									// Rows with a null item ID are skipped. For folder path
									// "Public\Reports" and item "Q1" the entry becomes
									// "Public\Reports\Q1|Public\Reports\Q1", with the full path
									// used as both value and caption.
									if (results.Rows[j][0] != System.DBNull.Value)
									{
										string path = f.Path + "\\" + results.Rows[j][0].ToString();
										list.Add(path + ITEM_SEPARATOR + path);
									}
								}
							}
						}
					}
					else if (type == TYPE_SYSTEM_CODES)
					{
						// System code tables have no separate caption, so the table ID is used on
						// both sides of the separator.
						SystemCodeReader reader = SystemCodeReader.CreateInstance(user);
						for (int i = 0; i < reader.Tables.Count; i++)
						{
							list.Add(reader.Tables[i].ID + ITEM_SEPARATOR + reader.Tables[i].ID);
						}
					}
					else if (type == SUBTYPE_REF_SYSTEM_CODE_TABLES)
					{
						// Both subtypes need a parent table ID from the context variables; if
						// reading it throws, the catch below logs the error and the empty list is
						// returned instead.
						return GetReferencedSystemCodeTables(ref logger, user, connectionText, context.Variables[VAR_SYSTEM_CODE_TABLE_ID].ToString());
					}
					else if (type == SUBTYPE_REF_SYSTEM_CODES)
					{
						return GetReferencedSystemCodes(ref logger, user, connectionText, context.Variables[VAR_SYSTEM_CODE_TABLE_ID].ToString());
					}
					else if (type == TYPE_UOMS)
					{
						// Conversion sets are listed by ID only, again repeated as the caption.
						UomReader reader = UomReader.CreateInstance(user);
						for (int i = 0; i < reader.ConversionSets.Count; i++)
						{
							list.Add(reader.ConversionSets[i].ID + ITEM_SEPARATOR + reader.ConversionSets[i].ID);
						}
					}
					else if (type == TYPE_METADATA)
					{
						// TYPE_METADATA offers the same choices as TYPE_ENTITY_FAMILIES; the
						// difference is in the schema and rows produced later, which describe a
						// family's fields instead of holding its records.
						MetadataReader reader = MetadataReader.CreateInstance(user);
						for (int i = 0; i < reader.EntityFamilies.Count; i++)
						{
							list.Add(reader.EntityFamilies[i].ID + ITEM_SEPARATOR + reader.EntityFamilies[i].Caption);
						}
					}
				}
			}
			catch (Exception e) 
			{ 
				// Errors are logged, and whatever entries were added before the failure are still
				// returned.
				logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, e.Message + "\n\n" + e.StackTrace);
			}
			return list;
		}

		/// <summary>
		/// Based on the type of the item, it will retrieve things like fields from a family.
		/// </summary>
		/// <param name="connectionText">Connection properties.</param>
		/// <param name="id">the ID of the item to use: FamilyID</param>
		/// <param name="type">The type of object: family</param>
		/// <returns>Returns a list of choices on the id object.  ie Family, Field1,Field2, Field3</returns>
		internal static DataSet GetMetadataObjectDefinition(ref Logger logger, string connectionText, string id, string type, Context context)
		{
			// The DataSet normally holds one table whose columns describe the chosen object; it
			// stays empty when login fails, the object is not found or an exception is caught.
			DataSet			options = new DataSet();
			ApplicationUser		user = null;

			try
			{
				user = GetUser(ref logger, connectionText);
				// Upper-casing the type gives the same case-insensitive matching as
				// GetAvailableMetadataObjects.
				type = type.ToUpperInvariant();
				
				if (user != null)
				{							
					if (type == TYPE_ENTITY_FAMILIES)
					{
						MetadataReader			reader = MetadataReader.CreateInstance(user);
						Family				family = reader.EntityFamilies.FindItem(id);

						if (family != null)
						{
							// The table is named by the family ID, so SelectRecords and the write
							// methods receive tables whose column names match the field IDs.
							options.Tables.Add(id);

							// ENTY_KEY comes first and is required, unique and a system field but
							// not read-only; because its name contains "_KEY" and it is numeric,
							// CreateColumn gives it the Int64 type.
							options.Tables[id].Columns.Add(
								CreateColumn(COL_ENTY_KEY, COL_ENTY_KEY, DataType.Numeric, 0, false, true, true, false, true));

							// One column per family field, in the order the family returns them,
							// with type, length and ID flag taken from the field metadata.
							for (int i = 0; i < family.Fields.Count; i++)
							{
								options.Tables[id].Columns.Add(
									CreateColumn(family.Fields[i].ID, family.Fields[i].Caption, family.Fields[i].DataType, family.Fields[i].Length, family.Fields[i].IsIDField, false, false, false, false));
							}
						}
					}
					else if (type == TYPE_RELATIONSHIP_FAMILIES)
					{
						MetadataReader			reader = MetadataReader.CreateInstance(user);
						Family				family = reader.RelationshipFamilies.FindItem(id);

						if (family != null)
						{
							options.Tables.Add(id);

							// Only the relationship key is unique; the predecessor and successor
							// key columns below are required but may repeat, since one entity can
							// take part in many links.
							options.Tables[id].Columns.Add(
								CreateColumn(COL_REL_KEY, COL_REL_KEY, DataType.Numeric, 0, false, true, true, false, true));

							options.Tables[id].Columns.Add(
								CreateColumn(COL_ENTY_PRED_KEY, COL_ENTY_PRED_KEY, DataType.Numeric, 0, false, true, false, false, true));

							options.Tables[id].Columns.Add(
								CreateColumn(COL_ENTY_SUCC_KEY, COL_ENTY_SUCC_KEY, DataType.Numeric, 0, false, true, false, false, true));

							for (int i = 0; i < family.Fields.Count; i++)
							{
								options.Tables[id].Columns.Add(
									CreateColumn(family.Fields[i].ID, family.Fields[i].Caption, family.Fields[i].DataType, family.Fields[i].Length, family.Fields[i].IsIDField, false, false, false, false));
							}
						}
					}
					else if (type == TYPE_QUERIES)
					{
						// Ad hoc query: the ID is the SQL itself, and its column list comes from
						// running it.
						ArrayList fields = new ArrayList();
						BeldaviaField field = null;
						string testID = id.ToUpperInvariant();
						// Any WHERE part is cut off before running the query for its columns. For
						// "SELECT A, B FROM T WHERE X = 1" the text becomes "SELECT A, B FROM T ".
						// A match at index 0 leaves the text unchanged, and the search is on an
						// upper-cased copy so "where" matches too.
						int whereindex = testID.IndexOf("WHERE");
						if (whereindex > 0) 
						{
							id = id.Substring(0,whereindex);
						}
						// The fields come back in result column order; if the query is rejected or
						// fails, the list is empty and the table below ends up with no columns.
						GetBeldaviaFieldsFromQuery(ref logger, user, id, out fields);
						
						// Ad hoc queries always use the fixed table name TYPE_QUERIES, not the SQL
						// text.
						options.Tables.Add(TYPE_QUERIES);
						for (int i = 0; i < fields.Count; i++)
						{
							field = (BeldaviaField)fields[i];
							options.Tables[TYPE_QUERIES].Columns.Add(
								CreateColumn(field.Field.ID, field.Field.Caption, field.FieldDataType, field.Length, false, false, false, false, false));
						}
					}
					else if (type == TYPE_QUERIES_STORED)
					{
						CatalogManager cm = new CatalogManager(user);
						CatalogItem ci = null;
						ArrayList fields = new ArrayList();
						BeldaviaField field = null;
						// Catalog paths contain characters such as backslashes and spaces, so the
						// table name replaces every non-letter, non-digit with an underscore:
						// "Public\My Query" becomes "Public_My_Query".
						string useID = StripSpecialCharacters(id);

						if (cm != null)
						{
							// The unmodified path is used for the lookup; only the table name uses
							// the stripped form.
							ci = cm.FindItemByPath(id);
							if (ci != null)
							{
								// The SQL of a stored query is read from its "Query Source"
								// property and examined the same way as an ad hoc query.
								GetBeldaviaFieldsFromQuery(ref logger, user, ci.Properties.FindItem("Query Source").Value.ToString(), out fields);
								options.Tables.Add(useID);
								for (int i = 0; i < fields.Count; i++)
								{
									field = (BeldaviaField)fields[i];
									options.Tables[useID].Columns.Add(
										CreateColumn(field.Field.ID, field.Field.Caption, field.FieldDataType, field.Length, false, false, false, false, false));
								}
							}
						}
					}
					else if (type == TYPE_SYSTEM_CODES)
					{
						SystemCodeReader reader = SystemCodeReader.CreateInstance(user);
						// A table that is not found gives no columns, so the DataSet stays empty.
						SystemCodeTable codeTable = reader.Tables[id];
					
						if(codeTable != null)
						{
							// Thirteen fixed columns, the same set the system code branch of
							// SelectRecords checks for and fills.
							options.Tables.Add(id);
						
							// The code key is required, unique, read-only and a system field, and
							// CreateColumn makes it Int64 because of the "_KEY" suffix; a length
							// of -1 is ignored for non-string types.
							options.Tables[id].Columns.Add(
								CreateColumn(COL_SC_KEY, COL_SC_KEY, DataType.Numeric, -1, false, true, true, true, true));

							options.Tables[id].Columns.Add(
								CreateColumn(COL_SC_TABLE_ID, COL_SC_TABLE_ID, DataType.String, 50, true, false, false, false, false));

							options.Tables[id].Columns.Add(
								CreateColumn(COL_SC_ID, COL_SC_ID, DataType.String, 50, true, false, false, false, false));

							options.Tables[id].Columns.Add(
								CreateColumn(COL_SC_DISPLAY_VALUE, COL_SC_DISPLAY_VALUE, DataType.String, 120, false, false, false, false, false));

							options.Tables[id].Columns.Add(
								CreateColumn(COL_SC_DESC, COL_SC_DESC, DataType.String, 50, false, false, false, false, false));

							options.Tables[id].Columns.Add(
								CreateColumn(COL_SC_DEFAULT_DESC, COL_SC_DEFAULT_DESC, DataType.String, 50, false, false, false, false, false));

							// This is the only system code column whose caption differs from its
							// ID.
							options.Tables[id].Columns.Add(
								CreateColumn(COL_SC_IS_DEFAULT, "System Code Is Default", DataType.Logical, -1, false, false, false, false, false));

							options.Tables[id].Columns.Add(
								CreateColumn(COL_SC_HAS_REFERENCE_CODES, COL_SC_HAS_REFERENCE_CODES, DataType.Logical, -1, false, false, false, false, false));

							// The reference key gets the same key flags as the code key, so each
							// row of a reference-code result is identified by the reference code.
							options.Tables[id].Columns.Add(
								CreateColumn(COL_SC_REFERENCE_KEY, COL_SC_REFERENCE_KEY, DataType.Numeric, -1, false, true, true, true, true));

							options.Tables[id].Columns.Add(
								CreateColumn(COL_SC_REFERENCE_TABLE_ID, COL_SC_REFERENCE_TABLE_ID, DataType.String, 50, false, false, false, false, false));

							options.Tables[id].Columns.Add(
								CreateColumn(COL_SC_REFERENCE_CODE_ID, COL_SC_REFERENCE_CODE_ID, DataType.String, 50, false, false, false, false, false));

							options.Tables[id].Columns.Add(
								CreateColumn(COL_SC_SEQUENCE_NUMBER, COL_SC_SEQUENCE_NUMBER, DataType.Numeric, -1, false, false, false, false, false));

							options.Tables[id].Columns.Add(
								CreateColumn(COL_SC_STATUS, COL_SC_STATUS, DataType.String, 50, false, false, false, false, false));
						}
					}
					else if (type == TYPE_UOMS)
					{
						// The set returned here is not checked; the table and its seven columns
						// are added in every case, named by the ID that was passed in.
						UomReader reader = UomReader.CreateInstance(user);
						UomConversionSet conversionSet = reader.ConversionSets[id];
						
						// Conversion key first, then from and to unit IDs, then base, numerator,
						// denominator and offset, matching what SelectRecords writes for each set
						// entry.
						options.Tables.Add(id);
						
						options.Tables[id].Columns.Add(
							CreateColumn(COL_UOM_CONV_KEY, COL_UOM_CONV_KEY, DataType.Numeric, -1, false, true, true, true, true));

						options.Tables[id].Columns.Add(
							CreateColumn(COL_UOM_CONV_FROM_ID, COL_UOM_CONV_FROM_ID, DataType.String, 50, false, false, false, false, false));

						options.Tables[id].Columns.Add(
							CreateColumn(COL_UOM_CONV_TO_ID, COL_UOM_CONV_TO_ID, DataType.String, 50, false, false, false, false, false));

						options.Tables[id].Columns.Add(
							CreateColumn(COL_UOM_CONV_BASE, COL_UOM_CONV_BASE, DataType.Numeric, -1, false, false, false, false, false));

						options.Tables[id].Columns.Add(
							CreateColumn(COL_UOM_CONV_NUMERATOR, COL_UOM_CONV_NUMERATOR, DataType.Numeric, -1, false, false, false, false, false));

						options.Tables[id].Columns.Add(
							CreateColumn(COL_UOM_CONV_DENOMINATOR, COL_UOM_CONV_DENOMINATOR, DataType.Numeric, -1, false, false, false, false, false));

						options.Tables[id].Columns.Add(
							CreateColumn(COL_UOM_CONV_OFFSET, COL_UOM_CONV_OFFSET, DataType.Numeric, -1, false, false, false, false, false));
					}
					else if (type == TYPE_METADATA)
					{
						// TYPE_METADATA describes the fields of a family rather than its records,
						// so its seventeen columns are fixed and do not depend on the family's own
						// fields.
						MetadataReader reader = MetadataReader.CreateInstance(user);
						Family family = reader.EntityFamilies.FindItem(id);
						if (family != null)
						{
							options.Tables.Add(id);

							// Field key is the unique read-only system key; field ID and family ID
							// below are marked as ID columns.
							options.Tables[id].Columns.Add(
								CreateColumn(COL_FIELD_KEY, COL_FIELD_KEY, DataType.Numeric, -1, false, true, true, true, true));

							options.Tables[id].Columns.Add(
								CreateColumn(COL_FIELD_ID, COL_FIELD_ID, DataType.String, 50, true, false, false, false, false));

							options.Tables[id].Columns.Add(
								CreateColumn(COL_FIELD_FAMILY_ID, COL_FIELD_FAMILY_ID, DataType.String, 50, true, false, false, false, false));

							options.Tables[id].Columns.Add(
								CreateColumn(COL_FIELD_SEQUENCE_NBR, COL_FIELD_SEQUENCE_NBR, DataType.Numeric, -1, false, false, false, false, false));

							options.Tables[id].Columns.Add(
								CreateColumn(COL_FIELD_CAPTION, COL_FIELD_CAPTION, DataType.String, 50, false, false, false, false, false));

							options.Tables[id].Columns.Add(
								CreateColumn(COL_FIELD_DATA_TYPE, COL_FIELD_DATA_TYPE, DataType.String, 50, false, false, false, false, false));

							options.Tables[id].Columns.Add(
								CreateColumn(COL_FIELD_LENGTH, COL_FIELD_LENGTH, DataType.Numeric, -1, false, false, false, false, false));

							options.Tables[id].Columns.Add(
								CreateColumn(COL_FIELD_UOM, COL_FIELD_UOM, DataType.String, 50, false, false, false, false, false));

							options.Tables[id].Columns.Add(
								CreateColumn(COL_FIELD_MAX_NBR_VALUES, COL_FIELD_MAX_NBR_VALUES, DataType.Numeric, -1, false, false, false, false, false));

							options.Tables[id].Columns.Add(
								CreateColumn(COL_FIELD_VALIDATION_TEXT, COL_FIELD_VALIDATION_TEXT, DataType.String, 2000, false, false, false, false, false));

							options.Tables[id].Columns.Add(
								CreateColumn(COL_FIELD_HELP_TEXT, COL_FIELD_HELP_TEXT, DataType.String, 2000, false, false, false, false, false));

							// Valid values are stored as one "|"-joined string, which can be long,
							// so a Text column of MAX_TEXT_LENGTH is used.
							options.Tables[id].Columns.Add(
								CreateColumn(COL_FIELD_VALID_VALUES_LIST, COL_FIELD_VALID_VALUES_LIST, DataType.Text, MAX_TEXT_LENGTH, false, false, false, false, false));

							options.Tables[id].Columns.Add(
								CreateColumn(COL_FIELD_IS_ID, COL_FIELD_IS_ID, DataType.Logical, -1, false, false, false, false, false));

							options.Tables[id].Columns.Add(
								CreateColumn(COL_FIELD_IS_HTML, COL_FIELD_IS_HTML, DataType.Logical, -1, false, false, false, false, false));

							options.Tables[id].Columns.Add(
								CreateColumn(COL_FIELD_IS_SYSTEM, COL_FIELD_IS_SYSTEM, DataType.Logical, -1, false, false, false, false, false));

							options.Tables[id].Columns.Add(
								CreateColumn(COL_FIELD_IS_DISABLED, COL_FIELD_IS_DISABLED, DataType.Logical, -1, false, false, false, false, false));

							options.Tables[id].Columns.Add(
								CreateColumn(COL_FIELD_IS_REQUIRED, COL_FIELD_IS_REQUIRED, DataType.Logical, -1, false, false, false, false, false));
						}
					}
					else if (type == TYPE_QUERY_PARAMETERS)
					{
						
						// Same path-to-table-name conversion as the stored query branch, so a
						// query and its parameter table for one path get the same table name.
						string useID = StripSpecialCharacters(id);

						options.Tables.Add(useID);

						// The parameter ID is the unique, required ID column that identifies each
						// row.
						options.Tables[useID].Columns.Add(
							CreateColumn(COL_PARAMETER_ID, COL_PARAMETER_ID, DataType.String, 255, true, true, true, false, false));
	
						// Position is required and read-only and, lacking "_KEY" and the system
						// flag, is created as Double; GetParameters fills it with a running
						// counter starting at 1.
						options.Tables[useID].Columns.Add(
							CreateColumn(COL_PARAMETER_POSITION, COL_PARAMETER_POSITION, DataType.Numeric, -1, false, true, false, true, false));

						options.Tables[useID].Columns.Add(
							CreateColumn(COL_PARAMETER_CAPTION, COL_PARAMETER_CAPTION, DataType.String, 255, false, false, false, false, false));
							
						options.Tables[useID].Columns.Add(
							CreateColumn(COL_PARAMETER_DATA_TYPE, COL_PARAMETER_DATA_TYPE, DataType.String, 25, false, false, false, false, false));

						options.Tables[useID].Columns.Add(
							CreateColumn(COL_PARAMETER_DEFAULT, COL_PARAMETER_DEFAULT, DataType.String, 255, false, false, false, false, false));
					
						// Holds the XML value list from GetParameterList for each parameter.
						options.Tables[useID].Columns.Add(
							CreateColumn(COL_PARAMETER_VALUES, COL_PARAMETER_VALUES, DataType.Text, MAX_TEXT_LENGTH, false, false, false, false, false));

					}

				}
			}
			catch (Exception e) 
			{ 
				// Errors are logged and the DataSet is returned as far as it was built, possibly
				// with a table holding only some columns.
				logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, e.Message + "\n\n" + e.StackTrace);
			}

			return options;
		}

		#region Command Methods

		/// <summary>
		/// Method for selecting all records that meet the criterion of the command passed in.
		/// </summary>
		/// <param name="queryCommand">Command Object that has the queryCommand criterion.</param>
		/// <param name="viewColumns">Collection of columns in the view definition.</param>
		/// <param name="connection">Connection object: the logged in user in this case.</param>
		/// <param name="results">Returned records.</param>
		internal static void SelectRecords(ref Logger logger, ref Dexterra.Server.MetaData.Command queryCommand, ref IList viewColumns, ref object connection, ref DataTable results, ref Context context)
		{
			CommandUtility			commandUtility = null;
			ApplicationUser			user = null;
			ServerResources			serverResources = new ServerResources();
			DataRow					record = null;
			string					queryMessage = string.Empty;
			string					query = string.Empty;

			// A connection object from the caller is reused as the logged-in user; only when none
			// is given does this log in again from the command's connection text.
			if (connection == null)
			{
				user = GetUser(ref logger, queryCommand.Definition.Connection.ConnectionText);
			}
			else
			{
				user = (ApplicationUser) connection;
			}
		
			// The command definition's source text is XML for a CommandUtility holding the name,
			// metadata type, object ID, clauses and reference IDs that drive the rest of this
			// method.
			commandUtility = (CommandUtility)XmlUtils.Deserialize(typeof(CommandUtility), queryCommand.Definition.SourceText);
			
			logger.WriteLine(TraceLevel.Verbose, ADAPTER_NAME, "Selecting Records for Command: " + commandUtility.Name + "    Metadata Object ID: " + commandUtility.MetadataObjectID);

			// Every SQL-backed type is handled in one block so that they share parameter binding
			// and row copying; the other types below read objects directly and build rows by
			// column name.
			if (commandUtility.MetadataType == TYPE_QUERIES || 
				commandUtility.MetadataType == TYPE_QUERIES_STORED ||
				commandUtility.MetadataType == TYPE_ENTITY_FAMILIES ||
				commandUtility.MetadataType == TYPE_RELATIONSHIP_FAMILIES)
			{

				try
				{		
					Command			cmd = new Command(user);
					Rowset		rs = null;
					ColumnDefinition	cd = null;
					string				parameterValues = string.Empty;
					string				openBracket = "[";
					string				closeBracket = "]";

					// The query starts as "SELECT"; for a stored query whose catalog item is not
					// found it is never replaced and that bare word is what gets executed.
					query = COMMAND_SELECT;
					
					if (commandUtility.MetadataType == TYPE_ENTITY_FAMILIES ||
						commandUtility.MetadataType == TYPE_RELATIONSHIP_FAMILIES)
					{
						// Relationship families are written in braces and entity families in
						// brackets, both for the family name and for each field name.
						if (commandUtility.MetadataType == TYPE_RELATIONSHIP_FAMILIES)
						{
							openBracket = "{";
							closeBracket = "}";
						}

						// The select list follows the view's column order, which matters because
						// result rows are later copied by position.
						for (int i = 0; i < viewColumns.Count; i++)
						{	
							cd = (ColumnDefinition)viewColumns[i];
							
							if (i > 0)
							{
								query = query + ",";
							}

							// Key columns are system columns and stay unbracketed. For entity
							// family "PART" with view columns ENTY_KEY and NAME the list becomes
							// "SELECT [PART].ENTY_KEY, [PART].[NAME]".
							if (cd.Name == COL_ENTY_KEY || cd.Name == COL_REL_KEY  || cd.Name == COL_ENTY_PRED_KEY  || cd.Name == COL_ENTY_SUCC_KEY)
							{
								query = query + " " + openBracket + commandUtility.MetadataObjectID + closeBracket + "." + cd.Name;
							}
							else
							{    
								query = query + " " + openBracket + commandUtility.MetadataObjectID + closeBracket + "." + openBracket + cd.Name + closeBracket;
							}
						}
						
						// If the stored clauses already begin with FROM (after an optional space
						// or tab) they supply the whole FROM part; otherwise a FROM on the family
						// itself is added and the clauses follow it, for example " FROM [PART]
						// WHERE ...".
						if (commandUtility.Clauses.ToUpperInvariant().StartsWith("FROM") ||
							commandUtility.Clauses.ToUpperInvariant().StartsWith(" FROM") ||
							commandUtility.Clauses.ToUpperInvariant().StartsWith("\tFROM"))
						{
							commandUtility.Clauses = ProcessQueryReplacement(commandUtility.Clauses,ref context);
							query = query + " " + commandUtility.Clauses;
						}
						else
						{
							// Context substitution runs on the clauses only after the FROM test,
							// so a variable cannot change which form is chosen.
							query = query + " FROM " + openBracket + commandUtility.MetadataObjectID + closeBracket + " ";
							commandUtility.Clauses = ProcessQueryReplacement(commandUtility.Clauses,ref context);
							query = query + commandUtility.Clauses;
						}
					}
					else if (commandUtility.MetadataType == TYPE_QUERIES)
					{
						// For ad hoc queries the clauses are the complete SQL statement, after
						// context substitution.
						commandUtility.Clauses = ProcessQueryReplacement(commandUtility.Clauses,ref context);
						query = commandUtility.Clauses;
						
					}
					else if (commandUtility.MetadataType == TYPE_QUERIES_STORED)
					{
						CatalogManager cm = new CatalogManager(user);
						CatalogItem ci = null;

						if (cm != null)
						{
							// The catalog path can itself contain context variable names, and
							// those are replaced before the lookup.
							commandUtility.MetadataObjectID = ProcessQueryReplacement(commandUtility.MetadataObjectID,ref context);
							ci = cm.FindItemByPath(commandUtility.MetadataObjectID);
							if (ci != null)
							{
								// The stored SQL also goes through context substitution before its
								// parameters are generated.
								query = ci.Properties.FindItem("Query Source").Value.ToString();
								query = ProcessQueryReplacement(query,ref context);
							}
						}
					}

					// Placeholders that ProcessQueryReplacement left in place, because their
					// values were empty, are still in the text and can be picked up as parameters
					// below.
					cmd.CommandText = query;			

					// A copy of the variable names, so the same list can be used both for matching
					// parameters and for deciding what to log when values are missing.
					ArrayList keys = new ArrayList();
					keys.AddRange(context.Variables.Keys);

					// Generate builds the parameter collection from the command text, so the text
					// must be final before this call.
					cmd.Parameters.Generate();

					parameterValues = "Parameters:";

					// Each parameter is matched to a context variable whose name equals the
					// parameter ID exactly; parameters with no matching variable keep their
					// default value.
					for(int i=0;i<cmd.Parameters.Count;i++)
					{
						for(int z = 0;z<keys.Count;z++)
						{
							string TheKey = keys[z].ToString();
							if(cmd.Parameters[i].ID == TheKey)
							{
								if(context.Variables[TheKey]!= null)
								{
									parameterValues = parameterValues + "  " + TheKey + " = " + context.Variables[TheKey].ToString();
								}
								// A multi-value parameter takes its variable as comma-separated
								// text with empty pieces dropped: "A,,B" becomes the array
								// {"A","B"}.
								if(cmd.Parameters[i].IsMultiValue && context.Variables[TheKey] != null)
								{
									string[] items = context.Variables[TheKey].ToString().Split(new char[]{','},StringSplitOptions.RemoveEmptyEntries);
									cmd.Parameters[i].Value = items;
								}
								else
								{
									// A single-value parameter takes the variable object as it is,
									// which may be null; that null is caught by the check that
									// follows.
									cmd.Parameters[i].Value = context.Variables[TheKey];
								}
							}
						}
					}

					// The query runs only if every parameter has a value; one unset parameter
					// means no rows at all, not a partial query.
					bool bUseCommand = true;

					for(int x=0;x<cmd.Parameters.Count;x++)
					{
						if(cmd.Parameters[x].Value == null)
						{
							bUseCommand = false;
							// Missing values are reported as errors only when the context has
							// variables; with an empty context the info message below is logged
							// instead.
							if(keys.Count > 0)
							{
								logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, serverResources.ConstructMessage("ERR_PARAM_VALUE_NOT_SET",cmd.Parameters[x].ID));
							}
						}
					}
					
					if(bUseCommand)
					{
						// The log line removes double quotes and turns braces into parentheses, so
						// the SQL shown in the log is not exactly the SQL that is executed.
						queryMessage = serverResources.GetResourceString("LBL_QUERY_SHOWN_DIFFERENT") + " " + query + "   " + parameterValues;
						queryMessage = queryMessage.Replace("\"",string.Empty);
						queryMessage = queryMessage.Replace("{","(");
						queryMessage = queryMessage.Replace("}",")");
										
						logger.WriteLine(TraceLevel.Verbose, ADAPTER_NAME, queryMessage);
						
						// Rows are read read-only; the results table is filled here and nothing is
						// written back to the server.
						rs = cmd.Execute(0, 70000, RowsetMode.ReadOnly);

						for (int i = 0; i < rs.Rows.Count; i++)
						{
							record = results.NewRow();
							
							for (int j = 0; j < rs.Columns.Count; j++)
							{
								// Copies by column index, so the results table must have at least
								// as many columns as the rowset, in the same order as the
								// generated select list.
								record[j] = rs.Rows[i][j];
							}

							results.Rows.Add(record);
						}
					}
					else
					{
						// With no context variables at all, a parameterised query is treated as
						// returning nothing rather than as an error.
						if(keys.Count == 0)
						{
							logger.WriteLine(TraceLevel.Info, ADAPTER_NAME, serverResources.ConstructMessage("INF_NO_RECS_RETURNED", commandUtility.Name)); 
						}
					}
				}

				catch (Exception e) 
				{ 
					logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, e.Message + "\n\n" + e.StackTrace); 
					// Unlike the other branches, failures in the SQL path are logged and then
					// rethrown to the caller.
					throw;
				}
			}
			else if (commandUtility.MetadataType == TYPE_SYSTEM_CODES)
			{
				// The system code, unit and metadata branches fill only the columns that exist in
				// the results table, so a view may keep any subset of the defined columns.
				SystemCodeReader reader = SystemCodeReader.CreateInstance(user);
				SystemCodeTable codeTable = reader.Tables[commandUtility.MetadataObjectID];
				ReferencedSystemCodeCollection referenceCodes = null;
				SystemCode referenceCode = null;
				
				// With no reference table and no reference code, each code of the table gives one
				// row, and the reference columns are set to 0 or empty strings.
				if (commandUtility.ReferenceTableID == string.Empty && commandUtility.ReferenceCodeID == string.Empty)
				{
					for (int i = 0; i < codeTable.Codes.Count; i++)
					{	
						record = results.NewRow();
						
						SystemCode	code = codeTable.Codes[i];

						// Every write is guarded by a column check because the view may omit any
						// of the thirteen columns.
						if (results.Columns[COL_SC_KEY] != null)
						{
							record[COL_SC_KEY] = code.Key;
						}

						if (results.Columns[COL_SC_TABLE_ID] != null)
						{
							record[COL_SC_TABLE_ID] = code.TableID;
						}

						if (results.Columns[COL_SC_ID] != null)
						{
							record[COL_SC_ID] = code.Value;
						}

						if (results.Columns[COL_SC_DISPLAY_VALUE] != null)
						{
							record[COL_SC_DISPLAY_VALUE] = code.DisplayValue;
						}

						if (results.Columns[COL_SC_DESC] != null)
						{
							record[COL_SC_DESC] = code.Description;
						}

						if (results.Columns[COL_SC_DEFAULT_DESC] != null)
						{
							record[COL_SC_DEFAULT_DESC] = code.DefaultDescription;
						}

						if (results.Columns[COL_SC_IS_DEFAULT] != null)
						{
							record[COL_SC_IS_DEFAULT] = code.IsDefault;
						}

						if (results.Columns[COL_SC_HAS_REFERENCE_CODES] != null)
						{
							record[COL_SC_HAS_REFERENCE_CODES] = code.HasReferenceCodes;
						}

						if (results.Columns[COL_SC_REFERENCE_KEY] != null)
						{
							record[COL_SC_REFERENCE_KEY] = 0;
						}

						if (results.Columns[COL_SC_REFERENCE_TABLE_ID] != null)
						{
							record[COL_SC_REFERENCE_TABLE_ID] = string.Empty;
						}

						if (results.Columns[COL_SC_REFERENCE_CODE_ID] != null)
						{
							record[COL_SC_REFERENCE_CODE_ID] = string.Empty;
						}

						if (results.Columns[COL_SC_SEQUENCE_NUMBER] != null)
						{
							record[COL_SC_SEQUENCE_NUMBER] = code.SequenceNumber;
						}

						if (results.Columns[COL_SC_STATUS] != null)
						{
							record[COL_SC_STATUS] = code.Status.ToString();
						}

						results.Rows.Add(record);
					}
					return;
				}
				else if (commandUtility.ReferenceTableID == string.Empty && commandUtility.ReferenceCodeID != string.Empty)
				{
					// A reference code without a reference table gives no rows.
					return;
				}
				
				// With a reference table but no code, every reference code in that table matches;
				// with both, only the reference code whose value equals ReferenceCodeID does.
				bool	getAll = false;
				if (commandUtility.ReferenceTableID != string.Empty && commandUtility.ReferenceCodeID == string.Empty)
				{
					getAll = true;
				}

				// Rows are produced for each pair of a code and a reference code. If code A refers
				// to X1 and X2 in table T and code B refers to X1, table T with code X1 gives
				// (A,X1),(B,X1), and table T alone gives (A,X1),(A,X2),(B,X1).
				for (int i = 0; i < codeTable.Codes.Count; i++)
				{
					referenceCode = codeTable.Codes[i];
					if (referenceCode != null)
					{
						// The same variable first holds the parent code and then each reference
						// code, which is why the row values below read the parent again through
						// codeTable.Codes[i].
						referenceCodes = referenceCode.GetReferenceCodes();
						if (referenceCodes != null)
						{
							for (int j = 0; j < referenceCodes.Count; j++)
							{
								referenceCode = referenceCodes[j];
								if (referenceCode != null)
								{
									if (referenceCode.TableID == commandUtility.ReferenceTableID)
									{
										// The !getAll test is redundant with the first operand but
										// shows the two cases: every reference code, or one value
										// match.
										if (getAll || 
												(!getAll && referenceCode.Value == commandUtility.ReferenceCodeID))
										{
											record = results.NewRow();
										
											if (results.Columns[COL_SC_KEY] != null)
											{
												// Parent code fields come from the outer code and
												// the three reference columns from the matching
												// reference code, so each row describes one
												// parent-reference pair.
												record[COL_SC_KEY] = codeTable.Codes[i].Key;
											}

											if (results.Columns[COL_SC_TABLE_ID] != null)
											{
												record[COL_SC_TABLE_ID] = codeTable.Codes[i].TableID;
											}

											if (results.Columns[COL_SC_ID] != null)
											{
												record[COL_SC_ID] = codeTable.Codes[i].Value;
											}

											if (results.Columns[COL_SC_DISPLAY_VALUE] != null)
											{
												record[COL_SC_DISPLAY_VALUE] = codeTable.Codes[i].DisplayValue;
											}

											if (results.Columns[COL_SC_DESC] != null)
											{
												record[COL_SC_DESC] = codeTable.Codes[i].Description;
											}

											if (results.Columns[COL_SC_DEFAULT_DESC] != null)
											{
												record[COL_SC_DEFAULT_DESC] = codeTable.Codes[i].DefaultDescription;
											}

											if (results.Columns[COL_SC_IS_DEFAULT] != null)
											{
												record[COL_SC_IS_DEFAULT] = codeTable.Codes[i].IsDefault;
											}

											if (results.Columns[COL_SC_HAS_REFERENCE_CODES] != null)
											{
												record[COL_SC_HAS_REFERENCE_CODES] = codeTable.Codes[i].HasReferenceCodes;
											}

											if (results.Columns[COL_SC_REFERENCE_KEY] != null)
											{
												record[COL_SC_REFERENCE_KEY] = referenceCodes[j].Key;
											}

											if (results.Columns[COL_SC_REFERENCE_TABLE_ID] != null)
											{
												record[COL_SC_REFERENCE_TABLE_ID] = referenceCodes[j].TableID;
											}

											if (results.Columns[COL_SC_REFERENCE_CODE_ID] != null)
											{
												record[COL_SC_REFERENCE_CODE_ID] = referenceCodes[j].Value;
											}

											if (results.Columns[COL_SC_SEQUENCE_NUMBER] != null)
											{
												record[COL_SC_SEQUENCE_NUMBER] = codeTable.Codes[i].SequenceNumber;
											}

											if (results.Columns[COL_SC_STATUS] != null)
											{
												record[COL_SC_STATUS] = codeTable.Codes[i].Status.ToString();
											}

											results.Rows.Add(record);
										}
									}
								}
							}
						}
					}
				}
				return;
			}
			else if (commandUtility.MetadataType == TYPE_UOMS)
			{
				UomReader reader = UomReader.CreateInstance(user);
				// One row per entry of the named conversion set, using the conversion's key, from
				// and to unit IDs and its four numeric factors.
				UomConversionSet set = reader.ConversionSets[commandUtility.MetadataObjectID];
				UomConversionSetEntry entry = null;

				for (int i = 0; i < set.Entries.Count; i++)
				{	
					record = results.NewRow();
					
					entry = set.Entries[i];

					if (results.Columns[COL_UOM_CONV_KEY] != null)
					{
						record[COL_UOM_CONV_KEY] = entry.Conversion.Key;
					}

					if (results.Columns[COL_UOM_CONV_FROM_ID] != null)
					{
						record[COL_UOM_CONV_FROM_ID] = entry.Conversion.From.ID;
					}

					if (results.Columns[COL_UOM_CONV_TO_ID] != null)
					{
						record[COL_UOM_CONV_TO_ID] = entry.Conversion.To.ID;
					}

					if (results.Columns[COL_UOM_CONV_BASE] != null)
					{
						record[COL_UOM_CONV_BASE] = entry.Conversion.Base;
					}

					if (results.Columns[COL_UOM_CONV_NUMERATOR] != null)
					{
						record[COL_UOM_CONV_NUMERATOR] = entry.Conversion.Numerator;
					}

					if (results.Columns[COL_UOM_CONV_DENOMINATOR] != null)
					{
						record[COL_UOM_CONV_DENOMINATOR] = entry.Conversion.Denominator;
					}

					if (results.Columns[COL_UOM_CONV_OFFSET] != null)
					{
						record[COL_UOM_CONV_OFFSET] = entry.Conversion.Offset;
					}

					results.Rows.Add(record);					
				}
				return;
			}
			else if (commandUtility.MetadataType == TYPE_METADATA)
			{
				// If the family is not found, no rows are added and the method ends normally.
				MetadataReader reader = MetadataReader.CreateInstance(user);
				Family family = reader.EntityFamilies.FindItem(commandUtility.MetadataObjectID);
				DataField field = null;
				Entity ent = null;

				if (family != null)
				{
					// A new, unsaved entity of the family is created only to read runtime field
					// details such as unit, picklist, disabled and required state, and it is
					// disposed at the end.
					ent = Entity.NewEntity(user, family.Key);
					for (int j = 0; j < ent.Fields.Count; j++)
					{
						field = ent.Fields[j];
						// Fields without metadata are skipped, so the rows cover only fields that
						// have a metadata definition.
						if ((field != null) && (field.MetadataField != null))
						{
							record = results.NewRow();

							if (results.Columns[COL_FIELD_KEY] != null)
							{
								record[COL_FIELD_KEY] = field.Key;
							}

							if (results.Columns[COL_FIELD_ID] != null)
							{
								record[COL_FIELD_ID] = field.ID;
							}

							if (results.Columns[COL_FIELD_FAMILY_ID] != null)
							{
								record[COL_FIELD_FAMILY_ID] = field.MetadataField.Family.ID;
							}

							if (results.Columns[COL_FIELD_SEQUENCE_NBR] != null)
							{
								record[COL_FIELD_SEQUENCE_NBR] = field.MetadataField.SequenceNumber;
							}

							if (results.Columns[COL_FIELD_CAPTION] != null)
							{
								record[COL_FIELD_CAPTION] = field.MetadataField.Caption;
							}

							if (results.Columns[COL_FIELD_DATA_TYPE] != null)
							{
								record[COL_FIELD_DATA_TYPE] = field.MetadataField.DataType.ToString();
							}

							if (results.Columns[COL_FIELD_LENGTH] != null)
							{
								record[COL_FIELD_LENGTH] = field.MetadataField.Length;
							}

							// A field with no unit of measure gets DBNull, not an empty string.
							if (results.Columns[COL_FIELD_UOM] != null)
							{
								if (field.UnitOfMeasure != null)
								{
									record[COL_FIELD_UOM] = field.UnitOfMeasure.ID;
								}
								else
								{
									record[COL_FIELD_UOM] = DBNull.Value;
								}
							}

							if (results.Columns[COL_FIELD_MAX_NBR_VALUES] != null)
							{
								record[COL_FIELD_MAX_NBR_VALUES] = field.MetadataField.MaxNumberOfValues;
							}

							if (results.Columns[COL_FIELD_VALIDATION_TEXT] != null)
							{
								record[COL_FIELD_VALIDATION_TEXT] = field.MetadataField.ValidationText;
							}

							if (results.Columns[COL_FIELD_HELP_TEXT] != null)
							{
								record[COL_FIELD_HELP_TEXT] = field.MetadataField.HelpText;
							}
						
							// Picklist values are joined with ITEM_SEPARATOR: "S","M","L" gives
							// "S|M|L", a null item leaves an empty slot ("S", null, "L" gives
							// "S||L"), and an empty picklist gives "". No picklist gives DBNull.
							if (results.Columns[COL_FIELD_VALID_VALUES_LIST] != null)
							{
								if (field.PickList != null)
								{
									string items = string.Empty;
									PickListItem pli = null;
									for (int k = 0; k < field.PickList.Count; k++)
									{
										if (field.PickList[k] != null)
										{
											pli = field.PickList[k];
											items = items + pli.Value.ToString() + ITEM_SEPARATOR;
										}
										else
										{
											items = items + ITEM_SEPARATOR;
										}
									}

									// Every item, including null ones, ends with a separator, so
									// exactly one trailing "|" is removed here.
									if (items.Length > 0)
									{
										items = items.Substring(0, items.Length - 1);
									}
									
									record[COL_FIELD_VALID_VALUES_LIST] = items;
								}
								else
								{
									record[COL_FIELD_VALID_VALUES_LIST] = DBNull.Value;
								}
							}

							if (results.Columns[COL_FIELD_IS_ID] != null)
							{
								record[COL_FIELD_IS_ID] = field.MetadataField.IsIDField;
							}

							if (results.Columns[COL_FIELD_IS_HTML] != null)
							{
								record[COL_FIELD_IS_HTML] = field.MetadataField.IsHtmlField;
							}

							if (results.Columns[COL_FIELD_IS_SYSTEM] != null)
							{
								record[COL_FIELD_IS_SYSTEM] = field.MetadataField.IsSystemField;
							}

							if (results.Columns[COL_FIELD_IS_DISABLED] != null)
							{
								record[COL_FIELD_IS_DISABLED] = field.IsDisabled;
							}

							if (results.Columns[COL_FIELD_IS_REQUIRED] != null)
							{
								record[COL_FIELD_IS_REQUIRED] = field.IsRequired;
							}

							results.Rows.Add(record);					
						}
					}
					ent.Dispose();
					return;
				}
			}
			else if (commandUtility.MetadataType == TYPE_QUERY_PARAMETERS)
			{
				try
				{		
					string metaSQL = "";
					CatalogManager cm = new CatalogManager(user);
					CatalogItem ci = null;

					if (cm != null)
					{
						// The stored query is found by path after context substitution; if it is
						// not found the SQL stays empty and parameters are generated from empty
						// text.
						commandUtility.MetadataObjectID = ProcessQueryReplacement(commandUtility.MetadataObjectID,ref context);
						ci = cm.FindItemByPath(commandUtility.MetadataObjectID);
						if (ci != null)
						{
							metaSQL = ci.Properties.FindItem("Query Source").Value.ToString();
						}
					}

					// Positions start at 0 and GetParameters increments before writing, so the
					// first parameter row gets position 1.
					int tempPosition = 0;
					GetParameters(ref logger, ref results, user, ref tempPosition,-1, metaSQL);
		
				}
				catch (Exception e) 
				{ 
					// Failures in the parameter branch are logged and not rethrown, so the caller
					// gets whatever rows were added.
					logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, e.Message + "\n\n" + e.StackTrace); 
				}
			}

		}
		
		/// <summary>
		/// Adds one results row per parameter generated from the given SQL. The position counter is
		/// passed by reference so a caller can keep numbering across several calls, and it advances
		/// only when the results table has the position column. The data type is the parameter
		/// type's name, with " MultiValue" appended for multi-value parameters, so a multi-value
		/// string shows as "String MultiValue". The method returns true in every case that does not
		/// throw.
		/// </summary>
		internal static bool GetParameters(ref Logger logger, ref DataTable results, ApplicationUser user, ref int position, int depUponPosition,string metaSQL)
		{
			Command cmd = new Command(user);
			DataRow record = null;
			
			cmd.CommandText = metaSQL;
			cmd.Parameters.Generate();

			for (int i = 0; i < cmd.Parameters.Count; i++)
			{
				record = results.NewRow();
				
				if (results.Columns[COL_PARAMETER_ID] != null)
				{
					record[COL_PARAMETER_ID] = cmd.Parameters[i].ID;
				}

				if (results.Columns[COL_PARAMETER_POSITION] != null)
				{
					position = position + 1;
					record[COL_PARAMETER_POSITION] = position;
				}

				if (results.Columns[COL_PARAMETER_CAPTION] != null)
				{
					record[COL_PARAMETER_CAPTION] = cmd.Parameters[i].Caption;  
				}

				if (results.Columns[COL_PARAMETER_DATA_TYPE] != null)
				{
					record[COL_PARAMETER_DATA_TYPE] = cmd.Parameters[i].Type.ToString();
					if (cmd.Parameters[i].IsMultiValue)
					{
						record[COL_PARAMETER_DATA_TYPE] = record[COL_PARAMETER_DATA_TYPE].ToString() + " " + MULTI_VALUE_TYPE;
					}
				}

				if (results.Columns[COL_PARAMETER_DEFAULT] != null)
				{
					record[COL_PARAMETER_DEFAULT] = cmd.Parameters[i].DefaultValue;
				}

				if (results.Columns[COL_PARAMETER_VALUES] != null)
				{
					// Each parameter's choices are stored as XML text produced by
					// GetParameterList.
					record[COL_PARAMETER_VALUES] = GetParameterList(ref logger, ref results, cmd.Parameters[i], user,ref position);
				}

				results.Rows.Add(record);					
			}

			return true;
		}

		/// <summary>
		/// Builds the choice list of one parameter as a DataSet table of VALUE and DISPLAY_VALUE
		/// strings and returns it as XML with an inline schema. The early exits return an empty
		/// string instead of XML, so a reader of this column must accept both forms. Errors are
		/// logged, and the XML of the rows added before the failure is still returned.
		/// </summary>
		internal static string GetParameterList(ref Logger logger, ref DataTable results, CommandParameter parameter, ApplicationUser user, ref int position)
		{
			
			// The table is unnamed, so it gets the default name DataSet assigns; both columns are
			// strings whatever the source type.
			DataSet options = new DataSet();
			options.Tables.Add();
			options.Tables[0].Columns.Add(COL_VALUE, typeof(System.String));
			options.Tables[0].Columns.Add(COL_DISPLAY_VALUE, typeof(System.String));

			DataRow record = null;
						
			try
			{		
				// A null parameter or a parameter without value information has no list and yields
				// "".
				if (parameter == null || parameter.ValuesInfo == null)
				{
					return string.Empty;
				}

				// Static list: each item that is neither null nor DBNull becomes both value and
				// display text.
				if (parameter.ValuesInfo.IsStaticList)
				{
					for (int i = 0; i < ((object[])parameter.ValuesInfo.List).Length; i++)
					{
						if (((object[])parameter.ValuesInfo.List)[i] != null && ((object[])parameter.ValuesInfo.List)[i] != DBNull.Value)
						{
							record = options.Tables[0].NewRow();
							record[COL_VALUE] = ((object[])parameter.ValuesInfo.List)[i];
							record[COL_DISPLAY_VALUE] = ((object[])parameter.ValuesInfo.List)[i];
							options.Tables[0].Rows.Add(record);
						}
					}
				}
				else if (parameter.ValuesInfo.IsCodeList)
				{
					 // Code list: the code table ID is required; without it the result is "".
					 SystemCodeReader	reader = SystemCodeReader.CreateInstance(user);
					 SystemCodeCollection	codes = null;
					 string					tableID = parameter.ValuesInfo.CodeTable;
					 string					refCodeValue = parameter.ValuesInfo.ReferenceCode;
					 string					refTableID = parameter.ValuesInfo.ReferenceTable;
					 if (tableID == null || tableID == string.Empty)
					 {
						 return string.Empty;
					 }
					 
					 // When both a reference table and a reference code are given, the list is the
					 // reference codes of that code restricted to the target table and sorted by
					 // display value; otherwise it is every code of the target table in its stored
					 // order.
					 if (refCodeValue != null && refCodeValue != string.Empty && refTableID != null && refTableID != string.Empty)
					 {
						 // GetCodeKey throws if the reference code is not found, and that
						 // exception ends in the outer catch, which leaves an empty list in the
						 // XML.
						 codes = reader.Tables[refTableID].Codes[GetCodeKey(reader, refTableID, refCodeValue)].GetReferenceCodes(tableID).Sort(SystemCodeProperty.DisplayValue, true, true);
					 }
					 else
					 {
						 codes = reader.Tables[tableID].Codes;
					 }
					 
					 if (codes == null)
					 {
						 return string.Empty;
					 }
					
					for (int i = 0; i < codes.Count; i++)
					{
						record = options.Tables[0].NewRow();
						record[COL_VALUE] = codes[i].Value;
						record[COL_DISPLAY_VALUE] = codes[i].DisplayValue;
						options.Tables[0].Rows.Add(record);
					}
				}
				else if (parameter.ValuesInfo.IsQuery)
				{
					try
					{		
						Command			cmd = new Command(user);

						cmd.CommandText = parameter.ValuesInfo.Query;

						// A choice query that still contains a parameter marker cannot be bound
						// here; the problem is logged as an error, but the query is still
						// executed.
						if(cmd.CommandText.IndexOf("(?") >= 0)
						{
							ServerResources serverResources = new ServerResources();
							string errorWithQuery = serverResources.GetResourceString("LBL_QUERY_SHOWN_DIFFERENT") + "  " + cmd.CommandText;
							errorWithQuery = errorWithQuery.Replace("\"",string.Empty);
							errorWithQuery = errorWithQuery.Replace("{","(");
							errorWithQuery = errorWithQuery.Replace("}",")");
							logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, serverResources.ConstructMessage("ERR_PARAM_QUERY_HAS_PARAM", errorWithQuery));
						}

						// Executed with no parameters and read-only; no rows gives "" rather than
						// an empty XML table.
						Rowset		rowsetPL = cmd.Execute(RowsetMode.ReadOnly);

						if (rowsetPL == null || rowsetPL.Rows.Count <= 0)
						{
							return string.Empty;
						}

						for (int i = 0; i < rowsetPL.Rows.Count; i++)
						{
							// With one column, the value and its text form are the value and
							// display.
							if (rowsetPL.Columns.Count == 1)
							{
								record = options.Tables[0].NewRow();
								record[COL_VALUE] = rowsetPL.Rows[i][0];
								record[COL_DISPLAY_VALUE] = rowsetPL.Rows[i][0] == null ? string.Empty : rowsetPL.Rows[i][0].ToString();
								options.Tables[0].Rows.Add(record);
							}
							else
							{
								StringBuilder dispValue = new StringBuilder();

								// With several columns the value is column 0 and the display is
								// columns 1 onward joined with no separator: row (7, "Red",
								// "Dark") gives value 7 and display "RedDark". A null cell is
								// replaced by the text of column 0.
								for (int j = 1; j < rowsetPL.Columns.Count; j++)
								{
									dispValue.Append(rowsetPL.Rows[i][j] == null ? rowsetPL.Rows[i][0].ToString() : rowsetPL.Rows[i][j].ToString());
								}

								record = options.Tables[0].NewRow();
								record[COL_VALUE] = rowsetPL.Rows[i][0];
								record[COL_DISPLAY_VALUE] = dispValue.ToString();
								options.Tables[0].Rows.Add(record);
							}
						}
					}
					catch (Exception e) 
					{ 
						logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, e.Message + "\n\n" + e.StackTrace); 
					}
				}
			}
			catch (Exception e) 
			{ 
				logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, e.Message + "\n\n" + e.StackTrace);
			}

			// Serialized with its schema so the column types and names travel with the data.
			StringWriter sw = new StringWriter();
			XmlTextWriter xw = new XmlTextWriter(sw);
			options.WriteXml(xw, XmlWriteMode.WriteSchema);

			return sw.ToString();
			
		}

		/// <summary>
		/// Finds the key of the first code whose ID equals the value in the given table. With no
		/// match it throws an exception whose message names the table and value, so callers never
		/// get a zero key for a missing code.
		/// </summary>
		private static long GetCodeKey(SystemCodeReader reader, string tableId, string codeValue)
		{
			long key = 0;
			SystemCodeCollection	codes = reader.Tables[tableId].Codes.Find(SystemCodeProperty.ID, codeValue, true);
			ServerResources serverResources = new ServerResources();
			if (codes != null && codes.Count > 0)
			{
				key = codes[0].Key;
			}
			else
			{
				throw new BeldaviaException(serverResources.ConstructMessage("ERR_LOCATING_REF_CODE", tableId, codeValue));
			}
			return key;
		}

		/// <summary>
		/// Method for selecting all records that meet the criterion of the command passed in and position them for insert/update.
		/// </summary>
		/// <param name="queryCommand">Command Object that has the select criterion.</param>
		/// <param name="viewColumns">Collection of columns in the view definition.</param>
		/// <param name="connection">Connection object: the logged in user in this case.</param>
		/// <param name="records">Records to use for search/position.</param>
		/// <param name="results">Returned records.</param>
		internal static void SelectRecordsForUpdate (ref Logger logger, ref Dexterra.Server.MetaData.Command queryCommand, ref IList viewColumns, ref object connection, ref DataRow[] records, ref DataTable results, ref Context context)
		{
			CommandUtility			commandUtility = null;
			ApplicationUser			user = null;
			ServerResources			serverResources = new ServerResources();
			DataRow					record = null;
			string					errMessage = string.Empty;
			string					columnName = string.Empty;

			// Same connection reuse rule as SelectRecords.
			if (connection == null)
			{
				user = GetUser(ref logger, queryCommand.Definition.Connection.ConnectionText);
			}
			else
			{
				user = (ApplicationUser) connection;
			}
		
			// Command settings come from the definition's source XML, just as for selection.
			commandUtility = (CommandUtility)XmlUtils.Deserialize(typeof(CommandUtility), queryCommand.Definition.SourceText);

			logger.WriteLine(TraceLevel.Verbose, ADAPTER_NAME, "Selecting Records for Update for Command: " + commandUtility.Name + "    Metadata Object ID: " + commandUtility.MetadataObjectID);

			try
			{
				// Only entity and relationship families are handled; any other metadata type
				// leaves the results table unchanged.
				if (commandUtility.MetadataType == TYPE_ENTITY_FAMILIES)
				{
					Entity		mEntity = null;
					long			key = 0;
					for (int i = 0; i < records.Length; i++)
					{	
						// Each input row must have ENTY_KEY; a row without it is logged and gets
						// no output row.
						if (records[i].Table.Columns[COL_ENTY_KEY] != null)
						{
							// A null or non-numeric key throws here, outside the inner try, so the
							// outer catch ends processing of all remaining rows.
							key = Convert.ToInt64(records[i][COL_ENTY_KEY]);
							
							try
							{
								// A lookup that throws is logged as a warning and treated as not
								// found.
								mEntity = Entity.ExistingEntity(user, key);
							}
							catch (Exception e)
							{ 
								logger.WriteLine(TraceLevel.Warning, ADAPTER_NAME, e.Message + "\n\n" + e.StackTrace); 
								mEntity = null;
							}

							// When the entity is missing, the input row is echoed back, with the
							// key, so the caller still gets one output row per input row.
							if (mEntity == null)
							{
								errMessage = serverResources.GetResourceString("ERR_LOCATING_RECORD");
						
								errMessage = errMessage + GetRowValues(records[i]);
							
								logger.WriteLine(TraceLevel.Warning, ADAPTER_NAME, errMessage);
								
								record = results.NewRow();
								
								for (int j = 0; j < results.Columns.Count; j++)
								{
									columnName = results.Columns[j].ColumnName;
									// Columns whose names start with "_mac" are never copied, in
									// either the echo path or the loaded path.
									if (!columnName.StartsWith("_mac") && columnName != COL_ENTY_KEY)
									{
										if (results.Columns[columnName] != null)
										{
											record[columnName] = records[i][columnName];
										}
									}
									else if (!columnName.StartsWith("_mac")  && columnName == COL_ENTY_KEY)
									{
										if (results.Columns[columnName] != null)
										{
											record[columnName] = key;
										}
									}
								}

								results.Rows.Add(record);
							}
							else
							{
								// For a found entity the row is rebuilt from its current field
								// values; a column with no matching field keeps its default value.
								record = results.NewRow();
								
								for (int j = 0; j < results.Columns.Count; j++)
								{
									columnName = results.Columns[j].ColumnName;
									
									if (!columnName.StartsWith("_mac") && columnName != COL_ENTY_KEY)
									{
										if (results.Columns[columnName] != null)
										{
											if (mEntity.Fields[columnName] != null)
											{
												record[columnName] = mEntity.Fields[columnName].Value;
											}
										}
									}
									else if (!columnName.StartsWith("_mac") && columnName == COL_ENTY_KEY)
									{
										if (results.Columns[columnName] != null)
										{
											record[columnName] = mEntity.Key;
										}
									}
								}

								results.Rows.Add(record);
								// Disposed only after all its values are copied into the row.
								mEntity.Dispose();
							}
						}
						else
						{
							// Logs a missing ENTY_KEY column; the loop then goes on to the next
							// row.
							errMessage = serverResources.ConstructMessage("ERR_REQ_COL_MISSING", COL_ENTY_KEY);

							logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, errMessage);
						}
					}
				}
				else if (commandUtility.MetadataType == TYPE_RELATIONSHIP_FAMILIES)
				{
					Relationship		mRelationship = null;
					Entity				mEntityPred = null;
					Entity				mEntitySucc = null;
					long				keyRel = 0;
					long				keyPred = 0;
					long				keySucc = 0;
					MetadataReader		reader = MetadataReader.CreateInstance(user);
					// The relationship family is looked up once for all rows; its key is needed to
					// find each existing relationship.
					RelationshipFamily	family = (RelationshipFamily) reader.RelationshipFamilies.FindItem(commandUtility.MetadataObjectID);
					
					for (int i = 0; i < records.Length; i++)
					{	
						// All three key columns must exist on the input row, or the row is logged
						// and skipped.
						if (records[i].Table.Columns[COL_REL_KEY] != null && records[i].Table.Columns[COL_ENTY_PRED_KEY] != null && records[i].Table.Columns[COL_ENTY_SUCC_KEY] != null)
						{	
							keyRel = Convert.ToInt64(records[i][COL_REL_KEY]);

							keyPred = Convert.ToInt64(records[i][COL_ENTY_PRED_KEY]);
							
							keySucc = Convert.ToInt64(records[i][COL_ENTY_SUCC_KEY]);
							
							logger.WriteLine(TraceLevel.Verbose, ADAPTER_NAME, "Locating Predecessor in Family with Key: " + keyPred.ToString());
							// Both entities are looked up one after the other; a failure in either
							// is logged as a warning and leaves that entity null.
							try
							{
								mEntityPred = Entity.ExistingEntity(user, keyPred);
							}
							catch (Exception e)
							{ 
								logger.WriteLine(TraceLevel.Warning, ADAPTER_NAME, e.Message + "\n\n" + e.StackTrace); 
								mEntityPred = null;
								mRelationship = null;
							}

							logger.WriteLine(TraceLevel.Verbose, ADAPTER_NAME, "Locating Successor in Family with Key: " + keySucc.ToString());
							try
							{
								mEntitySucc = Entity.ExistingEntity(user, keySucc);
							}
							catch (Exception e)
							{ 
								logger.WriteLine(TraceLevel.Warning, ADAPTER_NAME, e.Message + "\n\n" + e.StackTrace); 
								mEntitySucc = null;
								mRelationship = null;
							}

							// If either end is missing, the input row is echoed back with its
							// three keys, as in the entity case.
							if (mEntitySucc == null || mEntityPred == null)
							{
								errMessage = serverResources.GetResourceString("ERR_LOCATING_LINK");
							
								errMessage = errMessage + GetRowValues(records[i]);
							
								logger.WriteLine(TraceLevel.Warning, ADAPTER_NAME, errMessage);
								record = results.NewRow();
								
								for (int j = 0; j < results.Columns.Count; j++)
								{
									columnName = results.Columns[j].ColumnName;
									if (!columnName.StartsWith("_mac") && columnName != COL_REL_KEY && columnName != COL_ENTY_PRED_KEY && columnName != COL_ENTY_SUCC_KEY)
									{
										if (results.Columns[columnName] != null)
										{
											record[columnName] = records[i][columnName];
										}
									}
									else if (!columnName.StartsWith("_mac") && columnName == COL_REL_KEY)
									{
										if (results.Columns[columnName] != null)
										{
											record[columnName] = keyRel;
										}
									}
									else if (!columnName.StartsWith("_mac") && columnName == COL_ENTY_PRED_KEY)
									{
										if (results.Columns[columnName] != null)
										{
											record[columnName] = keyPred;
										}
									}
									else if (!columnName.StartsWith("_mac") && columnName == COL_ENTY_SUCC_KEY)
									{
										if (results.Columns[columnName] != null)
										{
											record[columnName] = keySucc;
										}
									}
								}
								results.Rows.Add(record);
							}
							else
							{
								try
								{
									// The relationship is found by family and by its two entities;
									// the ENRL_KEY value in the row is not used for the lookup.
									mRelationship = Relationship.ExistingRelationship(user, family.Key, mEntityPred, mEntitySucc);
								}
								catch (Exception e)
								{ 
									logger.WriteLine(TraceLevel.Warning, ADAPTER_NAME, e.Message + "\n\n" + e.StackTrace); 
									mRelationship = null;
								}

								// Relationship not found: echo the input row with its three keys.
								if (mRelationship == null)
								{
									errMessage = serverResources.GetResourceString("ERR_LOCATING_RECORD");
							
									errMessage = errMessage + GetRowValues(records[i]);
							
									logger.WriteLine(TraceLevel.Warning, ADAPTER_NAME, errMessage);
									
									record = results.NewRow();
									
									for (int j = 0; j < results.Columns.Count; j++)
									{
										columnName = results.Columns[j].ColumnName;
										if (!columnName.StartsWith("_mac") && columnName != COL_REL_KEY && columnName != COL_ENTY_PRED_KEY && columnName != COL_ENTY_SUCC_KEY)
										{
											if (results.Columns[columnName] != null)
											{
												record[columnName] = records[i][columnName];
											}
										}
										else if (!columnName.StartsWith("_mac") && columnName == COL_REL_KEY)
										{
											if (results.Columns[columnName] != null)
											{
												record[columnName] = keyRel;
											}
										}
										else if (!columnName.StartsWith("_mac") && columnName == COL_ENTY_PRED_KEY)
										{
											if (results.Columns[columnName] != null)
											{
												record[columnName] = keyPred;
											}
										}
										else if (!columnName.StartsWith("_mac") && columnName == COL_ENTY_SUCC_KEY)
										{
											if (results.Columns[columnName] != null)
											{
												record[columnName] = keySucc;
											}
										}
									}
									results.Rows.Add(record);
								}
								else
								{
									// Found: each column is filled from the relationship's field
									// values, and the three key columns from the relationship and
									// its two ends.
									record = results.NewRow();
								
									for (int j = 0; j < results.Columns.Count; j++)
									{
										columnName = results.Columns[j].ColumnName;
									
										if (!columnName.StartsWith("_mac") && columnName != COL_REL_KEY && columnName != COL_ENTY_PRED_KEY && columnName != COL_ENTY_SUCC_KEY)
										{
											if (results.Columns[columnName] != null)
											{
												if (mRelationship.Fields[columnName] != null)
												{
													record[columnName] = mRelationship.Fields[columnName].Value;
												}
											}
										}
										else if (!columnName.StartsWith("_mac") && columnName == COL_REL_KEY)
										{
											if (results.Columns[columnName] != null)
											{
												record[columnName] = mRelationship.Key;
											}
										}
										else if (!columnName.StartsWith("_mac") && columnName == COL_ENTY_PRED_KEY)
										{
											if (results.Columns[columnName] != null)
											{
												record[columnName] = mRelationship.Predecessor.Key;
											}
										}
										else if (!columnName.StartsWith("_mac") && columnName == COL_ENTY_SUCC_KEY)
										{
											if (results.Columns[columnName] != null)
											{
												record[columnName] = mRelationship.Successor.Key;
											}
										}
									}

									results.Rows.Add(record);
								}
							}
							// All three objects are disposed once the row is done, whichever path
							// was taken.
							if (mEntityPred != null)
							{
								mEntityPred.Dispose();
							}
							if (mEntitySucc != null)
							{
								mEntitySucc.Dispose();
							}
							if (mRelationship != null)
							{
								mRelationship.Dispose();
							}
						}
						else
						{
							errMessage = serverResources.ConstructMessage("ERR_REQ_COL_MISSING", COL_ENTY_KEY);

							logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, errMessage);
						}
					}
				}
			}
			catch (Exception e) 
			{ 
				// Errors are logged and swallowed, so the caller sees only the rows produced
				// before the failure.
				logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, e.Message + "\n\n" + e.StackTrace); 
			}

		}

		/// <summary>
		/// Method for inserting/updating records based on the datastream.  
		/// Handles new records as well as added fields in the dataset.
		/// </summary>
		/// <param name="actionIsInsert">If the action/mode is an insert or update from the view.</param>
		/// <param name="commandUtility">Name of the view.</param>
		/// <param name="records">Added fields with new records.</param>
		internal static void InsertUpdateEntity(ref Logger logger, bool actionIsInsert, CommandUtility commandUtility, ref Dexterra.Server.MetaData.Command addCommand, ref IList viewColumns, ref object connection, ref object transaction, ref DataRow[] records, ref Context context, ref Updater updater)
		{	
			ApplicationUser			user = null;
			ServerResources			serverResources = new ServerResources();
			string					errMessage = string.Empty;
			

			try
			{
				// Connection reuse as in the select methods; the caller supplies either a user or
				// a command whose connection text can log in.
				if (connection == null)
				{
					user = GetUser(ref logger, addCommand.Definition.Connection.ConnectionText);
				}
				else
				{
					user = (ApplicationUser) connection;
				}
				// The updater is created on first use and handed back by reference, so later calls
				// with the same variable reuse it.
				if (updater == null)
				{
					updater = new Updater(user);
				}

				MetadataReader		reader = MetadataReader.CreateInstance(user);
				Family				family = reader.EntityFamilies.FindItem(commandUtility.MetadataObjectID);
				Entity				mEntity = null;	
				string					mField = string.Empty;
				DataRow					record = null;					
				// The parameter XML names the fields this command writes; only those fields are
				// copied from each row.
				ArrayList				parametersList = GetParametersFromXML(commandUtility.ParametersXML);
				
				for (int i = 0; i < records.Length; i++)
				{
					try
					{
						record = records[i];
						// A row without ENTY_KEY gets a row error, and the break stops every
						// following row as well.
						if(record.Table.Columns[COL_ENTY_KEY] == null)
						{
							errMessage = serverResources.ConstructMessage("ERR_REQ_COL_MISSING", COL_ENTY_KEY);
							records[i].RowError = errMessage;
							logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, errMessage);
							break;
						}
						// Insert always creates a new entity in the family; update has to find the
						// existing one from the ENTY_KEY parameter.
						if (actionIsInsert)
						{
							logger.WriteLine(TraceLevel.Verbose, ADAPTER_NAME, "Inserting Record into " + family.ID + ", using the Command: " + commandUtility.Name);
							mEntity = Entity.NewEntity(user, family.Key);
						}
						else
						{
							logger.WriteLine(TraceLevel.Verbose, ADAPTER_NAME, "Updating Record in " + family.ID + ", using the Command: " + commandUtility.Name);
							
							mEntity = null;				
							// ENTY_KEY must be one of the command's parameters for an update; if
							// it is not, the entity stays null and the row is skipped below.
							for (int j = 0; j < parametersList.Count; j ++)
							{
								mField = parametersList[j].ToString();
								
								if (record.Table.Columns[mField] != null && mField == COL_ENTY_KEY)
								{
									try
									{
										mEntity = Entity.ExistingEntity(user, Convert.ToInt64(record[mField]));
										break;
									}
									catch (Exception e)
									{ 
										logger.WriteLine(TraceLevel.Warning, ADAPTER_NAME, e.Message + "\n\n" + e.StackTrace); 
										mEntity = null;
										break;
									}
								}
							}
						}
						
						// A row whose entity cannot be created or found is accepted without a row
						// error, so it no longer counts as pending.
						if (mEntity == null)
						{
							records[i].AcceptChanges();
							continue;
						}
						
						record = records[i];
						// Copies each listed field except the key from the row to the entity.
						for (int j = 0; j < parametersList.Count; j ++)
						{
							try
							{
								mField = parametersList[j].ToString();
							
								if (mField != COL_ENTY_KEY)
								{
								
									// Fields missing from the entity are logged and skipped.
									// Calculated fields, columns missing from the row and DBNull
									// values are never written, so a null in the row leaves the
									// stored value as it is.
									if (mEntity.Fields[mField] == null)
									{
										logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, serverResources.ConstructMessage("ERR_FIELD_MISSING", mEntity.Family.ID, mField));
									}
									else if (mEntity.Fields[mField].MetadataField != null && !mEntity.Fields[mField].MetadataField.IsCalculated && record.Table.Columns[mField] != null && !(record[mField] == DBNull.Value))
									{
							  			logger.WriteLine(TraceLevel.Verbose, ADAPTER_NAME, "Setting Field Value for Field: " + mField + "   Value: " + record[mField].ToString());
										mEntity.Fields[mField].Value = record[mField];
									}
								}
							}
							catch (Exception e)
							{ 
								// A failed field write marks the row and is logged, but the
								// remaining fields are still written and the entity is still
								// saved.
								records[i].RowError = e.Message;
								string msg = serverResources.ConstructMessage("LBL_FAMILY_FIELD", mEntity.Family.ID, mField);
								logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, msg + "\n\n" + e.Message + "\n\n" + e.StackTrace); 
							}
						}
						// Saves the entity; an exception here goes to the per-row catch and gives
						// a row error.
						mEntity.Update();
						records[i].AcceptChanges();		
						
						// After saving, the key and each listed field are read back into the row
						// so values set on the server, such as the new key on insert, reach the
						// caller.
						for (int j = 0; j < parametersList.Count; j ++)
						{
							mField = parametersList[j].ToString();
							
							if (record.Table.Columns[mField] != null && mField == COL_ENTY_KEY)
							{
								// The key column may have been created read-only, so that flag is
								// cleared before the new key is written.
								record.Table.Columns[mField].ReadOnly = false;
								record[mField] = mEntity.Key;
							}
							else if (record.Table.Columns[mField] != null && mEntity.Fields[mField] != null)
							{
								record[mField] = mEntity.Fields[mField].Value;
							}
						}
						// Accepts again so the values written back do not leave the row marked as
						// modified.
						records[i].AcceptChanges();
					}
					catch (Exception e)
					{ 
						records[i].RowError = e.Message;
						logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, e.Message + "\n\n" + e.StackTrace);
					}
					finally
					{
						// The entity is disposed whether the row succeeded, failed or was skipped.
						if(mEntity != null)
						{
							mEntity.Dispose();
						}
					}
				}	
			}
			catch (Exception e) 
			{ 
				logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, e.Message + "\n\n" + e.StackTrace);
				// Failures outside the row loop, such as metadata lookup, are logged and rethrown.
				throw;
			}
		}

		/// <summary>
		/// Method for inserting/updating records based on the datastream.  
		/// Handles new records as well as added fields in the dataset.
		/// </summary>
		/// <param name="actionIsInsert">If the action/mode is an insert or update from the view.</param>
		/// <param name="commandUtility">Name of the view.</param>
		/// <param name="records">Added fields with new records.</param>
		internal static void InsertUpdateRelationship(ref Logger logger, bool actionIsInsert, CommandUtility commandUtility, ref Dexterra.Server.MetaData.Command addCommand, ref IList viewColumns, ref object connection, ref object transaction, ref DataRow[] records, ref Context context, ref Updater updater)
		{
			ApplicationUser			user = null;
			string					errMessage = string.Empty;
			ServerResources			serverResources = new ServerResources();

			try
			{
				if (connection == null)
				{
					user = GetUser(ref logger, addCommand.Definition.Connection.ConnectionText);
				}
				else
				{
					user = (ApplicationUser) connection;
				}
				
				// Same updater handling as for entities: created on first use and returned to the
				// caller.
				if (updater == null)
				{
					updater = new Updater(user);
				}

				MetadataReader		reader = MetadataReader.CreateInstance(user);

				RelationshipFamily	family = (RelationshipFamily) reader.RelationshipFamilies.FindItem(commandUtility.MetadataObjectID);
				Entity				mEntityPred = null;
				Entity				mEntitySucc = null;
				Relationship		mRelationship = null;
				string					mField = string.Empty;
				DataRow					record = null;
				ArrayList				parametersList = GetParametersFromXML(commandUtility.ParametersXML);
				// Declared once for all rows; once a row lacks a key column the flag stays false
				// and the loop ends.
				bool					bOkay = true;
				
				for (int i = 0; i < records.Length; i++)
				{
					try
					{
						mRelationship = null;
						if (actionIsInsert)
						{
							logger.WriteLine(TraceLevel.Verbose, ADAPTER_NAME, "Inserting Link into " + family.ID + ", using the Command: " + commandUtility.Name);
						}
						else
						{
							logger.WriteLine(TraceLevel.Verbose, ADAPTER_NAME, "Updating Link in " + family.ID + ", using the Command: " + commandUtility.Name);
						}
						
						record = records[i];
						errMessage = string.Empty;
						// Each missing key column adds its own message to the row error, separated
						// by two spaces, so one row can report all three.
						if (record.Table.Columns[COL_REL_KEY] == null)
						{
							errMessage = serverResources.ConstructMessage("ERR_REQ_COL_MISSING", COL_REL_KEY);
							records[i].RowError = records[i].RowError + "  " + errMessage;
							logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, errMessage);
							bOkay = false;
						}
						if (record.Table.Columns[COL_ENTY_PRED_KEY] == null)
						{
							errMessage = serverResources.ConstructMessage("ERR_REQ_COL_MISSING", COL_ENTY_PRED_KEY);
							records[i].RowError = records[i].RowError + "  " + errMessage;
							logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, errMessage);
							bOkay = false;
						}
						if (record.Table.Columns[COL_ENTY_SUCC_KEY] == null)
						{
							errMessage = serverResources.ConstructMessage("ERR_REQ_COL_MISSING", COL_ENTY_SUCC_KEY);
							records[i].RowError = records[i].RowError + "  " + errMessage;
							logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, errMessage);
							bOkay = false;
						}

						if (!bOkay)
						{
							break;
						}
							
						logger.WriteLine(TraceLevel.Verbose, ADAPTER_NAME, "Locating Predecessor in Family with Key: " + record[COL_ENTY_PRED_KEY].ToString());
						try
						{
							// The two ends come from the predecessor and successor key columns,
							// not from the parameter list; a lookup that throws leaves that end
							// null.
							mEntityPred = Entity.ExistingEntity(user, Convert.ToInt64(record[COL_ENTY_PRED_KEY]));
						}
						catch (Exception e)
						{ 
							logger.WriteLine(TraceLevel.Warning, ADAPTER_NAME, e.Message + "\n\n" + e.StackTrace); 
							mEntityPred = null;
						}

						logger.WriteLine(TraceLevel.Verbose, ADAPTER_NAME, "Locating Successor in Family with Key: " + record[COL_ENTY_SUCC_KEY].ToString());
						try
						{
							mEntitySucc = Entity.ExistingEntity(user, Convert.ToInt64(record[COL_ENTY_SUCC_KEY]));
						}
						catch (Exception e)
						{ 
							logger.WriteLine(TraceLevel.Warning, ADAPTER_NAME, e.Message + "\n\n" + e.StackTrace); 
							mEntitySucc = null;
						}

						// A link with a missing end is accepted without a row error and without
						// changes.
						if (mEntitySucc == null || mEntityPred == null)
						{
							records[i].AcceptChanges();
						}
						else 
						{
							// Insert creates a new link between the two entities; update finds the
							// existing link for that pair.
							if (actionIsInsert)
							{
								mRelationship = Relationship.NewRelationship(user, family.Key, mEntityPred, mEntitySucc);
							}
							else
							{
								try
								{
									// A lookup that throws is logged and treated as not found, and
									// the row is then accepted unchanged.
									mRelationship = Relationship.ExistingRelationship(user, family.Key, mEntityPred, mEntitySucc);
								}
								catch (Exception e)
								{ 
									logger.WriteLine(TraceLevel.Warning, ADAPTER_NAME, e.Message + "\n\n" + e.StackTrace); 
									mRelationship = null;
								}	
							}
							if (mRelationship == null)
							{
								records[i].AcceptChanges();
							}
							else
							{
                                for (int j = 0; j < parametersList.Count; j++)
                                {
                                    try
                                    {
                                        mField = parametersList[j].ToString();

                                        // The three key columns are never written to relationship
                                        // fields; the same null, calculated and missing-column
                                        // rules as for entities apply.
                                        if (mField != COL_REL_KEY && mField != COL_ENTY_PRED_KEY && mField != COL_ENTY_SUCC_KEY)
                                        {
                                            if (mRelationship.Fields[mField] == null)
                                            {
                                                logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, serverResources.ConstructMessage("ERR_FIELD_MISSING", mRelationship.Family.ID, mField));
                                            }
                                            else if (mRelationship.Fields[mField].MetadataField != null && !mRelationship.Fields[mField].MetadataField.IsCalculated && record.Table.Columns[mField] != null && !(record[mField] == DBNull.Value))
                                            {
                                                logger.WriteLine(TraceLevel.Verbose, ADAPTER_NAME, "Setting Field Value for Field: " + mField + "   Value: " + record[mField].ToString());
                                                mRelationship.Fields[mField].Value = record[mField];
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        records[i].RowError = e.Message;
                                        string msg = serverResources.ConstructMessage("LBL_FAMILY_FIELD", mRelationship.Family.ID, mField);
                                        logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, msg + "\n\n" + e.Message + "\n\n" + e.StackTrace);
                                    }
                                }

                                // Saves the link; an exception here goes to the per-row catch and
                                // gives a row error.
                                mRelationship.Update();
                                records[i].AcceptChanges();

                                // Writes the relationship key and both end keys back into the row,
                                // clearing read-only on each key column first, then refreshes the
                                // other listed fields.
                                for (int j = 0; j < parametersList.Count; j++)
                                {
                                    mField = parametersList[j].ToString();

                                    if (record.Table.Columns[mField] != null && mField == COL_REL_KEY)
                                    {
                                        record.Table.Columns[mField].ReadOnly = false;
                                        record[mField] = mRelationship.Key;
                                    }
                                    else if (record.Table.Columns[mField] != null && mField == COL_ENTY_PRED_KEY)
                                    {
                                        record.Table.Columns[mField].ReadOnly = false;
                                        record[mField] = mRelationship.Predecessor.Key;
                                    }
                                    else if (record.Table.Columns[mField] != null && mField == COL_ENTY_SUCC_KEY)
                                    {
                                        record.Table.Columns[mField].ReadOnly = false;
                                        record[mField] = mRelationship.Successor.Key;
                                    }
                                    else if (record.Table.Columns[mField] != null && mRelationship.Fields[mField] != null)
                                    {
                                        record[mField] = mRelationship.Fields[mField].Value;
                                    }
                                }

                                records[i].AcceptChanges();
							}
						}
					}
					catch (Exception e)
					{
						records[i].RowError = e.Message;
						logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, e.Message + "\n\n" + e.StackTrace);
					}
					finally
					{
						// All three objects are disposed in the finally block, so they are
						// released on success, on skip and on failure.
						if(mEntityPred != null)
						{
							mEntityPred.Dispose();
						}
						if(mEntitySucc != null)
						{
							mEntitySucc.Dispose();
						}
						if(mRelationship != null)
						{
							mRelationship.Dispose();
						}
					}	
				}
			}
			catch (Exception e) 
			{ 
				logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, e.Message + "\n\n" + e.StackTrace); 
				throw;
			}

		}

		/// <summary>
		/// Method to delete records.  Works with records fields table.  dr.delete.
		/// </summary>
		/// <param name="commandUtility">Command Type.</param>
		/// <param name="records">Array of records to delete.</param>
		internal static void DeleteEntity(ref Logger logger, CommandUtility commandUtility, ref Dexterra.Server.MetaData.Command removeCommand, ref IList viewColumns, ref object connection, ref object transaction, ref DataRow[] records, ref Context context, ref Updater updater)
		{
			ApplicationUser				user = null;
			ServerResources			serverResources = new ServerResources();

			try
			{
				if (connection == null)
				{
					user = GetUser(ref logger, removeCommand.Definition.Connection.ConnectionText);
				}
				else
				{
					user = (ApplicationUser) connection;
				}
				
				// The updater is created here if needed and returned, as in the insert and update
				// methods.
				if (updater == null)
				{
					updater = new Updater(user);
				}

				MetadataReader	reader = MetadataReader.CreateInstance(user);
				Family				family = reader.EntityFamilies.FindItem(commandUtility.MetadataObjectID);
				Entity mEntity = null;
				ColumnDefinition	columnDefinition = null;
				DataRow		datarow = null; 

				for (int i = 0; i < records.Length; i++)
				{
					try
					{
						mEntity = null;
						datarow = records[i];

						// The key is found by looking for ENTY_KEY among the view columns; a row
						// or view without it is left unchanged with no error.
						for (int j = 0; j < viewColumns.Count; j ++)
						{
							columnDefinition = (ColumnDefinition) viewColumns[j];

							// The entity is loaded by key; a lookup that throws is caught below
							// and its message becomes the row error.
							if (datarow.Table.Columns[columnDefinition.Name] != null && columnDefinition.Name == COL_ENTY_KEY)
							{
								mEntity = Entity.ExistingEntity(user, Convert.ToInt64(datarow[columnDefinition.Name]));

								// When the lookup returns null, the row error lists each view
								// column as "name: value", using NULL_VALUE for empty cells.
								if (mEntity == null)
								{
									string log = string.Empty;
									datarow = records[i];
									
									// Cells are read by view column position, so this text assumes
									// the row's columns are in view order.
									for (int x = 0; x < viewColumns.Count; x++)
									{
										columnDefinition = (ColumnDefinition)viewColumns[x];
										log = log + columnDefinition.Name + ": ";
										if (datarow[x] == null || datarow[x] == DBNull.Value)
										{
											log += NULL_VALUE;
										}
										else
										{
											log += datarow[x].ToString();
										}
									}
									records[i].RowError = serverResources.GetResourceString("ERR_LOCATING_RECORD") + "  " + log;
									break;
								}
				
								// Marked for delete with the destroy action, then saved; the
								// delete takes effect in the Update call.
								mEntity.MarkForDelete(DataClassConstants.ENTY_DELETEACTION_DESTROY);
				
								mEntity.Update();
								
								// Accepting the row clears its pending delete state once the
								// server delete has succeeded.
								records[i].AcceptChanges();
								break;
							}
						}
					}
					catch (Exception e)
					{ 
						// The error is stored on the row and logged, and the loop moves on to the
						// next record.
						records[i].RowError = e.Message;
						logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, e.Message + "\n\n" + e.StackTrace);
					}
					finally
					{
						if(mEntity != null)
						{
							mEntity.Dispose();
						}
					}	
				}
			}
			catch (Exception e) 
			{ 
				logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, e.Message + "\n\n" + e.StackTrace); 
				throw;
			}
		}

		#endregion

		/// <summary>
		/// Removes the enclosing bracket, quote or brace from a column ID or caption returned by a
		/// query. Everything up to and including the first opening mark is dropped, then everything
		/// from the first closing mark on: "[NAME]" gives "NAME" and "\"Part No\"" gives "Part No".
		/// Text with no marks comes back unchanged.
		/// </summary>
		private static string StripEncasementCharacters(string fieldID)
		{
			int i;
			// Each assignment runs only if the test before it failed, so i ends up at the first
			// "[" if there is one, otherwise the first quote, otherwise the first "{".
			if ((i = fieldID.IndexOf("[")) >= 0 || (i = fieldID.IndexOf("\"")) >= 0 || (i = fieldID.IndexOf("{")) >= 0)
			{
				i = i + 1;
				fieldID = fieldID.Substring(i, fieldID.Length - i);
			}

			// The closing search runs on the already shortened text, so for a quoted name the
			// second quote is now the first one found.
			if ((i = fieldID.IndexOf("]")) >= 0 || (i = fieldID.IndexOf("\"")) >= 0 || (i = fieldID.IndexOf("}")) >= 0)
			{
                fieldID = fieldID.Substring(0, i);
			}

			return fieldID;
		}

		/// <summary>
		/// Method converts the record's values into a string.
		/// </summary>
		/// <param name="datarow">DataRow</param>
		/// <returns>String, format is a comma separated list of values</returns>
		private static string GetRowValues(DataRow datarow)
		{
			// Joins every cell of the row with ", ", writing NULL_VALUE for empty cells: a row (5,
			// null, "x") gives "5, NULL, x".
			string log = string.Empty;
			
			for (int x = 0; x < datarow.Table.Columns.Count; x++)
			{
				if (log.Length > 0)
				{
					log += ", ";
				}
				if (datarow[x] == null || datarow[x] == DBNull.Value)
				{
					log += NULL_VALUE;
				}
				else
				{
					log += datarow[x].ToString();
				}
			}

			return log;
		}

		/// <summary>
		/// Method converts a metadatatype into a system data type.
		/// </summary>
		/// <param name="mType"></param>
		/// <returns>System Data type</returns>
		private static Type GetSystemDataType(DataType mType)
		{
			// Numeric maps to Double, Time to DateTime, Logical to Boolean, String and Text to
			// String, and Undefined to Object; any other value keeps the String default.
			Type returnValue = typeof(System.String);
			switch(mType)
			{
				case DataType.String:
					returnValue = typeof(System.String);
					break;
				case DataType.Numeric:
					returnValue = typeof(System.Double);
					break;
				case DataType.Time:
					returnValue = typeof(System.DateTime);
					break;
				case DataType.Logical:
					returnValue = typeof(System.Boolean);
					break;
				case DataType.Text:
					returnValue = typeof(System.String);
					break;
				case DataType.Undefined:
					returnValue = typeof(System.Object);
					break;
			}
			return returnValue;
		}
		
		/// <summary>
		/// Method to create the column.
		/// </summary>
		/// <param name="id">*The ID of the column: FamilyID_FieldID*</param>
		/// <param name="caption">*The caption of the column - User Readable*</param>
		/// <param name="dataType">*Data Type: Metadata DataType*</param>
		/// <param name="length">*Length</param>
		/// <param name="isID">*Is this an ID field? True/False</param>
		/// <param name="isRequired">*Is this a Required field True/False</param>
		/// <param name="isPrimaryKey">*Is this a unique key field? True/False</param>
		/// <param name="isReadOnly">*Is this a read only field? True/False</param>
		/// <param name="isSystemField">*Is this a system field? True/False</param>
		/// <returns>*DataColumn with all the information</returns>
		private static DataColumn CreateColumn(string id, string caption, DataType dataType, int length, bool isID, bool isRequired, bool isPrimaryKey, bool isReadOnly, bool isSystemField)
		{
			DataColumn column;

			// Key-like columns (system fields, or IDs containing "_KEY" in any case) that are
			// numeric become Int64 rather than Double, so a key such as 12345 is held as a whole
			// number.
			if (isSystemField || id.ToUpperInvariant().IndexOf("_KEY") >= 0)
			{
				if (dataType == DataType.Numeric)
				{
					column = new DataColumn(id, typeof(Int64));
				}
				else
				{
					column = new DataColumn(id, GetSystemDataType(dataType));
				}
			}
			else
			{
				column = new DataColumn(id, GetSystemDataType(dataType));
			}
			column.Caption = caption;
			// Only String and Text columns get a MaxLength; other types ignore the length
			// argument.
			if (dataType == DataType.String)
			{
				if (length > 0)
				{
					column.MaxLength = length;
				}
				else
				{
					// A String column with length 0 or -1 gets MaxLength 1, not unlimited.
					column.MaxLength = MIN_TEXT_LENGTH;
				}
			}
			// Text columns always get MAX_TEXT_LENGTH, whatever length was passed.
			if (dataType == DataType.Text)
			{
				column.MaxLength = MAX_TEXT_LENGTH;
			}
			

			// The extended properties carry flags that DataColumn cannot express itself, such as
			// the ID, required and system flags.
			column.ExtendedProperties.Add(PROP_ACTUAL_ID, id);
			column.ExtendedProperties.Add(PROP_IS_ID, isID);
			column.ExtendedProperties.Add(PROP_IS_REQUIRED, isRequired);
			column.ExtendedProperties.Add(PROP_IS_SYSTEM_FIELD, isSystemField);
			// The unique flag is what makes a column the row identifier; read-only is applied last
			// so it does not block the setup above.
			column.Unique = isPrimaryKey;
			column.ReadOnly = isReadOnly;

			return column;
		}


		/// <summary>
		/// Method validates if the command query is a SELECT statement.
		/// </summary>
		/// <param name="metaSQL">SQL to check - usually the Source property</param>
		/// <returns>Boolean - True if it is a SELECT statement, false if it is not.</returns>
		private static bool QueryIsSelect(string metaSQL)
		{
			int select = -1;
			int update = -1;
			int insert = -1;
			int delete = -1;

			// The test is case-insensitive because it works on an upper-cased copy.
			metaSQL = metaSQL.ToUpperInvariant();

			// Text that starts with SELECT is accepted at once; leading whitespace skips this
			// shortcut but the checks below still accept it.
			if (metaSQL.StartsWith(COMMAND_SELECT))
			{
				return true;
			}

			// Text with no SELECT anywhere is rejected.
			select = metaSQL.IndexOf(COMMAND_SELECT);

			if (select < 0)
			{
				return false;
			}

			update = metaSQL.IndexOf(COMMAND_UPDATE);
			insert = metaSQL.IndexOf(COMMAND_INSERT);
			delete = metaSQL.IndexOf(COMMAND_DELETE);

			// Rejected if UPDATE, INSERT or DELETE appears before the first SELECT: "INSERT INTO T
			// SELECT ..." fails, while "SELECT UPDATED FROM T" passes because the match comes
			// after SELECT. The search is by substring, so the keywords inside longer words count
			// too.
			if ((update >= 0 && update < select) || (insert >= 0 && insert < select) || (delete >= 0 && delete < select))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Method runs a SELECT query, its parameters left unset, and makes a Beldavia field of each of its result columns.
		/// </summary>
		/// <param name="user">The logged in user.</param>
		/// <param name="metaSQL">SQL of the query - usually the Source property</param>
		/// <param name="fields">Returned ArrayList of BeldaviaFields, in the order of the result columns.</param>
		internal static void GetBeldaviaFieldsFromQuery(ref Logger logger, ApplicationUser user, string metaSQL, out ArrayList fields)
		{
			fields = new ArrayList();
			BeldaviaField field = null;

			try
			{
				// Only SELECT text is run to discover columns; anything else is logged and gives
				// an empty field list.
				if (!QueryIsSelect(metaSQL))
				{
					logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, "Query is not a SELECT statement: " + metaSQL);
					return;
				}

				Command cmd = new Command(user);
				Rowset rs = null;

				cmd.CommandText = metaSQL;
				// Parameters are generated but left unset; the query is run only to read its
				// column definitions.
				cmd.Parameters.Generate();
				// Only the rowset's column definitions are used below; no row values are read.
				rs = cmd.Execute(0, 1, RowsetMode.ReadOnly);

				for (int i = 0; i < rs.Columns.Count; i++)
				{
					field = new BeldaviaField();
					// ID and caption are stripped of their enclosing marks so the DataColumn names
					// match plain field IDs.
					field.Field = new Identifier(StripEncasementCharacters(rs.Columns[i].ID), StripEncasementCharacters(rs.Columns[i].Caption));
					field.FieldDataType = rs.Columns[i].DataType;
					field.Length = rs.Columns[i].Length;
					fields.Add(field);
				}
			}
			catch (Exception e) 
			{ 
				// On failure the list holds the fields added before the error, often none.
				logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, e.Message + "\n\n" + e.StackTrace);
			}
		}

		/// <summary>
		/// Lists each distinct table referenced by any code in the given table, in the order first
		/// seen, as "table|table": references to T1, T2 and T1 give two entries, "T1|T1" and
		/// "T2|T2". Errors are logged and the entries found so far are returned.
		/// </summary>
		private static ArrayList GetReferencedSystemCodeTables(ref Logger logger, ApplicationUser user, string connectionText, string tableID)
		{
			ArrayList	list = new ArrayList();
			ArrayList	refTables = new ArrayList();

			try
			{
				SystemCodeReader		reader = SystemCodeReader.CreateInstance(user);
				SystemCodeTable			codeTable = reader.Tables[tableID];
				SystemCode				code = null;
				ReferencedSystemCodeCollection	referenceCodes = null;

				if (codeTable.Codes != null)
				{
					for (int i = 0; i < codeTable.Codes.Count; i++)
					{
						code = codeTable.Codes[i];
						referenceCodes = code.GetReferenceCodes();
						if (referenceCodes != null)
						{
							for (int j = 0; j < referenceCodes.Count; j++)
							{
								code = referenceCodes[j];
								// refTables records the IDs already added so each table appears
								// once.
								if (refTables.IndexOf(code.TableID) < 0)
								{
									list.Add(code.TableID + ITEM_SEPARATOR + code.TableID);
									refTables.Add(code.TableID);
								}
							}
						}
					}
				}
				
			}
			catch (Exception e) 
			{ 
				logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, e.Message + "\n\n" + e.StackTrace);
			}
			return list;
		}

		/// <summary>
		/// Lists the codes of the given table as "value|display", skipping null entries; errors are
		/// logged and give the entries built so far.
		/// </summary>
		private static ArrayList GetReferencedSystemCodes(ref Logger logger, ApplicationUser user, string connectionText, string tableID)
		{
			ArrayList	list = new ArrayList();
			
			try
			{
				SystemCodeReader		reader = SystemCodeReader.CreateInstance(user);
				SystemCodeTable			codeTable = reader.Tables[tableID];
				SystemCode				code = null;
				
				if (codeTable.Codes != null)
				{
					for (int i = 0; i < codeTable.Codes.Count; i++)
					{
						code = codeTable.Codes[i];
						if (code != null)
						{
							list.Add(code.Value + ITEM_SEPARATOR + code.DisplayValue);
						}
					}
				}
			}
			catch (Exception e) 
			{ 
				logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, e.Message + "\n\n" + e.StackTrace);
			}
			return list;
		}

		/// <summary>
		/// Returns the text before the first backslash of a catalog path: "Public\Reports\Q1" gives
		/// "Public", and a path with no backslash is returned whole.
		/// </summary>
		private static string GetRootFolderID(string catalogPath)
		{
			int index;
			string name =string.Empty;
			index = catalogPath.IndexOf("\\", 0);

			if (index < 0)
			{
				name = catalogPath;
			}
			else
			{
				name = catalogPath.Substring(0, index);
			}
			return name;
		}

		/// <summary>
		/// Replaces each character that is neither a letter nor a digit with "_", one for one, so
		/// the length is kept. Different paths can give the same result: "A B" and "A.B" both give
		/// "A_B".
		/// </summary>
		private static string StripSpecialCharacters(string id)
		{
			string useID = string.Empty;

			for (int i = 0; i < id.Length; i++) 
			{
				if (!char.IsNumber(id[i]) && !char.IsLetter(id[i]))
				{
					useID = useID + "_";
				}
				else
				{
					useID = useID + id[i];
				}
			}
			return useID;
		}

		// Summary:
		//     Gets Application server settings, such as communication type, communication protocol, and port number. Information
		//	   is stored with the BeldaviaApplicationServerInfo setting in the application's .config file.		
		// Returns: 
		//     Returns a System.Collections.Specialized.NameValueCollection containing the application server settings.
		// <appSettings>
		//	  <add key="BeldaviaApplicationServerInfo" value="SERVER_TYPE=CLIENTSERVER;PROTOCOL=TCP;PORT=7777"/>
		// </appSettings>
		private static NameValueCollection GetApplicationServerInfo()
		{
			NameValueCollection applicationSettings = new NameValueCollection();
			NameValueCollection appSettings = ConfigurationSettings.AppSettings;
			// The setting is a single string of "KEY=value" pairs separated by semicolons; if the
			// setting is absent the collection is returned empty.
			string appStr = appSettings["BeldaviaApplicationServerInfo"];
			if (appStr != null)
			{
                // A setting such as "SERVER_TYPE=CLIENTSERVER;PROTOCOL=TCP" gives SERVER_TYPE =
                // CLIENTSERVER and PROTOCOL = TCP.
                string[] keyValuePairs = appStr.Split(new char[] { ';' });
				string[] appSetting;
				foreach (string keyValuePair in keyValuePairs)
				{
                    appSetting = keyValuePair.Split(new char[] { '=' });
					// Keys are upper-cased so lookups by upper-case names work whatever case the
					// config uses; values keep their case. A pair with more than one "=" is
					// dropped.
					if (appSetting.Length == 2)
					{
						applicationSettings.Add(appSetting[0].ToUpperInvariant(), appSetting[1]);
					}
					else if (appSetting.Length == 1)
					{
						// A bare word becomes a key with an empty value; a trailing ";" adds an
						// empty key. NameValueCollection.Add joins repeated keys, so
						// "PORT=1;PORT=2" reads back as "1,2".
						applicationSettings.Add(appSetting[0].ToUpperInvariant(), string.Empty);
					}
				}
			}
			return applicationSettings;
		}

		// Summary:
		//     Gets Application server communication type. 
		//		
		// Returns: 
		//     Returns a ServerCommunicationType value of the Server communication type.
		// <appSettings>
		//	  <add key="BeldaviaApplicationServerInfo" value="SERVER_TYPE=CLIENTSERVER;PROTOCOL=TCP;PORT=7777"/>
		// </appSettings>
		private static ServerCommunicationType GetServerCommunicationType(NameValueCollection beldaviaAppSettings)
		{
			if (beldaviaAppSettings != null && beldaviaAppSettings.Count > 0)
			{
				if (beldaviaAppSettings["SERVER_TYPE"] != null)
				{
					string serverType = beldaviaAppSettings["SERVER_TYPE"];
					// Compared case-insensitively against the enum names TRS and ClientServer; any
					// other value, a missing key or an empty collection gives Undefined.
					if (serverType.ToUpperInvariant() == ServerCommunicationType.TRS.ToString().ToUpperInvariant())
					{
						return ServerCommunicationType.TRS;
					}
					else if (serverType.ToUpperInvariant() == ServerCommunicationType.ClientServer.ToString().ToUpperInvariant())
					{
						return ServerCommunicationType.ClientServer;
					}
				}
			}
			return ServerCommunicationType.Undefined;
		}

		// Summary:
		//     Gets the communication protocol, such as Remoting, WinPipe, TCP, or HTTP. 
		//		
		// Returns: 
		//     Returns a CommunicationProtocol value of the communication protocol.
		// <appSettings>
		//	  <add key="BeldaviaApplicationServerInfo" value="SERVER_TYPE=CLIENTSERVER;PROTOCOL=TCP;PORT=7777"/>
		// </appSettings>
		private static CommunicationProtocol GetCommunicationProtocol(NameValueCollection beldaviaAppSettings)
		{
			if (beldaviaAppSettings != null && beldaviaAppSettings.Count > 0)
			{
				ServerCommunicationType serverType = GetServerCommunicationType(beldaviaAppSettings);
				if (beldaviaAppSettings["PROTOCOL"] != null)
				{
					string protocol = beldaviaAppSettings["PROTOCOL"];
					if (protocol != null && protocol != string.Empty)
					{
						// A recognised PROTOCOL value wins, compared case-insensitively with the
						// enum names Remoting, WinPipe, Http and TCP.
						if (protocol.ToUpperInvariant() == CommunicationProtocol.Remoting.ToString().ToUpperInvariant())
						{
							return CommunicationProtocol.Remoting;
						}
						else if (protocol.ToUpperInvariant() == CommunicationProtocol.WinPipe.ToString().ToUpperInvariant())
						{
							return CommunicationProtocol.WinPipe;
						}
						else if (protocol.ToUpperInvariant() == CommunicationProtocol.Http.ToString().ToUpperInvariant())
						{
							return CommunicationProtocol.Http;
						}
						else if (protocol.ToUpperInvariant() == CommunicationProtocol.TCP.ToString().ToUpperInvariant())
						{
							return CommunicationProtocol.TCP;
						}
					}
				}
				
				// Without a recognised protocol the server type decides: Undefined gives TCP,
				// ClientServer gives Remoting and TRS gives Http.
				if (serverType == ServerCommunicationType.Undefined)
				{
					return CommunicationProtocol.TCP;
				}
				else if (serverType == ServerCommunicationType.ClientServer)
				{
					return CommunicationProtocol.Remoting;
				}
				else if (serverType == ServerCommunicationType.TRS)
				{
					return CommunicationProtocol.Http;
				}
				else
				{
					return CommunicationProtocol.TCP;
				}
			}
			return CommunicationProtocol.TCP;
		}

		// Summary:
		//     Gets the communication port number, such as 7777 or 80. 
		//		
		// Returns: 
		//     Returns Int32 value of the communication port number.
		// <appSettings>
		//	  <add key="BeldaviaApplicationServerInfo" value="SERVER_TYPE=ClientServer;PROTOCOL=TCP;PORT=7777"/>
		// </appSettings>
		private static int GetCommunicationPort(NameValueCollection beldaviaAppSettings)
		{
			if (beldaviaAppSettings != null && beldaviaAppSettings.Count > 0)
			{
				try
				{
					string port = beldaviaAppSettings["PORT"];
					if (port != null && port != string.Empty)
					{
						// A PORT value that is not an integer, or one like "1,2" from a repeated
						// key, throws here and is ignored, so the server-type default applies.
						return Convert.ToInt32(port);
					}
				}
				catch
				{	//no op
				}

				// Defaults by server type: Undefined gives 7777, ClientServer 80 and TRS 0; a null
				// or empty collection gives 7777.
				ServerCommunicationType serverType = GetServerCommunicationType(beldaviaAppSettings);
				if (serverType == ServerCommunicationType.Undefined)
				{
					return 7777;
				}
				else if (serverType == ServerCommunicationType.ClientServer)
				{
					return 80;
				}
				else if (serverType == ServerCommunicationType.TRS)
				{
					return 0;
				}
			}
			return 7777;
		}

		/// <summary>
		/// The endpoint is built only from the application server string in the connection
		/// settings.
		/// </summary>
		internal static BeldaviaEndPoint GetBeldaviaEndPoint(string applicationServer)
		{
			return new BeldaviaEndPoint(applicationServer);
		}

		/// <summary>
		/// Method to pull the parameters from what is stored into the attributes XML column.
		/// Each parameter ID follows an '@' and ends at the next '&lt;'.  
		/// Method parses out the parameters.
		/// </summary>
		/// <param name="parametersXML">XML</param>
		/// <returns>ArrayList of ParameterIDs</returns>
		internal static ArrayList GetParametersFromXML(string parametersXML)
		{
			ArrayList list = new ArrayList();
			// Empty text gives an empty list; the text must not be null, since its Length is read
			// first.
			if (parametersXML.Length <= 0)
			{
				return list;
			}
			// The piece before the first '@' is dropped. "<p>@FIELD_A</p><p>@ENTY_KEY</p>" gives
			// FIELD_A and ENTY_KEY, in order.
			string[] parameters = parametersXML.Split(new char[]{'@'});
			string parameter = null;
			for(int i = 1; i< parameters.Length;i++)
			{
				// Each piece after an '@' must contain a '<', because a missing one gives a
				// negative length to Substring and that throws.
				parameter = parameters[i].Substring(0,parameters[i].IndexOf("<"));
				list.Add(parameter);
			}
			return list;
		}

		/// <summary>
		/// Method to process the query replacements.  Goes through the context and
		/// compares each value to the query source.
		/// </summary>
		/// <param name="CurrentValue">Query SQL</param>
		/// <returns>Return string - New Query SQL</returns>
		internal static string ProcessQueryReplacement(string CurrentValue,ref Context context)
		{
			// Variables are applied in the order the context returns their names, and each
			// replacement works on the text left by the previous ones.
			ArrayList keys = new ArrayList();
			keys.AddRange(context.Variables.Keys);
			for (int i = 0; i < keys.Count; i++)
			{
				string key = keys[i].ToString();
				// Matching is plain substring search, so a name that occurs inside a longer name
				// is also replaced there.
				if (CurrentValue.Contains(key))
				{
					// A null or empty value is skipped, leaving the variable name in the text;
					// SelectRecords can then still bind it as a parameter.
					if (String.IsNullOrEmpty(Convert.ToString(context.Variables[key])))
					{
						continue;
					}
					// Every occurrence is replaced with the value's text: a variable named K1 with
					// value 42 turns "WHERE X = K1" into "WHERE X = 42".
					CurrentValue = CurrentValue.Replace(key, context.Variables[key].ToString());
				}
			}
			return CurrentValue;
		}
	}
}
