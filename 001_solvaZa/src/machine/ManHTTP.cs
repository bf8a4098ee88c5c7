using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using solvaZa.machine.connMachine;
using solvaZa.objectTTS;
using solvaZa.objectTTS.DB;

namespace solvaZa.machine
{
    /// <summary>
    /// Machine reached as HTTP server: each poll GETs http://ipserver/uri plus the query the program
    /// builds (StrTTS.buildGet) and turns the answer into rows. A JSON object is one row of its
    /// properties, a JSON array one row for each element; any other text is one row of one field.
    /// </summary>
    public class ManHTTP
    {
        /// <summary>
        /// Characters of an URL that travel as %XX: each entry is the character followed by its code,
        /// e.g. " %20"
        /// </summary>
        public static string[] htmlCon = new string[0];
        private const string specialChr = " !\"#$%&'()*+,/:;<=>?@[\\]^`{|}~\r\n\t";
        private const int TIMEOUT = 10000;
        private int row = 1;
        private int stateCon = 2;
        private ConnMachine<HTTPparm> machconn = null;
        private Ttsman man = null;
        private List<string> fieldList = null;
        private HttpWebRequest request = null;

        /// <summary>
        /// Builder
        /// </summary>
        /// <param name="emachconn">connection of the machine</param>
        /// <param name="eman">main context</param>
        /// <param name="emachine">Machine that polls this manager (Machine passes itself)</param>
        public ManHTTP(ConnMachine<HTTPparm> emachconn, Ttsman eman, object emachine)
        {
            if (SignalState.isFlsecur())
            {
                machconn = emachconn;
                man = eman;
                initSpecial();
            }
            else SignalState.msgBox();
        }

        /// <summary>
        /// Build the table of the characters coded in an URL
        /// </summary>
        public static void initSpecial()
        {
            if (htmlCon.Length > 0) return;
            string[] tab = new string[specialChr.Length];
            for (int i = 0; i < specialChr.Length; i++)
            {
                tab[i] = specialChr[i] + "%" + ((int)specialChr[i]).ToString("X2");
            }
            htmlCon = tab;
        }

        /// <summary>
        /// Read the machine: GET of the configured uri
        /// </summary>
        /// <param name="field">names of the fields wanted, all when empty</param>
        /// <returns>ArrayList(ArrayList(FieldColumn)); empty when the read failed</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public ArrayList extractHTTP(List<string> field)
        {
            fieldList = field;
            ArrayList record = new ArrayList();
            string uri = machconn.conn.uri + man.strTTS.buildGet(machconn.type);
            string body = send("GET", uri, null);
            if (body == null) return record;
            JToken jt = null;
            try
            {
                jt = JToken.Parse(body);
            }
            catch (Exception) { }
            if (jt is JArray)
            {
                foreach (JToken el in (JArray)jt)
                {
                    addRow(record, el);
                }
            }
            else if (jt is JObject)
            {
                addRow(record, jt);
            }
            else if (body.Trim().Length > 0)
            {
                addRow(record, new JObject(new JProperty("HTTP", body.Trim())));
            }
            return record;
        }

        /// <summary>
        /// One row of the properties of a JSON object (a plain value becomes the field "HTTP")
        /// </summary>
        private void addRow(ArrayList record, JToken el)
        {
            ArrayList recordGrp = new ArrayList();
            if (!(el is JObject)) el = new JObject(new JProperty("HTTP", el));
            foreach (JProperty p in ((JObject)el).Properties())
            {
                if (fieldList != null && fieldList.Count > 0 && !fieldList.Contains(p.Name)) continue;
                FieldColumn fc = new FieldColumn();
                fc.nameField = p.Name;
                fc.objField = (p.Value is JValue) ? ((JValue)p.Value).Value?.ToString() : p.Value.ToString(Formatting.None);
                fc.row = row + "";
                recordGrp.Add(fc);
            }
            if (recordGrp.Count > 0)
            {
                record.Add(recordGrp);
                row++;
            }
        }

        /// <summary>
        /// State of the link: 0 last request answered, 1 failed, 2 not yet asked
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int stateHTTP()
        {
            return stateCon;
        }

        /// <summary>
        /// POST to the machine: a list of FieldColumn goes as a JSON object of name and value, any
        /// other object as its text
        /// </summary>
        /// <param name="url">uri of the request, the configured one when empty</param>
        /// <param name="outMach">data to send</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool putHTTP(string url, object outMach)
        {
            string data = "";
            if (outMach is List<FieldColumn>)
            {
                JObject jo = new JObject();
                foreach (FieldColumn fc in (List<FieldColumn>)outMach)
                {
                    jo[fc.nameField] = (fc.objField == null) ? null : JToken.FromObject(fc.objField);
                }
                data = jo.ToString(Formatting.None);
            }
            else if (outMach != null)
            {
                data = outMach.ToString();
            }
            if (url == null || url.Length == 0) url = machconn.conn.uri;
            return send("POST", url, data) != null;
        }

        /// <summary>
        /// Request to http://ipserver/uri; returns the body, null on failure
        /// </summary>
        private string send(string method, string uri, string data)
        {
            try
            {
                string url = machconn.conn.ipserver;
                if (!url.StartsWith("http://") && !url.StartsWith("https://")) url = "http://" + url;
                url = url.TrimEnd('/') + "/" + uri.TrimStart('/');
                request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method;
                request.Timeout = TIMEOUT;
                request.ReadWriteTimeout = TIMEOUT;
                // The program may give its own key; otherwise user and password go as basic auth.
                string encodAuth = "";
                if (machconn.conn.user.Length > 0)
                {
                    encodAuth = Convert.ToBase64String(Encoding.UTF8.GetBytes(machconn.conn.user + ":" + machconn.conn.passw));
                }
                string apiKey = man.strTTS.buildApiKey(encodAuth);
                if (apiKey != null && apiKey.Length > 0)
                {
                    request.Headers[HttpRequestHeader.Authorization] = apiKey;
                }
                else if (encodAuth.Length > 0)
                {
                    request.Headers[HttpRequestHeader.Authorization] = "Basic " + encodAuth;
                }
                if (data != null)
                {
                    byte[] buf = Encoding.UTF8.GetBytes(data);
                    request.ContentType = data.StartsWith("{") ? "application/json" : "text/plain";
                    request.ContentLength = buf.Length;
                    using (Stream st = request.GetRequestStream())
                    {
                        st.Write(buf, 0, buf.Length);
                    }
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    string body = reader.ReadToEnd();
                    stateCon = 0;
                    return body;
                }
            }
            catch (Exception)
            {
                stateCon = 1;
            }
            finally
            {
                request = null;
            }
            return null;
        }

        /// <summary>
        /// Kill: a request under way is dropped
        /// </summary>
        public void killer()
        {
            try
            {
                HttpWebRequest req = request;
                if (req != null) req.Abort();
            }
            catch (Exception) { }
        }
    }
}
