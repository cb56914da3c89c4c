/*
 * Code-behind for choosing a know-how JSON file, with DataContext holding a
 * DialogChooseKnowHowModel. OK accepts the model as it stands. New opens a file picker in the
 * default know-how folder and adds the chosen path to the model's list if it is not there. It then
 * makes that path current and closes the dialog with a true result. Other buttons open the current
 * file's folder or a bundled help PDF.
 */
using BELTETO.MelleLio.DB.KnowHow;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MC7_DB_ASST
{
    /// <summary>
    /// DialogChooseKnowHow.xaml の相互作用ロジック
    /// </summary>
    public partial class DialogChooseKnowHow : Window
    {
        public DialogChooseKnowHow()
        {
            InitializeComponent();
        }
        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            var model = (DialogChooseKnowHowModel)this.DataContext;
            DialogResult = true;
            this.Close();
        }

        private void Button_New_Click(object sender, RoutedEventArgs e)
        {
            DialogChooseKnowHowModel model = (DialogChooseKnowHowModel)this.DataContext;

            //ファイルを開くダイアログを作成
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();

            //デフォルトフォルダにノウハウJSONファイルのフォルダをセットする
            dlg.InitialDirectory = BELTETO.MelleLio.DB.KnowHow.ModelKnowHow.GetKnowHowJsonFI().Directory.FullName;
            dlg.Filter = "JSONファイル(*.json)|*.json|すべてのファイル(*.*)|*.*";
            dlg.CheckFileExists = true;

            // The default file name is filled in, so confirming straight away selects the default
            // know-how file.
            dlg.FileName = BELTETO.MelleLio.DB.KnowHow.ModelKnowHow.GetKnowHowJsonFI().Name;
            dlg.FilterIndex = 1;

            //ダイアログを表示する
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                //新規挿入される予定のものをリストに設定しておく
                if (!model.lstKnowHowFileNm.Contains(dlg.FileName)) { model.lstKnowHowFileNm.Add(dlg.FileName); }
                // Only a confirmed pick changes the model; cancelling the picker leaves the model
                // untouched and the dialog open.
                model.knowHowFileNm = dlg.FileName;

                DialogResult = true;
                this.Close();
            }
        }

        private void Button_FolderOpen_Click(object sender, RoutedEventArgs e)
        {
            DialogChooseKnowHowModel model = (DialogChooseKnowHowModel)this.DataContext;
            // Nothing happens while no file is chosen; otherwise Explorer opens on the folder that
            // contains the file.
            if (!string.IsNullOrEmpty(model.knowHowFileNm))
            {
                FileInfo fi = new FileInfo(model.knowHowFileNm);
                Process.Start(fi.Directory.FullName);   // エクスプローラーを開く
            }
        }

        private void Button_Help_Click(object sender, RoutedEventArgs e)
        {
            string exePath = AppDomain.CurrentDomain.BaseDirectory;
            // Opened relative to the executable's base directory.
            Process.Start(System.IO.Path.Combine(exePath, "Doc\\MDA_KnowHow_R09.70.pdf"));

        }
    }
}
