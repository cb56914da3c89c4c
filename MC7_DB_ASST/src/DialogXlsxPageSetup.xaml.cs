/*
 * Code-behind for a dialog that works on a chosen spreadsheet file. The window creates a
 * DialogXlsxPageSetupModel as its DataContext, and each button handler gets it back by casting
 * DataContext. Choosing a file writes the path into the model. The export and import buttons
 * delegate to the model and show a wait cursor while it works.
 */
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;

namespace MC7_DB_ASST {
    /// <summary>
    /// DialogXlsxPageSetup.xaml の相互作用ロジック
    /// </summary>
    public partial class DialogXlsxPageSetup : Window {
        public DialogXlsxPageSetup() {
            InitializeComponent();
            this.DataContext = new DialogXlsxPageSetupModel();
        }

        /// <summary>
        /// ボタン（Excel）押下時イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnChooseExcel_Click(object sender, RoutedEventArgs e) {
            var vm = (DialogXlsxPageSetupModel)this.DataContext;

            var dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.RestoreDirectory = true;
            dialog.InitialDirectory = vm.ExcelInitialDirectory;
            // Pre-fills the file name box with ".xlsx" and starts in the model's remembered
            // folder; RestoreDirectory puts the process's current directory back after the dialog
            // closes.
            dialog.FileName = ".xlsx";
            dialog.FilterIndex = 1;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                vm.XFNm = dialog.FileName;

                var fi = new FileInfo(vm.XFNm);
                // Remembers the chosen file's folder only when the file exists, so the next browse
                // opens there.
                if (fi.Exists) {
                    vm.ExcelInitialDirectory = fi.DirectoryName;
                }
            }
        }

        /// <summary>
        /// [CSV出力]ボタン押下時処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_ExpClick(object sender, RoutedEventArgs e) {
            var vm = (DialogXlsxPageSetupModel)this.DataContext;
            var cur_cursor = this.Cursor;
            try {
                // The original cursor is saved and restored in finally, so an exception from the
                // model still leaves the window with its normal cursor.
                this.Cursor = System.Windows.Input.Cursors.Wait;
                vm.OnCSVExport();
            } finally { this.Cursor = cur_cursor; }
        }

        /// <summary>
        /// [CSV取込]ボタン押下時処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_ImpClick(object sender, RoutedEventArgs e) {
            var vm = (DialogXlsxPageSetupModel)this.DataContext;
            var cur_cursor = this.Cursor;
            try {
                this.Cursor = System.Windows.Input.Cursors.Wait;
                vm.OnCSVImport();
            } finally { this.Cursor = cur_cursor; }
        }

        /// <summary>
        /// CSVフォルダを開く
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOpenCSV_Click(object sender, RoutedEventArgs e) {
            var vm = (DialogXlsxPageSetupModel)this.DataContext;

            // Does nothing when no export file name is set; otherwise opens the folder that would
            // contain it, whether or not the file itself exists.
            if (!string.IsNullOrEmpty(vm.ExpFNm)) {
                var fi = new FileInfo(vm.ExpFNm);
                Process.Start(fi.Directory.FullName);
            }
        }
    }
}
