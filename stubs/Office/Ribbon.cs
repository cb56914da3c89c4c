// Office Core (Microsoft.Office.Core) のリボン インターフェースの代替。
// Excel が手元にないため、Excel が IRibbonExtensibility を通して読み込むリボン定義の形だけを置く。
// 実装は Office (Excel 本体) が渡すもので、ここでは何も実装しない。
namespace Microsoft.Office.Core
{
    /// <summary>ドキュメント カスタマイズが Office にリボン定義 (XML) を渡す口。</summary>
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    /// <summary>onLoad で渡されるリボン。コントロールの再描画を頼む。</summary>
    public interface IRibbonUI
    {
        void Invalidate();
        void InvalidateControl(string ControlID);
    }

    /// <summary>コールバックに渡されるコントロール。</summary>
    public interface IRibbonControl
    {
        string Id { get; }
    }
}
