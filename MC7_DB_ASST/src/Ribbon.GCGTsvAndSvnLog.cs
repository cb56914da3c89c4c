/*
 * Implements two ribbon jobs on the partial Ribbon class: generating code from templates chosen in
 * the tree dialog, and writing SVN log entries to a CSV and then exporting the files each logged
 * revision touched. Code generation gathers the selected templates and the templates they
 * reference. If a design document is chosen, it parses that Excel sheet with the leaf definitions,
 * matches templates through GCG_Xls_Rpt.Srch, and hands everything to CodeGen. Both SVN handlers
 * share one lazily created options view model seeded from Env settings. The log handler fills its
 * lstLog, which the export handler requires, so the log must run first. Both long paths reset the
 * workspace warnings and status callback and show the shared dlgProgress field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using MsExcel = Microsoft.Office.Interop.Excel;
using MsForms = System.Windows.Forms;
using BELTETO.MelleLio.DB;

namespace MC7_DB_ASST
{
    public partial class Ribbon
    {
        /// <summary>DBスキーマ情報（解析結果のWorkspace）</summary>
        private Workspace dbSchemaInfo => Env.w;

        /// <summary>
        /// Excelコード生成実体処理
        /// </summary>
        /// <param name="lstTreeItm"></param>
        public void GenerateGCGTsvFile(List<DialogGCGTreeItem> lstTreeItm)
        {
            // Label passed as the caller name to every error and exception report in this method.
            string funNm = "OnButtonGenerateClick";
            // An empty list does nothing. Only the first item's CodeTmplt is tested, and a null
            // there ends the call without a message.
            if (lstTreeItm.Count > 0)
            {
                var _item = lstTreeItm[0];
                if(_item.CodeTmplt == null)
                {
                    return;
                }
                var lstCdTplt = new List<GCodeTemplate>();
                List<GCodeTemplate>? lstReftmplt = null;
                foreach(var _tln in lstTreeItm)
                {
                    lstCdTplt.Add(_tln.CodeTmplt);
                }

                // 参照先テンプレートも追加
                lstCdTplt = GCodeTemplate.AddRefTemplt(this.dialogGCGTreeModel.lstCdTemplateAll, lstCdTplt);

                // 実装設計書と設計Leaf定義ファイル確認
                if (GCodeTemplate.isObjectRequired(lstCdTplt))
                {
                    // These checks run before the wait cursor is set, so returning here leaves the
                    // cursor untouched.
                    if (string.IsNullOrEmpty(this.dialogGCGTreeModel.SelectedObjectTitle))
                    {
                        Env.ShowErr(string.Format("MSG-102: {0}を設定してください。", "実装設計書"), null, funNm);
                        return;
                    }
                    if (string.IsNullOrEmpty(this.dialogGCGTreeModel.SelectedFormType))
                    {
                        Env.ShowErr(string.Format("MSG-102: {0}を設定してください。", "Leaf定義(GCG_Leaf_Def)"), null, funNm);
                        return ;
                    }
                }

                // 処理中はカーソルを待機表示
                Globals.ThisWorkbook.Application.Cursor = MsExcel.XlMousePointer.xlWait;

                // Declared outside the try so the finally block can close the workbook if reading
                // or parsing throws. It is nulled after the normal close so the finally block does
                // not close it twice.
                MsExcel.Worksheet? _xlsxSheet = null;
                try
                {
                    //////////////////////////////////////////////////////////////////
                    // 検索と生成データの入力
                    GCG_Xls_Rpt.SrchParam? _srchPrm = null;
                    Dictionary<string, Object> dicGCGSheet = new Dictionary<string, Object>();
                    // Without a selected design document, _srchPrm stays null and dicGCGSheet
                    // stays empty, and both are still passed on to Srch and CodeGen.
                    if (!string.IsNullOrEmpty(this.dialogGCGTreeModel.SelectedObjectTitle))
                    {
                        // Leaf定義は左部構造情報の定義
                        List<GCG_Xls_Leaf_Def> LeafDevDef = GCG_Tools.ReadLeafDefJSON(
                                                            GCG_Tools.GetLeafDefJSONFile(this.dialogGCGTreeModel.srcGCGType, this.dialogGCGTreeModel.SelectedFormType));

                        _srchPrm = this.dialogGCGTreeModel.dictSrchParam[
                                                                    this.dialogGCGTreeModel.SelectedObjectTitle] as GCG_Xls_Rpt.SrchParam;
                        // SrchParam is a reference type, as the as-cast requires, so this writes
                        // the form type into the object stored in dictSrchParam and it persists
                        // there.
                        _srchPrm.Key1 = this.dialogGCGTreeModel.SelectedFormType;

                        // 検索エリアの情報を解析
                        this.dialogGCGTreeModel.SetCurrentObject(_srchPrm);

                        _xlsxSheet = GetWorkSheet(_srchPrm.excelFullFileNm, _srchPrm.selectedSheetNm);
                        // Parse turns the sheet into a string-keyed dictionary, using the leaf
                        // definitions for the left-side structure. That dictionary is the sheet
                        // data CodeGen receives.
                        dicGCGSheet = new GCGXlsxSheet(dbSchemaInfo).Parse(_xlsxSheet, LeafDevDef);

                        ExcelTools.Close(_xlsxSheet.Parent as MsExcel.Workbook);
                        _xlsxSheet = null;

                    }

                    // A null or empty match list ends the call with MSG-114 before any generation.
                    lstReftmplt = GCG_Xls_Rpt.Srch(_srchPrm, lstCdTplt);

                    if(lstReftmplt == null || lstReftmplt.Count == 0)
                    {
                        Env.ShowErr(string.Format("MSG-114:選択の実装設計書に対応するテンプレートがありません。実装設計書種類を確認してください。"), null, funNm);
                        return;
                    }

                    // プログレスバー
                    if (lstCdTplt.Count > 1)
                    {
                        // The dialog appears only for more than one template, referenced ones
                        // counted. For a single template the warnings list and status callback are
                        // not reset here.
                        dlgProgress = new DialogProgress();
                        var dlgProgressViewModel = (DialogProgressViewModel)dlgProgress.DataContext;
                        dlgProgress.Show();
                        // One step per template, e.g. two selected templates plus one referenced
                        // template give a total of 3.
                        dlgProgressViewModel.totalCount = lstCdTplt.Count;
                        // コード生成時のメッセージ用キュー初期化
                        dbSchemaInfo.warnings = new List<string>();

                        // Routes the workspace's status messages to the Excel status bar while
                        // CodeGen runs.
                        dbSchemaInfo.ShowStatusAction = ShowStatusBar;
                    }

                    new GCG_Xls_Rpt(dbSchemaInfo).CodeGen(this.dialogGCGTreeModel.srcGCGType, _srchPrm, dicGCGSheet, lstCdTplt);
                    if(dlgProgress != null  && true == dlgProgress.IsEnabled)
                    {
                        //プログレスバーのインスタンスが存在している場合、かつプログレスバーが終了できる状態である場合
                        dlgProgress.Close();
                    }
                    if (lstReftmplt != null && lstReftmplt.Count > 0)
                    {
                        // Runs only after CodeGen returns without throwing, using the templates
                        // that Srch matched.
                        this.dialogGCGTreeModel.SetReferenceCount(lstReftmplt);
                    }
                }
                catch (Exception ex)
                {
                    // Errors from parsing, searching or generating are reported through
                    // Env.ExceptionProcess and not rethrown.
                    Env.ExceptionProcess(funNm, ex);
                }
                finally
                {
                    Globals.ThisWorkbook.Application.Cursor = MsExcel.XlMousePointer.xlDefault;
                    if (_xlsxSheet != null)
                    {
                        ExcelTools.Close(_xlsxSheet.Parent as MsExcel.Workbook);

                    }
                }
            }
        }

        /// <summary>
        /// SVNログ確認の画面より先に押された場合、オプションを設定から作成する
        /// （その後に開いた画面のボタンは本ファイルの処理を実行する）
        /// </summary>
        private void InitSvnLogExportOptions()
        {
            // Built once per Ribbon. Values typed into the dialog later survive between clicks.
            // The callbacks let the dialog's buttons run the same handlers with a null ribbon
            // control.
            if (dlgSvnLogExportOptionsViewModel == null)
            {
                dlgSvnLogExportOptionsViewModel = new DialogSvnLogExportOptionsViewModel();
                dlgSvnLogExportOptionsViewModel.Url = Env.confSvnRootUrl;
                dlgSvnLogExportOptionsViewModel.Folder = Env.confSvnFolder;
                dlgSvnLogExportOptionsViewModel.SearchString = Env.confSvnSearchString;
                dlgSvnLogExportOptionsViewModel.SaveFolder = Env.confSvnSaveFolder;
                dlgSvnLogExportOptionsViewModel.OnRunSvnLog = () => OnButtonSvnLogClick(null);
                dlgSvnLogExportOptionsViewModel.OnRunSvnExport = () => OnButtonSvnLogExportExportClick(null);
            }
        }

        /// <summary>
        /// 更新履歴の表出力
        /// </summary>
        /// <param name="control"></param>
        public void OnButtonSvnLogClick(Microsoft.Office.Core.IRibbonControl control)
        {

            string funNm = "OnButtonSvnLogClick";
            var oSvnTools = new SvnTools();
            try
            {
                InitSvnLogExportOptions();
                Env.CheckSettingChange(new Dictionary<string, string>()
                    {
                        { "confSvnRootUrl", dlgSvnLogExportOptionsViewModel.Url },
                        { "confSvnFolder", dlgSvnLogExportOptionsViewModel.Folder },
                        { "confSvnSearchString", dlgSvnLogExportOptionsViewModel.SearchString },
                        { "confSvnSaveFolder", dlgSvnLogExportOptionsViewModel.SaveFolder },
                    }
                    , true);

                // Each click uses a fresh SvnTools that takes its URL and folder from the shared
                // options.
                oSvnTools.Url = dlgSvnLogExportOptionsViewModel.Url;
                oSvnTools.Folder = dlgSvnLogExportOptionsViewModel.Folder;
                dlgSvnLogExportOptionsViewModel.lstLog = oSvnTools.RunSvnLog(dlgSvnLogExportOptionsViewModel.SearchString);
                // The log list is stored on the view model, where the export handler later
                // requires it.
                oSvnTools.SetRngUpdCnt(dlgSvnLogExportOptionsViewModel.lstLog);

                // Appending is forced off when the file does not yet exist, so a new file always
                // starts with the header row.
                bool bFlg = dlgSvnLogExportOptionsViewModel.AppendFlg;
                string fn = "svn_log.csv";
                string sDirPath = dlgSvnLogExportOptionsViewModel.SaveFolder;
                // With an empty save folder the bare name svn_log.csv is used, which resolves
                // against the process's current directory.
                if (!string.IsNullOrEmpty(sDirPath))
                {
                    if (!sDirPath.EndsWith("\\")) { sDirPath = sDirPath + "\\"; }
                    fn = Path.Combine(sDirPath, fn);
                }
                FileInfo fInfo = new FileInfo(fn);
                if (!fInfo.Exists)
                {
                    if (!fInfo.Directory.Exists)
                    {
                        fInfo.Directory.Create();
                    }
                    bFlg = false;
                }
                // Writes Shift_JIS. The header is written only when not appending, so appended
                // runs add data rows under the existing header.
                using (StreamWriter writer = new StreamWriter(fn, bFlg, System.Text.Encoding.GetEncoding("Shift_JIS")))
                {
                    if (!bFlg) writer.WriteLine(string.Join(",", StringTools.DoubleQuote(SvnTools.GetLstTtl())));

                    // One row per changed path of each revision, e.g. two revisions with 3 and 1
                    // paths give ic = 4. With zero rows the warning is shown even though the
                    // header may have been written.
                    int ic = 0;
                    foreach (var log in dlgSvnLogExportOptionsViewModel.lstLog)
                    {
                        foreach (var svnPath in log.lstPath)
                        {
                            ic++;
                            writer.WriteLine(string.Join(",", StringTools.DoubleQuote(SvnTools.GetLstStr(
                                dlgSvnLogExportOptionsViewModel.SearchString, log, svnPath
                                ))));
                        }
                    }
                    writer.Flush();
                    if (ic == 0)
                    {
                        MsForms.MessageBox.Show(string.Format("MSG-101: {0}が見つかりません。", "SVN更新履歴")
                            , funNm, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else
                    {
                        // The message takes the full file path from the underlying FileStream's
                        // Name.
                        MsForms.MessageBox.Show("MSG-010: 処理完了しました。" +
                            string.Format("出力結果が{0}を保存しました。\nALT を押しながらExcelアプリボタンを押すと、Excelを別インスタンスで実行します。"
                            , ((FileStream)writer.BaseStream).Name), funNm, MessageBoxButtons.OK, MessageBoxIcon.Information);

                    }
                    writer.Close();
                }
            }
            catch (Exception ex)
            {
                Env.ExceptionProcess(funNm, ex);
            }
        }

        /// <summary>
        /// ソース（ベース）エクスポートボタンクリックイベント
        /// </summary>
        /// <param name="control"></param>
        public void OnButtonSvnLogExportExportClick(Microsoft.Office.Core.IRibbonControl control)
        {
            string funNm = "SVNログエクスポート";
            var oSvnTools = new SvnTools();
            try
            {
                // Clicking export first still seeds the options, but lstLog is then null and the
                // error below stops the run.
                InitSvnLogExportOptions();
                oSvnTools.Url = dlgSvnLogExportOptionsViewModel.Url;
                oSvnTools.Folder = dlgSvnLogExportOptionsViewModel.Folder;
                string sDirPath = dlgSvnLogExportOptionsViewModel.SaveFolder;
                // The trailing backslash lets sDirPath + fn form a subfolder path under the save
                // folder.
                if (!sDirPath.EndsWith("\\")) { sDirPath = sDirPath + "\\"; }
                if (dlgSvnLogExportOptionsViewModel.lstLog == null)
                {
                    MsForms.MessageBox.Show(
                        "ログCSVを出力した後に、エクスポートしてください。"
                        , funNm
                        , MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // An empty log list skips the progress dialog and the loop but still reports
                // completion.
                if (dlgSvnLogExportOptionsViewModel.lstLog.Count > 0)
                {
                    // プログレスバー
                    dlgProgress = new DialogProgress();
                    var dlgProgressViewModel = (DialogProgressViewModel)dlgProgress.DataContext;
                    dlgProgress.Show();
                    // One progress step per revision, not per changed path.
                    dlgProgressViewModel.totalCount = dlgSvnLogExportOptionsViewModel.lstLog.Count;
                    // メッセージ用キュー初期化
                    dbSchemaInfo.warnings = new List<string>();
                    dbSchemaInfo.ShowStatusAction = ShowStatusBar;
                }
                // Computed once before the loop, so every revision in this run shares the same
                // stamp.
                string exportTime = DateTime.Now.ToString("yyyyMMddHHmm");
                foreach (var log in dlgSvnLogExportOptionsViewModel.lstLog)
                {
                    dbSchemaInfo.ShowStatus("[" + log.Revision + "]" + "出力中 ...");
                    string fn = log.Revision;
                    // The folder names follow these patterns: yyyyMMdd_<search>_r<revision> with
                    // both flags, yyyyMMdd_<search> with only the key-folder flag, and
                    // yyyyMMdd_r<revision> with only the per-revision flag.
                    if (dlgSvnLogExportOptionsViewModel.KeyFldNmFlg)
                    {
                        if (dlgSvnLogExportOptionsViewModel.OutputByRevFlg)
                        {
                            fn = DateTime.Today.ToString("yyyyMMdd")
                                + "_" + dlgSvnLogExportOptionsViewModel.SearchString + "_r" + log.Revision;
                        }
                        else
                        {
                            fn = DateTime.Today.ToString("yyyyMMdd")
                                + "_" + dlgSvnLogExportOptionsViewModel.SearchString;
                        }
                    }
                    else if (dlgSvnLogExportOptionsViewModel.OutputByRevFlg)
                    {
                        fn = DateTime.Today.ToString("yyyyMMdd") + "_r" + log.Revision;
                    }
                    else
                    {
                        // With neither flag every revision goes to one minute-stamped folder, such
                        // as 202403051430, shared by the whole run.
                        fn = exportTime;
                    }
                    // リビジョン単位出力のときは上書きしない
                    bool bFlg = true;
                    // Passes false when each revision gets its own folder and true when revisions
                    // share one folder.
                    if (dlgSvnLogExportOptionsViewModel.OutputByRevFlg) { bFlg = false; }
                    oSvnTools.RunSvnExport(log.lstPath, new DirectoryInfo(sDirPath + fn), bFlg);
                }
                if (dlgProgress != null && dlgProgress.IsEnabled)
                {
                    dlgProgress.Close();
                }
                MsForms.MessageBox.Show("MSG-010: 処理完了しました。", funNm, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                // On failure the dialog is closed only when IsActive, while the success path
                // checks IsEnabled.
                if (dlgProgress != null && dlgProgress.IsActive) dlgProgress.Close();
                Env.ExceptionProcess(funNm, ex);
            }
        }

    }
}
