// Excel 相互運用アセンブリ (Microsoft.Office.Interop.Excel) の代替: Worksheet, PageSetup, Hyperlinks, Shapes, Shape, TextFrame。
// シートは ClosedXML のワークシート。ページ設定 (ヘッダー・フッター・余白など) も ClosedXML に置くので、ブックと一緒に保存される。
// 書式 (フォント・塗り・罫線) は設定された値を範囲ごとに覚えるだけ (Fmt)。図形は読み込まない (Shapes は空)。
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;
using Excel = Microsoft.Office.Interop.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public interface _Worksheet
    {
        void Select(object Replace = null);
    }

    public class Worksheet : _Worksheet
    {
        internal readonly IXLWorksheet XL;
        internal readonly Workbook Book;
        internal readonly Dictionary<string, object> Fmt = new Dictionary<string, object>();
        internal Range selection;

        internal Worksheet(Workbook book, IXLWorksheet xl)
        {
            Book = book;
            XL = xl;
            var a = xl.SelectedRanges.FirstOrDefault()?.RangeAddress;
            selection = a == null ? new Range(this, 1, 1, 1, 1)
                : new Range(this, a.FirstAddress.RowNumber, a.FirstAddress.ColumnNumber, a.LastAddress.RowNumber, a.LastAddress.ColumnNumber);
        }

        // 名前の参照で使うシート名 (英数字と _ 以外を含むときは '' で囲む)
        internal static string Quote(string name) => name.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '.') && !char.IsDigit(name[0]) ? name : "'" + name.Replace("'", "''") + "'";

        internal IEnumerable<Name> SheetNames() => XL.DefinedNames.Select(n => (Name)new DefinedName(Book, n, this));

        public dynamic Parent => Book;
        public string Name { get { return XL.Name; } set { XL.Name = value; } }
        public Names Names => new Names(Book, this);
        public Range Cells => new Range(this, 1, 1, XLHelper.MaxRowNumber, XLHelper.MaxColumnNumber);
        public Range Rows => new Range(this, 1, 1, XLHelper.MaxRowNumber, XLHelper.MaxColumnNumber, Excel.Range.Kind.Rows);
        public Range Columns => new Range(this, 1, 1, XLHelper.MaxRowNumber, XLHelper.MaxColumnNumber, Excel.Range.Kind.Columns);
        public IndexedRange Range => new IndexedRange(this);
        public ListObjects ListObjects => new ListObjects(this);
        public PageSetup PageSetup => new PageSetup(XL.PageSetup);
        public Hyperlinks Hyperlinks => new Hyperlinks();
        public Shapes Shapes => new Shapes();

        public Range UsedRange
        {
            get
            {
                var u = XL.RangeUsed()?.RangeAddress;
                return u == null ? new Range(this, 1, 1, 1, 1)
                    : new Range(this, u.FirstAddress.RowNumber, u.FirstAddress.ColumnNumber, u.LastAddress.RowNumber, u.LastAddress.ColumnNumber);
            }
        }

        /// <summary>
        /// A very hidden sheet reports xlSheetHidden here, whereas Excel returns xlSheetVeryHidden.
        /// </summary>
        public XlSheetVisibility Visible => XL.Visibility == XLWorksheetVisibility.Visible ? XlSheetVisibility.xlSheetVisible : XlSheetVisibility.xlSheetHidden;

        /// <summary>
        /// Replace is ignored; the sheet is only activated.
        /// </summary>
        public void Select(object Replace = null) => Activate();

        public void Activate()
        {
            Book.Active = this;
            Book.Activate();
        }

        // シートを After の後ろ (省くと末尾) にコピーし (名前は「元の名前 (2)」など)、コピーをアクティブにする。
        public void Copy(object Before = null, object After = null)
        {
            // Before is ignored. With no arguments the copy goes to the end of this book, whereas
            // Excel puts it in a new workbook.
            int pos = After is Worksheet a ? a.XL.Position + 1 : Book.XL.Worksheets.Count + 1;
            string name = XL.Name;
            for (int i = 2; Book.XL.Worksheets.Contains(name); i++) name = XL.Name + " (" + i + ")";
            var copy = Book.Wrap(XL.CopyTo(name, pos));
            // テーブル名はブック内で一意 (Excel と同じく番号を付ける)
            foreach (var t in copy.XL.Tables.ToList())
                for (int i = 2; Book.XL.Worksheets.Where(w => w != copy.XL).SelectMany(w => w.Tables).Any(x => x.Name == t.Name); i++) t.Name = t.Name.TrimEnd("0123456789".ToCharArray()) + i;
            copy.Activate();
        }
    }

    public class IndexedRange
    {
        readonly Worksheet ws;
        internal IndexedRange(Worksheet ws) { this.ws = ws; }

        // Cell1: "A1"、"A1:B2" ($ 付きも可) または Range。Cell2 があれば二つの範囲を囲む範囲。
        public Range this[object Cell1, object Cell2 = null]
        {
            get
            {
                var a = Cell1 as Range ?? Parse((string)Cell1);
                if (Cell2 == null || Cell2 is System.Reflection.Missing) return a;
                var b = Cell2 as Range ?? Parse((string)Cell2);
                return new Range(ws, Math.Min(a.R1, b.R1), Math.Min(a.C1, b.C1), Math.Max(a.R2, b.R2), Math.Max(a.C2, b.C2));
            }
        }

        Range Parse(string s)
        {
            var a = ws.XL.Range(s.Replace("$", "")).RangeAddress;
            return new Range(ws, a.FirstAddress.RowNumber, a.FirstAddress.ColumnNumber, a.LastAddress.RowNumber, a.LastAddress.ColumnNumber);
        }
    }

    public class PageSetup
    {
        readonly IXLPageSetup ps;
        internal PageSetup(IXLPageSetup ps) { this.ps = ps; }

        static string Get(IXLHFItem i) => i.GetText(XLHFOccurrence.OddPages);
        static void Set(IXLHFItem i, string v)
        {
            i.Clear();
            if (!string.IsNullOrEmpty(v)) i.AddText(v);
        }

        public string LeftHeader { get { return Get(ps.Header.Left); } set { Set(ps.Header.Left, value); } }
        public string CenterHeader { get { return Get(ps.Header.Center); } set { Set(ps.Header.Center, value); } }
        public string RightHeader { get { return Get(ps.Header.Right); } set { Set(ps.Header.Right, value); } }
        public string LeftFooter { get { return Get(ps.Footer.Left); } set { Set(ps.Footer.Left, value); } }
        public string CenterFooter { get { return Get(ps.Footer.Center); } set { Set(ps.Footer.Center, value); } }
        public string RightFooter { get { return Get(ps.Footer.Right); } set { Set(ps.Footer.Right, value); } }
        public bool DifferentFirstPageHeaderFooter { get { return ps.DifferentFirstPageOnHF; } set { ps.DifferentFirstPageOnHF = value; } }
        public bool CenterHorizontally => ps.CenterHorizontally;
        public bool CenterVertically => ps.CenterVertically;
        public XlPaperSize PaperSize => (XlPaperSize)(int)ps.PaperSize;
        // 自動のときは xlAutomatic
        public int FirstPageNumber => ps.FirstPageNumber.HasValue ? (int)ps.FirstPageNumber.Value : (int)Constants.xlAutomatic;

        // 余白は Excel ではポイント、ClosedXML ではインチ
        public double TopMargin => ps.Margins.Top * 72;
        public double BottomMargin => ps.Margins.Bottom * 72;
        public double LeftMargin => ps.Margins.Left * 72;
        public double RightMargin => ps.Margins.Right * 72;
        public double HeaderMargin => ps.Margins.Header * 72;
        public double FooterMargin => ps.Margins.Footer * 72;

        // 印刷範囲 ("$A$1:$H$20")、なければ ""
        public string PrintArea => string.Join(",", ps.PrintAreas.Select(r => r.RangeAddress.ToStringFixed()));
    }

    public class Hyperlinks
    {
        public object Add(object Anchor, string Address, object SubAddress = null, object ScreenTip = null, object TextToDisplay = null)
        {
            var r = (Range)Anchor;
            // SubAddress, ScreenTip and TextToDisplay are ignored, whereas Excel applies them;
            // only the anchor's top-left cell gets the link.
            var link = new XLHyperlink(Address);
            r.Sheet.XL.Cell(r.R1, r.C1).SetHyperlink(link);
            return link;
        }
    }

    // 図形は読み込まないので空
    public class Shapes : IEnumerable
    {
        public int Count => 0;
        public IEnumerator GetEnumerator() => Enumerable.Empty<Shape>().GetEnumerator();
    }

    // 図形 (ここではコメントの図形だけ)
    public class Shape
    {
        readonly Range cell;
        readonly Func<string> text;
        internal Shape(Range cell, Func<string> text) { this.cell = cell; this.text = text; }

        public string Name => "Comment " + cell.get_Address(false, false);
        public Microsoft.Office.Core.MsoShapeType Type => Microsoft.Office.Core.MsoShapeType.msoComment;
        public Range TopLeftCell => cell;
        public TextFrame TextFrame => new TextFrame(cell, text);
    }

    public class TextFrame
    {
        readonly Range cell;
        readonly Func<string> text;
        internal TextFrame(Range cell, Func<string> text) { this.cell = cell; this.text = text; }

        public Characters Characters(object Start = null, object Length = null) => new Characters(cell, "shape", text, Start, Length);
    }
}
