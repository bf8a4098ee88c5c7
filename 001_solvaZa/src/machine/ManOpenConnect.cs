/*
 * Reads and writes machine variables through DllOpenConnect, describing them to it with a shared
 * StructOPConn. The constructor builds a read descriptor string from the variable table the
 * manager returns for this machine type and points the struct at port 8080 of the configured host.
 * extractOPConnect asks the DLL to refill responseOPC while holding objLock, the same object the
 * DLL receives, and then pairs each response with the table entry at the same position.
 * putOPConnect puts a write descriptor and comma-joined values in place, performs the write, and
 * then restores the read descriptor.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using solvaZa.machine.connMachine;
using solvaZa.objectTTS.Util;
using solvaZa.objectTTS.DB;
using solvaZa.objectTTS.OPC;
using solvaZa.objectTTS;
using System.Runtime.CompilerServices;

namespace solvaZa.machine
{
    public class ManOpenConnect
    {
        /// <summary>
        /// Type codes used in descriptor entries: WORD_MW, DWORD_MD, DWORD_E and STRING map to
        /// these four, and a variable of any other type adds no entry.
        /// </summary>
        private const int MW_CODE = 20;
        private const int MD_CODE = 40;
        private const int E_CODE = 46;
        private const int SC_CODE = 50;
        /// <summary>
        /// Stamped on every field of a read batch and then incremented, so each read that returns
        /// responses gets the next number.
        /// </summary>
        private int row = 0;
        private StructOPConn structOPC = null;
        List<string> fieldList = null;
        object objLock = new object();
        ArrayList tabVar = null;
        DllOpenConnect dllOPC = null;
        ConnMachine<OpenCparm> machconn = null;
        Ttsman manObj = null;
        Utility util = null;
        public ManOpenConnect(ConnMachine<OpenCparm> emachconn,SystemLog elogSys,Ttsman eman)
        {
            if (SignalState.isFlsecur())
            {
                machconn = emachconn;
                manObj = eman;
                util = new Utility();
                structOPC = new StructOPConn();
                structOPC.netName = "http://" + machconn.conn.netName + ":8080";
                String dataDBW = "";
                tabVar = manObj.getTabOPC(machconn.type);
                if (tabVar.Count > 0)
                {
                    // Each known type adds code:access and a comma, and a STRING also adds
                    // |length, where length is the length of the item name. For example, a WORD_MW
                    // with access 3 followed by a STRING item named ABC with access 5 gives
                    // "20:3,50:5|3,". The type is compared after ToUpper, so its case does not
                    // matter here.
                    foreach (FieldOPC fop in tabVar)
                    {
                        String varT = fop.varType.ToUpper();
                        String ccess = fop.access;
                        if (varT.Equals("WORD_MW"))
                        {
                            dataDBW += MW_CODE + ":" + ccess + ",";
                        }
                        else if (varT.Equals("DWORD_MD"))
                        {
                            dataDBW += MD_CODE + ":" + ccess + ",";
                        }
                        else if (varT.Equals("DWORD_E"))
                        {
                            dataDBW += E_CODE + ":" + ccess + ",";
                        }
                        else if (varT.Equals("STRING"))
                        {
                            dataDBW += SC_CODE + ":" + ccess + "|" + fop.item.Length.ToString() + ",";
                        }
                    }
                }
                structOPC.dataDB = dataDBW;
                // The DLL object is given the same objLock that extractOPConnect holds while it
                // clears and refills responseOPC.
                dllOPC = new DllOpenConnect(structOPC, machconn.type, objLock);
            }
            else SignalState.msgBox();
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public ArrayList extractOPConnect(List<string> field)
        {
            fieldList = field;
            ArrayList arrM = new ArrayList();
            ArrayList arrR = new ArrayList();
            FieldColumn fm = null;
            lock (objLock)
            {
                // Cleared before respOPC so that the count below covers only this request's
                // responses.
                structOPC.responseOPC.Clear();
                dllOPC.respOPC();
            }
            int sizeR = structOPC.responseOPC.Count;
            if (sizeR > 0)
            {
                try
                {

                    for (int i = 0; i < sizeR; i++)
                    {
                        String dstr = structOPC.responseOPC[i];
                        // Response i is matched to table entry i by position, so responses have to
                        // come back in descriptor order. If there are more responses than table
                        // entries, the index exception is caught below, nothing is returned for
                        // this call and row is not advanced.
                        FieldOPC varOPC = (FieldOPC)tabVar[i];
                        fm = new FieldColumn();
                        fm.nameField = varOPC.item;
                        fm.objField = dstr;
                        fm.row = row.ToString();
                        arrR.Add(fm);
                    }
                    row++;
                    // The result holds one inner list of FieldColumn for this read, or is empty
                    // when nothing came back.
                    arrM.Add(arrR);
                }
                catch (Exception) { }
            }
            return arrM;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool putOPConnect(String url, List<FieldColumn> outMach)
        {
            // Saved so the read descriptor can be put back once the write has run.
            String dataDBR = structOPC.dataDB;
            structOPC.writeDB = "";
            if (outMach.Count > 0)
            {
                String mark = "0";
                String dataDBW = "";
                foreach (FieldColumn fm in outMach)
                {
                    String varType = "";
                    // For writes, fm.row carries mark:type, so "7:DWORD_MD" gives mark 7 and the
                    // entry "40:7,". Without a colon the type stays empty and no entry is added,
                    // and mark keeps the previous field's value, starting at "0". Unlike the
                    // constructor, the type comparison here is case-sensitive.
                    int pos = fm.row.IndexOf(":");
                    if (pos != -1)
                    {
                        varType = fm.row.Substring(pos + 1);
                        mark = fm.row.Substring(0, pos);
                    }
                    if (varType.Equals("WORD_MW"))
                    {
                        dataDBW += MW_CODE + ":" + mark + ",";
                    }
                    else if (varType.Equals("DWORD_MD"))
                    {
                        dataDBW += MD_CODE + ":" + mark + ",";
                    }
                    else if (varType.Equals("DWORD_E"))
                    {
                        dataDBW += E_CODE + ":" + mark + ",";
                    }
                    else if (varType.Equals("STRING"))
                    {
                        // For a STRING write the length is taken from the value being written, not
                        // from the item name.
                        dataDBW += SC_CODE + ":" + mark + "|" + ((String)fm.objField).Length.ToString() + ",";
                    }
                    // The value is appended to writeDB even when its type is not recognised, so
                    // values and descriptors can differ in count.
                    structOPC.writeDB += (String)fm.objField + ",";
                }
                structOPC.dataDB = dataDBW;
            }
            // Runs even with an empty outMach, reusing the existing dataDB. The read descriptor
            // is put back afterwards, so the next reads read the whole table again.
            bool res = dllOPC.writeOPConnect(url);
            structOPC.dataDB = dataDBR;
            return res;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int stateOPConnect()
        {
            try
            {
              // Any exception from the DLL's state query is reported as state 2.
              return dllOPC.getStateOPC();
            }
            catch(Exception)
            {
                return 2;
            }
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void killer()
        {
            try
            {
                dllOPC.killer();
            }
            catch (Exception e) { }
        }
    }
}
