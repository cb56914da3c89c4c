/*
 * Runs the reference copy from an operation sheet. The first press only opens that sheet; a second
 * press, made while it is the active sheet, does the work. It reads the search and copy settings,
 * searches a panel spec and a queue of logic specs, collects matching MCBizDatDL XML lines, and
 * lists every hit in the sheet's tblRef table. While listing, each hit is registered as a target
 * in dlgSpecRefPasteViewModel. Unless search-only is set or no element definitions exist, a dialog
 * lets the user check targets. Three insertion regions (panel rows, data-definition lines, logic
 * parameter rows) then run in that order. They share the workbook, save-flag and log variables,
 * and edit only the targets the user checked.
 */
using Microsoft.Office.Tools.Ribbon;
using BELTETO.MelleLio.DB;
using BELTETO.MelleLio.DB.FileParse;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace MC7_DB_ASST
{
    public partial class Ribbon
    {
        /// <summary>
        /// 参考ロジック　配置コピー
        /// </summary>
        public void OnActionBtnCopyPaste(Microsoft.Office.Core.IRibbonControl control)
        {
            // The task name is the title for every message box, and it is passed to Env's start,
            // exception and error calls.
            string taskNm = "実装仕様書参照コピー";
            Workspace w = Env.w;
            try
            {
                Microsoft.Office.Interop.Excel.Worksheet sheet = null;
                // The search runs only when the active sheet already is the operation sheet.
                // Otherwise this press only navigates to that sheet, or reports that it is
                // missing.
                if (Tools.IsNamedSheet(Env.ActiveSheet, "SpecCopyPaste"))
                {
                    sheet = Env.ActiveSheet;
                }
                else
                {
                    sheet = Tools.GetFirstNamedSheet("SpecCopyPaste");
                    if (sheet == null)
                    {
                        // MSG-101=〇〇が見つかりません。
                        Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。", "SpecCopyPasteシート"), null, taskNm);
                    }
                    else
                    {
                        // シート表示
                        sheet.Select();
                        Env.ShowInfo(string.Format("MSG-003:本機能の操作シートを開きました。操作シートの画面案内に従って操作情報を入力し、操作ボタンを再度クリックしてください。"), null, taskNm);
                    }
                    // Both branches return here, so the user fills in the sheet and presses the
                    // button again. Nothing is searched on this press.
                    return;
                }

                // Env.StartExcelProcess is paired with Env.FinallyProcess in the finally block, so
                // every return below still reaches that call.
                Env.StartExcelProcess(taskNm, true);

                // The view model is a field kept across presses. It is created on first use, and
                // its target list is cleared so that targets from an earlier run do not appear in
                // this run's dialog.
                if (dlgSpecRefPasteViewModel == null)
                {
                    dlgSpecRefPasteViewModel = new DialogSpecRefPasteViewModel();
                }
                dlgSpecRefPasteViewModel.tgts.Clear();

                // 操作シートから定義を取得
                BELTETO.MelleLio.DB.Models.SpecRefPaste srpst = GetSpecRefPasteSetting(sheet);

                // A revision-comment option beginning with "D" adds today's date.
                // StringTools.ConcatWith2 is given a space and the date in yyyy/MM/dd form. For
                // example, a comment "ABC" becomes "ABC" followed by that date.
                if (!string.IsNullOrEmpty(srpst.revCmmtOpt))
                {
                    if (srpst.revCmmtOpt.StartsWith("D"))
                    {
                        srpst.revCmmt = StringTools.ConcatWith2(srpst.revCmmt, " ", DateTime.Today.ToString("yyyy/MM/dd"), "");
                    }
                }

                // The named cell srchOnlyFlg is unboxed straight to bool, so that cell must hold
                // TRUE or FALSE. An empty cell or a text cell throws, and the outer catch handles
                // the exception.
                bool srchOnlyFlg = (bool)(sheet.Names.Item("srchOnlyFlg", Type.Missing, Type.Missing).RefersToRange.Value);

                // 画面ID・ロジックIDを入力してください。
                if (string.IsNullOrEmpty(srpst.srchModuleID))
                {
                    // The named input cell is passed with the message so the error refers to the
                    // cell the user must fill. The run stops before any file is opened.
                    Env.ShowErr(string.Format("MSG-102: {0}を設定してください。", "画面ID／ロジックID"), sheet.Names.Item("srchModuleID", Type.Missing, Type.Missing).RefersToRange, taskNm);
                    return;
                }
                // 配置箇所項名を入力してください。
                if (string.IsNullOrEmpty(srpst.srchEleNm))
                {
                    Env.ShowErr(string.Format("MSG-102: {0}を設定してください。", "配置参考項目"), sheet.Names.Item("srchEleNm", Type.Missing, Type.Missing).RefersToRange, taskNm);
                    return;
                }

                // The settings are saved as JSON only when no file of that name exists yet. An
                // existing settings file is left as it is.
                FileInfo fi = new FileInfo(Env.GetSpecRefPasteSettingFileFullName());

                // 同名ファイルが存在しないなら新規作成で保存
                if (!fi.Exists)
                {
                    BELTETO.MelleLio.DB.Tools.SaveJson(Env.GetSpecRefPasteSettingFileFullName(), srpst);
                }

                // Excel
                if (xlApp == null)
                {
                    // One Excel application, held in the xlApp field, is created on first use. It
                    // is then reused to open every spec workbook in this run and in later runs.
                    xlApp = new Microsoft.Office.Interop.Excel.Application();
                }

                // 参考ロジック一覧
                // ・パネル
                // ・ListLogic
                List<PanelSpecBlkInfo> lstPanelRsltBlk = new List<PanelSpecBlkInfo>();
                // lstListLogicParams holds panel elements that the panel search reports as
                // ListLogic parameters. Later, membership in this list decides whether output
                // names are appended to an element's row or new rows are inserted.
                List<PanelSpecEleInfo> lstListLogicParams = new List<PanelSpecEleInfo>();

                string panelId = null;
                // The panel is searched only when the module ID is a panel ID. For a logic ID,
                // panelId stays null and only the logic queue below is searched.
                if (PanelSpecFInfo.isPanelID(srpst.srchModuleID))
                {
                    // パネルを含める場合は、パネルを検索する

                    // 操作シートの検索対象
                    panelId = srpst.srchModuleID;

                    // When no panel file is found, the panel phase adds nothing and no message is
                    // shown.
                    FileInfo fPanelXlsx = ParseSpecDir.GetPanelFile(w, panelId);
                    if (fPanelXlsx != null)
                    {
                        // The workspace is given the shared Excel application before PanelXlsx
                        // parses the panel workbook.
                        w.xlApp = xlApp;
                        PanelXlsx px = new PanelXlsx(w);
                        px.Parse(null, fPanelXlsx, ParseCommon.ParseType.SPEC, false);

                        // The search object takes the block name, element name and description
                        // flag from the settings. Results are merged only when SearchPanel returns
                        // true.
                        LogicSpecFInfoSrch rp = new LogicSpecFInfoSrch(srpst.getBlkNm, srpst.getEleNm, srpst.getDescFlg);

                        if (rp.SearchPanel(px.pInfo))
                        {
                            lstPanelRsltBlk.AddRange(rp.lstPanelRsltBlk);
                            lstListLogicParams.AddRange(rp.lstListLogicParams);
                        }
                    }
                }

                string logicId = null;
                List<MCBizDatDL> lstFiles = new List<MCBizDatDL>();
                List<string> lstLogicID = new List<string>();
                List<string> lstCompletedLogicID = new List<string>();
                // The first logic ID is the module ID itself or, for a panel ID, the ID that
                // PanelSpecFInfo.GetLogicId derives from it.
                if (PanelSpecFInfo.IsLogicId(srpst.srchModuleID))
                {
                    logicId = srpst.srchModuleID;
                }
                else
                {
                    logicId = PanelSpecFInfo.GetLogicId(srpst.srchModuleID);
                }

                lstLogicID.Add(logicId);

                List<LogicSpecBlkInfo> lstLogicRsltBlk = new List<LogicSpecBlkInfo>();
                // Worklist search: lstLogicID is a first-in-first-out queue, and
                // lstCompletedLogicID records visited IDs, so each logic is processed at most
                // once. For example, if L1 has a block whose super_share_class names L2, and L2
                // has one naming L1, then L2 is queued but L1 is not re-queued, and the loop ends
                // after two passes.
                while (lstLogicID.Count > 0)
                {
                    logicId = lstLogicID[0];
                    // Remove deletes the first occurrence, which is index 0 here, because an ID is
                    // never queued twice.
                    lstLogicID.Remove(logicId);

                    // The ID is marked completed before its sheets are read, so a reference back
                    // to it from its own blocks is not queued.
                    lstCompletedLogicID.Add(logicId);

                    // 参考ロジック
                    FileInfo flogicSpec = ParseSpecDir.GetPanelFile(w, logicId);
                    if (flogicSpec != null)
                    {
                        // An already-open workbook is reused. alreadyOpened records whether this
                        // code opened the workbook itself, so that only those workbooks are closed
                        // after their sheets are read.
                        Microsoft.Office.Interop.Excel.Workbook workbook = ExcelTools.GetOpenedWorkBook(xlApp, flogicSpec.FullName, true);
                        bool alreadyOpened = true;
                        if (workbook == null)
                        {
                            alreadyOpened = false;
                            workbook = ExcelTools.OpenWorkBook(xlApp, flogicSpec.FullName, false, true);
                        }

                        // checkXlApp is called on every workbook obtained here before its sheets
                        // are read.
                        checkXlApp(workbook);

                        List<LogicSpecSheetInfo> lstLogicSheet = new List<LogicSpecSheetInfo>();
                        LogicXlsxSheet ls = new LogicXlsxSheet(w);
                        // Only sheets with "*" in A1 and "L" in D1 (row 1, column 4) are parsed as
                        // logic spec sheets. All other sheets are skipped.
                        foreach (Microsoft.Office.Interop.Excel.Worksheet sheetOpe in workbook.Worksheets)
                        {
                            Microsoft.Office.Interop.Excel.Range cell1 = sheetOpe.Cells[1, 1] as Microsoft.Office.Interop.Excel.Range;
                            Microsoft.Office.Interop.Excel.Range cell2 = sheetOpe.Cells[1, 4] as Microsoft.Office.Interop.Excel.Range;
                            if ((cell1.Text as string) == "*"
                                && (cell2.Text as string) == "L")
                            {
                                LogicSpecSheetInfo lInfo2 = ls.Parse(sheetOpe);
                                lstLogicSheet.Add(lInfo2);
                            }
                        }

                        foreach (LogicSpecSheetInfo lInfo in lstLogicSheet)
                        {
                            // A fresh search object is built for each sheet, so each sheet's
                            // result list holds only that sheet's blocks.
                            LogicSpecFInfoSrch rp = new LogicSpecFInfoSrch(srpst.getBlkNm, srpst.getEleNm, srpst.getDescFlg);

                            if (rp.SearchLogic(lInfo))
                            {
                                List<LogicSpecBlkInfo> lstRsltBlk = rp.lstLogicRsltBlk;
                                lstLogicRsltBlk.AddRange(lstRsltBlk);

                                // A block whose super_share_class names another spec queues that
                                // ID, as resolved by GetPanelOrLogicID. The ID is skipped when it
                                // is already queued or completed. This pulls parent logic into the
                                // same search.
                                foreach (LogicSpecBlkInfo blk in lstRsltBlk)
                                {
                                    if (!string.IsNullOrEmpty(blk.super_share_class))
                                    {
                                        string tmpScreenID = null;
                                        string tmpOpeID = null;
                                        string tmpEleNm = null;
                                        string tmpID = ParseSpecDir.GetPanelOrLogicID(blk.super_share_class, out tmpScreenID, out tmpOpeID, out tmpEleNm);
                                        if (!lstLogicID.Contains(tmpID)
                                            && !lstCompletedLogicID.Contains(tmpID))
                                        {
                                            lstLogicID.Add(tmpID);
                                        }
                                    }
                                }
                            }
                        }
                        // Only workbooks opened by this loop are closed. Workbooks the user
                        // already had open stay open.
                        if (!alreadyOpened) 
                        {
                            ExcelTools.Close(xlApp, workbook);
                        }

                        // 対象のフォルダのMCBizDatDL@PJ.xmlを処理する
                        DirectoryInfo dir = new DirectoryInfo(w.GetLogicSrcFolder(logicId));
                        FileInfo flogicXml = new FileInfo(Path.Combine(dir.FullName, "MCBizDatDL@PJ.xml"));
                        if (!flogicXml.Exists)
                        {
                            flogicXml = new FileInfo(Path.Combine(dir.FullName, "MCBizDatDL@MC.xml"));
                        }
                        if (flogicXml.Exists)
                        {
                            MCBizDatDL bDatDL = new MCBizDatDL();
                            bDatDL.ReadFile(flogicXml);
                            // The file is searched for the element name from the operation sheet
                            // and kept only when isMatch reports a hit.
                            bDatDL.Search(srpst.srchEleNm);
                            if (bDatDL.isMatch())
                            {
                                lstFiles.Add(bDatDL);
                            }
                        }
                    }
                }

                // 配置参考項目一覧
                Microsoft.Office.Interop.Excel.ListObject tbl = Tools.GetListObject(sheet, "tblRef");
                // tblRef is reset before any result rows are added.
                Tools.InitTab(tbl, 3);
                // rowNumCnt is both the 1-based number shown in column 1 and the position given to
                // AddEx, so rows are appended in order. After three rows, the next row is added at
                // position 4 and numbered 4.
                int rowNumCnt = 0;
                PanelSpecBlkInfo lastblkInfo = null;
                foreach (PanelSpecBlkInfo blkInfo in lstPanelRsltBlk)
                {
                    // A "■" header row with the panel ID and name is written whenever a block's
                    // panel ID differs from the previous block's.
                    if (lastblkInfo == null
                        || lastblkInfo.pInfo.id != blkInfo.pInfo.id)
                    {
                        Microsoft.Office.Interop.Excel.ListRow row = tbl.ListRows.AddEx(rowNumCnt + 1);
                        row.Range[1].Value = rowNumCnt + 1;
                        row.Range[2].Value = "■";
                        row.Range[3].Value = blkInfo.pInfo.id;
                        row.Range[4].Value = blkInfo.pInfo.nm;
                        rowNumCnt++;
                    }

                    foreach (PanelSpecEleInfo eInfo in blkInfo.lstEle)
                    {
                        // 対象の参考ロジック一覧に記載されている場合、処理済み対象から除外する
                        if (!lstListLogicParams.Contains(eInfo))
                        {
                            dlgSpecRefPasteViewModel.AddTgt("P", blkInfo.pInfo.id, blkInfo.nm, null);
                        }

                        // Each element row shows block name, data type, element name, the up/down
                        // text and the element's row number, in columns 3 to 7.
                        Microsoft.Office.Interop.Excel.ListRow row = tbl.ListRows.AddEx(rowNumCnt + 1);
                        row.Range[1].Value = rowNumCnt + 1;
                        row.Range[3].Value = blkInfo.nm;
                        row.Range[4].Value = blkInfo.dTyp;
                        row.Range[5].Value = eInfo.nm;
                        row.Range[6].Value = eInfo.GetUpDownStr(blkInfo.pInfo);
                        // A ListLogic parameter row shows its row number followed by
                        // ",ListLogic出力", which tells it apart from rows that will be inserted.
                        if (lstListLogicParams.Contains(eInfo))
                        {
                            row.Range[7].Value = StringTools.ConcatWith2(eInfo.rowNo.ToString(), ",", "ListLogic出力", "");
                        }
                        else
                        {
                            row.Range[7].Value = eInfo.rowNo;
                        }
                        rowNumCnt++;
                    }
                    lastblkInfo = blkInfo;
                }

                // Each matched data file gets a "■" header row with its folder name and a link to
                // the file. This is followed by one "+" row per matched line, holding the trimmed
                // line text and the line index.
                foreach (MCBizDatDL bDatDL in lstFiles)
                {
                    Microsoft.Office.Interop.Excel.ListRow row = tbl.ListRows.AddEx(rowNumCnt + 1);
                    row.Range[1].Value = rowNumCnt + 1;
                    row.Range[2].Value = "■";
                    row.Range[3].Value = bDatDL.fi.Directory.Name;
                    Tools.SetValAndUrl(sheet, (Microsoft.Office.Interop.Excel.Range)row.Range[4], bDatDL.fi.Name, "-", bDatDL.fi.FullName, string.Format("{0}ファイルが存在しない場合、{1}をコピーして、新規作成します。", bDatDL.fi_PJ.Name, "MCBizDatDL@MC.xml"), -1);
                    // The "D" target key is the folder name plus the file name. The insertion
                    // phase looks the target up with the same key.
                    dlgSpecRefPasteViewModel.AddTgt("D", bDatDL.fi.Directory.Name, bDatDL.fi.Name, null);
                    rowNumCnt++;

                    foreach (int line_no in bDatDL.matchLineNos)
                    {
                        row = tbl.ListRows.AddEx(rowNumCnt + 1);
                        row.Range[1].Value = rowNumCnt + 1;
                        row.Range[2].Value = "+";
                        Tools.SetValAndUrl(sheet, (Microsoft.Office.Interop.Excel.Range)row.Range[4], bDatDL.lines[line_no].Trim(), null, null, null, -1);
                        // line_no is an index into bDatDL.lines, the same index the insertion
                        // phase starts from.
                        row.Range[7].Value = line_no;
                        rowNumCnt++;
                    }
                }

                // 参考ロジック一覧
                LogicSpecBlkInfo lastLogicInfo = null;
                // Logic results form a two-level header: a "■" row when the logic ID changes and a
                // "+" row when the opeID changes, each compared only with the previous block.
                foreach (LogicSpecBlkInfo blkInfo in lstLogicRsltBlk)
                {
                    if (lastLogicInfo == null
                        || lastLogicInfo.lInfo.logicID != blkInfo.lInfo.logicID)
                    {
                        Microsoft.Office.Interop.Excel.ListRow row = tbl.ListRows.AddEx(rowNumCnt + 1);
                        row.Range[1].Value = rowNumCnt + 1;
                        row.Range[2].Value = "■";
                        row.Range[3].Value = blkInfo.lInfo.logicID;
                        row.Range[4].Value = blkInfo.lInfo.logicNm;
                        rowNumCnt++;
                    }

                    if (lastLogicInfo == null
                        || lastLogicInfo.lInfo.opeID != blkInfo.lInfo.opeID)
                    {
                        Microsoft.Office.Interop.Excel.ListRow row = tbl.ListRows.AddEx(rowNumCnt + 1);
                        row.Range[1].Value = rowNumCnt + 1;
                        row.Range[2].Value = "+";
                        row.Range[3].Value = blkInfo.lInfo.opeID;
                        row.Range[4].Value = blkInfo.lInfo.opeNm;
                        rowNumCnt++;
                    }

                    foreach (LogicSpecEleInfo eInfo in blkInfo.lstEle)
                    {
                        Microsoft.Office.Interop.Excel.ListRow row = tbl.ListRows.AddEx(rowNumCnt + 1);
                        row.Range[1].Value = rowNumCnt + 1;
                        row.Range[3].Value = blkInfo.nm;
                        row.Range[4].Value = blkInfo.super_share_class;
                        row.Range[5].Value = eInfo.nm;
                        row.Range[6].Value = eInfo.up + "/" + eInfo.down;
                        row.Range[7].Value = eInfo.rowNo;

                        // One "L" target is registered per element, keyed by logic ID, opeID and
                        // block name. The insertion phase asks ChkTgt with that same key.
                        dlgSpecRefPasteViewModel.AddTgt("L", blkInfo.lInfo.logicID, blkInfo.lInfo.opeID, blkInfo.nm);
                        rowNumCnt++;
                    }
                    lastLogicInfo = blkInfo;
                }

                // bSaved marks unsaved edits in the file currently being edited. bSavedOption
                // records whether any file was saved during the run and decides the "no updates"
                // message. lstLog collects one entry per inserted, appended or existing item.
                bool bSaved = false;
                bool bSavedOption = false;
                List<string> lstLog = new List<string>();

                // With search-only set, the run ends after the table is filled. Nothing is
                // inserted either when the settings contain no element definitions.
                if (!srchOnlyFlg)
                {
                    if (srpst.lstEleRefDef.Count > 0)
                    {
                        DialogSpecRefPaste dlg = new DialogSpecRefPaste();
                        dlg.DataContext = dlgSpecRefPasteViewModel;
                        // Env.PauseProcess is called before the modal target dialog is shown.
                        Env.PauseProcess();

                        bool? result = dlg.ShowDialog();
                        // Only an explicit false cancels; true or null continue. The return still
                        // runs the finally block.
                        if (result == false)
                        {
                            return;
                        }

                        // The progress dialog is modeless, and its total is the number of checked
                        // targets. It is closed after the last region and again in finally if
                        // still enabled.
                        dlgProgress = new DialogProgress();
                        DialogProgressViewModel dlgPrgsVM = dlgProgress.DataContext as DialogProgressViewModel;
                        dlgProgress.Show();
                        dlgPrgsVM.totalCount = dlgSpecRefPasteViewModel.checkedTgts.Count;

                        Microsoft.Office.Interop.Excel.Workbook workbook = null;
                        // initialCloseSave is set to false whenever this method opens a workbook
                        // itself. Nothing in the method sets it back to true, and it decides
                        // whether a finished workbook is closed.
                        bool initialCloseSave = true;
                        Microsoft.Office.Interop.Excel.Worksheet xlSheet = null;
                        // Pure blue (0,0,255) marks every inserted row and every appended text.
                        System.Drawing.Color systemColorBlue = System.Drawing.Color.FromArgb(0, 0, 255);
                        lastblkInfo = null;
                        FileInfo flogicSpecB = null;
                        // workbookB, pxB and flogicSpecB cache the other screen's workbook and its
                        // parse for definitions that copy from another screen. This alreadyOpened
                        // flag belongs to that cache only.
                        Microsoft.Office.Interop.Excel.Workbook workbookB  = null;
                        bool alreadyOpened = true ;
                        PanelXlsx pxB = null;

                        #region パネルの挿入

                        // ChkTgt returns null for blocks the user left unchecked, and those blocks
                        // are skipped.
                        foreach (PanelSpecBlkInfo blkInfo in lstPanelRsltBlk)
                        {
                            DialogSpecRefPasteTargetLstItem chk = dlgSpecRefPasteViewModel.ChkTgt("P", blkInfo.pInfo.id, blkInfo.nm, null);
                            if (chk == null)
                            {
                                continue;
                            }

                            ShowStatusBar(chk.caption);

                            // On a panel change, the previous workbook is saved if it was edited
                            // and closed when initialCloseSave is false. The new panel's workbook
                            // and sheet are then fetched.
                            if (lastblkInfo == null
                                    || lastblkInfo.pInfo.id != blkInfo.pInfo.id)
                            {
                                if (workbook != null)
                                {
                                    // シート保存クローズ
                                    if (bSaved)
                                    {
                                        bSavedOption = true;
                                        ExcelTools.Save(workbook);
                                    }
                                    if (!initialCloseSave)
                                    {
                                        ExcelTools.Close(xlApp, workbook);
                                    }
                                    workbook = null;
                                }

                                FileInfo fPanelXlsx = ParseSpecDir.GetPanelFile(w, blkInfo.pInfo.id);
                                // bSaved restarts for each panel workbook, so only edited
                                // workbooks are saved.
                                bSaved = false;
                                workbook = ExcelTools.GetOpenedWorkBook(xlApp, fPanelXlsx.FullName, false);
                                if (workbook == null)
                                {
                                    initialCloseSave = false;
                                    workbook = ExcelTools.OpenWorkBook(xlApp, fPanelXlsx.FullName, false, false);
                                }

                                checkXlApp(workbook);

                                xlSheet = ExcelTools.GetWorkSheet(workbook, blkInfo.pInfo.sheetNm);
                            }
                            // config supplies the column numbers of the panel spec sheet used
                            // below.
                            PanelSpecEleConfig config = new PanelSpecEleConfig();
                            foreach (PanelSpecEleInfo eleInfo in blkInfo.lstEle)
                            {
                                // eInfo is the anchor below which new rows go. It is replaced by
                                // an existing element found for a definition, so later definitions
                                // are inserted after that element's row.
                                PanelSpecEleInfo eInfo = eleInfo;

                                // ListLogic出力に記載されている場合は、出力項目に追記する
                                if (lstListLogicParams.Contains(eInfo))
                                {
                                    bool isAppended = false;
                                    foreach (BELTETO.MelleLio.DB.Models.SpecRefPaste.EleRefDef eleDef in srpst.lstEleRefDef)
                                    {
                                        // checkSpecTarget filters each definition by its target
                                        // against "P" and the block's data type. Definitions that
                                        // fail are ignored for this element.
                                        if (checkSpecTarget(eleDef.target, "P", blkInfo.dTyp) == false)
                                        {
                                            continue;
                                        }

                                        // 参照コピー元項目指定がない場合（ブランク）、
                                        // またはリストロジック出力に参照コピー元項目が存在する場合
                                        if (string.IsNullOrEmpty(eleDef.refEleNm)
                                            || eInfo.arr_l_out.Contains(eleDef.refEleNm))
                                        {
                                            // リストロジック出力、リストロジック出力（基本）に項目を追記
                                            if (!eInfo.arr_l_out.Contains(eleDef.eleNm))
                                            {
                                                isAppended = true;

                                                string repTxt = ";" + eleDef.eleNm;
                                                Tools.AppendText((Microsoft.Office.Interop.Excel.Range)xlSheet.Cells[eInfo.rowNo2, config.PDEFFILE_COL_METHOD_OUT], repTxt, systemColorBlue);
                                                Tools.AppendText((Microsoft.Office.Interop.Excel.Range)xlSheet.Cells[eInfo.rowNo2, blkInfo.pInfo.conf.PDEFFILE_COL_LIST_OUT_BASE], repTxt, systemColorBlue);
                                            }
                                        }
                                    }

                                    // The revision comment goes in the column right after
                                    // maxColNum, and only when maxColNum is positive.
                                    if (isAppended)
                                    {
                                        bSaved = true;
                                        lstLog.Add(chk.caption + "[リストロジック出力パラメータ]行:" + eInfo.rowNo2);

                                        if (!string.IsNullOrEmpty(srpst.revCmmt))
                                        {
                                            if (blkInfo.pInfo.maxColNum > 0)
                                            {
                                                Tools.AppendText((Microsoft.Office.Interop.Excel.Range)xlSheet.Cells[eInfo.rowNo2, blkInfo.pInfo.maxColNum + 1], srpst.revCmmt, systemColorBlue);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // oldLogicID_ScreenPrefix carries a value between definitions
                                    // of the same element. It is set when a copied row's element
                                    // name ends in "_p", and it is then passed first to
                                    // StringTools.Coalesce for later definitions.
                                    string oldLogicID_ScreenPrefix = string.Empty;
                                    foreach (BELTETO.MelleLio.DB.Models.SpecRefPaste.EleRefDef eleDef in srpst.lstEleRefDef)
                                    {
                                        if (checkSpecTarget(eleDef.target, "P", blkInfo.dTyp) == false)
                                        {
                                            continue;
                                        }

                                        // 既に項目が存在する場合、処理対象から除外する
                                        PanelSpecEleInfo eInfoNew = PanelSpecFInfo.GetEleInfoByName(blkInfo.pInfo, blkInfo.nm, eleDef.eleNm);
                                        // A definition whose element already exists in the block
                                        // is not inserted. It is logged as an existing row, and
                                        // that row becomes the anchor.
                                        if (eInfoNew != null)
                                        {
                                            eInfo = eInfoNew;

                                            lstLog.Add(chk.caption + "[" + eleDef.eleNm.ToLower() + "]既存行:" + eInfo.rowNo2);
                                            continue;
                                        }

                                        // bSaved is set before the row is inserted, so the
                                        // workbook is saved even if a later step throws.
                                        bSaved = true;

                                        // 挿入先行
                                        int insTargetRowNo = eInfo.rowNo2 + eInfo.inserted_rownum;

                                        // Target row is the anchor row plus its inserted_rownum,
                                        // plus one when getDescFlg is set. For example, rowNo2 10,
                                        // inserted_rownum 2 and getDescFlg true give row 13.
                                        if (srpst.getDescFlg)
                                        {
                                            insTargetRowNo++;
                                        }

                                        Microsoft.Office.Interop.Excel.Range newLine = null;
                                        // The copy source has three cases. A blank refEleNm copies
                                        // the anchor row. A reference to the same screen copies
                                        // the referenced element's row, or the anchor row if that
                                        // element is not found. A reference to another screen
                                        // copies from that screen's workbook.
                                        if (string.IsNullOrEmpty(eleDef.refEleNm))
                                        {
                                            // 配置コピー元項目指定
                                            // 参考項目が未記載（ブランク）の場合
                                            // 処理対象項目情報の1つ上の行に既存行を複写し、挿入行の対象項目情報を参考項目情報に書き換え
                                            newLine = Tools.CopyAndInsertRow(xlSheet, eInfo.rowNo2, insTargetRowNo);

                                        }
                                        else
                                        {
                                            string screenID = null;
                                            string blkNm = null;
                                            string eleNm = null;
                                            // GetPanelOrLogicIDReverse splits refEleNm into a
                                            // screen ID, a block name and an element name. An
                                            // empty screen ID means the element is looked up on
                                            // the sheet being edited.
                                            screenID = ParseSpecDir.GetPanelOrLogicIDReverse(eleDef.refEleNm, out screenID, out blkNm, out eleNm);

                                            // seqの記載コピーIDの指定が検索対象シートと同一の場合
                                            // 各項目を検索対象シートから検索し、見つかったらそこの行位置とする
                                            // なければ処理項目情報行位置とする
                                            if (string.IsNullOrEmpty(screenID))
                                            {
                                                // コピー対象ブロック
                                                if (string.IsNullOrEmpty(blkNm))
                                                {
                                                    // Without a block name, the reference is looked up
                                                    // in the current block.
                                                    blkNm = blkInfo.nm;
                                                }
                                                // コピー対象項目
                                                PanelSpecEleInfo eleInfoRef = PanelSpecFInfo.GetEleInfoByName(blkInfo.pInfo, blkNm, eleNm);
                                                if (eleInfoRef != null)
                                                {
                                                    // 処理対象項目情報の1つ上の行に既存行を複写し、挿入行の対象項目情報を変更
                                                    // 行コピー（処理対象の行）
                                                    newLine = Tools.CopyAndInsertRow(xlSheet, eleInfoRef.rowNo2, insTargetRowNo);
                                                }
                                                else
                                                {
                                                    // 処理対象項目情報の1つ上の行に既存行を複写し、挿入行の対象項目情報を変更
                                                    // 行コピー（処理対象の行）
                                                    newLine = Tools.CopyAndInsertRow(xlSheet, eInfo.rowNo2, insTargetRowNo);
                                                }
                                            }
                                            else
                                            {
                                                // 行コピー
                                                // 指定方法で指定された項目を複写する
                                                newLine = Tools.CopyAndInsertRow(xlSheet, 0, insTargetRowNo);
                                                // The other screen's workbook is opened and parsed
                                                // when the screen changes. Later definitions reuse it
                                                // while they name the same screen ID.
                                                FileInfo fScreenB = ParseSpecDir.GetPanelFile(w, screenID);
                                                // The other screen's workbook is opened and parsed
                                                // only when its file differs from the cached one.
                                                // The previous cached workbook is closed only if
                                                // this code opened it.
                                                if (flogicSpecB == null || flogicSpecB.FullName != fScreenB.FullName)
                                                {
                                                    if (workbookB != null && !alreadyOpened)
                                                    {
                                                        ExcelTools.Close(xlApp, workbookB);
                                                    }
                                                    alreadyOpened = true;
                                                    flogicSpecB = fScreenB;
                                                    workbookB = ExcelTools.GetOpenedWorkBook(xlApp, flogicSpecB.FullName, true);
                                                    if (workbookB == null)
                                                    {
                                                        workbookB = ExcelTools.OpenWorkBook(xlApp, flogicSpecB.FullName, false, true);
                                                        alreadyOpened = false;
                                                    }

                                                    pxB = new PanelXlsx(w);
                                                    pxB.Parse(null, flogicSpecB, ParseCommon.ParseType.SPEC, false);
                                                }

                                                // コピー対象のシートを選択
                                                PanelSpecEleInfo eleInfoRef = PanelSpecFInfo.GetEleInfoByName(pxB.pInfo, blkNm, eleNm);
                                                // When the referenced element is not found on the
                                                // other screen, the inserted row keeps only what
                                                // CopyAndInsertRow put in it.
                                                if (eleInfoRef != null)
                                                {
                                                    // Columns 1 through 23 of the source row are copied
                                                    // into the inserted row of the edited sheet.
                                                    Tools.CopyPanelRowRange(ExcelTools.GetWorkSheet(workbookB, pxB.pInfo.sheetNm), eleInfoRef.rowNo2, 1,
                                                        23,
                                                        xlSheet, insTargetRowNo);
                                                }
                                            }
                                        }

                                        // SetOffset is called with the anchor row after every
                                        // insertion, before the next definition computes its
                                        // target from rowNo2 and inserted_rownum.
                                        blkInfo.pInfo.SetOffset(eInfo.rowNo2);

                                        // The whole inserted row turns blue, whichever way it was
                                        // copied.
                                        newLine.Font.Color = System.Drawing.ColorTranslator.ToOle(systemColorBlue);

                                        // ブロックNO
                                        xlSheet.Cells[insTargetRowNo, config.PDEFFILE_COL_BLOCKNO].Value = blkInfo.no;
                                        // The element name is rebuilt from the copied row's name.
                                        // ParseVarName splits it into prefix, screen ID and
                                        // suffix, and makeEleNm puts back the definition's
                                        // lower-cased element name.
                                        Microsoft.Office.Interop.Excel.Range rngVarNm = xlSheet.Cells[insTargetRowNo, config.PDEFFILE_COL_ELENM];
                                        if (string.IsNullOrEmpty(eleDef.eleNm))
                                        {
                                            // A null element name becomes empty, so the ToLower
                                            // calls below do not throw.
                                            eleDef.eleNm = "";
                                        }
                                        string strDummyPrefix = null;
                                        string screenIDMine = null;
                                        string strDummySuffix = null;
                                        string strEleNameMine = PanelSpecEleInfo.ParseVarName(rngVarNm.Value as string
                                            , out strDummyPrefix, out screenIDMine, out strDummySuffix);
                                        // When the copied name ends in "_p", the screen part of
                                        // the copied name is kept, and the new lower-cased name is
                                        // stored for later definitions of this element.
                                        if (!string.IsNullOrEmpty(strEleNameMine)
                                            && strEleNameMine.EndsWith("_p"))
                                        {
                                            oldLogicID_ScreenPrefix = eleDef.eleNm.ToLower();
                                            rngVarNm.Value = PanelSpecEleInfo.makeEleNm(strDummyPrefix
                                                , screenIDMine, strDummySuffix
                                                , eleDef.eleNm.ToLower());
                                        }
                                        else
                                        {
                                            rngVarNm.Value = PanelSpecEleInfo.makeEleNm(strDummyPrefix
                                                , StringTools.Coalesce(oldLogicID_ScreenPrefix, screenIDMine), strDummySuffix
                                                , eleDef.eleNm.ToLower());
                                        }

                                        Microsoft.Office.Interop.Excel.Range rngDType = xlSheet.Cells[insTargetRowNo, config.PDEFFILE_COL_DTYPE];
                                        // The data type is overwritten with the definition's meta,
                                        // unless the copied cell holds "RI" or the meta is empty.
                                        if ((rngDType.Value as string) != "RI")
                                        {
                                            if (!string.IsNullOrEmpty(eleDef.meta))
                                            {
                                                rngDType.Value = eleDef.meta;
                                            }
                                        }

                                        Microsoft.Office.Interop.Excel.Range rngVarTxt = xlSheet.Cells[insTargetRowNo, config.PDEFFILE_COL_MSGLBL];
                                        // The Japanese name is always written, even when it is
                                        // empty, replacing the copied label.
                                        rngVarTxt.Value = eleDef.eleNmJp;
                                        if (!string.IsNullOrEmpty(srpst.revCmmt))
                                        {
                                            if (blkInfo.pInfo.maxColNum > 0)
                                            {
                                                Microsoft.Office.Interop.Excel.Range rngVarComment = xlSheet.Cells[insTargetRowNo, blkInfo.pInfo.maxColNum + 1];
                                                rngVarComment.Value = srpst.revCmmt;
                                            }
                                        }

                                        // Each insertion is logged with the dialog caption, the
                                        // lower-cased element name and the target row.
                                        lstLog.Add(chk.caption + "[" + eleDef.eleNm.ToLower() + "]行:" + insTargetRowNo);
                                    }
                                }
                            }
                        }

                        // After the last panel block, its workbook is saved if edited and closed
                        // under the same rules as on a panel change.
                        if (workbook != null)
                        {
                            // シート保存クローズ
                            if (bSaved)
                            {
                                bSavedOption = true;
                                ExcelTools.Save(workbook);
                            }
                            if (!initialCloseSave)
                            {
                                ExcelTools.Close(xlApp, workbook);
                            }
                            workbook = null;
                        }

                        // The other-screen workbook is closed only when this code opened it. The
                        // cache is then cleared.
                        if (workbookB != null)
                        {
                            if (!alreadyOpened)
                            {
                                ExcelTools.Close(xlApp, workbookB);
                            }
                            workbookB = null;
                        }
                        #endregion

                        #region リストロジックの挿入
                        foreach (MCBizDatDL bDatDL in lstFiles)
                        {
                            // bSaved restarts for each data file, and each edited file is written
                            // separately.
                            bSaved = false;
                            DialogSpecRefPasteTargetLstItem chk = dlgSpecRefPasteViewModel.ChkTgt("D", bDatDL.fi.Directory.Name, bDatDL.fi.Name, null);
                            if (chk == null)
                            {
                                continue;
                            }

                            ShowStatusBar(chk.caption);


                            for (int i = 0; i < bDatDL.matchLineNos.Count; i++)
                            {
                                int line_no = bDatDL.matchLineNos[i];
                                int org_line_no = line_no;
                                int insert_line_no = line_no;
                                foreach (BELTETO.MelleLio.DB.Models.SpecRefPaste.EleRefDef eleDef in srpst.lstEleRefDef)
                                {
                                    // Only definitions whose target passes for "L" apply to
                                    // data-definition files.
                                    if (checkSpecTarget(eleDef.target, "L", "L") == false)
                                    {
                                        continue;
                                    }

                                    // IndexOf searches for the lower-cased name starting at the
                                    // matched line, and -1 means it is absent.
                                    int idx = bDatDL.IndexOf(eleDef.eleNm.ToLower(), line_no);
                                    if (idx == -1)
                                    {
                                        // SetOffset is called with the insertion index before
                                        // Insert places the new line there.
                                        bDatDL.SetOffset(insert_line_no + 1);
                                        // MakeLine builds the new line from the original matched
                                        // line, replacing the searched element name with the new
                                        // lower-cased name.
                                        bDatDL.Insert(insert_line_no + 1, bDatDL.MakeLine(org_line_no, bDatDL.searchEleNm, eleDef.eleNm.ToLower()));
                                        insert_line_no++;
                                        bSaved = true;

                                        DialogSpecRefPasteTargetLstItem row = new DialogSpecRefPasteTargetLstItem("D", bDatDL.fi.Directory.Name, bDatDL.fi_PJ.Name, null);
                                        lstLog.Add(row.caption + "[" + eleDef.eleNm.ToLower() + "]行:" + insert_line_no);
                                    }
                                    else
                                    {
                                        // An existing line becomes the anchor, so the next missing
                                        // name is inserted just below it.
                                        insert_line_no = idx;
                                        lstLog.Add(chk.caption + "[" + eleDef.eleNm.ToLower() + "]既存行:" + insert_line_no);
                                    }
                                }
                            }
                            if (bSaved)
                            {
                                bSavedOption = true;
                                // WriteFile receives the revision comment and runs only for files
                                // that had lines inserted.
                                bDatDL.WriteFile(srpst.revCmmt);
                            }
                        }
                        #endregion

                        #region リストロジックパラメータの挿入
                        // The logic parameter region reuses the workbook, xlSheet and
                        // initialCloseSave variables left by the panel region. workbook is null on
                        // entry because the panel region cleared it.
                        LogicSpecBlkInfo lastBlkInfo = null;
                        foreach (LogicSpecBlkInfo blkInfo in lstLogicRsltBlk)
                        {
                            DialogSpecRefPasteTargetLstItem chk = dlgSpecRefPasteViewModel.ChkTgt("L", blkInfo.lInfo.logicID, blkInfo.lInfo.opeID, blkInfo.nm);
                            if (chk == null)
                            {
                                continue;
                            }

                            ShowStatusBar(chk.caption);

                            // On a logic ID change, the previous workbook is saved and closed as
                            // in the panel region, and the new logic's workbook is fetched.
                            if (lastBlkInfo == null
                                || blkInfo.lInfo.logicID != lastBlkInfo.lInfo.logicID)
                            {
                                if (workbook != null)
                                {
                                    // シート保存クローズ
                                    if (bSaved)
                                    {
                                        bSavedOption = true;
                                        ExcelTools.Save(workbook);
                                    }
                                    if (!initialCloseSave)
                                    {
                                        ExcelTools.Close(xlApp, workbook);
                                    }
                                    workbook = null;
                                }

                                FileInfo flogicSpec = ParseSpecDir.GetPanelFile(w, blkInfo.lInfo.logicID);
                                bSaved = false;
                                workbook = ExcelTools.GetOpenedWorkBook(xlApp, flogicSpec.FullName, false);
                                if (workbook == null)
                                {
                                    initialCloseSave = false;
                                    workbook = ExcelTools.OpenWorkBook(xlApp, flogicSpec.FullName, false, false);
                                }

                                checkXlApp(workbook);
                            }

                            // The sheet is switched only when the opeID changes, and the opeID is
                            // used as the sheet name.
                            if (lastBlkInfo == null
                                || blkInfo.lInfo.opeID != lastBlkInfo.lInfo.opeID)
                            {
                                xlSheet = ExcelTools.GetWorkSheet(workbook, blkInfo.lInfo.opeID);
                            }
                            LogicSpecEleConfig config = new LogicSpecEleConfig();
                            foreach (LogicSpecEleInfo eleInfo in blkInfo.lstEle)
                            {
                                LogicSpecEleInfo eInfo = eleInfo;

                                foreach (BELTETO.MelleLio.DB.Models.SpecRefPaste.EleRefDef eleDef in srpst.lstEleRefDef)
                                {
                                    if (checkSpecTarget(eleDef.target, "L", blkInfo.dTyp) == false)
                                    {
                                        continue;
                                    }

                                    // 既に項目が存在する場合は、Meta・日本語名を更新し、挿入対象から除外する
                                    LogicSpecEleInfo eInfoNew = LogicSpecSheetInfo.GetEleInfoByName(blkInfo.lInfo, blkInfo.nm, eleDef.eleNm);
                                    // An existing element is updated in place. Meta and Japanese
                                    // name are overwritten only when they differ, each change is
                                    // logged as MSG-601, and the element becomes the anchor.
                                    if (eInfoNew != null)
                                    {
                                        if (eInfoNew.dTyp != eleDef.meta)
                                        {
                                            bSaved = true;
                                            Log.WriteLine(string.Format("MSG-601: [{0}][{1}][行{2}][{3}]値変更 [{4}]:「{5}」⇒「{6}」", workbook.Name, xlSheet.Name, eInfoNew.rowNo2, eleDef.eleNm, "Meta", eInfoNew.dTyp, eleDef.meta), Log.MessageType_INFO);
                                            xlSheet.Cells[eInfoNew.rowNo2, config.LDEFFILE_COL_DTYPE].Value = eleDef.meta;
                                        }

                                        if (eInfoNew.lbl != eleDef.eleNmJp)
                                        {
                                            bSaved = true;
                                            Log.WriteLine(string.Format("MSG-601: [{0}][{1}][行{2}][{3}]値変更 [{4}]:「{5}」⇒「{6}」", workbook.Name, xlSheet.Name, eInfoNew.rowNo2, eleDef.eleNm, "日本語名", eInfoNew.lbl, eleDef.eleNmJp), Log.MessageType_INFO);
                                            xlSheet.Cells[eInfoNew.rowNo2, config.LDEFFILE_COL_LBL].Value = eleDef.eleNmJp;
                                        }

                                        eInfo = eInfoNew;

                                        lstLog.Add(chk.caption + "[" + eleDef.eleNm.ToLower() + "]既存行:" + eInfo.rowNo2);
                                        continue;
                                    }

                                    bSaved = true;

                                    // 挿入先行
                                    int insTargetRowNo;

                                    if (string.IsNullOrEmpty(eleDef.eleNm))
                                    {
                                        eleDef.eleNm = "";
                                    }
                                    // The same formula as for panels applies: anchor row plus
                                    // inserted_rownum, plus one when getDescFlg is set.
                                    insTargetRowNo = eInfo.rowNo2 + eInfo.inserted_rownum;

                                    if (srpst.getDescFlg)
                                    {
                                        insTargetRowNo++;
                                    }

                                    Log.WriteLine(string.Format("MSG-602: [{0}][{1}][行{2}][{3}]新規行挿入。"
                                        , workbook.Name, xlSheet.Name, insTargetRowNo, eleDef.eleNm)
                                        , Log.MessageType_INFO);
                                    lstLog.Add(chk.caption + "[" + eleDef.eleNm.ToLower() + "]行:" + insTargetRowNo);

                                    // 行コピー
                                    Microsoft.Office.Interop.Excel.Range newLine = Tools.CopyAndInsertRow(xlSheet, eInfo.rowNo2, insTargetRowNo);

                                    // After copying the anchor row, SetOffset on the logic sheet
                                    // info is given the anchor row, as in the panel region.
                                    blkInfo.lInfo.SetOffset(eInfo.rowNo2);

                                    newLine.Font.Color = System.Drawing.ColorTranslator.ToOle(systemColorBlue);

                                    Microsoft.Office.Interop.Excel.Range rngVarNm = xlSheet.Cells[insTargetRowNo, config.LDEFFILE_COL_ELENM];
                                    // Unlike panel rows, the element name is written directly in
                                    // lower case, and meta is always written, even when empty.
                                    rngVarNm.Value = eleDef.eleNm.ToLower();

                                    Microsoft.Office.Interop.Excel.Range rngDtype = xlSheet.Cells[insTargetRowNo, config.LDEFFILE_COL_DTYPE];
                                    rngDtype.Value = eleDef.meta;

                                    Microsoft.Office.Interop.Excel.Range rngVarTxt = xlSheet.Cells[insTargetRowNo, config.LDEFFILE_COL_LBL];
                                    rngVarTxt.Value = eleDef.eleNmJp;

                                    // The revision comment goes right after maxColNum, and only
                                    // when maxColNum is positive.
                                    if (!string.IsNullOrEmpty(srpst.revCmmt))
                                    {
                                        if (blkInfo.lInfo.maxColNum > 0)
                                        {
                                            Microsoft.Office.Interop.Excel.Range rngVarComment = xlSheet.Cells[insTargetRowNo, blkInfo.lInfo.maxColNum + 1];
                                            rngVarComment.Value = srpst.revCmmt;
                                        }
                                    }

                                }
                            }
                            lastBlkInfo = blkInfo;
                        }

                        // The last logic workbook is saved if edited and closed when
                        // initialCloseSave is false.
                        if (workbook != null)
                        {
                            // シート保存クローズ
                            if (bSaved)
                            {
                                bSavedOption = true;
                                ExcelTools.Save(workbook);
                            }
                            if (!initialCloseSave)
                            {
                                ExcelTools.Close(xlApp, workbook);
                            }
                            workbook = null;
                        }

                        #endregion

                        // The progress dialog is closed before the result messages so it does not
                        // stay over them.
                        if (dlgProgress != null)
                        {
                            if (dlgProgress.IsEnabled)
                            {
                                // 処理中ダイアログクローズ
                                dlgProgress.Close();
                            }
                        }

                        // The "no updates" message appears only when no file was saved in any
                        // region.
                        if (bSavedOption == false)
                        {
                            // MSG-022=処理完了しました。更新がありませんでした。
                            MessageBox.Show("MSG-022: 処理完了しました。更新がありませんでした。", taskNm, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }

                        // The log dialog is modeless and kept in the _dlgLog field. It lists every
                        // inserted, appended and existing item in processing order.
                        if (lstLog.Count > 0)
                        {
                            _dlgLog = new DialogLogComboBox();
                            foreach (string strLog in lstLog)
                            {
                                _dlgLog.lbTbl.Items.Add(strLog);
                            }
                            _dlgLog.Show();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from searching or editing goes to Env.ExceptionProcess. Files
                // already saved stay as they are.
                Env.ExceptionProcess(taskNm, ex, null);
            }
            finally
            {
                // This block covers the early returns and exceptions as well, closing the progress
                // dialog if it is still enabled. Env.FinallyProcess then ends the processing begun
                // by StartExcelProcess.
                if (dlgProgress != null)
                {
                    if (dlgProgress.IsEnabled)
                    {
                        // 処理中ダイアログクローズ
                        dlgProgress.Close();
                    }
                }
                Env.FinallyProcess(ribbon);
            }
        }

    }
}
