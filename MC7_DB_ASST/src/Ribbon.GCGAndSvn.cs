/*
 * Ribbon button handlers and helpers for a code generator driven by Excel design sheets, and for
 * Subversion log export. The source-type switch, the generator tree dialog and the SVN dialog keep
 * their view models and windows in fields of the partial class, so settings and callbacks are
 * built once and reused. When a type switch changes the setting, the cached tree model is dropped,
 * and the next generator open rebuilds it. Most handlers pass errors to Env.ExceptionProcess and
 * call Env.FinallyProcess(ribbon) in finally. Smaller helpers open read-only worksheets, test row
 * visibility, read embedded resources and write nested panel blocks into an Excel table.
 */
namespace MC7_DB_ASST
{
    using Microsoft.Office.Core;
    using Microsoft.Office.Interop.Excel;
    using Microsoft.Win32;
    using Newtonsoft.Json;
    using BELTETO.MelleLio.DB;
    using BELTETO.TALNORIO.AIAPI;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Security;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security.Policy;
    using System.Security.Principal;
    using System.Text;
    using System.Web;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms;
    using System.Windows.Input;

    public partial class Ribbon : IRibbonExtensibility
    {
        /// <summary>
        /// Derives from AxHost only to reach its protected static picture conversion; the private
        /// constructor keeps instances from being created.
        /// </summary>
        public class IconConverter : AxHost
        {
            // コンストラクタは何もしない
            private IconConverter()
                : base(string.Empty)
            {
            }

            /// <summary>
            /// Converts a System.Drawing.Image into the OLE IPictureDisp form that Office COM
            /// interfaces take for images.
            /// </summary>
            public static stdole.IPictureDisp GetIPictureDispFromImage(System.Drawing.Image image)
            {
                return (stdole.IPictureDisp)GetIPictureDispFromPicture(image);
            }
        }


        /// <summary>
        /// Creates the shared xlApp on first use, opens the workbook read-only through ExcelTools,
        /// passes it to checkXlApp, then returns the named sheet. The caller must close the
        /// workbook, as OnGenCode does through sht.Parent.
        /// </summary>
        private Worksheet GetWorkSheet(string xlsFNm, string sheetNm)
        {
            if (xlApp == null)
            {
                xlApp = new Microsoft.Office.Interop.Excel.Application();
            }
            Workbook oWorkbook = ExcelTools.GetWorkBook(xlApp, xlsFNm, readonlyFlg: true);

            checkXlApp(oWorkbook);

            return ExcelTools.GetWorkSheet(oWorkbook, sheetNm);
        }


        /// <summary>
        /// Lists the subfolders of the template base directory whose names end in "CodeTemplate",
        /// lets the user pick one, and stores the name without that suffix as the source type. For
        /// example, picking "GCodeTemplate" yields the type "G".
        /// </summary>
        public void onActionBtnChgSrcGCGType(IRibbonControl control)
        {
            string funNm = "ソース種類切替";
            try
            {
                // The chooser model is created once, so its base directory stays fixed at the
                // value read on the first click.
                if (dlgChooseGCGModel == null)
                {
                    dlgChooseGCGModel = new DialogChooseGCGModel();
                    dlgChooseGCGModel.baseDi = GCG_Tools.GetCodeTemplateDir(null);
                }
                string suffix = "CodeTemplate";
                DirectoryInfo[] di = dlgChooseGCGModel.baseDi.GetDirectories("*" + suffix, SearchOption.TopDirectoryOnly);
                // The list is cleared and refilled on every click, so template folders added since
                // the last click appear.
                dlgChooseGCGModel.lstGCGSrcTyp.Clear();
                foreach (var d in di)
                {
                    dlgChooseGCGModel.lstGCGSrcTyp.Add(d.Name);
                }

                // The stored type has no suffix, so the suffix is added back to match an entry in
                // the folder-name list.
                dlgChooseGCGModel.GCGSrcTyp = Env.confSrcGCGType + suffix;
                DialogChooseGCG dlg = new DialogChooseGCG();
                dlg.DataContext = dlgChooseGCGModel;

                // Setting the owner to Excel's main window keeps the WPF dialog modal over Excel
                // instead of floating apart from it.
                IntPtr hProcessHandle = Process.GetCurrentProcess().MainWindowHandle;
                System.Windows.Interop.WindowInteropHelper winHelper = new System.Windows.Interop.WindowInteropHelper(dlg);
                winHelper.Owner = hProcessHandle;

                // A cancelled dialog returns at this point; the finally block still runs
                // FinallyProcess.
                Env.PauseProcess();
                if (dlg.ShowDialog() == false)
                {
                    return;
                }
                Env.RestartProcess();

                string selectedGCGSrcTyp = null;
                if (dlgChooseGCGModel.GCGSrcTyp == null)
                {
                    return;
                }
                // Removes the suffix length from the end: "GCodeTemplate" is 13 characters, the
                // suffix is 12, so one character, "G", is kept.
                selectedGCGSrcTyp = dlgChooseGCGModel.GCGSrcTyp.Substring(0, dlgChooseGCGModel.GCGSrcTyp.Length - suffix.Length);
                // When CheckSettingChange reports a change, the cached tree model is discarded, so
                // the next generator open rebuilds it for the new type.
                if (Env.CheckSettingChange(new Dictionary<String, String>
                {
                    { "confSrcGCGType", selectedGCGSrcTyp }
                }))
                {
                    dialogGCGTreeModel = null;
                }
            }
            catch (Exception exc)
            {
                Env.ExceptionProcess(funNm, exc);
            }
            finally
            {
                Env.FinallyProcess(ribbon);
            }
        }

        /// <summary>
        /// Opens the modeless generator tree window, or brings it to the front if it is already
        /// open. The model and its three callbacks are built once and cached. Templates and form
        /// definitions are reloaded each time a new window is made.
        /// </summary>
        public void OnActionBtnGGenCodeDialog(IRibbonControl control)
        {
            string funNm = "汎用設計定義書標準化ソース生成ツール";
            try
            {
                Env.StartExcelProcess(funNm);
                Workspace w = Env.w;
                // Reusing the loaded window avoids a second tree window bound to the same model.
                if (dlgGCGTree != null && dlgGCGTree.IsLoaded)
                {
                    dlgGCGTree.Activate();
                    return;
                }
                if (dialogGCGTreeModel == null)
                {
                    dialogGCGTreeModel = new DialogGCGTreeModel();
                    dialogGCGTreeModel.funNm = funNm;
                    // With no configured type, the model falls back to "G".
                    dialogGCGTreeModel.srcGCGType = StringTools.Coalesce(Env.confSrcGCGType, "G");
                    // Prepares the generation directory for this type from its template directory
                    // before any template is loaded.
                    GCG_Tools.CreateCodeGenDirMlinkJ(GCG_Tools.GetCodeTemplateDir(dialogGCGTreeModel.srcGCGType), GCG_Tools.GetCodeGenDir(dialogGCGTreeModel.srcGCGType));
                    // AI search is turned on only when a non-empty AIAPI root URI is configured;
                    // otherwise the flag keeps its default.
                    if (string.IsNullOrEmpty(Env.GetConfAiapiRootUri()) == false)    // AI検索有効フラグ
                    { dialogGCGTreeModel.SrchAiFlg_Enabled = true; }
                    // Search-key history is kept per source type, so switching types shows a
                    // different history.
                    dialogGCGTreeModel.srchKeyDialogInputToolModel.lstVal = Env.GetLstHistoryGCGSrchKey_Value(dialogGCGTreeModel.srcGCGType);
                    dialogGCGTreeModel.InitLstObject();
                    // Called when the user picks a design sheet. SelectExcelSheet may replace the
                    // title through ref. A non-empty title becomes a search parameter that is set
                    // as the current object and returned; otherwise null is returned and the
                    // current object stays as it was.
                    dialogGCGTreeModel.OnChooseObject = () =>
                    {
                        var title = dialogGCGTreeModel.SelectedObjectTitle;
                        string keyFullName = SelectExcelSheet(ref title);
                        GCG_Xls_Rpt.SrchParam selectedParam = null;
                        if (string.IsNullOrEmpty(title) == false)
                        {
                            selectedParam = new GCG_Xls_Rpt.SrchParam();
                            selectedParam.excelFullFileNm = keyFullName;
                            selectedParam.selectedSheetNm = title;
                            dialogGCGTreeModel.SetCurrentObject(selectedParam);
                            dlgGCGTree.Activate();
                        }
                        return selectedParam;
                    };
                    // Recomputes template fitness for the selected form type by collecting the
                    // template leaves under each tree item of that type. An empty form type resets
                    // fitness to an empty list.
                    dialogGCGTreeModel.OnChangeRpfDef = () =>
                    {
                        Worksheet sht = Env.ActiveSheet;
                        if (String.IsNullOrEmpty(dialogGCGTreeModel.SelectedFormType))
                        {
                            dialogGCGTreeModel.SetFitness(new List<GCodeTemplate>(), null);
                            return;
                        }
                        var hitLeafs = new List<GCodeTemplate>();
                        foreach (var n in dialogGCGTreeModel.GetDialogGCGTreeItem(dialogGCGTreeModel.SelectedFormType))
                        {
                            hitLeafs.AddRange(DialogGCGTreeItem.GetTmpltLst(n.GetAllLeafLst()));
                        }
                        dialogGCGTreeModel.SetFitness(hitLeafs, null);
                    };
                    // Generates code for the selected tree items. Only the first item is checked
                    // for a template; if it has none, nothing happens. Templates that the
                    // selection refers to are then added from the full template list.
                    dialogGCGTreeModel.OnGenCode = (lstTreeItm) =>
                    {
                        if (lstTreeItm.Count > 0)
                        {
                            var treeItem = lstTreeItm[0];
                            if (treeItem.CodeTmplt == null)
                            {
                                return;
                            }
                            var hitLeafs = new List<GCodeTemplate>();
                            foreach (var n in lstTreeItm)
                            {
                                hitLeafs.Add(n.CodeTmplt);
                            }
                            hitLeafs = GCodeTemplate.AddRefTemplt(dialogGCGTreeModel.lstCdTemplateAll, hitLeafs);
                            // Templates that need a design object can only run with both a design
                            // sheet and a leaf definition chosen; otherwise MSG-102 names the
                            // missing one.
                            if (GCodeTemplate.isObjectRequired(hitLeafs))
                            {
                                if (string.IsNullOrEmpty(dialogGCGTreeModel.SelectedObjectTitle))
                                {
                                    Env.ShowErr(string.Format("MSG-102: {0}を設定してください。", "実装設計書"), null, funNm);
                                    return;
                                }
                                if (string.IsNullOrEmpty(dialogGCGTreeModel.SelectedFormType))
                                {
                                    Env.ShowErr(string.Format("MSG-102: {0}を設定してください。", "Leaf定義(GCG_Leaf_Def)"), null, funNm);
                                    return;
                                }
                            }
                            // The wait cursor is reset in the finally block, even when generation
                            // throws.
                            Globals.ThisWorkbook.Application.Cursor = XlMousePointer.xlWait;
                            Worksheet sht = null;
                            try
                            {
                                GCG_Xls_Rpt.SrchParam selectedParam = null;
                                Dictionary<String, object> values = new Dictionary<string, object>();
                                // With a sheet chosen, its leaf definitions are read for the form
                                // type, the stored parameter gets Key1 set to that type, and the
                                // sheet is parsed into a values dictionary. Without a sheet,
                                // values stays empty and selectedParam stays null.
                                if (string.IsNullOrEmpty(dialogGCGTreeModel.SelectedObjectTitle) == false)
                                {
                                    List<GCG_Xls_Leaf_Def> lstLeaf = GCG_Tools.ReadLeafDefJSON(GCG_Tools.GetLeafDefJSONFile(dialogGCGTreeModel.srcGCGType, dialogGCGTreeModel.SelectedFormType));
                                    selectedParam = dialogGCGTreeModel.dictSrchParam[dialogGCGTreeModel.SelectedObjectTitle] as GCG_Xls_Rpt.SrchParam;
                                    selectedParam.Key1 = dialogGCGTreeModel.SelectedFormType;
                                    dialogGCGTreeModel.SetCurrentObject(selectedParam);
                                    sht = GetWorkSheet(selectedParam.excelFullFileNm, selectedParam.selectedSheetNm);
                                    values = new GCGXlsxSheet(w).Parse(sht, lstLeaf);
                                    // The workbook is closed as soon as parsing ends, and sht is
                                    // nulled, so the finally block does not close it a second
                                    // time.
                                    ExcelTools.Close(sht.Parent as Workbook);
                                    sht = null;
                                }
                                // A null or empty match result stops generation with MSG-114
                                // before any code is generated.
                                var hitForms = GCG_Xls_Rpt.Srch(selectedParam, hitLeafs);

                                if (hitForms == null || hitForms.Count == 0)
                                {
                                    Env.ShowErr("MSG-114:選択の実装設計書に対応するテンプレートがありません。実装設計書種類を確認してください。", null, funNm);
                                    return;
                                }
                                // A progress window and status reporting are set up only for more
                                // than one template; a single template runs without them.
                                if (hitLeafs.Count > 1)
                                {
                                    dlgProgress = new DialogProgress();
                                    DialogProgressViewModel viewModel = (DialogProgressViewModel)dlgProgress.DataContext;
                                    dlgProgress.Show();
                                    viewModel.totalCount = hitLeafs.Count;
                                    w.warnings = new List<string>();
                                    w.ShowStatusAction = ShowStatusBar;
                                }
                                Worksheet sht2 = Env.ActiveSheet;
                                GCG_Xls_Rpt g = new GCG_Xls_Rpt(w);
                                g.CodeGen(dialogGCGTreeModel.srcGCGType, selectedParam, values, hitLeafs);
                                // Closes the progress window only when one exists and is enabled.
                                if (dlgProgress != null && dlgProgress.IsEnabled)
                                {
                                    dlgProgress.Close();
                                }
                                // Reference counts are updated only after CodeGen returns without
                                // throwing.
                                if (hitForms != null && hitForms.Count > 0)
                                {
                                    dialogGCGTreeModel.SetReferenceCount(hitForms);
                                }
                            }
                            catch (Exception exc)
                            {
                                Env.ExceptionProcess(funNm, exc);
                            }
                            finally
                            {
                                Globals.ThisWorkbook.Application.Cursor = XlMousePointer.xlDefault;
                                // sht is still set only when an exception struck between opening
                                // and closing the workbook, so this closes it on the error path.
                                if (sht != null)
                                {
                                    ExcelTools.Close(sht.Parent as Workbook);
                                }
                            }
                        }
                    };
                }

                // The tree root is built for the workspace's MC version number and loads every
                // template of the current source type.
                DialogGCGTreeRoot dialogGCGTreeRoot = new DialogGCGTreeRoot(MCVerTools.GetVerNum(Env.w.MCVer, true));
                dialogGCGTreeRoot.LoadTmpltAll(dialogGCGTreeModel.srcGCGType);

                // A blank definition is put at the head of the form-type list. When no form type
                // is selected yet, the first definition read from JSON becomes the selection.
                List<GCG_Xls_Rpt_Def> formDef = GCG_Tools.ReadFormDefJSON(dialogGCGTreeModel.srcGCGType);
                dialogGCGTreeModel.lstRptDef.Clear();
                if (formDef != null)
                {
                    dialogGCGTreeModel.lstRptDef.Add(new GCG_Xls_Rpt_Def());
                    dialogGCGTreeModel.lstRptDef.AddRange(formDef);
                    if (string.IsNullOrEmpty(dialogGCGTreeModel.SelectedFormType) && formDef.Count > 0)
                    {
                        dialogGCGTreeModel.SelectedFormType = formDef[0].formType;
                    }
                }

                // The model takes the fresh template list and tree, restores reference counts from
                // history and starts with empty fitness before the window binds to it.
                dialogGCGTreeModel.lstCdTemplateAll = dialogGCGTreeRoot.lstCdTemplateAll;
                dialogGCGTreeModel.TreeItems = dialogGCGTreeRoot.rootNode.Children;
                dialogGCGTreeModel.InitGCGRefCountByHistory();
                dialogGCGTreeModel.SetFitness(new List<GCodeTemplate>(), null);
                // Show is modeless, so this method returns while the window stays open; the
                // callbacks above run later from the window.
                dlgGCGTree = new DialogGCGTree();
                dlgGCGTree.Init(dialogGCGTreeModel);
                dlgGCGTree.ShowActivated = true;
                dlgGCGTree.ShowInTaskbar = true;
                dlgGCGTree.Show();
            }
            catch (Exception exc)
            {
                Env.ExceptionProcess(funNm, exc);
            }
            finally
            {
                Env.FinallyProcess(ribbon);
            }
        }

        /// <summary>
        /// Workbooks.Add with a file path creates a new workbook based on CodeTemplate.xlsm in the
        /// add-in's base directory, so the file itself is not opened for editing.
        /// </summary>
        public void onActionBtnOpenCdTemplate(IRibbonControl control)
        {
            string funNm = "コードテンプレート開き";
            try
            {
                var tmplt = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CodeTemplate.xlsm");
                Globals.ThisWorkbook.Application.Workbooks.Add(tmplt);
            }
            catch (Exception exc)
            {
                Env.ExceptionProcess(funNm, exc);
            }
            finally
            {
                Env.FinallyProcess(ribbon);
            }
        }


        /// <summary>
        /// Shows the SVN log and export options dialog. Its model is cached with initial values
        /// from configuration and with two callbacks. The log callback fills lstLog, and the export
        /// callback needs it.
        /// </summary>
        public void onActionBtnRunSVNCmd(IRibbonControl control)
        {
            string funNm = "SVNログ確認";
            try
            {
                Env.StartProcess(funNm);
                Workspace w = Env.w;

                if (dlgSvnLogExportOptionsViewModel == null)
                {
                    dlgSvnLogExportOptionsViewModel = new DialogSvnLogExportOptionsViewModel();
                    dlgSvnLogExportOptionsViewModel.Url = Env.confSvnRootUrl;
                    dlgSvnLogExportOptionsViewModel.Folder = Env.confSvnFolder;
                    dlgSvnLogExportOptionsViewModel.SearchString = Env.confSvnSearchString;
                    dlgSvnLogExportOptionsViewModel.SaveFolder = Env.confSvnSaveFolder;
                    var oSvnTools = new SvnTools(null);
                    // Saves the four dialog fields through CheckSettingChange, runs svn log for
                    // the search string, updates counts on the result and writes one CSV row per
                    // changed path.
                    dlgSvnLogExportOptionsViewModel.OnRunSvnLog = () =>
                    {
                        Env.CheckSettingChange(new Dictionary<string, string> {
                            { "confSvnRootUrl", dlgSvnLogExportOptionsViewModel.Url },
                            { "confSvnFolder", dlgSvnLogExportOptionsViewModel.Folder },
                            { "confSvnSearchString", dlgSvnLogExportOptionsViewModel.SearchString },
                            { "confSvnSaveFolder", dlgSvnLogExportOptionsViewModel.SaveFolder }
                        });
                        oSvnTools.Url = dlgSvnLogExportOptionsViewModel.Url;
                        oSvnTools.Folder = dlgSvnLogExportOptionsViewModel.Folder;
                        dlgSvnLogExportOptionsViewModel.lstLog = oSvnTools.RunSvnLog(dlgSvnLogExportOptionsViewModel.SearchString);
                        oSvnTools.SetRngUpdCnt(dlgSvnLogExportOptionsViewModel.lstLog);
                        bool apendFlg = dlgSvnLogExportOptionsViewModel.AppendFlg;
                        // With no save folder, the bare file name is used, which resolves against
                        // the process's current directory.
                        string saveFileNm = "svn_log.csv";
                        string saveFolder = dlgSvnLogExportOptionsViewModel.SaveFolder;
                        if (!string.IsNullOrEmpty(saveFolder))
                        {
                            if (!saveFolder.EndsWith("\\"))
                            {
                                saveFolder += "\\";
                            }
                            saveFileNm = Path.Combine(saveFolder, saveFileNm);
                        }

                        // A missing file forces overwrite mode, so a new file always starts with
                        // the header row. Appending to an existing file skips the header.
                        FileInfo oSavefileInfo = new FileInfo(saveFileNm);
                        if (!oSavefileInfo.Exists)
                        {
                            if (!oSavefileInfo.Directory.Exists)
                            {
                                oSavefileInfo.Directory.Create();
                            }
                            apendFlg = false;
                        }

                        // The CSV is written in Shift_JIS, with every field double-quoted by
                        // StringTools.DoubleQuote.
                        using (StreamWriter csvStream = new StreamWriter(saveFileNm, apendFlg, Encoding.GetEncoding("Shift_JIS")))
                        {
                            if (apendFlg == false)
                            {
                                csvStream.WriteLine(String.Join(",", StringTools.DoubleQuote(SvnTools.GetLstTtl())));
                            }
                            // cnt counts path rows, not log entries: two entries with three
                            // changed paths each give six rows. When cnt is zero, the file still
                            // keeps any header row written.
                            int cnt = 0;
                            foreach (var log in dlgSvnLogExportOptionsViewModel.lstLog)
                            {
                                foreach (var p in log.lstPath)
                                {
                                    cnt++;
                                    csvStream.WriteLine(String.Join(",", StringTools.DoubleQuote(SvnTools.GetLstStr(dlgSvnLogExportOptionsViewModel.SearchString, log, p))));
                                }
                            }
                            csvStream.Flush();
                            if (cnt == 0)
                            {
                                System.Windows.Forms.MessageBox.Show(string.Format("MSG-101: {0}が見つかりません。", "SVN更新履歴"), funNm, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            else
                            {
                                // The message shows the full path of the written file, taken from
                                // the underlying FileStream.
                                string saveResult = "出力結果が" + (csvStream.BaseStream as FileStream).Name + "を保存しました。\nALT を押しながらExcelアプリボタンを押すと、Excelを別インスタンスで実行します。";
                                System.Windows.Forms.MessageBox.Show("MSG-010: 処理完了しました。" + saveResult, funNm, MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                            csvStream.Close();
                        }
                    };
                    // Exports the files of each log entry into a folder under the save folder. A
                    // log run must have filled lstLog first; otherwise a message is shown and
                    // nothing is exported.
                    dlgSvnLogExportOptionsViewModel.OnRunSvnExport = () =>
                    {
                        string exportFunNm = "SVNログエクスポート";
                        try
                        {
                            string saveFolder = dlgSvnLogExportOptionsViewModel.SaveFolder;
                            if (!saveFolder.EndsWith("\\"))
                            {
                                saveFolder += "\\";
                            }
                            if (dlgSvnLogExportOptionsViewModel.lstLog == null)
                            {
                                System.Windows.Forms.MessageBox.Show("ログCSVを出力した後に、エクスポートしてください。", funNm, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                return;
                            }
                            // A progress window is shown only when there is at least one log
                            // entry.
                            if (dlgSvnLogExportOptionsViewModel.lstLog.Count > 0)
                            {
                                dlgProgress = new DialogProgress();
                                DialogProgressViewModel viewModel = (DialogProgressViewModel)dlgProgress.DataContext;
                                dlgProgress.Show();
                                viewModel.totalCount = dlgSvnLogExportOptionsViewModel.lstLog.Count;
                                w.warnings = new List<string>();
                                w.ShowStatusAction = ShowStatusBar;
                            }
                            // Taken once before the loop, so every entry shares one folder when
                            // neither naming flag is set.
                            string exportTime = DateTime.Now.ToString("yyyyMMddHHmm");
                            foreach (var lEntry in dlgSvnLogExportOptionsViewModel.lstLog)
                            {
                                w.ShowStatus("[" + lEntry.Revision + "]出力中 ...");
                                // The folder name depends on the two flags. With both set, search
                                // string "ABC" and revision "123" give "yyyyMMdd_ABC_r123". With
                                // only the key flag, all entries share "yyyyMMdd_ABC". With only
                                // the per-revision flag, the name is "yyyyMMdd_r123". With neither
                                // flag, the shared export time is used.
                                var dirNm = lEntry.Revision;
                                if (dlgSvnLogExportOptionsViewModel.KeyFldNmFlg)
                                {
                                    if (dlgSvnLogExportOptionsViewModel.OutputByRevFlg)
                                    {
                                        dirNm = DateTime.Today.ToString("yyyyMMdd") + "_" + dlgSvnLogExportOptionsViewModel.SearchString + "_r" + lEntry.Revision;
                                    }
                                    else
                                    {
                                        dirNm = DateTime.Today.ToString("yyyyMMdd") + "_" + dlgSvnLogExportOptionsViewModel.SearchString;
                                    }
                                }
                                else
                                {
                                    if (dlgSvnLogExportOptionsViewModel.OutputByRevFlg)
                                        dirNm = DateTime.Today.ToString("yyyyMMdd") + "_r" + lEntry.Revision;
                                    else
                                        dirNm = exportTime;
                                }
                                // The cleanup flag passed to RunSvnExport is true unless output
                                // goes to per-revision folders.
                                bool cleanupFlg = true;
                                if (dlgSvnLogExportOptionsViewModel.OutputByRevFlg)
                                {
                                    cleanupFlg = false;
                                }
                                oSvnTools.RunSvnExport(lEntry.lstPath, new DirectoryInfo(saveFolder + dirNm), cleanupFlg);
                            }
                            if (dlgProgress != null && dlgProgress.IsEnabled)
                            {
                                dlgProgress.Close();
                            }
                            System.Windows.Forms.MessageBox.Show("MSG-010: 処理完了しました。", funNm, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        catch (Exception exc)
                        {
                            // On error, the progress window is closed only when it is active,
                            // before the error is reported under the export name.
                            if (dlgProgress != null && dlgProgress.IsActive) dlgProgress.Close();
                            Env.ExceptionProcess(exportFunNm, exc);
                        }
                    };
                }
                // A new dialog is created on each click but bound to the cached model, so earlier
                // inputs and lstLog carry over.
                DialogSvnLogExportOptions dlg = new DialogSvnLogExportOptions();
                dlg.DataContext = dlgSvnLogExportOptionsViewModel;

                IntPtr hProcessHandle = Process.GetCurrentProcess().MainWindowHandle;
                System.Windows.Interop.WindowInteropHelper winHelper = new System.Windows.Interop.WindowInteropHelper(dlg);
                winHelper.Owner = hProcessHandle;

                Env.PauseProcess();
                if (dlg.ShowDialog() == false)
                {
                    return;
                }
                Env.RestartProcess();
            }
            catch (Exception exc)
            {
                Env.ExceptionProcess(funNm, exc);
            }
            finally
            {
                Env.FinallyProcess(ribbon);
            }
        }

        /// <summary>
        /// Opens a new modeless SVN connection window on each click and keeps only the latest one
        /// in winSvnSyn.
        /// </summary>
        public void onActionBtnChgSVNId(IRibbonControl control)
        {
            string funNm = "SVN接続切替";
            try
            {
                winSvnSyn = new SvnSyn_Window();
                winSvnSyn.Show();
            }
            catch (Exception exc)
            {
                Env.ExceptionProcess(funNm, exc);
            }
            finally
            {
                Env.FinallyProcess(ribbon);
            }
        }

        /// <summary>
        /// In Excel, SpecialCells throws when no cell matches, so a fully hidden row ends in the
        /// catch and returns false. A row with any visible cell returns true.
        /// </summary>
        protected bool IsVisableRow(ListRow l)
        {
            try
            {
                l.Range.SpecialCells(XlCellType.xlCellTypeVisible);
            }
            catch
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Compares the name with each manifest resource name, ignoring case. The first match is
        /// read whole as text, and null is returned when nothing matches.
        /// </summary>
        private static string GetResourceText(string resourceName)
        {
            var asm = Assembly.GetExecutingAssembly();
            var resourceNames = asm.GetManifestResourceNames();
            for (int i = 0; i < resourceNames.Length; ++i)
            {
                if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (StreamReader resourceReader = new StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (resourceReader != null)
                        {
                            return resourceReader.ReadToEnd();
                        }
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Copies the configured DB server, user name and password into the SQL*Plus dialog model
        /// and clears its encoding.
        /// </summary>
        private void FillDialogOpenSQLPlusModel()
        {
            dialogOpenSQLPlusModel.DBServer = Env.confDBServer;
            dialogOpenSQLPlusModel.DBUserNm = Env.confDBUserNm;
            dialogOpenSQLPlusModel.DBPwd = Env.confDBPwd;
            dialogOpenSQLPlusModel.Encode = string.Empty;
        }

        #region メイン処理

        /// <summary>
        /// Writes each block of lstBlk_Display as a table row, then recurses into its children,
        /// found by name in lstBlk. The current block becomes the next call's parent and pBlk
        /// becomes the grandparent. Both counters are passed by ref, so numbering and row position
        /// run on through the recursion.
        /// </summary>
        private void WritePanelBlkRows(ListObject tbl, List<PanelSpecBlkInfo> lstBlk, PanelSpecBlkInfo pBlk, PanelSpecBlkInfo gpBlk, List<PanelSpecBlkInfo> lstBlk_Display, ref int lineCnt, ref int blkCnt
        )
        {
            foreach (PanelSpecBlkInfo blk in lstBlk_Display)
            {
                ListRow addedLride = tbl.ListRows.AddEx(lineCnt + 1);
                // Column 1 holds a running block number such as "*3", and column 2 holds the
                // nesting level.
                addedLride.Range[1] = $@"*{blkCnt + 1}";
                // Two spaces of indent per level beyond the first, so level 3 gets four spaces. A
                // level below 1 would give a negative count, which the string constructor rejects.
                string lvlStr = new string(' ', (blk.pstn_level - 1) * 2);

                // The block name is shown, or its label when the name is empty. Column 4 joins
                // number and label as "no:lbl" when a label exists.
                addedLride.Range[3] = lvlStr + StringTools.Coalesce(blk.nm, blk.lbl);
                if (string.IsNullOrEmpty(blk.lbl))
                { addedLride.Range[4] = blk.no; }
                else
                { addedLride.Range[4] = $"{blk.no}:{blk.lbl}"; }
                addedLride.Range[5] = blk.dTyp;
                addedLride.Range[6] = blk.pTyp;
                addedLride.Range[2] = blk.pstn_level;
                // A block directly under a TAB has no position to set and takes its remark from
                // the parent's position. Under a TAB grandparent, or for a nested block, a
                // position that does not end in "+" marks FlowLayout. The nested-block branch
                // reads pBlk, so any block above level 1 needs a parent passed in.
                if (pBlk != null && string.Equals(pBlk.pTyp, "TAB", StringComparison.OrdinalIgnoreCase))
                {
                    addedLride.Range[7] = blk.pstn + "（設定不要）";
                    addedLride.Range[8] = getPstnRmk(pBlk.pstn) + "（TAB直下Panel）";
                }
                else if (gpBlk != null && string.Equals(gpBlk.pTyp, "TAB", StringComparison.OrdinalIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(gpBlk.pstn) && !gpBlk.pstn.EndsWith("+"))
                    {
                        addedLride.Range[7] = blk.pstn;
                        addedLride.Range[8] = "―(FlowLayout)";
                    }
                    else
                    {
                        addedLride.Range[7] = blk.pstn;
                        addedLride.Range[8] = getPstnRmk(blk.pstn);
                    }
                }
                else if (blk.pstn_level > 1 && !string.IsNullOrEmpty(pBlk.pstn) && pBlk.pstn.EndsWith("+") == false)
                {
                    addedLride.Range[7] = blk.pstn;
                    addedLride.Range[8] = "―(FlowLayout)";
                }
                else
                {
                    addedLride.Range[7] = blk.pstn;
                    addedLride.Range[8] = getPstnRmk(blk.pstn);
                }
                addedLride.Range[9] = blk.size;
                addedLride.Range[10] = "";
                addedLride.Range[11] = blk.xy;
                // The counters advance before the children are written, so rows come out
                // depth-first: a parent written at lineCnt 0 is followed by its first child at
                // lineCnt 1.
                lineCnt++;
                blkCnt++;

                // Children follow the order of lstLP. Each name takes its first case-insensitive
                // match in lstBlk, and names with no match are skipped.
                if (blk.lstLP.Count > 0)
                {
                    List<PanelSpecBlkInfo> lstBlk_Child = new List<PanelSpecBlkInfo>();
                    foreach (var n in blk.lstLP)
                    {
                        foreach (var b in lstBlk)
                        {
                            if (string.Equals(n, b.nm, StringComparison.OrdinalIgnoreCase))
                            {
                                lstBlk_Child.Add(b);
                                break;
                            }
                        }
                    }
                    WritePanelBlkRows(tbl, lstBlk, blk, pBlk, lstBlk_Child, ref lineCnt, ref blkCnt);
                }
            }
        }

        #endregion


    }
}
