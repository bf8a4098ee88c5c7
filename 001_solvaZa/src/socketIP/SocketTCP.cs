/*
 * Keeps a TCP client connection to one server open and rebuilds it when the link is lost.
 * initialize stores the target and an event object, then starts a connect loop, a timer thread
 * (which starts its own poll thread) and a ping loop, all running while endthr is true. Each
 * successful connect runs builDSocket, which resets counters and starts a read thread that turns
 * received bytes into strings for getSocket to drain. The read end, the poll, the countdown,
 * capture flags or a failed ping mark the link lost or call resCon; resCon nulls socketTcp so the
 * connect loop reconnects, and each change is reported through the event object's conSock method.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace solvaZa.socketIP
{
    ///<summary>
    /// className : SocketTCP
    ///--------------------------
    /// Gestisce socket  tipo Stream.
    ///</summary> 
    public class SocketTCP<EV>: SocketMethod<EV>
    {
        /// <summary>
        /// Used both as the HandBuffer capacity and as the socket send and receive buffer size
        /// (65536 bytes).
        /// </summary>
        const int capacityQue = 65536;
        /// <summary>
        /// Each Receive call reads at most NKB * 1024 = 6144 bytes.
        /// </summary>
        const int NKB = 6;

        /// <summary>
        /// Reached only by reflection: a public field named "sniffer" is read, and a method
        /// "conSock(name, bool)" is invoked on each connect and reset; clexEvent caches its type.
        /// </summary>
        public EV exEvent;
        Type clexEvent;

        Socket socketTcp = null;
        byte[] buf;
        string ipServer = "";
        int portServer = 0; 
        string name = "";
        /// <summary>
        /// Byte counts since the last connect; the P copies hold the values isAlive last reported.
        /// </summary>
        int byteRcv = 0, byteRcvP = 0, byteSnd = 0, byteSndP = 0;
        /// <summary>
        /// Loop condition of every worker thread; killer sets it false to end them all.
        /// </summary>
        bool endthr = false;
        /// <summary>
        /// 2 before any connection, 0 once builDSocket succeeds, 1 after a failed attempt or a
        /// reset.
        /// </summary>
        int stateTCP = 2;
        UtilitySock utilSock = null;
        string exLocalHost = "";
        /// <summary>
        /// Milliseconds between connect attempts; isstepCon is set by setStepCon and stops the
        /// connect loop switching between 3000 and 10000.
        /// </summary>
        int stepCon = 3000;
        bool isstepCon = false;
        /// <summary>
        /// Set only when localBind gave a port; returned by getLocalEndPoint.
        /// </summary>
        IPEndPoint localEndPoint;

        CaptureInt capture = null;

        int localPort = 0;

        bool  isHex=false;

        /// <summary>
        /// isOneConn ends the connect loop after its first success; startRead holds the read thread
        /// idle until the connect thread has finished reporting the connection.
        /// </summary>
        bool isOneConn = false;
        bool startRead = false;

        /// <summary>
        /// Countdown advanced once per timer pass; reaching zero counts as a lost link. sconSock is
        /// the shared lost-link flag that the timer acts on.
        /// </summary>
        TimeOut tiConnection = null;
        bool sconSock = false;
        int connTi = 1;

        /// <summary>
        /// internSnif is true only when the sniffer was created here, and only such a sniffer is
        /// cleared and killed by this class.
        /// </summary>
        SnifferIP sniffer = null;
        bool internSnif = false;
        bool useCap = false;

        /// <summary>
        /// The read thread writes one string per Receive into this buffer; getSocket takes them
        /// out.
        /// </summary>
        Collection<Object> _bufSocket = null;
        HandBuffer _handBuFSocket = null;

        /// <summary>
        /// The constructor only builds the buffer; nothing connects until initialize runs.
        /// </summary>
        public SocketTCP(){
                _bufSocket = new Collection<Object>();
                _handBuFSocket = new HandBuffer(_bufSocket,capacityQue);
                utilSock = new UtilitySock();
        }
		///<summary>initialize
		///description: inizializza socket
		///&param:
		///ipServer : 
		///&param:
		///portServer : 
		///&param:
		///name : 
		///&param:
        ///xevent :         
		///</summary>	
        public bool initialize(string eipServer, int eportServer, string ename, EV xevent)
        {
            ipServer = eipServer;
            portServer = eportServer;
            name = ename;
            exEvent = xevent;
            // Set before any thread starts so their do-while loops keep going.
            endthr = true;
            tiConnection = new TimeOut();
            // When isFlsecur is false, no thread starts, msgBox is shown and false is returned.
            if (objectTTS.SignalState.isFlsecur())
            {
                try
                {

                    // A null xevent makes GetType throw; the catch below turns that into a false
                    // return.
                    clexEvent = exEvent.GetType();
                    if (!userTTS.StrTTS.isPcap || useCap)
                    {
                        internSnif = false;
                        try
                        {
                            // When exEvent has no such field, GetValue is called on null and
                            // throws; the empty catch leaves sniffer null so one is created below.
                            sniffer = (SnifferIP)clexEvent.GetField("sniffer").GetValue(exEvent);
                        }
                        catch (Exception)
                        {
                        }
                        if (sniffer == null)
                        {
                            internSnif = true;
                            sniffer = new SnifferIP(utilSock.getLocalAd(exLocalHost), "Sniffer_" + name);
                        }
                    }
                    // The WorkerConnect constructor parses ipServer, so an address that does not
                    // parse throws here, no thread starts and initialize returns false.
                    conClient = new WorkerConnect(this, stepCon);
                    thClient = new Thread(new ThreadStart(conClient.runConnect));
                    thClient.Name = portServer.ToString() + " " + name;
                    thClient.Start();

                    // The timer worker's constructor starts the poll thread itself.
                    timerClient = new WorkerTimer(this);
                    thTimerClient = new Thread(new ThreadStart(timerClient.runTimer));
                    thTimerClient.Name = "Socket Timer " + name;
                    thTimerClient.Start();

                    timerPing = new WorkerPing(this);
                    thTimerPing = new Thread(new ThreadStart(timerPing.runPing));
                    thTimerPing.Name = "Ping Timer " + name;
                    thTimerPing.Start();
                    // True means the threads are running, not that a connection exists; that is
                    // reported later through conSock.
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
        #region Thread Connessione
        //
		//Thread CONNECT
        //
        WorkerConnect conClient = null;
        Thread thClient = null;

        /// <summary>
        /// Connect loop: builds a new socket whenever socketTcp is null and otherwise only sleeps.
        /// </summary>
        class WorkerConnect
        {
            int stepCon;
            IPAddress remoteAd;
            AddressFamily addressFamily;
            SocketType socketType;
            ProtocolType protocolType;
            SocketTCP<EV> clientTCP;
            /// <summary>
            /// Cleared after a successful connect when isOneConn is set, which ends this loop.
            /// </summary>
            bool isAlwaysConn = true;

            public WorkerConnect(SocketTCP<EV> clientTCP, int estepCon)
            {
                this.clientTCP = clientTCP;
                this.stepCon = estepCon;
                // The remote address is fixed when the worker is built; later changes to ipServer
                // do not reach it.
                remoteAd = IPAddress.Parse(clientTCP.utilSock.ipDenorm(clientTCP.ipServer));
                addressFamily = AddressFamily.InterNetwork;
                socketType = SocketType.Stream;
                protocolType = ProtocolType.Tcp;
            }
            /// <summary>
            /// Synchronized locks this worker object, not the SocketTCP, so the loop runs alongside
            /// calls on the socket object.
            /// </summary>
            [MethodImpl(MethodImplOptions.Synchronized)]
            public void runConnect()
            {
                do
                {
                    try
                    {
                        // resCon and a failed builDSocket set socketTcp to null, which is what
                        // triggers the next attempt.
                        if (clientTCP.socketTcp == null)
                        {
                            Socket soct = new Socket(addressFamily, socketType, protocolType);
                            // Binds to localPort on the exLocalHost address only when localBind
                            // gave a positive port; otherwise the system picks one.
                            if (clientTCP.localPort > 0)
                            {
                                clientTCP.localEndPoint = new IPEndPoint(clientTCP.utilSock.getLocalAd(clientTCP.exLocalHost), clientTCP.localPort);
                                soct.Bind(clientTCP.localEndPoint);
                            }
                            // Connect blocks; a refusal or timeout throws into the outer catch,
                            // leaving socketTcp null and stateTCP 1.
                            soct.Connect(new IPEndPoint(remoteAd, clientTCP.portServer));
                            if (soct != null && soct.Connected)
                            {
                                
                                // Published to the shared field first, because builDSocket reads
                                // socketTcp.
                                clientTCP.socketTcp = soct;
                                soct = null;
                                clientTCP.builDSocket();
                                try
                                {
                                    try
                                    {
                                        Object[] param = new Object[2];
                                        param[0] = clientTCP.getName();
                                        param[1] = true;
                                        // Reports conSock(name, true); a missing method or an
                                        // exception from it is ignored.
                                        clientTCP.clexEvent.GetMethod("conSock").Invoke(clientTCP.exEvent, param);

                                    }
                                    catch (Exception)
                                    {
                                    }
                                    isAlwaysConn = !clientTCP.isOneConn;
                                    clientTCP.startRead = true;
                                    // With no value from setStepCon, the pause after a connect is
                                    // 10000 ms and is reset to 3000 ms below, so failed attempts
                                    // repeat about every 3 s.
                                    if (!clientTCP.isstepCon)
                                    {
                                        stepCon = 10000;
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        clientTCP.socketTcp = null;
                    }
                    // Covers both a failed connect and a builDSocket failure, which also nulls the
                    // socket.
                    if (clientTCP.socketTcp == null)
                    {
                        clientTCP.stateTCP = 1;
                    }
                    Thread.Sleep(stepCon);
                    if (!clientTCP.isstepCon)
                    {
                        stepCon = 3000;
                    }
                } while (clientTCP.endthr && isAlwaysConn);//endthr
            }
        }
        #endregion
        #region Thread read
        //
        //Thread READ
        //
        WorkerRead readClient = null;
        Thread thReadClient = null;
        class WorkerRead
        {
            byte[] bufm;
            string bufDat;
            SocketTCP<EV> clientTCP;
            int nbyte = 0;

            public WorkerRead(SocketTCP<EV> clientTCP)
            {
                this.clientTCP = clientTCP;
                // 6144-byte receive buffer, reused for every read.
                this.bufm = new byte[NKB * 1024];
                this.bufDat = "";
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            public void runRead()
            {
                do
                {
                
                    try
                    {
                        // When socketTcp is null the access throws, the catch sets stateTCP to 1
                        // and this thread ends; builDSocket starts a new read thread for each
                        // connection.
                        if (clientTCP.socketTcp.Connected && clientTCP.startRead)
                            {
                            // Receive blocks until data arrives; it returns 0 when the peer
                            // closes, ending the loop, while the endthr test lets a stopping loop
                            // enter so the check below exits it.
                            while((nbyte = clientTCP.socketTcp.Receive(bufm))>0 || clientTCP.endthr==false)
                             {
                            // killer has cleared endthr, so the bytes just read are dropped and
                            // the loop ends.
                            if (clientTCP.endthr == false)
                                {
                                   break;
                                }
                                clientTCP.byteRcv = clientTCP.byteRcv + nbyte;
                                bufDat = "";
                                // In text mode each byte becomes one char with that code (0x41
                                // gives "A"); in hex mode two uppercase digits, so bytes 01 FF 41
                                // give "01FF41".
                                for (int i = 0; i < nbyte; i++)
                                {
                                    if (clientTCP.isHex == false)
                                    {
                                        bufDat +=((char)bufm[i]).ToString();
                                    }
                                    else
                                    {
                                        bufDat += bufm[i].ToString("X2");
                                    }
                                }
                                if (bufDat.Length > 0)
                                {
                                    // One string per Receive, so its boundaries follow the TCP
                                    // stream, not the sender's writes.
                                    clientTCP._handBuFSocket.WriteBuf(bufDat);
                                }
                            }
                            // Connected stays true after the peer's close: flag the lost link for
                            // the timer's reset and end this read thread, as an error does.
                            clientTCP.sconSock = true;
                            break;
                        }
                    }
                    catch (Exception)
                    {
                        // An error ends this read thread; the timer, poll or ping threads detect
                        // the loss.
                        clientTCP.stateTCP = 1;
                        break;
                    }
                    Thread.Sleep(1);
                } while (clientTCP.endthr);//endthr
            }
        }
        #endregion
        #region Thread Timer
        /*
		/Thread TIMER
		*/
        WorkerTimer timerClient = null;
        Thread thTimerClient = null;
        class WorkerTimer
        {
            SocketTCP<EV> clientTCP;
            /// <summary>
            /// The poll thread belongs to this timer worker and is started in its constructor.
            /// </summary>
            WorkerPoll timerPoll = null;
            Thread thTimerPoll = null;

            public WorkerTimer(SocketTCP<EV> clientTCP)
            {
                this.clientTCP = clientTCP;
                timerPoll = new WorkerPoll(clientTCP);
                thTimerPoll = new Thread(new ThreadStart(timerPoll.runTimer));
                thTimerPoll.Name = "Socket Poll " + clientTCP.name;
                thTimerPoll.Start();

            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            public void runTimer()
            {
                do
                {
                    try
                    {
                        if (clientTCP.useCap && clientTCP.capture != null)
                        {
                            // With capture in use, a FIN or RST flag, a closed socket or the
                            // countdown reaching zero marks the link lost; resFlg clears the flags
                            // so each one is handled once.
                            if (!clientTCP.socketTcp.Connected || clientTCP.capture.getFlFIN() || clientTCP.capture.getFlRST() || clientTCP.tiConnection.decTime())
                            {
                                clientTCP.capture.resFlg();
                                clientTCP.sconSock = true;
                            }
                            // A captured frame reloads a running countdown to its start value (for
                            // example 5000 after startTimeout(5000)); a stopped countdown stays
                            // stopped.
                            if (clientTCP.capture.getIsFrame())
                            {
                                if (!clientTCP.tiConnection.isAbil())
                                {
                                    clientTCP.tiConnection.strTime(clientTCP.tiConnection.getStartTime());
                                }
                                clientTCP.capture.resIsFrame();
                            }
                        }
                        else
                        {
                            if (!clientTCP.socketTcp.Connected || clientTCP.tiConnection.decTime())
                            {
                                clientTCP.sconSock = true;
                            }
                        }
                        // The reset waits until Available is 0, so bytes already received can
                        // still be read before the socket closes. With no socket, the access
                        // throws and the pass is skipped.
                        if (clientTCP.socketTcp.Available == 0 && clientTCP.sconSock == true)
                        {
                            clientTCP.resCon();
                        }
                    }
                    catch (Exception)
                    {
                    }
                    Thread.Sleep(1);
                } while (clientTCP.endthr);//endthr
            }
        }
        /*
		/Thread POLL
		*/
        class WorkerPoll
        {
            SocketTCP<EV> clientTCP;

            public WorkerPoll(SocketTCP<EV> clientTCP)
            {
                this.clientTCP = clientTCP;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            public void runTimer()
            {
                do
                {
                    try
                    {
                        // Poll waits up to 3,000,000 microseconds (3 s) for an error state, so a
                        // pass takes up to 3 s; with no socket it throws and the loop retries
                        // after 1 ms.
                        if (!clientTCP.socketTcp.Connected || clientTCP.socketTcp.Poll(3000000, SelectMode.SelectError))
                        {
                            clientTCP.sconSock = true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    Thread.Sleep(1);
                } while (clientTCP.endthr);//endthr
            }
        }
        #endregion
        #region Thread ping
        WorkerPing timerPing = null;
        Thread thTimerPing = null;
        class WorkerPing
        {
            SocketTCP<EV> clientTCP;

            public WorkerPing(SocketTCP<EV> clientTCP)
            {
                this.clientTCP = clientTCP;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            public void runPing()
            {
                do
                {
                    try
                    {
                        // Runs the system ping on the server address through cmd.exe, waits for it
                        // to exit, then pauses 2 s.
                        int exitCode = -1;
                        IPAddress pingAd = IPAddress.Parse(clientTCP.utilSock.ipDenorm(clientTCP.ipServer));
                        System.Diagnostics.Process proc = new System.Diagnostics.Process();
                        System.Diagnostics.ProcessStartInfo procStartInfo =
                             new System.Diagnostics.ProcessStartInfo();
                        procStartInfo.FileName = "cmd.exe";
                        procStartInfo.Arguments = "/C ping " + pingAd.ToString();
                        procStartInfo.RedirectStandardOutput = true;
                        procStartInfo.UseShellExecute = false;
                        procStartInfo.CreateNoWindow = true;
                        proc.StartInfo = procStartInfo;
                        proc.Start();
                        proc.WaitForExit();
                        exitCode = proc.ExitCode;
                       
                        // Exit code 0 counts as reachable; any other code calls resCon, which
                        // reports conSock(name, false) again on each failed pass even while no
                        // socket is open.
                        if (exitCode == 0)
                        {
                            using (System.IO.StreamReader reader = proc.StandardOutput)
                            {
                                string result = reader.ReadToEnd();
                            }
                        }
                        else
                        {
                            clientTCP.resCon();
                        }
                    }
                    catch (Exception)
                    {
                    }
                    Thread.Sleep(2000);
                } while (clientTCP.endthr);//endthr
            }
        }
        #endregion

        [MethodImpl(MethodImplOptions.Synchronized)]
        void builDSocket()
        {
            // Runs on the connect thread with the new socket already in socketTcp; clearing the
            // counters makes isAlive compare from zero.
            endthr = true;
            sconSock = false;
            byteRcv = 0;
            byteRcvP = 0;
            byteSnd = 0;
            byteSndP = 0;

            try
            {
                socketTcp.ReceiveBufferSize = capacityQue;
                socketTcp.SendBufferSize = capacityQue;
                // Keep-alive is set through utilSock with the values 240000 and 10000.
                utilSock.setKeepAlive(socketTcp, 240000, 10000);
                // A new read thread is started for each connection.
                readClient = new WorkerRead(this);
                thReadClient = new Thread(new ThreadStart(readClient.runRead));
                thReadClient.Name = "Socket Lettura  " + name;
                thReadClient.Start();
                // 0 marks the connection as up for getState.
                stateTCP = 0;

                // The connected socket's local port goes to the Capture constructor on the first
                // connect and to setDport on later ones.
                IPEndPoint localEndPoint = (IPEndPoint)socketTcp.LocalEndPoint;
                IPAddress localAddress = utilSock.getLocalAd(exLocalHost);

                // A capture is made only when the StrTTS.isPcap flag is false or useCap is set,
                // the same test as for the sniffer.
                if (capture == null)
                {
                    if (!userTTS.StrTTS.isPcap || useCap)
                    {
                        capture = new Capture(ipServer, portServer, localEndPoint.Port, sniffer, name);
                    }
                }
                else
                {
                    capture.setDport(localEndPoint.Port);
                }
            }
            catch (Exception)
            {
                // On any failure the socket reference is dropped so the connect loop tries again.
                stateTCP = 1;
                socketTcp = null;
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public string getSocket()
        {
            String text="";
            try
            {
                if (!_handBuFSocket.isEmpty())
                {
                    // Returns one stored string per call, and "" when nothing is stored or reading
                    // fails.
                    text = (String)_handBuFSocket.ReadBuf();

                }
            }
            catch (Exception)
            {
            }
            return text;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool isEmpty()
        {
            return _handBuFSocket.isEmpty();
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void txSocket(String text)
        {
            // Encoding.ASCII turns each char above 127 into '?'. An empty text or a missing socket
            // sends nothing.
            buf = System.Text.Encoding.ASCII.GetBytes(text);
            if (socketTcp != null && buf.Length != 0)
            {
                try
                {
                    socketTcp.Send(buf);
                    byteSnd += buf.Length;
                }
                catch (Exception)
                {
                    // A failed Send resets the connection and reports it through conSock.
                    resCon();
                }
            }
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void txTCPHex(byte[] buf)
        {
            // A null array throws to the caller, because the length test is outside the try.
            if (socketTcp != null && buf.Length != 0)
            {
                try
                {
                    socketTcp.Send(buf);
                    byteSnd += buf.Length;
                }
                catch (Exception)
                {
                    resCon();
                }
            }
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool isAlive()
        {
            // True when bytes were received or sent since the previous call. Only the changed side
            // is copied, receive first: if 100 bytes came in and 20 went out, the next two calls
            // return true and the third false.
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
            {
                return false;
            }
        }

        /// <summary>
        /// Not marked Synchronized, but skTcpClose takes the object lock; it is called by the
        /// workers and by the send methods on error.
        /// </summary>
        public void resCon()
        {
            stateTCP = 1;
            tiConnection.stopTime();
            if (capture != null)
            { 
                capture.resFlg();
                capture.resIsFrame();
            }
            // Closing leaves socketTcp null, so the connect loop builds a new connection on its
            // next pass.
            skTcpClose();
            try
                {
                    Object[] param = new Object[2];
                    param[0] = getName();
                    param[1] = false;
                    clexEvent.GetMethod("conSock").Invoke(exEvent, param);
                }
                catch(Exception)
                {
                }
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void skTcpClose()
        {
            if (socketTcp != null)
            {
                // Shutdown before Close so both directions are ended; a link the peer reset or
                // dropped throws here, and is closed all the same.
                try
                {
                    socketTcp.Shutdown(SocketShutdown.Both);
                    socketTcp.Disconnect(false);
                }
                catch (Exception)
                {
                }
                socketTcp.Close();
            }
            // Clearing sconSock and startRead leaves the new connection free of the old loss flag
            // and holds its reader until the connect thread releases it.
            socketTcp = null;
            sconSock = false;
            startRead = false;
            // Only a sniffer created by initialize has its buffer cleared.
            if (internSnif && (!userTTS.StrTTS.isPcap || useCap))
            {
                sniffer.getHandBuFSocket().ClearBuf();
                if (capture != null)
                {
                    capture.resPunConsu();
                }
            }
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void killer()
        {
            // an error in closing the socket does not keep the workers running
            try
            {
                skTcpClose();
            }
            catch (Exception)
            {
            }
            // Order: close the socket, kill the capture and its own sniffer, then clear endthr so
            // every loop ends after its current pass; the threads are not joined.
            if (capture != null)
            {
                capture.killer();
            }
            capture = null;
            if (internSnif && (!userTTS.StrTTS.isPcap || useCap))
            {
                if (sniffer != null)
                {
                    sniffer.killer();
                }
                sniffer = null;
            }
            stateTCP = 1;
            endthr = false;//thread termina
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public Socket letSocket()
        {
            return socketTcp;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int getState()
        {
            return stateTCP;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void setExLocalHost(string exLocalHost)
        {
            this.exLocalHost = exLocalHost;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IPEndPoint getLocalEndPoint()
        {
            return localEndPoint;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void setStepCon(int stepCon)
        {
            // WorkerConnect copies stepCon when initialize runs, so this takes effect only before
            // initialize; later it just stops the 3000/10000 switching.
            this.stepCon = stepCon;
            this.isstepCon = true;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public string getName()
        {
            return name;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void localBind(int port)
        {
            // Read on each connect attempt, so it applies from the next attempt.
            this.localPort = port;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public TimeOut getTiConnection()
        {
            return tiConnection;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void stopTimeout()
        {
            tiConnection.stopTime();
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void startTimeout(int connTi)
        {
            // Starts the countdown at connTi timer passes; each captured frame can reload it.
            this.connTi = connTi;
            tiConnection.strTime(connTi);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void setHexData(bool isHex)
        {
            // Read for each received chunk, so it can change while connected.
            this.isHex = isHex;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void setIsOneConn(bool isOne)
        {
            // Read by the connect thread after each successful connect.
            isOneConn = isOne;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void setUseCap(bool isUse)
        {
            // Read by initialize and builDSocket, so it must be set before initialize to choose
            // capture mode.
            useCap = isUse;
        }
    }
}
