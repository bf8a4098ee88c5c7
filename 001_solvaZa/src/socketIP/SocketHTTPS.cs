/*
 * Placeholder HTTPS socket: getSocket always returns an empty string, and the other members do
 * nothing.
 */
using System;
namespace solvaZa.socketIP
{

    public class SocketHTTPS<EV> : SocketMethod<EV>
    {
        public SocketHTTPS()
        {
        }
        public String getSocket()
        {
            return "";
        }
        public void resCon()
        {
        }
        public void txSocket(String text)
        {
        }
        public void txTCPHex(byte[] buf)
        {
        }
    }
}
