/*
 * Starts a Heidenhain client and routes each batch it delivers either into a timestamped buffer or
 * into a response list. The constructor works out the client's interval in milliseconds and passes
 * EventDataHeidenain as its callback. StartRead arms the capture of one batch. EventDataHeidenain
 * and StartRead share objLock, which guards stateCon and actRead.
 */
using System;
using System.Collections.Generic;
using solvaZa.machine.connMachine;

namespace solvaZa.machine
{
    /// <summary>
    /// Classe di lettura Heidenhain
    /// </summary>
    public class HeidenhainRead
    {
        private delegate void DataHeidenain(List<string> data);   // delagate data read
        public clientHeidenhain64.Client client = null;

        private DataHeidenain dataHeidenain = null;
        private StructHeidenhain structHeidenhain = null;
        private int stateCon = 2;
        /// <summary>
        /// Set by StartRead and cleared after every non-empty batch. Outside isSEC mode, only the
        /// first batch after each StartRead is kept.
        /// </summary>
        private bool actRead = false;
        private object objLock = null;

        /// <summary>
        /// Inzializza la classe 
        /// </summary>
        /// <param name="estructHeidenhain">Struttura di connessione heidenhain</param>
        public HeidenhainRead(StructHeidenhain estructHeidenhain)
        {
            structHeidenhain = estructHeidenhain;
            objLock = new object();
            dataHeidenain = new DataHeidenain(EventDataHeidenain);
            client = new clientHeidenhain64.Client();
            // Converted before the branch, so a cadenza that cannot be converted fails the
            // constructor even when isSEC is false.
            int cadenzaMs = Convert.ToInt32(structHeidenhain.cadenza);
            if (structHeidenhain.isSEC)
            {
                // In isSEC mode cadenza counts seconds, so 5 becomes 5000 ms. Otherwise the
                // interval is fixed at 20000 ms and cadenza is ignored.
                cadenzaMs *= 1000;
            }
            else
            {
                cadenzaMs = 20000;
            }
            client.initialize(structHeidenhain.connection, structHeidenhain.strData,
                dataHeidenain, true, structHeidenhain.isSEC, cadenzaMs);
            // Blocks the constructing thread for 2 seconds after initialize.
            System.Threading.Thread.Sleep(2000);
        }

        /// <summary>
        /// Avvio lettura
        /// </summary>
        public void StartRead()
        {
            try
            {
                lock (objLock)
                {
                    stateCon = 1;
                    actRead = true;

                }

            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Evento di ricezione dati da Heidenhain
        /// </summary>
        /// <param name="data">valore di ritorno dei dati richiesti</param>
        public void EventDataHeidenain(List<string> data)
        {
            if (data != null && data.Count > 0)
            {
                lock (objLock)
                {
                    stateCon = 0;

                    for (int i = 0; i < data.Count; i++)
                    {
                        if (structHeidenhain.isSEC)
                        {
                            string Time = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
                            // Each item is stored as value, '|' and the local time in dd/MM/yyyy
                            // HH:mm:ss form, whether or not actRead is set.
                            structHeidenhain.hbufHeid.WriteBuf(data[i] + "|" + Time);
                        }
                        else
                        {
                            if (actRead)
                            {
                                structHeidenhain.responseHeidenhain.Add(data[i]);
                            }

                        }
                    }
                    actRead = false;
                }
            }
            else
            {
                // A null or empty batch marks the connection as down, and this write is made
                // without taking objLock.
                stateCon = 1;
            }

        }

        /// <summary>
        /// stato di connessione
        /// </summary>
        public int getStatCon() { return stateCon; }
    }
}
