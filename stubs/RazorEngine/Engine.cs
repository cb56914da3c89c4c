// RazorEngine（Antaris）の代替: Engine.Razor だけを持つ。
using RazorEngine.Configuration;
using RazorEngine.Templating;

namespace RazorEngine {
	/// <summary>既定のテンプレートサービス</summary>
	public static class Engine {
		/// <summary>設定を替えるときは RazorEngineService.Create で作ったものを代入する</summary>
		public static RazorEngineService Razor { get; set; } = RazorEngineService.Create(new TemplateServiceConfiguration());
	}
}
