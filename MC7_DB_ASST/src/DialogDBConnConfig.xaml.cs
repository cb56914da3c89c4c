/*
 * Dialog code-behind that creates its own model in the constructor. OK closes with a true result,
 * and Reset calls OnReset on the model in DataContext.
 */
using BELTETO.MelleLio.DB;
using BELTETO.TALNORIO;
using System.Runtime.ExceptionServices;
using System.Windows;

namespace MC7_DB_ASST
{
    /// <summary>
    /// DialogDBConnConfig.xaml の相互作用ロジック
    /// </summary>
    public partial class DialogDBConnConfig : Window
    {
        public DialogDBConnConfig()
        {
            InitializeComponent();

            // The model is created here, so callers showing this dialog do not set DataContext
            // themselves.
            this.DataContext = new DialogSQLOptionsModel();
        }
        private void Button_Ok_Click(object sender, RoutedEventArgs e)
        {
            var model = (DialogOpenSQLPlusModel)this.DataContext;

            DialogResult = true;
            this.Close();
        }
        private void Button_Reset_Click(object sender, RoutedEventArgs e)
        {
            var model = (DialogOpenSQLPlusModel)this.DataContext;

            model.OnReset();
        }
    }
}
