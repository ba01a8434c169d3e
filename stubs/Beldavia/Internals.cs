// Stand-in for the Beldavia V3 client API: data types, the API's exception, and the SQLite access
// that the stand-in hands all storage and queries to.
using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;
using Beldavia.Core.Security.ApplicationUser;

namespace Beldavia.Core.Internals
{
    public enum DataType { Undefined, String, Numeric, Time, Logical, Text }

    public class BeldaviaException : Exception
    {
        public BeldaviaException(string message) : base(message)
        {
        }
    }

    internal static class Database
    {
        internal static SqliteConnection Open(ApplicationUser user)
        {
            SqliteConnection connection = new SqliteConnection("Data Source=" + user.Datasource + ";FailIfMissing=True");
            connection.Open();
            return connection;
        }

        internal static SqliteCommand Prepare(SqliteConnection connection, string sql, object[] args)
        {
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < args.Length; i++)
            {
                command.Parameters.AddWithValue("@" + i, args[i] ?? DBNull.Value);
            }
            return command;
        }

        internal static List<object[]> Select(ApplicationUser user, string sql, params object[] args)
        {
            List<object[]> rows = new List<object[]>();
            using (SqliteConnection connection = Open(user))
            using (SqliteDataReader reader = Prepare(connection, sql, args).ExecuteReader())
            {
                while (reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
            }
            return rows;
        }

        /// <summary>Runs a statement; gives the first value of its result, where it has one.</summary>
        internal static object Execute(ApplicationUser user, string sql, params object[] args)
        {
            using (SqliteConnection connection = Open(user))
            {
                return Prepare(connection, sql, args).ExecuteScalar();
            }
        }

        /// <summary>Maps a declared SQL type (VARCHAR(50), TEXT, NUMERIC, DATETIME, BOOLEAN) to its data type and length.</summary>
        internal static DataType GetDataType(string declaredType, out int length)
        {
            string type = (declaredType ?? string.Empty).ToUpperInvariant();
            length = -1;
            int open = type.IndexOf('(');
            if (open > 0)
            {
                length = Convert.ToInt32(type.Substring(open + 1, type.IndexOf(')') - open - 1));
                type = type.Substring(0, open);
            }
            switch (type.Trim())
            {
                case "VARCHAR": case "CHAR": return DataType.String;
                case "TEXT": return DataType.Text;
                case "NUMERIC": case "INTEGER": case "REAL": return DataType.Numeric;
                case "DATETIME": return DataType.Time;
                case "BOOLEAN": return DataType.Logical;
            }
            return DataType.Undefined;
        }
    }
}
