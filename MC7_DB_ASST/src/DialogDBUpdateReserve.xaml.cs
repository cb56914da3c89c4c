/*
 * Code-behind for a dialog that picks an SQL output type and the target tables, bound to a
 * DialogDBUpdateReserveViewModel. initModel must run after construction: it sets DataContext,
 * ticks the radio button that matches the model and fills the table text. The table combo box
 * lists checkable items, one of which has the value "--ALL--". Ticking or clearing that item sets
 * every other item to match. Typed text ticks the items whose names it lists. Choosing Exec clears
 * the two flags and disables their check boxes.
 */
using System.Windows;
using System.Windows.Controls;
using System;
using MC7_DB_ASST;

namespace MC7_DB_ASST
{
    /// <summary>
    /// DialogDBUpdateReserve.xaml の相互作用ロジック
    /// </summary>
    public partial class DialogDBUpdateReserve : Window
    {
        public DialogDBUpdateReserve()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Every other handler casts DataContext to this view model, so this method has to run
        /// before the dialog is shown.
        /// </summary>
        public void initModel(DialogDBUpdateReserveViewModel dlgModel)
        {
            this.DataContext = dlgModel;
            if (dlgModel.sqlOutputTyp == DBUpdateReserve_SQLOutputTyp.Exec)
            {
                rdo_sqlOutputTyp_Exec.IsChecked = true;
            }
            if (dlgModel.sqlOutputTyp == DBUpdateReserve_SQLOutputTyp.String)
            {
                rdo_sqlOutputTyp_String.IsChecked = true;
            }
            this.showTabNms();
        }

        /// <summary>
        /// With null the current ticks are read as they are; true or false means the "--ALL--" box
        /// was clicked, and that state is copied to every other item.
        /// </summary>
        private void showTabNms(bool? blnChkBox = null)
        {
            var model = (DialogDBUpdateReserveViewModel)this.DataContext;
            string tblnm = string.Empty;
            DialogCmbLstTargetItem item_ALL = null;
            bool bln_hasNotCheck = false;
            foreach (var item in model.tblNms)
            {
                // The "--ALL--" item is only remembered here and is never added to the comma list.
                if (item.itemValue == "--ALL--")
                {
                    item_ALL = item;
                }else{
                    if (!blnChkBox.HasValue)
                    {
                        if (item.ischecked)
                        {
                            if (string.IsNullOrEmpty(tblnm))
                            {
                                tblnm = item.itemValue;
                            }else{
                                tblnm = tblnm + "," + item.itemValue;
                            }

                        }else{
                            // A single unticked table is enough to keep "--ALL--" from being
                            // ticked automatically.
                            bln_hasNotCheck = true;
                        }
                    }else{
                        if (blnChkBox == true)
                        {
                            item.ischecked = true;
                            if (string.IsNullOrEmpty(tblnm))
                            {
                                tblnm = item.itemValue;
                            }
                            else
                            {
                                tblnm = tblnm + "," + item.itemValue;
                            }
                        }else{
                            item.ischecked = false;
                            bln_hasNotCheck = true;
                        }
                    }
                }
            }

            // "--ALL--" is only ticked here, never cleared, and only in read mode: items ALL, T1,
            // T2 with T1 and T2 ticked give text "T1,T2" and tick ALL; with T2 unticked ALL keeps
            // its previous state.
            if (item_ALL != null)
            {
                if (!blnChkBox.HasValue)
                {
                    if (!bln_hasNotCheck) item_ALL.ischecked = true;
                }
            }

            cmb_lst_target.Text = tblnm;

        }


        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var model = (DialogDBUpdateReserveViewModel)this.DataContext;
            DialogResult = true;
            this.Close();
        }
        private void RadioButton_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            var model = (DialogDBUpdateReserveViewModel)this.DataContext;
            // Returns early while no view model is bound.
            if (model == null) return;

            if (sender == this.rdo_sqlOutputTyp_Exec)
            {
                model.sqlOutputTyp = DBUpdateReserve_SQLOutputTyp.Exec;
                // Exec forces both flags to false; choosing String afterwards re-enables the boxes
                // but does not restore their earlier values.
                model.useUpdVwFlg = false;
                model.delInsFlg = false;
                this.chk_delInsFlg.IsEnabled = false;
                this.chk_useUpdVwFlg.IsEnabled = false;
            }
            if (sender == this.rdo_sqlOutputTyp_String)
            {
                model.sqlOutputTyp = DBUpdateReserve_SQLOutputTyp.String;
                this.chk_delInsFlg.IsEnabled = true;
                this.chk_useUpdVwFlg.IsEnabled = true;
            }


        }
        private void comboBox_DropDownClosed(object sender, EventArgs e)
        {
            showTabNms();
        }

        private void comboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Clears any selection so the box keeps no selected item; its text is written by
            // showTabNms.
            cmb_lst_target.SelectedIndex = -1;
        }

        private void CmbLstTargetClick(object sender, RoutedEventArgs e)
        {
            var cb= sender as CheckBox;
            bool? blnChkBox = null;
            if (cb != null)
            {
                // Only a click on the "--ALL--" item yields true or false; other senders and other
                // items leave null, which selects read mode.
                blnChkBox=getChkAll(cb);
            }
            showTabNms(blnChkBox);
        }

        private bool? getChkAll(CheckBox chkbox)
        {
            var model = (DialogCmbLstTargetItem)chkbox.DataContext;
            // ischecked is a plain bool, so this branch never returns null.
            if (model.itemValue == "--ALL--")
            {
                return model.ischecked;
            }
            return null;
        }

        private void comboBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {

            // Spaces are removed, a leading and a trailing comma are added and the text is upper-cased,
            // so each name is matched as ",NAME,". For example, "t1, t2" becomes ",T1,T2,", which ticks
            // items "T1" and "T2".
            // Item names are compared as given, so only upper-case names can match.
            string txtBefore = "," + cmb_lst_target.Text.Replace(" ", "") + ",";

            txtBefore = txtBefore.ToUpper();

            DialogCmbLstTargetItem item_ALL = null;
            var model = (DialogDBUpdateReserveViewModel)this.DataContext;
            bool bln_hasNotCheck = false;
            // Unlike read mode in showTabNms, every table not named in the text is unticked here.
            foreach (var item in model.tblNms)
            {
                if (item.itemValue == "--ALL--")
                {
                    item_ALL = item;
                }else if (txtBefore.IndexOf("," + item.itemValue + ",") > -1)
                {
                    item.ischecked = true;
                }else{
                    bln_hasNotCheck = true;
                    item.ischecked = false;
                }
            }
            if (item_ALL != null)
            {
                // "--ALL--" is ticked when every table matched, but it is not cleared when some do
                // not.
                if (!bln_hasNotCheck) item_ALL.ischecked = true;
            }
        }

    }
}
