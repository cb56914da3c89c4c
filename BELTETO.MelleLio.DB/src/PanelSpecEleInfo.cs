/*
 * Models one element row of a panel item definition sheet and the string formats packed into its
 * cells. Parse reads a row through the column numbers in PanelSpecEleConfig, including the up and
 * down operation columns that PanelSpecFInfo.Parse locates. The raw name
 * "module.element#variable@block" is split apart by GetVarName, GetDisplayBlkName and
 * ParseVarName, and makeEleNm builds it back. Several derived properties (varNm, displayBlkNm,
 * arr_l_in, arr_l_out) are cached on first read, so nm, l_in, m_in and m_out must be set before
 * those properties are used. GetUpOrDown and GetUpDownStr turn the operation indexes into names
 * from the owning PanelSpecFInfo.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Web.Caching;

using System.Web.UI;
using System.Text.RegularExpressions;

namespace BELTETO.MelleLio.DB
{
    /// <summary>
    /// 画面項目定義ファイル　エレメント情報を管理するクラス。
    /// </summary>
    public class PanelSpecEleInfo
    {
        /// <summary>
        /// Gets the element name with group
        /// [ele-name]@[group-name]
        /// </summary>
        private const String P_GRPNM = @"^(?<eleNm>\w+?)@(?<grpNm>\w+?)$";
        /// <summary>
        /// The pattern must match the whole name, so eleNm is everything before a single "@" and
        /// grpNm everything after it. \w excludes "." and "#", so "amt@g1" gives element "amt" and
        /// group "g1", while "mod.amt@g1" does not match at all.
        /// </summary>
        private static Regex RX_GRPNM = new Regex(P_GRPNM);

        /// <summary>
        /// ブロック情報
        /// </summary>
        [JsonIgnore]
        public PanelSpecBlkInfo blkInfo;

        /// <summary>
        /// エレメント略称
        /// </summary>
        public string nm { get; set; }

        /// <summary>
        /// 【メッセージ・ラベル】Excel実際の値
        /// </summary>
        public string tip { get; set; }

        /// <summary>
        /// 【ラベル】Excel実際の値
        /// </summary>
        public string lbl { get; set; }

        /// <summary>
        /// 【データタイプ】Excel実際の値
        /// </summary>
        public string dTyp { get; set; }

        /// <summary>
        /// 【部品タイプ】Excel実際の値
        /// </summary>
        public string pTyp { get; set; }

        /// <summary>
        /// 【部品タイプ】Excel実際の値がブランクの場合の標準値
        /// </summary>
        /// <param name="meta">パネル項目定義ファイルの「パネル情報」の「モード」の値</param>
        /// <param name="itmNm">エレメント略称</param>
        public static String getDefaultPTyp(String meta, String blkNm, String itmNm)
        {
            // The mode value is checked before the block name. For example, "#MA.FLG" gives "K"
            // even in block "Cnd". Block "Cnd" gives "FA" only for the other modes, and everything
            // else gives "F".
            if (meta == "#MA.FLG")
            {
                return "K";//チェックボックス
            }
            if (meta == "#MA.DT" || meta == "#MA.MONEY" || meta == "#MA.DEC_PLACE")
            {
                return "F";
            }
            if (blkNm == "Cnd")
            {
                //芯番別NINCD表の３列目などがテキストエリアにならないように
                return "FA";
            }
            return "F";
        }
        /// <summary>
        /// 【計算式(これを反映させたらダメ）
        /// </summary>
        public string m { get; set; }

        /// <summary>
        /// 【計算式】イン側
        /// </summary>
        public String m_in { get; set; }

        /// <summary>
        /// The setter also rebuilds arr_m_out on every assignment. arr_l_out is a separate cache
        /// filled on its first read, and this setter does not reset it.
        /// </summary>
        private String _m_out;
        /// <summary>
        /// 【計算式】アウト側
        /// </summary>
        public String m_out
        {
            get
            {
                return _m_out;
            }
            set
            {
                _m_out = value;
                if (!String.IsNullOrEmpty(_m_out))
                {
                    _arr_m_out = m_out.Split(';');
                }
                else
                {
                    _arr_m_out = null;
                }
            }
        }
        private String[] _arr_m_out;
        /// <summary>
        /// Null, not an empty array, when m_out is null or empty.
        /// </summary>
        [JsonIgnore]
        public String[] arr_m_out
        {
            get
            {
                return _arr_m_out;
            }
        }
        /// <summary>
        /// eHansouExecでRP_*に送られてくるメソッドの名前に対応した処理のかけ方をしたい場合に利用する
        /// </summary>
        /// <param name="p"></param>
        public bool has_m_out(string p)
        {
            // p is lowercased, but the entries split from m_out are neither lowercased nor
            // trimmed, and Contains compares exactly. For example, with m_out "calc;Save",
            // has_m_out("CALC") is true and has_m_out("save") is false.
            if (String.IsNullOrEmpty(p))
            {
                return false;
            }
            if (arr_m_out != null)
            {
                if (arr_m_out.Contains(p.ToLower()))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 【リスト】アウト側の他図参照のリスト
        /// </summary>
        public String l_out_b { get; set; }
        /// <summary>
        /// 【リスト】イン側の記述。基本ロジックが定義外です[A]:と関数名を上書きするだけの罠。
        /// </summary>
        public String l_in { get; set; }
        /// <summary>
        /// 【リスト】イン側の他図参照のリスト
        /// </summary>
        public String l_in_b { get; set; }

        /// <summary>
        /// 【連動】 このブロックが動かした項目を集約する辞書情報（index,message）。
        /// </summary>
        public Dictionary<int, string> dictUp { get;  set; }
        /// <summary>
        /// 【連動】 このブロックが動かされた項目を集約する辞書情報（index,message）。
        /// </summary>
        public Dictionary<int, string> dictDown { get; set; }

        /// <summary>
        /// パネル項目定義ファイルでの行番号
        /// </summary>
        public int rowNo { get; set; }
        /// <summary>
        /// 追加行がインサートされている数
        /// </summary>
        [JsonIgnore]
        public int inserted_rownum { get; set; }
        /// <summary>
        /// 追加行で下方向にズレている数
        /// </summary>
        [JsonIgnore]
        public int rowNo_Offset { get; set; }

        /// <summary>
        /// 行番号
        /// </summary>
        [JsonIgnore]
        public int rowNo2
        {
            // The sheet row shifted by rows inserted above it. PanelSpecFInfo.SetOffset maintains
            // rowNo_Offset, and SetOffset compares against this value.
            get
            {
                return rowNo + rowNo_Offset;
            }
        }

        /// <summary>
        /// 操作内容を生成する
        /// </summary>
        public Dictionary<string, string> GetUpOrDown(PanelSpecFInfo pSpecFInfo, string typ)
        {
            // typ "D" selects dictDown, and any other value selects dictUp. The result is null,
            // not empty, when the chosen dictionary is null or empty. Each key is an index into
            // pSpecFInfo.lstOpe; an index outside that list throws.
            Dictionary<string, string> mem = null;
            Dictionary<int, string> dict = (typ == "D") ? dictDown : dictUp;
            if (dict != null && dict.Count > 0)
            {
                mem = new Dictionary<string, string>();
                foreach (KeyValuePair<int, string> kvpair in dict)
                {
                    int offset = 0;
                    string neme = pSpecFInfo.lstOpe[kvpair.Key];
                    string id = PanelSpecFInfo.GetLogicId(pSpecFInfo.id);
                    if (!String.IsNullOrEmpty(id))
                    {
                        // The prefix is the logic form of the panel id followed by ".". When
                        // GetLogicId returns null, offset stays 0 and the name is kept whole.
                        string prefix = id + ".";//(P,L)名＋"."で始まっていたら、削除する
                        offset = neme.IndexOf(prefix);
                    }
                    // The prefix is cut only when it is found past position 0, and everything up
                    // to its end is dropped. For example, with id "ABCDP123" the prefix is
                    // "ABCDL123."; for "x.ABCDL123.save", IndexOf gives 2 and Substring(2+1+8)
                    // gives "save". A name that starts with the prefix has offset 0 and is kept
                    // whole. If two names end up the same after cutting, Add throws
                    // ArgumentException.
                    if (offset > 0)
                    {
                        mem.Add(neme.Substring(offset + 1 + id.Length), kvpair.Value);
                    }
                    else
                    {
                        mem.Add(neme, kvpair.Value);
                    }
                }
            }
            return mem;
        }

        /// <summary>
        /// 連動（動かした、動かされた情報）の文字列を生成する
        /// </summary>
        /// <param name="pSpecFInfo">パネル項目定義情報</param>
        public string GetUpDownStr(PanelSpecFInfo pSpecFInfo)
        {
            // Builds "Up：" with the up operation names joined by commas. The down part, "Down："
            // with its names, is appended with the "／" separator through StringTools.ConcatWith.
            // The result stays null when this element has no up or down entries.
            if (pSpecFInfo == null)
            {
                return null;
            }
            string tip = null;
            //項目eに、動かされた　項目を表示。
            Dictionary<string, string> d1 = GetUpOrDown(pSpecFInfo, "U");
            if (d1 != null && d1.Count > 0)
            {
                tip = "Up：" + String.Join(",", d1.Keys);
            }
            Dictionary<string, string> d2 = GetUpOrDown(pSpecFInfo, "D");
            if (d2 != null && d2.Count > 0)
            {
                StringTools.ConcatWith(ref tip, "／", "Down：" + String.Join(",", d2.Keys));//項目eが、動かすと動く　項目を表示。
            }
            return tip;
        }

        /// <summary>
        /// Filled on the first read of varNm and never recomputed, so later changes to nm do not
        /// show. GetVarName dereferences nm, so nm must be non-null by then.
        /// </summary>
        private string _varNm;
        /// <summary>
        /// パネル項目定義ファイルの1列目の略記名「モジュール名.エレメント名」を
        /// 「モジュール名.エレメント名#変数名@表示ブロック名」に解析する。
        /// </summary>
        [JsonIgnore]
        public string varNm
        {
            get
            {
                if (_varNm == null)
                {
                    _varNm = GetVarName(this);
                }
                return _varNm;
            }
        }

        /// <summary>
        /// An element without "@" caches an empty string rather than null, so the lookup also runs
        /// only once for it.
        /// </summary>
        private string _displayBlkNm;
        /// <summary>
        /// 表示ブロック名
        /// </summary>
        [JsonIgnore]
        public string displayBlkNm
        {
            get
            {
                if (_displayBlkNm == null)
                {
                    _displayBlkNm = GetDisplayBlkName(this);
                }
                return _displayBlkNm;
            }
        }

        /// <summary>
        /// 【リスト】 エレメント自身が参照しているその図面の値リスト
        /// </summary>
        private String[] _arr_l_in;
        /// <summary>
        /// 上記、ハンドリングしやすい様に、配列化
        /// </summary>
        [JsonIgnore]
        public String[] arr_l_in
        {
            // l_in takes priority and is split on ";". If it is empty, a non-empty m_in becomes a
            // one-item array; otherwise the array is empty, never null. For example, with l_in
            // empty and m_in "total", this gives ["total"]. The result is cached on the first
            // read.
            get
            {
                if (_arr_l_in == null)
                {
                    if (!String.IsNullOrEmpty(l_in))
                    {
                        _arr_l_in = l_in.Split(';');
                    }
                    else if (!String.IsNullOrEmpty(m_in))
                    {
                        _arr_l_in = new String[] { m_in };
                    }
                    else
                    {
                        _arr_l_in = new String[] { };
                    }
                }
                return _arr_l_in;
            }
        }

        /// <summary>
        ///  【計算式】の「参照」行の参照先一覧のリストです。
        /// </summary>
        private String[] _arr_l_out;

        /// <summary>
        /// 上記、ハンドリングしやすい様に、配列化
        /// </summary>
        [JsonIgnore]
        public String[] arr_l_out
        {
            // Holds the same items as arr_m_out, but is never null and is cached on the first
            // read. UpdateRefLevel walks it to find the elements this one writes.
            get
            {
                if (_arr_l_out == null)
                {
                    if (!String.IsNullOrEmpty(m_out))
                    {
                        _arr_l_out = m_out.Split(';');
                    }
                    else
                    {
                        _arr_l_out = new String[] { };
                    }
                }
                return _arr_l_out;
            }
        }

        /// <summary>
        /// グループ名
        /// </summary>
        [JsonIgnore]
        public string grpNm;
        /// <summary>
        /// グループ名を除いたエレメント名
        /// </summary>
        [JsonIgnore]
        public string eleNmExGrpNm;
        /// <summary>
        /// 同一グループの情報
        /// </summary>
        public List<PanelSpecEleInfo> lstGrpEleInfo;
        /// <summary>
        /// 参照レベル
        /// </summary>
        [JsonIgnore]
        public int refLevel;

        /// <summary>
        /// このエレメントの値を更新するエレメント名
        /// </summary>
        [JsonIgnore]
        public string outBy;

        /// <summary>
        /// Parse the group name
        /// </summary>
        /// <param name="eleInfo">エレメント情報</param>
        public static void ParseGrpNm(PanelSpecEleInfo eleInfo)
        {
            // On a name that does not match, grpNm and eleNmExGrpNm keep their previous values.
            // Because the same "@" suffix is also read as the display block name, "amt@g1" is both
            // in group "g1" and shown in block "g1".
            if (!String.IsNullOrEmpty(eleInfo.nm))
            {
                Match mtch = RX_GRPNM.Match(eleInfo.nm);
                if (mtch.Success)
                {
                    GroupCollection gc = mtch.Groups;
                    eleInfo.eleNmExGrpNm = gc["eleNm"].Value;
                    eleInfo.grpNm = gc["grpNm"].Value;
                }
            }
        }

        /// <summary>
        /// ツールチップを取得する
        /// メッセージ・ラベルを取得する。ラベルが入っている場合、
        /// 「メッセージ・ラベル(ラベル)」という形式とする。
        /// </summary>
        public static string GetTip(PanelSpecEleInfo eleInfo)
        {
            // A null element gives an empty string. A label that is empty or just "@" gives the
            // message label alone. Otherwise the label is appended in parentheses, so tip "Amount"
            // with lbl "yen" gives "Amount(yen)".
            if (eleInfo == null)
            {
                return String.Empty;
            }
            if (String.IsNullOrEmpty(eleInfo.lbl) || eleInfo.lbl == "@")
            {
                return eleInfo.tip;
            }
            return eleInfo.tip + "(" + eleInfo.lbl + ")";
        }

        /// <summary>
        /// エレメント略称を取得する
        /// </summary>
        /// <param name="nm">パネル項目定義ファイルのSheetのエレメント情報の１列目</param>
        public static string GetVarName(string nm)
        {
            // Cuts from the first "@" on, but only when "@" is past position 0. A name ending in
            // "#" keeps the part between the first "." and the "#", so "mod.ele#" gives "ele".
            // Another "#" name keeps the part after the first "#", so "mod.ele#var@blk" gives
            // "var". A name without "#", such as "mod.ele", is returned as it is.
            if (nm.IndexOf("@") > 0)
            {
                nm = nm.Substring(0, nm.IndexOf("@"));
            }
            if (nm.IndexOf("#") > 0)
            {
                if (nm.EndsWith("#"))
                {
                    if (nm.IndexOf(".") > 0)
                    {
                        nm = nm.Substring(nm.IndexOf(".") + 1);
                    }
                    nm = nm.Substring(0, nm.Length - 1);
                }
                else
                {
                    nm = nm.Substring(nm.IndexOf("#") + 1);
                }
            }
            return nm;
        }

        /// <summary>
        /// エレメント略称を取得する
        /// </summary>
        public static string GetVarName(PanelSpecEleInfo eleInfo)
        {
            return GetVarName(eleInfo.nm);
        }

        /// <summary>
        /// 表示ブロック名を取得する
        /// </summary>
        public static string GetDisplayBlkName(PanelSpecEleInfo eleInfo)
        {
            // Returns the text after the first "@" when "@" is past position 0, otherwise an empty
            // string. nm must not be null.
            string displayBlkNm = String.Empty;
            if (eleInfo.nm.IndexOf("@") > 0)
            {
                displayBlkNm = eleInfo.nm.Substring(eleInfo.nm.IndexOf("@") + 1);
            }
            return displayBlkNm;
        }

        /// <summary>
        /// パネル項目定義ファイルの 1列目の略記名「モジュール名.エレメント名」を
        /// 「モジュール名.エレメント名#変数名@表示ブロック名」に解析する。
        /// </summary>
        /// <param name="nm">パネル項目定義ファイルのSheetのエレメント情報の１列目</param>
        /// <param name="displayBlkName">表示ブロック（ここに画面では表示される）</param>
        /// <param name="partNm">部品の名称（煩雑な表記が必要な場合が多いため、可視性向上の為です。）</param>
        /// <param name="partEleNm">部品のエレメント（煩雑な表記を避けるため、エレメント名を二箇所に表記する必要がある場合に使用します。)</param>
        public static string ParseVarName(string nm, out string displayBlkName, out string partNm, out string partEleNm)
        {
            // The out values start empty, so a null or empty nm returns unchanged with three empty
            // outs.
            displayBlkName = string.Empty;
            partNm = string.Empty;
            partEleNm = string.Empty;

            if (string.IsNullOrEmpty(nm))
            {
                return nm;
            }
            if (nm.IndexOf("@") > 0)
            {
                displayBlkName = nm.Substring(nm.IndexOf("@") + 1);
                nm = nm.Substring(0, nm.IndexOf("@"));
            }
            // This follows GetVarName and also fills the outs. "mod.ele#@blk" gives block "blk",
            // partNm "mod" and partEleNm "ele", and returns "ele". "mod.ele#var@blk" gives partNm
            // "mod" and partEleNm "ele", and returns "var". partNm ends at the last "." while the
            // element part starts after the first ".", so "a.b.c#" gives partNm "a.b" and returns
            // "b.c".
            if (nm.IndexOf("#") > 0)
            {
                if (nm.EndsWith("#"))
                {
                    if (nm.IndexOf(".") > 0)
                    {
                        partNm = nm.Substring(0, nm.LastIndexOf("."));
                        nm = nm.Substring(nm.IndexOf(".") + 1);
                    }
                    nm = nm.Substring(0, nm.Length - 1);
                    partEleNm = nm;
                }
                else
                {
                    if (nm.IndexOf(".") > 0)
                    {
                        partNm = nm.Substring(0, nm.LastIndexOf("."));
                        partEleNm = nm.Substring(nm.IndexOf(".") + 1, nm.IndexOf("#") - nm.IndexOf(".") - 1);
                    }
                    nm = nm.Substring(nm.IndexOf("#") + 1);
                }
            }
            return nm;
        }

        /// <summary>
        /// パネル項目定義ファイルの 1列目の略記名を合成して取得します。
        /// </summary>
        /// <param name="displayBlkName">表示ブロック（ここに画面では表示される）</param>
        /// <param name="partNm">部品の名称（煩雑な表記が必要な場合が多いため、可視性向上の為です。）</param>
        /// <param name="partEleNm">部品のエレメント（煩雑な表記を避けるため、エレメント名を二箇所に表記する必要がある場合に使用します。)</param>
        /// <param name="eleNm">エレメント名</param>
        public static string makeEleNm(string displayBlkName, string partNm, string partEleNm, string eleNm)
        {
            // Reverses ParseVarName. An empty partEleNm defaults to eleNm, and eleNm is written
            // after "#" only when it differs from partEleNm. For example, ("blk", "mod", "",
            // "ele") gives "mod.ele#@blk", and ("", "mod", "ele", "var") gives "mod.ele#var".
            // Without partNm the result is just eleNm plus any "@" block.
            string nm = string.Empty;
            if (!string.IsNullOrEmpty(partNm))
            {
                if (string.IsNullOrEmpty(partEleNm))
                {
                    partEleNm = eleNm;
                }
                nm = partNm + "." + partEleNm + "#";
                if (partEleNm != eleNm)
                {
                    nm += eleNm;
                }
            }
            else
            {
                nm = eleNm;
            }
            if (!string.IsNullOrEmpty(displayBlkName))
            {
                nm = nm + "@" + displayBlkName;
            }
            return nm;
        }

        /// <summary>
        /// 操作リストを取得する。
        /// </summary>
        /// <param name="tip">ツールチップ</param>
        public static List<string> GetLstOpe(string tip)
        {
            // Entries are split on ";", blank entries are skipped, and only the trimmed text
            // before the first "," is kept. For example, "save, x; ;load" gives ["save", "load"].
            // A null or empty input gives an empty list.
            List<string> lstOpe = new List<string>();
            if (!string.IsNullOrEmpty(tip))
            {
                string[] opes = tip.Split(';');
                foreach (string ope in opes)
                {
                    if (!string.IsNullOrEmpty(ope.Trim()))
                    {
                        string[] tmp = ope.Split(',');
                        lstOpe.Add(tmp[0].Trim());
                    }
                }
            }
            return lstOpe;
        }

        /// <summary>
        /// エレメント情報、またはLP項目かどうかを判断する。
        /// </summary>
        /// <param name="matrix">パネル項目定義Excelデータ</param>
        /// <param name="r">行数</param>
        /// <param name="LPChkFlg">LP項目として判断するかフラグ</param>
        /// <returns>Trueの場合、エレメント情報である。</returns>
        public static bool IsEleOrLPRow(PanelSpecEleConfig conf, object[,] matrix, int r, bool LPChkFlg)
        {
            //--エレメント情報を取得する表
            if (r > 1)
            {
                //ブロック名称が指定していれば、取得する
                string block = ExcelTools.ToString(matrix[r, conf.PDEFFILE_COL_BLOCKNO]);
                // Only rows with a block number and an empty symbol qualify; block rows are
                // excluded because their symbol starts with "*". Among these rows, LP part-type
                // rows (matched ignoring case) are accepted only when LPChkFlg is true, and all
                // other rows only when it is false. The flag therefore picks one kind of row or
                // the other, never both.
                if (!String.IsNullOrEmpty(block))
                {
                    string symbol = (string)(matrix[r, conf.PDEFFILE_COL_SYMBOL]);
                    if (String.IsNullOrEmpty(symbol))
                    {
                        if (String.Equals((string)matrix[r, conf.PDEFFILE_COL_PTYPE], "LP", StringComparison.OrdinalIgnoreCase))
                        {
                            return LPChkFlg;
                        }
                        if (LPChkFlg)
                        {
                            return false;
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 埋め込み部品か判断する。
        /// </summary>
        /// <param name="pTyp">部品タイプ</param>
        public static bool IsEmbeded(string pTyp)
        {
            // The codes are matched ignoring case, and a null part type gives false.
            if (String.Equals(pTyp, "CM", StringComparison.OrdinalIgnoreCase) ||
                String.Equals(pTyp, "SC", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 「パネル項目定義」ファイルの行を解析する。
        /// </summary>
        /// <param name="conf">パネル項目定義ファイルのExcel情報</param>
        /// <param name="matrix">「パネル項目定義」ファイルの２次元データ</param>
        /// <param name="r">対象行</param>
        public static PanelSpecEleInfo Parse(PanelSpecEleConfig conf, object[,] matrix, int r)
        {
            PanelSpecEleInfo panelSpecEleInfo = new PanelSpecEleInfo();
            panelSpecEleInfo.nm = ExcelTools.ToString(matrix[r, conf.PDEFFILE_COL_ELENM]);
            panelSpecEleInfo.tip = ExcelTools.ToString(matrix[r, conf.PDEFFILE_COL_MSGLBL]);
            panelSpecEleInfo.lbl = ExcelTools.ToString(matrix[r, conf.PDEFFILE_COL_LBL]);
            panelSpecEleInfo.dTyp = ExcelTools.ToString(matrix[r, conf.PDEFFILE_COL_DTYPE]);
            panelSpecEleInfo.pTyp = ExcelTools.ToString(matrix[r, conf.PDEFFILE_COL_PTYPE]);
            // rowNo is the raw matrix row index; inserted rows are counted separately in
            // rowNo_Offset.
            panelSpecEleInfo.rowNo = r;

            // For embedded parts, m comes from the length column and the method and list fields
            // stay unset. All other rows read the three method columns.
            if (PanelSpecEleInfo.IsEmbeded(panelSpecEleInfo.pTyp))
            {
                panelSpecEleInfo.m = ExcelTools.ToString(matrix[r, conf.PDEFFILE_COL_LEN]);
            }
            else
            {
                panelSpecEleInfo.m = ExcelTools.ToString(matrix[r, conf.PDEFFILE_COL_METHOD]);
                panelSpecEleInfo.m_in = ExcelTools.ToString(matrix[r, conf.PDEFFILE_COL_METHOD_IN]);
                // Going through the m_out property setter also builds arr_m_out.
                panelSpecEleInfo.m_out = ExcelTools.ToString(matrix[r, conf.PDEFFILE_COL_METHOD_OUT]);
                // The list columns default to 0 in PanelSpecEleConfig, which means not configured.
                // Each one is read only when it has a positive column number.
                if (conf.PDEFFILE_COL_LIST_OUT_BASE > 0)
                {
                    panelSpecEleInfo.l_out_b = ExcelTools.ToString(matrix[r, conf.PDEFFILE_COL_LIST_OUT_BASE]);
                }
                if (conf.PDEFFILE_COL_LIST_IN > 0)
                {
                    panelSpecEleInfo.l_in = ExcelTools.ToString(matrix[r, conf.PDEFFILE_COL_LIST_IN]);
                }
                if (conf.PDEFFILE_COL_LIST_IN_BASE > 0)
                {
                    panelSpecEleInfo.l_in_b = ExcelTools.ToString(matrix[r, conf.PDEFFILE_COL_LIST_IN_BASE]);
                }
            }

            // PanelSpecFInfo.Parse sets OPER_ST only when it finds a named operation column. The
            // mode row therefore has to be parsed with the same conf before any element row, or no
            // up or down data is read.
            if (conf.PDEFFILE_COL_OPER_ST > 0)
            {
                int index = 0;
                // Each operation takes two columns: c holds the up value and c+1 the down value.
                // index counts these pairs, so it lines up with lstOpe positions when the
                // operation columns sit two apart and each has a name. For example, with OPER_ST
                // 20 and OPER_END 25, c takes 20, 22 and 24, giving indexes 0, 1 and 2.
                for (int c = conf.PDEFFILE_COL_OPER_ST; c < conf.PDEFFILE_COL_OPER_END; c += 2)
                {
                    //[連動]・・・このブロックが動かした項目
                    string upData = ExcelTools.ToString(matrix[r, c]);
                    if (!string.IsNullOrEmpty(upData))
                    {
                        // The dictionaries are created only when a value appears, so an element
                        // without any stays null, which GetUpOrDown returns as null.
                        if (panelSpecEleInfo.dictUp == null)
                        {
                            panelSpecEleInfo.dictUp = new Dictionary<int, string>();
                        }
                        panelSpecEleInfo.dictUp.Add(index, upData);
                    }
                    //[連動]・・・このブロックが動かされた項目
                    string downData = ExcelTools.ToString(matrix[r, c + 1]);
                    if (!string.IsNullOrEmpty(downData))
                    {
                        if (panelSpecEleInfo.dictDown == null)
                        {
                            panelSpecEleInfo.dictDown = new Dictionary<int, string>();
                        }
                        panelSpecEleInfo.dictDown.Add(index, downData);
                    }
                    index++;
                }
            }
            return panelSpecEleInfo;
        }
    }
}
