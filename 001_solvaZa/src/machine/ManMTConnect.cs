/*
 * Collects MTConnect data for one machine through one of two clients, picked by the connection's
 * isAdapter flag and both given a shared StructMTC whose buffer holds text entries. extractMTC
 * drains that buffer, keeps entries that contain an OPC item name, or a requested field name when
 * the OPC table is empty, or all entries when there is no filter at all. Kept entries are numbered
 * with a running row count, and a non-empty batch is closed with an end marker. stateMTC and
 * killer pass through to the chosen client.
 */
using solvaZa.machine.connMachine;
using solvaZa.objectTTS;
using solvaZa.objectTTS.DB;
using solvaZa.objectTTS.OPC;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace solvaZa.machine
{
    public class ManMTConnect
    {
        /// <summary>
        /// Running row number shared by values and end markers; it keeps counting across calls.
        /// </summary>
        private int row = 0;
        private ConnMachine<MTConparm> machconn;
        private Ttsman man = null;
        private StructMTC structMTC = null;
        /// <summary>
        /// List of variables
        /// </summary>
        private List<string> fieldList = null;
        /// <summary>
        /// OPC table connection
        /// </summary>
        private ArrayList tabOPC = null;
        /// <summary>
        /// Only one of these is created; mtcMethod refers to the same object, so later calls need
        /// not know which.
        /// </summary>
        private DllMTConnect dllMTConnect = null;
        private ClientAdapterMTConnect clientAdapter = null;
        private MTCmethod mtcMethod = null;

        public ManMTConnect(ConnMachine<MTConparm> emachconn, SystemLog elogSys, Ttsman eman)
        {
            if (SignalState.isFlsecur())
            {
                machconn = emachconn;
                man = eman;
                structMTC = new StructMTC();
                // The buffer wrapper is made before either client is built, so the client gets the
                // same structMTC whose buffer extractMTC drains.
                structMTC.hbufMtc = new HandBuf<object>(structMTC.bufMtc);
                structMTC.agentIP = machconn.conn.agentIP;
                structMTC.localIP = machconn.conn.localIP;
                // Any localIP containing "AUTO" is replaced by an empty string.
                if (structMTC.localIP.IndexOf("AUTO") != -1)
                {
                    structMTC.localIP = "";
                }
                if (!machconn.conn.isAdapter)
                {
                    mtcMethod = dllMTConnect = new DllMTConnect(structMTC, machconn.type);
                }
                else
                {
                    mtcMethod = clientAdapter = new ClientAdapterMTConnect(structMTC, machconn.type);
                }
                // Every OPC row for this machine type is kept, whatever its varType.
                tabOPC = man.getTabOPC(machconn.type);
            }
            else
            {
                SignalState.msgBox();
            }
        }

        /// <summary>
        /// method extract information from machine 
        /// (mandatory for operation in endless loop)
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public ArrayList extractMTC(List<string> field)
        {
            // Each buffered entry is a string, kept when it contains any filter name as a
            // substring. Example: with an OPC item "Xpos", an entry holding "Xpos" is kept and one
            // without it is dropped; with no OPC rows and a null or empty field list every entry
            // is kept.
            fieldList = field;
            ArrayList toRows = new ArrayList();
            ArrayList variables = new ArrayList();
            FieldColumn fdc = null;
            try
            {
                while (!structMTC.hbufMtc.isEmpty())
                {
                    fdc = new FieldColumn();
                    string buffMTC = (string)structMTC.hbufMtc.ReadBuf();
                    string itemOPC = "";
                    bool flVar = false;
                    // The filter list is rebuilt for each entry: OPC item names when the table has
                    // rows, otherwise the fields passed in.
                    List<string> filterList = fieldList;
                    if (tabOPC.Count > 0)
                    {
                        filterList = new List<string>();
                        for (int k = 0; k < tabOPC.Count; k++)
                        {
                            FieldOPC varOPC = (FieldOPC)tabOPC[k];
                            filterList.Add(varOPC.item);
                        }
                    }
                    if (filterList != null && filterList.Count > 0)
                    {
                        for (int k = 0; k < filterList.Count; k++)
                        {
                            itemOPC = filterList[k];
                            if (buffMTC.IndexOf(itemOPC) != -1)
                            {
                                flVar = true;
                                break;
                            }
                        }
                    }
                    if ((filterList == null || filterList.Count == 0) | flVar)
                    {
                        fdc.nameField = "varMTC";
                        fdc.objField = buffMTC;
                        fdc.row = row.ToString();
                        variables.Add(fdc);
                        row++;
                    }
                }
                toRows.Add(variables);
            }
            catch (Exception)
            {
            }
            // The marker "ENDMTCONNECT" takes the next row number and is added only when at least
            // one entry was kept; since variables is the list already placed in toRows, the marker
            // reaches the caller.
            if (variables.Count > 0)
            {
                fdc = new FieldColumn();
                fdc.nameField = "varMTC";
                fdc.objField = "ENDMTCONNECT";
                fdc.row = row.ToString();
                variables.Add(fdc);
                row++;
            }

            return toRows;
        }
        /// <summary>
        /// Estado de conexión
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int stateMTC()
        {
            try
            {
                // Returns the client's state, or 2 when the call throws, which also covers a null
                // client after the constructor's check failed.
                return mtcMethod.getStateMTC();
            }
            catch (Exception)
            {
                return 2;
            }
        }
        /// <summary>
        /// Señal de finalización de la conexión
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void killer()
        {
            try
            {
                // Errors from the client's shutdown are swallowed.
                mtcMethod.killer();
            }
            catch (Exception)
            {
            }
        }
    }
}
