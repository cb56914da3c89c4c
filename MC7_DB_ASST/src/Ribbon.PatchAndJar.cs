/*
 * Ribbon button handlers for an Excel add-in: they unpack and apply patch zip files, set Java
 * build paths, build and distribute JAR files, rewrite Eclipse settings after the development
 * folder moves, convert spelling in cells or clipboard text, save a clipboard image, and rewrite
 * cell borders across a workbook. Every handler wraps its work in try, with Env.ExceptionProcess
 * in catch and Env.FinallyProcess(ribbon) in finally, and calls Env.StartExcelProcess with its
 * command name inside that try. Dialogs collect folders and choices first, and several choices are
 * written back through Env so the next run starts from them. The build path handler keeps its
 * dialog state in the dlgJavaBuildPathViewModel field and reports progress through _dlgLog and
 * showLog. The JAR handler drives the dlgProgress field, which the build path handler's catch also
 * closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;
using Microsoft.Office.Tools.Excel;
using BELTETO.MelleLio.DB;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;
using System.Text;

namespace MC7_DB_ASST
{
    public partial class Ribbon : Office.IRibbonExtensibility
    {
        /// <summary>
        /// パッチのzipファイルを解凍、パッチを適用する
        /// 選択したパスの下、その他のデベロッパーのパッチを解凍する
        /// </summary>
        public void onActionBtnUnZipPatch(Microsoft.Office.Core.IRibbonControl control)
        {
            // cmdId is the command name passed to Env.StartExcelProcess, used as the caption of
            // each message box in this method, and handed to Env.ExceptionProcess if anything in
            // the try fails.
            string cmdId = "mcframeパッチ適用";
            Workspace w = Env.w;
            try
            {
                // The dialog only picks an existing zip. Nothing is extracted or copied until the
                // user presses OK, so cancelling leaves the workspace untouched and only the
                // finally block runs.
                System.Windows.Forms.OpenFileDialog filesDialog = new System.Windows.Forms.OpenFileDialog();
                filesDialog.Title = "パッチのzipファイル（例：MS7022#001.zip）を選択してください。";
                filesDialog.Filter = "Zip Files (*.zip)|*.zip";
                filesDialog.FilterIndex = 1;
                filesDialog.RestoreDirectory = true;

                // A newly created dialog starts with an empty InitialDirectory, so this branch
                // picks the start folder: the saved patch folder when one is configured, otherwise
                // the workspace folder.
                if (String.IsNullOrEmpty(filesDialog.InitialDirectory))
                {
                    if (String.IsNullOrEmpty(Env.confPatchSaveFolder))
                    {
                        filesDialog.InitialDirectory = Env.w.folder;
                    }
                    else
                    {
                        filesDialog.InitialDirectory = Env.confPatchSaveFolder;
                    }
                }


                if (filesDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    Env.StartExcelProcess(cmdId, false);

                    //設定ファイル更新
                    string fullFilePath = filesDialog.FileName;
                    FileInfo fileSelect = new FileInfo(fullFilePath);
                    // The folder holding the chosen zip goes to Env.CheckSettingChange under the
                    // same key that seeds InitialDirectory above, so a later patch dialog can open
                    // where this zip was found.
                    Env.CheckSettingChange(new Dictionary<string, string> { { "confPatchSaveFolder", fileSelect.Directory.FullName } }, true);

                    //選択したパッチのzipを解凍する
                    String patchFileName = System.IO.Path.GetFileNameWithoutExtension(fileSelect.Name);
                    //mcframe/work/patch/[パッチ名]
                    String targetDir = Path.Combine(Env.w.GetWorkFolderInfo_MCPatch().FullName, patchFileName);
                    // The zip is unpacked into a folder named after the zip without its extension,
                    // e.g. X#1.zip into <work patch folder>\X#1. ZipFile.ExtractToDirectory throws
                    // when an extracted file already exists there, so applying the same zip twice
                    // ends in the catch block.
                    ZipFile.ExtractToDirectory(fullFilePath, targetDir);

                    //zip格納されているdevelop id
                    string[] batchList = Directory.GetFiles(targetDir, "01_copy.bat", SearchOption.AllDirectories);
                    // directoryInfo walks upward from each batch file's folder. The checks below
                    // expect the layout patch\work\<developId>\bin\01_copy.bat, and every
                    // 01_copy.bat anywhere under the extracted folder is a candidate.
                    DirectoryInfo directoryInfo;
                    string developId;
                    // developIdList only records which IDs were found, so that the empty case can
                    // be reported after the loop.
                    List<string> developIdList = new List<string>();
                    // Each batch file is copied, run and checked for merge scripts before the next
                    // one starts, so IDs are applied one at a time in the order Directory.GetFiles
                    // returned them.
                    foreach (string bat in batchList)
                    {
                        FileInfo batchFileInfo = new FileInfo(bat);
                        //patch/work/[developId]/bin/01_copy.bat
                        directoryInfo = batchFileInfo.Directory;
                        //binフォルダ以外は処理を終了する
                        if (!String.Equals(directoryInfo.Name, "bin", StringComparison.OrdinalIgnoreCase))
                        {
                            // A mismatch uses break, not continue, so the first batch file in an
                            // unexpected folder ends the loop and no later batch file is
                            // processed.
                            break;
                        }
                        directoryInfo = directoryInfo.Parent;
                        // The ID folder name must contain a '#', as in A#1. A folder without one
                        // also ends the loop.
                        if (directoryInfo.Name.IndexOf("#") == -1)
                        {
                            break;
                        }
                        developId = directoryInfo.Name;
                        // The ID is recorded before the work and patch folders are checked. An ID
                        // whose upper folders do not match still counts as found for the check
                        // after the loop, even though nothing is copied or run for it.
                        developIdList.Add(developId);
                        directoryInfo = directoryInfo.Parent;
                        if (!String.Equals(directoryInfo.Name, "work", StringComparison.OrdinalIgnoreCase))
                        {
                            break;
                        }
                        // After this step directoryInfo is the patch folder itself, three levels
                        // above the bin folder.
                        directoryInfo = directoryInfo.Parent;
                        if (!String.Equals(directoryInfo.Name, "patch", StringComparison.OrdinalIgnoreCase))
                        {
                            break;
                        }

                        //patchフォルダのパス
                        string binFolderPath = directoryInfo.FullName;
                        // binFolderPath and binFolderInfo hold the extracted patch folder, not a
                        // bin folder, so binFolderInfo.Parent below is the folder that contains
                        // patch.
                        DirectoryInfo binFolderInfo = new DirectoryInfo(binFolderPath);
                        //patchフォルダをmcframe\patchフォルダにコピーする
                        DirectoryInfo patchFolderInfo = new DirectoryInfo(Path.Combine(Env.w.folder, "patch"));
                        // The extracted patch folder is copied to <workspace>\patch. The bin
                        // folder run below is looked up under that destination, so the batch files
                        // run from the workspace copy, not from the extraction folder.
                        Tools.CopyDirectory(binFolderPath, patchFolderInfo.FullName);
                        DirectoryInfo workDirectoryInfo = new DirectoryInfo(Path.Combine(patchFolderInfo.FullName, "work\\" + developId));
                        // Traced on an example: for an extracted file
                        // T\patch\work\A#1\bin\01_copy.bat the Parent is T, so T is copied to
                        // <workspace>\patch\work\A#1\<name of T>, next to that ID's bin folder.
                        Tools.CopyDirectory(binFolderInfo.Parent.FullName, Path.Combine(workDirectoryInfo.FullName, binFolderInfo.Parent.Name));

                        //実行対象のbinフォルダ
                        DirectoryInfo binDirectoryInfo = new DirectoryInfo(Path.Combine(patchFolderInfo.FullName, "work\\" + developId + "\\bin"));

                        //01_copy.batを実行
                        ProcessStartInfo _processStartInfo = new ProcessStartInfo();
                        // With shell execute on, the working directory is also where the bare file
                        // name 01_copy.bat is looked for, so FileName needs no full path.
                        _processStartInfo.UseShellExecute = true;
                        _processStartInfo.WorkingDirectory = binDirectoryInfo.FullName;
                        FileInfo copyBatInfo = new FileInfo(Path.Combine(binDirectoryInfo.FullName, "01_copy.bat"));
                        _processStartInfo.FileName = copyBatInfo.Name;

                        using (Process process = Process.Start(_processStartInfo))
                        {
                            // WaitForExit blocks the add-in, and Excel with it, until the batch
                            // process ends, so the merge-script checks below run only after
                            // 01_copy.bat has finished.
                            process.WaitForExit();
                        }

                        //02_mergeSpec.bat
                        FileInfo mergeBatInfo = new FileInfo(Path.Combine(binDirectoryInfo.FullName, "02_mergeSpec.bat"));
                        // The presence of 02_mergeSpec.bat and 03_gen.bat decides how this ID
                        // ends. Without the merge script the ID is complete. With it, the user
                        // must finish by hand.
                        FileInfo genBatInfo = new FileInfo(Path.Combine(binDirectoryInfo.FullName, "03_gen.bat"));

                        //02_mergeSpec.batがない場合は適用完了
                        if (!mergeBatInfo.Exists)
                        {
                            // Without 02_mergeSpec.bat the ID is treated as fully applied: the
                            // message is shown and the loop goes on to the next batch file.
                            System.Windows.Forms.MessageBox.Show("MSG-024: " + developId + "適用が完了しました。変更内容を確認してください。", cmdId, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                        }
                        else
                        {
                            // When 02_mergeSpec.bat exists these batch files are not run here. The
                            // message tells the user to run them by hand, the bin folder opens in
                            // Explorer, and the method returns, so later IDs in the zip stay
                            // unapplied and the empty-list check is skipped. The two branches
                            // differ only in whether 03_gen.bat is named.
                            if (!genBatInfo.Exists)
                            {
                                //03_gen.batがない場合
                                Env.ShowErr("MSG-025:[" + developId + "]マージツールの制限により、開いているExcelファイルを閉じる必要があります。 \n" +
                                                "「02_mergeSpec.bat」を実行し、「02_mergeSpec.log」に EndVbaBatch ReturnCode: 0 が出力されていることをご確認ください。\n" +
                                                "その後、実装仕様書の「来歴」シートに手動で追記を行ってください。", null, cmdId);
                                ProcessStartInfo psInfo = new ProcessStartInfo();
                                psInfo.FileName = "explorer.exe";
                                psInfo.Arguments = binDirectoryInfo.FullName;
                                psInfo.UseShellExecute = true;
                                System.Diagnostics.Process.Start(psInfo);
                                return;
                            }
                            else
                            {
                                Env.ShowErr("MSG-026:[" + developId + "]マージツールの制限により、開いているExcelファイルを閉じる必要があります。 \n" +
                                            "「02_mergeSpec.bat」、「03_gen.bat」を実行し、それぞれの出力ログに EndVbaBatch ReturnCode: 0 が出力されていることをご確認ください。\n" +
                                            "その後、実装仕様書の「来歴」シートに手動で追記を行ってください。", null, cmdId);
                                ProcessStartInfo psInfo = new ProcessStartInfo();
                                psInfo.FileName = "explorer.exe";
                                psInfo.Arguments = binDirectoryInfo.FullName;
                                psInfo.UseShellExecute = true;
                                System.Diagnostics.Process.Start(psInfo);
                                return;
                            }

                        }
                    }

                    // Zero means no 01_copy.bat passed the bin and '#' checks, including a zip
                    // that holds none at all. The files extracted above stay in the work folder
                    // either way.
                    if (developIdList.Count == 0)
                    {
                        Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。", "patch id"), null, cmdId);
                    }
                }

            }
            catch (Exception ex)
            {
                Env.ExceptionProcess(cmdId, ex);
            }
            finally
            {
                Env.FinallyProcess(ribbon);
            }
        }

        /// <summary>
        /// Javaのビルド・パス自動設定機能
        /// </summary>
        public void onActionBtnSetJavaBuildPath(Microsoft.Office.Core.IRibbonControl control)
        {

            string cmdId = "Javaのビルド・パス自動設定";
            Workspace w = Env.w;

            DialogJavaBuildPath dlg = new DialogJavaBuildPath();

            // dlgJavaBuildPathViewModel is a field kept between clicks, so the project list,
            // module IDs and include flag are built only on the first run. Later runs reopen the
            // dialog with the earlier choices, and projects whose source folder appears later are
            // not added.
            if (dlgJavaBuildPathViewModel.projs == null)
            {
                dlgJavaBuildPathViewModel.projs = new List<DialogCmbLstTargetItem>();
                foreach (string proj_id in Workspace.allProjIDs)
                {
                    // Only projects whose source folder exists become choices. The caption goes
                    // through escapeCovtUnderBar, while itemValue keeps the raw ID.
                    if (new System.IO.DirectoryInfo(w.GetProjSrcFolder(proj_id)).Exists)
                    {
                        dlgJavaBuildPathViewModel.projs.Add(new DialogCmbLstTargetItem { itemValue = proj_id, caption = escapeCovtUnderBar(proj_id) });
                    }

                }
                dlgJavaBuildPathViewModel.dev_module_ids = Env.confDevModuleIds;
                dlgJavaBuildPathViewModel.includeCommFlg = true;
            }
            dlg.initModel(dlgJavaBuildPathViewModel);

            // WindowInteropHelper sets the WPF dialog's owner to Excel's main window handle, which
            // keeps the dialog in front of Excel while it is shown modally.
            IntPtr nMainWinHandle = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;

            System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(dlg);
            helper.Owner = nMainWinHandle;


            //キャンセルを押した場合は、処理を抜ける
            if (dlg.ShowDialog() != true)
            {
                // ShowDialog returns bool?, so false and null both count as cancel. This return
                // comes before the try, so neither Env.StartExcelProcess nor Env.FinallyProcess
                // runs for it.
                return;
            }
            try
            {
                Env.StartExcelProcess(cmdId, true);

                MakeJARClass mjc = new MakeJARClass();
                //ダイアログ起動前と比較し、dev_module_idsが変化した場合
                if (dlgJavaBuildPathViewModel.dev_module_ids != Env.confDevModuleIds)
                {
                    // The module IDs edited in the dialog are copied to Env and saved only when
                    // they differ from the stored value, so an unchanged dialog does not rewrite
                    // the settings.
                    Env.confDevModuleIds = dlgJavaBuildPathViewModel.dev_module_ids;

                    Env.SaveSetting();
                }

                // The workspace folder comes from Env.eclipseWorkspaceFolder when set, otherwise
                // from w.GetMCEclipseWorkspaceFolder(). The Yes/No/Cancel box below then lets the
                // user keep it (Yes), pick another (No) or stop (Cancel).
                string classEclipsePath = Env.eclipseWorkspaceFolder;
                if (string.IsNullOrEmpty(classEclipsePath))
                {
                    classEclipsePath = w.GetMCEclipseWorkspaceFolder();
                }
                //mcFrame/Developmentフォルダ内のworkspace


                System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show("「" + classEclipsePath + "」下、各機能の「.classpath」ファイルを更新します。\nフォルダを変更する場合、「いいえ」ボタンを押して、workspaceフォルダを選択してください。", cmdId, System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Warning);

                if (result == System.Windows.Forms.DialogResult.Cancel)
                {
                    return;
                }
                else if (result == System.Windows.Forms.DialogResult.No)
                {
                    // The browser starts at the default workspace folder from w, not at the
                    // configured one shown in the message. Cancelling it stops the command, and a
                    // chosen folder is used for this run only and is not saved.
                    System.Windows.Forms.FolderBrowserDialog dlgJarTarget = new System.Windows.Forms.FolderBrowserDialog();
                    dlgJarTarget.Description = "Workspaceフォルダを選択してください。";
                    dlgJarTarget.SelectedPath = w.GetMCEclipseWorkspaceFolder();
                    if (dlgJarTarget.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        //classファイルフォルダにユーザが指定したフォルダ
                        classEclipsePath = dlgJarTarget.SelectedPath;
                    }
                    else
                    {
                        return;
                    }
                }

                // binDeploy is the only type that opens the log dialog and passes showLog as the
                // callback, and it shows no completion message. Every other type runs with a null
                // callback and ends with MSG-010.
                if (dlgJavaBuildPathViewModel.setTyp == MakeJARClass.SetBuildPathTyp.binDeploy)
                {
                    _dlgLog = new DialogLogComboBox();
                    _dlgLog.Show();

                    mjc.setBuildPath(w, 
                        classEclipsePath,
                        dlg.cmb_lst_target.Text,
                        dlgJavaBuildPathViewModel.dev_module_ids,
                        dlgJavaBuildPathViewModel.setTyp,
                        dlgJavaBuildPathViewModel.chkTyp,
                        dlgJavaBuildPathViewModel.includeCommFlg,
                        (string par) => { showLog(par); }
                    );
                }
                else
                {
                    mjc.setBuildPath(w, 
                        classEclipsePath,
                        dlg.cmb_lst_target.Text,
                        dlgJavaBuildPathViewModel.dev_module_ids,
                        dlgJavaBuildPathViewModel.setTyp,
                        dlgJavaBuildPathViewModel.chkTyp,
                        dlgJavaBuildPathViewModel.includeCommFlg,
                        null
                    );
                    System.Windows.Forms.MessageBox.Show("MSG-010: 処理完了しました。", cmdId, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                }
                
            }
            catch (Exception ex)
            {
                // This method never creates dlgProgress. The check closes the shared progress
                // dialog only when it exists and is still active.
                if (dlgProgress != null && dlgProgress.IsActive == true)
                {
                    dlgProgress.Close();
                }
                Env.ExceptionProcess(cmdId, ex);
            }
            finally
            {
                Env.FinallyProcess(ribbon);
            }
        }

        //--------------------------------------------------
        // メソッド名 : showLog
        // 機能概要   : メッセージダイアログ表示
        // 引数       : s — 表示文字列
        // 戻り値     : なし
        //--------------------------------------------------
        public void showLog(string s)
        {
            // Calls made while _dlgLog is null are dropped. Each line is appended to the list box,
            // and DoEvents pumps the message queue so the dialog repaints while setBuildPath keeps
            // the UI thread busy.
            if (_dlgLog != null)
            {
                _dlgLog.lbTbl.Items.Add(s);
                System.Windows.Forms.Application.DoEvents();
                
            }

        }

        /// <summary>
        /// JARファイル作成・配布
        /// </summary>
        public void onActionBtnCreateJAR(Microsoft.Office.Core.IRibbonControl control)
        {
            string cmdId = "JARファイル作成・配布";
            Workspace w = Env.w;
            try
            {
                Env.StartExcelProcess(cmdId, true);
                MakeJARClass mjc = new MakeJARClass();

                //Jar.exeの格納フォルダ
                string jarOriginFolder  = Env.confJarFolder;
                // Jar.exe's folder is resolved in order: the saved Env.confJarFolder, then the
                // folder Tools.getEnvVarPath reports for Jar.exe, then a folder browser.
                if (string.IsNullOrEmpty(jarOriginFolder))
                {
                    jarOriginFolder = Tools.getEnvVarPath("Jar.exe");
                }
                string jarExePath = null;
                if (!string.IsNullOrEmpty(jarOriginFolder))
                {
                    jarExePath = Path.Combine(jarOriginFolder, "Jar.exe");
                }
                // The browser opens when no folder was found or Jar.exe is not in it. A folder
                // chosen there is saved to Env.confJarFolder for later runs. If the user cancels,
                // the earlier value, possibly empty, is still passed on and the method continues.
                if (string.IsNullOrEmpty(jarOriginFolder) || (!String.IsNullOrEmpty(jarExePath) &&  !File.Exists(jarExePath)) )
                {
                    System.Windows.Forms.FolderBrowserDialog dlg2 = new System.Windows.Forms.FolderBrowserDialog();
                    dlg2.Description = "Jar.exeの格納フォルダを選択してください。";
                    if (dlg2.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        //Jar.exe格納フォルダに
                        jarOriginFolder = dlg2.SelectedPath;
                        Env.confJarFolder = jarOriginFolder;
                        Env.SaveSetting();
                    }
                }

                // The workspace folder is chosen as in onActionBtnSetJavaBuildPath: the configured
                // folder or w's default. No opens a browser seeded with the default, and Cancel
                // ends the command.
                string classEclipsePath = Env.eclipseWorkspaceFolder;
                if (string.IsNullOrEmpty(classEclipsePath))
                { 
                    classEclipsePath = w.GetMCEclipseWorkspaceFolder();
                }
                //mcFrame/Developmentフォルダ内のworkspace

                System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show("「" + classEclipsePath + "」下のclassファイルをJARファイルに追加して、配布の実行を進めますか ? "
                    + "\nフォルダを変更する場合、「いいえ」ボタンを押して、workspaceフォルダを選択してください。"
                    + "\n\n注意：①ソース訂正がある時、Eclipseでビルドを実行してから、本機能を実行てください。"
                    + "\n②Eclipseビルドで生成されたclassファイルをコピーするため、Eclipseを閉じてから、本機能を実行してください。"
                    , cmdId, System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Warning);
                if (result == System.Windows.Forms.DialogResult.Cancel)
                {
                    return;
                }
                else if (result == System.Windows.Forms.DialogResult.No)
                {
                    System.Windows.Forms.FolderBrowserDialog dlgJarTarget = new System.Windows.Forms.FolderBrowserDialog();
                    dlgJarTarget.Description = "Workspaceフォルダを選択してください。";
                    dlgJarTarget.SelectedPath = w.GetMCEclipseWorkspaceFolder() ; 
                    if (dlgJarTarget.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        //classファイルフォルダにユーザが指定したフォルダ
                        classEclipsePath = dlgJarTarget.SelectedPath;
                    }
                    else
                    {
                        return;
                    }
                }


                // mjc.exec runs twice with the same folders. This first call passes true as its
                // fourth argument and is used only for its error text: a non-empty result is shown
                // and the command ends before any progress dialog opens.
                string cmdError = mjc.exec(w, jarOriginFolder, classEclipsePath, true, true);
                if (!string.IsNullOrEmpty(cmdError))
                {
                    Env.ShowErr(cmdError, null, cmdId);
                    return;
                }

                Globals.ThisWorkbook.Application.StatusBar = "Creating JAR file";
                dlgProgress = new DialogProgress();
                DialogProgressViewModel dialogProgressViewModel = (DialogProgressViewModel)dlgProgress.DataContext;
                dlgProgress.Show();
                // w.warnings is reset and w.ShowStatusAction is pointed at ShowStatusBar just
                // before the second call, so both are in place for that run.
                w.warnings = new List<string>();
                w.ShowStatusAction = new Action<string>(ShowStatusBar);
                // The progress total is read from mjc.totalCount after the first call and before
                // the second call starts.
                dialogProgressViewModel.totalCount = mjc.totalCount;
                cmdError = mjc.exec(w, jarOriginFolder, classEclipsePath, false, true);

                // The dialog closes before the result is reported. If the second call throws
                // instead, the catch block closes it when it is still active.
                dlgProgress.Close();
                if (!string.IsNullOrEmpty(cmdError))
                {
                    Env.ShowErr(cmdError, null, cmdId);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("MSG-010: 処理完了しました。", cmdId, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                }
                return;
            }
            catch (Exception ex)
            {
                if (dlgProgress != null && dlgProgress.IsActive == true)
                {
                    dlgProgress.Close();
                }
                Env.ExceptionProcess(cmdId, ex);
            }
            finally
            {
                Env.FinallyProcess(ribbon);
            }
        }

        /// <summary>
        /// Jarフォルダのリプレース
        /// </summary>
        public void onActionBtnCopyJAR(Microsoft.Office.Core.IRibbonControl control)
        {
            string cmdId = "JARフォルダコピー";
            Workspace w = Env.w;
            try
            {
                Env.StartExcelProcess(cmdId, true);
                string toFolder ;

                System.Windows.Forms.FolderBrowserDialog dlgJarTarget = new System.Windows.Forms.FolderBrowserDialog();
                dlgJarTarget.Description = "コピー先のフォルダを選択してください。";
                // Cancelling the folder browser ends the command with nothing copied.
                if (dlgJarTarget.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    //コピー先にユーザが指定したフォルダ
                    toFolder = dlgJarTarget.SelectedPath;
                }
                else
                {
                    return;
                }

                Globals.ThisWorkbook.Application.StatusBar = "Copying JAR file";

                //mcFrame/Developmentフォルダ内のworkspace
                foreach (string id in Workspace.allProjIDs)
                {
                    // Each project ID with an existing jar folder has that folder copied to
                    // <target>\development\<id>\jar, which is created first when missing. For
                    // example, target D:\out and ID P1 give D:\out\development\P1\jar. IDs without
                    // a jar folder are skipped without a message.
                    DirectoryInfo directoryInfo = new DirectoryInfo(w.GetMCJarFolder(id));
                    if (directoryInfo.Exists)
                    {
                        DirectoryInfo toDirectoryInfo = new DirectoryInfo(Path.Combine(toFolder, "development\\"+ id + "\\jar"));
                        if (!toDirectoryInfo.Exists)
                        {
                            toDirectoryInfo.Create();
                        }
                        Tools.CopyDirectory(directoryInfo.FullName, toDirectoryInfo.FullName);

                    }
                }
                System.Windows.Forms.MessageBox.Show("MSG-010: 処理完了しました。", cmdId, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                return;
            }
            catch (Exception ex)
            {
                Env.ExceptionProcess(cmdId, ex);
            }
            finally
            {
                Env.FinallyProcess(ribbon);
            }
        }

        /// <summary>
        /// Eclipseプロジェクトのworkspace修正
        /// </summary>
        public void onActionBtnMoveEclipseWK(Microsoft.Office.Core.IRibbonControl control)
        {
            string cmdId = "Developmentフォルダ移動後、Eclipseのworkspace設定を書き換え";
            Workspace w = Env.w;
            try
            {
                // Env.CheckMCConfChange runs before any prompt and before Env.confWsFolder is read
                // below.
                Env.CheckMCConfChange();

                // Excel's Application.InputBox returns the Boolean False on Cancel, which the as
                // String cast turns into null. Cancel and an empty entry therefore both end the
                // command at the check below.
                string beforeDevelopmentPath = Globals.ThisWorkbook.Application.InputBox("実行前の確認：" 
                    + "\n ① Developmentフォルダを別途移動したこと。"
                    + "\n ② 設定シートのmcframeプロジェクトフォルダに移動後のフォルダを設定したこと。"
                    + "\n\n移動前のmcframeプロジェクトフォルダのパスを入力してください。"
                    + "\n例：C:\\mellelio\\prj_dev\\、C:\\mellelio\\prj_dev",
                    "Developmentフォルダ移動") as String;

                if (string.IsNullOrEmpty(beforeDevelopmentPath))
                {
                    return;
                }
                // Slashes are turned into backslashes and a trailing backslash is added. For
                // example, C:/mellelio/prj_dev becomes C:\mellelio\prj_dev\, so both spellings in
                // the prompt give the same search string.
                beforeDevelopmentPath = beforeDevelopmentPath.Replace("/","\\");
                if (!beforeDevelopmentPath.EndsWith("\\"))
                {
                    beforeDevelopmentPath = beforeDevelopmentPath + "\\";
                }

                //Excelブック配置フォルダ
                string afterDevelopmentPath =  w.folder;
                // The new path comes from Env.confWsFolder and is normalised like the old one, so
                // both strings handed to Eclipse_Tools have the same form, e.g. D:/new becomes
                // D:\new\.
                afterDevelopmentPath = Env.confWsFolder.Replace("/", "\\");
                if (!afterDevelopmentPath.EndsWith("\\"))
                {
                    afterDevelopmentPath = afterDevelopmentPath + "\\";
                }
                //例：C:\mellelio\prj_dev\Development\

                Eclipse_Tools ec = new Eclipse_Tools(beforeDevelopmentPath, afterDevelopmentPath);
                //Development下にEclipseフォルダがない場合
                if (System.IO.Directory.Exists(ec.fromEclipseDir) && !System.IO.Directory.Exists(ec.toEclipseDir))
                {
                    // The Eclipse folder is copied only when it exists under the old path and is
                    // missing under the new one, and only after the user confirms. If it already
                    // exists at the new path, no copy is made and that folder is rewritten as it
                    // is.
                    if (System.Windows.Forms.MessageBox.Show("MSG-002: " + string.Format("[{0}] ⇒ [{1}] \n へコピーします。\n\nコピー", ec.fromEclipseDir, ec.toEclipseDir) + "を進めますか ?"
                    + "\n※この処理は数分かかる場合があります。しばらくお待ちください。"
                        , cmdId, System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Cancel)
                    {
                        return;
                    }
                    ec.CopyEclipseFolderTo(true);
                }

                // The replacement covers three targets under the new Eclipse folder: the workspace
                // and configuration folders through Eclipse_Workspace_Chg_Src_Fld, and eclipse.ini
                // through Chg_Src_Fld. The confirmation lists them together with the old and new
                // paths.
                string workSpacePath = System.IO.Path.Combine(ec.toEclipseDir, "workspace");
                string configurationPath = System.IO.Path.Combine(ec.toEclipseDir, "configuration");
                string eclipseIni = System.IO.Path.Combine(ec.toEclipseDir, "eclipse.ini");
                if (System.Windows.Forms.MessageBox.Show("MSG-002: " 
                    + string.Format("以下のEclipse Workspaceフォルダの設定ファイルにおいて、[{0}] ⇒ [{1}] \n 文字列を置換します。"
                    + "\n\n[WorkSpace]{2}"
                    + "\n[configuration]{3}"
                    + "\n[eclipse.ini]{4}"
                    + "\n\n処理", beforeDevelopmentPath, afterDevelopmentPath, workSpacePath, configurationPath, eclipseIni) + "を進めますか ?", cmdId,
                    System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Cancel)
                {
                    return;
                }
                // Env.StartExcelProcess is called only after both confirmations, so the returns
                // above end without it while finally still calls Env.FinallyProcess. The folder
                // copy above has already run before this call.
                Env.StartExcelProcess(cmdId, true);

                ec.Eclipse_Workspace_Chg_Src_Fld(workSpacePath);

                ec.Eclipse_Workspace_Chg_Src_Fld(configurationPath);

                // eclipse.iniはBOMなしのUTF-8で書き込む
                Encoding _enc = new UTF8Encoding(false);
                ec.Chg_Src_Fld(eclipseIni, _enc, false);
                System.Windows.Forms.MessageBox.Show("MSG-010: 処理完了しました。", cmdId, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                Env.ExceptionProcess(cmdId, ex);
            }
            finally
            {
                Env.FinallyProcess(ribbon);
            }
        }
        /// <summary>
        /// スペリング変換
        /// </summary>
        /// <param name="control"></param>
        public void onActionBtnSpell(Microsoft.Office.Core.IRibbonControl control)
        {
            string cmdId = "スペリング変換";
            Workspace w = Env.w;
            try
            {
                Env.StartExcelProcess(cmdId, true);
                // The range starts as the current selection. In Selection mode it is replaced by a
                // range the user picks in an InputBox of type 8, which returns a Range, or False
                // on Cancel, so the cast gives null.
                Excel.Range rang = Globals.ThisWorkbook.Application.Selection as Microsoft.Office.Interop.Excel.Range;
                Globals.ThisWorkbook.Application.Cursor = Microsoft.Office.Interop.Excel.XlMousePointer.xlDefault;
                if (Env.transNmTyp == Env.TransNmTyp.Selection)
                {
                    Globals.ThisWorkbook.Application.Cursor = Microsoft.Office.Interop.Excel.XlMousePointer.xlDefault;
                    rang = Globals.ThisWorkbook.Application.InputBox("変換する範囲を選択してください。", "変換範囲選択", type: 8) as Excel.Range;
                }
                // Active and Selection modes convert cells and Clipboard mode converts text. For
                // any other transNmTyp value, nothing is converted.
                if ((Env.transNmTyp == Env.TransNmTyp.Active) || (Env.transNmTyp == Env.TransNmTyp.Selection))
                {
                    if (rang == null)
                    {
                        return;
                    }
                    Globals.ThisWorkbook.Application.Cursor = Microsoft.Office.Interop.Excel.XlMousePointer.xlWait;

                    // The loops below index the matrix from 1 through each GetLength, which fits
                    // the 1-based arrays Excel uses for Range.Value.
                    object[,] values2 = ExcelTools.GetMatrixVisible(rang);

                    // When GetMatrixVisible returns null, each visible cell is converted one by
                    // one. An empty visible cell stays empty.
                    if (values2 == null)
                    {
                        foreach (Excel.Range cell in rang.SpecialCells(Microsoft.Office.Interop.Excel.XlCellType.xlCellTypeVisible))
                        {
                            cell.Value = convertSpell(control, cell.Value?.ToString());
                        }
                    }
                    else
                    {
                        int rl = values2.GetLength(0);
                        int cm = values2.GetLength(1);
                        for (int i = 1; i <= rl; i++)
                        {
                            for (int j = 1; j <= cm; j++)
                            {
                                // Only non-null values that convertSpell actually changes are
                                // logged and replaced. The log gives positions within the matrix,
                                // not sheet addresses: i=2, j=3 is the second row and third column
                                // of the range.
                                if (values2[i, j] != null)
                                {
                                    string s = convertSpell(control, values2[i, j].ToString());
                                    if (s != values2[i, j].ToString())
                                    {
                                        Log.WriteLine(string.Format("[スペリング変換]行={0}, 列={1},[{2}]⇒[{3}]", i, j, values2[i, j].ToString(), s), Log.MessageType_LOG);
                                        values2[i, j] = s;
                                    }
                                }
                            }
                        }
                        // The whole matrix goes back in one Range.Value assignment instead of one
                        // write per cell.
                        rang.Value = values2;
                    }
                }
                if (Env.transNmTyp == Env.TransNmTyp.Clipboard)
                {
                    // Clipboard text is read before and after the prompt. If the second read is
                    // empty, the text that was already there is used. If both are empty, a warning
                    // is shown and the code still goes on to convert and place the result on the
                    // clipboard.
                    string copySrc = System.Windows.Forms.Clipboard.GetText();
                    Globals.ThisWorkbook.Application.Cursor = Microsoft.Office.Interop.Excel.XlMousePointer.xlDefault;
                    System.Windows.Forms.MessageBox.Show("MSG-013: 置換する内容を「Cltl-C」でコピーしてください。\nコピーした後に「OK」ボタンを押すと、置換の結果がクリップボードに出力され、「Ctrl-V」で貼り付けてください。", cmdId, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                    string clipValue = System.Windows.Forms.Clipboard.GetText();
                    if (String.IsNullOrEmpty(clipValue))
                    {
                        clipValue = copySrc;
                    }
                    if (String.IsNullOrEmpty(clipValue))
                    {
                        System.Windows.Forms.MessageBox.Show("MSG-014: クリップボードに置換する内容がないでした。", cmdId, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    }
                    Globals.ThisWorkbook.Application.Cursor = Microsoft.Office.Interop.Excel.XlMousePointer.xlWait;
                    // The second argument true keeps the converted text on the clipboard after the
                    // application exits.
                    System.Windows.Forms.Clipboard.SetDataObject(convertSpell(control, clipValue), true);
                    System.Windows.Forms.MessageBox.Show("MSG-018: クリップボードにコピーしました。", cmdId, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                }
                return;
            }
            catch (Exception ex)
            {
                Env.ExceptionProcess(cmdId, ex);
            }
            finally
            {
                Env.FinallyProcess(ribbon);
            }
        }
        /// <summary>
        /// クリップボード画像保存
        /// </summary>
        /// <param name="control"></param>
        public void onActionBtnbtnClipBoardSaveImg(Microsoft.Office.Core.IRibbonControl control)
        {
            string cmdId = "クリップボード画像保存";
            Workspace w = Env.w;
            try
            {
                Env.StartExcelProcess(cmdId, true);
                // Clipboard.GetImage returns null when the clipboard holds no image, which ends
                // the command with MSG-130.
                Image cimg = System.Windows.Forms.Clipboard.GetImage();
                if (cimg is null)
                {
                    System.Windows.Forms.MessageBox.Show("MSG-130: クリップボードに画像コピーされていません。", cmdId, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    return;
                }

                System.Windows.Forms.SaveFileDialog sfDlg = new System.Windows.Forms.SaveFileDialog();
                sfDlg.RestoreDirectory = true;
                // Cancelling the save dialog falls through to the return with nothing written.
                sfDlg.FileName = "Img.webp";
                sfDlg.Filter = "画像ファイル(*.jpeg,*.webp)|*.jpeg;*.webp";
                if (sfDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {

                    // EndsWith here is case-sensitive, so only a lowercase .jpeg name is saved as
                    // JPEG. Every other name, including .webp and .JPEG, takes the branch below.
                    if (sfDlg.FileName.EndsWith(".jpeg"))
                    {
                        cimg.Save(sfDlg.FileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                    }
                    else
                    {
                        // This branch builds an ImageFormat from a fixed GUID and passes it to
                        // Image.Save for whatever file name was chosen.
                        System.Drawing.Imaging.ImageFormat fmt = new System.Drawing.Imaging.ImageFormat(Guid.Parse("{B96B3CB7-0728-11D3-9D7B-0000F81EF32E}"));
                        cimg.Save(sfDlg.FileName, fmt);
                    }

                }
                return;
            }
            catch (Exception ex)
            {
                Env.ExceptionProcess(cmdId, ex);
            }
            finally
            {
                Env.FinallyProcess(ribbon);
            }
        }

        public void onActionBtnMakeLineForPrint(Microsoft.Office.Core.IRibbonControl control)
        {
            string cmdId = "印刷時の罫線抜け対応";
            Workspace w = Env.w;
            try
            {
                Env.StartExcelProcess(cmdId, true);
                Globals.ThisWorkbook.Application.Cursor = Microsoft.Office.Interop.Excel.XlMousePointer.xlDefault;
                // The picked cell only identifies a workbook. Its worksheet's Parent is taken as
                // the Workbook, and every sheet in it is processed, not just the selected one.
                // Cancel yields a non-Range, null after the cast, and ends the command.
                Excel.Range m_selectedRange = Globals.ThisWorkbook.Application.InputBox(
                    "対象のExcelファイルを開き、任意のセルを選択してください。", "Excel選択", type: 8) as Excel.Range;
                if (m_selectedRange == null)
                {
                    return;
                }
                // Screen updating is switched off and the wait cursor shown before the
                // cell-by-cell loop, which makes one COM call after another.
                Globals.ThisWorkbook.Application.ScreenUpdating = false;
                Globals.ThisWorkbook.Application.Cursor = XlMousePointer.xlWait;

                int currRow, currCol;
                foreach (Microsoft.Office.Interop.Excel.Worksheet worksheet in (m_selectedRange.Worksheet.Parent as Microsoft.Office.Interop.Excel.Workbook).Worksheets)
                {
                    //worksheetにて処理開始
                    Excel.Range u_range = Globals.ThisWorkbook.Application.Selection as Microsoft.Office.Interop.Excel.Range;
                    // Each sheet's area is its print area when one is set, otherwise its
                    // UsedRange.
                    if (string.IsNullOrEmpty(worksheet.PageSetup.PrintArea))
                    {
                        u_range = worksheet.UsedRange;

                    }
                    else
                    {
                        u_range = worksheet.Range[worksheet.PageSetup.PrintArea];
                    }
                    // Counts are taken once per sheet, and Cells[row, col] is relative to the
                    // area's top-left corner. An area of 100 rows by 20 columns means 2,000 cells
                    // and 8,000 border property calls: two reads and two writes per cell.
                    int rcnt = u_range.Rows.Count;
                    int ccnt = u_range.Columns.Count;
                     for (currRow = 1; currRow <= rcnt; currRow++)
                    {
                        for (currCol = 1; currCol <= ccnt; currCol++)
                        {
                            Excel.Range currCell = u_range.Cells[currRow, currCol] as Excel.Range;

                            // Each cell's top and bottom border LineStyle is read and assigned
                            // back with the same value. Left and right borders are not touched.
                            currCell.Borders[XlBordersIndex.xlEdgeTop].LineStyle = currCell.Borders[XlBordersIndex.xlEdgeTop].LineStyle;
                            currCell.Borders[XlBordersIndex.xlEdgeBottom].LineStyle = currCell.Borders[XlBordersIndex.xlEdgeBottom].LineStyle;
                        }
                    }
                }
                System.Windows.Forms.MessageBox.Show("MSG-010: 処理完了しました。", cmdId, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);

            }
            catch (Exception ex)
            {
                Env.ExceptionProcess(cmdId, ex);
            }
            finally
            {
                Env.FinallyProcess(ribbon);
            }


        }


    }
}
