/*
 * Helpers for a code-template generator working under the application base directory. A
 * <type>CodeTemplate folder holds JSON definitions and per-template files, and a <type>CodeGen
 * folder receives directory junctions to its subfolders. Templates listed in GCodeTemplates.json
 * are completed by CompleteCodeTemplate. It rereads the .code file when its write time changes and
 * picks up the .desc, .rmk, .spec and .keyword files when present. ReadGlobalVariables fills a
 * static cache of global_variables.cs that ReplaceIncludeGlobalVar splices into code and spec
 * text, so it must run first. The remaining methods build HTML fragments for the template index,
 * section headers and code blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Dapper;
using BELTETO.MelleLio.DB;
using System.IO;
using System.Text.RegularExpressions;

namespace BELTETO.MelleLio.DB
{
    /// <summary>
    /// GCodeGen Tools
    /// </summary>
    public class GCG_Tools
    {
        /// <summary>
        /// Exact text replaced in template code and spec. string.Replace is ordinal, so the marker
        /// must match the template text character for character.
        /// </summary>
        protected static string global_variables_mark = "//__Include(\"global_variables.cs\")__";

        /// <summary>
        /// Cache shared by all callers: the text of global_variables.cs, its write time as
        /// yyMMddHHmmss, and its folder. ReadGlobalVariables sets all three together or clears all
        /// three together.
        /// </summary>
        protected static string src_global_variables;
        protected static string src_global_variables_tsStr;
        protected static string src_global_variables_folder;

        /// <summary>
        /// Code Templateフォルダを取得する
        /// </summary>
        /// <returns></returns>
        public static DirectoryInfo GetCodeTemplateDir(string srcGCGType)
        {
            // A null or empty type uses the base directory itself; otherwise "Foo" gives
            // <base>\FooCodeTemplate. The folder is not created here.
            if (string.IsNullOrEmpty(srcGCGType))
            {
                return new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            }
            else
            {
                return new DirectoryInfo(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, srcGCGType + "CodeTemplate"));
            }
        }

        public static DirectoryInfo GetCodeGenDir(string srcGCGType)
        {
            // Same naming as GetCodeTemplateDir with a CodeGen suffix, but the folder is created
            // when missing, so callers can write into it at once.
            var ret = new DirectoryInfo(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, srcGCGType + "CodeGen"));
            if (!ret.Exists)
            {
                ret.Create();
            }
            return ret;
        }

        public static ProcessStartInfo CreateCmdInfo(string cmd)
        {
            // Both output streams are redirected and decoded as UTF-8. UseShellExecute must be
            // false for redirection to work, and no console window is shown.
            return new ProcessStartInfo("cmd.exe", "/c " + cmd)
            {
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8,
                RedirectStandardError = true,
                StandardErrorEncoding = Encoding.UTF8,
                UseShellExecute = false,
                CreateNoWindow = true
            };
        }

        public static string GetMkLinkJCmdStr(string junctionDir, string sourceDir)
        {
            // Each path is wrapped in double quotes, so paths with spaces stay single arguments.
            return "mklink /J \"" + junctionDir + "\" \"" + sourceDir + "\"";
        }

        public static void CreateCodeGenDirMlinkJ(DirectoryInfo codeTmpltDi, DirectoryInfo codeGenDi)
        {
            // Both listings are taken once before the loop. A template subfolder is linked only
            // when codeGenDi has no subfolder of the same name, compared case-insensitively.
            var lst1 = codeTmpltDi.GetDirectories();
            var lst2 = codeGenDi.GetDirectories();
            Process process = new Process();
            foreach (var o1 in lst1)
            {
                var flg = false;
                foreach (var o2 in lst2)
                {
                    if (string.Equals(o1.Name, o2.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        flg = true;
                        break;
                    }
                }

                if (!flg)
                {
                    string junctionDir = System.IO.Path.Combine(codeGenDi.FullName, o1.Name);
                    String cmd = GetMkLinkJCmdStr(junctionDir, o1.FullName);
                    //コマンドを指定（パスは環境変数経由で渡す）
                    process.StartInfo = CreateCmdInfo(GetMkLinkJCmdStr("%GCG_JUNCTION_DIR%", "%GCG_SOURCE_DIR%"));
                    process.StartInfo.EnvironmentVariables["GCG_JUNCTION_DIR"] = junctionDir;
                    process.StartInfo.EnvironmentVariables["GCG_SOURCE_DIR"] = o1.FullName;
                    //コマンドを実行
                    process.Start();
                    // Standard output is read to the end, then standard error, then WaitForExit,
                    // so ExitCode is read only after the child has finished.
                    String output = process.StandardOutput.ReadToEnd();
                    String error = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    if (process.ExitCode == 0)
                    {
                        Log.WriteLine("[Mklink Success]" + cmd, Log.MessageType_INFO);
                    }
                    else
                    {
                        Log.WriteLine("[Export Fail]" + cmd, Log.MessageType_ERROR);
                        Log.WriteLine(error, Log.MessageType_ERROR);
                        // A non-zero exit code stops the loop with the error text; junctions made
                        // earlier in the loop stay in place.
                        throw new Exception(error);
                    }
                }
            }
            process.Close();
        }

        /// <summary>
        /// Leaf定義Jsonファイルを取得する
        /// </summary>
        /// <param name="srcGCGType"></param>
        /// <param name="formType"></param>
        /// <returns></returns>
        public static FileInfo GetLeafDefJSONFile(string srcGCGType, string formType)
        {
            var oDi = GetCodeTemplateDir(srcGCGType);
            // Only builds the path GCG_Leaf_Def_<formType>.json in the template folder. Existence
            // is not checked here.
            var fi = new FileInfo(System.IO.Path.Combine(oDi.FullName, "GCG_Leaf_Def_" + formType + ".json"));
            return fi;
        }

        /// <summary>
        /// Def定義値Json読取
        /// </summary>
        /// <param name="srcGCGType"></param>
        /// <returns></returns>
        public static List<GCG_Xls_Rpt_Def> ReadFormDefJSON(string srcGCGType)
        {
            var oDi = GetCodeTemplateDir(srcGCGType);
            var fi = new FileInfo(System.IO.Path.Combine(oDi.FullName, "GCG_Rpt_Def.json"));
            List<GCG_Xls_Rpt_Def> ret;
            // A missing GCG_Rpt_Def.json returns null instead of an empty list.
            if (fi.Exists)
            {
                using (var sr = new StreamReader(fi.FullName, Encoding.UTF8))
                {
                    ret = (List<GCG_Xls_Rpt_Def>)new JsonSerializer().Deserialize(sr, typeof(List<GCG_Xls_Rpt_Def>));
                }
            }
            else
            {
                return null;
            }
            return ret;
        }

        /// <summary>
        /// Def定義値Json読取
        /// </summary>
        /// <param name="fi"></param>
        /// <returns></returns>
        public static List<GCG_Xls_Leaf_Def> ReadLeafDefJSON(FileInfo fi)
        {
            // Unlike ReadFormDefJSON, there is no existence check, so a missing file makes
            // StreamReader throw.
            using (var sr = new StreamReader(fi.FullName, Encoding.UTF8))
            {
                var ret = (List<GCG_Xls_Leaf_Def>)new JsonSerializer().Deserialize(sr, typeof(List<GCG_Xls_Leaf_Def>));
                return ret;
            }
        }

        /// <summary>
        /// CodeTmplateデータ（JSON + Code）を読み出す
        /// </summary>
        /// <param name="srcGCGType"></param>
        public static List<GCodeTemplate> ReadCodeTemplatesFromJSON(string srcGCGType)
        {
            return ReadCodeTemplatesFromJSON<GCodeTemplate>(srcGCGType);
        }

        /// <summary>
        /// CodeTmplateデータを指定の型（GCodeTemplate/CodeTemplate）で読み出す
        /// </summary>
        public static List<T> ReadCodeTemplatesFromJSON<T>(string srcGCGType) where T : GCodeTemplate
        {
            var oDi = GCG_Tools.GetCodeTemplateDir(srcGCGType);
            var fi = new FileInfo(System.IO.Path.Combine(oDi.FullName, "GCodeTemplates.json"));
            using (var sr = new StreamReader(fi.FullName, Encoding.UTF8))
            {
                var lst = (List<T>)new JsonSerializer().Deserialize(sr, typeof(List<T>));
                // fileDefSeq records each template's 1-based position in the JSON array; three
                // entries get 1, 2 and 3.
                for (int i = 1; i <= lst.Count; i++)
                {
                    lst[i - 1].fileDefSeq = i;
                }
                return lst;
            }
        }

        public static string GetCatalog(string title)
        {
            // Text before the first "・" is the catalog, e.g. "A・B" gives "A". A title without "・",
            // or starting with it (index 0), is returned whole.
            if (title.IndexOf("・") > 0) { return title.Substring(0, title.IndexOf("・")); }
            else { return title; }
        }

        public static void GetTitleAbbr(GCodeTemplate oCodeTemplate, out string catalog, out string section, out string title_abbr, out bool hasExtendCode)
        {
            catalog = string.Empty;
            section = string.Empty;
            title_abbr = oCodeTemplate.title;
            hasExtendCode = false;
            // A template without an id keeps its full title, with empty catalog and section.
            if (string.IsNullOrEmpty(oCodeTemplate.id)) return;
            // Up to two "・" separators are split off: "A・B・C" gives catalog "A", section "B" and
            // title "C". With one separator, only the catalog is set.
            int catalogIndex = title_abbr.IndexOf("・");
            if (catalogIndex > 0)
            {
                catalog = title_abbr.Substring(0, catalogIndex);
                title_abbr = title_abbr.Substring(catalogIndex + 1);
                catalogIndex = title_abbr.IndexOf("・");
                if (catalogIndex > 0)
                {
                    section = title_abbr.Substring(0, catalogIndex);
                    title_abbr = title_abbr.Substring(catalogIndex + 1);
                }
            }
            // The <sup>Ex</sup> mark, matched case-insensitively, sets hasExtendCode and is
            // removed from the title. Because the check is > 0, a mark at position 0 is not
            // detected.
            if (title_abbr.IndexOf("<sup>Ex</sup>", StringComparison.OrdinalIgnoreCase) > 0)
            {
                hasExtendCode = true;
                title_abbr = Regex.Replace(title_abbr, "<sup>Ex</sup>", string.Empty, RegexOptions.IgnoreCase);
            }
            title_abbr = title_abbr.Trim();
        }

        /// <summary>
        /// CodeTemplateファイルを取得する
        /// </summary>
        /// <param name="id"></param>
        /// <param name="ext"></param>
        /// <returns></returns>
        public static FileInfo GetCodeTemplate(string srcGCGType, string id, string ext)
        {
            // Template files are named <id>.<ext> in the template folder, e.g. id T1 with ext code
            // gives T1.code.
            string fileName = id + "." + ext;
            return new FileInfo(System.IO.Path.Combine(GCG_Tools.GetCodeTemplateDir(srcGCGType).FullName, fileName));
        }

        /// <summary>
        /// 指定Idのチェンプレートデータを取得する
        /// </summary>
        /// <param name="lst"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static GCodeTemplate GetCodeTemplate(IEnumerable<GCodeTemplate> lst, string id)
        {
            foreach (var o in lst)
            {
                // Returns the first template whose id matches by ordinal, case-sensitive
                // comparison, or null when none does.
                if (o.id == id)
                {
                    return o;
                }
            }
            return null;
        }

        /// <summary>
        /// ファイルの内容と更新日時を取得する
        /// </summary>
        /// <param name="id"></param>
        /// <param name="ext"></param>
        /// <returns></returns>
        public static string ReadCodeTemplate(string srcGCGType, string id, string ext, out string timestampStr, string chkTimestampStr = null)
        {
            string contents = null;
            timestampStr = string.Empty;

            var oDi = GCG_Tools.GetCodeTemplateDir(srcGCGType);
            string fileName = id + "." + ext;
            FileInfo fi = new FileInfo(System.IO.Path.Combine(oDi.FullName, fileName));//テンプレートフォルダ
            if (fi.Exists && chkTimestampStr != timestampStr)
            {
                contents = System.IO.File.ReadAllText(fi.FullName, System.Text.Encoding.UTF8);
                // The timestamp is set only when the file is read, so it stays empty whenever
                // contents is null.
                timestampStr = fi.LastWriteTime.ToString("yyMMddHHmmss");
            }
            return contents;
        }

        /// <summary>
        /// グローバル変数の値を読み取り
        /// </summary>
        /// <param name="di"></param>
        public static void ReadGlobalVariables(DirectoryInfo di)
        {
            FileInfo fi = new FileInfo(System.IO.Path.Combine(di.FullName, "global_variables.cs"));//テンプレートフォルダ
            if (fi.Exists)
            {
                // The file is reread only when the folder or its write time changes; write times
                // are compared at one-second resolution.
                if (src_global_variables_folder != di.FullName || src_global_variables_tsStr != fi.LastWriteTime.ToString("yyMMddHHmmss"))
                {
                    src_global_variables_tsStr = fi.LastWriteTime.ToString("yyMMddHHmmss");
                    src_global_variables = System.IO.File.ReadAllText(fi.FullName, System.Text.Encoding.UTF8);
                    src_global_variables_folder = di.FullName;
                }
            }
            else
            {
                // A missing file clears the cache, which makes ReplaceIncludeGlobalVar return text
                // unchanged.
                src_global_variables = null;
                src_global_variables_tsStr = null;
                src_global_variables_folder = null;
            }
        }

        /// <summary>
        /// コードテンプレートを取得する際、//__Include("global_variables.cs")__
        /// は、grobal変数の文字列に置き換える
        /// </summary>
        public static string ReplaceIncludeGlobalVar(string src)
        {
            // Depends on ReadGlobalVariables having filled the cache. With no cached text, or
            // empty input, the input is returned as is.
            if (string.IsNullOrEmpty(src) || string.IsNullOrWhiteSpace(src_global_variables))
            {
                return src;
            }

            return src.Replace(global_variables_mark, src_global_variables);
        }

        /// <summary>
        /// テンプレートの各ファイルを読み込んで内容を補完する
        /// </summary>
        /// <param name="srcGCGType"></param>
        /// <param name="temp"></param>
        /// <returns></returns>
        public static bool CompleteCodeTemplate(string srcGCGType, GCodeTemplate temp)
        {
            {
                FileInfo fi = GCG_Tools.GetCodeTemplate(srcGCGType, temp.id, "code");
                if (fi.Exists)
                {
                    // The code file is reread only when its timestamp differs from the one stored
                    // on temp. Global variables are refreshed from the same folder first, so the
                    // marker is replaced with current text.
                    if (temp.tsStr != fi.LastWriteTime.ToString("yyMMddHHmmss"))
                    {
                        GCG_Tools.ReadGlobalVariables(fi.Directory);
                        temp.code = System.IO.File.ReadAllText(fi.FullName, System.Text.Encoding.UTF8);
                        temp.code = GCG_Tools.ReplaceIncludeGlobalVar(temp.code);
                        temp.tsStr = fi.LastWriteTime.ToString("yyMMddHHmmss");
                    }
                }
                else
                {
                    // A missing .code file returns false before any optional file is read.
                    return false;
                }

            }
            {
                string contents, tsStr;
                // Each optional file overwrites its field only when ReadCodeTemplate returns text,
                // so a missing file keeps the earlier value and timestamp.
                contents = GCG_Tools.ReadCodeTemplate(srcGCGType, temp.id, "desc", out tsStr, temp.tsStr_desc);
                if (contents != null)
                {
                    temp.desc = contents;
                    temp.tsStr_desc = tsStr;
                }
                contents = GCG_Tools.ReadCodeTemplate(srcGCGType, temp.id, "rmk", out tsStr, temp.tsStr_rmk);
                if (contents != null)
                {
                    temp.remark = contents;
                    temp.tsStr_rmk = tsStr;
                }
                contents = GCG_Tools.ReadCodeTemplate(srcGCGType, temp.id, "spec", out tsStr, temp.tsStr_spec);
                if (contents != null)
                {
                    // Only spec, besides code, gets the include marker replaced, using whatever
                    // cache the last ReadGlobalVariables call left.
                    temp.spec = GCG_Tools.ReplaceIncludeGlobalVar(contents);
                    temp.tsStr_spec = tsStr;
                }
                contents = GCG_Tools.ReadCodeTemplate(srcGCGType, temp.id, "keyword", out tsStr, temp.tsStr_keyword);
                if (contents != null)
                {
                    temp.keyword = contents;
                    temp.tsStr_keyword = tsStr;
                }
            }
            return true;
        }

        /// <summary>
        /// テキトーに変換→けっこうきつい。
        /// </summary>
        /// <param name="code"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        public static string ReplaceTagSymbol(string code, string mode, bool replaceBrFlg = false)
        {
            //まず、ポインタに影響を及ぼさないように、改行を除く空白文字を削除する
            code = CG_Html.DelNoLineBreak(code);
            code = CG_Html.DelEmptyLine(code);

            // In "pre" mode, < and > become &lt; and &gt; via regexes that keep the preceding
            // character through $1.
            if (mode == "pre")
            {
                //「<」 → 「&lt;」// 1文字前の文字が「＊／＊」（C式のコメント記号）の場合、変換しない。
                code = CG_Tools.colde_lt.Replace(code, "$1&lt;"); //先行文字を残して置かないと、正規表現の効率が落ちる。
                code = CG_Tools.colde_gt.Replace(code, "$1&gt;");
            }
            // In "md" mode, backslash-escaped brackets are first turned into plain brackets, then
            // the same regex escaping as "pre" is applied.
            if (mode == "md")
            {
                //md内容の<タグ＞を一応＜と＞に変換する(「html」中にある、＜＞は勝手に変換したくない。なので、htmlにしてから、再度、変換されないように「＼」をつけた文字を考慮しなければならない
                code = code.Replace("\\<", "<").Replace("\\>", ">");
                code = CG_Tools.colde_lt.Replace(code, "$1&lt;"); //先行文字を残して置かないと、正規表現の効率が落ちる。
                code = CG_Tools.colde_gt.Replace(code, "$1&gt;");
            }
            // For "html" and "pre", the text is split on any line ending, handled per line, and
            // rejoined with Environment.NewLine, so mixed endings become uniform.
            if (mode == "html" || mode == "pre")
            {
                //<html> ～ </html> の範囲外の行にのみ、改行タグを付ける。
                string[] arr = code.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
                bool flg = false;
                for (int i = 0; i < arr.Length; i++)
                {
                    var val = arr[i];


                    if (replaceBrFlg)
                    {
                        // With replaceBrFlg, <br> is appended to lines outside a block opened by
                        // \<html\> and closed by \</html\>. The opening line gets none unless it
                        // also closes the block, and a closing line gets one only if text follows
                        // the close mark.
                        if (!flg && val.IndexOf("\\<html\\>") >= 0)
                        {
                            flg = true;
                        }
                        if (!flg)
                        {
                            val = val + "<br>";
                        }
                        else
                        {
                            if (val.IndexOf("\\</html\\>") >= 0)
                            {
                                if (!val.EndsWith("\\</html\\>"))
                                {
                                    //＜／html＞の後ろに文字が続く場合は改行を付ける
                                    val += "<br>";
                                }
                                flg = false;
                            }
                        }
                    }

                    //「＼＜」の場合「＜」にする。
                    //「＼＞」の場合「＞」にする。
                    val = val.Replace("\\<", "<").Replace("\\>", ">");

                    // Unescaping happens after the block test, which therefore has to match the
                    // escaped forms.
                    arr[i] = val;
                }
                code = String.Join(Environment.NewLine, arr);
            }
            return code;
        }

        /// <summary>
        /// インデックス用のHTMLを作成する。
        /// </summary>
        /// <param name="lstCdTemplate"></param>
        /// <param name="refFlg">補足追加リンクを貼る</param>
        /// <returns></returns>
        public static string MakeHtml_TemplateIndex(IEnumerable<GCodeTemplate> lstCdTemplate, bool refFlg, string refhtml_key2, bool popupStyle = false)
        {
            StringBuilder sb = new StringBuilder();
            string catalog = string.Empty;
            string oldcatalog = string.Empty;
            sb.AppendLine("<a href='#index' class='hi-mkj'></a>");
            sb.AppendLine("<ol id='index'>");
            foreach (var tmp in lstCdTemplate)
            {
                // A heading is emitted whenever the catalog differs from the previous template's,
                // so templates must be ordered by catalog or a heading repeats.
                catalog = GCG_Tools.GetCatalog(tmp.title);

                if (oldcatalog != catalog)
                {
                    if (!string.IsNullOrEmpty(oldcatalog))
                    {
                        sb.AppendLine("</ul>");
                    }
                    oldcatalog = catalog;
                    sb.AppendLine("<li>" + catalog + "</li>");
                    sb.AppendLine("<ul>");
                }

                string title = tmp.title;
                // The "catalog・" prefix is cut from the link text, e.g. "A・B" shows "B". A title
                // without a separator equals its catalog and is shown whole.
                if (catalog.Length < title.Length)
                {
                    title = title.Substring(catalog.Length + 1);
                }

                string desc = tmp.desc;
                if (!popupStyle)
                {
                    sb.Append("<li><a href='#" + tmp.id + "'");
                    if (!string.IsNullOrEmpty(desc))
                    {
                        sb.Append(" title='" + desc + "'");
                    }
                    sb.AppendLine(">" + title + "</a></li>");
                }
                else
                {
                    // Popup style opens <id>.html through a popup call and omits the desc tooltip
                    // and the reference link.
                    sb.AppendLine("<li><a onclick=\"popup('" + tmp.id + ".html')\">" + title + "</a></li>");
                }
            }
            sb.AppendLine("</ul>");
            sb.AppendLine("</ol>");

            if (!popupStyle)
            {
                if (refFlg)
                {
                    string link = "ReferenceIndex.html";
                    if (!string.IsNullOrEmpty(refhtml_key2))
                    {
                        // A key such as "x" points the reference link to ReferenceIndex_x.html
                        // instead of ReferenceIndex.html.
                        link = "ReferenceIndex_" + refhtml_key2 + ".html";
                    }
                    sb.AppendLine("　Append. <a class='a' onclick=\"popup('" + link + "')\">補足情報</a>");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// INDEX.HTMLセクションのHTML作成
        /// </summary>
        /// <param name="temp"></param>
        public static string MakeHtml_SubDesc(GCodeTemplate temp, string target)
        {
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(temp.desc))
            {
                sb.Append("<span class='desc'>" + temp.desc + "</span>");
            }
            // The version range and template id are always shown; target is appended only when
            // given.
            sb.Append("<span class='remark'>適用バージョン : " + temp.ver_from + " ～ " + temp.ver_to + "&nbsp;&nbsp;&nbsp;&nbsp;テンプレートID : " + temp.id);
            if (!string.IsNullOrEmpty(target))
            {
                sb.Append("&nbsp;&nbsp;&nbsp;&nbsp;" + target);
            }
            sb.Append("</span>");
            // Both copy controls target the element id code_<id>, which MakeHtml_PreStart gives to
            // the code block.
            sb.Append("&nbsp;&nbsp;&nbsp;&nbsp<button onclick=\"copyToClipboard('code_" + temp.id + "')\"> Copy Code </button>");
            sb.Append("&nbsp;<span class='left-align2' style='top:5px' title='テンプレートをクリックボードにコピー' onclick=\"copyToClipboard('code_" + temp.id + "', 3)\"></span>");
            return sb.ToString();
        }

        /// <summary>
        /// Codeタグの開始ＨＴＭＬ
        /// </summary>
        /// <param name="temp"></param>
        /// <returns></returns>
        public static string MakeHtml_PreStart(GCodeTemplate temp)
        {
            string lang = "lang-java";
            if (!string.IsNullOrWhiteSpace(temp.lang))
            {
                lang = temp.lang;
            }
            // The language class defaults to lang-java when the template has none.
            return "<pre class=\"prettyprint " + lang + " linenums\" style=\"margin-top: 0;\" id=\"code_" + temp.id + "\">";
        }

        /// <summary>
        /// 閉じ表記
        /// </summary>
        /// <returns></returns>
        public static string MakeHtml_BodyEnd()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("</body>");
            sb.AppendLine("</html>");
            return sb.ToString();
        }
    }
}
