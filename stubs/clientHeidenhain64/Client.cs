// Stand-in for the maker's Heidenhain client library clientHeidenhain64 (Heidenhain CNC). Not the
// real library: every cadenza milliseconds it looks the items of the data selection (a comma list
// of item names) up in the lines "name=value" of heidenhain_vars.txt in the working directory,
// which a person edits, and hands those found to the caller's delegate as "name|value". What is
// written to it is printed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace clientHeidenhain64
{
    public class Client
    {
        public const string fileVars = "heidenhain_vars.txt";

        private string connRequest = "";
        private Delegate dataHeid = null;
        private string[] items = null;
        private bool isPrint = false;
        private int cadenza = 20000;
        private bool end_thr = true;

        public void initialize(string econnRequest, string dataSelection, Delegate edataHeid, bool eisPrint, bool isSEC, int ecadenza)
        {
            connRequest = econnRequest;
            dataHeid = edataHeid;
            isPrint = eisPrint;
            cadenza = ecadenza;
            items = dataSelection.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Console.Out.WriteLine("Heidenhain stand-in: " + connRequest + " data " + dataSelection + " every " + cadenza + " ms, values from " + fileVars);
            Thread thRead = new Thread(runRead);
            thRead.Name = "Heidenhain stand-in " + connRequest;
            thRead.IsBackground = true;
            thRead.Start();
        }

        private void runRead()
        {
            do
            {
                List<string> data = letVars(items);
                if (isPrint)
                {
                    Console.Out.WriteLine("Heidenhain stand-in: " + connRequest + " read " + string.Join(" ", data));
                }
                dataHeid.DynamicInvoke(data);
                Thread.Sleep(cadenza);
            } while (end_thr);
        }

        // the program file at path is sent to the controller as idprg
        public bool writePartProgram(string path, string idprg)
        {
            if (!end_thr || !File.Exists(path))
            {
                Console.Out.WriteLine("Heidenhain stand-in: " + connRequest + " program " + path + " not found");
                return false;
            }
            Console.Out.WriteLine("Heidenhain stand-in: " + connRequest + " program " + path + " as " + idprg + " (" + File.ReadAllBytes(path).Length + " bytes)");
            return true;
        }

        public void killer()
        {
            end_thr = false;
        }

        // the items found in the file, in the order asked
        private static List<string> letVars(string[] items)
        {
            Dictionary<string, string> vars = new Dictionary<string, string>();
            if (File.Exists(fileVars))
            {
                foreach (string line in File.ReadAllLines(fileVars))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0)
                    {
                        vars[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                    }
                }
            }
            List<string> data = new List<string>();
            foreach (string it in items)
            {
                if (vars.ContainsKey(it)) data.Add(it + "|" + vars[it]);
            }
            return data;
        }
    }
}
