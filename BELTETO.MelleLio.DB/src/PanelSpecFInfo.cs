/*
 * Models one sheet of a panel item definition file: its id, its blocks, and the mode and operation
 * lists read from its mode row. Parse reads that row and writes the operation column range into
 * the shared PanelSpecEleConfig that element parsing later reads, so it must run first. Once the
 * blocks are filled, UpdateSup links elements to their blocks, runs the per-block passes and
 * builds each block's display list. Static helpers test and convert module ids, whose character at
 * index 4 or 5 marks a panel ("P") or a logic ("L") id.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

using System.Web.UI;

namespace BELTETO.MelleLio.DB
{
    /// <summary>
    /// 画面項目定義ファイルクラス。
    /// </summary>
    public class PanelSpecFInfo
    {
        /// <summary>
        /// 画面項目定義ファイル
        /// </summary>
        [JsonIgnore]
        public PanelSpecEleConfig conf;
        /// <summary>
        /// パネル項目定義ファイルのMD5値
        /// </summary>
        public string md5 { get; set; }

        /// <summary>
        /// パネル項目定義ファイルのシート名
        /// </summary>
        public string sheetNm { get; set; }

        /// <summary>
        /// パネル項目定義ファイルのシートに対応したモジュールID
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// パネル項目定義ファイルのシートに対応したクラス
        /// </summary>
        public string cls { get; set; }

        /// <summary>
        /// パネル項目定義ファイルのシートに対応したモジュール名
        /// </summary>
        public string nm { get; set; }

        /// <summary>
        /// パネル項目定義のブロック情報(エレメントの集合)
        /// </summary>
        public List<PanelSpecBlkInfo> lstBlk { get; set; }

        /// <summary>
        /// パネル項目定義のモードリスト
        /// </summary>
        public List<string> lstMode { get; set; }

        /// <summary>
        /// パネル項目定義の操作リスト
        /// </summary>
        public List<string> lstOpe { get; set; }

        /// <summary>
        /// Set by Parse to three columns past the last named operation column. For example, a last
        /// operation at column 24 gives 27.
        /// </summary>
        [JsonIgnore]
        public int maxColNum { get; set; }

        /// <summary>
        /// 画面項目定義ファイルクラス(PanelSpecFInfo)インスタンスの構築。
        /// </summary>
        public PanelSpecFInfo()
        {
            // Only lstBlk is created here; lstMode and lstOpe stay null until Parse runs.
            lstBlk = new List<PanelSpecBlkInfo>();
        }

        /// <summary> 
        /// 表示位置調整の為、行番号変更する
        /// </summary>
        public void SetOffset(int rownum)
        {
            // Records one row inserted at rownum, which is compared against the shifted rowNo2.
            // For example, with elements at rowNo2 10 and 12, SetOffset(10) gives the first an
            // inserted_rownum of 1 and moves the second to 13. Every block's lstEle must be
            // non-null.
            foreach (var oBlk in this.lstBlk)
            {
                foreach (var oEle in oBlk.lstEle)
                {
                    //inserted_rownumが参照される。
                    if (oEle.rowNo2 == rownum)
                    {
                        oEle.inserted_rownum = oEle.inserted_rownum + 1;
                    }
                    //rowNo_Offsetが参照される。
                    else if (oEle.rowNo2 > rownum)
                    {
                        oEle.rowNo_Offset = oEle.rowNo_Offset + 1;
                    }
                }
            }
        }

        /// <summary>
        /// PanelSpecFInfo情報を更新する。
        /// </summary>
        /// <param name="oPanelSpecInfo">画面項目定義ファイル</param>
        public static void UpdateSup(PanelSpecFInfo oPanelSpecInfo)
        {
            // ブロック内の全Eleのブロック参照をセットする
            foreach (PanelSpecBlkInfo oBlkInfo in oPanelSpecInfo.lstBlk)
            {
                // Back references are set first so every element knows its block before the later
                // passes run.
                foreach (PanelSpecEleInfo oEle in oBlkInfo.lstEle)
                {
                    oEle.blkInfo = oBlkInfo;
                }
            }

            // ブロック毎の情報更新
            foreach (PanelSpecBlkInfo oBlkInfo in oPanelSpecInfo.lstBlk)
            {
                // Reference levels are computed before grouping, one block at a time; neither pass
                // looks outside its own block.
                PanelSpecBlkInfo.UpdateRefLevel(oBlkInfo);
                PanelSpecBlkInfo.UpdateGrpInfo(oBlkInfo);
            }

            // 表示ブロック毎に表示Eleを更新
            foreach (PanelSpecBlkInfo oDspBlkInfo in oPanelSpecInfo.lstBlk)
            {
                // The list is rebuilt from scratch on each call. Blocks are walked in lstBlk
                // order, so elements from an earlier block can come before this block's own
                // elements.
                oDspBlkInfo.lstDispEle = new List<PanelSpecEleInfo>();
                foreach (PanelSpecBlkInfo oBlkInfo in oPanelSpecInfo.lstBlk)
                {
                    if (oDspBlkInfo == oBlkInfo)
                    {
                        foreach (PanelSpecEleInfo oEle in oBlkInfo.lstEle)
                        {
                            // Own elements with a null name or no "@" are shown here.
                            if (oEle.nm == null || oEle.nm.IndexOf("@") == -1)
                            {
                                oDspBlkInfo.lstDispEle.Add(oEle);
                            }
                        }
                    }
                    else
                    {
                        foreach (PanelSpecEleInfo oEle in oBlkInfo.lstEle)
                        {
                            // An element from another block is pulled in when its name ends with
                            // "@" and this block's name, ignoring case. For example, "amt@Cnd"
                            // from any other block is shown in block "Cnd".
                            if (oEle.nm != null && oEle.nm.EndsWith("@" + oDspBlkInfo.nm, StringComparison.OrdinalIgnoreCase))
                            {
                                oDspBlkInfo.lstDispEle.Add(oEle);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ブロック情報を取得する。
        /// </summary>
        /// <param name="pInfo">画面項目定義ファイル</param>
        /// <param name="name">ブロック名称</param>
        public static PanelSpecBlkInfo GetBlkInfoByName(PanelSpecFInfo pInfo, string name)
        {
            return ModelPanel.getBlkInfo(pInfo, name);
        }

        /// <summary>
        /// エレメント情報を取得する
        /// </summary>
        /// <param name="pInfo">画面項目定義ファイル</param>
        /// <param name="blkNm">ブロック名称</param>
        /// <param name="eleNm">エレメント名称</param>
        public static PanelSpecEleInfo GetEleInfoByName(PanelSpecFInfo pInfo, string blkNm, string eleNm)
        {
            // Returns null when either the block or the element inside it is not found.
            PanelSpecBlkInfo pBlkInfo = GetBlkInfoByName(pInfo, blkNm);
            PanelSpecEleInfo ret = null;
            if (pBlkInfo != null)
            {
                ret = PanelSpecBlkInfo.GetEleInfoByName(pBlkInfo, eleNm);
            }
            return ret;
        }
        /// <summary>
        /// パネル情報か判断する。
        /// </summary>
        /// <param name="moduleId">モジュールID</param>
        public static bool isPanelID(string moduleId)
        {
            // Only ids of length 8 or 9 are tested, and a "P" at index 4 or index 5 (ignoring
            // case) is enough. For example, "ABCDP123" gives true. A null id throws.
            if (moduleId.Length == 8 || moduleId.Length == 9)
            {
                if (String.Equals(moduleId.Substring(4, 1), "P", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                if (String.Equals(moduleId.Substring(5, 1), "P", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// パネルID、ロジックIDを判断する
        /// </summary>
        /// <param name="panelModuleID">モジュールID</param>
        public static bool IsLogicId(string panelModuleID)
        {
            // Same test as isPanelID, but for "L".
            if (panelModuleID.Length == 8 || panelModuleID.Length == 9)
            {
                if (String.Equals(panelModuleID.Substring(4, 1), "L", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                if (String.Equals(panelModuleID.Substring(5, 1), "L", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// パネルIDを取得する
        /// </summary>
        /// <param name="panelModuleID">モジュールID</param>
        public static string GetPanelId(string panelModuleID)
        {
            // Index 4 is checked before index 5, and the "L" found there becomes an upper-case
            // "P". For example, "ABCDL123" gives "ABCDP123". Ids of another length, or with no "L"
            // at either index, give null.
            string panelId = null;
            if (panelModuleID.Length == 8 || panelModuleID.Length == 9)
            {
                if (String.Equals(panelModuleID.Substring(4, 1), "L", StringComparison.OrdinalIgnoreCase))
                {
                    panelId = panelModuleID.Substring(0, 4) + "P" + panelModuleID.Substring(5);
                }
                else if (String.Equals(panelModuleID.Substring(5, 1), "L", StringComparison.OrdinalIgnoreCase))
                {
                    panelId = panelModuleID.Substring(0, 5) + "P" + panelModuleID.Substring(6);
                }
            }
            return panelId;
        }
        /// <summary>
        /// ロジックIDを取得する
        /// </summary>
        /// <param name="panelModuleID">モジュールID</param>
        public static string GetLogicId(string panelModuleID)
        {
            // This mirrors GetPanelId, turning "P" into "L". GetUpOrDown uses it to build the
            // prefix it strips from operation names.
            string logicId = null;
            if (panelModuleID.Length == 8 || panelModuleID.Length == 9)
            {
                if (String.Equals(panelModuleID.Substring(4, 1), "P", StringComparison.OrdinalIgnoreCase))
                {
                    logicId = panelModuleID.Substring(0, 4) + "L" + panelModuleID.Substring(5);
                }
                else if (String.Equals(panelModuleID.Substring(5, 1), "P", StringComparison.OrdinalIgnoreCase))
                {
                    logicId = panelModuleID.Substring(0, 5) + "L" + panelModuleID.Substring(6);
                }
            }
            return logicId;
        }

        /// <summary>
        /// パネル項目定義ファイルが「モード」の行かどうかを判断する
        /// </summary>
        public static bool IsMetaRow(object[,] matrix, int r)
        {
            // A row counts as a mode row when column 1 is exactly "#" and the row is past row 1. A
            // non-string cell yields null through "as" and gives false instead of throwing.
            if (r > 1 && matrix[r, 1] as string == "#")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// モード・操作文字列を解析する。
        /// </summary>
        public void Parse(PanelSpecEleConfig conf, object[,] matrix, int r)
        {
            // Both lists are replaced on each call, so calling Parse again drops earlier results.
            lstMode = new List<string>();
            lstOpe = new List<string>();
            // The loop runs to GetLength(1) inclusive, which fits a matrix whose column indices
            // start at 1. It also reads row r+1, so the next row must exist.
            for (int c = 2; c <= matrix.GetLength(1); c++)
            {
                string s = matrix[r, c] as string;
                // A column marked "M" (ignoring case) adds the non-empty value in the same column
                // of the next row as a mode.
                if ("M".Equals(s, StringComparison.OrdinalIgnoreCase))
                {
                    string val = matrix[r + 1, c] as string;
                    if (!string.IsNullOrEmpty(val))
                    {
                        lstMode.Add(val);
                    }
                }
                else if ("o".Equals(s, StringComparison.OrdinalIgnoreCase))
                {
                    // For a column marked "o", the operation name is read one row down and one
                    // column to the right. Only named operations move the range: the first sets
                    // OPER_ST, and each one pushes OPER_END to c+1. These values are written into
                    // the shared conf that PanelSpecEleInfo.Parse reads.
                    string val = matrix[r + 1, c + 1] as string;
                    if (!string.IsNullOrEmpty(val))
                    {
                        if (lstOpe.Count == 0)
                        {
                            conf.PDEFFILE_COL_OPER_ST = c;
                        }
                        conf.PDEFFILE_COL_OPER_END = c + 1;
                        lstOpe.Add(val);
                        maxColNum = c + 3;
                    }
                }
            }
        }

    }
}
