/*
 * Builds the view-model of the template-tree dialog. It holds the root TreeItems, search flags, a
 * sorted list of object titles backed by dictSrchParam, and callbacks the view assigns.
 * InitLstObject fills the titles from the spec history kept by Env and selects the most recent
 * entry. SetCurrentObject registers a chosen search parameter and records it in that history.
 * Root-level methods filter top-level items by Key1 through CodeTemplate rules and then delegate
 * to DialogGCGTreeItem's recursive helpers. Reference counts move between leaves and the
 * per-template history, which Env saves under the srcGCGType key.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using BELTETO.MelleLio.DB;
using static BELTETO.MelleLio.DB.CG_Tools;

namespace MC7_DB_ASST
{
    // class that corresponds the target record of History
    public class DialogGCGTreeModel_History
    {
        public string TemplateId { get; set; }
        /// <summary>
        /// Holds the leaf's ReferenceCount as of its last SetReferenceCount hit.
        /// InitGCGRefCountByHistory copies it back onto leaves.
        /// </summary>
        public int ReferenceCount { get; set; }
        public DateTime time { get; set; }
    }

    // class that corresponds the GCG Object(Spec file and sheet)
    public class DialogGCGTreeModel_SpecHistory
    {
        public string FileNm { get; set; }
        public string SheetNm { get; set; }
        /// <summary>
        /// Set to 1 when GetGCGSpecHistory creates the record, and raised by one each time it finds
        /// the record again.
        /// </summary>
        public int ReferenceCount { get; set; }
        public DateTime time { get; set; }
        /// <summary>
        /// Holds the search param's Key1. It is overwritten only when that Key1 is non-empty, so an
        /// empty key keeps the earlier value.
        /// </summary>
        public string formType_achv { get; set; }
    }

    public class DialogGCGTreeModel : INotifyPropertyChanged
    {
        public string funNm;

        /// <summary>
        /// Selects which spec and reference history lists Env returns and saves. It must be set
        /// before the history methods run.
        /// </summary>
        public string srcGCGType;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #region SelectedFormType
        private string _SelectedFormType;
        public string SelectedFormType
        {
            get
            {
                return _SelectedFormType;
            }
            set
            {
                if (_SelectedFormType == value)
                {
                    return;
                }

                _SelectedFormType = value;
                OnPropertyChanged("SelectedFormType");
            }
        }
        #endregion

        #region lstRptDef
        private ObservableCollection<GCG_Xls_Rpt_Def> _lstRptDef = new ObservableCollection<GCG_Xls_Rpt_Def>();
        public ObservableCollection<GCG_Xls_Rpt_Def> lstRptDef
        {
            get
            {
                return _lstRptDef;
            }
            set
            {
                if (_lstRptDef == value)
                {
                    return;
                }

                _lstRptDef = value;
                OnPropertyChanged("lstRptDef");
            }
        }
        #endregion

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

        #region lstObjectTitle
        private ObservableCollection<string> _lstObjectTitle = new ObservableCollection<string>();
        public ObservableCollection<string> lstObjectTitle
        {
            get
            {
                return _lstObjectTitle;
            }
            set
            {
                if (_lstObjectTitle == value)
                {
                    return;
                }

                _lstObjectTitle = value;
                OnPropertyChanged("lstObjectTitle");
            }
        }

        /// <summary>
        /// Call once, while the title list and dictSrchParam are empty. SortedDictionary.Add throws
        /// on a duplicate key, so a second call, or two history entries giving the same Title,
        /// raises ArgumentException.
        /// </summary>
        public void InitLstObject()
        {
            var newParam = new GCG_Xls_Rpt.SrchParam();
            // A blank title mapped to an empty parameter lets the view offer "no object" as a
            // choice.
            _lstObjectTitle.Add("");
            dictSrchParam.Add("", newParam);

            DialogGCGTreeModel_SpecHistory lastHistory = null;
            string lastHistToll = null;
            foreach (var history in Env.GetLstHistoryGCGSpec(this.srcGCGType))
            {
                newParam = new GCG_Xls_Rpt.SrchParam();
                newParam.excelFullFileNm   = history.FileNm;
                newParam.selectedSheetNm   = history.SheetNm;
                newParam.Key1              = history.formType_achv;
                // The title comes from the param after its file, sheet and key are set, so history
                // entries for the same file and sheet produce the same title.
                _lstObjectTitle.Add(newParam.Title);
                dictSrchParam.Add(newParam.Title, newParam);
                if (lastHistory == null)
                {
                    lastHistory = history;
                    lastHistToll = newParam.Title;
                }
                else
                {
                    // This keeps the entry with the largest time. On equal times the first one
                    // read wins.
                    if (lastHistory.time < history.time)
                    {
                        lastHistory  = history;
                        lastHistToll = newParam.Title;
                    }
                }
            }
            // Re-sorts and replaces the collection through the setter so listeners get the new
            // instance. The blank title sorts first.
            lstObjectTitle = new ObservableCollection<string>(lstObjectTitle.OrderBy(item => item));

            if (lastHistory != null)
            {
                // Selects the newest entry only when some history exists. With none, the selection
                // is left untouched.
                SelectedObjectTitle = lastHistToll;
            }
        }

        // GCG Spec 情報を History に記録する
        public void SetCurrentObject(ISrchParam param)
        {
            // param must be a GCG_Xls_Rpt.SrchParam, or the cast in the history call throws. The
            // blank entry added here gets no dictSrchParam key.
            if (_lstObjectTitle.Count == 0)
            {
                _lstObjectTitle.Add("");
            }
            if (!_lstObjectTitle.Contains(param.Title))
            {
                _lstObjectTitle.Add(param.Title);
                dictSrchParam.Add(param.Title, param);
                lstObjectTitle = new ObservableCollection<string>(lstObjectTitle.OrderBy(item => item));
            }
            // Runs for known titles too, so an existing title always maps to the latest param.
            dictSrchParam[param.Title] = param;
            SelectedObjectTitle = param.Title;

            // History更新
            GetGCGSpecHistory(this.srcGCGType, (GCG_Xls_Rpt.SrchParam)param, true);
        }
        #endregion

        /// <summary>
        /// Finds the history record for the param's file and sheet, or creates one when createFlg
        /// is true. A found record is always touched, with its count raised and its time reset,
        /// even when createFlg is false. The list is saved whenever a record exists. When the
        /// record is absent and createFlg is false, it returns null and saves nothing.
        /// </summary>
        public static DialogGCGTreeModel_SpecHistory GetGCGSpecHistory(string srcGCGType, GCG_Xls_Rpt.SrchParam param, bool createFlg)
        {
            DialogGCGTreeModel_SpecHistory references = null;
            // File and sheet names match ignoring case under the current culture, so "A.xlsx" and
            // "a.XLSX" share one record.
            references = Env.GetLstHistoryGCGSpec(srcGCGType).Find(x => x.FileNm.Equals(param.excelFullFileNm, StringComparison.CurrentCultureIgnoreCase) && x.SheetNm.Equals(param.selectedSheetNm, StringComparison.CurrentCultureIgnoreCase));
            if (references == null)
            {
                if (createFlg)
                {
                    references = new DialogGCGTreeModel_SpecHistory();
                    references.FileNm        = param.excelFullFileNm;
                    references.SheetNm       = param.selectedSheetNm;
                    references.ReferenceCount = 1;
                    references.time          = DateTime.Now;
                    Env.GetLstHistoryGCGSpec(srcGCGType).Add(references);
                }
            }
            else
            {
                references.ReferenceCount += 1;
                references.time = DateTime.Now;
            }

            // The form type is refreshed on both new and found records, but only from a non-empty
            // Key1.
            if (references != null && !string.IsNullOrEmpty(param.Key1))
            {
                references.formType_achv = param.Key1;
            }

            if (references != null)
            {
                Env.SaveHistoryGCGSpec(srcGCGType);
            }

            return references;
        }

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

        #region SrchAiFlg_Enabled
        private bool _SrchAiFlg_Enabled;
        public bool SrchAiFlg_Enabled
        {
            get
            {
                return _SrchAiFlg_Enabled;
            }
            set
            {
                if (_SrchAiFlg_Enabled == value)
                {
                    return;
                }

                _SrchAiFlg_Enabled = value;
                OnPropertyChanged("SrchAiFlg_Enabled");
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
        private ObservableCollection<DialogGCGTreeItem> _TreeItems;
        public ObservableCollection<DialogGCGTreeItem> TreeItems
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

        public List<GCodeTemplate> lstCdTemplateAll;

        /// <summary>
        /// Unlike the spec lookup, this neither changes counts nor saves. A created record starts
        /// with ReferenceCount 0 and a default time, and the caller fills both and calls
        /// Env.SaveHistoryGCGRef.
        /// </summary>
        public static DialogGCGTreeModel_History GetGCGRefHistory(string srcGCGType, string TemplateId, bool createFlg)
        {
            DialogGCGTreeModel_History references = null;
            // TemplateId must match exactly, case included.
            references = Env.GetLstHistoryGCGRef(srcGCGType).Find(x => x.TemplateId.Equals(TemplateId));
            if (createFlg)
            {
                if (references == null)
                {
                    references = new DialogGCGTreeModel_History();
                    references.TemplateId = TemplateId;
                    Env.GetLstHistoryGCGRef(srcGCGType).Add(references);
                }
            }
            return references;
        }

        /// <summary>
        /// Delegate fields the owning view assigns. They stay null until assigned.
        /// </summary>
        public Action OnChangeRpfDef;
        public Action OnChangeObject;
        public Func<ISrchParam> OnChooseObject;
        public Action<List<DialogGCGTreeItem>> OnGenCode;

        /// <summary>
        /// TreeItems has no lazy creation, so it must be assigned before any of the root-level
        /// walks run.
        /// </summary>
        public int GetVisibleLeafCount()
        {
            int visibleLeafCount = 0;
            foreach (DialogGCGTreeItem child in (Collection<DialogGCGTreeItem>)this.TreeItems)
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

        public List<DialogGCGTreeItem> GetAllLeafLst(bool defOnlyFlg = true, string templateId = null)
        {
            List<DialogGCGTreeItem> allLeafLst = new List<DialogGCGTreeItem>();
            foreach (DialogGCGTreeItem child in (Collection<DialogGCGTreeItem>)this.TreeItems)
            {
                // Only roots whose Key1 passes CodeTemplate.isDefTemplt are searched. Leaves under
                // the other roots are left out entirely.
                if (CodeTemplate.isDefTemplt(child.Key1))
                {
                    if (!string.IsNullOrEmpty(child.TemplateId))
                    {
                        if (!string.IsNullOrEmpty(templateId) && child.TemplateId == templateId || string.IsNullOrEmpty(templateId))
                        {
                            allLeafLst.Add(child);
                            continue;
                        }
                    }
                    allLeafLst.AddRange((IEnumerable<DialogGCGTreeItem>)child.GetAllLeafLst(templateId));
                }
            }
            return allLeafLst;
        }

        public List<DialogGCGTreeItem> GetCheckedLeafLst(string key1, string target)
        {
            List<DialogGCGTreeItem> leafLst = new List<DialogGCGTreeItem>();

            // deepFlg tells whether the requested key needs an object for this target. Roots are
            // then compared on the same test.
            bool deepFlg = CodeTemplate.isObjectRequired(key1, target);

            foreach (DialogGCGTreeItem child in (Collection<DialogGCGTreeItem>)this.TreeItems)
            {
                // A root is taken when it agrees with deepFlg. When deepFlg is true, a root that
                // disagrees is still taken if its Key1 or Key1_val equals key1 ignoring case, or
                // its Key1_val is exactly "*". For example, with deepFlg true, a root with
                // Key1_val "*" is taken even if its own test is false.
                if (deepFlg == CodeTemplate.isObjectRequired(child.Key1, target)
                    || (deepFlg &&
                            (string.Equals(key1, child.Key1, StringComparison.OrdinalIgnoreCase) ||
                             string.Equals(key1, child.Key1_val, StringComparison.OrdinalIgnoreCase) ||
                             string.Equals("*", child.Key1_val))))
                {
                    if (!string.IsNullOrEmpty(child.TemplateId))
                    {
                        if (child.IsChecked.GetValueOrDefault())
                            leafLst.Add(child);
                    }
                    else
                        leafLst.AddRange((IEnumerable<DialogGCGTreeItem>)child.GetCheckedLeafLst());
                }
            }

            return leafLst;
        }

        public List<DialogGCGTreeItem> GetDialogGCGTreeItem(string key1)
        {
            List<DialogGCGTreeItem> leafLst = new List<DialogGCGTreeItem>();

            // Matches top-level items only. A Key1_val of "*" matches every key1.
            foreach (var child in TreeItems)
            {
                if (string.Equals(child.Key1, key1, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(child.Key1_val, key1, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(child.Key1_val, "*"))
                {
                    leafLst.Add(child);
                }
            }

            return leafLst;
        }

        public DialogGCGTreeItem GetDialogGCGTreeItemAI(bool executing)
        {
            DialogGCGTreeItem item  = null;
            // Takes the first root matching "AI". A root with Key1_val "*" placed before the AI
            // root would be returned instead.
            List<DialogGCGTreeItem> lst = GetDialogGCGTreeItem("AI");
            if (lst.Count > 0)
            {
                item = lst[0];
            }

            // create
            if (item == null)
            {
                item = new DialogGCGTreeItem();
                GCodeTemplate tmplt = new GCodeTemplate();
                tmplt.key1        = "AI";
                item.CodeTmplt    = tmplt;
                // Inserted at index 0, so later lookups find this node before any wildcard root.
                TreeItems.Insert(0, item);
            }

            if (executing)
            {
                // Sets the in-progress search label when executing is true, otherwise the
                // search-results label.
                item.CodeTmplt.title = "検索中・・・";
            }
            else
            {
                item.CodeTmplt.title = "検索結果";
            }
            // The label joins key and title with a full-width colon. Name raises a change only
            // when the text differs.
            item.Name = string.Format("{0}：{1}", item.CodeTmplt.key1, item.CodeTmplt.title);

            return item;
        }
        
        public void InitGCGRefCountByHistory()
        {
            DialogGCGTreeModel_History history = null;
            foreach(DialogGCGTreeItem key1 in TreeItems)
            {
                // GetAllLeafLst walks the root's children, so a root that is itself a leaf is not
                // included here.
                foreach(DialogGCGTreeItem leaf in key1.GetAllLeafLst())
                {
                    // Lookup only, with no record created. Leaves without history keep their
                    // current count and brush.
                    history = GetGCGRefHistory(this.srcGCGType, leaf.TemplateId, false);
                    if ( history != null)
                    {
                        leaf.ReferenceCount = history.ReferenceCount;
                        leaf.Brush = "LimeGreen";
                    }
                }
            }
        }
        public void SetReferenceCount(List<GCodeTemplate> lstTmplt)
        {
            DialogGCGTreeModel_History history = null;
            foreach (DialogGCGTreeItem key1 in TreeItems)
            {
                foreach (DialogGCGTreeItem leaf in key1.GetAllLeafLst())
                {
                    foreach(GCodeTemplate tmplt in lstTmplt)
                    {
                        // Only the first template with a matching id counts, so each leaf gains at
                        // most one per call, even if lstTmplt repeats an id.
                        if(tmplt.id == leaf.TemplateId)
                        {
                            leaf.ReferenceCount++;
                            // GreenYellow marks leaves used in this session, while LimeGreen marks
                            // counts loaded from history.
                            leaf.Brush = "GreenYellow";

                            // For example, a leaf loaded from history with count 3 becomes 4, and
                            // the history record is set to 4 with the current time. The list is
                            // saved once for every leaf that matched.
                            history = GetGCGRefHistory(this.srcGCGType, leaf.TemplateId, true);
                            history.ReferenceCount = leaf.ReferenceCount;
                            history.time = DateTime.Now;
                            Env.SaveHistoryGCGRef(this.srcGCGType);
                            break;
                        }
                    }
                }
            }
        }

        public void SetFitness(List<GCodeTemplate> lstMatchedCodeTmplt, string target)
        {
            foreach (DialogGCGTreeItem key1 in TreeItems)
            {
                // A sample-"c" root marks all its leaves "✓". Other roots compare each leaf
                // against the matched list.
                if(key1.CodeTmplt != null && key1.CodeTmplt.sample == "c")
                {
                    key1.SetFitness("✓");
                }
                else
                {
                    key1.SetFitness(lstMatchedCodeTmplt, target);
                }
            }
        }

        /// <summary>
        /// Maps each object title to its search parameter, kept in key order. InitLstObject adds
        /// the blank title, and SetCurrentObject adds or replaces titles.
        /// </summary>
        public SortedDictionary<string, ISrchParam> dictSrchParam = new SortedDictionary<string, ISrchParam>();

        public DialogGCGInputToolModel srchKeyDialogInputToolModel = new DialogGCGInputToolModel();
    }
}
