// Excel 相互運用アセンブリ (Microsoft.Office.Interop.Excel) の代替: Range と、その Characters, Font, Interior, Borders, Border,
// Comment, Validation, Areas。値は ClosedXML のセルに読み書きする。複数セルの Value は Excel と同じ 1 始まりの object[,]。
// Range["A1"] / Cells[r, c] / Characters[s, l] / Address[...] のようなインデックス付きプロパティは、インデクサを持つオブジェクトで表す。
// フォント・塗り・罫線は設定された値を範囲ごとに覚えるだけ。
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public class Range : IEnumerable
    {
        internal enum Kind { Cells, Rows, Columns }     // Cells / Rows / Columns のどれとして取り出したか (インデクサと列挙が変わる)
        internal readonly Worksheet Sheet;
        internal readonly int R1, C1, R2, C2;
        readonly Kind kind;
        readonly Range[] areas;     // SpecialCells の結果が飛び飛びのとき

        internal Range(Worksheet ws, int r1, int c1, int r2, int c2, Kind kind = Kind.Cells)
        {
            Sheet = ws;
            R1 = Math.Min(r1, r2); R2 = Math.Max(r1, r2);
            C1 = Math.Min(c1, c2); C2 = Math.Max(c1, c2);
            this.kind = kind;
        }

        Range(Range[] parts) : this(parts[0].Sheet, parts[0].R1, parts[0].C1, parts[0].R2, parts[0].C2) { areas = parts; }

        internal static bool Given(object o) => o != null && !(o is Missing);
        internal IXLRange XR => Sheet.XL.Range(R1, C1, R2, C2);
        IXLCell Cell => Sheet.XL.Cell(R1, C1);
        int RowCount => R2 - R1 + 1;
        int ColCount => C2 - C1 + 1;
        bool Single => R1 == R2 && C1 == C2;
        IEnumerable<Range> Parts => areas ?? new[] { this };
        IEnumerable<Range> AllCells => Parts.SelectMany(p => Enumerable.Range(p.R1, p.RowCount).SelectMany(r => Enumerable.Range(p.C1, p.ColCount).Select(c => new Range(Sheet, r, c, r, c))));
        internal string Key => Sheet.Name + "!" + get_Address(false, false);

        public Application Application => Sheet.Book.Application;
        public Worksheet Worksheet => Sheet;
        public int Row => R1;
        public int Column => C1;
        public int Count => kind == Kind.Rows ? RowCount : kind == Kind.Columns ? ColCount : Parts.Sum(p => p.RowCount * p.ColCount);
        public Range Cells => new Range(Sheet, R1, C1, R2, C2);
        public Range Rows => new Range(Sheet, R1, C1, R2, C2, Kind.Rows);
        public Range Columns => new Range(Sheet, R1, C1, R2, C2, Kind.Columns);
        public Range EntireRow => new Range(Sheet, R1, 1, R2, XLHelper.MaxColumnNumber);
        public Areas Areas => new Areas(Parts.ToArray());
        public dynamic Name => Sheet.Book.NameOf(this);
        public IndexedAddress Address => new IndexedAddress(this);
        public IndexedCharacters Characters => new IndexedCharacters(this);
        /// <summary>
        /// Formats are looked up by the exact range key. After setting Font on A1:B2, reading
        /// Range("A1").Font gives the default, whereas Excel reports the value set on that cell.
        /// </summary>
        public Font Font => new Font(Sheet.Fmt, Key);
        public Interior Interior => new Interior(Sheet.Fmt, Key);
        public Borders Borders => new Borders(Sheet.Fmt, Key);
        public Validation Validation => new Validation(this);
        public Comment Comment => Cell.HasComment ? new Comment(this) : null;

        // 行が全部隠れているか
        public dynamic Hidden => Enumerable.Range(R1, RowCount).All(r => Sheet.XL.Row(r).IsHidden);

        // 既定のインデクサ (Item): Rows では n 行目、それ以外は (行, 列) か左上から数えた n 番目のセル
        [IndexerName("_Default")]
        public dynamic this[object RowIndex, object ColumnIndex = null]
        {
            get { return Item(RowIndex, ColumnIndex); }
            set { Item(RowIndex, ColumnIndex).Value = value; }
        }

        Range Item(object row, object col)
        {
            int i = Convert.ToInt32(row);
            if (Given(col))
            {
                int c = col is string s ? XLHelper.GetColumnNumberFromLetter(s) : Convert.ToInt32(col);
                return new Range(Sheet, R1 + i - 1, C1 + c - 1, R1 + i - 1, C1 + c - 1);
            }
            if (kind == Kind.Rows) return new Range(Sheet, R1 + i - 1, C1, R1 + i - 1, C2);
            int r0 = R1 + (i - 1) / ColCount, c0 = C1 + (i - 1) % ColCount;
            return new Range(Sheet, r0, c0, r0, c0);
        }

        public IEnumerator GetEnumerator() => AllCells.GetEnumerator();

        // ---- 値 ----
        public dynamic Value { get { return Read(false); } set { Write(value); } }
        public dynamic Value2 { get { return Read(true); } set { Write(value); } }
        public dynamic get_Value(object RangeValueDataType = null) => Read(false);
        public void set_Value(object RangeValueDataType, object value) => Write(value);

        // 表示されている文字列。複数セルで文字列が違うときは null。
        public dynamic Text
        {
            get
            {
                var texts = AllCells.Select(c => c.Cell.GetFormattedString()).Distinct().Take(2).ToList();
                return texts.Count == 1 ? texts[0] : null;
            }
        }

        object Read(bool value2)
        {
            if (Single) return Conv(Cell, value2);
            var arr = (object[,])Array.CreateInstance(typeof(object), new[] { RowCount, ColCount }, new[] { 1, 1 });
            for (int r = 1; r <= RowCount; r++)
                for (int c = 1; c <= ColCount; c++)
                    arr[r, c] = Conv(Sheet.XL.Cell(R1 + r - 1, C1 + c - 1), value2);
            return arr;
        }

        static object Conv(IXLCell cell, bool value2)
        {
            XLCellValue v;
            try { v = cell.Value; } catch (Exception) { v = cell.CachedValue; }
            switch (v.Type)
            {
                case XLDataType.Blank: return null;
                case XLDataType.Boolean: return v.GetBoolean();
                case XLDataType.Number: return v.GetNumber();
                case XLDataType.Text: return v.GetText();
                case XLDataType.DateTime: return value2 ? (object)v.GetUnifiedNumber() : v.GetDateTime();
                case XLDataType.TimeSpan: return v.GetUnifiedNumber();
                default: return v.ToString();
            }
        }

        void Write(object value)
        {
            if (value is Array a && a.Rank == 2)
            {
                int lr = a.GetLowerBound(0), lc = a.GetLowerBound(1);
                // When the array is smaller than the range, the extra cells keep their old values
                // here; Excel fills them with #N/A.
                for (int r = 0; r < Math.Min(RowCount, a.GetLength(0)); r++)
                    for (int c = 0; c < Math.Min(ColCount, a.GetLength(1)); c++)
                        Put(Sheet.XL.Cell(R1 + r, C1 + c), a.GetValue(lr + r, lc + c));
                return;
            }
            // A one-dimensional array reaches Put as a single value and is written as its
            // ToString() text, whereas Excel spreads it across a row.
            foreach (Range c in AllCells) Put(c.Cell, value);
        }

        // "=" で始まる文字列は数式、"" は空セル
        static void Put(IXLCell cell, object v)
        {
            if (v is string f && f.Length > 1 && f[0] == '=') { cell.FormulaA1 = f.Substring(1); return; }
            cell.Value = v == null || v is Missing || v is DBNull || "".Equals(v) ? Blank.Value
                : v is string s ? s : v is bool b ? b : v is DateTime d ? d : v is TimeSpan t ? (XLCellValue)t
                : v is IConvertible && !(v is char) ? Convert.ToDouble(v) : (XLCellValue)v.ToString();
        }

        // ---- アドレス ----
        // A1 形式 ("$A$1:$B$2")。RowAbsolute / ColumnAbsolute が false なら $ を付けない。
        public string get_Address(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1,
                                  object External = null, object RelativeTo = null)
        {
            // ReferenceStyle, External and RelativeTo are ignored, so xlR1C1 still yields A1 style
            // and no book or sheet name is added.
            bool ra = !(RowAbsolute is bool rb) || rb, ca = !(ColumnAbsolute is bool cb) || cb;
            string A(int r, int c) => (ca ? "$" : "") + XLHelper.GetColumnLetterFromNumber(c) + (ra ? "$" : "") + r;
            return A(R1, C1) + (Single ? "" : ":" + A(R2, C2));
        }

        // ---- 操作 ----
        public object Select()
        {
            Sheet.Activate();
            Sheet.selection = this;
            return true;
        }

        public object ClearContents()
        {
            XR.Clear(XLClearOptions.Contents);
            return true;
        }

        public object ClearComments()
        {
            XR.Clear(XLClearOptions.Comments);
            return true;
        }

        public Comment AddComment(object Text = null)
        {
            Cell.Clear(XLClearOptions.Comments);
            Cell.CreateComment().AddText(Given(Text) ? Text.ToString() : "");
            return new Comment(this);
        }

        // 貼り付け待ち (Insert で挿入される) になる。
        public object Copy(object Destination = null)
        {
            // Destination is ignored, so nothing is pasted at once as Excel would do; the range
            // only waits for Insert.
            Application.clipboard = this;
            return true;
        }

        // 行を挿入して下へずらす。コピーした範囲があればそれを挿入する。
        public object Insert(object Shift = null, object CopyOrigin = null)
        {
            var src = Application.clipboard;
            int n = (src ?? this).RowCount;
            // Shift is ignored: cells are always moved down by inserted rows, even where Excel
            // would shift them right.
            if (C1 == 1 && C2 == XLHelper.MaxColumnNumber) Sheet.XL.Row(R1).InsertRowsAbove(n);
            else Sheet.XL.Range(R1, C1, R1, C2).InsertRowsAbove(n);
            if (src != null)
            {
                src.XR.CopyTo(Cell);
                Application.clipboard = null;
            }
            return true;
        }

        // 列の幅は持たないので何もしない
        public object AutoFit() => true;

        // 直前の Find がないので見つからない
        public Range FindNext(object After = null) => null;

        // 条件は覚えるだけ (行を隠さない)
        public object AutoFilter(object Field = null, object Criteria1 = null, XlAutoFilterOperator Operator = XlAutoFilterOperator.xlAnd,
                                 object Criteria2 = null, object VisibleDropDown = null)
        {
            Sheet.Fmt[Key + "AutoFilter" + Field] = new[] { Criteria1, Operator, Criteria2 };
            return true;
        }

        // 表示されているセル (隠れた行を除いた範囲)。表示されているセルがなければ例外。
        public Range SpecialCells(XlCellType Type, object Value = null)
        {
            // Type and Value are ignored, so the result is always the cells in visible rows.
            // Hidden columns stay in it, unlike Excel's xlCellTypeVisible.
            var parts = new List<Range>();
            foreach (var p in Parts)
                for (int r = p.R1; r <= p.R2; r++)
                {
                    if (Sheet.XL.Row(r).IsHidden) continue;
                    int top = r;
                    while (r < p.R2 && !Sheet.XL.Row(r + 1).IsHidden) r++;
                    parts.Add(new Range(Sheet, top, p.C1, r, p.C2));
                }
            if (parts.Count == 0) throw new COMException("該当するセルが見つかりません。");
            return parts.Count == 1 ? parts[0] : new Range(parts.ToArray());
        }
    }

    public class Areas
    {
        readonly Range[] parts;
        internal Areas(Range[] parts) { this.parts = parts; }
        public int Count => parts.Length;
    }

    public class IndexedAddress
    {
        readonly Range r;
        internal IndexedAddress(Range r) { this.r = r; }
        public string this[object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1,
                           object External = null, object RelativeTo = null] => r.get_Address(RowAbsolute, ColumnAbsolute, ReferenceStyle, External, RelativeTo);
    }

    public class IndexedCharacters
    {
        readonly Range r;
        internal IndexedCharacters(Range r) { this.r = r; }
        public Characters this[object Start = null, object Length = null] => new Characters(r, r.Key, () => (string)r.Text, Start, Length);
    }

    // セルやコメントの文字列の一部 (Start は 1 始まり)
    public class Characters
    {
        readonly Func<string> text;
        readonly object start, length;
        readonly string key;
        readonly Dictionary<string, object> bag;
        internal Characters(Range cell, string owner, Func<string> text, object Start, object Length)
        {
            bag = cell.Sheet.Fmt;
            this.text = text;
            start = Start;
            length = Length;
            key = cell.Key + owner + "[" + Start + "," + Length + "]";
        }

        public string Text
        {
            get
            {
                string s = text() ?? "";
                int st = Range.Given(start) ? Math.Min(Convert.ToInt32(start) - 1, s.Length) : 0;
                int len = Range.Given(length) ? Math.Min(Convert.ToInt32(length), s.Length - st) : s.Length - st;
                return s.Substring(st, len);
            }
        }
        public Font Font => new Font(bag, key);
    }

    // 設定された値を範囲ごとに覚えるだけの書式 (値のない項目は Excel の既定値)
    public abstract class StoredFormat
    {
        readonly string key;
        internal Dictionary<string, object> Bag;
        internal StoredFormat(string key, Dictionary<string, object> bag) { this.key = key + "." + GetType().Name + "."; Bag = bag; }
        protected object Get(object dflt, [CallerMemberName] string n = null) => Bag.TryGetValue(key + n, out var v) ? v : dflt;
        protected void Set(object v, [CallerMemberName] string n = null) => Bag[key + n] = v;
    }

    public class Font : StoredFormat
    {
        internal Font(Dictionary<string, object> bag, string key) : base(key, bag) { }
        public dynamic Color { get { return Get(0); } set { Set((object)value); } }
        public dynamic ColorIndex { get { return Get((int)Constants.xlAutomatic); } set { Set((object)value); } }
        public dynamic Underline { get { return Get(false); } set { Set((object)value); } }
    }

    public class Interior : StoredFormat
    {
        internal Interior(Dictionary<string, object> bag, string key) : base(key, bag) { }
        public dynamic Color { get { return Get(16777215); } set { Set((object)value); } }
    }

    public class Borders
    {
        readonly Dictionary<string, object> bag;
        readonly string key;
        internal Borders(Dictionary<string, object> bag, string key) { this.bag = bag; this.key = key; }
        public Border this[XlBordersIndex Index] => new Border(bag, key + Index);
    }

    public class Border : StoredFormat
    {
        internal Border(Dictionary<string, object> bag, string key) : base(key, bag) { }
        public dynamic LineStyle { get { return Get((int)XlLineStyle.xlLineStyleNone); } set { Set((object)value); } }
        public dynamic Weight { get { return Get(2); } set { Set((object)value); } }     // xlThin
        public dynamic Color { get { return Get(0); } set { Set((object)value); } }
    }

    // セルのコメント (ClosedXML のコメント)
    public class Comment
    {
        readonly Range cell;
        internal Comment(Range cell) { this.cell = cell; }
        IXLComment C => cell.Sheet.XL.Cell(cell.R1, cell.C1).GetComment();

        /// <summary>
        /// Text only reads here; Excel's Comment.Text also takes text, a start and an overwrite
        /// flag to change the comment.
        /// </summary>
        public string Text() => C.Text;
        public bool Visible { get { return C.Visible; } set { C.Visible = value; } }
        public Shape Shape => new Shape(cell, () => C.Text);
    }

    // 入力規則 (ClosedXML の入力規則)。Formula1 はリストなら "a,b,c"、参照なら "=Sheet!$A$1:$A$3"。
    public class Validation
    {
        readonly Range r;
        internal Validation(Range r) { this.r = r; }
        IXLCell Cell => r.Sheet.XL.Cell(r.R1, r.C1);

        public string Formula1
        {
            get
            {
                if (!Cell.HasDataValidation) return null;
                string f = Cell.GetDataValidation().MinValue ?? "";
                return f.StartsWith("\"") ? f.Trim('"') : "=" + f.TrimStart('=');
            }
        }

        public void Delete() => r.XR.Clear(XLClearOptions.DataValidation);

        public void Add(XlDVType Type, object AlertStyle = null, object Operator = null, object Formula1 = null, object Formula2 = null)
        {
            string f = Formula1?.ToString() ?? "";
            // Type, AlertStyle, Operator and Formula2 are ignored, so a list rule with an in-cell
            // drop-down is always created.
            r.XR.CreateDataValidation().List(f.StartsWith("=") ? f.Substring(1) : "\"" + f + "\"", true);
        }
    }
}
