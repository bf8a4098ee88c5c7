/*
 * Gives read, insert and update access to one table in a file database through ObjectDB. The file
 * path comes from eURL and the table name is all of tabDB. Rows are returned only when
 * parseMachine accepts this connection for the calling user, and each write opens and closes its
 * own connection.
 */
using solvaZa.objectTTS;
using solvaZa.objectTTS.DB;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace solvaZa.machine
{
	public class ManSQlite
	{
		private connMachine.ConnMachine<connMachine.DataBaseParm> mach;
		private ObjectDB objectDB;

		/// <summary>
		/// The field is static, so every instance shares it and the last constructor to run sets
		/// it.
		/// </summary>
		private static String tabSQlite = "";
		private String dbSQlite_rem = "";

		private String user = "";
		private String passw = "";

		public ManSQlite(connMachine.ConnMachine<connMachine.DataBaseParm> emach)
		{
			if (SignalState.isFlsecur())
			{
				mach = emach;
				dbSQlite_rem = mach.conn.eURL;
				// Backslashes become forward slashes, so "C:\data\m.db" becomes "C:/data/m.db".
				dbSQlite_rem = dbSQlite_rem.Replace("\\", "/");

				// Unlike the server-backed classes, tabDB is not split at a dot.
				tabSQlite = mach.conn.tabDB;

				user = mach.conn.user;
				passw = mach.conn.passw;

				List<FieldColumn> fieldList = new List<FieldColumn>();
				Precision prec = new Precision();
				try
				{
					objectDB = new ObjectDB(ObjectDB.typeSqlite, dbSQlite_rem, tabSQlite, fieldList, "", user, passw, prec);
				}
				catch (Exception)  { }
			}
			else
			{
				SignalState.msgBox();
			}
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public ArrayList letDataSQlite(String field, String filter, Usr ttsUsr)
		{
			ArrayList parmMachineList = new ArrayList();
			List<ArrayList> tmList = objectDB.letTableD(field, filter);

			for (int i = 0; i < tmList.Count; i++)
			{
				parmMachineList.Add(tmList[i]);
			}

			// When parseMachine rejects this connection, all rows read are discarded.
			if (!ttsUsr.parseMachine<connMachine.ConnMachine<connMachine.DataBaseParm>>(mach, ""))
			{
				parmMachineList.Clear();
			}
			return parmMachineList;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public Boolean conSQlite()
		{
			return objectDB.conDB();
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void cloSQlite()
		{
			objectDB.cloDB();
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public Boolean putSQlite(List<FieldColumn> outMach)
		{
			Boolean flput = false;
			try
			{
				// A failed open returns false without an insert, and a thrown error also returns
				// false.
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
		public Boolean upSQlite(FieldColumn key, FieldColumn field)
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
			catch (Exception)  { }
			return flUp;
		}
	}
}
