/*
 * Builds and applies the setup data behind a web configuration page. On a GET it gathers from the
 * Ttsman manager the machine configurations with their OPC tag tables, the master list, the mask
 * and mask-type arrays, the Heidenhain connection list and the host settings into one JSON array,
 * strips diacritics from it, and appends it to the query as varJson. On an "apply" POST it parses
 * the edited JSON back into StructMachine, StructMaster/StructSlave/StructHwo trees and BundOPC
 * tag bundles through the extractJSON helpers. It writes the host and database settings straight
 * into objMan.strTTS, then passes a rebuilt bundle to HTTPServer.strTTS.setAllConf.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Runtime.CompilerServices;
using solvaZa.objectTTS.DB;
using solvaZa.objectTTS.OPC;
using solvaZa.objectTTS.VAC;
using solvaZa.objectTTS.StructDat;
using solvaZa.objectTTS.Util;
using solvaZa.manHTTP;
using Newtonsoft.Json;


namespace solvaZa.userTTS
{
    /// <summary>
    /// Both request methods carry MethodImplOptions.Synchronized, so each locks on this instance
    /// and calls to them on the same object never overlap.
    /// </summary>
    public class ManRequest
    {
        /// struttura temporanea per il dataTable
        /// <remarks> struttura temporanea per la gestione dei dataTable </remarks>
        public class StrutcWebMachine
        {
            /// <summary>
            /// Stays null until getRequest fills it with one entry from objMan.getAllMachineConf().
            /// </summary>
            public StructMachine structMach = null; // temporaneo di tipo struttura
            /// <summary>
            /// Holds the tag table that objMan.getTabOPC returns for the machine's type, so
            /// machines of the same type get the same table.
            /// </summary>
            public ArrayList tabOPC = null;         // arraylist dei tag opc

        }
        /// <summary>
        /// Both fields start as new empty objects, so extractJSONMac can add tags without null
        /// checks and the caller can test fieldbOPC.Count directly.
        /// </summary>
        public class StrutcFromWeb
        {
            public StructMachine structMach = new StructMachine();
            public ArrayList fieldbOPC = new ArrayList();
        }
        /// <summary>
        /// hostCon starts as an empty string; getRequest fills all three fields from objMan.strTTS
        /// before this object is serialized.
        /// </summary>
        public class StrutcHostConWeb
        {
            public string hostCon = "";
            public StructIniDB structIniDB = null;
            public StructIniVAC structIniVAC = null;
        }
        /// <summary>
        /// These four fields are reassigned on every getRequest call, replacing the previous values
        /// rather than merging with them.
        /// </summary>
        List<solvaZa.objectTTS.StructDat.StructMachine> machineConf = null;
        List<solvaZa.objectTTS.StructDat.StructMaster> listMaster = null;
        List<string> listMask = null;
        List<string> listMaskType = null;



        public ManRequest()
        {}
        /// Elabora la risposta alla richiesta iniziale WEB
        /// <param name="objMan">Gestore TTS</param>
        /// <returns> stringa vuota</returns>
        
        [MethodImpl(MethodImplOptions.Synchronized)]
        public String initWeb(Ttsman objMan)
        {
            // Returns the empty string no matter what state objMan is in.
            return "";
        }


            /// Gestisce le richieste WEB GET HTTP
            /// <remarks> Viene elaborata la richiesta GET</remarks>
            /// <param name="query">HTTP query</param>
            /// <param name="objMan">Gestore TTS</param>
            /// <returns>Ritorna la risposta</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public String getRequest(String query, Ttsman objMan)
        {
            /// il bundle contiene il setup:
            /// macchine e variabili OPC, programmi master slave,
            /// maschere, tipi maschera, connessioni Heidenhain e host
            ArrayList bundle = new ArrayList();

            // Bundle slot 0: each machine paired with its OPC tag table. Slots 1 to 5 follow in
            // the order they are added below.
            List<StrutcWebMachine> ListStrutcWebMachine = new List<StrutcWebMachine>();

            // The result is kept in the machineConf field, so whatever the previous call stored is
            // replaced.
            machineConf = objMan.getAllMachineConf();

            foreach (var conf in machineConf)
            {
                StrutcWebMachine astruct = new StrutcWebMachine();
                astruct.structMach = conf;
                // Tables are looked up by machine type, not by machine, so two machines of one
                // type carry identical tag lists in the JSON.
                astruct.tabOPC = objMan.getTabOPC(conf.type);
                ListStrutcWebMachine.Add(astruct);
            }

            bundle.Add(ListStrutcWebMachine);

            // Slot 1 is this same list object, not a copy, so it serializes whatever
            // objMan.strTTS.listObject holds at this moment.
            listMaster = objMan.strTTS.listObject;
            bundle.Add(listMaster);

            listMask = new List<String>();
            // Slots 2 and 3 are copied element by element from the CmaskF and TypmskF arrays, so
            // each list has the same length and order as its array.
            String[] ListMask = objMan.CmaskF;
            foreach (var mask in ListMask)
            {
                listMask.Add(mask);
            }
            bundle.Add(listMask);

            listMaskType = new List<String>();
            String[] ListTypeMask = objMan.TypmskF;
            foreach (var typeMask in ListTypeMask)
            {
                listMaskType.Add(typeMask);
            }
            bundle.Add(listMaskType);

            Utility ut = new Utility();
            // Slot 4 is the Heidenhain connection list that Utility.readConHeidenhain returns.
            List<string> listConHeidenhain = ut.readConHeidenhain();
            bundle.Add(listConHeidenhain);

            // Slot 5 groups the host string with the DB and VAC ini structures, which keeps them
            // as one JSON object instead of three array entries.
            StrutcHostConWeb hostConWeb = new StrutcHostConWeb();
            hostConWeb.hostCon = objMan.strTTS.hostCon;
            hostConWeb.structIniDB = objMan.strTTS.structIniDB;
            hostConWeb.structIniVAC = objMan.strTTS.structIniVAC;

            bundle.Add(hostConWeb);

            // The six slots serialize as a JSON array whose position decides meaning, so changing
            // the Add order above changes how every index is read.
            String BundString = JsonConvert.SerializeObject(bundle);
            BundString = BundString.Replace("&", "\\u0026");
            // Decomposing first turns an accented letter such as "é" into "e" plus a combining
            // accent, so the loop below can drop the accent and keep "e".
            String normal = BundString.Normalize(NormalizationForm.FormD);
            StringBuilder stringBuilder = new StringBuilder(normal.Length);
            for (int i = 0; i < normal.Length; i++)
            {
                Char c = normal[i];
                UnicodeCategory uc = CharUnicodeInfo.GetUnicodeCategory(c);
                // Only NonSpacingMark characters are dropped. Any other character, including a
                // precomposed letter with no decomposition, is kept as it is.
                if (uc != UnicodeCategory.NonSpacingMark)
                {
                    stringBuilder.Append(c);
                }
            }
            // Recomposing restores canonical form for whatever characters remain after the marks
            // are removed.
            BundString = stringBuilder.ToString().Normalize(NormalizationForm.FormC);

            // pro forma
            if (query.Length == 0)
                query = "varJson=" + BundString;
            else
            {
                // A non-empty query gets the JSON only if it contains "setup". For example
                // "page=setup" becomes "page=setup&varJson=[...]", while "page=info" comes back
                // unchanged.
                if (query.Contains("setup"))
                    query += "&varJson=" + BundString;
            }

            // The caller receives the query string itself, now carrying the bundle when one of the
            // two branches above applied.
            return query;

         }

        /// Elabora la risposta ala richiesta WEB
        /// <remarks> Risponde ala richiesta di questo componente</remarks>
        /// <param name="body">corpo della richiesta POST</param>
        /// <param name="objMan">Gestore TTS</param>
        /// <returns>Ritorna la risposta</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public String postRequest(String body, Ttsman objMan)
        {
           
            // Any exception, including one from the split or the inner processing, is caught here.
            // The method then returns body unchanged in every case.
            try
            { 
                // mi arriva una stringa contenente json
                String[] arrayKeyVar = body.Split('&');

                // mi arriva dal client il generale
                if (arrayKeyVar.Length == 2 && arrayKeyVar[0].Contains("apply"))
                {
                    // json da elaborare
                    String confJsm = arrayKeyVar[1].Replace("confJs=", "").Replace("|||", " ").Replace("*||*", ">");

                    // inizio elaborazione ----------------------------------------------------------
                    try
                    {
                        // These three lists are filled from the posted JSON and become separate
                        // slots of the bundle passed to setAllConf.
                        List<StructMachine> listMachine = new List<StructMachine>();
                        List<BundOPC> listBundOpc = new List<BundOPC>();
                        List<StructMaster> arrMast = new List<StructMaster>();

                        // The posted JSON is read as an array by position: slot 0 holds the
                        // machines, slot 1 the masters and slot 4 the host settings. Slots 2 and 3
                        // are not read here.
                        ArrayList strMachine = JsonConvert.DeserializeObject<ArrayList>(confJsm);

                        // Each slot is serialized back to text and parsed again, because ArrayList
                        // elements come out of Newtonsoft as JSON tokens rather than typed
                        // objects.
                        ArrayList structMch = JsonConvert.DeserializeObject<ArrayList>(strMachine[0].ToString());
                        ArrayList structMast = JsonConvert.DeserializeObject<ArrayList>(strMachine[1].ToString());

                        /// --------------------------------------
                        /// Machine
                        foreach (var item in structMch)
                        {
                            // Each machine is an object whose known keys become StructMachine
                            // fields. Every other key except "img" is read as an array of OPC
                            // tags.
                            var dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(item.ToString());
                            StrutcFromWeb strutcFrom = extractJSONMac(dic);
                            // The log flag is then reduced to "1" when its text contains "TRUE" in
                            // any case and to "0" otherwise. For example, "True" gives "1" and
                            // "false" gives "0".
                            solvaZa.objectTTS.StructDat.StructMachine structMachSingle = strutcFrom.structMach;

                            // workaround
                            structMachSingle.log = structMachSingle.log.ToUpper().Contains("TRUE") ? "1" : "0";

                            listMachine.Add(structMachSingle);
                            // A BundOPC is created only when the machine brought at least one tag,
                            // and it is keyed by the machine type rather than by the machine
                            // itself.
                            if (strutcFrom.fieldbOPC.Count > 0 )
                            { 
                                objectTTS.OPC.BundOPC bundOpc = new objectTTS.OPC.BundOPC();
                                bundOpc.typeMach = strutcFrom.structMach.type;
                                bundOpc.tabOPC = strutcFrom.fieldbOPC;
                                listBundOpc.Add(bundOpc);
                            }
                        }
                        ///
                        /// Master
                        foreach (var item in structMast)
                        {
                            // Each master object is converted by extractJSONmast, which also
                            // descends into its slaves and their hwo entries.
                            var dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(item.ToString());
                            StructMaster structMast1 = extractJSONmast(dic);
                            arrMast.Add(structMast1);
                        }

                        // hostConf
                        var dicHostCon = JsonConvert.DeserializeObject<Dictionary<string, object>>(strMachine[4].ToString());
                        // Host, DB and VAC values are written into objMan.strTTS here, before the
                        // bundle is built, so an exception later in this block leaves them changed
                        // but skips setAllConf.
                        extractJSONHost(dicHostCon, objMan);

                        // impostazione web
                        ArrayList bundle = new ArrayList();

                        /// macchine e spostamento
                        bundle.Add(new ArrayList(arrMast));

                        // mask
                        ArrayList arrmask = new ArrayList();
                        // Mask entries pair the two arrays by index, so entry i takes its number
                        // from i, its type from TypmskF[i] and its text from CmaskF[i]. For
                        // example, index 2 gives nmask "2".
                        String[] typMask = objMan.TypmskF;
                        String[] mask = objMan.CmaskF;

                        // The loop bound comes from CmaskF alone, so TypmskF must have at least as
                        // many entries.
                        for (int i = 0; i < mask.Length; i++)
                        {
                            StructMask amask = new StructMask();
                            amask.nmask = i.ToString();
                            amask.type = typMask[i];
                            amask.mask = mask[i];

                            arrmask.Add(amask);
                        }
                        bundle.Add(arrmask);

                        /// varie
                        bundle.Add(new ArrayList(listMachine));

                        // hostCon
                        ArrayList arrhostCon = new ArrayList();
                        // This host slot adds structIniWebServer as a fourth entry, unlike the
                        // three-field StrutcHostConWeb that getRequest sends.
                        arrhostCon.Add(objMan.strTTS.hostCon);
                        arrhostCon.Add(objMan.strTTS.structIniDB);
                        arrhostCon.Add(objMan.strTTS.structIniVAC);
                        arrhostCon.Add(objMan.strTTS.structIniWebServer);

                        // The bundle sent to setAllConf is ordered as masters, masks, machines,
                        // host settings, then OPC bundles. This differs from the order getRequest
                        // uses.
                        bundle.Add(arrhostCon);

                        /// opc aggiunte
                        bundle.Add(new ArrayList(listBundOpc));

                        // alla classe di gestione
                        HTTPServer.strTTS.setAllConf(bundle);
                    }
                    catch (Exception)
                    { }
                }
                // post Save
                else if (arrayKeyVar.Length == 2 && arrayKeyVar[0].Contains("save"))
                {

                }
            }
            catch (Exception)
            {}
        

            // The response is the POST body itself, unchanged, whichever branch ran and whether or
            // not it failed.
            return body;

        }

       
        /// <summary>
        /// Walks every key of one machine object. Keys it does not name fill StructMachine fields,
        /// stay at their defaults when absent, and "img" is skipped.
        /// </summary>
        private StrutcFromWeb extractJSONMac(Dictionary <string, object> elem)

        {
            StructMachine structMach = new StructMachine();
            StrutcFromWeb strutcFrom = new StrutcFromWeb();

            // The keys are copied into a list first, and each key is then looked up in elem inside
            // the switch.
            List<string> keyLst= new List<string>(elem.Keys);

            foreach (var key in keyLst)
            switch(key)
            {
                case "type":
                   structMach.type = elem[key].ToString();
                    break;

                case "desc":
                    structMach.desc = elem[key].ToString();
                    break;
                
                case "typeCon":
                    structMach.typeCon = elem[key].ToString();
                    break;

                case "eUrl":
                    structMach.eUrl = elem[key].ToString();
                    break;

                case "tabFile":
                    structMach.tabFile = elem[key].ToString();
                    break;

                case "user":
                    structMach.user = elem[key].ToString();
                    break;

                case "password":
                    structMach.password = elem[key].ToString();
                    break;

                case "add":
                    structMach.add = elem[key].ToString();
                    break;

                case "vc":
                    structMach.vc = elem[key].ToString();
                    break;

                case "position":
                    structMach.position = elem[key].ToString();
                    break;

                case "cadenza":
                    structMach.cadenza = elem[key].ToString();
                    break;

                case "log":
                    structMach.log = elem[key].ToString();
                    break;

                case "img":
                    break;

                // Any unrecognised key, not only a dedicated tag key, is parsed as a JSON array.
                // Tags from several such keys are all appended to the same fieldbOPC list.
                default: // fieldOpc
                    ArrayList arr = JsonConvert.DeserializeObject<ArrayList>(elem[key].ToString());
                    if (arr.Count > 0)
                    {
                        // ogni tag contiene la struttura FieldOPC
                        foreach (var tagNode in arr)
                        {
                            FieldOPC fieldOpc = new FieldOPC();
                            Dictionary<string, object> f_elem;
                            // Each tag is parsed into a dictionary, and only access, comment,
                            // item, row and varType are read. Missing ones keep the FieldOPC
                            // defaults.
                            f_elem = JsonConvert.DeserializeObject<Dictionary<string, object>>(tagNode.ToString());

                            List<string> ListKey = new List<string>(f_elem.Keys);
                            foreach (var keyTag in ListKey)
                                switch (keyTag)
                                {

                                    case "access":
                                        fieldOpc.access = f_elem[keyTag].ToString();
                                        break;

                                    case "comment":
                                        fieldOpc.comment = f_elem[keyTag].ToString();
                                        break;

                                    case "item":
                                        fieldOpc.item = f_elem[keyTag].ToString();
                                        break;

                                    case "row":
                                        
                                        // A row can name an external string file in x.CSV form.
                                        fieldOpc.row = f_elem[keyTag].ToString();
                                        // gestisce la il riferimento al file esterno di stringa formato x.CSV
                                        String[] ar = fieldOpc.row.Split('.');
                                        // Only the text before the first dot is kept. For example,
                                        // "alarms.CSV" becomes "alarms", and "12" stays "12".
                                        fieldOpc.row = ar[0];
                                        break;

                                    case "varType":
                                        fieldOpc.varType = f_elem[keyTag].ToString();
                                        break;
                                }
                            
                            // The tag is appended even if none of its keys matched, giving a
                            // FieldOPC with default values.
                            strutcFrom.fieldbOPC.Add(fieldOpc);
                        }
                    }
                    break;
            }

           
            strutcFrom.structMach = structMach;
            return strutcFrom;
        }
        /// <summary>
        /// Converts one master object, ignoring unknown keys. parmMast keeps the raw deserialized
        /// ArrayList, with elements left as JSON tokens.
        /// </summary>
        private StructMaster extractJSONmast(Dictionary<string, object> elem)
        {
            StructMaster structMast = new StructMaster();
            // slaveA is created before the key loop, so a master without a "slaveA" key still ends
            // up with an empty list instead of null.
            structMast.slaveA = new ArrayList();

            List<string> keyLst = new List<string>(elem.Keys);

            foreach (var key in keyLst)
                switch (key)
                {
                    case "add":
                        structMast.add = elem[key].ToString();
                        break;

                    case "type":
                        structMast.type = elem[key].ToString();
                        break;

                    case "desc":
                        structMast.desc = elem[key].ToString();
                        break;

                    case "parmMast":

                        String strj = elem[key].ToString();
                        ArrayList arrParMas = JsonConvert.DeserializeObject<ArrayList>(strj);
                        structMast.parmMast = arrParMas;
                        break;

                    case "confM":
                        structMast.confM = elem[key].ToString();
                        break;

                    case "logM":
                        structMast.logM = elem[key].ToString();
                        break;

                    case "position":
                        structMast.position = elem[key].ToString();
                        break;

                    case "slaveA":

                        String strj1 = elem[key].ToString();
                        ArrayList arrSlave = JsonConvert.DeserializeObject<ArrayList>(strj1);
                        if (arrSlave.Count > 0)
                        {
                            // ogni nodo contiene la struttura StructSlave
                            foreach (var Node in arrSlave)
                            {
                                Dictionary<string, object> f_elem;
                                f_elem = JsonConvert.DeserializeObject<Dictionary<string, object>>(Node.ToString());
                                // Each slave node is handed to extractJSONslv, which builds its
                                // hwo list the same way.
                                StructSlave strSlave = extractJSONslv(f_elem);

                                structMast.slaveA.Add(strSlave);
                            }
                        }
                        break;
                }

            return structMast;
        }
        /// <summary>
        /// Converts one slave object. Unrecognised keys are ignored, and fields whose keys are
        /// absent keep the StructSlave defaults.
        /// </summary>
        private StructSlave extractJSONslv(Dictionary<string, object> elem)

        {
            StructSlave structSlave = new StructSlave();
            // hwoA is created up front, so it is an empty list rather than null when the "hwoA"
            // key is missing or empty.
            structSlave.hwoA = new ArrayList();

            List<string> keyLst = new List<string>(elem.Keys);

            foreach (var key in keyLst)
                switch (key)
                {
                    case "add":
                        structSlave.add = elem[key].ToString();
                        break;

                    case "type":
                        structSlave.type = elem[key].ToString();
                        break;

                    case "desc":
                        structSlave.desc = elem[key].ToString();
                        break;

                    case "application":
                        structSlave.application = elem[key].ToString();
                        break;

                    case "position":
                        structSlave.position = elem[key].ToString();
                        break;

                    case "hwoA":

                        String strj1 = elem[key].ToString();
                        ArrayList arrHwo = JsonConvert.DeserializeObject<ArrayList>(strj1);
                        if (arrHwo.Count > 0)
                        {
                            // ogni nodo contiene la struttura StructHwo
                            foreach (var Node in arrHwo)
                            {
                                Dictionary<string, object> f_elem;
                                f_elem = JsonConvert.DeserializeObject<Dictionary<string, object>>(Node.ToString());
                                StructHwo strHwo = extractJSONhwo(f_elem);


                                structSlave.hwoA.Add(strHwo);
                            }
                        }
                        break;
                }


            return structSlave;
        }
        /// <summary>
        /// Copies the hwo keys into StructHwo fields. No list is created up front here, so parmHwo
        /// and checkHwo keep their defaults when their keys are absent.
        /// </summary>
        private StructHwo extractJSONhwo(Dictionary<string, object> elem)

        {
            StructHwo structHwo = new StructHwo();

            List<string> keyLst = new List<string>(elem.Keys);

            foreach (var key in keyLst)
                switch (key)
                {
                    case "tipHwo":
                        structHwo.tipHwo = elem[key].ToString();
                        break;

                    case "confHwo":
                        structHwo.confHwo = elem[key].ToString();
                        break;

                    case "existHwo":
                        structHwo.existHwo = elem[key].ToString();
                        break;

                    case "lockHwo":
                        structHwo.lockHwo = elem[key].ToString();
                        break;

                    case "setupHwo":
                        structHwo.setupHwo = elem[key].ToString();
                        break;

                    case "setupStr":
                        structHwo.setupStr = elem[key].ToString();
                        break;

                    case "parmHwo":

                        // parmHwo and checkHwo are stored as the raw ArrayLists from Newtonsoft,
                        // with elements left as JSON tokens rather than converted objects.
                        String strj = elem[key].ToString();
                        ArrayList arrParMas = JsonConvert.DeserializeObject<ArrayList>(strj);
                        structHwo.parmHwo = arrParMas;

                        break;

                    case "checkHwo":

                        String strj1 = elem[key].ToString();
                        ArrayList arrCheMac = JsonConvert.DeserializeObject<ArrayList>(strj1);
                        structHwo.checkHwo = arrCheMac;

                        break;
                }

            return structHwo;
        }

        /// <summary>
        /// Writes the posted host settings straight into the existing objMan.strTTS objects.
        /// structIniDB and structIniVAC must already be non-null, and any key not listed is
        /// ignored.
        /// </summary>
        private void extractJSONHost(Dictionary<string, object> hostCon, Ttsman objMan)
        {
            List<string> keyHost = new List<string>(hostCon.Keys);

            foreach( string key in keyHost)
            {
                switch(key)
                {
                    case "hostCon":
                        objMan.strTTS.hostCon = hostCon[key].ToString(); 
                        break;

                    case "structIniDB":
                        var dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(hostCon[key].ToString());
                        List<string> keyIniDB = new List<string>(dic.Keys);
                        foreach (string key1 in keyIniDB)
                        {
                            switch (key1)
                            {
                                case "typeDB":
                                    // Parsing as float and then casting accepts both "2" and
                                    // "2.0". Any fraction is truncated toward zero, so "2.7" gives
                                    // 2.
                                    objMan.strTTS.structIniDB.typeDB = (int)float.Parse(dic[key1].ToString());
                                    break;
                                case "database":
                                    objMan.strTTS.structIniDB.database = dic[key1].ToString();
                                    break;
                                case "scheme":
                                    objMan.strTTS.structIniDB.scheme = dic[key1].ToString();
                                    break;
                                case "ipserver":
                                    objMan.strTTS.structIniDB.ipserver = dic[key1].ToString();
                                    break;
                                case "user":
                                    objMan.strTTS.structIniDB.user = dic[key1].ToString();
                                    break;
                                case "password":
                                    objMan.strTTS.structIniDB.password = dic[key1].ToString();
                                    break;
                            }
                        }
                        break;
                    case "structIniVAC":

                        // Only ipMaster and portVAC are read from the VAC object, and both are
                        // stored as text.
                        var dic1 = JsonConvert.DeserializeObject<Dictionary<string, object>>(hostCon[key].ToString());
                        List<string> keyIniVAC = new List<string>(dic1.Keys);
                        foreach (string key2 in keyIniVAC)
                        {
                            switch (key2)
                            {
                                case "ipMaster":
                                    objMan.strTTS.structIniVAC.ipMaster = dic1[key2].ToString();
                                    break;
                                case "portVAC":
                                    objMan.strTTS.structIniVAC.portVAC = dic1[key2].ToString();
                                    break;
                            }
                        }

                        break;
                }
            }
        }


    }

#region PROPERTIES
//------------------------------------------------------------
public class PropertiesTTS
{
    /// <summary>
    /// Starts as an empty string. handLogpath reads and writes it directly, with no checks.
    /// </summary>
    private string logpath = "";
    public string handLogpath
    {
        get { return logpath; }
        set { logpath = value; }
    }
}
#endregion
}
