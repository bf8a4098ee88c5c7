/*
 * Runs StrTTS against the IF30xTerminal process, which is started through mono and driven through
 * its stdin and stdout. `startStub` launches it and collects each line it prints into `output`,
 * keyed by process id. `waitFor` and `waitEvent` poll, either for terminal output or for events
 * from the COM queue. `confMaster` builds a one-master configuration with a single slave of 16
 * units, at a given port. The tests cover the master connecting, frames moving both ways, the VAC
 * and VSC handlers, hex conversion, saving and reloading parameters, thread state and StrTTS's
 * mask and list helpers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using solvaZa;
using solvaZa.userTTS;
using Xunit;

namespace tests
{
    /// <summary>
    /// The engine against the IF30x terminal stand-in, started as the program starts it
    /// </summary>
    public class EngineTest
    {
        /// <summary>
        /// Configuration with master 1 (address A, port G) and its slave 1 with 16 units
        /// </summary>
        public static string confMaster(int port)
        {
            // The master type defaults to IF304.
            return confMaster(port, "IF304");
        }
        public static string confMaster(int port, string type)
        {
            // Sixteen units, tipHwo 0 to 15, with empty parameter and check lists.
            string hwo = "";
            for (int k = 0; k < 16; k++)
                hwo += "<Hwo tipHwo=\"" + k + "\" existHwo=\"1\" confHwo=\"0\" lockHwo=\"0\" setupHwo=\"0\" setupStr=\"\"><parmHwo /><checkHwo /></Hwo>";
            // parmMast gets 18 entries: the address first, empty entries, the port seventh, then
            // empties apart from two loopback addresses.
            string parm = "<obj str=\"127.0.0.1\" />";
            for (int k = 1; k < 6; k++) parm += "<obj str=\"\" />";
            parm += "<obj str=\"" + port + "\" />";
            // L and R: the addresses that turn on the VAC and VSC handlers of an M30
            for (int k = 7; k < 18; k++) parm += "<obj str=\"" + (k == 11 || k == 17 ? "127.000.000.001" : "") + "\" />";
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Configurazioni>" +
                "<Master add=\"1\" position=\"0\" application=\"0\" type=\"" + type + "\" desc=\"banco\" confM=\"1\" logM=\"0\"><parmMast>" + parm +
                "</parmMast><slaveA><Slave add=\"1\" position=\"0\" application=\"0\" type=\"S00\" desc=\"s1\"><hwoA>" + hwo +
                "</hwoA></Slave></slaveA></Master></Configurazioni>";
        }

        public static Process startStub(string name, string args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".exe");
            // The executable path is quoted so that a base directory containing spaces still
            // reaches mono as a single argument.
            ProcessStartInfo pi = new ProcessStartInfo("mono", "\"" + exe + "\" " + args);
            pi.UseShellExecute = false;
            pi.RedirectStandardInput = true;
            pi.RedirectStandardOutput = true;
            Process p = Process.Start(pi);
            // Lines arrive on a reader thread. Each is appended, followed by "\n", to this
            // process's entry under a lock on the process, which `outOf` takes as well.
            p.OutputDataReceived += (s, e) => { lock (p) { output[p.Id] = (output.ContainsKey(p.Id) ? output[p.Id] : "") + e.Data + "\n"; } };
            p.BeginOutputReadLine();
            return p;
        }
        /// <summary>
        /// Shared by every stub process and indexed by process id. Entries are never removed.
        /// </summary>
        public static System.Collections.Generic.Dictionary<int, string> output = new System.Collections.Generic.Dictionary<int, string>();
        /// <summary>
        /// Gives "" until the process prints its first line.
        /// </summary>
        public static string outOf(Process p) { lock (p) { return output.ContainsKey(p.Id) ? output[p.Id] : ""; } }

        /// <summary>
        /// Unlike ConfigTest.waitFor, this returns the result and leaves the assertion to the
        /// caller. It makes up to 300 checks, 100 ms apart.
        /// </summary>
        public static bool waitFor(Func<bool> cond)
        {
            for (int i = 0; i < 300; i++)
            {
                if (cond()) return true;
                Thread.Sleep(100);
            }
            return false;
        }

        /// <summary>
        /// Drains the queue until it finds an event of the given name. Any other events drained on
        /// the way are discarded. Gives null if the name never arrives within the wait.
        /// </summary>
        private static EvStrTTS waitEvent(StrTTS tts, string ev)
        {
            EvStrTTS found = null;
            waitFor(() =>
            {
                EvStrTTS e;
                while ((e = tts.readQueCOM()) != null)
                    if (e.evTTS == ev) { found = e; return true; }
                return false;
            });
            return found;
        }

        [Fact]
        public void MasterConnectsFramesReachHandlersAndUnitsSend()
        {
            using (new TestDir())
            {
                // The start exchange runs on port 99 only.
                int port = 99;
                File.WriteAllText("confObjectTTS.xml", confMaster(port, "M30"));
                // The terminal starts first, and the test waits for its banner so the engine finds
                // it listening when `initialize` connects.
                Process term = startStub("IF30xTerminal", "127.0.0.1 " + port);
                StrTTS tts = new StrTTS();
                try
                {
                    Assert.True(waitFor(() => outOf(term).Contains("IF30x terminal")));
                    tts.setFl_extpar(true);
                    tts.setFl_COM(true);
                    tts.initialize();
                    Ttsman man = tts.getTtsManInst();
                    EvStrTTS on = waitEvent(tts, "isMasterOnline");
                    Assert.True(on != null && on.conn);
                    // A master state of 0 goes with the online event. After `deactMaster`, both
                    // turn to offline, with state 1.
                    Assert.Equal(0, man.getStateMaster(1));
                    // The terminal logs each frame it gets as "received …". The slave state is
                    // checked only after this frame has arrived.
                    Assert.True(waitFor(() => outOf(term).Contains("received ???20")));
                    Assert.True(waitFor(() => man.getStateSlave(1, 1) == 0));

                    // A line written to the terminal's stdin reaches the engine as a BARCOD event
                    // for slave 1, unit 1, with the frame text unchanged.
                    term.StandardInput.WriteLine("011012345");
                    EvStrTTS bar = waitEvent(tts, "BARCOD");
                    Assert.NotNull(bar);
                    Assert.Equal(1, bar.isl);
                    Assert.Equal(1, bar.ish);
                    Assert.Equal("011012345", bar.frame);

                    // Text sent to unit 3 of slave 1 must show up in the terminal's received log.
                    man.IPTTS[1].getTTS(1).getlunit(3).s_dat("HELLO");
                    Assert.True(waitFor(() => outOf(term).Contains("received 0130HELLO")));

                    Master m = man.IPTTS[1];
                    // VAC 0 sends a frame, and each reply line written to the terminal comes back
                    // as a VAC event whose adVC is taken from that line: "00" and then "01".
                    m.getVAC(0).s_dat("00", "ABC");
                    Assert.True(waitFor(() => outOf(term).Contains("received ??0000ABC")));
                    term.StandardInput.WriteLine("??0000REPLY");
                    EvStrTTS vac = waitEvent(tts, "VAC");
                    Assert.True(vac != null && vac.adVC == "00");
                    term.StandardInput.WriteLine("??0001");
                    vac = waitEvent(tts, "VAC");
                    Assert.True(vac != null && vac.adVC == "01");
                    // The list holds a single short. `convFromHex` gives back a value of the type
                    // of the sample it is passed, as the short 258 and the double -2.5 round trips
                    // below check.
                    System.Collections.ArrayList vin = new System.Collections.ArrayList { (short)0 };
                    Assert.StartsWith("??0024R", m.getVSC(0).vscRead("24", 1, 2, 3, vin));
                    Assert.True(waitFor(() => outOf(term).Contains("received ??0024R")));
                    Assert.Equal((short)258, m.convFromHex(vin, m.convToHex((short)258))[0]);
                    // −5 as a long becomes its 16-digit two's complement. −2.5 becomes its IEEE
                    // 754 double bits: sign 1, exponent 0x400 and fraction 0x4000000000000, which
                    // gives C004000000000000.
                    Assert.Equal("FFFFFFFFFFFFFFFB", m.convToHex(-5L));
                    Assert.Equal("C004000000000000", m.convToHex(-2.5));
                    Assert.Equal(-2.5, m.convFromHex(new System.Collections.ArrayList { 0.0 }, m.convToHex(-2.5))[0]);

                    man.deactMaster(1);
                    EvStrTTS off = waitEvent(tts, "isMasterOnline");
                    Assert.True(off != null && !off.conn);
                    Assert.Equal(1, man.getStateMaster(1));
                }
                finally
                {
                    // The engine is stopped before the terminal process is killed.
                    tts.globalKiller();
                    term.Kill();
                }
            }
        }

        [Fact]
        public void ParametersSaveAndReloadAndThreadState()
        {
            using (new TestDir())
            {
                // Nothing listens on the free port, so the engine starts without a terminal and
                // only parameters and thread state are tested.
                File.WriteAllText("confObjectTTS.xml", confMaster(TestDir.freePort()));
                StrTTS tts = new StrTTS();
                tts.setFl_extpar(true);
                tts.setFl_consol(false);
                tts.initialize();
                Ttsman man = tts.getTtsManInst();
                BuildParm bp = tts.getParmBuild();
                // "A" must read back the first parmMast entry, both through BuildParm and through
                // Ttsman.
                Assert.Equal("127.0.0.1", bp.getParmMaster(1, "A"));
                Assert.Equal("127.0.0.1", man.getParmMaster(1, "A"));
                Assert.Equal("IF304", bp.getTypeMaster(1));
                Assert.Equal("S00", bp.getTypeSlave(1, 1));
                bp.setParmSlave(1, 1, 7, "D", "0", true);
                // The stored mask reads back as its type, then "|", then the text.
                bp.setMask(5, "F", "\u000fNAME\u0016A1");
                Assert.Equal("F|\u000fNAME\u0016A1", bp.getMask(5));
                Assert.Equal("0", man.getParmSlave(1, 1, 7, "D"));
                // `actSave` writes the parameter file that the second engine loads once
                // confObjectTTS.xml is deleted.
                man.actSave();
                Assert.Equal(0, man.getStateTtsman());
                // `stopThread` reaches state 1 only after a delay, so it is polled.
                // `startThread(100)` gives state 0 straight away, and `globalKiller` gives 1
                // again.
                man.stopThread();
                Assert.True(waitFor(() => man.getStateTtsman() == 1));
                man.startThread(100);
                Assert.Equal(0, man.getStateTtsman());
                tts.globalKiller();
                Assert.Equal(1, man.getStateTtsman());

                // a new start from the parameter file alone
                File.Delete("confObjectTTS.xml");
                StrTTS tts2 = new StrTTS();
                tts2.setFl_consol(false);
                // Without extpar, this start reads the parameter file saved above, so the
                // description, slave parameter D and mask 5 must all survive the save.
                tts2.initialize();
                try
                {
                    BuildParm bp2 = tts2.getParmBuild();
                    Assert.Equal("127.0.0.1", bp2.getParmMaster(1, "A"));
                    Assert.Equal("banco", bp2.getDescMaster(1));
                    Assert.Equal("0", bp2.getParmSlave(1, 1, 7, "D"));
                    Assert.Equal("F|\u000fNAME\u0016A1", bp2.getMask(5));
                    Assert.Equal("\u000fNAME\u0016A1", tts2.getTtsManInst().CmaskF[5]);
                    // two-digit year when slave parameter D of the clock unit is "0"
                    DateTime now = DateTime.Now;
                    // With slave parameter D set to "0", the date is 14 characters long and holds
                    // a two-digit year at offset 6.
                    string date = tts2.setDate(1, 1);
                    Assert.Equal(14, date.Length);
                    Assert.Equal(now.ToString("yy"), date.Substring(6, 2));
                }
                finally
                {
                    tts2.globalKiller();
                }
            }
        }

        [Fact]
        public void UserFacadeMasksQueuesAndVocabulary()
        {
            using (new TestDir())
            {
                StrTTS tts = new StrTTS();
                string mask = "\u000fNAME\u0016A1\u001b0010";
                // The leading "x" does not appear in the result, and the list ends with an empty
                // part.
                Assert.Equal(new System.Collections.ArrayList { "AB", "12", "CD", "" }, tts.ExstactDisplay("xAB\u001012\u000eCD"));
                Assert.Equal("\u000fNXYE\u0019A1\u001b0010", tts.SetDesc("\u000fNAME\u0019A1\u001b0010", "XY", 0, 1));
                Assert.Equal("\u000fNXYE\u0016A1\u001b0010", tts.SetDesc(mask, "XY", 0, 1));
                // Only the first value of the list, "v", is inserted into the mask.
                Assert.Equal("\u000fNAME\u0016A1\u0017v\u001b0010", tts.SetVal(mask, new System.Collections.ArrayList { "v", "w" }));
                Assert.Equal("\u000fNAME\u0016A1\u001b0A10", tts.SetOption(mask, 0, 10));
                System.Collections.ArrayList a = tts.buildAList();
                tts.addElem(a, "x", "String");
                // After one add and one insert at index 0 the size is still 1, with a short 5 at
                // index 0, so the insert replaces the element.
                tts.insertElem(0, a, 5, "Short");
                Assert.Equal((short)5, tts.getElem(0, a));
                Assert.Equal(1, tts.getSize(a));

                File.WriteAllText("dictSdkTTS.xml", "<TTS><TTSMAN itemT0=\"Avvio\" /></TTS>");
                // `Ttsman.vocab` is static, so the value is saved here and put back after VocConf
                // loads the test dictionary, so that other tests see the original.
                string old = Ttsman.vocab[0, 0];
                new VocConf();
                Assert.Equal("Avvio", Ttsman.vocab[0, 0]);
                Ttsman.vocab[0, 0] = old;
            }
        }
    }
}
