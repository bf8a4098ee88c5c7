using System;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Threading;

using System.Runtime.CompilerServices;

using solvaZa.objectTTS;

namespace solvaZa.socketIP
{	
	/// <summary>
	/// metodi:
	/// bool initialize(int eportServer, string ename, EV xevent)
	/// void killer()
	/// 
	/// <param name="eportServer">
	/// porta di ascolto del server
	/// </param>
	/// <param name="ename">
	/// nome del server tcp
	/// </param>
	/// 
	/// </summary>
	public class ServerTCP<EV>
	{
		//************************** 
		//* public
		//**************************
		public EV exEvent;

		//************************** 
		//* private
		//**************************
		private IPEndPoint localEndPoint;	// server end_point
		
		private int portServer = 0;		// porta server
		private string name = "";       // nome server
		private bool endthr = false;
		private int stateTCP = 2; 		// stato su tcp 0=Conn, 1=close 2=nothing
		
		private UtilitySock utilSock = null;
		
		private ArrayList listSession = null;		// Lista socket
		
		private Socket socketServer = null;			// Socket per ESC
		
		private string exLocalHost = "";   // stringa host esterno
		//************************** 
		//* thread
		//**************************
				
		// TCP Connect
		private WorkerConnect conServer = null;
		private Thread thConServer = null;
		
		// TCP Session Timer
		private WorkerTimer timerServer = null;
		private Thread thTimerServer = null;
								
		/// <summary>
		/// class constructor
		/// </summary>
		public ServerTCP()
		{			
			listSession = ArrayList.Synchronized(new ArrayList());			
			utilSock = new UtilitySock();
		}
		
		//************************** 
		//* methods
		//**************************
		
		/// <summary>
		/// initialize thread a configuration
		/// </summary>
		public bool initialize(int eportServer, string ename, EV xevent) 
		{
			portServer = eportServer;
			name = ename;
			exEvent = xevent;
			endthr = true;

			// Without the security flag no threads start and the method returns false.
			if (SignalState.isFlsecur() == true) 
			{
				try
				{
					// ATTENZIONE Binding to SOCKET ESTERNAL or INTERNAL
					if (exLocalHost.Equals("127.0.0.1") || exLocalHost.ToUpper().Equals("LOCALHOST"))
					{
						localEndPoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), portServer);	
					}
					else
					{
						localEndPoint = new IPEndPoint(utilSock.getLocalAd(exLocalHost), portServer);	
					}
			
					// The WorkerConnect constructor creates and binds the socket, so bind has
					// happened before the accept thread starts. A failed bind (port in use)
					// closes the socket and comes to the catch below: no thread starts and
					// false is returned.
					conServer = new WorkerConnect(this);
					thConServer = new Thread(new ThreadStart(conServer.runConnect));
					thConServer.Name = portServer.ToString() + " " + name;
					thConServer.Start();
					
					timerServer = new WorkerTimer(this);
					thTimerServer = new Thread(new ThreadStart(timerServer.runTimer));
					thTimerServer.Name = "Socket Timer " + name;
					thTimerServer.Start();
					
					return true;
				}
				catch(Exception )
				{
				}

			} else {
				
				SignalState.msgBox();
				
			}

			return false;
		}

		/// <summary>
		/// Kill thread server and close socket listen
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void killer()
		{
			// Chiusura dei socket delle Session
			try
			{
				// vado a prendere tutte le Session aperte
				int listCnt = listSession.Count;
				// Stops the sessions before closing the listener; errors are swallowed so that
				// shutdown still goes on.
				for(int m=0;m<listCnt;m++)
				{
					SessionServer<EV> sessionServer = (SessionServer<EV>)listSession[m];						
					sessionServer.killer();
				}
			}
			catch(Exception )
			{
			}
					
			// Chiusura thread TCP e socket ascolto
			stateTCP = 1;
			// Closing the listener makes a blocking Accept throw, which lets the accept loop see
			// endthr as false.
			skTcpClose();
			
			// stateTCP is set to 1 before endthr is cleared.
			endthr = false;
		}

		
		/// <summary>
		/// close socket listen
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void skTcpClose()
		{
			if(socketServer != null)
			{
				socketServer.Close();
			}
			
			socketServer = null;
		}
		
		/// <summary>
		/// set local host ip
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void setExLocalHost(string exLocalHost)
		{
			this.exLocalHost = exLocalHost;
		}
		
		/// <summary>
		/// get Port Server
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public int getPortServer()
		{
			return portServer;
		}
		
		/// <summary>
		/// get state Server
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public int getState()
		{
			return stateTCP;
		}
		
		
		/// <summary>
		/// get name Server
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public string getName()
		{
			return name;
		}

		/// <summary>
		/// get local End Point
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public IPEndPoint getLocalEndPoint()
		{
			return localEndPoint;
		}
				
		/// <summary>
		/// thread worker connection
		/// </summary>
		private class WorkerConnect
		{
			private AddressFamily addressFamily;
			private SocketType socketType;
			private ProtocolType protocolType; 
			private ServerTCP<EV> serverTCP;
			
			public WorkerConnect(ServerTCP<EV> serverTCP)
			{
				this.serverTCP = serverTCP;
				addressFamily = AddressFamily.InterNetwork;
				socketType = SocketType.Stream;
				protocolType = ProtocolType.Tcp;
				
				// Create Socket TCP			
				serverTCP.socketServer = new Socket(addressFamily, socketType, protocolType);
				
				// Bind a local endpoint
				try
				{		
					serverTCP.socketServer.Bind(serverTCP.localEndPoint);
				}
				catch(Exception )
				{
					serverTCP.skTcpClose();
					throw;
				}
			}
			
			[MethodImpl(MethodImplOptions.Synchronized)]
			public void runConnect()
			{	
				// do while thread
				do
				{				
					try
					{
						if(serverTCP.socketServer.IsBound)
						{
							serverTCP.stateTCP = 0;	
							// Listen is called again on every pass; the backlog is 100.
							serverTCP.socketServer.Listen(100);
	
							Socket socket = null;
							
							if((socket = serverTCP.socketServer.Accept()) != null) {
								
								// creo la session TCP CONNESSA
								SessionServer<EV> sessionServer = new SessionServer<EV>(serverTCP, socket);
								// listSession is shared with the timer thread: its wrapper locks
								// each Add and RemoveAt.
								serverTCP.listSession.Add(sessionServer);
							}
						}
					}
					catch(Exception )
					{
						// An accept failure, including the one that follows killer, sets state 1.
						serverTCP.stateTCP = 1;
					}	
					
					Thread.Sleep(10);
				}
				while(serverTCP.endthr);
			}			
		}

		/// <summary>
		/// thread worker timer session delete socket no connect
		/// </summary>
		private class WorkerTimer
		{
			private ServerTCP<EV> serverTCP;
			
			public WorkerTimer(ServerTCP<EV> serverTCP)
			{
				this.serverTCP = serverTCP;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			public void runTimer() {
				// do while thread
				do
				{
					try
					{
						int listCnt = serverTCP.listSession.Count;
						for(int m=0;m<listCnt;m++)
						{
							
							SessionServer<EV> sessionServer = (SessionServer<EV>)serverTCP.listSession[m];						

							Socket client = sessionServer.getSocketTcp();
							
							// A session with no socket or a disconnected one is stopped and
							// removed.
							if(client == null || !client.Connected)
							{
								// chiusura dei thread della session e del suo socket
								sessionServer.killer();
								
								// rimozione dei session server TCP
								serverTCP.listSession.RemoveAt(m);
								listCnt = serverTCP.listSession.Count;
								// The scan restarts from index 0 after a removal, so the loop's
								// m++ then skips index 0 until the next one-second pass.
								m=0;
							}
						}
					}
					catch(Exception )
					{
					}	
					
					Thread.Sleep(1000);
				}
				while(serverTCP.endthr);
			}
		}
	}
}
