/*
 * A Windows Forms control that edits one adapter connection's settings and tests them. Each text
 * box change copies the value into a ConnectionUtility, marks the control dirty and enables the
 * test button only while user ID and data source are filled. On load, an existing XML connection
 * string is deserialized back into the boxes. SetValues serializes the boxes into the connection's
 * string and sets its name. Connection must be assigned before the control loads, because Load and
 * SetValues both dereference it.
 */
using System;
using System.Windows.Forms;
using Dexterra.Explorer.Adapter;

namespace Beldavia.DexterraAdapter.BeldaviaV3Client
{
	/// <summary>
	/// Implementation of the IAdapterConnectionUserInterface interface for the adapter.
	/// </summary>
	public class AdapterConnectionUI : System.Windows.Forms.UserControl, IAdapterConnectionUserInterface
	{
		/// <summary>
		/// Adapter name passed to the server when the connection is tested.
		/// </summary>
		private const string ADAPTER_NAME	= "Beldavia V3 Adapter";
		/// <summary>
		/// Placeholder shown for an empty application server; ConnectionUtility stores this same
		/// text as an empty string, so it never reaches the serialized settings.
		/// </summary>
		private const string LOCAL_HOST		= "<local host>";
		private IAdapterConnection	_connection;
		private bool				_isInitialized;
		private bool				_isDirty;
		private System.Windows.Forms.Button btnTestConnection;
		private System.Windows.Forms.Label lblConnectionName;
		private System.Windows.Forms.Label lblAppServer;
		private System.Windows.Forms.TextBox txtAppServer;
		private System.Windows.Forms.Label lblPassword;
		private System.Windows.Forms.Label lblUserID;
		private System.Windows.Forms.Label lblDatasource;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.TextBox txtUserID;
		private System.Windows.Forms.TextBox txtConnectionName;
		private System.Windows.Forms.Label lblHeader;
		private System.Windows.Forms.TextBox txtDatasource;
		private System.ComponentModel.Container components = null;
		private string				_applicationName	=	string.Empty;
		/// <summary>
		/// Holds the settings being edited; the text handlers update it as the user types, and Load
		/// replaces it with the copy deserialized from the existing connection string.
		/// </summary>
		private ConnectionUtility	_connectionUtility	=	new ConnectionUtility();
		private ClientResources		_resourceManager	=	new ClientResources();
		/// <summary>
		/// Constructor
		/// </summary>
		public AdapterConnectionUI()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			btnTestConnection.Enabled = false;
			// Assigning this fires txtAppServer_TextChanged, which marks the control dirty and
			// stores an empty application server in the settings.
			txtAppServer.Text = LOCAL_HOST;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// </summary>
		private void InitializeComponent()
		{
			btnTestConnection = new System.Windows.Forms.Button();
			lblConnectionName = new System.Windows.Forms.Label();
			lblAppServer = new System.Windows.Forms.Label();
			txtAppServer = new System.Windows.Forms.TextBox();
			lblPassword = new System.Windows.Forms.Label();
			lblUserID = new System.Windows.Forms.Label();
			lblDatasource = new System.Windows.Forms.Label();
			txtPassword = new System.Windows.Forms.TextBox();
			txtUserID = new System.Windows.Forms.TextBox();
			txtConnectionName = new System.Windows.Forms.TextBox();
			lblHeader = new System.Windows.Forms.Label();
			txtDatasource = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// btnTestConnection
			// 
			btnTestConnection.Enabled = false;
			btnTestConnection.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			btnTestConnection.Location = new System.Drawing.Point(232, 280);
			btnTestConnection.Name = "btnTestConnection";
			btnTestConnection.Size = new System.Drawing.Size(120, 24);
			btnTestConnection.TabIndex = 8;
			btnTestConnection.Text = "&Test Connection";
			btnTestConnection.Click += new EventHandler(btnTestConnection_Click);
			// 
			// lblConnectionName
			// 
			lblConnectionName.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			lblConnectionName.Location = new System.Drawing.Point(16, 56);
			lblConnectionName.Name = "lblConnectionName";
			lblConnectionName.Size = new System.Drawing.Size(152, 16);
			lblConnectionName.TabIndex = 33;
			lblConnectionName.Text = "Connection Name";
			// 
			// lblAppServer
			// 
			lblAppServer.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			lblAppServer.Location = new System.Drawing.Point(16, 200);
			lblAppServer.Name = "lblAppServer";
			lblAppServer.Size = new System.Drawing.Size(280, 16);
			lblAppServer.TabIndex = 32;
			lblAppServer.Text = "Beldavia Application Server:";
			// 
			// txtAppServer
			// 
			txtAppServer.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			txtAppServer.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			txtAppServer.Location = new System.Drawing.Point(16, 216);
			txtAppServer.Name = "txtAppServer";
			txtAppServer.Size = new System.Drawing.Size(336, 21);
			txtAppServer.TabIndex = 7;
			txtAppServer.TextChanged += new EventHandler(txtAppServer_TextChanged);
			// 
			// lblPassword
			// 
			lblPassword.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			lblPassword.Location = new System.Drawing.Point(192, 104);
			lblPassword.Name = "lblPassword";
			lblPassword.Size = new System.Drawing.Size(152, 16);
			lblPassword.TabIndex = 30;
			lblPassword.Text = "Password";
			// 
			// lblUserID
			// 
			lblUserID.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			lblUserID.Location = new System.Drawing.Point(16, 104);
			lblUserID.Name = "lblUserID";
			lblUserID.Size = new System.Drawing.Size(152, 16);
			lblUserID.TabIndex = 29;
			lblUserID.Text = "User ID";
			// 
			// lblDatasource
			// 
			lblDatasource.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			lblDatasource.Location = new System.Drawing.Point(16, 152);
			lblDatasource.Name = "lblDatasource";
			lblDatasource.Size = new System.Drawing.Size(192, 16);
			lblDatasource.TabIndex = 26;
			lblDatasource.Text = "Data Source";
			// 
			// txtPassword
			// 
			txtPassword.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			txtPassword.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			txtPassword.Location = new System.Drawing.Point(192, 120);
			txtPassword.Name = "txtPassword";
			txtPassword.PasswordChar = '*';
			txtPassword.Size = new System.Drawing.Size(160, 21);
			txtPassword.TabIndex = 2;
			txtPassword.TextChanged += new EventHandler(txtPassword_TextChanged);
			// 
			// txtUserID
			// 
			txtUserID.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			txtUserID.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			txtUserID.Location = new System.Drawing.Point(16, 120);
			txtUserID.Name = "txtUserID";
			txtUserID.Size = new System.Drawing.Size(160, 21);
			txtUserID.TabIndex = 1;
			txtUserID.TextChanged += new EventHandler(txtUserID_TextChanged);
			// 
			// txtConnectionName
			// 
			txtConnectionName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			txtConnectionName.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			txtConnectionName.Location = new System.Drawing.Point(16, 72);
			txtConnectionName.Name = "txtConnectionName";
			txtConnectionName.Size = new System.Drawing.Size(336, 21);
			txtConnectionName.TabIndex = 0;
			txtConnectionName.TextChanged += new EventHandler(txtConnectionName_TextChanged);
			// 
			// lblHeader
			// 
			lblHeader.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			lblHeader.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			lblHeader.Location = new System.Drawing.Point(8, 8);
			lblHeader.Name = "lblHeader";
			lblHeader.Size = new System.Drawing.Size(344, 32);
			lblHeader.TabIndex = 19;
			lblHeader.Text = "Please specify the following connection information to connect to a Beldavia Data" +
				" Source";
			// 
			// txtDatasource
			// 
			txtDatasource.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			txtDatasource.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			txtDatasource.Location = new System.Drawing.Point(16, 168);
			txtDatasource.Name = "txtDatasource";
			txtDatasource.Size = new System.Drawing.Size(336, 21);
			txtDatasource.TabIndex = 3;
			txtDatasource.TextChanged += new EventHandler(txtDatasource_TextChanged);
			// 
			// AdapterConnectionUI
			// 
			this.Controls.Add(txtDatasource);
			this.Controls.Add(btnTestConnection);
			this.Controls.Add(lblConnectionName);
			this.Controls.Add(lblAppServer);
			this.Controls.Add(txtAppServer);
			this.Controls.Add(lblPassword);
			this.Controls.Add(lblUserID);
			this.Controls.Add(lblDatasource);
			this.Controls.Add(txtPassword);
			this.Controls.Add(txtUserID);
			this.Controls.Add(txtConnectionName);
			this.Controls.Add(lblHeader);
			this.Name = "AdapterConnectionUI";
			this.Size = new System.Drawing.Size(368, 360);
			this.Load += new EventHandler(AdapterConnectionUI_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
		#region IAdapterConnectionUserInterface Members
		/// <summary>
		/// Implementation of the SetValue method of the IAdapterConnectionUserInterface interface.
		/// Sets the values of the connection
		/// </summary>
		public void SetValues()
		{
			// Set the connection values
			_connectionUtility.UserID					=	txtUserID.Text;
			_connectionUtility.Password					=	txtPassword.Text;
			_connectionUtility.Datasource				=	txtDatasource.Text;
			_connectionUtility.ApplicationServer		=	txtAppServer.Text;

			// The XML written here carries user ID, password, data source and application server;
			// the connection name is kept separately on the connection.
			_connection.ConnectionString				=	XmlUtils.Serialize(_connectionUtility.GetType(), _connectionUtility);
			_connection.Name							=	txtConnectionName.Text;

			this.EnableDisableControls();
		}

		/// <summary>
		/// Implementation of the IAdapterConnectionUserInterface Connection property.
		/// </summary>
		public IAdapterConnection Connection {get{return _connection;} set{_connection=value;}}

		/// <summary>
		/// Implementation of the IAdapterConnectionUserInterface IsInitialized property.
		/// </summary>
		public bool IsInitialized {get{return _isInitialized;}set{_isInitialized=value;}}

		/// <summary>
		/// Implementation of the IAdapterConnectionUserInterface ApplicationName property.
		/// </summary>
		public string ApplicationName {get{return _applicationName;}set{_applicationName=value;}}

		/// <summary>
		/// Implementation of the IAdapterConnectionUserInterface Reset method.
		/// </summary>
		public void Reset()
		{
			txtConnectionName.Text		=	string.Empty;
			txtUserID.Text				=	string.Empty;
			txtPassword.Text			=	string.Empty;
			txtDatasource.Text			=	string.Empty;
			// Any box whose text changes fires its handler, so a reset also marks the control
			// dirty.
			txtAppServer.Text			=	string.Empty;
		}

		#endregion
		#region Event Handling Methods
		private void AdapterConnectionUI_Load(object sender, System.EventArgs e)
		{
			// With no saved string, the boxes keep their defaults, including the local host
			// placeholder set in the constructor.
			if ((_connection.ConnectionString != null) && (_connection.ConnectionString.Length > 0))
			{
				_connectionUtility		=	(ConnectionUtility) XmlUtils.Deserialize(_connectionUtility.GetType(), _connection.ConnectionString);
				this.SetControlValues();
			}
		}
		
		/// <summary>
		/// Implementation of the IAdapterConnectionUserInterface IsDirty property.
		/// </summary>
		public bool IsDirty {get{return _isDirty;} set{_isDirty = value;}}

		private void SetControlValues()
		{
			txtConnectionName.Text			=	_connection.Name;
			txtUserID.Text					=	_connectionUtility.UserID;
			txtPassword.Text				=	_connectionUtility.Password;
			txtDatasource.Text				=	_connectionUtility.Datasource;

			// The getter maps the placeholder to empty, so an empty value here means local host
			// and the placeholder is shown again.
			if (_connectionUtility.ApplicationServer == string.Empty)
			{
				txtAppServer.Text			=	LOCAL_HOST;
			}
			else
			{
				txtAppServer.Text			=	_connectionUtility.ApplicationServer;
			}

			// Filling the boxes above fires their TextChanged handlers, which set the dirty flag;
			// clearing it here means freshly loaded values do not count as edits.
			_isDirty						=	false;
		}

		/// <summary>
		/// Method for enabling/disabling controls.
		/// </summary>
		private void EnableDisableControls()
		{
			// Only user ID and data source are required; for example, user "u1" with data source
			// "D1" enables the button even with a blank password and server.
			if	(txtUserID.Text.Length == 0 || txtDatasource.Text.Length == 0)
			{
				this.btnTestConnection.Enabled					=	false;

				return;
			}
			else
			{
				this.btnTestConnection.Enabled					=	true;
			}
		}

		private void optXML_CheckedChanged(object sender, System.EventArgs e)
		{
			_isDirty	=	true;
			this.EnableDisableControls();
		}

		private void optRemoting_CheckedChanged(object sender, System.EventArgs e)
		{
			_isDirty	=	true;
			this.EnableDisableControls();
		}

		private void optLocal_CheckedChanged(object sender, System.EventArgs e)
		{
			_isDirty	=	true;
			this.EnableDisableControls();
		}

		private void txtAppServer_TextChanged(object sender, System.EventArgs e)
		{
			_isDirty								=	true;
			// The setter turns the placeholder into an empty string, so typing the placeholder
			// back in is stored the same as clearing the box.
			_connectionUtility.ApplicationServer	=	txtAppServer.Text;
			this.EnableDisableControls();
		}

		private void txtConnectionName_TextChanged(object sender, System.EventArgs e)
		{
			// The name is not copied into the settings because SetValues writes it to the
			// connection directly.
			_isDirty				=	true;
			this.EnableDisableControls();
		}

		private void txtUserID_TextChanged(object sender, System.EventArgs e)
		{
			_isDirty				=	true;
			_connectionUtility.UserID	=	txtUserID.Text;
			this.EnableDisableControls();
		}

		private void txtPassword_TextChanged(object sender, System.EventArgs e)
		{
			_isDirty					=	true;
			_connectionUtility.Password	=	txtPassword.Text;
			this.EnableDisableControls();
		}

		private void btnTestConnection_Click(object sender, System.EventArgs e)
		{
			/*
			 * Test API Connection
			 */
			bool			ok		=	false;

			try
			{
				Cursor						=	Cursors.WaitCursor;
				// Tests the current in-memory settings, which can differ from the connection's
				// saved string if SetValues has not run since the last edit.
				ok							=	_connection.Server.CanConnect(ADAPTER_NAME,
																				  XmlUtils.Serialize(_connectionUtility.GetType(), _connectionUtility), 
																				  null, 
																				  null);
				Cursor						=	Cursors.Default;
			}
			catch
			{
				// Any exception leaves ok false, so it is reported through the failed-test dialog.
				Cursor						=	Cursors.Default;
			}

			if (ok)
			{
				MessageBox.Show(this, 
								_resourceManager.GetResourceString("INFO_TEST_SUCCESSFUL"), 
								_resourceManager.GetResourceString("LBL_TEST_CONNECTION"), 
								MessageBoxButtons.OK, 
								MessageBoxIcon.Asterisk);
				
			}
			else
			{
				MessageBox.Show(this, 
								_resourceManager.GetResourceString("ERR_TEST_FAILED"), 
								_resourceManager.GetResourceString("LBL_TEST_CONNECTION"), 
								MessageBoxButtons.OK, 
								MessageBoxIcon.Exclamation);
			}
		}

		private void txtDatasource_TextChanged(object sender, System.EventArgs e)
		{
			_isDirty						=	true;
			_connectionUtility.Datasource	=	txtDatasource.Text;
			this.EnableDisableControls();
		}
		#endregion
	}
}
