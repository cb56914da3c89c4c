/*
 * The single button closes the dialog with DialogResult true. The constructor gives it a fresh
 * DialogGenTableCodeViewModel as DataContext, and the button does no validation on it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using MessageBox = System.Windows.MessageBox;
using Cursors = System.Windows.Input.Cursors;

namespace MC7_DB_ASST {
    /// <summary>
    /// DialogSelectProj.xaml の相互作用ロジック
    /// </summary>
    public partial class DialogSelectProj : Window {
        public DialogSelectProj() {
            InitializeComponent();
            this.DataContext = new DialogGenTableCodeViewModel();
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            DialogGenTableCodeViewModel model = (DialogGenTableCodeViewModel)this.DataContext;

            this.DialogResult = true;
            this.Close();
        }
    }
}
