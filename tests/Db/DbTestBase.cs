/*
 * Gives each test a fresh temp folder, Workspace, connection, table name T with history table T_R,
 * and user id Usr. The constructor creates all of these and Dispose removes them; xUnit makes a
 * new instance per test, so tests never share a table. Rows put into the shared FCT_ tables carry
 * Usr, so Dispose deletes only this test's rows. Factory, Row and Hist build the import and
 * history inputs the tests share.
 */
using BELTETO.MelleLio.DB;
using BELTETO.MelleLio.DB.DBO;
using BELTETO.MelleLio.DB.Models;
using Dapper;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using static BELTETO.MelleLio.DB.AlterTblScript;

namespace MC7_DB_ASST.Tests.Db
{
    /// <summary>
    /// Tests in the Db collection run one at a time and not alongside other collections, since they
    /// share one database and its FCT_ tables.
    /// </summary>
    [CollectionDefinition("Db", DisableParallelization = true)]
    public class DbCollection { }

    /// <summary>
    /// データベース (Oracle の代替: MariaDB, start-mariadb.sh) に表 T と履歴表 T_R を作り、終わりに消す。
    /// 接続先は環境変数 MC7_DB_SERVER / MC7_DB_USER / MC7_DB_PWD (設定 confDBServer / confDBUserNm / confDBPwd に当たる)。
    /// </summary>
    [Collection("Db")]
    public abstract class DbTestBase : IDisposable
    {
        /// <summary>
        /// Each setting falls back to a local default when its environment variable is unset.
        /// </summary>
        protected static readonly string Server = Environment.GetEnvironmentVariable("MC7_DB_SERVER") ?? "127.0.0.1";
        protected static readonly string User = Environment.GetEnvironmentVariable("MC7_DB_USER") ?? "MC7";
        protected static readonly string Pwd = Environment.GetEnvironmentVariable("MC7_DB_PWD") ?? "MC7";

        protected readonly string tmp = Path.Combine(Path.GetTempPath(), "db_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// DBT plus eight upper-case hex digits; Dispose drops every table whose name contains it.
        /// </summary>
        protected readonly string T = "DBT" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
        protected readonly string Usr = "U" + Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>このテストの履歴ID (どの実行よりも大きい)</summary>
        protected readonly long B = (DateTime.UtcNow.Ticks - new DateTime(2020, 1, 1).Ticks) / 100;
        protected readonly Workspace w;
        protected readonly OracleConnection conn;

        protected DbTestBase()
        {
            Directory.CreateDirectory(tmp);
            w = new Workspace(null, tmp, Path.Combine(tmp, "work"));
            // conn uses the same connection string as the Workspace's MCFrmDB, so the test and the
            // jobs see the same database.
            w.MC7OraDB = new MCFrmDB(User, Pwd, Server);
            conn = new OracleConnection(w.MC7OraDB.ConnectionString());
            conn.Open();
            // T has the composite key ID, CD and the comments the search tests look for. T_R
            // repeats T's data columns and adds HST_ID, HST_TYPE and the UPD_ columns that Hist
            // fills.
            Sql($"CREATE TABLE {T} (ID NUMBER(10), CD VARCHAR2(10) COMMENT 'コード', NM VARCHAR2(20) COMMENT '名前', DT DATE, UPD_CNTR NUMBER(10) DEFAULT 0, PRIMARY KEY (ID, CD)) COMMENT 'テスト表'",
                $"CREATE TABLE {T}_R (HST_ID NUMBER(15) PRIMARY KEY, HST_TYPE VARCHAR2(1), ID NUMBER(10), CD VARCHAR2(10), NM VARCHAR2(20), DT DATE, UPD_CNTR NUMBER(10), UPD_USR_ID VARCHAR2(30), UPD_FUNC_ID VARCHAR2(30), UPD_SRV_REQ_NO VARCHAR2(40))");
        }

        public void Dispose()
        {
            // The LIKE pattern also catches T_R and the backup table created by the import test.
            foreach (var t in conn.Query<string>("SELECT TABLE_NAME FROM USER_TABLES WHERE TABLE_NAME LIKE :t", new { t = "%" + T + "%" }))
            {
                Sql("DROP TABLE " + t);
            }
            conn.Execute("DELETE FROM FCT_HST_HEADER WHERE HST_USER_ID = :u", new { u = Usr });
            conn.Execute("DELETE FROM FCT_LOGIN_R WHERE USER_ID = :u", new { u = Usr });
            conn.Execute("DELETE FROM FCT_OPRHISTORY WHERE USER_ID = :u", new { u = Usr });
            conn.Execute("DELETE FROM FCT_SRV_REQUEST WHERE USER_ID = :u", new { u = Usr });
            conn.Dispose();
            Directory.Delete(tmp, true);
        }

        protected void Sql(params string[] sqls)
        {
            foreach (var s in sqls) conn.Execute(s);
        }

        /// <summary>表 T へ列 ID, CD, NM を取り込む (画面の取込と同じ引数。DB更新の反映は表示値を優先しない)</summary>
        protected OraDMLFactory Factory(bool useBk, bool updChk, bool delIns, string uKeys = null, bool displayPriority = true)
        {
            var titles = new[] { "ID", "CD", "NM" }.Select((c, i) => new OraDMLFactory.ExcelCol { colNm = c, pos = i + 1 }).ToList();
            // Passes the flags in the constructor's positional order, with false at the two
            // positions this helper does not expose.
            return new OraDMLFactory(w, T, null, titles, uKeys, useBk, false, updChk, false, displayPriority, delIns);
        }

        /// <summary>
        /// Pairs vals with lstXCol_output by index, so vals needs one item per output column. val
        /// is the value's ToString, so 1.0 gives 1, while org keeps the raw value.
        /// </summary>
        protected static List<ColDataTransfer> Row(OraDMLFactory f, params object[] vals) =>
            f.lstXCol_output.Select((x, i) => new ColDataTransfer { colNm = x.colNm, val = vals[i].ToString(), org = vals[i], dbColInfo = x.dbColInfo }).ToList();

        /// <summary>表 T の変更 (履歴表 T_R と FCT_HST_HEADER) を1件記録する</summary>
        protected void Hist(long id, string typ, string action, int rowId, string cd, string nm, int sec, string srvReqNo = null)
        {
            conn.Execute($"INSERT INTO {T}_R (HST_ID, HST_TYPE, ID, CD, NM, UPD_USR_ID, UPD_FUNC_ID, UPD_SRV_REQ_NO) VALUES (:id, :typ, :rowId, :cd, :nm, :u, 'SCR1', :req)",
                new { id, typ, rowId, cd, nm, u = Usr, req = srvReqNo });
            // HST_TIME is a fixed base time plus sec seconds, so sec sets the order of the
            // entries.
            conn.Execute("INSERT INTO FCT_HST_HEADER (HST_ID, TABLE_NAME, ACTION_ID, HST_TYPE, HST_TIME, HST_USER_ID) VALUES (:id, :t, :action, :typ, :tm, :u)",
                new { id, t = T + "_R", action, typ, tm = new DateTime(2024, 1, 1, 10, 0, 0).AddSeconds(sec), u = Usr });
        }
    }
}
