/*
 * Holds the SQL*Plus launch and DB connection settings as bindable properties for a settings
 * dialog. Each setter returns early when the new value equals the stored one; otherwise it stores
 * the value and raises PropertyChanged with the property's name, so bound controls refresh only on
 * a real change. OnReset is a plain delegate field that no code here invokes.
 */
using System;
using System.Collections.Generic;

namespace MC7_DB_ASST
{
    /// <summary>
    /// SQL*Plus起動・DB接続設定画面のビュー用クラス。OnReset は設定値に戻す処理で、呼び出し元が設定する。
    /// </summary>
    public class DialogOpenSQLPlusModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Stays null until the caller assigns it, so anything invoking it has to check for null
        /// first.
        /// </summary>
        public Action OnReset;

        #region プロパティ
        private string _DBServer;
        private string _DBUserNm;
        private string _DBPwd;
        private string _Encode;
        /// <summary>
        /// Starts as an empty list so a binding sees a non-null list before the caller fills it.
        /// Adding items to this same list raises no notification, because List&lt;T&gt; does not
        /// report changes; only assigning a different list through lstEncode does.
        /// </summary>
        private List<string> _lstEncode = new List<string>();
        private string _WorkFolder;
        private string _co_cd;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event field is null, so this check skips raising instead of
            // throwing.
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>DBサーバー</summary>
        public string DBServer
        {
            get
            {
                return this._DBServer;
            }
            set
            {
                // String == compares by value, so assigning equal text (for example "ORCL" again)
                // raises no event.
                if (this._DBServer == value)
                    return;
                this._DBServer = value;
                OnPropertyChanged("DBServer");
            }
        }

        /// <summary>スキーマ</summary>
        public string DBUserNm
        {
            get
            {
                return this._DBUserNm;
            }
            set
            {
                if (this._DBUserNm == value)
                    return;
                this._DBUserNm = value;
                OnPropertyChanged("DBUserNm");
            }
        }

        /// <summary>パスワード</summary>
        public string DBPwd
        {
            get
            {
                return this._DBPwd;
            }
            set
            {
                if (this._DBPwd == value)
                    return;
                this._DBPwd = value;
                OnPropertyChanged("DBPwd");
            }
        }

        /// <summary>文字コード（空の場合は指定なし）</summary>
        public string Encode
        {
            get
            {
                return this._Encode;
            }
            set
            {
                if (this._Encode == value)
                    return;
                this._Encode = value;
                OnPropertyChanged("Encode");
            }
        }

        /// <summary>文字コードの候補</summary>
        public List<string> lstEncode
        {
            get
            {
                return this._lstEncode;
            }
            set
            {
                // Compares list references, not contents: a new list with the same items still
                // notifies, while the same instance after in-place edits does not.
                if (this._lstEncode == value)
                    return;
                this._lstEncode = value;
                OnPropertyChanged("lstEncode");
            }
        }

        /// <summary>作業フォルダ</summary>
        public string WorkFolder
        {
            get
            {
                return this._WorkFolder;
            }
            set
            {
                if (this._WorkFolder == value)
                    return;
                this._WorkFolder = value;
                OnPropertyChanged("WorkFolder");
            }
        }

        /// <summary>会社コード</summary>
        public string co_cd
        {
            get
            {
                return this._co_cd;
            }
            set
            {
                if (this._co_cd == value)
                    return;
                this._co_cd = value;
                OnPropertyChanged("co_cd");
            }
        }
        #endregion
    }
}
