namespace solvaZa.machine
{
	public partial class MitsubishiRead
	{
		/// <summary>
		/// Library client of the Mitsubishi CN, built by the constructor
		/// </summary>
		public clientMitsubishi.Client client;
	}
}
