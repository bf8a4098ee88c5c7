using System.Runtime.CompilerServices;
using solvaZa.machine.connMachine;

namespace solvaZa.machine
{
    /// <summary>
    /// Classe per gestire i dati della macchinario con driver MTConnect
    /// </summary>
    public class DllMTConnect : MTCmethod
    {
        private MTConnectRead readMTC = null;
        private StructMTC structMTC = null;
        private string type = "";
        /// <summary>
        /// Cached copy of the reader state, refreshed on each getStateMTC; 1 after killer.
        /// </summary>
        private int stateMTC = 2;
        /// <summary>
        /// Inzializza la classe 
        /// </summary>
        /// <param name="estructMTC">Struttura di connessione MTConnect</param>
        /// <param name="etype">Tipo di comunicazione (CMM, CMI ..)</param>
        public DllMTConnect(StructMTC estructMTC, string etype)
        {
            structMTC = estructMTC;
            type = etype;

            readMTC = new MTConnectRead();
            // Reading starts inside the constructor, so estructMTC must be complete before
            // construction.
            readMTC.StartRead(structMTC);

        }

        /// <summary>
        /// stato di connessione
        /// </summary>
        public int getStateMTC()
        {
            return stateMTC = readMTC.getStatCon();
        }

        /// <summary>
        /// Killer
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void killer()
        {
            // Unlike the other drivers no exception is caught here, so a failing stop leaves
            // stateMTC unchanged.
            readMTC.client.killer();
            stateMTC = 1;
        }
    }
}
