/*
 * View model for a dialog that picks one file name from a list: lstKnowHowFileNm supplies the
 * choices and knowHowFileNm carries the selected one, and each setter notifies bound controls only
 * when the value actually changes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace MC7_DB_ASST {
    /// <summary>
    /// DialogChooseKnowHow.xaml のビュー用クラス
    /// </summary>
    internal class DialogChooseKnowHowModel : INotifyPropertyChanged {

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// 共有情報のファイル名
        /// </summary>
        private string _knowHowFileNm;
        public string knowHowFileNm {
            get {
                return _knowHowFileNm;
            }
            set {
                // String equality is by value, so selecting the same name again fires no
                // PropertyChanged.
                if (_knowHowFileNm == value) {
                    return;
                }
                _knowHowFileNm = value;
                this.OnPropertyChanged("knowHowFileNm");
            }
        }

        private List<string> _lstKnowHowFileNm = new List<string>();
        public List<string> lstKnowHowFileNm {
            get {
                return _lstKnowHowFileNm;
            }
            set {
                // Reference comparison: in-place edits to the list are not announced; assign a new
                // list instance to make bindings reload.
                if (_lstKnowHowFileNm == value) {
                    return;
                }
                _lstKnowHowFileNm = value;
                this.OnPropertyChanged("lstKnowHowFileNm");
            }
        }

    }

}
