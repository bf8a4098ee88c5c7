/*
 * Polls an OpenConnect source through the external OpenCRead.exe helper on a background thread,
 * and runs the same helper to write a value or program. WorkerManOPC calls respOPC every 30
 * seconds under the lock object passed to the constructor. respOPC collects the helper's output
 * lines into structOPC.responseOPC and sets stateOPC from the exit code. writeOPConnect takes the
 * same lock, so a write never overlaps a poll of this instance or other code sharing that lock.
 * killer terminates the last helper started and ends the polling loop.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using solvaZa.machine.connMachine;

namespace solvaZa.machine
{
    /// <summary>
    /// Classe per gestire i dati della macchinario con driver OpenConnect
    /// </summary>
    public class DllOpenConnect
    {
        Thread tHCnManOPC;
        private StructOPConn structOPC = null;
        private object objLock = null;
        /// <summary>
        /// 2 until a helper run has finished. It becomes 0 after exit code 0, and 1 after a
        /// non-zero exit code or killer.
        /// </summary>
        int stateOPC = 2;
        WorkerManOPC thManOPC = null;
        private bool endthr = true;
        /// <summary>
        /// Overwritten by each respOPC and writeOPConnect call, so killer reaches only the latest
        /// helper.
        /// </summary>
        Process procOPC = null;

        /// <summary>
        /// Inzializza la classe 
        /// </summary>
        /// <param name="estructOPC">Struttura informazioni OpenConnect</param>
        /// <param name="type"> Tipo di comunicazione (CMM, CMI ..)</param>
        /// <param name="eobjLock">oggetto di sincronizzazione</param>
        public DllOpenConnect(StructOPConn estructOPC, string type, object eobjLock)
        {
            structOPC = estructOPC;
            objLock = eobjLock;
            // Set before the thread starts so the do-while in runManOPC keeps looping until killer
            // clears it.
            endthr = true;
            thManOPC = new WorkerManOPC(this);

            tHCnManOPC = new Thread(new ThreadStart(thManOPC.runManOPC));
            tHCnManOPC.Name = "OpenConnect monitor " + type;
            tHCnManOPC.Start();
        }

        /// <summary>
        /// Richiesta dati da OPC
        /// </summary>
        public void respOPC()
        {
            try
            {
                string filePath = "OPConnect/OPC32/OpenCRead.exe";
                procOPC = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                string argument = "";
                // Read arguments are netName, dataDB and 1, unquoted and separated by spaces.
                argument = structOPC.netName + " ";
                argument = argument + structOPC.dataDB + " ";
                argument += "1";
                startInfo.FileName = filePath;
                startInfo.Arguments = argument;
                startInfo.RedirectStandardOutput = true;
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardOutput = true;
                procOPC.StartInfo = startInfo;
                procOPC.OutputDataReceived += new DataReceivedEventHandler(ReadOPCHandler);
                procOPC.Start();
                procOPC.BeginOutputReadLine();
                procOPC.WaitForExit();

                int exit = procOPC.ExitCode;
                if (exit == 0)
                {
                    stateOPC = 0;
                }
                else
                {
                    stateOPC = 1;
                    // Output of a failed run is discarded, so responseOPC keeps lines only from
                    // runs that exited with 0.
                    structOPC.responseOPC.Clear();
                }
            }
            catch (System.Exception)
            {
            }

        }
        /// <summary>
        /// Ricezione dati da OPC
        /// </summary>
        private void ReadOPCHandler(object sendingProcess, DataReceivedEventArgs outLine)
        {
            // Data is null for the end-of-stream event: it is no value of the table.
            if (outLine.Data != null) structOPC.responseOPC.Add(outLine.Data);
        }
        /// <summary>
        /// Writes through the helper and returns true only when it exits with 0. Any exception,
        /// such as a missing helper executable, yields false and leaves stateOPC unchanged.
        /// </summary>
        public bool writeOPConnect(string url)
        {
            lock (objLock)
            {
                try
                {

                    string path = url;
                    string idprg = "";

                    int pp = 0;

                    // The url is split at its first '|': "prog.h|42" gives path "prog.h" and idprg
                    // "42". A url with no '|' is used whole as the path.
                    if ((pp = url.IndexOf("|")) != -1)
                    {
                        path = url.Substring(0, pp);
                        idprg = url.Substring(pp + 1);
                    }
                    string filePath = "OPConnect/OPC32/OpenCRead.exe";
                    procOPC = new Process();
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    string argument = "";
                    // Each value is quoted, so it stays one argument even when it is empty or holds
                    // spaces (a string value, a program path); the id follows only when given.
                    argument = "\"" + structOPC.netName + "\" ";
                    argument = argument + "\"" + structOPC.dataDB + "\" ";
                    // The third argument is 0 here, where the polling read passes 1. writeDB and
                    // the path follow it.
                    argument += "0 ";
                    argument = argument + "\"" + structOPC.writeDB + "\" ";
                    argument = argument + "\"" + path + "\" ";
                    if (idprg.Length > 0) argument += "\"" + idprg + "\"";
                    startInfo.Arguments = argument;
                    startInfo.FileName = filePath;
                    startInfo.RedirectStandardOutput = true;
                    startInfo.UseShellExecute = false;
                    startInfo.RedirectStandardOutput = true;
                    procOPC.StartInfo = startInfo;
                    procOPC.Start();
                    // Blocks while holding objLock, so the polling thread waits until this helper
                    // exits.
                    procOPC.WaitForExit();
                    int exit = procOPC.ExitCode;
                    if (exit == 0)
                    {
                        stateOPC = 0;
                        return true;

                    }
                    else
                    {
                        stateOPC = 1;
                    }

                }
                catch (System.Exception)
                {
                }
            }
            return false;
        }
        /// <summary>
        /// stato di connessione
        /// </summary>
        public int getStateOPC() { return stateOPC; }

        /// <summary>
        /// Classe per gestire la connessione
        /// </summary>
        private class WorkerManOPC
        {
            DllOpenConnect mainOPC = null;

            public WorkerManOPC(DllOpenConnect emainOPC)
            {
                mainOPC = emainOPC;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            public void runManOPC()
            {
                do
                {
                    try
                    {
                        // Held only for the helper run; the 30-second sleep happens outside it,
                        // which lets writeOPConnect take the lock between polls.
                        lock (mainOPC.objLock)
                        {
                            mainOPC.respOPC();
                        }
                        Thread.Sleep(30000);
                    }
                    catch (System.Exception)
                    {
                    }
                } while (mainOPC.endthr);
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
                // Throws if no helper has run yet or the last one has already exited. The catch
                // lets endthr and stateOPC still be set.
                procOPC.Kill();
            }
            catch (System.Exception)
            {
            }
            // The loop sees this only after its current sleep ends, up to 30 seconds later.
            endthr = false;
            stateOPC = 1;
        }
    }
}
