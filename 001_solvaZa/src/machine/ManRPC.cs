/*
 * Forwards requested field names to DllSinumerik through the shared StructRPC, then wraps its
 * reply string as a single varRPC row. The request list is replaced on every call, and respRPC
 * runs under a lock shared by all instances. State queries and shutdown go straight to
 * dllSinumerik.
 */
using solvaZa.objectTTS;
using solvaZa.objectTTS.DB;
using solvaZa.socketIP;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace solvaZa.machine
{
	public class ManRPC
	{
		/// <summary>
		/// The lock is static, so respRPC calls are serialized across every ManRPC instance, not
		/// just this one.
		/// </summary>
		public static Object objLock = new Object();

		private int row;

		private connMachine.ConnMachine<connMachine.RPCparm> machconn;

		private connMachine.StructRPC structRPC = null;
		private List<String> fieldList = null;

		private DllSinumerik dllSinumerik = null;
		private UtilitySock util = null;

		public ManRPC(connMachine.ConnMachine<connMachine.RPCparm> emachconn, SystemLog elogSys)
		{
			if (SignalState.isFlsecur())
			{
				machconn = emachconn;

				util = new UtilitySock();

				structRPC = new connMachine.StructRPC();

				structRPC.hostID = machconn.conn.hostID;
				structRPC.machineID = machconn.conn.machineID;
				structRPC.machineIP = util.ipDenorm(machconn.conn.machineIP);

				// row starts at 1 and advances only when a non-empty reply arrives.
				row = 1;

				dllSinumerik = new DllSinumerik(structRPC, machconn.type);
			}
			else
			{
				SignalState.msgBox();
			}
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public ArrayList extractRPC(List<String> field)
		{
			fieldList = field;

			// Clearing first stops fields from an earlier call from being requested again.
			structRPC.requestRPC.Clear();

			for (int i = 0; i < fieldList.Count; i++)
			{
				structRPC.requestRPC.Add(fieldList[i]);
			}

			ArrayList parmRPC = new ArrayList();
			ArrayList manRPCleft = new ArrayList();

			FieldColumn fieldColRPC = null;

			lock (objLock)
			{
				structRPC.responseRPC = dllSinumerik.respRPC();
			}

			if (structRPC.responseRPC.Length > 0)
			{
				fieldColRPC = new FieldColumn();
				fieldColRPC.nameField = "varRPC";
				fieldColRPC.objField = structRPC.responseRPC;
				fieldColRPC.row = row + "";

				manRPCleft.Add(fieldColRPC);
				row++;
			}
			// The group is added even when empty, so callers always receive exactly one group.
			parmRPC.Add(manRPCleft);

			return parmRPC;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public int stateRPC()
		{
			try
			{
				if (dllSinumerik != null)
				{
					return dllSinumerik.getStateRPC();
				}
			}
			catch (Exception)
			{
				return 2;
			}

			// Returns 1 when dllSinumerik was never created and 2 when the query throws.
			return 1;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void killer()
		{
			try
			{
				if(dllSinumerik != null) { 
					dllSinumerik.killer(); 
				}
			}
			catch (Exception) { }
		}
	}
}
