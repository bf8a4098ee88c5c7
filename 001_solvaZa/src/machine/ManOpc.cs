/*
 * Wraps one TtsOPC client built by the constructor and passes every read, group request, write,
 * state query and shutdown straight to it. Each public method carries
 * MethodImplOptions.Synchronized, which locks on the ManOpc instance, so two threads never run
 * these methods on the same object at once. The client has to exist before any method is called.
 * killer is the one call that drops any exception rather than passing it to the caller.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using solvaZa.objectTTS.DB;
using solvaZa.machine.opcClient;
using solvaZa.machine.connMachine;
using solvaZa.objectTTS.Util;
using solvaZa.objectTTS;
using System.Runtime.CompilerServices;

namespace solvaZa.machine
{
    public class ManOpc
    {
        /// <summary>
        /// Labels looked up by index, with the trailing comments giving the index range of each
        /// row; appending keeps existing indexes unchanged, while inserting shifts every later one.
        /// </summary>
        public static string[] vocabOP = {"Emulatore", "Chiave", "File variabili",              //0-2
                                                "Cadenza", "Acquisizione", "Connessione",   //3-5
                                                "Locale", "Remota", "IP Server Remoto",     //6-8
                                                "Abilitazione log","Creato OPCClient",      //9-10
                                                "Sincrona","Asincrona","Aggiunti Gruppi di input a OPCClient", //11-13
                                                "Non aggiunti Gruppi di input a OPCClient","Aggiunti Gruppi di output a OPCClient", //14-15
                                                "Non aggiunti Gruppi di output a OPCClient","attivo!","non attivo!", //16-18
                                                "Eccezione connessione OPC","Out su OPC",    //19-20
                                                "Errore tipo Out su OPC","Errore Out su OPC",       //21-22
                                                "EndPoint non disponibile"                          //23
                                                };
       /// <summary>
       /// Set only by the constructor; every other member forwards to it.
       /// </summary>
       TtsOPC opIxbelia = null;
        /// <summary>
        /// Nothing is built unless SignalState.isFlsecur() is true, and a failed TtsOPC constructor
        /// is swallowed, so opIxbelia may stay null and later calls will throw.
        /// </summary>
        public ManOpc(ConnMachine<OpcParm> mach, SystemLog logSys,Ttsman man)
        {
            if (SignalState.isFlsecur())
            {
                try
                {
                    // The literal "TTS" is passed as the first argument, together with the
                    // connection, log and manager given to this constructor.
                    opIxbelia = new TtsOPC("TTS", mach, logSys, man);
                }
                catch (Exception e1) { }
            }
            else SignalState.msgBox();
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public ArrayList extractOPC()
        {
            return opIxbelia.extractOPC();
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public ArrayList getGroup()
        {
            return opIxbelia.getGroup();
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool putOPC(List<FieldColumn> outMach)
        {
            return opIxbelia.putOPC(outMach);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int stateOPC()
        {
            return opIxbelia.stateOPC();
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void killer()
        {
            // Any exception raised while the client shuts down is caught and dropped, so killer
            // never throws to its caller.
            try
            {
                opIxbelia.killer();
            }
            catch (Exception e) { }
        }
    }
}
