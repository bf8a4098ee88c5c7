using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using solvaZa.machine.connMachine;
using solvaZa.objectTTS;
using solvaZa.objectTTS.DB;

namespace solvaZa.machine
{
    /// <summary>
    /// Wraps one Mitsubishi CN: a background thread requests a read every 30 seconds to keep the
    /// state current, and extractMit reads on demand, one row of "name|value" replies.
    /// </summary>
    public class ManMitsubishi
    {
        private int row = 0;
        private ConnMachine<Mitsubishiparm> machconn = null;
        private Thread tHCnClient;
        private StructMit structMit = null;
        private List<string> fieldList = null;
        private Object objLock = null;
        private DllMitsubishi dllMit = null;
        private bool end_thr = false;
        private WorkerConnect wCnClient = null;

        /**
         * Managing Mitsubishi CN
         */
        public ManMitsubishi(ConnMachine<Mitsubishiparm> emachconn, SystemLog elogSys)
        {
            if (SignalState.isFlsecur())
            {
                this.machconn = emachconn;
                objLock = new Object();
                structMit = new StructMit();
                structMit.ipCN = this.machconn.conn.ipCn;
                structMit.typeMac = this.machconn.conn.typeMac;
                structMit.ipLocal = this.machconn.conn.ipLocal;
                // A local IP containing AUTO leaves the choice of adapter to the library.
                if (structMit.ipLocal.IndexOf("AUTO") != -1) structMit.ipLocal = "";
                try
                {
                    dllMit = new DllMitsubishi(structMit);
                }
                catch (Exception e)
                {
                    // a library type that is not a number leaves no library: the state reads 2
                    if (elogSys.fl_consol) Console.Out.WriteLine(elogSys.letDate() + this.machconn.type + " Mitsubishi " + e.Message);
                    return;
                }
                end_thr = true;
                wCnClient = new WorkerConnect(this);
                tHCnClient = new Thread(new ThreadStart(this.wCnClient.runConnect));
                tHCnClient.Name = "Mitsubishi Connect monitor " + this.machconn.type;
                tHCnClient.Start();
            }
            else
                SignalState.msgBox();
        }

        /**
         * Retrieve parameters from the machine
         */
        [MethodImpl(MethodImplOptions.Synchronized)]
        public ArrayList extractMit(List<string> field)
        {
            fieldList = field;
            ArrayList record = new ArrayList();
            ArrayList recordGrp = new ArrayList();
            string[] resp = null;
            lock (objLock)
            {
                structMit.responseMit.Clear();
                dllMit.readMit.StartRead();
                // Waits up to 30 seconds for the reply, and until its lines stop coming in.
                int time = 3000;
                int count = -1;
                while ((structMit.responseMit.Count == 0 || structMit.responseMit.Count != count) && time > 0)
                {
                    count = structMit.responseMit.Count;
                    Thread.Sleep(10);
                    time--;
                }
                resp = structMit.responseMit.ToArray();
            }
            for (int i = 0; i < resp.Length; i++)
            {
                string respRec = resp[i];
                int indFld = (respRec == null) ? -1 : respRec.IndexOf("|");
                if (indFld == -1) continue;
                string fldVar = respRec.Substring(0, indFld);
                bool found = (fieldList == null || fieldList.Count == 0);
                for (int j = 0; !found && j < fieldList.Count; j++)
                {
                    found = fldVar.IndexOf(fieldList[j]) != -1;
                }
                if (found)
                {
                    FieldColumn outMacCol = new FieldColumn();
                    outMacCol.nameField = fldVar;
                    outMacCol.objField = respRec.Substring(indFld + 1);
                    outMacCol.row = row + "";
                    recordGrp.Add(outMacCol);
                }
            }
            if (recordGrp.Count > 0)
            {
                record.Add(recordGrp);
                row++;
            }
            return record;
        }

        /**
         * Send parameters to the machine: the library client offers no write, so nothing is sent
         */
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool putMit(string url, List<FieldColumn> outMach)
        {
            return false;
        }

        /**
         * State of the machine
         */
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int stateMit()
        {
            try
            {
                return dllMit.getStateMit();
            }
            catch
            {
                return 2;
            }
        }

        /**
         * Kill the process due to exit the terminal
         */
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void killer()
        {
            try
            {
                dllMit.killer();
            }
            catch
            {
            }
            end_thr = false;
        }

        private class WorkerConnect
        {
            private ManMitsubishi manMit = null;
            public WorkerConnect(ManMitsubishi manMit)
            {
                this.manMit = manMit;
            }

            /**
            * Start thread to monitor state of connection with CN
            */
            [MethodImpl(MethodImplOptions.Synchronized)]
            public void runConnect()
            {
                do
                {
                    try
                    {
                        lock (manMit.objLock)
                        {
                            manMit.structMit.responseMit.Clear();
                            manMit.dllMit.readMit.StartRead();
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // short steps, so killer ends the thread soon
                    for (int i = 0; i < 300 && manMit.end_thr; i++) Thread.Sleep(100);
                } while (manMit.end_thr);
            }
        }
    }
}
