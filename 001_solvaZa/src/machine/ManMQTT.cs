/*
 * Runs an MQTT client for one machine connection over a TCP socket, building each packet byte by
 * byte and reading broker replies as hex text, two characters per byte. The constructor splits the
 * broker address, takes subscribe and publish topics from the machine's OPC table, opens the
 * socket and starts a timer thread and a read thread. When the socket reports a connection through
 * conSock, the read thread sends CONNECT, waits for CONNACK, then subscribes to each topic in turn
 * before going idle. Values queued by putMQTT are published from the idle state, and QoS 1
 * messages from the broker are acknowledged and queued under lockObj for extractMQTT to drain. The
 * session state in sesMQTT, the manMQTT dispatch code and the byteSend buffer are shared by these
 * paths.
 */
using solvaZa.machine.connMachine;
using solvaZa.objectTTS;
using solvaZa.objectTTS.DB;
using solvaZa.objectTTS.OPC;
using solvaZa.objectTTS.Util;
using solvaZa.socketIP;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace solvaZa.machine
{
    public class ManMQTT
    {
        /// <summary>
        /// Connection settings of the machine; the constructor reads conn.ipBroker, conn.user and
        /// conn.password from it, and type names the threads and feeds the client identifier.
        /// </summary>
        private ConnMachine<MqttParm> machconn = null;
        private Ttsman man = null;
        /// <summary>
        /// IP of networok adapter
        /// </summary>
        public static string localIP = "";
        /// <summary>
        /// Keep-alive interval announced in CONNECT; headConnect writes it as the low byte of the
        /// two-byte field after a zero high byte, so it must stay within 0 to 255.
        /// </summary>
        private const int KEEPALIV = 60;
        /// <summary>
        /// Loaded into the keep-alive timer by buildReq after every sent packet; when that timer
        /// runs out the timer thread raises flMQTTping and the read thread then sends a PINGREQ.
        /// </summary>
        private const int KEEPALIVTI = 48;
        /// <summary>
        /// Loaded into the reply timer by buildReq; if no matching reply stops that timer before it
        /// runs out, the timer thread calls kilTCP and the socket is reset.
        /// </summary>
        private const int MQTTCONNTI = 10;
        /// <summary>
        /// Values of sesMQTT.stateMQtt: MQTTWAIT is idle, the request states tell mqttRequest which
        /// packet to build, and MQTTCONNACK, MQTTSUBACK and MQTTPUBRQACK tell mqttResponse which
        /// reply to expect; MQTTTPINGREQ serves both roles.
        /// </summary>
        private const int MQTTWAIT = 0;
        private const int MQTTCONNECT = 1;
        private const int MQTTCONNACK = 2;
        private const int MQTTTOPICPUB = 3;
        private const int MQTTTPINGREQ = 4;
        private const int MQTTPUBREC = 5;
        private const int MQTTPUBREL = 6;
        private const int MQTTPUBCOMP = 7;
        private const int MQTTTOPICSUB = 8;
        private const int MQTTSUBACK = 9;
        private const int MQTTPUBACK = 10;
        private const int MQTTPUBRQACK = 11;
        /// <summary>
        /// Value returned by stateMQTT: set to MQTTWAIT (0) when the socket reports a connection
        /// and to MQTTCONNECT (1) at start and on disconnection, whether or not CONNACK has
        /// arrived.
        /// </summary>
        private int mqttState;
        /// <summary>
        /// Dispatch code for the read thread: 0 polls the socket, 1 hands sesMQTT.response to
        /// mqttResponse, 2 has mqttRequest send the packet for the current stateMQtt; handlers set
        /// it to 2 to chain their next packet at once.
        /// </summary>
        private int manMQTT;
        /// <summary>
        /// thread of establish TLS connection
        /// </summary>
        private TLSThreand thTLS;
        /// <summary>
        /// thread of reading data from broker
        /// </summary>
        private ReadThreand tHRead;
        /// <summary>
        /// Thread of MQTT protocol
        /// </summary>
        private MQTTThreand tHMqtt;
        /// <summary>
        /// frame of MQTT protocol
        /// </summary>
        public class Framemqtt
        {
            /// <summary>
            /// Packet type byte and remaining length; buildReq writes the first as is and the
            /// second through encodeLength, so length must equal the byte count the body method
            /// appends.
            /// </summary>
            public Fixedheader fixedHead = new Fixedheader();
            /// <summary>
            /// Name of the public parameterless VarHeader method that buildReq invokes by
            /// reflection to append the packet body; null sends the fixed header alone, as for
            /// PINGREQ. Renaming one of those methods breaks this lookup without a compile error.
            /// </summary>
            public string varHeaderMethod = "";
            public VarHeader varHeader = null;
            public int packetId;
            public string pMessage;
        }
        /// <summary>
        /// typeFlag values set in mqttRequest are 0x10 CONNECT, 0x82 SUBSCRIBE, 0xC0 PINGREQ, 0x32
        /// PUBLISH with QoS 1 and 0x40 PUBACK.
        /// </summary>
        public class Fixedheader
        {
            public int typeFlag;
            public int length;
        }
        /// <summary>
        /// Appends packet bodies to the owning ManMQTT's byteSend after the fixed header; each
        /// method reads the owner's current state (credentials, packet identifiers, subscription
        /// index, tempSend), so it must run inside buildReq after that state is set.
        /// </summary>
        public class VarHeader
        {
            private const int LUNPRON = 4;
            private const int LUNCLID = 10;
            /// <summary>
            /// Protocol name as an MQTT string: a two-byte length of 4 followed by the four
            /// letters.
            /// </summary>
            char[] protName = { (char)0, (char)LUNPRON, 'M', 'Q', 'T', 'T' };
            /// <summary>
            /// The first two entries are the length prefix of the client identifier, announcing 20
            /// bytes; these ten letters are its start and headConnect appends the rest from the
            /// normBin text of the machine type, so the prefix and the 32 in mqttRequest rely on
            /// that text being ten bytes.
            /// </summary>
            char[] clientID = { (char)0, (char)20, 'M', 'Q', 'T', 'T', 'p', 'h', 's', 'n', 'e', 't' };
            ManMQTT manMQTT = null;
            public VarHeader(ManMQTT manMQTT)
            {
                this.manMQTT = manMQTT;
            }
            /// <summary>
            /// Build variable head for connect packet
            /// </summary>
            public void headConnect()
            {
                // Byte order follows the CONNECT variable header: protocol name, level 4 (LUNPRON
                // doubles as the level), connect flags, two keep-alive bytes, then the payload of
                // client identifier, user name and password. With the 22-byte client identifier
                // this gives the 32 bytes mqttRequest counts before credentials.
                for (int p = 0; p < protName.Length; p++)
                {
                    manMQTT.byteSend.Add((byte)protName[p]);
                }
                manMQTT.byteSend.Add((byte)LUNPRON);
                // QoS flags of the last broker PUBLISH are cleared for the new session.
                manMQTT.sesMQTT.stateQoS = 0;
                // Flags start at 2 (clean session); bit 128 marks a user name and bit 64 a
                // password. Example: user and password both set give 0xC2, neither gives 0x02.
                byte bufCon = 2;
                int lenUser = manMQTT.userMQTT.Length;
                if (lenUser > 0)
                {
                    bufCon |= 128;
                }
                int lenPass = manMQTT.passMQTT.Length;
                if (lenPass > 0)
                {
                    bufCon |= 64;
                }
                manMQTT.byteSend.Add(bufCon);
                manMQTT.byteSend.Add((byte)0);
                manMQTT.byteSend.Add((byte)KEEPALIV);
                for (int k = 0; k < clientID.Length; k++)
                {
                    manMQTT.byteSend.Add((byte)clientID[k]);
                }
                byte[] bytes = System.Text.Encoding.ASCII.GetBytes(manMQTT.util.normBin(manMQTT.machconn.type, LUNCLID));
                for (int k = 0; k < bytes.Length; k++)
                {
                    manMQTT.byteSend.Add(bytes[k]);
                }
                if (lenUser > 0)
                {
                    // The length goes out high byte first; for a 300-character user name that is
                    // 0x01 then 0x2C. ASCII encoding gives one byte per ASCII character, which
                    // keeps the count in line with Length.
                    byte bufLenU = (byte)(lenUser & 0x00ff);
                    byte bufLenUS = (byte)(lenUser >> 8 & 0x00ff);
                    manMQTT.byteSend.Add(bufLenUS);
                    manMQTT.byteSend.Add(bufLenU);
                    byte[] bytesu = System.Text.Encoding.ASCII.GetBytes(manMQTT.userMQTT);
                    for (int k = 0; k < bytesu.Length; k++)
                    {
                        manMQTT.byteSend.Add(bytesu[k]);
                    }
                }
                if (lenPass > 0)
                {
                    // The password uses the same layout as the user name and follows it.
                    byte bufLenP = (byte)(lenPass & 0x00ff);
                    byte bufLenPS = (byte)(lenPass >> 8 & 0x00ff);
                    manMQTT.byteSend.Add(bufLenPS);
                    manMQTT.byteSend.Add(bufLenP);
                    byte[] bytesp = System.Text.Encoding.ASCII.GetBytes(manMQTT.passMQTT);
                    for (int k = 0; k < bytesp.Length; k++)
                    {
                        manMQTT.byteSend.Add(bytesp[k]);
                    }
                }
            }
            /// <summary>
            /// Build variable head for subscription
            /// </summary>
            public void subMessage()
            {
                // Body: packet identifier (packetID, high byte first), topic length, topic bytes
                // and the requested QoS byte 1, which makes up the 4 + topic.Length + 1 that
                // mqttRequest declares. Example: packetID 1000 goes out as 0x03 0xE8.
                manMQTT.byteSend.Add((byte)(manMQTT.packetID / 256));
                manMQTT.byteSend.Add((byte)(manMQTT.packetID));
                // indSub selects the topic; mqttRequest checks it against the list size before
                // this runs.
                int buflen = manMQTT.sesMQTT.subscription[manMQTT.sesMQTT.indSub].Length;
                manMQTT.byteSend.Add((byte)(buflen / 256));
                manMQTT.byteSend.Add((byte)(buflen));
                byte[] bytess = System.Text.Encoding.ASCII.GetBytes(manMQTT.sesMQTT.subscription[manMQTT.sesMQTT.indSub]);
                for (int j = 0; j < bytess.Length; j++)
                {
                    manMQTT.byteSend.Add(bytess[j]);
                }
                manMQTT.byteSend.Add((byte)0x01);
            }
            /// <summary>
            /// building var head for answer accept
            /// </summary>
            public void idResponse()
            {
                // PUBACK body: the identifier read from the broker's PUBLISH in broRequest, high
                // byte first.
                manMQTT.byteSend.Add((byte)(manMQTT.broPacketID / 256));
                manMQTT.byteSend.Add((byte)(manMQTT.broPacketID));
            }
            /// <summary>
            /// building var header for publication
            /// </summary>
            public void pubMessage()
            {
                // tempSend is filled by buildPub, which also sets the fixed-header length to its
                // count.
                for (int k = 0; k < manMQTT.tempSend.Count(); k++)
                {
                    manMQTT.byteSend.Add(manMQTT.tempSend[k]);
                }
            }
        }
        /// <summary>
        /// Per-connection session state shared by the timer thread, the read thread and the request
        /// and response handlers.
        /// </summary>
        public class Sesmqtt
        {
            /// <summary>
            /// Restarted by every sent packet; its expiry requests a PINGREQ.
            /// </summary>
            public TimeOut keepAlive = new TimeOut();

            /// <summary>
            /// Reply timer, restarted by every sent packet and stopped when an expected reply
            /// matches; its expiry resets the socket.
            /// </summary>
            public TimeOut tiConnect = new TimeOut();

            /// <summary>
            /// Topic filters from OPC rows of type Subscribe, sent one per SUBSCRIBE in list order.
            /// </summary>
            public List<string> subscription = new List<string>();

            /// <summary>
            /// Topic patterns from OPC rows of type Publish; putMQTT queues only values whose names
            /// match one of them.
            /// </summary>
            public List<string> publish = new List<string>();

            /// <summary>
            /// Flags of the last broker PUBLISH masked with 0x06, keeping the QoS bits in place;
            /// broRequest shifts it right by one to get the level.
            /// </summary>
            public int stateQoS;

            public int stateMQtt;

            /// <summary>
            /// Compared against publish.Count before a PUBLISH is built and reset to 0 when it is
            /// not below it.
            /// </summary>
            public int indTopic;

            /// <summary>
            /// Index of the next subscription; advanced after each matching SUBACK and reset to 0
            /// once all are sent.
            /// </summary>
            public int indSub;

            /// <summary>
            /// Character position in response, advanced two characters per byte while broRequest
            /// parses.
            /// </summary>
            public int punRSP;

            /// <summary>
            /// lenTopic counts bytes, while pTopic and pMessage hold hex text, two characters per
            /// byte.
            /// </summary>
            public int lenTopic;

            public string pTopic;

            /// <summary>
            /// Remaining length minus the topic and four bytes for the topic length field and
            /// packet identifier; a 9-byte remaining length with a 3-byte topic gives 2.
            /// </summary>
            public int lenMessage;

            public string pMessage;

            /// <summary>
            /// Latest data read from the socket, as hex text; buildReq clears it before each send.
            /// </summary>
            public string response;

            /// <summary>
            /// Set when CONNACK is accepted and cleared by initMQTT.
            /// </summary>
            public bool flMQTTcon;

            /// <summary>
            /// Raised by the timer thread when keepAlive runs out and consumed by the read thread,
            /// which sends a PINGREQ once idle.
            /// </summary>
            public bool flMQTTping;
        }
        private Framemqtt frameMQTT;
        private Sesmqtt sesMQTT;
        /// <summary>
        /// Received messages as FieldColumn entries; broRequest writes them and extractMQTT drains
        /// them, both under lockObj.
        /// </summary>
        private Collection<object> bufSubscribe = null;
        private HandBuf<object> hbufSubscribe = null;
        /// <summary>
        /// Outgoing values queued by putMQTT and taken one at a time by the read thread while the
        /// session is idle.
        /// </summary>
        private Collection<object> bufPublish = null;
        private HandBuf<object> hbufPublish = null;
        private object lockObj = null;
        /// <summary>
        /// Running row number given to each returned subscription value; it keeps counting across
        /// calls and is never reset here.
        /// </summary>
        private int row = 0;
        /// <summary>
        /// Topic and text of the publication being sent, taken from hbufPublish by the read thread
        /// and read by buildPub.
        /// </summary>
        private string topicPublish;
        private string messPublish;
        private string ipBroker = "";
        private int portMQTT = 0;
        private string userMQTT = "";
        private string passMQTT = "";
        private string keystore = "";
        /// <summary>
        /// Identifier of our SUBSCRIBE and PUBLISH packets; CONNECT sets it to 1000 and each
        /// matching SUBACK or PUBACK adds one, so the next packet carries a new value.
        /// </summary>
        private int packetID = 0;
        /// <summary>
        /// Identifier of the last broker PUBLISH, echoed back in PUBACK.
        /// </summary>
        private int broPacketID = 0;
        /// <summary>
        /// The state that awaited the broker's reply to our own packet when a broker PUBLISH came
        /// in; the session returns to it once the PUBLISH is handled.
        /// </summary>
        private int statePend = MQTTWAIT;
        private SocketTCP<ManMQTT> socketClient = null;
        private bool isConClient = false;
        private byte[] bufSend = null;
        /// <summary>
        /// Bytes of the packet being built; buildReq replaces it for each packet, then encodeLength
        /// and the VarHeader method append to it in that order.
        /// </summary>
        private List<byte> byteSend = null;
        /// <summary>
        /// Publish body built by buildPub before buildReq copies it in through pubMessage.
        /// </summary>
        private List<byte> tempSend = null;
        private SocketHTTPS<ManMQTT> socketSSL = null;
        private PropertyHTTPS proHTTPS = null;
        private Thread thrTLS = null;
        /// <summary>
        /// Thread for reading of data
        /// </summary>
        private Thread thrRead = null;
        /// <summary>
        /// thread of MQTT protocol
        /// </summary>
        private Thread thrMqtt = null;
        /// <summary>
        /// Loop condition of both worker threads; killer sets it false and each thread ends after
        /// its current pass.
        /// </summary>
        private bool end_thr = true;
        /// <summary>
        /// Field list last passed to extractMQTT, handed on to util.filterMQTT.
        /// </summary>
        private List<string> fieldList = null;
        /// <summary>
        /// OPC table connection
        /// </summary>
        private ArrayList tabOPC = null;
        private Utility util = null;
        /// <summary>
        /// Sets everything up only when SignalState.isFlsecur() is true; otherwise only
        /// SignalState.msgBox runs and no socket, buffers or threads are created.
        /// </summary>
        public ManMQTT(ConnMachine<MqttParm> emachconn, SystemLog elogSys, Ttsman eman)
        {
            if (SignalState.isFlsecur())
            {
                machconn = emachconn;
                man = eman;
                util = new Utility();
                keystore = "";
                // Default port kept when the address gives none or the port text does not parse.
                portMQTT = 1883;
                ipBroker = machconn.conn.ipBroker;
                int pun = 0;
                // ipBroker may take the form host:port|keystore or host:port. If it has no colon,
                // or the port text cannot be parsed, the port stays 1883.
                if ((pun = ipBroker.IndexOf(":")) != -1)
                {
                    try
                    {
                        // Example: "broker:8883|store" gives host "broker", port 8883 and keystore
                        // "store"; "broker:1884" gives port 1884 and an empty keystore. If the
                        // port text fails to parse, the host is already cut off and keystore keeps
                        // the text after the colon.
                        keystore = ipBroker.Substring(pun + 1);
                        ipBroker = ipBroker.Substring(0, pun);
                        pun = 0;
                        if ((pun = keystore.IndexOf("|")) != -1)
                        {
                            portMQTT = Convert.ToInt32(keystore.Substring(0, pun));
                            keystore = keystore.Substring(pun + 1);
                        }
                        else
                        {
                            portMQTT = Convert.ToInt32(keystore);
                            keystore = "";
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                string[] unit = ipBroker.Split(';');
                ipBroker = unit[0];
                if (unit.Length == 2)
                {
                    ManMQTT.localIP = unit[1];
                }
                // Reported by stateMQTT as not connected until the socket calls conSock.
                mqttState = MQTTCONNECT;
                userMQTT = machconn.conn.user;
                passMQTT = machconn.conn.password;
                // The read thread starts by polling; the first packet goes out only after conSock
                // sets the dispatch code to 2.
                manMQTT = MQTTWAIT;
                sesMQTT = new Sesmqtt();
                sesMQTT.stateMQtt = MQTTWAIT;
                frameMQTT = new Framemqtt();
                // VarHeader gets this instance so its body methods can reach byteSend and the
                // session fields.
                frameMQTT.varHeader = new VarHeader(this);
                ArrayList allOPC = man.getTabOPC(machconn.type);
                tabOPC = new ArrayList();
                // varType must equal "Subscribe" or "Publish" exactly; other rows are ignored
                // here, and only Subscribe rows are kept in tabOPC.
                foreach (FieldOPC fieldOPC in allOPC)
                {
                    if (fieldOPC.varType.Equals("Subscribe"))
                    {
                        tabOPC.Add(fieldOPC);
                        sesMQTT.subscription.Add(fieldOPC.item);
                    }
                    else if (fieldOPC.varType.Equals("Publish"))
                    {
                        sesMQTT.publish.Add(fieldOPC.item);
                    }
                }
                bufSubscribe = new Collection<object>();
                hbufSubscribe = new HandBuf<object>(bufSubscribe);
                bufPublish = new Collection<object>();
                hbufPublish = new HandBuf<object>(bufPublish);
                lockObj = new object();
                // A plain socket is created for every port but 8883 (TLS). For 8883 sockMethod
                // stays null, and socket calls in the threads throw exceptions that their catch
                // blocks swallow.
                if (portMQTT != 8883)
                {
                    socketClient = new SocketTCP<ManMQTT>();
                    sockMethod = socketClient;
                    socketClient.setExLocalHost(localIP);
                    socketClient.setHexData(true);
                    socketClient.setStepCon(2000);
                    // "clientMQTT" is the name conSock looks for when connection changes are
                    // reported.
                    socketClient.initialize(ipBroker, portMQTT, "clientMQTT", this);
                }
                else if (portMQTT == 8883)
                {
                }
                // Threads start last, because both read sesMQTT, the buffers and sockMethod from
                // their first pass.
                tHMqtt = new MQTTThreand(this);
                thrMqtt = new Thread(new ThreadStart(tHMqtt.runMQTT));
                thrMqtt.Name = "State MQTT " + machconn.type;
                thrMqtt.Start();
                tHRead = new ReadThreand(this);
                thrRead = new Thread(new ThreadStart(tHRead.runRead));
                thrRead.Name = "Read MQTT " + machconn.type;
                thrRead.Start();
            }
            else
            {
                SignalState.msgBox();
            }
        }
        /// <summary>
        /// Thread of MQTT protocol
        /// </summary>
        public class MQTTThreand
        {
            private ManMQTT manMQTT = null;
            public MQTTThreand(ManMQTT manMQTT)
            {
                this.manMQTT = manMQTT;
            }
            /// <summary>
            /// Ticks both session timers about once a second. keepAlive expiry only raises a flag
            /// for the read thread, while tiConnect expiry resets the socket directly from this
            /// thread; exceptions are swallowed so the loop keeps running until end_thr turns
            /// false.
            /// </summary>
            public void runMQTT()
            {
                do
                {
                    try
                    {
                        if (manMQTT.sesMQTT.keepAlive.decTime())
                        {
                            manMQTT.sesMQTT.flMQTTping = true;
                        }
                        if (manMQTT.sesMQTT.tiConnect.decTime())
                        {
                            manMQTT.kilTCP();
                        }
                        Thread.Sleep(1000);
                    }
                    catch (Exception)
                    {
                    }
                }
                while (manMQTT.end_thr);
            }
        }
        /// <summary>
        /// Thread of reading events on the socket
        /// </summary>
        public class ReadThreand
        {
            private ManMQTT mqttMan = null;
            public ReadThreand(ManMQTT manMQTT)
            {
                mqttMan = manMQTT;
            }
            /// <summary>
            /// Polls the socket and drives the session through the manMQTT dispatch code, one step
            /// per pass with a 1 ms pause.
            /// </summary>
            public void runRead()
            {
                do
                {
                    try
                    {
                        switch (mqttMan.manMQTT)
                        {
                            case 0:
                                // Any non-empty data is handed to the response path on the next
                                // pass.
                                string responseMQTT = mqttMan.sockMethod.getSocket();
                                if (responseMQTT.Length > 0)
                                {
                                    mqttMan.sesMQTT.response = responseMQTT;
                                    mqttMan.manMQTT = 1;
                                }
                                else
                                {
                                    // New own packets start only from the idle state; a queued
                                    // publication takes precedence over a pending ping.
                                    if (mqttMan.sesMQTT.stateMQtt == MQTTWAIT)
                                    {
                                        if (!mqttMan.hbufPublish.isEmpty())
                                        {
                                            FieldColumn fPubl = (FieldColumn)mqttMan.hbufPublish.ReadBuf();
                                            mqttMan.topicPublish = fPubl.nameField;
                                            mqttMan.messPublish = "";
                                            // A null objField throws here, and the value is then
                                            // sent as an empty message.
                                            try
                                            {
                                                mqttMan.messPublish = fPubl.objField.ToString();
                                            }
                                            catch (Exception)
                                            {
                                            }
                                            // MQTTTOPICPUB with dispatch code 2 makes mqttRequest
                                            // build the PUBLISH on the next pass.
                                            mqttMan.sesMQTT.stateMQtt = MQTTTOPICPUB;
                                            mqttMan.manMQTT = 2;
                                        }
                                        else if (mqttMan.sesMQTT.flMQTTping)
                                        {
                                            mqttMan.sesMQTT.flMQTTping = false;
                                            mqttMan.sesMQTT.stateMQtt = MQTTTPINGREQ;
                                            mqttMan.manMQTT = 2;
                                        }
                                    }
                                }
                                break;
                            case 1:
                                // The code is reset before the handler runs, so a handler that
                                // sets it to 2 has its next packet sent on the following pass.
                                mqttMan.manMQTT = 0;
                                mqttMan.mqttResponse();
                                break;
                            case 2:
                                mqttMan.manMQTT = 0;
                                mqttMan.mqttRequest();
                                break;
                        }
                        Thread.Sleep(1);
                    }
                    catch (Exception)
                    {
                    }
                }
                while (mqttMan.end_thr);
            }
        }
        /// <summary>
        /// method extract information from machine 
        /// (mandatory for operation in endless loop)
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public ArrayList extractMQTT(List<string> field)
        {
            // Drains every queued subscription value under lockObj, keeps those util.filterMQTT
            // accepts for tabOPC and the given field list, and numbers them with row. The result
            // holds one element, the list of kept values, unless an exception ends the drain
            // first. Example: with row at 5 and three kept values, they get rows "5", "6" and "7".
            fieldList = field;
            ArrayList toRows = new ArrayList();
            ArrayList variables = new ArrayList();
            lock (lockObj)
            {
                try
                            {
                    while (!hbufSubscribe.isEmpty())
                    {
                        FieldColumn mqttVar = (FieldColumn)hbufSubscribe.ReadBuf();
                        if (util.filterMQTT(tabOPC, fieldList, mqttVar.nameField))
                        {
                            mqttVar.row = row.ToString();
                            variables.Add(mqttVar);
                            row++;
                        }
                    }
                    toRows.Add(variables);
                }
                catch (Exception)
                {
                }
            }
            return toRows;
        }
        /// <summary>
        /// method send parameters to machine
        /// (mandatory for operation in endless loop)
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool putMQTT(ArrayList outMach)
        {
            // Queues each value whose name matches one of sesMQTT.publish for the read thread to
            // send; with an empty publish list nothing is queued, and the result is true whenever
            // the method completes. Example: pattern "line/+/temp" accepts "line/4/temp" but not
            // "line/4" or "line/4/x/temp"; "line/#" accepts "line" and every deeper name; a '#'
            // before the last level rejects the name.
            foreach (FieldColumn mqttVar in outMach)
            {
                bool flPub = false;
                string[] topicPub = mqttVar.nameField.Split('/');
                foreach (string topicStr in sesMQTT.publish)
                {
                    flPub = true;
                    string[] topicRef = topicStr.Split('/');
                    int cont = topicRef.Length;
                    for (int k = 0; k < cont; k++)
                    {
                        // A '+' accepts any single level. The depth is compared after the loop.
                        if (topicRef[k].Equals("+"))
                        {
                            continue;
                        }
                        if (topicRef[k].Equals("#"))
                        {
                            if (k != cont - 1)
                            {
                                flPub = false;
                            }
                            break;
                        }
                        else
                        {
                            if (k >= topicPub.Length || !topicPub[k].Equals(topicRef[k]))
                            {
                                flPub = false;
                                break;
                            }
                        }
                    }
                    // A pattern that does not end in '#' takes exactly as many levels as it has.
                    if (flPub && !topicRef[cont - 1].Equals("#") && topicPub.Length != cont)
                    {
                        flPub = false;
                    }
                    if (flPub)
                    {
                        break;
                    }
                }
                if (!flPub)
                {
                    continue;
                }
                hbufPublish.WriteBuf(mqttVar);
            }

            return true;
        }
        /// <summary>
        /// Build packets for MQTT connect
        /// </summary>
        private void mqttRequest()
        {
            // Builds and sends the packet for the current stateMQtt; for CONNECT, SUBSCRIBE and
            // PUBLISH the state moves to the awaited reply, while PINGREQ keeps its state so
            // mqttResponse checks the PINGRESP there.
            switch (sesMQTT.stateMQtt)
            {
                case MQTTWAIT:
                    break;
                case MQTTCONNECT:
                    // Packet identifiers restart at 1000 with every CONNECT.
                    packetID = 1000;
                    sesMQTT.stateMQtt = MQTTCONNACK;
                    frameMQTT.fixedHead.typeFlag = 0x10;
                    // 32 bytes are the fixed part of the CONNECT body written by headConnect; each
                    // credential adds its length plus two length bytes. Example: user "op" and
                    // password "1234" give 32 + 4 + 6 = 42.
                    frameMQTT.fixedHead.length = 32;
                    if (userMQTT.Length > 0)
                    {
                        frameMQTT.fixedHead.length += userMQTT.Length + 2;
                    }
                    if (passMQTT.Length > 0)
                    {
                        frameMQTT.fixedHead.length += passMQTT.Length + 2;
                    }
                    frameMQTT.varHeaderMethod = "headConnect";
                    buildReq();
                    break;
                case MQTTTPINGREQ:
                    frameMQTT.fixedHead.typeFlag = 0xc0;
                    frameMQTT.fixedHead.length = 0;
                    frameMQTT.varHeaderMethod = null;
                    buildReq();
                    break;
                case MQTTTOPICSUB:
                    // One topic per call; once indSub reaches the count the session goes idle, so
                    // with no subscriptions CONNACK leads straight to idle.
                    if (sesMQTT.indSub < sesMQTT.subscription.Count())
                    {
                        string topic = sesMQTT.subscription[sesMQTT.indSub];
                        frameMQTT.fixedHead.typeFlag = 0x82;
                        frameMQTT.fixedHead.length = 4 + topic.Length + 1;
                        frameMQTT.varHeaderMethod = "subMessage";
                        buildReq();
                        sesMQTT.stateMQtt = MQTTSUBACK;
                    }
                    else
                    {
                        sesMQTT.stateMQtt = MQTTWAIT;
                        sesMQTT.indSub = 0;
                    }
                    break;
                case MQTTPUBACK:
                    frameMQTT.fixedHead.typeFlag = 0x40;
                    // pubAccept sends the body and restores the state saved in statePend.
                    pubAccept();
                    break;
                case MQTTTOPICPUB:
                    frameMQTT.fixedHead.typeFlag = 0x32;
                    frameMQTT.fixedHead.length = 0;
                    // buildPub must run before buildReq, because it sets the length that buildReq
                    // encodes.
                    if (sesMQTT.indTopic < sesMQTT.publish.Count())
                    {
                        buildPub();
                        frameMQTT.varHeaderMethod = "pubMessage";
                        buildReq();
                        sesMQTT.stateMQtt = MQTTPUBRQACK;
                    }
                    else
                    {
                        sesMQTT.stateMQtt = MQTTWAIT;
                        sesMQTT.indTopic = 0;
                    }
                    break;
            }
        }
        /// <summary>
        /// Processing packets MQTT connect
        /// </summary>
        private void mqttResponse()
        {
            // A broker PUBLISH is handled inside broRequest, which then returns 1; only other data
            // is matched here against the reply the current state awaits, and in states not listed
            // it is dropped.
            if (broRequest() == 0)
            {
                int lenRes = sesMQTT.response.Length;
                switch (sesMQTT.stateMQtt)
                {
                    case MQTTCONNACK:
                        // Lengths count hex characters: 8 is the four CONNACK bytes, which must
                        // read 20 02 00 00; anything else resets the socket. On success dispatch
                        // code 2 sends the first SUBSCRIBE at once.
                        if (lenRes == 8)
                        {
                            if (sesMQTT.response.Equals(connAck))
                            {
                                sesMQTT.stateMQtt = MQTTTOPICSUB;
                                manMQTT = 2;
                                sesMQTT.indSub = 0;
                                sesMQTT.tiConnect.stopTime();
                                sesMQTT.flMQTTcon = true;
                            }
                            else
                            {
                                kilTCP();
                            }
                        }
                        else
                        {
                            kilTCP();
                        }
                        break;
                    case MQTTTPINGREQ:
                        if (lenRes == 4)
                        {
                            if (sesMQTT.response.Equals(pingResp))
                            {
                                // A PINGRESP returns the session and the read thread to idle
                                // without touching packetID.
                                sesMQTT.stateMQtt = MQTTWAIT;
                                manMQTT = MQTTWAIT;
                                sesMQTT.tiConnect.stopTime();
                            }
                            else
                            {
                                kilTCP();
                            }
                        }
                        else
                        {
                            kilTCP();
                        }
                        break;
                    case MQTTSUBACK:
                        // A SUBACK is 10 characters: type and length "9003", the packet identifier
                        // as four hex digits and one granted-QoS byte. Example: packetID 1000 must
                        // come back as "03E8".
                        if (lenRes == 10)
                        {
                            if (sesMQTT.response.Substring(0, 4).Equals(subAck))
                            {
                                string packetSuback = sesMQTT.response.Substring(4, 4);
                                string packetSend = util.normBin(packetID.ToString("X4").ToUpper(), 4);
                                if (packetSuback.Equals(packetSend))
                                {
                                    sesMQTT.stateMQtt = MQTTTOPICSUB;
                                    manMQTT = 2;
                                    sesMQTT.indSub++;
                                    packetID++;
                                    sesMQTT.tiConnect.stopTime();
                                }
                                else
                                {
                                    kilTCP();
                                }
                            }
                            else
                            {
                                kilTCP();
                            }
                        }
                        else
                        {
                            kilTCP();
                        }
                        break;
                    case MQTTPUBRQACK:
                        // A PUBACK is "4002" followed by the identifier of our PUBLISH; a match
                        // frees the session for the next publication and advances packetID.
                        if (lenRes == 8)
                        {
                            if (sesMQTT.response.Substring(0, 4).Equals(pubAck))
                            {
                                string packetPubAck = sesMQTT.response.Substring(4, 4);
                                string packetSend = util.normBin(packetID.ToString("X4").ToUpper(), 4);
                                if (packetPubAck.Equals(packetSend))
                                {
                                    sesMQTT.stateMQtt = MQTTWAIT;
                                    sesMQTT.tiConnect.stopTime();
                                    packetID++;
                                }
                                else
                                {
                                    kilTCP();
                                }
                            }
                            else
                            {
                                kilTCP();
                            }
                        }
                        else
                        {
                            kilTCP();
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Build request
        /// </summary>
        private void buildReq()
        {
            // Sequence: type byte, encoded remaining length, body from the named VarHeader method,
            // then both timers restart and the bytes go to the socket. A length that needs five or
            // more bytes sends nothing and sets the session idle.
            sesMQTT.response = "";
            byteSend = new List<byte>();
            byteSend.Add((byte)frameMQTT.fixedHead.typeFlag);
            int lenCode = encodeLength(frameMQTT.fixedHead.length);
            if (lenCode < 5)
            {
                try
                {
                    if (frameMQTT.varHeaderMethod != null)
                    {
                        Type myType = frameMQTT.varHeader.GetType();
                        object[] argss = new object[0];
                        // Reflection looks up a public instance method by name on VarHeader and
                        // calls it with no arguments.
                        myType.GetMethod(frameMQTT.varHeaderMethod).Invoke(frameMQTT.varHeader, argss);
                    }
                    // Every sent packet restarts both timers, PUBACK and PINGREQ included.
                    sesMQTT.keepAlive.strTime(KEEPALIVTI);
                    sesMQTT.tiConnect.strTime(MQTTCONNTI);
                    int lenSend = byteSend.Count();
                    bufSend = new byte[lenSend];
                    for (int ind = 0; ind < lenSend; ind++)
                    {
                        bufSend[ind] = byteSend[ind];
                    }
                    sockMethod.txTCPHex(bufSend);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                sesMQTT.stateMQtt = MQTTWAIT;
            }
        }
        /// <summary>
        /// build header of packet Publish
        /// </summary>
        private void buildPub()
        {
            // Body layout: topic length (high byte first), topic bytes, packet identifier, then
            // the message bytes with no length of their own. Example: topic "a/b", message "12"
            // and packetID 1001 give 00 03 61 2F 62 03 E9 31 32, so the length is 9.
            tempSend = new List<byte>();
            tempSend.Add((byte)(topicPublish.Length / 256));
            tempSend.Add((byte)(topicPublish.Length));
            byte[] bytesp = System.Text.Encoding.ASCII.GetBytes(topicPublish);
            for (int k = 0; k < bytesp.Length; k++)
            {
                tempSend.Add((byte)(bytesp[k] & 0xff));
            }
            tempSend.Add((byte)(packetID / 256));
            tempSend.Add((byte)(packetID));
            bytesp = System.Text.Encoding.ASCII.GetBytes(messPublish);
            for (int k = 0; k < bytesp.Length; k++)
            {
                tempSend.Add((byte)(bytesp[k] & 0xff));
            }
            frameMQTT.fixedHead.length = tempSend.Count();
        }
        /// <summary>
        /// Answer request of broker
        /// </summary>
        /// <returns>
        /// 0: is not present
        /// 1: there is an order to the broker
        /// </returns>
        private int broRequest()
        {
            // Parsing runs under lockObj because it writes hbufSubscribe, which extractMQTT
            // drains.
            lock (lockObj)
            {
                // The first hex character is the packet type, and '3' marks PUBLISH. The second
                // character's code is masked: for digits its low four bits equal the digit, so
                // "32" gives QoS 1 and "30" gives QoS 0.
                char head = sesMQTT.response.ToCharArray()[0];
                int bufF = sesMQTT.response.ToCharArray()[1];
                sesMQTT.stateQoS = bufF & 0x06;
                sesMQTT.punRSP = 2;
                int lenHead = decodeLength();
                // Example: "3209000361626300017879" is a QoS 1 PUBLISH; the length decodes to 9
                // and leaves punRSP at 4, the topic length is 3, the topic hex "616263" ("abc"),
                // the packet identifier 1 and the message hex "7879" ("xy").
                if (head == '3')
                {
                    sesMQTT.lenTopic = Convert.ToInt32(sesMQTT.response.Substring(sesMQTT.punRSP, 4), 16);
                    sesMQTT.punRSP += 4;
                    sesMQTT.pTopic = sesMQTT.response.Substring(sesMQTT.punRSP, sesMQTT.lenTopic * 2);
                    sesMQTT.punRSP += sesMQTT.lenTopic * 2;
                    broPacketID = Convert.ToInt32(sesMQTT.response.Substring(sesMQTT.punRSP, 4), 16);
                    sesMQTT.punRSP += 4;
                    sesMQTT.lenMessage = lenHead - sesMQTT.lenTopic - 4;
                    sesMQTT.pMessage = sesMQTT.response.Substring(sesMQTT.punRSP);
                    int ibQoS = (sesMQTT.stateQoS >> 1) & 3;
                    // Only QoS 1 messages are passed to the subscribe buffer and acknowledged.
                    // Other QoS values are dropped, and the session keeps its state.
                    if (ibQoS == 1)
                    {
                        // The interrupted state is saved so pubAccept can resume it after the
                        // PUBACK.
                        statePend = sesMQTT.stateMQtt;
                        sesMQTT.stateMQtt = MQTTPUBACK;
                        manMQTT = 2;
                        FieldColumn fSuscri = new FieldColumn();
                        fSuscri.nameField = hexToutf8(sesMQTT.pTopic);
                        fSuscri.objField = hexToutf8(sesMQTT.pMessage);
                        hbufSubscribe.WriteBuf(fSuscri);
                    }
                    else
                    {
                        manMQTT = MQTTWAIT;
                    }
                    // Returning 1 for every PUBLISH, whatever its QoS, keeps mqttResponse from
                    // matching it against an awaited reply.
                    return 1;
                }
                return 0;
            }
        }
        /// <summary>
        /// building accept answer
        /// </summary>
        public void pubAccept()
        {
            // PUBACK has a remaining length of 2, the broker's packet identifier.
            frameMQTT.fixedHead.length = 2;
            frameMQTT.varHeaderMethod = "idResponse";
            buildReq();
            // The broker does not answer a PUBACK, so the reply timer started by buildReq is
            // stopped at once, unless a reply to our own packet is still awaited.
            if (statePend == MQTTWAIT) sesMQTT.tiConnect.stopTime();
            sesMQTT.stateMQtt = statePend;
        }
        /// <summary>
        /// connect and shutdown notification
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void conSock(string name, bool conn)
        {
            // Only socket names containing "clientMQTT" are acted on. A new connection starts a
            // fresh CONNECT through the read thread; a lost one stops the session timers so no
            // ping or reply timeout fires while disconnected.
            try
            {
                if (conn)
                {
                    if (name.IndexOf("clientMQTT") != -1)
                    {
                        mqttState = MQTTWAIT;
                        isConClient = true;
                        /// MQTT Connect
                        sesMQTT.stateMQtt = MQTTCONNECT;
                        manMQTT = 2;
                    }
                }
                else
                {
                    if (name.IndexOf("clientMQTT") != -1)
                    {
                        initMQTT();
                        mqttState = MQTTCONNECT;
                        isConClient = false;
                        if (portMQTT == 8883)
                        {
                            startTLS();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Connect encripted
        /// </summary>
        private void startTLS()
        {
            /// Delay for recovery
            try
            {
                // Waits 10 seconds on the calling thread before starting the TLS thread.
                Thread.Sleep(10000);
            }
            catch (Exception)
            {
            }
            thTLS = new TLSThreand(this);
            thrTLS = new Thread(new ThreadStart(thTLS.runTLS));
            thrTLS.Name = "TLS Connection " + machconn.type;
            thrTLS.Start();
        }
        /// <summary>
        /// Hilo de ejecucion para conexion TLS
        /// </summary>
        public class TLSThreand
        {
            private ManMQTT manMQTT = null;
            public TLSThreand(ManMQTT manMQTT)
            {
                this.manMQTT = manMQTT;
            }
            public void runTLS()
            {
                do
                {
                    try
                    {
                        break;
                    }
                    catch (Exception)
                    {
                        /// Pusht for recovery
                        Thread.Sleep(1000);
                    }
                }
                while (true);
            }
        }
        /// <summary>
        /// Code length
        /// </summary>
        /// <param name="length"> length </param>
        /// <returns> Bytes length </returns>
        private int encodeLength(int length)
        {
            // Appends the MQTT variable-length form of length to byteSend, seven bits per byte,
            // lowest first, with bit 0x80 marking that more bytes follow, and returns the byte
            // count. Example: 321 gives 0xC1 then 0x02 and returns 2; 0 gives a single 0x00. The
            // loop stops at five bytes, which buildReq treats as too long.
            int lenCode = 0;
            int X = length;
            int encodedByte = 0;
            do
            {
                encodedByte = X / 128;
                /// if there are more digits to encode, set the top bit of this digit
                /// if there are no further digits to encode, just use it as is.
                byte digit = (byte)(X - encodedByte * 128);
                if (encodedByte > 0)
                {
                    digit |= 0x80;
                }
                byteSend.Add(digit);
                X = encodedByte;
                lenCode++;
            }
            while (X > 0 && lenCode < 5);
            return lenCode;
        }
        /// <summary>
        /// Decode lenth
        /// </summary>
        private int decodeLength()
        {
            // Reads the remaining length from response at punRSP, two hex characters per byte,
            // adding the low seven bits times 1, 128, 16384 and so on while bit 0x80 is set, and
            // stops after four bytes. Example: "C102" gives 65 + 2 × 128 = 321 and moves punRSP on
            // by 4. A parse error returns the sum so far.
            int frameLenght = 0;
            int multiplier = 1;
            int encodedByte = 0;
            try
            {
                do
                {
                    encodedByte = calcLen();
                    frameLenght += (encodedByte & 0x7f) * multiplier;
                    multiplier *= 128;
                    sesMQTT.punRSP += 2;
                    if (multiplier > (128 * 128 * 128))
                    {
                        break;
                    }
                } while ((encodedByte & 128) > 0);
            }
            catch (Exception)
            {
            }
            return frameLenght;
        }
        /// <summary>
        /// Calculate length
        /// </summary>
        private int calcLen()
        {
            // Two hex characters at punRSP give one byte value without moving punRSP; "C1" yields
            // 12 × 16 + 1 = 193.
            int encByte = Convert.ToInt32(sesMQTT.response.Substring(sesMQTT.punRSP, 1), 16) * 16;
            encByte += Convert.ToInt32(sesMQTT.response.Substring(sesMQTT.punRSP + 1, 1), 16);
            return encByte;
        }
        /// <summary>
        /// Convert Hex to utf8
        /// </summary>
        private string hexToutf8(string frame)
        {
            // Turns hex text into bytes, two characters each, so an odd final character is
            // ignored; "6162" gives the bytes 0x61 0x62. The bytes are decoded with
            // Encoding.Default, whose code page depends on the runtime: UTF-8 on .NET Core, the
            // system ANSI page on .NET Framework.
            int bufleng = frame.Length / 2;
            byte[] bufTopic = new byte[bufleng];
            for (int ind = 0; ind < bufleng; ind++)
            {
                int bufDig = Convert.ToInt32(frame.Substring(ind * 2, 1), 16) * 16;
                bufDig += Convert.ToInt32(frame.Substring(ind * 2 + 1, 1), 16);
                bufTopic[ind] = (byte)bufDig;
            }
            string topic = "";
            try
            {
                topic = System.Text.Encoding.Default.GetString(bufTopic);
            }
            catch (Exception)
            {
            }
            return topic;
        }
        /// <summary>
        /// Inicialización de objetos MQTT
        /// </summary>
        private void initMQTT()
        {
            // Stops both timers and clears the session flags, so after a disconnect neither a ping
            // nor a reply timeout is raised until the next packet is sent.
            sesMQTT.keepAlive.stopTime();
            sesMQTT.tiConnect.stopTime();
            sesMQTT.flMQTTcon = false;
            sesMQTT.flMQTTping = false;
        }
        /// <summary>
        /// Reset socket
        /// </summary>
        private void kilTCP()
        {
            // Resets the session and asks the socket to drop the connection; called on reply
            // timeout and on unexpected replies. Errors from the socket call are swallowed.
            initMQTT();
            try
            {
                sockMethod.resCon();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// estado actual del Broker
        /// </summary>
        /// <returns>0 conectado 1 desconectado</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int stateMQTT()
        {
            // 0 once the socket has reported a connection, 1 before that and after a loss.
            return mqttState;
        }
        /// <summary>
        /// dar señal de muerte al thread
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void killer()
        {
            try
            {
                // Both worker loops check this flag at the end of their current pass and stop.
                end_thr = false;
                kilTCP();
                // the socket reconnects by itself until it is killed too
                socketClient.killer();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Expected replies as hex text: a CONNACK with no session present and return code 0, the
        /// type-and-length prefixes of SUBACK and PUBACK, and a PINGRESP.
        /// </summary>
        private string connAck = "20020000";
        private string subAck = "9003";
        private string pingResp = "D000";
        private string pubAck = "4002";
        /// <summary>
        /// Socket used for all sending, reading and resets; assigned in the constructor only for
        /// ports other than 8883.
        /// </summary>
        private SocketMethod<ManMQTT> sockMethod = null;
    }
}
