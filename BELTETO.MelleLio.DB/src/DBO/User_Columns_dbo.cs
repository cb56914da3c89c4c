/*
 * Queries Oracle's data dictionary views for the schema of the current user and maps the rows to
 * UserColumnInfo through Dapper column aliases such as tbl_nm and col_nm. It covers primary-key
 * columns in key order, CLOB and NCLOB columns, and a column search by name or comment. Each
 * method runs one parameterised query on the shared connection and returns a list, which is empty
 * when nothing matches.
 */
using Dapper;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace BELTETO.MelleLio.DB.DBO
{
    /// <summary>
    /// <para>テーブルの物理項目名を取得するのに使用</para>
    /// </summary>
    public class User_Columns_dbo
    {
        private OracleConnection conn;
        public User_Columns_dbo(OracleConnection conn)
        {
            this.conn = conn;
        }

        /// <summary>
        /// <para>PKカラム取得</para>
        /// </summary>
        public List<UserColumnInfo> GetPKeyCols(string table_name)
        {
            DynamicParameters parameters = new DynamicParameters();
            // Sorting by position returns key columns in constraint order, the order that
            // positional key lists elsewhere depend on. A table without a primary key gives an
            // empty list. The table name is compared exactly.
            string sql = @"select t1.table_name tbl_nm, t1.column_name col_nm
from user_cons_columns t1
where t1.constraint_name in (
    select t2.constraint_name
    from user_constraints t2
    where t2.table_name =:table_name
    and t2.constraint_type = 'P')
order by t1.table_name, t1.position";
            Log.WriteLine(sql, Log.MessageType_LOG);
            parameters.Add("table_name", table_name);

            return conn.Query<UserColumnInfo>(sql, parameters, null, true, null, null).ToList();
        }


        public List<UserColumnInfo> GetLOBCols(List<string> table_names)
        {
            DynamicParameters parameters = new DynamicParameters();


            string sql = @"SELECT Col.table_name tbl_nm, Col.column_name col_nm, Col.data_type
FROM USER_TAB_COLUMNS Col
WHERE Col.DATA_TYPE in ('CLOB','NCLOB')";
            // A null or empty list returns the CLOB and NCLOB columns of every table in the
            // schema. Otherwise each name gets its own bind variable, table_nm0, table_nm1 and so
            // on, joined with OR.
            if (table_names != null && table_names.Count > 0)
            {
                List<string> lstConds = new List<string>();
                foreach (string table_nm in table_names)
                {
                    string paramName = "table_nm" + lstConds.Count.ToString();
                    lstConds.Add(string.Format("Col.Table_Name = :{0}", paramName));
                    parameters.Add(paramName, table_nm);
                }
                sql += " AND (" + string.Join(" OR ", lstConds.ToArray()) + ")";
            }
            Log.WriteLine(sql, Log.MessageType_LOG);
            return conn.Query<UserColumnInfo>(sql, parameters, null, true, null, null).ToList();
        }


        /// <summary>
        /// <para>カラムの物理項目名取得</para>
        /// </summary>
        public List<UserColumnInfo> GetUserCols(bool srchPartFlg, string table_name, string col_name)
        {
            DynamicParameters parameters = new DynamicParameters();
            List<string> conditions = new List<string>();

            // decode shortens TABLE to T and VIEW to V and passes any other table_type through
            // unchanged.
            string sql = @"SELECT Col.Table_Name tbl_nm,
decode(TblCmmt.table_type,'TABLE','T','VIEW','V',TblCmmt.table_type) obj_typ, 
TblCmmt.comments tbl_cmmt,
Col.Column_Name col_nm,
ColCmmt.comments col_cmmt,
Col.DATA_TYPE data_type,
Col.DATA_LENGTH data_length,
Col.NULLABLE nullable,
Col.char_used char_used,
Col.data_default data_default
FROM USER_TAB_COLUMNS Col
 INNER JOIN USER_TAB_COMMENTS TblCmmt ON
   Col.table_name = TblCmmt.table_name
 INNER JOIN USER_COL_COMMENTS ColCmmt ON
  Col.table_name = ColCmmt.table_name And Col.column_name = ColCmmt.column_name";

            if (!string.IsNullOrEmpty(table_name))
            {
                List<string> conds = new List<string>();
                // A '%' in the table name switches from equality to LIKE.
                if (table_name.IndexOf("%") > -1)
                {
                    conds.Add("Col.Table_Name like :table_name");
                }
                else
                {
                    conds.Add("Col.Table_Name = :table_name");
                }
                parameters.Add("table_name", table_name);
                conditions.Add("(" + string.Join(" OR ", conds.ToArray()) + ")");
            }

            if (!string.IsNullOrEmpty(col_name))
            {
                List<string> conds = new List<string>();
                // With srchPartFlg set, text without '%' is wrapped for a partial match: "AMT"
                // becomes "%AMT%". Text that already holds '%' is used as given.
                if (col_name.IndexOf("%") == -1 & srchPartFlg)
                {
                    col_name = "%" + col_name + "%";
                }

                if (col_name.IndexOf("%") > -1)
                {
                    // The same pattern is tested against both the column name and its comment, so
                    // a search by comment text also finds columns.
                    conds.Add("Col.Column_Name like :col_name");
                    conds.Add("ColCmmt.comments like :col_name");

                }
                else
                {
                    conds.Add("Col.Column_Name = :col_name");
                    conds.Add("ColCmmt.comments = :col_name");
                }
                parameters.Add("col_name", col_name);
                conditions.Add("(" + string.Join(" OR ", conds.ToArray()) + ")");
            }


            // Callers pass at least one of table_name or col_name, because the collected
            // conditions form the entire WHERE clause.
            sql += " WHERE " + string.Join(" AND ", conditions.ToArray());
            sql += " ORDER BY Col.table_name, Col.column_id";

            Log.WriteLine(sql, Log.MessageType_LOG);
            return conn.Query<UserColumnInfo>(sql, parameters, null, true, null, null).ToList();
        }


    }
}
