/*
 * Tests start CNC, OPC, MTConnect, part-program and biometric machine types in the running engine
 * through the MachineFileTest helpers (mach, startMachines, frame, stop), and check the frames the
 * engine emits. Most machines read variable files that the test writes; others talk to stub
 * processes, to TcpListeners that the test answers itself, or to helper executables copied into
 * the working directory. frame waits for a frame containing a text and collects the frames it sees
 * in a list, which later assertions inspect. Writes, uploads, downloads and aborts go through
 * putMachine and delMachine on the engine's Ttsman, several of them on their own threads because
 * they block until the machine replies. A few private fields are read by reflection to know when
 * an upload is under way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using solvaZa.machine;
using solvaZa.objectTTS.DB;
using solvaZa.objectTTS.StructDat;
using solvaZa.userTTS;
using Xunit;
using static tests.MachineFileTest;

namespace tests
{
    /// <summary>
    /// CNC controllers and devices as machines of the running engine, against their stand-ins
    /// </summary>
    public class MachineCncTest
    {
        /// <summary>
        /// Builds the single-row write list that putMachine takes: row "1" with the given field
        /// name and value.
        /// </summary>
        private static List<FieldColumn> col(string name, string value)
        {
            FieldColumn c = new FieldColumn();
            c.row = "1";
            c.nameField = name;
            c.objField = value;
            return new List<FieldColumn> { c };
        }

        [Fact]
        public void FocasHeidenhainMitsubishiValuesBecomeRowsAndProgramsAreSent()
        {
            using (new TestDir())
            {
                // MACRO103 and COUNT301 are present in the file but must never show up as rows, so
                // the file also checks what the machine settings leave out.
                File.WriteAllText("focas_vars.txt", "MACRO100=12.5\nMACRO103=1\nDATA201=4\nCOUNT300=77\nCOUNT301=5\n");
                File.WriteAllText("heidenhain_vars.txt", "HEIFEED=300\nHEIRPM=5\n");
                File.WriteAllText("mitsubishi_vars.txt", "MITSPINDLE=1200\n");
                File.WriteAllText("prog.nc", "O100\nG0 X0\nM30\n");
                // The last three arguments are the machine names that startMachines waits for; the
                // machines themselves come from the concatenated mach entries.
                StrTTS tts = startMachines(mach("FC", "Focas_client", "127.0.0.1", "300:1|WORD", "", "100:102", "200:2|LONG") +
                    mach("HH", "Heidenhain_client", "", "", "TNC640", "HEIFEED,HEITOOL", "") +
                    mach("MI", "Mitsubishi_client", "127.0.0.1", "", "AUTO", "1", ""), "FC", "HH", "MI");
                try
                {
                    List<string> seen = new List<string>();
                    Assert.True(frame(tts, seen, "name = MACRO100 value = 12.5"));
                    Assert.True(frame(tts, seen, "name = DATA201 value = 4"));
                    Assert.True(frame(tts, seen, "name = COUNT300 value = 77"));
                    Assert.True(frame(tts, seen, "name = HEIFEED value = 300"));
                    Assert.True(frame(tts, seen, "name = MITSPINDLE value = 1200"));
                    // Checked only after the wanted rows have arrived, so these names had the same
                    // polling time to show up.
                    Assert.DoesNotContain(seen, f => f.Contains("MACRO101") || f.Contains("MACRO103") || f.Contains("COUNT301") || f.Contains("HEIRPM") || f.Contains("HEITOOL"));
                    solvaZa.Ttsman man = tts.getTtsManInst();
                    // Sending an existing program returns true and a file that does not exist
                    // returns false, while the machine stays in state 0.
                    Assert.True(man.getMachine("FC").putMachine("prog.nc", col("part", "7")));
                    Assert.False(man.getMachine("FC").putMachine("missing.nc", col("part", "7")));
                    // The Heidenhain machine takes the program with a value after the bar in one
                    // argument.
                    Assert.True(man.getMachine("HH").putMachine("prog.nc|100", col("part", "7")));
                    Assert.Equal(0, man.getStateMachine("FC"));
                }
                finally { stop(tts); }
            }
        }
    
        [Fact]
        public void MTConnectAgentAndAdapterItemsOfTheTableBecomeRows()
        {
            using (new TestDir())
            {
                File.WriteAllText("mtconnect.txt", "Xpos=12.5\nSpindle=800\n");
                int port = TestDir.freePort();
                System.Diagnostics.Process agent = EngineTest.startStub("MTConnectAgent", port.ToString());
                // Port 0 lets the system pick a free port, which is read back from LocalEndpoint
                // for the MD machine.
                TcpListener adapter = new TcpListener(IPAddress.Loopback, 0);
                adapter.Start();
                // The same one-row table is given to both machines, so only Xpos is expected as a
                // row from either.
                string table = "<FieldOPC row=\"1\" item=\"Xpos\" varType=\"String\" access=\"Read\" comment=\"\" />";
                StrTTS tts = null;
                try
                {
                    Assert.True(EngineTest.waitFor(() => EngineTest.outOf(agent).Contains("MTConnect agent on")));
                    tts = startMachines(mach("MA", "MTConnect_client", "127.0.0.1:" + port, "", "AUTO", "1", "") +
                        "<TabOPC typeMach=\"MA\"><tabOPC>" + table + "</tabOPC></TabOPC>" +
                        mach("MD", "MTConnect_client", "127.0.0.1:" + ((IPEndPoint)adapter.LocalEndpoint).Port, "", "AUTO", "0", "") +
                        "<TabOPC typeMach=\"MD\"><tabOPC>" + table + "</tabOPC></TabOPC>", "MA", "MD");
                    List<string> seen = new List<string>();
                    // ENDMTCONNECT is awaited first, so the frames collected by then hold the
                    // whole round of agent values.
                    Assert.True(frame(tts, seen, "name = varMTC value = ENDMTCONNECT"));
                    // The agent's Xpos value appears as a row, while Spindle, which is not in the
                    // table, never does.
                    Assert.Contains(seen, f => f.Contains("name = varMTC value = ") && f.EndsWith("|Xpos|Xpos|12.5"));
                    Assert.DoesNotContain(seen, f => f.Contains("Spindle"));
                    solvaZa.Ttsman man = tts.getTtsManInst();
                    // The state is awaited until it reads 0 and then checked every 100 ms for
                    // about 4 seconds, so it must stay 0 while polling goes on.
                    Assert.True(EngineTest.waitFor(() => man.getStateMachine("MA") == 0));
                    for (int i = 0; i < 40; i++, System.Threading.Thread.Sleep(100))
                        Assert.Equal(0, man.getStateMachine("MA"));

                    // The engine is the client here; accepting its connection lets the test play
                    // the adapter.
                    TcpClient dev = adapter.AcceptTcpClient();
                    StreamReader rd = new StreamReader(dev.GetStream());
                    StreamWriter wr = new StreamWriter(dev.GetStream()) { AutoFlush = true };
                    // One line with a timestamp, item and value; the frame must carry it through
                    // unchanged.
                    wr.Write("2024-05-01T10:00:00Z|Xpos|7.25\n");
                    Assert.True(frame(tts, seen, "value = 2024-05-01T10:00:00Z|Xpos|7.25"));
                    // After a value, the engine sends "* PING" to the adapter.
                    Assert.Equal("* PING", rd.ReadLine());
                    dev.Close();
                    agent.Kill();
                    agent.WaitForExit();
                    // Once the agent is gone, the MA machine's state must turn to 1.
                    Assert.True(EngineTest.waitFor(() => man.getStateMachine("MA") == 1));
                }
                finally
                {
                    if (tts != null) stop(tts);
                    adapter.Stop();
                    if (!agent.HasExited) agent.Kill();
                }
            }
        }
    
        [Fact]
        public void PartProgramDownloadsUploadsAndReportsOverTcpAndFolder()
        {
            using (TestDir d = new TestDir())
            {
                File.WriteAllText("prog.nc", "O200\nG1 X10\nM30\n");
                Directory.CreateDirectory("share");
                int port = TestDir.freePort();
                System.Diagnostics.Process dev = EngineTest.startStub("PartProgramDevice", port.ToString());
                // two more machines the test itself plays: PQ sends what the test writes, P0 sends nothing
                TcpListener lq = new TcpListener(IPAddress.Loopback, 0), l0 = new TcpListener(IPAddress.Loopback, 0);
                lq.Start();
                l0.Start();
                // The feeder thread further down checks this flag, and the finally block clears it
                // so the thread stops.
                bool feed = true;
                StrTTS tts = null;
                try
                {
                    Assert.True(EngineTest.waitFor(() => EngineTest.outOf(dev).Contains("Part program device")));
                    tts = startMachines(mach("PT", "PartProgram", "127.0.0.1:" + port, "1|1", "AUTO", "Generic TCP/IP", "0") +
                        mach("PF", "PartProgram", d.dir + "/share", "", "", "Folder", "0") +
                        mach("PQ", "PartProgram", "127.0.0.1:" + ((IPEndPoint)lq.LocalEndpoint).Port, "1|1", "AUTO", "Generic TCP/IP", "0") +
                        mach("P0", "PartProgram", "127.0.0.1:" + ((IPEndPoint)l0.LocalEndpoint).Port, "0|1", "AUTO", "Generic TCP/IP", "0"), "PT", "PF", "PQ", "P0");
                    solvaZa.Ttsman man = tts.getTtsManInst();
                    Assert.True(EngineTest.waitFor(() => man.getStateMachine("PT") == 0), "state " + man.getStateMachine("PT"));
                    // "D" downloads the program to the stub line by line; M30 is the last line, so
                    // once it is logged the earlier lines are already there.
                    man.getMachine("PT").putMachine(d.dir + "/prog.nc", "D");
                    Assert.True(EngineTest.waitFor(() => EngineTest.outOf(dev).Contains("received M30")));
                    Assert.Contains("received G1 X10", EngineTest.outOf(dev));
                    // The folder machine copies the program into share, line for line.
                    man.getMachine("PF").putMachine(d.dir + "/prog.nc", "D");
                    Assert.Equal("O200 G1 X10 M30", string.Join(" ", File.ReadAllLines("share/prog.nc")));

                    // The upload blocks until it ends, so it runs on its own thread while the test
                    // feeds the stub's lines.
                    System.Threading.Thread up = new System.Threading.Thread(() => man.getMachine("PT").putMachine(d.dir + "/back.nc", "U"));
                    up.Start();
                    foreach (string l in new[] { "O300", "G0 Z5", "M30" })
                    {
                        // The lines are sent 300 ms apart, so each is likely to arrive in a
                        // separate read.
                        System.Threading.Thread.Sleep(300);
                        dev.StandardInput.WriteLine(l);
                    }
                    List<string> seen = new List<string>();
                    Assert.True(frame(tts, seen, "name = UpLoad value = Ok"));
                    // back.nc is relative, so this reads the copy in the working directory, which
                    // is the test directory.
                    Assert.Equal("O300 G0 Z5 M30", string.Join(" ", File.ReadAllLines("back.nc")));

                    // an upload whose file cannot be written reports Fail
                    seen.Clear();
                    // nodir does not exist, so the upload cannot write its file and reports Fail.
                    man.getMachine("PF").putMachine(d.dir + "/nodir/prog.nc", "U");
                    Assert.True(frame(tts, seen, "name = UpLoad value = Fail"));
                    // several lines in one chunk are all kept, the last one with no newline too
                    Stream q = lq.AcceptTcpClient().GetStream();
                    up = new System.Threading.Thread(() => man.getMachine("PQ").putMachine(d.dir + "/many.nc", "U"));
                    up.Start();
                    // CRLF endings and a last line without a newline, all in one write, so the
                    // split must handle both.
                    byte[] lines = System.Text.Encoding.ASCII.GetBytes("O500\r\nG2 X2\r\nM30");
                    q.Write(lines, 0, lines.Length);
                    seen.Clear();
                    Assert.True(frame(tts, seen, "name = UpLoad value = Ok"));
                    Assert.Equal("O500 G2 X2 M30", string.Join(" ", File.ReadAllLines("many.nc")));
                    // an abort ends an upload the machine goes on sending, which starts with nothing of the last one
                    lines = System.Text.Encoding.ASCII.GetBytes("G0 X1\r\n");
                    // The feeder sends a line every 200 ms until the flag is cleared or the socket
                    // fails, so the upload never ends on its own.
                    new System.Threading.Thread(() => { try { while (feed) { q.Write(lines, 0, lines.Length); System.Threading.Thread.Sleep(200); } } catch (IOException) { } }).Start();
                    up = new System.Threading.Thread(() => man.getMachine("PQ").putMachine(d.dir + "/cut.nc", "U"));
                    up.Start();
                    System.Reflection.BindingFlags priv = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
                    // Reflection into the machine's private part-program manager, then its
                    // receiver, to read its upload flag and received lines.
                    object pq = typeof(Machine<StructMachine, object>).GetField("manPartProgram", priv).GetValue(man.getMachine("PQ"));
                    object rec = typeof(ManPartProgram).GetField("tHPARP", priv).GetValue(pq);
                    // The abort waits until the upload has started and at least one line has come
                    // in, so it ends an upload that is really running.
                    Assert.True(EngineTest.waitFor(() => (bool)typeof(ManPartProgram).GetField("startUpload", priv).GetValue(pq) &&
                        ((System.Collections.ArrayList)rec.GetType().GetField("listRec", priv).GetValue(rec)).Count > 0));
                    // delMachine runs on a thread of its own, and both it and the upload must then
                    // finish.
                    System.Threading.Thread abort = new System.Threading.Thread(() => man.getMachine("PQ").delMachine(""));
                    abort.Start();
                    Assert.True(EngineTest.waitFor(() => !abort.IsAlive && !up.IsAlive));
                    // The first line is the fed line and not O500, so no data from the earlier
                    // many.nc upload was left in the receiver.
                    Assert.Equal("G0 X1", File.ReadAllLines("cut.nc")[0]);
                    // a start idle of 0 ends an upload the machine sends nothing to
                    Assert.True(EngineTest.waitFor(() => man.getStateMachine("P0") == 0));
                    up = new System.Threading.Thread(() => man.getMachine("P0").putMachine(d.dir + "/none.nc", "U"));
                    up.Start();
                    // No frame is checked here; the thread ending is what shows the upload stopped
                    // without data.
                    Assert.True(EngineTest.waitFor(() => !up.IsAlive));
                }
                finally
                {
                    // Cleared first, so the feeder stops writing before the engine and listeners
                    // are stopped.
                    feed = false;
                    if (tts != null) stop(tts);
                    dev.Kill();
                    lq.Stop();
                    l0.Stop();
                }
            }
        }
    
        private static void helper(string name, string dir)
        {
            Directory.CreateDirectory(dir);
            // Copies the helper from the test assembly's folder into the folder where the machine
            // looks for it, under the same file name.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".exe"), Path.Combine(dir, name + ".exe"));
            // Sets the execute bit and waits, so the copy can be run as soon as the machine
            // starts.
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(dir, name + ".exe")).WaitForExit();
        }

        private static string opc(string type, params string[] rows)
        {
            string t = "";
            for (int i = 0; i < rows.Length; i++)
                t += "<FieldOPC row=\"" + (i + 1) + "\" item=\"" + rows[i].Split(':')[0] + "\" varType=\"" + rows[i].Split(':')[1] + "\" access=\"" + (10 + i) + "\" comment=\"\" />";
            return "<TabOPC typeMach=\"" + type + "\"><tabOPC>" + t + "</tabOPC></TabOPC>";
        }

        [Fact]
        public void FagorOpenConnectFPConnectHelperOutputBecomesRowsAndWritesReachIt()
        {
            using (new TestDir())
            {
                helper("FagorRead", "Fagorclient");
                helper("OpenCRead", "OPConnect/OPC32");
                helper("FPCRead", "FPConnect/FPC32");
                File.WriteAllText("fagor_vars.txt", "FAGSPEED=250\n");
                // Plain values, one per line: 31 becomes OCCOUNT in the first table row and 2
                // becomes OCSTATUS in the second.
                File.WriteAllText("opconnect_vars.txt", "31\n2\n");
                File.WriteAllText("fpconnect_vars.txt", "DB1.W0=17\n");
                File.WriteAllText("prog.nc", "O1\n");
                StrTTS tts = startMachines(mach("FG", "FAGOR_client", "127.0.0.1", "", "", "", "") +
                    mach("OC", "OpenConnect", "127.0.0.1", "", "", "", "") + opc("OC", "OCCOUNT:WORD_MW", "OCSTATUS:DWORD_MD") +
                    mach("FP", "FPConnect", "127.0.0.1", "", "AUTO", "DB1.W0,DB1.W2", "") + opc("FP", "FPTEMP:WORD", "FPLEVEL:WORD"),
                    "FG", "OC", "FP");
                try
                {
                    List<string> seen = new List<string>();
                    Assert.True(frame(tts, seen, "name = FAGSPEED value = 250"));
                    Assert.True(frame(tts, seen, "name = OCCOUNT value = 31"));
                    Assert.True(frame(tts, seen, "name = FPTEMP value = 17"));
                    // FPLEVEL reads 0, since only DB1.W0 is in the vars file.
                    Assert.True(frame(tts, seen, "name = FPLEVEL value = 0"));
                    solvaZa.Ttsman man = tts.getTtsManInst();
                    // A write to a known field returns true and the next poll reports the new
                    // value; a field the machine does not have returns false.
                    Assert.True(man.getMachine("FG").putMachine("prog.nc", col("FAGSPEED", "300")));
                    Assert.False(man.getMachine("FG").putMachine("prog.nc", col("NOSUCH", "1")));
                    Assert.True(frame(tts, seen, "name = FAGSPEED value = 300"));
                    // The new FPLEVEL value shows up as a row, while the vars file keeps
                    // DB1.W0=17.
                    Assert.True(man.getMachine("FP").putMachine("", col("FPLEVEL", "55")));
                    Assert.True(frame(tts, seen, "name = FPLEVEL value = 55"));
                    Assert.Contains("DB1.W0=17", File.ReadAllLines("fpconnect_vars.txt"));
                    List<FieldColumn> w = col("OCCOUNT", "7");
                    // The row carries the address and type of the target, which the helper writes
                    // to opconnect_writes.txt with the value and the program with its number.
                    w[0].row = "100:WORD_MW";
                    Assert.True(man.getMachine("OC").putMachine("prog.nc|5", w));
                    Assert.Contains("20:100, 0 7, prog.nc 5", File.ReadAllText("opconnect_writes.txt"));
                    // the second write sends its own value only, and the reads after it read the whole table
                    w = col("OCSTATUS", "9");
                    w[0].row = "101:DWORD_MD";
                    Assert.True(man.getMachine("OC").putMachine("prog.nc|5", w));
                    Assert.EndsWith(" 40:101, 0 9, prog.nc 5", File.ReadAllLines("opconnect_writes.txt")[1]);
                    // a program path with a space is one argument
                    File.WriteAllText("my prog.nc", "O2\n");
                    // The log shows "my prog.nc" whole, so the path reached the helper as one
                    // argument.
                    Assert.True(man.getMachine("OC").putMachine("my prog.nc|6", w));
                    Assert.EndsWith(" 40:101, 0 9, my prog.nc 6", File.ReadAllLines("opconnect_writes.txt")[2]);
                    // Changing the file after the writes shows that polling still reads the whole
                    // table, both rows, from the helper.
                    File.WriteAllText("opconnect_vars.txt", "32\n3\n");
                    // The second line of the new file, 3, becomes OCSTATUS.
                    Assert.True(frame(tts, seen, "name = OCSTATUS value = 3"));
                }
                finally { stop(tts); }
            }
        }
    
        [Fact]
        public void BiometricNewRecordsBecomePersonRowsAndTemplatesTravel()
        {
            using (new TestDir())
            {
                int port = TestDir.freePort();
                System.Diagnostics.Process term = EngineTest.startStub("BioTerminal", port.ToString());
                StrTTS tts = null;
                try
                {
                    // The terminal stub is listening before the machine starts.
                    Assert.True(EngineTest.waitFor(() => EngineTest.outOf(term).Contains("Biometric terminal on")));
                    tts = startMachines(mach("BI", "Biometric_reader", "127.0.0.1:" + port, "", "", "", ""), "BI");
                    // The first line gives person 12 a punch, and the second stores a template for
                    // that person in the stub.
                    term.StandardInput.WriteLine("punch 12 1");
                    term.StandardInput.WriteLine("template 12 0A0B0C0D");
                    List<string> seen = new List<string>();
                    // The Person row carries the ID and today's date as day-month-year; another
                    // frame ends with the punch type 1.
                    Assert.True(frame(tts, seen, "name = Person value = ID=12;Date=" + DateTime.Now.ToString("dd-MM-yyyy")));
                    Assert.Contains(seen, f => f.EndsWith(";Type=1"));
                    Assert.True(EngineTest.waitFor(() => EngineTest.outOf(term).Contains("received A5000000014E0004020000")));
                    Machine<StructMachine, object> m = tts.getTtsManInst().getMachine("BI");
                    // UploadPerson reads the person's template from the terminal into the static
                    // list.
                    Assert.True(m.putMachine("UploadPerson|12", new List<FieldColumn>()));
                    Assert.Equal("0A0B0C0D", ClientBioReader.listTemplate[0]);
                    // DownloadPerson sends the held template to the terminal for person 13, and
                    // the stub logs the bytes it received.
                    Assert.True(m.putMachine("DownloadPerson|13", new List<FieldColumn>()));
                    Assert.Contains("6C000FC1F2000000000D0B0001000A0B0C0D", EngineTest.outOf(term));
                    // After the delete, a second upload of 12 leaves the list empty.
                    Assert.True(m.putMachine("DeletePerson|12", new List<FieldColumn>()));
                    Assert.True(m.putMachine("UploadPerson|12", new List<FieldColumn>()));
                    Assert.Empty(ClientBioReader.listTemplate);
                    // a template longer than one socket read comes back whole
                    string big = new string('A', 40000);
                    term.StandardInput.WriteLine("template 14 " + big);
                    // The template has to be set in the stub before the upload asks for it.
                    Assert.True(EngineTest.waitFor(() => EngineTest.outOf(term).Contains("template of 14 set")));
                    Assert.True(m.putMachine("UploadPerson|14", new List<FieldColumn>()));
                    Assert.Equal(big, ClientBioReader.listTemplate[0]);
                    // an ID that is no number is refused at once, and polling goes on
                    Assert.False(m.putMachine("DownloadPerson|abc", new List<FieldColumn>()));
                    term.StandardInput.WriteLine("punch 20 1");
                    Assert.True(frame(tts, seen, "name = Person value = ID=20;"));
                }
                finally
                {
                    // tts is null if the stub never printed its banner, and the stub is killed
                    // either way.
                    if (tts != null) stop(tts);
                    term.Kill();
                }
            }
        }
    }
}
