/*
 * Generic socket contract, parameterized by EV, that reads a string, sends text or raw bytes, and
 * has resCon.
 */
using System;
using System.Net.Sockets;
using solvaZa.socketIP;

namespace solvaZa.socketIP
{
    public interface SocketMethod<EV>
    {
        string getSocket();
        void txSocket(string text);
        void txTCPHex(Byte[] buf);
        void resCon();

    }
}
