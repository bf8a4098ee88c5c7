using System.Runtime.CompilerServices;
using System.Threading;

namespace solvaZa.machine
{
    public class RpcSinumerikRead
    {
		int numReq = 0;
		public string response = "";
	
		public const int WAIT = 10000;
		public int exit = WAIT;
        private SINCOM.Machine m_Machine;
		private string[] responseRPC = null;
		private WorkerTimer timerRcp = null;
		private Thread thTimerRcp = null;

        public RpcSinumerikRead()
		{}

		/// <summary>
		/// Asks SinuCom for every variable of the request; the replies come through RxVARxH, and exit
		/// leaves WAIT with 0 once all arrived or -2 after the timer
		/// </summary>
		public void startRead(connMachine.StructRPC structRPC)
		{
			numReq = structRPC.requestRPC.Count;
			responseRPC = new string[numReq];
			for (int i = 0; i < numReq; i++) responseRPC[i] = "";
			response = "";
			exit = WAIT;
			if (m_Machine == null)
			{
				m_Machine = new SINCOM.Machine();
				m_Machine.RxVARxH += new SINCOM._IMachineEvents_RxVARxHEventHandler(RxVARxH);
			}
			// a timer still running from an earlier read would end this one
			try
			{
				if (thTimerRcp != null && thTimerRcp.IsAlive) thTimerRcp.Abort();
			}
			catch (System.Exception) { }
			timerRcp = new WorkerTimer(this);
			thTimerRcp = new Thread(new ThreadStart(timerRcp.runTimer));
			thTimerRcp.Name = "RPC timer " + structRPC.machineID;
			thTimerRcp.IsBackground = true;
			thTimerRcp.Start();
			try
			{
				for (int i = 0; i < numReq; i++)
				{
					m_Machine.RxVAR(i + 1, 0, structRPC.machineID, structRPC.requestRPC[i]);
				}
			}
			catch (System.Exception)
			{
				exit = -1;
			}
		}

		private class WorkerTimer
		{
			RpcSinumerikRead read = null;
			public WorkerTimer(RpcSinumerikRead eread)
			{
				read = eread;
			}
			
			/// <summary>
			/// Synchronized locks this WorkerTimer, so only one sleep runs per instance at a time.
			/// </summary>
			[MethodImpl(MethodImplOptions.Synchronized)]
			public void runTimer()
			{
				Thread.Sleep(20000);
				// After 20 s the wait is forced to end with -2, whatever reply has arrived.
				read.exit = -2;
			}
		}
        
        //codice aggiunto per il supporto ai 3 nuovi parametri della unica variabile di ritorno
        //in questo modo viene gestita anche una querz in cui si richiedono piu variabili
        private void RxVARxH(int OrderNum, int VarMode, string VarSet, string VarDescr, string VarData)
        {
			// Replies are numbered from 1; an order number beyond numReq is ignored.
			if (OrderNum < numReq+1)
			{
				responseRPC[OrderNum-1] = VarData;
				response="";
				for (int i=0; i < numReq; i++)
				{
					if (responseRPC[i].Length > 0 )
						response+= responseRPC[i];
					else
					{
						response="";
						break;
					}
				}
				if (response.Length >0)
				exit=0;
			}
          
            return;
        }

    }
}
