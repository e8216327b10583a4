// Stand-in for Microsoft SQL Server Compact's ADO.NET provider (System.Data.SqlServerCe), which does not run
// under Mono: the members that admin/updatedb.aspx.cs calls, handing on to SQLite on the file that the
// connection string's Data Source names. SQL CE's dialect is turned into SQLite's where the two differ:
// INT IDENTITY (1, 1) columns, and INFORMATION_SCHEMA.COLUMNS, answered from SQLite's own catalogue.
using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnection : IDisposable
    {
        internal readonly SqliteConnection Connection;

        static SqlCeConnection()
        {
            SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_sqlite3());
        }

        public SqlCeConnection(string connectionString)
        {
            Connection = new SqliteConnection(connectionString);
        }

        public void Open()
        {
            Connection.Open();
        }

        public void Close()
        {
            Connection.Close();
        }

        public void Dispose()
        {
            Connection.Dispose();
        }
    }

    public class SqlCeCommand : IDisposable
    {
        private const string Columns = "(SELECT m.name AS TABLE_NAME, c.name AS COLUMN_NAME FROM sqlite_master AS m, pragma_table_info(m.name) AS c WHERE m.type = 'table')";
        private readonly SqliteCommand _command;

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            _command = connection.Connection.CreateCommand();
            _command.CommandText = Regex.Replace(commandText, @"\bINT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)", "INTEGER", RegexOptions.IgnoreCase)
                .Replace("INFORMATION_SCHEMA.COLUMNS", Columns);
            Parameters = new SqlCeParameterCollection(_command);
        }

        public SqlCeParameterCollection Parameters { get; private set; }

        public int ExecuteNonQuery()
        {
            return _command.ExecuteNonQuery();
        }

        public object ExecuteScalar()
        {
            return _command.ExecuteScalar();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    public class SqlCeParameterCollection
    {
        private readonly SqliteCommand _command;

        internal SqlCeParameterCollection(SqliteCommand command)
        {
            _command = command;
        }

        public DbParameter Add(string parameterName, SqlDbType type, int size)
        {
            return _command.Parameters.Add(parameterName, SqliteType.Text, size);
        }
    }
}
