/*
 * Ribbon handlers for reviewing and acting on database update history from the DBUpd worksheet,
 * plus a transfer-mode toggle and a supplementary-info generator. OnActionBtnChkDBUpd searches the
 * history and writes it into the tblDBHist list object as numbered table and column rows. It keeps
 * the result in lstTabDBUpdHist_Cur and raises isModified_lstTabDBUpdHist_Cur. The apply handler
 * reads one history version back from the sheet through getDataRow_DBUpdHist and passes it to
 * OraDMLFactory, while the reverse handler builds undo, redo or insert SQL from the stored list;
 * neither runs until a search has filled that list. Both share dlgDBUpdateReserveViewModel for
 * their confirmation dialog, and every handler except the mode toggle brackets its work with
 * Env.StartExcelProcess and Env.FinallyProcess.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Core;
using Office = Microsoft.Office.Core;
using System.Collections.Generic;
using static BELTETO.MelleLio.DB.AlterTblScript;

namespace MC7_DB_ASST {
    public partial class Ribbon : Office.IRibbonExtensibility {

        /// <summary>
        /// DBアップデートコンポーネントの送信方式の切り替え
        /// </summary>
        /// <param name="control"></param>
        /// <param name="pressed"></param>
        public void onActionBtnTransNmTyp(Office.IRibbonControl control, bool pressed) {
            // Only the three transfer-mode buttons change Env.transNmTyp; any other control id
            // leaves the mode as it was, and the pressed flag is never consulted, so pressing the
            // already active button keeps that mode.
            if (control.Id == "btnTransNmTypSheet") {
                Env.transNmTyp = Env.TransNmTyp.Sheet;
            } else if (control.Id == "btnTransNmTypClip") {
                Env.transNmTyp = Env.TransNmTyp.Clipboard;
            } else if (control.Id == "btnTransNmTypSelect") {
                Env.transNmTyp = Env.TransNmTyp.Selection;
            }
            // All three buttons are invalidated, not only the clicked one, so the ribbon
            // re-queries every button's state and the previously selected mode button is redrawn
            // as released.
            ribbon.InvalidateControl("btnTransNmTypSheet");
            ribbon.InvalidateControl("btnTransNmTypClip");
            ribbon.InvalidateControl("btnTransNmTypSelect");
        }

        /// <summary>
        /// DBUpdHistシートのデータ変更履歴確認用の情報を取得する
        /// </summary>
        /// <param name="wk"></param>
        /// <param name="lstXCol_Title"></param>
        /// <param name="lstColDataTransfer"></param>
        private string getDataRow_DBUpdHist(Excel.Worksheet wk,List<BELTETO.MelleLio.DB.Models.OraDMLFactory.ExcelCol> lstXCol_Title,List<ColDataTransfer> lstColDataTransfer,bool exHstCol=true) {
            // Reads back one table block written by OnActionBtnChkDBUpd, where the header row is
            // numbered "n-" and its column rows "n-1", "n-2" and so on, and collects the value
            // column under the active cell. The two lists passed in are filled in parallel, one
            // entry each per column. The returned name is the block's table name, or null when the
            // active cell is not on a suitably numbered row.
            Excel.ListObject tbl1;
            tbl1 = Tools.GetListObject(wk, "tblDBHist");

            int tblTopRow = 0;
            int curRow, curCol;
            // curRow is the list-row index and curCol the column index of the active cell inside
            // tbl1; the first locates the block, the second picks which history version is read.
            Excel.ListRow curRec = Tools.GetCurListRow(tbl1, out curRow, out curCol);
            // 対象テーブル
            string existTbl = null; ;

            if (curRec != null) {
                // 最初の番号を取得する
                string num1 = Tools.GetTabCellText(curRec, 1);
                string num1prex = null;
                // The number must contain a dash after its first character; otherwise the method
                // falls through to return null and both lists stay empty.
                if (!string.IsNullOrEmpty(num1) && num1.IndexOf("-") > 0) {
                    num1prex = num1.Substring(0, num1.IndexOf("-") + 1);
                    int curTblSubColNo = 0;
                    string[] arrNum1 = num1.Split('-');
                    if (arrNum1.Length == 2) {
                        curTblSubColNo = Convert.ToInt32(arrNum1[1]);
                    }
                    // Steps back to the block's first column row: with the active cell on list row
                    // 10 numbered "2-3", curTblSubColNo is 3 and tblTopRow is 10 - 3 + 1 = 8, the
                    // row numbered "2-1".
                    tblTopRow = curRow - curTblSubColNo + 1;
                    int oneTblTopRow = tblTopRow;

                    // Walks down from the first column row until a number no longer starts with
                    // the prefix, such as "2-", which happens at the next block's header "3-";
                    // because the prefix keeps the dash, "12-1" or "20-1" never match "2-".
                    for (int i = oneTblTopRow; ; i++) {
                        curRec = tbl1.ListRows[i];
                        num1 = Tools.GetTabCellText(curRec, 1);
                        if (!num1.StartsWith(num1prex)) {
                            break;
                        }
                        BELTETO.MelleLio.DB.Models.OraDMLFactory.ExcelCol oXCol = new BELTETO.MelleLio.DB.Models.OraDMLFactory.ExcelCol();
                        oXCol.colNm = Tools.GetTabCellText(curRec, 2);
                        // With exHstCol true, as in the call shown, the HST_ID and HST_TYPE
                        // history columns get no entry in either list.
                        if (exHstCol && (oXCol.colNm == "HST_ID" || oXCol.colNm == "HST_TYPE")) {
                            continue;
                        }
                        lstXCol_Title.Add(oXCol);
                        ColDataTransfer dt = new ColDataTransfer();
                        lstColDataTransfer.Add(dt);
                        dt.colNm = oXCol.colNm;
                        // val takes the cell text as displayed, while org below takes the raw cell
                        // value, so both forms of the chosen version travel with the column name.
                        dt.val = Tools.GetTabCellText(curRec, curCol);
                        
                        dt.org = ((Excel.Range)curRec.Range[curCol]).Value;

                    }
                    // The block header sits one row above tblTopRow; its column 2 holds the
                    // history table name, and cutting the last two characters turns a name ending
                    // in _R into the base table name used for the update.
                    existTbl = Tools.GetTabCellText(tbl1.ListRows[tblTopRow - 1], 2);
                    existTbl = existTbl.Substring(0, existTbl.Length - 2);
                    
                    return existTbl;
                }
            }
            return null;
        }


        /// <summary>
        /// Doubles every underscore, so "CO_MST" becomes "CO__MST"; it is applied only to dialog
        /// captions, while itemValue keeps the raw name used for later matching. Null or empty
        /// input is returned unchanged.
        /// </summary>
        private String escapeCovtUnderBar(String s) {
            if (String.IsNullOrEmpty(s)) {
                return s;
            }
            if (s.IndexOf("_") > -1) {
                return s.Replace("_", "__");
            }
            return s;
        }

        /// <summary>
        /// 編集データDB反映
        /// </summary>
        /// <param name="control"></param>
        public void OnActionBtnChkDBUpdExec(Office.IRibbonControl control) {
            // Writes the values of one history version, picked by the active cell in tblDBHist,
            // back to its table: it reuses the history from the last search, confirms through the
            // reserve dialog, then either executes the generated statements or copies them to the
            // clipboard.
            String fncId = "編集データDB反映";
            try {
                
                Env.StartExcelProcess(fncId);

                Excel.Worksheet wk;
                // When another sheet is active, the first DBUpd sheet is only brought to the front
                // and the user is asked to click again; nothing is updated on that click.
                if (!Tools.IsNamedSheet(Env.ActiveSheet, "DBUpd")) {
                    wk = Tools.GetFirstNamedSheet("DBUpd");
                    if (wk == null) {
                        Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。", "DBUpdシート"), null, fncId);
                        return;
                    } else {
                        wk.Select(Type.Missing);
                        Env.ShowInfo(string.Format("MSG-003:本機能の操作シートを開きました。操作シートの画面案内に従って操作情報を入力し、操作ボタンを再度クリックしてください。"), null, fncId);
                        return;
                    }
                } else {
                    wk = Env.ActiveSheet;
                }


                // DB接続設定
                if (!CheckDBSetting(fncId)) {
                    return;
                }
                BELTETO.MelleLio.DB.Workspace oWs = Env.w;

                // lstTabDBUpdHist_Cur is filled by OnActionBtnChkDBUpd and set to null at the
                // start of every search, so this check demands a completed search first.
                if (lstTabDBUpdHist_Cur == null || lstTabDBUpdHist_Cur.Count == 0) {
                    Env.ShowErr(string.Format("MSG-303: {0}を実行した後に、実行してください。。", "データ変更確認"), null, fncId);
                    return;
                }
                List<BELTETO.MelleLio.DB.Models.OraDMLFactory.ExcelCol> lstXCol_Title = new List<BELTETO.MelleLio.DB.Models.OraDMLFactory.ExcelCol>();
                List<ColDataTransfer> lstColDataTransfer = new List<ColDataTransfer>();

                // 対象テーブルを取得する
                String existTbl = getDataRow_DBUpdHist(wk,lstXCol_Title,lstColDataTransfer);

                // テーブル更新対象ダイアログ
                DialogDBUpdateReserve dlg = new DialogDBUpdateReserve();
                // モデルを初期化
                dlgDBUpdateReserveViewModel.tblNms = new List<DialogCmbLstTargetItem>();
                
                // The dialog offers just this one table, already checked, with doubled underscores
                // in the caption and the raw name in itemValue; if the active cell was outside a
                // numbered row, existTbl is null here.
                dlgDBUpdateReserveViewModel.tblNms.Add(new DialogCmbLstTargetItem() { itemValue = existTbl, ischecked = true, caption = escapeCovtUnderBar(existTbl) });
                dlg.initModel(dlgDBUpdateReserveViewModel);
                // 変更情報再ロード
                isModified_lstTabDBUpdHist_Cur = true;

                // 親ウィンドウを取得
                IntPtr oHWnd = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
                // The flag set above makes the next OnActionBtnChkDBUpdReverse rebuild tblNms from
                // the full history list, because this method replaced it with one entry. Making
                // the Excel main window the owner keeps the modal dialog above the Excel window.
                System.Windows.Interop.WindowInteropHelper windowHelper = new System.Windows.Interop.WindowInteropHelper(dlg);
                windowHelper.Owner = oHWnd;


                // ShowDialog returns a nullable bool; cancel, or closing without a result, counts
                // as false and ends the action.
                if (!dlg.ShowDialog().GetValueOrDefault()) {
                    return;
                }
                // Any output type other than Exec makes the factory prepare statements for the
                // clipboard instead of running them.
                bool sqlToClipbord = true;
                if (dlgDBUpdateReserveViewModel.sqlOutputTyp == DBUpdateReserve_SQLOutputTyp.Exec) {
                    sqlToClipbord = false;
                }

                // UPDATE文作成
                BELTETO.MelleLio.DB.Models.OraDMLFactory oFact = new BELTETO.MelleLio.DB.Models.OraDMLFactory(oWs,
                    existTbl,
                    null,
                    lstXCol_Title,
                    null,
                    false,
                    false,
                    true,
                    sqlToClipbord,
                    false,
                    false
                );
                // Init runs before dbColInfo is copied in the loop below, so column information it
                // attaches to the lstXCol_Title entries is already there to copy.
                oFact.Init();

                // 変更情報取得
                
                foreach (ColDataTransfer oColData in lstColDataTransfer) {

                    // getDataRow_DBUpdHist filled both lists with one entry per column under the
                    // same name, so each transfer entry takes the database column info of its
                    // title by a case-insensitive name match; an entry with no match keeps
                    // dbColInfo unset.
                    BELTETO.MelleLio.DB.Models.OraDMLFactory.ExcelCol oExcelCol = lstXCol_Title.Find(x => 
                        string.Equals(x.colNm, oColData.colNm, System.StringComparison.OrdinalIgnoreCase)                        
                    );
                    if (oExcelCol!=null) {
                        oColData.dbColInfo = oExcelCol.dbColInfo;
                    }
                    
                }
                // All collected columns are imported as the single data row 1, and the scripts are
                // then built from it in the order transfer, report, diff.
                oFact.ImportData(1, lstColDataTransfer);
                // UPDATE文を作成
                
                string sqlTransfer =oFact.MakeScript_TransferData();
                // 総合結果
                string sqlReport = oFact.MakeScript_Report();
                // 総合結果
                oFact.MakeScript_Diff();
                // 結果
                if (sqlToClipbord && oFact.error_count==0 && oFact.nochanged_count==0) {
                    // Passing true keeps the text on the clipboard after the application exits.
                    Clipboard.SetDataObject(sqlTransfer, true);
                    Env.ShowInfo("MSG-018: クリップボードにコピーしました。", null, fncId);
                } else if (oFact.nochanged_count == 1) {
                    Env.ShowInfo("MSG-012: 更新がありませんでした。", null, fncId);
                } else if (oFact.error_count == 1) {
                    Env.ShowErr(sqlReport, null, fncId);
                } else {
                    Env.ShowInfo(string.Format("MSG-019: {0} 行データ更新しました", oFact.insert_count+ oFact.update_count)
                        , null, fncId);
                }    
                oFact.FinallyProcess();
                    
               
            } catch (Exception e) {
                // Errors from any step go to Env.ExceptionProcess, and Env.FinallyProcess runs on
                // every path, including the early returns above.
                Env.ExceptionProcess(fncId, e);
            } finally {
                Env.FinallyProcess(ribbon);
            }
        }




        /// <summary>
        /// データ変更リバート（ロールバック）
        /// </summary>
        /// <param name="control"></param>
        public void OnActionBtnChkDBUpdReverse(Office.IRibbonControl control) {
            // Serves three buttons: btnChkDBUpdReverse builds statements that undo the recorded
            // changes, btnChkDBUpdRedo builds statements that reapply them, and
            // btnChkDBUpdMakeInsertSQL builds insert statements; any other id yields no SQL. The
            // statements for the checked tables are either run one by one or gathered for the
            // clipboard.
            String fncId = "変更データリバート・再作成・Insert文作成";
            StringBuilder strResult = new StringBuilder();
            // errMsg is written only through the reverse builder's out parameter, and any
            // non-empty value stops the whole run.
            string errMsg = null;
            try {
                
                Env.StartExcelProcess(fncId);
                // DB接続設定
                if (!CheckDBSetting(fncId)) {
                    return;
                }
                // Excel操作用ワークスペース
                BELTETO.MelleLio.DB.Workspace oWs = Env.w;

                if (lstTabDBUpdHist_Cur == null || lstTabDBUpdHist_Cur.Count == 0) {
                    Env.ShowErr(string.Format("MSG-303: {0}を実行した後に、実行してください。。", "データ変更確認"), null, fncId);
                    return;
                }
                // テーブル更新対象ダイアログ
                DialogDBUpdateReserve dlg = new DialogDBUpdateReserve();
                // モデルを初期化
                
                if (isModified_lstTabDBUpdHist_Cur) {
                    
                    // The table list is rebuilt only after a search or the apply action has
                    // changed it; otherwise the previous model, including the user's check marks,
                    // is shown again.
                    dlgDBUpdateReserveViewModel.tblNms = new List<DialogCmbLstTargetItem>();
                    if (lstTabDBUpdHist_Cur.Count > 1) {
                        // The select-all entry is added only when more than one table is listed.
                        dlgDBUpdateReserveViewModel.tblNms.Add(new DialogCmbLstTargetItem() { itemValue = "--ALL--", caption = "（すべて選択）" });
                    }

                    foreach (BELTETO.MelleLio.DB.DBUpdHstInfo.TabDBUpdHist tbl in lstTabDBUpdHist_Cur) {
                        // History table names lose their last two characters, such as an _R
                        // suffix, so the items and the later match both use the base name.
                        String tblNm = tbl.table_name.Substring(0, tbl.table_name.Length - 2);
                        dlgDBUpdateReserveViewModel.tblNms.Add(new DialogCmbLstTargetItem() { itemValue = tblNm, caption = escapeCovtUnderBar(tblNm) });
                    }
                    isModified_lstTabDBUpdHist_Cur = false;
                }
                dlg.initModel(dlgDBUpdateReserveViewModel);
                // 親ウィンドウを取得
                IntPtr oHWnd = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
                System.Windows.Interop.WindowInteropHelper windowHelper = new System.Windows.Interop.WindowInteropHelper(dlg);
                windowHelper.Owner = oHWnd;


                if (!dlg.ShowDialog().GetValueOrDefault()) {
                    return;
                }


                // Only checked items are taken; when none is checked the action ends without
                // output.
                List<string> tmpTblNms = new List<string>();
                foreach (DialogCmbLstTargetItem tblNm in dlgDBUpdateReserveViewModel.tblNms) {
                    if (tblNm.ischecked) {
                        tmpTblNms.Add(tblNm.itemValue);
                    }
                }
                if (tmpTblNms.Count == 0) {
                    return;
                }
                // 更新方式はUpd?
                BELTETO.MelleLio.DB.Models.OraDMLFactory.InsSQLTyp mkTransInsTyp = BELTETO.MelleLio.DB.Models.OraDMLFactory.InsSQLTyp.Insert;
                // delInsFlg switches the insert style passed to every builder from Insert to
                // DelInsert.
                if (dlgDBUpdateReserveViewModel.delInsFlg) {
                    mkTransInsTyp = BELTETO.MelleLio.DB.Models.OraDMLFactory.InsSQLTyp.DelInsert;
                }
                
                // 総更新行数
                int ttCnt = 0;
                // リバート対象判別
                foreach (BELTETO.MelleLio.DB.DBUpdHstInfo.TabDBUpdHist histTbl in lstTabDBUpdHist_Cur) {
                    String existTbl = histTbl.table_name.Substring(0, histTbl.table_name.Length - 2);

                    // Unchecked tables are skipped, so statements follow the order of
                    // lstTabDBUpdHist_Cur, not the dialog order.
                    if (tmpTblNms.Contains(existTbl)) {
                        List<string> pKeyColNms = histTbl.lstPKeyColNm;
                        bool isCo = false;
                        // With the update-view option on, a table keyed by CO_CD that has real
                        // table info is targeted through the view name from getUpdViewNm, and
                        // CO_CD leaves the key list. The list is copied first so
                        // histTbl.lstPKeyColNm itself keeps CO_CD for later runs.
                        if (dlgDBUpdateReserveViewModel.useUpdVwFlg && 
                            pKeyColNms.Contains(BELTETO.MelleLio.DB.ParseEngine.TableComment.CO_CD) && histTbl.realTInfo!=null) {
                            isCo = true;
                            // 会社横断テーブル
                            existTbl = getUpdViewNm(histTbl.realTInfo);

                            pKeyColNms = new List<string>(pKeyColNms);
                            pKeyColNms.Remove(BELTETO.MelleLio.DB.ParseEngine.TableComment.CO_CD);        
                        }
                        // Each recorded row difference gets its own statement list, built fresh
                        // per row.
                        foreach (BELTETO.MelleLio.DB.DBUpdHstInfo.HistRowDiff histRow in histTbl.dictHistRowDiff.Values) {
                            List<string> lstSQL = new List<string>();

                            if (control.Id == "btnChkDBUpdReverse") {
                                // 逆SQL文を作成
                                List<string> curSQL = BELTETO.MelleLio.DB.DBUpdHstInfo.HistRowDiff.MakeReverseSQL(
                                    existTbl, histRow, pKeyColNms
                                , dlgDBUpdateReserveViewModel.ignoreExCtrlFlg,isCo
                                , histTbl.lstCLOBColNm
                                , mkTransInsTyp
                                , out errMsg);
                                if (curSQL != null && curSQL.Count > 0) {
                                    lstSQL.AddRange(curSQL);
                                }
                                // On an error message the method returns at once: statements
                                // already run in Exec mode stay applied, and statements gathered
                                // so far are not copied to the clipboard.
                                if (!String.IsNullOrEmpty(errMsg)) {
                                    Env.ShowErr(errMsg, null, fncId);
                                    return;
                                }
                                
                            } else if (control.Id == "btnChkDBUpdRedo") {
                                // 正SQL文を作成
                                List<string> curSQL = BELTETO.MelleLio.DB.DBUpdHstInfo.HistRowDiff.MakeRedoSQL(
                                    existTbl, histRow, pKeyColNms
                                    , dlgDBUpdateReserveViewModel.ignoreExCtrlFlg,isCo
                                    , histTbl.lstCLOBColNm
                                    , mkTransInsTyp
                                );
                                if (curSQL != null && curSQL.Count > 0) {
                                    lstSQL.AddRange(curSQL);
                                }
                            } else if (control.Id == "btnChkDBUpdMakeInsertSQL") {                                
                                // Insert文を作成
                                lstSQL = BELTETO.MelleLio.DB.DBUpdHstInfo.HistRowDiff.MakeInsertSQL(
                                    existTbl, histRow, pKeyColNms
                                    ,dlgDBUpdateReserveViewModel.ignoreExCtrlFlg,isCo
                                    , histTbl.lstCLOBColNm
                                    , mkTransInsTyp
                                );

                            }
                            // The insert builder's result replaces lstSQL outright and may be
                            // null, which this check covers.
                            if (lstSQL != null && lstSQL.Count > 0) {

                                foreach (string curUpdSQL in lstSQL) {
                                    if (!String.IsNullOrEmpty(curUpdSQL)) {
                                        // クリップボードに出力
                                        if (dlgDBUpdateReserveViewModel.sqlOutputTyp == DBUpdateReserve_SQLOutputTyp.Exec) {
                                            // In Exec mode each statement runs separately and its
                                            // returned count is added to ttCnt.
                                            ttCnt+=oWs.ExecSQL(curUpdSQL);
                                        } else {
                                            // Copied statements are separated by a blank line.
                                            if (strResult.Length > 0) {
                                                strResult.AppendLine();
                                            }
                                            // A statement whose text ends with a slash, as a
                                            // PL/SQL block terminator does, is copied unchanged;
                                            // any other gets a semicolon, so "DELETE ..." becomes
                                            // "DELETE ...;".
                                            if (curUpdSQL.TrimEnd().EndsWith("/")) {
                                                strResult.AppendLine(curUpdSQL);
                                            } else {
                                                strResult.AppendLine(curUpdSQL + ";");
                                            }

                                        }

                                    }
                                }
                            }
                            

                        }


                    }

                }
                // Clipboard output takes precedence in the final message; otherwise a zero total
                // from Exec mode reports no update, and a positive total is shown as the number of
                // rows changed.
                if (strResult.Length>0) {
                    Clipboard.SetDataObject(strResult.ToString(), true);
                    MessageBox.Show("MSG-018: クリップボードにコピーしました。"
                        , fncId, MessageBoxButtons.OK, MessageBoxIcon.Information);

                } else if (ttCnt==0) {
                    MessageBox.Show("MSG-012: 更新がありませんでした。"
                        , fncId, MessageBoxButtons.OK, MessageBoxIcon.Information);
                } else {
                    MessageBox.Show(string.Format("MSG-019: {0} 行データ更新しました", ttCnt)
                        , fncId, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            } catch (Exception e) {
                Env.ExceptionProcess(fncId, e);
            } finally {
                Env.FinallyProcess(ribbon);
            }
        }


        /// <summary>
        /// データ変更情報確認
        /// </summary>
        /// <param name="control"></param>
        public void OnActionBtnChkDBUpd(Office.IRibbonControl control) {
            // Searches the update history with the criteria in the DBUpd sheet's named cells and
            // lays the result out in tblDBHist: one header row per table, then one row per column,
            // with one history version per sheet column from column 5 on. The list is kept in
            // lstTabDBUpdHist_Cur for the apply, reverse, redo and insert actions.
            String fncId = "DB履歴データ変更確認";
            // Common history bookkeeping columns: they are marked "*" and excluded from change
            // highlighting.
            String[] keys = new String[] { "HST_ID", "UPD_CNTR", "UPD_TS", "UPD_FUNC_ID", "UPD_SRV_REQ_NO" };

            try {

                Env.StartExcelProcess(fncId);
                Excel.Worksheet wk;
                if (!Tools.IsNamedSheet(Env.ActiveSheet, "DBUpd")) {
                    wk = Tools.GetFirstNamedSheet("DBUpd");
                    if (wk==null) {
                        Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。", "DBUpdシート"), null, fncId);
                        return;
                    } else {
                        wk.Select(Type.Missing);
                        Env.ShowInfo(string.Format("MSG-003:本機能の操作シートを開きました。操作シートの画面案内に従って操作情報を入力し、操作ボタンを再度クリックしてください。"), null, fncId);
                        return;
                    }
                } else {
                    wk = Env.ActiveSheet;
                }

                // DB接続設定
                if (!CheckDBSetting(fncId)) {
                    return;
                }
                BELTETO.MelleLio.DB.Workspace oWs = Env.w;

                string srchModuleID = Tools.GetNameValue(wk, "srchModuleID");
                string srchUsrId = Tools.GetNameValue(wk, "srchUsrId");
                string srchActionId = Tools.GetNameValue(wk, "srchActionId");
                string srchSrvReqNo = Tools.GetNameValue(wk, "srchSrvReqNo");
                string srchTblNm = Tools.GetNameValue(wk, "srchTblNm");
                string srchPkeyVals = Tools.GetNameValue(wk, "srchPkeyVals");
                string srchUpdCntr = Tools.GetNameValue(wk, "srchUpdCntr");


                //作業履歴のみ
                bool extOffFuncHstTblFlg = !(bool)wk.Names.Item("srchOperHistFlg", Type.Missing, Type.Missing).RefersToRange.Value;  // true:作業履歴のみ、false: 画面機能IDで定義されていないテーブルの変更及びinsert以外はFalse
                bool extFuncEnableTblFlg = !(bool)wk.Names.Item("srchNoDACFlg", Type.Missing, Type.Missing).RefersToRange.Value;   // true: 画面機能IDを除く、false : 画面機能IDに存在するテーブル

                // Screen updating is off while the search and sheet writes run; table and column
                // info are reloaded from JSON before the name lookup below uses them.
                Globals.ThisWorkbook.Application.StatusBar = "Searching ...";
                Globals.ThisWorkbook.Application.ScreenUpdating = false;
                oWs.oEntity.ReadTabInfosFromJSON(oWs,false);
                oWs.ReadTabColumnInfosFromJSON(false);

                // A table name not already ending in _R is mapped to its history table: the
                // workspace mapping first, otherwise the upper-cased name plus _R, falling back to
                // _ALL_R when no such user table exists. For example, "emp" becomes "EMP_R", or
                // "EMP_ALL_R" if EMP_R is absent.
                if (!String.IsNullOrEmpty(srchTblNm) && !srchTblNm.ToUpper().EndsWith("_R")) {
                    string rTblNm = oWs.GetRTableNm(srchTblNm);
                    if (!string.IsNullOrEmpty(rTblNm)) {
                        srchTblNm = rTblNm;
                    } else {
                        string tmp = srchTblNm;
                        srchTblNm = tmp.ToUpper() + "_R";
                        if (oWs.GetUserTables(false, srchTblNm).Count == 0) {
                            srchTblNm = tmp.ToUpper() + "_ALL_R";
                        }
                    }
                }
                
                // #5 更新履歴取得
                bool toLarge = true;
                bool toNext = true;
                // The button id selects the paging mode: the default button passes toLarge true
                // and toNext true, btnChkDBUpdPrior passes false and true, and btnChkDBUpdNext
                // passes false and false.
                if (control.Id == "btnChkDBUpdPrior") {
                    toLarge = false;
                } else if (control.Id == "btnChkDBUpdNext") {
                    toLarge = false;
                    toNext = false;
                }

                // The previous result is dropped before the query, so if the query throws, the
                // apply and reverse actions find no history and ask for a new search; the flag
                // makes the reverse dialog rebuild its table list.
                lstTabDBUpdHist_Cur = null;
                isModified_lstTabDBUpdHist_Cur = true;
                BELTETO.MelleLio.DB.DBUpdHstInfo tblInfo = oWs.DBUpdHstInfo(srchModuleID, srchUsrId, srchActionId, srchSrvReqNo, srchTblNm, srchPkeyVals, srchUpdCntr, extOffFuncHstTblFlg, toLarge, extFuncEnableTblFlg, toNext);



                
                // DBHISTシート
                Excel.ListObject tbl1;
                tbl1 = Tools.GetListObject(wk, "tblDBHist");

                // The table is reset before anything is written, so when nothing is found the
                // return below leaves it empty.
                Tools.InitTab(tbl1, 3);

                int curXTbl = 0;
                int subTblCnt = 0;
                Excel.ListRow oListRec;

                if (tblInfo.lstHstHeaderInfo == null || tblInfo.lstHstHeaderInfo.Count == 0) {
                    // The plain not-found message appears when both module id and service request
                    // number are empty, or when a table name is given; otherwise a hint to
                    // continue with the previous-search button is appended.
                    if (string.IsNullOrEmpty(srchModuleID) && string.IsNullOrEmpty(srchSrvReqNo) || !string.IsNullOrEmpty(srchTblNm)) {
                        Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。", "更新履歴データ"), null, fncId);
                    } else {
                        Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。", "更新履歴データ") + "継続検索する場合、[前処理のデータ変更確認]を押してください。", null, fncId);
                    }
                    return;
                }

                // 列タイトル
                for (int i = tbl1.ListColumns.Count - 5; i < tblInfo.GetMaxRowCount(); i++) {
                    tbl1.ListColumns.Add(5 + i);
                }

                // 未更新テーブル追加
                if (tblInfo.lstTabDBUpd != null) {
                    // Tables with data but no history are wrapped as entries with hstFlg false and
                    // appended to the same list, so they get header rows showing "新規" once per
                    // data row.
                    foreach (BELTETO.MelleLio.DB.DBUpdHstInfo.TabDBUpd tabDBupd in tblInfo.lstTabDBUpd) {
                        BELTETO.MelleLio.DB.DBUpdHstInfo.TabDBUpdHist tabDbUpdHist = new BELTETO.MelleLio.DB.DBUpdHstInfo.TabDBUpdHist();
                        tabDbUpdHist.table_name = tabDBupd.table_name;
                        tabDbUpdHist.dt = tabDBupd.dt;
                        tabDbUpdHist.hstFlg = false;
                        tblInfo.lstTabDBUpdHist.Add(tabDbUpdHist);
                    }

                }
                // The search's own list is stored, including the appended entries and the CLOB
                // column names filled in while rows are written below.
                lstTabDBUpdHist_Cur = tblInfo.lstTabDBUpdHist;


                foreach (BELTETO.MelleLio.DB.DBUpdHstInfo.TabDBUpdHist tdu in tblInfo.lstTabDBUpdHist) {

                    subTblCnt++;
                    // Each new row is added and then addressed by index curXTbl+1, so rows are
                    // written in sequence from list row 1; curXTbl counts every header and column
                    // row written so far.
                    oListRec = tbl1.ListRows.AddEx(curXTbl + 2);
                    oListRec = tbl1.ListRows[curXTbl + 1];

                    curXTbl++;

                    // 連番
                    oListRec.Range[1] = subTblCnt.ToString() + "-";
                    // テーブル名
                    oListRec.Range[2] = tdu.table_name;
                    if (tdu.tInfo != null) {
                        // コメント（列タイトル）
                        oListRec.Range[3] = tdu.tInfo.cmmt;
                    }

                    // タイプ
                    oListRec.Range[4] = "(Table)";
                    int oneTblCnt4HstID = 0;
                    // The header's value cells use the same order as the column rows: plain row
                    // order without primary-key grouping, otherwise key group by key group in the
                    // order of each group's history ids, so each sheet column shows one history
                    // version.
                    if (!tdu.hstFlg) {
                        for (int valCnt4HstID = 0; valCnt4HstID < tdu.dt.Rows.Count; valCnt4HstID++) {
                            oListRec.Range[5 + valCnt4HstID] = "新規";
                            oneTblCnt4HstID += 1;
                        }
                    } else if (tdu.lstPkeyStr == null) {

                        for (int valCnt4HstID = 0; valCnt4HstID < tdu.dt.Rows.Count; valCnt4HstID++) {
                            
                            oListRec.Range[5 + valCnt4HstID] = tdu.GetHstTypeStr(tdu.dt.Rows[valCnt4HstID]);
                            oneTblCnt4HstID += 1;
                        }
                    } else {

                        foreach (string pkvalStr in tdu.lstPkeyStr) {
                            List<decimal> lstHstID = tdu.dictPKeyStr[pkvalStr];

                            for (int valCnt4HstID = 0; valCnt4HstID < lstHstID.Count; valCnt4HstID++) {
                                decimal curHstID = lstHstID[valCnt4HstID];
                                // Rows.Find searches by the DataTable's primary key, here a
                                // history id.
                                DataRow dr = tdu.dt.Rows.Find(curHstID);
                                oListRec.Range[5 + oneTblCnt4HstID] = tdu.GetHstTypeStr(dr);
                                oneTblCnt4HstID += 1;
                            }
                        }
                    }




                    // 列単位
                    int curCol = 0;
                    foreach (DataColumn col in tdu.dt.Columns) {
                        oListRec = tbl1.ListRows.AddEx(curXTbl + 2);
                        oListRec = tbl1.ListRows[curXTbl + 1];
                        oListRec.Range[1] = subTblCnt.ToString() + "-" + (curCol + 1).ToString();
                        oListRec.Range[2] = col.ColumnName;

                        BELTETO.MelleLio.DB.TabColumnInfo tCol;
                        tCol = new BELTETO.MelleLio.DB.TabColumnInfo();
                        // The default info object is replaced only when the table has a column
                        // info list; the comment and CLOB steps act only when col_nm is set.
                        tCol.nullable = true;
                        if (tdu.lstSubTColInfo != null) {
                            tCol = BELTETO.MelleLio.DB.MCDBTools.getColInfo(tdu.lstSubTColInfo, col.ColumnName);
                            if (!string.IsNullOrEmpty(tCol.col_nm)) {
                                oListRec.Range[3] = tCol.cmmt;
                            }
                        }
                        if (tdu.lstPKeyColNm.Contains(col.ColumnName)) {
                            oListRec.Range[4] = "(Pkey)";
                        }

                        // Columns with type code CLB are recorded in lstCLOBColNm, which the
                        // reverse, redo and insert builders receive.
                        if (!string.IsNullOrEmpty(tCol.col_nm) && tCol.mcDTyp == "CLB") {
                            if (tdu.lstCLOBColNm == null) {
                                tdu.lstCLOBColNm = new List<string>();
                            }
                            tdu.lstCLOBColNm.Add(tCol.col_nm);
                        }

                        int oneColCnt4HstID = 0;

                        int tmpPkeyCnt = 0;

                        // lstChangeIns gathers the deleted (D) rows of the current key group in
                        // order, so a later insert can be compared with the delete at the same
                        // position.
                        List<System.Data.DataRow> lstChangeIns = new List<System.Data.DataRow>();

                        int curDiffValCnt = 0;
                        if (tdu.lstPkeyStr == null) {
                            // Without key grouping, values are written in row order and nothing is
                            // highlighted.
                            for (int valCnt4HstID = 0; valCnt4HstID < tdu.dt.Rows.Count; valCnt4HstID++) {
                                oListRec.Range[5 + oneColCnt4HstID] = Tools.GetDisplayValue(tdu.dt.Rows[valCnt4HstID][col.ColumnName]);
                                oneColCnt4HstID += 1;
                            }
                        } else {

                            foreach (string pkvalStr in tdu.lstPkeyStr) {
                                List<decimal> lstHstID = tdu.dictPKeyStr[pkvalStr];
                                string valBeforeIns = null;
                                lstChangeIns.Clear();
                                curDiffValCnt = 0;
                                for (int valCnt4HstID = 0; valCnt4HstID < lstHstID.Count; valCnt4HstID++) {
                                    decimal curHstID = lstHstID[valCnt4HstID];
                                    DataRow dr = tdu.dt.Rows.Find(curHstID);

                                    // 削除履歴を保持する
                                    if ((string)dr["hst_type"] == "D") {
                                        lstChangeIns.Add(dr);    
                                    }

                                    //変更情報
                                    oListRec.Range[5 + oneColCnt4HstID] = Tools.GetDisplayValue(dr[col.ColumnName]);

                                    // 変更情報SQL該当
                                    // 共通KEY以外の更新履歴
                                    if (!keys.Contains<string>(col.ColumnName) && !tCol.isKey) {
                                        // Highlighting covers only columns that are neither common
                                        // history columns nor key columns. An insert row is
                                        // compared with the deleted row at the same position in
                                        // its group, so a delete followed by a reinsert counts as
                                        // a change only where a value differs: with D(A) then
                                        // I(B), the insert's cell is highlighted.
                                        if ((string)dr["hst_type"] == "I") {
                                            // insertは一塊にする
                                            curDiffValCnt += 1;
                                            if (lstChangeIns.Count >= curDiffValCnt
                                                && !string.Equals(lstChangeIns[curDiffValCnt - 1][col.ColumnName].ToString(), (dr[col.ColumnName]).ToString())) {
                                                tmpPkeyCnt += 1;

                                                (oListRec.Range[5 + oneColCnt4HstID] as Excel.Range).Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(255, 255, 153));
                                            }
                                        } else {
                                            // Insert以外
                                            if (valCnt4HstID > 0 && !string.Equals(valBeforeIns, (dr[col.ColumnName]).ToString())) {
                                                // Other rows are compared with the previous row of
                                                // the group, so the first row of each group is never
                                                // highlighted; with U(A) then U(B) the second cell
                                                // turns light yellow, converted to an OLE color for
                                                // Excel.
                                                tmpPkeyCnt += 1;
                                                (oListRec.Range[5 + oneColCnt4HstID] as Excel.Range).Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(255, 255, 153));
                                            }

                                        }
                                    }
                                    // The previous value is updated after every row, deletes and
                                    // inserts included, so the next non-insert row compares
                                    // against it.
                                    valBeforeIns = dr[col.ColumnName].ToString();
                                    oneColCnt4HstID += 1;


                                }
                            }
                        }


                        // "*" marks common history columns and overwrites any "(Pkey)" written
                        // earlier; "U" marks a column with at least one highlighted change across
                        // all key groups.
                        if (keys.Contains<String>(col.ColumnName)) {
                            oListRec.Range[4] = "*";
                        }
                        if (tmpPkeyCnt > 0) {
                            oListRec.Range[4] = "U";
                        }
                        curXTbl++;

                        curCol++;
                    }

                }




            } catch (Exception e) {
                Env.ExceptionProcess(fncId, e);
            } finally {
                Env.FinallyProcess(ribbon);
            }
        }


        /// <summary>
        /// 補足情報作成
        /// </summary>
        /// <param name="control"></param>
        public void OnActionBtnGenCodeCmm(Office.IRibbonControl control) {
            // Runs the CG_Html generator behind a progress dialog: the total comes from a search
            // before generation, warnings are reset to an empty list, and ShowStatusBar becomes
            // the workspace's status callback before CodeGen starts.
            String fncId = "補足情報作成";
            try {
                Env.StartExcelProcess(fncId);
                // Excel操作用ワークスペース
                BELTETO.MelleLio.DB.Workspace oWs = Env.w;

                BELTETO.MelleLio.DB.CG_Html entGen = new BELTETO.MelleLio.DB.CG_Html(oWs);
                dlgProgress = new DialogProgress();
                DialogProgressViewModel dlgModel = (DialogProgressViewModel)dlgProgress.DataContext;

                // Show rather than ShowDialog lets the code below run while the dialog stays open;
                // it is kept in the dlgProgress field, not a local.
                dlgProgress.Show();
                dlgModel.totalCount = entGen.Srch(false).Count;
                
                // 警告初期化
                oWs.warnings = new List<string>();
                // プロセス状態表示def
                oWs.ShowStatusAction = ShowStatusBar;
                entGen.CodeGen();

                dlgProgress.Close();
            } catch (Exception e) {
                Env.ExceptionProcess(fncId, e);
            } finally {
                Env.FinallyProcess(ribbon);
            }
        }
    }
}
