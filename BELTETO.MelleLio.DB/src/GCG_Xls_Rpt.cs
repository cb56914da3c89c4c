/*
 * Selects code templates for an XLS report and renders them into one HTML page. Srch filters the
 * templates by the search key. CodeGen completes each one through GCG_Tools, runs its code, spec
 * and remark through RazorEngine with the report model, and lays out code and spec side by side
 * with a remark row under them. The constructor runs CG_Tools.InitRazor before any CodeGen call
 * can happen. SrchParam carries the Excel path and sheet name, formats them into a title and
 * parses such a title back.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Dapper;
using Newtonsoft.Json;
using RazorEngine;
using RazorEngine.Templating;

namespace BELTETO.MelleLio.DB{
	/// <summary>XLSレポート定義からコードと仕様を生成する</summary>
	public class GCG_Xls_Rpt {

		public Workspace w;
		public const string MSG_TARGET = "[{0}]{1}";
		/// <summary>
		/// Read only when choosing the output file name; it stays false in this class, so with a
		/// search parameter the name includes the first template id.
		/// </summary>
		protected bool _allFlg = false;

		public GCG_Xls_Rpt(Workspace w){
			this.w = w;
			CG_Tools.InitRazor();
		}

		// ★★★検索
		/// <summary>対象とするコードテンプレートを絞り込む</summary>
		/// <param name="lstCodeTmplt">レポートテンプレート一覧</param>
		public static List<GCodeTemplate> Srch(SrchParam oSrchParm, List<GCodeTemplate> lstCodeTmplt) {
			List<GCodeTemplate> lstRet = new List<GCodeTemplate>();
			foreach (GCodeTemplate oGCodeTemplate in lstCodeTmplt) {
				// A template is kept if its sample is "c", if key1 or key1_val equals the search
				// Key1 ignoring case, or if key1_val is exactly "*". Input order is preserved.
				// string.Equals treats two nulls as equal, so a null Key1 matches templates whose
				// key1 is null.
				if (GCodeTemplate.isObjectRequired(oGCodeTemplate.key1, oGCodeTemplate.sample) == false
					|| string.Equals(oGCodeTemplate.key1, oSrchParm.Key1, StringComparison.OrdinalIgnoreCase)
					|| string.Equals(oGCodeTemplate.key1_val, oSrchParm.Key1, StringComparison.OrdinalIgnoreCase)
					|| string.Equals(oGCodeTemplate.key1_val, "*")
					) {
					lstRet.Add(oGCodeTemplate);
				}
			}
			return lstRet;
		}
		public class SrchParam : CG_Tools.ISrchParam{
			public string excelFullFileNm;		//Excelのファイルのフルパス
			public string selectedSheetNm;		//選択中のシート名
			string formType;					//画面種別(オプション)
			public string Key1{get{return formType;}set{formType = value;}}
			/// <summary>
			/// Produces "[path]sheet", the form that CreateSrchParam parses back.
			/// </summary>
			public string Title {get{return string.Format(MSG_TARGET, excelFullFileNm, selectedSheetNm);}}
			public string Target {get{return null;}}

			public static SrchParam CreateSrchParam(string title) {
				SrchParam p = new SrchParam();
				// A "]" is needed after the first character. The text between the first character
				// and the first "]" becomes the path and the rest becomes the sheet, so
				// "[C:\a.xlsx]Sheet1" gives "C:\a.xlsx" and "Sheet1". The first character is
				// dropped without being checked. Without a "]" both fields stay null, and Key1 is
				// never set here.
				if (title.IndexOf("]") > 0) {
					p.excelFullFileNm = title.Substring(1, title.IndexOf("]") - 1);
					p.selectedSheetNm = title.Substring(title.IndexOf("]") + 1);
				}
				return p;
			}
		}

		public void CodeGen(string srcGCGType, SrchParam oSrchParm, Dictionary<string, object> xlsRptModel, List<GCodeTemplate> lstCodeTmplt) {
			// ▼▼▼Dockとして表示参照したXLS定義文がない
			if (lstCodeTmplt.Count == 0) {
				// With no templates, the method returns before any HTML or file is produced.
				return;
			}
			foreach (GCodeTemplate c in lstCodeTmplt) {
				// Every template is completed before its title, code or spec is read below.
				GCG_Tools.CompleteCodeTemplate(srcGCGType, c);
			}
			StringBuilder sbHtml = new StringBuilder();
			sbHtml.AppendLine(CG_Tools.MakeHtml_BodyStart(GCG_Tools.GetCodeTemplateDir(srcGCGType)));
			// ▼▼▼2件以上の場合目次出力
			if (lstCodeTmplt.Count > 1) {
				sbHtml.AppendLine(GCG_Tools.MakeHtml_TemplateIndex(lstCodeTmplt, false, null, false));
			}
			sbHtml.AppendLine("<table>");
			string gen_code = null;
			string title = null;
			// When there is no search parameter, the title stays null; it is passed on to
			// MakeHtml_SubDesc.
			if (oSrchParm !=null) title = oSrchParm.Title;
			foreach (GCodeTemplate oGCodeTemplate in lstCodeTmplt) {
				w.ShowStatus("[" + oGCodeTemplate.id + ":" + oGCodeTemplate.title_abbr + "]" + "生成中 ...");
				// タイトル
				sbHtml.AppendLine("<tr class='_src_ttl'>");
				sbHtml.AppendLine("<td colspan=2>");
				sbHtml.AppendLine("<h2 style='margin-top: 15px;margin-bottom:8px;' id='" + oGCodeTemplate.id + "'>■" + oGCodeTemplate.title + "</h2>");
				sbHtml.AppendLine(GCG_Tools.MakeHtml_SubDesc(oGCodeTemplate, title));
				sbHtml.AppendLine("</td>");
				sbHtml.AppendLine("</tr>");
				// コード
				sbHtml.AppendLine("<tr class='_src'>");
				sbHtml.AppendLine("<td class='_src _code'>");
				sbHtml.AppendLine(GCG_Tools.MakeHtml_PreStart(oGCodeTemplate));
				string errTyp = "pre";
				// gen_code is shared by the code, spec and remark parts, so each part sets it
				// before using it.
				if (string.IsNullOrEmpty(oGCodeTemplate.code)) {
					gen_code = string.Empty;
				}else{
					try {
						// The cache key joins the id with last_tsStr, the latest of the four
						// timestamps, so a change to any of them gives a new key and a fresh
						// compile. Unchanged templates reuse the compiled one.
						gen_code = Engine.Razor.RunCompile(oGCodeTemplate.code, oGCodeTemplate.id + "_" + oGCodeTemplate.last_tsStr + ".code",
														   typeof(Dictionary<string, object>), xlsRptModel);
					} catch (Exception excp) {
						// The error is logged and rethrown with the template id and the part name.
						// This ends the whole run, so no file is written.
						string errInfo = "解析異常：" + oGCodeTemplate.id + ".code" + "\n" + "" + excp.ToString();
						Log.WriteLine(excp.ToString(), Log.MessageType_ERROR);
						throw new Exception(errInfo);
					}
				}
				sbHtml.AppendLine(GCG_Tools.ReplaceTagSymbol(gen_code, errTyp, false));
				sbHtml.AppendLine("</pre>");
				sbHtml.AppendLine("</td>");
				// 仕様
				sbHtml.AppendLine("<td class='_src _spec'>");
				errTyp = "pre";
				// There are three wrapper forms: an empty spec gets a plain pre with empty
				// content, a spec with no spec_format gets a prettyprint pre, and otherwise a div
				// whose class is spec_format is used with errTyp "md". The closing tag below must
				// follow the same cases.
				if (string.IsNullOrEmpty(oGCodeTemplate.spec)) {
					sbHtml.AppendLine("<pre style=\"margin-top: 0;\">");
					gen_code = string.Empty;
				}else {
					if (string.IsNullOrEmpty(oGCodeTemplate.spec_format)) {
						sbHtml.AppendLine("<pre class=\"prettyprint lang-none\" style=\"margin-top: 0;\">");
					} else {
						errTyp = "md";
						sbHtml.AppendLine("<div class=\"" + oGCodeTemplate.spec_format + "\">");
					}
					try {
						gen_code = Engine.Razor.RunCompile(oGCodeTemplate.spec, oGCodeTemplate.id + "_" + oGCodeTemplate.last_tsStr + ".spec",
						                               typeof(Dictionary<string, object>), xlsRptModel);
					} catch (Exception excp) {
						string errInfo = "解析異常：" + oGCodeTemplate.id + ".spec" + "\n" + "" + excp.ToString();
						Log.WriteLine(excp.ToString(), Log.MessageType_ERROR);
						throw new Exception(errInfo);
					}
				}
				sbHtml.AppendLine(GCG_Tools.ReplaceTagSymbol(gen_code, errTyp, false));
				if (string.IsNullOrEmpty(oGCodeTemplate.spec)
				|| string.IsNullOrEmpty(oGCodeTemplate.spec_format)) {
					sbHtml.AppendLine("</pre>");
				}else {
					sbHtml.AppendLine("</div>");
				}
				sbHtml.AppendLine("</td>");
				sbHtml.AppendLine("</tr>");
				// 備考
				sbHtml.AppendLine("<tr class='_src_rmk'>");
				sbHtml.AppendLine("<td colspan=2 class='remark'>");
				if (!string.IsNullOrEmpty(oGCodeTemplate.remark)) {
					// A remark starting with "@" is compiled as Razor with no model; any other
					// remark is appended as it is. An empty remark leaves the cell empty.
					if (oGCodeTemplate.remark.StartsWith("@")) {
						errTyp = "pre";
						try{
							gen_code = Engine.Razor.RunCompile(oGCodeTemplate.remark, oGCodeTemplate.id + "_" + oGCodeTemplate.last_tsStr + ".rmk");
							sbHtml.AppendLine(GCG_Tools.ReplaceTagSymbol(gen_code, errTyp, true));
						} catch (Exception excp) {
							string errInfo = "解析異常：" + oGCodeTemplate.id + ".rmk" + "\n" + "" + excp.ToString();
							Log.WriteLine(excp.ToString(), Log.MessageType_ERROR);
							throw new Exception(errInfo);
						}
					}else {
						sbHtml.AppendLine(oGCodeTemplate.remark);
					}
				}
				sbHtml.AppendLine("</td>");
				sbHtml.AppendLine("</tr>");
			}
			sbHtml.AppendLine("</table>");
			sbHtml.AppendLine(GCG_Tools.MakeHtml_BodyEnd());
			// By default the page is named after the first template's id. With a search parameter,
			// it becomes "<Excel name without extension>_<sheet>.html", with "_<first id>" added
			// when _allFlg is false.
			string outputFilePath = Path.Combine(GCG_Tools.GetCodeGenDir(srcGCGType).FullName, lstCodeTmplt[0].id + ".html");
			// ▼▼▼Excelチェック後のDock情報からボタンを生成した場合
			if (oSrchParm != null) {
				//エクセルのファイルパスから出力するスペック定義書のファイルパス作成
				outputFilePath
					= Path.Combine(GCG_Tools.GetCodeGenDir(srcGCGType).FullName
								 , Path.GetFileNameWithoutExtension(oSrchParm.excelFullFileNm) + "_" + oSrchParm.selectedSheetNm + ".html");
				if (!_allFlg) {
					outputFilePath
						= Path.Combine(GCG_Tools.GetCodeGenDir(srcGCGType).FullName
									 , Path.GetFileNameWithoutExtension(oSrchParm.excelFullFileNm) + "_" + oSrchParm.selectedSheetNm + "_" +lstCodeTmplt[0].id+ ".html");
				}
			}
			// Overwrites any existing file, then opens it with Process.Start.
			File.WriteAllText(outputFilePath, sbHtml.ToString(), new UTF8Encoding(false));			// BOMなし UTF-8
			System.Diagnostics.Process.Start(outputFilePath);
		}
	}
}
