// Stand-in for the maker's Mitsubishi client library clientMitsubishi (Mitsubishi CNC). Not the real
// library: whenever the caller clears comEZComm, it opens the "communication" again, takes the lines
// "name=value" of mitsubishi_vars.txt in the working directory, which a person edits, and hands them
// to the caller's delegate as "name|value" (an empty list while the file is missing).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace clientMitsubishi
{
    public class Client
    {
        public const string fileVars = "mitsubishi_vars.txt";

        // the open communication; null asks for a new one and a read
        public object comEZComm = null;

        private string ipCN = "";
        private Delegate dataMit = null;
        private bool isPrint = false;
        private bool end_thr = true;

        public void initialize(string eipCN, string ipLocal, int typeLib, Delegate edataMit, bool eisPrint)
        {
            ipCN = eipCN;
            dataMit = edataMit;
            isPrint = eisPrint;
            Console.Out.WriteLine("Mitsubishi stand-in: CN " + ipCN + " from " + ipLocal + " type " + typeLib + ", values from " + fileVars);
            Thread thRead = new Thread(runRead);
            thRead.Name = "Mitsubishi stand-in " + ipCN;
            thRead.IsBackground = true;
            thRead.Start();
        }

        private void runRead()
        {
            do
            {
                if (comEZComm == null)
                {
                    comEZComm = fileVars;
                    List<string> data = letVars();
                    if (isPrint)
                    {
                        Console.Out.WriteLine("Mitsubishi stand-in: " + ipCN + " read " + string.Join(" ", data));
                    }
                    dataMit.DynamicInvoke(data);
                }
                Thread.Sleep(100);
            } while (end_thr);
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
