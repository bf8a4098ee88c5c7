// Stand-in for a MongoDB server (none can run here), for the machine kind "MongoDB"
// (001_solvaZa/src/machine/ManMongoDB.cs over MongoDB.Driver 2.30.0, which always dials port 27017).
// Usage: mono MongoServer.exe [address=127.0.0.1] [port=27017] [datafile]
// Listens on a loopback address only and answers, in BSON through MongoDB.Bson, only what the
// driver sends for the calls ManMongoDB makes: the handshake and monitoring (isMaster/hello, as
// OP_QUERY or OP_MSG), find with a filter (field: value, $eq $ne $lt $lte $gt $gte, $and, dotted
// names), insert, update with $set (refusing a change of _id, as a server does); any other command
// is answered "not served".
// Documents are kept in memory per "database.collection". Each line of the data file and each line
// typed on stdin is "<database>.<collection> <document as JSON>" and is inserted; blank lines and
// lines starting with # are skipped. Prints every command it receives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace MongoServer
{
    /// <summary>
    /// Runs an in-memory MongoDB wire-protocol server on loopback: the console and an optional data
    /// file feed load, and each accepted connection gets a thread in serve, which reads OP_QUERY
    /// and OP_MSG frames, decodes the command document and hands it to answer under the store lock
    /// before writing one reply frame.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            Server srv = new Server(args.Length > 0 ? args[0] : "127.0.0.1", args.Length > 1 ? Convert.ToInt32(args[1]) : 27017);
            if (args.Length > 2)
            {
                foreach (string line in File.ReadAllLines(args[2])) srv.load(line);
            }
            srv.start();
            string typed;
            while ((typed = Console.ReadLine()) != null) srv.load(typed);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    public class Server
    {
        private const int opReply = 1, opQuery = 2004, opMsg = 2013;
        private TcpListener listener;
        private Dictionary<string, List<BsonDocument>> store = new Dictionary<string, List<BsonDocument>>();
        private int idReply = 0, idConn = 0;
        private List<TcpClient> clients = new List<TcpClient>();
        private bool stopped = false;

        public Server(string address, int port)
        {
            IPAddress ip = IPAddress.Parse(address);
            if (!IPAddress.IsLoopback(ip)) throw new ArgumentException("loopback addresses only: " + address);
            listener = new TcpListener(ip, port);
        }

        public void start()
        {
            listener.Start();
            Console.WriteLine("MongoDB stand-in on " + listener.LocalEndpoint);
            Thread th = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient cl = listener.AcceptTcpClient();
                        string from;
                        lock (clients)
                        {
                            if (stopped)
                            {
                                cl.Close();
                                break;
                            }
                            clients.Add(cl);
                            from = cl.Client.RemoteEndPoint.ToString();
                        }
                        Thread tc = new Thread(() => serve(cl, from));
                        tc.IsBackground = true;
                        tc.Start();
                    }
                }
                catch (Exception) { }
            });
            th.IsBackground = true;
            th.Start();
        }

        /// <summary>
        /// Stops listening and closes the connections, so that their readers end
        /// </summary>
        public void stop()
        {
            listener.Stop();
            lock (clients)
            {
                stopped = true;
                foreach (TcpClient cl in clients) cl.Close();
            }
        }

        /// <summary>
        /// Inserts the document of a "database.collection {json}" line
        /// </summary>
        public void load(string line)
        {
            line = line.Trim();
            int sp = line.IndexOf(' ');
            if (line.Length == 0 || line.StartsWith("#") || sp < 1) return;
            try
            {
                BsonDocument doc = BsonDocument.Parse(line.Substring(sp + 1));
                insert(line.Substring(0, sp), new BsonArray { doc });
                Console.WriteLine("loaded into " + line.Substring(0, sp) + ": " + doc.ToJson());
            }
            catch (Exception e)
            {
                Console.WriteLine("line not loaded (" + e.Message + "): " + line);
            }
        }

        private void serve(TcpClient cl, string from)
        {
            int conn = Interlocked.Increment(ref idConn);
            try
            {
                using (NetworkStream ns = cl.GetStream())
                {
                    while (true)
                    {
                        byte[] len = readAll(ns, 4);
                        if (len == null) break;
                        byte[] msg = readAll(ns, BitConverter.ToInt32(len, 0) - 4);
                        if (msg == null) break;
                        int reqId = BitConverter.ToInt32(msg, 0);
                        int opCode = BitConverter.ToInt32(msg, 8);
                        if (opCode == opQuery)
                        {
                            int p = 16;
                            while (msg[p] != 0) p++;
                            BsonDocument cmd = letDoc(msg, p + 9);
                            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + from + " OP_QUERY " + cmd.ToJson());
                            reply(ns, reqId, opReply, answer(cmd, "admin", conn));
                        }
                        else if (opCode == opMsg)
                        {
                            int flags = BitConverter.ToInt32(msg, 12);
                            int end = msg.Length - ((flags & 1) != 0 ? 4 : 0);
                            BsonDocument cmd = null;
                            Dictionary<string, BsonArray> seqs = new Dictionary<string, BsonArray>();
                            int p = 16;
                            while (p < end)
                            {
                                byte kind = msg[p++];
                                if (kind == 0)
                                {
                                    cmd = letDoc(msg, p);
                                    p += BitConverter.ToInt32(msg, p);
                                }
                                else
                                {
                                    int stop = p + BitConverter.ToInt32(msg, p);
                                    int q = p + 4;
                                    while (msg[q] != 0) q++;
                                    string name = System.Text.Encoding.UTF8.GetString(msg, p + 4, q - p - 4);
                                    BsonArray docs = new BsonArray();
                                    for (q++; q < stop; q += BitConverter.ToInt32(msg, q)) docs.Add(letDoc(msg, q));
                                    seqs[name] = docs;
                                    p = stop;
                                }
                            }
                            foreach (KeyValuePair<string, BsonArray> s in seqs) cmd[s.Key] = s.Value;
                            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + from + " OP_MSG " + cmd.ToJson());
                            BsonDocument ans = answer(cmd, cmd.GetValue("$db", "admin").AsString, conn);
                            // moreToCome: the client waits for no answer
                            if ((flags & 2) == 0) reply(ns, reqId, opMsg, ans);
                        }
                        else
                        {
                            Console.WriteLine(from + " opCode " + opCode + " not served");
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(from + " " + e.Message);
            }
            cl.Close();
            lock (clients) clients.Remove(cl);
        }

        private static byte[] readAll(Stream s, int n)
        {
            byte[] b = new byte[n];
            for (int got = 0, r; got < n; got += r)
            {
                if ((r = s.Read(b, got, n - got)) <= 0) return null;
            }
            return b;
        }

        private static BsonDocument letDoc(byte[] msg, int p)
        {
            byte[] b = new byte[BitConverter.ToInt32(msg, p)];
            Array.Copy(msg, p, b, 0, b.Length);
            return BsonSerializer.Deserialize<BsonDocument>(b);
        }

        private void reply(Stream s, int responseTo, int opCode, BsonDocument ans)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write(0);
            bw.Write(Interlocked.Increment(ref idReply));
            bw.Write(responseTo);
            bw.Write(opCode);
            if (opCode == opReply)
            {
                bw.Write(0);
                bw.Write(0L);
                bw.Write(0);
                bw.Write(1);
            }
            else
            {
                bw.Write(0);
                bw.Write((byte)0);
            }
            bw.Write(ans.ToBson());
            bw.Seek(0, SeekOrigin.Begin);
            bw.Write((int)ms.Length);
            s.Write(ms.ToArray(), 0, (int)ms.Length);
        }

        private BsonDocument answer(BsonDocument cmd, string db, int conn)
        {
            string name = cmd.GetElement(0).Name;
            lock (store)
            {
                try
                {
                    switch (name.ToLower())
                    {
                        case "ismaster":
                        case "hello":
                            return new BsonDocument { { "helloOk", true }, { "ismaster", true }, { "isWritablePrimary", true },
                                { "maxBsonObjectSize", 16777216 }, { "maxMessageSizeBytes", 48000000 }, { "maxWriteBatchSize", 100000 },
                                { "localTime", DateTime.UtcNow }, { "minWireVersion", 0 }, { "maxWireVersion", 17 }, { "readOnly", false }, { "connectionId", conn }, { "ok", 1.0 } };
                        // Every match goes back in firstBatch with cursor id 0, and sort, limit,
                        // skip and projection in the command are ignored, where a server applies
                        // them and batches large results for getMore.
                        case "find":
                            BsonArray found = new BsonArray();
                            foreach (BsonDocument d in coll(db + "." + cmd[0].AsString))
                            {
                                if (match(d, cmd.GetValue("filter", new BsonDocument()).AsBsonDocument)) found.Add(d);
                            }
                            return new BsonDocument { { "cursor", new BsonDocument { { "firstBatch", found }, { "id", 0L }, { "ns", db + "." + cmd[0].AsString } } }, { "ok", 1.0 } };
                        // Documents are added even when their _id is already in the collection; a
                        // server refuses such a document with a duplicate key error (code 11000).
                        case "insert":
                            return new BsonDocument { { "n", insert(db + "." + cmd[0].AsString, cmd["documents"].AsBsonArray) }, { "ok", 1.0 } };
                        // Only $set in each update is applied: other operators and a replacement
                        // document leave the match unchanged, and upsert is ignored, while a
                        // server applies them or inserts a new document.
                        case "update":
                            int n = 0, nMod = 0;
                            foreach (BsonDocument u in cmd["updates"].AsBsonArray)
                            {
                                foreach (BsonDocument d in coll(db + "." + cmd[0].AsString))
                                {
                                    if (!match(d, u["q"].AsBsonDocument)) continue;
                                    n++;
                                    foreach (BsonElement set in u["u"].AsBsonDocument.GetValue("$set", new BsonDocument()).AsBsonDocument)
                                    {
                                        if (set.Name == "_id" && !set.Value.Equals(d["_id"])) throw new ArgumentException("Performing an update on the path '_id' would modify the immutable field '_id'");
                                        if (setPath(d, set.Name, set.Value)) nMod++;
                                    }
                                    if (!u.GetValue("multi", false).ToBoolean()) break;
                                }
                            }
                            return new BsonDocument { { "n", n }, { "nModified", nMod }, { "ok", 1.0 } };
                    }
                }
                catch (ArgumentException e)
                {
                    // For update this differs from a server, which answers a refused change of _id
                    // with ok 1 and a writeErrors entry (code 66).
                    return new BsonDocument { { "ok", 0.0 }, { "errmsg", e.Message }, { "code", 2 } };
                }
            }
            return new BsonDocument { { "ok", 0.0 }, { "errmsg", "command not served by the stand-in: " + name }, { "code", 59 } };
        }

        private List<BsonDocument> coll(string ns)
        {
            if (!store.ContainsKey(ns)) store[ns] = new List<BsonDocument>();
            return store[ns];
        }

        private int insert(string ns, BsonArray docs)
        {
            lock (store)
            {
                foreach (BsonDocument d in docs)
                {
                    if (!d.Contains("_id")) d.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
                    coll(ns).Add(d);
                }
            }
            return docs.Count;
        }

        private static BsonValue letPath(BsonDocument d, string path)
        {
            BsonValue v = d;
            foreach (string part in path.Split('.'))
            {
                if (!v.IsBsonDocument || !v.AsBsonDocument.Contains(part)) return null;
                v = v.AsBsonDocument[part];
            }
            return v;
        }

        /// <summary>
        /// Sets the value at a dotted path, making the documents on the way; true if it changed
        /// </summary>
        private static bool setPath(BsonDocument d, string path, BsonValue value)
        {
            string[] parts = path.Split('.');
            for (int i = 0; i < parts.Length - 1; i++)
            {
                if (!d.Contains(parts[i]) || !d[parts[i]].IsBsonDocument) d[parts[i]] = new BsonDocument();
                d = d[parts[i]].AsBsonDocument;
            }
            string last = parts[parts.Length - 1];
            if (d.Contains(last) && d[last].Equals(value)) return false;
            d[last] = value;
            return true;
        }

        private static bool match(BsonDocument d, BsonDocument filter)
        {
            foreach (BsonElement f in filter)
            {
                if (f.Name == "$and")
                {
                    foreach (BsonValue sub in f.Value.AsBsonArray)
                    {
                        if (!match(d, sub.AsBsonDocument)) return false;
                    }
                    continue;
                }
                BsonValue v = letPath(d, f.Name);
                if (f.Value.IsBsonDocument && f.Value.AsBsonDocument.ElementCount > 0 && f.Value.AsBsonDocument.GetElement(0).Name.StartsWith("$"))
                {
                    foreach (BsonElement op in f.Value.AsBsonDocument)
                    {
                        if (!test(v, op.Name, op.Value)) return false;
                    }
                }
                else if (!test(v, "$eq", f.Value))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool test(BsonValue v, string op, BsonValue with)
        {
            int? c = null;
            // Equality here needs two numbers or the same BSON type, so a value does not match an
            // array holding it, and a filter value of null does not match a missing field, unlike
            // a server's filters.
            if (v != null && v.IsNumeric && with.IsNumeric) c = v.ToDouble().CompareTo(with.ToDouble());
            else if (v != null && v.BsonType == with.BsonType) c = v.CompareTo(with);
            switch (op)
            {
                case "$eq": return c == 0;
                case "$ne": return c != 0;
                case "$lt": return c < 0;
                case "$lte": return c <= 0;
                case "$gt": return c > 0;
                case "$gte": return c >= 0;
            }
            // as a server does: the command fails with BadValue (code 2)
            throw new ArgumentException("unknown operator: " + op);
        }
    }
}
