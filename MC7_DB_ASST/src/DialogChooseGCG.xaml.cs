/*
 * Code-behind for a dialog bound to a DialogChooseGCGModel. OK closes the dialog with a true
 * result. The folder button opens Explorer on the base directory joined with the selected source
 * type. Help opens a PDF shipped beside the executable.
 */
using BELTETO.MelleLio.DB;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace MC7_DB_ASST
{
    /// <summary>
    /// DialogChooseGCG.xaml の相互作用ロジック
    /// </summary>
    public partial class DialogChooseGCG : Window
    {
        public DialogChooseGCG()
        {
            InitializeComponent();
        }
        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Close();
        }

        private void Button_FolderOpen_Click(object sender, RoutedEventArgs e)
        {
            DialogChooseGCGModel model = (DialogChooseGCGModel)this.DataContext;
            // With no source type selected the button does nothing.
            if (string.IsNullOrEmpty(model.GCGSrcTyp)) return;

            // The combined path is not checked for existence before it is passed to Process.Start.
            string srcdir = System.IO.Path.Combine(model.baseDi.FullName, model.GCGSrcTyp);
            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(srcdir);
            Process.Start(di.FullName);   // エクスプローラーを開く
        }

        private void Button_Help_Click(object sender, RoutedEventArgs e)
        {
            string exePath = AppDomain.CurrentDomain.BaseDirectory;
            // The path is taken relative to the application's base directory, not the current
            // directory.
            Process.Start(System.IO.Path.Combine(exePath, "Doc\\MDA_GCG_R10.90.pdf"));
        }
    }
}
