/*
 * Wraps one SQLite database file and one table behind the connect, close, drop, insert, update,
 * read and delete calls that ObjectDB invokes by name through reflection. The constructor builds a
 * CREATE TABLE statement from the column list. Insert, update and delete first run existTab, which
 * runs that statement when the schema lists no table of that name. Insert binds values as named
 * parameters by rewriting each ? placeholder in turn, while update and delete run SQL text built
 * by the caller. letTable fills a DataTable and turns each row into a list of FieldColumn entries.
 * connectDB has to run first, because every other call uses the connection it opens and stores.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Windows.Forms;
using solvaZa.objectTTS.Util;
using System.Data.SQLite;

namespace solvaZa.objectTTS.DB
{
    /// <summary>
    /// Interface Management database Sqlite
    /// </summary>
    public class ManSqlite : InterDB
    {
        private int typeDB;
        private string dataBase;
        private string tableDB;
        private string ipServer;
        private string user;
        private string password;
        private List<FieldColumn> columnTab;
        /// <summary>
        /// CREATE TABLE text built once by defTab and run by existTab whenever the table is
        /// missing.
        /// </summary>
        private string tableSqlite;
        private const string insSqlite = "insert into ";
        private const string upDSqlite = "update ";
        private const string dropSqlite = "drop table if exists ";
        private const string delSqlite = "delete from ";
        private Utility util = null;
        private Precision precision = null;
        /// <summary>
        /// Numeric format string from Utility.formatDec. It stays empty when no Precision is given,
        /// and insertDB uses it to round doubles.
        /// </summary>
        private string df = "";
        /// <summary>
        /// Shared format info whose decimal separator insertDB sets to '.' before each double
        /// conversion.
        /// </summary>
        private NumberFormatInfo nfi = null;
        /// <summary>
        /// Connection opened by connectDB and used by every command in the class.
        /// </summary>
        private SQLiteConnection conDB = null;
        private SQLiteConnectionStringBuilder builder = null;
        /// <summary>
        /// Each method overwrites this with a new command, so it only holds the latest one.
        /// </summary>
        private SQLiteCommand commandDB = null;

        public ManSqlite(string edataBase, string etabDB, List<FieldColumn> colTab,
                                string eipServer, string euser, string epassword, Precision eprecision)
        {
            // defTab runs at the end of this constructor, so a column whose sample value has no
            // SQL mapping makes construction throw NotSupportedException.
            dataBase = edataBase;
            tableDB = etabDB;
            ipServer = eipServer;
            user = euser;
            password = epassword;
            columnTab = colTab;
            precision = eprecision;
            util = new Utility();
            // df is set only when a Precision was passed. Otherwise it stays empty.
            if (precision != null) { df = util.formatDec(precision.precision, precision.nDecimal); }
            nfi = new NumberFormatInfo();
            defTab();
        }

        /// <summary>
        /// Appends one column definition per FieldColumn. The SQL type comes from the runtime type
        /// name of the column's sample value objField.
        /// </summary>
        private void defTab()
        {
            // A null Precision falls back to a fresh default instance (size 40, precision 30, 10
            // decimals), so varchar and decimal sizes are always defined. The field itself stays
            // null, so df stays empty.
            Precision precision = this.precision ?? new Precision();
            tableSqlite = "CREATE TABLE " + tableDB + " (";
            for (int i = 0; i < columnTab.Count; i++)
            {
                FieldColumn f = columnTab[i];
                // Types are matched by substring of the full type name, so System.Int32 matches
                // "Int32". A null objField makes GetType throw.
                string t = f.objField.GetType().ToString();
                if (i == 0)
                {
                    // The first column always becomes the autoincrement integer key, whatever its
                    // sample value is.
                    tableSqlite = tableSqlite + f.nameField + " INTEGER PRIMARY KEY AUTOINCREMENT,";
                }
                else
                {
                    tableSqlite = tableSqlite + f.nameField + " ";
                    if (t.IndexOf("Int32") != -1)
                    {
                        tableSqlite += "int,";
                    }
                    else if (t.IndexOf("String") != -1)
                    {
                        tableSqlite = tableSqlite + "varchar(" + precision.size.ToString() + "),";
                    }
                    else if (t.IndexOf("Double") != -1)
                    {
                        tableSqlite = tableSqlite + "decimal(" + precision.precision.ToString() + "," + precision.nDecimal.ToString() + "),";
                    }
                    else if (t.IndexOf("Timestamp") != -1)
                    {
                        // Any type name containing Timestamp maps to a non-null datetime column
                        // that defaults to the current time.
                        tableSqlite += "datetime DEFAULT CURRENT_TIMESTAMP NOT NULL,";
                    }
                    else
                    {
                        throw new NotSupportedException(t);
                    }
                }

            }

            // Removes the trailing comma and closes the list. For example, columns id and name (a
            // string) with default precision give CREATE TABLE t (id INTEGER PRIMARY KEY
            // AUTOINCREMENT,name varchar(40)).
            tableSqlite = tableSqlite.Substring(0, tableSqlite.Length - 1) + ")";
        }

        /// <summary>
        /// Builds the connection string from the file path, plus the password when it is non-empty.
        /// Any failure while opening returns false instead of throwing.
        /// </summary>
        public bool connectDB()
        {
            try
            {
                builder = new SQLiteConnectionStringBuilder();
                builder.DataSource = dataBase;
                // A null password throws here, and the catch reports it as a failed connection.
                if (password.Length > 0)
                {
                    builder.Password = password;
                }
                conDB = new SQLiteConnection(builder.ConnectionString);
                conDB.Open();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true only when an open connection was closed. A connection that is already
        /// closed, or was never created, gives false.
        /// </summary>
        public bool cloDB()
        {
            try
            {
                if (conDB.State == ConnectionState.Open)
                {
                    conDB.Close();
                    return true;
                }
            }
            catch (Exception) { }

            return false;
        }

        /// <summary>
        /// Drops the table if it exists. The next insert, update or delete recreates it through
        /// existTab.
        /// </summary>
        public bool dropTableDB()
        {
            try
            {
                commandDB = new SQLiteCommand();
                commandDB.Connection = conDB;
                commandDB.CommandText = dropSqlite + tableDB;
                commandDB.ExecuteNonQuery();

                return true;
            }
            catch (Exception e)
            {

            }
            return false;
        }

        /// <summary>
        /// field holds the column list and a VALUES clause with one ? per value, as
        /// ObjectDB.insertDB builds it. value holds the values in placeholder order. When notEqual
        /// is true, filter is used as a WHERE clause and the insert is skipped if any row matches.
        /// </summary>
        public bool insertDB(string field, ArrayList value, bool notEqual, string filter)
        {

            try
            {
                if (existTab())
                {
                    string the_sql = "";
                    bool checkinsert = true;

                    if (notEqual)
                    {
                        the_sql = "SELECT * FROM " + tableDB + " WHERE " + filter;
                        commandDB = new SQLiteCommand();
                        commandDB.Connection = conDB;
                        commandDB.CommandText = the_sql;
                        SQLiteDataReader rs = commandDB.ExecuteReader();
                        // An insert is allowed only when the duplicate query returns no row.
                        checkinsert = !rs.Read();
                        rs.Close();
                    }

                    if (checkinsert)
                    {
                        commandDB = new SQLiteCommand();
                        the_sql = insSqlite + tableDB + field;
                        // Each value is bound by its runtime type: Int32 as int, Double rounded,
                        // Timestamp as the object itself, and anything else as its string form.
                        for (int rcol = 0; rcol < value.Count; rcol++)
                        {
                            string t = value[rcol].GetType().ToString();
                            if (t.IndexOf("Int32") != -1)
                            {
                                commandDB.Parameters.AddWithValue("@Parm" + rcol.ToString(), (int)value[rcol]);
                            }
                            else if (t.IndexOf("Double") != -1)
                            {
                                nfi.NumberDecimalSeparator = ".";
                                // Rounds the double by formatting it through df with a '.'
                                // separator and parsing it back, so the stored value keeps only
                                // the decimals df allows. With an empty df the general format is
                                // used, so no rounding takes place.
                                double x = Convert.ToDouble(Convert.ToDecimal(value[rcol]).ToString(df, nfi), nfi);
                                commandDB.Parameters.AddWithValue("@Parm" + rcol.ToString(), x);
                            }
                            else if (t.IndexOf("Timestamp") != -1)
                            {
                                commandDB.Parameters.AddWithValue("@Parm" + rcol.ToString(), value[rcol]);
                            }
                            else
                            {
                                commandDB.Parameters.AddWithValue("@Parm" + rcol.ToString(), value[rcol].ToString());
                            }
                            // Each pass rewrites the first remaining ? to @ParmN, which pairs the
                            // Nth placeholder with the Nth value. The SQL must therefore contain
                            // exactly one ? per value and no literal ? before them.
                            the_sql = repWild(the_sql, rcol);
                        }

                        commandDB.CommandText = the_sql;
                        commandDB.Connection = conDB;
                        commandDB.ExecuteNonQuery();
                    }
                    // Returns true even when notEqual caused the insert to be skipped.
                    return true;
                }
            }
            catch (Exception e)
            {

            }
            return false;
        }

        /// <summary>
        /// Runs the caller's statement unchanged after making sure the table exists. It returns
        /// false when the check or the statement throws.
        /// </summary>
        public bool updateDB(string query)
        {
            try
            {

                if (existTab())
                {
                    commandDB = new SQLiteCommand();
                    commandDB.Connection = conDB;
                    commandDB.CommandText = query;
                    commandDB.ExecuteNonQuery();
                    return true;
                }
            }
            catch (Exception) { }

            return false;
        }

        /// <summary>
        /// Returns one ArrayList per result row, each holding a FieldColumn per column with the
        /// column name, the value and a row label.
        /// </summary>
        public List<ArrayList> letTable(string fields, string filter)
        {

            int r = -1;

            DataTable dtb = new DataTable();

            List<ArrayList> arrayL = new List<ArrayList>();

            // An empty field list or "*" selects all columns.
            if (fields.Length == 0 || fields == "*")
            {
                fields = "*";
            }
            else
            {
                try
                {
                    char[] Charsc = { ',' };
                    string idFild = (columnTab[0]).nameField;
                    // Removes the first column's name from the requested list and puts it at the
                    // front, so the key is always the first result column. For example, "name,id"
                    // with key id becomes "id,name".
                    fields = String.Join(",", Array.FindAll(fields.Split(Charsc), f => f.Trim() != idFild));
                    fields = idFild + "," + fields;
                }
                catch (Exception) { }
            }

            try
            {
                // filter is appended as is, so it has to include its own WHERE keyword when it
                // filters.
                string query = "SELECT " + fields + " FROM " + tableDB + " " + filter;

                commandDB = new SQLiteCommand();
                commandDB.Connection = conDB;
                commandDB.CommandText = query;
                SQLiteDataAdapter rs = new SQLiteDataAdapter(commandDB);
                rs.Fill(dtb);

                for (int rrow = 0; rrow < dtb.Rows.Count; rrow++)
                {

                    ArrayList field = new ArrayList();

                    object[] objArray = dtb.Rows[rrow].ItemArray;

                    System.Collections.IEnumerator myEnumerator = dtb.Columns.GetEnumerator();

                    // Advances the enumerator once so that Current is the first column. Each later
                    // MoveNext steps along with rcol.
                    myEnumerator.MoveNext();

                    DataColumn[] pk = dtb.PrimaryKey;
                    int offset = 0;
                    // When the filled table has no autoincrement primary key, the row label is a
                    // running counter starting at 0 (first row "0", second "1"). The first column
                    // is added using the enumerator's current column, and the loop then continues
                    // from column 1.
                    if (pk.Length == 0 || !pk[0].AutoIncrement)
                    {
                        r++;
                        FieldColumn fi = new FieldColumn();
                        fi.row = r.ToString();
                        fi.nameField = myEnumerator.Current.ToString();
                        fi.objField = objArray[0];
                        field.Add(fi);

                        offset = 1;
                    }
                    else
                    {
                        try
                        {
                            // If the first value is not a boxed int, the cast throws and the
                            // running counter is used instead.
                            r = (int)objArray[0];
                        }
                        catch (Exception)
                        {
                            r++;
                        }
                    }
                    for (int rcol = offset; rcol < objArray.Length; rcol++)
                    {

                        FieldColumn fi = new FieldColumn();
                        fi.row = r.ToString();
                        myEnumerator.MoveNext();
                        fi.nameField = myEnumerator.Current.ToString();
                        fi.objField = objArray[rcol];

                        field.Add(fi);
                    }
                    arrayL.Add(field);
                }
                rs.Dispose();
                dtb.Dispose();
            }
            catch (Exception) { }

            // Returns whatever rows were collected. A failing query yields an empty list rather
            // than an exception.
            return arrayL;
        }

        /// <summary>
        /// Runs the caller's DELETE text after making sure the table exists. Any failure returns
        /// false.
        /// </summary>
        public bool deleteRowDB(string query)
        {
            try
            {
                if (existTab())
                {
                    commandDB = new SQLiteCommand();
                    commandDB.Connection = conDB;
                    commandDB.CommandText = query;
                    commandDB.ExecuteNonQuery();
                    return true;
                }
            }
            catch (Exception) { }

            return false;
        }

        /// <summary>
        /// Looks up the table by name and type TABLE in the connection schema and creates it from
        /// tableSqlite when it is missing. Returns true when the table exists or was just created,
        /// and false on any error.
        /// </summary>
        private bool existTab()
        {
            try
            {

                bool esist = conDB.GetSchema("Tables", new string[] { null, null, tableDB, "TABLE" }).Rows.Count > 0;
                if (!esist)
                {
                    commandDB = new SQLiteCommand();
                    commandDB.Connection = conDB;
                    commandDB.CommandText = tableSqlite;
                    commandDB.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private string repWild(string sql, int i)
        {
            int p = 0;
            if ((p = sql.IndexOf("?", 0)) != -1)
            {
                sql = sql.Substring(0, p) + "@Parm" + i.ToString() + sql.Substring(p + 1);
            }
            return sql;
        }

    }
}
