using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using solvaZa.objectTTS;
using solvaZa.objectTTS.DB;
using solvaZa.objectTTS.DB.Extern;
using solvaZa.objectTTS.StructDat;
using solvaZa.objectTTS.Util;
using solvaZa.objectTTS.VAC;
using solvaZa.objectTTS.WebServer;


namespace solvaZa.userTTS
{
    /// /// <summary>[en] Class that implements esternal methods  [itIT] Classe che implementa metodi esterni</summary>

    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class StrTTS : IStrTTS, HandFrame
    {
        private const int TIMERMASK = 0x00000000;
        private bool isCAN = false;
        private const int FUNMASK = 0x00000001;
        private const int WATCHMASK = 0x00000002;

        private int countAliv;
        private int numAliv;
        private int numDisc;
        private int numDiscM;
        private int countAlivM;
        private int numAlivM;

        private bool fl_AS400 = false;
        private bool fl_modc = true;
        private bool fl_extpar = false;
        private bool fl_panc = true;
        public bool fl_synopt = false;
        public bool fl_consol = true;
        private bool fl_COM = false;
        private int language = 0;

        private string vConfigFile = "";
        private string vPathFile = "ttsparm.txt";

        private Collection<Object> buFTTS = null;
        private HandBuf<Object> HbufTTS = null;
        private Collection<Object> buFCOM = null;
        private HandBuf<Object> HbufCOM = null;
        public SignalState signalState = null;
        public CommState commState = null;
        private DataBase dataBase = null;
        private SynPan synPan = null;

        private CopyFile FileCopy = new CopyFile();
        private Ttsman ttsManInst = null;
        public BuildParm parmBuild = null;
        internal PARMup PARMUP = null;
        public static bool islite = false;
        public static ListType listType = new ListType();

        private char SI = (char)0x0F;
        private char SYN = (char)0x16;
        private char CAN = (char)0x19;
        private char ETB = (char)0x17;
        private char DLE = (char)0x10;
        private char ESC = (char)0x1B;
        private char SO = (char)0x0E;

        public ExternDB externDB = null;
        public String hostCon = "";
        public StructIniDB structIniDB;
        public StructIniVAC structIniVAC;
        public StructIniWebServer structIniWebServer;
        public List<StructMaster> listObject = new List<StructMaster>();
        private Object webServiceClient = null;
        public ArrayList parmUser;
        public SpeialParm specialParm;

        public PropertiesTTS enviroProp;

        public string pathLog = "";

        private solvaZa.manHTTP.HTTPServer serverHTTP = null;

        public StrTTS()
        {
            structIniDB = new StructIniDB();
            structIniVAC = new StructIniVAC();
            structIniWebServer = new StructIniWebServer();
            parmUser = new ArrayList();
            specialParm = new SpeialParm();
            enviroProp = new PropertiesTTS();
        }

        private string parmHttP = "serverHTTP.ini";
        /// <summary>
        /// [en] Initialize Ttsman thread    [itIT] Inizializza Ttsman object


        /// </summary>

        public void initialize()
        {
            // A non-empty log path gets a trailing "/" so that callers can append a file name
            // directly.
            if (enviroProp.handLogpath.Length > 0) 
            {
                pathLog = enviroProp.handLogpath + "/";
            }

            try
            {
                // The configured file is copied over the working parameter file before anything
                // reads it. endSaveFile copies it back in the opposite direction. An empty name,
                // or a name equal to the working file, skips the copy.
                if (!vConfigFile.Equals("") && !vConfigFile.Equals(Ttsman.vPathFile))
                {
                    FileCopy.copyFile(vConfigFile, vPathFile);
                }
            }
            catch (Exception)
            {
                // * do nothing
            }

            try 
            {
                int exitCode = -1;

                // Runs TTSautoexec.bat through cmd.exe and blocks until it ends. Its output is
                // echoed to the console only when the exit code is 0 and console output is on. Any
                // failure, including a missing batch file, is swallowed and start-up continues.
                System.Diagnostics.Process process = new System.Diagnostics.Process();

                System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo();
                info.FileName = "cmd.exe";
                info.Arguments = "/C TTSautoexec.bat";
                info.RedirectStandardOutput = true;
                info.UseShellExecute = false;
                info.CreateNoWindow = true;
                process.StartInfo = info;
                process.Start();

                // Standard output is read to its end before WaitForExit, so a script that writes
                // more than the pipe buffer holds does not block before it exits.
                string result = process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                exitCode = process.ExitCode;
                if (exitCode == 0)
                {
                    if (fl_consol) 
                    {
                        System.Console.Out.WriteLine(result);
                    }
                }
            }
            catch (Exception) { }

            solvaZa.objectTTS.Util.Utility u = new solvaZa.objectTTS.Util.Utility();

            try
            {
                // Both queues must exist before UserTTS, Ttsman and the other objects below are
                // built, because those receive this instance and may queue events through it.
                buFTTS = new Collection<Object>();
                HbufTTS = new HandBuf<Object>(buFTTS);
                buFCOM = new Collection<Object>();
                HbufCOM = new HandBuf<Object>(buFCOM);
                
                UserTTS usr = new UserTTS(this);

                PARMUP = new PARMup(this);

                parmBuild = new BuildParm(PARMUP);

                signalState = new SignalState();

                commState = new CommState(false,this);

                dataBase = new DataBase(this);

                // Ttsman receives the flag values as they stand at this moment. Setters called
                // after initialize do not reach this instance.
                ttsManInst = new Ttsman("phs", usr, PARMUP, fl_AS400, fl_modc, fl_extpar, fl_panc, fl_synopt, fl_consol, language, this);

                synPan = new SynPan(ttsManInst,this);

                try
                {
                    solvaZa.manHTTP.PropertyHTTP propertyHTTP = new solvaZa.manHTTP.PropertyHTTP();

                    // An empty working directory falls back to ".\phpObverix" under the process
                    // working directory.
                    if (structIniWebServer.workingDir.Length > 0) 
                    {
                        propertyHTTP.workingDirHTTP = structIniWebServer.workingDir;
                    }
                    else 
                    {
                        propertyHTTP.workingDirHTTP = ".\\phpObverix";
                    }

                    if (structIniWebServer.phpDir.Length > 0)
                    {
                        propertyHTTP.phpDirHTTP = structIniWebServer.phpDir;
                    }
                    else 
                    {
                        // An empty PHP directory falls back to the first install path if it
                        // exists, otherwise to "C:\xampp\php". The second path is not checked for
                        // existence.
                        if (!System.IO.Directory.Exists("C:\\xampp_7_4_5\\php"))
                        {
                            propertyHTTP.phpDirHTTP = "C:\\xampp\\php";
                        }
                        else 
                        {
                            propertyHTTP.phpDirHTTP = "C:\\xampp_7_4_5\\php";
                        }
                    }

                    // The request handler is looked up by name. If the type cannot be resolved,
                    // handClassHTTP ends up null.
                    propertyHTTP.handClassHTTP = Type.GetType("solvaZa.userTTS.ManRequest");

                    int port = 8090;
                    string userName = "";
                    string userPass = "";
                    try
                    {
                        // The ini list is read positionally: port, then user name, then password.
                        // Any parse failure keeps the defaults, port 8090 with empty credentials,
                        // but a port parsed before the failure is kept.
                        ArrayList listIni = u.readIniServer(parmHttP);
                        if (listIni.Count > 0) 
                        {
                            port = Convert.ToInt32(listIni[0].ToString());
                            userName = listIni[1].ToString();
                            userPass = listIni[2].ToString();
                        }
                    }
                    catch (Exception) 
                    { 

                    }
                    
                    // The static back-reference is set before the server is constructed, so
                    // request handling can reach this instance as soon as the server starts.
                    solvaZa.manHTTP.HTTPServer.setStrTTS(this);

                    // The server listens on loopback only, so the PHP front end must run on the
                    // same host.
                    serverHTTP = new solvaZa.manHTTP.HTTPServer("127.0.0.1", port, propertyHTTP);


                }
                catch (Exception) 
                { 
                
                }
            }
            catch (Exception e)
            {
                System.Console.Out.WriteLine(e.Message);
                System.Console.Out.WriteLine(e.StackTrace);
                System.Console.Out.WriteLine("**********************************");
                System.Console.Out.WriteLine("******* TTSMAN no instance *******");
                System.Console.Out.WriteLine("**********************************");
            }
        }

        /// <summary>
        /// [en] Set the configuration when load from VAC DB or DataBase
        /// [itIT] This method will called after gettAllConf from DataBase
        /// </summary>
        /// <param name="confTTS"></param>
        public void setAllConf(ArrayList confTTS)
        {
            try
            {
                // When no external database is set, the built-in DataBase receives the
                // configuration. Exceptions are swallowed, so the caller cannot tell whether it
                // was applied.
                if (externDB == null)
                {
                    dataBase.setAllConf(confTTS);
                }
                else
                {
                    externDB.setAllConf(confTTS);
                }
            }
            catch (Exception)
            { 

            }
        }

        /// <summary>
        /// [en] Finalize the object and threads    [itIT] Finalizza thread object
        /// </summary>
        public void globalKiller()
        {
            try
            {

                // Masters and machines are deactivated before the worker thread is stopped and
                // killed, so the shutdown work still has a running thread. synPan's loop flag is
                // cleared last.
                ttsManInst.deactAllMasters();

                ttsManInst.deactAllMachines();

                ttsManInst.stopThread();

                ttsManInst.killer();

                synPan.endThr = false;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Executes RS232C transaction on DATA_LINK_SERIAL (4 digit) slave station
        /// </summary>
        /// <param name="IPTTS"> 		current master destination </param>
        /// <param name="isl">		current slave destination </param>
        /// <param name="ish">		current host </param>
        /// <param name="letframe">	transaction frame type List of Java </param>
        public virtual void RS232C(Master IPTTS, int isl, int ish, Strframe letsocket, string[] CmaskF)
        {
            // Every transaction method below queues an EvStrTTS on the COM queue only while fl_COM
            // is set; otherwise the event is dropped. Methods without a mask parameter attach
            // ttsManInst.CmaskF instead.
            if (isFl_COM())
            {
                EvStrTTS e = new EvStrTTS();
                e.evTTS = "RS232C";
                e.IPTTS = IPTTS;
                e.isl = isl;
                e.ish = ish;
                e.frame = letsocket.Frame;
                e.CmaskF = CmaskF;
                writeQueCOM(e);
            }
        }

        /// <summary>
        /// Executes VAC transaction on DATA_LINK_SERIAL (4 digit) slave station
        /// </summary>
        /// <param name="IPTTS">  	current master destination </param>
        /// <param name="adVAC">   	VAC alternate displayable value </param>
        /// <param name="letframe">	transaction frame type List of Java </param>
        public virtual void VAC(Master IPTTS, string adVAC, Strframe letsocket)
        {
            if (isFl_COM())
            {
                EvStrTTS e = new EvStrTTS();
                e.evTTS = "VAC";
                e.IPTTS = IPTTS;
                e.adVC = adVAC;
                e.frame = letsocket.Frame;
                e.CmaskF = ttsManInst.CmaskF;
                writeQueCOM(e);
            }
        }

        /// <summary>
        /// Executes VSC transaction on VSC command DATA_LINK_SERIAL (4 digit) slave station
        /// </summary>
        /// <param name="IPTTS">  	current master destination </param>
        /// <param name="adVSC"> 	VSC command </param>
        /// <param name="letframe">	transaction frame type List of Java </param>
        public virtual void VSC(Master IPTTS, string adVSC, Strframe letsocket)
        {
            if (isFl_COM())
            {
                EvStrTTS e = new EvStrTTS();
                e.evTTS = "VSC";
                e.IPTTS = IPTTS;
                e.adVC = adVSC;
                e.frame = letsocket.Frame;
                e.CmaskF = ttsManInst.CmaskF;
                writeQueCOM(e);
            }
        }

        /// <summary>
        /// Executes transaction on BADGE_CARD_READER (5 digit) slave station
        /// </summary>
        /// <param name="IPTTS"> 		current master destination </param>
        /// <param name="isl">		current slave destination </param>
        /// <param name="ish">		current host </param>
        /// <param name="letframe">	transaction frame type List of Java </param>
        public virtual void BARCOD(Master IPTTS, int isl, int ish, Strframe letsocket)
        {
            if (isFl_COM())
            {
                EvStrTTS e = new EvStrTTS();
                e.evTTS = "BARCOD";
                e.IPTTS = IPTTS;
                e.isl = isl;
                e.ish = ish;
                e.frame = letsocket.Frame;
                e.CmaskF = ttsManInst.CmaskF;
                writeQueCOM(e);
            }
        }

        /// <summary>
        /// Executes BADGE transaction on BADGE_CARD_READER (5 digit) slave station
        /// </summary>
        /// <param name="IPTTS"> 	current master destination </param>
        /// <param name="isl">   	current slave destination </param>
        /// <param name="ish">   	current host </param>
        /// <param name="letframe">	transaction frame type List of Java </param>
        /// <param name="CmaskF"> 	display transaction mask </param>
        public virtual void BADGE(Master IPTTS, int isl, int ish, Strframe letsocket, string[] CmaskF)
        {
            if (isFl_COM())
            {
                EvStrTTS e = new EvStrTTS();
                e.evTTS = "BADGE";
                e.IPTTS = IPTTS;
                e.isl = isl;
                e.ish = ish;
                e.frame = letsocket.Frame;
                e.CmaskF = CmaskF;
                writeQueCOM(e);
            }
        }

        /// <summary>
        /// Executes KEYB transaction on OPERATING_IN_COLLECTIONS (6 digit) slave station
        /// </summary>
        /// <param name="IPTTS"> 	current master destination </param>
        /// <param name="isl">		current slave destination </param>
        /// <param name="ish">		current host </param>
        /// <param name="letframe">	transaction frame type List of Java </param>
        /// <param name="CmaskF">	display transaction mask </param>
        public virtual void KEYB(Master IPTTS, int isl, int ish, Strframe letsocket, string[] CmaskF)
        {
            if (isFl_COM())
            {
                EvStrTTS e = new EvStrTTS();
                e.evTTS = "KEYB";
                e.IPTTS = IPTTS;
                e.isl = isl;
                e.ish = ish;
                e.frame = letsocket.Frame;
                e.CmaskF = CmaskF;
                writeQueCOM(e);
            }
        }

        /// <summary>
        /// [en] Get the sistem ield value
        /// [itIT] Estrae i valori dei campi di sistema
        /// </summary>
        /// <param name="display"></param>
        /// <returns></returns>
        public ArrayList ExstactDisplay(string display)
        {
            // Splits a display on SO into segments, and each segment into a name and a value at
            // its first DLE. The result is a flat list: name, value, name, value, and so on.
            // Segments without a DLE get "" as value.
            ArrayList marks = new ArrayList();
            ArrayList fields = new ArrayList();
            int indst = 0;
            int ind = 0;
            int des = 0;
            string subfield = "";
            string subfield1 = "";

            do
            {
                // Marks are collected as start/end pairs. Each segment starts one character after
                // its mark, so character 0 of the display is always skipped. Example: for "xAB",
                // the marks are [0,3] and the fields are "AB" and "".
                marks.Add(ind);
                indst = ind + 1;
                ind = display.IndexOf(SO, indst);
                if ((ind != -1))
                {
                    marks.Add(ind);
                    indst = ind + 1;
                }
                else
                {
                    marks.Add(display.Length);
                }
            }
            while ((ind != -1));

            for (int i = 0; i < marks.Count; i += 2)
            {
                indst = (((int)marks[i]) + 1);
                des = ((int)marks[i + 1]);
                ind = display.IndexOf(DLE, indst);
                // A DLE beyond the end of this segment belongs to a later segment, so it is
                // ignored here.
                if (ind != -1 && ind < des)
                {
                    subfield = display.Substring(indst, (ind) - (indst));
                    fields.Add(subfield);
                    indst = (ind + 1);
                    ind = ((int)marks[i + 1]);
                    subfield1 = display.Substring(indst, (ind) - (indst));
                    fields.Add(subfield1);
                }
                else
                {
                    ind = ((int)marks[i + 1]);
                    subfield = display.Substring(indst, (ind) - (indst));
                    fields.Add(subfield);
                    fields.Add("");
                }
            }
            return fields;
        }
        
        /// <summary>
        /// [en] Set the system field description
        /// [itIT] Determina le system field per la maschera passata
        /// </summary>
        /// <param name="display"></param>
        /// <param name="subrig"> [it] substring da inserire </param>
        /// <param name="rig"> [it] rigo al qualel inserire la substring </param>
        /// <param name="col"> [it] posizione all'interno del testo </param>
        /// <returns></returns>
        public String SetDesc(string display, string subrig, int rig, int col)
        {
            String displayX = "";

            // The mask is decomposed, one row is patched, and the mask is rebuilt. A row or column
            // out of range returns the mask rebuilt unchanged.
            ArrayList displaup = ExstactMask(display);

            if (rig <= (displaup.Count - 1))
            {
                string[] arr = new string[4];
                arr = (string[])displaup[rig];
                if (col <= arr[0].Length)
                {
                    // The text is overwritten in place rather than inserted. Example: "ABCDEF"
                    // with col 2 and "xy" gives "ABxyEF". If the new text reaches or passes the
                    // end, no tail is kept and the row can grow longer.
                    string arrWork = arr[0].Substring(0, col) + subrig;
                    if (arrWork.Length < arr[0].Length)
                    {
                        arrWork = arrWork + arr[0].Substring(col + subrig.Length);
                    }
                    arr[0] = arrWork;
                    displaup[rig] = arr;
                }
            }

            displayX = BuildMask(displaup);

            return displayX;
        }

        /// <summary>
        /// [en] Set the system field value
        /// [itIT] Determina la system field per la maschera passata
        /// </summary>
        /// <param name="display"></param>
        /// <param name="fieldval"> [it] valori da inserire </param>
        /// <returns></returns>
        public String SetVal(string display, ArrayList fieldval)
        {
            String displayX = "";

            ArrayList displaup = ExstactMask(display);
            int limit = fieldval.Count;
            // The last element of the decomposed mask is the option string, not a row. The limit
            // therefore stops at Count-1, and surplus values are ignored.
            if (fieldval.Count > (displaup.Count - 1))
            {
                limit = displaup.Count - 1;
            }
            for (int i = 0; i < limit; i++ )
            { 
                string[] arr = new string[4];
                arr = (string[])displaup[i];
                // Index 2 is the ETB part of the row. A non-null value makes BuildMask emit ETB
                // followed by the value.
                arr[2] = (string) fieldval[i];
                displaup[i] = arr;
            }

            displayX = BuildMask(displaup);

            return displayX;
        }

        /// <summary>
        /// [en] Set the system field option value
        /// [itIT] Set del valore option delle system field per la maschera passata
        /// </summary>
        /// <param name="display"></param>
        /// <param name="opzione"> [it] opzione da modificare, numerazione da 0 ad 2 </param>
        /// <param name="val"> [it] valore di assegnazione </param>
        /// <returns></returns>
        public String SetOption<OB>(string display, int option, OB value)
        {
            String displayX = display;
            try
            { 
                // The option string is laid out as two characters of scan code, then one character
                // for Dac, then the remainder for Dsd. Any failure, such as an option string that
                // is too short, returns the display unchanged.
                ArrayList displaup = ExstactMask(display);
                string op = (string)displaup[displaup.Count - 1];
                string op_Scan = op.Substring(0, 2);
                string op_Dac = op.Substring(2, 1);
                string op_Dsd = op.Substring(3);
                // The type name selects which options apply. Option 0 accepts only types whose
                // name contains "INT"; options 1 and 2 accept only types containing "BOOL". A
                // value of another type leaves that option as it was.
                string val = value.GetType().ToString().ToUpper();
                switch (option)
                {
                    case 0:
                        if (!(val.IndexOf("INT") == -1))
                            op_Scan = new solvaZa.objectTTS.Util.Utility().decAscHex((value.ToString() != null) ? value.ToString() : "");
                        break;
                    case 1:
                        if (!(val.IndexOf("BOOL") == -1))
                            op_Dac = Convert.ToBoolean(value) ? "1" : "0";
                        break;
                    case 2:
                        if (!(val.IndexOf("BOOL") == -1))
                            op_Dsd = Convert.ToBoolean(value) ? "1" : "0";
                        break;
                }
                op = op_Scan + op_Dac + op_Dsd;
                displaup[displaup.Count - 1] = op;
                displayX = BuildMask(displaup);
            }
            catch (Exception)
            { 

            }

            return displayX;
        }

        /// <summary>
        /// Decomposes a mask. It splits on SI into rows, and each row becomes a string[4]: [0] is
        /// the text before SYN (or CAN), [1] runs up to the next of ETB/DLE/ESC, [2] is the ETB
        /// part, and [3] is the DLE part. Absent parts stay null. Any text after ESC is appended to
        /// the list as a separate plain string, which BuildMask expects as the last element.
        /// </summary>
        private ArrayList ExstactMask(string display)
        {
            ArrayList marks = new ArrayList();
            ArrayList fields = new ArrayList();
            ArrayList retarr = new ArrayList();

            int ind = 0;
            int indst = 0;
            String subfield = "";

            do
            {
                ind = display.IndexOf(SI, indst);
                if ((ind != -1))
                {
                    marks.Add(ind);
                    indst = ind + 1;
                }
            }
            while ((ind != -1));

            for (int i = 0; i < marks.Count; i++)
            {
                // Text before the first SI is not part of any row and is discarded.
                indst = (((int)marks[i]) + 1);
                if (i == (marks.Count - 1))
                {
                    ind = display.Length;
                }
                else
                {
                    ind = ((int)marks[i + 1]);
                }
                subfield = display.Substring(indst, (ind) - (indst));
                fields.Add(subfield);
            }

            // isCAN is set afresh for each mask, so a mask with SYN is not rebuilt with CAN.
            isCAN = false;
            for (int j = 0; j < fields.Count; j++)
            {
                marks.Clear();
                string[] strarr = new string[4];
                subfield = (string)fields[j];
                Int32 syn = subfield.IndexOf(SYN, 0);

                if(syn == -1)
                {
                    // The separator actually found is recorded in isCAN so that BuildMask writes
                    // the same separator back. Because this is instance state, a decompose
                    // followed by a rebuild must not be interleaved with another mask.
                    syn = subfield.IndexOf(CAN, 0);
                    isCAN = (syn != -1);
                }

                Int32 etb = subfield.IndexOf(ETB, 0);
                Int32 dle = subfield.IndexOf(DLE, 0);
                Int32 esc = subfield.IndexOf(ESC, 0);

                // Every row must contain SYN or CAN; otherwise syn is -1 and Substring throws.
                strarr[0] = subfield.Substring(0, syn);
                if (etb != -1)
                {
                    strarr[1] = subfield.Substring(syn + 1, (etb - (syn + 1)));
                }
                else if (dle != -1)
                {
                    strarr[1] = subfield.Substring(syn + 1, dle - (syn + 1));
                }
                else if (esc != -1)
                {
                    strarr[1] = subfield.Substring(syn + 1, esc - (syn + 1));
                }
                else
                {
                    strarr[1] = subfield.Substring(syn + 1);
                }
                if ((etb != -1))
                {
                    if (dle != -1)
                    {
                        strarr[2] = subfield.Substring(etb + 1, (dle - (etb + 1)));
                    }
                    else if (esc != -1)
                    {
                        strarr[2] = subfield.Substring(etb + 1, esc - (etb + 1));
                    }
                    else
                    {
                        strarr[2] = subfield.Substring(etb + 1);
                    }
                }
                if ((dle != -1))
                {
                    if (esc != -1)
                    {
                        strarr[3] = subfield.Substring(dle + 1, (esc - (dle + 1)));
                    }
                    else
                    {
                        strarr[3] = subfield.Substring(dle + 1);
                    }
                }
                retarr.Add(strarr);

                ind = subfield.IndexOf(ESC, 0);
                if ((ind != -1))
                {
                    retarr.Add(subfield.Substring(ind + 1));
                }

            }

            return retarr;
        }

        /// <summary>
        /// Rebuilds a mask from the ExstactMask layout. All elements except the last are string[4]
        /// rows. The last element is cast to string, so a list whose last element is a row throws
        /// here.
        /// </summary>
        private String BuildMask(ArrayList strucmask)
        {
            string used = "";
            char sep = SYN;
            if(isCAN)
            {
                sep = CAN;
            }

            for (int i = 0; i < strucmask.Count - 1; i++)
            {
                // Row parts [2] and [3] are written only when non-null. This preserves whether the
                // ETB and DLE sections were present in the source.
                used = used + SI + ((string[])strucmask[i])[0] + sep + ((string[])strucmask[i])[1];
                if ((((string[])strucmask[i])[2]) != null)
                {
                    used = used + ETB + ((string[])strucmask[i])[2];
                }
                if ((((string[])strucmask[i])[3]) != null)
                {
                    used = used + DLE + ((string[])strucmask[i])[3];
                }
            }

            if ((((string)strucmask[strucmask.Count - 1])) != null)
            {
                used = used + ESC + ((string)strucmask[strucmask.Count - 1]);
            }

            return used;
        }

        /// <summary>
        /// Executes clock transaction on CLOCK (17 digit) slave station
        /// </summary>
        /// <param name="IPTTS">	current master destination </param>
        /// <param name="isl">		current slave destination </param>
        /// <param name="ish">		current host </param>
        /// <param name="letframe">	transaction frame type List of Java </param>
        public virtual void CLK(Master IPTTS, int isl, int ish, Strframe letsocket)
        {
            if (isFl_COM())
            {
                EvStrTTS e = new EvStrTTS();
                e.evTTS = "CLK";
                e.IPTTS = IPTTS;
                e.isl = isl;
                e.ish = ish;
                e.frame = letsocket.Frame;
                e.CmaskF = ttsManInst.CmaskF;
                writeQueCOM(e);

            }
        }

        /// <summary>
        /// Executes digital input - output transaction on BUTTONS_LEDS (18 digit) slave station
        /// </summary>
        /// <param name="IPTTS">	current master destination </param>
        /// <param name="isl">		current slave destination </param>
        /// <param name="ish">		current host </param>
        /// <param name="letframe">	transaction frame type List of Java </param>
        public virtual void DIGIO(Master IPTTS, int isl, int ish, Strframe letsocket)
        {
            if (isFl_COM())
            {
                EvStrTTS e = new EvStrTTS();
                e.evTTS = "DIGIO";
                e.IPTTS = IPTTS;
                e.isl = isl;
                e.ish = ish;
                e.frame = letsocket.Frame;
                e.CmaskF = ttsManInst.CmaskF;
                writeQueCOM(e);

            }
        }

        /// <summary>
        /// Executes analog input transaction on BUTTONS_LEDS (18 digit) slave station
        /// </summary>
        /// <param name="IPTTS">	current master destination </param>
        /// <param name="isl">		current slave destination </param>
        /// <param name="ish">		current host </param>
        /// <param name="letframe">	transaction frame type List of Java </param>
        public virtual void ADCONV(Master IPTTS, int isl, int ish, Strframe letsocket)
        {
            if (isFl_COM())
            {
                EvStrTTS e = new EvStrTTS();
                e.evTTS = "ADCONV";
                e.IPTTS = IPTTS;
                e.isl = isl;
                e.ish = ish;
                e.frame = letsocket.Frame;
                e.CmaskF = ttsManInst.CmaskF;
                writeQueCOM(e);
            }
        }

        /// <summary>
        /// Executes BUTTONS transaction on OPERATING_IN_COLLECTIONS (6 digit) slave station
        /// </summary>
        /// <param name="IPTTS">	current master destination </param>
        /// <param name="isl">		current slave destination </param>
        /// <param name="ish">		current host </param>
        /// <param name="letframe">	transaction frame type List of Java </param>
        public virtual void BUTTONS(Master IPTTS, int isl, int ish, Strframe letsocket, string[] CmaskF)
        {
            if (isFl_COM())
            {
                EvStrTTS e = new EvStrTTS();
                e.evTTS = "BUTTONS";
                e.IPTTS = IPTTS;
                e.isl = isl;
                e.ish = ish;
                e.frame = letsocket.Frame;
                e.CmaskF = CmaskF;
                writeQueCOM(e);
            }
        }

        /// <summary>
        /// Executes RS232C 8 digit,data link serial transaction on DATA_LINK_SERIAL (8 digit) slave station
        /// </summary>
        /// <param name="IPTTS">	current master destination </param>
        /// <param name="isl">		current slave destination </param>
        /// <param name="ish">		current host </param>
        /// <param name="letframe">	transaction frame type List of Java </param>
        /// <param name="CmaskF">	display transaction mask </param>
        public virtual void RS232C1(Master IPTTS, int isl, int ish, Strframe letsocket, string[] CmaskF)
        {
            if (isFl_COM())
            {
                EvStrTTS e = new EvStrTTS();
                e.evTTS = "RS232C1";
                e.IPTTS = IPTTS;
                e.isl = isl;
                e.ish = ish;
                e.frame = letsocket.Frame;
                e.CmaskF = CmaskF;
                writeQueCOM(e);
            }
        }

        /// <summary>
        /// Executes variable structure transaction on GLOBAL_PORT (24 digit) slave station
        /// </summary>
        /// <param name="IPTTS">	current master destination </param>
        /// <param name="isl">		current slave destination </param>
        /// <param name="ish">		current host </param>
        /// <param name="letframe">	transaction frame type List of Java </param>
        public virtual void GLOBAL(Master IPTTS, int isl, int ish, Strframe letsocket)
        {
            if (isFl_COM())
            {
                EvStrTTS e = new EvStrTTS();
                e.evTTS = "GLOBAL";
                e.IPTTS = IPTTS;
                e.isl = isl;
                e.ish = ish;
                e.frame = letsocket.Frame;
                e.CmaskF = ttsManInst.CmaskF;

                writeQueCOM(e);

            }
        }

        /// <summary>
        /// Executes RS232D transaction on STATION_PORT_RS232 (25 digit) slave station
        /// </summary>
        /// <param name="IPTTS">	current master destination </param>
        /// <param name="isl">		current slave destination </param>
        /// <param name="ish">		current host </param>
        /// <param name="letframe">	transaction frame type List of Java </param>
        public virtual void RS232D(Master IPTTS, int isl, int ish, Strframe letsocket)
        {
            if (isFl_COM())
            {
                EvStrTTS e = new EvStrTTS();
                e.evTTS = "RS232D";
                e.IPTTS = IPTTS;
                e.isl = isl;
                e.ish = ish;
                e.frame = letsocket.Frame;
                e.CmaskF = ttsManInst.CmaskF;

                writeQueCOM(e);

            }
        }

        /// <summary>
        /// Executes RS232D transaction on STATION_PORT_RS232 (25 digit) slave station
        /// </summary>
        /// <param name="IPTTS">	current master destination </param>
        /// <param name="isl">		current slave destination </param>
        /// <param name="ish">		current host </param>
        /// <param name="letframe">	transaction frame type List of Java </param>
        public virtual void RS232D1(Master IPTTS, int isl, int ish, Strframe letsocket)
        {
            if (isFl_COM())
            {
                EvStrTTS e = new EvStrTTS();
                e.evTTS = "RS232D1";
                e.IPTTS = IPTTS;
                e.isl = isl;
                e.ish = ish;
                e.frame = letsocket.Frame;
                e.CmaskF = ttsManInst.CmaskF;

                writeQueCOM(e);

            }
        }

        /// <summary>
        /// Executes GLOBAD transaction on GLOBAL_PORT_BADGE (26 digit) slave station
        /// </summary>
        /// <param name="IPTTS">	current master destination </param>
        /// <param name="isl">		current slave destination </param>
        /// <param name="ish">		current host </param>
        /// <param name="letframe">	transaction frame type List of Java </param>
        /// <param name="CmaskF">	display transaction mask </param>
        public virtual void GLOBAD(Master IPTTS, int isl, int ish, Strframe letsocket, string[] CmaskF)
        {
            if (isFl_COM())
            {
                EvStrTTS e = new EvStrTTS();
                e.evTTS = "GLOBAD";
                e.IPTTS = IPTTS;
                e.isl = isl;
                e.ish = ish;
                e.frame = letsocket.Frame;
                e.CmaskF = CmaskF;

                writeQueCOM(e);

            }
        }

        /// <summary>
        /// Executes GLOBAC transaction on GLOBAL_PORT_COLLECTION (27 digit) slave station
        /// </summary>
        /// <param name="IPTTS">	current master destination </param>
        /// <param name="isl">		current slave destination </param>
        /// <param name="ish">		current host </param>
        /// <param name="letframe">	transaction frame type List of Java </param>
        /// <param name="CmaskF">	display transaction mask </param>
        public virtual void GLOBAC(Master IPTTS, int isl, int ish, Strframe letsocket, string[] CmaskF)
        {
            if (isFl_COM())
            {
                EvStrTTS e = new EvStrTTS();
                e.evTTS = "GLOBAC";
                e.IPTTS = IPTTS;
                e.isl = isl;
                e.ish = ish;
                e.frame = letsocket.Frame;
                e.CmaskF = CmaskF;

                writeQueCOM(e);

            }
        }

        /// <summary>
        /// Executes decision transaction on SESSION_AND_DECISION (54 digit)  slave station/
        /// </summary>
        /// <param name="IPTTS">	current master destination </param>
        /// <param name="isl">		current slave destination </param>
        /// <param name="ish">		current host </param>
        /// <param name="letframe">	transaction frame type List of Java </param>
        /// <param name="CmaskF">	display transaction mask </param>
        public virtual void SESSIOND(Master IPTTS, int isl, int ish, Strframe letsocket, string[] CmaskF)
        {
            if (isFl_COM())
            {
                EvStrTTS e = new EvStrTTS();
                e.evTTS = "SESSIOND";
                e.IPTTS = IPTTS;
                e.isl = isl;
                e.ish = ish;
                e.frame = letsocket.Frame;
                e.CmaskF = CmaskF;

                writeQueCOM(e);

            }
        }

        /// <summary>
        /// Executes despatch transaction on SESSION_AND_DECISION (54 digit)  slave station/
        /// </summary>
        /// <param name="IPTTS">	current master destination </param>
        /// <param name="isl">		current slave destination </param>
        /// <param name="ish">		current host </param>
        /// <param name="letframe">	transaction frame type List of Java </param>
        /// <param name="CmaskF">	display transaction mask </param>
        public virtual void SESECO(Master IPTTS, int isl, int ish, Strframe letsocket, string[] CmaskF)
        {
            if (isFl_COM())
            {
                EvStrTTS e = new EvStrTTS();
                e.evTTS = "SESECO";
                e.IPTTS = IPTTS;
                e.isl = isl;
                e.ish = ish;
                e.frame = letsocket.Frame;
                e.CmaskF = CmaskF;

                writeQueCOM(e);

            }
        }


        /// <summary>
        /// Executes production end on master station.
        /// </summary>
        /// <param name="IPTTS"> 	current master destination </param>
        /// <param name="isl">		current slave destination </param>
        public virtual void endConfiguration(Master IPTTS, int isl)
        {
            if (isFl_COM())
            {
                EvStrTTS e = new EvStrTTS();
                e.evTTS = "endConfiguration";
                e.IPTTS = IPTTS;
                e.isl = isl;
                e.CmaskF = ttsManInst.CmaskF;
                writeQueCOM(e);

            }
        }

        /// <summary>
        /// Executes configuration failed on master station.
        /// </summary>
        /// <param name="IPTTS"> 	current master destination </param>
        /// <param name="isl">		current slave destination </param>
        public virtual bool failConfiguration(Master IPTTS, int isl)
        {
            // Always reports true; no event is queued for a failed configuration.
            return true;
        }

        /// <summary>
        /// Executes slave connection status event.
        ///  </summary>
        ///  <param name="IPTTS"> 	current master destination </param>
        ///  <param name="isl">		current slave destination </param>
        ///  <param name="conn"> 	connection status of the slave station </param>
        public virtual void isSlaveOnline(Master IPTTS, int isl, bool conn)
        {
            if (isFl_COM())
            {
                EvStrTTS e = new EvStrTTS();
                e.evTTS = "isSlaveOnline";
                e.IPTTS = IPTTS;
                e.isl = isl;
                e.conn = conn;
                e.CmaskF = ttsManInst.CmaskF;
                writeQueCOM(e);

            }
        }

        /// <summary>
        /// Executes master connection status event.
        ///  </summary>
        ///  <param name="IPTTS"> 	current master destination </param>
        ///  <param name="conn"> 	connection status of the master station </param>
        public virtual void isMasterOnline(Master IPTTS, bool conn)
        {
            if (isFl_COM())
            {
                EvStrTTS e = new EvStrTTS();
                e.evTTS = "isMasterOnline";
                e.IPTTS = IPTTS;
                e.conn = conn;
                e.CmaskF = ttsManInst.CmaskF;
                writeQueCOM(e);

            }
        }

        /// <summary>
        /// [en] Copy the configuration file to vConfigFile    [itIT] Copia il file di configurazione in vConfigFile
        /// </summary>
        public void endSaveFile()
        {
            try
            {
                // The working parameter file is copied back to the configured file, mirroring the
                // copy made in initialize.
                if (!vConfigFile.Equals("") && !vConfigFile.Equals(Ttsman.vPathFile))
                {
                    FileCopy.copyFile(vPathFile, vConfigFile);
                }
            }
            catch (Exception)
            {
                // * do nothing
            }
        }

        /// <summary>[itIT] End load configuration from DataBase </summary>
        /// <param name="esito">  esito del load da DataBase </param>
        public void endConf(bool esito)
        {
            // no activities
        }

        /// <summary>Set system date.
        ///  @called from PgmMaster object        
        /// </summary>
        /// <param name="ism"> Set system date [day week + day + month + year + hour + minutes + seconds] </param>
        public virtual String setDate(int ism, int isl)
        {
            // Builds the date as week day, day, month, year, hour, minute and second, each
            // zero-padded to two digits. The year uses 4 digits unless slave parameter 7 of type
            // "D" is "0", in which case it is cut to 2. Example: with a 2-digit year, 14:05:09 on
            // day 3 of month 7 ends in "0307" + yy + "140509".
            System.Globalization.GregorianCalendar d = new System.Globalization.GregorianCalendar();
            string data = "";
            string pezzo = ttsManInst.decWeek(d.GetDayOfWeek(System.DateTime.Now).ToString());
            if (pezzo.Length == 1)
            {
                pezzo = "0" + pezzo;
            }
            data = pezzo;
            pezzo = d.GetDayOfMonth(System.DateTime.Now).ToString();
            if (pezzo.Length == 1)
            {
                pezzo = "0" + pezzo;
            }
            data = data + pezzo;
            pezzo = d.GetMonth(System.DateTime.Now).ToString();
            if (pezzo.Length == 1)
            {
                pezzo = "0" + pezzo;
            }
            data = data + pezzo;
            pezzo = d.GetYear(System.DateTime.Now).ToString();
            if (pezzo.Length == 4)
                if (ttsManInst.getParmSlave(ism, isl, 7, "D").Equals("0"))
                    pezzo = pezzo.Substring(2, 2);
            data = data + pezzo;
            pezzo = d.GetHour(System.DateTime.Now).ToString();
            if (pezzo.Length == 1)
            {
                pezzo = "0" + pezzo;
            }
            data = data + pezzo;
            pezzo = d.GetMinute(System.DateTime.Now).ToString();
            if (pezzo.Length == 1)
            {
                pezzo = "0" + pezzo;
            }
            data = data + pezzo;
            pezzo = d.GetSecond(System.DateTime.Now).ToString();
            if (pezzo.Length == 1)
            {
                pezzo = "0" + pezzo;
            }
            data = data + pezzo;
            return data;
        }

        /// <summary>
        /// Executes manager exit on master station.
        ///  @called from PgmMaster object       
        /// </summary>
        public virtual void manExit()
        {
            //do nothing
        }

        /// <summary>
        /// Clears the queue
        /// </summary>
        public void clearQue()
        {
            HbufTTS.ClearBuf();
        }

        /// <summary>
        /// Writes the frame on queue
        /// </summary>
        /// <param name="frame"></param>
        public void writeQue(Object frame)
        {
            HbufTTS.WriteBuf(frame);
        }

        /// <summary>
        /// Read the frame from the queue
        /// </summary>
        /// <returns></returns>
        public Object readQue()
        {
            Object frame = null;
            // An empty queue yields null rather than blocking.
            if (!HbufTTS.isEmpty())
            {
                frame = HbufTTS.ReadBuf();

            }
            return frame;
        }

        public virtual void manQue()
        {
            if (isFl_COM())
            {
                EvStrTTS e = new EvStrTTS();
                e.evTTS = "manQue";
                writeQueCOM(e);

            }

        }
        
        public virtual void MACHINE(solvaZa.machine.Machine<StructMachine, Object> mach, Strframe letsocket)
        {
            if (isFl_COM())
            {
                EvStrTTS e = new EvStrTTS();
                e.evTTS = "MACHINE";
                e.frame = letsocket.Frame;
                writeQueCOM(e);
            }

        }

        /// <summary>
        /// [it] Analizza i parametri della macchina
        /// </summary>
        public virtual bool parseMachine<OM>(OM machParm, Object file)
        {
            return true;
        }

        /// <summary>
        /// [it] Segnala lo stato di connessione della macchina
        /// </summary>
        public virtual void isMachineOnline(solvaZa.machine.Machine<StructMachine, Object> mach, bool conn)
        {

        }

        public virtual String buildApiKey(String encodAuth)
        {
            return "";
        }

        public virtual String buildGet(String typeMachine)
        {
            return "";
        }

        /// <summary>
        /// Read the master state  [it] Legge lo stato del master
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public int synMasterState(int imast)
        {
            // In local mode the state comes from Ttsman. It is also published to the state file,
            // and the alive counter is incremented, only when stateObjectTTS.xml exists.
            if (!commState.isExternMode())
            {
                int state = 0;
                try
                {
                    // When this countdown reaches zero it is reset to 10. If the signal then reads
                    // 0, the whole process exits.
                    numDisc--;
                    if (numDisc == 0)
                    {
                        numDisc = 10;
                        if (signalState.getSignal() == 0)
                        {
                            System.Environment.Exit(0);
                        }
                    }
                }
                catch (Exception) { }

                state = ttsManInst.getStateMaster(imast);
                if (System.IO.File.Exists("stateObjectTTS.xml"))
                {
                    try
                    {
                        try
                        {
                            commState.receiveState(imast, imast, state);
                        }
                        catch (Exception) { }
                        signalState.incAliv();
                    }
                    catch (Exception) { }
                }
                return state;
            }
            else
            {
                try
                {
                    // In extern mode the peer's alive counter must change within 10 calls.
                    // Otherwise this returns 4, as it also does when the signal is 0. Any
                    // exception returns 5.
                    int aliv = signalState.getAliv();
                    if (countAliv != aliv)
                    {
                        countAliv = aliv;
                        numAliv = 10;
                    }
                    else
                    {
                        if (numAliv > 0)
                        {
                            numAliv--;
                        }
                        else
                        {
                            numAliv = 0;
                        }
                    }
                    if (signalState.getSignal() == 0 || numAliv == 0)
                    {
                        return 4;
                    }
                    return commState.sendState(true, imast, imast);
                }
                catch (Exception)
                {
                    return 5;
                }
            }

        }

        /// <summary>
        /// [it] Legge lo stato delle macchine
        /// </summary>
        public int synMachineState(String type)
        {
            int state = 0;
            if (!commState.isExternMode())
            {
                

                try
                {
                    numDiscM--;
                    if (numDiscM == 0)
                    {
                        numDiscM = 10;
                        if (signalState.getSignal() == 0)
                        {
                            System.Environment.Exit(0);
                        }
                    }
                }
                catch (Exception) { }

                state = ttsManInst.getStateMachine(type);
                solvaZa.machine.Machine<StructMachine, Object> mach = ttsManInst.getMachine(type);
                if (mach != null)
                {
                    // Online and offline are reported only when the state changes. State 0 means
                    // online, state 1 offline, and other values are recorded without a callback.
                    if (mach.preSTM != state)
                    {
                        mach.preSTM = state;
                        if (state == 0)
                        {
                            isMachineOnline(mach, true);
                        }
                        else if (state == 1)
                        {
                            isMachineOnline(mach, false);
                        }
                    }
                }
                
                if (System.IO.File.Exists("stateMachine.xml"))
                {
                    try
                    {
                        try
                        {
                            commState.receiveStateMach(type, state);

                        }
                        catch (Exception) { }
                        signalState.incAliv();
                    }
                    catch (Exception) { }
                }

                return state;
            }
            else
            {
                try
                {
                    // This uses the same alive watchdog as the master, with its own counters. Here
                    // 2 means stale or no signal, and 3 means an exception.
                    int aliv = signalState.getAliv();
                    if (countAlivM != aliv)
                    {
                        countAlivM = aliv;
                        numAlivM = 10;
                    }
                    else
                    {
                        if (numAlivM > 0)
                        {
                            numAlivM--;
                        }
                        else
                        {
                            numAlivM = 0;
                        }
                    }
                    if (signalState.getSignal() == 0 || numAlivM == 0)
                    {
                        return 2;
                    }
                    return commState.sendStateMach(type);
                }
                catch (Exception)
                {
                    return 3;
                }
            }
        }

        /// <summary>[it] Legge lo stato dello slave </summary>
        public int synSlaveState(int imast, int islv)
        {
            if (!commState.isExternMode())
            {
                int state = ttsManInst.getStateSlave(imast, islv);

                if (System.IO.File.Exists("stateObjectTTS.xml"))
                {
                    try
                    {
                        commState.receiveState(imast, islv, state);
                    }
                    catch (Exception) { }
                }
                return state;
            }
            else
            {
                try
                {
                    // In extern mode, 3 means no signal and 4 means an exception.
                    if (signalState.getSignal() == 0)
                    {
                        return 3;
                    }
                    return commState.sendState(false, imast, islv);
                }
                catch (Exception)
                {
                    return 4;
                }
            }
        }

        /// <summary>
        /// [en] Checks the host connection
        /// [itIT] Determina lo stato di connessione con l'host remoto
        /// </summary>
        public int synConnHost()
        {
            if (!commState.isExternMode())
            {
                // State 2 remains when hostCon names no known connection type, or when the web
                // service client is null.
                int state = 2;
                if (hostCon.Equals("DB_Connection"))
                {
                    if (ObjectDB.stateDB)
                    {
                        state = 0;
                    }
                    else
                    {
                        state = 1;
                    }
                }
                else if (hostCon.Equals("WebService_Client"))
                {
                    if (webServiceClient != null)
                    {
                        Type t = webServiceClient.GetType();
                        try
                        {
                            // The web service client is read through reflection and must expose a
                            // public int field named stateWeb. A read failure keeps state 2.
                            state = (int)t.GetField("stateWeb").GetValue(webServiceClient);
                        }
                        catch (Exception)
                        { }
                    }
                }
                else if (hostCon.Equals("TTS_VAC"))
                {
                    state = HostVAC.stateVac;
                }

                // The host state is shared through signalState only when signalObjectTTS.xml
                // exists.
                if (System.IO.File.Exists("signalObjectTTS.xml"))
                {
                    try
                    {
                        signalState.setHost(state);
                    }
                    catch (Exception) { }
                }

                return state;

            }
            else
            {
                try
                {
                    if (signalState.getSignal() == 0)
                    {
                        return 2;
                    }
                    return signalState.getHost();
                }
                catch (Exception)
                {
                    return 3;
                }
            }

        }

        /// <summary>
        /// [en] Write the parameters customized by user
        /// [itIT] Scrittura dei parametri customizzati dall'utente
        /// </summary>
        /// <param name="parmBuild"></param>
        /// <returns></returns>
        public virtual void WR_parm(BuildParm parmBuild)
        {
            dataBase.wrParm(parmBuild);
        }

        /// <summary>
        /// [en] Read the parameters customized by user.
        /// [itIT] Lettura dei parametri customizzati dall'utente
        /// </summary>
        /// <returns></returns>
        public virtual void RD_parm(BuildParm parmBuild)
        {
            dataBase.rdParm(parmBuild);
        }

        public ArrayList getAllConf()
        {
            ArrayList retValue = null;
            if (externDB == null)
            {
                retValue = dataBase.getAllConf();
            }
            else
            {
                // The external database receives this instance before the read, so it can call
                // back during getAllConf.
                externDB.setStrTTS(this);
                retValue = externDB.getAllConf();
            }
            return retValue;
        }

        public Ttsman getTtsManInst()
        {
            return ttsManInst;
        }

        public BuildParm getParmBuild()
        {
            return parmBuild;
        }

        public bool isFl_AS400() 
        {
            return fl_AS400;
        }

        public void setFl_AS400(bool fl_AS400) 
        {
            this.fl_AS400 = fl_AS400;
        }

        public bool isFl_modc() 
        {
            return fl_modc;
        }

        public void setFl_modc(bool fl_modc) 
        {
            this.fl_modc = fl_modc;
        }

        public bool isFl_extpar() 
        {
            return fl_extpar;
        }

        public void setFl_extpar(bool fl_extpar) 
        {
            this.fl_extpar = fl_extpar;
        }

        public bool isFl_panc() 
        {
            return fl_panc;
        }

        public void setFl_panc(bool fl_panc) 
        {
            this.fl_panc = fl_panc;
        }

        public bool isFl_synopt() 
        {
            return fl_synopt;
        }

        public void setFl_synopt(bool fl_synopt) 
        {
            this.fl_synopt = fl_synopt;
        }

        public bool isFl_consol() 
        {
            return fl_consol;
        }

        public void setFl_consol(bool fl_consol) 
        {
            this.fl_consol = fl_consol;
        }

        public bool isFl_COM() 
        {
            return fl_COM;
        }

        public void setFl_COM(bool fl_COM) 
        {
            this.fl_COM = fl_COM;
        }

        public int getLanguage() 
        {
            return language;
        }

        public void setLanguage(int language) 
        {
            this.language = language;
        }

        public string getVConfigFile() {
            return vConfigFile;
        }

        public void setVConfigFile(string configFile) {
            vConfigFile = configFile;
        }

        public static bool isLite()
        {
            return islite;
        }

        public static void setLite(bool islite)
        {
            StrTTS.islite = islite;
        }

        public void writeQueCOM(EvStrTTS frame)
        {
            HbufCOM.WriteBuf(frame);
        }

        public EvStrTTS readQueCOM()
        {
            EvStrTTS frame = null;
            if (!HbufCOM.isEmpty())
            {
                frame = (EvStrTTS)HbufCOM.ReadBuf();

            }
            return frame;
        }

        public int getSize(ArrayList array)
        {
            return array.Count;
        }

        public Object getElem(int index, ArrayList array)
        {
            return array[index];
        }

        /// <summary>
        /// The type names "Short" and "Byte" convert the element before it is stored; other names,
        /// and null, store it as given. Conversion throws if elem does not fit the target type.
        /// </summary>
        public void insertElem(int index, ArrayList array, Object elem, String type)
        {
            if (type != null)
            {
                if (type.Equals("Short"))
                {
                    array[index] = Convert.ToInt16(elem);
                }
                else if (type.Equals("Byte"))
                {
                    array[index] = Convert.ToByte(elem);
                }
                else
                {
                    array[index] = elem;
                }
            }
            else
            {
                array[index] = elem;
            }
        }

        public void addElem(ArrayList array, Object elem, String type)
        {
            if (type != null)
            {
                if (type.Equals("Short"))
                {

                    array.Add(Convert.ToInt16(elem));
                }
                else if (type.Equals("Byte"))
                {
                    array.Add(Convert.ToByte(elem));

                }
                else
                {
                    array.Add(elem);
                }
            }
            else
            {
                array.Add(elem);
            }
        }

        public void clearAList(ArrayList array)
        {
            array.Clear();
        }

        public ArrayList buildAList()
        {
            return new ArrayList();
        }

        /// <summary>
        /// Returns null instead of throwing when the frame is not an ArrayList.
        /// </summary>
        public ArrayList castAList(Object frame)
        {

            ArrayList lt;
            try
            {
                lt = (ArrayList)frame;
            }
            catch (Exception) { lt = null; }

            return lt;
        }

        public class SpeialParm
        {

            public String parmW = "0";

            public SpeialParm()
            {
            }
        }

        public static bool isPcap = true;

    }

}
