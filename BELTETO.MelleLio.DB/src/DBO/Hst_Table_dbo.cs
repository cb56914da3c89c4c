/*
 * Reads rows of tables named at runtime into ADO.NET DataTables through OracleDataAdapter. Each
 * table name passes through Oracle's DBMS_ASSERT check before it is joined into the SQL.
 * GetEmptyRow returns only the column layout. The keyed overload of GetDataTableByHistID uses such
 * a table to learn column types, so key values given as text can be converted before binding.
 * GetOrgData returns the previous version of a row by finding the newest row with the same key and
 * a lower HST_ID.
 */
using Dapper;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web;

namespace BELTETO.MelleLio.DB.DBO
{
    public class Hst_Table_dbo
    {
        private OracleConnection conn;

        public Hst_Table_dbo(OracleConnection conn)
        {
            this.conn = conn;
        }

        /// <summary>
        /// Returns the name when Oracle accepts it as a qualified SQL name and throws otherwise. It
        /// costs one round trip per call.
        /// </summary>
        private string QualifiedSqlName(string name)
        {
            return conn.ExecuteScalar<string>("SELECT DBMS_ASSERT.QUALIFIED_SQL_NAME(:p_name) FROM DUAL", new { p_name = name });
        }

        /// <summary>
        /// <para>空のデータテーブル取得</para>
        /// </summary>
        public DataTable GetEmptyRow(string r_table_nm)
        {
            OracleDataAdapter da = new OracleDataAdapter();
            OracleCommand cmd = new OracleCommand();
            string sql;

            // WHERE 1=0 returns no rows, but Fill still builds every column with its .NET type.
            // This is the table that callers pass as dtEmpty.
            sql = "SELECT * FROM " + QualifiedSqlName(r_table_nm) + " T";
            sql += " WHERE 1=0";
            cmd.Connection = conn;
            cmd.CommandText = sql;
            da.SelectCommand = cmd;
            Log.WriteLine(sql, Log.MessageType_LOG);
            DataTable dt = new DataTable();
            da.Fill(dt);

            return dt;
        }

        /// <summary>
        /// <para>データテーブル取得</para>
        /// </summary>
        public DataTable GetDataTableByHistID(string r_table_nm, decimal hst_id, string screen_id, string srchSrvReqNo, bool matchedSrvReqNo = false
            , string user_id = null, string pkey_conds = null, List<TabColumnInfo> lstTColInfo = null, DataTable dtEmpty = null)
        {
            OracleDataAdapter da = new OracleDataAdapter();
            OracleCommand cmd = new OracleCommand();
            cmd.BindByName = true;
            string sql;

            sql = "SELECT * FROM " + QualifiedSqlName(r_table_nm) + " T";
            sql += " WHERE 1=1 ";

            // A hst_id of zero or less applies no HST_ID filter.
            if (hst_id > 0)
            {
                sql += " AND T.HST_ID = " + hst_id.ToString();
            }

            if (!string.IsNullOrEmpty(screen_id))
            {
                sql += " AND T.UPD_FUNC_ID = :p_screen_id";
                cmd.Parameters.Add(new OracleParameter("p_screen_id", screen_id));
            }

            if (!string.IsNullOrEmpty(user_id))
            {
                sql += " AND T.UPD_USR_ID = :p_user_id";
                cmd.Parameters.Add(new OracleParameter("p_user_id", user_id));
            }

            // The request number is a suffix match. When it is empty and matchedSrvReqNo is true,
            // only rows without a request number are returned.
            if (!string.IsNullOrEmpty(srchSrvReqNo))
            {
                sql += " AND T.UPD_SRV_REQ_NO like '%' || :p_srv_req_no";
                cmd.Parameters.Add(new OracleParameter("p_srv_req_no", srchSrvReqNo));
            }
            else if (matchedSrvReqNo)
            {
                sql += " AND T.UPD_SRV_REQ_NO IS NULL";
            }

            // Values are matched in order to the columns flagged isKey, and other columns are
            // skipped. With columns A (key), B and C (key) and the text "x,5", the query gets A =
            // :p_key0 ('x') and C = :p_key1 (5).
            if (!string.IsNullOrEmpty(pkey_conds) && lstTColInfo != null)
            {
                string[] parts = pkey_conds.Split(',');
                int idx = -1;
                foreach (TabColumnInfo colInfo in lstTColInfo)
                {
                    if (colInfo.isKey)
                    {
                        idx++;
                        if (parts.Length > idx)
                        {
                            string paramName = "p_key" + idx.ToString();
                            // Requires a dtEmpty that holds every key column. A null table or a
                            // missing column throws here.
                            Type colType = dtEmpty.Columns[colInfo.col_nm].DataType;
                            if (colType == typeof(string))
                            {
                                sql += " AND T." + colInfo.col_nm + " = :" + paramName;
                                cmd.Parameters.Add(new OracleParameter(paramName, parts[idx]));
                            }
                            else
                            {
                                sql += " AND T." + colInfo.col_nm + " = :" + paramName;
                                // Invariant culture means "1.5" converts with '.' as the decimal
                                // point in any locale. Text that does not fit the column type
                                // throws.
                                cmd.Parameters.Add(new OracleParameter(paramName, Convert.ChangeType(parts[idx], colType, CultureInfo.InvariantCulture)));
                            }
                        }

                    }
                }
            }

            cmd.Connection = conn;
            cmd.CommandText = sql;
            da.SelectCommand = cmd;
            Log.WriteLine(sql, Log.MessageType_LOG);
            DataTable dt = new DataTable();
            da.Fill(dt);

            return dt;
        }


        /// <summary>
        /// <para>指定のヘッダ情報でデータテーブルを取得</para>
        /// </summary>
        public DataTable GetDataTableByHistID(string r_table_nm, List<decimal> lst_hst_id)
        {
            OracleDataAdapter da = new OracleDataAdapter();
            OracleCommand cmd = new OracleCommand();
            string sql;

            sql = "SELECT * FROM " + QualifiedSqlName(r_table_nm);
            // The ids are joined into a quoted IN list, so one query returns all the rows. ORDER
            // BY gives ascending HST_ID.
            sql += " WHERE HST_ID in ('" + string.Join("','", lst_hst_id.ToArray()) + "')";
            sql += " ORDER BY HST_ID";
            cmd.Connection = conn;
            cmd.CommandText = sql;
            da.SelectCommand = cmd;
            Log.WriteLine(sql, Log.MessageType_LOG);
            DataTable dt = new DataTable();
            da.Fill(dt);

            // A primary key on HST_ID lets callers look rows up with Rows.Find. Setting it throws
            // if an HST_ID value repeats.
            DataColumn col = dt.Columns["HST_ID"];
            dt.PrimaryKey = new DataColumn[] { col };

            return dt;
        }


        /// <summary>
        /// <para>指定のPkeyで変更前のデータテーブルを取得</para>
        /// </summary>
        public DataRow GetOrgData(string r_table_nm, List<string> lstPKeyColNm, DataRow drSrc)
        {
            OracleDataAdapter da = new OracleDataAdapter();
            OracleCommand cmd = new OracleCommand();
            string sql;

            // Looks for the row version right before drSrc: same key, lower HST_ID.
            sql = "SELECT * FROM " + QualifiedSqlName(r_table_nm);
            sql += " WHERE HST_ID < :HST_ID";
            // This command does not set BindByName, so parameters bind by position. Each one is
            // added in the same order as its placeholder, and that order must be kept.
            cmd.Parameters.Add(new OracleParameter("HST_ID", drSrc["HST_ID"]));

            // A table without primary-key columns is matched on data_surrogate instead, so drSrc
            // must hold that column.
            if (lstPKeyColNm.Count > 0)
            {
                for (int i = 0; i < lstPKeyColNm.Count; i++)
                {
                    string colName = lstPKeyColNm[i];
                    sql += " AND ";
                    sql += colName + "= :" + colName;
                    cmd.Parameters.Add(new OracleParameter(colName, drSrc[colName]));
                }

            }
            else
            {
                string colName = "data_surrogate";
                sql += " AND ";
                sql += colName + "= :" + colName;
                cmd.Parameters.Add(new OracleParameter(colName, drSrc[colName]));

            }
            sql += " ORDER BY HST_ID desc";


            cmd.Connection = conn;
            // ROWNUM = 1 on the descending inner query keeps the highest HST_ID below that of the
            // source row.
            cmd.CommandText = "SELECT * FROM (" + sql + ") WHERE rownum = " + "1";
            da.SelectCommand = cmd;
            Log.WriteLine(sql, Log.MessageType_LOG);
            DataTable dt = new DataTable();
            da.Fill(dt);

            // Returns null when no earlier version exists, for example for a row's first insert.
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }
            return null;
        }




    }
}
