/*
 * Runs one TCP session with a remote controller at address Amast and builds the Vac, Vsc and Slave
 * objects that share its socket. The constructor stores the settings and starts a connect thread.
 * Workerconnect opens the socket and, once connected, creates the sub-objects, sends a start
 * command and starts a reader thread and a timer thread. WorkerRead cuts the received bytes into
 * frames at carriage returns and queues them to Ttsman.hBufMast. WorkerTimer ticks once a second,
 * sends POLL when the link is quiet, and closes the socket once STS becomes 2. The threads
 * coordinate only through shared fields: STS, end_thr, socketError, timeMonitor and monitorMaster.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using static solvaZa.Ttsman;
using solvaZa.socketIP;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace solvaZa
{
    
    /// <summary>
    /// With ClassInterfaceType.None, COM clients reach this class only through IMaster.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]

    public class Master : IMaster
    {
        /// <summary>
        /// This is the loop condition of the read and timer threads, and clearing it stops both.
        /// Workerconnect's constructor sets it to true before any worker starts.
        /// </summary>
        private bool end_thr = true;

        /// <summary>
        /// Passed to each Slave and used as the key for the A_parm lookups in getType and getDesc.
        /// </summary>
        private int i_mast;

        /// <summary>
        /// Used in logs and thread names, and converted by util.ipDenorm before it is parsed as an
        /// IP address.
        /// </summary>
        public string Amast;

        /// <summary>
        /// Port of the main session: 99 or the constructor's argument. Sessions with a nonzero
        /// sessionType connect to port 100 instead.
        /// </summary>
        public int port99;

        /// <summary>
        /// Holds the last frame that tx_net encoded, including its trailing carriage return.
        /// </summary>
        private byte[] buf;

        /// <summary>
        /// Holds the text received after the last carriage return, so a frame split across two
        /// Receive calls is joined.
        /// </summary>
        private string buftemp;

        /// <summary>
        /// The last completed frame and its sender. It is recreated on connect and overwritten for
        /// every frame.
        /// </summary>
        private Strframe BUFelem;

        /// <summary>
        /// Error code, also an index into tabSocketError: 1 connect, 2 close, 3 write, 4 read, 5
        /// read with connection reset, 7 unanswered POLL, 8 timeCmd0 expiry.
        /// </summary>
        public int socketError = 0;

        /// <summary>
        /// Session state: 0 connected, 1 while connecting and after cl_socket, 2 failed. The value
        /// 2 makes the read loop stop and the timer close the socket.
        /// </summary>
        public int STS;

        /// <summary>
        /// Selects the log label, the port (100 when nonzero) and the start command (31 or 32).
        /// initMast resets it to 0 when it is out of range.
        /// </summary>
        public int sessionType = 0;

        /// <summary>
        /// Seconds left before the timer acts. It is counted down only while STS is 0.
        /// </summary>
        private int timeMonitor;

        /// <summary>
        /// Countdown set after a POLL reply arrives and when the timer fires.
        /// </summary>
        private const int initTimeMonitor = 60;

        /// <summary>
        /// 30 * 6 = 180 seconds. This is set after every send and after every frame that is not a
        /// POLL reply.
        /// </summary>
        private const int initTimeMonitor1 = 30 * 6;

        /// <summary>
        /// Seconds given to timeCmd0 when "???20" is sent.
        /// </summary>
        private const int initTimeCmdo = 10;

        /// <summary>
        /// Log output: writelog is used when h_mflg[0] is true, otherwise the console if fl_consol
        /// is set.
        /// </summary>
        private SystemLog logSys;

        /// <summary>
        /// Copy of sm.mParm taken only after a successful connect. Non-empty, non-zero addresses in
        /// entries 11 and 17 enable VAC and VSC.
        /// </summary>
        private string[] h_mParm = new string[DefConst.n_parm];

        /// <summary>
        /// Shared with each Vsc and Slave, and queried by getType and getDesc.
        /// </summary>
        private Ttsman.Assign A_parm;

        /// <summary>
        /// Entry 0 chooses between the log file and the console and is copied in Workerconnect's
        /// constructor. Entry 1 is copied after connect.
        /// </summary>
        private bool[] h_mflg = new bool[2];

        /// <summary>
        /// Filled only after connect and only when t_master is 0 and h_mParm[11] holds an address.
        /// Otherwise the entries stay null.
        /// </summary>
        public Vac[] VAC = new Vac[DefConst.n_vac];

        /// <summary>
        /// Filled under the same conditions as VAC, but gated by h_mParm[17].
        /// </summary>
        public Vsc[] VSC = new Vsc[DefConst.n_vsc];

        /// <summary>
        /// Indexed by the slave number taken from sm.slaveV, so entries not listed there stay null.
        /// </summary>
        public Slave[] TTS = new Slave[DefConst.n_slave];

        /// <summary>
        /// Static, so every Master shares it, and each initMast refills it.
        /// </summary>
        public static string[] tabSocketError = new string[] { "", "", "", "", "", "", "", "", "" };

        /// <summary>
        /// Messages indexed by the language row DefConst.loc and a message column. Columns 13 to 19
        /// feed tabSocketError, and 2, 3, 4 and 20 are the session labels.
        /// </summary>
        public static string[,] vocab = new string[,] {{"errore chiusura socket", "errore scrittura socket", "Sessione principale",
			"Sessione ausiliaria di backup", "Sessione ausiliaria in eco",
			"Start thread connessione", "socket non collegato", "socket inesistente", "Stop thread connessione",
			"Start thread lettura", "errore lettura socket =", "Stop thread lettura",
			"Scrittura coda fallita", "errore di connessione", "errore di chiusura", "errore di scrittura",
			"errore di lettura", "caduta di connessione", "errore di connessione", "errore di vitalita'","Sessione ausiliaria"},
			{"", "", "", "", "", "", "", "", "",
			 "", "", "", "", "", "", "", "", "", "", "",""},
			{"", "", "", "", "", "", "", "", "",
			 "", "", "", "", "", "", "", "", "", "", "",""},
			{"", "", "", "", "", "", "", "", "",
			 "", "", "", "", "", "", "", "", "", "", "",""},
			{"", "", "", "", "", "", "", "", "",
			 "", "", "", "", "", "", "", "", "", "", "",""}};

        /// <summary>
        /// Taken from sm.et_master. A nonzero value skips VAC and VSC, forces sessionType 0, sets
        /// each slave's ittmax and makes a failed connect swap port99.
        /// </summary>
        private int t_master = 0;

        private Workerconnect conTCP = null;
        /// <summary>
        /// The single socket used by this class, its workers and every Vac, Vsc and Slave built on
        /// connect.
        /// </summary>
        public System.Net.Sockets.Socket SKtts = null;

        /// <summary>
        /// Runs conTCP.runConnect once.
        /// </summary>
        private System.Threading.Thread contts = null;

        /// <summary>
        /// Created only after a successful connect and start command.
        /// </summary>
        private WorkerRead readTCP = null;

        private System.Threading.Thread THtts = null;

        /// <summary>
        /// Started together with the reader and stopped through end_thr.
        /// </summary>
        private WorkerTimer timerTCP = null;
        private System.Threading.Thread TItts = null;

        /// <summary>
        /// True after POLL is sent and until any frame or send clears it. If it is still true when
        /// the countdown ends, the link is declared dead.
        /// </summary>
        private bool monitorMaster = false;

        /// <summary>
        /// Makes one connect attempt for the owning Master and, on success, sets up everything the
        /// session needs.
        /// </summary>
        private class Workerconnect
        {
            /// <summary>
            /// Source of the connection settings, the parameter strings and the slave list.
            /// </summary>
            private StructMaster sm;

            private bool[] mflg;
            private string[] mParm;

            Master thmast;

            private System.Net.Sockets.AddressFamily addressFamily;
            private System.Net.Sockets.SocketType socketType;
            private System.Net.Sockets.ProtocolType protocolType;

            /// <summary>
            /// remotePort is also read in the finally block to choose the start command.
            /// </summary>
            private System.Net.IPAddress remoteAd;
            private int remotePort;

            /// <summary>
            /// Runs on the constructing thread before the connect thread starts, so STS and end_thr
            /// are already set when any worker reads them.
            /// </summary>
            public Workerconnect(StructMaster SM, Master thmast)
            {
                this.thmast = thmast;
                sm = SM;
                thmast.end_thr = true;
                thmast.STS = 1;
                mflg = sm.mflg;
                mParm = sm.mParm;
                thmast.h_mflg[0] = mflg[0];
            }

            /// <summary>
            /// Synchronized locks this Workerconnect instance, not the Master.
            /// </summary>
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            public void runConnect()
            {
                // The main session label gets a leading space; the auxiliary labels do not.
                string ss = " " + vocab[DefConst.loc, 2];
                if (thmast.sessionType == 1)
                    ss = vocab[DefConst.loc, 3];
                else if (thmast.sessionType == 2)
                    ss = vocab[DefConst.loc, 4];
                else if (thmast.sessionType == 3)
                    ss = vocab[DefConst.loc, 20];


                string temp = vocab[DefConst.loc, 5] + " " + thmast.Amast + " " + ss;
                if (thmast.h_mflg[0])
                    thmast.logSys.writelog(temp);
                else
                {
                    if (thmast.logSys.fl_consol)
                        Console.Out.WriteLine(thmast.logSys.letDate() + temp);
                }
                try
                {
                    // An address that fails to parse throws into the catch below and is recorded
                    // as socketError 1.
                    remoteAd = System.Net.IPAddress.Parse(thmast.util.ipDenorm(thmast.Amast));
                    addressFamily = remoteAd.AddressFamily;
                    socketType = System.Net.Sockets.SocketType.Stream;
                    protocolType = System.Net.Sockets.ProtocolType.Tcp;

                    remotePort = thmast.port99;
                    if (thmast.sessionType != 0)
                        remotePort = 100;

                    thmast.SKtts = new Socket(addressFamily, socketType, protocolType);

                    // 0x10000 = 65536-byte send and receive buffers.
                    thmast.SKtts.ReceiveBufferSize = 0x10000;
                    thmast.SKtts.SendBufferSize = 0x10000;

                    // Keepalive is set before Connect, with times in milliseconds: 240 s before
                    // the first probe and 10 s between probes.
                    this.setKeepAlive(240000, 10000);

                    // Connect blocks this thread until it succeeds or throws.
                    thmast.SKtts.Connect(new IPEndPoint(remoteAd, remotePort));
                    
                    // Clears leftover partial text so it is not prefixed to the first frame of the
                    // new connection.
                    thmast.buftemp = "";
                    thmast.BUFelem = new Strframe();

                    thmast.socketError = 0;
                }
                catch (Exception e)
                {
                    

                    // Marks the attempt failed. The finally block then finds the socket not
                    // connected and skips all setup.
                    thmast.socketError = 1;
                    thmast.STS = 2;
                
                    if (thmast.logSys.fl_consol)
                    {
                        Console.Out.WriteLine(thmast.logSys.letDate() + "MASTER " + thmast.Amast + " " + remotePort + " " + vocab[DefConst.loc, 6]);
                        Console.Out.WriteLine(e.Message);
                    }


                    // After a failed connect, a controller with nonzero t_master switches port99
                    // between 99 and 50099.
                    if (thmast.t_master != 0)
                    {
                        // Example: a controller with t_master 3 that failed on 99 now holds 50099
                        // in port99.
                        if (thmast.port99 == 99)
                            thmast.port99 = 50099;
                        else
                            thmast.port99 = 99;
                    }
                }
                finally
                {
                    
                    // The finally block runs after both outcomes; setup happens only when the
                    // socket really connected.
                    if ((thmast.SKtts != null) && (thmast.SKtts.Connected))
                    {

                        // STS 0 is what lets the timer start counting timeMonitor.
                        thmast.STS = 0;               
                     
                        thmast.h_mflg[1] = mflg[1];
                        for (int k = 0; k < DefConst.n_parm; k++)
                            thmast.h_mParm[k] = mParm[k];

                        // VACD
                        if ((thmast.h_mParm[11].Length != 0) &&
                                (!thmast.h_mParm[11].Equals("000.000.000.000")) && (thmast.t_master == 0))
                        {
                            // The index is padded to two digits, so j = 5 gives "05" and j = 12
                            // gives "12".
                            for (int j = 0; j < DefConst.n_vac; j++)
                            {
                                string ind = Convert.ToString(j);
                                if ((ind).Length == 1)
                                    ind = "0" + ind;
                                thmast.VAC[j] = new Vac(ind, thmast.SKtts,
                                        thmast.logSys, thmast.h_mflg[0]);

                            }
                        }
                        // VSCD
                        if ((thmast.h_mParm[17].Length != 0) &&
                                (!thmast.h_mParm[17].Equals("000.000.000.000")) && (thmast.t_master == 0))
                        {
                            for (int j = 0; j < DefConst.n_vsc; j++)
                            {
                                // VSC indices start at 24: j = 0 gives "24" and j = 1 gives "25".
                                string ind = Convert.ToString(j + 24);
                                thmast.VSC[j] = new Vsc(ind, thmast.SKtts,
                                        thmast.logSys, thmast.h_mflg[0], thmast.A_parm);

                            }
                        }

                        

                        // Each entry of slaveV is an ArrayList pair: element 0 is the slave number
                        // and element 1 its StructSlave.
                        for (int i = 0; i < sm.slaveV.Count; i++)
                        {

                            int ittmax = 0;

                            StructSlave xss = (Ttsman.StructSlave)(((ArrayList)(sm.slaveV[i]))[1]);
                            // Any exception from building this Slave, including one caused by ix
                            // falling outside TTS, is caught and leaves that slot unset.
                            int ix = Convert.ToInt32(((ArrayList)(sm.slaveV[i]))[0]);

                            // For t_master 1 to 10 the value passed to the Slave equals t_master;
                            // only type 0 takes it from the slave settings. Other values leave
                            // ittmax at 0.
                            switch (thmast.t_master)
                            {
                                // Only type 0 reads the per-slave value et_slave.
                                case 0:
                                    ittmax = xss.et_slave;
                                    break;
                                case 1: ittmax = 1; break;
                                case 2: ittmax = 2; break;
                                case 3: ittmax = 3; break;
                                case 4: ittmax = 4; break;
                                case 5: ittmax = 5; break;
                                case 6: ittmax = 6; break;
                                case 7: ittmax = 7; break;
                                case 8: ittmax = 8; break;
                                case 9: ittmax = 9; break;
                                case 10: ittmax = 10; break;
                            }

                            try
                            {
                                thmast.TTS[ix] = new Slave(thmast.SKtts,
                                    ix, ittmax, xss.eTconf_lu, xss.eParm_lu,
                                    xss.eConf_lu, thmast.logSys, thmast.h_mflg[0], thmast.A_parm, thmast.i_mast);
                            }
                            catch (Exception ey)
                            {

                            }
                        }
                        
    

                        temp = "************************************************************************";
                        if (thmast.h_mflg[0])
                            thmast.logSys.writelog(temp);
                        else
                        {
                            if (thmast.logSys.fl_consol)
                                Console.Out.WriteLine(thmast.logSys.letDate() + temp);
                        }
                        // I cicli
                        try
                        {
                            // Ports 99 and 50099 get "???20", which also arms timeCmd0. Port 100
                            // gets "???231" or "???232" by session type, and sessionType 3 gets no
                            // start command.
                            if ((remotePort == 99) || (remotePort == 50099))
                            {
                                thmast.s_cmd("0");
                            }
                            else
                            if (remotePort == 100)
                            {
                                if (thmast.sessionType == 1)
                                    thmast.s_cmd("31");
                                else
                                if (thmast.sessionType == 2)
                                    thmast.s_cmd("32");
                            }
                        }
                        catch (Exception ey)
                        {

                        }
                        // STS is 2 here if the start command's send failed in tx_net. In that case
                        // no threads start and end_thr is cleared.
                        if ((thmast.STS != 2))
                        {
                            // The reader and timer are started only now, so neither runs before
                            // the sub-objects exist.
                            thmast.readTCP = new Master.WorkerRead(this.thmast);
                            thmast.THtts = new System.Threading.Thread(new System.Threading.ThreadStart(thmast.readTCP.runRead));
                            thmast.THtts.Name = "Read Sochet TCP " + thmast.Amast;
                            thmast.THtts.Start();

                            thmast.timerTCP = new Master.WorkerTimer(this.thmast);
                            thmast.TItts = new System.Threading.Thread(new System.Threading.ThreadStart(thmast.timerTCP.runTimer));
                            thmast.TItts.Name = "Timer Sochet TCP " + thmast.Amast;
                            thmast.TItts.Start();
                        }
                        else
                        {
                            thmast.end_thr = false;
                        }


                    }
                    // The stop message is logged whether the connect succeeded or not.
                    temp = vocab[DefConst.loc, 8] + " " + thmast.Amast + " " + ss;
                    if (thmast.h_mflg[0])
                        thmast.logSys.writelog(temp);
                    else
                    {
                        if (thmast.logSys.fl_consol)
                            Console.Out.WriteLine(thmast.logSys.letDate() + temp);
                    }

                }


            }

            /// <summary>
            /// Returns the first unicast address of the first Ethernet interface that is up.
            /// </summary>
            private IPAddress getLocalAd()
            {

                NetworkInterface interfacciaUsata = null;
                NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

                foreach (NetworkInterface ni in networkInterfaces)
                {

                    if (ni.OperationalStatus == OperationalStatus.Up)
                    {
                        if (ni.NetworkInterfaceType.Equals(NetworkInterfaceType.Ethernet))
                        {
                            interfacciaUsata = ni;
                            break;
                        }
                    }
                }


                IPInterfaceProperties IPProperts = interfacciaUsata.GetIPProperties();
                UnicastIPAddressInformationCollection UnicastIPInfoCol = IPProperts.UnicastAddresses;

                return UnicastIPInfoCol[0].Address;



            }


            /// <summary>
            /// Builds the 12-byte tcp_keepalive block from three 4-byte values at offsets 0, 4 and
            /// 8, and passes it through IOControl. It must run after SKtts is created.
            /// </summary>
            private void setKeepAlive(int keepaliveTime, int keepaliveInterval)
            {
                /* marshal a 'tcp_keepalive' structure
                * Type Name       Member Name Field Size
                * ----------------------------------------
                * DWORD           onoff       4 bytes
                * DWORD           keepalivetime   4 bytes
                * DWORD           keepaliveinterval 4 bytes
                * ----------------------------------------
                * TOTAL 12 bytes */

                uint dummy = 0;
                byte[] inOptionValues = new byte[Marshal.SizeOf(dummy) * 3];

                BitConverter.GetBytes((uint)(keepaliveTime)).CopyTo(inOptionValues, 0);
                BitConverter.GetBytes((uint)keepaliveTime).CopyTo(inOptionValues, Marshal.SizeOf(dummy));
                BitConverter.GetBytes((uint)(keepaliveInterval)).CopyTo(inOptionValues, Marshal.SizeOf(dummy) * 2);

                thmast.SKtts.IOControl(System.Net.Sockets.IOControlCode.KeepAliveValues, inOptionValues, null);
            }


        }

        /// <summary>
        /// Reads the socket, splits the stream into frames and hands them on.
        /// </summary>
        private class WorkerRead
        {
            private Master thmast;
            /// <summary>
            /// Receive reads at most 1024 bytes per call.
            /// </summary>
            private const int b_size = 1024;
            private byte[] bufm;
            private string temp;

            private int nbyte = 0;

            public WorkerRead(Master thmast)
            {
                this.thmast = thmast;
            }

            /// <summary>
            /// Synchronized locks this WorkerRead instance, so runRead and W_buf share a lock.
            /// </summary>
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            public void runRead()
            {
                string ss = " " + vocab[DefConst.loc, 2];
                if (thmast.sessionType == 1)
                    ss = " " + vocab[DefConst.loc, 3];
                else if (thmast.sessionType == 2)
                    ss = " " + vocab[DefConst.loc, 4];
                else if (thmast.sessionType == 3)
                    ss = " " + vocab[DefConst.loc, 20];


                string msg = vocab[DefConst.loc, 9] + " " + thmast.Amast + " " + ss;
                if (thmast.h_mflg[0])
                    thmast.logSys.writelog(msg);
                else
                {
                    if (thmast.logSys.fl_consol)
                        Console.Out.WriteLine(thmast.logSys.letDate() + msg);
                }
                // Allocated once and reused for every Receive.
                bufm = new byte[b_size];

                // A pass that reaches the connected socket always ends with end_thr cleared in the
                // finally block, so the loop body then runs once.
                do
                {
                    if ((thmast.SKtts != null) && thmast.SKtts.Connected){
                        try {
                            // Receive blocks. A return of 0 means the peer closed the connection,
                            // which ends the inner loop.
                            while ((nbyte = thmast.SKtts.Receive(bufm)) > 0) {
                                // Once end_thr is cleared or STS is 2, the bytes just read are
                                // dropped and reading stops.
                                if (!(thmast.end_thr && (thmast.STS != 2))) break;
                                temp = thmast.buftemp;
                                for (int i = 0; i < nbyte; i++) {
                                    // Bytes are mapped one by one to chars. Only '\r' ends a
                                    // frame, so any '\n' stays in the text. Example:
                                    // "???2POLL\r???21" completes "???2POLL" and keeps "???21" for
                                    // the next chunk.
                                    char c = (char)bufm[i];
                                    if (!(c == '\r')) temp += c;
                                    else
                                    {
                                        // Consecutive carriage returns produce empty text, which
                                        // is ignored.
                                        if (temp.Length > 0){
                                            thmast.BUFelem.Frame = temp;
                                            thmast.BUFelem.NAMEm = thmast.Amast;

                                            // A POLL reply is not queued. It only proves the link
                                            // is alive and rearms the 60-second countdown.
                                            if (temp.Contains("???2POLL"))
                                            {
                                                thmast.monitorMaster = false;
                                                thmast.timeMonitor = initTimeMonitor;
                                            }
                                            else {
                                                // Any other frame is queued and gives the link 180
                                                // seconds.
                                                W_buf();
                                                thmast.monitorMaster = false;
                                                thmast.timeMonitor = initTimeMonitor1;
                                            }
                                            temp = "";
                                            msg = "from " + thmast.BUFelem.NAMEm + " frame = " + thmast.BUFelem.Frame;
                                            if (thmast.h_mflg[0])
                                                thmast.logSys.writelog(msg);
                                            else {
                                                if (thmast.logSys.fl_consol)
                                                    Console.Out.WriteLine(thmast.logSys.letDate() + msg);
                                            }

                                            // A frame beginning "???21" answers the "???20" start
                                            // command and stops timeCmd0, which prevents error 8.
                                            if (thmast.BUFelem.Frame.Substring(0, 5).Equals("???21"))
                                                thmast.timeCmd0.stopTime();


                                        }
                                    }
                                }
                                // Saves the unfinished tail for the next Receive.
                                thmast.buftemp = temp;
                            }

                        }
                        catch (Exception e) {

                            // Error codes are recorded only when the socket has actually dropped.
                            // A "Connection reset" in the exception text gives 5 instead of 4.
                            if (!thmast.SKtts.Connected)
                            {
                                thmast.STS = 2;
                                thmast.socketError = 4;
                                if (e.ToString().Contains("Connection reset"))
                                    thmast.socketError = 5;

                                if (thmast.logSys.fl_consol)
                                {
                                    Console.Out.WriteLine(thmast.logSys.letDate() +"MASTER " + thmast.Amast + " " + vocab[DefConst.loc, 10] + " " + e.Message);
                                }
                            }
                        }
                        finally {
                            // Whatever ended reading, the session is marked failed, so the timer
                            // closes the socket on its next tick.
                            thmast.STS = 2;
                            thmast.end_thr = false;
                        }
                    }
                } while (thmast.end_thr);

                msg = vocab[DefConst.loc, 11] + " " + thmast.Amast + " " + ss;
                if (thmast.h_mflg[0])
                    thmast.logSys.writelog(msg);
                else
                {
                    if (thmast.logSys.fl_consol)
                        Console.Out.WriteLine(thmast.logSys.letDate() + msg);
                }

            }

            /// <summary>
            /// Queues a copy, so the frame in the queue does not change when BUFelem is overwritten
            /// by the next frame. When the queue is full, the frame is dropped and only a console
            /// message is written.
            /// </summary>
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            private  void W_buf()
            {
                Strframe xpfrm = new Strframe();
                xpfrm.Frame = thmast.BUFelem.Frame;
                xpfrm.NAMEm = thmast.BUFelem.NAMEm;
                if (!Ttsman.hBufMast.isFull())
                    Ttsman.hBufMast.WriteBuf(xpfrm);
                else {
                    if (thmast.logSys.fl_consol)
                        Console.Out.WriteLine( thmast.logSys.letDate() + vocab[DefConst.loc, 12] + " " + thmast.Amast);
                }
            }

        }

        /// <summary>
        /// Once-a-second supervisor for liveness, the start-command timeout and closing the socket.
        /// </summary>
        private class WorkerTimer
        {
            private Master thmast;

            /// <summary>
            /// Arms the 60-second countdown before the timer thread starts.
            /// </summary>
            public WorkerTimer(Master thmast)
            {
                this.thmast = thmast;
                thmast.timeMonitor = initTimeMonitor;
                thmast.monitorMaster = false;
            }

            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            public void runTimer() {

                do
                {
                    try
                    {
                        // A socket that is no longer connected ends the loop without calling
                        // Close.
                        if ((thmast.SKtts != null) && !thmast.SKtts.Connected)
                        {
                            thmast.end_thr = false;
                        }
                        else {

                            // Close runs here, on the timer thread. If Close throws, end_thr stays
                            // set and the close is retried on the next tick.
                            if (thmast.STS == 2)
                            {
                                try
                                {
                                    thmast.SKtts.Close();
                                    thmast.end_thr = false;
                                }
                                catch (Exception e4) {
                                    if (thmast.logSys.fl_consol)
                                        Console.Out.WriteLine(e4.Message);
                                }
                            }
                            else
                            
                            if (thmast.STS == 0) {

                                // Runs about once a second. When timeMonitor runs out a POLL is
                                // sent (the send rearms it to 180 ticks); if it runs out again with
                                // no frame received, the link is declared dead with socketError 7.
                                // Only the main session (sessionType 0) polls.
                                thmast.timeMonitor--;
                                
                                // Example: after 60 quiet ticks POLL is sent. If no frame arrives
                                // in the next 180 ticks, monitorMaster is still true and
                                // socketError becomes 7.
                                if ((thmast.timeMonitor == 0) && (thmast.sessionType == 0))
                                {
                                    thmast.timeMonitor = initTimeMonitor;
                                    if (!thmast.monitorMaster)
                                    {
                                        thmast.s_cmd("POLL");
                                        thmast.monitorMaster = true;
                                    }
                                    else
                                    {
                                        thmast.socketError = 7;
                                        thmast.STS = 2;
                                    }
                                }
                            }

                        }
                        // timeCmd0 is checked on every tick regardless of STS. When decTime
                        // returns true, the session is failed and the next tick closes it.
                        if (thmast.timeCmd0.decTime()) {
                            thmast.socketError = 8;
                            thmast.STS = 2;
                        }

                    }
                    catch (Exception e1) {
                        // Any other exception stops the timer loop.
                        thmast.end_thr = false;
                        if (thmast.logSys.fl_consol)
                            Console.Out.WriteLine(e1.Message);
                    }

                    
              
                    // This one-second sleep makes all countdowns here count in seconds.
                    Thread.Sleep(1000);


                } while (thmast.end_thr);

            }

        }

        /// <summary>
        /// Armed by s_cmd for "???20" and stopped by the reader when the matching reply arrives.
        /// </summary>
        private socketIP.TimeOut timeCmd0 = null;

        /// <summary>
        /// Used by runConnect for ipDenorm.
        /// </summary>
        public socketIP.UtilitySock util = null;

        

        /// <summary>
        /// Starts no thread and leaves util, timeCmd0, logSys and SKtts null.
        /// </summary>
        public Master()
        {
        }

        /// <summary>
        /// Uses port 99 for the main session.
        /// </summary>
        public Master(string AMAST, StructMaster sm, SystemLog LOgSys, int Ses, Ttsman.Assign A_p, int i)
        {
            this.port99 = 99;
            initMast(AMAST, sm, LOgSys, Ses, A_p, i);
        }

        public Master(string AMAST, StructMaster sm, SystemLog LOgSys, int Ses, Ttsman.Assign A_p, int i, int port)
        {
            this.port99 = port;
            initMast(AMAST, sm, LOgSys, Ses, A_p, i);
        }

        /// <summary>
        /// Every field that runConnect reads is set before the connect thread starts.
        /// </summary>
        private void initMast(string AMAST, StructMaster sm, SystemLog LOgSys, int Ses, Ttsman.Assign A_p,int i )
        {
            initTabError();
            this.util = new socketIP.UtilitySock();
            this.A_parm = A_p;

            this.socketError = 0;

            this.Amast = AMAST;
            this.t_master = sm.et_master;
            this.i_mast = i;
            this.logSys = LOgSys;
            this.sessionType = Ses;
            // Example: Ses 5 becomes 0, and Ses 2 with t_master 4 also becomes 0.
            if ((sessionType > 3) || (this.t_master != 0))
                this.sessionType = 0;


            this.timeCmd0 = new socketIP.TimeOut();

            // The worker's constructor sets STS to 1 and end_thr to true here, on the caller's
            // thread.
            this.conTCP = new Master.Workerconnect(sm, this);
            this.contts = new System.Threading.Thread(new System.Threading.ThreadStart(conTCP.runConnect));
            this.contts.Name = "Sochet TCP " + Amast;
            this.contts.Start();

        }

   

        /// <summary>
        /// Closes the socket and stops the worker loops. STS ends at 1 on both outcomes. A failed
        /// close sets socketError 2 and throws TTSException.
        /// </summary>
        public void cl_socket()
        {
            try
            {
                this.SKtts.Close();
                this.end_thr = false;
            }
            catch (Exception es)
            {
                socketError = 2;
                throw new TTSException("MASTER " + Amast + " " + vocab[DefConst.loc, 0]);
            }
            finally
            {

                    this.STS = 1;
            }

        }


        /// <summary>
        /// Prefixes "???2", so s_cmd("POLL") sends "???2POLL" followed by '\r' and returns it
        /// without the '\r'. Send failures reach the caller as TTSException from tx_net.
        /// </summary>
        public string s_cmd(string TEXT) {
            string cmd = "";
            try {
                cmd = "???2" + TEXT;
                tx_net(cmd);
                if (cmd.Equals("???20"))
                {
                    timeCmd0.strTime(initTimeCmdo);
                }

            }catch (Exception eE) {
                throw eE;
            }
            return cmd;
        }

        /// <summary>
        /// Sends "???1W" plus TEXT and returns the frame sent.
        /// </summary>
        public string s_wconf(string TEXT)
        {
            string cmd = "";
            try
            {
                cmd = "???1W" + TEXT;
                tx_net(cmd);

            }
            catch (Exception eE)
            {
                throw eE;
            }
            return cmd;
        }

        /// <summary>
        /// Sends "???1R" plus TEXT and returns the frame sent.
        /// </summary>
        public string s_rconf(string TEXT)
        {
            string cmd = "";
            try
            {
                cmd = "???1R" + TEXT;
                tx_net(cmd);

            }
            catch (Exception eE)
            {
                throw eE;
            }
            return cmd;
        }


        /// <summary>
        /// Synchronized on the Master instance, so sends from the connect thread, the timer and
        /// outside callers do not interleave.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.Synchronized)]

        private void tx_net(string text) {

            // ASCII encoding turns any non-ASCII character into '?'. The '\r' terminator is the
            // same one the reader splits on.
            this.buf = System.Text.Encoding.ASCII.GetBytes(text + "\r");
            string temp = "to " + Amast + " frame = " + text;
            if (this.h_mflg[0])
                this.logSys.writelog(temp);
            else
            {
                if (this.logSys.fl_consol)
                    Console.Out.WriteLine(this.logSys.letDate() + temp);
            }

            try
            {
                this.SKtts.Send(this.buf);

                // Any successful send counts as activity: the POLL wait is cleared and 180 seconds
                // are granted.
                monitorMaster = false;

                timeMonitor = initTimeMonitor1;
            }
            catch (Exception es)
            {
                // A failed send fails the session, and the timer closes the socket on its next
                // tick.
                socketError = 3;
                STS = 2;
                throw new TTSException("MASTER " + Amast + " " + vocab[DefConst.loc, 1]);
            }

        }



        /// <summary>
        /// Slot 0 stays empty for "no error", and slots 1 to 7 take vocab columns 13 to 19.
        /// </summary>
        private void initTabError() {
            tabSocketError[0] = "";
            tabSocketError[1] = vocab[DefConst.loc, 13];
            tabSocketError[2] = vocab[DefConst.loc, 14];
            tabSocketError[3] = vocab[DefConst.loc, 15];
            tabSocketError[4] = vocab[DefConst.loc, 16];
            tabSocketError[5] = vocab[DefConst.loc, 17];
            tabSocketError[6] = vocab[DefConst.loc, 18];
            tabSocketError[7] = vocab[DefConst.loc, 19];
           
        }



        /// <summary>
        /// Uses a temporary Vsc loaded with read to convert val.
        /// </summary>
        public ArrayList convFromHex(ArrayList read, string val)
        {
            Vsc v_s = new Vsc();
            v_s.setVscGrin(read);
            return (v_s.convVar(val));
        }


        /// <summary>
        /// Uses a temporary Vsc to convert val.
        /// </summary>
        public string convToHex(object val)
        {
            Vsc v_s = new Vsc();
            return (v_s.convAscii(val));

        }

        /// <summary>
        /// Looks up the type code of i_mast with p4_let, then converts it with p4_conv.
        /// </summary>
        public string getType()
        {
            return A_parm.p4_conv(A_parm.p4_let(i_mast));
        }
        public string getDesc()
        {
           return A_parm.p4_letd(i_mast);
        }
        public int getInd()
        {
            return i_mast;
        }

        /// <summary>
        /// Returns null for entries not created on connect.
        /// </summary>
        public Vac getVAC(int i)
        {
            return VAC[i];
        }

        public Vsc getVSC(int i)
        {
            return VSC[i];
        }

        /// <summary>
        /// Returns null for slave numbers absent from sm.slaveV or whose Slave construction failed.
        /// </summary>
        public Slave getTTS(int i)
        {
            return TTS[i];
        }


    }
}
