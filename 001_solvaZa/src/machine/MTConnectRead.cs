using System;
using System.Net.Http;
using System.Collections.Generic;
using MTConnectClient;

namespace solvaZa.machine
{
    public class MTConnectRead
    {
        
        public MTConnectClient.MTConnectClient client = null;
        public delegate void DataMTConnect(List<String> data);
        private DataMTConnect dataCon = null;
        public connMachine.StructMTC structMTC = null;
        /// <summary>
        /// Link state read by getStatCon: 0 after data arrives, 1 once no data has arrived for 20 s
        /// (two reads of the client), 2 until either has happened.
        /// </summary>
        private int stateCon = 2;
        private DateTime lastData = DateTime.Now;

        public MTConnectRead()
        {
            dataCon = new DataMTConnect(EventDataMTConnect);
            
        }

        public void StartRead(connMachine.StructMTC estructMTC)
        {
            try
            {
                structMTC = estructMTC;
                client = new MTConnectClient.MTConnectClient(false);
                client.setCadenza(10000);
                client.initialize(structMTC.agentIP, dataCon);
                
            }
            catch (Exception )
            {
                return;
            }
        }

        /// <summary>
        /// Callback handed to the client; a null or empty list leaves the state and buffer
        /// untouched.
        /// </summary>
        public void EventDataMTConnect(List<String> data)
        {
            int i;
            
            if (data != null && data.Count > 0)
            {
                // Any non-empty batch marks the link healthy again, even after an offline
                // report.
                stateCon = 0;
                lastData = DateTime.Now;
                for (i = 0; i < data.Count; i++)
                {
                    structMTC.hbufMtc.WriteBuf(data[i]);
                }
            }
        }

        public int getStatCon()
        {
            // The client reads the agent every 10 s: the link is down once two reads brought nothing.
            if (DateTime.Now > lastData.AddMilliseconds(20000))
            {
                stateCon = 1;
            }
            return stateCon;
        }

     
    }
}
