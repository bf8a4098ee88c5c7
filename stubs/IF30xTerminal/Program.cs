// Stand-in for an IF30x terminal (the master the engine connects to). It listens on loopback
// (default 127.0.0.1:99), answers the start command "???20" with "???21" and the link poll
// "???2POLL" with "???2POLL", prints every frame it receives, and sends as a frame (ended by CR)
// each line a person types.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace IF30xTerminal
{
    class Program
    {
        static Socket client = null;

        static void Main(string[] args)
        {
            IPAddress ip = IPAddress.Parse(args.Length > 0 ? args[0] : "127.0.0.1");
            int port = args.Length > 1 ? Convert.ToInt32(args[1]) : 99;
            if (!IPAddress.IsLoopback(ip)) { Console.WriteLine("loopback only"); return; }
            TcpListener listener = new TcpListener(ip, port);
            listener.Start();
            Console.WriteLine("IF30x terminal on " + ip + ":" + port + " - type a line to send it as a frame");
            new Thread(() => { while (true) serve(listener.AcceptSocket()); }) { IsBackground = true }.Start();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    client.Send(Encoding.ASCII.GetBytes(line + "\r"));
                    Console.WriteLine("sent " + line);
                }
                catch (Exception e) { Console.WriteLine("not sent: " + e.Message); }
            }
            Thread.Sleep(Timeout.Infinite);
        }

        static void serve(Socket s)
        {
            client = s;
            Console.WriteLine("master connected from " + s.RemoteEndPoint);
            byte[] buf = new byte[1024];
            string frame = "";
            int n;
            try
            {
                while ((n = s.Receive(buf)) > 0)
                {
                    for (int i = 0; i < n; i++)
                    {
                        if (buf[i] != '\r') { frame += (char)buf[i]; continue; }
                        Console.WriteLine("received " + frame);
                        if (frame.Equals("???20")) s.Send(Encoding.ASCII.GetBytes("???21\r"));
                        else if (frame.Equals("???2POLL")) s.Send(Encoding.ASCII.GetBytes("???2POLL\r"));
                        frame = "";
                    }
                }
            }
            catch (Exception) { }
            Console.WriteLine("master disconnected");
        }
    }
}
