/*
 * Talks to a biometric reader over TCP using hex-text frames that share a fixed header, a one-byte
 * command code and a two-byte data length, with the checksum handled by manCRC. A thread started
 * by the constructor does the polling. Each time the sendGet timer runs out it sends one frame:
 * the next queued command, the next step of a template write, or a status request. Between sends
 * it reads the socket and passes the text to anFrame. anFrame parses replies, writes user records
 * to structBio.hbufBio, sends follow-up requests and moves the shared state forward. writeBio,
 * called from other threads, queues commands under messageLock and, for template reads and writes,
 * blocks until reply handling or the timeWait timer clears isWait.
 */
using solvaZa.socketIP;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using solvaZa.machine.connMachine;
using solvaZa.objectTTS.Util;
using solvaZa.objectTTS.DB;

namespace solvaZa.machine
{
    public class ClientBioReader
    {
        /// <summary>
        /// Reload value for readAlive. Each received message restarts it, and when it runs out the
        /// polling thread resets the socket and marks the reader disconnected.
        /// </summary>
        public const int timeRead = 1200;
        /// <summary>
        /// Milliseconds the polling thread sleeps on each pass. The same value is also given to
        /// timeWait.strTime, which bounds how long writeBio blocks.
        /// </summary>
        public const int waitTime = 100;
        /// <summary>
        /// Largest template piece per write frame, in hex characters: 102400 characters, or 51200
        /// bytes. Four times this value is the limit on the partial reply kept in recordChunk.
        /// </summary>
        public const int lentemplate = 1024*100;

        /// <summary>
        /// Static, so every instance shares it: the template that UploadPerson reads through one
        /// instance is the one DownloadPerson sends, taking element 0. Constructing any instance
        /// replaces it with an empty list.
        /// </summary>
        public static List<string> listTemplate = null;
        /// <summary>
        /// Static flag set by anFrame when a template read reply is rejected. The polling thread
        /// checks it only while a download is pending with a template present, then resets it.
        /// </summary>
        public static bool isNotemplate = false;

        /// <summary>
        /// 0 while the socket is connected, 1 otherwise; this is the value getStateBio returns.
        /// </summary>
        private int stateBio;
        private RThreand tHBio;
        private Thread tHrBio;
        private StructBio structBio = null;
        private bool end_thr = true;
        private string ipBio = "";
        private int portBio = 5010;
        private string localIP = "";
        private SocketTCP<ClientBioReader> socketBio = null;
        private bool isConBio = false;
        private TimeOut readAlive = null;
        /// <summary>
        /// Text of a reply that failed the checksum while isChunk was set. It is put in front of
        /// the next socket read, so a reply split across reads is checked as a whole.
        /// </summary>
        private string recordChunk = "";
        private bool isChunk = false;
        /// <summary>
        /// Set when a request is sent; while it is set, the idle status request is skipped. It
        /// clears on any reply that passes the checksum, or when readTime runs out.
        /// </summary>
        private bool isReadBusy = false;
        /// <summary>
        /// Marks that the first piece of a long template has gone out with its first-piece marker,
        /// so later pieces get the middle or last marker instead.
        /// </summary>
        private bool iscontinue = false;
        private ManCRC manCRC = null;
        /// <summary>
        /// Spacing timer for sends. The polling thread sends at most one frame each time it runs
        /// out, then restarts it with timeGet.
        /// </summary>
        private TimeOut sendGet = null;
        private int timeGet = 5;
        private DataInfo dataInfo = null;
        /// <summary>
        /// Low byte of the new-record count from the last status reply, as two hex characters. It
        /// is echoed both in the record request and in its acknowledgement.
        /// </summary>
        private string numNewRecord = "";
        private TimeOut readTime = null;
        private List<NewRecordData> listNewRecord = null;
        /// <summary>
        /// Template text gathered from read replies until the last piece arrives.
        /// </summary>
        private string templateDown = "";
        /// <summary>
        /// Template text still to be written; each write step cuts off the piece it sends.
        /// </summary>
        private string templateUp = "";
        /// <summary>
        /// Holds the split DownloadPerson message, whose element 1 is the user ID. It is non-empty
        /// while a template write is pending.
        /// </summary>
        private List<string[]> listDownLoad = null;
        /// <summary>
        /// Frames waiting to be sent, first in first out. The polling thread sends the first one
        /// before doing any other work.
        /// </summary>
        private List<string> listMessage = null;
        private object messageLock = null;
        /// <summary>
        /// Template write step. 0 sends the user record frame, 1 sends the next template piece, and
        /// 2 waits for the device reply, which sets 1 again while work remains.
        /// </summary>
        private int stateTemplate = 0;
        /// <summary>
        /// Piece number placed in each template write frame, counting from 0.
        /// </summary>
        private int indextemplate = 0;
        /// <summary>
        /// Set by writeBio for template reads and writes; writeBio then spins until it is cleared.
        /// </summary>
        private bool isWait = false;
        private TimeOut timeWait = null;
        private string userReq = "";
        private bool isReadTemplate = false;
        private bool isWriteTemplate = false;
        private bool isPrint = false;
        private Utility util = null;

        /// <summary>
        /// Counters from a status reply, each decoded from three bytes of hex.
        /// </summary>
        public class DataInfo
        {
            public int numUser = 0;
            public int numFP = 0;
            public int numPW = 0;
            public int numCard = 0;
            public int numAllRec = 0;
            public int numNewRec = 0;
        }

        /// <summary>
        /// One record decoded from a record reply. Only userID, dataTime and recordType reach the
        /// output buffer.
        /// </summary>
        public class NewRecordData
        {
            public string userID = "";
            public string dataTime = "";
            public string backupCode = "";
            public string recordType = "";
            public string workType = "";
        }

        /// <summary>
        /// Request frames as hex text. Each starts with the header that anFrame checks, then a
        /// one-byte command code and a two-byte data length. Some entries are prefixes completed
        /// where they are used; for example, 05 gets its length from the template piece. The reply
        /// cases in anFrame are these codes plus 0x80: 3C, 40, 6C and 73 are answered by BC, C0, EC
        /// and F3.
        /// </summary>
        public static string[] tabCommand = {
        "A500000001" + //--->00 Req_Chunk
        "3C" +         //--->ComnandCode
        "0000",

        "A500000001" + //---> 01 Req_Test_Bio
        "4000" +     //---> ComnandCode
        "02" +
        "02" +
        "01",

        "A500000001" + //---> 02 Req_Common
        "4E" +         //---> Command Code
        "0004" +       //---> Long Data
        "02",

        "A500000001" + //---> 03 Delete_User
        "4C" +         //---> Cod Command
        "0006",        //---> longDatos

        "A500000001" + //---> 04 Req_Read_Template
        "6C" +         //---> cod commnad
        "0009" +       //---> longitud
        "C1F1",

        "A500000001" + //---> 05 Req_Write_Template
        "6C",

        "A500000001" + //---> 06 Clear_All_Users
        "4E" + //--- Cod command
        "0004" + //---- Long Trama
        "00000000",

        "A500000001" + //--- > 07 Write_User
        "73" + //--- Cod_Command
        "0029" + //--- Long Frame
        "01" +
        "XXXXXXXXXX" + //--- IDUser
        "FFFFFFFFFFFFFF00200020002000200020002000200020002000200101000000000050"
        };
    

        /// <summary>
        /// Splits an optional port off ipBio, sets up the socket and timers, then starts the
        /// polling thread; type only names the thread. With host:6000 the port becomes 6000. If the
        /// text after the colon is not a number, the catch keeps port 5010 and leaves the colon in
        /// ipBio, because ipBio is cut only after the conversion succeeds.
        /// </summary>
        public ClientBioReader(StructBio estructBio,string type)
        {
            structBio = estructBio;
            ipBio = structBio.ipBio;
            int pos = 0;
            if ((pos=ipBio.IndexOf(":"))!=-1)
            {
                try
                {
                    portBio = Convert.ToInt32(ipBio.Substring((pos + 1)));
                    ipBio=ipBio.Substring(0, pos);
                }
                catch (Exception) { }
            }
            localIP = structBio.localIP;
            util=new Utility();
            // Starts as disconnected; conSock sets 0 once a connection is made.
            stateBio = 1;
            socketBio = new SocketTCP<ClientBioReader>();
            socketBio.setExLocalHost(localIP);
            socketBio.setStepCon(2000);
            socketBio.setHexData(true);
            // conSock looks for the name clientBio, so the two names must stay the same.
            socketBio.initialize(ipBio, portBio, "clientBio", this);

            manCRC = new ManCRC(true, false, false);
            
            listTemplate = new List<string>();
            listDownLoad = new List<string[]>();
            listMessage = new List<string>();
            messageLock = new object();
            readAlive = new TimeOut();
            sendGet = new TimeOut();
            sendGet.strTime(timeGet);
            readTime = new TimeOut();

            timeWait=new TimeOut();
            tHBio = new RThreand(this);
            // The thread keeps running until killer clears end_thr.
            tHrBio = new Thread(new ThreadStart(tHBio.runBio));
            tHrBio.Name = "Biometric Reader monitor " + type;
            tHrBio.Start();
        }

        /// <summary>
        /// Loop body for the reader thread. It works directly on the fields of the ClientBioReader
        /// it was built with.
        /// </summary>
        public class RThreand
        {
            private ClientBioReader client = null;
            public RThreand(ClientBioReader eclient)
            {
                client = eclient;
            }

            public void runBio()
            {
                // While connected, each pass either sends (when sendGet has run out) or reads the
                // socket, never both. It then checks the three timers and sleeps waitTime. Any
                // exception is swallowed and the loop goes on.
                do
                {
                    try
                    {
                        string readMessage = "";
                        // Nothing is sent or read until conSock reports a connection.
                        if (client.isConBio)
                        {
                            
                            if (client.sendGet.decTime())
                            {
                                // Held while choosing and sending, so writeBio's changes to the
                                // queue and the download list do not interleave with this step.
                                lock (client.messageLock)
                                {
                                    //----->Buscar si hay algun mensaje en espera<-------//
                                    if (client.listMessage.Count() > 0)
                                    {
                                        //--------->Command request<-------
                                        string command = client.listMessage[0];
                                        // Queued commands go before template writes and status
                                        // polling.
                                        client.listMessage.RemoveAt(0);
                                        // Template read replies may arrive over several socket
                                        // reads, so partial frames are kept in recordChunk while
                                        // this request is open.
                                        if (client.isReadTemplate)
                                        {
                                             client.isChunk = true;
                                             if (client.isPrint)
                                             {
                                                 Console.Out.WriteLine("££££££££££ Read_Template " + client.userReq);
                                             }
                                        }
                                        client.sendCRC(command);
                                        client.isReadBusy = true;
                                        // When readTime runs out, the busy flag is cleared and
                                        // status polling resumes even if no reply came.
                                        client.readTime.strTime(300);
                                    }
                                    else
                                    {
                                        if (client.listDownLoad.Count() > 0)
                                        {
                                            // A download needs a template read earlier by
                                            // UploadPerson. With none, the else branch drops the
                                            // download and releases the waiting writeBio.
                                            if (listTemplate.Count()>0)
                                            {
                                                // After a rejected template read the download is
                                                // dropped. stateTemplate 2 then makes the switch
                                                // below send nothing.
                                                if (isNotemplate == true)
                                                {
                                                    client.stateTemplate = 2;
                                                    listTemplate.Clear();
                                                    client.listDownLoad.Clear();
                                                    client.isWait = false;
                                                    client.timeWait.stopTime();
                                                    isNotemplate = false;// reset
                                                }
                                                else
                                                {
                                                    // The write step below expects a reply, so status
                                                    // polling pauses until it comes or readTime runs
                                                    // out.
                                                    client.isReadBusy = true;
                                                    client.readTime.strTime(300);
                                                }
                                                //-------> envia escritura en el dispositivo
                                                switch (client.stateTemplate)
                                                {
                                                    // Step 0 writes the user record first; its F3 reply
                                                    // moves the state to 1.
                                                    case 0:
                                                        string[] strForm = client.listDownLoad[0];
                                                        client.userReq = strForm[1];
                                                        // convA gives as many hex digits as the ID has
                                                        // decimal digits, so 123 becomes 07B.
                                                        string strUser = client.convA(Convert.ToInt32(strForm[1]),strForm[1].Length);
                                                        string frameUser = tabCommand[7];
                                                        // Frame 07 is cut around its ten X placeholders.
                                                        // Characters 0 to 17 hold the header, command,
                                                        // length and the 01 byte, and characters 28 onward
                                                        // follow the user ID field. Its data is 41 bytes,
                                                        // matching 0029.
                                                        string frameHead = frameUser.Substring(0, 18);
                                                        string frameTail = frameUser.Substring(28);
                                                        string frameOut = frameHead +client.util.norM(strUser, 10) + frameTail;
                                                        client.sendCRC(frameOut);
                                                        if(client.isPrint)
                                                        {
                                                            Console.Out.WriteLine("Write User " + strForm[1]);
                                                        }
                                                        // Wait for the device reply before taking the next
                                                        // step.
                                                        client.stateTemplate = 2;
                                                        break;
                                                    case 1:
                                                        string[] strFormRead = client.listDownLoad[0];
                                                        client.userReq = strFormRead[1];
                                                        string strUserRead = client.convA(Convert.ToInt32(strFormRead[1]), strFormRead[1].Length);
                                                        // The piece number is the decimal text of
                                                        // indextemplate passed through norM with 2, taken
                                                        // before the increment, so pieces carry 0, 1, 2 and
                                                        // so on.
                                                        string strIndex = client.util.norM(client.indextemplate.ToString(), 2);
                                                        client.indextemplate++;
                                                        //-------> Comprueba la longitud tomada del template
                                                        string strML = "";
                                                        string strMP = "";
                                                        int lc = client.templateUp.Length;
                                                        // Piece marker: 0B0100 for the first piece of a
                                                        // template longer than lentemplate, 0B0000 for
                                                        // middle pieces, and 0B0001 for the last or only
                                                        // piece. For 250000 hex characters, the pieces are
                                                        // 102400, 102400 and 45200 characters with markers
                                                        // 0B0100, 0B0000 and 0B0001.
                                                        if ((lc > lentemplate)&&(!client.iscontinue))
                                                        {
                                                            strMP = client.templateUp.Substring(0, lentemplate);
                                                            client.templateUp = client.templateUp.Substring(lentemplate);
                                                            strML = "0B0100";//---> Se enviara por partes
                                                            client.iscontinue = true;
                                                        }
                                                        else
                                                        {
                                                            strMP=client.templateUp;
                                                            if ((lc > lentemplate))
                                                            {
                                                                strMP = client.templateUp.Substring(0, lentemplate);
                                                                client.templateUp=client.templateUp.Substring(lentemplate);
                                                                strML = "0B0000";//---> Se enviara por partes
                                                            }
                                                            else
                                                            {
                                                                client.templateUp = "";
                                                                strML="0B0001";//---> ultimo envio
                                                            }
                                                        }
                                                        // Data length in bytes is the piece plus 11: two for
                                                        // C1F2, five for the user ID, three for the marker
                                                        // and one for the index. A 200-character piece gives
                                                        // 111, sent as 006F.
                                                        string strDL = client.convA((strMP.Length / 2) + 11, 4);
                                                        string strDW = tabCommand[5]+client.util.norM(strDL,4) +"C1F2"+client.util.norM(strUserRead,10);
                                                        strDW=strDW+strML + strIndex + strMP;
                                                        client.sendCRC(strDW);
                                                        if(client.isPrint)
                                                        {
                                                            Console.Out.WriteLine("Write Template " + strFormRead[1]);
                                                        }
                                                        // The EC reply carrying C1FA sets 1 again while
                                                        // templateUp still has text.
                                                        client.stateTemplate = 2;
                                                        break;
                                                }
                                            }
                                            else
                                            {
                                                // Nothing to write: drop the download and release
                                                // writeBio.
                                                client.stateTemplate = 2;
                                                listTemplate.Clear();
                                                client.listDownLoad.Clear();
                                                client.isWait = false;
                                                client.timeWait.stopTime();
                                                isNotemplate = false;// reset
                                            }
                                        }
                                        else
                                        {
                                            // Idle case: request status only when no reply is
                                            // outstanding. Its BC reply drives record reading.
                                            if (client.isReadBusy == false)
                                            {
                                                client.sendCRC(tabCommand[0]);
                                            }
                                        }
                                    }
                                    // Restarted after every pass through this branch, even when
                                    // nothing was sent.
                                    client.sendGet.strTime(client.timeGet);
                                }
                            }
                            else
                            {
                                // Text read here is joined after any kept partial reply before
                                // parsing.
                                readMessage = client.socketBio.getSocket().Trim();
                                if (readMessage.Length > 0)
                                {
                                    client.anFrame(client.recordChunk+readMessage);
                                    client.readAlive.strTime(timeRead);
                                }
                            }
                        }

                        // No data for the whole readAlive period: reset the socket and mark the
                        // reader down until conSock reports a new connection.
                        if (client.readAlive.decTime() == true)
                        {
                            client.readAlive.stopTime();
                            client.socketBio.resCon();
                            client.isConBio = false;
                            client.stateBio = 1;
                        }

                        if(client.readTime.decTime()==true)
                        {
                            client.readTime.stopTime();
                            client.isReadBusy=false;
                        }

                        // Releases a writeBio caller waiting on a template read or write that got
                        // no answer.
                        if (client.timeWait.decTime() == true)
                        {
                            client.timeWait.stopTime();
                            client.isWait = false;
                            Console.Out.WriteLine("********* Timeout "+client.userReq+" "+client.isReadTemplate + " " + client.isWriteTemplate +"******************");
                        }
                        Thread.Sleep(waitTime);
                    }
                    catch (Exception) { }
                } while (client.end_thr);
            }
        }

        /// <summary>
        /// Parses one reply given as hex text. A frame that passes the checksum clears the
        /// partial-reply state and the busy flag. It is then split into header (characters 0 to 9),
        /// command code (10 to 11), request code (12 to 13), data length in bytes (14 to 17), and
        /// data up to the last four characters. A frame that fails the checksum is kept for the
        /// next read only while a template read is open.
        /// </summary>
        private void anFrame(string record)
        {
            
            if (manCRC.rCRCn(record))
            {
                recordChunk = "";
                isChunk = false;
                isReadBusy = false;
                readTime.stopTime();
                try
                {
                    // Text shorter than these offsets throws in Substring, and the catch drops the
                    // frame.
                    string cheaderFrame = record.Substring(0, 10);

                    // trama ok
                    if (cheaderFrame.Equals("A500000001"))
                    {
                        string cCommandCode = record.Substring(10, 2);
                        string cRequestCode = record.Substring(12, 2);
                        int iLong = Convert.ToInt32(record.Substring((14), 4),16);
                        string cFrameData = record.Substring(18, record.Length-4-18);
                        switch (cCommandCode)
                        {
                            case "BC":
                                if (isReadTemplate)
                                {
                                    if (isPrint)
                                    {
                                        Console.Out.WriteLine("----------- Active_Read_Template " + userReq);
                                    }
                                }
                                // The BC, C0 and read-template cases act only when the length
                                // field equals the data byte count and the request code is 00. The
                                // data here is six three-byte counters, 36 hex characters.
                                if ((iLong == (cFrameData.Length / 2)) && (cRequestCode.Equals("00")))
                                {
                                    dataInfo = new DataInfo();
                                    dataInfo.numUser = Convert.ToInt32(cFrameData.Substring(0,6), 16);
                                    dataInfo.numFP = Convert.ToInt32(cFrameData.Substring(6,6), 16);
                                    dataInfo.numPW = Convert.ToInt32(cFrameData.Substring(12, 6), 16);
                                    dataInfo.numCard = Convert.ToInt32(cFrameData.Substring(18, 6), 16);
                                    dataInfo.numAllRec= Convert.ToInt32(cFrameData.Substring(24, 6), 16);
                                    dataInfo.numNewRec = Convert.ToInt32(cFrameData.Substring(30, 6), 16);
                                    if (dataInfo.numNewRec > 0)
                                    {
                                        // Characters 34 and 35 are the low byte of the new-record
                                        // count field: a count sent as 000005 gives 05.
                                        numNewRecord=cFrameData.Substring(34,2);
                                        // Frame 01 with its last byte replaced by that count asks
                                        // for the new records; case C0 handles the reply.
                                        string strCommRec = tabCommand[1].Substring(0, tabCommand[1].Length-2);
                                        strCommRec=strCommRec+numNewRecord;
                                        sendCRC(strCommRec);
                                    }
                                    // Restarting sendGet delays the next send, leaving time for
                                    // the reply to the record request.
                                    sendGet.strTime(timeGet);
                                }
                                break;
                            // Data is one count byte followed by 14-byte records: five bytes of
                            // user ID, four of time, then the backup code, record type and three
                            // bytes of work type. The first record starts at character 2 and each
                            // next one 28 characters later.
                            case "C0":
                                if ((iLong == (cFrameData.Length / 2)) && (cRequestCode.Equals("00")))
                                {
                                    List<NewRecordData> listRecordData = new List<NewRecordData>();
                                    int numrt = Convert.ToInt32(cFrameData.Substring(0, 2), 16);
                                    int off = 2;
                                    for (int i = 0; i < numrt; ++i)
                                    {
                                        NewRecordData newRecordData = new NewRecordData();
                                        // Ten hex digits can exceed Int32. Such a value throws,
                                        // the outer catch drops the whole reply, and no
                                        // acknowledgement is sent.
                                        newRecordData.userID = Convert.ToInt32(cFrameData.Substring(off, 10), 16).ToString();
                                        DateTime dataTime = DateTime.Parse("2000-01-02 00:00:00");
                                        // The 4-byte field counts seconds from 2000-01-02.
                                        long ticTime = dataTime.Ticks + Convert.ToInt64(cFrameData.Substring((off + 10), 8), 16) * TimeSpan.TicksPerSecond;
                                        DateTime dTime = new DateTime(ticTime);
                                        // Day first, four-digit year, 24-hour time.
                                        newRecordData.dataTime = dTime.ToString("dd-MM-yyyy HH:mm:ss");
                                        newRecordData.backupCode = cFrameData.Substring(off + 18, 2);
                                        newRecordData.recordType = Convert.ToInt32(cFrameData.Substring(off + 20, 2), 16).ToString();
                                        newRecordData.workType = cFrameData.Substring(off + 22, 6);
                                        off=off+28;
                                        listRecordData.Add(newRecordData);
                                    }
                                    foreach(NewRecordData nwDa in listRecordData)
                                    {
                                        // Each record becomes one line in the shared buffer, of
                                        // the form Person|ID=...;Date=...;Type=...
                                        string cBuff = "Person|ID=" + nwDa.userID + ";Date="+nwDa.dataTime+";Type="+nwDa.recordType;
                                        structBio.hbufBio.WriteBuf(cBuff);
                                    }

                                    // Acknowledges with frame 02 plus 0000 and the same count
                                    // byte, four data bytes as its length field states.
                                    string strResp = tabCommand[2] + "0000" + numNewRecord;
                                    sendCRC(strResp);
                                    sendGet.strTime(timeGet);
                                }
                                break;
                            case "EC":// Respuesta de la lectura y escritura de Template
                                // The first two data bytes name the operation this reply answers:
                                // C1F9 for a template read, C1FA for a write.
                                string cToDo = record.Substring(18, 4);
                                if (cToDo.Equals("C1F9")) // ===> Read Template
                                {
                                    string cCommandDataOut = record.Substring(24, record.Length-4-24);
                                    // The byte after the operation code is 01 on the last piece of
                                    // the template; any other value means more is coming.
                                    string cIndexFinger = record.Substring(22, 2);
                                    // comprueba si hay algún error en la lectura
                                    if ((iLong == (cFrameData.Length / 2)) && (cRequestCode.Equals("00")))
                                    {
                                        if(isPrint)
                                        {
                                            Console.Out.WriteLine("Read Template Person Ok  " + userReq);
                                        }
                                        if (cIndexFinger.Equals("01"))// --> OK
                                        {
                                            // Only a complete template is added, so
                                            // listTemplate[0] used by DownloadPerson holds all the
                                            // pieces joined.
                                            templateDown += cCommandDataOut;
                                            listTemplate.Add(templateDown);
                                            isWait = false;
                                            timeWait.stopTime();
                                            if(isPrint)
                                            {
                                                Console.Out.WriteLine("Stop UP_DOWN " + userReq);
                                            }
                                        }
                                        else 
                                        {
                                            //------> solicita el siguiente envio
                                            if (isPrint)
                                            {
                                                Console.Out.WriteLine("$$$$$$$$$$$ Continue Req_Read_Template "+userReq);
                                            }
                                            templateDown += cCommandDataOut;
                                            // The follow-up request ends in 0B00 where the first
                                            // one ended in 0B01. Restarting timeWait gives the
                                            // next piece a fresh waiting period.
                                            string strUser = convA(Convert.ToInt32(userReq), userReq.Length);
                                            string strPDU = tabCommand[4] + util.norM(strUser, 10)+ "0B00";
                                            listMessage.Add(strPDU);
                                            timeWait.strTime(waitTime);
                                        }
                                    }
                                    else
                                    {
                                        // A failed read releases writeBio at once and flags the
                                        // failure for the polling thread.
                                        isNotemplate = true;
                                        isWait = false;
                                        timeWait.stopTime();
                                    }
                                }
                                else if(cToDo.Equals("C1FA"))// ===> Write Template
                                {
                                    // A non-zero request code leaves stateTemplate at 2, so
                                    // nothing more is sent and writeBio waits until timeWait runs
                                    // out.
                                    if (cRequestCode.Equals("00"))
                                    {
                                        if (isPrint)
                                        {
                                            Console.Out.WriteLine("Write Template Person Ok "+userReq);
                                        }
                                        // Remaining text means the polling thread sends the next
                                        // piece; an empty remainder ends the download.
                                        if (templateUp.Length>0)
                                        {
                                            stateTemplate = 1; //--->Continue
                                            timeWait.strTime(waitTime);
                                        }
                                        else
                                        {
                                            listDownLoad.Clear();
                                            isWait = false;
                                            timeWait.stopTime();
                                            if (isPrint)
                                            {
                                                Console.Out.WriteLine("Stop UP_DOWN " + userReq);
                                            }
                                        }
                                    }
                                }
                                break;
                            case "F3":
                                // write_User
                                if (cRequestCode.Equals("00"))
                                {
                                    // Only this exact data marks the user as written. Any other F3
                                    // reply leaves stateTemplate at 2 until timeWait runs out.
                                    if (cFrameData.Equals("0FFF"))
                                    {
                                        if (isPrint)
                                        {
                                            Console.Out.WriteLine("Write User Person Ok "+userReq);
                                        }
                                        stateTemplate = 1;
                                    }
                                }
                                break;
                        }
                    }
                    
                }
                catch (Exception) { }
              }
              else
              {
                    //-------> le pasamos una trama incompleta lo hemos dividido
                    try
                    {
                        // Outside a template read, a frame that fails the checksum is thrown away.
                        if (isChunk)
                        {
                            // record already starts with the data held before
                            recordChunk = record;
                            // Beyond four times lentemplate (409600 characters) the kept text is
                            // dropped, so data that never forms a valid frame cannot grow without
                            // limit.
                            if (recordChunk.Length > lentemplate*4)
                            {
                                recordChunk = "";
                            }
                            if (isPrint)
                            {
                                Console.Out.WriteLine("&&&&&&&&&& CH_Read_Template " + userReq + " " + recordChunk.Length.ToString());
                            }
                        }
                        else
                        {
                            //------> no lo seguimos leyendo
                            recordChunk = "";
                        }
                    }
                    catch (Exception) { }
              }
        }
       
        /// <summary>
        /// Takes a message of the form Command|userID. Commands are queued under messageLock for
        /// the polling thread. ClearAll and DeletePerson return at once, while UploadPerson and
        /// DownloadPerson block the caller until anFrame or the timeWait timer clears isWait. The
        /// method returns true after that wait even when it ended by timeout, and false only when
        /// parsing or setup throws.
        /// </summary>
        public bool writeBio(string Message, List<FieldColumn> outMach)
        {
            try
            {
                lock (messageLock)
                {
                    string[] strWrite = Message.Split('|');
                    switch (strWrite[0])
                    {
                        case "ClearAll":
                            {
                                // Frame 06 is queued as is; writeBio does not wait for its reply.
                                string str = tabCommand[6];
                                listMessage.Add(str);
                                isWait = false;
                            }
                            break;
                        case "DeletePerson":
                            {
                                // The device ID field is the hex form of the decimal ID, followed
                                // by FF: six data bytes, as frame 03 states.
                                string strUser = convA(Convert.ToInt32(strWrite[1]), strWrite[1].Length);
                                string str = tabCommand[3] + util.norM(strUser, 10)+"FF";
                                listMessage.Add(str);
                                isWait = false;
                            }
                            break;
                        case "UploadPerson"://--->Lee la plantilla desde el dispositivo
                            {
                                userReq = strWrite[1];
                                if(isPrint)
                                {
                                    Console.Out.WriteLine("$$$$$$$$$$$ Req_Read_Template "+userReq);
                                }
                                string strUser = convA(Convert.ToInt32(strWrite[1]), strWrite[1].Length);
                                string str = tabCommand[4] + util.norM(strUser, 10)+ "0B01";
                                // Replaces the static list, dropping any template read earlier
                                // through any instance.
                                listTemplate=new List<string>();
                                templateDown="";
                                listMessage.Add(str);
                                //-------> para la señal desde el dispositivo
                                isNotemplate = false;
                                // isReadTemplate makes the polling thread keep partial replies
                                // when it sends this request.
                                isReadTemplate=true;
                                isWait = true;
                                timeWait.strTime(waitTime);
                            }
                            break;
                        case "DownloadPerson"://--->Enviar plantilla al dispositivo
                            {
                                // a non-numeric ID fails here, as in UploadPerson, and not in the polling loop
                                Convert.ToInt32(strWrite[1]);
                                // Resets the write steps so the transfer starts with the user
                                // record and piece 0.
                                stateTemplate = 0;
                                indextemplate = 0;
                                iscontinue = false;
                                //----->Carga los datos a trasferir
                                templateUp = listTemplate[0];
                                listDownLoad = new List<string[]>();
                                // A non-empty listDownLoad is what makes the polling thread start
                                // the write at step 0.
                                listDownLoad.Add(strWrite);

                                isWriteTemplate = true;
                                isWait = true;
                                timeWait.strTime(waitTime);
                            }
                            break;
                    }
                }
                // Busy wait on the caller's thread; the flag is cleared on the polling thread.
                while (isWait)
                {
                    System.Threading.Thread.Sleep(2);
                }
                // Cleared only after the wait, so replies that arrive during it still count as
                // part of this request.
                isReadTemplate=false;
                isWriteTemplate=false;
                return true;
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Socket status callback. It matches on clientBio, the name given to socketBio.initialize.
        /// A connect resets every per-session flag and replaces the queues, dropping pending
        /// commands and downloads, before isConBio lets the polling thread use them. A disconnect
        /// only marks the reader down.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void conSock(string name, bool conn)
        {
            try
            {
                if (conn)
                {
                    //---->connect<---
                    if (name.IndexOf("clientBio") != -1)
                    {
                        recordChunk="";
                        isChunk = false;
                        isReadBusy=false;
                        // Releases any writeBio caller that is waiting when the link comes back.
                        isWait = false;
                        isReadTemplate=false;
                        isWriteTemplate=false;
                        listTemplate = new List<string>();
                        listDownLoad = new List<string[]>();
                        listMessage = new List<string>();
                        
                        stateBio = 0;
                        isConBio = true;
                    }
                }
                else
                {
                    //----->disconnect<----
                    if (name.IndexOf("clientBio") != -1)
                    {
                        stateBio = 1;
                        isConBio = false;
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// manCRC.outCKS turns the hex command into the byte buffer that is sent; calls are
        /// serialized on this instance.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void sendCRC(string command)
        {
            byte[] bufferToTX = manCRC.outCKS(command);
            socketBio.txTCPHex(bufferToTX);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public int getStateBio()
        {
            return stateBio;
        }

        /// <summary>
        /// Stops the polling loop after its current pass and reports the reader as down.
        /// </summary>
        public void killer()
        {
            end_thr = false;
            stateBio = 1;
            // the socket reconnects by itself until it is killed too
            if (socketBio != null) socketBio.killer();
        }

        /// <summary>
        /// Writes val as exactly nval uppercase hex digits, least significant first, by prepending;
        /// higher digits that do not fit are dropped. For example, 111 with nval 4 gives 006F.
        /// </summary>
        private string convA(long val, int nval)
        {
            long aux = val;
            string strVal = "";
            for (int p = 0; p < nval; ++p)
            {
                long quot = (aux / 16);
                long digit = aux - (quot * 16);
                aux = quot;
                digit += 0x30;
                // Digits 10 to 15 land on 0x3A to 0x3F; adding 7 moves them to A to F.
                if (digit > 0x39)
                    digit += 7;
                strVal = ((char)digit) + strVal;
            }
            return strVal;
        }
    }
}
