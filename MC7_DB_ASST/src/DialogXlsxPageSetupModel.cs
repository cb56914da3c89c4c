/*
 * Holds the bindable state of a dialog that exports an xlsx file's page setup to CSV and imports
 * it back: the xlsx path, the CSV export and import paths, the folder a file picker opens in, and
 * the append switch. Each setter stores its value and raises PropertyChanged with its own property
 * name, but only when the value differs. The export and import work is not done here; the caller
 * supplies it through the two Action fields.
 */
using System;

namespace MC7_DB_ASST
{
    /// <summary>
    /// xlsxレイアウト（ページ設定）出力・取込画面のビュー用クラス。ボタンの処理 OnCSVExport / OnCSVImport は
    /// 呼び出し元が設定する。
    /// </summary>
    public class DialogXlsxPageSetupModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// These are plain public fields, so setting them raises no PropertyChanged. Both stay null
        /// until the caller assigns them, and invoking one that is unassigned throws
        /// NullReferenceException.
        /// </summary>
        public Action OnCSVExport;
        public Action OnCSVImport;

        #region プロパティ
        private string _XFNm;
        private string _ExpFNm;
        private string _ImpFNm;
        private string _ExcelInitialDirectory;
        /// <summary>
        /// Starts false, that is, no append.
        /// </summary>
        private bool _AppendFlg;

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
                // String == compares text, so assigning an equal string, or null over null,
                // returns early without notifying.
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
        #endregion
    }
}
