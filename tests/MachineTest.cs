/*
 * Runs the OPC, PLC Modbus, TCP socket, MQTT, Sinumerik RPC, HTTP and VAC machine kinds, each
 * against a peer started by the test. That peer is a Modbus server process, a TcpListener, a
 * mosquitto broker, an HttpListener thread or an IF30x terminal process. start writes the
 * configuration and sets lite mode and the licence before initialize, so machines are licensed
 * from the start. mach and tab build the XML. waitRow drains the COM queue into the instance's
 * rows list. put builds a one-field list for putMachine. In finally, each test stops the engine
 * and then its peer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using solvaZa;
using solvaZa.machine;
using solvaZa.objectTTS;
using solvaZa.objectTTS.DB;
using solvaZa.objectTTS.StructDat;
using solvaZa.userTTS;
using Xunit;

namespace tests
{
    /// <summary>
    /// Machine kinds joined through confObjectTTS.xml and StrTTS.initialize, each against a stand-in
    /// on loopback; the licensed state is set by reflection (lite mode keeps SignalState from
    /// checking the licence again)
    /// </summary>
    public class MachineTest
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so rows collects only that test's frames. It
        /// also keeps earlier frames, so a later wait matches old rows too.
        /// </summary>
        private readonly List<string> rows = new List<string>();

        /// <summary>
        /// Optional values default to empty, and cadenza defaults to "1". Tests pass "1|SEC" or "5"
        /// where they need another one.
        /// </summary>
        private static string mach(string type, string typeCon, string eUrl, string tabFile = "", string user = "", string password = "", string add = "", string vc = "", string cadenza = "1")
        {
            return "<Machine type=\"" + type + "\" desc=\"\" typeCon=\"" + typeCon + "\" eUrl=\"" + eUrl + "\" tabFile=\"" + tabFile + "\" user=\"" + user +
                "\" password=\"" + password + "\" add=\"" + add + "\" vc=\"" + vc + "\" position=\"0\" cadenza=\"" + cadenza + "\" log=\"0\" />";
        }

        /// <summary>
        /// OPC table of a machine type: each field is "item|varType|access"
        /// </summary>
        private static string tab(string type, params string[] fields)
        {
            string t = "<TabOPC typeMach=\"" + type + "\"><tabOPC>";
            for (int i = 0; i < fields.Length; i++)
            {
                // Every field needs three parts separated by '|', or f[2] throws. Row numbers
                // start at 1.
                string[] f = fields[i].Split('|');
                t += "<FieldOPC row=\"" + (i + 1) + "\" item=\"" + f[0] + "\" varType=\"" + f[1] + "\" access=\"" + f[2] + "\" comment=\"\" />";
            }
            return t + "</tabOPC></TabOPC>";
        }

        private static StrTTS start(string conf)
        {
            // Fragments are wrapped in the root element, while a full document such as the one
            // confMaster returns is written as given.
            if (!conf.StartsWith("<?xml")) conf = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Configurazioni>" + conf + "</Configurazioni>";
            File.WriteAllText("confObjectTTS.xml", conf);
            StrTTS.setLite(true);
            // The licence is on before initialize, so no machine has to be restarted, unlike
            // MachineFileTest.startMachines.
            TestDir.licence(true);
            StrTTS tts = new StrTTS();
            tts.setFl_extpar(true);
            tts.setFl_COM(true);
            tts.initialize();
            return tts;
        }

        private static void stop(StrTTS tts)
        {
            WebTest.stopWeb(tts);
        }

        /// <summary>
        /// Waits for a MACHINE frame ("row = N name = X value = V") that contains text
        /// </summary>
        private bool waitRow(StrTTS tts, string text, int tries = 300)
        {
            // With the default of 300 tries at 100 ms each, the wait lasts about 30 seconds. With
            // 10 tries it lasts about one second.
            for (int i = 0; i < tries; i++)
            {
                EvStrTTS e;
                while ((e = tts.readQueCOM()) != null)
                    if (e.evTTS == "MACHINE") rows.Add(e.frame);
                // Old rows still count, so waiting for a changed value needs text that no earlier
                // frame had, such as 18 after 17.
                if (rows.Exists(r => r.Contains(text))) return true;
                System.Threading.Thread.Sleep(100);
            }
            return false;
        }

        private static List<FieldColumn> put(string name, string value)
        {
            // The single field pairs a name with its value as objField.
            FieldColumn f = new FieldColumn();
            f.nameField = name;
            f.objField = value;
            return new List<FieldColumn> { f };
        }

        [Fact]
        public void OpcDaReadsTableAndFastS7ItemsAndWritesTyped()
        {
            using (new TestDir())
            {
                // Random.Missing is absent from this file, and the writes below must appear in it
                // afterwards.
                File.WriteAllText("opcda_items.txt", "Random.Int4=17\nBucket.Flag=False\nPLC1.DB1.speed=250\nPLC1.DB1.setp=0\nCh1.Dev1.count=4\n");
                // The placeholders are {0} name, {1} access rights, {2} comment and {3} data type;
                // every tag sits in data block 1 at byte 0.
                string tag = "<tag><name>{0}</name><comment>{2}</comment><databyte>0</databyte><datatype>{3}</datatype><datablock>1</datablock><accessrights>{1}</accessrights></tag>";
                File.WriteAllText("s7vars.xml", "<PLC name=\"PLC1\"><DB1>" + string.Format(tag, "speed", "READ", "c", "VT_I2") + string.Format(tag, "mode", "WRITE", "c", "INT") +
                    string.Format(tag, "setp", "WRITE", "", "VT_I2") + "</DB1></PLC>");
                // KEPServerEX export: a Double tag (no translation) before a Short tag with an empty description
                string ktag = "<servermain:Tag><servermain:Name>{0}</servermain:Name><servermain:DataType>{1}</servermain:DataType><servermain:ReadWriteAccess>Read/Write</servermain:ReadWriteAccess><servermain:Description>{2}</servermain:Description></servermain:Tag>";
                File.WriteAllText("kvars.xml", "<servermain:Project xmlns:servermain=\"urn:servermain\"><servermain:ChannelList><servermain:Channel><servermain:Name>Ch1</servermain:Name><servermain:DeviceList><servermain:Device><servermain:Name>Dev1</servermain:Name><servermain:TagList>" +
                    string.Format(ktag, "temp", "Double", "oven") + string.Format(ktag, "count", "Short", "") + "</servermain:TagList></servermain:Device></servermain:DeviceList></servermain:Channel></servermain:ChannelList></servermain:Project>");
                // Random.Missing has no value; VT_I1 has no " (Char)"; X's server has no export parser
                StrTTS tts = start(mach("DA", "OPC_client", "127.0.0.1", "Sim.OPC.Server") + tab("DA", "Random.Int4|VT_I4 (Long)|Read", "Random.Missing|VT_I4 (Long)|Read",
                    "Small.I1|VT_I1|Write", "Bucket.Flag|VT_BOOL (Boolean)|ReadWrite", "Word.U2|VT_UI2 (Word)|Write", "Dword.U4|VT_UI4 (DWord)|Write", "Real.R8|VT_R8 (Double)|Write") +
                    mach("S7", "OPC_client", "127.0.0.1", "Fast.TcpIpS7EmulatedOPCServerDA", "File Esterno", Path.GetFullPath("s7vars")) +
                    mach("K", "OPC_client", "127.0.0.1", "KEPware.KEPServerEx.V5", "File Esterno", Path.GetFullPath("kvars")) +
                    mach("X", "OPC_client", "127.0.0.1", "Other.OPC.Server", "File Esterno", Path.GetFullPath("kvars")));
                try
                {
                    Ttsman man = tts.getTtsManInst();
                    Assert.True(waitRow(tts, "name = Random.Int4 value = 17"));
                    Assert.True(waitRow(tts, "name = PLC1.DB1.speed value = 250"));
                    Assert.True(waitRow(tts, "name = Ch1.Dev1.count value = 4"));
                    // The missing item does not keep DA from state 0.
                    Assert.Equal(0, man.getStateMachine("DA"));
                    // VT_BOOL takes the first character only: "10" is true
                    Assert.True(man.getMachine("DA").putMachine("", put("Bucket.Flag", "10")));
                    Assert.True(waitRow(tts, "name = Bucket.Flag value = True"));
                    Assert.True(man.getMachine("S7").putMachine("", put("PLC1.DB1.setp", "-3")));
                    Assert.True(man.getMachine("K").putMachine("", put("Ch1.Dev1.count", "-7")));
                    foreach (string[] w in new[] { new[] { "Small.I1", "-5" }, new[] { "Word.U2", "40000" }, new[] { "Dword.U4", "3000000000" }, new[] { "Real.R8", "2.5" } })
                        Assert.True(man.getMachine("DA").putMachine("", put(w[0], w[1])));
                    // Word.U2 40000 is above the Int16 maximum of 32767 but fits VT_UI2's 65535.
                    // Dword.U4 3000000000 is above the Int32 maximum but fits VT_UI4's 4294967295.
                    string items = File.ReadAllText("opcda_items.txt");
                    foreach (string w in new[] { "PLC1.DB1.setp=-3", "Ch1.Dev1.count=-7", "Small.I1=-5", "Word.U2=40000", "Dword.U4=3000000000", "Real.R8=2.5" })
                        Assert.Contains(w, items);
                    // X failing at each connect leaves the other machines reading
                    OPCAutomation.OPCServer.putItem("Random.Int4", "18");
                    // This is the first row with 18, proving that reads go on while X fails.
                    Assert.True(waitRow(tts, "name = Random.Int4 value = 18"));
                }
                finally
                {
                    stop(tts);
                }
            }
        }

        [Fact]
        public void PlcModbusDecodesRegistersWritesAndFollowsStationAndSwap()
        {
            using (new TestDir())
            {
                // The port is free at this point and is passed to the Modbus stub.
                int port = TestDir.freePort();
                // unit 1: speed -2, count 2 + 1 * 65536 (low word first), name "ABC", flag bits 0 and 2,
                // level 0x1234, total 1 + 2 * 2^16 + 3 * 2^32 (low word first), tail 42, code "XYZ" (its last
                // register's spare byte "Q"), after 99; unit 2: speed 7
                string regs = "1 10 0xFFFE\n1 11 2\n1 12 1\n1 13 0x4142\n1 14 0x4300\n1 15 5\n1 16 0x1234\n1 17 1\n1 18 2\n1 19 3\n1 20 0\n1 21 0x2A\n" +
                    "1 22 0x5859\n1 23 0x5A51\n1 24 99\n2 10 7\n";
                // Unit 2 gets zeros for registers 11 to 24, so every field of unit 2 still
                // decodes.
                for (int r = 11; r < 25; r++) regs += "2 " + r + " 0\n";
                File.WriteAllText("regs.txt", regs);
                Process plc = EngineTest.startStub("ModbusServer", port + " \"" + Path.GetFullPath("regs.txt") + "\"");
                StrTTS tts = null;
                try
                {
                    Assert.True(EngineTest.waitFor(() => EngineTest.outOf(plc).Contains("Modbus server")));
                    // The third column here is a byte size, read two bytes per register from
                    // register 10 (the start!!10 row). That places speed at 10, count at 11-12,
                    // name at 13-14, flag at 15, level at 16, total at 17-20, tail at 21, code at
                    // 22-23 and after at 24.
                    tts = start(mach("P1", "PLC", "127.0.0.1:" + port, add: "0", user: "AUTO", cadenza: "5") +
                        tab("P1", "start!!10|Short|0", "speed|Short|2", "count|Integer|4", "name|String|4", "flag|Boolean|1", "level|Short|2", "total|Long|8", "tail|Byte|1", "code|String|3", "after|Short|2"));
                    Machine<StructMachine, object> m = tts.getTtsManInst().getMachine("P1");
                    // 0xFFFE read as a signed 16-bit value is -2.
                    Assert.True(waitRow(tts, "name = speed value = -2"));
                    Assert.True(waitRow(tts, "name = count value = 65538"));
                    Assert.True(waitRow(tts, "name = name value = ABC"));
                    // one-byte types take one register, Long four
                    Assert.True(waitRow(tts, "name = flag value = 10100000"));
                    // 0x1234 = 4660.
                    Assert.True(waitRow(tts, "name = level value = 4660"));
                    // With the low word first, 1 + 2·65536 + 3·4294967296 = 12885032961.
                    Assert.True(waitRow(tts, "name = total value = 12885032961"));
                    Assert.True(waitRow(tts, "name = tail value = 42"));
                    // an odd-length String consumes its last register whole, and copies only its length
                    Assert.True(waitRow(tts, "name = code value = XYZ"));
                    Assert.True(waitRow(tts, "name = after value = 99"));
                    m.managerPLC.setSwap(false);
                    // With swap off the high word comes first: count = 2·65536 + 1 = 131073.
                    Assert.True(waitRow(tts, "name = count value = 131073"));
                    // With swap off, total = 1·2^48 + 2·2^32 + 3·2^16 + 0 = 281483566841856.
                    Assert.True(waitRow(tts, "name = total value = 281483566841856"));
                    m.managerPLC.setStation(2);
                    Assert.Equal(2, m.managerPLC.getStationAct());
                    Assert.True(waitRow(tts, "name = speed value = 7"));
                    // The write is retried until it succeeds after the station change. The stub's
                    // log then shows that it went to unit 2.
                    Assert.True(EngineTest.waitFor(() => m.putMachine("", put("speed", "99"))));
                    Assert.Contains("unit 2 write register 10 = 99", EngineTest.outOf(plc));
                    Assert.True(waitRow(tts, "name = speed value = 99"));
                    // a unit without registers answers exception 2, which comes out as a RESPONSE row
                    m.managerPLC.setStation(3);
                    // In Modbus, 0x83 is read function 3 with the exception bit set, and 02 is the
                    // exception code.
                    Assert.True(waitRow(tts, "name = RESPONSE value = 8302"));
                }
                finally
                {
                    if (tts != null) stop(tts);
                    plc.Kill();
                }
            }
        }

        [Fact]
        public void SocketTcpTextBecomesRowsAndPutSends()
        {
            using (new TestDir())
            {
                // Port 0 lets the system choose one, which is then read back for the machine's
                // eUrl.
                TcpListener peer = new TcpListener(IPAddress.Loopback, 0);
                peer.Start();
                StrTTS tts = start(mach("S1", "SocketTCP", "127.0.0.1:" + ((IPEndPoint)peer.LocalEndpoint).Port, user: "AUTO"));
                try
                {
                    // The machine connects to the listener, so the test waits for that connection
                    // before accepting it.
                    Assert.True(EngineTest.waitFor(() => peer.Pending()));
                    Socket s = peer.AcceptSocket();
                    s.Send(Encoding.ASCII.GetBytes("LOT 42\r\n"));
                    // The CRLF terminator is not part of the row value.
                    Assert.True(waitRow(tts, "name = RECORDSOCKET value = LOT 42"));
                    // A string is sent as is, and the next line expects exactly those five bytes.
                    Assert.True(tts.getTtsManInst().getMachine("S1").putMachine("", "START"));
                    byte[] buf = new byte[16];
                    // A receive that waits longer than 30 seconds throws instead of hanging the
                    // test.
                    s.ReceiveTimeout = 30000;
                    Assert.Equal("START", Encoding.ASCII.GetString(buf, 0, s.Receive(buf)));
                    // a field list sends its value
                    Assert.True(tts.getTtsManInst().getMachine("S1").putMachine("", put("cmd", "STOP")));
                    Assert.Equal("STOP", Encoding.ASCII.GetString(buf, 0, s.Receive(buf)));
                }
                finally
                {
                    stop(tts);
                    peer.Stop();
                }
            }
        }

        [Fact]
        public void MqttSubscribedTopicsBecomeFilteredRowsAndPutPublishes()
        {
            using (new TestDir())
            {
                // mosquitto on 127.0.0.1:1883; one machine publishes, the other subscribes
                // a second broker on another port, which MX connects to
                int port = TestDir.freePort();
                // A second broker runs on a free port just for MX, so MX's reaching state 0 shows
                // it used its own eUrl.
                File.WriteAllText("mosquitto.conf", "listener " + port + " 127.0.0.1\nallow_anonymous true\nlog_dest none\n");
                Process broker = Process.Start(new ProcessStartInfo("mosquitto", "-c " + Path.GetFullPath("mosquitto.conf")) { UseShellExecute = false });
                StrTTS tts = start(mach("MP", "MQTT_client", "127.0.0.1:1883", cadenza: "1|SEC") + tab("MP", "plant/#|Publish|Write", "cmd/+|Publish|Write") +
                    mach("MS", "MQTT_client", "127.0.0.1:1883", cadenza: "1|SEC") + tab("MS", "cmd/#|Subscribe|Read", "plant/+/temp|Subscribe|Read", "plant/+/state|Subscribe|Read") +
                    mach("MX", "MQTT_client", "127.0.0.1:" + port, cadenza: "1|SEC") + tab("MX", "cmd/#|Subscribe|Read"));
                try
                {
                    Ttsman man = tts.getTtsManInst();
                    Assert.True(EngineTest.waitFor(() => man.getStateMachine("MX") == 0));
                    // The list limits MS's rows to these topics, so plant/l1/state is subscribed
                    // but never becomes a row.
                    Assert.True(man.getMachine("MS").selectDB(new List<string> { "plant/l1/temp", "cmd/a", "cmd/a/b" }, ""));
                    Assert.True(EngineTest.waitFor(() => man.getStateMachine("MP") == 0 && man.getStateMachine("MS") == 0));
                    List<FieldColumn> values = put("plant/l1/state", "RUN");
                    values.AddRange(put("cmd/a/b", "OFF"));
                    values.AddRange(put("cmd/a", "ON"));
                    values.AddRange(put("plant/l1/temp", "21.5"));
                    // published again until the subscriber, whose subscription nobody reports, gets it
                    bool got = false;
                    // There are at most 30 rounds of one publish followed by a wait of about a
                    // second.
                    for (int i = 0; i < 30 && !got; i++)
                    {
                        Assert.True(man.getMachine("MP").putMachine("", values));
                        got = waitRow(tts, "value = 21.5", 10);
                    }
                    Assert.Contains(rows, r => r.Contains("name = plant/l1/temp value = 21.5"));
                    Assert.DoesNotContain(rows, r => r.Contains("plant/l1/state"));
                    // once more with "cmd/#" (subscribed first) standing: "cmd/+" publishes one level only
                    rows.Clear();
                    Assert.True(man.getMachine("MP").putMachine("", values));
                    Assert.True(waitRow(tts, "name = cmd/a value = ON"));
                    Assert.DoesNotContain(rows, r => r.Contains("cmd/a/b"));
                }
                finally
                {
                    stop(tts);
                    broker.Kill();
                    broker.WaitForExit();
                }
            }
        }

        [Fact]
        public void SinumerikRpcGivesTheRequestedVariablesAsOneRow()
        {
            using (new TestDir())
            {
                // The variables file supplies values 3 and MAIN.MPF for the two paths requested
                // below.
                File.WriteAllText("sinumerik_vars.txt", "/Channel/State/progStatus=3\n/Channel/ProgramInfo/progName=MAIN.MPF\n");
                StrTTS tts = start(mach("R1", "RPC_SINUMERIK", "127.0.0.1", "HOST1", "840D", cadenza: "1|SEC"));
                try
                {
                    Machine<StructMachine, object> m = tts.getTtsManInst().getMachine("R1");
                    Assert.True(m.selectDB(new List<string> { "/Channel/State/progStatus", "/Channel/ProgramInfo/progName" }, ""));
                    // The requested values are joined without a separator, in request order: "3"
                    // then "MAIN.MPF".
                    Assert.True(waitRow(tts, "name = varRPC value = 3MAIN.MPF"));
                    Assert.Equal(0, m.STM);
                }
                finally
                {
                    stop(tts);
                }
            }
        }

        [Fact]
        public void HttpClientPollsTheServerAndPutPosts()
        {
            using (new TestDir())
            {
                int port = TestDir.freePort();
                HttpListener server = new HttpListener();
                server.Prefixes.Add("http://127.0.0.1:" + port + "/");
                server.Start();
                string posted = null;
                // The thread answers requests until server.Close in finally makes GetContext
                // throw, which ends the loop. /state gets a JSON object, and any other path gets
                // "ok".
                System.Threading.Thread th = new System.Threading.Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            HttpListenerContext c = server.GetContext();
                            string body = new StreamReader(c.Request.InputStream).ReadToEnd();
                            // The last POST's path and body are kept for the check after
                            // putMachine.
                            if (c.Request.HttpMethod == "POST") posted = c.Request.Url.AbsolutePath + " " + body;
                            byte[] answer = Encoding.UTF8.GetBytes(c.Request.Url.AbsolutePath == "/state" ? "{\"temp\":21.5,\"mode\":\"AUTO\"}" : "ok");
                            c.Response.OutputStream.Write(answer, 0, answer.Length);
                            c.Response.Close();
                        }
                    }
                    catch (Exception) { }
                });
                // A background thread does not keep the test process alive.
                th.IsBackground = true;
                th.Start();
                // tabFile "state" is the path the machine polls each second.
                StrTTS tts = start(mach("H1", "HTTP_client", "127.0.0.1:" + port, "state", cadenza: "1|SEC"));
                try
                {
                    Machine<StructMachine, object> m = tts.getTtsManInst().getMachine("H1");
                    // Each member of the JSON answer becomes its own row.
                    Assert.True(waitRow(tts, "name = temp value = 21.5"));
                    Assert.True(waitRow(tts, "name = mode value = AUTO"));
                    Assert.True(m.putMachine("cmd", put("speed", "99")));
                    // The field list is posted to the path given as the first argument, as a JSON
                    // object holding the value as a string.
                    Assert.Equal("/cmd {\"speed\":\"99\"}", posted);
                }
                finally
                {
                    stop(tts);
                    server.Close();
                }
            }
        }

        [Fact]
        public void VacMachineReportsTheStateOfTheMastersVac()
        {
            using (new TestDir())
            {
                // the master's start exchange runs on port 99 only
                string conf = EngineTest.confMaster(99, "M30").Replace("</Configurazioni>", mach("V1", "VAC", "", add: "1", vc: "0", cadenza: "1|SEC") + "</Configurazioni>");
                Process term = EngineTest.startStub("IF30xTerminal", "127.0.0.1 99");
                StrTTS tts = null;
                try
                {
                    Assert.True(EngineTest.waitFor(() => EngineTest.outOf(term).Contains("IF30x terminal")));
                    tts = start(conf);
                    Ttsman man = tts.getTtsManInst();
                    // V1 stays at state 1 until the terminal replies to the master's request.
                    Assert.True(EngineTest.waitFor(() => EngineTest.outOf(term).Contains("received ???20")));
                    Assert.Equal(1, man.getStateMachine("V1"));
                    // Writing to the stub's input sends the reply, after which V1 reaches state 0.
                    term.StandardInput.WriteLine("??0000REPLY");
                    Assert.True(EngineTest.waitFor(() => man.getStateMachine("V1") == 0));
                    // the trigger is taken once: the next tick finds none and writes state 1 back
                    Assert.True(EngineTest.waitFor(() => man.getStateMachine("V1") == 1 && man.IPTTS[1].VAC[0].getSTVAC() == 1));
                }
                finally
                {
                    if (tts != null) stop(tts);
                    term.Kill();
                }
            }
        }
    }
}
