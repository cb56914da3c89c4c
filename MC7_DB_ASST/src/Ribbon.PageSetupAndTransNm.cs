using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using BELTETO.MelleLio.DB;
using BELTETO.MelleLio.DB.SQLParse;
using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.Office.Core;
using System.Runtime.InteropServices;
using System.Reflection;

namespace MC7_DB_ASST
{
    public partial class Ribbon : IRibbonExtensibility
    {
        #region リボンメソッド

        /// <summary>
        /// 罫線抜けチェック
        /// </summary>
        /// <param name="control"></param>
        public void onActionBtnJudgeLineStyle(IRibbonControl control)
        {
            // The whole check runs inside the Env start/exception/finally bracket; the
            // StreamWriter is declared outside the try so the finally block can flush and close it
            // even when a sheet read throws partway through.
            string funNm = "罫線抜けチェック";
            Workspace w = Env.w;
            System.IO.StreamWriter sw = null;
            try
            {
                Env.StartExcelProcess(funNm, true);

                Globals.ThisWorkbook.Application.Cursor = Excel.XlMousePointer.xlDefault;
                // Type 8 makes Excel's InputBox return a Range reference. Only the workbook that
                // owns the picked cell matters; the cell itself is never used. Cancelling yields a
                // non-Range value, which the cast turns into null, and the method returns.
                var rangeSelect = Globals.ThisWorkbook.Application.InputBox("対象のExcelファイルを開き、任意のセルを選択してください。", "Excel選択", Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, 8) as Excel.Range;
                if (rangeSelect == null) return;

                Globals.ThisWorkbook.Application.ScreenUpdating = false;
                Globals.ThisWorkbook.Application.Cursor = Excel.XlMousePointer.xlWait;

                int r;
                int c;
                Excel.XlLineStyle borderType;
                List<string> lstRow = new List<string>();

                // The sheet's Parent is its workbook, so the user can pick a cell in any open
                // workbook, not only this add-in's book.
                Excel.Workbook wb = rangeSelect.Worksheet.Parent as Excel.Workbook;
                // Dots are replaced so the extension becomes part of the base name. For example,
                // "Book1.xlsx" becomes "Book1_xlsx_linestyle_check.csv". The name has no folder,
                // so the StreamWriter resolves it against the process's current directory and
                // overwrites any existing file (append is false).
                string outFnm = wb.Name.Replace(".", "_") + "_linestyle_check.csv";
                sw = new System.IO.StreamWriter(outFnm, false, Encoding.GetEncoding("Shift_JIS"));

                foreach (Excel.Worksheet sheet in wb.Worksheets)
                {
                    // Hidden and very-hidden sheets are skipped entirely, so they produce no rows
                    // in the output.
                    if (sheet.Visible == Excel.XlSheetVisibility.xlSheetVisible)
                    {
                        Excel.Range rngSelected = Globals.ThisWorkbook.Application.Selection as Excel.Range;
                        // The scanned area is the print area when one is set, otherwise the used
                        // range. Row and column indexes below are therefore relative to that
                        // area's top-left cell, not to A1.
                        if (string.IsNullOrEmpty(sheet.PageSetup.PrintArea))
                        {
                            rngSelected = sheet.UsedRange;
                        }
                        else
                        {
                            rngSelected = sheet.Range[sheet.PageSetup.PrintArea];
                        }
                        int nrows = rngSelected.Rows.Count;
                        int ncols = rngSelected.Columns.Count;

                        // Each cell is judged at its own top-left grid corner. Four edges meet
                        // there: the top edge of the cell to the left, the top edge of this cell,
                        // the left edge of the cell above, and the left edge of this cell.
                        for (r = 1; r <= nrows; r++)
                        {
                            var row = rngSelected.Rows[r];
                            for (c = 1; c <= ncols; c++)
                            {
                                Excel.Range thisCell = rngSelected.Cells[r, c] as Excel.Range;

                                // LeftEdge
                                if (r == 1)
                                {
                                    // In the first row of the area there is no cell above, so the
                                    // vertical line arriving from above is treated as absent.
                                    borderType = Excel.XlLineStyle.xlLineStyleNone;
                                }
                                else
                                {
                                    Excel.Range upperCell = rngSelected.Cells[r - 1, c] as Excel.Range;
                                    borderType = (Excel.XlLineStyle)upperCell.Borders[Excel.XlBordersIndex.xlEdgeLeft].LineStyle;
                                }
                                // Despite its name, borderTypeUpper holds the left edge of the
                                // cell above, which is the vertical segment entering the corner
                                // from above.
                                Excel.XlLineStyle borderTypeUpper = borderType;

                                // TopEdge
                                if (c == 1)
                                {
                                    // In the first column there is no cell to the left, so the
                                    // horizontal line arriving from the left is treated as absent.
                                    borderType = Excel.XlLineStyle.xlLineStyleNone;
                                }
                                else
                                {
                                    Excel.Range leftCell = rngSelected.Cells[r, c - 1] as Excel.Range;
                                    borderType = (Excel.XlLineStyle)leftCell.Borders[Excel.XlBordersIndex.xlEdgeTop].LineStyle;
                                }
                                // Despite its name, borderTypeLeft holds the top edge of the left
                                // neighbour, which is the horizontal segment entering the corner
                                // from the left.
                                Excel.XlLineStyle borderTypeLeft = borderType;

                                // The two edges of this cell are the segments leaving the corner:
                                // rightward along the top and downward along the left.
                                Excel.XlLineStyle borderTypeTop = (Excel.XlLineStyle)thisCell.Borders[Excel.XlBordersIndex.xlEdgeTop].LineStyle;
                                Excel.XlLineStyle borderTypeLeftFnc = (Excel.XlLineStyle)thisCell.Borders[Excel.XlBordersIndex.xlEdgeLeft].LineStyle;
                                // 罫線抜け判定
                                if (!LineStyleJudge(borderTypeLeft, borderTypeTop, borderTypeUpper, borderTypeLeftFnc))
                                {
                                    // Each flagged cell becomes one CSV line holding the sheet
                                    // name and the A1-style address. The buffer list is cleared
                                    // and reused for every line, and both values are
                                    // double-quoted.
                                    lstRow.Clear();
                                    lstRow.Add(sheet.Name);
                                    lstRow.Add(thisCell.get_Address(Type.Missing, Type.Missing, Excel.XlReferenceStyle.xlA1).ToString());
                                    sw.WriteLine(string.Join(",", StringTools.DoubleQuote(lstRow)));
                                }
                            }
                        }
                    }
                }
                // This message is shown only when every visible sheet was scanned without an
                // exception.
                MessageBox.Show("MSG-010: 処理完了しました。"
                + string.Format("出力結果がマイ ドキュメントフォルダに{0}を保存しました。", outFnm),
                funNm, MessageBoxButtons.OK, MessageBoxIcon.Information);

            }
            catch (Exception ex)
            {
                // Any failure, including one in COM access while reading borders, is handed to
                // Env.ExceptionProcess. The partially written CSV is still flushed and closed in
                // the finally block.
                Env.ExceptionProcess(funNm, ex);
            }
            finally
            {
                // Env.FinallyProcess runs on every exit path, including the early return after a
                // cancelled InputBox, when sw is still null.
                Env.FinallyProcess(ribbon);
                if (sw != null)
                {
                    sw.Flush();
                    sw.Close();
                }
            }
        }

        /// <summary>
        /// 罫線判定関数
        /// </summary>
        /// <param name="h1"></param>
        /// <param name="h2"></param>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <returns></returns>
        public bool LineStyleJudge(Excel.XlLineStyle h1, Excel.XlLineStyle h2, Excel.XlLineStyle v1, Excel.XlLineStyle v2)
        {

            // When no vertical line passes through the corner, the horizontal line should continue
            // with the same style. For example, if the left neighbour's top edge is continuous,
            // this cell's top edge is none, and both verticals are none, h1 differs from h2, so
            // the method returns false and the cell is reported.
            if (v1 == Excel.XlLineStyle.xlLineStyleNone && v2 == Excel.XlLineStyle.xlLineStyleNone && h1 != h2)
            {
                return false;
            }
            // This is the mirror case: with no horizontal line through the corner, the vertical
            // line from above must continue into this cell's left edge with the same style.
            if (h1 == Excel.XlLineStyle.xlLineStyleNone && h2 == Excel.XlLineStyle.xlLineStyleNone && v1 != v2)
            {
                return false;
            }
            // Any corner where a crossing line exists on the other axis is accepted, so a style
            // change at a T or cross junction is never reported.
            return true;
        }

        /// <summary>
        /// 印刷設定
        /// </summary>
        /// <param name="control"></param>
        public void onActionBtnGetPageSetup(IRibbonControl control)
        {
            // The dialog model is cached in a field, so the paths, the append flag and the two
            // callbacks survive between clicks. They are set up only on the first click, when the
            // field is still null.
            string funNm = "ヘッダー・フッター";
            try
            {
                Env.StartExcelProcess(funNm, true);

                Workspace w = Env.w;

                // モデルクラスのインスタンス化（最初の１回だけにする）
                if (dlgXlsxPageSetupModel == null)
                {
                    dlgXlsxPageSetupModel = new DialogXlsxPageSetupModel();
                    // Empty export and import paths from the settings fall back to fixed CSV names
                    // inside the workspace's work folder.
                    dlgXlsxPageSetupModel.ExcelInitialDirectory = w.folder;
                    dlgXlsxPageSetupModel.XFNm = Env.confXlsxPageSetupXFNm;
                    dlgXlsxPageSetupModel.ExpFNm = Env.confXlsxPageSetupExpFNm;
                    dlgXlsxPageSetupModel.ImpFNm = Env.confXlsxPageSetupImpFNm;
                    dlgXlsxPageSetupModel.AppendFlg = true;
                    if (string.IsNullOrEmpty(dlgXlsxPageSetupModel.ExpFNm))
                    {
                        dlgXlsxPageSetupModel.ExpFNm = Path.Combine(w.workFolder, "PageSetupExp.csv");
                    }
                    if (string.IsNullOrEmpty(dlgXlsxPageSetupModel.ImpFNm))
                    {
                        dlgXlsxPageSetupModel.ImpFNm = Path.Combine(w.workFolder, "PageSetupImp.csv");
                    }

                    // CSV出力処理
                    dlgXlsxPageSetupModel.OnCSVExport = new Action(() =>
                    {
                        // This callback is run by the dialog. It has no catch block, so exceptions
                        // leave the lambda to whatever invokes OnCSVExport; the finally block only
                        // guarantees the writer is closed.
                        System.IO.StreamWriter sw = null;
                        try
                        {
                            // The current workbook and export paths are passed to
                            // Env.CheckSettingChange before any file work, so the values typed in
                            // the dialog are checked against the stored settings first.
                            Env.CheckSettingChange(new Dictionary<string, string>() {
                                { "confXlsxPageSetupXFNm", dlgXlsxPageSetupModel.XFNm},
                                { "confXlsxPageSetupExpFNm", dlgXlsxPageSetupModel.ExpFNm }
                            }, true);

                            List<string> lst = new List<string>();

                            // 出力先ファイルもチェック
                            FileInfo csvFInfo = new FileInfo(dlgXlsxPageSetupModel.ExpFNm);
                            // Append mode is the default. When the user clears AppendFlg, an
                            // existing file is deleted and the FileInfo is recreated, so Exists
                            // and Length describe the now-missing file.
                            if(!dlgXlsxPageSetupModel.AppendFlg && csvFInfo.Exists)
                            {
                                csvFInfo.Delete();
                                csvFInfo = new FileInfo(dlgXlsxPageSetupModel.ExpFNm);
                            }
                            // The header row is written only when the target is new or
                            // zero-length. An appended export therefore keeps a single header at
                            // the top.
                            bool BasyoMrkFlg = true;
                            if (csvFInfo.Exists && csvFInfo.Length > 0) BasyoMrkFlg = false;

                            // The writer always opens in append mode. Overwriting is achieved only
                            // by the earlier delete.
                            sw = new System.IO.StreamWriter(dlgXlsxPageSetupModel.ExpFNm, true, Encoding.GetEncoding("Shift_JIS"));

                            // すでに立ち上がっているものは、そのExcelファイルを使う
                            if (xlApp == null) xlApp = new Excel.Application();
                            // The workbook is opened through the shared xlApp field, a separate
                            // Excel.Application that is created on first use and reused by later
                            // exports and imports.
                            Excel.Workbook wb = ExcelTools.GetWorkBook(xlApp, dlgXlsxPageSetupModel.XFNm, false, true);

                            // 処理にXlAppを利用するため、やり直し
                            checkXlApp(wb);

                            // Each visible sheet contributes exactly one CSV row of print
                            // settings. The column order comes from GetCsvTitleLst, which must
                            // line up with what GetCsvDataLst returns.
                            ExcelPrintSetupTools tool = new ExcelPrintSetupTools();
                            if(BasyoMrkFlg)
                            {
                                sw.WriteLine(string.Join(",", StringTools.DoubleQuote(tool.GetCsvTitleLst())));
                            }

                            foreach (Excel.Worksheet sheet in wb.Worksheets)
                            {
                                if (sheet.Visible == Excel.XlSheetVisibility.xlSheetVisible)
                                {
                                    sw.WriteLine(string.Join(",", StringTools.DoubleQuote(tool.GetCsvDataLst(sheet))));
                                }
                            }


                            // The workbook is closed without saving, and DisplayAlerts is switched
                            // off for the close. The previous value is restored afterwards, so the
                            // shared application keeps its setting.
                            bool displayAlerts = xlApp.DisplayAlerts;
                            xlApp.DisplayAlerts = false;
                            wb.Close(false);
                            xlApp.DisplayAlerts = displayAlerts;
                            // Releasing the runtime-callable wrapper drops this code's COM
                            // reference to the workbook. The xlApp instance itself stays alive in
                            // the field.
                            Marshal.ReleaseComObject(wb);

                            MessageBox.Show("MSG-010: 処理完了しました。", funNm, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        finally
                        {
                            if (sw != null)
                            {
                                sw.Flush();
                                sw.Close();
                            }
                        }
                    });

                    // CSV取込処理
                    dlgXlsxPageSetupModel.OnCSVImport = new Action(() =>
                    {
                        // The import path is checked as well, because this callback reads it,
                        // unlike the export callback.
                        Env.CheckSettingChange(new Dictionary<string, string>() {
                                { "confXlsxPageSetupXFNm", dlgXlsxPageSetupModel.XFNm},
                                { "confXlsxPageSetupExpFNm", dlgXlsxPageSetupModel.ExpFNm },
                                { "confXlsxPageSetupImpFNm", dlgXlsxPageSetupModel.ImpFNm }
                            }, true);

                        // The whole import CSV is loaded into the tool before the target workbook
                        // is opened. A read failure therefore aborts before Excel is touched.
                        ExcelPrintSetupTools tool = new ExcelPrintSetupTools();
                        tool.ReadCsv(dlgXlsxPageSetupModel.ImpFNm);

                        // すでに立ち上がっているものは、そのExcelファイルを使う
                        if (xlApp == null) xlApp = new Excel.Application();

                        Excel.Workbook wb = ExcelTools.GetWorkBook(xlApp, dlgXlsxPageSetupModel.XFNm, true, false);

                        // Calculation and event settings are saved, then set to manual and off
                        // while page settings are applied to every visible sheet. They are
                        // restored before saving, so the workbook is saved with the user's
                        // original modes.
                        xlApp.ScreenUpdating = true;
                        Excel.XlCalculation calculation = xlApp.Calculation;
                        bool enableEvents = xlApp.EnableEvents;
                        xlApp.Calculation = Excel.XlCalculation.xlCalculationManual;
                        xlApp.EnableEvents = false;
                        xlApp.Visible = false;

                        // 処理にXlAppを利用するため、やり直し
                        checkXlApp(wb);

                        foreach (Excel.Worksheet sheet in wb.Worksheets)
                        {
                            if (sheet.Visible == Excel.XlSheetVisibility.xlSheetVisible)
                            {
                                tool.SetPageSetup(sheet);
                            }
                        }

                        // DisplayAlerts is read here but only changed around Close. Saving through
                        // ExcelTools.Save happens with the user's alert setting still in force.
                        bool displayAlerts = xlApp.DisplayAlerts;

                        xlApp.Calculation = calculation;
                        xlApp.EnableEvents = enableEvents;

                        ExcelTools.Save(wb);
                        xlApp.DisplayAlerts = false;
                        // Close(true) follows the explicit save with alerts suppressed, so no save
                        // prompt can block the hidden application.
                        wb.Close(true);
                        xlApp.DisplayAlerts = displayAlerts;
                        Marshal.ReleaseComObject(wb);

                        MessageBox.Show("MSG-010: 処理完了しました。", funNm, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    });
                }

                // データ表示＆ダイアログ表示
                DialogXlsxPageSetup dlg = new DialogXlsxPageSetup();
                // A new dialog window is created on every click, but it binds to the same cached
                // model. Previously entered paths therefore reappear.
                dlg.DataContext = dlgXlsxPageSetupModel;

                // Excelアプリケーションを親プロセスに
                System.IntPtr MainWindowPtr = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
                // Setting the WPF window's owner to the host process's main window handle makes
                // Excel the parent, so the dialog stays above it.
                var wih = new System.Windows.Interop.WindowInteropHelper(dlg);
                wih.Owner = MainWindowPtr;

                // Env processing is paused while the modal dialog is open. It is resumed only when
                // ShowDialog returns something other than false. A cancelled dialog returns early,
                // and the finally block still calls FinallyProcess.
                Env.PauseProcess();
                if (dlg.ShowDialog() == false)
                {
                    return;
                }

                Env.RestartProcess();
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

        /// <summary>
        /// 項目名置換
        /// </summary>
        /// <param name="control"></param>
        public void onActionBtnTransNm(IRibbonControl control)
        {
            // Translation targets come from the TransNm sheet. The active sheet is used when it is
            // one; otherwise the first TransNm sheet is located.
            string funNm = "項目名置換";
            Workspace w = Env.w;

            try
            {

                Env.StartExcelProcess(funNm, true);

                // 操作シート
                Excel.Worksheet cSht;
                if (Env.ActiveSheet.IsNamedSheet("TransNm"))
                {
                    cSht = Env.ActiveSheet;
                }
                else
                {
                    // When the operation sheet had to be located, it is selected. In List mode the
                    // method then stops, because the user must first fill in the sheet's tables;
                    // the other modes continue immediately.
                    cSht = Tools.GetFirstNamedSheet("TransNm");
                    if (cSht == null)
                    {
                        Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。", "TransNmシート"), null, funNm);
                        return;
                    }
                    cSht.Select();
                    if (Env.transNmTyp == Env.TransNmTyp.List)
                    {
                        Env.ShowInfo(string.Format("MSG-003:本機能の操作シートを開きました。操作シートの画面案内に従って操作情報を入力し、操作ボタンを再度クリックしてください。"), null, funNm);
                        return;
                    }
                }

                // 指定のテーブルエイリアスタイプ
                string transTableAliasTyp = cSht.GetNameValue("transTableAliasTyp");
                // Only the text before the first colon is kept, trimmed. For example, "1 : label"
                // yields "1". A value without a colon makes IndexOf return -1, so Substring
                // throws, and the catch block reports it.
                transTableAliasTyp = transTableAliasTyp.Substring(0, transTableAliasTyp.IndexOf(":")).Trim();

                // 今回変換の対象となるテーブル情報
                // ※重複削除してるのも対策
                List<TableInfo> lstTInfo = new List<TableInfo>();

                // テーブル情報
                w.oEntity.ReadTabInfosFromJSON(w, false);
                // Table and column definitions are reloaded from JSON on every run, before any
                // table name on the sheet is resolved.
                w.ReadTabColumnInfosFromJSON(false);

                string pTran, pTrxt;

                // 結果データ(コメント取得指定があればコメ）
                bool JFlg = false;
                // Two ribbon buttons share this handler. Only the one whose id is btnTransNmJ
                // switches translation to the comment-based form.
                if (control.Id == "btnTransNmJ")
                {
                    JFlg = true;
                }

                List<TabAliasInfo> lstTabAlias = new List<TabAliasInfo>();
                var LobjTransTbl = Tools.GetListObject(cSht, "tblTransTbl");
                // The table list is walked from the last row up. Rows with a blank name in column
                // 2, or with a name GetTableInfo cannot resolve, are skipped.
                for (int endRowIdx = LobjTransTbl.ListRows.Count; endRowIdx >= 1; endRowIdx--)
                {
                    var row = LobjTransTbl.ListRows[endRowIdx];
                    pTran = ((Excel.Range)row.Range[2]).Text as string;
                    pTran = pTran.Trim();
                    if (string.IsNullOrEmpty(pTran)) continue;
                    TableInfo oti = w.GetTableInfo(pTran);
                    if (oti == null) continue;
                    TabAliasInfo tabAlias = new TabAliasInfo();
                    tabAlias.tblNm = pTran;
                    tabAlias.aliasNm = ((Excel.Range)row.Range[3]).Text as string;
                    tabAlias.aliasNm = tabAlias.aliasNm.Trim();
                    tabAlias.tInfo = oti;
                    // A blank alias in column 3 defaults to the table's physical name, or to its
                    // comment when JFlg is set.
                    if (string.IsNullOrEmpty(tabAlias.aliasNm))
                    {
                        if (JFlg == false)
                        {
                            tabAlias.aliasNm = oti.tbl_nm;
                        }
                        else
                        {
                            tabAlias.aliasNm = oti.cmmt;
                        }
                    }
                    // lstTabAlias keeps every row, duplicates included, in bottom-to-top order.
                    lstTabAlias.Add(tabAlias);
                    // lstTInfo holds each table once. A repeated table is removed and re-added, so
                    // it ends up at the position of its topmost row. For example, rows A, B, A are
                    // visited as A, B, A and give [A] → [A, B] → [B, A].
                    if (lstTInfo.Contains(oti))
                    {
                        lstTInfo.Remove(oti);
                    }
                    lstTInfo.Add(oti);
                }

                if (Env.transNmTyp == Env.TransNmTyp.List) // 通常までの指定
                {
                    string pTrans;
                    int i;
                    var LstTransSQL = Tools.GetListObject(cSht, "tblTransSQL");
                    // Column 2 is translated into column 4 with the final Translate flag false,
                    // and column 3 into column 5 with it true. Blank source cells leave their
                    // output cells untouched.
                    for (i = 1; i <= LstTransSQL.ListRows.Count; i++)
                    {
                        var row = LstTransSQL.ListRows[i];
                        pTran = ((Excel.Range)row.Range[2]).Text as string;
                        if (!string.IsNullOrEmpty(pTran))
                        {
                            pTrans = w.Translate(lstTInfo, lstTabAlias, pTran, JFlg, true, false, transTableAliasTyp);
                            row.Range[4].Value = pTrans;
                        }

                        pTrxt = ((Excel.Range)row.Range[3]).Text as string;
                        if (!string.IsNullOrEmpty(pTrxt))
                        {
                            pTrans = w.Translate(lstTInfo, lstTabAlias, pTrxt, JFlg, true, true, transTableAliasTyp);
                            row.Range[5].Value = pTrans;
                        }
                    }
                }
                if (Env.transNmTyp == Env.TransNmTyp.Clipboard) // クリップボード
                {
                    // The clipboard text is captured before the prompt. If the user copies nothing
                    // new, the earlier text is translated instead; if both are empty, the method
                    // warns and stops.
                    string beforeTxt = Clipboard.GetText();

                    Globals.ThisWorkbook.Application.Cursor = Excel.XlMousePointer.xlDefault;
                    MessageBox.Show("MSG-013: 置換する内容を「Cltl-C」でコピーしてください。" + "\n"
                    + "コピーした後に「OK」ボタンを押すと、置換の結果がクリップボードに出力され、「Ctrl-V」で貼り付けてください。", funNm, MessageBoxButtons.OK, MessageBoxIcon.Information);

                    string clpTxt = Clipboard.GetText();
                    if (string.IsNullOrEmpty(clpTxt)) clpTxt = beforeTxt;

                    if (string.IsNullOrEmpty(clpTxt))
                    {
                        MessageBox.Show("MSG-014: クリップボードに置換する内容がないでした。", funNm, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }

                    Globals.ThisWorkbook.Application.Cursor = Excel.XlMousePointer.xlWait;
                    // The second argument true asks Windows Forms to keep the data on the
                    // clipboard after the application exits.
                    Clipboard.SetDataObject(TransText(clpTxt, w, JFlg, transTableAliasTyp, lstTInfo, lstTabAlias), true);

                    MessageBox.Show("MSG-018: クリップボードにコピーしました。", funNm, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                if (Env.transNmTyp == Env.TransNmTyp.Selection) // 選択範囲
                {
                    Globals.ThisWorkbook.Application.Cursor = Excel.XlMousePointer.xlDefault;
                    var rangeSelect = Globals.ThisWorkbook.Application.InputBox("変換する範囲を選択してください。", "変換範囲選択", Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, 8) as Excel.Range;
                    if (rangeSelect == null) return;

                    // The visible cells of the source range are read into a 2-D array. The loops
                    // below index it from 1 up to GetLength, matching Excel's 1-based arrays.
                    object[,] val = ExcelTools.GetMatrixVisible(rangeSelect) as object[,];
                    var exportRange = Globals.ThisWorkbook.Application.InputBox("変換結果を出力するセルを選択してください。", "変換結果出力セル選択", Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, 8) as Excel.Range;
                    if (exportRange == null) return;
                    Globals.ThisWorkbook.Application.Cursor = Excel.XlMousePointer.xlWait;
                    // ２回ロジックに入るの富裕欲たされているので変換する（いまだとXとJで区別しないの）
                    for (int i = 1; i <= val.GetLength(0); i++)
                    {
                        for (int j = 1; j <= val.GetLength(1); j++)
                        {
                            if (val[i, j] != null)
                            {
                                w.Translate(lstTInfo, lstTabAlias, val[i, j].ToString(), JFlg, true, false, transTableAliasTyp);
                            }
                        }
                    }
                    for (int i = 1; i <= val.GetLength(0); i++)
                    {
                        for (int j = 1; j <= val.GetLength(1); j++)
                        {
                            if (val[i, j] != null)
                            {
                                val[i, j] = w.Translate(lstTInfo, lstTabAlias, val[i, j].ToString(), JFlg, true, true, transTableAliasTyp);
                            }
                        }
                    }
                    // The output range is sized to the source selection and anchored at the first
                    // cell the user picked. For example, a 3×2 source with output cell E10 fills
                    // E10:F12.
                    exportRange = exportRange.Worksheet.Range[exportRange.Cells[1, 1], exportRange.Worksheet.Cells[exportRange.Row + rangeSelect.Rows.Count - 1, exportRange.Column + rangeSelect.Columns.Count - 1]];

                    exportRange.Value = val;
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

        /// <summary>
        /// This translates multi-line clipboard text. Input that parses as a query with a FROM
        /// clause goes through the strict comment translation when JFlg is set; all other input
        /// goes line by line.
        /// </summary>
        private string TransText(string text, Workspace w, bool JFlg, string transTableAliasTyp, List<TableInfo> lstTInfo, List<TabAliasInfo> lstTabAlias)
        {
            // Lines are split only on CRLF. Text using bare LF stays a single element and is
            // translated as one line.
            string[] lineAry = text.Split(new[] { "\r\n" }, StringSplitOptions.None);
            string outStr;
            StringBuilder sb = new StringBuilder();

            SQLQueryParse parse = new SQLQueryParse(w, lineAry, true, "ClipBoard", null, null);
            // The strict path attaches table information from the workspace entity to the parsed
            // query and returns the translated text directly. It is given the original line count,
            // and lstTInfo and lstTabAlias are not used.
            if ( JFlg == true && SQLQuery.HasFromPart(parse.oSQLQuery, true))
            {
                parse.oSQLQuery.SetTableInfo(w.oEntity);
                return w.TranslateToJ_Strict(parse.oSQLQuery, parse.lstEle, transTableAliasTyp, true, lineAry.Length);
            }
            else
            {
                // As in the selection mode, a discarded first pass with flag false precedes the
                // pass with flag true that produces the output.
                foreach (string lineTxt in lineAry)
                {
                    w.Translate(lstTInfo, lstTabAlias, lineTxt, JFlg, true, false, transTableAliasTyp);
                }
                foreach (string beforeLine in lineAry)
                {
                    outStr = w.Translate(lstTInfo, lstTabAlias, beforeLine, JFlg, true, true, transTableAliasTyp);
                    // AppendLine adds a newline after every line, including the last. Input
                    // "a\r\nb" therefore yields two translated lines followed by a trailing line
                    // break.
                    sb.AppendLine(outStr);
                }
            }
            return sb.ToString();
        }

        #endregion
    }
}
