/*
 * Tests ObjectDB's create, insert, update, select and delete across storage kinds, the machines
 * that read SQL tables and MongoDB collections, and ExternDB's configuration round trip. `fc` and
 * `piece` build FieldColumn lists, and `stock` opens the pieces table with a column layout of id,
 * code, qty and temp. `start` writes a machine-only confObjectTTS.xml, initializes with COM events
 * on, turns the licence on and restarts the machines. `waitRead` then drains the event queue and
 * looks for a complete read that passes a check. Each test turns the licence on at the start and
 * off again in a `finally`.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using MongoServer;
using Newtonsoft.Json;
using solvaZa.machine;
using solvaZa.objectTTS;
using solvaZa.objectTTS.DB;
using solvaZa.objectTTS.DB.Extern;
using solvaZa.objectTTS.OPC;
using solvaZa.objectTTS.StructDat;
using solvaZa.objectTTS.VAC;
using solvaZa.objectTTS.WebServer;
using solvaZa.userTTS;
using Xunit;

namespace tests
{
    /// <summary>
    /// Database machine kinds, ObjectDB storage kinds and ExternDB, on the local PostgreSQL and
    /// MariaDB (user, password and database "tts" on 127.0.0.1), SQLite files, the provider
    /// replacements and the MongoDB stand-in
    /// </summary>
    public class DatabaseTest
    {
        /// <summary>
        /// `row` defaults to "". In the Mongo filter lists it carries the comparison operator
        /// instead, such as "$gte" or "$ne".
        /// </summary>
        private static FieldColumn fc(string name, object value, string row = "")
        {
            return new FieldColumn { nameField = name, objField = value, row = row };
        }

        /// <summary>
        /// A string, an int and a double, so each row exercises a text column, an integer column
        /// and a decimal column.
        /// </summary>
        private static List<FieldColumn> piece(string code, int qty, double temp)
        {
            return new List<FieldColumn> { fc("code", code), fc("qty", qty), fc("temp", temp) };
        }

        private static ObjectDB stock(int typeDB, string db, string table)
        {
            // The sample values, 0 for id and "", 0 and 0.0 from `piece`, carry each column's
            // type.
            List<FieldColumn> cols = new List<FieldColumn> { fc("id", 0) };
            cols.AddRange(piece("", 0, 0.0));
            return new ObjectDB(typeDB, db, table, cols, "127.0.0.1", "tts", "tts", new Precision());
        }

        /// <summary>
        /// The engine on a confObjectTTS.xml holding machine M1 (and M2 of the same kind on tabFile2),
        /// built again behind the licence
        /// </summary>
        private static StrTTS start(string typeCon, string eUrl, string tabFile, string user, string tabFile2 = null)
        {
            // {0} is the machine type and {1} its table. The password attribute repeats the user
            // value. For example, start("SQlite", "sub/plant.db", "pieces", "") gives `Machine
            // type="M1" typeCon="SQlite" eUrl="sub/plant.db" tabFile="pieces"`.
            string m = "<Machine type=\"{0}\" typeCon=\"" + typeCon + "\" eUrl=\"" + eUrl + "\" tabFile=\"{1}\" user=\"" + user + "\" password=\"" + user + "\" cadenza=\"1\" log=\"0\" />";
            File.WriteAllText("confObjectTTS.xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Configurazioni>" + string.Format(m, "M1", tabFile) +
                (tabFile2 == null ? "" : string.Format(m, "M2", tabFile2)) + "</Configurazioni>");
            StrTTS tts = new StrTTS();
            tts.setFl_extpar(true);
            // With COM on, the engine's events go to the queue that `readQueCOM` drains, which is
            // where `waitRead` finds the MACHINE frames.
            tts.setFl_COM(true);
            tts.initialize();
            TestDir.licence(true);
            tts.getTtsManInst().restartMachine("M1");
            // M2 is configured and restarted only when a second table is given.
            if (tabFile2 != null) tts.getTtsManInst().restartMachine("M2");
            return tts;
        }

        /// <summary>
        /// Waits for a whole read (from one frame first to the next) of M1's MACHINE frames that passes check
        /// </summary>
        private static bool waitRead(StrTTS tts, string first, Func<string, bool> check)
        {
            // Frames build up across polls because one read can arrive over several drains.
            // Splitting on `first` leaves text before the first marker in piece 0 and a possibly
            // unfinished read in the last piece, so only the pieces in between are checked. For
            // example, "x\nF a\nF b\nF c" split on "F" gives "x\n", " a\n", " b\n", " c", and only
            // " a\n" and " b\n" are tried. Gives false after 300 polls of 100 ms.
            string frames = "";
            for (int i = 0; i < 300; i++)
            {
                EvStrTTS e;
                while ((e = tts.readQueCOM()) != null)
                    if (e.evTTS == "MACHINE") frames += e.frame + "\n";
                string[] reads = frames.Split(new[] { first }, StringSplitOptions.None);
                for (int r = 1; r < reads.Length - 1; r++)
                    if (check(reads[r])) return true;
                Thread.Sleep(100);
            }
            return false;
        }

        /// <summary>
        /// typeDB 9 pairs with the PostgreSQL connection, a server address and the schema-qualified
        /// table. typeDB 8 pairs with SQlite, a file path inside "sub" and a bare table name.
        /// </summary>
        [Theory]
        [InlineData("PostgreSQL", 9, "tts", "tts.pieces", "tts")]
        [InlineData("SQlite", 8, "sub/plant.db", "pieces", "")]
        public void SqlMachineReadsFilteredRowsAndPutsUpdates(string typeCon, int typeDB, string db, string tabFile, string user)
        {
            using (new TestDir())
            {
                TestDir.licence(true);
                StrTTS tts = null;
                // The SQLite file sits inside "sub" so that the folder can be moved away later to
                // break the connection.
                Directory.CreateDirectory("sub");
                try
                {
                    ObjectDB o = stock(typeDB, db, "pieces");
                    o.conDB();
                    // Dropping the table first means each run starts from only the three seeded
                    // rows.
                    o.dropTableDB();
                    o.insertDB(piece("A1", 1, 20.5), false);
                    o.insertDB(piece("B2", 2, 21.25), false);
                    o.insertDB(piece("C3", 3, 19.0), false);
                    o.cloDB();
                    // The machine's eUrl is the server host for kind 9 and the file path for kind
                    // 8.
                    tts = start(typeCon, typeDB == 9 ? "127.0.0.1" : db, tabFile, user);
                    Machine<StructMachine, object> m = tts.getTtsManInst().getMachine("M1");
                    // The WHERE clause keeps B2 and C3 (qty 2 and 3), drops A1, and leaves out the
                    // id column.
                    Assert.True(m.selectDB(new List<string> { "code", "qty", "temp" }, "WHERE qty >= 2"));
                    // The two-argument form is a filter and a new value, so B2's qty becomes 9.
                    // The form with "" and a list inserts a new row, N1.
                    Assert.True(m.putMachine(fc("code", "B2"), fc("qty", 9)));
                    Assert.True(m.putMachine("", piece("N1", 7, 21.5)));
                    // A read starts at row 0's code, so one full read must hold the new N1 row
                    // with temp 21.5, show B2 followed directly by qty 9, and contain neither A1
                    // nor an id column.
                    Assert.True(waitRead(tts, "row = 0 name = code", r => r.Contains("value = N1\n") && r.Contains("value = 21.5")
                        && Regex.IsMatch(r, "value = B2\nrow = \\d+ name = qty value = 9\n") && !r.Contains("A1") && !r.Contains("name = id")));
                    if (typeDB == 8)
                    {
                        // the file's folder is away once: the connection fails, and the machine reads again once it is back
                        Directory.Move("sub", "away");
                        // With the folder gone, the machine state must reach 1. After the folder
                        // is back, an inserted P5 must appear in a later read, which shows the
                        // machine recovers by itself.
                        Assert.True(EngineTest.waitFor(() => tts.getTtsManInst().getStateMachine("M1") == 1));
                        Directory.Move("away", "sub");
                        Assert.True(m.putMachine("", piece("P5", 5, 20.0)));
                        Assert.True(waitRead(tts, "row = 0 name = code", r => r.Contains("value = P5\n")));
                    }
                }
                finally
                {
                    // `tts` is still null if seeding the table or `start` threw.
                    tts?.globalKiller();
                    TestDir.licence(false);
                }
            }
        }

        [Fact]
        public void MongoMachineReadsFilteredFlattenedDocumentsAndPutsUpdates()
        {
            using (new TestDir())
            {
                // An in-process server on a loopback address. Each `load` line names
                // database.collection and then the document to store.
                Server srv = new Server("127.0.0.27", 27017);
                foreach (string doc in new[] { "{code: 'A1', qty: 1}", "{code: 'B2', qty: 2, tags: ['x', 'y']}", "{code: 'C3', qty: 3}", "{code: 'D4', qty: 4, items: [{pos: 7}]}" })
                    srv.load("plant.parts " + doc);
                srv.load("plant.tools {code: 'T1'}");
                srv.start();
                // a second machine on another collection of the same server, built after M1
                StrTTS tts = start("MongoDB", "127.0.0.27", "plant.parts", "", "plant.tools");
                try
                {
                    Machine<StructMachine, object> m = tts.getTtsManInst().getMachine("M1");
                    // The filter keeps documents with qty ≥ 2 and code ≠ "D9", which drops A1. The
                    // requested columns include the array field tags and the nested field items.
                    Assert.True(m.selectDB(new List<string> { "code", "qty", "items", "tags" }, new List<FieldColumn> { fc("qty", 2, "$gte"), fc("code", "D9", "$ne") }));
                    Assert.True(m.putMachine(fc("code", "B2"), fc("qty", 9)));
                    // A FieldColumn whose value is itself a list is stored as a subdocument, and
                    // it is read back as `{ "pos" : 5 }`.
                    Assert.True(m.putMachine("", new List<FieldColumn> { fc("code", "N1"), fc("qty", 7), fc("items", new List<FieldColumn> { fc("pos", 5) }) }));
                    // an update the server refuses
                    Assert.False(m.putMachine(fc("code", "B2"), fc("_id", 5)));
                    // Reads are split at B2's code, so each piece starts with B2's remaining
                    // fields: qty 9 and then tags rendered as [x, y]. An array of subdocuments is
                    // flattened into names joined by "_", so D4's items become items_pos = 7. Rows
                    // 2 to 4 are C3, D4 and the inserted N1.
                    Assert.True(waitRead(tts, "name = code value = B2", r => r.StartsWith("\nrow = 1 name = qty value = 9\nrow = 1 name = tags value = [x, y]\n")
                        && r.Contains("row = 2 name = code value = C3") && r.Contains("row = 3 name = items_pos value = 7\nrow = 3 name = code value = D4") && r.Contains("row = 4 name = code value = N1\n")
                        && r.Contains("name = items value = { \"pos\" : 5 }") && !r.Contains("A1")));
                    // Any complete read containing T1 shows M2 is reading its own collection.
                    Assert.True(waitRead(tts, "name = code value = T1", r => true));
                    // the web configurator's restart of M2: both machines share the driver's cluster and go on reading
                    tts.getTtsManInst().restartMachine("M2");
                    srv.load("plant.tools {code: 'T2'}");
                    srv.load("plant.parts {code: 'P5', qty: 5}");
                    Assert.True(waitRead(tts, "name = code value = T2", r => r.Contains("name = code value = T1")));
                    Assert.True(waitRead(tts, "name = code value = B2", r => r.Contains("name = code value = P5")));
                }
                finally
                {
                    tts.globalKiller();
                    TestDir.licence(false);
                    // The server is stopped last, after the engine that reads from it.
                    srv.stop();
                }
            }
        }

        /// <summary>A timestamp column's sample object: the managers know the column by its type's name</summary>
        private class Timestamp { }

        /// <summary>
        /// Kinds 9 and 6 get a DateTime sample for valid_from. The others get a Timestamp instance,
        /// which the managers recognize by the type's name.
        /// </summary>
        [Theory]
        [InlineData(0, false)]
        [InlineData(9, true)]
        [InlineData(8, false)]
        [InlineData(4, false)]
        [InlineData(2, false)]
        [InlineData(10, false)]
        [InlineData(6, true)]
        public void StorageKindCreatesInsertsUpdatesSelectsDeletes(int typeDB, bool dateTime)
        {
            using (new TestDir())
            {
                TestDir.licence(true);
                CultureInfo culture = Thread.CurrentThread.CurrentCulture;
                try
                {
                    // no precision (the default sizes) and a timestamp column the database fills, whose name holds the key's
                    List<FieldColumn> cols = new List<FieldColumn> { fc("id", 0) };
                    cols.AddRange(piece("", 0, 0.0));
                    cols.Add(fc("valid_from", dateTime ? (object)DateTime.Now : new Timestamp()));
                    // Kind 8 takes a file name, and the other kinds take the database name. A null
                    // precision means the default column sizes.
                    ObjectDB o = new ObjectDB(typeDB, typeDB == 8 ? "store.db" : "tts", "stock", cols, "127.0.0.1", "tts", "tts", null);
                    Assert.True(o.conDB());
                    o.dropTableDB();
                    // it-IT writes decimals with a comma. A1 is inserted under it, B2 under the
                    // test's own culture, and the rest of the block mixes the two.
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("it-IT");
                    Assert.True(o.insertDB(piece("A1", 1, 20.5), false));
                    Thread.CurrentThread.CurrentCulture = culture;
                    Assert.True(o.insertDB(piece("B2", 2, 21.25), false));
                    // under a decimal comma the filter still finds the row and the update writes the number
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("it-IT");
                    // This insert passes true for a B2 row that already exists, and the count of 2
                    // below proves it added no third row.
                    Assert.True(o.insertDB(piece("B2", 2, 21.25), true));
                    // Run under the comma culture, this update must still store 20.75, which the
                    // later read shows as "20.75".
                    Assert.True(o.updateDB(fc("temp", 20.75), fc("code", "A1")));
                    Thread.CurrentThread.CurrentCulture = culture;
                    Assert.Equal(2, o.letTable(null, "").Count);
                    Assert.True(o.updateDB(fc("qty", 5), fc("code", "A1")));
                    Assert.True(o.deleteRowDB("code", "B2"));
                    // After qty becomes 5 and B2 is deleted, only A1 matches qty > 1. The listed
                    // columns are read at entries 1 to 3 of the row, and entry 0 is not among
                    // them.
                    List<ArrayList> t = o.letTable(new List<string> { "code", "qty", "temp", "valid_from" }, "WHERE qty > 1");
                    Assert.Single(t);
                    Assert.Equal("A1 5 20.75", ((FieldColumn)t[0][1]).objField + " " + ((FieldColumn)t[0][2]).objField + " " + Convert.ToDouble(((FieldColumn)t[0][3]).objField));
                    // a failed query gives null, but on the kinds whose machines read its list as it comes
                    List<ArrayList> bad = o.letTable(null, "WHERE nocol = 1");
                    // On a failed query, kinds 9 and 8 give an empty list and the other kinds give
                    // null.
                    Assert.True(typeDB == 9 || typeDB == 8 ? bad.Count == 0 : bad == null);
                    Assert.True(o.cloDB());
                    // a row of none of the filtered kinds (a date in a text column) is inserted too
                    ObjectDB days = new ObjectDB(typeDB, typeDB == 8 ? "store.db" : "tts", "days", new List<FieldColumn> { fc("id", 0), fc("day", "") }, "127.0.0.1", "tts", "tts", new Precision());
                    Assert.True(days.conDB());
                    days.dropTableDB();
                    Assert.True(days.insertDB(new List<FieldColumn> { fc("day", new DateTime(2026, 12, 14)) }, false));
                    Assert.Single(days.letTable(null, ""));
                    Assert.True(days.cloDB());
                }
                finally
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                    TestDir.licence(false);
                }
            }
        }

        [Fact]
        public void UnsupportedKindsBuildNoManagerAndGiveNoConfiguration()
        {
            TestDir.licence(true);
            try
            {
                // For kinds 3 and 7 no manager is built, and ExternDB gives null instead of a
                // configuration.
                foreach (int typeDB in new[] { 3, 7 })
                {
                    Assert.Null(stock(typeDB, "tts", "stock").manDB);
                    Assert.Null(new ExternDB(typeDB, "tts", "", "127.0.0.1", "tts", "tts").getAllConf());
                }
            }
            finally
            {
                TestDir.licence(false);
            }
        }

        [Theory]
        [InlineData(0)]
        [InlineData(9)]
        public void ExternDBGivesBackTheConfigurationWritten(int typeDB)
        {
            // A full master: 26 master parameters with the address first, and one slave with 16
            // hardware units, each holding 26 parameters and 26 check values that alternate "0"
            // and "1". For example, unit k=2, entry j=3 holds "2p3" and "1".
            StructMaster mast = new StructMaster { add = "1", position = "0", application = "0", type = "IF304", desc = "banco", confM = "1", logM = "0" };
            StructSlave slv = new StructSlave { add = "2", position = "0", application = "0", type = "S00", desc = "s2" };
            for (int i = 0; i < 26; i++) mast.parmMast.Add(i == 0 ? "127.0.0.1" : "p" + i);
            for (int k = 0; k < 16; k++)
            {
                StructHwo h = new StructHwo { tipHwo = k.ToString(), existHwo = "1", confHwo = "0", lockHwo = "1", setupHwo = "0", setupStr = "su" + k };
                for (int j = 0; j < 26; j++)
                {
                    h.parmHwo.Add(k + "p" + j);
                    h.checkHwo.Add(j % 2 + "");
                }
                slv.hwoA.Add(h);
            }
            mast.slaveA.Add(slv);
            BundOPC opc = new BundOPC { typeMach = "IF304" };
            opc.tabOPC.Add(new FieldOPC { row = "1", item = "ns=3;s=Slave.DI", varType = "Boolean", access = "R", comment = "in" });
            // The same five slots that `getAllConf` gives. Slot 3 also holds the database, VAC and
            // web server settings after the hostCon string.
            ArrayList conf = new ArrayList {
                new ArrayList { mast },
                new ArrayList { new StructMask { nmask = "3", type = "D", mask = "PEZZI %1" } },
                new ArrayList { new StructMachine { type = "PG", desc = "pezzi", typeCon = "PostgreSQL", eUrl = "127.0.0.1", tabFile = "tts.pieces", user = "tts", password = "tts", add = "0", vc = "0", position = "0", cadenza = "5|SEC", log = "0" } },
                new ArrayList { "DB_Connection", new StructIniDB { typeDB = typeDB, database = "tts", scheme = "conf_", ipserver = "127.0.0.1", user = "tts", password = "tts" },
                    new StructIniVAC { ipMaster = "127.0.0.1", portVAC = "5000" }, new StructIniWebServer { workingDir = "web", phpDir = "/usr/bin", classHandler = "h", localHost = "127.0.0.1", portHTTP = 8091 } },
                new ArrayList { opc } };
            TestDir.licence(true);
            try
            {
                StrTTS tts = new StrTTS();
                // With externDB set, `setAllConf` and `getAllConf` go to the database tables named
                // with the "conf_" prefix.
                tts.externDB = new ExternDB(typeDB, "tts", "conf_", "127.0.0.1", "tts", "tts");
                tts.setAllConf(conf);
                tts.externDB.setParmUser(new ArrayList { new ArrayList { fc("turno", "A"), fc("linea", "2") } });
                // Comparing the JSON of both lists checks every nested field without needing
                // Equals on the Struct types.
                Assert.Equal(JsonConvert.SerializeObject(conf), JsonConvert.SerializeObject(tts.getAllConf()));
                Assert.Equal("[[{\"nameField\":\"turno\",\"objField\":\"A\",\"row\":\"\"},{\"nameField\":\"linea\",\"objField\":\"2\",\"row\":\"\"}]]", JsonConvert.SerializeObject(tts.parmUser));
                // a master without its parameter row gives no configuration, not a shortened one
                ObjectDB parm = new ObjectDB(typeDB, "tts", "conf_parmaster", new List<FieldColumn>(), "127.0.0.1", "tts", "tts", new Precision());
                Assert.True(parm.conDB());
                Assert.True(parm.deleteRowDB("parmaster_addM", "1"));
                parm.cloDB();
                // With that row gone, the read gives null for the whole configuration rather than
                // returning the master without it.
                Assert.Null(tts.getAllConf());
                // a slave without its hardware objects stops the writing of the masters, and this is told
                TextWriter old = Console.Out;
                StringWriter con = new StringWriter();
                Console.SetOut(TextWriter.Synchronized(con));
                try
                {
                    // `slv` is the same object that sits inside `conf`, so clearing its units
                    // changes what the next `setAllConf` writes.
                    slv.hwoA.Clear();
                    tts.setAllConf(conf);
                }
                finally { Console.SetOut(old); }
                Assert.Contains("Scrittura DB Fail", con.ToString());
            }
            finally
            {
                TestDir.licence(false);
            }
        }
    }
}
