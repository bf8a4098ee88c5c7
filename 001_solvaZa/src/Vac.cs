/*
 * Sends text frames to one vac over a caller-supplied socket and keeps two synchronized status
 * values. s_dat accepts a frame only for the address given at construction and hands it to tx_net,
 * which logs and writes it. Error texts come from vocab, indexed by DefConst.loc.
 */
using System;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace solvaZa
{
	/// <summary>
	/// class relating to the functions managed by the
	/// AGIE vac.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	public class Vac : IVac
	{
		private string ad_vac = "";
		private Socket vacsok;
		private byte[] buf;
		private SystemLog logSys;
		private bool h_mflg;

		public int STVAC; // 2 ok

		public bool triVAC;

		public Vac(string Ad_vac, Socket SKtts, SystemLog LOgSys, bool H_mflg)
		{
			ad_vac = Ad_vac;
			vacsok = SKtts;
			logSys = LOgSys;
			h_mflg = H_mflg;
			STVAC = 2;
			triVAC = false;

			try
			{
				vacsok.GetType();
			}
			catch (System.IO.IOException)
			{
			}
		} // Vac


		/**
		 * Sends a frame to the vac with the given address.
		 * @param adVAC address
		 * @param TEXT frame
		 * @return the frame sent
		 */
		public string s_dat(string adVAC, string TEXT)
		{
			string esit = "";
			// An empty configured address rejects every request, so the constructor must receive a
			// non-empty one.
			if (ad_vac.Length != 0 && adVAC.Equals(ad_vac))
			{
				// For address "A1" and text "X" the frame is "??00A1X"; tx_net adds the trailing
				// carriage return.
				esit = "??00" + adVAC + TEXT;
				tx_net(esit);
			}
			else
			{
				throw new TTSException("VAC " + adVAC + " " + vocab[DefConst.loc, 1]);
			}

			return esit;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		private void tx_net(string text)
		{
			buf = System.Text.Encoding.ASCII.GetBytes(text + "\r");
			string str = vacsok.RemoteEndPoint.ToString();
			int at;
			if ((at = str.IndexOf(":")) != -1)
			{
				str = str.Substring(0, at);
			}

			string s = "to " + str + " frame = " + text;
			if (h_mflg)
			{
				logSys.writelog(s);
			}
			else if (logSys.fl_consol)
			{
				System.Console.Out.WriteLine(logSys.letDate() + s);
			}
		
			try
			{
				vacsok.Send(buf);
			}
			catch (Exception e)
			{
				System.Console.Out.WriteLine(e);
				throw new TTSException("VAC " + ad_vac + " " + vocab[DefConst.loc, 0] + " " + str);
			}
		} // tx_net


		/// <summary>
		/// Column 0 holds the socket write error text and column 1 the invalid-address text; the
		/// row is chosen by DefConst.loc.
		/// </summary>
		public static string[,] vocab = new string[,]
		{
			{"errore scrittura socket", "inesistente o errato"},
			{"", ""},
			{"", ""},
			{"", ""},
			{"", ""}
		};


		[MethodImpl(MethodImplOptions.Synchronized)]
		public int getSTVAC()
		{
			return STVAC;
		}


		[MethodImpl(MethodImplOptions.Synchronized)]
		public void setSTVAC(int sTVAC)
		{
			STVAC = sTVAC;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool isTriVAC()
		{
			return triVAC;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void setTriVAC(bool triVAC)
		{
			this.triVAC = triVAC;
		}
	} // Vac
} // solvaZa
