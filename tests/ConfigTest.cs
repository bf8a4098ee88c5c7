/*
 * Tests how StrTTS loads its configuration and publishes its state. Each fact writes the input
 * files into a `using (new TestDir())` scope, starts an engine through `start`, checks what
 * `getTtsManInst()` or `getAllConf()` returns, and stops the engine in a `finally`. `conf` builds
 * the confObjectTTS.xml text, and its `desc` and `mach` arguments each land in two places so that
 * linked entries stay tied together. `licence` sets the static lite flag and the TestDir licence
 * together, before any engine that needs them is built. `waitFor` and `read` poll the state files
 * the engine rewrites, and tolerate a file that is half written or missing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using solvaZa;
using solvaZa.machine;
using solvaZa.objectTTS;
using solvaZa.objectTTS.OPC;
using solvaZa.objectTTS.StructDat;
using solvaZa.objectTTS.VAC;
using solvaZa.userTTS;
using SYRONIX;
using Xunit;

namespace tests
{
    /// <summary>
    /// Each fact builds its own engine from files it writes itself, so no engine state carries from
    /// one fact to the next except the static licence and lite flags.
    /// </summary>
    public class ConfigTest
    {
        // A master (IP 127.0.0.74, port 99) with one slave, a mask, an OPC UA machine with its table
        // and the host entries, in the layout of confObjectTTS.xml.
        internal static string conf(string desc, string mach, string eUrl, string hostCon, string webDir)
        {
            // `desc` fills both the master's desc and mask 3's text, and `mach` fills both the
            // machine type and the TabOPC typeMach, which binds the OPC table to that machine. For
            // example, conf("press line", "M1", ...) makes `CmaskF[3]` and `p4_letd(1)` both read
            // "press line", and makes `getTabOPC("M1")` hold the BarcodeIn field. `eUrl`,
            // `hostCon` and `webDir` go into single attributes, and every other value is fixed.
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Configurazioni>\n" +
                "<Master add=\"1\" position=\"0\" application=\"0\" type=\"IF304\" desc=\"" + desc + "\" confM=\"0\" logM=\"0\">" +
                "<parmMast><obj str=\"127.000.000.074\" /></parmMast><slaveA>" +
                "<Slave add=\"2\" position=\"0\" application=\"0\" type=\"S01\" desc=\"badge\"><hwoA>" +
                "<Hwo tipHwo=\"RS232\" existHwo=\"1\" confHwo=\"0\" lockHwo=\"0\" setupHwo=\"0\" setupStr=\"\">" +
                "<parmHwo><obj str=\"9600\" /></parmHwo><checkHwo><obj str=\"1\" /></checkHwo></Hwo></hwoA></Slave></slaveA></Master>\n" +
                "<Mask nmask=\"3\" type=\"DISP\" mask=\"" + desc + "\" />\n" +
                "<Machine type=\"" + mach + "\" desc=\"board\" typeCon=\"OPC_client UA\" eUrl=\"" + eUrl + "\" tabFile=\"\" user=\"\" " +
                "password=\"\" add=\"\" vc=\"\" position=\"0\" cadenza=\"1|SEC\" log=\"0\" />\n" +
                "<Host hostCon=\"" + hostCon + "\" />\n<HostVAC ipMaster=\"127.0.0.74\" portVAC=\"1500\" />\n" +
                "<HostWEB workingDir=\"" + webDir + "\" phpDir=\"/usr/bin\" classHandler=\"\" localHost=\"127.0.0.1\" portHTTP=\"8090\" />\n" +
                "<TabOPC typeMach=\"" + mach + "\"><tabOPC><FieldOPC row=\"1\" item=\"ns=3;s=Slave.BarcodePort.BarcodeIn\" " +
                "varType=\"String\" access=\"Read\" comment=\"barcode\" /></tabOPC></TabOPC>\n</Configurazioni>\n";
        }

        internal static StrTTS start(StrTTS s, bool extpar)
        {
            // The flag is set before `initialize`, which performs the load. The facts pass true
            // when they load confObjectTTS.xml and false when they load ttsparm.txt or a file set
            // with `setVConfigFile`.
            s.setFl_extpar(extpar);
            s.initialize();
            // Returns the same instance, so a call can chain on, as in `start(s,
            // false).getTtsManInst()`.
            return s;
        }

        // The licensed state, set from the test (lite mode keeps the flag when SignalState is built)
        internal static void licence(bool on)
        {
            // Both flags are set together so the engine's static lite flag and the test
            // directory's licence never disagree while an engine runs.
            StrTTS.setLite(on);
            TestDir.licence(on);
        }

        internal static void waitFor(Func<bool> cond, string what)
        {
            // the condition is taken once a pass: a file being rewritten may pass once and fail the next read
            bool ok = cond();
            // Polls at 100 ms, up to 300 more times, which is about 30 s after the first check.
            // The loop stops at the first pass, so a condition that is already true costs no
            // sleep.
            for (int i = 0; i < 300 && !ok; i++) { Thread.Sleep(100); ok = cond(); }
            // Unlike EngineTest.waitFor, this helper asserts by itself, and the `what` text names
            // the file or state that never arrived.
            Assert.True(ok, what);
        }

        // The state files are rewritten every second: read them shared ("" or a part while one is being written)
        internal static string read(string file)
        {
            try
            {
                // FileShare.ReadWrite | Delete lets the open succeed while the engine holds the
                // file for writing or replaces it. A missing file raises FileNotFoundException,
                // which is an IOException, so it also gives "" and the caller just polls again.
                using (FileStream f = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    return new StreamReader(f).ReadToEnd();
            }
            catch (IOException) { return ""; }
        }

        /// <summary>
        /// Two starts in separate directories. The second must show only its own values, which
        /// proves nothing from the first load is kept in static state.
        /// </summary>
        [Fact]
        public void InitializeLoadsConfObjectAndASecondFileGivesASecondResult()
        {
            using (new TestDir())
            {
                File.WriteAllText("confObjectTTS.xml", conf("press line", "M1", "opc.tcp://127.0.0.1:1", "TTS_VAC", "web"));
                StrTTS s = start(new StrTTS(), true);
                try
                {
                    Ttsman man = s.getTtsManInst();
                    Assert.Equal("press line", s.listObject[0].desc);
                    // `p4_letd(1)` must give back master 1's desc and `p5_conv(1, 2)` slave 2's
                    // type, both read from the Master element that `conf` wrote.
                    Assert.Equal("press line", man.A_parm.p4_letd(1));
                    Assert.Equal("S01", man.A_parm.p5_conv(1, 2));
                    Assert.NotNull(man.IPTTS[1]);
                    // Masks are indexed by their nmask attribute, so mask 3 is read at
                    // `CmaskF[3]`.
                    Assert.Equal("press line", man.CmaskF[3]);
                    Assert.Equal("M1", man.maCHine[0].type);
                    Assert.NotNull(man.getMachine("M1"));
                    // The OPC table comes back as an untyped list, so its first entry is cast to
                    // FieldOPC to read the item string from the TabOPC row.
                    Assert.Equal("ns=3;s=Slave.BarcodePort.BarcodeIn", ((FieldOPC)man.getTabOPC("M1")[0]).item);
                    Assert.Equal("TTS_VAC", s.hostCon);
                    Assert.Equal("1500", s.structIniVAC.portVAC);
                    Assert.Equal("web", s.structIniWebServer.workingDir);
                }
                finally { s.globalKiller(); }
            }
            // Different desc, machine type and hostCon, with an empty web working directory.
            using (new TestDir())
            {
                File.WriteAllText("confObjectTTS.xml", conf("paint shop", "M2", "opc.tcp://127.0.0.1:1", "DB_Connection", ""));
                StrTTS s = start(new StrTTS(), true);
                try
                {
                    Ttsman man = s.getTtsManInst();
                    Assert.Equal("paint shop", man.A_parm.p4_letd(1));
                    Assert.Equal("paint shop", man.CmaskF[3]);
                    // `Assert.Single` proves the machine list holds only M2, with no M1 left from
                    // the first start.
                    Assert.Equal("M2", Assert.Single(man.maCHine).type);
                    // For a machine type that is not configured, `getTabOPC` is expected to give
                    // an empty list, not null.
                    Assert.Empty(man.getTabOPC("M1"));
                    Assert.Equal("DB_Connection", s.hostCon);
                }
                finally { s.globalKiller(); }
            }
        }

        [Fact]
        public void InitializeLoadsTtsparmAndTheConfiguredFile()
        {
            using (new TestDir())
            {
                // Two masters, 1 and 3, each with T, D and P records. Master 1 also has slave 2
                // and three U records, whose fields are read back below from hwoA entries 4, 8 and
                // 10.
                File.WriteAllText("ttsparm.txt", "M;1;T;3\nM;1;D;press line\nM;1;P;0;127.000.000.074\nS;1;2;T;1\nM;3;T;3\nM;3;D;dock\nM;3;P;0;127.000.000.001\n" +
                    "U;1;2;4;S;0;AD1D3E\nU;1;2;8;S;0;BF2F8\nU;1;2;10;S;0;A2A11B\n");
                // CRLF line ends, so the byte-for-byte comparison after the second load also
                // proves the copy does not rewrite line endings.
                File.WriteAllText("second.txt", "M;4;T;3\r\nM;4;D;paint shop\r\nM;4;P;0;127.000.000.074\r\n");
                // false selects the text parameter file instead of confObjectTTS.xml.
                StrTTS s = start(new StrTTS(), false);
                Ttsman man = s.getTtsManInst();
                // The engine is stopped before the checks, and the Ttsman taken from it stays
                // readable afterwards.
                s.globalKiller();
                Assert.Equal("press line", man.A_parm.p4_letd(1));
                Assert.Equal("S01", man.A_parm.p5_conv(1, 2));
                Assert.NotNull(man.IPTTS[1]);
                // the masters, with their slaves, are listed for the web bundle as from the database
                Assert.Equal(new List<string> { "press line", "dock" }, s.listObject.ConvertAll(m => m.desc));
                Assert.Equal("S01", ((StructSlave)Assert.Single(s.listObject[0].slaveA)).type);
                // the enabled letters: a channel mask after disabled parameters, a letter after a mask, channels 10 to 12
                ArrayList hwo = ((StructSlave)s.listObject[0].slaveA[0]).hwoA;
                // `GetRange` takes only the leading checkHwo entries, joined by spaces, so a
                // single string comparison covers several entries at once.
                Assert.Equal("1 0 0 1010 1 0", string.Join(" ", ((StructHwo)hwo[4]).checkHwo.GetRange(0, 6).ToArray()));
                Assert.Equal("0 1 0 0 0 01000001 0", string.Join(" ", ((StructHwo)hwo[8]).checkHwo.GetRange(0, 7).ToArray()));
                Assert.Equal("010000000010 1 0", string.Join(" ", ((StructHwo)hwo[10]).checkHwo.GetRange(0, 3).ToArray()));

                // A fresh engine is told to use second.txt. It is expected to copy that file over
                // ttsparm.txt and to load only master 4.
                s = new StrTTS();
                s.setVConfigFile("second.txt");
                man = start(s, false).getTtsManInst();
                s.globalKiller();
                // the configured file is copied as it is
                Assert.Equal(File.ReadAllBytes("second.txt"), File.ReadAllBytes("ttsparm.txt"));
                Assert.Equal("paint shop", man.A_parm.p4_letd(4));
                Assert.NotNull(man.IPTTS[4]);
                // Master 1 from the earlier ttsparm.txt is gone, so the load replaces the masters
                // and does not merge them.
                Assert.Null(man.IPTTS[1]);
            }
        }

        /// <summary>
        /// Round trip through `getAllConf` and `setAllConf`. The list's slots are 0 masters, 1
        /// masks, 2 machines, 3 host settings (the hostCon string first, then StructIniVAC) and 4
        /// the OPC tables as a List&lt;BundOPC&gt;.
        /// </summary>
        [Fact]
        public void SetAllConfWritesConfObjectAndGetAllConfReadsTheSameValues()
        {
            using (new TestDir())
            {
                File.WriteAllText("confObjectTTS.xml", conf("press line", "M1", "opc.tcp://127.0.0.1:1", "TTS_VAC", ""));
                StrTTS s = start(new StrTTS(), true);
                try
                {
                    // The changes below are made on the returned objects and then written back
                    // whole with `setAllConf`.
                    ArrayList c = s.getAllConf();
                    StructMaster m = (StructMaster)((ArrayList)c[0])[0];
                    m.desc = "paint shop";
                    ((StructHwo)((StructSlave)m.slaveA[0]).hwoA[0]).parmHwo[0] = "19200";
                    StructMachine sm = new StructMachine();
                    sm.type = "M2";
                    sm.eUrl = "opc.tcp://127.0.0.2:4840";
                    ((ArrayList)c[2]).Insert(0, sm);
                    ((ArrayList)c[3])[0] = "DB_Connection";
                    s.setAllConf(c);

                    // Reading again after the write shows what was stored, not the objects edited
                    // in memory.
                    c = s.getAllConf();
                    // `Assert.Single` proves the write did not duplicate the master.
                    m = (StructMaster)Assert.Single((ArrayList)c[0]);
                    Assert.Equal("paint shop", m.desc);
                    // An untouched value, the master address from `conf`, must survive the rewrite
                    // unchanged.
                    Assert.Equal("127.000.000.074", m.parmMast[0]);
                    StructHwo h = (StructHwo)((StructSlave)m.slaveA[0]).hwoA[0];
                    Assert.Equal("19200", h.parmHwo[0]);
                    Assert.Equal("1", h.checkHwo[0]);
                    Assert.Equal("press line", ((StructMask)((ArrayList)c[1])[0]).mask);
                    Assert.Equal(new[] { "M2", "M1" }, new[] { ((StructMachine)((ArrayList)c[2])[0]).type, ((StructMachine)((ArrayList)c[2])[1]).type });
                    Assert.Equal("DB_Connection", ((ArrayList)c[3])[0]);
                    Assert.Equal("1500", ((StructIniVAC)((ArrayList)c[3])[1]).portVAC);
                    Assert.Equal("barcode", ((FieldOPC)((List<BundOPC>)c[4])[0].tabOPC[0]).comment);
                    // the panel reads the board's address from the rewritten file
                    Assert.Equal("opc.tcp://127.0.0.2:4840", new ConfIP().getIp());
                }
                finally { s.globalKiller(); }
            }
        }

        /// <summary>
        /// Records each `conn` value instead of running the base behaviour. The list is locked both
        /// here and where the test reads it.
        /// </summary>
        private class OnlineTTS : StrTTS
        {
            public List<bool> online = new List<bool>();

            public override void isMachineOnline(Machine<StructMachine, object> mach, bool conn)
            {
                lock (online) online.Add(conn);
            }
        }

        /// <summary>
        /// The state files and the `isMachineOnline` calls are checked against a real OPC device
        /// process on a free port, started and killed during the test.
        /// </summary>
        [Fact]
        public void StateFilesFollowMasterMachineAndHostAndMachineChangesFireIsMachineOnline()
        {
            using (new TestDir())
            {
                // The free port becomes part of the machine's eUrl, and the device process started
                // later listens on it.
                int port = TestDir.freePort();
                File.WriteAllText("confObjectTTS.xml", conf("press line", "M1", "opc.tcp://127.0.0.1:" + port, "TTS_VAC", ""));
                licence(true);
                // an unreadable state file, or a missing machine file, gives the default states and takes new ones
                File.WriteAllText("stateObjectTTS.xml", "<Configurazioni>");
                // A standalone CommState is checked first. With a missing file `readDocument`
                // gives false, and with an unreadable one `sendState` gives the default of 4 for a
                // master/slave and 2 for a machine.
                CommState cs = new CommState(false, null);
                Assert.False(cs.readDocument("absent.xml"));
                Assert.Equal(4, cs.sendState(true, 1, 1));
                File.WriteAllText("stateObjectTTS.xml", "<Configurazioni>");
                // After a state is stored for master 1, slave 2, the next read gives 0 back, even
                // though the file was unreadable before.
                cs.receiveState(1, 2, 0);
                Assert.Equal(0, cs.sendState(false, 1, 2));
                Assert.Equal(2, cs.sendStateMach("M1"));
                File.Delete("stateMachine.xml");
                cs.receiveStateMach("M1", 0);
                Assert.Equal(0, cs.sendStateMach("M1"));
                // Both state files are removed so the engine must create them, which is checked
                // once its signal file shows state 1.
                File.Delete("stateObjectTTS.xml");
                File.Delete("stateMachine.xml");
                OnlineTTS s = new OnlineTTS();
                Process dev = null;
                try
                {
                    start(s, true);
                    waitFor(() => read("signalObjectTTS.xml").Contains("<SignalTTS state=\"1\" />"), "signalObjectTTS.xml");
                    Assert.True(File.Exists("stateObjectTTS.xml") && File.Exists("stateMachine.xml"));

                    // The device runs under mono from the test binaries' folder, with the loopback
                    // address and the machine's port as arguments. Redirecting stdin keeps its
                    // input attached to the test.
                    dev = Process.Start(new ProcessStartInfo("mono", "IF304Device.exe 127.0.0.1 " + port)
                    { WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory, UseShellExecute = false, RedirectStandardInput = true });
                    // In stateMachine.xml, state 0 is expected while the device answers and 1
                    // after it is killed.
                    waitFor(() => read("stateMachine.xml").Contains("<StateMachine type=\"M1\" state=\"0\" />"), "machine online in stateMachine.xml");
                    dev.Kill();
                    waitFor(() => read("stateMachine.xml").Contains("<StateMachine type=\"M1\" state=\"1\" />"), "machine offline in stateMachine.xml");
                    // Only the first and last recorded calls are checked, online then offline. Any
                    // calls in between are ignored.
                    lock (s.online) Assert.Equal(new[] { true, false }, new[] { s.online[0], s.online[s.online.Count - 1] });

                    waitFor(() => read("stateObjectTTS.xml").Contains("<StateTTS imast=\"1\" islv=\"1\" state="), "master in stateObjectTTS.xml");
                    // The host state must match `HostVAC.stateVac` and the alive counter must have
                    // moved past 1, which shows the signal file is still being rewritten.
                    waitFor(() => read("signalObjectTTS.xml").Contains("<HostState state=\"" + HostVAC.stateVac + "\" />")
                        && !read("signalObjectTTS.xml").Contains("<AliveTTS count=\"1\" />"), "host state and alive count");
                }
                finally
                {
                    // The device is normally killed in the body, so it is killed here only if an
                    // assertion failed before that.
                    if (dev != null && !dev.HasExited) dev.Kill();
                    WebTest.stopWeb(s);
                }
            }
        }

        [Fact]
        public void WithoutPassOrWithAWrongOneTheLicenceStaysOffAndTheKeyIsShown()
        {
            using (new TestDir())
            {
                // A synchronized writer captures console output written from any thread. The
                // original writer comes back in the `finally`.
                TextWriter old = Console.Out;
                StringWriter con = new StringWriter();
                Console.SetOut(TextWriter.Synchronized(con));
                try
                {
                    // Building a SignalState without pass.txt leaves the flag off and makes the
                    // key available.
                    new SignalState();
                    Assert.False(SignalState.isFlsecur());
                    string key = SignalState.getKey();
                    // The key must be exactly 16 upper-case hexadecimal characters.
                    Assert.Matches("^[0-9A-F]{16}$", key);
                    // pass.txt carries the real key with a 32-character pass that the test expects
                    // to be rejected.
                    File.WriteAllText("pass.txt", "Key = " + key + "\nPass = " + new string('A', 32) + "\n");

                    // the web server is a gated part: it does not listen
                    int port = TestDir.freePort();
                    // serverHTTP.ini points the web server at a free port, so a refused TcpClient
                    // connection there shows nothing is listening.
                    File.WriteAllText("serverHTTP.ini", "port=" + port + "\n");
                    File.WriteAllText("confObjectTTS.xml", conf("press line", "M1", "opc.tcp://127.0.0.1:1", "TTS_VAC", "web"));
                    StrTTS s = start(new StrTTS(), true);
                    s.globalKiller();
                    Assert.False(SignalState.isFlsecur());
                    Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", port));
                    // The key is expected on the console, after "key = " in lower case, not in the
                    // "Key = " form of pass.txt.
                    Assert.Contains("key = " + key, con.ToString());
                }
                finally { Console.SetOut(old); }
            }
        }
    }
}
