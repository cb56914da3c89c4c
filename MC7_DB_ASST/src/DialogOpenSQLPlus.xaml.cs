/*
 * Options dialog with three actions. OK closes with DialogResult true. The browse button lets the
 * user pick the script work folder through a WinForms folder picker that starts at the model's
 * current WorkFolder. Reset asks the model to restore its values through OnReset.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using MessageBox = System.Windows.MessageBox;
using Cursors = System.Windows.Input.Cursors;
using Forms = System.Windows.Forms;

namespace MC7_DB_ASST {
    /// <summary>
    /// DialogOpenSQLPlus.xaml の相互作用ロジック
    /// </summary>
    public partial class DialogOpenSQLPlus : Window {
        public DialogOpenSQLPlus() {
            InitializeComponent();
            this.DataContext = new DialogSQLOptionsModel();

        }
        private void Button_Ok_Click(object sender, RoutedEventArgs e) {
            DialogOpenSQLPlusModel model = (DialogOpenSQLPlusModel)this.DataContext;
            this.DialogResult = true;
            this.Close();
        }
        private void BtnChooseWorkFolder_Click(object sender, RoutedEventArgs e) {
            DialogOpenSQLPlusModel model = (DialogOpenSQLPlusModel)this.DataContext;

            // The using block disposes the WinForms dialog once it has closed.
            using (Forms.FolderBrowserDialog dlg = new Forms.FolderBrowserDialog()) {
                dlg.Description = "スクリプトフォルダを選択してください。";
                dlg.SelectedPath = model.WorkFolder;

                // Cancelling the picker leaves WorkFolder unchanged.
                if (dlg.ShowDialog() == Forms.DialogResult.OK) {
                    model.WorkFolder = dlg.SelectedPath;
                }
            }
        }
        private void Button_Reset_Click(object sender, RoutedEventArgs e) {
            DialogOpenSQLPlusModel model = (DialogOpenSQLPlusModel)this.DataContext;
            model.OnReset();
        }
    }
}
