using System;
using System.Data;
using Dexterra.Explorer.Adapter;

namespace Beldavia.DexterraAdapter.BeldaviaV3Client
{
    /// <summary>
    /// Represents a command against a data source
    /// </summary>
    public class AdapterCommand : IAdapterCommand
    {
        /// <summary>
        /// Select command type
        /// </summary>
        private const string COMMAND_SELECT = "SELECT";
        /// <summary>
        /// Select for update command type
        /// </summary>
        private const string COMMAND_SELECT_FOR_UPDATE = "SELECT_FOR_UPDATE";
        /// <summary>
        /// Insert command type
        /// </summary>
        private const string COMMAND_INSERT = "INSERT";
        /// <summary>
        /// Update command type
        /// </summary>
        private const string COMMAND_UPDATE = "UPDATE";
        /// <summary>
        /// Delete command type
        /// </summary>
        private const string COMMAND_DELETE = "DELETE";
        /// <summary>
        /// Design Time data declared as a private string variable
        /// </summary>
		private string _designTimeData = string.Empty;

        /// <summary>
        /// Connection used by the command
        /// </summary>
        private IAdapterConnection _connection;
        /// <summary>
        /// Runtime data
        /// </summary>
		private string _runTimeData = string.Empty;
        /// <summary>
        /// Filters applied to the command
        /// </summary>
        private Filters _filters;
        /// <summary>
        /// Raised when a command has been generated
        /// </summary>
        public event CommandGeneratedEventHandler CommandGenerated;
        /// <summary>
        /// Name of the adapter command
        /// </summary>
        private string _name = string.Empty;
        /// <summary>
        /// Data types supported by the source
        /// </summary>
        private SourceDataTypes _sourceDataTypes;
        /// <summary>
        /// Columns to be displayed in the explorer
        /// </summary>
        private Columns _columns;
        /// <summary>
        /// Parameters passed to the adapter from the explorer
        /// </summary>
        private Parameters _parameters;

        /// <summary>
        /// Constructor
        /// </summary>
        public AdapterCommand()
        {
            // Every collection starts empty, so the getters return null only after null is
            // assigned.
            _filters = new Filters();
            _columns = new Columns();
            _parameters = new Parameters();
            _sourceDataTypes = new SourceDataTypes();
        }

        #region Explorer Properties
        /// <summary>
        /// set/ gets Design Time Data
        /// </summary>
        public string DesignTimeData
        {
            get
            {
                return _designTimeData;
            }
            set
            {
                _designTimeData = value;
            }
        }
        /// <summary>
        /// set/ gets Connection
        /// </summary>
        public IAdapterConnection Connection
        {
            get
            {
                return _connection;
            }
            set
            {
                _connection = value;
            }
        }
        /// <summary>
        /// set/ gets Filters
        /// </summary>
        public Filters Filters
        {
            get
            {
                return _filters;
            }
            set
            {
                _filters = value;
            }
        }

        /// <summary>
        /// set/ gets Name of the adapter command
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }
        /// <summary>
        /// gets SourceDataTypes
        /// </summary>
        public SourceDataTypes SourceDataTypes
        {
            get
            {
                // Filled on first read when empty, with six type names in Type.ToString form such
                // as "System.String" and "System.Int64".
                if (_sourceDataTypes == null)
                {
                    _sourceDataTypes = new SourceDataTypes();
                }
                if (_sourceDataTypes.Count == 0)
                {
                    _sourceDataTypes.Add(new SourceDataType(typeof(string).ToString()));
                    _sourceDataTypes.Add(new SourceDataType(typeof(double).ToString()));
                    _sourceDataTypes.Add(new SourceDataType(typeof(bool).ToString()));
                    _sourceDataTypes.Add(new SourceDataType(typeof(DateTime).ToString()));
                    _sourceDataTypes.Add(new SourceDataType(typeof(long).ToString()));
                    _sourceDataTypes.Add(new SourceDataType(typeof(object).ToString()));
                }

                return _sourceDataTypes;
            }
        }
        /// <summary>
        /// set/ gets Columns
        /// </summary>
        public Columns Columns
        {
            get
            {
                return _columns;
            }
            set
            {
                _columns = value;
            }
        }
        /// <summary>
        /// set/ gets Runtime data
        /// </summary>
        public string RunTimeData
        {
            get
            {
                return _runTimeData;
            }
            set
            {
                // Stored before parsing, so the text is kept even if parsing throws.
                _runTimeData = value;
                if (_runTimeData != null)
                {
                    CommandUtility commandUtility = (CommandUtility)XmlUtils.Deserialize(typeof(CommandUtility), _runTimeData);
                    // An empty command type leaves Columns and Parameters as they were.
                    if (commandUtility.CommandType != string.Empty)
                    {
                        // Only one collection is replaced. SELECT loads Columns and any other type
                        // loads Parameters, while the other collection keeps its previous
                        // contents.
                        if (commandUtility.CommandType == COMMAND_SELECT)
                        {
                            _columns = (Columns)XmlUtils.Deserialize(typeof(Columns), commandUtility.ColumnsXML);
                        }
                        else
                        {
                            _parameters = (Parameters)XmlUtils.Deserialize(_parameters.GetType(), commandUtility.ParametersXML);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// set/ gets Parameters
        /// </summary>
        public Parameters Parameters
        {
            get
            {
                return _parameters;
            }
            set
            {
                _parameters = value;
            }
        }
        #endregion

        /// <summary>
        /// Raises the CommandGenerated event
        /// </summary>
        /// <param name="e"></param>
        public void OnCommandGenerated(CommandGeneratedEventArgs e)
        {
            // Raised only when something has subscribed; with no handler, generated commands go
            // nowhere.
            if (CommandGenerated != null)
            {
                CommandGenerated(this, e);
            }
        }
    }
}
