// Stand-in for OpenCRead.exe, the maker's OpenConnect helper program, run by
// 001_solvaZa/src/machine/DllOpenConnect.cs as OPConnect/OPC32/OpenCRead.exe (copy it to
// OPConnect/OPC32/ under the program's working directory, chmod +x). Values come from opconnect_vars.txt in
// the working directory, one value a line, a person edits, in the order of the OPC table's items.
// Read:  OpenCRead.exe <url> <code:access,...> 1    prints one value per descriptor entry, exit 0
//        (exit 1 when opconnect_vars.txt is missing: the controller does not answer)
// Write: OpenCRead.exe <url> <code:mark,...> 0 <v1,v2,> <path> [id]  appends the
//        call to opconnect_writes.txt, exit 0 when the program file path exists (or none is given
//        as "-"), else 1. What is received is printed to stderr.
using System;
using System.Collections.Generic;
using System.IO;

namespace OpenCRead
{
    public class Program
    {
        public const string fileVars = "opconnect_vars.txt";

        public static int Main(string[] args)
        {
            Console.Error.WriteLine("OpenCRead stand-in: " + string.Join(" ", args));
            List<string> a = new List<string>(args);
            if (a.Count == 3 && a[2].Equals("1"))
            {
                if (!File.Exists(fileVars)) return 1;
                string[] values = File.ReadAllLines(fileVars);
                string[] items = a[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < items.Length; i++)
                    Console.WriteLine(i < values.Length ? values[i].Trim() : "0");
                return 0;
            }
            if (a.Count >= 5 && a[2].Equals("0"))
            {
                File.AppendAllText("opconnect_writes.txt", string.Join(" ", a) + Environment.NewLine);
                return (a[4].Equals("-") || File.Exists(a[4])) ? 0 : 1;
            }
            return 1;
        }
    }
}
