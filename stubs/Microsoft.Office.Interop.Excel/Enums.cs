// Excel 相互運用アセンブリ (Microsoft.Office.Interop.Excel) の代替: コードが使う列挙型と値。
// 値は Excel の定数と同じ。
namespace Microsoft.Office.Interop.Excel
{
    public enum XlMousePointer { xlDefault = -4143, xlWait = 2 }
    public enum XlLineStyle { xlLineStyleNone = -4142 }
    public enum XlBordersIndex
    {
        xlDiagonalDown = 5, xlDiagonalUp = 6, xlEdgeLeft = 7, xlEdgeTop = 8,
        xlEdgeBottom = 9, xlEdgeRight = 10, xlInsideVertical = 11, xlInsideHorizontal = 12
    }
    /// <summary>
    /// Excel also defines xlSheetVeryHidden (2), which this stub leaves out.
    /// </summary>
    public enum XlSheetVisibility { xlSheetVisible = -1, xlSheetHidden = 0 }
    public enum XlRangeValueDataType { xlRangeValueDefault = 10 }
    public enum XlCalculation { xlCalculationAutomatic = -4105, xlCalculationManual = -4135 }
    public enum XlAutoFilterOperator { xlAnd = 1, xlOr = 2 }
    public enum XlCellType { xlCellTypeVisible = 12 }
    public enum XlInsertShiftDirection { xlShiftDown = -4121 }
    public enum XlInsertFormatOrigin { xlFormatFromLeftOrAbove = 0 }
    public enum XlReferenceStyle { xlA1 = 1 }
    public enum Constants { xlAutomatic = -4105 }
    public enum XlDVType { xlValidateList = 3 }
    public enum XlRgbColor { rgbRed = 255 }
    // 用紙サイズ: 値は xlsx の paperSize と同じ番号。
    public enum XlPaperSize { xlPaperLetter = 1, xlPaperLegal = 5, xlPaperA3 = 8, xlPaperA4 = 9, xlPaperA5 = 11, xlPaperB4 = 12, xlPaperB5 = 13 }
}
