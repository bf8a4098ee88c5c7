using System;

namespace solvaZa.socketIP
{
	/// <summary>
	/// gestisce il calcolo e il controllo crc
	/// </summary>
	public class ManCRC
	{
		//************************** 
		//* costanti di bit
		//**************************
		private const int crcL_0 = 0x0F;
		private const int crcL_1 = 0x0E;
		private const int crcL_4 = 0x0B;
		private const int crcH_0 = 0x07;
		private const int crcH_3 = 0x04;
		private const int crcH_6 = 0x01;
		
		//************************** 
		//* private
		//**************************
		private int ckLen;
		private bool flHex;
		private bool type;
		private bool invCRC;
		private bool[] crc = new bool[16];
		private byte[] hexCRC = null;
		
		private byte[] strax01 = new byte[2048];
		
		public ManCRC(bool eflHex, bool etype, bool einvCRC)
		{
			flHex = eflHex;
			type = etype;
			invCRC = einvCRC;
		}
		

		/// <summary>
		/// esegue il controllo con crc inversione
		/// </summary>
		public bool rCRCn(String frame)
		{
			byte[] cks;
			string crc;
			string ck;
			
			for(int i=0; i<16; i++) {
				this.crc[i] = true;
			}
			
			cks = cRcT(frame.Substring(0,frame.Length-4));
			
			crc = "";
			if(invCRC)
			{
				// invCRC swaps the two CRC bytes; both the check and outCKS follow the same order.
				crc = convChar(cks[1])+convChar(cks[0]);
			} else {
				crc = convChar(cks[0])+convChar(cks[1]);
			}
			
			ck = frame.Substring(frame.Length-4);
			ckLen = frame.Length- 4;
			
			if(ck.Equals(crc))
			{
				return true;
			} else {
				return false;
			}				
		}

		/// <summary>
		/// calcola e configura il crc .. inversione
		/// </summary>
		public byte[] outCKS(String output)
		{
			output = calCKS(output);
			if(hexCRC != null)
			{
				// The 4 text CRC characters are replaced by 2 placeholder bytes, which are then
				// overwritten with the raw CRC bytes below.
				output = output.Substring(0,output.Length-4) + "  ";			
				
				strax01 = System.Text.Encoding.ASCII.GetBytes(output);			

				// controllo il formato del frame
				if(flHex)
				{
					// In hex mode the payload is packed two characters per byte, and asHoeExt
					// keeps 2 extra slots at the end for the CRC.
					strax01 = asHoeExt(strax01, (strax01.Length - 2)/2);
				}
				// pongo crc nel frame
				strax01[strax01.Length - 2] = hexCRC[0];	
				strax01[strax01.Length - 1] = hexCRC[1];	
				
				return strax01;
			} else return null;
		}

		/// <summary>
		/// calcola il crc e restituisce la trama codificata
		/// </summary>
		private String calCKS(String frame)
		{
			hexCRC = null;
			frame = tCRCn(frame);
			return frame;
		}
		
		/// <summary>
		/// encryption frame
		/// </summary>
		private string tCRCn(String frame) {
			
			hexCRC = new byte[2];
			byte[] cKS;
			
			for(int i=0; i<16; i++) {
				crc[i] = true;
			}
			
			cKS = cRcT(frame);
			
			// aggiungo due byte crc
			if(invCRC)
			{
				frame = frame + convChar(cKS[1])+convChar(cKS[0]);
				hexCRC[0] = cKS[1];
				hexCRC[1] = cKS[0];
			} else {
				frame = frame + convChar(cKS[0])+convChar(cKS[1]);
				hexCRC[0] = cKS[0];
				hexCRC[1] = cKS[1];
			}
			
			return frame;
		}
		
		
		/// <summary>
		/// CRC calculation
		/// </summary>
		private byte[] cRcT(String frame) 
		{		
			byte[] retCRC = null;
			
			// In hex mode each pair of characters is one byte, so "0A1B" covers 2 bytes; an odd
			// length drops its last character.
			int lenFRM = frame.Length/2;
			if(!flHex)
			{
				lenFRM = frame.Length;
			}
			
			byte[] strax00 = System.Text.Encoding.ASCII.GetBytes(frame); 
			if(flHex)
			{
				// ho la trama asHex con solo la checksum in ascii
				retCRC = asHoe(strax00, lenFRM);
			} else {
				retCRC = System.Text.Encoding.ASCII.GetBytes(frame); 
			}
			
			// Se CRC ASCII la codifica normale
			// Se CRC HEX la codifica dopo averla convertita in caratteri HEX
			
			// Codifica trama
			for(int k=0; k < lenFRM; k++) {
				// Each byte is fed in least significant bit first.
				otCRCt(retCRC[k]);
			}

			byte[] checkSum = new byte[2];
			
			checkSum[0] = 0;
			checkSum[1] = 0;
			
			// crc[0..7] become the high-bit-first bits of checkSum[1], and crc[8..15] those of
			// checkSum[0].
			for(int k = 0; k < 8; k++) { 
				char inp = (char)0;
				if(crc[k])  { inp = (char)1; }
				checkSum[1] = (byte)((checkSum[1] * 2) + inp);
				
				inp = (char)0;
				if(crc[8 + k])  { inp = (char)1; }
				checkSum[0] = (byte)((checkSum[0] * 2) + inp);
			}
			
			return checkSum;
		}
		
		/// <summary>
		/// octet io
		/// </summary>
		void otCRCt(byte bYte) 
		{
			for(int k = 0; k < 8; k++)  {
				bool cy = ((bYte & (1)) == 1);
				bYte = (byte)(bYte >> 1);  
				pDIVt(cy);
			}
		}

		/// <summary>
		/// polynomic division mod 2
		/// </summary>
		void pDIVt(bool cy) {
			// Completa
			if(cy) { crc[crcL_0] = !crc[crcL_0]; }
			
			if(type)
			{
				if(crc[crcL_0]) {
					crc[crcL_1] = !crc[crcL_1];
					crc[crcH_6] = !crc[crcH_6];
				}
			} else {
				if(crc[crcL_0]) {
					crc[crcL_4] = !crc[crcL_4];
					crc[crcH_3] = !crc[crcH_3];
				}
			}
			
			// Rotates the register up by one, moving the old top bit to position 0.
			bool ch = crc[crcL_0];
			for(int k = 0; k < crcL_0; k++) { 
				crc[crcL_0-k] = crc[crcL_0-(k+1)];
			}
			
			crc[0] = ch;
		}

		/// <summary>
		/// convert byte to char 
		/// </summary>
		string convChar(byte bYte) 
		{
			// Upper-case hex pair: 0x3C gives "3C".
			return gAsc((byte)((bYte & 0xf0)/16)) + "" + gAsc((byte)(bYte & 0x0f));
		}

		/// <summary>
		/// get ascii char
		/// </summary>
		char gAsc(byte sem) 
		{
			if (sem < 10) {
				sem = (byte)(sem + 48);
			} else {
				sem = (byte)(sem + 55);
			}
			return (char)sem;
		}

		/// <summary>
		///  conversione da Ascii a Hex frame
		/// </summary>
		byte[] asHoeExt(byte[] frame, int len) {
			byte[] frm = new byte[len + 2];
			for(int k = 0;k < len;k++) {
				frm[k] = (byte)((asHex(frame[k * 2]) * 16) | asHex(frame[k * 2 + 1]));
			}
			return frm;
		}

		/// <summary>
		///  conversione da Ascii a Hex frame
		/// </summary>
		byte[] asHoe(byte[] frame, int len) {
			byte[] frm = new byte[len];
			for(int k = 0;k < len;k++) {
				frm[k] = (byte)((asHex(frame[k * 2]) * 16) | asHex(frame[k * 2 + 1]));
			}
			return frm;
		}

		/// <summary>
		///  conversione Ascii Hex
		/// </summary>
		byte asHex(byte sem) {
			// Accepts digits and upper-case A to F only; lower-case letters give wrong values.
			if(sem < 58) {				
				sem = (byte)(sem & 0x0f);
			} else {
				sem = (byte)(sem - 55);
			}
			return sem;
		}
	}
}
