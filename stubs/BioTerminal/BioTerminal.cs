// Stand-in for an Anviz-like biometric attendance terminal, the device read by
// 001_solvaZa/src/machine/ClientBioReader.cs ("Biometric_reader") over TCP.
// Usage: mono BioTerminal.exe [port=5010]
// Listens on 127.0.0.1:<port>. Frames are binary: A5, device id (4 bytes), command, length
// (2 bytes), data, CRC-16 (init FFFF, reflected poly 8408, low byte first). Replies carry the
// command + 0x80 and an ack byte 00. It answers: 3C status (six 3-byte counters, the last the new
// records), 40 read new records (14 bytes each: user 5, seconds since 2000-01-02 4, backup 1,
// type 1, work 3), 4E acknowledge (clears the new records; also clear all), 4C delete user (its
// records and template), 73 write user, 6C C1F1 read template and 6C C1F2 write template. Every
// frame received is printed in hex. A person types:
//   punch <user> [type]     a new attendance record of the user, now
//   template <user> <hex>   the fingerprint template the terminal holds for the user
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace BioTerminal
{
    public class Program
    {
        private static List<string> records = new List<string>();
        private static Dictionary<long, string> templates = new Dictionary<long, string>();

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? Convert.ToInt32(args[0]) : 5010;
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Biometric terminal on 127.0.0.1:" + port + ", type: punch <user> [type] | template <user> <hex>");
            Thread thIn = new Thread(readInput);
            thIn.IsBackground = true;
            thIn.Start();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Console.WriteLine("client " + client.Client.RemoteEndPoint);
                try
                {
                    serve(client.GetStream());
                }
                catch (Exception e)
                {
                    Console.WriteLine("client gone: " + e.Message);
                }
                client.Close();
            }
        }

        private static void readInput()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] w = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (w.Length >= 2 && w[0].Equals("punch"))
                {
                    uint sec = (uint)(DateTime.Now - new DateTime(2000, 1, 2)).TotalSeconds;
                    int type = w.Length > 2 ? Convert.ToInt32(w[2]) : 0;
                    lock (records) records.Add(Convert.ToInt64(w[1]).ToString("X10") + sec.ToString("X8") + "00" + type.ToString("X2") + "000000");
                    Console.WriteLine("record of " + w[1] + " at " + DateTime.Now);
                }
                else if (w.Length == 3 && w[0].Equals("template"))
                {
                    lock (records) templates[Convert.ToInt64(w[1])] = w[2];
                    Console.WriteLine("template of " + w[1] + " set");
                }
                else Console.WriteLine("? " + line);
            }
        }

        private static void serve(Stream s)
        {
            byte[] head = new byte[8];
            while (true)
            {
                readAll(s, head, 8);
                int len = head[6] * 256 + head[7];
                byte[] rest = new byte[len + 2];
                readAll(s, rest, len + 2);
                string data = BitConverter.ToString(rest, 0, len).Replace("-", "");
                Console.WriteLine("received " + BitConverter.ToString(head).Replace("-", "") + data);
                int cmd = head[5];
                string reply = null;
                lock (records)
                {
                    if (cmd == 0x3C)
                        reply = (templates.Count).ToString("X6") + "000000000000000000" + records.Count.ToString("X6") + records.Count.ToString("X6");
                    else if (cmd == 0x40)
                    {
                        int n = Math.Min(records.Count, Convert.ToInt32(data.Substring(data.Length - 2), 16));
                        reply = n.ToString("X2");
                        for (int i = 0; i < n; i++) reply += records[i];
                    }
                    else if (cmd == 0x4E)
                    {
                        int n = Math.Min(records.Count, Convert.ToInt32(data.Substring(data.Length - 2), 16));
                        records.RemoveRange(0, data.StartsWith("02") ? n : records.Count);
                        reply = "";
                    }
                    else if (cmd == 0x4C)
                    {
                        long user = Convert.ToInt64(data.Substring(0, 10), 16);
                        records.RemoveAll(r => r.StartsWith(data.Substring(0, 10)));
                        templates.Remove(user);
                        reply = "";
                    }
                    else if (cmd == 0x73)
                        reply = "0FFF";
                    else if (cmd == 0x6C && data.StartsWith("C1F1"))
                    {
                        long user = Convert.ToInt64(data.Substring(4, 10), 16);
                        if (templates.ContainsKey(user)) reply = "C1F901" + templates[user];
                        else { send(s, cmd, 1, "C1F900"); continue; }
                    }
                    else if (cmd == 0x6C && data.StartsWith("C1F2"))
                    {
                        long user = Convert.ToInt64(data.Substring(4, 10), 16);
                        templates[user] = (templates.ContainsKey(user) && !data.Substring(14, 6).Equals("0B0100") ? templates[user] : "") + data.Substring(22);
                        reply = "C1FA";
                    }
                }
                send(s, cmd, 0, reply ?? "");
            }
        }

        private static void send(Stream s, int cmd, int ack, string data)
        {
            string hex = "A500000001" + (cmd | 0x80).ToString("X2") + ack.ToString("X2") + (data.Length / 2).ToString("X4") + data;
            byte[] fr = new byte[hex.Length / 2 + 2];
            for (int i = 0; i < hex.Length / 2; i++) fr[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            ushort crc = 0xFFFF;
            for (int i = 0; i < fr.Length - 2; i++)
            {
                crc ^= fr[i];
                for (int b = 0; b < 8; b++) crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1);
            }
            fr[fr.Length - 2] = (byte)(crc & 0xFF);
            fr[fr.Length - 1] = (byte)(crc >> 8);
            s.Write(fr, 0, fr.Length);
            Console.WriteLine("sent " + BitConverter.ToString(fr).Replace("-", ""));
        }

        private static void readAll(Stream s, byte[] buf, int n)
        {
            int got = 0;
            while (got < n)
            {
                int r = s.Read(buf, got, n - got);
                if (r <= 0) throw new IOException("closed");
                got += r;
            }
        }
    }
}
