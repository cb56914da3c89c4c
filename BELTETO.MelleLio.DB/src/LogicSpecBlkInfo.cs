/*
 * One block of a logic spec sheet, read from a worksheet value matrix. IsBlkRow picks the rows
 * that start a block, and Parse reads the block's name, data type and parent from fixed columns.
 * lstEle holds the block's elements, which GetEleInfoByName searches by name. The back reference
 * to the sheet is left out of JSON.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELTETO.MelleLio.DB
{
    /// <summary>
    /// ロジック仕様書（操作シート）のブロック情報
    /// </summary>
    public class LogicSpecBlkInfo
    {
        /// <summary>
        /// ブロック名列番号
        /// </summary>
        public const int LDEFFILE_COL_BLOCKNM = 4;
        /// <summary>
        /// データタイプ（L:リスト／R:レコード）列番号
        /// </summary>
        public const int LDEFFILE_COL_BLOCKDTYPE = 9;

        /// <summary>
        /// ロジック仕様書のシート
        /// </summary>
        [JsonIgnore]
        public LogicSpecSheetInfo lInfo { get; set; }

        public string nm { get; set; }
        public string dTyp { get; set; }
        /// <summary>
        /// 親（共有スーパークラス）のロジック
        /// </summary>
        public string super_share_class { get; set; }
        /// <summary>
        /// 連動（動かす側）があるブロックの連番。無い場合は-1
        /// </summary>
        public int upNo { get; set; } = -1;
        /// <summary>
        /// 連動（動かされる側）があるブロックの連番。無い場合は-1
        /// </summary>
        public int downNo { get; set; } = -1;
        public List<LogicSpecEleInfo> lstEle { get; set; }

        /// <summary>
        /// 浅いコピー（lstEle、lInfoは共有）
        /// </summary>
        public LogicSpecBlkInfo Clone()
        {
            // Changing a field on the copy leaves the original alone, but adding elements to the
            // copy's lstEle also changes the original's list.
            return (LogicSpecBlkInfo)this.MemberwiseClone();
        }

        /// <summary>
        /// 記号列が「*」で始まる行
        /// </summary>
        public static bool IsBlkRow(object[,] matrix, int r)
        {
            // Rows 0 and 1 are never block rows. An empty symbol cell becomes "", so it is not
            // taken as a block.
            return r > 1 && (ExcelTools.ToString(matrix[r, LogicSpecSheetInfo.LDEFFILE_COL_SYMBOL]) ?? "").StartsWith("*");
        }

        public static LogicSpecBlkInfo Parse(object[,] matrix, int r)
        {
            // upNo and downNo are not read here and stay -1. lstEle starts as an empty list ready
            // for elements.
            return new LogicSpecBlkInfo
            {
                nm = ExcelTools.ToString(matrix[r, LDEFFILE_COL_BLOCKNM]),
                dTyp = ExcelTools.ToString(matrix[r, LDEFFILE_COL_BLOCKDTYPE]),
                super_share_class = ExcelTools.ToString(matrix[r, LogicSpecSheetInfo.LDEFFILE_COL_PARENT]),
                lstEle = new List<LogicSpecEleInfo>()
            };
        }

        /// <summary>
        /// 名称（大文字小文字無視）からエレメントを検索。無ければnull
        /// </summary>
        public static LogicSpecEleInfo GetEleInfoByName(LogicSpecBlkInfo blkInfo, string name)
        {
            // Returns the first match in list order.
            foreach (LogicSpecEleInfo ele in blkInfo.lstEle)
            {
                if (string.Equals(ele.nm, name, StringComparison.OrdinalIgnoreCase)) return ele;
            }
            return null;
        }
    }
}
