/*
 * Tests for ExcelPrintSetupTools that drive a live Excel instance through interop. Page settings
 * are read from each worksheet into CSV rows, read back with ReadCsv, and applied to the
 * worksheets of another workbook with SetPageSetup. Each test instance gets its own temp folder
 * and Excel application, and Dispose releases both. Workbooks are first built and saved with
 * ClosedXML, and only then opened in Excel. The second test pins down how SetPageSetup picks a row
 * for a sheet and which columns it touches.
 */
using BELTETO.MelleLio.DB;
using ClosedXML.Excel;
using System;
using System.IO;
using System.Text;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace MC7_DB_ASST.Tests.AddIn
{
    // ヘッダー・フッター（onActionBtnGetPageSetup）：ブックの印刷設定を CSV に書き出し、別のブックへ取り込む。
    public class PageSetupTests : IDisposable
    {
        /// <summary>
        /// A GUID-named folder per test instance keeps repeated runs from sharing files; Dispose
        /// deletes it recursively.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "pagesetup_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// xUnit creates a new class instance per test, so each test starts its own Excel process
        /// and quits it in Dispose.
        /// </summary>
        private readonly Excel.Application xlApp = new Excel.Application();

        public PageSetupTests()
        {
            Directory.CreateDirectory(root);
        }

        public void Dispose()
        {
            // Excel is shut down first because the folder being deleted holds the workbooks it
            // opened.
            xlApp.Quit();
            Directory.Delete(root, true);
        }

        private string NewBook(string name, params string[] sheets)
        {
            string path = Path.Combine(root, name);
            using (var wb = new XLWorkbook())
            {
                // Each sheet gets its own name in A1 and is added in argument order, which lets
                // the first test give the target book the reverse sheet order of the source.
                foreach (string s in sheets) wb.AddWorksheet(s).Cell(1, 1).Value = s;
                wb.SaveAs(path);
            }
            return path;
        }

        private string WriteCsv(params string[] lines)
        {
            string csv = Path.Combine(root, Guid.NewGuid().ToString("N") + ".csv");
            // The file is written in Shift_JIS, the same encoding the export step in the first
            // test uses.
            File.WriteAllLines(csv, lines, Encoding.GetEncoding("Shift_JIS"));
            return csv;
        }

        [Fact]
        public void PageSetup_ExportsEverySheetToCsv_AndImportAppliesItToAnotherBook()
        {
            Excel.Workbook src = xlApp.Workbooks.Open(NewBook("src.xlsx", "表紙", "明細"));
            Excel.Worksheet detail = src.Worksheets["明細"];
            // The comma inside the header text checks that a value containing the CSV separator
            // survives the export and import round trip.
            detail.PageSetup.LeftHeader = "社外秘, 第1版";
            detail.PageSetup.RightFooter = "明細";
            detail.PageSetup.DifferentFirstPageHeaderFooter = true;

            // 書き出し：見出し行と、見えるシートごとに1行（値は StringTools.DoubleQuote で囲む）
            var tool = new ExcelPrintSetupTools();
            string csv = Path.Combine(root, "PageSetupExp.csv");
            // The writer appends, but the file name is new inside this test's fresh folder, so it
            // starts empty.
            using (var sw = new StreamWriter(csv, true, Encoding.GetEncoding("Shift_JIS")))
            {
                sw.WriteLine(string.Join(",", StringTools.DoubleQuote(tool.GetCsvTitleLst())));
                foreach (Excel.Worksheet sheet in src.Worksheets)
                {
                    sw.WriteLine(string.Join(",", StringTools.DoubleQuote(tool.GetCsvDataLst(sheet))));
                }
            }
            // The source is closed without saving, because the CSV already holds its settings.
            src.Close(false);

            // The target sheets are in the opposite order (明細, 表紙), so the assertions below fail
            // if rows are applied to sheets by position.
            string dstPath = NewBook("dst.xlsx", "明細", "表紙");
            Excel.Workbook dst = xlApp.Workbooks.Open(dstPath);
            tool.ReadCsv(csv);
            // There are two data rows, one per source sheet, and the title line is not counted.
            // Row 1 belongs to 明細 and carries the source workbook's file name in the NM_EXCELNAME
            // column.
            Assert.Equal(2, tool.pageSetupLst.Count);
            Assert.Equal("src.xlsx", tool.pageSetupLst[1][Array.IndexOf(tool.titles, ExcelPrintSetupTools.NM_EXCELNAME)]);
            foreach (Excel.Worksheet sheet in dst.Worksheets) tool.SetPageSetup(sheet);
            dst.Save();
            dst.Close(false);

            // The workbook is reopened from disk so the checks read the saved values.
            Excel.Workbook back = xlApp.Workbooks.Open(dstPath);
            Excel.PageSetup ps = ((Excel.Worksheet)back.Worksheets["明細"]).PageSetup;
            Assert.Equal("社外秘, 第1版", ps.LeftHeader);
            Assert.Equal("明細", ps.RightFooter);
            Assert.True(ps.DifferentFirstPageHeaderFooter);
            // 表紙 had no header in the source, so its row leaves LeftHeader empty on the target.
            Assert.Equal("", ((Excel.Worksheet)back.Worksheets["表紙"]).PageSetup.LeftHeader);
        }

        [Fact]
        public void SetPageSetup_FirstMatchingRowWins_StarMatchesAnySheet_AbsentColumnsAreSkipped()
        {
            Excel.Workbook wb = xlApp.Workbooks.Open(NewBook("b.xlsx", "S1", "S2"));
            Excel.Worksheet s1 = wb.Worksheets["S1"];
            Excel.Worksheet s2 = wb.Worksheets["S2"];
            s1.PageSetup.CenterFooter = "keep";
            // CenterFooter has no column in the CSV, so "keep" shows that absent columns are left
            // alone. S2's header is set so that clearing it by an empty value can be seen.
            s2.PageSetup.LeftHeader = "clear me";

            // 列の順は見出しで決まる。列のない項目は変えず、空の値はヘッダーを消す
            var tool = new ExcelPrintSetupTools();
            // Trace for S1: the row "H1,s1," matches despite the lowercase name, and its empty
            // flag column leaves the flag false. Trace for S2: the s1 row does not match, and
            // ",*,True" matches through the star, which clears LeftHeader and sets the flag. The
            // later exact row "never,S2,False" is never used because the first match wins.
            tool.ReadCsv(WriteCsv("LeftHeader,SheetName,DifferentFirstPageHeaderFooter",
                                  "H1,s1,",
                                  ",*,True",
                                  "never,S2,False"));
            tool.SetPageSetup(s1);
            tool.SetPageSetup(s2);

            Assert.Equal("H1", s1.PageSetup.LeftHeader);
            Assert.Equal("keep", s1.PageSetup.CenterFooter);
            Assert.False(s1.PageSetup.DifferentFirstPageHeaderFooter);
            Assert.Equal("", s2.PageSetup.LeftHeader);
            Assert.True(s2.PageSetup.DifferentFirstPageHeaderFooter);
        }
    }
}
