/*
 * View model for options that shape how copied spreadsheet content becomes text. It covers line
 * and column delimiters, a prefix and suffix per line, quoting, and switches for skipping blanks
 * and for trimming or replacing tabs and spaces. It only stores these values and notifies bindings
 * when they change; no text is transformed here.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace MC7_DB_ASST {
    public class DialogExcelCopyOptionModel : INotifyPropertyChanged {
        /// <summary>
        /// 空白を無視したコピーを行う
        /// </summary>
        private bool _ignoreEmptyFlg;
        /// <summary>
        /// Each bool defaults to false, so a fresh instance has every option switched off.
        /// </summary>
        public bool ignoreEmptyFlg {
            get {
                return _ignoreEmptyFlg;
            }
            set {
                if (_ignoreEmptyFlg == value) {
                    return;
                }
                _ignoreEmptyFlg = value;
                this.OnPropertyChanged("ignoreEmptyFlg");
            }
        }
        /// <summary>
        /// 改行・写行区切り文字を囲む
        /// </summary>
        private bool _quoteFlg;
        public bool quoteFlg {
            get {
                return _quoteFlg;
            }
            set {
                if (_quoteFlg == value) {
                    return;
                }
                _quoteFlg = value;
                this.OnPropertyChanged("quoteFlg");
            }
        }
        /// <summary>
        /// 行区切り文字
        /// </summary>
        private string _delimit_line;
        /// <summary>
        /// Delimiter and affix strings start as null rather than empty until something assigns
        /// them.
        /// </summary>
        public string delimit_line {
            get {
                return _delimit_line;
            }
            set {
                // String comparison is by value, so entering the same text again raises no
                // notification, but null and "" differ and switching between them does notify.
                if (_delimit_line == value) {
                    return;
                }
                _delimit_line = value;
                this.OnPropertyChanged("delimit_line");
            }
        }
        /// <summary>
        /// 列区切り文字
        /// </summary>
        private string _delimit_col;
        public string delimit_col {
            get {
                return _delimit_col;
            }
            set {
                if (_delimit_col == value) {
                    return;
                }
                _delimit_col = value;
                this.OnPropertyChanged("delimit_col");
            }
        }
        /// <summary>
        /// 行の始めに付加する文字列
        /// </summary>
        private string _LinePrefix;
        /// <summary>
        /// LinePrefix and LineSubfix are independent; either may be set without the other.
        /// </summary>
        public string LinePrefix {
            get {
                return _LinePrefix;
            }
            set {
                if (_LinePrefix == value) {
                    return;
                }
                _LinePrefix = value;
                this.OnPropertyChanged("LinePrefix");
            }
        }
        /// <summary>
        /// 行の末尾に付加する文字列
        /// </summary>
        private string _LineSubfix;
        public string LineSubfix {
            get {
                return _LineSubfix;
            }
            set {
                if (_LineSubfix == value) {
                    return;
                }
                _LineSubfix = value;
                this.OnPropertyChanged("LineSubfix");
            }
        }
        /// <summary>
        /// 行の途中にTABがあったら、スペースに置換する
        /// </summary>
        private bool _replaceLineMidTabFlg;
        public bool replaceLineMidTabFlg {
            get {
                return _replaceLineMidTabFlg;
            }
            set {
                if (_replaceLineMidTabFlg == value) {
                    return;
                }
                _replaceLineMidTabFlg = value;
                this.OnPropertyChanged("replaceLineMidTabFlg");
            }
        }
        /// <summary>
        /// 行の末尾の半角スペースを削除する
        /// </summary>
        private bool _delLineEndSpaceFlg;
        /// <summary>
        /// delLineEndSpaceFlg, replaceLineMidTabFlg and delLineStOverTabFlg are separate switches;
        /// setting one changes none of the others.
        /// </summary>
        public bool delLineEndSpaceFlg {
            get {
                return _delLineEndSpaceFlg;
            }
            set {
                if (_delLineEndSpaceFlg == value) {
                    return;
                }
                _delLineEndSpaceFlg = value;
                this.OnPropertyChanged("delLineEndSpaceFlg");
            }
        }
        /// <summary>
        /// 行の先頭の行区切り文字以上のTABを削除する
        /// </summary>
        private bool _delLineStOverTabFlg;
        public bool delLineStOverTabFlg {
            get {
                return _delLineStOverTabFlg;
            }
            set {
                if (_delLineStOverTabFlg == value) {
                    return;
                }
                _delLineStOverTabFlg = value;
                this.OnPropertyChanged("delLineStOverTabFlg");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised only from the setters above, each passing its own property name as a string
        /// literal that bindings match against.
        /// </summary>
        protected void OnPropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
