// Stand-in for the Beldavia V3 client API: queries, their parameters and rowsets, and the updater
// that ends a transaction. SQLite runs the queries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;
using Beldavia.Core.Internals;
using Beldavia.Core.Security.ApplicationUser;

namespace Beldavia.Core.DataManager
{
    public enum RowsetMode { ReadOnly }

    /// <summary>
    /// A query: SQL over the family tables, with families and fields in [ ] (relationship families in { }),
    /// and parameters written (? :s|:n|:d|:b [:m] [:id=ID] [:caption="..."] [:default="..."] [:list="a,b"]
    /// [:codes=TABLE [:reftable=TABLE :refcode=CODE]] [:query="SELECT ..."]). A parameter's ID is taken in
    /// upper case; without :id it is Parameter1, Parameter2, ... by position.
    /// </summary>
    public class Command
    {
        private static readonly Regex ParameterToken = new Regex("\\(\\?((?:[^()\"]|\"[^\"]*\")*)\\)");
        private static readonly Regex ParameterOption = new Regex(":(\\w+)(?:=(?:\"([^\"]*)\"|([^\\s)]+)))?");
        private readonly ApplicationUser _user;

        public Command(ApplicationUser user)
        {
            _user = user;
            Parameters = new CommandParameterCollection(this);
        }

        public string CommandText { get; set; }
        public CommandParameterCollection Parameters { get; private set; }

        internal MatchCollection Tokens()
        {
            return ParameterToken.Matches(CommandText ?? string.Empty);
        }

        internal static CommandParameter ParseToken(Match token, int position)
        {
            CommandParameter parameter = new CommandParameter(DataType.String, null) { ID = "Parameter" + (position + 1), DefaultValue = string.Empty };
            foreach (Match option in ParameterOption.Matches(token.Groups[1].Value))
            {
                string value = option.Groups[2].Success ? option.Groups[2].Value : option.Groups[3].Value;
                switch (option.Groups[1].Value.ToLowerInvariant())
                {
                    case "s": parameter.Type = DataType.String; break;
                    case "n": parameter.Type = DataType.Numeric; break;
                    case "d": parameter.Type = DataType.Time; break;
                    case "b": parameter.Type = DataType.Logical; break;
                    case "m": parameter.IsMultiValue = true; break;
                    case "id": parameter.ID = value.ToUpperInvariant(); break;
                    case "caption": parameter.Caption = value; break;
                    case "default": parameter.DefaultValue = value; break;
                    case "list": parameter.ValuesInfo.IsStaticList = true; parameter.ValuesInfo.List = value.Split(','); break;
                    case "codes": parameter.ValuesInfo.IsCodeList = true; parameter.ValuesInfo.CodeTable = value; break;
                    case "reftable": parameter.ValuesInfo.ReferenceTable = value; break;
                    case "refcode": parameter.ValuesInfo.ReferenceCode = value; break;
                    case "query": parameter.ValuesInfo.IsQuery = true; parameter.ValuesInfo.Query = value; break;
                }
            }
            parameter.Caption = parameter.Caption ?? parameter.ID;
            return parameter;
        }

        public Rowset Execute(RowsetMode mode)
        {
            return Execute(0, int.MaxValue, mode);
        }

        /// <summary>Runs the query, binding its i-th parameter token to Parameters[i], and gives count rows from start.</summary>
        public Rowset Execute(int start, int count, RowsetMode mode)
        {
            List<object> args = new List<object>();
            int position = 0;
            string sql = ParameterToken.Replace(CommandText, token =>
            {
                object value = position < Parameters.Count ? Parameters[position].Value : null;
                position++;
                List<string> names = new List<string>();
                foreach (object item in value is string[] ? (IEnumerable)value : new object[] { value })
                {
                    names.Add("@" + args.Count);
                    args.Add(item);
                }
                return "(" + (names.Count == 0 ? "NULL" : string.Join(", ", names)) + ")";
            });
            sql = sql.Replace('{', '[').Replace('}', ']');

            Rowset rowset = new Rowset();
            using (SqliteConnection connection = Database.Open(_user))
            using (SqliteDataReader reader = Database.Prepare(connection, sql, args.ToArray()).ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    int length;
                    DataType type = Database.GetDataType(reader.GetDataTypeName(i), out length);
                    rowset.Columns.Add(new RowsetColumn { ID = reader.GetName(i), Caption = reader.GetName(i), DataType = type, Length = length });
                }
                for (int row = 0; reader.Read() && row - start < count; row++)
                {
                    if (row >= start)
                    {
                        object[] values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        rowset.Rows.Add(values);
                    }
                }
            }
            return rowset;
        }
    }

    public class CommandParameterCollection : List<CommandParameter>
    {
        private readonly Command _command;

        internal CommandParameterCollection(Command command)
        {
            _command = command;
        }

        /// <summary>Makes one parameter for each parameter token of the command's text, in order.</summary>
        public void Generate()
        {
            Clear();
            foreach (Match token in _command.Tokens())
            {
                Add(Command.ParseToken(token, Count));
            }
        }
    }

    public class CommandParameter
    {
        public CommandParameter(DataType type, object value)
        {
            Type = type;
            Value = value;
            ValuesInfo = new ParameterValuesInfo();
        }

        public string ID { get; internal set; }
        public string Caption { get; internal set; }
        public DataType Type { get; internal set; }
        public bool IsMultiValue { get; internal set; }
        public string DefaultValue { get; internal set; }
        public object Value { get; set; }
        public ParameterValuesInfo ValuesInfo { get; private set; }
    }

    public class ParameterValuesInfo
    {
        public bool IsStaticList { get; internal set; }
        public object List { get; internal set; }
        public bool IsCodeList { get; internal set; }
        public string CodeTable { get; internal set; }
        public string ReferenceTable { get; internal set; }
        public string ReferenceCode { get; internal set; }
        public bool IsQuery { get; internal set; }
        public string Query { get; internal set; }
    }

    public class Rowset
    {
        public List<object[]> Rows { get; } = new List<object[]>();
        public List<RowsetColumn> Columns { get; } = new List<RowsetColumn>();
    }

    public class RowsetColumn
    {
        public string ID { get; internal set; }
        public string Caption { get; internal set; }
        public DataType DataType { get; internal set; }
        public int Length { get; internal set; }
    }

    /// <summary>
    /// A transaction: keeps the database file as it was when made; Undo() writes it back, Update() lets it go.
    /// </summary>
    public class Updater
    {
        private readonly string _datasource;
        private byte[] _before;

        public Updater(ApplicationUser user)
        {
            _datasource = user.Datasource;
            _before = File.ReadAllBytes(_datasource);
        }

        public void Update()
        {
            _before = null;
        }

        public void Undo()
        {
            if (_before != null)
            {
                File.WriteAllBytes(_datasource, _before);
                _before = null;
            }
        }
    }
}
