/*
 * Reads name|value entries queued in the StructBio buffer, which the constructor hands to a
 * ClientBioReader, and forwards writes, state queries and shutdown to that client. Setup happens
 * only when SignalState.isFlsecur() holds; otherwise a message is shown and no field is set.
 * extractBio empties the buffer on each call and keeps only the names that match the requested
 * fields. It numbers the entries with a row counter that carries over from one call to the next.
 * The public methods are synchronized on the instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using solvaZa.machine.connMachine;
using solvaZa.objectTTS;
using solvaZa.objectTTS.DB;
using solvaZa.objectTTS.Util;

namespace solvaZa.machine;

public class ManBioReader
{
    /// <summary>
    /// Not reset between calls, so row numbers keep growing across extractBio calls.
    /// </summary>
    private int row = 0;
    private ConnMachine<BioReaderParm> machconn; // Struttura di connessione
    private StructBio structBio = null; // Struttura di connessione
    private List<string> fieldList = null; // lista campi da leggere
    private object objLock = null;
    private DllBioReader dllBio = null;
    private ClientBioReader clientBio = null;
    private Utility util = null;

    // Costruttore
    public ManBioReader(ConnMachine<BioReaderParm> emachconn, SystemLog elogSys)
    {
        if (SignalState.isFlsecur())
        {
            machconn = emachconn;
            objLock = new object();
            structBio = new StructBio();
            structBio.ipBio = machconn.conn.ipBio;
            structBio.typeReader = machconn.conn.typeReader;
            structBio.type = machconn.type;
            clientBio = new ClientBioReader(structBio, machconn.type);
            util = new Utility();
        }
        else
        {
            SignalState.msgBox();
        }
    }

    // Lettura dato da macchina
    [MethodImpl(MethodImplOptions.Synchronized)]
    public ArrayList extractBio(List<string> field)
    {
        fieldList = field;
        ArrayList ret = new ArrayList();
        ArrayList listStruct = new ArrayList();
        FieldColumn intestaSessione = null;
        try
        {
            // The loop runs until the buffer is empty, so one call takes every entry queued so
            // far.
            while (!structBio.hbufBio.isEmpty())
            {
                intestaSessione = new FieldColumn();
                string recDataBio = (string)structBio.hbufBio.ReadBuf();
                int i = recDataBio.IndexOf("|");
                // An entry with no '|' is dropped, and continue also skips the row++ below, so it
                // uses no row number.
                if (i == -1) continue;

                string fName = recDataBio.Substring(0, i);
                string fValue = recDataBio.Substring(i + 1);
                string ctrField = "";
                bool isOk = false;
                if (fieldList != null && fieldList.Count > 0)
                {
                    for (int x = 0; x < fieldList.Count; x++)
                    {
                        ctrField = fieldList[x];
                        // This is a substring match and the first hit wins: a requested field "te"
                        // accepts the entry "temp|21".
                        if (fName.IndexOf(ctrField) != -1)
                        {
                            isOk = true;
                            break;
                        }
                    }
                }

                // A null or empty field list accepts every entry.
                if ((fieldList == null || fieldList.Count == 0) | isOk)
                {
                    intestaSessione.nameField = fName;
                    intestaSessione.objField = fValue;
                    intestaSessione.row = row.ToString();
                    listStruct.Add(intestaSessione);
                }

                // The row advances for each entry that has a '|', even when the filter rejects it,
                // so the accepted rows can have gaps.
                row++;
            }

            // The result holds one inner list with all accepted columns, even when that list is
            // empty.
            ret.Add(listStruct);
        }
        catch (Exception e)
        {
        }

        return ret;
    }

    // Scrittura dati da macchina
    [MethodImpl(MethodImplOptions.Synchronized)]
    public bool putBio(string message, List<FieldColumn> outMach)
    {
        return clientBio.writeBio(message, outMach);
    }

    // Stato Bioreader
    [MethodImpl(MethodImplOptions.Synchronized)]
    public int stateBio()
    {
        try
        {
            return clientBio.getStateBio();
        }
        catch (Exception)
        {
            // A failing state query is reported as 2.
            return 2;
        }
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void killer()
    {
        try
        {
            clientBio.killer();
        }
        catch (Exception)
        {
        }
    }
}
