/*
 * Ribbon handlers that generate source code and ALTER TABLE SQL scripts from the workbook's search
 * and operation sheets. OnActionBtnGenCode picks one of three generators. If another workbook is
 * active, it builds logic code. Otherwise it uses a table name or a PanelSearch module/panel
 * selection, running CG_Table or CG_Panel behind a modeless progress dialog.
 * onActionBtnMakeAlterTblSQL and onActionBtnMakeExeMakeSQLBatch only run when the AlterTbl sheet
 * is active; otherwise they select that sheet and ask the user to click again. Both list the
 * generated steps in tblAlterTblScript and keep the output folder in _scriptDir. The three
 * generation handlers wrap their work in Env.StartExcelProcess, Env.ExceptionProcess and
 * Env.FinallyProcess.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools.Ribbon;
using System.Diagnostics;
using System.Windows;
using Microsoft.Office.Core;
using BELTETO.MelleLio.DB;
using System.Windows.Interop;
namespace MC7_DB_ASST
{
    public partial class Ribbon : IRibbonExtensibility
    {
        /// <summary>
        /// Builds the panel search from the PanelSearch sheet. If srchModuleID resolves, through
        /// ParseSpecDir, to a file whose folder is named "logic" (any case), only pnlId is set,
        /// isLogicModuleId becomes true and the method returns at once. Otherwise it reads the
        /// selected tblPanel row. Column 2 is the block name and column 3 the element name. When
        /// column 2 is empty, column 3 becomes blockNm and eleNm stays unset. For example, a row
        /// ("", "E1") gives blockNm "E1".
        /// </summary>
        private static ModelPanelSrch GetModelPanelSrch_GenPanelCode(Workspace w, Excel.Worksheet wk, out bool isLogicModuleId
        )
        {
            ModelPanelSrch oModelPanel = new ModelPanelSrch();
            // モジュールIDを取得する
            oModelPanel.pnlId = Tools.GetNameValue(wk, "srchModuleID");
            // The out parameter must be assigned before the early return below, so it defaults to
            // false here.
            isLogicModuleId = false;
            if (!string.IsNullOrEmpty(oModelPanel.pnlId))
            {
                FileInfo pf = ParseSpecDir.GetPanelFile(w, oModelPanel.pnlId);
                // A module ID with no panel file, or one outside a "logic" folder, falls through
                // to the table-row lookup instead.
                if (pf != null && string.Equals(pf.Directory.Name, "logic", StringComparison.InvariantCultureIgnoreCase)) // ロジックの場合
                {
                    isLogicModuleId = true;
                    return oModelPanel;
                }
            }


            // With no selected row, the result carries only pnlId, which may be empty.
            Excel.ListRow TblPanelLrw = Tools.GetCurListRow(Tools.GetListObject(wk, "tblPanel"));
            // テーブル 'tblPanel' の選択行からブロック名、エレメント名を取得する
            if (TblPanelLrw != null)
            {
                oModelPanel.blockNm = ((Excel.Range)TblPanelLrw.Range[2]).Text as string;
                if (string.IsNullOrEmpty(oModelPanel.blockNm))
                {
                    oModelPanel.blockNm = ((Excel.Range)TblPanelLrw.Range[3]).Text as string;
                }
                else
                {
                    oModelPanel.eleNm = ((Excel.Range)TblPanelLrw.Range[3]).Text as string;
                }
            }
            return oModelPanel;
        }

        /// <summary>
        /// Chooses the search-parameter overload by whether a logic ID was given: with an ID it
        /// searches by that name, and without one it passes false because logic has no block
        /// selection. A null parameter set ends the call with null before any spec is loaded.
        /// Otherwise the spec sheets are loaded into oLogic, and generation is delegated to
        /// GenCode_Logic_Exec. The callers in this file ignore the returned templates.
        /// </summary>
        private List<CodeTemplate> GenCode_Logic(string funNm, Workspace w,
            string logicId // ロジックのみ指定、名前のみで十分
            )
        {
            CG_Logic oLogic = new CG_Logic(w, Env.confDevCoid);

            var srchP = !string.IsNullOrEmpty(logicId) ? GenCode_CreateLogicSrchParam(funNm, w, logicId, null) : GenCode_CreateLogicSrchParam(funNm, w,
                false // ロジックではブロック指定はなし
                );
            if (srchP == null)
            {
                return null;
            }
            // 設計書を読み込む
            oLogic.LoadModel(srchP.oLogicSpecSheetInfo, srchP.lstSheetNm, Env.confDevCoid); return (GenCode_Logic_Exec(funNm, w, oLogic, null, srchP));
        }

        /// <summary>
        /// Decides what to generate from the active context, in this order: another workbook, then
        /// a table name, then a PanelSearch selection. If none applies, it reports a missing table
        /// name.
        /// </summary>
        public void OnActionBtnGenCode(IRibbonControl control)
        {
            string funNm = "ソース作成";
            try
            {
                Env.StartExcelProcess(funNm);
                Workspace w = Env.w;
                string tblNm = string.Empty;
                ModelPanelSrch oModelPanel = null;
                Excel.Worksheet wk = Env.ActiveSheet;

                // 別のブックがアクティブの場合、ロジックのソースを作成する
                if (xlApp != null && xlApp.ActiveSheet != null && Globals.ThisWorkbook.FullName != xlApp.ActiveWorkbook.FullName)
                {
                    // Taken when the active workbook's full path differs from this add-in
                    // workbook, so the other book is treated as a logic spec.
                    GenCode_Logic(funNm, w, null);
                    return;
                }

                // When GetTblNm_GenDataCode returns false, a PanelSearch sheet supplies the panel
                // or logic module. Any other sheet only brings TableSearch forward. In that case
                // oModelPanel stays null, so unless tblNm was filled the run ends at the MSG-102
                // error below.
                if (!GetTblNm_GenDataCode(wk, ref tblNm))
                {
                    if (Tools.IsNamedSheet(wk, "PanelSearch"))
                    {
                        bool isLogicModuleId;
                        oModelPanel = GetModelPanelSrch_GenPanelCode(w, wk, out isLogicModuleId);
                        if (isLogicModuleId)
                        {
                            GenCode_Logic(funNm, w, oModelPanel.pnlId);
                            return;
                        }
                    }
                    else
                    {
                        wk = Tools.GetFirstNamedSheet("TableSearch");
                        if (wk != null)
                        {
                            ((Excel._Worksheet)wk).Select();
                        }
                    }
                }

                // Table and column metadata are reloaded from JSON before either generator runs,
                // including the panel path.
                w.oEntity.ReadTabInfosFromJSON(w, false);
                w.ReadTabColumnInfosFromJSON(false);

                if (!string.IsNullOrEmpty(tblNm))
                {
                    // The dialog view model is created on first use and then kept in the field, so
                    // later dialogs start from the same object.
                    if (dlgViewModel == null)
                    {
                        InitDlgViewModel();
                    }
                    DialogGenTableCode dlg = new DialogGenTableCode();
                    dlg.DataContext = dlgViewModel;
                    // Making Excel's main window the WPF dialog's owner keeps the modal dialog in
                    // front of Excel.
                    IntPtr hwndExcel = Process.GetCurrentProcess().MainWindowHandle;
                    WindowInteropHelper helper = new WindowInteropHelper(dlg);
                    helper.Owner = hwndExcel;
                    if (dlg.ShowDialog() == true)
                    {
                        Globals.ThisWorkbook.Application.Cursor = Excel.XlMousePointer.xlWait;
                        CG_Table_Setting setting = ((DialogGenTableCodeViewModel)dlg.DataContext).GetCG_Table_Setting();
                        // Alias and module ID are upper-cased before use. An empty module ID is
                        // not added to the module history.
                        setting.tabAlias = setting.tabAlias.ToUpper();
                        setting.moduleId = setting.moduleId?.ToUpper();
                        if (!string.IsNullOrEmpty(setting.moduleId))
                        {
                            AddHistoryModule("L", setting.moduleId, null, true);
                        }

                        // The progress dialog is shown modelessly so CodeGen can run while it is
                        // open. totalCount can only be read after Srch has collected the
                        // templates.
                        dlgProgress = new DialogProgress();
                        DialogProgressViewModel progressVm = (DialogProgressViewModel)dlgProgress.DataContext;
                        dlgProgress.Show();

                        CG_Table oTable = new CG_Table(w, Env.confDevCoid);
                        oTable.LoadModel(tblNm, Env.confDevCoid);
                        oTable.Srch(tblNm, true);
                        progressVm.totalCount = oTable.CodeTmpltTotalCount;
                        // A fresh warnings list and the status-bar callback are set on the shared
                        // Workspace before CodeGen, so this run's messages go to them.
                        w.warnings = new List<string>();
                        w.ShowStatusAction = new Action<string>(ShowStatusBar);
                        oTable.CodeGen(setting);
                        dlgProgress.Close();
                    }
                }
                else if (oModelPanel != null)
                {
                    // The refresh flag read from the sheet is passed to both LoadModel and Srch so
                    // they see the same setting.
                    bool refreshFlg = GetRefreshFlg_GenPanelCode(wk);
                    dlgProgress = new DialogProgress();
                    DialogProgressViewModel progressVm = (DialogProgressViewModel)dlgProgress.DataContext;
                    dlgProgress.Show();

                    CG_Panel oPanel = new CG_Panel(w, Env.confDevCoid);
                    oPanel.LoadModel(oModelPanel, refreshFlg, Env.confDevCoid);
                    oPanel.Srch(oModelPanel, refreshFlg, true);
                    progressVm.totalCount = oPanel.CodeTmpltTotalCount;
                    w.warnings = new List<string>();
                    w.ShowStatusAction = new Action<string>(ShowStatusBar);
                    oPanel.CodeGen();
                    dlgProgress.Close();
                }
                else
                {
                    // Reached when no table name was found and no panel search was built, for
                    // example after only switching to TableSearch.
                    Env.ShowErr(string.Format("MSG-102: {0}を設定してください。", "テーブル名"), null, funNm);
                }
            }
            catch (Exception ex)
            {
                // Any failure in the branches above ends here. The finally block still runs for
                // the ribbon.
                Env.ExceptionProcess(funNm, ex, null);
            }
            finally
            {
                Env.FinallyProcess(ribbon);
            }
        }

        /// <summary>
        /// Builds the batch that runs make.sql. The connection string has the form
        /// user/password@server from Env settings, and "yyyy" is the year format handed to the
        /// script maker.
        /// </summary>
        public void onActionBtnMakeExeMakeSQLBatch(IRibbonControl control)
        {
            string funNm = "make.sql実行バッチ生成";
            string yearFormat = "yyyy";
            string connStr = string.Format("{0}/{1}@{2}", Env.confDBUserNm, Env.confDBPwd, Env.confDBServer);
            try
            {
                Env.StartExcelProcess(funNm);
                Excel.Worksheet wk;
                // Same sheet gate as getWk_MakeAlterTblSQL, but no table name is carried over. A
                // missing sheet gives MSG-101; otherwise the sheet is selected and the user is
                // told to click again.
                if (Tools.IsNamedSheet(Env.ActiveSheet, "AlterTbl"))
                {
                    wk = Env.ActiveSheet;
                }
                else
                {
                    wk = Tools.GetFirstNamedSheet("AlterTbl");
                    if (wk == null)
                    {
                        Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。", "AlterTblシート"), null, funNm);
                    }
                    else
                    {
                        ((Excel._Worksheet)wk).Select();
                        Env.ShowInfo("MSG-003:本機能の操作シートを開きました。操作シートの画面案内に従って操作情報を入力し、操作ボタンを再度クリックしてください。", null, funNm);
                    }
                    return;
                }

                // The script maker is kept in the field oExeMakeSQLScript; MakeScript returns the
                // ordered steps that are written to the sheet.
                oExeMakeSQLScript = new ExeMakeSQLScript(Env.w, connStr, yearFormat);
                List<AlterTabStep> lstStep = oExeMakeSQLScript.MakeScript();

                Excel.ListObject tblScript = Tools.GetListObject(wk, "tblAlterTblScript");
                // The step table is prepared through Tools.InitTab before rows are appended from
                // position 1.
                Tools.InitTab(tblScript, 3);
                int rowIdx = 0;
                // curCatalog and curStep hold the last value written. A catalog or step name
                // appears only on the first row of a run of equal values. For example, catalogs A,
                // A, B fill column 2 as A, blank, B.
                AlterTabStep.Catalog curCatalog = default(AlterTabStep.Catalog);
                AlterTabStep.ExeStep curStep = default(AlterTabStep.ExeStep);
                foreach (AlterTabStep step in lstStep)
                {
                    // ListRows.Add takes a 1-based position, so row n is inserted as the n-th row,
                    // and column 1 gets the same number.
                    Excel.ListRow lrw = tblScript.ListRows.Add(rowIdx + 1);
                    lrw.Range[1] = rowIdx + 1;
                    if (curCatalog != step.catalogId)
                    {
                        curCatalog = step.catalogId;
                        lrw.Range[2] = AlterTabStep.GetCatalogNm(step.catalogId);
                    }
                    if (curStep != step.stepId)
                    {
                        curStep = step.stepId;
                        lrw.Range[3] = AlterTabStep.GetExeStep(step.stepId);
                    }
                    lrw.Range[4] = step.objNm;
                    string scriptPath = string.Empty;
                    if (!string.IsNullOrEmpty(step.scriptNm))
                    {
                        // Only steps with a script name get a file path. Others pass an empty path
                        // to SetValAndUrl along with the "-" argument.
                        scriptPath = oExeMakeSQLScript.GetSQLFileInfo(step.scriptNm).FullName;
                    }
                    Tools.SetValAndUrl(wk, (Excel.Range)lrw.Range[5], step.scriptNm, "-", scriptPath, null, -1);
                    lrw.Range[6] = step.remark;
                    rowIdx++;
                }
                // The named cell scriptNm gets the batch file's full path, and _scriptDir keeps
                // its folder for later use.
                Tools.SetValAndUrl(wk, wk.Names.Item("scriptNm").RefersToRange, oExeMakeSQLScript.scriptFInfo.FullName, "-", oExeMakeSQLScript.scriptFInfo.FullName, null, -1);
                _scriptDir = oExeMakeSQLScript.scriptDir;
                // After this run alterTblScriptMaker no longer refers to a maker, while _scriptDir
                // points at the batch output.
                alterTblScriptMaker = null;
            }
            catch (Exception ex)
            {
                Env.ExceptionProcess(funNm, ex, null);
            }
            finally
            {
                Env.FinallyProcess(ribbon);
            }
        }

        /// <summary>
        /// Returns the active sheet only when it is AlterTbl. Otherwise it returns null in every
        /// case, so the caller stops. If the AlterTbl sheet exists it is selected, and the table
        /// name shown on a TableSearch, ColumnSearch or History sheet is copied into srchTblNm, so
        /// the next click starts from that table.
        /// </summary>
        private Excel.Worksheet getWk_MakeAlterTblSQL(string funNm)
        {
            if (Tools.IsNamedSheet(Env.ActiveSheet, "AlterTbl"))
            {
                return Env.ActiveSheet;
            }

            Excel.Worksheet wk = Tools.GetFirstNamedSheet("AlterTbl");
            if (wk == null)
            {
                Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。", "AlterTblシート"), null, funNm);
                return null;
            }

            // 現在のシートで選択しているテーブル名を引き継ぐ
            if (Tools.IsNamedSheet(Env.ActiveSheet, "TableSearch"))
            {
                string tblNm = Tools.GetTabCellText(Env.ActiveSheet, "tblTInfo", 2, 0);
                if (!string.IsNullOrEmpty(tblNm))
                {
                    Tools.SetNameValue(wk, "srchTblNm", tblNm);
                }
            }
            if (Tools.IsNamedSheet(Env.ActiveSheet, "ColumnSearch"))
            {
                string tblNm = Tools.GetTabCellText(Env.ActiveSheet, "tblCInfo", 2, 0);
                if (!string.IsNullOrEmpty(tblNm))
                {
                    Tools.SetNameValue(wk, "srchTblNm", tblNm);
                }
            }
            if (Tools.IsNamedSheet(Env.ActiveSheet, "History"))
            {
                string tblNm = Tools.GetTabCellText(Env.ActiveSheet, "tblHistory", 2, 0);
                if (!string.IsNullOrEmpty(tblNm))
                {
                    Tools.SetNameValue(wk, "srchTblNm", tblNm);
                }
            }
            ((Excel._Worksheet)wk).Select();
            Env.ShowInfo("MSG-003:本機能の操作シートを開きました。操作シートの画面案内に従って操作情報を入力し、操作ボタンを再度クリックしてください。", null, funNm);
            return null;
        }

        public void onActionBtnMakeAlterTblSQL(IRibbonControl control)
        {
            string funNm = "SQL文作成";
            try
            {
                Env.StartExcelProcess(funNm);
                // Null means the sheet was missing or was just opened. Either way the user has
                // been told and nothing is generated.
                Excel.Worksheet wk = getWk_MakeAlterTblSQL(funNm);
                if (wk == null)
                {
                    return;
                }

                string tblNm = Tools.GetNameValue(wk, "srchTblNm");
                string backupTableNmPrefix = Tools.GetNameValue(wk, "backupTableNmPrefix");
                tblNm = tblNm.Trim();
                if (string.IsNullOrEmpty(tblNm))
                {
                    Env.ShowErr(string.Format("MSG-102: {0}を設定してください。", "テーブル名"), wk.Names.Item("srchTblNm").RefersToRange, funNm);
                    return;
                }
                // The name is trimmed, upper-cased and mapped by GetGeneralTableNm before the
                // dictionary lookup, so "  tab1 " is looked up in its general upper-case form.
                tblNm = Workspace.GetGeneralTableNm(tblNm.ToUpper());

                string backupRTrTyp = Tools.GetNameValue(wk, "backupRTrTyp");
                // Keeps only the text before the first ":" trimmed, so "1 : full" gives "1". A
                // value without ":" makes Substring throw, which the catch block reports.
                backupRTrTyp = backupRTrTyp.Substring(0, backupRTrTyp.IndexOf(":")).Trim();

                Workspace w = Env.w;
                w.oEntity.ReadTabInfosFromJSON(w, false);
                // The table must exist in the metadata just reloaded from JSON. Otherwise MSG-101
                // points at srchTblNm and nothing is written.
                if (!Env.w.oEntity.dictTableInfo.ContainsKey(tblNm))
                {
                    Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。", "入力したテーブル"), wk.Names.Item("srchTblNm").RefersToRange, funNm);
                    return;
                }
                AddHistoryTable(w, tblNm);

                // The status text and ScreenUpdating off are set before the script maker runs and
                // the sheet is filled.
                Globals.ThisWorkbook.Application.StatusBar = "Executing ...";
                Globals.ThisWorkbook.Application.ScreenUpdating = false;

                alterTblScriptMaker = new AlterTblScript(Env.w, tblNm, backupTableNmPrefix, backupRTrTyp);
                // The maker's scriptFInfo names the target file. If it already exists and the user
                // answers No, only the existing path is linked in scriptNm and the run stops
                // without regenerating.
                if (alterTblScriptMaker.scriptFInfo.Exists
                    && System.Windows.Forms.MessageBox.Show("MSG-201: 指定のスクリプトがすでにあります。そのまま上書きますか？\n\n① そのまま上書きの場合、「はい」を押して、処理を継続します。\n\n② 上書きしない場合、「いいえ」を押して、処理を終了します。既存スクリプトの格納フォルダ名を変更してから、本機能を再度実行してください。",
                        funNm, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == System.Windows.Forms.DialogResult.No)
                {
                    Tools.SetValAndUrl(wk, wk.Names.Item("scriptNm").RefersToRange, alterTblScriptMaker.scriptFInfo.FullName, "-", alterTblScriptMaker.scriptFInfo.FullName, null, -1);
                    return;
                }

                // カラムのデータ移行設定を取得する
                List<AlterTblScript.ColDataTransfer> lstColTrans = new List<AlterTblScript.ColDataTransfer>();
                // Rows with an empty column 2 are skipped. Column names are upper-cased, while the
                // column 3 transfer value keeps the cell's displayed text.
                Excel.ListObject tblCol = Tools.GetListObject(wk, "tblAlterTblCol");
                for (int i = 1; i <= tblCol.ListRows.Count; i++)
                {
                    Excel.ListRow colLrw = tblCol.ListRows[i];
                    string colNm = (colLrw.Range[2] as Excel.Range).Text as string;
                    if (!string.IsNullOrEmpty(colNm))
                    {
                        AlterTblScript.ColDataTransfer colTrans = new AlterTblScript.ColDataTransfer();
                        colTrans.colNm = colNm.ToUpper();
                        colTrans.val = (colLrw.Range[3] as Excel.Range).Text as string;
                        lstColTrans.Add(colTrans);
                    }
                }

                // ReCreateTbl is the default, so a control ID matched by none of the checks below
                // also re-creates the table. Each check compares the ID exactly.
                AlterTblScript.MakeScriptTyp scriptTyp = AlterTblScript.MakeScriptTyp.ReCreateTbl;
                if (control.Id == "btnMakeReCreateTblSQL" || control.Id == "btnMakeReCreateTblSQL_Clone")
                {
                    scriptTyp = AlterTblScript.MakeScriptTyp.ReCreateTbl;
                }
                if (control.Id == "btnMakeNewTblSQL_DROP")
                {
                    scriptTyp = AlterTblScript.MakeScriptTyp.NewTblWithDrop;
                }
                if (control.Id == "btnMakeNewTblSQL")
                {
                    scriptTyp = AlterTblScript.MakeScriptTyp.NewTbl;
                }
                if (control.Id == "btnMakeAlterTblSQL")
                {
                    scriptTyp = AlterTblScript.MakeScriptTyp.AlterTbl;
                }

                // The chosen script type, the column transfers and Env.confScriptAfterMake drive
                // MakeScript, whose steps are written just like the batch steps.
                List<AlterTabStep> lstStep = alterTblScriptMaker.MakeScript(scriptTyp, lstColTrans, Env.confScriptAfterMake);

                Excel.ListObject tblScript = Tools.GetListObject(wk, "tblAlterTblScript");
                Tools.InitTab(tblScript, 3);
                int rowIdx = 0;
                AlterTabStep.Catalog curCatalog = default(AlterTabStep.Catalog);
                AlterTabStep.ExeStep curStep = default(AlterTabStep.ExeStep);
                foreach (AlterTabStep step in lstStep)
                {
                    // Same layout as the batch table: sequence number, catalog and step names only
                    // when they change, object name, linked script name, and remark.
                    Excel.ListRow lrw = tblScript.ListRows.Add(rowIdx + 1);
                    lrw.Range[1] = rowIdx + 1;
                    if (curCatalog != step.catalogId)
                    {
                        curCatalog = step.catalogId;
                        lrw.Range[2] = AlterTabStep.GetCatalogNm(step.catalogId);
                    }
                    if (curStep != step.stepId)
                    {
                        curStep = step.stepId;
                        lrw.Range[3] = AlterTabStep.GetExeStep(step.stepId);
                    }
                    lrw.Range[4] = step.objNm;
                    string scriptPath = string.Empty;
                    if (!string.IsNullOrEmpty(step.scriptNm))
                    {
                        scriptPath = alterTblScriptMaker.GetSQLFileInfo(step.scriptNm).FullName;
                    }
                    Tools.SetValAndUrl(wk, (Excel.Range)lrw.Range[5], step.scriptNm, "-", scriptPath, null, -1);
                    lrw.Range[6] = step.remark;
                    rowIdx++;
                }
                Tools.SetValAndUrl(wk, wk.Names.Item("scriptNm").RefersToRange, alterTblScriptMaker.scriptFInfo.FullName, "-", alterTblScriptMaker.scriptFInfo.FullName, null, -1);
                // The output folder is kept in _scriptDir, as the batch handler does.
                _scriptDir = alterTblScriptMaker.scriptDir;

                // Runs after the sheet is filled. Columns the maker could not map are listed
                // comma-separated in one warning.
                if (alterTblScriptMaker.lstNoTransCol.Count > 0)
                {
                    System.Windows.Forms.MessageBox.Show(
                        string.Format("MSG-302: テーブルソースからカラム{0}が見つかりませんでした。\nDBソースが自動生成しているかを確認してください。\n※カラム名に特殊記号 #,$,_ が使用可能です。", string.Join(",", alterTblScriptMaker.lstNoTransCol)),
                        funNm, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            catch (Exception ex)
            {
                Env.ExceptionProcess(funNm, ex, null);
            }
            finally
            {
                Env.FinallyProcess(ribbon);
            }
        }

        /// <summary>
        /// Only selects the ConnectUs sheet of the active book, or shows MSG-101 if it is absent.
        /// It does not use the StartExcelProcess and FinallyProcess wrapper.
        /// </summary>
        public void onActionBtnAboutUs(IRibbonControl control)
        {
            string funNm = "Connect Us";
            Excel.Worksheet wk = ExcelTools.GetWorkSheet(Env.ActiveBook, "ConnectUs");
            if (wk == null)
            {
                Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。", "ConnectUsシート"), null, funNm);
                return;
            }
            ((Excel._Worksheet)wk).Select();
        }

    }
}
