/*
 * Turns a constant group or meta name into a ConstSpecInfo, then finds the project's constant and
 * meta spec workbooks from it. GetConstSpecInfo is the entry point. The two file lookups build a
 * path from the resulting project ID and return a FileInfo only when that file exists.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace BELTETO.MelleLio.DB
{
    /// <summary>
    /// 定数実装仕様書・Meta実装仕様書の検索
    /// </summary>
    public class ConstSpecInfoF
    {
        // 「#MA.DAY_WEEK_TYP」、「MA.DAY_WEEK_TYP」
        private static readonly Regex RX_DOT = new Regex(@"^#?(?<proj>[A-Za-z]{2})\.(?<id>\w+)$");
        // 「MAC_DAY_WEEK_TYP」（定数クラス名）
        private static readonly Regex RX_CLS = new Regex(@"^(?<proj>[A-Z]{2})C_(?<id>\w+)$");

        /// <summary>
        /// 定数グループ・メタ名をプロジェクトIDとIDに分ける。解析できない場合、projIdは空。
        /// </summary>
        public static ConstSpecInfo GetConstSpecInfo(string meta)
        {
            // A null name is treated as empty, so the result always has a non-null id.
            string s = (meta ?? string.Empty).Trim();
            Match m = RX_DOT.Match(s);
            if (!m.Success)
            {
                // The class-name form is tried only when the dotted form fails, and it is kept
                // only if its two-letter prefix is a known project ID. So "MAC_DAY_WEEK_TYP" gives
                // MA and DAY_WEEK_TYP, while an unknown prefix becomes Match.Empty, whose Success
                // is false, and falls through to the unparsed case.
                m = RX_CLS.Match(s);
                if (m.Success && !Workspace.allProjIDs.Contains(m.Groups["proj"].Value)) m = Match.Empty;
            }
            if (!m.Success)
            {
                return new ConstSpecInfo() { projId = string.Empty, id = s };
            }
            // The project part is upper-cased because the dotted form also accepts lower case, so
            // "#ma.X" gives MA and X.
            return new ConstSpecInfo() { projId = m.Groups["proj"].Value.ToUpper(), id = m.Groups["id"].Value };
        }

        /// <summary>
        /// 定数実装仕様書（tools\const\&lt;PJ&gt;Const.xlsx、pjFlgの場合は&lt;PJ&gt;Const_PJ.xlsx）。無ければnull。
        /// </summary>
        public static FileInfo GetConstDefFile(Workspace w, ConstSpecInfo csi, bool pjFlg = false)
        {
            return existsOrNull(Path.Combine(w.GetProjConstFolder(csi.projId), csi.projId + "Const" + (pjFlg ? "_PJ" : "") + ".xlsx"));
        }

        /// <summary>
        /// Meta実装仕様書（spec\&lt;PJ&gt;MetaSpec.xlsm、pjFlgの場合は&lt;PJ&gt;MetaSpec_PJ.xlsm）。無ければnull。
        /// </summary>
        public static FileInfo GetMetatDefFile(Workspace w, ConstSpecInfo csi, bool pjFlg = false)
        {
            return existsOrNull(Path.Combine(w.GetProjSpecFolder(csi.projId), csi.projId + "MetaSpec" + (pjFlg ? "_PJ" : "") + ".xlsm"));
        }

        private static FileInfo existsOrNull(string path)
        {
            FileInfo fi = new FileInfo(path);
            return fi.Exists ? fi : null;
        }
    }
}
