using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using solvaZa.machine.connMachine;
using solvaZa.objectTTS;
using solvaZa.objectTTS.DB;
using solvaZa.objectTTS.OPC;

namespace solvaZa.machine
{
    /// <summary>
    /// Bridge to a PLC reached through the FPConnect reader program. Each line the reader prints is
    /// one value, in the order of the data descriptor; value i takes the name of entry i of the
    /// machine's OPC table.
    /// </summary>
    public class ManFPConnect
    {
        /// <summary>
        /// Serializes the reader runs of every FPConnect machine (DllFPConnect polls under it too).
        /// </summary>
        public static object objLock = new object();
        private int row = 0;
        private StructFPC structFPC = null;
        private List<string> fieldList = null;
        private ArrayList tabVar = null;
        private DllFPConnect dllFPC = null;
        private ConnMachine<FPConnectparm> machconn = null;
        private Ttsman manObj = null;

        public ManFPConnect(ConnMachine<FPConnectparm> emachconn, SystemLog elogSys, Ttsman eman)
        {
            if (SignalState.isFlsecur())
            {
                machconn = emachconn;
                manObj = eman;
                structFPC = new StructFPC();
                structFPC.ipPLC = machconn.conn.plcIP;
                structFPC.ipLocal = machconn.conn.localIP;
                structFPC.dataDB = machconn.conn.dataDB;
                tabVar = manObj.getTabOPC(machconn.type);
                dllFPC = new DllFPConnect(structFPC, machconn.type, objLock);
            }
            else SignalState.msgBox();
        }
        /// <summary>
        /// Returns zero or one row; each call numbers its row with the next value of the row counter.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public ArrayList extractFPConnect(List<string> field)
        {
            fieldList = field;
            ArrayList arrM = new ArrayList();
            ArrayList arrR = new ArrayList();
            string[] resp = null;
            lock (objLock)
            {
                structFPC.responseFPC.Clear();
                dllFPC.respFPC();
                resp = structFPC.responseFPC.ToArray();
            }
            // the end of the output comes as a null line
            for (int i = 0; i < resp.Length && i < tabVar.Count; i++)
            {
                if (resp[i] == null) continue;
                FieldOPC varFPC = (FieldOPC)tabVar[i];
                FieldColumn fm = new FieldColumn();
                fm.nameField = varFPC.item;
                fm.objField = resp[i];
                fm.row = row + "";
                arrR.Add(fm);
            }
            if (arrR.Count > 0)
            {
                row++;
                arrM.Add(arrR);
            }
            return arrM;
        }
        /// <summary>
        /// Writes the values of outMach, comma separated, through the reader over the descriptor
        /// entries of their items (entry i of the descriptor is item i of the OPC table).
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool putFPConnect(List<FieldColumn> outMach)
        {
            lock (objLock)
            {
                string dataW = "", dataD = "";
                string[] desc = structFPC.dataDB.Split(',');
                foreach (FieldColumn fm in outMach)
                {
                    for (int i = 0; i < desc.Length && i < tabVar.Count; i++)
                        if (((FieldOPC)tabVar[i]).item.Equals(fm.nameField))
                        {
                            dataD += (dataD.Length > 0 ? "," : "") + desc[i];
                            dataW += fm.objField + ",";
                        }
                }
                structFPC.writeDB = dataW;
                return dllFPC.writeFPConnect(dataD);
            }
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int stateFPConnect()
        {
            try
            {
                return dllFPC.getStateFPC();
            }
            catch (Exception)
            {
                // 2 is returned when the state cannot be read.
                return 2;
            }
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void killer()
        {
            try
            {
                dllFPC.killer();
            }
            catch (Exception) { }
        }
    }
}
