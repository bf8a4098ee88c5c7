/*
 * Keeps the settings of one FTP client connection: server address, credentials, local host, a
 * random local data port and a passive flag. It also holds two reply queues through which other
 * threads hand back results: funClient and getReply carry listing or get results, and putReply and
 * putEsito carry put outcomes. Each queued ReplyFun is tagged with a function code and an id, and
 * a reader takes it only when the queue head matches both. When SignalState.isFlsecur() passes,
 * the constructor starts a WorkerTimer thread that runs once per second. It empties a queue whose
 * TimeOut has run down and clears the sniffer buffer after a few idle passes; killer stops that
 * loop and the sniffer.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using solvaZa.socketIP;
using System.Net.Sockets;
using System.Net;
using solvaZa.objectTTS;
using System.Runtime.CompilerServices;

namespace solvaZa.manFTP
{
public class FTPClient
{
private string userFTP;
private string passFTP;
private string serverIP;
private string exLocalHost;
private string localIP;
/// <summary>
/// Loop condition of WorkerTimer.runTimer: set true just before the timer thread starts, set false
/// by killer.
/// </summary>
private bool endthr=false;
private bool isPassive=false;
/// <summary>
/// Capacity given to both HandBuffer queues.
/// </summary>
private const int capacityQue = 65536;
private SnifferIP sniffer = null;
private UtilitySock utilSock = null;
private int localPort = 0;
public const int portOffset=50000;
private WorkerTimer timerServer = null;
private System.Threading.Thread thTimerServer = null;

/// <summary>
/// Watched by WorkerTimer: while it holds entries the sniffer buffer is kept; getFunFTP hands out
/// this same list.
/// </summary>
private ArrayList funListFTP = null;
private Collection<object> bufReply = null;
private HandBuffer handBuFReply = null;
private Collection<object> esitoPut = null;
private HandBuffer handEsitoPut = null;
private TimeOut timeReply = null;
private TimeOut timePut = null;

public object objLock = null;

public FTPClient(string serverIP, string userFTP, string passFTP, string exLocalHost)
{
	this.serverIP = serverIP;
	this.userFTP = userFTP;
	this.passFTP = passFTP;
	this.exLocalHost = exLocalHost;

	utilSock = new UtilitySock();
	
	timeReply = new TimeOut();
	timePut = new TimeOut();
	
	this.objLock = new object();
	
	this.bufReply = new Collection<object>();
	this.handBuFReply = new HandBuffer(this.bufReply, capacityQue);
	
	this.esitoPut = new Collection<object>();
	this.handEsitoPut = new HandBuffer(this.esitoPut, capacityQue);
	
	this.funListFTP = new ArrayList();

	Random rndPORT = new Random();
	// Random.Next excludes its upper bound, so the port falls in 50000..65534; setlocalPort can
	// replace it later.
	this.localPort = rndPORT.Next(portOffset, 65535);

	// When the check fails no sniffer or timer thread is created, so getSnifferIP returns null and
	// no queue is ever cleared by time.
	if(SignalState.isFlsecur())
	{
		try
		{
			// no Ethernet or Wi-Fi address found leaves localIP empty (PORT lacks it), the rest still starts
			IPAddress localAd = utilSock.getLocalAd(exLocalHost);
			localIP = (localAd != null) ? localAd.ToString() : "";
			sniffer = new SnifferIP(localAd, "Sniffer_FTPClient");
			// Set before the thread starts so the do-while keeps looping after its first pass.
			endthr = true;
			timerServer = new WorkerTimer(this);
			thTimerServer = new System.Threading.Thread(timerServer.runTimer);
			thTimerServer.Name = "FTP_Client timer";
			thTimerServer.Start();
		}
		catch (System.Exception)
		{
		}
	}
	else
	{
		solvaZa.objectTTS.SignalState.msgBox();
	}
}

/// <summary>
/// Queues a result for the caller waiting on (funFTP, funID) and restarts timeReply with 20 on
/// every write; WorkerTimer clears the whole reply queue once timeReply.decTime returns true while
/// the queue is not empty.
/// </summary>
[MethodImpl(MethodImplOptions.Synchronized)]
public void funClient(int funFTP, ulong funID, ArrayList funRecord)
{
	ReplyFun reply = new ReplyFun();
	reply.funFTP = funFTP;
	reply.replyID = funID;
	reply.replyRecord = funRecord;
	handBuFReply.WriteBuf(reply);
	timeReply.strTime(20);
}

/// <summary>
/// Peeks at the head with extBuf(0) and dequeues only when both code and id match, otherwise
/// returns null; a matching entry behind another caller's head waits until that head is taken or
/// the queue is cleared. Peek and read run under the instance lock taken by Synchronized, as do
/// funClient and putReply, so no writer interleaves between them. Any exception, e.g. from the
/// cast, also yields null.
/// </summary>
[MethodImpl(MethodImplOptions.Synchronized)]
public ReplyFun getReply(int fun, ulong id)
{
	ReplyFun reply = null;
	try
	{
		if (!handBuFReply.isEmpty())
		{
			ReplyFun pReply = (ReplyFun) handBuFReply.extBuf(0);
			if (pReply != null && pReply.funFTP == fun && pReply.replyID == id)
			{
				reply = (ReplyFun) handBuFReply.ReadBuf();
			}
		}
	}
	catch (System.Exception e)
	{
	}
	return reply;
}
/// <summary>
/// One queued result: funFTP and replyID address the waiting caller, replyRecord carries the data
/// from funClient, esito the outcome from putReply.
/// </summary>
public class ReplyFun
{
	public int funFTP = 0;
	public ulong replyID = 0;
	public ArrayList replyRecord = null;
	public bool esito = false;
	public ReplyFun()
	{
	}
}

/// <summary>
/// Same scheme as funClient on the put queue, with only the outcome flag set and timePut restarted
/// with 20.
/// </summary>
[MethodImpl(MethodImplOptions.Synchronized)]
public void putReply(int fun, ulong funID, bool esito)
{
	ReplyFun reply = new ReplyFun();
	reply.funFTP = fun;
	reply.replyID = funID;
	reply.esito = esito;
	handEsitoPut.WriteBuf(reply);
	timePut.strTime(20);
}

/// <summary>
/// Counterpart of getReply for put outcomes: returns the head only when its code and id match,
/// otherwise null.
/// </summary>
[MethodImpl(MethodImplOptions.Synchronized)]
public ReplyFun putEsito(int fun, ulong id)
{
	ReplyFun reply = null;
	try
	{
		if (!handEsitoPut.isEmpty())
		{
			ReplyFun pReply = (ReplyFun) handEsitoPut.extBuf(0);
			if (pReply != null && pReply.funFTP == fun && pReply.replyID == id)
			{
				reply = (ReplyFun) handEsitoPut.ReadBuf();
			}
		}
	}
	catch (System.Exception e)
	{
	}
	return reply;
}

/// <summary>
/// Background loop of the client, one pass per second while endthr is true.
/// </summary>
private class WorkerTimer
{
	private FTPClient clientFTP;
	/// <summary>
	/// Idle passes left before the sniffer buffer is cleared: starts at 3, reset to 10 on every
	/// pass that finds funListFTP non-empty.
	/// </summary>
	private int delayClear;
	public WorkerTimer(FTPClient clientFTP)
	{
		this.clientFTP = clientFTP;
		this.delayClear = 3;
	}
	[MethodImpl(MethodImplOptions.Synchronized)]
	public void runTimer()
	{
		do
		{
			try
			{
				// Example: with the list empty from the start, passes 1 to 3 count delayClear from
				// 3 down to 0 and pass 4 clears the buffer; since the counter keeps falling, every
				// later idle pass clears again until the list fills. A null sniffer throws here
				// and is swallowed, so the queue checks below still run.
				if(clientFTP.funListFTP.Count == 0)
				{
					if(delayClear <= 0)
					{
						clientFTP.sniffer.getHandBuFSocket().ClearBuf();
					}
					delayClear--;
				}
				else
				{
					delayClear = 10;
				}
			}
			catch (System.Exception e)
			{
			}
			// decTime is not called while the queue is empty, because && stops at the first false
			// operand.
			if (!clientFTP.handBuFReply.isEmpty() && clientFTP.timeReply.decTime())
			{
				clientFTP.handBuFReply.ClearBuf();
			}
			if (!clientFTP.handEsitoPut.isEmpty() && clientFTP.timePut.decTime())
			{
				clientFTP.handEsitoPut.ClearBuf();
			}
			// endthr is tested only after this sleep, so after killer the loop ends within about a
			// second.
			System.Threading.Thread.Sleep(1000);
		}
		while(clientFTP.endthr);
	}
}

[MethodImpl(MethodImplOptions.Synchronized)]
public string getExLocalHost()
{
	return this.exLocalHost;
}
[MethodImpl(MethodImplOptions.Synchronized)]
public string getServerIP()
{
	return this.serverIP;
}
[MethodImpl(MethodImplOptions.Synchronized)]
public string getUserFTP()
{
	return this.userFTP;
}
[MethodImpl(MethodImplOptions.Synchronized)]
public string getPassFTP()
{
	return this.passFTP;
}
[MethodImpl(MethodImplOptions.Synchronized)]
public int getlocalPort()
{
	return this.localPort;
}
[MethodImpl(MethodImplOptions.Synchronized)]
public string getLocalIP()
{
	return this.localIP;
}
[MethodImpl(MethodImplOptions.Synchronized)]
public void setlocalPort(int localPort)
{
	this.localPort = localPort;
}
[MethodImpl(MethodImplOptions.Synchronized)]
public SnifferIP getSnifferIP()
{
	return sniffer;
}
[MethodImpl(MethodImplOptions.Synchronized)]
public ArrayList getFunFTP()
{
	return funListFTP;
}
[MethodImpl(MethodImplOptions.Synchronized)]
public void setPassive(bool isPassive)
{
	this.isPassive = isPassive;
}
[MethodImpl(MethodImplOptions.Synchronized)]
public bool getPassive()
{
	return this.isPassive;
}

/// <summary>
/// Stops the sniffer and lets the timer loop end after its current pass; sniffer becomes null, so
/// getSnifferIP returns null afterwards.
/// </summary>
[MethodImpl(MethodImplOptions.Synchronized)]
public void killer()
{
	if (sniffer != null) sniffer.killer();
	sniffer = null;
	endthr = false;
}

}
}
