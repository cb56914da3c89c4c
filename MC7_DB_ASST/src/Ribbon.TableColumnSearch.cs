/*
 * Ribbon handlers for table search, column search and column filtering, each working on a named
 * operation sheet in the active workbook. Each handler calls Env.StartExcelProcess, then finds or
 * switches to its operation sheet and reads search settings from that sheet's defined names. It
 * loads table and column metadata from JSON through the workspace Env.w and writes the matches
 * into a ListObject. Exceptions go to Env.ExceptionProcess, and Env.FinallyProcess runs on every
 * exit. Clicking from a related sheet carries its selected table name over and starts the search
 * at once; otherwise the sheet is only opened with a guidance message. Private helpers turn result
 * rows into one 2D array for a single range write, and save and restore the header names and
 * comments of a panel table through class fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using BELTETO.MelleLio.DB;
using Excel = Microsoft.Office.Interop.Excel;


namespace MC7_DB_ASST
{
    public partial class Ribbon : IRibbonExtensibility
    {
        #region DB・テーブル検索
        /// <summary>
        /// Table search. On a TableSearch sheet it runs with that sheet's inputs. From elsewhere it
        /// jumps to the first TableSearch sheet, and runs straight away only when the active sheet
        /// is ColumnSearch with a table name in column 2 of tblCInfo. In every other case it shows
        /// a guidance message and stops.
        /// </summary>
        public void OnActionBtnSrchTblInfoDB(Microsoft.Office.Core.IRibbonControl control)
        {
            var tFunc = "DB・テーブル検索";
            // Set only when a table name was carried over, so the search runs right after
            // switching sheets instead of stopping at the guidance message.
            var blnStart = false;

            try
            {
                Env.StartExcelProcess(tFunc);

                // Without table info JSON the handler returns silently here; the finally block
                // still runs.
                if (!Env.hasTableInfosJson) { return; }

                Excel.Worksheet xlSheet = null;
                if (Tools.IsNamedSheet(Env.ActiveSheet, "TableSearch"))
                {
                    xlSheet = Env.ActiveSheet;
                }
                else
                {
                    xlSheet = Tools.GetFirstNamedSheet("TableSearch");
                    if (xlSheet == null)
                    {
                        Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。", "TableSearchシート"), null, tFunc);
                        return;
                    }

                    if (Tools.IsNamedSheet(Env.ActiveSheet, "ColumnSearch"))
                    {
                        // Column 2 of tblCInfo is where the column search writes the table name
                        // (items[1]).
                        string tableNm = Tools.GetTabCellText(Env.ActiveSheet, "tblCInfo", 2);
                        if (!string.IsNullOrEmpty(tableNm))
                        {
                            Tools.SetNameValue(xlSheet, "srchTblNm", tableNm);
                            ((Range)xlSheet.Names.Item("srchType").RefersToRange).Value = false;
                            blnStart = true;
                        }
                    }
                    // Selected before the possible early return, so the user always lands on the
                    // operation sheet.
                    xlSheet.Select();

                    if (!blnStart)
                    {
                        Env.ShowInfo($"MSG-003:本機能の操作シートを開きました。操作シートの画面案内に従って操作情報を入力し、操作ボタンを再度クリックしてください。", null, tFunc);
                        return;
                    }
                }

                // The srchType cell must hold a boolean; an empty or non-boolean value makes the
                // cast throw, which ends in ExceptionProcess.
                var blnUserOnly = (bool)(((Range)xlSheet.Names.Item("srchType").RefersToRange).Value);

                string tableInfoKeyName = Tools.GetNameValue(xlSheet, "srchTblNm");
                if (string.IsNullOrEmpty(tableInfoKeyName))
                {
                    Env.ShowErr(string.Format("MSG-102: {0}を設定してください。", "テーブル名"), xlSheet.Names.Item("srchTblNm").RefersToRange, tFunc);
                    return;
                }
                // Normalised before lookup, e.g. " m_item " becomes "M_ITEM".
                tableInfoKeyName = tableInfoKeyName.Trim().ToUpper();

                if (!CheckDBSetting(tFunc))
                {
                    return;
                }

                // Status bar and screen updating are changed only after every validation step has
                // passed.
                Globals.ThisWorkbook.Application.StatusBar = "Searching ...";
                Globals.ThisWorkbook.Application.ScreenUpdating = false;

                var ws = Env.w;
                // Table infos are reread from JSON on each run, so dictTableInfo reflects the
                // current file before GetUserTables and the detail lookup below.
                ws.oEntity.ReadTabInfosFromJSON(ws);

                List<TableInfo> lstTableInfo = ws.GetUserTables(blnUserOnly, tableInfoKeyName);

                var listTbl = Tools.GetListObject(xlSheet, "tblTInfo");
                Tools.InitTab(listTbl, 3);
                var intRow = 0;
                foreach (TableInfo tableInfo in lstTableInfo)
                {
                    // Rows are inserted at position intRow + 1, so they keep the order of
                    // lstTableInfo, and column 1 holds the 1-based sequence number.
                    var lstRow = listTbl.ListRows.AddEx(intRow + 1);
                    lstRow.Range[1].Value = intRow + 1;
                    lstRow.Range[2].Value = tableInfo.tbl_nm;
                    lstRow.Range[3].Value = tableInfo.cmmt;
                    lstRow.Range[4].Value = Tools.GetObjTypeFullName(tableInfo.obj_typ);

                    // Only tables found in dictTableInfo get the extra detail written by
                    // OutputTableInfo; the others keep just the four columns set above.
                    if (ws.oEntity.dictTableInfo.ContainsKey(tableInfo.tbl_nm))
                    {
                        TableInfo tblInfo = (TableInfo)ws.oEntity.dictTableInfo[tableInfo.tbl_nm];
                        Env.OutputTableInfo(ws, tblInfo, xlSheet, lstRow);
                    }
                    intRow++;
                }

                // The result table was already reinitialised, so a search with no matches leaves
                // it empty and shows only this message.
                if (intRow == 0)
                {
                    MessageBox.Show(string.Format("MSG-101: {0}が見つかりません。", "該当するテーブル"), tFunc, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

                return;
            }
            catch (Exception ex)
            {
                Env.ExceptionProcess(tFunc, ex);
            }
            finally
            {
                Env.FinallyProcess(ribbon);
            }
        }


        /// <summary>
        /// Column search. Holding Shift on a ColumnSearch sheet either searches the table named in
        /// the results into a per-table sheet, or duplicates the operation sheet. Clicking from
        /// TableSearch, AlterTbl, History or DBUpd takes that sheet's table name and starts
        /// immediately; TableSearch and AlterTbl sources are also recorded in history.
        /// </summary>
        public void OnActionBtnSrchColInfo(Microsoft.Office.Core.IRibbonControl control)
        {
            var tFunc = "カラム検索";
            var blnStart = false;
            var blnHistory = false;
            var tableNm = string.Empty;
            var bIsShiftKey = false;

            // The modifier state is read before any Excel work, so it reflects the keys held at
            // the moment of the click.
            if ((System.Windows.Forms.Control.ModifierKeys & Keys.Shift) == Keys.Shift)
            {
                bIsShiftKey = true;
            }

            try
            {
                Env.StartExcelProcess(tFunc);

                if (!Env.hasTableInfosJson) { return; }

                var ws = Env.w;

                Excel.Worksheet xlSheet = null;
                if (Tools.IsNamedSheet(Env.ActiveSheet, "ColumnSearch"))
                {
                    xlSheet = Env.ActiveSheet;
                    if (bIsShiftKey)
                    {
                        var table = Tools.GetTabCellText(xlSheet, "tblCInfo", 2);
                        // A table in the results that differs from the current search name means
                        // the user picked a result row to drill into; otherwise Shift only
                        // duplicates the sheet.
                        if (!string.IsNullOrEmpty(table) && table != Tools.GetNameValue(xlSheet, "srchTblNm"))
                        {
                            tableNm = table;
                            blnStart = true;
                            blnHistory = true;
                        }
                        else
                        {
                            // Copying with xlSheet as the After argument places the copy right
                            // behind the original and makes it active, which is why ActiveSheet is
                            // read again.
                            xlSheet.Copy(Type.Missing, xlSheet);
                            xlSheet = Env.ActiveSheet;
                            Env.ShowInfo(string.Format("MSG-004:操作シートをコピーし、新しい操作シートを作成しました。", tableNm), null, tFunc);
                            return;
                        }
                    }
                }
                else
                {
                    // Coming from another sheet, the target is the first ColumnSearch sheet; the
                    // checks below pull a table name from the active source sheet.
                    xlSheet = Tools.GetFirstNamedSheet("ColumnSearch");
                    if (xlSheet == null)
                    {
                        Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。", "ColumnSearchシート"), null, tFunc);
                        return;
                    }

                    var xlActiveSheet = Env.ActiveSheet;
                    if (Tools.IsNamedSheet(xlActiveSheet, "TableSearch"))
                    {
                        string tableNm2 = Tools.GetTabCellText(xlActiveSheet, "tblTInfo", 2);
                        if (!string.IsNullOrEmpty(tableNm2))
                        {
                            tableNm = tableNm2;
                            blnStart = true;
                            blnHistory = true;
                        }
                    }

                    if (Tools.IsNamedSheet(xlActiveSheet, "AlterTbl"))
                    {
                        string tableNm3 = Tools.GetNameValue(xlActiveSheet, "srchTblNm");
                        if (!string.IsNullOrEmpty(tableNm3))
                        {
                            tableNm = tableNm3;
                            blnStart = true;
                            blnHistory = true;
                        }
                    }

                    // History and DBUpd sources start the search but leave blnHistory false, so
                    // they add no history entry.
                    if (Tools.IsNamedSheet(xlActiveSheet, "History"))
                    {
                        var tableInfo = Tools.GetTabCellText(xlActiveSheet, "tblHistory", 2);
                        if (!string.IsNullOrEmpty(tableInfo))
                        {
                            tableNm = tableInfo;
                            blnStart = true;
                        }
                    }

                    if (Tools.IsNamedSheet(Env.ActiveSheet, "DBUpd"))
                    {
                        var tableInfo = Tools.GetTabCellText(xlActiveSheet, "tblDBHist", 4);
                        // Column 2 is used only when column 4 of tblDBHist holds exactly
                        // "(Table)".
                        if (!string.IsNullOrEmpty(tableInfo) && tableInfo == "(Table)")
                        {
                            tableInfo = Tools.GetTabCellText(xlActiveSheet, "tblDBHist", 2);
                            if (!string.IsNullOrEmpty(tableInfo))
                            {
                                tableNm = tableInfo;
                                blnStart = true;
                            }
                        }
                    }

                    if (!blnStart)
                    {
                        xlSheet.Select();
                        Env.ShowInfo($"MSG-003:本機能の操作シートを開きました。操作シートの画面案内に従って操作情報を入力し、操作ボタンを再度クリックしてください。", null, tFunc);
                        return;
                    }
                }

                if (blnStart)
                {
                    // With Shift, results go to a sheet named "カラム検索_" plus the table name. An
                    // existing sheet of that name is reused; otherwise the current operation sheet
                    // is copied, and the copy is renamed.
                    if (bIsShiftKey)
                    {
                        var sheetName = "カラム検索_" + tableNm;
                        if (ExcelTools.GetWorkSheet(Env.ActiveBook, sheetName) != null)
                        {
                            xlSheet = ExcelTools.GetWorkSheet(Env.ActiveBook, sheetName);
                        }
                        else
                        {
                            xlSheet.Copy(Type.Missing, xlSheet);
                            xlSheet = Env.ActiveSheet;
                            xlSheet.Name = sheetName;
                        }
                    }
                    Tools.SetNameValue(xlSheet, "srchTblNm", tableNm);
                    // The column name is cleared so a carried-over table lists all of its columns.
                    Tools.SetNameValue(xlSheet, "srchColNm", string.Empty);
                    xlSheet.Select();
                }

                // srchType and srchType2 are the match modes for table and column names;
                // srchShwExpl decides whether column 10 gets the explanation. Each cell must hold
                // a boolean, or the cast throws.
                var blnSearchTableNm = (bool)(((Range)xlSheet.Names.Item("srchType").RefersToRange).Value);
                var blnSearchColNm = (bool)(((Range)xlSheet.Names.Item("srchType2").RefersToRange).Value);
                var blnShowExpl = (bool)(((Range)xlSheet.Names.Item("srchShwExpl").RefersToRange).Value);

                tableNm = Tools.GetNameValue(xlSheet, "srchTblNm");
                var colNm = Tools.GetNameValue(xlSheet, "srchColNm");

                // At least one of table name or column name is required; with both empty the error
                // points at the srchTblNm cell.
                if (string.IsNullOrEmpty(tableNm) && string.IsNullOrEmpty(colNm))
                {
                    Env.ShowErr(string.Format("MSG-102: {0}を設定してください。", "テーブル名又はカラム名"), ((Range)xlSheet.Names.Item("srchTblNm").RefersToRange), tFunc);
                    return;
                }
                tableNm = tableNm.Trim();
                colNm = colNm.Trim();
                if (!string.IsNullOrEmpty(tableNm))
                {
                    // The upper-cased name is normalised by GetGeneralTableNm and written back
                    // when it differs. For example, if "m_item" maps to "M_ITEM", the two strings
                    // differ, so the cell is rewritten.
                    var tbl2 = Workspace.GetGeneralTableNm(tableNm.ToUpper());
                    if (tbl2 != tableNm)
                    {
                        tableNm = tbl2;
                        Tools.SetNameValue(xlSheet, "srchTblNm", tbl2);
                    }
                }

                Globals.ThisWorkbook.Application.StatusBar = "Searching ...";
                Globals.ThisWorkbook.Application.ScreenUpdating = false;

                // Both table and column infos are loaded before use; dictColInfo is keyed first by
                // system and then by table name.
                ws.oEntity.ReadTabInfosFromJSON(ws);
                ws.ReadTabColumnInfosFromJSON();

                // History is recorded after normalisation, so it stores the adjusted table name.
                if (blnHistory) { AddHistoryTable(ws, tableNm); }

                var tbl = Tools.GetListObject(xlSheet, "tblCInfo");
                ((Range)tbl.DataBodyRange)?.ClearContents();
                var intRow = 0;
                var lstTableInfo = new List<TableInfo>();
                TableInfo curTableInfo = null;
                // Table phase: builds lstTableInfo. An empty table name leaves the list empty,
                // which the row phase treats as all tables.
                if (!string.IsNullOrEmpty(tableNm))
                {
                    // When both match flags are set and a column name is given, the table name is
                    // matched loosely (compareVal with true) against every table, and every match
                    // is kept.
                    if (blnSearchColNm && blnSearchTableNm && !string.IsNullOrEmpty(colNm))
                    {
                        foreach (TableInfo item in Env.w.oEntity.dictTableInfo.Values)
                        {
                            if (BELTETO.MelleLio.DB.Tools.compareVal(true, tableNm, new string[] { item.g_tbl_nm, item.tbl_nmK, item.cmmt }, new string[] { item.tbl_nm, item.cmmt, item.tbl_nmK }, false))
                            {
                                lstTableInfo.Add(item);
                            }
                        }
                    }
                    else
                    {
                        // Otherwise an exact, case-insensitive key match is tried. The break
                        // leaves only the inner loop, so other systems are still scanned. A
                        // repeated entry does no harm, because the list is used only for
                        // membership.
                        foreach (KeyValuePair<string, SortedDictionary<string, List<TabColumnInfo>>> sysItem in ws.oEntity.dictColInfo)
                        {
                            foreach (KeyValuePair<string, List<TabColumnInfo>> tblItem in sysItem.Value)
                            {
                                if (string.Equals(tableNm, tblItem.Key, StringComparison.OrdinalIgnoreCase))
                                {
                                    lstTableInfo.Add(ws.oEntity.dictTableInfo[tblItem.Key]);
                                    // Adopts the stored spelling of the table name, e.g. "m_item"
                                    // becomes the key's "M_ITEM".
                                    tableNm = lstTableInfo[0].tbl_nm;
                                    break;
                                }
                            }
                        }

                        if (lstTableInfo.Count == 0)
                        {
                            // Fallback: compareVal with false, keeping only the first match in
                            // dictTableInfo.Values order, since break ends this single loop.
                            foreach (TableInfo item in Env.w.oEntity.dictTableInfo.Values)
                            {
                                if (BELTETO.MelleLio.DB.Tools.compareVal(false, tableNm, new string[] { item.g_tbl_nm, item.tbl_nmK, item.cmmt }, new string[] { item.tbl_nm, item.cmmt, item.tbl_nmK }, false))
                                {
                                    lstTableInfo.Add(item);

                                    tableNm = lstTableInfo[0].tbl_nm;
                                    break;
                                }
                            }
                        }
                    }

                    // A named table that matches nothing stops the search; the results were
                    // already cleared above.
                    if (lstTableInfo.Count == 0)
                    {
                        MessageBox.Show(string.Format("MSG-101: {0}が見つかりません。", "該当するテーブル"), tFunc, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                }

                var lst = new List<Object[]>();
                // Row phase: walks every system and table, skipping tables outside lstTableInfo
                // whenever that list is non-empty.
                foreach (KeyValuePair<string, SortedDictionary<string, List<TabColumnInfo>>> sysItem in ws.oEntity.dictColInfo)
                {
                    foreach (KeyValuePair<string, List<TabColumnInfo>> tblItem in sysItem.Value)
                    {
                        var isContain = false;
                        if (lstTableInfo.Count > 0)
                        {
                            foreach (TableInfo item in lstTableInfo)
                            {
                                if (string.Equals(item.tbl_nm, tblItem.Key, StringComparison.OrdinalIgnoreCase))
                                {
                                    isContain = true;
                                    break;
                                }
                            }
                            if (!isContain)
                            {
                                continue;
                            }
                        }

                        curTableInfo = (TableInfo)ws.oEntity.dictTableInfo[tblItem.Key];
                        // When the table has an auxiliary master, that master's column list is
                        // fetched through its subProjID and tbl_nm, for the flag check below.
                        var mstTableInfo = ws.oEntity.GetMstSubTInfo(curTableInfo);
                        List<TabColumnInfo> mstColInfo = null;
                        if (mstTableInfo != null)
                        {
                            mstColInfo = ws.oEntity.dictColInfo[mstTableInfo.subProjID][mstTableInfo.tbl_nm];
                        }


                        foreach (TabColumnInfo colInfo in tblItem.Value)
                        {
                            // An empty column name matches every column; otherwise blnSearchColNm
                            // sets the compareVal mode, with column name and comment as the first
                            // field set.
                            if (string.IsNullOrEmpty(colNm) || BELTETO.MelleLio.DB.Tools.compareVal(blnSearchColNm, colNm, new string[] { colInfo.col_nm, colInfo.cmmt }, new string[] { colInfo.col_nm, colInfo.cmmt, colInfo.expl, colInfo.meta }, false))
                            {
                                // Twelve slots match the twelve columns written below; slots left
                                // unset, such as 10 and 11, become blank cells.
                                var items = new object[12];
                                items[0] = intRow + 1;
                                items[1] = tblItem.Key;
                                items[2] = curTableInfo.cmmt;
                                items[3] = Tools.GetObjTypeFullName(curTableInfo.obj_typ);
                                items[4] = sysItem.Key;
                                items[5] = colInfo.col_nm;
                                items[6] = colInfo.cmmt;
                                items[7] = colInfo.meta;
                                // Column 9 flags: key columns get only a Pkey label that shows
                                // nullability. Other columns that are neither exctrl nor delete
                                // columns get a comma-joined list, e.g. a non-null locale column
                                // of type CLB gives "ロケール項目,Not Null,CLB". Exctrl and delete
                                // columns get no flag.
                                if (colInfo.isKey)
                                {
                                    if (!colInfo.nullable)
                                    {
                                        items[8] = "Pkey項目";
                                    }
                                    else
                                    {
                                        items[8] = "Pkey項目（Null可）";
                                    }
                                }
                                else if (!MCDBTools.isExctrlCol(colInfo.col_nm) && !MCDBTools.isDelCol(colInfo.col_nm))
                                {
                                    var lstFlg = new List<string>();
                                    if (mstColInfo != null)
                                    {
                                        // A lookup result with an empty col_nm means the column is
                                        // absent from the auxiliary master.
                                        if (!string.IsNullOrEmpty(MCDBTools.getColInfo(mstColInfo, colInfo.col_nm).col_nm))
                                        {
                                            lstFlg.Add("補助マスタ項目");
                                        }
                                    }
                                    if (colInfo.isLcl)
                                    {
                                        lstFlg.Add("ロケール項目");
                                    }
                                    if (!colInfo.nullable)
                                    {
                                        lstFlg.Add("Not Null");
                                    }
                                    if (string.Equals(colInfo.mcDTyp, "CLB", StringComparison.OrdinalIgnoreCase))
                                    {
                                        lstFlg.Add(colInfo.mcDTyp);
                                    }
                                    if (lstFlg.Count > 0)
                                    {
                                        items[8] = string.Join(",", lstFlg);
                                    }
                                }

                                if (blnShowExpl)
                                {
                                    items[9] = colInfo.expl;
                                }
                                lst.Add(items);

                                intRow += 1;
                            }
                        }
                    }
                    // Progress is shown after each system, with the running match count.
                    Globals.ThisWorkbook.Application.StatusBar = $"Searching ...[{sysItem.Key}][{intRow}]";
                }

                if (intRow == 0)
                {
                    MessageBox.Show(string.Format("MSG-101: {0}が見つかりません。", "該当するカラム"), tFunc, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                // The row count passed to InitTab is at least 3, otherwise intRow + 2: 1 match
                // gives 3 and 5 matches give 7.
                var intN = 3;
                if (intN < intRow + 2)
                {
                    intN = intRow + 2;
                }
                Tools.InitTab(tbl, intN);

                Excel.Range rngLcInfo = tbl.DataBodyRange;
                // The target range spans intRow rows by 12 columns from the first body cell,
                // matching MakeMatrix's shape, so a single Value assignment writes all results.
                rngLcInfo = (Excel.Range)rngLcInfo.Worksheet.Range[rngLcInfo.Cells[1, 1], rngLcInfo.Cells[intRow, 12]];
                rngLcInfo.Value = MakeMatrix(lst);
            }
            catch (Exception ex)
            {
                Env.ExceptionProcess(tFunc, ex);
            }
            finally
            {
                Env.FinallyProcess(ribbon);
            }
        }


        /// <summary>
        /// Sets AutoFilters on the results of a ColumnSearch sheet, chosen by the button Id. Name
        /// patterns filter column 6 (column name) and clear column 8 (meta). MONEY and TM filter
        /// column 8 and clear column 6. Any other Id clears both. On other sheets nothing happens.
        /// </summary>
        public void OnActionBtnSrchColInfoFilter(Microsoft.Office.Core.IRibbonControl control)
        {
            var tFunc = "フィルタ設定";

            try
            {
                Env.StartExcelProcess(tFunc);
                var ws = Env.w;

                if (Tools.IsNamedSheet(Env.ActiveSheet, "ColumnSearch"))
                {
                    var tbl = Tools.GetListObject(Env.ActiveSheet, "tblCInfo");

                    string srchCol = null;
                    string srchCol2 = null;

                    if (control.Id == "btnSrchColInfoFilter_FLG")
                    {
                        // Each pattern pair ORs an exact suffix with that suffix plus one trailing
                        // character, e.g. "*_FLG" or "*_FLG?" matches both "DEL_FLG" and
                        // "DEL_FLG1".
                        srchCol = "*_FLG";
                        srchCol2 = "*_FLG?";
                    }
                    if (control.Id == "btnSrchColInfoFilter_NO")
                    {
                        srchCol = "*NO";
                        srchCol2 = "*NO?";
                    }
                    if (control.Id == "btnSrchColInfoFilter_CD")
                    {
                        srchCol = "*_CD";
                        srchCol2 = "*_CD?";
                    }
                    if (control.Id == "btnSrchColInfoFilter_TYP")
                    {
                        srchCol = "*_TYP";
                        srchCol2 = "*_TYP?";
                    }
                    if (control.Id == "btnSrchColInfoFilter_NM")
                    {
                        srchCol = "*_NM";
                        srchCol2 = "*_NM?";
                    }
                    if (control.Id == "btnSrchColInfoFilter_QTY")
                    {
                        srchCol = "*_QTY";
                        srchCol2 = "*_QTY?";
                    }
                    if (control.Id == "btnSrchColInfoFilter_MONEY")
                    {
                        srchCol = "*.MONEY";
                        // MONEY uses a single criterion, so the second is null.
                        srchCol2 = null;

                        // AutoFilter with only a field number removes that column's filter before
                        // the other column is filtered.
                        tbl.Range.AutoFilter(6);
                        tbl.Range.AutoFilter(8, srchCol, XlAutoFilterOperator.xlOr, srchCol2);
                    }
                    else if (control.Id == "btnSrchColInfoFilter_TM")
                    {
                        srchCol = "*.DT";
                        srchCol2 = "*.TM";
                        tbl.Range.AutoFilter(6);
                        tbl.Range.AutoFilter(8, srchCol, XlAutoFilterOperator.xlOr, srchCol2);
                    }
                    else if (!string.IsNullOrEmpty(srchCol))
                    {
                        tbl.Range.AutoFilter(8);
                        tbl.Range.AutoFilter(6, srchCol, XlAutoFilterOperator.xlOr, srchCol2);
                    }
                    else
                    {
                        tbl.Range.AutoFilter(6);
                        tbl.Range.AutoFilter(8);
                    }
                }

                return;
            }
            catch (Exception ex)
            {
                Env.ExceptionProcess(tFunc, ex);
            }
            finally
            {
                Env.FinallyProcess(ribbon);
            }
        }
        #endregion

        #region local method
        /// <summary>
        /// Copies result rows into a rows-by-columns array for one Range.Value assignment. The
        /// width comes from the first row, so the list must not be empty; the column search calls
        /// this only after its zero-match return.
        /// </summary>
        private object[,] MakeMatrix(List<Object[]> lstArray)
        {
            var array = new object[lstArray.Count, lstArray[0].Length];
            for (var i = 0; i < lstArray.Count; i++)
            {
                var x = (Object[])lstArray[i];
                for (var j = 0; j < x.Length; j++)
                {
                    array[i, j] = x[j];
                }
            }
            return array;
        }


        /// <summary>
        /// Caches the names and header comment texts of the first 14 columns, or null where a
        /// header has no comment. The cache is filled only once, because later calls find
        /// lstP_colNm already set. Index i - 1 holds column i.
        /// </summary>
        private void saveTitleColofPanel(Microsoft.Office.Interop.Excel.ListObject tbl)
        {
            if (lstP_colNm == null)
            {
                lstP_colNm = new List<string>();
                lstP_colCmmt = new List<string>();

                Microsoft.Office.Interop.Excel.ListColumn col;
                Microsoft.Office.Interop.Excel.Range rng;
                for (int i = 1; i <= 14; i++)
                {
                    col = tbl.ListColumns[i];
                    lstP_colNm.Add(col.Name);
                    rng = tbl.HeaderRowRange.Cells[1, i] as Microsoft.Office.Interop.Excel.Range;
                    if (rng.Comment != null)
                    {
                        lstP_colCmmt.Add(rng.Comment.Text());
                    }
                    else
                    {
                        lstP_colCmmt.Add(null);
                    }
                }
            }
        }


        /// <summary>
        /// Restores the names and comments of columns 7 through 12 from the cache filled by
        /// saveTitleColofPanel, which must have run first. panelFlg is set before the loop, so only
        /// the first call after it is cleared restores anything.
        /// </summary>
        private void restoreTitleColofPanel(Microsoft.Office.Interop.Excel.ListObject tbl)
        {
            if (panelFlg == false)
            {
                panelFlg = true;
                for (int i = 7; i <= 12; i++)
                {
                    setTitleCol(tbl, i, lstP_colNm[i - 1], lstP_colCmmt[i - 1]);

                }
            }
        }


        /// <summary>
        /// Renames column pos and replaces its header comment: any existing comment is removed, and
        /// a new one is added only when comment is not null. Returns the new Comment, or null when
        /// none was added.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Comment setTitleCol(Microsoft.Office.Interop.Excel.ListObject tbl, int pos, string title, object comment)
        {
            Microsoft.Office.Interop.Excel.Comment retComm = null;
            tbl.ListColumns[pos].Name = title;
            Microsoft.Office.Interop.Excel.Range rng = tbl.HeaderRowRange.Cells[1, pos] as Microsoft.Office.Interop.Excel.Range;
            rng.ClearComments();
            if (comment != null)
            {
                retComm = rng.AddComment(comment);
            }
            return retComm;
        }

        #endregion

    }




}
