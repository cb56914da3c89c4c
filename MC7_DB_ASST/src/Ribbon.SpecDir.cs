/*
 * Ribbon button handlers read a module ID from the first visible cell of the selection, or from an
 * input box when that cell holds an empty or non-text value, and open the matching folder in the
 * shell. One handler opens the directory of the spec file returned by ParseSpecDir.GetPanelFile.
 * The other opens the logic or the panel source folder, depending on whether the ID is a logic ID.
 * Both pause around the prompt and restart before lookup, and they show MSG-122 when no folder was
 * opened.
 */
using System;
using Excel = Microsoft.Office.Interop.Excel;
using BELTETO.MelleLio.DB;

namespace MC7_DB_ASST {
    /// <summary>
    /// リボン
    /// </summary>
    public partial class Ribbon : Microsoft.Office.Core.IRibbonExtensibility {

        /// <summary>
        /// [Specフォルダ開き]
        /// </summary>
        /// <param name="control"></param>
        public void OnActionBtnOpenSpecDir(Microsoft.Office.Core.IRibbonControl control) {
            // proName is passed to the start, error and exception calls so that their messages
            // name this button.
            var proName = "Specフォルダ開き";
            var w = Env.w;
            try {
                Env.StartExcelProcess(proName);
                // 外注展開非対象：モジュールIDのみ対応
                var rng = Globals.ThisWorkbook.Application.Selection as Excel.Range;
                var rngData = ExcelTools.GetMatrixVisible(rng);
                bool foundFolder = false;
                string inputTxt;
                // An empty selection or a null first cell skips the lookup entirely, which leaves
                // foundFolder false so the MSG-122 error is shown.
                if ((rngData == null) || (rngData[1, 1] == null)) {
                    inputTxt = string.Empty;
                } else {
                    // A non-string cell value such as a number becomes null through the as cast
                    // and is treated like an empty cell, so the user is prompted for the ID.
                    inputTxt = rngData[1, 1] as string;
                    if (string.IsNullOrEmpty(inputTxt)) {
                        Env.PauseProcess();
                        inputTxt = Globals.ThisWorkbook.Application.InputBox("画面ID又はロジックIDを入力してください。\n例：「MAUBP0030」、「MAUBL0030」、「MAUBP0030:<名称>」", "画面ID又はロジックID入力", "") as string;
                        // Cancelling returns before RestartProcess is called; the finally block
                        // still calls FinallyProcess.
                        if (string.IsNullOrEmpty(inputTxt)) {
                            // キャンセルしてきた時は処理を終了する
                            return;
                        }
                    }
                    Env.RestartProcess();
                    // PGMソースファイル情報取得
                    var pgmFInfo = ParseSpecDir.GetPanelFile(w, inputTxt);
                    if (pgmFInfo != null) {
                        foundFolder = true;
                        // Opens the directory that contains the spec file, not the file itself.
                        System.Diagnostics.Process.Start(pgmFInfo.Directory.FullName);
                    }
                }
                if (!foundFolder) {
                    Env.ShowErr(string.Format("MSG-122: {0}を入力してください。", "モジュールID"), null, proName);
                }
            } catch (System.Exception ex) {
                Env.ExceptionProcess(proName, ex, null);
            } finally {
                Env.FinallyProcess(this.ribbon);
            }
        }

        /// <summary>
        /// 対象指定が空、又はファイル種別・データ種別に一致したらTrue
        /// </summary>
        /// <param name="target"></param>
        /// <param name="fTyp_tgt"></param>
        /// <param name="dTyp_tgt"></param>
        /// <returns></returns>
        private bool checkSpecTarget(string target, string fTyp_tgt, string dTyp_tgt) {
            // An empty target matches every file and data type.
            if (string.IsNullOrEmpty(target)) {
                return true;
            }
            // Example: ".ENT" splits into "" and "ENT"; the empty file part matches any fTyp_tgt,
            // then "ENT" must equal dTyp_tgt ignoring case. "XLS" alone is checked against the
            // file type only, and segments past the second are ignored.
            var tgt = target.Split(new char[] { '.' });
            var tgtF = tgt[0];
            if (string.IsNullOrEmpty(tgtF) || string.Equals(tgtF, fTyp_tgt, StringComparison.OrdinalIgnoreCase)) {
                if (tgt.Length == 1) {
                    return true;
                }
                var tgtD = tgt[1];
                if (string.IsNullOrEmpty(tgtD) || string.Equals(tgtD, dTyp_tgt, StringComparison.OrdinalIgnoreCase)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// [ソース開く]
        /// </summary>
        /// <param name="control"></param>
        public void OnActionBtnOpenSpecSrcDir(Microsoft.Office.Core.IRibbonControl control) {
            var proName = "Sourceフォルダ開き";
            var w = Env.w;
            try {
                Env.StartExcelProcess(proName);
                // 外注展開非対象：モジュールIDのみ対応
                var rng = Globals.ThisWorkbook.Application.Selection as Excel.Range;
                var rngData = ExcelTools.GetMatrixVisible(rng);
                bool foundFolder = false;
                string inputTxt;
                if ((rngData == null) || (rngData[1, 1] == null)) {
                    inputTxt = string.Empty;
                } else {
                    // Handles the selection and the prompt in the same way as the spec-folder
                    // handler.
                    inputTxt = rngData[1, 1] as string;
                    if (string.IsNullOrEmpty(inputTxt)) {
                        Env.PauseProcess();
                        inputTxt = Globals.ThisWorkbook.Application.InputBox("画面ID又はロジックIDを入力してください。\n例：「MAUBP0030」、「MAUBL0030」、「MAUBP0030:<名称>」", "画面ID又はロジックID入力", "") as string;
                        if (string.IsNullOrEmpty(inputTxt)) {
                            // キャンセルしてきた時は処理を終了する
                            return;
                        }
                    }
                    Env.RestartProcess();
                    System.IO.DirectoryInfo srcDir = null;
                    // PGMソースファイル情報取得
                    if (PanelSpecFInfo.IsLogicId(inputTxt)) {
                        srcDir = new System.IO.DirectoryInfo(w.GetLogicSrcFolder(inputTxt));
                    } else {
                        srcDir = new System.IO.DirectoryInfo(w.GetPanelSrcFolder(inputTxt));
                    }
                    if (srcDir != null) {
                        foundFolder = true;
                        System.Diagnostics.Process.Start(srcDir.FullName);
                    }
                }
                if (!foundFolder) {
                    Env.ShowErr(string.Format("MSG-122: {0}を入力してください。", "モジュールID"), null, proName);
                }
            } catch (System.Exception ex) {
                // Any exception, including one from the folder lookup or Process.Start, goes to
                // ExceptionProcess, and FinallyProcess runs in every case.
                Env.ExceptionProcess(proName, ex, null);
            } finally {
                Env.FinallyProcess(this.ribbon);
            }
        }
    }
}
