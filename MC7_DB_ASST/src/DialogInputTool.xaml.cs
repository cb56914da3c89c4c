/*
 * A WPF dialog that lets the user choose an input kind (keyword, table name, panel ID or logic ID)
 * with radio buttons and enter a value for it. The radio buttons and the view model's iptTyp are
 * kept in step both ways: initModel copies the model's type to the buttons, and
 * RadioButton_Checked copies a checked button's type back to the model. On search, the entered
 * value is trimmed and checked through lookup delegates on the view model. For tables and logic
 * IDs, more than one match opens a DialogTableComboBox so the user can pick one. Keyword input is
 * passed on as entered, and the window closes with DialogResult true only when no check stops it.
 */
using MC7_DB_ASST;
using BELTETO.MelleLio.DB;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MC7_DB_ASST
{
    public partial class DialogInputTool : Window
    {
        public DialogInputTool()
        {
            InitializeComponent();
        }

        /// <summary>
        /// モデルデータ加工
        /// </summary>
        public void initModel()
        {
            // Returns without doing anything when no view model is assigned yet, so calling this
            // before DataContext is set changes nothing.
            var vm = (DialogInputToolModel)this.DataContext;
            if (vm == null)
            {
                return;
            }

            // Only the radio button that matches the current type is checked, and the others are
            // left as they are.
            if (vm.iptTyp == DialogInputToolModel.IptTyp.Keyword)
            {
                this.rdo_iptTyp_Keyword.IsChecked = true;
            }
            if (vm.iptTyp == DialogInputToolModel.IptTyp.Table)
            {
                this.rdo_iptTyp_Table.IsChecked = true;
            }
            if (vm.iptTyp == DialogInputToolModel.IptTyp.PanelId)
            {
                this.rdo_iptTyp_PanelId.IsChecked = true;
            }
            if (vm.iptTyp == DialogInputToolModel.IptTyp.LogicId)
            {
                this.rdo_iptTyp_LogicId.IsChecked = true;
            }

        }

        /// <summary>
        /// 「検索」ボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var vm = (DialogInputToolModel)this.DataContext;
            // The cursor is saved first so that every early return, and the finally block, can put
            // it back.
            Cursor pre_cursor = this.Cursor;

            try
            {

                // The wait cursor covers the lookups below, which go through delegates supplied by
                // the caller.
                this.Cursor = Cursors.Wait;

                // 画面ID
                if (vm.iptTyp == DialogInputToolModel.IptTyp.PanelId)
                {
                    // The trimmed text is written back into the model, so the caller reads the
                    // trimmed value even on success.
                    vm.Val = vm.Val.Trim();
                    if (string.IsNullOrEmpty(vm.Val))
                    {
                        this.Cursor = pre_cursor;
                        Env.ShowErr(string.Format("MSG-122: {0}を入力してください。", "検索する画面ID"), null, "InputTool");
                        return;
                    }

                    // This is only an existence check: the returned row is not kept, and Val stays
                    // as the trimmed panel ID.
                    var selDR = vm.OnSelectPanelDefs.Invoke(vm.Val);
                    if (selDR == null)
                    {
                        this.Cursor = pre_cursor;
                        Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。", "画面実装仕様書"), null, "InputTool");
                        return;
                    }
                }

                // テーブル名
                if (vm.iptTyp == DialogInputToolModel.IptTyp.Table)
                {
                    vm.Val = vm.Val.Trim();
                    if (string.IsNullOrEmpty(vm.Val))
                    {
                        this.Cursor = pre_cursor;
                        Env.ShowErr(string.Format("MSG-122: {0}を入力してください。", "検索するテーブル名"), null, "InputTool");
                        return;
                    }

                    List<TableInfo> selTbls = vm.OnSelectTableInfo.Invoke(vm.Val);
                    string selectedTable = null;

                    // No matches shows an error and keeps the dialog open so the user can change
                    // the input.
                    if (selTbls == null || selTbls.Count == 0)
                    {
                        this.Cursor = pre_cursor;
                        Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。", "該当するテーブル"), null, "InputTool");
                        return;
                    }
                    else
                    {
                        // レコードが1つのみの場合は、表示せずに進める
                        selectedTable = selTbls[0].tbl_nm;

                        // For example, with three matches the chooser lists their three tbl_nm
                        // values, and the pick is read from the chooser's view model once
                        // ShowDialog returns.
                        if (selTbls.Count > 1)
                        {
                            var w = new DialogTableComboBox();
                            w.Title = "Choose Table";
                            var _vm = new DialogTableComboBoxViewModel();
                            w.DataContext = _vm;
                            foreach (var table in selTbls)
                            {
                                w.lbTbl.Items.Add(table.tbl_nm);
                            }
                            // The cursor is restored before the modal chooser opens, so the user
                            // doesn't pick while the wait cursor is showing.
                            this.Cursor = pre_cursor;
                            w.ShowDialog();

                            selectedTable = _vm.tblNm;
                            w = null;

                            // An empty tblNm means the chooser closed without a selection.
                            // Returning leaves this dialog open and DialogResult unset.
                            if (string.IsNullOrEmpty(selectedTable))
                            {
                                // 終了
                                return;
                            }
                        }
                    }
                    // Val is replaced by the resolved name. For example, input "ord" with the
                    // single match "ORDER_H" becomes "ORDER_H".
                    vm.Val = selectedTable;
                }

                // ロジックID
                if (vm.iptTyp == DialogInputToolModel.IptTyp.LogicId)
                {
                    vm.Val = vm.Val.Trim();
                    if (string.IsNullOrEmpty(vm.Val))
                    {
                        this.Cursor = pre_cursor;
                        Env.ShowErr(string.Format("MSG-122: {0}を入力してください。", "検索するロジックID"), null, "InputTool");
                        return;
                    }

                    // ロジック実装仕様書
                    List<string> selLogics = vm.OnSelectLogicOpeId.Invoke(vm.Val);
                    string selectedOpe = null;

                    if (selLogics == null || selLogics.Count == 0)
                    {
                        this.Cursor = pre_cursor;
                        // The message includes the entered logic ID so the user can see which
                        // lookup failed.
                        Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。", vm.Val + "のロジック実装仕様書"), null, "InputTool");
                        return;
                    }
                    else
                    {
                        // レコードが1つのみの場合は、表示せずに進める
                        selectedOpe = selLogics[0];

                        if (selLogics.Count > 1)
                        {
                            // The table chooser is reused for operations, so its tblNm property
                            // holds the chosen operation string.
                            var w = new DialogTableComboBox();
                            w.Title = "Choose Operation";
                            var _vm = new DialogTableComboBoxViewModel();
                            w.DataContext = _vm;
                            foreach (var logic in selLogics)
                            {
                                w.lbTbl.Items.Add(logic);
                            }
                            this.Cursor = pre_cursor;
                            w.ShowDialog();

                            selectedOpe = _vm.tblNm;
                            w = null;

                            if (string.IsNullOrEmpty(selectedOpe))
                            {
                                // 終了
                                return;
                            }
                        }
                    }
                    // The result is the logic ID and the operation joined by a comma. For example,
                    // "L001" with operation "INS" gives "L001,INS".
                    vm.Val = vm.Val + "," + selectedOpe;
                }
            }
            finally { 
                // This runs on every path, including the returns above and any exception from the
                // lookup delegates.
                this.Cursor = pre_cursor; 
            }

            // Reached only when the Keyword type was chosen or every check for the chosen type
            // passed.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// 入力種別ラジオボタン選択
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {

            var vm = (DialogInputToolModel)this.DataContext;

            // Returns when no view model is assigned yet, so a Checked event raised before
            // DataContext is set is ignored.
            if (vm == null)
            {
                return;
            }

            // The sender is compared with each named button by reference. The model is written
            // only when the type actually changes, which avoids setting the same value again.
            if (sender == this.rdo_iptTyp_Keyword)
            {
                if (vm.iptTyp != DialogInputToolModel.IptTyp.Keyword)
                {
                    vm.iptTyp = DialogInputToolModel.IptTyp.Keyword;
                }
            }

            if (sender == this.rdo_iptTyp_Table)
            {
                if (vm.iptTyp != DialogInputToolModel.IptTyp.Table)
                {
                    vm.iptTyp = DialogInputToolModel.IptTyp.Table;
                }
            }

            if (sender == this.rdo_iptTyp_PanelId)
            {
                if (vm.iptTyp != DialogInputToolModel.IptTyp.PanelId)
                {
                    vm.iptTyp = DialogInputToolModel.IptTyp.PanelId;
                }
            }

            if (sender == this.rdo_iptTyp_LogicId)
            {
                if (vm.iptTyp != DialogInputToolModel.IptTyp.LogicId)
                {
                    vm.iptTyp = DialogInputToolModel.IptTyp.LogicId;
                }
            }

        }
    }
}
