/*
 * Dispatches each received frame to the HandFrame given at construction, picking the handler from
 * the session type, the frame's fourth character and the traffic code ish. Session types below 2
 * or equal to 3 parse the frame and branch on that character. Any other session type sends the
 * whole frame to SESECO. The methods after h_frame pass their arguments and results straight
 * through to the same handler.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace solvaZa.userTTS
{
	/// <summary>
	/// instantiates the frame processing class
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	public class UserTTS : Usr
	{
		private HandFrame m_extern;

		public UserTTS(HandFrame EXT): base() {
			m_extern = EXT;
		}

		public void h_frame(Master IPTTS, int isl, int ish, Strframe letsocket, Ttsman man)
		{
			string stsys = "";
			string vacsercode = "";
			
			// ATTENZIONE
			if(IPTTS.sessionType < 2 || IPTTS.sessionType == 3)
			{
				// SESSION APPLICATIVA => COLLEGATA IN MODO DATI
				
				// Get Code from frame
				if(letsocket.Frame.Length > 4)
				{
					string tssys = letsocket.Frame.Substring(0,2);
					string appl = letsocket.Frame.Substring(2,1);
					// Character 3 picks the branch below ("0", "1" or "2"). A frame of four or
					// fewer characters leaves stsys empty, so no branch matches and no handler is
					// called.
					stsys = letsocket.Frame.Substring(3,1);
					string index = letsocket.Frame.Substring(4,letsocket.Frame.Length - 4);
					// The two-digit code is only taken from frames of at least six characters; for
					// a frame like "AB00" + "05xyz" it is "05".
					if(letsocket.Frame.Length > 5) vacsercode = letsocket.Frame.Substring(4,2);
				}

				// RECEIVING

				// 0 = TTSMASTER
				if(stsys.Equals("0"))
				{
					// SE CONFIG
					if(!(IPTTS.sessionType != 1 && IPTTS.sessionType != 3 && isl != 255 && IPTTS.TTS[isl].STS != 0) || !man.A_parm.p3_let(IPTTS.getInd(), 1))
					{
						// SWITCH CODES TYPE TRAFFIC
						switch(ish)
						{
							// Code 0 is line traffic. Any isl other than 255 goes to RS232C, while
							// isl 255 reads the frame's two-digit code as an index instead.
							case 0:	
								// ricezione di linea
								if (isl != 255) {
									m_extern.RS232C(IPTTS, isl, ish, letsocket, man.CmaskF);
								} else {
									// ricezione di vacuo
									if (vacsercode != "") {
										int acu;
										// The code must be a non-negative number. Codes below
										// DefConst.n_vac index VAC directly, and the rest index
										// VSC after n_vac is subtracted, so with n_vac of N, code
										// N+2 reaches VSC[2]. Non-numeric text, a null list or an
										// index past the list's end calls no handler.
										if (int.TryParse(vacsercode, out acu) && acu >= 0) {
											if (acu < DefConst.n_vac) {
												if (IPTTS.VAC != null && acu < IPTTS.VAC.Count()) {
													// The entry's state is set to 0 and its flag raised
													// before the handler runs, so the handler already
													// sees the updated entry.
													IPTTS.VAC[acu].setSTVAC(0);
													IPTTS.VAC[acu].setTriVAC(true);
													m_extern.VAC(IPTTS,vacsercode,letsocket); 
												}
											} else {
												if (IPTTS.VSC != null && acu - DefConst.n_vac < IPTTS.VSC.Count()) {
													IPTTS.VSC[acu - DefConst.n_vac].setSTVSC(0);
													IPTTS.VSC[acu - DefConst.n_vac].setTriVSC(true);
													m_extern.VSC(IPTTS,vacsercode,letsocket);
												}
											}
										}
									}
								}
								break;
							case 1:
								m_extern.BARCOD(IPTTS,isl,ish,letsocket); 
								break;
							case 2: 
								m_extern.BADGE(IPTTS,isl,ish,letsocket, man.CmaskF); 
								break;
							case 4: 
								m_extern.KEYB(IPTTS, isl, ish, letsocket, man.CmaskF); 
								break;
							case 7: 
								m_extern.CLK(IPTTS,isl,ish,letsocket); 
								break;
							case 8: 
								m_extern.DIGIO(IPTTS,isl,ish,letsocket); 
								break;
							case 9: 
								m_extern.ADCONV(IPTTS,isl,ish,letsocket); 
								break;
							case 10: 
								m_extern.BUTTONS(IPTTS,isl,ish,letsocket, man.CmaskF); 
								break;
							case 11: 
								m_extern.RS232C1(IPTTS, isl, ish, letsocket, man.CmaskF); 
								break;
							case 15: 
								m_extern.GLOBAL(IPTTS,isl,ish,letsocket); 
								break;
						}
					}
				}
					// 1 = TTSSLAVE
				else if(stsys.Equals("1"))
				{
					// SWITCH CODES TYPE TRAFFIC
					switch(ish)				
					{
						// In this branch ish 0 and 11 go to the RS232D pair without the
						// session-type and A_parm check that guards the "0" branch.
						case 0:	
							// RICEZIONE TRAMA LINEA COME TTSSERVER-SLAVE
							// RICEZIONE CODICE D'ABILITAZIONE LINEA COME TTSMASTER-CLIENT
							m_extern.RS232D(IPTTS, isl, ish, letsocket); 
							break;
						case 11: 
							m_extern.RS232D1(IPTTS, isl, ish, letsocket); 
							break;
						case 15:
							// Decodifico
							if (isl != 255) {
								// When isl is 255 the frame goes to SESSIOND instead of GLOBAD.
								m_extern.GLOBAD(IPTTS,isl,ish,letsocket, man.CmaskF);
							} else {
								m_extern.SESSIOND(IPTTS,isl,ish,letsocket, man.CmaskF);
							}
							break;
					}
				}
					// 2 = SingleMachine
				else if(stsys.Equals("2"))
				{
					// Only ish 15 is handled here; any other code is dropped without notice.
					switch(ish)				
					{
						case 15:
							// Decodifico
							m_extern.GLOBAC(IPTTS,isl, ish, letsocket, man.CmaskF);
							break;
					}
				}
			}
			else
			{
				// SESSION forAPPLICATION => COLLEGATA IN MODO APPLICATIVO
				m_extern.SESECO(IPTTS, isl, ish, letsocket, man.CmaskF);
			}		
		}


		public void endConf(Master IPTTS, int isl) 
		{
			m_extern.endConfiguration(IPTTS,isl);	
		}

		/// <summary>
		/// Returns the handler's answer unchanged; this class adds no decision of its own.
		/// </summary>
		public bool failConf(Master IPTTS, int isl)
		{
			return m_extern.failConfiguration(IPTTS, isl);
		}
	
		public void isSlaveOnline(Master IPTTS, int isl, bool conn) 
		{
			m_extern.isSlaveOnline(IPTTS,isl,conn);
		}

		public void isMasterOnline(Master IPTTS, bool conn) 
		{			
			m_extern.isMasterOnline(IPTTS,conn);
		}
	
		public void endSave() 
		{		
			m_extern.endSaveFile(); 
		}

		public void manExit() 
		{
			m_extern.manExit();
		}
		
		public void manQue() 
		{
			m_extern.manQue(); 
		}
		
		public void mframe(solvaZa.machine.Machine<objectTTS.StructDat.StructMachine,object> mach, Strframe letsocket)
		{
			m_extern.MACHINE(mach,letsocket);
		}

		public bool parseMachine<OM>(OM machParm, object file)
		{
			return m_extern.parseMachine<OM>(machParm, file);
		}
	}
}
