/*
 * Generates an HTML page of code and specification text for one database table by running Razor
 * code templates against a ModelTable. A caller loads the table model with LoadModel or
 * LoadSampleModel, picks templates with Srch or SrchSample, then calls CodeGen with a
 * CG_Table_Setting that is attached to the model before rendering. Table and column details come
 * from the workspace's entity dictionaries, with a column-less placeholder when the table is
 * unknown. The page is written to the code-generation folder as UTF-8 without a byte order mark
 * and opened with the default program.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using RazorEngine;
using RazorEngine.Configuration;
using RazorEngine.Templating;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BELTETO.MelleLio.DB {
    public class CG_Table {

        /// <summary>
        /// Format for each section's sub-description and for SrchParam.Title; {0} takes the table
        /// name.
        /// </summary>
        public const string MSG_TABLE_TARGET = "TABLE [{0}]";

        public Workspace w;
        protected CG_Html _oCG_Html;
        /// <summary>
        /// Set to true only by the two-argument Srch overload; it decides whether the output file
        /// is named after the table alone.
        /// </summary>
        protected Boolean _allFlg;
        /// <summary>
        /// Table name after LoadModel normalises it; used in output file names and null if
        /// LoadModel never ran.
        /// </summary>
        protected string _tblNm;
        protected List<CodeTemplate> _lstCodeTmplt;
        protected ModelTable _oTableM;
        //────────────────────────────────────────

        public CG_Table(Workspace w, string co_cd) {
            this.w = w;

            // Razor
            CG_Tools.InitRazor();

            // モデル
            _oTableM = new ModelTable();
            _oTableM.co_cd = co_cd;
            _oTableM.ver = w.MCVer;

            // HTML
            if (!CG_Html.dictExeTs.ContainsKey(string.Empty)
                && !CG_Html.dictExeTs.ContainsKey("T")) {
                // The companion CG_Html search, here with key2 "T", is created under the same
                // dictExeTs test as in the logic generator; when it is skipped, _oCG_Html stays
                // null.
                _oCG_Html = new CG_Html(w);
                _oCG_Html.key2 = "T";
                _oCG_Html.Srch(includeRefFlg: true);
            }
        }

        /// <summary>該当したコードテンプレートのリストを返す</summary>
        public List<CodeTemplate> lstMatchedCodeTmplt {
            get {
                return _lstCodeTmplt;
            }
        }
        /// <summary>
        /// Sum of this generator's matched templates and the companion's, counting a missing side
        /// as zero.
        /// </summary>
        public int CodeTmpltTotalCount {
            get {
                int total = 0;
                if (_lstCodeTmplt != null) {
                    total += _lstCodeTmplt.Count;
                }
                if (_oCG_Html != null) {
                    total += _oCG_Html.CodeTmpltTotalCount;
                }
                return total;
            }
        }

        /// <summary>
        /// Loads a fixed table name through LoadModel and only then flags it as a sample, so lookup
        /// and placeholder rules match those for a real table.
        /// </summary>
        public ModelTable LoadSampleModel(string co_cd) {
            _oTableM = LoadModel("MAM_LOC", co_cd);
            _oTableM.sampleModelFlg = true;
            return _oTableM;
        }

        /// <summary>
        /// Uppercases the name and passes it through Workspace.GetGeneralTableNm before the lookup;
        /// Srch later matches against the tInfo set here, so this must run first.
        /// </summary>
        public ModelTable LoadModel(string tblNm, string co_cd) {

            _oTableM = new ModelTable();
            _oTableM.co_cd = co_cd;
            _oTableM.ver = w.MCVer;

            // テーブル名を取得
            _tblNm = Workspace.GetGeneralTableNm(tblNm.ToUpper());

            // テーブル情報が取得できるかチェック
            if (w.oEntity.dictTableInfo.ContainsKey(_tblNm)) {
                _oTableM.tInfo = w.oEntity.dictTableInfo[_tblNm];
                // Columns are looked up by the found table's subProjID and its own tbl_nm, not by
                // _tblNm; both dictionary levels must hold those keys, or the indexer throws.
                _oTableM.lstCol = w.oEntity.dictColInfo[_oTableM.tInfo.subProjID][_oTableM.tInfo.tbl_nm];
            } else {
                // For an unknown table, tbl_nm and g_tbl_nm are both the normalised name and the
                // column list is empty.
                _oTableM.tInfo = new TableInfo() {
                    tbl_nm = _tblNm,
                    g_tbl_nm = _tblNm,
                };
                _oTableM.lstCol = new List<TabColumnInfo>();
            }
            return _oTableM;
        }

        /// <summary>
        /// Takes the given templates as they are, with no filtering, and leaves _allFlg unchanged.
        /// </summary>
        public List<CodeTemplate> SrchSample(List<CodeTemplate> lstTrgtCodeTmplt) {

            // 結果格納領域を設ける
            _lstCodeTmplt = new List<CodeTemplate>();
            foreach (var ct in lstTrgtCodeTmplt) {
                _lstCodeTmplt.Add(ct);
            }
            return _lstCodeTmplt;
        }

        public List<CodeTemplate> Srch(string tblNm, bool includeRefFlg) {

            // Marks the run as "all", so CodeGen names the file after the table alone.
            var lstTrgtCodeTmplt = CG_Tools.ReadCodeTemplatesFromJSON();
            this._allFlg = true;
            return Srch(tblNm, includeRefFlg, lstTrgtCodeTmplt);
        }

        /// <summary>
        /// tblNm is not read here; matching uses _oTableM.tInfo from LoadModel. This overload
        /// leaves _allFlg unchanged, and unlike the logic search it never checks key2.
        /// </summary>
        public List<CodeTemplate> Srch(string tblNm, bool includeRefFlg, List<CodeTemplate> lstTrgtCodeTmplt) {

            // MCフレームバージョン
            long mc_ver_num = MCVerTools.GetVerNum(this.w.MCVer, true);

            // 結果格納領域を設ける
            _lstCodeTmplt = new List<CodeTemplate>();
            foreach (var ct in lstTrgtCodeTmplt) {

                // MCフレームバージョンが範囲外の場合は出力しない
                if (!ct.CheckVer(mc_ver_num)) {
                    continue;
                }

                // T(テーブル)以外を対象外とする
                if (ct.key1 != "T") {
                    continue;
                }

                // ID が空の場合は無視（テンプレートコードでなないと判断）
                if (string.IsNullOrEmpty(ct.id)) {
                    continue;
                }

                // KEY1_VALが空でない場合、一致するかをチェック
                if (!string.IsNullOrEmpty(ct.key1_val)) {
                    // key1_val matches when it equals g_tbl_nm or tbl_nmP, ignoring case. Failing
                    // that, a value starting with "^" is tried as a case-insensitive regular
                    // expression; for example "^MAM_" matches g_tbl_nm "MAM_LOC". Any other value
                    // excludes the template.
                    var matched = false;
                    // "^"で始まっている場合は正規表現
                    if (ct.key1_val.Equals(_oTableM.tInfo.g_tbl_nm, StringComparison.OrdinalIgnoreCase)
                        || ct.key1_val.Equals(_oTableM.tInfo.tbl_nmP, StringComparison.OrdinalIgnoreCase)) {
                        matched = true;
                    } else if (ct.key1_val.StartsWith("^")) {
                        // tbl_nmP is null-checked before the regex because Regex.IsMatch throws on
                        // a null input.
                        if (Regex.IsMatch(_oTableM.tInfo.g_tbl_nm, ct.key1_val, RegexOptions.IgnoreCase)
                            || (_oTableM.tInfo.tbl_nmP != null && Regex.IsMatch(_oTableM.tInfo.tbl_nmP, ct.key1_val, RegexOptions.IgnoreCase))) {
                            matched = true;
                        }
                    }
                    if (!matched) {
                        continue;
                    }
                }

                // 結果に格納
                _lstCodeTmplt.Add(ct);
            }

            if (includeRefFlg) {
                // The full candidate list is passed along with the matches, and the cast result
                // replaces _lstCodeTmplt.
                _lstCodeTmplt = GCodeTemplate.AddRefTemplt(lstTrgtCodeTmplt, _lstCodeTmplt).Cast<CodeTemplate>().ToList();
            }

            return _lstCodeTmplt;
        }

        /// <summary>
        /// Requires a prior Srch or SrchSample; rendering failures log the exception and throw a
        /// new one naming the template ID and the part.
        /// </summary>
        public void CodeGen(CG_Table_Setting setting) {

            // 対象が存在しない場合はすぐに抜ける
            if (_lstCodeTmplt.Count == 0) {
                return;
            }

            // Attached before any rendering, so every code and spec template can read it; the
            // early return above leaves the earlier setting in place.
            _oTableM.setting = setting;

            // 先にテーブル情報
            if (_oCG_Html != null) {
                _oCG_Html.CodeGen();
            }

            // 結果格納領域を設ける
            StringBuilder sb = new StringBuilder();

            // 再帰生成も考慮してカラム情報をすべて生成したものを事前に作っておく
            foreach (var ct in _lstCodeTmplt) {
                CG_Tools.CompleteCodeTemplate(ct);
            }

            // 先に開始、最後に終了
            sb.AppendLine(CG_Tools.MakeHtml_BodyStart(CG_Tools.getCodeTemplateDir()));

            // 2種類以上が対象の場合は目次を追加
            if (_lstCodeTmplt.Count > 1) {
                sb.AppendLine(CG_Tools.MakeHtml_TemplateIndex(_lstCodeTmplt, "T"));
            }

            // テーブルライン
            sb.AppendLine("<table>");

            // 置換結果
            string repResult = null;
            string subDesc = null;
            if (_oTableM != null && _oTableM.tInfo != null) {
                subDesc = string.Format(MSG_TABLE_TARGET, _oTableM.tInfo.g_tbl_nm);
            }

            // 内容
            foreach (var ct in _lstCodeTmplt) {
                w.ShowStatus("[" + ct.id + ":" + ct.title_abbr + "]生成中 ...");

                sb.AppendLine("<tr class='_src_ttl'>");
                sb.AppendLine("<td colspan=2>");
                sb.AppendLine("<h2 style='margin-top: 15px;margin-bottom:8px;' id='" + ct.id + "'>■" + ct.title + "</h2>");
                sb.AppendLine(CG_Tools.MakeHtml_SubDesc(ct,subDesc));
                sb.AppendLine("</td>");
                sb.AppendLine("</tr>");
                sb.AppendLine("<tr class='_src'>");
                sb.AppendLine("<td class='_src _code'>");
                sb.AppendLine(GCG_Tools.MakeHtml_PreStart(ct));
                var preOrDiv = "pre";
                // コード
                if (!string.IsNullOrEmpty(ct.code)) {
                    try {
                        // Cached by template ID plus last_tsStr, so a changed timestamp string
                        // compiles under a new key.
                        repResult = Engine.Razor.RunCompile(ct.code, ct.id + "_" + ct.last_tsStr + ".code", typeof(ModelTable), _oTableM);
                    } catch (Exception err) {
                        String eMsg = "解析異常：" + ct.id + ".code" + "\n" + err.ToString();
                        Log.WriteLine(err.ToString(), Log.MessageType_ERROR);
                        throw new Exception(eMsg);
                    }
                } else {
                    repResult = string.Empty;
                }
                sb.AppendLine(GCG_Tools.ReplaceTagSymbol(repResult, preOrDiv));
                sb.AppendLine("</pre>");
                sb.AppendLine("</td>");
                sb.AppendLine("<td class='_src _spec'>");
                preOrDiv = "pre";
                // 仕様
                if (string.IsNullOrEmpty(ct.spec)) {
                    sb.AppendLine("<pre style=\"margin-top: 0;\">");
                    repResult = string.Empty;
                } else {
                    if (string.IsNullOrEmpty(ct.spec_format)) {
                        sb.AppendLine("<pre class=\"prettyprint lang-none\" style=\"margin-top: 0;\">");
                    } else {
                        preOrDiv = "md";
                        sb.AppendLine("<div class=\"" + ct.spec_format + "\">");
                    }
                    try {
                        repResult = Engine.Razor.RunCompile(ct.spec, ct.id + "_" + ct.last_tsStr + ".spec", typeof(ModelTable), _oTableM);
                    } catch (Exception err) {
                        String eMsg = "解析異常：" + ct.id + ".spec" + "\n" + err.ToString();
                        Log.WriteLine(err.ToString(), Log.MessageType_ERROR);
                        throw new Exception(eMsg);
                    }
                }
                sb.AppendLine(GCG_Tools.ReplaceTagSymbol(repResult, preOrDiv));
                if (string.IsNullOrEmpty(ct.spec) || string.IsNullOrEmpty(ct.spec_format)) {
                    sb.AppendLine("</pre>");
                } else {
                    sb.AppendLine("</div>");
                }
                sb.AppendLine("</td>");
                sb.AppendLine("</tr>");

                // 備考が存在する場合は、マッチしているかチェック
                sb.AppendLine("<tr class='_src_rmk'>");
                sb.AppendLine("<td colspan=2 class='remark'>");
                if (!string.IsNullOrEmpty(ct.remark)) {
                    if (ct.remark.StartsWith("@")) {       // "@"で始まっている場合はRazorの生成対象とする
                        preOrDiv = "pre";
                        try {
                            // Compiled with no model type and no model, so a remark cannot read
                            // the table model.
                            repResult = Engine.Razor.RunCompile(ct.remark, ct.id + "_" + ct.last_tsStr + ".rmk", null, null);
                            sb.AppendLine(GCG_Tools.ReplaceTagSymbol(repResult, preOrDiv, true));
                        } catch (Exception err) {
                            String eMsg = "解析異常：" + ct.id + ".rmk" + "\n" + err.ToString();
                            Log.WriteLine(err.ToString(), Log.MessageType_ERROR);
                            throw new Exception(eMsg);
                        }
                    } else {
                        sb.AppendLine(ct.remark);
                    }
                }
                sb.AppendLine("</td>");
                sb.AppendLine("</tr>");
            }
            sb.AppendLine("</table>");
            sb.AppendLine(GCG_Tools.MakeHtml_BodyEnd());

            // ファイル名もスペックシートに合わせたフォルダと命名規則に則る
            string rslt;
            // An "all" run is named after the table alone. Any other run uses the first template's
            // ID, prefixed by the table name when one was loaded and suffixed "_etc" when several
            // templates matched; for example MAM_LOC, T01 and three templates give
            // MAM_LOC_T01_etc.html.
            if (!_allFlg) {
                string suffix = string.Empty;
                if (_lstCodeTmplt.Count > 1) {           // 2つ以上ある場合は、allではないがサフィックスを付与しておく
                    suffix = "_etc";
                }
                if (string.IsNullOrEmpty(_tblNm)) {
                    rslt = Path.Combine(CG_Tools.getCodeGenDir().FullName, _lstCodeTmplt[0].id + suffix + ".html");
                } else {
                    rslt = Path.Combine(CG_Tools.getCodeGenDir().FullName, _tblNm + "_" + _lstCodeTmplt[0].id + suffix + ".html");
                }
            } else {
                rslt = Path.Combine(CG_Tools.getCodeGenDir().FullName, _tblNm + ".html");
            }

            // BOMが付与されない設定（忘れるとExcelでファイルの内容が正しく表示されない）
            File.WriteAllText(rslt, sb.ToString(), new System.Text.UTF8Encoding(false));
            // Opens the written page with the program associated with .html files.
            Process.Start(rslt);
        }

        /// <summary>
        /// Search parameters for a table target with Key1 "T"; Title formats tblNm, and a null
        /// tblNm gives "TABLE []".
        /// </summary>
        public class SrchParam : CG_Tools.ISrchParam {
            public string tblNm;
            public CG_Table_Setting setting;

            public string Key1 {
                get {
                    return "T";
                }
            }
            public string Title {
                get {
                    return string.Format(CG_Table.MSG_TABLE_TARGET, tblNm);
                }
            }
            public string Target {
                get {
                    return null;
                }
            }
        }
    }

    /// <summary>
    /// Extra values handed to table templates through ModelTable.setting when CodeGen runs.
    /// </summary>
    public class CG_Table_Setting {
        public string tabAlias;
        public string moduleId;
    }
}
