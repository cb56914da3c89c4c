/*
 * Holds the settings of a data import dialog as bindable properties. These are row positions
 * (titleRowNum, dataRowNum_From, dataRowNum_To), a key list in uKeys, and boolean switches for
 * table copying, difference checks, check-only runs and statement style. Every exposed property
 * compares with its backing field and returns early when the value is equal. Otherwise it stores
 * the value and raises PropertyChanged with the property's name. Nothing here validates the values
 * or relates them to each other.
 */
using BELTETO.MelleLio.DB;
using System.ComponentModel;
using System.Windows;

namespace MC7_DB_ASST {
    public class DialogDataImportOptionsViewModel : INotifyPropertyChanged {
        /// <summary>
        /// タイトル行
        /// </summary>
        private int _titleRowNum;
        /// <summary>
        /// Row numbers are plain ints starting at 0, and the setter accepts any value, including
        /// negatives.
        /// </summary>
        public int titleRowNum {
            get {
                return _titleRowNum;
            }
            set {
                if (_titleRowNum == value) {
                    return;
                }
                _titleRowNum = value;
                this.OnPropertyChanged("titleRowNum");
            }
        }
        /// <summary>
        /// データ行From
        /// </summary>
        private int _dataRowNum_From;
        public int dataRowNum_From {
            get {
                return _dataRowNum_From;
            }
            set {
                if (_dataRowNum_From == value) {
                    return;
                }
                _dataRowNum_From = value;
                this.OnPropertyChanged("dataRowNum_From");
            }
        }
        /// <summary>
        /// データ行To
        /// </summary>
        private int _dataRowNum_To;
        /// <summary>
        /// No relation to dataRowNum_From is kept here: From 10 and To 5 are both stored as given.
        /// </summary>
        public int dataRowNum_To {
            get {
                return _dataRowNum_To;
            }
            set {
                if (_dataRowNum_To == value) {
                    return;
                }
                _dataRowNum_To = value;
                this.OnPropertyChanged("dataRowNum_To");
            }
        }
        /// <summary>
        /// 条件列を無視
        /// </summary>
        private bool _ignoreExCtrlFlg;
        /// <summary>
        /// Starts false here, while the database update dialog's view model starts its flag of the
        /// same name at true.
        /// </summary>
        public bool ignoreExCtrlFlg {
            get {
                return _ignoreExCtrlFlg;
            }
            set {
                if (_ignoreExCtrlFlg == value) {
                    return;
                }
                _ignoreExCtrlFlg = value;
                this.OnPropertyChanged("ignoreExCtrlFlg");
            }
        }
        /// <summary>
        /// 複写テーブルを作成
        /// </summary>
        private bool _createTableFlg;
        /// <summary>
        /// createTableFlg and useBkTableFlg are independent bools; setting one does not clear or
        /// set the other.
        /// </summary>
        public bool createTableFlg {
            get {
                return _createTableFlg;
            }
            set {
                if (_createTableFlg == value) {
                    return;
                }
                _createTableFlg = value;
                this.OnPropertyChanged("createTableFlg");
            }
        }
        /// <summary>
        /// 複写テーブルを使用
        /// </summary>
        private bool _useBkTableFlg;
        public bool useBkTableFlg {
            get {
                return _useBkTableFlg;
            }
            set {
                if (_useBkTableFlg == value) {
                    return;
                }
                _useBkTableFlg = value;
                this.OnPropertyChanged("useBkTableFlg");
            }
        }
        /// <summary>
        /// 差分チェック
        /// </summary>
        private bool _updChkFlg;
        public bool updChkFlg {
            get {
                return _updChkFlg;
            }
            set {
                if (_updChkFlg == value) {
                    return;
                }
                _updChkFlg = value;
                this.OnPropertyChanged("updChkFlg");
            }
        }
        /// <summary>
        /// チェックのみ実行
        /// </summary>
        private bool _chkOnlyFlg;
        /// <summary>
        /// chkOnlyFlg and updChkFlg are likewise independent, and no setter here enforces a
        /// combination.
        /// </summary>
        public bool chkOnlyFlg {
            get {
                return _chkOnlyFlg;
            }
            set {
                if (_chkOnlyFlg == value) {
                    return;
                }
                _chkOnlyFlg = value;
                this.OnPropertyChanged("chkOnlyFlg");
            }
        }
        /// <summary>
        /// 表示列設定を優先
        /// </summary>
        private bool _displayPriorityFlg;
        public bool displayPriorityFlg {
            get {
                return _displayPriorityFlg;
            }
            set {
                if (_displayPriorityFlg == value) {
                    return;
                }
                _displayPriorityFlg = value;
                this.OnPropertyChanged("displayPriorityFlg");
            }
        }
        /// <summary>
        /// 主キー項番
        /// </summary>
        private string _uKeys;
        /// <summary>
        /// Kept as free text with no parsing or format check here; the default is null rather than
        /// empty.
        /// </summary>
        public string uKeys {
            get {
                return _uKeys;
            }
            set {
                if (_uKeys == value) {
                    return;
                }
                _uKeys = value;
                // The string passed must match the property name exactly, because bindings match
                // PropertyChanged by that name; a mismatch silently stops the UI refreshing.
                this.OnPropertyChanged("uKeys");
            }
        }
        /// <summary>
        /// ログファイル名
        /// </summary>
        private string _logFileNm;
        /// <summary>
        /// Delete、Insert文の使用
        /// </summary>
        private bool _delInsFlg;
        public bool delInsFlg {
            get {
                return _delInsFlg;
            }
            set {
                if (_delInsFlg == value) {
                    return;
                }
                _delInsFlg = value;
                this.OnPropertyChanged("delInsFlg");
            }
        }
        /// <summary>
        /// 「是正用ビュー」の使用
        /// </summary>
        private bool _useUpdVwFlg;
        /// <summary>
        /// delInsFlg and useUpdVwFlg share names with options of the database update dialog's view
        /// model but are separate fields, here both defaulting to false.
        /// </summary>
        public bool useUpdVwFlg {
            get {
                return _useUpdVwFlg;
            }
            set {
                if (_useUpdVwFlg == value) {
                    return;
                }
                _useUpdVwFlg = value;
                this.OnPropertyChanged("useUpdVwFlg");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) {
            // Raised with the name of the changed property, so only bindings to that property
            // update.
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
