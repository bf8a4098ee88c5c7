// Stand-in for FPCRead.exe, the maker's FPConnect helper program that reads and writes a PLC, run by
// 001_solvaZa/src/machine/DllFPConnect.cs as FPConnect/FPC32/FPCRead.exe (copy it there, under
// the program's working directory, and chmod +x it for Mono). Values come from fpconnect_vars.txt in the working directory,
// lines "item=value" a person edits, one per item of the data descriptor.
// Read:  FPCRead.exe <ipPLC> <ipLocal> <item1,item2,...> 1          prints one value per item, in
//        the descriptor's order (0 for an item not in the file), exit 0
// Write: FPCRead.exe <ipPLC> <ipLocal> <item1,item2,...> 1 <v1,v2,>  sets the items to the values
//        sent (each ended by a comma), in order, in fpconnect_vars.txt, exit 0. What is received is
//        printed to stderr.
using System;
using System.Collections.Generic;
using System.IO;

namespace FPCRead
{
    public class Program
    {
        public const string fileVars = "fpconnect_vars.txt";

        public static int Main(string[] args)
        {
            Console.Error.WriteLine("FPCRead stand-in: " + string.Join(" ", args));
            if (args.Length < 4) return 1;
            Dictionary<string, string> vars = new Dictionary<string, string>();
            List<string> order = new List<string>();
            if (File.Exists(fileVars))
                foreach (string l in File.ReadAllLines(fileVars))
                {
                    int eq = l.IndexOf('=');
                    if (eq < 1) continue;
                    string n = l.Substring(0, eq).Trim();
                    if (!vars.ContainsKey(n)) order.Add(n);
                    vars[n] = l.Substring(eq + 1).Trim();
                }
            string[] items = args[2].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (args.Length > 4)
            {
                string[] values = (args[4].EndsWith(",") ? args[4].Remove(args[4].Length - 1) : args[4]).Split(',');
                for (int i = 0; i < items.Length && i < values.Length; i++)
                {
                    if (!vars.ContainsKey(items[i])) order.Add(items[i]);
                    vars[items[i]] = values[i];
                }
                List<string> lines = new List<string>();
                foreach (string n in order) lines.Add(n + "=" + vars[n]);
                File.WriteAllLines(fileVars, lines);
                return 0;
            }
            foreach (string it in items)
                Console.WriteLine(vars.ContainsKey(it) ? vars[it] : "0");
            return 0;
        }
    }
}
