/*
 * Runs queries on an Oracle connection supplied by the caller. It lists tables and views with
 * their comments from USER_TAB_COMMENTS, fills a DataTable from arbitrary SELECT text, and counts
 * the rows such text returns. GetSQL reads SQL from a file and strips trailing terminators so the
 * text can be passed to GetDataTable or GetCount. ExportToCsv writes a DataTable to a UTF-8 CSV
 * file. Every query is logged before it runs, and the class never opens or closes the connection
 * itself.
 */
using Dapper;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace BELTETO.MelleLio.DB.DBO
{
    // DB table[user_tables]
    public class User_Tables_dbo
    {
        OracleConnection conn;

		public User_Tables_dbo(OracleConnection conn)
        {
			this.conn = conn;
        }

		/// <summary>
		/// DB内のユーザテーブル一覧を取得します
		/// </summary>
		/// <returns></returns>
		public List<TableInfo> GetUserTables(bool srchPartFlg, string table_name)
		{
			var param = new DynamicParameters();

			List<string> where = new List<string>();

			string sql = @"SELECT table_name tbl_nm, 
decode(table_type,'TABLE','T','VIEW','V',table_type) obj_typ, 
comments cmmt 
FROM  USER_TAB_COMMENTS TblCmmt";

			// With srchPartFlg true, "EMP" becomes "%EMP%"; a name that already contains % is used
			// as given. A null table_name throws here.
			if (table_name.IndexOf("%") == -1 && srchPartFlg)
			{
				table_name = "%" + table_name + "%";
			}

			// The one value is matched against both the name and the comment, so a table is
			// returned if either one matches.
			if (table_name.IndexOf("%") > -1)
			{
				where.Add("table_name like :table_name");
				where.Add("comments like :table_name");
			}
			else
			{
				where.Add("table_name = :table_name");
				where.Add("comments = :table_name");
			}

			param.Add("table_name", table_name);

			// Names starting with BIN$ are dropped objects in Oracle's recycle bin, and they are
			// excluded.
			sql = sql
				+ " WHERE table_name not like 'BIN$%' AND ("
				+ string.Join(" OR ", where.ToArray()) + ")";
			Log.WriteLine(sql, Log.MessageType_LOG);

			return conn.Query<TableInfo>(sql, param).ToList();
		}

		/// <summary>
		/// OracleDBReaderにより、SELECT SQLを実行し、結果をDataTableを返却する。
		/// </summary>
		/// <returns></returns>
		public DataTable GetDataTable(string strSQL)
		{
			var da = new Oracle.ManagedDataAccess.Client.OracleDataAdapter();

			var oraCommand = new Oracle.ManagedDataAccess.Client.OracleCommand();

			oraCommand.Connection = conn;
			oraCommand.CommandText = strSQL;

			da.SelectCommand = oraCommand;

			Log.WriteLine(strSQL, Log.MessageType_LOG);
			var _dt = new DataTable();
			da.Fill(_dt);
			return _dt;
		}

		/// <summary>
		/// OracleDBReaderにより、SELECT SQLを実行し、結果をCountして返却する。
		/// </summary>
		/// <param name="strSQL"></param>
		/// <returns></returns>
		public int GetCount(string strSQL)
		{

			var da = new Oracle.ManagedDataAccess.Client.OracleDataAdapter();
			var oraCommand = new Oracle.ManagedDataAccess.Client.OracleCommand();

			oraCommand.Connection = conn;
			// Wrapping the text as a subquery counts its rows without changing it, but a trailing
			// terminator in strSQL would break the wrapper. The log shows the unwrapped text, and
			// ExecuteScalar needs conn to be open already.
			oraCommand.CommandText = "SELECT COUNT(*) FROM (\n" + strSQL + "\n) T";

			Log.WriteLine(strSQL, Log.MessageType_LOG);
			return Convert.ToInt32(oraCommand.ExecuteScalar());
		}

		public string GetSQL(FileInfo fi)
		{
			var sql = StringTools.ReadAllText(fi.FullName);
			// Example: "SELECT 1 FROM dual;\r\n/" is trimmed to "SELECT 1 FROM dual", because
			// characters in the set are removed from the end in any order.
			sql = sql.Trim().TrimEnd(' ', ';', '/', '\n', '\r');

			return sql;
		}

		public static void ExportToCsv(DataTable dataTable, string filePath)
		{
			StringBuilder sb = new StringBuilder();

			// ヘッダー行を作成
			string[] columnNames = dataTable.Columns.Cast<DataColumn>()
				.Select(column => column.ColumnName)
				.ToArray();

			// Values are joined with commas; a value containing a comma, quote or line break is
			// enclosed in quotes with inner quotes doubled; DBNull is written as an empty field.
			sb.AppendLine(string.Join(",", columnNames));

			// データ行を作成
			foreach (DataRow row in dataTable.Rows)
			{
				// Example: He said "hi", ok is written as "He said ""hi"", ok", while a value
				// without special characters is written unchanged.
				string[] fields = row.ItemArray
					.Select(field => field.ToString())
					.Select(s => s.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + s.Replace("\"", "\"\"") + "\"" : s)
					.ToArray();

				sb.AppendLine(string.Join(",", fields));
			}

			// ファイルに書き込み
			File.WriteAllText(filePath, sb.ToString(), Encoding.UTF8);
		}
	}
}
