/*
 * Code-behind for the merge scripts dialog. Its button sets DialogResult to true and closes the
 * window, so a caller using ShowDialog gets true.
 */
using System.Windows;

namespace MC7_DB_ASST
{
    /// <summary>
    /// DialogMergeScripts.xaml の相互作用ロジック
    /// </summary>
    public partial class DialogMergeScripts : Window
    {
        public DialogMergeScripts()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
    }
}
