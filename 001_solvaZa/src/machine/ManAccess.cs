/*
 * Wraps an MS Access ObjectDB bound to the table, URL and credentials of a ConnMachine, and offers
 * synchronized read, insert and update calls on it. The constructor copies the settings and builds
 * the ObjectDB only when SignalState.isFlsecur() holds; otherwise it shows a message and sets no
 * field. When the static dbLocal flag is set, the fixed dbAccess path with empty credentials
 * replaces the configured connection. conAccess and cloAccess open and close the channel on
 * request, while putAccess and upAccess open and close it themselves around each single write.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using solvaZa.machine.connMachine;
using solvaZa.objectTTS;
using solvaZa.objectTTS.DB;

namespace solvaZa.machine;

// Classe di gestione dati su file Access
public class ManAccess
{
    private string dbAccess = "C:/Documents and Settings/Mario Rossi/Documenti/CAM.mdb";
    private string dbAccess_rem = "";
    /// <summary>
    /// Static, so every instance shares one table name and each constructor call overwrites it.
    /// </summary>
    private static string tabAccess = "";
    private string user = "";
    private string passw = "";
    /// <summary>
    /// Read only inside the constructor, so changing it affects only instances built afterwards.
    /// </summary>
    public static bool dbLocal = false;
    private ConnMachine<DataBaseParm> mach;
    private ObjectDB objectDB;

    // Costruttore
    public ManAccess(ConnMachine<DataBaseParm> emach)
    {
        if (SignalState.isFlsecur())
        {
            mach = emach;
            dbAccess_rem = mach.conn.eURL;
            // Backslashes in the configured URL become forward slashes before the URL reaches
            // ObjectDB.
            dbAccess_rem = dbAccess_rem.Replace("\\", "/");
            tabAccess = mach.conn.tabDB;
            this.user = mach.conn.user;
            this.passw = mach.conn.passw;
            if (dbLocal)
            {
                // The local path and empty credentials replace the values copied from the
                // connection just above.
                dbAccess_rem = dbAccess;
                this.user = "";
                this.passw = "";
            }

            List<FieldColumn> listWhere = new List<FieldColumn>();
            Precision precision = new Precision();
            try
            {
                // The filter list starts empty and a default Precision is used; any exception
                // while building is ignored.
                objectDB = new ObjectDB(ObjectDB.typeMsAccess, "", tabAccess, listWhere, dbAccess_rem,
                    this.user, this.passw, precision);
            }
            catch (Exception e)
            {
            }
        }
        else
        {
            SignalState.msgBox();
        }
    }

    // Lettura dati da database: in field la lista dei campi da leggere
    // e. g. select id ,ubicazione ,data ,io,descrizion from CAM
    [MethodImpl(MethodImplOptions.Synchronized)]
    public ArrayList letDataAccess(string field, string filter, Usr ttsUsr)
    {
        ArrayList data = new ArrayList();
        List<ArrayList> listOut = objectDB.letTableD(field, filter);
        for (int x = 0; x < listOut.Count; x++)
            data.Add(listOut[x]);

        // The rows are read first and dropped afterwards when the user check on this machine
        // fails, so the caller then gets an empty list.
        if (!ttsUsr.parseMachine(mach, ""))
            data.Clear();

        return data;
    }

    // Comando di apertura canale di scambio dati
    [MethodImpl(MethodImplOptions.Synchronized)]
    public bool conAccess()
    {
        return objectDB.conDB();
    }

    // Comando di chiusura canale di scambio dati
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void cloAccess()
    {
        objectDB.cloDB();
    }

    // Inserimento dati su database
    [MethodImpl(MethodImplOptions.Synchronized)]
    public bool putAccess(List<FieldColumn> outMach)
    {
        bool retState = false;
        try
        {
            // When the connection cannot be opened nothing is written and false is returned.
            if (objectDB.conDB())
            {
                retState = objectDB.insertDB(outMach, false);
                objectDB.cloDB();
            }
        }
        catch (Exception e)
        {
        }

        return retState;
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public bool upAccess(FieldColumn key, FieldColumn field)
    {
        bool retState = false;
        try
        {
            if (objectDB.conDB())
            {
                // updateDB takes the field to write first and the key second, the reverse of this
                // method's parameters.
                retState = objectDB.updateDB(field, key);
                objectDB.cloDB();
            }
        }
        catch (Exception ex)
        {
        }

        return retState;
    }
}
