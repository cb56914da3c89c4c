/*
 * Runs the database jobs against DbTestBase's per-test table T and its history table T_R, covering
 * search, connection, triggers, change history, import and the knowhow check. CheckOperation
 * builds a two-operation history that the history tests share, and Rows renders a table's contents
 * as one string for comparison.
 */
using BELTETO.MelleLio.DB;
using BELTETO.MelleLio.DB.DBO;
using BELTETO.MelleLio.DB.Models;
using Dapper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using static BELTETO.MelleLio.DB.AlterTblScript;

namespace MC7_DB_ASST.Tests.Db
{
    // データベースを使うジョブ (テーブル・カラム検索、接続テスト、トリガー、データ変更履歴、取込、ノウハウ)
    public class DbJobTests : DbTestBase
    {
        /// <summary>
        /// A PL/SQL block that sets the company code and locale through FCPA_CONTEXT; it is given
        /// to the queries and connections that need them.
        /// </summary>
        private const string SetCoCdSQL = "BEGIN\n\tFCPA_CONTEXT.SET_CO_CD('J0001');\n\tFCPA_CONTEXT.SET_LOCALE('ja_JP');\nEND;";

        [Fact]
        public void TblSearchDb_FindsTheTableByPartOfItsNameOrByItsComment()
        {
            // Dropping the first two letters of T leaves T plus eight hex digits, which is part of
            // both T and T_R, so the name search must return both.
            var byName = w.GetUserTables(true, T.Substring(2));
            Assert.Equal(new[] { T, T + "_R" }, byName.Select(t => t.tbl_nm).OrderBy(n => n));
            var byCmmt = w.GetUserTables(false, "テスト表").Single(t => t.tbl_nm == T);
            Assert.Equal("T", byCmmt.obj_typ);
            Assert.Equal("テスト表", byCmmt.cmmt);
        }

        [Fact]
        public void ColSearchDb_ListsColumnsWithCommentsAndTypes_AndTheKeysInOrder()
        {
            // Only NM has a comment containing 名, so one column comes back. Without a filter, all
            // columns come back in table order, and the key columns come back in key order ID, CD.
            var cols = w.GetUserCols(true, T, "名");
            var nm = Assert.Single(cols);
            Assert.Equal(new object[] { T, "テスト表", "NM", "名前", "VARCHAR2", (short)20, "Y", "C" },
                new object[] { nm.tbl_nm, nm.tbl_cmmt, nm.col_nm, nm.col_cmmt, nm.data_type, nm.data_length, nm.nullable, nm.char_used });
            Assert.Equal(new[] { "ID", "CD", "NM", "DT", "UPD_CNTR" }, w.GetUserCols(false, T, null).Select(c => c.col_nm));
            Assert.Equal(new[] { "ID", "CD" }, w.GetPKeyColsFromDB(T).Select(c => c.col_nm));
        }

        [Fact]
        public void DbTest_ConnectsWithTheSettings_AndReportsAWrongPassword()
        {
            // An empty string means the connection succeeded; a wrong password yields the server's
            // message.
            Assert.Equal(string.Empty, new MCFrmDB(User, Pwd, Server).ConnTest());
            Assert.Contains("Access denied", new MCFrmDB(User, Pwd + "x", Server).ConnTest());
        }

        /// <summary>
        /// Registers T in the workspace entity with the update trigger name T_TR_U, so the trigger
        /// check knows which trigger the project expects.
        /// </summary>
        private TableInfo AddTableInfo()
        {
            var tInfo = new TableInfo { tbl_nm = T, g_tbl_nm = T, obj_typ = "T", tri_u_nm = T + "_TR_U" };
            w.oEntity.dictTableInfo.Add(T, tInfo);
            return tInfo;
        }

        [Fact]
        public void TriggerCheck_ReportsTheMissingTrigger_AndOneTheProjectDoesNotKnow()
        {
            AddTableInfo();
            // A second trigger that the project does not list, so the check must report it as
            // unknown beside the missing T_TR_U.
            Sql($"CREATE TRIGGER {T}_TR_X BEFORE INSERT ON {T} FOR EACH ROW BEGIN :NEW.UPD_CNTR := 0; END;");

            var rslt = w.CheckUserTriggers(T);

            Assert.Equal(new[] { T + "_TR_U:noExist", T + "_TR_X:unknown" },
                rslt.Select(r => r.trigger_name + (r.noExist ? ":noExist" : "") + (r.unknown ? ":unknown" : "")));
        }

        [Fact]
        public void TriggerRecreate_RunsTheTriggerFile_ThenTheTriggerWorks()
        {
            AddTableInfo();
            // The missing T_TR_U is the only result, and it carries the path where its file is
            // expected.
            var missing = w.CheckUserTriggers(T).Single();
            // The trigger file lives in a folder named after the table under workFolder_MC7_DB,
            // and that folder must exist before the file is written.
            Directory.CreateDirectory(Path.Combine(w.workFolder_MC7_DB, T));
            File.WriteAllText(missing.trigger_full_file_name,
                $"CREATE OR REPLACE TRIGGER {T}_TR_U BEFORE UPDATE ON {T} FOR EACH ROW\nBEGIN\n  :NEW.UPD_CNTR := :OLD.UPD_CNTR + 1;\nEND;\n/\n");

            Assert.Equal(string.Empty, w.ExceDDLSQLFileNE(new FileInfo(missing.trigger_full_file_name)));

            Assert.Empty(w.CheckUserTriggers(T));
            // UPD_CNTR starts at the column default 0, so one update through the new trigger makes
            // it 1.
            Sql($"INSERT INTO {T} (ID, CD, NM) VALUES (1, 'A', 'a')", $"UPDATE {T} SET NM = 'b'");
            Assert.Equal(1, conn.ExecuteScalar<int>($"SELECT UPD_CNTR FROM {T}"));

            // 行頭が「SET 列 =」の UPDATE の続きは SQL*Plus のコマンドではない
            var upd = new FileInfo(Path.Combine(tmp, "upd.sql"));
            File.WriteAllText(upd.FullName, $"UPDATE {T}\nSET NM = 'c'\nWHERE ID = 1;\n");
            Assert.Equal(string.Empty, w.ExceDDLSQLFileNE(upd));
            Assert.Equal("c", conn.ExecuteScalar<string>($"SELECT NM FROM {T}"));
        }

        /// <summary>操作 ACT1 (行 1,A の更新と行 2,B の追加) の前に、行 1,A を追加した操作 ACT0 がある</summary>
        private DBUpdHstInfo CheckOperation()
        {
            // The table already holds the state after ACT1: row 1,A with new and row 2,B with two.
            Sql($"INSERT INTO {T} (ID, CD, NM) VALUES (1, 'A', 'new')", $"INSERT INTO {T} (ID, CD, NM) VALUES (2, 'B', 'two')");
            // ACT0 at B+1 inserted 1,A with old. ACT1, at B+2 and B+3, then updated that row and
            // inserted 2,B under request REQ.
            Hist(B + 1, "I", "ACT0" + Usr, 1, "A", "old", 0);
            Hist(B + 2, "U", "ACT1" + Usr, 1, "A", "new", 60, "REQ" + Usr);
            Hist(B + 3, "I", "ACT1" + Usr, 2, "B", "two", 61, "REQ" + Usr);
            // These rows tie ACT1 to screen SCR1 and to REQ. The ids end in Usr, so no other
            // test's rows match.
            conn.Execute("INSERT INTO FCT_OPRHISTORY (USER_ID, SCREEN_ID, ACTION_ID, ACCESS_TS) VALUES (:u, 'SCR1', :a, SYSDATE)", new { u = Usr, a = "ACT1" + Usr });
            conn.Execute("INSERT INTO FCT_SRV_REQUEST (SRV_REQ_NO, USER_ID, ACTION_ID, START_DT, END_DT) VALUES (:r, :u, :a, SYSDATE, SYSDATE)",
                new { r = "REQ" + Usr, u = Usr, a = "ACT1" + Usr });
            return w.DBUpdHstInfo("SCR1", Usr, "ACT1" + Usr, "REQ" + Usr, null, null, null, true, true, false, true);
        }

        [Fact]
        public void DbUpdCheck_GivesTheRowsOneOperationChanged_WithTheRowBeforeTheUpdate()
        {
            var info = CheckOperation();

            // Only ACT1's headers count, but key 1,A also keeps B+1 from ACT0, which supplies its
            // row before the update, with NM old. Key 2,B was inserted, so it has no earlier row.
            Assert.Equal(new[] { B + 2m, B + 3m }, info.lstHstHeaderInfo.Select(h => h.hst_id));
            var tab = Assert.Single(info.lstTabDBUpdHist);
            Assert.Equal(T + "_R", tab.table_name);
            Assert.Equal(new[] { "ID", "CD" }, tab.lstPKeyColNm);
            Assert.Equal(new[] { "1,A", "2,B" }, tab.lstPkeyStr);
            Assert.Equal(new[] { B + 1m, B + 2m }, tab.dictPKeyStr["1,A"]);
            Assert.Equal("old", tab.dictHistRowDiff["1,A"].drOrg["NM"]);
            Assert.Null(tab.dictHistRowDiff["2,B"].drOrg);
        }

        /// <summary>
        /// Returns the rows ordered by ID as ID,CD,NM joined with semicolons, such as
        /// 1,A,new;2,B,two; tbl defaults to T.
        /// </summary>
        private string Rows(string tbl = null) => string.Join(";", conn.Query<string>($"SELECT ID || ',' || CD || ',' || NM FROM {tbl ?? T} ORDER BY ID"));

        [Fact]
        public void DbUpdRevertRedoInsertSql_UndoAndReplayTheOperation()
        {
            var tab = CheckOperation().lstTabDBUpdHist.Single();
            string tbl = T;
            // make collects the SQL that a generator returns for each key's diff into one list.
            Func<Func<DBUpdHstInfo.HistRowDiff, List<string>>, List<string>> make = f => tab.dictHistRowDiff.Values.SelectMany(f).ToList();

            // Reverting sets 1,A back to old and deletes the inserted 2,B; redo then brings back
            // the state after ACT1.
            foreach (var sql in make(d => DBUpdHstInfo.HistRowDiff.MakeReverseSQL(tbl, d, tab.lstPKeyColNm, false, false, null, OraDMLFactory.InsSQLTyp.Insert, out _)))
                w.ExecSQL(sql);
            Assert.Equal("1,A,old", Rows());

            foreach (var sql in make(d => DBUpdHstInfo.HistRowDiff.MakeRedoSQL(tbl, d, tab.lstPKeyColNm, false, false, null, OraDMLFactory.InsSQLTyp.Insert)))
                w.ExecSQL(sql);
            Assert.Equal("1,A,new;2,B,two", Rows());

            // Delete_Insert gives a DELETE then an INSERT for each key, told apart by their first
            // six letters. Running them leaves the rows as they were.
            var ins = make(d => DBUpdHstInfo.HistRowDiff.MakeInsertSQL(tbl, d, tab.lstPKeyColNm, false, false, null, OraDMLFactory.InsSQLTyp.Delete_Insert));
            Assert.Equal(new[] { "DELETE", "INSERT", "DELETE", "INSERT" }, ins.Select(s => s.Substring(0, 6)));
            ins.ForEach(s => w.ExecSQL(s));
            Assert.Equal("1,A,new;2,B,two", Rows());
        }

        [Fact]
        public void DbUpdApplyEdit_UpdatesTheEditedValue()
        {
            Sql($"INSERT INTO {T} (ID, CD, NM) VALUES (1, 'A', 'new')");
            // With the update check on and displayPriority off, the edited NM is expected to
            // become one UPDATE keyed on ID and CD, with the number unquoted and the code quoted.
            var f = Factory(false, true, false, displayPriority: false);
            Assert.Null(f.Init());

            f.ImportData(1, Row(f, 1.0, "A", "edited"));

            Assert.Equal(1, f.update_count);
            Assert.Equal("1,A,edited", Rows());
            Assert.Contains($"UPDATE {T} SET\n NM = 'edited'\nWHERE ID = 1 AND CD = 'A';", f.MakeScript_TransferData());
        }

        [Fact]
        public void SqlFromRow_BuildsTheConditionsAndReadsTheRows()
        {
            Sql($"INSERT INTO {T} (ID, CD, NM, DT) VALUES (1, 'A1', 'it''s', TO_DATE('2024/01/02', 'YYYY/MM/DD'))", $"INSERT INTO {T} (ID, CD, NM) VALUES (2, 'B', 'b')");
            // A value with % becomes a like condition, a quote inside a value is doubled, and a
            // DATE column with a DateTime original becomes a TO_DATE call.
            var cd = new ColDataTransfer { colNm = "CD", val = "A%" };
            var nm = new ColDataTransfer { colNm = "NM", val = "it's" };
            var dt = new ColDataTransfer { colNm = "DT", val = "2024/01/02", org = new DateTime(2024, 1, 2), dbColInfo = new UserColumnInfo { data_type = "DATE" } };
            string where = string.Join("\n  AND ", new[] { cd, nm, dt }.Select(c => OraDMLFactory.MakeEqWhere("T." + c.colNm, OraDMLFactory.GetDBValue(c), false, true)));

            Assert.Equal("T.CD like 'A%'\n  AND T.NM = 'it''s'\n  AND T.DT = TO_DATE('2024/01/02', 'YYYY/MM/DD')", where);
            var rows = w.GetDataTable(SetCoCdSQL, $"SELECT T.* \nFROM {T} T\nWHERE " + where);
            Assert.Equal(1m, Assert.Single(rows.Rows.Cast<System.Data.DataRow>())["ID"]);
        }

        [Fact]
        public void DataImport_CreatesTheBackupTableAndInsertsTheRows()
        {
            var f = Factory(true, false, false);
            // With the backup option, Init reports MSG-301 until createTableFlg allows the table
            // to be created.
            Assert.StartsWith("MSG-301", f.Init());
            f.createTableFlg = true;
            Assert.Null(f.Init());

            f.ImportData(1, Row(f, 1.0, "A", "a"));
            f.ImportData(2, Row(f, 2.0, "B", "b"));

            // The backup table name is BK, today's date as yyyyMMdd, an underscore and T. Since
            // that name contains T, Dispose drops it too.
            string bk = "BK" + DateTime.Today.ToString("yyyyMMdd") + "_" + T;
            Assert.Equal(bk, f.tblNm_Upd);
            Assert.Equal("1,A,a;2,B,b", Rows(bk));
            Assert.Equal(2, f.insert_count);
        }

        [Fact]
        public void DataImport_Merge_UpdatesChangedRowsInsertsNewOnesAndLeavesTheSame()
        {
            Sql($"INSERT INTO {T} (ID, CD, NM) VALUES (1, 'A', 'a')", $"INSERT INTO {T} (ID, CD, NM) VALUES (2, 'B', 'b')");
            var f = Factory(false, true, false);
            Assert.Null(f.Init());

            f.ImportData(1, Row(f, 1.0, "A", "merged"));
            f.ImportData(2, Row(f, 2.0, "B", "b"));
            f.ImportData(3, Row(f, 3.0, "C", "c"));

            Assert.Equal("1,A,merged;2,B,b;3,C,c", Rows());
            // Row 1 changed, row 2 matches and row 3 is new, giving one update, one insert, one
            // unchanged and no errors.
            Assert.Equal(new[] { 1, 1, 1, 0 }, new[] { f.update_count, f.insert_count, f.nochanged_count, f.error_count });
        }

        [Fact]
        public void DataImport_DeleteInsert_ReplacesTheRowWithTheSameKey()
        {
            Sql($"INSERT INTO {T} (ID, CD, NM) VALUES (1, 'A', 'a')");
            // Delete-insert with unique key ID, CD removes the row with that key and inserts the
            // new one, which is counted as one insert.
            var f = Factory(false, false, true, "ID, CD");
            Assert.Null(f.Init());

            f.ImportData(1, Row(f, 1.0, "A", "again"));

            Assert.Equal("1,A,again", Rows());
            Assert.Equal(new[] { 1, 0 }, new[] { f.insert_count, f.error_count });
            Assert.Contains($"DELETE FROM {T} WHERE ID = 1 AND CD = 'A';", f.MakeScript_TransferData());
        }

        [Fact]
        public void KnowhowCheck_CountsTheRowsOfEachCheckStatement_AndWritesThem()
        {
            Sql($"INSERT INTO {T} (ID, CD, NM) VALUES (1, 'A', 'na')", $"INSERT INTO {T} (ID, CD, NM) VALUES (2, 'B', 'nb')", $"INSERT INTO {T} (ID, CD, NM) VALUES (3, 'C', 'x')");
            var fi = new FileInfo(Path.Combine(tmp, "chk.sql"));
            // Two check statements: the first ends with a slash line, and the second ends with a
            // semicolon and then a slash.
            File.WriteAllText(fi.FullName, $"SELECT * FROM {T} WHERE NM LIKE 'n%'\n/\nSELECT ID FROM {T} WHERE CD = 'C';\n/\n");
            var csv = new FileInfo(Path.Combine(tmp, "chk.csv"));

            using (var db = new MCFrmDB(User, Pwd, Server, SetCoCdSQL))
            {
                // The return adds up the rows of all statements: 2 names starting with n plus 1
                // row for C gives 3. The CSV keeps only the last result, the header ID and 3.
                Assert.Equal(3, w.ExceSQLFileEx(db, fi, true, null, csv));
            }
            Assert.Equal(new[] { "ID", "3" }, File.ReadAllLines(csv.FullName));

            // 値にカンマや引用符があれば引用符で囲み、中の引用符は重ねる
            Sql($"UPDATE {T} SET NM = 'x,\"y\"' WHERE ID = 3");
            File.WriteAllText(fi.FullName, $"SELECT NM FROM {T} WHERE ID = 3;\n");
            using (var db = new MCFrmDB(User, Pwd, Server, SetCoCdSQL)) w.ExceSQLFileEx(db, fi, true, null, csv);
            Assert.Equal(new[] { "NM", "\"x,\"\"y\"\"\"" }, File.ReadAllLines(csv.FullName));
        }
    }
}
