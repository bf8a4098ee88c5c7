/*
 * Captures the IP packets reaching one local address through a raw socket in receive-all mode, and
 * queues a copy of each in a HandBuffer that other code reaches through getHandBuFSocket. A single
 * read thread fills the queue while endthr stays true, and killer clears that flag. If socket
 * setup fails, the reader is stopped and a message is printed.
 */
using System;
using System.Net;
using System.Net.Sockets;

using System.Threading;
using solvaZa.userTTS;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace solvaZa.socketIP
{
    public class SnifferIP
    {
        /// <summary>
        /// Capacity handed to the HandBuffer, and also the size of the raw socket's send and
        /// receive buffers.
        /// </summary>
        private const int capacityQue = 65536;
        /// <summary>
        /// Read buffer: 3 × 1024 = 3072 bytes per packet.
        /// </summary>
        private const int NKB = 3;
        private bool endthr = false;
        private Collection<object> bufSocket = null;
        private HandBuffer handBuFSocket = null;
        private byte[] bufm;
        private WorkerRead readSock = null;
        private Thread thReaSock = null;
        private IPEndPoint localEndPoint;
        private AddressFamily addressFamily;
        private SocketType socketType;
        private ProtocolType protocolType;
        private IPAddress localIP;
        private Socket sockCap;
        private string name = "";

        public SnifferIP(IPAddress localIP, string name)
        {
            this.localIP = localIP;
            this.name = name;
            endthr = true;
            bufSocket = new Collection<object>();
            handBuFSocket = new HandBuffer(bufSocket, capacityQue);
            // An IPv4 raw socket with protocol IP receives IP packets of every transport protocol,
            // not just one.
            addressFamily = AddressFamily.InterNetwork;
            socketType = SocketType.Raw;
            protocolType = ProtocolType.IP;
            bufm = new byte[NKB * 1024];
            try
            {
                // The reader starts before the socket exists. Until Bind succeeds, its Receive
                // throws and is retried every millisecond; a failed setup below ends it.
                readSock = new WorkerRead(this);
                thReaSock = new Thread(readSock.runRead);
                thReaSock.Name = "Socket Sniffer  " + ((localIP != null) ? localIP.ToString() : null);
                thReaSock.Start();
                sockCap = new Socket(addressFamily, socketType, protocolType);
                // Port 0: raw sockets have no ports, so the bind only picks the interface by its
                // address.
                localEndPoint = new IPEndPoint(localIP, 0);
                sockCap.Bind(localEndPoint);
                sockCap.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AcceptConnection, 1);
                // The four-byte input holds the integer 1, which turns receive-all on; result
                // receives the call's output.
                byte[] data = (new byte[4] { 1, 0, 0, 0 });
                byte[] result = new byte[4];
                sockCap.IOControl(IOControlCode.ReceiveAll, data, result);
                sockCap.ReceiveBufferSize = capacityQue;
                sockCap.SendBufferSize = capacityQue;
            }
            catch (Exception ex)
            {
                // Any failure stops the reader, which could never read: a socket already made
                // (root on Linux, where receive-all fails) is closed, so its Receive fails instead
                // of blocking for good.
                if (sockCap != null) sockCap.Close();
                endthr = false;
                System.Console.Out.WriteLine("Sniffer Fail No Administrator");
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public HandBuffer getHandBuFSocket()
        {
            return handBuFSocket;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public string getName()
        {
            return name;
        }

        /// <summary>
        /// Only clears the flag. The reader sees it after its current Receive returns, and sockCap
        /// is not closed here.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void killer()
        {
            endthr = false;
        }

        /// <summary>
        /// Synchronized on runRead locks this worker, not the sniffer.
        /// </summary>
        private class WorkerRead
        {
            private byte[] bufm;
            private SnifferIP sniffer;
            private int nbyte = 0;

            public WorkerRead(SnifferIP sniffer)
            {
                this.sniffer = sniffer;
                bufm = new byte[NKB * 1024];
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            public void runRead()
            {
                do
                {
                    try
                    {
                        // Each Receive returns one packet, header included. The !endthr half lets
                        // the body run once more after killer, only to break out.
                        while ((nbyte = sniffer.sockCap.Receive(bufm)) > 0 || !sniffer.endthr)
                        {
                            if (!sniffer.endthr)
                            {
                                break;
                            }
                            // A right-sized copy is queued, because the next Receive writes over
                            // bufm.
                            byte[] buf = new byte[nbyte];
                            for (int i = 0; i < nbyte; i++)
                            {
                                buf[i] = bufm[i];
                            }
                            sniffer.handBuFSocket.WriteBuf(buf);
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                    // Each pass ends with a 1 ms pause, whether it left by an error or by a break.
                    Thread.Sleep(1);
                }
                while (sniffer.endthr);
            }
        }
    }
}
