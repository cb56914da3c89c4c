/*
 * Window code-behind that shows a tree of code templates for one GCG type. The user can filter the
 * tree by keyword or by AI search, check templates to generate code, and open template files or
 * report workbooks. Every handler reads a DialogGCGTreeModel from DataContext, so Init must run
 * before any event fires. A search (from the input dialog or the search button) runs through
 * SrchLeaf. SrchLeaf prepares every leaf, then either calls SrchLeaf_AI or filters leaves with
 * SrchLeaf_TreeItem, and finally hides empty branches with SetInvisibleWhenNoLeaf.
 * _vector_index_id persists across AI searches, so later queries reuse the index returned by an
 * earlier one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using static BELTETO.MelleLio.DB.CG_Tools;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Diagnostics;
using BELTETO.MelleLio.DB;
using static BELTETO.MelleLio.DB.GCG_Xls_Rpt;
using BELTETO.TALNORIO.AIAPI;
namespace MC7_DB_ASST
{
    /// <summary>
    /// DialogGCGTree.xaml の相互作用ロジック
    /// </summary>
    public partial class DialogGCGTree : Window
    {


        /// <summary>
        /// Input dialog for the search key; assigned when the dialog opens and set back to null
        /// after an OK result.
        /// </summary>
        private DialogGCGInputTool ipt = null;

        /// <summary>
        /// Null until an AI response returns a non-empty vector index id. After that, every AI
        /// request for this window sends that id instead of the template list.
        /// </summary>
        private string _vector_index_id = null;
        public DialogGCGTree()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Binds the model and appends its GCG type in brackets to the title; a second call appends
        /// it again.
        /// </summary>
        public void Init(DialogGCGTreeModel viewModel)
        {
            base.DataContext = viewModel;

            Title += "【" + viewModel.srcGCGType + "】";
        }

        //クリックイベント_CheckBox
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            // The checkbox's DataContext is the bound tree item; checking it cascades to its
            // descendants.
            DialogGCGTreeItem item = (DialogGCGTreeItem)checkBox.DataContext;
            //再帰的に下位の子要素のチェック状態を変更
            item.UpdateChildChecked(true);
        }

        /// <summary>
        /// Clicking the search box opens the input dialog instead of allowing direct typing, seeded
        /// with the box's current text. On OK the value is trimmed, stored as SrchKey, recorded in
        /// the per-type history when non-empty, and a search runs with auto-expand.
        /// </summary>
        private void txtSrchKey_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            TextBox txtSrchKey = (TextBox)sender;
            DialogGCGTreeModel viewModel = (DialogGCGTreeModel)base.DataContext;

            ipt = new DialogGCGInputTool();
            ipt.DataContext = viewModel.srchKeyDialogInputToolModel;
            viewModel.srchKeyDialogInputToolModel.Val = txtSrchKey.Text;
            ipt.initModel();
            ipt.Owner = this;
            if (ipt.ShowDialog().GetValueOrDefault())
            {
                viewModel.srchKeyDialogInputToolModel.Val = viewModel.srchKeyDialogInputToolModel.Val.Trim();
                viewModel.SrchKey = viewModel.srchKeyDialogInputToolModel.Val;
                //履歴情報保存
                if (!string.IsNullOrEmpty(viewModel.srchKeyDialogInputToolModel.Val))
                {
                    // History list for this GCG type. It is mutated in place and then persisted by
                    // SaveHistoryGCGSrchKey.
                    List<History_GCG_SearchKey_History> lstHistory = Env.GetLstHistoryGCGSrchKey(viewModel.srcGCGType);

                    History_GCG_SearchKey_History history = History_GCG_SearchKey_History.GetHistory(lstHistory,viewModel.srchKeyDialogInputToolModel.Val);
                    // A new key is appended and the list is re-sorted case-insensitively. The
                    // dialog's suggestion list is then rebuilt from it. Example: "Alpha" and
                    // "beta" plus new "alpha2" gives "Alpha", "alpha2", "beta".
                    if (history == null)
                    {
                        history = new History_GCG_SearchKey_History();
                        //trimした値を使用
                        history.key = viewModel.srchKeyDialogInputToolModel.Val;
                        lstHistory.Add(history);
                        lstHistory.Sort((a, b) =>
                        {
                            return string.Compare(a.key, b.key, StringComparison.OrdinalIgnoreCase);
                        });
                        viewModel.srchKeyDialogInputToolModel.lstVal.Clear();
                        viewModel.srchKeyDialogInputToolModel.lstVal.AddRange(lstHistory.Select((h) =>
                        {
                            return h.key;
                        }).ToList());
                    }
                    // Runs for new and existing entries alike, so reusing a key raises its count
                    // and refreshes its time.
                    history.count++;
                    history.time = DateTime.Now;
                    Env.SaveHistoryGCGSrchKey(viewModel.srcGCGType);
                }
                ipt = null;
                // Search with auto-expand, so matching branches open after entering a key.
                SrchLeaf(true);
            }
        }

        /// <summary>
        /// Double-click flips the expansion of the whole subtree. The sender is cast to CheckBox,
        /// so the toggle element must be one.
        /// </summary>
        private void ToggleButton_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            DialogGCGTreeItem item = (DialogGCGTreeItem)checkBox.DataContext;
            if (item.IsExpanded)
            {
                item.CollapseAll(false);
            }
            else
            {
                item.ExpandAll(false);
            }
        }

        private void TemplateId_LinkClick(object sender, RoutedEventArgs e)
        {
            Hyperlink link = (Hyperlink)sender;
            // Generates code for this single template, whatever the checkbox states are.
            DialogGCGTreeItem item = (DialogGCGTreeItem)link.DataContext;
            DialogGCGTreeModel viewModel = (DialogGCGTreeModel)base.DataContext;
            List<DialogGCGTreeItem> lstItem = new List<DialogGCGTreeItem>();
            lstItem.Add(item);
            viewModel.OnGenCode(lstItem);
        }

        private void cmbObject_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Copies the selected object's Key1 into SelectedFormType when it has one, then runs
            // the model's change callback. Leaves are re-filtered without expanding only when that
            // callback exists and fit-only display is on.
            DialogGCGTreeModel viewModel = (DialogGCGTreeModel)base.DataContext;
            //SelectedFormType更新
            if (!string.IsNullOrEmpty(viewModel.SelectedObjectTitle))
            {
                // The dictionary indexer throws if the selected title is not a key.
                ISrchParam oSrchParam = viewModel.dictSrchParam[viewModel.SelectedObjectTitle];
                if (!string.IsNullOrEmpty(oSrchParam.Key1))
                {
                    viewModel.SelectedFormType = oSrchParam.Key1;
                }
            }
            if (viewModel.OnChangeObject != null)
            {
                viewModel.OnChangeObject();
                if (viewModel.FitOnlyDisplayFlg)
                {
                    SrchLeaf(false);
                }
            }
        }
        private void btnChooseObject_Click(object sender, RoutedEventArgs e)
        {
            DialogGCGTreeModel viewModel = (DialogGCGTreeModel)base.DataContext;
            viewModel.OnChooseObject();
        }

        private void btnCodeGen_Click(object sender, RoutedEventArgs e)
        {
            // Collects checked leaves filtered by the selected object's Key1 and Target. If none
            // match and CodeTemplate.isObjectRequired(key1, target) is true, it retries with key1
            // null but the same target. If the list is still empty, it reports MSG-112 instead of
            // generating.
            DialogGCGTreeModel viewModel = (DialogGCGTreeModel)base.DataContext;
            string key1 = null;
            string target = null;
            if (!string.IsNullOrEmpty(viewModel.SelectedObjectTitle))
            {
                ISrchParam oSrchParam = viewModel.dictSrchParam[viewModel.SelectedObjectTitle];
                key1 = oSrchParam.Key1;
                target = oSrchParam.Target;
            }

            List<DialogGCGTreeItem> lstSelectItem = viewModel.GetCheckedLeafLst(key1, target);
            if (lstSelectItem.Count == 0)
            {
                if (CodeTemplate.isObjectRequired(key1,target))
                {
                    lstSelectItem = viewModel.GetCheckedLeafLst(null, target);
                }
            }
            if (lstSelectItem.Count > 0)
            {
                viewModel.OnGenCode(lstSelectItem);
            }
            else
            {
                Env.ShowErr(string.Format("MSG-112: {0}を選択してください。", "コードテンプレート"), null, viewModel.funNm);
            }
        }

        private void chkExpandAll_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            // Only top-level items are visited here; ExpandAll and CollapseAll carry the change
            // down to their subtrees.
            foreach (object oSomethig in tv.Items)
            {
                DialogGCGTreeItem item = oSomethig as DialogGCGTreeItem;
                if (item != null)
                {
                    if (checkBox.IsChecked.GetValueOrDefault())
                    {
                        //再帰的に下位の子要素を展開
                        item.ExpandAll(false);
                    }
                    else
                    {
                        //再帰的に下位の子要素を折りたたみ
                        item.CollapseAll(false);
                    }
                }
            }
        }

        private void chkFitOnlyDisplay_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            // Re-applies the current filter with the new fit-only setting, without auto-expanding.
            SrchLeaf(false);
        }

        private async void btnSrch_Click(object sender, RoutedEventArgs e)
        {
            SrchLeaf(true);
        }

        /// <summary>
        /// Callers do not await this method. The AI request is awaited inside it, so visibility and
        /// the empty-result message reflect the AI results.
        /// </summary>
        private async void SrchLeaf(bool autoExpandFlg)
        {
            DialogGCGTreeModel viewModel = base.DataContext as DialogGCGTreeModel;
            List<DialogGCGTreeItem> lstLeaf = viewModel.GetAllLeafLst(true, null);
            // Every leaf is completed via CompleteCodeTemplate before any field is compared in the
            // filter below.
            foreach (DialogGCGTreeItem oLeaf in lstLeaf)
            {
                GCG_Tools.CompleteCodeTemplate(viewModel.srcGCGType, oLeaf.CodeTmplt);
            }
            if (!string.IsNullOrEmpty(viewModel.SrchKey))
            {
                viewModel.SrchKey = viewModel.SrchKey.Trim();
            }
            // In AI mode the AI search runs only for a non-empty key. Top-level items whose Key1
            // passes isDefTemplt are then filtered with a null key, so only the fit-only and
            // chosen-only rules apply to them. Without AI, all top-level items are filtered by the
            // key.
            if (viewModel.SrchAiFlg)
            {
                if (!string.IsNullOrEmpty(viewModel.SrchKey))
                {
                    await SrchLeaf_AI(viewModel);
                }
                foreach (DialogGCGTreeItem treeItem in viewModel.TreeItems)
                {
                    if (CodeTemplate.isDefTemplt(treeItem.Key1))
                    {
                        SrchLeaf_TreeItem(viewModel, treeItem, null, viewModel.SrchDetailFlg);
                    }
                }
            }
            else
            {
                foreach (DialogGCGTreeItem treeItem in viewModel.TreeItems)
                {
                    SrchLeaf_TreeItem(viewModel, treeItem, viewModel.SrchKey, viewModel.SrchDetailFlg);
                }
            }

            // Hides branches without visible leaves. With an empty key this applies to every
            // top-level item, which collapse on auto-expand. With a key in AI mode, only
            // isDefTemplt items are processed, leaving the AI result node's visibility as
            // SrchLeaf_AI set it. Keyword mode expands processed items so matches are shown; AI
            // mode collapses them.
            foreach (DialogGCGTreeItem treeItem in viewModel.TreeItems)
            {
                if (string.IsNullOrEmpty(viewModel.SrchKey))
                {
                    //リーフなし時不可視化
                    SetInvisibleWhenNoLeaf(treeItem);
                    if (autoExpandFlg)
                    {
                        treeItem.CollapseAll(true);
                    }
                }
                else
                {
                    if (!viewModel.SrchAiFlg || CodeTemplate.isDefTemplt(treeItem.Key1))
                    {
                        //リーフなし時不可視化
                        SetInvisibleWhenNoLeaf(treeItem);
                        if (autoExpandFlg)
                        {
                            if (viewModel.SrchAiFlg)
                            {
                                treeItem.CollapseAll(true);
                            }
                            else
                            {
                                treeItem.ExpandAll(false);
                            }
                        }
                    }
                }
            }

            // Counts visible leaves across the model; zero produces MSG-101.
            if (viewModel.GetVisibleLeafCount() == 0)
            {
                Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。", "コードテンプレート"), null, viewModel.funNm);
            }
        }
        private async Task SrchLeaf_AI(DialogGCGTreeModel oDialogGCGTreeModel)
        {
            //AI検索
            DialogGCGTreeItem oDialogGCGTreeItem = oDialogGCGTreeModel.GetDialogGCGTreeItemAI(true);

            oDialogGCGTreeItem.Children.Clear();
            oDialogGCGTreeItem.IsVisible = true;


            List<DialogGCGTreeItem> lstLeaf = oDialogGCGTreeModel.GetAllLeafLst(true, null);
            A0100 oInput;
            // The first request sends the template of every leaf, de-duplicated by id (leaves with
            // ids A, B, A send two templates). Later requests send only the stored index id with
            // the key.
            if (string.IsNullOrEmpty(_vector_index_id))
            {
                //1回目の検索
                List<GCodeTemplate> lstTemplate = new List<GCodeTemplate>();
                List<string> lstSearchedId = new List<string>();
                foreach (DialogGCGTreeItem oLeaf in lstLeaf)
                {
                    if (!lstSearchedId.Contains(oLeaf.CodeTmplt.id))
                    {
                        lstSearchedId.Add(oLeaf.CodeTmplt.id);
                        lstTemplate.Add(oLeaf.CodeTmplt);
                    }
                }
                oInput = AI_A0100.CreateInputObject(lstTemplate, oDialogGCGTreeModel.SrchKey);
            }
            else
            {
                oInput = AI_A0100.CreateInputObject(_vector_index_id, oDialogGCGTreeModel.SrchKey);
            }
            //実行
            AI_API oAI_API = new AI_API(Env.GetConfAiapiRootUri());
            try
            {
                A0100 oResult = await oAI_API.execAsync(oInput);
                // The id is stored only when non-empty, so a reply without one keeps the earlier
                // index.
                if (!string.IsNullOrEmpty(oResult.idxId.vector_index_id))
                {
                    _vector_index_id = oResult.idxId.vector_index_id;
                }
                if (oResult.results.Length > 0)
                {
                    string phrase_words = oResult.text.object_phrase;
                    if (!string.IsNullOrEmpty(phrase_words))
                    {
                        string[] lstPhrase = phrase_words.Split(new string[] { "、", ",", "：", ":", "[", "]", "(", ")", "「", "」", "（", "）" }, StringSplitOptions.RemoveEmptyEntries);
                    }

                    // Each result's text_id is resolved against lstCdTemplateAll and added as a
                    // new visible leaf under the AI node. Its colours and Fitness are copied from
                    // the first existing leaf for the same template id, when one exists.
                    foreach (A0100.ResultR results in oResult.results)
                    {
                        GCodeTemplate oCdTemplate = GCG_Tools.GetCodeTemplate(oDialogGCGTreeModel.lstCdTemplateAll, results.text_id);
                        DialogGCGTreeItem childItem = DialogGCGTreeRoot.CreateLeafNode(oDialogGCGTreeItem, oCdTemplate);
                        oDialogGCGTreeItem.Children.Add(childItem);
                        childItem.IsVisible = true;

                        //スコアは、テンプレートの最高スコアにする
                        List<DialogGCGTreeItem> lst = oDialogGCGTreeModel.GetAllLeafLst(true, oCdTemplate.id);
                        if (lst.Count > 0)
                        {
                            childItem.Brush = lst[0].Brush;
                            childItem.BorderBrush = lst[0].BorderBrush;
                            childItem.Fitness = lst[0].Fitness;
                        }

                    }
                }
                // Fetches the AI node again with false and expands its whole subtree to show the
                // results.
                oDialogGCGTreeItem = oDialogGCGTreeModel.GetDialogGCGTreeItemAI(false);
                oDialogGCGTreeItem.ExpandAll(true);
            }
            catch (Exception exp)
            {
                // On any failure the AI node's name shows its key1 and the exception message, and
                // the full exception goes to the error log. The node stays visible with whatever
                // children were added.
                oDialogGCGTreeItem.Name = string.Format("{0}：{1}",
                oDialogGCGTreeItem.CodeTmplt.key1, exp.Message + "詳細はエラーログを確認してください。");
                Log.WriteLine(exp.ToString(), Log.MessageType_ERROR);
            }
        }

        /// <summary>
        /// Only branch nodes (empty TemplateId) are changed here; leaves keep the visibility set by
        /// the filter. A branch is visible exactly when its GetVisibleLeafCount is non-zero.
        /// Recursion stops at leaves.
        /// </summary>
        private void SetInvisibleWhenNoLeaf(DialogGCGTreeItem oTreeItem)
        {
            if (string.IsNullOrEmpty(oTreeItem.TemplateId))
            {
                if (oTreeItem.GetVisibleLeafCount() == 0)
                {
                    oTreeItem.IsVisible = false;
                }
                else
                {
                    oTreeItem.IsVisible = true;
                }
                foreach (DialogGCGTreeItem oChildItem in oTreeItem.Children)
                {
                    SetInvisibleWhenNoLeaf(oChildItem);
                }
            }
        }

        /// <summary>
        /// Only nodes with a TemplateId are judged; branch nodes are passed through to their
        /// children. Rules apply in order: fit-only hides leaves without Fitness, chosen-only hides
        /// leaves whose IsChecked is false, an empty key shows the rest, and otherwise the key must
        /// match.
        /// </summary>
        private void SrchLeaf_TreeItem(DialogGCGTreeModel oDialogGCGTreeModel, DialogGCGTreeItem oTreeItem, string srckKey, bool srchDetailFlg)
        {
            if (!string.IsNullOrEmpty(oTreeItem.TemplateId))
            {
                if (oDialogGCGTreeModel.FitOnlyDisplayFlg && string.IsNullOrEmpty(oTreeItem.Fitness))
                {
                    oTreeItem.IsVisible = false;
                }
                else if (oDialogGCGTreeModel.SrchChooseFlg && oTreeItem.IsChecked == false)
                {
                    oTreeItem.IsVisible = false;
                }
                else
                {
                    //検索値が空の場合
                    if (string.IsNullOrEmpty(srckKey))
                    {
                        oTreeItem.IsVisible = true;
                    }
                    else
                    {
                        //検索値が含まれるかチェック
                        string[] findTargets = null;
                        //詳細検索
                        if (srchDetailFlg)
                        {
                            // Detail search also looks at the template's code and spec text, on
                            // top of the fields used in the normal search.
                            findTargets = new string[] {
                                oTreeItem.TemplateId,
                                oTreeItem.CodeTmplt.title,
                                oTreeItem.Version,
                                oTreeItem.CodeTmplt.keyword,
                                oTreeItem.CodeTmplt.code,
                                oTreeItem.CodeTmplt.desc,
                                oTreeItem.CodeTmplt.remark,
                                oTreeItem.CodeTmplt.spec
                            };
                        }
                        else
                        {
                            findTargets = new string[] {
                                oTreeItem.TemplateId,
                                oTreeItem.CodeTmplt.title,
                                oTreeItem.Version,
                                oTreeItem.CodeTmplt.keyword,
                                oTreeItem.CodeTmplt.desc,
                                oTreeItem.CodeTmplt.remark
                            };
                        }
                        // compareVal, called with these arguments, decides whether the key matches
                        // any of the target fields.
                        if (BELTETO.MelleLio.DB.Tools.compareVal(true, srckKey, null, findTargets, false))
                        {
                            //検索値が含まれる場合
                            oTreeItem.IsVisible = true;
                        }
                        else
                        {
                            //検索値が含まれない場合
                            oTreeItem.IsVisible = false;
                        }
                    }
                }
            }
            // Children are always visited, so nested items are filtered at every depth.
            foreach (DialogGCGTreeItem oChild in oTreeItem.Children)
            {
                SrchLeaf_TreeItem(oDialogGCGTreeModel, oChild, srckKey, srchDetailFlg);
            }
        }

        /// <summary>
        /// Resolves the template's file for the given extension and opens it with its associated
        /// program. If the file is missing, the user is asked (OK/Cancel) whether to create it.
        /// Items without a TemplateId do nothing.
        /// </summary>
        private void OpenTemplateFile(object sender, string ext)
        {
            DialogGCGTreeModel viewModel = base.DataContext as DialogGCGTreeModel;
            DialogGCGTreeItem item = ((FrameworkElement)sender).DataContext as DialogGCGTreeItem;
            if (item != null)
            {
                if (!string.IsNullOrEmpty(item.TemplateId))
                {
                    FileInfo file = GCG_Tools.GetCodeTemplate(viewModel.srcGCGType, item.TemplateId, ext);
                    if (file.Exists)
                    {
                        Process.Start(file.FullName);
                    }
                    else
                    {
                        if(System.Windows.Forms.MessageBox.Show(
                            string.Format("MSG-301: {0}が見つかりません。作成しますか？", file.Name), viewModel.funNm, System.Windows.Forms.MessageBoxButtons.OKCancel,System.Windows.Forms.MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.OK
                        ){
                            // Creates an empty file and closes the handle before the external
                            // program opens it.
                            file.CreateText().Close();
                            Process.Start(file.FullName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each context-menu handler opens one kind of template file, chosen by the extension key
        /// passed to OpenTemplateFile.
        /// </summary>
        private void MenuItem_Open_Code_Click(object sender, RoutedEventArgs e)
        {
            OpenTemplateFile(sender, "code");
        }

        private void MenuItem_Open_Desc_Click(object sender, RoutedEventArgs e)
        {
            OpenTemplateFile(sender, "desc");
        }

        private void MenuItem_Open_Rmk_Click(object sender, RoutedEventArgs e)
        {
            OpenTemplateFile(sender, "rmk");
        }

        private void MenuItem_Open_Keyword_Click(object sender, RoutedEventArgs e)
        {
            OpenTemplateFile(sender, "keyword");
        }

        private void MenuItem_Open_Spec_Click(object sender, RoutedEventArgs e)
        {
            OpenTemplateFile(sender, "spec");
        }

        private void cmbFormType_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Same flow as the object change: run the model callback, then re-filter only when the
            // callback exists and fit-only display is on.
            DialogGCGTreeModel viewModel = (DialogGCGTreeModel)base.DataContext;
            if (viewModel.OnChangeRpfDef != null)
            {
                viewModel.OnChangeRpfDef();
                if (viewModel.FitOnlyDisplayFlg)
                {
                    SrchLeaf(false);
                }
            }
        }

        private void btnOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            // Opens the folder containing the workbook for the selected object; does nothing when
            // no object is selected.
            DialogGCGTreeModel viewModel = base.DataContext as DialogGCGTreeModel;

            if (!string.IsNullOrEmpty(viewModel.SelectedObjectTitle))
            {
                GCG_Xls_Rpt.SrchParam oSrchParm = GCG_Xls_Rpt.SrchParam.CreateSrchParam(viewModel.SelectedObjectTitle);
                FileInfo fileName = new FileInfo(oSrchParm.excelFullFileNm);
                Process.Start(fileName.Directory.FullName);
            }
        }

        private void btnOpenRpt_Click(object sender, RoutedEventArgs e)
        {
            // With an object selected, its workbook is opened in excel.exe, or MSG-101 is shown if
            // the file is missing. With no object but a form type, the first report definition
            // with that form type is taken. Its templateNm is resolved inside the GCG type's
            // template directory and opened by file association; MSG-101 is shown if the file is
            // missing, MSG-304 if the name is unset.
            DialogGCGTreeModel oDialogGCGTreeModel = base.DataContext as DialogGCGTreeModel;
            if (!string.IsNullOrEmpty(oDialogGCGTreeModel.SelectedObjectTitle))
            {
                GCG_Xls_Rpt.SrchParam oSrchParm = GCG_Xls_Rpt.SrchParam.CreateSrchParam(oDialogGCGTreeModel.SelectedObjectTitle);
                FileInfo oFileInfoExcel = new FileInfo(oSrchParm.excelFullFileNm);
                //ファイル存在チェック
                if (oFileInfoExcel.Exists)
                {
                    Process.Start("excel.exe", oFileInfoExcel.FullName);
                }
                else
                {
                    Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。", oFileInfoExcel.FullName), null, oDialogGCGTreeModel.funNm);
                }
            }
            else if (!string.IsNullOrEmpty(oDialogGCGTreeModel.SelectedFormType))
            {
                //帳票作成
                GCG_Xls_Rpt_Def oDef = oDialogGCGTreeModel.lstRptDef.Where(r => r.formType == oDialogGCGTreeModel.SelectedFormType).FirstOrDefault();
                if (!string.IsNullOrEmpty(oDef.templateNm))
                {
                    FileInfo oFileInfoExcel = new FileInfo(Path.Combine(GCG_Tools.GetCodeTemplateDir(oDialogGCGTreeModel.srcGCGType).FullName, oDef.templateNm));
                    if (oFileInfoExcel.Exists)
                    {
                        Process.Start(oFileInfoExcel.FullName);
                    }
                    else
                    {
                        Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。", "実装仕様書のテンプレート[" + oFileInfoExcel.FullName + "]"), null, oDialogGCGTreeModel.funNm);
                    }
                }
                else
                {
                    Env.ShowErr(string.Format("MSG-304: {0}が未設定です。", "実装仕様書のテンプレート"), null, oDialogGCGTreeModel.funNm);
                }
            }
        }
    }
}
