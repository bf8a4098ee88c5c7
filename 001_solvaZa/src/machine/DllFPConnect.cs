/*
 * Polls a PLC through the external FPCRead.exe helper on a background thread, and can also run
 * that helper to write data. The constructor starts WorkerManFPC. Every 30 seconds, while holding
 * the static ManFPConnect.objLock, it calls respFPC. respFPC launches the helper, collects its
 * output lines into structFPC.responseFPC and records the exit status in stateFPC. writeFPConnect
 * runs the same helper with a write argument and reports success as a bool. killer stops the most
 * recently started helper and lets the polling loop end.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using solvaZa.machine.connMachine;

namespace solvaZa.machine
{
    /// <summary>
    /// Classe per gestire i dati della macchinario con driver FPConnect
    /// </summary>
    public class DllFPConnect
    {
        Thread tHCnManFPC;
        private StructFPC structFPC = null;
        /// <summary>
        /// 2 until a helper run has finished. It becomes 0 after an exit code of 0, and 1 after a
        /// non-zero exit code or killer. A run that throws leaves it unchanged.
        /// </summary>
        int stateFPC = 2;
        WorkerManFPC thManFPC = null;
        /// <summary>
        /// Loop condition of the polling thread. killer clears it, but the loop notices only after
        /// its current 30-second sleep.
        /// </summary>
        private bool end_thr = true;
        /// <summary>
        /// Shared by respFPC and writeFPConnect, so it holds whichever helper was started last, and
        /// that is the one killer terminates.
        /// </summary>
        Process procFPC = null;

        /// <summary>
        /// Inzializza la classe 
        /// </summary>
        /// <param name="estructFPC">Struttura informazioni FPConnect</param>
        /// <param name="type"> Tipo di comunicazione (CMM, CMI ..)</param>
        public DllFPConnect(StructFPC estructFPC, string type, object eobjLock)
        {
            structFPC = estructFPC;
            thManFPC = new WorkerManFPC(this);

            tHCnManFPC = new Thread(new ThreadStart(thManFPC.runManFPC));
            tHCnManFPC.Name = "FP Connect monitor  " + type;
            tHCnManFPC.Start();
        }

        /// <summary>
        /// Richiesta dati a FPC
        /// </summary>
        public void respFPC()
        {
            try
            {
                string filePath = "FPConnect/FPC32/FPCRead.exe";
                procFPC = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                string argument = "";
                // Arguments are space separated and unquoted: ipPLC, ipLocal, dataDB and 1. A
                // value containing a space would split into extra arguments.
                argument = structFPC.ipPLC + " ";
                argument = argument + structFPC.ipLocal + " ";
                argument = argument + structFPC.dataDB + " ";
                argument += "1";
                startInfo.FileName = filePath;
                startInfo.Arguments = argument;
                startInfo.RedirectStandardOutput = true;
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardOutput = true;
                procFPC.StartInfo = startInfo;
                // Lines arrive on another thread while WaitForExit blocks, and are appended to
                // responseFPC as they come.
                procFPC.OutputDataReceived += new DataReceivedEventHandler(ReadFPCHandler);
                procFPC.Start();
                procFPC.BeginOutputReadLine();
                procFPC.WaitForExit();
                int exit = procFPC.ExitCode;
                if (exit == 0)
                {
                    stateFPC = 0;
                }
                else
                {
                    stateFPC = 1;
                    // On failure the lines gathered so far are dropped, so responseFPC keeps
                    // output only from runs that exited with 0.
                    structFPC.responseFPC.Clear();
                }
            }
            catch (System.Exception)
            {
            }

        }
        /// <summary>
        /// Ricezione risposta da FPConnect
        /// </summary>
        private void ReadFPCHandler(object sendingProcess, DataReceivedEventArgs outLine)
        {
            structFPC.responseFPC.Add(outLine.Data);
        }

        /// <summary>
        /// Scrittura su FPConnect
        /// </summary>
        public bool writeFPConnect(string dataDB)
        {
            try
            {
                string filePath = "FPConnect/FPC32/FPCRead.exe";
                procFPC = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                string argument = "";
                argument = structFPC.ipPLC + " ";
                argument = argument + structFPC.ipLocal + " ";
                // The caller's dataDB replaces structFPC.dataDB, and structFPC.writeDB is added as
                // a fifth argument. For ipPLC P, ipLocal L, dataDB D and writeDB W the arguments
                // are "P L D 1 W".
                argument = argument + dataDB + " ";
                argument += "1 ";
                argument += structFPC.writeDB;
                startInfo.FileName = filePath;
                startInfo.Arguments = argument;
                startInfo.RedirectStandardOutput = true;
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardOutput = true;
                procFPC.StartInfo = startInfo;
                procFPC.Start();
                procFPC.BeginOutputReadLine();
                procFPC.WaitForExit();
                int exit = procFPC.ExitCode;
                if (exit == 0)
                {
                    stateFPC = 0;
                    return true;

                }
                else
                {
                    stateFPC = 1;
                }

            }
            catch (System.Exception)
            {
            }
            // Reached after a non-zero exit code, or when starting the helper throws, for instance
            // if the relative helper path is not found from the working directory.
            return false;
        }

        /// <summary>
        /// stato di connessione
        /// </summary>
        public int getStateFPC() { return stateFPC; }

        /// <summary>
        /// Classe per gestire la connessione
        /// </summary>
        private class WorkerManFPC
        {
            DllFPConnect mainFPC = null;

            public WorkerManFPC(DllFPConnect emainFPC)
            {
                mainFPC = emainFPC;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            public void runManFPC()
            {
                do
                {
                    try
                    {
                        lock (ManFPConnect.objLock)
                        {
                            mainFPC.respFPC();
                        }
                        Thread.Sleep(30000);
                    }
                    catch (System.Exception)
                    {
                    }
                } while (mainFPC.end_thr);
            }
        }
        /// <summary>
        /// Killer
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void killer()
        {
            try
            {
                // Throws if no helper was started yet (procFPC is null) or if it has already
                // exited. Both cases are caught, so end_thr and stateFPC are still set.
                procFPC.Kill();
            }
            catch (System.Exception)
            {

            }
            end_thr = false;
            stateFPC = 1;
        }
    }
}
