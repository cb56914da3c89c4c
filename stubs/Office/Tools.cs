// VSTO ランタイム (Microsoft.Office.Tools.Excel, Microsoft.Office.Tools.Ribbon,
// Microsoft.VisualStudio.Tools.Applications.Runtime) の代替。
// ホスト項目 (ThisWorkbook, Sheet1..Sheet13) と Globals が使う形だけを置く。
// Excel に読み込まれたとき、VSTO ランタイムが Factory と IServiceProvider (ブック・シートを渡す) を与え、
// IStartup を通してホスト項目を起動する。手元に VSTO はないので、起動するものは Excel 側にある。
using System;
using Microsoft.Office.Core;

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    /// <summary>ランタイムがホスト項目を起動・終了するときに呼ぶ口。</summary>
    public interface IStartup
    {
        void Initialize();
        void FinishInitialization();
        void OnShutdown();
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>リボンを作る工場。VSTO ランタイムが渡す。</summary>
    public interface RibbonFactory
    {
    }

    /// <summary>デザイナー リボンの集まり。ここではデザイナー リボンはなく、XML リボンだけを使う。</summary>
    public abstract class RibbonCollectionBase
    {
        protected RibbonCollectionBase(RibbonFactory factory)
        {
        }
    }
}

namespace Microsoft.Office.Tools.Excel
{
    using Microsoft.Office.Tools.Ribbon;
    using Microsoft.VisualStudio.Tools.Applications.Runtime;
    using Excel = Microsoft.Office.Interop.Excel;

    /// <summary>Excel 用の工場。VSTO ランタイムが渡す。</summary>
    public interface Factory
    {
        RibbonFactory GetRibbonFactory();
    }

    /// <summary>ブックのシート選択変更 (Excel の SheetSelectionChange)。</summary>
    public delegate void WorkbookEvents_SheetSelectionChangeEventHandler(object Sh, Excel.Range Target);

    /// <summary>ホスト項目の共通部分: 起動・終了の順序と Startup/Shutdown イベント。</summary>
    public abstract class HostItemBase : IStartup
    {
        /// <summary>
        /// Only the service provider is kept here; the factory, cookie and identifier are dropped.
        /// Nothing in this stub subscribes to Excel's events, so SheetSelectionChange is never
        /// raised, unlike VSTO, which forwards it from the workbook's SheetSelectionChange.
        /// </summary>
        protected HostItemBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            ServiceProvider = serviceProvider;
        }

        protected IServiceProvider ServiceProvider { get; }

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        protected virtual void Initialize() { }

        protected virtual void FinishInitialization() { }

        protected virtual void OnStartup() { Startup?.Invoke(this, EventArgs.Empty); }

        protected virtual void OnShutdown() { Shutdown?.Invoke(this, EventArgs.Empty); }

        void IStartup.Initialize() { Initialize(); }

        void IStartup.FinishInitialization() { FinishInitialization(); }

        void IStartup.OnShutdown() { OnShutdown(); }
    }

    /// <summary>ドキュメント (ブック) のホスト項目。Excel のブックはサービスとして渡される。</summary>
    public abstract class WorkbookBase : HostItemBase
    {
        protected WorkbookBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
            : base(factory, serviceProvider, primaryCookie, identifier)
        {
        }

        public Excel.Workbook InnerObject { get { return (Excel.Workbook)ServiceProvider.GetService(typeof(Excel.Workbook)); } }

        public Excel.Application Application { get { return InnerObject.Application; } }

        public string FullName { get { return InnerObject.FullName; } }

        /// <summary>Excel がシートの選択変更を知らせる。</summary>
        public event WorkbookEvents_SheetSelectionChangeEventHandler SheetSelectionChange;

        /// <summary>Excel がリボン定義を求めるときに呼ぶ。</summary>
        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject() { return null; }
    }

    /// <summary>シートのホスト項目。</summary>
    public abstract class WorksheetBase : HostItemBase
    {
        protected WorksheetBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
            : base(factory, serviceProvider, primaryCookie, identifier)
        {
        }
    }
}
