using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Dexterra.Explorer.Adapter;
using Dexterra.Server.Adapter;
using Dexterra.Server.MetaData;
using Beldavia.DexterraAdapter;
using Beldavia.DexterraAdapter.BeldaviaV3Client;
using ServerConnectionUtility = Beldavia.DexterraAdapter.BeldaviaV3Server.ConnectionUtility;
using Command = Dexterra.Server.MetaData.Command;

/// <summary>The Explorer's connection and command screens, joined to the server-side adapter through the Dexterra Server.</summary>
public class ScreenTests
{
    /// <summary>
    /// xUnit builds a new ScreenTests for each test, so every test gets a fresh Demo and database.
    /// </summary>
    private readonly Demo demo = new Demo();

    private static T Find<T>(Control root, string name) where T : Control
    {
        // Searches all descendants. It throws if no control has the name.
        return (T)root.Controls.Find(name, true)[0];
    }

    private static Form Show(Control control)
    {
        Form form = new Form { ClientSize = control.Size };
        form.Controls.Add(control);
        form.Show();
        // Showing the form and pumping messages lets the control's load handlers fill its fields.
        Application.DoEvents();
        return form;
    }

    private AdapterConnection SavedConnection()
    {
        AdapterConnection connection = new AdapterConnection { Name = "demo", ConnectionString = demo.ConnectionText() };
        // The connection is saved under the adapter name so the server can resolve it. The
        // "unsaved" connection in the last test skips this step.
        connection.Server.SaveConnection(connection.Name, Demo.ADAPTER_NAME, connection.ConnectionString);
        return connection;
    }

    /// <summary>Makes a command as the screen's definition page does, and reads it back from its RunTimeData.</summary>
    private static AdapterCommand Generate(AdapterCommandUI ui, string name, string commandType, params string[] columns)
    {
        CommandUtility commandUtility = new CommandUtility();
        IAdapterCommand generated = ui.GenerateBeldaviaCommand(ref commandUtility, name, commandType, "TYPE_ENTITY_FAMILIES", "Equipment", new ArrayList(columns));
        // Only RunTimeData is carried over, so columns and parameters are read back from the
        // serialized command.
        return new AdapterCommand { RunTimeData = generated.RunTimeData };
    }

    private static string Clauses(IAdapterCommand command)
    {
        return ((CommandUtility)XmlUtils.Deserialize(typeof(CommandUtility), command.RunTimeData)).Clauses;
    }

    private Command ServerCommand(AdapterCommand command)
    {
        Command serverCommand = new Command();
        serverCommand.Definition.SourceText = command.RunTimeData;
        serverCommand.Definition.Connection = demo.Connection;
        return serverCommand;
    }

    [Fact]
    public void ConnectionScreen_SetValuesWritesTheConnectionThatTheServerLogsInWith()
    {
        AdapterConnection connection = new AdapterConnection();
        AdapterConnectionUI ui = new AdapterConnectionUI { Connection = connection };
        Find<TextBox>(ui, "txtConnectionName").Text = "demo";
        Find<TextBox>(ui, "txtUserID").Text = "demo";
        Find<TextBox>(ui, "txtPassword").Text = "demo";
        Find<TextBox>(ui, "txtDatasource").Text = demo.DbPath;
        ui.SetValues();

        Assert.Equal("demo", connection.Name);
        // With no application server typed, the stored value is empty. Reopening the screen still
        // shows "<local host>".
        Assert.Equal(string.Empty, ((ServerConnectionUtility)XmlUtils.Deserialize(typeof(ServerConnectionUtility), connection.ConnectionString)).ApplicationServer);
        Assert.True(connection.Server.CanConnect(Demo.ADAPTER_NAME, connection.ConnectionString, null, null));

        AdapterConnectionUI saved = new AdapterConnectionUI { Connection = connection };
        using (Show(saved))
        {
            Assert.Equal(demo.DbPath, Find<TextBox>(saved, "txtDatasource").Text);
            Assert.Equal("<local host>", Find<TextBox>(saved, "txtAppServer").Text);
        }
    }

    [Fact]
    public void CommandScreen_GeneratedCommandsRunOnTheServer()
    {
        AdapterCommandUI ui = new AdapterCommandUI { Command = new AdapterCommand { Name = "Equipment", Connection = SavedConnection(), RunTimeData = null } };
        AdapterCommand insert = Generate(ui, "Equipment Insert", "INSERT", "ENTY_KEY", "EQUIP_ID");
        // Parameters follow the order of the columns passed to Generate.
        Assert.Equal("@ENTY_KEY", insert.Parameters[0].Name);
        DataTable records = new DataTable();
        foreach (Parameter parameter in insert.Parameters)
        {
            records.Columns.Add(parameter.ColumnName, Type.GetType(parameter.DataType));
        }
        // The key is left as DBNull. The assert below expects the adapter to write the new key, 8,
        // back into this row.
        records.Rows.Add(DBNull.Value, "P-400");
        Command command = ServerCommand(insert);
        IList view = Demo.View(records);
        DataRow[] rows = records.Select();
        // Connection and transaction start as null.
        object connection = null, transaction = null;
        Context context = new Context();
        ((IAdapter)demo.Adapter).InsertRecords(ref command, ref view, ref connection, ref transaction, ref rows, ref context);
        Assert.Equal(8L, records.Rows[0]["ENTY_KEY"]);

        AdapterCommand select = Generate(ui, "Equipment Select", "SELECT", "ENTY_KEY", "EQUIP_ID", "STATUS");
        DataTable results = new DataTable();
        foreach (Column column in select.Columns)
        {
            results.Columns.Add(column.Name, Type.GetType(column.DataType));
        }
        command = ServerCommand(select);
        view = Demo.View(results);
        ((IAdapter)demo.Adapter).SelectRecords(ref command, ref view, ref connection, ref results, ref context);
        // The select must return the row the insert just added, with the same key.
        Assert.Contains(results.Rows.Cast<DataRow>(), r => (string)r["EQUIP_ID"] == "P-400" && (long)r["ENTY_KEY"] == 8L);
    }

    [Fact]
    public void CommandScreen_DefinitionPageKeepsEveryColumnThroughSaveAndReopen()
    {
        AdapterConnection connection = SavedConnection();
        AdapterCommandUI ui = new AdapterCommandUI { Command = new AdapterCommand { Name = "Equipment", Connection = connection, RunTimeData = null } };
        using (Show(ui))
        {
            Find<ComboBox>(ui, "cboDefCommandTypes").SelectedItem = "Select";
            Find<ComboBox>(ui, "cboDefMetadataTypes").SelectedItem = "Entity Families";
            Find<ComboBox>(ui, "cboDefMetadataObjects").SelectedItem = "Equipment";
            Find<TextBox>(ui, "txtClauses").Text = "WHERE [Equipment].[STATUS] = 'Spare'";
            // Pumping messages lets each combo selection fill the dependent lists before SetValues
            // reads them.
            Application.DoEvents();
            ui.SetValues();
        }
        Assert.Equal("WHERE [Equipment].[STATUS] = 'Spare'", Clauses(ui.Command));
        Columns columns = new AdapterCommand { RunTimeData = ui.Command.RunTimeData }.Columns;
        Assert.Equal("ENTY_KEY", columns[0].Name);
        // Equipment has 8 columns. The same count appears for the generated Select command below.
        Assert.Equal(8, columns.Count);

        AdapterCommandUI reopened = new AdapterCommandUI { Command = new AdapterCommand { Name = "Equipment", Connection = connection, RunTimeData = ui.Command.RunTimeData } };
        using (Show(reopened))
        {
            // Saving again without edits must keep all 8 columns.
            reopened.SetValues();
        }
        Assert.Equal(8, new AdapterCommand { RunTimeData = reopened.Command.RunTimeData }.Columns.Count);
    }

    /// <summary>Each command of a generation, as the event hands it on: its kind, name, design time data, what its RunTimeData
    /// reads back as, and then its own columns and parameters.</summary>
    private static IEnumerable<string> Describe(CommandGeneratedEventArgs e)
    {
        foreach (DictionaryEntry entry in e.Commands)
        {
            IAdapterCommand command = (IAdapterCommand)entry.Value;
            AdapterCommand saved = new AdapterCommand { RunTimeData = command.RunTimeData };
            // Produces "family;kind;name;design time data;saved columns;saved parameters|names".
            // An example is "Equipment;Insert;Equipment Insert;INSERT;0;8|@ENTY_KEY,...".
            yield return e.Name + ";" + entry.Key + ";" + command.Name + ";" + command.DesignTimeData + ";" + saved.Columns.Count + ";" + saved.Parameters.Count
                + "|" + string.Join(",", command.Columns.Select(c => c.Name).Concat(command.Parameters.Select(p => p.Name)));
        }
    }

    /// <summary>Generates a Select and an Insert command of each entity family on the screen's second page.</summary>
    private static void GenerateAll(AdapterCommandUI ui)
    {
        // Index 1 is the screen's second page.
        Find<TabControl>(ui, "commandsTab").SelectedIndex = 1;
        Find<ComboBox>(ui, "cboMetadataTypes").SelectedItem = "Entity Families";
        Find<Button>(ui, "btnSelectMany").PerformClick();
        Find<CheckBox>(ui, "chkSelect").Checked = true;
        Find<CheckBox>(ui, "chkInsert").Checked = true;
        Find<Button>(ui, "btnGenerateCommands").PerformClick();
    }

    [Fact]
    public void CommandScreen_GenerateMultipleCommandsRaisesOneCommandPerCheckedKind()
    {
        AdapterCommandUI ui = new AdapterCommandUI { Command = new AdapterCommand { Name = "Equipment", Connection = SavedConnection(), RunTimeData = null } };
        List<CommandGeneratedEventArgs> raised = new List<CommandGeneratedEventArgs>();
        List<string> generated = new List<string>();
        ui.Command.CommandGenerated += (sender, e) =>
        {
            raised.Add(e);
            generated.AddRange(Describe(e));
        };
        using (Show(ui))
        {
            Find<TextBox>(ui, "txtClauses").Text = "WHERE [Equipment].[STATUS] = 'Spare'";
            GenerateAll(ui);
        }
        // The definition page's clause is not the generated commands'.
        Assert.All(raised.SelectMany(e => e.Commands.Values.Cast<IAdapterCommand>()), c => Assert.Equal(string.Empty, Clauses(c)));
        // What a later object generates leaves the commands handed on before it as they were.
        Assert.Equal(generated, raised.SelectMany(Describe));
        // Text after '|' is dropped, and the lines are sorted ordinally, so the event order does
        // not matter. An Insert carries only parameters and a Select only columns.
        Assert.Equal(new[] { "Equipment;Insert;Equipment Insert;INSERT;0;8", "Equipment;Select;Equipment Select;SELECT;8;0",
            "Functional_Location;Insert;Functional_Location Insert;INSERT;0;5", "Functional_Location;Select;Functional_Location Select;SELECT;5;0" },
            generated.Select(g => g.Substring(0, g.IndexOf('|'))).OrderBy(g => g, StringComparer.Ordinal));

        // A generation that fails tells the user why.
        AdapterCommandUI unsaved = new AdapterCommandUI { Command = new AdapterCommand { Name = "Equipment", Connection = new AdapterConnection { Name = "unsaved", ConnectionString = demo.ConnectionText() } } };
        List<string> shown = new List<string>();
        // The error box is modal and pumps messages, so this UI-thread timer ticks while the box
        // is open. Closing the box lets GenerateAll return.
        Timer timer = new Timer { Interval = 100 };
        timer.Tick += (sender, e) =>
        {
            // ToList copies the forms first, because closing one changes OpenForms.
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Text == "Generate Multiple Commands").ToList())
            {
                shown.Add(box.Text);
                box.Close();
            }
        };
        using (Show(unsaved))
        {
            timer.Start();
            GenerateAll(unsaved);
            timer.Stop();
        }
        // Exactly one error box must appear for the failed generation.
        Assert.Equal(new[] { "Generate Multiple Commands" }, shown);
    }
}
