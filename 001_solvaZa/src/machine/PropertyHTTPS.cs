namespace solvaZa.machine
{
	/// <summary>
	/// Properties of a TLS link (ManMQTT keeps a reference for its secure socket)
	/// </summary>
	public class PropertyHTTPS
	{
	}
}
