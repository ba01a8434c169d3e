// Stand-in for the Dexterra host: the Explorer's adapter API (Dexterra.Explorer.Adapter).
// Server keeps the registered adapters and saved connections for the process, where the real
// Dexterra server keeps them in its repository.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Dexterra.Server.Adapter;
using Dexterra.Server.MetaData;

namespace Dexterra.Explorer.Adapter
{
    public interface IAdapterConnection
    {
        string ConnectionString { get; set; }
        Server Server { get; set; }
        string Name { get; set; }
        Adapter Adapter { get; set; }
    }

    public interface IAdapterCommand
    {
        string Name { get; set; }
        IAdapterConnection Connection { get; set; }
        Columns Columns { get; set; }
        Parameters Parameters { get; set; }
        Filters Filters { get; set; }
        string DesignTimeData { get; set; }
        string RunTimeData { get; set; }
        event CommandGeneratedEventHandler CommandGenerated;
    }

    public interface IAdapterConnectionUserInterface
    {
        IAdapterConnection Connection { get; set; }
        bool IsInitialized { get; set; }
        bool IsDirty { get; set; }
        string ApplicationName { get; set; }
        void SetValues();
        void Reset();
    }

    public interface IAdapterCommandUserInterface
    {
        IAdapterCommand Command { get; set; }
        bool IsInitialized { get; set; }
        bool IsDirty { get; set; }
        string ApplicationName { get; set; }
        void SetValues();
        void Reset();
    }

    public enum CommandType { Select, SelectForUpdate, Insert, Update, Delete }

    public delegate void CommandGeneratedEventHandler(object sender, CommandGeneratedEventArgs e);

    public class CommandGeneratedEventArgs : EventArgs
    {
        public CommandGeneratedEventArgs(bool generated, bool overwrite, string name, Hashtable commands)
        {
            Name = name;
            Commands = commands;
        }

        public string Name { get; private set; }
        public Hashtable Commands { get; private set; }
    }

    public class Adapter
    {
    }

    public class Filters
    {
    }

    public class SourceDataType
    {
        public SourceDataType(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }

    public class SourceDataTypes : List<SourceDataType>
    {
    }

    public class KeyValue
    {
        public KeyValue()
        {
        }

        public KeyValue(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class KeyValueCollection : List<KeyValue>
    {
        public string this[string key]
        {
            get
            {
                KeyValue found = Find(k => k.Key == key);
                return found == null ? null : found.Value;
            }
        }
    }

    public class Column
    {
        public Column()
        {
        }

        public Column(string name, string caption, int ordinal, string dataType, string sourceDataType, bool isRequired, bool isUnique,
            bool isReadOnly, bool isKey, bool isHidden, string maxLength, string position, string extendedProperty)
        {
            Name = name;
            DataType = dataType;
            SourceDataType = sourceDataType;
            MaxLength = maxLength;
        }

        public string Name { get; set; }
        public string DataType { get; set; }
        public string SourceDataType { get; set; }
        public string MaxLength { get; set; }
        public KeyValueCollection ExtendedProperties { get; set; } = new KeyValueCollection();
    }

    public class Columns : List<Column>
    {
    }

    public class Parameter
    {
        public Parameter()
        {
        }

        public Parameter(string name, string caption, int ordinal, string dataType, bool isRequired, bool isNullable, bool isOutput,
            bool isReturn, string maxLength, string columnName, string format, string position, DataRowVersion sourceVersion)
        {
            Name = name;
            DataType = dataType;
            MaxLength = maxLength;
            ColumnName = columnName;
        }

        public string Name { get; set; }
        public string ColumnName { get; set; }
        public string DataType { get; set; }
        public string MaxLength { get; set; }
        public KeyValueCollection ExtendedProperties { get; set; } = new KeyValueCollection();
    }

    public class Parameters : List<Parameter>
    {
    }

    /// <summary>
    /// The Explorer's link to the Dexterra server: hands each call to the server-side adapter registered under its name.
    /// </summary>
    public class Server
    {
        private static Hashtable _adapters = new Hashtable();
        private static Hashtable _connections = new Hashtable();

        public void RegisterAdapter(string adapterName, IAdapter adapter)
        {
            _adapters[adapterName] = adapter;
        }

        public void SaveConnection(string connectionName, string adapterName, string connectionText)
        {
            _connections[connectionName] = new string[] { adapterName, connectionText };
        }

        public bool CanConnect(string adapterName, string connectionString, string[] variables, string[] values)
        {
            ConnectionDefinition connection = new ConnectionDefinition { ConnectionText = connectionString };
            Context context = MakeContext(variables, values);
            return GetAdapter(adapterName).CanConnect(ref connection, ref context);
        }

        public ArrayList GetAvailableObjects(string adapterName, string connectionString, string type, string[] variables, string[] values)
        {
            ConnectionDefinition connection = new ConnectionDefinition { ConnectionText = connectionString };
            Context context = MakeContext(variables, values);
            return ((IDiscovery)GetAdapter(adapterName)).GetAvailableObjects(ref connection, ref type, ref context);
        }

        public DataSet GetObjectDefinition(string connectionName, string name, string type, string[] variables, string[] values)
        {
            string[] saved = (string[])_connections[connectionName];
            if (saved == null)
            {
                throw new ArgumentException("Unknown connection: " + connectionName);
            }
            ConnectionDefinition connection = new ConnectionDefinition { ConnectionText = saved[1] };
            Context context = MakeContext(variables, values);
            return ((IDiscovery)GetAdapter(saved[0])).GetObjectDefinition(ref connection, ref name, ref type, ref context);
        }

        private static IAdapter GetAdapter(string adapterName)
        {
            IAdapter adapter = (IAdapter)_adapters[adapterName];
            if (adapter == null)
            {
                throw new ArgumentException("Unknown adapter: " + adapterName);
            }
            return adapter;
        }

        private static Context MakeContext(string[] variables, string[] values)
        {
            Context context = new Context();
            for (int i = 0; variables != null && i < variables.Length; i++)
            {
                context.Variables[variables[i]] = values[i];
            }
            return context;
        }
    }
}
