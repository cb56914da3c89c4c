/*
 * Bindable state for the script merge dialog: the candidate output file names, the chosen name and
 * the SPOOL flag. Each one raises PropertyChanged through OnPropertyChanged when its value
 * changes.
 */
using System.Collections.Generic;

namespace MC7_DB_ASST
{
    /// <summary>
    /// SQLスクリプトマージ画面のビュー用クラス。出力ファイル名の候補と、SPOOL行を出力しない指定を持つ。
    /// </summary>
    public class DialogMergeScriptsViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        #region プロパティ
        private List<string> _lstOutputFileNm = new List<string>();
        private string _outputFileNm;
        private bool _spoolNotOutputFlg;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // Raising is skipped when no handler is attached.
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>出力ファイル名の候補</summary>
        public List<string> lstOutputFileNm
        {
            get
            {
                return this._lstOutputFileNm;
            }
            set
            {
                // The list is compared by reference, so adding or removing items in place raises
                // no notification; only assigning another list does.
                if (this._lstOutputFileNm == value)
                    return;
                this._lstOutputFileNm = value;
                OnPropertyChanged("lstOutputFileNm");
            }
        }

        /// <summary>出力ファイル名</summary>
        public string outputFileNm
        {
            get
            {
                return this._outputFileNm;
            }
            set
            {
                // Setting an equal value returns early, so bindings are not notified when nothing
                // has changed.
                if (this._outputFileNm == value)
                    return;
                this._outputFileNm = value;
                OnPropertyChanged("outputFileNm");
            }
        }

        /// <summary>SPOOL行をコメントにする</summary>
        public bool spoolNotOutputFlg
        {
            get
            {
                return this._spoolNotOutputFlg;
            }
            set
            {
                if (this._spoolNotOutputFlg == value)
                    return;
                this._spoolNotOutputFlg = value;
                OnPropertyChanged("spoolNotOutputFlg");
            }
        }
        #endregion
    }
}
