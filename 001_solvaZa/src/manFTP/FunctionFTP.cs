/*
 * Runs one FTP operation per instance, a listing, download, delete or upload of pathFile, on the
 * server of the owning FTPClient. The constructor registers the instance, opens the control link
 * to port 21 and starts a timer thread; when that link connects, a read thread splits its input
 * into replies for cntlAnalizer, which logs in, sets the type and opens an active (PORT) or
 * passive (PASV) data link. A third thread then polls the manFun method for funFTP, data gathers
 * in listRecord, and results reach the client by reflection. killer closes the sockets,
 * unregisters the instance and clears endthr, stopping the threads.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using solvaZa.socketIP ;
using System.Threading;

namespace solvaZa.manFTP {
public class FunctionFTP {
    /// <summary>
    /// Steps of the control dialogue held in stateCNTL: login, then the data port, then acceptance
    /// of the command sent, and logIN for the rest of the session.
    /// </summary>
    public const int init = 0 ;
    public const int userAccept = 1 ;
    public const int passAccept = 2 ;
    public const int portAccept = 3 ;
    public const int typeAccept = 4 ;
    public const int listAccept = 5 ;
    public const int getAccept = 6 ;
    public const int delAccept = 7 ;
    public const int putAccept = 8 ;
    public const int logIN = 9 ;

    /// <summary>
    /// Operation codes for funFTP, also passed back to the client as the first reply argument.
    /// </summary>
    public const int funDir = 100 ;
    public const int funGet = 101 ;
    public const int funPut = 102 ;
    public const int funDel = 103 ;
    /// <summary>
    /// Steps of the running operation in stateFUN; its initial value 0 is none of these, so nothing
    /// runs until cntlAnalizer sets initFun.
    /// </summary>
    public const int initFun = 200 ;
    public const int runFun = 201 ;
    public const int endFun = 202 ;

    private FTPClient ftpClient ;
    private string pathFile ;
    private string typeFile ;
    /// <summary>
    /// Count for tiConnection; the timer thread checks it once per 1000 ms pass.
    /// </summary>
    private const int connTi = 10 ;
    private UtilitySock utilSock = null ;
    private bool endthr = false ;
    private ulong funID = 0 ;
    private int funFTP = 0 ;
    public SnifferIP sniffer = null ;
    private SocketTCP<FunctionFTP> clientTCP = null ;
    private int stateCNTL = 0 ;
    private ServerTCP<FunctionFTP> serverDATA = null ;
    private ServerTCP<FunctionFTP> serverDATAsec = null ;
    private SessionServer<FunctionFTP> sessionDATA = null ;
    private SocketTCP<FunctionFTP> clientTCPPasv = null ;
    private int stateFUN = 0 ;
    private WorkerQue readQue = null ;
    private Thread thReadQue = null ;
    private WorkerFun manFun = null ;
    private Thread thManFun = null ;
    private WorkerTimer timerClient = null ;
    private Thread thTimerClient = null ;
    private TimeOut tiConnection = null ;
    private int localPort = 0 ;
    /// <summary>
    /// Records of the operation: chunks received for LIST and RETR, or the records the client
    /// supplies for STOR.
    /// </summary>
    private ArrayList listRecord = null ;
    /// <summary>
    /// Wait limit for an upload whose records the client has not yet supplied.
    /// </summary>
    private TimeOut tiFunPut = null ;

	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="ftpClient">Cliente FTP</param>
	/// <param name="funID">Identificador de la funcion FTP</param>
	/// <param name="funFTP">Funcion FTP a realizar</param>
	/// <param name="pathFile">Path del fichero</param>
	/// <param name="typeFile">Tipo de fichero</param>
    public FunctionFTP(FTPClient ftpClient, ulong funID, int funFTP, string pathFile, string typeFile) {
        this.ftpClient = ftpClient ;
        this.funID = funID ;
        this.funFTP = funFTP ;
        this.pathFile = pathFile ;
        this.typeFile = typeFile ;
        utilSock = new UtilitySock() ;
        // The instance stays in the client's function list until killer removes it.
        ftpClient.getFunFTP().Add(this) ;
        sniffer = ftpClient.getSnifferIP() ;
        // Activar el time out de conexiones
        tiConnection = new TimeOut() ;
        // It exists before the control link starts, since every reply restarts it. While no
        // traffic restarts it, this timeout makes the timer thread call killer.
        tiConnection.strTime(connTi) ;
        // endthr is set before the control link and the timer thread start, so the timer keeps
        // counting while the link is not up.
        endthr = true ;
        // Activar la conexion al Servidor de Control
        clientTCP = new SocketTCP<FunctionFTP>() ;
        clientTCP.setExLocalHost(ftpClient.getExLocalHost()) ;
        // The name "clientCNTL" is how conSock tells control-link events from those of the passive
        // data link.
        clientTCP.initialize(ftpClient.getServerIP(), 21, "clientCNTL", this) ;
        // Activar thread del timer del cliente
        timerClient = new WorkerTimer(this) ;
        thTimerClient = new Thread(new ThreadStart(timerClient.runTimer)) ;
        thTimerClient.Name = "FTP_Client timer " + funFTP.ToString() ;
        thTimerClient.Start() ;
    }

	/// <summary>
	/// Gestiona la funcion FTP --> DIR
	/// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void manFunDIR() {
        // Polled by WorkerFun: initFun sends LIST and sets the reply to expect, runFun waits, and
        // endFun, set when the data link closes, hands funClient the code, funID and collected
        // chunks, then ends the instance.
        switch (stateFUN) {
            case initFun :
                stateCNTL = listAccept ;
                listRecord = new ArrayList() ;
                clientTCP.txSocket("LIST " + pathFile + "\r\n") ;
                stateFUN = runFun ;
                break ;
            case runFun :
                break ;
            case endFun :
                object[] vArgs = { funDir, funID, listRecord } ;
                ftpClient.GetType().GetMethod("funClient").Invoke(ftpClient, vArgs) ;
                // killer clears endthr, so the WorkerFun loop stops after this pass.
                killer() ;
                break ;
        }
    }

	/// <summary>
	/// Gestiona la funcion FTP --> GET
	/// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void manFunGET() {
        // Same steps as manFunDIR with RETR; the file arrives as data chunks stored in listRecord
        // and is handed to funClient with funGet.
        switch (stateFUN) {
            case initFun :
                stateCNTL = getAccept ;
                listRecord = new ArrayList() ;
                clientTCP.txSocket("RETR " + pathFile + "\r\n") ;
                stateFUN = runFun ;
                break ;
            case runFun :
                break ;
            case endFun :
                object[] vArgs = { funGet, funID, listRecord } ;
                ftpClient.GetType().GetMethod("funClient").Invoke(ftpClient, vArgs) ;
                killer() ;
                break ;
        }
    }

	/// <summary>
	/// Gestiona la funcion FTP --> DEL
	/// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void manFunDEL() {
        // No endFun case: the reply to DELE is reported by cntlAnalizer, and this loop runs on
        // until killer clears endthr.
        switch (stateFUN) {
            case initFun :
                stateCNTL = delAccept ;
                listRecord = new ArrayList() ;
                clientTCP.txSocket("DELE " + pathFile + "\r\n") ;
                stateFUN = runFun ;
                break ;
            case runFun :
                break ;
        }
    }

	/// <summary>
	/// Gestiona la funcion FTP --> PUT
	/// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void manFunPUT() {
        // initFun sends STOR and starts tiFunPut at 10000; runFun waits until the data socket's
        // getState returns 0, then sends the records the client supplies for this funID.
        switch (stateFUN) {
            case initFun :
                stateCNTL = putAccept ;
                clientTCP.txSocket("STOR " + pathFile + "\r\n") ;
                tiFunPut = new TimeOut() ;
                tiFunPut.strTime(10000) ;
                stateFUN = runFun ;
                break ;
            case runFun :
                int state = -1 ;
                // In active mode the data link is the session the server opened to a startServer
                // listener; in passive mode it is clientTCPPasv.
                if (!ftpClient.getPassive()) {
                    state = sessionDATA.getState() ;
                }
                else {
                    state = clientTCPPasv.getState() ;
                }
                if (state == 0) {
                    FTPClient.ReplyFun reply = ftpClient.getReply(funPut, funID) ;
                    // A missing reply or one with null records leaves listRecord null and falls to
                    // the wait below; an empty list ends the upload with nothing sent.
                    listRecord = (reply != null) ? reply.replyRecord : null ;
                    if ((listRecord != null)) {
                        for (int i = 0 ; i < listRecord.Count ; i++) {
                            string str = listRecord[i].ToString() ;
                            // With type "A" each record goes out as text; otherwise asciTobyte
                            // turns it into bytes that are sent as they are.
                            if (typeFile.Equals("A")) {
                                if (!ftpClient.getPassive()) {
                                    sessionDATA.txSocket(str) ;
                                }
                                else {
                                    clientTCPPasv.txSocket(str) ;
                                }
                            }
                            else {
                                byte[] datiByte = utilSock.asciTobyte(str) ;
                                if (!ftpClient.getPassive()) {
                                    sessionDATA.txTCPHex(datiByte) ;
                                }
                                else {
                                    clientTCPPasv.txTCPHex(datiByte) ;
                                }
                            }
                            // Each record sent restarts the connection timeout, and in active mode
                            // the session timeout too, so a long upload is not ended by the timer
                            // thread.
                            tiConnection.strTime(connTi) ;
                            if ((!ftpClient.getPassive())) {
                                sessionDATA.startTimeout(2) ;
                            }
                        }
                        stateFUN = endFun ;
                    }
                    else if (tiFunPut.decTime()) {
                        clientTCP.txSocket("QUIT\r\n") ;
                        stateFUN = endFun ;
                    }
                }
                break ;
            // In passive mode closing clientTCPPasv marks the end of the file for the server, as
            // FTP stream mode requires; in active mode nothing is done here and conSockServer
            // sends QUIT when the session drops.
            case endFun :
                if ((ftpClient.getPassive())) {
                    clientTCPPasv.killer() ;
                }
                break ;
        }
    }

	/// <summary>
	/// Analiza la Conexion de DATOS Activo o Pasivo
	/// </summary>
	/// <param name="record">Registo recibido</param>
    [MethodImpl(MethodImplOptions.Synchronized)]
    private void dataAnalizer(string record) {
        // Only LIST and RETR keep data: each chunk is appended as it is, and in active mode the
        // session timeout is restarted with 4. Data for STOR or DELE is dropped.
        switch (funFTP) {
            case funDir :
            case funGet :
                listRecord.Add(record) ;
                if ((!ftpClient.getPassive())) {
                    sessionDATA.startTimeout(4) ;
                }
                break ;
        }
    }

	/// <summary>
	/// Analiza la Conexion de CNTL
	/// </summary>
	/// <param name="record">Registo recibido</param>
    [MethodImpl(MethodImplOptions.Synchronized)]
    private void cntlAnalizer(string record) {
        // Each reply is checked only against the step in stateCNTL; an unexpected code either ends
        // the instance or, in init and userAccept, is ignored while the step waits.
        switch (stateCNTL) {
            case init :
                // 220 is the server greeting; the login then goes USER, PASS, TYPE.
                if (record.StartsWith("220")) {
                    stateCNTL = userAccept ;
                    clientTCP.txSocket("USER " + ftpClient.getUserFTP() + "\r\n") ;
                }
                break ;
            case userAccept :
                if (record.StartsWith("331")) {
                    stateCNTL = passAccept ;
                    clientTCP.txSocket("PASS " + ftpClient.getPassFTP() + "\r\n") ;
                }
                break ;
            case passAccept :
                if (record.StartsWith("230")) {
                    stateCNTL = typeAccept ;
                    clientTCP.txSocket("TYPE " + typeFile + "\r\n") ;
                }
                else {
                    killer() ;
                }
                break ;
            case typeAccept :
                if (record.StartsWith("200")) {
                    // The timeout is restarted once login and type are accepted.
                    tiConnection.strTime(connTi) ;
                    if (!ftpClient.getPassive()) {
                        // getPORT reserves the next local port and formats it as the PORT
                        // argument.
                        clientTCP.txSocket("PORT " + getPORT() + "\r\n") ;
                    }
                    else {
                        clientTCP.txSocket("PASV\r\n") ;
                    }
                    stateCNTL = portAccept ;
                }
                else {
                    killer() ;
                }
                break ;
            case portAccept :
                // 200 answers PORT and 227 answers PASV; either moves the session to logIN and
                // lets the operation start.
                if (record.StartsWith("200") || record.StartsWith("227")) {
                    stateCNTL = logIN ;
                    stateFUN = initFun ;
                    if (!ftpClient.getPassive()) {
                        startServer() ;
                    }
                    else {
                        // The 227 reply carries h1,h2,h3,h4,p1,p2; the text after the fourth comma
                        // up to ")" is p1,p2 and the port is p1*256+p2. Example: "227 Entering
                        // Passive Mode (192,168,1,10,19,137)" gives "19,137" and port 19*256+137 =
                        // 5001. If the reply cannot be read this way, vPort stays 0.
                        int vPort = 0 ;
                        try {
                            System.Text.RegularExpressions.Regex exp = new System.Text.RegularExpressions.Regex(",") ;
                            System.Text.RegularExpressions.MatchCollection res = exp.Matches(record) ;
                            int nComa = 0 ;
                            int aInd = 0 ;
                            string num = "" ;
                            foreach (System.Text.RegularExpressions.Match ma in res) {
                                aInd = ma.Index ;
                                nComa++ ;
                                if (nComa == 4) {
                                    num = record.Substring(aInd + 1) ;
                                    num = num.Substring(0, num.IndexOf(")")) ;
                                    int ind = num.IndexOf(",") ;
                                    int h1 = Convert.ToInt32(num.Substring(0, ind)) ;
                                    int h2 = Convert.ToInt32(num.Substring(ind + 1)) ;
                                    vPort = (h1 * 256) + h2 ;
                                }
                            }
                        }
                        catch (System.Exception e) {}
                        // The passive data link goes to the server IP, not to the address in the
                        // reply.
                        clientTCPPasv = new SocketTCP<FunctionFTP>() ;
                        clientTCPPasv.setExLocalHost(ftpClient.getExLocalHost()) ;
                        clientTCPPasv.initialize(ftpClient.getServerIP(), vPort, "clientPasv", this) ;
                    }
                    // WorkerFun starts only now, with stateFUN at initFun, so the command goes out
                    // after the data link is set up.
                    manFun = new WorkerFun(this) ;
                    thManFun = new Thread(new ThreadStart(manFun.runFun)) ;
                    thManFun.Name = "FTP_Function " + funFTP.ToString() ;
                    thManFun.Start() ;
                }
                else {
                    killer() ;
                }
                break ;
            case listAccept :
                // 150 or 125 means the server is opening or using the data link; the end of the
                // transfer is handled later in logIN.
                if (record.StartsWith("150") || record.StartsWith("125")) {
                    stateCNTL = logIN ;
                }
                else {
                    killer() ;
                }
                break ;
            case getAccept :
                if (record.StartsWith("150") || record.StartsWith("125")) {
                    stateCNTL = logIN ;
                }
                else {
                    killer() ;
                }
                break ;
            case delAccept :
                // Any reply to DELE is reported through putReply, true only for 250, and the
                // session is then closed with QUIT.
                object[] vArgs = { funDel, funID, false } ;
                if (record.StartsWith("250")) {
                    vArgs[2] = true ;
                }
                ftpClient.GetType().GetMethod("putReply").Invoke(ftpClient, vArgs) ;
                clientTCP.txSocket("QUIT\r\n") ;
                stateCNTL = logIN ;
                break ;
            case putAccept :
                if (record.StartsWith("150") || record.StartsWith("125")) {
                    stateCNTL = logIN ;
                }
                else {
                    killer() ;
                }
                break ;
            // After the transfer starts, 226 or 250 means it is done and the session is closed
            // with QUIT; in passive mode the data link then closes once its data is read (about
            // 2 s), which ends LIST and RETR. 221 confirms QUIT, and only then is a PUT reported
            // as successful.
            case logIN :
                if (record.StartsWith("226") ||
                    record.StartsWith("250")) {
                    clientTCP.txSocket("QUIT\r\n") ;
                    if (ftpClient.getPassive()) {
                        clientTCPPasv.startTimeout(2000) ;
                    }
                }
                else if (record.StartsWith("221")) {
                    if (funFTP == funPut) {
                        object[] vArgs2 = { funPut, funID, true } ;
                        ftpClient.GetType().GetMethod("putReply").Invoke(ftpClient, vArgs2) ;
                        killer() ;
                    }
                }
                else if (record.StartsWith("425") ||
                    record.StartsWith("426") ||
                    record.StartsWith("550")) {
                    // 425, 426 and 550 report a failed data link or an unavailable file; an upload
                    // reports false before the instance ends.
                    if (funFTP == funPut) {
                        object[] vArgs2 = { funPut, funID, false } ;
                        ftpClient.GetType().GetMethod("putReply").Invoke(ftpClient, vArgs2) ;
                    }
                    killer() ;
                }
                else {
                }
                break ;
        }
    }

	/// <summary>
	/// Evento de conexion de un socket
	/// </summary>
	/// <param name="name">Nombre del Socket</param>
	/// <param name="conn">Conectado o Desconectado ?</param>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void conSock(string name, bool conn) {
        // A control connect resets stateCNTL to init so the greeting starts the login, and only
        // then starts the read thread.
        try {
            if (conn) {
                if (name.IndexOf("clientCNTL") != -1) {
                    stateCNTL = init ;
                    // endthr is already set by the constructor, before the timer thread starts;
                    // the read thread starts now that the control socket is connected.
                    endthr = true ;
                    readQue = new WorkerQue(this) ;
                    thReadQue = new Thread(new ThreadStart(readQue.runRead)) ;
                    thReadQue.Name = "FTP_Client read Que_Socket " + funFTP.ToString() ;
                    thReadQue.Start() ;
                }
                if (name.IndexOf("clientPasv") != -1) { 
                    // Hex data mode is used unless typeFile is "A", the same rule manFunPUT uses
                    // to choose text or bytes.
                    clientTCPPasv.setHexData(!typeFile.Equals("A")) ;
                }
            }
            else {
                // Conexion Perdida
                if (name.IndexOf("clientCNTL") != -1) { 
                    // A lost control link only closes that socket; the instance itself ends only
                    // through killer.
                    clientTCP.killer() ;
                }
                else if (name.IndexOf("clientPasv") != -1) { 
                    clientTCPPasv.killer() ;
                    // For STOR the close does not end the operation; manFunPUT's own steps finish
                    // it.
                    if (funFTP != funPut) {
                        // what the data link received before its close is taken before the end
                        for (string rest = clientTCPPasv.getSocket() ; rest.Length > 0 ; rest = clientTCPPasv.getSocket()) {
                            dataAnalizer(rest) ;
                        }
                        // endFun makes the next manFunDIR or manFunGET pass report the records and
                        // end the instance.
                        stateFUN = endFun ;
                    }
                }
            }
        }
        catch (System.Exception e) {
        }
    }

	/// <summary>
	/// Evento de conexion de un socket Servidor
	/// </summary>
	/// <param name="name">Nombre del Socket</param>
	/// <param name="conn">Conectado o Desconectado ?</param>
	/// <param name="session">Nueva session</param>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void conSockServer(string name, bool conn, SessionServer<FunctionFTP> session) {
        // The session is stored for both connect and drop events.
        sessionDATA = session ;
        try {
            if (conn) {
                // "serverDATAsec" contains "serverDATA", so the first test alone matches events
                // from both listeners.
                if (name.IndexOf("serverDATA") != -1 ||
                    name.IndexOf("serverDATAsec") != -1) {
                    sessionDATA.setHexData(!typeFile.Equals("A")) ;
                    // In active mode the server's data connection must come from port 20, the
                    // standard FTP data port; any other source ends the instance.
                    if (session.getRemotePort() != 20) {
                        killer() ;
                    }
                }
            }
            else {
                // Conexion Perdida
                if (name.IndexOf("serverDATA") != -1 ||
                    name.IndexOf("serverDATAsec") != -1) {
                    // For STOR the data session closing means the upload was sent, so the session
                    // is closed with QUIT; otherwise the rest of the data is taken and the
                    // operation moves to endFun.
                    if (funFTP == funPut) {
                        clientTCP.txSocket("QUIT\r\n") ;
                    }
                    else {
                        for (string rest = sessionDATA.getSocket() ; rest.Length > 0 ; rest = sessionDATA.getSocket()) {
                            dataAnalizer(rest) ;
                        }
                        stateFUN = endFun ;
                    }
                }
            }
        }
        catch (System.Exception e) {
        }
    }

	/// <summary>
	/// Obtiene el PORT
	/// </summary>
	/// <returns>El parametro PORT</returns>
    [MethodImpl(MethodImplOptions.Synchronized)]
    private string getPORT() {
        string vPort = "" ;
        // ftpClient.objLock guards the shared port counter, so functions running at once each take
        // a different port.
        lock (ftpClient.objLock) {
            localPort = ftpClient.getlocalPort() ;
            localPort++ ;
            // The control socket's own local port is skipped.
            if (((System.Net.IPEndPoint)clientTCP.letSocket().LocalEndPoint).Port == localPort) {
                localPort++ ;
            }
            // Past 65535 the counter goes back to FTPClient.portOffset.
            if (localPort > 65535) {
                localPort = FTPClient.portOffset ;
            }
            ftpClient.setlocalPort(localPort) ;
            vPort = ftpClient.getLocalIP().Replace(".", ",") + "," +
                (ftpClient.getlocalPort() / 256).ToString() + "," +
                (ftpClient.getlocalPort() % 256).ToString() ;
        }
        return vPort ;
    }

	/// <summary>
	/// Obtiene la session del servidor
	/// </summary>
	/// <returns>La session</returns>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public SessionServer<FunctionFTP> getSessionDATA() {
        return sessionDATA ;
    }

	/// <summary>
	/// Activa los sockets servidores
	/// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    private void startServer() {
        // serverDATA listens on the port now held by the client's counter, which getPORT set when
        // PORT was sent.
        serverDATA = new ServerTCP<FunctionFTP>() ;
        serverDATA.setExLocalHost(ftpClient.getLocalIP()) ;
        serverDATA.initialize(ftpClient.getlocalPort(), "serverDATA", this) ;
        serverDATAsec = new ServerTCP<FunctionFTP>() ;
        serverDATAsec.setExLocalHost(ftpClient.getLocalIP()) ;
        // serverDATAsec listens on the control link's own local port, which FTP uses as the
        // client's default data port.
        int vPort = ((System.Net.IPEndPoint)clientTCP.letSocket().LocalEndPoint).Port ;
        serverDATAsec.initialize(vPort, "serverDATAsec", this) ;
    }

	/// <summary>
	/// Finaliza la funcion
	/// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void killer() {
        // Each listener is closed and set to null, so a later killer call skips it.
        if (serverDATA != null) {
            serverDATA.killer() ;
        }
        serverDATA = null ;
        if (serverDATAsec != null) {
            serverDATAsec.killer() ;
        }
        serverDATAsec = null ;
        // the passive data link runs on until it is killed too
        if (clientTCPPasv != null) {
            clientTCPPasv.killer() ;
        }
        // a pause of 200 ms between closing the data servers and closing the control socket
        Thread.Sleep(200) ;
        clientTCP.killer() ;
        // Removing the instance and clearing endthr last lets the timer, read and function threads
        // leave their loops after their current pass.
        ftpClient.getFunFTP().Remove(this) ;
        endthr = false ;
    }

	/// <summary>
	/// Clase para gestionar una funcion (Thread)
	/// </summary>
    private class WorkerFun {
        private FunctionFTP clientFTP ;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="clientFTP">Objeto</param>
        public WorkerFun(FunctionFTP clientFTP) {
            this.clientFTP = clientFTP ;
        }

		/// <summary>
		/// Thread de Verificacion
		/// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void runFun() {
            // Dispatches on funFTP every 1 ms; an exception from a handler, such as one from a
            // data session not yet opened, is swallowed and the handler runs again on the next
            // pass.
            do {
                try {
                    switch (clientFTP.funFTP) {
                        case funDir :
                            clientFTP.manFunDIR() ;
                            break ;
                        case funGet :
                            clientFTP.manFunGET() ;
                            break ;
                        case funDel :
                            clientFTP.manFunDEL() ;
                            break ;
                        case funPut :
                            clientFTP.manFunPUT() ;
                            break ;
                    }
                }
                catch (System.Exception e) {
                }
                Thread.Sleep(1) ;
            } while (clientFTP.endthr) ;
        }
    }

	/// <summary>
	/// Clase para gestionar la Queue de Entrada del socket(Thread)
	/// </summary>
    private class WorkerQue {
        private FunctionFTP clientFTP ;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="clientFTP">Objeto</param>
        public WorkerQue(FunctionFTP clientFTP) {
            this.clientFTP = clientFTP ;
        }

		/// <summary>
		/// Thread de lectura de la Queue de entrada del socket
		/// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void runRead() {
            do {
                try {
                    // Each pass reads the control link first, then the data links under the lock.
                    string txRX = clientFTP.clientTCP.getSocket() ;
                    // A chunk can hold several replies, such as "125 ..." and "226 ...": each one, up to
                    // its last line "nnn text", is analysed by itself.
                    foreach (string reply in System.Text.RegularExpressions.Regex.Split(txRX, "(?<=(?:^|\n)\\d{3} [^\n]*\n)")) {
                        // The split leaves empty pieces, such as the one after the last reply, and
                        // these are skipped. Example: "125 Open\r\n226 Done\r\n" is analysed as
                        // two replies.
                        if (reply.Length > 0) {
                            clientFTP.cntlAnalizer(reply) ;
                        }
                    }
                }
                catch (System.Exception e) {}
                // a data chunk is taken and analysed under the function's lock, so a close event
                // that takes the rest finds it in the records
                lock (clientFTP) {
                    try {
                        // In active mode clientTCPPasv is null, the exception is caught and only
                        // sessionDATA is read.
                        string txRX = clientFTP.clientTCPPasv.getSocket() ;
                        if (txRX.Length > 0) {
                            clientFTP.dataAnalizer(txRX) ;
                        }
                    }
                    catch (System.Exception e) {}
                    try {
                        if (clientFTP.sessionDATA != null) {
                            string txDATA = clientFTP.sessionDATA.getSocket() ;
                            if (txDATA.Length > 0) {
                                clientFTP.dataAnalizer(txDATA) ;
                                // Only data read from an active session restarts the connection
                                // timeout here.
                                clientFTP.tiConnection.strTime(connTi) ;
                            }
                        }
                    }
                    catch (System.Exception e) {}
                }
                Thread.Sleep(1) ;
            } while (clientFTP.endthr) ;
        }
    }

	/// <summary>
	/// Clase para gestionar el timer del cliente FTP(Thread)
	/// </summary>
    private class WorkerTimer {
        private FunctionFTP clientFTP ;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="clientFTP">Objeto</param>
        public WorkerTimer(FunctionFTP clientFTP) {
            this.clientFTP = clientFTP ;
        }

		/// <summary>
		/// Thread del timer del cliente FTP
		/// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void runTimer() {
            do {
                try {
                    // When tiConnection runs out the instance is ended, whatever step it is in.
                    if (clientFTP.tiConnection.decTime()) {
                        clientFTP.killer() ;
                    }
                }
                catch (System.Exception e) {
                }
                Thread.Sleep(1000) ;
            } while (clientFTP.endthr) ;
        }
    }
}
}
