/*
 * Item type for checkable entries in a bound list, pairing a stored itemValue with a display
 * caption. Only ischecked raises PropertyChanged, so a checkbox bound to it stays in sync both
 * ways.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace MC7_DB_ASST {
    /// <summary>
    /// コンボボックスのリストにバインドするとき必要になる
    /// </summary>
    public class DialogCmbLstTargetItem : System.ComponentModel.INotifyPropertyChanged {

        // 項目行のデータ(1跨り)
        public string itemValue {
            get; set;
        }

        // 項目行のデータ(2跨り)
        public string caption {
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
                // Fires only on an actual change, so setting the same state from code does not
                // echo back to the UI. itemValue and caption are plain auto-properties and do not
                // notify.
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
}
