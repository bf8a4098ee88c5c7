/*
 * Picks a database-specific manager from a numeric type code and forwards each operation to it by
 * reflection, looking the method up by name on the manager's runtime type. Before forwarding, it
 * turns FieldColumn lists and key pairs into SQL text and arguments. insertDB builds a column list
 * with ? placeholders plus a WHERE filter over all values. updateDB and deleteRowDB build whole
 * statements with quoted strings and invariant-culture numbers, and letTable joins column names.
 * The boolean calls store their result in the static stateDB, which every instance shares. Small
 * settings classes at the end carry precision defaults and connection values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using solvaZa.objectTTS.Util;

namespace solvaZa.objectTTS.DB
{
    /// <summary>
    ///     ObjectDB - this class is used to define the database and its method.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class ObjectDB : IObjectDB
    {
        /// <summary>
        /// Type codes passed to the constructors. A code with no case in buildDB, such as typeDB2i5
        /// or typeAbas, leaves manDB null, so reading its type throws and stateDB becomes false.
        /// </summary>
        public const int typeMySql = 0,
            typeSqlServer = 1,
            typeDB2 = 2,
            typeDB2i5 = 3,
            typeOracle = 4,
            typeMsAccess = 5,
            typeSybase = 6,
            typeAbas = 7,
            typeSqlite = 8,
            typePostgreSQL = 9,
            typeHANA = 10;

        /// <summary>
        /// Static, so the latest result from any instance is what every instance sees.
        /// </summary>
        public static bool stateDB;
        private int typeDB;
        private string dataBase;
        private string tableDB;
        private string ipServer;
        private string user;
        private string password;
        private List<FieldColumn> columnTab;
        private Utility util = null;
        /// <summary>
        /// Manager chosen by buildDB. It is held as object because its methods are only reached
        /// through reflection.
        /// </summary>
        public object manDB = null;
        /// <summary>
        /// Runtime type of manDB, used to find each forwarded method by name.
        /// </summary>
        private Type clmanDB = null;
        private Precision precision = null;
        /// <summary>
        /// Used with nfi by insertDB to round doubles in the duplicate filter, using the same
        /// conversion ManSqlite applies to the inserted values.
        /// </summary>
        private string df = "";
        private NumberFormatInfo nfi = null;

        /// <summary>
        /// Define the ObjectDB 
        /// </summary>
        /// <param name="etypeDB">type database</param>
        /// <param name="edataBase">database</param>
        /// <param name="etabDB">database table</param>
        /// <param name="colTab">database column table</param>
        /// <param name="eipServer">IP Address</param>
        /// <param name="eprecision">Precision of the database fields</param>
        public ObjectDB(int etypeDB, string edataBase, string etabDB,
            List<FieldColumn> colTab, string eipServer, Precision eprecision)
        {
            typeDB = etypeDB;
            dataBase = edataBase;
            tableDB = etabDB;
            ipServer = eipServer;
            // This overload connects with an empty user and password.
            user = "";
            password = "";
            columnTab = colTab;
            precision = eprecision;
            buildDB();
        }

        /// <summary>
        /// Define the ObjectDB 
        /// </summary>
        /// <param name="etypeDB">type database</param>
        /// <param name="edataBase">database</param>
        /// <param name="etabDB">database table</param>
        /// <param name="colTab">database column table</param>
        /// <param name="eipServer">IP Address</param>
        /// <param name="euser">User-id to connect</param>
        /// <param name="epassword">Password to connect</param>
        /// <param name="eprecision">Precision of the database fields</param>
        public ObjectDB(int etypeDB, string edataBase, string etabDB, List<FieldColumn> colTab,
            string eipServer, string euser, string epassword, Precision eprecision)
        {
            typeDB = etypeDB;
            dataBase = edataBase;
            tableDB = etabDB;
            ipServer = eipServer;
            user = euser;
            password = epassword;
            columnTab = colTab;
            precision = eprecision;
            buildDB();
        }

        /// <summary>
        /// Creates the manager only when SignalState.isFlsecur returns true. Otherwise it calls
        /// SignalState.msgBox and leaves manDB and clmanDB null.
        /// </summary>
        private void buildDB()
        {
            util = new Utility();
            if (precision != null) { df = util.formatDec(precision.precision, precision.nDecimal); }
            nfi = new NumberFormatInfo();
            if (SignalState.isFlsecur())
            {
                try
                {
                    switch (typeDB)
                    {
                        case typeSqlServer:
                            manDB = new ManSqlServer(dataBase, tableDB, columnTab, ipServer, user, password, precision);
                            break;

                        case typeMsAccess:
                            manDB = new ManMSAccess(dataBase, tableDB, columnTab, ipServer, user, password, precision);
                            break;

                        case typeMySql:
                            manDB = new ManMySql(dataBase, tableDB, columnTab, ipServer, user, password, precision);
                            break;

                        case typeSqlite:
                            manDB = new ManSqlite(dataBase, tableDB, columnTab, ipServer, user, password, precision);
                            break;

                        case typeOracle:
                            manDB = new ManOracle(dataBase, tableDB, columnTab, ipServer, user, password, precision);
                            break;

                        case typeDB2:
                            manDB = new ManDB2(dataBase, tableDB, columnTab, ipServer, user, password, precision);
                            break;

                        case typeSybase:
                            manDB = new ManSybase(dataBase, tableDB, columnTab, ipServer, user, password, precision);
                            break;

                        case typePostgreSQL:
                            manDB = new ManPostgreSQL(dataBase, tableDB, columnTab, ipServer, user, password, precision);
                            break;

                        case typeHANA:
                            manDB = new ManHANA(dataBase, tableDB, columnTab, ipServer, user, password, precision);
                            break;
                    }
                    // Throws when no case matched, because manDB is still null. The catch then
                    // records stateDB as false.
                    clmanDB = manDB.GetType();
                }
                catch (Exception)
                {
                    stateDB = false;
                }
            }
            else
            {
                SignalState.msgBox();
            }
        }

        /// <summary>
        /// Connect database
        /// </summary>
        /// <returns></returns>
        public bool conDB()
        {
            // GetMethod finds the public method by its exact name, so every manager class needs
            // methods named connectDB, cloDB, dropTableDB, insertDB, updateDB, letTable and
            // deleteRowDB.
            stateDB = (bool)clmanDB.GetMethod("connectDB").Invoke(manDB, null);
            return stateDB;
        }

        /// <summary>
        /// Close database
        /// </summary>
        /// <returns></returns>
        public bool cloDB()
        {
            stateDB = (bool)clmanDB.GetMethod("cloDB").Invoke(manDB, null);
            return stateDB;
        }

        /// <summary>
        /// drop database table
        /// </summary>
        /// <returns></returns>
        public bool dropTableDB()
        {
            stateDB = (bool)clmanDB.GetMethod("dropTableDB").Invoke(manDB, null);
            return stateDB;
        }

        /// <summary>
        /// Insert the value to database
        /// </summary>
        /// <param name="field">field of database</param>
        /// <param name="notEqual">if true check if values is not present</param>
        /// <returns></returns>
        public bool insertDB(List<FieldColumn> field, bool notEqual)
        {
            // Builds the manager's three insertDB arguments: the column and placeholder text, the
            // values in column order, and a WHERE filter for the duplicate check.
            ArrayList value = new ArrayList();
            // Starts with " (" so that the text can be appended directly after the table name.
            string columns = " (";
            string values = "";
            string filter = ""; // Variabile aggiunta per il filtro WHERE

            try
            {
                // Costruzione della stringa colonne e valori
                for (int rcol = 0; rcol < field.Count; rcol++)
                {
                    columns = columns + field[rcol].nameField + ",";
                    values += "?,";

                    value.Add(field[rcol].objField);

                    // Gestione del filtro WHERE (inizio aggiunta)
                    string t = field[rcol].objField.GetType().ToString();
                    // Each value also adds a "name = value" term to the filter. Strings and
                    // Timestamps are single-quoted with inner quotes doubled, Int32 is written
                    // bare, and other types add no term.
                    if (t.IndexOf("String") != -1)
                    {
                        filter += field[rcol].nameField + " = '" + field[rcol].objField?.ToString()?.Replace("'", "''") + "' AND ";
                    }
                    else if (t.IndexOf("Double") != -1)
                    {
                        nfi.NumberDecimalSeparator = ".";
                        // The double is rounded through df and written with a '.' separator, so
                        // the filter compares against the same rounded value that gets stored.
                        double d = Convert.ToDouble(Convert.ToDecimal(field[rcol].objField).ToString(df, nfi), nfi);
                        filter += field[rcol].nameField + " = " + d.ToString(nfi) + " AND ";
                    }
                    else if (t.IndexOf("Int32") != -1)
                    {
                        filter += field[rcol].nameField + " = " + field[rcol].objField?.ToString() + " AND ";
                    }
                    else if (t.IndexOf("Timestamp") != -1)
                    {
                        filter += field[rcol].nameField + " = '" + field[rcol].objField?.ToString()?.Replace("'", "''") + "' AND ";
                    }
                    // Gestione del filtro WHERE (fine aggiunta)
                }

                // columns always starts with " (", so this test always passes. An empty field list
                // instead makes the Substring on values throw, and the catch clears columns and
                // filter.
                if (columns.Length > 0)
                {
                    values = values.Substring(0, values.Length - 1);
                    // For example, name "a'b" (string) and qty 3 (int) give " (name,qty) VALUES
                    // (?,?)" and the filter "name = 'a''b' AND qty = 3" once the last " AND " is
                    // cut off.
                    columns = columns.Substring(0, columns.Length - 1) + ") VALUES (" + values + ")";

                    // Gestione del filtro WHERE (inizio aggiunta)
                    int lastAnd = filter.LastIndexOf(" AND ");
                    if (lastAnd != -1) filter = filter.Substring(0, lastAnd);
                    // Gestione del filtro WHERE (fine aggiunta)
                }
            }
            catch (Exception e)
            {
                // A null objField also lands here, because GetType throws. The manager then
                // receives empty column text.
                columns = "";
                filter = "";
            }

            // Aggiornato per passare il filtro WHERE
            object[] par = new object[] { columns, value, notEqual, filter };

            // Richiama il metodo appropriato in base al database attivo (SQLite, MSSQL, ecc.)
            stateDB = (bool)clmanDB.GetMethod("insertDB").Invoke(manDB, par);

            // This is the manager's own result. For ManSqlite it is true even when notEqual
            // skipped the insert.
            return stateDB;
        }

        /// <summary>
        /// Update the database
        /// </summary>
        /// <param name="field">field column and value to be updated </param>
        /// <param name="key">field column and value to set the filter</param>
        /// <returns></returns>
        public bool updateDB(FieldColumn field, FieldColumn key)
        {
            // Builds one "UPDATE table SET name = value WHERE key = value" statement for a single
            // column. Strings are quoted with inner quotes doubled, and other values are written
            // in invariant culture, so 2.5 is written 2.5 whatever the local separator.
            string setValue = "", keyValue = "";

            string t = field.objField.GetType().ToString();
            if (t.IndexOf("String") != -1)
            {
                setValue = "'" + field.objField?.ToString()?.Replace("'", "''") + "'";
            }
            else
            {
                setValue = Convert.ToString(field.objField, CultureInfo.InvariantCulture);
            }

            string t1 = key.objField.GetType().ToString();
            if (t1.IndexOf("String") != -1)
            {
                keyValue = "'" + key.objField?.ToString()?.Replace("'", "''") + "'";
            }
            else
            {
                keyValue = Convert.ToString(key.objField, CultureInfo.InvariantCulture);
            }


            // For example, field price 2.5 and key id 7 give "UPDATE t SET price = 2.5 WHERE id =
            // 7".
            string query = "UPDATE " + tableDB + " SET " + field.nameField + " = " + setValue + " WHERE " + key.nameField + " = " + keyValue;

            object[] par = new object[] { query };

            stateDB = (bool)clmanDB.GetMethod("updateDB").Invoke(manDB, par);

            return stateDB;
        }

        /// <summary>
        /// Return the table filtered
        /// </summary>
        /// <param name="fields">fields to retrieve</param>
        /// <param name="filter">filtering condition</param>
        /// <returns></returns>
        public List<ArrayList> letTable(List<string> fields, string filter)
        {

            // Joins the requested names with commas. A null or empty list leaves cols empty, which
            // ManSqlite treats as "*".
            string cols = "";

            try
            {
                if (fields != null)
                {
                    string col = "";
                    for (int rcol = 0; rcol < fields.Count; rcol++)
                    {
                        col = col + fields[rcol] + ",";
                    }

                    if (col.Length > 0)
                    {
                        cols = col.Substring(0, col.Length - 1);
                    }
                }
            }
            catch (Exception)
            {

            }

            object[] par = new object[] { cols, filter };

            // Unlike the boolean calls, this does not touch stateDB.
            return (List<ArrayList>)clmanDB.GetMethod("letTable").Invoke(manDB, par);
        }
        /// <summary>
        /// Return the table filtered
        /// </summary>
        /// <param name="fields">fields to retrieve</param>
        /// <param name="filter">filtering condition</param>
        /// <returns></returns>
        public List<ArrayList> letTableD(string fields, string filter)
        {
            // Passes the comma-separated field text through as is, without joining a list.
            object[] par = new object[] { fields, filter };

            return (List<ArrayList>)clmanDB.GetMethod("letTable").Invoke(manDB, par);
        }

        /// <summary>
        ///  Delete row of the table with filtered
        /// </summary>
        /// <param name="idField">field key</param>
        /// <param name="value">field key value</param>
        /// <returns></returns>
        public bool deleteRowDB(string idField, object value)
        {

            string where = "";
            // value must not be null, because GetType is called on it directly.
            string t = value.GetType().ToString();
            if (t.IndexOf("String") != -1)
            {
                where = "'" + value?.ToString()?.Replace("'", "''") + "'";
            }
            else
            {
                where = Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            // For example, deleteRowDB("id", 5) gives "DELETE FROM t WHERE id = 5", and a string
            // "x" gives "... WHERE id = 'x'".
            string query = "DELETE FROM " + tableDB + " WHERE " + idField + " = " + where;

            object[] par = new object[] { query };

            stateDB = (bool)clmanDB.GetMethod("deleteRowDB").Invoke(manDB, par);

            return stateDB;
        }
    }


    /// <summary>
    /// Column sizing settings: size is the varchar length, and precision with nDecimal is the
    /// decimal precision and scale, also passed to Utility.formatDec for rounding.
    /// </summary>
    public class Precision
    {
        public int size = 40;
        public int precision = 30;
        public int nDecimal = 10;
    }

    /// <summary>
    /// Holds the same settings the ObjectDB constructors take, as settable properties.
    /// </summary>
    public class PropertiesDB
    {
        public string dataBase { get; set; }
        public string tableDB { get; set; }
        public List<FieldColumn> columnTab { get; set; }
        public string ipServer { get; set; }
        public string user { get; set; }
        public string password { get; set; }
        public Precision precision { get; set; }

        public string inSert { get; set; }
    }

    public class StructIniDB
    {
        /// <summary>
        /// The default type code is typeDB2i5, and scheme keeps a trailing dot.
        /// </summary>
        public int typeDB = ObjectDB.typeDB2i5;
        public string database = "";
        public string scheme = "TTS.";
        public string ipserver = "192.168.0.102";
        public string user = "dbuser";
        public string password = "<password>";
    }
}
