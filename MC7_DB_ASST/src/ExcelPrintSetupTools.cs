/*
 * Exports a worksheet's page setup as one CSV row, and writes header, footer and first-page
 * settings from a CSV back onto sheets. GetCsvTitleLst and GetCsvDataLst build a title row and a
 * data row whose columns line up by position. ReadCsv must run before SetPageSetup, because it
 * fills titles and pageSetupLst. SetPageSetup, IsMatch and GetSetVal use those two fields to find
 * each column by its title. Margins, paper size, first page number and centering are exported but
 * are not written back.
 */
using Microsoft.Office.Interop.Excel;
using BELTETO.MelleLio.DB;
using System;
using System.Collections.Generic;

namespace MC7_DB_ASST
{
    class ExcelPrintSetupTools
    {
        /// <summary>
        /// Column names shared by the exported title row and the lookup in GetSetVal; renaming a
        /// value stops CSVs written with the old name from being matched.
        /// </summary>
        public const string NM_TIMESTAMP = "TimeStamp";
        public const string NM_EXCELNAME = "ExcelName";
        public const string NM_SHEETNAME = "SheetName";
        public const string NM_FIRSTPAGENUMBER = "FirstPageNumber";
        public const string NM_PAPERSIZE = "PaperSize";
        public const string NM_CENTERHORIZONTALLY = "CenterHorizontally";
        public const string NM_CENTERVERTICALLY = "CenterVertically";
        public const string NM_LEFTHEADER = "LeftHeader";
        public const string NM_CENTERHEADER = "CenterHeader";
        public const string NM_RIGHTHEADER = "RightHeader";
        public const string NM_LEFTFOOTER = "LeftFooter";
        public const string NM_CENTERFOOTER = "CenterFooter";
        public const string NM_RIGHTFOOTER = "RightFooter";
        public const string NM_TOPMARGIN = "TopMargin";
        public const string NM_HEADERMARGIN = "HeaderMargin";
        public const string NM_BOTTOMMARGIN = "BottomMargin";
        public const string NM_FOOTERMARGIN = "FooterMargin";
        public const string NM_LEFTMARGIN = "LeftMargin";
        public const string NM_RIGHTMARGIN = "RightMargin";
        public const string NM_DIFFERENTFIRSTPAGEHEADERFOOTER = "DifferentFirstPageHeaderFooter";

        /// <summary>
        /// Title row of the last CSV read, which GetSetVal uses to turn a column name into an
        /// index; it is null before ReadCsv runs and after reading an empty CSV.
        /// </summary>
        public string[] titles;
        /// <summary>
        /// Data rows of the last CSV read, without the title row; SetPageSetup walks them in file
        /// order.
        /// </summary>
        public List<string[]> pageSetupLst;

        public List<string> GetCsvTitleLst()
        {
            // The order here must match the order in which GetCsvDataLst adds values, since
            // together they form the title and data rows of one CSV.
            return new List<string>() { NM_TIMESTAMP
,NM_EXCELNAME
,NM_SHEETNAME
,NM_FIRSTPAGENUMBER
,NM_PAPERSIZE
,NM_CENTERHORIZONTALLY
,NM_CENTERVERTICALLY
,NM_LEFTHEADER
,NM_CENTERHEADER
,NM_RIGHTHEADER
,NM_LEFTFOOTER
,NM_CENTERFOOTER
,NM_RIGHTFOOTER
,NM_TOPMARGIN
,NM_HEADERMARGIN
,NM_BOTTOMMARGIN
,NM_FOOTERMARGIN
,NM_LEFTMARGIN
,NM_RIGHTMARGIN
,NM_DIFFERENTFIRSTPAGEHEADERFOOTER
            };
        }

        /// <summary>
        /// Builds one data row with the timestamp, workbook name and sheet name, then the page
        /// setup values in GetCsvTitleLst order. Numbers and booleans go through ToString, so they
        /// use the current culture's formatting.
        /// </summary>
        public List<string> GetCsvDataLst(Worksheet xlSheet)
        {
            var ps = xlSheet.PageSetup;
            List<string> lst = new List<string>();
            // A worksheet's Parent is expected to be its workbook; if the cast gives null, wb.Name
            // throws.
            var wb = xlSheet.Parent as Workbook;
            DateTime now = DateTime.Now;
            // Local time to the minute; in .NET format strings the "/" is replaced by the
            // culture's date separator.
            string str = now.ToString("yyyy/MM/dd HH:mm");
            lst.Add(str);
            lst.Add(wb.Name);
            lst.Add(xlSheet.Name);

            lst.Add(ps.FirstPageNumber.ToString());
            lst.Add(ps.PaperSize.ToString());
            lst.Add(ps.CenterHorizontally.ToString());
            lst.Add(ps.CenterVertically.ToString());
            lst.Add(ps.LeftHeader);
            lst.Add(ps.CenterHeader);
            lst.Add(ps.RightHeader);
            lst.Add(ps.LeftFooter);
            lst.Add(ps.CenterFooter);
            lst.Add(ps.RightFooter);
            lst.Add(ps.TopMargin.ToString());
            lst.Add(ps.HeaderMargin.ToString());
            lst.Add(ps.BottomMargin.ToString());
            lst.Add(ps.FooterMargin.ToString());
            lst.Add(ps.LeftMargin.ToString());
            lst.Add(ps.RightMargin.ToString());
            lst.Add(ps.DifferentFirstPageHeaderFooter.ToString());

            return lst;
        }

        /// <summary>
        /// Parses the whole file, treats the first row as titles and keeps the remaining rows as
        /// data; an empty parse leaves titles null and pageSetupLst an empty list.
        /// </summary>
        public void ReadCsv(string csvFNm)
        {
            var rs = StringTools.ParseCsv(StringTools.ReadAllText(csvFNm), ',');
            // Clears the previous read so an empty file does not leave old titles in place.
            titles = null;
            pageSetupLst = null;
            if(rs.Count > 0)
            {
                titles = rs[0];
                // Drops the title row so that pageSetupLst holds only data rows; pageSetupLst is
                // the same list object the parser returned.
                rs.RemoveRange(0, 1);
            }
            pageSetupLst = rs;
        }

        /// <summary>
        /// Applies only the first CSV row whose SheetName matches this sheet, then stops. A
        /// property is written only when the row has a value that differs from the current one. A
        /// missing column or a short row gives null and leaves the property unchanged, while an
        /// empty string does clear a header or footer text.
        /// </summary>
        public void SetPageSetup(Worksheet xlSheet)
        {
            PageSetup ps = xlSheet.PageSetup;
            string b = null;
            foreach(var lst in pageSetupLst)
            {
                //シート名チェック
                if (IsMatch(xlSheet.Name, lst))
                {
                    //Left Header
                    b = GetSetVal(NM_LEFTHEADER, lst);
                    if (b != null && ps.LeftHeader != b)
                    {
                        ps.LeftHeader = b;
                    }

                    //Center Header
                    b = GetSetVal(NM_CENTERHEADER, lst);
                    if (b != null && ps.CenterHeader != b)
                    {
                        ps.CenterHeader = b;
                    }

                    //Right Header
                    b = GetSetVal(NM_RIGHTHEADER, lst);
                    if (b != null && ps.RightHeader != b)
                    {
                        ps.RightHeader = b;
                    }

                    //Left Footer
                    b = GetSetVal(NM_LEFTFOOTER, lst);
                    if (b != null && ps.LeftFooter != b)
                    {
                        ps.LeftFooter = b;
                    }

                    //Center Footer
                    b = GetSetVal(NM_CENTERFOOTER, lst);
                    if (b != null && ps.CenterFooter != b)
                    {
                        ps.CenterFooter = b;
                    }

                    //Right Footer
                    b = GetSetVal(NM_RIGHTFOOTER, lst);
                    if (b != null && ps.RightFooter != b)
                    {
                        ps.RightFooter = b;
                    }

                    //Different First Page
                    b = GetSetVal(NM_DIFFERENTFIRSTPAGEHEADERFOOTER, lst);
                    // Uses IsNullOrEmpty rather than a null check, so an empty cell leaves the
                    // flag untouched instead of being converted.
                    if (!string.IsNullOrEmpty(b) && ps.DifferentFirstPageHeaderFooter != StringTools.ConvertBool(b))
                    {
                        ps.DifferentFirstPageHeaderFooter = StringTools.ConvertBool(b);
                    }
                    // Stopping at the first match means row order decides priority, so a "*" row
                    // placed above an exact sheet name wins.
                    break;

                }
            }
        }

        /// <summary>
        /// A row matches when its SheetName equals the sheet name ignoring case, or is exactly "*".
        /// A row with no SheetName value gives null here and never matches.
        /// </summary>
        private bool IsMatch(string sheetname, string[] pageSetupCsv)
        {
            string shtNameVal = GetSetVal(NM_SHEETNAME, pageSetupCsv);
            if (string.Equals( sheetname, shtNameVal , StringComparison.OrdinalIgnoreCase) || shtNameVal == "*")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Looks the title up by exact, case-sensitive match and returns that cell. It returns null
        /// when the title is absent or the row is too short; for example, LeftHeader at index 7
        /// with a 5-cell row gives null.
        /// </summary>
        private string GetSetVal(string name, string[] pageSetupCsv)
        {
            var ix = Array.IndexOf(titles, name);
            if(ix >= 0 && pageSetupCsv.Length > ix)
            {
                return pageSetupCsv[ix];
            }
            return null;
        }
    }
}
