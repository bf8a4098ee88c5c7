// Replacement for the MTConnectClient library (MTConnect agent client) used by
// 001_solvaZa/src/machine/MTConnectRead.cs: every cadenza ms it fetches
// GET http://<agent>/current, reads every data item of the MTConnectStreams answer and hands
// the caller's delegate one string per item: "timestamp|dataItemId|name|value".
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Xml;

namespace MTConnectClient
{
    public class MTConnectClient
    {
        private bool log = false;
        private int cadenza = 1000;
        private string url = "";
        private Delegate dataCon = null;
        private Thread thRead = null;
        private volatile bool end_thr = true;

        /// <param name="elog">true prints each fetch on the console</param>
        public MTConnectClient(bool elog)
        {
            log = elog;
        }

        /// <summary>
        /// Polling period in milliseconds.
        /// </summary>
        public void setCadenza(int ecadenza)
        {
            cadenza = ecadenza;
        }

        /// <summary>
        /// Starts polling the agent ("host:port", with or without "http://" and a path); edataCon
        /// is a delegate taking a List&lt;string&gt;.
        /// </summary>
        public void initialize(string agent, Delegate edataCon)
        {
            url = agent.Trim();
            if (!url.StartsWith("http://") && !url.StartsWith("https://"))
            {
                url = "http://" + url;
            }
            if (!url.EndsWith("/current"))
            {
                url = url.TrimEnd('/') + "/current";
            }
            dataCon = edataCon;
            thRead = new Thread(new ThreadStart(runRead));
            thRead.IsBackground = true;
            thRead.Name = "MTConnect client " + url;
            thRead.Start();
        }

        private void runRead()
        {
            while (end_thr)
            {
                try
                {
                    List<string> data = readCurrent();
                    if (log)
                    {
                        Console.WriteLine("MTConnect " + url + ": " + data.Count + " items");
                    }
                    dataCon.DynamicInvoke(data);
                }
                catch (Exception e)
                {
                    if (log)
                    {
                        Console.WriteLine("MTConnect " + url + ": " + e.Message);
                    }
                }
                for (int t = 0; t < cadenza && end_thr; t += 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// One request to /current: every element carrying a dataItemId attribute is a value.
        /// </summary>
        private List<string> readCurrent()
        {
            List<string> data = new List<string>();
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Timeout = 5000;
            req.Proxy = null;
            XmlDocument doc = new XmlDocument();
            using (WebResponse resp = req.GetResponse())
            using (Stream st = resp.GetResponseStream())
            {
                doc.Load(st);
            }
            foreach (XmlElement el in doc.GetElementsByTagName("*"))
            {
                string id = el.GetAttribute("dataItemId");
                if (id.Length > 0)
                {
                    data.Add(el.GetAttribute("timestamp") + "|" + id + "|" + el.GetAttribute("name") + "|" + el.InnerText.Trim());
                }
            }
            return data;
        }

        public void killer()
        {
            end_thr = false;
        }
    }
}
