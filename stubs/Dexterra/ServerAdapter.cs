// Stand-in for the Dexterra host: the server-side adapter interfaces and logger (Dexterra.Server.Adapter).
using System.Collections;
using System.Data;
using System.Diagnostics;
using Dexterra.Server.MetaData;

namespace Dexterra.Server.Adapter
{
    public interface IAdapter
    {
        bool SupportsTransactions(ref ConnectionDefinition connDefinition, ref Context context);
        bool SupportsConnections(ref ConnectionDefinition connDefinition, ref Context context);
        bool SupportsDiscovery(ref ConnectionDefinition connDefinition, ref string type, ref Context context);
        bool CanConnect(ref ConnectionDefinition conn, ref Context context);
        void SelectRecords(ref Command queryCommand, ref IList viewColumns, ref object connection, ref DataTable results, ref Context context);
        void SelectRecordsForUpdate(ref Command qfeCommand, ref IList viewColumns, ref object connection, ref object transaction, ref DataRow[] records, ref DataTable results, ref Context context);
        void InsertRecords(ref Command addCommand, ref IList viewColumns, ref object connection, ref object transaction, ref DataRow[] records, ref Context context);
        void UpdateRecords(ref Command editCommand, ref IList viewColumns, ref object connection, ref object transaction, ref DataRow[] records, ref Context context);
        void DeleteRecords(ref Command removeCommand, ref IList viewColumns, ref object connection, ref object transaction, ref DataRow[] records, ref Context context);
    }

    public interface IConnection
    {
        object OpenConnection(ref ConnectionDefinition connDefinition, ref Context context);
        void CloseConnection(ref ConnectionDefinition connDef, ref object connection, ref Context context);
    }

    public interface IDiscovery
    {
        ArrayList GetAvailableObjects(ref ConnectionDefinition connDefinition, ref string type, ref Context context);
        DataSet GetObjectDefinition(ref ConnectionDefinition connDefinition, ref string name, ref string type, ref Context context);
        DataSet GetObjectDefinitions(ref ConnectionDefinition connDefinition, ref ArrayList names, ref ArrayList types, ref Context context);
    }

    public interface ITransaction
    {
        object StartTransaction(ref ConnectionDefinition connDef, ref object connection, ref Context context);
        void CommitTransaction(ref ConnectionDefinition connDef, ref object transaction, ref Context context);
        void RollbackTransaction(ref ConnectionDefinition connDef, ref object transaction, ref Context context);
    }

    /// <summary>
    /// The host's log: each line goes to System.Diagnostics.Trace with its level as the category.
    /// </summary>
    public class Logger
    {
        public static Logger instance = new Logger();

        public void WriteLine(TraceLevel level, string source, string message)
        {
            Trace.WriteLine(source + ": " + message, level.ToString());
        }
    }
}
