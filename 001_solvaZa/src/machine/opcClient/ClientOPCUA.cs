/*
 * Connects to one OPC UA server from a machine's connection settings, reads a configured set of
 * variables, calls methods on the server and writes variables, and returns the results as
 * FieldColumn rows. The constructor parses the URL, the credentials and the security settings,
 * builds the application configuration, and sorts the machine's OPC table into read groups, write
 * groups and method descriptors. It then starts a discovery thread. That thread picks an endpoint
 * and starts a session thread, which creates the session through CreateClient and then starts a
 * polling read thread. extractOPC and letOpc run one read cycle on the caller's thread, and
 * putOPC, putOPCVar and putOPCMethod send writes and calls. Any failure clears sessionUA and
 * vConnected so the session thread builds a new session, and killer clears the loop flags endthr
 * and endthrD that keep the threads running.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Text;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using Opc.Ua;
using Opc.Ua.Client;

using solvaZa.objectTTS.DB;
using solvaZa.objectTTS.OPC;
using solvaZa.objectTTS.Util;
using solvaZa.machine.connMachine;

using System.Collections.Generic;
using System.Collections;

using Newtonsoft.Json;

namespace solvaZa.machine.opcClient
{
    //ClientOPCUA is an implementation of MethodOPCUA
    public class ClientOPCUA : MethodOPCUA{

        //UA commons
        private string urlServer = "opc.tcp://opc-server.example:53530/OPCUA/SimulationServer";
        /// <summary>
        /// Built from urlServer in the constructor; discovery queries it, and CreateClient forces
        /// the configured endpoint's URL back to it.
        /// </summary>
        private Uri endpointURI = null;

        /// <summary>
        /// Passed to EndpointConfiguration.Create during discovery, then validated and given to
        /// Session.Create in CreateClient.
        /// </summary>
        private ApplicationConfiguration config = null;
        private SecurityConfiguration confSecurityUA = null;
        private EndpointConfiguration configuration = null;

        /// <summary>
        /// Filled by each discovery pass; bestEndpoint holds the first entry that matches the
        /// transport, policy and mode, and once it is set discovery stops and the session thread
        /// starts.
        /// </summary>
        private EndpointDescriptionCollection endpoints = null;
        private EndpointDescription bestEndpoint = null;

        /// <summary>
        /// The three locks are static, so they are shared by every ClientOPCUA instance in the
        /// process: discovery, session and read passes of different clients run one at a time per
        /// kind.
        /// </summary>
        private static object objLockStart = new object();
        private static object objLockConn = new object();
        private static object objLockRead = new object();
 
        //record OPCUA calls
        private int row;
        private SystemLog logSys;
        private Ttsman man;

        /// <summary>
        /// True when conn.log is "1"; every message then goes to logSys.writelog, otherwise it is
        /// printed to the console only when logSys.fl_consol is set.
        /// </summary>
        private bool flLog;
        /// <summary>
        /// Shared message buffer, rebuilt from scratch before each log write.
        /// </summary>
        private string recordLog;

        //Session
        private ConfiguredEndpoint confEndpoint = null;

        /// <summary>
        /// Holds the DiscoveryClient of the last discovery pass; the using block that assigns it
        /// disposes that object when the pass ends.
        /// </summary>
        private DiscoveryClient clientUA = null;
        /// <summary>
        /// Null means no session; the session thread creates one whenever it finds null, and the
        /// failure paths in WorkerConn and letOpc close it and set it back to null.
        /// </summary>
        private Session sessionUA = null;

        /// <summary>
        /// User and password come from the URL setting after the first and second "|"; an empty
        /// user selects the anonymous identity in CreateClient.
        /// </summary>
        private string userUA = "";
        private string passUA = "";
        /// <summary>
        /// Passed to Session.Create; CreateClient sets it to false before each session is built.
        /// </summary>
        private bool updateBeforeConnect = false;

        /// <summary>
        /// Set true only after Session.Create returns; letOpc skips all server work while it is
        /// false.
        /// </summary>
        private bool vConnected = false;
        /// <summary>
        /// Keeps the session and read loops running; set once an endpoint is chosen and cleared by
        /// killer.
        /// </summary>
        private bool endthr = false;
        /// <summary>
        /// Keeps the discovery loop running; set before the discovery thread starts and cleared by
        /// killer.
        /// </summary>
        private bool endthrD = false;

        /// <summary>
        /// Policy URI and mode name that an endpoint must match exactly during discovery; defaults
        /// to the ManOpcUA "none" values.
        /// </summary>
        private SecurityUA securityUA = null;
        /// <summary>
        /// Result of the last extractNameSp call.
        /// </summary>
        private NameSpace nameSpace = null;
        /// <summary>
        /// Descriptor being filled while the constructor walks the OPC table; InputArgument rows
        /// are appended to whichever descriptor it holds.
        /// </summary>
        private MethodUA methodUA = null;

        // data received
        private RespData respData = null;

        //group parm to read
        private List<string> groupIn = null;
        /// <summary>
        /// Parallel to groupIn: the entry at the same index is the type string for that node.
        /// </summary>
        private List<string> groutTypeIn = null;

        //group parm to write
        private List<string> groupOut = null;
        /// <summary>
        /// Parallel to groupOut: the entry at the same index is the type string used to build the
        /// value written to that node.
        /// </summary>
        private List<string> groutTypeOut = null;

        //group parm to method
        private List<MethodUA> groupMethod = null;


        //nodes and types to read
        private List<NodeId> listNode = null;
        /// <summary>
        /// Rebuilt by every letOpc call, and WorkerRead walks listNode and listType by index;
        /// listNode stays null until the first letOpc call, so the read thread does nothing before
        /// that.
        /// </summary>
        private List<System.Type> listType = null;

        /// <summary>
        /// Output rows of the most recent putOPCMethod call; that method clears the list before it
        /// starts, and getMethodDB hands out this same object.
        /// </summary>
        private List<List<FieldColumn>> methodDB = new List<List<FieldColumn>>();

        //Thread Start
        private WorkerStart wrStartUA = null;
        private Thread thStartUA = null;

        //Thread Conn
        private WorkerConn wrConnUA = null;
        private Thread thConnUA = null;
        /// <summary>
        /// The CreateClient task; runConn waits on it synchronously, so the session thread blocks
        /// until the session exists or creation fails.
        /// </summary>
        private Task taskConnUA = null;

        //Thread Read
        private WorkerRead wrReadUA = null;
        private Thread thReadUA = null;

        /// <summary>
        /// Returned by stateOPC: starts at 1 (disconnected), becomes 0 after a letOpc cycle
        /// finishes without an exception, and goes back to 1 when a session is dropped.
        /// </summary>
        private int stmOPCUA = 1;//desconnected

        /// <summary>
        /// Overwritten by each extractVariant call from the type string it receives.
        /// </summary>
        private bool isArray = false;
        private ConnMachine<OpcUAParm> mach = null;
        /// <summary>
        /// Prefixed to log messages to tell clients apart.
        /// </summary>
        private string nameClient = "";

        //conversion
        private Utility util = null;
        /// <summary>
        /// Previous record, passed to util.manParmMachine in each extractOPC cycle and replaced by
        /// the second array that call returns.
        /// </summary>
        private ArrayList recordDBpre = null;

        //options
        private bool jsConv = false;//parameter of state SIMULATION
        /// <summary>
        /// variation and jsConv change only through setOPCUA and are passed to manParmMachine on
        /// every extractOPC cycle.
        /// </summary>
        private bool variation = false;//parameter of state SETUPVAR

        /// <summary>
        /// Builds all configuration synchronously and starts the discovery thread last, so the
        /// constructor returns before any connection exists.
        /// </summary>
        public ClientOPCUA(ConnMachine<OpcUAParm> mach, SystemLog elogSys, string name, Ttsman eman){
            this.mach = mach;
            this.nameClient = name;

            logSys = elogSys;
            man = eman;
            // Any conn.log value other than "1" leaves logging on the console path.
            flLog = mach.conn.log.Equals("1");

            util = new Utility();
            recordDBpre = new ArrayList();

            //get server url to UA
            string urlConf = mach.conn.url;
            // The URL setting has the form "server|user|password": with no "|" the whole text is
            // the server URL; with only one "|", as in "srv|op", user and password stay empty
            // because the second search fails. The password is everything after the second "|", so
            // it may itself contain "|".
            urlServer = urlConf;

            //get user and password to UA 
            int inc = urlConf.IndexOf("|");
            if (inc != -1){
                urlServer = urlConf.Substring(0, inc);
                urlConf = urlConf.Substring((inc + 1));

                inc = urlConf.IndexOf("|");
                if (inc != -1) {
                    userUA = urlConf.Substring(0, inc);
                    passUA = urlConf.Substring(inc + 1);
                }
            }

            // Defaults stay in force when the security setting is "NONE" or contains no "|".
            securityUA = new SecurityUA();
            securityUA.policyUa = ManOpcUA<object,object>.polNone;
            securityUA.messageUa = ManOpcUA<object,object>.mesNone;
            string security = mach.conn.security;

            // The security setting has the form "POLICY|MODE". Once a "|" is present, the policy
            // starts at BASIC128RSA15 and is replaced only for the exact texts BASIC256 and
            // BASIC256SHA256, so any other policy text means BASIC128RSA15. The mode is None
            // unless the text is exactly Sign or SignAndEncrypt.
            if (!security.Equals("NONE")){
                string plcUa = "";
                string mesUa = "";

                //get parm Security to UA
                inc = security.IndexOf("|");
                if (inc != -1){
                    plcUa = security.Substring(0, inc);
                    mesUa = security.Substring(inc + 1);

                    securityUA.policyUa = ManOpcUA<object,object>.polBASIC128RSA15;
                    if (plcUa.Equals("BASIC256")) securityUA.policyUa = ManOpcUA<object,object>.polBASIC256;
                    if (plcUa.Equals("BASIC256SHA256")) securityUA.policyUa = ManOpcUA<object,object>.polBASIC256SHA256;

                    securityUA.messageUa = ManOpcUA<object,object>.mesNone;
                    if (mesUa.Equals("Sign")) securityUA.messageUa = ManOpcUA<object,object>.mesSign;
                    if (mesUa.Equals("SignAndEncrypt")) securityUA.messageUa = ManOpcUA<object,object>.mesSignEnc;
                }   
            }
                               

            //preparation to connectio
            endpointURI = new Uri(urlServer);
            // Untrusted server certificates are not accepted automatically, so CreateClient does
            // not attach CertificateValidator_CertificateValidation. The client certificate is
            // looked up in the current user's X509 store by subject name, and the trust lists are
            // directory stores.
            confSecurityUA = new SecurityConfiguration{
                AutoAcceptUntrustedCertificates = false,
                NonceLength = 32,
                ApplicationCertificate = new CertificateIdentifier{
                    StoreType = @"X509Store",
                    StorePath = @"CurrentUser\UA_MachineDefault",
                    SubjectName = "UAClientTTS"
                },
                TrustedPeerCertificates = new CertificateTrustList{
                    StoreType = @"Directory",
                    StorePath = @"OPC Foundation/CertificateStores/UA Applications"
                },
                TrustedIssuerCertificates = new CertificateTrustList{
                    StoreType = @"Directory",
                    StorePath = @"OPC Foundation/CertificateStores/UA Certificate Authorities"
                },
                RejectedCertificateStore = new CertificateTrustList{
                    StoreType = @"Directory",
                    StorePath = @"OPC Foundation/CertificateStores/RejectedCertificates"
                }
            };

            /* ***************** */
            TransportConfigurationCollection listTransportConfig = new TransportConfigurationCollection();
            TransportQuotas transportQuotas = new TransportQuotas { OperationTimeout = 1500 };
            // Sessions ask for a 60000 ms default timeout.
            ClientConfiguration clientConfig = new ClientConfiguration{ DefaultSessionTimeout = 60000 };

            // ApplicationUri is built from the local host name here; CreateClient replaces it with
            // the URI in the certificate when a certificate already exists.
            config = new ApplicationConfiguration{
                ApplicationName = "UA Core Sample Client",
                ApplicationType = ApplicationType.Client,
                ApplicationUri = "urn:" + Utils.GetHostName() + ":TTSClient",
                SecurityConfiguration = confSecurityUA,
                CertificateValidator = new CertificateValidator(),
                ClientConfiguration = clientConfig
            };

            /******/
            groupIn = new List<string>();
            groutTypeIn = new List<string>();

            groupOut = new List<string>();
            groutTypeOut = new List<string>();

            groupMethod = new List<MethodUA>();

            //extract the parmiters of services
            ArrayList lOpcArray = man.getTabOPC(mach.type);
            // A small state machine groups the table rows. State 0 takes plain rows. An "Object"
            // row opens a descriptor that waits for its Method row (state 1). A "Method" row on
            // its own registers a method whose object id and method id are the same item (state
            // 2). Example: the rows Object A, Method M, InputArgument x of type Int32, and a
            // variable V with Read access give a method {A, M, args [x]} and groupIn [V].
            int state = 0;

            // Types and access modes are matched as substrings, so an access of "ReadWrite" puts
            // the item into both the read group and the write group.
            for (int i = 0; i < lOpcArray.Count; i++){
                FieldOPC fvar = (FieldOPC)lOpcArray[i];

                string access = fvar.access;
                string type = fvar.varType;

                switch (state){
                    case 0:
                        // In state 0 an Object row starts a descriptor but does not register it
                        // yet; it is added to groupMethod only when a Method row follows.
                        if (type.IndexOf("Object") != -1){
                            methodUA = new MethodUA();
                            methodUA.objMethod = fvar.item;
                            state = 1;
                        }
                        else if (type.IndexOf("Method") != -1){
                            methodUA = new MethodUA();
                            methodUA.objMethod = fvar.item;
                            methodUA.method = fvar.item;

                            groupMethod.Add(methodUA);
                            state = 2;
                        }
                        else{
                            if (access.IndexOf("Read") != -1){
                                groupIn.Add(fvar.item);
                                groutTypeIn.Add(fvar.varType);
                            }

                            if (access.IndexOf("Write") != -1){
                                groupOut.Add(fvar.item);
                                groutTypeOut.Add(fvar.varType);
                            }
                        }
                        break;

                    // In state 1 any row other than a Method row drops the pending descriptor, and
                    // that row itself is not put into any group.
                    case 1:
                        if (type.IndexOf("Method") != -1){
                            methodUA.method = fvar.item;
                            groupMethod.Add(methodUA);
                            state = 2;
                        }
                        else{
                            state = 0;
                        }
                        break;

                    case 2:
                        // InputArgument rows keep the argument name in nameField and its type
                        // string in row; putOPCMethod later reads row as the type to build the
                        // value.
                        if (access.IndexOf("InputArgument") != -1){
                            FieldColumn pc = new FieldColumn();
                            pc.nameField = fvar.item;
                            // The value stays unset here; the caller must fill objField before
                            // calling putOPCMethod.
                            pc.row = type;
                            methodUA.inpArguments.Add(pc);
                        }else if (type.IndexOf("Object") != -1){
                            methodUA = new MethodUA();
                            methodUA.objMethod = fvar.item;
                            state = 1;
                        }else if (type.IndexOf("Method") != -1){
                            methodUA = new MethodUA();
                            methodUA.objMethod = fvar.item;
                            methodUA.method = fvar.item;

                            groupMethod.Add(methodUA);
                        }else{
                            if (access.IndexOf("Read") != -1){
                                groupIn.Add(fvar.item);
                                groutTypeIn.Add(fvar.varType);
                            }

                            if (access.IndexOf("Write") != -1){
                                groupOut.Add(fvar.item);
                                groutTypeOut.Add(fvar.varType);
                            }
                            state = 0;
                        }
                        break;
                }   
            }
            
            //call find endpoint and connect session to UA
            try{
                // Set before the thread starts so the discovery loop runs until an endpoint is
                // found or killer clears it.
                endthrD = true;

                wrStartUA = new WorkerStart(this);
                thStartUA = new System.Threading.Thread(wrStartUA.runStart);
                thStartUA.Name = "Discovery Server";
                thStartUA.Start();
            }catch (Exception exc){
                // Only failures to start the thread get here; discovery errors are logged inside
                // the thread.
                recordLog = nameClient + " " + ManOpc.vocabOP[18];
                if (flLog){
                    logSys.writelog(recordLog);
                }else if (logSys.fl_consol){
                    Console.WriteLine(logSys.letDate() + recordLog);
                    Console.WriteLine(exc.Message);
                }
            }
        }

        /// <summary>
        /// Discovery loop: once a second, under objLockStart, it fetches the server's endpoints
        /// until one matches, then starts WorkerConn and ends.
        /// </summary>
        class WorkerStart{
            private ClientOPCUA clientOpc = null;

            public WorkerStart(ClientOPCUA eclientOpc){
                clientOpc = eclientOpc;
            }

            public void runStart(){
                do{
                    lock (objLockStart){
                        //Get discovery request and full the tabela de endpoint

                        try{
                            // A pass only queries the server while no endpoint has been chosen.
                            if (clientOpc.bestEndpoint == null){
                                clientOpc.configuration = EndpointConfiguration.Create(clientOpc.config);
                                // Discovery calls may take up to 20000 ms before they time out.
                                clientOpc.configuration.OperationTimeout = 20000;

                                using (DiscoveryClient client = DiscoveryClient.Create(clientOpc.endpointURI, clientOpc.configuration)){
                                    clientOpc.clientUA = client;
                                    // Passing null asks for endpoints of every transport profile;
                                    // the filtering happens in the loop below.
                                    clientOpc.endpoints = client.GetEndpoints(null);
                                    // The endpoint URLs are rewritten before matching so later
                                    // connections do not target "localhost" on the client machine.
                                    clientOpc.ReplaceLocalHostWithRemoteHost(clientOpc.endpoints, clientOpc.endpointURI);
                                }

                                //extract the first endpoint that satisfies the transportProfileUri requirement and has the configured policy and mode.
                                string pl = "";
                                string md = "";
                                // Takes the first endpoint that uses the binary TCP transport and
                                // whose policy URI and mode name equal the configured strings
                                // exactly. When none match, bestEndpoint stays null and the next
                                // pass, one second later, asks again.
                                foreach (EndpointDescription endpointCli in clientOpc.endpoints){
                                    pl = endpointCli.SecurityPolicyUri;
                                    // The mode's enum name, such as "Sign", is compared with
                                    // securityUA.messageUa.
                                    md = endpointCli.SecurityMode.ToString();

                                    if (endpointCli.TransportProfileUri == "http://opcfoundation.org/UA-Profile/Transport/uatcp-uasc-uabinary" &&
                                        clientOpc.securityUA.policyUa.Equals(pl) && clientOpc.securityUA.messageUa.Equals(md)){

                                        if (clientOpc.bestEndpoint == null){
                                            clientOpc.bestEndpoint = endpointCli;
                                            break;
                                        }
                                    }
                                }
                            }
                        }catch (Exception){
                            // Discovery failures are only logged; the loop retries after its
                            // one-second pause.
                            string recordLog = clientOpc.mach.type + " " + clientOpc.nameClient + " " + ManOpc.vocabOP[23];
                            if (clientOpc.flLog){
                                clientOpc.logSys.writelog(recordLog);
                            }else if (clientOpc.logSys.fl_consol){
                                Console.WriteLine(clientOpc.logSys.letDate() + recordLog);
                            }
                        }//try

                        if (clientOpc.bestEndpoint != null){
                            // Set before the session thread starts, because that thread loops only
                            // while endthr is true.
                            clientOpc.endthr = true;

                            //start to create session
                            clientOpc.wrConnUA = new WorkerConn(clientOpc);
                            clientOpc.thConnUA = new Thread(clientOpc.wrConnUA.runConn);
                            clientOpc.thConnUA.Name = "Connect Session";
                            clientOpc.thConnUA.Start();

                            // extractOPC numbers its records starting from 1.
                            clientOpc.row = 1;
                            // Leaving the loop ends the discovery thread; the lock is released as
                            // control leaves the lock block.
                            break;
                        }
                    }

                    Thread.Sleep(1000);
                }while (clientOpc.endthrD);
            }
        }

        /// <summary>
        /// Session loop: once a second while endthr is true, under objLockConn, it creates a
        /// session whenever sessionUA is null, so a session dropped anywhere is rebuilt here.
        /// </summary>
        class WorkerConn{
            private ClientOPCUA clientOpc = null;

            public WorkerConn(ClientOPCUA eclientOpc){
                clientOpc = eclientOpc;
            }

            public void runConn(){
                do{
                    lock (objLockConn){
                        //Create the session - set the credentiais to connect
                        try{
                            if (clientOpc.sessionUA == null){
                                // Wait blocks until CreateClient finishes; a failure inside it
                                // comes out of Wait as an AggregateException and reaches the catch
                                // below.
                                clientOpc.taskConnUA = clientOpc.CreateClient();
                                clientOpc.taskConnUA.Wait();

                                // one read thread serves every session: it reads the current one
                                if (clientOpc.thReadUA == null){
                                    // The read thread is created only after the first session is
                                    // created without an exception.
                                    clientOpc.wrReadUA = new WorkerRead(clientOpc);
                                    clientOpc.thReadUA = new Thread(clientOpc.wrReadUA.runRead);
                                    clientOpc.thReadUA.Name = "Read Server nodes";
                                    clientOpc.thReadUA.Start();
                                }
                            }

                        }catch (Exception exc){
                            // Session creation failures are logged, and the message text is
                            // printed on the console path.
                            string recordLog = clientOpc.mach.type + " " + clientOpc.nameClient + " " + ManOpc.vocabOP[19];

                            if (clientOpc.flLog){
                                clientOpc.logSys.writelog(recordLog);
                            }else if (clientOpc.logSys.fl_consol){
                                Console.WriteLine(clientOpc.logSys.letDate() + recordLog);
                                Console.WriteLine(exc.Message);
                            }

                            //desconectado
                            try{
                                // sessionUA may be null or half-built here; any exception from
                                // Close is ignored so the reset below always runs.
                                clientOpc.sessionUA.Close();
                            }catch (Exception){
                            }

                            // Resetting to null makes the next pass, one second later, try a new
                            // session.
                            clientOpc.sessionUA = null;
                            clientOpc.vConnected = false;
                            clientOpc.stmOPCUA = 1;
                        }
                    }

                    Thread.Sleep(1000);
                }while (clientOpc.endthr);
            }//runConn
        }//WorkerConn

        /// <summary>
        /// Polling loop: every 2000 ms while endthr is true, under objLockRead, it reads each node
        /// in listNode with its own ReadValues call, pausing 100 ms between nodes. The values and
        /// errors stay in local lists, and all exceptions are swallowed.
        /// </summary>
        class WorkerRead{
            private ClientOPCUA clientOpc = null;

            public WorkerRead(ClientOPCUA eclientOpc){
                clientOpc = eclientOpc;
            }

            public void runRead(){
                do{
                    lock (objLockRead){
                        try{
                            // listNode stays null until letOpc has run once.
                            if (clientOpc.listNode != null){
                                IList<object> valuesRead = new List<object>();
                                IList<ServiceResult> errors = new List<ServiceResult>();

                                List<NodeId> ll = new List<NodeId>();
                                List<System.Type> lt = new List<System.Type>();

                                // ll and lt are cleared and reused, so each request carries
                                // exactly one node and its expected type.
                                for (int i = 0; i < clientOpc.listNode.Count; i++){
                                    ll.Clear();
                                    lt.Clear();

                                    ll.Add(clientOpc.listNode[i]);
                                    lt.Add(clientOpc.listType[i]);

                                    // With sessionUA null this throws a NullReferenceException,
                                    // which the empty catch absorbs.
                                    clientOpc.sessionUA.ReadValues(ll, lt, out valuesRead, out errors);

                                    System.Threading.Thread.Sleep(100);
                                }
                            }
                        }catch (Exception){}
                    }//lock

                    Thread.Sleep(2000);
                }while (clientOpc.endthr);
            }//runRead
        }//WorkerRead

        //UA aux
        private class SecurityUA{
            /// <summary>
            /// Compared, as plain strings, with an endpoint's SecurityPolicyUri and its
            /// SecurityMode name.
            /// </summary>
            public string policyUa = "None";
            public string messageUa = "None";

            public SecurityUA() { }
        }

        private class NameSpace{
            /// <summary>
            /// extractNameSp fills these: ns with the part after "=" before ";", id with the first
            /// character after ";", and s with the part after the second "=".
            /// </summary>
            public string ns = "";
            public string s = "";
            public string id = "";

            public NameSpace() { }
        }

        /// <summary>
        /// Results of one letOpc cycle; any field left null means that part produced nothing.
        /// </summary>
        private class RespData {
            /// <summary>
            /// Index-aligned with groupIn; null when not connected, when no variables are
            /// configured, or when the server returned a different number of values.
            /// </summary>
            public DataValue[] dataValue = null;
            /// <summary>
            /// Index-aligned with nameMethod, which lists the method ids called in that cycle.
            /// </summary>
            public CallMethodResult[] resMethod = null;

            public List<string> nameMethod = null;
            public RespData() { }
        }

        /// <summary>
        /// Validates the configuration, creates a client certificate when none is found, builds the
        /// configured endpoint from bestEndpoint, opens the session with an anonymous or a
        /// user-name identity, and only then sets vConnected.
        /// </summary>
        private async Task CreateClient(){
            // Validation may load the application certificate from its store; the null check below
            // depends on this having run.
            await config.Validate(ApplicationType.Client);

            bool haveAppCertificate = config.SecurityConfiguration.ApplicationCertificate.Certificate != null;
            if (!haveAppCertificate){
                // Creates a self-signed certificate in the configured store, valid from one day
                // before now for 120 months, with the library's default key and hash sizes.
                X509Certificate2 certificate = CertificateFactory.CreateCertificate(
                    config.SecurityConfiguration.ApplicationCertificate.StoreType,
                    config.SecurityConfiguration.ApplicationCertificate.StorePath,
                    null,
                    config.ApplicationUri,
                    config.ApplicationName,
                    config.SecurityConfiguration.ApplicationCertificate.SubjectName,
                    null,
                    CertificateFactory.DefaultKeySize,
                    DateTime.UtcNow - TimeSpan.FromDays(1),
                    120,
                    CertificateFactory.DefaultHashSize,
                    false,
                    null,
                    null,
                    0
                );

                config.SecurityConfiguration.ApplicationCertificate.Certificate = certificate;
            }

            // Only a certificate found at the start supplies the application URI; a newly created
            // certificate was already built with config.ApplicationUri.
            if (haveAppCertificate){
                config.ApplicationUri = X509Utils.GetApplicationUriFromCertificate(config.SecurityConfiguration.ApplicationCertificate.Certificate);

                if (config.SecurityConfiguration.AutoAcceptUntrustedCertificates){
                    config.CertificateValidator.CertificateValidation += CertificateValidator_CertificateValidation;
                }
            }

            // The ConfiguredEndpoint copies the chosen endpoint's description, and its URL is then
            // forced back to endpointURI so the session connects to the address in the settings.
            confEndpoint = new ConfiguredEndpoint(bestEndpoint.Server, configuration);
            confEndpoint.Update(bestEndpoint);
            confEndpoint.EndpointUrl = endpointURI;

            //Task conn
            Uri endPointURL = confEndpoint.EndpointUrl;
            UriHostNameType uri = endPointURL.HostNameType;
            updateBeforeConnect = false;

            // An empty user gives an anonymous session named "TTSClient" with a 20000 ms session
            // timeout.
            if (userUA.Length == 0){
                sessionUA = await Session.Create(
                    config,
                    confEndpoint,
                    updateBeforeConnect,
                    "TTSClient",
                    20000,
                    new UserIdentity(new AnonymousIdentityToken()),
                    null
                );
            }else{
                UserIdentity userIdentity = new UserIdentity(userUA, passUA);

                //Recover all User Token Describe
                string policyId = "";
                // Picks the first token policy whose id is not "anonymous" in any case. Example
                // ids ["anonymous", "username_1"] give "username_1". If every policy is anonymous,
                // the last id is kept; an empty collection leaves the id "".
                UserTokenPolicyCollection userIdentityTokens = bestEndpoint.UserIdentityTokens;
                foreach (UserTokenPolicy userPo in userIdentityTokens){
                    policyId = userPo.PolicyId;

                    if (!(policyId.ToUpper().Equals("ANONYMOUS"))){
                        break;
                    }
                }

                userIdentity.PolicyId = policyId;

                sessionUA = await Session.Create(
                    config,
                    confEndpoint,
                    updateBeforeConnect,
                    "TTSClient",
                    20000,
                    userIdentity,
                    null
                );
            }                           

            // Reached only when Session.Create returns; an exception leaves vConnected unchanged.
            vConnected = true;
        }//createClient

        /// <summary>
        /// Accepts a server certificate only when its sole problem is BadCertificateUntrusted;
        /// every other error is still rejected.
        /// </summary>
        private void CertificateValidator_CertificateValidation(CertificateValidator validator, CertificateValidationEventArgs e){
            e.Accept = e.Error.StatusCode == StatusCodes.BadCertificateUntrusted;
        }
             

        /// <summary>
        /// Runs one read cycle through letOpc, turns the variable values and method outputs into
        /// FieldColumn entries in a single row list, numbers the row with row, and passes the
        /// result through util.manParmMachine.
        /// </summary>
        public ArrayList extractOPC(){
            ArrayList ret = new ArrayList();
            
            RespData respData = letOpc();
            DataValue[] respDataAt = respData.dataValue;
            CallMethodResult[] respDataMet = respData.resMethod;

            // Convert to parameter in DataValueAt or CallMethodResult of UA
            if (respDataAt != null || respDataMet != null){
                ArrayList rowAt = new ArrayList();

                if (respDataAt != null && respDataAt.Length > 0){
                    for (int i = 0; i < respDataAt.Length; i++){
                        FieldColumn col = new FieldColumn();

                        // With row 5 and type "Int32", the row field is "5|Int32"; index i lines
                        // up with groupIn because dataValue exists only when the server returned
                        // exactly groupIn.Count values.
                        col.row = row.ToString() + "|" + groutTypeIn[i];
                        col.nameField = groupIn[i];
                        // The whole DataValue is stored as text, not only its inner value.
                        col.objField = respDataAt[i].ToString();

                        rowAt.Add(col);
                    }
                }

                if (respDataMet!=null){
                    for (int j = 0; j < respDataMet.Length; j++){
                        CallMethodResult cmr = respDataMet[j];
                        // nameMethod[j] belongs to result j because letOpc builds both lists in
                        // the same order.
                        string nameMethod = respData.nameMethod[j];

                        int size = cmr.OutputArguments.Count;
                        for (int i = 0; i < size; i++){
                            Variant arArg = cmr.OutputArguments[i];

                            FieldColumn col = new FieldColumn();
                            // Output arguments carry their own type info, unlike variables, whose
                            // types come from the configuration.
                            col.row = row.ToString() + "|" + arArg.TypeInfo;
                            col.nameField = nameMethod;
                            col.objField = arArg.Value.ToString();

                            rowAt.Add(col);
                        }

                        // One log line is written per method result, with that method's status
                        // code.
                        recordLog = mach.type + " CallMethodResult = " + cmr.StatusCode.ToString();
                        if (flLog){
                            logSys.writelog(recordLog);
                        }else if (logSys.fl_consol){
                            Console.WriteLine(logSys.letDate() + recordLog);
                        }
                    }
                }

                // row advances only when the cycle produced at least one entry, so an empty cycle
                // reuses the same number.
                if (rowAt.Count>0){
                    ret.Add(rowAt);
                    row++;
                }
            }

            //manipulate data with variations
            ArrayList[] realRecord = util.manParmMachine(ret, recordDBpre, variation, jsConv, "OPCUAJS", row);
            ret = realRecord[0];
            recordDBpre = realRecord[1];

            return ret;
        }

        
        /// <summary>
        /// Rebuilds listNode and listType, and when connected reads every groupIn variable in one
        /// ReadValues call and calls every method without input arguments in one Call. Any
        /// exception closes the session and marks the client disconnected.
        /// </summary>
        private RespData letOpc(){
            RespData ret = new RespData();

            // The lists are replaced on every call, which also changes what the read thread walks.
            listNode = new List<NodeId>();
            listType = new List<System.Type>();

            DataValue[] dataVal = null;
            CallMethodResult [] resMet = null;

            //number of parms to read and exec
            int nIn = 0;
            int nIm = 0;

            // While disconnected both result arrays stay null and stmOPCUA is left as it is.
            if (vConnected) {
                //Read Operation - with Variables
                try{
                    nIn = groupIn.Count;

                    ReadValueId[] readTestValue = new ReadValueId[nIn];
                    for (int i = 0; i < nIn; i++){
                        string opc = groupIn[i];

                        // The string is converted to a NodeId through the library's implicit
                        // conversion, which parses node id text.
                        listNode.Add(opc);
                        string out_type = groutTypeIn[i];

                        // The expected CLR type comes from converting "0" with the configured
                        // type: "Int32" gives Int32, "Boolean" gives Boolean, and "Int32Array"
                        // gives int[]. A type string that matches no branch yields Variant.Null,
                        // whose null Value makes GetType throw and sends the cycle to the catch.
                        Variant varEx = extractVariant(out_type, "0");
                        listType.Add(varEx.Value.GetType());
                    }

                    //----------------------------------
                    // Read blocks of values
                    if (listNode.Count>0){
                        IList<object> valuesRead = new List<object>();
                        IList<ServiceResult> errors = new List<ServiceResult>();

                        sessionUA.ReadValues(listNode, listType, out valuesRead, out errors);

                        // A count mismatch drops all variable values for this cycle instead of
                        // pairing them by guesswork.
                        if (nIn != valuesRead.Count){
                            dataVal = null;
                        }else{
                            dataVal = new DataValue[nIn];
                            for (int i = 0; i < nIn; i++){
                                dataVal[i] = new DataValue(new Variant(valuesRead[i]));
                            }
                        }

                        //refers to the general conm
                        recordLog = mach.type + " ReadServiceResult = ";
                        foreach (object varRead in errors){
                            recordLog += ("|" + varRead);
                        }

                        if (flLog){
                            logSys.writelog(recordLog);
                        }else if (logSys.fl_consol){
                            Console.WriteLine(logSys.letDate() + recordLog);
                        }
                    }//if(listNode.Count>0)

                    //------------------------------ 
                    // Call Methods
                    List<CallMethodRequest> listCmr = new List<CallMethodRequest>();
                    ret.nameMethod = new List<string>();

                    foreach (MethodUA methodUA in groupMethod){
                        if (methodUA.inpArguments.Count == 0){
                            ret.nameMethod.Add(methodUA.method);

                            CallMethodRequest cmr = new CallMethodRequest();

                            NodeId objectId = new NodeId(methodUA.objMethod);
                            NodeId methodId = new NodeId(methodUA.method);

                            cmr.ObjectId = objectId;
                            cmr.MethodId = methodId;
                            cmr.InputArguments = new VariantCollection(new Variant[0]);

                            listCmr.Add(cmr);
                        }
                    }//foreach

                    //----------------------------------
                    //Call or not Call
                    nIm = listCmr.Count;
                    if (nIm > 0){
                        CallMethodRequestCollection methodToCall = new CallMethodRequestCollection();
                        foreach (CallMethodRequest cmr in listCmr){
                            methodToCall.Add(cmr);
                        }

                        //realiza a chamada
                        CallMethodResultCollection results = new CallMethodResultCollection();
                        DiagnosticInfoCollection diagInfos = new DiagnosticInfoCollection();
                        // The 30000 ms timeout stays on the session for every later request.
                        sessionUA.OperationTimeout = 30000;

                        ResponseHeader resHeader = sessionUA.Call(null, methodToCall, out results, out diagInfos);

                        // As with reads, a result count that differs from the request count
                        // discards all method results.
                        if (nIm != results.Count){
                            resMet = null;
                        }else{
                            resMet = new CallMethodResult[nIm];
                            for (int i = 0; i < nIm; i++){
                                resMet[i] = results[i];
                            }
                        }

                        //refers to the general conm
                        recordLog = mach.type + " CallServiceResult = " + resHeader.ServiceResult.ToString();
                        if (flLog){
                            logSys.writelog(recordLog);
                        }else if (logSys.fl_consol){
                            Console.WriteLine(logSys.letDate() + recordLog);
                        }
                    }

                    // Reached only when reads and calls finish without an exception.
                    stmOPCUA = 0;//connected
                }catch (Exception x) {
                    if (logSys.fl_consol){
                        Console.WriteLine(x.Message);
                    }

                    //desconectado
                    try{
                        // Close failures are ignored so that the reset below always happens; the
                        // session thread then builds a new session.
                        sessionUA.Close();
                    }catch (Exception){}

                    sessionUA = null;
                    vConnected = false;
                    stmOPCUA = 1;//disconnected            
                }
            }
            
            ret.dataValue = dataVal;
            ret.resMethod = resMet;

            return ret;            
        }//letOpc

        // write data to OPCUA
        public bool putOPC<OBJ>(string range, List<OBJ> outMach) {
            bool ret = false;

            try{
                OBJ obj = outMach[0];
                string strType = obj.GetType().ToString();

                if (strType.IndexOf("FieldColumn")!=-1){
                    List<FieldColumn> outVar = (List<FieldColumn>)Convert.ChangeType(outMach, typeof(List<OBJ>));

                    ret = putOPCVar(outVar);
                }else if (strType.IndexOf("MethodUA")!=-1){
                    List<MethodUA> outMet = (List<MethodUA>)Convert.ChangeType(outMach, typeof(List<OBJ>));

                    ret = putOPCMethod(outMet);
                }
            }catch (Exception exc){
                if (logSys.fl_consol){
                    Console.WriteLine(exc.Message);
                }
                return false;
            }

            return ret;
        }

        /// <summary>
        /// Each FieldColumn names a node in nameField and carries its value text in objField. Only
        /// nodes listed in groupOut whose names pass extractNameSp are written, using the
        /// configured type, all in one Write request. Returns true only when that request's service
        /// result is good.
        /// </summary>
        public bool putOPCVar(List<FieldColumn> outMach) {
            // Write data to OPCUA
            try {
                int size = outMach.Count;

                WriteValueCollection valuesToWrite = new WriteValueCollection();
                for (int i = 0; i < size; i++) {
                    string nsOPC = "";
                    string sOPC = "";
                    string typeOut = "";

                    FieldColumn pc = outMach[i];
                    nsOPC = pc.nameField;
                    // A non-string objField throws on this cast, and the method returns false.
                    sOPC = (string)pc.objField;

                    //determinated the type to write
                    for (int j = 0; j < groupOut.Count; j++) {
                        if (groupOut[j].Equals(nsOPC)) {
                            // The name must look like "ns=2;s=Speed"; a name without ";" and "=",
                            // such as "i=85", is skipped without an error.
                            if (extractNameSp(nsOPC)){
                                typeOut = groutTypeOut[j];

                                Variant var2Write = extractVariant(typeOut, sOPC);
                                WriteValue valWrrite = new WriteValue();

                                valWrrite.NodeId = nsOPC;
                                valWrrite.Value = new DataValue(var2Write);
                                valWrrite.AttributeId = Attributes.Value;

                                valuesToWrite.Add(valWrrite);
                                break;
                            }
                        }
                    }
                }

                // When nothing matched, the method returns false without contacting the server.
                if (valuesToWrite.Count>0){
                    StatusCodeCollection resultsWrite = new StatusCodeCollection();
                    DiagnosticInfoCollection diagnosticInfoWrit = new DiagnosticInfoCollection();
                    ResponseHeader responseHeaderWrit = sessionUA.Write(null, valuesToWrite, out resultsWrite, out diagnosticInfoWrit);

                    // Only the response header's service result is checked; the per-value codes in
                    // resultsWrite do not affect the return value.
                    StatusCode statusWrite = responseHeaderWrit.ServiceResult;
                    //refers to the general conm
                    recordLog = mach.type + " WriteServiceResult = " + statusWrite.ToString();
                    if (flLog){
                        logSys.writelog(recordLog);
                    }else if (logSys.fl_consol){
                        Console.WriteLine(logSys.letDate() + recordLog);
                    }

                    if (StatusCode.IsGood(statusWrite.Code)) {
                        return true;
                    }
                }
            }catch (Exception x) {
                if(logSys.fl_consol){
                    Console.WriteLine(x.Message);
                }
            }

            return false;
        }//putOPCVar

        /// <summary>
        /// Builds one call request per MethodUA, converting each input argument from its type
        /// string and value text, sends them all in one Call, and gathers every output argument
        /// into a single list stored in methodDB.
        /// </summary>
        public bool putOPCMethod(List<MethodUA> outMach) {
            try {
                // references the request of the type of method
                methodDB.Clear();
                List<CallMethodRequest> listCmr = new List<CallMethodRequest>();
                List<string> listMethod = new List<string>();

                foreach (MethodUA methodUA in outMach){
                    // listMethod runs parallel to the requests, so output i can be named after
                    // method i.
                    listMethod.Add(methodUA.method);

                    CallMethodRequest cmr = new CallMethodRequest();

                    NodeId objectId = new NodeId(methodUA.objMethod);
                    NodeId methodId = new NodeId(methodUA.method);

                    cmr.ObjectId = objectId;
                    cmr.MethodId = methodId;

                    List<FieldColumn> lArg = methodUA.inpArguments;
                    Variant[] varargs = new Variant[lArg.Count];
                    // Argument i uses row as its type and objField as its value text: row "Int32"
                    // with objField "7" becomes an Int32 variant holding 7.
                    for (int i = 0; i< lArg.Count; i++){
                        FieldColumn pcArg = lArg[i];
                        string row = pcArg.row;
                        string objArg = (string)pcArg.objField;

                        varargs[i] = extractVariant(row, objArg);
                    }

                    cmr.InputArguments = new VariantCollection(varargs);

                    listCmr.Add(cmr);
                }

                //Call or not Call
                int nIm = listCmr.Count;
                // An empty list sends no request and returns false.
                if (nIm > 0){
                    CallMethodResult[] resMet = null;

                    CallMethodRequestCollection methodToCall = new CallMethodRequestCollection();
                    foreach (CallMethodRequest cmr in listCmr){
                        methodToCall.Add(cmr);
                    }

                    //effect the call
                    CallMethodResultCollection results = new CallMethodResultCollection();
                    DiagnosticInfoCollection diagInfos = new DiagnosticInfoCollection();
                    sessionUA.OperationTimeout = 30000;

                    ResponseHeader resHeader = sessionUA.Call(null, methodToCall, out results, out diagInfos);

                    // A result count that differs from the request count drops all outputs, but
                    // the method still returns true.
                    if (nIm != results.Count){
                        resMet = null;
                    }else{
                        resMet = new CallMethodResult[nIm];
                        for (int i = 0; i < nIm; i++){
                            resMet[i] = results[i];
                        }
                    }

                    //refers to the general conm
                    recordLog = mach.type + " CallServiceResult = " + resHeader.ServiceResult.ToString();
                    if (flLog){
                        logSys.writelog(recordLog);
                    }else if (logSys.fl_consol){
                        Console.WriteLine(logSys.letDate() + recordLog);
                    }

                    //Get the results of the execution with the same order of the input
                    List<FieldColumn> lreturn = new List<FieldColumn>();
                    if (resMet != null){
                        for (int i = 0; i < resMet.Length; i++){
                            VariantCollection result = resMet[i].OutputArguments;
                            string nameMethod = listMethod[i];
                            
                            if (result != null){
                                for (int j = 0; j < result.Count; j++){
                                    Variant var = result[j];

                                    FieldColumn pcArg = new FieldColumn();
                                    // The record-number part before "|" is empty here, unlike the
                                    // rows extractOPC builds.
                                    pcArg.row = "" + "|" + var.TypeInfo;
                                    pcArg.nameField = nameMethod;
                                    pcArg.objField = var.Value.ToString();

                                    lreturn.Add(pcArg);
                                }
                            }

                            recordLog = mach.type + " CallMethodResult = " + resMet[i].StatusCode.ToString();
                            if (flLog){
                                logSys.writelog(recordLog);
                            }else if (logSys.fl_consol){
                                Console.WriteLine(logSys.letDate() + recordLog);
                            }
                        }
                    }

                    // All outputs of this call form one list, which is added only when at least
                    // one output exists.
                    if (lreturn.Count>0){
                        methodDB.Add(lreturn);
                    }

                    // True means the Call returned; the individual method status codes are only
                    // logged.
                    return true;
                }
            }catch (Exception x) {
                if(logSys.fl_consol){
                    Console.WriteLine(x.Message);
                }
            }

            return false;
        }//putOPCMethod

        /// <summary>
        /// Returns the live list, which the next putOPCMethod call clears and refills.
        /// </summary>
        public List<List<FieldColumn>> getMethodDB() {
            return methodDB;
        }


        //Extract the parameters that compose the Name Space
        private bool extractNameSp(string nameSP) {
            // Splits at the first ";" and the first "=" in each half: "ns=2;s=Speed" gives ns "2",
            // id "s", s "Speed". Returns true only when there is a ";" with an "=" before it; a
            // second half without "=" is kept whole in s.
            nameSpace = new NameSpace();
            try{
                int pos = nameSP.IndexOf(";");
                if (pos != -1){
                    string nsp = nameSP.Substring(0, pos);
                    string idx = nameSP.Substring(pos + 1);

                    // An empty second half, as in "ns=2;", makes this Substring throw; the
                    // exception is logged and the method returns false.
                    nameSpace.id = idx.Substring(0, 1);

                    pos = nsp.IndexOf("=");
                    if (pos != -1) {
                        nsp = nsp.Substring(pos + 1);
                        pos = idx.IndexOf("=");
                        if (pos != -1) {
                            idx = idx.Substring(pos + 1);
                        }

                        nameSpace.ns = nsp;
                        nameSpace.s = idx;

                        return true;
                    }
                }
            }catch (Exception x) {
                if(logSys.fl_consol){
                    Console.WriteLine(x.Message);
                }
            }

            return false;
        }

        // type and value, arrays as val|val|val
        private Variant extractVariant(string typeout, string value){
            // Type names are matched as substrings in a fixed order, and the order matters:
            // ByteString comes before Byte, UInt16 before Int16, UInt32 before Int32, and String
            // last, because the earlier names contain the later ones. Array values are split at
            // "|" and trimmed: "Int32Array" with "1| 2|3" gives int[] {1, 2, 3}.
            isArray = typeout.IndexOf("Array") != -1;
            int size = 0;

            List<string> arrayStr = new List<string>();
            if (isArray){
                string value2 = value;
                int pos;

                while ((pos = value2.IndexOf("|")) != -1){
                    string value3 = value2.Substring(0, pos).Trim();
                    arrayStr.Add(value3);

                    value2 = value2.Substring((pos + 1));
                    pos++;
                }

                // A trailing "|" adds no empty element, so "1|2|" gives two elements; an empty
                // piece in the middle stays "" and makes numeric conversions throw.
                if (value2.Length > 0){
                    arrayStr.Add(value2.Trim());
                }

                size = arrayStr.Count;
            }

            // Returned unchanged when the type string matches no branch.
            Variant varEx = Variant.Null;
            if (typeout.IndexOf("Boolean") != -1){
                // An array type with an empty value has size 0 and falls back to converting the
                // whole value as a scalar.
                if (isArray && (size > 0)){
                    bool[] value2 = new bool[size];

                    for (int i = 0; i < size; i++){
                        string value3 = arrayStr[i];
                        // "true" in any case or "1" gives true; any other text gives false.
                        value2[i] = value3.ToUpper().Equals("TRUE") || value3.Equals("1");
                    }

                    varEx = new Variant(value2);
                }else{
                    varEx = new Variant(value.ToUpper().Equals("TRUE") || value.Equals("1"));
                }
            }
            else if (typeout.IndexOf("ByteString") != -1){
                // Each string becomes one row of a 2-D array whose width is the length of the
                // first string. Shorter strings leave zero bytes at the end, a longer string
                // throws IndexOutOfRangeException, and an empty list throws on arrayStr[0].
                if (isArray){
                    byte[,] value2 = new byte[size, arrayStr[0].Length];

                    for (int i = 0; i < size; i++){
                        string value3 = arrayStr[i];
                        byte[] value4 = Encoding.ASCII.GetBytes(value3);

                        for (int j = 0; j < value4.Length; j++){
                            value2[i, j] = value4[j];
                        }
                    }

                    varEx = new Variant(value2);
                }else{
                    // Each character becomes one ASCII byte.
                    byte[] value2 = Encoding.ASCII.GetBytes(value);
                    varEx = new Variant(value2);
                }
            }
            else if (typeout.IndexOf("Byte") != -1){
                if (isArray && size > 0){
                    byte[] value2 = new byte[size];

                    for (int i = 0; i < size; i++){
                        string value3 = arrayStr[i];
                        // Values outside 0 to 255, such as "256", throw OverflowException, and the
                        // caller's catch handles it.
                        value2[i] = Convert.ToByte(value3);
                    }

                    varEx = new Variant(value2);
                }else{
                    varEx = new Variant(Convert.ToByte(value));
                }
            }
            else if (typeout.IndexOf("UInt16") != -1){
                if (isArray && size > 0){
                    ushort[] value2 = new ushort[size];

                    for (int i = 0; i < size; i++){
                        string value3 = arrayStr[i];
                        value2[i] = Convert.ToUInt16(value3);
                    }

                    varEx = new Variant(value2);
                }else{
                    varEx = new Variant(Convert.ToUInt16(value));
                }
            }
            else if (typeout.IndexOf("Int16") != -1){
                if (isArray && size > 0){
                    short[] value2 = new short[size];

                    for (int i = 0; i < size; i++){
                        string value3 = arrayStr[i];
                        value2[i] = Convert.ToInt16(value3);
                    }

                    varEx = new Variant(value2);
                }else{
                    varEx = new Variant(Convert.ToInt16(value));
                }
            }
            else if (typeout.IndexOf("UInt32") != -1){
                if (isArray && size > 0){
                    uint[] value2 = new uint[size];

                    for (int i = 0; i < size; i++){
                        string value3 = arrayStr[i];
                        value2[i] = Convert.ToUInt32(value3);
                    }

                    varEx = new Variant(value2);
                }else{
                    varEx = new Variant(Convert.ToUInt32(value));
                }
            }
            else if (typeout.IndexOf("Int32") != -1){
                if (isArray && size > 0){
                    int[] value2 = new int[size];

                    for (int i = 0; i < size; i++){
                        string value3 = arrayStr[i];
                        value2[i] = Convert.ToInt32(value3);
                    }

                    varEx = new Variant(value2);
                }else{
                    varEx = new Variant(Convert.ToInt32(value));
                }
            }
            else if (typeout.IndexOf("Double") != -1){
                if (isArray && size > 0){
                    double[] value2 = new double[size];

                    for (int i = 0; i < size; i++){
                        string value3 = arrayStr[i];
                        value2[i] = Convert.ToDouble(value3);
                    }

                    varEx = new Variant(value2);
                }else{
                    varEx = new Variant(Convert.ToDouble(value));
                }
            }
            else if (typeout.IndexOf("Float") != -1){
                if (isArray && size > 0){
                    float[] value2 = new float[size];

                    for (int i = 0; i < size; i++){
                        string value3 = arrayStr[i];
                        value2[i] = float.Parse(value3);
                    }

                    varEx = new Variant(value2);
                }else{
                    varEx = new Variant(float.Parse(value));
                }
            }
            else if (typeout.IndexOf("String") != -1){
                if (isArray && size > 0){
                    string[] value2 = new string[size];

                    for (int i = 0; i < size; i++){
                        string value3 = arrayStr[i];
                        value2[i] = value3.ToString();
                    }

                    varEx = new Variant(value2);
                }else{
                    varEx = new Variant(value.ToString());
                }
            }

            return varEx;
        }

        private static void OnNotification(MonitoredItem item, MonitoredItemNotificationEventArgs e){
            foreach (DataValue value in item.DequeueValues()){
            }
        }

        /// <summary>
        /// Replaces "localhost" in each endpoint URL and each discovery URL with the host of the
        /// configured URI, so endpoints that a server reports as local point back at that server.
        /// </summary>
        private void ReplaceLocalHostWithRemoteHost(EndpointDescriptionCollection endpoints, Uri discoveryUrl){
            foreach (EndpointDescription endpoint in endpoints){
                endpoint.EndpointUrl = Utils.ReplaceLocalhost(endpoint.EndpointUrl, discoveryUrl.DnsSafeHost);

                var uris = new StringCollection();
                foreach (var uri in endpoint.Server.DiscoveryUrls){
                    uris.Add(Utils.ReplaceLocalhost(uri, discoveryUrl.DnsSafeHost));
                }

                endpoint.Server.DiscoveryUrls = uris;
            }
        }

        /// <summary>
        /// Returns the live list the constructor built, not a copy.
        /// </summary>
        public List<MethodUA> getGroupMethod() {
            return groupMethod;
        }

        /// <summary>
        /// Returns the first descriptor whose method id matches, or null; a method declared without
        /// an Object row has the same text for its object id and method id.
        /// </summary>
        public MethodUA getGroupMethod(string methodID) {
            MethodUA ret = null;

            foreach (MethodUA methodUA in groupMethod) {
                if (methodUA.method.Equals(methodID)) {
                    ret = methodUA;
                    break;
                }
            }

            return ret;
        }

        public ArrayList getTypeStructure(string nameSp) {
            return null;
        }

        /// <summary>
        /// 0 after a letOpc cycle finished without an exception, 1 before the first session and
        /// after any dropped session.
        /// </summary>
        public int stateOPC() {
            return stmOPCUA;
        }

        /// <summary>
        /// The method-level lock serialises calls on this instance. parm[0] sets variation and
        /// parm[1] sets jsConv; an array of length 1 sets variation before the index error returns
        /// false, and a null array returns false.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool setOPCUA(bool[] parm) {
            try{
                variation = parm[0];
                jsConv = parm[1];
            }catch (Exception){
                return false;
            }

            return true;
        }

        public void killer() {
            // the discovery and session threads stop even when no session was made or its close fails
            endthr = false;
            // The loops see the cleared flags only after their current pause, and the threads are
            // not joined here.
            endthrD = false;
            if (sessionUA != null) {
                try{
                    // If Close throws, sessionUA and vConnected keep their values and the error is
                    // only printed.
                    sessionUA.Close();

                    sessionUA = null;
                    vConnected = false;
                    stmOPCUA = 1;//disconnected
                }catch (Exception x) {
                    if(logSys.fl_consol){
                        Console.WriteLine(x.Message);
                    }
                }
            }
        }
    }//ClientOPCUA
}
