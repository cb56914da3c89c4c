/*
 * Holds the state of an input tool: the kind of input expected, a single entered value and a list
 * of values, each raising PropertyChanged when replaced. The three public Func fields take a
 * string and return a TableInfo list, a string list and an ISrchParam respectively. Nothing in
 * this class calls them, so they stay null until other code assigns them.
 */
using BELTETO.MelleLio.DB;
using System;
using System.Collections.Generic;
using static BELTETO.MelleLio.DB.CG_Tools;

namespace MC7_DB_ASST
{
    public class DialogInputToolModel : System.ComponentModel.INotifyPropertyChanged
    {
        public Func<string, List<TableInfo>> OnSelectTableInfo;
        public Func<string, List<string>> OnSelectLogicOpeId;
        public Func<string, ISrchParam> OnSelectPanelDefs;

        public enum IptTyp
        {
            Keyword = 0,
            /// <summary>
            /// Key is an alias with the same value as Keyword, so both name the default, and an
            /// unset _iptTyp starts as Keyword.
            /// </summary>
            Key = Keyword,   //通常入力
            Table = 1,
            PanelId = 2,
            LogicId = 3,
        }
        #region プロパティ
        private IptTyp _iptTyp;
        private string _val;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>入力タイプ</summary>
        public IptTyp iptTyp
        {
            get
            {
                return this._iptTyp;
            }
            set
            {
                if (this._iptTyp == value)
                    return;
                this._iptTyp = value;
                OnPropertyChanged("iptTyp");
            }
        }
        /// <summary>入力値</summary>
        public string Val
        {
            get
            {
                return this._val;
            }
            set
            {
                if (this._val == value)
                    return;
                this._val = value;
                OnPropertyChanged("Val");
            }
        }
        public List<string> lstVal
        {
            get
            {
                return this._lstVal;
            }
            set
            {
                // Compares list references, so assigning another list with the same items still
                // notifies, while adding to or removing from the current list notifies nothing.
                if (this._lstVal == value)
                    return;
                this._lstVal = value;
                OnPropertyChanged("lstVal");
            }
        }
        /// <summary>
        /// Starts as an empty list, so readers get a list unless null is assigned.
        /// </summary>
        private List<string> _lstVal = new List<string>();
        #endregion

    }
}
