/*
 * Each test gets a fresh AddInBook, so it works on its own copy of the tool workbook and its own
 * temp folder. Env and Env.w are static and carry over from test to test, so a test that depends
 * on them either sets them up first or resyncs them. Tests that need parse results call
 * ParsedProject, which parses a small project with CoreFx and loads a setting pointing at it, and
 * then dispose that CoreFx in finally. The steps inside each test repeat the order the ribbon
 * handlers use, so Env is exercised without loading the ribbon.
 */
using BELTETO.MelleLio.DB;
using MC7_DB_ASST.Tests.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace MC7_DB_ASST.Tests.AddIn
{
    // 起動（ライセンスと設定）、設定の保存と読込、テーブル検索、カラム検索、カラムの取込テンプレート、テーブル履歴、作業フォルダのクリーン。
    // リボン（WPF の型を持つ）は Mono で読み込めないため、リボンが呼ぶ Env の処理を同じ順に通す。
    public class EnvTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for every test and calls Dispose after it, so this
        /// field opens and closes one workbook per test.
        /// </summary>
        private readonly AddInBook fx = new AddInBook();

        public void Dispose()
        {
            fx.Dispose();
        }

        [Fact]
        public void Load_WithoutLicenceFile_StaysUnlicensed_AndSettingFillsNamedCells()
        {
            // This is a precondition, not the behaviour under test: with no License.txt next to
            // the test binaries, SetValidationFlg must leave validationFlg false.
            Assert.False(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "License.txt")));
            Env.SetValidationFlg();
            Assert.False(Env.validationFlg);

            string work = Path.Combine(fx.root, "work2");
            string path = fx.WriteSetting(new Setting
            {
                confPrjId = "PJ1", confMCVer = "7.0.2", confDBServer = "localhost/XE", confDBUserNm = "mc", confDBPwd = "pw",
                confWsFolder = Path.Combine(fx.root, "ws"), confWkFolder = work, confOutputEncode = "UTF-8",
                confSvnRootUrl = "file:///repo", confSvnSearchString = "ABC", confSvnSaveFolder = "out", confSrcGCGType = "G",
            });

            // All three SVN values are filled here; the next test shows that a set without a
            // search string makes LoadSetting return false.
            Assert.True(Env.LoadSetting(path));
            Assert.Equal("PJ1", fx.Cell(Env.NM_CONFPRJID));
            Assert.Equal("7.0.2", fx.Cell(Env.NM_CONFMSVER));
            Assert.Equal("localhost/XE", fx.Cell(Env.NM_CONFDBSEVER));
            Assert.Equal("pw", fx.Cell(Env.NM_CONFDBPWD));
            // After loading, the file-name cell shows only the file name after the label, while
            // after SaveSetting it shows the full path.
            Assert.Equal("設定ファイル：" + Path.GetFileName(path), fx.Cell(Env.NM_CONFFILENM));
            // Loading also pushes the MC version and work folder into the shared Workspace, not
            // only into the named cells.
            Assert.Equal("7.0.2", Env.w.MCVer);
            Assert.Equal(work, Env.w.workFolderOrg);
            Assert.Equal("file:///repo", Env.confSvnRootUrl);
            Assert.Equal("G", Env.confSrcGCGType);
        }

        [Fact]
        public void LoadSetting_MissingFileChangesNothing_AndIncompleteSvnSetKeepsCurrentOne()
        {
            // This value must survive a load attempt that finds no file.
            fx.Cell(Env.NM_CONFPRJID, "KEEP");
            Assert.False(Env.LoadSetting(Path.Combine(fx.root, "none.json")));
            Assert.Equal("KEEP", fx.Cell(Env.NM_CONFPRJID));

            Env.confSvnRootUrl = "file:///old";
            Env.confSvnSearchString = "OLD";
            Env.confSvnSaveFolder = "old";
            // 検索文字列のない SVN 設定は使わない（他の設定は読み込む）
            string path = fx.WriteSetting(new Setting { confPrjId = "PJ2", confSvnRootUrl = "file:///new", confSrcGCGType = "D" });
            // The return is false, yet the project id and source type from the same file are still
            // applied.
            Assert.False(Env.LoadSetting(path));
            Assert.Equal("PJ2", fx.Cell(Env.NM_CONFPRJID));
            Assert.Equal("D", Env.confSrcGCGType);
            Assert.Equal("file:///old", Env.confSvnRootUrl);
            Assert.Equal("OLD", Env.confSvnSearchString);
        }

        [Fact]
        public void SettingsSaveLoad_RoundTripsCellsAndExtraSettings()
        {
            fx.Cell(Env.NM_CONFPRJID, "PJ3");
            fx.Cell(Env.NM_CONFDBPUSERNM, "user3");
            // This value has no named cell in the assertions, so it shows that extra settings also
            // travel through the file.
            Env.confXlsxPageSetupXFNm = "book.xlsx";
            Env.SaveSetting();
            // This is the path AddInBook set as the ParseVer setting file.
            string saved = Path.Combine(fx.root, "setting.json");
            Assert.Equal("設定ファイル：" + saved, fx.Cell(Env.NM_CONFFILENM));

            // The values are overwritten so the following load visibly restores them.
            fx.Cell(Env.NM_CONFPRJID, "other");
            fx.Cell(Env.NM_CONFDBPUSERNM, "other");
            Env.confXlsxPageSetupXFNm = null;
            Assert.True(Env.LoadSetting(saved));
            Assert.Equal("PJ3", fx.Cell(Env.NM_CONFPRJID));
            Assert.Equal("user3", fx.Cell(Env.NM_CONFDBPUSERNM));
            Assert.Equal("book.xlsx", Env.confXlsxPageSetupXFNm);
        }

        [Fact]
        public void CheckSettingChange_SavesOnlyWhenAValueChanged()
        {
            Env.confPatchSaveFolder = "p1";
            // The known key matches the current value and the unknown key is ignored, so nothing
            // counts as changed and no setting.json is written.
            var same = new Dictionary<string, string> { { "confPatchSaveFolder", "p1" }, { "unknown", "x" } };
            Assert.False(Env.CheckSettingChange(same, true));
            Assert.False(File.Exists(Path.Combine(fx.root, "setting.json")));

            // A changed value returns true, and with true as the second argument it is written to
            // setting.json, which is then read back directly.
            Assert.True(Env.CheckSettingChange(new Dictionary<string, string> { { "confPatchSaveFolder", "p2" } }, true));
            Setting s = JsonConvert.DeserializeObject<Setting>(File.ReadAllText(Path.Combine(fx.root, "setting.json")));
            Assert.Equal("p2", s.confPatchSaveFolder);
        }

        /// <summary>
        /// 小さなプロジェクトを解析して設定で開き、解析の終わりと同じく解析バージョンを記録してから、
        /// ボタンの開始時（StartExcelProcess）と同じ解析結果の確認を通す。解析結果は使える状態のまま
        /// </summary>
        private CoreFx ParsedProject()
        {
            var core = new CoreFx();
            core.Parse702("MAUA").WriteEntity_JSON();
            // The work and workspace folders of the setting come from the CoreFx instance, so Env
            // works on the freshly parsed project.
            Assert.True(Env.LoadSetting(fx.WriteSetting(new Setting { confMCVer = "7.0.2", confWsFolder = core.Folder, confWkFolder = core.Work })));
            Env.CheckParseInfo(false);
            Env.CheckParseInfo(true);
            // Parse results only count as present after the checks above.
            Assert.True(Env.hasTableInfosJson);
            return core;
        }

        [Fact]
        public void TableSearch_OutputTableInfoFillsTblTInfoFromParsedProject()
        {
            CoreFx core = ParsedProject();
            try
            {

                // onActionBtnSrchTblInfo と同じ順：解析結果を読み、一致したテーブルごとに行を足して出力する
                Workspace w = Env.w;
                w.oEntity.ReadTabInfosFromJSON(w, false);
                // Single requires exactly one table to match MAM_ITEM over the listed name and
                // comment fields, and throws on zero or several matches.
                TableInfo table = w.oEntity.dictTableInfo.Values.Single(t => BELTETO.MelleLio.DB.Tools.compareVal(true, "MAM_ITEM", new[] { t.g_tbl_nm, t.tbl_nmK, t.cmmt }, new[] { t.tbl_nm, t.cmmt, t.tbl_nmK }));
                Excel.Worksheet sheet = fx.book.Worksheets["TableSearch"];
                Excel.ListObject lo = sheet.ListObjects[Env.TBLTINFO];
                // Add(1) inserts an empty row at the top of the result table.
                Excel.ListRow lr = lo.ListRows.Add(1);
                // Column 2 carries the table name into OutputTableInfo, which fills the other
                // columns of the same row.
                lr.Range[2] = table.tbl_nm;
                Env.OutputTableInfo(w, table, sheet, lr);

                Assert.Equal("MAM_ITEM", Text(lr, Env.TBLTINFO_TABLE_NAME));
                Assert.Equal("...", Text(lr, Env.TBLTINFO_COMMENT));
                Assert.Equal("-", Text(lr, Env.TBLTINFO_CONSTRAINT));
                Assert.Equal("MAUA", Text(lr, Env.TBLTINFO_SUBPROJID));
                Assert.Equal(table.tbl_nmR, Text(lr, Env.TBLTINFO_TABLE_NAME_R));
                Assert.Equal("MAM_ITEM_TR_R", Text(lr, Env.TBLTINFO_TRI_R));
                Assert.Equal("-", Text(lr, Env.TBLTINFO_TRI_L));
                // A null remark shows as an empty cell, hence the fallback to "".
                Assert.Equal(table.GetFlgRemark() ?? "", Text(lr, Env.TBLTINFO_REMARK));
            }
            finally
            {
                // Disposing in finally removes the parsed project even when an assertion above
                // fails.
                core.Dispose();
            }
        }

        [Fact]
        public void ColTemplate_ExportsColumnSearchColumnsAsHeadersOfNewBook()
        {
            // Env.w は前のテストのまま残るため、このブックの設定（作業フォルダ）に合わせる
            Env.w.updateSetting(Env.confMCVer, Env.confWsFolder, Env.confWkFolder);
            Excel.Worksheet ws = fx.book.Worksheets["ColumnSearch"];
            // srchTblNm is looked up on the sheet, as a name scoped to ColumnSearch.
            ws.Names.Item("srchTblNm").RefersToRange.set_Value(Type.Missing, "MAM_ITEM");
            Excel.ListObject tblC = Tools.GetListObject(ws, "tblCInfo");
            // The middle row is blank to show that a blank column name leaves a gap, not a shift.
            // Rows 1 to 3 map to columns A to C, and B stays empty.
            string[][] cols = { new[] { "ITEM_CD", "品目コード" }, new[] { "", "" }, new[] { "ITEM_NM", "品目名" } };
            for (int i = 0; i < cols.Length; i++)
            {
                string[] c = cols[i];
                // Existing rows are reused and rows are added only when the table is shorter;
                // ListRows is 1-based, hence i + 1.
                Excel.ListRow r = i < tblC.ListRows.Count ? tblC.ListRows[i + 1] : tblC.ListRows.Add();
                // Columns 6 and 7 of tblCInfo hold the column name and its display name.
                r.Range[6] = c[0];
                r.Range[7] = c[1];
            }

            // OnActionBtnExportColInfoDB と同じ：カラム名（小文字）と名称を新しいブックの1・2行目へ並べ、Script フォルダに <テーブル>.xlsx で保存
            Assert.True(Tools.IsNamedSheet(ws, "ColumnSearch"));
            string g_tbl_nm = Tools.GetNameValue(ws, "srchTblNm");
            Excel.Workbook wbNew = fx.book.Application.Workbooks.Add();
            Excel.Worksheet w = wbNew.ActiveSheet as Excel.Worksheet;
            w.Name = g_tbl_nm;
            for (int i = 1; i <= tblC.ListRows.Count; i++)
            {
                var lr = tblC.ListRows[i];
                // Rows with an empty column name are skipped, but the output column still follows
                // the row index i.
                if (!string.IsNullOrEmpty(Tools.GetTabCellText(lr, 6)))
                {
                    // Names are lowercased in row 1; row 2 keeps the display names as they are.
                    Tools.SetValAndUrl(w, w.Cells[1, i] as Excel.Range, Tools.GetTabCellText(lr, 6).ToLower());
                    Tools.SetValAndUrl(w, w.Cells[2, i] as Excel.Range, Tools.GetTabCellText(lr, 7));
                }
            }
            // GetScriptSaveDir gives the Script folder under the work folder, which the assertion
            // below checks against the temp root.
            string fPath = Path.Combine(AlterTblScript.GetScriptSaveDir(Env.w.workFolder).FullName, g_tbl_nm + ".xlsx");
            wbNew.SaveAs(fPath);

            Assert.Equal(Path.Combine(fx.root, "work", "Script", "MAM_ITEM.xlsx"), fPath);
            // ClosedXML reads the saved file independently of the Excel interop types, so the
            // check covers what actually reached disk.
            using (var x = new ClosedXML.Excel.XLWorkbook(fPath))
            {
                var sh = x.Worksheet("MAM_ITEM");
                // The sequence reads row 1 then row 2, across columns 1 to 3, which gives the
                // lowercased names first, then the display names, with the blank column in both.
                Assert.Equal(new[] { "item_cd", "", "item_nm", "品目コード", "", "品目名" }, new[] { 1, 2 }.SelectMany(row => new[] { 1, 2, 3 }.Select(col => sh.Cell(row, col).GetString())));
            }

            // シート単位の名前はあっても A1 に名前の無いシート（利用者のブック）は対象のシートでない
            string other = Path.Combine(fx.root, "other.xlsx");
            using (var xl = new ClosedXML.Excel.XLWorkbook())
            {
                xl.AddWorksheet("Data").DefinedNames.Add("area", xl.Worksheet("Data").Range("B2"));
                xl.SaveAs(other);
            }
            Excel.Workbook otherBook = fx.book.Application.Workbooks.Open(other);
            // The sheet name matches the second argument, yet IsNamedSheet is still false for this
            // sheet.
            Assert.False(Tools.IsNamedSheet(otherBook.Worksheets["Data"], "Data"));
            // This closes without saving, so the ClosedXML file stays as written.
            otherBook.Close(false);
        }

        [Fact]
        public void ColumnSearch_FillsTblCInfoOnFreshShippedWorkbook()
        {
            CoreFx core = ParsedProject();
            try
            {
                // OnActionBtnSrchColInfo と同じ順：解析結果を読み、結果テーブルを空けて行数を合わせ、ヒットしたカラムを書く
                Workspace w = Env.w;
                // Table infos are read before column infos, as the search handler does.
                w.oEntity.ReadTabInfosFromJSON(w);
                w.ReadTabColumnInfosFromJSON();
                // Each value of dictColInfo is keyed by table name; exactly one of them must hold
                // MAM_ITEM.
                List<TabColumnInfo> cols = w.oEntity.dictColInfo.Values.Single(d => d.ContainsKey("MAM_ITEM"))["MAM_ITEM"];
                Excel.ListObject tbl = Tools.GetListObject(fx.book.Worksheets["ColumnSearch"], "tblCInfo");
                ((Excel.Range)tbl.DataBodyRange).ClearContents();
                // The table is sized to two rows more than there are columns, as the row-count
                // assertion below confirms.
                Tools.InitTab(tbl, cols.Count + 2);
                // One 2-D array fills the body in a single assignment. Index 0 holds the sequence
                // number, 1 the table name, and 5 the column name, which is column 6 of the table.
                var m = new object[cols.Count, 12];
                for (int i = 0; i < cols.Count; i++)
                {
                    m[i, 0] = i + 1;
                    m[i, 1] = "MAM_ITEM";
                    m[i, 5] = cols[i].col_nm;
                }
                Excel.Range body = tbl.DataBodyRange;
                // The target range spans rows 1 to cols.Count and columns 1 to 12, matching the
                // array exactly; with 10 columns that is a 10 by 12 block.
                body.Worksheet.Range[body.Cells[1, 1], body.Cells[cols.Count, 12]].Value = m;

                Assert.Equal(cols.Count + 2, tbl.ListRows.Count);
                Assert.Equal(cols[0].col_nm, Tools.GetTabCellText(tbl.ListRows[1], 6));
                // Row cols.Count is the last one written; the two rows after it stay empty.
                Assert.Equal("MAM_ITEM", Tools.GetTabCellText(tbl.ListRows[cols.Count], 2));

                // 行の無い表では現在行は無し（リボンのボタンの有効判定が落ちない）
                Tools.InitTab(tbl, 0);
                // After InitTab with zero rows, GetCurListRow returns null instead of throwing.
                Assert.Null(Tools.GetCurListRow(tbl));
            }
            finally
            {
                core.Dispose();
            }
        }

        // OnActionBtnCleanWsDir と同じ順：解析結果（MC7_DB）を消し、解析結果の確認で無しとし（解析結果を読むボタンは無効）、MC7_SRC を消す
        [Fact]
        public void CleanWork_DeletesTheParseResults_ThenTheyCountAsAbsent()
        {
            CoreFx core = ParsedProject();
            try
            {
                Workspace w = Env.w;
                w.oEntity.ReadTabInfosFromJSON(w);
                CoreFx.WaitText(w.GetCommentSQLFileName(w.oEntity.dictTableInfo["MAM_ITEM"]), CoreFx.SJIS);
                // A file is placed under the MC7_SRC panel folder so the final delete has real
                // content to remove.
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(w.GetWorkFolderInfo_MC7SRC_PANEL().FullName).FullName, "MAUAP0010_画面.xlsx.json"), "{}");

                // The MC7_DB folder is deleted first and the in-memory Entity is replaced, so
                // neither the disk nor memory still holds table infos before CheckParseInfo(true)
                // runs.
                new DirectoryInfo(Env.w.workFolder_MC7_DB).Delete(true);
                Env.w.oEntity = new Entity();
                Env.CheckParseInfo(true);
                // MC7_SRC is removed last, after the check.
                Env.w.GetWorkFolderInfo_MC7SRC().Delete(true);

                Assert.False(Env.hasTableInfosJson);
                // The work folder must end up empty, which shows that MC7_DB and MC7_SRC were all
                // the parse left in it.
                Assert.Equal(new string[0], Directory.GetFileSystemEntries(core.Work));
            }
            finally
            {
                core.Dispose();
            }
        }

        /// <summary>
        /// col is the 1-based column within the row; Text gives the cell's displayed string.
        /// </summary>
        private static string Text(Excel.ListRow lr, int col)
        {
            return ((Excel.Range)lr.Range[col]).Text;
        }

        [Fact]
        public void AddTabHist_HistorySavedAndReadBack_KeepingRecentAndOldest51()
        {
            string file = Env.historyFileFNm;
            // The search-key history sits in the log folder next to the table history and is
            // cleaned up in finally as well.
            string srchKeyFile = Path.Combine(Log.LogPath, "history_talnorio_search_key2.json");
            try
            {
                Env.lstHistory.Clear();
                // This is the one recent entry; its column map shows that dictCol survives a save
                // and reload.
                var h = new History { prjId = "PJ1", tbl_nm = "MAM_ITEM", cmmt = "品目マスタ", obj_typ = "T", subProjID = "MAUA", time = DateTime.Now };
                h.dictCol["ITEM_CD"] = "品目コード";
                Env.lstHistory.Add(h);
                // 53 old entries, 30 days back and one minute apart, so OLD0 is the oldest and
                // OLD52 the newest of them.
                for (int i = 0; i < 53; i++)
                {
                    Env.lstHistory.Add(new History { tbl_nm = "OLD" + i, time = DateTime.Now.AddDays(-30).AddMinutes(i) });
                }
                Env.SaveHistory();

                Env.lstHistory.Clear();
                Env.LoadHistoryAll();
                // 54 entries are saved and 52 come back: OLD0 through OLD50 in order, followed by
                // the recent MAM_ITEM entry, while OLD51 and OLD52 are dropped.
                Assert.Equal(52, Env.lstHistory.Count);
                Assert.Equal("OLD50", Env.lstHistory[50].tbl_nm);
                History back = Env.lstHistory.Last();
                Assert.Equal("MAM_ITEM", back.tbl_nm);
                Assert.Equal("MAUA", back.subProjID);
                Assert.Equal("品目コード", back.dictCol["ITEM_CD"]);

                // 空の履歴ファイル（TALNORIO の検索キー履歴も）は空の一覧として読む
                Directory.CreateDirectory(Log.LogPath);
                // Both files exist but are empty, and loading must yield empty lists instead of
                // failing.
                File.WriteAllText(file, "");
                File.WriteAllText(srchKeyFile, "");
                Env.lstHistory.Clear();
                Env.LoadHistoryAll();
                Assert.Empty(Env.lstHistory);
                Assert.Empty(Env.lstHistoryTALNORIOSrchKey);
            }
            finally
            {
                // Clearing the list and deleting both files keeps this history away from later
                // tests, since Env is static.
                Env.lstHistory.Clear();
                File.Delete(file);
                File.Delete(srchKeyFile);
            }
        }
    }
}
