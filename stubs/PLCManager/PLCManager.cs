// Replacement for the maker's PLC library PLCManager. Modbus TCP is done for real against the server
// at ipPLC ("ip" or "ip:port", port 502 by default; unit id = station): function 3 reads the holding
// registers the item table describes and function 16 writes them. S7 is a plain stand-in that
// reports not connected and prints what it is asked to write.
// initPLC is handed ManPLC's StructPLC, a library type this project cannot reference (the library
// references this one), so its fields are read by reflection: ipPLC, typePLC, localIP, hbufPLC
// (its WriteBuf gets the replies) and tabOPC (items with item, varType, access).
// Item table: an item "start!!N" starts a block of registers at address N (0 before the first
// one); each following item takes the registers ManPLC decodes for it: a String ceil(access/2),
// Short, UnsignedShort, WordBoolean, Boolean, Byte and UnsignedByte 1 (a one-byte type in the low
// byte), Long and Double 4, every other type 2 (word order reversed when setSwap).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace PLCManager
{
    public class PLCManager
    {
        private const string plcModbus = "0";

        private string ipPLC = "";
        private string typePLC = "";
        private string localIP = "";
        private object hbufPLC = null;
        // blocks to read: {address, registers}
        private List<int[]> blockPLC = new List<int[]>();
        // item -> {address, registers, varType}
        private Dictionary<string, object[]> itemPLC = new Dictionary<string, object[]>();

        private TcpClient tcpPLC = null;
        private NetworkStream streamPLC = null;
        private int station = 1;
        private bool isSwap = true;
        private int statePLC = 1;
        private ushort transId = 0;

        public void initPLC(object structPLC)
        {
            ipPLC = (string)letField(structPLC, "ipPLC");
            typePLC = (string)letField(structPLC, "typePLC");
            localIP = (string)letField(structPLC, "localIP");
            hbufPLC = letField(structPLC, "hbufPLC");
            int[] block = null;
            foreach (object fopc in (ArrayList)letField(structPLC, "tabOPC"))
            {
                string item = (string)letField(fopc, "item");
                int pos = item.IndexOf("start!!");
                if (pos != -1 || block == null)
                {
                    block = new int[] { pos == -1 ? 0 : Convert.ToInt32(item.Substring(pos + 7)), 0 };
                    blockPLC.Add(block);
                }
                if (pos == -1)
                {
                    string varType = (string)letField(fopc, "varType");
                    int regs = letRegs(varType, Convert.ToInt32(letField(fopc, "access")));
                    itemPLC[item] = new object[] { block[0] + block[1], regs, varType };
                    block[1] += regs;
                }
            }
        }

        /// <summary>
        /// One scan: every block is read (at most 125 registers a request) and each reply goes
        /// into hbufPLC as hex "03" + byte count + data, or the exception reply; then "ENDSCAN".
        /// </summary>
        public void startRead()
        {
            List<string> frames = new List<string>();
            if (typePLC.Equals(plcModbus))
            {
                try
                {
                    foreach (int[] block in blockPLC)
                    {
                        for (int off = 0; off < block[1]; off += 125)
                        {
                            int n = Math.Min(125, block[1] - off);
                            int add = block[0] + off;
                            frames.Add(BitConverter.ToString(sendPLC(new byte[] { 3, (byte)(add >> 8), (byte)add, (byte)(n >> 8), (byte)n })).Replace("-", ""));
                        }
                    }
                    statePLC = 0;
                }
                catch (Exception)
                {
                    frames.Clear();
                    closePLC();
                }
            }
            frames.Add("ENDSCAN");
            foreach (string frame in frames)
            {
                hbufPLC.GetType().GetMethod("WriteBuf").Invoke(hbufPLC, new object[] { frame });
            }
        }

        /// <summary>
        /// outMach holds FieldColumn rows: nameField is the item, objField its value. Each one is
        /// written with function 16; false if any item is unknown or refused.
        /// </summary>
        public bool putPLC(ArrayList outMach)
        {
            bool puts = true;
            foreach (object fieldCol in outMach)
            {
                string name = (string)letField(fieldCol, "nameField");
                string value = Convert.ToString(letField(fieldCol, "objField"), CultureInfo.InvariantCulture);
                object[] item;
                if (!typePLC.Equals(plcModbus))
                {
                    Console.Out.WriteLine("S7 stand-in: not connected, write " + name + "=" + value + " refused");
                    puts = false;
                }
                else if (!itemPLC.TryGetValue(name, out item))
                {
                    puts = false;
                }
                else
                {
                    try
                    {
                        ushort[] regs = toRegs((string)item[2], (int)item[1], value);
                        int add = (int)item[0];
                        byte[] pdu = new byte[6 + regs.Length * 2];
                        pdu[0] = 16;
                        pdu[1] = (byte)(add >> 8);
                        pdu[2] = (byte)add;
                        pdu[4] = (byte)regs.Length;
                        pdu[5] = (byte)(regs.Length * 2);
                        for (int i = 0; i < regs.Length; i++)
                        {
                            pdu[6 + i * 2] = (byte)(regs[i] >> 8);
                            pdu[7 + i * 2] = (byte)regs[i];
                        }
                        if (sendPLC(pdu)[0] != 16)
                        {
                            puts = false;
                        }
                    }
                    catch (Exception)
                    {
                        closePLC();
                        puts = false;
                    }
                }
            }
            return puts;
        }

        // 0 = last exchange good, 1 = not connected
        public int getStatePLC()
        {
            return statePLC;
        }

        public void killer()
        {
            closePLC();
        }

        public void setStation(int estation)
        {
            station = estation;
        }

        public int getStationAct()
        {
            return station;
        }

        public void setSwap(bool eisSwap)
        {
            isSwap = eisSwap;
        }

        // sends one request PDU in an MBAP frame and returns the reply PDU
        private byte[] sendPLC(byte[] pdu)
        {
            if (tcpPLC == null)
            {
                string host = ipPLC;
                int port = 502;
                int pp = ipPLC.IndexOf(':');
                if (pp != -1)
                {
                    host = ipPLC.Substring(0, pp);
                    port = Convert.ToInt32(ipPLC.Substring(pp + 1));
                }
                tcpPLC = localIP.Length > 0 ? new TcpClient(new IPEndPoint(letIP(localIP), 0)) : new TcpClient();
                if (!tcpPLC.ConnectAsync(letIP(host), port).Wait(3000))
                {
                    throw new SocketException((int)SocketError.TimedOut);
                }
                tcpPLC.ReceiveTimeout = 3000;
                streamPLC = tcpPLC.GetStream();
            }
            transId++;
            byte[] frame = new byte[7 + pdu.Length];
            frame[0] = (byte)(transId >> 8);
            frame[1] = (byte)transId;
            frame[4] = (byte)((pdu.Length + 1) >> 8);
            frame[5] = (byte)(pdu.Length + 1);
            frame[6] = (byte)station;
            pdu.CopyTo(frame, 7);
            streamPLC.Write(frame, 0, frame.Length);
            byte[] head = letBytes(7);
            byte[] reply = letBytes(((head[4] << 8) | head[5]) - 1);
            if (head[0] != frame[0] || head[1] != frame[1])
            {
                throw new InvalidOperationException("Modbus: transaction " + transId + " out of step");
            }
            return reply;
        }

        private byte[] letBytes(int len)
        {
            byte[] buf = new byte[len];
            for (int got = 0, n; got < len; got += n)
            {
                if ((n = streamPLC.Read(buf, got, len - got)) == 0)
                {
                    throw new SocketException((int)SocketError.ConnectionReset);
                }
            }
            return buf;
        }

        private void closePLC()
        {
            statePLC = 1;
            if (tcpPLC != null)
            {
                tcpPLC.Close();
                tcpPLC = null;
            }
        }

        // registers of one item, as ManPLC lays them out when it decodes a scan
        private static int letRegs(string varType, int size)
        {
            string t = varType.ToUpper();
            if (t.Contains("STRING"))
            {
                return (size + 1) / 2;
            }
            if (t.Equals("LONG") || t.Equals("DOUBLE"))
            {
                return 4;
            }
            return t.Contains("SHORT") || t.Contains("BOOLEAN") || t.Contains("BYTE") ? 1 : 2;
        }

        // value -> registers, so that ManPLC decodes the same value when it reads them back
        private ushort[] toRegs(string varType, int regs, string value)
        {
            ushort[] reg = new ushort[regs];
            if (varType.ToUpper().Contains("STRING"))
            {
                byte[] chars = new byte[regs * 2];
                Encoding.ASCII.GetBytes(value, 0, Math.Min(value.Length, chars.Length), chars, 0);
                for (int i = 0; i < regs; i++)
                {
                    reg[i] = (ushort)((chars[i * 2] << 8) | chars[i * 2 + 1]);
                }
                return reg;
            }
            ulong v = 0;
            if (varType.Contains("Boolean"))
            {
                // bit string, first character = bit 0
                for (int k = 0; k < value.Length; k++)
                {
                    v |= value[k] == '1' ? 1u << k : 0;
                }
            }
            else if (varType.Equals("Float"))
            {
                v = BitConverter.ToUInt32(BitConverter.GetBytes(float.Parse(value, CultureInfo.InvariantCulture)), 0);
            }
            else if (varType.Equals("Double"))
            {
                v = (ulong)BitConverter.DoubleToInt64Bits(double.Parse(value, CultureInfo.InvariantCulture));
            }
            else
            {
                v = (ulong)Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }
            // words most significant first, least significant first when swapped
            for (int i = 0; i < regs; i++)
            {
                reg[isSwap ? i : regs - 1 - i] = (ushort)(v >> (16 * i));
            }
            return reg;
        }

        // a.b.c.d, also with the zero-padded fields the configuration may hold
        private static IPAddress letIP(string ip)
        {
            string[] f = ip.Trim().Split('.');
            return new IPAddress(new byte[] { Convert.ToByte(f[0]), Convert.ToByte(f[1]), Convert.ToByte(f[2]), Convert.ToByte(f[3]) });
        }

        // reads a field (or property) of a library object
        private static object letField(object obj, string name)
        {
            System.Reflection.FieldInfo f = obj.GetType().GetField(name);
            return f != null ? f.GetValue(obj) : obj.GetType().GetProperty(name).GetValue(obj);
        }
    }
}
