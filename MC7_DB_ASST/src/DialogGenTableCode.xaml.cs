/*
 * Accepts only when the view model's tabAlias is non-empty. Otherwise it shows error MSG-102 under
 * the window title and stays open. The constructor creates its own DialogGenTableCodeViewModel,
 * which the caller reads once DialogResult is true.
 */
using System.Windows;

namespace MC7_DB_ASST {
    /// <summary>
    /// DialogGenTableCode.xaml の相互作用ロジック
    /// </summary>
    public partial class DialogGenTableCode : Window {
        public DialogGenTableCode() {
            InitializeComponent();
            this.DataContext = new DialogGenTableCodeViewModel();
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            DialogGenTableCodeViewModel model = (DialogGenTableCodeViewModel)this.DataContext;
            // テーブル別名が未入力の場合
            if (string.IsNullOrEmpty(model.tabAlias)) {
                Env.ShowErr(string.Format("MSG-102: {0}を設定してください。", "テーブル別名"), null, this.Title);
                return;
            }
            this.DialogResult = true;
            this.Close();
        }
    }
}
