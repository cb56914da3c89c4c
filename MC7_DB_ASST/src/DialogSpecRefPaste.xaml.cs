/*
 * Chooses the targets for a spec reference copy. OK refuses to close while the view model's
 * checkedTgts is empty, showing error MSG-112, and otherwise closes with DialogResult true. A
 * master checkbox's Checked and Unchecked events set or clear ischecked on every entry of tgts. No
 * DataContext is set here, so the caller must assign a DialogSpecRefPasteViewModel before showing
 * the dialog.
 */
using BELTETO.MelleLio.DB;
using System.Windows;
using Application = System.Windows.Application;
using Forms = System.Windows.Forms;

namespace MC7_DB_ASST
{
    /// <summary>
    /// DialogSpecRefPaste.xaml の相互作用ロジック
    /// </summary>
    public partial class DialogSpecRefPaste : Window
    {
        public DialogSpecRefPaste()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // 何も選択されていない場合 警告
            var vm = (DialogSpecRefPasteViewModel)this.DataContext;
            if (vm.checkedTgts.Count == 0)
            {
                Env.ShowErr(string.Format("MSG-112: {0}を選択してください。", "作成対象"), null, "実装仕様書参照コピー");
                return;
            }

            this.DialogResult = true;
            this.Close();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            foreach (DialogSpecRefPasteTargetLstItem r in ((DialogSpecRefPasteViewModel)this.DataContext).tgts)
            {
                r.ischecked = true;
            }
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (DialogSpecRefPasteTargetLstItem r in ((DialogSpecRefPasteViewModel)this.DataContext).tgts)
            {
                r.ischecked = false;
            }
        }
    }
}
