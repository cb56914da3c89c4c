/*
 * Ribbon button handlers that find a constant group, a Meta entry or a DB table in its spec
 * workbook and open that workbook at the matching place, in a separate Excel instance kept in the
 * shared xlApp field. Each handler starts a process, checks the workspace folder, takes a search
 * key from the selection, an input box or a search-sheet row, resolves it to a spec file, opens
 * the file with ExcelTools.GetWorkBook and searches it. checkXlApp must run after each open, so
 * that xlApp follows the instance that really owns the book. Env.FinallyProcess(ribbon) runs on
 * every exit path.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using BELTETO.MelleLio.DB;
using Application = Microsoft.Office.Interop.Excel.Application;
using FileParse = BELTETO.MelleLio.DB.FileParse;

namespace MC7_DB_ASST {
    public partial class Ribbon {
        #region 定数定義起動
        /// <summary>
        /// The group key is resolved in up to three stages, each used only when the earlier one
        /// left projId or id empty. First the input is parsed directly. Next, on the DBUpd sheet,
        /// the column's meta is read through the history table. Last, all table and column info is
        /// reloaded from JSON and every column is scanned for a name or comment match.
        /// </summary>
        public void OnActionBtnOpenExcel_Const(Microsoft.Office.Core.IRibbonControl control) {
            string pn = "定数実装仕様開き";
            var w = Env.w;
            var sht = Env.ActiveSheet;
            // logFlg is true only while this handler owns an instance it created and has not
            // shown, so finally quits it. errFlg stops finally from making a reused instance
            // visible after a failure or cancel.
            bool logFlg = false;
            bool errFlg = false;
            try {
                Env.StartExcelProcess(pn, true);
                // A failed folder check sets errFlg, so a reused hidden instance stays hidden.
                if (!CheckWsFolder(pn)) {
                    errFlg = true;
                    return;
                }
                Globals.ThisWorkbook.Application.ScreenUpdating = false;
                string ps;
                // Only the top-left visible cell of the selection is used. A non-string value
                // becomes null through the as cast and leads to the input box.
                var cells = ExcelTools.GetMatrixVisible(Globals.ThisWorkbook.Application.Selection as Range);
                if (cells==null || cells[1, 1] == null) {
                    ps = string.Empty;
                } else {
                    ps = cells[1, 1] as string;
                }
                string prompt = "定数グループを入力してください。\n" +
                                "例：「#MA.DAY_WEEK_TYP」、「MA.DAY_WEEK_TYP」、「MAC_DAY_WEEK_TYP」";
                if (string.IsNullOrEmpty(ps)) {
                    // The pointer is set back to normal before the input box is shown.
                    Globals.ThisWorkbook.Application.Cursor = XlMousePointer.xlDefault;
                    // Excel's InputBox returns the boolean False on cancel, so the as cast gives
                    // null and the handler ends the same way as for empty input.
                    ps = Globals.ThisWorkbook.Application.InputBox(prompt, "定数グループ入力", "") as string;
                    if (string.IsNullOrEmpty(ps)) {
                        errFlg = true;
                        return;
                    }
                }
                var csi = ConstSpecInfoF.GetConstSpecInfo(ps);
                // First fallback: on the DBUpd sheet, the entered value is treated as a column of
                // the table named in tblDBHist.
                if (string.IsNullOrEmpty(csi.projId) || string.IsNullOrEmpty(csi.id)) {
                    //履歴
                    if (sht.IsNamedSheet("DBUpd")) {
                        var tblNm = sht.GetTabCellText("tblDBHist", 1, 0);
                        string colNm = null;
                        var histTbl = sht.GetListObject("tblDBHist");
                        // Scans tblDBHist rows from the first up to the current row. The first row
                        // whose column-1 text ends with "-" and is a prefix of tblNm gives colNm
                        // from column 2. For example, prefix "MA-" matches table "MA-XXX".
                        for (int i = 1; i <= histTbl.GetCurListRow().Index; i++) {
                            ListRow xlRow = histTbl.ListRows[i];
                            var prefix = ((Range)xlRow.Range[1]).Text as string;
                            if (prefix.EndsWith("-") && tblNm.StartsWith(prefix)) {
                                colNm = ((Range)xlRow.Range[2]).Text as string;
                                break;
                            }
                        }
                        if (!string.IsNullOrEmpty(colNm)) {
                            // colNm is upper-cased and mapped to a general table name. Column info
                            // is looked up by the table's subProjID, then by tbl_nm.
                            var tblId = Workspace.GetGeneralTableNm(colNm.ToUpper());
                            if (w.oEntity.dictTableInfo.ContainsKey(tblId)) {
                                var tbl = w.oEntity.dictTableInfo[tblId];
                                var tabInfos = w.oEntity.dictColInfo[tbl.subProjID][tbl.tbl_nm];
                                // If tblDBHist has a current row, its second cell replaces ps as
                                // the column name. That column's meta is then parsed as the
                                // constant group.
                                if (sht.GetListObject("tblDBHist").GetCurListRow(out _, out _) is ListRow ws) {
                                    ps = ws.GetTabCellText(2);
                                }
                                var meta = MCDBTools.getColInfo(tabInfos, ps).meta;
                                if (!string.IsNullOrEmpty(meta)) {
                                    csi = ConstSpecInfoF.GetConstSpecInfo(meta);
                                }
                            }
                        }
                    }
                }
                if (string.IsNullOrEmpty(csi.projId) || string.IsNullOrEmpty(csi.id)) {
                    // Second fallback: the JSON info is reloaded, and the first column in any
                    // project and table whose name or comment matches ps supplies the meta. The
                    // flag breaks out of all three loops.
                    w.oEntity.ReadTabInfosFromJSON(w);
                    w.ReadTabColumnInfosFromJSON(false);
                    bool catchFlg = false;
                    foreach (var projInfo in w.oEntity.dictColInfo) {
                        foreach (var tabInfo in projInfo.Value) {
                            foreach (var colInfo in tabInfo.Value) {
                                if (BELTETO.MelleLio.DB.Tools.compareVal(false, ps, new[] { colInfo.col_nm, colInfo.cmmt })) {
                                    csi = ConstSpecInfoF.GetConstSpecInfo(colInfo.meta);
                                    catchFlg = true;
                                    break;
                                }
                            }
                            if (catchFlg) {
                                break;
                            }
                        }
                        if (catchFlg) {
                            break;
                        }
                    }
                }
                // All stages failed, so the prompt text is shown again with the parse error.
                if (string.IsNullOrEmpty(csi.projId) || string.IsNullOrEmpty(csi.id)) {
                    Env.ShowErr($"{string.Format("MSG-121: {0}が{1}として解析できません。", ps, "定数")}\n{prompt}", title: pn);
                    errFlg = true;
                    return;
                }
                // Two candidates are fetched: the plain spec file and the variant chosen by the
                // true flag. Only the plain one is required; the variant is tried only when it
                // exists.
                var constExcel = ConstSpecInfoF.GetConstDefFile(w, csi);
                var constExcelZip = ConstSpecInfoF.GetConstDefFile(w, csi, true);
                if (constExcel == null) {
                    Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。", $"{ps}の定数実装仕様書"), title: pn);
                    errFlg = true;
                    return;
                }
                // A new instance starts hidden with alerts off. logFlg marks it for quitting
                // unless a workbook ends up shown.
                if (xlApp == null) {
                    logFlg = true;
                    xlApp = new Application() {
                        DisplayAlerts = false
                    };
                }
                xlApp.Visible = false;
                bool open = false;
                // The variant file is tried only for the btnOpenExcelConst control. Any other
                // control id skips straight to the plain file.
                if (constExcelZip!=null && control.Id == "btnOpenExcelConst") {
                    Globals.ThisWorkbook.Application.StatusBar = $"Opening {constExcelZip.FullName}";
                    var xlBook = ExcelTools.GetWorkBook(xlApp, constExcelZip.FullName);
                    // Must follow GetWorkBook: if the book opened in another instance, xlApp is
                    // switched before Visible or Activate is used.
                    checkXlApp(xlBook);
                    // On a hit, history is recorded, the book is shown, and logFlg is cleared so
                    // the instance survives finally. On a miss, the book is closed and the plain
                    // file is tried.
                    open = FileParse.ConstXlsx.Search(xlBook, csi);
                    if (open) {
                        AddHistoryModule("C", csi.const_id, csi.nm);
                        xlApp.Visible = true;
                        xlBook.Activate();
                        logFlg = false;
                    } else {
                        ExcelTools.Close(xlBook);
                    }
                }
                if (!open) {
                    Globals.ThisWorkbook.Application.StatusBar = $"Opening {constExcel.FullName}";
                    var xlBook = ExcelTools.GetWorkBook(xlApp, constExcel.FullName);
                    checkXlApp(xlBook);
                    open = FileParse.ConstXlsx.Search(xlBook, csi);
                    if (open) {
                        AddHistoryModule("C", csi.const_id, csi.nm);
                        xlApp.Visible = true;
                        xlBook.Activate();
                        logFlg = false;
                    } else {
                        ExcelTools.Close(xlBook);
                    }
                }
                // Neither workbook contained the group.
                if (!open) {
                    Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。", $"{ps}の定数定義"), title: pn);
                    errFlg = true;
                }
            } catch (Exception er) {
                Env.ExceptionProcess(pn, er);
            } finally {
                // An instance created here and never shown is quit and its COM reference released.
                // A reused instance is made visible again only when no error flag was set.
                if (xlApp!=null) {
                    if (logFlg) {
                        xlApp.Quit();
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(xlApp);
                        xlApp = null;
                    } else if (!errFlg) { 
                        xlApp.Visible = true;
                    }
                }
                Env.FinallyProcess(ribbon);
            }
        }
        #endregion

        #region Meta実装仕様起動
        /// <summary>
        /// Follows the constant handler's flow but resolves the key only by direct parsing. It
        /// searches with MetaSpecXlsx, records no history, and tries the variant file only for
        /// btnOpenExcelMeta.
        /// </summary>
        public void OnActionBtnOpenExcel_Meta(Microsoft.Office.Core.IRibbonControl control) {
            string pn = "Meta実装仕様開き";
            var w = Env.w;
            var sht = Env.ActiveSheet;
            bool logFlg = false;
            bool errFlg = false;
            try {
                Env.StartExcelProcess(pn, true);
                if (!CheckWsFolder(pn)) {
                    errFlg = true;
                    return;
                }
                Globals.ThisWorkbook.Application.ScreenUpdating = false;
                string ps;
                var cells = ExcelTools.GetMatrixVisible(Globals.ThisWorkbook.Application.Selection as Range);
                if (cells == null || cells[1, 1] == null) {
                    ps = string.Empty;
                } else {
                    ps = cells[1, 1] as string;
                }
                string prompt = "Metaを入力してください。\n例：「#MA.DAY_WEEK_TYP」、「MA.DAY_WEEK_TYP」、「MAC_DAY_WEEK_TYP」";
                if (string.IsNullOrEmpty(ps)) {
                    Globals.ThisWorkbook.Application.Cursor = XlMousePointer.xlDefault;
                    ps = Globals.ThisWorkbook.Application.InputBox(prompt, "Meta入力", "") as string;
                    if (string.IsNullOrEmpty(ps)) {
                        errFlg = true;
                        return;
                    }
                }
                var csi = ConstSpecInfoF.GetConstSpecInfo(ps);
                if (string.IsNullOrEmpty(csi.projId) || string.IsNullOrEmpty(csi.id)) {
                    Env.ShowErr($"{string.Format("MSG-121: {0}が{1}として解析できません。", ps, "Meta")}\n{prompt}", title: pn);
                    errFlg = true;
                    return;
                }
                var metaExcel = ConstSpecInfoF.GetMetatDefFile(w, csi);
                var metaExcelZip = ConstSpecInfoF.GetMetatDefFile(w, csi, true);
                if (metaExcel == null) {
                    Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。", $"{ps}のMeta実装仕様書"), title: pn);
                    errFlg = true;
                    return;
                }
                if (xlApp == null) {
                    logFlg = true;
                    xlApp = new Application() {
                        DisplayAlerts = false
                    };
                }
                xlApp.Visible = false;
                bool open = false;
                if (metaExcelZip!=null && control.Id == "btnOpenExcelMeta") {
                    Globals.ThisWorkbook.Application.StatusBar = $"Opening {metaExcelZip.FullName}";
                    var xlBook = ExcelTools.GetWorkBook(xlApp, metaExcelZip.FullName);
                    checkXlApp(xlBook);
                    open = FileParse.MetaSpecXlsx.Search(xlBook, csi);
                    if (open) {
                        xlApp.Visible = true;
                        xlBook.Activate();
                        logFlg = false;
                    } else {
                        ExcelTools.Close(xlBook);
                    }
                }
                if (!open) {
                    Globals.ThisWorkbook.Application.StatusBar = $"Opening {metaExcel.FullName}";
                    var xlBook = ExcelTools.GetWorkBook(xlApp, metaExcel.FullName);
                    // A hit shows the book and keeps the instance; a miss closes the book before
                    // the error below.
                    open = FileParse.MetaSpecXlsx.Search(xlBook, csi);
                    if (open) {
                        xlApp.Visible = true;
                        xlBook.Activate();
                        logFlg = false;
                    } else {
                        ExcelTools.Close(xlBook);
                    }
                }
                if (!open) {
                    Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。", $"{ps}の定数定義"), title: pn);
                    errFlg = true;
                }
            } catch (Exception er) {
                Env.ExceptionProcess(pn, er);
            } finally {
                if (xlApp != null) {
                    if (logFlg) {
                        xlApp.Quit();
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(xlApp);
                        xlApp = null;
                    } else if (!errFlg) {
                        xlApp.Visible = true; 
                    }
                }
                Env.FinallyProcess(ribbon);
            }
        }
        #endregion

        #region DB実装仕様起動
        /// <summary>
        /// Reads the file name, project id and table name from the current row of the search sheet.
        /// Column positions differ per sheet. On any other sheet fName stays null and MSG-102 is
        /// shown. The named DB spec workbook is then opened, and its sheets are scanned for the
        /// table's marker row, plus the column row when one is given.
        /// </summary>
        public void onActionBtnOpenExcel(Microsoft.Office.Core.IRibbonControl control) {
            string pn = "DB実装仕様開き";
            var w = Env.w;
            //表紙，来歷，表·视图一覧，控制用
            String[] noOpenSht = { "表紙", "来歴", "テーブル・ビュー一覧", "制御用" };
            var sht = Env.ActiveSheet;
            try {
                Env.StartExcelProcess(pn, true);
                if (!CheckWsFolder(pn)) {
                    return;
                }
                Globals.ThisWorkbook.Application.ScreenUpdating = false;
                ListRow xlRow;
                string tblNm = null, clmNm = null, projId = null, fName = null;
                // Set for ColumnSearch and History rows, whose table name is a general name that
                // may map to several tables.
                bool histFlg = false;
                if (sht.IsNamedSheet("TableSearch")) {
                    xlRow = sht.GetListObject("tblTInfo").GetCurListRow();
                    fName = xlRow.Range[7].Text as string;
                    projId = xlRow.Range[4].Text as string;
                    tblNm = xlRow.Range[2].Text as string;
                } else if (sht.IsNamedSheet("ColumnSearch")) {
                    xlRow = sht.GetListObject("tblCInfo").GetCurListRow();
                    fName = xlRow.Range[5].Text as string;
                    projId = xlRow.Range[4].Text as string;
                    tblNm = xlRow.Range[2].Text as string;
                    clmNm = xlRow.Range[6].Text as string;
                    histFlg = true;
                } else if (sht.IsNamedSheet("History")) {
                    xlRow = sht.GetListObject("tblHistory").GetCurListRow();
                    fName = xlRow.Range[5].Text as string;
                    projId = xlRow.Range[4].Text as string;
                    tblNm = xlRow.Range[2].Text as string;
                    histFlg = true;
                }
                if (string.IsNullOrEmpty(fName)) {
                    //MSG-102: {0}を設定してください。
                    Env.ShowErr(string.Format("MSG-102: {0}を設定してください。", "機能"), title: pn);
                    return;
                }
                w.oEntity.ReadTabInfosFromJSON(w);
                if (histFlg) {
                    var tabInfos = w.oEntity.GetTableInfosByGeneralTableNm(tblNm);
                    // When the general name maps to more than one table, the user picks one in a
                    // dialog. A single match keeps the row's values.
                    if (tabInfos.Count > 1) {
                        var vw = new DialogTableComboBox();
                        var vm = new DialogTableComboBoxViewModel();
                        vw.DataContext = vm;
                        foreach (var tabInfo in tabInfos) {
                            vw.lbTbl.Items.Add(tabInfo.tbl_nm);
                        }
                        // Making the Excel main window the owner keeps the modal dialog tied to
                        // Excel.
                        var h = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
                        var helper = new System.Windows.Interop.WindowInteropHelper(vw);
                        helper.Owner = h;
                        vw.ShowDialog();
                        tblNm = vm.tblNm;
                        // An empty choice cancels. Otherwise projId is replaced by the full type
                        // name of the chosen table's object type.
                        if (string.IsNullOrEmpty(tblNm)) {
                            return;
                        }
                        projId = Tools.GetObjTypeFullName(w.oEntity.dictTableInfo[tblNm].obj_typ);
                        Globals.ThisWorkbook.Application.Cursor = XlMousePointer.xlWait;
                    }
                }
                // Rows opened from the History sheet are not added to the history again.
                if (!sht.IsNamedSheet("History")) {
                    AddHistoryTable(w, tblNm);
                }
                // This handler creates the instance with default alerts and does not quit it in
                // finally.
                if (xlApp == null) {
                    xlApp = new Application();
                }
                var fi = new FileInfo(w.GetDBDefFileName(fName));
                if (!fi.Exists) {
                    //MSG-101: {0}が見つかりません。
                    Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。", fi.FullName), title: pn);
                    return;
                }
                Globals.ThisWorkbook.Application.StatusBar = $@"Opening {fi.FullName}";
                var xlBook = ExcelTools.GetWorkBook(xlApp, fi.FullName);
                checkXlApp(xlBook);
                // A sheet is searched only if it is not in the skip list and its used range starts
                // in column A. Matrix column 1 must then be sheet column A for the marker check.
                foreach (Worksheet xlSheet in xlBook.Worksheets) {
                    if (!noOpenSht.Contains(xlSheet.Name.Trim()) && 
                        xlSheet.UsedRange.Column <= 1) {
                        Globals.ThisWorkbook.Application.StatusBar = $"Searching {fi.Name}[{xlSheet.Name}]";
                        var matrix = ExcelTools.GetMatrix(xlSheet.UsedRange);
                        if (matrix != null && matrix != null) {
                            for (var row = 1; row <= matrix.GetLength(0); row++) {
                                // Marker rows start with "*". A bare "*" ends the scan of that
                                // sheet unless projId is "Table" or "一時表", ignoring case.
                                // Otherwise a marker row whose column 2 equals tblNm, ignoring
                                // case, is the target.
                                if (matrix[row, 1] != null && matrix[row, 1] is string curName) {
                                    if (curName.StartsWith("*")) {
                                        if (curName.Length == 1
                                            && !"Table".Equals(projId, StringComparison.OrdinalIgnoreCase)
                                            && !"一時表".Equals(projId, StringComparison.OrdinalIgnoreCase)
                                            ) {
                                            //対象としないシート
                                            break;
                                        } else if (string.Equals((string)matrix[row, 2], tblNm, StringComparison.OrdinalIgnoreCase)) {
                                            // With a column name, row moves to that column's row
                                            // inside the table block, or stays on the marker row
                                            // if the column is not found.
                                            if (!string.IsNullOrEmpty(clmNm)) {
                                                row = SearchColNm(matrix, row, clmNm);
                                            }
                                            xlApp.Visible = true;
                                            xlBook.Activate();
                                            // If the book has no active sheet, the sheet
                                            // GetWorkSheet returns for index 0 is activated first,
                                            // before the target sheet.
                                            if (xlApp.ActiveSheet == null) {
                                                BELTETO.MelleLio.DB.Tools.GetWorkSheet(xlBook, 0).Activate();
                                            }
                                            xlSheet.Activate();
                                            (xlSheet.Cells[xlSheet.UsedRange.Row + row - 1, 2] as Microsoft.Office.Interop.Excel.Range).Select();
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // No sheet held the table, but the instance is still shown with the book open.
                Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。", tblNm), title: pn);
                xlApp.Visible = true;
            } catch (Exception er) {
                Env.ExceptionProcess(pn, er);
            } finally {
                Env.FinallyProcess(ribbon);
            }
        }

        /// <summary>
        /// When GetWorkBook returns a book owned by a different Excel instance, the current xlApp
        /// is kept in lstXlApp and xlApp switches to the book's owner. Later Visible, Activate and
        /// Quit calls then act on that instance.
        /// </summary>
        private void checkXlApp(Microsoft.Office.Interop.Excel.Workbook xlBook) {
            if (xlApp != xlBook.Application) {
                lstXlApp.Add(xlApp);
                xlApp = xlBook.Application;
            }
        }
        #region SearchColNm列を検出する
        /// <summary>
        /// 列を検出する
        /// </summary>
        /// <param name="matrix"></param>
        /// <param name="beginRow"></param>
        /// <param name="colNm"></param>
        protected int SearchColNm(object[,] matrix, int beginRow, string colNm) {
            // Scans only the rows after the table's marker row, stopping at the next "*" row. Only
            // rows whose first cell reads "0" or "1" are compared, ignoring case, on column 2. It
            // returns the marker row when nothing matches, so the caller selects the table header.
            // For example, a marker at 10 and a "1" row at 12 holding "USER_ID" return 12 for
            // "user_id".
            for (var row = beginRow + 1; row <= matrix.GetLength(0); row++) {
                if (matrix[row, 1] != null) {
                    // ToString handles numeric cells, because Excel returns 0 and 1 as doubles,
                    // and these print as "0" and "1".
                    var flg = matrix[row, 1].ToString();
                    if (flg.StartsWith("*")) {
                        break;
                    } else if (flg == "0" || flg == "1") {
                        if (string.Equals((string)matrix[row, 2], colNm, StringComparison.OrdinalIgnoreCase)) {
                            return row;
                        }
                    }
                }
            }
            return beginRow;
        }
        #endregion
        #endregion
    }
}
