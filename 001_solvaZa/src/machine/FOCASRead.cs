/*
 * Configures a FOCAS client from three address strings and collects the values it delivers. The
 * constructor parses focasMacro, focasDta and focasCnt into the eight-slot addData array. It
 * passes that array, with structFOCAS.focasIP and a callback bound to EventDataFOCAS, to
 * client.initialize. StartRead marks the connection as pending and calls client.setHandle(0). Each
 * non-empty batch then passed to EventDataFOCAS is appended to structFOCAS.responseFOCAS and marks
 * the connection as up.
 */
using System;
using System.Collections.Generic;
using solvaZa.machine.connMachine;

namespace solvaZa.machine
{
    /// <summary>
    /// Classe di lettura FOCAS
    /// </summary>
    public class FOCASRead
    {
        public delegate void DataFOCAS(List<string> data);   // delagate data read
        public clientFOCASTTS64.Client client = null;
        /// <summary>
        /// Slots 0-1 come from focasMacro, 2-4 from focasDta and 5-7 from focasCnt. Each group
        /// holds a first number and a second number, plus a convType code for the last two groups.
        /// </summary>
        private ushort[] addData = new ushort[8];
        private DataFOCAS dataFOCAS = null;
        private StructFOCAS structFOCAS = null;
        /// <summary>
        /// 2 before StartRead, 1 after it, and 0 once a non-empty batch arrives. Nothing in this
        /// class sets it back to 1.
        /// </summary>
        private int stateCon = 2;
        /// <summary>
        /// Inzializza la classe 
        /// </summary>
        /// <param name="estructFOCAS">Struttura di connessione FOCAS</param>
        public FOCASRead(StructFOCAS estructFOCAS)
        {
            structFOCAS = estructFOCAS;
            dataFOCAS = new DataFOCAS(EventDataFOCAS);
            client = new clientFOCASTTS64.Client();

            try
            {
                string lisAdd = structFOCAS.focasMacro;
                int start = lisAdd.IndexOf(":");
                // A string without ':' leaves its slots at 0.
                if (start != -1)
                {
                    addData[0] = Convert.ToUInt16(lisAdd.Substring(0, start));
                    addData[1] = Convert.ToUInt16(lisAdd.Substring(start + 1));
                }
                lisAdd = structFOCAS.focasDta;
                start = lisAdd.IndexOf(":");
                if (start != -1)
                {
                    // For focasDta "100:4|long", slots 2, 3 and 4 become 100, 4 and 2. For
                    // "100:4", slot 4 is 0.
                    addData[2] = Convert.ToUInt16(lisAdd.Substring(0, start));
                    string add = lisAdd.Substring(start + 1);
                    start = add.IndexOf("|");
                    if (start != -1)
                    {
                        addData[3] = Convert.ToUInt16(add.Substring(0, start));
                        add = add.Substring(start + 1);
                        addData[4] = convType(add);
                    }
                    else
                    {
                        addData[3] = Convert.ToUInt16(add);
                        addData[4] = 0;
                    }
                }
                lisAdd = structFOCAS.focasCnt;
                start = lisAdd.IndexOf(":");
                if (start != -1)
                {
                    addData[5] = Convert.ToUInt16(lisAdd.Substring(0, start));
                    string add = lisAdd.Substring(start + 1);
                    start = add.IndexOf("|");
                    if (start != -1)
                    {
                        addData[6] = Convert.ToUInt16(add.Substring(0, start));
                        add = add.Substring(start + 1);
                        addData[7] = convType(add);
                    }
                    else
                    {
                        addData[6] = Convert.ToUInt16(add);
                        addData[7] = 0;
                    }
                }
            }
            catch (Exception)
            {

            }
            // Runs even if parsing threw, as on a non-numeric part, a number above 65535 or a null
            // string. Slots filled before the failure keep their values and the rest stay 0.
            client.initialize(structFOCAS.focasIP, addData, new DataFOCAS(EventDataFOCAS), true);

        }
        /// <summary>
        /// converte descrizione lettura
        /// </summary>
        /// <param name="type">stringa della descrizione</param>
        private ushort convType(string type)
        {
            // Matching is by case-insensitive substring, and WORD is tested first, so a text
            // containing both words gives 1.
            if (type.ToUpper().IndexOf("WORD") != -1)
            {
                return 1;
            }
            else if (type.ToUpper().IndexOf("LONG") != -1)
            {
                return 2;
            }
            return 0;
        }
        /// <summary>
        /// Avvio lettura
        /// </summary>
        public void StartRead()
        {
            try
            {
                stateCon = 1;
                client.setHandle(0);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Evento di ricezione dati da FOCAS
        /// </summary>
        /// <param name="data">valore di ritorno dei dati richiesti</param>
        public void EventDataFOCAS(List<string> data)
        {
            // A null or empty batch is ignored and leaves stateCon unchanged.
            if (data != null && data.Count > 0)
            {
                stateCon = 0;
                for (int i = 0; i < data.Count; i++)
                {
                    structFOCAS.responseFOCAS.Add(data[i]);
                }
            }

        }
        /// <summary>
        /// stato di connessione
        /// </summary>
        public int getStatCon() { return stateCon; }
    }
}
