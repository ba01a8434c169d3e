// Example host: does the Dexterra Explorer's part (the connection and command screens) and the Dexterra
// server's part (running a saved command) for the adapter, through the Dexterra stand-in's types.
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Dexterra.Explorer.Adapter;
using Dexterra.Server.Adapter;
using Dexterra.Server.MetaData;
using Beldavia.DexterraAdapter;
using Beldavia.DexterraAdapter.BeldaviaV3Client;
using Command = Dexterra.Server.MetaData.Command;

static class Program
{
    private const string ADAPTER_NAME = "Beldavia V3 Adapter";

    [STAThread]
    static int Main(string[] args)
    {
        // Hooked before either mode runs, so adapter log lines from the screens and from a run
        // both reach standard error.
        Trace.Listeners.Add(new ErrorListener());
        // "--rollback" is found anywhere in the arguments, but NAME=value pairs count only after
        // the third argument. Example: run c.txt q.xml --rollback ID=7 gives rollback true and the
        // variable ID=7.
        if (args.Length >= 3 && args[0] == "run")
        {
            return Run(args[1], args[2], args.Contains("--rollback"), args.Skip(3).Where(a => a.Contains("=")).ToArray());
        }
        // Any argument count other than two, outside run mode, prints usage and exits with 2.
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: Example.exe <connection file> <command file>\n" +
                "       Example.exe run <connection file> <command file> [--rollback] [NAME=value ...]");
            return 2;
        }
        Explore(args[0], args[1]);
        return 0;
    }

    /// <summary>The Explorer: the connection screen, then the command screen.</summary>
    static void Explore(string connectionFile, string commandFile)
    {
        Server server = new Server();
        server.RegisterAdapter(ADAPTER_NAME, new Beldavia.DexterraAdapter.BeldaviaV3Server.Adapter());

        // The connection is named after its file, so "prod.conn" is saved as "prod".
        AdapterConnection connection = new AdapterConnection { Name = Path.GetFileNameWithoutExtension(connectionFile) };
        // Without a file the connection string stays unset, and the file is written only when the
        // dialog ends with OK.
        if (File.Exists(connectionFile))
        {
            connection.ConnectionString = File.ReadAllText(connectionFile);
        }
        AdapterConnectionUI connectionUI = new AdapterConnectionUI { Connection = connection };
        ShowWithOk(connectionUI, "Beldavia V3 Connection", () =>
        {
            connectionUI.SetValues();
            File.WriteAllText(connectionFile, connection.ConnectionString);
        });
        // Saved whether or not OK was pressed, and before the command screen opens, because that
        // screen's definition lookups pass connection.Name.
        connection.Server.SaveConnection(connection.Name, ADAPTER_NAME, connection.ConnectionString);

        AdapterCommand command = new AdapterCommand { Name = Path.GetFileNameWithoutExtension(commandFile), Connection = connection };
        // Null skips the parse in the RunTimeData setter and starts a new command.
        command.RunTimeData = File.Exists(commandFile) ? File.ReadAllText(commandFile) : null;
        AdapterCommandUI commandUI = new AdapterCommandUI { Command = command };
        commandUI.Command.CommandGenerated += (sender, e) =>
        {
            foreach (DictionaryEntry entry in e.Commands)
            {
                IAdapterCommand generated = (IAdapterCommand)entry.Value;
                // Each generated command is written beside the command file under its own name
                // with the same extension. "C:\q\a.xml" and a generated "WELL Select" give
                // "C:\q\WELL Select.xml".
                string file = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(commandFile)), generated.Name + Path.GetExtension(commandFile));
                File.WriteAllText(file, generated.RunTimeData);
                Console.WriteLine("Generated " + file);
            }
        };
        ShowWithOk(commandUI, "Beldavia V3 Command", () =>
        {
            commandUI.SetValues();
            File.WriteAllText(commandFile, commandUI.Command.RunTimeData);
        });
    }

    static void ShowWithOk(Control control, string title, Action ok)
    {
        // The form is 40 pixels taller than the control to hold the OK button row under it.
        using (Form form = new Form { Text = title, ClientSize = new Size(control.Width, control.Height + 40) })
        {
            Button button = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(control.Width - 88, control.Height + 8) };
            form.Controls.Add(control);
            form.Controls.Add(button);
            if (form.ShowDialog() == DialogResult.OK)
            {
                ok();
            }
        }
    }

    /// <summary>The server: runs a saved command, with the records of a change read from standard input.</summary>
    static int Run(string connectionFile, string commandFile, bool rollback, string[] variables)
    {
        Beldavia.DexterraAdapter.BeldaviaV3Server.Adapter adapter = new Beldavia.DexterraAdapter.BeldaviaV3Server.Adapter();
        string runTimeData = File.ReadAllText(commandFile);
        // Built only so the RunTimeData setter fills Columns or Parameters from the saved XML.
        AdapterCommand command = new AdapterCommand { RunTimeData = runTimeData };
        string commandType = ((CommandUtility)XmlUtils.Deserialize(typeof(CommandUtility), runTimeData)).CommandType;

        ConnectionDefinition connDef = new ConnectionDefinition { ConnectionText = File.ReadAllText(connectionFile) };
        Command serverCommand = new Command();
        serverCommand.Definition.SourceText = runTimeData;
        serverCommand.Definition.Connection = connDef;
        Context context = new Context();
        foreach (string pair in variables)
        {
            // Splits at the first '=', so "F=a=b" sets F to "a=b".
            context.Variables[pair.Substring(0, pair.IndexOf('='))] = pair.Substring(pair.IndexOf('=') + 1);
        }
        object connection = ((IConnection)adapter).OpenConnection(ref connDef, ref context);

        if (commandType == "SELECT")
        {
            IList viewColumns = new ArrayList(command.Columns.Select(c => new ColumnDefinition { Name = c.Name }).ToList());
            DataTable results = new DataTable();
            foreach (Column column in command.Columns)
            {
                // DataType holds a type name such as "System.String", which Type.GetType resolves.
                results.Columns.Add(column.Name, Type.GetType(column.DataType));
            }
            ((IAdapter)adapter).SelectRecords(ref serverCommand, ref viewColumns, ref connection, ref results, ref context);
            Print(results);
        }
        else
        {
            IList viewColumns = new ArrayList(command.Parameters.Select(p => new ColumnDefinition { Name = p.ColumnName }).ToList());
            DataTable records = ReadRecords(command.Parameters);
            // With no filter, Select returns every row read.
            DataRow[] rows = records.Select();
            // Same schema with no rows; only a select for update fills it.
            DataTable results = records.Clone();
            object transaction = ((ITransaction)adapter).StartTransaction(ref connDef, ref connection, ref context);
            // A type other than these four starts and ends a transaction without touching the
            // records.
            if (commandType == "SELECT_FOR_UPDATE")
            {
                ((IAdapter)adapter).SelectRecordsForUpdate(ref serverCommand, ref viewColumns, ref connection, ref transaction, ref rows, ref results, ref context);
            }
            else if (commandType == "INSERT")
            {
                ((IAdapter)adapter).InsertRecords(ref serverCommand, ref viewColumns, ref connection, ref transaction, ref rows, ref context);
            }
            else if (commandType == "UPDATE")
            {
                ((IAdapter)adapter).UpdateRecords(ref serverCommand, ref viewColumns, ref connection, ref transaction, ref rows, ref context);
            }
            else if (commandType == "DELETE")
            {
                ((IAdapter)adapter).DeleteRecords(ref serverCommand, ref viewColumns, ref connection, ref transaction, ref rows, ref context);
            }
            // The transaction ends after the single call either way, so --rollback shows the
            // adapter's result without keeping the change.
            if (rollback)
            {
                ((ITransaction)adapter).RollbackTransaction(ref connDef, ref transaction, ref context);
            }
            else
            {
                ((ITransaction)adapter).CommitTransaction(ref connDef, ref transaction, ref context);
            }
            // For insert, update and delete the input records are printed back, with any row
            // errors the adapter set.
            Print(commandType == "SELECT_FOR_UPDATE" ? results : records);
        }
        ((IConnection)adapter).CloseConnection(ref connDef, ref connection, ref context);
        return 0;
    }

    /// <summary>Reads tab-separated records, under a header line naming some of the command's parameter columns, into a table
    /// of all of them; an empty cell is null.</summary>
    static DataTable ReadRecords(Parameters parameters)
    {
        DataTable records = new DataTable();
        foreach (Parameter parameter in parameters)
        {
            records.Columns.Add(parameter.ColumnName, Type.GetType(parameter.DataType));
        }
        // The first line is the header. With no input at all, no columns are named and no records
        // are read.
        string line = Console.In.ReadLine();
        string[] header = line == null ? new string[0] : line.Split('\t');
        foreach (string name in header.Where(n => !records.Columns.Contains(n)))
        {
            throw new ArgumentException("The command has no parameter for the column " + name);
        }
        // A blank line or the end of input ends the records.
        while ((line = Console.In.ReadLine()) != null && line.Length > 0)
        {
            DataRow record = records.NewRow();
            string[] values = line.Split('\t');
            // Cells beyond the header are dropped, and missing trailing cells leave their column
            // null.
            for (int i = 0; i < header.Length && i < values.Length; i++)
            {
                record[header[i]] = values[i].Length == 0 ? (object)DBNull.Value : values[i];
            }
            records.Rows.Add(record);
        }
        // Rows reach the adapter in the Unchanged state, not Added.
        records.AcceptChanges();
        return records;
    }

    static void Print(DataTable table)
    {
        Console.WriteLine(string.Join("\t", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
        foreach (DataRow row in table.Rows)
        {
            // Invariant culture keeps numbers and dates the same on every machine, and null cells
            // print empty.
            string values = string.Join("\t", row.ItemArray.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)));
            Console.WriteLine(row.HasErrors ? values + "\tERROR: " + row.RowError.Trim() : values);
        }
    }

    /// <summary>Writes the adapter's Warning and Error log lines to standard error.</summary>
    class ErrorListener : TraceListener
    {
        /// <summary>
        /// Output without a category is dropped; only the category overload below can print.
        /// </summary>
        public override void Write(string message)
        {
        }

        public override void WriteLine(string message)
        {
        }

        public override void WriteLine(string message, string category)
        {
            if (category == "Error" || category == "Warning")
            {
                Console.Error.WriteLine(category + ": " + message);
            }
        }
    }
}
