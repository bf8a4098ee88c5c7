/*
 * Stores and reads rows of one PostgreSQL table through Npgsql, with the table layout derived from
 * a list of sample column values. The constructor builds a CREATE TABLE IF NOT EXISTS statement
 * once, and connectDB must then open the connection that every later command uses. insertDB,
 * updateDB and deleteRowDB first call existTab, which creates the table when a count query on it
 * fails, so the table appears on the first write. All commands pass through the shared commandDB
 * field, and each method catches its own exceptions and reports failure as false or as an empty
 * list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using solvaZa.objectTTS.Util;
using Npgsql;
using NpgsqlTypes;

namespace solvaZa.objectTTS.DB
{
    /// <summary>
    /// Holds one connection and one current command, so calls on one instance are not independent:
    /// each call replaces commandDB.
    /// </summary>
    public class ManPostgreSQL : InterDB
    {
        private int typeDB;
        private string dataBase,tableDB,ipServer,user,password;
        /// <summary>
        /// Column templates: entry 0 names the key column, and for the others the runtime type of
        /// objField chooses the SQL type in defTab; letTable also reads entry 0 as the key name.
        /// </summary>
        private List<FieldColumn> columnTab;
        Utility util = null;
        Precision precision = null;
        /// <summary>
        /// Format string from Utility.formatDec for the configured precision and decimal count;
        /// stays empty when no Precision is given.
        /// </summary>
        private string df = "";
        string tablePostgreSQL;
        string nameSeq,primKey;
        /// <summary>
        /// Its decimal separator is set to '.' before doubles are rounded in insertDB, so that text
        /// round trip does not follow the current culture.
        /// </summary>
        System.Globalization.NumberFormatInfo nfi = null;
        private const string dropPostgreSQL = "DROP TABLE ";
        private const string insPostgreSQL = "INSERT INTO ";
        private const string upPostgreSQL = "UPDATE ";
        private const string delPostgreSQL = "DELETE FROM ";
        /// <summary>
        /// Set by connectDB; before that, the writing methods return false and letTable returns an
        /// empty list, because their commands fail inside the try blocks.
        /// </summary>
        NpgsqlConnection conDB = null;
        NpgsqlConnectionStringBuilder builder = null;
        NpgsqlCommand commandDB = null;
        /// <summary>
        /// Builds the CREATE text at once, so colTab and every objField in it must be non-null or
        /// defTab throws out of the constructor.
        /// </summary>
        public ManPostgreSQL(string edataBase,string etabDB,List<FieldColumn> colTab,string eipServer,string euser,string epassword,Precision eprecision){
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
            nfi = new System.Globalization.NumberFormatInfo();
            defTab();
        }
        private void defTab(){
            // With no Precision given, a default Precision supplies the NUMERIC size for double
            // columns.
            Precision precision = this.precision ?? new Precision();
            string chk = "";
            tablePostgreSQL = "CREATE TABLE IF NOT EXISTS " + tableDB + " ( ";
            for(int i=0;i < columnTab.Count;i++){
                FieldColumn f = columnTab[i];
                string typ = f.objField.GetType().ToString();
                // The first column becomes the BIGSERIAL key whatever its sample value's type, so
                // the database numbers it.
                if (i == 0)
                {
                    chk = f.nameField;
                    tablePostgreSQL = tablePostgreSQL + f.nameField + " BIGSERIAL,";
                }else
                    {
                        // A type matching none of the branches below leaves only the name and a
                        // space, with no type and no comma.
                        tablePostgreSQL = tablePostgreSQL + f.nameField + " ";
                        if(typ.IndexOf("Int32") != -1)
                        {
                            tablePostgreSQL = tablePostgreSQL + " INTEGER NOT NULL,";
                        }else if(typ.IndexOf("String") != -1)
                        {
                            tablePostgreSQL = tablePostgreSQL + "TEXT,";
                        }else if(typ.IndexOf("Double") != -1)
                        {
                            // For example, precision 10 and nDecimal 2 give NUMERIC(10,2).
                            tablePostgreSQL = tablePostgreSQL + "NUMERIC(" + precision.precision.ToString() + "," + precision.nDecimal.ToString() + "),";
                        }else if(typ.IndexOf("Timestamp") != -1 || typ.IndexOf("DateTime") != -1)
                        {
                            tablePostgreSQL = tablePostgreSQL + "TIMESTAMP DEFAULT NULL,";
                        }
                }
            }
                // Cuts the last character, the comma after the final column, and closes the list;
                // e.g. 'CREATE TABLE IF NOT EXISTS t ( id BIGSERIAL,name TEXT,' ends as 'name
                // TEXT)'.
                tablePostgreSQL = tablePostgreSQL.Substring(0,tablePostgreSQL.Length-1) + ")";
        }
        public bool connectDB()
        {
            try{
                builder = new NpgsqlConnectionStringBuilder();
                builder.Host = ipServer;
                builder.Database = dataBase;
                builder.Username = user;
                builder.Password = password;
                conDB = new NpgsqlConnection(builder.ConnectionString);
                conDB.Open();
                return true;
                }catch(System.Exception e){
                    return false;
                }
        }
        public bool cloDB(){
            try{
                // True only when an open connection was closed; a closed connection, or a null one
                // before connectDB, gives false.
                if(conDB.State == ConnectionState.Open){
                    conDB.Close();
                    return true;
                }                                              
                }catch(System.Exception e){
               }
                return false;
        }
        public bool dropTableDB(){
            try{
                commandDB = new NpgsqlCommand();
                commandDB.Connection = conDB;
                // Plain DROP TABLE, so a table that does not exist makes the command fail and the
                // method return false.
                commandDB.CommandText = dropPostgreSQL + tableDB;
                commandDB.ExecuteNonQuery();
                return true;
            }catch(System.Exception e){
                return false;
            }
        }
        /// <summary>
        /// field is appended after the table name, e.g. '(a,b) VALUES (?,?)', with one '?' per
        /// entry of value in the same order. With notEqual true the insert runs only if 'SELECT *
        /// ... WHERE filter' returns no row, and the method still returns true when it skipped.
        /// </summary>
        public bool insertDB(string field,ArrayList value,bool notEqual,string filter){
            try{
                List<string> fields = new List<string>();
                string cmpField = field;
                // '(a, b, c) VALUES (?,?,?)' is cut at the first ')' to '(a, b, c', stripped of
                // '(' and split on commas into 'a', 'b' and ' c'; only the pieces before a comma
                // are trimmed.
                int pos = 0;
                if((pos = cmpField.IndexOf(")")) != -1){
                    cmpField = cmpField.Substring(0,pos);
                }
                cmpField = cmpField.Replace("(","");
                while((pos = cmpField.IndexOf(",")) != -1){
                    string s = cmpField.Substring(0,pos).Trim();
                    fields.Add(s);
                    cmpField = cmpField.Substring(pos+1); 
                }
                fields.Add(cmpField);
                if(existTab()){
                    string dml = "";
                    bool execute = true;
                    if(notEqual){
                        dml = "SELECT * FROM " + tableDB + " WHERE " + filter;
                        commandDB = new NpgsqlCommand();
                        commandDB.Connection = conDB;
                        commandDB.CommandText = dml;
                        NpgsqlDataReader dr = commandDB.ExecuteReader();
                        // execute stays true only when the filter matched no row; the reader is
                        // closed before the same connection runs the insert.
                        execute = !dr.Read();
                        dr.Close();
                        
                    }
                    if(execute){
                        // The parameters below go onto whichever command is now in commandDB, the
                        // one from existTab or from the duplicate check, whose text and connection
                        // are then replaced by the insert.
                        dml = insPostgreSQL + tableDB + field;
                        for(int i=0;i<value.Count;i++){
                            // A DateTime value, whose type name lacks 'Timestamp', falls to the
                            // last branch and is bound as its ToString text.
                            string tp = value[i].GetType().ToString();
                            if(tp.IndexOf("Int32") != -1){
                                commandDB.Parameters.AddWithValue("@Parm" + i,(int)value[i]);
                            }else if(tp.IndexOf("Double") != -1){
                                nfi.NumberDecimalSeparator = ".";
                                // Rounds the double by formatting it as a decimal with df and
                                // parsing the text back, both with '.' as separator; if df keeps
                                // two decimals, 3.14159 becomes 3.14.
                                double douValue = System.Convert.ToDouble(Convert.ToDecimal(value[i]).ToString(df,nfi), nfi);
                               commandDB.Parameters.AddWithValue("@Parm" + i,douValue);
                            }else if(tp.IndexOf("Timestamp") != -1){
                                commandDB.Parameters.AddWithValue("@Parm" + i,value[i]);
                            }else{
                                commandDB.Parameters.AddWithValue("@Parm" + i,value[i].ToString());
                            }                            
                            // Turns the next '?' into @Parm i, so placeholders are numbered left
                            // to right in the order of value.
                            dml = repWild(dml,i);
                        }
                        commandDB.CommandText = dml;
                        commandDB.Connection = conDB;
                        commandDB.ExecuteNonQuery();
                    }
                return true;
                }
            }catch(System.Exception ex){
            }
            return false;
        }
        /// <summary>
        /// query is the complete UPDATE and runs as given; true means it ran, not that a row
        /// changed.
        /// </summary>
        public bool updateDB(string query){
            try{
                if(existTab()){
                    commandDB = new NpgsqlCommand();
                    commandDB.Connection = conDB;
                    commandDB.CommandText = query;
                    commandDB.ExecuteNonQuery();
                    return true;
                }
            }catch(System.Exception e){
            }
            return false;
        }
        /// <summary>
        /// filter follows the table name after a space, so it must carry its own WHERE or ORDER BY
        /// keyword. Returns one ArrayList of FieldColumn per row, each tagged with its row number
        /// as text.
        /// </summary>
        public List<ArrayList> letTable(string fields, string filter)
        {
            int row = -1;
            DataTable dt = new DataTable();
            List<ArrayList> rows = new List<ArrayList>();
            if(fields.Length == 0 || fields == "*"){
                
                fields = "*";
            }else{
                // For a named list, the key column from columnTab[0] is removed wherever it
                // appears and put first; e.g. 'name, id, price' with key id becomes 'id,name,
                // price'. With an empty columnTab the index throws and the list is kept as given.
                try{
                    char[] charsToTrim = {','};
                    String primary = columnTab[0].nameField;
                    fields = String.Join(",", Array.FindAll(fields.Split(charsToTrim), f => f.Trim() != primary));
                    fields = primary + "," + fields;
                }catch(System.Exception qe){

                }
            }
            try{
                // No existTab call here, so a missing table makes the query fail and an empty list
                // come back.
                string dml = "SELECT " + fields + " FROM " + tableDB + " " + filter;
                commandDB = new NpgsqlCommand(dml,conDB);
                NpgsqlDataAdapter da = new NpgsqlDataAdapter(commandDB);                                                                             
                da.Fill(dt);
                for(int i=0;i<dt.Rows.Count;i++){
                    ArrayList rowField = new ArrayList();
                    object[] rowValues = dt.Rows[i].ItemArray;                    
                    // The enumerator walks the columns in step with rowValues so each FieldColumn
                    // gets its column's name; this first MoveNext places it on column 0.
                    System.Collections.IEnumerator myEnumerator = dt.Columns.GetEnumerator();
                    myEnumerator.MoveNext();
                    DataColumn[] arrColumm = dt.PrimaryKey;
                    int inc = 0;
                    // Without an auto-increment primary key on the filled table, rows are numbered
                    // from 0 by the counter and column 0 is stored like any other; otherwise the
                    // number is read from column 0, with the counter as fallback when that value
                    // is not an int.
                    if(arrColumm.Length == 0 || !arrColumm[0].AutoIncrement){
                        row++;
                        FieldColumn fc = new FieldColumn(); 
                        fc.row = row + "";
                        fc.nameField = myEnumerator.Current.ToString();
                        fc.objField = rowValues[0];
                        rowField.Add(fc);
                        inc = 1;
                    }else{
                        try{
                            row = (int)rowValues[0];
                        }catch(System.Exception x){
                            row++;
                        }
                    }
                    for(int j=inc;j<rowValues.Length;j++){
                        FieldColumn fc = new FieldColumn();
                        fc.row = row + "";
                        myEnumerator.MoveNext();
                        fc.nameField = myEnumerator.Current.ToString();
                        fc.objField = rowValues[j];
                        rowField.Add(fc);
                        
                    }
                    rows.Add(rowField);                                                
                }
                da.Dispose();
                dt.Dispose();
            }catch(System.Exception e){
            }
           return rows; 
        }
        /// <summary>
        /// query is the complete DELETE statement; the table is created first if missing.
        /// </summary>
        public bool deleteRowDB(string query){
            try{
                if(existTab()){
                    commandDB = new NpgsqlCommand();
                    commandDB.Connection = conDB;
                    commandDB.CommandText = query;
                    commandDB.ExecuteNonQuery();
                    return true;
                }
            }catch(System.Exception e){
            }
            return false;
        }
        /// <summary>
        /// Any failure of the count, not only a missing table, leads to running the stored CREATE,
        /// whose IF NOT EXISTS leaves an existing table untouched. Returns false only when the
        /// create step throws.
        /// </summary>
        private bool existTab(){
            try{
                string chkSql = string.Format("SELECT COUNT(*) FROM " + tableDB);
                commandDB = new NpgsqlCommand();
                commandDB.Connection = conDB;
                commandDB.CommandText = chkSql;
                bool createTab = false;
                try{
                   commandDB.ExecuteScalar();
               }catch(System.Exception  e){
                    createTab = true;
                }    
                if(createTab){
                    commandDB = new NpgsqlCommand();
                    commandDB.Connection = conDB;
                    commandDB.CommandText = tablePostgreSQL;
                    commandDB.ExecuteNonQuery();
                }
                return true;
            }catch(System.Exception e){
                    return false;
            }           
        }
        private string repWild(string sql,int i){
            int pos = 0;
            if((pos = sql.IndexOf("?",0)) != -1){
                sql = sql.Substring(0,pos) + "@Parm" + i + sql.Substring(pos+1);
            }
            return sql;
        }
    }
}
