/*
 * Wraps a UDP socket that is either connected to a destination port (client) or, with no
 * destination port, bound to a local port to receive from any sender (server). initialize parses
 * the address, binds and connects as configured, then starts a read thread and a timer thread that
 * loop while endthr is true. The read thread turns each datagram into a text or hex string and
 * stores it in the buffer that getUDP drains; the timer keeps retrying the connect while the
 * socket is bound but not connected. killer stops the loops and closes the socket.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections.ObjectModel;
using solvaZa.objectTTS.Util;
using System.Runtime.CompilerServices;

namespace solvaZa.socketIP
{
    ///<summary>
    /// className : SocketUDP
    ///--------------------------
    /// Gestisce socket  tipo Datagram.
    ///</summary> 
    public class SocketUDP
    {
        /// <summary>
        /// Used for the socket send and receive buffer sizes and for the HandBuffer capacity.
        /// </summary>
        const int capacityQue = 65536;
        const int NKB = 3;

        private AddressFamily addressFamily;
        private SocketType socketType;
        private ProtocolType protocolType;
        private IPAddress    adUDP;

        string ipUDP;
        string portUDPDest;
        string portUDPSour;
        string exLocalHost = "";
        bool endthr = false;
        /// <summary>
        /// True when no destination port was given; the read thread then receives without a
        /// connected socket.
        /// </summary>
        bool server = false;
        /// <summary>
        /// 2 before initialize, 0 after it succeeds, 1 after killer; setState can overwrite it.
        /// </summary>
        int stateUDP = 2;
        Utility util = null;
        UtilitySock utilSock = null;
        bool flHex = false;

        Collection<Object> buFUDP = null;
        HandBuffer hbufUDP = null;
        Socket socketUdp = null;

        public SocketUDP()
        {
        }
		///<summary>initialize
		///description: inizializza socket
		///&param:
		///eipUDP : 
		///&param:
		///eportUDP : 
		///&param:
		///flHex : 
		///</summary>	
        public bool initialize(String eipUDP, String eportUDPdest, String eportUDPSour, bool eflHex, bool isVac)
        {
            if (objectTTS.SignalState.isFlsecur())
            {
                try
                {
                    portUDPDest = eportUDPdest;
                    portUDPSour = eportUDPSour;
                    ipUDP = eipUDP;


                    // An address or port that does not parse throws into the catch below, and
                    // initialize returns false.
                    adUDP = IPAddress.Parse(ipUDP);
                    flHex = eflHex;
                    util = new Utility();
                    utilSock = new UtilitySock();
                    // The socket family follows the parsed address, so IPv4 and IPv6 addresses
                    // both work.
                    addressFamily = adUDP.AddressFamily;
                    socketType = SocketType.Dgram;
                    protocolType = ProtocolType.Udp;

                    socketUdp = new Socket(addressFamily, socketType, protocolType);
                    if (isVac || portUDPDest.Length == 0)
                    {
                        // Binding to the local source port happens when isVac is true, or for a
                        // server (no destination port), which senders reach only there; otherwise
                        // the system picks a port on first send.
                        socketUdp.Bind(new IPEndPoint(utilSock.getLocalAd(exLocalHost), Convert.ToInt32(portUDPSour)));
                    }
                    socketUdp.ReceiveBufferSize = capacityQue;
                    socketUdp.SendBufferSize = capacityQue;
                    // Connecting sets the default target for Send and limits Receive to datagrams
                    // from that peer.
                    if (portUDPDest.Length > 0)
                    {
                        SkConnect(ipUDP);
                    }
                    else
                    {
                        server = true;
                    }


                    // The buffer must exist before the read thread starts, since that thread
                    // writes into it; getUDP before initialize finds no buffer.
                    buFUDP = new Collection<Object>();
                    hbufUDP = new HandBuffer(buFUDP, capacityQue);
                    endthr = true;
                    readUDP = new WorkerRead(this);
                    thReadUDP = new Thread(new ThreadStart(readUDP.runRead));
                    thReadUDP.Name = "Sochet UDP " + ipUDP + "_" + portUDPDest;
                    thReadUDP.Start();
                    timerUDP = new WorkerTimer(this);
                    thTimerUDP = new Thread(new ThreadStart(timerUDP.runTimer));
                    thTimerUDP.Name = "Timer socket UDP";
                    thTimerUDP.Start();

                    // Set only after both threads started; any earlier exception returns false.
                    stateUDP = 0;
                    return true;
                }
                catch (Exception)
                {
                }
            }
            else
            {
                objectTTS.SignalState.msgBox();
            }
            return false;
        }
        #region Thread Read
        /*
		/Thread READ
		*/
        WorkerRead readUDP = null;
        Thread thReadUDP = null;
        class WorkerRead
        {
            /// <summary>
            /// Each Receive returns at most 2048 bytes of one datagram.
            /// </summary>
            const int b_size = 2048;
            byte[] bufm;
            string bufDat;
            int nbyte = 0;
            SocketUDP socketUDP = null;
            public WorkerRead(SocketUDP sockUDP)
            {
                socketUDP = sockUDP;
                bufm = new byte[b_size];
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            public void runRead()
            {
                do
                {
                    try
                    {
                        if (socketUDP.socketUdp.Connected || socketUDP.server)
                        {
                            socketUDP.socketUdp.SendTimeout = 5000;
                            nbyte = socketUDP.socketUdp.Receive(bufm);
                            socketUDP.socketUdp.SendTimeout = 0;
                            bufDat = "";
                            // Same conversion as the TCP reader: byte 0x41 gives "A" in text mode
                            // or "41" in hex mode.
                            for (int i = 0; i < nbyte; i++)
                            {
                                if (socketUDP.flHex == false)
                                {
                                    bufDat += ((char)bufm[i]).ToString();
                                }
                                else
                                {
                                    bufDat += bufm[i].ToString("X2");
                                }
                            }
                            if (bufDat.Length > 0)
                            {
                                // One string per datagram, so message boundaries match the
                                // sender's datagrams.
                                socketUDP.hbufUDP.WriteBuf(bufDat);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // Errors are swallowed, so after SkClose Receive throws on each pass until
                    // endthr is false.
                    Thread.Sleep(1);
                } while (socketUDP.endthr);//endthr
            } 
        }
        #endregion
        #region Thread Timer
        /*
        /Thread TIMER
        */
        WorkerTimer timerUDP = null;
        Thread thTimerUDP = null;
        class WorkerTimer
        {
            SocketUDP socketUDP = null;
            public WorkerTimer(SocketUDP sockUDP)
            {
                socketUDP = sockUDP;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            public void runTimer()
            {
                do
                {
                    try
                    {
                        // A server has no destination port, so SkConnect does nothing there; with
                        // a destination the connect is retried about every 1 ms until it succeeds.
                        if (!socketUDP.socketUdp.Connected && socketUDP.socketUdp.IsBound)
                        {
                            try
                            {
                                socketUDP.SkConnect(socketUDP.ipUDP);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    Thread.Sleep(1);
                } while (socketUDP.endthr);//endthr
            }
        }
        #endregion
        [MethodImpl(MethodImplOptions.Synchronized)]
        public string getUDP()
        {
            String text = "";
            // Returns "" when nothing is stored.
            if (!hbufUDP.isEmpty())
            {
                text = (String)hbufUDP.ReadBuf();

            }
            return text;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void txUDP(String text)
        {
            byte[] buf = System.Text.Encoding.ASCII.GetBytes(text);
            // Without a connected socket (server mode) Send throws to the caller; ASCII turns
            // chars above 127 into '?'.
            socketUdp.Send(buf);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void txUDPHex(byte[] buf)
        {
            socketUdp.Send(buf);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool isSkConnected()
        {
            return socketUdp.Connected;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SkClose()
        {
            if (socketUdp != null)
            {
                socketUdp.Close();
            }
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SkConnect(String ipUDP)
        {
            // A no-op when no destination port was configured.
            if (portUDPDest.Length > 0)
            {
                socketUdp.Connect(new IPEndPoint(IPAddress.Parse(ipUDP), Convert.ToInt32(portUDPDest)));
            }
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SkDisconnect()
        {
            // Disconnect(true) leaves the socket reusable, and the timer thread reconnects it
            // while it stays bound.
            socketUdp.Disconnect(true);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void killer()
        {
            // endthr is cleared before closing, so a Receive that throws on the closed socket
            // finds the loop ending.
            endthr = false;
            SkClose();
            stateUDP = 1;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public int getState()
        {
            return stateUDP;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void setState(int stateUDP)
        {
            this.stateUDP = stateUDP;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void setExLocalHost(string exLocalHost)
        {
            this.exLocalHost = exLocalHost;
        }
    }
}
