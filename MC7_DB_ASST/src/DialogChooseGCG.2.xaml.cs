/*
 * Holds the state of a selection dialog. lstGCGSrcTyp holds the list of choices, GCGSrcTyp holds
 * the chosen entry, and baseDi holds a directory reference. The two string and list setters raise
 * PropertyChanged so bound WPF controls refresh.
 */
using Newtonsoft.Json.Linq;
using BELTETO.MelleLio.DB;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Web.Configuration;
using System.Windows;

namespace MC7_DB_ASST {
    /// <summary>
    /// ウィンドウdialogChooseGCGのビュー用クラス
    /// </summary>
    internal class DialogChooseGCGModel : INotifyPropertyChanged {

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Plain auto-property, so assigning it raises no change notification and bindings to it do
        /// not refresh after their first read.
        /// </summary>
        public DirectoryInfo baseDi { get; set; }

        /// <summary>
        /// 配信資材の種類
        /// </summary>
        private string _GCGSrcTyp;
        public string GCGSrcTyp {
            get {
                return _GCGSrcTyp;
            }
            set {
                if (_GCGSrcTyp == value) {
                    return;
                }
                _GCGSrcTyp = value;
                this.OnPropertyChanged("GCGSrcTyp");
            }
        }

        private List<string> _lstGCGSrcTyp = new List<string>();
        public List<string> lstGCGSrcTyp {
            get {
                return _lstGCGSrcTyp;
            }
            set {
                // Compares by reference, so assigning the same list instance does nothing, and
                // adding to or removing from the current list raises no notification; assign a new
                // list to refresh the view.
                if (_lstGCGSrcTyp == value) {
                    return;
                }
                _lstGCGSrcTyp = value;
                this.OnPropertyChanged("lstGCGSrcTyp");
            }
        }


    }
}
