/*
 * Gives one database table read, insert and update access through ObjectDB, with table data rows
 * returned only to users that parseMachine accepts for this connection. tabDB names the target as
 * "database.table", and eURL, user and password are passed straight to ObjectDB.
 */
using solvaZa.objectTTS;
using solvaZa.objectTTS.DB;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace solvaZa.machine
{
	public class ManPostgreSQL
	{
		private connMachine.ConnMachine<connMachine.DataBaseParm> mach;
		private ObjectDB objectDB;

		private String ipUrlPostgreSQL = "";
		/// <summary>
		/// The field is static, so every instance shares it and each constructor given a dotted
		/// tabDB overwrites it.
		/// </summary>
		private static String tabPostgreSQL = "";
		private String dbPostgreSQL = "";
		private String user = "";
		private String passw = "";

		public ManPostgreSQL(connMachine.ConnMachine<connMachine.DataBaseParm> emach)
		{
			if (SignalState.isFlsecur())
			{
				mach = emach;

				ipUrlPostgreSQL = mach.conn.eURL;

				// tabDB is split at the first dot. For example, "plant.readings" gives database
				// "plant" and table "readings", and "a.b.c" gives "a" and "b.c". With no dot, no
				// ObjectDB is created.
				int ipnt = mach.conn.tabDB.IndexOf(".");
				if (ipnt != -1)
				{
					dbPostgreSQL = mach.conn.tabDB.Substring(0, ipnt);
					tabPostgreSQL = mach.conn.tabDB.Substring(ipnt + 1);

					user = mach.conn.user;
					passw = mach.conn.passw;

					List<FieldColumn> fieldList = new List<FieldColumn>();
					Precision prec = new Precision();
					try
					{
						objectDB = new ObjectDB(ObjectDB.typePostgreSQL, dbPostgreSQL, tabPostgreSQL, fieldList, ipUrlPostgreSQL, user, passw, prec);	
					}
					catch (Exception)  { }
				}
			}
			else
			{
				SignalState.msgBox();
			}
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public ArrayList letDataPostgreSQL(String field, String filter, Usr ttsUsr)
		{
			ArrayList parmMachineList = new ArrayList();
			List<ArrayList> tmList = objectDB.letTableD(field, filter);

			for (int i = 0; i < tmList.Count; i++)
			{
				parmMachineList.Add(tmList[i]);
			}

			// When parseMachine rejects this connection for ttsUsr, the caller gets an empty list.
			if (!ttsUsr.parseMachine<connMachine.ConnMachine<connMachine.DataBaseParm>>(mach, ""))
			{
				parmMachineList.Clear();
			}

			return parmMachineList;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public Boolean conPostgreSQL()
		{
			return objectDB.conDB();
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void cloPostgreSQL()
		{
			objectDB.cloDB();
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public Boolean putPostgreSQL(List<FieldColumn> outMach)
		{
			Boolean flput = false;
			try
			{
				// Each insert opens and closes its own connection, so callers need not call
				// conPostgreSQL first. A failed open returns false with nothing written.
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
		public Boolean upPostgreSQL(FieldColumn key, FieldColumn field)
		{
			Boolean flUp = false;
			try
			{
				if (objectDB.conDB())
				{
					// updateDB takes the field first and the key second, the reverse of this
					// method's parameter order.
					flUp = objectDB.updateDB(field, key);

					objectDB.cloDB();
				}
			}
			catch (Exception) { }
			return flUp;
		}
	}
}
