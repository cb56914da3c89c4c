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
    // sql-search / panel-search / spec-ref-paste / open-const / open-meta / name-translate
    public class SearchTests : CoreFx
    {
        [Fact]
        public void SqlSearch_ParsesPickedSqlMcFileAndMatchesTables()
        {
            Workspace w = NewWorkspace("7.0.2");
            var merged = new List<SQLMcFile.ParseResult>();
            new SQLMcFile(w).Parse(null, new FileInfo(WriteSqlMc()), ParseCommon.ParseType.ANALYSIS, merged);

            SQLQuery q = Assert.Single(merged).sQuery;
            Assert.True(new SQLQuerySrch(false, "MAM_ITEM", null, null, null, false, false).Exec(q));
            Assert.True(new SQLQuerySrch(true, "ITEM", null, null, null, false, false).Exec(q));
            Assert.False(new SQLQuerySrch(false, "MAM_ITEM", "MAM_UNIT", null, null, false, false).Exec(q));
            // カラムで検索すると、そのカラムを選択する SQL 文が見つかる
            Assert.True(new SQLQuerySrch(false, null, null, "ITEM_CD", null, false, false).Exec(q));
            Assert.False(new SQLQuerySrch(false, null, null, "UNIT_CD", null, false, false).Exec(q));
        }

        [Fact]
        public void SqlSearch_SqlFileButton_TempSqlIsOnDiskWhenListed()
        {
            // OnActionBtnSrchSQL: ファイルを解析した直後に SQL_TEMP の一覧から SQL と論理名 SQL を読む
            // (DB情報解析の後のように、テーブルごとの SQL の書き込みがまだ残っていても)
            Workspace w = NewWorkspace("7.0.2");
            for (int i = 0; i < 200; i++) w.WriteFile(new TableInfo { g_tbl_nm = "MAM_ITEM" }, i + ".sql", new List<string> { new string('x', 100000) }, false);
            var merged = new List<SQLMcFile.ParseResult>();
            new SQLMcFile(w).Parse(null, new FileInfo(WriteSqlMc()), ParseCommon.ParseType.ANALYSIS, merged);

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
            px.Parse("MA", new FileInfo(WritePanelSpec()), ParseCommon.ParseType.Parse);

            PanelSpecFInfo info = BELTETO.MelleLio.DB.Tools.LoadJson(px.fi_json.FullName, typeof(PanelSpecFInfo));
            Assert.Equal("MAUAP0010", info.id);
            var srch = new PanelSpecFInfoSrch(false, "R", "item_cd");
            Assert.True(srch.Search(info));
            Assert.Equal("item_cd", Assert.Single(Assert.Single(srch.lstRsultBlk).lstEle).nm);
            Assert.True(new PanelSpecFInfoSrch(true, null, "品目").Search(info));
            Assert.False(new PanelSpecFInfoSrch(false, "L", "item_cd").Search(info));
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
            px.Parse(null, ParseSpecDir.GetPanelFile(w, srpst.srchModuleID), ParseCommon.ParseType.SPEC, false);

            var rp = new LogicSpecFInfoSrch(srpst.getBlkNm, srpst.getEleNm, srpst.getDescFlg);
            Assert.True(rp.SearchPanel(px.pInfo));
            PanelSpecBlkInfo blk = Assert.Single(rp.lstPanelRsltBlk);
            Assert.Equal(new object[] { "HEAD", "item_nm", 5 }, new object[] { blk.nm, Assert.Single(blk.lstEle).nm, blk.lstEle[0].rowNo });

            // 部品区分だけ（"R"）で位置の指定がなければ、ブロックの最後のエレメント
            srpst.srchEleNm = "R";
            srpst.srchElePos = null;
            rp = new LogicSpecFInfoSrch(srpst.getBlkNm, srpst.getEleNm, srpst.getDescFlg);
            Assert.True(rp.SearchPanel(px.pInfo));
            Assert.Equal("item_nm", Assert.Single(Assert.Single(rp.lstPanelRsltBlk).lstEle).nm);
        }

        [Fact]
        public void OpenConst_FindsConstSpecFileAndSelectsGroup()
        {
            Workspace w = NewWorkspace("7.0.2");
            ConstSpecInfo csi = ConstSpecInfoF.GetConstSpecInfo("#MA.DAY_WEEK_TYP");
            Assert.Null(ConstSpecInfoF.GetConstDefFile(w, csi));
            Xlsx(Path.Combine(w.GetProjConstFolder("MA"), "MAConst.xlsx"), "定数",
                1, 1, "定数", 2, 1, "*", 2, 2, "曜日区分", 2, 3, "DAY_WEEK_TYP", 3, 3, "1", 3, 5, "SUNDAY");

            FileInfo fi = ConstSpecInfoF.GetConstDefFile(w, csi);
            Assert.Null(ConstSpecInfoF.GetConstDefFile(w, csi, true));
            Excel.Workbook book = new Excel.Application().Workbooks.Open(fi.FullName);
            Assert.True(ConstXlsx.Search(book, csi));
            Assert.Equal("曜日区分", csi.nm);
            Assert.False(ConstXlsx.Search(book, ConstSpecInfoF.GetConstSpecInfo("MAC_UNKNOWN_TYP")));
        }

        [Fact]
        public void OpenMeta_PrefersProjectMetaSpecAndSelectsMeta()
        {
            Workspace w = NewWorkspace("7.0.2");
            ConstSpecInfo csi = ConstSpecInfoF.GetConstSpecInfo("MA.ITEM_CD");
            Xlsx(Path.Combine(w.GetProjSpecFolder("MA"), "MAMetaSpec_PJ.xlsm"), "Meta",
                1, 1, "Meta", 2, 1, "*", 3, 1, "0", 3, 4, "ITEM_CD", 3, 5, "S", 3, 6, "20", 3, 10, "品目コード");

            Assert.Null(ConstSpecInfoF.GetMetatDefFile(w, csi));
            FileInfo fi = ConstSpecInfoF.GetMetatDefFile(w, csi, true);
            Assert.Equal("MAMetaSpec_PJ.xlsm", fi.Name);
            Excel.Workbook book = new Excel.Application().Workbooks.Open(fi.FullName);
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
            w.Translate(lstTInfo, lstAlias, sql, true, true, false, "3");
            string j = w.Translate(lstTInfo, lstAlias, sql, true, true, true, "3");
            Assert.Equal("SELECT 品目コード FROM 品目マスタ", j);

            lstTInfo.Clear();
            w.Translate(lstTInfo, lstAlias, j, false, true, false, "3");
            Assert.Equal(sql, w.Translate(lstTInfo, lstAlias, j, false, true, true, "3"));
        }
    }
}
