/*
 * Ribbon callback class of an Excel add-in. Ribbon_Load reads cached table info, history, know-how
 * and paste settings into the workbook. The OnAction handlers share one frame: most start with
 * Env.StartExcelProcess, every one sends exceptions to Env.ExceptionProcess and ends with
 * Env.FinallyProcess(ribbon) in finally. Fields keep dialog view models and chosen folders between
 * clicks, so a tool opened again sees its earlier state. Each call of BackGround_Process rechecks
 * button enablement and invalidates only controls whose state changed, and it pauses after an
 * error. The helpers hide and show custom context-menu items, check folder and DB settings, parse
 * project files with a hidden Excel instance, and list make.sql steps in a sheet table.
 */
using BELTETO.MelleLio.DB;
using Excel = Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using Range = Microsoft.Office.Interop.Excel.Range;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Diagnostics;
using BELTETO.MelleLio.DB.Models;
using BELTETO.MelleLio.DB.KnowHow;
using BELTETO.MelleLio.DB.DBO;

namespace MC7_DB_ASST
{

    [ComVisible(true)]
    public partial class Ribbon : IRibbonExtensibility
    {
        #region メンバ変数

        /// <summary>
        /// Set in Ribbon_Load and passed to Env.FinallyProcess by every handler; BackGround_Process
        /// does nothing while it is still null.
        /// </summary>
        private IRibbonUI ribbon;
        /// <summary>
        /// Set by unload; once true, every later call of BackGround_Process returns at once.
        /// </summary>
        private bool _unloadFlg = false;
        /// <summary>
        /// Number of BackGround_Process calls still to skip; the catch there sets it to 30, and
        /// each call counts it down by one until the checks run again at zero.
        /// </summary>
        private int wait_cnt = 0;

        #region Sheet_SelectionChange
        /// <summary>
        /// Context-menu buttons made once by AddContextMenu; a null here is what makes
        /// Sheet_SelectionChange create them, and CustomButton_Click identifies a click by
        /// comparing captions with these.
        /// </summary>
        private CommandBarButton cBtn_KH_New_Def_File = null;
        private CommandBarButton cBtn_KH_New_Spec_File = null;

        private DialogChooseKnowHowModel dialogChooseKnowHowModel = null;
        /// <summary>
        /// Know-how model loaded in Ribbon_Load and replaced by OnActionBtnReloadKnowHow;
        /// CustomButton_Click searches its items by doc_id.
        /// </summary>
        private BELTETO.MelleLio.DB.KnowHow.ModelKnowHow modelKnowHow = null;
        private List<BELTETO.MelleLio.DB.KnowHow.ModelItemEx> modelItemExLst = null;

        #endregion

        #region OnActionBtnRefresh OnActionBtnCleanWsDir

        /// <summary>
        /// Script folder last chosen in OnActionBtnCrtMakeSQLFromDir; while it is null, that method
        /// and OnActionBtnOpenScriptDir fall back to AlterTblScript.GetScriptSaveDir of the work
        /// folder.
        /// </summary>
        private DirectoryInfo _scriptDir = null;

        #endregion

        #region DialogJavaBuildPath
        private DialogJavaBuildPathViewModel dlgJavaBuildPathViewModel = new DialogJavaBuildPathViewModel();

        private DialogDBUpdateReserveViewModel dlgDBUpdateReserveViewModel = new DialogDBUpdateReserveViewModel();

        #endregion

        #region OnActionBtnOpenSQLPlus
        private DialogOpenSQLPlusModel dialogOpenSQLPlusModel = null;

        #endregion

        #region OnActionBtnMergeScripts
        private DialogMergeScriptsViewModel dlgMergeScriptsViewModel = null;
        private bool panelFlg = true;
        #endregion

        /// <summary>
        /// Progress window of OnActionBtnParseOther, kept in a field so that the catch block can
        /// close it when parsing throws.
        /// </summary>
        protected DialogProgress dlgProgress = null;

        #region OnActionSetFontName

        private List<string> lstP_colNm = null;
        private List<string> lstP_colCmmt = null;

        #endregion

        #region OnActionBtnDBTableInfoOutput
        private string _RestoreDirectory = null;

        #endregion

        #region OnActionBtnExecSelectSQL
        private DialogSQLOptionsModel dialogSQLOptionsModel = null;

        #endregion

        #region OnActionBtnOutputQueryOption_LargeData
        public Excel.Application xlApp = null;
        public List<Excel.Application> lstXlApp = new List<Excel.Application>();

        #endregion

        #region OnActionBtnTableDataGen
        private List<string> lst_latest_OtherHistory_moduleId = null;

        #endregion

        #region OnActionBtnOpenClaim

        protected DialogLogComboBox _dlgLog;

        #endregion

        #region OnActionBtnDataImport
        private DialogDataImportOptionsViewModel dlgImportModel = null;
        private Excel.Range srcRgn_Import = null;

        #endregion

        #region OnActionBtnOutputQueryOption(OnActionBtnClaimQueryGen)
        private DialogExcelCopyOptionModel dlgExcelCopyOptionModel = null;

        #endregion

        #region OnActionBtnOutputQueryOption
        private DialogXlsxPageSetupModel dlgXlsxPageSetupModel = null;

        #endregion

        #region OnActionBtnAlterTblScript

        /// <summary>
        /// Created anew by each make.sql run; its scriptFInfo and GetSQLFileInfo supply the paths
        /// that are written as links into the result table.
        /// </summary>
        private AlterTblScript alterTblScriptMaker = null;

        #endregion

        #region OnActionBtnCrtJavaCodeFromDef

        private DialogGenTableCodeViewModel dlgViewModel = null;

        #endregion

        #region OnActionBtnGetLastUpd_CF
        private List<BELTETO.MelleLio.DB.DBUpdHstInfo.TabDBUpdHist> lstTabDBUpdHist_Cur = null;

        private bool isModified_lstTabDBUpdHist_Cur = true;
        #endregion

        #region OnActionBtnCreateTALNORIO
        /// <summary>
        /// Built and wired with callbacks on the first open only; later opens reuse it and replace
        /// only its template tree.
        /// </summary>
        private DialogTALNORIOTreeModel dialogTALNORIOTreeModel = null;
        /// <summary>
        /// Last window shown; while it is still loaded, another click brings it forward instead of
        /// opening a second window.
        /// </summary>
        private DialogTALNORIOTree dlgTALNORIOTree = null;

        /// <summary>
        /// TALNORIOソース生成ツール（DialogTALNORIOTree）を開く。開いている場合は前面に出す。
        /// ビュー用クラスと処理は初回に作って使い回し、テンプレートは開くたびに読み直す。
        /// </summary>
        public void OnActionBtnCreateTALNORIO(IRibbonControl control)
        {
            string funNm = "TALNORIOソース生成ツール";
            try
            {
                Env.StartExcelProcess(funNm);
                Workspace w = Env.w;
                // The early return still passes through finally, so FinallyProcess runs on this
                // path too.
                if (dlgTALNORIOTree != null && dlgTALNORIOTree.IsLoaded)
                {
                    dlgTALNORIOTree.Activate();
                    return;
                }
                // テーブル名の入力候補のため、テーブル・列情報を読み込む
                w.oEntity.ReadTabInfosFromJSON(w, false);
                w.ReadTabColumnInfosFromJSON(false);
                // The callbacks are wired once and look up Env.w each time they are called rather
                // than capturing the local w.
                if (dialogTALNORIOTreeModel == null)
                {
                    dialogTALNORIOTreeModel = new DialogTALNORIOTreeModel();
                    dialogTALNORIOTreeModel.funNm = funNm;
                    dialogTALNORIOTreeModel.srchKeyDialogInputToolModel.lstVal = Env.lstHistoryTALNORIOSrchKey_Value;
                    // 操作対象：アクティブシート（テーブル・画面検索シート、ロジック実装仕様書）から取得する
                    dialogTALNORIOTreeModel.OnChooseObject = () => GetCurrentSrchParm(funNm, Env.w);
                    // 操作対象の変更：対象のモデルを読み込み、適合度を付け直す
                    dialogTALNORIOTreeModel.OnChangeObject = () =>
                    {
                        try
                        {
                            // Dispatch on the runtime type of the selected search parameter: each
                            // branch builds a new generator of the matching kind and passes the
                            // cast parameter. When nothing is selected (null) or the type is none
                            // of the three, fitness is reset with an empty template list and no
                            // object.
                            CG_Tools.ISrchParam p = GetSelectedTALNORIOSrchParam();
                            if (p is CG_Table.SrchParam)
                                LoadModelAndSetFitness(new CG_Table(Env.w, Env.confDevCoid), (CG_Table.SrchParam)p);
                            else if (p is CG_Panel.SrchParam)
                                LoadModelAndSetFitness(new CG_Panel(Env.w, Env.confDevCoid), (CG_Panel.SrchParam)p);
                            else if (p is CG_Logic.SrchParam)
                                LoadModelAndSetFitness(new CG_Logic(Env.w, Env.confDevCoid), (CG_Logic.SrchParam)p);
                            else
                                dialogTALNORIOTreeModel.SetFitness(new List<CodeTemplate>(), null);
                        }
                        catch (Exception exc)
                        {
                            // Errors are reported here, so an exception does not leave the
                            // callback and reach the dialog.
                            Env.ExceptionProcess(funNm, exc);
                        }
                    };
                    // 入力候補：テーブル名・コメントの部分一致
                    dialogTALNORIOTreeModel.OnSelectTableInfo = (tblNm) =>
                        Env.w.oEntity.dictTableInfo.Values.Where(t => BELTETO.MelleLio.DB.Tools.compareVal(true, tblNm, null, new string[] { t.tbl_nm, t.cmmt })).ToList();
                    // Panel candidates: null when no panel file is found for the id, otherwise a
                    // search parameter built from that single id.
                    dialogTALNORIOTreeModel.OnSelectPanelDefs = (pnlId) =>
                        ParseSpecDir.GetPanelFile(Env.w, pnlId) == null ? null : GenCode_CreatePanelSrchParam(funNm, Env.w, new string[] { pnlId });
                    // ロジック実装仕様書のオペレション（A1が「*」、D1が「L」のシート）
                    dialogTALNORIOTreeModel.OnSelectLogicOpeId = (logicId) =>
                    {
                        // With no file, or a file that no longer exists, the caller gets an empty
                        // list of sheet names rather than null.
                        FileInfo fileInfo = ParseSpecDir.GetPanelFile(Env.w, logicId);
                        if (fileInfo == null || !fileInfo.Exists)
                        {
                            return new List<string>();
                        }
                        // A separate hidden Excel instance opens the spec workbook; finally quits
                        // and releases it even when reading the sheet names throws.
                        Excel.Application xlApp2 = new Excel.Application();
                        try
                        {
                            xlApp2.Visible = false;
                            return GetLogicSheetNmLst(ExcelTools.GetWorkBook(xlApp2, fileInfo.FullName, false, true));
                        }
                        finally
                        {
                            xlApp2.Quit();
                            Marshal.ReleaseComObject(xlApp2);
                        }
                    };
                    // 入力値から操作対象を決める
                    dialogTALNORIOTreeModel.OnChooseTableInfo = (tblNm) =>
                    {
                        // Gives back the table info only when the table is known and a search
                        // parameter could be built and selected; otherwise null, which the dialog
                        // receives as no match.
                        TableInfo tInfo = Env.w.oEntity.GetTableInfo(tblNm, false);
                        return tInfo != null && SetCurrentTALNORIOObject(GenCode_CreateTableSrchParam(funNm, tInfo.tbl_nm)) != null ? tInfo : null;
                    };
                    // Input may hold several comma-separated ids, e.g. "P1,P2" gives two ids; the
                    // built parameter is selected only when it is not null.
                    dialogTALNORIOTreeModel.OnChoosePanelObject = (pnlId) =>
                        SetCurrentTALNORIOObject(GenCode_CreatePanelSrchParam(funNm, Env.w, pnlId.Split(',')));
                    dialogTALNORIOTreeModel.OnChooseLogicObject = (logicOpe) =>
                        SetCurrentTALNORIOObject(GenCode_CreateLogicSrchParam(funNm, Env.w, logicOpe.Split(',')));
                    // コード生成：テンプレートの key1 に応じてテーブル・画面・ロジックのソースを作る（同じ種類の操作対象があれば使う）
                    dialogTALNORIOTreeModel.OnGenCode = (lstTreeItm) =>
                    {
                        // The key1 of the first template alone decides the kind of code for the
                        // whole list; an empty list or a null first entry does nothing.
                        List<CodeTemplate> lstTmplt = DialogTALNORIOTreeItem.GetTmpltLst(lstTreeItm);
                        if (lstTmplt.Count == 0 || lstTmplt[0] == null)
                        {
                            return;
                        }
                        // Wait cursor for the generation; finally restores the default cursor even
                        // when generation throws.
                        Globals.ThisWorkbook.Application.Cursor = XlMousePointer.xlWait;
                        try
                        {
                            Workspace w2 = Env.w;
                            // The selected object is used only when its type matches key1: the
                            // as-casts below give null for a mismatch or no selection, so
                            // LoadModel is skipped and the Exec method receives null.
                            CG_Tools.ISrchParam p = GetSelectedTALNORIOSrchParam();
                            string key1 = lstTmplt[0].key1;
                            List<CodeTemplate> lstMatched;
                            // key1 "P" builds panel code, "L" logic code, and any other value,
                            // null included, table code.
                            if (key1 == "P")
                            {
                                CG_Panel oCG_Panel = new CG_Panel(w2, Env.confDevCoid);
                                CG_Panel.SrchParam pp = p as CG_Panel.SrchParam;
                                if (pp != null) oCG_Panel.LoadModel(pp.oModelPanelSrch, pp.refreshFlg, Env.confDevCoid);
                                lstMatched = GenCode_Panel_Exec(funNm, w2, oCG_Panel, lstTmplt, pp);
                            }
                            else if (key1 == "L")
                            {
                                CG_Logic oCG_Logic = new CG_Logic(w2, Env.confDevCoid);
                                CG_Logic.SrchParam lp = p as CG_Logic.SrchParam;
                                if (lp != null) oCG_Logic.LoadModel(lp.oLogicSpecSheetInfo, lp.lstSheetNm, Env.confDevCoid);
                                lstMatched = GenCode_Logic_Exec(funNm, w2, oCG_Logic, lstTmplt, lp);
                            }
                            else
                            {
                                CG_Table oCG_Table = new CG_Table(w2, Env.confDevCoid);
                                CG_Table.SrchParam tp = p as CG_Table.SrchParam;
                                if (tp != null) oCG_Table.LoadModel(tp.tblNm, Env.confDevCoid);
                                lstMatched = GenCode_Table_Exec(funNm, w2, oCG_Table, lstTmplt, tp);
                            }
                            // Reference counts are raised only when generation returned at least
                            // one matched template.
                            if (lstMatched != null && lstMatched.Count > 0)
                            {
                                dialogTALNORIOTreeModel.SetReferenceCount(lstMatched);
                            }
                        }
                        catch (Exception exc)
                        {
                            Env.ExceptionProcess(funNm, exc);
                        }
                        finally
                        {
                            Globals.ThisWorkbook.Application.Cursor = XlMousePointer.xlDefault;
                        }
                    };
                }

                // テンプレートは開くたびに読み直す（版に合わないものは除く）
                DialogTALNORIOTreeRoot dialogTALNORIOTreeRoot = new DialogTALNORIOTreeRoot(MCVerTools.GetVerNum(w.MCVer, true));
                // The root is built new on each open with the version number from w.MCVer; its
                // template list and root children replace what the reused model held before.
                dialogTALNORIOTreeRoot.LoadTmpltAll();
                dialogTALNORIOTreeModel.lstCdTemplateAll = dialogTALNORIOTreeRoot.lstCdTemplateAll;
                dialogTALNORIOTreeModel.TreeItems = dialogTALNORIOTreeRoot.rootNode.Children;
                // Reference counts are seeded from history first, then fitness is cleared with an
                // empty list and no object, so the tree opens with no operation target applied.
                dialogTALNORIOTreeModel.InitRefCountByHistory();
                dialogTALNORIOTreeModel.SetFitness(new List<CodeTemplate>(), null);
                // A new window on every open, bound to the reused model; Show is modeless, so the
                // method returns at once, finally runs FinallyProcess, and the callbacks above run
                // later from the window.
                dlgTALNORIOTree = new DialogTALNORIOTree();
                dlgTALNORIOTree.DataContext = dialogTALNORIOTreeModel;
                dlgTALNORIOTree.ShowActivated = true;
                dlgTALNORIOTree.ShowInTaskbar = true;
                dlgTALNORIOTree.Show();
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

        /// <summary>選択中の操作対象（ない場合は null）</summary>
        private CG_Tools.ISrchParam GetSelectedTALNORIOSrchParam()
        {
            // The selection is a title that keys dictSrchParam; an empty title or one missing from
            // the dictionary yields null.
            string title = dialogTALNORIOTreeModel.SelectedObjectTitle;
            if (string.IsNullOrEmpty(title) || !dialogTALNORIOTreeModel.dictSrchParam.ContainsKey(title))
            {
                return null;
            }
            return dialogTALNORIOTreeModel.dictSrchParam[title];
        }

        /// <summary>操作対象があれば選択する</summary>
        private CG_Tools.ISrchParam SetCurrentTALNORIOObject(CG_Tools.ISrchParam p)
        {
            // A null parameter is returned unchanged and selects nothing, so callers test the
            // result to learn whether a target was set.
            if (p != null)
            {
                dialogTALNORIOTreeModel.SetCurrentObject(p);
            }
            return p;
        }
        #endregion
        #region OnActionBtnExecTriSQL
        ExeMakeSQLScript oExeMakeSQLScript = null;
        private List<BELTETO.MelleLio.DB.CompareList.CompLstTriggRslt> lstChkTriRslt = null;
        #endregion

        #region OnActionShow_SpecRefPaste

        private DialogSpecRefPasteViewModel dlgSpecRefPasteViewModel = null;


        #endregion

        #region OnActionBtnGetLastUpd_GCG

        private DialogGCGTreeModel dialogGCGTreeModel = null;
        private DialogGCGTree dlgGCGTree = null;
        private DialogChooseGCGModel dlgChooseGCGModel = null;

        #endregion

        #region DM連携

            private DialogSvnLogExportOptionsViewModel dlgSvnLogExportOptionsViewModel = null;
        protected SvnSyn_Window winSvnSyn = null;

        #endregion

        #endregion

        #region IRibbonExtensibility メンバー

        public string GetCustomUI(string ribbonID)
        {
            // The ribbon markup comes from the embedded resource with this name.
            return GetResourceText("MC7_DB_ASST.Ribbon.xml");
        }

        #endregion

        #region イベント

        public void Ribbon_Load(Microsoft.Office.Core.IRibbonUI ribbonUI)
        {
            string funNm = "Ribbon_Load";
            // Stored first, so that FinallyProcess below and later handlers can refresh the
            // ribbon.
            ribbon = ribbonUI;
            Env.SetValidationFlg();
            Env.initDisplay();

            // Called before the try, so an exception from this call is not handled by this
            // method's catch.
            Env.CheckParseInfo(true);

            try
            {
                // Screen updating and events are turned off while history, know-how and paste
                // settings are written to the sheets.
                Globals.ThisWorkbook.Application.ScreenUpdating = false;
                Globals.ThisWorkbook.Application.EnableEvents = false;

                Workspace w = Env.w;

                w.oEntity.ReadTabInfosFromJSON(w, false);

                Env.LoadHistoryAll();
                DisplayHistory(w);
                DisplayOtherHistory();

                // The know-how JSON path must be set before LoadKnowHow reads it; the loaded model
                // stays in modelKnowHow for the context menu.
                ModelKnowHow.SetKnowHowJsonFile(Env.confKnowHowFile);
                modelKnowHow = Env.LoadKnowHow();
                DisplayKnowHow(w, modelKnowHow);
                SpecRefPaste oSpecRefPasteSetting = Env.LoadSpecRefPasteSetting();
                DisplaySpecRefPasteSetting(w, oSpecRefPasteSetting);
            }
            catch (Exception ex)
            {
                Env.ExceptionProcess(funNm, ex);
            }
            finally
            {
                Env.FinallyProcess(ribbon);
            }
        }

        public void unload()
        {
            this._unloadFlg = true;
        }

        public void BackGround_Process()
        {
            if (_unloadFlg)
            {
                return;
            }

            // Counts down once per call; after an error sets 30, the first 29 calls skip the
            // checks and the 30th runs them again.
            if (wait_cnt > 0)
                wait_cnt--;

            try
            {
                // Skipped while the ribbon is not loaded yet, while a handler has Env.busy set, or
                // during the error pause.
                if (ribbon != null && !Env.busy && wait_cnt == 0)
                {
                    Boolean isE = false;

                    {
                        isE = Tools.btnOpenExcel_GetEnabled();
                        // Only a change of state invalidates, which makes the ribbon ask the
                        // getEnabled callbacks again; these three controls share the one flag.
                        if (isE != Env.btnOpenExcel_Enable)
                        {
                            Env.btnOpenExcel_Enable = isE;
                            ribbon.InvalidateControl("btnOpenExcel");
                            ribbon.InvalidateControl("btnOpenExcel_Clone");
                            ribbon.InvalidateControl("btnOpenDBDefDir");
                        }
                    }

                    {
                        isE = Tools.btnExecTriSQL_GetEnabled();
                        if (isE != Env.btnExecTriSQL_Enable)
                        {
                            Env.btnExecTriSQL_Enable = isE;
                            ribbon.InvalidateControl("btnExecTriSQL");
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.WriteLine(ex.ToString(), Log.MessageType_ERROR);
                wait_cnt = 30; // error continued. lock system. don't update the ribbon.
            }
        }

        #region ヘルパー

        public void Sheet_SelectionChange(Microsoft.Office.Interop.Excel.Range Target)
        {
            // Context menu of list ranges; its custom items are created on the first selection
            // change.
            Microsoft.Office.Core.CommandBar oCB = Target.Application.CommandBars["List Range Popup"];

            if (this.cBtn_KH_New_Def_File == null)
            {
                AddContextMenu(Target, oCB);
            }

            // On every selection all items tagged CustomMenuID are hidden first, so only what the
            // sheet check below turns on is shown.
            foreach (Microsoft.Office.Core.CommandBarControl ctrl in oCB.Controls)
            {
                if (ctrl.Tag == "CustomMenuID")
                {
                    ctrl.Visible = false;
                }
            }

            Microsoft.Office.Interop.Excel.Worksheet oWSheet = Env.ActiveSheet;

            // On the KnowHow sheet the def-file item shows when cell (1, 7) of tblKnowHow has a
            // "." after its first character, e.g. "A.B" shows it while ".B" or "AB" does not.
            if (Tools.IsNamedSheet(oWSheet, "KnowHow"))
            {
                string str = Tools.GetTabCellText(oWSheet, "tblKnowHow", 1, 7);
                if (!string.IsNullOrEmpty(str) && str.IndexOf(".") > 0)
                {
                    this.cBtn_KH_New_Def_File.Visible = true;
                    this.cBtn_KH_New_Spec_File.Visible = false;
                }
            }
        }

        /// <summary>
        /// 「List Range Popup」にナレッジファイルを開くボタン（CustomMenuID）を追加する。
        /// </summary>
        private void AddContextMenu(Microsoft.Office.Interop.Excel.Range Target, Microsoft.Office.Core.CommandBar oCB)
        {
            // The last argument true adds the control as temporary; both items start hidden, carry
            // the CustomMenuID tag that Sheet_SelectionChange hides, and share one click handler.
            this.cBtn_KH_New_Def_File = (CommandBarButton)oCB.Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
            this.cBtn_KH_New_Def_File.Caption = "ナレッジ定義ファイルを開く";
            this.cBtn_KH_New_Spec_File = (CommandBarButton)oCB.Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
            this.cBtn_KH_New_Spec_File.Caption = "ナレッジ仕様ファイルを開く";
            foreach (CommandBarButton btn in new[] { this.cBtn_KH_New_Def_File, this.cBtn_KH_New_Spec_File })
            {
                btn.Tag = "CustomMenuID";
                btn.Visible = false;
                btn.Click += CustomButton_Click;
            }
        }

        private void CustomButton_Click(Microsoft.Office.Core.CommandBarButton ctrl, ref bool cancelDefault)
        {
            Worksheet oWSheet = Env.ActiveSheet;

            // The clicked item is identified by caption. doc_id is the text after the first "." of
            // the cell that Sheet_SelectionChange tested, e.g. "X.123" gives "123"; with no dot
            // IndexOf is -1 and the whole text is used.
            if (ctrl.Caption == this.cBtn_KH_New_Def_File.Caption
                    || ctrl.Caption == this.cBtn_KH_New_Spec_File.Caption)
            {
                string str = Tools.GetTabCellText(oWSheet, "tblKnowHow", 1, 7);
                string doc_id = str.Substring(str.IndexOf(".") + 1);
                if (modelKnowHow != null)
                {
                    // Only the first item with that doc_id is opened; the loop then ends through
                    // return or break.
                    foreach (ModelItemEx oItemEx in modelKnowHow.itmExLst)
                    {
                        if (oItemEx.oItem.doc_id == doc_id)
                        {
                            if (ctrl.Caption == this.cBtn_KH_New_Def_File.Caption)
                            {
                                this.ViewOrCreateFile(oItemEx.FullName);
                            }
                            if (ctrl.Caption == this.cBtn_KH_New_Spec_File.Caption)
                            {
                                this.ViewOrCreateFile(oItemEx.FullName);
                                return;
                            }
                            break;
                        }
                    }
                }
            }
        }

        private void ViewOrCreateFile(string fullNm)
        {
            FileInfo fInfo = new FileInfo(fullNm);
            // An existing file is passed as argument to the browser executable named in the call.
            // For a missing file the user is asked; on OK an empty file is created and then opened
            // through its default file association.
            if (fInfo.Exists)
            {
                Process.Start("chrome.exe", fInfo.FullName);
                return;
            }
            else
            {
                if (System.Windows.Forms.MessageBox.Show(string.Format("MSG-301: {0}が見つかりません。作成しますか？"
                            , fInfo.Name), null,
                            System.Windows.Forms.MessageBoxButtons.OKCancel,
                            System.Windows.Forms.MessageBoxIcon.Exclamation)
                        == System.Windows.Forms.DialogResult.OK)
                {
                    fInfo.CreateText().Close();
                    Process.Start(fInfo.FullName);
                }
            }
        }

        #endregion

        #region MCFrm_DB_資料実装シート_頭メニュー

        public void OnActionBtnReloadKnowHow(IRibbonControl control)
        {
            string funNm = "KnowHowリフレッシュ";

            Workspace w = Env.w;

            try
            {
                // Created once: the candidates are the configured files, plus the current file
                // when it is not among them, so it is never listed twice.
                if (this.dialogChooseKnowHowModel == null)
                {
                    this.dialogChooseKnowHowModel = new DialogChooseKnowHowModel();
                    this.dialogChooseKnowHowModel.knowHowFileNm = Env.confKnowHowFile;
                    if (Env.confKnowHowFiles != null && Env.confKnowHowFiles.Length > 0)
                    {
                        foreach (string knowHowFileNm in Env.confKnowHowFiles)
                        {
                            this.dialogChooseKnowHowModel.lstKnowHowFileNm.Add(knowHowFileNm);
                        }
                    }
                    if (!this.dialogChooseKnowHowModel.lstKnowHowFileNm.Contains(Env.confKnowHowFile))
                    {
                        this.dialogChooseKnowHowModel.lstKnowHowFileNm.Add(Env.confKnowHowFile);
                    }
                }

                DialogChooseKnowHow window = new DialogChooseKnowHow();
                window.DataContext = this.dialogChooseKnowHowModel;

                // Excel's main window becomes the owner of the WPF dialog so that it stays
                // attached to Excel.
                IntPtr winHwnd = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
                System.Windows.Interop.WindowInteropHelper helper =
                        new System.Windows.Interop.WindowInteropHelper(window);
                helper.Owner = winHwnd;

                // Closing with Cancel (false) leaves the current know-how unchanged.
                if (window.ShowDialog() == false)
                {
                    return;
                }

                // 選択したKnowHowファイルで再読み込みする
                if (!string.IsNullOrEmpty(this.dialogChooseKnowHowModel.knowHowFileNm))
                {
                    ModelKnowHow.SetKnowHowJsonFile(this.dialogChooseKnowHowModel.knowHowFileNm);
                    modelKnowHow = Env.LoadKnowHow();
                    DisplayKnowHow(w, modelKnowHow);

                    // With the default file in use, confKnowHowFile is cleared and saved only if
                    // it was set. Otherwise the full path of the loaded file is stored and saved
                    // only when it differs. Both branches save the current candidate list.
                    if (ModelKnowHow.IsDefault())
                    {
                        if (!string.IsNullOrEmpty(Env.confKnowHowFile))
                        {
                            Env.confKnowHowFile = null;
                            Env.confKnowHowFiles = this.dialogChooseKnowHowModel.lstKnowHowFileNm.ToArray();
                            Env.SaveKnowHowSetting();
                        }
                    }
                    else
                    {
                        if (Env.confKnowHowFile != ModelKnowHow.GetKnowHowJsonFI().FullName)
                        {
                            Env.confKnowHowFile = ModelKnowHow.GetKnowHowJsonFI().FullName;
                            Env.confKnowHowFiles = this.dialogChooseKnowHowModel.lstKnowHowFileNm.ToArray();
                            Env.SaveKnowHowSetting();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Env.ExceptionProcess(funNm, ex);
            }
            finally
            {
                Env.FinallyProcess(ribbon);
            }
        }


        public void OnActionBtnRefresh(IRibbonControl control)
        {
            string funNm = "リフレッシュ";
            try
            {
                Env.StartExcelProcess(funNm, false);

                // The entity is replaced by an empty one before CheckParseInfo(true); a false
                // result means nothing was updated and only a message is shown.
                Env.w.oEntity = new Entity();

                if (!Env.CheckParseInfo(true))
                {
                    MessageBox.Show("MSG-012: 更新がありませんでした。", funNm
                            , MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                Env.ExceptionProcess(funNm, ex);
            }
            finally
            {
                Env.FinallyProcess(ribbon);
            }
        }

        public void OnActionBtnCleanWsDir(IRibbonControl control)
        {
            string funNm = "作業フォルダクリーン";

            try
            {
                Env.StartExcelProcess(funNm, false);

                // Order: delete the MC7_DB work folder with its subfolders, reset the entity, run
                // CheckParseInfo(true), then delete the MC7SRC work folder.
                DirectoryInfo wsDirInfo = new DirectoryInfo(Env.w.workFolder_MC7_DB);
                if (wsDirInfo.Exists)
                {
                    wsDirInfo.Delete(true);
                }

                Env.w.oEntity = new Entity();

                Env.CheckParseInfo(true);

                wsDirInfo = Env.w.GetWorkFolderInfo_MC7SRC();
                if (wsDirInfo.Exists)
                {
                    wsDirInfo.Delete(true);
                }

                MessageBox.Show("MSG-010: 処理完了しました。", funNm
                            , MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                Env.ExceptionProcess(funNm, ex);
            }
            finally
            {
                Env.FinallyProcess(ribbon);
            }
        }

        public bool btn_Normal_GetEnabled(IRibbonControl control)
        {
            // getEnabled callback: enabled only while Env reports that the table info JSON exists.
            return Env.hasTableInfosJson;
        }

        public bool btn_Enterprise_GetEnabled(IRibbonControl control)
        {
            // Env.validationFlg is set by Env.SetValidationFlg, which Ribbon_Load calls.
            if (Env.validationFlg)
            {
                return true;
            }
            return false;
        }

        protected bool CheckWsFolder(string funNm)
        {
            // An empty setting is checked before existence; each failure shows the error at the
            // named range confWsFolder and returns false so that the caller stops.
            if (string.IsNullOrEmpty(Env.confWsFolder))
            {
                Env.ShowErr(string.Format("MSG-102: {0}を設定してください。", "mcframe プロジェクトフォルダ"), Env.ThisBook.Names.Item("confWsFolder").RefersToRange, funNm);
                return false;
            }
            if (!new DirectoryInfo(Env.confWsFolder).Exists)
            {
                Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。", "mcframe プロジェクトフォルダ"), Env.ThisBook.Names.Item("confWsFolder").RefersToRange, funNm);
                return false;
            }
            return true;
        }

        protected bool CheckDBSetting(string funNm)
        {
            // Server, user name and password are checked in that order and the first empty one is
            // reported; a connection test runs only when all three are set.
            if (string.IsNullOrEmpty(Env.confDBServer))
            {
                Env.ShowErr(string.Format("MSG-102: {0}を設定してください。", "DBサーバー接続設定・Oracleサーバー"), Env.ThisBook.Names.Item("confDBServer").RefersToRange, funNm);
                return false;
            }
            if (string.IsNullOrEmpty(Env.confDBUserNm))
            {
                Env.ShowErr(string.Format("MSG-102: {0}を設定してください。", "DBサーバー接続設定・ユーザー名"), Env.ThisBook.Names.Item("confDBUserNm").RefersToRange, funNm);
                return false;
            }
            if (string.IsNullOrEmpty(Env.confDBPwd))
            {
                Env.ShowErr(string.Format("MSG-102: {0}を設定してください。", "DBサーバー接続設定・パスワード"), Env.ThisBook.Names.Item("confDBPwd").RefersToRange, funNm);
                return false;
            }
            else
            {
                MCFrmDB oMCFrmDB = new MCFrmDB(Env.confDBUserNm, Env.confDBPwd, Env.confDBServer);
                string errmsg = oMCFrmDB.ConnTest();
                // A non-empty text from ConnTest means failure; server and schema are appended to
                // the error shown.
                if (!string.IsNullOrEmpty(errmsg))
                {
                    Env.ShowErr(errmsg + string.Format("\nDBサーバー：{0}\nスキーマ：{1}", Env.confDBServer, Env.confDBUserNm), Env.ThisBook.Names.Item("confDBServer").RefersToRange, funNm);
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region 資料（開発）ﾌｧｲﾙ_頭メニュー

        public void OnActionBtnOpenWsDir(IRibbonControl control)
        {
            string funNm = "MCフォルダ開き";

            try
            {
                Env.StartExcelProcess(funNm);

                if (!CheckWsFolder(funNm)) return;

                DirectoryInfo wsDirInfo = new DirectoryInfo(Env.confWsFolder);
                // Passing a folder path to Process.Start opens it in the shell's file browser.
                Process.Start(wsDirInfo.FullName);
            }
            catch (Exception ex)
            {
                Env.ExceptionProcess(funNm, ex);
            }
            finally
            {
                Env.FinallyProcess(ribbon);
            }
        }

        public void OnActionBtnParseOther(IRibbonControl control)
        {
            string funNm = "DB実装以外の解析";
            // Declared outside try so that finally can quit and release the instance even when
            // parsing throws.
            Excel.Application oXlApp = null;

            try
            {
                Env.StartExcelProcess(funNm, true);

                if (!CheckWsFolder(funNm)) return;

                // Cancel returns before anything is read; finally still runs.
                if (MessageBox.Show(string.Format("MSG-002: {0}を進めますか ?", string.Format("mcframe プロジェクトフォルダ[{0}]下のリストロジック、Panel実装仕様書、Sql_MC.java、Query_MC.java ファイル解析", Env.confWsFolder))
                            , funNm
                            , MessageBoxButtons.OKCancel, MessageBoxIcon.Question)
                        == DialogResult.Cancel)
                {
                    return;
                }

                Globals.ThisWorkbook.Application.StatusBar = "Parsing";

                dlgProgress = new DialogProgress();
                DialogProgressViewModel vmKpi = (DialogProgressViewModel)dlgProgress.DataContext;

                dlgProgress.Show();

                var w = Env.w;

                // Cached table, column, SQL file and SQL parse infos are loaded before parsing;
                // warnings start empty for this run.
                w.oEntity.ReadTabInfosFromJSON(w, false);

                w.ReadTabColumnInfosFromJSON(false);
                w.ReadSQLFileInfosFromJSON(true);
                w.ReadSQLParseInfosFromJSON(true);
                w.warnings = new List<string>();
                // The parsers report progress through this callback, which writes to Excel's
                // status bar.
                w.ShowStatusAction = (str) =>
                {
                    ShowStatusBar(str);
                };

                int cnt1 = 0;
                int cnt2 = 0;
                int cnt3 = 0;
                int cnt4 = 0;
                // The GetMaxRow pass only counts work; the four counts add up to the progress
                // total, e.g. 10 + 20 + 5 + 5 gives 40.
                cnt1 = ParseListLogic.Parse(w, ParseCommon.ParseType.GetMaxRow);
                cnt2 = ParseSpecDir.Parse(w, ParseCommon.ParseType.GetMaxRow);
                cnt3 = ParseSrcDir_SQLMC.Parse(w, ParseCommon.ParseType.GetMaxRow);
                cnt4 = ParseSrcDir_QueryMC.Parse(w, ParseCommon.ParseType.GetMaxRow);
                vmKpi.totalCount = cnt1 + cnt2 + cnt3 + cnt4;

                {
                    // A hidden Excel instance is created from its COM class id; the parsers reach
                    // it through w.xlApp only during the Parse pass, and it is cleared from w
                    // afterwards.
                    const string excelTypeID = @"00024500-0000-0000-C000-000000000046";
                    System.Type xlAppType = System.Type.GetTypeFromCLSID(new System.Guid(excelTypeID));
                    oXlApp = (Microsoft.Office.Interop.Excel.Application)Activator.CreateInstance(xlAppType);
                    oXlApp.Visible = false;

                    w.xlApp = oXlApp;

                    ParseSpecDir.Parse(w, ParseCommon.ParseType.Parse);
                    ParseListLogic.Parse(w, ParseCommon.ParseType.Parse);
                    ParseSrcDir_SQLMC.Parse(w, ParseCommon.ParseType.Parse);
                    ParseSrcDir_QueryMC.Parse(w, ParseCommon.ParseType.Parse);

                    w.xlApp = null;
                }

                dlgProgress.Close();

                // The two JSON writes run in the background while the completion message is open;
                // Wait afterwards rethrows a failure of either as an AggregateException, which the
                // catch below reports.
                var t1 = Task.Run(() =>
                {
                    w.WriteEntity_ListLogic_JSON();
                });
                var t2 = Task.Run(() =>
                {
                    w.WriteEntity_SQLParseInfo_JSON();
                });

                MessageBox.Show("MSG-010: 処理完了しました。", funNm
                            , MessageBoxButtons.OK, MessageBoxIcon.Information);

                t1.Wait();
                t2.Wait();

                // On a version change the stored parse version becomes major.minor of this
                // assembly's file version, e.g. 3 and 12 give "3.12".
                if (w.oParseVer.hasOtherParseVerChanged())
                {
                    FileVersionInfo fVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(
                                System.Reflection.Assembly.GetExecutingAssembly().Location);
                    w.oParseVer.OtherParseVer = fVersionInfo.FileMajorPart.ToString() + "." + fVersionInfo.FileMinorPart.ToString();
                    Env.w.SaveParseVerToJSON(w.oParseVer);
                }

                w.WriteEntity_SQLFile_JSON();
            }
            catch (Exception ex)
            {
                // The progress window is closed before the error is reported, if it is still
                // active.
                if (dlgProgress != null && dlgProgress.IsActive)
                {
                    dlgProgress.Close();
                }
                Env.ExceptionProcess(funNm, ex);
            }
            finally
            {
                if (oXlApp != null)
                {
                    oXlApp.Quit();
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(oXlApp);
                    oXlApp = null;
                }
                Env.FinallyProcess(ribbon);
            }
        }

        public void OnActionBtnOpenDBDefDir(IRibbonControl control)
        {
            string funNm = "DBDefフォルダ開き";
            try
            {
                Env.StartExcelProcess(funNm);

                if (!CheckWsFolder(funNm))
                {
                    return;
                }

                string str = string.Empty;
                Worksheet oWSheet = Env.ActiveSheet;

                // The function name is read from the active sheet: cell (7, 0) of tblTInfo, (5, 0)
                // of tblCInfo or (5, 0) of tblHistory. On any other sheet it stays empty, and the
                // user is asked to set the function.
                if (Tools.IsNamedSheet(oWSheet, "TableSearch"))
                {
                    str = Tools.GetTabCellText(oWSheet, "tblTInfo", 7, 0);
                }
                else if (Tools.IsNamedSheet(oWSheet, "ColumnSearch"))
                {
                    str = Tools.GetTabCellText(oWSheet, "tblCInfo", 5, 0);
                }
                else if (Tools.IsNamedSheet(Env.ActiveSheet, "History"))
                {
                    str = Tools.GetTabCellText(oWSheet, "tblHistory", 5, 0);
                }

                if (!string.IsNullOrEmpty(str))
                {
                    // The folder comes from GetSubProjDBFolder of the function name read above.
                    DirectoryInfo wsDirInfo = new DirectoryInfo(
                                Env.w.GetSubProjDBFolder(str));
                    Process.Start(wsDirInfo.FullName);

                }
                else
                {
                    Env.ShowErr(string.Format("MSG-102: {0}を設定してください。", "機能"), null, funNm);
                    return;
                }
            }
            catch (Exception ex)
            {
                Env.ExceptionProcess(funNm, ex);
            }
            finally
            {
                Env.FinallyProcess(ribbon);
            }
        }

        public void OnActionBtnOpenMCSQLDir(IRibbonControl control)
        {
            string funNm = "SQLフォルダ開き";
            try
            {
                Env.StartExcelProcess(funNm);

                if (!CheckWsFolder(funNm))
                {
                    return;
                }

                DirectoryInfo wsDirInfo_MCSRC_SQL = Env.w.GetWorkFolderInfo_MC7SRC_SQL();
                // Opened only when it exists; otherwise an error shows the full path.
                if (wsDirInfo_MCSRC_SQL.Exists)
                    Process.Start(wsDirInfo_MCSRC_SQL.FullName);
                else
                {
                    Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。", wsDirInfo_MCSRC_SQL.FullName), null, funNm);
                }
            }
            catch (Exception ex)
            {
                Env.ExceptionProcess(funNm, ex);
            }
            finally
            {
                Env.FinallyProcess(ribbon);
            }
        }
        #endregion

        #region Ribbon3_頭メニュー

        public void OnActionBtnOpenInstallDir(IRibbonControl control)
        {
            string funNm = "インストールフォルダ開き";
            try
            {
                Env.StartExcelProcess(funNm);

                // Base directory of the current AppDomain, from which the add-in's assemblies are
                // loaded.
                DirectoryInfo wsDirInfo = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                if (!wsDirInfo.Exists)
                {
                    MessageBox.Show(string.Format("MSG-101: {0}が見つかりません。", wsDirInfo.FullName), funNm
                            , MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                Process.Start(wsDirInfo.FullName);
            }
            catch (Exception ex)
            {
                Env.ExceptionProcess(funNm, ex);
            }
            finally
            {
                Env.FinallyProcess(ribbon);
            }
        }

        public void OnActionBtnOpenWkDir(IRibbonControl control)
        {
            string funNm = "DB解析結果出力フォルダ開き";
            try
            {
                Env.StartExcelProcess(funNm);

                // The configured work folder is resolved by GetWorkFolderInfo before the existence
                // check.
                DirectoryInfo wsDirInfo = BELTETO.MelleLio.DB.Tools.GetWorkFolderInfo(Env.confWkFolder);
                if (!wsDirInfo.Exists)
                {
                    MessageBox.Show(string.Format("MSG-101: {0}が見つかりません。", wsDirInfo.FullName), funNm
                            , MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                Process.Start(wsDirInfo.FullName);
            }
            catch (Exception ex)
            {
                Env.ExceptionProcess(funNm, ex);
            }
            finally
            {
                Env.FinallyProcess(ribbon);
            }
        }

        public void OnActionBtnOpenScriptDir(IRibbonControl control)
        {
            string funNm = "スクリプトフォルダ開き";

            try
            {
                Env.StartExcelProcess(funNm);

                // Prefers the folder chosen in the last make.sql run.
                if (_scriptDir != null)
                {
                    Process.Start(_scriptDir.FullName);
                }
                else
                {
                    Process.Start(AlterTblScript.GetScriptSaveDir(Env.w.workFolder).FullName);
                }
            }
            catch (Exception ex)
            {
                Env.ExceptionProcess(funNm, ex);
            }
            finally
            {
                Env.FinallyProcess(ribbon);
            }
        }

        public void OnActionBtnCrtMakeSQLFromDir(IRibbonControl control)
        {
            string funNm = "make.sql作成";
            try
            {
                Env.StartExcelProcess(funNm);

                // A null sheet stops the run before any folder is chosen.
                Worksheet wkS = getWk_MakeAlterTblSQL(funNm);
                if (wkS == null)
                {
                    return;
                }

                System.Windows.Forms.FolderBrowserDialog fbDialog = new System.Windows.Forms.FolderBrowserDialog();
                fbDialog.Description = "Scriptフォルダを選択してください。";
                // The dialog starts at the last chosen folder or the default script folder; Cancel
                // leaves _scriptDir unchanged and stops, OK keeps the choice for later runs.
                if (_scriptDir != null)
                {
                    fbDialog.SelectedPath = _scriptDir.FullName;
                }
                else
                {
                    fbDialog.SelectedPath = AlterTblScript.GetScriptSaveDir(Env.w.workFolder).FullName;
                }
                if (fbDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    _scriptDir = new DirectoryInfo(fbDialog.SelectedPath);
                }
                else
                {
                    return;
                }

                string searchPattern = "*.sql";
                // Only top-level .sql files, sorted by ordinal ignoring case, e.g. "b.sql",
                // "A.sql", "make.sql" become A.sql, b.sql; make.sql is left out of the list but
                // noted.
                string[] fs = Directory.GetFiles(_scriptDir.FullName, searchPattern, SearchOption.TopDirectoryOnly);
                Array.Sort(fs, StringComparer.OrdinalIgnoreCase);
                List<string> lstFileNm = new List<string>();
                bool hasMakeFile = false;

                foreach (string f in fs)
                {
                    FileInfo scriptFInfo = new FileInfo(f);
                    if (string.Equals(scriptFInfo.Name, "make.sql", StringComparison.OrdinalIgnoreCase))
                    {
                        hasMakeFile = true;
                        continue;
                    }
                    lstFileNm.Add(scriptFInfo.Name);
                }
                // Without any SQL file besides make.sql nothing is generated.
                if (lstFileNm.Count == 0)
                {
                    Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。", "SQLファイル"), null, funNm);
                    return;
                }
                // An existing make file is kept when the user cancels; on OK it is deleted before
                // the new one is written.
                if (hasMakeFile)
                {
                    if (System.Windows.Forms.MessageBox.Show(string.Format("MSG-305: {0}が既にありました、再作成しますか？"
                            , "Make.sql")
                            , null,
                            System.Windows.Forms.MessageBoxButtons.OKCancel,
                            System.Windows.Forms.MessageBoxIcon.Warning)
                        == System.Windows.Forms.DialogResult.Cancel)
                    {
                        return;
                    }

                    File.Delete(Path.Combine(_scriptDir.FullName, "Make.sql"));
                }

                Globals.ThisWorkbook.Application.StatusBar = "Executing ...";
                Globals.ThisWorkbook.Application.ScreenUpdating = false;

                // A new maker for the chosen folder; MakeScript gets the sorted names and returns
                // the steps that are written as rows below.
                alterTblScriptMaker = new AlterTblScript(Env.w, _scriptDir);
                List<AlterTabStep> lstAlterTabStep = alterTblScriptMaker.MakeScript(lstFileNm);

                ListObject tab = Tools.GetListObject(wkS, "tblAlterTblScript");
                Tools.InitTab(tab, 3);
                int i = 0;
                AlterTabStep.Catalog catalogId = AlterTabStep.Catalog.NULL;
                AlterTabStep.ExeStep stepId = AlterTabStep.ExeStep.NULL;
                foreach (AlterTabStep oAlterTabStep in lstAlterTabStep)
                {
                    // Rows are added in order at position i + 1, and column 1 holds that sequence
                    // number.
                    ListRow row = tab.ListRows.Add(i + 1);
                    row.Range[1] = i + 1;
                    // Catalog and step names are written only on rows where they change from the
                    // row above; catalogs A, A, B put names on rows 1 and 3. Starting from NULL
                    // gives the first row its names unless its id is NULL.
                    if (catalogId != oAlterTabStep.catalogId)
                    {
                        catalogId = oAlterTabStep.catalogId;
                        row.Range[2] = BELTETO.MelleLio.DB.AlterTabStep.GetCatalogNm(oAlterTabStep.catalogId);

                    }
                    if (stepId != oAlterTabStep.stepId)
                    {
                        stepId = oAlterTabStep.stepId;
                        row.Range[3] = BELTETO.MelleLio.DB.AlterTabStep.GetExeStep(oAlterTabStep.stepId);

                    }
                    row.Range[4] = oAlterTabStep.objNm;
                    string fNm = String.Empty;
                    // A step without a script name keeps fNm empty, so no file path is looked up
                    // for it.
                    if (!string.IsNullOrEmpty(oAlterTabStep.scriptNm))
                    {
                        fNm = alterTblScriptMaker.GetSQLFileInfo(oAlterTabStep.scriptNm).FullName;
                    }
                    Tools.SetValAndUrl(wkS, (Range)row.Range[5], oAlterTabStep.scriptNm, "-", fNm);
                    row.Range[6] = oAlterTabStep.remark;
                    i++;
                }
                // The named cell scriptNm shows and links the generated script file.
                Tools.SetValAndUrl(wkS, wkS.Names.Item("scriptNm").RefersToRange, alterTblScriptMaker.scriptFInfo.FullName, "-", alterTblScriptMaker.scriptFInfo.FullName);
            }
            catch (Exception ex)
            {
                Env.ExceptionProcess(funNm, ex);
            }
            finally
            {
                Env.FinallyProcess(ribbon);
            }
        }
        #endregion

        #endregion
    }
}
