/*
 * Holds the data shapes used for OPC UA events, method calls and structures, and runs the classic
 * OPC automation link between a machine and the rest of the program. TtsOPC builds a three-list
 * item configuration (read ids, write ids, write type names) from an export file or from the
 * Ttsman table, and hands it with the server address and name to a new OPCClient. The OPCClient
 * constructor starts a WorkerWatch thread that connects when the server reports disconnected and,
 * once the server reports running, calls startClient to build the read and write groups and open
 * reading through endRead. extractOPC then pulls cached values through letOpc into rows of
 * FieldColumn, putOPC converts text values by their VarEnum type name and writes them, and killer
 * stops the watchdog and disconnects. OPCUAmanager only forwards calls to a MethodOPCUA, one
 * caller at a time.
 */
using Opc.Ua;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace solvaZa.machine.opcClient
{
   /// <summary>
   /// Pairs the id of an OPC UA node with the event read from it. Clone makes a member-wise copy,
   /// so the copy and the original point at the same NodeId and EventUA objects, and a change to
   /// the event's fields through one shows through the other.
   /// </summary>
   public class DataEvent
   {
        // data del evento per importazione in DB 
        public NodeId nodeId = null;
        public EventUA eventUA = null;
      
        public Object  Clone() // shallow copy of the event data
        {
            return this.MemberwiseClone();
        }
    }

   /// <summary>
   /// Text of one event-logger entry. Every field starts as an empty string, so none is null unless
   /// a caller assigns null. Because strings are immutable, a copy made by Clone can have its
   /// fields reassigned without touching the original.
   /// </summary>
   public class EventMessage  : ICloneable
    {
        // messaggio per event logger
        public string eventType = "";   // event type
        public string sourceNode = "";  // caller
        public string sourceName = "";  // origine event
        public string message  = "";    // Message in OPC
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    /// <summary>
    /// One OPC UA event and its data: the handle it is registered under, its name, the field list
    /// prepared for the database and the logger message. Each new instance gets its own empty
    /// property list and its own EventMessage, so two events share nothing unless a caller assigns
    /// the same objects to both.
    /// </summary>
    public class EventUA
   {
        public uint     handle = 0;         // handle   
        public string   objeEvent = "";     // name event
        public List<objectTTS.DB.FieldColumn>   evProperty = new List<objectTTS.DB.FieldColumn>();
        // data del evento per importazione in DB 
        public EventMessage eventMessage = new EventMessage();  // messaggio event logger
   }
    
    /// <summary>
    /// Describes one structure found on an OPC UA server. HeadStruct and ListType refer to each
    /// other (a HeadStruct lists ListType entries, each of which holds a HeadStruct), so nested
    /// structures form a tree whose depth depends only on how the lists are filled.
    /// </summary>
    public class HeadStruct
    {
        public Variant property;                                // Property di Structure, nome field | value 
        public string browseName = "";                          // browsename structure
        public string baseType = ""; 
        public ArrayList objStruct = new ArrayList();           // list of NodeId object
        public List<ListType> listStruct = new List<ListType>();             // lista type struct inner
        public NodeId nodeIdType = null;                        // NodeId type

    }
    /// <summary>
    /// A field name and its length, both kept as text; LengthFieldOPC below has the same two
    /// fields.
    /// </summary>
    public class LengthOPC
    {
        public string lengthField = "";
        public string lengthValue = "";
    }
    public class LengthFieldOPC
    {
        public string lengthField = "";
        public string lengthValue = "";
    }
    /// <summary>
    /// One entry of an inner structure list: the node with its property value, the count held in
    /// sizeList and the nested structure header. nodeStruct and headStruct are created with each
    /// instance, so neither is null by default, and sizeList starts at 0.
    /// </summary>
    public class ListType
    {
        public NodeStruct<object> nodeStruct = new NodeStruct<object>();
        public int sizeList = 0;
        public HeadStruct headStruct = new HeadStruct();
    }
    /// <summary>
    /// Input and output arguments of one OPC UA method, each side kept as a list of structure
    /// descriptions and a separate list of node ids. All four lists start empty for each instance.
    /// </summary>
    public class MethodStruct
    {
        public string browseName = "";                          // browsename node method
        public List<HeadStruct> inputArguments = new List<HeadStruct>();       // lista of property
        public List<NodeId> inputNodeId = new List<NodeId>();    // list of input nodeId
        public List<HeadStruct> outputArguments = new List<HeadStruct>();      // list of property
        public List<NodeId> outputNodeId = new List<NodeId>();    // list of out nodeId
    }

    /// <summary>
    /// One OPC UA method to call: the object that holds it, the method id and its input arguments
    /// as database fields. OPCUAmanager.getGroupMethod hands these out, either all of them or the
    /// one for a given method id.
    /// </summary>
    public class MethodUA
    {
        public string objMethod = "";       // name event
        public string method = "";          // methodID
        public List<objectTTS.DB.FieldColumn> inpArguments = new List<objectTTS.DB.FieldColumn>();  // dati del evento per importazione in DB 
     }
    /// <summary>
    /// Latest value of one monitored node: the handle it is registered under, its name, the
    /// DataValue received and its type as text. dataValueM stays null until a value has been
    /// stored.
    /// </summary>
    public class MonitorUA
    {
        public uint             handle = 0;                     // handle   
        public string           objeEvent = "";                 // name event
        public DataValue        dataValueM = null;              // dati of the event from node
        public string           type = "";                      // type data 
  }

    /// <summary>
    /// One node inside a structure, with a property node of the type argument OB. idType starts as
    /// null, unlike the other string fields in these classes, so code that reads it must allow for
    /// null.
    /// </summary>
    public class NodeStruct<OB>
    {
        public string browseName = "";
        public NodeId nodeNodeSt = null;
        public object valType = null;                           // Value of the property
        public string idType = null;                           // id of the variable as an Uinteger  
        public OB      parmNode = default;                      // property node       
    }
    public class NoOfStruct
    {
        public string browseName = "";          // name of the property 
        public int value = 0;                   // number of the property
    }
    /// <summary>
    /// Classic OPC automation client for one server. The constructor starts a watchdog thread that
    /// owns connecting, while startClient, letOpc and writeSynch use the groups and items that
    /// thread has built. Items in inItem and outItem keep the order of their id lists, which is how
    /// callers address them by index.
    /// </summary>
    public class OPCClient
    {
        /// <summary>
        /// One per client: startClient sets it once a read group has items; the watchdog clears it
        /// on any error of this client, which stops its letOpc until it connects again.
        /// </summary>
        public bool endRead;
        /// <summary>
        /// Set to 1 by the constructor, by the watchdog on error and by a failed letOpc, to 0 by a
        /// letOpc that read every item, and to 2 by killer; stateOPC returns it as it is.
        /// </summary>
        private int stmOPC; // process state OPC : 0=read ok; 1=Read not ok; 2=killer
        
        /// <summary>
        /// Server address and program name, taken from conFig[0] and conFig[1]; conClient passes
        /// them to Connect as name first, then address.
        /// </summary>
        private string iOPCServerName = "";
        private string iOPCServerAddr = "";
        public string nameClient = "";
        /// <summary>
        /// Automation server object, created once per client. WorkerWatch is given this same object
        /// and keeps its own reference to it, so setting this field to null in killer does not
        /// clear the watchdog's reference.
        /// </summary>
        private OPCAutomation.OPCServer opcTTS = null;
        /// <summary>
        /// Item configuration from the caller: index 0 holds the read item ids, index 1 the write
        /// item ids and index 2 the write type names, in the same order as the write ids.
        /// </summary>
        private ArrayList groupOPC = null;
        private ArrayList conFig = null;
        private ArrayList groupIN = null;
        /// <summary>
        /// OPCItem objects of the read group, in the order of groupIN; null until startClient finds
        /// at least one read id.
        /// </summary>
        public ArrayList inItem = null;
        public OPCAutomation.OPCGroup vGroupIN = null;
        public ArrayList groupOUT = null;
        /// <summary>
        /// Type names of the write items, taken from groupOPC[2]. putOPC reads the entry at the
        /// same index as the matching item in outItem, so this list must stay in step with
        /// groupOUT.
        /// </summary>
        public ArrayList typeItemOut = null;
        /// <summary>
        /// OPCItem objects of the write group, in the order of groupOUT; writeSynch and putOPC
        /// index into it. It is null until startClient has run with at least one write id.
        /// </summary>
        public ArrayList outItem = null;
        public OPCAutomation.OPCGroup vGroupOUT = null;
        // watchdog
        private WorkerWatch wWatch=null;
        private Thread wThread = null;
        /// <summary>
        /// Loop condition of the watchdog thread; only killer sets it to false.
        /// </summary>
        private Boolean endthr = true;
        private string acQuire = "Sincrona";
        public SystemLog logSys=null;
        /// <summary>
        /// True when the constructor's log argument is "1". Every log message in these classes goes
        /// to logSys.writelog when this is set; otherwise it is printed to the console, and only
        /// when logSys.fl_consol is true.
        /// </summary>
        public bool flLog;
        /// <summary>
        /// Last message built for the log, reused by each logging step of this client.
        /// </summary>
        private String recordLog;
        /// <summary>
        /// Expects econFig as [server address, server name, item configuration], the order TtsOPC
        /// builds. The constructor does not connect: it creates the server object and starts the
        /// watchdog, which connects on its own thread, so a caller holds an OPCClient before any
        /// item exists.
        /// </summary>
        public OPCClient(ArrayList econFig, string NAME, SystemLog elogSys, string log)
        {
            // Reading counts as not ok until letOpc has read every item once.
            stmOPC = 1;
            nameClient = NAME;
            logSys = elogSys;
            flLog = log.Equals("1");
            recordLog = ManOpc.vocabOP[10] + " " + nameClient;
            if (flLog)
            {
                logSys.writelog(recordLog);
            }
            else
            {
                if (logSys.fl_consol)
                {
                    Console.Out.WriteLine(logSys.letDate() + recordLog);
                }
            }
            conFig = econFig;
            // If the list does not have this layout, these casts or indexes throw; TtsOPC catches
            // any exception from this constructor and logs it.
            iOPCServerAddr = (String)conFig[0];
            iOPCServerName = (String)conFig[1];
            groupOPC = (ArrayList)conFig[2];
            // watchdog
            // Built directly: creating it by CLSID (Type.GetTypeFromCLSID) aborts Mono.
            opcTTS = new OPCAutomation.OPCServer();
            // set Client Name
            opcTTS.ClientName = nameClient;
            // create watchdog
            wWatch = new WorkerWatch(this, opcTTS);
            // Threads are foreground by default, so this one keeps the process running until its
            // loop ends.
            wThread = new Thread(wWatch.ThWatch);
            wThread.Name = "Watchdog OPC " + nameClient;
            wThread.Start();
        }
        /// <summary>
        /// Connects to the server by name and address. Only a COMException is turned into false;
        /// any other exception reaches the caller, which for the watchdog is its catch block that
        /// resets the connection state.
        /// </summary>
        public bool conClient()
        {
            bool ok = true;
            try
            {
                opcTTS.Connect(iOPCServerName, iOPCServerAddr);
            }
            catch (System.Runtime.InteropServices.COMException exOpc)
            {
                 ok = false;
              }
            return ok;
        }
        /// <summary>
        /// Builds the read group and then the write group from groupOPC; the watchdog calls it once
        /// the server is running after a successful connect, and again after each reconnect. If
        /// groupOPC lacks one of its three lists, indexing it throws, and the watchdog's catch
        /// disconnects and starts over.
        /// </summary>
        public void startClient()
        {
            OPCAutomation.OPCGroups opcGroups = opcTTS.OPCGroups;
            // construction of the reading group
            groupIN = (ArrayList)groupOPC[0];
            if (groupIN.Count > 0)
            {
                // A new list and a new group are made on each call, so a reconnect starts from
                // fresh OPCItem objects.
                inItem = new ArrayList();
                inItem.Clear();
                vGroupIN = opcGroups.Add("Gruppo InOPC");
                vGroupIN.IsActive = true;          // OPC server must read data 
                vGroupIN.IsSubscribed = true;      // Notify me when there is change
                vGroupIN.UpdateRate = 50;         // listening sample 50 ms
                vGroupIN.DeadBand = 0;             // Report any changes 
                // Every item in the group is given the group's own client handle, so the handle
                // does not tell items apart; they are told apart by their position in inItem.
                int clientH = vGroupIN.ClientHandle;
                OPCAutomation.OPCItems opcItems = vGroupIN.OPCItems;
                opcItems.DefaultIsActive = true;
                // add item
                for (int i = 0; i < groupIN.Count; i++)
                {
                    inItem.Add(opcItems.AddItem((String)groupIN[i], clientH));
                }
           }
            if (inItem != null && inItem.Count > 0)
            {
                recordLog = ManOpc.vocabOP[13] + " " + nameClient;
                if (flLog)
                {
                    logSys.writelog(recordLog);
                }
                else
                {
                    if (logSys.fl_consol)
                    {
                        Console.Out.WriteLine(logSys.letDate() + recordLog);

                    }
                }
                // Opens reading only when at least one read item was added. Otherwise endRead
                // keeps its current value.
                endRead = true;
            }
            else
            {
                recordLog = ManOpc.vocabOP[14] + " " + nameClient;
                if (flLog)
                {
                    logSys.writelog(recordLog);
                }
                else
                {
                    if (logSys.fl_consol)
                    {
                        Console.Out.WriteLine(logSys.letDate() + recordLog);
                    }
                }
            }
            // construction of the writing group
            groupOUT = (ArrayList)groupOPC[1];
            typeItemOut = (ArrayList)groupOPC[2];
            // Write types are not checked against the write ids here; their counts are kept equal
            // by the code that fills groupOPC, which adds one type for each write id.
            if (groupOUT.Count > 0)
            {
                outItem = new ArrayList();
                outItem.Clear();
                vGroupOUT = opcGroups.Add("Gruppo OutOPC");
                vGroupOUT.IsActive = true;          // OPC server must read data 
                vGroupOUT.IsSubscribed = true;      // Notify me when there is change
                vGroupOUT.UpdateRate = 50;          // listening sample 50 ms
                vGroupOUT.DeadBand = 0;             // Report any changes 
                int clientH = vGroupOUT.ClientHandle;
                OPCAutomation.OPCItems opcItems = vGroupOUT.OPCItems;
                opcItems.DefaultIsActive = true;
                // add item
                for (int i = 0; i < groupOUT.Count; i++)
                {
                    // outItem[i] matches groupOUT[i] and, through that, typeItemOut[i]; putOPC
                    // depends on this.
                    outItem.Add(opcItems.AddItem((String)groupOUT[i], clientH));
                }
            }
            // Logging only: whether reading is open does not depend on whether any write item
            // exists.
            if (outItem != null && outItem.Count > 0)
            {
                recordLog = ManOpc.vocabOP[15] + " " + nameClient;
                if (flLog)
                {
                    logSys.writelog(recordLog);
                }
                else
                {
                    if (logSys.fl_consol)
                    {
                        Console.Out.WriteLine(logSys.letDate() + recordLog);
                    }
                }
            }
            else
            {
                recordLog = ManOpc.vocabOP[16] + " " + nameClient;
                if (flLog)
                {
                    logSys.writelog(recordLog);
                }
                else
                {
                    if (logSys.fl_consol)
                    {
                        Console.Out.WriteLine(logSys.letDate() + recordLog);
                    }
                }
            }
        }
        /// <summary>
        /// Reads every read item from the server's cache and returns [client name, inItem]; the
        /// values stay on the OPCItem objects, and extractOPC takes them from there. It returns
        /// null while reading is closed (endRead false) or when any read throws, and in both cases
        /// stmOPC becomes 1.
        /// </summary>
        public ArrayList letOpc()
        {
            ArrayList toTts = null;
            if (endRead)
            {
                // Get data from OPC2TTS
                Object val, qual, ts;
                // OPCCache asks for the value the server keeps for the active group, refreshed at
                // the group's update rate, instead of a fresh read from the device.
                short rds = (short)OPCAutomation.OPCDataSource.OPCCache;
                try
                {
                    // startClient sets endRead only after adding at least one item to inItem, so
                    // inItem is not null on this path.
                    for (int i = 0; i < inItem.Count ; i++)
                    {
                        ((OPCAutomation.OPCItem)inItem[i]).Read(rds, out val, out qual, out ts);
                    }
                    // The out values of Read are not kept; any item that throws stops the loop, so
                    // 0 is set only after every item was read.
                    stmOPC = 0;
                    toTts = toTTS(inItem);
                }
                catch (Exception ex)
                { stmOPC = 1;  }
            }
            else
            { stmOPC = 1; }
            return toTts;
        }
        /// <summary>
        /// Writes value to the item at position iItemOUT of outItem. An index out of range or a
        /// refused write throws to the caller, which for putOPC means it returns false.
        /// </summary>
        public void writeSynch(int iItemOUT , Object value)
        {
            ((OPCAutomation.OPCItem)outItem[iItemOUT]).Write(value);
        }
        /// <summary>
        /// Synchronized on a non-static method locks this OPCClient instance, so two calls on one
        /// client do not run at the same time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private ArrayList toTTS(ArrayList inItem)
        { // from OPC to OPCTTS
            // The returned list holds the client name and the inItem list itself, not a copy of
            // it.
            ArrayList oTTS = new ArrayList();
            oTTS.Clear();
            oTTS.Add(nameClient);
            oTTS.Add(inItem);
            return oTTS;
        }
        /// <summary>
        /// Both getters hand out the client's own lists, so changes made by a caller affect this
        /// client.
        /// </summary>
        public ArrayList rtypeItemOut()
        {
            return typeItemOut;
        }
        public ArrayList rgroupOUT()
        {
            return groupOUT;
        }
        /// <summary>
        /// Stops this client. endthr is cleared first so the watchdog loop does not begin another
        /// pass, then the server is disconnected, then the watchdog thread is aborted once a second
        /// until it has ended. stmOPC becomes 2 only after the thread is gone; an exception from
        /// Disconnect leaves it unchanged and reaches the caller.
        /// </summary>
        public void killer()
        {
            // killer watchdog
            endthr = false;
            if (opcTTS != null)
            {
                opcTTS.Disconnect();
                opcTTS = null;
            }
            // The watchdog may be in its one-second sleep; each turn asks again for the abort and
            // waits a second before checking.
            while (wThread.IsAlive)
            {
                wThread.Abort();
                Thread.Sleep(1000);
            }
            // killer other thread
            stmOPC = 2;             // process killed
        }
        /// <summary>
        /// Returns 0, 1 or 2 as held in stmOPC.
        /// </summary>
        public int stateOPC()
        {
            return stmOPC;
        }
        /// <summary>
        /// Connection state machine for one OPCClient, run on the thread the client starts. statCon
        /// 0 means not connected, 1 connected with groups not yet built, 2 groups built. A pass
        /// connects in state 0 when the server reports disconnected, builds the groups in state 1
        /// when it reports running, and does nothing in state 2.
        /// </summary>
        public class WorkerWatch
        {
            private int statCon; // connection state
            private OPCClient opcClient;
            private OPCAutomation.OPCServer opcTTS;
            private string recordLog = "";          // messagio su log
            public WorkerWatch(OPCClient opcClient, OPCAutomation.OPCServer opcTTS )
            {
                this.opcClient = opcClient;
                this.opcTTS = opcTTS;
                statCon = 0;
            }

            /// <summary>
            /// Runs one pass about every second until endthr is false. Server states other than
            /// running and disconnected are left without action, and with statCon 1 or 2 a
            /// disconnected report is left as it is; only the catch block returns statCon to 0. Any
            /// exception in a pass, including one from startClient, disconnects, closes reading and
            /// logs, so later passes reconnect from the start.
            /// </summary>
            public void ThWatch()
            {
                do
                {
                    try
                    {
                        switch (opcTTS.ServerState)
                       {  
                            // Example: after a connect in one pass moves statCon to 1, the next
                            // pass that sees the server running builds the groups and moves it to
                            // 2.
                            case (int)OPCAutomation.OPCServerState.OPCRunning:
                                switch (statCon)
                                {
                                    case (0) : 
                                        break;
                                    case (1):
                                        recordLog = "OPC " + opcClient.nameClient + " is connected...";
                                        if (opcClient.flLog)
                                        {
                                            opcClient.logSys.writelog(recordLog);
                                        }
                                        else
                                        {
                                            if (opcClient.logSys.fl_consol)
                                            {
                                                Console.Out.WriteLine(opcClient.logSys.letDate() + recordLog);
                                            }
                                        }
                                        // startClient runs before statCon becomes 2, so if it
                                        // throws, the catch resets the state to 0 instead of
                                        // leaving it at 1 or 2.
                                        opcClient.startClient();
                                        statCon = 2;
                                        break;
                                    case (2) :
                                        break;
                                }
                                break;
                            case (int)OPCAutomation.OPCServerState.OPCDisconnected:
                                switch (statCon)
                                {
                                    case (1) :
                                        break;
                                    case (0):

                                        // Connecting is tried only from state 0; a failed attempt
                                        // leaves statCon at 0, so it is tried again on the next
                                        // pass, about a second later.
                                        if (opcClient.conClient())
                                        {
                                            recordLog = "JOPC " + opcClient.nameClient + " " + ManOpc.vocabOP[17];
                                            if (opcClient.flLog)
                                            {
                                                opcClient.logSys.writelog(recordLog);
                                            }
                                            else
                                            {
                                                if (opcClient.logSys.fl_consol)
                                                {
                                                    Console.Out.WriteLine(opcClient.logSys.letDate() + recordLog);
                                                }
                                            }
                                            statCon = 1;// inoltreremo se connessi ok
                                        }
                                        else
                                        {
                                            recordLog = "JOPC " + opcClient.nameClient + " " + ManOpc.vocabOP[18];
                                            if (opcClient.flLog)
                                            {
                                                opcClient.logSys.writelog(recordLog);
                                            }
                                            else
                                            {
                                                if (opcClient.logSys.fl_consol)
                                                {
                                                    Console.Out.WriteLine(opcClient.logSys.letDate() + recordLog);

                                                }
                                            }
                                        }
                                        break;
                                    case (2):
                                        break;
                                }
                                break;
                        }
                        Thread.Sleep(1000);    // 1 seconds for round
                    }
                    catch (Exception exth)
                    {
                        // se hai perso la connessione riparti da zero
                        try
                        {
                            // The server may already be gone, so an error from Disconnect is
                            // ignored and the reset goes on.
                            opcTTS.Disconnect();
                        }
                        catch (Exception)
                        { }
                        statCon = 0;                            // ricerca connessione
                        // A nested class can set the private stmOPC of its outer instance;
                        // together with endRead = false this makes letOpc return null until
                        // startClient runs again.
                        opcClient.stmOPC = 1;                   // stato lettura errata 
                        opcClient.endRead = false;
                        // The log carries the exception's stack trace, not its message.
                        recordLog = ManOpc.vocabOP[19] + " " + opcClient.nameClient + " " + exth.StackTrace;
                        if (opcClient.flLog)
                        {
                            opcClient.logSys.writelog(recordLog);
                        }
                        else
                        {
                            if (opcClient.logSys.fl_consol)
                            {
                                Console.Out.WriteLine(opcClient.logSys.letDate() + recordLog);
                            }
                        }
                    }
                }
                while (opcClient.endthr);
            }
        }
    }
   
    /// <summary>
    /// Forwards to one MethodOPCUA. Each method is marked Synchronized, which locks this manager
    /// instance, so callers on different threads reach the MethodOPCUA through it one at a time.
    /// The overloaded getGroupMethod returns either every method or the one with the given method
    /// id.
    /// </summary>
    public class OPCUAmanager
    {
        // client class to get data struct from OPC UA server
        private MethodOPCUA clientUA=null;
        // contructor
        public OPCUAmanager(MethodOPCUA eclientUA)
        {
            clientUA = eclientUA;
        }
        /// <summary>
        /// Return Settings of the OPC UA
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public List<MethodUA> getGroupMethod() 
        {
            return clientUA.getGroupMethod();
        }
        /// <summary>
        /// Return Settings of the OPC UA
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public MethodUA getGroupMethod(string methodID)
        {            
            return clientUA.getGroupMethod(methodID);
        }
        /// <summary>
        /// Return the output arguments of the methods last called, in one field list
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public List<List<objectTTS.DB.FieldColumn>> getMethodDB() 
        {
            return clientUA.getMethodDB();
        }
        /// <summary>
        /// Return the structure of the data type nameSp
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public ArrayList getTypeStructure(string nameSp) 
        {

            return clientUA.getTypeStructure(nameSp);
        }
    }

    /// <summary>
    /// An enable flag, true by default, and an index, 0 by default; both are set by the caller.
    /// </summary>
    public class SwitchEna
    {
        public bool enaB = true;
        public int indexSw = 0;
    }

    public class SwitchOPC
    {
        public string switchField = "";
        public string switchValue = "";
    }
    /// <summary>
    /// Links one machine to an OPCClient: builds the item configuration, reads items into database
    /// rows and writes values back by item id. The client is created in the constructor; if
    /// building the configuration or the client throws, opcClient stays null and the error is
    /// logged.
    /// </summary>
    public class TtsOPC
    {
        private OPCClient opcClient = null;
        private string name = "";
        private connMachine.ConnMachine<connMachine.OpcParm> mach;
        private  Ttsman man;
        private string opcServer;
        private string varFile;
        private string ipServer;
        /// <summary>
        /// Row counter written as text into each field of a read row; starts at 1 and goes up by
        /// one after each read that returned data.
        /// </summary>
        private int row;
        /// <summary>
        /// The three-list item configuration [read ids, write ids, write type names] given to the
        /// OPCClient; getGroup returns this same list.
        /// </summary>
        private ArrayList groupOPC;
        // builder
        public TtsOPC(string name, connMachine.ConnMachine<connMachine.OpcParm> emach, SystemLog logSys, Ttsman eman)
        {
            // lettura configurazione TTS
            try
            {
                this.name = name;
                mach = emach;
                man = eman;
                row = 1;
                ipServer = mach.conn.ipserver;
                opcServer = mach.conn.opcServer;
                varFile = mach.conn.varFile;
                groupOPC = new ArrayList();
                groupOPC.Clear();
                //
                if (mach.conn.typeStr.Equals("File Esterno"))
                {
                    // The export file is varFile plus ".xml". A server name with no parser matched
                    // leaves groupOPC empty, and the watchdog's startClient then fails at each
                    // connect, so this machine reads nothing.
                    if (opcServer.Equals("Fast.TcpIpS7EmulatedOPCServerDA"))
                    {
                        // FastS7 and KeepSer return [read ids, write ids, write types] built from
                        // the same file, and they return this shape with empty lists even when the
                        // file cannot be read.
                        extraction.FastS7 filefOSS = new extraction.FastS7(varFile + ".xml");
                        groupOPC = filefOSS.extOpcGroup();
                    }
                    else if (opcServer.Equals("KEPware.KEPServerEx.V4") || opcServer.Equals("KEPware.KEPServerEx.V5"))
                    {
                        extraction.KeepSer filefOSS = new extraction.KeepSer(varFile + ".xml");
                        groupOPC = filefOSS.extOpcGroup();
                    }
                    else if (opcServer.Equals("BECKHOFF.TwinCATOpcServerDA"))
                    {
                        extraction.TwinCat filefOSS = new extraction.TwinCat(varFile + ".xml");
                        groupOPC = filefOSS.extOpcGroup();
                    }
                }
                else
                {
                    // Builds the same three lists from the OPC table that Ttsman gives for this
                    // machine type.
                    ArrayList paInput = new ArrayList();
                    paInput.Clear();
                    ArrayList paOutput = new ArrayList();
                    paOutput.Clear();
                    ArrayList paOTyp = new ArrayList();
                    paOTyp.Clear();
                    ArrayList listpT = man.getTabOPC(mach.type);
                    for (int i = 0; i < listpT.Count; i++)
                    {
                        objectTTS.OPC.FieldOPC fpT_ = (objectTTS.OPC.FieldOPC)listpT[i];
                        string fS = fpT_.access;
                        // access is searched case-sensitively for "Read" and "Write", so one entry
                        // can be both: "ReadWrite" puts its item in both lists, while "read" puts
                        // it in neither.
                        if (fS.IndexOf("Read") != -1)
                        {
                            paInput.Add(fpT_.item);
                        }
                        if (fS.IndexOf("Write") != -1)
                        {
                            paOutput.Add(fpT_.item);
                            string fT = fpT_.varType;
                            int sO = 0;
                            // Only the part before " (" is kept as the type name. For example,
                            // "VT_I2 (Short)" gives "VT_I2". A type with no " (" is kept whole, so
                            // each write item has its type.
                            if ((sO = fT.IndexOf(" (")) != -1)
                            {
                                paOTyp.Add(fT.Substring(0, sO));
                            }
                            else
                            {
                                paOTyp.Add(fT);
                            }
                        }
                    }
                    // The order here is the one startClient reads: index 0 read ids, 1 write ids,
                    // 2 write types.
                    groupOPC.Add(paInput);
                    groupOPC.Add(paOutput);
                    groupOPC.Add(paOTyp);
                }
                // Client configuration in the order the OPCClient constructor casts it: address,
                // server name, item configuration.
                ArrayList opc2TTS = new ArrayList();
                opc2TTS.Clear();
                opc2TTS.Add(ipServer);
                opc2TTS.Add(opcServer);
                opc2TTS.Add(groupOPC);
                // The client is always named "Client TTS"; this machine's name is used only in the
                // error log below.
                opcClient = new OPCClient(opc2TTS, "Client TTS", logSys, mach.conn.log);
            }
            catch (Exception eoo)
            {
                // without its client the machine reads nothing and its writes fail: say why
                string recordLog = ManOpc.vocabOP[19] + " " + name + " " + eoo.Message;
                // The same "1" test the client applies to choose between the log file and the
                // console.
                if (mach.conn.log.Equals("1"))
                {
                    logSys.writelog(recordLog);
                }
                else
                {
                    if (logSys.fl_consol)
                    {
                        Console.Out.WriteLine(logSys.letDate() + recordLog);
                    }
                }
            }
        }
        // from machine to Ttsman
        public ArrayList extractOPC()
        {
            // Returns a list with one row when letOpc returned data and an empty list otherwise,
            // never null. A row is a list of FieldColumn, one per read item in inItem order, each
            // with the row number as text, the item id as field name and the item's value as text.
            ArrayList vMap = new ArrayList();
            ArrayList toMap = null;
            ArrayList inOPC = null;

            inOPC = opcClient.letOpc();                             // read from OPC
            if (inOPC != null)
            {
                string cliOPC = (string)inOPC[0];
                ArrayList arSer = (ArrayList)inOPC[1];
                // move data to internal array
                toMap = new ArrayList();
                for (int i = 0; i < arSer.Count; i++)
                {
                    OPCAutomation.OPCItem oOPC = (OPCAutomation.OPCItem)arSer[i];
                    int type = oOPC.CanonicalDataType;
                    objectTTS.DB.FieldColumn fC = new objectTTS.DB.FieldColumn();
                    // Example: the first read gives every field the row "1" and the second "2"; a
                    // read that returns null does not use up a number.
                    fC.row = row + "";
                    fC.nameField = (oOPC.ItemID);
                    // An item with no value yet (bad quality) gives an empty value.
                    fC.objField = Convert.ToString(oOPC.Value);
                    toMap.Add(fC);
                }
                vMap.Add(toMap);

                // increment row index
                row++;
            }
            return vMap;
        }
        // get Group
        public ArrayList getGroup()
        {
            return groupOPC;
        }
        // move data to OPCClient
        public bool putOPC(List<objectTTS.DB.FieldColumn> outMach)
        {
            // For each field, the write items are scanned in order for one whose item id equals
            // nameField; its type name comes from typeItemOut at the same index, or from the
            // field's row when that is not empty. The type name picks a conversion of the text
            // value by matching a VarEnum name, and the converted value is written. Any exception
            // stops the scan and returns false, while writes already done for earlier fields stay
            // written.
            string toOPC = "";
            try
            {
                // scan parameter for write to OPC
                for (int p = 0; p < outMach.Count; p++)
                {
                    ArrayList outItem = null;
                    string objName = "";
                    string objValue = "";
                    string objType = "";
                    objectTTS.DB.FieldColumn fTTSv = outMach[p];
                    objName = fTTSv.nameField;
                    // objField must hold a string; any other type throws here and putOPC returns
                    // false.
                    objValue = (string)fTTSv.objField;
                    // Here row carries a type name, such as "VT_R8", that overrides the configured
                    // one, not a row number.
                    if (fTTSv.row.Length > 0)
                    {
                        objType = fTTSv.row;
                    }  // personal type
                    outItem = opcClient.outItem;
                    // Example with write items A, B, C and nameField B: A logs the no-match
                    // message, B is converted and written, then i is set past the end so C is not
                    // visited. A field that matches no item logs one no-match message per write
                    // item.
                    for (int i = 0; i < outItem.Count; i++)
                    {
                        OPCAutomation.OPCItem itemOPC = (OPCAutomation.OPCItem)outItem[i];
                        if (itemOPC.ItemID.Equals(objName))
                        {
                            string typeItem = (string)opcClient.typeItemOut[i];                                 // type from OPC
                            if (objType.Length > 0)
                            {
                                typeItem = objType;                                                               //  personal type
                            }
                            // typeItem must equal a VarEnum member name exactly, for example
                            // "VT_I2". A name that matches none, or one of the cases below that
                            // sets no value, leaves value null, so nothing is written or logged
                            // for that item.
                            Array varEnums = Enum.GetValues(typeof(System.Runtime.InteropServices.VarEnum));
                            for (int j = 0; j < varEnums.Length; j++)
                            {
                                if (typeItem.Equals(varEnums.GetValue(j).ToString()))
                                {
                                    object value = null;
                                    // The Convert and Parse calls use the current culture and
                                    // throw on text that is not a number of that type or is out of
                                    // range, for example "300" for VT_UI1; putOPC then returns
                                    // false.
                                    switch ((int)varEnums.GetValue(j))
                                    {
                                        case (int)System.Runtime.InteropServices.VarEnum.VT_I1:
                                            value = Convert.ToSByte(objValue);
                                            break;
                                        case (int)System.Runtime.InteropServices.VarEnum.VT_UI1:
                                            value = Convert.ToByte(objValue);
                                            break;
                                        case (int)System.Runtime.InteropServices.VarEnum.VT_I2:
                                            value = Convert.ToInt16(objValue);
                                            break;
                                        case (int)System.Runtime.InteropServices.VarEnum.VT_UI2:
                                            value = Convert.ToUInt16(objValue);
                                            break;
                                        case (int)System.Runtime.InteropServices.VarEnum.VT_I4:
                                            value = Convert.ToInt32(objValue);
                                            break;
                                        case (int)System.Runtime.InteropServices.VarEnum.VT_UI4:
                                            value = Convert.ToUInt32(objValue);
                                            break;
                                        case (int)System.Runtime.InteropServices.VarEnum.VT_R4:
                                            value = float.Parse(objValue);
                                            break;
                                        case (int)System.Runtime.InteropServices.VarEnum.VT_R8:
                                            value = double.Parse(objValue);
                                            break;
                                        case (int)System.Runtime.InteropServices.VarEnum.VT_CY:
                                            break;
                                        case (int)System.Runtime.InteropServices.VarEnum.VT_DATE:
                                            break;
                                        case (int)System.Runtime.InteropServices.VarEnum.VT_BSTR:
                                            value = objValue;
                                            break;
                                        case (int)System.Runtime.InteropServices.VarEnum.VT_BOOL:
                                            bool stb = false;
                                            // Only text starting with "1" gives true: "1" and "10"
                                            // give true, "0" and "true" give false, and an empty
                                            // string makes Substring throw.
                                            if (objValue.Substring(0, 1).Equals("1"))
                                            {
                                                stb = true;
                                            }
                                            value = stb;
                                            break;
                                        case (int)System.Runtime.InteropServices.VarEnum.VT_VARIANT:
                                            break;
                                        case (int)System.Runtime.InteropServices.VarEnum.VT_UNKNOWN:
                                            break;
                                        case (int)System.Runtime.InteropServices.VarEnum.VT_DECIMAL:
                                            break;
                                        case 15:
                                            break;
                                    }
                                    if (value != null)
                                    {
                                        // After the write, i and j are set so that both scans
                                        // stop; one field writes at most one item.
                                        opcClient.writeSynch(i, value);
                                        j = 73;
                                        i = outItem.Count;
                                        // log
                                        toOPC = ManOpc.vocabOP[20] + " " + opcClient.nameClient + "|" + opcClient.vGroupOUT.Name + "|" + objValue;
                                        if (opcClient.flLog)
                                        {
                                            opcClient.logSys.writelog(toOPC);
                                        }
                                        else
                                        {
                                            if (opcClient.logSys.fl_consol)
                                            {
                                                Console.Out.WriteLine(opcClient.logSys.letDate() + toOPC);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            toOPC = ManOpc.vocabOP[21] + " " + opcClient.nameClient + "|" + opcClient.vGroupOUT.Name + "|" + objValue;
                            if (opcClient.flLog)
                            {
                                opcClient.logSys.writelog(toOPC);
                            }
                            else
                            {
                                if (opcClient.logSys.fl_consol)
                                {
                                    Console.Out.WriteLine(opcClient.logSys.letDate() + toOPC);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception eoo)
            {
                return false;
            }
            return true;
        }
        // stato OPC
        public int stateOPC()
        {
            // Passes on the client's state of 0, 1 or 2.
            return opcClient.stateOPC();
        }
        // process killer
        public void killer()
        {
            // Checks for null because a failed constructor leaves opcClient unset; any error while
            // stopping is ignored.
            try
            {
                if (opcClient != null)
                {
                    opcClient.killer();
                }
            }
            catch (Exception eoo)
            { }
        }
    }

    /// <summary>
    /// A name, a type and a list of values, all set by the caller; value starts as null.
    /// </summary>
    public class TypeStruct
    {
        public string name = "";
        public string type = "";
        public ArrayList value = null;

    }
}
