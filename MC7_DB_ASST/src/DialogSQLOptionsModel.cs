/*
 * Adds SQL output options to the connection settings model it extends: flags for which statement
 * kinds to write, a flag for exporting SELECT results and an initialization time. It reuses the
 * base class's PropertyChanged event and protected OnPropertyChanged, so views bound to either the
 * inherited or the new properties see changes through one event.
 */
using System;

namespace MC7_DB_ASST
{
    /// <summary>
    /// SQL出力オプション画面のビュー用クラス。会社コードなどの接続情報は DialogOpenSQLPlusModel から継ぐ。
    /// </summary>
    public class DialogSQLOptionsModel : DialogOpenSQLPlusModel
    {
        #region プロパティ
        /// <summary>
        /// Every flag here starts false, so nothing is selected until the caller sets it.
        /// </summary>
        private bool _ignoreExCtrlFlg;
        /// <summary>
        /// Holds DateTime.MinValue until the caller sets it.
        /// </summary>
        private DateTime _initTimeStamp;
        private bool _outSelFlg;
        private bool _outInsFlg;
        private bool _outUpdFlg;
        private bool _outDelFlg;
        private bool _selectExportFlg;

        /// <summary>条件列（排他制御列）を無視</summary>
        public bool ignoreExCtrlFlg
        {
            get
            {
                return this._ignoreExCtrlFlg;
            }
            set
            {
                if (this._ignoreExCtrlFlg == value)
                    return;
                this._ignoreExCtrlFlg = value;
                // Calls the protected OnPropertyChanged of the base class, so subscribers to the
                // inherited event are notified.
                OnPropertyChanged("ignoreExCtrlFlg");
            }
        }

        /// <summary>初期化時刻（設定の再読込と比べる）</summary>
        public DateTime initTimeStamp
        {
            get
            {
                return this._initTimeStamp;
            }
            set
            {
                // DateTime == compares ticks only, so two times with equal ticks but different
                // Kind count as equal and raise no event.
                if (this._initTimeStamp == value)
                    return;
                this._initTimeStamp = value;
                OnPropertyChanged("initTimeStamp");
            }
        }

        /// <summary>SELECT文を出力</summary>
        public bool outSelFlg
        {
            get
            {
                return this._outSelFlg;
            }
            set
            {
                if (this._outSelFlg == value)
                    return;
                this._outSelFlg = value;
                OnPropertyChanged("outSelFlg");
            }
        }

        /// <summary>INSERT文を出力</summary>
        public bool outInsFlg
        {
            get
            {
                return this._outInsFlg;
            }
            set
            {
                if (this._outInsFlg == value)
                    return;
                this._outInsFlg = value;
                OnPropertyChanged("outInsFlg");
            }
        }

        /// <summary>UPDATE文を出力</summary>
        public bool outUpdFlg
        {
            get
            {
                return this._outUpdFlg;
            }
            set
            {
                if (this._outUpdFlg == value)
                    return;
                this._outUpdFlg = value;
                OnPropertyChanged("outUpdFlg");
            }
        }

        /// <summary>DELETE文を出力</summary>
        public bool outDelFlg
        {
            get
            {
                return this._outDelFlg;
            }
            set
            {
                if (this._outDelFlg == value)
                    return;
                this._outDelFlg = value;
                OnPropertyChanged("outDelFlg");
            }
        }

        /// <summary>SELECTの結果データを新しいブックに出力</summary>
        public bool selectExportFlg
        {
            get
            {
                return this._selectExportFlg;
            }
            set
            {
                // Like the other flags, re-setting the current value raises no notification.
                if (this._selectExportFlg == value)
                    return;
                this._selectExportFlg = value;
                OnPropertyChanged("selectExportFlg");
            }
        }
        #endregion
    }
}
