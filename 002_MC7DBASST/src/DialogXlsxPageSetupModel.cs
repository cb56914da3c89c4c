using System;
using System.Collections.Generic;

namespace MC7_DB_ASST
{
    /// <summary>
    /// xlsxレイアウト（ページ設定）出力・取込画面のビュー用クラス。ボタンの処理 OnCSVExport / OnCSVImport と
    /// Func は呼び出し元が設定する。init は初回の設定が済んだかを示す。
    /// </summary>
    public class DialogXlsxPageSetupModel : System.ComponentModel.INotifyPropertyChanged
    {
        public Action OnCSVExport;
        public Action OnCSVImport;
        public Action Func;
        public bool init;
        public string functionNm;

        #region プロパティ
        private string _XFNm;
        private string _ExpFNm;
        private string _ImpFNm;
        private string _ExcelInitialDirectory;
        private bool _AppendFlg;
        private string _title;
        private string _Caption;
        private List<string> _headInfo;
        private string _inputFNmLabel;
        private bool _isShowOutputFNm;
        private string _DialogMode;
        private string _search_word;
        private bool _search_word_isSheetName;
        private bool _synchro_kahen_row;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>対象のxlsxファイル</summary>
        public string XFNm
        {
            get
            {
                return this._XFNm;
            }
            set
            {
                if (this._XFNm == value)
                    return;
                this._XFNm = value;
                OnPropertyChanged("XFNm");
            }
        }

        /// <summary>CSV出力先ファイル</summary>
        public string ExpFNm
        {
            get
            {
                return this._ExpFNm;
            }
            set
            {
                if (this._ExpFNm == value)
                    return;
                this._ExpFNm = value;
                OnPropertyChanged("ExpFNm");
            }
        }

        /// <summary>CSV取込元ファイル</summary>
        public string ImpFNm
        {
            get
            {
                return this._ImpFNm;
            }
            set
            {
                if (this._ImpFNm == value)
                    return;
                this._ImpFNm = value;
                OnPropertyChanged("ImpFNm");
            }
        }

        /// <summary>xlsxファイル選択の初期フォルダ</summary>
        public string ExcelInitialDirectory
        {
            get
            {
                return this._ExcelInitialDirectory;
            }
            set
            {
                if (this._ExcelInitialDirectory == value)
                    return;
                this._ExcelInitialDirectory = value;
                OnPropertyChanged("ExcelInitialDirectory");
            }
        }

        /// <summary>CSV出力に追記する</summary>
        public bool AppendFlg
        {
            get
            {
                return this._AppendFlg;
            }
            set
            {
                if (this._AppendFlg == value)
                    return;
                this._AppendFlg = value;
                OnPropertyChanged("AppendFlg");
            }
        }

        /// <summary>画面タイトル</summary>
        public string title
        {
            get
            {
                return this._title;
            }
            set
            {
                if (this._title == value)
                    return;
                this._title = value;
                OnPropertyChanged("title");
            }
        }

        /// <summary>説明文</summary>
        public string Caption
        {
            get
            {
                return this._Caption;
            }
            set
            {
                if (this._Caption == value)
                    return;
                this._Caption = value;
                OnPropertyChanged("Caption");
            }
        }

        /// <summary>見出し</summary>
        public List<string> headInfo
        {
            get
            {
                return this._headInfo;
            }
            set
            {
                if (this._headInfo == value)
                    return;
                this._headInfo = value;
                OnPropertyChanged("headInfo");
            }
        }

        /// <summary>入力ファイルのラベル</summary>
        public string inputFNmLabel
        {
            get
            {
                return this._inputFNmLabel;
            }
            set
            {
                if (this._inputFNmLabel == value)
                    return;
                this._inputFNmLabel = value;
                OnPropertyChanged("inputFNmLabel");
            }
        }

        /// <summary>出力ファイル名を表示する</summary>
        public bool isShowOutputFNm
        {
            get
            {
                return this._isShowOutputFNm;
            }
            set
            {
                if (this._isShowOutputFNm == value)
                    return;
                this._isShowOutputFNm = value;
                OnPropertyChanged("isShowOutputFNm");
            }
        }

        /// <summary>画面モード（EXP：出力、IMP：取込）</summary>
        public string DialogMode
        {
            get
            {
                return this._DialogMode;
            }
            set
            {
                if (this._DialogMode == value)
                    return;
                this._DialogMode = value;
                OnPropertyChanged("DialogMode");
            }
        }

        /// <summary>検索文字列</summary>
        public string search_word
        {
            get
            {
                return this._search_word;
            }
            set
            {
                if (this._search_word == value)
                    return;
                this._search_word = value;
                OnPropertyChanged("search_word");
            }
        }

        /// <summary>検索文字列がシート名か</summary>
        public bool search_word_isSheetName
        {
            get
            {
                return this._search_word_isSheetName;
            }
            set
            {
                if (this._search_word_isSheetName == value)
                    return;
                this._search_word_isSheetName = value;
                OnPropertyChanged("search_word_isSheetName");
            }
        }

        /// <summary>可変行を同期する</summary>
        public bool synchro_kahen_row
        {
            get
            {
                return this._synchro_kahen_row;
            }
            set
            {
                if (this._synchro_kahen_row == value)
                    return;
                this._synchro_kahen_row = value;
                OnPropertyChanged("synchro_kahen_row");
            }
        }
        #endregion
    }
}
