/*
 * Runs a small FTP server: a control listener on port 21, one HandleSTORE per control session, and
 * three polling threads over the shared listSTORE. WorkerQue passes control lines to cntlAnalizer
 * and data-socket text to dataAnalizer. WorkerHand sends what HandleSTORE produces over the data
 * socket and moves drained transfers to their close state. WorkerTimer removes dead sessions and,
 * through cntlReplies, sends each transfer's final reply. Transfers step through the numeric
 * states below, moved by connectDATA, the conSock callbacks, WorkerHand and cntlReplies. Logins
 * are checked against user, password and class triples read from upHandle by reflection, and
 * logged-in session ids are kept in loggedIn.
 */
using System;
using System.Collections;
using solvaZa.socketIP;
using System.Net.Sockets;
using System.Collections.Generic;
using solvaZa.objectTTS;
using System.Runtime.CompilerServices;

namespace solvaZa.manFTP
{
public class FTPServer
{
	/// <summary>
	/// Function states kept in HandleSTORE; for each of list, get and put there are request, start,
	/// close, stop, wait and error codes. The shown code moves a listing from getList to
	/// startGetList on data connect, from waitGetList to closeGetList once drained, from
	/// closeGetList to stopGetList on disconnect, and back to wait after the 250 reply.
	/// </summary>
	public const int wait = 0;
	//
	public const int getList = 1;
	public const int startGetList = 2;
	public const int closeGetList = 3;
	public const int stopGetList = 4;
	public const int waitGetList = 5;
	public const int errGetList = 6;
	//
	public const int getFile = 7;
	public const int startGetFile = 8;
	public const int closeGetFile = 9;
	public const int stopGetFile = 10;
	public const int waitGetFile = 11;
	public const int errGetFile = 12;
	//
	public const int putFile = 13;
	public const int startPutFile = 14;
	public const int closePutFile = 15;
	public const int stopPutFile = 16;
	public const int waitPutFile = 17;
	public const int errPutFile = 18;
	//
	private const int timeSess = 1200;
	private const int timeData = 500;
	public const int timeDataSlow = 20000;
	private ArrayList upHandle;
	private ArrayList listHandle;
	/// <summary>
	/// Scratch field reused by the constructor for each loaded entry.
	/// </summary>
	private HadleUp handleUp;
	private char[] crlf = new char[] {'\r', '\n'};
	private bool endthr = false;
	private UtilitySock utilSock = null;
	public SnifferIP sniffer = null;
	private ServerTCP<FTPServer> serverCNTL = null;
	private ArrayList listSTORE = null;
	private WorkerQue readQue = null;
	private System.Threading.Thread thReadQue = null;
	private WorkerHand readHand = null;
	private System.Threading.Thread thReadHand = null;
	private WorkerTimer timerServer = null;
	private System.Threading.Thread thTimerServer = null;
	private string localIP = "";
	/// <summary>
	/// Last assigned session id; conSockServer increments it before use, so ids start at 1 and also
	/// name the data client "clientDATA&lt;id&gt;".
	/// </summary>
	private ulong handlID = 0;
	/// <summary>
	/// Ids of sessions whose last PASS matched; read and written only under lock(loggedIn), since
	/// cntlAnalizer and WorkerTimer run on different threads.
	/// </summary>
	private HashSet<ulong> loggedIn = new HashSet<ulong>();
	
	public FTPServer(ArrayList upHandle, string localIP)
	{
		this.upHandle = upHandle;
		this.localIP = localIP;
		utilSock = new UtilitySock();
		listHandle = new ArrayList();
		if(SignalState.isFlsecur())
		{
			try
			{
				// Each entry yields its first three public properties, read by index as class
				// Type, user name and password; any exception ends the loading and keeps the
				// entries already added.
				for (int i = 0; i < upHandle.Capacity; i++)
				{
					handleUp = new HadleUp();
					Object upItem = upHandle[i];
					Type typeUp = upItem.GetType();
					System.Reflection.PropertyInfo[] typeAttr = typeUp.GetProperties();
						handleUp.handClass = (Type) typeAttr[0].GetValue(upItem, null);
						handleUp.handUser = (string) typeAttr[1].GetValue(upItem, null);
						handleUp.handPass = (string) typeAttr[2].GetValue(upItem, null);
						listHandle.Add(handleUp);
				}
			}
			catch (System.Exception e)
			{
			}

			endthr = true;
			// condivisa dal thread di accept e dal timer: il wrapper blocca ogni Add e RemoveAt
			listSTORE = ArrayList.Synchronized(new ArrayList());
			sniffer = new SnifferIP(utilSock.getLocalAd(localIP), "Sniffer_FTPServer");
			serverCNTL = new ServerTCP<FTPServer>();
			serverCNTL.setExLocalHost(localIP);
			// The constructor blocks here, retrying every 10 seconds until the listener on port 21
			// initializes; the worker threads start only afterwards.
			while(!serverCNTL.initialize(21, "serverCNTL", this))
			{
				System.Threading.Thread.Sleep(10000);
			}
			readQue = new WorkerQue(this);
			thReadQue = new System.Threading.Thread(readQue.runRead);
			thReadQue.Name = "FTP_Server read Socket";
			thReadQue.Start();
			readHand = new WorkerHand(this);
			thReadHand = new System.Threading.Thread(readHand.runRead);
			thReadHand.Name = "FTP_Server read Handle";
			thReadHand.Start();
			timerServer = new WorkerTimer(this);
			thTimerServer = new System.Threading.Thread(timerServer.runTimer);
			thTimerServer.Name = "FTP_Server HandleSTORE timer";
			thTimerServer.Start();
		}
		else
		{
			solvaZa.objectTTS.SignalState.msgBox();
		}
	}
	private class HadleUp
	{
		public Type handClass;
		public string handUser;
		public string handPass;
	}

	/// <summary>Legge socket e handle
	/// </summary>
	private class WorkerQue
	{
		private FTPServer serverFTP;
		public WorkerQue(FTPServer serverFTP)
		{
			this.serverFTP = serverFTP;
		}
		/// <summary>
		/// Polls every session about once per millisecond. The control read and the data read sit
		/// in separate try blocks, so a missing data client, the usual case between transfers, does
		/// not stop the control line from being handled. Only non-empty reads are passed on, and
		/// each data record restarts the data socket's timeout with timeData.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void runRead()
		{
			do
			{
				try
				{
					// numero handle FTP attivi
					int iCountSTORE = serverFTP.listSTORE.Count;
					// per ogni handle FTP
					for (int jCountSTORE = 0; jCountSTORE < iCountSTORE; jCountSTORE++)
					{
						HandleSTORE handleSTORE = (HandleSTORE) serverFTP.listSTORE[jCountSTORE];
						// legge socket di comando
						try
						{
							SessionServer<FTPServer> sesCTRL = handleSTORE.getSesCNTL();
							string cntlRecord = sesCTRL.getSocket();
							if (cntlRecord.Length > 0) serverFTP.cntlAnalizer(handleSTORE, cntlRecord);
						}
						catch (System.Exception e)
						{
						}
						// legge socket dati
						try
						{
							SocketTCP<FTPServer> clientTCP = handleSTORE.getClientDATA();
							string dataRecord = clientTCP.getSocket();
							if (dataRecord.Length > 0)
							{ 
								serverFTP.dataAnalizer(handleSTORE, clientTCP, dataRecord);
								clientTCP.startTimeout(timeData);
							}
						}
						catch (System.Exception e)
						{
						}
					}
				}
				catch (System.Exception e)
				{
				}
				System.Threading.Thread.Sleep(1);
			}
			while(serverFTP.endthr);
		}
	}
	
	/// <summary>Legge handle
	/// </summary>
	private class WorkerHand
	{
		private FTPServer serverFTP;
		public WorkerHand(FTPServer serverFTP)
		{
			this.serverFTP = serverFTP;
		}
		/// <summary>
		/// Sends each session's pending output: every non-empty getHandle chunk goes out as text
		/// under TYPE A, otherwise converted by asciTobyte and sent with txTCPHex, and each chunk
		/// restarts the slow timeout. Then the wait states are checked: once the handle is empty,
		/// waitGetList and waitGetFile turn into their close state and the data timeout is set to
		/// 3, and the later disconnect reaches conSock, which moves close to stop; waitPutFile
		/// becomes closePutFile once both the data socket and the handle are empty.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void runRead()
		{
			do
			{
				try
				{
					// numero handle FTP attivi
					int iCountSTORE = serverFTP.listSTORE.Count;
					// per ogni handle FTP
					for (int jCountSTORE = 0; jCountSTORE < iCountSTORE; jCountSTORE++)
					{
						HandleSTORE handleSTORE = (HandleSTORE) serverFTP.listSTORE[jCountSTORE];
						// legge socket dati
						SocketTCP<FTPServer> clientTCP = null;
						try
						{
							clientTCP = handleSTORE.getClientDATA();
						}
						catch (System.Exception e)
						{
						}
						string dataRecord = "";
						while((dataRecord = handleSTORE.getHandle()).Length > 0 && clientTCP != null)
						{
							if (handleSTORE.getTypeFile().Equals("A"))
							{
								clientTCP.txSocket(dataRecord);
							}
							else
							{
								byte[] datiByte = serverFTP.utilSock.asciTobyte(dataRecord);
								clientTCP.txTCPHex(datiByte);
							}
							clientTCP.startTimeout(timeDataSlow);
						}
						// risposta comandi
						switch (handleSTORE.getFunctionDATA())
						{
							case waitGetList:
								if (handleSTORE.isEmptyHandle())
								{
									handleSTORE.setFunctionDATA(closeGetList, "", "", false);
									clientTCP.startTimeout(3);
								}
								break;
							case waitGetFile:
								if (handleSTORE.isEmptyHandle())
								{
									handleSTORE.setFunctionDATA(closeGetFile, "", "", false);
									clientTCP.startTimeout(3);
								}
								break;
							case waitPutFile:
                                if (handleSTORE.getClientDATA().isEmpty() && handleSTORE.isEmpty())
                                {
								    handleSTORE.setFunctionDATA(FTPServer.closePutFile, "", "", false);
                                }
                                break;
						}
					}
				}
				catch (System.Exception e)
				{
				}
				System.Threading.Thread.Sleep(1);
			}
			while(serverFTP.endthr);
		}
	}

	private class WorkerTimer
	{
		private FTPServer serverFTP;
		public WorkerTimer(FTPServer serverFTP)
		{
			this.serverFTP = serverFTP;
		}
		/// <summary>
		/// Every 10 ms: with no sessions it clears the sniffer buffer; otherwise a null control
		/// socket means the session is gone, so its data client, login mark and HandleSTORE are
		/// closed and the entry leaves listSTORE, while a live session goes to cntlReplies to send
		/// any finished transfer's reply.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void runTimer()
		{
			do
			{
				try
				{
					// numero canali Sessioni attivi
					int iCountSTORE = serverFTP.listSTORE.Count;

					// se non ci sono session ripulisce il buffer del sictionery
					if (iCountSTORE == 0)
					{
						serverFTP.sniffer.getHandBuFSocket().ClearBuf();
					}

					// legge Session
					for (int jCountSTORE = 0; jCountSTORE < iCountSTORE; jCountSTORE++)
					{
						HandleSTORE handleSTORE = (HandleSTORE) serverFTP.listSTORE[jCountSTORE];
						SocketTCP<FTPServer> clientDATA = null;
						try
						{
							clientDATA = handleSTORE.getClientDATA();
						}
						catch (System.Exception e)
						{
						}
						SessionServer<FTPServer> sesCTRL = null;
						try
						{
							sesCTRL = handleSTORE.getSesCNTL();
							System.Net.Sockets.Socket client = sesCTRL.getSocketTcp();
							// se client non esiste lo completa, se su client ci sono ancora operazioni le completa
							// se non ci sono operazioni le cancella
							if (client == null)
							{
								if (clientDATA != null) clientDATA.killer();
								serverFTP.setLogged(handleSTORE, false);
								handleSTORE.killer();
								serverFTP.listSTORE.RemoveAt(jCountSTORE);
								// After a removal the count is re-read and the index reset,
								// because the later entries have shifted down by one.
								iCountSTORE = serverFTP.listSTORE.Count;
								jCountSTORE = 0;
							}
							else
							{
								serverFTP.cntlReplies(handleSTORE, sesCTRL, clientDATA);
							}
						}
						catch (System.Exception e)
						{
						}
					}
				}
				catch (System.Exception e)
				{
				}
				System.Threading.Thread.Sleep(10);
			}
			while(serverFTP.endthr);
		}
	}

	private bool isLogged(HandleSTORE handleSTORE)
	{
		lock (loggedIn)
		{
			return loggedIn.Contains(handleSTORE.getHandID());
		}
	}
	/// <summary>
	/// Adds or removes the session id: USER and a failed PASS clear it, a matching PASS sets it,
	/// and WorkerTimer clears it when the session is removed.
	/// </summary>
	private void setLogged(HandleSTORE handleSTORE, bool logged)
	{
		lock (loggedIn)
		{
			if (logged) loggedIn.Add(handleSTORE.getHandID());
			else loggedIn.Remove(handleSTORE.getHandID());
		}
	}
	/// <summary>
	/// Handles one control line; branches are tested in order and prefixes are case-sensitive. The
	/// login gate comes before CWD, LIST, NLST, RETR, STOR and DELE, so those run only for a
	/// logged-in session, while USER, PASS, QUIT, ABOR, PORT and TYPE are taken without login.
	/// Unknown commands get 502; if an exception is thrown, nothing is sent.
	/// </summary>
	private void cntlAnalizer(HandleSTORE handleSTORE, string record)
	{
		SessionServer<FTPServer> sesCTRL = null;
		try
		{
			sesCTRL = handleSTORE.getSesCNTL();
			if (record.StartsWith("USER "))
			{
				// il nome utente resta nella sessione fino al suo PASS
				handleSTORE.setUserFTP(record.Substring(5).TrimEnd(crlf).Trim());
				setLogged(handleSTORE, false);
				sesCTRL.txSocket("331 Password required\r\n");
			}
			else if (record.StartsWith("PASS "))
			{
				string passFTP = record.Substring(5).TrimEnd(crlf).Trim();
				bool pOk = false;
				// The name stored by USER and the given password must both equal one loaded entry;
				// the first match decides, through setclUpHandle, which class serves the session.
				for (int i = 0; i < listHandle.Count; i++)
				{
					HadleUp pHand = (HadleUp)listHandle[i];
					if(String.Equals(handleSTORE.getUserFTP(), pHand.handUser) && passFTP.Equals(pHand.handPass))
					{
						handleSTORE.setclUpHandle(pHand.handClass);
						setLogged(handleSTORE, true);
						sesCTRL.txSocket("230 User logged in\r\n");
						pOk = true;
						break;
					}
				}
				if(!pOk)
				{
					setLogged(handleSTORE, false);
					sesCTRL.txSocket("530 Invalid login\r\n");
				}
			}
			else if (record.StartsWith("QUIT") || record.StartsWith("BYE"))
			{
				sesCTRL.txSocket("221 QUIT subcommand received\r\n");
				// The connection is not closed here; only the session timeout is restarted with 4.
				sesCTRL.startTimeout(4);
			}
			else if (record.StartsWith("ABOR"))
			{
				sesCTRL.txSocket("221 ABORT subcommand received\r\n");
				handleSTORE.killer();
			}
			else if (!isLogged(handleSTORE) &&
				(record.StartsWith("CWD") || record.StartsWith("LIST") || record.StartsWith("NLST") ||
				 record.StartsWith("RETR ") || record.StartsWith("STOR ") || record.StartsWith("DELE ")))
			{
				sesCTRL.txSocket("530 Not logged in\r\n");
			}
			else if (record.StartsWith("PORT "))
			{
				string strIPPort = record.Substring(5).TrimEnd(crlf).Trim().Replace(',', '.');
				int p1 = 0;
				int p2 = 0;
				int sx = 0;
				string[] vt = new string[6];
				// After the last dot IndexOf returns -1 and the rest of the string fills the
				// current slot; at most six fields are taken.
				while (p1 < strIPPort.Length && sx < 6)
				{
					if ((p1 = strIPPort.IndexOf(".", p1)) != -1)
					{
						vt[sx] = strIPPort.Substring(p2, p1 - p2);
						sx++;
						p1++;
						p2 = p1;
					}
					else
					{
						vt[sx] = strIPPort.Substring(p2);
						break;
					}
				}
				string cleintIP = vt[0] + "." + vt[1] + "." + vt[2] + "." + vt[3];
				// la connessione dati va solo all'indirizzo del client di controllo (niente FTP bounce)
				if(vt.Length == 6 && cleintIP.Equals(sesCTRL.getRemoteIP()))
				{
					handleSTORE.setClientIP(cleintIP);
					int clientPort = System.Convert.ToInt32(vt[4]) * 256 + System.Convert.ToInt32(vt[5]);
					handleSTORE.setClientPort(clientPort);
					sesCTRL.txSocket("200 PORT subcommand request successful\r\n");
				}
				else
				{
					sesCTRL.txSocket("500 Unricognized command\r\n");
				}
			}
			else if (record.StartsWith("CWD"))
			{
				// CWD with no argument stores an empty directory, which connectDATA treats as the
				// disk root; the directory is stored as given, with no check that it exists.
				string dirInDir = "";
				string leftovers = record.Substring(4).TrimEnd(crlf).Trim();
				if (leftovers.Length > 0)
				{
					dirInDir = leftovers;
				}
				handleSTORE.setCurDir(dirInDir);
				sesCTRL.txSocket("200 command Ok\r\n");
			}
			else if (record.StartsWith("LIST") || record.StartsWith("NLST"))
			{
				// Both verbs take the text after their four letters, and isFull is true only for
				// LIST; the 125 reply goes out before connectDATA starts the connection to the
				// PORT address.
				string leftovers = record.Substring(4).TrimEnd(crlf).Trim();
				sesCTRL.txSocket("125 List started\r\n");
				connectDATA(handleSTORE, getList, leftovers, record.StartsWith("LIST"));
			}
			else if (record.StartsWith("RETR "))
			{
				string leftovers = record.Substring(5).TrimEnd(crlf).Trim();
				sesCTRL.txSocket("125 Get started\r\n");
				connectDATA(handleSTORE, getFile, leftovers, true);
			}
			else if (record.StartsWith("STOR "))
			{
				string leftovers = record.Substring(5).TrimEnd(crlf).Trim();
				sesCTRL.txSocket("125 Put started\r\n");
				connectDATA(handleSTORE, putFile, leftovers, true);
			}
			else if (record.StartsWith("TYPE "))
			{
				// Any argument is stored; only "A" selects text mode in the data paths, and every
				// other value is sent as bytes.
				string leftovers = record.Substring(5).TrimEnd(crlf).Trim();
				handleSTORE.setTypeFile(leftovers);
				sesCTRL.txSocket("200 command Ok\r\n");
			}
			else if (record.StartsWith("DELE "))
			{
				string leftovers = record.Substring(5).TrimEnd(crlf).Trim();
				// The result of requestDELE alone chooses between the 250 and 550 replies.
				bool esito = handleSTORE.requestDELE(leftovers);
				if (esito)
				{
					sesCTRL.txSocket("250 command Ok\r\n");
				}
				else
				{
					sesCTRL.txSocket("550 Requested action not taken. File unavailable\r\n");
				}
			}
			else
			{
				sesCTRL.txSocket("502 Unimplemented\r\n");
			}
		}
		catch (System.Exception e)
		{
		}
	}
	/// <summary>
	/// Opens the active-mode data connection for one transfer. It restarts the session timeout and
	/// creates a client bound to local port 20 that connects once to the address and port stored by
	/// PORT. The client is named "clientDATA&lt;id&gt;" so conSock can find the session again, and
	/// hex mode is on unless TYPE is A.
	/// </summary>
	private void connectDATA(HandleSTORE handleSTORE, int request, string pathFile, bool isFull)
	{
		handleSTORE.getSesCNTL().startTimeout(timeSess);
		SocketTCP<FTPServer> client = new SocketTCP<FTPServer>();
		client.setHexData(!handleSTORE.getTypeFile().Equals("A"));
		client.localBind(20);
		client.setExLocalHost(this.localIP);
		client.setStepCon(timeData);
		client.setIsOneConn(true);
		string name = "clientDATA" + handleSTORE.getHandID();
		string dirInDir = handleSTORE.getCurDir();
		// radice del disco: "c:\" su Windows; su Linux (Mono) non ci sono dischi e la radice è "\" (MONO_IOMAP la porta a "/")
		string root = (System.IO.Path.DirectorySeparatorChar == '\\') ? "c:\\" : "\\";
		string sFileDir = root;
		if (dirInDir.Length > 0)
		{
			sFileDir = dirInDir + "\\" + pathFile;
		}
		else if (pathFile.Length > 0)
		{
			sFileDir = pathFile;
			// cerca se nel nome è indicato il driver
			if (sFileDir.IndexOf(":", 0, Math.Min(2, sFileDir.Length)) == -1)
			{
				sFileDir = root + pathFile;
			}
		}
		handleSTORE.setFunctionDATA(request, sFileDir, pathFile, isFull);
		// la connessione dati parte dopo la richiesta e il client: conSock e WorkerHand li leggono appena connesso
		handleSTORE.setClientDATA(client);
		client.initialize(handleSTORE.getClientIP(), handleSTORE.getClientPort(), name, this);
	}
	/// <summary>
	/// Stores every incoming data record in the session through setHandle, whatever the TYPE.
	/// </summary>
	private void dataAnalizer(HandleSTORE handleSTORE, SocketTCP<FTPServer> clientTCP, string record)
	{
		try
		{
			if (handleSTORE.getTypeFile().Equals("A"))
			{
				handleSTORE.setHandle(record);
			}
			else
			{
				handleSTORE.setHandle(record);
			}
		}
		catch (System.Exception e)
		{
		}
	}

	/// <summary>
	/// Callback from the control listener, recognised by "serverCNTL" in the name. On connect it
	/// creates a HandleSTORE with the next id, adds it to listSTORE and sends the 220 greeting with
	/// the peer address. On disconnect it kills the HandleSTORE owning that session object, found
	/// by reference, and leaves the entry in listSTORE for WorkerTimer to remove.
	/// </summary>
	public void conSockServer(string name, bool conn, SessionServer<FTPServer> session)
	{
		try
		{
			if (conn)
			{
				if (!(name.IndexOf("serverCNTL") == -1))
				{
					HandleSTORE pHand = new HandleSTORE();
					handlID++;
					// istanziazione di HandleSTORE
					try
					{
						pHand.setSesCNTL(session);
						pHand.setHandID(handlID);
					}
					catch (System.Exception e)
					{
					}
					listSTORE.Add(pHand);
					string remoteString = session.getRemoteIP();
					session.txSocket("220 FTP server ready (" + remoteString + ") connection will close if idle more then 10 minutes\r\n");
					session.startTimeout(timeSess);
				}
			}
			else
			{
				if (!(name.IndexOf("serverCNTL") == -1))
				{
					int iCountSTORE = listSTORE.Count;
					for (int jCountSTORE = 0; jCountSTORE < iCountSTORE; jCountSTORE++)
					{
						try
						{
							HandleSTORE handleSTORE = (HandleSTORE) listSTORE[jCountSTORE];
							SessionServer<FTPServer> pSession = null;
							pSession = handleSTORE.getSesCNTL();
							if (session == pSession)
							{
								handleSTORE.killer();
								break;
							}
						}
						catch (System.Exception e)
						{
						}
					}
				}
			}
		}
		catch (System.Exception e)
		{
		}

	}
	/// <summary>
	/// Callback from a data client; the session id is parsed from the name, e.g. "clientDATA7"
	/// gives 7. On connect getList and getFile advance to their start state; on disconnect
	/// closeGetList and closeGetFile advance to stop, and startPutFile to waitPutFile. Any other
	/// state is left as it is, and names without clientDATA are ignored.
	/// </summary>
	public void conSock(string name, bool conn)
	{
		ulong id = 0;
		try
		{
			if (conn)
			{
				if (!(name.IndexOf("clientDATA") == -1))
				{
					id = System.Convert.ToUInt64(name.Substring("clientDATA".Length));
					int iCountSTORE = listSTORE.Count;
					for (int jCountSTORE = 0; jCountSTORE < iCountSTORE; jCountSTORE++)
					{
						HandleSTORE handleSTORE = (HandleSTORE) listSTORE[jCountSTORE];
						if (id == handleSTORE.getHandID())
						{
							// il timeout lento parte alla connessione, prima del trasferimento che lo accorcia
							handleSTORE.getClientDATA().startTimeout(timeDataSlow);
							switch (handleSTORE.getFunctionDATA())
							{
								case getList: 
									handleSTORE.setFunctionDATA(startGetList, "", "", false);
									break;
								case getFile: 
									handleSTORE.setFunctionDATA(startGetFile, "", "", false);
									break;
							}
						}
					}
				}
			}
			else
			{
				if (!(name.IndexOf("clientDATA") == -1))
				{
					id = System.Convert.ToUInt64(name.Substring("clientDATA".Length));
					int iCountSTORE = listSTORE.Count;
					for (int jCountSTORE = 0; jCountSTORE < iCountSTORE; jCountSTORE++)
					{
						HandleSTORE handleSTORE = (HandleSTORE) listSTORE[jCountSTORE];
						if (id == handleSTORE.getHandID())
						{
							switch (handleSTORE.getFunctionDATA())
							{
								case closeGetList: 
									handleSTORE.setFunctionDATA(FTPServer.stopGetList, "", "", false);
									break;
								case closeGetFile: 
									handleSTORE.setFunctionDATA(FTPServer.stopGetFile, "", "", false);
									break;
                                case startPutFile:
		                            handleSTORE.setFunctionDATA(FTPServer.waitPutFile, "", "", false);
                                    break;
							}
						}
					}
				}
			}
		}
		catch (System.Exception e)
		{
		}
	}

	/// <summary>
	/// Turns each stop or error state into its final control reply: 250 or 226 on success, 550 on
	/// error. The state is set back to wait and the data client closed before the reply is sent, so
	/// the next WorkerTimer pass does not send it again.
	/// </summary>
	private void cntlReplies(HandleSTORE handleSTORE, SessionServer<FTPServer> sesCTRL, SocketTCP<FTPServer> clientTCP)
	{
		bool isSend = false;
		string sr = "";
		switch (handleSTORE.getFunctionDATA())
		{
			case stopGetList: 
				isSend = true;
				sr = "250 List completed\r\n";
				break;
			case errGetList: 
				isSend = true;
				sr = "550 Requested action not taken\r\n";
				break;
			case stopGetFile: 
				isSend = true;
				sr = "226 Transfer complete\r\n";
				break;
			case errGetFile: 
				isSend = true;
				sr = "550 Requested action not taken. File unavailable\r\n";
				break;
			case stopPutFile: 
				isSend = true;
				sr = "250 Put file completed\r\n";
				break;
			case errPutFile: 
				isSend = true;
				sr = "550 Requested action not taken.\r\n";
				break;
		}
		if (isSend)
		{
			handleSTORE.setFunctionDATA(FTPServer.wait, "", "", false);
			clientTCP.killer();
			sesCTRL.txSocket(sr);
		}
	}
	
	/// <summary>
	/// Clearing endthr ends all three worker loops after their current pass; then the port 21
	/// listener and every session's HandleSTORE are closed, while the entries stay in listSTORE.
	/// </summary>
	[MethodImpl(MethodImplOptions.Synchronized)]
	public void killer()
	{
		if (sniffer != null) sniffer.killer();
		sniffer = null;
		endthr = false;
		// chiude anche il server di controllo (porta 21) e gli HandleSTORE delle sessioni
		try
		{
			if (serverCNTL != null) serverCNTL.killer();
			for (int i = 0; i < listSTORE.Count; i++) ((HandleSTORE) listSTORE[i]).killer();
		}
		catch (System.Exception e)
		{
		}
	}
}
}
