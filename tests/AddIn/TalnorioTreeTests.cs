/*
 * Tests for the data and view-model classes behind the TALNORIO template tree. LoadTree writes a
 * JSON template list into the tool's code template folder, has DialogTALNORIOTreeRoot load it for
 * version 7.0.2, and hands the result to DialogTALNORIOTreeModel. The tests then check tree
 * lookups, fitness marks, checked leaves and the AI result node. Other tests cover
 * SetCurrentObject's change notifications, the preselection of the newest GCG spec history entry,
 * and target handling in DialogSpecRefPasteViewModel. The collection attribute runs this class in
 * sequence with other classes that write the same folder.
 */
using BELTETO.MelleLio.DB;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Xunit;

namespace MC7_DB_ASST.Tests.AddIn
{
    // TALNORIO のコードテンプレートの木（ツールのフォルダの GCodeTemplates.json から作る）と、その画面のビュー用クラス。
    // 検索語による葉の絞り込みそのものは画面（WPF）側にあり、Mono では読み込めないため、木とビュー用クラスを通す。
    [Collection("CodeTemplateFolder")]
    public class TalnorioTreeTests : IDisposable
    {
        /// <summary>
        /// This JSON file is deleted in Dispose so its templates do not leak into other tests.
        /// File.Delete does not throw for a missing file, so tests that never call LoadTree also
        /// dispose cleanly.
        /// </summary>
        private readonly string json = Path.Combine(CG_Tools.getCodeTemplateDir().FullName, "GCodeTemplates.json");

        public void Dispose()
        {
            File.Delete(json);
        }

        private static Dictionary<string, string> T(string id, string key1, string title, string ver_to = null)
        {
            var t = new Dictionary<string, string> { { "id", id }, { "key1", key1 }, { "title", title } };
            // A ver_to key is written only when given, so in the first test only T003 carries one.
            if (ver_to != null) t["ver_to"] = ver_to;
            return t;
        }

        /// <summary>テンプレートを書き、画面を開くときと同じく木を読み込んでビュー用クラスに渡す</summary>
        private DialogTALNORIOTreeModel LoadTree(params Dictionary<string, string>[] tmplts)
        {
            // DirectoryInfo.Create does nothing if the folder already exists, so it can run before
            // every write.
            CG_Tools.getCodeTemplateDir().Create();
            File.WriteAllText(json, JsonConvert.SerializeObject(tmplts));
            // Version 7.0.2 is above T003's ver_to of 6.0, which is why T003 is left out of the
            // tree.
            var root = new DialogTALNORIOTreeRoot(MCVerTools.GetVerNum("7.0.2", true));
            root.LoadTmpltAll();
            // The model does no loading itself. It only receives the full template list and the
            // root node's children.
            return new DialogTALNORIOTreeModel { lstCdTemplateAll = root.lstCdTemplateAll, TreeItems = root.rootNode.Children };
        }

        [Fact]
        public void TalnorioTree_GroupsTemplatesByKey1AndMarksTheMatchedLeaves()
        {
            // id のないテンプレートは key1 の区分（木の最上位）を表す
            var model = LoadTree(
                T("", "T", "テーブル"),
                T("", "P", "画面"),
                T("T001", "T", "テーブル・検索・一覧取得"),
                T("T002", "T", "テーブル・更新・登録処理"),
                T("T003", "T", "テーブル・更新・旧版", ver_to: "6.0"),
                T("P001", "P", "画面・ボタン・押下処理"));

            // The top-level names are built as "key1：title" from the id-less templates, in the
            // order they were written.
            Assert.Equal(new[] { "T：テーブル", "P：画面" }, model.TreeItems.Select(i => i.Name));
            // key1 → カタログ → セクション → 葉。版の合わない T003 は入らない
            DialogTALNORIOTreeItem tables = model.GetDialogTALNORIOTreeItem("t");
            Assert.Equal("テーブル", tables.Children.Single().Name);
            // Titles split on "・". For example, "テーブル・検索・一覧取得" gives catalog テーブル, section 検索 and
            // leaf 一覧取得, which is why T001 and T002 share one catalog node.
            Assert.Equal(new[] { "検索", "更新" }, tables.Children[0].Children.Select(i => i.Name));
            List<DialogTALNORIOTreeItem> leaves = tables.GetAllLeafLst();
            Assert.Equal(new[] { "T001", "T002" }, leaves.Select(l => l.TemplateId));
            Assert.Equal("一覧取得", leaves[0].Name);

            // テーブルのモデルに合ったテンプレート（T002）の葉だけに適合が付く
            model.SetFitness(new List<CodeTemplate> { leaves[1].CodeTmplt }, null);
            // The fitness list spans all three defined leaves in tree order (T001, T002, P001).
            // Only T002, the template passed in, gets ✔ and the rest stay null.
            Assert.Equal(new string[] { null, "✔", null }, model.GetAllLeafLst().Select(l => l.Fitness));

            // チェックした葉がコード生成に渡る
            leaves[1].IsChecked = true;
            model.GetDialogTALNORIOTreeItem("P").GetAllLeafLst()[0].IsChecked = true;
            // Although the call is made with "T", the checked P001 leaf under the P node is
            // returned too, after T002.
            Assert.Equal(new[] { "T002", "P001" }, model.GetCheckedLeafLst("T", null).Select(l => l.TemplateId));
        }

        [Fact]
        public void AiResultNode_IsCreatedOnceOnTopAndLeftOutOfTheDefinedLeaves()
        {
            var model = LoadTree(T("", "T", "テーブル"), T("T001", "T", "テーブル・検索・一覧取得"));

            // Passing true creates the node with the "searching" label and puts it first in
            // TreeItems.
            DialogTALNORIOTreeItem ai = model.GetDialogTALNORIOTreeItemAI(true);
            Assert.Same(ai, model.TreeItems[0]);
            Assert.Equal("AI：検索中・・・", ai.Name);
            ai.Children.Add(DialogTALNORIOTreeRoot.CreateLeafNode(ai, CG_Tools.GetCodeTemplate(model.lstCdTemplateAll, "T001")));

            // Passing false returns the same node and relabels it, and no second AI node is added,
            // so TreeItems still holds two entries.
            Assert.Same(ai, model.GetDialogTALNORIOTreeItemAI(false));
            Assert.Equal("AI：検索結果", ai.Name);
            Assert.Equal(2, model.TreeItems.Count);
            // AI の結果は定義の葉に数えない（AI検索へ送る葉、同じ id の葉の検索）
            Assert.Same(model.TreeItems[1], model.GetAllLeafLst(true, "T001").Single().Parent.Parent.Parent);
            Assert.Equal(2, model.GetAllLeafLst(false, "T001").Count);
            // 別の key1 の親の下では "key1：タイトル" と表示する
            Assert.Equal("T：テーブル・検索・一覧取得", ai.Children[0].Name);
        }

        [Fact]
        public void SetCurrentObject_KeepsOneEntryPerTitleAndRenewsTheList()
        {
            var model = new DialogTALNORIOTreeModel();
            var changed = new List<string>();
            model.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            var first = new CG_Table.SrchParam { tblNm = "MS_ITEM" };
            var second = new CG_Table.SrchParam { tblNm = "MS_ITEM" };

            // Both search params have the same table and therefore the same Title, so the second
            // replaces the first in a new dictionary instead of adding an entry. Across both calls
            // three notifications arrive, and SelectedObjectTitle is announced only once.
            model.SetCurrentObject(first);
            var before = model.dictSrchParam;
            model.SetCurrentObject(second);

            Assert.Same(second, model.dictSrchParam.Single().Value);
            Assert.NotSame(before, model.dictSrchParam);
            Assert.Equal(first.Title, model.SelectedObjectTitle);
            Assert.Equal(new[] { "dictSrchParam", "SelectedObjectTitle", "dictSrchParam" }, changed);
        }

        // GCG の画面を開くと、仕様の履歴のうち最後に使った仕様を選んでおく
        [Fact]
        public void GcgInitLstObject_PreselectsTheMostRecentlyUsedSpec()
        {
            // Entries are added straight to the history list for type "TST", which InitLstObject
            // below reads. The finally block clears the list so other tests never see these
            // entries.
            List<DialogGCGTreeModel_SpecHistory> hist = Env.GetLstHistoryGCGSpec("TST");
            try
            {
                hist.Add(new DialogGCGTreeModel_SpecHistory { FileNm = "a.xlsx", SheetNm = "Old", time = DateTime.Now.AddDays(-2) });
                // "New" is both the later entry and the more recent time, one hour ago against two
                // days ago.
                hist.Add(new DialogGCGTreeModel_SpecHistory { FileNm = "a.xlsx", SheetNm = "New", time = DateTime.Now.AddHours(-1) });
                var model = new DialogGCGTreeModel { srcGCGType = "TST" };
                model.InitLstObject();
                // Titles are compared by building a SrchParam for the expected file and sheet
                // instead of writing the title text out.
                Assert.Equal(new GCG_Xls_Rpt.SrchParam { excelFullFileNm = "a.xlsx", selectedSheetNm = "New" }.Title, model.SelectedObjectTitle);
            }
            finally
            {
                hist.Clear();
            }
        }

        [Fact]
        public void SpecRefPasteTargets_AreUniqueByKeyAndOnlyCheckedOnesAreTaken()
        {
            var vm = new DialogSpecRefPasteViewModel();
            vm.AddTgt("P", "MSBBN0010", "Head", null);
            // Adding the same four values again is ignored, so only two targets remain.
            vm.AddTgt("P", "MSBBN0010", "Head", null);
            vm.AddTgt("L", "MSBCL0010", "Srch01", "blk");

            Assert.Equal(2, vm.tgts.Count);
            // ChkTgt returns null for a target that exists but is not checked.
            Assert.Null(vm.ChkTgt("P", "MSBBN0010", "Head", null));
            vm.tgts[1].ischecked = true;
            // A different fourth value finds nothing, so all four values take part in the match.
            Assert.Null(vm.ChkTgt("L", "MSBCL0010", "Srch01", "other"));
            Assert.Same(vm.tgts[1], vm.ChkTgt("L", "MSBCL0010", "Srch01", "blk"));
            // The caption shows the last three values in brackets. The first value, "L", is not
            // part of it.
            Assert.Equal(new[] { "[MSBCL0010][Srch01][blk]" }, vm.checkedTgts.Select(t => t.caption));
        }
    }
}
