/*
 * Carries one event's values in public fields that callers set directly and that the IEvStrTTS
 * getters return unchanged.
 */
using System.Runtime.InteropServices;

namespace solvaZa.userTTS
{
	/// <summary>
	/// Description of EvStrTTS.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	public class EvStrTTS : IEvStrTTS
	{
		/// <summary>
		/// Until something assigns them, the fields hold these defaults: isl 1, ish 0, empty
		/// strings, no master, no mask and conn false.
		/// </summary>
		public string evTTS = "";
		public Master IPTTS = null;
		public int isl = 1;
		public int ish = 0;
		public string frame = "";

		public string[] CmaskF = null;

		public bool conn = false;

		public string adVC = "";

		public EvStrTTS()
		{
		}
		#region IEvStrTTS Members

		public string getevTTS()
		{
			return evTTS;
		}

		public Master getIPTTS()
		{
			return IPTTS;
		}

		public int getisl()
		{
			return isl;
		}

		public int getish()
		{
			return ish;
		}

		public string getframe()
		{
			return frame;
		}

		public string[] getCmaskF()
		{
			return CmaskF;
		}

		public bool  getconn()
		{
			return conn;
		}

		public string getadVC()
		{
			return adVC;
		}

		#endregion
	}
}
