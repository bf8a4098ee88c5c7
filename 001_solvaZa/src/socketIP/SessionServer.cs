/*
 * Runs one accepted TCP connection on the server side: the constructor takes the socket and the
 * server's event handler, then starts a read thread, a timer thread and, from the timer, a poll
 * thread, all looping while endthr is true. The reader turns each received chunk into a string and
 * queues it in a HandBuffer, which callers drain with getSocket; txSocket and txTCPHex send. The
 * reader, the poll thread and the timer raise the shared sconSock flag on a lost link, the timer
 * also when the capture reports FIN or RST. The timer then closes the socket and calls the
 * handler's conSockServer by reflection with false, as the build called it with true. killer ends
 * every loop by clearing endthr.
 */
using solvaZa.userTTS;
using solvaZa.objectTTS;
using System;
using System.Net;
using System.Net.Sockets;

using System.Text;

using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading;

namespace solvaZa.socketIP
{
    public class SessionServer<EV>
    {
        /// <summary>
        /// Used both as the HandBuffer capacity and as the socket's send and receive buffer size.
        /// </summary>
        private const int capacityQue = 65536;
        /// <summary>
        /// Read buffer size in KB: 6 × 1024 = 6144 bytes, the most one Receive can put into one
        /// queued chunk.
        /// </summary>
        private const int NKB = 6;
        private EV exEvent = default(EV);
        /// <summary>
        /// Runtime type of exEvent, used to find the handler's conSockServer method and sniffer
        /// field by name. It stays null when exEvent is null, and each reflective call then throws
        /// inside its own try and is skipped.
        /// </summary>
        private System.Type clexEvent = null;

        private String name = "";
        /// <summary>
        /// Despite the name, true keeps the read, timer and poll loops running; killer sets it
        /// false to end them.
        /// </summary>
        private bool endthr = false;
        /// <summary>
        /// 2 before the build, 0 once the threads are up, 1 after a failed build, a read error,
        /// resCon or killer.
        /// </summary>
        private int stateTCP = 2;
        private UtilitySock utilSock = null;
        private Collection<object> bufSocket = null;
        private HandBuffer handBuFSocket = null;
        private byte[] buf;
        private Socket socketTcp = null;
        private int portTcp = 0;
        private ServerTCP<EV> serverTCP = null;
        private String remoteIP = "";
        private int remotePort;
        private bool isHex = false;
        /// <summary>
        /// Running byte totals, added to by the reader and by the two send methods.
        /// </summary>
        private int byteRcv;
        /// <summary>
        /// byteRcvP and byteSndP hold the totals seen at the last isAlive call.
        /// </summary>
        private int byteRcvP;
        private int byteSnd;
        private int byteSndP;
        private TimeOut tiConnection = null;
        /// <summary>
        /// Default timeout handed to strTime at build; timeCon holds the value the reader re-arms
        /// with, which startTimeout can change.
        /// </summary>
        private const int connTi = 120;
        private int timeCon;
        /// <summary>
        /// Lost-link flag: the reader sets it on a graceful close, the timer on a timeout or a
        /// captured FIN or RST, and the poll thread on an error or lost connection. Only the timer
        /// acts on it, and skTcpClose clears it.
        /// </summary>
        private bool sconSock = false;
        /// <summary>
        /// Gate for the reader, which reads nothing until the handler has accepted the session in
        /// builDSocket.
        /// </summary>
        private bool startRead = false;
        private SnifferIP sniffer = null;
        private CaptureInt capture = null;
        /// <summary>
        /// True only when builDSocket made the sniffer itself, so only then does this session kill
        /// it or empty its queue.
        /// </summary>
        private bool internSnif = false;
        /// <summary>
        /// When true, the timer also watches the capture for FIN or RST; it is set through
        /// setUseCap.
        /// </summary>
        private bool useCap = false;
        private WorkerRead readServer = null;
        private Thread thReadServer = null;
        private WorkerTimer timerServer = null;
        private Thread thTimerServer = null;


        /// <summary>
        /// Takes over a socket the server has already accepted and gets the event handler from the
        /// server.
        /// </summary>
        public SessionServer(ServerTCP<EV> serverTCP, Socket socketTcp)
        {
            this.serverTCP = serverTCP;
            exEvent = serverTCP.exEvent;
            this.socketTcp = socketTcp;
            utilSock = new UtilitySock();
            try
            {
                clexEvent = exEvent.GetType();
            }
            catch (Exception ex)
            {
            }
            // With isPcap false, a sniffer held in the handler's public field named sniffer is
            // reused. If the field is missing or null, builDSocket makes its own.
            if (!StrTTS.isPcap)
            {
                internSnif = false;
                try
                {
                    sniffer = (SnifferIP)clexEvent.GetField("sniffer").GetValue(exEvent);
                }
                catch (Exception ex)
                {
                }
            }
            // The session is built only when isFlsecur returns true; otherwise the queue, socket
            // setup and threads are all skipped.
            if (SignalState.isFlsecur())
            {
                bufSocket = new Collection<object>();
                handBuFSocket = new HandBuffer(bufSocket, capacityQue);
                builDSocket();
            }
            else
            {
                SignalState.msgBox();
            }
        }

        /// <summary>
        /// Synchronized locks this session, so the build and the other Synchronized members here
        /// run one at a time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void builDSocket()
        {
            // Set before any thread starts, since each worker loop is a do-while on this flag and
            // would stop after one pass if it were false.
            endthr = true;
            sconSock = false;
            byteRcv = 0;
            byteRcvP = 0;
            byteSnd = 0;
            byteSndP = 0;
            // The timeout is armed with the default before reading starts; the reader arms it
            // again with timeCon on every chunk.
            timeCon = connTi;
            tiConnection = new TimeOut();
            tiConnection.strTime(timeCon);
            try
            {
                socketTcp.ReceiveBufferSize = capacityQue;
                socketTcp.SendBufferSize = capacityQue;
                utilSock.setKeepAlive(socketTcp, 240000, 10000);
                IPEndPoint localEP = (IPEndPoint)socketTcp.LocalEndPoint;
                portTcp = localEP.Port;
                string LocalIP = localEP.Address.ToString();
                IPEndPoint remoteEP = (IPEndPoint)socketTcp.RemoteEndPoint;
                remoteIP = remoteEP.Address.ToString();
                remotePort = remoteEP.Port;
                // The remote address and remote port joined by an underscore; this also names the
                // threads and an internal sniffer.
                name = remoteIP + "_" + remotePort;
                // useCap is still false here because builDSocket runs only from the constructor,
                // so capture and sniffer are set up only when isPcap is false.
                if (!StrTTS.isPcap || useCap)
                {
                    if (sniffer == null)
                    {
                        internSnif = true;
                        sniffer = new SnifferIP(new IPAddress(localEP.Address.GetAddressBytes()), "Sniffer_" + name);
                    }
                    capture = new Capture(remoteIP, remoteEP.Port, portTcp, sniffer, serverTCP.getName());
                }
                // The reader starts before startRead is set, so it idles until the handler call
                // below succeeds. WorkerTimer's constructor also starts the poll thread, which
                // makes three threads per session.
                readServer = new WorkerRead(this);
                thReadServer = new Thread(readServer.runRead);
                thReadServer.Name = "Socket Lettura " + serverTCP.getName() + " " + name;
                thReadServer.Start();
                timerServer = new WorkerTimer(this);
                thTimerServer = new Thread(timerServer.runTimer);
                thTimerServer.Name = "Socket Timer " + serverTCP.getName() + " " + name;
                thTimerServer.Start();
                stateTCP = 0;
                try
                {
                    object[] args = new object[3] { serverTCP.getName(), true, this };
                    clexEvent.GetMethod("conSockServer").Invoke(exEvent, args);
                    // Set only when the handler call returns without throwing; if it throws, or
                    // clexEvent is null, the reader keeps idling.
                    startRead = true;
                }
                catch (Exception ex)
                {
                }
            }
            catch (Exception ex)
            {
                // A failure anywhere in setup marks the session failed and drops the socket;
                // threads started before the failure keep looping until killer.
                stateTCP = 1;
                socketTcp = null;
            }
        }

        /// <summary>
        /// Returns the next queued chunk, or an empty string when the queue is empty or the read
        /// throws. A chunk is plain characters or hex text, depending on isHex when it was read.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public String getSocket()
        {
            String Svalue = "";
            try
            {
                if (!handBuFSocket.isEmpty())
                {
                    Svalue = (String)handBuFSocket.ReadBuf();
                }
            }
            catch (Exception ex)
            {
            }
            return Svalue;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool isEmpty()
        {
            return handBuFSocket.isEmpty();
        }

        /// <summary>
        /// Encoding.ASCII turns each character outside 0 to 127 into '?'. Empty text or a closed
        /// socket sends nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void txSocket(String text)
        {
            buf = Encoding.ASCII.GetBytes(text);
            if (socketTcp != null && buf.Length != 0)
            {
                try
                {
                    socketTcp.Send(buf);
                    byteSnd += buf.Length;
                }
                catch (Exception ex)
                {
                    // A failed send drops the connection and tells the handler, through resCon.
                    resCon();
                }
            }
        }

        /// <summary>
        /// Sends raw bytes unchanged; the parameter hides the buf field, which only txSocket uses.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void txTCPHex(byte[] buf)
        {
            if (socketTcp != null && buf.Length != 0)
            {
                try
                {
                    socketTcp.Send(buf);
                    byteSnd += buf.Length;
                }
                catch (Exception ex)
                {
                    resCon();
                }
            }
        }

        /// <summary>
        /// Reports traffic since the previous call: with byteRcv 500 and byteRcvP 300 it returns
        /// true and sets byteRcvP to 500. Only one snapshot moves per call, so if both totals
        /// changed, the next call returns true for the send side.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool isAlive()
        {
            if (byteRcvP != byteRcv)
            {
                byteRcvP = byteRcv;
                return true;
            }
            else if (byteSndP != byteSnd)
            {
                byteSndP = byteSnd;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Drops only the connection: it is not Synchronized itself, leaves endthr set so the
        /// worker loops keep running, and tells the handler with false.
        /// </summary>
        public void resCon()
        {
            stateTCP = 1;
            if (capture != null)
            {
                capture.resFlg();
            }
            skTcpClose();
            try
            {
                object[] args = new object[3] { serverTCP.getName(), false, this };
                clexEvent.GetMethod("conSockServer").Invoke(exEvent, args);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Closes the socket first, so a reader blocked in Receive throws and leaves. Then it kills
        /// the capture and any sniffer this session made, and clears endthr to end all three loops.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void killer()
        {
            skTcpClose();
            if (capture != null)
            {
                capture.killer();
            }
            capture = null;
            // A sniffer taken from the handler is left running.
            if (internSnif && (!StrTTS.isPcap || useCap))
            {
                if (sniffer != null)
                {
                    sniffer.killer();
                }
                sniffer = null;
            }
            stateTCP = 1;
            endthr = false;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void skTcpClose()
        {
            if (socketTcp != null)
            {
                // A link the peer reset or dropped throws on Shutdown, and is closed all the same.
                try
                {
                    socketTcp.Shutdown(SocketShutdown.Both);
                    socketTcp.Disconnect(false);
                }
                catch (Exception ex)
                {
                }
                socketTcp.Close();
            }
            socketTcp = null;
            sconSock = false;
            startRead = false;
            // With an internal sniffer, its queue is emptied so packets of the closed link do not
            // stay in it, and the capture is reset through resPunConsu.
            if (internSnif && (!StrTTS.isPcap || useCap))
            {
                sniffer.getHandBuFSocket().ClearBuf();
                capture.resPunConsu();
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public Socket getSocketTcp()
        {
            return socketTcp;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public int getState()
        {
            return stateTCP;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public String getName()
        {
            return name;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public String getRemoteIP()
        {
            return remoteIP;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public int getRemotePort()
        {
            return remotePort;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void stopTimeout()
        {
            tiConnection.stopTime();
        }

        /// <summary>
        /// The new value becomes timeCon, so later chunks re-arm with it too. After stopTimeout,
        /// the next received chunk also re-arms the timeout.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void startTimeout(int econnTi)
        {
            timeCon = econnTi;
            tiConnection.strTime(econnTi);
        }

        /// <summary>
        /// Takes effect from the next byte the reader decodes, even in the middle of a chunk.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void setHexData(bool isHex)
        {
            this.isHex = isHex;
        }

        /// <summary>
        /// Affects the timer's FIN/RST watch and the sniffer teardown in killer and skTcpClose;
        /// whether a capture exists was decided at build.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void setUseCap(bool isUse)
        {
            useCap = isUse;
        }

        /// <summary>
        /// Reader thread body. Its Synchronized locks this worker, not the session, so the blocking
        /// Receive holds no lock the session's methods need.
        /// </summary>
        private class WorkerRead
        {
            private byte[] bufm;
            private string bufDat;
            private SessionServer<EV> sessionTCP = null;
            private int nbyte = 0;

            public WorkerRead(SessionServer<EV> sessionTCP)
            {
                this.sessionTCP = sessionTCP;
                bufm = new byte[NKB * 1024];
                bufDat = "";
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            public void runRead()
            {
                do
                {
                    try
                    {
                        // Until the handler has accepted the session, or while the socket is not
                        // connected, each pass only sleeps 1 ms.
                        if (sessionTCP.socketTcp.Connected && sessionTCP.startRead)
                        {
                            // Receive blocks until data arrives, and 0 means the peer closed. The
                            // !endthr half lets the body run once more after killer clears the
                            // flag, only to break out.
                            while ((nbyte = sessionTCP.socketTcp.Receive(bufm)) > 0 || !sessionTCP.endthr)
                            {
                                if (!sessionTCP.endthr)
                                {
                                    break;
                                }
                                // Each chunk calls strTime again with timeCon, the same call that
                                // armed the timeout at build.
                                sessionTCP.tiConnection.strTime(sessionTCP.timeCon);
                                sessionTCP.byteRcv += nbyte;
                                bufDat = "";
                                // Each byte becomes one char of the same value, or with isHex two
                                // uppercase hex digits: bytes 0x41 0x0A give "A\n" as text or
                                // "410A" as hex.
                                for (int l = 0; l < nbyte; l++)
                                {
                                    if (!sessionTCP.isHex)
                                    {
                                        bufDat = bufDat + (char)bufm[l];
                                    }
                                    else
                                    {
                                        bufDat = bufDat + bufm[l].ToString("X2");
                                    }
                                }
                                if (bufDat.Length > 0)
                                {
                                    // Chunks follow Receive, not the sender's messages, so one
                                    // message may be split across chunks, or several may share one
                                    // chunk.
                                    sessionTCP.handBuFSocket.WriteBuf(bufDat);
                                }
                            }
                            // Connected stays true after the peer's close: flag the lost link for
                            // the timer's close and end this read thread, as an error does.
                            sessionTCP.sconSock = true;
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any read error marks the session failed and ends this thread for good.
                        // This includes the throw after skTcpClose has closed the socket or set it
                        // to null.
                        sessionTCP.stateTCP = 1;
                        break;
                    }
                    Thread.Sleep(1);
                }
                while (sessionTCP.endthr);
            }
        }

        private class WorkerTimer
        {
            private SessionServer<EV> sessionTCP;
            /// <summary>
            /// decTime runs once every 100 passes; at 5 ms of sleep per pass, that is about every
            /// 500 ms plus loop time.
            /// </summary>
            private int stepTimer = 100;
            private int timeout = 0;
            private WorkerPoll timerPoll = null;
            private Thread thTimerPoll = null;

            public WorkerTimer(SessionServer<EV> sessionTCP)
            {
                this.sessionTCP = sessionTCP;
                timeout = stepTimer;
                timerPoll = new WorkerPoll(sessionTCP);
                thTimerPoll = new Thread(timerPoll.runTimer);
                thTimerPoll.Name = "Session Poll " + sessionTCP.name;
                thTimerPoll.Start();
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            public void runTimer()
            {
                do
                {
                    try
                    {
                        timeout--;
                        if (timeout == 0)
                        {
                            timeout = stepTimer;
                            if (sessionTCP.tiConnection.decTime())
                            {
                                sessionTCP.sconSock = true;
                            }
                        }
                        // The capture's FIN and RST flags count only when useCap is true.
                        if (sessionTCP.capture != null && sessionTCP.useCap)
                        {
                            if (sessionTCP.capture.getFlFIN() || sessionTCP.capture.getFlRST())
                            {
                                sessionTCP.sconSock = true;
                            }
                        }
                        // The close waits until no received bytes are left waiting on the socket.
                        // Once it is closed, socketTcp is null, and Available throws on every pass
                        // into the catch below until killer ends the loop.
                        if (sessionTCP.socketTcp.Available == 0 && sessionTCP.sconSock)
                        {
                            sessionTCP.skTcpClose();
                            try
                            {
                                // Tells the handler the link is down, with the same arguments that
                                // resCon uses.
                                object[] args = new object[3] { sessionTCP.serverTCP.getName(), false, sessionTCP };
                                sessionTCP.clexEvent.GetMethod("conSockServer").Invoke(sessionTCP.exEvent, args);
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                    Thread.Sleep(5);
                }
                while (sessionTCP.endthr);
            }
        }

        /// <summary>
        /// Poll thread body: it flags the link as lost when the socket is no longer connected or
        /// reports an error.
        /// </summary>
        private class WorkerPoll
        {
            private SessionServer<EV> sessionTCP = null;

            public WorkerPoll(SessionServer<EV> sessionTCP)
            {
                this.sessionTCP = sessionTCP;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            public void runTimer()
            {
                do
                {
                    try
                    {
                        // Poll waits up to 3,000,000 µs = 3 s for an error, so on a healthy socket
                        // each pass takes about 3 s. Connected turns false once an operation on
                        // the socket has failed.
                        if (!sessionTCP.socketTcp.Connected || sessionTCP.socketTcp.Poll(3000000, SelectMode.SelectError))
                        {
                            sessionTCP.sconSock = true;
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                    Thread.Sleep(1);
                }
                while (sessionTCP.endthr);
            }
        }
    }
}
