/*
 * Ties workbook events to the Ribbon object. Excel asks for the ribbon through
 * CreateRibbonExtensibilityObject, which creates and keeps it; startup then forwards selection
 * changes to it and starts a one-second timer that calls its background routine. Shutdown stops
 * the timer and unloads the ribbon, and the ?. calls skip all of this while no ribbon exists.
 */
using System;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;

namespace MC7_DB_ASST
{
    /// <summary>
    /// ドキュメント (MC7_DB_ASST.xlsx) のホスト項目。Excel がこのブックを開くと VSTO ランタイムが作り、
    /// リボン (Ribbon.xml と Ribbon) を求め、シートの選択変更を知らせる。
    /// </summary>
    public partial class ThisWorkbook
    {
        /// <summary>Excel に渡したリボン。シートの選択変更とバックグラウンド処理を渡す先</summary>
        private Ribbon ribbon = null;

        /// <summary>リボンの有効状態を定期的に見直すタイマー（Ribbon.BackGround_Process）</summary>
        private System.Timers.Timer backGroundTimer = null;

        private void ThisWorkbook_Startup(object sender, System.EventArgs e)
        {
            this.SheetSelectionChange += ThisWorkbook_SheetSelectionChange;

            backGroundTimer = new System.Timers.Timer(1000);
            // System.Timers.Timer raises Elapsed on a thread-pool thread, not Excel's main thread,
            // so BackGround_Process runs off that thread every 1000 ms.
            backGroundTimer.Elapsed += (s, ev) => ribbon?.BackGround_Process();
            backGroundTimer.Start();
        }

        private void ThisWorkbook_Shutdown(object sender, System.EventArgs e)
        {
            backGroundTimer?.Stop();
            ribbon?.unload();
        }

        private void ThisWorkbook_SheetSelectionChange(object Sh, Excel.Range Target)
        {
            ribbon?.Sheet_SelectionChange(Target);
        }

        protected override Office.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            ribbon = new Ribbon();
            return ribbon;
        }

        #region VSTO で生成されたコード

        /// <summary>
        /// デザイナーのサポートに必要なメソッドです。
        /// このメソッドの内容をコード エディターで変更しないでください。
        /// </summary>
        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisWorkbook_Startup);
            this.Shutdown += new System.EventHandler(ThisWorkbook_Shutdown);
        }

        #endregion
    }
}
