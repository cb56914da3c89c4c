/*
 * Edits the line and column delimiters held in a DialogExcelCopyOptionModel. initModel swaps in
 * the caller's model and copies its delimiters into the two combo boxes. The button writes the
 * combo texts back into that same model and closes with DialogResult true, so the caller reads the
 * chosen values from the object it passed in.
 */
using System.Windows;

namespace MC7_DB_ASST {
    /// <summary>
    /// DialogExcelCopyOption.xaml の相互作用ロジック
    /// </summary>
    public partial class DialogExcelCopyOption : Window {
        public DialogExcelCopyOption() {
            InitializeComponent();
            this.DataContext = new DialogExcelCopyOptionModel();
        }
        /// <summary>
        /// ビューの初期化
        /// </summary>
        /// <param name="dlgModel"></param>
        public void initModel(DialogExcelCopyOptionModel dlgModel) {
            this.DataContext = dlgModel;
            this.cmb_delimit_line.Text = dlgModel.delimit_line;
            this.cmb_delimit_col.Text = dlgModel.delimit_col;
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            DialogExcelCopyOptionModel model = (DialogExcelCopyOptionModel)this.DataContext;
            model.delimit_line = this.cmb_delimit_line.Text;
            model.delimit_col = this.cmb_delimit_col.Text;

            this.DialogResult = true;
            this.Close();
        }
    }

}
