/*
 * Exports and imports print page-setup information between an Excel workbook and a Shift_JIS CSV
 * file, through one shared dialog model. Each ribbon click handler resolves the workbook path,
 * sets up dlgXlsxPageSetupModel for its mode and opens the modal dialog. The dialog later calls
 * the model's Func, which runs the matching Fn method. Export writes a header row and then one row
 * per visible sheet. Import reads the CSV and applies it to every visible sheet, then saves. Both
 * reuse the xlApp field and start an Excel instance only when it is null.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using MessageBox = System.Windows.Forms.MessageBox;
using Office = Microsoft.Office.Core;
using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.Office.Tools.Excel;
using BELTETO.MelleLio.DB;

namespace MC7_DB_ASST
{
    public partial class Ribbon : Office.IRibbonExtensibility
    {
        #region ギャラリー

        /// <summary>
        /// xlsxレイアウト出力ボタンをクリック
        /// </summary>
        /// <param name="control"></param>
        public void XlsxPageSetupExpBtn_Click(Office.IRibbonControl control)
        {
            // Builds a caption such as "MC7_DB_ASST.Ribbon.XlsxPageSetupExpBtn_Click" from
            // reflection; it titles the message boxes and is captured by Func.
            string funNm = System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Namespace + "." +
                System.Reflection.MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name;

            //テーブル/パネル/ロジック/Excelレポート 判定
            if (!GetXlsxXLSFullPath(funNm)) return;

            // The dialog model is shared with the import button, so title, Func and DialogMode are
            // set again whenever the import button set them last; otherwise clicks only refresh the
            // file name and search settings.
            if (!dlgXlsxPageSetupModel.init || dlgXlsxPageSetupModel.DialogMode != "EXP")
            {
                dlgXlsxPageSetupModel.init = true;
                dlgXlsxPageSetupModel.functionNm = funNm;
                dlgXlsxPageSetupModel.title = "xlsxレイアウト書出";
                dlgXlsxPageSetupModel.Caption = "xlsxファイルのレイアウト情報を出力します";
                dlgXlsxPageSetupModel.Func = () => XlsxPageSetupExpFn(funNm);
                dlgXlsxPageSetupModel.headInfo = new List<string> { "【xlsx情報】" };
                dlgXlsxPageSetupModel.inputFNmLabel = "入";
                dlgXlsxPageSetupModel.isShowOutputFNm = true;
                dlgXlsxPageSetupModel.DialogMode = "EXP";
            }
            // Set outside the mode block, so every click picks up the current workbook path even
            // when the model keeps its earlier setup.
            dlgXlsxPageSetupModel.XFNm = excelFullFileNm;

            dlgXlsxPageSetupModel.search_word = searchWord;
            dlgXlsxPageSetupModel.search_word_isSheetName = searchWordIsSheetName;

            // ShowDialog fails on a window that is already visible, so the shared dialog is hidden
            // first.
            dlgXlsxPageSetupDlg.Hide();
            dlgXlsxPageSetupDlg.ShowDialog(Env.appWnd);
        }

        /// <summary>
        /// Runs through the dialog's Func; exceptions are not caught here and reach the caller,
        /// while the finally block still closes the CSV writer.
        /// </summary>
        public void XlsxPageSetupExpFn(string funNm)
        {
            StreamWriter sw = null;
            try
            {
                Env.CheckSettingChange(new Dictionary<string, string> { { "confXlsxPageSetupXFNm", dlgXlsxPageSetupModel.XFNm }, { "confXlsxPageSetupExpFNm", dlgXlsxPageSetupModel.ExpFNm } });

                FileInfo fi = new FileInfo(dlgXlsxPageSetupModel.ExpFNm);
                // Without AppendFlg an existing CSV is deleted. A new FileInfo is made so Exists
                // and Length reflect the deletion rather than cached state.
                if (!dlgXlsxPageSetupModel.AppendFlg && fi.Exists)
                {
                    fi.Delete();
                    fi = new FileInfo(dlgXlsxPageSetupModel.ExpFNm);
                }

                // The header row is written only when the file is missing or empty, e.g. appending
                // to a 0-byte file still gets a header, but appending to a file with data does
                // not.
                bool title_write = true;
                if (fi.Exists && fi.Length > 0)
                {
                    title_write = false;
                }

                // Opened in append mode, so in the append case new sheet rows follow the existing
                // lines.
                sw = new StreamWriter(dlgXlsxPageSetupModel.ExpFNm, true, Encoding.GetEncoding("Shift_JIS"));

                if (xlApp == null)
                    xlApp = new Excel.Application();

                var wb = ExcelTools.GetWorkBook(xlApp, dlgXlsxPageSetupModel.XFNm, false, true);
                checkXlApp(wb);

                var tool = new ExcelPrintSetupTools();
                if (title_write)
                {
                    sw.WriteLine(string.Join(",", tool.GetCsvTitleLst().DoubleQuote()));
                }

                // Hidden and very hidden sheets are skipped; each visible sheet adds one line in
                // Worksheets order.
                foreach (Excel.Worksheet ws in wb.Worksheets)
                {
                    if (ws.Visible == Excel.XlSheetVisibility.xlSheetVisible)
                    {
                        sw.WriteLine(string.Join(",", tool.GetCsvDataLst(ws).DoubleQuote()));
                    }
                }

                // Alerts are switched off only around Close(false), so the workbook closes unsaved
                // without a prompt, and the user's setting is restored.
                var origDispAlerts = xlApp.DisplayAlerts;
                xlApp.DisplayAlerts = false;
                wb.Close(false);
                xlApp.DisplayAlerts = origDispAlerts;

                // Drops this code's COM reference to the workbook.
                System.Runtime.InteropServices.Marshal.ReleaseComObject(wb);

                // 終了
                MessageBox.Show(string.Format("MSG-010: {0}", "処理完了しました。"), funNm,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
            finally
            {
                // Runs even when an Excel step throws, so rows already written reach the file.
                if (sw != null)
                {
                    sw.Flush();
                    sw.Close();
                }
            }
        }
        /// <summary>
        /// Import counterpart: the dialog hides the output-file field and its Func applies a CSV to
        /// the chosen workbook.
        /// </summary>
        public void XlsxPageSetupImpBtn_Click(Office.IRibbonControl control)
        {
            string funNm = System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Namespace + "." +
                System.Reflection.MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name;

            if (!GetExcelFullPath(funNm, false, out string fullPath)) return; // Excel（アクティブシートチェックなし）

            // Switching from export rebuilds the title, label and Func for "IMP"; repeat import
            // clicks keep them.
            if (!dlgXlsxPageSetupModel.init || dlgXlsxPageSetupModel.DialogMode != "IMP")
            {
                dlgXlsxPageSetupModel.init = true;
                dlgXlsxPageSetupModel.functionNm = funNm;
                dlgXlsxPageSetupModel.title = "xlsxレイアウト取込";
                dlgXlsxPageSetupModel.Caption = "xlsxファイルにレイアウト情報を取込ます";
                dlgXlsxPageSetupModel.Func = () => XlsxPageSetupImpFn(funNm);
                dlgXlsxPageSetupModel.headInfo = new List<string> { "【xlsx情報】" };
                dlgXlsxPageSetupModel.inputFNmLabel = "取込元xlsx";
                dlgXlsxPageSetupModel.isShowOutputFNm = false;
                dlgXlsxPageSetupModel.DialogMode = "IMP";
            }
            dlgXlsxPageSetupModel.XFNm = fullPath;

            dlgXlsxPageSetupModel.synchro_kahen_row = synchro_kahen_row;

            dlgXlsxPageSetupDlg.Hide();
            dlgXlsxPageSetupDlg.ShowDialog(Env.appWnd);
        }

        public void XlsxPageSetupImpFn(string funNm)
        {
            // Unlike export, the import file name is also passed.
            Env.CheckSettingChange(new Dictionary<string, string> { { "confXlsxPageSetupXFNm", dlgXlsxPageSetupModel.XFNm }, { "confXlsxPageSetupExpFNm", dlgXlsxPageSetupModel.ExpFNm }, { "confXlsxPageSetupImpFNm", dlgXlsxPageSetupModel.ImpFNm } });

            ExcelPrintSetupTools tool = new ExcelPrintSetupTools();
            // The whole CSV is read before the workbook is opened.
            tool.ReadCsv(dlgXlsxPageSetupModel.ImpFNm);

            if (xlApp == null)
                xlApp = new Excel.Application();

            Excel.Workbook oResultWorkbook = ExcelTools.GetWorkBook(xlApp, dlgXlsxPageSetupModel.XFNm, true, false);

            xlApp.ScreenUpdating = true;
            var origCalculation = xlApp.Calculation;
            var origEnableEvents = xlApp.EnableEvents;
            // The condition is the constant false, so calculation always goes manual, and the next
            // line always turns events off while settings are applied.
            xlApp.Calculation = false ? Excel.XlCalculation.xlCalculationAutomatic : Excel.XlCalculation.xlCalculationManual;
            xlApp.EnableEvents = false ? true : false;
            xlApp.Visible = false;
            checkXlApp(oResultWorkbook);

            // Only visible sheets receive settings, the same filter export uses when writing rows.
            foreach (Excel.Worksheet sheet in oResultWorkbook.Worksheets)
            {
                if (sheet.Visible == Excel.XlSheetVisibility.xlSheetVisible)
                {
                    tool.SetPageSetup(sheet);
                }
            }

            // Calculation and events are restored before the workbook is saved.
            xlApp.Calculation = origCalculation;
            xlApp.EnableEvents = origEnableEvents;

            var origDispAlerts = xlApp.DisplayAlerts;
            ExcelTools.Save(oResultWorkbook);
            // Alerts are off only around Close(true), not during ExcelTools.Save.
            xlApp.DisplayAlerts = false;
            oResultWorkbook.Close(true);
            xlApp.DisplayAlerts = origDispAlerts;

            // Drops this code's COM reference to the saved workbook.
            System.Runtime.InteropServices.Marshal.ReleaseComObject(oResultWorkbook);

            // 終了
            MessageBox.Show(string.Format("MSG-010: {0}", "処理完了しました。"), funNm,
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }
        #endregion
    }
}
