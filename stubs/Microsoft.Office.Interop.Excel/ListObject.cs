// Excel 相互運用アセンブリ (Microsoft.Office.Interop.Excel) の代替: ListObjects, ListObject, ListRows, ListRow, ListColumns, ListColumn。
// テーブルは ClosedXML のテーブル (IXLTable)。行のないテーブルは見出し行だけのテーブルとして持ち、
// xlsx には空行 1 行付きで保存する。保存された空行は Excel と同じくデータ行として読む。
using System;
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public class ListObjects : IEnumerable
    {
        readonly Worksheet sheet;
        internal ListObjects(Worksheet sheet) { this.sheet = sheet; }

        // 見出し行と rows 行分の範囲
        internal static IXLRange Span(IXLTable t, int rows)
        {
            var a = t.RangeAddress;
            return t.Worksheet.Range(a.FirstAddress.RowNumber, a.FirstAddress.ColumnNumber, a.FirstAddress.RowNumber + rows, a.LastAddress.ColumnNumber);
        }

        public int Count => sheet.XL.Tables.Count();
        public ListObject get_Item(object Index) => this[Index];
        [System.Runtime.CompilerServices.IndexerName("_Default")]
        public ListObject this[object Index]
        {
            get
            {
                var t = Index is string s ? sheet.XL.Tables.FirstOrDefault(x => string.Equals(x.Name, s, StringComparison.OrdinalIgnoreCase))
                                          : sheet.XL.Tables.ElementAtOrDefault(Convert.ToInt32(Index) - 1);
                if (t == null) throw new COMException("テーブル '" + Index + "' がありません。");
                return new ListObject(sheet, t);
            }
        }
        public IEnumerator GetEnumerator() => sheet.XL.Tables.Select(t => new ListObject(sheet, t)).ToList().GetEnumerator();
    }

    public class ListObject
    {
        internal readonly Worksheet Sheet;
        internal readonly IXLTable T;
        internal ListObject(Worksheet sheet, IXLTable t) { Sheet = sheet; T = t; }

        internal int Top => T.RangeAddress.FirstAddress.RowNumber;
        internal int Left => T.RangeAddress.FirstAddress.ColumnNumber;
        internal int Right => T.RangeAddress.LastAddress.ColumnNumber;
        internal int Rows => T.DataRange == null ? 0 : T.DataRange.RowCount();

        public string Name => T.Name;
        public Range Range => new Range(Sheet, Top, Left, Top + Rows, Right);
        public Range HeaderRowRange => new Range(Sheet, Top, Left, Top, Right);
        public Range DataBodyRange => Rows == 0 ? null : new Range(Sheet, Top + 1, Left, Top + Rows, Right);
        public ListRows ListRows => new ListRows(this);
        public ListColumns ListColumns => new ListColumns(this);
        public bool ShowAutoFilter { get { return T.ShowAutoFilter; } set { T.ShowAutoFilter = value; } }
    }

    public class ListRows
    {
        readonly ListObject lo;
        internal ListRows(ListObject lo) { this.lo = lo; }

        public int Count => lo.Rows;
        public ListRow this[object Index]
        {
            get
            {
                int i = Convert.ToInt32(Index);
                if (i < 1 || i > Count) throw new COMException("ListRows: 行 " + i + " がありません。");
                return new ListRow(lo, i);
            }
        }

        // Position を省略すると末尾に追加する。テーブルの下のセルは下へずらす。
        public ListRow Add(object Position = null, object AlwaysInsert = null)
        {
            // AlwaysInsert is ignored here; in Excel it decides whether cells below the table
            // shift down even when the row under the table is empty.
            int n = Count;
            int pos = Position == null || Position is System.Reflection.Missing ? n + 1 : Convert.ToInt32(Position);
            if (pos < 1 || pos > n + 1) throw new COMException("ListRows.Add: 位置 " + pos + " は範囲外です。");
            // 行のないテーブルは見出しの下の空行をそのまま使う
            var at = lo.Sheet.XL.Range(lo.Top + pos, lo.Left, lo.Top + pos, lo.Right);
            if (n > 0 || !at.IsEmpty()) at.InsertRowsAbove(1);
            if (lo.Rows == n) lo.T.Resize(ListObjects.Span(lo.T, n + 1));
            return new ListRow(lo, pos);
        }
    }

    public class ListRow
    {
        readonly ListObject lo;
        internal ListRow(ListObject lo, int index) { this.lo = lo; Index = index; }

        public int Index { get; }
        public Range Range => new Range(lo.Sheet, lo.Top + Index, lo.Left, lo.Top + Index, lo.Right);

        // 行を削除し、下のセルを上へずらす。最後の 1 行は空にして見出しの下に残す (Excel と同じ)。
        public void Delete()
        {
            int n = lo.Rows;
            var row = lo.Sheet.XL.Range(lo.Top + Index, lo.Left, lo.Top + Index, lo.Right);
            // 消す行のハイパーリンクは先に消す (残すと ClosedXML が下の行のリンクを上へずらすときにキーが重なる)
            foreach (var c in row.Cells(false)) lo.Sheet.XL.Hyperlinks.Delete(c.Address);
            if (n == 1) row.Clear(XLClearOptions.Contents);
            else row.Delete(XLShiftDeletedCells.ShiftCellsUp);
            if (lo.Rows == n) lo.T.Resize(ListObjects.Span(lo.T, n - 1));
        }
    }

    public class ListColumns
    {
        readonly ListObject lo;
        internal ListColumns(ListObject lo) { this.lo = lo; }

        public int Count => lo.Right - lo.Left + 1;
        public ListColumn this[object Index]
        {
            get
            {
                int i = Convert.ToInt32(Index);
                if (i < 1 || i > Count) throw new COMException("ListColumns: 列 " + i + " がありません。");
                return new ListColumn(lo, i);
            }
        }

        // Position の位置に列を追加する。テーブルの右のセルは右へずらす。
        public ListColumn Add(object Position = null)
        {
            int n = Count;
            // An omitted Position converts to 0 here, while Excel adds the column at the table's
            // right end when Position is omitted.
            int pos = Convert.ToInt32(Position);
            var a = lo.T.RangeAddress;
            lo.Sheet.XL.Range(a.FirstAddress.RowNumber, lo.Left + pos - 1, a.LastAddress.RowNumber, lo.Left + pos - 1).InsertColumnsBefore(1);
            if (Count == n) lo.T.Resize(lo.Sheet.XL.Range(a.FirstAddress.RowNumber, lo.Left, a.LastAddress.RowNumber, lo.Left + n));
            var c = new ListColumn(lo, pos);
            if (string.IsNullOrEmpty(c.Name)) c.Name = "列" + pos;
            return c;
        }
    }

    public class ListColumn
    {
        readonly ListObject lo;
        readonly int index;
        internal ListColumn(ListObject lo, int index) { this.lo = lo; this.index = index; }

        public string Name
        {
            get { return lo.Sheet.XL.Cell(lo.Top, lo.Left + index - 1).GetString(); }
            set { lo.T.Field(index - 1).Name = value; }
        }
    }
}
