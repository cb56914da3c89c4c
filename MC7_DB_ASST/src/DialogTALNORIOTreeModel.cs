/*
 * View model for a dialog that shows code templates as a tree and tracks the objects they apply
 * to. TreeItems holds top-level items; an item with a TemplateId is a leaf, any other is a group
 * whose deeper levels are handled by the item's own recursive methods, which the query methods
 * here call after filtering the top level. Delegate fields let the caller supply lookups, object
 * selection and code generation. Reference counts flow from the shared history list into leaves
 * through InitRefCountByHistory and back through SetReferenceCount, which also saves the history.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using BELTETO.MelleLio.DB;
using static BELTETO.MelleLio.DB.CG_Tools;

namespace MC7_DB_ASST
{
    /// <summary>
    /// DialogTALNORIOTree のビュー用クラス。操作対象（テーブル・画面・ロジック）、検索条件と
    /// コードテンプレートの木 TreeItems を持つ。参照回数の履歴は Env.lstHistoryTALNORIORef に保存する。
    /// On… は呼び出し元（Ribbon.OnActionBtnCreateTALNORIO）が設定する。
    /// </summary>
    public class DialogTALNORIOTreeModel : INotifyPropertyChanged
    {
        public string funNm;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #region SelectedObjectTitle
        private string _SelectedObjectTitle;
        public string SelectedObjectTitle
        {
            get
            {
                return _SelectedObjectTitle;
            }
            set
            {
                if (_SelectedObjectTitle == value)
                {
                    return;
                }
                _SelectedObjectTitle = value;
                OnPropertyChanged("SelectedObjectTitle");
            }
        }
        #endregion

        #region dictSrchParam
        /// <summary>
        /// 操作対象の一覧（キーはタイトル）。画面の一覧は Keys に結び付くので、変更は作り直して通知する。
        /// </summary>
        private SortedDictionary<string, ISrchParam> _dictSrchParam = new SortedDictionary<string, ISrchParam>();
        /// <summary>
        /// The setter compares dictionary references, so adding to the existing dictionary in place
        /// would raise no notification; SetCurrentObject copies instead.
        /// </summary>
        public SortedDictionary<string, ISrchParam> dictSrchParam
        {
            get
            {
                return _dictSrchParam;
            }
            set
            {
                if (_dictSrchParam == value)
                {
                    return;
                }
                _dictSrchParam = value;
                OnPropertyChanged("dictSrchParam");
            }
        }
        #endregion

        #region SrchKey
        private string _SrchKey;
        public string SrchKey
        {
            get
            {
                return _SrchKey;
            }
            set
            {
                if (_SrchKey == value)
                {
                    return;
                }
                _SrchKey = value;
                OnPropertyChanged("SrchKey");
            }
        }
        #endregion

        #region SrchChooseFlg
        private bool _SrchChooseFlg;
        public bool SrchChooseFlg
        {
            get
            {
                return _SrchChooseFlg;
            }
            set
            {
                if (_SrchChooseFlg == value)
                {
                    return;
                }
                _SrchChooseFlg = value;
                OnPropertyChanged("SrchChooseFlg");
            }
        }
        #endregion

        #region SrchDetailFlg
        private bool _SrchDetailFlg;
        public bool SrchDetailFlg
        {
            get
            {
                return _SrchDetailFlg;
            }
            set
            {
                if (_SrchDetailFlg == value)
                {
                    return;
                }
                _SrchDetailFlg = value;
                OnPropertyChanged("SrchDetailFlg");
            }
        }
        #endregion

        #region SrchAiFlg
        private bool _SrchAiFlg;
        public bool SrchAiFlg
        {
            get
            {
                return _SrchAiFlg;
            }
            set
            {
                if (_SrchAiFlg == value)
                {
                    return;
                }
                _SrchAiFlg = value;
                OnPropertyChanged("SrchAiFlg");
            }
        }
        #endregion

        #region FitOnlyDisplayFlg
        private bool _FitOnlyDisplayFlg;
        public bool FitOnlyDisplayFlg
        {
            get
            {
                return _FitOnlyDisplayFlg;
            }
            set
            {
                if (_FitOnlyDisplayFlg == value)
                {
                    return;
                }
                _FitOnlyDisplayFlg = value;
                OnPropertyChanged("FitOnlyDisplayFlg");
            }
        }
        #endregion

        #region TreeItems
        /// <summary>
        /// Starts null; the leaf and lookup methods below iterate it directly, so it must be
        /// assigned before any of them is called.
        /// </summary>
        private ObservableCollection<DialogTALNORIOTreeItem> _TreeItems;
        public ObservableCollection<DialogTALNORIOTreeItem> TreeItems
        {
            get
            {
                return _TreeItems;
            }
            set
            {
                if (_TreeItems == value)
                {
                    return;
                }
                _TreeItems = value;
                OnPropertyChanged("TreeItems");
            }
        }
        #endregion

        public List<CodeTemplate> lstCdTemplateAll;

        /// <summary>
        /// Created eagerly so it is never null when the search key input is shown.
        /// </summary>
        public DialogInputToolModel srchKeyDialogInputToolModel = new DialogInputToolModel();

        // 入力候補
        public Func<string, List<TableInfo>> OnSelectTableInfo;
        public Func<string, ISrchParam> OnSelectPanelDefs;
        public Func<string, List<string>> OnSelectLogicOpeId;
        // 入力値から操作対象を決める
        public Func<string, TableInfo> OnChooseTableInfo;
        public Func<string, ISrchParam> OnChoosePanelObject;
        public Func<string, ISrchParam> OnChooseLogicObject;
        public Func<ISrchParam> OnChooseObject;
        public Action OnChangeObject;
        public Action<List<DialogTALNORIOTreeItem>> OnGenCode;

        /// <summary>
        /// 操作対象を一覧に加えて（同じタイトルは置き換え）選択する。
        /// </summary>
        public void SetCurrentObject(ISrchParam param)
        {
            // Copying yields a new reference, which passes the setter's reference check and
            // triggers the notification the Keys binding needs.
            var dict = new SortedDictionary<string, ISrchParam>(dictSrchParam);
            // The indexer replaces an existing title instead of throwing as Add would: with titles
            // {A, B}, adding B keeps two entries, adding C makes three.
            dict[param.Title] = param;
            dictSrchParam = dict;
            // Set after the dictionary so the title is already among the new keys when the
            // selection binding updates.
            SelectedObjectTitle = param.Title;
        }

        /// <summary>
        /// TemplateId は大文字小文字も含めて一致させる。createFlg のとき、ない場合は作って一覧に加える（保存はしない）。
        /// </summary>
        public static DialogTALNORIOTreeModel_History GetRefHistory(string TemplateId, bool createFlg)
        {
            // Find returns the first match or null; string.Equals is ordinal and case-sensitive,
            // and a null TemplateId argument never matches.
            DialogTALNORIOTreeModel_History references = Env.lstHistoryTALNORIORef.Find(x => x.TemplateId.Equals(TemplateId));
            if (createFlg && references == null)
            {
                references = new DialogTALNORIOTreeModel_History();
                references.TemplateId = TemplateId;
                // The new entry exists only in memory; SetReferenceCount saves the list after
                // updating it.
                Env.lstHistoryTALNORIORef.Add(references);
            }
            return references;
        }

        /// <summary>
        /// Counts visible leaves: a top-level leaf adds 1 if visible, a group adds its own
        /// recursive count. Example: a visible leaf plus a group with three visible leaves gives 4.
        /// A top-level group's own IsVisible is not checked here.
        /// </summary>
        public int GetVisibleLeafCount()
        {
            int visibleLeafCount = 0;
            foreach (DialogTALNORIOTreeItem child in this.TreeItems)
            {
                if (!string.IsNullOrEmpty(child.TemplateId))
                {
                    if (child.IsVisible)
                        ++visibleLeafCount;
                }
                else
                    visibleLeafCount += child.GetVisibleLeafCount();
            }
            return visibleLeafCount;
        }

        /// <summary>
        /// defOnlyFlg のとき、Key1 が CodeTemplate.isDefTemplt を満たさない最上位の項目（AI検索結果など）は
        /// 配下ごと除く。templateId を指定した場合はその葉のみ。
        /// </summary>
        public List<DialogTALNORIOTreeItem> GetAllLeafLst(bool defOnlyFlg = true, string templateId = null)
        {
            // defOnlyFlg false keeps every top-level item, which InitRefCountByHistory and
            // SetReferenceCount rely on to reach all leaves.
            List<DialogTALNORIOTreeItem> allLeafLst = new List<DialogTALNORIOTreeItem>();
            foreach (DialogTALNORIOTreeItem child in this.TreeItems)
            {
                if (!defOnlyFlg || CodeTemplate.isDefTemplt(child.Key1))
                {
                    if (!string.IsNullOrEmpty(child.TemplateId))
                    {
                        // A top-level leaf whose id does not match falls through to its own
                        // GetAllLeafLst, the same call used for groups.
                        if (string.IsNullOrEmpty(templateId) || child.TemplateId == templateId)
                        {
                            allLeafLst.Add(child);
                            continue;
                        }
                    }
                    allLeafLst.AddRange(child.GetAllLeafLst(templateId));
                }
            }
            return allLeafLst;
        }

        /// <summary>
        /// チェックされた葉を返す。最上位の項目は、オブジェクト指定の要否が key1 と同じもの、または key1 が
        /// オブジェクト指定を要し、その項目が key1 のもの（Key1 か key1_val が一致、key1_val が "*"）を読む。
        /// </summary>
        public List<DialogTALNORIOTreeItem> GetCheckedLeafLst(string key1, string target)
        {
            List<DialogTALNORIOTreeItem> leafLst = new List<DialogTALNORIOTreeItem>();
            // deepFlg decides which top-level items are read. If key1 does not require an object,
            // only items that also do not require one are read. If it does, items requiring an
            // object are read, plus any item IsKey1Of matches.
            bool deepFlg = CodeTemplate.isObjectRequired(key1, target);
            foreach (DialogTALNORIOTreeItem child in this.TreeItems)
            {
                if (deepFlg == CodeTemplate.isObjectRequired(child.Key1, target)
                    || (deepFlg && IsKey1Of(child, key1)))
                {
                    if (!string.IsNullOrEmpty(child.TemplateId))
                    {
                        // A top-level leaf is collected directly; a group returns its checked
                        // leaves recursively.
                        if (child.IsChecked == true)
                            leafLst.Add(child);
                    }
                    else
                        leafLst.AddRange(child.GetCheckedLeafLst());
                }
            }
            return leafLst;
        }

        private static bool IsKey1Of(DialogTALNORIOTreeItem item, string key1)
        {
            // key1_val is taken from the template, or null when the item has none. The first two
            // comparisons ignore case ("tbl" matches "TBL"); a key1_val of exactly "*" matches any
            // key1. Two nulls compare equal, so a null key1 matches an item with a null Key1.
            string key1_val = item.CodeTmplt == null ? null : ((GCodeTemplate)item.CodeTmplt).key1_val;
            return string.Equals(key1, item.Key1, StringComparison.OrdinalIgnoreCase)
                || string.Equals(key1, key1_val, StringComparison.OrdinalIgnoreCase)
                || string.Equals("*", key1_val);
        }

        /// <summary>
        /// key1 の最上位の項目（key1_val が一致するもの、"*" のものを含む）のうち最初のもの。ない場合は null。
        /// </summary>
        public DialogTALNORIOTreeItem GetDialogTALNORIOTreeItem(string key1)
        {
            // Returns the first match in TreeItems order, so a "*" item placed earlier is returned
            // even for "AI".
            foreach (var child in TreeItems)
            {
                if (IsKey1Of(child, key1))
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// AI検索結果の項目（key1 "AI"）を返す。ない場合は TreeItems の先頭に作る。
        /// </summary>
        public DialogTALNORIOTreeItem GetDialogTALNORIOTreeItemAI(bool executing)
        {
            // The lookup can return an existing item with a "*" key1_val; in that case its title
            // and name are overwritten below.
            DialogTALNORIOTreeItem item = GetDialogTALNORIOTreeItem("AI");
            if (item == null)
            {
                item = new DialogTALNORIOTreeItem();
                CodeTemplate tmplt = new CodeTemplate();
                tmplt.key1 = "AI";
                item.CodeTmplt = tmplt;
                // Inserted at index 0 so it shows first and is found first by later lookups.
                TreeItems.Insert(0, item);
            }
            // Title and name are rebuilt on every call, turning "AI：検索中・・・" into "AI：検索結果" once
            // executing is false.
            item.CodeTmplt.title = executing ? "検索中・・・" : "検索結果";
            item.Name = string.Format("{0}：{1}", item.CodeTmplt.key1, item.CodeTmplt.title);
            return item;
        }

        /// <summary>
        /// 履歴の参照回数を葉に写し、LimeGreen にする。
        /// </summary>
        public void InitRefCountByHistory()
        {
            // Passing false includes every top-level item; createFlg false means leaves without
            // history keep their count and brush and add no entries.
            foreach (DialogTALNORIOTreeItem leaf in GetAllLeafLst(false))
            {
                DialogTALNORIOTreeModel_History history = GetRefHistory(leaf.TemplateId, false);
                if (history != null)
                {
                    leaf.ReferenceCount = history.ReferenceCount;
                    leaf.Brush = "LimeGreen";
                }
            }
        }

        /// <summary>
        /// 生成に使ったテンプレートの葉の参照回数を1つ増やし、GreenYellow にして履歴を保存する。
        /// </summary>
        public void SetReferenceCount(List<CodeTemplate> lstTmplt)
        {
            foreach (DialogTALNORIOTreeItem leaf in GetAllLeafLst(false))
            {
                // Matches by template id; if two leaves share an id, both are incremented and the
                // history keeps the count of the last one visited.
                if (lstTmplt.Exists(t => t.id == leaf.TemplateId))
                {
                    leaf.ReferenceCount++;
                    leaf.Brush = "GreenYellow";
                    // Example: a leaf at count 2 becomes 3, and its history entry is set to 3 with
                    // the current time.
                    DialogTALNORIOTreeModel_History history = GetRefHistory(leaf.TemplateId, true);
                    history.ReferenceCount = leaf.ReferenceCount;
                    history.time = DateTime.Now;
                }
            }
            // Saves once after the loop, even when no leaf matched.
            Env.SaveHistoryTALNORIORef();
        }

        /// <summary>
        /// sample が "c" の最上位の項目は配下をすべて "✓" に、その他は一致したテンプレートで適合度を付ける。
        /// </summary>
        public void SetFitness(List<CodeTemplate> lstMatchedCodeTmplt, string target)
        {
            foreach (DialogTALNORIOTreeItem key1 in TreeItems)
            {
                // Exact "c" comparison; such items get "✓" across their subtree, while the rest
                // are scored against the matched templates.
                if (key1.CodeTmplt != null && ((GCodeTemplate)key1.CodeTmplt).sample == "c")
                {
                    key1.SetFitness("✓");
                }
                else
                {
                    key1.SetFitness(lstMatchedCodeTmplt, target);
                }
            }
        }
    }
}
