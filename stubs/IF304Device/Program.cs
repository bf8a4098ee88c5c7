// Stands in for the IF304 I/O board's OPC UA server. Serves the board's nodes (all strings, empty at
// start) to the Opc.Ua replacement in stubs/OpcUa over the line protocol of ../OpcUa/UaLine.cs, on a
// loopback address (args: [ip] [port], default 127.0.0.1 4840). Applies the writes to the output
// nodes and prints them; a person sets the input nodes by typing "set <node> <value>" ("list" prints
// all nodes). Keeps serving when stdin is closed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Opc.Ua;

namespace IF304Device
{
    /// <summary>
    /// Main fills the shared node table with empty strings, starts a console thread for set and
    /// list, then gives each accepted client its own thread, which answers one text line per
    /// request line through handle; node values are set and read under a lock on the table. Unlike
    /// a real OPC UA server, requests arrive as plain text lines rather than binary UA messages.
    /// </summary>
    class Program
    {
        static readonly string[] outputs = {
            "ns=3;s=Slave.DigitalPort.DigCommand.Output_Act",
            "ns=3;s=Slave.DigitalPort.DigCommand.Output_Disact",
            "ns=3;s=Slave.RS232CPort1.RS1DataOut",
            "ns=3;s=Slave.RS232CPort2.RS2DataOut"
        };

        static readonly string[] inputs = {
            "ns=3;s=Slave.DigitalPort.DigInput",
            "ns=3;s=Slave.RS232CPort1.RS1DataIn",
            "ns=3;s=Slave.RS232CPort2.RS2DataIn",
            "ns=3;s=Slave.AnalogPort.AnalogIn",
            "ns=3;s=Slave.BarcodePort.BarcodeIn"
        };

        static readonly Dictionary<string, string> nodes = new Dictionary<string, string>();
        static string endpoint;

        static void Main(string[] args){
            IPAddress ip = IPAddress.Parse(args.Length > 0 ? args[0] : "127.0.0.1");
            int port = args.Length > 1 ? int.Parse(args[1]) : 4840;
            if (!IPAddress.IsLoopback(ip)){
                Console.WriteLine("loopback addresses only (127.x.x.x)");
                return;
            }

            foreach (string n in outputs.Concat(inputs)) nodes[n] = "";
            endpoint = "opc.tcp://" + ip + ":" + port;

            TcpListener listener = new TcpListener(ip, port);
            listener.Start();
            Console.WriteLine("IF304 board on " + endpoint + " - commands: set <node> <value> | list");

            new Thread(readConsole) { IsBackground = true }.Start();
            while (true){
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => serve(client)) { IsBackground = true }.Start();
            }
        }

        static string show(string value){
            return "\"" + value.Replace("\r", "\\r").Replace("\n", "\\n") + "\"";
        }

        static void readConsole(){
            string line;
            while ((line = Console.ReadLine()) != null){
                string[] p = line.Trim().Split(new[] { ' ' }, 3);
                if (p[0] == "list"){
                    lock (nodes){
                        foreach (var kv in nodes){
                            Console.WriteLine((inputs.Contains(kv.Key) ? "in  " : "out ") + kv.Key + " = " + show(kv.Value));
                        }
                    }
                }else if (p[0] == "set" && p.Length > 1){
                    if (!inputs.Contains(p[1])){
                        Console.WriteLine("not an input node: " + p[1]);
                        continue;
                    }
                    string value = p.Length > 2 ? UaLine.unesc(p[2]) : "";
                    lock (nodes) nodes[p[1]] = value;
                    Console.WriteLine("set " + p[1] + " = " + show(value));
                }else if (p[0].Length > 0){
                    Console.WriteLine("commands: set <node> <value> | list");
                }
            }
        }

        static void serve(TcpClient client){
            string peer = client.Client.RemoteEndPoint.ToString();
            Console.WriteLine("client connected " + peer);
            try{
                using (client){
                    StreamReader reader = new StreamReader(client.GetStream(), Encoding.UTF8);
                    StreamWriter writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                    string line;
                    while ((line = reader.ReadLine()) != null){
                        writer.WriteLine(handle(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(UaLine.unesc).ToArray()));
                    }
                }
            }catch (IOException){}
            Console.WriteLine("client disconnected " + peer);
        }

        static string handle(string[] tok){
            string node = tok.Length > 1 ? tok[1] : "";
            switch (tok.Length > 0 ? tok[0] : ""){
                case "ENDPOINTS":
                    // The endpoint list offers only security policy None with anonymous login,
                    // although it names the binary transport profile.
                    return "Good " + UaLine.esc(endpoint) + " " + UaLine.esc("http://opcfoundation.org/UA/SecurityPolicy#None") + " None "
                        + UaLine.esc("http://opcfoundation.org/UA-Profile/Transport/uatcp-uasc-uabinary") + " Anonymous";
                case "READ":
                    lock (nodes){
                        return nodes.TryGetValue(node, out string v) ? "Good " + UaLine.esc(v) : "BadNodeIdUnknown";
                    }
                case "WRITE":
                    if (!nodes.ContainsKey(node)) return "BadNodeIdUnknown";
                    if (inputs.Contains(node)) return "BadNotWritable";
                    string value = tok.Length > 2 ? tok[2] : "";
                    lock (nodes) nodes[node] = value;
                    Console.WriteLine("write " + node + " = " + show(value));
                    return "Good";
                case "CALL":
                    Console.WriteLine("call " + string.Join(" ", tok.Skip(1)) + " (the board has no methods)");
                    return "BadMethodInvalid";
            }
            return "BadServiceUnsupported";
        }
    }
}
