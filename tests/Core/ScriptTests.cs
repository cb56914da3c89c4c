/*
 * Tests the script generators that write under the work folder's Script folder. They cover
 * AlterTblScript for one table (new, re-create, alter) and for a folder of SQL files, and
 * ExeMakeSQLScript for the batch file. Table tests first run Parse702 and wait for the comment SQL
 * that the workspace writes later before they build a maker. Each test checks the returned steps
 * by catalog, step id and object name, then reads the generated files in Shift_JIS.
 */
using BELTETO.MelleLio.DB;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace MC7_DB_ASST.Tests.Core
{
    // make-table-sql / make-sql-from-dir / make-exe-batch: 作業フォルダ\Script 下のスクリプト作成
    public class ScriptTests : CoreFx
    {
        [Fact]
        public void MakeTableSql_NewTable_CopiesObjectScriptsIntoMakeSql()
        {
            Workspace w = Parse702("MAUA");
            // WaitText throws if the comment SQL does not appear within about 5 s, so MakeScript
            // never starts before it exists.
            WaitText(w.GetCommentSQLFileName(w.oEntity.dictTableInfo["MAM_ITEM"]), SJIS);
            var maker = new AlterTblScript(w, "MAM_ITEM", "BK", "1");

            // A new table takes no column transfers, so the list is empty.
            List<AlterTabStep> steps = maker.MakeScript(AlterTblScript.MakeScriptTyp.NewTbl, new List<AlterTblScript.ColDataTransfer>(), null);

            Assert.Contains(steps, s => s.catalogId == AlterTabStep.Catalog.CreateTable && s.stepId == AlterTabStep.ExeStep.Table && s.objNm == "MAM_ITEM");
            Assert.DoesNotContain(steps, s => s.catalogId == AlterTabStep.Catalog.Drop);
            // The make script refers to MAM_ITEM.sql, and that copied file still holds the CREATE
            // TABLE from oracle_sqlfile.
            string make = File.ReadAllText(maker.scriptFInfo.FullName, SJIS);
            Assert.Contains("MAM_ITEM.sql", make);
            Assert.Contains("CREATE TABLE MAM_ITEM", File.ReadAllText(maker.GetSQLFileInfo("MAM_ITEM.sql").FullName, SJIS));
        }

        // 再作成：退避 → 削除 → 作成 → データ戻し（列の指定値、"*" は残りの列を同名で）、戻し用 Restore.sql。
        // 履歴トリガーの状態は退避表から戻す（backupRTrTyp "1"）。どの表にもない列は画面で警告する
        [Fact]
        public void MakeTableSql_ReCreate_BacksUpDropsCreatesAndMovesTheDataBack()
        {
            Workspace w = Parse702("MAUA");
            WaitText(w.GetCommentSQLFileName(w.oEntity.dictTableInfo["MAM_ITEM"]), SJIS);
            var maker = new AlterTblScript(w, "MAM_ITEM", "", "1");
            // "*" moves all remaining columns by the same name, and ITEM_NM gets the literal '-'.
            // NO_SUCH_COL is in neither table, so it ends up in lstNoTransCol for the screen
            // warning.
            var trans = new List<AlterTblScript.ColDataTransfer> {
                new AlterTblScript.ColDataTransfer { colNm = "*" },
                new AlterTblScript.ColDataTransfer { colNm = "ITEM_NM", val = "'-'" },
                new AlterTblScript.ColDataTransfer { colNm = "NO_SUCH_COL" } };

            List<AlterTabStep> steps = maker.MakeScript(AlterTblScript.MakeScriptTyp.ReCreateTbl, trans, null);

            string[] tables = { "MAM_ITEM", "MAM_ITEM_R" };
            // Every one of the four catalogs has a step for the base table and then one for the
            // history table, in that order.
            foreach (var c in new[] { AlterTabStep.Catalog.DataBackup, AlterTabStep.Catalog.Drop, AlterTabStep.Catalog.CreateTable, AlterTabStep.Catalog.TransferData })
            {
                Assert.Equal(tables, steps.Where(s => s.catalogId == c).Select(s => s.objNm));
            }
            // For example, with seq 3 the backups are BK3_MAM_ITEM and BK3_MAM_ITEM_R.
            string bk = "BK" + maker.seq + "_MAM_ITEM";
            string data = File.ReadAllText(maker.GetSQLFileInfo("MAM_ITEM.data.sql").FullName, SJIS);
            // Columns keep table order: CO_CD and ITEM_CD come from "*", and ITEM_NM is replaced
            // by '-'.
            Assert.Contains("CO_CD,\n  ITEM_CD,\n  '-'", data);
            Assert.Contains("FROM " + bk + ";", data);
            Assert.Contains("FROM " + bk + "_R;", File.ReadAllText(maker.GetSQLFileInfo("MAM_ITEM_R.data.sql").FullName, SJIS));
            Assert.Contains("RENAME " + bk + " TO MAM_ITEM;", File.ReadAllText(maker.restoreFInfo.FullName));
            Assert.Contains(steps, s => s.stepId == AlterTabStep.ExeStep.RTrigger_STS_RECOVERY && s.objNm == "MAM_ITEM_TR_R");
            string make = File.ReadAllText(maker.scriptFInfo.FullName, SJIS);
            Assert.Contains("FROM " + bk + "_TR_STS", make);
            // 退避表に状態の行が無い（NO_DATA_FOUND）ときも有効化の文がある
            Assert.InRange(make.IndexOf("COM_STR:="), 0, make.IndexOf("INTO status"));
            Assert.Equal(new[] { "NO_SUCH_COL" }, maker.lstNoTransCol);

            // 指定の列が履歴表に無くても、履歴表のデータは同名の列で戻す
            File.WriteAllText(w.GetTableRSQLFileName(w.oEntity.dictTableInfo["MAM_ITEM"]), "CREATE TABLE MAM_ITEM_R\n(HST_ID NUMBER,\nCO_CD VARCHAR2(10),\nITEM_CD VARCHAR2(20)\n);", SJIS);
            maker = new AlterTblScript(w, "MAM_ITEM", "", "1");
            maker.MakeScript(AlterTblScript.MakeScriptTyp.ReCreateTbl, new List<AlterTblScript.ColDataTransfer> { new AlterTblScript.ColDataTransfer { colNm = "ITEM_NM", val = "'-'" } }, null);
            Assert.Contains("FROM " + bk + "_R;", File.ReadAllText(maker.GetSQLFileInfo("MAM_ITEM_R.data.sql").FullName, SJIS));
        }

        // 変更：ALTER 文の下書きを書き、表は作り直さずに関連オブジェクト（コメント、トリガー）を作り直す。履歴トリガーは有効に戻す（backupRTrTyp "2"）
        [Fact]
        public void MakeTableSql_Alter_WritesTheAlterDraftAndRecreatesOnlyTheRelatedObjects()
        {
            Workspace w = Parse702("MAUA");
            WaitText(w.GetCommentSQLFileName(w.oEntity.dictTableInfo["MAM_ITEM"]), SJIS);
            var maker = new AlterTblScript(w, "MAM_ITEM", "", "2");

            List<AlterTabStep> steps = maker.MakeScript(AlterTblScript.MakeScriptTyp.AlterTbl, new List<AlterTblScript.ColDataTransfer>(), null);

            // The ALTER step comes first and is only a commented draft, so the table is neither
            // backed up, dropped nor created.
            AlterTabStep alter = steps[0];
            Assert.Equal(AlterTabStep.Catalog.AlterTable, alter.catalogId);
            Assert.Contains("-- ALTER TABLE MAM_ITEM ADD", File.ReadAllText(maker.GetSQLFileInfo(alter.scriptNm).FullName, SJIS));
            Assert.DoesNotContain(steps, s => s.catalogId == AlterTabStep.Catalog.CreateTable || s.catalogId == AlterTabStep.Catalog.DataBackup || s.catalogId == AlterTabStep.Catalog.Drop);
            Assert.Contains(steps, s => s.stepId == AlterTabStep.ExeStep.Comment && s.objNm == "MAM_ITEM");
            Assert.Contains(steps, s => s.stepId == AlterTabStep.ExeStep.RTrigger_STS_ENABLE && s.objNm == "MAM_ITEM_TR_R");
            string make = File.ReadAllText(maker.scriptFInfo.FullName, SJIS);
            // The make script calls the alter draft with @@, then re-enables the history trigger.
            Assert.Contains("@@MAM_ITEM.alter.sql", make);
            Assert.Contains("ALTER TRIGGER MAM_ITEM_TR_R ENABLE", make);
        }

        // フォルダの SQL（make.sql を除き名前順に画面が渡す）を順に実行する make.sql。出力の文字コードでないファイル（ここでは BOM 付き UTF-8）は書き直す
        [Fact]
        public void MakeSqlFromDir_RunsTheFilesInOrder_InTheOutputEncoding()
        {
            Workspace w = NewWorkspace("7.0.2");
            // 01_a.sql is written as UTF-8 without a BOM and holds only ASCII, so its bytes are
            // the same in Shift_JIS. 02_b.sql gets a BOM from Encoding.UTF8 and must be rewritten.
            DirectoryInfo dir = Directory.CreateDirectory(Path.Combine(AlterTblScript.GetScriptSaveDir(w.workFolder).FullName, "dir"));
            File.WriteAllText(Path.Combine(dir.FullName, "01_a.sql"), "DELETE FROM MAM_ITEM;");
            File.WriteAllText(Path.Combine(dir.FullName, "02_b.sql"), "COMMENT ON TABLE MAM_ITEM IS '品目';", System.Text.Encoding.UTF8);

            var maker = new AlterTblScript(w, dir);
            // The names are passed in order; make.sql runs them with @@ in that order and ends
            // with COMMIT.
            List<AlterTabStep> steps = maker.MakeScript(new List<string> { "01_a.sql", "02_b.sql" });

            Assert.Equal(new[] { "01_a.sql", "02_b.sql" }, steps.Select(s => s.scriptNm));
            Assert.All(steps, s => Assert.Equal(AlterTabStep.Catalog.ExeSQL, s.catalogId));
            string make = File.ReadAllText(maker.scriptFInfo.FullName, SJIS);
            Assert.True(make.IndexOf("@@01_a.sql") < make.IndexOf("@@02_b.sql"));
            Assert.Contains("COMMIT;", make);
            // Reading as Shift_JIS gives back the same Japanese text, so the file was converted to
            // the output encoding.
            Assert.Equal("COMMENT ON TABLE MAM_ITEM IS '品目';", File.ReadAllText(Path.Combine(dir.FullName, "02_b.sql"), SJIS));
        }

        [Fact]
        public void MakeExeBatch_ListsSubProjectsWithParamAndMakeFolder()
        {
            // Both sub-projects get a param.json, but only MAUA gets a make folder, so the batch
            // has one step: MA/MAUA.
            WriteSubProj702("MAUA");
            WriteSubProj702("MAUB");
            Directory.CreateDirectory(Path.Combine(Folder, Db("MAUA", "make")));
            Workspace w = NewWorkspace("7.0.2");

            // The connection string goes into ORA_CONN_STR, and "BK" is the backup prefix.
            var exe = new ExeMakeSQLScript(w, "user/pwd@db", "BK");
            List<AlterTabStep> steps = exe.MakeScript();

            Assert.Equal("MA/MAUA", Assert.Single(steps).objNm);
            string bat = File.ReadAllText(exe.scriptFInfo.FullName);
            Assert.Contains("SET ORA_CONN_STR=user/pwd@db", bat);
            Assert.Contains("----- MA/MAUA -----", bat);
            Assert.DoesNotContain("MAUB", bat);
            // 実行内容 2/3 はサブプロジェクトの make フォルダの make2/make3<サブ>.sql だけ、それ以外は make.sql
            Assert.Contains("IF NOT \"%EXESQL%\"==\"2\" IF NOT \"%EXESQL%\"==\"3\" SQLPLUS %ORA_CONN_STR% @make.sql", bat);
            // Finds the PUSHD that follows the make.sql call. Its path, up to the " >>" redirect,
            // ends in the sub-project's make folder, and the make2MAUA.sql and make3MAUA.sql calls
            // come after it.
            int makeDir = bat.IndexOf("PUSHD %MFDEVDIR%", bat.IndexOf("@make.sql"));
            Assert.EndsWith("make", bat.Substring(makeDir, bat.IndexOf(" >>", makeDir) - makeDir));
            Assert.True(makeDir < bat.IndexOf("IF \"%EXESQL%\"==\"2\" SQLPLUS %ORA_CONN_STR% @make2MAUA.sql") && makeDir < bat.IndexOf("IF \"%EXESQL%\"==\"3\" SQLPLUS %ORA_CONN_STR% @make3MAUA.sql"));
        }
    }
}
