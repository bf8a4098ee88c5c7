/*
 * Drives one FOCAS CNC connection. When SignalState.isFlsecur() passes, the constructor copies the
 * connection's IP, macro, data and count settings into a StructFOCAS, wraps it in a DllFOCAS and
 * starts a monitor thread. Both the monitor and extractFOCAS clear StructFOCAS.responseFOCAS and
 * call readFOCAS.StartRead() while holding objLock. extractFOCAS then splits each "name|value"
 * reply into FieldColumn entries and keeps those that pass the caller's field filter. It passes
 * the group through Utility.manParmMachine with the previous table and the flags set by setFOCAS.
 * putFOCAS, stateFOCAS and killer forward to the same DllFOCAS, and killer also ends the monitor
 * loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using solvaZa.machine.connMachine;
using solvaZa.objectTTS;
using solvaZa.objectTTS.DB;
using solvaZa.objectTTS.Util;

namespace solvaZa.machine
{
    public class ManFOCAS
    {
        /// <summary>
        /// Counts extractFOCAS calls whose replies all parsed; every field of one call carries the
        /// same value, and it is also passed to manParmMachine.
        /// </summary>
        private int row = 0;
        private ConnMachine<FOCASparm> machconn = null;
        private Thread tHCnClient;
        private StructFOCAS structFOCAS = null;
        private List<string> fieldList = null;
        private Object objLock = null;
        private DllFOCAS dllFOCAS = null;
        private Utility util = null;
        /// <summary>
        /// Table returned by the previous manParmMachine call and handed back to the next one.
        /// </summary>
        private ArrayList focasDBpre = null;
        /// <summary>
        /// jsConv and variation come from setFOCAS (parm[1] and parm[0]) and are only forwarded to
        /// manParmMachine.
        /// </summary>
        private bool jsConv = false;
        private bool variation = false;
        /// <summary>
        /// Loop condition of the monitor thread: true before the thread starts, false after killer.
        /// </summary>
        private bool end_thr = false;
        private WorkerConnect wCnClient = null;

        /**
         * Managing FOCAS CNC
         */
        public ManFOCAS(ConnMachine<FOCASparm> emachconn, SystemLog elogSys)
        {
            // If the check fails, only the message box is shown; every field stays null and no
            // monitor thread starts.
            if (SignalState.isFlsecur())
            {
                this.machconn = emachconn;
                objLock = new Object();
                structFOCAS = new StructFOCAS();
                structFOCAS.focasIP = this.machconn.conn.focasIP;
                structFOCAS.focasMacro = this.machconn.conn.focasMacro;
                structFOCAS.focasDta = this.machconn.conn.focasDta;
                structFOCAS.focasCnt = this.machconn.conn.focasCnt;
                dllFOCAS = new DllFOCAS(structFOCAS);
                util = new Utility();
                focasDBpre = new ArrayList();
                // Must be set before Start: runConnect tests it only after its first read and
                // sleep, so a false value here would end the loop after one pass.
                end_thr = true;
                wCnClient = new WorkerConnect(this);
                tHCnClient = new Thread(new ThreadStart(this.wCnClient.runConnect));
                tHCnClient.Name = "FOCAS Connect monitor " + this.machconn.type;
                tHCnClient.Start();
            }
            else
                SignalState.msgBox();
        }

        /**
         * Retrieve parameters from the machine
         */
        [MethodImpl(MethodImplOptions.Synchronized)]
        public ArrayList extractFOCAS(List<string> field)
        {
            fieldList = field;
            ArrayList record = new ArrayList();
            ArrayList recordGrp = new ArrayList();
            FieldColumn outMacCol = null;
            List<string> respFOCAS = null;
            lock (objLock)
            {
                structFOCAS.responseFOCAS.Clear();
                dllFOCAS.readFOCAS.StartRead();
                // Polls in 10 ms steps for at most 3000 steps, so a reply that never comes costs
                // at least about 30 seconds; the wait ends as soon as the list holds any entry.
                int time = 3000;
                while (structFOCAS.responseFOCAS.Count == 0 && time > 0)
                {
                    Thread.Sleep(10);
                    time--;
                }
                // Copied while objLock is held: the monitor's next read clears and refills the list.
                respFOCAS = new List<string>(structFOCAS.responseFOCAS);
            }
            int resp = respFOCAS.Count;
            
            // copy relevant response and separate this in each field
            if (resp > 0)
            {
                try
                {
                    for (int i = 0; i < resp; i++)
                    {
                        outMacCol = new FieldColumn();
                        string respRec = respFOCAS[i];
                        // A reply without "|" makes IndexOf give -1 and Substring throw; the empty
                        // catch then drops the whole group, so row stays unchanged. Only the first
                        // "|" splits: "X|1|2" gives name "X" and value "1|2".
                        int indFld = respRec.IndexOf("|");
                        string fldVar = respRec.Substring(0, indFld);
                        string fldVal = respRec.Substring(indFld + 1);
                        string fldFilter = "";
                        bool found = false;
                        if (fieldList != null && fieldList.Count > 0)
                        {
                            // test if variable is strongly found in filter list
                            for (int j = 0; j < fieldList.Count; j++)
                            {
                                fldFilter = fieldList[j];
                                // Substring match: a filter "SPD" keeps "SPD1" and "XSPD".
                                if (fldVar.IndexOf(fldFilter) != -1)
                                {
                                    found = true;
                                    break;
                                }
                            }
                        }
                        if ((fieldList == null || fieldList.Count == 0) | found)
                        {
                            outMacCol.nameField = fldVar;
                            outMacCol.objField = fldVal;
                            outMacCol.row = row + "";
                            recordGrp.Add(outMacCol);
                        }
                    }
                    // Advanced once per call, only after the whole group was built.
                    row++;
                    record.Add(recordGrp);
                }
                catch
                {
                }
            }

            // Element [0] of the result replaces the record returned to the caller, and element
            // [1] is kept as focasDBpre for the next call.
            ArrayList[] tabRec = util.manParmMachine(record, focasDBpre, variation, jsConv, "FocasJS", row);
            record = tabRec[0];
            focasDBpre = tabRec[1];

            return record;
        }

        /**
         * Send parameters to the machine
         */
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool putFOCAS(string url, List<FieldColumn> outMach)
        {
            bool puts = true;

            lock (objLock)
            {                
                // Defaults to "0", so a part is still written when outMach is null or empty, or
                // when reading the first entry's value throws.
                string part = "0";
                try
                {
                    if (outMach != null && outMach.Count > 0)
                    {
                        FieldColumn macCol = outMach[0];
                        part = macCol.objField.ToString();
                    }
                }
                catch
                {
                }
                // Both writes are tried even if the first one fails, and the result is true only
                // if neither reports failure. url is read through Length, so a null url throws out
                // of the method.
                if (part.Length > 0 && !dllFOCAS.readFOCAS.client.writePart(part))
                {
                    puts = false;
                }
                if (url.Length > 0 && !dllFOCAS.readFOCAS.client.writePartProgram(url))
                {
                    puts = false;
                }
            }

            return puts;
        }

        /**
         * Set the reading options
         */
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool setFOCAS(bool[] parm)
        {
            try
            {
                // parm needs at least two entries. With only one, variation is already set when
                // the index fails, and false is returned.
                variation = parm[0];
                jsConv = parm[1];
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /**
         * State of the machine
         */
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int stateFOCAS()
        {
            try
            {
                return dllFOCAS.getStateFOCAS();
            }
            catch
            {
                // Any exception from the state call is reported as 2.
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
                dllFOCAS.killer();
            }
            catch
            {
            }
            // The monitor notices this only at its next check, after its current 30-second sleep,
            // so the thread can stay alive up to that long.
            end_thr = false;
        }

        /// <summary>
        /// Runs on the monitor thread and reaches the owner's private fields through manFC.
        /// </summary>
        private class WorkerConnect
        {
            private ManFOCAS manFC = null;
            public WorkerConnect(ManFOCAS manFC)
            {
                this.manFC = manFC;
            }

            /**
            * Start thread to monitor state of connection with CN
            */
            [MethodImpl(MethodImplOptions.Synchronized)]
            public void runConnect()
            {
                do
                {
                    // A failing read is ignored, so the loop keeps going.
                    try
                    {
                        // Same lock as extractFOCAS, so a periodic read never clears the list
                        // while an extraction is waiting for or copying its reply.
                        lock (manFC.objLock)
                        {
                            manFC.structFOCAS.responseFOCAS.Clear();
                            manFC.dllFOCAS.readFOCAS.StartRead();
                        }
                    }
                    catch (Exception)
                    {
                    }
                    Thread.Sleep(30000);
                } while (manFC.end_thr);
            }
        }
    }
}
