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
        /// Link state read by getStatCon: 0 after data arrives, 1 from the check after the buffer
        /// is found empty, 2 until either has happened.
        /// </summary>
        private int stateCon = 2;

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
                // Any non-empty batch marks the link healthy again, even after an empty-buffer
                // report.
                stateCon = 0;
                for (i = 0; i < data.Count; i++)
                {
                    structMTC.hbufMtc.WriteBuf(data[i]);
                }
            }
        }

        public int getStatCon()
        {
            // Requires StartRead to have set structMTC; the state stands for this check (extractMTC
            // has just drained the buffer), and an empty buffer makes the next check report 1
            // unless new data arrives before it.
            int state = stateCon;
            if (structMTC.hbufMtc.isEmpty())
            {
                stateCon = 1;
            }
            return state;
        }

     
    }
}
