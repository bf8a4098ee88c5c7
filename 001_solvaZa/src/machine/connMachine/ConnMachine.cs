using System;

namespace solvaZa.machine.connMachine
{
	/// <summary>
	/// Connection of a machine: its type, description, kind of connection and the parameters of that kind
	/// </summary>
	public class ConnMachine<T>
	{
		public string type = "";
		public string desc = "";
		public string typeCon = "";
		public T conn;
	}
	/// <summary>
	/// Parameters of a machine connected as DataBase
	/// </summary>
	public class DataBaseParm
	{
		public string eURL = "";
		public string tabDB = "";
		public string user = "";
		public string passw = "";
	}
	/// <summary>
	/// Parameters of a machine connected as FTP
	/// </summary>
	public class FTPparm
	{
		public string ipserver = "";
		public string filein = "";
		public string user = "";
		public string passw = "";
	}
	/// <summary>
	/// Parameters of a machine connected as Opc
	/// </summary>
	public class OpcParm
	{
		public string ipserver = "";
		public string opcServer = "";
		public string typeStr = "";
		public string varFile = "";
		public string cadenza = "";
		public string log = "";
	}
	/// <summary>
	/// Parameters of a machine connected as OpcUA
	/// </summary>
	public class OpcUAParm
	{
		public string url = "";
		public string security = "";
		public string typeStr = "";
		public string varFile = "";
		public string cadenza = "";
		public string log = "";
	}
	/// <summary>
	/// Parameters of a machine connected as HTTP
	/// </summary>
	public class HTTPparm
	{
		public string ipserver = "";
		public string uri = "";
		public string user = "";
		public string passw = "";
		public string cadenza = "";
	}
	/// <summary>
	/// Parameters of a machine connected as RPC
	/// </summary>
	public class RPCparm
	{
		public string hostID = "";
		public string machineID = "";
		public string machineIP = "";
	}
	/// <summary>
	/// Parameters of a machine connected as MTCon
	/// </summary>
	public class MTConparm
	{
		public bool isAdapter = false;
		public string agentIP = "";
		public string localIP = "";
	}
	/// <summary>
	/// Parameters of a machine connected as FOCAS
	/// </summary>
	public class FOCASparm
	{
		public string focasIP = "";
		public string focasMacro = "";
		public string focasDta = "";
		public string focasCnt = "";
	}
	/// <summary>
	/// Parameters of a machine connected as Heidenhain
	/// </summary>
	public class Heidenhainparm
	{
		public string connRequest = "";
		public string bstrDataSelection = "";
		public string cadenza = "";
	}
	/// <summary>
	/// Parameters of a machine connected as Euro
	/// </summary>
	public class Europarm
	{
		public bool isFTP = false;
		public string sessionPath = "";
		public string password = "";
	}
	/// <summary>
	/// Parameters of a machine connected as SNMP
	/// </summary>
	public class SNMPparm
	{
		public string security = "";
		public string fileMIB = "";
		public string ipDevice = "";
		public string log = "";
	}
	/// <summary>
	/// Parameters of a machine connected as File
	/// </summary>
	public class Fileparm
	{
		public string pathFile = "";
		public string charSet = "";
	}
	/// <summary>
	/// Parameters of a machine connected as FPConnect
	/// </summary>
	public class FPConnectparm
	{
		public string plcIP = "";
		public string localIP = "";
		public string dataDB = "";
	}
	/// <summary>
	/// Parameters of a machine connected as OpenC
	/// </summary>
	public class OpenCparm
	{
		public string netName = "";
	}
	/// <summary>
	/// Parameters of a machine connected as PartProg
	/// </summary>
	public class PartProgparm
	{
		public string devIP = "";
		public string devType = "";
		public string localIP = "";
		public string newLine = "";
		public string startUpL = "";
	}
	/// <summary>
	/// Parameters of a machine connected as Mqtt
	/// </summary>
	public class MqttParm
	{
		public string ipBroker = "";
		public string user = "";
		public string password = "";
		public string log = "";
	}
	/// <summary>
	/// Parameters of a machine connected as Mitsubishi
	/// </summary>
	public class Mitsubishiparm
	{
		public string ipCn = "";
		public string typeMac = "";
		public string ipLocal = "";
	}
	/// <summary>
	/// Parameters of a machine connected as Fagor
	/// </summary>
	public class Fagorparm
	{
		public string ipCn = "";
	}
	/// <summary>
	/// Parameters of a machine connected as BioReader
	/// </summary>
	public class BioReaderParm
	{
		public string ipBio = "";
		public string typeReader = "";
	}
	/// <summary>
	/// Parameters of a machine connected as PLC
	/// </summary>
	public class PLCparm
	{
		public string ipPLC = "";
		public string typePLC = "";
		public string localIP = "";
	}
	/// <summary>
	/// Parameters of a machine connected as SocketTCP
	/// </summary>
	public class SocketTCPparm
	{
		public string ipSocket = "";
		public string localIP = "";
		public string log = "";
	}
}
