/*
 * Runs a modal dialog for data import options, bound to an options view model. Both buttons close
 * it with DialogResult true: one clears chkOnlyFlg and the other sets it, so the caller reads all
 * choices from the view model. Table creation can only be selected while useBkTableFlg is on.
 * Turning that flag off clears createTableFlg and disables its checkbox.
 */
using System.Windows;
using System.Windows.Controls;

namespace MC7_DB_ASST {
    /// <summary>
    /// DialogDataImportOptions.xaml の相互作用ロジック
    /// </summary>
    public partial class DialogDataImportOptions: Window {

        public DialogDataImportOptions() {
            InitializeComponent();
            this.DataContext = new DialogDataImportOptionsViewModel();
        }

        /// <summary>
        /// Replaces the default view model with the caller's and applies the backup-table rule at
        /// once. A preset createTableFlg is therefore cleared if useBkTableFlg starts out false.
        /// </summary>
        public void Init(DialogDataImportOptionsViewModel viewModel) {
            this.DataContext = viewModel;
            chkUseBkTableFlg_Changed();
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            ((DialogDataImportOptionsViewModel)this.DataContext).chkOnlyFlg = false;
            this.DialogResult = true;
            this.Close();
        }

        private void Button_ModificationChk(object sender, RoutedEventArgs e) {
            ((DialogDataImportOptionsViewModel)this.DataContext).chkOnlyFlg = true;
            this.DialogResult = true;
            this.Close();
        }

        private void chkUseBkTableFlg_Checked(object sender, RoutedEventArgs e) {
            chkUseBkTableFlg_Changed();
        }

        private void chkUseBkTableFlg_Unchecked(object sender, RoutedEventArgs e) {
            chkUseBkTableFlg_Changed();
        }

        private void chkUseBkTableFlg_Changed() {
            DialogDataImportOptionsViewModel viewModel = (DialogDataImportOptionsViewModel)this.DataContext;
            if (viewModel.useBkTableFlg) {
                chkCreateTableFlg.IsEnabled = true;
            } else {
                // The flag is cleared as well as disabled, so a hidden true value cannot reach the
                // caller once the backup table is turned off.
                viewModel.createTableFlg = false;
                chkCreateTableFlg.IsEnabled = false;
            }
        }

    }
}
