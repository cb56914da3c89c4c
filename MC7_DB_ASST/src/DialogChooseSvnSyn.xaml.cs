/*
 * Models a checklist of targets, each identified by a type string and up to three keys.
 * DialogSpecRefPasteViewModel keeps them in an ObservableCollection so a bound list view sees
 * additions. AddTgt drops duplicates by calling FindTgt first, and checkedTgts and ChkTgt read
 * back which items the user ticked through each item's ischecked property. Lookups are linear
 * scans over tgts.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MC7_DB_ASST {
    /// <summary>
    /// この用にSpecRefPasteTargetをバインドするとき必要になる
    /// </summary>
    public class DialogSpecRefPasteTargetLstItem : System.ComponentModel.INotifyPropertyChanged {
        /// <summary>
        /// Parameterless constructor lets XAML or a designer create an item; all keys then stay
        /// null.
        /// </summary>
        public DialogSpecRefPasteTargetLstItem() {
        }

        public DialogSpecRefPasteTargetLstItem(string tgtTyp, string key1, string key2, string key3) {
            this.tgtTyp = tgtTyp;
            this.key1 = key1;
            this.key2 = key2;
            this.key3 = key3;
        }

        // 項目行のデータ
        public string caption {
            get {
                // Builds the display text from the keys, e.g. key1 "A" and key2 "B" give "[A][B]";
                // tgtTyp is not shown.
                var cap = "[" + this.key1 + "]" + "[" + this.key2 + "]";
                // key3 is appended only when non-empty, so key3 "C" yields "[A][B][C]" while null
                // or "" leaves "[A][B]". caption raises no PropertyChanged, so changing a key
                // after binding does not refresh it.
                if (!string.IsNullOrEmpty(this.key3)) {
                    cap += "[" + this.key3 + "]";
                }
                return cap;
            }
        }

        // 項目行のデータ
        public string tgtTyp {
            get; set;
        }

        // 項目行のデータ(1跨り)
        public string key1 {
            get; set;
        }

        // 項目行のデータ(2跨り)
        public string key2 {
            get; set;
        }

        // 項目行のデータ(3跨り)
        public string key3 {
            get; set;
        }

        /// <summary>
        /// チェックボックスでチェックされているかどうか
        /// </summary>
        private bool _ischecked = false;
        public bool ischecked {
            get {
                return _ischecked;
            }
            set {
                if (value != _ischecked) {
                    this._ischecked = value;
                    this.OnPropertyChanged("ischecked");
                }
            }
        }

        #region INotifyPropertyChanged メンバー
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }

    /// <summary>
    /// 実装仕様書参照コピーの作成対象一覧。対象は種類とキーで一意となり、同じキーの追加は無視する。
    /// </summary>
    public class DialogSpecRefPasteViewModel {
        /// <summary>作成対象の一覧</summary>
        public ObservableCollection<DialogSpecRefPasteTargetLstItem> tgts { get; } = new ObservableCollection<DialogSpecRefPasteTargetLstItem>();

        /// <summary>チェックされた作成対象</summary>
        public List<DialogSpecRefPasteTargetLstItem> checkedTgts {
            get {
                // Builds a new snapshot list on each read; later checkbox changes do not update a
                // list already obtained.
                return tgts.Where(r => r.ischecked).ToList();
            }
        }

        /// <summary>作成対象を追加する（既にあれば何もしない）</summary>
        public void AddTgt(string tgtTyp, string key1, string key2, string key3) {
            if (FindTgt(tgtTyp, key1, key2, key3) == null) {
                tgts.Add(new DialogSpecRefPasteTargetLstItem(tgtTyp, key1, key2, key3));
            }
        }

        /// <summary>チェックされた作成対象を返す。ないか、チェックされていない場合は null</summary>
        public DialogSpecRefPasteTargetLstItem ChkTgt(string tgtTyp, string key1, string key2, string key3) {
            var r = FindTgt(tgtTyp, key1, key2, key3);
            return (r != null && r.ischecked) ? r : null;
        }

        private DialogSpecRefPasteTargetLstItem FindTgt(string tgtTyp, string key1, string key2, string key3) {
            foreach (var r in tgts) {
                // Exact, case-sensitive equality on all four fields; null and "" count as
                // different, so AddTgt("t","a","b",null) followed by AddTgt("t","a","b","")
                // creates two items.
                if (r.tgtTyp == tgtTyp && r.key1 == key1 && r.key2 == key2 && r.key3 == key3) {
                    return r;
                }
            }
            return null;
        }
    }
}
