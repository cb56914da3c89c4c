/*
 * Ribbon button handlers that move text between Excel and other places. One imports rows from a
 * user-picked sheet into a database table through OraDMLFactory. One dumps every non-empty visible
 * cell and text box of a workbook into a Shift_JIS CSV file. One copies a selected range to the
 * clipboard as delimited text, and one pastes clipboard text into cells, turning leading tabs into
 * column offsets. Every handler wraps its work in try/catch/finally, sends exceptions to
 * Env.ExceptionProcess and calls Env.FinallyProcess(ribbon) at the end. The import handler keeps
 * srcRgn_Import and dlgImportModel in class fields, so a later btnReImport click reuses the
 * earlier source range and dialog settings.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using BELTETO.MelleLio.DB;
using Excel = Microsoft.Office.Interop.Excel;
using System.Linq;
using System.Text;
using static BELTETO.MelleLio.DB.AlterTblScript;
using BELTETO.MelleLio.DB.Models;
using BELTETO.TALNORIO.AIAPI;
using Microsoft.Office.Tools;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Forms;
using System.Diagnostics;


namespace MC7_DB_ASST {
	public partial class Ribbon : IRibbonExtensibility {

		#region リボンコントロールイベントハンドラー

		/// <summary>
		/// Serves both the import button and btnReImport. The re-import path is taken only when
		/// control.Id is "btnReImport" and srcRgn_Import still holds a range from an earlier run;
		/// it then skips the InputBox and keeps the dialog model's previous values.
		/// </summary>
		public void OnActionBtnImport(IRibbonControl control) {
			string procName = "データのインポート";
			Workspace w = Env.w;

			Excel.Worksheet wk_MakeAlterTblSQL = getWk_MakeAlterTblSQL(procName);
			if (wk_MakeAlterTblSQL == null) return;
			string srchTblNm = Tools.GetNameValue(wk_MakeAlterTblSQL, "srchTblNm");
			string backupTableNmPrefix = Tools.GetNameValue(wk_MakeAlterTblSQL, "backupTableNmPrefix");

			// A table name of only spaces is trimmed to empty and rejected with MSG-102, which
			// points at the named srchTblNm cell.
			srchTblNm = srchTblNm.Trim();
			if (string.IsNullOrEmpty(srchTblNm)) {
				Env.ShowErr(string.Format("MSG-102: {0}を設定してください。", "テーブル名"),
					wk_MakeAlterTblSQL.Names.Item("srchTblNm").RefersToRange, procName);
				return;
			}
			bool reimFlg = false;
			if (control.Id == "btnReImport" && srcRgn_Import != null) {
				reimFlg = true;
			}

			try {
				Env.StartExcelProcess(procName, true);
				// The cursor is reset so the user can pick cells in the InputBox; it becomes
				// xlWait only after the database check passes.
				Globals.ThisWorkbook.Application.Cursor = Excel.XlMousePointer.xlDefault;
				if (!reimFlg) {
					// Type 8 makes InputBox return a Range. Cancelling returns False, which the
					// as-cast turns into null, and the return below still runs the finally block.
					srcRgn_Import = Globals.ThisWorkbook.Application.InputBox(
						"対象のExcelファイルを開き、タイトル行の任意セルを選択してください。",
						"Excel選択",
						Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, 8) as Excel.Range;
					if (srcRgn_Import == null) return;
				}
				// DB接続チェック
				if (!CheckDBSetting(procName)) return;

				Globals.ThisWorkbook.Application.ScreenUpdating = false;
				Globals.ThisWorkbook.Application.Cursor = Excel.XlMousePointer.xlWait;

				Excel.Worksheet sh = srcRgn_Import.Worksheet;

				Excel.Range rgnAll;
				// A set print area bounds the data, otherwise the used range does; all row and
				// column indexes below are relative to rgnAll.
				if (string.IsNullOrEmpty(sh.PageSetup.PrintArea)) {
					rgnAll = sh.UsedRange;
				} else {
					rgnAll = sh.Range[sh.PageSetup.PrintArea];
				}
				int activetRowCnt = rgnAll.Rows.Count;
				int activeColCnt = rgnAll.Columns.Count;

				//	フォーム処理
				if (dlgImportModel == null) {
					dlgImportModel = new DialogDataImportOptionsViewModel();
				}
				if (!reimFlg) {
					dlgImportModel.useBkTableFlg = true;
					dlgImportModel.createTableFlg = true;
					dlgImportModel.displayPriorityFlg = true;
					dlgImportModel.ignoreExCtrlFlg = true;
					// Sheet row numbers for a fresh run. For example, clicking a cell in row 3
					// when rgnAll starts at row 2 with 10 rows gives title row 3 and data rows 4
					// to 11.
					dlgImportModel.titleRowNum = srcRgn_Import.Row;
					dlgImportModel.dataRowNum_From = srcRgn_Import.Row + 1;
					dlgImportModel.dataRowNum_To = rgnAll.Row + activetRowCnt - 1;
				}

				var dialog = new DialogDataImportOptions();
				dialog.Init(dlgImportModel);
				sh.Activate();
				IntPtr ptr;
				Process p1 = Process.GetCurrentProcess();
				// Making Excel's main window the owner keeps the WPF dialog parented to it while
				// it is shown modally.
				ptr = p1.MainWindowHandle;
				var helper = new WindowInteropHelper(dialog);
				helper.Owner = ptr;
				// ShowDialog returns bool?, so only an explicit false cancels.
				if (dialog.ShowDialog() == false) {
					return;
				}
				List<OraDMLFactory.ExcelCol> lstProcrssCol = new List<OraDMLFactory.ExcelCol>();

				// Converts the dialog's sheet row numbers into 1-based indexes inside rgnAll. If
				// rgnAll starts at row 5, disStep is 4, and dialog rows 6 to 20 become indexes 2
				// to 16.
				Excel.Range forRange = rgnAll.Rows[1] as Excel.Range;
				Excel.Range titleRange = rgnAll.Rows[dlgImportModel.titleRowNum - forRange.Row + 1] as Excel.Range;
				int disStep = forRange.Row - 1;
				int firstRow = dlgImportModel.dataRowNum_From - disStep ;
				int lastRow = dlgImportModel.dataRowNum_To - disStep ;

				// Collects one entry per non-blank title cell, with pos as the column index within
				// rgnAll. When ignoreExCtrlFlg is set, titles whose upper-case form is in
				// ExctrlSpecialCol are left out.
				for (int i = 1; i <= activeColCnt; i++) {
					string colNm = (titleRange.Cells[1, i] as Excel.Range).Text as string;
					if (string.IsNullOrEmpty(colNm)) {
						continue;
					} else {
						if (dlgImportModel.ignoreExCtrlFlg && OraDMLFactory.ExctrlSpecialCol.Contains(colNm.ToUpper())) {
							continue;
						} else {
							OraDMLFactory.ExcelCol oCol = new OraDMLFactory.ExcelCol();
							oCol.colNm = colNm;
							oCol.pos = i;
							lstProcrssCol.Add(oCol);

						}
					}
				}

				#region デフォルト埋込み列取得
				// Each non-empty name in column 2 of tblAlterTblCol takes the text of column 3 as
				// its default. A matching title column, compared case-insensitively, receives the
				// default; otherwise a new entry is appended with no pos set, and the row loop
				// reads cells only when pos is above zero.
				var lo = Tools.GetListObject(wk_MakeAlterTblSQL, "tblAlterTblCol");
				for (int i = 1; i <= lo.ListRows.Count; i++) {
					var lr = lo.ListRows[i];
					string colNm = (lr.Range[2] as Excel.Range).Text as string;
					if (string.IsNullOrEmpty(colNm)) continue;
					else {
						OraDMLFactory.ExcelCol oCol = lstProcrssCol.Find(x => string.Equals(x.colNm, colNm, StringComparison.OrdinalIgnoreCase));
						if (oCol == null) {
							oCol = new OraDMLFactory.ExcelCol();
							oCol.colNm = colNm;
							lstProcrssCol.Add(oCol);
						}
						oCol.default_val = (lr.Range[3] as Excel.Range).Text as string;
					}
				}
				#endregion

				OraDMLFactory oOraDMLFactory = new OraDMLFactory(w, srchTblNm, backupTableNmPrefix, lstProcrssCol, dlgImportModel.uKeys, dlgImportModel.useBkTableFlg,
					dlgImportModel.createTableFlg, dlgImportModel.updChkFlg, dlgImportModel.chkOnlyFlg, dlgImportModel.displayPriorityFlg, dlgImportModel.delInsFlg);

				// A non-empty result from Init is shown as a Yes/No warning. On Yes,
				// createTableFlg is forced on and Init runs again; a second message ends the
				// handler without a further prompt.
				string ret = oOraDMLFactory.Init();
				if (!string.IsNullOrEmpty(ret)) {
					DialogResult dttt = System.Windows.Forms.MessageBox.Show(ret, procName, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
					if (dttt == DialogResult.No) return;
					oOraDMLFactory.createTableFlg = true;
					ret = oOraDMLFactory.Init();
					if (!string.IsNullOrEmpty(ret)) return;
				}

				dlgProgress = new DialogProgress();
				DialogProgressViewModel m_dlgPrcss = (DialogProgressViewModel)dlgProgress.DataContext;
				dlgProgress.Show();
				// The total comes from the dialog range, although the loop can stop earlier at the
				// end of rgnAll.
				m_dlgPrcss.totalCount = lastRow - firstRow + 1;
				string str = "Importing.";
				int hiddenDis = 0;
				if (dlgImportModel.chkOnlyFlg) {
					str = "Checking.";
				}
				// i indexes rows within rgnAll; i + disStep is the sheet row shown in the status
				// bar and passed to ImportData.
				for (int i = firstRow; i <= lastRow; i++) {
					string pass = string.Empty;    // 空白判定
					string strDispObj = string.Format("Excel Row No.: {0} {1}",disStep + i, str);
					ShowStatusBar(strDispObj);

					List<ColDataTransfer> rowVal = new List<ColDataTransfer>();
					// Rows past the end of rgnAll stop the loop, so a dataRowNum_To beyond the
					// range is effectively clipped.
					if (i > activetRowCnt) break;
					foreach (OraDMLFactory.ExcelCol onep in oOraDMLFactory.lstXCol_output) {
						Excel.Range crTgt = rgnAll.Cells[i, 1] as Excel.Range;
						// Hidden rows are detected only on the first column pass while pass is
						// still empty; they are counted in hiddenDis and never imported. If
						// lstXCol_output is empty, pass stays empty and the row is neither
						// imported nor counted.
						if (string.IsNullOrEmpty(pass)) {
							if (crTgt.EntireRow.Hidden) {
								hiddenDis++;
								pass = "Y";
								break;
							}
						}
						pass = "N";
						ColDataTransfer oP2 = new ColDataTransfer();
						rowVal.Add(oP2);
						oP2.colNm = onep.colNm;
						if (onep.pos > 0) {
							crTgt = rgnAll.Cells[i, onep.pos] as Excel.Range;
							// Text holds the cell as displayed and Value holds the underlying
							// value; both are handed on.
							oP2.val = crTgt.Text as string;
							oP2.org = crTgt.Value;
						}
						//デフォルトルール設定時
						if (!string.IsNullOrEmpty(onep.default_val) && string.IsNullOrEmpty(oP2.val)) {
							oP2.val = onep.default_val;
							oP2.sqlFlg = true;
						}
						oP2.dbColInfo = onep.dbColInfo;
					}
					if (pass == "N") {
						oOraDMLFactory.ImportData(i + disStep, rowVal);
					}
				}

				// Script generation runs only after every row has been fed through ImportData.
				oOraDMLFactory.MakeScript_TransferData();
				oOraDMLFactory.MakeScript_Report();
				oOraDMLFactory.MakeScript_Diff();
				oOraDMLFactory.FinallyProcess();
				_scriptDir = oOraDMLFactory.scriptDir;
				dlgProgress.Close();
				// Cleared so that a later re-import, which keeps the model's values, does not
				// carry over a forced table creation.
				dlgImportModel.createTableFlg = false;
				string strType = string.Format("\n[{0}]データ {1}行を処理しました。\n"
					+ "Inserted：{2}行\n"
					+ "Updated：{3}行\n"
					+ "失敗：{4}行\n"
					+ "変更なし：{5}行\n"
					+ "スキップ：{6}行",
					oOraDMLFactory.tblNm_Upd, oOraDMLFactory.sum_count, oOraDMLFactory.insert_count, oOraDMLFactory.update_count, oOraDMLFactory.error_count, oOraDMLFactory.nochanged_count, hiddenDis);

				if (dlgImportModel.chkOnlyFlg) {
					strType = string.Format("\n[{0}]データ {1}行をチェックしました。\n"
					+ "Insert対象：{2}行\n"
					+ "Update対象：{3}行\n"
					+ "失敗：{4}行\n"
					+ "変更なし：{5}行\n"
					+ "スキップ：{6}行",
					oOraDMLFactory.tblNm_Upd, oOraDMLFactory.sum_count, oOraDMLFactory.insert_count, oOraDMLFactory.update_count, oOraDMLFactory.error_count, oOraDMLFactory.nochanged_count, hiddenDis);
				}

				System.Windows.Forms.MessageBox.Show("MSG-010: 処理完了しました。" + strType, procName,
					MessageBoxButtons.OK, MessageBoxIcon.Information);

				// Rebuilds the script table with one row per step. The catalog and step names are
				// written only when they differ from the previous step's, so repeated groups show
				// their name once.
				var lo_script = Tools.GetListObject(wk_MakeAlterTblSQL, "tblAlterTblScript");
				Tools.InitTab(lo_script, 3);
				AlterTabStep.Catalog cat_tmp = default(AlterTabStep.Catalog);
				AlterTabStep.ExeStep exe_tmp = default(AlterTabStep.ExeStep);
				int disp = 0;
				foreach (AlterTabStep stp in oOraDMLFactory.lstStep) {
					var lr = lo_script.ListRows.Add(disp + 1);
					lr.Range[1] = disp + 1;

					if (cat_tmp != stp.catalogId) {
						cat_tmp = stp.catalogId;
						lr.Range[2] = AlterTabStep.GetCatalogNm(stp.catalogId);
					}

					if (exe_tmp != stp.stepId) {
						exe_tmp = stp.stepId;
						lr.Range[3] = AlterTabStep.GetExeStep(stp.stepId);
					}

					lr.Range[4] = stp.objNm;

					string targetscriptPath = string.Empty;
					// The script cell gets a link to the step's SQL file; the path stays empty
					// when the step has no script name.
					if (!string.IsNullOrEmpty(stp.scriptNm)) {
						targetscriptPath = oOraDMLFactory.GetSQLFileInfo(stp.scriptNm).FullName;
					}

					Tools.SetValAndUrl(wk_MakeAlterTblSQL, lr.Range[5] as Excel.Range,
						stp.scriptNm, "-", targetscriptPath);
					lr.Range[6] = stp.remark;
					disp++;
				}
			} catch (Exception ex) {
				// Closes the progress window if the failure happened after it was opened.
				if (dlgProgress != null && dlgProgress.IsActive) {
					dlgProgress.Close();
				}
				Env.ExceptionProcess(procName, ex);
				return;
			} finally {
				Env.FinallyProcess(ribbon);
			}
		}

		/// <summary>
		/// Writes one CSV line per non-empty cell and per text box across all visible sheets of the
		/// workbook that holds the picked cell; the picked cell serves only to identify that
		/// workbook.
		/// </summary>
		public void onActionBtnOutputExcel(IRibbonControl control) {
			string procName = "Excel内容CSV出力";
			Workspace w = Env.w;

			StreamWriter outputStreams = null;

			try {
				Env.StartExcelProcess(procName, true);
				Globals.ThisWorkbook.Application.Cursor = Excel.XlMousePointer.xlDefault;
				Excel.Range rgnAll = Globals.ThisWorkbook.Application.InputBox(
					"対象のExcelファイルを開き、任意のセルを選択してください。",
					"Excel選択",
					Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, 8) as Excel.Range;
				if (rgnAll == null) return;

				Globals.ThisWorkbook.Application.ScreenUpdating = false;
				Globals.ThisWorkbook.Application.Cursor = Excel.XlMousePointer.xlWait;

				int activetRowCnt = 0;
				int activeColCnt = 0;

				List<string> line = new List<string>();

				Excel.Workbook wb = rgnAll.Worksheet.Parent as Excel.Workbook;
				// The file name is relative, so the file lands in the process's current directory
				// and is overwritten each run. For example, "Book1.xlsx" becomes
				// "Book1_xlsx_celllst.csv".
				outputStreams = new StreamWriter(wb.Name.Replace(".", "_") + "_celllst.csv", false, System.Text.Encoding.GetEncoding("Shift_JIS"));
				foreach (Excel.Worksheet sh in wb.Worksheets) {
					// Hidden and very hidden sheets are skipped.
					if (sh.Visible != Excel.XlSheetVisibility.xlSheetVisible) continue;

					rgnAll = Globals.ThisWorkbook.Application.Selection as Excel.Range;
					if (string.IsNullOrEmpty(sh.PageSetup.PrintArea)) {
						rgnAll = sh.UsedRange;
					} else {
						rgnAll = sh.Range[sh.PageSetup.PrintArea];
					}
					activetRowCnt = rgnAll.Rows.Count;
					activeColCnt = rgnAll.Columns.Count;

					for (int r = 1; r < activetRowCnt + 1; r++) {
						Excel.Range r1 = rgnAll.Rows[r] as Excel.Range;
						// Hidden rows are skipped, but hidden columns are not checked.
						if (r1.Hidden == true) continue;
						for (int c = 1; c < activeColCnt + 1; c++) {
							Excel.Range cell = rgnAll.Cells[r, c] as Excel.Range;
							if (string.IsNullOrEmpty(cell.Text as string)) continue;
							line.Clear();
							line.Add(sh.Name);
							line.Add("Cell");
							// Each line holds the sheet name, the kind, the absolute A1 address
							// (such as $B$3) and the displayed text, all passed through
							// StringTools.DoubleQuote before being joined with commas.
							line.Add(cell.Address[Missing.Value].ToString());
							line.Add(cell.Text as string);
							outputStreams.WriteLine(string.Join(",", StringTools.DoubleQuote(line)));
						}
					}

					foreach (Excel.Shape shp in sh.Shapes) {
						// Only text-box shapes are written, keyed by the address of their top-left
						// cell plus the shape name.
						if (shp.Type == Microsoft.Office.Core.MsoShapeType.msoTextBox) {
							line.Clear();
							line.Add(sh.Name);
							line.Add("Textbox");
							line.Add(shp.TopLeftCell.Address[Missing.Value] + ":" + shp.Name);
							line.Add(shp.TextFrame.Characters().Text);
							outputStreams.WriteLine(string.Join(",", StringTools.DoubleQuote(line)));
						}

					}

				}
				// The FileStream name gives the full path of the file that was written.
				System.Windows.Forms.MessageBox.Show("MSG-010: 処理完了しました。" +
					string.Format("出力結果が{0}を保存しました。", (outputStreams.BaseStream as FileStream).Name)
					, procName, MessageBoxButtons.OK, MessageBoxIcon.Information);

			} catch (Exception ex) {
				Env.ExceptionProcess(procName, ex);
				return;
			} finally {
				Env.FinallyProcess(ribbon);

				// The stream is flushed and closed in finally, so the file is released even when
				// an exception occurred.
				if (outputStreams != null) {
					outputStreams.Flush();
					outputStreams.Close();
				}
			}
		}

		/// <summary>
		/// Copies the visible cells of a chosen range to the clipboard as text, using the
		/// delimiters and cleanup options picked in the dialog.
		/// </summary>
		public void onActionBtnOutputExcelClipBoard(IRibbonControl control) {
			string procName = "Excelテキストコピー";
			Workspace w = Env.w;
			StringBuilder sb = new StringBuilder();
			StreamWriter outputStreams = null;
			try {
				Env.StartProcess(procName);
				Globals.ThisWorkbook.Application.Cursor = Excel.XlMousePointer.xlDefault;
				Excel.Range rgnAll = Globals.ThisWorkbook.Application.InputBox(
					"コピーする範囲を選択してください。",
					"コピー範囲選択",
					Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, 8) as Excel.Range;
				if (rgnAll == null) return;

				//   フォーム処理
				if (dlgExcelCopyOptionModel == null) {
					dlgExcelCopyOptionModel = new DialogExcelCopyOptionModel();
					dlgExcelCopyOptionModel.ignoreEmptyFlg = true;
					dlgExcelCopyOptionModel.quoteFlg = false;
					dlgExcelCopyOptionModel.delimit_line = "[改行]";
					dlgExcelCopyOptionModel.delimit_col = ",";
				}

				var dialog = new DialogExcelCopyOption();
				dialog.initModel(dlgExcelCopyOptionModel);
				IntPtr ptr;
				Process p1 = Process.GetCurrentProcess();
				ptr = p1.MainWindowHandle;
				var helper = new WindowInteropHelper(dialog);
				helper.Owner = ptr;
				if (dialog.ShowDialog() == false) {
					return;
				}

				Globals.ThisWorkbook.Application.Cursor = Excel.XlMousePointer.xlWait;

				// The placeholders [改行] and [タブ] in both delimiters become a real newline and tab.
				string dlim_kairo = dlgExcelCopyOptionModel.delimit_line.Replace("[改行]", "\n").Replace("[タブ]", "\t");
				string dlim_col = dlgExcelCopyOptionModel.delimit_col.Replace("[改行]", "\n").Replace("[タブ]", "\t");

				object[,] rgnVal = ExcelTools.GetMatrixVisible(rgnAll);
				if (rgnVal != null) {
					for (int r = 1; r <= rgnVal.GetLength(0); r++) {
						if (r > 1) {
							sb.Append(dlim_kairo);
						}

						#region セル内容取得
						bool l1_colhead = false;
						for (int c = 1; c <= rgnVal.GetLength(1); c++) {
							// With ignoreEmptyFlg set, a null cell is dropped together with its
							// delimiter. For the row a, null, b this gives "a,b" instead of
							// "a,,b".
							if (rgnVal[r, c] == null && dlgExcelCopyOptionModel.ignoreEmptyFlg == true) continue;
							// The column delimiter goes before every written value except the
							// first one in the row.
							if (l1_colhead) sb.Append(dlim_col);
							else l1_colhead = true;

							if (rgnVal[r, c] == null) {
								sb.Append(string.Empty);
								continue;
							}
							sb.Append(rgnVal[r, c].ToString());
						}
						#endregion
					}

					#region 後始末処理
					// The cleanup re-splits the text on "\n" whatever line delimiter was chosen,
					// and rebuilds each line with AppendLine, so the result ends with a newline.
					if (dlgExcelCopyOptionModel.delLineEndSpaceFlg ||
						dlgExcelCopyOptionModel.delLineStOverTabFlg ||
						dlgExcelCopyOptionModel.replaceLineMidTabFlg) {

						string txt = sb.ToString();
						sb.Clear();
						string[] lins = txt.Split('\n');

						int rowcnt = 0;
						int subst = -1;
						int startTabcnt;
						if (dlgExcelCopyOptionModel.delLineStOverTabFlg) {
							#region 先頭タブ数調査
							// Finds the smallest leading-tab count over all lines. Lines with 2, 3
							// and 2 tabs give subst 2 and are rewritten with 0, 1 and 0 tabs.
							foreach (string onel in lins) {
								string l1 = onel.TrimStart('\t');
								if (subst == -1 || (onel.Length - l1.Length) < subst)
									subst = onel.Length - l1.Length;
							}
							#endregion
						}
						foreach (string onel in lins) {
							string l1 = onel.TrimEnd('\r');
							string trimSt = l1.TrimStart('\t');
							startTabcnt = l1.Length - trimSt.Length;
							if (dlgExcelCopyOptionModel.delLineEndSpaceFlg) trimSt = trimSt.TrimEnd();
							// Only the tabs after the leading run become four spaces; the leading
							// tabs are rebuilt separately below.
							if (dlgExcelCopyOptionModel.replaceLineMidTabFlg) trimSt = trimSt.Replace("\t", "    ");
							// subst stays -1 unless delLineStOverTabFlg is set, so indentation is
							// kept otherwise.
							if (subst > 0) startTabcnt -= subst;

							trimSt = string.Concat(Enumerable.Repeat("\t", startTabcnt)) + trimSt;
							sb.AppendLine(trimSt);
							rowcnt++;
						}

					}
					#endregion

					// Passing true keeps the text on the clipboard after Excel exits.
					System.Windows.Forms.Clipboard.SetDataObject(sb.ToString(), true);
					System.Windows.Forms.MessageBox.Show("MSG-018: クリップボードにコピーしました。"
					, procName, MessageBoxButtons.OK, MessageBoxIcon.Information);

				}


			} catch (Exception ex) {
				Env.ExceptionProcess(procName, ex);
				return;
			} finally {
				Env.FinallyProcess(ribbon);
				if (outputStreams != null) {
					outputStreams.Flush();
					outputStreams.Close();
				}
			}
		}

		/// <summary>
		/// Pastes clipboard text into cells, one line per row, with each leading tab moving the
		/// text one column to the right. When the target InputBox is cancelled, the reformatted
		/// text goes back to the clipboard instead.
		/// </summary>
		public void onActionBtnOutputExcelSourcePaste(IRibbonControl control) {
			string procName = "Excelへソースペースト";
			Workspace w = Env.w;

			try {
				Env.StartProcess(procName);
				// The process is paused while the message box waits, so the user can copy text
				// elsewhere; RestartProcess resumes it after a target cell is chosen.
				Env.PauseProcess();

				System.Windows.Forms.MessageBox.Show(
					"MSG-020:「Cltl-C」で内容コピーして、「OK」ボタンを押してください。\n" +
					"※既にクリップボードに内容コピーした場合は、そのまま「OK」ボタンを押してください。"
					, procName, MessageBoxButtons.OK, MessageBoxIcon.Information);

				string org = System.Windows.Forms.Clipboard.GetText();
				int l1_rownum = 0;
				int l1_tabcnt = 0;
				StringBuilder sb = new StringBuilder();

				// Empty clipboard text makes the handler do nothing.
				if (!string.IsNullOrEmpty(org)) {
					//１　出力セル選択
					Excel.Range rgnAll = Globals.ThisWorkbook.Application.InputBox(
						"出力する開始セルを選択してください。" +
						"キャンセルする場合には、置換後の文字列をクリップボードへコピーします。",
						"出力する開始セル",
						Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, 8) as Excel.Range;

					Excel.Worksheet sh = null;
					// A cancelled InputBox leaves sh null, and each line is then written to the
					// clipboard buffer instead of to cells.
					if (rgnAll != null)
						sh = rgnAll.Worksheet;

					Env.RestartProcess();

					//４　以下、ExcelにＳＱＬを貼り付けていく
					Globals.ThisWorkbook.Application.ScreenUpdating = false;
					string[] lins = org.Split('\n');
					l1_rownum = 0;
					foreach (var onel in lins) {
						string l1 = onel.TrimEnd('\r');
						string trimSt = l1.TrimStart('\t');
						l1_tabcnt = l1.Length - trimSt.Length;   // 行の絶対段数

						if (rgnAll == null) {
							sb.AppendLine(
								(string.Concat(Enumerable.Repeat("\t", l1_tabcnt))) +
								trimSt.Replace("\t", "    "));
						} else {
							// For example, "\t\tSELECT" with start cell B2 on the first line calls
							// the two-argument SetValAndUrl for B2 and C2, and writes "SELECT"
							// into D2.
							for (int i = 0; i <= l1_tabcnt; i++) {
								Excel.Range cell_curr = sh.Cells[(rgnAll.Row + l1_rownum), (rgnAll.Column + i)] as Excel.Range;
								if (i == l1_tabcnt) {
									Tools.SetValAndUrl(sh, cell_curr, trimSt.Replace("\t", "    "));
								} else {
									Tools.SetValAndUrl(sh, cell_curr);
								}
							}
						}
						// The row counter advances for every line, including empty ones, so blank
						// lines keep their rows.
						l1_rownum++;
					}
					if (rgnAll == null) {
						System.Windows.Forms.Clipboard.SetDataObject(sb.ToString(), true);
						System.Windows.Forms.MessageBox.Show("MSG-018: クリップボードにコピーしました。", procName,
							MessageBoxButtons.OK, MessageBoxIcon.Information);
					}
				}
			} catch (Exception ex) {
				Env.ExceptionProcess(procName, ex);
				return;
			} finally {
				Env.FinallyProcess(ribbon);
			}
		}

		#endregion


	}

}
