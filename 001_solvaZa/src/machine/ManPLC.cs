/*
 * Turns raw PLC replies into typed field rows. A PLCManager client, set up with structPLC,
 * supplies hex reply strings through hbufPLC. extractPLC drains that buffer, keeps the payload of
 * valid replies and turns any other reply into a RESPONSE error row. For Modbus it re-cuts the
 * payload per field, and Vsc converts it into values matching the field table from manObj. The
 * data rows and a closing ENDPLC row go through util.manParmMachine together with the previous
 * snapshot in plcDBpre. Writes, state, station and swap settings go straight to the client.
 */
using solvaZa.objectTTS;
using solvaZa.objectTTS.DB;
using solvaZa.objectTTS.OPC;
using solvaZa.objectTTS.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;


namespace solvaZa.machine
{
	public class ManPLC<PLC>
	{
		/// <summary>
		/// The whole object is handed to PLCManager.initPLC, and extractPLC drains hbufPLC, so the
		/// buffer has to exist before initPLC runs.
		/// </summary>
		public class StructPLC
		{
			// reader
			public String ipPLC = "";
			public String typePLC = "";
			public String localIP = "";

			public Collection<Object> bufPLC = null;
			public HandBuf<Object> hbufPLC = null;

			public ArrayList tabOPC = null;

			public StructPLC()
			{
				bufPLC = new Collection<Object>();
				hbufPLC = new HandBuf<Object>(bufPLC);
			}
		}

		/// <summary>
		/// typePLC picks the reply format. With any value other than these two, extractPLC collects
		/// no data and no error rows.
		/// </summary>
		private const String plcModbus = "0";
		private const String plcS7 = "1";

		/// <summary>
		/// row persists across calls and only increases, so row numbers never repeat within one
		/// instance.
		/// </summary>
		private int row;

		private connMachine.ConnMachine<connMachine.PLCparm> machconn;
		private StructPLC structPLC = null;

		private List<String> fieldList = null;
		private Object objLock = new Object();

		private Utility util = null;
		private Ttsman manObj = null;

		private PLCManager.PLCManager clientPLC = null;
		
		private Type clPLC = null;

		private int numchar = 0;
		private bool isNumchar = false;
		private bool isSwapModbus = true;

		/// <summary>
		/// plcDBpre holds the record set that manParmMachine returned last time, and it is fed back
		/// in on the next read.
		/// </summary>
		private ArrayList plcDBpre = null;

		private Boolean jsConv = false;
		private Boolean variation = false;

		public ManPLC(connMachine.ConnMachine<connMachine.PLCparm> emachconn, SystemLog elogSys, Ttsman man)
		{
			// The fields are set up only when SignalState.isFlsecur() holds; otherwise every
			// reference stays null.
			if (SignalState.isFlsecur())
			{
				machconn = emachconn;
				manObj = man;

				util = new Utility();

				structPLC = new StructPLC();
				structPLC.ipPLC = machconn.conn.ipPLC;
				structPLC.localIP = machconn.conn.localIP;
				structPLC.typePLC = machconn.conn.typePLC;

				// A localIP containing "AUTO" anywhere is cleared to an empty string.
				if (structPLC.localIP.IndexOf("AUTO") != -1)
				{
					structPLC.localIP = "";
				}

				structPLC.tabOPC = manObj.getTabOPC(machconn.type);

				// If initPLC fails, the error is swallowed and later client calls depend on their
				// own catch blocks.
				try
				{
					clientPLC = new PLCManager.PLCManager();
					clientPLC.initPLC(structPLC);
				}
				catch (Exception) { }

				plcDBpre = new ArrayList();
			}
			else
			{
				SignalState.msgBox();
			}
		}

		/// <summary>
		/// Synchronized locks this instance, so reads, writes, state queries and kills run one at a
		/// time. setStation, getStationAct and setSwap are not synchronized.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public ArrayList extractPLC(List<String> field)
		{
			ArrayList parmMachine = new ArrayList();
			ArrayList manMach = new ArrayList();
			ArrayList errMach = new ArrayList();
			
			// reader
			List<String> plcList = new List<String>();
			List<String> plcType = new List<String>();

			List<int> plcSize = new List<int>();
			ArrayList plcVar = new ArrayList();

			try
			{
				String strPLC = "";
				try
				{
					// Errors from startRead are swallowed, and whatever is already buffered is
					// still drained.
					lock (objLock)
					{
						clientPLC.startRead();
					}
				}
				catch (Exception) { }

				while (structPLC.hbufPLC.isEmpty() == false)
				{
					String tmPLC = (String)structPLC.hbufPLC.ReadBuf();

					if (!tmPLC.Equals("ENDSCAN"))
					{
						if (structPLC.typePLC.Equals(plcModbus))
						{
							// Read functions 01 to 04 carry a byte count in the second hex byte.
							// For example, "0304000A0001" has count 0x04, so 8 hex chars are
							// expected; "000A0001" matches and is kept. A payload of another
							// length is dropped without an error row, and other function codes
							// become RESPONSE rows.
							String funct = tmPLC.Substring(0, 2);
							if (funct.Equals("01") || funct.Equals("02") || funct.Equals("03") || funct.Equals("04"))
							{
								int bnum = Convert.ToInt32(tmPLC.Substring(2, 2), 16) * 2;
								String dtmPLC = tmPLC.Substring(4);

								if (bnum == dtmPLC.Length)
								{
									strPLC += dtmPLC;
								}
							}
							else
							{
								FieldColumn fieldCol = new FieldColumn();
								fieldCol.nameField = "RESPONSE";
								fieldCol.objField = tmPLC;
								fieldCol.row = row + "";

								errMach.Add(fieldCol);
								row++;
							}
						}
						if (structPLC.typePLC.Equals(plcS7))
						{
							// An S7 reply is accepted only with function "04" and status "FF". The
							// payload after the four header chars is appended, and an empty
							// payload is ignored.
							String funct = tmPLC.Substring(0, 2);
							String plcerr = tmPLC.Substring(2, 2);
							if (funct.Equals("04") && plcerr.Equals("FF"))
							{
								String dtmPLC = tmPLC.Substring(4);
								if (dtmPLC.Length > 0)
								{
									strPLC += dtmPLC;
								}
							}
							else
							{
								FieldColumn fieldCol = new FieldColumn();
								fieldCol.nameField = "RESPONSE";
								fieldCol.objField = tmPLC;
								fieldCol.row = row + "";

								errMach.Add(fieldCol);
								row++;
							}
						}
					}
				}

				// handle errors
				if (errMach.Count > 0)
				{
					// Error rows are closed by their own ENDPLC row and are added as a separate
					// group ahead of the data group.
					FieldColumn fieldCol = new FieldColumn();
					fieldCol.nameField = "ENDPLC";
					fieldCol.objField = "ENDPLC";
					fieldCol.row = row + "";
					row++;

					errMach.Add(fieldCol);
					parmMachine.Add(errMach);
				}

				if (strPLC.Length > 0)
				{
					// Builds parallel lists of name, type and length (from access) for every item
					// not containing "start!!". Each entry also gets a zero-valued template that
					// Vsc fills. A varType outside the switch adds no template.
					foreach (FieldOPC fopc in structPLC.tabOPC)
					{
						String item = fopc.item;
						if (!item.Contains("start!!"))
						{
							plcList.Add(item);
							plcType.Add(fopc.varType);
							plcSize.Add(Convert.ToInt32(fopc.access));

							switch (fopc.varType)
							{
								case "Boolean":
									plcVar.Add(new bool[8]);
									break;
								case "WordBoolean":
									plcVar.Add(new bool[16]);
									break;
								case "Byte":
									plcVar.Add((byte)0);
									break;
								case "UnsignedByte":
									plcVar.Add((byte)0);
									break;
								case "Short":
									plcVar.Add((short)0);
									break;
								case "UnsignedShort":
									plcVar.Add((ushort)0);
									break;
								case "Integer":
									plcVar.Add((int)0);
									break;
								case "UnsignedInteger":
									plcVar.Add((uint)0);
									break;
								case "Long":
									plcVar.Add((long)0);
									break;
								case "Float":
									plcVar.Add((float)0);
									break;
								case "Double":
									plcVar.Add((double)0);
									break;
								case "String":
									plcVar.Add(new Vsc().buildStr(Convert.ToInt32(fopc.access)));
									break;
							}
						}
					}

					// Re-cuts the Modbus payload so the bytes line up with the templates. sp is a
					// hex offset, and one 16-bit register is four hex chars.
					if (structPLC.typePLC.Equals(plcModbus))
					{
						String modbusStr = "";
						int ii = 0, sp = 0;

						foreach (String jPLC in plcType)
						{
							int kLeight = plcSize[ii];
							if (jPLC.ToUpper().IndexOf("STRING") != -1)
							{
								// String bytes are taken one register at a time, so an odd length
								// still consumes a whole register; its spare byte is dropped. NUL
								// bytes ("00") are replaced with spaces ("20").
								for (int k = 0; k < kLeight; k += 2)
								{
									// Example: length 5 gives k = 0, 2 and 4, which is three
									// registers or 12 hex chars; the trim below leaves 10 hex
									// chars, which is 5 bytes.
									String str1 = strPLC.Substring(sp, 2);
									if (str1.Equals("00"))
									{
										modbusStr += "20";
									}
									else
									{
										modbusStr += str1;
									}

									String str2 = strPLC.Substring(sp + 2, 2);
									if (str2.Equals("00"))
									{
										modbusStr += "20";
									}
									else
									{
										modbusStr += str2;
									}
									sp += 4;
								}
								if (kLeight % 2 == 1) modbusStr = modbusStr.Substring(0, modbusStr.Length - 2);
							}
							else if (jPLC.ToUpper().IndexOf("SHORT") != -1 || jPLC.ToUpper().IndexOf("WORDBOOLEAN") != -1)
							{
								// Short, UnsignedShort and WordBoolean each take one whole
								// register.
								modbusStr += strPLC.Substring(sp, 4);
								sp += 4;
							}
							else if (jPLC.ToUpper().IndexOf("BYTE") != -1 || jPLC.ToUpper().Equals("BOOLEAN"))
							{
								// One-byte types take one register, their value in its low byte.
								modbusStr += strPLC.Substring(sp + 2, 2);
								sp += 4;
							}
							else
							{
                                try
                                {
                                    // Wider types span two registers, Long and Double four. When
                                    // isSwapModbus is set, the words come lowest first and are
                                    // reversed. For example "AAAABBBB" becomes "BBBBAAAA".
                                    int nw = (jPLC.Equals("Long") || jPLC.Equals("Double")) ? 4 : 2;
                                    for (int w = 0; w < nw; w++)
                                    {
                                        modbusStr += strPLC.Substring(sp + 4 * (isSwapModbus ? nw - 1 - w : w), 4);
                                    }
                                    sp += nw * 4;
                                }
                                catch (Exception)
                                {
                                    // If the payload runs short, any words already appended stay
                                    // in modbusStr and sp moves on by only two hex chars.
                                    sp += 2;
                                }
                            }

							ii++;
						}

						strPLC = modbusStr;
					}

					Vsc vscByte = new Vsc();
					vscByte.setVscGrin(plcVar);
					// convVar returns one value per template in table order, and the loop below
					// indexes them in step with plcList.
					ArrayList objPLC = vscByte.convVar(strPLC);

					int ifield = 0;
					foreach (String field1 in plcList)
					{
						FieldColumn fieldCol = new FieldColumn();
						fieldCol.nameField = field1;
						fieldCol.objField = objPLC[ifield];

						Boolean flSend = true;
						// For S7, fields whose names contain LUNSTR or NUMCHAR are not emitted. A
						// NUMCHAR value instead sets the length applied to the next emitted field.
						if (structPLC.typePLC.Equals(plcS7))
						{
							if (field1.Contains("LUNSTR") || field1.Contains("NUMCHAR"))
							{
								flSend = false;
							}
						}

						if (flSend)
						{
							String tmType = objPLC[ifield].GetType().FullName.ToUpper();
							// Boolean arrays become bit strings, element 0 first. For example,
							// {true,false,true,false,false,false,false,false} becomes "10100000".
							if (tmType.Contains("BOOL"))
							{
								bool[] blArr = (bool[])objPLC[ifield];

								String blVal = "";

								int nb = blArr.Length;
								for (int nn = 0; nn < nb; nn++)
								{
									if (blArr[nn] == false)
									{
										blVal += "0";
									}
									else
									{
										blVal += "1";
									}
								}
								fieldCol.objField = blVal;
							}
							else if (tmType.Contains("STRING"))
							{
								if(isNumchar)
								{
									// For example, numchar 3 turns "ABCDEF" into "ABC".
									fieldCol.objField = fieldCol.objField.ToString().Substring(0, numchar);
								}
							}
							// The flag is reset after any emitted field, so a NUMCHAR applies to
							// only the one field that follows it.
							isNumchar = false;
							// Every field of one read shares this row number; row advances only
							// after the loop.
							fieldCol.row = row + "";

							manMach.Add(fieldCol);
						}
						else
						{
							if(field1.Contains("NUMCHAR"))
							{
								isNumchar = true;
								numchar = Convert.ToInt32(fieldCol.objField.ToString());
							}
						}
						ifield++;
					}

					row++;

					// ENDPLC takes the next row and row advances again. For example, data on row 7
					// puts ENDPLC on 8, and the next read starts at 9.
					FieldColumn fieldCol1 = new FieldColumn();
					fieldCol1.nameField = "ENDPLC";
					fieldCol1.objField = "ENDPLC";
					fieldCol1.row = row + "";
					row++;

					manMach.Add(fieldCol1);
					parmMachine.Add(manMach);
				}
			}
			catch (Exception) { }
			// out
			ArrayList[] tabRec = util.manParmMachine(parmMachine, plcDBpre, variation, jsConv, "PLCJS", row);
			parmMachine = tabRec[0];
			plcDBpre = tabRec[1];

			return parmMachine;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public Boolean putPLC(ArrayList outMach)
		{
			try
			{
				lock (objLock)
				{
					return clientPLC.putPLC(outMach);
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public int statePLC()
		{
			try
			{
				return clientPLC.getStatePLC();
			}
			catch (Exception)
			{
				// 2 is the fallback state when the client call throws.
				return 2;
			}
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public Boolean setPLC(Boolean[] parm)
		{
			try
			{
				// If the array has only one element, variation is already changed by the time the
				// index error makes this return false.
				variation = parm[0];
				jsConv = parm[1];
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void killer()
		{
			try
			{
				clientPLC.killer();
			}
			catch (Exception) { }
		}

        #region nuove properties

        public void setStation(int station)
        {
			try
			{
				clientPLC.setStation(station);
			}
			catch (Exception) { }
		}

        public int getStationAct()
        {
            try
            {
                return clientPLC.getStationAct();
            }
            catch (Exception) { }
            // Falls back to station 1 when the client call throws.
            return 1;
        }

        // nuovo per modbus
        public void setSwap(Boolean isSwap)
        {
			// The local flag is set first, so the Modbus word order in extractPLC follows it even
			// if the client call throws.
			isSwapModbus = isSwap;
			try
			{
				clientPLC.setSwap(isSwapModbus);
			}
			catch (Exception) { }
		}

		#endregion
	}
}
