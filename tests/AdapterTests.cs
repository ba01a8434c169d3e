using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;
using Dexterra.Server.Adapter;
using Dexterra.Server.MetaData;
using Command = Dexterra.Server.MetaData.Command;

/// <summary>The server-side adapter's jobs, called as the Dexterra server calls them.</summary>
public class AdapterTests
{
    /// <summary>
    /// xUnit builds a new AdapterTests, and so a new Demo, for every test, so no test sees another
    /// test's Demo; both insert tests below expect the new key to be 8.
    /// </summary>
    private readonly Demo demo = new Demo();

    private bool CanConnect(string connectionText)
    {
        ConnectionDefinition connection = new ConnectionDefinition { ConnectionText = connectionText };
        Context context = new Context();
        return ((IAdapter)demo.Adapter).CanConnect(ref connection, ref context);
    }

    /// <summary>
    /// Variables go in as name, value pairs. Every item the adapter lists must be a string, and the
    /// asserts expect the form "id|caption", e.g. "Location|Functional Location".
    /// </summary>
    private string[] Available(string type, params string[] variables)
    {
        ConnectionDefinition connection = demo.Connection;
        Context context = Demo.Context(variables);
        return ((IDiscovery)demo.Adapter).GetAvailableObjects(ref connection, ref type, ref context).Cast<string>().ToArray();
    }

    /// <summary>
    /// An unknown name gives a DataSet with no tables, not an exception; this gives null for it, as
    /// for "Pump" below.
    /// </summary>
    private DataTable Definition(string type, string name)
    {
        ConnectionDefinition connection = demo.Connection;
        Context context = new Context();
        DataSet definition = ((IDiscovery)demo.Adapter).GetObjectDefinition(ref connection, ref name, ref type, ref context);
        return definition.Tables.Count > 0 ? definition.Tables[0] : null;
    }

    private static string[] Names(DataTable table)
    {
        return table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
    }

    /// <summary>
    /// Any commandType other than INSERT, UPDATE or DELETE calls nothing and hands the rows back
    /// untouched. No open connection is passed, so the adapter must connect from the command's own
    /// connection definition. DataTable.Select returns the table's own rows, not copies, so keys
    /// and RowError set by the adapter show in both the returned array and records.
    /// </summary>
    private DataRow[] Change(string commandType, Command command, DataTable records, object transaction = null)
    {
        IList view = Demo.View(records);
        DataRow[] rows = records.Select();
        object connection = null;
        Context context = new Context();
        IAdapter adapter = demo.Adapter;
        if (commandType == "INSERT") adapter.InsertRecords(ref command, ref view, ref connection, ref transaction, ref rows, ref context);
        if (commandType == "UPDATE") adapter.UpdateRecords(ref command, ref view, ref connection, ref transaction, ref rows, ref context);
        if (commandType == "DELETE") adapter.DeleteRecords(ref command, ref view, ref connection, ref transaction, ref rows, ref context);
        return rows;
    }

    /// <summary>
    /// PARAMETER_VALUES holds XML. ReadXml infers its schema, and each row of the first table
    /// becomes "VALUE=DISPLAY_VALUE", e.g. "HOU-1=Houston Plant".
    /// </summary>
    private static string[] Values(string parameterValuesXml)
    {
        DataSet values = new DataSet();
        values.ReadXml(new StringReader(parameterValuesXml));
        return values.Tables[0].Rows.Cast<DataRow>().Select(r => r["VALUE"] + "=" + r["DISPLAY_VALUE"]).ToArray();
    }

    [Fact]
    public void CanConnect_LogsInWithGoodCredentialsOnly()
    {
        // Each failing case changes one part of the good connection text: the password, the server
        // or the database file.
        Assert.True(CanConnect(demo.ConnectionText()));
        Assert.False(CanConnect(demo.ConnectionText(password: "wrong")));
        Assert.False(CanConnect(demo.ConnectionText(server: "beldavia-server")));
        Assert.False(CanConnect(demo.ConnectionText(datasource: demo.DbPath + ".missing")));
    }

    [Fact]
    public void GetAvailableObjects_ListsEachTypeFromTheDatabase()
    {
        string[] stored = { @"Public\Equipment\Equipment By Status", @"Public\Equipment\Locations By Province", @"Public\Equipment\Equipment At Location" };
        Assert.Equal(new[] { "Equipment|Equipment", "Location|Functional Location" }, Available("TYPE_ENTITY_FAMILIES"));
        Assert.Equal(new[] { "Located At|Equipment Located At" }, Available("TYPE_RELATIONSHIP_FAMILIES"));
        Assert.Equal(stored.Select(s => s + "|" + s), Available("TYPE_QUERIES_STORED"));
        Assert.Equal(stored.Select(s => s + "|" + s), Available("TYPE_QUERY_PARAMETERS"));
        Assert.Equal(new[] { "COUNTRY|COUNTRY", "STATE|STATE" }, Available("TYPE_SYSTEM_CODES"));
        // The reference tables of STATE are asked for through the context variable; STATE's codes
        // point at COUNTRY.
        Assert.Equal(new[] { "COUNTRY|COUNTRY" }, Available("SUBTYPE_REF_SYSTEM_CODE_TABLES", "VAR_SYSTEM_CODE_TABLE_ID", "STATE"));
        // Codes keep their stored order (US before CA), not alphabetical order.
        Assert.Equal(new[] { "US|US", "CA|CA" }, Available("SUBTYPE_REF_SYSTEM_CODES", "VAR_SYSTEM_CODE_TABLE_ID", "COUNTRY"));
        Assert.Equal(new[] { "WEIGHT|WEIGHT" }, Available("TYPE_UOMS"));
        // Metadata is listed for the same families, in the same order, as TYPE_ENTITY_FAMILIES.
        Assert.Equal(Available("TYPE_ENTITY_FAMILIES"), Available("TYPE_METADATA"));
    }

    [Fact]
    public void GetObjectDefinition_GivesEachTypesColumnsWithKeyAndIdFlags()
    {
        DataTable equipment = Definition("TYPE_ENTITY_FAMILIES", "Equipment");
        Assert.Equal(new[] { "ENTY_KEY", "EQUIP_ID", "DESCRIPTION", "WEIGHT", "INSTALL_DATE", "IS_CRITICAL", "STATUS", "LABEL" }, Names(equipment));
        Assert.True(equipment.Columns["ENTY_KEY"].Unique);
        Assert.Equal(typeof(long), equipment.Columns["ENTY_KEY"].DataType);
        // The "ID" extended property flags the family's ID field. It is a bool that every column
        // carries, so a false value casts too.
        Assert.True((bool)equipment.Columns["EQUIP_ID"].ExtendedProperties["ID"]);
        Assert.False((bool)equipment.Columns["STATUS"].ExtendedProperties["ID"]);
        Assert.Equal(50, equipment.Columns["EQUIP_ID"].MaxLength);
        Assert.Equal(new[] { typeof(double), typeof(System.DateTime), typeof(bool) }, new[] { "WEIGHT", "INSTALL_DATE", "IS_CRITICAL" }.Select(c => equipment.Columns[c].DataType));

        DataTable link = Definition("TYPE_RELATIONSHIP_FAMILIES", "Located At");
        // Only the relationship's own key is unique; the two entity keys it links may repeat.
        Assert.Equal(new[] { "ENRL_KEY", "PRED_ENTY_KEY", "SUCC_ENTY_KEY", "POSITION", "SINCE" }, Names(link));
        Assert.True(link.Columns["ENRL_KEY"].Unique);
        Assert.False(link.Columns["PRED_ENTY_KEY"].Unique);

        // These counts pin the full column layout of each type; adding or dropping a column
        // changes them.
        Assert.Equal(13, Definition("TYPE_SYSTEM_CODES", "COUNTRY").Columns.Count);
        Assert.Equal(7, Definition("TYPE_UOMS", "WEIGHT").Columns.Count);
        Assert.Equal(17, Definition("TYPE_METADATA", "Equipment").Columns.Count);
        Assert.Equal("PARAMETER_ID", Definition("TYPE_QUERY_PARAMETERS", @"Public\Equipment\Equipment By Status").Columns[0].ColumnName);
        // "Pump" is no entity family.
        Assert.Null(Definition("TYPE_ENTITY_FAMILIES", "Pump"));
    }

    [Fact]
    public void GetObjectDefinition_GivesTheResultColumnsOfAdHocAndStoredQueries()
    {
        // The definition is found without a value for minWeight; the parameter marker alone must
        // not stop the SELECT.
        DataTable adHoc = Definition("TYPE_QUERIES", "SELECT [EQUIP_ID], [WEIGHT] FROM [Equipment] WHERE [WEIGHT] > (? :n :id=minWeight)");
        Assert.Equal(new[] { "EQUIP_ID", "WEIGHT" }, Names(adHoc));
        // A query that starts with a line break is still taken as a SELECT.
        Assert.Equal(new[] { "EQUIP_ID" }, Names(Definition("TYPE_QUERIES", "\r\nSELECT [EQUIP_ID] FROM [Equipment]")));
        Assert.Equal(50, adHoc.Columns["EQUIP_ID"].MaxLength);
        Assert.Equal(typeof(double), adHoc.Columns["WEIGHT"].DataType);

        DataTable stored = Definition("TYPE_QUERIES_STORED", @"Public\Equipment\Equipment By Status");
        // The table name is the stored query path with each backslash and space turned into "_".
        Assert.Equal("Public_Equipment_Equipment_By_Status", stored.TableName);
        Assert.Equal(new[] { "ENTY_KEY", "EQUIP_ID", "STATUS" }, Names(stored));

        // Defining a command runs only a SELECT: a query that changes data gives no columns and changes nothing.
        Assert.Empty(Definition("TYPE_QUERIES", "DELETE FROM [Equipment]").Columns);
        Assert.Equal(3L, demo.Scalar("SELECT COUNT(*) FROM [Equipment]"));
    }

    [Fact]
    public void SelectRecords_EntityFamilyWithClauseAndContextReplacement()
    {
        // %STATUS% and %MIN% are replaced as plain text by the context variables of the same name.
        // The quotes stay in the clause, so it reads <> 'Retired' AND ... > 100.
        Command command = demo.Command("SELECT", "TYPE_ENTITY_FAMILIES", "Equipment", "WHERE [Equipment].[STATUS] <> '%STATUS%' AND [Equipment].[WEIGHT] > %MIN% ORDER BY [Equipment].[EQUIP_ID]");
        DataTable rows = demo.Select(command, Demo.Context("%STATUS%", "Retired", "%MIN%", "100"), "ENTY_KEY", "EQUIP_ID", "WEIGHT", "INSTALL_DATE", "IS_CRITICAL", "LABEL");
        // V-300 drops out here. In the next assert, %STATUS% stays in the text, matches no status
        // and filters nothing, so with MIN 10 all three rows come back.
        Assert.Equal(new[] { "3;P-100;120.5;04/01/2019 00:00:00;True;P-100 (Active)", "4;P-200;118;06/15/2020 00:00:00;False;P-200 (Spare)" }, Demo.Rows(rows));
        // A variable that is there with no value replaces nothing.
        Assert.Equal(new[] { "P-100", "P-200", "V-300" }, Demo.Rows(demo.Select(command, Demo.Context("%STATUS%", null, "%MIN%", "10"), "EQUIP_ID")));
    }

    [Fact]
    public void SelectRecords_RelationshipFamily()
    {
        // Here the clause names the family in braces rather than square brackets.
        Command command = demo.Command("SELECT", "TYPE_RELATIONSHIP_FAMILIES", "Located At", "ORDER BY {Located At}.ENRL_KEY");
        Assert.Equal(new[] { "6;1;3;Bay 1", "7;2;4;Store" }, Demo.Rows(demo.Select(command, new Context(), "ENRL_KEY", "PRED_ENTY_KEY", "SUCC_ENTY_KEY", "POSITION")));
    }

    [Fact]
    public void SelectRecords_AdHocQueryTakesItsParameterFromTheContext()
    {
        // The context key is MINWEIGHT while the query says :id=minWeight, so this passes only if
        // the name is matched without regard to case.
        Command command = demo.Command("SELECT", "TYPE_QUERIES", "TYPE_QUERIES", "SELECT [EQUIP_ID] FROM [Equipment] WHERE [WEIGHT] > (? :n :id=minWeight) ORDER BY [EQUIP_ID]");
        Assert.Equal(new[] { "P-100", "P-200" }, Demo.Rows(demo.Select(command, Demo.Context("MINWEIGHT", "100"), "EQUIP_ID")));
        // With no value for the parameter, the query gives no rows rather than an error.
        Assert.Empty(demo.Select(command, new Context(), "EQUIP_ID").Rows);
        // Equipment has no STATE column. The database error must reach the caller, not be
        // swallowed.
        Command misspelt = demo.Command("SELECT", "TYPE_QUERIES", "TYPE_QUERIES", "SELECT [EQUIP_ID] FROM [Equipment] WHERE [STATE] = 'TX'");
        Assert.ThrowsAny<System.Exception>(() => demo.Select(misspelt, new Context(), "EQUIP_ID"));
    }

    [Fact]
    public void SelectRecords_StoredQueriesWithManyValuesAndRelationships()
    {
        Command byStatus = demo.Command("SELECT", "TYPE_QUERIES_STORED", @"Public\Equipment\Equipment By Status");
        // A many-valued parameter takes its values as one comma-separated string.
        Assert.Equal(new[] { "3;P-100;Active", "4;P-200;Spare" }, Demo.Rows(demo.Select(byStatus, Demo.Context("STATUSLIST", "Active,Spare"), "ENTY_KEY", "EQUIP_ID", "STATUS")));
        // A many-valued parameter whose variable has no value is not set: no rows.
        Assert.Empty(demo.Select(byStatus, Demo.Context("STATUSLIST", null), "ENTY_KEY").Rows);
        Command atLocation = demo.Command("SELECT", "TYPE_QUERIES_STORED", @"Public\Equipment\Equipment At Location");
        // This stored query follows the Located At link, so POSITION comes from the relationship;
        // only P-200 sits at MTL-1.
        Assert.Equal(new[] { "P-200;Store" }, Demo.Rows(demo.Select(atLocation, Demo.Context("SITE", "MTL-1"), "EQUIP_ID", "POSITION")));
    }

    [Fact]
    public void SelectRecords_SystemCodesPlainAndByReferenceTableAndCode()
    {
        Assert.Equal(new[] { "US;United States;True;True", "CA;Canada;False;True" },
            Demo.Rows(demo.Select(demo.Command("SELECT", "TYPE_SYSTEM_CODES", "COUNTRY"), new Context(), "SYCD_ID", "SYCD_DESCRIPTION", "SYCD_IS_DEFAULT", "SYCD_HAS_REFERENCE_CODES")));
        // The fifth argument names a reference table and the sixth a reference code. A code given
        // with an empty table, as in the last assert, gives no rows.
        Assert.Equal(new[] { "TX;COUNTRY;US", "QC;COUNTRY;CA", "ON;COUNTRY;CA" },
            Demo.Rows(demo.Select(demo.Command("SELECT", "TYPE_SYSTEM_CODES", "STATE", "", "COUNTRY"), new Context(), "SYCD_ID", "SYCD_REFERENCE_TABLE_ID", "SYCD_REFERENCE_CODE_ID")));
        Assert.Equal(new[] { "QC;CA", "ON;CA" },
            Demo.Rows(demo.Select(demo.Command("SELECT", "TYPE_SYSTEM_CODES", "STATE", "", "COUNTRY", "CA"), new Context(), "SYCD_ID", "SYCD_REFERENCE_CODE_ID")));
        Assert.Empty(demo.Select(demo.Command("SELECT", "TYPE_SYSTEM_CODES", "STATE", "", "", "CA"), new Context(), "SYCD_ID").Rows);
    }

    [Fact]
    public void SelectRecords_UnitConversions()
    {
        // Each direction is its own row, and the reverse row swaps numerator and denominator:
        // 2.20462/1 one way, 1/2.20462 the other.
        Assert.Equal(new[] { "kg;lb;2.20462;1", "lb;kg;1;2.20462" },
            Demo.Rows(demo.Select(demo.Command("SELECT", "TYPE_UOMS", "WEIGHT"), new Context(), "UOM_CONV_FROM_ID", "UOM_CONV_TO_ID", "UOM_CONV_NUMERATOR", "UOM_CONV_DENOMINATOR")));
    }

    [Fact]
    public void SelectRecords_FieldMetadata()
    {
        DataTable fields = demo.Select(demo.Command("SELECT", "TYPE_METADATA", "Equipment"), new Context(),
            "FIELD_ID", "FIELD_FAMILY_ID", "FIELD_DATA_TYPE", "FIELD_UOM", "FIELD_VALID_VALUES_LIST", "FIELD_IS_ID", "FIELD_IS_SYSTEM", "FIELD_IS_REQUIRED");
        // Seven field rows, one fewer than the eight columns of the Equipment definition.
        Assert.Equal(7, fields.Rows.Count);
        Assert.Contains("EQUIP_ID;Equipment;String;;;True;False;True", Demo.Rows(fields));
        Assert.Contains("WEIGHT;Equipment;Numeric;kg;;False;False;False", Demo.Rows(fields));
        // Valid values come as one string joined with "|".
        Assert.Contains("STATUS;Equipment;String;;Active|Spare|Retired;False;False;False", Demo.Rows(fields));
        Assert.Contains("LABEL;Equipment;String;;;False;True;False", Demo.Rows(fields));
    }

    [Fact]
    public void SelectRecords_QueryParametersWithStaticCodeAndQueryValueLists()
    {
        string[] columns = { "PARAMETER_ID", "PARAMETER_POSITION", "PARAMETER_CAPTION", "PARAMETER_DATA_TYPE", "PARAMETER_DEFAULT", "PARAMETER_VALUES" };
        DataTable byStatus = demo.Select(demo.Command("SELECT", "TYPE_QUERY_PARAMETERS", @"Public\Equipment\Equipment By Status"), new Context(), columns);
        // Take(5) leaves out PARAMETER_VALUES, which is XML and is checked through Values. The
        // default of STATUSLIST is empty.
        Assert.Equal("STATUSLIST;1;Statuses;String MultiValue;", string.Join(";", byStatus.Rows[0].ItemArray.Take(5)));
        Assert.Equal(new[] { "Active=Active", "Spare=Spare", "Retired=Retired" }, Values((string)byStatus.Rows[0]["PARAMETER_VALUES"]));

        DataTable byProvince = demo.Select(demo.Command("SELECT", "TYPE_QUERY_PARAMETERS", @"Public\Equipment\Locations By Province"), new Context(), columns);
        Assert.Equal(new[] { "US=US", "CA=CA" }, Values((string)byProvince.Rows[0]["PARAMETER_VALUES"]));
        Assert.Equal(new[] { "ON=ON", "QC=QC" }, Values((string)byProvince.Rows[1]["PARAMETER_VALUES"]));

        DataTable atLocation = demo.Select(demo.Command("SELECT", "TYPE_QUERY_PARAMETERS", @"Public\Equipment\Equipment At Location"), new Context(), columns);
        Assert.Equal("SITE;1;Location;String;HOU-1", string.Join(";", atLocation.Rows[0].ItemArray.Take(5)));
        Assert.Equal(new[] { "HOU-1=Houston Plant", "MTL-1=Montreal Plant" }, Values((string)atLocation.Rows[0]["PARAMETER_VALUES"]));
    }

    [Fact]
    public void SelectRecordsForUpdate_FindsRecordsByKeyAndPassesOnThoseNotFound()
    {
        // Key 3 is found and its null EQUIP_ID is filled from the database. Key 99 is not found:
        // it is passed on as given and an error is logged.
        DataTable records = Demo.Records("ENTY_KEY,EQUIP_ID", new object[] { 3L, null }, new object[] { 99L, "X-1" });
        DataTable results = records.Clone();
        Command command = demo.Command("SELECT_FOR_UPDATE", "TYPE_ENTITY_FAMILIES", "Equipment");
        IList view = Demo.View(records);
        DataRow[] rows = records.Select();
        object connection = null, transaction = null;
        Context context = new Context();
        ((IAdapter)demo.Adapter).SelectRecordsForUpdate(ref command, ref view, ref connection, ref transaction, ref rows, ref results, ref context);
        Assert.Equal(new[] { "3;P-100", "99;X-1" }, Demo.Rows(results));
        Assert.Contains(demo.Errors, e => e.Contains("could not be found"));

        // Links are found by their two entity keys, not by ENRL_KEY, which is 0 in both rows. 1→3
        // finds link 6 with "Bay 1". There is no 1→4 link, so that row comes back unchanged as
        // "0;1;4;None".
        records = Demo.Records("ENRL_KEY,PRED_ENTY_KEY,SUCC_ENTY_KEY,POSITION", new object[] { 0L, 1L, 3L, null }, new object[] { 0L, 1L, 4L, "None" });
        results = records.Clone();
        command = demo.Command("SELECT_FOR_UPDATE", "TYPE_RELATIONSHIP_FAMILIES", "Located At");
        view = Demo.View(records);
        rows = records.Select();
        ((IAdapter)demo.Adapter).SelectRecordsForUpdate(ref command, ref view, ref connection, ref transaction, ref rows, ref results, ref context);
        Assert.Equal(new[] { "6;1;3;Bay 1", "0;1;4;None" }, Demo.Rows(results));
    }

    [Fact]
    public void InsertUpdateDeleteRecords_EntityWritesBackItsKeyAndCalculatedField()
    {
        DataTable records = Demo.Records("ENTY_KEY,EQUIP_ID,STATUS,WEIGHT,LABEL", new object[] { null, "P-400", "Spare", 50.0, null });
        // The insert writes the new key (8) and the calculated LABEL, "EQUIP_ID (STATUS)", back
        // into the caller's row.
        Change("INSERT", demo.Command("INSERT", "TYPE_ENTITY_FAMILIES", "Equipment", "", "", "", "ENTY_KEY", "EQUIP_ID", "STATUS", "WEIGHT", "LABEL"), records);
        Assert.Equal(new[] { "8;P-400;Spare;50;P-400 (Spare)" }, Demo.Rows(records));
        Assert.Equal("P-400 (Spare)", demo.Scalar("SELECT [LABEL] FROM [Equipment] WHERE ENTY_KEY = 8"));

        // The missing key 99 does not stop the batch: row 4 is still updated and its LABEL is
        // calculated again from the new status.
        Change("UPDATE", demo.Command("UPDATE", "TYPE_ENTITY_FAMILIES", "Equipment", "", "", "", "ENTY_KEY", "STATUS"), Demo.Records("ENTY_KEY,STATUS", new object[] { 99L, "Spare" }, new object[] { 4L, "Active" }));
        Assert.Equal("P-200 (Active)", demo.Scalar("SELECT [LABEL] FROM [Equipment] WHERE ENTY_KEY = 4"));

        Change("DELETE", demo.Command("DELETE", "TYPE_ENTITY_FAMILIES", "Equipment", "", "", "", "ENTY_KEY"), Demo.Records("ENTY_KEY", new object[] { 5L }));
        Assert.Equal(0L, demo.Scalar("SELECT COUNT(*) FROM [Equipment] WHERE ENTY_KEY = 5"));

        // A row without the key column gets a row error naming ENTY_KEY and is not written.
        DataRow[] keyless = Change("INSERT", demo.Command("INSERT", "TYPE_ENTITY_FAMILIES", "Equipment", "", "", "", "EQUIP_ID"), Demo.Records("EQUIP_ID", new object[] { "P-500" }));
        Assert.Contains("ENTY_KEY", keyless[0].RowError);
        Assert.Equal(0L, demo.Scalar("SELECT COUNT(*) FROM [Equipment] WHERE [EQUIP_ID] = 'P-500'"));

        foreach (string kind in new[] { "INSERT", "UPDATE", "DELETE" })
        {
            Command wrongPassword = demo.Command(kind, "TYPE_ENTITY_FAMILIES", "Equipment", "", "", "", "ENTY_KEY", "EQUIP_ID");
            wrongPassword.Definition.Connection = new ConnectionDefinition { ConnectionText = demo.ConnectionText(password: "wrong") };
            // A bad login throws for every kind of change rather than being reported as a row
            // error.
            Assert.ThrowsAny<System.Exception>(() => Change(kind, wrongPassword, Demo.Records("ENTY_KEY,EQUIP_ID", new object[] { 3L, "P-500" })));
        }
    }

    [Fact]
    public void InsertUpdateRecords_RelationshipLinksTwoEntitiesAndWritesBackItsKey()
    {
        Command insert = demo.Command("INSERT", "TYPE_RELATIONSHIP_FAMILIES", "Located At", "", "", "", "ENRL_KEY", "PRED_ENTY_KEY", "SUCC_ENTY_KEY", "POSITION");
        DataTable records = Demo.Records("ENRL_KEY,PRED_ENTY_KEY,SUCC_ENTY_KEY,POSITION", new object[] { null, 2L, 5L, "Yard" });
        Change("INSERT", insert, records);
        // Key 8 is one past link 7, the highest key in the Demo data shown; the entity insert
        // above expects 8 as well.
        Assert.Equal(new[] { "8;2;5;Yard" }, Demo.Rows(records));
        Assert.Equal("Yard", demo.Scalar("SELECT [POSITION] FROM [Located At] WHERE PRED_ENTY_KEY = 2 AND SUCC_ENTY_KEY = 5"));

        Command update = demo.Command("UPDATE", "TYPE_RELATIONSHIP_FAMILIES", "Located At", "", "", "", "ENRL_KEY", "PRED_ENTY_KEY", "SUCC_ENTY_KEY", "POSITION");
        Change("UPDATE", update, Demo.Records("ENRL_KEY,PRED_ENTY_KEY,SUCC_ENTY_KEY,POSITION", new object[] { 6L, 1L, 3L, "Bay 2" }));
        Assert.Equal("Bay 2", demo.Scalar("SELECT [POSITION] FROM [Located At] WHERE ENRL_KEY = 6"));

        // A link without its predecessor key gets a row error naming PRED_ENTY_KEY.
        DataRow[] unlinked = Change("INSERT", insert, Demo.Records("ENRL_KEY,SUCC_ENTY_KEY,POSITION", new object[] { null, 5L, "Yard" }));
        Assert.Contains("PRED_ENTY_KEY", unlinked[0].RowError);
    }

    [Fact]
    public void Transactions_RollbackUndoesAnInsertAndCommitKeepsIt()
    {
        Command insert = demo.Command("INSERT", "TYPE_ENTITY_FAMILIES", "Equipment", "", "", "", "ENTY_KEY", "EQUIP_ID");
        ConnectionDefinition connection = demo.Connection;
        // No open connection is handed to StartTransaction; null goes in the connection slot.
        object user = null;
        Context context = new Context();
        ITransaction transactions = demo.Adapter;

        object transaction = transactions.StartTransaction(ref connection, ref user, ref context);
        Change("INSERT", insert, Demo.Records("ENTY_KEY,EQUIP_ID", new object[] { null, "P-400" }), transaction);
        // The insert shows before the rollback and is gone after it. After the commit it stays.
        Assert.Equal(1L, demo.Scalar("SELECT COUNT(*) FROM [Equipment] WHERE [EQUIP_ID] = 'P-400'"));
        transactions.RollbackTransaction(ref connection, ref transaction, ref context);
        Assert.Equal(0L, demo.Scalar("SELECT COUNT(*) FROM [Equipment] WHERE [EQUIP_ID] = 'P-400'"));

        transaction = transactions.StartTransaction(ref connection, ref user, ref context);
        Change("INSERT", insert, Demo.Records("ENTY_KEY,EQUIP_ID", new object[] { null, "P-400" }), transaction);
        transactions.CommitTransaction(ref connection, ref transaction, ref context);
        Assert.Equal(1L, demo.Scalar("SELECT COUNT(*) FROM [Equipment] WHERE [EQUIP_ID] = 'P-400'"));
    }
}
