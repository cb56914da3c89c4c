/*
 * Represents one node of a checkable, data-bound template tree; every property except CodeTmplt
 * notifies through PropertyChanged. A node counts as a leaf when its TemplateId is non-empty.
 * Recursive helpers walk Children to collect leaves, count visible ones, cascade a check state,
 * expand or collapse a subtree, and stamp Fitness marks. The Fitness marks come from comparing
 * each leaf's GCodeTemplate with a list of matched templates. TemplateId also drives BorderBrush,
 * so leaves get a border and folders do not.
 */
using BELTETO.MelleLio.DB;
using System;
using System.Collections.Generic;

namespace MC7_DB_ASST
{
    public class DialogTALNORIOTreeItem : System.ComponentModel.INotifyPropertyChanged
    {
        #region プロパティ
        private string _Name;
        private bool _IsExpanded;
        private DialogTALNORIOTreeItem _Parent;
        private System.Collections.ObjectModel.ObservableCollection<DialogTALNORIOTreeItem> _Children;
        /// <summary>
        /// Holds the mark set by SetFitness: "✔", "✓" or null, or whatever string the
        /// single-argument overload passes.
        /// </summary>
        private string _Fitness;
        private string _TemplateId;
        private string _Practice;
        private string _HasExtendedCodeStr;
        private string _BorderBrush;
        private string _Brush;
        private int _ReferenceCount;
        private string _Difficulty;
        private string _Version;
        private CodeTemplate _CodeTmplt;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Null when no template is attached; otherwise the template must be a GCodeTemplate,
        /// because the cast throws an InvalidCastException for any other CodeTemplate type.
        /// </summary>
        public string Key1
        {
            get
            {
                if (CodeTmplt == null)
                {
                    return null;
                }
                return ((GCodeTemplate)CodeTmplt).key1;
            }
        }

        public string Name
        {
            get
            {
                return this._Name;
            }
            set
            {
                if (this._Name == value)
                    return;
                this._Name = value;
                OnPropertyChanged("Name");
            }
        }
        /// <summary>
        /// Nullable so a node can hold a third, indeterminate state; while it is null,
        /// UpdateChildChecked leaves the children alone. Starts unchecked.
        /// </summary>
        private System.Nullable<bool> _IsChecked = false;
        public System.Nullable<bool> IsChecked
        {
            get
            {
                return this._IsChecked;
            }
            set
            {
                if (this._IsChecked == value)
                    return;
                this._IsChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }
        /// <summary>
        /// New nodes are visible; only visible leaves count in GetVisibleLeafCount.
        /// </summary>
        private bool _IsVisible = true;
        public bool IsVisible
        {
            get
            {
                return this._IsVisible;
            }
            set
            {
                if (this._IsVisible == value)
                    return;
                this._IsVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }
        public bool IsExpanded
        {
            get
            {
                return this._IsExpanded;
            }
            set
            {
                if (this._IsExpanded == value)
                    return;
                this._IsExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        public DialogTALNORIOTreeItem Parent
        {
            get
            {
                return this._Parent;
            }
            // Unlike most setters here there is no equality check, so every assignment raises
            // Parent.
            set
            {
                this._Parent = value;
                OnPropertyChanged("Parent");
            }
        }
        public System.Collections.ObjectModel.ObservableCollection<DialogTALNORIOTreeItem> Children
        {
            // Created on first read, so the getter never returns null, even after null is assigned
            // through the setter.
            get
            {
                if (this._Children == null)
                    this._Children = new System.Collections.ObjectModel.ObservableCollection<DialogTALNORIOTreeItem>();

                return this._Children;
            }
            set
            {
                this._Children = value;
                OnPropertyChanged("Children");
            }
        }
        public string Fitness
        {
            get
            {
                return this._Fitness;
            }
            set
            {
                if (this._Fitness == value)
                    return;
                this._Fitness = value;
                OnPropertyChanged("Fitness");
            }
        }
        public string TemplateId
        {
            get
            {
                return this._TemplateId;
            }
            // A non-empty id marks a leaf and gives it a DarkGray border, and clearing the id
            // removes the border. BorderBrush raises its own event before TemplateId's.
            set
            {
                if (this._TemplateId == value)
                    return;
                this._TemplateId = value;
                if (string.IsNullOrEmpty(this._TemplateId))
                {
                    this.BorderBrush = null;
                }
                else
                {
                    this.BorderBrush = "DarkGray";
                }
                OnPropertyChanged("TemplateId");
            }
        }

        public string Practice
        {
            get
            {
                return this._Practice;
            }
            set
            {
                if (this._Practice == value)
                    return;
                this._Practice = value;
                OnPropertyChanged("Practice");
            }
        }

        public string HasExtendedCodeStr
        {
            get
            {
                return this._HasExtendedCodeStr;
            }
            set
            {
                if (this._HasExtendedCodeStr == value)
                    return;
                this._HasExtendedCodeStr = value;
                OnPropertyChanged("HasExtendedCodeStr");
            }
        }
        public string BorderBrush
        {
            get
            {
                return this._BorderBrush;
            }
            set
            {
                if (this._BorderBrush == value)
                    return;
                this._BorderBrush = value;
                OnPropertyChanged("BorderBrush");
            }
        }
        public string Brush
        {
            get
            {
                return this._Brush;
            }
            set
            {
                if (this._Brush == value)
                    return;
                this._Brush = value;
                OnPropertyChanged("Brush");
            }
        }
        public int ReferenceCount
        {
            get
            {
                return this._ReferenceCount;
            }
            set
            {
                if (this._ReferenceCount == value)
                    return;
                this._ReferenceCount = value;
                OnPropertyChanged("ReferenceCount");
            }
        }
        public string Difficulty
        {
            get
            {
                return this._Difficulty;
            }
            set
            {
                if (this._Difficulty == value)
                    return;
                this._Difficulty = value;
                OnPropertyChanged("Difficulty");
            }
        }

        public string Version
        {
            get
            {
                return this._Version;
            }
            set
            {
                if (this._Version == value)
                    return;
                this._Version = value;
                OnPropertyChanged("Version");
            }
        }
        public CodeTemplate CodeTmplt
        {
            get
            {
                return this._CodeTmplt;
            }
            // Raises no PropertyChanged, so a view bound to it is not refreshed by reassignment.
            set
            {
                this._CodeTmplt = value;
            }
        }
        #endregion
        /// <summary>
        /// Keeps item order and includes null templates as null entries; lst must not be null.
        /// </summary>
        public static List<CodeTemplate> GetTmpltLst(List<DialogTALNORIOTreeItem> lst) {
            var ret = new List<CodeTemplate>();
            foreach (var dialogTALNORIOTreeItem in lst) {
                ret.Add(dialogTALNORIOTreeItem.CodeTmplt);
            }
            return ret;
        }
        /// <summary>
        /// Visible leaves count one each and hidden leaves count zero. Non-leaf children are
        /// recursed into whatever their own IsVisible, and a leaf's own children are never visited.
        /// Example: a visible leaf, a hidden leaf and a folder holding two visible leaves give 1 +
        /// 0 + 2 = 3.
        /// </summary>
        public int GetVisibleLeafCount()
        {
            int ret = 0;
            foreach (var item in this.Children) {
                if (!string.IsNullOrEmpty(item.TemplateId)) {
                    if (item.IsVisible) {
                        ret++;
                    }
                } else {
                    ret += item.GetVisibleLeafCount();
                }
            }
            return ret;
        }
        /// <summary>配下のリーフ（TemplateIdが設定されたノード）をリストで取得する</summary>
        /// <param name="templateId">指定した場合はそのTemplateIdのみ</param>
        /// <returns>リーフリスト</returns>
        public List<DialogTALNORIOTreeItem> GetAllLeafLst(string templateId = null) {
            var ret = new List<DialogTALNORIOTreeItem>();
            foreach (var item in this.Children) {
                if (!string.IsNullOrEmpty(item.TemplateId)) {
                    // && binds tighter than ||, so with no templateId every leaf matches, and with
                    // one only leaves of that id match. A matching leaf is returned without its
                    // subtree, whereas a non-matching leaf falls through and its children are
                    // searched too.
                    if (!string.IsNullOrEmpty(templateId) && item.TemplateId == templateId
                        || string.IsNullOrEmpty(templateId)) {
                        ret.Add(item);
                        continue;
                    }
                }
                ret.AddRange(item.GetAllLeafLst(templateId));
            }
            return ret;
        }
        /// <summary>
        /// Only IsChecked == true counts; null and false are excluded. Leaves are not descended
        /// into, unlike non-matching leaves in GetAllLeafLst.
        /// </summary>
        public List<DialogTALNORIOTreeItem> GetCheckedLeafLst() {
            var ret = new List<DialogTALNORIOTreeItem>();
            foreach (var item in this.Children) {
                if (!string.IsNullOrEmpty(item.TemplateId)) {
                    if (item.IsChecked == true) {
                        ret.Add(item);
                    }
                } else {
                    ret.AddRange(item.GetCheckedLeafLst());
                }
            }
            return ret;
        }

        /// <summary>
        /// Sets IsExpanded on this node and its whole subtree. With setVsiableFlg true every node
        /// is also made visible; with false, visibility is left as it was.
        /// </summary>
        protected void ExpandAll(bool setVsiableFlg, bool isExpanded)
        {
            this.IsExpanded = isExpanded;
            if (setVsiableFlg == true)
            {
                this.IsVisible = true;
            }
            if (this.Children != null)
            {
                foreach (var item in this.Children)
                {
                    item.ExpandAll(setVsiableFlg, isExpanded);
                }
            }
        }
        public void ExpandAll(bool setVsiableFlg)
        {
            ExpandAll(setVsiableFlg, true);
        }
        public void CollapseAll(bool setVsiableFlg)
        {
            ExpandAll(setVsiableFlg, false);
        }

        /// <summary>
        /// Copies this node's IsChecked down the subtree; each child receives the value before
        /// recursing, so grandchildren get the same value. With visiableOnlyFlg true, hidden
        /// children and everything under them are skipped; with false, all are updated. Nothing
        /// happens when this node's state is null.
        /// </summary>
        public void UpdateChildChecked(bool visiableOnlyFlg)
        {
            if (this.IsChecked.HasValue && this.Children != null)
            {
                foreach (var item in this.Children)
                {
                    if ((item.IsVisible == true && visiableOnlyFlg == true) || visiableOnlyFlg == false)
                    {
                        item.IsChecked = this.IsChecked;
                        item.UpdateChildChecked(visiableOnlyFlg);
                    }
                }
            }
        }
        /// <summary>
        /// Stamps the same mark, or null, on every leaf that GetAllLeafLst returns.
        /// </summary>
        public void SetFitness(string fitness) {
            var lstLeafs = GetAllLeafLst();
            foreach (var leaf in lstLeafs)
            {
                leaf.Fitness = fitness;
            }
        }
        /// <summary>
        /// Leaves whose template has sample "c" always get "✓". For the other leaves, the first
        /// matched template with the same fileDefSeq decides. It gives "✔" when it has no target or
        /// its target equals target, and "✓" when its target differs; with no such template,
        /// Fitness is cleared to null. Example: matched target "X" with argument "Y" gives "✓".
        /// </summary>
        public void SetFitness(List<CodeTemplate> lstMatchedCodeTmplt, string target) {
            var lstLeafs = GetAllLeafLst();
            var isMatch = false;
            foreach (var leaf in lstLeafs)
            {
                if (leaf.CodeTmplt != null && ((GCodeTemplate)leaf.CodeTmplt).sample == "c")
                {
                    leaf.Fitness = "✓";
                }
                else
                {
                    // Reset for each leaf so an earlier leaf's match does not carry over.
                    isMatch = false;
                    foreach (var matched in lstMatchedCodeTmplt)
                    {
                        if (((GCodeTemplate)leaf.CodeTmplt).fileDefSeq == ((GCodeTemplate)matched).fileDefSeq)
                        {
                            isMatch = true;
                            //完全一致
                            if (string.IsNullOrEmpty(((GCodeTemplate)matched).target))
                            {
                                leaf.Fitness = "✔";
                                break;
                            }
                            else
                            {
                                if (((GCodeTemplate)matched).target == target)
                                {
                                    leaf.Fitness = "✔";
                                    break;
                                }
                                else
                                {
                                    leaf.Fitness = "✓";
                                    break;
                                }
                            }
                        }
                    }
                    if (isMatch == false)
                    {
                        leaf.Fitness = null;
                    }
                }
            }
        }
    }
}
