using System;

namespace solvaZa
{
	/// <summary>
	/// Standared device protocol
	/// </summary>
	public class VSCprotocol
	{
		/// <summary>
		/// HOSTL Pack
		/// </summary>
		private String[,] packHOSTL = null;
		/// <summary>
		/// Ttsman
		/// </summary>
		private Ttsman objMan = null;
		/// <summary>
		/// Standard Builder
		/// </summary>
		/// <param name="eObjMan">Ttsman</param>
		public VSCprotocol(Ttsman eObjMan)
		{
			objMan = eObjMan;
			// This is indexed by master index and VSC index, so these must stay below 255 and 4.
			packHOSTL = new String[DefConst.n_mast, DefConst.n_vsc];
		}

		/// <summary>
		/// Protocol ISO
		/// </summary>
		/// <param name="IPTTS">Master</param>
		/// <param name="frame">Frame</param>
		/// <param name="ivsc">VSC index</param>
		/// <returns>Frame</returns>
		public String anISO(Master IPTTS, String frame, int ivsc) {
			String restart = "";
			String cmd1 = frame.Substring(0, 2);
			String cmd2 = frame.Substring(2, 2);
			// A read reply, 04 then FF, returns the data after the 4-character header. A write
			// reply, 05 then FF, only sets the acknowledgement.
			if (cmd1.Equals("04") && cmd2.Equals("FF")) {
				restart = frame.Substring(4);
			}
			else if (cmd1.Equals("05") && cmd2.Equals("FF")) {
				IPTTS.VSC[ivsc].setWriteOK(true);
			} 
			return restart;
		}

		/// <summary>
		/// Protocol MODBUS
		/// </summary>
		/// <param name="IPTTS">Master</param>
		/// <param name="frame">Frame</param>
		/// <param name="ivsc">VSC index</param>
		/// <returns>Frame</returns>
		public String anMOD(Master IPTTS, String frame, int ivsc) {
			String restart = "";
			String cmd1 = frame.Substring(0, 2);
			// For function codes 01 to 04, the data follows the 2-character code. Any other reply
			// returns empty.
			if (cmd1.Equals("01") || cmd1.Equals("02") || cmd1.Equals("03") || cmd1.Equals("04")) {
				String par = objMan.getParmMaster(IPTTS.getInd(), "S");
				int parDev = objMan.hexaduf(par.Substring((ivsc * 2), 2));
				restart = frame.Substring(2);
				// With device parameter 14 the reply carries a station byte first. It is stored,
				// and the data starts after it.
				if (parDev == 14) {
					restart = frame.Substring(4);
					IPTTS.VSC[ivsc].setStation(frame.Substring(2, 2));
				}
			}
			else if (cmd1.Equals("0F") || cmd1.Equals("10")) {
				IPTTS.VSC[ivsc].setWriteOK(true);
			}
			return restart;
		}

		/// <summary>
		/// Protocol FINS
		/// </summary>
		/// <param name="IPTTS">Master</param>
		/// <param name="frame">Frame</param>
		/// <param name="ivsc">VSC index</param>
		/// <returns>Frame</returns>
		public String anFINS(Master IPTTS, String frame, int ivsc) {
			String restart = "";
			String cmd1 = frame.Substring(0, 2);
			String cmd2 = frame.Substring(2, 4);
			if (cmd1.Equals("01") && cmd2.Equals("0000")) {
				restart = frame.Substring(6);
			}
			else if (cmd1.Equals("02") && cmd2.Equals("0000")) {
				IPTTS.VSC[ivsc].setWriteOK(true);
			}
			return restart;
		}

		/// <summary>
		/// Protocol HOSTL
		/// </summary>
		/// <param name="IPTTS">Master</param>
		/// <param name="frame">Frame</param>
		/// <param name="ivsc">VSC index</param>
		/// <returns>Frame</returns>
		public String anHOSTL(Master IPTTS, String frame, int ivsc) {
			int ind = IPTTS.getInd();
			// Pieces are concatenated until one ends with '*'. A null cell concatenates as empty,
			// so the first piece starts the buffer.
			packHOSTL[ind, ivsc] += frame;
			int ll = packHOSTL[ind, ivsc].Length;
			String tt = packHOSTL[ind, ivsc].Substring(ll - 1);
			if (tt.Equals("*")) {
				frame = packHOSTL[ind, ivsc];
				packHOSTL[ind, ivsc] = "";
				String restart = "";
				String cmd1 = frame.Substring(1, 2);
				String cmd2 = frame.Substring(3, 2);
				String cmd3 = frame.Substring(5, 2);
				// Only an end code of "00" is handled. The data after the header is returned
				// without the trailing '*'.
				if (cmd3.Equals("00")) {
					if (cmd2.Equals("RD")) {
						restart = frame.Substring(7);
						ll = restart.Length;
						restart = restart.Substring(0, ll - 1);
					}
					else if (cmd2.Equals("WD")) {
						IPTTS.VSC[ivsc].setWriteOK(true);
					}
				} 
				return restart;
			}
			// An incomplete message returns empty until its terminator arrives.
			return "";
		}

		/// <summary>
		/// Protocol MELQ
		/// </summary>
		/// <param name="IPTTS">Master</param>
		/// <param name="frame">Frame</param>
		/// <param name="ivsc">VSC index</param>
		/// <returns>Frame</returns>
		public String anMELQ(Master IPTTS, String frame, int ivsc) {
			String restart = "";
			String cmd1 = frame.Substring(0, 4);
			// Only an end code of "0000" yields data. This handler never sets a write
			// acknowledgement.
			if (cmd1.Equals("0000")) {
				restart = frame.Substring(4);
			}
			return restart;
		}
	}
}
