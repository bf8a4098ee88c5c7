// Stand-in for FagorRead.exe, the maker's helper program that reads and writes a Fagor CNC, run by
// 001_solvaZa/src/machine/DllFagor.cs as Fagorclient/FagorRead.exe (copy it there, under
// the program's working directory, and chmod +x it for Mono). Values come from fagor_vars.txt in the working directory,
// lines "name=value" a person edits.
// Read:  FagorRead.exe <ipCN> 1                 prints "name|value" per variable, exit 0
//        (exit 1 when fagor_vars.txt is missing: the CNC does not answer)
// Write: FagorRead.exe <ipCN> 0 <name|value> <url>  sets the variable in fagor_vars.txt, exit 0;
//        exit 1 when the variable is unknown. What is received is printed to stderr.
using System;
using System.Collections.Generic;
using System.IO;

namespace FagorRead
{
    public class Program
    {
        public const string fileVars = "fagor_vars.txt";

        public static int Main(string[] args)
        {
            Console.Error.WriteLine("FagorRead stand-in: " + string.Join(" ", args));
            if (!File.Exists(fileVars)) return 1;
            List<string> lines = new List<string>(File.ReadAllLines(fileVars));
            if (args.Length >= 2 && args[1].Equals("1"))
            {
                foreach (string l in lines)
                {
                    int eq = l.IndexOf('=');
                    if (eq > 0) Console.WriteLine(l.Substring(0, eq).Trim() + "|" + l.Substring(eq + 1).Trim());
                }
                return 0;
            }
            if (args.Length >= 3 && args[1].Equals("0"))
            {
                int bar = args[2].IndexOf('|');
                string name = bar > 0 ? args[2].Substring(0, bar) : args[2];
                for (int i = 0; i < lines.Count; i++)
                {
                    int eq = lines[i].IndexOf('=');
                    if (eq > 0 && lines[i].Substring(0, eq).Trim().Equals(name))
                    {
                        lines[i] = name + "=" + args[2].Substring(bar + 1);
                        File.WriteAllLines(fileVars, lines);
                        return 0;
                    }
                }
            }
            return 1;
        }
    }
}
