using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace solvaZa.machine.connMachine
{
	/// <summary>
	/// Working data of a MTConnect link: agent and local address, and the buffer of the entries read
	/// </summary>
	public class StructMTC
	{
		public string agentIP = "";
		public string localIP = "";
		public Collection<object> bufMtc = new Collection<object>();
		public HandBuf<object> hbufMtc = null;
	}
	/// <summary>
	/// Working data of a FOCAS link: the connection parameters and the replies "name|value"
	/// </summary>
	public class StructFOCAS
	{
		public string focasIP = "";
		public string focasMacro = "";
		public string focasDta = "";
		public string focasCnt = "";
		public List<string> responseFOCAS = new List<string>();
	}
	/// <summary>
	/// Working data of a biometric reader: address, kind of reader and the buffer of the records read
	/// </summary>
	public class StructBio
	{
		public string ipBio = "";
		public string localIP = "";
		public string typeReader = "";
		public string type = "";
		public HandBuf<object> hbufBio = new HandBuf<object>(new Collection<object>());
	}
	/// <summary>
	/// Working data of a Mitsubishi link: CN address, local address, library type and the replies
	/// </summary>
	public class StructMit
	{
		public string ipCN = "";
		public string ipLocal = "";
		public string typeMac = "";
		public List<string> responseMit = new List<string>();
	}
	/// <summary>
	/// Working data of a Heidenhain link: connection, data selection, cadenza (digits only, SEC apart),
	/// the replies of a single read and the timed buffer of the SEC mode
	/// </summary>
	public class StructHeidenhain
	{
		public string connection = "";
		public string strData = "";
		public string cadenza = "";
		public bool isSEC = false;
		public List<string> responseHeidenhain = new List<string>();
		public HandBuf<object> hbufHeid = new HandBuf<object>(new Collection<object>());
	}
	/// <summary>
	/// Working data of an OpenConnect link: address, data descriptor, values to write and the replies
	/// </summary>
	public class StructOPConn
	{
		public string netName = "";
		public string dataDB = "";
		public string writeDB = "";
		public List<string> responseOPC = new List<string>();
	}
	/// <summary>
	/// Working data of a FPConnect link: PLC and local address, data descriptor, values to write and
	/// the replies
	/// </summary>
	public class StructFPC
	{
		public string ipPLC = "";
		public string ipLocal = "";
		public string dataDB = "";
		public string writeDB = "";
		public List<string> responseFPC = new List<string>();
	}
	/// <summary>
	/// Working data of a Sinumerik RPC link: host, machine, address, variables asked and the reply
	/// </summary>
	public class StructRPC
	{
		public string hostID = "";
		public string machineID = "";
		public string machineIP = "";
		public List<string> requestRPC = new List<string>();
		public string responseRPC = "";
	}
}
