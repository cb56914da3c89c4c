/*
 * Window that switches a project folder between named svn entries, using a settings file read
 * through Model_Svn_Syn. The constructor sets a SvnSyn_WindosViewModel as DataContext and then
 * loads the settings, which fills the project list. The switch button is enabled only when at
 * least one project is present. The switch handler checks folders before calling chg_svn, then
 * reads the current id back into the view model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BELTETO.MelleLio.DB;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;

namespace MC7_DB_ASST {
    /// <summary>
    /// SvnSyn_Window.xaml の相互作用ロジック
    /// </summary>
    public partial class SvnSyn_Window : Window {

        /// <summary>
        /// Replaced on every reload. The switch button is enabled only after a read that returned a
        /// model, so the switch handler does not run while this is null.
        /// </summary>
        private Model_Svn_Syn oModel_Svn_Syn;

        public SvnSyn_Window() {
            InitializeComponent();
            this.DataContext = new SvnSyn_WindosViewModel();

            // Must run after DataContext is set, since loading writes into the view model.
            ReadModel_Svn_SynFromJSON();
        }

        private void Btn_ChgSVN_Click(object sender, RoutedEventArgs e) {

            var vm = (SvnSyn_WindosViewModel)this.DataContext;

            // Three existence checks run in order (save folder, its svn subfolder, then the
            // project folder) and stop at the first missing one with a warning.
            var di = new DirectoryInfo(vm.save_path);
            if (!di.Exists) {
                MessageBox.Show($"MSG-101: {$"フォルダ[{di.FullName}]"}が見つかりません。", "Svn Syn切替", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            var di_svn = new DirectoryInfo(Path.Combine(di.FullName, "svn"));
            if (!di_svn.Exists) {
                MessageBox.Show($"MSG-101: {$"フォルダ[{di_svn.FullName}]"}が見つかりません。", "Svn Syn切替", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            var di_proj = new DirectoryInfo(Path.Combine(di.FullName, vm.curProjFld));
            if (!di_proj.Exists) {
                MessageBox.Show($"MSG-101: {$"フォルダ[{di_proj.FullName}]"}が見つかりません。", "Svn Syn切替", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // 切替先
            if (!string.Equals(oModel_Svn_Syn.get_cur_svn_id(vm.curProjFld), vm.toSvnId, StringComparison.OrdinalIgnoreCase)) {
                // The target id must exist as a subfolder of the svn folder, e.g.
                // save_path\svn\<toSvnId>.
                var di_dtl = new DirectoryInfo(Path.Combine(di_svn.FullName, vm.toSvnId));
                if (!di_dtl.Exists) {
                    MessageBox.Show($"MSG-101: {$"フォルダ[{di_dtl.FullName}]"}が見つかりません。", "Svn Syn切替", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // (例外処理を除いて)失敗する要素は見つからないので失敗することは事実上ない
                oModel_Svn_Syn.chg_svn(vm.curProjFld, vm.toSvnId);
                // 現在Svnを再読み込みしUIに反映する
                vm.curSvnId = oModel_Svn_Syn.get_cur_svn_id(vm.curProjFld);
            }

            MessageBox.Show("MSG-010: 処理完了しました。", "Svn Syn切替", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// svn_syn.jsonファイルの読み込みなおし
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_ReadJson_Click(object sender, RoutedEventArgs e) {
            ReadModel_Svn_SynFromJSON();
        }

        /// <summary>
        /// svn_syn.jsonを読み込みUIに表示する
        /// </summary>
        private void ReadModel_Svn_SynFromJSON() {
            var fiJson = Model_Svn_Syn.GetSvnSynJsonFI();
            // Disabled first and re-enabled only when a model loads with at least one project, so
            // a failed read leaves the button off.
            this.btnChgSvn.IsEnabled = false;
            if (!fiJson.Exists) {
                // 見つからなかった場合はexampleからコピーするか確認のダイアログを表示する
                if (MessageBox.Show($"MSG-301: {$"ファイル[" + Model_Svn_Syn.GetSvnSynJsonFI()?.ToString()}]が見つかりません。作成しますか？", "Svn Syn切替", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.OK) {
                    var fiExample = new FileInfo(Path.Combine(fiJson.Directory.FullName, "svn_syn_example.json"));
                    if (fiExample.Exists) {
                        // After copying the example, the method returns without reading it, so the
                        // button stays disabled until the settings are reloaded.
                        fiExample.CopyTo(fiJson.FullName);
                        return;
                    } else {
                        // If the user cancels or the example is missing, execution falls through
                        // and still tries to read the settings.
                        MessageBox.Show($"MSG-101: {$"ファイル[{fiExample.FullName}]"}が見つかりません。", "Svn Syn切替", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }

            oModel_Svn_Syn = Model_Svn_Syn.ReadModel_Svn_SynFromJSON();
            SvnSyn_WindosViewModel vm = (SvnSyn_WindosViewModel)this.DataContext;
            if (oModel_Svn_Syn != null) {
                vm.save_path = oModel_Svn_Syn.save_path;
                vm.oModel_Svn_Syn = oModel_Svn_Syn;
                vm.lstProjFld = oModel_Svn_Syn.dict_proj_svn.Keys.ToList();

                // 初期選択設定
                vm.curProjFld = string.Empty;
                if (vm.lstProjFld.Count > 0) {
                    vm.curProjFld = vm.lstProjFld[0];
                    this.btnChgSvn.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// 切替先のフォルダを開く
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_OpenSvnSynFld_Click(object sender, RoutedEventArgs e) {
            SvnSyn_WindosViewModel vm = (SvnSyn_WindosViewModel)this.DataContext;

            if (!string.IsNullOrEmpty(vm.save_path)) {
                var di = new DirectoryInfo(vm.save_path);
                if (di.Exists) {
                    System.Diagnostics.Process.Start(di.FullName);
                } else {
                    MessageBox.Show($"MSG-101: {$"フォルダ[{di.FullName}]"}が見つかりません。", "Svn Syn切替", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }
        }

        /// <summary>
        /// jsonを開く
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_OpenJson_Click(object sender, RoutedEventArgs e) {

            var fiJson = Model_Svn_Syn.GetSvnSynJsonFI();
            // When the settings file is missing, nothing happens and no message is shown.
            if (fiJson.Exists) {
                System.Diagnostics.Process.Start(fiJson.FullName);
            }
        }

    }
}
