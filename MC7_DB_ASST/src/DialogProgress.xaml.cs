/*
 * Progress window whose constructor gives it a fresh DialogProgressViewModel as its binding
 * source.
 */
using System.Windows;

namespace MC7_DB_ASST
{
    /// <summary>
    /// DialogProgress.xaml の相互作用ロジック（モードレスの進捗表示）
    /// </summary>
    public partial class DialogProgress : Window
    {
        public DialogProgress()
        {
            InitializeComponent();
            this.DataContext = new DialogProgressViewModel();
        }
    }
}
