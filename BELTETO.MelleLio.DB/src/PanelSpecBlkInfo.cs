/*
 * Models one block of a panel item definition sheet read from a two-dimensional cell matrix, and
 * holds the passes run over that block's elements. IsBlkRow picks out block rows, and Parse turns
 * one into an instance whose element and child-name lists start empty. PanelSpecFInfo.UpdateSup
 * later calls UpdateRefLevel and then UpdateGrpInfo on each block, and fills lstDispEle. Element
 * lookups go through GetEleInfoByName, which matches on each element's derived varNm rather than
 * its raw nm.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Web.Caching;

using System.Web.UI;

namespace BELTETO.MelleLio.DB
{
    /// <summary>
    /// パネル項目定義のブロック情情報を管理するクラス。
    /// </summary>
    public class PanelSpecBlkInfo
    {
        /// <summary>
        /// 画面項目定義エレメント情報のブロック列番号
        /// </summary>
        public const int PDEFFILE_COL_BLOCKNO = 1;
        /// <summary>
        /// 画面項目定義エレメント情報の記号列番号
        /// </summary>
        public const int PDEFFILE_COL_SYMBOL = 2;
        /// <summary>
        /// 画面項目定義エレメント情報のブロック名列番号
        /// </summary>
        public const int PDEFFILE_COL_BLOCKNM = 4;
        /// <summary>
        /// 画面項目定義エレメント情報のブロックラベル列番号
        /// </summary>
        public const int PDEFFILE_COL_BLOCKLBL = 7;
        /// <summary>
        /// 画面項目定義エレメント情報の位置列番号
        /// </summary>
        public const int PDEFFILE_COL_BLOCKPNST = 13;
        /// <summary>
        /// 画面項目定義エレメント情報のサイズ列番号
        /// </summary>
        public const int PDEFFILE_COL_BLOCKSIZE = 14;
        /// <summary>
        /// 画面項目定義エレメント情報のオプション列番号
        /// </summary>
        public const int PDEFFILE_COL_BLOCKOPT = 15;
        /// <summary>
        /// 画面項目定義エレメント情報のXY列番号
        /// </summary>
        public const int PDEFFILE_COL_BLOCKXY = 16;

        /// <summary>
        /// 画面項目定義ファイル
        /// </summary>
        [JsonIgnore]
        public PanelSpecFInfo pInfo { get; set; }

        /// <summary>
        /// 番号（時制の番号）
        /// </summary>
        public string no { get; set; }

        /// <summary>
        /// 名称（時制の名称）
        /// </summary>
        public string nm { get; set; }

        /// <summary>
        /// ラベル（時制の見出し）
        /// </summary>
        public string lbl { get; set; }

        /// <summary>
        /// Holds the data type exactly as it was set; the getter below may report a derived value
        /// while this field stays empty.
        /// </summary>
        private string _dTyp;
        /// <summary>
        /// データタイプ
        /// </summary>
        public string dTyp 
        {
            // When no data type was stored, the value is derived from pTyp: "N" gives "R" and
            // "TBL" gives "L". Any other part type returns the stored null or empty value
            // unchanged. For example, a block with pTyp "TBL" and a blank data type cell reports
            // "L".
            get 
            {
                if(String.IsNullOrEmpty(_dTyp))
                {
                    if (pTyp == "N")
                    {
                        return "R";
                    }
                    else if (pTyp == "TBL")
                    {
                        return "L";
                    }
                }
                return _dTyp;
            }
            set 
            {
                _dTyp = value; 
            }
        }

        /// <summary>
        /// 部品タイプ
        /// </summary>
        public string pTyp { get; set; }

        /// <summary>
        /// 表示レベル(画面表示上、画面レイアウト付近の未分配ブロックは「１」、下方に配置されるブロックは「２」と算出します。
        /// ※位置が最右の場合は、「３」とし、セルの高さを３マスとします。)
        /// </summary>
        public int pstn_level { get; set; }

        /// <summary>
        /// 【位置】Excel実際の位置の値が文字列配列v1,v2…,v(N)[v1:縦表示箇所/v2:横表示箇所/v(N):左中右]
        /// </summary>
        public string pstn { get; set; }

        /// <summary>
        /// 【サイズ】Excel実際の値
        /// </summary>
        public string size { get; set; }

        /// <summary>
        /// 【オプション】Excelオプション欄実際の値
        /// </summary>
        public string opt { get; set; }

        /// <summary>
        /// 【ＸＹ】Excel実際の値
        /// </summary>
        public string xy { get; set; }

        /// <summary>
        /// 【連動】 このブロックが動かした項目を集約する辞書情報（index,message）。
        /// </summary>
        public Dictionary<int, string> dictUp { get;  set; }
        /// <summary>
        /// 【連動】 このブロックが動かされた項目を集約する辞書情報（index,message）。
        /// </summary>
        public Dictionary<int, string> dictDown { get; set; }

        /// <summary>
        /// ブロック内のエレメント情報
        /// </summary>
        public List<PanelSpecEleInfo> lstEle { get; set; }

        /// <summary>
        /// Filled by PanelSpecFInfo.UpdateSup. It holds this block's own elements that have no "@"
        /// in their name, plus elements of other blocks whose name ends with "@" and this block's
        /// name.
        /// </summary>
        [JsonIgnore]
        public List<PanelSpecEleInfo> lstDispEle { get; set; }

        /// <summary>
        /// Returns true at the first element whose part type is not one of the codes "B", "AB",
        /// "SC" or "CM". The comparison is exact and case-sensitive. It returns false when lstEle
        /// is null, is empty, or holds only those codes.
        /// </summary>
        [JsonIgnore]
        public bool hasEditableEle
        {
            get
            {
                if (lstEle != null)
                {
                    foreach (PanelSpecEleInfo oEle in lstEle)
                    {
                        if (oEle.pTyp != "B" && oEle.pTyp != "AB" && oEle.pTyp != "SC" && oEle.pTyp != "CM")
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// P-ロジック同図内で呼び出し可能な子の図名リスト
        /// </summary>
        public List<string> lstLP { get; set; }

        /// <summary>
        /// ブロック情報をクローンする。
        /// </summary>
        public PanelSpecBlkInfo Clone()
        {
            // MemberwiseClone makes a shallow copy, so lstEle, lstLP, dictUp, dictDown and pInfo
            // stay shared with the original, and adding to a list through the clone also changes
            // the original.
            return (PanelSpecBlkInfo)this.MemberwiseClone();
        }

        /// <summary>
        /// ブロック情報の行かどうかを判断する。
        /// </summary>
        public static bool IsBlkRow(object[,] matrix, int r)
        {
            // Rows numbered 1 or lower are never treated as block rows.
            if (r > 1)
            {
                // The direct cast throws InvalidCastException if the symbol cell holds a
                // non-string value, such as a number.
                String symbol = (string)(matrix[r, PanelSpecBlkInfo.PDEFFILE_COL_SYMBOL]);
                if (!String.IsNullOrEmpty(symbol))
                {
                    // A block row needs both a symbol that starts with "*" and a non-null block
                    // number cell. Heading rows of repeated tables have the "*" symbol but no
                    // block number, so they are rejected here.
                    if (symbol.StartsWith("*"))
                    {
                        if (matrix[r, PanelSpecBlkInfo.PDEFFILE_COL_BLOCKNO] != null)
                        {
                            //「項目説明」ブロック繰り返し表の見出し行は
                            //ブロック（時制）.ブロック番号にnullが入る。
                            //一部図面では、
                            //「時制入力」ブロック繰り返し表の見出し行も
                            //ブロック（時制）.ブロック番号にnullが入る。
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 「パネル項目定義」ファイルの行を解析する。
        /// </summary>
        /// <param name="matrix">「パネル項目定義」ファイルの２次元データ</param>
        /// <param name="r">対象行</param>
        public static PanelSpecBlkInfo Parse(PanelSpecEleConfig conf, object[,] matrix, int r)
        {
            // Parse calls ToString on the block number cell, so it needs that cell to be non-null,
            // which IsBlkRow checks. Data type and part type columns come from conf, and every
            // other column comes from the fixed constants above. Only size passes through
            // ExcelTools.ToString; the other cells are cast directly and must hold strings or
            // null. pstn_level starts at 1.
            return new PanelSpecBlkInfo
            {
                no = matrix[r, PanelSpecBlkInfo.PDEFFILE_COL_BLOCKNO].ToString(),
                nm = (string)matrix[r, PanelSpecBlkInfo.PDEFFILE_COL_BLOCKNM],
                lbl = (string)matrix[r, PanelSpecBlkInfo.PDEFFILE_COL_BLOCKLBL],
                dTyp = (string)matrix[r, conf.PDEFFILE_COL_DTYPE],
                pTyp = (string)matrix[r, conf.PDEFFILE_COL_PTYPE],
                pstn_level = 1,
                pstn = (string)matrix[r, PanelSpecBlkInfo.PDEFFILE_COL_BLOCKPNST],
                size = ExcelTools.ToString(matrix[r, PanelSpecBlkInfo.PDEFFILE_COL_BLOCKSIZE]),
                opt = (string)matrix[r, PanelSpecBlkInfo.PDEFFILE_COL_BLOCKOPT],
                xy = (string)matrix[r, PanelSpecBlkInfo.PDEFFILE_COL_BLOCKXY],
                lstEle = new List<PanelSpecEleInfo>(),
                lstLP = new List<string>()
            };
        }

        /// <summary>
        /// グループ情報を取得する。
        /// </summary>
        /// <param name="blkInfo">ブロック情報</param>
        public static void UpdateGrpInfo(PanelSpecBlkInfo blkInfo)
        {
            // The dictionary is local, so groups never cross blocks. Every member of a group ends
            // up pointing at one shared list. For example, elements "a@g1" and "b@g1" both get the
            // list [a, b], in lstEle order.
            Dictionary<String, List<PanelSpecEleInfo>> dict = new Dictionary<String, List<PanelSpecEleInfo>>();
            foreach (PanelSpecEleInfo oEle in blkInfo.lstEle)
            {
                // Sets grpNm only when the name matches the "element@group" pattern. An element
                // that does not match keeps whatever grpNm it already had.
                PanelSpecEleInfo.ParseGrpNm(oEle);
                if (!String.IsNullOrEmpty(oEle.grpNm))
                {
                    if (!dict.ContainsKey(oEle.grpNm))
                    {
                        dict.Add(oEle.grpNm, new List<PanelSpecEleInfo>());
                    }
                    dict[oEle.grpNm].Add(oEle);
                    // The list is stored by reference, so members added later in the loop also
                    // appear in the lists of earlier members.
                    oEle.lstGrpEleInfo = dict[oEle.grpNm];
                }
            }
        }
        /// <summary>
        /// ブロック表示位置の「y」軸の値
        /// </summary>
        /// <param name="lstBlk">「パネル項目定義ファイル」のブロック情報の集合</param>
        /// <param name="nm">ブロックの名称</param>
        public static int getPstnLevel(List<PanelSpecBlkInfo> lstBlk, string nm)
        {
            // Blocks are searched in lstBlk order, and the first block whose lstLP holds nm with
            // an exact, case-sensitive match decides the result. For example, a block at level 1
            // that lists "X" gives "X" level 2. A name listed by no block gets level 1.
            foreach (PanelSpecBlkInfo oBlkInfo in lstBlk)
            {
                if (oBlkInfo.lstLP != null)
                {
                    foreach (String subNm in oBlkInfo.lstLP)
                    {
                        if (subNm == nm)
                        {
                            return oBlkInfo.pstn_level + 1;
                        }
                    }
                }
            }
            return 1;
        }

        /// <summary>
        /// 「Ele」に他図面からの再帰を検知するための「RefLevel」を設定する
        /// </summary>
        /// <param name="blkInfo">ブロック情報</param>
        public static void UpdateRefLevel(PanelSpecBlkInfo blkInfo)
        {
            // Raises refLevel along references inside this block. An element sits at least one
            // level above each element it reads from arr_l_in. Each element it writes through
            // arr_l_out sits at least one level above it and has outBy set to the writer. Names
            // not found in this block are skipped.
            PanelSpecEleInfo oSubEleInfo;
            // updatedCnt starts at -1 so the first check of the loop condition lets the first pass
            // run.
            int updatedCnt = -1, prev_updatedCnt = 0;
            // Stops when a pass changes nothing, or when it changes as many levels as the pass
            // before, which ends cycles. For example, with A writing B and B writing C, pass 1
            // sets B to 1 and C to 2, and pass 2 changes nothing. With A writing B and B writing
            // A, each pass makes 2 updates, so the loop stops after the second pass.
            while (!(updatedCnt == 0 || prev_updatedCnt == updatedCnt))
            {
                prev_updatedCnt = updatedCnt;
                updatedCnt = 0;
                foreach (PanelSpecEleInfo oEleInfo in blkInfo.lstEle)
                {
                    foreach (string m_in in oEleInfo.arr_l_in)
                    {
                        oSubEleInfo = PanelSpecBlkInfo.GetEleInfoByName(blkInfo, m_in);
                        if (oSubEleInfo != null && oEleInfo.refLevel < oSubEleInfo.refLevel + 1)
                        {
                            oEleInfo.refLevel = oSubEleInfo.refLevel + 1;
                            updatedCnt = updatedCnt + 1;
                        }
                    }
                    foreach (string m_out in oEleInfo.arr_l_out)
                    {
                        oSubEleInfo = PanelSpecBlkInfo.GetEleInfoByName(blkInfo, m_out);
                        if (oSubEleInfo != null && oSubEleInfo.refLevel < oEleInfo.refLevel + 1)
                        {
                            oSubEleInfo.outBy = oEleInfo.nm;
                            oSubEleInfo.refLevel = oEleInfo.refLevel + 1;
                            updatedCnt = updatedCnt + 1;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// ブロック内から対応する「Ele情報」を取得する
        /// </summary>
        /// <param name="blkInfo">ブロック情報</param>
        /// <param name="name">名称</param>
        public static PanelSpecEleInfo GetEleInfoByName(PanelSpecBlkInfo blkInfo, string name)
        {
            // Returns the first element whose varNm equals name, ignoring case, or null when none
            // matches. varNm drops the "@" and "#" parts of the raw name, so "mod.ele#amt@blk" is
            // found under "amt".
            foreach (PanelSpecEleInfo ERow in blkInfo.lstEle)
            {
                if (String.Equals(ERow.varNm, name, StringComparison.OrdinalIgnoreCase))
                {
                    return ERow;
                }
            }
            return null;
        }

        /// <summary>
        /// ブロック内から対応する「Ele情報」ツールチップを取得する
        /// </summary>
        /// <param name="blkInfo">ブロック情報</param>
        /// <param name="name">エレメント名</param>
        public static string GetEleTip(PanelSpecBlkInfo blkInfo,  string name)
        {
            // Returns null for an empty name or an unknown element. Otherwise it returns GetTip's
            // "message(label)" text.
            if (!String.IsNullOrEmpty(name))
            {
                PanelSpecEleInfo pos = PanelSpecBlkInfo.GetEleInfoByName(blkInfo, name);
                if (pos != null)
                {
                    //データ項目説明書から[注釈]を採取して返す。
                    return PanelSpecEleInfo.GetTip(pos);
                }
            }
            return null;
        }
    }
}
