/*
 * Holds the table alias and module id entered in a dialog, raises PropertyChanged when either
 * changes, and copies both into a new CG_Table_Setting on request.
 */
using BELTETO.MelleLio.DB;
using System.Windows;

namespace MC7_DB_ASST
{
    class DialogGenTableCodeViewModel : System.ComponentModel.INotifyPropertyChanged
    {

        #region プロパティ
        private string _tabAlias;
        private string _moduleId;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises nothing when no handler is subscribed.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>テーブル略称</summary>
        public string tabAlias
        {
            get
            {
                return this._tabAlias;
            }
            set
            {
                // Assigning the current value again returns early, so bindings get no redundant
                // notification.
                if (this._tabAlias == value)
                    return;
                this._tabAlias = value;
                OnPropertyChanged("tabAlias");
            }
        }

        /// <summary>モジュールID</summary>
        public string moduleId
        {
            get
            {
                return this._moduleId;
            }
            set
            {
                if (this._moduleId == value)
                    return;
                this._moduleId = value;
                OnPropertyChanged("moduleId");
            }
        }

        /// <summary>
        /// Each call returns a fresh object holding the values at that moment; later edits to the
        /// view model do not reach it.
        /// </summary>
        public CG_Table_Setting GetCG_Table_Setting()
        {
            return new CG_Table_Setting
            {
                tabAlias = this.tabAlias,
                moduleId = this.moduleId
            };
        }
        #endregion

    }
}
