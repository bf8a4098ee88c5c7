/*
 * Stores and reads rows of one SQL Server table through Microsoft.Data.SqlClient, with the table
 * layout derived from sample column values. The constructor builds the CREATE TABLE text, and
 * connectDB must open the connection before any other call. insertDB, updateDB and deleteRowDB
 * call existTab, which looks the table up in dbo.sysobjects and creates it when absent. Every
 * command goes through the shared commandDB field, and errors are caught in each method and
 * reported as false or as an empty list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using solvaZa.objectTTS.Util;
using Microsoft.Data.SqlClient;

namespace solvaZa.objectTTS.DB
{
    public class ManSqlServer : InterDB
    {
        private int typeDB;
        private string dataBase,tableDB,ipServer,user,password;
        private List<FieldColumn> columnTab;
        /// <summary>
        /// CREATE statement from defTab, run by existTab when the table is not found.
        /// </summary>
        private string tableSql;
        private const string insSql = "INSERT INTO ";
        private const string upDSql = "UPDATE ";
        private const string delSql = "DELETE FROM ";
        Utility util = null;
        Precision precision = null;
        private string df = "";
        System.Globalization.NumberFormatInfo nfi = null;
        SqlConnection conDB = null;
        SqlCommand commandDB = null;
        /// <summary>
        /// Builds the CREATE text at once, so colTab and every objField in it must be non-null or
        /// the constructor throws.
        /// </summary>
        public ManSqlServer(string edataBase,string etabDB,List<FieldColumn> colTab,string eipServer,string euser,string epassword, Precision eprecision){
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
            tableSql = "CREATE TABLE " + tableDB + " (";
            for(int i=0;i < columnTab.Count;i++){
                FieldColumn f = columnTab[i];
                string typ = f.objField.GetType().ToString();
                if (i == 0)
                {                  
                    // The first column is the int IDENTITY primary key, numbered by the server
                    // whatever its sample value's type.
                    tableSql = tableSql + f.nameField + " int PRIMARY KEY IDENTITY,";
                }else
                    {
                        // A type matching none of the branches below leaves only the name and a
                        // space, with no type and no comma.
                        tableSql = tableSql + f.nameField + " ";
                        if(typ.IndexOf("Int32") > -1)
                        {
                            tableSql = tableSql + "int,";
                        }else if(typ.IndexOf("String") > -1)
                        {
                            // Strings become nvarchar of Precision.size; with no Precision given,
                            // a default Precision supplies the size.
                            tableSql = tableSql + "nvarchar("+precision.size.ToString()+"),";
                        }else if(typ.IndexOf("Double") != -1)
                        {
                            tableSql = tableSql + "decimal(" + precision.precision.ToString() + "," + precision.nDecimal.ToString() + "),";
                        }else if(typ.IndexOf("Timestamp") != -1 || typ.IndexOf("DateTime") != -1)
                        {
                            // Timestamp and DateTime columns take the insert time when no value is
                            // given and refuse NULL.
                            tableSql = tableSql + "datetime DEFAULT CURRENT_TIMESTAMP NOT NULL,";
                        }
                }
            }
                // Drops the comma after the last column and closes the list.
                tableSql = tableSql.Substring(0,tableSql.Length-1) + ")";
        }
        public bool connectDB()
        {
            try{
                // SQL Server separates host and port with a comma, so 'dbhost:1433' becomes
                // 'server=dbhost,1433;'. The cut below keeps the text only up to the first ';', so
                // anything after a ';' in ipServer is dropped.
                string conString = "server=" + ipServer.Replace(":",",") + ";";
                int pos = conString.IndexOf(";");
                if(pos > 0){
                    conString = conString.Substring(0,pos + 1);
                }
                // A non-empty user selects a SQL login with user id and password; an empty one
                // switches to Windows integrated security and the password is not sent.
                if(user.Length > 0){
                    conString = conString + "user id=" + user + ";";
                    conString = conString + "password=" + password + ";";
                }else{
                    conString = conString +"Integrated Security=yes;";
                }
                conString = conString + "database=" + dataBase + ";";
                conString = conString + "connection timeout=30;";
                conString = conString + "encrypt = false; trustServerCertificate = false;";
                conDB = new SqlConnection(conString);
                conDB.Open();
                return true;
                }catch(System.Exception e){
                    // Failures, including a null ipServer or user, print the stack trace to the
                    // console and return false.
                    System.Console.WriteLine(e.StackTrace);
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
                // The existence check on sys.objects turns a missing table into a no-op, so the
                // call returns true whether or not a table was dropped.
                string sql = "if exists (select * from sys.objects where name = '" + tableDB + "')drop table " + tableDB;
                commandDB = new SqlCommand(sql,conDB);
                commandDB.ExecuteNonQuery();
                return true;
            }catch(System.Exception e){
                return false;
            }
        }
        /// <summary>
        /// field follows the table name, e.g. '(a,b) VALUES (?,?)', with one '?' per value in
        /// order. With notEqual true, a row matching 'SELECT * ... WHERE filter' skips the insert,
        /// and the method still returns true.
        /// </summary>
        public bool insertDB(string field,ArrayList value,bool notEqual,string filter){
            try{
                if(existTab()){
                    string dml = "";
                    bool execute = true;
                    if(notEqual){
                        dml = "SELECT * FROM " + tableDB + " WHERE " + filter;
                        commandDB = new SqlCommand(dml,conDB);
                        SqlDataReader dr = commandDB.ExecuteReader();
                        // The reader is closed before the same connection runs another command.
                        execute = !dr.Read();
                        dr.Close();
                    }
                    
                    if(execute){
                        dml = insSql + tableDB + field;
                        // Parameters go onto whichever command existTab or the duplicate check
                        // left in commandDB; its text and connection are replaced by the insert
                        // afterwards.
                        for(int i=0;i<value.Count;i++){
                            // DateTime values, whose type name lacks 'Timestamp', are bound as
                            // text by the last branch.
                            string tp = value[i].GetType().ToString();
                            if(tp.IndexOf("Int32") != -1){
                                
                                commandDB.Parameters.AddWithValue("@Parm" + i,(int)value[i]);
                            }else if(tp.IndexOf("Double") != -1){
                                nfi.NumberDecimalSeparator = ".";
                                // Rounds the double by formatting it as a decimal with df and
                                // parsing it back, both with '.' as separator so the round trip
                                // does not depend on the current culture.
                                double douValue = System.Convert.ToDouble(Convert.ToDecimal(value[i]).ToString(df,nfi), nfi);
                                commandDB.Parameters.AddWithValue("@Parm" + i,douValue);
                            }else if(tp.IndexOf("Timestamp") != -1){
                                commandDB.Parameters.AddWithValue("@Parm" + i,value[i]);
                            }else{                                                                
                                commandDB.Parameters.AddWithValue("@Parm" + i,value[i].ToString());
                            }
                            // Renames the next '?' to @Parm i, matching the parameter just added.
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
        /// Runs the full UPDATE text in query after making sure the table exists; true means it
        /// ran, not that a row changed.
        /// </summary>
        public bool updateDB(string query){
            try{
                if(existTab()){
                    commandDB = new SqlCommand(query,conDB);
                    commandDB.ExecuteNonQuery();
                    return true;
                }
            }catch(System.Exception e){
            }
            return false;
        }
        /// <summary>
        /// filter follows the table name after a space, so it carries its own WHERE. For a named
        /// list, the key column columnTab[0] is moved to the front: 'name, id' with key id becomes
        /// 'id,name'. Each returned ArrayList holds one FieldColumn per column of one row.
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
                // No existTab call here, so a missing table makes the query fail and an empty list
                // come back.
                string dml = "SELECT " + fields + " FROM " + tableDB + " " + filter;
                commandDB = new SqlCommand(dml,conDB);
                SqlDataAdapter da = new SqlDataAdapter(commandDB);                                                                             
                da.Fill(dt);
                for(int i=0;i<dt.Rows.Count;i++){
                    ArrayList rowField = new ArrayList();
                    object[] rowValues = dt.Rows[i].ItemArray;                    
                    System.Collections.IEnumerator myEnumerator = dt.Columns.GetEnumerator();
                    myEnumerator.MoveNext();
                    DataColumn[] arrColumm = dt.PrimaryKey;
                    int inc = 0;
                    // Without an auto-increment primary key, rows are counted from 0 by the
                    // counter; otherwise the row number is read from column 0, with the counter as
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
            }
           return rows; 
        }
        /// <summary>
        /// Runs the full DELETE text in query, creating the table first if missing.
        /// </summary>
        public bool deleteRowDB(string query){
            try{
                if(existTab()){
                    commandDB = new SqlCommand(query,conDB);
                    commandDB.ExecuteNonQuery();
                    return true;
                }
            }catch(System.Exception e){
            }
            return false;
        }
        private bool existTab(){
            try{
                // Looks for a dbo object of this name; count(*) comes back as int, hence the cast.
                // A failing lookup or create returns false, so callers skip their statement.
                string chkSql = "SELECT count(*) as IsExists FROM dbo.sysobjects where id = object_id('[dbo].[" + tableDB + "]')";
                commandDB = new SqlCommand(chkSql,conDB);
                int exists = (int)commandDB.ExecuteScalar();
                if(exists == 0){
                    commandDB = new SqlCommand(tableSql,conDB);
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
