/*
 * Lists triggers from USER_TRIGGERS joined to USER_OBJECTS. The status column gives the trigger
 * status when the object is VALID and the object status otherwise. When MCVerTools.IsMC702AndAfter
 * rejects MCVer, each row also gets its table's defw_id from FCM_DEFW_TABLE; otherwise that column
 * is null. Filters are OR-ed together: names starting with any project ID, and either the given
 * table names or, when none are given, invalid triggers.
 */
using Dapper;
using Oracle.ManagedDataAccess.Client;
using System.Collections.Generic;
using System.Linq;

namespace BELTETO.MelleLio.DB.DBO
{
	// DB Trigger[user_triggers]
	public class User_Triggers_dbo
	{
		OracleConnection conn;

		public User_Triggers_dbo(OracleConnection conn)
		{
			this.conn = conn;
		}

		/// <summary>
		/// FCM以下のDB内のユーザトリガ一覧を取得します
		/// </summary>
		/// <returns></returns>
		public List<TriggerInfo> GetUserTriggers(string MCVer, List<string> lstProjId, List<string> table_names)
		{
			var param = new DynamicParameters();

			List<string> where = new List<string>();
			List<string> trg_where = new List<string>();

			string sql = @"";

			if (MCVerTools.IsMC702AndAfter(MCVer))
			{
				sql = @"SELECT T.trigger_name,T.table_owner,T.table_name, 
                        decode(O.status,'VALID',T.status,O.status) status,
                        null defw_id
                        FROM USER_TRIGGERS T 
                        INNER JOIN USER_OBJECTS O ON T.trigger_name = o.object_name";
			}
			else
			{
				sql = @"SELECT T.trigger_name,T.table_owner,T.table_name, 
                        decode(O.status,'VALID',T.status,O.status) status,
                        DEFW.defw_id
                        FROM USER_TRIGGERS T 
                        INNER JOIN USER_OBJECTS O ON T.trigger_name = o.object_name
                        LEFT JOIN FCM_DEFW_TABLE DEFW ON T.table_name = DEFW.TABLE_NAME";
			}

			if (lstProjId != null)
			{
				foreach (string projId in lstProjId)
				{
					// Numbered names proj_id0, proj_id1 and so on give each ID its own bind
					// variable, and each ID is matched as a name prefix.
					string paramName = "proj_id" + trg_where.Count;
					param.Add(paramName, projId + "%");
					trg_where.Add(@"T.trigger_name like :" + paramName);
				}
			}

			if (trg_where.Count > 0)
			{
				where.Add(string.Join(" OR ", trg_where.ToArray()));
			}

			if (table_names != null && table_names.Count > 0)
			{
				// Dapper expands the list into one bind parameter per element for the IN clause.
				param.Add("table_names", table_names);
				where.Add("T.TABLE_NAME in :table_names");
			}
			else
			{
				where.Add("O.status = 'INVALID'");
			}


			// Example: IDs A and B with no table names give WHERE T.trigger_name like :proj_id0 OR
			// T.trigger_name like :proj_id1 OR O.status = 'INVALID'.
			sql = sql
				+ " WHERE " + string.Join(" OR ", where.ToArray());
			Log.WriteLine(sql, Log.MessageType_LOG);

			return conn.Query<TriggerInfo>(sql, param).ToList();
		}
	}
}
