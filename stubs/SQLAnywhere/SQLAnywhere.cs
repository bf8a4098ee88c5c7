// Replacement for iAnywhere.Data.SQLAnywhere (Sybase SQL Anywhere): only the members the project
// calls, handing the SQL on to SQLite through the System.Data.SQLite replacement in stubs/SQLite.
// The file is "<DatabaseName>.db" in the working directory; Host, UserID and Password are kept in
// the connection string but not used.
// SQL: parameters "?" bound in their order (their names are not used, as in SQL Anywhere).
// "DEFAULT AUTOINCREMENT" is dropped, so that the INTEGER primary key numbers its rows as SQLite's
// rowid.
using System.Data.SQLite;
using System.Text.RegularExpressions;

namespace iAnywhere.Data.SQLAnywhere
{
    public class SAConnectionStringBuilder : SQLiteConnectionStringBuilder
    {
        public string Host { get => val("Host"); set => this["Host"] = value; }
        public string DatabaseName { get => val("DatabaseName"); set => this["DatabaseName"] = value; }
        public string UserID { get => val("UserID"); set => this["UserID"] = value; }
    }

    public class SAConnection : SQLiteConnection
    {
        public SAConnection(string connectionString) : base(connectionString) { }

        protected override string fileOf(string connectionString)
        {
            return new SAConnectionStringBuilder { ConnectionString = connectionString }.DatabaseName + ".db";
        }
    }

    public class SADataReader : SQLiteDataReader
    {
        internal SADataReader(SQLiteDataReader from) : base(from) { }
    }

    public class SACommand : SQLiteCommand
    {
        public SACommand() { positional = true; }

        public new SADataReader ExecuteReader() { return new SADataReader(base.ExecuteReader()); }

        protected override string toSqlite(string sql)
        {
            return Regex.Replace(sql, @"\s+DEFAULT\s+AUTOINCREMENT\b", "", RegexOptions.IgnoreCase);
        }
    }

    public class SADataAdapter : SQLiteDataAdapter
    {
        public SADataAdapter(SACommand command) : base(command) { }
    }
}
