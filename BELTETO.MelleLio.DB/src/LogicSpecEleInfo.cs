/*
 * Adds the linkage columns to the element fields inherited from PanelSpecEleInfo. IsEleRow and
 * Parse read a matrix row using the column numbers held in a LogicSpecEleConfig, so the same code
 * can serve different column layouts.
 */
namespace BELTETO.MelleLio.DB
{
    /// <summary>
    /// ロジック仕様書のエレメント情報。名称・ラベル・データタイプ・行番号は画面項目定義のエレメントと共通。
    /// </summary>
    public class LogicSpecEleInfo : PanelSpecEleInfo
    {
        /// <summary>
        /// 【連動】動かす側（「-」は無し）
        /// </summary>
        public string up { get; set; }
        /// <summary>
        /// 【連動】動かされる側（「-」は無し）
        /// </summary>
        public string down { get; set; }

        /// <summary>
        /// 記号が空で、エレメント名がある行
        /// </summary>
        public static bool IsEleRow(LogicSpecEleConfig conf, object[,] matrix, int r)
        {
            // A row counts only past row 1, with no symbol and a non-empty name, which keeps block
            // rows marked with '*' apart.
            return r > 1
                && string.IsNullOrEmpty(ExcelTools.ToString(matrix[r, conf.LDEFFILE_COL_SYMBOL]))
                && !string.IsNullOrEmpty(ExcelTools.ToString(matrix[r, conf.LDEFFILE_COL_ELENM]));
        }

        public static LogicSpecEleInfo Parse(LogicSpecEleConfig conf, object[,] matrix, int r)
        {
            // rowNo keeps the matrix row so the element can be traced back to its sheet row.
            return new LogicSpecEleInfo
            {
                nm = ExcelTools.ToString(matrix[r, conf.LDEFFILE_COL_ELENM]),
                lbl = ExcelTools.ToString(matrix[r, conf.LDEFFILE_COL_LBL]),
                dTyp = ExcelTools.ToString(matrix[r, conf.LDEFFILE_COL_DTYPE]),
                up = ExcelTools.ToString(matrix[r, conf.LDEFFILE_COL_UP]),
                down = ExcelTools.ToString(matrix[r, conf.LDEFFILE_COL_DOWN]),
                rowNo = r
            };
        }
    }
}
