/*
 * Tests that parsing a project folder fills the workspace entity and the JSON files written from
 * it, for the 7.0.2 layout and for the older make-script layout. They also check that the refresh
 * check reports only sub-projects changed since the parse. Each test writes input files under the
 * fixture folder and runs a check or count pass before the real parse pass. Results are read back
 * either from w.oEntity or from JSON files decoded as SJIS. Parsers that read workbooks need
 * w.xlApp set before they run.
 */
using BELTETO.MelleLio.DB;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace MC7_DB_ASST.Tests.Core
{
    // parse-db / parse-other / refresh: プロジェクトフォルダの解析と変更検知
    public class ParseTests : CoreFx
    {
        /// <summary>
        /// Parses one 7.0.2 sub-project with a meta spec workbook, writes the entity JSON, and
        /// checks the tables, columns, other objects, comment SQL and meta definitions against what
        /// was written.
        /// </summary>
        [Fact]
        public void ParseDb_702_WritesTablesColumnsAndMetaJson()
        {
            // The trailing arguments come in groups of three; the data rows give ITEM_CD with type
            // S and KBN with type C, and the assertions below expect only the first to reach the
            // meta JSON.
            Xlsx(Path.Combine(Folder, "development/MA/spec/MAMetaSpec.xlsm"), "Meta",
                1, 1, "Meta", 2, 1, "*", 3, 1, "0", 3, 4, "ITEM_CD", 3, 5, "S", 3, 6, "20", 3, 10, "品目コード", 4, 1, "0", 4, 4, "KBN", 4, 5, "C");
            Workspace w = Parse702("MAUA");
            // ParseMetaSpec reads the workbook through Excel, so the application object must be on
            // the workspace before either pass.
            w.xlApp = new Excel.Application();
            // The check pass is expected to report 1, matching the single meta spec workbook; it
            // runs before the ParseMetaSpec pass that fills the entity.
            Assert.Equal(1, ParseMetaSpec.Parse(w, ParseCommon.ParseType.CheckMetaSpec));
            ParseMetaSpec.Parse(w, ParseCommon.ParseType.ParseMetaSpec);
            // Most assertions below load these JSON files rather than the in-memory entity, so
            // both writers must run first.
            w.WriteEntity_JSON();
            w.WriteEntity_MetaF_JSON();

            // The JSON is read as SJIS so that the Japanese comment text compares equal.
            var tables = JsonConvert.DeserializeObject<List<TableInfo>>(File.ReadAllText(w.GetTableInfosJsonFI().FullName, SJIS));
            TableInfo t = Assert.Single(tables);
            // One array compares the table name, comment, object type and sub-project, plus the
            // two derived names with the _R and _TR_K suffixes.
            Assert.Equal(new[] { "MAM_ITEM", "品目マスタ", "T", "MAUA", "MAM_ITEM_R", "MAM_ITEM_TR_K" }, new[] { t.tbl_nm, t.cmmt, t.obj_typ, t.subProjID, t.tbl_nmR, t.tri_k_nm });
            // Column JSON is stored per sub-project and keyed by table name, so the MAM_ITEM entry
            // is taken from the MAUA file.
            var cols = JsonConvert.DeserializeObject<Dictionary<string, List<TabColumnInfo>>>(File.ReadAllText(w.GetSubProjTabColInfosJsonFI("MAUA").FullName, SJIS))["MAM_ITEM"];
            Assert.Equal(new[] { "CO_CD", "ITEM_CD", "ITEM_NM" }, cols.Select(c => c.col_nm));
            // ITEM_CD, at index 1, is a non-nullable key column tied to meta MA.ITEM_CD; ITEM_NM,
            // at index 2, is nullable.
            Assert.True(cols[1].isKey && !cols[1].nullable && cols[1].meta == "MA.ITEM_CD" && cols[2].nullable);
            // 定義シートのトリガーはその他オブジェクト、コメントは作業フォルダへ
            Assert.Equal("MAM_ITEM_TR_X", Assert.Single(w.oEntity.lstOthObj).objNm);
            Assert.Contains("品目マスタ", WaitText(w.GetCommentSQLFileName(t), SJIS));
            // メタ定義：区分（C）の行は除く
            var metas = JsonConvert.DeserializeObject<List<MetaSpecInfo>>(File.ReadAllText(w.GetProjMetaInfosJsonFI("MA").FullName, SJIS));
            Assert.Equal("S", Assert.Single(metas, m => m.id == "ITEM_CD").typ);
            Assert.DoesNotContain(metas, m => m.id == "KBN");
            // The file list has one entry, and it must not be marked expired straight after the
            // parse.
            Assert.False(Assert.Single(JsonConvert.DeserializeObject<List<FInfo>>(File.ReadAllText(w.GetProjMetaInfosJsonFI(null).FullName, SJIS))).expired);
            Assert.Equal("MAUA", Assert.Single(JsonConvert.DeserializeObject<List<SubProjDBFolderInfo>>(File.ReadAllText(w.GetSubProjDBFolderInfosJsonFI().FullName, SJIS))).subProj);
        }

        /// <summary>
        /// A 7.0.0 workspace takes the older path, which reads table and column comments from make
        /// scripts.
        /// </summary>
        [Fact]
        public void ParseDb_Before702_ReadsMakeScripts_AndCountPassOnlyCountsFiles()
        {
            // The column comment ends with a meta name between double slashes, so 品目コード
            // //MA.ITEM_CD// must split into comment 品目コード and meta MA.ITEM_CD.
            Write(Db("MAUA", "make/makeCommentOn_MAUA.sql"), string.Join("\n",
                "EXECUTE IMMEDIATE 'COMMENT ON TABLE MAM_ITEM IS ''品目マスタ''';",
                "EXECUTE IMMEDIATE 'COMMENT ON COLUMN MAM_ITEM.ITEM_CD IS ''品目コード //MA.ITEM_CD//''';"));
            // A second script under make/DEFW gives the check pass two files to count.
            Write(Db("MAUA", "make/DEFW/makeHistoryTriggerEnable.sql"), "ALTER TRIGGER MAM_ITEM_TR_R ENABLE;");
            Workspace w = NewWorkspace("7.0.0");
            // 7.0.2 より前の版だけが make スクリプトを読み、7.0.2 以降（7.1 なども）は 7.0.2 の構成で解析する
            Assert.False(w.IsMC702AndAfter());
            Assert.True(NewWorkspace("7.1").IsMC702AndAfter());

            // The CheckModule pass returns 2 and leaves dictTableInfo empty, which shows that it
            // counts files without parsing them.
            Assert.Equal(2, ParseMCWsDir.Parse(w, ParseMCWsDir.ParseType.CheckModule));
            Assert.Empty(w.oEntity.dictTableInfo);
            w.oEntity.ClearEntity(w, false);
            ParseMCWsDir.Parse(w, ParseMCWsDir.ParseType.Analysis);

            Assert.Equal("品目マスタ", w.oEntity.dictTableInfo["MAM_ITEM"].cmmt);
            TabColumnInfo col = Assert.Single(w.oEntity.dictColInfo["MAUA"]["MAM_ITEM"]);
            Assert.Equal(new[] { "ITEM_CD", "品目コード", "MA.ITEM_CD" }, new[] { col.col_nm, col.cmmt, col.meta });
            // parseTime must differ from the DateTime default once the Analysis pass has run.
            Assert.NotEqual(default(System.DateTime), Assert.Single(w.oEntity.lstSubProjDBFolderInfo).parseTime);
        }

        /// <summary>
        /// Runs the four other-file parsers (list logic, panel spec, SQL_MC and Query_MC) through a
        /// GetMaxRow pass and then a Parse pass.
        /// </summary>
        [Fact]
        public void ParseOther_ReadsListLogicPanelSpecSqlMcAndQueryMc()
        {
            // One definition row, MAL0010; the cell below holds ispnl_scr_id : "MAUAP0010", which
            // the parsed entry must expose as ispnl_scr_id.
            Xlsx(Path.Combine(Folder, "development/MA/tools/listLogic/MAUA/MAUAListLogicDef.xlsx"), "Sheet1",
                1, 1, "項目", 2, 1, "*", 2, 2, "MAL0010", 2, 4, "品目一覧", 2, 6, "3", 2, 7, "mcframe.MAUA.MAL0010",
                3, 3, "ispnl_scr_id : \"MAUAP0010\"");
            WritePanelSpec();
            WriteSqlMc();
            // Query_MC with one method, getItem, which selects from MAM_ITEM_R under alias a; its
            // query is expected under the key MAUA_getItem.
            Write("development/MA/src/mcframe/MAUA/Query_MC.java", string.Join("\n",
                "public class Query_MC {",
                "    public static MCQueryPlan getItem(MCQuery q) {",
                "        MAM_ITEM_R a = MAM_ITEM_R.create(q);",
                "        return q.select(a.ITEM_CD, a.ITEM_NM).from(a).createQueryPlan();",
                "    }",
                "}"));
            Directory.CreateDirectory(Path.Combine(Folder, "development/MA/tools/database"));
            Workspace w = NewWorkspace("7.0.2");
            w.xlApp = new Excel.Application();

            // The four GetMaxRow results must add up to 4 before any Parse pass has run.
            Assert.Equal(4, ParseListLogic.Parse(w, ParseCommon.ParseType.GetMaxRow) + ParseSpecDir.Parse(w, ParseCommon.ParseType.GetMaxRow)
                + ParseSrcDir_SQLMC.Parse(w, ParseCommon.ParseType.GetMaxRow) + ParseSrcDir_QueryMC.Parse(w, ParseCommon.ParseType.GetMaxRow));
            // Parsing the panel spec also writes MAUAP0010_画面.xlsx.json into the MC7SRC panel work
            // folder, which is checked below.
            ParseSpecDir.Parse(w, ParseCommon.ParseType.Parse);
            ParseListLogic.Parse(w, ParseCommon.ParseType.Parse);
            ParseSrcDir_SQLMC.Parse(w, ParseCommon.ParseType.Parse);
            ParseSrcDir_QueryMC.Parse(w, ParseCommon.ParseType.Parse);

            ListLogicInfo ll = Assert.Single(w.oEntity.dictListLogicFInfo["MAUAListLogicDef.xlsx"].lstLLInfo);
            Assert.Equal(new[] { "MAL0010", "品目一覧", "MAUAP0010" }, new[] { ll.id, ll.nm, ll.ispnl_scr_id });
            Assert.True(File.Exists(Path.Combine(w.GetWorkFolderInfo_MC7SRC_PANEL().FullName, "MAUAP0010_画面.xlsx.json")));
            var queries = w.oEntity.dictSQLParseInfo["MA"];
            // Ordering by length puts MAUA_getItem (12 characters) before MAUA_SQL_GET_ITEM (17),
            // so the comparison does not depend on dictionary order.
            Assert.Equal(new[] { "MAUA_getItem", "MAUA_SQL_GET_ITEM" }, queries.Keys.OrderBy(k => k.Length));
            // The .from(a) call in Query_MC must produce a From part.
            Assert.Contains(queries["MAUA_getItem"].partL, p => p.pTyp == BELTETO.MelleLio.DB.SQLParse.PartType.From);
        }

        /// <summary>
        /// After MAUA and MAUB are parsed and written, a fresh check must report nothing until
        /// files on disk change.
        /// </summary>
        [Fact]
        public void Refresh_ReportsOnlySubProjectsChangedSinceTheParse()
        {
            Workspace w = Parse702("MAUA", "MAUB");
            w.WriteEntity_JSON();

            // A new Entity is assigned so that lstModifiedSubProj starts empty for each check.
            w.oEntity = new Entity();
            w.CheckSubProjLastWriteTime();
            Assert.Empty(w.oEntity.lstModifiedSubProj);

            // Appending a space changes MAUB's param.json, and MAUC is a sub-project added after
            // the parse; both must be reported, while MAUA must not.
            File.AppendAllText(Path.Combine(Folder, Db("MAUB", "param.json")), " ");
            WriteSubProj702("MAUC");
            w.oEntity = new Entity();
            w.CheckSubProjLastWriteTime();
            Assert.Equal(new[] { "MAUB", "MAUC" }, w.oEntity.lstModifiedSubProj.OrderBy(s => s));
        }
    }
}
