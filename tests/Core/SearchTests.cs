using BELTETO.MelleLio.DB;
using BELTETO.MelleLio.DB.FileParse;
using BELTETO.MelleLio.DB.SQLParse;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace MC7_DB_ASST.Tests.Core
{
    // sql-search / panel-search / open-const / open-meta / name-translate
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
