/*
 * Reads rows of the FCT_HST_HEADER history header table, plus the latest operation-history rows,
 * through one Oracle connection supplied by the caller. Most queries select the same six header
 * columns and leave out rows whose TABLE_NAME is FCT_LOGIN_R, while GetLoginHstId selects only
 * those rows, and Dapper maps the results to FctHstHeaderInfo. SrchOprHistory instead fills a
 * DataTable through OracleDataAdapter. The capped lookups wrap an ordered inner query in an outer
 * SELECT with a ROWNUM limit, so the cap applies after sorting by HST_ID. HST_ID is both the sort
 * key and the range bound, so ids returned by GetLoginHstId or Fct_Login_R_dbo can be passed back
 * as bounds here.
 */
using Dapper;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace BELTETO.MelleLio.DB.DBO
{
    public class Fct_Hst_Header_dbo
    {
        /// <summary>
        /// Shared by every method of this object; no method here opens, closes or disposes it.
        /// </summary>
        private OracleConnection conn;

        public Fct_Hst_Header_dbo(OracleConnection conn)
        {
            this.conn = conn;
        }

        /// <summary>
        /// Oracle's DBMS_ASSERT.QUALIFIED_SQL_NAME returns the input when it is a valid qualified
        /// SQL name and raises an error otherwise, so the caller's query fails before the name is
        /// spliced into SQL text. Each call costs one extra round trip.
        /// </summary>
        private string QualifiedSqlName(string name)
        {
            return conn.ExecuteScalar<string>("SELECT DBMS_ASSERT.QUALIFIED_SQL_NAME(:p_name) FROM DUAL", new { p_name = name });
        }

        /// <summary>
        /// <para>履歴ヘッダー取得</para>
        /// </summary>
        public List<FctHstHeaderInfo> GetHstHeaderByActionId(string action_id)
        {
            DynamicParameters parameters = new DynamicParameters();
            List<string> conditions = new List<string>();

            // Returns every non-login header row of one action, in no guaranteed order, because no
            // ORDER BY is added.
            string sql = "SELECT HST_ID, TABLE_NAME, ACTION_ID, HST_TYPE, HST_TIME, HST_USER_ID FROM FCT_HST_HEADER ";
            sql += " WHERE ACTION_ID = :p_action_id";
            parameters.Add("p_action_id", action_id);
            sql += " AND TABLE_NAME <> 'FCT_LOGIN_R'";
            Log.WriteLine(sql, Log.MessageType_LOG);

            // Buffered query: all rows are read before ToList, so the connection is free again
            // when this returns.
            return conn.Query<FctHstHeaderInfo>(sql, parameters, null, true, null, null).ToList();
        }

        /// <summary>
        /// <para>履歴ヘッダー取得</para>
        /// </summary>
        public List<FctHstHeaderInfo> GetHstHeaderByExecHistId(string user_id, decimal exec_st_login_histId, decimal exec_end_login_histId)
        {
            DynamicParameters parameters = new DynamicParameters();
            List<string> conditions = new List<string>();

            string sql = "SELECT HST_ID, TABLE_NAME, ACTION_ID, HST_TYPE, HST_TIME, HST_USER_ID FROM FCT_HST_HEADER ";
            sql += " WHERE HST_USER_ID = :p_user_id";
            parameters.Add("p_user_id", user_id);
            // Both bounds are exclusive, so the login rows at the two ends drop out: start 100 and
            // end 105 yield HST_ID 101 to 104.
            sql += " AND HST_ID > " + exec_st_login_histId.ToString();
            sql += " AND HST_ID < " + exec_end_login_histId.ToString();
            sql += " AND TABLE_NAME <> 'FCT_LOGIN_R'";
            Log.WriteLine(sql, Log.MessageType_LOG);

            return conn.Query<FctHstHeaderInfo>(sql, parameters, null, true, null, null).ToList();
        }

        /// <summary>
        /// <para>履歴ヘッダー取得</para>
        /// </summary>
        public List<FctHstHeaderInfo> GetHstHeaderByTableName(string user_id, 
            string table_name, string srv_req_no, List<TabColumnInfo> lstPkey, string pkey, string upd_cntr, decimal last_login_hst_id)
        {
            DynamicParameters parameters = new DynamicParameters();
            List<string> conditions = new List<string>();

            // Returns a list of at most one row: the newest matching header below
            // last_login_hst_id.
            string sql = "SELECT HST_ID, TABLE_NAME, ACTION_ID, HST_TYPE, HST_TIME, HST_USER_ID FROM FCT_HST_HEADER ";
            sql += " WHERE table_name <> 'FCT_LOGIN_R'";

            if (!string.IsNullOrEmpty(user_id))
            {
                sql += " AND hst_user_id = :p_user_id";
                parameters.Add("p_user_id", user_id);
            }

            if (!string.IsNullOrEmpty(table_name))
            {
                // The TABLE_NAME comparison is case-sensitive, so a lower-case input still matches
                // the stored upper-case name.
                table_name = table_name.ToUpper();
                sql += " AND table_name = :p_table_name";
                parameters.Add("p_table_name", table_name);

                // The EXISTS subquery on the history table itself is only added when at least one
                // detail filter is given. It is tied to the header row through HST_ID.
                if (!string.IsNullOrEmpty(srv_req_no) || !string.IsNullOrEmpty(upd_cntr) || !string.IsNullOrEmpty(pkey))
                {
                    // The checked name is used both after FROM and as the qualifier of HST_ID in
                    // the correlation.
                    string tableRef = QualifiedSqlName(table_name);
                    sql += " AND EXISTS (SELECT 1 FROM " + tableRef + " WHERE FCT_HST_HEADER.HST_ID = " + tableRef + ".HST_ID";

                    if (!string.IsNullOrEmpty(srv_req_no))
                    {
                        // Concatenating '%' in front gives a suffix match: "123" matches "R-0123"
                        // but not "1234".
                        sql += " AND UPD_SRV_REQ_NO like '%' || :p_srv_req_no";
                        parameters.Add("p_srv_req_no", srv_req_no);
                    }
                    if (!string.IsNullOrEmpty(upd_cntr))
                    {
                        int cntr;
                        // upd_cntr has two uses. Numeric text is compared with UPD_CNTR, so "5"
                        // gives UPD_CNTR =5. Any other text is upper-cased and compared with
                        // HST_TYPE, so "abc" binds 'ABC'.
                        if (int.TryParse(upd_cntr, out cntr))
                        {
                            sql += " AND UPD_CNTR =" + upd_cntr;
                        }
                        else
                        {
                            sql += " AND HST_TYPE = :p_hst_type";
                            parameters.Add("p_hst_type", upd_cntr.ToUpper());
                        }
                    }
                    if (!string.IsNullOrEmpty(pkey) && lstPkey != null)
                    {
                        // Values are paired with lstPkey by position, and the extras on either
                        // side are ignored. With three key columns and pkey "A,B", only the first
                        // two columns are filtered.
                        string[] parts = pkey.Split(',');

                        for (int i = 0; i < Math.Min(lstPkey.Count, parts.Length); i++)
                        {
                            string colName = lstPkey[i].col_nm;
                            sql += " AND ";
                            sql += colName + "= :" + colName;
                            // The SQL uses the bare column name as the placeholder. Dapper strips
                            // a leading ':' from DynamicParameters names, so this binds to it.
                            parameters.Add(":" + colName, parts[i]);
                        }

                    }
                    sql += ")";

                }

            }

            // Zero or a negative value means no upper bound.
            if (last_login_hst_id > 0)
            {
                sql += " AND HST_ID < " + last_login_hst_id.ToString();
            }

            sql += " ORDER BY HST_ID desc";


            // ROWNUM is applied outside the ordered query. Applying it in the same SELECT would
            // cut rows before sorting and would not reliably keep the highest HST_ID.
            sql = "SELECT * FROM (" + sql + ") WHERE rownum <= " + "1";

            Log.WriteLine(sql, Log.MessageType_LOG);

            return conn.Query<FctHstHeaderInfo>(sql, parameters, null, true, null, null).ToList();
        }

        /// <summary>
        /// <para>LOGIN結果を取得</para>
        /// <para>LIMIT 0～300</para>
        /// </summary>
        public List<FctHstHeaderInfo> GetHstHeaderByUserIdAsc(string user_id, decimal last_login_hst_id, bool dac_flg)
        {
            DynamicParameters parameters = new DynamicParameters();
            List<string> conditions = new List<string>();

            // Pages forward: up to 300 rows after last_login_hst_id, in ascending order. The
            // largest HST_ID of one page can serve as the start of the next.
            string sql = "SELECT HST_ID, TABLE_NAME, ACTION_ID, HST_TYPE, HST_TIME, HST_USER_ID FROM FCT_HST_HEADER ";
            sql += " WHERE table_name <> 'FCT_LOGIN_R'";

            if (!string.IsNullOrEmpty(user_id))
            {
                sql += " AND hst_user_id = :p_user_id";
                parameters.Add("p_user_id", user_id);
            }

            //DA情報を含むかどうか
            if (!dac_flg)
            {
                // When dac_flg is false, history of tables whose names begin with MAT_DA_ is left
                // out.
                sql += " AND table_name not like 'MAT_DA_%'";
            }

            if (last_login_hst_id > 0)
            {
                sql += " AND HST_ID > " + last_login_hst_id.ToString();
            }

            sql += " ORDER BY HST_ID asc";


            // The cap of 300 is applied after the ascending sort, so the page holds the lowest ids
            // above the bound.
            sql = "SELECT * FROM (" + sql + ") WHERE rownum <= " + "300";

            Log.WriteLine(sql, Log.MessageType_LOG);

            return conn.Query<FctHstHeaderInfo>(sql, parameters, null, true, null, null).ToList();
        }


        /// <summary>
        /// <para>LOGIN結果を取得</para>
        /// <para>LIMIT 0～500</para>
        /// </summary>
        public List<FctHstHeaderInfo> GetHstHeaderByUserId(string user_id, DateTime? start_time, DateTime? end_time, decimal login_hst_id, bool dac_flg, bool desc_flg)
        {
            DynamicParameters parameters = new DynamicParameters();
            List<string> conditions = new List<string>();

            // Returns up to 500 rows filtered by user, time range and an HST_ID window, in the
            // order that desc_flg selects.
            string sql = "SELECT HST_ID, TABLE_NAME, ACTION_ID, HST_TYPE, HST_TIME, HST_USER_ID FROM FCT_HST_HEADER ";
            sql += " WHERE table_name <> 'FCT_LOGIN_R'";

            if (!string.IsNullOrEmpty(user_id))
            {
                sql += " AND hst_user_id = :p_user_id";
                parameters.Add("p_user_id", user_id);
            }

            if (start_time != null)
            {
                // Times are written as literals whose format matches the to_date mask in 24-hour
                // form. Both time bounds are inclusive.
                sql += " AND hst_time >= to_date('" + start_time.Value.ToString("yyyy/MM/dd HH:mm:ss") + "','yyyy/MM/dd HH24:mi:ss')";
            }
            if (end_time != null)
            {
                sql += " AND hst_time <= to_date('" + end_time.Value.ToString("yyyy/MM/dd HH:mm:ss") + "','yyyy/MM/dd HH24:mi:ss')";
            }

            //DA情報を含むかどうか
            if (!dac_flg)
            {
                sql += " AND table_name not like 'MAT_DA_%'";
            }

            // Limits the width of the HST_ID window to search, not the number of rows; the row cap
            // is the 500 below.
            int maxCnt = 100000;

            if (login_hst_id > 0)
            {
                // Descending case: with login_hst_id 250000 the window is 150000 < HST_ID <
                // 250000. With 100000 or less, only the upper bound applies.
                if (desc_flg)
                {
                    sql += " AND HST_ID < " + login_hst_id.ToString();

                    if (login_hst_id > maxCnt)
                    {
                        sql += " AND HST_ID > " + (login_hst_id - maxCnt).ToString();
                    }
                }
                else
                {
                    // Ascending case: only a lower bound, and the 500-row cap limits the result.
                    sql += " AND HST_ID > " + login_hst_id.ToString();
                }
            }
            //ログイン結果はひとつのみが、正しくIDが取得できない場合
            else
            {
                // Without a login id, the newest ids of the whole table, not only this user's, set
                // the window. A maximum of 500000 gives HST_ID > 400000.
                string sql2 = "SELECT MAX(hst_id) FROM fct_hst_header";
                var hst_id = conn.ExecuteScalar(sql2);
                // MAX over an empty table returns NULL, which arrives as DBNull. In that case no
                // HST_ID bound is added.
                decimal? hst_id_chk = hst_id == DBNull.Value ? (decimal?)null : Convert.ToDecimal(hst_id);
                if (hst_id_chk != null)
                {
                    sql += " AND HST_ID > " + ((decimal?)hst_id_chk - maxCnt).ToString();
                }
            }

            if (desc_flg)
            {
                sql += " ORDER BY HST_ID desc";
            }
            else
            {
                sql += " ORDER BY HST_ID asc";
            }



            // The 500-row cap is taken after ordering, so the result holds the rows nearest the
            // bound in the chosen direction.
            sql = "SELECT * FROM (" + sql + ") WHERE rownum <= " + "500";

            Log.WriteLine(sql, Log.MessageType_LOG);

            return conn.Query<FctHstHeaderInfo>(sql, parameters, null, true, null, null).ToList();
        }

        /// <summary>
        /// <para>ログイン情報のFCT_LOGIN_Rのヘッダー情報を取得</para>
        /// </summary>
        public List<FctHstHeaderInfo> GetLoginHstId(string user_id, decimal hst_id)
        {
            DynamicParameters parameters = new DynamicParameters();
            List<string> conditions = new List<string>();

            // Finds the nearest FCT_LOGIN_R header strictly below hst_id. The result is a list of
            // zero or one row.
            string sql = "SELECT HST_ID, TABLE_NAME, ACTION_ID, HST_TYPE, HST_TIME, HST_USER_ID FROM FCT_HST_HEADER ";
            sql += " WHERE table_name = 'FCT_LOGIN_R'";

            if (!string.IsNullOrEmpty(user_id))
            {
                sql += " AND hst_user_id = :p_user_id";
                parameters.Add("p_user_id", user_id);
            }
            sql += " AND HST_ID < " + hst_id.ToString();
            sql += " ORDER BY HST_ID desc";

            sql = "SELECT * FROM (" + sql + ") WHERE rownum <= " + "1";

            Log.WriteLine(sql, Log.MessageType_LOG);

            return conn.Query<FctHstHeaderInfo>(sql, parameters, null, true, null, null).ToList();
        }

        /// <summary>
        /// <para>最新10件の操作履歴を取得してくる</para>
        /// </summary>
        public DataTable SrchOprHistory(string user_id, string screen_id, string action_id, string srchSrvReqNo)
        {
            DynamicParameters parameters = new DynamicParameters();
            List<string> conditions = new List<string>();

            // Uses plain ADO.NET so that the result keeps every column of FCT_OPRHISTORY in a
            // DataTable.
            OracleDataAdapter da = new OracleDataAdapter();
            OracleCommand cmd = new OracleCommand();
            // ODP.NET binds parameters by position unless BindByName is set. With it set, each
            // :name maps to the parameter of that name, whatever set of optional filters is
            // active.
            cmd.BindByName = true;

            string sql = "SELECT T.* from FCT_OPRHISTORY T ";
            // The LEFT JOIN keeps operations without a service request. When srchSrvReqNo is
            // given, its LIKE filter drops those rows again.
            sql += " LEFT JOIN FCT_SRV_REQUEST R ON T.ACTION_ID = R.ACTION_ID";
            // The always-true condition lets each optional filter begin with AND.
            sql += " WHERE 1=1";
            if (!string.IsNullOrEmpty(user_id))
            {
                sql += " AND T.user_id = :p_user_id";
                cmd.Parameters.Add(new OracleParameter("p_user_id", user_id));
            }
            if (!string.IsNullOrEmpty(screen_id))
            {
                sql += " AND T.SCREEN_ID = :p_screen_id";
                cmd.Parameters.Add(new OracleParameter("p_screen_id", screen_id));
            }
            if (!string.IsNullOrEmpty(action_id))
            {
                sql += " AND T.ACTION_ID like '%' || :p_action_id";
                cmd.Parameters.Add(new OracleParameter("p_action_id", action_id));
            }

            if (!string.IsNullOrEmpty(srchSrvReqNo))
            {
                sql += " AND R.SRV_REQ_NO like '%' || :p_srv_req_no";
                cmd.Parameters.Add(new OracleParameter("p_srv_req_no", srchSrvReqNo));
            }

            // Keeps only operations that recorded at least one header row other than a login row.
            sql += " AND exists(select 1 from FCT_HST_HEADER H where H.ACTION_ID = T.ACTION_ID AND H.TABLE_NAME<> 'FCT_LOGIN_R')";
            sql += " ORDER BY access_ts DESC";

            cmd.Connection = conn;
            // Returns the 10 rows with the latest access_ts. The log line below records the inner
            // query without this wrapper.
            cmd.CommandText = "SELECT * FROM (" + sql + ") WHERE rownum <= " + "10";
            da.SelectCommand = cmd;
            Log.WriteLine(sql, Log.MessageType_LOG);
            DataTable dt = new DataTable();
            da.Fill(dt);

            return dt;
        }

    }
}
