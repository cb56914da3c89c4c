/*
 * Static helpers that read and write an Excel workbook through interop: writing a DataTable to a
 * sheet, copying and inserting rows, filling named ranges with values, hyperlinks, hidden comments
 * and font colors, and clearing or resizing table rows. Sheets are recognised by a sheet-scoped
 * name containing the marker "____sheet____" followed by a logical sheet name. GetSheetName reads
 * that name back and caches the last sheet it resolved in static fields, while IsNamedSheet checks
 * the name attached to cell A1. Table helpers find the table row under Env.ActiveCell and read a
 * column's text, and the ribbon callbacks at the end use that text to decide whether a button is
 * enabled.
 */
using System;
using System.Linq;
using System.Data;
using System.IO;
using Excel = Microsoft.Office.Interop.Excel;
using System.Drawing;
using BELTETO.MelleLio.DB;

namespace MC7_DB_ASST
{
    static class Tools
    {

        //-----------------------------------------------------
        //(力技でんがな）
        //-----------------------------------------------------
        //指定したWorksheetにDataTableを出力する。
        public static void ExportDataTableToExcel(DataTable dt, Excel.Worksheet xlSheet,
                                                  string title)
        {
            // Row 1 holds the title, row 2 the column names and data starts at row 3. Cells is
            // 1-based, hence the offsets: data row r=0, column c=0 lands in A3.
            xlSheet.Cells[1, 1] = title;

            //カラム名
            for (int c = 0; c < dt.Columns.Count; c++)
            {
                xlSheet.Cells[2, c + 1] = dt.Columns[c].ColumnName;
            }

            //データ
            for (int r = 0; r < dt.Rows.Count; r++)
            {
                for (int c = 0; c < dt.Columns.Count; c++)
                {
                    // Every value is written as its ToString text, so numbers and dates arrive in
                    // the sheet as strings rather than typed Excel values.
                    xlSheet.Cells[r + 3, c + 1] = dt.Rows[r][c]?.ToString() ?? null;
                }
            }

            //# 選択された範囲のセル幅を自動調整する
            xlSheet.Columns.AutoFit();
        }

        //-----------------------------------------------------
        //指定した範囲の行とセルを出力する。
        //-----------------------------------------------------
        public static Excel.Range? CopyAndInsertRow(Excel.Worksheet xlSheet,
                                                int srcRowNum, int destRowNum)
        {
            // With a source row of 1 or more, that row is copied and the Insert below pastes it as
            // a new row at destRowNum, pushing the existing rows down. Otherwise a blank row is
            // inserted instead.
            if (srcRowNum >= 1)
            {
                //元行をコピー
                Excel.Range? rgn = xlSheet.Rows[srcRowNum] as Excel.Range;
                // Copy with no destination puts the row on the clipboard, which makes the
                // following Insert insert the copied cells rather than an empty row.
                rgn?.Copy(Type.Missing);

                //リンク元行を挿入し
                rgn = xlSheet.Rows[destRowNum] as Excel.Range;
                rgn?.Insert(Excel.XlInsertShiftDirection.xlShiftDown, Type.Missing);
            }
            else
            {
                //リンク元行を挿入し
                var rgn = xlSheet.Rows[destRowNum] as Excel.Range;
                // Nothing was copied in this branch, so the inserted row is empty and takes its
                // formatting from the row above.
                rgn?.Insert(Excel.XlInsertShiftDirection.xlShiftDown,
                            Excel.XlInsertFormatOrigin.xlFormatFromLeftOrAbove);
            }
            //直下行を取得しておく
            return xlSheet.Rows[destRowNum] as Excel.Range;
        }

        //-----------------------------------------------------
        //指定した範囲の行とセルを出力する。
        //-----------------------------------------------------
        public static void CopyPanelRowRange(Excel.Worksheet srcXlSheet, int srcRowNum,
                                             int srcColFrom, int srcColTo,
                                             Excel.Worksheet destXlSheet, int destRowNum)
        {
            // Copies cell by cell over the inclusive column range, using the same column number on
            // both sheets. Only the raw value (Value2), the fill color and the borders are carried
            // over; number formats and fonts are not.
            for (int i = srcColFrom; i <= srcColTo; i++)
            {
                Excel.Range? srcRgn = srcXlSheet.Cells[srcRowNum, i] as Excel.Range;
                Excel.Range? destRgn = destXlSheet.Cells[destRowNum, i] as Excel.Range;
                destRgn.Value2 = srcRgn.Value2;
                destRgn.Interior.Color = srcRgn.Interior.Color;

                foreach (Excel.XlBordersIndex borderIndex in Enum.GetValues(typeof(Excel.XlBordersIndex)))
                {
                    // Diagonal borders are skipped, so only the edge and inside border lines
                    // listed in XlBordersIndex are copied.
                    if ((borderIndex != Excel.XlBordersIndex.xlDiagonalDown)
                        && (borderIndex != Excel.XlBordersIndex.xlDiagonalUp))
                    {
                        var srcBorder = srcRgn.Borders[borderIndex];
                        var destBorder = destRgn.Borders[borderIndex];
                        destBorder.LineStyle = srcBorder.LineStyle;
                        destBorder.Weight = srcBorder.Weight;
                        destBorder.Color = srcBorder.Color;
                    }
                }
            }
        }

        //-----------------------------------------------------
        //指定した範囲を取得する。
        //-----------------------------------------------------
        public static Excel.Range GetRange(Excel.Worksheet xlSheet, int rowNum, int from, int to)
        {
            // Both ends are inclusive and on one row; for example, rowNum 5, from 2 and to 4 gives
            // B5:D5.
            return xlSheet.Range[xlSheet.Cells[rowNum, from], xlSheet.Cells[rowNum, to]];
        }

        //-----------------------------------------------------
        //指定した名前の値を設定する。
        //-----------------------------------------------------
        public static void SetNameValue(Excel.Worksheet wk, string name, bool val)
        {
            // The name is resolved through the sheet's Names collection, and the value is written
            // to the whole range the name refers to.
            wk.Names.Item(name).RefersToRange.set_Value(Excel.XlRangeValueDataType.xlRangeValueDefault, val);
        }

        //-----------------------------------------------------
        //指定した名前の値を設定する。
        //-----------------------------------------------------
        public static void SetNameValue(Excel.Worksheet wk, string name, string? val)
        {
            if (val == null) val = string.Empty;    //Enviromeent クラスのSetCell(null)はセルをクリアする。
            wk.Names.Item(name).RefersToRange.set_Value(Excel.XlRangeValueDataType.xlRangeValueDefault, val);
        }

        //-----------------------------------------------------
        //指定した名前の値を設定する（コロンまでは付与された状態を維持する）。
        //-----------------------------------------------------
        public static void SetNameValueWithColon(Excel.Worksheet wk, string name, string val)
        {
            // Keeps the existing text up to and including the first full-width colon, then appends
            // a space and the new value. For example, "作成者：旧" with val "X" becomes "作成者： X". With
            // no colon, IndexOf gives -1, the kept part is empty and the result is " X".
            string? wk_val = wk.Names.Item(name).RefersToRange.get_Value(Excel.XlRangeValueDataType.xlRangeValueDefault);
            wk_val = wk_val.Substring(0, wk_val.IndexOf("：") + 1);

            wk.Names.Item(name).RefersToRange.set_Value(Excel.XlRangeValueDataType.xlRangeValueDefault, wk_val + " " + val);
        }

        //-----------------------------------------------------
        //指定した名前の値を取得する。
        //-----------------------------------------------------
        public static string GetNameValue(this Excel.Worksheet wk, string name)
        {
            // Text is the displayed, formatted string rather than the underlying value; a null
            // Text is returned as an empty string.
            string? tss = wk.Names.Item(name).RefersToRange.Text;
            return tss ?? string.Empty;
        }

        //-----------------------------------------------------
        //指定したセルに指定した色でで文末を挿入する。
        //-----------------------------------------------------
        public static void AppendText(Excel.Range cell, string s, System.Drawing.Color color_mod)
        {
            // The old value is read as a string, so a numeric cell becomes text after the append.
            string tss = cell.Value2?.ToString() ?? "";
            cell.Value2 = tss + s;

            // 書式設定
            int textBeginPos = tss.Length + 1;
            int textCounts = s.Length;
            cell.Characters[textBeginPos, textCounts].Font.Color = color_mod;
        }

        //-----------------------------------------------------
        //指定したWorksheetのセルにハイパーリンクを付与する。
        //URLが空の場合は下線と文字色を元に戻す。
        //-----------------------------------------------------
        public static void SetUrl(Excel.Worksheet wk, Excel.Range rgn, string url)
        {
            // A non-empty URL only adds a hyperlink and leaves Excel's link styling in place. An
            // empty URL does not remove an existing hyperlink; it only resets the underline and
            // sets the font color back to automatic.
            if (!string.IsNullOrEmpty(url))
            {
                wk.Hyperlinks.Add(rgn, url);
                return;
            }
            rgn.Font.Underline = false;
            rgn.Font.ColorIndex = Excel.Constants.xlAutomatic;
        }

        //-----------------------------------------------------
        //保存されたセル値（表示値）から表示方法を解釈する
        //-----------------------------------------------------
        public static void SetValAndUrl(Excel.Worksheet wk, string name,
                                        string val, string NullAs, string url,
                                        string? comment = null, int colorIndex = -1)
        {
            // Resolves the named range on the sheet and delegates to the range overload, which
            // does all the work.
            SetValAndUrl(wk, wk.Names.Item(name).RefersToRange, val, NullAs, url, comment, colorIndex);
        }

        //-----------------------------------------------------
        //保存された表示値から表示方法を解釈する
        //-----------------------------------------------------
        public static void SetValAndUrl(Excel.Worksheet wk, Excel.Range rgn,
                                        string val = null, string NullAs = null, string url = null,
                                        string? comment = null, int colorIndex = -1)
        {
            // A null or empty val writes the NullAs placeholder instead. A hyperlink is then added
            // only when both val and url are non-empty.
            if (string.IsNullOrEmpty(val))
            {
                rgn.set_Value(Excel.XlRangeValueDataType.xlRangeValueDefault, NullAs);
            }
            else
            {
                rgn.set_Value(Excel.XlRangeValueDataType.xlRangeValueDefault, val);
            }

            // ハイパーリンクのシートが引数で渡されない場合は、指定したセルの属するシートがカレントと仮定する
            if (wk == null) {
                wk = rgn.Worksheet;
            }
            
            if (!string.IsNullOrEmpty(val) && !string.IsNullOrEmpty(url))
            {
                // A failed hyperlink is logged as MSG-115 together with the exception, and the
                // error is swallowed, so the value written above stays and the formatting steps
                // still run.
                try
                {
                    wk.Hyperlinks.Add(rgn, url);
                }
                catch (Exception e)
                {
                    Log.WriteLine(string.Format("MSG-115:Hyperlinksの設定中にシステムエラーが発生しました。{0}", url), Log.MessageType_ERROR);
                    Log.WriteLine(e.ToString(), Log.MessageType_ERROR);
                }
            }

            // A comment or an explicit colorIndex overrides the link coloring. When only a comment
            // is given, palette index 7 is used. The comment is added hidden, so it appears only
            // when the cell is hovered.
            if (!string.IsNullOrEmpty(comment) || colorIndex != -1)
            {
                if (colorIndex == -1) rgn.Font.ColorIndex = 7;
                else rgn.Font.ColorIndex = colorIndex;
                if (!string.IsNullOrEmpty(comment))
                {
                    Excel.Comment cmt = rgn.AddComment(comment);
                    cmt.Visible = false;
                }
            }
            else
            {
                // With no comment or color, a linked cell gets RGB(5, 99, 193) as its font color,
                // and any failure to set it is ignored. Every other cell has its underline and
                // automatic color restored, which undoes link styling left from an earlier fill of
                // the same cell.
                if (!string.IsNullOrEmpty(val) && !string.IsNullOrEmpty(url))
                {
                    try
                    {
                        rgn.Font.Color = Color.FromArgb(5, 99, 193);
                    }
                    catch (Exception e)
                    {
                        // 色は諦める
                    }
                }
                else
                {
                    rgn.Font.Underline = false;
                    rgn.Font.ColorIndex = Excel.Constants.xlAutomatic;
                }
            }
        }

        //-----------------------------------------------------
        //指定したオブジェクト種別を「Table」「View」「テンポラリテーブル」で取得する。
        //-----------------------------------------------------
        public static string GetObjTypeFullName(string objType)
        {
            // The codes are matched case-insensitively, so "t" and "T" both give "Table". Any
            // other code, including null, is returned unchanged.
            if (string.Equals(objType, "T", StringComparison.OrdinalIgnoreCase))
            {
                return "Table";
            }
            else if (string.Equals(objType, "V", StringComparison.OrdinalIgnoreCase))
            {
                return "View";
            }
            else if (string.Equals(objType, "G", StringComparison.OrdinalIgnoreCase))
            {
                return "一時表";
            }
            return objType;
        }



        /// <summary>
        /// A single-entry cache: only the most recently looked-up worksheet is remembered, and a
        /// hit is tested with reference equality on the worksheet object.
        /// </summary>
        private static Excel.Worksheet? prior_wk = null;    //GetSheetNameのための保持データ
        private static string? priorSheetName = null;       //同上（最後に見つけた名前）
        /// <summary>
        /// The leading "!" means only sheet-scoped names match, because their Name takes the form
        /// "SheetName!____sheet____X".
        /// </summary>
        private static string prefixSheetName = "!____sheet____";       //同上（シート名用の名前付き参照のプレフィックス）

        //-----------------------------------------------------
        //Workbook（ThisWorkbook）で指定したプレフィックスに必要なテキストが追加してある置くセル（A1）を指定すると
        //プレフィックスを除いたシート名で取得できる。
        //-----------------------------------------------------
        public static string? GetSheetName(Excel.Worksheet wk)
        {
            if (wk == null)
            {
                return null;
            }
            else
            if (wk == prior_wk)
            {
                return priorSheetName;
            }

            string? tss = null;
            foreach (var v in wk.Names)
            {
                tss = ((Excel.Name)v).Name;
                // pos > 0 requires text before the marker, so a name that starts directly with the
                // marker is skipped. For example, "Main!____sheet____TableSearch" yields
                // "TableSearch". The first matching name wins, and a null result is cached as
                // well.
                int pos = tss.IndexOf(prefixSheetName);
                if (pos > 0)
                {
                    tss = tss.Substring(pos + prefixSheetName.Length);
                    break;
                }
                tss = null;
            }

            prior_wk = wk;
            priorSheetName = tss;
            return priorSheetName;
        }

        //-----------------------------------------------------
        //引数の名前付き参照が含まれているシートであればtrueを
        //含まれていないのであればfalseを戻す。
        //-----------------------------------------------------
        public static bool HasName(Excel.Worksheet wk, string nm)
        {

            //------------------------------------------------------
            //【ソースシートの名前付き参照】
            //------------------------------------------------------
            string nm_wk_src = wk.Name + "!" + nm;

            //------------------------------------------------------
            //【クリップボードシートの名前付き参照】
            //------------------------------------------------------
            string nm_wk_clp = "'" + wk.Name + "'!" + nm;
            bool ret = false;

            // Only the name attached to cell A1 is compared. Both the plain and the quoted
            // sheet-qualified forms are accepted because Excel quotes some sheet names; for
            // example, sheet "Table Search" matches "'Table Search'!____sheet____X".
            Excel.Range? rgn_Header = wk.Cells[1, 1] as Excel.Range;
            if (wk.Names.Count > 0)     //名前付き参照があるかどうか
            {
                string? nm_Header = null;
                // Reading Name on a cell without a name throws COMException; it is swallowed, so
                // nm_Header stays null and the result is false.
                try { nm_Header = (rgn_Header.Name as Excel.Name)?.Name; }
                catch (System.Runtime.InteropServices.COMException) { }
                if (String.Equals(nm_Header, nm_wk_src, StringComparison.OrdinalIgnoreCase)
                    || String.Equals(nm_Header, nm_wk_clp, StringComparison.OrdinalIgnoreCase))
                {
                    ret = true;     //指定した名前で始まっていたら「クリップボードシート」といえる
                }
            }

            return ret;
        }

        //-----------------------------------------------------
        // 指定した名前のテーブルを取得する。
        //-----------------------------------------------------
        public static Excel.ListObject? GetListObject(this Excel.Worksheet wk, string nm)
        {
            // ListObjects is 1-based. The first table whose name starts with nm, ignoring case, is
            // returned, so "tbl" would match "tblTInfo".
            for (int i = 1; i <= wk.ListObjects.Count; i++)
            {
                Excel.ListObject tbl = wk.ListObjects.get_Item(i);
                if (tbl.Name.StartsWith(nm, StringComparison.OrdinalIgnoreCase))
                {
                    return tbl;
                }
            }
            return null;
        }

        //-----------------------------------------------------
        //与えられた名前を含んだシート名用の名前付き参照があるかを判定する
        //-----------------------------------------------------
        public static bool IsNamedSheet(this Excel.Worksheet wk, string nm)
        {
            // Adds the marker, so nm "TableSearch" checks for the A1 name
            // "Sheet!____sheet____TableSearch", the same form that GetSheetName reads.
            return HasName(wk, "____sheet____" + nm);
        }

        //-----------------------------------------------------
        // 与えられた名前を含んだシート名用の名前付き参照がある
        // 最初のシートのInterOp参照を返す。
        //-----------------------------------------------------
        public static Excel.Worksheet? GetFirstNamedSheet(string nm)
        {
            // Worksheets are checked in workbook order, and the first one whose A1 carries the
            // marker name for nm is returned.
            foreach (Excel.Worksheet sheet in Env.ThisBook.Worksheets)
            {
                if (IsNamedSheet(sheet, nm))
                {
                    return sheet;
                }
            }
            return null;
        }


        //-----------------------------------------------------
        // 指定したテーブルからカレントリストを取得する。
        //-----------------------------------------------------
        public static Excel.ListRow? GetCurListRow(Excel.Worksheet wk, string tblNm)
        {
            // Unlike GetListObject, this uses the table name directly as the collection key rather
            // than a prefix match.
            return GetCurListRow(wk.ListObjects[tblNm]);
        }

        //-----------------------------------------------------
        // 指定したテーブルからカレントリストを取得する。
        //-----------------------------------------------------
        public static Excel.ListRow? GetCurListRow(this Excel.ListObject tbl)
        {
            int row;
            int column;
            return GetCurListRow(tbl, out row, out column);
        }

        //-----------------------------------------------------
        // 指定したテーブルからカレントリストを取得する。
        //-----------------------------------------------------
        public static Excel.ListRow? GetCurListRow(this Excel.ListObject tbl, out int row, out int column)
        {
            Excel.ListRow? listRow = null;
            row = 0;
            column = 0;

            // DataBodyRange is null when the table has no data rows; the method then returns null
            // with row and column both 0.
            Excel.Range? rgn = tbl.DataBodyRange;
            if (rgn == null) return listRow;
            int ctbl_r = rgn.Row;
            int ctbl_c = rgn.Column;
            // ctbl_r2 and ctbl_c2 are exclusive bounds. With a body starting at C5 with 3 rows and
            // 2 columns, rows 5..7 and columns 3..4 are inside; an active cell at D6 gives row 2
            // and column 2, and row is used as the 1-based ListRows index.
            int ctbl_r2 = rgn.Rows.Count + ctbl_r;
            int ctbl_c2 = rgn.Columns.Count + ctbl_c;
            // Only the row and column numbers of Env.ActiveCell are compared with the table
            // bounds.
            int cur_r = Env.ActiveCell.Row;
            int cur_c = Env.ActiveCell.Column;
            if (cur_r >= ctbl_r && cur_r < ctbl_r2
                && cur_c >= ctbl_c && cur_c < ctbl_c2)
            {
                row = cur_r - ctbl_r + 1;
                column = cur_c - ctbl_c + 1;
                listRow = tbl.ListRows[row];
            }
            return listRow;
        }

        //-----------------------------------------------------
        // 指定した値を表示用の値に変換する。
        //-----------------------------------------------------
        public static object GetDisplayValue(object val)
        {
            // Whole seconds at midnight give only the date, other whole-second times add HH:mm:ss,
            // and any milliseconds add .fff; midnight with milliseconds also takes the full form.
            // The "/" in these formats is the culture's date separator. Non-DateTime values,
            // including null, pass through unchanged.
            if (val is DateTime)
            {
                DateTime dt = (DateTime)val;
                if (dt.Millisecond == 0)
                {
                    if (dt == dt.Date)
                        return dt.ToString("yyyy/MM/dd");
                    else
                        return dt.ToString("yyyy/MM/dd HH:mm:ss");
                }
                else
                {
                    return dt.ToString("yyyy/MM/dd HH:mm:ss.fff");
                }
            }
            else
            {
                return val;
            }
        }

        //-----------------------------------------------------
        //カレントセルを取得し、
        //そこに値がセットされているかどうかチェックする。
        //-----------------------------------------------------
        public static bool CheckActiveCell(string sheetNm, string tblNm,
                                           int colPos)
        {
            // Returns true only when the active sheet carries the marker name for sheetNm and the
            // active table row has non-empty text in column colPos.
            Excel.Worksheet wk = Env.ActiveSheet;
            if (IsNamedSheet(wk, sheetNm))
            {
                string s = GetTabCellText(wk, tblNm, colPos);
                if (!string.IsNullOrEmpty(s))
                {
                    return true;
                }
            }
            return false;
        }

        //-----------------------------------------------------
        // カレント行から指定した列のセル文字を取得する。
        //-----------------------------------------------------
        public static string GetTabCellText(this Excel.ListRow l, int colPos)
        {
            // colPos is boxed as object so the Range indexer takes it as a single 1-based item
            // index within the row, which is the colPos-th cell of the list row.
            Excel.Range cell = l.Range[(object)colPos] as Excel.Range;
            return cell.Text;
        }

        //-----------------------------------------------------
        //名前付き参照を含んだシートで指定した名前のテーブルから
        //カレント行の指定した列のセル文字を取得する。
        //-----------------------------------------------------
        public static string? GetTabCellText(this Excel.Worksheet wk, string tblNm,
                                            int colPos,
                                            int step = 0)
        {
            Excel.ListObject? tbl = null;
            // The loop does not stop at the first match, so when several tables start with tblNm
            // the last one wins. This prefix test is also case-sensitive, unlike GetListObject.
            foreach (Excel.ListObject t in wk.ListObjects)
            {
                if (t.Name.StartsWith(tblNm))
                {
                    tbl = t;
                }
            }

            if (tbl == null)
            {
                return null;
            }

            int row;
            int column;
            Excel.ListRow? l = GetCurListRow(tbl, out row, out column);

            // step supports repeating blocks of columns. The offset is column / step using integer
            // division, and colPos is shifted by whole blocks. For example, with step 3 and the
            // active table column 4, the offset is 1 and colPos 2 reads column 5.
            int offset = 0;
            if (step > 0)
            {
                offset = column / step;
            }
            if (l != null)
            {
                return GetTabCellText(l, colPos + step * offset);
            }
            return null;
        }

        //-----------------------------------------------------
        //指定したテーブルを初期化する
        //-----------------------------------------------------
        public static void InitTab(Excel.Worksheet wk, string tblNm, int linesCnt)
        {
            InitTab(wk.ListObjects[tblNm], linesCnt);
        }

        //-----------------------------------------------------
        //指定したテーブルを初期化する
        //-----------------------------------------------------
        public static void clearTab(Excel.ListObject tbl)
        {
            // Rows are kept and only their contents are cleared, so formats and comments stay. The
            // auto filter is left hidden afterwards.
            tbl.ShowAutoFilter = false;
            for (int i = 1; i <= tbl.ListRows.Count; i++)
            {
                tbl.ListRows[i].Range.ClearContents();
            }
        }

        //-----------------------------------------------------
        //指定したテーブルを初期化する
        //（パフォーマンス悪すぎだから注意）
        //-----------------------------------------------------
        public static void InitTab(Excel.ListObject tbl, int linesCnt)
        {
            // The filter is hidden while rows are changed and shown again at the end. Only the
            // first min(linesCnt, row count) rows are cleared of contents and comments.
            tbl.ShowAutoFilter = false;

            //指定された行数分のインスタンスを確保する
            for (int i = 1; i <= linesCnt; i++)
            {
                if (i <= tbl.ListRows.Count)
                {
                    Excel.ListRow l = tbl.ListRows[i];
                    l.Range.ClearContents();
                    l.Range.ClearComments();
                }
            }
            // rows is taken before any delete, so each delete loop runs exactly rows - linesCnt
            // times. It always deletes at index linesCnt + 1 because every delete moves the next
            // row up into that slot.
            int rows = tbl.ListRows.Count;
            for (int i = linesCnt + 1; i <= rows; i++)
            {
                tbl.ListRows[linesCnt + 1].Delete();
            }
            // New rows are inserted at position rows, above the last existing row. When the table
            // had no rows, position 0 is out of range and AddEx appends instead. For example, 2
            // rows and linesCnt 5 gives three inserts at position 2.
            for (int i = rows; i < linesCnt; i++)
            {
                tbl.ListRows.AddEx(rows);
            }
            tbl.ShowAutoFilter = true;

            ScreenUpdate();
        }

        //-----------------------------------------------------
        // 画面を更新させる。
        //-----------------------------------------------------
        public static void ScreenUpdate()
        {
            // Turning ScreenUpdating on and straight back off makes Excel repaint once while
            // updates stay suspended. When updating is already on, nothing is done.
            if (Globals.ThisWorkbook.Application.ScreenUpdating == false)
            {
                Globals.ThisWorkbook.Application.ScreenUpdating = true;
                Globals.ThisWorkbook.Application.ScreenUpdating = false;
            }
        }

        //-----------------------------------------------------
        // テーブルに行を追加する（範囲外の位置は末尾に追加する）。
        //-----------------------------------------------------
        public static Excel.ListRow AddEx(this Excel.ListRows rows, int pos, object alwaysInsert = null)
        {
            // A position from 1 to Count inserts before that row; any other value passes
            // Type.Missing, so ListRows.Add appends at the end. A null alwaysInsert is passed as
            // Type.Missing as well.
            object p = (pos >= 1 && pos <= rows.Count) ? pos : Type.Missing;
            return rows.Add(p, alwaysInsert ?? Type.Missing);
        }

        //-----------------------------------------------------
        // フォルダを配下ごとコピーする（既存ファイルは上書き）。
        //-----------------------------------------------------
        public static void CopyDirectory(string src, string dst)
        {
            // Recursive: files are copied first with overwrite, then each subfolder is mirrored
            // under dst by the same name. CreateDirectory also succeeds when dst already exists.
            Directory.CreateDirectory(dst);
            foreach (string f in Directory.GetFiles(src)) File.Copy(f, Path.Combine(dst, Path.GetFileName(f)), true);
            foreach (string d in Directory.GetDirectories(src)) CopyDirectory(d, Path.Combine(dst, Path.GetFileName(d)));
        }

        //-----------------------------------------------------
        // 環境変数PATHから指定したファイルのあるフォルダを取得する（無い場合はnull）。
        //-----------------------------------------------------
        public static string? getEnvVarPath(string fileNm)
        {
            // PATH entries are searched in order, and empty entries are skipped. Surrounding
            // double quotes are trimmed before the file test and on the returned folder, but
            // whitespace is not. The result is null when PATH is unset or no entry contains the
            // file.
            return (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator)
                .FirstOrDefault(d => d.Length > 0 && File.Exists(Path.Combine(d.Trim('"'), fileNm)))?.Trim('"');
        }

        #region リボン制御
        //-----------------------------------------------------
        // 起動時のリボン制御を行う。（TableSearch & tblTInfo から選択されている場合）
        //-----------------------------------------------------
        public static bool btnOpenExcel_GetEnabled()
        {
            // The button is enabled only on the three listed sheets, and only when the active row
            // of that sheet's table has text in column 2. A missing table or an active cell
            // outside the table gives null and so false.
            Excel.Worksheet wk = Env.ActiveSheet;
            string? shtNm = GetSheetName(wk);
            if (shtNm == "TableSearch")
            {
                if (!string.IsNullOrEmpty(GetTabCellText(wk, "tblTInfo", 2)))
                {
                    return true;
                }
            }
            else if (shtNm == "ColumnSearch")
            {
                if (!string.IsNullOrEmpty(GetTabCellText(wk, "tblCInfo", 2)))
                {
                    return true;
                }
            }
            else if (shtNm == "History")
            {
                if (!string.IsNullOrEmpty(GetTabCellText(wk, "tblHistory", 2)))
                {
                    return true;
                }
            }
            return false;
        }

        //-----------------------------------------------------
        // 定義書実行のリボン制御を行う。
        //-----------------------------------------------------
        public static bool btnExecTriSQL_GetEnabled()
        {
            Excel.Worksheet wk = Env.ActiveSheet;
            // Depends only on the active sheet's marker name; no cell content is checked.
            if (GetSheetName(wk) == "TriggerCheck")
            {
                return true;
            }
            return false;
        }
        #endregion
    }
}
