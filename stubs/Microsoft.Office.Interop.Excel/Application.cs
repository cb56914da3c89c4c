// Excel 相互運用アセンブリ (Microsoft.Office.Interop.Excel) の代替: Application, Workbooks, Window(s), WorksheetFunction。
// Excel は手元にないため、ブックは ClosedXML でメモリに読み込み、Save/SaveAs で .xlsx に書き戻す。
// 画面更新・カーソル・ステータスバーなどの設定は値を保持するだけで、他には何もしない。
// InputBox とダイアログはキャンセルされたものとして false を返す。
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        internal Range clipboard;       // Copy() でコピーされた範囲 (Insert で貼り付ける)
        internal int bookNo;            // 新規ブックの番号 (Book1, Book2 ...)
        Workbook activeBook;

        public Application() { Workbooks = new Workbooks(this); }

        public Workbooks Workbooks { get; }
        public bool Visible { get; set; }
        public bool DisplayAlerts { get; set; } = true;
        public bool ScreenUpdating { get; set; } = true;
        public bool EnableEvents { get; set; } = true;
        public XlMousePointer Cursor { get; set; } = XlMousePointer.xlDefault;
        public XlCalculation Calculation { get; set; } = XlCalculation.xlCalculationAutomatic;
        public dynamic StatusBar { get; set; } = false;
        // Office のコマンドバー (型は OfficeCore.cs、このアセンブリの Microsoft.Office.Core)。
        public Microsoft.Office.Core.CommandBars CommandBars { get; } = new Microsoft.Office.Core.CommandBars();
        public WorksheetFunction WorksheetFunction { get; } = new WorksheetFunction();

        public Workbook ActiveWorkbook
        {
            get { return activeBook != null && Workbooks.list.Contains(activeBook) ? activeBook : Workbooks.list.LastOrDefault(); }
            internal set { activeBook = value; }
        }
        public dynamic ActiveSheet => ActiveWorkbook?.Active;
        public dynamic Selection => ActiveWorkbook?.Active?.selection;
        public Range ActiveCell
        {
            get
            {
                Range s = Selection;
                return s == null ? null : new Range(s.Sheet, s.R1, s.C1, s.R1, s.C1);
            }
        }

        // ユーザー入力はできないため、キャンセルされたときの値 (false) を返す。
        public dynamic InputBox(string Prompt, object Title = null, object Default = null, object Left = null, object Top = null,
                                object HelpFile = null, object HelpContextID = null, object type = null)
        {
            return false;
        }

        public void Quit()
        {
            // Closes every book without saving and never asks; Excel's Quit asks about unsaved
            // books unless DisplayAlerts is off.
            foreach (var b in Workbooks.list.ToList()) b.Close(false);
        }
    }

    public class Workbooks : IEnumerable
    {
        readonly Application app;
        internal readonly List<Workbook> list = new List<Workbook>();

        internal Workbooks(Application app) { this.app = app; }

        public IEnumerator GetEnumerator() => list.ToList().GetEnumerator();

        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null, object Password = null,
                             object WriteResPassword = null, object IgnoreReadOnlyRecommended = null, object Origin = null, object Delimiter = null,
                             object Editable = null, object Notify = null, object Converter = null, object AddToMru = null, object Local = null,
                             object CorruptLoad = null)
        {
            string path = Path.GetFullPath(Filename);
            var book = list.FirstOrDefault(b => string.Equals(b.FullName, path, StringComparison.OrdinalIgnoreCase));
            if (book == null)
            {
                if (!File.Exists(path)) throw new COMException("'" + Filename + "' が見つかりません。");
                book = new Workbook(app, new ClosedXML.Excel.XLWorkbook(path), path, ReadOnly is bool ro && ro);
                list.Add(book);
            }
            book.Activate();
            return book;
        }

        // Template を指定すると、そのファイルを元にした未保存の新しいブックになる。
        public Workbook Add(object Template = null)
        {
            var xl = Template is string t ? new ClosedXML.Excel.XLWorkbook(Path.GetFullPath(t)) : new ClosedXML.Excel.XLWorkbook();
            if (!xl.Worksheets.Any()) xl.AddWorksheet("Sheet1");
            string name = (Template is string t2 ? Path.GetFileNameWithoutExtension(t2) : "Book") + (++app.bookNo);
            var book = new Workbook(app, xl, null, false, name);
            list.Add(book);
            book.Activate();
            return book;
        }
    }

    // ブックのウィンドウは 1 つだけ
    public class Windows
    {
        readonly Window window;
        internal Windows(Window w) { window = w; }
        /// <summary>
        /// Any index gives the one window here, whereas Excel fails for an index past its open
        /// windows.
        /// </summary>
        public Window this[object Index] => window;
    }

    public class Window
    {
        public bool Visible { get; set; } = true;
    }

    public class WorksheetFunction
    {
        // 全角英数記号 → 半角 (Asc)、半角 → 全角 (Dbcs)
        public string Asc(string Arg1) => new string(Arg1.Select(c => c == '\u3000' ? ' ' : c >= '\uFF01' && c <= '\uFF5E' ? (char)(c - 0xFEE0) : c).ToArray());
        /// <summary>
        /// Only ASCII and the space are widened here, and Asc above narrows only their full-width
        /// forms; Excel's ASC and DBCS also convert katakana between half and full width.
        /// </summary>
        public string Dbcs(string Arg1) => new string(Arg1.Select(c => c == ' ' ? '\u3000' : c >= '!' && c <= '~' ? (char)(c + 0xFEE0) : c).ToArray());
    }
}
