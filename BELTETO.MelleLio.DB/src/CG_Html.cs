/*
 * Selects code templates read from JSON and renders each one's code, spec and remark through
 * RazorEngine into an HTML page named after its id, then writes or opens an index page. A Srch
 * call must run before CodeGen: it fills _lstCodeTmplt with the search result and
 * _lstCodeTmplt_Make with the templates to render, and CodeGen reads both. The static lstRslt and
 * dictExeTs records are shared by every instance until InitRsltInfo resets them, and they decide
 * what is rerendered and whether the full-set pass runs again. The rest of the class is static
 * helpers called from templates: span builders that write backslash-escaped tags, and lookups in
 * Dictionary<string, object> models.
 */
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.IO;
using System.Web;
using System;
using RazorEngine.Templating;

namespace BELTETO.MelleLio.DB
{
    /// <summary>
    /// 分析準備用 HTML 生成
    /// </summary>
    public class CG_Html
    {
        #region -- singleton --
        /// <summary>
        /// Shared instance created once by InitSingleton; the static GetMetaInfo reads through it.
        /// </summary>
        protected static CG_Html singleton;
        /// <summary>
        /// Creates the instance only on the first call, but every call replaces its workspace, so
        /// the latest workspace passed wins. It uses the parameterless constructor, so
        /// CG_Tools.InitRazor is not run on this path.
        /// </summary>
        public static void InitSingleton(Workspace w)
        {
            if (singleton == null)
            {
                singleton = new CG_Html();
            }

            singleton.w = w;
        }
        #endregion

        #region -- public メソッド --
        public static MetaSpecInfo GetMetaInfo(string meta)
        {
            // Requires InitSingleton to have run first; the lookup goes to the workspace last
            // given to it.
            return singleton.w.GetMetaInfo( meta );
        }

        /// <summary>
        /// Keys of the form id_last_tsStr, added by MakeHtmlPerCodeTmplt after a template's code
        /// compiles. CodeGen skips a template whose key is here and whose file exists, so a
        /// template is rendered at most once per timestamp until InitRsltInfo clears this list.
        /// </summary>
        protected static List<string> lstRslt = new List<string>();
        /// <summary>
        /// Run times keyed by "H", set by the first search with no key2, and by key2, set by
        /// CodeGen after a full search. The "H" entry is what stops Srch from rerunning its
        /// full-set pass.
        /// </summary>
        public static Dictionary<string, DateTime> dictExeTs = new Dictionary<string, DateTime>();
        /// <summary>
        /// Resets both shared records, so the next Srch with empty key2 reruns the full-set pass
        /// and the next CodeGen rerenders every selected template.
        /// </summary>
        public static void InitRsltInfo()
        {
            lstRslt = new List<string>();
            dictExeTs = new Dictionary<string, DateTime>();
        }
        #endregion


        #region -- privateメンバー --
        /// <summary>
        /// Workspace supplying the version used for filtering and the status display.
        /// </summary>
        public Workspace w;

        /// <summary>
        /// Set only by the parameterless Srch; CodeGen uses it to choose between opening a single
        /// page and writing an index page, and to stamp dictExeTs.
        /// </summary>
        protected bool _allFlg = false;
        protected List<CodeTemplate> _lstCodeTmplt; // JSON から読み込んだ html を生成するテンプレート（コードテンプレート）の一覧。
        protected List<CodeTemplate> _lstCodeTmplt_Make; // AAA_all.html も含めて html を生成するコードテンプレートの一覧。

        /// <summary>
        /// Holds the make list built by the full-set pass for exactly one following filter run,
        /// which keeps that list instead of resetting it and then sets this back to null.
        /// </summary>
        private List<CodeTemplate> _lstCodeTmplt_H_ALL = null;
        #endregion


        #region -- constructor --
        /// <summary>
        /// Leaves w unset and does not call CG_Tools.InitRazor; InitSingleton assigns w afterwards.
        /// </summary>
        public CG_Html() { }

        public CG_Html( Workspace w )
        {
            this.w = w;

            // Prepares RazorEngine before MakeHtmlPerCodeTmplt compiles any template text.
            CG_Tools.InitRazor();
        }
        #endregion


        #region -- public properties --
        /// <summary>
        /// CODE TEMPLATE html ファイル数
        /// </summary>
        /// <returns></returns>
        public int CodeTmpltTotalCount
        {
            get
            {
                // Counts the templates CodeGen will render, including referenced ones added by
                // Srch; zero before any search has built the list.
                int cnt = 0;

                if ( _lstCodeTmplt_Make != null )
                {
                    cnt += _lstCodeTmplt_Make.Count;
                }


                return cnt;
            }
        }
        #endregion

        #region -- public メソッド --
        /// <summary>
        /// JSON ファイルを読込、検索。HTML 出力対象のテンプレートを返す。
        /// </summary>
        /// <param name="timeChkFlg"></param>
        /// <param name="includeRefFlg">参照先のテンプレートも含める</param>
        /// <returns></returns>
        public List<CodeTemplate> Srch( bool timeChkFlg = false, bool includeRefFlg = false )
        {
            // i. 読込

            List<CodeTemplate> A_lstCodeTmplt = CG_Tools.ReadCodeTemplatesFromJSON(); // Read

            // Marks a full run, which later makes CodeGen write an index page instead of opening a
            // single template page, and makes it stamp dictExeTs.
            _allFlg = true;

            // Runs the filter with the given timeChkFlg; it fills both _lstCodeTmplt and
            // _lstCodeTmplt_Make.
            List<CodeTemplate> lst = this.Srch( A_lstCodeTmplt, timeChkFlg );
            if ( includeRefFlg )
            {
                // 参照先のテンプレートを加え、未生成のものは生成対象にする
                _lstCodeTmplt = GCodeTemplate.AddRefTemplt( A_lstCodeTmplt, lst ).Cast<CodeTemplate>().ToList();
                // Only templates added by AddRefTemplt are visited. Each goes to the make list if
                // it is complete and its id is not there yet, so referenced pages are built even
                // though the filter did not select them.
                foreach ( CodeTemplate ct in _lstCodeTmplt.Except( lst ) )
                {
                    if ( CG_Tools.CompleteCodeTemplate( ct ) && CG_Tools.GetCodeTemplate( _lstCodeTmplt_Make, ct.id ) == null )
                    {
                        _lstCodeTmplt_Make.Add( ct );
                    }
                }
            }
            // With includeRefFlg this list includes the referenced templates; otherwise it is the
            // filter result.
            return _lstCodeTmplt;
        }

        /// <summary>
        /// ii. 検索
        /// </summary>
        /// <param name="lstTrgtCodeTmplt"></param>
        /// <param name="timeChkFlg"></param>
        /// <returns></returns>
        public List<CodeTemplate> Srch( List<CodeTemplate> lstTrgtCodeTmplt, bool timeChkFlg = true )
        {
            // First call with no key2 filter since InitRsltInfo. Recording "H" before the
            // recursive call makes that call skip this block, so recursion stops after one level.
            // The inner call filters all templates with timeChkFlg true, and its make list is kept
            // in _lstCodeTmplt_H_ALL.
            if ( !CG_Html.dictExeTs.ContainsKey( "H" ) && string.IsNullOrEmpty(key2) )
            {
                CG_Html.dictExeTs["H"] = DateTime.Now;

                var lstCodeTmplt_H = CG_Tools.ReadCodeTemplatesFromJSON();

                Srch( lstCodeTmplt_H );
                _lstCodeTmplt_H_ALL = _lstCodeTmplt_Make;
            }

            // Numeric form of the workspace version, which each template's CheckVer compares
            // against.
            long nVerNum = MCVerTools.GetVerNum( w.MCVer, true );

            _lstCodeTmplt = new List<CodeTemplate>();
            // The normal case starts an empty make list. Right after the full-set pass the list is
            // kept instead. Templates that pass found stale are then rendered by the next CodeGen
            // together with this run's selection, and the id check below prevents duplicates.
            if (_lstCodeTmplt_H_ALL == null)
            {
                _lstCodeTmplt_Make = new List<CodeTemplate>();
            }
            else
            {
                _lstCodeTmplt_H_ALL = null;
            }


            foreach ( CodeTemplate ct in lstTrgtCodeTmplt ) // Search
            {
                if ( !ct.CheckVer( nVerNum ) )
                {
                    continue;
                }

                // Only templates whose key1 is "H" are handled here.
                if ( ct.key1 != "H" ) // 処理区分
                {
                    continue;
                }

                // With a key2 filter, templates with a different key2 are dropped, compared
                // ignoring case. Templates with no key2 pass for any filter value.
                if ( !string.IsNullOrEmpty( key2 ) )
                {
                    if ( !string.IsNullOrEmpty( ct.key2 ) )
                    {
                        if ( !string.Equals( ct.key2, key2, StringComparison.OrdinalIgnoreCase ) ) // 機能区分
                        {
                            continue;
                        }
                    }
                }


                // Incomplete templates are neither listed nor rendered.
                if ( !CG_Tools.CompleteCodeTemplate( ct ) )
                {
                    continue;
                }

                if ( timeChkFlg ) // 作成済み html ファイルの最終更新時刻が、ソースである CODE TEMPLATE の last_tsStr の値以降であれば、生成対象として選択しない。
                {
                    FileInfo fi = new FileInfo( Path.Combine( CG_Tools.getCodeGenDir().FullName, ct.id + ".html" ) ); // 出力先フォルダにある HTML ファイル


                    if ( fi.Exists )
                    {
                        // The file time is formatted as yyMMddHHmmss and compared with last_tsStr
                        // as text. This follows time order only when last_tsStr uses the same
                        // layout. A file stamp that sorts equal to or after the template's stamp
                        // means the page is current.
                        if ( string.Compare( fi.LastWriteTime.ToString("yyMMddHHmmss"), ct.last_tsStr ) >= 0 )
                        {
                            _lstCodeTmplt.Add( ct ); // 検索結果としてのみ記録、生成対象としない
                            continue;
                        }
                    }
                }

                // The id check keeps a template from being added twice when the make list was
                // carried over from the full-set pass.
                if ( CG_Tools.GetCodeTemplate( _lstCodeTmplt_Make, ct.id ) == null )
                {
                    _lstCodeTmplt_Make.Add( ct ); // AAA_all.html に使わないものに関しては、ここで分けても実質よしあしはない
                }

                _lstCodeTmplt.Add( ct );
            }

            return _lstCodeTmplt;
        }

        /// <summary>
        /// iii. 出力
        /// </summary>
        public void CodeGen()
        {
            // Returns on an empty search result even when the make list holds referenced or
            // carried-over templates.
            if ( _lstCodeTmplt.Count == 0 ) // 出力対象無しのケース
            {
                return;
            }

            foreach ( CodeTemplate temp in _lstCodeTmplt_Make )
            {
                w.ShowStatus( "[" + temp.id + ":" + temp.title_abbr + "]生成中 ..." );

                string strFulPathNew = Path.Combine( CG_Tools.getCodeGenDir().FullName, temp.id + ".html" );

                // Renders when the page file is missing or this id and timestamp have not been
                // compiled since InitRsltInfo. A template with empty code never gets a key in
                // lstRslt, so it is rendered on every run.
                if ( !new FileInfo( strFulPathNew ).Exists || !lstRslt.Contains( temp.id + "_" + temp.last_tsStr ) )
                {
                    MakeHtmlPerCodeTmplt( CG_Tools.getCodeTemplateDir(), temp, strFulPathNew );
                }
            }

            if ( _allFlg )
            {
                // Records when this filter value last completed a full run.
                dictExeTs[key2] = DateTime.Now;
            }


            // A run that did not come from the parameterless Srch and found exactly one template
            // opens that template's page directly. Every other case writes an index page.
            if ( !this._allFlg && this._lstCodeTmplt.Count == 1 )
            {
                string strId = this._lstCodeTmplt[0].id;
                string strFulPathNew = Path.Combine( CG_Tools.getCodeGenDir().FullName, strId + ".html" );

                System.Diagnostics.Process.Start( strFulPathNew );
            }
            else
            {
                StringBuilder sb_All = new StringBuilder();

                sb_All.AppendLine( CG_Tools.MakeHtml_BodyStart( CG_Tools.getCodeTemplateDir() ) );

                {
                    // Index file name: ReferenceIndex_<first id>_.html for a non-full run,
                    // ReferenceIndex_<key2>.html for a full run with a filter, otherwise
                    // ReferenceIndex.html. For example, key2 "abc" on a full run gives
                    // ReferenceIndex_abc.html.
                    string strFlNm_BTN = "ReferenceIndex.html";

                    if ( !this._allFlg )
                    {
                        strFlNm_BTN = "ReferenceIndex_" + this._lstCodeTmplt[0].id + "_" + ".html";
                    }
                    else
                    {
                        if ( !string.IsNullOrEmpty(key2) )
                        {
                            strFlNm_BTN = "ReferenceIndex_" + key2 + ".html";
                        }
                    }

                    // The index lists the whole search result, including templates skipped as
                    // current, not only those rendered in this call.
                    sb_All.AppendLine( CG_Tools.MakeHtml_TemplateIndex( this._lstCodeTmplt, key2, true ) );
                    sb_All.AppendLine( GCG_Tools.MakeHtml_BodyEnd() );

                    {
                        string strFulPathNew_BTN = Path.Combine( CG_Tools.getCodeGenDir().FullName, strFlNm_BTN );

                        // Written as UTF-8 without a byte order mark, like the template pages.
                        System.IO.File.WriteAllText( strFulPathNew_BTN, sb_All.ToString(), new UTF8Encoding( false ) );

                        // The index page is opened only when no key2 filter is set.
                        if (string.IsNullOrEmpty(key2))
                        {
                            System.Diagnostics.Process.Start( strFulPathNew_BTN );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 一つのコードテンプレートに対して HTML を生成する
        /// </summary>
        /// <param name="codeTempDi"></param>
        /// <param name="temp"></param>
        /// <param name="fileFullNm"></param>
        private static void MakeHtmlPerCodeTmplt( DirectoryInfo codeTempDi, CodeTemplate temp, string fileFullNm )
        {
            string strS_O_U_R_C_E; // 会話ソース


            string strS_P_E_C; // 解説


            // Page layout: title and sub-description, then a one-row table whose left cell holds
            // the rendered code and right cell the rendered spec, then a remark block. Any Razor
            // failure is logged and rethrown with the template id and the part's suffix, which
            // stops CodeGen's loop.
            StringBuilder sb = new StringBuilder();

            sb.AppendLine( CG_Tools.MakeHtml_BodyStart( codeTempDi ) );

            sb.AppendLine( "<h2 style='margin-top: 15px;margin-bottom:8px;'>" + temp.title + "</h2>" );

            sb.AppendLine( CG_Tools.MakeHtml_SubDesc( temp, null ) );

            sb.AppendLine( "</br>" );

            sb.AppendLine( "<table>" );
            sb.AppendLine( "<tr class='_src'>" );

            sb.AppendLine( "<td class='_src _code'>" );
            sb.AppendLine( GCG_Tools.MakeHtml_PreStart(temp) );
            // Mode passed to GCG_Tools.ReplaceTagSymbol; the code part always uses "pre".
            string strMd = "pre";

            
            if ( !string.IsNullOrEmpty( temp.code ) ) // コードソース
            {
                try
                {
                    // RunCompile keys its compiled templates by name. The name includes
                    // last_tsStr, so a template with a new timestamp compiles under a new name
                    // instead of reusing an earlier compile. No model type or model is passed.
                    strS_O_U_R_C_E = RazorEngine.Engine.Razor.RunCompile(temp.code, temp.id + "_" + temp.last_tsStr + ".code", (Type)null, null, null);
                }
                catch ( Exception e )
                {
                    string err = "解析異常：" + temp.id + ".code\n" + e.ToString();
                    Log.WriteLine( e.ToString(), Log.MessageType_ERROR );
                    throw new Exception( err );
                }

                // Recorded only after a successful compile, which lets CodeGen skip this id and
                // timestamp next time.
                lstRslt.Add( temp.id + "_" + temp.last_tsStr );
            }
            else
            {
                strS_O_U_R_C_E = string.Empty;
            }

            sb.AppendLine( GCG_Tools.ReplaceTagSymbol(strS_O_U_R_C_E, strMd) );
            sb.AppendLine( "</pre>" );
            sb.AppendLine( "</td>" );




            sb.AppendLine( "<td class='_src _spec'>" );
            strMd = "pre";
            // The opening tag depends on spec and spec_format. With no spec it is a plain pre.
            // With spec_format unset it is a prettyprint pre. Otherwise it is a div whose class is
            // the format, and the replace mode switches to "md".
            if ( string.IsNullOrEmpty( temp.spec ) )
            {
                sb.AppendLine( "<pre style=\"margin-top: 0;\">" );
                strS_P_E_C = string.Empty;
            }
            else
            {
                if ( string.IsNullOrEmpty( temp.spec_format ) )
                {
                    sb.AppendLine( "<pre class=\"prettyprint lang-none\" style=\"margin-top: 0;\">" );
                }
                else
                {
                    strMd = "md";
                    sb.AppendLine( "<div class=\"" + temp.spec_format + "\">" );
                }

                try
                {
                    strS_P_E_C = RazorEngine.Engine.Razor.RunCompile(temp.spec, temp.id + "_" + temp.last_tsStr + ".spec", (Type)null, null, null);
                }
                catch ( Exception e )
                {
                    string err = "解析異常：" + temp.id + ".spec\n" + e.ToString();
                    Log.WriteLine( e.ToString(), Log.MessageType_ERROR );
                    throw new Exception( err );
                }
            }
            sb.AppendLine( GCG_Tools.ReplaceTagSymbol( strS_P_E_C, strMd ) );
            // Uses the same conditions as the opening branch, so each pre or div gets its matching
            // closing tag.
            if ( string.IsNullOrEmpty( temp.spec ) || string.IsNullOrEmpty( temp.spec_format ) )
            {
                sb.AppendLine( "</pre>" );
            }
            else
            {
                sb.AppendLine( "</div>" );
            }
            sb.AppendLine( "</td>" );

            sb.AppendLine( "</tr>" );
            sb.AppendLine( "</table>" );


            sb.AppendLine( "<div class='remark'>" );
            if ( !string.IsNullOrEmpty( temp.remark ) )
            {
                // A remark starting with "@" is run through Razor under its own .rmk name. Any
                // other remark is inserted as given, without tag replacement. Compiled remarks are
                // not recorded in lstRslt.
                if ( temp.remark.StartsWith( "@" ) )
                {
                    strMd = "pre";
                    try
                    {
                        string str = RazorEngine.Engine.Razor.RunCompile(temp.remark, temp.id + "_" + temp.last_tsStr + ".rmk", (Type)null, null, null);
                        sb.AppendLine( GCG_Tools.ReplaceTagSymbol(str, strMd, true) );
                    }
                    catch ( Exception e )
                    {
                        string err = "解析異常：" + temp.id + ".rmk\n" + e.ToString();
                        Log.WriteLine( e.ToString(), Log.MessageType_ERROR );
                        throw new Exception( err );
                    }
                }
                else
                {
                    sb.AppendLine( temp.remark );
                }
            }
            sb.AppendLine( "</div>" );

            sb.AppendLine( GCG_Tools.MakeHtml_BodyEnd() );

            // Overwrites any existing page for this id.
            File.WriteAllText( fileFullNm, sb.ToString(), new UTF8Encoding( false ) );
        }


        #endregion

        #region -- タグ生成用 static メソッド --
        /// <summary>
        /// Every tag helper below writes its angle brackets with a preceding backslash, and SpanEnd
        /// returns the same closing form, so the helpers can be nested and mixed. This one wraps
        /// fNm and closes through SpanEndFlNm, which inserts an empty _flnmBtn span before closing
        /// the outer span.
        /// </summary>
        public static string SpanFlNm( string name, string fNm )
        {
            return "\\<span class='_flnm' name='" + name + "'\\>" + fNm + SpanEndFlNm();
        }

        /// <summary>
        /// Opens the _flnm span only. Close it with SpanEndFlNm, which closes this span as well as
        /// the button span it adds.
        /// </summary>
        public static string SpanFlNm(string name)
        {
            return "\\<span class='_flnm' name='" + name + "'\\>";
        }
        public static string SpanEndFlNm()
        {
            return "\\<span class='_flnmBtn'\\>\\</span\\>\\</span\\>";
        }

        /// <summary>
        /// Opens only; the caller must append SpanEnd.
        /// </summary>
        public static string SpanFl( string name )
        {
            return "\\<span class='_fl' name='" + name + "'\\>";
        }

        public static string Span( string cls, string text )
        {
            return "\\<span class='" + cls + "'\\>" + text + SpanEnd();
        }

        /// <summary>
        /// The title attribute is added only for a non-empty title.
        /// </summary>
        public static string SpanTodo( string text, string title = null )
        {
            string attr = string.Empty;

            if ( !string.IsNullOrEmpty( title ) )
            {
                attr += " title='" + title + "'";
            }

            return "\\<span class='todo' " + attr + "\\>" + text + SpanEnd();
        }

        public static string SpanIndex( string text )
        {
            return SpanIndex( text, null );
        }

        /// <summary>
        /// The id attribute is written only when id is non-empty.
        /// </summary>
        public static string SpanIndex( string text, string id )
        {
            if ( string.IsNullOrEmpty( id ) )
            {
                return "\\<span class='i'\\>" + text + SpanEnd();
            }
            else
            {
                return "\\<span class='i' id='" + id + "'\\>" + text + SpanEnd();
            }
        }

        public static string SpanIndex( string mid, string text, int idx, string idxTyp = "1", string title = null, string idxStr = null )
        {
            return SpanHtmlIndex( "i", mid, text, idx, idxTyp, title, idxStr );
        }

        public static string SpanIndexTodo( string mid, string text, int idx, string idxTyp = "1", string title = null, string idxStr = null )
        {
            return SpanHtmlIndex( "todo", mid, text, idx, idxTyp, title, idxStr );
        }

        public static string SpanIndexExample( string mid, string text, int idx, string idxTyp = "1", string title = null, string idxStr = null )
        {
            return SpanHtmlIndex( "e", mid, text, idx, idxTyp, title, idxStr );
        }

        public static string SpanIndexHighlight( string mid, string text, int idx, string idxTyp = "1", string title = null, string idxStr = null )
        {
            return SpanHtmlIndex( "h", mid, text, idx, idxTyp, title, idxStr );
        }

        /// <summary>
        /// Builds the span id as mid_idx, the same form RefBookMark produces, so references can
        /// point at it. idxTyp "1" puts idxStr before the text, or StringTools.ConvertToFullWidth
        /// of idx when idxStr is empty, followed by "．". "2" leaves the text as it is and adds
        /// class _midx. Any other value changes neither. Example: mid "sec", idx 3, idxTyp "1" and
        /// no idxStr give id='sec_3', with the converted "3" and "．" before the text.
        /// </summary>
        protected static string SpanHtmlIndex( string htmlTyp, string mid, string text, int idx, string idxTyp, string title, string idxStr )
        {
            string elm = string.Empty;
            string attr = string.Empty;
            elm = htmlTyp;

            string id2 = mid + "_" + idx.ToString();

            attr += " id='" + id2 + "'";

            if ( !string.IsNullOrEmpty( title ) )
            {
                attr += " title='" + title + "'";
            }

            // m_index is always written; m_idxstr is written only when idxStr is given.
            attr += " m_index='" + StringTools.ConvertToFullWidth( idx.ToString() ) + "'";
            if ( !string.IsNullOrEmpty( idxStr ) )
            {
                attr += " m_idxstr='" + idxStr + "'";
            }
            
            if ( idxTyp == "1" )
            {
                if ( !string.IsNullOrEmpty( idxStr ) )
                {
                    text = idxStr + "．" + text;
                }
                else
                {
                    text = StringTools.ConvertToFullWidth( idx.ToString() ) + "．" + text;
                }
            }
            else if ( idxTyp == "2" )
            {
                elm += " _midx";
            }

            return "\\<span class='" + elm + "' " + attr + "\\>" + text + SpanEnd();
        }

        public static string SpanExample( string text )
        {
            return "\\<span class='e'\\>" + text + SpanEnd();
        }

        public static string SpanExampleCode( string text )
        {
            // Uses the fixed title コード例 when none is given.
            return SpanExampleCode( text, "コード例" );
        }

        public static string SpanExampleCode( string text, string title )
        {
            // Closes with the same backslash form that SpanEnd returns.
            return "\\<span class='ex'" + " title='" + title +  "'" + "\\>" + text + "\\</span\\>";
        }

        public static string SpanBold( string text )
        {
            return "\\<span class='b'\\>" + text + SpanEnd();
        }

        public static string SpanHighlight( string text )
        {
            return "\\<span class='h'\\>" + text + SpanEnd();
        }

        public static string Popup( string href, string text )
        {
            // href is placed inside a single-quoted JavaScript string in the onclick attribute.
            return "\\<a class='a' onclick=\"popup('" + href + "')\" \\>" + text + "\\</a\\>";
        }

        public static string Bookmark( string bookmark, string text )
        {
            return "\\< href=\"" + bookmark + "\"\\>" + text + SpanEnd();
        }

        /// <summary>
        /// Marker for DelNoLineBreak: placed at the end of a line, it joins that line to the next.
        /// </summary>
        public static string NoLineBreak()
        {
            return _delNewLineStr;
        }

        /// <summary>
        /// Marker for DelEmptyLine: the line holding it is removed if only whitespace remains once
        /// the marker is gone.
        /// </summary>
        public static string NoEmptyLine()
        {
            return _delEmptyLineStr;
        }

        public static string LineBreak()
        {
            return Environment.NewLine;
        }

        public static string DelNoLineBreak( string src )
        {
            if ( string.IsNullOrEmpty( src ) )
            {
                return src;
            }

            // Removes each marker that is directly followed by a line break, together with that
            // break; a marker anywhere else stays in the text. Example: "ab" + marker + NewLine +
            // "cd" becomes "abcd".
            return src.Replace( _delNewLineStr + System.Environment.NewLine, "" );
        }

        public static string DelEmptyLine( string src )
        {
            if ( string.IsNullOrEmpty( src ) )
            {
                return src;
            }


            // Each pass finds the next marker and takes the text from the line break before it up
            // to the line break after it. It drops the markers from that slice, then either
            // removes the slice when only whitespace is left or puts the cleaned slice back. Every
            // pass removes at least the marker it found, so the loop ends.
            int startIdx;
            int lineIdx = 0;

            do
            {
                startIdx = src.IndexOf( _delEmptyLineStr, lineIdx );

                if ( startIdx > 0 )
                {
                    // The slice starts at the preceding line break, so removing a blank line also
                    // removes exactly one break. Example: "a" NL marker "  " NL "b" gives the
                    // slice NL marker "  ", which trims to empty, leaving "a" NL "b".
                    lineIdx = src.LastIndexOf( System.Environment.NewLine, startIdx );
                    int endIdx = src.IndexOf( System.Environment.NewLine, startIdx );

                    // On the first line there is no break before the marker, so the slice instead
                    // runs through the following break, which again removes exactly one break.
                    if ( lineIdx < 0 )
                    {
                        lineIdx = 0;
                        if ( endIdx > 0 )
                        {
                            endIdx = endIdx + Environment.NewLine.Length;
                        }
                    }
                    // With the marker on the last line, the slice runs to the end of the text.
                    if ( endIdx < 0 )
                    {
                        endIdx = src.Length;
                    }

                    string str1 = src.Substring( lineIdx, endIdx - lineIdx );

                    str1 = str1.Replace( _delEmptyLineStr, "" );

                    if ( string.IsNullOrEmpty( str1.Trim() ) )
                    {
                        src = src.Substring( 0, lineIdx ) + src.Substring( endIdx );
                    }
                    else
                    {
                        src = src.Substring( 0, lineIdx ) + str1 + src.Substring( endIdx );
                    }
                }
            } while ( startIdx > 0 );


            return src;
        }

        /// <summary>
        /// Each attribute is added only when set. Giving varNm also adds class _var and a name
        /// attribute. For example, SpanOpt("k", "v", true) yields class '_opt' with m_const2='k'
        /// m_null='Y'.
        /// </summary>
        public static string SpanOpt( string m_const2, string val, bool m_null = false, bool m_input = false, string varNm = null )
        {
            string attr = string.Empty;
            string cls = string.Empty;

            if ( !string.IsNullOrEmpty( m_const2 ) )
            {
                attr += " m_const2='" + m_const2 + "'";
            }
            if ( m_null )
            {
                attr += " m_null='Y'";
            }

            if ( m_input )
            {
                attr += " m_input='Y'";
            }

            if ( !string.IsNullOrEmpty( varNm ) )
            {
                attr += " name='" + varNm + "'";
                cls = " _var";
            }

            return "\\<span class='_opt" + cls + "' " + attr + "\\>" + val + SpanEnd();
        }

        public static string SpanVar( string varNm, string val )
        {
            return SpanVar( varNm, val, null, null );
        }

        public static string SpanVar( string varNm, string val, string title)
        {
            return SpanVar( varNm, val , title, null );
        }
        /// <summary>
        /// Four strings bind to this overload rather than the one with orgVal, so the fourth
        /// argument becomes an input value, not an original value.
        /// </summary>
        public static string SpanVar( string varNm, string val, string title, string inptval )
        {
            return SpanVar( varNm, val, title, null, 0, inptval );
        }

        /// <summary>
        /// The title, orgVal and inptVal attributes appear only when non-empty. A positive lvl adds
        /// classes _lvl and _lvlN, so lvl 2 gives class '_var _lvl  _lvl2'. Zero or a negative
        /// value gives plain _var.
        /// </summary>
        public static string SpanVar( string varNm, string val, string title, string orgVal, int lvl = 0, string inptVal = null )
        {
            string attr = string.Empty;

            attr = "name='" + varNm + "'";

            if ( !string.IsNullOrEmpty( title ) )
            {
                attr += " title='" + title + "'";
            }

            if ( !string.IsNullOrEmpty( orgVal ) )
            {
                attr += " orgVal='" + orgVal + "'";
            }

            if ( !string.IsNullOrEmpty( inptVal ) )
            {
                attr += " inptVal='" + inptVal + "'";
            }

            if ( lvl <= 0 )
            {
                return "\\<span class='_var' " + attr + "\\>" + val + SpanEnd();
            }
            else
            {
                return "\\<span class='_var _lvl  _lvl" + lvl.ToString() + "' " + attr + "\\>" + val + SpanEnd();
            }
        }

        /// <summary>
        /// Unlike SpanVar, inptVal and user_conv_nm are always written, and they are empty when
        /// null.
        /// </summary>
        public static string SpanVarUConv( string varNm, string val, string title, string inptVal, string user_conv_nm )
        {
            string attr = string.Empty;

            attr = "name='" + varNm + "'";

            if ( !string.IsNullOrEmpty( title ) )
            {
                attr += " title='" + title + "'";
            }

            attr += " inptVal='" + inptVal + "'";

            attr += " user_conv_nm='" + user_conv_nm + "'";

            return "\\<span class='_var' " + attr + "\\>" + val + SpanEnd();
        }

        /// <summary>
        /// The defaults 0 and Int32.MaxValue mean no bound, so from_idx and to_idx are written only
        /// when they differ from those values.
        /// </summary>
        public static string SpanVarL( string varNm, string val, string match, int fromIdx = 0, int toIdx = Int32.MaxValue )
        {
            string attr = string.Empty;

            attr = "name='" + varNm + "'";

            if ( !string.IsNullOrEmpty( match ) )
            {
                attr += " match='" + match + "'";
            }

            if ( fromIdx != 0 )
            {
                attr += " from_idx='" + fromIdx.ToString() + "'";
            }

            if ( toIdx != Int32.MaxValue )
            {
                attr += " to_idx='" + toIdx.ToString() + "'";
            }

            return "\\<span class='_varL' " + attr + "\\>" + val + SpanEnd();
        }

        public static string SpanVarL_Slice( string varNm, string val, string slice )
        {
            string attr = string.Empty;

            attr = "name='" + varNm + "'";

            if ( !string.IsNullOrEmpty(slice) )
            {
                attr += " slice='" + slice + "'";
            }

            return "\\<span class='_varL' " + attr + "\\>" + val + SpanEnd();
        }

        /// <summary>
        /// Variable named bNo whose value is also kept as orgVal.
        /// </summary>
        public static string SpanCNoVar( string val, int lvl = 0 )
        {
            return SpanVar( "bNo", val, "章立開始番号", val, lvl );
        }

        public static string ExMark()
        {
            return "\\<span class='ext_src'\\>" + SpanEnd();
        }

        /// <summary>
        /// A non-negative idx builds mid_idx, matching the id written by SpanHtmlIndex; for
        /// example, RefBookMark("sec", 3) refers to 'sec_3'. The default -1 refers to mid alone.
        /// </summary>
        public static string RefBookMark( string mid, int idx = -1 )
        {
            string refId = mid;

            if ( idx >= 0 )
            {
                refId = mid + "_" + idx.ToString();
            }

            return "\\<span class='refMrk' m_ref_id=\"" + refId + "\"\\>" + SpanEnd();
        }
        
        /// <summary>
        /// Both toggle buttons call the same toggle_tree handler and differ only in class.
        /// </summary>
        public static string LvlCollpBtn()
        {
            return "\\<span class='collpdBtn' onclick='toggle_tree(this)'\\>" + SpanEnd();
        }

        public static string LvlExpdBtn()
        {
            return "\\<span class='expdBtn' onclick='toggle_tree(this)'\\>" + SpanEnd();
        }

        public static string SpanEnd()
        {
            return "\\</span\\>";
        }

        /// <summary>
        /// The parameters are ignored; returns the same text as SpanEnd.
        /// </summary>
        public static string SpanModeEnd( string name = null, int level = 0)
        {
            return "\\</span\\>";
        }

        /// <summary>
        /// Variable vg2_limiter whose value is c_limiter.
        /// </summary>
        public static string SpanCLimiter()
        {
            return SpanVar("vg2_limiter", c_limiter, "章節項の区切り文字");
        }

        /// <summary>
        /// Opens only and ends with a space. The default "CR" adds class addCR; any other value
        /// omits it.
        /// </summary>
        public static string SpanVarTmplSt( string name, string delimiter="CR" )
        {
            if ( delimiter == "CR" )
            {
                return "\\<span class='varTmpl addCR' name='" + name + "'\\> ";
            }
            else
            {
                return "\\<span class='varTmpl' name='" + name + "'\\> ";
            }
        }

        /// <summary>
        /// Three hidden spans hold the texts encoded with HttpUtility.UrlEncode, so their quotes,
        /// brackets and spaces are written in encoded form, with a space becoming '+'. The final
        /// SpanEnd closes the outer span.
        /// </summary>
        public static string SpanTmpl( string text, string text2="", string text3="" )
        {
            return "\\<span class='left-align2 tmpl'\\>"
                                + "\\<span style='display:none'\\>" + HttpUtility.UrlEncode(text) + SpanEnd()
                                + "\\<span style='display:none'\\>" + HttpUtility.UrlEncode(text2) + SpanEnd()
                                + "\\<span style='display:none'\\>" + HttpUtility.UrlEncode(text3) + SpanEnd() + SpanEnd();

        }

        public static string SpanModeDef(string nm, string title, string options, string val, bool ttlCanSelect=false)
        {
            List<string> attrList = new List<string>();

            if (ttlCanSelect)
            {
                attrList.Add( string.Format("m_can_select=\"{0}\"", "y") );
            }

            // Placeholder {4} receives the extra attributes joined by spaces; it stays empty
            // unless ttlCanSelect adds m_can_select="y".
            return string.Format( "\\<span class='pin-solid2 _m' name='{0}' title='{1}' m_option='{2}' m_value='{3}' {4}\\>\\</span\\>", new object[] { nm, title, options, val, string.Join(" ", attrList.ToArray()) } );
        }

        public static string SpanModeDefLink( string nm, string title )
        {
            return string.Format("\\<span class='pin-solid2 _ml' name='{0}' title='{1}' \\>\\</span\\>", nm, title);
        }

        public static string SpanModeSt( string nm, string vals )
        {
            return SpanModeSt( nm, vals, false );
        }

        /// <summary>
        /// Builds an opening span whose classes are _m_, nm, optionally mline, and nm joined to
        /// each comma-separated value. For example, nm "m" and vals "a,b" give class '_m_ m ma mb'.
        /// The span is left open. An empty vals still yields one item, which adds nm once more.
        /// </summary>
        public static string SpanModeSt( string nm, string vals, bool fullLineFlg )
        {
            string[] strArr = vals.Split( ',' );
            string str = null;

            if ( fullLineFlg )
            {
                str = string.Format( "\\<span class='_m_ {0} mline", nm );
            }
            else
            {
                str = string.Format( "\\<span class='_m_ {0}", nm );
            }

            foreach ( string s in strArr )
            {
                str += string.Format( " {0}{1}", nm, s );
            }

            str += "'\\>";

            return str;
        }

        /// <summary>
        /// args are read in pairs of mode values and content, and each pair becomes one closed
        /// span. Example: ("m", "a", "X", "b,c", "Y") gives span '_m_ m ma' around X and span '_m_
        /// m mb mc' around Y. An odd last value gives an empty span.
        /// </summary>
        public static string SpanMode( string nm, params string[] args )
        {
            StringBuilder sb = new StringBuilder();

            for ( int i = 0; i< args.Length; i+=2 )
            {
                sb.Append( SpanModeSt( nm, args[i] ) );

                if ( args.Length > ( i + 1 ) )
                {
                    sb.Append( args[i+1] );
                }
                sb.Append( SpanEnd() );
            }
            return sb.ToString();
        }
        #endregion

        #region -- テンプレート側で使用する static メソッド --
        /// <summary>
        /// model must be a Dictionary&lt;string, object&gt; holding tagPass; raiseErrFlg chooses
        /// between throwing and returning null when either check fails. A key that is present with
        /// a null value also returns null, which callers treat like a missing key without throwing.
        /// </summary>
        private static object GetObject( object model, string tagPass, bool raiseErrFlg )
        {
            if ( !( model is Dictionary<string, object> ) )
            {
                if ( raiseErrFlg )
                {
                    throw new Exception( "Invalid parameter, Dictionary<string, object> is required" );
                }
                return null;
            }

            Dictionary<string, object> w_model = ( Dictionary<string, object> )model;

            if ( !w_model.ContainsKey( tagPass ) )
            {
                if ( raiseErrFlg )
                {
                    throw new Exception( tagPass + " is not found" );
                }

                return null;
            }

            return w_model[tagPass];
        }

        /// <summary>
        /// index.md に定義されていること前提
        /// @GCG_Html.GetDict( model,"Func" )
        /// </summary>
        /// <param name="model"></param>
        /// <param name="raiseErrFlg"></param>
        /// <returns></returns>
        public static Dictionary<string, object> GetDict( object model, string tagPass, bool raiseErrFlg )
        {
            object w_obj = GetObject( model, tagPass, raiseErrFlg );

            if ( w_obj == null )
            {
                return null;
            }
            
            if ( !( w_obj is Dictionary<string, object> ) )
            {
                if ( raiseErrFlg )
                {
                    throw new Exception( "The item of " + tagPass + " is not a Dictionary<string, object>" );
                }

                return null;
            }

            return ( Dictionary<string, object> )w_obj;
        }

        public static Dictionary<string, object> GetDict( object model, string tagPass )
        {
            return GetDict( model, tagPass, true );
        }

        /// <summary>
        /// The NE variants return null instead of throwing.
        /// </summary>
        public static Dictionary<string, object> GetDictNE( object model, string tagPass )
        {
            return GetDict( model, tagPass, false );
        }

        /// <summary>
        /// TdList="@GCG_Html.GetDictList( model,"Columns", "列" )"
        /// </summary>
        /// <param name="model"></param>
        /// <param name="tagPass"></param>
        /// <param name="sectionNm">指定時は、section の一致するもの。指定なしは、すべて</param>
        /// <param name="raiseErrFlg"></param>
        /// <param name="noEmptyRow"></param>
        /// <returns></returns>
        public static List<Dictionary<string, object>> GetDictList( object model, string tagPass, string sectionNm, bool raiseErrFlg, bool noEmptyRow = true )
        {
            object w_obj = GetObject( model, tagPass, raiseErrFlg );

            if ( w_obj == null )
            {
                return null;
            }

            // Only a List<Dictionary<string, object>> is accepted; any other collection type
            // counts as a mismatch.
            if ( !( w_obj is List<Dictionary<string, object>> ) )
            {
                if ( raiseErrFlg )
                {
                    throw new Exception( "The item of " + tagPass + " is not a array of dictionary<string, object>" );
                }
                return null;
            }

            // Without sectionNm all rows are taken. With noEmptyRow false, the stored list itself
            // is returned rather than a copy.
            if ( sectionNm == null )
            {
                if ( !noEmptyRow )
                {
                    return ( List<Dictionary<string, object>> )w_obj;
                }
                else
                {
                    List< Dictionary<string, object> > lstDict = new List<Dictionary<string, object>>();

                    foreach ( Dictionary<string, object> row in ( List <Dictionary<string, object>> )w_obj )
                    {
                        if ( noEmptyRow && IsEmptyRow( row ) )
                        {
                            continue;
                        }

                        lstDict.Add( row );
                    }

                    return lstDict;
                }
            }
            else
            {
                List<Dictionary<string, object>> lstDict = new List<Dictionary<string, object>>();

                foreach ( Dictionary<string, object> row in (List<Dictionary<string, object>>)w_obj )
                {
                    // With sectionNm, rows whose "section" matches ignoring case are kept, and an
                    // empty sectionNm also matches rows whose section is null or empty. Every row
                    // must hold a "section" key, because the indexer is used.
                    if ( sectionNm.Equals( row["section"] as string, StringComparison.CurrentCultureIgnoreCase )
                        || ( sectionNm == "" && string.IsNullOrEmpty( row["section"] as string ) ) )
                    {
                        if ( noEmptyRow && IsEmptyRow( row ) )
                        {
                            continue;
                        }

                        lstDict.Add( row );
                    }
                }

                return lstDict;
            }
        }

        /// <summary>
        /// TdList="@GCG_Html.GetDictList( model,"Columns", "列" )"
        /// </summary>
        /// <param name="model"></param>
        /// <param name="tagPass"></param>
        /// <param name="sectionNm">指定時は、section の一致するもの。指定なしは、すべて</param>
        /// <param name="noEmptyRow"></param>
        /// <returns></returns>
        public static List<Dictionary<string, object>> GetDictList( object model, string tagPass, string sectionNm, bool noEmptyRow = true )
        {
            return GetDictList( model, tagPass, sectionNm, true, noEmptyRow );
        }

        public static List<Dictionary<string, object>> GetDictListNE( object model, string tagPass, string sectionNm, bool noEmptyRow = true )
        {
            return GetDictList( model, tagPass, sectionNm, false, noEmptyRow );
        }

        /// <summary>
        /// TdList="@GCG_Html.GetDictList( model,"Columns", "列" )"
        /// </summary>
        /// <param name="model"></param>
        /// <param name="sectionNm"></param>
        /// <param name="noEmptyRow"></param>
        /// <returns></returns>
        public static List<Dictionary<string, object>> GetDictList( object model, string tagPass, bool noEmptyRow = true )
        {
            // A bool third argument binds here as noEmptyRow, not as raiseErrFlg; this overload
            // always throws on errors.
            return GetDictList( model, tagPass, null, true, noEmptyRow );
        }

        public static List<Dictionary<string, object>> GetDictListNE( object model, string tagPass, bool noEmptyRow = true )
        {
            return GetDictList( model, tagPass, null, false, noEmptyRow );
        }

        /// <summary>
        /// TxtNos.aa="@GCG_Html.GetString( txtNosDict, "aa" )"
        /// </summary>
        /// <param name="model"></param>
        /// <param name="txtNosDict"></param>
        /// <param name="itemName"></param>
        /// <param name="raiseErrFlg"></param>
        /// <returns></returns>
        public static string GetString( Dictionary<string, object> tagPassDict, string itemName, bool raiseErrFlg )
        {
            // A missing key either throws or yields an empty string; a null value yields an empty
            // string in both modes.
            if ( !tagPassDict.ContainsKey( itemName ) )
            {
                if ( raiseErrFlg )
                {
                    throw new Exception( itemName + " is not found" );
                }

                return string.Empty;
            }

            if ( tagPassDict[itemName] == null )
                return "";

            return tagPassDict[itemName].ToString();
        }

        public static string GetString( Dictionary<string, object> tagPassDict, string itemName )
        {
            return GetString( tagPassDict, itemName, true );
        }
        
        public static string GetStringNE( Dictionary<string, object> tagPassDict, string itemName )
        {
            return GetString( tagPassDict, itemName, false );
        }

        private static string GetString( object model, string tagPass, string itemName, bool raiseErrFlg )
        {
            // Looks up tagPass as a dictionary first. If that fails without throwing, the result
            // is an empty string.
            Dictionary<string, object> w_dict = GetDict( model, tagPass, raiseErrFlg );

            if ( w_dict == null )
            {
                return string.Empty;
            }

            return GetString( w_dict, itemName, raiseErrFlg );
        }

        public static string GetString( object model, string tagPass, string itemName )
        {
            return GetString( model, tagPass, itemName, true );
        }

        public static string GetStringNE( object model, string tagPass, string itemName )
        {
            return GetString( model, tagPass, itemName, false );
        }

        private static string GetString( object model, string tagPass, int index, string itemName, bool raiseErrFlg )
        {
            List<Dictionary<string, object>> w_list = GetDictList( model, tagPass, null, raiseErrFlg );
            Dictionary<string, object> w_dict = w_list[index];

            return GetString( w_dict, itemName, raiseErrFlg );
        }

        public static string GetString( object model, string tagPass, int index, string itemName )
        {
            // These four arguments bind to the GetDictList overload whose bool is noEmptyRow, so
            // empty rows are dropped and index counts only non-empty rows. An index outside the
            // list throws.
            List<Dictionary<string, object>> w_list = GetDictList( model, tagPass, null, true );
            Dictionary<string, object> w_dict = w_list[index];

            return GetString( w_dict, itemName, true );
        }

        public static string GetStringNE( object model, string tagPass, int index, string itemName )
        {
            List<Dictionary<string, object>> w_list = GetDictList( model, tagPass, null, false );
            Dictionary<string, object> w_dict = w_list[index];

            return GetString( w_dict, itemName, false );
        }

        /// <summary>
        /// A row is empty when every value is null or an empty string; a row with no entries also
        /// counts as empty. A whitespace string, or any non-null non-string value such as 0 or
        /// false, makes the row non-empty.
        /// </summary>
        public static bool IsEmptyRow( Dictionary<string, object> row )
        {
            foreach ( object item in row.Values )
            {
                if ( item is string )
                {
                    if ( string.IsNullOrEmpty( item as string ) )
                    {
                        continue;
                    }

                    return false;
                }

                if ( item != null )
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns text for generated code: "false" for MA.FLG and "null" for MA.DT, with or
        /// without a leading #. Any other type, null included, gets a pair of double quotes.
        /// </summary>
        public static string GetDefaultVal( string dTyp )
        {
            string strDefault = "\"\"";

            if ( dTyp == "#MA.FLG" || dTyp == "MA.FLG" )
            {
                strDefault = "false";
            }

            if ( dTyp == "#MA.DT" || dTyp == "MA.DT" )
            {
                strDefault = "null";
            }

            return strDefault;
        }

        // for debug
        public static string GetString( Dictionary<string, object> model, int indent = 0, bool noEmptyRow = true )
        {
            // Dumps a model as indented text. At the top level the output begins with the
            // dictionary's ToString. Nested dictionaries and lists print their key and then
            // recurse one level deeper. List rows are numbered #1, #2 and so on, counting only
            // non-empty rows, and scalars print key:value or key:null. Nested calls do not pass
            // noEmptyRow, so inner lists always skip empty rows.
            string str = string.Empty;

            if ( indent == 0 )
            {
                str = model.ToString();
            }

            // Two spaces per indent level; values and row numbers use one extra level.
            string tab = string.Concat(Enumerable.Repeat("  ", indent));
            string tab2 = tab + "  ";

            foreach ( string key in model.Keys )
            {
                if ( model[key] is Dictionary<string, object> )
                {
                    str += "\n" + tab + key + ":";
                    str += model[key].ToString();

                    str += GetString( (Dictionary<string, object>)model[key], indent + 1 );
                }
                else if ( model[key] is List<Dictionary<string, object>> )
                {
                    str += "\n" + tab + key + ":";
                    str += model[key].ToString();

                    List< Dictionary< string, object>> lstDict = model[key] as List< Dictionary < string, object>>;

                    int nIndex = 0;
                    foreach ( Dictionary<string, object> item in lstDict )
                    {
                        if ( noEmptyRow && IsEmptyRow( item ) )
                        {
                            continue;
                        }

                        ++nIndex;
                        
                        str += "\n" + tab2 + "#" + nIndex.ToString();

                        str += GetString( item, indent + 1 );
                    }
                }
                else
                {
                    if ( model[key] == null )
                    {
                        str += "\n" + tab2 + key + ":null";
                    }
                    else
                    {
                        str += "\n" + tab2 + key + ":" + model[key].ToString();
                    }
                }
            }

            return str;
        }
        #endregion

        /// <summary>
        /// Function filter for Srch, where empty means no filter. It also enables the full-set pass
        /// in Srch, chooses the index file name and decides whether the index page is opened.
        /// </summary>
        public string key2 = string.Empty;

        /// <summary>
        /// Marker texts read by DelNoLineBreak and DelEmptyLine, written with backslashed brackets
        /// like the tag helpers.
        /// </summary>
        private static string _delNewLineStr = "\\<!--//DeleteNewLine//--\\>";
        private static string _delEmptyLineStr = "\\<!--//DeleteEmptyLine//--\\>";

        /// <summary>
        /// Full-width period that SpanCLimiter shows as the chapter and section separator.
        /// </summary>
        private static string c_limiter = "．";
    }
}
