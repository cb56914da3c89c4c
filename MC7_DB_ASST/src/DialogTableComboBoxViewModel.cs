/*
 * Holds the one value that a pick-one-from-a-list dialog hands back, tblNm, and raises
 * PropertyChanged so a bound view sees each change. Assigning the current value again, null
 * included, raises nothing.
 */
namespace MC7_DB_ASST
{
    /// <summary>
    /// 候補一覧から一つ選ぶ画面のビュー用クラス。選んだ値を tblNm に返す。
    /// </summary>
    public class DialogTableComboBoxViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        #region プロパティ
        private string _tblNm;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // PropertyChanged is null while nobody has subscribed, so this check keeps a change
            // with no listener from throwing.
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>選択されたテーブル名（選択なしの場合は null）</summary>
        public string tblNm
        {
            get
            {
                return this._tblNm;
            }
            set
            {
                if (this._tblNm == value)
                    return;
                this._tblNm = value;
                OnPropertyChanged("tblNm");
            }
        }
        #endregion
    }
}
