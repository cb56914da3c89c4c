/*
 * Holds one logic specification sheet: the logic and operation ids and names, target names, and
 * blocks of elements, plus the column numbers of the definition file. It supports lookups by block
 * and element name, batch detection, and shifting element row numbers after a line is inserted.
 */
using System;
using System.Collections.Generic;
using CC = System.Convert;

namespace BELTETO.MelleLio.DB
{
    public class LogicSpecSheetInfo
    {
        public const int LDEFFILE_COL_SYMBOL = 1;
        public const int LDEFFILE_COL_LOGIC = 8;
        public const int LDEFFILE_COL_OPE = 10;
        public const int LDEFFILE_COL_PARENT = 14;

        public string logicID { get; set; }
        public string logicCls { get; set; }
        public string logicNm { get; set; }
        public string opeID { get; set; }
        public string opeNm{ get; set; }
        public string opeBody { get; set; }
        public List<string> lstO { get; set; }
        public List<string> lstTargetName { get; set; }
        public List<LogicSpecBlkInfo> lstBlk { get; set; }
        public int maxColNum { get; set; }
        /// <summary>
        /// True when the 5th or 6th character of logicID is "B": "ABCDB1" has B at index 4. logicID
        /// needs at least 6 characters, or Substring throws.
        /// </summary>
        public bool isBatch()
        {
            if (logicID.Substring(4, 1) == "B" || logicID.Substring(5, 1) == "B") return true;
            return false;
        }
        /// <summary>
        /// 指定Lineからに挿入された場合にOffsetを設定する
        /// </summary>
        /// <param name="rownum"></param>
        public void SetOffset(int rownum)
        {
            foreach (LogicSpecBlkInfo i in lstBlk)
            {
                foreach (LogicSpecEleInfo j in i.lstEle)
                {
                    // With rownum 10, an element on row 10 gets inserted_rownum raised by one, and
                    // one on row 12 gets rowNo_Offset raised by one. Rows above 10 are not
                    // touched.
                    if (j.rowNo2 == rownum) j.inserted_rownum++;
                    else if (j.rowNo2 > rownum) j.rowNo_Offset++;
                }
            }
        }
        /// <summary>
        /// 新規
        /// </summary>
        public LogicSpecSheetInfo()
        {
            // The lists start empty so that SetOffset and the name lookups can run before any
            // block is added.
            lstBlk = new List<LogicSpecBlkInfo>();
            lstO = new List<string>();
            lstTargetName = new List<string>();
        }
        /// <summary>
        /// 名称からブロックを検索
        /// </summary>
        public static LogicSpecBlkInfo GetBlkInfoByName(LogicSpecSheetInfo lInfo, string name)
        {
            // Case-insensitive; returns the first matching block, or null.
            foreach (LogicSpecBlkInfo blk in lInfo.lstBlk)
            {
                if (string.Equals(blk.nm, name, StringComparison.OrdinalIgnoreCase))
                {
                    return blk;
                }
            }
            return null;
        }
        /// <summary>
        /// 名称からEleを検索
        /// </summary>
        public static LogicSpecEleInfo GetEleInfoByName(LogicSpecSheetInfo pInfo, string blkNm, string eleNm)
        {
            // Returns null when either the block or the element is not found.
            LogicSpecBlkInfo b = GetBlkInfoByName(pInfo, blkNm);
            LogicSpecEleInfo e = null;
            if (b != null) e = LogicSpecBlkInfo.GetEleInfoByName(b, eleNm);
            return e;
        }
        public static bool IsMetaRow(object[,] matrix, int r)
        {
            // Row index 1 is never a meta row. Later rows are meta rows when their cell at column
            // index 1 is the string "#".
            if (r > 1 && matrix[r, 1] as string == "#") return true;
            return false;
        }
        public void Parse(object[,] matrix, int r)
        {
        }
    }
}
