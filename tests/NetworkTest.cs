/*
 * Runs the library's TCP, UDP, FTP, CRC and capture code against loopback endpoints and checks
 * what each side receives or reports. Because the library delivers data and connection events on
 * its own schedule, every check goes through poll, which retries a getter until it yields a value
 * or about 30 seconds pass. The nested Host collects the connect and disconnect callbacks, and it
 * keeps the newest server session so a test can detect a reconnect by comparing references. Tests
 * that use the library's sockets or FTP switch TestDir.licence on first and off in finally, after
 * killing every object they started.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using solvaZa.manFTP;
using solvaZa.objectTTS;
using solvaZa.socketIP;
using Xunit;

namespace tests
{
    /// <summary>
    /// The library's network parts on loopback: TCP server and client, UDP, FTP server and client
    /// (local files and a plug-in handler), CRC, capture
    /// </summary>
    public class NetworkTest
    {
        /// <summary>
        /// Calls f up to 300 times with 100 ms pauses, so it waits about 30 seconds, and returns
        /// the first non-null result; null after that lets Assert.NotNull report the timeout.
        /// </summary>
        private static T poll<T>(Func<T> f) where T : class
        {
            for (int i = 0; i < 300; i++)
            {
                T v = f();
                if (v != null) return v;
                Thread.Sleep(100);
            }
            return null;
        }

        /// <summary>
        /// Treats an empty string as nothing received yet, so only a non-empty reading ends the
        /// wait.
        /// </summary>
        private static string text(Func<string> get)
        {
            return poll(() => { string s = get(); return s.Length > 0 ? s : null; });
        }

        /// <summary>
        /// Receives the callbacks of the server and of the client; the lock lets has() read the
        /// event list while the callbacks append to it.
        /// </summary>
        public class Host
        {
            public List<string> events = new List<string>();
            public SessionServer<Host> ses;
            public void conSockServer(string name, bool conn, SessionServer<Host> s)
            {
                lock (events) events.Add(s.getName() + " " + conn);
                // Only a connect replaces ses, so a test detects a new session by comparing h.ses
                // with the session it held before.
                if (conn) ses = s;
            }
            public void conSock(string name, bool conn)
            {
                lock (events) events.Add(name + " " + conn);
            }
            public bool has(string e)
            {
                lock (events) return events.Contains(e);
            }
        }

        /// <summary>
        /// A zero-time linger makes Close abort the link with a reset instead of a normal close,
        /// which is the case the tests want the other side to handle.
        /// </summary>
        private static void reset(Socket s)
        {
            s.LingerState = new LingerOption(true, 0);
            s.Close();
        }

        [Fact]
        public void TcpServerAndClientTextHexReconnectAndTimeout()
        {
            TestDir.licence(true);
            int port = TestDir.freePort();
            Host h = new Host();
            Host c = new Host();
            ServerTCP<Host> srv = new ServerTCP<Host>();
            ServerTCP<Host> busy = new ServerTCP<Host>();
            SocketTCP<Host> cl = new SocketTCP<Host>();
            solvaZa.ClientSk sk = null;
            try
            {
                srv.setExLocalHost("127.0.0.1");
                busy.setExLocalHost("127.0.0.1");
                Assert.True(srv.initialize(port, "srv", h));
                cl.setStepCon(2000);
                Assert.True(cl.initialize("127.0.0.1", port, "cli", c));
                // Waits until the server reports the session of the client that has just
                // connected.
                SessionServer<Host> ses = poll(() => h.ses);
                Assert.NotNull(poll(() => c.has("cli True") ? "" : null));
                // a port in use: no second server
                Assert.False(busy.initialize(port, "busy", h));
                cl.txSocket("hello");
                // Text mode: the string sent by one side is read as is by the other.
                Assert.Equal("hello", text(ses.getSocket));
                ses.txSocket("world");
                Assert.Equal("world", text(cl.getSocket));
                ses.setHexData(true);
                cl.setHexData(true);
                // In hex mode each byte is shown as two upper-case hex digits, so 0x01, 0xAB is
                // read as "01AB".
                cl.txTCPHex(new byte[] { 0x01, 0xAB });
                Assert.Equal("01AB", text(ses.getSocket));
                ses.txTCPHex(new byte[] { 0x0A, 0xFF });
                Assert.Equal("0AFF", text(cl.getSocket));

                // the server drops the client: its next sends fail and it connects again
                ses.killer();
                // The client sends on each try so that it notices the broken link; the poll ends
                // when a new session replaces the killed one, which means the client has
                // reconnected.
                Assert.NotNull(poll(() => { cl.txSocket("x"); return h.ses != ses ? h.ses : null; }));
                Assert.True(c.has("cli False"));

                // a silent session is closed by its timeout and the host told
                SessionServer<Host> ses2 = h.ses;
                // A session that has just started carries no traffic, so this timeout is what
                // closes it.
                ses2.startTimeout(2);
                Assert.NotNull(poll(() => h.has(ses2.getName() + " False") ? "" : null));
                // Once closed, the session no longer holds a socket.
                Assert.Null(ses2.getSocketTcp());
                // the client, told only by that close, connects again
                SessionServer<Host> ses3 = poll(() => h.ses != ses2 ? h.ses : null);
                Assert.NotNull(ses3);

                // the server resets the link: the client connects again
                reset(ses3.getSocketTcp());
                SessionServer<Host> ses4 = poll(() => h.ses != ses3 ? h.ses : null);
                Assert.NotNull(ses4);
                // a peer closes its link, one with no timeout running, a second resets it: each
                // session is closed and the host told
                Socket peer = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                peer.Connect(IPAddress.Loopback, port);
                SessionServer<Host> sesP = poll(() => h.ses != ses4 ? h.ses : null);
                // Stopping the timeout makes sure that the peer's close, and not the timeout, ends
                // this session.
                sesP.stopTimeout();
                peer.Close();
                Assert.NotNull(poll(() => h.has(sesP.getName() + " False") ? "" : null));
                peer = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                peer.Connect(IPAddress.Loopback, port);
                SessionServer<Host> ses5 = poll(() => h.ses != sesP ? h.ses : null);
                reset(peer);
                Assert.NotNull(poll(() => h.has(ses5.getName() + " False") ? "" : null));

                // the plain client: a receive that fails after the server's reset counts no bytes
                sk = new solvaZa.ClientSk("127.0.0.1", port);
                SessionServer<Host> ses6 = poll(() => h.ses != ses5 ? h.ses : null);
                ses6.txSocket("abc");
                // The plain client reads the three bytes of "abc", so numByte is 3.
                sk.In();
                Assert.Equal(3, sk.numByte());
                reset(ses6.getSocketTcp());
                sk.In();
                // After the reset the read fails, and the count drops to zero instead of keeping
                // the earlier 3.
                Assert.Equal(0, sk.numByte());
            }
            finally
            {
                // The objects are killed client first and server last, whether or not the test
                // passed.
                if (sk != null) sk.CloseSk();
                cl.killer();
                busy.killer();
                srv.killer();
                TestDir.licence(false);
            }
        }

        [Fact]
        public void UdpBetweenTwoLoopbackPortsTextAndHex()
        {
            TestDir.licence(true);
            int p1 = TestDir.freePort(), p2 = TestDir.freePort();
            int p3 = TestDir.freePort();
            SocketUDP u1 = new SocketUDP();
            SocketUDP u2 = new SocketUDP();
            SocketUDP u3 = new SocketUDP();
            try
            {
                u1.setExLocalHost("127.0.0.1");
                u2.setExLocalHost("127.0.0.1");
                u3.setExLocalHost("127.0.0.1");
                // u1 sends to p2 from p1 and u2 the other way; u2 has the fourth flag set and
                // shows what it receives as hex, so "ciao" reads "6369616F".
                Assert.True(u1.initialize("127.0.0.1", p2.ToString(), p1.ToString(), false, true));
                Assert.True(u2.initialize("127.0.0.1", p1.ToString(), p2.ToString(), true, true));
                u1.txUDP("ciao");
                Assert.Equal("6369616F", text(u2.getUDP));
                u2.txUDPHex(new byte[] { 0x41, 0x0A });
                // u1 has that flag clear, so the bytes 0x41, 0x0A read as the text "A\n".
                Assert.Equal("A\n", text(u1.getUDP));
                // no destination port: a server reading at its own port from any sender
                Assert.True(u3.initialize("127.0.0.1", "", p3.ToString(), false, false));
                using (UdpClient any = new UdpClient())
                {
                    // The sender is unbound and sends from a port that u3 never names, so this
                    // checks that u3 takes datagrams from any source.
                    any.Send(new byte[] { 0x68, 0x69 }, 2, new IPEndPoint(IPAddress.Loopback, p3));
                }
                Assert.Equal("hi", text(u3.getUDP));
            }
            finally
            {
                u1.killer();
                u2.killer();
                u3.killer();
                TestDir.licence(false);
            }
        }

        [Theory]
        [InlineData(false, false, 0x91, 0x6F)]   // CRC-16/MCRF4XX of "123456789" is 0x6F91
        [InlineData(false, true, 0x6F, 0x91)]
        [InlineData(true, false, 0x37, 0x4B)]    // CRC-16/MODBUS of "123456789" is 0x4B37
        [InlineData(true, true, 0x4B, 0x37)]
        public void CrcAppendedAndChecked(bool type, bool inv, int b0, int b1)
        {
            // outCKS returns the ASCII payload with two CRC bytes appended; inv swaps their order,
            // as the paired data rows show.
            byte[] o = new ManCRC(false, type, inv).outCKS("123456789");
            Assert.Equal(new byte[] { 0x31, 0x32, 0x33, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, (byte)b0, (byte)b1 }, o);
            // The check string is the two bytes as four hex digits, for example 0x91, 0x6F gives
            // "916F".
            string crc = b0.ToString("X2") + b1.ToString("X2");
            Assert.True(new ManCRC(false, type, inv).rCRCn("123456789" + crc));
            // Changing the last payload digit must make the check fail.
            Assert.False(new ManCRC(false, type, inv).rCRCn("123456780" + crc));
            // hex frames: the payload is two characters a byte
            Assert.Equal(o, new ManCRC(true, type, inv).outCKS("313233343536373839"));
            Assert.True(new ManCRC(true, type, inv).rCRCn("313233343536373839" + crc));
        }

        [Fact]
        public void CaptureFlagsOnlyItsConnection()
        {
            // on Linux the receive-all socket fails: the sniffer stays, with an empty buffer, and
            // its reader, which has nothing to read, ends
            SnifferIP s = new SnifferIP(IPAddress.Loopback, "test");
            Capture c = new Capture("127.0.0.1", 5000, 40000, s, "test");
            try
            {
                // The reader thread is a private field, so it is reached by reflection; the test
                // waits for it to end before writing frames by hand.
                Thread reader = (Thread)typeof(SnifferIP).GetField("thReaSock", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(s);
                Assert.NotNull(poll(() => reader.IsAlive ? null : ""));
                // IPv4 + TCP from 127.0.0.1:5000 to port 40000, flags PSH ACK, then FIN ACK
                byte[] f = new byte[40];
                // 0x45 is IPv4 with a 20-byte header; bytes 12 to 15 and 16 to 19 are the source
                // and target addresses, both 127.0.0.1.
                f[0] = 0x45; f[12] = 127; f[15] = 1; f[16] = 127; f[19] = 1;
                // Bytes 20 to 23 are the ports, 0x1388 = 5000 and 0x9C40 = 40000; byte 33 is the
                // TCP flags byte, 0x18 = PSH and ACK.
                f[20] = 0x13; f[21] = 0x88; f[22] = 0x9C; f[23] = 0x40; f[33] = 0x18;
                byte[] other = (byte[])f.Clone();
                // Target port 0x9C41 = 40001 with RST set; it is written first, so a capture that
                // took it would report RST.
                other[23] = 0x41; other[33] = 0x04;     // RST to another port
                s.getHandBuFSocket().WriteBuf(other);
                s.getHandBuFSocket().WriteBuf(f);
                Assert.NotNull(poll(() => c.getIsFrame() ? "" : null));
                Assert.False(c.getFlRST());
                byte[] fin = (byte[])f.Clone();
                fin[33] = 0x11;
                // 0x11 is FIN and ACK.
                s.getHandBuFSocket().WriteBuf(fin);
                Assert.NotNull(poll(() => c.getFlFIN() ? "" : null));
                Assert.False(c.getFlRST());
            }
            finally
            {
                c.killer();
                s.killer();
            }
        }

        /// <summary>
        /// FTP handler that leaves the requests to the server's own local files
        /// </summary>
        public class LocalFiles : EnvironmentFTP
        {
            public object requestFUN(ulong id, int fun, string path, string type) { return null; }
            public object responseFUN(ulong id, int fun) { return null; }
            public object isAlive(ulong id, int fun) { return null; }
            public void endFUN(ulong id, int fun) { }
            public object funPUTinit(string file) { return null; }
            public object funPUTaquire(HandBuffer buf, ulong id) { return null; }
            public void killer() { }
        }

        /// <summary>
        /// FTP handler that serves files kept in memory
        /// </summary>
        public class MemFiles : EnvironmentFTP
        {
            /// <summary>
            /// Static so that the test can fill and inspect the files that the server's handler
            /// instances read and write.
            /// </summary>
            public static Dictionary<string, string> files = new Dictionary<string, string>();
            private object resp;
            private string put;
            /// <summary>
            /// Keeps the answer in resp for responseFUN: file names for a listing, a one-item list
            /// with the text for a get, true for a put, and otherwise the result of Remove, false
            /// when the name is absent. On a get, the dictionary indexer throws when the path is
            /// not a key.
            /// </summary>
            public object requestFUN(ulong id, int fun, string path, string type)
            {
                lock (files)
                {
                    if (fun == FunctionFTP.funDir) resp = new ArrayList(files.Keys);
                    else if (fun == FunctionFTP.funGet) resp = new ArrayList { files[path] };
                    else if (fun == FunctionFTP.funPut) resp = true;
                    else resp = files.Remove(path);
                }
                return true;
            }
            public object responseFUN(ulong id, int fun) { return resp; }
            public object isAlive(ulong id, int fun) { return true; }
            public void endFUN(ulong id, int fun) { }
            /// <summary>
            /// Remembers the name for funPUTaquire and starts it empty, so a put replaces any
            /// earlier text; it must run before funPUTaquire.
            /// </summary>
            public object funPUTinit(string file) { put = file; lock (files) files[file] = ""; return true; }
            public object funPUTaquire(HandBuffer buf, ulong id)
            {
                // Empties the buffer and appends each chunk, as a string, to the file named by the
                // last funPUTinit.
                lock (files) while (!buf.isEmpty()) files[put] += (string)buf.ReadBuf();
                return true;
            }
            public void killer() { }
        }

        /// <summary>
        /// Hands the put data to the client before the function is started, then polls for the
        /// result: the reply records of a listing or get, joined with no separator, or the outcome
        /// flag of a put or delete.
        /// </summary>
        private static object run(FTPClient cl, ulong id, int fun, string path, string type, ArrayList put = null)
        {
            if (put != null) cl.funClient(fun, id, put);
            FunctionFTP f = new FunctionFTP(cl, id, fun, path, type);
            bool read = fun == FunctionFTP.funDir || fun == FunctionFTP.funGet;
            FTPClient.ReplyFun r = poll(() => read ? cl.getReply(fun, id) : cl.putEsito(fun, id));
            Assert.NotNull(r);
            if (!read) return r.esito;
            return String.Join("", (string[])r.replyRecord.ToArray(typeof(string)));
        }

        /// <summary>
        /// What a plain active-mode client receives on the data link of a LIST or RETR, before the reply end matches
        /// </summary>
        private static string plain(StreamReader r, StreamWriter w, string cmd, string end = "^2[25][06] ")
        {
            // Port 0 lets the system choose a free port for the data link.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            // PORT sends the port as two bytes, high and low; for example 50000 gives 195,80,
            // because 195 * 256 + 80 = 50000.
            w.Write("PORT 127,0,0,1," + (p / 256) + "," + (p % 256) + "\r\n");
            Assert.StartsWith("200", r.ReadLine());
            w.Write(cmd + "\r\n");
            Assert.StartsWith("125", r.ReadLine());
            // Waits up to 60 s (the argument is in microseconds) for the server to open the data
            // link.
            Assert.True(l.Server.Poll(60000000, SelectMode.SelectRead));
            string s;
            using (TcpClient d = l.AcceptTcpClient())
            {
                d.ReceiveTimeout = 60000;
                // Reads until the server closes the data link, so the whole transfer is returned.
                s = new StreamReader(d.GetStream()).ReadToEnd();
            }
            l.Stop();
            // The default pattern matches completion replies such as 226 or 250; callers pass
            // "^550 " when they expect a failure.
            Assert.Matches(end, r.ReadLine());
            return s;
        }

        private static FTPServer ftpServer()
        {
            ArrayList users = new ArrayList();
            // Each user has a handler type: tts is served by LocalFiles and mem by MemFiles.
            users.Add(new { handClass = typeof(LocalFiles), user = "tts", pass = "secret" });
            users.Add(new { handClass = typeof(MemFiles), user = "mem", pass = "pw" });
            return new FTPServer(users, "127.0.0.1");
        }

        [Fact]
        public void FtpServerAndClientOnLocalFiles()
        {
            TestDir.licence(true);
            FTPServer srv = null;
            FTPClient cl = null;
            SocketTCP<Host> sock = new SocketTCP<Host>();
            using (TestDir t = new TestDir())
            {
                try
                {
                    srv = ftpServer();
                    // paths from the root of the drive, as "c:\" + path on Windows
                    string dir = t.dir.TrimStart('/').Replace('/', '\\') + "\\";
                    File.WriteAllText("a.txt", "alpha\r\n");
                    File.WriteAllText("b.txt", "line1\r\nline2\r\n");

                    // a pass before any user and a wrong pass are refused
                    sock.initialize("127.0.0.1", 21, "ftp", new Host());
                    // 220 is the greeting; the raw socket below checks the login replies one
                    // command at a time.
                    Assert.StartsWith("220", text(sock.getSocket));
                    sock.txSocket("PASS secret\r\n");
                    Assert.StartsWith("530", text(sock.getSocket));
                    sock.txSocket("USER tts\r\n");
                    Assert.StartsWith("331", text(sock.getSocket));
                    sock.txSocket("PASS wrong\r\n");
                    Assert.StartsWith("530", text(sock.getSocket));
                    sock.txSocket("LIST\r\n");
                    // A LIST before a successful login is refused too.
                    Assert.StartsWith("530", text(sock.getSocket));

                    cl = new FTPClient("127.0.0.1", "tts", "secret", "127.0.0.1");
                    string list = (string)run(cl, 1, FunctionFTP.funDir, dir, "A");
                    Assert.Contains("a.txt", list);
                    Assert.Contains("b.txt", list);
                    Assert.Equal("line1\r\nline2\r\n", run(cl, 2, FunctionFTP.funGet, dir + "b.txt", "A"));
                    Assert.Equal("6C696E65310D0A6C696E65320D0A", run(cl, 3, FunctionFTP.funGet, dir + "b.txt", "I"));
                    Assert.True((bool)run(cl, 4, FunctionFTP.funPut, dir + "c.txt", "A", new ArrayList { "uno\r\n", "due\r\n" }));
                    // The poll waits for all 10 characters to be on disk, because the reply can
                    // arrive before the file is complete.
                    Assert.Equal("uno\r\ndue\r\n", poll(() => File.Exists("c.txt") && File.ReadAllText("c.txt").Length == 10 ? File.ReadAllText("c.txt") : null));
                    // Each binary chunk is hex, so "00FF0D0A" and "41" write five bytes.
                    Assert.True((bool)run(cl, 5, FunctionFTP.funPut, dir + "d.bin", "I", new ArrayList { "00FF0D0A", "41" }));
                    Assert.NotNull(poll(() => File.Exists("d.bin") && File.ReadAllBytes("d.bin").Length == 5 ? "" : null));
                    Assert.Equal(new byte[] { 0x00, 0xFF, 0x0D, 0x0A, 0x41 }, File.ReadAllBytes("d.bin"));
                    Assert.True((bool)run(cl, 6, FunctionFTP.funDel, "\\" + dir + "a.txt", "A"));
                    Assert.False(File.Exists("a.txt"));
                    // A second delete of the same file fails, and so does a delete in a folder
                    // that does not exist.
                    Assert.False((bool)run(cl, 7, FunctionFTP.funDel, "\\" + dir + "a.txt", "A"));
                    Assert.False((bool)run(cl, 8, FunctionFTP.funDel, "\\" + dir + "none\\a.txt", "A"));
                    // a file that cannot be made is no success
                    Assert.False((bool)run(cl, 9, FunctionFTP.funPut, dir + "none\\c.txt", "A", new ArrayList { "uno\r\n" }));

                    // a plain active-mode client gets every byte of every transfer, one after another
                    string big = "";
                    for (int i = 0; big.Length < 31890; i++) big += "record " + i + "\r\n";
                    File.WriteAllText("big.txt", big);
                    Directory.CreateDirectory("many");
                    for (int i = 0; i < 41; i++) File.WriteAllText("many/f" + i + ".txt", "x");
                    using (TcpClient c = new TcpClient("127.0.0.1", 21))
                    {
                        c.ReceiveTimeout = 60000;
                        StreamReader r = new StreamReader(c.GetStream());
                        StreamWriter w = new StreamWriter(c.GetStream()) { AutoFlush = true };
                        r.ReadLine();
                        w.Write("USER tts\r\n");
                        r.ReadLine();
                        // another session's user name meanwhile
                        sock.txSocket("USER mem\r\n");
                        Assert.StartsWith("331", text(sock.getSocket));
                        w.Write("PASS secret\r\n");
                        Assert.StartsWith("230", r.ReadLine());
                        // a folder that is not there, and a one-letter name at the root
                        Assert.Equal("", plain(r, w, "LIST " + dir + "none\\", "^550 "));
                        Assert.Equal("", plain(r, w, "LIST x"));
                        // The repeated transfers check that each one delivers all its data before
                        // the next starts; 41 files give 41 line ends.
                        for (int i = 0; i < 200; i++)
                        {
                            Assert.Equal(big, plain(r, w, "RETR " + dir + "big.txt"));
                            Assert.Equal(41, plain(r, w, "LIST " + dir + "many\\").Split('\n').Length - 1);
                        }
                    }
                }
                finally
                {
                    sock.killer();
                    if (cl != null) cl.killer();
                    if (srv != null) srv.killer();
                    TestDir.licence(false);
                }
            }
        }

        [Fact]
        public void FtpServerThroughPlugInHandler()
        {
            TestDir.licence(true);
            FTPServer srv = null;
            FTPClient cl = null;
            try
            {
                // The static store is cleared and seeded, since it keeps its contents between
                // tests.
                lock (MemFiles.files) { MemFiles.files.Clear(); MemFiles.files["one.txt"] = "first\r\n"; }
                cl = new FTPClient("127.0.0.1", "mem", "pw", "127.0.0.1");
                // with no server yet a function ends by its timeout
                new FunctionFTP(cl, 9, FunctionFTP.funDir, "", "A");
                Assert.NotNull(poll(() => cl.getFunFTP().Count == 0 ? "" : null));
                srv = ftpServer();
                Assert.True((bool)run(cl, 1, FunctionFTP.funPut, "two.txt", "A", new ArrayList { "hello\r\n" }));
                // The poll covers appends that finish after the put has already been answered.
                Assert.NotNull(poll(() => { lock (MemFiles.files) return MemFiles.files.ContainsKey("two.txt") && MemFiles.files["two.txt"] == "hello\r\n" ? "" : null; }));
                Assert.Equal("one.txttwo.txt", run(cl, 2, FunctionFTP.funDir, "", "A"));
                Assert.Equal("hello\r\n", run(cl, 3, FunctionFTP.funGet, "two.txt", "A"));
                Assert.True((bool)run(cl, 4, FunctionFTP.funDel, "one.txt", "A"));
                lock (MemFiles.files) Assert.False(MemFiles.files.ContainsKey("one.txt"));

                // the handler fails on a file it does not have
                using (TcpClient c = new TcpClient("127.0.0.1", 21))
                {
                    c.ReceiveTimeout = 60000;
                    StreamReader r = new StreamReader(c.GetStream());
                    StreamWriter w = new StreamWriter(c.GetStream()) { AutoFlush = true };
                    r.ReadLine();
                    w.Write("USER mem\r\n");
                    r.ReadLine();
                    w.Write("PASS pw\r\n");
                    Assert.StartsWith("230", r.ReadLine());
                    // one.txt was deleted above, so the handler lacks it and the RETR ends with
                    // 550 and no data.
                    Assert.Equal("", plain(r, w, "RETR one.txt", "^550 "));
                }
            }
            finally
            {
                if (cl != null) cl.killer();
                if (srv != null) srv.killer();
                TestDir.licence(false);
            }
        }
    }
}
