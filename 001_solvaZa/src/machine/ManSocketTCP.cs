/*
 * Keeps a TCP client connection open and buffers the records it receives. A background Worker
 * polls the socket under objLock and queues each non-empty trimmed reply in hbufSock.
 * extractSocket takes at most one queued record per call, adds an ENDSOCKET row and passes both
 * through util.manParmMachine with the previous snapshot in recordDBpre. The socket reports
 * connects and disconnects through conSock, which sets the state stateSocket returns. killer stops
 * both the polling loop and the socket.
 */
using solvaZa.machine.connMachine;
using solvaZa.objectTTS.DB;
using solvaZa.objectTTS.Util;
using solvaZa.socketIP;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading;

namespace solvaZa.machine
{
	public class ManSocketTCP
	{
		public String ipSocket = "";
		public int portSocket = 0;
		public String typeSocket = "";

		public Collection<Object> buFSock = null;
		public HandBuf<Object> hbufSock = null;

		/// <summary>
		/// stateSock is 2 until the first conSock callback, then 0 while connected and 1 after a
		/// disconnect.
		/// </summary>
		private int stateSock;

		private Object objLock = new Object();

		public String localIP = "";

		private int row;
		private SystemLog logSys;
		private Boolean isLog = false;

		private Boolean variation = false;
		private Boolean jsConv = false;

		private Boolean flLog;
		private String recordLog;

		private ConnMachine<SocketTCPparm> machconn;

		private SocketTCP<ManSocketTCP> socketTCP = null;
		private Thread thManSockC;

		private Utility util = null;
		private Ttsman manObj = null;

		private ArrayList recordDBpre = null;

		private Worker wrManSock = null;
		private Boolean end_thr = true;

		public ManSocketTCP(ConnMachine<SocketTCPparm> emachconn, SystemLog elogSys, Ttsman man)
		{
			machconn = emachconn;
			manObj = man;

			logSys = elogSys;
			flLog = machconn.conn.log.Equals("1");

			util = new Utility();
			recordDBpre = new ArrayList();

			// get ip and port
			ipSocket = machconn.conn.ipSocket;
			String[] split1 = ipSocket.Split(':');
			ipSocket = split1[0];
			portSocket = Convert.ToInt32(split1[1]);

			// get loacalIP
			localIP = machconn.conn.localIP;
			if (localIP.IndexOf("AUTO") != -1)
			{
				localIP = "";
			}

			stateSock = 2;
			row = 0;

			buFSock = new Collection<Object>();
			hbufSock = new HandBuf<Object>(buFSock);

			// set and init TCP socket
			socketTCP = new SocketTCP<ManSocketTCP>();
			socketTCP.setExLocalHost(localIP);
			socketTCP.setStepCon(2000);
			// Passing this makes the socket report each connect and disconnect to conSock, which
			// it calls by reflection.
			socketTCP.initialize(ipSocket, portSocket, "clientTCP", this);

			wrManSock = new Worker(this);
			thManSockC = new Thread(new ThreadStart(wrManSock.runMSK));
			thManSockC.Name = "Lettura Socket " + machconn.type;
			thManSockC.Start();
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public ArrayList extractSocket(List<String> field)
		{
			ArrayList parmMachine = new ArrayList();
			List<FieldColumn> manMach = new List<FieldColumn>();

			// objLock is shared with Worker.runMSK, so a record is not taken from the buffer while
			// a socket read is being queued.
			lock (objLock)
			{
				FieldColumn fieldColSock = null;

				// At most one record is taken per call, and any others wait for later calls.
				if (!hbufSock.isEmpty())
				{
					fieldColSock = new FieldColumn();
					fieldColSock.nameField = "RECORDSOCKET";
					fieldColSock.objField = ((String)hbufSock.ReadBuf());
					fieldColSock.row = row + "";
					manMach.Add(fieldColSock);
				}
				// row advances even when no record was taken. For example, starting at 4, the
				// record gets "4", ENDSOCKET gets "5" and the next call starts at 6.
				row++;

				FieldColumn fieldCol = new FieldColumn();
				fieldCol.nameField = "ENDSOCKET";
				fieldCol.objField = "ENDSOCKET";
				fieldCol.row = row + "";
				row++;

				manMach.Add(fieldCol);

				parmMachine.Add(manMach);
			}

			// out
			ArrayList[] tabRec = util.manParmMachine(parmMachine, recordDBpre, variation, jsConv, "OPCUAJS", row);
			parmMachine = tabRec[0];
			recordDBpre = tabRec[1];

			return parmMachine;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public Boolean putSocket(String rec)
		{
			try
			{
				socketTCP.txSocket(rec);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void conSock(String name, Boolean conn)
		{
			try
			{
				if (conn)
				{
					// Only callbacks whose name contains the "clientTCP" given to initialize
					// change the state.
					if (name.IndexOf("clientTCP") != -1)
					{
						stateSock = 0;
					}
				}
				else
				{
					if (name.IndexOf("clientTCP") != -1)
					{
						stateSock = 1;
					}
				}
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Not synchronized. With a one-element array, variation is already set when the index
		/// error makes this return false.
		/// </summary>
		public Boolean setSocket(Boolean[] parm)
		{
			try
			{
				variation = parm[0];
				jsConv = parm[1];
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public int stateSocket()
		{
			try
			{
				return stateSock;
			}
			catch (Exception)
			{
				return 2;
			}
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void killer()
		{
			try
			{
				// The Worker checks end_thr after each pass, so it stops within about one poll
				// after this.
				end_thr = false;
				socketTCP.killer();
			}
			catch (Exception) { }
		}

		public class Worker
		{
			private ManSocketTCP manSock = null;
			public Worker(ManSocketTCP manSock)
			{
				this.manSock = manSock;
			}

			/// <summary>
			/// Synchronized locks the Worker, not ManSocketTCP, so polling does not block the
			/// synchronized methods; it shares only objLock with extractSocket.
			/// </summary>
			[MethodImpl(MethodImplOptions.Synchronized)]
			public void runMSK()
			{
				do
				{
					try
					{
						lock (manSock.objLock)
						{
							// Replies that are empty after trimming are not queued. Any exception
							// is swallowed, so the loop keeps polling.
							String dato = manSock.socketTCP.getSocket().Trim();
							if (dato.Length > 0)
							{
								manSock.hbufSock.WriteBuf(dato);
							}
						}
					}
					catch (Exception) { }
					// Polls every 10 ms until killer clears end_thr.
					Thread.Sleep(10);
				} while (manSock.end_thr);
			}
		}
	}
}
