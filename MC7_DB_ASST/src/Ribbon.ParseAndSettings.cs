/*
 * Handles ribbon button clicks and supplies ribbon labels, images and toggle states. The handlers
 * launch sqlplus with connection values from a dialog, inline the @@ modules of a driver SQL
 * script into one file, test the database connection, and parse the project folder into table
 * metadata JSON with a progress dialog. They also save and load setting files, and add or search
 * table information in Excel sheets. Most handlers follow the same frame: Env.StartExcelProcess
 * first, the work in try, Env.ExceptionProcess in catch, and Env.FinallyProcess(this.ribbon) in
 * finally. Some state is kept in partial-class fields across clicks: the dialog models (reused so
 * entries persist), alterTblScriptMaker (source of the last script folder), and dlgProgress
 * (shared by onActionBtnParseWs and ShowStatusBar).
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Core;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using BELTETO.MelleLio.DB;
using System.Drawing;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using BELTETO.TALNORIO.AIAPI;
using MessageBox = System.Windows.Forms.MessageBox;
using DataGrid = System.Windows.Controls.DataGrid;
using DataGridRow = System.Windows.Controls.DataGridRow;
using DataGridRowHeader = System.Windows.Controls.Primitives.DataGridRowHeader;
using System.Reflection.Emit;
using CheckBox = System.Windows.Controls.CheckBox;
using TextBox = System.Windows.Controls.TextBox;
using ComboBox = System.Windows.Controls.ComboBox;
using System.Threading.Tasks;
using Path = System.IO.Path;
using Application = Microsoft.Office.Interop.Excel.Application;
using Excel = Microsoft.Office.Interop.Excel;
using System.Net.Http;

namespace MC7_DB_ASST
{
    public partial class Ribbon : Microsoft.Office.Core.IRibbonExtensibility
    {
        /// <summary>
        /// Opens a console running sqlplus with the connection values the user confirms in
        /// DialogOpenSQLPlus; nothing starts when CheckDBSetting fails or the dialog is cancelled.
        /// </summary>
        public void OnActionBtnOpenSQLPlus(IRibbonControl control)
        {
            // The process name is passed to every Env helper and used as the caption of the
            // message boxes.
            string process = "SQL*PLus開き";
            try
            {
                Env.StartExcelProcess(process);
                Workspace w = Env.w;
                if (!CheckDBSetting(process)) { return; }

                // The model is built only on the first click and kept in the field, so server,
                // user, password and encoding edits survive to the next click.
                if (dialogOpenSQLPlusModel == null)
                {
                    dialogOpenSQLPlusModel = GetDialogOpenSQLPlusModel(w);
                }
                //最終更新（実行対象用）したSQLホルダを指定する。
                if (alterTblScriptMaker != null && alterTblScriptMaker.scriptFInfo != null)
                {
                    // On every click the work folder is moved to the folder of the last generated
                    // script, when one exists, overriding any folder chosen earlier.
                    dialogOpenSQLPlusModel.WorkFolder = alterTblScriptMaker.scriptFInfo.DirectoryName;
                }
                DialogOpenSQLPlus dlgOpenSQLPlus = new DialogOpenSQLPlus() { DataContext = dialogOpenSQLPlusModel };
                // Making the Excel main window the owner keeps the modal WPF dialog above Excel.
                IntPtr h = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
                new System.Windows.Interop.WindowInteropHelper(dlgOpenSQLPlus).Owner = h; //WPFウィンドウの親ウィンドウを指定する。

                // A false result is the cancel path; the process is only started after the dialog
                // is confirmed.
                if (dlgOpenSQLPlus.ShowDialog() == false) { return; }
                Process p = new Process();
                ProcessStartInfo psi = new ProcessStartInfo();
                // With no encoding selected, sqlplus is started directly through the shell with
                // the console's default code page; the argument has the form user/password@server,
                // e.g. "u/p@srv".
                if (string.IsNullOrEmpty(dialogOpenSQLPlusModel.Encode))
                { //文字コードは指定しなかった場合
                    psi.UseShellExecute = true;
                    psi.FileName = "sqlplus";
                    psi.Arguments = string.Format("{0}/{1}@{2}", dialogOpenSQLPlusModel.DBUserNm, dialogOpenSQLPlusModel.DBPwd, dialogOpenSQLPlusModel.DBServer);
                }
                else
                { //文字コード指定した場合
                    // The encoding branch runs through cmd.exe, where these characters would
                    // change how the command line is parsed, so any user, password or server value
                    // containing one is rejected before a process starts; null values are skipped
                    // by the check.
                    char[] shellMetaChars = { '"', '&', '|', '<', '>', '^' };
                    if (new[] { dialogOpenSQLPlusModel.DBUserNm, dialogOpenSQLPlusModel.DBPwd, dialogOpenSQLPlusModel.DBServer }
                        .Any(v => v != null && v.IndexOfAny(shellMetaChars) >= 0))
                    {
                        MessageBox.Show("接続情報に使用できない文字が含まれています。", process, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                    // /k keeps the console open after the chain runs; chcp 65001 switches the
                    // console to UTF-8, and NLS_LANG is set only inside this cmd session before
                    // sqlplus starts. The opening quote after /k pairs with the quote appended
                    // after the server name, wrapping the whole chain. The Encode value itself is
                    // only tested for emptiness, so any non-empty choice gives this UTF-8 setup.
                    psi.FileName = "cmd.exe";
                    //UTF8の場合、SET NLS_LANG=UTF8に設定すると、ファイル保存時にUTF-8ではないエラーになる。NLS_LANG=Japanese_Japan.AL32UTF8 ならUTF-8で保存されたファイルを実行できる。
                    psi.Arguments = @"/k ""chcp 65001 && SET NLS_LANG=Japanese_Japan.AL32UTF8 && " + string.Format("sqlplus {0}/{1}@{2}\"", dialogOpenSQLPlusModel.DBUserNm, dialogOpenSQLPlusModel.DBPwd, dialogOpenSQLPlusModel.DBServer);
                }
                // Both branches start in the work folder, so relative script names typed in
                // sqlplus resolve against that folder.
                psi.WorkingDirectory = dialogOpenSQLPlusModel.WorkFolder;
                p.StartInfo = psi;
                p.Start();
            }
            catch (Exception ex)
            {
                Env.ExceptionProcess(process, ex);
            }
            finally
            {
                Env.FinallyProcess(this.ribbon);
            }
        }
        /// <summary>
        /// Creates the model from the Env connection settings, assigns it to the field as well as
        /// returning it, and offers two encoding entries: empty first (no encoding) and then
        /// "UTF-8". The default work folder is the script save folder derived from the workspace
        /// work folder.
        /// </summary>
        private DialogOpenSQLPlusModel GetDialogOpenSQLPlusModel(Workspace w)
        {
            dialogOpenSQLPlusModel = new DialogOpenSQLPlusModel();
            dialogOpenSQLPlusModel.DBServer = Env.confDBServer;
            dialogOpenSQLPlusModel.DBUserNm = Env.confDBUserNm;
            dialogOpenSQLPlusModel.DBPwd = Env.confDBPwd;
            dialogOpenSQLPlusModel.Encode = string.Empty;
            // When no company code is configured, a fixed code is used instead.
            if (string.IsNullOrEmpty(Env.confDevCoid)) { dialogOpenSQLPlusModel.co_cd = "J0001"; }
            else { dialogOpenSQLPlusModel.co_cd = Env.confDevCoid; }
            dialogOpenSQLPlusModel.lstEncode.Add(string.Empty);
            dialogOpenSQLPlusModel.lstEncode.Add("UTF-8");
            dialogOpenSQLPlusModel.WorkFolder = AlterTblScript.GetScriptSaveDir(w.workFolder).FullName;

            // The reset action writes through the field, restoring server, user, password and
            // encoding only; co_cd and WorkFolder keep their current values.
            dialogOpenSQLPlusModel.OnReset = () => {
                dialogOpenSQLPlusModel.DBServer = Env.confDBServer;
                dialogOpenSQLPlusModel.DBUserNm = Env.confDBUserNm;
                dialogOpenSQLPlusModel.DBPwd = Env.confDBPwd;
                dialogOpenSQLPlusModel.Encode = string.Empty;
            };
            return dialogOpenSQLPlusModel;
        }

        public void OnActionBtnMergeScripts(IRibbonControl control)
        {
            string process = "単一SQLスクリプトマージ";
            try
            {
                Env.StartExcelProcess(process);
                Workspace w = Env.w;
                // Collects the merged text across the driver and all inlined modules before a
                // single write at the end.
                StringBuilder sbMake = new StringBuilder();
                // The view model is reused across clicks; spoolNotOutputFlg is set to true only
                // when it is first created, so later clicks keep the user's last choice.
                if (dlgMergeScriptsViewModel == null)
                {
                    dlgMergeScriptsViewModel = new DialogMergeScriptsViewModel();
                    dlgMergeScriptsViewModel.spoolNotOutputFlg = true;
                }

                //テーブル作成スクリプト選択
                OpenFileDialog ofd = new OpenFileDialog();
                // The dialog starts in the folder of the last generated script when that file
                // still exists; otherwise it starts in the script save folder, and only then is
                // RestoreDirectory set.
                if (alterTblScriptMaker != null && alterTblScriptMaker.scriptFInfo != null && alterTblScriptMaker.scriptFInfo.Exists)
                {
                    ofd.InitialDirectory = alterTblScriptMaker.scriptFInfo.DirectoryName;
                }
                else
                {
                    ofd.InitialDirectory = AlterTblScript.GetScriptSaveDir(w.workFolder).FullName;
                    ofd.RestoreDirectory = true;
                }
                ofd.FileName = "Make.sql";
                ofd.FilterIndex = 1;
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    FileInfo fiMake = new FileInfo(ofd.FileName);

                    DialogMergeScripts dlg = new DialogMergeScripts();
                    // The candidate names are rebuilt on each run from the chosen driver's folder
                    // and file name.
                    dlgMergeScriptsViewModel.lstOutputFileNm.Clear();
                    string dstFileNm = fiMake.Name;
                    DirectoryInfo di = new DirectoryInfo(fiMake.DirectoryName);

                    // A folder name with an underscore after its first character gets an extra
                    // candidate. If the part before the underscore parses exactly as yyyyMMdd, the
                    // two parts are swapped: "yyyyMMdd_NAME" gives "NAME_yyyyMMdd.sql". Otherwise
                    // today's date is appended: "REL_A" gives "REL_A_" plus today's yyyyMMdd plus
                    // ".sql".
                    if (di.Name.IndexOf("_") > 0)
                    {
                        DateTime dt;
                        if (DateTime.TryParseExact(di.Name.Substring(0, di.Name.IndexOf("_")), "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dt))
                        {//日付の場合
                            dlgMergeScriptsViewModel.lstOutputFileNm.Add(di.Name.Substring(di.Name.IndexOf("_") + 1) + "_" + di.Name.Substring(0, di.Name.IndexOf("_")) + ".sql");
                        }
                        else
                        {//日付ではない場合、本日整理履歴ファイルを作成する。
                            string strDate = DateTime.Now.ToString("yyyyMMdd");
                            dlgMergeScriptsViewModel.lstOutputFileNm.Add(di.Name + "_" + strDate + ".sql");
                        }
                    }
                    // These two candidates are always added: the folder name plus ".sql", and the
                    // driver name without its extension plus "_ALL.sql", e.g. Make.sql gives
                    // Make_ALL.sql. The first list entry is preselected, so the date-based name is
                    // the default whenever the underscore rule applied.
                    dlgMergeScriptsViewModel.lstOutputFileNm.Add(di.Name + ".sql");
                    dlgMergeScriptsViewModel.lstOutputFileNm.Add(dstFileNm.Substring(0, dstFileNm.Length - fiMake.Extension.Length) + "_ALL.sql");
                    dlgMergeScriptsViewModel.outputFileNm = dlgMergeScriptsViewModel.lstOutputFileNm[0];

                    dlg.DataContext = dlgMergeScriptsViewModel;
                    IntPtr h = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
                    new System.Windows.Interop.WindowInteropHelper(dlg).Owner = h; //WPFウィンドウの親ウィンドウを指定する。

                    if (dlg.ShowDialog() == false) { return; } //キャンセルされた場合
                    // The name is read from the combo box text, so a typed name that is not in the
                    // list is accepted; it is always placed in the driver's folder.
                    dstFileNm = dlg.cmbFileNm.Text;

                    // Open the file to read from
                    using (StreamReader sr = new StreamReader(fiMake.FullName, w.outputEncode))
                    {
                        string line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            string tmp = line.Trim();
                            // A trimmed line such as "@@mod.sql" loses all leading @ characters,
                            // and the named file is read from the driver's folder in the same
                            // encoding and appended in place of the line.
                            if (tmp.StartsWith("@@") && tmp.EndsWith(".sql", StringComparison.OrdinalIgnoreCase))
                            { //「@※.sql」はない前提
                                string mdlNm = tmp.TrimStart(new char[] { '@' });
                                sbMake.AppendLine(File.ReadAllText(Path.Combine(fiMake.DirectoryName, mdlNm), w.outputEncode));
                            }
                            else
                            {
                                // Any other line starting with @ is kept as it is, but a MSG-106
                                // box is shown for each such line while the driver is being read.
                                if (tmp.StartsWith("@"))
                                {
                                    MessageBox.Show(string.Format("MSG-106: [{0}]がマージ対応外となります。マージ後のSQLスクリプトを実行する場合、該当のモジュールをコピーして、実行してください。", tmp), process, MessageBoxButtons.OK, MessageBoxIcon.Information);
                                }
                                // When the flag is set, SPOOL lines are kept but commented out by
                                // prefixing the untrimmed line with "-- ", so running the merged
                                // script writes no spool output.
                                if (tmp.StartsWith("SPOOL ", StringComparison.OrdinalIgnoreCase) && dlgMergeScriptsViewModel.spoolNotOutputFlg)
                                {
                                    line = "-- " + line;
                                }
                                sbMake.AppendLine(line);
                            }
                        }
                    }
                    // File.WriteAllText replaces any existing file with the same name in the
                    // driver folder.
                    File.WriteAllText(Path.Combine(fiMake.DirectoryName, dstFileNm), sbMake.ToString(), w.outputEncode);
                    MessageBox.Show("MSG-010: 処理完了しました。", process, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception e)
            {
                Env.ExceptionProcess(process, e);
            }
            finally
            {
                Env.FinallyProcess(this.ribbon);
            }
        }

        /// <summary>
        /// Reports success with the configured server and schema only when CheckDBSetting passes;
        /// any exception is reported with the same server and schema appended, so the user sees
        /// which target failed.
        /// </summary>
        public void OnActionBtnTestDBConn(IRibbonControl control)
        {
            string process = "DB接続テスト";
            try
            {
                Env.StartExcelProcess(process);
                if (!CheckDBSetting(process)) { return; }
                MessageBox.Show(string.Format("MSG-001: データベースに正しく接続できました。\nDBサーバー：{0}\nスキーマ：{1}", Env.confDBServer, Env.confDBUserNm), process, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception e)
            {
                Env.ExceptionProcess(process, e, string.Format("\nDBサーバー：{0}\nスキーマ：{1}", Env.confDBServer, Env.confDBUserNm));
            }
            finally
            {
                Env.FinallyProcess(this.ribbon);
            }
        }

        /// <summary>
        /// Parses the project folder into table metadata in this order: ask the user to confirm,
        /// open a modeless progress dialog, and run counting passes whose totals feed the progress
        /// display. Then clear the entity, run the analysis pass, complete the table info, parse
        /// the meta spec, and write two JSON outputs in parallel.
        /// </summary>
        public void onActionBtnParseWs(IRibbonControl control)
        {
            string process = "MC7 DB情報解析";
            Excel.Application xlApp = null;
            try
            {
                Env.StartExcelProcess(process, true);

                // Configuration changes are checked before the folder check, so the confirmation
                // shows the current Env.confWsFolder.
                Env.CheckMCConfChange();
                if (!CheckWsFolder(process)) { return; }
                if (MessageBox.Show(string.Format("MSG-002: {0}を進めますか ?", string.Format("mcframe プロジェクトフォルダ[{0}]下のSQL文解析", Env.confWsFolder))
                                 , process, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Cancel) { return; }

                Globals.ThisWorkbook.Application.StatusBar = "Parsing";

                dlgProgress = new DialogProgress();
                DialogProgressViewModel vm = (DialogProgressViewModel)dlgProgress.DataContext;
                dlgProgress.Show();
                Workspace w = Env.w;
                // Warnings are reset for each run; their count after parsing decides between the
                // MSG-010 and MSG-021 completion messages.
                w.warnings = new List<string>();
                // The parsers report progress through this action. ShowStatusBar reads
                // dlgProgress, which is why the dialog is created just before.
                w.ShowStatusAction = ShowStatusBar;
                // A modified-subproject list with more than 10 entries is replaced by null before
                // parsing.
                if (w.oEntity.lstModifiedSubProj != null && w.oEntity.lstModifiedSubProj.Count > 10)
                {
                    w.oEntity.lstModifiedSubProj = null;
                }

                // A separate Excel instance, kept hidden, is handed to the workspace; finally
                // quits it and releases the COM reference even when parsing fails.
                xlApp = new Excel.Application();
                xlApp.Visible = false;//Excel非表示
                w.xlApp = xlApp;

                w.ReadMeteFFromJSON(false);
                int totalCount = 0;
                // The CheckMetaSpec pass returns a count that is added to the module count to give
                // the progress total.
                totalCount += ParseMetaSpec.Parse(w, ParseCommon.ParseType.CheckMetaSpec);
                // The configured version selects between the two folder parsers. Each parser runs
                // twice: a CheckModule pass that returns a count for the progress total, then an
                // Analysis pass after ClearEntity has emptied the entity.
                if (MCVerTools.IsMC702AndAfter(Env.confMCVer))
                {
                    vm.totalCount=totalCount + BELTETO.MelleLio.DB.ParseMCWsDir_702.Parse(w, ParseMCWsDir.ParseType.CheckModule);
                    w.oEntity.ClearEntity(w, false);
                    BELTETO.MelleLio.DB.ParseMCWsDir_702.Parse(w, ParseMCWsDir.ParseType.Analysis);
                }
                else
                {
                    vm.totalCount = totalCount + BELTETO.MelleLio.DB.ParseMCWsDir.Parse(w, ParseMCWsDir.ParseType.CheckModule);
                    w.oEntity.ClearEntity(w, false);
                    BELTETO.MelleLio.DB.ParseMCWsDir.Parse(w, ParseMCWsDir.ParseType.Analysis);
                }
                // Table info is completed after analysis and before the meta spec parse, which
                // follows the folder results.
                w.CompleteTableInfo();
                ParseMetaSpec.Parse(w, ParseCommon.ParseType.ParseMetaSpec);
                // The progress dialog is closed before the JSON writes start, so ShowStatusBar
                // must not be called after this point.
                dlgProgress.Close();

                // The two JSON outputs are written on thread-pool tasks while the completion
                // message is shown; the Wait calls below rethrow any task failure as an
                // AggregateException into the catch.
                Task task1 = Task.Run(() =>
                {
                    w.WriteEntity_JSON();
                });
                Task task2 = Task.Run(() =>
                {
                    w.WriteEntity_MetaF_JSON();
                });

                if (w.warnings.Count == 0)
                {
                    MessageBox.Show("MSG-010: 処理完了しました。", process, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show(string.Format("MSG-021: 処理完了しました。処理中ワーニングがありました。\n{0}", string.Join("\n", w.warnings)), process, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

                task1.Wait();
                task2.Wait();
                // The parse info check runs only after both JSON files are complete.
                Env.CheckParseInfo(false);
            }
            catch (Exception e)
            {
                // On failure the progress dialog is closed when it is still the active window, so
                // it does not stay open behind the error message.
                if (dlgProgress != null && dlgProgress.IsActive) { dlgProgress.Close(); }
                Env.ExceptionProcess(process, e, "ファイルが欠落している場合、dbb.batを実行する際には、すべての出力をチェックしてから実行してください。");
            }
            finally
            {
                if (xlApp != null)
                {
                    bool cond = xlApp.Visible;
                    xlApp.Quit();
                    Marshal.ReleaseComObject(xlApp);
                    xlApp = null;
                }
                Env.FinallyProcess(this.ribbon);
            }
        }

        /// <summary>
        /// Progress callback for the parsers: builds "[count/totalCount]" plus the message, e.g.
        /// count 3, total 120 and "TBL_A" give "[3/120]TBL_A". It increments count after
        /// formatting, so the first message shows 0, and it calls DoEvents so the modeless dialog
        /// can repaint during the synchronous parse.
        /// </summary>
        protected void ShowStatusBar(string s)
        {
            DialogProgressViewModel vm = (DialogProgressViewModel)dlgProgress.DataContext;
            vm.status = "[" + vm.count + "/" + vm.totalCount + "]" + s;
            vm.count = vm.count + 1;
            System.Windows.Forms.Application.DoEvents();
        }


        /// <summary>
        /// The label shows the parse timestamp with a leading space once table info JSON exists;
        /// otherwise it shows the " 未実行" text.
        /// </summary>
        public string lblTimeStamp_GetLabel(IRibbonControl control)
        {
            if (Env.hasTableInfosJson)
            {
                return " " + Env.strParseTimeStamp;
            }
            else
            {
                return " 未実行";
            }
        }
        /// <summary>
        /// Shows Env.modifiedMark once table info JSON exists; otherwise "-", the same value the
        /// image and enabled callbacks treat as "no change".
        /// </summary>
        public string btnUpdated_GetLabel(IRibbonControl control)
        {
            if (Env.hasTableInfosJson)
            {
                return Env.modifiedMark;
            }
            else
            {
                return "-";
            }
        }

        #region Bitmap
        /// <summary>
        /// Switches between two image names on the same test as btnUpdated_GetEnabled: a mark that
        /// is non-empty and not "-".
        /// </summary>
        public object btnUpdated_GetImage(IRibbonControl control)
        {
            if (!string.IsNullOrEmpty(Env.modifiedMark) && Env.modifiedMark != "-")
            {
                return "RecordsRefreshMenu";
            }
            else
            {
                return "JotAddin";
            }
        }

        /// <summary>
        /// The button is enabled only when the mark is non-empty and not "-".
        /// </summary>
        public bool btnUpdated_GetEnabled(IRibbonControl control)
        {
            if (!string.IsNullOrEmpty(Env.modifiedMark) && Env.modifiedMark != "-")
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Each of these getters returns one fixed bitmap from the project resources.
        /// </summary>
        public Bitmap btnCodeGen_GetImage(IRibbonControl control)
        {
            return Properties.Resources.java;
        }

        public Bitmap btnChkDBUpd_GetImage(IRibbonControl control)
        {
            return Properties.Resources.HSrch;
        }

        public Bitmap btnSrchTblInfo_GetImage(IRibbonControl control)
        {
            return Properties.Resources.GroupSearchResults;
        }
        public Bitmap btnWsParse_GetImage(IRibbonControl control)
        {
            return Properties.Resources.logo32;
        }
        public Bitmap btnTransNm_GetImage(IRibbonControl control)
        {
            return Properties.Resources.toE;
        }
        public Bitmap btnTransNmJ_GetImage(IRibbonControl control)
        {
            return Properties.Resources.toJ;
        }

        public Bitmap btnClear_GetImage(IRibbonControl control)
        {
            return Properties.Resources.clear;
        }
        public Bitmap btnPanelSrch_GetImage(IRibbonControl control)
        {
            return Properties.Resources.PSrch;
        }
        public Bitmap btnSQLSrch_GetImage(IRibbonControl control)
        {
            return Properties.Resources.SSrch;
        }
        #endregion
        /// <summary>
        /// Three toggle buttons share this callback; each reports pressed only when its Id matches
        /// the current Env.transNmTyp, and any other Id returns false.
        /// </summary>
        public bool btnTransNmTyp_GetPressed(IRibbonControl control)
        {
            if (Env.transNmTyp == Env.TransNmTyp.Excel_Sheet && control.Id == "btnTransNmTypSheet")
            {
                return true;
            }
            if (Env.transNmTyp == Env.TransNmTyp.Clipboard && control.Id == "btnTransNmTypClip")
            {
                return true;
            }
            if (Env.transNmTyp == Env.TransNmTyp.Selection && control.Id == "btnTransNmTypSelect")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Saves the settings under a name the user picks, starting from the name given by
        /// getSettingFileNm in the application base folder. Only the file name, not the folder, is
        /// stored in settingFileNm before Env.SaveSetting and the parse-version JSON write.
        /// Exceptions are only logged, with no message box and no Env frame calls.
        /// </summary>
        public void OnActionBtnSaveSetting(IRibbonControl control)
        {
            string process = "設定情報保存";
            try
            {
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.FileName = Env.w.oParseVer.getSettingFileNm();
                dialog.InitialDirectory = System.AppDomain.CurrentDomain.BaseDirectory;
                dialog.Filter = "JSONファイル(*.json)|*.json|すべてのファイル(*.*)|*.*";
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    FileInfo f = new FileInfo(dialog.FileName);
                    Env.w.oParseVer.settingFileNm = f.Name;
                    Env.SaveSetting();
                    Env.w.SaveParseVerToJSON(Env.w.oParseVer);
                    MessageBox.Show("MSG-010: 処理完了しました。", process, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception e)
            {
                BELTETO.MelleLio.DB.Log.WriteLine(e.ToString(), BELTETO.MelleLio.DB.Log.MessageType_ERROR);
            }
        }
        /// <summary>
        /// Loads settings from the chosen file with Env.LoadSetting. When it returns true, the
        /// export-options view model is cleared so the old one is not reused. The parse-version
        /// JSON is saved and success is shown whatever LoadSetting returned; exceptions are only
        /// logged.
        /// </summary>
        public void OnActionBtnLoadSetting(IRibbonControl control)
        {
            string process = "設定情報ロード";
            try
            {
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.InitialDirectory = System.AppDomain.CurrentDomain.BaseDirectory;
                dialog.Filter = "JSONファイル(*.json)|*.json|すべてのファイル(*.*)|*.*";
                dialog.FileName = Env.w.oParseVer.getSettingFileNm();
                dialog.FilterIndex = 1;
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    FileInfo f = new FileInfo(dialog.FileName);
                    if (Env.LoadSetting(f.FullName))
                    {
                        dlgSvnLogExportOptionsViewModel = null;
                    }
                    Env.w.SaveParseVerToJSON(Env.w.oParseVer);
                    MessageBox.Show("MSG-010: 処理完了しました。", process, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception e)
            {
                BELTETO.MelleLio.DB.Log.WriteLine(e.ToString(), BELTETO.MelleLio.DB.Log.MessageType_ERROR);
            }
        }

        #region Table検索
        /// <summary>
        /// Adds the table named in the top-left visible cell of the selection to the search
        /// history. The name is looked up uppercase in dictTableInfo, and the generalized name
        /// g_tbl_nm is stored, not the typed one.
        /// </summary>
        public void OnActionBtnAddTabHist(IRibbonControl control)
        {
            string process = "テーブル検索履歴追加";
            try
            {
                Env.StartExcelProcess(process);
                string tblNm;
                // The matrix is 1-based like Excel arrays, so [1, 1] is the first visible cell. A
                // non-string value becomes null through "as string" and ends in the MSG-112
                // selection error.
                object[,] val = BELTETO.MelleLio.DB.ExcelTools.GetMatrixVisible(Globals.ThisWorkbook.Application.Selection as Excel.Range);
                if (val == null || val[1, 1] == null)
                {
                    tblNm = string.Empty;
                }
                else
                {
                    tblNm = val[1, 1] as string;
                }
                if (!string.IsNullOrEmpty(tblNm))
                {
                    Workspace w = Env.w;
                    // Table info is reloaded from JSON before the lookup so the latest parse
                    // results are used.
                    w.oEntity.ReadTabInfosFromJSON(w);

                    //入力は、テーブル物理名の場合(他の名前も可能をに)
                    if (w.oEntity.dictTableInfo.ContainsKey(tblNm.ToUpper()))
                    {
                        TableInfo tab = w.oEntity.dictTableInfo[tblNm.ToUpper()];
                        AddHistoryTable(w,tab.g_tbl_nm);//一般化テーブル名を保存する
                        // Each message is shown between PauseProcess and RestartProcess, the same
                        // pairing used on every branch.
                        Env.PauseProcess();
                        MessageBox.Show("MSG-010: 処理完了しました。", process, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        Env.RestartProcess();
                    }
                    else
                    {
                        Env.PauseProcess();
                        Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。", "テーブル：" + tblNm), null, process);
                        Env.RestartProcess();
                    }
                }
                else
                {
                    Env.PauseProcess();
                    Env.ShowErr(string.Format("MSG-112: {0}を選択してください。", "テーブルの物理名"), null, process);//テーブル物理名を選択してください。
                    Env.RestartProcess();
                }
            }
            catch (Exception e)
            {
                Env.ExceptionProcess(process, e);
            }
            finally
            {
                Env.FinallyProcess(this.ribbon);
            }
        }
         

        /// <summary>
        /// Fills the TableSearch sheet's tblTInfo table with matching tables. When TableSearch is
        /// active, its own conditions are used. Otherwise a table name found on the active sheet
        /// (ColumnSearch, AlterTbl, History or DBUpd) is copied into srchTblNm and the search
        /// continues. With no name copied, guidance is shown and nothing is searched.
        /// </summary>
        public void onActionBtnSrchTblInfo(IRibbonControl control)
        {
            string process = "テーブル検索";
            bool blnOriSheet = false;
            try
            {
                Env.StartExcelProcess(process);
                // Without table info JSON the search returns silently.
                if (!Env.hasTableInfosJson) { return; }

                Excel.Worksheet srchSheet;
                if (Tools.IsNamedSheet(Env.ActiveSheet, "TableSearch"))
                {
                    srchSheet = Env.ActiveSheet;
                }
                else
                {
                    srchSheet = Tools.GetFirstNamedSheet("TableSearch");
                    if (srchSheet == null)
                    {
                        // When no TableSearch sheet exists, blnOriSheet stays false, so the
                        // guidance message below follows this error.
                        Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。", "TableSearchシート"), null, process);
                    }
                    else
                    {
                        //設定項目チェック
                        //ColumnSearch
                        if (Tools.IsNamedSheet(Env.ActiveSheet, "ColumnSearch"))
                        {
                            string mitemNm = Tools.GetTabCellText(Env.ActiveSheet, "tblCInfo", 2);
                            if (!string.IsNullOrEmpty(mitemNm))
                            {
                                Tools.SetNameValue(srchSheet, "srchTblNm", mitemNm);
                                // Every copied name sets srchType to false, which makes the search
                                // generalize the name before matching.
                                srchSheet.Names.Item("srchType").RefersToRange.Value = false;
                                blnOriSheet = true;
                            }
                        }
                        //AlterTbl
                        if (Tools.IsNamedSheet(Env.ActiveSheet, "AlterTbl"))
                        {
                            string altItemNm = Tools.GetNameValue(Env.ActiveSheet, "srchTblNm");
                            if (!string.IsNullOrEmpty(altItemNm))
                            {
                                Tools.SetNameValue(srchSheet, "srchTblNm", altItemNm);
                                srchSheet.Names.Item("srchType").RefersToRange.Value = false;
                                blnOriSheet = true;
                            }
                        }
                        //History
                        if (Tools.IsNamedSheet(Env.ActiveSheet, "History"))
                        {
                            string hisItemNm = Tools.GetTabCellText(Env.ActiveSheet, "tblHistory", 2);
                            if (!string.IsNullOrEmpty(hisItemNm))
                            {
                                Tools.SetNameValue(srchSheet, "srchTblNm", hisItemNm);
                                srchSheet.Names.Item("srchType").RefersToRange.Value = false;
                                blnOriSheet = true;
                            }
                        }
                        //DBUpd
                        if (Tools.IsNamedSheet(Env.ActiveSheet, "DBUpd"))
                        {
                            // On DBUpd only rows whose column 4 reads "(Table)" are used, and the
                            // name then comes from column 2.
                            string hisItemNm = Tools.GetTabCellText(Env.ActiveSheet, "tblDBHist", 4);
                            if (!string.IsNullOrEmpty(hisItemNm) && hisItemNm == "(Table)")
                            {
                                hisItemNm = Tools.GetTabCellText(Env.ActiveSheet, "tblDBHist", 2);
                                if (!string.IsNullOrEmpty(hisItemNm))
                                {
                                    Tools.SetNameValue(srchSheet, "srchTblNm", hisItemNm);
                                    srchSheet.Names.Item("srchType").RefersToRange.Value = false;
                                    blnOriSheet = true;
                                }
                            }
                        }
                        // The search sheet is selected only after all active-sheet checks, which
                        // read Env.ActiveSheet and must see the original sheet.
                        srchSheet.Select();
                    }
                    //検索条件は何もない場合は、操作案内シートを開く。
                    if (!blnOriSheet)
                    {
                        Env.ShowInfo(string.Format("MSG-003:本機能の操作シートを開きました。操作シートの画面案内に従って操作情報を入力し、操作ボタンを再度クリックしてください。"), null, process);
                        return;
                    }
                }

                // The srchType cell must hold a boolean; any other value makes this cast throw
                // into the catch.
                bool blSrchDef = (bool)srchSheet.Names.Item("srchType").RefersToRange.Value;
                string srchTblNm = Tools.GetNameValue(srchSheet, "srchTblNm");
                if (string.IsNullOrEmpty(srchTblNm))
                {
                    Env.ShowErr(string.Format("MSG-102: {0}を設定してください。", "テーブル名"), srchSheet.Names.Item("srchTblNm").RefersToRange, process);
                    return;
                }
                srchTblNm = srchTblNm.Trim();

                // When srchType is false the trimmed input is uppercased and converted with
                // Workspace.GetGeneralTableNm before matching.
                if (!blSrchDef)
                {
                    srchTblNm = Workspace.GetGeneralTableNm(srchTblNm.ToUpper());
                }

                Globals.ThisWorkbook.Application.StatusBar = "Searching ...";
                Globals.ThisWorkbook.Application.ScreenUpdating = false;

                Workspace w = Env.w;
                // Table info is reloaded from JSON so matches reflect the latest parse.
                w.oEntity.ReadTabInfosFromJSON(w);

                ListObject lo = Tools.GetListObject(srchSheet, "tblTInfo");
                Tools.InitTab(lo, 3);
                int intRowCntC = 0;
                List<TableInfo> lstTable = new List<TableInfo>();
                List<string> lstV = new List<string>();
                // Each table is passed to compareVal with the mode flag and two field sets:
                // generalized name, tbl_nmK and comment, then physical name, comment and tbl_nmK.
                // A matched table that has v_nmV also records that name.
                foreach (TableInfo table in Env.w.oEntity.dictTableInfo.Values)
                {
                    if (BELTETO.MelleLio.DB.Tools.compareVal(blSrchDef, srchTblNm, new string[] { table.g_tbl_nm, table.tbl_nmK, table.cmmt },
                        new string[] { table.tbl_nm, table.cmmt, table.tbl_nmK }))
                    {
                        lstTable.Add(table);//table名をリストに格納する
                        if (!string.IsNullOrEmpty(table.v_nmV)) { lstV.Add(table.v_nmV); }//参照元のテーブル名をリストに格納する
                        continue;
                    }
                }
                // Tables named by v_nmV are looked up by that key and appended after all direct
                // matches, skipping any already listed, so each table appears once.
                foreach (string tmp in lstV)
                {
                    TableInfo table = Env.w.oEntity.dictTableInfo[tmp];
                    if (!lstTable.Contains(table)) { lstTable.Add(table); }
                }


                // Rows are numbered from 1. Columns 1 to 3 get the number, physical name and
                // comment; column 4 gets the object type name together with the SQL file name and,
                // when a path is known, the source-folder text. The remaining columns are filled
                // by Env.OutputTableInfo.
                foreach (TableInfo table in lstTable)
                {
                    //検索結果情報データリスト作成
                    ListRow lr = lo.ListRows.AddEx(intRowCntC + 1);
                    lr.Range[1] = intRowCntC + 1;
                    lr.Range[2] = table.tbl_nm;
                    lr.Range[3] = table.cmmt;
                    string url = null;
                    if (!string.IsNullOrEmpty(table.path))
                    {
                        url = "ソースフォルダ :" + table.path;
                    }
                    Tools.SetValAndUrl(srchSheet, lr.Range[4], Tools.GetObjTypeFullName(table.obj_typ), null, Env.w.GetObjectSQLFileName(table), url, -1);
                    Env.OutputTableInfo(w,table, srchSheet, lr);
                    intRowCntC = intRowCntC + 1;
                    Globals.ThisWorkbook.Application.StatusBar = "Searching ... [" + intRowCntC + "]";
                }

                // With no rows written, the not-found message is shown instead of a result.
                if (intRowCntC == 0)
                {
                    MessageBox.Show(string.Format("MSG-101: {0}が見つかりません。", "該当するテーブル"), process, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

            }
            catch (Exception e)
            {
                Env.ExceptionProcess(process, e);
            }
            finally
            {
                Env.FinallyProcess(this.ribbon);
            }
        }
        #endregion


    }
}
