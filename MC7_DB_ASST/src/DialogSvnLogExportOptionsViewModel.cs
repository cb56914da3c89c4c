/*
 * Bindable state for the SVN log and export dialog: repository URL, tool folder, search text, save
 * folder, output flags and the most recently fetched log entries. Setters raise PropertyChanged
 * only on an actual change. The buttons' actions are delegate fields filled in from outside; they
 * share this object's state, with the export working on whatever lstLog currently holds.
 */
using System;
using System.Collections.Generic;

namespace MC7_DB_ASST
{
    /// <summary>
    /// SVNログ確認・エクスポート画面のビュー用クラス。ボタンの処理 OnRunSvnLog / OnRunSvnExport は呼び出し元が設定する。
    /// </summary>
    public class DialogSvnLogExportOptionsViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Null until assigned, so whatever invokes these delegates has to check for null first.
        /// </summary>
        public Action OnRunSvnLog;
        public Action OnRunSvnExport;

        #region プロパティ
        private string _Url;
        private string _Folder;
        private string _SearchString;
        private string _SaveFolder;
        private bool _AppendFlg;
        private bool _KeyFldNmFlg;
        private bool _OutputByRevFlg;
        /// <summary>
        /// Starts null, unlike the encoding list in the connection model, so readers must handle
        /// null until a log has been fetched.
        /// </summary>
        private List<SvnLogEntry> _lstLog;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>SVNのルートURL</summary>
        public string Url
        {
            get
            {
                return this._Url;
            }
            set
            {
                // Plain string comparison: case differences count as a change and do notify.
                if (this._Url == value)
                    return;
                this._Url = value;
                OnPropertyChanged("Url");
            }
        }

        /// <summary>svn コマンドの格納フォルダ（空なら PATH から探す）</summary>
        public string Folder
        {
            get
            {
                return this._Folder;
            }
            set
            {
                if (this._Folder == value)
                    return;
                this._Folder = value;
                OnPropertyChanged("Folder");
            }
        }

        /// <summary>検索文字列（コミットメッセージ・パス）</summary>
        public string SearchString
        {
            get
            {
                return this._SearchString;
            }
            set
            {
                if (this._SearchString == value)
                    return;
                this._SearchString = value;
                OnPropertyChanged("SearchString");
            }
        }

        /// <summary>保存先フォルダ</summary>
        public string SaveFolder
        {
            get
            {
                return this._SaveFolder;
            }
            set
            {
                if (this._SaveFolder == value)
                    return;
                this._SaveFolder = value;
                OnPropertyChanged("SaveFolder");
            }
        }

        /// <summary>ログCSVに追記する</summary>
        public bool AppendFlg
        {
            get
            {
                return this._AppendFlg;
            }
            set
            {
                // Bool flags start false and notify only when toggled.
                if (this._AppendFlg == value)
                    return;
                this._AppendFlg = value;
                OnPropertyChanged("AppendFlg");
            }
        }

        /// <summary>出力フォルダ名に検索文字列を付ける</summary>
        public bool KeyFldNmFlg
        {
            get
            {
                return this._KeyFldNmFlg;
            }
            set
            {
                if (this._KeyFldNmFlg == value)
                    return;
                this._KeyFldNmFlg = value;
                OnPropertyChanged("KeyFldNmFlg");
            }
        }

        /// <summary>リビジョンごとのフォルダに出力する</summary>
        public bool OutputByRevFlg
        {
            get
            {
                return this._OutputByRevFlg;
            }
            set
            {
                if (this._OutputByRevFlg == value)
                    return;
                this._OutputByRevFlg = value;
                OnPropertyChanged("OutputByRevFlg");
            }
        }

        /// <summary>直近のログ出力で取得したログ（エクスポート対象）</summary>
        public List<SvnLogEntry> lstLog
        {
            get
            {
                return this._lstLog;
            }
            set
            {
                // Reference comparison: refilling the same list in place raises nothing, so a new
                // list has to be assigned for bindings to refresh.
                if (this._lstLog == value)
                    return;
                this._lstLog = value;
                OnPropertyChanged("lstLog");
            }
        }
        #endregion
    }
}
