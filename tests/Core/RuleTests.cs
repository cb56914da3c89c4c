/*
 * Checks parsing rules on workspaces built in the CoreFx temp folders. These cover re-parsing
 * limited to modified sub-projects, skipping list-logic workbooks already parsed at the current
 * parse version, and skipping locked workbooks. They also cover meta-name forms, code-line
 * classification, logic spec sheet parsing and search, V-view linking, and START/END comment
 * wrapping. Tests that create Excel.Application use Office interop, so they need Excel on the
 * machine.
 */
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
    // ジョブが拠り所とする規則：差分解析、解析済みファイルの読み飛ばし、メタ名の解決、コード行の種類、ロジック仕様書
    public class RuleTests : CoreFx
    {
        [Fact]
        public void ParseDb_WithModifiedList_ReparsesOnlyThoseSubProjects()
        {
            Workspace w = Parse702("MAUA");
            // After a full parse of MAUA, its table comment is changed on disk and a second
            // sub-project MAUB with table MAM_UNIT is added.
            File.WriteAllText(Path.Combine(Folder, Db("MAUA", "param.json")), File.ReadAllText(Path.Combine(Folder, Db("MAUA", "param.json"))).Replace("品目マスタ", "変更"));
            WriteSubProj702("MAUB", "MAM_UNIT");

            // Only MAUB is listed as modified, so the Analysis pass must leave MAUA's parsed data
            // as it was.
            w.oEntity.lstModifiedSubProj = new List<string> { "MAUB" };
            w.oEntity.ClearEntity(w, false);
            ParseMCWsDir_702.Parse(w, ParseMCWsDir.ParseType.Analysis);

            // MAUA still shows the old comment, MAUB's table is registered, and both sub-projects
            // remain in the folder list.
            Assert.Equal("品目マスタ", w.oEntity.dictTableInfo["MAM_ITEM"].cmmt);
            Assert.Equal("MAUB", w.oEntity.dictTableInfo["MAM_UNIT"].subProjID);
            Assert.Equal(new[] { "MAUA", "MAUB" }, w.oEntity.lstSubProjDBFolderInfo.Select(f => f.subProj).OrderBy(x => x));
        }

        [Fact]
        public void ParseOther_SkipsUnchangedListLogicUntilParseVersionChanges()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "development/MA/tools/database"));
            // A single list-logic row: id MAL0020 in column 2, the value "1" in column 6 and the
            // class path in column 7.
            Xlsx(Path.Combine(Folder, "development/MA/tools/listLogic/MAUA/MAUAListLogicDef_PJ.xlsx"), "Sheet1", 1, 1, "項目", 2, 1, "*", 2, 2, "MAL0020", 2, 6, "1", 2, 7, "mcframe.MAUA.MAL0020");
            Workspace w = NewWorkspace("7.0.2");
            w.xlApp = new Excel.Application();
            // First run at the standard version parses 1 file. A TargetFolder run then finds 0
            // files to do, because the file was already parsed at that version. Changing the
            // version to "01.00" makes the same file count again.
            w.oParseVer.OtherParseVer = ParseVer.OtherParseStdVer;

            Assert.Equal(1, ParseListLogic.Parse(w, ParseCommon.ParseType.Parse));
            Assert.Equal(0, ParseListLogic.Parse(w, ParseCommon.ParseType.TargetFolder));
            w.oParseVer.OtherParseVer = "01.00";
            Assert.Equal(1, ParseListLogic.Parse(w, ParseCommon.ParseType.Parse));
            // After the re-parse there is still just one file entry holding one logic, so
            // re-parsing replaces the entry and does not add a second one.
            Assert.Equal("MAL0020", Assert.Single(Assert.Single(w.oEntity.dictListLogicFInfo.Values).lstLLInfo).id);
        }

        [Fact]
        public void ParseErrors_SubProjectWithoutParamIsListedOnly_LockedListLogicIsSkipped()
        {
            // MAUZ has a make folder but no param.json. Analysis reports 0 and registers no
            // tables, yet MAUZ is still listed as a sub-project.
            Directory.CreateDirectory(Path.Combine(Folder, Db("MAUZ", "make")));
            Workspace w = NewWorkspace("7.0.2");
            Assert.Equal(0, ParseMCWsDir_702.Parse(w, ParseMCWsDir.ParseType.Analysis));
            Assert.Empty(w.oEntity.dictTableInfo);
            Assert.Equal("MAUZ", Assert.Single(w.oEntity.lstSubProjDBFolderInfo).subProj);

            string xlsx = Xlsx(Path.Combine(Folder, "development/MA/tools/listLogic/MAUA/MAUAListLogicDef.xlsx"), "Sheet1", 1, 1, "項目");
            w.xlApp = new Excel.Application();
            // FileShare.None holds an exclusive lock on the workbook for the whole using block, so
            // Parse_SkipWhenLock sees it locked, returns 0 and records no file info.
            using (File.Open(xlsx, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                Assert.Equal(0, ParseListLogic.Parse(w, ParseCommon.ParseType.Parse_SkipWhenLock));
            }
            Assert.Empty(w.oEntity.dictListLogicFInfo);
        }

        [Fact]
        public void MetaLookup_ResolvesProjectMetaForms_AndLeavesOtherNamesBare()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "development/MA/tools/database"));
            Workspace w = NewWorkspace("7.0.2");
            // File.WriteAllText does not create folders, so the work subfolder is made first.
            Directory.CreateDirectory(w.workFolder_MC7_DB);
            File.WriteAllText(w.GetProjMetaInfosJsonFI("MA").FullName, "[{\"id\":\"DAY_WEEK_TYP\",\"typ\":\"S\",\"nm\":\"曜日\"}]", SJIS);

            // The "#MA.", "MA." and "MAC_" forms all resolve to the constant id MA.DAY_WEEK_TYP
            // and to the meta of type S read from the JSON.
            foreach (string name in new[] { "#MA.DAY_WEEK_TYP", "MA.DAY_WEEK_TYP", "MAC_DAY_WEEK_TYP" })
            {
                ConstSpecInfo csi = ConstSpecInfoF.GetConstSpecInfo(name);
                Assert.Equal("MA.DAY_WEEK_TYP", csi.const_id);
                Assert.Equal("S", w.GetMetaInfo(name).typ);
            }
            // An unknown MA meta gives null, and an unrecognised "ZZC_" prefix gives an empty
            // project id. A name with no project part, such as "index", gives a MetaSpecInfo whose
            // typ is the name itself and whose id is null.
            Assert.Null(w.GetMetaInfo("MA.UNKNOWN"));
            Assert.Equal("", ConstSpecInfoF.GetConstSpecInfo("ZZC_DAY_WEEK_TYP").projId);
            MetaSpecInfo bare = w.GetMetaInfo("index");
            Assert.Equal("index", bare.typ);
            Assert.Null(bare.id);
        }

        [Fact]
        public void CodeLineReader_MarksStatementsThatEndInACallAsMethod()
        {
            LangConfig cfg = LangConfig.CreateQueryMcLangCfg();
            // The elements get bracket levels and then block levels before any line is read.
            var lstEle = new Phase().Parse("q.run(a); x = f(a) + 1; if (x) { y();}", true, cfg);
            Phase.setBracketLevel(lstEle);
            Phase.setBlockLevel(lstEle, cfg);
            var types = new List<Phase.CodeLineType>();
            int s0 = 0, len = 0;
            // GetNextCodeLine returns the line that starts at element index s0 and sets len to the
            // number of elements it spans. s0 then moves past them, and null ends the loop.
            for (Phase.CodeLine cl; (cl = Phase.GetNextCodeLine(lstEle, s0, ref len, cfg)) != null; s0 += len) types.Add(cl.codeLineType);

            // "q.run(a);" ends in a call and is a Method. "x = f(a) + 1;" does not end in one and
            // is a Statement. "if (x) {" is a ControlBegin, "y();" is a Method and "}" is a
            // ControlEnd.
            Assert.Equal("Method,Statement,ControlBegin,Method,ControlEnd", string.Join(",", types));
        }

        [Fact]
        public void LogicSpec_ParsesBlocksAndElements_AndSearchesByNameOrBlockType()
        {
            // The sheet holds the logic id in row 2 column 8, the operation id in column 10 and
            // the name in row 4. Row 5, marked "#", holds "o" and target CHK, and row 6 holds the
            // target name. Row 7 opens block HEAD (type R, super class MAUAL0001) with elements on
            // rows 8 and 9, and row 10 opens block LIST (type L) with one element on row 11.
            string path = Xlsx(Path.Combine(root, "MAUAL0010.xlsx"), "OPE1",
                1, 1, "*", 1, 4, "L", 2, 8, "MAUAL0010", 2, 10, "OPE1", 4, 8, "品目登録", 5, 1, "#", 5, 11, "o", 5, 12, "CHK", 6, 12, "チェック",
                7, 1, "*", 7, 4, "HEAD", 7, 9, "R", 7, 14, "MAUAL0001",
                8, 4, "item_cd", 8, 7, "品目コード", 8, 9, "MA.ITEM_CD", 8, 11, "1", 8, 12, "-",
                9, 4, "item_nm", 9, 7, "品目名",
                10, 1, "*", 10, 4, "LIST", 10, 9, "L", 11, 4, "unit_cd", 11, 11, "2");
            Excel.Workbook book = new Excel.Application().Workbooks.Open(path);
            LogicSpecSheetInfo l = new LogicXlsxSheet(NewWorkspace("7.0.2")).Parse((Excel.Worksheet)book.Worksheets[1]);

            Assert.Equal(new[] { "MAUAL0010", "OPE1", "品目登録", "CHK", "チェック" }, new[] { l.logicID, l.opeID, l.logicNm, l.lstO[0], l.lstTargetName[0] });
            Assert.Equal(new[] { "HEAD/R/0/-1/MAUAL0001", "LIST/L/1/-1/" }, l.lstBlk.Select(b => string.Join("/", b.nm, b.dTyp, b.upNo, b.downNo, b.super_share_class)));
            // The lookup ignores case in both the block name and the element name: "head" and
            // "ITEM_NM" find item_nm on row 9.
            LogicSpecEleInfo nm = LogicSpecSheetInfo.GetEleInfoByName(l, "head", "ITEM_NM");
            Assert.Equal(new object[] { 9, "品目名" }, new object[] { nm.rowNo, nm.lbl });
            l.SetOffset(8);
            Assert.Equal(10, nm.rowNo2);

            // Names are given as a comma-separated list. Each name is found in its own block, and
            // the result blocks keep the sheet's block order, not the order of the list.
            var byName = new LogicSpecFInfoSrch(null, "unit_cd,item_cd", false);
            Assert.True(byName.SearchLogic(l));
            Assert.Equal(new[] { "HEAD.item_cd", "LIST.unit_cd" }, byName.lstLogicRsltBlk.Select(b => b.nm + "." + Assert.Single(b.lstEle).nm));
            var byType = new LogicSpecFInfoSrch("R", null, true);
            Assert.True(byType.SearchLogic(l));
            Assert.Equal("item_nm", Assert.Single(Assert.Single(byType.lstLogicRsltBlk).lstEle).nm);
            // Searching builds separate result blocks; HEAD on the sheet still holds both of its
            // elements.
            Assert.Equal(2, l.lstBlk[0].lstEle.Count);
            // unit_cd exists only under LIST, so limiting the search to HEAD finds nothing.
            Assert.False(new LogicSpecFInfoSrch("HEAD", "unit_cd", false).SearchLogic(l));
            // ブロック名だけでも、そのブロックが見つかる
            var byBlk = new LogicSpecFInfoSrch("LIST", null, false);
            Assert.True(byBlk.SearchLogic(l));
            Assert.Equal("LIST", Assert.Single(byBlk.lstLogicRsltBlk).nm);
        }

        // 表と V ビュー（解析で表を登録する順は定義の並び）：表の後に V ビューを登録しても表に結び付く
        [Fact]
        public void TableEntity_LinksTheVViewRegisteredAfterItsTable()
        {
            foreach (string vView in new[] { "MAVV_ITEM_MST", "MAVV_ITEM" })
            {
                // A new Entity for each name keeps the two cases apart. Both the "_MST" form and
                // the plain form link to MAV_ITEM.
                var e = new Entity();
                e.GetTableInfo("MAV_ITEM", true);
                e.GetTableInfo(vView, true);
                Assert.Equal(vView, e.dictTableInfo["MAV_ITEM"].v_nmV);
            }
        }

        // 配置参考の貼付けで MCBizDatDL に足した行は、続いた行ごとに START と END のコメントで囲む
        [Fact]
        public void MCBizDatDL_WrapsEachRunOfInsertedLinesInStartAndEnd()
        {
            // Lines l0 to l11 are marked new at 5, 6 and 9, which forms two runs: [5, 6] and [9].
            var d = new MCBizDatDL { lines = Enumerable.Range(0, 12).Select(i => "l" + i).ToList(),
                newLineNos = new List<int> { 5, 6, 9 }, matchLineNos = new List<int>(), tagBeginRownums = new List<int>() };
            d.InsertCmmt("R");
            // The expected list starts at index 5, since l0 to l4 are untouched. START is inserted
            // before l5 and END after l6, then the next pair wraps l9, which pushes later lines
            // down.
            Assert.Equal("S,l5,l6,E,l7,l8,S,l9,E,l10", string.Join(",", d.lines.Skip(5).Take(10).Select(x => x.Contains("R ADD START") ? "S" : x.Contains("R ADD END") ? "E" : x)));
        }
    }
}
