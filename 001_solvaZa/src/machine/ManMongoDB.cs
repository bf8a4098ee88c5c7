using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using solvaZa.machine.connMachine;
using solvaZa.objectTTS;
using DB = solvaZa.objectTTS.DB;
using MongoDB.Bson;
using MongoDB.Driver;

namespace solvaZa.machine
{
    public class ManMongoDB
    {

        /// <summary>
        /// Collection of this machine, which putMongoDB and upMongoDB reopen by name.
        /// </summary>
        private String colMongoDB = "";

        private const int and = 0;
        private const int or = 1;
        private const int nor = 2;
        private ConnMachine<DataBaseParm> mach = null;
        private MongoServerAddress server = null;
        private MongoCredential mongoCredential = null;
        private MongoClientSettings mongoClientSettings = null;
        private IMongoClient client = null;
        private IMongoDatabase database = null;
        private IMongoCollection<BsonDocument> collection = null;
        private BsonDocument document = null;

        private String[] fieldQuery = null;
        private List<DB.FieldColumn> filterQuery = null;
        private int operatorCond = and;

        private String ipUrlMongoDB = "";
        private String dbMongoDB = "";
        private String user = "";
        private String passw = "";

        private ArrayList dbIn = null;


        public ManMongoDB(ConnMachine<DataBaseParm> emach)
        {
            if (SignalState.isFlsecur())
            {

                mach = emach;
                ipUrlMongoDB = mach.conn.eURL;
                // tabDB is read as "database.collection" split at the first dot, so "plant.parts"
                // gives database "plant" and collection "parts", and "plant.a.b" gives collection
                // "a.b". Without a dot no client is built and the collection stays null.
                int iposi = mach.conn.tabDB.IndexOf(".");
                if (iposi != -1)
                {
                    dbMongoDB = mach.conn.tabDB.Substring(0, iposi);
                    colMongoDB = mach.conn.tabDB.Substring(iposi + 1);
                    user = mach.conn.user;
                    passw = mach.conn.passw;
                    try
                    {
                        // The port is fixed at 27017; the settings supply only the host.
                        server = new MongoServerAddress(ipUrlMongoDB, 27017);
                        mongoClientSettings = new MongoClientSettings();
                        mongoClientSettings.Server = server;
                        // Credentials are attached only when a user is set, and they authenticate
                        // against the same database that holds the collection.
                        if (user.Length > 0)
                        {
                            mongoCredential = MongoCredential.CreateCredential(dbMongoDB, user, passw);
                            mongoClientSettings.Credential = mongoCredential;
                        }
                        client = new MongoClient(mongoClientSettings);
                        database = client.GetDatabase(dbMongoDB);
                        collection = database.GetCollection<BsonDocument>(colMongoDB);
                    }
                    catch (Exception) { }

                }

            }
            else
            {
                SignalState.msgBox();
            }
        }


        /// <summary>
        /// letDataMongoDB(field String -> "*" or "nameField1,nameField2,... nameFieldN")
        /// Si solo desea consultar un campo en particular, por ejemplo el barcode, 
        /// el parámetro fields será barcode. Siempre el nombre del fields son separados por coma (,).
        /// Ejemplo: barcode,refmt o material.refmt,type
        /// Nota: si el tipo de campo es un documento json(campo anidado) debe indicar los campos a traer con (.) por ejemplo. material.refmt
        /// Si solo se indica "material" solo se buscará el primer encontrado de campo material y no continuará con busqueda de la misma en(rutas).
        /// Si enviar filter de consulta la consulta se hará sin filter.
        /// Si desea que en la consulta se indiquen ciertos criterios de búsqueda 
        /// puede enviar una lista de campos(List<FieldColumn>) con 
        /// -> Field.row = $eq || $ne || $lt || $lte || $gt || $gte  ($eq es =  igual;  $ne es !=  distinto;  $lt es <;  $lte es <=;  $gt es >;  $gte es >=)
        /// -> Field.nameField = nombre del campo a consultar (letra mayusculas y minusculas sensitivos)
        /// -> Field.objfield = El contenido del campo (valor)
        /// Nota: los campos del filter de comparación se evaluan con and 'F1 y F2 y F3 ...', no es posible con nor o or. 
        /// Solo por el momento es posible buscar valores que sean añidos, no se pueden buscar valores que estén dentro de rutas en el documento json.
        /// </summary>
        /// <param name="field"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public ArrayList letDataMongoDB(String field, List<DB.FieldColumn> filter)
        {

            dbIn = new ArrayList();
            // Field names are split on commas with no trimming, so "barcode, refmt" looks for "
            // refmt" with its leading space.
            fieldQuery = field.Split(',');
            filterQuery = filter;
            List<FilterDefinition<BsonDocument>> cond = new List<FilterDefinition<BsonDocument>>();
            if (filterQuery != null && filterQuery.Count > 0)
            {
                foreach (var item in filterQuery)
                {
                    var filter1 = Builders<BsonDocument>.Filter;
                    FilterDefinition<BsonDocument> filter2 = null;
                    switch (item.row)
                    {
                        case "$eq":
                            filter2 = filter1.Eq(item.nameField, item.objField);
                            break;
                        case "$ne":
                            filter2 = filter1.Ne(item.nameField, item.objField);
                            break;
                        case "$lt":
                            filter2 = filter1.Lt(item.nameField, item.objField);
                            break;
                        case "$lte":
                            filter2 = filter1.Lte(item.nameField, item.objField);
                            break;
                        case "$gt":
                            filter2 = filter1.Gt(item.nameField, item.objField);
                            break;
                        case "$gte":
                            filter2 = filter1.Gte(item.nameField, item.objField);
                            break;
                    }
                    cond.Add(filter2);

                }
            }
            FilterDefinition<BsonDocument> filtro = null;

            // The first condition seeds the combined filter and every later one is joined to it,
            // so a single condition is used as it is.
            bool first = true;
            if (cond.Count > 0)
            {
                switch (operatorCond)
                {
                    case and:
                        foreach (FilterDefinition<BsonDocument> c1 in cond)
                        {
                            if (first)
                            {
                                filtro = c1;
                            }
                            else
                            {
                                filtro &= c1;
                            }
                            first = false;
                        }
                        break;
                    case or:
                        foreach (FilterDefinition<BsonDocument> c1 in cond)
                        {
                            if (first)
                            {
                                filtro = c1;
                            }
                            else
                            {
                                filtro |= c1;
                            }
                            first = false;
                        }
                        break;
                }
            }

            // A null filtro means no conditions were given, and getDocunent then queries with an
            // empty document, which matches every record.
            getDocunent(collection, filtro);

            return dbIn;
        }

        private void getDocunent(IMongoCollection<BsonDocument> collection, FilterDefinition<BsonDocument> filtro)
        {
            try
            {
                IAsyncCursor<BsonDocument> list = null;
                if (filtro == null)
                {
                    list = collection.FindSync(new BsonDocument());
                }
                else
                {
                    list = collection.FindSync(filtro);
                }
                int row = 0;
                while (list.MoveNext())
                {
                    var batch = list.Current;
                    String key = "";
                    foreach (var document in batch)
                    {
                        row++;
                        scanBsDocument(document, key, row);
                    }
                }

            }
            catch (Exception)
            {
                // a query that fails partway gives no rows, which the machine shows as invalid
                dbIn.Clear();
            }
        }

        /// <summary>
        /// Each call gives one entry in dbIn holding that document's plain fields. Array elements
        /// recurse with the array name as prefix, so element fields come out as separate entries
        /// that keep the parent's row number; "items" holding {"code":1} gives "items_code".
        /// </summary>
        private void scanBsDocument(BsonDocument document, String keyPre, int row)
        {
            ArrayList rowData = new ArrayList();
            String key1 = "";
            String dato = "";
            if (keyPre.Length > 0)
            {
                // The separator is added only below the top level, so top-level names have no
                // prefix.
                keyPre += "_";
            }
            foreach (var doc in document)
            {
                key1 = keyPre + doc.Name;
                // Only arrays of documents are flattened. An array of plain values, and a nested
                // document that is not in an array, fall to the else branch and are written whole
                // as their ToString text.
                if (doc.Value.IsBsonArray && doc.Value.AsBsonArray.All(v => v.IsBsonDocument))
                {
                    BsonArray array = doc.Value.AsBsonArray;
                    foreach (BsonDocument item in array)
                    {
                        scanBsDocument(item, key1, row);
                    }

                }
                else
                {
                    bool selec = true;
                    if (fieldQuery != null && fieldQuery.Length > 0)
                    {
                        selec = false;
                        foreach (String field in fieldQuery)
                        {
                            // Matching is by substring, so "bar" also selects "barcode" and
                            // "sidebar", and "*" selects every field. When nothing matches, the
                            // document adds no entry.
                            if (key1.IndexOf(field) != -1 || field.Equals("*"))
                            {
                                selec = true;
                                break;
                            }
                        }
                    }
                    if (selec)
                    {
                        dato = doc.Value.ToString();
                        DB.FieldColumn column = new DB.FieldColumn();
                        // row is stored as text, for example 3 becomes "3".
                        column.row = row + "";
                        column.nameField = key1;
                        column.objField = dato;
                        rowData.Add(column);
                    }
                }
            }
            // Documents with no selected field add nothing, so dbIn can have fewer entries than
            // matched records.
            if (rowData.Count > 0)
            {
                dbIn.Add(rowData);
            }
        }

        /// <summary>
        /// El formato de envio es una lista FieldColumn, 
        /// donde el objeto nameField es el nombre del campo a insertar en el documento json
        /// y objField lo que contiene el campo. Si se desea insertar subcampos se puede enviar
        /// otra List FieldColumn dentro del objField.
        /// </summary>
        /// <param name="outMach"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool putMongoDB(List<DB.FieldColumn> outMach)
        {
            bool res = false;
            try
            {
                // The collection is looked up again by name on each call.
                collection = database.GetCollection<BsonDocument>(colMongoDB);
                document = new BsonDocument();
                putDocument(document, outMach);
                collection.InsertOne(document);
                res = true;
            }
            catch (Exception) { }
            return res;
        }

        private void putDocument(BsonDocument document, List<DB.FieldColumn> outMach)
        {

            foreach (DB.FieldColumn item in outMach)
            {
                // A value whose runtime type name contains "List" is treated as a
                // List<DB.FieldColumn> and becomes a nested sub-document under nameField.
                if (item.objField.GetType().ToString().IndexOf("List") != -1)
                {
                    List<DB.FieldColumn> itemSub = (List<DB.FieldColumn>)item.objField;
                    BsonDocument document1 = new BsonDocument();
                    // The sub-document is attached before it is filled; it is the same object, so
                    // fields added by the recursive call still end up in the parent.
                    document.Add(item.nameField, document1);
                    putDocument(document1, itemSub);
                    continue;
                }
                Dictionary<String, Object> prop = new Dictionary<string, object>();
                // A nameField that is already in the document makes the add throw, and putMongoDB
                // then returns false with nothing inserted.
                prop.Add(item.nameField, item.objField);
                document.AddRange(prop);
            }

        }


        /// <summary>
        /// Indicar solo el par clave valor como argumento no base, mira km1 &lt; 100000 
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool upMongoDB(DB.FieldColumn key, DB.FieldColumn field)
        {
            bool res = false;
            try
            {
                collection = database.GetCollection<BsonDocument>(colMongoDB);
                Dictionary<String, Object> prop = new Dictionary<string, object>();
                // Only the first pair of each argument is used: key chooses the record by equality
                // and field is the single value to set.
                prop.Add(key.nameField, key.objField);
                BsonDocument keyD = new BsonDocument(prop);
                Dictionary<String, Object> prop1 = new Dictionary<string, object>();
                prop1.Add(field.nameField, field.objField);
                BsonDocument fieldD = new BsonDocument(prop1);
                upDocunent(keyD, fieldD);
                // res becomes true once the server has taken the update; its error throws to the
                // catch.
                res = true;
            }
            catch (Exception) { }
            return res;
        }

        private void upDocunent(BsonDocument key, BsonDocument field)
        {
            // UpdateOne changes only the first matching document, and Set adds the field when the
            // document does not already have it.
            collection.UpdateOne(Builders<BsonDocument>.Filter.Eq(key.FirstOrDefault().Name, key.FirstOrDefault().Value),
            Builders<BsonDocument>.Update.Set(field.FirstOrDefault().Name, field.FirstOrDefault().Value));
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void killer()
        {
            try { } catch (Exception) { }

        }

    }
}
