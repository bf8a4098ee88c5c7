// Replacement for Sap.Data.Hana: only the members the project calls, handing the SQL on to SQLite
// through the System.Data.SQLite replacement in stubs/SQLite.
// The file is "<Database>.db" in the working directory, "<Server>.db" when Database is empty;
// CurrentSchema, UserName and Password are kept in the connection string but not used.
// SQL: parameters "?" bound in their order (their names are not used, as in HANA). A schema before a
// table name (after FROM, INTO, TABLE, UPDATE) is dropped: all schemas share the one file.
// "CREATE COLUMN|ROW TABLE" becomes "CREATE TABLE"; "<type> [CS_...] GENERATED ... AS IDENTITY"
// becomes INTEGER, so that the primary key numbers its rows as SQLite's rowid.
using System.Data.SQLite;
using System.Text.RegularExpressions;

namespace Sap.Data.Hana
{
    public class HanaConnectionStringBuilder : SQLiteConnectionStringBuilder
    {
        public string Server { get => val("Server"); set => this["Server"] = value; }
        public string CurrentSchema { get => val("Current Schema"); set => this["Current Schema"] = value; }
        public string Database { get => val("Database"); set => this["Database"] = value; }
        public string UserName { get => val("User Name"); set => this["User Name"] = value; }
    }

    public class HanaConnection : SQLiteConnection
    {
        public HanaConnection(string connectionString) : base(connectionString) { }

        protected override string fileOf(string connectionString)
        {
            HanaConnectionStringBuilder b = new HanaConnectionStringBuilder { ConnectionString = connectionString };
            return (b.Database.Length > 0 ? b.Database : b.Server) + ".db";
        }
    }

    public class HanaDataReader : SQLiteDataReader
    {
        internal HanaDataReader(SQLiteDataReader from) : base(from) { }
    }

    public class HanaCommand : SQLiteCommand
    {
        private const RegexOptions ic = RegexOptions.IgnoreCase;

        public HanaCommand() { positional = true; }

        public new HanaDataReader ExecuteReader() { return new HanaDataReader(base.ExecuteReader()); }

        protected override string toSqlite(string sql)
        {
            sql = Regex.Replace(sql, @"\bCREATE\s+(COLUMN|ROW)\s+TABLE\b", "CREATE TABLE", ic);
            sql = Regex.Replace(sql, @"\b(FROM|INTO|TABLE|UPDATE)\s+\w+\.(\w+)", "$1 $2", ic);
            return Regex.Replace(sql, @"\b\w+(\s+CS_\w+)?\s+GENERATED\s+(ALWAYS|BY\s+DEFAULT)\s+AS\s+IDENTITY(\s*\([^)]*\))?", "INTEGER", ic);
        }
    }

    public class HanaDataAdapter : SQLiteDataAdapter
    {
        public HanaDataAdapter(HanaCommand command) : base(command) { }
    }
}
