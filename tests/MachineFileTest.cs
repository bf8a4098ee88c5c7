/*
 * Runs File_RW, EUROMAP 63 and FTP_client machines against real files, a session folder, FTP
 * servers and the project's own FTPServer. Each test writes confObjectTTS.xml through
 * startMachines, which initializes a StrTTS, switches the licence on and restarts the named
 * machines. The test then drains the COM queue with frame. Machine frames have the form "row = N
 * name = X value = V", and a file ends with a frame whose value is EOF. Some tests also call
 * putMachine, delMachine or selectDB on a machine taken from the Ttsman. Every test calls stop in
 * a finally block, so the licence flag is off again for the next test.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using solvaZa;
using solvaZa.machine;
using solvaZa.manFTP;
using solvaZa.objectTTS;
using solvaZa.objectTTS.StructDat;
using solvaZa.userTTS;
using Xunit;

namespace tests
{
    /// <summary>
    /// Machine kinds over files: File_RW (text, PDF, xlsx), EUROMAP 63 over a folder, FTP
    /// </summary>
    public class MachineFileTest
    {
        /// <summary>
        /// A Machine element of confObjectTTS.xml, read every second
        /// </summary>
        public static string mach(string type, string typeCon, string eUrl, string tabFile, string user, string add, string vc)
        {
            // Values are pasted into the attributes unescaped, so callers pass text without quotes
            // or ampersands. password is always written empty, and tests that need one replace
            // password="" in the result.
            return "<Machine type=\"" + type + "\" desc=\"m\" typeCon=\"" + typeCon + "\" eUrl=\"" + eUrl + "\" tabFile=\"" + tabFile +
                "\" user=\"" + user + "\" password=\"\" add=\"" + add + "\" vc=\"" + vc + "\" position=\"0\" cadenza=\"1|SEC\" log=\"0\" />";
        }

        /// <summary>
        /// Starts the engine with the machines (and OPC tables) given, then builds the named
        /// machines again behind the licence flag
        /// </summary>
        public static StrTTS startMachines(string elements, params string[] types)
        {
            // The relative name lands in the working directory, the same one the tests' other
            // relative paths ("in/data.txt", "out.txt") use.
            File.WriteAllText("confObjectTTS.xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Configurazioni>" + elements + "</Configurazioni>");
            StrTTS tts = new StrTTS();
            tts.setFl_extpar(true);
            tts.setFl_COM(true);
            tts.initialize();
            TestDir.licence(true);
            // The machines built by initialize came before the licence was switched on, so each
            // listed type is built again. The names must equal the type attributes written into
            // elements.
            foreach (string type in types) tts.getTtsManInst().restartMachine(type);
            return tts;
        }

        public static void stop(StrTTS tts)
        {
            tts.globalKiller();
            // Switching the licence off after globalKiller leaves the next test starting
            // unlicensed.
            TestDir.licence(false);
        }

        /// <summary>
        /// MACHINE frames seen so far, kept across calls until one holding the text arrives
        /// </summary>
        public static bool frame(StrTTS tts, List<string> seen, string text)
        {
            // Each poll empties the whole queue and keeps only MACHINE frames in seen. Because the
            // caller owns the list, frames drained while waiting for one text still satisfy a
            // later call or an Assert.Contains on seen.
            return EngineTest.waitFor(() =>
            {
                EvStrTTS e;
                while ((e = tts.readQueCOM()) != null)
                    if (e.evTTS == "MACHINE") seen.Add(e.frame);
                return seen.Exists(f => f.Contains(text));
            });
        }

        [Fact]
        public void FileRWReadsTextLinesThenEOFWritesAndDeletes()
        {
            using (TestDir d = new TestDir())
            {
                Directory.CreateDirectory("in");
                // The first line ends in CRLF and the second in LF; the asserts expect both values
                // without their terminators.
                File.WriteAllText("in/data.txt", "first line\r\nsecond line\n");
                // a first line with a tab after a short field, in UTF-8
                File.WriteAllText("in/tab.txt", "A\tB\nC\n");
                // a file that cannot be read beside one that can
                Directory.CreateDirectory("links");
                File.WriteAllText("links/a.txt", "kept\n");
                // This needs the Unix ln tool; lost.txt points at a file that does not exist.
                System.Diagnostics.Process.Start("ln", "-s missing links/lost.txt").WaitForExit();
                // The user attribute carries the character set. F3 and F4 scan the same wildcard
                // folder, one in US-ASCII and one in UTF-8.
                StrTTS tts = startMachines(mach("F1", "File_RW", "", d.dir + "/in/data.txt", "US-ASCII", "", "") + mach("F2", "File_RW", "", d.dir + "/in/tab.txt", "UTF-8", "", "") +
                    mach("F3", "File_RW", "", d.dir + "/links/*.txt", "US-ASCII", "", "") + mach("F4", "File_RW", "", d.dir + "/links/*.txt", "UTF-8", "", ""), "F1", "F2", "F3", "F4");
                try
                {
                    List<string> seen = new List<string>();
                    // The rows of data.txt come before its EOF, so once EOF is seen they are
                    // already in seen.
                    Assert.True(frame(tts, seen, "name = data.txt value = EOF"));
                    Assert.Contains("row = 1 name = data.txt value = first line", seen);
                    Assert.Contains("row = 2 name = data.txt value = second line", seen);
                    Assert.True(frame(tts, seen, "name = tab.txt value = EOF"));
                    // The tab survives inside the value rather than splitting the line.
                    Assert.Contains("row = 1 name = tab.txt value = A\tB", seen);
                    // the dangling link gives no end marker in either character set (later markers of a.txt end whole scans)
                    Assert.True(EngineTest.waitFor(() => frame(tts, seen, "name = a.txt value = EOF") && seen.FindAll(f => f.Contains("name = a.txt value = EOF")).Count > 3));
                    Assert.DoesNotContain(seen, f => f.Contains("lost.txt"));
                    Machine<StructMachine, object> m = tts.getTtsManInst().getMachine("F1");
                    Assert.True(m.putMachine("out.txt", new List<string> { "A", "B" }));
                    // The \r is removed so the check holds whichever line ending putMachine
                    // writes.
                    Assert.Equal("A\nB\n", File.ReadAllText("out.txt").Replace("\r", ""));
                    Assert.True(m.delMachine("out.txt"));
                    Assert.False(File.Exists("out.txt"));
                }
                finally { stop(tts); }
            }
        }
    
        /// <summary>
        /// The public fields code and qty are the columns that the Excel reader and writer map a
        /// row onto.
        /// </summary>
        public class Row { public string code; public string qty; }

        [Fact]
        public void FileRWReadsPdfPageAndWrittenSheetRows()
        {
            using (TestDir d = new TestDir())
            {
                Directory.CreateDirectory("pdf");
                Directory.CreateDirectory("xls");
                UglyToad.PdfPig.Writer.PdfDocumentBuilder b = new UglyToad.PdfPig.Writer.PdfDocumentBuilder();
                // Order 42 is placed at y 700, above Qty 7 at y 680, so it is read first on the
                // page.
                UglyToad.PdfPig.Writer.PdfPageBuilder pg = b.AddPage(UglyToad.PdfPig.Content.PageSize.A4);
                UglyToad.PdfPig.Writer.PdfDocumentBuilder.AddedFont font = b.AddStandard14Font(UglyToad.PdfPig.Fonts.Standard14Fonts.Standard14Font.Helvetica);
                pg.AddText("Order 42", 12, new UglyToad.PdfPig.Core.PdfPoint(50, 700), font);
                pg.AddText("Qty 7", 12, new UglyToad.PdfPig.Core.PdfPoint(50, 680), font);
                File.WriteAllBytes("pdf/doc.pdf", b.Build());
                File.Copy("pdf/doc.pdf", "pdf/doc2.pdf");
                // the file listed first is not a PDF: the one after it is still read
                string[] pdfs = Array.ConvertAll(new DirectoryInfo("pdf").GetFiles(), f => f.Name);
                File.WriteAllText("pdf/" + pdfs[0], "not a PDF");
                // a blank row, and an empty cell that keeps its place
                new solvaZa.MSDocument.WriteExcelFile<Row, Row>(d.dir + "/xls/book.xlsx").setListFromExcel("S1",
                    new List<Row> { new Row { code = "code", qty = "qty" }, new Row { code = "A2", qty = "7" }, new Row(), new Row { code = "B3", qty = "9" }, new Row { code = "B3" } }, null);
                // a row is added when the filter cannot be compared; a workbook that cannot be
                // read stays as it was, and the writer learns it
                Directory.CreateDirectory("old");
                string list = d.dir + "/old/list.xlsx";
                solvaZa.MSDocument.WriteExcelFile<Row, Row> w = new solvaZa.MSDocument.WriteExcelFile<Row, Row>(list);
                w.setListFromExcel("S1", new List<Row> { new Row { code = "C1", qty = "1" }, new Row { qty = "3" } }, null);
                // The filter Row has only qty set. The expected result below shows that C2 is
                // appended after C1 and the row with no code.
                w.setListFromExcel("S1", new List<Row> { new Row { code = "C2", qty = "2" } }, new Row { qty = "2" });
                Assert.Equal(new[] { "C1|1", "|3", "C2|2" }, new solvaZa.MSDocument.ReadExcelFile<Row>(list).getListFromExcel(new Row()).ConvertAll(r => r.code + "|" + r.qty));
                File.WriteAllText("old/notes.xlsx", "not a workbook");
                // The broken workbook must throw and, by the next line, keep its bytes unchanged.
                Assert.ThrowsAny<Exception>(() => new solvaZa.MSDocument.WriteExcelFile<Row, Row>(d.dir + "/old/notes.xlsx").setListFromExcel("S1", new List<Row> { new Row { code = "C4" } }, null));
                Assert.Equal("not a workbook", File.ReadAllText("old/notes.xlsx"));
                StrTTS tts = startMachines(mach("P1", "File_RW", "", d.dir + "/pdf/*.pdf", "US-ASCII", "", ""), "P1");
                try
                {
                    List<string> seen = new List<string>();
                    Assert.True(frame(tts, seen, "value = EOF"));
                    // Each text line of the page is followed by "||" in the single row value.
                    Assert.Contains("row = 1 name = " + pdfs[1] + " value = Order 42||Qty 7||", seen);
                }
                finally { stop(tts); }
                tts = startMachines(mach("X1", "File_RW", "", d.dir + "/xls/book.xlsx", "US-ASCII", "", ""), "X1");
                try
                {
                    // "code|B3" keeps only rows whose code column is B3, so the A2 row never
                    // appears.
                    tts.getTtsManInst().getMachine("X1").selectDB(new Row(), "code|B3");
                    List<string> seen = new List<string>();
                    Assert.True(frame(tts, seen, "value = EOF"));
                    // The first B3 row gives "B3||9": code, the separator, then qty.
                    Assert.Contains("row = 1 name = book.xlsx value = B3||9", seen);
                    // The second B3 row's empty qty still leaves the separator, so its value ends
                    // in "B3||". It may only come with a later scan, hence the repeated wait.
                    Assert.True(EngineTest.waitFor(() => frame(tts, seen, "value = EOF") && seen.Exists(f => f.EndsWith("name = book.xlsx value = B3||"))));
                    Assert.DoesNotContain(seen, f => f.Contains("A2"));
                }
                finally { stop(tts); }
            }
        }
    
        /// <summary>
        /// An EUROMAP 63 machine E1 with the job that reports two parameters
        /// </summary>
        private static string euromap63(string tabFile, string add)
        {
            string rows = "";
            int r = 0;
            // The four job lines become FieldOPC rows 1 to 4. Their quotes are turned into &quot;
            // because the item attribute is itself quoted.
            foreach (string l in new[] { "JOB 1 RESPONSE \"JOB1.LOG\";", "REPORT REP0001 REWRITE \"DATA.DAT\"", "START IMMEDIATE STOP NEVER CYCLIC SHOT 1", "PARAMETERS ActCntCyc, ActTimCyc;" })
                rows += "<FieldOPC row=\"" + (++r) + "\" item=\"" + l.Replace("\"", "&quot;") + "\" varType=\"String\" access=\"Read\" comment=\"\" />";
            // The TabOPC block is tied to the machine by typeMach E1, which equals the Machine's
            // type.
            return mach("E1", "EUROMAP63", "", tabFile, "", add, "") + "<TabOPC typeMach=\"E1\"><tabOPC>" + rows + "</tabOPC></TabOPC>";
        }

        private static void euromap63Row(StrTTS tts, System.Diagnostics.Process machine)
        {
            List<string> seen = new List<string>();
            Assert.True(frame(tts, seen, "name = EuromapData value = "));
            // 4711 and 12.5 are the values the test writes to euromap63.txt, and row 0 ends with
            // them in PARAMETERS order.
            Assert.Contains(seen, f => f.StartsWith("row = 0 name = EuromapData value = ") && f.EndsWith(",4711,12.5"));
            Assert.Contains("received SESS0000.REQ: REQ_0001 EXECUTE \"REQTTS.JOB\";", EngineTest.outOf(machine));
            // DATA.DAT and the session response must be removed from the folder after the row is
            // taken.
            Assert.True(EngineTest.waitFor(() => !File.Exists("sess/DATA.DAT") && !File.Exists("sess/SESS0000.RSP")));
        }

        [Fact]
        public void Euromap63JobRunsAndDataLinesBecomeRowsThenTheFileGoes()
        {
            using (TestDir d = new TestDir())
            {
                Directory.CreateDirectory("sess");
                File.WriteAllText("euromap63.txt", "ActCntCyc=4711\nActTimCyc=12.5\n");
                System.Diagnostics.Process machine = EngineTest.startStub("Euromap63Machine", "sess");
                // tabFile is the session folder shared with the machine stub; add is "1" here and
                // "0" in the FTP test.
                StrTTS tts = startMachines(euromap63(d.dir + "/sess", "1"), "E1");
                try
                {
                    euromap63Row(tts, machine);
                    // a job put from a file: its log has the file's lines
                    File.WriteAllLines("put.job", new[] { "JOB 2 RESPONSE \"JOB1.LOG\";", "GETID;" });
                    // An empty list with a file path sends the file's lines as the job, which the
                    // stub's output shows at the next line.
                    Assert.True(tts.getTtsManInst().getMachine("E1").putMachine(d.dir + "/put.job", new List<string>()));
                    Assert.Contains("job REQTTS.JOB: JOB 2 RESPONSE", EngineTest.outOf(machine));
                    // a job the machine, now off, never answers is no success
                    machine.Kill();
                    machine.WaitForExit();
                    // With the stub gone no response arrives, and putMachine reports false.
                    Assert.False(tts.getTtsManInst().getMachine("E1").putMachine(d.dir + "/put.job", new List<string>()));
                }
                finally
                {
                    stop(tts);
                    // The kill in the try block may not have run if an earlier assert failed.
                    if (!machine.HasExited) machine.Kill();
                }
            }
        }

        [Fact]
        public void Euromap63OverTheMachinesFtpServerInPassiveMode()
        {
            using (TestDir d = new TestDir())
            {
                Directory.CreateDirectory("sess");
                File.WriteAllText("euromap63.txt", "ActCntCyc=4711\nActTimCyc=12.5\n");
                System.Diagnostics.Process machine = EngineTest.startStub("Euromap63Machine", "sess");
                // the machine's own FTP server (it offers PASV), serving the folder that holds the session folder
                System.Diagnostics.ProcessStartInfo pi = new System.Diagnostics.ProcessStartInfo("/usr/bin/python3", "-m pyftpdlib -i 127.0.0.1 -p 21 -w -u user -P pw -d \"" + d.dir + "\"");
                pi.UseShellExecute = false;
                pi.RedirectStandardError = true;
                System.Diagnostics.Process ftp = System.Diagnostics.Process.Start(pi);
                string log = "";
                // pi serves as the lock object for log, which the stderr reader thread appends to
                // while the test reads it.
                ftp.ErrorDataReceived += (s, e) => { lock (pi) log += e.Data + "\n"; };
                ftp.BeginErrorReadLine();
                string conf = euromap63("\\\\127.0.0.1\\sess|user", "0");
                StrTTS tts = null;
                try
                {
                    Assert.True(EngineTest.waitFor(() => { lock (pi) return log.Contains("starting FTP server"); }));
                    // a wrong password: every login is refused and nothing is written
                    tts = startMachines(conf.Replace("password=\"\"", "password=\"bad\""), "E1");
                    // At least two refused logins show that the machine keeps retrying.
                    Assert.True(EngineTest.waitFor(() => { lock (pi) return System.Text.RegularExpressions.Regex.Matches(log, "failed login").Count >= 2; }));
                    EvStrTTS ev;
                    while ((ev = tts.readQueCOM()) != null) Assert.False(ev.evTTS == "MACHINE" && ev.frame.Contains("EuromapData"));
                    Assert.Empty(Directory.GetFiles("sess"));
                    stop(tts);
                    // startMachines rewrites the configuration, now with the right password, so
                    // the same E1 runs again.
                    tts = startMachines(conf.Replace("password=\"\"", "password=\"pw\""), "E1");
                    euromap63Row(tts, machine);
                    // the library's client in passive mode reads the listing and the files too
                    solvaZa.machine.manFile.FTPclient cl = new solvaZa.machine.manFile.FTPclient("127.0.0.1", "", "user", "pw");
                    cl.setPassive(true);
                    List<string> names = new List<string>();
                    // listFileFtp may return null, and the loop guard allows for that.
                    for (IEnumerator n = cl.listFileFtp(); n != null && n.MoveNext(); ) names.Add((string)n.Current);
                    Assert.Contains("euromap63.txt", names);
                    Assert.Equal(new List<string> { "ActCntCyc=4711", "ActTimCyc=12.5" }, cl.getFtp("euromap63.txt"));
                    cl.closeFTP();
                    // a function the server refuses stops its passive data link too
                    FTPClient fc = new FTPClient("127.0.0.1", "user", "pw", "127.0.0.1");
                    fc.setPassive(true);
                    FunctionFTP f = new FunctionFTP(fc, 1, FunctionFTP.funGet, "missing.txt", "A");
                    // The function leaves the client's list once it is finished, even though the
                    // server refused it.
                    Assert.True(EngineTest.waitFor(() => !fc.getFunFTP().Contains(f)));
                    fc.killer();
                    BindingFlags priv = BindingFlags.NonPublic | BindingFlags.Instance;
                    // This reads private fields by reflection, so renaming clientTCPPasv or endthr
                    // breaks the test.
                    object pasv = typeof(FunctionFTP).GetField("clientTCPPasv", priv).GetValue(f);
                    Assert.False((bool)pasv.GetType().GetField("endthr", priv).GetValue(pasv));
                    // the machine's worker closes its FTP client after its last pass (licensed), the server is stopped only then
                    object mf = typeof(ManEuromap63).GetField("manFile", priv).GetValue(typeof(Machine<StructMachine, object>).GetField("manEuromap63", priv).GetValue(tts.getTtsManInst().getMachine("E1")));
                    tts.globalKiller();
                    Assert.True(EngineTest.waitFor(() => typeof(solvaZa.machine.manFile.FTPclient).GetField("client", priv).GetValue(mf) == null));
                }
                finally
                {
                    // stop runs globalKiller again and switches the licence off.
                    if (tts != null) stop(tts);
                    machine.Kill();
                    ftp.Kill();
                    // the next test's server takes port 21
                    ftp.WaitForExit();
                }
            }
        }

        [Fact]
        public void FtpClientMachineReadsPutsAndDeletes()
        {
            using (TestDir d = new TestDir())
            {
                Directory.CreateDirectory("in");
                File.WriteAllText("in/data.txt", "first line\r\nsecond line\r\n");
                // the project's own server takes "\dir\sub\" paths
                string dir = d.dir.Replace('/', '\\') + "\\in\\";
                // The engine starts before the server exists, and frame below waits until a
                // connection succeeds.
                StrTTS tts = startMachines(mach("T1", "FTP_client", "127.0.0.1", dir + "data.txt", "tts", "", "").Replace("password=\"\"", "password=\"secret\""), "T1");
                FTPServer srv = null;
                try
                {
                    // The handler type and the credentials equal the user and password given to
                    // T1.
                    srv = new FTPServer(new ArrayList { new { handClass = typeof(NetworkTest.LocalFiles), user = "tts", pass = "secret" } }, "127.0.0.1");
                    List<string> seen = new List<string>();
                    Assert.True(frame(tts, seen, "value = EOF"));
                    Assert.Contains("row = 1 name = data.txt value = first line", seen);
                    Assert.Contains("row = 2 name = data.txt value = second line", seen);
                    Machine<StructMachine, object> m = tts.getTtsManInst().getMachine("T1");
                    Assert.True(m.putMachine("out.txt", new List<string> { "A", "B" }));
                    // The write arrives over FTP after putMachine returns, so the test waits. It
                    // compares the exact CRLF bytes.
                    Assert.True(EngineTest.waitFor(() => File.Exists("in/out.txt") && File.ReadAllText("in/out.txt") == "A\r\nB\r\n"));
                    Assert.True(m.delMachine("out.txt"));
                    Assert.False(File.Exists("in/out.txt"));
                }
                finally
                {
                    stop(tts);
                    // srv is still null if the constructor threw.
                    if (srv != null) srv.killer();
                }
            }
        }
    }
}
