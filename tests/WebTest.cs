/*
 * Tests the StrTTS configuration web server end to end over raw TCP. Each test runs in a TestDir,
 * where startWeb writes serverHTTP.ini and confObjectTTS.xml and starts a StrTTS through
 * ConfigTest. The test then sends hand-built GET or POST requests and checks both the raw answers
 * and the stored configuration. Requests go through http, which waits until the port accepts
 * connections and reads until complete reports the whole body. stopWeb must run in a finally
 * block, because it is where the server's threads are ended and the licence switch is turned off.
 */
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using solvaZa.manHTTP;
using solvaZa.objectTTS.StructDat;
using solvaZa.userTTS;
using Xunit;

namespace tests
{
    /// <summary>
    /// The web configuration server behind the licence (set from the test), with Debian's php-cgi
    /// and the stand-in front end of stubs/webfront
    /// </summary>
    public class WebTest
    {
        /// <summary>
        /// Builds stubs/webfront beside the folder that holds this source file, using the
        /// compile-time caller path, so the result does not depend on the working directory that
        /// TestDir changes.
        /// </summary>
        private static string webfront([CallerFilePath] string me = "")
        {
            return Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(me)), "stubs", "webfront");
        }

        /// <summary>
        /// Writes both files into the current directory, so it must run inside a TestDir. The web
        /// folder is the given one, or the webfront folder when web is null.
        /// </summary>
        private static StrTTS startWeb(out int port, string web = null)
        {
            port = TestDir.freePort();
            File.WriteAllText("serverHTTP.ini", "port=" + port + "\nuser=\npassword=\n");
            File.WriteAllText("confObjectTTS.xml", ConfigTest.conf("press line", "M1", "opc.tcp://127.0.0.1:1", "TTS_VAC", web ?? webfront()));
            ConfigTest.licence(true);
            return ConfigTest.start(new StrTTS(), true);
        }

        // The server, started by every licensed initialize, has no stop of its own: its threads are ended here
        internal static void stopWeb(StrTTS s)
        {
            // globalKiller runs first; the HTTPServer is then read from a private field, and null
            // is tolerated.
            s.globalKiller();
            HTTPServer h = (HTTPServer)typeof(StrTTS).GetField("serverHTTP", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(s);
            if (h != null && h.listBrowser != null)
            {
                // ToArray takes a copy, so each browser handler can be killed while the list
                // itself may change.
                foreach (HandleBrowser<ManRequest> b in h.listBrowser.ToArray()) b.killer();
                // The inner listener is reached by reflection and its killer method is invoked by
                // name.
                object tcp = typeof(HTTPServer).GetField("serverHTTP", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(h);
                tcp.GetType().GetMethod("killer").Invoke(tcp, null);
                h.endthr = false;
            }
            ConfigTest.licence(false);
        }

        // One request; the answer up to its Content-Length, or whatever comes before the server closes
        private static string http(int port, string request)
        {
            // the server starts listening on a thread of its own after initialize
            ConfigTest.waitFor(() => { try { new TcpClient("127.0.0.1", port).Close(); return true; } catch (SocketException) { return false; } }, "server listening");
            // This is a second connection for the real request; the probe connection inside
            // waitFor is closed at once.
            using (TcpClient c = new TcpClient("127.0.0.1", port))
            {
                // With a 30-second read timeout, a server that never answers makes Read throw, so
                // the test fails instead of hanging.
                c.ReceiveTimeout = 30000;
                NetworkStream ns = c.GetStream();
                byte[] b = Encoding.ASCII.GetBytes(request);
                ns.Write(b, 0, b.Length);
                string ans = "";
                byte[] buf = new byte[8192];
                int n;
                // complete is checked before every Read, so reading stops once the body is in even
                // if the socket stays open. A Read returning 0 ends the loop when the server
                // closes first.
                while (!complete(ans) && (n = ns.Read(buf, 0, buf.Length)) > 0)
                    ans += Encoding.ASCII.GetString(buf, 0, n);
                return ans;
            }
        }

        private static bool complete(string ans)
        {
            // This is true only when the header end is found, a Content-Length is present and that
            // many characters follow it. For example, with the header end at index 100 and
            // Content-Length: 5, ans.Length must be at least 109.
            int h = ans.IndexOf("\r\n\r\n");
            Match m = Regex.Match(ans, "Content-Length: (\\d+)");
            return h != -1 && m.Success && ans.Length - h - 4 >= int.Parse(m.Groups[1].Value);
        }

        private static string get(int port, string uri)
        {
            return http(port, "GET /" + uri + " HTTP/1.1\r\nHost: 127.0.0.1\r\nConnection: close\r\n\r\n");
        }

        private static string post(int port, string body)
        {
            // body.Length stands for the byte count only because the body is ASCII. The JSON is
            // sent without percent-encoding.
            return http(port, "POST /index.php HTTP/1.1\r\nHost: 127.0.0.1\r\nConnection: close\r\n" +
                "Content-Type: application/x-www-form-urlencoded\r\nContent-Length: " + body.Length + "\r\n\r\n" + body);
        }

        [Fact]
        public void GetOfAPhpPageHandsTheBundleToPhpCgiAndAMissingFileGetsNoPage()
        {
            using (new TestDir())
            {
                int port;
                // the front end with a style sheet and a script that fails beside it
                File.Copy(Path.Combine(webfront(), "index.php"), "index.php");
                File.WriteAllText("style.css", "pre { color: red }\n");
                File.WriteAllText("broken.php", "<?php exit(1);\n");
                // The temp directory itself is the web folder, so the three files written above
                // are served from it.
                StrTTS s = startWeb(out port, Directory.GetCurrentDirectory());
                try
                {
                    string page = get(port, "index.php");
                    Assert.StartsWith("HTTP/1.1 200 OK", page);
                    Assert.Contains("<pre id=\"method\">GET</pre>", page);
                    Assert.Contains("<pre id=\"query\">varJson=[[{\"structMach\":{\"type\":\"M1\"", page);
                    Assert.Contains("\"item\":\"ns=3;s=Slave.BarcodePort.BarcodeIn\"", page);
                    Assert.Contains("\"desc\":\"press line\",\"confM\"", page);
                    Assert.Contains("\"hostCon\":\"TTS_VAC\"", page);
                    Assert.Contains("\"portVAC\": \"1500\"", page);

                    // A missing PHP file must give 404, and a script exiting with status 1 must
                    // give 500.
                    Assert.StartsWith("HTTP/1.1 404 ", get(port, "missing.php"));
                    Assert.StartsWith("HTTP/1.1 500 ", get(port, "broken.php"));
                    page = get(port, "style.css");
                    Assert.Contains("\r\nContent-Type: text/css\r\n", page);
                    // EndsWith checks that the style sheet comes back unchanged right after the
                    // headers.
                    Assert.EndsWith("\r\n\r\npre { color: red }\n", page);
                }
                finally { stopWeb(s); }
            }
        }

        [Fact]
        public void PostApplyStoresTheConfigurationAndAMalformedBodyChangesNothing()
        {
            using (new TestDir())
            {
                int port;
                StrTTS s = startWeb(out port);
                try
                {
                    string js = "[[{\"type\":\"M9\",\"desc\":\"oven\",\"typeCon\":\"OPC_client UA\",\"eUrl\":\"opc.tcp://127.0.0.9:4840\",\"log\":\"true\"," +
                        "\"tags\":[{\"row\":\"1.csv\",\"item\":\"ns=3;s=T\",\"varType\":\"String\",\"access\":\"Read\",\"comment\":\"t\"}]}]," +
                        "[{\"add\":\"5\",\"type\":\"IF304\",\"desc\":\"oven line\",\"parmMast\":[\"127.000.000.075\"],\"slaveA\":[]}],[],[]," +
                        "{\"hostCon\":\"DB_Connection\",\"structIniVAC\":{\"ipMaster\":\"127.0.0.75\",\"portVAC\":\"1600\"}}]";
                    string page = post(port, "apply=1&confJs=" + js);
                    Assert.Contains("<pre id=\"method\">POST</pre>", page);
                    Assert.Contains("\"desc\":\"oven line\"", page);

                    // The getAllConf slots read here are 2 for machines, 0 for masters, 3 for the
                    // host connection and 4 for the OPC bundles. Log "true" comes back as "1", and
                    // row "1.csv" comes back as "1".
                    ArrayList c = s.getAllConf();
                    StructMachine m = (StructMachine)Assert.Single((ArrayList)c[2]);
                    Assert.Equal(new[] { "M9", "opc.tcp://127.0.0.9:4840", "1" }, new[] { m.type, m.eUrl, m.log });
                    Assert.Equal("oven line", ((StructMaster)Assert.Single((ArrayList)c[0])).desc);
                    Assert.Equal("DB_Connection", ((ArrayList)c[3])[0]);
                    Assert.Equal("1", ((solvaZa.objectTTS.OPC.FieldOPC)((System.Collections.Generic.List<solvaZa.objectTTS.OPC.BundOPC>)c[4])[0].tabOPC[0]).row);

                    // A fresh GET must show the applied host connection and VAC port.
                    page = get(port, "index.php");
                    Assert.Contains("\"hostCon\":\"DB_Connection\"", page);
                    Assert.Contains("\"portVAC\":\"1600\"", page);

                    string stored = File.ReadAllText("confObjectTTS.xml");
                    // The truncated JSON still gets a POST page, but the stored XML must stay
                    // identical to the copy taken before.
                    Assert.Contains("<pre id=\"method\">POST</pre>", post(port, "apply=1&confJs=[[{\"type\":\"M8\""));
                    Assert.Equal(stored, File.ReadAllText("confObjectTTS.xml"));
                }
                finally { stopWeb(s); }
            }
        }
    }
}
