/*
 * Finds the FCT_LOGIN_R rows around a history id and pairs them into the HST_ID range of one
 * execution. GetExecStartHstId takes the nearest row with EXEC_FLG '1' at or below the id, and
 * GetExecEndHstId takes the nearest row with EXEC_FLG '0' at or above it. GetExecHistId calls both
 * and returns their ids only when the two rows share LOGIN_SEQ; otherwise it leaves both outputs
 * at zero. The pair fits the exclusive bounds of Fct_Hst_Header_dbo.GetHstHeaderByExecHistId.
 */
using Dapper;
using Oracle.ManagedDataAccess.Client;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace BELTETO.MelleLio.DB.DBO
{
    public class Fct_Login_R_dbo
    {
        private OracleConnection conn;

        public Fct_Login_R_dbo(OracleConnection conn)
        {
            this.conn = conn;
        }

        /// <summary>
        /// <para>ログイン情報のFCT_LOGIN_Rのヘッダー情報を取得</para>
        /// </summary>
        public FctLoginRInfo GetExecStartHstId(string user_id, decimal hst_id)
        {
            DynamicParameters parameters = new DynamicParameters();
            List<string> conditions = new List<string>();

            // Searches downward and includes hst_id itself, so a start row whose HST_ID equals the
            // input is found.
            string sql = "SELECT HST_ID, USER_ID, LAST_REQ_TM, EXEC_FLG, LOGIN_TM, LOGIN_SEQ  FROM FCT_LOGIN_R ";
            sql += " WHERE USER_ID = :p_user_id";
            parameters.Add("p_user_id", user_id);
            sql += " AND EXEC_FLG = '1'";
            sql += " AND HST_ID <=" + hst_id.ToString();
            sql += " ORDER BY HST_ID desc";

            // ROWNUM is applied after the descending sort, which keeps the closest row.
            sql = "SELECT * FROM (" + sql + ") WHERE rownum <= " + "1";

            Log.WriteLine(sql, Log.MessageType_LOG);

            List<FctLoginRInfo> lst = conn.Query<FctLoginRInfo>(sql, parameters, null, true, null, null).ToList();
            // Returns null when the user has no start row at or below hst_id.
            if (lst.Count > 0)
            {
                return lst[0];
            }
            return null;
        }

        /// <summary>
        /// <para>ログイン情報のFCT_LOGIN_Rのヘッダー情報を取得</para>
        /// </summary>
        public FctLoginRInfo GetExecEndHstId(string user_id, decimal hst_id)
        {
            DynamicParameters parameters = new DynamicParameters();
            List<string> conditions = new List<string>();

            // Mirrors the start lookup: it searches upward and includes hst_id.
            string sql = "SELECT HST_ID, USER_ID, LAST_REQ_TM, EXEC_FLG, LOGIN_TM, LOGIN_SEQ  FROM FCT_LOGIN_R ";
            sql += " WHERE USER_ID = :p_user_id";
            parameters.Add("p_user_id", user_id);
            sql += " AND EXEC_FLG = '0'";
            sql += " AND HST_ID >=" + hst_id.ToString();
            sql += " ORDER BY HST_ID asc";

            sql = "SELECT * FROM (" + sql + ") WHERE rownum <= " + "1";

            Log.WriteLine(sql, Log.MessageType_LOG);

            List<FctLoginRInfo> lst = conn.Query<FctLoginRInfo>(sql, parameters, null, true, null, null).ToList();
            if (lst.Count > 0)
            {
                return lst[0];
            }
            return null;
        }

        /// <summary>
        /// <para>同じログイン情報の実行中の開始hst_idと終了のhst_idを取得</para>
        /// </summary>
        public void GetExecHistId(string user_id, decimal hst_id, out decimal login_st_histId, out decimal login_end_histId)
        {

            // Zero in both outputs means that no matching pair was found.
            login_st_histId = 0;
            login_end_histId = 0;

            FctLoginRInfo st = GetExecStartHstId(user_id, hst_id);
            FctLoginRInfo en = GetExecEndHstId(user_id, hst_id);

            if (st != null && en != null)
            {
                // Start HST_ID 100 and end 130 with LOGIN_SEQ 7 on both give the outputs (100,
                // 130). If the end row had LOGIN_SEQ 8, both outputs would stay 0.
                if (st.login_seq == en.login_seq)
                {

                    login_st_histId = st.hst_id;
                    login_end_histId = en.hst_id;
                }
            }
        }
    }
}
