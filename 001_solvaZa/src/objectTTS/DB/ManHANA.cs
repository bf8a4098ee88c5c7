namespace solvaZa.objectTTS.DB
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using Sap.Data.Hana;
    using System.Globalization;
    using solvaZa.objectTTS;
    using solvaZa.objectTTS.Util;

    /// <summary>
    /// Classe che serve a gestire i database SQL Hana per la TTS.
    /// </summary>
    public class ManHANA : InterDB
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
        private string schemaHANA;
        // Percorso IP del database
        private string ipServer;
        // Utente database 
        private string user;
        // Password utente database
        private string password;
        // Riferimento che implementa la tabella
        private List<FieldColumn> columnTab;
        // Query da eseguire nel database
        private string tableHANA;
        // Nome della seguenza da eseguire
        private string nameSeq;
        // Nome della colonna primaria
        private string primKey;

        // Query per eliminare la tabella del database HANA
        const String dropHANA = "DROP TABLE ";
        // Query per inserire i dati all'interno della tabella
        const String insHANA = "INSERT INTO ";
        // Query da eseguire per gli update
        const String upHANA = "UPDATE ";
        // Query per la cancellazione
        const String delHANA = "DELETE FROM ";

        // Riferimento alla classe util
        private Utility util = null;
        // Precisione del dato
        private Precision precision = null;
        // Stringa che contiene il formato del dato
        private String df = "";
        // Formatto dei numeri
        private NumberFormatInfo nfi = null;

        // Connessione al database
        private HanaConnection conDB = null;
        // Riferimento per le connesione 
        private HanaConnectionStringBuilder builder = null;
        // Comando da eseguire nel DB
        private HanaCommand commandDB = null;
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
        public ManHANA(string edataBase, string etabDB, List<FieldColumn> colTab, string eipServer, string euser, string epassword, Precision eprecision)
        {
            // Salviamo il nome del database
            this.dataBase = edataBase;
            this.tableDB = etabDB;
            int i = 0;
            // Se il database ha lo spazio dei nomi ne salviamo i valori
            if ((i = etabDB.IndexOf(".")) != -1)
            {
                // The schema keeps its trailing dot so it can be prefixed directly: "ABC.MEAS"
                // gives "ABC." and "MEAS". A leading dot, as in ".MEAS", leaves the schema empty
                // with no dot.
                this.schemaHANA = etabDB.Substring(0, i);
                if (this.schemaHANA.Length > 0)
                    this.schemaHANA += ".";
                this.tableDB = etabDB.Substring(i + 1);
            }
            else
            {
                // Without a dot the table name is used unqualified, so HANA resolves it in the
                // session's current schema.
                this.tableDB = etabDB;
                // Lo schema è quello impostato di default
                this.schemaHANA = "";
            }
            // Salviamo le informazioni per la connesione
            this.ipServer = eipServer;
            this.user = euser;
            this.password = epassword;
            this.columnTab = colTab;
            this.precision = eprecision;

            // Creiamo l'oggetto util
            this.util = new Utility();
            // Creiamo il formato di output del numero
            if (precision != null)
                this.df = util.formatDec(precision.precision, precision.nDecimal);
            // Creiamo il riferimento per il formato del numero
            this.nfi = new NumberFormatInfo();
            // Definiamo l'intestazione della tabella HANA
            defTab();

        }
        #endregion
        #region methods
        /// <summary>
        /// Metodo privato che esegui la creazione dell'intestazione della tabella HANA
        /// </summary>
        private void defTab()
        {
            // Senza precisione del dato valgono quelle di default
            Precision precision = this.precision ?? new Precision();
            // This text is built once and executed by existTab only when its probe query fails.
            tableHANA = "CREATE COLUMN TABLE " + schemaHANA + tableDB + " (";
            // Fino a che non scopriamo qual'è la colonna primeria del database
            // eseguiamo la scansione di tutte le colonne
            for (int i = 0; i < columnTab.Count; i++)
            {
                FieldColumn fC = columnTab[i];
                // Types are matched by substring of the full CLR type name, so objField must be a
                // non-null sample value. Any other type throws NotImplementedException out of the
                // constructor.
                String tipo = fC.objField.GetType().ToString();
                // Salvo la prima 
                if (i == 0)
                {
                    // The first column is always a BIGINT identity key, whatever its sample type.
                    // BY DEFAULT lets an insert supply its own key value; omitted values are
                    // generated.
                    primKey = fC.nameField;
                    // definiamo la chiave primaria del DB
                    tableHANA += fC.nameField + " BIGINT CS_FIXED GENERATED BY DEFAULT AS IDENTITY,";
                }
                else
                {
                    // Double columns become DECIMAL(precision, nDecimal), matching the rounding
                    // applied in insertDB. For example, precision 10 and nDecimal 2 give
                    // DECIMAL(10,2).
                    tableHANA += fC.nameField + " ";
                    if (tipo.IndexOf("Int32") != -1)
                        tableHANA += "INT,";
                    else if (tipo.IndexOf("String") != -1)
                        tableHANA += "NVARCHAR(" + precision.size.ToString() + ") NULL,";
                    else if (tipo.IndexOf("Double") != -1)
                        tableHANA += "DECIMAL(" + precision.precision.ToString() + "," + precision.nDecimal.ToString() + "),";
                    else if (tipo.IndexOf("Timestamp") != -1)
                        tableHANA += "TIMESTAMP DEFAULT CURRENT_TIMESTAMP,";
                    else
                        throw new NotImplementedException();

                }
            }
            // Definiamo la chiave primaria
            tableHANA += "PRIMARY KEY(" + primKey + "))";
        }
        /// <summary>
        /// Metodo che permette di connettersi al database
        /// </summary>
        /// <returns>True connessione avvenuta con successo, false se qualchecosa va storto</returns>
        public bool connectDB()
        {
            try
            {
                // Inizializziamo il builder di connessione al database
                builder = new HanaConnectionStringBuilder();
                builder.Server = ipServer;
                builder.CurrentSchema = "";
                builder.Database = this.dataBase;
                builder.UserName = this.user;
                builder.Password = this.password;

                // Apriamo la connessione
                conDB = new HanaConnection(builder.ConnectionString);
                conDB.Open();

                // Torniamo il risultato
                return true;
            }
            catch (Exception err)
            {
                // If the first open fails for any reason, a second attempt is made with Database
                // cleared, so the server's default database is used. false is returned only when
                // both attempts fail.
                try
                {
                    // Connessione al database come default
                    builder.Database = "";
                    // Apriamo la connessione
                    conDB = new HanaConnection(builder.ConnectionString);
                    conDB.Open();

                    // Torniamo il risultato
                    return true;
                }
                catch (Exception err1)
                {
                    return false;
                }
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
                // Eseguiamo la cancellazione della tabella HANA
                commandDB = new HanaCommand();
                commandDB.Connection = conDB;
                commandDB.CommandText = dropHANA + schemaHANA + tableDB;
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
            try
            {
                // Effettuiamo la transformazione del campo da inserire
                List<String> colMiss = new List<String>();
                // Devo eliminare la parentesi
                String temp = field;
                int pos = 0;
                // Parameter names are taken from field: the text before the first ) has its (
                // removed and is split at commas. For example, " (VAL,TS) VALUES (?,?)" gives "
                // VAL" and "TS", with the leading space kept. Without a ), the whole text is
                // split.
                if ((pos = temp.IndexOf(")")) != -1)
                { 
                    temp = temp.Substring(0, pos);
                }
                // Leviamo l'apertura della parentesi
                temp = temp.Replace("(", "");
                // I parametrei devono essere inseriti della stessa maniere
                while ((pos = temp.IndexOf(",")) != -1)
                {
                    String dato = temp.Substring(0, pos);
                    colMiss.Add(dato);
                    temp = temp.Substring(pos + 1);
                }
                colMiss.Add(temp);


                // Controlliamo se esiste la tabella 
                if (existTab())
                {

                    String query = "";
                    bool execIns = true;

                    // Se non valore dobbiamo cercando il dato all'interno della tabella
                    if (notEqual)
                    {
                        // filter is raw SQL placed after WHERE. If it matches any row the insert
                        // is skipped, but the method still returns true.
                        query = "SELECT * FROM " + schemaHANA + tableDB + " WHERE " + filter;
                        commandDB = new HanaCommand();
                        commandDB.Connection = this.conDB;
                        commandDB.CommandText = query;
                        HanaDataReader oDB = commandDB.ExecuteReader();
                        // Se non troviamo il valore procediamo con l'esecuzione della insert
                        execIns = (!oDB.Read());
                        oDB.Close();
                    }

                    // Se non abbiamo trovato il valore eseguiamo l'inserimento nella tabella
                    if (execIns)
                    {
                        // Nuovo comando per l'inserimento
                        commandDB = new HanaCommand();
                        // The ? markers stay as they are, and each parameter is named after the
                        // column at the same position. value must list its entries in the column
                        // order of field. It must not have more entries than there are names,
                        // otherwise colMiss[i] throws and the insert returns false.
                        query = insHANA + schemaHANA + tableDB + field;
                        // Salviamo tutti i parametri della query 
                        for (int i = 0; i < value.Count; i++)
                        {
                            // A null element in value throws here, and the whole insert returns
                            // false.
                            String tipoCol = value[i].GetType().ToString();
                            if (tipoCol.IndexOf("Int32") != -1)
                                this.commandDB.Parameters.AddWithValue(colMiss[i],(int)value[i]);
                            else if (tipoCol.IndexOf("Double") != -1)
                            {
                                // The double is rounded through text with a "." separator and
                                // parsed back with the same nfi, so the culture does not matter.
                                // With a df of "0.00", 2.71828 becomes 2.72. NaN, infinity, or a
                                // value beyond decimal range throws OverflowException.
                                nfi.NumberDecimalSeparator = ".";
                                // Convertiamo il valore double
                                Double par = Convert.ToDouble(Convert.ToDecimal(value[i]).ToString(df, nfi), nfi);
                                this.commandDB.Parameters.AddWithValue(colMiss[i], par);
                            }
                            else if (tipoCol.IndexOf("Timestamp") != -1)
                                this.commandDB.Parameters.AddWithValue(colMiss[i], value[i]);
                            else
                                this.commandDB.Parameters.AddWithValue(colMiss[i], value[i].ToString());
                        }
                        // The command text is set only after all parameters are added.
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
                    commandDB = new HanaCommand();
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
        /// Metodo che ritorna il contenuto delle tabelle HANA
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
            if (fields.Length == 0  || fields == "*")
            {
                fields = "*";
            }
            // Se ci sono degli specifici campi da usare aggiustiamo la query in modo che 
            // ci sia sempre la colonna autoincriment per l'indice della query
            else
            {
                // If this rewrite fails, for example with an empty columnTab, the exception is
                // caught and fields is used as passed.
                try
                {
                    char[] delimiterChars = { ',' };
                    String nCol = columnTab[0].nameField;
                    // The key column is removed wherever it appears and put first. For example,
                    // "VAL, ID" with key ID gives "ID,VAL".
                    fields = String.Join(",", Array.FindAll(fields.Split(delimiterChars), f => f.Trim() != nCol));
                    fields = nCol + "," + fields;
                }
                catch(Exception errx)
                { }
            }
            try
            {
                // filter follows the table name directly, so it must carry its own WHERE keyword.
                // An empty filter reads every row.
                String query = "SELECT " + fields + " FROM " + schemaHANA + tableDB + " " + filter;
                commandDB = new HanaCommand();
                commandDB.Connection = conDB;
                commandDB.CommandText = query;

                HanaDataAdapter Adap = new HanaDataAdapter(commandDB);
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
                    // With an auto-increment key reported, the row label comes from the key value.
                    // Otherwise rows are labelled 0, 1, 2 in read order, and column 0 is returned
                    // as an ordinary entry.
                    DataColumn[] keyColumns = dataX.PrimaryKey;
                    int start = 0;
                    if (keyColumns.Length == 0 || !keyColumns[0].AutoIncrement)
                    {
                        // Prima colonna viene mantenuta in memoria la riga
                        iRow++;
                        // Definial le informazioni sulla colonna field
                        FieldColumn newFF = new FieldColumn();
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
                            // A BIGINT key read as Int64 does not unbox to int. In that case the
                            // label falls back to the previous label plus one.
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
                        // The enumerator moves before each read, so the name matches rowValues[j].
                        mycolEnumerator.MoveNext();
                        newFF.nameField = mycolEnumerator.Current.ToString();
                        newFF.objField = rowValues[j];
                        colSource.Add(newFF);
                    }
                    // Inseriamo il valore all'interno della tabella
                    values.Add(colSource);
                }


                Adap.Dispose();
                dataX.Dispose();
            }
            catch (Exception err)
            {
                // Una query fallita non torna una tabella vuota
                return null;
            }
            // An empty list means no rows were found. null means the query failed.
            return values;
        }
        /// <summary>
        /// Metodo che permette di cancellare i valori del database che fanno match con la query
        /// </summary>
        /// <param name="query">Espressione where che permette il match con i valori del database che devono essere cancellati</param>
        /// <returns>True righe cancellate correttamente false qualcosa è andato storto</returns>
        public bool deleteRowDB(string query)
        {
            // query is executed as the whole command text, so it must be a complete statement.
            try
            {
                // Controlliamo se esiste la tabella 
                if (existTab())
                {
                    // Eseguiamo il comando
                    commandDB = new HanaCommand();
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
            try
            {
                // Existence is probed by counting rows. Any failure of this query, not only a
                // missing table, leads to a CREATE attempt. If that CREATE also fails, false is
                // returned and the caller skips its command.
                String st = String.Format("SELECT COUNT(*) FROM " + schemaHANA + tableDB);
                // Verifica dell'esistenza della tabella in HANA
                commandDB = new HanaCommand();
                commandDB.Connection = conDB;
                commandDB.CommandText = st;
                bool createTab = false;
                try
                {
                    // The count itself is not used; only whether the statement runs matters.
                    commandDB.ExecuteScalar();
                }
                catch (Exception err)
                {
                    createTab = true; 
                }
                // Se non esite
                if (createTab)
                {
                    // Eseguiamo la creazione della tabella
                    commandDB = new HanaCommand();
                    commandDB.Connection = conDB;
                    commandDB.CommandText = tableHANA;
                    commandDB.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception err)
            {
                return false;
            }

        }
         #endregion

    }
}
