/*
 * Carries the options of a database update dialog: where generated SQL goes (sqlOutputTyp), which
 * tables are targeted (tblNms, a list of checkable DialogCmbLstTargetItem entries), and three
 * boolean switches. Each setter raises PropertyChanged only when the value differs, so two-way
 * bindings can write back without loops.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace MC7_DB_ASST {
    /// <summary>
    /// SQLの出力先：Exec は直接実行、String はクリップボードへ出力
    /// </summary>
    public enum DBUpdateReserve_SQLOutputTyp {
        /// <summary>
        /// Exec is pinned to 0, the default of an enum field, so a new view model starts with Exec
        /// selected until sqlOutputTyp is set.
        /// </summary>
        Exec = 0,
        String
    }

    public class DialogDBUpdateReserveViewModel : INotifyPropertyChanged {
        /// <summary>
        /// SQLの出力先
        /// </summary>
        private DBUpdateReserve_SQLOutputTyp _sqlOutputTyp;
        public DBUpdateReserve_SQLOutputTyp sqlOutputTyp {
            get {
                return _sqlOutputTyp;
            }
            set {
                if (_sqlOutputTyp == value) {
                    return;
                }
                _sqlOutputTyp = value;
                this.OnPropertyChanged("sqlOutputTyp");
            }
        }
        /// <summary>
        /// 対象テーブル
        /// </summary>
        private List<DialogCmbLstTargetItem> _tblNms;
        /// <summary>
        /// Starts as null until assigned. Replacing the list notifies the view, while ticking a
        /// table raises PropertyChanged on that item, not on tblNms.
        /// </summary>
        public List<DialogCmbLstTargetItem> tblNms {
            get {
                return _tblNms;
            }
            set {
                if (_tblNms == value) {
                    return;
                }
                _tblNms = value;
                this.OnPropertyChanged("tblNms");
            }
        }
        /// <summary>
        /// 条件列を無視
        /// </summary>
        private bool _ignoreExCtrlFlg = true;
        /// <summary>
        /// Initialised to true, unlike the other flags here, which start false.
        /// </summary>
        public bool ignoreExCtrlFlg {
            get {
                return _ignoreExCtrlFlg;
            }
            set {
                if (_ignoreExCtrlFlg == value) {
                    return;
                }
                _ignoreExCtrlFlg = value;
                this.OnPropertyChanged("ignoreExCtrlFlg");
            }
        }
        /// <summary>
        /// Delete、Insert文の使用
        /// </summary>
        private bool _delInsFlg;
        public bool delInsFlg {
            get {
                return _delInsFlg;
            }
            set {
                if (_delInsFlg == value) {
                    return;
                }
                _delInsFlg = value;
                this.OnPropertyChanged("delInsFlg");
            }
        }
        /// <summary>
        /// 「是正用ビュー」の使用
        /// </summary>
        private bool _useUpdVwFlg;
        public bool useUpdVwFlg {
            get {
                return _useUpdVwFlg;
            }
            set {
                if (_useUpdVwFlg == value) {
                    return;
                }
                _useUpdVwFlg = value;
                this.OnPropertyChanged("useUpdVwFlg");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName) {
            // The null check covers the case where nothing is bound yet; with no handlers the
            // change is simply not announced.
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
