/*
 * Runs the engine. The constructor fills the parameter store from the parameter file, unless
 * external parameters are chosen, and copies its masks into CmaskF/TypmskF. It then builds one
 * Machine for each distinct type in maCHine, activates every configured master, and starts the
 * dispatch worker. The worker waits until strTTS returns this engine, drains the static frame
 * queue, and sends each Strframe either to the user's machine handler or to the handler of the
 * master whose address matches. After each drain, checkState compares master and slave states with
 * preSTS/preSTSslv and reports only the changes. The synchronized methods share this instance's
 * lock with the retries the worker makes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using solvaZa.configuratore;
using solvaZa.machine;
using solvaZa.objectTTS;
using solvaZa.objectTTS.OPC;
using solvaZa.objectTTS.StructDat;
using solvaZa.userTTS;

namespace solvaZa
{
    /// <summary>
    /// The engine: it loads the parameters, connects the masters, builds the machines and hands
    /// every frame they queue to the user's frame handler (Usr)
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public partial class Ttsman : ITtsman
    {
        /// <summary>
        /// Runtime data of a master, built from the parameter store by actMaster
        /// </summary>
        public class StructMaster
        {
            public int et_master;
            /// <summary>
            /// Flags copied from the store: [0] log, [1] configure at start.
            /// </summary>
            public bool[] mflg = new bool[2];
            /// <summary>
            /// Parameters A-Z, where index 0 is A; actMaster passes mParm[0] to the Master as its
            /// address.
            /// </summary>
            public string[] mParm = new string[DefConst.n_parm];
            /// <summary>
            /// Pairs [slave index, StructSlave] of the configured slaves
            /// </summary>
            public ArrayList slaveV = new ArrayList();
        }
        /// <summary>
        /// Runtime data of a slave: type, unit flags [conf, lock, setup, exist], unit parameters
        /// A-Z and unit strings [letter list, setup, config text]
        /// </summary>
        public class StructSlave
        {
            public int et_slave;
            public bool[,] eTconf_lu = new bool[DefConst.n_lu, 4];
            public string[,] eParm_lu = new string[DefConst.n_lu, DefConst.n_parm];
            public string[,] eConf_lu = new string[DefConst.n_lu, 3];
        }
        /// <summary>
        /// Record of the mask being stored: index and the conversion of CmaskF[index]
        /// </summary>
        public class RecParm
        {
            /// <summary>
            /// Must be set before M_Cmsk; it picks both the CmaskF/TypmskF slot and the store's
            /// mask number, so it must lie in 0..n_maskF-1.
            /// </summary>
            public int index;
            private Ttsman man;

            public RecParm(Ttsman eman)
            {
                man = eman;
            }
            /// <summary>
            /// Stores the mask text CmaskF[index] with its type in the parameter store
            /// </summary>
            public void M_Cmsk(string type)
            {
                man.TypmskF[index] = type;
                // p9_assign stores a copy, so later edits to CmaskF[index] reach the store only
                // through another M_Cmsk call.
                Cmsk msk = man.A_parm.p9_init(new Cmsk());
                msk.Tipo = type;
                msk.mask = man.CmaskF[index];
                man.A_parm.p9_assign(msk, index, type);
            }
            /// <summary>
            /// Copies the stored masks back into CmaskF/TypmskF once the configuration is loaded
            /// </summary>
            public void pak_parm()
            {
                for (int i = 0; i < DefConst.n_maskF; i++)
                {
                    // Only defined masks overwrite a slot; the others keep what they hold, which
                    // is "" after asp_chr.
                    if (man.A_parm.p9_shfM(i))
                    {
                        Cmsk msk = man.A_parm.p9_let1(i);
                        man.TypmskF[i] = msk.Tipo;
                        man.CmaskF[i] = man.A_parm.p9_let2(i);
                    }
                }
            }
        }

        /// <summary>
        /// Relative path, so it resolves against the working directory; the constructor reads it
        /// and actSave writes it.
        /// </summary>
        public static string vPathFile = "ttsparm.txt";
        /// <summary>
        /// Rows are chosen by DefConst.loc and columns by message; this file uses 0 start, 1 stop,
        /// 9 save error and 11 frame error. Only row 0 has text, so other languages print empty
        /// messages.
        /// </summary>
        public static string[,] vocab = new string[DefConst.n_loc, 12] {
            {"Start TTSMAN", "Stop TTSMAN", "Master online", "Master offline", "Slave online", "Slave offline",
             "Configurazione terminata", "Configurazione fallita", "Salvataggio parametri", "Errore salvataggio parametri",
             "Macchina non trovata", "Errore frame"},
            {"", "", "", "", "", "", "", "", "", "", "", ""},
            {"", "", "", "", "", "", "", "", "", "", "", ""},
            {"", "", "", "", "", "", "", "", "", "", "", ""},
            {"", "", "", "", "", "", "", "", "", "", "", ""}};
        /// <summary>
        /// Static, so every engine in the process queues to and reads from this same buffer.
        /// </summary>
        public static Collection<object> BUFmast = new Collection<object>();
        public static HandBuf<object> hBufMast = new HandBuf<object>(BUFmast);
        /// <summary>
        /// Digits run in ASCII order after '9', so ':' is 10 and '?' is 15.
        /// </summary>
        private const string hexad = "0123456789:;<=>?";

        public StrTTS strTTS;
        public Usr ttsUSR;
        public Assign A_parm;
        public RecParm REC_PARM;
        /// <summary>
        /// Indexed by master address; a slot stays null until actMaster fills it.
        /// </summary>
        public Master[] IPTTS = new Master[DefConst.n_mast];
        public string[] CmaskF = new string[DefConst.n_maskF];
        public string[] TypmskF = new string[DefConst.n_maskF];
        /// <summary>
        /// Configurations only; the live machines are in machList, which is guarded by
        /// lock(machList).
        /// </summary>
        public List<StructMachine> maCHine = new List<StructMachine>();
        private List<Machine<StructMachine, object>> machList = new List<Machine<StructMachine, object>>();
        private Parmup PARMUP;
        private SystemLog logSys;
        private bool fl_extpar;
        /// <summary>
        /// Last reported states. They start at 1, so the first checkState reports only the masters
        /// and slaves that are already connected.
        /// </summary>
        private int[] preSTS = new int[DefConst.n_mast];
        private int[,] preSTSslv = new int[DefConst.n_mast, DefConst.n_slave];
        /// <summary>
        /// actM tells whether a master should be active; sesM keeps its session so that a retry
        /// reuses it.
        /// </summary>
        private bool[] actM = new bool[DefConst.n_mast];
        private int[] sesM = new int[DefConst.n_mast];
        private WorkerTts wTts = null;
        private Thread thTts = null;

        public Ttsman(string name, Usr eusr, Parmup eparmup, bool fl_AS400, bool fl_modc, bool efl_extpar, bool fl_panc, bool fl_synopt, bool fl_consol, int language, StrTTS estrTTS)
        {
            new VocConf();
            // Applied only while DefConst.loc is 0, so once a nonzero language is set, later
            // engines leave it as it is.
            if (language >= 0 && language < DefConst.n_loc && DefConst.loc == 0)
                DefConst.loc = language;
            strTTS = estrTTS;
            ttsUSR = eusr;
            PARMUP = eparmup;
            fl_extpar = efl_extpar;
            // For example, name "A" gives pathLog + "logA.txt".
            logSys = new SystemLog(strTTS.pathLog + "log" + name + ".txt", fl_consol);
            for (int i = 0; i < DefConst.n_mast; i++)
            {
                preSTS[i] = 1;
                for (int j = 0; j < DefConst.n_slave; j++) preSTSslv[i, j] = 1;
            }
            A_parm = new Assign();
            REC_PARM = new RecParm(this);
            // Run before the masks are loaded, so slots that the file does not define read ""
            // instead of null.
            asp_chr();
            // The parameter builder reaches the engine and its store only through Parmup.
            PARMUP.ext_buildp(this, new ArrayList());
            PARMUP.let_parm(A_parm, new ArrayList());
            // With fl_extpar the file is skipped. A failed load leaves the store as it was, which
            // is empty here, and the masks are then not copied.
            if (!fl_extpar && A_parm.loadParm(vPathFile))
                REC_PARM.pak_parm();
            strTTS.RD_parm(strTTS.getParmBuild());
            // getMachine skips types already built, so duplicate types in maCHine share the first
            // machine.
            for (int i = 0; i < maCHine.Count; i++)
            {
                if (getMachine(maCHine[i].type) == null)
                    machList.Add(new Machine<StructMachine, object>(maCHine[i].type, logSys, this));
            }
            // The start message goes to the console only, not to the log file.
            if (logSys.fl_consol)
                Console.Out.WriteLine(logSys.letDate() + vocab[DefConst.loc, 0]);
            // Masters are activated before the worker starts, so its first pass can already report
            // them online.
            actAllMasters();
            startThread(100);
        }

        /// <summary>
        /// Clears the mask tables before a configuration is loaded into them
        /// </summary>
        public void asp_chr()
        {
            // Only null slots become ""; a slot that already holds text keeps it.
            for (int i = 0; i < DefConst.n_maskF; i++)
            {
                if (CmaskF[i] == null) CmaskF[i] = "";
                if (TypmskF[i] == null) TypmskF[i] = "";
            }
        }

        #region masters
        /// <summary>
        /// Locks this instance, as startThread and deactMaster do. The worker's retries call this
        /// method too, so user calls and retries do not overlap.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void actMaster(int i, int session)
        {
            // A snapshot of the store: later changes in A_parm reach the master only when
            // actMaster runs again.
            StructMaster sm = new StructMaster();
            sm.et_master = A_parm.p4_let(i);
            sm.mflg[0] = A_parm.p3_let(i, 0);
            sm.mflg[1] = A_parm.p3_let(i, 1);
            for (int k = 0; k < DefConst.n_parm; k++)
                sm.mParm[k] = A_parm.p_let(i, k) ?? "";
            sm.slaveV = A_parm.letV(i);
            actM[i] = true;
            sesM[i] = session;
            // Parameter A holds the address of the master, G its port.
            IPTTS[i] = new Master(sm.mParm[0], sm, logSys, session, A_parm, i, A_parm.p_convG(i));
        }
        public void actAllMasters()
        {
            // p10_sizeM and p10_addM each rescan all masters. Masters start in ascending address
            // order, with session 0.
            for (int k = 0; k < A_parm.p10_sizeM(); k++)
                actMaster(A_parm.p10_addM(k), 0);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void deactMaster(int i)
        {
            // Cleared before the socket is closed, so getStateMaster returns 1 and checkState
            // makes no more retries; errors from closing are ignored.
            actM[i] = false;
            try
            {
                if (IPTTS[i] != null) IPTTS[i].cl_socket();
            }
            catch (Exception) { }
        }
        public void deactAllMasters()
        {
            for (int i = 0; i < DefConst.n_mast; i++)
                if (actM[i]) deactMaster(i);
        }
        /// <summary>
        /// 0 connected, 1 not active or connecting, 2 connection failed
        /// </summary>
        public int getStateMaster(int i_mast)
        {
            if (IPTTS[i_mast] == null || !actM[i_mast]) return 1;
            return IPTTS[i_mast].STS;
        }
        public int getStateSlave(int i_mast, int i_slv)
        {
            // A slave counts as 1 whenever its master is not connected, so a dropped master also
            // turns its slaves offline at the next check.
            if (getStateMaster(i_mast) != 0 || IPTTS[i_mast].TTS[i_slv] == null) return 1;
            return IPTTS[i_mast].TTS[i_slv].STS;
        }
        public string getParmMaster(int i_mast, string parm)
        {
            // The letter minus 'A' gives the index: "G" gives 6. A lower-case letter such as "g"
            // gives 38, which is out of range, so "" is returned; an empty string throws.
            return A_parm.p_let(i_mast, parm.ToCharArray()[0] - 'A');
        }
        public string getParmSlave(int i_mast, int i_slv, int i_hwo, string parm)
        {
            // When the slave is not configured, p6_let returns the ParmDefault value.
            return A_parm.p6_let(i_mast, i_slv, i_hwo, parm.ToCharArray()[0] - 'A');
        }
        /// <summary>
        /// Value of two hexad digits ("0123456789:;<=>?"), so "01" gives 1 and "??" gives 255
        /// </summary>
        public int hexaduf(string adu)
        {
            // For example, "1:" gives 1*16+10 = 26.
            return A_parm.p_chexaduf(adu);
        }
        /// <summary>
        /// Day of the week of the terminal clock: Monday "1" to Sunday "7"
        /// </summary>
        public string decWeek(string day)
        {
            // Takes a DayOfWeek name, case-sensitive, such as "Sunday", or a number. Sunday is 0
            // and becomes "7"; an unknown name throws.
            int d = (int)Enum.Parse(typeof(DayOfWeek), day);
            return (d == 0 ? 7 : d).ToString();
        }
        /// <summary>
        /// 0 while the dispatch thread runs, 1 otherwise
        /// </summary>
        public int getStateTtsman()
        {
            return (thTts != null && thTts.IsAlive) ? 0 : 1;
        }
        #endregion

        #region machines
        public Machine<StructMachine, object> getMachine(string type)
        {
            // restartMachine calls this while it already holds the same lock; Monitor locks are
            // reentrant, so this does not block.
            lock (machList)
            {
                foreach (Machine<StructMachine, object> m in machList)
                    if (m.type.Equals(type)) return m;
            }
            return null;
        }
        public int getStateMachine(string type)
        {
            Machine<StructMachine, object> m = getMachine(type);
            return (m == null) ? 1 : m.STM;
        }
        public List<StructMachine> getAllMachineConf()
        {
            // Returns the live list, not a copy; changes made by the caller affect later
            // restartMachine calls.
            return maCHine;
        }
        /// <summary>
        /// The OPC table (FieldOPC rows) of a machine type
        /// </summary>
        public ArrayList getTabOPC(string type)
        {
            // The first bundle of the type wins; when none matches, a new empty list is returned.
            foreach (BundOPC b in SynPan.bundOPC)
                if (b.typeMach.Equals(type)) return b.tabOPC;
            return new ArrayList();
        }
        /// <summary>
        /// Drops the machine of the type and builds it again from its configuration in maCHine
        /// </summary>
        public void restartMachine(string type)
        {
            lock (machList)
            {
                Machine<StructMachine, object> m = getMachine(type);
                if (m != null)
                {
                    m.end_thr = false;
                    m.killerMachine();
                    machList.Remove(m);
                }
                // The machine is added even when no machine of that type existed before.
                machList.Add(new Machine<StructMachine, object>(type, logSys, this));
            }
        }
        public void deactAllMachines()
        {
            lock (machList)
            {
                foreach (Machine<StructMachine, object> m in machList)
                {
                    m.end_thr = false;
                    m.killerMachine();
                }
            }
        }
        #endregion

        #region thread
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void startThread(int thrTime)
        {
            // Returns while a worker is alive, so a second call does not start a second thread.
            if (getStateTtsman() == 0) return;
            wTts = new WorkerTts(this, thrTime);
            thTts = new Thread(new ThreadStart(wTts.runTts));
            thTts.Name = "Ttsman";
            // A background thread does not keep the process alive.
            thTts.IsBackground = true;
            thTts.Start();
        }
        public void stopThread()
        {
            // Only clears the flag; the worker ends after its current frame or sleep.
            if (wTts != null) wTts.end_thr = false;
        }
        public void killer()
        {
            stopThread();
            // Waits at most 2 s and then returns even if the thread is still running; masters and
            // machines are left as they are.
            if (thTts != null) thTts.Join(2000);
            if (logSys.fl_consol)
                Console.Out.WriteLine(logSys.letDate() + vocab[DefConst.loc, 1]);
        }
        /// <summary>
        /// Writes the parameter file, then tells the user the save has ended
        /// </summary>
        public void actSave()
        {
            // A failed save is written to the log with its path; endSave is called either way.
            if (!A_parm.saveParm(vPathFile))
                logSys.writelog(vocab[DefConst.loc, 9] + " " + vPathFile);
            ttsUSR.endSave();
        }

        /// <summary>
        /// Dispatch thread: hands queued frames to the user and reports master and slave changes
        /// </summary>
        private class WorkerTts
        {
            public bool end_thr = true;
            private Ttsman man;
            private int thrTime;
            private int tick = 0;

            public WorkerTts(Ttsman eman, int ethrTime)
            {
                man = eman;
                // A non-positive period falls back to 100 ms.
                thrTime = (ethrTime > 0) ? ethrTime : 100;
            }
            public void runTts()
            {
                // The user's handlers reach the engine through strTTS, which holds it only once
                // the constructor has returned.
                while (end_thr && man.strTTS.getTtsManInst() != man)
                    Thread.Sleep(thrTime);
                // The queue is drained completely before states are checked, so a steady stream of
                // frames delays checkState.
                while (end_thr)
                {
                    while (end_thr && !hBufMast.isEmpty())
                    {
                        try
                        {
                            // A queued object that is not a Strframe throws here and is reported
                            // as a frame error; a null one is ignored by dispatch.
                            man.dispatch((Strframe)hBufMast.ReadBuf());
                        }
                        catch (Exception e)
                        {
                            if (man.logSys.fl_consol)
                                Console.Out.WriteLine(man.logSys.letDate() + vocab[DefConst.loc, 11] + " " + e.Message);
                        }
                    }
                    try
                    {
                        // With thrTime 100, retry is true on every 100th pass, about every 10 s of
                        // sleep; time spent on frames is not counted.
                        man.checkState(++tick * thrTime >= 10000);
                    }
                    catch (Exception) { }
                    if (tick * thrTime >= 10000) tick = 0;
                    Thread.Sleep(thrTime);
                }
            }
        }

        private void dispatch(Strframe fr)
        {
            if (fr == null) return;
            // "MACHINE_" has 8 characters, so "MACHINE_PRESS" looks up type "PRESS"; a frame of an
            // unknown type is dropped.
            if (fr.NAMEm.StartsWith("MACHINE_"))
            {
                Machine<StructMachine, object> m = getMachine(fr.NAMEm.Substring(8));
                if (m != null) ttsUSR.mframe(m, fr);
                return;
            }
            for (int i = 0; i < DefConst.n_mast; i++)
            {
                Master ms = IPTTS[i];
                // The frame goes to the first active master whose address equals NAMEm; a frame
                // matching none is dropped.
                if (ms == null || !actM[i] || !fr.NAMEm.Equals(ms.Amast)) continue;
                // The first two characters give the slave ("1:" is 26), and the third gives the
                // unit as a hexad index, or -1. A frame shorter than 3 characters throws, and the
                // worker reports it.
                int isl = hexaduf(fr.Frame.Substring(0, 2));
                int ish = hexad.IndexOf(fr.Frame[2]);
                // The answer to the start command: the slaves are configured.
                if (fr.Frame.StartsWith("???21"))
                    confSlaves(ms);
                // Called after confSlaves, so endConf/failConf reach the user before the start
                // answer itself.
                ttsUSR.h_frame(ms, isl, ish, fr, this);
                return;
            }
        }

        private void confSlaves(Master ms)
        {
            for (int j = 0; j < DefConst.n_slave; j++)
            {
                Slave s = ms.TTS[j];
                if (s == null) continue;
                // The result of confSlave chooses which user callback runs for that slave.
                if (s.confSlave())
                    ttsUSR.endConf(ms, j);
                else
                    ttsUSR.failConf(ms, j);
            }
        }

        /// <summary>
        /// Reports each master and slave whose state changed; every 10 s a failed master that
        /// is still active is connected again
        /// </summary>
        private void checkState(bool retry)
        {
            for (int i = 0; i < DefConst.n_mast; i++)
            {
                Master ms = IPTTS[i];
                if (ms == null) continue;
                int st = getStateMaster(i);
                // Only crossings into or out of 0 are reported; a change between 1 and 2 is not.
                if ((st == 0) != (preSTS[i] == 0))
                    ttsUSR.isMasterOnline(ms, st == 0);
                preSTS[i] = st;
                for (int j = 0; j < DefConst.n_slave; j++)
                {
                    if (ms.TTS[j] == null) continue;
                    int sts = getStateSlave(i, j);
                    if ((sts == 0) != (preSTSslv[i, j] == 0))
                        ttsUSR.isSlaveOnline(ms, j, sts == 0);
                    preSTSslv[i, j] = sts;
                }
                // Only masters that are still active and have failed (2) are rebuilt, from the
                // current store and with their saved session.
                if (retry && actM[i] && ms.STS == 2)
                    actMaster(i, sesM[i]);
            }
        }
        #endregion
    }
}
