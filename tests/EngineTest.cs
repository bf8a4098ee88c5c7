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
            string hwo = "";
            for (int k = 0; k < 16; k++)
                hwo += "<Hwo tipHwo=\"" + k + "\" existHwo=\"1\" confHwo=\"0\" lockHwo=\"0\" setupHwo=\"0\" setupStr=\"\"><parmHwo /><checkHwo /></Hwo>";
            string parm = "<obj str=\"127.0.0.1\" />";
            for (int k = 1; k < 6; k++) parm += "<obj str=\"\" />";
            parm += "<obj str=\"" + port + "\" />";
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Configurazioni>" +
                "<Master add=\"1\" position=\"0\" application=\"0\" type=\"IF304\" desc=\"banco\" confM=\"1\" logM=\"0\"><parmMast>" + parm +
                "</parmMast><slaveA><Slave add=\"1\" position=\"0\" application=\"0\" type=\"S00\" desc=\"s1\"><hwoA>" + hwo +
                "</hwoA></Slave></slaveA></Master></Configurazioni>";
        }

        public static int freePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static Process startStub(string name, string args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".exe");
            ProcessStartInfo pi = new ProcessStartInfo("mono", "\"" + exe + "\" " + args);
            pi.UseShellExecute = false;
            pi.RedirectStandardInput = true;
            pi.RedirectStandardOutput = true;
            Process p = Process.Start(pi);
            p.OutputDataReceived += (s, e) => { lock (p) { output[p.Id] = (output.ContainsKey(p.Id) ? output[p.Id] : "") + e.Data + "\n"; } };
            p.BeginOutputReadLine();
            return p;
        }
        public static System.Collections.Generic.Dictionary<int, string> output = new System.Collections.Generic.Dictionary<int, string>();
        public static string outOf(Process p) { lock (p) { return output.ContainsKey(p.Id) ? output[p.Id] : ""; } }

        public static bool waitFor(Func<bool> cond)
        {
            for (int i = 0; i < 300; i++)
            {
                if (cond()) return true;
                Thread.Sleep(100);
            }
            return false;
        }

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
                File.WriteAllText("confObjectTTS.xml", confMaster(port));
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
                    Assert.Equal(0, man.getStateMaster(1));
                    Assert.True(waitFor(() => outOf(term).Contains("received ???20")));
                    Assert.True(waitFor(() => man.getStateSlave(1, 1) == 0));

                    term.StandardInput.WriteLine("011012345");
                    EvStrTTS bar = waitEvent(tts, "BARCOD");
                    Assert.NotNull(bar);
                    Assert.Equal(1, bar.isl);
                    Assert.Equal(1, bar.ish);
                    Assert.Equal("011012345", bar.frame);

                    man.IPTTS[1].getTTS(1).getlunit(3).s_dat("HELLO");
                    Assert.True(waitFor(() => outOf(term).Contains("received 0130HELLO")));

                    man.deactMaster(1);
                    EvStrTTS off = waitEvent(tts, "isMasterOnline");
                    Assert.True(off != null && !off.conn);
                    Assert.Equal(1, man.getStateMaster(1));
                }
                finally
                {
                    tts.globalKiller();
                    term.Kill();
                }
            }
        }
    }
}
