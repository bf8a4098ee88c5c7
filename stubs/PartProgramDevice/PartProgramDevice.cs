// Stand-in for a CNC (or its DNC serial-to-TCP box) that takes and gives part programs as text lines
// over TCP, the device read by 001_solvaZa/src/machine/ManPartProgram.cs ("Generic TCP/IP").
// Usage: mono PartProgramDevice.exe [port=7000]
// Listens on 127.0.0.1:<port> and prints every line a download sends it. Every line a person types
// is sent to the connected client (an upload from the machine), one line at a time.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PartProgramDevice
{
    public class Program
    {
        private static StreamWriter writer = null;

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? Convert.ToInt32(args[0]) : 7000;
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Part program device on 127.0.0.1:" + port + ", type lines to upload them");
            Thread thIn = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    try
                    {
                        writer.Write(line + "\r\n");
                        Console.WriteLine("sent " + line);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("not sent, no client: " + e.Message);
                    }
                }
            });
            thIn.IsBackground = true;
            thIn.Start();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Console.WriteLine("client " + client.Client.RemoteEndPoint);
                writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
                StreamReader reader = new StreamReader(client.GetStream());
                try
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        Console.WriteLine("received " + line);
                    }
                }
                catch (IOException)
                {
                }
                Console.WriteLine("client gone");
            }
        }
    }
}
