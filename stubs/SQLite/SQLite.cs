// Replacement for System.Data.SQLite (its net48 build cannot load on Linux): only the members the
// project calls, handed on to Mono's Mono.Data.Sqlite (needs libsqlite3).
// The builder's DataSource is the SQLite file, as in the original (created when missing). Password
// is kept in the connection string but not applied: plain libsqlite3 has no encryption.
// The other database replacements in stubs/ (Oracle, DB2, Hana, SQLAnywhere) derive from these
// classes: they pick the file through fileOf and turn their SQL into SQLite's through toSqlite.
using System.Collections.Generic;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SQLite
{
    public class SQLiteConnectionStringBuilder : DbConnectionStringBuilder
    {
        public string DataSource { get => val("Data Source"); set => this["Data Source"] = value; }
        public string Password { get => val("Password"); set => this["Password"] = value; }

        protected string val(string key)
        {
            return TryGetValue(key, out object v) ? Convert.ToString(v) : "";
        }
    }

    public class SQLiteConnection
    {
        internal SqliteConnection con;

        public SQLiteConnection(string connectionString)
        {
            con = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = fileOf(connectionString) }.ConnectionString);
        }

        // file of SQLite for the connection string
        protected virtual string fileOf(string connectionString)
        {
            return new SQLiteConnectionStringBuilder { ConnectionString = connectionString }.DataSource;
        }

        public ConnectionState State => con.State;

        public void Open() { con.Open(); }

        public void Close() { con.Close(); }

        public DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            return con.GetSchema(collectionName, restrictionValues);
        }
    }

    public class SQLiteParameter
    {
        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    public class SQLiteParameterCollection
    {
        internal List<SQLiteParameter> list = new List<SQLiteParameter>();

        public int Add(SQLiteParameter parameter)
        {
            list.Add(parameter);
            return list.Count - 1;
        }

        public SQLiteParameter AddWithValue(string parameterName, object value)
        {
            SQLiteParameter p = new SQLiteParameter { ParameterName = parameterName, Value = value };
            list.Add(p);
            return p;
        }
    }

    public class SQLiteCommand
    {
        // true: the parameters bind to the ? of the text in their order, their names are not used
        protected bool positional = false;

        public SQLiteConnection Connection { get; set; }
        public string CommandText { get; set; } = "";
        public SQLiteParameterCollection Parameters { get; } = new SQLiteParameterCollection();

        // SQL of the replaced provider turned into SQLite's
        protected virtual string toSqlite(string sql)
        {
            return sql;
        }

        internal SqliteCommand letCommand()
        {
            SqliteCommand c = Connection.con.CreateCommand();
            c.CommandText = toSqlite(CommandText);
            foreach (SQLiteParameter p in Parameters.list)
            {
                SqliteParameter sp = c.CreateParameter();
                sp.ParameterName = positional ? null : p.ParameterName;
                sp.Value = p.Value;
                c.Parameters.Add(sp);
            }
            return c;
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand c = letCommand()) { return c.ExecuteNonQuery(); }
        }

        public object ExecuteScalar()
        {
            using (SqliteCommand c = letCommand()) { return c.ExecuteScalar(); }
        }

        public SQLiteDataReader ExecuteReader()
        {
            return new SQLiteDataReader(letCommand().ExecuteReader());
        }
    }

    public class SQLiteDataReader
    {
        private DbDataReader reader;

        internal SQLiteDataReader(DbDataReader ereader) { reader = ereader; }

        protected SQLiteDataReader(SQLiteDataReader from) { reader = from.reader; }

        public bool Read() { return reader.Read(); }

        public void Close() { reader.Close(); }
    }

    public class SQLiteDataAdapter : IDisposable
    {
        private SQLiteCommand command;

        public SQLiteDataAdapter(SQLiteCommand ecommand) { command = ecommand; }

        public int Fill(DataTable dataTable)
        {
            using (SqliteCommand c = command.letCommand())
            using (SqliteDataAdapter a = new SqliteDataAdapter(c))
            {
                return a.Fill(dataTable);
            }
        }

        public void Dispose() { }
    }
}
