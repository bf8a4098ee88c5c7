/*
 * Runs an external reader program as a child process and relays its output lines into
 * structBio.hbufBio, while writeBio sends lines to its standard input. The constructor splits host
 * and port from ipBio and starts a worker thread that, every ten seconds, starts the program if
 * isStart is false. startBio then blocks that thread in WaitForExit, so one copy runs at a time. A
 * zero exit code leaves isStart set, so the program is not started again; a non-zero exit or a
 * failed start clears it for the next pass.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Runtime.CompilerServices;
using solvaZa.machine.connMachine;
using solvaZa.objectTTS.DB;

namespace solvaZa.machine
{
    public class DllBioReader
    {
        //-------->AnvizFaceDeep5
        private const string ANVIZFACEDEEP5 = "0";
        private Thread tHCnClient;
        private Process procBio = null;
        private StreamWriter streamWriter = null;
        private StructBio structBio = null;
        /// <summary>
        /// 1 until the first output line or a zero exit sets 0; a non-zero exit sets 1 again.
        /// </summary>
        private int stateBio = 1;
        private bool isStart = false;
        private WorkerConnect wCnClient = null;

        public DllBioReader(StructBio eStructBio)
        {
            structBio = eStructBio;
            //-------->AnvizFaceDeep5
            bioIp = structBio.ipBio;
            bioPort = "5010";
            // Only text with exactly one colon is split. Otherwise the whole text is the host and
            // the port stays 5010.
            string[] buf = bioIp.Split(':');
            if (buf.Length == 2)
            {
                bioIp = buf[0];
                bioPort = buf[1];
            }

            end_thr = true;
            wCnClient = new WorkerConnect(this);
            tHCnClient = new Thread(new ThreadStart(wCnClient.runConnect));
            tHCnClient.Name = "BioReader Start " + structBio.type;
            tHCnClient.Start();
        }

        /// <summary>
        /// The constructor sets this to true before starting the worker; killer clears it to end
        /// the loop.
        /// </summary>
        public bool end_thr = false;

        private class WorkerConnect
        {
            private DllBioReader manBio = null;
            public WorkerConnect(DllBioReader manBio)
            {
                this.manBio = manBio;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            public void runConnect()
            {
                do
                {
                    try
                    {
                        if (manBio.isStart == false)
                        {
                            //-------> Cargar el proceso que escucha Biometric
                            manBio.isStart = true;
                            manBio.startBio(manBio.bioIp, manBio.bioPort);
                        }
                    }
                    catch (Exception) { }
                    System.Threading.Thread.Sleep(10000);
                } while (manBio.end_thr);
            }
        }

        /// <summary>
        /// Set in the constructor, whose body runs after these initializers.
        /// </summary>
        private string bioIp = "";
        private string bioPort = "";

        private void startBio(string bioIp, string bioPort)
        {
            try
            {
                string cBio="";
                //-------> AnvizFaceDeep5
                switch (structBio.typeReader)
                {
                    // Any other typeReader leaves cBio empty, so the start throws and the catch
                    // clears isStart for a retry.
                    case ANVIZFACEDEEP5:
                        cBio = "BIometric/ANVIZFaceDeep5/BioRead.exe";
                        break;
                }
                procBio = new Process();
                ProcessStartInfo info = new ProcessStartInfo();
                string arg = "";
                arg = bioIp + " ";
                arg = arg + bioPort + " ";
                // Arguments are host, port and the literal 1.
                arg = arg + "1";
                info.FileName = cBio;
                info.Arguments = arg;
                info.RedirectStandardOutput = true;
                info.UseShellExecute = false;
                info.RedirectStandardInput = true;//activa el modo line del lado del receptor
                procBio.StartInfo = info;
                procBio.OutputDataReceived += new DataReceivedEventHandler(ReadBioHandler);
                procBio.Start();
                procBio.BeginOutputReadLine();
                // Kept so writeBio can send lines while the worker waits for the exit.
                streamWriter = procBio.StandardInput;
                procBio.WaitForExit();
                int iout = procBio.ExitCode;
                if (iout == 0)
                {
                    stateBio = 0;
                }
                else
                {
                    stateBio = 1;
                    isStart = false;   
                }
            }
            // a helper that cannot start is tried again on the next pass
            catch (Exception) { isStart = false; }
        }

        private void ReadBioHandler(object sendingProcess, DataReceivedEventArgs outLine)
        {
            // Runs on a process output thread for each line.
            structBio.hbufBio.WriteBuf(outLine.Data);
            stateBio = 0;
        }

        public delegate void DataBio(List<string> data);

        public bool writeBio(string Message, List<FieldColumn> outMach)
        {
            try
            {
                
                // Before the program has started nothing is written, and false is returned.
                if (streamWriter != null)
                {
                    streamWriter.WriteLine(Message);
                    streamWriter.Flush();
                    return true;
                }
            }
            catch (Exception) { }
            return false;
        }

        public int getStateBio()
        {
            return stateBio;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void killer()
        {
            end_thr=false;
            // ends the helper, so the worker's WaitForExit returns
            try { procBio.Kill(); } catch (Exception) { }
        }

    }
}
