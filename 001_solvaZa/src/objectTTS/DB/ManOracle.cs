/*
 * Maps a list of sample-valued columns onto an Oracle table and runs create, insert, update,
 * delete, drop and select statements against it over one connection. The constructor builds the
 * CREATE TABLE and CREATE SEQUENCE texts, then writes a tnsnames.ora entry named after dataBase,
 * which connectDB uses as its data source. insertDB, updateDB and deleteRowDB first call existTab,
 * which probes the table and, if the probe fails, creates the table and its key sequence. insertDB
 * then fills the key from that sequence. Every operation replaces the shared commandDB, and
 * insertDB adds its parameters to whatever command was left there. Failures come back as false or
 * null, except for column types that defTab rejects.
 */
using solvaZa.objectTTS.Util;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;


namespace solvaZa.objectTTS.DB
{
    public class ManOracle : InterDB
    {
        private int typeDB;
        private string dataBase;
        private string tableDB;
        private string ipServer;
        private string user;
        private string password;
        /// <summary>
        /// Column definitions in table order. The first entry names the key, and for the others the
        /// runtime type of objField picks the SQL type. Every objField, the first included, must be
        /// non-null.
        /// </summary>
        private List<FieldColumn> columnTab;
        /// <summary>
        /// CREATE TABLE text built by defTab. It has no IF NOT EXISTS, so existTab runs it only
        /// after its probe query fails.
        /// </summary>
        private string tableOracle;
        /// <summary>
        /// Sequence name of the form table_key_seq, e.g. t_id_seq. insertDB draws keys from it, and
        /// dropTableDB drops it together with the table.
        /// </summary>
        private string nameSeq;
        /// <summary>
        /// CREATE SEQUENCE statement starting at 1 with step 1; existTab runs it right after
        /// creating the table.
        /// </summary>
        private string seqOracle;
        /// <summary>
        /// Name of the first column, which insertDB splices in at the head of every insert column
        /// list.
        /// </summary>
        private string primKey;

        private const string dropOracle = "DROP TABLE ";
        private const string dropSOracle = "DROP SEQUENCE ";
        private const string createSOracle = "CREATE SEQUENCE ";
        private const string insOracle = "INSERT INTO ";
        private const string upOracle = "UPDATE ";
        private const string delOracle = "DELETE FROM ";

        Utility util = null;
        Precision precision = null;
        string df = "";
        NumberFormatInfo nfi = null;

        OracleConnection conDB = null;
        OracleConnectionStringBuilder builder = null;
        OracleCommand commandDB = null;
        /// <summary>
        /// Line fragments of the tnsnames.ora entry that manConfigNET assembles, with the host and
        /// service name inserted between them.
        /// </summary>
        string[] ora = { " =", " (DESCRIPTION =", "  (ADDRESS = (PROTOCOL = TCP)(HOST = ", "localhost", ")(PORT = 1521))", "  (CONNECT_DATA =", "   (SERVER = DEDICATED)", "   (SERVICE_NAME = ", "XE", ")", "  )", " )" };

        public ManOracle(string edataBase, string etabDB, List<FieldColumn> colTab, string eipServer, string euser, string epassword, Precision eprecision)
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
            // defTab runs before manConfigNET, so an unsupported column type throws before any
            // file is read or written.
            defTab();
            manConfigNET();
        }

        private void defTab()
        {
            // Without a given Precision, a freshly created one supplies the VARCHAR size and the
            // NUMBER precision and scale.
            Precision precision = this.precision ?? new Precision();
            tableOracle = "CREATE TABLE " + tableDB + " (";
            for (int c = 0; c < columnTab.Count; c++)
            {
                FieldColumn fc = columnTab[c];
                string cl = fc.objField.GetType().ToString();
                // The first column always becomes an INT primary key, whatever its sample type,
                // and it also names the sequence that feeds it.
                if (c == 0)
                {
                    primKey = fc.nameField;
                    tableOracle = tableOracle + fc.nameField + " INT NOT NULL PRIMARY KEY,";
                    nameSeq = tableDB + "_" + fc.nameField + "_seq";
                    seqOracle = createSOracle + nameSeq + " start with 1 increment by 1";
                }
                else
                {
                    tableOracle = tableOracle + fc.nameField + " ";
                    // Types are matched by substring of the full type name in this order: Int32
                    // maps to INT, String to VARCHAR(size), Double to NUMBER(precision,nDecimal),
                    // and Timestamp to TIMESTAMP with the current time as default.
                    if (cl.IndexOf("Int32") != -1)
                    {
                        tableOracle += "INT,";
                    }
                    else if (cl.IndexOf("String") != -1)
                    {
                        tableOracle = tableOracle + "VARCHAR(" + precision.size.ToString() + "),";
                    }
                    else if (cl.IndexOf("Double") != -1)
                    {
                        tableOracle = tableOracle + "NUMBER(" + precision.precision.ToString() + "," + precision.nDecimal.ToString() + "),";
                    }
                    else if (cl.IndexOf("Timestamp") != -1)
                    {
                        tableOracle += "TIMESTAMP DEFAULT CURRENT_TIMESTAMP,";
                    }
                    else
                    {
                        throw new NotSupportedException();
                    }
                }
            }
            // Drops the last column's trailing comma and closes the list. For example, t with id,
            // name (string) and price (double), size 50, precision 10 and 2 decimals gives "CREATE
            // TABLE t (id INT NOT NULL PRIMARY KEY,name VARCHAR(50),price NUMBER(10,2))".
            tableOracle = tableOracle.Substring(0, tableOracle.Length - 1) + ")";
        }

        // open connection to database
        public bool connectDB()
        {
            try
            {
                builder = new OracleConnectionStringBuilder();
                // DataSource takes the database name as a TNS alias, the same name manConfigNET
                // writes its entry under. ipServer reaches the connection only through that entry.
                builder.DataSource = dataBase;
                builder.UserID = user;
                builder.Password = password;
                // The timeout is in seconds. Any failure in building or opening the connection
                // returns false.
                builder.ConnectionTimeout = 30;

                conDB = new OracleConnection(builder.ConnectionString);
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
                // not open gives false, and so does a null conDB, whose exception is caught.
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
            // The table and the sequence are dropped independently and each failure is ignored, so
            // the method returns true even when neither existed.
            try
            {
                commandDB = new OracleCommand();
                commandDB.Connection = conDB;
                commandDB.CommandText = dropOracle + tableDB;
                commandDB.ExecuteNonQuery();
            }
            catch (Exception)
            {
            }
            try
            {
                commandDB = new OracleCommand();
                commandDB.Connection = conDB;
                commandDB.CommandText = dropSOracle + nameSeq;
                commandDB.ExecuteNonQuery();
            }
            catch (Exception)
            {
            }
            return true;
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
                    // Duplicate check: filter is raw SQL placed after WHERE. A matching row
                    // cancels the insert, but the method still returns true.
                    if (notEqual)
                    {
                        sql = "SELECT * FROM " + tableDB + " WHERE " + filter;
                        commandDB = new OracleCommand();
                        commandDB.Connection = conDB;
                        commandDB.CommandText = sql;
                        OracleDataReader dataR = commandDB.ExecuteReader();
                        act = !dataR.Read();
                        dataR.Close();
                    }
                    if (act)
                    {
                        // field must begin with two characters before the column list, e.g. "
                        // (name,price) VALUES (?,?)". Substring(2) drops " (" so the key column
                        // can be spliced in, giving "INSERT INTO t (id,name,price) VALUES (?,?)".
                        // A field shorter than two characters throws, and the method returns
                        // false.
                        sql = insOracle + tableDB + " (" + primKey + "," + field.Substring(2);
                        int r;
                        if ((r = sql.IndexOf("(?")) != -1)
                        {
                            // Every "(?" gains the sequence call, so the example becomes "VALUES
                            // (t_id_seq.nextval,?,?)". A values list written as "( ?" gets no key
                            // value.
                            sql = sql.Replace("(?", "(" + nameSeq + ".nextval,?");
                        }

                        for (int index = 0; index < value.Count; index++)
                        {
                            string sType = value[index].GetType().ToString();
                            if (sType.IndexOf("Int32") != -1)
                            {
                                // Parameters are named Parm0, Parm1 and so on, while the text uses
                                // :Parm0, :Parm1 and so on. OracleCommand binds by position unless
                                // BindByName is set, so values match the placeholders in numbering
                                // order.
                                commandDB.Parameters.Add(AddWithValue("Parm" + index.ToString(), (int)value[index]));
                            }
                            else if (sType.IndexOf("Double") != -1)
                            {
                                nfi.NumberDecimalSeparator = ".";
                                // Doubles are rounded by formatting through df with a "."
                                // separator and parsing the text back. With a format of "0.00",
                                // 3.14159 is stored as 3.14.
                                double dValue = Convert.ToDouble(Convert.ToDecimal(value[index]).ToString(df, nfi), nfi);
                                commandDB.Parameters.Add(AddWithValue("Parm" + index.ToString(), dValue));
                            }
                            else if (sType.IndexOf("Timestamp") != -1)
                            {
                                commandDB.Parameters.Add(AddWithValue("Parm" + index.ToString(), value[index]));
                            }
                            else
                            {
                                // Any other type, strings included, is bound as its ToString text.
                                // A null entry throws, and the insert returns false.
                                commandDB.Parameters.Add(AddWithValue("Parm" + index.ToString(), value[index].ToString()));
                            }
                            // Replaces the first remaining ? with :ParmN, so the example ends as
                            // "VALUES (t_id_seq.nextval,:Parm0,:Parm1)".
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
                // query is complete SQL and runs as given. On a newly created table it simply
                // affects no rows.
                if (existTab())
                {
                    commandDB = new OracleCommand();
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
                    // The key column is removed wherever it appears and then put first. Key id and
                    // "name, id ,price" give "id,name,price".
                    fields = String.Join(",", Array.FindAll(fields.Split(trimChar), f => f.Trim() != pKey));
                    fields = pKey + "," + fields;
                }
                catch (Exception)
                {
                }
            }

            try
            {
                // filter is appended verbatim with its own keyword. No table or sequence is
                // created on this path, so a missing table returns null.
                string sql = "SELECT " + fields + " FROM " + tableDB + " " + filter;
                commandDB = new OracleCommand();
                commandDB.Connection = conDB;
                commandDB.CommandText = sql;
                OracleDataAdapter dataA = new OracleDataAdapter(commandDB);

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
                    // 2 and so on in read order, and column 0 is added here. Otherwise the first
                    // value, cast to int, labels the row.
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
                dataA.Dispose();
                dataT.Dispose();
            }
            catch (Exception)
            {
                // Any failure in the query or in building rows gives null; an empty result gives
                // an empty list.
                return null;
            }
            return contT;
        }

        // delete row in database
        public bool deleteRowDB(string query)
        {
            try
            {
                // query is complete SQL and runs as given, after the table and sequence are
                // created if the probe fails.
                if (existTab())
                {
                    commandDB = new OracleCommand();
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
                // Probe query: any exception it raises is treated as an absent table.
                string sql = string.Format("SELECT COUNT(*) FROM " + tableDB);

                commandDB = new OracleCommand();
                commandDB.Connection = conDB;
                commandDB.CommandText = sql;
                bool createTab = false;
                try
                {
                    commandDB.ExecuteScalar();
                }
                catch (Exception)
                {
                    createTab = true;
                }
                // The sequence is created right after the table. If either statement throws, the
                // method returns false.
                if (createTab)
                {
                    commandDB = new OracleCommand();
                    commandDB.Connection = conDB;
                    commandDB.CommandText = tableOracle;
                    commandDB.ExecuteNonQuery();

                    commandDB = new OracleCommand();
                    commandDB.Connection = conDB;
                    commandDB.CommandText = seqOracle;
                    commandDB.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Replaces only the first ? with :Parm followed by i; the Oracle client expects a colon
        /// before each named placeholder.
        /// </summary>
        private string repWild(string sql, int i)
        {
            int r;
            if ((r = sql.IndexOf("?", 0)) != -1)
            {
                sql = sql.Substring(0, r) + ":Parm" + i.ToString() + sql.Substring(r + 1);
            }
            return sql;
        }

        /// <summary>
        /// Builds a parameter from the current commandDB without attaching it; insertDB adds it to
        /// that same command's Parameters.
        /// </summary>
        private OracleParameter AddWithValue(string parm, object value)
        {
            OracleParameter op = commandDB.CreateParameter();
            op.ParameterName = parm;
            op.Value = value;
            return op;
        }

        /// <summary>
        /// Finds the TNS_ADMIN setting in the runtime's machine.config and, when a folder is found,
        /// writes an entry for this database to tnsnames.ora there. It runs on every construction.
        /// </summary>
        private void manConfigNET()
        {
            // GetRuntimeDirectory returns a path ending in a directory separator, so the relative
            // path is appended directly.
            string file = System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory() + "CONFIG\\machine.config";
            ArrayList arr = util.readFile(file, false);
            string tnsFile = "";
            for (int c = 0; c < arr.Count; c++)
            {
                string str = (string)arr[c];
                // Only the first line that mentions TNS_ADMIN is examined; the loop stops there
                // even if no path comes out of it.
                if (str.IndexOf("TNS_ADMIN") != -1)
                {
                    int pos = str.IndexOf("value");
                    if (pos != -1)
                    {
                        pos = str.IndexOf("\"", pos);
                        if (pos != -1)
                        {
                            // Takes the text between the first quote after "value" and the next
                            // quote. For example, value="D:\tns" gives D:\tns\tnsnames.ora.
                            tnsFile = str.Substring(pos + 1);
                            pos = tnsFile.IndexOf("\"");
                            if (pos != -1)
                            {
                                tnsFile = tnsFile.Substring(0, pos) + "\\tnsnames.ora";
                            }
                        }
                    }
                    break;
                }
            }
            if (tnsFile.Length > 0)
            {
                // The entry's alias and SERVICE_NAME are both dataBase, and HOST is ipServer.
                // dataBase ORCL with host dbhost gives lines beginning "ORCL =", " (DESCRIPTION ="
                // and "(HOST = dbhost)", joined with CRLF.
                string tnsEntry = dataBase;

                tnsEntry += ora[0] + "\r\n";
                tnsEntry += ora[1] + "\r\n";
                tnsEntry += ora[2] + ipServer + ora[4] + "\r\n";
                tnsEntry += ora[5] + "\r\n";
                tnsEntry += ora[6] + "\r\n";
                tnsEntry += ora[7] + dataBase + ora[9] + "\r\n";
                tnsEntry += ora[10] + "\r\n";
                tnsEntry += ora[11] + "\r\n";

                util.writeFile(tnsEntry, tnsFile);
            }
        }
    }
}
