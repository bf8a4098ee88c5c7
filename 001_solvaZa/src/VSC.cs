using solvaZa.objectTTS.Util;
using System;
using System.Collections;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace solvaZa
{
	/// <summary>
	/// VSC Linear Serial Protocol VCS Class used by generic standard protocol
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	public class Vsc : IVsc
	{
		/// <summary>
		/// IN variables list
		/// </summary>
		protected ArrayList vscGrin;
		/// <summary>
		/// OUT variables list
		/// </summary>
		private ArrayList vscGrout;
		/// <summary>
		/// TTS socket
		/// </summary>
		private Socket vscsok;
		/// <summary>
		/// Packet management in socket write
		/// </summary>
		private byte[] buf;
		/// <summary>
		/// System log
		/// </summary>
		private SystemLog logSys;
		/// <summary>
		/// Master mode
		/// </summary>
		private bool h_mflg;
		/// <summary>
		/// Ano Parameters vsc
		/// </summary>
		private Ttsman.Assign A_parm;
		/// <summary>
		/// VSC Status
		/// 0: Closed
		/// 1: Off
		/// 2: On
		/// </summary>
		public int STVSC;
		/// <summary>
		/// Triggered purged
		/// </summary>
		public bool triVSC;
		/// <summary>
		/// Write fomplete confirm
		/// </summary>
		private bool isWriteVSCOK;
		/// <summary>
		/// VSC address
		/// </summary>
		private String ad_vsc = "";
		/// <summary>
		/// Station address
		/// </summary>
		private int stationAdd = 1;
		/// <summary>
		/// Utility class
		/// </summary>
		private Utility util = null;
		/// <summary>
		/// Standard Builder
		/// </summary>
		public Vsc()
		{
			// Both lists start empty, so convVar and lenCalc see no variables until vscRead or
			// setVscGrin supplies a list.
			vscGrin = new ArrayList();
			vscGrout = new ArrayList();
			util = new Utility();
		}

		/// <summary>
		/// Parameterized builder
		/// </summary>
		/// <param name="Ad_vsc">VSC address</param>
		/// <param name="SKtts">First socket</param>
		/// <param name="LOgSys">System log</param>
		/// <param name="H_mflg">Master mode</param>
		/// <param name="A_p">Parameters vsc</param>
		public Vsc(String Ad_vsc, Socket SKtts, SystemLog LOgSys, bool H_mflg, Ttsman.Assign A_p)
		{
			util = new Utility();
			vscGrin = new ArrayList();
			vscGrout = new ArrayList();
			A_parm = A_p;
			ad_vsc = Ad_vsc;
			vscsok = SKtts;
			logSys = LOgSys;
			h_mflg = H_mflg;
			// A new instance starts in status 2 (on) with no trigger pending.
			STVSC = 2;
			triVSC = false;
			try
			{
				vscsok.GetType();
			}
			catch (System.IO.IOException)
			{ }
		}

		/// <summary>
		/// Create Read Frame
		/// </summary>
		/// <param name="adVSC">VSC address</param>
		/// <param name="timer">Elapsed time value entire with 16ms unit</param>
		/// <param name="block">Data block</param>
		/// <param name="offset">Offset</param>
		/// <param name="varin">List IN variables</param>
		/// <returns>Read frame</returns>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public String vscRead(String adVSC, int timer, int block, int offset, ArrayList varin) {
			// nbyte is the payload size in bytes: the sum of lenCalc over every IN variable. Types
			// lenCalc does not know add 0.
			int nbyte = 0;
			String FRAME;
			// The caller's list is kept by reference, so convVar later overwrites its elements in
			// place with the decoded reply values.
			vscGrin = varin;
			bool LFLG;
			for (int i = 0; i < vscGrin.Count; i++)
			{
				nbyte += lenCalc(vscGrin[i]);
			}
			// The timer must fit one byte. Sizes, block and offset may go up to 4096 but switch to
			// the long encoding above 255.
			if (timer > 255 || timer < 0) {
				throw new TTSException("VSC timer out of range");
			}
			else if (nbyte > 4096 || nbyte < 0) {
				throw new TTSException("VSC bytes out of range");
			}
			else if (block > 4096 || block < 0) {
				throw new TTSException("VSC data block out of range");
			}
			else if (offset > 4096 || offset < 0) {
				throw new TTSException("VSC offset out of range");
			}		
			FRAME = "R";
			// If any one of the three numbers exceeds 255, all three switch to the 4-character
			// form, so the receiver reads a fixed layout.
			LFLG = nbyte > 255 || block > 255 || offset > 255;
			// With no Ano parameters, only "R" is returned and nothing is sent.
			if (A_parm != null)
			{
				FRAME += A_parm.dechex(timer + "");
				if (!LFLG)
				{
					FRAME += A_parm.dechex(nbyte + "");
					FRAME += A_parm.dechex(block + "");
					FRAME += A_parm.dechex(offset + "");				
				}
				else {
					FRAME += convLenVSC(nbyte);
					FRAME += convLenVSC(block);
					FRAME += convLenVSC(offset);
				}							
				// s_dat also transmits the frame, so building a read frame sends it as well.
				FRAME = s_dat(adVSC, FRAME);
			}
			return FRAME;
		}

		/// <summary>
		/// Create Write Frame
		/// </summary>
		/// <param name="adVSC">VSC address</param>
		/// <param name="block">Data block</param>
		/// <param name="offset">Offset</param>
		/// <param name="varout">List OUT variables</param>
		/// <returns>Write frame</returns>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public String vscWrite(String adVSC, int block, int offset, ArrayList varout) {
			int nbyte = 0;
			String frameText, FRAME;
			// The OUT list is kept by reference, and its values are encoded in list order.
			vscGrout = varout;
			bool LFLG;
			for (int i = 0; i < vscGrout.Count; i++)
			{
				nbyte += lenCalc(vscGrout[i]);
			}
			if (block > 4096 || block < 0) {
				throw new TTSException("VSC data block out of range");
			}
			else if (offset > 4096 || offset < 0) {
				throw new TTSException("VSC offset out of range");
			}
			else if (nbyte > 256) {
				throw new TTSException("VSC text out of range");
			}
			
			frameText = "";
			// Each variable adds 2 hex characters per byte, so the text is twice nbyte long.
			for (int i = 0; i < vscGrout.Count; i++)
			{
				frameText += convAscii(vscGrout[i]);
			}
			FRAME = "W";
			// The payload size is not part of a write frame, so only block and offset choose the
			// long form.
			LFLG = block > 255 || offset > 255;
			if (A_parm != null)
			{
				if (!LFLG) {
					FRAME += A_parm.dechex(block + "");
					FRAME += A_parm.dechex(offset + "");
				}
				else {
					// In the long form a second "W" follows the first, so the frame begins "WW".
					FRAME += "W";
					FRAME += convLenVSC(block);
					FRAME += convLenVSC(offset);
				}
			}			
			FRAME += frameText;
			// With no Ano parameters the frame is returned unsent and without address prefix.
			if (A_parm != null)
			{
				FRAME = s_dat(adVSC, FRAME);
			}
			return FRAME;
		}

		/// <summary>
		/// Convert the value lenght VSC
		/// </summary>
		/// <param name="nbyte">Lenght</param>
		/// <returns>Value converted</returns>
		private String convLenVSC(int nbyte)
		{
			string octval = "";
			// The value is padded to 4 hex digits, and each digit is mapped to '0'+digit using the
			// alphabet '0'..'?'. For example, 300 gives hex 012C and then "012<".
			string octvals = util.normBin(Convert.ToString(nbyte, 16), 4).ToUpper();
			for (int i = 0; i < 4; i++) {
				int x = Convert.ToInt32(octvals.Substring(i,1), 16);
				octval += "0123456789:;<=>?".Substring( x, 1);
			}
			return octval;
		}

		/// <summary>
		/// Transform a value in to ASCII Oct Code
		/// </summary>
		/// <param name="val">Value</param>
		/// <returns>ASCII Oct Code</returns>
		public String convAscii(Object val) {
			int i;
			String stvar = "";
			long lvg = 0;
			int tipovar = 0;
			// tipovar is the number of hex digits to emit: 2 per byte, so 16 for Long and 8 for
			// Integer.
			String tipo = typeObj(val);
			if (tipo.IndexOf("Integer") != -1 || tipo.IndexOf("Short") != -1 
				|| tipo.Equals("Long") || tipo.IndexOf("Byte") != -1)
			{
				if (tipo.Equals("Long"))
				{
					lvg = (long)val;
					tipovar = 16;
				}
				else if (tipo.Equals("Integer"))
				{
					lvg = (int)val;
					tipovar = 8;
				}
				else if (tipo.Equals("UnsignedInteger"))
				{
					lvg = (uint)val;
					tipovar = 8;
				}
				else if (tipo.Equals("Short"))
				{
					lvg = (short)val;
					tipovar = 4;
				}
				else if (tipo.Equals("UnsignedShort"))
				{
					lvg = (ushort)val;
					tipovar = 4;
				}
				else if (tipo.Equals("Byte"))
				{
					lvg = (sbyte)val;
					tipovar = 2;
				}
				else if (tipo.Equals("UnsignedByte"))
				{
					lvg = (byte)val;
					tipovar = 2;
				}
				// Signed negatives are turned into their two's complement value before hex
				// encoding. For example, a Short -2 becomes 65534, which gives "FFFE".
				if (tipo.IndexOf("Unsigned") == -1)
				{
					lvg = numNeg(lvg, tipovar);
				}
				stvar = convA(lvg, tipovar);
			}
			else if (tipo.Equals("Float"))
			{
				stvar = convFloat(val);
			}
			else if (tipo.Equals("Double"))
			{
				stvar = convDouble(val);
			}
			else if (tipo.Equals("String"))
			{
				String val1 = (String)val, stvar2;
				stvar = "";
				for (int ni = 0; ni < val1.Length; ni++)
				{
					stvar2 = val1.Substring(ni, 1);
					char[] chars = stvar2.ToCharArray();
					// Each character is sent as its code in 2 hex digits. Codes above 255 lose
					// their high bits in convA.
					lvg = chars[0];
					stvar += convA(lvg, 2);
				}
			}
			else if (tipo.Equals("Boolean"))
			{
				int nnn = 0;
				bool[] boo = new bool[8];
				// The freshly allocated array is replaced by the cast. The value must have at
				// least 8 elements, and element 0 is the least significant bit.
				boo = (bool[])val;
				stvar = "00";
				for (i = 0; i < 8; i++)
				{
					if (boo[i])
					{
						nnn += twoPow(i);
					}
				}
				// The "00" set above is overwritten here and has no effect.
				stvar = convA(nnn, 2); 
			}
			else if (tipo.Equals("WordBoolean"))
			{
				int nnn = 0;
				bool[] boo = new bool[16];
				boo = (bool[])val;
				stvar = "0000";
				// A WordBoolean needs at least 16 elements. Bit i of the word comes from element
				// i.
				for (i = 0; i < 16; i++)
				{
					if (boo[i])
					{
						nnn += twoPow(i);
					}
				}
				stvar = convA(nnn, 4);
			}
			return stvar;
		}

		/// <summary>
		/// Transform a value from value and its type to ASCII Oct Code
		/// </summary>
		/// <param name="val">Value</param>
		/// <param name="typev">Type of value</param>
		/// <returns>ASCII Oct Code</returns>
		public String convAsciiObj(String val, String typev) {
			int i;
			String stvar;
			long lvg = 0;
			int tipovar = 0;
			// This is the same encoding as convAscii, but it is driven by a type name and a text
			// value, so the values are parsed first.
			if (typev.IndexOf("Integer") != -1 || typev.IndexOf("Short") != -1 
				|| typev.Equals("Long") || typev.IndexOf("Byte") != -1)
			{
				if (typev.Equals("Long"))
				{
					lvg = (long)Convert.ToDouble(val);
					tipovar = 16;
				}
				else if (typev.Equals("Integer"))
				{
					lvg = Convert.ToInt32(val);
					tipovar = 8;
				}
				else if (typev.Equals("UnsignedInteger"))
				{
					lvg = (long)Convert.ToDouble(val);
					tipovar = 8;
				}
				else if (typev.Equals("Short"))
				{
					lvg = Convert.ToInt16(val);
					tipovar = 4;
				}
				else if (typev.Equals("UnsignedShort"))
				{
					lvg = (long)Convert.ToDouble(val);
					tipovar = 4;
				}
				else if (typev.Equals("Byte"))
				{
					// byte.Parse rejects negative text, so a signed Byte given as text must lie in
					// 0..255.
					lvg = byte.Parse(val);
					tipovar = 2;
				}
				else if (typev.Equals("UnsignedByte"))
				{
					lvg = (long)Convert.ToDouble(val);
					tipovar = 2;
				}
				if (typev.IndexOf("Unsigned") == -1)
				{
					lvg = numNeg(lvg, tipovar);
				}
				stvar = convA(lvg, tipovar);
			}
			else if (typev.Equals("Float"))
			{
				stvar = convFloat(((float)Convert.ToDouble(val)));
			}
			else if (typev.Equals("Double"))
			{
				stvar = convDouble(double.Parse(val));
			}
			else if (typev.Equals("String"))
			{
				String val1 = val, val2;
				stvar = "";
				for (int ni = 0; ni < val1.Length; ni++)
				{
					val2 = val1.Substring(ni, 1);
					char[] chars = val2.ToCharArray();
					lvg = chars[0];
					stvar += convA(lvg, 2);
				}
			}
			else if (typev.Equals("Boolean"))
			{
				int nnn = 0;
				char[] valc = val.ToCharArray();
				bool[] boo = new bool[valc.Length];
				for (int k = 0; k < valc.Length; k++)
				{
					// Any character other than '1' counts as false.
					boo[k] = valc[k] == '1';
				}
				// The "0000" assignment is overwritten by convA below. The hex width is the
				// element count divided by 4, so 8 flags give 2 digits and 16 give 4.
				if (boo.Length == 16)
				{
					stvar = "0000";
				}
				for (i = 0; i < boo.Length; i++)
				{
					if (boo[i])
					{
						nnn += twoPow(i);
					}
				}
				stvar = convA(nnn, (boo.Length / 4));
			}
			else if (typev.Equals("WordBoolean"))
			{
				int nnn = 0;
				char[] valc = val.ToCharArray();
				bool[] boo = new bool[valc.Length];
				for (int k = 0; k < valc.Length; k++)
				{
					boo[k] = valc[k] == '1';
				}
				stvar = "0000";
				// The value text must have at least 16 characters, or the index goes out of range.
				for (i = 0; i < 16; i++)
				{
					if (boo[i])
					{
						nnn += twoPow(i);
					}
				}
				stvar = convA(nnn, 4);
			}
			else
			{
				// An unknown type name gives an empty string, which adds nothing to the frame.
				stvar = "";
			}
			return stvar;
		}

		/// <summary>
		/// Transform float value to ASCII Oct Code
		/// </summary>
		/// <param name="val">Value</param>
		/// <returns>ASCII Oct Code</returns>
		public String convFloat(Object val) {
			// This builds the 32-bit IEEE single bit pattern by hand as a binary string, then
			// emits it as 8 hex digits.
			String stv, s;
			String sin = "0";
			int j = 0;
			int[] n = new int[6];
			float vv = (float)val;
			int i = vv.ToString().IndexOf("E");
			// When the value prints in E notation, the decimal exponent k is moved into a binary
			// exponent j. Since 10^k = 2^(k*log2 10), the fractional part of that exponent is
			// folded back into the mantissa.
			if (i != -1)
			{
				int k = int.Parse(vv.ToString().Substring(i + 1));
				double xx = (1.0 + Math.Log(5.0) / Math.Log(2.0)) * k;
				j = (int)xx;
				double xx2 = xx - j;
				float yv = (float)Math.Exp(xx2 * Math.Log(2.0));
				vv = float.Parse(vv.ToString().Substring(0, i));
				vv *= yv;
			}
			if (vv < 0.0)
			{
				sin = "1";
				vv = -vv;
			}
			int ival = (int)vv;
			float sfract = vv - ival;
			// The fraction is expanded to 6 hex digits, which is 24 binary places behind the
			// integer part.
			for (int k = 0; k < 6; k++)
			{
				float vsfract = sfract * 16;
				n[k] = (int)vsfract;
				sfract = sfract * 16 - n[k];
			}
			s = Convert.ToString(ival, 2);
			for (int k = 0; k < 6; k++)
			{
				s += convBin(n[k]);
			}
			// 24 of the bits in s are fractional and the leading one is implicit, so the exponent
			// is the length minus 25, adjusted below by the position of the first 1.
			int exp = j + s.Length - 25;
			i = s.IndexOf("1");
			long ldig;
			// If no bit is set, the value is 0 and encodes as all zeros.
			if (i != -1)
			{
				s = s.Substring(i + 1);
				if (s.Length >= 23)
				{
					s = s.Substring(0, 23);
				}
				else {
					s += zeroBit(23 - s.Length);
				}
				exp = 127 + exp - i;
				String str = Convert.ToString(exp, 2);
				stv = sin + zeroBit(8 - str.Length) + str + s;
				ldig = convInt(stv, 32);
				// convInt returns a 32-bit int, so a set sign bit makes it negative. numNeg with 8
				// digits adds 2^32 to get back the unsigned pattern.
				ldig = numNeg(ldig, 8);
			}
			else {
				ldig = 0;
			}
			stv = convA(ldig, 8);
			return stv;
		}

		/// <summary>
		/// Transform double value to ASCII Oct Code
		/// </summary>
		/// <param name="val">Value</param>
		/// <returns>ASCII Oct Code</returns>
		public String convDouble(Object val) {
			// This is the 64-bit counterpart of convFloat: 13 hex fraction digits, an 11-bit
			// exponent with bias 1023, and a 52-bit mantissa, emitted as 16 hex digits.
			String stv, s;
			String sin = "0";
			int j = 0;
			int[] n = new int[13];
			double vv = (double)val;
			int i = vv.ToString().IndexOf("E");
			if (i != -1)
			{
				int k = Convert.ToInt32(vv.ToString().Substring(i + 1));
				double xx = (1.0 + Math.Log(5.0) / Math.Log(2.0)) * k;
				j = (int)xx;
				double xx2 = xx - j;
				double yv = Math.Exp(xx2 * Math.Log(2.0));
				vv = double.Parse(vv.ToString().Substring(0, i));
				vv *= yv;
			}
			if (vv < 0.0)
			{
				sin = "1";
				vv = -vv;
			}
			int ival = (int)vv;
			double sfract = vv - ival;
			for (int k = 0; k < 13; k++)
			{
				double vsfract = sfract * 16;
				n[k] = (int)vsfract;
				sfract = sfract * 16 - n[k];
			}
			s = Convert.ToString(ival, 2);
			for (int k = 0; k < 13; k++)
			{
				s += convBin(n[k]);
			}
			int exp = j + s.Length - 53;
			i = s.IndexOf("1");
			long ldig;
			if (i != -1)
			{
				s = s.Substring(i + 1);
				if (s.Length >= 52)
				{
					s = s.Substring(0, 52);
				}
				else {
					s += zeroBit(52 - s.Length);
				}
				exp = 1023 + exp - i;
				String str = Convert.ToString(exp, 2);
				stv = sin + zeroBit(11 - str.Length) + str + s;
				ldig = convLong(stv, 64);
				ldig = numNeg(ldig, 16);
			}
			else {
				ldig = 0;
			}
			stv = convA(ldig, 16);
			return stv;
		}

		/// <summary>
		/// Transform WP in variables
		/// </summary>
		/// <param name="val">Value</param>
		/// <returns>List variables</returns>
		public ArrayList convVar(String val) {
			int offset = 0;
			int nbyte;
			// The reply text is consumed left to right, nbyte*2 hex characters per IN variable, in
			// list order. It must be at least that long, or Substring throws.
			for (int n = 0; n < vscGrin.Count; n++)
			{
				nbyte = lenCalc(vscGrin[n]);
				String tipo = typeObj(vscGrin[n]);
				if (tipo.IndexOf("Integer") != -1 || tipo.IndexOf("Short") != -1 
					|| tipo.Equals("Long") || tipo.IndexOf("Byte") != -1)
				{
					long tmp = 0;
					String cifre = val.Substring(offset, (nbyte * 2));
					tmp = convDec(cifre, (nbyte * 2));
					// A leading hex digit above 7 means the sign bit is set for signed types, so
					// 256^nbyte is subtracted. For example, a Short "FFFE" gives 65534 - 65536 =
					// -2.
					if (convDec(cifre.Substring(0, 1), 1) > 7 && tipo.IndexOf("Unsigned") == -1)
					{
						long vgm = 1;
						for (int k = 0; k < nbyte; k++)
						{
							vgm *= 256;
						}
						tmp -= vgm;
					}
					if (tipo.Equals("Long"))
					{
						vscGrin[n] = tmp;
					}
					else if (tipo.Equals("Integer"))
					{
						vscGrin[n] = (int)(tmp);
					}
					else if (tipo.Equals("UnsignedInteger"))
					{
						vscGrin[n] = (uint)(tmp);
					}
					else if (tipo.Equals("Short"))
					{
						vscGrin[n] = (short)(tmp);
					}
					else if (tipo.Equals("UnsignedShort"))
					{
						vscGrin[n] = (ushort)(tmp);
					}
					else if (tipo.Equals("Byte"))
					{
						vscGrin[n] = (sbyte)(tmp);
					}
					else if (tipo.Equals("UnsignedByte"))
					{
						vscGrin[n] = (byte)(tmp);
					}
				}
				else if (tipo.Equals("Float"))
				{
					float vts = convHexFloat(val, offset, nbyte);
					vscGrin[n] = vts;
				}
				else if (tipo.Equals("Double"))
				{
					double vtd = convHexDouble(val, offset, nbyte);
					vscGrin[n] = vtd;
				}
				else if (tipo.Equals("String"))
				{
					String astr = val.Substring(offset, nbyte * 2);
					String stmp = "";
					for (int k = 0; k < astr.Length; k += 2)
					{
						long tmp = convDec(astr.Substring(k, 2), 2);
						char[] chars = new char[1];
						chars[0] = (char)(tmp);
						stmp += chars[0];
					}
					vscGrin[n] = stmp;
				}
				else if (tipo.Equals("Boolean"))
				{
					String stmp, astr = "";
					String tval = val.Substring(offset, nbyte * 2);
					for (int k = 0; k < tval.Length; k++)
					{
						stmp = tval.Substring(k, 1);
						char[] chars = stmp.ToCharArray();
						// Each hex digit expands to 4 bits, most significant first. The loop below
						// reads them from the right, so element 0 gets the lowest bit.
						astr += convBin(convDig(chars[0]));
					}
					bool[] bln = new bool[8];
					int nr = 8;
					// A 2-byte boolean group becomes bool[16]; anything else becomes bool[8].
					if (nbyte == 2)
					{
						bln = new bool[16];
						nr = 16;
					}
					for (int k = 0; k < nr; k++)
					{
						int indic = nr - (k + 1);
						if (astr.Substring(indic, 1).Equals("1"))
						{
							bln[k] = true;
						}
					}
					vscGrin[n] = bln;
				}
				offset += (nbyte * 2);
			}
			return vscGrin;
		}

		/// <summary>
		/// Conversion value ASCII to float value
		/// </summary>
		/// <param name="val">ASCII values</param>
		/// <param name="pos">Pos</param>
		/// <param name="len">Lenght</param>
		/// <returns>Value</returns>
		public float convHexFloat(String val, int pos, int len) {
			// The slice must be 8 hex digits. It is expanded to 32 bits: sign, an 8-bit exponent
			// with bias 127, and a 23-bit mantissa.
			String str1 = val.Substring(pos, len * 2);
			String bas1 = "";
			for (int k = 0; k < str1.Length; k++)
			{
				bas1 += convBin(convDig(str1.Substring(k, 1).ToCharArray()[0]));
			}
			float num = 1.0f;
			if (bas1.Substring(0, 1).Equals("1"))
			{
				num = -1.0f;
			}
			int b = convInt(bas1.Substring(1, 8), 8) - 127;
			// The binary exponent is split into a power of ten 10^a and a remaining factor
			// 10^(xx-a), so that the scaling can use Math.Exp.
			double xx = b * Math.Log(2.0) / Math.Log(10.0);
			int a = (int)xx;
			String mant1 = bas1.Substring(9);
			// Padding to 24 bits fits convDecIeee, which reads six 4-bit groups from bit 20 down
			// to bit 0.
			mant1 += zeroBit(24 - mant1.Length);
			float n1 = 1.0f + convDecIeee(mant1, 24);
			double xx2 = xx - a;
			float tmp1 = (float)Math.Exp(xx2 * Math.Log(10.0));
			n1 *= tmp1;
			float yy = (float)(num * n1 * Math.Exp(a * Math.Log(10.0)));
			return yy;
		}

		/// <summary>
		/// Conversion value ASCII to double value
		/// </summary>
		/// <param name="val">ASCII values</param>
		/// <param name="pos">Pos</param>
		/// <param name="len">Lenght</param>
		/// <returns>Value</returns>
		public double convHexDouble(String val, int pos, int len) {
			String str1 = val.Substring(pos, len * 2);
			String bas1 = "";
			for (int k = 0; k < str1.Length; k++)
			{
				bas1 += convBin(convDig(str1.Substring(k, 1).ToCharArray()[0]));
			}
			float num = 1.0f;
			if (bas1.Substring(0, 1).Equals("1"))
			{
				num = -1.0f;
			}
			int b = convInt(bas1.Substring(1, 11), 11) - 1023;
			double xx = b * Math.Log(2.0) / Math.Log(10.0);
			int a = (int)xx;
			String mant1 = bas1.Substring(11);
			mant1 += zeroBit(52 - mant1.Length);
			double n1 = 1.0 + convDecDIeee(mant1, 52);
			double xx2 = xx - a;
			double tmp1 = Math.Exp(xx2 * Math.Log(10.0));
			n1 *= tmp1;
			double yy = num * n1 * Math.Exp(a * Math.Log(10.0));
			
			// The check looks at the whole reply text, not just this slice. Only an all-'0' reply
			// returns exactly 0 instead of the formula result.
			int n = 0;
			n=0;
			for(;n<val.Length;n++)
			{
				if(val.ToCharArray()[n]!='0')
				{
					break;
				}
			}
			if(n==val.Length)
			{
				yy=0;
			}
			return yy;
			
		}

		/// <summary>
		/// Build string to len passed
		/// </summary>
		/// <param name="len">Lenght</param>
		/// <returns>String</returns>
		public String buildStr(int len) {
			String stn = "";
			for (int n = 0; n < len; n++)
			{
				stn += " ";
			}
			return stn;
		}

		/// <summary>
		/// Let Boolean group IN
		/// </summary>
		/// <param name="index">Index</param>
		/// <returns>Value</returns>
		public String letGroupIn(int index) {
			// Only 8 flags are printed, highest bit first, so a 16-flag group shows just its low
			// byte. Other types print through ToString.
			String sin = "";
			Object objax = vscGrin[index];
			String stp = objax.GetType().ToString();
			if (stp.IndexOf("Boolean") != -1)
			{
				bool[] booa = new bool[8];
				booa = (bool[])objax;
				for (int k = 0; k < 8; k++)
				{
					int k2 = 7 - k;
					if (booa[k2])
					{
						sin += "1";
					}
					else {
						sin += "0";
					}
				}
			}
			else {
				sin = objax.ToString();
			}
			return sin;
		}

		/// <summary>
		/// Represent all the values of val for variable type knowing nbyte
		/// </summary>
		/// <param name="valtemp">Value</param>
		/// <param name="nbyte">n Byte</param>
		/// <returns>Decimal value</returns>
		private long numNeg(long valtemp, int nbyte) {
			// nbyte is a count of hex digits here, so the modulus is 256^(nbyte/2). For example,
			// with 8 digits, -1 becomes 4294967295. With 16 digits the modulus wraps to 0 and the
			// value stays as it is; convA reads it as unsigned.
			if (valtemp < 0) {
				long accm = 1;
				for (int n = 0; n < nbyte / 2; n++) {
					accm *= 256;
				}
				valtemp = accm + valtemp;
			}
			return valtemp;
		}

		/// <summary>
		/// Float conversion for any values of lenght bytes with float IEEE
		/// </summary>
		/// <param name="val">Value</param>
		/// <param name="len">Lenght</param>
		/// <returns>Float value</returns>
		private float convDecIeee(String val, int len) {
			float out_ren = 0;
			// The nibbles are taken from the last one to the first, and each is divided by 16. The
			// result is the binary fraction 0.mant in 0..1.
			for (int k = 0; k < len; k += 4) {
				int ksk = 20 - k;
				int rkf = convInt(val.Substring(ksk, 4), 4);
				out_ren = (out_ren + rkf) / 16;
			}
			return out_ren;
		}

		/// <summary>
		/// Float conversion for any values of lenght bytes with double IEEE
		/// </summary>
		/// <param name="val">Value</param>
		/// <param name="len">Lenght</param>
		/// <returns>Double value</returns>
		private double convDecDIeee(String val, int len) {
			double out_ren = 0;
			for (int k = 0; k < len; k += 4) {
				int ksk = 49 - k;
				int rkf = convInt(val.Substring(ksk, 4), 4);
				out_ren = (out_ren + rkf) / 16;
			}
			return out_ren;
		}

		/// <summary>
		/// Long conversion for any values of lenght bytes
		/// </summary>
		/// <param name="val">Value</param>
		/// <param name="len">Lenght</param>
		/// <returns>Long value</returns>
		private long convDec(String val, int len) {
			long out_ren = 0;
			// Parses len hex digits. The input must be uppercase, since convDig handles only
			// '0'-'9' and 'A'-'F'.
			for (int k = 0; k < len; k++) {
				char[] chars = val.Substring(k, 1).ToCharArray();
				int diga = convDig(chars[0]);
				out_ren = (out_ren * 16) + diga;
			}
			return out_ren;
		}

		/// <summary>
		/// Int conversion for any values of lenght bytes
		/// </summary>
		/// <param name="val">Value</param>
		/// <param name="len">Lenght</param>
		/// <returns>Int value</returns>
		private int convInt(String val, int len) {
			int out_ren = 0;
			// Despite sharing convDig, this reads binary: each character must be '0' or '1'.
			for (int k = 0; k < len; k++) {
				char[] chars = val.Substring(k, 1).ToCharArray();
				int diga = convDig(chars[0]);
				out_ren = (out_ren * 2) + diga;
			}
			return out_ren;
		}

		/// <summary>
		/// Long conversion for any values of lenght bytes
		/// </summary>
		/// <param name="val">Value</param>
		/// <param name="len">Lenght</param>
		/// <returns>Long value</returns>
		private long convLong(String val, int len) {
			long out_ren = 0;
			for (int k = 0; k < len; k++) {
				char[] chars = val.Substring(k, 1).ToCharArray();
				int diga = convDig(chars[0]);
				out_ren = (out_ren * 2) + diga;
			}
			return out_ren;
		}

		/// <summary>
		/// Return decimal value for any characters of ASCII
		/// </summary>
		/// <param name="val">Character</param>
		/// <returns>Value</returns>
		private int convDig(char val) {
			// 'A' minus '0' is 17, and subtracting 7 gives 10. Lowercase letters give wrong
			// values.
			int z = val - '0';
			if (z > 9) {
				z -= 7;
			}
			return z;
		}

		/// <summary>
		/// Return binary String for any bytes values,
		/// byte setted to  4 char value
		/// </summary>
		/// <param name="val">Value</param>
		/// <returns>ASCII value</returns>
		private String convBin(int val) {
			// Pads to 4 binary digits, so 5 gives "0101".
			String sq = Convert.ToString(val, 2);
			return zeroBit(4 - sq.Length) + sq;
		}

		/// <summary>
		/// Zeroes for String
		/// </summary>
		/// <param name="len">Bytes</param>
		/// <returns>String</returns>
		private String zeroBit(int len) {
			String st = "";
			for (int m = 0; m < len; m++) {
				st += "0";
			}
			return st;
		}

		/// <summary>
		/// Return ASCII value from a integer value
		/// </summary>
		/// <param name="val">Integer value</param>
		/// <param name="nval">Lenght in bytes</param>
		/// <returns>ASCII value</returns>
		private String convA(long val, int nval) {
			ulong temp = (ulong)val;
			String out_ren = "";
			// Emits exactly nval uppercase hex digits, lowest first then prepended. Higher digits
			// are dropped. For example, convA(255,2) is "FF" and convA(256,2) is "00". The value
			// is taken as unsigned 64 bits, so a negative Long or Double pattern gives its 16 digits.
			for (int i = 0; i < nval; i++) {
				ulong acm = temp / 16;
				long dif = (long)(temp - (acm * 16));
				temp = acm;
				dif += '0';
				if (dif > '9') dif += 7;
				out_ren = ((char)dif).ToString() + out_ren;
			}
			return out_ren;
		}

		/// <summary>
		/// Length calcultor for any type of variable
		/// </summary>
		/// <param name="val">Value</param>
		/// <returns>Lenght calculated</returns>
		private int lenCalc(Object val) {
			String tipo = typeObj(val);
			int len = 0;
			// "Long" is matched exactly first, and the IndexOf tests cover the signed and unsigned
			// names together.
			if (tipo.Equals("Long")) {
				len = 8;
			}
			else if (tipo.IndexOf("Integer") != -1) {
				len = 4;
			}
			else if (tipo.IndexOf("Short") != -1) {
				len = 2;
			}
			else if (tipo.IndexOf("Byte") != -1) {
				len = 1;
			}
			else if (tipo.Equals("Float")) {
				len = 4;
			}
			else if (tipo.Equals("Double")) {
				len = 8;
			}
			else if(tipo.Equals("String")) {
				// A string costs one byte per character.
				len = ((String)val).Length;
			}
			else if (tipo.Equals("Boolean")) {
				len = 1;
				bool[] boo = (bool[])val;
				if (boo.Length == 16) {
					len = 2;
				}
			}
			return len;
		}

		/// <summary>
		/// Instance type
		/// </summary>
		/// <param name="val">Value</param>
		/// <returns>Type</returns>
		public String typeObj(Object val) {
			String istoval = val.GetType().ToString();
			int p = istoval.LastIndexOf(".");
			if (p != -1) {
				istoval = istoval.Substring((p + 1));
			}
			// Maps CLR type names to the names used across this class. Note that SByte maps to
			// "Byte" and Byte maps to "UnsignedByte".
			if (istoval.Equals("Int64")) {
				istoval = "Long";
			}
			else if (istoval.Equals("Int32")) {
				istoval = "Integer";
			}
			else if (istoval.Equals("UInt32")) {
				istoval = "UnsignedInteger";
			}
			else if (istoval.Equals("Int16")) {
				istoval = "Short";
			}
			else if (istoval.Equals("UInt16")) {
				istoval = "UnsignedShort";
			}
			else if (istoval.Equals("Single")) {
				istoval = "Float";
			}
			else if (istoval.Equals("Boolean[]")) {
				istoval = "Boolean";
			}
			else if (istoval.Equals("SByte")) {
				istoval = "Byte";
			}
			else if (istoval.Equals("Byte")) {
				istoval = "UnsignedByte";
			}
			return istoval;
		}

		/// <summary>
		/// Represents 2^espo
		/// </summary>
		/// <param name="expo">Esponent</param>
		/// <returns>Calculation</returns>
		private int twoPow(int expo) {
			int potenza = 1;
			for (int n = 0; n < expo; n++) {
				potenza *= 2;
			}
			return potenza;
		}

		/// <summary>
		/// Autolock command for VSC
		/// </summary>
		/// <param name="adVSC">VSC address</param>
		/// <returns>Frame</returns>
		public String autoLock(String adVSC) {
			return s_dat(adVSC, "A");
		}

		/// <summary>
		/// Unlock command for VSC
		/// </summary>
		/// <param name="adVSC">VSC address</param>
		/// <returns>Frame</returns>
		public String unLock(String adVSC) {
			return s_dat(adVSC, "S");
		}

		/// <summary>
		/// Send station address
		/// </summary>
		/// <param name="adVSC">VSC address</param>
		/// <param name="add">Station</param>
		/// <returns>Frame</returns>
		public String sendStation(String adVSC, int add) {
			return s_dat(adVSC, "T" + A_parm.dechex(add + ""));
		}

		/// <summary>
		/// Set station address
		/// </summary>
		/// <param name="add">Station</param>
		public void setStation(String add) {
			// Expects at least two hex characters and reads them as one byte.
			stationAdd = A_parm.hexint(add.Substring(0, 1)) * 16 + A_parm.hexint(add.Substring(1, 1));
		}

		/// <summary>
		/// Get station address
		/// </summary>
		/// <returns>Station</returns>
		public int getStation() {
			return stationAdd;
		}

		/// <summary>
		/// Add TEXT to frame and send
		/// </summary>
		/// <param name="adVSC">VSC address</param>
		/// <param name="TEXT">Text</param>
		/// <returns>Text</returns>
		private String s_dat(String adVSC, String TEXT) {
			String FRAME = "";
			// The address passed in must equal the one given at construction. If none was given,
			// every send throws.
			if (ad_vsc.Length != 0 && adVSC.Equals(ad_vsc))
			{
				// Every frame is prefixed with "??00" and the address before being sent.
				FRAME = "??00" + adVSC + TEXT;
				tx_net(FRAME);
			}
			else
			{
				throw new TTSException("VSC " + adVSC + " " + vocab[(DefConst.loc), 1]);
			}
			return FRAME;
		}

		/// <summary>
		/// Write on socket
		/// </summary>
		/// <param name="text">Value</param>
		[MethodImpl(MethodImplOptions.Synchronized)]
		private void tx_net(String text) {
			// A carriage return ends every frame on the wire.
			buf = System.Text.Encoding.ASCII.GetBytes(text + "\r");
			String s = vscsok.RemoteEndPoint.ToString();
			int x = 0;
			// Only the host part of the remote endpoint goes to the log.
			if ((x = s.IndexOf(":")) != -1) {
				s = s.Substring(0, x);
			}
			String rsp = "to " + s + " frame = " + text;
				if (h_mflg)
				{
					logSys.writelog(rsp);
				}
				else if (logSys.fl_consol)
				{
					Console.Out.WriteLine(logSys.letDate() + rsp);
				}

			try
			{
				vscsok.Send(buf);
			}
			catch (Exception e)
			{
				Console.Out.WriteLine(e);
				throw new TTSException("VSC " + ad_vsc + " " + vocab[(DefConst.loc), 1] + " " + s);
			}
			// The acknowledgement flag is cleared after every send, so only a later protocol reply
			// that calls setWriteOK(true) marks the write as confirmed.
			isWriteVSCOK = false;	
		}

		/// <summary>
		/// Get list IN
		/// </summary>
		/// <returns>List IN</returns>
		public ArrayList getVscGrin() {
			return vscGrin;
		}

		/// <summary>
		/// Set list IN
		/// </summary>
		/// <param name="vscGrin">List IN</param>
		public void setVscGrin(ArrayList vscGrin) {
			this.vscGrin = vscGrin;
		}

		/// <summary>
		/// Get list OUT
		/// </summary>
		/// <returns>List OUT</returns>
		public ArrayList getVscGrout() {
			return vscGrout;
		}

		/// <summary>
		/// Set list OUT
		/// </summary>
		/// <param name="vscGrout">List OUT</param>
		public void setVscGrout(ArrayList vscGrout) {
			this.vscGrout = vscGrout;
		}

		/// <summary>
		/// Get VSC Status
		/// </summary>
		/// <returns>VSC Status</returns>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public int getSTVSC() {
			return STVSC;
		}

		/// <summary>
		/// Set VSC Status
		/// 0: Closed
		/// 1: Off line
		/// 2: On Line
		/// </summary>
		/// <param name="sTVSC">VSC Status</param>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void setSTVSC(int sTVSC) {
			STVSC = sTVSC;
		}

		/// <summary>
		/// Get triggered
		/// </summary>
		/// <returns>Triggered</returns>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool isTriVSC() {
			return triVSC;
		}

		/// <summary>
		/// Set Triggered
		/// </summary>
		/// <param name="triVSC">Triggered</param>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void setTriVSC(bool triVSC) {
			this.triVSC = triVSC;
		}
		
		/// <summary>
		/// Get Writ e Ok
		/// </summary>
		/// <returns>Ok</returns>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool isWriteOK() {
			return isWriteVSCOK;
		}
		
		/// <summary>
		/// Set Write ok
		/// </summary>
		/// <param name="isWriteOK">Write ok</param>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void setWriteOK(bool isWriteOK) {
			isWriteVSCOK = isWriteOK;
		}

        public static string[,] vocab = new string[,] { { "errore scrittura socket", "inesistente o errato" }, { "", "" }, { "", "" }, { "", "" }, { "", "" } };
    }
}
