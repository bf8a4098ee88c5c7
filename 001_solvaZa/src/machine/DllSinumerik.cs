using System;
using System.Threading;
using System.Runtime.CompilerServices;
using solvaZa.machine.connMachine;

namespace solvaZa.machine
{
    /// <summary>
    /// Classe per gestire i dati della macchinario con driver Sinumerik
    /// </summary>
    public class DllSinumerik
    {
        /// <summary>
        /// 0 after a successful read, 1 while reading or after a failed or empty request.
        /// </summary>
        int stateRPC;

        private RpcSinumerikRead readRPC = null;
        private StructRPC structRPC = null;
        private WorkerReader readerRcp = null;
        private Thread thReaderRcp = null;
        private bool end_thr = true;

        /// <summary>
        /// Inzializza la classe 
        /// </summary>
        /// <param name="estructRPC">strutura dati RPC</param>
        /// <param name="type"> Tipo di comunicazione (CMM, CMI ..)</param>
        public DllSinumerik(StructRPC estructRPC, string type)
        {
            structRPC = estructRPC;

            readRPC = new RpcSinumerikRead();

            readerRcp = new WorkerReader(this);

            thReaderRcp = new Thread(new ThreadStart(readerRcp.runReader));
            thReaderRcp.Name = "RPC monitor " + type;
            thReaderRcp.Start();


        }

        /// <summary>
        /// Ottenimento dati da SinuCOM in base alla struttura 
        /// </summary>
        public string respRPC()
        {
            // Reply is reset first, so a failed or skipped read returns an empty string.
            structRPC.responseRPC = "";
            stateRPC = 1;
            // With no requests nothing is read and the state stays 1.
            if (structRPC.requestRPC.Count > 0)
            {
                readRPC.startRead(structRPC);
                // exit is polled every 10 ms while it equals WAIT, the in-progress value; there
                // is no timeout.
                do
                {
                    Thread.Sleep(10);
                } while (readRPC.exit == RpcSinumerikRead.WAIT);

                if (readRPC.exit == 0)
                {
                    // Reply is copied only on exit 0; any other code leaves the empty string.
                    structRPC.responseRPC = readRPC.response;
                    stateRPC = 0;
                }
            }

            return structRPC.responseRPC;
        }
        /// <summary>
        /// stato di connessione
        /// </summary>
        public int getStateRPC() { return stateRPC; }

        /// <summary>
        /// Class gestione reader
        /// </summary>
        private class WorkerReader
        {
            DllSinumerik dll = null;

            public WorkerReader(DllSinumerik edll)
            {
                dll = edll;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            public void runReader()
            {
                do
                {
                    try
                    {
                        // Serializes reads with other users of ManRPC.objLock; the 30 s sleep is
                        // outside the lock.
                        lock (ManRPC.objLock)
                        {
                            dll.respRPC();
                        }
                        Thread.Sleep(30000);
                    }
                    catch (System.Exception)
                    {
                    }
                } while (dll.end_thr);
            }
        }
        /// <summary>
        /// Killer
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void killer()
        {
            // Only stops the loop after its current pass; a read in progress is not interrupted
            // and stateRPC is not changed.
            end_thr = false;
        }
    }
}
