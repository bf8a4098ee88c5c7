/*
 * Serves one Fagor CNC connection on request, with no background thread. When
 * SignalState.isFlsecur() passes, the constructor puts the connection's CNC IP into a StructFagor
 * and builds a DllFagor that receives this class's objLock. extractFagor clears
 * StructFagor.responseFagor and calls respFagor() under that lock. It then turns each "name|value"
 * entry into a FieldColumn, keeps those that pass the caller's field filter and returns them as
 * one group. Writing, state and shutdown are forwarded to the DllFagor.
 */
using solvaZa.machine.connMachine;
using System;
using System.Collections;
using System.Collections.Generic;
using Spire.Pdf;
using Spire.Pdf.Texts;
using solvaZa.MSDocument;
using System.Net.Mail;
using System.Net.Mime;
using solvaZa.objectTTS;
using solvaZa.objectTTS.Util;
using solvaZa.objectTTS.DB;
using System.Runtime.CompilerServices;

namespace solvaZa.machine
{
    public class ManFagor
    {
        /// <summary>
        /// Advanced once per extraction whose entries all parsed; all fields of one call share the
        /// value.
        /// </summary>
        private int row = 0;
        private StructFagor structFagor = null;
        private List<string> fieldList = null;
        /// <summary>
        /// Created at field initialization, so it already exists when the constructor hands it to
        /// DllFagor.
        /// </summary>
        private Object objLock = new Object();
        private ArrayList tabVar = null;
        private DllFagor dllFagor = null;
        private ConnMachine<Fagorparm> machconn = null;
        private Ttsman manObj = null;
        private Utility util = null;
        /**
         * Managing FAGOR CNC
         */
        public ManFagor(ConnMachine<Fagorparm> emachconn, SystemLog elogSys, Ttsman eman)
        {
            // If the check fails, only the message box is shown and the fields stay null.
            if (SignalState.isFlsecur())
            {
                this.machconn = emachconn;
                manObj = eman;
                util = new Utility();
                structFagor = new StructFagor();
                structFagor.ipCN = this.machconn.conn.ipCn;
                dllFagor = new DllFagor(structFagor, this.machconn.type, objLock);
                util = new Utility();
            }
            else
                SignalState.msgBox();
        }

        /**
         * Retrieve parameters from the machine
         */
        [MethodImpl(MethodImplOptions.Synchronized)]
        public ArrayList extractFagor(List<string> field)
        {
            fieldList = field;
            ArrayList record = new ArrayList();
            ArrayList recordGrp = new ArrayList();
            FieldColumn outMacCol = null;
            lock (objLock)
            {
                structFagor.responseFagor.Clear();
                // The lock covers only the clear and respFagor(); the list is read below, after
                // the lock is released.
                dllFagor.respFagor();
            }
            // No entries gives an empty record, and row does not advance.
            int resp = structFagor.responseFagor.Count;

            // copy relevant response and separate this in each field
            if (resp > 0)
            {
                try
                {
                    for (int i = 0; i < resp; i++)
                    {
                        outMacCol = new FieldColumn();
                        string respRec = structFagor.responseFagor[i];
                        // Null or empty entries are skipped without ending the group.
                        if (respRec?.Length > 0)
                        {
                            // An entry without "|" makes Substring throw, and the empty catch
                            // drops the whole group for this call. Only the first "|" separates
                            // name from value.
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
                                    // Substring match: filter "POS" keeps "POS_X".
                                    if (fldVar.IndexOf(fldFilter) != -1)
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                            }
                            // With no filter list, every field is kept.
                            if ((fieldList == null || fieldList.Count == 0) | found)
                            {
                                outMacCol.nameField = fldVar;
                                outMacCol.objField = fldVal;
                                outMacCol.row = row + "";
                                recordGrp.Add(outMacCol);
                            }
                        }
                    }
                    row++;
                    record.Add(recordGrp);
                }
                catch
                {
                }
            }

            return record;
        }

        /**
         * Send parameters to the machine
         */
        public bool putFagor(string url, List<FieldColumn> outMach)
        {
            // Unlike the other public members, this one is not marked Synchronized; it returns
            // DllFagor.writeFagor's result directly.
            return dllFagor.writeFagor(url, outMach);
        }

        /**
         * State of the machine
         */
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int stateFagor()
        {
            try
            {
                return dllFagor.getStateFagor();
            }
            catch
            {
                // 2 is returned when the state call throws.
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
                // Exceptions from the shutdown call are ignored.
                dllFagor.killer();
            }
            catch
            {
            }
        }
    }
}
