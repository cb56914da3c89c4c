/*
 * Bindable progress state for the modeless progress dialog: a total, a running count and a
 * message. Each setter raises PropertyChanged only when the value actually changes, so the dialog
 * updates only on real changes.
 */
namespace MC7_DB_ASST
{
    /// <summary>
    /// 進捗ダイアログのビュー用クラス。Ribbon.ShowStatusBar が count を進め、status に
    /// "[count/totalCount]メッセージ" を書く。
    /// </summary>
    public class DialogProgressViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        #region プロパティ
        private int _totalCount;
        private int _count;
        private string _status;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>処理対象の総数</summary>
        public int totalCount
        {
            get
            {
                return this._totalCount;
            }
            set
            {
                // Int equality check: setting totalCount to its current value raises nothing.
                if (this._totalCount == value)
                    return;
                this._totalCount = value;
                OnPropertyChanged("totalCount");
            }
        }

        /// <summary>処理済みの数</summary>
        public int count
        {
            get
            {
                return this._count;
            }
            set
            {
                // Assigning the same count twice (for example 3 then 3) produces one notification,
                // not two.
                if (this._count == value)
                    return;
                this._count = value;
                OnPropertyChanged("count");
            }
        }

        /// <summary>表示メッセージ</summary>
        public string status
        {
            get
            {
                return this._status;
            }
            set
            {
                // Only a changed message reaches the view; repeating the same status text is
                // silent.
                if (this._status == value)
                    return;
                this._status = value;
                OnPropertyChanged("status");
            }
        }
        #endregion
    }
}
