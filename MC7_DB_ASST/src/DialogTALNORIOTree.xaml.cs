/*
 * Shows code templates as a checkable tree and filters it by a search key. SrchLeaf rebuilds the
 * template data, then either matches each leaf's fields against the key or sends the key to an AI
 * service. AI hits become children of a separate result node, while definition-template roots are
 * filtered without a key; container visibility is then derived from the visible leaves. Checked
 * leaves, or a clicked template link, go to the view model for code generation, and context menus
 * open a template's companion files. The DataContext view model holds the tree and search state;
 * the window keeps only the input dialog and the cached AI index id.
 */
using BELTETO.MelleLio.DB;
using static BELTETO.MelleLio.DB.CG_Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using BELTETO.TALNORIO.AIAPI;
using AI = BELTETO.TALNORIO.AIAPI.A0100;

namespace MC7_DB_ASST {
    /// <summary>
    /// DialogTALNORIOTree.xaml の相互作用ロジック
    /// </summary>
    public partial class DialogTALNORIOTree : Window {

        /// <summary>
        /// Input dialog held while the search-key editor is open; set back to null after a
        /// confirmed entry.
        /// </summary>
        private DialogInputTool ipt;
        /// <summary>
        /// Index id returned by the AI service. Once it is set, later AI searches send this id
        /// instead of the full template list, and it lasts for the life of the window.
        /// </summary>
        private String _vector_index_id;

        public DialogTALNORIOTree() {
            InitializeComponent();
        }

        /// <summary>
        /// Asks the clicked node's bound item to update its children's checked state, so one click
        /// cascades down the subtree.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e) {
            CheckBox chk = (CheckBox)sender;
            DialogTALNORIOTreeItem item = (DialogTALNORIOTreeItem)chk.DataContext;
            item.UpdateChildChecked(true);
        }

        /// <summary>
        /// Opens the input tool prefilled with the search box text and wires its table, panel and
        /// logic lookups to the view model. On OK it saves history according to the input type and
        /// reruns the search with auto-expand.
        /// </summary>
        private void txtSrchKey_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
            Cursor oldCurse = this.Cursor;
            TextBox txtSrchKey_Copy = (TextBox)sender;
            DialogTALNORIOTreeModel viewModel = (DialogTALNORIOTreeModel)this.DataContext;
            ipt = new DialogInputTool();
            ipt.DataContext = viewModel.srchKeyDialogInputToolModel;
            viewModel.srchKeyDialogInputToolModel.OnSelectTableInfo = (string tblNm) => { //テーブル名入力候補処理追加
                return viewModel.OnSelectTableInfo(tblNm);
            };
            viewModel.srchKeyDialogInputToolModel.OnSelectPanelDefs = (string defs) => {
                return viewModel.OnSelectPanelDefs(defs);
            };
            viewModel.srchKeyDialogInputToolModel.OnSelectLogicOpeId = (string moduleId) => {
                return viewModel.OnSelectLogicOpeId(moduleId);
            };
            viewModel.srchKeyDialogInputToolModel.Val = txtSrchKey_Copy.Text;
            ipt.initModel();
            ipt.Owner = this;
            if (ipt.ShowDialog() == true) {
                try {
                    this.Cursor = Cursors.Wait;
                    // Only plain key input is trimmed and copied into SrchKey. Table, panel and
                    // logic inputs leave SrchKey as it was and are resolved through the Choose
                    // calls below.
                    if (viewModel.srchKeyDialogInputToolModel.iptTyp == DialogInputToolModel.IptTyp.Key) { //通常入力のとき
                        viewModel.srchKeyDialogInputToolModel.Val = viewModel.srchKeyDialogInputToolModel.Val.Trim();
                        viewModel.SrchKey = viewModel.srchKeyDialogInputToolModel.Val;
                    }
                    if (!String.IsNullOrEmpty(viewModel.srchKeyDialogInputToolModel.Val)) {
                        if (viewModel.srchKeyDialogInputToolModel.iptTyp == DialogInputToolModel.IptTyp.Key) { //通常入力のとき
                            Env.AndSaveHistoryTALNORIOSrchKey(viewModel.srchKeyDialogInputToolModel.Val);
                        }
                        if (viewModel.srchKeyDialogInputToolModel.iptTyp == DialogInputToolModel.IptTyp.Table) {//テーブル名のとき
                            TableInfo selectitem = viewModel.OnChooseTableInfo(viewModel.srchKeyDialogInputToolModel.Val);
                            // If the chosen table, panel or logic object cannot be resolved, the
                            // method returns before saving history or searching. The finally block
                            // still restores the cursor.
                            if (selectitem == null) {
                                return;
                            }
                            Env.AndSaveHistoryTALNORIOSrchKey(viewModel.srchKeyDialogInputToolModel.Val);
                        }
                        if (viewModel.srchKeyDialogInputToolModel.iptTyp == DialogInputToolModel.IptTyp.PanelId) {
                            ISrchParam selectitem = viewModel.OnChoosePanelObject(viewModel.srchKeyDialogInputToolModel.Val);
                            if (selectitem == null) {
                                return;
                            }
                            Env.AndSaveHistoryTALNORIOSrchKey(viewModel.srchKeyDialogInputToolModel.Val);
                        }
                        if (viewModel.srchKeyDialogInputToolModel.iptTyp == DialogInputToolModel.IptTyp.LogicId) {
                            ISrchParam selectitem = viewModel.OnChooseLogicObject(viewModel.srchKeyDialogInputToolModel.Val);
                            if (selectitem == null) {
                                return;
                            }
                            // Logic input may hold a comma-separated value, and only the part
                            // before the first comma is saved; for example "L01,abc" stores "L01".
                            Env.AndSaveHistoryTALNORIOSrchKey(viewModel.srchKeyDialogInputToolModel.Val.Split(',')[0]);
                        }
                    }
                    ipt = null;
                    SrchLeaf(true);
                } finally {
                    this.Cursor = oldCurse;
                }
            }
        }

        /// <summary>
        /// Double-click toggles the whole subtree: an expanded item collapses everything below it,
        /// and a collapsed one expands everything.
        /// </summary>
        private void ToggleButton_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e) {
            CheckBox chk = (CheckBox)sender;
            DialogTALNORIOTreeItem item = (DialogTALNORIOTreeItem)chk.DataContext;
            if (item.IsExpanded) {
                item.CollapseAll(false);
            } else {
                item.ExpandAll(false);
            }
        }

        /// <summary>
        /// Generates code for just the clicked template, passed as a one-item list. The wait cursor
        /// is restored in finally even if generation throws.
        /// </summary>
        private void TemplateId_LinkClick(object sender, RoutedEventArgs e) {
            Hyperlink link = (Hyperlink)sender;
            DialogTALNORIOTreeItem oDialogTALNORIOTreeItem = (DialogTALNORIOTreeItem)link.DataContext;
            DialogTALNORIOTreeModel viewModel = (DialogTALNORIOTreeModel)this.DataContext;
            List<DialogTALNORIOTreeItem> checkedLeafLst = new List<DialogTALNORIOTreeItem>();
            checkedLeafLst.Add(oDialogTALNORIOTreeItem);
            Cursor oldCurse = this.Cursor;
            try {
                this.Cursor = Cursors.Wait;
                viewModel.OnGenCode(checkedLeafLst);
            } finally {
                this.Cursor = oldCurse;
            }
        }

        /// <summary>
        /// The fit-only filter hides leaves whose Fitness is empty. After the view model reacts to
        /// the new object, that filter is re-run without auto-expand, but only while fit-only
        /// display is on.
        /// </summary>
        private void cmbObject_Changed(object sender, SelectionChangedEventArgs e) {
            DialogTALNORIOTreeModel viewModel = (DialogTALNORIOTreeModel)this.DataContext;
            viewModel.OnChangeObject();
            if (viewModel.FitOnlyDisplayFlg) {
                SrchLeaf(false);
            }
        }

        private void btnChooseObject_Click(object sender, RoutedEventArgs e) {
            DialogTALNORIOTreeModel viewModel = (DialogTALNORIOTreeModel)this.DataContext;
            ISrchParam choosedItem = viewModel.OnChooseObject();
            if (choosedItem == null) {
                Env.ShowErr(string.Format("MSG-112: {0}を選択してください。", "操作対象"), null, viewModel.funNm);
                return;
            }
        }

        /// <summary>
        /// Filters the checked leaves by the selected object's Key1 and Target. When nothing
        /// matches and isObjectRequired holds for that pair, it retries with Key1 null, so only
        /// Target is used. With no selected title, both keys stay null.
        /// </summary>
        private void btnCodeGen_Click(object sender, RoutedEventArgs e) {
            DialogTALNORIOTreeModel viewModel = (DialogTALNORIOTreeModel)this.DataContext;
            string key1 = null;
            string key2 = null;
            if (!string.IsNullOrEmpty(viewModel.SelectedObjectTitle)) {
                // dictSrchParam is indexed directly, so a non-empty SelectedObjectTitle must be
                // one of its keys.
                ISrchParam selectedParam = viewModel.dictSrchParam[viewModel.SelectedObjectTitle];
                key1 = selectedParam.Key1;
                key2 = selectedParam.Target;
            }
            List<DialogTALNORIOTreeItem> checkedLeafLst = viewModel.GetCheckedLeafLst(key1, key2);
            if (checkedLeafLst.Count == 0 
                && CodeTemplate.isObjectRequired(key1, key2)){
                checkedLeafLst = viewModel.GetCheckedLeafLst(null,key2);
            }
            if (checkedLeafLst.Count > 0) {
                viewModel.OnGenCode(checkedLeafLst);
            } else {
                Env.ShowErr(string.Format("MSG-112: {0}を選択してください。", "コードテンプレート"), null, viewModel.funNm);
            }
        }

        /// <summary>
        /// Applies the checkbox state to every root in the tree control. Entries that are not tree
        /// items fail the as-cast and are skipped.
        /// </summary>
        private void chkExpandAll_Click(object sender, RoutedEventArgs e) {
            CheckBox chk = (CheckBox)sender;
            foreach (dynamic item in tv.Items) {
                DialogTALNORIOTreeItem oRootItem = item as DialogTALNORIOTreeItem;
                if (oRootItem != null) {
                    if (chk.IsChecked == true) {
                        oRootItem.ExpandAll(false);
                    } else {
                        oRootItem.CollapseAll(false);
                    }
                }
            }
        }

        /// <summary>
        /// Expands every root, passing true where chkExpandAll_Click passes false.
        /// </summary>
        private void btnExpand_Click(object sender, RoutedEventArgs e) {
            foreach (dynamic item in tv.Items) {
                DialogTALNORIOTreeItem oRootItem = item as DialogTALNORIOTreeItem;
                if (oRootItem != null) {
                    oRootItem.ExpandAll(true);
                }
            }
        }

        private void chkFitOnlyDisplay_Click(object sender, RoutedEventArgs e) {
            CheckBox chk = (CheckBox)sender;
            this.SrchLeaf(false);
        }

        /// <summary>
        /// Only visible top-level items take the header checkbox state and cascade it to their
        /// children; hidden items keep their own state.
        /// </summary>
        private void chkAll_Click(object sender, RoutedEventArgs e) {
            CheckBox chk = (CheckBox)sender;
            foreach (DialogTALNORIOTreeItem item in ((DialogTALNORIOTreeModel)this.DataContext).TreeItems) {
                if (item.IsVisible == true) {
                    item.IsChecked = chk.IsChecked;
                    item.UpdateChildChecked(true);
                }
            }

        }

        private async void btnSrch_Click(object sender, RoutedEventArgs e) {
            SrchLeaf(true);
        }
        /// <summary>
        /// Every leaf's template data is rebuilt through CompleteCodeTemplate and SrchKey is
        /// trimmed before filtering. In AI mode a non-empty key triggers the AI search, and
        /// definition-template roots are filtered with a null key, so only the fit-only and
        /// chosen-only rules apply to them. Otherwise every root is keyword-filtered. Container
        /// visibility and expansion follow, and a message appears when no leaf is visible.
        /// </summary>
        private async void SrchLeaf(Boolean autoExpandFlg) {
            DialogTALNORIOTreeModel viewModel = this.DataContext as DialogTALNORIOTreeModel;
            foreach (DialogTALNORIOTreeItem oItem in viewModel.GetAllLeafLst(true)) {//一応データクリアして作り直す
                CG_Tools.CompleteCodeTemplate(oItem.CodeTmplt);
            }
            if (!string.IsNullOrEmpty(viewModel.SrchKey)) {
                viewModel.SrchKey = viewModel.SrchKey.Trim();//前後空白は除去しておく;
            }
            if (viewModel.SrchAiFlg) {
                if (!string.IsNullOrEmpty(viewModel.SrchKey)) {
                    // OverrideCursor keeps the wait cursor across the await, and finally clears it
                    // even if the AI call fails.
                    Mouse.OverrideCursor = Cursors.Wait;
                    try {
                        await SrchLeaf_AI(viewModel);
                    } finally {
                        Mouse.OverrideCursor = null;
                    }
                }
                //定義情報もチェックを行う
                foreach (DialogTALNORIOTreeItem oItem in viewModel.TreeItems) {
                    if (CodeTemplate.isDefTemplt(oItem.Key1)) {
                        SrchLeaf_TreeItem(viewModel, oItem, null, viewModel.SrchDetailFlg);
                    }
                }
            } else {
                foreach (DialogTALNORIOTreeItem oItem in viewModel.TreeItems) {
                    SrchLeaf_TreeItem(viewModel, oItem, viewModel.SrchKey, viewModel.SrchDetailFlg);
                }
            }

            // With an empty key, each root gets its visibility recomputed and is collapsed when
            // autoExpandFlg is set. A keyword search does the same but expands the roots. In AI
            // mode only definition-template roots are touched and collapsed, so the AI result node
            // keeps the state SrchLeaf_AI left it in.
            foreach (DialogTALNORIOTreeItem oItem in viewModel.TreeItems) {
                if (string.IsNullOrEmpty(viewModel.SrchKey)) {
                    SetInvisibleWhenNoLeaf(oItem);
                    if (autoExpandFlg) {
                        oItem.CollapseAll(true);
                    }
                } else if (!viewModel.SrchAiFlg || CodeTemplate.isDefTemplt(oItem.Key1)) {
                    SetInvisibleWhenNoLeaf(oItem);
                    if (autoExpandFlg) {
                        if (viewModel.SrchAiFlg) {
                            oItem.CollapseAll(true);
                        } else {
                            oItem.ExpandAll(false);
                        }
                    }
                }
            }
            // Counted across the whole model after the visibility updates; the message ends the
            // search without further changes.
            if (viewModel.GetVisibleLeafCount() == 0) {
                Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。", "コードテンプレート"), null, viewModel.funNm);
                return;
            }
        }

        /// <summary>
        /// Fills the AI result node. It clears the node's children, then sends the search key with
        /// either the de-duplicated template list (first call) or the cached index id (later
        /// calls). Each result becomes a leaf that copies its colours and Fitness from an existing
        /// leaf of the same template. Failures are logged and shown in the node's name rather than
        /// rethrown.
        /// </summary>
        private async Task SrchLeaf_AI(DialogTALNORIOTreeModel oDialogTALNORIOTreeModel) {
            DialogTALNORIOTreeItem oDialogTALNORIOTreeItem = oDialogTALNORIOTreeModel.GetDialogTALNORIOTreeItemAI(true);
            oDialogTALNORIOTreeItem.Children.Clear();
            oDialogTALNORIOTreeItem.IsVisible = true;
            List<DialogTALNORIOTreeItem> lstLeaf = oDialogTALNORIOTreeModel.GetAllLeafLst(true);
            AI input;
            if (string.IsNullOrEmpty(_vector_index_id)) {
                List<CodeTemplate> lstCdTmp = new List<CodeTemplate>();
                List<string> lstTid = new List<string>();
                // A template shared by several leaves is sent once; leaves with ids A, B, A yield
                // the list [A, B].
                foreach (DialogTALNORIOTreeItem oItem in lstLeaf) {
                    if (!lstTid.Contains(oItem.CodeTmplt.id)) {
                        lstTid.Add(oItem.CodeTmplt.id);
                        lstCdTmp.Add(oItem.CodeTmplt);
                    }
                }
                input = AI_A0100.CreateInputObject(lstCdTmp, oDialogTALNORIOTreeModel.SrchKey);
            } else {
                input = AI_A0100.CreateInputObject(_vector_index_id, oDialogTALNORIOTreeModel.SrchKey);
            }

            AI_API api = new AI_API(Env.GetConfAiapiRootUri());
            try {
                AI output = await api.execAsync(input);
                // A non-empty index id from the response replaces the cached one, so the next call
                // takes the id path.
                if (!string.IsNullOrEmpty(output.idxId.vector_index_id)) {
                    _vector_index_id = output.idxId.vector_index_id;
                }
                if (output.results.Length > 0) {
                    if (!string.IsNullOrEmpty(output.text.object_phrase)) {
                        //[]()「」（）などになるのを避けるため、括弧類を大別で除去、途中の言葉をそのあと利用するので先に結果のみ取得
                        //今回は最後の形態素をテーブルと同じと判断していたので、ここで確保する。
                        string[] tableNmReplaced = output.text.object_phrase.Split(new string[] { "、", ",", "：", ":", "[", "]", "(", ")", "「", "」", "（", "）" }, StringSplitOptions.RemoveEmptyEntries);
                        // The last fragment left after splitting on commas, colons and brackets is
                        // looked up as a table name. For example, "order list (customer)" splits
                        // into "order list " and "customer", so "customer" is searched. Only the
                        // first matching table is saved to history.
                        var oTableInfos = oDialogTALNORIOTreeModel.OnSelectTableInfo(tableNmReplaced[tableNmReplaced.Length - 1]);
                        if (oTableInfos != null && oTableInfos.Count > 0) {
                            var oTable = oTableInfos[0];
                            Env.AndSaveHistoryTALNORIOSrchKey(oTable.g_tbl_nm);//対象セット
                        }
                    }

                    foreach (AI.ResultR oResultR in output.results) {
                        CodeTemplate oCodeTmplt = CG_Tools.GetCodeTemplate(oDialogTALNORIOTreeModel.lstCdTemplateAll, oResultR.text_id);
                        DialogTALNORIOTreeItem oNewItem = DialogTALNORIOTreeRoot.CreateLeafNode(oDialogTALNORIOTreeItem, oCodeTmplt);
                        oDialogTALNORIOTreeItem.Children.Add(oNewItem);
                        oNewItem.IsVisible = true;
                        // Finds the leaf already in the tree for this template so the new node
                        // shows the same brush, border and Fitness. Without a match, the new node
                        // keeps its defaults.
                        List<DialogTALNORIOTreeItem> oLeafItemLoop = oDialogTALNORIOTreeModel.GetAllLeafLst(true, oCodeTmplt.id);
                        if (oLeafItemLoop.Count > 0) {
                            oNewItem.Brush = oLeafItemLoop[0].Brush;
                            oNewItem.BorderBrush = oLeafItemLoop[0].BorderBrush;
                            oNewItem.Fitness = oLeafItemLoop[0].Fitness;
                        }
                    }
                }
                oDialogTALNORIOTreeItem = oDialogTALNORIOTreeModel.GetDialogTALNORIOTreeItemAI(false);
                oDialogTALNORIOTreeItem.ExpandAll(true);
            } catch (Exception ex) {
                // The error text goes into the AI node's name so it shows in the tree, and the
                // full exception goes to the error log.
                oDialogTALNORIOTreeItem.Name = $"{oDialogTALNORIOTreeItem.CodeTmplt.key1}：{ex.Message + "詳細はエラーログを確認してください。"}";
                Log.WriteLine(ex.ToString(), Log.MessageType_ERROR);
            }
        }

        /// <summary>
        /// Recursively shows a container only if some leaf below it is visible. Leaves, which have
        /// a non-empty TemplateId, are neither changed nor descended into.
        /// </summary>
        private void SetInvisibleWhenNoLeaf(DialogTALNORIOTreeItem oTreeItem) {
            if (string.IsNullOrEmpty(oTreeItem.TemplateId)) {
                if (oTreeItem.GetVisibleLeafCount() == 0) {
                    oTreeItem.IsVisible = false;
                } else {
                    oTreeItem.IsVisible = true;
                }
                foreach (DialogTALNORIOTreeItem oTreeChild in oTreeItem.Children) {
                    SetInvisibleWhenNoLeaf(oTreeChild);
                }
            }
        }
        /// <summary>
        /// Leaf rules apply in this order: fit-only hides a leaf with empty Fitness, then
        /// chosen-only hides an unchecked leaf, then an empty key shows the leaf. Otherwise the
        /// leaf is shown only when compareVal matches the key against its fields. Containers are
        /// not changed, but their children are always visited.
        /// </summary>
        private void SrchLeaf_TreeItem(DialogTALNORIOTreeModel oDialogTALNORIOTreeModel, DialogTALNORIOTreeItem oTreeItem, String srckKey, bool srchDetailFlg) {
            if (!string.IsNullOrEmpty(oTreeItem.TemplateId)) {
                if (oDialogTALNORIOTreeModel.FitOnlyDisplayFlg && string.IsNullOrEmpty(oTreeItem.Fitness)) {
                    oTreeItem.IsVisible = false;
                } else if (oDialogTALNORIOTreeModel.SrchChooseFlg && oTreeItem.IsChecked == false) {
                    oTreeItem.IsVisible = false;
                } else if (String.IsNullOrEmpty(srckKey)) {
                    oTreeItem.IsVisible = true;
                } else {
                    String[] valuesDetail;
                    // Detail search also matches the template's code and spec. Normal search
                    // covers the id, title, version, keyword, description and remark.
                    if (srchDetailFlg) {
                        valuesDetail = new string[] {
                                oTreeItem.TemplateId,
                                oTreeItem.CodeTmplt.title,
                                oTreeItem.Version,
                                oTreeItem.CodeTmplt.keyword,
                                oTreeItem.CodeTmplt.code,
                                oTreeItem.CodeTmplt.desc,
                                oTreeItem.CodeTmplt.remark,
                                oTreeItem.CodeTmplt.spec
                        };
                    } else {
                        valuesDetail = new string[] {
                                oTreeItem.TemplateId,
                                oTreeItem.CodeTmplt.title,
                                oTreeItem.Version,
                                oTreeItem.CodeTmplt.keyword,
                                oTreeItem.CodeTmplt.desc,
                                oTreeItem.CodeTmplt.remark,
                        };
                    }
                    if (BELTETO.MelleLio.DB.Tools.compareVal(true, srckKey, null, valuesDetail, false)) {
                        oTreeItem.IsVisible = true;
                    } else {
                        oTreeItem.IsVisible = false;
                    }
                }
            }
            //以下のノードも標示処理を実施
            foreach (DialogTALNORIOTreeItem oTreeChild in oTreeItem.Children) {
                SrchLeaf_TreeItem(oDialogTALNORIOTreeModel, oTreeChild, srckKey, srchDetailFlg);
            }
        }

        private void MenuItem_Open_Code_Click(object sender, RoutedEventArgs e) {
            OpenTemplateFile(sender, "code");
        }

        /// <summary>
        /// Opens the template's companion file for the given kind with the shell's default handler.
        /// If the file is missing, it asks with OK/Cancel and on OK creates an empty file before
        /// opening it. Items without a TemplateId do nothing.
        /// </summary>
        private void OpenTemplateFile(object sender, string ext) {
            DialogTALNORIOTreeModel viewModel = this.DataContext as DialogTALNORIOTreeModel;
            DialogTALNORIOTreeItem Item = ((FrameworkElement)sender).DataContext as DialogTALNORIOTreeItem;
            if (Item != null) {
                if (!string.IsNullOrEmpty(Item.TemplateId)) {
                    var file = CG_Tools.GetCodeTemplate(Item.TemplateId, ext);
                    if (file.Exists) {
                        System.Diagnostics.Process.Start(file.FullName);
                    } else {
                        string strMsg = string.Format("MSG-301: {0}が見つかりません。作成しますか？", file.Name);
                        System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(strMsg, viewModel.funNm, System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                        if (result == System.Windows.Forms.DialogResult.OK) {
                            // The writer is closed at once so the new file is not held open when
                            // the external program starts.
                            System.IO.File.CreateText(file.FullName).Close();
                            System.Diagnostics.Process.Start(file.FullName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each menu handler differs only in the file kind it passes to OpenTemplateFile.
        /// </summary>
        private void MenuItem_Open_Desc_Click(object sender, RoutedEventArgs e) {
            OpenTemplateFile(sender, "desc");
        }
        private void MenuItem_Open_Rmk_Click(object sender, RoutedEventArgs e) {
            OpenTemplateFile(sender, "rmk");
        }
        private void MenuItem_Open_Keyword_Click(object sender, RoutedEventArgs e) {
            OpenTemplateFile(sender, "keyword");
        }
        private void MenuItem_Open_Spec_Click(object sender, RoutedEventArgs e) {
            OpenTemplateFile(sender, "spec");
        }

    }
}
