/*
 * Tests for the search and open features: column search and filter, SQL search, panel spec search,
 * spec reference paste, and opening panel, logic, list logic, constant and meta specs. Name
 * translation between physical and Japanese names is also covered. Most tests call library methods
 * in the same order as the UI handler named in their leading comment, using inputs written under
 * the fixture folder. Steps that open a workbook check the active cell address to confirm that the
 * expected cell was selected. Shared helpers such as WritePanelSpec and WriteSqlMc supply the
 * panel spec and SQL_MC inputs that several tests reuse.
 */
using BELTETO.MelleLio.DB;
using BELTETO.MelleLio.DB.FileParse;
using BELTETO.MelleLio.DB.Models;
using BELTETO.MelleLio.DB.SQLParse;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace MC7_DB_ASST.Tests.Core
{
    // col-search / col-filter / sql-search / panel-search / spec-ref-paste / open-pnl-logic / open-listlogic / open-const / open-meta / name-translate
    public class SearchTests : CoreFx
    {
        // OnActionBtnSrchColInfo と同じ順：入力名を一般名にし、解析結果を読み直して列を引き、区分を付ける。
        // フィルタ（OnActionBtnSrchColInfoFilter）は一覧の列名（*_CD 等）とメタ（*.MONEY 等）を AutoFilter で絞る
        [Fact]
        public void ColSearch_ListsTheTablesColumnsWithTheirFlags_AndTheNameAndMetaTheFiltersMatch()
        {
            WriteSubProj702("MAUA");
            WriteSubProj702("MAUA", "MAM_ITEM_SUB");
            // This param.json gives MAM_ITEM three columns and the sub-master MAM_ITEM_SUB only
            // UNIT_PRC, which is the column the sub-master check below picks out.
            Write(Db("MAUA", "param.json"), @"{""tableList"":[{""tableName"":""MAM_ITEM"",""tableType"":""T"",""jpName"":""品目マスタ"",""columnList"":[
  {""columnName"":""ITEM_CD"",""jpName"":""品目コード"",""primaryKey"":true,""notNull"":true,""meta"":""MA.ITEM_CD""},
  {""columnName"":""UNIT_PRC"",""jpName"":""単価"",""notNull"":true,""meta"":""MA.MONEY""},
  {""columnName"":""UPD_CNTR"",""jpName"":""更新カウンタ"",""notNull"":true}]},
 {""tableName"":""MAM_ITEM_SUB"",""tableType"":""T"",""jpName"":""品目補助マスタ"",""columnList"":[{""columnName"":""UNIT_PRC"",""jpName"":""単価""}]}]}");
            // The parse results are written to JSON, so the fresh workspace below can get its data
            // only by reading those files back.
            Parse702().WriteEntity_JSON();

            // 開始処理（Env.CheckParseInfo）が解析済みのサブプロジェクトを読む
            Workspace w = NewWorkspace("7.0.2");
            // The last-write-time check runs before the JSON reads, in the order used by the
            // start-up step.
            w.CheckSubProjLastWriteTime();
            // MAM_ITEM_R is mapped to its general table name, and the lookups below use that
            // result as the key for MAM_ITEM.
            string tbl = Workspace.GetGeneralTableNm("MAM_ITEM_R");
            w.oEntity.ReadTabInfosFromJSON(w);
            w.ReadTabColumnInfosFromJSON();
            TableInfo t = w.oEntity.dictTableInfo[tbl];
            List<TabColumnInfo> cols = w.oEntity.dictColInfo[t.subProjID][tbl];
            // The sub-master's columns are read so that each of t's columns can be marked when it
            // also appears there.
            List<TabColumnInfo> mst = w.oEntity.dictColInfo[t.subProjID][w.oEntity.GetMstSubTInfo(t).tbl_nm];

            Assert.Equal(new[] { "ITEM_CD", "UNIT_PRC", "UPD_CNTR" }, cols.Select(c => c.col_nm));
            // Of the three columns, only UNIT_PRC, whose comment is 単価, matches the search text.
            Assert.Equal(new[] { "UNIT_PRC" }, cols.Where(c => BELTETO.MelleLio.DB.Tools.compareVal(true, "単価", new[] { c.col_nm, c.cmmt }, new[] { c.col_nm, c.cmmt, c.expl, c.meta })).Select(c => c.col_nm));
            // 区分：キー項目、補助マスタにもある列、排他制御列（区分なし）
            Assert.True(cols[0].isKey && !cols[0].nullable);
            // getColInfo is expected to return an entry whose col_nm is null when the name is not
            // in the sub-master list, so only UNIT_PRC gets its name back.
            Assert.Equal(new[] { null, "UNIT_PRC", null }, cols.Select(c => MCDBTools.getColInfo(mst, c.col_nm).col_nm));
            // Only UPD_CNTR counts as an exclusive-control column.
            Assert.Equal(new[] { false, false, true }, cols.Select(c => MCDBTools.isExctrlCol(c.col_nm)));
            // UPD_CNTR has no meta in param.json, so its meta stays null.
            Assert.Equal(new[] { "MA.ITEM_CD", "MA.MONEY", null }, cols.Select(c => c.meta));
        }

        /// <summary>
        /// Parses the SQL_MC file into a merged result list, runs SQLQuerySrch over its one query,
        /// and then checks edge cases of the SQL and Query_MC parsers directly.
        /// </summary>
        [Fact]
        public void SqlSearch_ParsesPickedSqlMcFileAndMatchesTables()
        {
            Workspace w = NewWorkspace("7.0.2");
            var merged = new List<SQLMcFile.ParseResult>();
            // The results of the parse are added to merged, which is expected to hold exactly one
            // query.
            new SQLMcFile(w).Parse(null, new FileInfo(WriteSqlMc()), ParseCommon.ParseType.ANALYSIS, merged);

            SQLQuery q = Assert.Single(merged).sQuery;
            // With the first argument false the full name MAM_ITEM matches; with it set to true,
            // the fragment ITEM matches as well.
            Assert.True(new SQLQuerySrch(false, "MAM_ITEM", null, null, null, false, false).Exec(q));
            Assert.True(new SQLQuerySrch(true, "ITEM", null, null, null, false, false).Exec(q));
            // Adding a second table that the query does not use, MAM_UNIT, makes the search fail.
            Assert.False(new SQLQuerySrch(false, "MAM_ITEM", "MAM_UNIT", null, null, false, false).Exec(q));
            // カラムで検索すると、そのカラムを選択する SQL 文が見つかる
            Assert.True(new SQLQuerySrch(false, null, null, "ITEM_CD", null, false, false).Exec(q));
            // UNIT_CD is not selected by the query, so a column search for it fails.
            Assert.False(new SQLQuerySrch(false, null, null, "UNIT_CD", null, false, false).Exec(q));
            // UNION ALL の ALL は FROM の表にならない
            q = new SQLQueryParse(null, new[] { "SELECT a, b FROM t1 UNION ALL SELECT c FROM t2" }, true, null, null, null).oSQLQuery;
            Assert.Equal(new[] { "t1", "t2" }, q.partL.Where(p => p.pTyp == PartType.From).SelectMany(p => p.fromL).Select(f => f.nm));
            // コメントアウトした行の後の列は別名にならず、スキーマ付きの表名は「.」ごと一つの名前
            q = new SQLQueryParse(null, new[] { "SELECT a,", " -- b,", " -- c,", " d FROM dbo.t1, dbo.t2 x" }, true, null, null, null).oSQLQuery;
            Assert.Equal(new string[] { null, null }, q.partL.Where(p => p.pTyp == PartType.Select).SelectMany(p => p.colL).Select(c => c.a));
            // Each from item is shown as name/alias, so dbo.t1 without an alias gives dbo.t1/ and
            // dbo.t2 x gives dbo.t2/x.
            Assert.Equal(new[] { "dbo.t1/", "dbo.t2/x" }, q.partL.Where(p => p.pTyp == PartType.From).SelectMany(p => p.fromL).Select(f => f.nm + "/" + f.a));
            // Query_MC の from にコメントだけがあれば、その表は読まない
            merged.Clear();
            // In this Query_MC, the from call holds only two block comments.
            new QueryMcFile(w).Parse(null, new FileInfo(Write("development/MA/src/mcframe/MAUA/Query_MC.java", string.Join("\n",
                "public class Query_MC {",
                "    public static MCQueryPlan getItem(MCQuery q) {",
                "        MAM_ITEM_R a = MAM_ITEM_R.create(q);",
                "        return q.select(a.ITEM_CD).from(/* a */ /* b */).createQueryPlan();",
                "    }",
                "}"))), ParseCommon.ParseType.ANALYSIS, merged);
            // The From part still exists, but its table list is empty.
            Assert.Empty(Assert.Single(merged).sQuery.partL.Single(p => p.pTyp == PartType.From).fromL);
        }

        [Fact]
        public void SqlSearch_SqlFileButton_TempSqlIsOnDiskWhenListed()
        {
            // OnActionBtnSrchSQL: ファイルを解析した直後に SQL_TEMP の一覧から SQL と論理名 SQL を読む
            // (DB情報解析の後のように、テーブルごとの SQL の書き込みがまだ残っていても)
            Workspace w = NewWorkspace("7.0.2");
            // Each call writes about 100000 characters for MAM_ITEM under its own name, 0.sql to
            // 199.sql, about 20 million characters in all, before the parse runs.
            for (int i = 0; i < 200; i++) w.WriteFile(new TableInfo { g_tbl_nm = "MAM_ITEM" }, i + ".sql", new List<string> { new string('x', 100000) }, false);
            var merged = new List<SQLMcFile.ParseResult>();
            new SQLMcFile(w).Parse(null, new FileInfo(WriteSqlMc()), ParseCommon.ParseType.ANALYSIS, merged);

            // SQL_TEMP must hold exactly one file named sqlFileNm plus .sql; stripping the
            // extension and appending _J.sql gives the logical-name file, so X.sql pairs with
            // X_J.sql.
            FileInfo sql = Assert.Single(w.GetWorkFolderInfo_MC7SRC_SQL_TEMP().EnumerateFiles(Assert.Single(merged).sqlFileNm + ".sql"));
            Assert.Contains("MAM_ITEM", File.ReadAllText(sql.FullName));
            Assert.True(File.Exists(Path.ChangeExtension(sql.FullName, null) + "_J.sql"));
        }

        [Fact]
        public void PanelSearch_ParsesSpecToJsonAndFindsElementsByBlockTypeAndName()
        {
            Workspace w = NewWorkspace("7.0.2");
            w.xlApp = new Excel.Application();
            var px = new PanelXlsx(w);
            // The Parse call writes the panel JSON at px.fi_json.
            px.Parse("MA", new FileInfo(WritePanelSpec()), ParseCommon.ParseType.Parse);

            // The search runs on the object reloaded from that JSON, not on the PanelXlsx
            // instance.
            PanelSpecFInfo info = BELTETO.MelleLio.DB.Tools.LoadJson(px.fi_json.FullName, typeof(PanelSpecFInfo));
            Assert.Equal("MAUAP0010", info.id);
            // Searches for element item_cd in blocks of type R; the result holds one block with
            // one element.
            var srch = new PanelSpecFInfoSrch(false, "R", "item_cd");
            Assert.True(srch.Search(info));
            Assert.Equal("item_cd", Assert.Single(Assert.Single(srch.lstRsultBlk).lstEle).nm);
            // With the first argument true and no block type, the Japanese text 品目 also finds a
            // match.
            Assert.True(new PanelSpecFInfoSrch(true, null, "品目").Search(info));
            // The same element is not found under block type L.
            Assert.False(new PanelSpecFInfoSrch(false, "L", "item_cd").Search(info));
        }

        // onActionBtnOpenExcel2 と同じ順：選択セルの「画面ID.ブロック.エレメント」を分け、実装仕様書を探して開き、エレメントのセルを選ぶ。
        // ロジックのボタン（btnOpenExcelLogic）は画面IDをロジックIDに読み替えて探す
        [Fact]
        public void OpenPanelLogicSpec_FindsTheSpecFileAndSelectsTheElementCell()
        {
            Workspace w = NewWorkspace("7.0.2");
            WritePanelSpec();
            Xlsx(Path.Combine(w.GetProjSpecFolder("MA"), "MAUA/MAUAL0010_ロジック.xlsx"), "MAUAL0010", 1, 1, "*");
            string sheetNm, blkNm, eleNm;

            // The dotted input has no sheet part, so sheetNm stays null while the id, block and
            // element are split out.
            string id = ParseSpecDir.GetPanelOrLogicID("MAUAP0010.HEAD.item_cd", out sheetNm, out blkNm, out eleNm);
            Assert.Equal(new[] { "MAUAP0010", null, "HEAD", "item_cd" }, new[] { id, sheetNm, blkNm, eleNm });
            // GetLogicId turns MAUAP0010 into MAUAL0010, and GetPanelFile then finds the logic
            // workbook written above.
            Assert.Equal("MAUAL0010_ロジック.xlsx", ParseSpecDir.GetPanelFile(w, PanelSpecFInfo.GetLogicId(id)).Name);
            FileInfo fi = ParseSpecDir.GetPanelFile(w, id);
            Assert.Equal("MAUAP0010_画面.xlsx", fi.Name);

            var app = new Excel.Application();
            Excel.Workbook book = ExcelTools.GetWorkBook(app, fi.FullName);
            // Search selects the cell of item_cd in block HEAD on the active sheet; here that is
            // D4.
            Assert.True(PanelXlsx.Search(book.ActiveSheet, blkNm, eleNm));
            Assert.Equal("$D$4", app.ActiveCell.get_Address());

            // ソースフォルダを開くボタン：画面は client、ロジックは server の下のサブプロジェクトのフォルダ
            Directory.CreateDirectory(Path.Combine(Folder, "development/MA/src/mcframe/client/MAUA/MAUAP0010"));
            Directory.CreateDirectory(Path.Combine(Folder, "development/MA/src/mcframe/server/MAUA/MAUAL0010"));
            // The panel id resolves under client/MAUA and the logic id under server/MAUA, matching
            // the folders created above.
            Assert.True(Directory.Exists(w.GetPanelSrcFolder(id)));
            Assert.True(Directory.Exists(w.GetLogicSrcFolder(PanelSpecFInfo.GetLogicId(id))));
        }

        // OnActionBtnOpenExcel_LogicList と同じ順：入力からリストロジックIDを取り、定義書を解析し直して一致する定義を探し、
        // その定義書を開いて定義の行を選ぶ
        [Fact]
        public void OpenListLogic_ReparsesFindsTheDefinitionAndSelectsItsRow()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "development/MA/tools/database"));
            Xlsx(Path.Combine(Folder, "development/MA/tools/listLogic/MAUA/MAUAListLogicDef.xlsx"), "Sheet1",
                1, 1, "項目", 2, 1, "*", 2, 2, "MAL0010", 2, 4, "品目一覧", 2, 6, "3", 2, 7, "mcframe.MAUA.MAL0010",
                3, 1, "*", 3, 2, "MAL0020", 3, 4, "単位一覧", 3, 6, "3", 3, 7, "mcframe.MAUA.MAL0020");
            Workspace w = NewWorkspace("7.0.2");
            const string input = "MA.MAUA.MAL0020";

            // GetListLogicID takes the id from the dotted input; Matchs then compares each
            // definition with both that id and the full input.
            string id = ListLogicInfoF.GetListLogicID(input);
            w.ReadListLogicInfosFromJSON(false);
            w.xlApp = new Excel.Application();
            // The TargetFolder pass parses the definition workbooks again into dictListLogicFInfo,
            // which ends up holding the one workbook.
            ParseListLogic.Parse(w, ParseCommon.ParseType.TargetFolder);
            ListLogicInfoF lf = Assert.Single(w.oEntity.dictListLogicFInfo.Values);
            // Only MAL0020 matches, so the result is 単位一覧 and not the MAL0010 entry.
            ListLogicInfo ll = Assert.Single(ListLogicInfoF.Matchs(lf, id, input));
            Assert.Equal("単位一覧", ll.nm);

            var app = new Excel.Application();
            Excel.Workbook book = ExcelTools.GetWorkBook(app, ListLogicInfoF.GetListLogicFile(w, lf.fileNm).FullName);
            Assert.True(ListLogicXlsx.Search(book, ll.id));
            // MAL0020 sits in column B of row 3, so Search leaves $B$3 active.
            Assert.Equal("$B$3", app.ActiveCell.get_Address());
        }

        [Fact]
        public void SpecRefPaste_FindsReferenceElementInPanelSpec()
        {
            // OnActionBtnCopyPaste の検索と同じ順：画面IDの仕様書を探して解析し、配置参考項目を探す
            Workspace w = NewWorkspace("7.0.2");
            w.xlApp = new Excel.Application();
            WritePanelSpec();
            var srpst = new SpecRefPaste { srchModuleID = "MAUAP0010", srchEleNm = "item_nm", srchElePos = "H" };
            Assert.True(PanelSpecFInfo.isPanelID(srpst.srchModuleID));
            var px = new PanelXlsx(w);
            // Parses the panel spec with type SPEC and the last argument false; the result is read
            // from px.pInfo.
            px.Parse(null, ParseSpecDir.GetPanelFile(w, srpst.srchModuleID), ParseCommon.ParseType.SPEC, false);

            var rp = new LogicSpecFInfoSrch(srpst.getBlkNm, srpst.getEleNm, srpst.getDescFlg);
            Assert.True(rp.SearchPanel(px.pInfo));
            PanelSpecBlkInfo blk = Assert.Single(rp.lstPanelRsltBlk);
            // item_nm is found in block HEAD on row 5.
            Assert.Equal(new object[] { "HEAD", "item_nm", 5 }, new object[] { blk.nm, Assert.Single(blk.lstEle).nm, blk.lstEle[0].rowNo });
            // エレメント名のカンマ区切りは、ロジックの検索と同じく名前ごとに探す
            rp = new LogicSpecFInfoSrch(null, "item_cd,item_nm", false);
            Assert.True(rp.SearchPanel(px.pInfo));
            // Both names from item_cd,item_nm are found in the same block, in the order given.
            Assert.Equal(new[] { "item_cd", "item_nm" }, Assert.Single(rp.lstPanelRsltBlk).lstEle.Select(e => e.nm));

            // 複写元の指定：「ブロック.エレメント」は同じ画面のエレメント、「画面ID.ブロック.エレメント」は別の画面
            string act, refBlk, refEle;
            // A two-part reference returns an empty id, meaning the current panel, while refBlk
            // and refEle receive HEAD and item_cd.
            Assert.Equal("", ParseSpecDir.GetPanelOrLogicIDReverse("HEAD.item_cd", out act, out refBlk, out refEle));
            // item_cd is on row 4, the row above item_nm.
            Assert.Equal(4, PanelSpecFInfo.GetEleInfoByName(px.pInfo, refBlk, refEle)?.rowNo);
            Assert.Equal(new[] { "MAUAP0010", "HEAD", "item_cd" }, new[] { ParseSpecDir.GetPanelOrLogicIDReverse("MAUAP0010.HEAD.item_cd", out act, out refBlk, out refEle), refBlk, refEle });

            // 部品区分だけ（"R"）で位置の指定がなければ、ブロックの最後のエレメント
            srpst.srchEleNm = "R";
            srpst.srchElePos = null;
            rp = new LogicSpecFInfoSrch(srpst.getBlkNm, srpst.getEleNm, srpst.getDescFlg);
            Assert.True(rp.SearchPanel(px.pInfo));
            // item_nm, on row 5, is the last element of HEAD in this spec.
            Assert.Equal("item_nm", Assert.Single(Assert.Single(rp.lstPanelRsltBlk).lstEle).nm);
        }

        [Fact]
        public void OpenConst_FindsConstSpecFileAndSelectsGroup()
        {
            Workspace w = NewWorkspace("7.0.2");
            // Before the constant workbook exists, GetConstDefFile returns null for
            // #MA.DAY_WEEK_TYP.
            ConstSpecInfo csi = ConstSpecInfoF.GetConstSpecInfo("#MA.DAY_WEEK_TYP");
            Assert.Null(ConstSpecInfoF.GetConstDefFile(w, csi));
            Xlsx(Path.Combine(w.GetProjConstFolder("MA"), "MAConst.xlsx"), "定数",
                1, 1, "定数", 2, 1, "*", 2, 2, "曜日区分", 2, 3, "DAY_WEEK_TYP", 3, 3, "1", 3, 5, "SUNDAY");

            FileInfo fi = ConstSpecInfoF.GetConstDefFile(w, csi);
            // With the third argument true the lookup finds nothing, while the default lookup
            // finds MAConst.xlsx.
            Assert.Null(ConstSpecInfoF.GetConstDefFile(w, csi, true));
            Excel.Workbook book = new Excel.Application().Workbooks.Open(fi.FullName);
            // Search finds the DAY_WEEK_TYP group and fills csi.nm with its name, 曜日区分.
            Assert.True(ConstXlsx.Search(book, csi));
            Assert.Equal("曜日区分", csi.nm);
            // An id that is not on the sheet makes Search return false.
            Assert.False(ConstXlsx.Search(book, ConstSpecInfoF.GetConstSpecInfo("MAC_UNKNOWN_TYP")));
        }

        [Fact]
        public void OpenMeta_PrefersProjectMetaSpecAndSelectsMeta()
        {
            Workspace w = NewWorkspace("7.0.2");
            ConstSpecInfo csi = ConstSpecInfoF.GetConstSpecInfo("MA.ITEM_CD");
            Xlsx(Path.Combine(w.GetProjSpecFolder("MA"), "MAMetaSpec_PJ.xlsm"), "Meta",
                1, 1, "Meta", 2, 1, "*", 3, 1, "0", 3, 4, "ITEM_CD", 3, 5, "S", 3, 6, "20", 3, 10, "品目コード");

            // Only the _PJ meta spec exists, so the default lookup returns null and the lookup
            // with true finds it.
            Assert.Null(ConstSpecInfoF.GetMetatDefFile(w, csi));
            FileInfo fi = ConstSpecInfoF.GetMetatDefFile(w, csi, true);
            Assert.Equal("MAMetaSpec_PJ.xlsm", fi.Name);
            Excel.Workbook book = new Excel.Application().Workbooks.Open(fi.FullName);
            // Search fills csi.nm with the meta's comment, 品目コード.
            Assert.True(MetaSpecXlsx.Search(book, csi));
            Assert.Equal("品目コード", csi.nm);
        }

        [Fact]
        public void NameTranslate_ReplacesPhysicalNamesWithJapaneseAndBack()
        {
            Workspace w = Parse702("MAUA");
            var lstTInfo = new List<TableInfo>();
            var lstAlias = new List<TabAliasInfo>();
            const string sql = "SELECT ITEM_CD FROM MAM_ITEM";
            // The call with the sixth argument false runs first on the same lists, and the call
            // with it true returns the translated text checked below.
            w.Translate(lstTInfo, lstAlias, sql, true, true, false, "3");
            string j = w.Translate(lstTInfo, lstAlias, sql, true, true, true, "3");
            Assert.Equal("SELECT 品目コード FROM 品目マスタ", j);

            // The lists are cleared so that the reverse direction starts from empty lists.
            lstTInfo.Clear();
            // With the fourth argument false the direction reverses, turning the Japanese text
            // back into the original SQL.
            w.Translate(lstTInfo, lstAlias, j, false, true, false, "3");
            Assert.Equal(sql, w.Translate(lstTInfo, lstAlias, j, false, true, true, "3"));
        }
    }
}
