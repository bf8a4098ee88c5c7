using solvaZa.machine.connMachine;

namespace solvaZa.machine.opcClient
{
	/// <summary>
	/// OPC UA client chosen by ManOpcUA when isPlusOPCUA is set; it works as ClientOPCUA and belongs
	/// to the Machine that builds it
	/// </summary>
	public class ClientOPCUAPlus<SM, DS> : ClientOPCUA
	{
		public ClientOPCUAPlus(ConnMachine<OpcUAParm> mach, SystemLog elogSys, string name, Ttsman eman, Machine<SM, DS> emachine)
			: base(mach, elogSys, name, eman)
		{
		}
	}
}
