// Stand-in for the OPC DA Automation server (OPCAutomation, COM). Not the real server: its items are
// the lines "itemID=value" of opcda_items.txt in the working directory, re-read at every read, so a
// person edits the file to change values; writes go into the same file and are printed. Connect
// fails while the file is missing. Compiled into the library, since OPCItem/OPCItems are its types.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace OPCAutomation
{
    public enum OPCServerState { OPCRunning = 1, OPCFailed = 2, OPCNoconfig = 3, OPCSuspended = 4, OPCTest = 5, OPCDisconnected = 6 }

    public enum OPCDataSource { OPCCache = 1, OPCDevice = 2 }

    public class OPCServer
    {
        public const string fileItems = "opcda_items.txt";
        private static object lockFile = new object();

        public string ClientName { get; set; } = "";
        public int ServerState { get; private set; } = (int)OPCServerState.OPCDisconnected;
        public OPCGroups OPCGroups { get; } = new OPCGroups();

        public void Connect(string ProgID, object Node)
        {
            if (!File.Exists(fileItems))
            {
                throw new COMException("OPC DA stand-in: " + fileItems + " not found", unchecked((int)0x800401F3));
            }
            ServerState = (int)OPCServerState.OPCRunning;
            Console.Out.WriteLine("OPC DA stand-in: " + ClientName + " connected to " + ProgID + " on " + Node);
        }

        public void Disconnect()
        {
            ServerState = (int)OPCServerState.OPCDisconnected;
        }

        // items of the data file: itemID -> value
        public static Dictionary<string, string> letItems()
        {
            Dictionary<string, string> items = new Dictionary<string, string>();
            lock (lockFile)
            {
                if (File.Exists(fileItems))
                {
                    foreach (string line in File.ReadAllLines(fileItems))
                    {
                        int eq = line.IndexOf('=');
                        if (eq > 0)
                        {
                            items[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                        }
                    }
                }
            }
            return items;
        }

        // puts one item into the data file, replacing its line or adding one
        public static void putItem(string itemID, string value)
        {
            lock (lockFile)
            {
                List<string> lines = new List<string>(File.Exists(fileItems) ? File.ReadAllLines(fileItems) : new string[0]);
                int i = lines.FindIndex(l => l.IndexOf('=') > 0 && l.Substring(0, l.IndexOf('=')).Trim().Equals(itemID));
                if (i == -1)
                {
                    lines.Add(itemID + "=" + value);
                }
                else
                {
                    lines[i] = itemID + "=" + value;
                }
                File.WriteAllLines(fileItems, lines);
            }
            Console.Out.WriteLine("OPC DA stand-in: write " + itemID + "=" + value);
        }
    }

    public class OPCGroups
    {
        public OPCGroup Add(string Name)
        {
            OPCGroup group = new OPCGroup();
            group.Name = Name;
            return group;
        }
    }

    public class OPCGroup
    {
        public string Name { get; set; } = "";
        public bool IsActive { get; set; }
        public bool IsSubscribed { get; set; }
        public int UpdateRate { get; set; }
        public float DeadBand { get; set; }
        public int ClientHandle { get; set; }
        public OPCItems OPCItems { get; } = new OPCItemsClass();
    }
}
