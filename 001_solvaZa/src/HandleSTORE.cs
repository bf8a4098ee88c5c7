/*
 * Runs one FTP session's directory listings, deletes, downloads and uploads on a background worker
 * thread, first offering each request to a plug-in object reached through reflection and falling
 * back to the local file system when the plug-in returns null. Callers set a request code with
 * setFunctionDATA; the worker started by setHandID polls that code every millisecond, does the
 * work and writes the next state code back through setFunction. Listing lines and download chunks
 * are queued in the control buffer and read with getHandle. Upload records arrive through
 * setHandle in the data buffer and are drained into the open file until killer stops the loop.
 */
using System;
using System.IO;
using System.Threading;
using System.Reflection;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using solvaZa.socketIP;
using solvaZa.manFTP;

namespace solvaZa {
	public class HandleSTORE : HandleFTP {

		#region - - - - - - Const - - - - - -

		/// <summary>
		/// Passed as the second argument to both HandBuffer instances in the constructor.
		/// </summary>
		private const int capacityQue = 65536;

		#endregion - - - - - - Const - - - - - -

		#region - - - - - - Field - - - - - -


		private string clientIP;
		private int clientPort;

		/// <summary>
		/// Plug-in type set by setclUpHandle; upHandle holds its instance and both are used by
		/// every reflective call in this class.
		/// </summary>
		private Type clUpHandle;

		/// <summary>
		/// Loop condition of the worker thread: setHandID sets it true and killer sets it false, so
		/// the loop ends after its current pass.
		/// </summary>
		private bool endthr		= false;

		private UtilitySock utilSock	= null;

		/// <summary>
		/// Outgoing queue: listing lines and download chunks, drained by getHandle.
		/// </summary>
		private Collection<Object> bufCNTLSTORE;
		private HandBuffer handBufCNTLSTORE;
		/// <summary>
		/// Incoming upload records pushed by setHandle and drained by requestPUTstart or by the
		/// plug-in's funPUTaquire.
		/// </summary>
		private Collection<Object> bufDATASTORE;
		private HandBuffer handBufDATASTORE;

		private WorkerProc manProc;
		private Thread thProc;


		SessionServer<FTPServer>	sesCNTL		= null;
		SocketTCP<FTPServer>		clientDATA	= null;

		private FileStream datRD			= null;
		private BinaryReader readerBin		= null;
		/// <summary>
		/// writerBk and writerBin both wrap this one stream, so every write through either writer
		/// is flushed at once to keep the bytes in order.
		/// </summary>
		private FileStream datWR			= null;
		private StreamWriter writerBk		= null;
		private BinaryWriter writerBin		= null;

		private string formatDateFile		= "dd/MM/yyyy HH:mm";


		ulong handID				= 0;

		HandObj handObj				= null;

		object upHandle				= null;

		#endregion - - - Field - - - - - - - - - - - -

		#region - - - - - - Public - - - - - - 

		#region - - - - -  Const - - - - - - -

		public HandleSTORE() {

			handObj	= new HandObj();
			utilSock	= new UtilitySock();
			bufCNTLSTORE	= new Collection<Object>();
			handBufCNTLSTORE	= new HandBuffer(bufCNTLSTORE, capacityQue);
			bufDATASTORE	= new Collection<Object>();
			handBufDATASTORE	= new HandBuffer(bufDATASTORE, capacityQue);

			handObj.curDir		= "";
			handObj.restPUT	= "";
		}

		#endregion - - - Const - - - - - - - - - - - -

		#region - - - - - Esecuzione richieste - - - - - -

		/// <summary>
		/// Returns true only if the plug-in reports success or a local file is deleted. With
		/// FTPServer.wait as both outcome codes, the state is left at wait either way.
		/// </summary>
		public bool requestDELE(string pathFile)
		{
			bool ret = false;
			Object objExec = externFunction(FunctionFTP.funDel, pathFile, handObj.typeFile, FTPServer.wait, FTPServer.wait, false);

			if (objExec != null)
			{
				ret = (bool)objExec;
			}

			// Null means no plug-in took the request, so the file is searched locally.
			if (objExec == null)
			{
				int p			= 0;
				string dir		= getCurDir();
				string fileName	= pathFile;


				// Splits at the last backslash: "C:\tmp\a.txt" gives dir "C:\tmp\" and fileName
				// "a.txt". With no backslash the whole path is looked up in the current directory.
				if ((p = pathFile.LastIndexOf(@"\")) > -1)
				{
					p++;
					dir			= pathFile.Substring(0, p);
					if (p == pathFile.Length)
					{
						// No file is named "*.*", so a path ending in a backslash deletes nothing.
						fileName = "*.*" ;
					}
					else
					{
						fileName	= pathFile.Substring(p);
					}
				}

				FileInfo[]	files	= null;
				try
				{
					// una cartella che non c'è (o nessuna) lascia il file non cancellato, con risposta
					DirectoryInfo df	= new DirectoryInfo(dir);
					files = df.GetFiles(@"*.*");
					for (int j = 0; j < files.Length; j++)
					{
						// Name match is exact and case-sensitive, and only the first match is
						// deleted.
						if (files[j].Name.Equals(fileName))
						{
							files[j].Delete();
							ret = true;
							break;
						}
					}
				}
				catch (Exception)
				{
				}
			}
			return ret;
		}
		/// <summary>
		/// Returns null when requestFUN returns null, which tells callers to use the local file
		/// system. It returns false after any exception, including a missing plug-in, and the
		/// requestFUN result after an ArrayList reply. For other functions it returns the
		/// responseFUN data, and for funPut the requestFUN result. okFun or errFun is written to
		/// the state only on the ArrayList, funPut and exception paths.
		/// </summary>
		public object externFunction(int function, string pathFile, string typeFile, 
									int okFun, int errFun, bool isInputData)
		{
			object data = null;
			object ret = null;

			try
			{
				Object[] param	= new Object[4];
				param[0]	= handID;
				param[1]	= function;
				param[2]	= pathFile;
				param[3]	= typeFile;
				ret = clUpHandle.GetMethod("requestFUN").Invoke(upHandle, param);
				if (ret != null)
				{
					param		= new Object[2];
					param[0]	= handID;
					param[1]	= function;
					// Polls responseFUN every millisecond. The wait ends early when isAlive
					// returns null or, for data transfers, when the data socket reports state 1.
					// While the plug-in is alive on an input transfer, the data timeout is
					// restarted at 20000 on each pass.
					while ((data = clUpHandle.GetMethod("responseFUN").Invoke(upHandle, param)) == null)
					{
						Thread.Sleep(1);
						Object isAlive = clUpHandle.GetMethod("isAlive").Invoke(upHandle, param);
						if (isAlive != null)
						{
							if ((bool)isAlive)
							{
								if (isInputData) {
									clientDATA.startTimeout(20000);
								}
							}
							if (isInputData && clientDATA.getState() == 1)
							{
								break;
							}
						}
						else
						{
							break;
						}
					}
					// Called on every path that leaves the loop, so the plug-in can release the
					// request even when no data came back.
					clUpHandle.GetMethod("endFUN").Invoke(upHandle, param);

					// An ArrayList reply is queued item by item for the client; an empty list
					// counts as failure.
					if (data != null && data.GetType().ToString().IndexOf("ArrayList") > -1)
					{
						ArrayList dat = (ArrayList)data;
						if (dat != null)
						{
							for (int j = 0; j < dat.Count; j++)
							{
								handBufCNTLSTORE.WriteBuf(dat[j]);
							}
							if (dat.Count == 0)
							{
								setFunction(errFun);
							}
							else
							{
								setFunction(okFun);
							}
						}
						else
						{
							setFunction(errFun);
						}
					}
					else
					{
						if (function == FunctionFTP.funPut)
						{
							if ((bool)ret)
							{
								setFunction(okFun);
							}
							else
							{
								setFunction(errFun);
							}
						}
						else
						{
							ret = data;
						}
					}
				}

			}
			catch (Exception)
			{
				// la richiesta fallita finisce in errore, non resta in corso
				setFunction(errFun);
				ret = false;
			}

			return ret;
		}
		#endregion - - - - - - - - - - - - - - - - - - - - 
		#region - - - - -  Utility - - - - - - -
		/// <summary>
		/// Pads on the left with spaces or truncates to exactly nchar characters: ("1234", 6) gives
		/// "  1234", ("", 6) gives six spaces and ("1234567", 4) gives "1234".
		/// </summary>
		string normStr(string record, int nchar) {

			if (record.Length < nchar) {
				int pad	= nchar - record.Length;
				string strPad	= "";
				for (int i = 0; i < pad; i++) {
					strPad = " " + strPad;
				}
				record	= strPad + record;
			}
			else {
				record = record.Substring(0, nchar);
			}
			return record;
		}
		#endregion Utility - - - - - - - - - - - - - - 
		#region - - - - -  Killer - - - - - - -

		/// <summary>
		/// Ferma l'attività di HandleSTORE. Nessuna operazione è più possibile
		/// </summary>
		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		public void killer() {
			// Setting it false lets runProc leave its loop. The plug-in and control session are
			// then stopped, each failure ignored so one cannot block the other.
			endthr = false;
			try {
				clUpHandle.GetMethod("killer").Invoke(upHandle, null);
			}
			catch (Exception) {
			}
			try {
				sesCNTL.killer();
			}
			catch (Exception) {
			}

		}

		#endregion - - - Killer - - - - - - - - - - 
		#region - - - - -  Set - - - - - - -


		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		protected void setFunction(int function) {
			// Takes the instance lock through the attribute and then handObj, the same order as
			// getFunctionDATA and setFunctionDATA.
			lock(handObj) {
				handObj.functionDATA = function;
			}
		}

		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		public Type getClUpHandle() {
			return clUpHandle;
		}

		/// <summary>
		/// Assegna classe che gestisce servizi pluggabili
		/// </summary>
		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		public void setclUpHandle(Type type) {
			clUpHandle	= type;
			// Activator.CreateInstance needs a public parameterless constructor on the plug-in
			// type.
			upHandle	= Activator.CreateInstance(clUpHandle);
		}

		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		public string getClientIP() {
			return clientIP;
		}

		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		public void setClientIP(string ip) {
			clientIP = ip;
		}

		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		public int getClientPort() {
			return clientPort;
		}

		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		public void setClientPort(int port) {
			clientPort = port;
		}

		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		public SessionServer<FTPServer> getSesCNTL() {
			return sesCNTL;
		}

		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		public void setSesCNTL(SessionServer<FTPServer> session) {
			sesCNTL = session;
		}

		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		public SocketTCP<FTPServer> getClientDATA() {
			return clientDATA;
		}

		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		public void setClientDATA(SocketTCP<FTPServer> client) {
			clientDATA = client;
		}

		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		public int getFunctionDATA() {
			lock(handObj) {
				return handObj.functionDATA;
			}
		}

		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		public void setFunctionDATA(int function, string path, string remotePath, bool fullInfo) {
			lock(handObj) {
				handObj.functionDATA	= function;
				// Paths and fullInfo change only when a non-empty path is given, so a state-only
				// call such as (closePutFile, null, null, false) keeps the paths of the running
				// transfer.
				if (path != null && path.Length > 0) {
					handObj.pathDATA	= path;
					handObj.pathREMOTE	= remotePath;
					handObj.fullInfo	= fullInfo;
				}
			}
		}

		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		public string getCurDir() {
			return handObj.curDir;
		}

		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		public void setCurDir(string dir) {
			handObj.curDir	= dir;
		}

		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		public string getUserFTP() {
			return handObj.userFTP;
		}

		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		public void setUserFTP(string user) {
			handObj.userFTP	= user;
		}

		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		public string getTypeFile() {
			return handObj.typeFile;
		}

		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		public void setTypeFile(string typeFile) {
			handObj.typeFile	= typeFile;
		}

		/// <summary>
		/// State shared by the caller and the worker thread. typeFile "A" selects character
		/// transfer, and any other value selects two hex digits per byte.
		/// </summary>
		private class HandObj {
			public int functionDATA	= 0;
			public string typeFile		= "A";
			public string pathDATA;
			public string pathREMOTE;
			public string curDir;
			public bool fullInfo;
			public string restPUT;
			public string userFTP;
		}

		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		public ulong getHandID() {
			return handID;
		}

		/// <summary>
		/// Each call starts another worker thread named after the id, so the id must be set before
		/// the thread reads it through the plug-in calls.
		/// </summary>
		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		public void setHandID(ulong id) {
			handID = id;
			endthr = true;
			manProc = new WorkerProc(this);
			thProc = new Thread(new ThreadStart(manProc.runProc));
			thProc.Name = "HandSTORE " + handID;
			thProc.Start();
		}


		#endregion - - - Set - - - - - - - - - - - -
		#region - - - - -  Get - - - - - - -

		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		public string getHandle() {

			// An empty string means nothing is queued yet, not the end of a transfer; the state
			// code tells that.
			string ret = "";

			if (!handBufCNTLSTORE.isEmpty()) {
				ret = (string)handBufCNTLSTORE.ReadBuf();
			}

			return ret;
		}

		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		public bool isEmptyHandle() {
			return handBufCNTLSTORE.isEmpty();
		}

        [MethodImplAttribute(MethodImplOptions.Synchronized)]
		public void setHandle(string record) {
			handBufDATASTORE.WriteBuf(record);
		}

		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		public bool isEmpty() {
			return handBufDATASTORE.isEmpty();
		}
		#endregion Get - - - - - - - - - - - - - 

		#endregion - - - Public - - - - - - - - - - - - 

		#region - - - - - - - Private - - - - - - - 
		class WorkerProc {

			private HandleSTORE handleSTORE;

			public WorkerProc(HandleSTORE handSTORE) {
				handleSTORE = handSTORE;
			}
			/// <summary>
			/// HandleSTORE Main Thread
			/// </summary>

			[MethodImplAttribute(MethodImplOptions.Synchronized)]
			public void runProc() {

				do {
					try {
						switch (handleSTORE.getFunctionDATA()) {
							case FTPServer.startGetList:
							requestDIR();
							break;

							case FTPServer.startGetFile:
							requestGET();
							break;

							case FTPServer.putFile:
							requestPUTinit();
							break;

							case FTPServer.startPutFile:
							case FTPServer.waitPutFile:
							requestPUTstart();
							break;

							case FTPServer.closePutFile:
							requestPUTclose();
							break;
							
							case FTPServer.stopPutFile:
							break;

						}
					}
					catch(Exception) {
					}
					System.Threading.Thread.Sleep(1);
				} while (handleSTORE.endthr);
			}
			private void requestDIR() {
				try {
					Object resp = handleSTORE.externFunction(FunctionFTP.funDir, handleSTORE.handObj.pathREMOTE, handleSTORE.handObj.typeFile, FTPServer.waitGetList, FTPServer.errGetList, true);
					if (resp == null) {
					
						int p		= 0;
						string dir				= "";
						string fileName			= "";

						// A pathDATA with no backslash leaves dir empty, DirectoryInfo throws, and
						// the catch reports errGetList.
						if ((p = handleSTORE.handObj.pathDATA.LastIndexOf(@"\")) > -1) {
							p++;
							dir			= handleSTORE.handObj.pathDATA.Substring(0, p);
							if (p == handleSTORE.handObj.pathDATA.Length) {
								fileName = "*.*" ;
							}
							else {
								fileName	= handleSTORE.handObj.pathDATA.Substring(p);
							}
						}
					
						DirectoryInfo df		= new DirectoryInfo(dir);
						FileInfo[] files		= null;
						files = df.GetFiles("*.*");
						for (int j = 0; j < files.Length; j++) {
								if (fileName.Equals("*.*") || files[j].Name.Equals(fileName)) {
									string nodefile = files[j].Attributes.ToString();
									string datefile = files[j].LastWriteTime.ToString(handleSTORE.formatDateFile);
									string sizefile = files[j].Length.ToString();
									string namefile = files[j].Name;
									string infofile	= namefile;
							
									// Full lines are the 16-character date, the size right-aligned
									// in 20 columns, six spaces and the name, e.g. "05/03/2021
									// 14:07" + 16 spaces + "1234" + 6 spaces + "a.txt".
									if (handleSTORE.handObj.fullInfo) {
								
										infofile = datefile +
											handleSTORE.normStr(sizefile, 20) +
											handleSTORE.normStr("", 6) + 
											namefile;
									}
									// Hidden files are left out by testing the attribute text for
									// "Hidden".
									if (nodefile.IndexOf("Hidden") == -1) {
										handleSTORE.handBufCNTLSTORE.WriteBuf(infofile + "\r\n");
									}
								}
						}
						handleSTORE.setFunction(FTPServer.waitGetList);
					}
				}
				catch (Exception) {
					handleSTORE.setFunction(FTPServer.errGetList);
				}
			}
			private void requestGET() {
				
				Object resp = handleSTORE.externFunction(FunctionFTP.funGet, handleSTORE.handObj.pathREMOTE, handleSTORE.handObj.typeFile, FTPServer.waitGetFile, FTPServer.errGetFile, true);
				if (resp == null) {
					try { 
						if (File.Exists(handleSTORE.handObj.pathDATA)) {

							handleSTORE.datRD        = File.OpenRead(handleSTORE.handObj.pathDATA);
							handleSTORE.readerBin    = new BinaryReader(handleSTORE.datRD);
							// The whole file is asked for at once, so the first ReadBytes returns
							// all of it and the second returns an empty array that ends the loop.
							// An empty file skips the loop and still reports waitGetFile.
							int maxInput = (int)handleSTORE.datRD.Length;
							byte[]      bufByte	= new byte[maxInput];
							string bufString			= null;			
							while ((bufByte = handleSTORE.readerBin.ReadBytes(maxInput)).Length != 0) {
								for (int j = 0; j < bufByte.Length; j++) {
									// Chunks hold 1400 bytes in either mode: 1400 characters as
									// text, or 2800 hex digits since each byte becomes two.
									int iMax = 1400;
									if (handleSTORE.handObj.typeFile.Equals("A")) {
										// Convert.ToChar maps each byte 0-255 straight to the
										// character with that code.
										bufString	+= System.Convert.ToChar(bufByte[j]);
									}
									else {
										bufString	+= bufByte[j].ToString("X2");
										iMax *= 2;
									}
									if (bufString.Length >= iMax) {
										handleSTORE.handBufCNTLSTORE.WriteBuf(bufString);
										bufString		= "";
									}
								}
								if (bufString != null && bufString.Length > 0) {
									handleSTORE.handBufCNTLSTORE.WriteBuf(bufString);
								}
							}
							handleSTORE.readerBin.Close();
							handleSTORE.datRD.Close();

							handleSTORE.setFunction(FTPServer.waitGetFile);
						}
						else {
							handleSTORE.setFunction(FTPServer.errGetFile);
						}
					}
					catch (Exception) {
						
						handleSTORE.setFunction(FTPServer.errGetFile);
						try {
							handleSTORE.readerBin.Close();
							handleSTORE.datRD.Close();
						}
						catch (Exception) {
						}
					}
				}
				
			}
			private void requestPUTinit() {
				
				Object resp = null;
				try {
					Object[] param	= new Object[1];
					param[0]		= handleSTORE.handObj.pathREMOTE;
					// A null result, or an exception, means the plug-in did not take the upload,
					// so a local file is created.
					resp			= handleSTORE.clUpHandle.GetMethod("funPUTinit").Invoke(handleSTORE.upHandle, param);
				}
				catch (Exception) {
				}
				if (resp == null) {
					try {
						if (File.Exists(handleSTORE.handObj.pathDATA)) {
							File.Delete(handleSTORE.handObj.pathDATA);
						}
						// Any existing file is deleted first, so a shorter upload leaves no tail
						// of old bytes.
						handleSTORE.datWR   = File.OpenWrite(handleSTORE.handObj.pathDATA);
						handleSTORE.writerBk = new StreamWriter(handleSTORE.datWR);
						handleSTORE.writerBin = new BinaryWriter(handleSTORE.datWR);
					}
					catch (Exception) {
						// file non creato: errore, i dati non hanno dove andare
						handleSTORE.setFunction(FTPServer.errPutFile);
						return;
					}
				}
				// file pronto: i dati arrivati intanto sulla connessione dati attendono nel buffer
				handleSTORE.setFunction(FTPServer.startPutFile);
			}
			/// <summary>
			/// Called on every worker pass while the state is startPutFile or waitPutFile, so each
			/// call drains only what has arrived since the last pass.
			/// </summary>
			private void requestPUTstart() {
				
				Object resp = null;
				try {
					Object[] param	= new Object[2];
					param[0] = handleSTORE.handBufDATASTORE;
					param[1] = handleSTORE.handID;
					resp			= handleSTORE.clUpHandle.GetMethod("funPUTaquire").Invoke(handleSTORE.upHandle, param);
				}
				catch (Exception) {
				}
				if (resp == null) {
					try {
						while(!handleSTORE.handBufDATASTORE.isEmpty()) {
							string bufRec = (string)handleSTORE.handBufDATASTORE.ReadBuf();
							if (handleSTORE.handObj.typeFile.Equals("A")) {
								handleSTORE.writerBk.Write(bufRec);
								handleSTORE.writerBk.Flush();
							}
							else {
								// Each record holds two hex digits per byte: "0AFF" gives the
								// pairs "0A" and "FF", each passed to strhex and cast to byte. An
								// odd-length record makes Substring throw, which closes the file
								// and reports errPutFile.
								byte[] bByte = new byte[bufRec.Length/2];
								for (int j = 0; j < bufRec.Length; j += 2) {
									string hs = bufRec.Substring(j, 2);
									bByte[j/2] = (byte)handleSTORE.utilSock.strhex(hs);
								}
								handleSTORE.writerBin.Write(bByte);
								handleSTORE.writerBin.Flush();
							}
						}
					}
					catch (Exception) {
						try {
							handleSTORE.writerBk.Close();
							handleSTORE.writerBin.Close();
							handleSTORE.datWR.Close();
						}
						catch (Exception) {
						}
						handleSTORE.setFunction(FTPServer.errPutFile);
					}
				}
			}
			private void requestPUTclose() {
				
				// With the plug-in, its bool result from requestFUN selects stopPutFile or
				// errPutFile. Without it, the local writers are closed and the state becomes
				// stopPutFile.
				Object resp = handleSTORE.externFunction(FunctionFTP.funPut, handleSTORE.handObj.pathREMOTE, handleSTORE.handObj.typeFile, FTPServer.stopPutFile, FTPServer.errPutFile, false);
				if (resp == null) {
					try {
						handleSTORE.writerBk.Close();
						handleSTORE.writerBin.Close();
						handleSTORE.datWR.Close();
							handleSTORE.setFunction(FTPServer.stopPutFile);
					}
					catch (Exception) {
					}
				}
			}
		}
		#endregion - - - Private - - -

	}
}
