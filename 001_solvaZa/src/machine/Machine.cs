/*
 * Polls one configured machine or data source and copies each value it reads into the shared
 * master buffer as a text frame. The constructor finds the StructMachine whose type matches,
 * builds the protocol manager chosen by its typeCon, turns cadenza into a cycle count and starts a
 * WorkerMach thread. Callers use selectDB to set fields and filters before reads, and putMachine,
 * delMachine and setMachine to send data back through the same manager. OPC UA values pushed
 * through publishUA and PLC writes run off the worker thread and meet it through shared fields and
 * buffers.
 */
using solvaZa.machine.connMachine;
using solvaZa.machine.opcClient;
using solvaZa.objectTTS.DB;
using solvaZa.objectTTS.StructDat;
using solvaZa.objectTTS.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace solvaZa.machine
{
	/// <summary> 
	/// Manager Buffer Input from machine type
	/// </summary> 
	public class Machine<SM, DS>
	{
		/// <summary>
		/// State machine validity 0=VALID 1=INVALID
		/// </summary>
		public int STM;
		public int preSTM;
		/// <summary>
		/// Number of worker wait cycles between reads. A value of 0 keeps the worker idle until
		/// restartMachine sets a positive value.
		/// </summary>
		private int step;
		/// <summary>
		/// Cycles left before the next read. The worker decrements it once per cycle and resets it
		/// to step after each read.
		/// </summary>
		private int countStp;
		private ManSQlite manSQlite;
		private ManMongoDB manMongoDB;
		private Thread tHmach;
		public SystemLog logSys;
		public Ttsman man;
		/// <summary>
		/// read only buffer I/O 
		/// </summary>
		private HandBuf<object> hbufMast;
		/// <summary>
		/// Static, so one collection is shared by every instance of the same closed generic type,
		/// and each construction replaces it with a new one.
		/// </summary>
		public static Collection<object> bufEvent;
		/// <summary>
		/// Wraps the event collection created in this constructor. publishUA writes to it and the
		/// worker drains it while it waits.
		/// </summary>
		private HandBuf<object> hbufEvent;
		/// <summary>
		/// Comma-separated column list passed to the SQL and MongoDB reads. It stays "*" until
		/// selFieldDB receives a non-empty list.
		/// </summary>
		private string field = "*";
		/// <summary>
		/// Filter text from selectDB for the SQL, FTP and File_RW reads. FTP and File_RW reads
		/// replace an empty value with "1" before use.
		/// </summary>
		private string filterSelect = "";
		private DS fieldExcel = default(DS);
		/// <summary>
		/// Filter list used only by the MongoDB read. It is null when selectDB's filter could not
		/// be cast to List&lt;FieldColumn&gt;.
		/// </summary>
		private List<FieldColumn> filterNoSql = null;
		/// <summary>
		/// Field names handed to the extract call of the protocol managers that read by name (HTTP,
		/// RPC, MTConnect, PLC and others).
		/// </summary>
		private List<string> fieldList = null;
		/// <summary>
		/// Records from database
		/// </summary>
		public ArrayList recordDB = null;
		/// <summary>
		/// Shallow copy of the first non-empty read whose first row has fields. It is taken once
		/// and returned by structDB.
		/// </summary>
		private ArrayList recordDBst = null;
		private SM manExtMach = default(SM);
		private MethodInfo[] manExtMethod = null;
		private FieldInfo[] manExtField = null;
		public System.String type = "";
		public StructMachine conn = null;
		/// <summary>
		/// The worker loops only while this is true, and clearing it also cuts the current wait
		/// short, after which the worker shuts the managers down.
		/// </summary>
		public bool end_thr = true;
		/// <summary>
		/// Static start gate for the workers. selectDB sets it, and a worker begins polling only
		/// after a 3 s sleep passes with no selectDB call on any instance of this closed type.
		/// </summary>
		public static bool delayMach;
		/// <summary>
		/// Forces the first read regardless of the countdown. Each branch clears it once it has
		/// read.
		/// </summary>
		private bool start = true;
		/// <summary>
		/// True for Access sources until the share registration batch succeeds. While it stays
		/// true, every Access selectDB starts another registration.
		/// </summary>
		private bool flUrlReg = false;
		/// <summary>
		/// Set when cadenza ends in "|SEC". It makes the default wait cycle one second instead of
		/// one minute.
		/// </summary>
		private bool isSec = false;
		private ManAccess manAccess = null;
		private ManSqlServer manSqlServer = null;
		private ManPostgreSQL manPostgreSQL = null;
		private ManFtp manFtp = null;
		private ManOpc manOpc = null;
		private ManOpcUA<SM, DS> manOpcUA = null;
		public OPCUAmanager managerUA = null;
		public ManagerPLC managerPLC = null;
		public ManPLC<ManagerPLC> manPLC = null;
		private WorkerPut thPutPLC = null;
		private Thread thrPutPLC = null;
		/// <summary>
		/// Result of the last PLC put. It is written by the put thread and cleared when putMachine
		/// reports it.
		/// </summary>
		private bool esitoPLC = false;
		private WorkerStatus thStatusPLC = null;
		private Thread thrStatusPLC = null;
		/// <summary>
		/// Cleared before a PLC read and set after it returns. The status thread checks it to
		/// detect a read that has not finished.
		/// </summary>
		private bool isStatusPLC = false;
		private ManSocketTCP manSocketTCP = null;
		private ManHTTP manHTTP = null;
		private ManRPC manRPC = null;
		private ManFile<object> manFile = null;
		private ManMTConnect manMTCon = null;
		private ManFOCAS manFOCAS = null;
		private ManHeidenhain manHeidenhain = null;
		private ManEuromap63 manEuromap63 = null;
		private ManFPConnect manFPConnect = null;
		private ManOpenConnect manOpenConnect = null;
		private ManPartProgram manPartProgram = null;
		private ManMQTT manMQTT = null;
		private ManMitsubishi manMitsubishi = null;
		private ManFagor manFagor = null;
		private ManBioReader manBio = null;
		private WorkerMach wRmach = null;
		private Utility util = null;
		/// <summary>
		/// Constructor
		/// </summary>
		public Machine() { }
		/// <summary>
		/// Constructor with parameters
		/// </summary>
		/// <param name="etype">type machine</param>
		/// <param name="LOgSys">system log manager</param>
		/// <param name="eman">main context </param>
		public Machine(System.String etype, SystemLog LOgSys, Ttsman eman)
		{
			// Everything the worker reads through conn depends on this type matching an entry in
			// the main context's machine list.
			this.type = etype;
			//
			man = eman;
			//
			logSys = LOgSys;
			util = new Utility();
			//
			hbufMast = new HandBuf<object>(Ttsman.BUFmast);
			// Replacing the static collection here means publishUA on an older instance of the
			// same closed type still writes to the collection wrapped when that instance was
			// built.
			bufEvent = new Collection<object>();
			hbufEvent = new HandBuf<object>(bufEvent);
			//
			thPutPLC = new WorkerPut(this, null);
			thrPutPLC = new Thread(new ThreadStart(thPutPLC.runPut));
			//
			STM = 1;
			preSTM = 1;
			//
			end_thr = false;
			//
			recordDBst = new ArrayList();
			//
			bool find = false;
			// Takes the first entry whose type equals etype. With no match, conn stays null and no
			// manager or worker thread is created.
			List<StructMachine> lm = man.maCHine;
			for (int im = 0; im < lm.Count; im++)
			{
				StructMachine sm = lm[im];
				if (sm.type.Equals(type))
				{
					conn = sm;
					find = true;
					break;
				}
			}
			//
			if (find)
			{
				// open machine
				if (conn.typeCon.Equals("FTP_client"))
				{
					// Each branch copies the generic StructMachine fields into its protocol's
					// parameter object. The same source field means different things per protocol;
					// here eUrl is the server and tabFile the input file.
					ConnMachine<FTPparm> ftpM = new ConnMachine<FTPparm>();
					ftpM.type = conn.type;
					ftpM.desc = conn.desc;
					ftpM.typeCon = conn.typeCon;
					ftpM.conn = new FTPparm();
					ftpM.conn.ipserver = conn.eUrl;
					ftpM.conn.filein = conn.tabFile;
					ftpM.conn.user = conn.user;
					ftpM.conn.passw = conn.password;
					manFtp = new ManFtp(ftpM);
				}
				else if (conn.typeCon.Equals("MS Access .mdb") || conn.typeCon.Equals("MS Access .accdb"))
				{
					// Marks the Access source for network share registration, which the next
					// selectDB call performs through regUrlAccess.
					flUrlReg = true;
					ConnMachine<DataBaseParm> dbM = new ConnMachine<DataBaseParm>();
					dbM.type = conn.type;
					dbM.desc = conn.desc;
					dbM.typeCon = conn.typeCon;
					dbM.conn = new DataBaseParm();
					dbM.conn.eURL = conn.eUrl;
					dbM.conn.tabDB = conn.tabFile;
					dbM.conn.user = conn.user;
					dbM.conn.passw = conn.password;
					manAccess = new ManAccess(dbM);
				}
				else if (conn.typeCon.Equals("SqlServer"))
				{
					ConnMachine<DataBaseParm> dbM = new ConnMachine<DataBaseParm>();
					dbM.type = conn.type;
					dbM.desc = conn.desc;
					dbM.typeCon = conn.typeCon;
					dbM.conn = new DataBaseParm();
					dbM.conn.eURL = conn.eUrl;
					dbM.conn.tabDB = conn.tabFile;
					dbM.conn.user = conn.user;
					dbM.conn.passw = conn.password;
					manSqlServer = new ManSqlServer(dbM);
				}
				else if (conn.typeCon.Equals("PostgreSQL"))
				{
					ConnMachine<DataBaseParm> dbM = new ConnMachine<DataBaseParm>();
					dbM.type = conn.type;
					dbM.desc = conn.desc;
					dbM.typeCon = conn.typeCon;
					dbM.conn = new DataBaseParm();
					dbM.conn.eURL = conn.eUrl;
					dbM.conn.tabDB = conn.tabFile;
					dbM.conn.user = conn.user;
					dbM.conn.passw = conn.password;
					manPostgreSQL = new ManPostgreSQL(dbM);
				}
				else if (conn.typeCon.Equals("SQlite"))
				{
					ConnMachine<DataBaseParm> dbM = new ConnMachine<DataBaseParm>();
					dbM.type = conn.type;
					dbM.desc = conn.desc;
					dbM.typeCon = conn.typeCon;
					dbM.conn = new DataBaseParm();
					dbM.conn.eURL = conn.eUrl;
					dbM.conn.tabDB = conn.tabFile;
					dbM.conn.user = conn.user;
					dbM.conn.passw = conn.password;
					manSQlite = new ManSQlite(dbM);
				}
				else if (conn.typeCon.Equals("MongoDB"))
				{
					ConnMachine<DataBaseParm> dbM = new ConnMachine<DataBaseParm>();
					dbM.type = conn.type;
					dbM.desc = conn.desc;
					dbM.typeCon = conn.typeCon;
					dbM.conn = new DataBaseParm();
					dbM.conn.eURL = conn.eUrl;
					dbM.conn.tabDB = conn.tabFile;
					dbM.conn.user = conn.user;
					dbM.conn.passw = conn.password;
					manMongoDB = new ManMongoDB(dbM);
				}
				else if (conn.typeCon.Equals("OPC_client"))
				{
					// For OPC, the user and password fields of the StructMachine are reused to
					// carry typeStr and varFile, and tabFile names the OPC server.
					ConnMachine<OpcParm> opcM = new ConnMachine<OpcParm>();
					opcM.type = conn.type;
					opcM.desc = conn.desc;
					opcM.typeCon = conn.typeCon;
					opcM.conn = new OpcParm();
					opcM.conn.ipserver = conn.eUrl;
					opcM.conn.opcServer = conn.tabFile;
					opcM.conn.typeStr = conn.user;
					opcM.conn.varFile = conn.password;
					opcM.conn.cadenza = conn.cadenza;
					opcM.conn.log = conn.log;
					manOpc = new ManOpc(opcM, logSys, man);
				}
				else if (conn.typeCon.Equals("OPC_client UA"))
				{
					ConnMachine<OpcUAParm> opcM = new ConnMachine<OpcUAParm>();
					opcM.type = conn.type;
					opcM.desc = conn.desc;
					opcM.typeCon = conn.typeCon;
					opcM.conn = new OpcUAParm();
					opcM.conn.url = conn.eUrl;
					opcM.conn.security = conn.tabFile;
					opcM.conn.typeStr = conn.user;
					opcM.conn.varFile = conn.password;
					opcM.conn.cadenza = conn.cadenza;
					opcM.conn.log = conn.log;
					// If the UA manager cannot be built, the error is only printed and manOpcUA
					// and managerUA stay null.
					try
					{
						manOpcUA = new ManOpcUA<SM, DS>(opcM, logSys, man, this);
						managerUA = new OPCUAmanager(manOpcUA.getClientOPCUA());
					}
					catch (Exception ex)
					{
						Console.WriteLine(ex.Message);
					}
				}
				else if (conn.typeCon.Equals("HTTP_client"))
				{
					ConnMachine<HTTPparm> cmh = new ConnMachine<HTTPparm>();
					cmh.type = conn.type;
					cmh.desc = conn.desc;
					cmh.typeCon = conn.typeCon;
					cmh.conn = new HTTPparm();
					cmh.conn.ipserver = conn.eUrl;
					cmh.conn.uri = conn.tabFile;
					cmh.conn.user = conn.user;
					cmh.conn.passw = conn.password;
					cmh.conn.cadenza = conn.cadenza;
					manHTTP = new ManHTTP(cmh, man, this);
				}
				else if (conn.typeCon.Equals("RPC_SINUMERIK"))
				{
					ConnMachine<RPCparm> rpcH = new ConnMachine<RPCparm>();
					rpcH.type = conn.type;
					rpcH.desc = conn.desc;
					rpcH.typeCon = conn.typeCon;
					rpcH.conn = new RPCparm();
					rpcH.conn.hostID = conn.tabFile;
					rpcH.conn.machineID = conn.user;
					rpcH.conn.machineIP = conn.eUrl;
					manRPC = new ManRPC(rpcH, logSys);
				}
				else if (conn.typeCon.Equals("MTConnect_client"))
				{
					ConnMachine<MTConparm> cmt = new ConnMachine<MTConparm>();
					cmt.type = conn.type;
					cmt.desc = conn.desc;
					cmt.typeCon = conn.typeCon;
					cmt.conn = new MTConparm();
					// The adapter mode is chosen when add is the string "0". Any other value,
					// including an empty one, selects the other mode.
					cmt.conn.isAdapter = conn.add.Equals("0");
					cmt.conn.agentIP = conn.eUrl;
					cmt.conn.localIP = conn.user;
					manMTCon = new ManMTConnect(cmt, logSys, man);
				}
				else if (conn.typeCon.Equals("Focas_client"))
				{
					ConnMachine<FOCASparm> cmt = new ConnMachine<FOCASparm>();
					cmt.type = conn.type;
					cmt.desc = conn.desc;
					cmt.typeCon = conn.typeCon;
					cmt.conn = new FOCASparm();
					cmt.conn.focasIP = conn.eUrl;
					cmt.conn.focasMacro = conn.add;
					cmt.conn.focasDta = conn.vc;
					cmt.conn.focasCnt = conn.tabFile;
					manFOCAS = new ManFOCAS(cmt, logSys);
				}
				else if (conn.typeCon.Equals("Heidenhain_client"))
				{
					ConnMachine<Heidenhainparm> cmt = new ConnMachine<Heidenhainparm>();
					cmt.type = conn.type;
					cmt.desc = conn.desc;
					cmt.typeCon = conn.typeCon;
					cmt.conn = new Heidenhainparm();
					cmt.conn.connRequest = conn.user;
					cmt.conn.bstrDataSelection = conn.add;
					cmt.conn.cadenza = conn.cadenza;
					manHeidenhain = new ManHeidenhain(cmt, logSys);
				}
				else if (conn.typeCon.Equals("EUROMAP63"))
				{
					ConnMachine<Europarm> cmt = new ConnMachine<Europarm>();
					cmt.type = conn.type;
					cmt.desc = conn.desc;
					cmt.typeCon = conn.typeCon;
					cmt.conn = new Europarm();
					// As with MTConnect, add equal to "0" turns on the FTP mode for the EUROMAP 63
					// session.
					cmt.conn.isFTP = conn.add.Equals("0");
					cmt.conn.sessionPath = conn.tabFile;
					cmt.conn.password = conn.password;
					manEuromap63 = new ManEuromap63(cmt, logSys, man);
				}
				else if (conn.typeCon.Equals("SNMP_manager"))
				{
					ConnMachine<SNMPparm> cmt = new ConnMachine<SNMPparm>();
					cmt.type = conn.type;
					cmt.desc = conn.desc;
					cmt.typeCon = conn.typeCon;
					cmt.conn = new SNMPparm();
					cmt.conn.security = conn.eUrl;
					cmt.conn.fileMIB = conn.tabFile;
					cmt.conn.ipDevice = conn.add;
					cmt.conn.log = conn.log;
				}
				else if (conn.typeCon.Equals("File_RW"))
				{
					ConnMachine<Fileparm> cmt = new ConnMachine<Fileparm>();
					cmt.type = conn.type;
					cmt.desc = conn.desc;
					cmt.typeCon = conn.typeCon;
					cmt.conn = new Fileparm();
					cmt.conn.pathFile = conn.tabFile;
					cmt.conn.charSet = conn.user;
					manFile = new ManFile<object>(cmt, logSys);
				}
				else if (conn.typeCon.Equals("FPConnect"))
				{
					ConnMachine<FPConnectparm> cmt = new ConnMachine<FPConnectparm>();
					cmt.type = conn.type;
					cmt.desc = conn.desc;
					cmt.typeCon = conn.typeCon;
					cmt.conn = new FPConnectparm();
					cmt.conn.plcIP = conn.eUrl;
					cmt.conn.localIP = conn.user;
					cmt.conn.dataDB = conn.add;
					manFPConnect = new ManFPConnect(cmt, logSys, man);
				}
				else if (conn.typeCon.Equals("OpenConnect"))
				{
					ConnMachine<OpenCparm> cmt = new ConnMachine<OpenCparm>();
					cmt.type = conn.type;
					cmt.desc = conn.desc;
					cmt.conn = new OpenCparm();
					cmt.typeCon = conn.typeCon;
					cmt.conn.netName = conn.eUrl;
					manOpenConnect = new ManOpenConnect(cmt, logSys, man);
				}
				else if (conn.typeCon.Equals("PartProgram"))
				{
					ConnMachine<PartProgparm> cmt = new ConnMachine<PartProgparm>();
					cmt.type = conn.type;
					cmt.desc = conn.desc;
					cmt.conn = new PartProgparm();
					cmt.typeCon = conn.typeCon;
					cmt.conn.devIP = conn.eUrl;
					cmt.conn.devType = conn.add;
					cmt.conn.localIP = conn.user;
					cmt.conn.newLine = conn.vc;
					cmt.conn.startUpL = conn.tabFile;
					manPartProgram = new ManPartProgram(cmt, logSys, man);
				}
				else if (conn.typeCon.Equals("MQTT_client"))
				{
					ConnMachine<MqttParm> cmt = new ConnMachine<MqttParm>();
					cmt.type = conn.type;
					cmt.desc = conn.desc;
					cmt.conn = new MqttParm();
					cmt.typeCon = conn.typeCon;
					cmt.conn.ipBroker = conn.eUrl;
					cmt.conn.user = conn.user;
					cmt.conn.password = conn.password;
					cmt.conn.log = conn.log;
					manMQTT = new ManMQTT(cmt, logSys, man);
				}
				else if (conn.typeCon.Equals("Mitsubishi_client"))
				{
					ConnMachine<Mitsubishiparm> cmt = new ConnMachine<Mitsubishiparm>();
					cmt.type = conn.type;
					cmt.desc = conn.desc;
					cmt.conn = new Mitsubishiparm();
					cmt.typeCon = conn.typeCon;
					cmt.conn.ipCn = conn.eUrl;
					cmt.conn.typeMac = conn.add;
					cmt.conn.ipLocal = conn.user;
					manMitsubishi = new ManMitsubishi(cmt, logSys);
				}
				else if (conn.typeCon.Equals("FAGOR_client"))
				{
					ConnMachine<Fagorparm> cmt = new ConnMachine<Fagorparm>();
					cmt.type = conn.type;
					cmt.desc = conn.desc;
					cmt.conn = new Fagorparm();
					cmt.typeCon = conn.typeCon;
					cmt.conn.ipCn = conn.eUrl;
					manFagor = new ManFagor(cmt, logSys, man);
				}
				else if (conn.typeCon.Equals("Biometric_reader"))
				{
					ConnMachine<BioReaderParm> cmt = new ConnMachine<BioReaderParm>();
					cmt.type = conn.type;
					cmt.desc = conn.desc;
					cmt.conn = new BioReaderParm();
					cmt.typeCon = conn.typeCon;
					cmt.conn.ipBio = conn.eUrl;
					cmt.conn.typeReader = conn.add;
					manBio = new ManBioReader(cmt, logSys);
				}
				else if (conn.typeCon.Equals("PLC"))
				{
					ConnMachine<PLCparm> cmt = new ConnMachine<PLCparm>();
					cmt.type = conn.type;
					cmt.desc = conn.desc;
					cmt.conn = new PLCparm();
					cmt.typeCon = conn.typeCon;
					cmt.conn.ipPLC = conn.eUrl;
					cmt.conn.typePLC = conn.add;
					cmt.conn.localIP = conn.user;
					// The status worker is given the machine that the main context returns for
					// this type, and it is the isStatusPLC and STM of that object that it checks
					// and sets.
					manPLC = new ManPLC<ManagerPLC>(cmt, logSys, man);
					thStatusPLC = new WorkerStatus(man.getMachine(type));
					thrStatusPLC = new Thread(new ThreadStart(thStatusPLC.runStatus));
					managerPLC = new ManagerPLC(manPLC);
				}
				else if (conn.typeCon.Equals("SocketTCP"))
				{
					ConnMachine<SocketTCPparm> cmt = new ConnMachine<SocketTCPparm>();
					cmt.type = conn.type;
					cmt.desc = conn.desc;
					cmt.conn = new SocketTCPparm();
					cmt.typeCon = conn.typeCon;
					cmt.conn.ipSocket = conn.eUrl;
					cmt.conn.localIP = conn.user;
					cmt.conn.log = conn.log;
					manSocketTCP = new ManSocketTCP(cmt, logSys, man);
				}
				//
				try
				{
					// cadenza has the form count or count|SEC. For example, "5|SEC" sets isSec and
					// gives step 5, while "10" gives step 10 on the default one-minute cycle.
					string st = conn.cadenza;
					int ip = st.IndexOf("|");
					if (ip != -1)
					{
						isSec = st.Substring(ip + 1).ToUpper().Equals("SEC");
						st = st.Substring(0, ip);
					}
					step = Convert.ToInt32(st);
					// Negative counts become 0. Non-numeric text throws in Convert.ToInt32 and
					// also gives 0, leaving the worker idle until restartMachine.
					if (step <= 0) step = 0;
				}
				catch (Exception)
				{
					step = 0;
				}
				// The countdown starts full, but start still forces an immediate first read.
				countStp = step;
				//
				end_thr = true;
				//
				wRmach = new WorkerMach(this);
				// The worker thread is named after the machine type so it can be told apart from
				// other machines' workers.
				tHmach = new Thread(new ThreadStart(wRmach.runConn));
				tHmach.Name = type;
				tHmach.Start();
			}
		}
		/// <summary>
		/// Queues a batch of OPC UA values for the worker, which writes them to the master buffer
		/// in its next wait slice, and marks the state valid at once. A failing write is ignored
		/// and leaves STM unchanged.
		/// </summary>
		public void publishUA(ArrayList recordPB)
		{
			try
			{
				hbufEvent.WriteBuf(recordPB);
				STM = 0;
			}
			catch (Exception) { }
		}
		/// <summary>
		/// The Synchronized attribute locks on this instance and the inner lock on the master
		/// buffer, so writes from several machines or from the event drain do not interleave.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		private void writeBuf()
		{
			lock (Ttsman.BUFmast)
			{
				for (int i = 0; i < recordDB.Count; i++)
				{
					// recordDB is a list of rows, and each row is a list of FieldColumn values.
					ArrayList pc = (ArrayList)recordDB[i];
					for (int j = 0; j < pc.Count; j++)
					{
						FieldColumn fiCol = (FieldColumn)pc[j];
						Strframe fr = new Strframe();
						// For example, row 2 with name temp and value 40 becomes "row = 2 name =
						// temp value = 40". A null value leaves the text after "value = " empty.
						fr.Frame = "row = " + fiCol.row + " name = " + fiCol.nameField + " value = " + fiCol.objField?.ToString();
						fr.NAMEm = "MACHINE_" + conn.type;
						hbufMast.WriteBuf(fr);
						String mess = "from " + fr.NAMEm + " frame = " + fr.Frame;
						// A log flag of "1" sends the line to the system log. Otherwise the line
						// goes to the console only when console output is on.
						if (conn.log.Equals("1"))
						{
							logSys.writelog(mess);
						}
						else if (logSys.fl_consol)
						{
							Console.Out.WriteLine(logSys.letDate() + mess);
						}
					}
				}
			}
		}
		/// <summary> 
		/// Read from database
		/// </summary> 
		/// <param name="fieldObj">List of fields of generic object</param>
		/// <param name="filter">filter write field Column={condition}...{condition}</param> 
		public bool selectDB<FIL>(DS fieldObj, FIL filter)
		{
			// Configures what the worker reads next for this machine type. It returns true if the
			// type is handled, false for the OPC, OPC UA, FPConnect, OpenConnect, PartProgram and
			// SocketTCP types, which take no selection here.
			List<FieldColumn> filterL = null;
			try
			{
				// The filter becomes a field list only when FIL is List<FieldColumn>. Any other
				// type makes the cast throw, and filterL stays null.
				filterL = (List<FieldColumn>)Convert.ChangeType(filter, typeof(FIL));
			}
			catch (Exception) { }
			List<string> fieldL = new List<string>();
			try
			{
				// A fieldObj that is not a List<string> leaves the empty list, so selFieldDB keeps
				// the current column list.
				fieldL = (List<string>)(object)fieldObj;
			}
			catch (Exception) { }
			// Set for every call, even when false is returned, so every worker of this closed type
			// waits at least another 3 s before its first read.
			delayMach = true;
			if (conn.typeCon.Equals("MS Access .mdb") || conn.typeCon.Equals("MS Access .accdb"))
			{
				filterSelect = filter.ToString();
				selFieldDB(fieldL);
				// Registration runs on its own thread. The first Access reads may therefore start
				// before the share is connected, and each failure clears the state until a later
				// cycle succeeds.
				if (flUrlReg) regUrlAccess();
				return true;
			}
			else if (conn.typeCon.Equals("SqlServer"))
			{
				filterSelect = filter.ToString();
				selFieldDB(fieldL);
				return true;
			}
			else if (conn.typeCon.Equals("PostgreSQL"))
			{
				filterSelect = filter.ToString();
				selFieldDB(fieldL);
				return true;
			}
			else if (conn.typeCon.Equals("SQlite"))
			{
				filterSelect = filter.ToString();
				selFieldDB(fieldL);
				return true;
			}
			else if (conn.typeCon.Equals("MongoDB"))
			{
				// MongoDB takes the filter as a field list rather than text. A filter of another
				// type leaves filterNoSql null.
				filterNoSql = filterL;
				selFieldDB(fieldL);
				return true;
			}
			else if (conn.typeCon.Equals("FTP_client"))
			{
				filterSelect = filter.ToString();
				return true;
			}
			else if (conn.typeCon.Equals("File_RW"))
			{
				filterSelect = filter.ToString();
				// File_RW keeps the whole field object as given, not the string list derived from
				// it.
				fieldExcel = fieldObj;
				return true;
			}
			else if (conn.typeCon.Equals("HTTP_client"))
			{
				fieldList = fieldL;
				return true;
			}
			else if (conn.typeCon.Equals("RPC_SINUMERIK"))
			{
				fieldList = fieldL;
				return true;
			}
			else if (conn.typeCon.Equals("MTConnect_client"))
			{
				fieldList = fieldL;
				return true;
			}
			else if (conn.typeCon.Equals("Focas_client"))
			{
				fieldList = fieldL;
				return true;
			}
			else if (conn.typeCon.Equals("Heidenhain_client"))
			{
				fieldList = fieldL;
				return true;
			}
			else if (conn.typeCon.Equals("SNMP_manager"))
			{
				fieldList = fieldL;
				return true;
			}
			else if (conn.typeCon.Equals("EUROMAP63"))
			{
				fieldList = fieldL;
				return true;
			}
			else if (conn.typeCon.Equals("MQTT_client"))
			{
				fieldList = fieldL;
				return true;
			}
			else if (conn.typeCon.Equals("Mitsubishi_client"))
			{
				fieldList = fieldL;
				return true;
			}
			else if (conn.typeCon.Equals("FAGOR_client"))
			{
				fieldList = fieldL;
				return true;
			}
			else if (conn.typeCon.Equals("Biometric_reader"))
			{
				fieldList = fieldL;
				return true;
			}
			else if (conn.typeCon.Equals("PLC"))
			{
				fieldList = fieldL;
				return true;
			}
			// Reached only by types with no branch above. The selection is left unchanged.
			return false;
		}
		/// <summary> 
		/// Make list into comma separated
		/// </summary>
		/// <param name="efield">list of fields from generic object</param> 
		public void selFieldDB(List<string> efield)
		{
			// Joins the names with commas; ["a","b"] gives "a,b". An empty list leaves the
			// previous value, and a null list throws inside the try so the value also stays.
			try
			{
				string lf = "";
				for (int i = 0; i < efield.Count; i++)
				{
					lf = lf + efield[i] + ",";
				}
				// Drops the trailing comma that the loop adds after the last name.
				if (lf.Length > 0) this.field = lf.Substring(0, lf.Length - 1);
			}
			catch (Exception) { }
		}
		/// <summary>
		/// get structure from database
		/// </summary>
		/// <returns>ArrayList(ArrayList(FiledColumn))</returns>
		public ArrayList structDB()
		{
			// Returns the first row of the stored snapshot, which describes the fields read.
			// Before any qualifying read the snapshot is empty and indexing it throws. OPC sources
			// ask the OPC manager for its group instead.
			if (!conn.typeCon.Equals("OPC_client"))
			{
				return (ArrayList)recordDBst[0];
			}
			else
			{
				return manOpc.getGroup();
			}
		}
		/// <summary>
		/// put into database
		/// </summary>
		/// <param name="url">url or destination of value</param> 
		/// <param name="outMachIn">value</param>
		/// <returns>res</returns>
		public bool putMachine<STR, ODB>(STR url, ODB outMachIn)
		{
			// Sends data back through this machine's manager. It returns the manager's result, or
			// false for unknown types, failed casts, or any exception.
			try
			{
				List<FieldColumn> outMach = null;
				try
				{
					// outMachIn becomes a field list only when ODB is List<FieldColumn>. Otherwise
					// outMach stays null and the branches below try other shapes.
					outMach = (List<FieldColumn>)Convert.ChangeType(outMachIn, typeof(ODB));
				}
				catch (Exception) { }
				FieldColumn frUrl = null;
				FieldColumn frOMach = null;
				try
				{
					// Both casts succeed only when url and outMachIn are single FieldColumn
					// values. If either fails, both locals are null.
					frUrl = (FieldColumn)Convert.ChangeType(url, typeof(STR));
					frOMach = (FieldColumn)Convert.ChangeType(outMachIn, typeof(ODB));
				}
				catch (Exception) { }
				// The runtime type name of url selects update or insert in the database branches.
				// A null url keeps "String" and so means insert.
				String urlType = "String";
				try
				{
					urlType = url.GetType().ToString();
				}
				catch (Exception) { }
				if (conn.typeCon.Equals("FTP_client"))
				{
					try
					{
						List<String> valu = (List<String>)Convert.ChangeType(outMachIn, typeof(ODB));
						return manFtp.putFtp(url.ToString(), valu);
					}
					catch (Exception) { }
					return false;
				}
				else if (conn.typeCon.Equals("File_RW"))
				{
					try
					{
						List<string> valu = (List<string>)Convert.ChangeType(outMachIn, typeof(ODB));
						return manFile.putFile(url.ToString(), valu);
					}
					catch (Exception) { }
					return false;
				}
				else if (conn.typeCon.Equals("MS Access .mdb") || conn.typeCon.Equals("MS Access .accdb"))
				{
					bool resul = false;
					// A plain url inserts the rows in outMach. A FieldColumn url updates: frUrl
					// identifies the target and frOMach carries the new value.
					if (urlType.IndexOf("FieldColumn") == -1)
					{
						resul = manAccess.putAccess(outMach);
					}
					else
					{
						resul = manAccess.upAccess(frUrl, frOMach);
					}
					return resul;
				}
				else if (conn.typeCon.Equals("SqlServer"))
				{
					bool resul = false;
					if (urlType.IndexOf("FieldColumn") == -1)
					{
						resul = manSqlServer.putSqlServer(outMach);
					}
					else
					{
						resul = manSqlServer.upSqlServer(frUrl, frOMach);
					}
					return resul;
				}
				else if (conn.typeCon.Equals("PostgreSQL"))
				{
					bool resul = false;
					if (urlType.IndexOf("FieldColumn") == -1)
					{
						resul = manPostgreSQL.putPostgreSQL(outMach);
					}
					else
					{
						resul = manPostgreSQL.upPostgreSQL(frUrl, frOMach);
					}
					return resul;
				}
				else if (conn.typeCon.Equals("SQlite"))
				{
					bool resul = false;
					if (urlType.IndexOf("FieldColumn") == -1)
					{
						resul = manSQlite.putSQlite(outMach);
					}
					else
					{
						resul = manSQlite.upSQlite(frUrl, frOMach);
					}
					return resul;
				}
				else if (conn.typeCon.Equals("MongoDB"))
				{
					bool resul = false;
					if (urlType.IndexOf("FieldColumn") == -1)
					{
						resul = manMongoDB.putMongoDB(outMach);
					}
					else
					{
						resul = manMongoDB.upMongoDB(frUrl, frOMach);
					}
					return resul;
				}
				else if (conn.typeCon.Equals("OPC_client"))
				{
					return manOpc.putOPC(outMach);
				}
				else if (conn.typeCon.Equals("OPC_client UA"))
				{
					bool resul = false;
					// UA accepts three payload shapes, tried in order: a field list, then a method
					// list, then a list of value lists for interpolated nodes.
					if (outMach != null)
					{
						resul = manOpcUA.putOPC(url.ToString(), outMach);
					}
					else
					{
						try
						{
							// Any other payload type makes this cast throw, and the fallback cast
							// is tried next.
							List<MethodUA> lMethod = (List<MethodUA>)Convert.ChangeType(outMachIn, typeof(ODB));
							resul = manOpcUA.putOPC(url.ToString(), lMethod);
						}
						catch (Exception)
						{
							// If this cast also fails, the exception reaches the outer handler and
							// the method returns false.
							List<List<object>> lNodeInterpolated = (List<List<object>>)Convert.ChangeType(outMachIn, typeof(ODB));
							resul = manOpcUA.putOPC(url.ToString(), lNodeInterpolated);
						}
					}
					return resul;
				}
				else if (conn.typeCon.Equals("Focas_client"))
				{
					return manFOCAS.putFOCAS(url.ToString(), outMach);
				}
				else if (conn.typeCon.Equals("Heidenhain_client"))
				{
					return manHeidenhain.putHeidenhain(url.ToString(), outMach);
				}
				else if (conn.typeCon.Equals("EUROMAP63"))
				{
					List<String> fileJob = null;
					try
					{
						fileJob = (List<String>)Convert.ChangeType(outMachIn, typeof(ODB));
					}
					catch (Exception) { }
					return manEuromap63.putEuromap63(url.ToString(), fileJob);
				}
				else if (conn.typeCon.Equals("FPConnect"))
				{
					return manFPConnect.putFPConnect(outMach);
				}
				else if (conn.typeCon.Equals("OpenConnect"))
				{
					return manOpenConnect.putOPConnect(url.ToString(), outMach);
				}
				else if (conn.typeCon.Equals("PartProgram"))
				{
					// PartProgram expects the payload to be a single string giving the transfer
					// direction.
					string direction = (string)Convert.ChangeType(outMachIn, typeof(ODB));
					return manPartProgram.putPARP(url.ToString(), direction);
				}
				else if (conn.typeCon.Equals("MQTT_client"))
				{
					// A payload that is not a field list leaves outMach null, so building the
					// ArrayList throws and the method returns false.
					return manMQTT.putMQTT(new ArrayList(outMach));
				}
				else if (conn.typeCon.Equals("Mitsubishi_client"))
				{
					return manMitsubishi.putMit(url.ToString(), outMach);
				}
				else if (conn.typeCon.Equals("FAGOR_client"))
				{
					return manFagor.putFagor(url.ToString(), outMach);
				}
				else if (conn.typeCon.Equals("Biometric_reader"))
				{
					return manBio.putBio(url.ToString(), outMach);
				}
				else if (conn.typeCon.Equals("PLC"))
				{
					// A new put starts only when no put is running and the previous result has
					// already been read. While a put is running, the call only reports the last
					// result.
					if (!thrPutPLC.IsAlive && !esitoPLC)
					{
						try
						{
							thPutPLC = new WorkerPut(this, new ArrayList(outMach));
							thrPutPLC = new Thread(new ThreadStart(thPutPLC.runPut));
							thrPutPLC.Name = "Trasmissione a PLC " + conn.type;
							thrPutPLC.Start();
						}
						catch (Exception) { }
					}
					// A put's outcome is therefore returned by a later call: true once, after
					// which the flag goes back to false. A failed put returns false and lets the
					// next call start a new one.
					bool resul = this.esitoPLC;
					if (resul) this.esitoPLC = false;
					return resul;
				}
				else if (conn.typeCon.Equals("SocketTCP"))
				{
					// a field list sends its values one after the other
					return manSocketTCP.putSocket(outMach == null ? outMachIn.ToString() : String.Concat(outMach.ConvertAll(f => f.objField)));
				}
				else if (conn.typeCon.Equals("HTTP_client"))
				{
					// HTTP receives the payload unchanged, whatever its type.
					return manHTTP.putHTTP(url.ToString(), outMachIn);
				}
				else if (conn.typeCon.Equals("SNMP_manager"))
				{
					// SNMP has no write path and always returns false.
					return false;
				}
			}
			catch (Exception) { }
			return false;
		}
		/// <summary>
		/// delete into database
		/// </summary>
		/// <param name="url">path on data base</param>  
		/// <returns>response</returns>
		public bool delMachine(string url)
		{
			// For File_RW and FTP this removes the item at url. For EUROMAP63 and PartProgram it
			// aborts the current job and ignores url. For all other types it returns false.
			try
			{
				if (conn.typeCon.Equals("File_RW"))
				{
					return manFile.deleteFtp(url);
				}
				else if (conn.typeCon.Equals("FTP_client"))
				{
					return manFtp.deleteFtp(url);
				}
				else if (conn.typeCon.Equals("EUROMAP63"))
				{
					return manEuromap63.abort63();
				}
				else if (conn.typeCon.Equals("PartProgram"))
				{
					return manPartProgram.abortUpLoad();
				}
			}
			catch (Exception) { }
			return false;
		}
		/// <summary>
		/// set machine
		/// </summary>
		/// <param name="parm">write parameters</param>
		/// <returns>response</returns>
		public bool setMachine(bool[] parm)
		{
			// Forwards the flag array to the manager of the OPC UA, Focas, PLC or SocketTCP types.
			// Any other type, or an exception, gives false.
			try
			{
				if (conn.typeCon.Equals("OPC_client UA"))
				{
					return manOpcUA.setOPC(parm);
				}
				else if (conn.typeCon.Equals("Focas_client"))
				{
					return manFOCAS.setFOCAS(parm);
				}
				else if (conn.typeCon.Equals("PLC"))
				{
					return manPLC.setPLC(parm);
				}
				else if (conn.typeCon.Equals("SocketTCP"))
				{
					return manSocketTCP.setSocket(parm);
				}
			}
			catch (Exception) { }
			return false;
		}
		/// <summary>
		/// kill machine and thread
		/// </summary>
		public void killerMachine()
		{
			// Stops only the OPC UA manager. The worker thread keeps looping while end_thr stays
			// true.
			try
			{
				if (conn.typeCon.Equals("OPC_client UA"))
				{
					manOpcUA.killer();
				}
			}
			catch (Exception) { }
		}
		/// <summary>
		/// restart machine opration
		/// </summary>
		/// <param name="time">new time in second >0</param>
		public void restartMachine(int time)
		{
			// The new value takes effect once the current countdown reaches zero. Its unit is one
			// worker wait cycle, whose length depends on the type and on the SEC suffix.
			step = time;
		}
		/// <summary>
		/// register windows network path of the database
		/// </summary>
		private void regUrlAccess()
		{
			// Connects the folder of the Access file as a persistent network drive by writing a
			// net use batch file and running it on a separate thread.
			string destDir = conn.eUrl;
			int pos = 0;
			int lastSlash;
			lastSlash = destDir.LastIndexOf('/');
			pos = lastSlash;
			// With no forward slash the method looks for a backslash instead. With neither, the
			// path is kept whole. Example: "//srv/share/db.mdb" becomes "//srv/share", then
			// "\\srv\share" after the replace below.
			if (lastSlash != -1 || ((pos = destDir.LastIndexOf('\\')) != -1))
			{
				destDir = destDir.Substring(0, pos);
			}
			//
			destDir = destDir.Replace("/", "\\");
			//
			String user = "", password = "";
			try
			{
				// If either value is null the exception is ignored, and that value and any not yet
				// set stay empty, so the /user option is left out.
				user = conn.user.Replace("/", "\\");
				password = conn.password.Replace("/", "\\");
			}
			catch (Exception) { }
			//
			String conReg = "net use " + quoteBat(destDir);
			// Credentials are added only when both values are non-empty.
			if (user.Length > 0 && password.Length > 0) conReg = conReg + " /user:" + quoteBat(user) + " " + quoteBat(password);
			conReg += " /persistent:yes";
			//
			String fileGet = "ConnectMS_" + conn.type + ".bat";
			// The file name includes the machine type so that each Access machine has its own
			// batch file.
			util.writeFile(conReg, fileGet);
			//
			MSAccessThread ma = new MSAccessThread(fileGet, this);
			// The registration thread retries until net use succeeds and then clears flUrlReg.
			Thread thrMs = new Thread(new ThreadStart(ma.runMS));
			thrMs.Name = "Registrazione MSAccess " + conn.type;
			thrMs.Start();
		}
		/// <summary>
		/// quote a value for the batch command line
		/// </summary>
		private static string quoteBat(string value)
		{
			// Wraps a value in double quotes for a cmd batch line. Embedded quotes and line breaks
			// are removed and percent signs are doubled, so "a%b" becomes "a%%b" in quotes and is
			// not expanded as a variable.
			if (value == null) return "\"\"";
			string v = value.Replace("\"", "").Replace("\r", "").Replace("\n", "").Replace("%", "%%");
			return "\"" + v + "\"";
		}
		/// <summary> 
		/// machine thread
		/// </summary> 
		private class WorkerMach
		{
			/// <summary>
			/// True when this cycle produced a record set that should go to the master buffer.
			/// </summary>
			private bool actDB;
			//
			private Machine<SM, DS> mach;
			//
			private long timeStep = 60000;
			/// <summary>
			/// Number of sleep slices that make up one wait cycle.
			/// </summary>
			private int nstep = 1;
			/// <summary>
			/// Length of one sleep slice in milliseconds.
			/// </summary>
			private long timeSleep = 0;
			public WorkerMach(Machine<SM, DS> mach)
			{
				this.mach = mach;
				//
				this.actDB = false;
			}
			/// <summary>
			/// Runs the whole life of the machine: it waits for selection calls to settle, then
			/// alternates between a read cycle and a wait cycle while end_thr is true, and finally
			/// shuts down the managers.
			/// </summary>
			[MethodImpl(MethodImplOptions.Synchronized)]
			public void runConn()
			{
				do
				{
					// Repeats until a full 3 s passes without any selectDB call setting the flag
					// again.
					Machine<SM, DS>.delayMach = false;
					Thread.Sleep(3000);
				} while (delayMach);
				//
				do
				{
					try
					{
						// With step 0 nothing is polled. The thread checks every 10 ms for
						// restartMachine to give a positive count.
						while (mach.step == 0)
						{
							Thread.Sleep(10);
						}
						//
						timeStep = 60000;
						//
						if (mach.isSec) timeStep = 1000;
						// The cycle is one minute by default or one second with SEC. Branches that
						// set timeStep override both. VAC and VSC read their state from the main
						// context's IPTTS entry at index add, slot vc, and never set actDB, so
						// nothing reaches the buffer.
						if (mach.conn.typeCon.Equals("VAC"))
						{
							if (mach.man.IPTTS[Convert.ToInt32(mach.conn.add)].VAC[Convert.ToInt32(mach.conn.vc)].isTriVAC())
							{
								mach.man.IPTTS[Convert.ToInt32(mach.conn.add)].VAC[Convert.ToInt32(mach.conn.vc)].setTriVAC(false);
								mach.STM = mach.man.IPTTS[Convert.ToInt32(mach.conn.add)].VAC[Convert.ToInt32(mach.conn.vc)].getSTVAC();
							}
							else
							{
								mach.STM = 1;
								mach.man.IPTTS[Convert.ToInt32(mach.conn.add)].VAC[Convert.ToInt32(mach.conn.vc)].setSTVAC(mach.STM);
							}
						}
						else if (mach.conn.typeCon.Equals("VSC"))
						{
							if (mach.man.IPTTS[Convert.ToInt32(mach.conn.add)].VSC[Convert.ToInt32(mach.conn.vc)].isTriVSC())
							{
								mach.man.IPTTS[Convert.ToInt32(mach.conn.add)].VSC[Convert.ToInt32(mach.conn.vc)].setTriVSC(false);
								mach.STM = mach.man.IPTTS[Convert.ToInt32(mach.conn.add)].VSC[Convert.ToInt32(mach.conn.vc)].getSTVSC();
							}
							else
							{
								mach.STM = 1;
								mach.man.IPTTS[Convert.ToInt32(mach.conn.add)].VSC[Convert.ToInt32(mach.conn.vc)].setSTVSC(mach.STM);
							}
						}
						else if (mach.conn.typeCon.Equals("FTP_client"))
						{
							// The countdown moves only while the FTP connection succeeds. The
							// connection is closed after every cycle, whether or not it read.
							actDB = false;
							if (mach.manFtp.conFtp())
							{
								mach.countStp--;
								if (mach.countStp == 0 || mach.start)
								{
									mach.start = false;
									mach.countStp = mach.step;
									// An empty filter is replaced by "1" before the FTP read, and
									// a null result marks the state invalid.
									if (mach.filterSelect.Length == 0) mach.filterSelect = "1";
									mach.recordDB = mach.manFtp.getFtp(mach.filterSelect, mach.man.ttsUSR);
									actDB = true;
									mach.STM = 0;
									if (mach.recordDB == null)
									{
										mach.STM = 1;
										actDB = false;
									}
								}
							}
							else
							{
								mach.STM = 1;
							}
							mach.manFtp.closeFTP();
						}
						else if (mach.conn.typeCon.Equals("MS Access .mdb") || mach.conn.typeCon.Equals("MS Access .accdb"))
						{
							// start is cleared only after a successful connection. Until the first
							// success, every cycle retries.
							actDB = false;
							mach.countStp--;
							if (mach.countStp == 0 || mach.start)
							{
								// a failed connection counts down again to its next try
								mach.countStp = mach.step;
								if (mach.manAccess.conAccess())
								{
									mach.start = false;
									mach.recordDB = mach.manAccess.letDataAccess(mach.field, mach.filterSelect, mach.man.ttsUSR);
									actDB = true;
									mach.STM = 0;
								}
								else
								{
									mach.STM = 1;
								}
								mach.manAccess.cloAccess();
							}
						}
						else if (mach.conn.typeCon.Equals("SqlServer"))
						{
							// SQL sources use a one-second cycle, so step counts seconds. For
							// example, step 30 reads about every 30 s plus the time the reads
							// take.
							timeStep = 1000;
							actDB = false;
							mach.countStp--;
							if (mach.countStp == 0 || mach.start)
							{
								mach.countStp = mach.step;
								if (mach.manSqlServer.conSqlServer())
								{
									mach.start = false;
									mach.recordDB = mach.manSqlServer.letDataSqlServer(mach.field, mach.filterSelect, mach.man.ttsUSR);
									actDB = true;
									mach.STM = 0;
								}
								else
								{
									mach.STM = 1;
								}
								mach.manSqlServer.cloSqlServer();
							}
						}
						else if (mach.conn.typeCon.Equals("PostgreSQL"))
						{
							timeStep = 1000;
							actDB = false;
							mach.countStp--;
							if (mach.countStp == 0 || mach.start)
							{
								mach.countStp = mach.step;
								if (mach.manPostgreSQL.conPostgreSQL())
								{
									mach.start = false;
									mach.recordDB = mach.manPostgreSQL.letDataPostgreSQL(mach.field, mach.filterSelect, mach.man.ttsUSR);
									actDB = true;
									mach.STM = 0;
								}
								else
								{
									mach.STM = 1;
								}
								mach.manPostgreSQL.cloPostgreSQL();
							}
						}
						else if (mach.conn.typeCon.Equals("SQlite"))
						{
							timeStep = 1000;
							actDB = false;
							mach.countStp--;
							if (mach.countStp == 0 || mach.start)
							{
								mach.countStp = mach.step;
								if (mach.manSQlite.conSQlite())
								{
									mach.start = false;
									mach.recordDB = mach.manSQlite.letDataSQlite(mach.field, mach.filterSelect, mach.man.ttsUSR);
									actDB = true;
									mach.STM = 0;
								}
								else
								{
									mach.STM = 1;
								}
								mach.manSQlite.cloSQlite();
							}
						}
						else if (mach.conn.typeCon.Equals("MongoDB"))
						{
							timeStep = 1000;
							actDB = false;
							mach.countStp--;
							if (mach.countStp == 0 || mach.start)
							{
								mach.start = false;
								mach.countStp = mach.step;
								// An empty MongoDB result marks the state invalid and skips the
								// buffer write.
								mach.recordDB = mach.manMongoDB.letDataMongoDB(mach.field, mach.filterNoSql);
								actDB = true;
								mach.STM = 0;
								if (mach.recordDB.Count == 0)
								{
									actDB = false;
									mach.STM = 1;
								}
							}
						}
						else if (mach.conn.typeCon.Equals("OPC_client"))
						{
							// OPC polls on a 100 ms cycle, so step 10 reads about once a second.
							timeStep = 100;
							actDB = false;
							mach.countStp--;
							if (mach.countStp == 0 || mach.start)
							{
								mach.start = false;
								mach.countStp = mach.step;
								mach.recordDB = mach.manOpc.extractOPC();
								actDB = true;
							}
							// State is taken from the manager on every cycle, not only on read
							// cycles, and any non-zero state cancels the write.
							mach.STM = mach.manOpc.stateOPC();
							if (mach.STM != 0)
							{
								actDB = false;
							}
						}
						else if (mach.conn.typeCon.Equals("OPC_client UA"))
						{
							timeStep = 100;
							actDB = false;
							mach.countStp--;
							if (mach.countStp == 0 || mach.start)
							{
								mach.start = false;
								mach.countStp = mach.step;
								mach.recordDB = mach.manOpcUA.extractOPC();
								actDB = true;
							}
							// Between reads, UA values also arrive through publishUA. They are
							// drained in the wait loop below, not here.
							mach.STM = mach.manOpcUA.stateOPC();
							if (mach.STM != 0)
							{
								actDB = false;
							}
						}
						else if (mach.conn.typeCon.Equals("HTTP_client"))
						{
							actDB = false;
							mach.countStp--;
							if (mach.countStp == 0 || mach.start)
							{
								mach.start = false;
								mach.countStp = mach.step;
								mach.recordDB = mach.manHTTP.extractHTTP(mach.fieldList);
								actDB = true;
							}
							mach.STM = mach.manHTTP.stateHTTP();
							if (mach.STM != 0)
							{
								actDB = false;
							}
						}
						else if (mach.conn.typeCon.Equals("RPC_SINUMERIK"))
						{
							actDB = false;
							mach.countStp--;
							if (mach.countStp == 0 || mach.start)
							{
								mach.start = false;
								mach.countStp = mach.step;
								mach.recordDB = mach.manRPC.extractRPC(mach.fieldList);
								actDB = true;
							}
							mach.STM = mach.manRPC.stateRPC();
							if (mach.STM != 0)
							{
								actDB = false;
							}
						}
						else if (mach.conn.typeCon.Equals("MTConnect_client"))
						{
							actDB = false;
							mach.countStp--;
							if (mach.countStp == 0 || mach.start)
							{
								mach.start = false;
								mach.countStp = mach.step;
								mach.recordDB = mach.manMTCon.extractMTC(mach.fieldList);
								actDB = true;
							}
							mach.STM = mach.manMTCon.stateMTC();
							if (mach.STM != 0)
							{
								actDB = false;
							}
						}
						else if (mach.conn.typeCon.Equals("Focas_client"))
						{
							actDB = false;
							mach.countStp--;
							if (mach.countStp == 0 || mach.start)
							{
								mach.start = false;
								mach.countStp = mach.step;
								mach.recordDB = mach.manFOCAS.extractFOCAS(mach.fieldList);
								actDB = true;
							}
							mach.STM = mach.manFOCAS.stateFOCAS();
							if (mach.STM != 0)
							{
								actDB = false;
							}
						}
						else if (mach.conn.typeCon.Equals("Heidenhain_client"))
						{
							actDB = false;
							mach.countStp--;
							if (mach.countStp == 0 || mach.start)
							{
								mach.start = false;
								mach.countStp = mach.step;
								mach.recordDB = mach.manHeidenhain.extractHeidenhain(mach.fieldList);
								actDB = true;
							}
							mach.STM = mach.manHeidenhain.stateHeidenhain();
						}
						else if (mach.conn.typeCon.Equals("EUROMAP63"))
						{
							actDB = false;
							mach.countStp--;
							if (mach.countStp == 0 || mach.start)
							{
								mach.start = false;
								mach.countStp = mach.step;
								mach.recordDB = mach.manEuromap63.extractEuromap63(mach.fieldList);
								actDB = true;
							}
							mach.STM = mach.manEuromap63.stateEuromap63();
							if (mach.STM != 0)
							{
								actDB = false;
							}
						}
						else if (mach.conn.typeCon.Equals("File_RW"))
						{
							actDB = false;
							mach.countStp--;
							if (mach.countStp == 0 || mach.start)
							{
								mach.start = false;
								mach.countStp = mach.step;
								// As with FTP, an empty filter is replaced by "1" before reading
								// the file.
								if (mach.filterSelect.Length == 0) mach.filterSelect = "1";
								mach.recordDB = mach.manFile.extractFile(mach.fieldExcel, mach.filterSelect, mach.man.ttsUSR);
								actDB = true;
							}
							mach.STM = mach.manFile.stateFile();
							if (mach.STM != 0)
							{
								actDB = false;
							}
						}
						else if (mach.conn.typeCon.Equals("FPConnect"))
						{
							actDB = false;
							mach.countStp--;
							if (mach.countStp == 0 || mach.start)
							{
								mach.start = false;
								mach.countStp = mach.step;
								mach.recordDB = mach.manFPConnect.extractFPConnect(mach.fieldList);
								actDB = true;
							}
							mach.STM = mach.manFPConnect.stateFPConnect();
							if (mach.STM != 0)
							{
								actDB = false;
							}
						}
						else if (mach.conn.typeCon.Equals("OpenConnect"))
						{
							actDB = false;
							mach.countStp--;
							if (mach.countStp == 0 || mach.start)
							{
								mach.start = false;
								mach.countStp = mach.step;
								mach.recordDB = mach.manOpenConnect.extractOPConnect(mach.fieldList);
								actDB = true;
							}
							mach.STM = mach.manOpenConnect.stateOPConnect();
							if (mach.STM != 0)
							{
								actDB = false;
							}
						}
						else if (mach.conn.typeCon.Equals("PartProgram"))
						{
							// PartProgram uses a 100 ms cycle and reads the transfer signals
							// rather than field values.
							timeStep = 100;
							actDB = false;
							mach.countStp--;
							if (mach.countStp == 0 || mach.start)
							{
								mach.start = false;
								mach.countStp = mach.step;
								mach.recordDB = mach.manPartProgram.signalPARP();
								actDB = true;
							}
							mach.STM = mach.manPartProgram.statePARP();
							if (mach.STM != 0)
							{
								actDB = false;
							}
						}
						else if (mach.conn.typeCon.Equals("MQTT_client"))
						{
							actDB = false;
							mach.countStp--;
							if (mach.countStp == 0 || mach.start)
							{
								mach.start = false;
								mach.countStp = mach.step;
								mach.recordDB = mach.manMQTT.extractMQTT(mach.fieldList);
								actDB = true;
							}
							mach.STM = mach.manMQTT.stateMQTT();
							if (mach.STM != 0)
							{
								actDB = false;
							}
						}
						else if (mach.conn.typeCon.Equals("Mitsubishi_client"))
						{
							actDB = false;
							mach.countStp--;
							if (mach.countStp == 0 || mach.start)
							{
								mach.start = false;
								mach.countStp = mach.step;
								mach.recordDB = mach.manMitsubishi.extractMit(mach.fieldList);
								actDB = true;
							}
							mach.STM = mach.manMitsubishi.stateMit();
							if (mach.STM != 0)
							{
								actDB = false;
							}
						}
						else if (mach.conn.typeCon.Equals("FAGOR_client"))
						{
							actDB = false;
							mach.countStp--;
							if (mach.countStp == 0 || mach.start)
							{
								mach.start = false;
								mach.countStp = mach.step;
								mach.recordDB = mach.manFagor.extractFagor(mach.fieldList);
								actDB = true;
							}
							mach.STM = mach.manFagor.stateFagor();
							if (mach.STM != 0)
							{
								actDB = false;
							}
						}
						else if (mach.conn.typeCon.Equals("Biometric_reader"))
						{
							actDB = false;
							mach.countStp--;
							if (mach.countStp == 0 || mach.start)
							{
								mach.start = false;
								mach.countStp = mach.step;
								mach.recordDB = mach.manBio.extractBio(mach.fieldList);
								actDB = true;
							}
							mach.STM = mach.manBio.stateBio();
							if (mach.STM != 0)
							{
								actDB = false;
							}
						}
						else if (mach.conn.typeCon.Equals("PLC"))
						{
							// For PLC, state is updated only on read cycles. Between reads STM
							// keeps the last value, unless the status thread sets it to 1.
							timeStep = 100;
							actDB = false;
							mach.countStp--;
							if (mach.countStp == 0 || mach.start)
							{
								mach.start = false;
								mach.countStp = mach.step;
								// isStatusPLC is cleared before the read and set again once the
								// extract call returns. The status thread sleeps 4 s and then
								// marks STM invalid if the flag is still false, which flags a read
								// that hangs.
								mach.isStatusPLC = false;
								try
								{
									if (!mach.thrStatusPLC.IsAlive)
									{
										mach.thStatusPLC = new WorkerStatus(mach.man.getMachine(mach.type));
										mach.thrStatusPLC = new Thread(new ThreadStart(mach.thStatusPLC.runStatus));
										mach.thrStatusPLC.Name = "Monitor Stato PLC " + mach.type;
										mach.thrStatusPLC.Start();
									}
								}
								catch (Exception) { }
								mach.recordDB = mach.manPLC.extractPLC(mach.fieldList);
								mach.isStatusPLC = true;
								actDB = true;
								mach.STM = mach.manPLC.statePLC();
								if (mach.STM != 0)
								{
									actDB = false;
								}
							}
						}
						else if (mach.conn.typeCon.Equals("SocketTCP"))
						{
							// SocketTCP uses a 100 ms cycle and, like PLC, updates its state only
							// when it reads.
							timeStep = 100;
							actDB = false;
							mach.countStp--;
							if (mach.countStp == 0 || mach.start)
							{
								mach.start = false;
								mach.countStp = mach.step;
								mach.recordDB = mach.manSocketTCP.extractSocket(mach.fieldList);
								actDB = true;
								mach.STM = mach.manSocketTCP.stateSocket();
								if (mach.STM != 0)
								{
									actDB = false;
								}
							}
						}
						//					
						if (actDB)
						{
							// A null or empty result writes nothing and leaves recordDB as it was.
							if (((mach.recordDB != null) && (mach.recordDB.Count > 0)))
							{
								// The snapshot is taken only from the first result whose first row
								// has fields, and is never replaced afterwards.
								if ((mach.recordDBst.Count == 0) && (((ArrayList)mach.recordDB[0]).Count > 0)) mach.recordDBst = (ArrayList)mach.recordDB.Clone();
								mach.writeBuf();
								mach.recordDB = null;
							}
						}
					}
					catch (Exception)
					{
						// Any exception in a read cycle sets state 2, which differs from the
						// invalid state 1 that the branches set themselves.
						mach.STM = 2;
					}
					//
					try
					{
						// wait
						if (timeStep < 1500)
						{
							// Short cycles sleep once for the whole time. Longer cycles sleep in
							// one-second slices so that shutdown and UA draining are checked each
							// second.
							timeSleep = timeStep;
							nstep = 1;
						}
						else
						{
							timeSleep = 1000;
							// For example, the default 60000 ms becomes 60 slices of 1000 ms.
							nstep = (int)(timeStep / 1000);
						}

						do
						{
							// Each slice first empties the UA event queue, so published values
							// reach the master buffer within one slice.
							if (mach.conn.typeCon.Equals("OPC_client UA"))
							{
								while (!mach.hbufEvent.isEmpty())
								{
									mach.recordDB = (ArrayList)mach.hbufEvent.ReadBuf();
									if ((mach.recordDB != null) && (mach.recordDB.Count > 0))
									{
										if ((mach.recordDBst.Count == 0) && (((ArrayList)mach.recordDB[0]).Count > 0)) mach.recordDBst = (ArrayList)mach.recordDB.Clone();
										mach.writeBuf();
										mach.recordDB = null;
									}
								}
							}
							Thread.Sleep((int)timeSleep);
							nstep--;
							// When end_thr goes false, the wait ends after the current slice and
							// the outer loop then stops.
							if (!mach.end_thr)
							{
								nstep = 0;
							}
						} while (nstep > 0);
					}
					catch (Exception) { }
				} while (mach.end_thr);
				//
				mach.manAccess = null;
				// On shutdown the managers are released, and those that have a killer method are
				// first told to stop.
				mach.manSqlServer = null;
				mach.manPostgreSQL = null;
				// a put or delete after the last read leaves its FTP client running
				if (mach.manFtp != null)
				{
					mach.manFtp.closeFTP();
					mach.manFtp = null;
				}
				//
				mach.manFile = null;
				//
				mach.manSQlite = null;
				//
				if (mach.manOpc != null)
				{
					mach.manOpc.killer();
					mach.manOpc = null;
				}
				if (mach.manOpcUA != null)
				{
					mach.manOpcUA.killer();
					mach.manOpcUA = null;
				}
				if (mach.manHTTP != null)
				{
					mach.manHTTP.killer();
					mach.manHTTP = null;
				}
				if (mach.manRPC != null)
				{
					mach.manRPC.killer();
					mach.manRPC = null;
				}
				if (mach.manMTCon != null)
				{
					mach.manMTCon.killer();
					mach.manMTCon = null;
				}
				if (mach.manFOCAS != null)
				{
					mach.manFOCAS.killer();
					mach.manFOCAS = null;
				}
				if (mach.manHeidenhain != null)
				{
					mach.manHeidenhain.killer();
					mach.manHeidenhain = null;
				}
				if (mach.manEuromap63 != null)
				{
					mach.manEuromap63.killer();
					mach.manEuromap63 = null;
				}
				if (mach.manFPConnect != null)
				{
					mach.manFPConnect.killer();
					mach.manFPConnect = null;
				}
				if (mach.manOpenConnect != null)
				{
					mach.manOpenConnect.killer();
					mach.manOpenConnect = null;
				}
				if (mach.manPartProgram != null)
				{
					mach.manPartProgram.killer();
					mach.manPartProgram = null;
				}
				if (mach.manMongoDB != null)
				{
					mach.manMongoDB.killer();
					mach.manMongoDB = null;
				}
				if (mach.manMQTT != null)
				{
					mach.manMQTT.killer();
					mach.manMQTT = null;
				}
				if (mach.manMitsubishi != null)
				{
					mach.manMitsubishi.killer();
					mach.manMitsubishi = null;
				}
				if (mach.manFagor != null)
				{
					mach.manFagor.killer();
					mach.manFagor = null;
				}
				if (mach.manBio != null)
				{
					mach.manBio.killer();
					mach.manBio = null;
				}
				if (mach.manPLC != null)
				{
					mach.manPLC.killer();
					mach.manPLC = null;
				}
				if (mach.manSocketTCP != null)
				{
					mach.manSocketTCP.killer();
					mach.manSocketTCP = null;
				}
            }
		}
		/// <summary> 
		/// PLC put thread
		/// </summary> 
		private class WorkerPut
		{
			/// <summary>
			/// Carries one PLC write onto its own thread so that putMachine does not block on the
			/// PLC.
			/// </summary>
			private ArrayList outMach;
			private Machine<SM, DS> machPLC;
			public WorkerPut(Machine<SM, DS> machPLC, ArrayList eOutMach)
			{
				this.machPLC = machPLC;
				this.outMach = eOutMach;
			}
			public void runPut()
			{
				try
				{
					// Only a completed put sets the result. An exception leaves esitoPLC
					// unchanged.
					this.machPLC.esitoPLC = this.machPLC.manPLC.putPLC(outMach);
				}
				catch (Exception) { }
			}
		}
		/// <summary> 
		/// PLC Stutus thread
		/// </summary> 
		private class WorkerStatus
		{
			/// <summary>
			/// Typed as Machine&lt;StructMachine, object&gt; because it receives the machine that
			/// the main context registers for the type, not necessarily this instance.
			/// </summary>
			private Machine<StructMachine, object> machPLC;
			public WorkerStatus(Machine<StructMachine, object> eMachPLC)
			{
				machPLC = eMachPLC;
			}
			public void runStatus()
			{
				try
				{
					// A single check 4 s after start: if the PLC read has not set isStatusPLC by
					// then, the state is marked invalid. The thread then ends, and the worker
					// starts a new one on a later read.
					Thread.Sleep(4000);
					if (!machPLC.isStatusPLC)
					{
						machPLC.STM = 1;
					}
				}
				catch (Exception)
				{
					machPLC.STM = 1;
				}
			}
		}
		/// <summary> 
		/// MS Access thread
		/// </summary> 
		private class MSAccessThread
		{
			/// <summary>
			/// Runs the net use batch file written by regUrlAccess until it exits with code 0.
			/// </summary>
			private string fileMs;
			private Machine<SM, DS> mach;
			public MSAccessThread(string efileMs, Machine<SM, DS> emach)
			{
				this.fileMs = efileMs;
				this.mach = emach;
			}
			public void runMS()
			{
				try
				{
					int exit = -1;
					// There is no pause between attempts, so a share that stays unreachable keeps
					// cmd restarting.
					do
					{
						using (Process process = new Process())
						{
							ProcessStartInfo processInfo = new ProcessStartInfo();
							// cmd /C runs the batch file and exits, so the exit code is that of
							// the batch file.
							processInfo.FileName = "cmd.exe";
							processInfo.Arguments = "/C " + fileMs;
							//
							processInfo.RedirectStandardOutput = true;
							processInfo.UseShellExecute = false;
							processInfo.CreateNoWindow = true;
							//
							process.StartInfo = processInfo;
							process.Start();
							//
							process.WaitForExit();
							exit = process.ExitCode;
							//
							// cancello il file creato e visualizzo l'esito
							//
							if (exit == 0)
							{
								// On success the Access machine stops requesting registration, the
								// batch file is removed, and the command output is printed.
								mach.flUrlReg = false;
								File.Delete(fileMs);
								using (StreamReader reader = process.StandardOutput)
								{
									string result = reader.ReadToEnd();
									Console.Out.WriteLine(result);
								}
							}
						}
					} while (exit != 0);
				}
				catch (Exception) { }
			}
		}
	}
}
