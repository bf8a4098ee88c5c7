/*
 * Moves files between a local path and a machine, either over a TCP socket when the connection's
 * devType is Generic TCP/IP or through a shared folder when it is Folder. putPARP sends the local
 * file when direction is "0" or "D"; otherwise it fetches the machine's copy into that path and
 * stores an Ok or Fail status, which signalPARP hands out once. For a TCP fetch, putPARP raises
 * startUpload and waits for endUpload, which the RThreand worker started by the constructor sets
 * once the socket has been quiet for a countdown. conSock, called back by the socket, keeps
 * statePart and isConPARP in step with the link.
 */
using solvaZa.machine.connMachine;
using solvaZa.objectTTS;
using solvaZa.objectTTS.DB;
using solvaZa.objectTTS.Util;
using solvaZa.socketIP;
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading;
namespace solvaZa.machine
{
    public class ManPartProgram
    {
        /// <summary>
        /// Compared with conn.devType. Any other value leaves the socket and the folder path unset,
        /// but the worker thread is still started.
        /// </summary>
        public const string GENERIC = "Generic TCP/IP";
        public const string FOLDER = "Folder";
        ConnMachine<PartProgparm> machconn;
        Ttsman man;
        int row = 0;
        /// <summary>
        /// Value returned by statePARP: 0 while connected, or from the start for a folder, and 1
        /// while the socket is down.
        /// </summary>
        int statePart;
        string ipDevice = "";
        int portDevice = 0;
        string localIP = "";
        string pathFileShared = "";
        /// <summary>
        /// Pause in milliseconds after each line when sending; 0 sends the whole file in one write.
        /// </summary>
        int newLine = 0;
        /// <summary>
        /// Countdown, in 10 ms worker passes, allowed for the first data of a fetch.
        /// </summary>
        int startUpL = 0;
        SocketTCP<ManPartProgram> socketPARP = null;
        bool isConPARP = false;
        Utility fileMan = null;
        RThreand tHPARP;
        //variabili prog
        bool startUpload = false;
        bool endUpload = false;
        /// <summary>
        /// Countdown that the worker decrements on each pass while a fetch runs.
        /// </summary>
        int waitEnd = 0;
        /// <summary>
        /// Quiet period, in 10 ms passes, after which a fetch ends; it stays 3000 when startUpL has
        /// no | part.
        /// </summary>
        int nWait = 3000;
        /// <summary>
        /// Held by the worker during each read-and-decrement pass and by abortUpLoad, so an abort
        /// never lands in the middle of a pass.
        /// </summary>
        object abortLock = null;
        /// <summary>
        /// Status of the last fetch waiting for signalPARP; guarded by objLock.
        /// </summary>
        FieldColumn stateUpLoad = null;
        Thread thrPart = null;
        /// <summary>
        /// Loop condition of the worker thread; killer sets it to false.
        /// </summary>
        bool end_thr = true;
        object objLock = null;
        public ManPartProgram(ConnMachine<PartProgparm> emachconn, SystemLog elogSys, Ttsman eman)
        {
            if (SignalState.isFlsecur())
            {
                machconn = emachconn;
                man = eman;
                objLock = new object();
                abortLock = new object();
                fileMan = new Utility();
                switch (machconn.conn.devType)
                {
                    case GENERIC:
                        ipDevice = machconn.conn.devIP;
                        int pos = 0;
                        // devIP may carry host:port, so "host:5000" gives port 5000. If the port
                        // is not a number, the exception is ignored, the whole string stays as the
                        // host and the port stays 0.
                        if ((pos = ipDevice.IndexOf(":")) != -1)
                        {
                            try
                            {
                                portDevice = Convert.ToInt32(ipDevice.Substring(pos + 1));
                                ipDevice = ipDevice.Substring(0, pos);
                            }
                            catch (Exception e0) { }
                        }
                        localIP = machconn.conn.localIP;
                        // Any local IP containing AUTO is replaced by an empty string before it
                        // reaches setExLocalHost.
                        if (localIP.IndexOf("AUTO") != -1) localIP = "";
                        // Given in seconds, so "2" gives a 2000 ms pause after each line.
                        newLine = Convert.ToInt32(machconn.conn.newLine) * 1000;
                        String dstr = machconn.conn.startUpL;
                        pos = 0;
                        // startUpL has the form first|quiet, and the quiet value is multiplied by
                        // 100 passes of 10 ms, so "|5" gives 500 passes, about 5 s. A 0 is raised
                        // to 1 so the countdown can still reach zero.
                        if ((pos = dstr.IndexOf("|")) != -1)
                        {
                            nWait = Convert.ToInt32(dstr.Substring(pos + 1)) * 100;
                            if (nWait == 0) nWait = 1;
                            dstr = dstr.Substring(0, pos);
                        }
                        // The first value times 6000 ticks of 10 ms, so "1" gives 60 s to wait for
                        // the first data; kept at least 1 too, so the countdown can reach zero.
                        startUpL = (Convert.ToInt32(dstr) * 100) * 60;
                        if (startUpL == 0) startUpL = 1;
                        socketPARP = new SocketTCP<ManPartProgram>();
                        socketPARP.setExLocalHost(localIP);
                        socketPARP.setStepCon(2000);
                        // Set before initialize starts the connect thread, whose conSock sets 0.
                        statePart = 1;
                        socketPARP.initialize(ipDevice, portDevice, "clientPARP",  this);
                        break;
                    case FOLDER:
                        // For a folder, devIP holds the shared folder path, and the link counts as
                        // connected from the start.
                        pathFileShared = machconn.conn.devIP;
                        isConPARP = true;
                        statePart = 0;
                        break;
                }
                // Started for both device types; the worker only reads the socket while
                // startUpload is set, and otherwise just re-arms its countdown.
                tHPARP = new RThreand(this);
                thrPart = new Thread(new ThreadStart(tHPARP.runPart));
                thrPart.Name = "Upload PartProgram " + machconn.type;
                thrPart.Start();
            }
            else SignalState.msgBox();
        }
        /// <summary>
        /// Returns false in every case, whether the transfer worked or not; the outcome of a fetch
        /// is reported only through signalPARP.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool putPARP(string pathFile, string direction)
        {
            try
            {
                // Does nothing while the socket is down; a folder device keeps isConPARP true
                // because no socket ever changes it.
                if (isConPARP)
                {
                    String file = pathFile;
                    file = file.Replace("\\", "/");
                    String path = "/";
                    int pos = 0;
                    if ((pos = file.LastIndexOf("/")) != -1)
                    {
                        path = file.Substring(0, pos + 1);
                        file = file.Substring(pos + 1);
                    }
                    string sharedP = pathFileShared + "\\" + file;
                    ArrayList arrL = null;
                    if (direction.Equals("0") || direction.Equals("D"))
                    {
                        arrL = fileMan.readFile(pathFile, false);

                        switch (machconn.conn.devType)
                        {
                            case GENERIC:
                                // The lines are joined with CRLF after each one, for a single send
                                // when newLine is 0.
                                string pr = "";
                                foreach (string s in arrL)
                                {
                                    pr += s + "\r\n";
                                }
                                if (newLine == 0)
                                {
                                    socketPARP.txSocket(pr);
                                }
                                else
                                {
                                    // Otherwise each line is sent on its own and followed by a
                                    // newLine pause, so 100 lines at 1000 ms take about 100 s, all
                                    // while this instance stays locked.
                                    foreach (string s in arrL)
                                    {
                                        socketPARP.txSocket(s + "\r\n");
                                        Thread.Sleep(newLine);
                                    }
                                }
                                break;
                            case FOLDER:
                                string[] sT = new string[arrL.Count];
                                for (int j = 0; j < sT.Length; j++)
                                {
                                    sT[j] = arrL[j].ToString();
                                }
                                fileMan.writeFile(sT, sharedP);
                                break;
                        }
                    }
                    else
                    {
                        String[] sReg = null;
                        switch (machconn.conn.devType)
                        {
                            case GENERIC:
                                // The list is cleared before startUpload is raised, so the worker
                                // fills an empty list. putPARP then polls every 100 ms until the
                                // worker or abortUpLoad sets endUpload, and resets it for the next
                                // fetch. If no data arrives at all, the worker ends the fetch
                                // after startUpL passes.
                                tHPARP.clearListRec();
                                startUpload = true;
                                while (!endUpload) Thread.Sleep(100);
                                endUpload = false;
                                // Returns the worker's own list rather than a copy, read only
                                // after the worker has stopped adding to it.
                                arrL = tHPARP.getListRec();
                                sReg = new String[arrL.Count];
                                int k1 = 0;
                                foreach (string s in arrL)
                                {
                                    sReg[k1] = s;
                                    k1++;
                                }
                                break;
                            case FOLDER:
                                arrL = fileMan.readFile(sharedP, false);
                                sReg = new String[arrL.Count];
                                for (int k = 0; k < sReg.Length; k++)
                                {
                                    sReg[k] = arrL[k].ToString();
                                }
                                break;
                        }
                        bool isWritten = fileMan.writeFile(sReg, pathFile);
                        lock (objLock)
                        {
                            stateUpLoad = new FieldColumn();
                            stateUpLoad.nameField = "UpLoad";
                            stateUpLoad.objField = "Fail";
                            // Reports Fail when no lines arrived or the file could not be written;
                            // the status is stored for signalPARP to pick up once.
                            if (sReg.Length > 0 && isWritten) stateUpLoad.objField = "Ok";
                            stateUpLoad.row = row.ToString();
                            row++;
                        }
                    }
                }//fine isConPart=true
            }
            catch (Exception e) { }
            // Any exception during the transfer is swallowed, and the method falls through to this
            // return.
            return false;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public ArrayList signalPARP()
        {
            ArrayList arrM = new ArrayList();
            lock (objLock)
            {
                if (stateUpLoad != null)
                {
                    try
                    {
                        ArrayList arrR = new ArrayList();
                        // A clone is returned and the stored status is cleared, so each fetch's
                        // status comes out of exactly one call; with none pending, the result is
                        // an empty list.
                        arrR.Add(stateUpLoad.Clone());
                        arrM.Add(arrR);
                        stateUpLoad = null;
                    }
                    catch (Exception e2) { }
                }
            }
            return arrM;
        }
        // Not synchronized: putPARP holds the instance for the whole upload.
        public bool abortUpLoad()
        {
            lock (abortLock)
            {
                // Ends the upload at once with the lines received so far, as the worker does when
                // its countdown reaches 0 (data arriving would only restart the countdown).
                if (startUpload) { startUpload = false; endUpload = true; }
            }
            // Returns true whether or not a fetch was running.
            return true;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void conSock(string name, bool conn)
        {
            // Only callback names containing clientPARP change the state: a connect sets 0 and
            // connected, and a loss sets 1 and disconnected.
            try
            {
                if (conn)
                {
                    if (name.IndexOf("clientPARP") != -1)
                    {
                        statePart = 0;
                        isConPARP = true;
                    }
                }
                else
                {
                    if (name.IndexOf("clientPARP") != -1)
                    {
                        statePart = 1;
                        isConPARP = false;
                    }
                }
            }
            catch (Exception e3)
            {
            }
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int statePARP()
        {
            return statePart;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void killer()
        {
            // Stops the worker loop after its current pass, and the socket, which reconnects by itself.
            end_thr = false;
            if (socketPARP != null) socketPARP.killer();
        }
        /// <summary>
        /// Worker that, while startUpload is set, polls the socket every 10 ms and splits what
        /// arrives into lines in listRec.
        /// </summary>
        public class RThreand
        {
            ManPartProgram manPart = null;
            /// <summary>
            /// Copy of startUpL taken at construction, used to re-arm the countdown whenever no
            /// fetch is running.
            /// </summary>
            int nWaitStart = 0;
            ArrayList listRec = null;
            /// <summary>
            /// Text after the last newline of the most recent chunk, kept until the next chunk or
            /// the end of the fetch.
            /// </summary>
            string residuo = "";
            public RThreand(ManPartProgram eManPart)
            {
                manPart = eManPart;
                listRec = new ArrayList();
                nWaitStart = manPart.startUpL;
                // Both values are already parsed, because the outer constructor builds this object
                // only after setting nWait and startUpL.
                manPart.waitEnd = manPart.nWait;
            }
            public void runPart()
            {
                do
                {
                    try
                    {
                        if (manPart.startUpload)
                        {
                            lock (manPart.abortLock)
                            {
                                string re = manPart.socketPARP.getSocket();
                                if (re.Length > 0)
                                {
                                    re = residuo + re;
                                    // Every complete line of the chunk is added; a last line with
                                    // no newline yet stays in residuo for the next chunk or the end.
                                    while (re.Contains("\n"))
                                    {
                                        int pos = re.IndexOf("\n");
                                        string ctrl = re.Substring(0, pos);
                                        re = re.Substring(pos + 1);
                                        // Each line loses CR characters and surrounding spaces, so
                                        // the chunk "G1 X1\r\nG2" adds "G1 X1" and keeps "G2" in
                                        // residuo.
                                        listRec.Add(ctrl.Replace("\r", "").Replace("\n", "").Trim());
                                    }
                                    residuo = re;
                                    // Any data re-arms the quiet countdown, so a fetch ends only
                                    // after nWait passes in a row with nothing new.
                                    manPart.waitEnd = manPart.nWait;
                                }
                                // Decremented on every pass, with or without data, and checked for
                                // exactly 0, which is why both counts are kept at least 1.
                                manPart.waitEnd--;
                                if (manPart.waitEnd == 0)
                                {
                                    // the machine is done: a last line with no newline is kept too
                                    if (residuo.Length > 0) listRec.Add(residuo.Replace("\r", "").Trim());
                                    manPart.startUpload = false;
                                    manPart.endUpload = true;
                                    re = "";
                                }
                            }
                        }
                        else
                        {
                            // Between fetches the countdown is reset to the startup wait, so each
                            // fetch first allows startUpL passes for data to begin.
                            manPart.waitEnd = nWaitStart;
                        }
                        // This sleep sets the length of one countdown pass.
                        Thread.Sleep(10);
                    }
                    catch (Exception e)
                    {
                    }
                } while (manPart.end_thr);
            }
            /// <summary>
            /// Synchronized on the RThreand instance, not on ManPartProgram, and runPart does not
            /// take this lock while adding to the list.
            /// </summary>
            [MethodImpl(MethodImplOptions.Synchronized)]
            public ArrayList getListRec()
            {
                return listRec;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            public void clearListRec()
            {
                listRec.Clear();
                // a new upload starts with no part line of the one before
                residuo = "";
            }
        }
    }
}
