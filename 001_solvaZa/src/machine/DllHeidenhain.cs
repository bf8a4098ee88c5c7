using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using solvaZa.machine.connMachine;
using solvaZa.objectTTS.DB;

namespace solvaZa.machine
{
    /// <summary>
    /// Classe per gestire i dati della macchinario con driver Heidenhain
    /// </summary>
    public class DllHeidenhain
    {
        int stateHeidenhain;
        public HeidenhainRead heidenhainRead = null;
        private StructHeidenhain structHeidenhain = null;
        /// <summary>
        /// Shared lock passed by the caller, used to serialize program writes with other access to
        /// the same controller.
        /// </summary>
        object objLock = null;
        /// <summary>
        /// Inzializza la classe 
        /// </summary>
        /// <param name="estructHeidenhain">Struttura di connessione Heidenhain</param>
        /// <param name="type">Tipo di macchina </param>
        /// <param name="eobjLock">oggetto di sincronizzazione</param>
        public DllHeidenhain(StructHeidenhain estructHeidenhain, string type, object eobjLock)
        {
            structHeidenhain = estructHeidenhain;
            objLock = eobjLock;
            heidenhainRead = new HeidenhainRead(structHeidenhain);
        }
        /// <summary>
        /// Scrittura programma su eventuale subdirectory di sistema Heidenhain
        /// </summary>
        public bool writeHeidenhain(string url, List<FieldColumn> outMach)
        {
            string path = url;
            string idprg = "";
            int pp = 0;

            // Only the first separator splits; for "a|b|c" the id is "b|c".
            if ((pp = url.IndexOf("|")) != -1)
            {
                path = url.Substring(0, pp);
                idprg = url.Substring(pp + 1);
            }
            lock (objLock)
            {
                return heidenhainRead.client.writePartProgram(path, idprg);
            }
        }
        /// <summary>
        /// stato di connessione
        /// </summary>
        public int getStateHeidenhain() { return heidenhainRead.getStatCon(); }

        /// <summary>
        /// Kill thread
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void killer()
        {
            heidenhainRead.client.killer();
            // Only this field changes; getStateHeidenhain reads the reader's own state, so it is
            // not affected.
            stateHeidenhain = 1;
        }
    }
}
