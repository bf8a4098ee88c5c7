// Replacement for Oracle.ManagedDataAccess.Client: only the members the project calls, handing the
// SQL on to SQLite through the System.Data.SQLite replacement in stubs/SQLite.
// The file is "<Data Source>.db" in the working directory (Data Source is the TNS name or service);
// User Id, Password and Connection Timeout are kept in the connection string but not used.
// SQL: parameters ":name" as in Oracle. Sequences live in the table ora_sequence of the file:
// "CREATE SEQUENCE n [START WITH s] [INCREMENT BY i]" adds its row, "DROP SEQUENCE n" removes it,
// and each "n.nextval" in a statement is replaced by the sequence's next number before it runs.
using System;
using System.Data.SQLite;
using System.Text.RegularExpressions;

namespace Oracle.ManagedDataAccess.Client
{
    public class OracleConnectionStringBuilder : SQLiteConnectionStringBuilder
    {
        public string UserID { get => val("User Id"); set => this["User Id"] = value; }
        public int ConnectionTimeout { get => int.Parse("0" + val("Connection Timeout")); set => this["Connection Timeout"] = value; }
    }

    public class OracleConnection : SQLiteConnection
    {
        public OracleConnection(string connectionString) : base(connectionString) { }

        protected override string fileOf(string connectionString)
        {
            return new OracleConnectionStringBuilder { ConnectionString = connectionString }.DataSource + ".db";
        }
    }

    public class OracleParameter : SQLiteParameter { }

    public class OracleDataReader : SQLiteDataReader
    {
        internal OracleDataReader(SQLiteDataReader from) : base(from) { }
    }

    public class OracleCommand : SQLiteCommand
    {
        private const RegexOptions ic = RegexOptions.IgnoreCase;

        public OracleParameter CreateParameter() { return new OracleParameter(); }

        public new OracleDataReader ExecuteReader() { return new OracleDataReader(base.ExecuteReader()); }

        protected override string toSqlite(string sql)
        {
            Match m = Regex.Match(sql, @"^\s*CREATE\s+SEQUENCE\s+(\w+)(?:\s+START\s+WITH\s+(\d+))?(?:\s+INCREMENT\s+BY\s+(\d+))?\s*$", ic);
            if (m.Success)
            {
                long start = m.Groups[2].Success ? long.Parse(m.Groups[2].Value) : 1;
                long inc = m.Groups[3].Success ? long.Parse(m.Groups[3].Value) : 1;
                return "CREATE TABLE IF NOT EXISTS ora_sequence (name TEXT PRIMARY KEY, val INTEGER, inc INTEGER); " +
                       "INSERT INTO ora_sequence VALUES ('" + m.Groups[1].Value.ToUpperInvariant() + "'," + (start - inc) + "," + inc + ")";
            }
            m = Regex.Match(sql, @"^\s*DROP\s+SEQUENCE\s+(\w+)\s*$", ic);
            if (m.Success)
            {
                return "DELETE FROM ora_sequence WHERE name = '" + m.Groups[1].Value.ToUpperInvariant() + "'";
            }
            return Regex.Replace(sql, @"\b(\w+)\.nextval\b", x => nextVal(x.Groups[1].Value.ToUpperInvariant()), ic);
        }

        private string nextVal(string name)
        {
            SQLiteCommand c = new SQLiteCommand { Connection = Connection };
            c.CommandText = "UPDATE ora_sequence SET val = val + inc WHERE name = '" + name + "'";
            c.ExecuteNonQuery();
            c.CommandText = "SELECT val FROM ora_sequence WHERE name = '" + name + "'";
            object v = c.ExecuteScalar();
            if (v == null)
            {
                throw new InvalidOperationException("sequence " + name + " does not exist");
            }
            return v.ToString();
        }
    }

    public class OracleDataAdapter : SQLiteDataAdapter
    {
        public OracleDataAdapter(OracleCommand command) : base(command) { }
    }
}
