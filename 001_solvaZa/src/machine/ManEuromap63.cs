/*
 * Runs a Euromap 63 file exchange with a machine through a session directory, reached over FTP or
 * the file system, and turns the machine's data file into FieldColumn rows. A background worker
 * runs a state machine. It writes a job file and opens a numbered session with a REQ file holding
 * CONNECT and EXECUTE requests. It then waits for the RSP answer and for the REQ file to
 * disappear, checks the job log line by line and finally reads the data file. extractEuromap63
 * starts that cycle from WAIT and hands out data from WAITDAT, while putEuromap63 and abort63 send
 * their own job and block until the worker is back in WAIT. A timer thread forces WAIT when a
 * timeout expires, and a monitor thread runs an extract on its own when no caller has done so
 * since its last pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using solvaZa.machine.connMachine;
using solvaZa.machine.manFile;
using solvaZa.objectTTS;
using solvaZa.objectTTS.DB;
using solvaZa.objectTTS.Util;
using solvaZa.socketIP;

namespace solvaZa.machine;

public class ManEuromap63
{
    /// <summary>
    /// Job sent by abort63. Its first command names abort.log as the response file, which is why
    /// abort63 sets fileLOG to that name, and its two lines mean two log lines are expected.
    /// </summary>
    public static string[] tabAbort = { "JOB ABORT RESPONSE \"abort.log\";", "ABORT ALL;" };
    /// <summary>
    /// When true, status messages go to logSys.writelog; otherwise they go to the console, and only
    /// if logSys.fl_consol is set.
    /// </summary>
    private bool flLog;
    private string recordLog;

    #region Variabili

    private ConnMachine<Europarm> machconn = null; //ric
    private SystemLog logSys = null;
    private List<string> fieldList = null;
    private Ttsman man;
    private ArrayList tabOPC = null;
    private bool isFTP = false;
    private string ipServer = "";
    private string sessionPath = "";
    private string user = "";
    private string password = "";
    private int numSession = 0;
    /// <summary>
    /// numSesDetect tries session numbers from 0 to maxSession - 1, so when ten REQ files already
    /// exist no session is free.
    /// </summary>
    private int maxSession = 10;
    private int stateMapEURO = 0;
    private string connectID = "";
    private string executeID = "";
    private WorkerManEuro thManEuro = null;
    private Thread tHCnManEuro = null;
    private RThreand tHEuro = null;
    private Thread tHCnEuro = null;
    private WorkerTimer thTimEuro = null;
    private Thread tHTiEuro = null;
    private bool endthr = false;
    /// <summary>
    /// The worker's current step (see the constants at the end). The constructor sets it to WAIT
    /// before starting the threads, so no session starts until a caller asks for one.
    /// </summary>
    private int stateEuro = SESSIONPAR;

    // timer di errore collegamento
    private TimeOut timerSession = null;

    // istante di ultima risposta
    private TimeOut timerResponse = null;

    private Utility util = null;

    // condizioni stampa su file di log
    private bool isPassive = true;
    private string fileREQ = "";
    private string fileRSP = "";
    /// <summary>
    /// Fixed job file name. Both the EXECUTE request and the already-exists check in anaRSP refer
    /// to it.
    /// </summary>
    private string fileJOB = "REQTTS.JOB";
    /// <summary>
    /// The log and data names come from the RESPONSE and APPEND/REWRITE clauses of the last
    /// generated data job. putEuromap63 keeps them unchanged, and abort63 sets fileLOG directly.
    /// </summary>
    private string fileLOG = "";
    private string fileDAT = "";
    /// <summary>
    /// Stamped on every line of a data batch. It advances once per batch that extractEuromap63
    /// hands out, so all lines of one data file share a number.
    /// </summary>
    private int row = 0;
    private List<string> structResp = null;
    private List<FieldColumn> dataReport = null;
    private ManagerFile<IEnumerator> manFile = null;

    private bool isConnect = false;

    private bool isJOBExecute = false;
    private bool isDataReport = false;
    /// <summary>
    /// True for a job generated in SESSIONPAR to fetch data and false for a job from putEuromap63.
    /// CHECKLOG ends a job in WAIT only when this is false.
    /// </summary>
    private bool isDataRequest = false;
    /// <summary>
    /// Every extract or put call sets it and the monitor clears it after each pass, so the monitor
    /// runs its own extract only after a full pass with no caller activity.
    /// </summary>
    private bool isJobActive = true;
    /// <summary>
    /// Number of log lines CHECKLOG waits for: 2 for a generated data job, or the job's line count
    /// for putEuromap63.
    /// </summary>
    private int numRowlog = 2;
    /// <summary>
    /// True only while the monitor thread runs an extract, which stops that extract from taking and
    /// deleting the data.
    /// </summary>
    private bool isMonitor = false;
    /// <summary>
    /// anaRSP sets this when the EXECUTE answer is an error saying the job already exists.
    /// SESSIONCOMP then skips the log check and goes to the data file.
    /// </summary>
    private bool isAlExist = false;
    // the job of putEuromap63 ended with every command of its log processed
    private bool isJobOk = false;
    // a command of the job log reported ERROR
    private bool isLogError = false;
    /// <summary>
    /// extractEuromap63 and putEuromap63 take this lock around their state changes. The
    /// state-machine and timer threads never take it.
    /// </summary>
    private object objLock = new object();

    #endregion

    #region Costruttore - distruttore

    // Costruttore
    public ManEuromap63(ConnMachine<Europarm> emachconn, SystemLog elogSys, Ttsman eman)
    {
        if (SignalState.isFlsecur())
        {
            machconn = emachconn;
            logSys = elogSys;
            flLog = machconn.conn.Equals("1");
            man = eman;
            util = new Utility();
            isFTP = machconn.conn.isFTP;
            password = machconn.conn.password;
            sessionPath = machconn.conn.sessionPath;

            // Ricavo utente ftp/file
            int i = sessionPath.IndexOf("|");
            // A sessionPath of the form path|user is split in two; without '|' the user stays
            // empty.
            if (i != -1)
            {
                user = sessionPath.Substring(i + 1);
                sessionPath = sessionPath.Substring(0, i);
            }

            if (isFTP)
            {
                // Struttura path sessione FTP
                string s = sessionPath.Substring(0, 2);
                // With FTP, a UNC-style path such as \\host\dir\sub becomes ipServer host and
                // sessionPath dir/sub. A path with no separator after the host keeps its value and
                // leaves ipServer empty.
                if (s.Equals("\\\\"))
                {
                    s = sessionPath.Substring(2).Replace("\\", "/");

                    i = s.IndexOf("/");
                    if (i != -1)
                    {
                        sessionPath = s.Substring(i + 1); // Tolgo solo "//"
                        ipServer = s.Substring(0, i);
                    }
                }

                // Passive mode is applied with its default value of true before any transfer.
                manFile = new FTPclient(ipServer, sessionPath, user, password);
                ((FTPclient)manFile).setPassive(isPassive);
            }
            else
            {
                manFile = new Fileclient(sessionPath);
            }

            stateEuro = WAIT;
            stateMapEURO = 1;
            tabOPC = man.getTabOPC(machconn.type);
            timerSession = new TimeOut();
            timerResponse = new TimeOut();
            // endthr must be true before the threads start, because each loop checks it only after
            // a first pass. killer clears it to stop all three threads.
            endthr = true;
            thManEuro = new WorkerManEuro(this);
            // This thread runs the state machine, doing one step every 200 ms.
            tHCnManEuro = new Thread(thManEuro.runManEuro);
            tHCnManEuro.Name = "Gestione Automa Euromap "+machconn.type;
            tHCnManEuro.Start();

            // Timer di Euromap
            thTimEuro = new WorkerTimer(this);
            // This thread ticks both TimeOut objects every 100 ms.
            tHTiEuro = new Thread(thTimEuro.runTIEuro);
            tHTiEuro.Name = "Gestione Timer Euromap "+machconn.type;
            tHTiEuro.Start();

            // Monitoraggio thread in sessione
            tHEuro = new RThreand(this);
            tHCnEuro = new Thread(tHEuro.runRTEuro);
            tHCnEuro.Name = "EuroMap Connect monitor "+machconn.type;
            tHCnEuro.Start();
        }
        else
        {
            SignalState.msgBox();
        }
    }

    #endregion

    #region Public Method

    // Start extract Euromap 63 data
    [MethodImpl(MethodImplOptions.Synchronized)]
    public ArrayList extractEuromap63(List<string> field)
    {
        ArrayList ret = new ArrayList();
        try
        {
            // The stored field list is what the next SESSIONPAR uses to build the data job.
            // isJobActive tells the monitor that a caller was active.
            fieldList = field; // aggiorno task di lettura
            isJobActive = true;
            lock (objLock)
            {
                switch (stateEuro)
                {
                    // Leaving WAIT starts a new data cycle, and this call returns an empty list.
                    // The data arrive on a later call once the worker reaches WAITDAT. The
                    // response timer gives the cycle 20 × 60 = 1200 before WorkerTimer forces
                    // WAIT.
                    case WAIT:
                        stateEuro = SESSIONPAR;
                        timerResponse.strTime(20 * 60);
                        break;
                    // In CHECKDAT no data line has been read yet, so there is nothing to hand out.
                    case CHECKDAT:
                        break;
                    case WAITDAT: // leggo i dati
                        if (!isMonitor)// fuori monitoraggio leggo e azzero data report
                        {
                            // new ArrayList copies the elements, so clearing dataReport below
                            // leaves the returned batch intact. ret gets one inner list for the
                            // whole batch.
                            List<FieldColumn> dataList = (List<FieldColumn>)dataReport.CloneList();
                            ret.Add(new ArrayList(dataList));
                            
                            dataReport.Clear();
                            row++;
                            // Deleting the data file and going back to CHECKDAT makes the worker
                            // wait for a new data file instead of handing out the same lines
                            // again.
                            manFile.deleteFtp(fileDAT);
                            stateEuro = CHECKDAT;
                        }
                        // In WAITDAT the response timer restarts at 100, which is much shorter
                        // than the 1200 given at the start of a cycle, and this happens for
                        // monitor calls too.
                        timerResponse.strTime(100);
                        break;
                }
            }
        }
        catch (Exception e)
        {
        }

        // ret is empty on every path except a non-monitor call in WAITDAT, and also when an
        // exception is thrown.
        return ret;
    }

    // Start write file JOB
    [MethodImpl(MethodImplOptions.Synchronized)]
    public bool putEuromap63(string url, List<string> efileJob)
    {
        bool retState = false;
        bool retWhile = true;
        var fileJob = new List<string>();
        // A null efileJob becomes an empty job. A non-empty url replaces the given lines with the
        // content read from that path.
        if (efileJob != null) fileJob = efileJob;
        try
        {
            lock (objLock)
            {
                if (url.Length > 0) fileJob = manFile.getFtp(url);
                // Each job line should produce one log line, so CHECKLOG waits for this many.
                numRowlog = fileJob.Count;

                if (manFile.putFtp(fileJOB, fileJob))
                {
                    timerResponse.strTime(300);
                    // isDataRequest false lets CHECKLOG end the job in WAIT and set isJobOk,
                    // unless the log reports a REPORT command. isJobOk is cleared so that a
                    // timeout leaves the result false.
                    isDataRequest = false;
                    isJobOk = false;
                    // The job goes straight to SESSIONREQ and skips SESSIONPAR, so the log and
                    // data file names from earlier stay in use.
                    stateEuro = SESSIONREQ;
                    isJobActive = true;
                    // Blocks while holding objLock until the worker reaches WAIT, either by
                    // completing or through the 300 s response timeout in WorkerTimer. The worker
                    // does not take objLock, so it can still advance. Only a job whose log
                    // reports every command processed counts as done.
                    do
                    {
                        if (stateEuro == WAIT)
                        {
                            timerResponse.stopTime();
                            retWhile = false;
                            retState = isJobOk;
                        }
                        Thread.Sleep(1000);
                    } while (retWhile);
                }
                else
                {
                    // When the job file cannot be written, no session is opened and false is
                    // returned.
                    recordLog = machconn.type + " Write File JOB Fail";
                    if (flLog)
                        logSys.writelog(recordLog);
                    else if (logSys.fl_consol)
                        Console.WriteLine(logSys.letDate() + recordLog);
                }
            }

            // Each call ends with a one-second pause, taken after objLock is released, on success
            // and on failure alike.
            Thread.Sleep(1000);
        }
        catch (Exception e)
        {
        }

        return retState;
    }

    // Abort dei job in corso
    [MethodImpl(MethodImplOptions.Synchronized)]
    public bool abort63()
    {
        // Marks the channel as not connected (stateMapEURO 1) while the abort runs.
        stateMapEURO = 1;
        numRowlog = 2;
        // abort.log is the response file named in tabAbort. Deleting an old copy stops CHECKLOG
        // from reading the log of an earlier abort.
        fileLOG = "abort.log";
        manFile.deleteFtp(fileLOG);
        var fileJob = new List<string>();
        foreach (string c in tabAbort) fileJob.Add(c);

        // The two abort commands run as a normal put job, so the result is true only if both lines
        // of abort.log report PROCESSED.
        return putEuromap63("", fileJob);
    }

    // analYZE the answer for verify connection and sessione
    // true connection found, false not connect
    private bool anaRSP(string rowRSP)
    {
        int i = 0; // step
        // The line is split on single spaces and the empty tokens from repeated spaces are
        // skipped. A line with no tokens counts as valid.
        string[] strTokenList = rowRSP.Split(' ');

        foreach (string token in strTokenList)
        {
            if (token.Length == 0) continue;

            // Steps: 0 identifies the request, 1 or 2 reads its status, 3 logs one detail token
            // and 4 ignores the rest. For example, '<connectID> PROCESSED ok' goes 0→1→3→4 and
            // sets isConnect.
            switch (i)
            {
                case 0: // status connect
                    // The first token must be this session's CONNECT id or EXECUTE id; a line with
                    // any other id fails the whole response.
                    if (token.Equals(connectID))
                    {
                        i = 1;
                    }
                    else if (token.Equals(executeID))
                    {
                        i = 2;
                    }
                    else
                    {
                        i = -1;
                        return false; // opn connect
                    }

                    break;
                case 1:
                    // PROCESSED must be in upper case here. ERROR is accepted as a well-formed
                    // line but leaves isConnect false, so SESSIONCOMP still drops to WAIT.
                    if (token.IndexOf("PROCESSED") != -1)
                    {
                        isConnect = true;
                        i = 3;
                    }
                    else if (token.ToUpper().IndexOf("ERROR") != -1)
                    {
                        i = 3;
                    }
                    else
                    {
                        i = -1;
                        return false; // opn connect
                    }

                    break;
                case 2:
                    if (token.ToUpper().IndexOf("PROCESSED") != -1)
                    {
                        isJOBExecute = true;
                        i = 3;
                    }
                    else if (token.ToUpper().IndexOf("ERROR") != -1)
                    {
                        i = 3;
                        // isAlExist is reset on every EXECUTE error and set again only for the
                        // already-exists message.
                        isAlExist = false;
                        // That error still counts as executed, and isAlExist then sends
                        // SESSIONCOMP straight to CHECKDAT.
                        if (rowRSP.IndexOf("Job already exists: REQTTS.JOB") != -1)
                        {
                            isJOBExecute = true;
                            isAlExist = true;
                        }
                    }
                    else
                    {
                        i = -1;
                        return false; // opn connect
                    }

                    break;
                case 3: // end
                    // Only the token after the status is logged, prefixed by the machine type.
                    recordLog = machconn.type + token;
                    if (flLog)
                        logSys.writelog(recordLog);
                    else if (logSys.fl_consol)
                        Console.WriteLine(logSys.letDate() + recordLog);
                    i = 4;
                    break;
                case 4: // non faccio nulla
                    break;
            }
        }

        return true;
    }

    // analYZE log id job
    private bool anaLOG(string rowRSP, int nCommand)
    {
        int i = 0; // step
        string[] strTokenList = rowRSP.Split(' ');
        try
        {
            foreach (string token in strTokenList)
            {
                if (token.Length == 0) continue;

                switch (i)
                {
                    case 0: // status connect
                        if (token.ToUpper().IndexOf("COMMAND") != -1)
                        {
                            i = 1;
                        }
                        else
                        {
                            i = -1;
                            return false; // opn connect
                        }

                        break;
                    case 1:
                        // A non-numeric token makes Convert.ToInt32 throw, and the catch below
                        // turns that into false.
                        int numCmd = Convert.ToInt32(token);
                        if (numCmd == nCommand)
                        {
                            i = 2;
                        }
                        else
                        {
                            i = -1;
                            return false;
                        }

                        break;
                    case 2:
                        if (token.ToUpper().IndexOf("PROCESSED") != -1)
                        {
                            i = 3;
                        }
                        else if (token.ToUpper().IndexOf("ERROR") != -1)
                        {
                            i = 4;
                            // An ERROR line is well formed, but isLogError makes a put job count
                            // as failed.
                            isLogError = true;
                        }
                        else
                        {
                            i = -1;
                            return false; // opn connect
                        }

                        break;
                    case 3: // end
                        // REPORT is looked for only in the token right after a PROCESSED status.
                        if (token.ToUpper().IndexOf("REPORT") != -1) isDataReport = true;
                        recordLog = machconn.type + token;
                        if (flLog)
                            logSys.writelog(recordLog);
                        else if (logSys.fl_consol)
                            Console.WriteLine(logSys.letDate() + recordLog);
                        i = 5;
                        break;
                    case 4: // end
                        recordLog = machconn.type + token;
                        if (flLog)
                            logSys.writelog(recordLog);
                        else if (logSys.fl_consol)
                            Console.WriteLine(logSys.letDate() + recordLog);
                        i = 5;
                        break;
                    case 5: // non faccio nulla
                        break;
                }
            }
        }
        catch (Exception e)
        {
            return false;
        }

        return true;
    }

    // Verifica con il numero di sessioni disponibile
    private bool numSesDetect()
    {
        // numSession is reset first, so it stays 0 when no slot is free.
        numSession = 0; // setto numero di sessione
        var listNSession = new List<int>();
        bool isOk = false;
        try
        {
            // Carico lista file
            IEnumerator ret = manFile.listFileFtp();
            try
            {
                string row = null;
                while (ret != null && ret.MoveNext())
                {
                    // Controllo di aver caricato sessione
                    row = ret.Current.ToString().ToUpper().Trim();
                    int i = 0;
                    // REQ
                    if ((i = row.IndexOf(".REQ")) != -1)
                    {
                        // The number comes from the characters between the 4-character prefix and
                        // .REQ, so SESS0003.REQ gives 3. A name that does not parse stops the
                        // listing scan, but the slot search below still runs on the numbers
                        // collected so far.
                        int j = Convert.ToInt32(row.Substring(4, i - 4));
                        listNSession.Add(j);
                    }
                }
            }
            catch (Exception)
            {
            }

            // Analizzo numero di sessione disponibile
            for (int x = 0; x < maxSession; x++) // massimo numero di sessioni
            {
                if (!(listNSession.Contains(x)))
                {
                    numSession = x;
                    isOk = true;
                    break;
                }
            }
        }
        catch (Exception e)
        {
            if (logSys.fl_consol)
                Console.WriteLine(e.Message);
        }

        return isOk;
    }

    // Gestione dello stato del canale euromap
    public int stateEuromap63()
    {
        try
        {
            // Returns stateMapEURO, which is set to 1 on abort and on session timeout, and to 0
            // once a data file has been read.
            return stateMapEURO;
        }
        catch (Exception ex)
        {
            return 2;
        }
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void killer()
    {
        // All three thread loops end after their current pass and the state-machine thread then
        // closes the file client. killer returns without waiting for them.
        endthr = false;
    }

    public void setPassive(bool isPassive)
    {
        // The flag is stored even when manFile is a Fileclient; the cast then throws and the
        // exception is ignored.
        this.isPassive = isPassive;
        try
        {
            ((FTPclient)manFile).setPassive(isPassive);
        }
        catch (Exception e)
        {
        }
    }

    #endregion

    #region Class Thread Worker

    // Worker automa Euromap
    private class WorkerManEuro
    {
        // Dichiarazioni
        private ManEuromap63 mainEuro = null;

        // Costruttore
        public WorkerManEuro(ManEuromap63 emainEuro)
        {
            mainEuro = emainEuro;
        }

        // Task
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void runManEuro()
        {
            // Each pass handles one state and then sleeps 200 ms. A state that waits for a file
            // stays as it is and retries on the next pass.
            do
            {
                try
                {
                    switch (mainEuro.stateEuro)
                    {
                        case SESSIONPAR: // Crea il file JOB
                            try
                            {
                                // A generated data job should log two command lines. isDataRequest
                                // marks it so that CHECKLOG waits for REPORT data instead of
                                // ending in WAIT.
                                mainEuro.numRowlog = 2;
                                mainEuro.isDataRequest = true;
                                // Creo intestazione del file
                                List<string> fileJob = mainEuro.util.listField(mainEuro.tabOPC, mainEuro.fieldList);
                                // If the write fails, the state stays SESSIONPAR and the job is
                                // rebuilt and written again on the next pass.
                                if (mainEuro.manFile.putFtp(mainEuro.fileJOB, fileJob))
                                {
                                    foreach (string r in fileJob)
                                    {
                                        int i = r.ToUpper().IndexOf("RESPONSE");
                                        if (i != -1)
                                        {
                                            // The log name is the text after RESPONSE with quotes
                                            // and semicolons removed, so JOB ABORT RESPONSE
                                            // "abort.log"; gives abort.log. Only the first line
                                            // containing RESPONSE counts.
                                            mainEuro.fileLOG = r.Substring(i + 8)
                                                .Replace("\"", "")
                                                .Replace(";", "").Trim();
                                            break;
                                        }
                                    }

                                    foreach (string r in fileJob)
                                    {
                                        int i = r.ToUpper().IndexOf("APPEND");
                                        // h is the length of the keyword, 6 for APPEND and 7 for
                                        // REWRITE, so the name starts right after it: '... APPEND
                                        // "d.dat";' gives d.dat. On each line APPEND is checked
                                        // before REWRITE.
                                        int h = 6;
                                        if (i == -1)
                                        {
                                            i = r.ToUpper().IndexOf("REWRITE");
                                            h = 7;
                                        }

                                        if (i != -1)
                                        {
                                            mainEuro.fileDAT = r.Substring(i + h)
                                                .Replace("\"", "")
                                                .Replace(";", "").Trim();
                                            break;
                                        }
                                    }

                                    mainEuro.stateEuro = SESSIONREQ;
                                }
                                else
                                {
                                    mainEuro.recordLog = mainEuro.machconn.type + " Write File JOB Fail";
                                    if (mainEuro.flLog)
                                        mainEuro.logSys.writelog(mainEuro.recordLog);
                                    else if (mainEuro.logSys.fl_consol)
                                        Console.WriteLine(mainEuro.logSys.letDate() + mainEuro.recordLog);
                                }
                            }
                            catch (Exception e)
                            {
                                if (mainEuro.logSys.fl_consol)
                                    Console.WriteLine(e.Message);
                            }

                            break;
                        case SESSIONREQ: // Attenzione sessione allocata creo il file di sessione
                            // Without a free slot the state stays SESSIONREQ and the search runs
                            // again on the next pass.
                            bool isNum = mainEuro.numSesDetect();
                            if (isNum) // Creo un file REQ con i prametri di sessione
                            {
                                // Old log and data files are removed first, so that CHECKLOG and
                                // CHECKDAT see only the files written for this session.
                                mainEuro.manFile.deleteFtp(mainEuro.fileLOG);
                                mainEuro.manFile.deleteFtp(mainEuro.fileDAT);

                                // CONNECT uses the session number as its id and EXECUTE uses the
                                // next number. anaRSP matches the response lines against exactly
                                // these two ids.
                                mainEuro.connectID = "REQ_" + mainEuro.util.normBin(mainEuro.numSession.ToString(), 4);
                                mainEuro.executeID =
                                    "REQ_" + mainEuro.util.normBin((mainEuro.numSession + 1).ToString(), 4);
                                mainEuro.fileREQ = "SESS" +
                                                   mainEuro.util.normBin(mainEuro.numSession.ToString(), 4) +
                                                   ".REQ";
                                List<string> connectFile = new List<string>();
                                connectFile.Add(mainEuro.connectID + " CONNECT;  //");
                                connectFile.Add(mainEuro.executeID + " EXECUTE \"" + mainEuro.fileJOB + "\";  //");
                                if (mainEuro.manFile.putFtp(mainEuro.fileREQ, connectFile))
                                {
                                    mainEuro.stateEuro = SESSIONRESP;
                                    // The session timer, 10 × 60 = 600, limits the wait for the
                                    // RSP file. If it runs out, WorkerTimer returns to WAIT and
                                    // deletes the REQ file.
                                    mainEuro.timerSession.strTime(10 * 60);
                                }
                                else
                                {
                                    mainEuro.recordLog = mainEuro.machconn.type + " Write File REQ Fail";
                                    if (mainEuro.flLog)
                                        mainEuro.logSys.writelog(mainEuro.recordLog);
                                    else if (mainEuro.logSys.fl_consol)
                                        Console.WriteLine(mainEuro.logSys.letDate() + mainEuro.recordLog);
                                }
                            }
                            else
                            {
                                mainEuro.recordLog = mainEuro.machconn.type + " Session not available";
                                if (mainEuro.flLog)
                                    mainEuro.logSys.writelog(mainEuro.recordLog);
                                else if (mainEuro.logSys.fl_consol)
                                    Console.WriteLine(mainEuro.logSys.letDate() + mainEuro.recordLog);
                            }

                            break;
                        case SESSIONRESP:
                            // Leggo la risposta
                            mainEuro.fileRSP = "SESS" + mainEuro.util.normBin(mainEuro.numSession.ToString(), 4) +
                                               ".RSP";
                            // The answer file has the same session number as the REQ file. Until
                            // it can be read, the state stays SESSIONRESP.
                            mainEuro.structResp =
                                mainEuro.manFile.getFtp(mainEuro.sessionPath + "/" + mainEuro.fileRSP);
                            if (mainEuro.structResp != null)
                                // Risposta presente
                            {
                                mainEuro.stateEuro = SESSIONCOMP;
                                mainEuro.timerSession.stopTime();
                            }
                            else
                            {
                                mainEuro.recordLog = mainEuro.machconn.type + " Read File RSP Fail";
                            }

                            break;
                        case SESSIONCOMP: // Verifico con risposta
                            bool isOK = false;
                            mainEuro.isConnect = false;
                            mainEuro.isJOBExecute = false;
                            mainEuro.isAlExist = false;
                            // The RSP content read before is evaluated only once the REQ file can
                            // no longer be read. While the REQ file is still there, the state
                            // stays SESSIONCOMP.
                            if (mainEuro.manFile.getFtp(mainEuro.sessionPath + "/" + mainEuro.fileREQ) == null)
                            {
                                // isOK ends true only if the response has at least one line and
                                // every line passes anaRSP.
                                foreach (string l in mainEuro.structResp)
                                {
                                    if (!mainEuro.anaRSP(l))
                                    {
                                        mainEuro.recordLog = mainEuro.machconn.type + " Sessionn Response Fail";
                                        if (mainEuro.flLog)
                                            mainEuro.logSys.writelog(mainEuro.recordLog);
                                        else if (mainEuro.logSys.fl_consol)
                                            Console.WriteLine(mainEuro.logSys.letDate() + mainEuro.recordLog);
                                        isOK = false;
                                        break;
                                    }

                                    isOK = true;
                                }

                                // Failing to delete the RSP file also fails the session.
                                if (!mainEuro.manFile.deleteFtp(mainEuro.fileRSP))
                                {
                                    mainEuro.recordLog = mainEuro.machconn.type + " Delete File RSP Fail";
                                    if (mainEuro.flLog)
                                        mainEuro.logSys.writelog(mainEuro.recordLog);
                                    else if (mainEuro.logSys.fl_consol)
                                        Console.WriteLine(mainEuro.logSys.letDate() + mainEuro.recordLog);
                                    isOK = false;
                                }

                                // CHECKLOG is the usual next step and CHECKDAT applies when the
                                // job already existed. WAIT overrides both when a line failed or
                                // when CONNECT and EXECUTE were not both processed.
                                mainEuro.stateEuro = CHECKLOG;
                                if (mainEuro.isAlExist)
                                {
                                    mainEuro.stateEuro = CHECKDAT;
                                }

                                if ((!isOK) | (!(mainEuro.isConnect && mainEuro.isJOBExecute)))
                                {
                                    mainEuro.stateEuro = WAIT;
                                }
                                else
                                {
                                    // The session timer restarts at 20 × 60 = 1200 to cover the
                                    // log and data checks.
                                    mainEuro.timerSession.strTime(20 * 60);
                                }
                            }

                            break;
                        case CHECKLOG:
                            bool isJob = false;
                            // The flags are reset on each pass, because the log is read again from
                            // the start every time.
                            mainEuro.isDataReport = false;
                            mainEuro.isLogError = false;
                            int numLine = 0;
                            mainEuro.structResp =
                                mainEuro.manFile.getFtp(mainEuro.sessionPath + "/" + mainEuro.fileLOG);
                            if (mainEuro.structResp != null)
                            {
                                foreach (string l in mainEuro.structResp)
                                {
                                    numLine++;
                                    if (!mainEuro.anaLOG(l, numLine))
                                    {
                                        mainEuro.recordLog = mainEuro.machconn.type + " Command Response Fail";
                                        if (mainEuro.flLog)
                                            mainEuro.logSys.writelog(mainEuro.recordLog);
                                        else if (mainEuro.logSys.fl_consol)
                                            Console.WriteLine(mainEuro.logSys.letDate() + mainEuro.recordLog);
                                        isJob = false;
                                        break;
                                    }

                                    isJob = true;
                                }
                            }

                            // Nothing is decided until the line count reaches numRowlog. That
                            // count runs to the last line or stops at the first failing one. Until
                            // then the state stays CHECKLOG and the log is read again on each
                            // pass, up to the session timeout. For example, a data job with
                            // numRowlog 2 whose second line reports REPORT goes to CHECKDAT.
                            if (numLine == mainEuro.numRowlog)
                            {
                                if (mainEuro.structResp != null && mainEuro.structResp.Count > 0)
                                {
                                    if (isJob && mainEuro.isDataReport)
                                    {
                                        mainEuro.stateEuro = CHECKDAT;
                                    }
                                    else
                                    {
                                        // A data job whose log has no REPORT, or fails, stays in
                                        // CHECKLOG. A put job ends here, with isJobOk true only if
                                        // every line parsed and none reported ERROR.
                                        if (!mainEuro.isDataRequest)
                                        {
                                            mainEuro.isJobOk = isJob && !mainEuro.isLogError;
                                            mainEuro.timerSession.stopTime();
                                            mainEuro.stateEuro = WAIT;
                                        }
                                    }
                                }
                            }

                            break;
                        case CHECKDAT:
                            // The session timer is stopped here, so from this point only
                            // timerResponse can force WAIT.
                            mainEuro.timerSession.stopTime();
                            mainEuro.dataReport = new List<FieldColumn>();
                            FieldColumn data = null;
                            mainEuro.structResp =
                                mainEuro.manFile.getFtp(mainEuro.sessionPath + "/" + mainEuro.fileDAT);
                            if (mainEuro.structResp != null)
                            {
                                // stateMapEURO becomes 0 as soon as the data file can be read,
                                // even if it holds only a header.
                                mainEuro.stateMapEURO = 0;
                                bool isIntest = true;
                                foreach (string l in mainEuro.structResp)
                                {
                                    data = new FieldColumn();
                                    data.nameField = "EuromapData";
                                    data.objField = l;
                                    data.row = mainEuro.row.ToString();
                                    // The first line of the data file is a header and is dropped.
                                    // Each later line becomes one EuromapData column stamped with
                                    // the current row.
                                    if (!isIntest)
                                    {
                                        mainEuro.dataReport.Add(data);
                                    }

                                    isIntest = false;
                                }

                                // If there is only a header or no file, the state stays CHECKDAT
                                // and the file is read again on the next pass, with dataReport
                                // rebuilt each time.
                                if (mainEuro.dataReport.Count > 0)
                                {
                                    mainEuro.stateEuro = WAITDAT;
                                }
                            }

                            break;
                        // The worker does nothing in these states. Only extractEuromap63,
                        // putEuromap63 or WorkerTimer move the state on.
                        case WAIT:
                        case WAITDAT:
                            break;
                    }
                }
                catch (Exception e)
                {
                    if (mainEuro.logSys.fl_consol)
                        Console.WriteLine(e.Message);
                }

                Thread.Sleep(200);
            } while (mainEuro.endthr);
            // the FTP client runs its own threads until it is closed
            mainEuro.manFile.closeFTP();
        }
    }

    // Threaad standard di riconnessione
    private class RThreand
    {
        // Dichiarazioni
        private ManEuromap63 mainEuro = null;

        // Costruttore
        public RThreand(ManEuromap63 emainEuro)
        {
            mainEuro = emainEuro;
        }

        // Task
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void runRTEuro()
        {
            do
            {
                try
                {
                    // The instance first, as the callers of extractEuromap63 and putEuromap63 take
                    // it before objLock.
                    lock (mainEuro)
                    {
                        // Runs only when no extract or put call set isJobActive since the last
                        // pass. Because isMonitor is set, this extract starts a new cycle from
                        // WAIT, but from WAITDAT it only restarts the response timer and leaves
                        // the data in place.
                        if (!mainEuro.isJobActive)
                        {
                            mainEuro.isMonitor = true;
                            mainEuro.extractEuromap63(mainEuro.fieldList);
                            mainEuro.isMonitor = false;
                        }

                        mainEuro.isJobActive = false; // nessuna lattura richiesta 
                    }
                }
                catch (Exception e)
                {
                }

                // a pass every 90 s; killer ends the wait
                for (int s = 0; s < 900 && mainEuro.endthr; s++) Thread.Sleep(100);
            } while (mainEuro.endthr);
        }
    }

    // Timer di Euromap
    private class WorkerTimer
    {
        // Dichiarazioni
        private ManEuromap63 mainEuro = null;

        // Costruttore
        public WorkerTimer(ManEuromap63 emainEuro)
        {
            mainEuro = emainEuro;
        }

        // Task
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void runTIEuro()
        {
            do
            {
                try
                {
                    // decTime runs on every tick. When the session timer expires, the channel is
                    // marked not connected (stateMapEURO 1), the state returns to WAIT and the REQ
                    // file is removed.
                    if (mainEuro.timerSession.decTime())
                    {
                        mainEuro.stateMapEURO = 1;
                        mainEuro.stateEuro = WAIT;
                        mainEuro.manFile.deleteFtp(mainEuro.fileREQ);
                    }

                    // A response timeout also returns to WAIT and removes the REQ file but leaves
                    // stateMapEURO unchanged. This is what ends the wait loop in putEuromap63 when
                    // no log arrives.
                    if (mainEuro.timerResponse.decTime())
                    {
                        mainEuro.stateEuro = WAIT;
                        mainEuro.manFile.deleteFtp(mainEuro.fileREQ);
                    }
                }
                catch (Exception e)
                {
                }

                Thread.Sleep(100);
            } while (mainEuro.endthr);
        }
    }

    #endregion

    #region Constant

    /// <summary>
    /// Worker states. A data cycle runs SESSIONPAR, SESSIONREQ, SESSIONRESP, SESSIONCOMP, CHECKLOG,
    /// CHECKDAT and WAITDAT. Put jobs enter at SESSIONREQ, and WAIT is the idle state reached on
    /// completion, failure or timeout.
    /// </summary>
    private const int SESSIONPAR = 0;
    private const int SESSIONREQ = 1;
    private const int SESSIONRESP = 2;
    private const int SESSIONCOMP = 3;
    private const int CHECKLOG = 4;
    private const int CHECKDAT = 5;
    private const int WAIT = 6;
    private const int WAITDAT = 7;

    #endregion
}
