/*
 * Stateless helpers for socket code: choosing a local IPv4 address, setting TCP keepalive timings,
 * tidying IPv4 text, Base64 over UTF-8, and turning hex text into bytes. The hex path is layered:
 * asciTobyte splits a record into character pairs, strhex folds each pair, and convhex maps each
 * digit through the Hex table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace solvaZa.socketIP
{
    public class UtilitySock
    {
        /// <summary>
        /// A digit's value is its position here; only uppercase letters are listed.
        /// </summary>
        public const string Hex = "0123456789ABCDEF";

        public UtilitySock()
        {
        }

        /// <summary>
        /// Returns the first IPv4 address of an Ethernet or Wi-Fi adapter that is up, scanning
        /// adapters in the order the OS lists them. An empty exLocalHost accepts the first such
        /// address; otherwise only an exact text match is returned. Returns null when nothing
        /// matches. "127.0.0.1" or "localhost" gives the loopback address, as ServerTCP binds it.
        /// </summary>
        public IPAddress getLocalAd(string exLocalHost)
        {
            if (exLocalHost.Equals("127.0.0.1") || exLocalHost.ToUpper().Equals("LOCALHOST"))
            {
                return IPAddress.Parse("127.0.0.1");
            }
            UnicastIPAddressInformationCollection ipCollection = null;
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface n in adapters)
            {
                if (n.OperationalStatus == OperationalStatus.Up)
                {
                    // Only Ethernet and Wi-Fi adapters are scanned, so loopback, tunnel and other
                    // adapter types never supply an address.
                    if (n.NetworkInterfaceType.Equals(NetworkInterfaceType.Ethernet) | n.NetworkInterfaceType.Equals(NetworkInterfaceType.Wireless80211))
                    {
                        ipCollection = n.GetIPProperties().UnicastAddresses;
                        for (int m = 0; m < ipCollection.Count(); m++)
                        {
                            if (ipCollection[m].Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                if (exLocalHost.Length > 0)
                                {
                                    if (ipCollection[m].Address.ToString().Equals(exLocalHost))
                                    {
                                        return getAdd(ipCollection[m].Address);
                                    }
                                }
                                else
                                {
                                    return getAdd(ipCollection[m].Address);
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }
        private IPAddress getAdd(IPAddress localAd)
        {
            return localAd;
        }
        /// <summary>
        /// Packs three consecutive 4-byte unsigned values in machine byte order for the
        /// KeepAliveValues control code. The second slot takes keepaliveTime and the third
        /// keepaliveInterval, in milliseconds as the native structure defines. Negative arguments
        /// wrap to large values through the uint cast.
        /// </summary>
        public void setKeepAlive(Socket socket, int keepaliveTime, int keepaliveInterval)
        {
            /* the native structure
                struct tcp_keepalive {
                ULONG onoff;
                ULONG keepalivetime;
                ULONG keepaliveinterval;
                };
                */
            uint dummy = 0;
            byte[] inOptionValues = new byte[Marshal.SizeOf(dummy) * 3];
            BitConverter.GetBytes((uint)keepaliveTime).CopyTo(inOptionValues, 0);
            BitConverter.GetBytes((uint)keepaliveTime).CopyTo(inOptionValues, Marshal.SizeOf(dummy));
            BitConverter.GetBytes((uint)keepaliveInterval).CopyTo(inOptionValues, Marshal.SizeOf(dummy)*2);
            socket.IOControl(IOControlCode.KeepAliveValues, inOptionValues, null);
        }



            // remove the left zero in the field of IP address 
            public string ipDenorm (string ip)
        {
            int pos = 0;
            int old = 0;
            string ip1 = ip;
            ip = "";
            string ip2 = "";
            for (int m = 0; m < 4; m++)
            {
               old = ip1.IndexOf(".", pos);         // search . 
                if (old != -1)
                {
                    ip2 = ip1.Substring(pos, old - pos);
                    pos = old +1;
                } else
                {
                    ip2 = ip1.Substring(pos);
                }
               if (ip2.Length > 1)
                {
                    for (int k = 0; k< 2; k++)
                    {
                        if (ip2.Substring(0,1).Equals("0"))
                        {
                            ip2 = ip2.Substring(1);
                        } else
                        {
                            k = 2;
                        }
                    }
                }
                ip = ip + ip2 + ".";
            }
            // Every pass appends a dot, so this always strips the final one.
            if ( ip.Substring(ip.Length-1).Equals("."))
            {
                ip = ip.Substring(0, ip.Length-1);
            }
            return ip;
        }

        public  string Base64Encode(string plainText)
        {
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// Reverses Base64Encode; Convert.FromBase64String throws FormatException on invalid Base64
        /// text.
        /// </summary>
        public string Base64Decode(string base64EncodedData)
        {
            var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
            return Encoding.UTF8.GetString(base64EncodedBytes);
        }

        /// <summary>
        /// Folds digits left to right in base 16: for 1F, 0*16+1 = 1, then 1*16+15 = 31.
        /// </summary>
        public int strhex(string val)   // convert string hex in decimal
        {
            int num = 0;
            for (int m = 0; m < val.Length; m++)
            {
                num = num * 16 + convhex(val.Substring(m ,1));
            }
            return num;
        }

        /// <summary>
        /// Setting m to 15 ends the search after a match. Lowercase, multi-character or non-hex
        /// input matches nothing and yields 0, so "a" gives 0.
        /// </summary>
        public int convhex(string dig)    // convert hex digit in dicimal
        {
            int num = 0;
            for (int m = 0; m < 16; m++)
            {
                if (dig.Equals(Hex.Substring(m,1)))
                {
                    num = m;
                    m = 15;
                }
            }
            return num;
        }

        /// <summary>
        /// Each two-character pair becomes one byte, so 0A1F gives {10, 31}; two uppercase hex
        /// digits reach at most 255, which fits the byte cast.
        /// </summary>
        public byte[] asciTobyte(string record)   // convert a record tring in a record hex
        {
            byte[] record1 = new byte[record.Length / 2];
            int k = 0;
            for (int m = 0; m < record.Length; m += 2)
            {
                string pp = record.Substring(m , 2);
                record1[k] = (byte)(strhex(pp));
                k++;
            }
            return record1;
        }
    }
}
