/*
 * Windows Forms control that lets a user build adapter commands against a Dexterra server
 * connection, either one at a time on the Command Definition tab or many at once on the Generate
 * Multiple Commands tab. The host must assign Command first, because every server call goes
 * through _command.Connection; Load then fills the combos and, when RunTimeData holds a serialized
 * CommandUtility, replays the saved selections. On the definition tab, picking a command type,
 * then a metadata type, then an object runs a chain of handlers that fetch object lists and column
 * definitions into the grid-bound _columnsDataset, and SetValues turns the checked rows into
 * columns or parameters on _command. The generate tab calls GenerateBeldaviaCommand for every
 * selected object and checked command type and raises OnCommandGenerated once per object. Both
 * tabs share _metadataObjectsNVC, _command and _commandUtility, so whichever tab loaded last
 * decides their contents.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using Dexterra.Explorer.Adapter;
using Dexterra.Server.Adapter;
using CommandType = Dexterra.Explorer.Adapter.CommandType;

namespace Beldavia.DexterraAdapter.BeldaviaV3Client
{
	/// <summary>
	/// User interface for defining and generating adapter commands.
	/// </summary>
	public class AdapterCommandUI : UserControl, IAdapterCommandUserInterface
	{
		#region Variables declaration

		//Resource manager for the application.
		private ClientResources _resourceManager = new ClientResources();

		/// <summary>
		/// Passed to GetAvailableObjects as the adapter name on every object-list request.
		/// </summary>
		private const string ADAPTER_NAME = "Beldavia V3 Adapter";

		/// <summary>
		/// Keys into _metadataTypesNVC and resource names for the captions; the same strings are
		/// sent to the server as metadata type IDs and saved in CommandUtility.MetadataType.
		/// </summary>
		private const string TYPE_ENTITY_FAMILIES = "TYPE_ENTITY_FAMILIES";
		private const string TYPE_RELATIONSHIP_FAMILIES = "TYPE_RELATIONSHIP_FAMILIES";
		private const string TYPE_SYSTEM_CODES = "TYPE_SYSTEM_CODES";
		private const string TYPE_UOMS = "TYPE_UOMS";
		private const string TYPE_QUERIES = "TYPE_QUERIES";
		private const string TYPE_METADATA = "TYPE_METADATA";
		private const string TYPE_QUERIES_STORED = "TYPE_QUERIES_STORED";
		private const string TYPE_QUERY_PARAMETERS = "TYPE_QUERY_PARAMETERS";

		/// <summary>
		/// Sub-types asked of GetAvailableObjects to list the reference tables of a system code
		/// table and the codes of a reference table.
		/// </summary>
		private const string SUBTYPE_REF_SYSTEM_CODE_TABLES = "SUBTYPE_REF_SYSTEM_CODE_TABLES";
        private const string SUBTYPE_REF_SYSTEM_CODES = "SUBTYPE_REF_SYSTEM_CODES";
        
        /// <summary>
        /// Name of the single variable sent with the reference-table and reference-code requests;
        /// its value is the ID of the chosen table.
        /// </summary>
        private const string VAR_SYSTEM_CODE_TABLE_ID = "VAR_SYSTEM_CODE_TABLE_ID";

		/// <summary>
		/// Keys into _commandTypesNVC, stored as CommandUtility.CommandType and as the command's
		/// DesignTimeData; only SELECT produces columns, every other key produces parameters.
		/// </summary>
		private const string COMMAND_SELECT = "SELECT";
		private const string COMMAND_SELECT_FOR_UPDATE = "SELECT_FOR_UPDATE";
		private const string COMMAND_INSERT = "INSERT";
		private const string COMMAND_UPDATE = "UPDATE";
		private const string COMMAND_DELETE = "DELETE";

		/// <summary>
		/// Names of the extended properties read from each server column and copied onto generated
		/// columns and parameters.
		/// </summary>
		private const string PROP_ACTUAL_ID = "ACTUAL_ID";
		private const string PROP_IS_ID = "ID";
		private const string PROP_IS_SYSTEM_FIELD = "IS_SYSTEM_FIELD";
        private const string PROP_IS_REQUIRED = "IS_REQUIRED";

        private const int PROP_POS_IS_SYSTEM_FIELD = 0;
		private const int PROP_POS_ACTUAL_ID = 1;

		/// <summary>
		/// Positions of the five columns AddColumnsTable creates in the grid table; the table's
		/// column names come from resources, so rows and grid column styles are addressed only by
		/// these indexes and the creation order must match them.
		/// </summary>
		private const int COL_INCLUDED = 0;
		private const int COL_NAME = 1;
		private const int COL_IS_ID = 2;
		private const int COL_DATA_TYPE = 3;
		private const int COL_MAX_LENGTH = 4;

		/// <summary>
		/// Key columns that ColumnIsSystem treats as system fields; their Included cell cannot be
		/// cleared while ColumnsTable_ColumnChanging is attached.
		/// </summary>
		private const string COL_ENTY_KEY = "ENTY_KEY";
		private const string COL_REL_KEY = "ENRL_KEY";
		private const string COL_ENTY_PRED_KEY = "PRED_ENTY_KEY";
		private const string COL_ENTY_SUCC_KEY = "SUCC_ENTY_KEY";
		private const string COL_SYCD_KEY = "SYCD_KEY";
		private const string COL_FIELD_KEY = "FIELD_KEY";
		private const string COL_UOM_CONV_KEY = "UOM_CONV_KEY";

		/// <summary>
		/// Name of the grid's backing table and MappingName of its table style; the two must match
		/// for the style lookups by this name to find the bound table.
		/// </summary>
		private const string COL_TABLE_NM = "Columns";

		/// <summary>
		/// Each collection maps an internal key to the text shown in the UI; lookups from a
		/// selected text back to its key go through GetKeyFromNameValueCollection.
		/// </summary>
		private NameValueCollection _commandTypesNVC = new NameValueCollection(5);
		private NameValueCollection _metadataTypesNVC = new NameValueCollection(5);
		/// <summary>
		/// Maps object ID to display text for the metadata type last loaded on either tab; rebuilt
		/// by PopulateMetadataObjectsNVC on every type change.
		/// </summary>
		private NameValueCollection _metadataObjectsNVC = new NameValueCollection();

		/// <summary>
		/// Grid-bound table of the chosen object's columns with their Included flag; its row order
		/// becomes the column ordinal in generated commands.
		/// </summary>
		private DataSet _columnsDataset;

		/// <summary>
		/// Command being edited; replaced by the Command setter and mutated by
		/// GenerateBeldaviaCommand and GetAndPopulateColumns.
		/// </summary>
		private AdapterCommand _command;
		/// <summary>
		/// Raw "id|name" strings last returned for the reference tables and reference codes of a
		/// system code object.
		/// </summary>
		private ArrayList _referencedSystemCodeTables = new ArrayList();
        private ArrayList _referencedSystemCodes = new ArrayList();

		/// <summary>
		/// Holds the single '|' separator that splits every "id|name" string returned by
		/// GetAvailableObjects.
		/// </summary>
		private char[] _splitChar = new char[1];

		private System.Windows.Forms.TabControl commandsTab;
		private System.Windows.Forms.TabPage pageGenerate;
		private System.Windows.Forms.TabPage pageDefinition;
		private System.Windows.Forms.CheckBox chkDelete;
		private System.Windows.Forms.CheckBox chkUpdate;
		private System.Windows.Forms.CheckBox chkInsert;
		private System.Windows.Forms.CheckBox chkSelectForUpdate;
		private System.Windows.Forms.CheckBox chkSelect;
		private System.Windows.Forms.Label lblMetadataTypes;
		private System.Windows.Forms.ComboBox cboMetadataTypes;
		private System.Windows.Forms.Button btnGenerateCommands;
		private System.Windows.Forms.Label lblSelectedMetadataObjects;
		private System.Windows.Forms.Button btnDeselectMany;
		private System.Windows.Forms.Button btnDeselectOne;
		private System.Windows.Forms.Button btnSelectMany;
		private System.Windows.Forms.Button btnSelectOne;
		private System.Windows.Forms.ListBox lstSelectedMetadataObjects;
		private System.Windows.Forms.ListBox lstAvailableMetadataObjects;
		private System.Windows.Forms.Label lblAvailableMetadataObjects;
		private System.Windows.Forms.Label lblDefMetadataTypes;
		private System.Windows.Forms.ComboBox cboDefMetadataTypes;
		private System.Windows.Forms.Label lblCommandType;
		private System.Windows.Forms.ComboBox cboDefCommandTypes;
		private System.Windows.Forms.Label lblDefMetadataObject;
		private System.Windows.Forms.ComboBox cboDefMetadataObjects;
		private System.Windows.Forms.DataGrid gridColumns;
		private System.Windows.Forms.Label lblMetadataObjectColumns;
		private System.Windows.Forms.Label lblClauses;
		private System.Windows.Forms.TextBox txtClauses;
		private System.Windows.Forms.Button btnSelectAll;
		private System.Windows.Forms.Button btnDeselectAll;
		private System.Windows.Forms.Button btnDown;
		private System.Windows.Forms.Button btnUp;
		private System.Windows.Forms.Label lblReferenceTable;
		private System.Windows.Forms.Label lblReferenceCode;
		private System.Windows.Forms.ComboBox cboReferenceTables;
		private System.Windows.Forms.ComboBox cboReferenceCodes;
		private System.Windows.Forms.ToolTip toolDefMetadataObjects;
		/// <summary>
		/// Design state of the definition tab; serialized into RunTimeData and read back in Load to
		/// restore the selections.
		/// </summary>
		private CommandUtility _commandUtility = new CommandUtility();


		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		#endregion // Variables declaration

		#region Construction & Destruction

		public AdapterCommandUI()
		{
			//
			// Required for Windows.Forms Class Composition Designer support
			//
			InitializeComponent();

			// Server object strings are "id|name", so every split in this class uses this
			// separator.
			_splitChar[0] = '|';
			
			// The grid table is built before binding so the table style created below can map to
			// it by name.
			_columnsDataset = new DataSet();
			AddColumnsTable(ref _columnsDataset);
			// Stops the grid offering a blank new row; rows come only from server column
			// definitions.
			_columnsDataset.Tables[0].DefaultView.AllowNew = false;
			gridColumns.DataSource = _columnsDataset.Tables[0].DefaultView;
			// A style with no column styles of its own; the grid fills in one column style per
			// table column on binding, which GetAndPopulateColumns later indexes by COL_*
			// position.
			DataGridTableStyle dataGridTablestyle = new DataGridTableStyle();
			dataGridTablestyle.MappingName = COL_TABLE_NM;
			gridColumns.TableStyles.Clear();
			gridColumns.TableStyles.Add(dataGridTablestyle);

			// The captions come from the checkboxes, so a combo text compares equal to
			// chkSelect.Text exactly when SELECT is chosen, which LoadObjectTypes and
			// EnableDisableControls rely on.
			_commandTypesNVC.Add(COMMAND_SELECT, chkSelect.Text);
			_commandTypesNVC.Add(COMMAND_SELECT_FOR_UPDATE, chkSelectForUpdate.Text);
			_commandTypesNVC.Add(COMMAND_INSERT, chkInsert.Text);
			_commandTypesNVC.Add(COMMAND_UPDATE, chkUpdate.Text);
			_commandTypesNVC.Add(COMMAND_DELETE, chkDelete.Text);

			// Captions are read from resources; because lookups compare combo text with these
			// values, two types with the same caption could not be told apart.
			_metadataTypesNVC.Add(TYPE_ENTITY_FAMILIES, _resourceManager.GetResourceString(TYPE_ENTITY_FAMILIES));
			_metadataTypesNVC.Add(TYPE_RELATIONSHIP_FAMILIES, _resourceManager.GetResourceString(TYPE_RELATIONSHIP_FAMILIES));
			_metadataTypesNVC.Add(TYPE_QUERIES, _resourceManager.GetResourceString(TYPE_QUERIES));
			_metadataTypesNVC.Add(TYPE_QUERIES_STORED, _resourceManager.GetResourceString(TYPE_QUERIES_STORED));
			_metadataTypesNVC.Add(TYPE_SYSTEM_CODES, _resourceManager.GetResourceString(TYPE_SYSTEM_CODES));
			_metadataTypesNVC.Add(TYPE_UOMS, _resourceManager.GetResourceString(TYPE_UOMS));
			_metadataTypesNVC.Add(TYPE_METADATA, _resourceManager.GetResourceString(TYPE_METADATA));
			_metadataTypesNVC.Add(TYPE_QUERY_PARAMETERS, _resourceManager.GetResourceString(TYPE_QUERY_PARAMETERS));

			// Attached last so filling the table during construction does not run the
			// system-column rule.
			_columnsDataset.Tables[0].ColumnChanging += new DataColumnChangeEventHandler(ColumnsTable_ColumnChanging);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion // Construction & Destruction

		#region Windows Form Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdapterCommandUI));
            this.commandsTab = new System.Windows.Forms.TabControl();
            this.pageDefinition = new System.Windows.Forms.TabPage();
            this.lblReferenceCode = new System.Windows.Forms.Label();
            this.cboReferenceCodes = new System.Windows.Forms.ComboBox();
            this.lblReferenceTable = new System.Windows.Forms.Label();
            this.cboReferenceTables = new System.Windows.Forms.ComboBox();
            this.btnUp = new System.Windows.Forms.Button();
            this.btnDown = new System.Windows.Forms.Button();
            this.btnDeselectAll = new System.Windows.Forms.Button();
            this.btnSelectAll = new System.Windows.Forms.Button();
            this.txtClauses = new System.Windows.Forms.TextBox();
            this.lblClauses = new System.Windows.Forms.Label();
            this.lblMetadataObjectColumns = new System.Windows.Forms.Label();
            this.gridColumns = new System.Windows.Forms.DataGrid();
            this.lblDefMetadataObject = new System.Windows.Forms.Label();
            this.cboDefMetadataObjects = new System.Windows.Forms.ComboBox();
            this.lblCommandType = new System.Windows.Forms.Label();
            this.cboDefCommandTypes = new System.Windows.Forms.ComboBox();
            this.lblDefMetadataTypes = new System.Windows.Forms.Label();
            this.cboDefMetadataTypes = new System.Windows.Forms.ComboBox();
            this.pageGenerate = new System.Windows.Forms.TabPage();
            this.btnGenerateCommands = new System.Windows.Forms.Button();
            this.lblSelectedMetadataObjects = new System.Windows.Forms.Label();
            this.btnDeselectMany = new System.Windows.Forms.Button();
            this.btnDeselectOne = new System.Windows.Forms.Button();
            this.btnSelectMany = new System.Windows.Forms.Button();
            this.btnSelectOne = new System.Windows.Forms.Button();
            this.lstSelectedMetadataObjects = new System.Windows.Forms.ListBox();
            this.lstAvailableMetadataObjects = new System.Windows.Forms.ListBox();
            this.lblAvailableMetadataObjects = new System.Windows.Forms.Label();
            this.chkDelete = new System.Windows.Forms.CheckBox();
            this.chkUpdate = new System.Windows.Forms.CheckBox();
            this.chkInsert = new System.Windows.Forms.CheckBox();
            this.chkSelectForUpdate = new System.Windows.Forms.CheckBox();
            this.chkSelect = new System.Windows.Forms.CheckBox();
            this.lblMetadataTypes = new System.Windows.Forms.Label();
            this.cboMetadataTypes = new System.Windows.Forms.ComboBox();
            this.toolDefMetadataObjects = new System.Windows.Forms.ToolTip(this.components);
            this.commandsTab.SuspendLayout();
            this.pageDefinition.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridColumns)).BeginInit();
            this.pageGenerate.SuspendLayout();
            this.SuspendLayout();
            // 
            // commandsTab
            // 
            this.commandsTab.Controls.Add(this.pageDefinition);
            this.commandsTab.Controls.Add(this.pageGenerate);
            this.commandsTab.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.commandsTab.Location = new System.Drawing.Point(8, 8);
            this.commandsTab.Name = "commandsTab";
            this.commandsTab.SelectedIndex = 0;
            this.commandsTab.Size = new System.Drawing.Size(624, 400);
            this.commandsTab.TabIndex = 25;
            this.commandsTab.SelectedIndexChanged += new System.EventHandler(this.commandsTab_SelectedIndexChanged);
            // 
            // pageDefinition
            // 
            this.pageDefinition.Controls.Add(this.lblReferenceCode);
            this.pageDefinition.Controls.Add(this.cboReferenceCodes);
            this.pageDefinition.Controls.Add(this.lblReferenceTable);
            this.pageDefinition.Controls.Add(this.cboReferenceTables);
            this.pageDefinition.Controls.Add(this.btnUp);
            this.pageDefinition.Controls.Add(this.btnDown);
            this.pageDefinition.Controls.Add(this.btnDeselectAll);
            this.pageDefinition.Controls.Add(this.btnSelectAll);
            this.pageDefinition.Controls.Add(this.txtClauses);
            this.pageDefinition.Controls.Add(this.lblClauses);
            this.pageDefinition.Controls.Add(this.lblMetadataObjectColumns);
            this.pageDefinition.Controls.Add(this.gridColumns);
            this.pageDefinition.Controls.Add(this.lblDefMetadataObject);
            this.pageDefinition.Controls.Add(this.cboDefMetadataObjects);
            this.pageDefinition.Controls.Add(this.lblCommandType);
            this.pageDefinition.Controls.Add(this.cboDefCommandTypes);
            this.pageDefinition.Controls.Add(this.lblDefMetadataTypes);
            this.pageDefinition.Controls.Add(this.cboDefMetadataTypes);
            this.pageDefinition.Location = new System.Drawing.Point(4, 22);
            this.pageDefinition.Name = "pageDefinition";
            this.pageDefinition.Size = new System.Drawing.Size(616, 374);
            this.pageDefinition.TabIndex = 1;
            this.pageDefinition.Text = "Command Definition";
            this.pageDefinition.Click += new System.EventHandler(this.pageDefinition_Click);
            // 
            // lblReferenceCode
            // 
            this.lblReferenceCode.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblReferenceCode.Location = new System.Drawing.Point(420, 52);
            this.lblReferenceCode.Name = "lblReferenceCode";
            this.lblReferenceCode.Size = new System.Drawing.Size(152, 16);
            this.lblReferenceCode.TabIndex = 52;
            this.lblReferenceCode.Text = "By Reference Code";
            this.lblReferenceCode.Visible = false;
            // 
            // cboReferenceCodes
            // 
            this.cboReferenceCodes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboReferenceCodes.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cboReferenceCodes.Location = new System.Drawing.Point(420, 68);
            this.cboReferenceCodes.Name = "cboReferenceCodes";
            this.cboReferenceCodes.Size = new System.Drawing.Size(192, 21);
            this.cboReferenceCodes.TabIndex = 4;
            this.cboReferenceCodes.Visible = false;
            this.cboReferenceCodes.SelectedIndexChanged += new System.EventHandler(this.cboReferenceCodes_SelectedIndexChanged);
            // 
            // lblReferenceTable
            // 
            this.lblReferenceTable.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblReferenceTable.Location = new System.Drawing.Point(220, 52);
            this.lblReferenceTable.Name = "lblReferenceTable";
            this.lblReferenceTable.Size = new System.Drawing.Size(148, 16);
            this.lblReferenceTable.TabIndex = 50;
            this.lblReferenceTable.Text = "By Reference Table";
            this.lblReferenceTable.Visible = false;
            // 
            // cboReferenceTables
            // 
            this.cboReferenceTables.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboReferenceTables.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cboReferenceTables.Location = new System.Drawing.Point(220, 68);
            this.cboReferenceTables.Name = "cboReferenceTables";
            this.cboReferenceTables.Size = new System.Drawing.Size(192, 21);
            this.cboReferenceTables.TabIndex = 3;
            this.cboReferenceTables.Visible = false;
            this.cboReferenceTables.SelectedIndexChanged += new System.EventHandler(this.cboReferenceTables_SelectedIndexChanged);
            // 
            // btnUp
            // 
            this.btnUp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnUp.Image = ((System.Drawing.Image)(resources.GetObject("btnUp.Image")));
            this.btnUp.Location = new System.Drawing.Point(584, 176);
            this.btnUp.Name = "btnUp";
            this.btnUp.Size = new System.Drawing.Size(24, 23);
            this.btnUp.TabIndex = 8;
            this.btnUp.Click += new System.EventHandler(this.btnUp_Click);
            // 
            // btnDown
            // 
            this.btnDown.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnDown.Image = ((System.Drawing.Image)(resources.GetObject("btnDown.Image")));
            this.btnDown.Location = new System.Drawing.Point(584, 208);
            this.btnDown.Name = "btnDown";
            this.btnDown.Size = new System.Drawing.Size(24, 23);
            this.btnDown.TabIndex = 9;
            this.btnDown.Click += new System.EventHandler(this.btnDown_Click);
            // 
            // btnDeselectAll
            // 
            this.btnDeselectAll.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnDeselectAll.Location = new System.Drawing.Point(404, 106);
            this.btnDeselectAll.Name = "btnDeselectAll";
            this.btnDeselectAll.Size = new System.Drawing.Size(172, 22);
            this.btnDeselectAll.TabIndex = 6;
            this.btnDeselectAll.Text = "&Exclude User Defined Columns";
            this.btnDeselectAll.Click += new System.EventHandler(this.btnDeselectAll_Click);
            // 
            // btnSelectAll
            // 
            this.btnSelectAll.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSelectAll.Location = new System.Drawing.Point(232, 106);
            this.btnSelectAll.Name = "btnSelectAll";
            this.btnSelectAll.Size = new System.Drawing.Size(168, 22);
            this.btnSelectAll.TabIndex = 5;
            this.btnSelectAll.Text = "&Include User Defined Columns";
            this.btnSelectAll.Click += new System.EventHandler(this.btnSelectAll_Click);
            // 
            // txtClauses
            // 
            this.txtClauses.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtClauses.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtClauses.Location = new System.Drawing.Point(8, 284);
            this.txtClauses.Multiline = true;
            this.txtClauses.Name = "txtClauses";
            this.txtClauses.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtClauses.Size = new System.Drawing.Size(600, 84);
            this.txtClauses.TabIndex = 10;
            this.txtClauses.Visible = false;
            this.txtClauses.TextChanged += new System.EventHandler(this.txtClauses_TextChanged);
            // 
            // lblClauses
            // 
            this.lblClauses.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblClauses.Location = new System.Drawing.Point(8, 264);
            this.lblClauses.Name = "lblClauses";
            this.lblClauses.Size = new System.Drawing.Size(520, 16);
            this.lblClauses.TabIndex = 43;
            this.lblClauses.Text = "Where Clause, Order By Clause, Group By Clause, etc....";
            this.lblClauses.Visible = false;
            // 
            // lblMetadataObjectColumns
            // 
            this.lblMetadataObjectColumns.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMetadataObjectColumns.Location = new System.Drawing.Point(8, 112);
            this.lblMetadataObjectColumns.Name = "lblMetadataObjectColumns";
            this.lblMetadataObjectColumns.Size = new System.Drawing.Size(152, 16);
            this.lblMetadataObjectColumns.TabIndex = 42;
            this.lblMetadataObjectColumns.Text = "Metadata Object Columns";
            // 
            // gridColumns
            // 
            this.gridColumns.AllowSorting = false;
            this.gridColumns.BackgroundColor = System.Drawing.SystemColors.Control;
            this.gridColumns.CaptionBackColor = System.Drawing.Color.SlateGray;
            this.gridColumns.CaptionText = "Metadata Object Columns";
            this.gridColumns.CaptionVisible = false;
            this.gridColumns.DataMember = "";
            this.gridColumns.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.gridColumns.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.gridColumns.Location = new System.Drawing.Point(8, 132);
            this.gridColumns.Name = "gridColumns";
            this.gridColumns.Size = new System.Drawing.Size(568, 124);
            this.gridColumns.TabIndex = 7;
            // 
            // lblDefMetadataObject
            // 
            this.lblDefMetadataObject.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDefMetadataObject.Location = new System.Drawing.Point(220, 8);
            this.lblDefMetadataObject.Name = "lblDefMetadataObject";
            this.lblDefMetadataObject.Size = new System.Drawing.Size(316, 16);
            this.lblDefMetadataObject.TabIndex = 41;
            this.lblDefMetadataObject.Text = "Metadata Object";
            // 
            // cboDefMetadataObjects
            // 
            this.cboDefMetadataObjects.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboDefMetadataObjects.DropDownWidth = 392;
            this.cboDefMetadataObjects.Enabled = false;
            this.cboDefMetadataObjects.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cboDefMetadataObjects.Location = new System.Drawing.Point(220, 24);
            this.cboDefMetadataObjects.MaxDropDownItems = 10;
            this.cboDefMetadataObjects.Name = "cboDefMetadataObjects";
            this.cboDefMetadataObjects.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cboDefMetadataObjects.Size = new System.Drawing.Size(392, 21);
            this.cboDefMetadataObjects.TabIndex = 2;
            this.cboDefMetadataObjects.SelectedIndexChanged += new System.EventHandler(this.cboDefMetadataObjects_SelectedIndexChanged);
            this.cboDefMetadataObjects.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.cboDefMetadataObjects_KeyPress);
            // 
            // lblCommandType
            // 
            this.lblCommandType.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCommandType.Location = new System.Drawing.Point(8, 8);
            this.lblCommandType.Name = "lblCommandType";
            this.lblCommandType.Size = new System.Drawing.Size(176, 16);
            this.lblCommandType.TabIndex = 39;
            this.lblCommandType.Text = "Command Type";
            // 
            // cboDefCommandTypes
            // 
            this.cboDefCommandTypes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboDefCommandTypes.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cboDefCommandTypes.Location = new System.Drawing.Point(8, 24);
            this.cboDefCommandTypes.Name = "cboDefCommandTypes";
            this.cboDefCommandTypes.Size = new System.Drawing.Size(196, 21);
            this.cboDefCommandTypes.TabIndex = 0;
            this.cboDefCommandTypes.SelectedIndexChanged += new System.EventHandler(this.cboDefCommandTypes_SelectedIndexChanged);
            // 
            // lblDefMetadataTypes
            // 
            this.lblDefMetadataTypes.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDefMetadataTypes.Location = new System.Drawing.Point(8, 52);
            this.lblDefMetadataTypes.Name = "lblDefMetadataTypes";
            this.lblDefMetadataTypes.Size = new System.Drawing.Size(176, 16);
            this.lblDefMetadataTypes.TabIndex = 37;
            this.lblDefMetadataTypes.Text = "Metadata Object Type";
            // 
            // cboDefMetadataTypes
            // 
            this.cboDefMetadataTypes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboDefMetadataTypes.Enabled = false;
            this.cboDefMetadataTypes.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cboDefMetadataTypes.Location = new System.Drawing.Point(8, 68);
            this.cboDefMetadataTypes.Name = "cboDefMetadataTypes";
            this.cboDefMetadataTypes.Size = new System.Drawing.Size(196, 21);
            this.cboDefMetadataTypes.TabIndex = 1;
            this.cboDefMetadataTypes.SelectedIndexChanged += new System.EventHandler(this.cboDefMetadataTypes_SelectedIndexChanged);
            // 
            // pageGenerate
            // 
            this.pageGenerate.Controls.Add(this.btnGenerateCommands);
            this.pageGenerate.Controls.Add(this.lblSelectedMetadataObjects);
            this.pageGenerate.Controls.Add(this.btnDeselectMany);
            this.pageGenerate.Controls.Add(this.btnDeselectOne);
            this.pageGenerate.Controls.Add(this.btnSelectMany);
            this.pageGenerate.Controls.Add(this.btnSelectOne);
            this.pageGenerate.Controls.Add(this.lstSelectedMetadataObjects);
            this.pageGenerate.Controls.Add(this.lstAvailableMetadataObjects);
            this.pageGenerate.Controls.Add(this.lblAvailableMetadataObjects);
            this.pageGenerate.Controls.Add(this.chkDelete);
            this.pageGenerate.Controls.Add(this.chkUpdate);
            this.pageGenerate.Controls.Add(this.chkInsert);
            this.pageGenerate.Controls.Add(this.chkSelectForUpdate);
            this.pageGenerate.Controls.Add(this.chkSelect);
            this.pageGenerate.Controls.Add(this.lblMetadataTypes);
            this.pageGenerate.Controls.Add(this.cboMetadataTypes);
            this.pageGenerate.Location = new System.Drawing.Point(4, 22);
            this.pageGenerate.Name = "pageGenerate";
            this.pageGenerate.Size = new System.Drawing.Size(616, 374);
            this.pageGenerate.TabIndex = 0;
            this.pageGenerate.Text = "Generate Multiple Commands";
            this.pageGenerate.Click += new System.EventHandler(this.pageGenerate_Click);
            // 
            // btnGenerateCommands
            // 
            this.btnGenerateCommands.Enabled = false;
            this.btnGenerateCommands.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnGenerateCommands.Location = new System.Drawing.Point(472, 344);
            this.btnGenerateCommands.Name = "btnGenerateCommands";
            this.btnGenerateCommands.Size = new System.Drawing.Size(136, 24);
            this.btnGenerateCommands.TabIndex = 23;
            this.btnGenerateCommands.Text = "&Generate Commands";
            this.btnGenerateCommands.Click += new System.EventHandler(this.btnGenerateCommands_Click);
            // 
            // lblSelectedMetadataObjects
            // 
            this.lblSelectedMetadataObjects.Location = new System.Drawing.Point(368, 68);
            this.lblSelectedMetadataObjects.Name = "lblSelectedMetadataObjects";
            this.lblSelectedMetadataObjects.Size = new System.Drawing.Size(176, 16);
            this.lblSelectedMetadataObjects.TabIndex = 33;
            this.lblSelectedMetadataObjects.Text = "Selected Metadata Objects";
            // 
            // btnDeselectMany
            // 
            this.btnDeselectMany.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnDeselectMany.Location = new System.Drawing.Point(292, 248);
            this.btnDeselectMany.Name = "btnDeselectMany";
            this.btnDeselectMany.Size = new System.Drawing.Size(32, 24);
            this.btnDeselectMany.TabIndex = 21;
            this.btnDeselectMany.Text = "<<";
            this.btnDeselectMany.Click += new System.EventHandler(this.btnDeselectMany_Click_1);
            // 
            // btnDeselectOne
            // 
            this.btnDeselectOne.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnDeselectOne.Location = new System.Drawing.Point(292, 216);
            this.btnDeselectOne.Name = "btnDeselectOne";
            this.btnDeselectOne.Size = new System.Drawing.Size(32, 24);
            this.btnDeselectOne.TabIndex = 20;
            this.btnDeselectOne.Text = "<";
            this.btnDeselectOne.Click += new System.EventHandler(this.btnDeselectOne_Click_1);
            // 
            // btnSelectMany
            // 
            this.btnSelectMany.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSelectMany.Location = new System.Drawing.Point(292, 184);
            this.btnSelectMany.Name = "btnSelectMany";
            this.btnSelectMany.Size = new System.Drawing.Size(32, 24);
            this.btnSelectMany.TabIndex = 19;
            this.btnSelectMany.Text = ">>";
            this.btnSelectMany.Click += new System.EventHandler(this.btnSelectMany_Click_1);
            // 
            // btnSelectOne
            // 
            this.btnSelectOne.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSelectOne.Location = new System.Drawing.Point(292, 152);
            this.btnSelectOne.Name = "btnSelectOne";
            this.btnSelectOne.Size = new System.Drawing.Size(32, 24);
            this.btnSelectOne.TabIndex = 18;
            this.btnSelectOne.Text = ">";
            this.btnSelectOne.Click += new System.EventHandler(this.btnSelectOne_Click_1);
            // 
            // lstSelectedMetadataObjects
            // 
            this.lstSelectedMetadataObjects.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lstSelectedMetadataObjects.HorizontalScrollbar = true;
            this.lstSelectedMetadataObjects.Location = new System.Drawing.Point(332, 84);
            this.lstSelectedMetadataObjects.Name = "lstSelectedMetadataObjects";
            this.lstSelectedMetadataObjects.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.lstSelectedMetadataObjects.Size = new System.Drawing.Size(276, 249);
            this.lstSelectedMetadataObjects.TabIndex = 22;
            // 
            // lstAvailableMetadataObjects
            // 
            this.lstAvailableMetadataObjects.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lstAvailableMetadataObjects.HorizontalScrollbar = true;
            this.lstAvailableMetadataObjects.Location = new System.Drawing.Point(8, 84);
            this.lstAvailableMetadataObjects.Name = "lstAvailableMetadataObjects";
            this.lstAvailableMetadataObjects.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.lstAvailableMetadataObjects.Size = new System.Drawing.Size(276, 249);
            this.lstAvailableMetadataObjects.Sorted = true;
            this.lstAvailableMetadataObjects.TabIndex = 17;
            // 
            // lblAvailableMetadataObjects
            // 
            this.lblAvailableMetadataObjects.Location = new System.Drawing.Point(8, 68);
            this.lblAvailableMetadataObjects.Name = "lblAvailableMetadataObjects";
            this.lblAvailableMetadataObjects.Size = new System.Drawing.Size(176, 16);
            this.lblAvailableMetadataObjects.TabIndex = 32;
            this.lblAvailableMetadataObjects.Text = "Available Metadata Objects";
            // 
            // chkDelete
            // 
            this.chkDelete.Location = new System.Drawing.Point(320, 36);
            this.chkDelete.Name = "chkDelete";
            this.chkDelete.Size = new System.Drawing.Size(112, 16);
            this.chkDelete.TabIndex = 15;
            this.chkDelete.Text = "Delete";
            this.chkDelete.CheckedChanged += new System.EventHandler(this.chkDelete_CheckedChanged);
            // 
            // chkUpdate
            // 
            this.chkUpdate.Location = new System.Drawing.Point(236, 36);
            this.chkUpdate.Name = "chkUpdate";
            this.chkUpdate.Size = new System.Drawing.Size(76, 16);
            this.chkUpdate.TabIndex = 13;
            this.chkUpdate.Text = "Update";
            this.chkUpdate.CheckedChanged += new System.EventHandler(this.chkUpdate_CheckedChanged);
            // 
            // chkInsert
            // 
            this.chkInsert.Location = new System.Drawing.Point(456, 20);
            this.chkInsert.Name = "chkInsert";
            this.chkInsert.Size = new System.Drawing.Size(76, 16);
            this.chkInsert.TabIndex = 16;
            this.chkInsert.Text = "Insert";
            this.chkInsert.CheckedChanged += new System.EventHandler(this.chkInsert_CheckedChanged);
            // 
            // chkSelectForUpdate
            // 
            this.chkSelectForUpdate.Location = new System.Drawing.Point(320, 20);
            this.chkSelectForUpdate.Name = "chkSelectForUpdate";
            this.chkSelectForUpdate.Size = new System.Drawing.Size(128, 16);
            this.chkSelectForUpdate.TabIndex = 14;
            this.chkSelectForUpdate.TabStop = false;
            this.chkSelectForUpdate.Text = "Select For Update";
            this.chkSelectForUpdate.CheckedChanged += new System.EventHandler(this.chkSelectForUpdate_CheckedChanged);
            // 
            // chkSelect
            // 
            this.chkSelect.Location = new System.Drawing.Point(236, 20);
            this.chkSelect.Name = "chkSelect";
            this.chkSelect.Size = new System.Drawing.Size(76, 16);
            this.chkSelect.TabIndex = 12;
            this.chkSelect.Text = "Select";
            this.chkSelect.CheckedChanged += new System.EventHandler(this.chkSelect_CheckedChanged);
            // 
            // lblMetadataTypes
            // 
            this.lblMetadataTypes.Location = new System.Drawing.Point(8, 16);
            this.lblMetadataTypes.Name = "lblMetadataTypes";
            this.lblMetadataTypes.Size = new System.Drawing.Size(152, 16);
            this.lblMetadataTypes.TabIndex = 18;
            this.lblMetadataTypes.Text = "Metadata Object Type";
            // 
            // cboMetadataTypes
            // 
            this.cboMetadataTypes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboMetadataTypes.Location = new System.Drawing.Point(8, 32);
            this.cboMetadataTypes.Name = "cboMetadataTypes";
            this.cboMetadataTypes.Size = new System.Drawing.Size(196, 21);
            this.cboMetadataTypes.TabIndex = 11;
            this.cboMetadataTypes.SelectedIndexChanged += new System.EventHandler(this.cboMetadataTypes_SelectedIndexChanged);
            // 
            // AdapterCommandUI
            // 
            this.Controls.Add(this.commandsTab);
            this.Name = "AdapterCommandUI";
            this.Size = new System.Drawing.Size(640, 416);
            this.Load += new System.EventHandler(this.AdapterCommandUI_Load);
            this.commandsTab.ResumeLayout(false);
            this.pageDefinition.ResumeLayout(false);
            this.pageDefinition.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridColumns)).EndInit();
            this.pageGenerate.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

		#region Methods implementation

		public IAdapterCommand Command
		{
			set 
			{
				// A new AdapterCommand receives the host's values, so later edits here touch that
				// copy rather than the object passed in.
				_command = new AdapterCommand();

				try 
				{
					_command.Name = value.Name;
					_command.Connection = value.Connection;
					_command.Columns = value.Columns;
					_command.Parameters = value.Parameters;
					_command.DesignTimeData = value.DesignTimeData;
					_command.RunTimeData = value.RunTimeData;
					_command.Filters = value.Filters;
				}
				catch(Exception) 
				{
				}
			}

			get { return _command; }
		}

		/// <summary>
		/// Builds the single command from the definition tab into _command; only rows whose
		/// Included box is checked are passed on.
		/// </summary>
		public void SetValues()
		{	
			// Resolves the object's display text back to its ID; gives an empty string when the
			// text is not in _metadataObjectsNVC.
			string metadataObjectID = GetIDFromMetadataObjects(cboDefMetadataObjects.Text);

			// A free-form query has no object, so the type key itself is saved as the object ID
			// and the query text travels in txtClauses.
			if (cboDefMetadataTypes.Text == _resourceManager.GetResourceString(TYPE_QUERIES))
			{
                metadataObjectID = TYPE_QUERIES;
			}

			// Passing the shared _commandUtility makes GenerateBeldaviaCommand keep the clause
			// text and store the saved XML where Load and GetAndPopulateColumns read it; its
			// return value is not used here, the effect is on _command.
			GenerateBeldaviaCommand(ref _commandUtility, _command.Name, GetKeyFromNameValueCollection(_commandTypesNVC, cboDefCommandTypes.Text), 
				GetKeyFromNameValueCollection(_metadataTypesNVC, cboDefMetadataTypes.Text), metadataObjectID, GetIncludedColumns(_columnsDataset, false));
		}

		/// <summary>
		/// Fetches the object's definition from the server, turns each name in includedColumns into
		/// a Column (SELECT) or a Parameter (any other type), serializes the result and the design
		/// state into _command, and returns a fresh AdapterCommand carrying the same data with
		/// _command's connection and filters. The position j in includedColumns becomes the
		/// ordinal, so reordering rows in the grid changes it. Names the server does not return are
		/// skipped, and _command's columns or parameters are replaced on each call, which batch
		/// generation relies on between command types.
		/// </summary>
		public IAdapterCommand GenerateBeldaviaCommand(ref CommandUtility commandUtility, string commandName, string commandTypeID, string metadataTypeID, string metadataObjectID, ArrayList includedColumns)
		{
			DataSet ds = null;
			DataColumn column = null;
			Column commandColumn = null;
			Parameter commandParameter = null;
			PropertyCollection pc = null;
			string columnExtendedProperty = string.Empty;
			string currentColumnName = string.Empty;

			// The returned command shares Connection and Filters with _command.
			AdapterCommand oAdapterCommand = new AdapterCommand();
			oAdapterCommand.Connection = _command.Connection;
			oAdapterCommand.Filters = _command.Filters;
			oAdapterCommand.Name = commandName;
			// These four values plus clauses and the serialized collections are what Load later
			// restores from RunTimeData.
			commandUtility.Name = commandName;
			commandUtility.CommandType = commandTypeID;
			commandUtility.MetadataType = metadataTypeID;
			commandUtility.MetadataObjectID = metadataObjectID;
			
			if (commandTypeID == COMMAND_SELECT)
			{
				// For free-form queries the query text is sent in place of an object ID, so the
				// server derives the columns from it.
				if (metadataTypeID == TYPE_QUERIES)
				{
					ds = _command.Connection.Server.GetObjectDefinition(_command.Connection.Name, txtClauses.Text, commandUtility.MetadataType, null, null);
				}
				else 
				{
					ds = _command.Connection.Server.GetObjectDefinition(_command.Connection.Name, metadataObjectID, commandUtility.MetadataType, null, null);
				}
				
				column = null;
				commandColumn = null;
				pc = null;	  
				columnExtendedProperty = string.Empty;

				// Starts empty so only the included columns of this call are serialized.
				_command.Columns = new Columns();

				if (ds != null && ds.Tables.Count > 0  && ds.Tables[0] != null && ds.Tables[0].Columns != null) 
				{
					// Each included name is looked up by name in the server table; with columns
					// ("ENTY_KEY", "NAME") the ordinals are 0 and 1, even if the server lists them
					// in another order.
					for (int j =0; j < includedColumns.Count; j++)
					{
						currentColumnName = includedColumns[j].ToString();
						column = ds.Tables[0].Columns[currentColumnName];

						if (column != null) 
						{
							pc = column.ExtendedProperties;
							columnExtendedProperty = string.Empty;

							// Convert.ToBoolean gives false for a missing property, so columns
							// without ID default to non-key.
							if (Convert.ToBoolean(pc[PROP_IS_ID]))
							{
								columnExtendedProperty = PROP_IS_ID;
							}
                            
							// The data type string is passed for both type arguments and the
							// column's Unique flag for two of the boolean arguments.
							commandColumn = new Column(
								column.ColumnName, 
								column.Caption, 
								j, 
								column.DataType.ToString(), 
								column.DataType.ToString(), 
								Convert.ToBoolean(pc[PROP_IS_REQUIRED]), 
                                column.Unique, 
								column.ReadOnly, 
								column.Unique, 
								false, 
								column.MaxLength.ToString(), 
								j.ToString(), 
								columnExtendedProperty );

							// Both extended properties must exist on every server column; ToString
							// on a missing one throws.
							commandColumn.ExtendedProperties = new KeyValueCollection();

							commandColumn.ExtendedProperties.Add(new KeyValue(PROP_IS_SYSTEM_FIELD, pc[PROP_IS_SYSTEM_FIELD].ToString()));
							commandColumn.ExtendedProperties.Add(new KeyValue(PROP_ACTUAL_ID, pc[PROP_ACTUAL_ID].ToString()));

							_command.Columns.Add(commandColumn);
						}
					} // for (int j =0; j < includedColumns.Count; j++)

                    // Reference equality: clauses are kept only when called with the control's own
                    // _commandUtility, as SetValues does; batch generation passes a new
                    // CommandUtility and gets no clauses.
                    commandUtility.Clauses = commandUtility == _commandUtility ? txtClauses.Text : string.Empty;
				}
			}
			else 
			{
				// Non-SELECT commands never use the query text; the object ID always identifies
				// the definition.
				ds = _command.Connection.Server.GetObjectDefinition(_command.Connection.Name, metadataObjectID, commandUtility.MetadataType, null, null);
				
				column = null;
				commandParameter = null;
				pc = null;	  
				columnExtendedProperty = string.Empty;

				// Starts empty so only this call's parameters are serialized.
				_command.Parameters = new Parameters();

				if (ds != null && ds.Tables.Count > 0  && ds.Tables[0] != null && ds.Tables[0].Columns != null) 
				{
					for (int j =0; j < includedColumns.Count; j++)
					{
						currentColumnName = includedColumns[j].ToString();
						column = ds.Tables[0].Columns[currentColumnName];

						if (column != null) 
						{
							pc = column.ExtendedProperties;

							columnExtendedProperty = string.Empty;

							if (Convert.ToBoolean(pc[PROP_IS_ID]))
							{
								columnExtendedProperty = PROP_IS_ID;
							}

                            // Each parameter is named "@" plus the column name, e.g. column NAME
                            // at position 2 becomes "@NAME" with ordinal 2 and source column NAME.
                            commandParameter = new Parameter(
								"@" + column.ColumnName, 
								column.Caption, 
								j, column.DataType.ToString(), 
                                Convert.ToBoolean(pc[PROP_IS_REQUIRED]),
								true, 
								false, 
								false, 
								column.MaxLength.ToString(), 
								column.ColumnName, 
								string.Empty,
								j.ToString(),
								DataRowVersion.Default );

							commandParameter.ExtendedProperties = new KeyValueCollection();

							commandParameter.ExtendedProperties.Add(new KeyValue(PROP_IS_SYSTEM_FIELD, pc[PROP_IS_SYSTEM_FIELD].ToString()));
							commandParameter.ExtendedProperties.Add(new KeyValue(PROP_ACTUAL_ID, pc[PROP_ACTUAL_ID].ToString()));

							_command.Parameters.Add(commandParameter);
						}
					} // for (int j =0; j < includedColumns.Count; j++)
				}
                // Write commands carry no clauses.
                commandUtility.Clauses = string.Empty;

			} // if else for if (commandTypeID == COMMAND_SELECT)

			// Both collections are serialized whenever present, so the XML for the kind not built
			// in this call reflects whatever _command already held.
			if (_command.Columns != null)
			{
				commandUtility.ColumnsXML = XmlUtils.Serialize(_command.Columns.GetType(), _command.Columns);
			}

			if (_command.Parameters != null)
			{
				commandUtility.ParametersXML = XmlUtils.Serialize(_command.Parameters.GetType(), _command.Parameters);
			}

			// DesignTimeData holds only the command-type key; the full design state is the
			// serialized CommandUtility in RunTimeData.
			_command.DesignTimeData = commandTypeID;
			// Serialized after ColumnsXML and ParametersXML are set so they are included in
			// RunTimeData.
			_command.RunTimeData = XmlUtils.Serialize(commandUtility.GetType(), commandUtility);

			// The returned command holds references to _command's collections as they stand after
			// this call.
			oAdapterCommand.Parameters = _command.Parameters;
			oAdapterCommand.Columns = _command.Columns;
			oAdapterCommand.DesignTimeData = _command.DesignTimeData;
			oAdapterCommand.RunTimeData = _command.RunTimeData;

			return oAdapterCommand;
		}

		public bool IsInitialized
		{
			get {	return false; 	}
			set {	}
		}

		public string ApplicationName
		{
			get{	return null; }
			set{	}
		}

		public void Reset()
		{
		}
	
		#endregion // Methods implementation
		
		#region Control Events
		
		/// <summary>
		/// Fills both tabs' lists, then, when the command was saved earlier, replays the saved
		/// choices by setting combo texts. Setting a drop-down list's text selects the matching
		/// item and fires its SelectedIndexChanged, so the order matters: the command type loads
		/// the metadata types, the metadata type loads _metadataObjectsNVC and the object list, and
		/// the object loads the grid from the saved XML.
		/// </summary>
		private void AdapterCommandUI_Load(object sender, EventArgs e)
		{
			// The generate tab lists every type except free-form queries.
			LoadObjectTypes(cboMetadataTypes, true);
			lstAvailableMetadataObjects.Items.Clear();

			cboDefCommandTypes.Items.Clear();
			cboDefCommandTypes.Items.Add(_commandTypesNVC[COMMAND_SELECT]);
			cboDefCommandTypes.Items.Add(_commandTypesNVC[COMMAND_SELECT_FOR_UPDATE]);
			cboDefCommandTypes.Items.Add(_commandTypesNVC[COMMAND_INSERT]);
			cboDefCommandTypes.Items.Add(_commandTypesNVC[COMMAND_UPDATE]);
			cboDefCommandTypes.Items.Add(_commandTypesNVC[COMMAND_DELETE]);

			// Starts on the definition tab, whose state is the one saved in RunTimeData.
			commandsTab.SelectedTab = pageDefinition;
			if (_command != null && _command.RunTimeData != null)
			{
				_commandUtility = (CommandUtility) XmlUtils.Deserialize(_commandUtility.GetType(), _command.RunTimeData);
				// A key missing from a collection yields null, leaving that combo without a
				// selection.
				cboDefCommandTypes.Text = _commandTypesNVC[_commandUtility.CommandType];
				cboDefMetadataTypes.Text = _metadataTypesNVC[_commandUtility.MetadataType];
				cboDefMetadataObjects.Text = _metadataObjectsNVC[_commandUtility.MetadataObjectID];
				// Reference table and code were stored as display texts, so they are restored by
				// text after the object handler has filled their lists.
				if (_commandUtility.ReferenceTableID != string.Empty)
				{
					cboReferenceTables.Text = _commandUtility.ReferenceTableID;
				}
				if (_commandUtility.ReferenceCodeID != string.Empty)
				{
					cboReferenceCodes.Text = _commandUtility.ReferenceCodeID;
				}
				// For free-form queries this also triggers txtClauses_TextChanged, which reloads
				// the grid from the query.
				txtClauses.Text = _commandUtility.Clauses;
			}
		}

		/// <summary>
		/// Reloads the generate tab's available list for the chosen type, clears the selected list,
		/// and limits command types: for every type except entity and relationship families only
		/// the Select checkbox stays usable.
		/// </summary>
		private void cboMetadataTypes_SelectedIndexChanged(object sender, EventArgs e)
		{
			ArrayList metadataObjects = null;

			this.Cursor = Cursors.WaitCursor;
			try 
			{
				lstAvailableMetadataObjects.Items.Clear();
				lstSelectedMetadataObjects.Items.Clear();

				// Also rebuilds the shared _metadataObjectsNVC, replacing whatever the definition
				// tab had loaded.
				metadataObjects = _command.Connection.Server.GetAvailableObjects(ADAPTER_NAME, _command.Connection.ConnectionString, GetKeyFromNameValueCollection(_metadataTypesNVC, cboMetadataTypes.Text), null, null);
				PopulateMetadataObjectsNVC(metadataObjects);
				for (int ctr =0; ctr < _metadataObjectsNVC.Count; ctr++)
				{
					lstAvailableMetadataObjects.Items.Add(_metadataObjectsNVC[ctr]);
				}

				string metadataTypeID = GetKeyFromNameValueCollection(_metadataTypesNVC, cboMetadataTypes.Text);
				// Types for which only SELECT can be generated; for these the other four
				// checkboxes are disabled and cleared.
				bool cannotDisplay = metadataTypeID == TYPE_SYSTEM_CODES 
										|| metadataTypeID == TYPE_UOMS
                                        || metadataTypeID == TYPE_QUERIES 
										|| metadataTypeID == TYPE_METADATA 
										|| metadataTypeID == TYPE_QUERIES_STORED
										|| metadataTypeID == TYPE_QUERY_PARAMETERS;
				
				chkDelete.Enabled = !cannotDisplay;
				chkInsert.Enabled = !cannotDisplay;
				chkUpdate.Enabled = !cannotDisplay;
				chkSelectForUpdate.Enabled = !cannotDisplay;
				// Unchecking fires each CheckedChanged, which reruns EnableDisableControls.
				if (cannotDisplay)
				{
					chkDelete.Checked = false;
					chkInsert.Checked = false;
					chkUpdate.Checked = false;
					chkSelectForUpdate.Checked = false;
				}

				EnableDisableControls();
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}

		private void btnSelectOne_Click(object sender, EventArgs e)
		{
			MoveItemsFromListToList(lstAvailableMetadataObjects, lstSelectedMetadataObjects);
		}

		private void btnSelectMany_Click(object sender, EventArgs e)
		{
			for (int ctr =0; ctr < lstAvailableMetadataObjects.Items.Count; ctr++)
			{
				lstAvailableMetadataObjects.SetSelected(ctr, true );
			}

			MoveItemsFromListToList(lstAvailableMetadataObjects, lstSelectedMetadataObjects);
		}

		private void btnDeselectOne_Click(object sender, EventArgs e)
		{
			MoveItemsFromListToList(lstSelectedMetadataObjects, lstAvailableMetadataObjects);
		}

		private void btnDeselectMany_Click(object sender, EventArgs e)
		{
			for (int ctr =0; ctr < lstSelectedMetadataObjects.Items.Count; ctr++)
			{
				lstSelectedMetadataObjects.SetSelected(ctr, true );
			}

			MoveItemsFromListToList(lstSelectedMetadataObjects, lstAvailableMetadataObjects);
		}

		/// <summary>
		/// Rebuilds _metadataObjectsNVC from "id|name" strings, e.g. "42|Well Header" maps key "42"
		/// to "Well Header"; returns false and leaves the map empty for a null list. Each string
		/// needs a '|' or indexing property[1] throws, and a repeated ID is merged by
		/// NameValueCollection into one comma-joined value.
		/// </summary>
		private bool PopulateMetadataObjectsNVC(ArrayList metadataObjects)
		{
			string metadataObject = string.Empty;
			string[] property = null;

			_metadataObjectsNVC.Clear();

			if (metadataObjects != null)
			{
				for (int ctr=0; ctr < metadataObjects.Count; ctr++)
				{
					metadataObject = metadataObjects[ctr].ToString();
					property = metadataObject.Split(_splitChar);
					_metadataObjectsNVC.Add(property[0], property[1]);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Moves the selected items of source to the end of destination. The count is taken first
		/// and item 0 of SelectedItems is moved each time, because removing an item shifts the
		/// remaining selection; with three selected items the loop runs three times.
		/// </summary>
		private void MoveItemsFromListToList(ListBox source, ListBox destination)
		{
			this.Cursor = Cursors.WaitCursor;
			try 
			{
				int selectedCount = source.SelectedItems.Count;

				for(int ctrSelected = 0; ctrSelected < selectedCount; ctrSelected++)
				{
					destination.Items.Add(source.SelectedItems[0]);
					source.Items.Remove(source.SelectedItems[0]);
				}
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Moves every item of source to destination in the same way, always taking item 0 of the
		/// shrinking list.
		/// </summary>
		private void MoveAllItemsFromListToList(ListBox source, ListBox destination)
		{
			this.Cursor = Cursors.WaitCursor;
			try 
			{
				int itemCount = source.Items.Count;

				for(int ctrItems = 0; ctrItems < itemCount; ctrItems++)
				{
					destination.Items.Add(source.Items[0]);
					source.Items.Remove(source.Items[0]);
				}
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// For every object in the selected list, builds one command per checked command type over
		/// all of the object's columns and raises OnCommandGenerated with a table of them keyed by
		/// CommandType. The loop sits inside the try, so the first exception shows a message and
		/// stops the rest; objects already handled have already been raised.
		/// </summary>
		private void btnGenerateCommands_Click(object sender, EventArgs e)
		{
			string metadataObject = string.Empty;
			string metadataObjectID = string.Empty;
			string metadataTypeID = string.Empty;
			DataSet ds = null;
			Hashtable generatedCommand = new Hashtable();
			string commandName = string.Empty;
			CommandUtility commandUtility = null;
			
			this.Cursor = Cursors.WaitCursor;
			try
			{
				for (int ctr=0; ctr < lstSelectedMetadataObjects.Items.Count; ctr++)
				{
					// A fresh table per object, since Hashtable.Add rejects a key already present.
					generatedCommand = new Hashtable();
					metadataObject = lstSelectedMetadataObjects.Items[ctr].ToString();
					metadataObjectID = GetIDFromMetadataObjects(metadataObject);
					// The type comes from the generate tab's combo, not from the definition tab.
					metadataTypeID = GetKeyFromNameValueCollection(_metadataTypesNVC, cboMetadataTypes.Text);
					// One server round trip per object; the dataset is reused for every command
					// type.
					ds = GetColumns(metadataTypeID, metadataObjectID);

					// The name base is the display text with special characters stripped; for
					// stored queries it is the stripped catalog item ID from that text plus "_"
					// and the object ID.
					if (cboMetadataTypes.Text != _resourceManager.GetResourceString(TYPE_QUERIES_STORED))
					{
						metadataObject = Utility.StripSpecialCharacters(metadataObject);
					}
					else 
					{
						metadataObject = Utility.StripSpecialCharacters(Utility.GetCatalogItemID(metadataObject)) + "_" + metadataObjectID;
					}

					// Each command type gets its own CommandUtility so their serialized design
					// states stay separate and carry no clauses.
					if ( chkSelect.Checked )
					{
						commandUtility = new CommandUtility();

						// The command name is the name base, a space and the checkbox caption;
						// includeAll is true, so every column is used in the server's order.
						generatedCommand.Add(CommandType.Select, GenerateBeldaviaCommand(ref commandUtility, metadataObject + " " + chkSelect.Text, COMMAND_SELECT, 
							metadataTypeID, metadataObjectID, GetIncludedColumns(ds, true)));
					}

					if ( chkSelectForUpdate.Checked )
					{
						commandUtility = new CommandUtility();

						generatedCommand.Add(CommandType.SelectForUpdate, GenerateBeldaviaCommand(ref commandUtility, metadataObject + " " + chkSelectForUpdate.Text, COMMAND_SELECT_FOR_UPDATE, 
							metadataTypeID, metadataObjectID, GetIncludedColumns(ds, true)));
					}

					if ( chkInsert.Checked )
					{
						commandUtility = new CommandUtility();

						generatedCommand.Add(CommandType.Insert, GenerateBeldaviaCommand(ref commandUtility, metadataObject + " " + chkInsert.Text, COMMAND_INSERT, 
							metadataTypeID, metadataObjectID, GetIncludedColumns(ds, true)));
					}

					if ( chkUpdate.Checked )
					{
						commandUtility = new CommandUtility();

						generatedCommand.Add(CommandType.Update, GenerateBeldaviaCommand(ref commandUtility, metadataObject + " " + chkUpdate.Text, COMMAND_UPDATE, 
							metadataTypeID, metadataObjectID, GetIncludedColumns(ds, true)));
					}

					if ( chkDelete.Checked )
					{
						commandUtility = new CommandUtility();

						generatedCommand.Add(CommandType.Delete, GenerateBeldaviaCommand(ref commandUtility, metadataObject + " " + chkDelete.Text, COMMAND_DELETE, 
							metadataTypeID, metadataObjectID, GetIncludedColumns(ds, true)));
					}
			
					// The event's name argument is the stripped name base, not the raw display
					// text.
					this._command.OnCommandGenerated(new CommandGeneratedEventArgs(true, true, metadataObject, generatedCommand));
				}
			}
			catch(Exception ex) 
			{
				// The trailing period is appended to the exception message; the tab caption is the
				// box title.
				MessageBox.Show(this, ex.Message + ".", pageGenerate.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}

		#endregion // Control Events

		#region Methods

		public bool IsDirty
		{
			get {	return false; 	}
			set {	}
		}	   

		#endregion // Methods

		#region Helper Methods
		
		/// <summary>
		/// Fills a metadata-type combo. Entity and relationship families are always offered; the
		/// other types are added only in generate mode or when SELECT is chosen on the first tab,
		/// so write commands on the definition tab are limited to the two families.
		/// </summary>
		private void LoadObjectTypes(ComboBox combo, bool inGenerateMode)
		{
			combo.Items.Clear();
			combo.Items.Add(_metadataTypesNVC[TYPE_ENTITY_FAMILIES]);
			combo.Items.Add(_metadataTypesNVC[TYPE_RELATIONSHIP_FAMILIES]);

			// && binds tighter than ||, so this reads (SELECT on the definition tab) or generate
			// mode; TabPages[0] is the definition page because it was added first.
			if (cboDefCommandTypes.Text == chkSelect.Text && commandsTab.SelectedTab.Text == commandsTab.TabPages[0].Text || inGenerateMode)
			{
				combo.Items.Add(_metadataTypesNVC[TYPE_METADATA]);
				combo.Items.Add(_metadataTypesNVC[TYPE_QUERIES_STORED]);
				combo.Items.Add(_metadataTypesNVC[TYPE_QUERY_PARAMETERS]);
				// Free-form queries need the clause box, which exists only on the definition tab.
				if (!inGenerateMode)
				{
					combo.Items.Add(_metadataTypesNVC[TYPE_QUERIES]);
				}
                combo.Items.Add(_metadataTypesNVC[TYPE_SYSTEM_CODES]);
                combo.Items.Add(_metadataTypesNVC[TYPE_UOMS]);
			}
		}

		/// <summary>
		/// Keeps system key columns included: any attempt to change Included on a row whose name
		/// ColumnIsSystem accepts is replaced with true, e.g. unchecking ENTY_KEY leaves it
		/// checked.
		/// </summary>
		private void ColumnsTable_ColumnChanging(object sender, DataColumnChangeEventArgs e)
		{
			DataRow currentRow = e.Row;
			if (e.Column.ColumnName == _columnsDataset.Tables[0].Columns[COL_INCLUDED].ColumnName )
			{
				// Rows with no name are left to the proposed value.
				if (currentRow[COL_NAME] != null && currentRow[COL_NAME] != System.DBNull.Value && ColumnIsSystem(currentRow[COL_NAME].ToString()))
				{
					e.ProposedValue = true;
				}
			}
		}

		/// <summary>
		/// Loads the grid for the chosen object and, for system code objects, fetches the reference
		/// tables of that object into cboReferenceTables.
		/// </summary>
		private void cboDefMetadataObjects_SelectedIndexChanged(object sender, EventArgs e)
		{

			this.Cursor = Cursors.WaitCursor;
			try 
			{
				// Runs first so the grid reflects the new object even if the reference-table
				// request fails.
				GetAndPopulateColumns();

				if (cboDefMetadataTypes.Text == _resourceManager.GetResourceString(TYPE_SYSTEM_CODES))
				{
					cboReferenceCodes.Items.Clear();
					cboReferenceTables.Items.Clear();
					// The leading empty entry lets the user choose no reference table.
					cboReferenceTables.Items.Add(string.Empty);

					if(_referencedSystemCodeTables != null)
					{
						_referencedSystemCodeTables.Clear();
					}

					// The server receives the chosen object's ID as the single variable of the
					// request.
					string[] variable = {VAR_SYSTEM_CODE_TABLE_ID};
					string[] paramValue = {GetIDFromMetadataObjects(cboDefMetadataObjects.Text)}; 
				
					_referencedSystemCodeTables = _command.Connection.Server.GetAvailableObjects(ADAPTER_NAME, 
						_command.Connection.ConnectionString, SUBTYPE_REF_SYSTEM_CODE_TABLES, variable, paramValue);
				
					if (_referencedSystemCodeTables != null)
					{
						for (int ctr = 0; ctr < _referencedSystemCodeTables.Count; ctr++)
						{
							string metadataObject = _referencedSystemCodeTables[ctr].ToString();
							string[] property = metadataObject.Split(_splitChar);
							// Only the display part of each "id|name" string is shown.
							cboReferenceTables.Items.Add(property[1]);
						}
					}
				}
			}
			finally
			{
				// Shows the full object text as a tooltip, since a long name may not fit the
				// combo.
				toolDefMetadataObjects.SetToolTip(cboDefMetadataObjects, cboDefMetadataObjects.Text);
				this.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Reloads the object list for the chosen type on the definition tab, switches the clause
		/// label between normal clauses and query text, and shows the reference-table controls only
		/// for system codes.
		/// </summary>
		private void cboDefMetadataTypes_SelectedIndexChanged(object sender, EventArgs e)
		{
			ArrayList metadataObjects = null;

			this.Cursor = Cursors.WaitCursor;
			try 
			{
				// Clearing first keeps the grid from showing columns of an object of another type.
				_columnsDataset.Clear();
				// Free-form queries have no object to pick; the query in txtClauses takes its
				// place.
				if (cboDefMetadataTypes.Text != _resourceManager.GetResourceString(TYPE_QUERIES))
				{
                    lblClauses.Text =  _resourceManager.GetResourceString("LBL_NORMAL_CLAUSES");
					cboDefMetadataObjects.Visible = true;
					lblDefMetadataObject.Visible = true;
				}
				else
				{
					lblClauses.Text =  _resourceManager.GetResourceString("LBL_QUERY_METASQL");
					cboDefMetadataObjects.Visible = false;
					lblDefMetadataObject.Visible = false;
				}

				cboDefMetadataObjects.Items.Clear();
				// Sorting is off while items are added and turned on after the list is complete.
				cboDefMetadataObjects.Sorted = false;
				metadataObjects = _command.Connection.Server.GetAvailableObjects(ADAPTER_NAME, _command.Connection.ConnectionString, GetKeyFromNameValueCollection(_metadataTypesNVC, cboDefMetadataTypes.Text), null, null);
				PopulateMetadataObjectsNVC(metadataObjects);
				for (int ctr =0; ctr < _metadataObjectsNVC.Count; ctr++)
				{
					cboDefMetadataObjects.Items.Add(_metadataObjectsNVC[ctr]);
				}

				if (cboDefMetadataTypes.Text == _resourceManager.GetResourceString(TYPE_SYSTEM_CODES))
				{
					cboReferenceTables.Visible = true;
					lblReferenceTable.Visible = true;
					cboReferenceCodes.Visible = true;
					lblReferenceCode.Visible = true;
				}
				else
				{
					cboReferenceTables.Visible = false;
					lblReferenceTable.Visible = false;
					cboReferenceCodes.Visible = false;
					lblReferenceCode.Visible = false;
				}
				cboDefMetadataObjects.Sorted = true;
				EnableDisableControls();
			}
			finally
			{
				// The tooltip belongs to an object that is no longer selected.
				toolDefMetadataObjects.SetToolTip(cboDefMetadataObjects, string.Empty);
				this.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Choosing a command type restarts the chain: it rebuilds the allowed metadata types,
		/// empties the objects and the grid, and hides the reference controls until a type is
		/// chosen again.
		/// </summary>
		private void cboDefCommandTypes_SelectedIndexChanged(object sender, EventArgs e)
		{
			LoadObjectTypes(cboDefMetadataTypes, false);
			cboDefMetadataObjects.Items.Clear();
			_columnsDataset.Clear();
			EnableDisableControls();
			// Set after EnableDisableControls, which can only enable this combo, so it stays
			// disabled until a metadata type is chosen.
			cboDefMetadataObjects.Enabled = false;
			cboReferenceTables.Visible = false;
			lblReferenceTable.Visible = false;
			cboReferenceCodes.Visible = false;
			lblReferenceCode.Visible = false;
		}

		/// <summary>
		/// Applies the enable and visibility rules for both tabs from the current combo texts and
		/// checkboxes. The first two checks only ever enable, so disabling the combos falls to the
		/// handlers that reset the chain.
		/// </summary>
		private void EnableDisableControls()
		{
			if (cboDefCommandTypes.Text.Length > 0)
			{
				cboDefMetadataTypes.Enabled = true;
			}

			// Free-form queries keep the object combo disabled because the query text stands in
			// for it.
			if (cboDefMetadataTypes.Text.Length > 0 && cboDefMetadataTypes.Text != _resourceManager.GetResourceString(TYPE_QUERIES))
			{
				cboDefMetadataObjects.Enabled = true;
			}
			
			// Clauses apply only to SELECT over entity families, relationship families and
			// free-form queries; otherwise the grid grows from 124 to 236 pixels high to use the
			// freed space.
			if (cboDefCommandTypes.Text == chkSelect.Text 
				&& cboDefMetadataTypes.Text != _resourceManager.GetResourceString(TYPE_SYSTEM_CODES)
				&& cboDefMetadataTypes.Text != _resourceManager.GetResourceString(TYPE_UOMS)
				&& cboDefMetadataTypes.Text != _resourceManager.GetResourceString(TYPE_METADATA)
				&& cboDefMetadataTypes.Text != _resourceManager.GetResourceString(TYPE_QUERIES_STORED)
				&& cboDefMetadataTypes.Text != _resourceManager.GetResourceString(TYPE_QUERY_PARAMETERS)  )
			{
				lblClauses.Visible = true;
				txtClauses.Visible = true;
				gridColumns.Size = new System.Drawing.Size(568, 124);
			}
			else 
			{
				lblClauses.Visible = false;
				txtClauses.Visible = false;
				gridColumns.Size = new System.Drawing.Size(568, 236);
			}

			// For query types the column set is fixed by the query, so include, exclude and
			// reordering are turned off.
			if (cboDefMetadataTypes.Text == _resourceManager.GetResourceString(TYPE_QUERIES)
				|| cboDefMetadataTypes.Text == _resourceManager.GetResourceString(TYPE_QUERIES_STORED))
			{
				btnSelectAll.Enabled = false;
				btnDeselectAll.Enabled = false;
				btnUp.Enabled = false;
				btnDown.Enabled = false;
			}
			else 
			{
				btnSelectAll.Enabled = true;
				btnDeselectAll.Enabled = true;
				btnUp.Enabled = true;
				btnDown.Enabled = true;
			}

			if (cboDefCommandTypes.Text == chkSelect.Text)
			{
				lblMetadataObjectColumns.Text = _resourceManager.GetResourceString("LBL_METADATA_OBJECT_COL");
			}
			else 
			{
				lblMetadataObjectColumns.Text = _resourceManager.GetResourceString("LBL_METADATA_OBJECT_PAR");
			}

			// Generation needs at least one checked command type and at least one selected object.
			btnGenerateCommands.Enabled = (chkSelect.Checked || chkSelectForUpdate.Checked || chkInsert.Checked || chkUpdate.Checked || chkDelete.Checked) && lstSelectedMetadataObjects.Items.Count > 0;
		}

		/// <summary>
		/// Reverse lookup: returns the key of the first entry whose value equals searchValue, or an
		/// empty string when none does; e.g. the Select caption yields "SELECT".
		/// </summary>
		private string GetKeyFromNameValueCollection(NameValueCollection nvc, string searchValue)
		{

			for (int ctr = 0; ctr < nvc.Count; ctr ++)
			{
				// The indexer by position returns the entry's values comma-joined, so an entry
				// with several values never matches a single caption.
				if (nvc[ctr] == searchValue)
				{
					return nvc.Keys[ctr];
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Same reverse lookup over _metadataObjectsNVC, turning a display text into its object ID,
		/// or an empty string when not found.
		/// </summary>
		private string GetIDFromMetadataObjects(string searchValue)
		{
			if (_metadataObjectsNVC != null)
			{
				for (int ctr = 0; ctr < _metadataObjectsNVC.Count; ctr ++)
				{
					if (_metadataObjectsNVC[ctr] == searchValue)
					{
						return _metadataObjectsNVC.GetKey(ctr);
					}
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Returns the distinct names of rows whose Included flag is set, or of every row when
		/// includeAll is true, in row order; that order becomes the ordinal of each generated
		/// column or parameter.
		/// </summary>
		private ArrayList GetIncludedColumns(DataSet columnsDataset, bool includeAll)
		{
			ArrayList includedColumns = new ArrayList();
			string name = string.Empty;
			// Commits pending row edits so a checkbox the user just changed in the grid is
			// counted.
			columnsDataset.AcceptChanges();

			for (int ctr =0; ctr < columnsDataset.Tables[0].Rows.Count; ctr++)
			{
				name = columnsDataset.Tables[0].Rows[ctr][COL_NAME].ToString();

				if ( Convert.ToBoolean(columnsDataset.Tables[0].Rows[ctr][COL_INCLUDED]) || includeAll)
				{
					// A name already collected is skipped, so a repeated row cannot yield a
					// repeated column.
					if (includedColumns.IndexOf(name) < 0 )
					{
						includedColumns.Add(name);
					}
				}
			}
			return includedColumns;
		}

		/// <summary>
		/// Rebuilds the grid for the definition tab's object. When the saved design state refers to
		/// the same object, or to a type whose saved state is kept by type, the saved columns or
		/// parameters are shown first as included in their saved order; the server's remaining
		/// columns follow, and ID flags are refreshed from the server. The grid is unbound and the
		/// system-column rule detached while rows are added, then both are restored.
		/// </summary>
		private void GetAndPopulateColumns()
		{
			this.Cursor = Cursors.WaitCursor;
			try
			{
				// Detached so adding rows whose Included value is false is not overridden by
				// ColumnsTable_ColumnChanging.
				_columnsDataset.Tables[0].ColumnChanging -= new DataColumnChangeEventHandler(ColumnsTable_ColumnChanging);
				gridColumns.DataSource = null;

				string metadataObjectID = GetIDFromMetadataObjects( cboDefMetadataObjects.Text );
				string metadataTypeID = GetKeyFromNameValueCollection(_metadataTypesNVC, cboDefMetadataTypes.Text );

				// For free-form queries the query text is sent in place of an object ID.
				if (cboDefMetadataTypes.Text == _resourceManager.GetResourceString(TYPE_QUERIES))
				{
					metadataObjectID = txtClauses.Text;
				}

				// With no object or type resolved, the grid is left as it was and only rebound.
				if (metadataObjectID.Length > 0 && metadataTypeID.Length > 0)
				{
					DataSet ds = _command.Connection.Server.GetObjectDefinition(_command.Connection.Name, metadataObjectID, metadataTypeID, 
						null, null);
					DataColumn column = null;
					PropertyCollection pc = null;
					string columnExtendedProperty = string.Empty;
					object[] objColumn = new object[5];
					ArrayList addedColumns = new ArrayList();

					// Saved XML is reused only when non-empty; otherwise _command keeps whatever
					// it already holds.
					if (_commandUtility.ParametersXML.Length > 0)
					{
						// && binds tighter than ||: reuse when the saved object ID equals this
						// one, or when the type is one of the four listed and equals the saved
						// type.
						if (_commandUtility.MetadataObjectID == metadataObjectID 
                            || (metadataTypeID == TYPE_SYSTEM_CODES 
								|| metadataTypeID == TYPE_UOMS
								|| metadataTypeID == TYPE_METADATA
								|| metadataTypeID == TYPE_QUERY_PARAMETERS) 
								&& metadataTypeID == _commandUtility.MetadataType )
						{
							_command.Parameters = (Parameters) XmlUtils.Deserialize(typeof (Parameters), _commandUtility.ParametersXML);
						}
						else 
						{
							_command.Parameters = new Parameters();
							if (_columnsDataset != null)
							{
								_columnsDataset.Clear();
							}
						}
					}

					// Same rule applied to the saved SELECT columns.
					if (_commandUtility.ColumnsXML.Length > 0)
					{
						if (_commandUtility.MetadataObjectID == metadataObjectID 
							|| (metadataTypeID == TYPE_SYSTEM_CODES 
							|| metadataTypeID == TYPE_UOMS
							|| metadataTypeID == TYPE_METADATA
							|| metadataTypeID == TYPE_QUERY_PARAMETERS) 
							&& metadataTypeID == _commandUtility.MetadataType )
						{
							_command.Columns = (Columns) XmlUtils.Deserialize(typeof (Columns), _commandUtility.ColumnsXML);
						}
						else 
						{
							_command.Columns = new Columns();
							if (_columnsDataset != null)
							{
								_columnsDataset.Clear();
							}
						}
					}

					if (cboDefMetadataTypes.Text == _resourceManager.GetResourceString(TYPE_QUERIES))
					{
						metadataObjectID = TYPE_QUERIES;
					}

					
					// Cleared again so rows from an earlier load never mix with the ones added
					// below.
					_columnsDataset.Clear();

					if (ds != null && ds.Tables.Count > 0  && ds.Tables[0] != null && ds.Tables[0].Columns != null) 
					{
						// Saved columns are shown only for a saved SELECT command and saved
						// parameters only for any other saved type.
						if (_command != null && _command.Columns != null && _commandUtility.CommandType == COMMAND_SELECT)
						{
							for (int ctr = 0; ctr < _command.Columns.Count; ctr++)
							{
								addedColumns.Add(_command.Columns[ctr].Name);

								columnExtendedProperty = string.Empty;

								if (Convert.ToBoolean(_command.Columns[ctr].ExtendedProperties[PROP_IS_ID]))
								{
									columnExtendedProperty = PROP_IS_ID;
								}

								objColumn[COL_INCLUDED] = true;
								objColumn[COL_NAME] = _command.Columns[ctr].Name;
								objColumn[COL_IS_ID] = columnExtendedProperty.IndexOf(PROP_IS_ID) >= 0;
								objColumn[COL_DATA_TYPE] = _command.Columns[ctr].SourceDataType;
								objColumn[COL_MAX_LENGTH] = _command.Columns[ctr].MaxLength;

								_columnsDataset.Tables[0].Rows.Add(objColumn);
							}
						}

						// Parameters are shown by source column name, matching the server's column
						// names in the loop below.
						if (_command != null && _command.Parameters != null && _commandUtility.CommandType != COMMAND_SELECT)
						{
							for (int ctr = 0; ctr < _command.Parameters.Count; ctr++)
							{
								addedColumns.Add(_command.Parameters[ctr].ColumnName);

								columnExtendedProperty = string.Empty;

								if (Convert.ToBoolean(_command.Parameters[ctr].ExtendedProperties[PROP_IS_ID]))
								{
									columnExtendedProperty = PROP_IS_ID;
								}

								objColumn[COL_INCLUDED] = true;
								objColumn[COL_NAME] = _command.Parameters[ctr].ColumnName;
								objColumn[COL_IS_ID] = columnExtendedProperty.IndexOf(PROP_IS_ID) >= 0;
								objColumn[COL_DATA_TYPE] = _command.Parameters[ctr].DataType;
								objColumn[COL_MAX_LENGTH] = _command.Parameters[ctr].MaxLength;

								_columnsDataset.Tables[0].Rows.Add(objColumn);
							}
						}

						// Server columns are appended after the saved ones in the server's order.
						for (int ctr = 0; ctr < ds.Tables[0].Columns.Count; ctr++)
						{
							column = ds.Tables[0].Columns[ctr];
							if (column != null) 
							{
								pc = column.ExtendedProperties;
								
								columnExtendedProperty = string.Empty;

								if (Convert.ToBoolean(pc[PROP_IS_ID]))
								{
									columnExtendedProperty = PROP_IS_ID;
								}

								if (addedColumns.IndexOf( column.ColumnName ) < 0 )
								{
									// A new column starts included only when nothing was restored
									// or the type is a query; e.g. with two saved columns, a third
									// server column appears unchecked.
									objColumn[COL_INCLUDED] = addedColumns.Count == 0 || cboDefMetadataTypes.Text == _resourceManager.GetResourceString(TYPE_QUERIES) || cboDefMetadataTypes.Text == _resourceManager.GetResourceString(TYPE_QUERIES_STORED);
									objColumn[COL_NAME] = column.ColumnName;
                                    objColumn[COL_IS_ID] = Convert.ToBoolean(pc[PROP_IS_ID]);
									objColumn[COL_DATA_TYPE] = column.DataType.ToString();
									objColumn[COL_MAX_LENGTH] = column.MaxLength;
									_columnsDataset.Tables[0].Rows.Add(objColumn);
								}
								else 
								{
									// A column already listed keeps its saved Included flag and
									// position; only its ID flag is taken from the server.
									for (int ctrCols = 0; ctrCols < _columnsDataset.Tables[0].Rows.Count; ctrCols++)
									{
										if (_columnsDataset.Tables[0].Rows[ctrCols][COL_NAME].ToString() == column.ColumnName)
										{
											_columnsDataset.Tables[0].Rows[ctrCols][COL_IS_ID] = Convert.ToBoolean(pc[PROP_IS_ID]);
											break;
										}
									}
								}
							}
						} // for (int ctr = 0; ctr < ds.Tables[0].Columns.Count; ctr++)
					}

					// The style columns are addressed by COL_* position, so they follow the
					// creation order in AddColumnsTable.
					gridColumns.TableStyles[COL_TABLE_NM].GridColumnStyles[COL_INCLUDED].Width = 50;
					// Only Included is editable, and not for query types, whose columns are fixed.
					gridColumns.TableStyles[COL_TABLE_NM].GridColumnStyles[COL_INCLUDED].ReadOnly = (cboDefMetadataTypes.Text == _resourceManager.GetResourceString(TYPE_QUERIES) || cboDefMetadataTypes.Text == _resourceManager.GetResourceString(TYPE_QUERIES_STORED));
					((DataGridBoolColumn)gridColumns.TableStyles[COL_TABLE_NM].GridColumnStyles[COL_INCLUDED]).AllowNull = false;
					gridColumns.TableStyles[COL_TABLE_NM].GridColumnStyles[COL_NAME].Width = 195;
					gridColumns.TableStyles[COL_TABLE_NM].GridColumnStyles[COL_NAME].ReadOnly = true;
					gridColumns.TableStyles[COL_TABLE_NM].GridColumnStyles[COL_IS_ID].Width = 50;
					gridColumns.TableStyles[COL_TABLE_NM].GridColumnStyles[COL_IS_ID].ReadOnly = true;
					gridColumns.TableStyles[COL_TABLE_NM].GridColumnStyles[COL_DATA_TYPE].Width = 100;
					gridColumns.TableStyles[COL_TABLE_NM].GridColumnStyles[COL_DATA_TYPE].ReadOnly = true;
					gridColumns.TableStyles[COL_TABLE_NM].GridColumnStyles[COL_MAX_LENGTH].Width = 75;
					gridColumns.TableStyles[COL_TABLE_NM].GridColumnStyles[COL_MAX_LENGTH].ReadOnly = true;
	
				}

				// Marks the rows unchanged before rebinding so the view starts from a committed
				// state.
				_columnsDataset.AcceptChanges();
				gridColumns.DataSource = _columnsDataset.Tables[0].DefaultView;
				if (_columnsDataset.Tables[0].Rows.Count > 0)
				{
					// Ends any edit left on the Included cell of the first row after rebinding.
					gridColumns.EndEdit(gridColumns.TableStyles[COL_TABLE_NM].GridColumnStyles[COL_INCLUDED], 0, true);
				}
				gridColumns.Refresh();

				EnableDisableControls();

				// Reattached so user edits in the grid again keep system columns included.
				_columnsDataset.Tables[0].ColumnChanging += new DataColumnChangeEventHandler(ColumnsTable_ColumnChanging);
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Builds a separate columns table for one object with every server column marked included,
		/// in the server's order; used by batch generation so the definition tab's grid is
		/// untouched. An empty ID or type gives an empty table.
		/// </summary>
		private DataSet GetColumns(string metadataTypeID, string metadataObjectID)
		{
			DataSet columns = new DataSet();
			
			this.Cursor = Cursors.WaitCursor;
			try
			{
				AddColumnsTable(ref columns);

				// The server is called only when both the object ID and the type key are known.
				if (metadataObjectID.Length > 0 && metadataTypeID.Length > 0)
				{
					DataSet ds = _command.Connection.Server.GetObjectDefinition(_command.Connection.Name, metadataObjectID, metadataTypeID, 
						null, null);
					DataColumn column = null;
					PropertyCollection pc = null;
					string columnExtendedProperty = string.Empty;
					object[] objColumn = new object[5];

					if (cboDefMetadataTypes.Text == _resourceManager.GetResourceString(TYPE_QUERIES))
					{
						metadataObjectID = TYPE_QUERIES;
					}

					columns.Clear();

					if (ds != null && ds.Tables.Count > 0  && ds.Tables[0] != null && ds.Tables[0].Columns != null) 
					{
						for (int ctr = 0; ctr < ds.Tables[0].Columns.Count; ctr++)
						{
							column = ds.Tables[0].Columns[ctr];
							if (column != null) 
							{
								pc = column.ExtendedProperties;
								
								columnExtendedProperty = string.Empty;

								if (Convert.ToBoolean(pc[PROP_IS_ID]))
								{
									columnExtendedProperty = PROP_IS_ID;
								}

								objColumn[COL_INCLUDED] = true;
								objColumn[COL_NAME] = column.ColumnName;
								objColumn[COL_IS_ID] = Convert.ToBoolean(pc[PROP_IS_ID]);
								objColumn[COL_DATA_TYPE] = column.DataType.ToString();
								objColumn[COL_MAX_LENGTH] = column.MaxLength;
								columns.Tables[0].Rows.Add(objColumn);
							}
						} // for (int ctr = 0; ctr < ds.Tables[0].Columns.Count; ctr++)
					}
				}
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
			return columns;
		}

		/// <summary>
		/// For free-form queries each text change resends the query and reloads the grid; other
		/// types ignore the text here.
		/// </summary>
		private void txtClauses_TextChanged(object sender, EventArgs e)
		{
			if (cboDefMetadataTypes.Text == _resourceManager.GetResourceString(TYPE_QUERIES))
			{
				GetAndPopulateColumns();
			}
		}

		private void btnSelectAll_Click(object sender, EventArgs e)
		{
			IncludeColumnsOrNot(true);	   			
		}

		private void btnDeselectAll_Click(object sender, EventArgs e)
		{
			IncludeColumnsOrNot(false);		   			
		}

		/// <summary>
		/// Sets Included on every named row; while ColumnsTable_ColumnChanging is attached a false
		/// value is turned back to true for system columns, so excluding leaves the key columns
		/// checked.
		/// </summary>
		private void IncludeColumnsOrNot(bool include)
		{
			DataRow currentRow = null;

			for (int ctr = 0; ctr < _columnsDataset.Tables[0].Rows.Count; ctr ++)
			{
				currentRow = _columnsDataset.Tables[0].Rows[ctr];
				
				if (currentRow[COL_NAME] != null && currentRow[COL_NAME] != System.DBNull.Value)
				{

					if (ColumnIsSystem(currentRow[COL_NAME].ToString()))
					{
						currentRow[COL_INCLUDED] = include;

					}
					else 
					{
						currentRow[COL_INCLUDED] = include;
					}
				}
			}
			gridColumns.Refresh();
		}

		/// <summary>
		/// True only for the seven key column names in the constants above, compared
		/// case-sensitively.
		/// </summary>
		private bool ColumnIsSystem(string columnName)
		{
			if (columnName == COL_ENTY_KEY) 
			{
				return true;
			}
			else if (columnName == COL_REL_KEY) 
			{
				return true;
			}
			else if (columnName == COL_ENTY_PRED_KEY)
			{
				return true;
			}
			else if (columnName == COL_ENTY_SUCC_KEY)
			{
				return true;
			}
			else if (columnName == COL_SYCD_KEY)
			{
				return true;
			}
			else if (columnName == COL_FIELD_KEY)
			{
				return true;
			}
			else if (columnName == COL_UOM_CONV_KEY)
			{
				return true;
			}
			else 
			{
				return false;
			}
		}

		private void pageDefinition_Click(object sender, EventArgs e)
		{
		
		}

		/// <summary>
		/// Moves the current row up one place by removing it and inserting a copy of its values one
		/// index earlier, e.g. rows A,B,C with C current become A,C,B with current index 1. The
		/// grid shows the unsorted default view, so its row index equals the table index.
		/// </summary>
		private void btnUp_Click(object sender, EventArgs e)
		{
				
			int currentRowIndex = gridColumns.CurrentRowIndex ;

			if (currentRowIndex > 0)
			{
				// The values are copied before the row is removed, since a removed row can no
				// longer be read.
				object[] currentRow = _columnsDataset.Tables[0].Rows[currentRowIndex].ItemArray;
				if (currentRow != null)
				{
					_columnsDataset.Tables[0].Rows.RemoveAt(currentRowIndex);
					DataRow row = _columnsDataset.Tables[0].NewRow();
					row.ItemArray = currentRow;
					_columnsDataset.Tables[0].Rows.InsertAt( row, currentRowIndex - 1 );
					// Marks the reinserted row unchanged so it is not treated as a new row later.
					_columnsDataset.AcceptChanges();
					gridColumns.Refresh();
					gridColumns.CurrentRowIndex = currentRowIndex - 1;
					gridColumns.Select(gridColumns.CurrentRowIndex);
					gridColumns.Refresh();
				}
			}
		}

		/// <summary>
		/// Moves the current row down one place the same way; the last row and an index of -1 are
		/// left alone.
		/// </summary>
		private void btnDown_Click(object sender, EventArgs e)
		{
			int currentRowIndex = gridColumns.CurrentRowIndex ;

			if (currentRowIndex >= 0 && currentRowIndex < _columnsDataset.Tables[0].Rows.Count - 1)
			{
				object[] currentRow = _columnsDataset.Tables[0].Rows[currentRowIndex].ItemArray;
				if (currentRow != null)
				{
					_columnsDataset.Tables[0].Rows.RemoveAt(currentRowIndex);
					DataRow row = _columnsDataset.Tables[0].NewRow();
					row.ItemArray = currentRow;
					_columnsDataset.Tables[0].Rows.InsertAt( row, currentRowIndex + 1 );
					_columnsDataset.AcceptChanges();
					gridColumns.Refresh();
					gridColumns.CurrentRowIndex = currentRowIndex + 1;
					gridColumns.Select(gridColumns.CurrentRowIndex);
					gridColumns.Refresh();
				}
			}
		}

		/// <summary>
		/// Loads the codes of the chosen reference table into cboReferenceCodes behind an empty
		/// entry and stores the table's display text in the design state.
		/// </summary>
		private void cboReferenceTables_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.Cursor = Cursors.WaitCursor;
			try 
			{
                cboReferenceCodes.Items.Clear();
				// The leading empty entry lets the user choose no reference code.
				cboReferenceCodes.Items.Add(string.Empty);
					
				if(_referencedSystemCodes != null)
				{
					_referencedSystemCodes.Clear();
				}

				string[] variable = {VAR_SYSTEM_CODE_TABLE_ID};
				// The chosen text is resolved through _metadataObjectsNVC; when it is not found
				// there the request carries an empty ID.
				string[] paramValue = {GetIDFromMetadataObjects(cboReferenceTables.Text)}; 
				
				_referencedSystemCodes = _command.Connection.Server.GetAvailableObjects(ADAPTER_NAME, 
					_command.Connection.ConnectionString, SUBTYPE_REF_SYSTEM_CODES, variable, paramValue);
				
				if (_referencedSystemCodes != null)
				{
					for (int ctr = 0; ctr < _referencedSystemCodes.Count; ctr++)
					{
						string metadataObject = _referencedSystemCodes[ctr].ToString();
						string[] property = metadataObject.Split(_splitChar);
						cboReferenceCodes.Items.Add(property[1]);
					}
				}

				// Stored as display text, which Load restores by setting the combo text.
				_commandUtility.ReferenceTableID = cboReferenceTables.Text;
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Each command-type checkbox handler reruns the enable rules so the Generate button
		/// follows the checked boxes.
		/// </summary>
		private void chkSelect_CheckedChanged(object sender, EventArgs e)
		{
			EnableDisableControls();

		}

		private void chkSelectForUpdate_CheckedChanged(object sender, EventArgs e)
		{
			EnableDisableControls();
		}

		private void chkInsert_CheckedChanged(object sender, EventArgs e)
		{
			EnableDisableControls();
		}

		private void chkUpdate_CheckedChanged(object sender, EventArgs e)
		{
			EnableDisableControls();
		}

		private void chkDelete_CheckedChanged(object sender, EventArgs e)
		{
			EnableDisableControls();
		}

		/// <summary>
		/// These four handlers are the ones wired to the move buttons; each moves items and then
		/// rechecks whether generation is possible.
		/// </summary>
		private void btnSelectOne_Click_1(object sender, EventArgs e)
		{
			MoveItemsFromListToList(lstAvailableMetadataObjects, lstSelectedMetadataObjects);
			EnableDisableControls();
		}

		private void btnSelectMany_Click_1(object sender, EventArgs e)
		{
			MoveAllItemsFromListToList(lstAvailableMetadataObjects, lstSelectedMetadataObjects);
			EnableDisableControls();
		}

		private void btnDeselectOne_Click_1(object sender, EventArgs e)
		{
			MoveItemsFromListToList(lstSelectedMetadataObjects, lstAvailableMetadataObjects);
			EnableDisableControls();
		}

		private void btnDeselectMany_Click_1(object sender, EventArgs e)
		{
			MoveAllItemsFromListToList(lstSelectedMetadataObjects, lstAvailableMetadataObjects);
			EnableDisableControls();
		}

		private void pageGenerate_Click(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Stored as display text, like the reference table.
		/// </summary>
		private void cboReferenceCodes_SelectedIndexChanged(object sender, EventArgs e)
		{
			_commandUtility.ReferenceCodeID = cboReferenceCodes.Text;
		}

		private void commandsTab_SelectedIndexChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Creates the five-column table named COL_TABLE_NM with resource captions as column names,
		/// in the order given by the COL_* indexes; a dataset that already has a table is left
		/// unchanged.
		/// </summary>
		private void AddColumnsTable(ref DataSet columnsDataset)
		{
			if (columnsDataset.Tables.Count == 0)
			{
				columnsDataset.Tables.Add(COL_TABLE_NM);
				columnsDataset.Tables[0].Columns.Add(_resourceManager.GetResourceString("CAP_INCLUDE_COL"), typeof(bool));
				columnsDataset.Tables[0].Columns.Add(_resourceManager.GetResourceString("CAP_NAME_COL"), typeof(string));
				columnsDataset.Tables[0].Columns.Add(_resourceManager.GetResourceString("CAP_IS_ID_COL"), typeof(bool));
				columnsDataset.Tables[0].Columns.Add(_resourceManager.GetResourceString("CAP_DATA_TYPE_COL"), typeof(string));
				columnsDataset.Tables[0].Columns.Add(_resourceManager.GetResourceString("CAP_MAX_LEN_COL"), typeof(int));
			}
		}

		private void cboDefMetadataObjects_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			e.Handled = false;

		}
		#endregion // Helper Methods	
	}
}
