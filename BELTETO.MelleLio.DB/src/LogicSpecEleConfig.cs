namespace BELTETO.MelleLio.DB
{
    /// <summary>
    /// ロジック仕様書（操作シート）のエレメント行の列番号
    /// </summary>
    public class LogicSpecEleConfig
    {
        /// <summary>
        /// 記号列番号（ブロック行は「*」、エレメント行は空）
        /// </summary>
        public int LDEFFILE_COL_SYMBOL = LogicSpecSheetInfo.LDEFFILE_COL_SYMBOL;
        /// <summary>
        /// エレメント名列番号
        /// </summary>
        public int LDEFFILE_COL_ELENM = 4;
        /// <summary>
        /// ラベル（日本語名）列番号
        /// </summary>
        public int LDEFFILE_COL_LBL = 7;
        /// <summary>
        /// データタイプ（Meta）列番号
        /// </summary>
        public int LDEFFILE_COL_DTYPE = 9;
        /// <summary>
        /// 【連動】このエレメントが動かす側の列番号
        /// </summary>
        public int LDEFFILE_COL_UP = 11;
        /// <summary>
        /// 【連動】このエレメントが動かされる側の列番号
        /// </summary>
        public int LDEFFILE_COL_DOWN = 12;
    }
}
