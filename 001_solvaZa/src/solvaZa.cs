/*
 * Holds a table of per-master and per-slave settings, a TCP client, a frame queue and a sender of
 * unit-addressed text frames, with DefConst giving the sizes they share. BuildParm maps text to
 * that table: a "1" string becomes true and a parameter letter becomes a number from 0. ClientSk
 * connects on construction and then sends and receives raw bytes. HandBuf is a first-in first-out
 * queue over a caller's collection. Hwobject prefixes each frame with its unit address and a kind
 * marker, encodes it one character at a time, ends it with a carriage return, logs it and writes
 * it to a shared socket.
 */
using System;
using static solvaZa.DefConst;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace solvaZa
{
    #region buildParm_class
    /// <summary>
    /// Translates string-based get/set calls into calls on the parmT and manT members of the PARMup
    /// it wraps. Flag setters store true only for the exact string "1", so "0", "" or "yes" all
    /// store false. Flag getters return "1" or "0".
    /// </summary>
    public class BuildParm
    {
        private PARMup PARMUP;
        /// <summary>
        /// One accumulator per logical unit (n_lu = 16 entries), filled by setParmSlave and kept
        /// between calls until a call with newSlv true clears it. ihwo must therefore lie between 0
        /// and 15.
        /// </summary>
        private String[] campo;

        public BuildParm(PARMup parmUp)
        {
            campo = new String[n_lu];

            for (int j = 0; j < n_lu; j++)
                campo[j] = "";
            PARMUP = parmUp;
        }

        public void setTypeMaster(int imast, String type)
        {
            PARMUP.parmT.p4_assign(imast, PARMUP.parmT.p4_conv1(type));
        }

        public void setParmMaster(int imast, String parm, String text)
        {
            // Index is the first character minus 'A', so "A" gives 0 and "Z" gives 25, matching
            // n_parm = 26. An empty parm string throws before anything is stored.
            PARMUP.parmT.p_assign1(imast, parm.ToCharArray()[0] - 65, text);
        }
        public void setLogMaster(int imast, String abil)
        {
            PARMUP.parmT.p3_assign(imast, 0, abil.Equals("1"));
        }
        public void setConfMaster(int imast, String abil)
        {
            PARMUP.parmT.p3_assign(imast, 1, abil.Equals("1"));
        }

        public void setDescMaster(int imast, String desc)
        {
            PARMUP.parmT.p4_assd(imast, desc);
        }

        public String getTypeMaster(int imast)
        {
            return PARMUP.parmT.p4_conv(PARMUP.parmT.p4_let(imast));
        }

        public String getParmMaster(int imast, String parm)
        {
            return PARMUP.parmT.p_let(imast, parm.ToCharArray()[0] - 65);
        }

        public String getLogMaster(int imast)
        {
            String abil = "0";
            if (PARMUP.parmT.p3_let(imast, 0))
                abil = "1";
            return abil;
        }

        public String getConfMaster(int imast)
        {
            String abil = "0";
            if (PARMUP.parmT.p3_let(imast, 1))
                abil = "1";
            return abil;
        }

        public String getDescMaster(int imast)
        {
            return PARMUP.parmT.p4_letd(imast);
        }

        public void setTypeSlave(int imast, int islv, String type)
        {
            // p5_def runs before p5_assign for the same master and slave pair; that order is kept
            // here.
            PARMUP.parmT.p5_def(imast, islv);
            PARMUP.parmT.p5_assign(imast, islv, PARMUP.parmT.p5_conv1(type));
        }

        public void setExistHwo(int imast, int islv, int ihwo, String abil)
        {
            PARMUP.parmT.p8_assign1(imast, islv, ihwo, 3, abil.Equals("1"));
        }
        public void setConfHwo(int imast, int islv, int ihwo, String abil)
        {
            PARMUP.parmT.p8_assign1(imast, islv, ihwo, 0, abil.Equals("1"));
        }
        public void setLockHwo(int imast, int islv, int ihwo, String abil)
        {
            PARMUP.parmT.p8_assign1(imast, islv, ihwo, 1, abil.Equals("1"));
        }
        public void setSetupHwo(int imast, int islv, int ihwo, String abil, String text)
        {
            // Setup keeps both a flag and a text: the flag goes to slot 2 of the p8 flags and the
            // text to slot 1 of the p7 texts, and getSetupHwo reads both back.
            PARMUP.parmT.p8_assign1(imast, islv, ihwo, 2, abil.Equals("1"));
            PARMUP.parmT.p7_assign1(imast, islv, ihwo, 1, text);
        }
        public void setListHwo(int imast, int islv, int ihwo, String text)
        {
            PARMUP.parmT.p7_assign1(imast, islv, ihwo, 0, text);
        }
        /// <summary>
        /// Stores one parameter of a logical unit and also rebuilds that unit's combined string in
        /// campo, which is written to text slot 2 (slot 0 holds the list text, slot 1 the setup
        /// text). Pass newSlv true on the first parameter of a new slave so that text left over
        /// from the previous slave is cleared.
        /// </summary>
        public bool setParmSlave(int imast, int islv, int ihwo, String parm, String text, Boolean newSlv)
        {

            if (newSlv)
            {
                for (int j = 0; j < n_lu; j++)
                    campo[j] = "";
            }
            newSlv = false;


            // Units 4, 8 and 10 each have one letter (D, F and A) whose value is appended bare;
            // any other letter is appended as letter plus value. For example, on unit 2, "B" with
            // "9600" appends "B9600", while on unit 4, "D" with "12" appends only "12".
            switch (ihwo)
            {
                case 4:
                    if (parm.Equals("D"))
                        campo[ihwo] += text;
                    else
                        campo[ihwo] += parm + text;
                    break;
                case 8:
                    if (parm.Equals("F"))
                        campo[ihwo] += text;
                    else
                        campo[ihwo] += parm + text;
                    break;
                case 10:
                    if (parm.Equals("A"))
                        campo[ihwo] += text;
                    else
                        campo[ihwo] += parm + text;
                    break;
                default:
                    campo[ihwo] += parm + text;
                    break;
            }

            // The single value goes to the letter's own slot, and the accumulated string replaces
            // slot 2 each time. The slot 2 text therefore grows with every call until campo is
            // cleared.
            PARMUP.parmT.p6_assign1(imast, islv, ihwo, parm.ToCharArray()[0] - 65, text);
            PARMUP.parmT.p7_assign1(imast, islv, ihwo, 2, campo[ihwo]);


            return newSlv;
        }

        public void setDescSlave(int imast, int islv, String desc)
        {
            PARMUP.parmT.p5_assd(imast, islv, desc);
        }

        public String getTypeSlave(int imast, int islv)
        {
            return PARMUP.parmT.p5_conv(imast, islv);
        }

        public String getExistHwo(int imast, int islv, int ihwo)
        {
            String abil = "0";
            if (PARMUP.parmT.p8_let(imast, islv, ihwo, 3))
                abil = "1";
            return abil;
        }
        public String getConfHwo(int imast, int islv, int ihwo)
        {
            String abil = "0";
            if (PARMUP.parmT.p8_let(imast, islv, ihwo, 0))
                abil = "1";
            return abil;
        }
        public String getLockHwo(int imast, int islv, int ihwo)
        {
            String abil = "0";
            if (PARMUP.parmT.p8_let(imast, islv, ihwo, 1))
                abil = "1";
            return abil;
        }
        public String getSetupHwo(int imast, int islv, int ihwo)
        {
            String abil = "0";

            if (PARMUP.parmT.p8_let(imast, islv, ihwo, 2))
                abil = "1";
            // Result is "flag|text", for example "1|abc" when the setup flag is set and the setup
            // text is "abc".
            abil = abil + "|" + PARMUP.parmT.p7_let1(imast, islv, ihwo, 1);
            return abil;
        }
        public String getListHwo(int imast, int islv, int ihwo)
        {
            return PARMUP.parmT.p7_let1(imast, islv, ihwo, 0);
        }
        public String getParmSlave(int imast, int islv, int ihwo, String parm)
        {
            return PARMUP.parmT.p6_let(imast, islv, ihwo, parm.ToCharArray()[0] - 65);
        }
        public String getDescSlave(int imast, int islv)
        {
            return PARMUP.parmT.p5_letd(imast, islv);
        }

        /// <summary>
        /// asp_chr is called first. The index and the mask string in CmaskF[index] are set before
        /// M_Cmsk(type) runs.
        /// </summary>
        public void setMask(int index, String type, String mask)
        {
            PARMUP.manT.asp_chr();
            PARMUP.manT.REC_PARM.index = index;
            PARMUP.manT.CmaskF[index] = mask;
            PARMUP.manT.REC_PARM.M_Cmsk(type);
        }

        public String getMask(int index)
        {
            String text = "";
            // Result is the entry's Tipo, then "|", then the value from p9_let2 for the same
            // index.
            text = PARMUP.parmT.p9_let1(index).Tipo + "|";
            text += PARMUP.parmT.p9_let2(index);
            return text;
        }
    }
    #endregion

    #region clientsK_class
    /// <summary>
    /// TCP client whose constructor connects at once. Out and In never throw socket errors; they
    /// return silently instead, so the caller checks numByte() to see whether data arrived.
    /// </summary>
    public class ClientSk
    {
        private Socket clientSocket;
        private int port, numbyte = 0;

        public ClientSk(String Amast, int PORT)
        {
            port = PORT;

            int i = 0, ii = 0;
            String ad = Amast;
            String part = "";

            Amast = "";

            for (int j = 0; j < 4; j++)
            {
                ii = ad.IndexOf(".", i);
                if (ii != -1)
                {
                    part = ad.Substring(i, ii - i);
                    i = ii + 1;
                }
                else
                    part = ad.Substring(i);

                for (int k = 0; k < 2; k++)
                {
                    if (part.Length > 1 && part.Substring(0, 1).Equals("0"))
                        part = part.Substring(1);
                    else
                        k = 2;
                }
                Amast = Amast + part + ".";
            }
            if (Amast.Substring(Amast.Length - 1).Equals("."))
                Amast = Amast.Substring(0, Amast.Length - 1);

            // The first address returned for the normalised text is used, and the socket is IPv4
            // only.
            IPAddress ipAddress = Dns.GetHostAddresses(Amast)[0];
            IPEndPoint ipEnd = new IPEndPoint(ipAddress, port);
            clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try
            {
                clientSocket.Connect(ipEnd);

            }
            catch (SocketException e)
            {
                // All connect failures are rethrown as ArgumentException with an empty message,
                // and the cause is kept as the inner exception.
                throw (new System.ArgumentException("", e));
            }
            catch (System.ArgumentException e)
            { throw (new System.ArgumentException("", e)); }
            catch (System.InvalidOperationException e)
            { throw (new System.ArgumentException("", e)); }
            catch (System.NotSupportedException e)
            { throw (new System.ArgumentException("", e)); }
        }


        public void Out(String buf)
        {
            byte[] bytesSent = new byte[4096];

            // ASCII encoding writes one byte per char in the Basic Multilingual Plane, replacing
            // non-ASCII with '?', so buf.Length bytes are sent. The 4096-byte array allocated
            // above is replaced by this one.
            bytesSent = Encoding.ASCII.GetBytes(buf);

            int i = 0;
            while (i < buf.Length)
                i++;
            try
            {
                // Send failures are swallowed, so the caller gets no sign of a lost write.
                clientSocket.Send(bytesSent, 0, buf.Length, SocketFlags.None);
            }
            catch (SocketException) { }
            catch (ArgumentOutOfRangeException) { }
            catch (ArgumentNullException) { }
            catch (ObjectDisposedException) { }
            finally
            { }
        }


        public byte[] In()
        {
            byte[] bytesReceived = new byte[4096];
            numbyte = 0;
            try
            {
                // numbyte stays 0 if Receive throws. The returned array is always 4096 bytes, so
                // only the first numByte() bytes are valid.
                numbyte = clientSocket.Receive(bytesReceived);
            }
            catch (SocketException) { }
            catch (ArgumentNullException) { }
            catch (ObjectDisposedException) { }
            finally
            { }
            return bytesReceived;
        }

        public int numByte()
        {
            return numbyte;
        }

        public void CloseSk()
        {
            try
            {
                clientSocket.Shutdown(SocketShutdown.Both);
                clientSocket.Close();
            }
            // a link the peer reset throws on Shutdown, and is closed all the same
            catch (SocketException) { clientSocket.Close(); }
            catch (ObjectDisposedException) { }
            finally
            { }
        }
        public int getPort()
        {
            return port;
        }
    }
    #endregion

    #region defConst_class
    public class DefConst
    {
        /// <summary>
        /// Language row used to index Hwobject.vocab, in the range 0 to n_loc - 1.
        /// </summary>
        public static int loc;

        // tts2
        public const Int32 n_loc = 5;       // local language quentity

        // svkey
        public const Int32 n_mast = 255;   // number of cnc master

        // lanvisio
        public const Int32 n_vac = 24;  // number of vac shared in cncman process
        public const Int32 n_vsc = 4;  // number of screen for each vac

        // lannetio
        public const Int32 n_slave = 255;   // number of slave for each master
        /// <summary>
        /// Also the length of Hwobject.tab_adul and of the hexad digit string, so a unit address
        /// maps to a single table row.
        /// </summary>
        public const Int32 n_lu = 16;       // max number of logical unit for each slave
        public const Int32 n_parm = 26;     // max number of parm for each istance to lu
        public const Int32 n_parmc = 20;     // max number of parm for each istance to lu
        public const Int32 n_maskF = 128;   // default input string mask

        /// <summary>
        /// Two parallel sets of indexes numbered 0 to 10, each ending with its "term" value.
        /// </summary>
        public const int m30 = 0, if30 = 1, if302 = 2, if304 = 3, if306 = 4, if310 = 5, if330 = 6, if340 = 7, if350 = 8, if360 = 9, ifterm = 10;
        public const int S00 = 0, S01 = 1, S02 = 2, S04 = 3, S06 = 4, S10 = 5, S30 = 6, S40 = 7, S50 = 8, S60 = 9, Sterm = 10;
        public const int fIP = 0, fRF = 1, fVAC = 2, fVSC = 3;
    }
    #endregion

    #region handbuf_class
    /// <summary>
    /// FIFO queue over a collection supplied by the caller. The constructor empties that
    /// collection, so its earlier contents are lost.
    /// </summary>
    public class HandBuf<OB>
    {
        private System.Collections.ObjectModel.Collection<OB> buffer = null;
        private int capacityQ = 10240;

        public HandBuf(System.Collections.ObjectModel.Collection<OB> buffer)
        {
            this.buffer = buffer;
            ClearBuf();
        }

        /// <summary>
        /// Synchronized locks this instance and lock(buffer) locks the collection itself, so other
        /// code that locks the same collection is also excluded. bufSize, isEmpty and the threshold
        /// tests read Count without either lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void ClearBuf()
        {
            lock (buffer)
            {
                buffer.Clear();
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void WriteBuf(OB frame)
        {
            lock (buffer)
            {
                buffer.Add(frame);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public object ReadBuf()
        {
            object frame = null;
            try
            {
                lock (buffer)
                {
                    // On an empty queue ElementAt(0) throws, and the catch logs the exception and
                    // returns null, so null means nothing was read.
                    frame = buffer.ElementAt(0);
                    buffer.RemoveAt(0);
                }
            }
            catch (Exception e)
            {
                Console.Out.WriteLine(e);
            }
            return frame;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public object extBuf(int index)
        {
            object frame = null;
            try
            {
                lock (buffer)
                {
                    // Peeks without removing. An index out of range is logged and gives null.
                    frame = buffer.ElementAt(index);
                }
            }
            catch (Exception e)
            {
                Console.Out.WriteLine(e);
            }
            return frame;
        }

        public int bufSize()
        { return buffer.Count; }

        public bool
                isEmpty()
        {
            return (buffer.Count == 0);
        }

        public bool isFull()
        {
            return false;
        }

        public bool isThrH()
        {
            // High mark: more than 9 * 10240 / 10 = 9216 items.
            return (buffer.Count > (9 * capacityQ / 10));
        }

        public bool isThrL()
        {
            // Low mark: fewer than 10240 / 10 = 1024 items.
            return (buffer.Count < (capacityQ / 10));
        }
    }
    #endregion

    #region hwobject_class
    [ClassInterface(ClassInterfaceType.None)]
    public class Hwobject : IHwobject
    {
        /// <summary>
        /// Rows are languages selected by DefConst.loc. Columns are: 0 socket open error, 1 socket
        /// missing, 2 "not existing for" used by the send methods, 3 write error.
        /// </summary>
        public static String[,] vocab = {{"errore apertura socket",                           // itali  0
                                          "socket inesistente",
                                          "inesistente per",
                                          "errore scrittura socket"},

                                         {"socket open error",                                // english 1
                                          "socket not exist",
                                          "not exist for",
                                          "error write socket"},

				                          {"erreur ouverture socket",                          // francais 2
                                          "socket inexistant",
                                          "inexistant pour",
                                          "erreur ecriture socket"},

			                              {"",                                                 // deutsch 3
                                          "",
                                          "",
                                          ""},

				                          {"",                                                 // estraneo 4
                                          "",
                                          "",
                                          ""}};

        /// <summary>
        /// Sixteen single-character unit addresses in order, so convdig(":") is 10 and convdig("?")
        /// is 15.
        /// </summary>
        private static String hexad = "0123456789:;<=>?";

        /// <summary>
        /// Unit names indexed by the position of the address in hexad, so address "3" names
        /// "display" in error text.
        /// </summary>
        private static string[] tab_adul =
                {"rs232c",
                "barcode",
                "badge",
                "display",
                "keyb",
                "relè",
                "buzzer",
                "orologio",
                "digital",
                "adconv",
                "",
                "",
                "",
                "",
                "",
                "global"};

        public string h_Aduf;
        private string Adul;
        public bool h_ULA;
        public bool h_BLA;
        public bool h_MLA;
        public bool h_ALA;
        private System.Net.Sockets.Socket h_SKtts;
        private byte[] buf;
        public string[] h_Parm_lu = new string[n_parm];
        public string[] h_Conf_lu = new string[3];
        private SystemLog logSys;

        /// <summary>
        /// Selects logging: true writes each frame through logSys.writelog, and false prints it to
        /// the console only when logSys.fl_consol is set.
        /// </summary>
        private bool h_mflg;


        /// <summary>
        /// Built without an address, so the s_ send methods throw TTSException because Adul is
        /// empty.
        /// </summary>
        public Hwobject()
        {
            h_Aduf = "";
            Adul = "";
            h_ULA = false;
            h_BLA = false;
            h_MLA = false;
            h_ALA = true;

            for (int i = 0; i < n_parm; i++)
                h_Parm_lu[i] = "";
            h_Conf_lu[0] = "";
            h_Conf_lu[1] = "";
            h_Conf_lu[2] = "";
        }
        public Hwobject(String ADUL, System.Net.Sockets.Socket SKtts, SystemLog LOgSys, bool H_mflg)
        {
            h_SKtts = SKtts;
            logSys = LOgSys;
            h_mflg = H_mflg;

            try
            {
                h_SKtts.GetType();
            }
            catch (System.IO.IOException)
            {
                // Errore di apertura socket locale
                if (h_SKtts != null)
                    throw (new TTSException("HWOBJECT " + ADUL + " " + vocab[loc, 0]));
                else
                    throw (new TTSException("HWOBJECT " + ADUL + " " + vocab[loc, 1]));
            }
            finally
            {
                // Runs whether or not the check above throws. The parameters are loaded from the
                // default row picked by the unit address, for example row 3 for "3".
                h_Aduf = "";
                Adul = ADUL;
                h_ULA = false;
                h_BLA = false;
                h_MLA = false;
                h_ALA = true;

                h_Parm_lu = p_default(convdig(Adul));
                h_Conf_lu[0] = "";
                h_Conf_lu[1] = "";
                h_Conf_lu[2] = "";
            }
        }
        public String[] p_default(int adul)
        {
            // Overwrites the existing h_Parm_lu array in place and returns that same array.
            for (int i = 0; i < n_parm; i++)
                h_Parm_lu[i] = ParmDefault.h_default[adul, i];
            return h_Parm_lu;
        }
        public String letaduf()
        { return h_Aduf; }

        public String letadul()
        { return Adul; }

        public String s_dat(String TEXT)

        {
            String frameS = "";

            if (Adul.Length != 0)
            {
                // Frame is prefix, unit address, kind marker and text: with an empty h_Aduf, Adul
                // "3" and TEXT "AB", it is "30AB". The returned frame lacks the carriage return
                // that tx_net adds. The markers are "0" here, "2" in s_cmd, and "1W" or "1R" in
                // the configuration methods.
                frameS = h_Aduf + Adul + "0" + TEXT;

                tx_net(frameS);
            }
            else
                throw (new TTSException("HWOBJECT " + vocab[loc, 2] + " s_dat(" + TEXT + ")"));

            return frameS;
        }

        public String s_cmd(String TEXT)
        {
            String frameS = "";
            if (Adul.Length != 0)
            {
                frameS = h_Aduf + Adul + "2" + TEXT;

                tx_net(frameS);

            }
            else
                throw (new TTSException("HWOBJECT " + vocab[loc, 2] + " s_cmd(" + TEXT + ")"));

            return frameS;
        }

        public String s_wconf(String TEXT) 
        {
            String frameS = "";

            if (Adul.Length != 0)
            {
                frameS = h_Aduf + Adul + "1W" + TEXT;

                tx_net(frameS);
            }
            else
                throw (new TTSException("HWOBJECT" + vocab[loc, 2] + "s_wconf(" + TEXT + ")"));
            return frameS;
        }

        public String s_rconf(String TEXT) 
        {
            String frameS = "";

            if (Adul.Length != 0)
            {
                frameS = h_Aduf + Adul + "1R" + TEXT;

                tx_net(frameS);
            }
            else
                throw (new TTSException("HWOBJECT" + vocab[loc, 2] + "s_rconf(" + TEXT + ")"));
            return frameS;
        }

        /// <summary>
        /// Synchronized serialises sends on one instance, so the shared buf field is not rebuilt
        /// while another send is using it.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void tx_net(String text)
        {
            String daTag = "";
            String daNonTag = "";
            List<byte[]> writePack = new List<byte[]>();
            int totLenWrite = 0;

            try
            {
                for (int i = 0; i < text.Length; i++)
                {
                    // Letters in the OtherLetter category, and any other char above 0x7F, are
                    // written as UTF-8. ASCII chars become one byte each. For "3é", '3' adds 1
                    // byte and 'é' adds 2, so totLenWrite is 3.
                    if (char.GetUnicodeCategory(text[i]) == UnicodeCategory.OtherLetter)
                    {
                        daTag += text.Substring(i, 1);
                        byte[] tagByte = Encoding.UTF8.GetBytes(text.Substring(i,1));
                        writePack.Add(tagByte);
                        totLenWrite += tagByte.Length;
                    }
                    else
                    {
                        daNonTag += text.Substring(i, 1);
                        if (Convert.ToChar(text.Substring(i, 1)) > 0x007F)
                        {
                            byte[] utf8Bytes = Encoding.UTF8.GetBytes(text.Substring(i, 1));// to utf8
                            writePack.Add(utf8Bytes);
                            totLenWrite += utf8Bytes.Length;
                        }
                        else
                        {
                            writePack.Add(Encoding.Convert(Encoding.Unicode, System.Text.Encoding.ASCII, Encoding.Unicode.GetBytes(text.Substring(i, 1))));
                            totLenWrite++;
                        }
                    }
                }
            }
            catch (Exception) { }

            writePack.Add(Encoding.ASCII.GetBytes("\r"));

            // One extra byte holds the trailing "\r". For "3é" the buffer is 4 bytes: 33 C3 A9 0D.
            buf = new Byte[totLenWrite + 1];

            int indexWriteBuf = 0;
            for (int i = 0; i < writePack.Count; i++)
            {
                byte[] temp = writePack[i];
                for (int j = 0; j < temp.Length; j++)
                {
                    buf[indexWriteBuf] = temp[j];
                    indexWriteBuf++;
                }
            }
            
            // The log shows the text before encoding, without the carriage return.
            String textLog = "to " + h_SKtts.RemoteEndPoint.ToString() + " frame = " + text;

            if (h_mflg)
                logSys.writelog(textLog);
            else
            {
                if (logSys.fl_consol)
                    Console.Out.WriteLine(logSys.letDate() + textLog);
            }
            // A failed send becomes a TTSException naming the unit from tab_adul and the peer
            // endpoint.
            try
            { h_SKtts.Send(buf);}
            catch (Exception) { throw (new TTSException("HWOBJECT " + dec_adul(convdig(Adul)) + vocab[loc, 2] + h_SKtts.RemoteEndPoint.ToString())); }
        }

        #region InnerFuncts
        /// <summary>
        /// Returns the position of a one-character address in hexad. Any other string, including an
        /// empty one or one of two characters, gives 0.
        /// </summary>
        private int convdig(String dig)
        {
            int ie = 0;
            for (int i = 0; i < 16; i++)
            {
                if (dig.Equals(hexad.Substring(i, 1)))
                {
                    ie = i;
                    i = 15;
                }
            }
            return ie;
        }

        /// <summary>
        /// No range check: the index comes from convdig and so lies between 0 and 15.
        /// </summary>
        private String dec_adul(int iadul)
        {
            return tab_adul[iadul];
        }
        #endregion

    }
    #endregion
}
