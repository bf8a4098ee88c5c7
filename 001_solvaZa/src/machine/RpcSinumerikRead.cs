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
