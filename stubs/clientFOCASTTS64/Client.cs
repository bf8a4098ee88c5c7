// Stand-in for the maker's FOCAS client library clientFOCASTTS64 (Fanuc CNC). Not the real library:
// each read (setHandle) looks the items asked at initialize up in the lines "name=value" of
// focas_vars.txt in the working directory, which a person edits, and hands those found to the
// caller's delegate as "name|value". The items asked are MACRO<a>..MACRO<b> for the macro range
// a:b (addData 0-1) and DATA<a>.., COUNT<a>.., n items from a, for the data and counter groups a:n
// (addData 2-3 and 5-6). What is written to it is printed.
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
        private List<string> items = new List<string>();
        private bool isPrint = false;
        private bool end_thr = true;

        public void initialize(string eipCN, ushort[] addData, Delegate edataFOCAS, bool eisPrint)
        {
            ipCN = eipCN;
            dataFOCAS = edataFOCAS;
            isPrint = eisPrint;
            for (int m = addData[0]; addData[1] > 0 && m <= addData[1]; m++) items.Add("MACRO" + m);
            for (int d = 0; d < addData[3]; d++) items.Add("DATA" + (addData[2] + d));
            for (int c = 0; c < addData[6]; c++) items.Add("COUNT" + (addData[5] + c));
            Console.Out.WriteLine("FOCAS stand-in: CN " + ipCN + " addresses " + string.Join(",", addData) + ", values from " + fileVars);
        }

        // one read of the controller, answered through the delegate
        public void setHandle(int handle)
        {
            if (end_thr)
            {
                List<string> data = letVars(items);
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

        // the items found in the file, in the order asked
        private static List<string> letVars(List<string> items)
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
