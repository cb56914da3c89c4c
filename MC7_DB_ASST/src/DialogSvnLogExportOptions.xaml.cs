/*
 * Two buttons run the view model's log action and export action synchronously. Each handler shows
 * the wait cursor while the model call runs. It restores the previous cursor in a finally block,
 * so the cursor is reset even when the call throws.
 */
using System.Windows;
using System.Windows.Input;

namespace MC7_DB_ASST {
    /// <summary>
    /// DialogSvnLogExportOptions.xaml の相互作用ロジック
    /// </summary>
    public partial class DialogSvnLogExportOptions : Window {
        public DialogSvnLogExportOptions() {
            InitializeComponent();
            this.DataContext = new DialogSvnLogExportOptionsViewModel();
        }

        private void Button_SvnLog(object sender, RoutedEventArgs e) {
            DialogSvnLogExportOptionsViewModel model = (DialogSvnLogExportOptionsViewModel)this.DataContext;
            Cursor originalCursor = this.Cursor;
            try {
                this.Cursor = Cursors.Wait;
                model.OnRunSvnLog();
            } finally {
                this.Cursor = originalCursor;
            }
        }

        private void Button_SvnExport(object sender, RoutedEventArgs e) {
            DialogSvnLogExportOptionsViewModel model = (DialogSvnLogExportOptionsViewModel)this.DataContext;
            Cursor originalCursor = this.Cursor;
            try {
                this.Cursor = Cursors.Wait;
                model.OnRunSvnExport();
            } finally {
                this.Cursor = originalCursor;
            }
        }
    }
}
