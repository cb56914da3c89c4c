/*
 * Helpers for driving Excel through COM interop. They find or open workbooks and sheets, save and
 * close books, read range values as 1-based object matrices, edit list validations, and convert
 * between column numbers and column letters. GetWorkBook reuses a workbook Excel already has open
 * before opening the file again. Save and the two-argument Close change Application.DisplayAlerts
 * and put it back afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;

namespace BELTETO.MelleLio.DB
{
    public class ExcelTools
    {
        //-----------------------------------------------------
        // ブック取得 
        //----------------------------------------------------
        public static Microsoft.Office.Interop.Excel.Workbook GetOpenedWorkBook( Microsoft.Office.Interop.Excel.Application xlApp, string fileFullNm, bool readonlyOkFlg)
        {
            // Matches on the full path, ignoring case. A book that is open read-only counts only
            // when readonlyOkFlg is set; otherwise the scan goes on and returns null if nothing
            // fits.
            foreach (Workbook wb in xlApp.Workbooks)
            {

                if (string.Equals(wb.FullName, fileFullNm, StringComparison.OrdinalIgnoreCase))
                {
                    if (readonlyOkFlg || !wb.ReadOnly)
                    {
                        return wb;
                    }
                }
            }
            return null;
        }

        public static Microsoft.Office.Interop.Excel.Workbook OpenWorkBook( Microsoft.Office.Interop.Excel.Application xlApp, string fileFullNm, bool visable, bool readonlyFlg)
        {
            Microsoft.Office.Interop.Excel.Workbook wkbk;

            // Alertが出た場合は、自動オープンで良い。
            try
            {
                // The third argument is ReadOnly, and the eleventh is Notify, which is asked for
                // only on writable opens.
                wkbk = xlApp.Workbooks.Open(fileFullNm, Type.Missing, readonlyFlg, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, !readonlyFlg,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            }
            catch (Exception)
            {
                // When the first open throws, alerts are turned off and the open is retried
                // without Notify. DisplayAlerts is left off after this call, and an exception from
                // the retry reaches the caller.
                xlApp.DisplayAlerts = false;// 確認メッセージ非表示
                wkbk = xlApp.Workbooks.Open(fileFullNm, Type.Missing, readonlyFlg, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            }

            if (!visable)
            {
                // Hides only the book's first window. The workbook itself stays open.
                wkbk.Windows[1].Visible = false;
            }
            return wkbk;
        }

        public static Microsoft.Office.Interop.Excel.Workbook GetWorkBook(Microsoft.Office.Interop.Excel.Application xlApp, string fileFullNm, bool visable = true, bool readonlyFlg = false)
        {
            // readonlyFlg doubles as readonlyOkFlg. A read-only request accepts a copy already
            // open read-only, while a writable request skips such copies and opens the file again.
            Microsoft.Office.Interop.Excel.Workbook wkbk = GetOpenedWorkBook(xlApp, fileFullNm, readonlyFlg);

            if (wkbk != null)
            {
                return wkbk;
            }

            return OpenWorkBook(xlApp, fileFullNm, visable, readonlyFlg);
        }
        
        public static Microsoft.Office.Interop.Excel.Worksheet GetWorkSheet(Microsoft.Office.Interop.Excel.Workbook xlBook, string name)
        {
            int i = 0;  //カウンタ
            // Sheet names are matched ignoring case, and null comes back when none matches.
            foreach (Microsoft.Office.Interop.Excel.Worksheet wkSheet in xlBook.Worksheets)
            {
                if (string.Equals(wkSheet.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return wkSheet;
                }
                i++;
            }
            return null;
        }

        public static void Save(Microsoft.Office.Interop.Excel.Workbook xlBook)
        {
            bool dialgFlag = xlBook.Application.DisplayAlerts;

            // Window 1 is made visible and alerts are turned on so that any save prompt can be
            // seen. Only DisplayAlerts is restored afterwards.
            xlBook.Windows[1].Visible = true;
            xlBook.Application.DisplayAlerts = true;

            xlBook.Save();
            xlBook.Application.DisplayAlerts = dialgFlag;
        }

        public static void Close(Microsoft.Office.Interop.Excel.Application xlApp, Microsoft.Office.Interop.Excel.Workbook xlBook)
        {
            bool dialgFlag = xlApp.DisplayAlerts;
            xlApp.DisplayAlerts = false;   // close dilog を表示しない。
            // Passing false closes the book without saving, and the alerts switched off above keep
            // Excel from asking about unsaved changes. ReleaseComObject then drops this process's
            // reference to the COM object.
            xlBook.Close(false, Type.Missing, Type.Missing);
            if (Marshal.IsComObject(xlBook)) Marshal.ReleaseComObject(xlBook);  // gc行っているが、このコードも必要!
            xlApp.DisplayAlerts = dialgFlag;
        }

        /// <summary>
        /// ブックを閉じる
        /// </summary>
        public static void Close(Microsoft.Office.Interop.Excel.Workbook xlBook)
        {
            // Closes without saving and with no DisplayAlerts handling, so Excel's current alert
            // setting decides whether prompts appear.
            xlBook.Close(false, Type.Missing, Type.Missing);
            if (Marshal.IsComObject(xlBook)) Marshal.ReleaseComObject(xlBook);  // gc行っているが、このコードも必要!

        }

        public static bool IsNumber(object value)
        {
            // True only for boxed numeric primitives. A string such as "12" is not counted as a
            // number.
            return value is sbyte
                   || value is byte
                   || value is short
                   || value is ushort
                   || value is int
                   || value is uint
                   || value is long
                   || value is ulong
                   || value is float
                   || value is double
                   || value is decimal;
        }

        public static string ToString(object o)
        {
            if (o == null)
            {
                return null;
            }
            return o.ToString();
        } 

        //
        // validationの追加
        //
        public static string AddValidationList(Microsoft.Office.Interop.Excel.Workbook xbook, Microsoft.Office.Interop.Excel.Range rgn, string option)
        {
            // Formula1 holds either a reference such as "=Sheet!$A$1:$A$3" or a literal
            // comma-separated list. The original text is what this method returns.
            string list1 = rgn.Validation.Formula1;

            List<string> lstOpt = new List<string>();

            if (list1.StartsWith("="))
            {
                // The sheet name is the text between "=" and "!", with outer quotes trimmed and
                // doubled quotes reduced to one. For example, "='My Sheet'!$A$1:$A$3" gives the
                // sheet "My Sheet" and the range "$A$1:$A$3".
                string sheet = list1.Substring(1, list1.IndexOf("!") - 1).Trim('\'').Replace("''", "'");

                Microsoft.Office.Interop.Excel.Range refRgn = xbook.Worksheets[sheet].Range[list1.Substring(list1.IndexOf("!") + 1)];
                object[,] values = GetMatrix(refRgn);
                if (values == null)
                {
                    // A single-cell range has a scalar Value, so it is wrapped in a 1×1 array
                    // indexed from 1, matching what Excel returns for larger ranges.
                    values = (object[,])Array.CreateInstance(typeof(object), new int[] { 1, 1 }, new int[] { 1, 1 });
                    values[1, 1] = refRgn.Value;
                }

                // Only the first column of the referenced range becomes list options.
                for (int i = 1; i <= values.GetLength(0); i++)
                {
                    var a1 = ToString(values[i, 1]);
                    lstOpt.Add(a1);
                }
            }
            else
            {
                lstOpt.AddRange(list1.Split(','));
            }

            // When the option is missing, it is put first and the validation is rebuilt as a
            // literal list. A list that came from a range reference is therefore replaced by its
            // values.
            if (!lstOpt.Contains(option))
            {
                lstOpt.Insert(0, option);
                rgn.Validation.Delete();
                rgn.Validation.Add(XlDVType.xlValidateList, Type.Missing, Type.Missing, string.Join(",", lstOpt), Type.Missing);
            }
            return list1;
        }

        //
        // Range を得る
        //
        public static Microsoft.Office.Interop.Excel.Range GetRange(Microsoft.Office.Interop.Excel.Worksheet wk, int fromRow, int toRow, int fromColumn, int toColumn)
        {
            return wk.Range[wk.Cells[fromRow, fromColumn], wk.Cells[toRow, toColumn]];
        }

        public static object[,] GetMatrix(Microsoft.Office.Interop.Excel.Range srcRgn)
        {
            // Excel returns a 1-based object[,] only for multi-cell ranges. A single cell gives a
            // scalar, so the result is null.
            return srcRgn.Value as object[,];
        }
        
        /// <summary>
        /// 表示されているカラムを対象にした値の取り方
        /// </summary>
        /// <param name="srcRgn"></param>
        /// <returns></returns>
        public static object[,] GetMatrixVisible(Microsoft.Office.Interop.Excel.Range srcRgn)
        {
            object[,] wrkArr = null;

            Microsoft.Office.Interop.Excel.Range rgn = srcRgn;
            // Only multi-cell ranges are reduced to their visible cells.
            if (srcRgn.Count > 1)
            {
                rgn = (Microsoft.Office.Interop.Excel.Range)srcRgn.SpecialCells(Microsoft.Office.Interop.Excel.XlCellType.xlCellTypeVisible, Type.Missing);
            }
            if (rgn.Count == 1)
            {
                int[] ids = new int[] { 1, 1 };
                int[] lBnds = new int[] { 1, 1 };
                wrkArr = (object[,])Array.CreateInstance(typeof(object), lBnds, ids);
                // A single cell yields its displayed Text, not its Value as GetMatrix uses.
                wrkArr[1, 1] = rgn.Text;
            }
            else if (rgn.Areas.Count == 1)// 指定、範囲内でないものが選択されている場合
            {
                // When the visible cells form more than one area, no branch runs and the method
                // returns null.
                wrkArr = rgn.Value as object[,]; // 無条件に = (object[,])wkRange.Value とすると error
            }
            return wrkArr;
        }

        public static bool checkRange(object[,] matrix, int row, int col, GCG_Dock oDock = null)
        {
            int i = matrix.GetLength(0);
            int j = matrix.GetLength(1);
            // GetLength gives counts, so comparing them with row and col assumes the matrix is
            // indexed from 1, as Excel ranges are. If oDock is given with a non-zero lineTo, rows
            // beyond lineTo are treated as out of range.
            if (row <= i && col <= j)
            {
                if (oDock == null || oDock.lineTo == 0 || oDock.lineTo >= row)
                {
                    return true;
                }
            }
            return false;

        }

        public static object GetValue(object[,] matrix,  int row, int col)
        {
            // No oDock is passed, so only the matrix size limits the lookup.
            if (checkRange(matrix, row, col))
            {
                return matrix[row, col];
            }
            return null;
        }

        public static string ToAlphabet(int index)
        {
            string value = string.Empty;
            if (index < 1) return value;
            // Column numbers are 1-based. Example for 28: index becomes 27, and 27 % 26 = 1 gives
            // "B". Then i = 27/26 − 1 = 0, which gives "A", and the next i is −1, so the result is
            // "AB". Numbers below 1 give an empty string.
            index--;

            int i;
            do
            {
                value = Convert.ToChar(index % 26 + 65).ToString() + value;
                i = (index / 26) - 1;
                index = i;
            } while (i != -1);
            return value;
        }

        static public int ToAlphabetIndex(string alphabet)
        {

            if (string.IsNullOrEmpty(alphabet)) return -1;

            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"^[A-Z]+$");
            // Only uppercase letters are accepted; lowercase input returns −1. Example for "AB": B
            // is 2 × 26⁰ and A is 1 × 26¹, totalling 28.
            if (regex.IsMatch(alphabet))
            {
                int rslt = 0;
                for (int i = 0; i < alphabet.Length; i++)
                {
                    int num = Convert.ToChar(alphabet[alphabet.Length - i - 1]) - 64;
                    rslt = rslt + (int)((num) * Math.Pow(26d, (double)(i)));
                }
                return rslt;
            }
            return -1;
        }
    }
}
