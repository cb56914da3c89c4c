/*
 * Dialog code-behind whose button closes the dialog with a true result. initModel only reads
 * DataContext as a DialogGCGInputToolModel, which the caller must set beforehand.
 */
using System.Data.Common;
using System.Windows;
using System.Windows.Controls;

namespace MC7_DB_ASST
{
    /// <summary>
    /// DialogGCGInputTool.xaml の相互作用ロジック
    /// </summary>
    public partial class DialogGCGInputTool : Window
    {
        public DialogGCGInputTool()
        {
            InitializeComponent();
        }

        public void initModel()
        {
            // The cast throws if DataContext holds another type; the value is not used afterwards.
            var model = (DialogGCGInputToolModel)this.DataContext;
        }
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var model = (DialogGCGInputToolModel)this.DataContext;


            DialogResult = true;
            this.Close();
        }

    }


}
