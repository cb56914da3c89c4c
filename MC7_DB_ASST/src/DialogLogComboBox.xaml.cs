/*
 * Window with no logic beyond loading its XAML; it sets no DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace MC7_DB_ASST {
    /// <summary>
    /// DialogLogComboBox.xaml の相互作用ロジック
    /// </summary>
    public partial class DialogLogComboBox : Window {


        public DialogLogComboBox() {
            InitializeComponent();

        }


    }
}
