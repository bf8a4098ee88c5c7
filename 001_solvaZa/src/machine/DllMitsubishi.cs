using System;
using System.Runtime.CompilerServices;
using solvaZa.machine.connMachine;

namespace solvaZa.machine
{
    /// <summary>
    /// Classe per gestire i dati della macchinario con driver Mitsubishi
    /// </summary>
    public class DllMitsubishi
    {

        public MitsubishiRead readMit = null;
        private StructMit structMit = null;
        /// <summary>
        /// Cached copy of the reader state, refreshed on each getStateMit call; 1 after killer.
        /// </summary>
        int stateMit = 2;

        /// <summary>
        /// Inzializza la classe 
        /// </summary>
        /// <param name="estructMit">Struttura di connessione Mitsubishi</param>
        public DllMitsubishi(StructMit estructMit)
        {
            structMit = estructMit;
            readMit = new MitsubishiRead(structMit);
        }
        /// <summary>
        /// stato di connessione
        /// </summary>
        public int getStateMit()
        {
            // Assignment and return in one step, so the cached field follows the reader state.
            return stateMit = readMit.getStatCon();
        }
        /// <summary>
        /// Killer
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void killer()
        {
            try
            {
                // Exceptions from stopping the client are ignored so the state is still set to 1.
                readMit.client.killer();


            }
            catch (System.Exception)
            {

            }
            stateMit = 1;
        }
    }
}
