/*
 * Chooses how a Java build path is set. Two radio groups map to the view model's setTyp and
 * chkTyp, and an editable combo shows the checked projects as a comma-separated list. The
 * constructor sets no DataContext, so initModel must be called before use: it syncs the radios
 * from the model and fills the combo text. Typing in the combo re-derives each project's ischecked
 * flag. Closing the dropdown or clicking the combo rebuilds the text from those flags, which keeps
 * the two in step.
 */
using BELTETO.MelleLio.DB;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Application = System.Windows.Application;
using Forms = System.Windows.Forms;

namespace MC7_DB_ASST
{
    /// <summary>
    /// DialogJavaBuildPath.xaml の相互作用ロジック
    /// </summary>
    public partial class DialogJavaBuildPath : Window
    {
        public DialogJavaBuildPath()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogJavaBuildPathViewModel model = (DialogJavaBuildPathViewModel)this.DataContext;

            this.DialogResult = true;
            this.Close();
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            var vm = (DialogJavaBuildPathViewModel)this.DataContext;
            // Checked can fire before initModel has assigned the DataContext, and then there is no
            // model to update.
            if (vm == null)
                return;

            if (sender == this.rdo_setTyp_Auto)
                vm.setTyp = MakeJARClass.SetBuildPathTyp.Auto;
            if (sender == this.rdo_setTyp_All)
                vm.setTyp = MakeJARClass.SetBuildPathTyp.All;

            if (sender == this.rdo_chkTyp_Strict)
                vm.chkTyp = MakeJARClass.SetBuildPathChkTyp.Strict;
            if (sender == this.rdo_chkTyp_FileSize)
                vm.chkTyp = MakeJARClass.SetBuildPathChkTyp.FileSize;
        }

        /// <summary>
        /// ビューの初期化
        /// </summary>
        /// <param name="dlgModel"></param>
        public void initModel(DialogJavaBuildPathViewModel dlgModel)
        {
            this.DataContext = dlgModel;
            // Setting IsChecked raises RadioButton_Checked, which writes the same value back to
            // the model. That is why the model must already be the DataContext at this point.
            if (dlgModel.setTyp == MakeJARClass.SetBuildPathTyp.Auto)
                this.rdo_setTyp_Auto.IsChecked = true;
            if (dlgModel.setTyp == MakeJARClass.SetBuildPathTyp.All)
                this.rdo_setTyp_All.IsChecked = true;

            if (dlgModel.chkTyp == MakeJARClass.SetBuildPathChkTyp.Strict)
                this.rdo_chkTyp_Strict.IsChecked = true;
            if (dlgModel.chkTyp == MakeJARClass.SetBuildPathChkTyp.FileSize)
                this.rdo_chkTyp_FileSize.IsChecked = true;

            showProjs();
        }

        private void comboBox_DropDownClosed(object sender, object e)
        {
            showProjs();
        }

        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any selection is cleared at once, so picking an entry does not leave it selected in
            // the combo.
            this.cmb_lst_target.SelectedIndex = -1;
        }
        private void CmbLstTargetClick(object sender, RoutedEventArgs e)
        {
            showProjs();
        }
        private void comboBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var vm = (DialogJavaBuildPathViewModel)this.DataContext;
            // Spaces are dropped and the surrounding commas let every entry match whole: "A, B"
            // becomes ",A,B," so ",B," is found. The input is upper-cased, so only upper-case itemValue entries can be
            // checked.
            string text = "," + this.cmb_lst_target.Text.Replace(" ", "") + ",";
            text = text.ToUpper();

            foreach (DialogCmbLstTargetItem item in vm.projs)
            {
                if (text.IndexOf("," + item.itemValue + ",") > -1)
                    item.ischecked = true;
                else
                    item.ischecked = false;
            }
        }

        /// <summary>
        /// Joins the itemValue of each checked project with commas, in projs order and without
        /// spaces. For example, checked A and C give "A,C"; if none is checked the text becomes
        /// empty.
        /// </summary>
        private void showProjs()
        {
            var vm = (DialogJavaBuildPathViewModel)this.DataContext;
            string text = string.Empty;
            foreach (DialogCmbLstTargetItem item in vm.projs)
            {
                if (item.ischecked)
                {
                    if (string.IsNullOrEmpty(text))
                        text = item.itemValue;
                    else
                        text = text + "," + item.itemValue;
                }
            }
            this.cmb_lst_target.Text = text;
        }

    }
}
