/*
 * Generates an HTML page of code and specification text for one logic-spec operation by running
 * Razor code templates against a ModelLogic. A caller first fills the model through LoadModel or
 * one of the LoadSampleModel overloads, then picks templates with Srch or SrchSample, and finally
 * calls CodeGen, which reads the list those calls left in _lstCodeTmplt. Srch matches templates
 * against the model already held in _oLogicM, not against its own arguments, so the load step must
 * come first. CodeGen writes the page into the code-generation folder as UTF-8 without a byte
 * order mark and opens it with the default program.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Collections.Generic;
using RazorEngine;
using RazorEngine.Configuration;
using RazorEngine.Templating;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BELTETO.MelleLio.DB {
    public class CG_Logic {
        /// <summary>
        /// Format for the sub-description under each section heading and for SrchParam.Title; {0}
        /// takes the logic ID and {1} the operation ID.
        /// </summary>
        public const string MSG_LOGIC_TARGET = "LOGIC [モジュールID：{0}] [オペレーションID：{1}]";

        public Workspace w;
        protected CG_Html _oCG_Html;
        /// <summary>
        /// Set to true only by the three-argument Srch overload; CodeGen uses it to decide whether
        /// the output file name carries the first template's ID.
        /// </summary>
        protected Boolean _allFlg;
        /// <summary>
        /// Templates chosen by the last Srch or SrchSample call; null until one of them runs, and
        /// CodeGen reads its Count without a null check.
        /// </summary>
        protected List<CodeTemplate> _lstCodeTmplt;
        /// <summary>
        /// Model handed to every Razor code and spec template; each Load method replaces it.
        /// </summary>
        protected ModelLogic _oLogicM;
        /// <summary>
        /// Static, so a sample model stored by the three-argument LoadSampleModel is shared by
        /// every CG_Logic instance and reused by the one-argument overload.
        /// </summary>
        protected static ModelLogic _oLogicM_Sample;
        //────────────────────────────────────────

        public CG_Logic(Workspace w, string co_cd) {
            this.w = w;

            // Razor
            CG_Tools.InitRazor();

            // モデル
            _oLogicM = new ModelLogic();
            _oLogicM.co_cd = co_cd;
            _oLogicM.ver = w.MCVer;

            // HTML
            if (!CG_Html.dictExeTs.ContainsKey(string.Empty)
                && !CG_Html.dictExeTs.ContainsKey("T")) {       //”「Lの Htmlが Tから取得済みか”を確認する
                // A companion CG_Html search with key2 "L" is set up only when CG_Html.dictExeTs
                // has neither an empty-string key nor a "T" key; otherwise _oCG_Html stays null
                // and both CodeGen and CodeTmpltTotalCount skip it.
                _oCG_Html = new CG_Html(w);
                _oCG_Html.key2 = "L";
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
        /// Adds this generator's matched templates to those the companion CG_Html found, counting a
        /// missing side as zero; for example 3 logic templates and 2 HTML templates give 5.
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

        /// <summary>論理仕様書の参照情報を返す</summary>
        public LogicSpecSheetInfo lInfo {
            get {
                return _oLogicM.lInfo;
            }
        }

        /// <summary>
        /// Reuses the static sample model when the three-argument overload has stored one, in which
        /// case the co_cd argument is ignored; otherwise builds a sample model with fixed logic and
        /// operation IDs.
        /// </summary>
        public ModelLogic LoadSampleModel(string co_cd) {
            if (_oLogicM_Sample != null) {
                _oLogicM = _oLogicM_Sample;
            } else {
                _oLogicM = new ModelLogic();
                _oLogicM.co_cd = co_cd;
                _oLogicM.ver = w.MCVer;
                _oLogicM.sampleModelFlg = true;
                _oLogicM.lInfo = new LogicSpecSheetInfo();
                // lInfo reads _oLogicM.lInfo, so these assignments land on the LogicSpecSheetInfo
                // created just above.
                lInfo.logicID = "MSBCL0010";
                lInfo.opeID = "Srch01";
            }
            return _oLogicM;
        }
        public ModelLogic LoadSampleModel(LogicSpecSheetInfo oLogicSpecSheetInfo, List<string> lstSheetNm, string co_cd) {
            _oLogicM = new ModelLogic();
            _oLogicM.co_cd = co_cd;
            _oLogicM.ver = w.MCVer;
            _oLogicM.sampleModelFlg = true;
            _oLogicM.lInfo = oLogicSpecSheetInfo;
            _oLogicM.lstSheetNm = lstSheetNm;
            // Stored statically so later calls to LoadSampleModel(string), on this or any other
            // instance, return this same model.
            _oLogicM_Sample = _oLogicM;
            return _oLogicM;
        }
        /// <summary>
        /// Builds a fresh non-sample model; Srch reads its lInfo, so this has to run before Srch
        /// for the same operation.
        /// </summary>
        public ModelLogic LoadModel(LogicSpecSheetInfo oLogicSpecSheetInfo, List<string> lstSheetNm, string co_cd) {
            _oLogicM = new ModelLogic();
            _oLogicM.co_cd = co_cd;
            _oLogicM.ver = w.MCVer;
            _oLogicM.lInfo = oLogicSpecSheetInfo;
            _oLogicM.lstSheetNm = lstSheetNm;
            return _oLogicM;
        }

        /// <summary>
        /// Takes the given templates as they are, with no version, key or reference filtering, and
        /// leaves _allFlg unchanged.
        /// </summary>
        public List<CodeTemplate> SrchSample(List<CodeTemplate> lstTrgtCodeTmplt) {

            // 結果格納領域を設ける
            _lstCodeTmplt = new List<CodeTemplate>();
            foreach (var ct in lstTrgtCodeTmplt) {
                _lstCodeTmplt.Add(ct);
            }
            return _lstCodeTmplt;
        }

        public List<CodeTemplate> Srch(LogicSpecSheetInfo oLogicSpecSheetInfo, List<string> lstSheetNm, bool includeRefFlg) {

            // Searching the full template set marks the run as "all", so CodeGen names the file
            // after the logic and operation IDs alone.
            var lstTrgtCodeTmplt = CG_Tools.ReadCodeTemplatesFromJSON();
            this._allFlg = true;
            return Srch(oLogicSpecSheetInfo, lstSheetNm, includeRefFlg, lstTrgtCodeTmplt);
        }

        /// <summary>
        /// The oLogicSpecSheetInfo and lstSheetNm arguments are not read; matching uses
        /// _oLogicM.lInfo. This overload leaves _allFlg as it is, so a direct call on a new
        /// instance leads to per-template file names. A template is kept only if it passes the
        /// version check, has key1 "L" and a non-empty id, and passes the key1_val and key2 tests
        /// below.
        /// </summary>
        public List<CodeTemplate> Srch(LogicSpecSheetInfo oLogicSpecSheetInfo, List<string> lstSheetNm, bool includeRefFlg, List<CodeTemplate> lstTrgtCodeTmplt) {

            // MCフレームバージョン
            long mc_ver_num = MCVerTools.GetVerNum(this.w.MCVer, true);

            // 結果格納領域を設ける
            _lstCodeTmplt = new List<CodeTemplate>();
            foreach (var ct in lstTrgtCodeTmplt) {

                // MCフレームバージョンが範囲外の場合は出力しない
                if (!ct.CheckVer(mc_ver_num)) {
                    continue;
                }

                // L(論理仕様書)以外を対象外とする
                if (ct.key1 != "L") {
                    continue;
                }

                // ID が空の場合は無視（テンプレートコードでなないと判断）
                if (string.IsNullOrEmpty(ct.id)) {
                    continue;
                }

                // KEY1_VALが空でない場合、条件を満たしているかをチェック
                if (!string.IsNullOrEmpty(ct.key1_val)) {
                    // key1_val matches, ignoring case, when opeBody equals it or ends with it
                    // after ".", "_" or "_LCL", or when opeID contains it; for example key1_val
                    // "Srch" matches opeBody "X.Srch" or "X_LCLSrch", and opeID "Srch01".
                    var matched = false;
                    if (_oLogicM.lInfo.opeBody.Equals(ct.key1_val, StringComparison.OrdinalIgnoreCase)) {
                        matched = true;
                    } else if (_oLogicM.lInfo.opeBody.EndsWith("." + ct.key1_val, StringComparison.OrdinalIgnoreCase)) {
                        matched = true;
                    } else if (_oLogicM.lInfo.opeBody.EndsWith("_" + ct.key1_val, StringComparison.OrdinalIgnoreCase)) {
                        matched = true;
                    } else if (_oLogicM.lInfo.opeBody.EndsWith("_LCL" + ct.key1_val, StringComparison.OrdinalIgnoreCase)) {
                        matched = true;
                    } else if (_oLogicM.lInfo.opeID.IndexOf(ct.key1_val, StringComparison.OrdinalIgnoreCase) >= 0) {
                        matched = true;
                    }
                    if (!matched) {
                        continue;
                    }
                }

                // KEY2が空でない場合、一致するかをチェック
                if (!string.IsNullOrEmpty(ct.key2)) {
                    // Only key2 "B" is recognised, and only for a batch operation; any other
                    // non-empty key2 excludes the template.
                    var matched = false;
                    if (ct.key2 == "B" && _oLogicM.lInfo.isBatch()) {        //バッチ
                        matched = true;
                    }
                    if (!matched) {
                        continue;
                    }
                }

                // 結果に格納
                _lstCodeTmplt.Add(ct);
            }

            if (includeRefFlg) {
                // The full candidate list is passed along with the matches, and the returned
                // sequence, cast back to CodeTemplate, replaces _lstCodeTmplt.
                _lstCodeTmplt = GCodeTemplate.AddRefTemplt(lstTrgtCodeTmplt, _lstCodeTmplt).Cast<CodeTemplate>().ToList();
            }

            return _lstCodeTmplt;
        }

        /// <summary>
        /// Requires a prior Srch or SrchSample. An empty list returns without writing anything. A
        /// failure rendering any template's code, spec or "@" remark logs the full exception and
        /// throws a new one whose message names the template ID and the part.
        /// </summary>
        public void CodeGen() {

            // 対象が存在しない場合はすぐに抜ける
            if (_lstCodeTmplt.Count == 0) {
                return;
            }

            // 先にテーブル情報
            if (_oCG_Html != null) {
                // Runs to completion before any logic template is completed or rendered.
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
                sb.AppendLine(CG_Tools.MakeHtml_TemplateIndex(_lstCodeTmplt, "L"));
            }

            // テーブルライン
            sb.AppendLine("<table>");

            // 置換結果
            string repResult = null;
            string subDesc = null;
            // subDesc stays null when no spec info is loaded and is then passed as null to
            // MakeHtml_SubDesc.
            if (_oLogicM != null && _oLogicM.lInfo != null) {
                subDesc = string.Format(MSG_LOGIC_TARGET, _oLogicM.lInfo.logicID, _oLogicM.lInfo.opeID);
            }

            // 内容
            foreach (var ct in _lstCodeTmplt) {
                w.ShowStatus("[" + ct.id + ":" + ct.title_abbr + "]生成中 ...");

                sb.AppendLine("<tr class='_src_ttl'>");
                sb.AppendLine("<td colspan=2>");
                sb.AppendLine("<h2 style='margin-top: 15px;margin-bottom:8px;' id='" + ct.id + "'>■" + ct.title + "</h2>");
                sb.AppendLine(CG_Tools.MakeHtml_SubDesc(ct, subDesc));
                sb.AppendLine("</td>");
                sb.AppendLine("</tr>");
                sb.AppendLine("<tr class='_src'>");
                sb.AppendLine("<td class='_src _code'>");
                sb.AppendLine(GCG_Tools.MakeHtml_PreStart(ct));
                var preOrDiv = "pre";
                // コード
                if (!string.IsNullOrEmpty(ct.code)) {
                    try {
                        // The cache key joins the template ID and its last_tsStr, so a template
                        // whose timestamp string changes compiles under a new key, while an
                        // unchanged one reuses the template already compiled under its key.
                        repResult = Engine.Razor.RunCompile(ct.code, ct.id + "_" + ct.last_tsStr + ".code", typeof(ModelLogic), _oLogicM);
                    } catch (Exception err) {
                        String eMsg = "解析異常：" + ct.id + ".code" + "\n" + err.ToString();
                        Log.WriteLine(err.ToString(), Log.MessageType_ERROR);
                        throw new Exception(eMsg);
                    }
                } else {
                    // An empty code field still gets the opening from MakeHtml_PreStart and the
                    // closing </pre>, leaving an empty code cell.
                    repResult = string.Empty;
                }
                sb.AppendLine(GCG_Tools.ReplaceTagSymbol(repResult, preOrDiv));
                sb.AppendLine("</pre>");
                sb.AppendLine("</td>");
                sb.AppendLine("<td class='_src _spec'>");
                preOrDiv = "pre";
                // 仕様
                if (string.IsNullOrEmpty(ct.spec)) {
                    // Three spec layouts: no spec gives an empty unstyled pre; a spec without
                    // spec_format gives a prettyprint pre; a spec with spec_format gives a div
                    // whose class is spec_format, with the content passed to ReplaceTagSymbol as
                    // "md".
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
                        repResult = Engine.Razor.RunCompile(ct.spec, ct.id + "_" + ct.last_tsStr + ".spec", typeof(ModelLogic), _oLogicM);
                    } catch (Exception err) {
                        String eMsg = "解析異常：" + ct.id + ".spec" + "\n" + err.ToString();
                        Log.WriteLine(err.ToString(), Log.MessageType_ERROR);
                        throw new Exception(eMsg);
                    }
                }
                sb.AppendLine(GCG_Tools.ReplaceTagSymbol(repResult, preOrDiv));
                // This closing-tag test mirrors the opening choice above, so changing one branch
                // without the other leaves the HTML unbalanced.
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
                            // Remarks compile with no model type and no model, so a remark
                            // template has no ModelLogic to read.
                            repResult = Engine.Razor.RunCompile(ct.remark, ct.id + "_" + ct.last_tsStr + ".rmk", null, null);
                            sb.AppendLine(GCG_Tools.ReplaceTagSymbol(repResult, preOrDiv, true));
                        } catch (Exception err) {
                            String eMsg = "解析異常：" + ct.id + ".rmk" + "\n" + err.ToString();
                            Log.WriteLine(err.ToString(), Log.MessageType_ERROR);
                            throw new Exception(eMsg);
                        }
                    } else {
                        // A remark that does not start with "@" is appended as raw HTML, without
                        // ReplaceTagSymbol.
                        sb.AppendLine(ct.remark);
                    }
                }
                sb.AppendLine("</td>");
                sb.AppendLine("</tr>");
            }
            sb.AppendLine("</table>");
            sb.AppendLine(GCG_Tools.MakeHtml_BodyEnd());

            // By default the file is named after the first template's ID. With spec info, an "all"
            // run gives logicID_opeID.html, and any other run gives logicID_opeID_firstID.html;
            // for example MSBCL0010, Srch01 and template L01 give MSBCL0010_Srch01_L01.html.
            var rslt = Path.Combine(CG_Tools.getCodeGenDir().FullName, _lstCodeTmplt[0].id + ".html");
            if (_oLogicM != null && _oLogicM.lInfo != null) {
                rslt = Path.Combine(CG_Tools.getCodeGenDir().FullName, _oLogicM.lInfo.logicID + "_" + _oLogicM.lInfo.opeID + ".html");
                if (!this._allFlg) {
                    rslt = Path.Combine(CG_Tools.getCodeGenDir().FullName, _oLogicM.lInfo.logicID + "_" + _oLogicM.lInfo.opeID + "_" + _lstCodeTmplt[0].id + ".html");
                }
            }

            // BOMが付与されない設定（忘れるとExcelでファイルの内容が正しく表示されない）
            File.WriteAllText(rslt, sb.ToString(), new System.Text.UTF8Encoding(false));
            // Opens the written page with the program associated with .html files.
            Process.Start(rslt);
        }

        /// <summary>
        /// Search parameters for a logic target, exposed through CG_Tools.ISrchParam with Key1 "L"
        /// and a null Target.
        /// </summary>
        public class SrchParam : CG_Tools.ISrchParam {
            public LogicSpecSheetInfo oLogicSpecSheetInfo;
            public List<string> lstSheetNm;

            public string Key1 {
                get {
                    return "L";
                }
            }
            /// <summary>
            /// Reads oLogicSpecSheetInfo without a null check, so that field must be set before
            /// Title is read.
            /// </summary>
            public string Title {
                get {
                    return string.Format(CG_Logic.MSG_LOGIC_TARGET, oLogicSpecSheetInfo.logicID, oLogicSpecSheetInfo.opeID);
                }
            }
            public string Target {
                get {
                    return null;
                }
            }
        }
    }
}
