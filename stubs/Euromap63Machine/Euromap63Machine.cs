// Stand-in for an injection moulding machine speaking EUROMAP 63 over a session folder (the
// machine side read by 001_solvaZa/src/machine/ManEuromap63.cs through Fileclient).
// Usage: mono Euromap63Machine.exe <session folder> [datafile=euromap63.txt]
// Every 200 ms it looks for SESSnnnn.REQ files in the folder. For each one it prints the request,
// answers each "ID CONNECT;" and "ID EXECUTE "job";" line with "ID PROCESSED ..." in SESSnnnn.RSP,
// and deletes the .REQ. An executed job gets its log (the file named after RESPONSE) with one
// "COMMAND n PROCESSED" line per command, and a REPORT gets its data file (named after
// REWRITE/APPEND): a header line "DATE,TIME,<parameters>" and one line of values, each value
// taken from the lines "name=value" of the data file, which a person edits (missing names give 0).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace Euromap63Machine
{
    public class Program
    {
        public static void Main(string[] args)
        {
            string session = args[0];
            string fileData = args.Length > 1 ? args[1] : "euromap63.txt";
            Console.WriteLine("EUROMAP 63 machine on folder " + Path.GetFullPath(session) + ", values from " + Path.GetFullPath(fileData));
            while (true)
            {
                foreach (string req in Directory.GetFiles(session, "SESS*.REQ"))
                {
                    try
                    {
                        answer(session, req, fileData);
                    }
                    catch (IOException e)
                    {
                        // the file is still being written: tried again on the next pass
                        Console.WriteLine(e.Message);
                    }
                }
                Thread.Sleep(200);
            }
        }

        private static void answer(string session, string req, string fileData)
        {
            List<string> rsp = new List<string>();
            foreach (string line in File.ReadAllLines(req))
            {
                Console.WriteLine("received " + Path.GetFileName(req) + ": " + line);
                Match m = Regex.Match(line, "^\\s*(\\S+)\\s+(CONNECT|EXECUTE\\s+\"([^\"]+)\")", RegexOptions.IgnoreCase);
                if (!m.Success) continue;
                if (m.Groups[3].Success)
                {
                    runJob(session, Path.Combine(session, m.Groups[3].Value), fileData);
                    rsp.Add(m.Groups[1].Value + " PROCESSED \"EXECUTE command\";");
                }
                else
                {
                    rsp.Add(m.Groups[1].Value + " PROCESSED \"CONNECT command\";");
                }
            }
            File.WriteAllLines(Path.ChangeExtension(req, ".RSP"), rsp);
            File.Delete(req);
            Console.WriteLine("answered " + Path.GetFileName(Path.ChangeExtension(req, ".RSP")));
        }

        private static void runJob(string session, string job, string fileData)
        {
            string text = File.ReadAllText(job);
            Console.WriteLine("job " + Path.GetFileName(job) + ": " + text.Replace("\r", "").Replace("\n", " "));
            List<string> log = new List<string>();
            string fileLog = null;
            foreach (string c in text.Split(';'))
            {
                string cmd = Regex.Replace(c, "\\s+", " ").Trim();
                if (cmd.Length == 0) continue;
                string word = cmd.Split(' ')[0].ToUpper();
                log.Add("COMMAND " + (log.Count + 1) + " PROCESSED \"" + word + " command\" " + DateTime.Now.ToString("yyyyMMdd HH:mm:ss") + ";");
                Match m = Regex.Match(cmd, "RESPONSE \"([^\"]+)\"", RegexOptions.IgnoreCase);
                if (m.Success) fileLog = m.Groups[1].Value;
                m = Regex.Match(cmd, "(REWRITE|APPEND) \"([^\"]+)\"", RegexOptions.IgnoreCase);
                if (word.Equals("REPORT") && m.Success)
                {
                    Match p = Regex.Match(cmd, "PARAMETERS (.*)$", RegexOptions.IgnoreCase);
                    List<string> names = new List<string>();
                    if (p.Success)
                        foreach (string n in p.Groups[1].Value.Split(','))
                            if (n.Trim().Length > 0) names.Add(n.Trim());
                    writeData(Path.Combine(session, m.Groups[2].Value), names, fileData);
                }
            }
            if (fileLog != null)
            {
                File.WriteAllLines(Path.Combine(session, fileLog), log);
                Console.WriteLine("log " + fileLog + ": " + log.Count + " commands");
            }
        }

        private static void writeData(string fileDat, List<string> names, string fileData)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            if (File.Exists(fileData))
                foreach (string line in File.ReadAllLines(fileData))
                {
                    int ind = line.IndexOf('=');
                    if (ind > 0) values[line.Substring(0, ind).Trim()] = line.Substring(ind + 1).Trim();
                }
            string head = "DATE,TIME", row = DateTime.Now.ToString("yyyyMMdd,HH:mm:ss");
            foreach (string n in names)
            {
                head += "," + n;
                row += "," + (values.ContainsKey(n) ? values[n] : "0");
            }
            File.WriteAllLines(fileDat, new[] { head, row });
            Console.WriteLine("data " + Path.GetFileName(fileDat) + ": " + row);
        }
    }
}
