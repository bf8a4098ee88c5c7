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
    /// Wraps one Heidenhain controller. With a cadenza "N|SEC" the library pushes its values every N
    /// seconds into a timed buffer that extractHeidenhain drains, one row for each push; otherwise
    /// extractHeidenhain arms one capture and waits for the next push.
    /// </summary>
    public class ManHeidenhain
    {
        private int row = 0;
        private ConnMachine<Heidenhainparm> machconn = null;
        private StructHeidenhain structHeidenhain = null;
        private List<string> fieldList = null;
        private Object objLock = null;
        private DllHeidenhain dllHeidenhain = null;

        /**
         * Managing Heidenhain CNC
         */
        public ManHeidenhain(ConnMachine<Heidenhainparm> emachconn, SystemLog elogSys)
        {
            if (SignalState.isFlsecur())
            {
                this.machconn = emachconn;
                objLock = new Object();
                structHeidenhain = new StructHeidenhain();
                structHeidenhain.connection = this.machconn.conn.connRequest;
                structHeidenhain.strData = this.machconn.conn.bstrDataSelection;
                // "N" or "N|SEC", as Machine reads it: the reader wants the digits alone
                string st = this.machconn.conn.cadenza;
                int ip = st.IndexOf("|");
                if (ip != -1)
                {
                    structHeidenhain.isSEC = st.Substring(ip + 1).ToUpper().Equals("SEC");
                    st = st.Substring(0, ip);
                }
                structHeidenhain.cadenza = st.Trim();
                try
                {
                    dllHeidenhain = new DllHeidenhain(structHeidenhain, this.machconn.type, objLock);
                }
                catch (Exception e)
                {
                    // a cadenza that is not a number leaves no library: the state reads 2
                    if (elogSys.fl_consol) Console.Out.WriteLine(elogSys.letDate() + this.machconn.type + " Heidenhain " + e.Message);
                }
            }
            else
                SignalState.msgBox();
        }

        /**
         * Retrieve parameters from the machine
         */
        [MethodImpl(MethodImplOptions.Synchronized)]
        public ArrayList extractHeidenhain(List<string> field)
        {
            fieldList = field;
            ArrayList record = new ArrayList();
            ArrayList recordGrp = new ArrayList();
            if (structHeidenhain.isSEC)
            {
                // entries "name|value|time": a new row starts where the time changes
                string timeGrp = null;
                while (!structHeidenhain.hbufHeid.isEmpty())
                {
                    string respRec = (string)structHeidenhain.hbufHeid.ReadBuf();
                    int indTime = (respRec == null) ? -1 : respRec.LastIndexOf("|");
                    if (indTime == -1) continue;
                    string time = respRec.Substring(indTime + 1);
                    if (timeGrp != null && !time.Equals(timeGrp) && recordGrp.Count > 0)
                    {
                        record.Add(recordGrp);
                        recordGrp = new ArrayList();
                        row++;
                    }
                    timeGrp = time;
                    addField(recordGrp, respRec.Substring(0, indTime));
                }
            }
            else
            {
                lock (objLock)
                {
                    structHeidenhain.responseHeidenhain.Clear();
                    dllHeidenhain.heidenhainRead.StartRead();
                }
                // The library pushes every 20 s out of SEC mode: wait up to 30 s for the capture,
                // and until its lines stop coming in.
                int time = 3000;
                int count = -1;
                while ((structHeidenhain.responseHeidenhain.Count == 0 || structHeidenhain.responseHeidenhain.Count != count) && time > 0)
                {
                    count = structHeidenhain.responseHeidenhain.Count;
                    Thread.Sleep(10);
                    time--;
                }
                lock (objLock)
                {
                    foreach (string respRec in structHeidenhain.responseHeidenhain.ToArray())
                    {
                        addField(recordGrp, respRec);
                    }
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
         * Add the reply "name|value" to the row when the filter accepts the name
         */
        private void addField(ArrayList recordGrp, string respRec)
        {
            int indFld = (respRec == null) ? -1 : respRec.IndexOf("|");
            if (indFld == -1) return;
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

        /**
         * Send a part program to the machine: url "path|id"
         */
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool putHeidenhain(string url, List<FieldColumn> outMach)
        {
            try
            {
                return dllHeidenhain.writeHeidenhain(url, outMach);
            }
            catch
            {
                return false;
            }
        }

        /**
         * State of the machine
         */
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int stateHeidenhain()
        {
            try
            {
                return dllHeidenhain.getStateHeidenhain();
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
                dllHeidenhain.killer();
            }
            catch
            {
            }
        }
    }
}
