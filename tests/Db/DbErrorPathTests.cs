/*
 * Covers the branches and error returns of the database jobs, using DbTestBase's fresh table T and
 * history table T_R. These include history found through login markers, a revert with no original
 * row, a bad history table name, a failing import row and a broken trigger file.
 */
using BELTETO.MelleLio.DB;
using BELTETO.MelleLio.DB.DBO;
using BELTETO.MelleLio.DB.Models;
using Dapper;
using Oracle.ManagedDataAccess.Client;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace MC7_DB_ASST.Tests.Db
{
    // データベースのジョブが拠る分岐とエラー経路
    public class DbErrorPathTests : DbTestBase
    {
        [Fact]
        public void DbUpdCheck_ByTableWithoutAction_TakesTheExecutionBetweenTheLoginMarkers_AndNoHistoryGivesNothing()
        {
            Sql($"INSERT INTO {T} (ID, CD, NM) VALUES (1, 'A', 'new')");
            // Two login rows with the same LOGIN_SEQ bracket one execution: EXEC_FLG 1 at B and 0
            // at B+5. History rows B+1 and B+2 fall inside it, and B+6 falls after it.
            conn.Execute("INSERT INTO FCT_LOGIN_R (HST_ID, USER_ID, EXEC_FLG, LOGIN_SEQ) VALUES (:a, :u, '1', 7), (:b, :u, '0', 7)", new { a = B, b = B + 5, u = Usr });
            Hist(B + 1, "I", "0", 1, "A", "old", 0);
            Hist(B + 2, "U", "0", 1, "A", "new", 1);
            Hist(B + 6, "I", "0", 2, "B", "later", 2);

            var info = w.DBUpdHstInfo(null, Usr, null, null, T + "_R", null, "u", false, true, false, true);

            Assert.Equal(new[] { B + 1m, B + 2m }, info.lstHstHeaderInfo.Select(h => h.hst_id));
            // Both history ids are filed under the key string 1,A, which is the primary key values
            // joined by a comma.
            Assert.Equal(new[] { B + 1m, B + 2m }, info.lstTabDBUpdHist.Single().dictPKeyStr["1,A"]);
            // Passing d instead of u is expected to give no table list at all.
            Assert.Null(w.DBUpdHstInfo(null, Usr, null, null, T + "_R", null, "d", false, true, false, true).lstTabDBUpdHist);
        }

        [Fact]
        public void DbUpdRevert_UpdateWhoseOriginalWasNotFound_GivesNoSqlButAnError()
        {
            var dt = new DataTable();
            dt.Columns.Add("HST_TYPE");
            dt.Columns.Add("ID");
            // A U row marked droOrgNotFounded has no earlier row to restore, so MakeReverseSQL
            // returns null and puts the reason in err.
            var diff = new DBUpdHstInfo.HistRowDiff { dr = dt.Rows.Add("U", "1"), droOrgNotFounded = true };

            Assert.Null(DBUpdHstInfo.HistRowDiff.MakeReverseSQL(T, diff, new[] { "ID" }.ToList(), false, false, null, OraDMLFactory.InsSQLTyp.Insert, out string err));
            Assert.StartsWith("MSG-140", err);
        }

        [Fact]
        public void HistoryTableName_IsCheckedBeforeItIsPutIntoTheSql()
        {
            // The name carrying a second statement must be rejected with an error containing
            // invalid, while the plain name gives an empty row with T's five columns.
            var ex = Assert.Throws<OracleException>(() => new Hst_Table_dbo(conn).GetEmptyRow(T + "_R T; DROP TABLE " + T));
            Assert.Contains("invalid", ex.Message);
            Assert.Equal(5, new Hst_Table_dbo(conn).GetEmptyRow(T).Columns.Count);
        }

        [Fact]
        public void DataImport_ADatabaseErrorIsReportedForItsRow_AndTheImportGoesOn()
        {
            Sql($"INSERT INTO {T} (ID, CD, NM) VALUES (1, 'A', 'a')");
            var f = Factory(false, false, false);
            Assert.Null(f.Init());

            f.ImportData(1, Row(f, 1.0, "A", "dup"));
            f.ImportData(2, Row(f, 2.0, "B", "b"));

            Assert.Equal(new[] { 1, 1 }, new[] { f.error_count, f.success_count });
            Assert.Contains(",1,I,NG,", f.MakeScript_Report());
        }

        [Fact]
        public void TriggerRecreate_ABrokenFileGivesTheServerMessage()
        {
            var fi = new FileInfo(Path.Combine(tmp, "bad.sql"));
            File.WriteAllText(fi.FullName, $"CREATE OR REPLACE TRIGGER {T}_TR_U BEFORE UPDATE ON NO_SUCH_TABLE FOR EACH ROW\nBEGIN\n  NULL;\nEND;\n/\n");

            Assert.Contains("NO_SUCH_TABLE", w.ExceDDLSQLFileNE(fi), System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
