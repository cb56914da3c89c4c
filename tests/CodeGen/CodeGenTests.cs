/*
 * Integration tests for the code generators CG_Table, CG_Panel, CG_Logic and CG_Html, and for the
 * GCG spreadsheet report. Each test writes templates to the tool folder or to a per-type GCG
 * folder: a GCodeTemplates.json list plus .code, .spec, .rmk and .keyword files per template. It
 * then builds a model, selects templates with Srch, runs CodeGen and reads the HTML that is
 * written. Dispose deletes every file written through WriteTracked, along with the generated
 * output folder. Jobs run through RunJob so that opening the finished HTML under Mono does not
 * fail the test.
 */
using BELTETO.MelleLio.DB;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace MC7_DB_ASST.Tests.CodeGen
{
    // コード生成: テンプレート（ツールのフォルダの GCodeTemplates.json と *.code/*.spec）を Razor の代替で展開し HTML を書く。
    // CG_* のテンプレートはツールのフォルダ直下にあるため、同じフォルダを使うテストはこのコレクションで順に実行する。
    [Collection("CodeTemplateFolder")]
    public class CodeGenTests : Core.CoreFx
    {
        /// <summary>
        /// This is the tool folder where the CG_* tests put their template list and template files.
        /// </summary>
        private static readonly string baseDir = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Every file written through WriteTracked is recorded here so Dispose can delete it.
        /// </summary>
        private readonly List<string> written = new List<string>();
        private readonly Workspace w;

        public CodeGenTests()
        {
            w = NewWorkspace(null);
            // InitRsltInfo is a static call made per test, so the result state it resets starts
            // fresh each time.
            CG_Html.InitRsltInfo();
        }

        public override void Dispose()
        {
            foreach (string f in written) File.Delete(f);
            // The generated-output folder is removed only if a test created it.
            if (CG_Tools.getCodeGenDir().Exists) CG_Tools.getCodeGenDir().Delete(true);
            base.Dispose();
        }

        /// <summary>テンプレート一覧とその .code/.spec/.rmk/.keyword を dir に書く</summary>
        private void WriteTemplates(DirectoryInfo dir, params Dictionary<string, string>[] tmplts)
        {
            dir.Create();
            foreach (var t in tmplts)
            {
                foreach (string ext in new[] { "code", "spec", "rmk", "keyword" })
                {
                    // Only the parts present as ".ext" keys are written, each named by id plus
                    // extension. For example, gtT1 gets only gtT1.code.
                    if (t.TryGetValue("." + ext, out string text)) WriteTracked(Path.Combine(dir.FullName, t["id"] + "." + ext), text);
                }
            }
            // Keys starting with "." hold file contents, so they are dropped from the JSON, which
            // keeps only id, title, key1 and the other metadata.
            var json = tmplts.Select(t => t.Where(kv => !kv.Key.StartsWith(".")).ToDictionary(kv => kv.Key, kv => kv.Value));
            WriteTracked(Path.Combine(dir.FullName, "GCodeTemplates.json"), JsonConvert.SerializeObject(json));
        }

        private void WriteTracked(string path, string text)
        {
            File.WriteAllText(path, text);
            written.Add(path);
        }

        private static Dictionary<string, string> T(string id, string key1, string code, string key1_val = null, string key2 = null, string ref_ids = null, string title = null)
        {
            // Without a title the default is "CG・key1・id", for example "CG・T・gtT1".
            var t = new Dictionary<string, string> { { "id", id }, { "title", title ?? "CG・" + key1 + "・" + id }, { "key1", key1 }, { ".code", code } };
            if (key1_val != null) t["key1_val"] = key1_val;
            if (key2 != null) t["key2"] = key2;
            if (ref_ids != null) t["ref_ids"] = ref_ids;
            return t;
        }

        private string Generated(string name)
        {
            string path = Path.Combine(CG_Tools.getCodeGenDir().FullName, name);
            // The path is the failure message, so a missing output names the file that was
            // expected.
            Assert.True(File.Exists(path), path);
            return File.ReadAllText(path);
        }

        /// <summary>
        /// 生成した HTML を既定のアプリで開く Process.Start は、Mono では文書ファイルを開けず Win32Exception になる。
        /// 生成後のその例外だけを許してジョブを実行する
        /// </summary>
        private static void RunJob(Action job)
        {
            try
            {
                // Only a Win32Exception raised inside Process.Start is swallowed. Any other error,
                // such as a template error, still fails the test.
                job();
            }
            catch (System.ComponentModel.Win32Exception e) when (e.StackTrace.Contains("System.Diagnostics.Process.Start"))
            {
            }
        }

        /// <summary>解析済みプロジェクトのテーブル（解析と同じく Entity に登録）</summary>
        private void AddTable(string tblNm, params string[] cols)
        {
            TableInfo t = w.oEntity.GetTableInfo(tblNm, true);
            t.subProjID = "MS";
            // The first column is marked as the key, so LOC_CD renders "key=True" and LOC_NM
            // renders "key=False" below.
            w.oEntity.GetColInfoBySubProj("MS", true)[tblNm] = cols.Select(c => new TabColumnInfo { col_nm = c, isKey = c == cols[0] }).ToList();
        }

        [Fact]
        public void GenCode_Table_RendersTemplatesWithTheTableModel()
        {
            AddTable("MAM_LOC", "LOC_CD", "LOC_NM");
            // Trace of the selection: gtT1 has no key1_val and gtT2's "^MAM_" matches MAM_LOC, so
            // both are taken. gtT3's "MAM_ITEM" does not match, gtT4 needs version 8.0.0 or later,
            // and gtP1 has key1 P, so all three are dropped.
            WriteTemplates(new DirectoryInfo(baseDir),
                T("gtT1", "T", "class @Model.tInfo.tbl_nm {\n@foreach (var c in Model.lstCol) {\n<text>  String @c.col_nm.ToLower(); // key=@c.isKey</text>\n}\n}\nList<String> a;"),
                T("gtT2", "T", "alias @Model.setting.tabAlias", key1_val: "^MAM_"),
                T("gtT3", "T", "other", key1_val: "MAM_ITEM"),
                new Dictionary<string, string> { { "id", "gtT4" }, { "title", "CG・T・gtT4" }, { "key1", "T" }, { "ver_from", "8.0.0" }, { ".code", "newer" } },
                T("gtP1", "P", "panel"));

            var cg = new CG_Table(w, "01");
            // The table name is passed in lowercase, yet the rendered class name below is MAM_LOC.
            cg.LoadModel("mam_loc", "01");
            List<CodeTemplate> lst = cg.Srch("MAM_LOC", false, CG_Tools.ReadCodeTemplatesFromJSON());
            // The setting's tabAlias reaches gtT2 as Model.setting, which renders "alias ZM1".
            RunJob(() => cg.CodeGen(new CG_Table_Setting { tabAlias = "ZM1" }));

            Assert.Equal(new[] { "gtT1", "gtT2" }, lst.Select(t => t.id));
            // Both templates go into one file named after the table and the first template id plus
            // "_etc", and the page links to each template by its id.
            string html = Generated("MAM_LOC_gtT1_etc.html");
            Assert.Contains("class MAM_LOC {", html);
            Assert.Contains("String loc_cd; // key=True", html);
            Assert.Contains("String loc_nm; // key=False", html);
            // Literal text outside Razor code is HTML-escaped, so "<String>" appears as
            // "&lt;String&gt;".
            Assert.Contains("List&lt;String&gt; a;", html);
            Assert.Contains("alias ZM1", html);
            Assert.Contains("<a href='#gtT2'", html);
        }

        [Fact]
        public void GenCode_Panel_RendersTheBlockAndFieldOfAPanelSpec()
        {
            var pInfo = new PanelSpecFInfo { id = "MSBCP0010", nm = "品目" };
            var blk = new PanelSpecBlkInfo { nm = "Rslt", lstEle = new List<PanelSpecEleInfo>() };
            blk.lstEle.Add(new PanelSpecEleInfo { nm = "itm_cd" });
            blk.lstEle.Add(new PanelSpecEleInfo { nm = "itm_nm" });
            pInfo.lstBlk.Add(blk);
            Directory.CreateDirectory(w.GetWorkFolderInfo_MC7SRC_PANEL().FullName);
            // The panel spec is saved as JSON named after its id in the workspace's panel folder,
            // where LoadModel finds it.
            BELTETO.MelleLio.DB.Tools.SaveJson(Path.Combine(w.GetWorkFolderInfo_MC7SRC_PANEL().FullName, "MSBCP0010.json"), pInfo);
            WriteTemplates(new DirectoryInfo(baseDir),
                T("gpP1", "P", "@Model.pInfo.id/@Model.curBlkInfo.nm/@Model.curEleInfo.nm"),
                T("gpP2", "P", "block @Model.curBlkInfo.lstEle.Count"),
                T("gpT1", "T", "table"));

            var cg = new CG_Panel(w, "01");
            // The search array holds "1", the panel id in lowercase, the block and the element.
            // The model then exposes the panel, block and element used by gpP1.
            var srch = CG_Panel.CreateModelPanelSrch(new[] { "1", "msbcp0010", "Rslt", "itm_cd" });
            Assert.NotNull(cg.LoadModel(srch, false, "01"));
            List<CodeTemplate> lst = cg.Srch(srch, false, false, CG_Tools.ReadCodeTemplatesFromJSON());
            RunJob(() => cg.CodeGen());

            Assert.Equal(new[] { "gpP1", "gpP2" }, lst.Select(t => t.id));
            // The output name joins the panel id, block, element and template id.
            string html = Generated("MSBCP0010_Rslt_itm_cd_gpP1.html");
            Assert.Contains("MSBCP0010/Rslt/itm_cd", html);
            // "block 2" counts the two elements added to the Rslt block.
            Assert.Contains("block 2", html);
        }

        [Fact]
        public void GenCode_Logic_RendersMatchedAndReferencedTemplates()
        {
            // glL1 and glL4 match because their key1_val "Srch" appears in the operation; glL3's
            // "Upd" does not, and glL2 is not selected either. glT1, a T template, enters only
            // because both matched templates name it in ref_ids.
            WriteTemplates(new DirectoryInfo(baseDir),
                T("glL1", "L", "@Model.lInfo.logicID.@Model.lInfo.opeID sheets=@Model.lstSheetNm.Count", key1_val: "Srch", ref_ids: "glT1"),
                T("glL2", "L", "batch only", key2: "B"),
                T("glL3", "L", "update", key1_val: "Upd"),
                T("glL4", "L", "same reference", key1_val: "Srch", ref_ids: "glT1"),
                T("glT1", "T", "@(Model == null ? \"no model\" : \"model\")", title: "共通・T・glT1"));
            var lInfo = new LogicSpecSheetInfo { logicID = "MSBCL0010", opeID = "Srch01", opeBody = "MSBCL0010_LCLSrch" };

            var cg = new CG_Logic(w, "01");
            cg.LoadModel(lInfo, new List<string> { "S1", "S2" }, "01");
            List<CodeTemplate> lst = cg.Srch(lInfo, new List<string> { "S1", "S2" }, true);
            RunJob(() => cg.CodeGen());

            // 二つのテンプレートが参照する glT1 は一度だけ入る
            Assert.Equal(new[] { "glL1", "glL4", "glT1" }, lst.Select(t => t.id));
            string html = Generated("MSBCL0010_Srch01.html");
            Assert.Contains("MSBCL0010.Srch01 sheets=2", html);
            // The referenced template gets a heading made of "■" and its title.
            Assert.Contains(">■共通・T・glT1</h2>", html);
        }

        [Fact]
        public void GenCodeHtml_WritesAPagePerTemplateAndTheReferenceIndex()
        {
            // This one template checks three things: that a helper call emits its span, that the
            // literal "a < b" is escaped, and that @(1 + 2) is evaluated to 3.
            var h1 = T("ghH1", "H", "@CG_Html.SpanFlNm(\"a\", \"Foo.java\") if (a < b) {} @(1 + 2)");
            h1[".spec"] = "spec of @(\"H1\")";
            h1[".rmk"] = "@(\"remark\") text";
            // ghT1 has key1 T and is not selected by CG_Html. ghH2 is selected despite its key2 L,
            // because this generator has no key2 set.
            WriteTemplates(new DirectoryInfo(baseDir), h1, T("ghH2", "H", "two", key2: "L"), T("ghT1", "T", "not html"));

            var cg = new CG_Html(w);
            Assert.Equal(new[] { "ghH1", "ghH2" }, cg.Srch(false).Select(t => t.id));
            RunJob(() => cg.CodeGen());

            string page = Generated("ghH1.html");
            Assert.Contains("<span class='_flnm' name='a'>Foo.java", page);
            Assert.Contains("if (a &lt; b) {} 3", page);
            Assert.Contains("spec of H1", page);
            Assert.Contains("remark text", page);
            Assert.Contains("two", Generated("ghH2.html"));
            string index = Generated("ReferenceIndex.html");
            // The index opens each page through popup('<id>.html').
            Assert.Contains("popup('ghH1.html')", index);
            Assert.Contains("popup('ghH2.html')", index);
        }

        [Fact]
        public void Rules_ReferenceHtml_Key2FilterReferencesAndTimeCheck()
        {
            WriteTemplates(new DirectoryInfo(baseDir),
                T("grH1", "H", "t page", key2: "T", ref_ids: "grH3"),
                T("grH2", "H", "common"),
                T("grH3", "H", "logic page", key2: "L"),
                T("grH4", "H", "logic only", key2: "L"));

            var cg = new CG_Html(w) { key2 = "T" };
            // With key2 T the search takes grH1 (key2 T), grH2 (no key2) and grH3 (key2 L, but
            // referenced by grH1), and leaves out grH4. The ids are sorted because the order is
            // not checked.
            Assert.Equal(new[] { "grH1", "grH2", "grH3" }, cg.Srch(includeRefFlg: true).Select(t => t.id).OrderBy(s => s));
            Assert.Equal(3, cg.CodeTmpltTotalCount);
            RunJob(() => cg.CodeGen());
            Assert.Contains("logic page", Generated("grH3.html"));
            // With key2 set, the index file name carries it as a suffix.
            Assert.Contains("popup('grH3.html')", Generated("ReferenceIndex_T.html"));
            Generated("grH1.html");
            Generated("grH2.html");

            // 生成済みの HTML がテンプレートより新しければ、検索結果には残るが生成対象にはならない
            var again = new CG_Html(w) { key2 = "T" };
            Assert.Equal(2, again.Srch(true).Count);
            Assert.Equal(0, again.CodeTmpltTotalCount);
        }

        [Fact]
        public void Rules_TemplateErrorNamesTheTemplateAndPart()
        {
            AddTable("MAM_LOC", "LOC_CD");
            var bad = T("geT1", "T", "ok");
            // The .spec part has a syntax error while .code is valid, so the error message must
            // name both the template id and the part.
            bad[".spec"] = "@{ int x = ; }";
            WriteTemplates(new DirectoryInfo(baseDir), bad);

            var cg = new CG_Table(w, "01");
            cg.LoadModel("MAM_LOC", "01");
            cg.Srch("MAM_LOC", false, CG_Tools.ReadCodeTemplatesFromJSON());
            Exception e = Assert.Throws<Exception>(() => cg.CodeGen(new CG_Table_Setting()));
            Assert.StartsWith("解析異常：geT1.spec", e.Message);
        }

        [Fact]
        public void GcgTree_ParsesTheDesignSheetAndGeneratesTheCode()
        {
            // A random type name gives each run its own GCG template and output folders, and the
            // finally block deletes both.
            string type = "Tst" + Guid.NewGuid().ToString("N").Substring(0, 8);
            DirectoryInfo tmpltDi = GCG_Tools.GetCodeTemplateDir(type);
            try
            {
                // The first leaf reads "no" from C2 for the head tag. The second reads "name" from
                // C4 downward with a line step of 1, building the items list.
                var leafs = new[] {
                    new GCG_Xls_Leaf_Def { markCol = "A", dockNameCol = "B", dockName = "Order", tagPass = "head", itemName = "no", cellCol = "C", cellLine = 2 },
                    new GCG_Xls_Leaf_Def { dockName = "Order", tagPass = "items", itemName = "name", cellCol = "C", cellLine = 4, lineStep = 1 },
                };
                // The template casts Model["head"] to a dictionary and Model["items"] to a list of
                // dictionaries, matching the shapes the parser produces from the leaf definitions.
                var rpt = T("gxF1", "F1", "No=@(((Dictionary<string, object>)Model[\"head\"])[\"no\"])\n@foreach (var r in (List<Dictionary<string, object>>)Model[\"items\"]) {\n<text>item @r[\"name\"];</text>\n}");
                WriteTemplates(tmpltDi, rpt, T("gxF2", "F2", "other form"));
                WriteTracked(GCG_Tools.GetLeafDefJSONFile(type, "F1").FullName, JsonConvert.SerializeObject(leafs));

                // 設計書: A列「*」B列 Dock 名、C2 に受注番号、C4 から下に明細
                string book = Xlsx(Path.Combine(root, "design.xlsx"), "Sheet1",
                    1, 1, "*", 1, 2, "Order", 2, 2, "受注番号", 2, 3, "ORD001", 3, 2, "明細", 4, 3, "apple", 5, 3, "pear");
                Excel.Workbook wb = ExcelTools.OpenWorkBook(new Excel.Application(), book, false, true);
                Excel.Worksheet sheet = wb.Worksheets[1];
                Dictionary<string, object> model = new GCGXlsxSheet(w).Parse(sheet, GCG_Tools.ReadLeafDefJSON(GCG_Tools.GetLeafDefJSONFile(type, "F1")));
                var param = new GCG_Xls_Rpt.SrchParam { excelFullFileNm = book, selectedSheetNm = sheet.Name, Key1 = "F1" };
                // The workbook is closed once the model is parsed; code generation needs only the
                // model and the search params.
                ExcelTools.Close(wb);

                // Key1 F1 selects gxF1, and gxF2 with key1 F2 is left out.
                List<GCodeTemplate> lst = GCG_Xls_Rpt.Srch(param, GCG_Tools.ReadCodeTemplatesFromJSON(type));
                RunJob(() => new GCG_Xls_Rpt(w).CodeGen(type, param, model, lst));

                Assert.Equal(new[] { "gxF1" }, lst.Select(t => t.id));
                // The output name joins the workbook name without its extension, the sheet name
                // and the template id.
                string html = File.ReadAllText(Path.Combine(GCG_Tools.GetCodeGenDir(type).FullName, "design_" + param.selectedSheetNm + "_gxF1.html"));
                Assert.Contains("No=ORD001", html);
                Assert.Contains("item apple;", html);
                Assert.Contains("item pear;", html);
            }
            finally
            {
                tmpltDi.Delete(true);
                GCG_Tools.GetCodeGenDir(type).Delete(true);
            }
        }

        [Fact]
        public void Rules_GcgTemplateSelectionAndFiles()
        {
            var all = new List<GCodeTemplate> {
                new GCodeTemplate { id = "a", key1 = "f1" },
                new GCodeTemplate { id = "b", key1 = "F2", key1_val = "F1" },
                new GCodeTemplate { id = "c", key1 = "F2", key1_val = "*" },
                new GCodeTemplate { id = "d", key1 = "F2", sample = "c" },
                new GCodeTemplate { id = "e", key1 = "F2" },
            };
            // Trace: a matches through key1 "f1" without regard to case, b through key1_val F1, c
            // through key1_val "*", and d, which has only sample set, is also taken. e has none of
            // these and is left out, giving "abcd".
            Assert.Equal("abcd", string.Concat(GCG_Xls_Rpt.Srch(new GCG_Xls_Rpt.SrchParam { Key1 = "F1" }, all).Select(t => t.id)));

            // テンプレートの各ファイルは種別のフォルダから読む。.code が無ければ不完全
            string type = "Tst" + Guid.NewGuid().ToString("N").Substring(0, 8);
            DirectoryInfo di = GCG_Tools.GetCodeTemplateDir(type);
            try
            {
                var t1 = T("gfA", "F1", "code");
                // The include marker is replaced by the content of global_variables.cs, so the
                // spec becomes "int g; spec".
                t1[".spec"] = "//__Include(\"global_variables.cs\")__ spec";
                t1[".keyword"] = "kw";
                // gfB has a .spec file but no .code file and no key1 or title.
                WriteTemplates(di, t1, new Dictionary<string, string> { { "id", "gfB" }, { ".spec", "no code" } });
                // This file is not tracked, but it sits in the type folder that the finally block
                // deletes.
                File.WriteAllText(Path.Combine(di.FullName, "global_variables.cs"), "int g;");
                List<GCodeTemplate> lst = GCG_Tools.ReadCodeTemplatesFromJSON(type);

                Assert.True(GCG_Tools.CompleteCodeTemplate(type, lst[0]));
                Assert.Equal("int g; spec", lst[0].spec);
                Assert.Equal("kw", lst[0].keyword);
                // Without a .code file the template is reported incomplete, and its spec stays
                // null even though gfB.spec exists.
                Assert.False(GCG_Tools.CompleteCodeTemplate(type, lst[1]));
                Assert.Null(lst[1].spec);
            }
            finally
            {
                di.Delete(true);
            }
        }
    }
}
