/*
 * Ribbon handlers that turn the table and column search sheets into SQL text or an exported
 * workbook, and that open specification workbooks for a selected panel, logic or list logic ID.
 * Each public handler wraps its work in Env.StartExcelProcess, reports errors through
 * Env.ExceptionProcess and ends with Env.FinallyProcess on the ribbon. The SQL handler reads rows
 * of the tblCInfo list and groups column values per table. It loads table and column metadata from
 * JSON through the shared Env.w workspace, then writes SELECT, UPDATE, INSERT and DELETE text to
 * the clipboard after an options dialog. The open handlers resolve a file from the selected cell
 * or a prompt and open it in a second Excel application held in xlApp, which stays alive between
 * clicks, just as dialogSQLOptionsModel is kept on the instance so dialog choices persist.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using Newtonsoft.Json;
using BELTETO.License;
using BELTETO.MelleLio.DB;
using BELTETO.MelleLio.DB.FileParse;
using BELTETO.MelleLio.DB.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using static BELTETO.MelleLio.DB.AlterTblScript;
using Excel = Microsoft.Office.Interop.Excel;
using File = System.IO.File;
using MessageBox = System.Windows.Forms.MessageBox;

namespace MC7_DB_ASST
{
    public partial class Ribbon : Microsoft.Office.Core.IRibbonExtensibility
    {
        /// <summary>
        /// Copies the column list of the ColumnSearch sheet into a new workbook whose sheet is
        /// named after the srchTblNm value: row 1 gets the lower-cased text of list column 6 and
        /// row 2 the text of column 7, one sheet column per list row. Rows with an empty name are
        /// skipped but keep their column index, so list row 3 always lands in sheet column 3 and a
        /// skipped row leaves an empty column. The workbook is saved as &lt;table name&gt;.xlsx in
        /// the script folder of the work folder; on any other sheet nothing happens.
        /// </summary>
        public void OnActionBtnExportColInfoDB(IRibbonControl control)
        {
            string funcName = "テーブルのカラム構成とデータをエクスポート";
            try
            {

                Env.StartExcelProcess(funcName);
                Excel.Worksheet ws = Env.ActiveSheet;

                // チェック
                if (Tools.IsNamedSheet(ws, "ColumnSearch"))
                {
                    Excel.ListObject tblC = Tools.GetListObject(ws, "tblCInfo");
                    string g_tbl_nm = Tools.GetNameValue(ws, "srchTblNm");
                    Excel.Workbook wbNew = Globals.ThisWorkbook.Application.Workbooks.Add();
                    Excel.Worksheet w = wbNew.ActiveSheet as Excel.Worksheet;
                    w.Name = g_tbl_nm;
                    Excel.Range ra;
                    for (int i = 1; i <= tblC.ListRows.Count; i++)
                    {
                        var lr = tblC.ListRows[i];
                        ColDataTransfer cdt = new ColDataTransfer { colNm = Tools.GetTabCellText(lr, 6) };
                        if (!string.IsNullOrEmpty(cdt.colNm))
                        {
                            ra = w.Cells[1, i] as Excel.Range;
                            Tools.SetValAndUrl(w, ra, Tools.GetTabCellText(lr, 6).ToLower());
                            ra = w.Cells[2, i] as Excel.Range;
                            Tools.SetValAndUrl(w, ra, Tools.GetTabCellText(lr, 7));
                        }
                    }
                    // The file name is the sheet value plus .xlsx, so exporting the same table
                    // name twice targets the same path.
                    string fPath = Path.Combine(AlterTblScript.GetScriptSaveDir(Env.w.workFolder).FullName, g_tbl_nm + ".xlsx");
                    wbNew.SaveAs(fPath);
                }
            }
            catch (Exception ex)
            {
                Env.ExceptionProcess(funcName, ex);
            }
            finally
            {
                Env.FinallyProcess(this.ribbon);
            }
        }
        /// <summary>
        /// Builds SQL text for the table shown on the active search sheet and copies it to the
        /// clipboard. On TableSearch and History only the table name from the list is taken; on
        /// ColumnSearch each row with a column name adds a WHERE condition from column 12 and a
        /// SET/INSERT value from column 11, grouped by the table name in column 2. On any other
        /// sheet the TableSearch sheet is selected but no table name is set, which ends in the
        /// MSG-102 error once the dialog closes with an output option on.
        /// </summary>
        public void OnActionBtnGetSelSQLTab(Microsoft.Office.Core.IRibbonControl control)
        {
            string funcName = "検索SQL文";
            try
            {
                Env.StartExcelProcess(funcName);

                // One SimpleDMLFactory per table name, filled only from ColumnSearch rows that
                // carry a value, so it can stay empty while dml holds just a table name.
                Dictionary<string, SimpleDMLFactory> dictDMLs = new Dictionary<string, SimpleDMLFactory>();

                SimpleDMLFactory dml = new SimpleDMLFactory();

                Excel.Worksheet ws = Env.ActiveSheet;

                // チェック
                if (Tools.IsNamedSheet(ws, "TableSearch"))
                {
                    dml.tblNm = Tools.GetTabCellText(ws, "tblTInfo", 2, 0);
                }
                else if (Tools.IsNamedSheet(ws, "ColumnSearch"))
                {
                    dml.tblNm = Tools.GetTabCellText(ws, "tblCInfo", 2, 0);
                    Excel.ListObject tblC = Tools.GetListObject(ws, "tblCInfo");
                    for (int i = 1; i <= tblC.ListRows.Count; i++)
                    {
                        var lr = tblC.ListRows[i];
                        ColDataTransfer cdt = new ColDataTransfer { colNm = Tools.GetTabCellText(lr, 6) };
                        if (!string.IsNullOrEmpty(cdt.colNm))
                        {
                            // Column 2 names the table of this row, so a ColumnSearch list
                            // spanning several tables yields one statement group per table.
                            string tblNm = Tools.GetTabCellText(lr, 2);

                            // データ指定
                            cdt.val = Tools.GetTabCellText(lr, 12);
                            if (!string.IsNullOrEmpty(cdt.val))
                            {
                                // 原始のデータをセットしておく
                                cdt.org = ((Excel.Range)lr.Range[12]).Value;
                                // The typed cell value is kept in org beside its display text in
                                // val, and the condition goes into the WHERE list of this row's
                                // table.
                                SimpleDMLFactory.ensureDML(dictDMLs, tblNm).lstColData_Where.Add(cdt);
                            }

                            // A fresh object is needed because the previous cdt may already sit in
                            // the WHERE list; reusing it would change that condition when val is
                            // overwritten.
                            cdt = new ColDataTransfer { colNm = Tools.GetTabCellText(lr, 6) };
                            // あれば、後ろのデータを使う
                            cdt.val = Tools.GetTabCellText(lr, 11);
                            if (!string.IsNullOrEmpty(cdt.val))
                            {
                                // 原始のデータをセットしておく
                                cdt.org = ((Excel.Range)lr.Range[11]).Value;
                                SimpleDMLFactory.ensureDML(dictDMLs, tblNm).lstColData_Val.Add(cdt);
                            }
                        }
                    }
                }
                else if (Tools.IsNamedSheet(ws, "History"))
                {
                    dml.tblNm = Tools.GetTabCellText(ws, "tblHistory", 2, 0);
                }
                else
                {
                    ws = Tools.GetFirstNamedSheet("TableSearch");
                    if (ws != null)
                    {
                        ws.Select();
                    }
                }

                // オプション画面表示
                if (this.dialogSQLOptionsModel == null)
                {
                    // The model is created once per Ribbon instance and reused, so choices made in
                    // the dialog survive between clicks. Defaults: company code from
                    // Env.confDevCoid, or the fixed fallback when that is empty, SELECT and UPDATE
                    // output on, ignoreExCtrlFlg on, and the creation time recorded for the check
                    // below.
                    dialogSQLOptionsModel = new DialogSQLOptionsModel();
                    if (string.IsNullOrEmpty(Env.confDevCoid))
                    {
                        dialogSQLOptionsModel.co_cd = "J0001";
                    }
                    else
                    {
                        dialogSQLOptionsModel.co_cd = Env.confDevCoid;
                    }
                    dialogSQLOptionsModel.ignoreExCtrlFlg = true;
                    dialogSQLOptionsModel.outSelFlg = true;
                    dialogSQLOptionsModel.outUpdFlg = true;
                    dialogSQLOptionsModel.initTimeStamp = DateTime.Now;
                }
                else if (Env.confLoadTimeStamp > dialogSQLOptionsModel.initTimeStamp)
                {
                    // If settings were loaded after the model was created, the stored company code
                    // replaces the one remembered in the model.
                    dialogSQLOptionsModel.co_cd = Env.confDevCoid;
                }
                var windowSQLOptions = new DialogSQLOptions() { DataContext = dialogSQLOptionsModel };
                IntPtr handle = Process.GetCurrentProcess().MainWindowHandle;
                // Owning the WPF dialog by the Excel process's main window keeps it in front of
                // Excel while it is shown.
                new WindowInteropHelper(windowSQLOptions).Owner = handle;
                // Cancel ends the handler before any SQL is built; the finally block still runs.
                if (windowSQLOptions.ShowDialog() == false)
                {
                    return;
                }
                // A changed, non-empty company code is written back to the settings so later runs
                // start with it; an empty entry leaves the setting untouched.
                if (!string.IsNullOrEmpty(dialogSQLOptionsModel.co_cd) && dialogSQLOptionsModel.co_cd != Env.confDevCoid)
                {
                    Env.confDevCoid = dialogSQLOptionsModel.co_cd;
                    Env.SaveSetting();
                }

                // 会社の設定
                string coSetSQL = GetSetCoCdSQL(dialogSQLOptionsModel.co_cd);
                // テーブル検索出力
                string result = coSetSQL;
                bool errFlg = false;

                string sqlSelects = null;
                // Only when ColumnSearch produced no value rows does the bare table name from dml
                // become the single entry; with rows present dml is not used.
                if (dictDMLs.Count == 0 && string.IsNullOrEmpty(dml.tblNm) == false)
                {
                    // 指定なしの場合は、仮の基準データ
                    dictDMLs.Add(dml.tblNm, dml);
                }

                foreach (SimpleDMLFactory tmpDML in dictDMLs.Values)
                {
                    // fixTblNm is the target of UPDATE, DELETE and INSERT; SELECT always uses the
                    // name as it came from the sheet.
                    string fixTblNm = tmpDML.tblNm.ToUpper();
                    TableInfo tInfo;

                    Workspace w = Env.w;
                    // これをやっていないとテーブル一覧が空。
                    w.oEntity.ReadTabInfosFromJSON(w, false);
                    // 参照用設計メタ情報を取得(JSONから)
                    w.ReadTabColumnInfosFromJSON(false);

                    if (w.oEntity.dictTableInfo.ContainsKey(tmpDML.tblNm.ToUpper()))
                    {
                        tInfo = w.oEntity.dictTableInfo[tmpDML.tblNm.ToUpper()];
                        // For objects of type T the write statements go to the name from
                        // getUpdViewNm instead of the table itself.
                        if (tInfo.obj_typ == "T")
                        {
                            fixTblNm = StringTools.Coalesce(getUpdViewNm(tInfo), tmpDML.tblNm.ToUpper());
                        }
                    }


                    // sqlSelects is reassigned for each table; each table's text is appended to
                    // result inside this loop.
                    sqlSelects = $"SELECT T.* \nFROM {tmpDML.tblNm} T";
                    string whereSQL = "";
                    string updSQL = $"UPDATE {fixTblNm}\nSET";
                    // Example with value columns A and B: the text becomes UPDATE <target> SET,
                    // then A = <value> and B = <value> on separate indented lines, a comma after
                    // every entry but the last. With no values a placeholder line is written
                    // instead.
                    if (tmpDML.lstColData_Val.Count > 0)
                    {
                        for (int i = 0; i < tmpDML.lstColData_Val.Count; i++)
                        {
                            ColDataTransfer cdt = tmpDML.lstColData_Val[i];
                            updSQL += "\n  " + string.Format("{0} = {1}", cdt.colNm, OraDMLFactory.GetDBValue(cdt));
                            if (i < tmpDML.lstColData_Val.Count - 1)
                            {
                                updSQL += ",";
                            }
                        }
                    }
                    else
                    {
                        updSQL += "\n  ～";
                    }

                    string delSQL = $"DELETE FROM {fixTblNm}";
                    string delWhereSQL = "";

                    // The doubled braces survive the interpolation as {0} and {1}, which
                    // string.Format fills later with the column list and the value list.
                    string insSQL = $"INSERT INTO {fixTblNm}\n({{0}})\nVALUES\n({{1}})";

                    List<string> insCols = new List<string>();
                    List<string> insVals = new List<string>();
                    if (w.oEntity.dictTableInfo.ContainsKey(tmpDML.tblNm.ToUpper()))
                    {
                        TableInfo tbl = w.oEntity.dictTableInfo[tmpDML.tblNm.ToUpper()];
                        List<TabColumnInfo> listCols = null;
                        // Column metadata is looked up by the entry's subProjID, then by its
                        // g_tbl_nm.
                        listCols = w.oEntity.dictColInfo[tbl.subProjID][tbl.g_tbl_nm];

                        // Explicit values from ColumnSearch column 11 come first in the INSERT
                        // lists, in row order.
                        if (tmpDML.lstColData_Val != null && tmpDML.lstColData_Val.Count > 0)
                        {
                            foreach (var item in tmpDML.lstColData_Val)
                            {
                                insCols.Add(item.colNm);
                                insVals.Add(OraDMLFactory.GetDBValue(item));
                            }
                        }
                        foreach (TabColumnInfo col in listCols)
                        {
                            // Metadata columns are added to INSERT only when no explicit values
                            // exist, skipping names in OraDMLFactory.ExctrlSpecialCol while
                            // ignoreExCtrlFlg is set. Each gets a bind variable named after the
                            // lower-cased column, except st_dt, which receives sysdate.
                            if ((// DBで補填する項目
                                tmpDML.lstColData_Val == null || tmpDML.lstColData_Val.Count == 0)
                                && !(dialogSQLOptionsModel.ignoreExCtrlFlg && OraDMLFactory.ExctrlSpecialCol.Contains(col.col_nm.ToUpper())))
                            {
                                insCols.Add(col.col_nm);
                                if (col.col_nm.ToLower() != "st_dt")
                                {
                                    insVals.Add(":" + col.col_nm.ToLower());
                                }
                                else
                                {
                                    insVals.Add("sysdate");
                                }
                            }

                            // Key columns build the default WHERE for SELECT with the T alias and
                            // for UPDATE/DELETE without it, joined by AND in metadata order.
                            // Example: keys CO_CD and ST_DT give WHERE T.CO_CD = :co_cd AND
                            // sysdate BETWEEN T.ST_DT AND T.END_DT.
                            if (col.isKey)
                            {
                                if (string.IsNullOrEmpty(whereSQL))
                                {
                                    whereSQL = "\nWHERE ";
                                    delWhereSQL = "\nWHERE ";
                                }
                                else
                                {
                                    whereSQL += "\n  AND ";
                                    delWhereSQL += "\n  AND ";
                                }
                                if (col.col_nm.ToLower() != "st_dt")
                                {
                                    whereSQL += $"T.{col.col_nm} = :{col.col_nm.ToLower()}";
                                    delWhereSQL += $"{col.col_nm} = :{col.col_nm.ToLower()}";
                                }
                                else
                                {
                                    whereSQL += "sysdate BETWEEN T.ST_DT AND T.END_DT";
                                    delWhereSQL += $"sysdate BETWEEN ST_DT AND END_DT";
                                }
                            }
                        }
                    }

                    // When ColumnSearch supplied WHERE values from column 12, they replace the
                    // key-based conditions in both strings: whereSQL is cleared here, and
                    // delWhereSQL restarts with WHERE on the first item because whereSQL is empty
                    // then. candeletFlg records that such values exist and gates the data export
                    // below.
                    bool candeletFlg = false;
                    if (tmpDML.lstColData_Where.Count > 0)
                    {
                        whereSQL = "";
                        candeletFlg = true;
                        foreach (var item in tmpDML.lstColData_Where)
                        {
                            if (string.IsNullOrEmpty(whereSQL))
                            {
                                whereSQL = "\nWHERE ";
                                delWhereSQL = "\nWHERE ";
                            }
                            else
                            {
                                whereSQL += "\n  AND ";
                                delWhereSQL += "\n  AND ";
                            }
                            // Each condition is built by MakeEqWhere from the formatted value; the
                            // SELECT version uses the T alias, the UPDATE/DELETE version the bare
                            // column.
                            whereSQL += OraDMLFactory.MakeEqWhere("T." + item.colNm, OraDMLFactory.GetDBValue(item), false, true);
                            delWhereSQL += OraDMLFactory.MakeEqWhere(item.colNm, OraDMLFactory.GetDBValue(item), false, true);
                        }
                    }

                    if (dialogSQLOptionsModel.outSelFlg)
                    {
                        result += "\n\n" + sqlSelects + whereSQL + ";";

                        // The export runs only when WHERE values came from the sheet and
                        // selectExportFlg is on. The query is run together with the company SQL
                        // block, and the rows go to the first sheet of a new workbook titled with
                        // the table name.
                        if (candeletFlg && dialogSQLOptionsModel.selectExportFlg)
                        {
                            // データを結果からダウンロードできるオプションを追加
                            System.Data.DataTable dataTable = w.GetDataTable(coSetSQL, sqlSelects + whereSQL);
                            Excel.Worksheet wsNew = Globals.ThisWorkbook.Application.Workbooks.Add().Sheets[1] as Excel.Worksheet;
                            Tools.ExportDataTableToExcel(dataTable, wsNew, tmpDML.tblNm);
                        }
                    }
                    if (dialogSQLOptionsModel.outUpdFlg)
                    {
                        // UPDATE and DELETE share delWhereSQL, so both carry the same conditions;
                        // with no key metadata and no WHERE values it is empty and the statement
                        // has no WHERE.
                        result += "\n\n" + updSQL + delWhereSQL + ";";
                    }
                    if (dialogSQLOptionsModel.outInsFlg)
                    {
                        result += "\n\n" + string.Format(insSQL, string.Join(", ", insCols), string.Join(", ", insVals)) + ";";
                    }
                    if (dialogSQLOptionsModel.outDelFlg)
                    {
                        result += "\n\n" + delSQL + delWhereSQL + ";";

                    }
                }

                // An empty dictionary means no table name was found; if any statement type was
                // requested, the error is shown and nothing reaches the clipboard. With all four
                // flags off, the clipboard receives only the company block.
                if (dictDMLs.Count == 0)
                {
                    if (dialogSQLOptionsModel.outSelFlg || dialogSQLOptionsModel.outUpdFlg || dialogSQLOptionsModel.outInsFlg || dialogSQLOptionsModel.outDelFlg)
                    {
                        Env.ShowErr(string.Format("MSG-102: {0}を設定してください。", "テーブル名"), title: funcName);
                        errFlg = true;
                    }
                }
                if (!errFlg)
                {
                    // The second argument keeps the text on the clipboard after the process ends.
                    System.Windows.Forms.Clipboard.SetDataObject(result, true);
                    MessageBox.Show("MSG-018: クリップボードにコピーしました。", funcName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                Env.ExceptionProcess(funcName, ex);
            }
            finally
            {
                Env.FinallyProcess(this.ribbon);
            }
        }
        /// <summary>
        /// Returns a PL/SQL block that sets the company code and the ja_JP locale through
        /// FCPA_CONTEXT. Single quotes are doubled so the code stays inside its literal: O'K
        /// becomes 'O''K'. A null code gives an empty literal, since null?.Replace yields null and
        /// interpolation writes nothing.
        /// </summary>
        private string GetSetCoCdSQL(string co_cd)
        {
            return $@"BEGIN
	FCPA_CONTEXT.SET_CO_CD('{co_cd?.Replace("'", "''")}');
	FCPA_CONTEXT.SET_LOCALE('ja_JP');
END;";
        }
        /// <summary>
        /// Chooses the write target for a table entry. For type T, or when g_tbl_nm equals tbl_nm,
        /// the result is g_tbl_nm plus an underscore, or tbl_nm plus _$U when the workspace reports
        /// IsMC702AndAfter; otherwise tbl_nm is returned unchanged. Example: tbl_nm ABC of type T
        /// gives ABC_$U in the IsMC702AndAfter case. The caller in this file passes only type T
        /// entries, so there the first branch always applies.
        /// </summary>
        private string getUpdViewNm(TableInfo tInfo)
        {
            string result = tInfo.tbl_nm;
            if (tInfo.obj_typ == "T" || tInfo.g_tbl_nm == tInfo.tbl_nm)
            {
                result = tInfo.g_tbl_nm + "_";
                if (Env.w.IsMC702AndAfter())
                {
                    result = tInfo.tbl_nm + "_$U";
                }
            }
            return result;
        }

        /// <summary>
        /// Ribbon getEnabled callbacks that read flags kept in Env; the state is read whenever the
        /// ribbon queries the control.
        /// </summary>
        public bool btnOpenExcel_GetEnabled(IRibbonControl control)
        {
            return Env.btnOpenExcel_Enable;
        }
        public bool btnExecTriSQL_GetEnabled(IRibbonControl control)
        {
            return Env.btnExecTriSQL_Enable;
        }

        /// <summary>
        /// Opens the specification workbook for the ID in the first visible selected cell. It tries
        /// in turn the parsed panel or logic ID, an ID typed into a prompt, the input helper panel
        /// of a matching list logic, and the srchModuleID value of a PanelSearch sheet. The Id of
        /// the pressed control decides whether the ID is first turned into a logic ID or a panel
        /// ID. The workbook opens in the shared second Excel application and the open is recorded
        /// in history as L.
        /// </summary>
        public void onActionBtnOpenExcel2(IRibbonControl control)
        {
            string funcName = "実装仕様開き";
            Workspace w = Env.w;
            // ws is captured before StartExcelProcess and is used later for the PanelSearch
            // fallback.
            Excel.Worksheet ws = Env.ActiveSheet;
            string moduleID = null;
            try
            {
                Env.StartExcelProcess(funcName, true);
                if (!CheckWsFolder(funcName))
                {
                    return;
                }
                Globals.ThisWorkbook.Application.ScreenUpdating = false;
                // The matrix is 1-based like Excel ranges, so [1, 1] is the top-left visible cell;
                // an empty result or empty first cell ends the handler without a message.
                object[,] matrix = ExcelTools.GetMatrixVisible(Globals.ThisWorkbook.Application.Selection as Excel.Range);
                if (matrix == null || matrix[1, 1] == null)
                {
                    return;
                }

                string sheetNm = null; string panelRange = null; string logicRange = null;
                string moduleVal = matrix[1, 1] as string;

                // GetPanelOrLogicID reduces the cell text to an ID and hands back the sheet name
                // and the panel and logic range parts through out parameters; GetSrchModuleID may
                // then rewrite the ID through its ref parameter.
                moduleID = ParseSpecDir.GetPanelOrLogicID(moduleVal, out sheetNm, out panelRange, out logicRange);
                BELTETO.MelleLio.DB.Tools.GetSrchModuleID(ref moduleID);

                // 取得できない場合は聞く
                if (string.IsNullOrEmpty(moduleID))
                {
                    Globals.ThisWorkbook.Application.Cursor = Excel.XlMousePointer.xlDefault;
                    // The InputBox result is cast with as, so a non-string return such as the
                    // cancel value becomes null and ends the handler.
                    moduleID = Globals.ThisWorkbook.Application.InputBox("画面ID又はロジックIDを入力してください。\n例：「MAUBP0030」、「MAUBL0030」、「MAUBP0030:<名称>」", "画面ID又はロジックID入力") as string;
                    if (string.IsNullOrEmpty(moduleID))
                    {
                        return;
                    }
                    // 画面名無しに加工しておく
                    moduleID = ParseSpecDir.GetPanelOrLogicID(moduleID, out sheetNm, out panelRange, out logicRange);
                }

                // Two buttons share this handler: btnOpenExcelLogic forces a logic ID and
                // btnOpenExcelPanel2 a panel ID, converting only when the ID is of the other kind.
                if (control.Id == "btnOpenExcelLogic" && !PanelSpecFInfo.IsLogicId(moduleID))
                {
                    moduleID = PanelSpecFInfo.GetLogicId(moduleID);
                }
                else if (control.Id == "btnOpenExcelPanel2" && !PanelSpecFInfo.isPanelID(moduleID))
                {
                    moduleID = PanelSpecFInfo.GetPanelId(moduleID);
                }

                FileInfo file = ParseSpecDir.GetPanelFile(w, moduleID);
                if (file == null)
                {
                    // リストロジックからパネルのチェック
                    w.ReadListLogicInfosFromJSON(false);
                    // The list logic fallback matches on the original cell text moduleVal, not the
                    // parsed ID, and stops at the first list logic found; only one with an
                    // ispnl_scr_id leads to a file.
                    ListLogicInfo listLogic = null;
                    string listLogicID = ListLogicInfoF.GetListLogicID(moduleVal);
                    foreach (var listLogicF in w.oEntity.dictListLogicFInfo.Values)
                    {
                        listLogic = ListLogicInfoF.Match(listLogicF, listLogicID, moduleVal);
                        if (listLogic != null)
                        {
                            break;
                        }
                    }
                    if (listLogic != null && !string.IsNullOrEmpty(listLogic.ispnl_scr_id))
                    {
                        MessageBox.Show("リストロジックの入力補助画面を開きます。", funcName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        file = ParseSpecDir.GetPanelFile(w, listLogic.ispnl_scr_id);
                    }
                }


                // On a PanelSearch sheet the searched module ID replaces the parsed one, so the
                // error message below and the history entry use that ID.
                if (file == null && Tools.IsNamedSheet(Env.ActiveSheet, "PanelSearch"))
                {
                    moduleID = Tools.GetNameValue(ws, "srchModuleID");
                    file = ParseSpecDir.GetPanelFile(w, moduleID);
                }


                if (file == null)
                {
                    Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。"
                        , moduleID + "の画面実装仕様書"
                        ), title: funcName);
                    return;
                }
                // xlApp is created on first use and kept on the instance, so later opens reuse the
                // same separate Excel process rather than the add-in's own host.
                if (this.xlApp == null)
                {
                    this.xlApp = new Excel.Application();
                }

                if (file != null)
                {
                    Globals.ThisWorkbook.Application.StatusBar = "Opening " + file.FullName;
                    Excel.Workbook panelWb = ExcelTools.GetWorkBook(this.xlApp, file.FullName);
                    checkXlApp(panelWb);
                    Excel.Worksheet sheet = panelWb.ActiveSheet as Excel.Worksheet;
                    // A sheet named in the cell text is activated by case-insensitive name; if
                    // none matches, the workbook's active sheet stays.
                    if (!string.IsNullOrEmpty(sheetNm) && !string.Equals(sheetNm, sheet.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        foreach (Excel.Worksheet item in panelWb.Worksheets)
                        {
                            if (string.Equals(sheetNm, item.Name, StringComparison.OrdinalIgnoreCase))
                            {
                                item.Activate();
                                break;
                            }
                        }
                    }
                    sheet = panelWb.ActiveSheet as Excel.Worksheet;
                    // When the active sheet's name contains 来歴, the first sheet without it is
                    // shown instead, even if that sheet was picked by name above.
                    if (sheet.Name.IndexOf("来歴") >= 0)
                    {
                        foreach (Excel.Worksheet item in panelWb.Worksheets)
                        {
                            if (item.Name.IndexOf("来歴") < 0)
                            {
                                item.Activate();
                                sheet = item;
                                break;
                            }
                        }
                    }
                    // パネルの場合のオプション検索画面から呼び出したとき、検索処理する。
                    if (PanelSpecFInfo.isPanelID(moduleID))
                    {
                        // The range search runs only for panel IDs and only when the parsed text
                        // gave a panel or logic range.
                        if (!string.IsNullOrEmpty(logicRange) || !string.IsNullOrEmpty(panelRange))
                        {
                            PanelXlsx.Search(sheet, panelRange, logicRange);
                        }
                    }

                    AddHistoryModule("L", moduleID, file.Name);
                    xlApp.Visible = true;
                    panelWb.Activate();
                }
            }
            catch (Exception ex)
            {
                // The ID is added to the error report when known, so the failing specification can
                // be identified.
                string infoMsg = "";
                if (!string.IsNullOrEmpty(moduleID))
                {
                    infoMsg = "画面ID:" + moduleID;
                }
                Env.ExceptionProcess(funcName, ex, infoMsg);
            }
            finally
            {
                Env.FinallyProcess(this.ribbon);
            }
        }

        /// <summary>
        /// Opens the list logic specification for the selected cell text or a prompted ID. Before
        /// matching, it re-parses the list logic files of the target folder in a hidden temporary
        /// Excel instance and rewrites the list logic JSON when Parse reports a count above zero.
        /// Every match across all list logic files is collected; one is opened directly, several
        /// are offered in a chooser. The chosen workbook opens in the shared xlApp, is searched for
        /// the matched ID and is logged in history as LL.
        /// </summary>
        public void OnActionBtnOpenExcel_LogicList(IRibbonControl control)
        {
            string funcName = "実装仕様開き";
            Workspace w = Env.w;
            Excel.Worksheet ws = Env.ActiveSheet;
            Excel.Application xlAppTemp = null;
            try
            {
                Env.StartExcelProcess(funcName, true);
                if (!CheckWsFolder(funcName))
                {
                    return;
                }

                Globals.ThisWorkbook.Application.ScreenUpdating = false;
                object[,] matrix = ExcelTools.GetMatrixVisible(Globals.ThisWorkbook.Application.Selection as Excel.Range);
                if (matrix == null || matrix[1, 1] == null)
                {
                    return;
                }

                // Unlike the panel handler, the cell text is used as it stands; the prompt appears
                // only when the cell value is not a string or is empty.
                string inputID = matrix[1, 1] as string;

                if (string.IsNullOrEmpty(inputID))
                {
                    Globals.ThisWorkbook.Application.Cursor = Excel.XlMousePointer.xlDefault;
                    inputID = Globals.ThisWorkbook.Application.InputBox("リストロジックID入力を入力してください。\n例：「MAUAP0010.Bp」、「MA.MAUAP0010.Bp」、「Bp」、「MAM_BP」、「取引先」", "リストロジックID入力") as string;
                    if (string.IsNullOrEmpty(inputID))
                    {
                        return;
                    }
                }

                string listLogicID = ListLogicInfoF.GetListLogicID(inputID);

                // パース前にJSON読み込みしておく
                w.ReadListLogicInfosFromJSON(false);
                // The temporary instance is lent to the workspace through w.xlApp only while Parse
                // runs, then quit and detached; the finally block quits and releases it again,
                // which also covers a failure inside Parse.
                xlAppTemp = new Excel.Application();
                xlAppTemp.Visible = false;
                w.xlApp = xlAppTemp;
                int effectCnt = ParseListLogic.Parse(w, ParseCommon.ParseType.TargetFolder);
                xlAppTemp.Quit();
                w.xlApp = null;

                if (effectCnt > 0)
                {
                    // Wait blocks until the write completes, so matching below starts only after
                    // the JSON is written; an exception in the write surfaces as an
                    // AggregateException in the catch block.
                    Task.Run(() => { w.WriteEntity_ListLogic_JSON(); }).Wait();
                }

                ListLogicInfo listLogic;
                List<ListLogicInfo> detailListLogics = new List<ListLogicInfo>();
                List<ListLogicInfoF> listLogicFs = new List<ListLogicInfoF>();
                List<string> listLogicIDs = new List<string>();
                string fileNm;
                // The three lists grow in step, so index i of each refers to the same match; the
                // chooser and the selection loop below rely on that alignment.
                foreach (var listLogicF in w.oEntity.dictListLogicFInfo.Values)
                {
                    string detailListLogicID = null;
                    foreach (var item in ListLogicInfoF.Matchs(listLogicF, listLogicID, inputID))
                    {
                        detailListLogicID = item.id;
                        detailListLogics.Add(item);
                        listLogicFs.Add(listLogicF);
                        listLogicIDs.Add(detailListLogicID);
                    }
                }
                if (listLogicFs.Count == 0)
                {
                    MessageBox.Show(string.Format("MSG-101: {0}が見つかりません。"
                        , "リストロジック:[" + inputID + "]"
                        ), funcName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                // The first match is the default and stays in use when there is only one.
                fileNm = listLogicFs[0].fileNm;
                listLogic = detailListLogics[0];
                listLogicID = listLogicIDs[0];
                // 複数ある場合はドロップダウンリスト表示
                if (listLogicFs.Count > 1)
                {
                    DialogTableComboBox dialog = new DialogTableComboBox();
                    dialog.Title = "Choose Excel";
                    DialogTableComboBoxViewModel cboxModel = new DialogTableComboBoxViewModel();
                    dialog.DataContext = cboxModel;
                    for (var i = 0; i < listLogicFs.Count; i++)
                    {
                        dialog.lbTbl.Items.Add(string.Format("[{0}]{1}", detailListLogics[i].id, listLogicFs[i].fileNm));
                    }
                    IntPtr handle = Process.GetCurrentProcess().MainWindowHandle;
                    new WindowInteropHelper(dialog).Owner = handle;
                    dialog.ShowDialog();

                    // The chosen text is read from the view model after the dialog closes; an
                    // empty value ends the handler.
                    fileNm = cboxModel.tblNm;
                    if (string.IsNullOrEmpty(fileNm))
                    {
                        return;
                    }

                    // Dialog entries are formatted as [id]fileNm, so the prefix is removed to get
                    // the file name. The whole entry picks the matching list logic.
                    string selectedItem = fileNm;
                    if (fileNm.StartsWith("["))
                    {
                        fileNm = fileNm.Substring(fileNm.IndexOf("]") + 1);
                    }

                    // 一致するリストロジックを選択
                    for (int i = 0; i < listLogicFs.Count; i++)
                    {
                        // An entry in [id]fileNm form must match in full, so two matches in one
                        // file stay distinct; a bare file name matches the first entry of that
                        // file. If nothing matches, the first match set before the dialog stays in
                        // listLogicID and listLogic while fileNm comes from the selection.
                        if (string.Equals(string.Format("[{0}]{1}", detailListLogics[i].id, listLogicFs[i].fileNm), selectedItem, StringComparison.OrdinalIgnoreCase)
                            || (!selectedItem.StartsWith("[") && string.Equals(listLogicFs[i].fileNm, fileNm, StringComparison.OrdinalIgnoreCase)))
                        {
                            // 内部情報セット
                            listLogicID = listLogicIDs[i];
                            listLogic = detailListLogics[i];
                            break;
                        }
                    }

                    // The wait cursor is set again for the file lookup and opening that follow.
                    Globals.ThisWorkbook.Application.Cursor = Excel.XlMousePointer.xlWait;
                }


                // The file is found by name through the workspace, separately from the parse run
                // above.
                FileInfo file = ListLogicInfoF.GetListLogicFile(w, fileNm);

                if (file == null)
                {
                    Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。"
                        , listLogicID + "のリストロジック実装仕様書"
                        ), title: funcName);
                    return;
                }
                if (this.xlApp == null)
                {
                    this.xlApp = new Excel.Application();
                }

                if (file != null)
                {
                    Globals.ThisWorkbook.Application.StatusBar = "Opening " + file.FullName;
                    Excel.Workbook listLogicWb = ExcelTools.GetWorkBook(this.xlApp, file.FullName);

                    checkXlApp(listLogicWb);

                    // The search uses the detailed ID of the chosen match, not the typed text,
                    // while the history entry records the typed inputID with the list logic name.
                    ListLogicXlsx.Search(listLogicWb, listLogicID);


                    xlApp.Visible = true;
                    listLogicWb.Activate();

                    AddHistoryModule("LL", inputID, listLogic.nm);
                }
            }
            catch (Exception ex)
            {
                Env.ExceptionProcess(funcName, ex);
            }
            finally
            {
                if (xlAppTemp != null)
                {
                    xlAppTemp.Quit();
                    Marshal.ReleaseComObject(xlAppTemp);
                    xlAppTemp = null;
                }

                Env.FinallyProcess(this.ribbon);
            }
        }




    }
}
