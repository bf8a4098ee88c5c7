/*
 * Drives an external helper program for one machine by running it as a child process. A worker
 * thread runs it in read mode every thirty seconds and gathers its output lines into
 * structFagor.responseFagor. writeFagor runs it in write mode with a value and a URL and reports
 * success from its exit code. Both runs hold objLock, an object passed in by the caller, so a read
 * and a write never overlap, nor do runs of other objects given the same lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Runtime.CompilerServices;
using solvaZa.machine.connMachine;
using solvaZa.objectTTS.DB;

namespace solvaZa.machine
{
    public class DllFagor
    {
        private Thread tHCnManFagor;
        private StructFagor structFagor = null;
        private object objLock = null;
        private int stateFagor = 2;
        private WorkerManFagor thManFagor = null;
        /// <summary>
        /// Cleared by killer. The worker checks it after each thirty-second sleep, so the loop ends
        /// once its current sleep is over.
        /// </summary>
        bool endthr = true;
        /// <summary>
        /// The last process started, by either the worker or writeFagor; killer stops that one.
        /// </summary>
        private Process procFagor = null;

        public DllFagor(StructFagor estructFagor, string type, object eobjLock)
        {
            structFagor = estructFagor;
            objLock = eobjLock;

            endthr = true;
            thManFagor = new WorkerManFagor(this);
            tHCnManFagor = new Thread(new ThreadStart(thManFagor.runManFagor));
            tHCnManFagor.Name = "OpenConnect monitor " + type;
            tHCnManFagor.Start();
        }

        public class WorkerManFagor
        {
            private DllFagor mainFagor = null;
            public WorkerManFagor(DllFagor emainFagor)
            {
                mainFagor = emainFagor;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            public void runManFagor()
            {
                do
                {
                    try
                    {
                        lock (mainFagor.objLock)
                        {
                            // Holds the lock for the whole helper run, so writeFagor waits for a
                            // read in progress to finish.
                            mainFagor.respFagor();
                        }
                        Thread.Sleep(30000);
                    }
                    catch (Exception) { }
                } while (mainFagor.endthr);
            }
        }


        public void respFagor()
        {
            try
            {
                string cFagor = "Fagorclient/FagorRead.exe";
                procFagor = new Process();
                ProcessStartInfo info = new ProcessStartInfo();
                string arg = "";
                // Read mode: the arguments are ipCN and 1.
                arg = structFagor.ipCN + " ";
                arg = arg + "1";
                info.FileName = cFagor;
                info.Arguments = arg;
                info.RedirectStandardOutput = true;
                info.UseShellExecute = false;
                info.RedirectStandardOutput = true;//activa el modo line del lado del receptor
                procFagor.StartInfo = info;
                // Each output line is added to responseFagor as it arrives.
                procFagor.OutputDataReceived += new DataReceivedEventHandler(ReadFagorHandler);
                procFagor.Start();
                procFagor.BeginOutputReadLine();
                procFagor.WaitForExit();
                int iout = procFagor.ExitCode;
                if (iout == 0)
                {
                    stateFagor = 0;
                }
                else
                {
                    // Lines from successful runs keep adding up; only a non-zero exit clears them
                    // here.
                    stateFagor = 1;
                    //-------->Clear del response Fagor
                        structFagor.responseFagor.Clear();
                }
            }
            catch (Exception) { }
        }
        private void ReadFagorHandler(object sendingProcess, DataReceivedEventArgs outLine)
        {    
              // Called on a process output thread. Data is null once the output closes, and that
              // null is added as well.
              structFagor.responseFagor.Add(outLine.Data);
        }

        public bool writeFagor(string url, List<FieldColumn> outMach)
        {
            lock (objLock)
            {
                try
                {
                    // With no columns the value sent is 0; otherwise only the first column is
                    // used, as name|value.
                    string buffer = "0";
                    if ((outMach != null) && (outMach.Count > 0))
                    {
                        //--------->Solo implementamos un único objeto
                        FieldColumn macCol = outMach[0];                        
                        buffer = macCol.nameField + "|" + macCol.objField.ToString();
                    }
                    string cFagor = "Fagorclient/FagorRead.exe";
                    procFagor = new Process();
                    ProcessStartInfo info = new ProcessStartInfo();
                    string arg = "";
                    arg = arg + structFagor.ipCN + " ";
                    // Write mode: the arguments are ipCN, 0, the value and the URL, the last two
                    // quoted where needed.
                    arg = arg + "0 ";
                    arg = arg + quoteArg(buffer) + " ";
                    arg = arg + quoteArg(url);
                    info.Arguments = arg;
                    info.FileName = cFagor;
                    info.RedirectStandardOutput = true;
                    info.UseShellExecute = false;
                    info.RedirectStandardOutput = true;//activa el modo line del lado del receptor
                    procFagor.StartInfo = info;
                    // Output is not read in this mode; only the exit code decides the result, with
                    // 0 giving true.
                    procFagor.Start();
                    procFagor.WaitForExit();
                    int iout = procFagor.ExitCode;
                    if (iout == 0)
                    {
                        stateFagor = 0;
                        return true;
                    }
                    else
                    {
                        stateFagor = 1;
                    }
                }
                catch (Exception) { }
            }
            return false;
        }

        public int getStateFagor()
        {
            return stateFagor;
        }

        /// <summary>
        /// Quotes one argument by the usual Windows command-line parsing rules, so the helper reads
        /// it back as a single argument. Text with no space, tab, newline, vertical tab or quote is
        /// returned unchanged, and null becomes an empty string. For example, a "b" becomes "a
        /// \"b\"".
        /// </summary>
        private static string quoteArg(string value)
        {
            if (string.IsNullOrEmpty(value) || value.IndexOfAny(new[] { ' ', '\t', '\n', '\v', '"' }) == -1)
            {
                return value ?? "";
            }
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                // A run of backslashes is literal unless a quote follows it. Before a quote the
                // run is doubled and one more backslash escapes the quote, so \" becomes \\\";
                // elsewhere the run is kept as is.
                sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                sb.Append(c);
            }
            // Trailing backslashes are doubled so the closing quote is not escaped: a b\ becomes
            // "a b\\".
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }
 
        /// <summary>
        /// Kills the last started helper, whose WaitForExit then returns, and stops the worker loop
        /// after its current sleep.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void killer()
        {
            try
            {
                procFagor.Kill();   
            }
            catch (Exception) { }
            endthr = false;
            stateFagor = 1;
        }
    }
}
