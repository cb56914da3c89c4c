/*
 * Options window whose OK button closes it with DialogResult true, the value its ShowDialog caller
 * then receives.
 */
using System.Windows;

namespace MC7_DB_ASST
{
    /// <summary>
    /// DialogSQLOptions.xaml の相互作用ロジック
    /// </summary>
    public partial class DialogSQLOptions : Window
    {
        public DialogSQLOptions()
        {
            InitializeComponent();
        }

        private void Button_Ok_Click(object sender, RoutedEventArgs e)
        {
            // WPF accepts DialogResult only on a window opened with ShowDialog; setting it also
            // ends the modal loop.
            this.DialogResult = true;
            this.Close();
        }
    }
}
