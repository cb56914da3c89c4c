/*
 * Builds the node type for a checkable, filterable tree of code templates. A node with a non-empty
 * TemplateId is treated as a leaf. A node with an empty TemplateId is a group whose Children the
 * recursive helpers walk. Most setters raise PropertyChanged only when the value changes. Parent
 * and Children raise it on every assignment, and CodeTmplt never raises it. The recursive helpers
 * count visible leaves, collect all, filtered or checked leaves, and push expansion, visibility
 * and check state down the subtree. They also stamp fitness marks on leaves by comparing each
 * leaf's template with a list of matched templates.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using BELTETO.MelleLio.DB;

namespace MC7_DB_ASST
{
    public class DialogGCGTreeItem : INotifyPropertyChanged
    {
        private string _Name;
        /// <summary>
        /// Starts unchecked. Null is a third state that UpdateChildChecked refuses to copy down to
        /// children.
        /// </summary>
        private bool? _IsChecked = false;
        private bool _IsVisible = true;
        private bool _IsExpanded;
        private DialogGCGTreeItem _Parent;
        private ObservableCollection<DialogGCGTreeItem> _Children;
        private string _Fitness;
        private string _TemplateId;
        private string _Practice;
        private string _HasExtendedCodeStr;
        private string _BorderBrush;
        private string _Brush;
        private int _ReferenceCount;
        private string _Difficulty;
        private string _Version;
        /// <summary>
        /// Key1 and Key1_val read through this template, and neither they nor this setter announce
        /// a change, so swapping the template is not reported to listeners.
        /// </summary>
        private GCodeTemplate _CodeTmplt;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Both key accessors return null when no template is attached.
        /// </summary>
        public string Key1 => this.CodeTmplt?.key1;

        public string Key1_val => this.CodeTmplt?.key1_val;

        public string Name
        {
            get => this._Name;
            set
            {
                if (this._Name == value)
                    return;
                this._Name = value;
                this.OnPropertyChanged(nameof(Name));
            }
        }

        public bool? IsChecked
        {
            get => this._IsChecked;
            set
            {
                bool? isChecked1 = this._IsChecked;
                bool? nullable = value;
                // Nullable equality: the values are equal only when both are null or both hold the
                // same bool. Going from false to null passes this test, because GetValueOrDefault
                // gives false for both but HasValue differs, so the change is stored and
                // announced.
                if ((isChecked1.GetValueOrDefault() == nullable.GetValueOrDefault() ? (isChecked1.HasValue == nullable.HasValue ? 1 : 0) : 0) != 0)
                    return;
                this._IsChecked = value;
                this.OnPropertyChanged(nameof(IsChecked));
            }
        }

        public bool IsVisible
        {
            get => this._IsVisible;
            set
            {
                if (this._IsVisible == value)
                    return;
                this._IsVisible = value;
                this.OnPropertyChanged(nameof(IsVisible));
            }
        }

        public bool IsExpanded
        {
            get => this._IsExpanded;
            set
            {
                if (this._IsExpanded == value)
                    return;
                this._IsExpanded = value;
                this.OnPropertyChanged(nameof(IsExpanded));
            }
        }

        public DialogGCGTreeItem Parent
        {
            get => this._Parent;
            set
            {
                // Unlike most setters here, this raises PropertyChanged even when the same parent
                // is assigned again.
                this._Parent = value;
                this.OnPropertyChanged(nameof(Parent));
            }
        }

        public ObservableCollection<DialogGCGTreeItem> Children
        {
            get
            {
                // Created on first read, so the getter never returns null. Assigning null only
                // makes the next read create a fresh empty collection.
                if (this._Children == null)
                    this._Children = new ObservableCollection<DialogGCGTreeItem>();
                return this._Children;
            }
            set
            {
                this._Children = value;
                this.OnPropertyChanged(nameof(Children));
            }
        }

        public string Fitness
        {
            get => this._Fitness;
            set
            {
                if (this._Fitness == value)
                    return;
                this._Fitness = value;
                this.OnPropertyChanged(nameof(Fitness));
            }
        }

        public string TemplateId
        {
            get => this._TemplateId;
            set
            {
                if (this._TemplateId == value)
                    return;
                this._TemplateId = value;
                // Leaves get a "DarkGray" border and groups get none. For example, setting "T1"
                // gives "DarkGray", and setting "" clears the border.
                if (string.IsNullOrEmpty(this._TemplateId))
                    this.BorderBrush = (string)null;
                else
                    this.BorderBrush = "DarkGray";
                // BorderBrush has already raised its own notification, so listeners see it before
                // TemplateId's.
                this.OnPropertyChanged(nameof(TemplateId));
            }
        }

        public string Practice
        {
            get => this._Practice;
            set
            {
                if (this._Practice == value)
                    return;
                this._Practice = value;
                this.OnPropertyChanged(nameof(Practice));
            }
        }

        public string HasExtendedCodeStr
        {
            get => this._HasExtendedCodeStr;
            set
            {
                if (this._HasExtendedCodeStr == value)
                    return;
                this._HasExtendedCodeStr = value;
                this.OnPropertyChanged(nameof(HasExtendedCodeStr));
            }
        }

        public string BorderBrush
        {
            get => this._BorderBrush;
            set
            {
                if (this._BorderBrush == value)
                    return;
                this._BorderBrush = value;
                this.OnPropertyChanged(nameof(BorderBrush));
            }
        }

        public string Brush
        {
            get => this._Brush;
            set
            {
                if (this._Brush == value)
                    return;
                this._Brush = value;
                this.OnPropertyChanged(nameof(Brush));
            }
        }

        public int ReferenceCount
        {
            get => this._ReferenceCount;
            set
            {
                if (this._ReferenceCount == value)
                    return;
                this._ReferenceCount = value;
                this.OnPropertyChanged(nameof(ReferenceCount));
            }
        }

        public string Difficulty
        {
            get => this._Difficulty;
            set
            {
                if (this._Difficulty == value)
                    return;
                this._Difficulty = value;
                this.OnPropertyChanged(nameof(Difficulty));
            }
        }

        public string Version
        {
            get => this._Version;
            set
            {
                if (this._Version == value)
                    return;
                this._Version = value;
                this.OnPropertyChanged(nameof(Version));
            }
        }

        public GCodeTemplate CodeTmplt
        {
            get => this._CodeTmplt;
            set => this._CodeTmplt = value;
        }

        public static List<GCodeTemplate> GetTmpltLst(List<DialogGCGTreeItem> lst)
        {
            List<GCodeTemplate> tmpltLst = new List<GCodeTemplate>();
            foreach (DialogGCGTreeItem gcgTreeItem in lst)
                tmpltLst.Add(gcgTreeItem.CodeTmplt);
            return tmpltLst;
        }

        public int GetVisibleLeafCount()
        {
            int visibleLeafCount = 0;
            // A visible leaf adds 1. A hidden leaf adds 0 and its own children are not visited. A
            // group is always recursed into, whatever its own IsVisible.
            foreach (DialogGCGTreeItem child in (Collection<DialogGCGTreeItem>)this.Children)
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

        public List<DialogGCGTreeItem> GetAllLeafLst(string templateId = null)
        {
            List<DialogGCGTreeItem> allLeafLst = new List<DialogGCGTreeItem>();
            foreach (DialogGCGTreeItem child in (Collection<DialogGCGTreeItem>)this.Children)
            {
                if (!string.IsNullOrEmpty(child.TemplateId))
                {
                    // With no templateId, every leaf matches. With templateId "T1", a leaf "T2"
                    // fails the test and falls through to the recursion below.
                    if (!string.IsNullOrEmpty(templateId) && child.TemplateId == templateId || string.IsNullOrEmpty(templateId))
                    {
                        allLeafLst.Add(child);
                        continue;
                    }
                }
                // Reached for groups and for leaves that did not match, so children under a
                // non-matching leaf are still searched.
                allLeafLst.AddRange((IEnumerable<DialogGCGTreeItem>)child.GetAllLeafLst(templateId));
            }
            return allLeafLst;
        }

        public List<DialogGCGTreeItem> GetCheckedLeafLst()
        {
            List<DialogGCGTreeItem> leafLst = new List<DialogGCGTreeItem>();
            foreach (DialogGCGTreeItem child in (Collection<DialogGCGTreeItem>)this.Children)
            {
                if (!string.IsNullOrEmpty(child.TemplateId))
                {
                    // A null (mixed) state counts as unchecked.
                    if (child.IsChecked.GetValueOrDefault())
                        leafLst.Add(child);
                }
                else
                    leafLst.AddRange((IEnumerable<DialogGCGTreeItem>)child.GetCheckedLeafLst());
            }
            return leafLst;
        }

        /// <summary>
        /// Applies to this node and every descendant. When setVsiableFlg is false, visibility is
        /// left as it is.
        /// </summary>
        protected void ExpandAll(bool setVsiableFlg, bool isExpanded)
        {
            this.IsExpanded = isExpanded;
            if (setVsiableFlg)
                this.IsVisible = true;
            if (this.Children == null)
                return;
            foreach (DialogGCGTreeItem child in (Collection<DialogGCGTreeItem>)this.Children)
                child.ExpandAll(setVsiableFlg, isExpanded);
        }

        public void ExpandAll(bool setVsiableFlg) => this.ExpandAll(setVsiableFlg, true);

        public void CollapseAll(bool setVsiableFlg) => this.ExpandAll(setVsiableFlg, false);

        public void UpdateChildChecked(bool visiableOnlyFlg)
        {
            // A mixed (null) parent does not change its children.
            if (!this.IsChecked.HasValue || this.Children == null)
                return;
            foreach (DialogGCGTreeItem child in (Collection<DialogGCGTreeItem>)this.Children)
            {
                // Passes when the child is visible or when visiableOnlyFlg is false. A hidden
                // child is skipped together with its whole subtree.
                if (!(!child.IsVisible & visiableOnlyFlg))
                {
                    child.IsChecked = this.IsChecked;
                    child.UpdateChildChecked(visiableOnlyFlg);
                }
            }
        }

        public void SetFitness(string fitness)
        {
            // Stamps the same mark on every leaf of the subtree, with no template filter.
            foreach (DialogGCGTreeItem leaf in this.GetAllLeafLst())
                leaf.Fitness = fitness;
        }

        public void SetFitness(List<GCodeTemplate> lstMatchedCodeTmplt, string target)
        {
            List<DialogGCGTreeItem> leafLst = this.GetAllLeafLst();
            bool flag = false;
            foreach (DialogGCGTreeItem dialogGcgTreeItem in leafLst)
            {
                // A leaf whose template sample is "c" always gets "✓", regardless of the matched
                // list.
                if (dialogGcgTreeItem.CodeTmplt != null && dialogGcgTreeItem.CodeTmplt.sample == "c")
                    dialogGcgTreeItem.Fitness = "✓";
                else
                {
                    flag = false;
                    foreach (GCodeTemplate matchedCodeTmplt in lstMatchedCodeTmplt)
                    {
                        // The first matched template with the same fileDefSeq decides, and later
                        // entries are ignored.
                        if (dialogGcgTreeItem.CodeTmplt.fileDefSeq == matchedCodeTmplt.fileDefSeq)
                        {
                            flag = true;
                            // An empty matched target or an equal one gives "✔", otherwise "✓".
                            // For example, target "A" against matched "B" gives "✓", and against
                            // "" gives "✔".
                            dialogGcgTreeItem.Fitness = string.IsNullOrEmpty(matchedCodeTmplt.target) || matchedCodeTmplt.target == target ? "✔" : "✓";
                            break;
                        }
                    }
                    if (!flag)
                        dialogGcgTreeItem.Fitness = (string)null;
                }
            }
        }
    }
}
