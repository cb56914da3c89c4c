// Sheet1..Sheet13 のホスト項目（VSTO のデザイナーが SheetN.Designer.cs に生成する部分）。
// MC7_DB_ASST.xlsx のシートを左から順に: 1 ConnectUs（設定）, 2 TableSearch, 3 ColumnSearch, 4 PanelSearch,
// 5 SQLSearch, 6 TableHistory（キー History。History はシート名に使えない）, 7 OtherHistory, 8 DBUpd, 9 AlterTbl, 10 TransNm, 11 TriggerCheck, 12 SpecCopyPaste, 13 KnowHow。
// コードはシートをこれらの型ではなく、A1 の名前 ____sheet____<Key>（ConnectUs はシート名）で見分ける。
namespace MC7_DB_ASST {
    using Factory = global::Microsoft.Office.Tools.Excel.Factory;
    using IServiceProvider = global::System.IServiceProvider;

    public sealed partial class Sheet1 : global::Microsoft.Office.Tools.Excel.WorksheetBase {
        public Sheet1(Factory factory, IServiceProvider serviceProvider) : base(factory, serviceProvider, "Sheet1", "Sheet1") { }
        protected override void Initialize() { base.Initialize(); Globals.Sheet1 = this; }
    }

    public sealed partial class Sheet2 : global::Microsoft.Office.Tools.Excel.WorksheetBase {
        public Sheet2(Factory factory, IServiceProvider serviceProvider) : base(factory, serviceProvider, "Sheet2", "Sheet2") { }
        protected override void Initialize() { base.Initialize(); Globals.Sheet2 = this; }
    }

    public sealed partial class Sheet3 : global::Microsoft.Office.Tools.Excel.WorksheetBase {
        public Sheet3(Factory factory, IServiceProvider serviceProvider) : base(factory, serviceProvider, "Sheet3", "Sheet3") { }
        protected override void Initialize() { base.Initialize(); Globals.Sheet3 = this; }
    }

    public sealed partial class Sheet4 : global::Microsoft.Office.Tools.Excel.WorksheetBase {
        public Sheet4(Factory factory, IServiceProvider serviceProvider) : base(factory, serviceProvider, "Sheet4", "Sheet4") { }
        protected override void Initialize() { base.Initialize(); Globals.Sheet4 = this; }
    }

    public sealed partial class Sheet5 : global::Microsoft.Office.Tools.Excel.WorksheetBase {
        public Sheet5(Factory factory, IServiceProvider serviceProvider) : base(factory, serviceProvider, "Sheet5", "Sheet5") { }
        protected override void Initialize() { base.Initialize(); Globals.Sheet5 = this; }
    }

    public sealed partial class Sheet6 : global::Microsoft.Office.Tools.Excel.WorksheetBase {
        public Sheet6(Factory factory, IServiceProvider serviceProvider) : base(factory, serviceProvider, "Sheet6", "Sheet6") { }
        protected override void Initialize() { base.Initialize(); Globals.Sheet6 = this; }
    }

    public sealed partial class Sheet7 : global::Microsoft.Office.Tools.Excel.WorksheetBase {
        public Sheet7(Factory factory, IServiceProvider serviceProvider) : base(factory, serviceProvider, "Sheet7", "Sheet7") { }
        protected override void Initialize() { base.Initialize(); Globals.Sheet7 = this; }
    }

    public sealed partial class Sheet8 : global::Microsoft.Office.Tools.Excel.WorksheetBase {
        public Sheet8(Factory factory, IServiceProvider serviceProvider) : base(factory, serviceProvider, "Sheet8", "Sheet8") { }
        protected override void Initialize() { base.Initialize(); Globals.Sheet8 = this; }
    }

    public sealed partial class Sheet9 : global::Microsoft.Office.Tools.Excel.WorksheetBase {
        public Sheet9(Factory factory, IServiceProvider serviceProvider) : base(factory, serviceProvider, "Sheet9", "Sheet9") { }
        protected override void Initialize() { base.Initialize(); Globals.Sheet9 = this; }
    }

    public sealed partial class Sheet10 : global::Microsoft.Office.Tools.Excel.WorksheetBase {
        public Sheet10(Factory factory, IServiceProvider serviceProvider) : base(factory, serviceProvider, "Sheet10", "Sheet10") { }
        protected override void Initialize() { base.Initialize(); Globals.Sheet10 = this; }
    }

    public sealed partial class Sheet11 : global::Microsoft.Office.Tools.Excel.WorksheetBase {
        public Sheet11(Factory factory, IServiceProvider serviceProvider) : base(factory, serviceProvider, "Sheet11", "Sheet11") { }
        protected override void Initialize() { base.Initialize(); Globals.Sheet11 = this; }
    }

    public sealed partial class Sheet12 : global::Microsoft.Office.Tools.Excel.WorksheetBase {
        public Sheet12(Factory factory, IServiceProvider serviceProvider) : base(factory, serviceProvider, "Sheet12", "Sheet12") { }
        protected override void Initialize() { base.Initialize(); Globals.Sheet12 = this; }
    }

    public sealed partial class Sheet13 : global::Microsoft.Office.Tools.Excel.WorksheetBase {
        public Sheet13(Factory factory, IServiceProvider serviceProvider) : base(factory, serviceProvider, "Sheet13", "Sheet13") { }
        protected override void Initialize() { base.Initialize(); Globals.Sheet13 = this; }
    }

}
