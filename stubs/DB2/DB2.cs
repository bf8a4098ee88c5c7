// Replacement for IBM.Data.DB2: only the members the project calls, handing the SQL on to SQLite
// through the System.Data.SQLite replacement in stubs/SQLite.
// The file is "<Database>.db" in the working directory; Server, User ID and Password are kept in the
// connection string but not used.
// SQL: parameters "@name" as the callers write them. A schema before a table name (after FROM, INTO,
// TABLE, UPDATE) is dropped: all schemas share the one file. "GENERATED ... AS IDENTITY (...)" is
// dropped, so that the INTEGER primary key numbers its rows as SQLite's rowid.
using System.Data.SQLite;
using System.Text.RegularExpressions;

namespace IBM.Data.DB2
{
    public class DB2ConnectionStringBuilder : SQLiteConnectionStringBuilder
    {
        public string Server { get => val("Server"); set => this["Server"] = value; }
        public string Database { get => val("Database"); set => this["Database"] = value; }
        public string UserID { get => val("User ID"); set => this["User ID"] = value; }
    }

    public class DB2Connection : SQLiteConnection
    {
        public DB2Connection(string connectionString) : base(connectionString) { }

        protected override string fileOf(string connectionString)
        {
            return new DB2ConnectionStringBuilder { ConnectionString = connectionString }.Database + ".db";
        }
    }

    public class DB2Parameter : SQLiteParameter { }

    public class DB2DataReader : SQLiteDataReader
    {
        internal DB2DataReader(SQLiteDataReader from) : base(from) { }
    }

    public class DB2Command : SQLiteCommand
    {
        private const RegexOptions ic = RegexOptions.IgnoreCase;

        public DB2Parameter CreateParameter() { return new DB2Parameter(); }

        public new DB2DataReader ExecuteReader() { return new DB2DataReader(base.ExecuteReader()); }

        protected override string toSqlite(string sql)
        {
            sql = Regex.Replace(sql, @"\b(FROM|INTO|TABLE|UPDATE)\s+\w+\.(\w+)", "$1 $2", ic);
            return Regex.Replace(sql, @"\s+GENERATED\s+(ALWAYS|BY\s+DEFAULT)\s+AS\s+IDENTITY(\s*\([^)]*\))?", "", ic);
        }
    }

    public class DB2DataAdapter : SQLiteDataAdapter
    {
        public DB2DataAdapter(DB2Command command) : base(command) { }
    }
}
