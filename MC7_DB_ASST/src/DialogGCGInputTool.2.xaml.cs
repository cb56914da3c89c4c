/*
 * Backs a small input dialog: lstVal lists candidate values and Val holds the chosen or typed
 * value, with each setter raising PropertyChanged only when the value changes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace MC7_DB_ASST {
    /// <summary>
    /// ウィンドウDialogGCGInputToolのビュー用クラス
    /// </summary>
    public class DialogGCGInputToolModel : INotifyPropertyChanged {

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        private string _Val;
        public string Val {
            get {
                return _Val;
            }
            set {
                if (_Val == value) {
                    return;
                }
                _Val = value;
                this.OnPropertyChanged("Val");
            }
        }

        /// <summary>
        /// Starts as an empty list rather than null, so a bound list shows no entries. In-place
        /// changes are not announced; only assigning a different instance is.
        /// </summary>
        private List<string> _lstVal = new List<string>();
        public List<string> lstVal {
            get {
                return _lstVal;
            }
            set {
                if (_lstVal == value) {
                    return;
                }
                _lstVal = value;
                this.OnPropertyChanged("lstVal");
            }
        }


    }
}
