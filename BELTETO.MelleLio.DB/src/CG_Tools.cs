/*
 * Helpers for Razor code generation whose templates sit directly under the application folder.
 * Each wrapper passes the same fixed GCG type to GCG_Tools, so locating, reading and indexing
 * templates all share one folder layout. InitRazor sets up the shared Razor engine once,
 * MakeHtml_BodyStart writes the start of an HTML page that pulls in the template folder's
 * stylesheets and scripts, and getTitleText strips markup from titles. The two regexes match an
 * angle bracket that has no backslash before it; their empty capture group lets the replacement
 * "$1&lt;" turn "a<b" into "a&lt;b" while "a\<b" stays as it is.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using RazorEngine;
using RazorEngine.Configuration;
using RazorEngine.Templating;

namespace BELTETO.MelleLio.DB
{
    /// <summary>
    /// CodeGen Tools（GCG種別なし：テンプレートはアプリケーションフォルダ直下）
    /// </summary>
    public static class CG_Tools
    {
        /// <summary>コード生成の検索パラメータ（テーブル・ロジック・パネル・XLSレポート）</summary>
        public interface ISrchParam
        {
            string Key1 { get; }
            string Title { get; }
            string Target { get; }
        }

        /// <summary>「\」の付いていない「&lt;」（置換は "$1&amp;lt;"）</summary>
        public static readonly Regex colde_lt = new Regex(@"(?<!\\)()<");
        /// <summary>「\」の付いていない「&gt;」（置換は "$1&amp;gt;"）</summary>
        public static readonly Regex colde_gt = new Regex(@"(?<!\\)()>");

        /// <summary>GCG種別（空：アプリケーションフォルダ直下）</summary>
        const string srcGCGType = "";
        /// <summary>
        /// Set after the first setup, so later InitRazor calls return at once and Engine.Razor is
        /// replaced only the first time.
        /// </summary>
        static bool _razorInited;

        /// <summary>
        /// Razorの初期化：生成結果はコードなのでHTMLエンコードしない
        /// </summary>
        public static void InitRazor()
        {
            if (_razorInited) return;
            var config = new TemplateServiceConfiguration();
            // With encoding on, a value such as "List<int>" written by a template would come out
            // as "List&lt;int&gt;".
            config.DisableEncoding = true;
            // Lets templates use the model classes of this namespace, such as ModelTable, without
            // qualifying them.
            config.Namespaces.Add("BELTETO.MelleLio.DB");
            Engine.Razor = RazorEngineService.Create(config);
            _razorInited = true;
        }

        public static DirectoryInfo getCodeTemplateDir()
        {
            return GCG_Tools.GetCodeTemplateDir(srcGCGType);
        }

        public static DirectoryInfo getCodeGenDir()
        {
            return GCG_Tools.GetCodeGenDir(srcGCGType);
        }

        public static List<CodeTemplate> ReadCodeTemplatesFromJSON()
        {
            return GCG_Tools.ReadCodeTemplatesFromJSON<CodeTemplate>(srcGCGType);
        }

        public static bool CompleteCodeTemplate(GCodeTemplate temp)
        {
            return GCG_Tools.CompleteCodeTemplate(srcGCGType, temp);
        }

        public static FileInfo GetCodeTemplate(string id, string ext)
        {
            return GCG_Tools.GetCodeTemplate(srcGCGType, id, ext);
        }

        public static string ReadCodeTemplate(string id, string ext, out string timestampStr, string chkTimestampStr = null)
        {
            return GCG_Tools.ReadCodeTemplate(srcGCGType, id, ext, out timestampStr, chkTimestampStr);
        }

        public static CodeTemplate GetCodeTemplate(List<CodeTemplate> lst, string id)
        {
            return (CodeTemplate)GCG_Tools.GetCodeTemplate(lst, id);
        }

        /// <summary>
        /// インデックス用のHTML（補足情報 ReferenceIndex[_key2].html へのリンク付き）
        /// </summary>
        public static string MakeHtml_TemplateIndex(List<CodeTemplate> lstCdTemplate, string refhtml_key2, bool popupStyle = false)
        {
            return GCG_Tools.MakeHtml_TemplateIndex(lstCdTemplate, true, refhtml_key2, popupStyle);
        }

        public static string MakeHtml_SubDesc(GCodeTemplate temp, string target)
        {
            return GCG_Tools.MakeHtml_SubDesc(temp, target);
        }

        /// <summary>
        /// 開始表記：テンプレートフォルダのCSS・JavaScriptを読み込む
        /// </summary>
        public static string MakeHtml_BodyStart(DirectoryInfo codeTempDi)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<!DOCTYPE html>");
            sb.AppendLine("<html>");
            sb.AppendLine("<head>");
            sb.AppendLine("<meta charset='utf-8'>");
            // A missing template folder still yields a valid head holding only the charset meta
            // tag.
            if (codeTempDi.Exists)
            {
                foreach (FileInfo fi in codeTempDi.GetFiles("*.css"))
                {
                    sb.AppendLine("<link rel='stylesheet' type='text/css' href='" + new Uri(fi.FullName).AbsoluteUri + "'>");
                }
                foreach (FileInfo fi in codeTempDi.GetFiles("*.js"))
                {
                    sb.AppendLine("<script type='text/javascript' src='" + new Uri(fi.FullName).AbsoluteUri + "'></script>");
                }
            }
            sb.AppendLine("</head>");
            // PR.prettyPrint runs only when a loaded script has defined window.PR. The body and
            // html elements are left open for the caller to fill and close.
            sb.AppendLine("<body onload='if (window.PR) PR.prettyPrint();'>");
            return sb.ToString();
        }

        /// <summary>
        /// タイトルの表示用テキスト（「&lt;sup&gt;Ex&lt;/sup&gt;」等のタグを除く）
        /// </summary>
        public static string getTitleText(string title)
        {
            if (string.IsNullOrEmpty(title)) return title;
            // The "<sup>Ex</sup>" alternative is tried first, so that marker is dropped together
            // with its text, while other tags lose only the tag itself. For example,
            // "Name<sup>Ex</sup>" gives "Name", and "<b>Name</b> " also gives "Name".
            return Regex.Replace(title, "<sup>Ex</sup>|<[^>]*>", string.Empty, RegexOptions.IgnoreCase).Trim();
        }
    }
}
