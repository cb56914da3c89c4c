// ThisWorkbook と Globals の生成部分（VSTO のデザイナーが ThisWorkbook.Designer.cs に生成する部分）
namespace MC7_DB_ASST {
    
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public sealed partial class ThisWorkbook : global::Microsoft.Office.Tools.Excel.WorkbookBase {
        
        public ThisWorkbook(global::Microsoft.Office.Tools.Excel.Factory factory, global::System.IServiceProvider serviceProvider) : 
                base(factory, serviceProvider, "ThisWorkbook", "ThisWorkbook") {
            Globals.Factory = factory;
        }
        
        protected override void Initialize() {
            base.Initialize();
            Globals.ThisWorkbook = this;
        }
        
        protected override void FinishInitialization() {
            this.InternalStartup();
            this.OnStartup();
        }
    }
    
    internal sealed partial class Globals {
        
        private static ThisWorkbook _ThisWorkbook;
    }
    
    /// <summary>
    /// デザイナー リボンの集まり。リボンは Ribbon.xml（Ribbon）だけで、デザイナー リボンはない。
    /// </summary>
    internal sealed partial class ThisRibbonCollection : global::Microsoft.Office.Tools.Ribbon.RibbonCollectionBase {
        
        internal ThisRibbonCollection(global::Microsoft.Office.Tools.Ribbon.RibbonFactory factory) : 
                base(factory) {
        }
    }
}
