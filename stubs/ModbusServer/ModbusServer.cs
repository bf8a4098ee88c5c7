// Stand-in for a Modbus TCP device (a PLC). It listens on loopback (default 127.0.0.1:502) and
// serves holding registers per unit id: each line "unit address value" of the data file (default
// modbus_regs.txt in the working directory) sets one 16-bit register, and so does each such line a
// person types. It answers functions 3 and 4 (read) and 6 and 16 (write), and prints every request
// and every write. A register that is not set answers exception 2 (illegal data address).
// Usage: ModbusServer [port] [data file] [ip]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ModbusServer
{
    /// <summary>
    /// Serves Modbus TCP on loopback from one table of 16-bit registers keyed by unit and address,
    /// which the data file and the console fill and writes change; each connection gets its own
    /// thread reading MBAP-framed requests.
    /// </summary>
    class Program
    {
        // (unit << 16 | address) -> value
        static Dictionary<int, ushort> regs = new Dictionary<int, ushort>();

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? Convert.ToInt32(args[0]) : 502;
            string file = args.Length > 1 ? args[1] : "modbus_regs.txt";
            IPAddress ip = IPAddress.Parse(args.Length > 2 ? args[2] : "127.0.0.1");
            if (!IPAddress.IsLoopback(ip)) { Console.WriteLine("loopback only"); return; }
            if (File.Exists(file))
            {
                foreach (string l in File.ReadAllLines(file)) setReg(l);
            }
            TcpListener listener = new TcpListener(ip, port);
            listener.Start();
            Console.WriteLine("Modbus server on " + ip + ":" + port + " - " + regs.Count + " registers from " + file + "; type \"unit address value\" to set one");
            new Thread(() => { while (true) { Socket s = listener.AcceptSocket(); new Thread(() => serve(s)) { IsBackground = true }.Start(); } }) { IsBackground = true }.Start();
            string line;
            while ((line = Console.ReadLine()) != null) setReg(line);
            Thread.Sleep(Timeout.Infinite);
        }

        // "unit address value", value decimal or 0x hex
        static void setReg(string line)
        {
            string[] f = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (f.Length != 3) return;
            try
            {
                int v = f[2].StartsWith("0x") ? Convert.ToInt32(f[2].Substring(2), 16) : Convert.ToInt32(f[2]);
                lock (regs) regs[Convert.ToInt32(f[0]) << 16 | Convert.ToInt32(f[1])] = (ushort)v;
                Console.WriteLine("set unit " + f[0] + " register " + f[1] + " = " + (ushort)v);
            }
            catch (Exception) { Console.WriteLine("not a register line: " + line); }
        }

        static void serve(Socket s)
        {
            Console.WriteLine("client connected from " + s.RemoteEndPoint);
            try
            {
                byte[] head;
                while ((head = letBytes(s, 7)) != null)
                {
                    byte[] pdu = letBytes(s, ((head[4] << 8) | head[5]) - 1);
                    if (pdu == null) break;
                    byte[] reply = answer(head[6], pdu);
                    byte[] frame = new byte[7 + reply.Length];
                    Array.Copy(head, frame, 4);
                    frame[4] = (byte)((reply.Length + 1) >> 8);
                    frame[5] = (byte)(reply.Length + 1);
                    frame[6] = head[6];
                    reply.CopyTo(frame, 7);
                    s.Send(frame);
                }
            }
            catch (Exception) { }
            Console.WriteLine("client closed");
            s.Close();
        }

        static byte[] answer(int unit, byte[] pdu)
        {
            int fc = pdu[0];
            int add = (pdu[1] << 8) | pdu[2];
            int n = (pdu[3] << 8) | pdu[4];
            lock (regs)
            {
                // Function 4 reads the same table as function 3 here, while a Modbus device keeps
                // input registers apart from holding registers; nor is the quantity checked, where
                // the standard answers exception 3 for more than 125 registers.
                if (fc == 3 || fc == 4)
                {
                    Console.WriteLine("unit " + unit + " read " + n + " registers from " + add);
                    byte[] r = new byte[2 + n * 2];
                    r[0] = (byte)fc;
                    r[1] = (byte)(n * 2);
                    for (int i = 0; i < n; i++)
                    {
                        ushort v;
                        if (!regs.TryGetValue(unit << 16 | (add + i), out v)) return new byte[] { (byte)(fc | 0x80), 2 };
                        r[2 + i * 2] = (byte)(v >> 8);
                        r[3 + i * 2] = (byte)v;
                    }
                    return r;
                }
                if (fc == 6)
                {
                    regs[unit << 16 | add] = (ushort)n;
                    Console.WriteLine("unit " + unit + " write register " + add + " = " + n);
                    return (byte[])pdu.Clone();
                }
                if (fc == 16)
                {
                    for (int i = 0; i < n; i++)
                    {
                        ushort v = (ushort)((pdu[6 + i * 2] << 8) | pdu[7 + i * 2]);
                        regs[unit << 16 | (add + i)] = v;
                        Console.WriteLine("unit " + unit + " write register " + (add + i) + " = " + v);
                    }
                    return new byte[] { 16, pdu[1], pdu[2], pdu[3], pdu[4] };
                }
            }
            Console.WriteLine("unit " + unit + " function " + fc + " not served");
            return new byte[] { (byte)(fc | 0x80), 1 };
        }

        static byte[] letBytes(Socket s, int len)
        {
            byte[] buf = new byte[len];
            for (int got = 0, n; got < len; got += n)
            {
                if ((n = s.Receive(buf, got, len - got, SocketFlags.None)) == 0) return null;
            }
            return buf;
        }
    }
}
