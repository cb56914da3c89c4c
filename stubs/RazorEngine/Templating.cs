// RazorEngine.Templating の代替: RunCompile（解析は System.Web.Razor、コンパイルは CodeDom）と
// テンプレートの基底クラス、引数の型 DynamicViewBag だけを持つ。
using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Razor;
using System.Web.Razor.Generator;
using Microsoft.CSharp;
using RazorEngine.Configuration;

namespace RazorEngine.Templating {
	/// <summary>ViewBag（呼び出し側は常に null を渡す）</summary>
	public class DynamicViewBag {
	}

	/// <summary>生成クラスの基底。modelType 無しの場合は TModel が dynamic になる</summary>
	public abstract class TemplateBase<TModel> {
		StringBuilder _sb;
		internal bool encode;
		public TModel Model { get; set; }

		public abstract void Execute();

		public void WriteLiteral(object value) { _sb.Append(value); }
		public void Write(object value) { _sb.Append(encode && value != null ? WebUtility.HtmlEncode(value.ToString()) : value); }

		/// <summary>属性値に式を含む場合の出力（&lt;a href="@x"&gt;）</summary>
		public void WriteAttribute(string name, Tuple<string, int> prefix, Tuple<string, int> suffix, params object[] values) {
			WriteLiteral(prefix.Item1);
			foreach (dynamic v in values) {
				WriteLiteral(v.Item1.Item1);
				if (v.Item3) WriteLiteral(v.Item2.Item1); else Write(v.Item2.Item1);
			}
			WriteLiteral(suffix.Item1);
		}

		internal string Run(object model) {
			_sb = new StringBuilder();
			Model = (TModel)model;
			Execute();
			return _sb.ToString();
		}
	}

	/// <summary>テンプレートサービスの実装</summary>
	public class RazorEngineService {
		readonly TemplateServiceConfiguration _config;
		readonly ConcurrentDictionary<string, Type> _cache = new ConcurrentDictionary<string, Type>();

		RazorEngineService(TemplateServiceConfiguration config) { _config = config; }

		public static RazorEngineService Create(TemplateServiceConfiguration config) {
			return new RazorEngineService(config);
		}

		/// <summary>key のテンプレートをコンパイル（キャッシュ済みなら再利用）して実行する</summary>
		public string RunCompile(string template, string key, Type modelType = null, object model = null, DynamicViewBag viewBag = null) {
			// The viewBag argument is ignored, while RazorEngine exposes it to the template as
			// ViewBag. The cache key is the given key plus the model type's name, so a different
			// template text under the same key and model type reuses the first compiled type.
			Type t = _cache.GetOrAdd(key + "|" + modelType, k => Compile(template, modelType));
			dynamic inst = Activator.CreateInstance(t);
			inst.encode = !_config.DisableEncoding;
			return inst.Run(model);
		}

		Type Compile(string template, Type modelType) {
			var host = new RazorEngineHost(new CSharpRazorCodeLanguage()) {
				DefaultBaseClass = "RazorEngine.Templating.TemplateBase<" + (modelType == null ? "dynamic" : CsName(modelType)) + ">",
				DefaultNamespace = "RazorEngine.Dynamic",
				DefaultClassName = "Template",
				GeneratedClassContext = new GeneratedClassContext("Execute", "Write", "WriteLiteral"),
			};
			foreach (string ns in _config.Namespaces) host.NamespaceImports.Add(ns);
			GeneratorResults gen;
			using (var reader = new StringReader(template)) {
				gen = new RazorTemplateEngine(host).GenerateCode(reader);
			}
			if (!gen.Success) {
				// Parse errors surface as InvalidOperationException here, and compile errors below
				// do the same, where RazorEngine throws TemplateParsingException and
				// TemplateCompilationException.
				throw new InvalidOperationException("Razor parse error: " + string.Join("; ", gen.ParserErrors.Select(e => e.Location + " " + e.Message)));
			}
			var param = new CompilerParameters { GenerateInMemory = true };
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies()) {
				if (!asm.IsDynamic && !string.IsNullOrEmpty(asm.Location)) param.ReferencedAssemblies.Add(asm.Location);
			}
			using (var provider = new CSharpCodeProvider()) {
				CompilerResults res = provider.CompileAssemblyFromDom(param, gen.GeneratedCode);
				if (res.Errors.HasErrors) {
					throw new InvalidOperationException("Template compile error: " + string.Join("; ", res.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).Select(e => "(" + e.Line + "," + e.Column + ") " + e.ErrorText)));
				}
				return res.CompiledAssembly.GetType("RazorEngine.Dynamic.Template");
			}
		}

		/// <summary>C# のソースに書ける型名（総称型は &lt;…&gt;）</summary>
		static string CsName(Type t) {
			string nm = t.Namespace + "." + t.Name;
			if (!t.IsGenericType) return nm;
			return nm.Substring(0, nm.IndexOf('`')) + "<" + string.Join(",", t.GetGenericArguments().Select(CsName)) + ">";
		}
	}
}
