// Stand-in for the maker's FOCAS client library clientFOCASTTS64 (Fanuc CNC). Not the real library:
// each read (setHandle) takes the lines "name=value" of focas_vars.txt in the working directory,
// which a person edits, and hands them to the caller's delegate as "name|value" (an empty list
// while the file is missing). What is written to it is printed.
using System;
using System.Collections.Generic;
using System.IO;

namespace clientFOCASTTS64
{
    public class Client
    {
        public const string fileVars = "focas_vars.txt";

        private string ipCN = "";
        private Delegate dataFOCAS = null;
        private bool isPrint = false;
        private bool end_thr = true;

        public void initialize(string eipCN, ushort[] addData, Delegate edataFOCAS, bool eisPrint)
        {
            ipCN = eipCN;
            dataFOCAS = edataFOCAS;
            isPrint = eisPrint;
            Console.Out.WriteLine("FOCAS stand-in: CN " + ipCN + " addresses " + string.Join(",", addData) + ", values from " + fileVars);
        }

        // one read of the controller, answered through the delegate
        public void setHandle(int handle)
        {
            if (end_thr)
            {
                List<string> data = letVars();
                if (isPrint)
                {
                    Console.Out.WriteLine("FOCAS stand-in: " + ipCN + " read " + string.Join(" ", data));
                }
                dataFOCAS.DynamicInvoke(data);
            }
        }

        public bool writePart(string part)
        {
            Console.Out.WriteLine("FOCAS stand-in: " + ipCN + " part " + part);
            return end_thr;
        }

        // the program file at url is sent to the controller
        public bool writePartProgram(string url)
        {
            if (!end_thr || !File.Exists(url))
            {
                Console.Out.WriteLine("FOCAS stand-in: " + ipCN + " program " + url + " not found");
                return false;
            }
            Console.Out.WriteLine("FOCAS stand-in: " + ipCN + " program " + url + " (" + File.ReadAllBytes(url).Length + " bytes)");
            return true;
        }

        public void killer()
        {
            end_thr = false;
        }

        private static List<string> letVars()
        {
            List<string> data = new List<string>();
            if (File.Exists(fileVars))
            {
                foreach (string line in File.ReadAllLines(fileVars))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0)
                    {
                        data.Add(line.Substring(0, eq).Trim() + "|" + line.Substring(eq + 1).Trim());
                    }
                }
            }
            return data;
        }
    }
}
