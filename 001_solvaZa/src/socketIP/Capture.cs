using System;
using System.Net;
using System.Threading;

using System.Runtime.CompilerServices;

namespace solvaZa.socketIP
{
	/// <summary>
	/// Watches the sniffer's packets of one TCP connection (from the remote end to the local
	/// port) on its own thread and latches FIN, RST and frame flags
	/// </summary>
	public class Capture: CaptureInt
	{
		//************************** 
		//* private costanti
		//**************************
		private const int FIN = 7;
		private const int SYN = 6;
		private const int RST = 5;
		private const int PSW = 4;
		private const int ACK = 3;
		private const int URG = 2;
		
		//************************** 
		//* public class
		//**************************
		public class CaptureObj
		{
			public bool flFIN;
			public bool flRST;
			public bool isFrame;
			
			public CaptureObj()
			{
			}
		}

		//************************** 
		//* private
		//**************************
		private IPEndPoint remoteEndPoint;
		
		private string name;
		private string remoteIP;
		private int remotePort;
		private int localPort;
		
		private SnifferIP sniffer;
		
		private int sourceIP;
		private int destIP;
		private int sportTCP;
		private int dportTCP;
		private string flTCP;
		private bool endthr = false;
		
		private CaptureObj captureObj = null;		
		
		private WorkerQue readQue = null;
		private Thread thReadQue = null;
		private int punConsu = 0;
		
		/// <summary>
		/// class constructor
		/// </summary>
		public Capture(string remoteIP, int remotePort, int localPort, SnifferIP sniffer, string name)
		{
			this.remoteIP = remoteIP;
			this.remotePort = remotePort;
			this.localPort = localPort;
			this.sniffer = sniffer;
			this.name = name;
			
			remoteEndPoint = new IPEndPoint(System.Net.IPAddress.Parse(remoteIP), remotePort);
			
			captureObj = new CaptureObj();	
			
			// instantiate classes
			endthr = true;
			readQue = new WorkerQue(this);
			thReadQue = new Thread(new ThreadStart(readQue.runRead));
			thReadQue.Name = "Capture read Que_Socket";
			thReadQue.Start();	
		}
		
		//************************** 
		//* methods
		//**************************
		
		/// <summary>
		/// flag TCP e frame
		/// </summary>
		void flagTCP(byte[] frame)
		{
			// estraggo IP e FLAG
			int lhr = (frame[0] & 0x0f)*4;
			sourceIP = convInt(frame,4,12);
			destIP = convInt(frame,4,16);
			sportTCP = convInt(frame,2,lhr);
			dportTCP = convInt(frame,2,lhr+2);
			flTCP = convBin(frame[lhr+13]);
		}
		
		int convInt(byte[] val, int len, int offset)
		{	
			int ris = 0;					
			for(int i=0;i<len;i++)
			{
				// The nibble split recombines to the same byte, so this is big-endian: bytes
				// {0x1F,0x90} give 8080. Four bytes of 128 or more overflow to a negative int,
				// which still compares equal to a value built the same way.
				ris = ris*256 + ((val[offset+i] >> 4)&255)*16 + (val[offset+i]&15);
			}
			
			return ris;
		}
		
		string convBin(int val)
		{
			string bin = System.Convert.ToString(val,2);
			// Left-pads to 8 digits so that the fixed flag positions line up; 0x11 gives
			// "00010001".
			return zeroBit(8-bin.Length)+bin;
		}
		
		string zeroBit(int len)
		{
			string zero = "";
			for(int i=0;i<len;i++)
			{
				zero = zero + "0";
			}
			return zero;
		}
				
		/// <summary>
		/// set local port, the destination port of the packets watched
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void setDport(int dport)
		{
			localPort = dport;
		}
		
		/// <summary>
		/// reset flag socket close
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void resFlg()
		{
			captureObj.flFIN = false;
			captureObj.flRST = false;
		}
		
		/// <summary>
		/// get flag FIN
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool getFlFIN()
		{
			return captureObj.flFIN;
		}
		
		/// <summary>
		/// get flag RST
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool getFlRST()
		{
			return captureObj.flRST;
		}
		
		/// <summary>
		/// get flag Frame
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool getIsFrame()
		{
			return captureObj.isFrame;
		}
		
		/// <summary>
		/// res flag Frame
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void resIsFrame()
		{
			captureObj.isFrame = false;
		}

				
		/// <summary>
		/// get Remote End Point
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public IPEndPoint getRemoteEndPoint()
		{
			return remoteEndPoint;
		}

		/// <summary>
		/// get Port Server
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public int getRemotePort()
		{
			return remotePort;
		}

		/// <summary>
		/// get Port Capture
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public int getLocalPort()
		{
			return localPort;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public CaptureObj getCaptureObj()
		{
			return captureObj;			
		}	
		
		/// <summary>
		/// res punConsu
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void resPunConsu()
		{
			punConsu = 0;
		}

		/// <summary>
		/// stop thread read queue
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void killer()
		{
			endthr = false;
		}
	
		/// <summary>
		/// thread worker
		/// </summary>
		private class WorkerQue
		{
			private byte[] bufm;
			
			private Capture capture;	
			private HandBuffer bufQue;
			
			public WorkerQue(Capture capture)
			{
				this.capture = capture;
				bufQue = capture.sniffer.getHandBuFSocket();
			}	
			
			[MethodImpl(MethodImplOptions.Synchronized)]
			public void runRead()
			{		
				do
				{
					try
					{						
						// punConsu is a read cursor into a buffer that is never shrunk here. Items
						// are only inspected, and the whole buffer is dropped once it is full and
						// fully read.
						if(!bufQue.isEmpty())
						{							
							if(capture.punConsu < bufQue.bufSize()) {
								
								// estraggo la trama
								bufm = (byte[])bufQue.extBuf(capture.punConsu);
								// incremento il punConsu
								capture.punConsu += 1;
								capture.flagTCP(bufm);
								
								// The endpoint address is converted with the same convInt, so it
								// compares directly with sourceIP.
								int remoteIP = capture.convInt(capture.getRemoteEndPoint().Address.GetAddressBytes(),4,0);
								
								if(remoteIP == capture.sourceIP && capture.remotePort == capture.sportTCP && capture.localPort == capture.dportTCP)
								{
									// FIN and RST latch: once set, they stay true until resFlg
									// clears them.
									if(!capture.captureObj.flFIN)
									{
										capture.captureObj.flFIN = capture.flTCP.Substring(FIN,1).Equals("1");
									}
									
									if(!capture.captureObj.flRST)
									{
										capture.captureObj.flRST = capture.flTCP.Substring(RST,1).Equals("1");
									}
									
									// isFrame is raised only for packets carrying neither FIN nor
									// RST on this connection.
									if(!capture.captureObj.flFIN && !capture.captureObj.flRST)
									{
										// la trama è presente
										capture.captureObj.isFrame = true;
									}
								}
							} else {
								// svuoto il buffer
								if(bufQue.isFull()) 
								{
									bufQue.ClearBuf();
									capture.punConsu = 0;
								}
							}
						}
					}
					catch(Exception )
					{
					}
					
					Thread.Sleep(1);
				}
				while(capture.endthr);
			}
		}
	}	
}
