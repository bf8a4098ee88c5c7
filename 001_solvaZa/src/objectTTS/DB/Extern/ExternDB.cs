/*
 * Saves a whole plant configuration to a fixed set of relational tables, one ObjectDB per table,
 * and loads it back. initObj first calls nameTable to put the scheme prefix on each table name,
 * then builds every ObjectDB with its column list; setAllConf and getAllConf both call it first.
 * seConf walks the nested input (masters, their slaves, each slave's hardware slots, masks,
 * machines, host settings, OPC bundles) and inserts one row per item. Each child row is linked to
 * its parent by the master and slave add values and a slot index. getConf does the reverse,
 * querying children by those keys, and getObject pulls single column values out of each returned
 * row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using solvaZa.objectTTS.OPC;
using solvaZa.objectTTS.StructDat;
using solvaZa.objectTTS.VAC;
using solvaZa.objectTTS.WebServer;
using solvaZa.userTTS;
namespace solvaZa.objectTTS.DB.Extern {

    /// <summary>
    /// Holds the connection settings plus one ObjectDB per table. The ObjectDB fields stay null
    /// until initObj runs, so setParmUser, seConf and getConf depend on an earlier setAllConf or
    /// getAllConf call on the same instance.
    /// </summary>
    public class ExternDB {
    /// <summary>
    /// Number of parm columns declared for the parmaster, parmhwo and checkhwo tables. Each name is
    /// built as 'A' plus an index, so the names run from parmA to parmZ, and 26 is the largest
    /// count that stays within the letters.
    /// </summary>
    private const int nparm = 26;
    /// <summary>
    /// Database kind code passed to every ObjectDB. It is compared with ObjectDB.typeAbas to decide
    /// whether id columns are declared, and with typeDB2, typeSybase and typePostgreSQL to decide
    /// whether key values are quoted in WHERE clauses.
    /// </summary>
    private int typeDB =0;
    private String database = "";
    /// <summary>
    /// The constructor sets this to the same value as database. The machine, host, OPC and
    /// user-parameter tables are built with this field; the master, slave, hardware and display
    /// tables use database.
    /// </summary>
    private String database1 = "";
    /// <summary>
    /// Prefix placed directly in front of every table name, with no separator added: scheme "cfg."
    /// gives "cfg.master", and an empty scheme gives "master".
    /// </summary>
    private String scheme = "";
    private String ipserver = "";
    /// <summary>
    /// Its length picks the ObjectDB constructor in initObj. A non-empty user passes both user and
    /// password; an empty one uses the overload without credentials.
    /// </summary>
    private String user ="";
    private String password = "";
   
    /// <summary>
    /// One ObjectDB per table, each created by initObj. The four host objects (host, hostDB,
    /// hostVAC, hostWEB) are only opened, dropped, written and closed while StrTTS.listType.hostCon
    /// is true.
    /// </summary>
    ObjectDB masterDB = null, parmMasterDB = null, slaveDB = null, hwoDB = null, parmHwoDB = null, checkHwoDB = null,
      displayDB = null, machineDB = null, host = null, hostDB = null, hostVAC = null, tabOPC = null, fieldOPC = null,
        userParm = null, hostWEB = null;
    /// <summary>
    /// Table names filled in by nameTable from scheme. The hostWEB table name is built as a local
    /// inside initObj, so it has no field here.
    /// </summary>
    String masterN = "", parmasterN = "", slaveN = "", hwoN = "", parmhwoN = "", checkhwoN = "", displayN = "", machineN = "", hostN = "", hostDBN = "", hostVACN = "", tabOPCN = "",
        varOPCN = "", parmUserN = "";
   
    /// <summary>
    /// Separator used in every column name, giving the form prefix_suffix. The tabMaster array
    /// below lists the master columns in the index order that seConf writes and getConf reads. Its
    /// entry 0, the add value, is also the key that parmaster, slave, hwo, parmhwo and checkhwo
    /// rows store as addM. Reordering any of these arrays changes which struct field lands in which
    /// column.
    /// </summary>
    private static String uScore = "_";
    /// <summary>
    /// Stringhe tabelle.
    /// </summary>

    public static String[] tabMaster = {
                                            "master" + uScore + "add",
                                            "master" + uScore + "position",
                                            "master" + uScore + "application",
                                            "master" + uScore + "type",
                                            "master" + uScore + "desc",
                                            "master" + uScore + "confM",
                                            "master" + uScore + "logM"
                                            };

    /// <summary>
    /// Slave columns. The last one, slave_addM, receives the parent master's add value, and getConf
    /// selects a master's slaves by that column.
    /// </summary>
    public static String[] tabSlave = {
                                            "slave" + uScore + "add" ,
                                            "slave" + uScore + "position",
                                            "slave" + uScore + "application",
                                            "slave" + uScore + "type",
                                            "slave" + uScore + "desc",
                                            "slave" + uScore + "addM"
        };

    /// <summary>
    /// Hardware columns, used by index 0 to 7 in seConf and getConf. The slot-index column hwo_ihwo
    /// is added separately in initObj and seConf and does not come from this array.
    /// </summary>
    public static String[] tabHwo = {
                                            "hwo" + uScore+ "typHwo",
                                            "hwo" + uScore+ "existHwo",
                                            "hwo" + uScore+ "confHwo",
                                            "hwo" + uScore+ "lockHwo" ,
                                            "hwo" + uScore+ "setupHwo" ,
                                            "hwo" + uScore+ "setupStr" ,
                                            "hwo" + uScore+ "addM" ,
                                            "hwo" + uScore+ "addS",
     };

    /// <summary>
    /// Twelve machine columns. Indexes 0 to 11 are written by seConf and read by getConf in this
    /// same order from StructMachine.
    /// </summary>
    public static String[] tabMachine = {
                                            "mach" + uScore + "type",
                                            "mach" + uScore+ "desc" ,
                                            "mach" + uScore+ "typeCon",
                                            "mach" + uScore+ "eUrl",
                                            "mach" + uScore+ "tabFile",
                                            "mach" + uScore + "user",
                                            "mach" + uScore+ "password",
                                            "mach" + uScore+ "add",
                                            "mach" + uScore+ "vc",
                                            "mach" + uScore+ "position",
                                            "mach" + uScore+ "cadenza",
                                            "mach" + uScore+ "log",
    
    };

    /// <summary>
    /// Columns of the host database settings. Index 0 holds typeDB, which getConf turns back into
    /// an int with Convert.ToInt32.
    /// </summary>
    public static String[] tabHostDB = {
                                            "hostDB" + uScore+ "typeDB" ,
                                            "hostDB" + uScore + "database",
                                            "hostDB" + uScore+ "scheme",
                                            "hostDB" + uScore+ "ipserver",
                                            "hostDB" + uScore + "user" ,
                                            "hostDB" + uScore+ "password" ,
    };

    /// <summary>
    /// Two columns for the VAC master address and port. Both are written and read as strings.
    /// </summary>
    public static String[] tabHostVAC = {
                                            "hostVAC" + uScore + "ipMaster",
                                            "hostVAC" + uScore + "portVAC"
                                        };

    /// <summary>
    /// Columns of the OPC variable table. varOPC_type (index 5) stores the owning bundle's
    /// typeMach, and getConf uses it to find a bundle's variables again.
    /// </summary>
    public static String[] varOPC =     { 
                                            "varOPC" + uScore + "row" ,
                                            "varOPC" + uScore + "item",
                                            "varOPC" + uScore + "varType",
                                            "varOPC" + uScore + "access",
                                            "varOPC" + uScore + "comment",
                                            "varOPC" + uScore + "type",
                                         };

    /// <summary>
    /// Web server settings columns. HttpPort is stored as text through portHTTP.ToString() and
    /// parsed back with Convert.ToInt32 on read.
    /// </summary>
    public static String[] tabHostWEB = { 
                                            "hostWEB" + uScore + "WorkingDir",
                                            "hostWEB" + uScore + "PHPDir",
                                            "hostWEB" + uScore + "ClassHandler",
                                            "hostWEB" + uScore + "HttpPort",
                                            "hostWEB" + uScore + "LocalHost",
                                        };

    /// <summary>
    /// Ten name/value column pairs for the user parameter table. Because there are ten pairs,
    /// setParmUser caps each row at 10 fields, and getConf reads the pairs back from alternating
    /// positions.
    /// </summary>
    public static String[] parmUser =    { 
                                            "nameField" + uScore + "1",
                                            "objField" + uScore + "1",
                                            "nameField" + uScore + "2",
                                            "objField" + uScore + "2",
                                            "nameField" + uScore + "3",
                                            "objField" + uScore + "3",
                                            "nameField" + uScore + "4",
                                            "objField" + uScore + "4",
                                            "nameField" + uScore + "5",
                                            "objField" + uScore + "5",
                                            "nameField" + uScore + "6",
                                            "objField" + uScore + "6",
                                            "nameField" + uScore + "7",
                                            "objField" + uScore + "7",
                                            "nameField" + uScore + "8",
                                            "objField" + uScore + "8",
                                            "nameField" + uScore + "9",
                                            "objField" + uScore + "9",
                                            "nameField" + uScore + "10",
                                            "objField" + uScore + "10"

                                        };

    /// <summary>
    /// Scratch column list for the table that initObj is currently building. addField appends to
    /// it, so each table block in initObj assigns a new list before adding columns.
    /// </summary>
    List<FieldColumn> columnTab = null;
    /// <summary>
    /// Row being assembled for the next insertDB call. seConf and setParmUser rebuild it for each
    /// row.
    /// </summary>
    List<FieldColumn> fieldRow = null;
    FieldColumn fieldC = null;

    /// <summary>
    /// getConf appends user parameter rows to strTTS.parmUser, so call this before getConf or
    /// getAllConf. Without it, reading the first stored user row throws inside its own try, and no
    /// user parameters are loaded.
    /// </summary>
    public void setStrTTS(StrTTS strTTS) {
        this.strTTS = strTTS;
    }
    private StrTTS strTTS = null;

    /// <summary>
    /// Scratch references that seConf and getConf reuse while walking the configuration. Each holds
    /// the last item processed and means nothing between calls.
    /// </summary>
    StructMaster structMaster = null;
    StructSlave structSlave = null;
    StructHwo structHwo = null;
    StructMask structMask = null;
    StructMachine structMach = null;
    /// <summary>
    /// Host connection string read by getConf. It is reset to "" before each read, so an empty host
    /// table yields "".
    /// </summary>
    String hostCon = "";
    StructIniDB structDB = null;
    StructIniVAC structVAC = null;
    StructIniWebServer structWEB = null;


    /// <summary>
    /// Istanza gestione Database.
    /// </summary>
   /// <param name="eTypeDB"></param>
   /// <param name="eDatabase"></param>
   /// <param name="eScheme"></param>
   /// <param name="eIpserver"></param>
   /// <param name="eUser"></param>
   /// <param name="ePassword"></param>
    public ExternDB(int eTypeDB, String eDatabase, String eScheme, String eIpserver,
                     String eUser, String ePassword)
       {
          // Only stores the settings. No table objects or connections exist until initObj runs
          // from setAllConf or getAllConf.
          typeDB = eTypeDB;
          database = eDatabase;
          scheme = eScheme;
          ipserver = eIpserver;
          user = eUser;
          password = ePassword;
        database1 = database;
       }

        /// <summary>
        /// Builds all table objects, then writes only if masterDB.conDB() returns true. When it
        /// returns false, nothing is written and no error is reported. seConf opens every table
        /// except masterDB, so calling seConf directly needs masterDB opened first, as done here.
        /// </summary>
        public void setAllConf(ArrayList confTTS)
        {
            initObj();
            if (masterDB.conDB())
            {
                seConf(confTTS);
            }
        }

        /// <summary>
        /// Scrittura del data-base.
        /// </summary>
        /// <param name="confTTS">ArrayList
        /// confTTS[0] conterrà l'array delle configurazioni;
        /// confTTS[1] conterrà l'array degli ArrayList delle parole per la maschera;
        /// confTTS[2] conterrà l'array degli ArrayList che identificano la tipologia di macch.</param>
        public void seConf(ArrayList confTTS)
        {
            {
                // Opens every table object except masterDB, ignoring their return values. The
                // confTTS layout is: [0] masters, [1] masks, [2] machines, [3] host entries, [4]
                // OPC bundles. Each section runs in its own try, which logs the message and moves
                // on to the next section.
                parmMasterDB.conDB(); slaveDB.conDB(); hwoDB.conDB(); parmHwoDB.conDB(); checkHwoDB.conDB();
                displayDB.conDB(); machineDB.conDB();
                // The same hostCon flag guards the host tables' open, drop, write and close, so
                // those four steps always apply to the same set of tables.
                if (StrTTS.listType.hostCon)
                { host.conDB(); hostDB.conDB(); hostVAC.conDB(); hostWEB.conDB(); }
                tabOPC.conDB(); fieldOPC.conDB();
                // dropTableDB is called on every table before the first insert. When hostCon is
                // off, this method does not touch the host tables at all.
                masterDB.dropTableDB(); parmMasterDB.dropTableDB(); slaveDB.dropTableDB(); hwoDB.dropTableDB(); 
                parmHwoDB.dropTableDB(); checkHwoDB.dropTableDB(); displayDB.dropTableDB(); machineDB.dropTableDB();
                if (StrTTS.listType.hostCon)
                { host.dropTableDB(); hostDB.dropTableDB(); hostVAC.dropTableDB(); hostWEB.dropTableDB(); }
                    tabOPC.dropTableDB(); fieldOPC.dropTableDB();

                // Each StructMaster produces one master row, one parmaster row, and rows for its
                // slaves and their hardware slots. All masters share one try, so an exception
                // skips the remaining masters, logs the message and continues with the masks.
                ArrayList confM = (ArrayList)confTTS[0];
                try
                {
                    for (int k = 0; k < confM.Count; k++)
                    {
                        structMaster = (StructMaster)confM[k];
                        fieldRow = new List<FieldColumn>();
                        FieldColumn FieldCI = new FieldColumn();
                        FieldCI.nameField = tabMaster[0];
                        FieldCI.objField = structMaster.add;
                        fieldRow.Add(FieldCI);
                        FieldCI = new FieldColumn();
                        FieldCI.nameField = tabMaster[1];
                        FieldCI.objField = structMaster.position;
                        fieldRow.Add(FieldCI);
                        FieldCI = new FieldColumn();
                        FieldCI.nameField = tabMaster[2];
                        FieldCI.objField = structMaster.application;
                        fieldRow.Add(FieldCI);
                        FieldCI = new FieldColumn();
                        FieldCI.nameField = tabMaster[3];
                        FieldCI.objField = structMaster.type;
                        fieldRow.Add(FieldCI);
                        FieldCI = new FieldColumn();
                        FieldCI.nameField = tabMaster[4];
                        FieldCI.objField = structMaster.desc;
                        fieldRow.Add(FieldCI);
                        FieldCI = new FieldColumn();
                        FieldCI.nameField = tabMaster[5];
                        FieldCI.objField = structMaster.confM;
                        fieldRow.Add(FieldCI);
                        FieldCI = new FieldColumn();
                        FieldCI.nameField = tabMaster[6];
                        FieldCI.objField = structMaster.logM;
                        fieldRow.Add(FieldCI);
                        // Every insertDB call in this class passes false.
                        masterDB.insertDB(fieldRow, false);

                        // Parameters go by position into parmA, parmB and so on. parmA may hold at
                        // most nparm entries, since initObj declares only parmA to parmZ. Each
                        // entry is cast with (String), so it must be a string or null; a null is
                        // stored as "".
                        ArrayList parmA = structMaster.parmMast;
                        fieldRow = new List<FieldColumn>();
                        for (int j = 0; j < parmA.Count; j++)
                        {
                            FieldCI = new FieldColumn();
                            FieldCI.nameField = "parmaster" + uScore + "parm" + (char)('A' + j);
                          FieldCI.objField = (String)parmA[j];
                            if (FieldCI.objField == null) FieldCI.objField = "";
                            fieldRow.Add(FieldCI);
                        }
                        // The master's add value is the key (parmaster_addM) that getConf later
                        // uses to find this parameter row.
                        FieldCI = new FieldColumn();
                        FieldCI.nameField = "parmaster" + uScore + "addM";
                        FieldCI.objField = structMaster.add;
                        fieldRow.Add(FieldCI);
                        parmMasterDB.insertDB(fieldRow,false);

                        // Each slave writes one slave row, then one hwo, one parmhwo and one
                        // checkhwo row for each of its hardware slots.
                        ArrayList slaveL = structMaster.slaveA;
                        for (int j = 0; j < slaveL.Count; j++)
                        {

                            structSlave = (StructSlave)slaveL[j];
                            fieldRow = new List<FieldColumn>();
                            FieldCI = new FieldColumn();
                            FieldCI.nameField = tabSlave[0];
                            FieldCI.objField = structSlave.add;
                            fieldRow.Add(FieldCI);
                            FieldCI = new FieldColumn();
                            FieldCI.nameField = tabSlave[1];
                            FieldCI.objField = structSlave.position;
                            fieldRow.Add(FieldCI);
                            FieldCI = new FieldColumn();
                            FieldCI.nameField = tabSlave[2];
                            FieldCI.objField = structSlave.application;
                            fieldRow.Add(FieldCI);
                            FieldCI = new FieldColumn();
                            FieldCI.nameField = tabSlave[3];
                            FieldCI.objField = structSlave.type;
                            fieldRow.Add(FieldCI);
                            FieldCI = new FieldColumn();
                            FieldCI.nameField = tabSlave[4];
                            FieldCI.objField = structSlave.desc;
                            fieldRow.Add(FieldCI);
                            FieldCI = new FieldColumn();
                            FieldCI.nameField = tabSlave[5];
                            // This is the parent master's add value, not the slave's own, so
                            // getConf can select all slaves of one master.
                            FieldCI.objField = structMaster.add;
                            fieldRow.Add(FieldCI);
                            slaveDB.insertDB(fieldRow, false);

                            ArrayList eListT = structSlave.hwoA;
                            // Loops over exactly DefConst.n_lu hardware slots, whatever hwoA.Count
                            // is. hwoA must hold at least that many StructHwo items; otherwise the
                            // index throws and the rest of the master section is skipped. The slot
                            // index i is stored as ihwo and also sets how many parameters are
                            // written below.
                            for (int i = 0; i < DefConst.n_lu; i++)
                            {

                                structHwo = (StructHwo)eListT[i];
                                fieldRow = new List<FieldColumn>();
                                FieldCI = new FieldColumn();
                                FieldCI.nameField = tabHwo[0];
                                FieldCI.objField = structHwo.tipHwo;
                                fieldRow.Add(FieldCI);
                                FieldCI = new FieldColumn();
                                FieldCI.nameField = tabHwo[1];
                                FieldCI.objField = structHwo.existHwo;
                                fieldRow.Add(FieldCI);
                                FieldCI = new FieldColumn();
                                FieldCI.nameField = tabHwo[2];
                                FieldCI.objField = structHwo.confHwo;
                                fieldRow.Add(FieldCI);
                                FieldCI = new FieldColumn();
                                FieldCI.nameField = tabHwo[3];
                                FieldCI.objField = structHwo.lockHwo;
                                fieldRow.Add(FieldCI);
                                FieldCI = new FieldColumn();
                                FieldCI.nameField = tabHwo[4];
                                FieldCI.objField = structHwo.setupHwo;
                                fieldRow.Add(FieldCI);
                                FieldCI = new FieldColumn();
                                FieldCI.nameField = tabHwo[5];
                                FieldCI.objField = structHwo.setupStr;
                                fieldRow.Add(FieldCI);
                                FieldCI = new FieldColumn();
                                FieldCI.nameField = tabHwo[6];
                                FieldCI.objField = structMaster.add;
                                fieldRow.Add(FieldCI);
                                FieldCI = new FieldColumn();
                                FieldCI.nameField = tabHwo[7];
                                FieldCI.objField = structSlave.add;
                                fieldRow.Add(FieldCI);
                                FieldCI = new FieldColumn();
                                // ihwo records the slot index. getConf sorts all three hardware
                                // tables by it so their rows line up position by position.
                                FieldCI.nameField = "hwo" + uScore + "ihwo";
                                FieldCI.objField = i;
                                fieldRow.Add(FieldCI);
                                hwoDB.insertDB(fieldRow, false);
                                ArrayList eList = structHwo.parmHwo;
                                ArrayList eListC = structHwo.checkHwo;
                                fieldRow = new List<FieldColumn>();
                                FieldCI = new FieldColumn();
                                // Each parmhwo row carries the same three keys (addM, addS, ihwo)
                                // as the hwo row it belongs to.
                                FieldCI.nameField = "parmhwo" + uScore + "addM";
                                FieldCI.objField = structMaster.add;
                                fieldRow.Add(FieldCI);
                                FieldCI = new FieldColumn();
                                FieldCI.nameField = "parmhwo" + uScore + "addS";
                                FieldCI.objField = structSlave.add;
                                fieldRow.Add(FieldCI);
                                FieldCI = new FieldColumn();
                                FieldCI.nameField = "parmhwo" + uScore + "ihwo";
                                FieldCI.objField = i;
                                fieldRow.Add(FieldCI);
                                // Writes ParmDefault.n_parm_lu[i] parameters for slot i. For
                                // example, if that entry is 3, columns parmA, parmB and parmC
                                // receive eList[0] to eList[2]. eList must hold at least that many
                                // entries, and a null entry is passed on as null.
                                for (int p = 0; p < ParmDefault.n_parm_lu[i]; p++)
                                {
                                    FieldCI = new FieldColumn();
                                    FieldCI.nameField = "parmhwo" + uScore + "parm" + (char)('A' + p);
                                    FieldCI.objField = (String)eList[p];
                                    fieldRow.Add(FieldCI);
                                }
                                parmHwoDB.insertDB(fieldRow,false);
                                fieldRow = new List<FieldColumn>();
                                FieldCI = new FieldColumn();
                                FieldCI.nameField = "checkhwo" + uScore + "addM";
                                FieldCI.objField = structMaster.add;
                                fieldRow.Add(FieldCI);
                                FieldCI = new FieldColumn();
                                FieldCI.nameField = "checkhwo" + uScore + "addS";
                                FieldCI.objField = structSlave.add;
                                fieldRow.Add(FieldCI);
                                FieldCI = new FieldColumn();
                                FieldCI.nameField = "checkhwo" + uScore + "ihwo";
                                FieldCI.objField = i;
                                fieldRow.Add(FieldCI);
                                // checkHwo uses the same keys and the same slot-dependent count as
                                // parmHwo, written into the checkhwo table.
                                for (int p = 0; p < ParmDefault.n_parm_lu[i]; p++)
                                {
                                    FieldCI = new FieldColumn();
                                    FieldCI.nameField = "checkhwo" + uScore+ "parm" + (char)('A' + p);
                                    FieldCI.objField = (String)eListC[p];
                                    fieldRow.Add(FieldCI);
                                }
                                checkHwoDB.insertDB(fieldRow,false);
                            }
                        }
                    }
                }
                catch (Exception eks)
                { Console.Out.WriteLine("Scrittura DB Fail = " + eks.Message); }
                //-------------------------------------------
                //-------------------------------------------
                ArrayList eTList = (ArrayList)confTTS[1];
                // confTTS[1] holds StructMask items; each becomes one display row with its mask
                // index, type and mask text. The cast just above sits outside the try, so confTTS
                // must contain this entry or seConf throws before closing any table.
                try
                {
                    for (int j = 0; j < eTList.Count; j++)
                    {
                        structMask = (StructMask)eTList[j];
                        fieldRow = new List<FieldColumn>();
                        fieldC = new FieldColumn();
                        fieldC.nameField = "display" + uScore + "indMask";
                        fieldC.objField = structMask.nmask;
                        fieldRow.Add(fieldC);
                        fieldC = new FieldColumn();
                        fieldC.nameField = "display" + uScore + "tipMask";
                        fieldC.objField = structMask.type;
                        fieldRow.Add(fieldC);
                        fieldC = new FieldColumn();
                        fieldC.nameField = "display" + uScore + "mask";
                        fieldC.objField = structMask.mask;
                        fieldRow.Add(fieldC);
                        displayDB.insertDB(fieldRow,false);
                    }
                }
                catch (Exception eks)
                { Console.Out.WriteLine("Scrittura DB Fail = " + eks.Message); }
                //-------------------------------------------
                //-------------------------------------------
                ArrayList machList = (ArrayList)confTTS[2];
                // confTTS[2] holds StructMachine items, each written as one machine row filling
                // all twelve tabMachine columns in index order.
                try
                {
                    for (int j = 0; j < machList.Count; j++)
                    {
                        structMach = (StructMachine)machList[j];
                        fieldRow = new List<FieldColumn>();
                        fieldC = new FieldColumn();
                        fieldC.nameField = tabMachine[0];
                        fieldC.objField = structMach.type;
                        fieldRow.Add(fieldC);
                        fieldC = new FieldColumn();
                        fieldC.nameField = tabMachine[1];
                        fieldC.objField = structMach.desc;
                        fieldRow.Add(fieldC);
                        fieldC = new FieldColumn();
                        fieldC.nameField = tabMachine[2];
                        fieldC.objField = structMach.typeCon;
                        fieldRow.Add(fieldC);
                        fieldC = new FieldColumn();
                        fieldC.nameField = tabMachine[3];
                        fieldC.objField = structMach.eUrl;
                        fieldRow.Add(fieldC);
                        fieldC = new FieldColumn();
                        fieldC.nameField = tabMachine[4];
                        fieldC.objField = structMach.tabFile;
                        fieldRow.Add(fieldC);
                        fieldC = new FieldColumn();
                        fieldC.nameField = tabMachine[5];
                        fieldC.objField = structMach.user;
                        fieldRow.Add(fieldC);
                        fieldC = new FieldColumn();
                        fieldC.nameField = tabMachine[6];
                        fieldC.objField = structMach.password;
                        fieldRow.Add(fieldC);

                        fieldC = new FieldColumn();
                        fieldC.nameField = tabMachine[7];
                        fieldC.objField = structMach.add;
                        fieldRow.Add(fieldC);

                        fieldC = new FieldColumn();
                        fieldC.nameField = tabMachine[8];
                        fieldC.objField = structMach.vc;
                        fieldRow.Add(fieldC);
                        fieldC = new FieldColumn();
                        fieldC.nameField = tabMachine[9];
                        fieldC.objField = structMach.position;
                        fieldRow.Add(fieldC);
                        fieldC = new FieldColumn();
                        fieldC.nameField = tabMachine[10];
                        fieldC.objField = structMach.cadenza;
                        fieldRow.Add(fieldC);
                        fieldC = new FieldColumn();
                        fieldC.nameField = tabMachine[11];
                        fieldC.objField = structMach.log;
                        fieldRow.Add(fieldC);
                        machineDB.insertDB(fieldRow,false);
                    }
                }
                catch (Exception eks)
                { Console.Out.WriteLine("Scrittura DB Fail = " + eks.Message); }
                // confTTS[3] is read even when hostCon is false, so confTTS needs this entry
                // either way. Its items are only written while hostCon is true.
                ArrayList hostList = (ArrayList)confTTS[3];
                try
                {
                    if (StrTTS.listType.hostCon)
                    {
                        for (int j = 0; j < hostList.Count; j++)
                        {
                            // Items are sorted by the text of their runtime type name, tested in
                            // this order: a name containing "String" (System.String for a plain
                            // string), then StructIniDB, StructIniVAC and StructIniWebServer. Each
                            // match inserts one row into its own host table, and an item matching
                            // none is skipped.
                            String typeName = hostList[j].GetType().ToString();
                            if (typeName.IndexOf("String") != -1)
                            {
                                string hostStr = (string)hostList[j];
                                fieldRow = new List<FieldColumn>();
                                fieldC = new FieldColumn();
                                fieldC.nameField = "host" + uScore+ "hostCon";
                                fieldC.objField = hostStr;
                                fieldRow.Add(fieldC);
                                host.insertDB(fieldRow,false);
                            }
                            else if (typeName.IndexOf("StructIniDB") != -1)
                            {
                                StructIniDB iniDB = (StructIniDB)hostList[j];
                                fieldRow = new List<FieldColumn>();
                                fieldC = new FieldColumn();
                                fieldC.nameField = tabHostDB[0];
                                fieldC.objField = iniDB.typeDB;
                                fieldRow.Add(fieldC);
                                fieldC = new FieldColumn();
                                fieldC.nameField = tabHostDB[1];
                                fieldC.objField = iniDB.database;
                                fieldRow.Add(fieldC);
                                fieldC = new FieldColumn();
                                fieldC.nameField = tabHostDB[2];
                                fieldC.objField = iniDB.scheme;
                                fieldRow.Add(fieldC);
                                fieldC = new FieldColumn();
                                fieldC.nameField = tabHostDB[3];
                                fieldC.objField = iniDB.ipserver;
                                fieldRow.Add(fieldC);
                                fieldC = new FieldColumn();
                                fieldC.nameField = tabHostDB[4];
                                fieldC.objField = iniDB.user;
                                fieldRow.Add(fieldC);
                                fieldC = new FieldColumn();
                                fieldC.nameField = tabHostDB[5];
                                fieldC.objField = iniDB.password;
                                fieldRow.Add(fieldC);
                                hostDB.insertDB(fieldRow,false);
                            }
                            else if (typeName.IndexOf("StructIniVAC") != -1)
                            {
                                StructIniVAC iniVAC = (StructIniVAC)hostList[j];
                                fieldRow = new List<FieldColumn>();
                                fieldC = new FieldColumn();
                                fieldC.nameField = tabHostVAC[0];
                                fieldC.objField = iniVAC.ipMaster;
                                fieldRow.Add(fieldC);
                                fieldC = new FieldColumn();
                                fieldC.nameField = tabHostVAC[1];
                                fieldC.objField = iniVAC.portVAC;
                                fieldRow.Add(fieldC);
                                hostVAC.insertDB(fieldRow,false);
                            } else if (typeName.IndexOf("StructIniWebServer") != -1)
                            {
                                // This inner try swallows any failure on the web server row
                                // without logging it, so the loop continues with the next host
                                // item.
                                try
                                {
                                    StructIniWebServer iniWEB = (StructIniWebServer)hostList[j];
                                    fieldRow = new List<FieldColumn>();
                                    fieldC = new FieldColumn();
                                    fieldC.nameField = tabHostWEB[0];
                                    fieldC.objField = iniWEB.workingDir;
                                    fieldRow.Add(fieldC);
                                    fieldC = new FieldColumn();
                                    fieldC.nameField = tabHostWEB[1];
                                    fieldC.objField = iniWEB.phpDir;
                                    fieldRow.Add(fieldC);
                                    fieldC = new FieldColumn();
                                    fieldC.nameField = tabHostWEB[2];
                                    fieldC.objField = iniWEB.classHandler;
                                    fieldRow.Add(fieldC);
                                    fieldC = new FieldColumn();
                                    fieldC.nameField = tabHostWEB[3];
                                    // The port is stored as text; getConf turns it back into an
                                    // int.
                                    fieldC.objField = iniWEB.portHTTP.ToString();
                                    fieldRow.Add(fieldC);
                                    fieldC = new FieldColumn();
                                    fieldC.nameField = tabHostWEB[4];
                                    fieldC.objField = iniWEB.localHost;
                                    fieldRow.Add(fieldC);
                                    hostWEB.insertDB(fieldRow,false);
                                }
                                catch (Exception)
                                { }
                            }
                        }
                    }
                }
                catch (Exception eks)
                { Console.Out.WriteLine("Scrittura DB Fail = " + eks.Message); }
                //-------------------------------------------
                //-------------------------------------------
                ArrayList beListT = (ArrayList)confTTS[4];
                // confTTS[4] holds BundOPC items. Each one writes a tabOPC row with its typeMach,
                // then one varOPC row per FieldOPC, tagged with that same typeMach.
                try
                {
                    for (int j = 0; j < beListT.Count; j++)
                    {
                        BundOPC bundOPC = (BundOPC)beListT[j];
                        fieldRow = new List<FieldColumn>();
                        fieldC = new FieldColumn();
                        fieldC.nameField = "tabOPC" + uScore + "type";
                        fieldC.objField = bundOPC.typeMach;
                        fieldRow.Add(fieldC);
                        tabOPC.insertDB(fieldRow,false);

                        ArrayList beListI = bundOPC.tabOPC;
                        for (int i = 0; i < beListI.Count; i++)
                        {
                            FieldOPC beFieldI = (FieldOPC)beListI[i];
                            fieldRow = new List<FieldColumn>();
                            fieldC = new FieldColumn();
                            fieldC.nameField = varOPC[0];
                            fieldC.objField = beFieldI.row;
                            fieldRow.Add(fieldC);
                            fieldC = new FieldColumn();
                            fieldC.nameField = varOPC[1];
                            fieldC.objField = beFieldI.item;
                            fieldRow.Add(fieldC);
                            fieldC = new FieldColumn();
                            fieldC.nameField = varOPC[2];
                            fieldC.objField = beFieldI.varType;
                            fieldRow.Add(fieldC);
                            fieldC = new FieldColumn();
                            fieldC.nameField = varOPC[3];
                            fieldC.objField = beFieldI.access;
                            fieldRow.Add(fieldC);
                            fieldC = new FieldColumn();
                            fieldC.nameField = varOPC[4];
                            fieldC.objField = beFieldI.comment;
                            fieldRow.Add(fieldC);
                            fieldC = new FieldColumn();
                            fieldC.nameField = varOPC[5];
                            // Links the variable row to its bundle; getConf matches on this column
                            // with LIKE.
                            fieldC.objField = bundOPC.typeMach;
                            fieldRow.Add(fieldC);
                            fieldOPC.insertDB(fieldRow,false);
                        }
                    }
                }
                catch (Exception eks)
                { Console.Out.WriteLine("Scrittura DB Fail = " + eks.Message); }
                // Closes every table, including masterDB, which setAllConf opened. Because each
                // section catches its own exceptions, this line is reached even when a section
                // fails. It is skipped when an exception comes from outside those tries, such as a
                // throwing conDB or dropTableDB call or a confTTS index out of range.
                masterDB.cloDB(); parmMasterDB.cloDB();   slaveDB.cloDB(); hwoDB.cloDB();   parmHwoDB.cloDB();
                checkHwoDB.cloDB(); displayDB.cloDB(); machineDB.cloDB();
                if (StrTTS.listType.hostCon)
                { host.cloDB(); hostDB.cloDB(); hostVAC.cloDB(); hostWEB.cloDB(); }
                tabOPC.cloDB(); fieldOPC.cloDB();
            }
        }

        /// <summary>
        /// Calls dropTableDB on the user parameter table, then writes one row per entry of
        /// parmUser. Each entry is an ArrayList of FieldColumn whose nameField and objField are
        /// spread into the nameField_n and objField_n pairs. Needs userParm from an earlier initObj
        /// call. There is no try, so an exception leaves the method before cloDB.
        /// </summary>
        public void setParmUser(ArrayList parmUser)
        {
            userParm.conDB();
            userParm.dropTableDB();
            for (int k = 0; k < parmUser.Count; k++)
            {
                ArrayList kRow = (ArrayList)parmUser[k];
                int nferow = kRow.Count;
                // The table has ten pairs. A row with 12 fields writes only the first 10; a row
                // with 3 fields fills pairs 1 to 3 and sets nothing for the rest.
                if (nferow > 10) nferow = 10;
                fieldRow = new List<FieldColumn>();
                for (int i = 0; i < nferow; i++)
                {
                    FieldColumn kfield = (FieldColumn)kRow[i];
                    fieldC = new FieldColumn();
                    // Pair numbering is 1-based: field i = 0 goes into nameField_1 and objField_1.
                    fieldC.nameField = "nameField" + uScore + ((i + 1)).ToString();
                    fieldC.objField = kfield.nameField;
                    fieldRow.Add(fieldC);
                    fieldC = new FieldColumn();
                    fieldC.nameField = "objField" + uScore + ((i + 1)).ToString();
                    fieldC.objField = kfield.objField;
                    fieldRow.Add(fieldC);
                }
                userParm.insertDB(fieldRow,false);
            }
            userParm.cloDB();
        }

        /// <summary>
        /// Rebuilds the table objects and reads everything through getConf once masterDB.conDB()
        /// returns true. Returns null when that call returns false or throws; otherwise it returns
        /// getConf's result, which can itself be null.
        /// </summary>
        public ArrayList getAllConf()
        {
            initObj();
            try
            {
                if (masterDB.conDB())
                {
                    return getConf();
                }
            }
            catch (Exception eks)
            {
                Console.Out.WriteLine("Apertura DB Fail = " + masterDB.ToString());
                Console.Out.WriteLine(eks.Message);
            }
            return null;
        }

        /// <summary>
        /// Opens every table except masterDB, which the caller must have opened, and returns a
        /// five-entry list in the same index order seConf reads from confTTS: masters, masks,
        /// machines, host settings, OPC bundles. If an exception escapes the main try, the whole
        /// result becomes null, but user parameters are still read into strTTS and all tables are
        /// closed.
        /// </summary>
        public ArrayList getConf()
        {
            parmMasterDB.conDB();slaveDB.conDB(); hwoDB.conDB(); parmHwoDB.conDB(); checkHwoDB.conDB();
            displayDB.conDB(); machineDB.conDB();
            if (StrTTS.listType.hostCon)
            { host.conDB(); hostDB.conDB(); hostVAC.conDB(); hostWEB.conDB(); }
            tabOPC.conDB(); fieldOPC.conDB();
            userParm.conDB();
            ArrayList beList = new ArrayList();
            ArrayList confM = new ArrayList();
            try
            {
                // The master table is read with an empty condition string. The child tables below
                // are read with WHERE clauses built from the master and slave keys.
                List<ArrayList> tabM = masterDB.letTable(null, "");

                if (tabM != null)
                {
                    for (int k = 0; k < tabM.Count; k++)
                    {
                        structMaster = new StructMaster();
                        ArrayList kM = tabM[k];
                        structMaster.add = getObject(kM, tabMaster[0]);
                        structMaster.position = getObject(kM, tabMaster[1]);
                        structMaster.application = getObject(kM, tabMaster[2]);
                        structMaster.type = getObject(kM, tabMaster[3]);
                        structMaster.desc = getObject(kM, tabMaster[4]);
                        structMaster.confM = getObject(kM, tabMaster[5]);
                        structMaster.logM = getObject(kM, tabMaster[6]);

                        // Key values are quoted only for DB2, Sybase and PostgreSQL. There, add
                        // "M1" gives WHERE parmaster_addM = 'M1'; for every other type it gives
                        // WHERE parmaster_addM = M1.
                        string addM = structMaster.add ?? "";
                        if (typeDB == ObjectDB.typeDB2 || typeDB == ObjectDB.typeSybase || typeDB == ObjectDB.typePostgreSQL) addM = "'" + structMaster.add + "'";
                        string stri = "WHERE parmaster" + uScore+ "addM = " + addM;
                        List<ArrayList> tabD = parmMasterDB.letTable(null, stri);
                        ArrayList parmMast = new ArrayList();
                        // Only the first matching parmaster row is used. If no row matches,
                        // tabD[0] throws and the outer catch makes the whole result null. All
                        // nparm columns are read, so parmMast always has 26 entries, with "" for
                        // empty or null values.
                        ArrayList kMd = tabD[0];
                        for (int j = 0; j < nparm; j++)
                        {
                            parmMast.Add(getObject(kMd, "parmaster_parm" + (char)('A' + j)));
                        }
                        structMaster.parmMast = parmMast;
                        //-------------------
                        ArrayList slaveList = new ArrayList();
                        // Any failure while reading this master's slaves or hardware is swallowed.
                        // The slaves collected so far are kept, and the master is still added.
                        try
                        {
                            stri = "WHERE slave_addM = " + addM;
                            List<ArrayList> tabS = slaveDB.letTable(null, stri);
                            for (int i = 0; i < tabS.Count; i++)
                            {
                                structSlave = new StructSlave();
                                ArrayList ksT = tabS[i];
                                structSlave.add = getObject(ksT, tabSlave[0]);
                                structSlave.position = getObject(ksT, tabSlave[1]);
                                structSlave.application = getObject(ksT, tabSlave[2]);
                                structSlave.type = getObject(ksT, tabSlave[3]);
                                structSlave.desc = getObject(ksT, tabSlave[4]);
                                ArrayList hwoL = new ArrayList();
                                string addS = structSlave.add ?? "";
                                // Slave keys follow the same quoting rule as master keys.
                                if (typeDB == ObjectDB.typeDB2 || typeDB == ObjectDB.typeSybase || typeDB == ObjectDB.typePostgreSQL) addS = "'" + structSlave.add + "'";
                                //----------------------
                                stri = "WHERE hwo"+ uScore+ "addS = " + addS + " AND  hwo" + uScore + "addM = " + addM+
                                    " ORDER by hwo" + uScore+ "ihwo";
                                // hwo, parmhwo and checkhwo are each filtered by the same
                                // addS/addM pair and sorted by ihwo. Row h of tabP and tabC is
                                // therefore taken as belonging to hardware row h of tabH. If
                                // tabP[h] or tabC[h] is out of range, the slave catch ends reading
                                // for this master.
                                List<ArrayList> tabH = hwoDB.letTable(null, stri);
                                //-----------------
                                stri = "WHERE parmhwo" + uScore + "addS = " + addS + " AND  parmhwo" + uScore + "addM = " + addM +
                                    " ORDER by parmhwo" + uScore+ "ihwo";
                                List<ArrayList> tabP = parmHwoDB.letTable(null, stri);
                                //------------------
                                stri = "WHERE checkhwo" + uScore + "addS = " + addS + " AND  checkhwo" + uScore + "addM = " + addM +
                                    " ORDER by checkhwo" + uScore+ "ihwo";
                                List<ArrayList> tabC = checkHwoDB.letTable(null, stri);
                                //-------------------
                                for (int h = 0; h < tabH.Count; h++)
                                {
                                    structHwo = new StructHwo();
                                    ArrayList hwoT = tabH[h];
                                    // The stored slot index, not the loop position h, sets how
                                    // many parameters are read. For example, a row with ihwo 2
                                    // reads ParmDefault.n_parm_lu[2] columns starting at parmA.
                                    int iHwo = Convert.ToInt32(getObject(hwoT, "hwo" + uScore+ "ihwo"));
                                    structHwo.tipHwo = getObject(hwoT, tabHwo[0]);
                                    structHwo.existHwo = getObject(hwoT, tabHwo[1]);
                                    structHwo.confHwo = getObject(hwoT, tabHwo[2]);
                                    structHwo.lockHwo = getObject(hwoT, tabHwo[3]);
                                    structHwo.setupHwo = getObject(hwoT, tabHwo[4]);
                                    structHwo.setupStr = getObject(hwoT, tabHwo[5]);
                                    ArrayList parmHwo = new ArrayList();
                                    ArrayList kP = tabP[h];
                                    for (int j = 0; j < ParmDefault.n_parm_lu[iHwo]; j++)
                                    {
                                        parmHwo.Add(getObject(kP,  "parmhwo" + uScore + "parm" + (char)('A' + j)));
                                    }
                                    structHwo.parmHwo = parmHwo;
                                    ArrayList checkHwo = new ArrayList();
                                    ArrayList kC = tabC[h];
                                    for (int j = 0; j < ParmDefault.n_parm_lu[iHwo]; j++)
                                    {
                                        checkHwo.Add(getObject(kC, "checkhwo" + uScore + "parm" + (char)('A' + j)));
                                    }
                                    structHwo.checkHwo = checkHwo;
                                    hwoL.Add(structHwo);
                                }
                                // hwoL holds one StructHwo per hwo row returned, in ihwo order.
                                structSlave.hwoA = hwoL;
                                slaveList.Add(structSlave);
                            }
                        }
                        catch (Exception)
                        { }
                        structMaster.slaveA = slaveList;
                        confM.Add(structMaster);
                    }
                }
                beList.Add(confM);
                //---------------
                ArrayList confD = new ArrayList();
                // Each display row becomes a StructMask, with all three values returned as strings
                // by getObject.
                List<ArrayList> tabMask = displayDB.letTable(null, "");
                if (tabMask != null)
                {
                    for (int k = 0; k < tabMask.Count; k++)
                    {
                        structMask = new StructMask();
                        ArrayList maskT = tabMask[k];
                        structMask.nmask = getObject(maskT, "display"+ uScore+ "indMask");
                        structMask.type = getObject(maskT, "display"+uScore+ "tipMask");
                        structMask.mask = getObject(maskT, "display" + uScore+"mask");
                        confD.Add(structMask);
                    }
                }
                beList.Add(confD);
                //---------------
                ArrayList machineL = new ArrayList();
                // Machines are read back column by column in the same tabMachine order that seConf
                // writes.
                List<ArrayList> tabMach = machineDB.letTable(null, "");
                if (tabMach != null)
                {
                    for (int k = 0; k < tabMach.Count; k++)
                    {
                        structMach = new StructMachine();
                        ArrayList machT = tabMach[k];
                        structMach.type = getObject(machT, tabMachine[0]);
                        structMach.desc = getObject(machT, tabMachine[1]);
                        structMach.typeCon = getObject(machT, tabMachine[2]);
                        structMach.eUrl = getObject(machT, tabMachine[3]);
                        structMach.tabFile = getObject(machT, tabMachine[4]);
                        structMach.user = getObject(machT, tabMachine[5]);
                        structMach.password = getObject(machT, tabMachine[6]);
                        structMach.add = getObject(machT, tabMachine[7]);
                        structMach.vc = getObject(machT, tabMachine[8]);
                        structMach.position = getObject(machT, tabMachine[9]);
                        structMach.cadenza = getObject(machT, tabMachine[10]);
                        structMach.log = getObject(machT, tabMachine[11]);
                        machineL.Add(structMach);
                    }
                }
                beList.Add(machineL);
                //-----------------
                ArrayList listCon = new ArrayList();
                // Host settings are read only while hostCon is on. Each host table contributes its
                // first row; an empty table gives a default-constructed struct, or "" for the
                // connection string. listCon then holds four entries in the order string,
                // StructIniDB, StructIniVAC, StructIniWebServer. With hostCon off, listCon stays
                // empty but is still added.
                if (StrTTS.listType.hostCon)
                {
                    List<ArrayList> tabHostCon = host.letTable(null, "");
                    hostCon = "";
                    if (tabHostCon != null)
                    {
                        if (tabHostCon.Count > 0)
                        {
                            ArrayList tabH = tabHostCon[0];
                            hostCon = getObject(tabH, "host" + uScore + "hostCon");
                        }
                    }
                    listCon.Add(hostCon);
                    List<ArrayList> tabHDB = hostDB.letTable(null, "");
                    structDB = new StructIniDB();
                    if (tabHDB != null)
                    {
                        if (tabHDB.Count > 0)
                        {
                            ArrayList tabH = tabHDB[0];
                            // Convert.ToInt32 on an empty column throws FormatException here,
                            // which the outer catch turns into a null result. The web server port
                            // below has its own try instead.
                            structDB.typeDB = Convert.ToInt32(getObject(tabH, tabHostDB[0]));
                            structDB.database = getObject(tabH, tabHostDB[1]);
                            structDB.scheme = getObject(tabH, tabHostDB[2]);
                            structDB.ipserver = getObject(tabH, tabHostDB[3]);
                            structDB.user = getObject(tabH, tabHostDB[4]);
                            structDB.password = getObject(tabH, tabHostDB[5]);
                        }
                    }
                    listCon.Add(structDB);
                    List<ArrayList> tabHVAC = hostVAC.letTable(null, "");
                    structVAC = new StructIniVAC();
                    if (tabHVAC != null)
                    {
                        if (tabHVAC.Count > 0)
                        {
                            ArrayList tabH = tabHVAC[0];
                            structVAC.ipMaster = getObject(tabH, tabHostVAC[0]);
                            structVAC.portVAC = getObject(tabH, tabHostVAC[1]);
                        }
                    }
                    listCon.Add(structVAC);

                    List<ArrayList> tabHWEB = hostWEB.letTable(null, "");
                    structWEB = new StructIniWebServer();
                    if (tabHWEB != null)
                    {
                        if (tabHWEB.Count > 0)
                        {
                            // A port that fails to parse, or any other failure here, leaves
                            // structWEB partly filled and is ignored; the struct is still added.
                            try
                            {
                                ArrayList tabH = tabHWEB[0];
                                structWEB.workingDir = getObject(tabH, tabHostWEB[0]);
                                structWEB.phpDir = getObject(tabH, tabHostWEB[1]);
                                structWEB.classHandler = getObject(tabH, tabHostWEB[2]);
                                structWEB.portHTTP = Convert.ToInt32(getObject(tabH, tabHostWEB[3]));
                                structWEB.localHost = getObject(tabH, tabHostWEB[4]);
                            }
                            catch (Exception)
                            { }
                        }
                    }
                    listCon.Add(structWEB);
                }
                beList.Add(listCon);
                //--------------------
                List<ArrayList> tabT = tabOPC.letTable(null, "");
                List<BundOPC> bundL = new List<BundOPC>();
                if (tabT != null)
                {
                    for (int kT = 0; kT < tabT.Count; kT++)
                    {
                        ArrayList tabOPCT = tabT[kT];
                        BundOPC bundT = new BundOPC();
                        // Each tabOPC row starts a bundle, and its typeMach is then used to fetch
                        // that bundle's variables.
                        bundT.typeMach = getObject(tabOPCT, "tabOPC" + uScore+ "type");
                        ArrayList bundI = new ArrayList();
                        // Variables are matched with LIKE '%typeMach%', which is a substring
                        // match: a bundle of type "AB" also collects rows whose varOPC_type is
                        // "XAB1". The type column itself is not copied back into FieldOPC.
                        string str = "WHERE varOPC"+ uScore+ "type like '%" + bundT.typeMach + "%'";
                        List<ArrayList> tabF = fieldOPC.letTable(null, str);
                        if (tabF != null)
                        {
                            for (int k = 0; k < tabF.Count; k++)
                            {
                                ArrayList tabO = tabF[k];
                                FieldOPC field = new FieldOPC();
                                field.row = getObject(tabO, varOPC[0]);
                                field.item = getObject(tabO, varOPC[1]);
                                field.varType = getObject(tabO, varOPC[2]);
                                field.access = getObject(tabO, varOPC[3]);
                                field.comment = getObject(tabO, varOPC[4]);
                                bundI.Add(field);
                            }
                        }
                        bundT.tabOPC = bundI;
                        bundL.Add(bundT);
                    }
                }
                // The fifth entry is a List<BundOPC>, not an ArrayList like the other four.
                beList.Add(bundL);
            }
            catch (Exception)
            { beList = null; }
            // User parameters are read in a separate try after the main one, so they load even
            // when the configuration read failed. Any error here is swallowed.
            try
            {
                List<ArrayList> listT = userParm.letTable(null, "");
                if (listT != null)
                {
                    for (int k = 0; k < listT.Count; k++)
                    {
                        ArrayList listTT = listT[k];
                        ArrayList user = new ArrayList();
                        // Starts at 1 and steps by 2, treating position 0 as the id column and
                        // each later pair (i, i+1) as nameField_n then objField_n. This relies on
                        // letTable returning columns in the order initObj declared them. Pairs
                        // whose name is null or DBNull are skipped, so a row with 3 filled pairs
                        // yields 3 FieldColumns.
                        for (int i = 1; i < listTT.Count; i += 2)
                        {
                            FieldColumn field = new FieldColumn();
                            FieldColumn kfield = (FieldColumn)listTT[i];
                            if (kfield.objField != null && kfield.objField != DBNull.Value)
                            {
                                field.nameField = (string)kfield.objField;
                                kfield = (FieldColumn)listTT[i + 1];
                                field.objField = (string)kfield.objField;
                                user.Add(field);
                            }
                        }
                        // Rows are appended to strTTS.parmUser with Add, so entries already in
                        // that list are kept.
                        strTTS.parmUser.Add(user);
                    }

                }
            }
            catch (Exception)
            { }
            // Closes every table, including masterDB, which getAllConf opened. The host tables are
            // closed only while hostCon is on, matching how they were opened.
            masterDB.cloDB(); parmMasterDB.cloDB(); slaveDB.cloDB(); 
            hwoDB.cloDB(); parmHwoDB.cloDB();
            checkHwoDB.cloDB(); displayDB.cloDB(); machineDB.cloDB();
            if (StrTTS.listType.hostCon)
            { host.cloDB(); hostDB.cloDB(); hostVAC.cloDB(); hostWEB.cloDB(); }
            tabOPC.cloDB(); fieldOPC.cloDB();
            userParm.cloDB();
            return beList;
        }

        /// <summary>
        /// Builds the column list and ObjectDB for each of the fifteen tables in turn. Unless
        /// typeDB is typeAbas, every table starts with a &lt;prefix&gt;_id column whose objField is
        /// 0; the other columns get "" as objField, except the ihwo columns, which get 0.
        /// Everything runs in one try with an empty catch, so an exception stops at that table and
        /// leaves later fields null or holding objects from an earlier call.
        /// </summary>
        private void initObj()
        {
            nameTable();
            // Two Precision objects set to the same size. Only the display table gets mPReBig;
            // every other table gets mPRe.
            Precision mPRe = new Precision();
            mPRe.size = 1024;
            Precision mPReBig = new Precision();
            mPReBig.size = 1024;
            try
            {
                columnTab = new List<FieldColumn>();
                // With ObjectDB.typeAbas, no id column is declared, here or for any table below.
                if (typeDB != ObjectDB.typeAbas)
                {
                    fieldC = new FieldColumn();
                    fieldC.nameField = "master_id";
                    fieldC.objField = 0;
                    columnTab.Add(fieldC);
                }
                addField(tabMaster);
                // Every table repeats this credential choice. All tables share the connection
                // settings and differ only in name, column list and which database field they use.
                if (user.Length > 0)
                    masterDB = new ObjectDB(typeDB, database, masterN, columnTab, ipserver, user, password,mPRe);
                else
                    masterDB = new ObjectDB(typeDB, database, masterN, columnTab, ipserver,mPRe);
                //--------------------------------
                columnTab = new List<FieldColumn>();
                if (typeDB != ObjectDB.typeAbas)
                {
                    fieldC = new FieldColumn();
                    fieldC.nameField = "parmaster_id";
                    fieldC.objField = 0;
                    columnTab.Add(fieldC);
                }
                // Declares all nparm parameter columns (parmA to parmZ), however many a master
                // actually uses, followed by the addM key.
                for (int j = 0; j < nparm; j++)
                {
                    fieldC = new FieldColumn();
                    fieldC.nameField = "parmaster" + uScore + "parm" + (char)('A' + j);
                    fieldC.objField = "";
                    columnTab.Add(fieldC);
                }
                fieldC = new FieldColumn();
                fieldC.nameField = "parmaster" + uScore + "addM";
                fieldC.objField = "";
                columnTab.Add(fieldC);
                if (user.Length > 0)
                    parmMasterDB = new ObjectDB(typeDB, database, parmasterN, columnTab, ipserver, user, password,mPRe);
                else
                    parmMasterDB = new ObjectDB(typeDB,database, parmasterN, columnTab, ipserver,mPRe);
                //---------------------------------
                columnTab = new List<FieldColumn>();
                if (typeDB != ObjectDB.typeAbas)
                {
                    fieldC = new FieldColumn();
                    fieldC.nameField = "slave_id";
                    fieldC.objField = 0;
                    columnTab.Add(fieldC);
                }
                addField(tabSlave);
                if (user.Length > 0)
                    slaveDB = new ObjectDB(typeDB, database, slaveN, columnTab, ipserver, user, password,mPRe);
                else
                    slaveDB = new ObjectDB(typeDB, database, slaveN, columnTab, ipserver,mPRe);
                //----------------------------------
                columnTab = new List<FieldColumn>();
                if (typeDB != ObjectDB.typeAbas)
                {
                    fieldC = new FieldColumn();
                    fieldC.nameField = "hwo_id";
                    fieldC.objField = 0;
                    columnTab.Add(fieldC);
                }
                addField(tabHwo);
                // ihwo is added after the tabHwo columns. seConf and getConf refer to it by name
                // rather than by index.
                fieldC = new FieldColumn();
                fieldC.nameField = "hwo" + uScore+ "ihwo";
                fieldC.objField = 0;
                columnTab.Add(fieldC);
                if (user.Length > 0)
                    hwoDB = new ObjectDB(typeDB, database, hwoN, columnTab, ipserver, user, password,mPRe);
                else
                    hwoDB = new ObjectDB(typeDB, database, hwoN, columnTab, ipserver,mPRe);
                //------------------------------------
                columnTab = new List<FieldColumn>();
                if (typeDB != ObjectDB.typeAbas)
                {
                    fieldC = new FieldColumn();
                    fieldC.nameField = "parmhwo_id";
                    fieldC.objField = 0;
                    columnTab.Add(fieldC);
                }
                // The keys come first, then nparm parameter columns. seConf fills only the first
                // ParmDefault.n_parm_lu[ihwo] of them in each row.
                fieldC = new FieldColumn();
                fieldC.nameField = "parmhwo" + uScore + "addM";
                fieldC.objField = "";
                columnTab.Add(fieldC);
                fieldC = new FieldColumn();
                fieldC.nameField = "parmhwo" + uScore + "addS";
                fieldC.objField = "";
                columnTab.Add(fieldC);
                fieldC = new FieldColumn();
                fieldC.nameField = "parmhwo" + uScore + "ihwo";
                fieldC.objField = 0;
                columnTab.Add(fieldC);
                for (int j = 0; j < nparm; j++)
                {
                    fieldC = new FieldColumn();
                    fieldC.nameField = "parmhwo" + uScore + "parm" + (char)('A' + j);
                    fieldC.objField = "";
                    columnTab.Add(fieldC);
                }
                if (user.Length > 0)
                    parmHwoDB = new ObjectDB(typeDB, database, parmhwoN, columnTab, ipserver, user, password,mPRe);
                else
                    parmHwoDB = new ObjectDB(typeDB, database, parmhwoN, columnTab, ipserver,mPRe);
                //------------------------------------
                columnTab = new List<FieldColumn>();
                if (typeDB != ObjectDB.typeAbas)
                {
                    fieldC = new FieldColumn();
                    fieldC.nameField = "checkhwo_id";
                    fieldC.objField = 0;
                    columnTab.Add(fieldC);
                }
                // checkhwo uses the same key and parameter layout as parmhwo, so the two stay
                // aligned by ihwo.
                fieldC = new FieldColumn();
                fieldC.nameField = "checkhwo" + uScore + "addM";
                fieldC.objField = "";
                columnTab.Add(fieldC);
                fieldC = new FieldColumn();
                fieldC.nameField = "checkhwo" + uScore + "addS";
                fieldC.objField = "";
                columnTab.Add(fieldC);
                fieldC = new FieldColumn();
                fieldC.nameField = "checkhwo" + uScore + "ihwo";
                fieldC.objField = 0;
                columnTab.Add(fieldC);
                for (int j = 0; j < nparm; j++)
                {
                    fieldC = new FieldColumn();
                    fieldC.nameField = "checkhwo" + uScore + "parm" + (char)('A' + j);
                    fieldC.objField = "";
                    columnTab.Add(fieldC);
                }
                if (user.Length > 0)
                    checkHwoDB = new ObjectDB(typeDB, database, checkhwoN, columnTab, ipserver, user, password,mPRe);
                else
                    checkHwoDB = new ObjectDB(typeDB, database, checkhwoN, columnTab, ipserver,mPRe);
                //------------------------------------------
                //----------------
                columnTab = new List<FieldColumn>();
                if (typeDB != ObjectDB.typeAbas)
                {
                    fieldC = new FieldColumn();
                    fieldC.nameField = "display_id";
                    fieldC.objField = 0;
                    columnTab.Add(fieldC);
                }
                fieldC = new FieldColumn();
                fieldC.nameField = "display" + uScore+"indMask";
                fieldC.objField = "";
                columnTab.Add(fieldC);
                fieldC = new FieldColumn();
                fieldC.nameField = "display" + uScore+"tipMask";
                fieldC.objField = "";
                columnTab.Add(fieldC);
                fieldC = new FieldColumn();
                fieldC.nameField = "display" + uScore+"mask";
                fieldC.objField = "";
                columnTab.Add(fieldC);
                // The display table is the only one built with mPReBig.
                if (user.Length > 0)
                    displayDB = new ObjectDB(typeDB, database, displayN, columnTab, ipserver, user, password,mPReBig);
                else
                    displayDB = new ObjectDB(typeDB, database, displayN, columnTab, ipserver,mPReBig);
                //----------------------
                columnTab = new List<FieldColumn>();
                if (typeDB != ObjectDB.typeAbas)
                {
                    fieldC = new FieldColumn();
                    fieldC.nameField = "mach_id";
                    fieldC.objField = 0;
                    columnTab.Add(fieldC);
                }
                addField(tabMachine);
                // From here on, tables are built with database1 instead of database; both hold the
                // database value passed to the constructor.
                if (user.Length > 0)
                    machineDB = new ObjectDB(typeDB, database1, machineN, columnTab, ipserver, user, password,mPRe);
                else
                    machineDB = new ObjectDB(typeDB, database1, machineN, columnTab, ipserver,mPRe);
                //--------------------
                columnTab = new List<FieldColumn>();
                if (typeDB != ObjectDB.typeAbas)
                {
                    fieldC = new FieldColumn();
                    fieldC.nameField = "host_id";
                    fieldC.objField = 0;
                    columnTab.Add(fieldC);
                }
                fieldC = new FieldColumn();
                fieldC.nameField = "host" + uScore+"hostCon";
                fieldC.objField = "";
                columnTab.Add(fieldC);
                if (user.Length > 0)
                    host = new ObjectDB(typeDB, database1, hostN, columnTab, ipserver, user, password,mPRe);
                else
                    host = new ObjectDB(typeDB, database1, hostN, columnTab, ipserver,mPRe);
                //--------------------------
                columnTab = new List<FieldColumn>();
                if (typeDB != ObjectDB.typeAbas)
                {
                    fieldC = new FieldColumn();
                    fieldC.nameField = "hostDB_id";
                    fieldC.objField = 0;
                    columnTab.Add(fieldC);
                }
                addField(tabHostDB);
                if (user.Length > 0)
                    hostDB = new ObjectDB(typeDB, database1, hostDBN, columnTab, ipserver, user, password,mPRe);
                else
                    hostDB = new ObjectDB(typeDB, database1, hostDBN, columnTab, ipserver,mPRe);
                //----------------
                columnTab = new List<FieldColumn>();
                if (typeDB != ObjectDB.typeAbas)
                {
                    fieldC = new FieldColumn();
                    fieldC.nameField = "hostVAC_id";
                    fieldC.objField = 0;
                    columnTab.Add(fieldC);
                }
                addField(tabHostVAC);
                if (user.Length > 0)
                    hostVAC = new ObjectDB(typeDB, database1, hostVACN, columnTab, ipserver, user, password,mPRe);
                else
                    hostVAC = new ObjectDB(typeDB, database1, hostVACN, columnTab, ipserver,mPRe);
                //--------------
                String hostWEBN = scheme + "hostWEB";
                // The hostWEB name is built here, not in nameTable, with the same scheme prefix.
                columnTab = new List<FieldColumn>();
                if (typeDB != ObjectDB.typeAbas)
                {
                    fieldC = new FieldColumn();
                    fieldC.nameField = "hostWEB_id";
                    fieldC.objField = 0;
                    columnTab.Add(fieldC);
                }
                addField(tabHostWEB);
                if (user.Length > 0)
                    hostWEB = new ObjectDB(typeDB, database1, hostWEBN, columnTab, ipserver, user, password,mPRe);
                else
                    hostWEB = new ObjectDB(typeDB, database1, hostWEBN, columnTab, ipserver,mPRe);
                //--------------------
                //----------------------
                columnTab = new List<FieldColumn>();
                if (typeDB != ObjectDB.typeAbas)
                {
                    fieldC = new FieldColumn();
                    fieldC.nameField = "tabOPC_id";
                    fieldC.objField = 0;
                    columnTab.Add(fieldC);
                }
                fieldC = new FieldColumn();
                fieldC.nameField = "tabOPC" + uScore+ "type";
                fieldC.objField = "";
                columnTab.Add(fieldC);
                if (user.Length > 0)
                    tabOPC = new ObjectDB(typeDB, database1, tabOPCN, columnTab, ipserver, user, password,mPRe);
                else
                    tabOPC = new ObjectDB(typeDB, database1, tabOPCN, columnTab, ipserver,mPRe);
                //----------------------
                columnTab = new List<FieldColumn>();
                if (typeDB != ObjectDB.typeAbas)
                {
                    fieldC = new FieldColumn();
                    fieldC.nameField = "varOPC_id";
                    fieldC.objField = 0;
                    columnTab.Add(fieldC);
                }
                addField(varOPC);
                if (user.Length > 0)
                    fieldOPC = new ObjectDB(typeDB, database1, varOPCN, columnTab, ipserver, user, password,mPRe);
                else
                    fieldOPC = new ObjectDB(typeDB, database1, varOPCN, columnTab, ipserver,mPRe);
                //------------------------
                columnTab = new List<FieldColumn>();
                if (typeDB != ObjectDB.typeAbas)
                {
                    fieldC = new FieldColumn();
                    fieldC.nameField = "parmUser_id";
                    fieldC.objField = 0;
                    columnTab.Add(fieldC);
                }
                // Twenty columns from parmUser, forming ten nameField/objField pairs.
                addField(parmUser);
                if (user.Length > 0)
                    userParm = new ObjectDB(typeDB, database1, parmUserN, columnTab, ipserver, user, password,mPRe);
                else
                    userParm = new ObjectDB(typeDB, database1, parmUserN, columnTab, ipserver,mPRe);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Gestione Tabelle.
        /// </summary>
        private void nameTable()
        {
            // Each table name is scheme followed by a fixed base name. For example, scheme
            // "plant." gives "plant.master" and "plant.parmaster".
            masterN = scheme +"master";
            parmasterN = scheme + "parmaster";
            slaveN = scheme + "slave";
            hwoN = scheme + "hwo";
            parmhwoN = scheme +"parmhwo";
            checkhwoN = scheme +"checkhwo";
            displayN = scheme+"display";
            machineN = scheme +"machine";
            hostN = scheme +"host";
            hostDBN = scheme +"hostDB";
            hostVACN = scheme +"hostVAC";
            tabOPCN = scheme+"tabOPC";
            varOPCN = scheme+ "varOPC";
            parmUserN = scheme +"parmUser";
        }

        /// <summary>
        /// Returns, as a string, the value of the first column in the row whose name matches objIn
        /// ignoring case. Gives "" when no column matches or the value is null. Leading spaces are
        /// removed but trailing ones are kept, so "  A7 " becomes "A7 ". Each element of fieldIn
        /// must be a FieldColumn with a non-null nameField.
        /// </summary>
        private string getObject(ArrayList fieldIn, String objIn)
        {
            String objl = "";
            for (int kFI = 0; kFI < fieldIn.Count; kFI++)
            {
                FieldColumn tabT = (FieldColumn)fieldIn[kFI];
                if (tabT.nameField.ToLower().Equals(objIn.ToLower()))
                {
                    // A null objField becomes "" before the trim below; a DBNull value also gives
                    // "", since its ToString is empty.
                    objl = tabT.objField?.ToString() ?? ""; 
                    break;
                }
            }
            if (objl.Length >0)
            {
                int i = 0;
                // Counts leading spaces only. An all-space value such as "   " ends with i equal
                // to its length and becomes "".
                while (i < objl.Length && objl.Substring(i, 1).Equals(" "))
                {
                    i++;
                }
                objl = objl.Substring(i);
            }
            return objl;
        }

        /// <summary>
        /// Appends one column per name, each with "" as objField, to the shared columnTab field.
        /// The caller must assign a new columnTab first, as initObj does before each table.
        /// </summary>
        public void addField(String[] tab)
        {
            for (int j = 0; j < tab.Length; j++)
            {
                fieldC = new FieldColumn();
                fieldC.nameField = tab[j];
                fieldC.objField = "";
                columnTab.Add(fieldC);
            }
        }
    }
}
