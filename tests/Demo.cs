using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;
using Xunit;
using Dexterra.Explorer.Adapter;
using Dexterra.Server.Adapter;
using Dexterra.Server.MetaData;
using Beldavia.DexterraAdapter;
using ClientConnectionUtility = Beldavia.DexterraAdapter.BeldaviaV3Client.ConnectionUtility;
using ServerCommandUtility = Beldavia.DexterraAdapter.BeldaviaV3Server.CommandUtility;
using Command = Dexterra.Server.MetaData.Command;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh demo database, the server-side adapter as the Dexterra server calls it, and the log's errors and warnings.
/// </summary>
public class Demo : TraceListener
{
    public const string ADAPTER_NAME = "Beldavia V3 Adapter";
    /// <summary>
    /// A new file name per instance gives each test its own database, so inserts in one test never
    /// show up in another.
    /// </summary>
    public readonly string DbPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
    public readonly Beldavia.DexterraAdapter.BeldaviaV3Server.Adapter Adapter = new Beldavia.DexterraAdapter.BeldaviaV3Server.Adapter();
    public readonly List<string> Errors = new List<string>();

    public Demo()
    {
        // The schema and rows come from demo.sql in the working directory. Expected values in the
        // tests, such as the key 8, depend on that script.
        using (SqliteConnection connection = new SqliteConnection("Data Source=" + DbPath))
        {
            connection.Open();
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = File.ReadAllText("demo.sql");
            command.ExecuteNonQuery();
        }
        // Trace listeners are process-wide, which is why the assembly turns off test
        // parallelization. Clearing them first means only this instance collects messages.
        Trace.Listeners.Clear();
        Trace.Listeners.Add(this);
        // Connections that name ADAPTER_NAME reach this Adapter instance through the server.
        new Server().RegisterAdapter(ADAPTER_NAME, Adapter);
    }

    /// <summary>
    /// Messages without a category are dropped.
    /// </summary>
    public override void Write(string message)
    {
    }

    public override void WriteLine(string message)
    {
    }

    /// <summary>
    /// Only the exact categories "Error" and "Warning" are kept. Any other category, or a different
    /// casing, is ignored.
    /// </summary>
    public override void WriteLine(string message, string category)
    {
        if (category == "Error" || category == "Warning")
        {
            Errors.Add(message);
        }
    }

    /// <summary>
    /// A null datasource falls back to this instance's DbPath.
    /// </summary>
    public string ConnectionText(string password = "demo", string server = "<local host>", string datasource = null)
    {
        return XmlUtils.Serialize(typeof(ClientConnectionUtility), new ClientConnectionUtility
        {
            UserID = "demo", Password = password, Datasource = datasource ?? DbPath, ApplicationServer = server
        });
    }

    public ConnectionDefinition Connection
    {
        get { return new ConnectionDefinition { ConnectionText = ConnectionText() }; }
    }

    /// <summary>
    /// Pairs alternate name and value: Context("a", "1", "b", "2") sets a=1 and b=2. A repeated
    /// name keeps its last value. An odd count throws on the last name.
    /// </summary>
    public static Context Context(params string[] pairs)
    {
        Context context = new Context();
        for (int i = 0; i < pairs.Length; i += 2)
        {
            context.Variables[pairs[i]] = pairs[i + 1];
        }
        return context;
    }

    /// <summary>A command's source as the command screen writes it.</summary>
    public Command Command(string commandType, string metadataType, string id, string clauses = "", string referenceTable = "", string referenceCode = "", params string[] parameterColumns)
    {
        Parameters parameters = new Parameters();
        // One string parameter per column, named "@" plus the column and ordered as given. Columns
        // ENTY_KEY and EQUIP_ID give @ENTY_KEY at 0 and @EQUIP_ID at 1.
        parameters.AddRange(parameterColumns.Select((c, i) => new Parameter("@" + c, c, i, "System.String", false, true, false, false, "-1", c, string.Empty, i.ToString(), DataRowVersion.Default)));
        Command command = new Command();
        command.Definition.Connection = Connection;
        command.Definition.SourceText = XmlUtils.Serialize(typeof(ServerCommandUtility), new ServerCommandUtility
        {
            Name = id, CommandType = commandType, MetadataType = metadataType, MetadataObjectID = id, Clauses = clauses,
            ReferenceTableID = referenceTable, ReferenceCodeID = referenceCode, ParametersXML = XmlUtils.Serialize(typeof(Parameters), parameters)
        });
        return command;
    }

    public static IList View(DataTable table)
    {
        // One ColumnDefinition per column, in the table's column order.
        return new ArrayList(table.Columns.Cast<DataColumn>().Select(c => new ColumnDefinition { Name = c.ColumnName }).ToList());
    }

    public DataTable Select(Command command, Context context, params string[] columns)
    {
        DataTable results = new DataTable();
        foreach (string column in columns)
        {
            // Object columns accept whatever type the adapter writes.
            results.Columns.Add(column, typeof(object));
        }
        IList view = View(results);
        object connection = null;
        ((IAdapter)Adapter).SelectRecords(ref command, ref view, ref connection, ref results, ref context);
        return results;
    }

    public static DataTable Records(string columns, params object[][] rows)
    {
        DataTable records = new DataTable();
        foreach (string column in columns.Split(','))
        {
            // The column type follows the name. "ENTY_KEY,EQUIP_ID,WEIGHT" gives long, string and
            // double. Row values must fit these types and the column count.
            records.Columns.Add(column, column.EndsWith("KEY") ? typeof(long) : column == "WEIGHT" ? typeof(double) : typeof(string));
        }
        foreach (object[] row in rows)
        {
            records.Rows.Add(row);
        }
        // Rows become Unchanged, so they read as existing records rather than pending additions.
        records.AcceptChanges();
        return records;
    }

    /// <summary>Each row's values, ';'-separated.</summary>
    public static string[] Rows(DataTable table)
    {
        // The invariant culture keeps 2.5 as "2.5" on any machine. DBNull becomes an empty string.
        return table.Rows.Cast<DataRow>().Select(r => string.Join(";", r.ItemArray.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)))).ToArray();
    }

    public object Scalar(string sql)
    {
        // A separate connection reads what the adapter has committed to the file.
        using (SqliteConnection connection = new SqliteConnection("Data Source=" + DbPath))
        {
            connection.Open();
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = sql;
            return command.ExecuteScalar();
        }
    }
}
