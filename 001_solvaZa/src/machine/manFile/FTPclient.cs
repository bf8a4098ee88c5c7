using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using solvaZa.manFTP;

namespace solvaZa.machine.manFile
{
    /// <summary>
    /// Files of a session folder on a FTP server, through the library's own FTP client: every call
    /// runs one FTP function (LIST, RETR, STOR, DELE) and waits for its end. Names given to putFtp
    /// and deleteFtp are taken in the session folder, getFtp takes the path as given.
    /// </summary>
    public class FTPclient : ManagerFile<IEnumerator>
    {
        /// <summary>
        /// Seconds a function may take before its result is given up
        /// </summary>
        private const int WAITFUN = 30;
        private static long funID = 0;
        private string ipServer = "";
        private string sessionPath = "";
        private string user = "";
        private string password = "";
        private bool isPassive = false;
        private FTPClient client = null;

        public FTPclient(string eipServer, string esessionPath, string euser, string epassword)
        {
            ipServer = eipServer;
            // as given: the project's own server takes "dir\sub\" paths only
            sessionPath = esessionPath;
            user = euser;
            password = epassword;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void setPassive(bool eisPassive)
        {
            isPassive = eisPassive;
            if (client != null) client.setPassive(isPassive);
        }

        /// <summary>
        /// Connects: true when the server answers on its control port
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool conFtp()
        {
            try
            {
                using (TcpClient tc = new TcpClient())
                {
                    IAsyncResult ar = tc.BeginConnect(ipServer, 21, null, null);
                    if (!ar.AsyncWaitHandle.WaitOne(5000)) return false;
                    tc.EndConnect(ar);
                }
            }
            catch (Exception)
            {
                return false;
            }
            letClient();
            return true;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void closeFTP()
        {
            if (client != null) client.killer();
            client = null;
        }

        /// <summary>
        /// Lines of the file nameIn, null when it cannot be read
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public List<string> getFtp(string nameIn)
        {
            ArrayList rec = (ArrayList)runFun(FunctionFTP.funGet, nameIn, null);
            if (rec == null) return null;
            return toLines(rec);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool putFtp(string nameOut, List<string> fileOut)
        {
            ArrayList rec = new ArrayList();
            if (fileOut != null)
            {
                foreach (string r in fileOut) rec.Add(r + "\r\n");
            }
            object esito = runFun(FunctionFTP.funPut, pathOf(nameOut), rec);
            return esito != null && (bool)esito;
        }

        /// <summary>
        /// Names of the files of the session folder, null when it cannot be listed
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IEnumerator listFileFtp()
        {
            ArrayList rec = (ArrayList)runFun(FunctionFTP.funDir, sessionPath, null);
            if (rec == null) return null;
            List<string> names = new List<string>();
            foreach (string l in toLines(rec))
            {
                // directories are left out
                if (l.Trim().Length == 0 || l.StartsWith("d") || l.IndexOf("<DIR>") != -1) continue;
                names.Add(getName(l));
            }
            return names.GetEnumerator();
        }

        /// <summary>
        /// Name of the file in a line of a listing (Unix "-rw-r--r-- 1 u g 12 Jan 1 12:00 name" or
        /// DOS "01-01-24 12:00PM 12 name")
        /// </summary>
        public string getName(object elem)
        {
            string l = elem.ToString().Trim();
            string[] tok = l.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            int skip = 0;
            if (tok.Length >= 9 && "-dl".IndexOf(l[0]) != -1) skip = 8;
            else if (tok.Length >= 4 && Char.IsDigit(l[0])) skip = 3;
            if (skip == 0) return l;
            return String.Join(" ", tok, skip, tok.Length - skip);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool deleteFtp(string nameDel)
        {
            object esito = runFun(FunctionFTP.funDel, pathOf(nameDel), null);
            return esito != null && (bool)esito;
        }

        /// <summary>
        /// Name in the session folder, unless absolute
        /// </summary>
        private string pathOf(string name)
        {
            if (sessionPath.Length == 0 || name.StartsWith("/")) return name;
            if (sessionPath.EndsWith("/") || sessionPath.EndsWith("\\")) return sessionPath + name;
            return sessionPath + "/" + name;
        }

        private void letClient()
        {
            if (client == null)
            {
                client = new FTPClient(ipServer, user, password, localOf(ipServer));
                client.setPassive(isPassive);
            }
        }

        /// <summary>
        /// Local address on the way to the server, for the PORT command (127.0.0.1 for a server on
        /// loopback); "" leaves the choice to the client (the first Ethernet address)
        /// </summary>
        private static string localOf(string ip)
        {
            try
            {
                using (Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    // a UDP connect sends nothing: it only picks the route
                    s.Connect(ip, 21);
                    return ((IPEndPoint)s.LocalEndPoint).Address.ToString();
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Runs one function and waits for its end: DIR and GET give the records received, PUT and
        /// DEL their outcome; null when no result came
        /// </summary>
        private object runFun(int fun, string path, ArrayList recPut)
        {
            letClient();
            ulong id = (ulong)Interlocked.Increment(ref funID);
            bool isRead = (fun == FunctionFTP.funDir || fun == FunctionFTP.funGet);
            // the records to store wait in the client for the function to take them
            if (fun == FunctionFTP.funPut) client.funClient(fun, id, recPut);
            FunctionFTP fFTP = new FunctionFTP(client, id, fun, path, "A");
            FTPClient.ReplyFun reply = null;
            int time = WAITFUN * 100;
            while (true)
            {
                bool alive = client.getFunFTP().Contains(fFTP);
                reply = isRead ? client.getReply(fun, id) : client.putEsito(fun, id);
                if (reply != null || !alive || time-- <= 0) break;
                Thread.Sleep(10);
            }
            // records of a PUT that never started are taken back, so they don't block later replies
            if (fun == FunctionFTP.funPut) client.getReply(fun, id);
            if (reply == null) return null;
            if (isRead) return (reply.replyRecord != null) ? reply.replyRecord : new ArrayList();
            return reply.esito;
        }

        /// <summary>
        /// Lines of the data received in pieces
        /// </summary>
        private List<string> toLines(ArrayList rec)
        {
            StringBuilder all = new StringBuilder();
            foreach (object o in rec) all.Append(o);
            List<string> lines = new List<string>(all.ToString().Replace("\r\n", "\n").Split('\n'));
            // the last line break leaves an empty piece
            if (lines.Count > 0 && lines[lines.Count - 1].Length == 0) lines.RemoveAt(lines.Count - 1);
            return lines;
        }
    }
}
