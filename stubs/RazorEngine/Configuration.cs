// RazorEngine.Configuration の代替: CG_Tools.InitRazor が設定する項目だけを持つ。
using System.Collections.Generic;

namespace RazorEngine.Configuration {
	/// <summary>テンプレートサービスの設定</summary>
	public class TemplateServiceConfiguration {
		/// <summary>生成クラスに付ける using（テンプレート内の @using に加える）</summary>
		public ISet<string> Namespaces { get; set; } = new HashSet<string> { "System", "System.Collections.Generic", "System.Linq", "System.Text" };
		/// <summary>true の場合、@値 を HTML エンコードせずにそのまま出力する</summary>
		public bool DisableEncoding { get; set; }
	}
}
