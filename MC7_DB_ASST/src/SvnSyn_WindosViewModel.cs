/*
 * View model for a window that selects a project folder and SVN IDs, raising PropertyChanged for
 * each bound property. Setting curProjFld drives the rest: it reloads the SVN ID list for that
 * folder and resets the target and current IDs. oModel_Svn_Syn supplies that data, so it must be
 * assigned before a non-empty folder is set. Each setter returns early on an unchanged value, so
 * no event fires and nothing reloads.
 */
using BELTETO.MelleLio.DB;
using System.Collections.Generic;
using System.ComponentModel;

namespace MC7_DB_ASST
{
    class SvnSyn_WindosViewModel : INotifyPropertyChanged
    {
        private string _save_path;
        private string _curProjFld;
        private string _curSvnId;
        private string _toSvnId;
        /// <summary>
        /// A public field rather than a property, so assigning it raises no notification;
        /// curProjFld reads dict_proj_svn and get_cur_svn_id from it.
        /// </summary>
        public Model_Svn_Syn oModel_Svn_Syn;
        private List<string> _lstProjFld;
        private List<string> _lstProjSvnId;
        private string _status;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The names passed in must match the property names exactly for bindings to refresh.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this,
                  new PropertyChangedEventArgs(propertyName));
            }
        }

        public string save_path
        {
            get
            {
                return _save_path;
            }

            set
            {
                if (_save_path == value)
                    return;

                _save_path = value;
                OnPropertyChanged("save_path");
            }
        }

        public string curProjFld
        {
            get
            {
                return _curProjFld;
            }

            set
            {
                if (_curProjFld == value)
                    return;

                _curProjFld = value;

                // A null or empty folder resets the SVN list to empty and both IDs to empty
                // strings, not null.
                if (string.IsNullOrEmpty(_curProjFld))
                {
                    lstProjSvnId = new List<string>();
                    toSvnId = string.Empty;
                    curSvnId = string.Empty;
                }
                else
                {
                    // The indexer throws when the folder is missing from dict_proj_svn, and [0]
                    // throws on an empty list. The dependent properties raise their own events
                    // before curProjFld's event.
                    lstProjSvnId = oModel_Svn_Syn.dict_proj_svn[_curProjFld];
                    toSvnId = lstProjSvnId[0];
                    curSvnId = oModel_Svn_Syn.get_cur_svn_id(_curProjFld);
                }
                OnPropertyChanged("curProjFld");
            }
        }

        public string curSvnId
        {
            get
            {
                return _curSvnId;
            }

            set
            {
                if (_curSvnId == value)
                    return;

                _curSvnId = value;

                OnPropertyChanged("curSvnId");
            }
        }

        public string toSvnId
        {
            get
            {
                return _toSvnId;
            }

            set
            {
                if (_toSvnId == value)
                    return;

                _toSvnId = value;

                OnPropertyChanged("toSvnId");
            }
        }

        public List<string> lstProjFld
        {
            get
            {
                return _lstProjFld;
            }

            set
            {
                // Compares list references, so assigning the same list after changing its contents
                // raises no event.
                if (_lstProjFld == value)
                    return;

                _lstProjFld = value;

                OnPropertyChanged("lstProjFld");
            }
        }

        public List<string> lstProjSvnId
        {
            get
            {
                return _lstProjSvnId;
            }

            set
            {
                if (_lstProjSvnId == value)
                    return;

                _lstProjSvnId = value;

                OnPropertyChanged("lstProjSvnId");
            }
        }

        public string status
        {
            get
            {
                return _status;
            }

            set
            {
                if (_status == value)
                    return;

                _status = value;

                OnPropertyChanged("status");
            }
        }
    }
}
