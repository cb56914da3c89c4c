/*
 * Ribbon button handlers for the Excel add-in. The trigger check reads a table name from the
 * TriggerCheck sheet, or carries one over from the TableSearch, AlterTbl or History sheet. It
 * fills tblTrigger from CheckUserTriggers and keeps the results in the field lstChkTriRslt.
 * Trigger re-creation then walks the visible rows of that table and looks each trigger name up in
 * lstChkTriRslt, so it relies on an earlier check. The KnowHow check opens a DB connection from a
 * dialog, runs each SQL file in modelItemExLst, and writes row counts with CSV links into
 * tblKnowHow. Other handlers clear search sheets, open help files, pick a sheet from another
 * workbook, and save or load the SpecCopyPaste settings as JSON.
 */
using BELTETO.MelleLio.DB;
using BELTETO.MelleLio.DB.DBO;
using static BELTETO.MelleLio.DB.GCG_Xls_Rpt;
using BELTETO.MelleLio.DB.KnowHow;
using BELTETO.MelleLio.DB.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

namespace MC7_DB_ASST
{
    public partial class Ribbon
    {
        /// <summary>
        /// トリガー欠落チェック。
        /// </summary>
        /// <param name="control"></param>
        public void onActionBtnChkTrigger(Microsoft.Office.Core.IRibbonControl control)
        {
            // Process name shown in messages and passed to the Env start, exception and finally
            // handlers.
            string crntProcNm = "トリガー欠落チェック";

            bool srchTblNmFilled = false, autoExec = false;

            try
            {
                Env.StartExcelProcess(crntProcNm);

                // Early returns still pass through the finally block, so FinallyProcess runs on
                // every path.
                if (!Env.hasTableInfosJson) return;
                if (!CheckDBSetting(crntProcNm)) return;

                Excel.Worksheet wk;

                // On the TriggerCheck sheet itself, the user's own srchTblNm entry is used and the
                // check runs straight away.
                if (Tools.IsNamedSheet(Env.ActiveSheet, "TriggerCheck"))
                {
                    wk = Env.ActiveSheet;
                }
                else
                {
                    // From any other sheet, the TriggerCheck sheet is located and filled with a
                    // table name from the current sheet where one is available.
                    wk = Tools.GetFirstNamedSheet("TriggerCheck");
                    if (wk == null)
                    {
                        Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。", "TriggerCheckシート"), null, crntProcNm);
                    }
                    else
                    {
                        if (Tools.IsNamedSheet(Env.ActiveSheet, "TableSearch"))
                        {
                            // On TableSearch, the table name is read from the tblTInfo list via
                            // GetTabCellText(…, 2, 0).
                            string selTblNm = Tools.GetTabCellText(Env.ActiveSheet, "tblTInfo", 2, 0);
                            if (!string.IsNullOrEmpty(selTblNm))
                            {
                                Tools.SetNameValue(wk, "srchTblNm", selTblNm);
                                srchTblNmFilled = true;
                                autoExec = true;
                            }
                        }

                        if (Tools.IsNamedSheet(Env.ActiveSheet, "AlterTbl"))
                        {
                            // On AlterTbl, the sheet's own srchTblNm input is copied across.
                            string srchTblNm0 = Tools.GetNameValue(Env.ActiveSheet, "srchTblNm");
                            if (!string.IsNullOrEmpty(srchTblNm0))
                            {
                                Tools.SetNameValue(wk, "srchTblNm", srchTblNm0);
                                srchTblNmFilled = true;
                                autoExec = true;
                            }
                        }

                        if (Tools.IsNamedSheet(Env.ActiveSheet, "History"))
                        {
                            //テーブル履歴
                            string selTblNm = Tools.GetTabCellText(Env.ActiveSheet, "tblHistory", 2, 0);
                            if (!string.IsNullOrEmpty(selTblNm))
                            {
                                Tools.SetNameValue(wk, "srchTblNm", selTblNm);
                                srchTblNmFilled = true;
                            }
                        }

                        wk.Select();
                    }

                    // With no name carried over, the user is left on TriggerCheck to type one and
                    // press the button again.
                    if (!srchTblNmFilled)
                    {
                        Env.ShowInfo(string.Format("MSG-003:本機能の操作シートを開きました。操作シートの画面案内に従って操作情報を入力し、操作ボタンを再度クリックしてください。"), null, crntProcNm);
                        return;
                    }
                }

                Globals.ThisWorkbook.Application.StatusBar = "Checking ...";
                Globals.ThisWorkbook.Application.ScreenUpdating = false;

                wk = Env.ActiveSheet;

                // srchTblNm is read from the active sheet, which is TriggerCheck on every path
                // that reaches here.
                string srchTblNm = Tools.GetNameValue(wk, "srchTblNm");

                // The name is trimmed, upper-cased and mapped through GetGeneralTableNm, then
                // written back so the sheet shows the form that was searched. For example, " emp "
                // becomes "EMP" before the mapping.
                srchTblNm = srchTblNm.Trim();
                srchTblNm = Workspace.GetGeneralTableNm(srchTblNm.ToUpper());
                Tools.SetNameValue(wk, "srchTblNm", srchTblNm);

                Tools.SetNameValueWithColon(wk, "timestamp", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));

                Excel.ListObject lo = Tools.GetListObject(wk, "tblTrigger");
                // The result table is reset before new rows are written.
                Tools.InitTab(lo, 3);

                Workspace w = Env.w;

                // Table information is reloaded from JSON so the check sees the current
                // definitions.
                w.oEntity.ReadTabInfosFromJSON(w, false);

                if (autoExec)
                {
                    AddHistoryTable(w, srchTblNm);
                }

                // The result list is kept in a field because onActionBtnExecTriSQL later finds
                // entries in it by trigger name.
                lstChkTriRslt = Env.w.CheckUserTriggers(srchTblNm);

                int rowIdx = 1;
                // Rows go in at positions 1, 2, 3…, keeping list order. Column 1 is the sequence
                // number and column 2 the trigger name linked to its file. Column 3 gets × when
                // the trigger does not exist, column 4 the status, column 6 × when unknown, and
                // column 7 the remark. Re-creation later overwrites column 7.
                foreach (CompareList.CompLstTriggRslt estr in lstChkTriRslt)
                {
                    Excel.ListRow lr = lo.ListRows.AddEx(rowIdx, Type.Missing);
                    lr.Range[1] = rowIdx;
                    lr.Range[2] = estr.trigger_name;
                    Tools.SetUrl(wk, lr.Range[2], estr.trigger_full_file_name);
                    if (estr.noExist) lr.Range[3] = "×";
                    if (!string.IsNullOrEmpty(estr.status)) lr.Range[4] = estr.status;
                    if (estr.unknown) lr.Range[6] = "×";
                    if (!string.IsNullOrEmpty(estr.remark)) lr.Range[7] = estr.remark;
                    rowIdx++;
                }
                // rowIdx still being 1 means the check returned no entries.
                if (rowIdx == 1)
                {
                    MessageBox.Show(string.Format("MSG-101: {0}が見つかりません。", "問題があるトリガー"), crntProcNm, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                Env.ExceptionProcess(crntProcNm, ex);
            }
            finally
            {
                Env.FinallyProcess(ribbon);
            }
        }

        /// <summary>
        /// KnowHowチェック機能。
        /// </summary>
        /// <param name="control"></param>
        public void OnActionBtnKnowHowExtExec(Microsoft.Office.Core.IRibbonControl control)
        {
            string crntProcNm = "KnowHowチェック";

            try
            {
                // Uses StartProcess, not StartExcelProcess as the other handlers do.
                Env.StartProcess(crntProcNm);

                Workspace w = Env.w;

                Excel.Worksheet wk;
                if (Tools.IsNamedSheet(Env.ActiveSheet, "KnowHow"))
                {
                    wk = Env.ActiveSheet;
                }
                else
                {
                    wk = Tools.GetFirstNamedSheet("KnowHow");
                    if (wk == null)
                    {
                        // Messages are wrapped in PauseProcess and RestartProcess calls.
                        Env.PauseProcess();
                        Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。", "KnowHowシート"), null, crntProcNm);
                        Env.RestartProcess();
                        return;
                    }
                    wk.Select();
                }

                // The connection dialog model is created once and kept in a field, so values
                // entered earlier reappear on the next click.
                if (dialogOpenSQLPlusModel == null)
                {
                    dialogOpenSQLPlusModel = GetDialogOpenSQLPlusModel(w);
                }

                DialogDBConnConfig dc = new DialogDBConnConfig()
                {
                    DataContext = dialogOpenSQLPlusModel
                };
                // Excel's main window is made owner of the WPF dialog so the dialog stays attached
                // to Excel.
                IntPtr xlHnd = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
                System.Windows.Interop.WindowInteropHelper wih = new System.Windows.Interop.WindowInteropHelper(dc);
                wih.Owner = xlHnd;

                Env.PauseProcess();
                // A cancelled dialog returns here, before RestartProcess; the finally block still
                // runs.
                if (dc.ShowDialog() == false) return;
                Env.RestartProcess();

                MCFrmDB oDB = new MCFrmDB(dialogOpenSQLPlusModel.DBUserNm, dialogOpenSQLPlusModel.DBPwd, dialogOpenSQLPlusModel.DBServer);
                // ConnTest returns an empty string on success. Any other text is shown with the
                // server and schema appended.
                string ret = oDB.ConnTest();
                if (!string.IsNullOrEmpty(ret))
                {
                    Env.PauseProcess();
                    Env.ShowErr(ret + string.Format("\nDBサーバー：{0}\nスキーマ：{1}", dialogOpenSQLPlusModel.DBServer, dialogOpenSQLPlusModel.DBUserNm), null, crntProcNm);
                    Env.RestartProcess();
                    return;
                }
                // The tested connection is stored on the workspace.
                w.MC7OraDB = oDB;

                Globals.ThisWorkbook.Application.StatusBar = "Checking ...";
                Globals.ThisWorkbook.Application.ScreenUpdating = false;

                // With modelItemExLst null, nothing is executed and the sheet is left unchanged.
                if (this.modelItemExLst != null)
                {
                    Excel.ListObject lo = Tools.GetListObject(wk, "tblKnowHow");
                    // Each catalog takes seven columns, and a file's count goes in column 6 +
                    // catalogCnt × 7. For example, catalogCnt 2 puts it in column 20.
                    const int colPerTable = 7;

                    // SQL built from the chosen co_cd is logged and passed to the constructor of
                    // the connection used for every file below.
                    string sql = GetSetCoCdSQL(dialogOpenSQLPlusModel.co_cd);
                    Log.WriteLine(sql, Log.MessageType_LOG);

                    // Result CSVs go into a work folder chosen by the connected DB user.
                    System.IO.DirectoryInfo di = Env.w.GetWorkFolderInfo_KH_CHK(oDB.user);

                    // The using block disposes this connection once all files have run.
                    using (MCFrmDB frmDB = new MCFrmDB(dialogOpenSQLPlusModel.DBUserNm, dialogOpenSQLPlusModel.DBPwd, dialogOpenSQLPlusModel.DBServer, sql))
                    {
                        foreach (ModelItemEx estr in this.modelItemExLst)
                        {
                            System.IO.FileInfo fi = new System.IO.FileInfo(estr.FullName);
                            // The result file name is the SQL file's base name plus "_", a
                            // yyyyMMddHHmm stamp and ".csv". Two runs within the same minute
                            // therefore produce the same name.
                            System.IO.FileInfo fiResult = new System.IO.FileInfo(
                                System.IO.Path.Combine(
                                di.FullName,
                                System.IO.Path.GetFileNameWithoutExtension(fi.Name) + "_" + DateTime.Now.ToString("yyyyMMddHHmm") + ".csv"));
                            // Runs the SQL file, writes its result to fiResult and returns the row
                            // count.
                            int countOfRows = w.ExceSQLFileEx(frmDB, fi, true, null, fiResult);

                            int rowIndex = estr.lineCnt;
                            // lineCnt is used directly as the 1-based ListRows index of the row
                            // for this file.
                            Excel.ListRow tr = lo.ListRows[rowIndex];

                            // The count is always written. When it is positive, the cell also gets
                            // a link to the CSV.
                            tr.Range[6 + estr.catalogCnt * colPerTable] = countOfRows;
                            if (countOfRows > 0)
                            {
                                Tools.SetValAndUrl(wk, tr.Range[6 + estr.catalogCnt * colPerTable], countOfRows.ToString(), null, fiResult.FullName);
                            }
                            else tr.Range[6 + estr.catalogCnt * colPerTable] = countOfRows;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Env.ExceptionProcess(crntProcNm, ex);
            }
            finally
            {
                Env.FinallyProcess(ribbon);
            }
        }

        /// <summary>
        /// --プラクティスクイックスタート
        /// </summary>
        /// <param name="control"></param>
        public void onActionBtnPracticeQuickStart(Microsoft.Office.Core.IRibbonControl control)
        {
            // The PDF path is relative to the add-in's base directory and opened with the program
            // associated with the file type.
            System.Diagnostics.Process.Start(
                System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Doc\MDA_QuickStart.pdf"));
        }

        public void onActionBtnHelp(Microsoft.Office.Core.IRibbonControl control)
        {
            System.Diagnostics.Process.Start(
                System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Doc\mellelio開発支援ツール_データベース支援編.pdf"));
        }

        /// <summary>
        /// トリガー再作成。
        /// </summary>
        /// <param name="control"></param>
        public void onActionBtnExecTriSQL(Microsoft.Office.Core.IRibbonControl control)
        {
            string crntProcNm = "トリガー再作成";
            // Counts triggers whose execution returned an empty result. It is reported in the
            // finally block.
            int nCompletedTriggerCount = 0;

            // Caches one execution result per trigger file, so a file shared by several rows runs
            // only once.
            Dictionary<string, string> dict = new Dictionary<string, string>();
            try
            {
                Env.StartExcelProcess(crntProcNm);

                // Unlike the check, this does not require hasTableInfosJson.
                if (!CheckDBSetting(crntProcNm)) return;

                Globals.ThisWorkbook.Application.StatusBar = "作成中 ...";
                Globals.ThisWorkbook.Application.ScreenUpdating = false;

                // Works on tblTrigger of the active sheet, so the TriggerCheck sheet must be
                // active.
                Excel.ListObject lo = Tools.GetListObject(Env.ActiveSheet, "tblTrigger");

                for (int iRow = 1; iRow <= lo.ListRows.Count; iRow++)
                {
                    Excel.ListRow lr = lo.ListRows[iRow];
                    // Rows that IsVisableRow rejects are skipped, so only the rows left showing
                    // are re-created.
                    if (!IsVisableRow(lr)) continue;

                    Excel.Range rngTriggerName = lr.Range[2];
                    string trigger_name = rngTriggerName.Text;

                    if (string.IsNullOrEmpty(trigger_name)) continue;

                    // Finds the first result with the same trigger name among those stored by the
                    // last trigger check.
                    CompareList.CompLstTriggRslt oRslt = this.lstChkTriRslt.Find(r => r.trigger_name == trigger_name);

                    // Rows whose result has no file name are left unchanged.
                    if (string.IsNullOrEmpty(oRslt.trigger_full_file_name)) continue;

                    string knowhow_chk_rslt;
                    if (dict.ContainsKey(oRslt.trigger_full_file_name))
                    {
                        knowhow_chk_rslt = dict[oRslt.trigger_full_file_name];
                    }
                    else
                    {
                        // ExceDDLSQLFileNE executes the trigger file. An empty return means
                        // success; any other text is treated as the failure message.
                        knowhow_chk_rslt = Env.w.ExceDDLSQLFileNE(new System.IO.FileInfo(oRslt.trigger_full_file_name));
                        dict.Add(oRslt.trigger_full_file_name, knowhow_chk_rslt);
                    }
                    // Success puts ✓ in column 7 and counts the trigger. Failure writes the
                    // returned text there, replacing the remark from the check.
                    if (string.IsNullOrEmpty(knowhow_chk_rslt))
                    {
                        lr.Range[7] = "✓";
                        nCompletedTriggerCount++;
                    }
                    else
                    {
                        lr.Range[7] = knowhow_chk_rslt;
                    }
                }
            }
            catch (Exception ex)
            {
                Env.ExceptionProcess(crntProcNm, ex);
            }
            finally
            {
                Env.FinallyProcess(ribbon);
                // Shown from finally, so the count of triggers finished before an exception or
                // early return is still reported.
                MessageBox.Show("" + nCompletedTriggerCount + "個トリガーを再作成しました。");
            }
        }

        /// <summary>
        /// クリア。
        /// </summary>
        /// <param name="control"></param>
        public void onActionBtnClear(Microsoft.Office.Core.IRibbonControl control)
        {
            // Clears the search inputs and result tables of whichever supported sheet is active.
            // Any other sheet is left untouched.
            string crntProcNm = "クリア";

            try
            {
                Env.StartExcelProcess(crntProcNm, false);

                Globals.ThisWorkbook.Application.ScreenUpdating = false;

                Excel.Worksheet wk = Env.ActiveSheet;

                // Each block tests the active sheet's name, so only the block for that sheet does
                // anything.
                if (Tools.IsNamedSheet(wk, "TableSearch"))
                {
                    Tools.SetNameValue(wk, "srchTblNm", string.Empty);

                    Excel.ListObject lo = Tools.GetListObject(wk, "tblTInfo");
                    Tools.InitTab(lo, 3);
                }

                if (Tools.IsNamedSheet(wk, "ColumnSearch"))
                {
                    Tools.SetNameValue(wk, "srchTblNm", string.Empty);
                    Tools.SetNameValue(wk, "srchColNm", string.Empty);

                    Excel.ListObject lo = Tools.GetListObject(wk, "tblCInfo");
                    Tools.InitTab(lo, 3);
                }

                if (Tools.IsNamedSheet(wk, "PanelSearch"))
                {
                    Tools.SetNameValue(wk, "srchModuleID", string.Empty);
                    Tools.SetNameValue(wk, "srchBlkTyp", string.Empty);
                    Tools.SetNameValue(wk, "srchItmNm", string.Empty);

                    Excel.ListObject lo = Tools.GetListObject(wk, "tblPanel");
                    Tools.InitTab(lo, 3);
                }

                if (Tools.IsNamedSheet(wk, "SQLSearch"))
                {
                    Tools.SetNameValue(wk, "srchModuleID", string.Empty);
                    Tools.SetNameValue(wk, "srchTbl1", string.Empty);
                    Tools.SetNameValue(wk, "srchCol1", string.Empty);
                    Tools.SetNameValue(wk, "srchTbl2", string.Empty);
                    Tools.SetNameValue(wk, "srchCol2", string.Empty);

                    Excel.ListObject lo = Tools.GetListObject(wk, "tblSQL");
                    Tools.InitTab(lo, 3);
                }

                if (Tools.IsNamedSheet(wk, "DBUpd"))
                {
                    Tools.SetNameValue(wk, "srchModuleID", string.Empty);
                    Tools.SetNameValue(wk, "srchUsrId", string.Empty);
                    Tools.SetNameValue(wk, "srchActionId", string.Empty);
                    Tools.SetNameValue(wk, "srchSrvReqNo", string.Empty);
                    Tools.SetNameValue(wk, "srchTblNm", string.Empty);
                    Tools.SetNameValue(wk, "srchPkeyVals", string.Empty);
                    Tools.SetNameValue(wk, "srchUpdCntr", string.Empty);

                    Excel.ListObject lo = Tools.GetListObject(wk, "tblDBHist");
                    Tools.InitTab(lo, 3);
                }

                // TransNm tables are emptied with clearTab instead of InitTab.
                if (Tools.IsNamedSheet(wk, "TransNm"))
                {
                    Tools.clearTab(Tools.GetListObject(wk, "tblTransTbl"));
                    Tools.clearTab(wk.ListObjects["tblTransSQL"]);
                }

                // AlterTbl uses clearTab for the column table but InitTab for the script table.
                if (Tools.IsNamedSheet(wk, "AlterTbl"))
                {
                    Tools.SetNameValue(wk, "srchTblNm", string.Empty);

                    Tools.clearTab(Tools.GetListObject(wk, "tblAlterTblCol"));
                    Tools.InitTab(wk.ListObjects["tblAlterTblScript"], 3);
                }

                if (Tools.IsNamedSheet(wk, "TriggerCheck"))
                {
                    Tools.SetNameValue(wk, "srchTblNm", string.Empty);

                    Tools.InitTab(Tools.GetListObject(wk, "tblTrigger"), 3);
                }
            }
            catch (Exception ex)
            {
                Env.ExceptionProcess(crntProcNm, ex);
            }
            finally
            {
                Env.FinallyProcess(ribbon);
            }
        }

        public void onActionBtnOpenDLSite(Microsoft.Office.Core.IRibbonControl control)
        {
            // Opens the download site address stored in the project resources.
            System.Diagnostics.Process.Start(MC7_DB_ASST.Properties.Resources.DownloadSite);
        }


        /// <summary>
        /// Returns the chosen workbook path, or null when nothing is chosen. The chosen sheet name
        /// comes back through selectedSheetNm. A non-empty incoming name makes it first try the
        /// workbook remembered in the SrchParam of the currently selected object.
        /// </summary>
        private string SelectExcelSheet(ref string selectedSheetNm)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Filter = "Excel Files (*.xls;*.xlsx)|*.xls;*.xlsx";
            openFileDialog.FilterIndex = 1;
            openFileDialog.RestoreDirectory = true;

            // Excelファイル名を入力済み
            if (!string.IsNullOrEmpty(selectedSheetNm))
            {
                System.IO.FileInfo fi0 = new System.IO.FileInfo(((dialogGCGTreeModel.dictSrchParam[dialogGCGTreeModel.SelectedObjectTitle] as SrchParam).excelFullFileNm));
                openFileDialog.InitialDirectory = fi0.Directory.FullName;

                // ファイルは存在する
                if (fi0.Exists)
                {
                    // シートをチェック
                    selectedSheetNm = ChooseExcelSheet(fi0.FullName, true);
                    // Passing true means a workbook with only one visible sheet returns null here.
                    // A cancelled sheet choice also returns null. Both cases fall through to the
                    // file dialog.
                    if (!string.IsNullOrEmpty(selectedSheetNm)) return fi0.FullName;
                    // キャンセル場合
                }
            }

            // For a file picked here, a workbook with a single visible sheet has that sheet chosen
            // without asking.
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // どのシートですか
                selectedSheetNm = ChooseExcelSheet(openFileDialog.FileName, false);
                if (!string.IsNullOrEmpty(selectedSheetNm)) return openFileDialog.FileName;
                // キャンセル場合
            }
            // Null when the file dialog or the sheet choice is cancelled.
            return null;
        }

        /// <summary>
        /// Excelブックからシートを選択する
        /// </summary>
        /// <param name="fileNm">ブックのファイル名</param>
        /// <param name="rtnNullWhenOneSheet">シートがひとつのみの場合にnullを戻す</param>
        /// <returns>選択したシート名、選択されなかった場合null</returns>
        private string ChooseExcelSheet(string fileNm, bool rtnNullWhenOneSheet)
        {
            List<string> listSheetNm = new List<string>();

            // A separate Excel.Application is created on first use and kept in xlApp, so the
            // workbook opens outside the user's Excel instance.
            if (xlApp == null) xlApp = new Excel.Application();

            Excel.Workbook wkb = ExcelTools.GetWorkBook(xlApp, fileNm, true, false);
            // *****************************
            // チェック
            checkXlApp(wkb);
            // *****************************

            try
            {
                // 処理したいBookのSheet数ループ
                foreach (Excel.Worksheet item in wkb.Worksheets)
                {
                    // Hidden and very hidden sheets are left out of the choice.
                    if (item.Visible != Excel.XlSheetVisibility.xlSheetVisible) continue;
                    listSheetNm.Add(item.Name);
                } // for

                // With several visible sheets, the user picks one from a list. The result is
                // whatever the view model's tblNm holds when the dialog closes.
                if (listSheetNm.Count > 1)
                {
                    DialogTableComboBox dialogTableComboBox = new DialogTableComboBox();
                    dialogTableComboBox.Title = "Choose Sheet";
                    DialogTableComboBoxViewModel dc = new DialogTableComboBoxViewModel();
                    dialogTableComboBox.DataContext = dc;
                    foreach (string item in listSheetNm)
                    {
                        dialogTableComboBox.lbTbl.Items.Add(item);
                    }
                    dialogTableComboBox.ShowDialog();

                    string ret =  dc.tblNm;
                    dialogTableComboBox = null;
                    return ret;
                }
                else if (listSheetNm.Count == 1)
                {   // シートはひとつのみならば
                    if (rtnNullWhenOneSheet) return null;
                    string ret = listSheetNm[0];
                    return ret;
                }
                // A workbook with no visible sheets yields null.
                return null;
            }
            finally
            {
                // The workbook is closed on every path, including the returns inside the try
                // block.
                ExcelTools.Close(wkb);
            }
        }

        #region コメント置換機能の設情報ファイル

        /// <summary>
        /// 設定情報
        /// 設定情報保存
        /// </summary>
        /// <param name="control"></param>
        public void OnActionBtnSaveSpecRefPasteSetting(Microsoft.Office.Core.IRibbonControl control)
        {
            string crntProcNm = "設定情報保存";
            try
            {
                // ファイルダイアログ表示
                System.Windows.Forms.SaveFileDialog oDialog = new System.Windows.Forms.SaveFileDialog();
                // The suggested file name and folder come from the saved parse settings and the
                // SPECREF work folder.
                oDialog.FileName = Env.w.oParseVer.getSpecRefPasteSettingFileNm();
                oDialog.InitialDirectory = SpecRefPaste.GetWorkFolderInfo_SPECREF().FullName;
                oDialog.Filter = "JSONファイル(*.json)|*.json|すべてのファイル(*.*)|*.*";
                if (oDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // 作業フォルダ配下の場合はファイル名のみ、作業フォルダ配下以外ならフルパスファイル名を保存する
                    System.IO.FileInfo fi = new System.IO.FileInfo(oDialog.FileName);
                    // This is an exact, case-sensitive string comparison. Paths that differ only
                    // in letter case count as outside the work folder and are stored in full.
                    if (fi.Directory.FullName == SpecRefPaste.GetWorkFolderInfo_SPECREF().FullName)
                        Env.w.oParseVer.SpecRefPasteSettingFileNm = fi.Name;
                    else
                        Env.w.oParseVer.SpecRefPasteSettingFileNm = fi.FullName;
                    // The chosen file name is persisted before the sheet contents are written to
                    // it.
                    Env.SaveSetting();

                    // パース情報保存
                    Env.w.SaveParseVerToJSON(Env.w.oParseVer);

                    // wkから設定情報を取得してファイル保存
                    Excel.Worksheet wkSpecCopyPaste = Tools.GetFirstNamedSheet("SpecCopyPaste");
                    // The settings object is built from what is currently on the SpecCopyPaste
                    // sheet.
                    SpecRefPaste oSpecRefPaste = GetSpecRefPasteSetting(wkSpecCopyPaste);

                    // Fileに保存
                    BELTETO.MelleLio.DB.Tools.SaveJson(fi.FullName, oSpecRefPaste, Newtonsoft.Json.NullValueHandling.Include);

                    // シートに設情報ファイル反映
                    oSpecRefPaste.fileFullName = fi.FullName;
                    // fileFullName is set after SaveJson has written the file. Its value goes to
                    // the sheet's settingFnm cell, not into that write.
                    DisplaySpecRefPasteSetting(Env.w, oSpecRefPaste);

                    // パース情報保存
                    Env.w.SaveParseVerToJSON(Env.w.oParseVer);

                    System.Windows.Forms.MessageBox.Show(
                        "MSG-010: 処理完了しました。", crntProcNm,
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged. No message is shown, and FinallyProcess is not called
                // here.
                Log.WriteLine(ex.ToString(), Log.MessageType_ERROR);
            }
        }

        /// <summary>
        /// 設定情報
        /// 設定情報ロード
        /// </summary>
        /// <param name="control"></param>
        public void OnActionBtnLoadSpecRefPasteSetting(Microsoft.Office.Core.IRibbonControl control)
        {
            string crntProcNm = "設定情報ロード";
            try
            {
                // ファイルダイアログ表示
                System.Windows.Forms.OpenFileDialog oDialog = new System.Windows.Forms.OpenFileDialog();
                oDialog.InitialDirectory = SpecRefPaste.GetWorkFolderInfo_SPECREF().FullName;
                oDialog.Filter = "JSONファイル(*.json)|*.json|すべてのファイル(*.*)|*.*";
                oDialog.FileName = Env.w.oParseVer.getSpecRefPasteSettingFileNm();
                oDialog.FilterIndex = 1;
                if (oDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // 作業フォルダ配下の場合はファイル名のみ、作業フォルダ配下以外ならフルパスファイル名を保存する
                    System.IO.FileInfo fi = new System.IO.FileInfo(oDialog.FileName);
                    if (fi.Directory.FullName == SpecRefPaste.GetWorkFolderInfo_SPECREF().FullName)
                        Env.w.oParseVer.SpecRefPasteSettingFileNm = fi.Name;
                    else
                        Env.w.oParseVer.SpecRefPasteSettingFileNm = fi.FullName;
                    // LoadSpecRefPasteSetting takes no path, so it depends on
                    // SpecRefPasteSettingFileNm having just been set above.
                    SpecRefPaste oSpecRefPaste = Env.LoadSpecRefPasteSetting();
                    DisplaySpecRefPasteSetting(Env.w, oSpecRefPaste);

                    // パース情報保存
                    Env.w.SaveParseVerToJSON(Env.w.oParseVer);

                    System.Windows.Forms.MessageBox.Show(
                        "MSG-010: 処理完了しました。", crntProcNm,
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, with no message to the user.
                Log.WriteLine(ex.ToString(), Log.MessageType_ERROR);
            }
        }
        /// <summary>
        /// SpecRefPasteを設定情報シートに展開する
        /// </summary>
        /// <param name="w"></param>
        /// <param name="oSpecRefPaste"></param>
        protected void DisplaySpecRefPasteSetting(Workspace w, SpecRefPaste oSpecRefPaste)
        {
            Excel.Worksheet wk = Tools.GetFirstNamedSheet("SpecCopyPaste");
            Excel.ListObject lo = Tools.GetListObject(wk, "tblCopyPaste");

            // The copy-paste table is reset with one InitTab argument when entries exist and
            // another when there are none.
            if (oSpecRefPaste != null && oSpecRefPaste.lstEleRefDef != null && oSpecRefPaste.lstEleRefDef.Count > 0)
            {
                Tools.InitTab(lo, 3);
            }
            else
            {
                Tools.InitTab(lo, 5);
            }

            // When oSpecRefPaste is null, only the table reset above takes place.
            if (oSpecRefPaste != null)
            {
                // The settings file path is written as a linked value, then set as the settingFnm
                // name value.
                Tools.SetValAndUrl(wk, "settingFnm", oSpecRefPaste.fileFullName, "-", oSpecRefPaste.fileFullName);
                Tools.SetNameValue(wk, "settingFnm", oSpecRefPaste.fileFullName);
                Tools.SetNameValue(wk, "srchModuleID", oSpecRefPaste.srchModuleID);
                Tools.SetNameValue(wk, "srchEleNm", oSpecRefPaste.srchEleNm);
                Tools.SetNameValue(wk, "srchElePos", oSpecRefPaste.srchElePos);
                Tools.SetNameValue(wk, "srchCmmt", oSpecRefPaste.srchCmmt);
                Tools.SetNameValue(wk, "revCmmt", oSpecRefPaste.revCmmt);
                Tools.SetNameValue(wk, "revCmmtOpt", oSpecRefPaste.revCmmtOpt);
                if (oSpecRefPaste.lstEleRefDef != null)
                {
                    int cnt = 0;
                    // Rows are inserted at positions 1, 2, 3…, keeping list order. Column 1 holds
                    // a 1-based number, and columns 2 to 8 match what GetSpecRefPasteSetting reads
                    // back.
                    foreach (var eleDef in oSpecRefPaste.lstEleRefDef)
                    {
                        Excel.ListRow lrCopyPaste = lo.ListRows.Add(cnt + 1);
                        lrCopyPaste.Range[1] = cnt + 1;
                        lrCopyPaste.Range[2] = eleDef.refEleNm;
                        lrCopyPaste.Range[3] = eleDef.eleNm;
                        lrCopyPaste.Range[4] = eleDef.eleNmJp;
                        lrCopyPaste.Range[5] = eleDef.meta;
                        lrCopyPaste.Range[6] = eleDef.target;
                        lrCopyPaste.Range[7] = eleDef.parameters;
                        lrCopyPaste.Range[8] = eleDef.remark;
                        cnt++;
                    }
                }
            }
        }

        /// <summary>
        /// 表示内容からSpecRefPasteを作る
        /// </summary>
        protected SpecRefPaste GetSpecRefPasteSetting(Excel.Worksheet wk)
        {
            // The reverse of DisplaySpecRefPasteSetting. It reads the named inputs and columns 2
            // to 8 of each row; the number in column 1 is not read.
            SpecRefPaste oSpecRefPaste = new SpecRefPaste();
            oSpecRefPaste.srchModuleID = Tools.GetNameValue(wk, "srchModuleID");
            oSpecRefPaste.srchEleNm = Tools.GetNameValue(wk, "srchEleNm");
            oSpecRefPaste.srchElePos = Tools.GetNameValue(wk, "srchElePos");
            oSpecRefPaste.srchCmmt = Tools.GetNameValue(wk, "srchCmmt");
            oSpecRefPaste.revCmmt = Tools.GetNameValue(wk, "revCmmt");
            oSpecRefPaste.revCmmtOpt = Tools.GetNameValue(wk, "revCmmtOpt");
            oSpecRefPaste.lstEleRefDef = new List<SpecRefPaste.EleRefDef>();

            Excel.ListObject lo = Tools.GetListObject(wk, "tblCopyPaste");
            for (int i = 1; i <= lo.ListRows.Count; i++)
            {
                Excel.ListRow lr = lo.ListRows[i];
                // Range.Text gives the displayed text, so formatted values are taken as shown.
                // eleNm is assigned twice with the same cell.
                string eleNm = (lr.Range[3] as Excel.Range).Text as string;
                SpecRefPaste.EleRefDef eleRefDef = new SpecRefPaste.EleRefDef();
                eleRefDef.eleNm = eleNm;
                eleRefDef.refEleNm = (lr.Range[2] as Excel.Range).Text as string;
                eleRefDef.eleNm = (lr.Range[3] as Excel.Range).Text as string;
                eleRefDef.eleNmJp = (lr.Range[4] as Excel.Range).Text as string;
                eleRefDef.meta = (lr.Range[5] as Excel.Range).Text as string;
                eleRefDef.target = (lr.Range[6] as Excel.Range).Text as string;
                eleRefDef.parameters = (lr.Range[7] as Excel.Range).Text as string;
                eleRefDef.remark = (lr.Range[8] as Excel.Range).Text as string;
                oSpecRefPaste.lstEleRefDef.Add(eleRefDef);
            }

            // 末尾のデータがないものを削除
            for (int i = oSpecRefPaste.lstEleRefDef.Count - 1; i >= 0; i--)
            {
                // Empty entries are removed from the end only, stopping at the first one that is
                // not empty. For example, A, empty, B, empty, empty becomes A, empty, B.
                if (!oSpecRefPaste.lstEleRefDef[i].isEmpty)
                    break;
                oSpecRefPaste.lstEleRefDef.RemoveAt(i);
            }

            return oSpecRefPaste;
        }

        #endregion
    }
}
