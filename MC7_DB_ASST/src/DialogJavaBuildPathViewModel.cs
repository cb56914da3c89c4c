/*
 * Holds the options of a build-path dialog: the SetBuildPathTyp and SetBuildPathChkTyp choices,
 * the target project list, an include flag and a module id string. Each property raises
 * PropertyChanged through OnPropertyChanged when its value changes.
 */
using BELTETO.MelleLio.DB;
using System.Collections.Generic;

namespace MC7_DB_ASST
{
    public class DialogJavaBuildPathViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        #region プロパティ
        /// <summary>
        /// Starts at the enum's default value, unlike _chkTyp.
        /// </summary>
        private MakeJARClass.SetBuildPathTyp _setTyp;
        /// <summary>
        /// Defaults to chkSameVerFlg, so a fresh dialog starts with that check selected rather than
        /// relying on the enum's default.
        /// </summary>
        private MakeJARClass.SetBuildPathChkTyp _chkTyp = MakeJARClass.SetBuildPathChkTyp.chkSameVerFlg;
        /// <summary>
        /// Null until a list is assigned; projs hands out this same list, so editing it in place
        /// raises no notification.
        /// </summary>
        private List<DialogCmbLstTargetItem> _projs;
        private bool _includeCommFlg;
        private string _dev_module_ids;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscriber, nothing is raised.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public MakeJARClass.SetBuildPathTyp setTyp
        {
            get
            {
                return this._setTyp;
            }
            set
            {
                if (this._setTyp == value)
                    return;
                this._setTyp = value;
                OnPropertyChanged("setTyp");
            }
        }
        public MakeJARClass.SetBuildPathChkTyp chkTyp
        {
            get
            {
                return this._chkTyp;
            }
            set
            {
                if (this._chkTyp == value)
                    return;
                this._chkTyp = value;
                OnPropertyChanged("chkTyp");
            }
        }
        public List<DialogCmbLstTargetItem> projs
        {
            get
            {
                return this._projs;
            }
            set
            {
                // Reference comparison: only assigning a different list object notifies.
                if (this._projs == value)
                    return;
                this._projs = value;
                OnPropertyChanged("projs");
            }
        }
        public bool includeCommFlg
        {
            get
            {
                return this._includeCommFlg;
            }
            set
            {
                if (this._includeCommFlg == value)
                    return;
                this._includeCommFlg = value;
                OnPropertyChanged("chkOnlyFlg");
            }
        }

        /// <summary>モジュールIDリスト </summary>
        public string dev_module_ids
        {
            get
            {
                return this._dev_module_ids;
            }
            set
            {
                // The ids are kept as one string; this class neither splits nor checks them.
                if (this._dev_module_ids == value)
                    return;
                this._dev_module_ids = value;
                OnPropertyChanged("dev_module_ids");
            }
        }

        #endregion

    }
}
