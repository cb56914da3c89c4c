/*
 * Imports spreadsheet rows into one Oracle table and records everything it does as script and CSV
 * files. The constructor opens a connection that stays open until FinallyProcess closes it, and it
 * creates a dated output folder. Init either creates the table or maps spreadsheet columns onto
 * the existing table's columns and key. ImportData is then called once per row: it selects the row
 * by key, diffs it and issues an UPDATE, or it issues an INSERT, optionally after a DELETE. Each
 * call appends to shared SQL, report and diff buffers and counters that the MakeScript_* methods
 * write out. Static helpers build literal SQL from DataRow values and wrap long text in a PL/SQL
 * block.
 */
using Dapper;
using BELTETO.MelleLio.DB.DBO;
using BELTETO.MelleLio.DB.ParseEngine;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace BELTETO.MelleLio.DB.Models
{
    /// <summary>
    /// Holds one import session: settings, an open connection, column mappings and accumulated
    /// output, so every row of a load must go through the same instance.
    /// </summary>
    public class OraDMLFactory
	{
		/// <summary>
		/// Describes one spreadsheet column; dbColInfo stays null until Init matches the column
		/// against the table metadata.
		/// </summary>
		public class ExcelCol
		{
			public string colNm;
			public string default_val;
			public int pos;
			public UserColumnInfo dbColInfo;
		}
		/// <summary>
		/// Insert audit columns; the static INSERT builder skips them when ignoreExCtrlFlg is set,
		/// and the key-less static DELETE leaves them out of its WHERE clause.
		/// </summary>
		public static string[] InsSpecialCol = new string[] {"INS_USR_ID","INS_USR_NM" ,"INS_TS" ,"INS_FUNC_ID"};
		/// <summary>
		/// Update audit columns that CheckDiff ignores while noUpdChkUpdSpecialColFlg is true, so a
		/// changed audit stamp alone does not trigger an UPDATE.
		/// </summary>
		public static string[] UpdSpecialCol = new string[] {"UPD_CNTR" ,"UPD_USR_ID" ,"UPD_USR_NM" ,"UPD_TS" ,"UPD_FUNC_ID" ,"UPD_SRV_REQ_NO"};
		/// <summary>
		/// Columns the static DataRow builders skip entirely; Contains is case-sensitive, so the
		/// DataTable column names must be upper case to match.
		/// </summary>
		public static string[] ArrSpecialCol = new string[] {"HST_ID" ,"HST_TYPE" ,"UPD_CNTR" ,"UPD_USR_ID" ,"UPD_USR_NM" ,"UPD_TS" ,"UPD_FUNC_ID" ,"UPD_SRV_REQ_NO"};
		public static string[] ExctrlSpecialCol = new string[] { "INS_USR_ID", "INS_USR_NM", "INS_TS", "INS_FUNC_ID", "UPD_CNTR", "UPD_USR_ID", "UPD_USR_NM", "UPD_TS", "UPD_FUNC_ID", "UPD_SRV_REQ_NO" };

		public Workspace w;
		public string tblNm;
		public string seq;
		private string backupTableNmPrefix;
		public List<ExcelCol> lstXCol_Title;
		public bool createTableFlg;
		public bool useBkTableFlg;
		public bool updChkFlg;
        public bool delInsFlg;
        public System.IO.DirectoryInfo scriptSaveDir;
        public System.IO.DirectoryInfo scriptDir;
		/// <summary>
		/// Opened in the constructor and shared by Init, ImportData and the metadata lookups; only
		/// FinallyProcess closes it.
		/// </summary>
		Oracle.ManagedDataAccess.Client.OracleConnection conn;

		/// <summary>
		/// Target table for all generated SQL and output file names: the backup name when
		/// useBkTableFlg is set, otherwise the upper-cased table name.
		/// </summary>
		public string tblNm_Upd
		{
			get
			{
				if (this.useBkTableFlg)
				{
					return this.BackupTableNm(this.tblNm);
				}
				return this.tblNm;
			}
		}
		/// <summary>
		/// Columns that actually take part in the import, in table column order when they come from
		/// Init's metadata match.
		/// </summary>
		public List<ExcelCol> lstXCol_output = new List<ExcelCol>();
		/// <summary>
		/// Accumulates the SQL of every imported row, which MakeScript_TransferData writes as the
		/// .imp.sql file.
		/// </summary>
		System.Text.StringBuilder sb_sql = new System.Text.StringBuilder();

		/// <summary>
		/// Counters updated by ImportData: sum_count per call, then exactly one of error, success
		/// or nochanged, plus insert or update for the operation that ran.
		/// </summary>
		public int sum_count;
		public int error_count;
		public int success_count;
		public int insert_count;
		public int update_count;
		public int nochanged_count;
		/// <summary>
		/// When true, CheckDiff skips the UpdSpecialCol audit columns while it compares values.
		/// </summary>
		public bool noUpdChkUpdSpecialColFlg = true;
		public bool chkOnlyFlg;

		public List<UserColumnInfo> lstDBColInfo = new List<UserColumnInfo>();

		public List<UserColumnInfo> lstDBCLOBColInfo = new List<UserColumnInfo>();

		public List<string> lstColNm_Pkey = new List<string>();

		/// <summary>
		/// Steps recorded by the MakeScript_* methods, one per written file, in call order.
		/// </summary>
		public List<AlterTabStep> lstStep = new List<AlterTabStep>();

		/// <summary>
		/// CSV report of per-row results and validation errors; the constructor writes its header
		/// row.
		/// </summary>
		System.Text.StringBuilder sb_rpt = new System.Text.StringBuilder();
		/// <summary>
		/// CSV of column-level differences found by CheckDiff; the constructor writes its header
		/// row.
		/// </summary>
		System.Text.StringBuilder sb_diff = new System.Text.StringBuilder();
		public bool displayPriorityFlg = true;

		/// <summary>
		/// With a prefix, the prefix is used as a DateTime format string, with K escaped so that
		/// the time-zone specifier prints as a literal K; for example "BKyyMM_" and "emp" give BK
		/// plus the two-digit year and month plus "_EMP". Without a prefix the result is "BK" + seq
		/// + "_" + upper-case name.
		/// </summary>
		private string BackupTableNm(string tblNm)
		{
			if (!string.IsNullOrEmpty(this.backupTableNmPrefix))
			{
				string text = this.backupTableNmPrefix.Replace("K", "\\K");
				return DateTime.Today.ToString(text) + tblNm.ToUpper();
			}
			return "BK" + this.seq + "_" + tblNm.ToUpper();
		}
		/// <summary>
		/// uKeys is a comma-separated key list whose entries are trimmed; when it is empty, Init
		/// later reads the primary key from the database.
		/// </summary>
		public OraDMLFactory(Workspace w, string tblNm, string backupTableNmPrefix, List<ExcelCol> lstXCol_Title, string uKeys, bool useBkTableFlg, bool createTableFlg, bool updChkFlg, bool chkOnlyFlg,bool displayPriorityFlg,bool delInsFlg)
		{
			this.w = w;
			this.tblNm = tblNm.ToUpper();
			this.backupTableNmPrefix = backupTableNmPrefix;
			this.lstXCol_Title = lstXCol_Title;
			this.useBkTableFlg = useBkTableFlg;
			this.createTableFlg = createTableFlg;
			this.updChkFlg = updChkFlg;
			this.chkOnlyFlg = chkOnlyFlg;
			this.displayPriorityFlg = displayPriorityFlg;
			this.delInsFlg = delInsFlg;
			// seq is today's date as yyyyMMdd and is used in the folder name and the default
			// backup table name.
			seq = DateTime.Today.ToString("yyyyMMdd");

			if (!string.IsNullOrEmpty(uKeys))
			{
				string[] keys = uKeys.Split(',');
				foreach(var key in keys)
				{
					lstColNm_Pkey.Add(key.Trim());
				}
			}

			this.scriptSaveDir = AlterTblScript.GetScriptSaveDir(w.workFolder);

			// The folder name uses the tblNm parameter as passed, not the upper-cased field value.
			this.scriptDir = new System.IO.DirectoryInfo(System.IO.Path.Combine(this.scriptSaveDir.FullName, seq + "_" + tblNm));
			if (!this.scriptDir.Exists)
			{
				this.scriptDir.Create();
			}


			// The connection opens here, so constructing the object already needs a reachable
			// database.
			conn = new Oracle.ManagedDataAccess.Client.OracleConnection();
			conn.ConnectionString = w.MC7OraDB.ConnectionString();
			conn.Open();
			// Header rows of both CSVs: the first matches AddReport's five fields, the second
			// matches the eight fields CheckDiff writes.
			this.sb_rpt.AppendLine(string.Format("{0},{1},{2},{3},{4}", "time", "row", "operation", "result", "error_message"));
			this.sb_diff.AppendLine(string.Format("{0},{1},{2},{3},{4},{5},{6},{7}", "row", "key", "column_name", "db_data_type","null_able","data_default","db_value","excel_value"));

		}
		/// <summary>
		/// Selects what the static MakeInsertSQL produces; only Delete_Insert adds a DELETE ahead
		/// of the INSERT, and every other value gives the INSERT alone.
		/// </summary>
		public enum InsSQLTyp
		{
			Insert,
			Delete_Insert,
			Merge,
			/// <summary>
			/// Alias with the same underlying value as Delete_Insert.
			/// </summary>
			DelInsert = Delete_Insert
		}


		/// <summary>
		/// 初期化
		/// </summary>
		/// <returns></returns>
		public string Init()
		{
			// Create mode imports every spreadsheet column as VARCHAR2(4000) with no metadata
			// attached; the CREATE runs unless this is a check-only run, but its script is written
			// either way.
			if (this.createTableFlg)
			{
				this.lstXCol_output = lstXCol_Title;
				var sql = MakeCreateTableSQL();
				Log.WriteLine(string.Format("SQL Execute: {0}",sql), Log.MessageType_INFO);
				if (!this.chkOnlyFlg)
				{
					conn.Execute(sql);
				}
				this.MakeScript_CreateTable(string.Format("{0};", sql));
			}
			else
			{
				// Reads the column metadata of the target table, which is the backup table when
				// useBkTableFlg is set.
				DBO.User_Columns_dbo User_Columns_dbo = new DBO.User_Columns_dbo(this.conn);
				this.lstDBColInfo = User_Columns_dbo.GetUserCols(false, this.tblNm_Upd, string.Empty);
				if (this.lstDBColInfo.Count == 0)
				{
					// A missing table is reported as a message prompt instead of null; a non-null
					// return therefore means the import must not proceed.
					return "MSG-301: " + string.Format("{0}が見つかりません。作成しますか？", "テーブル：" + this.tblNm_Upd);
				}
				// Keys passed to the constructor take precedence, and the database primary key is
				// used only when none were given.
				if (this.lstColNm_Pkey.Count == 0)
				{
					List<UserColumnInfo> pkeyCols = User_Columns_dbo.GetPKeyCols(this.tblNm_Upd);
					foreach(var item in pkeyCols)
					{
						this.lstColNm_Pkey.Add(item.col_nm);
					}
				}
				// Keeps only spreadsheet columns that have a table column with the same name,
				// ignoring case, so extra spreadsheet columns are dropped silently.
				foreach (var item in this.lstDBColInfo)
				{
					ExcelCol colInfo = lstXCol_Title.Find(delegate (ExcelCol x)
					{
						return string.Equals(x.colNm, item.col_nm, StringComparison.OrdinalIgnoreCase);
					});
					if (colInfo != null)
					{
						colInfo.dbColInfo = item;
						this.lstXCol_output.Add(colInfo);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Writes one report line; an empty error message marks the row OK, anything else marks it
		/// NG with the message quoted.
		/// </summary>
		private void AddReport(int dataRowNum, string oper, string err_msg)
		{
			if (string.IsNullOrEmpty(err_msg))
			{
				this.sb_rpt.AppendLine(string.Format("{0},{1},{2},{3},{4}", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff"), dataRowNum, oper, "OK", null));
				return;
			}
			this.sb_rpt.AppendLine(string.Format("{0},{1},{2},{3},{4}", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff"), dataRowNum, oper, "NG", StringTools.DoubleQuote(err_msg,true)));
		}

		/// <summary>
		/// Diffing happens only with updChkFlg set, an existing table and at least one key. A key
		/// match with differences gives "U", a key match without them gives "-", and no match falls
		/// through to an insert ("I"). SQL executes unless chkOnlyFlg is set; check-only runs
		/// validate the values instead.
		/// </summary>
		public void ImportData(int dataRowNum, List<AlterTblScript.ColDataTransfer> lstColDataTransfer)
		{
			List<string> lst_sql = new List<string>();

			string oper = "I";

			this.sum_count++;
			try
			{
				string sql = string.Empty;
				if (this.updChkFlg)
				{
					if (!this.createTableFlg)
					{
						if (this.lstColNm_Pkey.Count > 0)
						{
							DBO.User_Tables_dbo UT = new DBO.User_Tables_dbo(this.conn);
							// Selects the non-key columns by key, so CheckDiff can read each
							// incoming column from the returned row.
							DataTable dt = UT.GetDataTable(this.MakeSelectSQL(lstColDataTransfer));
							if (dt.Rows.Count > 0)
							{
								DataRow row = dt.Rows[0];
								List<AlterTblScript.ColDataTransfer> lstColDataTransfer_diff = new List<AlterTblScript.ColDataTransfer>();
								// The diff list gets every key column plus the changed columns,
								// which is what MakeUpdateSQL needs for its WHERE and SET clauses.
								bool existDiffFlg = CheckDiff(dataRowNum,row, lstColDataTransfer, lstColDataTransfer_diff);
								if (existDiffFlg)
								{
									oper = "U";

									sql = this.MakeUpdateSQL(lstColDataTransfer_diff);
									lst_sql.Add(sql);

									if (!this.chkOnlyFlg)
									{
										this.conn.Execute(sql);
									}
									else
									{
										// A failed validation returns early, so this row's SQL is
										// left out of the script, no report OK line is written and
										// success_count stays unchanged.
										if (!Validation(dataRowNum,oper, lstColDataTransfer_diff))
										{
											this.error_count++;
											return;
										}
									}
									this.update_count++;

									this.AddReport(dataRowNum, oper, null);
								}
								else
								{
									oper = "-";
									this.AddReport(dataRowNum, oper, null);
								}
							}

						}
					}
				}
				if (oper == "I")
				{
					// Delete-then-insert removes any existing row with the same key first;
					// MakeDeleteSQL returns empty when there are no keys, so the empty check skips
					// execution.
					if (this.delInsFlg)
					{
						sql = this.MakeDeleteSQL(lstColDataTransfer);
						lst_sql.Add(sql);
						if (!this.chkOnlyFlg && !string.IsNullOrEmpty(sql))
						{
							this.conn.Execute(sql);
						}
					}


					sql = this.MakeInsertSQL(lstColDataTransfer);
					lst_sql.Add(sql);
					if (!this.chkOnlyFlg)
					{
						this.conn.Execute(sql);
					}
					else
					{
						if (!Validation(dataRowNum, oper, lstColDataTransfer))
						{
							this.error_count++;
							return;
						}
					}
					this.insert_count++;

					this.AddReport(dataRowNum, oper, null);
				}

				if (oper == "-")
				{
					this.nochanged_count++;
				}
				else
				{
					this.success_count++;
				}

			}
			catch (Oracle.ManagedDataAccess.Client.OracleException ex)
			{
				this.error_count++;
				this.AddReport(dataRowNum, oper, ex.Message);
			}
			// Each row's statements are separated by a blank line, and a "-- Row: n" header goes
			// before the first non-empty one; for example, a delete-insert row yields the header,
			// then DELETE; and INSERT;.
			int i = 0;
			foreach(var item in lst_sql)
			{
				if (!string.IsNullOrEmpty(item))
				{
					if (this.sb_sql.Length > 0)
					{
						this.sb_sql.AppendLine();
					}
					if (i == 0)
					{
						this.sb_sql.AppendLine(string.Format("-- Row: {0}", dataRowNum));
					}

					this.sb_sql.AppendLine(string.Format("{0};", item));
					i++;
				}
			}
		}

		/// <summary>
		/// Resolves a file name inside this run's dated script folder.
		/// </summary>
		public System.IO.FileInfo GetSQLFileInfo(string name)
        {
			return new System.IO.FileInfo(System.IO.Path.Combine(this.scriptDir.FullName, name));
        }

		/// <summary>
		/// Writes the CREATE TABLE script and records it as a CreateTable step.
		/// </summary>
		public void MakeScript_CreateTable(string strSQL)
		{
			AlterTabStep step = new AlterTabStep();
			this.lstStep.Add(step);
			step.catalogId = AlterTabStep.Catalog.CreateTable;
			step.stepId = AlterTabStep.ExeStep.Table;
			step.objNm = this.tblNm_Upd;
			step.remark = null;

			var fileInfo = GetSQLFileInfo(this.tblNm_Upd + ".sql");
			System.IO.File.WriteAllText(fileInfo.FullName, strSQL, w.outputEncode);
			step.scriptNm = fileInfo.Name;
		}

		/// <summary>
		/// Writes the accumulated row SQL to &lt;table&gt;.imp.sql and returns it; calling it
		/// before the import ends writes only the rows processed so far.
		/// </summary>
		public string MakeScript_TransferData()
		{
			AlterTabStep step = new AlterTabStep();
			this.lstStep.Add(step);
			step.catalogId = AlterTabStep.Catalog.TransferData;
			step.stepId = AlterTabStep.ExeStep.Table;
			step.objNm = this.tblNm_Upd;
			step.remark = null;
			var scripts = this.sb_sql.ToString();
			var fileInfo = GetSQLFileInfo(this.tblNm_Upd + ".imp.sql");
			System.IO.File.WriteAllText(fileInfo.FullName, scripts, w.outputEncode);
			step.scriptNm = fileInfo.Name;
			return scripts;
		}

		/// <summary>
		/// Writes the report CSV to &lt;table&gt;.rpt.csv and returns its text.
		/// </summary>
		public string MakeScript_Report()
		{
			AlterTabStep step = new AlterTabStep();
			this.lstStep.Add(step);
			step.catalogId = AlterTabStep.Catalog.Report;
			step.stepId = AlterTabStep.ExeStep.Table;
			step.objNm = this.tblNm_Upd;
			step.remark = null;
			var scripts = this.sb_rpt.ToString();
			var fileInfo = GetSQLFileInfo(this.tblNm_Upd + ".rpt.csv");
			System.IO.File.WriteAllText(fileInfo.FullName, scripts, w.outputEncode);
			step.scriptNm = fileInfo.Name;
			return scripts;
		}

		/// <summary>
		/// Writes the diff CSV to &lt;table&gt;.diff.csv and returns its text.
		/// </summary>
		public string MakeScript_Diff()
		{
			AlterTabStep step = new AlterTabStep();
			this.lstStep.Add(step);
			step.catalogId = AlterTabStep.Catalog.CompareData;
			step.stepId = AlterTabStep.ExeStep.Table;
			step.objNm = this.tblNm_Upd;
			step.remark = null;
			var scripts = this.sb_diff.ToString();
			var fileInfo = GetSQLFileInfo(this.tblNm_Upd + ".diff.csv");
			System.IO.File.WriteAllText(fileInfo.FullName, scripts, w.outputEncode);
			step.scriptNm = fileInfo.Name;
			return scripts;
		}

		/// <summary>
		/// Every column becomes VARCHAR2(4000), so created tables hold all values as text.
		/// </summary>
		string MakeCreateTableSQL()
		{
			StringBuilder sb_cols = new StringBuilder();
			foreach (var item in this.lstXCol_output)
			{
				if (sb_cols.Length > 0)
				{
					sb_cols.Append(", ");
				}
				sb_cols.Append(string.Format("{0} VARCHAR2(4000)",item.colNm));
			}
			return "CREATE TABLE " + string.Format("{0} (\n  {1}\n)", this.tblNm_Upd, sb_cols.ToString());
		}


		/// <summary>
		/// Builds the INSERT with one value per line, each followed by a SQL comment naming its
		/// column; the columns appear in the order of the list.
		/// </summary>
		string MakeInsertSQL(List<AlterTblScript.ColDataTransfer> lstColDataTransfer)
		{
			System.Text.StringBuilder sb_cols = new System.Text.StringBuilder();
			System.Text.StringBuilder sb_vals = new System.Text.StringBuilder();
			foreach (var item in lstColDataTransfer)
			{
				if (sb_cols.Length > 0)
				{
					sb_cols.Append(", " + item.colNm);
				}
				else
				{
					sb_cols.Append(item.colNm);
				}

				if (sb_vals.Length > 0)
				{
					sb_vals.Append("\n,");
				}
				sb_vals.Append("  " + OraDMLFactory.GetDBValue(item, this.displayPriorityFlg, false) + "\t-- " + item.colNm);
			}
			return string.Concat(new string[]
			{
				"INSERT INTO ",
				this.tblNm_Upd,
				"(\n",
				sb_cols.ToString(),
				")\n",
				"VALUES(\n",
				sb_vals.ToString(),
				"\n)"
			});
		}

		/// <summary>
		/// Returns empty when there are no keys; key columns form the AND-ed WHERE clause and every
		/// other column goes into the select list.
		/// </summary>
		string MakeSelectSQL(List<AlterTblScript.ColDataTransfer> lstColDataTransfer)
		{
			if (this.lstColNm_Pkey.Count == 0)
			{
				return string.Empty;
			}
			StringBuilder sb_cols = new StringBuilder();
			StringBuilder sb_where = new StringBuilder();
			foreach (var item in lstColDataTransfer)
			{
				string pkeyCols = this.lstColNm_Pkey.Find(delegate (string x)
				{
					return string.Equals(x, item.colNm, StringComparison.OrdinalIgnoreCase);
				});
				if (!string.IsNullOrEmpty(pkeyCols))
				{
					if (sb_where.Length > 0)
					{
						sb_where.Append(" AND ");
					}
					sb_where.Append(OraDMLFactory.MakeEqWhere(item.colNm, OraDMLFactory.GetDBValue(item, this.displayPriorityFlg, false), false, false));
				}
				else
				{
					if (sb_cols.Length > 0)
					{
						sb_cols.Append(", ");
					}
					sb_cols.Append(item.colNm);
				}
			}
			return string.Format("SELECT {0}\nFROM {1}\nWHERE {2}",sb_cols.ToString(), this.tblNm_Upd, sb_where.ToString());
		}


		/// <summary>
		/// Exact equality wins. Otherwise, with the flag set and the same date, the spreadsheet
		/// value matches when its precision is coarser and the fields it has agree: for example,
		/// 10:30:00.000 matches 10:30:45.123, and a date-only value matches any time on that day.
		/// </summary>
		static bool Equals_DateTime(DateTime dt, DateTime db_dt, bool trueWhenDBValHighAccFlg)
		{
			if (object.Equals(dt,db_dt))
            {
				return true;
            }
			else if (trueWhenDBValHighAccFlg)
            {
				if (dt.Date == db_dt.Date)
				{
					if (dt.Date == dt)
					{
						return true;
					}
					else if ((dt.Hour == db_dt.Hour) && dt.Minute == 0 && dt.Second == 0 && dt.Millisecond == 0)
					{
						return true;
					}
					else if ((dt.Hour == db_dt.Hour)  && (dt.Minute == db_dt.Minute) && dt.Second == 0 && dt.Millisecond == 0)
					{
						return true;
					}
					else if ((dt.Hour == db_dt.Hour) && (dt.Minute == db_dt.Minute) && (dt.Second == db_dt.Second) && dt.Millisecond == 0)
					{
						return true;
					}
				}
			}
			return false;
        }

		/// <summary>
		/// An empty spreadsheet value equals only DB null. Numbers compare as decimals and dates
		/// use the lenient check above; raw cell values are used only when displayPriorityFlg is
		/// false, otherwise the displayed text is parsed. Text that cannot be parsed counts as
		/// different.
		/// </summary>
		static bool Equals_Excel(AlterTblScript.ColDataTransfer colDataTF, Object dbVal,bool displayPriorityFlg)
		{
			if (string.IsNullOrEmpty(colDataTF.val))
			{
				if (dbVal == DBNull.Value)
				{
					return true;
				}
			}
			else
			{
				if (dbVal == DBNull.Value)
				{
					return false;
				}
				else if (ExcelTools.IsNumber(dbVal))
				{
					decimal val;
					if (ExcelTools.IsNumber(colDataTF.org) && !displayPriorityFlg)
					{
						val = Convert.ToDecimal(colDataTF.org);
						return decimal.Equals(val, Convert.ToDecimal(dbVal));
					}
					else
                    {
						if (decimal.TryParse(colDataTF.val, out val))
						{
							return decimal.Equals(val, Convert.ToDecimal(dbVal));
						}
                    }
				}
				else if (dbVal is DateTime)
				{
					DateTime val;
					if (colDataTF.org is DateTime && !displayPriorityFlg)
                    {
						val = (DateTime)colDataTF.org;
						return Equals_DateTime(val, (DateTime)dbVal, true);
					}
					else
                    {
						if (DateTime.TryParse(colDataTF.val, out val))
						{
							return Equals_DateTime(val, (DateTime)dbVal, true);
						}
					}
				}
				else
				{
					return string.Equals(colDataTF.val, dbVal.ToString());
				}
			}
			return false;
		}

		/// <summary>
		/// Checks every column rather than stopping at the first failure, so all problems in a row
		/// reach the report.
		/// </summary>
		public bool Validation(int dataRowNum,string oper,List<AlterTblScript.ColDataTransfer> lstColDataTransfer)
		{
			bool flg = true;
			foreach (var item in lstColDataTransfer)
			{
				if (!Validation(dataRowNum, oper, item))
				{
					flg = false;
				}
			}
			return flg;
		}

		/// <summary>
		/// Oracle reports timestamp types with a precision suffix, so only the prefix is tested.
		/// </summary>
		public static bool IsTimeStamp(string strTyp)
		{
			if (!string.IsNullOrEmpty(strTyp) && strTyp.StartsWith("TIMESTAMP")){
				return true;
			}
			return false;
		}
		/// <summary>
		/// Empty values and values without a raw cell are accepted as they are. Numeric and date
		/// columns accept the raw typed cell or parseable text. Columns with character-length
		/// semantics ("C") reject text longer than data_length; for example, 21 characters fail
		/// against 20. Each failure adds its own NG report line.
		/// </summary>
		public bool Validation(int dataRowNum,string oper, AlterTblScript.ColDataTransfer colDataTF)
		{
			bool flg = true;
			if (string.IsNullOrEmpty(colDataTF.val))
			{
				return flg;

			}
			if (colDataTF.org == null)
			{
				return flg;
			}
			if (!string.IsNullOrEmpty(colDataTF.dbColInfo.data_type))
			{
				if (colDataTF.dbColInfo.data_type == "NUMBER" || colDataTF.dbColInfo.data_type == "FLOAT")
				{
					decimal val;
					if (!ExcelTools.IsNumber(colDataTF.org))
					{
						if (!decimal.TryParse(colDataTF.val, out val))
						{
							flg = false;
							this.sb_rpt.AppendLine(string.Format("{0},{1},{2},{3},{4}", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff"), dataRowNum, oper, "NG", string.Format("{0}: 数字型へ変換できない。", colDataTF.colNm)));
						}

					}

				}
				if (colDataTF.dbColInfo.data_type == "DATE" || IsTimeStamp(colDataTF.dbColInfo.data_type))
				{
					DateTime val;
					if (!(colDataTF.org is DateTime))
					{
						if (!DateTime.TryParse(colDataTF.val, out val))
						{
							flg = false;
							this.sb_rpt.AppendLine(string.Format("{0},{1},{2},{3},{4}", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff"), dataRowNum, oper, "NG", string.Format("{0}: 日付型へ変換できない。", colDataTF.colNm)));
						}
					}
				}
				if (colDataTF.dbColInfo.char_used == "C")
				{
					int len = colDataTF.val.Length;
					if (len > colDataTF.dbColInfo.data_length)
					{
						flg = false;
						this.sb_rpt.AppendLine(string.Format("{0},{1},{2},{3},{4}", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff"), dataRowNum, oper, "NG", string.Format("{0}: 文字数リテラル（{1}）が長すぎます。", colDataTF.colNm, len)));
					}
				}
			}
			return flg;
		}

		/// <summary>
		/// Renders one value as a SQL literal: empty gives null, sqlFlg passes the text through as
		/// raw SQL, numbers are normalised through decimal, dates go through GetDBDateValue, and
		/// everything else is a quoted string with doubled single quotes. Unparseable numbers or
		/// dates fall back to a quoted string unless throwFlg is set.
		/// </summary>
		public static string GetDBValue(AlterTblScript.ColDataTransfer colDataTF, bool displayPriorityFlg = true, bool throwFlg = false)
		{
			if (string.IsNullOrEmpty(colDataTF.val))
			{
				return "null";
			}
			if (colDataTF.sqlFlg)
			{
				return colDataTF.val;
			}

			if (colDataTF.org == null)
			{
				return "'" + colDataTF.val.Replace("'", "''") + "'";
			}
			if (!string.IsNullOrEmpty(colDataTF.dbColInfo.data_type))
			{
				if (colDataTF.dbColInfo.data_type == "NUMBER" || colDataTF.dbColInfo.data_type == "FLOAT")
				{
					if (ExcelTools.IsNumber(colDataTF.org) && !displayPriorityFlg)
					{
						return colDataTF.org.ToString();
					}
					else
                    {
						decimal val;
						if (decimal.TryParse(colDataTF.val, out val))
						{
							return val.ToString();
						}
						else
                        {
							if (throwFlg)
                            {
								throw new Exception("BAD TYPE");
                            }
                        }
                    }
				}
				else if (colDataTF.dbColInfo.data_type == "DATE" || IsTimeStamp(colDataTF.dbColInfo.data_type))
				{
					if (colDataTF.org is DateTime && !displayPriorityFlg)
					{
						return GetDBDateValue(colDataTF.org);
					}
					else
                    {
						DateTime val;
						if (DateTime.TryParse(colDataTF.val, out val))
						{
							return GetDBDateValue(val);
						}
						else
						{
							if (throwFlg)
							{
								throw new Exception("BAD TYPE");
							}
						}
					}

				}
			}
			return "'" + colDataTF.val.Replace("'", "''") + "'";
		}

		/// <summary>
		/// Key columns are added to the diff list without comparison and also build the key text
		/// shown in the diff CSV. The non-key columns that differ are added to both lists, and each
		/// one gets a diff CSV line with its DB type, nullability, default, DB value and
		/// spreadsheet value.
		/// </summary>
		bool CheckDiff(int dataRowNum,System.Data.DataRow dr, List<AlterTblScript.ColDataTransfer> lstColDataTransfer, List<AlterTblScript.ColDataTransfer> lstColDataTransfer_diff)
		{
			bool existDiffFlg = false;
			System.Text.StringBuilder sb_where = new StringBuilder();
			var difColDataTransfer = new List<AlterTblScript.ColDataTransfer>();
			string pkey = "";
			foreach (var item in lstColDataTransfer)
			{
				string pkeyCols = this.lstColNm_Pkey.Find(delegate (string x)
				{
					return string.Equals(x, item.colNm, StringComparison.OrdinalIgnoreCase);
				});
				if (!string.IsNullOrEmpty(pkeyCols))
				{
					lstColDataTransfer_diff.Add(item);
					if (sb_where.Length > 0)
					{
						sb_where.Append(" AND ");
					}
					sb_where.Append(OraDMLFactory.MakeEqWhere(item.colNm, OraDMLFactory.GetDBValue(item, this.displayPriorityFlg, false), false, false));
				}

				else if (!this.noUpdChkUpdSpecialColFlg || !UpdSpecialCol.Contains(item.colNm.ToUpper()))
				{
					if (!Equals_Excel(item, dr[item.colNm], this.displayPriorityFlg))
					{
						lstColDataTransfer_diff.Add(item);
						difColDataTransfer.Add(item);
						existDiffFlg = true;
					}
				}
			}
			pkey = sb_where.ToString();

			foreach (var item in difColDataTransfer)
			{
				this.sb_diff.AppendLine(string.Format("{0},{1},{2},{3},{4},{5},{6},{7}", dataRowNum, StringTools.DoubleQuote(pkey,false), item.colNm, GetDBDataTypeStr(item.dbColInfo), item.dbColInfo.nullable, StringTools.DoubleQuote(item.dbColInfo.data_default, false), StringTools.DoubleQuote(dr[item.colNm], ExcelTools.ToString(dr[item.colNm])), StringTools.DoubleQuote_Excel(item.org,item.val, this.displayPriorityFlg)));
			}

			return existDiffFlg;
		}

		/// <summary>
		/// Includes the length semantics when present; for example, VARCHAR2 with length 20 and "C"
		/// gives "VARCHAR2(20 C)", while NUMBER gives "NUMBER(22)".
		/// </summary>
		string GetDBDataTypeStr(UserColumnInfo dbColInfo)
        {
			if (!string.IsNullOrEmpty(dbColInfo.char_used))
			{
				return string.Format("{0}({1} {2})", dbColInfo.data_type, dbColInfo.data_length,dbColInfo.char_used);
			}
			else
				return string.Format("{0}({1})", dbColInfo.data_type, dbColInfo.data_length);
		}

		/// <summary>
		/// Uses the narrowest literal that keeps the value: a midnight value gives TO_DATE with the
		/// date only, other whole-second values give TO_DATE with HH24:MI:SS, and values with
		/// milliseconds give TO_TIMESTAMP with FF3. Non-DateTime input returns null.
		/// </summary>
		public static string GetDBDateValue(object val)
		{
			if (val is DateTime)
			{
				DateTime dt = (DateTime)val;
				if (dt.Millisecond == 0)
				{
					if (dt == dt.Date)
					{
						return string.Format("TO_DATE('{0}', 'YYYY/MM/DD')", dt.ToString("yyyy/MM/dd"));
					}
					else
					{
						return string.Format("TO_DATE('{0}', 'YYYY/MM/DD HH24:MI:SS')", dt.ToString("yyyy/MM/dd HH:mm:ss"));
					}
				}
				else
				{
					return string.Format("TO_TIMESTAMP('{0}', 'YYYY/MM/DD HH24:MI:SS.FF3')", dt.ToString("yyyy/MM/dd HH:mm:ss.fff"));
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the value only when it is a non-empty string; null, DBNull, empty and non-string
		/// objects all give null.
		/// </summary>
		public static string GetStr(object val)
		{
			if (val == null || val == DBNull.Value)
			{
				return null;
			}

			string strVal = val as string;
			if (string.IsNullOrEmpty(strVal))
			{
				return null;
			}

			return strVal;
		}

		/// <summary>
		/// Text over 1000 characters counts as long; for example, 1001 characters returns true,
		/// while 1000 characters or any non-string returns false.
		/// </summary>
		public static bool IsLongCLOB(object val)
		{
			string str = GetStr(val);
			if (string.IsNullOrEmpty(str))
			{
				return false;
			}

			if (str.Length > 1000)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Null, DBNull and the empty string give NULL, numeric types print unquoted, DateTime goes
		/// through GetDBDateValue, and anything else is quoted with its single quotes doubled; for
		/// example, it's becomes 'it''s'.
		/// </summary>
		public static string GetDBValue(object val)
        {
			if (val == null ||val == DBNull.Value )
            {
				return "NULL";
            }
			if (val is decimal || val is int || val is Int16 || val is Int32 || val is Int64 || val is byte || val is UInt16 || val is UInt32 || val is UInt64 || val is float || val is double)
            {
				return val.ToString();
			}
			if (val is DateTime)
			{
				return GetDBDateValue(val);
			}

			string strVal = val as string;
			if (val is string && string.IsNullOrEmpty(strVal))
			{
				return "NULL";
			}

			if (string.IsNullOrEmpty(strVal))
            {
				strVal = val.ToString();
            }
			return "'" + strVal.Replace("'", "''") + "'";

		}

		/// <summary>
		/// A literal of null in any case becomes IS NULL or IS NOT NULL, because = NULL never
		/// matches in SQL; LIKE is used only when autoLikeFlg is set and the value contains %.
		/// </summary>
		public static string MakeEqWhere(string colNm, string dbValue, bool notFlg=false, bool autoLikeFlg=false)
        {
			if (string.Equals("null", dbValue, StringComparison.InvariantCultureIgnoreCase))
			{
				if (notFlg)
				{
					return string.Format("{0} IS NOT {1}", colNm, dbValue);
				}
				else
				{
					return string.Format("{0} IS {1}", colNm, dbValue);
				}
			}
			else
            {
				bool likeFlg = false;
				if (autoLikeFlg && !string.IsNullOrEmpty(dbValue) && dbValue.Contains("%"))
				{
					likeFlg = true;
				}
				if (likeFlg)
				{
					if (notFlg)
					{
						return string.Format("{0} not like {1}", colNm, dbValue);
					}
					else
                    {
						return string.Format("{0} like {1}", colNm, dbValue);
					}
				}
                else
                {
					if (notFlg)
					{
						return string.Format("{0} <> {1}", colNm, dbValue);
					}
					else
					{
						return string.Format("{0} = {1}", colNm, dbValue);
					}
				}
			}
		}
		/// <summary>
		/// Without keys, the WHERE clause starts with a warning comment and 0 = 0 and then matches
		/// every non-audit column, so each condition can be appended with AND; with keys, only the
		/// key columns are matched.
		/// </summary>
		public static string MakeDeleteSQL(string tabNm, DataRow row, List<string> pkeyLst)
		{
			StringBuilder sb_where = new StringBuilder();
			if (pkeyLst == null || pkeyLst.Count == 0)
			{
				sb_where.Append("\n\t -- Pkeyの定義が存在しません。Where文を確認してください。");
				sb_where.Append("\n\t0 = 0");
				foreach (DataColumn column in row.Table.Columns)
				{
					if (!OraDMLFactory.ArrSpecialCol.Contains(column.ColumnName) && !OraDMLFactory.InsSpecialCol.Contains(column.ColumnName))
					{
						sb_where.Append(string.Format("\n  AND {0}",OraDMLFactory.MakeEqWhere(column.ColumnName, OraDMLFactory.GetDBValue(row[column.ColumnName]),false,false)));
					}
				}
			}
			else
			{
				foreach (var item in pkeyLst)
				{
					DataColumn col = row.Table.Columns[item];
					Type type = col.DataType;
					if (sb_where.Length > 0)
					{
						sb_where.Append("\n  AND ");
					}
					sb_where.Append(OraDMLFactory.MakeEqWhere(item, OraDMLFactory.GetDBValue(row[item]),false,false));
				}
			}
			return string.Format("DELETE FROM {0}\nWHERE {1}",tabNm,sb_where.ToString());
		}
		/// <summary>
		/// Returns the statements in execution order: the DELETE first when Delete_Insert is
		/// requested and keys exist, then the INSERT. CLOB-listed columns holding over 1000
		/// characters are replaced by data_&lt;column&gt; variables and the INSERT is wrapped in a
		/// PL/SQL block.
		/// </summary>
		public static List<string> MakeInsertSQL(string tabNm, DataRow row, bool ignoreExCtrlFlg,bool ignoreCoCd, List<string> clobColLst, InsSQLTyp insSQLTyp,List<string> pkeyLst)
		{
			var lst = new List<string>();
			System.Text.StringBuilder sb_cols = new System.Text.StringBuilder();
			System.Text.StringBuilder sb_vals = new System.Text.StringBuilder();
			Dictionary<string, string> dictNCol = new Dictionary<string, string>();
			foreach (System.Data.DataColumn column in row.Table.Columns)
			{
				if (!OraDMLFactory.ArrSpecialCol.Contains(column.ColumnName))
				{
					if ((!ignoreExCtrlFlg || !BELTETO.MelleLio.DB.Models.OraDMLFactory.ExctrlSpecialCol.Contains(column.ColumnName)) && (!ignoreCoCd || !string.Equals(column.ColumnName, ParseEngine.TableComment.CO_CD, StringComparison.OrdinalIgnoreCase)))
					{
						if (sb_cols.Length > 0)
						{
							sb_cols.Append(", " + column.ColumnName);
						}
						else
						{
							sb_cols.Append(column.ColumnName);
						}
						if (sb_vals.Length > 0)
						{
							sb_vals.Append("\n\t, ");
						}
						else
						{
							sb_vals.Append("\t  ");
						}

						// dictNCol.Add throws on a duplicate key, so two column names that differ
						// only in case would fail here.
						if (clobColLst != null && clobColLst.Contains(column.ColumnName) && OraDMLFactory.IsLongCLOB(row[column.ColumnName]))
						{
							dictNCol.Add(column.ColumnName.ToLower(), OraDMLFactory.GetStr(row[column.ColumnName]));
							sb_vals.Append( StringTools.PaddingTab("data_" + column.ColumnName.ToLower() ,11,2,false) + "\t-- " + column.ColumnName);
						}
						else
                        {
							sb_vals.Append( StringTools.PaddingTab(OraDMLFactory.GetDBValue(row[column.ColumnName]), 11, 2, false) + "\t-- " + column.ColumnName);
						}
					}
				}
			}

			var baseSql = string.Concat(new string[]
				{
				"INSERT INTO ",
				tabNm,
				"(\n",
				sb_cols.ToString(),
				")\n",
				"VALUES(\n",
				sb_vals.ToString(),
				"\n)"
				});


			string sql = null;
			string insSql = null;

			if (insSQLTyp == InsSQLTyp.Delete_Insert)
            {
				if (pkeyLst != null && pkeyLst.Count > 0)
				{
					insSql = MakeDeleteSQL(tabNm, row, pkeyLst);
					lst.Add(insSql);
				}
            }
			if (dictNCol.Count > 0)
            {
				sql = MakePlSsqlForCol(dictNCol, baseSql);
			}
            else
            {
				sql = baseSql;
            }
			lst.Add(sql);

			return lst;
		}

		/// <param name="row">新データ</param>
		/// <param name="row_ref">既存データ</param>
		public static string MakeUpdateSQL(string tabNm, DataRow row, DataRow row_ref, List<string> pkeyLst , List<string> clobColLst)
		{
			System.Text.StringBuilder sb_cols = new System.Text.StringBuilder();
			System.Text.StringBuilder sb_where = new System.Text.StringBuilder();
			Dictionary<string,string> dictNCol = new Dictionary<string, string>();
			foreach (System.Data.DataColumn column in row.Table.Columns)
			{
				if (!OraDMLFactory.ArrSpecialCol.Contains(column.ColumnName))
				{
					if (pkeyLst.Contains(column.ColumnName))
					{
						if (sb_where.Length > 0)
						{
							sb_where.Append("\n  AND ");
						}
						sb_where.Append(OraDMLFactory.MakeEqWhere(column.ColumnName, OraDMLFactory.GetDBValue(row[column.ColumnName]),false,false));

					}
					else if (row_ref == null || (OraDMLFactory.GetDBValue(row[column.ColumnName]) != OraDMLFactory.GetDBValue(row_ref[column.ColumnName])))
					{
						if (sb_cols.Length > 0)
						{
							sb_cols.Append("\n  , ");
						}
						if (clobColLst != null && clobColLst.Contains(column.ColumnName) && OraDMLFactory.IsLongCLOB(row[column.ColumnName]))
						{
							dictNCol.Add(column.ColumnName.ToLower(), OraDMLFactory.GetStr(row[column.ColumnName]));
							sb_cols.Append( string.Format("{0} = {1}",column.ColumnName,"data_" + column.ColumnName.ToLower()));
						}
						else
						{
							sb_cols.Append( string.Format("{0} = {1}", column.ColumnName, OraDMLFactory.GetDBValue(row[column.ColumnName])));
						}
					}
				}
			}
			if (sb_cols.Length == 0)
			{
				return string.Empty;
			}
			else
			{

				var baseSql = string.Format("UPDATE {0}\nSET\n    {1}\nWHERE {2}", tabNm,sb_cols.ToString(), sb_where.ToString());
				if (dictNCol.Count > 0)
                {
					return MakePlSsqlForCol(dictNCol, baseSql);
				}
                else
                {
					return baseSql;
				}
			}
		}

		/// <summary>
		/// Declares an NCLOB variable per long value, assigns each its quoted literal, then runs
		/// the statement inside the block; the trailing slash ends the block for script runners
		/// that need it.
		/// </summary>
		static string MakePlSsqlForCol(Dictionary<string, string> dictNCol, string baseSql)
        {
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.AppendLine("declare");
			foreach (string key in dictNCol.Keys)
			{
				sb.AppendLine(string.Format("  data_{0} nclob;", key));
			}
			sb.AppendLine("begin");
			foreach(var item in dictNCol)
            {
				sb.AppendLine(string.Format("  data_{0} := {1};", item.Key, OraDMLFactory.GetDBValue(item.Value)));
			}

			sb.AppendLine("");
			sb.AppendLine("");
			sb.Append(baseSql);
			sb.Append(";");
			sb.AppendLine("");
			sb.AppendLine("end;");
			sb.AppendLine("/");
			
			return sb.ToString();
		}

		/// <summary>
		/// Deletes by the key columns present in the list; it returns empty when there are no keys,
		/// which ImportData checks before executing.
		/// </summary>
		string MakeDeleteSQL(List<AlterTblScript.ColDataTransfer> lstColDataTransfer)
		{
			if (this.lstColNm_Pkey.Count == 0)
			{
				return string.Empty;
			}
			StringBuilder sb_where = new StringBuilder();

			foreach (var item in lstColDataTransfer)
			{
				string pkeyCols = this.lstColNm_Pkey.Find(delegate (string x)
				{
					return string.Equals(x, item.colNm, StringComparison.OrdinalIgnoreCase);
				});
				if (!string.IsNullOrEmpty(pkeyCols))
				{
					if (sb_where.Length > 0)
					{
						sb_where.Append(" AND ");
					}
					sb_where.Append(OraDMLFactory.MakeEqWhere(item.colNm, OraDMLFactory.GetDBValue(item, this.displayPriorityFlg, false), false, false));

				}
			}
			return string.Format("DELETE FROM {0} WHERE {1}",this.tblNm_Upd, sb_where.ToString());
		}

		/// <summary>
		/// Key items form the WHERE clause and all other items form the SET list; CheckDiff's diff
		/// list supplies the keys plus only the changed columns.
		/// </summary>
		string MakeUpdateSQL(List<AlterTblScript.ColDataTransfer> lstColDataTransfer)
		{
			if (this.lstColNm_Pkey.Count == 0)
			{
				return string.Empty;
			}
			StringBuilder sb_cols = new StringBuilder();
			StringBuilder sb_where = new StringBuilder();

			foreach (var item in lstColDataTransfer)
			{
				string pkeyCols = this.lstColNm_Pkey.Find(delegate (string x)
				{
					return string.Equals(x, item.colNm, StringComparison.OrdinalIgnoreCase);
				});
				if (!string.IsNullOrEmpty(pkeyCols))
				{
					if (sb_where.Length > 0)
					{
						sb_where.Append(" AND ");
					}
					sb_where.Append(OraDMLFactory.MakeEqWhere(item.colNm, OraDMLFactory.GetDBValue(item, this.displayPriorityFlg, false), false, false));

				}
				else
				{
					if (sb_cols.Length > 0)
					{
						sb_cols.Append(", ");
					}
					sb_cols.Append(string.Format("{0} = {1}", item.colNm, OraDMLFactory.GetDBValue(item, this.displayPriorityFlg, false)));
				}
			}

			return string.Format("UPDATE {0} SET\n {1}\nWHERE {2}", this.tblNm_Upd, sb_cols.ToString(), sb_where.ToString());
		}


		/// <summary>
		/// Closes the connection opened by the constructor; call it once, after every import and
		/// script write is finished.
		/// </summary>
		public void FinallyProcess()
		{
			if (this.conn != null)
			{
				this.conn.Close();
			}
		}
	}
}
