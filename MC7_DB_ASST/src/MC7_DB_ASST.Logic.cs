/*
 * Builds the search parameters for three code generation paths (table, panel screen and logic),
 * then matches code templates and generates code for each. GetCurrentSrchParm picks the path from
 * the active sheet. A table, column or history search sheet leads to the table path, a sheet named
 * PanelSearch leads to the panel path, and an active workbook other than this add-in's own leads
 * to the logic path. Each path has a Create…SrchParam overload that reads its inputs and returns
 * null when they are missing, and an Exec method that searches templates and calls CodeGen. Each
 * path also has a LoadModelAndSetFitness overload that scores the template tree's leaves. The
 * paths share the tree model, the table dialog view model and the progress dialog, all fields of
 * the partial Ribbon class.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using System.IO;
using System.Diagnostics;
using System.Security.Principal;
using System.Web;

using System.Runtime.InteropServices;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Markup;

using System.Net.Http;
using Newtonsoft.Json;

using System.Runtime.Remoting.Messaging;
using System.Runtime.InteropServices.WindowsRuntime;

using System.Data.Common;
using System.Data.OleDb;

using BELTETO.MelleLio.DB;
using BELTETO.MelleLio.DB.FileParse;

using AI = BELTETO.TALNORIO.AIAPI;
namespace MC7_DB_ASST {
    public partial class Ribbon : Office.IRibbonExtensibility {
        /// <summary>
        /// 現在のパラメータを取得
        /// </summary>
        /// <param name="w"></param>
        /// <param name="silenceFlg"></param>
        /// <returns></returns>
        private CG_Tools.ISrchParam GetCurrentSrchParm(string funNm, Workspace w, bool silenceFlg = false) {
            // 選択シートの取得
            Excel.Worksheet wk = Env.ActiveSheet;

            // モデル情報
            CG_Tools.ISrchParam oSrchParm = null;

            // tblNm only serves the sheet check below; the table builder reads the table name
            // again itself.
            string tblNm = string.Empty;
            bool isAct = false;
            // The branches are tried in order, so a table, column or history search sheet wins
            // over a PanelSearch sheet, and both win over the logic trigger; only one builder runs
            // per call.
            if (GetTblNm_GenDataCode(wk, ref tblNm)) { // トリガー：テーブル名検索テンプレート
                if (!silenceFlg) { isAct = true; }
                // Returns null when the table name cell is empty and, unless silenced, shows
                // MSG-102.
                oSrchParm = GenCode_CreateTableSrchParam(funNm, wk, silenceFlg);
            }
            else if (Tools.IsNamedSheet(wk, "PanelSearch") && !isAct) {  // トリガー：画面IDコード生成_画面検索シート
                if (!silenceFlg) { isAct = true; }
                oSrchParm = GenCode_CreatePanelSrchParam(funNm, w, wk, silenceFlg);
            }
            else if (xlApp != null && xlApp.ActiveSheet != null && Globals.ThisWorkbook.FullName != xlApp.ActiveWorkbook.FullName && !isAct) { // トリガー：LogicコードをCG_Logicで生成_実装仕様書
                oSrchParm = GenCode_CreateLogicSrchParam(funNm, w, silenceFlg);
            }

            // TALNORIOTree＿現在のパラメータ情報
            if (oSrchParm != null) {
                // The tree model records the chosen parameter as its current object; when no
                // branch matches or the builder returns null, the tree keeps whatever object it
                // had before.
                dialogTALNORIOTreeModel.SetCurrentObject(oSrchParm);
            }
            return oSrchParm;
        }

        /// <summary>
        /// コード生成_汎用テーブル用：パラメータ作成
        /// </summary>
        /// <param name="funNm"></param>
        /// <param name="tblNm"></param>
        /// <returns></returns>
        private CG_Table.SrchParam GenCode_CreateTableSrchParam(string funNm, string tblNm) {

            // Model:テーブル情報
            CG_Table_Setting setting = null;

            // The dialog is shown only while dlgViewModel is null; once it exists, later calls
            // take the settings from it without asking the user again.
            if (dlgViewModel == null) {
                // 履歴情報設定
                InitDlgViewModel();

                // The dialog is bound to the shared view model, so what the user enters is what
                // later calls read back through dlgViewModel.
                DialogGenTableCode dlg = new DialogGenTableCode();
                dlg.DataContext = this.dlgViewModel;

                System.Diagnostics.Process thisProcess = System.Diagnostics.Process.GetCurrentProcess();
                IntPtr targetWindow = thisProcess.MainWindowHandle;

                // The WPF dialog is given the host process's main window as its owner so that it
                // sits modal over Excel.
                var wih = new System.Windows.Interop.WindowInteropHelper(dlg);
                wih.Owner = targetWindow;
                if (dlg.ShowDialog() == true) {
                    // テーブル情報
                    setting = ((DialogGenTableCodeViewModel)dlg.DataContext).GetCG_Table_Setting();
                    // The alias is upper-cased before use, e.g. zm1 becomes ZM1.
                    setting.tabAlias = setting.tabAlias.ToUpper();
                    // An empty module ID falls back to MSBCL0010 and is not stored in history. A
                    // typed ID such as msbcl0020 becomes MSBCL0020 and is saved as an L history
                    // entry, which InitDlgViewModel later offers as the default.
                    if (string.IsNullOrEmpty(setting.moduleId)) {
                        setting.moduleId = "MSBCL0010";
                    }
                    else {
                        setting.moduleId = setting.moduleId.ToUpper();
                        // 履歴情報設定
                        if (!string.IsNullOrEmpty(setting.moduleId)) {
                            AddHistoryModule("L", setting.moduleId, null, true);
                        }
                    }
                }
                else {
                    // Cancelling returns null, so nothing is generated. dlgViewModel has already
                    // been created by InitDlgViewModel, so the next call reuses it instead of
                    // showing the dialog.
                    return null;
                }
            }
            else {
                // テーブル情報
                setting = dlgViewModel.GetCG_Table_Setting();
                // In the reuse branch each value is upper-cased only when present, and no
                // MSBCL0010 fallback is applied here, so an empty module ID stays empty.
                if (!string.IsNullOrEmpty(setting.tabAlias))
                    setting.tabAlias = setting.tabAlias.ToUpper();
                if (!string.IsNullOrEmpty(setting.moduleId))
                    setting.moduleId = setting.moduleId.ToUpper();
            }

            // 検索条件の生成
            CG_Table.SrchParam oSrchParm = new CG_Table.SrchParam() {
                tblNm = tblNm,
                setting = setting
            };

            return oSrchParm;
        }

        /// <summary>
        /// コード生成_テーブル用：パラメータ作成
        /// </summary>
        /// <param name="funNm"></param>
        /// <param name="silenceFlg"></param>
        /// <returns></returns>
        private CG_Table.SrchParam GenCode_CreateTableSrchParam(string funNm, Excel.Worksheet wk, bool silenceFlg = false) {

            // テーブル名定な値
            string tblNm = string.Empty;
            // The boolean result is ignored; on any other sheet tblNm stays empty and the check
            // below reports it.
            GetTblNm_GenDataCode(wk, ref tblNm);

            // テーブル名、テーブル設定の空値チェック
            if (string.IsNullOrEmpty(tblNm)) {
                // silenceFlg only suppresses the message; the method returns null either way.
                if (!silenceFlg) {
                    Env.ShowErr(string.Format("MSG-102: {0}を設定してください。", "テーブル名"), null, funNm);
                }
                return null;
            }

            // 検索条件の生成
            return GenCode_CreateTableSrchParam(funNm, tblNm);
        }

        /// <summary>
        /// コード生成_テーブル用：Main
        /// </summary>
        /// <param name="w"></param>
        /// <param name="oCG_Table"></param>
        /// <param name="lstTrgtCodeTmplt"></param>
        /// <param name="oSrchParm"></param>
        /// <returns></returns>
        private List<CodeTemplate> GenCode_Table_Exec(string funNm, Workspace w, CG_Table oCG_Table, List<CodeTemplate> lstTrgtCodeTmplt, CG_Table.SrchParam oSrchParm) {
            // テーブル設定
            CG_Table_Setting setting = null;
            // The setting comes from the parameter, and the parameter becomes the tree's current
            // object before the search.
            if (oSrchParm != null) {
                setting = oSrchParm.setting;
                dialogTALNORIOTreeModel.SetCurrentObject(oSrchParm);
            }

            if (oSrchParm != null) {
                // ロジックテンプレートの取得
                oCG_Table.Srch(oSrchParm.tblNm, false, lstTrgtCodeTmplt);
            }
            else {
                // With no parameter, a sample search runs with the same defaults the dialog path
                // uses: alias ZM1 and module MSBCL0010.
                setting = new CG_Table_Setting();
                setting.tabAlias = "ZM1";
                setting.moduleId = "MSBCL0010";
                // ロジックテンプレートの取得
                oCG_Table.SrchSample(lstTrgtCodeTmplt);
            }

            // When no template matched, CodeGen is skipped and the generator's matched list is
            // returned as it stands.
            if (oCG_Table.CodeTmpltTotalCount != 0) {
                // The progress dialog and a fresh warning list are set up only for more than one
                // template. With exactly one, code is generated without a dialog and w.warnings is
                // left as it was.
                if (oCG_Table.CodeTmpltTotalCount > 1) {
                    dlgProgress = new DialogProgress();
                    DialogProgressViewModel vm = (DialogProgressViewModel)dlgProgress.DataContext;
                    dlgProgress.Show();

                    vm.totalCount = oCG_Table.CodeTmpltTotalCount;

                    // 不整合情報
                    w.warnings = new List<string>();
                    // The workspace gets the ribbon's status bar method as its callback for status
                    // messages during generation.
                    w.ShowStatusAction = this.ShowStatusBar;
                }

                // コードの生成
                oCG_Table.CodeGen(setting);


                // dlgProgress is a shared field, so this check can also see a dialog created by an
                // earlier call.
                if ((dlgProgress != null) && dlgProgress.IsEnabled) {
                    dlgProgress.Close();
                }
            }

            return oCG_Table.lstMatchedCodeTmplt;
        }

        /// <summary>
        /// コード生成_画面用：パラメータ作成
        /// </summary>
        /// <param name="funNm"></param>
        /// <param name="w"></param>
        /// <param name="paras"></param>
        /// <returns></returns>
        private CG_Panel.SrchParam GenCode_CreatePanelSrchParam(string funNm, Workspace w, string[] paras) {
            // Index 0 makes CreateModelPanelSrch read paras from its first element.
            int startIdx = 0;
            // On this path refreshFlg is fixed to true, whereas the sheet path reads it from the
            // refreshFlg named cell.
            CG_Panel.SrchParam oSrchParm = new CG_Panel.SrchParam() {
                oModelPanelSrch = CG_Panel.CreateModelPanelSrch(paras, startIdx),
                refreshFlg = true
            };
            return oSrchParm;
        }

        /// <summary>
        /// コード生成_画面用：パラメータ作成
        /// </summary>
        /// <param name="funNm"></param>
        /// <param name="w"></param>
        /// <param name="wk"></param>
        /// <param name="silenceFlg"></param>
        /// <returns></returns>
        private CG_Panel.SrchParam GenCode_CreatePanelSrchParam(string funNm, Workspace w, Excel.Worksheet wk, bool silenceFlg = false) {

            // Any sheet other than PanelSearch gives the same MSG-102 PANEL message as missing
            // required input.
            if (!Tools.IsNamedSheet(wk, "PanelSearch")) {
                if (!silenceFlg) {
                    Env.ShowErr(string.Format("MSG-102: {0}を設定してください。", "PANEL"), null, funNm);
                }
                return null;
            }

            bool hasErr;
            // hasErr signals a missing required field; the model built alongside it is then
            // discarded.
            ModelPanelSrch oModelPanelSrch = GetModelPanelSrch_GenPanelCode(w, wk, out hasErr);

            // 必須未入力チェック
            if (hasErr) {
                if (!silenceFlg) {
                    Env.ShowErr(string.Format("MSG-102: {0}を設定してください。", "PANEL"), null, funNm);
                }
                return null;
            }

            // The refresh flag is passed on to CG_Panel.Srch and LoadModel together with the
            // search model.
            bool refreshFlg = GetRefreshFlg_GenPanelCode(wk);


            // 検索条件の生成
            CG_Panel.SrchParam oSrchParm = new CG_Panel.SrchParam() {
                oModelPanelSrch = oModelPanelSrch,
                refreshFlg = refreshFlg
            };

            return oSrchParm;
        }

        /// <summary>
        /// コード生成_画面用：Main
        /// </summary>
        /// <param name="w"></param>
        /// <param name="oCG_Panel"></param>
        /// <param name="lstTrgtCodeTmplt"></param>
        /// <param name="oSrchParm"></param>
        /// <returns></returns>
        private List<CodeTemplate> GenCode_Panel_Exec(string funNm, Workspace w, CG_Panel oCG_Panel, List<CodeTemplate> lstTrgtCodeTmplt, CG_Panel.SrchParam oSrchParm) {
            if (oSrchParm != null) {
                dialogTALNORIOTreeModel.SetCurrentObject(oSrchParm);
                // ロジックテンプレートの取得
                oCG_Panel.Srch(oSrchParm.oModelPanelSrch, oSrchParm.refreshFlg, false, lstTrgtCodeTmplt);
            }
            else {
                // ロジックテンプレートの取得
                oCG_Panel.SrchSample(lstTrgtCodeTmplt);
            }

            // Returns early when nothing matched, so no progress dialog or warning list is
            // created.
            if (oCG_Panel.CodeTmpltTotalCount == 0) {
                return oCG_Panel.lstMatchedCodeTmplt;
            }

            // Same threshold as the table path: the dialog and warning reset happen only for two
            // or more templates.
            if (oCG_Panel.CodeTmpltTotalCount > 1) {
                dlgProgress = new DialogProgress();
                DialogProgressViewModel vm = (DialogProgressViewModel)dlgProgress.DataContext;
                dlgProgress.Show();

                vm.totalCount = oCG_Panel.CodeTmpltTotalCount;

                // 不整合情報
                w.warnings = new List<string>();
                w.ShowStatusAction = this.ShowStatusBar;
            }

            // コードの生成
            oCG_Panel.CodeGen();

            if ((dlgProgress != null) && dlgProgress.IsEnabled) {
                dlgProgress.Close();
            }

            return oCG_Panel.lstMatchedCodeTmplt;
        }

        /// <summary>
        /// Loads the table model for the development company setting, then searches every leaf
        /// template under the tree's T node. The match result replaces the empty local list and is
        /// passed to SetFitness for the parameter's Target. A null parameter does nothing.
        /// </summary>
        private void LoadModelAndSetFitness(CG_Table oCG_Table, CG_Table.SrchParam srchParam) {
            // ロジックテンプレートの取得
            List<CodeTemplate> lstMatchedCodeTmplt = new List<CodeTemplate>();
            if (srchParam != null) {
                oCG_Table.LoadModel(srchParam.tblNm, Env.confDevCoid);
                // The keys T, P and L select the template subtree for the table, panel and logic
                // overloads respectively.
                var tmpltTreeItem = dialogTALNORIOTreeModel.GetDialogTALNORIOTreeItem("T");
                lstMatchedCodeTmplt = oCG_Table.Srch(srchParam.tblNm, false, DialogTALNORIOTreeItem.GetTmpltLst(tmpltTreeItem.GetAllLeafLst()));
                dialogTALNORIOTreeModel.SetFitness(lstMatchedCodeTmplt, srchParam.Target);
            }
        }

        /// <summary>
        /// Same sequence as the table overload, but the model is loaded from the panel search model
        /// and refresh flag, and the P subtree is searched.
        /// </summary>
        private void LoadModelAndSetFitness(CG_Panel oCG_Panel, CG_Panel.SrchParam srchParam) {
            // ロジックテンプレートの取得
            List<CodeTemplate> lstMatchedCodeTmplt = new List<CodeTemplate>();
            if (srchParam != null) {
                oCG_Panel.LoadModel(srchParam.oModelPanelSrch, srchParam.refreshFlg, Env.confDevCoid);
                var tmpltTreeItem = dialogTALNORIOTreeModel.GetDialogTALNORIOTreeItem("P");
                lstMatchedCodeTmplt = oCG_Panel.Srch(srchParam.oModelPanelSrch, srchParam.refreshFlg, false, DialogTALNORIOTreeItem.GetTmpltLst(tmpltTreeItem.GetAllLeafLst()));
                dialogTALNORIOTreeModel.SetFitness(lstMatchedCodeTmplt, srchParam.Target);
            }
        }

        /// <summary>
        /// Same sequence again, using the parsed operation sheet and the workbook's operation sheet
        /// names, and the L subtree.
        /// </summary>
        private void LoadModelAndSetFitness(CG_Logic oCG_Logic, CG_Logic.SrchParam srchParam) {
            // ロジックテンプレートの取得
            List<CodeTemplate> lstMatchedCodeTmplt = new List<CodeTemplate>();
            if (srchParam != null) {
                oCG_Logic.LoadModel(srchParam.oLogicSpecSheetInfo, srchParam.lstSheetNm, Env.confDevCoid);
                var tmpltTreeItem = dialogTALNORIOTreeModel.GetDialogTALNORIOTreeItem("L");
                lstMatchedCodeTmplt = oCG_Logic.Srch(srchParam.oLogicSpecSheetInfo, srchParam.lstSheetNm, false, DialogTALNORIOTreeItem.GetTmpltLst(tmpltTreeItem.GetAllLeafLst()));
                dialogTALNORIOTreeModel.SetFitness(lstMatchedCodeTmplt, srchParam.Target);
            }
        }

        /// <summary>
        /// コード生成_ロジック用：パラメータ作成
        /// </summary>
        /// <param name="funNm"></param>
        /// <param name="w"></param>
        /// <param name="paras"></param>
        /// <returns></returns>
        private CG_Logic.SrchParam GenCode_CreateLogicSrchParam(string funNm, Workspace w, string[] paras) {
            // paras must hold at least the logic ID; a second element, when present, names the
            // operation sheet to open, otherwise the workbook's active sheet is used.
            string logicId = paras[0];
            string opeId = null;
            if (paras.Length > 1) {
                opeId = paras[1];
            }
            return GenCode_CreateLogicSrchParam(funNm, w, logicId, opeId);
        }

        /// <summary>
        /// コード生成_ロジック用：パラメータ作成
        /// </summary>
        /// <param name="funNm"></param>
        /// <param name="w"></param>
        /// <param name="logicId"></param>
        /// <param name="opeId"></param>
        /// <returns></returns>
        private CG_Logic.SrchParam GenCode_CreateLogicSrchParam(string funNm, Workspace w, string logicId, string opeId) {
            CG_Logic.SrchParam oSrchParm = null;

            // The spec file is located from the workspace by logic ID. When it is missing or does
            // not exist, the method returns null without starting Excel.
            FileInfo fileInfo = ParseSpecDir.GetPanelFile(w, logicId);
            Excel.Application xlApp2 = null;
            try {
                if (fileInfo != null && fileInfo.Exists) {
                    // Excelアプリケーションの起動
                    xlApp2 = new Excel.Application();
                    xlApp2.Visible = false;
                    w.xlApp = xlApp2;
                    // 目的のExcelのブックを開く
                    Excel.Workbook xlBook = ExcelTools.GetWorkBook(xlApp2, fileInfo.FullName, true, false);

                    // 検索条件の生成
                    oSrchParm = GenCode_CreateLogicSrchParam(funNm, w, xlBook, opeId, true);
                    // The reference is cleared so the workspace no longer holds the instance that
                    // is quit below.
                    w.xlApp = null;
                }
            }
            finally {
                // The finally block quits and releases the hidden Excel instance even when opening
                // or parsing throws.
                if (xlApp2 != null) {
                    xlApp2.Quit();
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(xlApp2);
                    xlApp2 = null;
                }
            }

            return oSrchParm;
        }

        /// <summary>
        /// コード生成_ロジック用：パラメータ作成
        /// </summary>
        /// <param name="funNm"></param>
        /// <param name="w"></param>
        /// <param name="silenceFlg"></param>
        /// <returns></returns>
        private CG_Logic.SrchParam GenCode_CreateLogicSrchParam(string funNm, Workspace w, bool silenceFlg = false) {

            // 開いているExcelをチェック
            if (xlApp != null && xlApp.ActiveSheet != null) {
                // 検索条件の生成
                return GenCode_CreateLogicSrchParam(funNm, w, xlApp.ActiveWorkbook, null, silenceFlg);
            }
            // Shows MSG-102 when no Excel application or active sheet is available, unless
            // silenced.
            if (!silenceFlg) {
                Env.ShowErr(string.Format("MSG-102: {0}を設定してください。", "オペレション実装仕様書を開き、対象のオペレションシートをクリックして、オペレション"), null, funNm);
            }
            return null;
        }

        /// <summary>
        /// コード生成_ロジック用：パラメータ作成
        /// </summary>
        /// <param name="w"></param>
        /// <param name="xlBook"></param>
        /// <param name="opeId"></param>
        /// <param name="silenceFlg"></param>
        /// <returns></returns>
        private CG_Logic.SrchParam GenCode_CreateLogicSrchParam(string funNm, Workspace w, Excel.Workbook xlBook, string opeId, bool silenceFlg = false) {
            FileInfo fileInfo = new FileInfo(xlBook.FullName);

            // A workbook counts as an operation spec only when its folder is named logic, compared
            // case-insensitively, e.g. …\Logic\A.xlsx passes and …\Panel\A.xlsx does not.
            if (string.Equals(fileInfo.Directory.Name, "logic", StringComparison.InvariantCultureIgnoreCase)) {

                // ロジック情報
                LogicXlsxSheet xlsxSheet = new LogicXlsxSheet(w);

                Excel.Worksheet xlSheet = null;
                LogicSpecSheetInfo logicSpecSheetInfo = null;
                // Without opeId the active sheet is used; with one, ExcelTools.GetWorkSheet looks
                // the sheet up in the workbook.
                if (string.IsNullOrEmpty(opeId)) {
                    xlSheet = xlBook.ActiveSheet as Excel.Worksheet;
                }
                else {
                    xlSheet = ExcelTools.GetWorkSheet(xlBook, opeId);
                }
                // When no worksheet is found, the parameter is still returned, with null sheet
                // info but the sheet name list filled.
                if (xlSheet != null) {
                    logicSpecSheetInfo = xlsxSheet.Parse(xlSheet);
                    // A parsed logic ID is stored as an L history entry together with its name.
                    if (!string.IsNullOrEmpty(logicSpecSheetInfo.logicID)) {
                        // 履歴情報設定
                        AddHistoryModule("L", logicSpecSheetInfo.logicID, logicSpecSheetInfo.logicNm, true);
                    }
                }

                // lstSheetNm holds every operation sheet in the workbook, not only the selected
                // one.
                CG_Logic.SrchParam oSrchParm = new CG_Logic.SrchParam() {
                    oLogicSpecSheetInfo = logicSpecSheetInfo,
                    lstSheetNm = GetLogicSheetNmLst(xlBook)
                };

                return oSrchParm;
            }

            if (!silenceFlg) {
                Env.ShowErr("オペレション実装仕様書を開き、対象のオペレションシートをクリックして、操作してください。", null, funNm);
            }
            return null;
        }

        /// <summary>
        /// オペレション実装仕様書のオペレションシート名の一覧
        /// </summary>
        private static List<string> GetLogicSheetNmLst(Excel.Workbook xlBook) {
            List<string> sheetNmlst = new List<string>();
            foreach (Excel.Worksheet wk in xlBook.Worksheets) {
                // A sheet is an operation sheet when cell A1 shows "*" and cell D1 shows "L".
                Excel.Range rng1_A = wk.Cells[1, 1] as Excel.Range;
                Excel.Range rng1_D = wk.Cells[1, 4] as Excel.Range;
                // Text is the cell's displayed text, so the comparison uses what is shown rather
                // than the raw value.
                if ((rng1_A.Text as string) == "*"
                    && (rng1_D.Text as string) == "L") {
                    sheetNmlst.Add(wk.Name);
                }
            }
            return sheetNmlst;
        }

        /// <summary>
        /// コード生成_ロジック用：Main
        /// </summary>
        /// <param name="w"></param>
        /// <param name="oCG_Logic"></param>
        /// <param name="lstTrgtCodeTmplt"></param>
        /// <param name="oSrchParm"></param>
        /// <returns></returns>
        private List<CodeTemplate> GenCode_Logic_Exec(string funNm, Workspace w, CG_Logic oCG_Logic, List<CodeTemplate> lstTrgtCodeTmplt, CG_Logic.SrchParam oSrchParm) {
            // Unlike the table and panel paths, this path checks dialogTALNORIOTreeModel for null, so
            // it can run before the tree dialog exists.
            if ((dialogTALNORIOTreeModel != null) && (oSrchParm != null)) {
                dialogTALNORIOTreeModel.SetCurrentObject(oSrchParm);
            }
            if (oSrchParm != null) {
                // ロジックテンプレートの取得
                if (lstTrgtCodeTmplt == null) {
                    oCG_Logic.Srch(oSrchParm.oLogicSpecSheetInfo, oSrchParm.lstSheetNm, true);
                }
                else {
                    oCG_Logic.Srch(oSrchParm.oLogicSpecSheetInfo, oSrchParm.lstSheetNm, true, lstTrgtCodeTmplt);
                }
            }
            else {
                // With neither parameter nor target list, no search runs before CodeGen.
                if (lstTrgtCodeTmplt != null) {
                    oCG_Logic.SrchSample(lstTrgtCodeTmplt);
                }
            }

            // Unlike the table and panel paths, there is no early return for zero templates, so
            // CodeGen runs in every case.
            if (oCG_Logic.CodeTmpltTotalCount > 1) {
                dlgProgress = new DialogProgress();
                DialogProgressViewModel vm = (DialogProgressViewModel)dlgProgress.DataContext;
                dlgProgress.Show();

                vm.totalCount = oCG_Logic.CodeTmpltTotalCount;

                // 不整合情報
                w.warnings = new List<string>();
                w.ShowStatusAction = this.ShowStatusBar;
            }

            // コードの生成
            oCG_Logic.CodeGen();

            if ((dlgProgress != null) && dlgProgress.IsEnabled) {
                dlgProgress.Close();
            }

            return oCG_Logic.lstMatchedCodeTmplt;

        }

        /// <summary>
        /// テーブル名定取得
        /// </summary>
        /// <param name="wk"></param>
        /// <param name="tblNm"></param>
        /// <returns></returns>
        private bool GetTblNm_GenDataCode(Excel.Worksheet wk, ref string tblNm) {
            // Each search sheet keeps the table name in its own named table at row 2, column 0.
            // The method returns true even when that cell is empty, so callers must check the text
            // themselves.
            if (Tools.IsNamedSheet(wk, "TableSearch")) {
                tblNm = Tools.GetTabCellText(wk, "tblTInfo", 2, 0);
                return true;
            }
            else if (Tools.IsNamedSheet(wk, "ColumnSearch")) {
                // 列情報検索シート
                tblNm = Tools.GetTabCellText(wk, "tblCInfo", 2, 0);
                return true;
            }
            else if (Tools.IsNamedSheet(wk, "History")) {
                // 更新履歴シート
                tblNm = Tools.GetTabCellText(wk, "tblHistory", 2, 0);
                return true;
            }
            return false;
        }

        // 履歴情報設定
        private void InitDlgViewModel() {
            dlgViewModel = new DialogGenTableCodeViewModel();
            dlgViewModel.tabAlias = "ZM1";
            // ロジックモジュールの最後を探す
            for (int i = Env.lstHistoryModule.Count - 1; i >= 0; i--) {
                HistoryModule historyModule = Env.lstHistoryModule[i];
                if (historyModule.operTyp == "L") {
                    dlgViewModel.moduleId = historyModule.moduleId;
                    return;
                }
            }
        }

        /// <summary>
        /// Returns false on any sheet other than PanelSearch.
        /// </summary>
        private static bool GetRefreshFlg_GenPanelCode(Excel.Worksheet wk) {

            bool refreshFlg = false;
            if (Tools.IsNamedSheet(wk, "PanelSearch")) {
                Excel.Range rng = wk.Names.Item("refreshFlg", Type.Missing, Type.Missing).RefersToRange;
                // The refreshFlg named cell must hold TRUE or FALSE for the cast to bool to
                // succeed.
                refreshFlg = (bool)rng.get_Value(Type.Missing);
            }
            return refreshFlg;
        }
    }
}
