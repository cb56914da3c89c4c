// Excel 相互運用アセンブリ (Microsoft.Office.Interop.Excel) の代替: Workbook, Sheets, Names, Name。
// ブックの中身は ClosedXML の XLWorkbook (メモリ上) で、Save/SaveAs で .xlsx に書き出す。
// 名前はブック単位とシート単位 (名前は「シート名!名前」) の両方を扱う。
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public class Workbook
    {
        internal readonly XLWorkbook XL;
        readonly Application app;
        readonly Dictionary<IXLWorksheet, Worksheet> sheets = new Dictionary<IXLWorksheet, Worksheet>();
        readonly Window window = new Window();
        string path;
        string name;
        Worksheet active;

        internal Workbook(Application app, XLWorkbook xl, string path, bool readOnly, string name = null)
        {
            this.app = app;
            XL = xl;
            this.path = path;
            this.name = name ?? Path.GetFileName(path);
            ReadOnly = readOnly;
            active = Wrap(xl.Worksheets.FirstOrDefault(w => w.TabActive) ?? xl.Worksheets.First());
        }

        internal Worksheet Wrap(IXLWorksheet ws)
        {
            if (!sheets.TryGetValue(ws, out var w)) sheets[ws] = w = new Worksheet(this, ws);
            return w;
        }

        internal Worksheet Active
        {
            get { return active != null && XL.Worksheets.Contains(active.XL) ? active : Wrap(XL.Worksheets.First()); }
            set { active = value; }
        }

        public Application Application => app;
        public string Name => name;
        public string FullName => path ?? name;
        public bool ReadOnly { get; }
        public Names Names => new Names(this, null);
        public Sheets Worksheets => new Sheets(this);
        public Sheets Sheets => Worksheets;
        public dynamic ActiveSheet => Active;
        public Windows Windows => new Windows(window);

        public void Activate() { app.ActiveWorkbook = this; }

        // 名前を付けて保存のダイアログは出せないため、未保存の新規ブックの Save はキャンセル扱い (何もしない)。
        public void Save()
        {
            if (path != null) Write(path);
        }

        public void SaveAs(object Filename)
        {
            // The book is always written by ClosedXML in xlsx form, whatever the extension, since
            // no FileFormat is taken as in Excel.
            string p = Path.GetFullPath((string)Filename);
            Write(p);
            path = p;
            name = Path.GetFileName(p);
        }

        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            // With SaveChanges omitted, changes are dropped without asking, where Excel would
            // prompt; Filename is ignored.
            if (SaveChanges is bool save && save) Save();
            app.Workbooks.list.Remove(this);
        }

        // 行のないテーブルは xlsx に書けないため、保存中だけ空行を 1 行持たせる。
        void Write(string p)
        {
            var empty = XL.Worksheets.SelectMany(w => w.Tables).Where(t => t.DataRange == null).ToList();
            foreach (var t in empty) t.Resize(ListObjects.Span(t, 1));
            try
            {
                XL.SaveAs(p);
            }
            finally
            {
                foreach (var t in empty) t.Resize(ListObjects.Span(t, 0));
            }
        }

        // ブックのすべての名前 (ブック単位、続いてシート単位)
        internal IEnumerable<Name> AllNames()
        {
            return XL.DefinedNames.Select(n => (Name)new DefinedName(this, n, null))
                .Concat(XL.Worksheets.SelectMany(w => Wrap(w).SheetNames()));
        }

        // 範囲にちょうど付いている名前 (そのシートの名前を先に探す)
        internal Name NameOf(Range r)
        {
            return r.Sheet.SheetNames().Concat(AllNames()).FirstOrDefault(n => n.RefersToRange is Range x
                && x.Sheet == r.Sheet && x.R1 == r.R1 && x.C1 == r.C1 && x.R2 == r.R2 && x.C2 == r.C2);
        }
    }

    // Workbook.Worksheets / Sheets
    public class Sheets : IEnumerable
    {
        readonly Workbook book;
        internal Sheets(Workbook book) { this.book = book; }

        public dynamic this[object Index]
        {
            get
            {
                if (Index is string s)
                {
                    if (!book.XL.Worksheets.TryGetWorksheet(s, out var ws)) throw new COMException("シート '" + s + "' がありません。");
                    return book.Wrap(ws);
                }
                return book.Wrap(book.XL.Worksheet(Convert.ToInt32(Index)));
            }
        }
        public IEnumerator GetEnumerator() => book.XL.Worksheets.Select(book.Wrap).ToList().GetEnumerator();
    }

    public class Names : IEnumerable
    {
        readonly Workbook book;
        readonly Worksheet sheet;
        internal Names(Workbook book, Worksheet sheet) { this.book = book; this.sheet = sheet; }

        IEnumerable<Name> All => sheet == null ? book.AllNames() : sheet.SheetNames();

        public int Count => All.Count();
        public IEnumerator GetEnumerator() => All.ToList().GetEnumerator();

        // シートの Names では「シート名!名前」のほか名前だけでも探し、なければブック単位の名前を探す。
        public Name Item(object Index = null, object IndexLocal = null, object RefersTo = null)
        {
            // Index must be a string here; Excel also accepts a number, which throws an
            // InvalidCastException in this stub.
            string n = (string)Index;
            Name found = All.FirstOrDefault(x => string.Equals(x.Name, n, StringComparison.OrdinalIgnoreCase))
                ?? (sheet == null ? null : All.Cast<DefinedName>().FirstOrDefault(x => string.Equals(x.dn.Name, n, StringComparison.OrdinalIgnoreCase))
                                           ?? book.Names.All.FirstOrDefault(x => string.Equals(x.Name, n, StringComparison.OrdinalIgnoreCase)));
            if (found == null) throw new COMException("名前 '" + n + "' がありません。");
            return found;
        }
    }

    // Name.Name があるため Name はインターフェイス (実体は DefinedName)
    public interface Name
    {
        string Name { get; }
        Range RefersToRange { get; }
    }

    public class DefinedName : Name
    {
        internal readonly IXLDefinedName dn;
        readonly Workbook book;
        readonly Worksheet scope;
        internal DefinedName(Workbook book, IXLDefinedName dn, Worksheet scope) { this.book = book; this.dn = dn; this.scope = scope; }

        public string Name => scope == null ? dn.Name : Worksheet.Quote(scope.Name) + "!" + dn.Name;
        public Range RefersToRange
        {
            get
            {
                var r = dn.Ranges.FirstOrDefault();
                return r == null ? null : new Range(book.Wrap(r.Worksheet), r.RangeAddress.FirstAddress.RowNumber, r.RangeAddress.FirstAddress.ColumnNumber,
                                                    r.RangeAddress.LastAddress.RowNumber, r.RangeAddress.LastAddress.ColumnNumber);
            }
        }
    }
}
