// Stand-in for an MTConnect agent (the machine side read by stubs/MTConnectClient).
// Usage: mono MTConnectAgent.exe [port=5000] [datafile=mtconnect.txt]
// Serves GET /current on 127.0.0.1:<port> as an MTConnectStreams document built from the data
// file, re-read on every request: one "name=value" line per data item (name is also its
// dataItemId); blank lines and lines starting with # are skipped. Prints every request.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace MTConnectAgent
{
    /// <summary>
    /// Main answers one request at a time in its loop and rebuilds the document through putCurrent
    /// on each /current request, so edits to the data file show on the next poll. A real MTConnect
    /// agent also serves probe, sample and asset requests; here any other path gets 404, and every
    /// item is written as a Message event, whatever its kind.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? Convert.ToInt32(args[0]) : 5000;
            string fileData = args.Length > 1 ? args[1] : "mtconnect.txt";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("MTConnect agent on http://127.0.0.1:" + port + "/current, data from " + Path.GetFullPath(fileData));
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + ctx.Request.HttpMethod + " " + ctx.Request.RawUrl + " from " + ctx.Request.RemoteEndPoint);
                byte[] body;
                if (ctx.Request.Url.AbsolutePath.TrimEnd('/').EndsWith("/current"))
                {
                    body = putCurrent(fileData);
                    ctx.Response.ContentType = "text/xml; charset=utf-8";
                }
                else
                {
                    body = Encoding.UTF8.GetBytes("only /current is served");
                    ctx.Response.StatusCode = 404;
                }
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }

        /// <summary>
        /// MTConnectStreams document with one Message event per line of the data file.
        /// </summary>
        private static byte[] putCurrent(string fileData)
        {
            string now = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffffffZ");
            string[] lines = File.Exists(fileData) ? File.ReadAllLines(fileData) : new string[0];
            MemoryStream ms = new MemoryStream();
            XmlWriter xw = XmlWriter.Create(ms, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) });
            string ns = "urn:mtconnect.org:MTConnectStreams:1.3";
            xw.WriteStartElement("MTConnectStreams", ns);
            xw.WriteStartElement("Header", ns);
            xw.WriteAttributeString("creationTime", now);
            xw.WriteAttributeString("sender", "MTConnectAgent");
            xw.WriteAttributeString("instanceId", "1");
            xw.WriteAttributeString("version", "1.3.0");
            xw.WriteEndElement();
            xw.WriteStartElement("Streams", ns);
            xw.WriteStartElement("DeviceStream", ns);
            xw.WriteAttributeString("name", "device");
            xw.WriteAttributeString("uuid", "device");
            xw.WriteStartElement("ComponentStream", ns);
            xw.WriteAttributeString("component", "Device");
            xw.WriteAttributeString("name", "device");
            xw.WriteAttributeString("componentId", "dev");
            xw.WriteStartElement("Events", ns);
            int seq = 0;
            foreach (string line in lines)
            {
                int ind = line.IndexOf('=');
                if (line.Trim().StartsWith("#") || ind < 1)
                {
                    continue;
                }
                string name = line.Substring(0, ind).Trim();
                seq++;
                xw.WriteStartElement("Message", ns);
                xw.WriteAttributeString("dataItemId", name);
                xw.WriteAttributeString("name", name);
                xw.WriteAttributeString("timestamp", now);
                xw.WriteAttributeString("sequence", seq.ToString());
                xw.WriteString(line.Substring(ind + 1).Trim());
                xw.WriteEndElement();
            }
            xw.WriteEndDocument();
            xw.Flush();
            return ms.ToArray();
        }
    }
}
