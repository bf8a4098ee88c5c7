namespace solvaZa.objectTTS.DB
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using solvaZa.objectTTS;
    using solvaZa.objectTTS.Util;
    using IBM.Data.DB2;

    /// <summary>
    /// Classe che serve a gestire i database IBM DB2 per la TTS.
    /// </summary>
    public class ManDB2 
    {
        #region variable   
        // Variabile che permette di definite il tipo di misura 
        // dobbiamo utilizzare quando inseriamo i dati
        private int typeDB;
        // Percorso del database
        private String dataBase;
        // Intestazione della tabella
        private String tableDB;
        // Nome dello schema
        private string schemaDB2;
        // Percorso IP del database
        private string ipServer;
        // Utente database 
        private string user;
        // Password utente database
        private string password;
        // Riferimento che implementa la tabella
        private List<FieldColumn> columnTab;
        // Query da eseguire nel database
        private string tableDB2;

        // Query per eliminare la tabella del database DB2
        const String dropDB2 = "DROP TABLE ";
        // Query per inserire i dati all'interno della tabella
        const String insDB2 = "INSERT INTO ";
        // Query da eseguire per gli update
        const String upDB2 = "UPDATE ";
        // Query per la cancellazione
        const String delDB2 = "DELETE FROM ";

        // Riferimento alla classe util
        private Utility util = null;
        // Precisione del dato
        private Precision precision = null;
        // Stringa che contiene il formato del dato
        private String df = "";
        // Formatto dei numeri
        private NumberFormatInfo nfi = null;

        // Connessione al database
        private DB2Connection conDB = null;
        // Riferimento per le connesione 
        private DB2ConnectionStringBuilder builder = null;
        // Comando da eseguire nel DB
        private DB2Command commandDB = null;
        #endregion
        #region constructors
        /// <summary>
        /// Costrutture per l'inserimento di dati 
        /// </summary>
        /// <param name="edataBase">Nome del database</param>
        /// <param name="etabDB">Nome della tabella</param>
        /// <param name="colTab">Colonne della tabella</param>
        /// <param name="eipServer">Percorso dove risiede il database</param>
        /// <param name="euser">Utente card</param>
        /// <param name="epassword">Password utente</param>
        /// <param name="eprecision">Tipo di precisione del dato</param>
        public ManDB2(string edataBase, string etabDB, List<FieldColumn> colTab, string eipServer, string euser, string epassword, Precision eprecision)
        {
            // Salviamo il nome del database
            this.dataBase = edataBase;
            // The table name is split at its first dot, so "ABC.MEAS" gives schema "ABC" and table
            // "MEAS". A null etabDB throws here, out of the constructor.
            int i = 0;
            // Se il database ha lo spazio dei nomi ne salviamo i valori
            if ((i = etabDB.IndexOf(".")) != -1)
            {
                this.schemaDB2 = etabDB.Substring(0, i);
                this.tableDB = etabDB.Substring(i + 1);
            }
            else
            {
                this.tableDB = etabDB;
                // Without a dot, the schema is derived from the table name. For example, "MEAS" is
                // created and queried as TTS_MEAS.MEAS.
                this.schemaDB2 = "TTS_" + etabDB;
            }
            // Salviamo le informazioni per la connesione
            this.ipServer = eipServer;
            this.user = euser;
            this.password = epassword;
            this.columnTab = colTab;
            // precision may be null. In that case df stays empty, and the Double branch of
            // insertDB formats with the general decimal format instead of a fixed number of
            // decimals.
            this.precision = eprecision;

            // Creiamo l'oggetto util
            this.util = new Utility();
            // Creiamo il formato di output del numero
            if (precision != null)
                this.df = util.formatDec(precision.precision, precision.nDecimal);
            // Creiamo il riferimento per il formato del numero
            this.nfi = new NumberFormatInfo();
            // Definiamo l'intestazione della tabella di DB2
            defTab();
        }
        #endregion
        #region methods
        /// <summary>
        /// Metodo privato che esegui la creazione dell'intestazione della tabella DB2
        /// </summary>
        private void defTab()
        {
            // Senza precisione del dato valgono quelle di default
            Precision precision = this.precision ?? new Precision();
            // The CREATE TABLE text is built once, here. existTab runs it later, only when the
            // table is found missing, so later changes to the column list do not reach it.
            tableDB2 = "CREATE TABLE " + schemaDB2 + "." + tableDB + " (";
            // Fino a che non scopriamo qual'è la colonna primeria del database
            // eseguiamo la scansione di tutte le colonne
            String primKey = "";
            // With an empty columnTab the loop adds nothing, and the statement ends with an empty
            // PRIMARY KEY() list.
            for (int i = 0; i < columnTab.Count; i++)
            {
                FieldColumn fC = columnTab[i];
                // Types are matched by substring of the full CLR type name, for example
                // "System.Int32". objField must therefore hold a non-null sample value. Any other
                // type throws NotImplementedException out of the constructor.
                String tipo = fC.objField.GetType().ToString();
                // Salvo la prima 
                if (i == 0)
                {
                    primKey = fC.nameField;
                    // The first column always becomes the identity key starting at 1, whatever its
                    // sample type. GENERATED ALWAYS means DB2 supplies its value, so insert column
                    // lists leave this column out.
                    tableDB2 += fC.nameField + " INTEGER NOT NULL GENERATED ALWAYS AS IDENTITY (START WITH 1 INCREMENT BY 1),";
                }
                else
                {
                    tableDB2 += fC.nameField + " ";
                    if (tipo.IndexOf("Int32") != -1)
                        tableDB2 += "INTEGER,";
                    else if (tipo.IndexOf("String") != -1)
                        tableDB2 += "VARCHAR(" + precision.size.ToString() + "),";
                    else if (tipo.IndexOf("Double") != -1)
                        tableDB2 += "DOUBLE,";
                    else if (tipo.IndexOf("Timestamp") != -1)
                        tableDB2 += "timestamp NOT NULL default CURRENT_TIMESTAMP,";
                    else
                        throw new NotImplementedException();

                }
            }
            // Definiamo la chiave primaria
            tableDB2 += "PRIMARY KEY(" + primKey  + "))";
        }
        /// <summary>
        /// Metodo che permette di connettersi al database
        /// </summary>
        /// <returns>True connessione avvenuta con successo, false se qualchecosa va storto</returns>
        public bool connectDB()
        {
            // Any failure, such as an unreachable server or wrong credentials, yields false, and
            // the exception does not reach the caller.
            try
            {
                // Inizializziamo il builder di connessione a db IBM DB2
                builder = new DB2ConnectionStringBuilder();
                builder.Server = this.ipServer;
                builder.Database = this.dataBase;
                builder.UserID = this.user;
                builder.Password = this.password;

                // Apriamo la connessione
                conDB = new DB2Connection(builder.ConnectionString);
                conDB.Open();

                // Torniamo il risultato
                return true;
            }
            catch (Exception err)
            {
                String erroreNew = err.Message;
                return false;
            }
        }
        /// <summary>
        /// Metodo che permette di chiudere il database
        /// </summary>
        /// <returns>True se lo il database chiude correttamente false se ci son dei problemi</returns>
        public bool cloDB()
        {
            try
            {
                // Returns false when the connection is already closed. It also returns false when
                // connectDB was never called, because a null conDB throws here and is caught.
                if (conDB.State == ConnectionState.Open)
                {
                    conDB.Close();
                    return true;
                }
            }
            catch (Exception err)
            {
            }
            return false;
        }
        /// <summary>
        /// Metodo che permette eliminare la tabella del database
        /// </summary>
        /// <returns>True tabella cancellata correttamente false tabella non cancellata</returns>
        public bool dropTableDB()
        {
            try
            {
                // Eseguiamo il comando SQL
                commandDB = new DB2Command();
                commandDB.Connection = conDB;
                commandDB.CommandText = dropDB2 + schemaDB2 + "." + tableDB;
                commandDB.ExecuteNonQuery();
                return true;
            }
            catch (Exception err)
            {
            }
            return false;
        }
        /// <summary>
        /// Metodo che permette l'inserimento di un record all'interno di una tabella DB
        /// </summary>
        /// <param name="field">Colonna da inserire</param>
        /// <param name="value">Valore del dato da inserire</param>
        /// <param name="notEqual">True per definire un diverso filtro</param>
        /// <param name="filter">Filtro da utilizzare se non si lavora con where=</param>
        /// <returns>True inserimento avvenuto correttamente false inserimento non avvenuto</returns>
        public bool insertDB(string field, ArrayList value, bool notEqual, string filter)
        {
            // field is appended right after the table name, so it must hold the column list and
            // the VALUES clause, for example " (VAL,TS) VALUES (?,?)". It needs one ? per element
            // of value, in the same order.
            try
            {
                // Controlliamo se esiste la tabella 
                if (existTab())
                {
                    String query = "";
                    bool execIns = true;

                    // Se non valore dobbiamo cercando il dato all'interno della tabella
                    if (notEqual)
                    {
                        // filter is raw SQL placed after WHERE. If it matches any row the insert
                        // is skipped, yet the method still returns true. So true means "already
                        // present or inserted".
                        query = "SELECT * FROM " + schemaDB2 + "." + tableDB + " WHERE " + filter;
                        commandDB = new DB2Command();
                        commandDB.Connection = this.conDB;
                        commandDB.CommandText = query;
                        DB2DataReader oDB = commandDB.ExecuteReader();
                        // Se non troviamo il valore procediamo con l'esecuzione della insert
                        execIns = (!oDB.Read());
                        oDB.Close();
                    }

                    // Se non abbiamo trovato il valore eseguiamo l'inserimento nella tabella
                    if (execIns)
                    {
                        // Nuovo comando per l'inserimento
                        commandDB = new DB2Command();
                        query = insDB2 + schemaDB2 + "." + tableDB + field;
                        // Salviamo tutti i parametri della query 
                        for (int i = 0; i < value.Count; i++)
                        {
                            // A null element in value throws here, and the whole insert returns
                            // false.
                            String tipoCol = value[i].GetType().ToString();
                            if (tipoCol.IndexOf("Int32") != -1)
                                this.commandDB.Parameters.Add(AddWithValue("@Parm" + i.ToString(), (int)value[i]));
                            else if (tipoCol.IndexOf("Double") != -1)
                            {
                                // The double is rounded through text: it is converted to decimal,
                                // formatted with df using "." as separator, and parsed back with
                                // the same nfi, so the current culture never affects the result.
                                // With a df of "0.00", 3.14159 becomes "3.14" and then 3.14. NaN,
                                // infinity, or a value beyond decimal range throws
                                // OverflowException in Convert.ToDecimal.
                                nfi.NumberDecimalSeparator = ".";
                                // Convertiamo il valore double
                                double par = Convert.ToDouble(Convert.ToDecimal(value[i]).ToString(df, nfi), nfi);
                                this.commandDB.Parameters.Add(AddWithValue("@Parm" + i.ToString(), par));
                            }
                            else if (tipoCol.IndexOf("Timestamp") != -1)
                                this.commandDB.Parameters.Add(AddWithValue("@Parm" + i.ToString(), value[i]));
                            else
                                this.commandDB.Parameters.Add(AddWithValue("@Parm" + i.ToString(), value[i].ToString()));

                            // Sostituiamo i parametri
                            query = this.repWild(query, i);
                        }
                        // The text is assigned only after the loop, because repWild rewrites it
                        // once per value.
                        commandDB.CommandText = query;
                        commandDB.Connection = this.conDB;
                        commandDB.ExecuteNonQuery();

                    }


                    return true;
                }

            }
            catch (Exception err)
            {
                String errore = err.Message;
            }
            return false;
        }
        /// <summary>
        /// Metodo che permette la modifica dei dati SQL da eseguire
        /// </summary>
        /// <param name="query">SQL da eseguire</param>
        /// <returns>Ritorna se l'update è fatto correttamente oppure no</returns>
        public bool updateDB(string query)
        {
            try
            {
                // Controlliamo se esiste la tabella 
                if (existTab())
                {
                    // Eseguiamo il comando
                    commandDB = new DB2Command();
                    commandDB.Connection = conDB;
                    commandDB.CommandText = query;
                    commandDB.ExecuteNonQuery();
                    return true;
                }
            }
            catch (Exception err)
            {
                String errore = err.Message;
            }
            return false;

        }
        /// <summary>
        /// Metodo che ritorna il contenuto delle tabelle DB2
        /// </summary>
        /// <param name="fields">nome delle colonne interessante per il query</param>
        /// <param name="filter">Filtri selezioni per la query</param>
        /// <returns>Il risulato della querry sotto forma di tablle in memoria, null se la query fallisce</returns>
        public List<ArrayList> letTable(String fields, string filter)
        {
            int iRow = -1;
            // Dati di ritorno
            DataTable dataX = new DataTable();
            // Dati di ritorno
            List<ArrayList> values = new List<ArrayList>();
            // Se i fields sono vuoti li evidenziamo
            if (fields.Length == 0 || fields == "*")
            {
                fields = "*";
            }
            else
            {
                char[] delimiterChars = { ',' };
                String nCol = columnTab[0].nameField;
                // Every occurrence of the first (key) column is removed and the key is put first,
                // so it is always column 0 of the result. For example, "VAL, ID, TS" with key ID
                // gives "ID,VAL, TS". The kept names keep their spaces, because Trim is used only
                // for the comparison.
                fields = String.Join(",", Array.FindAll(fields.Split(delimiterChars), f => f.Trim() != nCol));
                fields = nCol + "," + fields;
            }
            try
            {
                // filter follows the table name directly. Unlike in insertDB, it must carry its
                // own WHERE or ORDER BY keyword. An empty filter reads every row.
                String query = "SELECT " + fields + " FROM " + schemaDB2 + "." + tableDB + " " + filter;
                commandDB = new DB2Command();
                commandDB.Connection = conDB;
                commandDB.CommandText = query;

                DB2DataAdapter Adap = new DB2DataAdapter(commandDB);
                Adap.Fill(dataX);

                // Inserimento dei record letti all'interno della tabella
                for (int i = 0; i < dataX.Rows.Count; i++)
                {
                    ArrayList colSource = new ArrayList();
                    // Leggiamo il valore di ritorno 
                    object[] rowValues = dataX.Rows[i].ItemArray;
                    // Recuperiamo la colonna
                    System.Collections.IEnumerator mycolEnumerator = dataX.Columns.GetEnumerator();
                    // Primo elementp
                    mycolEnumerator.MoveNext();
                    // If the filled table reports an auto-increment key, the row label comes from
                    // the key value. Otherwise rows are labelled 0, 1, 2 in read order, and column
                    // 0 is returned as an ordinary entry.
                    DataColumn[] keyColumns = dataX.PrimaryKey;
                    int start = 0;
                    if (keyColumns.Length == 0 || !keyColumns[0].AutoIncrement)
                    {
                        // Prima colonna viene mantenuta in memoria la riga
                        iRow++;
                        // Definial le informazioni sulla colonna field
                        FieldColumn newFF = new FieldColumn();
                        // Every FieldColumn of one row carries the same row label.
                        newFF.row = iRow.ToString();
                        newFF.nameField = mycolEnumerator.Current.ToString();
                        newFF.objField = rowValues[0];
                        colSource.Add(newFF);
                        start = 1;
                    }
                    else
                    {
                        try
                        {
                            // The unboxing cast succeeds only for a boxed Int32. Any other key
                            // type falls back to the previous label plus one.
                            iRow = (int)rowValues[0];
                        }
                        catch (Exception err)
                        {
                            iRow++;
                        }
                    }
                    // Eseguiamo la scansione per il numero di colonne che dobbiamo estrarre
                    for (int j = start; j < rowValues.Length; j++)
                    {
                        // Definial le informazioni sulla colonna field
                        FieldColumn newFF = new FieldColumn();
                        newFF.row = iRow.ToString();
                        // The enumerator is advanced before each read. After column 0 has been
                        // consumed above, the name read here belongs to rowValues[j].
                        mycolEnumerator.MoveNext();
                        newFF.nameField = mycolEnumerator.Current.ToString();
                        newFF.objField = rowValues[j];
                        colSource.Add(newFF);
                    }
                    // Inseriamo il valore all'interno della tabella
                    values.Add(colSource);
                }


                // Adapter and DataTable are disposed only on the success path. The returned list
                // holds the cell values themselves, not the DataTable.
                Adap.Dispose();
                dataX.Dispose();
            }
            catch (Exception err)
            {
                // Una query fallita non torna una tabella vuota
                return null;
            }
            // An empty list means the query ran and found no rows. null means the query failed.
            return values;
        }
        
        /// <summary>
        /// Metodo che permette di cancellare i valori del database che fanno match con la query
        /// </summary>
        /// <param name="query">Espressione where che permette il match con i valori del database che devono essere cancellati</param>
        /// <returns>True righe cancellate correttamente false qualcosa è andato storto</returns>
        public bool deleteRowDB(string query)
        {
            // query is executed as the whole command text. It must be a complete DELETE statement,
            // not only a WHERE expression.
            try
            {
                // Controlliamo se esiste la tabella 
                if (existTab())
                {
                    // Eseguiamo il comando
                    commandDB = new DB2Command();
                    commandDB.Connection = conDB;
                    commandDB.CommandText = query;
                    commandDB.ExecuteNonQuery();
                    return true;
                }
            }
            catch (Exception err)
            {
                String trace = err.Message + "  " + query;
            }
            return false;
        }
        /// <summary>
        /// Metodo che verifica l'esistenza della tabella e la crea se non esiste
        /// </summary>
        /// <returns>Ritorn true se la tabella esiste o se è stata creata false se la tabella non viene creata</returns>
        private bool existTab()
        {
            // The schema name is not part of the lookup, so a table named tableDB in any schema
            // counts as existing and no CREATE is run. Any error in the lookup or the CREATE
            // returns false, and the calling method then returns false without running its own
            // command.
            try
            {
                // Verifica dell'esistenza del DB2
                var exists = conDB.GetSchema("Tables", new string[] { null, null, tableDB, "TABLE" }).Rows.Count > 0;

                // Se non esite
                if (!exists)
                {
                    // Eseguiamo la creazione della tabella
                    commandDB = new DB2Command();
                    commandDB.Connection = conDB;
                    commandDB.CommandText = this.tableDB2;
                    commandDB.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception err)
            {
                return false;
            }

        }
        /// <summary>
        /// Metodo che permette la sostituzione dei valori all'interno della query SQL
        /// </summary>
        /// <param name="sql">Query da eseguire</param>
        /// <param name="i">Numero del parametro da inserire</param>
        /// <returns>Ritorna la query da utilizzare nel comando SQL</returns>
        private string repWild(string sql, int i)
        {
            int pos = 0;
            // Controlla se c'è un carattere ?
            if ((pos = sql.IndexOf("?", 0)) != -1)
            {
                // Only the first ? is replaced per call. For i = 0, "VALUES (?,?)" becomes "VALUES
                // (@Parm0,?)"; for i = 1 it becomes "VALUES (@Parm0,@Parm1)". A ? anywhere earlier
                // in field, even inside a literal, is taken first.
                sql = sql.Substring(0, pos) + "@Parm" + i.ToString() + sql.Substring(pos + 1);
            }
            return sql;
        }

        /// <summary>
        /// Metodo che crea un parametro del comando SQL con il suo valore
        /// </summary>
        /// <param name="parm">Parametro da inserire</param>
        /// <param name="value">Valore da inserire</param>
        /// <returns>Ritorna il parametro del comando SQL</returns>
        private DB2Parameter AddWithValue(String parm, Object value)
        {
            // The parameter is created from the current commandDB. insertDB must therefore assign
            // the new insert command before calling this, and it adds the result to that command's
            // collection.
            DB2Parameter pp = commandDB.CreateParameter();
            pp.ParameterName = parm;
            pp.Value = value;
            return pp;
        }
        #endregion
    }
}
