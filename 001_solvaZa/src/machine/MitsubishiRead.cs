/*
 * Starts a client that delivers data through the DataMit callback, and EventDataMit appends each
 * received string to structMit.responseMit. stateCon is 2 after construction, 1 after StartRead,
 * and 0 once any non-empty batch arrives.
 */
using solvaZa.machine.connMachine;
using clientMitsubishi;
using System;
using System.Collections.Generic;

namespace solvaZa.machine
{
	public partial class MitsubishiRead
	{
		public delegate void DataMit(List<String> data);

		private DataMit dataMit;
		private StructMit structMit;

		private int stateCon;

		public MitsubishiRead(StructMit eStructMit)
		{
			stateCon = 2;

			structMit = eStructMit;

			dataMit = new DataMit(EventDataMit);

			client = new Client();
			// typeMac must be numeric text, or Convert.ToInt32 throws and construction fails.
			int typeLib = Convert.ToInt32(structMit.typeMac);
			client.initialize(structMit.ipCN, structMit.ipLocal, typeLib, dataMit, true);
		}

		public void StartRead()
		{
			try
			{
				stateCon = 1;
				client.comEZComm = null;
			}
			catch (Exception) 
			{ }
				
		}

		public void EventDataMit(List<String> data)
		{
			if (data != null && data.Count > 0)
			{
				stateCon = 0;
				for (int i = 0; i < data.Count; i++)
				{
					structMit.responseMit.Add(data[i]);
				}
			}
		}

		public int getStatCon()
		{
			return stateCon;
		}
	}
}
