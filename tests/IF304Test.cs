/*
 * Tests drive the IF304 panel form inside the test process against an IF304Device stub process
 * that plays the board, and check what the panel shows and what the stub logs. Each test writes a
 * config that points at a free port, starts the stub and waits for its banner, then opens the
 * panel. Engine threads update the form through Invoke, so every wait pumps the message loop on
 * this thread. Private fields are reached by reflection to restart the board connection after the
 * licence is granted, and again to stop the connection thread and engine at teardown. The last
 * test instead runs the whole program under mono and closes its window through X11.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using solvaZa.file;
using solvaZa.objectTTS;
using SYRONIX;
using Xunit;

namespace tests
{
    /// <summary>
    /// The IF304 panel against the board stand-in (IF304Device), each job as a user runs it
    /// </summary>
    public class IF304Test
    {
        /// <summary>
        /// Flags for reading the panel's private fields by reflection; Static is included so the
        /// lookup also finds static fields.
        /// </summary>
        private const BindingFlags priv = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        /// <summary>
        /// The shipped confObjectTTS.xml pointed at the board on 127.0.0.1:port
        /// </summary>
        private static void writeConf(int port)
        {
            // The shipped copy next to the test assembly is the template; the edited copy goes to
            // the working directory, so the template itself is never changed.
            string conf = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "confObjectTTS.xml"));
            File.WriteAllText("confObjectTTS.xml", conf.Replace("127.0.0.1:4840", "127.0.0.1:" + port));
        }

        private static Process startBoard(string ip, int port)
        {
            Process p = EngineTest.startStub("IF304Device", ip + " " + port);
            // Waiting for the banner means the stub is listening before the panel tries to
            // connect.
            Assert.True(EngineTest.waitFor(() => EngineTest.outOf(p).Contains("IF304 board on")));
            return p;
        }

        /// <summary>
        /// Polls while the panel's own thread handles the Invoke calls of the engine threads
        /// </summary>
        private static bool waitUI(Func<bool> cond)
        {
            // At most 300 rounds of 100 ms, so a condition gets about 30 seconds before the wait
            // returns false.
            for (int i = 0; i < 300; i++)
            {
                // The form was created on this thread, so Invoke calls from engine threads run
                // only while this pumps the message queue; a plain sleep would never let the panel
                // update.
                Application.DoEvents();
                if (cond()) return true;
                Thread.Sleep(100);
            }
            return false;
        }

        private static T ctl<T>(Form f, string name) where T : Control
        {
            // The search covers nested containers too; a missing name makes the indexer throw
            // instead of returning null.
            return (T)f.Controls.Find(name, true)[0];
        }

        private static bool connected(IF304 f)
        {
            // The tests treat the GreenYellow address box as the connected state; red and gray are
            // the two colours it blinks while not connected.
            return ctl<TextBox>(f, "textBox_IP").BackColor == Color.GreenYellow;
        }

        /// <summary>
        /// Shows the panel, sets the licence state behind it and lets the panel build its board
        /// connection again (the engine's SignalState has just set the flag from the refused
        /// licence); the panel connects to the board
        /// </summary>
        private static IF304 openLicensed(IF304 f)
        {
            // The form is shown first so that its handle exists and Invoke calls from the
            // restarted connection can be delivered.
            f.Show();
            // The licence is granted before the restart, which is reflected out of the private
            // ttsIF304 field on the next line, so the rebuilt connection sees the licensed state.
            TestDir.licence(true);
            ((TTSIF304)typeof(IF304).GetField("ttsIF304", priv).GetValue(f)).restart();
            // Waiting here pumps the message queue, so the colour change posted by the connection
            // thread actually reaches the form.
            Assert.True(waitUI(() => connected(f)));
            return f;
        }

        private static void close(IF304 f, params Process[] boards)
        {
            ((Thread)typeof(IF304).GetField("thIPIF304", priv).GetValue(f)).Abort();
            ((TTSIF304)typeof(IF304).GetField("ttsIF304", priv).GetValue(f)).globalKiller();
            // Before the licence is revoked, the private connection thread is aborted and the
            // engine stopped, so nothing reconnects during teardown.
            TestDir.licence(false);
            // The panel's own closing handler is detached, so disposing the form here runs only
            // the teardown done above.
            f.FormClosing -= f.IF304_FormClosing;
            f.Dispose();
            // Every board stub passed in is killed, including a second one started for a changed
            // address.
            foreach (Process p in boards) p.Kill();
        }

        [Fact]
        public void StartShowsBoardAndRefusedKeyThenConnectsWithLicence()
        {
            using (new TestDir())
            {
                int port = TestDir.freePort();
                writeConf(port);
                Process board = startBoard("127.0.0.1", port);
                IF304 f = new IF304();
                // The panel is shown without a licence, so the first checks see the refused state.
                f.Show();
                try
                {
                    TextBox ip = ctl<TextBox>(f, "textBox_IP"), lic = ctl<TextBox>(f, "textBoxLicence");
                    // Waits until the panel has filled in both the board address and the key text
                    // it shows for the refused licence.
                    Assert.True(waitUI(() => ip.Text == "127.0.0.1" && lic.Text.StartsWith("key = ")));
                    Assert.Equal("opc.tcp://127.0.0.1:" + port, ctl<TextBox>(f, "text_Aduf").Text);
                    // The red licence box is checked right after the wait, which means it turns
                    // red together with the key text.
                    Assert.Equal(Color.Red, lic.BackColor);
                    // blinking until connected
                    Assert.True(waitUI(() => ip.BackColor == Color.Red));
                    Assert.True(waitUI(() => ip.BackColor == Color.Gray));

                    // Once licensed, the panel connects, and the stub must log the client.
                    openLicensed(f);
                    Assert.Contains("client connected", EngineTest.outOf(board));
                }
                finally
                {
                    close(f, board);
                }
            }
        }

        [Fact]
        public void SetIPReconnectsToTheNewBoardAndIgnoresInvalidEntries()
        {
            using (new TestDir())
            {
                int port = TestDir.freePort();
                writeConf(port);
                // Set IP always writes port 4840: a free loopback address takes the second board
                string ip2 = "";
                Random r = new Random();
                // Loops until a candidate address can be bound on 4840; a SocketException means
                // that address and port are taken, so another one is drawn.
                while (ip2 == "")
                {
                    string ip = "127.0." + r.Next(1, 255) + "." + r.Next(2, 255);
                    try
                    {
                        // The listener is stopped at once, so the port is only probed here and
                        // left free for the second stub.
                        TcpListener l = new TcpListener(IPAddress.Parse(ip), 4840);
                        l.Start();
                        l.Stop();
                        ip2 = ip;
                    }
                    catch (SocketException) { }
                }
                Process board = startBoard("127.0.0.1", port), board2 = null;
                IF304 f = openLicensed(new IF304());
                try
                {
                    TextBox setIP = ctl<TextBox>(f, "textBox_SetIP");
                    string conf = File.ReadAllText("confObjectTTS.xml");
                    // Covers text that is no address, too few parts and parts over 255 in the
                    // first and last places; each must be refused.
                    foreach (string bad in new[] { "abc", "1.2.3", "999.1.1.1", "1.2.3.300" })
                    {
                        setIP.Text = bad;
                        ctl<Button>(f, "setIP").PerformClick();
                        Assert.Equal("", setIP.Text);
                        // A refused entry leaves the config file byte for byte as it was, and the
                        // box is emptied all the same.
                        Assert.Equal(conf, File.ReadAllText("confObjectTTS.xml"));
                    }
                    // A refused entry also leaves the existing board connection up.
                    Assert.True(connected(f));

                    // A valid entry empties the box as well and rewrites the config with the fixed
                    // port 4840.
                    setIP.Text = ip2;
                    ctl<Button>(f, "setIP").PerformClick();
                    Assert.Equal("", setIP.Text);
                    // The written address is read back through ConfIP, so the new entry is in the
                    // config and not only in the panel.
                    Assert.Equal("opc.tcp://" + ip2 + ":4840", new ConfIP().getIp());
                    // no board there yet: the new address blinks
                    Assert.True(waitUI(() => ctl<TextBox>(f, "textBox_IP").Text == ip2 && !connected(f)));
                    // The second board starts only after the panel has switched, so the later
                    // connection comes from the reconnect and not from the start.
                    board2 = startBoard(ip2, 4840);
                    Assert.True(waitUI(() => connected(f)));
                    Assert.Equal("opc.tcp://" + ip2 + ":4840", ctl<TextBox>(f, "text_Aduf").Text);
                    Assert.Contains("client connected", EngineTest.outOf(board2));
                }
                finally
                {
                    // a client that never reached its board is not stopped by the engine
                    if (board2 == null)
                    {
                        // A second board is started here if the test failed before starting one,
                        // so the pending client can connect and be stopped with the rest.
                        board2 = startBoard(ip2, 4840);
                        waitUI(() => connected(f));
                    }
                    // Both stubs are passed in so that each is killed with the panel.
                    close(f, board, board2);
                }
            }
        }

        [Fact]
        public void OutputsAndSerialSendsReachTheBoard()
        {
            using (new TestDir())
            {
                int port = TestDir.freePort();
                writeConf(port);
                Process board = startBoard("127.0.0.1", port);
                IF304 f = openLicensed(new IF304());
                try
                {
                    const string dig = "write ns=3;s=Slave.DigitalPort.DigCommand.";
                    // The time value is set before the box is ticked, so the write sent on ticking
                    // carries it.
                    ctl<TextBox>(f, "time1").Text = "10";
                    ctl<CheckBox>(f, "out1").Checked = true;
                    // With time 10 on output 1, ticking the box sends 01A to Output_Disact.
                    Assert.True(waitUI(() => EngineTest.outOf(board).Contains(dig + "Output_Disact = \"01A\"")));
                    ctl<CheckBox>(f, "out1").Checked = false;
                    // Unticking sends the same value to Output_Act.
                    Assert.True(waitUI(() => EngineTest.outOf(board).Contains(dig + "Output_Act = \"01A\"")));
                    // out of 0-15: the box goes back to 0 and 0 is sent
                    ctl<TextBox>(f, "time4").Text = "20";
                    // 20 is outside 0 to 15, so the click resets the box to 0 at once and the
                    // board gets 040 for output 4.
                    ctl<Button>(f, "rep4").PerformClick();
                    Assert.Equal("0", ctl<TextBox>(f, "time4").Text);
                    Assert.True(waitUI(() => EngineTest.outOf(board).Contains(dig + "Output_Act = \"040\"")));

                    // Both serial sends are clicked before any wait, so each port's write is
                    // checked on its own node in the stub's log.
                    ctl<TextBox>(f, "text_RS").Text = "to 232";
                    ctl<Button>(f, "sendRS").PerformClick();
                    ctl<TextBox>(f, "text_RS1").Text = "to 485";
                    ctl<Button>(f, "sendRS1").PerformClick();
                    Assert.True(waitUI(() => EngineTest.outOf(board).Contains("write ns=3;s=Slave.RS232CPort1.RS1DataOut = \"to 232\"")));
                    Assert.True(waitUI(() => EngineTest.outOf(board).Contains("write ns=3;s=Slave.RS232CPort2.RS2DataOut = \"to 485\"")));
                }
                finally
                {
                    close(f, board);
                }
            }
        }

        [Fact]
        public void BoardInputsAppearInThePanel()
        {
            using (new TestDir())
            {
                int port = TestDir.freePort();
                writeConf(port);
                Process board = startBoard("127.0.0.1", port);
                IF304 f = openLicensed(new IF304());
                try
                {
                    // Each stdin line sets a board node in the stub, and the panel must show it
                    // without any user action.
                    board.StandardInput.WriteLine("set ns=3;s=Slave.DigitalPort.DigInput 1010");
                    board.StandardInput.WriteLine("set ns=3;s=Slave.RS232CPort1.RS1DataIn from 232");
                    board.StandardInput.WriteLine("set ns=3;s=Slave.RS232CPort2.RS2DataIn from 485");
                    // The test expects this raw analog value to come out as 5.0 volts and 10.0
                    // current further down.
                    board.StandardInput.WriteLine("set ns=3;s=Slave.AnalogPort.AnalogIn IN2048IN2048");
                    board.StandardInput.WriteLine("set ns=3;s=Slave.BarcodePort.BarcodeIn 8001234567890");
                    // All five inputs are awaited together, because their updates arrive from
                    // engine threads in no fixed order.
                    Assert.True(waitUI(() => ctl<TextBox>(f, "text_Barcode").Text == "8001234567890"
                        && ctl<TextBox>(f, "rsInp").Text == "from 232" && ctl<TextBox>(f, "rs1Inp").Text == "from 485"
                        && ctl<TextBox>(f, "text_AnalogI").Text != "" && ctl<RadioButton>(f, "inp1").Checked));
                    // '0' is on, the first character is input 4
                    Assert.True(ctl<RadioButton>(f, "inp3").Checked);
                    // For 1010 read from input 4 down to input 1, the 0s at the second and fourth
                    // characters switch on inputs 3 and 1, and inputs 4 and 2 stay off.
                    Assert.False(ctl<RadioButton>(f, "inp2").Checked || ctl<RadioButton>(f, "inp4").Checked);
                    // Only the number before the first space is compared, with a tolerance of 1
                    // decimal place.
                    Assert.Equal(5.0, float.Parse(ctl<TextBox>(f, "text_AnalogV").Text.Split(' ')[0]), 1);
                    Assert.Equal(10.0, float.Parse(ctl<TextBox>(f, "text_AnalogI").Text.Split(' ')[0]), 1);
                }
                finally
                {
                    close(f, board);
                }
            }
        }

        /// <summary>
        /// Xlib entry points taken straight from the system library, so the window can be closed
        /// the way a desktop closes it, without a window manager.
        /// </summary>
        [DllImport("libX11.so.6")] private static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")] private static extern IntPtr XDefaultRootWindow(IntPtr d);
        [DllImport("libX11.so.6")] private static extern int XQueryTree(IntPtr d, IntPtr w, out IntPtr root, out IntPtr parent, out IntPtr children, out int n);
        [DllImport("libX11.so.6")] private static extern int XFetchName(IntPtr d, IntPtr w, out IntPtr name);
        [DllImport("libX11.so.6")] private static extern IntPtr XInternAtom(IntPtr d, string name, bool onlyIfExists);
        [DllImport("libX11.so.6")] private static extern int XSendEvent(IntPtr d, IntPtr w, bool propagate, IntPtr mask, long[] ev);
        [DllImport("libX11.so.6")] private static extern int XCloseDisplay(IntPtr d);

        /// <summary>
        /// Does what a window manager's close button does: WM_DELETE_WINDOW to the windows named
        /// name
        /// </summary>
        private static void closeWindow(string name)
        {
            // A null display name makes Xlib use the DISPLAY environment variable.
            IntPtr d = XOpenDisplay(IntPtr.Zero);
            // Only the direct children of the root window are searched, and n is their count.
            XQueryTree(d, XDefaultRootWindow(d), out IntPtr root, out IntPtr parent, out IntPtr children, out int n);
            for (int i = 0; i < n; i++)
            {
                // children is a native array of window ids, each the size of a pointer.
                IntPtr w = Marshal.ReadIntPtr(children, i * IntPtr.Size);
                // Windows without a name, where XFetchName returns 0, and windows with another
                // name are skipped.
                if (XFetchName(d, w, out IntPtr wn) == 0 || Marshal.PtrToStringAnsi(wn) != name) continue;
                // XClientMessageEvent on 64 bits: type, serial, send_event, display, window,
                // message_type, format, data
                long[] ev = new long[24];
                // The first slot is the event type, the client-message event that matches the
                // fields listed above.
                ev[0] = 33;
                // The target window goes into the window slot; the serial, send_event and display
                // slots stay 0.
                ev[4] = (long)w;
                // message_type names the protocol family that the close request belongs to.
                ev[5] = (long)XInternAtom(d, "WM_PROTOCOLS", false);
                // Format 32 means the data part is read as long items, so the first data long
                // holds the atom.
                ev[6] = 32;
                ev[7] = (long)XInternAtom(d, "WM_DELETE_WINDOW", false);
                // An empty event mask sends the event to the client that created the window, which
                // is the program under test.
                XSendEvent(d, w, false, IntPtr.Zero, ev);
            }
            // The display is closed once per call, after every matching window has been sent the
            // request.
            XCloseDisplay(d);
        }

        [Fact]
        public void ClosingTheWindowEndsTheProgram()
        {
            using (TestDir dir = new TestDir())
            {
                writeConf(TestDir.freePort());
                // The program runs in its own process, so its exit code path is tested and not a
                // form inside the test process.
                ProcessStartInfo pi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SYRONIX.exe") + "\"");
                pi.UseShellExecute = false;
                pi.RedirectStandardOutput = true;
                pi.WorkingDirectory = dir.dir;
                // MONO_IOMAP=all makes mono match file names without regard to case or path
                // separators.
                pi.EnvironmentVariables["MONO_IOMAP"] = "all";
                Process p = Process.Start(pi);
                // Standard output is read asynchronously, so a full pipe cannot block the program
                // before it exits.
                p.BeginOutputReadLine();
                try
                {
                    // the window may not be there yet: close until the program has ended
                    Assert.True(EngineTest.waitFor(() => { closeWindow("IF304"); return p.WaitForExit(500); }));
                }
                finally
                {
                    // A program that never reacted to the close request is killed, so no process
                    // is left running after the test.
                    if (!p.HasExited) p.Kill();
                }
            }
        }
    }
}
