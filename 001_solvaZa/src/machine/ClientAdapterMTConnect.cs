/*
 * Keeps a TCP client link to an MTConnect adapter and passes each received chunk that holds no
 * PONG to structMTC.hbufMtc. The constructor derives the adapter address, sets up the socket and
 * starts a worker thread. The socket reports connects and drops through conSock, which sets
 * isConAdapter and stateMTC. The worker polls every 100 ms: it reads input, sends a periodic "*
 * PING", and asks the socket to reconnect when nothing has arrived for the readAlive period.
 * killer clears end_thr, which ends the worker loop, and closes the socket.
 */
using System;
using System.Collections;
using System.Threading;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

using solvaZa.machine.connMachine ;
using solvaZa.socketIP ;

namespace solvaZa.machine {
    public class ClientAdapterMTConnect : MTCmethod{

        /// <summary>
        /// Count given to readAlive each time a chunk arrives; the worker checks it once per 100 ms
        /// pass and resets the link when it runs out.
        /// </summary>
        public const int timeRead = 1200 ;

        private WorkerMTC wrMTC ;
        private Thread tHMTC ;
        private StructMTC structMTC = null ;
        /// <summary>
        /// 0 while the adapter link is up and 1 otherwise, as set by the constructor, conSock, the
        /// worker's timeout and killer; getStateMTC returns it.
        /// </summary>
        private int stateMTC = 0 ;
        /// <summary>
        /// The worker loop runs while this is true; only killer clears it.
        /// </summary>
        private bool end_thr = true ;
        private SocketTCP<ClientAdapterMTConnect> socketAdapter = null ;
        private bool isConAdapter = false ;
        private TimeOut readAlive = null ;
        private string ipAdapter = "" ;
        private int portAdapter = 7878 ;
        private string localIP = "" ;
        private TimeOut sendPing = null ;
        /// <summary>
        /// Starting count for sendPing; a PONG reply with a value after a colon replaces it with
        /// that value divided by 100.
        /// </summary>
        private int timePing = 10 ;
          
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="estructMTC">StructMTC</param>
        /// <param name="type">Tipo de Maquina</param>
        public ClientAdapterMTConnect(StructMTC estructMTC, string type) {
            structMTC = estructMTC ;
            ipAdapter = structMTC.agentIP ;
            int ind = 0 ;
            if ((ind = ipAdapter.IndexOf(":")) != -1) {
                try {
                    ipAdapter = ipAdapter.Substring(0, ind) ;
                    portAdapter = Convert.ToInt32(structMTC.agentIP.Substring(ind + 1)) ;
                }
                catch (System.Exception e) {}
            }
            localIP = structMTC.localIP ;
            // The link counts as down until conSock reports the connection.
            stateMTC = 1 ;
            socketAdapter = new SocketTCP<ClientAdapterMTConnect>() ;
            socketAdapter.setExLocalHost(localIP) ;
            socketAdapter.setStepCon(2000) ;
            // The name "clientAdapter" is what conSock matches to know an event belongs to this
            // socket.
            socketAdapter.initialize(ipAdapter, portAdapter, "clientAdapter", this) ;
            readAlive = new TimeOut() ;
            sendPing = new TimeOut() ;
            // readAlive is not started here; it first starts when a chunk is received.
            sendPing.strTime(timePing) ;
            // Activar el thread del Hbuffer
            wrMTC = new WorkerMTC(this) ;
            tHMTC = new Thread(new ThreadStart(wrMTC.runMTC)) ;
            tHMTC.Name = "Adpter MTConnect monitor " + type ;
            tHMTC.Start() ;
        }

        /// <summary>
        /// Evento de conexion de un socket
        /// </summary>
        /// <param name="name">Nombre del Socket</param>
        /// <param name="conn">Conectado o Desconectado ?</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void conSock(string name, bool conn) {
            // A connect marks the link up (stateMTC 0) and a drop marks it down (1); events for
            // sockets with other names change nothing.
            try {
                if (conn) {
                    if (name.IndexOf("clientAdapter") != -1) {
                        stateMTC = 0 ;
                        isConAdapter = true ;
                    }
                }
                else {
                    if (name.IndexOf("clientAdapter") != -1) {
                        stateMTC = 1 ;
                        isConAdapter = false ;
                    }
                }
            }
            catch (System.Exception e) {
            }
        }

        /// <summary>
        /// Obtiene el estado de comunicacion con el cnc
        /// </summary>
        /// <returns>Estado de comunicacion</returns>
        public int getStateMTC() {
            return (stateMTC) ;
        }

		/// <summary>
		/// Libera los recursos del objeto
		/// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void killer() {
            // Clearing end_thr first lets the worker leave its loop after its current pass, and
            // the state shows down before the socket is closed.
            end_thr = false ;
            isConAdapter = false ;
            stateMTC = 1 ;
            try {
                socketAdapter.killer() ;
            }
            catch (System.Exception e) {
            }
        }

		/// <summary>
		/// Clase para gestionar la Queue de Entrada del socket(Thread)
		/// </summary>
        private class WorkerMTC {
            private ClientAdapterMTConnect clientMTC = null ;
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="eclientMTC">ClientAdapterMTConnect</param>
            public WorkerMTC(ClientAdapterMTConnect eclientMTC) {
                clientMTC = eclientMTC ;
            }

            /// <summary>
            /// Thread de envio y recepcion del Mtconnect
            /// </summary>
            [MethodImpl(MethodImplOptions.Synchronized)]
            public void runMTC() {
            do {
                try {
                    string bufEntR = "" ;
                    if (clientMTC.isConAdapter) {
                        // Entrada
                        bufEntR = clientMTC.socketAdapter.getSocket().Trim().Replace("\n", "").Replace("\r", "") ;
                        if (bufEntR.Length > 0) {
                            // Any chunk containing PONG is taken as the ping answer and is not
                            // passed on.
                            if (bufEntR.IndexOf("PONG") == -1) {
                                clientMTC.structMTC.hbufMtc.WriteBuf(bufEntR) ;
                            }
                            else {
                                int index = bufEntR.IndexOf(":") ;
                                if (index != -1) {
                                    string val = bufEntR.Substring(index + 1).Trim() ;
                                    try {
                                        // Example: a reply ending in ":10000" sets timePing to
                                        // 100, the count used when the next PING is scheduled.
                                        clientMTC.timePing = Convert.ToInt32(val) / 100 ;
                                    }
                                    catch (System.Exception e) {}
                                }
                            }
                            // Every received chunk, PONG included, restarts the 1200 count, so the
                            // link stays up as long as the adapter answers pings.
                            clientMTC.readAlive.strTime(timeRead) ;
                        }
                        // Salida
                        if (clientMTC.sendPing.decTime()) {
                            clientMTC.sendPing.strTime(clientMTC.timePing) ;
                            clientMTC.socketAdapter.txSocket("* PING\n") ;
                        }
                    }
                    // Time Out
                    if (clientMTC.readAlive.decTime()) {
                        clientMTC.readAlive.stopTime() ;
                        clientMTC.socketAdapter.resCon() ;
                        clientMTC.isConAdapter = false ;
                        clientMTC.stateMTC = 1 ;
                    }
                    // This 100 ms pause sets the pace of every count above.
                    Thread.Sleep(100) ;
                }
                catch (System.Exception e) {}
            } while (clientMTC.end_thr) ;
            }
        }
    }
}
