/*
 * Choosing a list entry stores it as the view model's tblNm and closes the window at once, so
 * callers read the chosen table name from the model afterward. The cast to string requires the
 * list items to be strings.
 */
using System.Windows;
using System.Windows.Controls;

namespace MC7_DB_ASST
{
    /// <summary>
    /// DialogTableComboBox.xaml の相互作用ロジック
    /// </summary>
    public partial class DialogTableComboBox : Window
    {
        public DialogTableComboBox()
        {
            InitializeComponent();
            this.DataContext = new DialogTableComboBoxViewModel();
        }

        private void LbTbl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((DialogTableComboBoxViewModel)this.DataContext).tblNm =(string) ((ListBox)sender).SelectedItem;

            this.Close();
        }
    }
}
