/*
 * Maps a list of sample-valued columns onto a MySQL table and runs create, insert, update, delete,
 * drop and select statements against it over one connection. The constructor builds the CREATE
 * TABLE text once. connectDB must then open conDB, because the other methods send their commands
 * through it. insertDB, updateDB and deleteRowDB first call existTab, which creates the table when
 * it is absent; letTable and dropTableDB act on the table as it stands. Each operation replaces
 * the shared commandDB, and insertDB adds its parameters to the command that existTab or its
 * duplicate check left there. Failures come back as false or null, except for column types that
 * defTab rejects.
 */
using solvaZa.objectTTS.Util;
using MySql.Data.MySqlClient;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Data;

namespace solvaZa.objectTTS.DB
{
    public class ManMySql : InterDB
    {
        private int typeDB;
        private string dataBase;
        private string tableDB;
        private string ipServer;
        private string user;
        private string password;
        /// <summary>
        /// Column definitions in table order. The first entry names the primary key, and for the
        /// others only the runtime type of objField picks the SQL type. Every entry, the first
        /// included, needs a non-null objField, because its type is read before the key branch.
        /// </summary>
        private List<FieldColumn> columnTab;
        /// <summary>
        /// Full CREATE TABLE IF NOT EXISTS statement, built once by defTab and run by existTab
        /// whenever the table is missing.
        /// </summary>
        private string tableMySql;

        private const string dbMySql = "CREATE DATABASE  IF NOT EXISTS ";
        private const string dropMySql = "DROP TABLE  ";
        private const string insMySql = "INSERT INTO ";
        private const string upDMySql = "UPDATE ";
        private const string delMySql = "DELETE FROM ";

        Utility util = null;
        Precision precision = null;
        /// <summary>
        /// Numeric format that insertDB passes to decimal.ToString when it rounds doubles; it stays
        /// empty when no Precision is given.
        /// </summary>
        string df = "";
        /// <summary>
        /// Its decimal separator is set to "." before each double is formatted and parsed back, so
        /// the round trip does not depend on the current culture.
        /// </summary>
        NumberFormatInfo nfi = null;

        MySqlConnection conDB = null;
        MySqlConnectionStringBuilder builder = null;
        /// <summary>
        /// Most recent command created by any method; insertDB binds its values onto whatever
        /// command is here when it starts adding parameters.
        /// </summary>
        MySqlCommand commandDB = null;

        public ManMySql(string edataBase, string etabDB, List<FieldColumn> colTab, string eipServer, string euser, string epassword, Precision eprecision)
        {
            dataBase = edataBase;
            tableDB = etabDB;
            ipServer = eipServer;
            user = euser;
            password = epassword;
            columnTab = colTab;
            precision = eprecision;
            util = new Utility();
            if (precision != null)
            {
                df = util.formatDec(precision.precision, precision.nDecimal);
            }
            nfi = new NumberFormatInfo();
            // defTab runs here, so an unsupported column type surfaces as NotSupportedException
            // from the constructor.
            defTab();
        }

        private void defTab()
        {
            // Without a given Precision, a freshly created one supplies the VARCHAR size and the
            // DOUBLE precision and decimals.
            Precision precision = this.precision ?? new Precision();
            string key = "";
            tableMySql = "CREATE TABLE IF NOT EXISTS " + tableDB + " ( ";
            for (int c = 0; c < columnTab.Count; c++)
            {
                FieldColumn fc = columnTab[c];
                string cl = fc.objField.GetType().ToString();
                // The first column always becomes an auto-increment unsigned integer key, whatever
                // the type of its sample value.
                if (c == 0)
                {
                    key = fc.nameField;
                    tableMySql = tableMySql + fc.nameField + " INTEGER UNSIGNED NOT NULL AUTO_INCREMENT,";
                }
                else
                {
                    tableMySql = tableMySql + fc.nameField + " ";
                    // Types are matched by substring of the full type name, checked in this order:
                    // Int32, then String, then Double, then Timestamp.
                    if (cl.IndexOf("Int32") != -1)
                    {
                        tableMySql += " INTEGER UNSIGNED NOT NULL,";
                    }
                    else if (cl.IndexOf("String") != -1)
                    {
                        tableMySql = tableMySql + "VARCHAR(" + precision.size.ToString() + "),";
                    }
                    else if (cl.IndexOf("Double") != -1)
                    {
                        tableMySql = tableMySql + "DOUBLE(" + precision.precision.ToString() + "," + precision.nDecimal.ToString() + "),";
                    }
                    else if (cl.IndexOf("Timestamp") != -1)
                    {
                        tableMySql += "TIMESTAMP DEFAULT CURRENT_TIMESTAMP,";
                    }
                    else
                    {
                        throw new NotSupportedException();
                    }
                }
            }
            // The key constraint closes the list and absorbs the last column's trailing comma. For
            // example, table t with id, name (string) and price (double), size 50, precision 10
            // and 2 decimals gives "CREATE TABLE IF NOT EXISTS t ( id INTEGER UNSIGNED NOT NULL
            // AUTO_INCREMENT,name VARCHAR(50),price DOUBLE(10,2),PRIMARY KEY(id)) ENGINE =
            // InnoDB".
            tableMySql = tableMySql + "PRIMARY KEY(" + key + ")) ENGINE = InnoDB";
        }

        // open connection to database
        public bool connectDB()
        {
            // Any failure, whether in building the string or in Open, returns false, and conDB may
            // then hold a connection that is not open.
            try
            {
                builder = new MySqlConnectionStringBuilder();
                builder.Server = ipServer;
                builder.Database = dataBase;
                builder.UserID = user;
                builder.Password = password;

                conDB = new MySqlConnection(builder.ConnectionString);
                conDB.Open();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        //close connection
        public bool cloDB()
        {
            try
            {
                // Returns true only when this call closed an open connection. A connection that is
                // not open gives false, and so does a null conDB, whose NullReferenceException is
                // caught.
                if (conDB.State == ConnectionState.Open)
                {
                    conDB.Close();
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        public bool dropTableDB()
        {
            try
            {
                // There is no existTab call here, so a missing table makes DROP fail and the
                // method returns false.
                commandDB = new MySqlCommand();
                commandDB.Connection = conDB;
                commandDB.CommandText = dropMySql + tableDB;
                commandDB.ExecuteNonQuery();
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        // add row in tables database
        public bool insertDB(string field, ArrayList value, bool notEqual, string filter)
        {
            try
            {
                if (existTab())
                {
                    string sql = "";
                    bool act = true;
                    // Duplicate check: filter is raw SQL placed after WHERE. Any matching row
                    // cancels the insert, but the method still returns true.
                    if (notEqual)
                    {
                        sql = "SELECT * FROM " + tableDB + " WHERE " + filter;
                        commandDB = new MySqlCommand();
                        commandDB.Connection = conDB;
                        commandDB.CommandText = sql;
                        MySqlDataReader dataR = commandDB.ExecuteReader();
                        act = !dataR.Read();
                        dataR.Close();
                    }
                    if (act)
                    {
                        // field must supply the column list and a VALUES clause with one ? per
                        // value, e.g. " (name,price) VALUES (?,?)". Values bind in list order to
                        // the placeholders from left to right.
                        sql = insMySql + tableDB + field;
                        for (int index = 0; index < value.Count; index++)
                        {
                            string sType = value[index].GetType().ToString();
                            if (sType.IndexOf("Int32") != -1)
                            {
                                // Parameters land on the command left by existTab or by the
                                // duplicate check, which is why existTab clears its own parameters
                                // beforehand.
                                commandDB.Parameters.AddWithValue("@Parm" + index.ToString(), (int)value[index]);
                            }
                            else if (sType.IndexOf("Double") != -1)
                            {
                                nfi.NumberDecimalSeparator = ".";
                                // Doubles are rounded by formatting them through df and parsing
                                // the text back. With a format of "0.00", 3.14159 becomes "3.14"
                                // and then 3.14.
                                double dValue = Convert.ToDouble(Convert.ToDecimal(value[index]).ToString(df, nfi), nfi);
                                commandDB.Parameters.AddWithValue("@Parm" + index.ToString(), dValue);
                            }
                            else if (sType.IndexOf("Timestamp") != -1)
                            {
                                commandDB.Parameters.AddWithValue("@Parm" + index.ToString(), value[index]);
                            }
                            else
                            {
                                // Any other type, strings included, is bound as its ToString text.
                                // A null entry throws here, and the insert returns false.
                                commandDB.Parameters.AddWithValue("@Parm" + index.ToString(), value[index].ToString());
                            }
                            // Each pass swaps the first remaining ? for @ParmN. With " (a,b)
                            // VALUES (?,?)", index 0 gives "(@Parm0,?)" and index 1 gives
                            // "(@Parm0,@Parm1)".
                            sql = repWild(sql, index);
                        }

                        commandDB.CommandText = sql;
                        commandDB.Connection = conDB;

                        commandDB.ExecuteNonQuery();
                    }
                    // true means the table check passed, whether the row was added or skipped as a
                    // duplicate.
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        // update rows in tables database
        public bool updateDB(string query)
        {
            try
            {
                // query is complete SQL and runs as given. The table is created first if missing,
                // so an update on a new table simply affects no rows.
                if (existTab())
                {
                    commandDB = new MySqlCommand();
                    commandDB.Connection = conDB;
                    commandDB.CommandText = query;
                    commandDB.ExecuteNonQuery();
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        //let tables database
        public List<ArrayList> letTable(string fields, string filter)
        {
            int iRow = -1;
            DataTable dataT = new DataTable();
            List<ArrayList> contT = new List<ArrayList>();

            // fields must not be null, because Length is read outside any try.
            if (fields.Length == 0 || fields == "*")
            {
                fields = "*";
            }
            else
            {
                try
                {
                    char[] trimChar = { ',' };
                    string pKey = columnTab[0].nameField;
                    // The key column is removed wherever it appears and then put first. For
                    // example, key id and "name, id ,price" split into "name", " id ", "price";
                    // the middle entry is dropped, giving "id,name,price".
                    fields = String.Join(",", Array.FindAll(fields.Split(trimChar), f => f.Trim() != pKey));
                    fields = pKey + "," + fields;
                }
                catch (Exception)
                {
                }
            }

            try
            {
                // filter is appended verbatim, so it carries its own WHERE or ORDER BY keyword. No
                // table is created on this path, so a missing table makes the method return null.
                string sql = "SELECT " + fields + " FROM " + tableDB + " " + filter;

                commandDB = new MySqlCommand();
                commandDB.Connection = conDB;
                commandDB.CommandText = sql;
                MySqlDataAdapter dataA = new MySqlDataAdapter(commandDB);

                dataA.Fill(dataT);
                for (int r = 0; r < dataT.Rows.Count; r++)
                {
                    ArrayList row = new ArrayList();
                    object[] obs = dataT.Rows[r].ItemArray;
                    IEnumerator colT = dataT.Columns.GetEnumerator();
                    colT.MoveNext();

                    DataColumn[] pKey = dataT.PrimaryKey;
                    int iOb = 0;
                    // When the filled table reports no auto-increment key, rows are labelled 0, 1,
                    // 2 and so on in read order, and column 0 is added to the row here. Otherwise
                    // the first column's value labels the row.
                    if (pKey.Length == 0 || !pKey[0].AutoIncrement)
                    {
                        iRow++;
                        FieldColumn ds = new FieldColumn();
                        ds.row = iRow.ToString();
                        ds.nameField = colT.Current.ToString();
                        ds.objField = obs[0];
                        row.Add(ds);
                        iOb = 1;
                    }
                    else
                    {
                        try
                        {
                            // If the first value is not a boxed int, the label falls back to the
                            // next counter value.
                            iRow = (int)obs[0];
                        }
                        catch (Exception)
                        {
                            iRow++;
                        }
                    }
                    for (int c = iOb; c < obs.Length; c++)
                    {
                        FieldColumn ds = new FieldColumn();
                        ds.row = iRow.ToString();
                        colT.MoveNext();
                        ds.nameField = colT.Current.ToString();
                        ds.objField = obs[c];
                        row.Add(ds);
                    }
                    contT.Add(row);
                }
                // An empty result gives an empty list; any failure in the query or in building
                // rows gives null.
                dataA.Dispose();
                dataT.Dispose();
            }
            catch (Exception)
            {
                return null;
            }
            return contT;
        }

        // delete row in database
        public bool deleteRowDB(string query)
        {
            try
            {
                if (existTab())
                {
                    commandDB = new MySqlCommand();
                    commandDB.Connection = conDB;
                    commandDB.CommandText = query;
                    commandDB.ExecuteNonQuery();
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        //verify existence of table
        private bool existTab()
        {
            try
            {
                // Counts the rows in information_schema.tables that match this schema and table
                // name, with both names bound as parameters.
                string sql = "SELECT COUNT(*) FROM information_schema.tables WHERE table_schema = ";
                sql += "@schemaName AND table_name = @tableName";

                commandDB = new MySqlCommand();
                commandDB.Connection = conDB;
                commandDB.CommandText = sql;
                commandDB.Parameters.AddWithValue("@schemaName", dataBase);
                commandDB.Parameters.AddWithValue("@tableName", tableDB);
                int exTable = Convert.ToInt32(commandDB.ExecuteScalar());
                // Cleared because insertDB adds its values to this same command when the table
                // already exists; otherwise @schemaName and @tableName would ride along.
                commandDB.Parameters.Clear();
                // On a count of zero the stored CREATE TABLE text runs. true means the table
                // existed or was just created.
                if (exTable == 0)
                {
                    commandDB = new MySqlCommand();
                    commandDB.Connection = conDB;
                    commandDB.CommandText = tableMySql;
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
            int r;
            if ((r = sql.IndexOf("?", 0)) != -1)
            {
                sql = sql.Substring(0, r) + "@Parm" + i.ToString() + sql.Substring(r + 1);
            }
            return sql;
        }
    }
}
