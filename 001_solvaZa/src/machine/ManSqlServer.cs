using solvaZa.objectTTS;
using solvaZa.objectTTS.DB;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace solvaZa.machine
{
	/// <summary>
	/// Adapter for one SQL Server table. tabDB must be written "database.table".
	/// </summary>
	public class ManSqlServer
	{
		private connMachine.ConnMachine<connMachine.DataBaseParm> mach;
		private ObjectDB objectDB;

		private String ipUrlSqlServer = "";

		/// <summary>
		/// This field is static, so every instance shares the table name of the most recently
		/// constructed one.
		/// </summary>
		private static String tabSqlServer = "";
		private String dbSqlServer = "";
		private String user = "";
		private String passw = "";

		public ManSqlServer(connMachine.ConnMachine<connMachine.DataBaseParm> emach)
		{
			if (SignalState.isFlsecur())
			{
				mach = emach;

				ipUrlSqlServer = mach.conn.eURL;

				int ipnt = mach.conn.tabDB.IndexOf(".");
				// If there is no dot, objectDB stays null and every later call on this instance
				// throws.
				if (ipnt != -1)
				{
					dbSqlServer = mach.conn.tabDB.Substring(0, ipnt);
					tabSqlServer = mach.conn.tabDB.Substring(ipnt + 1);

					user = mach.conn.user;
					passw = mach.conn.passw;

					List<FieldColumn> fieldList = new List<FieldColumn>();
					Precision prec = new Precision();
					try
					{
						objectDB = new ObjectDB(ObjectDB.typeSqlServer, dbSqlServer, tabSqlServer, fieldList, ipUrlSqlServer, user, passw, prec);
					}
					catch (Exception)  { }
				}
			}
			else
			{
				SignalState.msgBox();
			}
		}

		/// <summary>
		/// Rows are returned only if ttsUsr accepts this machine. Otherwise the list is emptied
		/// after the query.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public ArrayList letDataSqlServer(String field, String filter, Usr ttsUsr)
		{
			ArrayList parmMachineList = new ArrayList();
			List<ArrayList> tmList = objectDB.letTableD(field, filter);

			for (int i = 0; i < tmList.Count; i++)
			{
				parmMachineList.Add(tmList[i]);
			}

			if (!ttsUsr.parseMachine<connMachine.ConnMachine<connMachine.DataBaseParm>>(mach, ""))
			{
				parmMachineList.Clear();
			}

			return parmMachineList;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public Boolean conSqlServer()
		{
			return objectDB.conDB();
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void cloSqlServer()
		{
			objectDB.cloDB();
		}

		/// <summary>
		/// Each insert opens and closes its own connection. A failed connect returns false.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public Boolean putSqlServer(List<FieldColumn> outMach)
		{
			Boolean flput = false;
			try
			{
				if (objectDB.conDB())
				{
					flput = objectDB.insertDB(outMach, false);

					objectDB.cloDB();
				}
			}
			catch (Exception) { }
			return flput;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public Boolean upSqlServer(FieldColumn key, FieldColumn field)
		{
			Boolean flUp = false;
			try
			{
				if (objectDB.conDB())
				{
					// updateDB takes the field first and the key second.
					flUp = objectDB.updateDB(field, key);

					objectDB.cloDB();
				}
			}
			catch (Exception) { }
			return flUp;
		}
	}
}
