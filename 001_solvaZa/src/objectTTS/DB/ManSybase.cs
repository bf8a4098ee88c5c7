/*
 * Stores and reads rows of one SQL Anywhere table through the iAnywhere provider, with the table
 * layout derived from sample column values. The constructor builds CREATE TABLE text with an
 * autoincrement key, and connectDB opens the connection that all later calls use. insertDB,
 * updateDB and deleteRowDB call existTab, which creates the table when a count query on it fails.
 * Inserts bind parameters under the column names parsed from the insert text, not under rewritten
 * placeholders, and letTable returns null on an error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using solvaZa.objectTTS.Util;
using iAnywhere.Data.SQLAnywhere;

namespace solvaZa.objectTTS.DB
{
    public class ManSybase : InterDB
    {
        private int typeDB;
        private string dataBase,tableDB,ipServer,user,password;
        private List<FieldColumn> columnTab;
        Utility util = null;
        Precision precision = null;
        private string df = "";
        /// <summary>
        /// CREATE text from defTab, run by existTab when the table cannot be counted.
        /// </summary>
        string tableSybase;
        /// <summary>
        /// primKey holds the first column's name for the PRIMARY KEY clause.
        /// </summary>
        string nameSeq,primKey;
        System.Globalization.NumberFormatInfo nfi = null;
        private const string dropSybase = "DROP TABLE ";
        private const string dropSSybase = "DROP SEQUENCE ";
        private const string createSSybase = "CREATE SEQUENCE ";
        private const string insSybase = "INSERT INTO ";
        private const string upSybase = "UPDATE ";
        private const string delSybase = "DELETE FROM ";
        SAConnection conDB = null;
        SAConnectionStringBuilder builder = null;
        SACommand commandDB = null;
        /// <summary>
        /// Builds the CREATE text at once, so colTab and every objField in it must be non-null or
        /// the constructor throws.
        /// </summary>
        public ManSybase(string edataBase,string etabDB,List<FieldColumn> colTab,string eipServer,string euser,string epassword,Precision eprecision){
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
            Precision precision = this.precision ?? new Precision();
            tableSybase = "CREATE TABLE " + tableDB + " (";
            for(int i=0;i < columnTab.Count;i++){
                FieldColumn f = columnTab[i];
                string typ = f.objField.GetType().ToString();
                if (i == 0)
                {
                    // The first column is the key: an autoincrement integer whose name is kept for
                    // the closing PRIMARY KEY clause.
                    primKey = f.nameField;
                    tableSybase = tableSybase + f.nameField + " INTEGER NOT NULL DEFAULT AUTOINCREMENT,";
                }else
                    {
                        // A type matching none of the branches below leaves only the name and a
                        // space, with no type and no comma.
                        tableSybase = tableSybase + f.nameField + " ";
                        if(typ.IndexOf("Int32") != -1)
                        {
                            tableSybase = tableSybase + "INT,";
                        }else if(typ.IndexOf("String") != -1)
                        {
                            // Strings become nullable VARCHAR of Precision.size, taken from a
                            // default Precision when none was given.
                            tableSybase = tableSybase + "VARCHAR("+precision.size.ToString()+") NULL,";
                        }else if(typ.IndexOf("Double") != -1)
                        {
                            tableSybase = tableSybase + "DECIMAL(" + precision.precision.ToString() + "," + precision.nDecimal.ToString() + "),";
                        }else if(typ.IndexOf("Timestamp") != -1 || typ.IndexOf("DateTime") != -1)
                        {
                            tableSybase = tableSybase + "TIMESTAMP DEFAULT CURRENT_TIMESTAMP,";
                        }
                }
            }
                // The PRIMARY KEY clause follows the comma of the last column, so no trimming is
                // needed; columns id and name give 'CREATE TABLE t (id INTEGER NOT NULL DEFAULT
                // AUTOINCREMENT,name VARCHAR(n) NULL,PRIMARY KEY(id))'.
                tableSybase = tableSybase + "PRIMARY KEY(" + primKey + "))";
        }
        public bool connectDB()
        {
            try{
                string ip = "";
                // Port 2638 is appended unless ipServer already holds a ':'; 'dbhost' becomes
                // 'dbhost:2638' and 'dbhost:4000' stays as it is.
                ip = ipServer + ":2638";
                if(ipServer.IndexOf(":") != -1){
                    ip = ipServer;
                }
                builder = new SAConnectionStringBuilder();
                builder.Host = ip;
                builder.DatabaseName = dataBase;
                builder.UserID = user;
                builder.Password = password;
                conDB = new SAConnection(builder.ConnectionString);
                conDB.Open();
                return true;
                }catch(System.Exception e){
                    return false;
                }
        }
        public bool cloDB(){
            try{
                // True only when an open connection was closed; a closed or never-created
                // connection gives false.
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
                commandDB = new SACommand();
                commandDB.Connection = conDB;
                // Plain DROP TABLE, so a missing table makes it fail and return false.
                commandDB.CommandText = dropSybase + tableDB;
                commandDB.ExecuteNonQuery();
                return true;
            }catch(System.Exception e){
                return false;
            }
        }
        /// <summary>
        /// field follows the table name in the INSERT, e.g. '(a,b) VALUES (...)', and value holds
        /// one value per listed column in the same order. With notEqual true, a row matching filter
        /// skips the insert and the method still returns true.
        /// </summary>
        public bool insertDB(string field,ArrayList value,bool notEqual,string filter){
            try{
                List<string> fields = new List<string>();
                string cmpField = field;
                // Splits the first parenthesised list: '(a,b,c) VALUES ...' yields 'a', 'b' and
                // 'c'. Pieces are not trimmed, so '(a, b)' yields 'a' and ' b', and those exact
                // strings become the parameter names.
                int pos = 0;
                if((pos = cmpField.IndexOf(")")) != -1){
                    cmpField = cmpField.Substring(0,pos);
                }
                cmpField = cmpField.Replace("(","");
                while((pos = cmpField.IndexOf(",")) != -1){
                    string s = cmpField.Substring(0,pos);
                    fields.Add(s);
                    cmpField = cmpField.Substring(pos+1); 
                }
                fields.Add(cmpField);
                if(existTab()){
                    string dml = "";
                    bool execute = true;
                    if(notEqual){
                        dml = "SELECT * FROM " + tableDB + " WHERE " + filter;
                        commandDB = new SACommand();
                        commandDB.Connection = conDB;
                        commandDB.CommandText = dml;
                        SADataReader dr = commandDB.ExecuteReader();
                        // The reader is closed before the same connection runs the insert.
                        execute = !dr.Read();
                        dr.Close();
                        
                    }
                    if(execute){
                        // The insert text is used exactly as given; no placeholder is rewritten.
                        dml = insSybase + tableDB + field;
                        // Parameters are added to whichever command existTab or the duplicate
                        // check left in commandDB. value[i] is bound under fields[i], so more
                        // values than names throws and the method returns false.
                        for(int i=0;i<value.Count;i++){
                            // DateTime values fall to the text branch, since their type name lacks
                            // 'Timestamp'.
                            string tp = value[i].GetType().ToString();
                            if(tp.IndexOf("Int32") != -1){
                                commandDB.Parameters.AddWithValue(fields[i],(int)value[i]);
                            }else if(tp.IndexOf("Double") != -1){
                                nfi.NumberDecimalSeparator = ".";
                                // Rounds the double through a decimal string formatted with df and
                                // parsed back, both with '.' as separator so the current culture
                                // plays no part.
                                double douValue = System.Convert.ToDouble(Convert.ToDecimal(value[i]).ToString(df,nfi), nfi);
                                commandDB.Parameters.AddWithValue(fields[i],douValue);
                            }else if(tp.IndexOf("Timestamp") != -1){
                                commandDB.Parameters.AddWithValue(fields[i],value[i]);
                            }else{
                                commandDB.Parameters.AddWithValue(fields[i],value[i].ToString());
                            }                            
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
        /// Runs the full UPDATE in query once the table exists; true means it ran, not that a row
        /// changed.
        /// </summary>
        public bool updateDB(string query){
            try{
                if(existTab()){
                    commandDB = new SACommand();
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
        /// filter follows the table name after a space and carries its own WHERE. Named lists get
        /// the key column columnTab[0] moved to the front, e.g. 'name, id' becomes 'id,name'; an
        /// empty columnTab leaves the list as given.
        /// </summary>
        public List<ArrayList> letTable(string fields, string filter)
        {
            int row = -1;
            DataTable dt = new DataTable();
            List<ArrayList> rows = new List<ArrayList>();
            if(fields.Length == 0 || fields == "*"){
                
                fields = "*";
            }else{
                try{
                    char[] charsToTrim = {','};
                    String primary = columnTab[0].nameField;
                    fields = String.Join(",", Array.FindAll(fields.Split(charsToTrim), f => f.Trim() != primary));
                    fields = primary + "," + fields;
                }catch(System.Exception qe){

                }
            }
            try{
                // No existTab call here, so a missing table makes the query fail and null come
                // back.
                string dml = "SELECT " + fields + " FROM " + tableDB + " " + filter;
                commandDB = new SACommand();
                commandDB.Connection = conDB;
                commandDB.CommandText = dml;
                SADataAdapter da = new SADataAdapter(commandDB);                                                                             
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
                    // Without an auto-increment primary key, rows are numbered from 0 by the
                    // counter; otherwise the number is read from column 0, with the counter as
                    // fallback when that value is not an int.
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
                // Any error while querying or reading returns null and drops rows already
                // collected, so callers must check for null.
                return null;
            }
           return rows; 
        }
        /// <summary>
        /// Runs the full DELETE in query, creating the table first if missing.
        /// </summary>
        public bool deleteRowDB(string query){
            try{
                if(existTab()){
                    commandDB = new SACommand();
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
        /// Any failure of the count, not only a missing table, leads to the CREATE; that statement
        /// has no IF NOT EXISTS, so if the table does exist the create fails and this returns
        /// false, and the caller skips its statement.
        /// </summary>
        private bool existTab(){
            try{
                string chkSql = string.Format("SELECT COUNT(*) FROM " + tableDB);
                commandDB = new SACommand();
                commandDB.Connection = conDB;
                commandDB.CommandText = chkSql;
                bool createTab = false;
                try{
                   commandDB.ExecuteScalar();
               }catch(System.Exception  e){
                    createTab = true;
                }    
                if(createTab){
                    commandDB = new SACommand();
                    commandDB.Connection = conDB;
                    commandDB.CommandText = tableSybase;
                    commandDB.ExecuteNonQuery();
                }
                return true;
            }catch(System.Exception e){
                    return false;
            }           
        }
    }
}
