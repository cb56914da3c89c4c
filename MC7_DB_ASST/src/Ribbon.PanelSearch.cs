/*
 * Runs a Ribbon command that searches parsed screen implementation specs and writes the matches
 * into the tblPanel table on the PanelSearch sheet. It also holds a helper that turns position
 * codes into Japanese labels. The handler first settles on the operating sheet, and reads the
 * search conditions from that sheet's named cells. It then gets JSON spec files in one of two
 * ways: it parses one panel workbook in a hidden Excel instance, or it takes JSON files from the
 * workspace's panel folder by name prefix. Each file is loaded and written out in one of three
 * layouts, chosen by the first character of srchLstTyp. Env.StartExcelProcess opens each run and
 * Env.FinallyProcess closes it, and a row counter and the last embedded element name are shared
 * across all files.
 */
namespace MC7_DB_ASST
{
    using Excel = Microsoft.Office.Interop.Excel;
    using System;
    using BELTETO.MelleLio.DB;
    using BELTETO.MelleLio.DB.FileParse;
    using System.Windows.Forms;
    using System.IO;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Office.Core;
    using Microsoft.Office.Interop.Excel;
    using System.Runtime.InteropServices;

    public partial class Ribbon : Microsoft.Office.Core.IRibbonExtensibility
    {
        /// <summary>
        /// The control.Id of the clicked button decides the flow: "btnSrchPanelFile" inserts a
        /// file-picking step, and any other Id searches with the key already on the sheet.
        /// </summary>
        public void OnActionBtnSrchPanel(IRibbonControl control)
        {
            // funcnm is the function title passed to every message box and to the exception
            // handler.
            string funcnm = "画面実装仕様書検索";
            // Declared outside the try so the finally block can quit and release it; it stays null
            // unless a panel workbook is actually parsed.
            Excel.Application xlappPanel = null;

            // Every return below, including the early ones, sits inside this try, so
            // Env.FinallyProcess and the cleanup of the hidden Excel instance run on every exit
            // path. Env.StartExcelProcess is called first and pairs with that FinallyProcess call.
            try
            {
                //現在プロセスID取得する
                Env.StartExcelProcess(funcnm);

                Excel.Worksheet sheet;

                #region シート無し場合/操作シート存在性チェック

                // アクティブのシートは「PanelSearch」の場合
                if (Tools.IsNamedSheet(Env.ActiveSheet, "PanelSearch"))
                {
                    // When the search sheet is already active, its current inputs are used and the
                    // search runs on this same click.
                    sheet = Env.ActiveSheet;
                }
                else // アクティブのシートは「PanelSearch」以外の場合
                {
                    // 操作シート取得
                    sheet = Tools.GetFirstNamedSheet("PanelSearch");

                    #region アクティブのシートは「OtherHistory」の場合
                    // 操作シート存在チェック
                    if (sheet == null)
                    {
                        // A null result from GetFirstNamedSheet means the workbook has no
                        // PanelSearch sheet, so the command stops here with MSG-101.
                        Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。", "PanelSearchシート"), null, funcnm);
                        return;
                    }
                    else
                    {
                        Excel.Worksheet oSheet = Env.ActiveSheet;
                        // Coming from the OtherHistory sheet, the first cell ([1,1], since Excel
                        // value arrays are 1-based) of the matrix GetMatrixVisible returns for the
                        // current selection is taken as the key. It is written into the search
                        // sheet's srchModuleID name, so the user arrives at a prefilled search.
                        if (Tools.IsNamedSheet(oSheet, "OtherHistory"))
                        {
                            string keyPoint;
                            object[,] objPoint = ExcelTools.GetMatrixVisible(Globals.ThisWorkbook.Application.Selection as Excel.Range);

                            // point取る（objPoint=[row,line]）
                            if (objPoint == null || objPoint[1, 1] == null)
                                keyPoint = string.Empty;
                            else
                            {
                                keyPoint = objPoint[1, 1] as string;
                                Tools.SetNameValue(sheet, "srchModuleID", keyPoint);
                            }
                        }
                        // The same prefill is applied when the active sheet is SpecCopyPaste.
                        if (Tools.IsNamedSheet(oSheet, "SpecCopyPaste"))
                        {
                            string keyPoint;
                            object[,] objPoint = ExcelTools.GetMatrixVisible(Globals.ThisWorkbook.Application.Selection as Excel.Range);

                            // point取る（objPoint=[row,line]）
                            if (objPoint == null || objPoint[1, 1] == null)
                                keyPoint = string.Empty;
                            else
                            {
                                keyPoint = objPoint[1, 1] as string;
                                Tools.SetNameValue(sheet, "srchModuleID", keyPoint);
                            }
                        }

                        // シートを選択
                        sheet.Select(Type.Missing);

                        // For any button other than btnSrchPanelFile, this click only switches to
                        // the search sheet and asks the user to enter conditions and click again.
                        // btnSrchPanelFile carries on, because its key comes from the file dialog
                        // below.
                        if (control.Id != "btnSrchPanelFile")
                        {
                            // 操作シートを開きました。
                            Env.ShowInfo(string.Format("MSG-003:本機能の操作シートを開きました。操作シートの画面案内に従って操作情報を入力し、操作ボタンを再度クリックしてください。", new object[] { }), null, funcnm);
                            return;
                        }
                    }
                    #endregion
                }
                #endregion

                //Workspace
                Workspace w = Env.w;

                #region MCPJ上位のパネルのフルパス取得
                ////ファイルを指定する場合
                if (control.Id == "btnSrchPanelFile")
                {
                    // The dialog starts in the workspace folder. The chosen path is stored in
                    // srchModuleID rather than used directly, so the search key is always read
                    // back from that named cell below. Cancel ends the command without searching.
                    FileDialog dlg = new OpenFileDialog();
                    dlg.InitialDirectory = w.folder;
                    dlg.RestoreDirectory = true;
                    dlg.FileName = ".xlsx";
                    dlg.FilterIndex = 1;

                    if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        Tools.SetNameValue(sheet, "srchModuleID", (dlg as OpenFileDialog).FileName);
                    }
                    else
                    {
                        return;
                    }
                }
                #endregion

                #region srchKey等取得
                //パネルID/画面ファイル
                string srchKey = Tools.GetNameValue(sheet, "srchModuleID");
                //ブロック種別
                string blkTyp = Tools.GetNameValue(sheet, "srchBlkTyp");
                //項目名
                string eleNm = Tools.GetNameValue(sheet, "srchItmNm");
                //完全一致かどうか
                bool isFull = sheet.Names.Item("srchType").RefersToRange.Value;
                //リスト表示タイプ
                string lstTyp = Tools.GetNameValue(sheet, "srchLstTyp");
                //リフレッシュフラグ
                bool refreshFlg = sheet.Names.Item("refreshFlg").RefersToRange.Value;

                //検索判断
                if (string.IsNullOrEmpty(srchKey) && string.IsNullOrEmpty(eleNm))
                {
                    //検索条件を指定してください。
                    Env.ShowErr(string.Format("MSG-102: {0}を設定してください。", "検索条件"), sheet.Names.Item("srchModuleID").RefersToRange, funcnm);
                    // Reached when both the panel key and the item name are empty; the error
                    // message points the user at the srchModuleID cell. The srchType and
                    // refreshFlg cells above are converted straight to bool, so a value that isn't
                    // TRUE/FALSE throws and is handled by the catch block.
                    return;
                }

                // 項目検索の場合
                if (refreshFlg && !string.IsNullOrEmpty(eleNm))
                {
                    // 項目検索時、リフレッシュモードを選択することができません。
                    System.Windows.Forms.MessageBox.Show("項目検索時、リフレッシュモードを選択することができません。", funcnm, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);

                    // Refresh mode cannot be combined with an item-name search. The flag is
                    // cleared both on the sheet and in the local variable, so this run and later
                    // runs agree.
                    Tools.SetNameValue(sheet, "refreshFlg", false);
                    refreshFlg = false;
                }
                #endregion

                // The status bar text and ScreenUpdating are set here, only once validation has
                // passed, just before the slow part starts.
                Globals.ThisWorkbook.Application.StatusBar = "Searching ...";
                Globals.ThisWorkbook.Application.ScreenUpdating = false;

                // リフレッシュモードの場合、画面ID/画面名からパネルファイルを取得
                if (refreshFlg && !File.Exists(srchKey))
                {
                    // In refresh mode, a key that is not an existing file path is treated as a
                    // screen ID or name and resolved to its panel file. If nothing is found,
                    // srchKey is left unchanged and the normal lookup below handles it.
                    FileInfo fiPanel = ParseSpecDir.GetPanelFile(w, srchKey);
                    if (null != fiPanel && fiPanel.Exists)
                    {
                        //パネルファイル
                        srchKey = fiPanel.FullName;
                    }
                }

                //フラグを判断
                List<FileInfo> lstJson = new List<FileInfo>();
                // GetSrchModuleID takes the key by ref and may rewrite it. Its result picks the
                // path: an existing file is parsed now; null means a JSON prefix search in the
                // work folder; a non-null missing file adds nothing here and falls through to the
                // fallback below.
                FileInfo fi_this = BELTETO.MelleLio.DB.Tools.GetSrchModuleID(ref srchKey);

                if (null != fi_this && fi_this.Exists)  // ファイル解析
                {
                    // A separate, hidden Excel instance is created and handed to the workspace
                    // only for the duration of Parse. If Parse throws, the finally block still
                    // quits and releases this instance.
                    xlappPanel = new Microsoft.Office.Interop.Excel.Application();
                    xlappPanel.Visible = false; //Exclを新規開くで、バックアプで、見せない。
                    w.xlApp = xlappPanel;

                    PanelXlsx px = new PanelXlsx(w);
                    px.Parse(null, fi_this, ParseCommon.ParseType.Parse);
                    w.xlApp = null;

                    // Only the JSON produced by this parse is searched; no other files from the
                    // work folder are added in this case.
                    lstJson.Add(px.fi_json);
                }
                else if (null == fi_this)   // ファイルを解析しない
                {
                    //画面実行仕様パネル
                    DirectoryInfo diPanel = Env.w.GetWorkFolderInfo_MC7SRC_PANEL();
                    // Without the panel result folder there is nothing to search, so the user is
                    // told to run the non-DB analysis first.
                    if (!diPanel.Exists)
                    {
                        Env.ShowErr("画面実装仕様書の解析結果が見つかりませんでした。DB実装以外の解析を実行してください。", null, funcnm);
                        return;
                    }

                    // Prefix match on the file name: for key "P01" the pattern "P01*.json" picks
                    // up P01.json and P010.json alike. An empty key gives "*.json", which is every
                    // parsed panel.
                    lstJson.AddRange(diPanel.EnumerateFiles(srchKey + "*.json")); // 前方一致検索
                }

                // 解析してJSONがなければ全部（MC7 #42535 #43243）
                if (lstJson.Count == 0 && !string.IsNullOrEmpty(srchKey))
                {
                    // When a non-empty key found no JSON at all, every panel JSON is loaded
                    // instead. The panels are then narrowed only by the srch filter and the
                    // id/name comparison in the list type 1 branch.
                    DirectoryInfo diPanel = Env.w.GetWorkFolderInfo_MC7SRC_PANEL();
                    lstJson.AddRange(diPanel.EnumerateFiles("*.json"));
                }


                // The table's header state is saved before the table is reset with InitTab. It is
                // restored only for list type 1; types 2 and 3 instead call setTitleCol on their
                // own header columns.
                Excel.ListObject tbl = Tools.GetListObject(sheet, "tblPanel");
                //タイトル情報書き込みました
                saveTitleColofPanel(tbl);

                //タイトル バック
                Tools.InitTab(tbl, 3);
                //ハイライト
                int ln = 0;
                // ln counts the rows written so far: each new row is requested at position ln + 1
                // so rows come out in order, and ln == 0 at the end means nothing was found. mbid
                // holds the last embedded element name and is declared outside the file loop, so
                // it carries across blocks and files.
                string mbid = null;
                //タイトル情報戻しました
                //①シートと主画面仕様書; ②仕様書間 ; 
                if (lstTyp.StartsWith("1"))
                {
                    // The first character of srchLstTyp selects the layout: "1" is the filtered
                    // search list, "2" is one panel's block layout, and "3" is code samples for
                    // one panel.
                    restoreTitleColofPanel(tbl);
                }
                // A single filter object is built from isFull, blkTyp and eleNm and reused for
                // every file. After each Search call, its isEmpty() and lstRsultBlk are read.
                PanelSpecFInfoSrch srch = new PanelSpecFInfoSrch(isFull, blkTyp, eleNm);
                for (int i = 0; i < lstJson.Count; i++)
                {
                    FileInfo fi = lstJson[i];
                    // Each JSON file is deserialized into a PanelSpecFInfo; the branches below
                    // only read from it.
                    PanelSpecFInfo info = (PanelSpecFInfo)BELTETO.MelleLio.DB.Tools.LoadJson(fi.FullName, typeof(PanelSpecFInfo));

                    // Layout 2 is written only when exactly one JSON file was found and a key was
                    // given. Otherwise no rows are written, ln stays 0, and the not-found message
                    // appears.
                    if (lstTyp.StartsWith("2") && (lstJson.Count == 1) && !string.IsNullOrEmpty(srchKey))
                    {
                        AddHistoryModule("L", info.id, info.nm);
                        // The panel header row holds "*", the panel ID and the panel name; every
                        // block and element row follows below it.
                        ListRow row = tbl.ListRows.AddEx(ln + 1);
                        //*
                        row.Range[1].Value = "*";
                        row.Range[2].Value = info.id;
                        row.Range[3].Value = info.nm;
                        panelFlg = false;
                        // Columns 7 to 11 get their layout headings before any block rows are
                        // written.
                        setTitleCol(tbl, 7, "PSTN", "詳細について、MCS_0277を参照します。");
                        setTitleCol(tbl, 8, "レイアウト説明", null);
                        setTitleCol(tbl, 9, "Size", null);
                        setTitleCol(tbl, 10, "Expand", null);
                        setTitleCol(tbl, 11, "xy", null);

                        ln++;
                        //persudo pstn
                        List<PanelSpecBlkInfo> lstBlk = new List<PanelSpecBlkInfo>();
                        // Only blocks with pstn_level 1 form the top-level list, while the full
                        // info.lstBlk is passed along with them. ln and colorIdx go by ref, so the
                        // row position keeps advancing after WritePanelBlkRows returns.
                        foreach (PanelSpecBlkInfo blk in info.lstBlk)
                            if (blk.pstn_level == 1)
                                lstBlk.Add(blk);

                        //cs
                        int colorIdx = 0;
                        WritePanelBlkRows(tbl, info.lstBlk, null, null, lstBlk, ref ln, ref colorIdx);
                    }
                    else if (lstTyp.StartsWith("3") && (lstJson.Count == 1) && !string.IsNullOrEmpty(srchKey))
                    {
                        // Layout 3 uses the same single-file, non-empty-key condition as layout 2.
                        AddHistoryModule("L", info.id, info.nm);
                        ListRow row = tbl.ListRows.AddEx(ln + 1);
                        //*
                        row.Range[1].Value = "*";
                        row.Range[2].Value = info.id;
                        row.Range[3].Value = info.nm;
                        panelFlg = false;
                        //項目名
                        setTitleCol(tbl, 7, "項目名.", null);
                        //プロパティ（Ex.値、MCMode、McMeta)の取得、設定用
                        setTitleCol(tbl, 8, "MCBean/MCColumnConfig", "画面プロパティ（Ex.値、MCMode、McMeta)の取得、設定用.").Shape.TextFrame.Characters(12, 15).Font.Color = XlRgbColor.rgbRed;
                        //値設定 Ex.1
                        setTitleCol(tbl, 9, "値設定 Ex.1", null);
                        //値設定 Ex.2
                        setTitleCol(tbl, 10, "値設定 Ex.2", null);
                        //バインドコンテンナ
                        setTitleCol(tbl, 11, "バインドコンテンナ", "バインドデータの取得、設定用.");
                        //値設定 Ex.
                        setTitleCol(tbl, 12, "値設定 Ex.", null);

                        // In the column 8 comment above, Characters(12, 15) reddens 15 characters
                        // from the 12th: "値、MCMode、McMeta".
                        ln++;


                        List<PanelSpecBlkInfo> lstBlk = info.lstBlk;
                        // Here indexTitle stays false, so each element row is numbered from 1
                        // within its block.
                        bool indexTitle = false;
                        int indexBak = 0;
                        foreach (PanelSpecBlkInfo blk in lstBlk)
                        {
                            //空BEANは表示しない
                            if (blk.lstEle != null && blk.lstEle.Count != 0 && blk.hasEditableEle)
                            {

                                // Blocks are skipped when they have no elements or no editable
                                // element. The "*1", "*2" labels count only the blocks actually
                                // shown, through indexBak.
                                row = tbl.ListRows.AddEx(ln + 1);
                                //*{i}
                                row.Range[1].Value = "*" + (indexBak + 1).ToString();
                                //Bean
                                row.Range[3].Value = blk.nm;
                                //データ型
                                row.Range[5].Value = blk.dTyp;
                                //表示タイプ
                                row.Range[6].Value = blk.pTyp;

                                ln++;
                                indexBak++;
                                int childIndex = 0;
                                //EleInfo（子BEAN名とEleInfo名重複場合は、子BEAN名が表示しない）
                                foreach (PanelSpecEleInfo ele in blk.lstEle)
                                {
                                    row = tbl.ListRows.AddEx(ln + 1);
                                    //i
                                    if (!indexTitle)
                                    {
                                        row.Range[1].Value = (childIndex + 1).ToString();
                                    }
                                    //Bean名.
                                    row.Range[2].Value = blk.nm;
                                    //Bean
                                    row.Range[2].Value = blk.nm;

                                    // 子BEAN名重複チェック
                                    if (!string.IsNullOrEmpty(mbid) && ele.nm.StartsWith(mbid + ".", StringComparison.OrdinalIgnoreCase))
                                        row.Range[3].Value = ele.nm.Substring(mbid.Length + 1);
                                    else
                                        row.Range[3].Value = ele.nm;

                                    //mbfor
                                    if (PanelSpecEleInfo.IsEmbeded(ele.pTyp))
                                    {
                                        // After an embedded element, later elements named
                                        // "mbid.xxx" are shown without the prefix; for example,
                                        // "Sub.code" is shown as "code". The part after "@" is cut
                                        // off, so "Sub@X" sets mbid to "Sub". An "@" at position 0
                                        // leaves the name as is.
                                        mbid = ele.nm;
                                        //PkNM--72965
                                        if (mbid.IndexOf("@") > 0)
                                            mbid = mbid.Substring(0, mbid.IndexOf("@"));
                                    }
                                    //項目名
                                    row.Range[4].Value = PanelSpecEleInfo.GetTip(ele);
                                    //データ型
                                    row.Range[5].Value = ele.dTyp;
                                    //表示タイプ
                                    row.Range[6].Value = ele.pTyp;
                                    //以外の場合
                                    if (!PanelSpecEleInfo.IsEmbeded(ele.pTyp))
                                    {
                                        //BEAN場合
                                        if (string.Equals(blk.dTyp, "R", StringComparison.OrdinalIgnoreCase))
                                        {
                                            // Embedded elements get no code columns. In a block
                                            // whose dTyp is "R", with block "Cust" and varNm
                                            // "name", the widget ID is "Cust_name". Column 11 then
                                            // gets "getCustR().name()" and column 12 gets
                                            // "getCustR().name(null);".
                                            string widID = blk.nm + "_" + ele.varNm;
                                            // The sample value is the literal text "null", or
                                            // "true" for the #MA.FLG data type, so the generated
                                            // setter lines read setValue(true) or setValue(null).
                                            string val = "null";
                                            //boolean
                                            if (string.Equals(ele.dTyp, "#MA.FLG", StringComparison.OrdinalIgnoreCase))
                                                val = "true";
                                            // RadioButtonのselectbuttonの場合
                                            if (string.Equals(ele.pTyp, "R", StringComparison.OrdinalIgnoreCase))
                                            {
                                                // Group ID
                                                string grpIdStr = widID + "_Group";
                                                // For a radio-button element (pTyp "R"), column 7 is
                                                // cleared and the code targets the group ID instead,
                                                // for example "Cust_name_Group.setValue(null);". A
                                                // popup comment is passed to SetValAndUrl for column
                                                // 8.
                                                row.Range[7].Value = "";
                                                // ポップアップコメント
                                                string popupCmt = "ラジオボタンの場合は画面実装仕様書では項目別のモード設定ができません。詳細コードサンプルを参照してください。";
                                                Tools.SetValAndUrl(sheet, row.Range[8], grpIdStr, null, null, popupCmt);
                                                // 値設定
                                                row.Range[9].Value = grpIdStr + ".setValue(" + val + ");";
                                                row.Range[10].Value = @"setValueEx(" + grpIdStr + ", " + val + ");";
                                            }
                                            else // 通常の表示タイプの場合
                                            {
                                                //プロパティ
                                                row.Range[7].Value = blk.nm + "R" + "." + "$" + ele.varNm;
                                                //メタ取得
                                                row.Range[8].Value = widID;
                                                //値設定
                                                row.Range[9].Value = widID + ".setValue(" + val + ");";
                                                row.Range[10].Value = @"setValueEx(" + widID + ", " + val + ");";
                                            }
                                            //バインドコンテンナ
                                            row.Range[11].Value = "get" + blk.nm + "R()." + ele.varNm + "()";
                                            //値設定
                                            row.Range[12].Value = "get" + blk.nm + "R()." + ele.varNm + "(" + val + ");";
                                        }
                                        //単項目／複合項目場合
                                        else
                                        {
                                            // For a block whose dTyp is not "R", the widget ID
                                            // gets a "column" prefix, for example
                                            // "columnCust_name". The binding name is
                                            // StringTools.ToFirstLower(blk.nm) plus "R", and
                                            // setValueEx also passes that binding's getGUIIndex().
                                            // Column 9 is left empty here.
                                            string widID = "column" + blk.nm + "_" + ele.varNm;
                                            string bindName = StringTools.ToFirstLower(blk.nm) + "R";
                                            //プロパティ
                                            row.Range[7].Value = blk.nm + "R" + "." + "$" + ele.varNm;
                                            //メタ取得
                                            row.Range[8].Value = widID;
                                            //値設定
                                            row.Range[10].Value = " setValueEx(" + widID + ", " + bindName + ".getGUIIndex(), null);";
                                            //バインドコンテンナ
                                            row.Range[11].Value = bindName + "." + ele.varNm + "()";
                                            //値設定
                                            row.Range[12].Value = bindName + "." + ele.varNm + "(null);";
                                        }
                                    }

                                    childIndex++;
                                    ln++;
                                }
                            }
                        }
                    }

                    // Layout 1 writes a panel only if srch.Search accepts it. UpdateSup is then
                    // run on the panel before any rows. The next test also needs one of three
                    // things: the panel came from a parsed file, no key was given, or compareVal
                    // matches the key against the panel's ID or name, with isFull deciding whether
                    // the match must be exact.
                    if (lstTyp.StartsWith("1") && srch.Search(info))
                    {
                        //子情報取得
                        PanelSpecFInfo.UpdateSup(info);
                        //追加条件：一致フラグ
                        if (null != fi_this || string.IsNullOrEmpty(srchKey) || BELTETO.MelleLio.DB.Tools.compareVal(isFull, srchKey, new string[] { info.id, info.nm }, new string[] { info.id, info.nm }))
                        {
                            /*
                             * パネルだけ
                             * 仮想貯蓄などの特殊パネル
                             * 分類処置判断ユーザーパネル（パネル⇒リストボックス）
                             * CM_Client パネル
                             */
                            if (lstJson.Count == 1 && !string.IsNullOrEmpty(srchKey))
                            {
                                // History is recorded only when exactly one JSON file was searched
                                // with a key, as in layouts 2 and 3.
                                AddHistoryModule("L", info.id, info.nm);
                            }

                            ListRow row = tbl.ListRows.AddEx(ln + 1);
                            //*
                            row.Range[1].Value = "*";
                            row.Range[2].Value = info.id;
                            row.Range[3].Value = info.nm;
                            ln++;
                            //完全
                            if (!srch.isEmpty() || lstJson.Count <= 1)
                            {
                                // Block and element rows follow only when the filter has
                                // conditions or at most one file was searched. So a multi-panel
                                // search with no item conditions lists just the panel header rows.
                                List<PanelSpecBlkInfo> lstBlk;
                                bool indexTitle = false;
                                // When the filter returned matching blocks, only those blocks are
                                // listed and the per-element numbering is suppressed. Otherwise
                                // every block of the panel is listed.
                                if (srch.lstRsultBlk != null && srch.lstRsultBlk.Count > 0)
                                {
                                    lstBlk = srch.lstRsultBlk;
                                    indexTitle = true;
                                }
                                else
                                {
                                    lstBlk = info.lstBlk;
                                }
                                int indexBak = 0;
                                foreach (PanelSpecBlkInfo blk in lstBlk)
                                {
                                    //空BEANは表示しない
                                    if (blk.lstEle != null)
                                    {
                                        // Only a null element list is skipped here. Unlike layout
                                        // 3, a block with an empty list still gets its "*n" header
                                        // row.
                                        row = tbl.ListRows.AddEx(ln + 1);
                                        //*{i}
                                        row.Range[1].Value = "*" + (indexBak + 1).ToString();
                                        //Bean
                                        row.Range[3].Value = blk.nm;
                                        //データ型
                                        row.Range[5].Value = blk.dTyp;
                                        //表示タイプ
                                        row.Range[6].Value = blk.pTyp;

                                        ln++;
                                        indexBak++;
                                        int childIndex = 0;
                                        //EleInfo（子BEAN名とEleInfo名重複場合は、子BEAN名が表示しない）
                                        foreach (PanelSpecEleInfo ele in blk.lstEle)
                                        {
                                            row = tbl.ListRows.AddEx(ln + 1);
                                            //i
                                            if (!indexTitle)
                                            {
                                                row.Range[1].Value = (childIndex + 1).ToString();
                                            }
                                            //Bean
                                            row.Range[2].Value = blk.nm;
                                            // 子BEAN名重複チェック
                                            if (!string.IsNullOrEmpty(mbid) && ele.nm.StartsWith(mbid + ".", StringComparison.OrdinalIgnoreCase))
                                                row.Range[3].Value = ele.nm.Substring(mbid.Length + 1);
                                            else
                                                row.Range[3].Value = ele.nm;
                                            //mbfor
                                            if (PanelSpecEleInfo.IsEmbeded(ele.pTyp))
                                            {
                                                mbid = ele.nm;
                                                //PkNM--72965
                                                if (mbid.IndexOf("@") > 0)
                                                    mbid = mbid.Substring(0, mbid.IndexOf("@"));
                                            }

                                            //項目名
                                            row.Range[4].Value = PanelSpecEleInfo.GetTip(ele);
                                            //データ型
                                            row.Range[5].Value = ele.dTyp;
                                            //表示タイプ
                                            row.Range[6].Value = ele.pTyp;

                                            //クラスパス
                                            string classPath = null;
                                            // Column 14 starts with a label: "SC" gives an
                                            // embedded screen and "CM" gives an embedded table.
                                            // Other types are labelled only when they contain "F"
                                            // or "C" and have an ele.m value; "CM" itself never
                                            // gets that far, because it is handled first.
                                            if (string.Equals(ele.pTyp, "SC", StringComparison.OrdinalIgnoreCase))
                                            {
                                                classPath = "埋込画面";
                                            }
                                            else if (string.Equals(ele.pTyp, "CM", StringComparison.OrdinalIgnoreCase))
                                            {
                                                classPath = "埋込テーブル";
                                            }
                                            else if (!string.IsNullOrEmpty(ele.pTyp) && !string.IsNullOrEmpty(ele.m))
                                            {
                                                //処理共通判断
                                                if ((ele.pTyp.IndexOf("F") >= 0)
                                                    || (ele.pTyp.IndexOf("C") >= 0))
                                                {
                                                    // The ListLogic ID is taken from ele.m, and each
                                                    // ListLogicInfoF in the entity dictionary is tried
                                                    // in turn. The first Match that returns non-null
                                                    // wins.
                                                    ListLogicInfo logicInfo = null;
                                                    //MLID取得
                                                    string mlId = ListLogicInfoF.GetListLogicID(ele.m);
                                                    //同じ判断
                                                    foreach (ListLogicInfoF info_f in w.oEntity.dictListLogicFInfo.Values)
                                                    {
                                                        logicInfo = ListLogicInfoF.Match(info_f, mlId, ele.m);
                                                        //クラスパスの入力補助、存在する際
                                                        if (null != logicInfo)
                                                            break;
                                                    }
                                                    //一致するListLogic
                                                    if (null != logicInfo && !string.IsNullOrEmpty(logicInfo.ispnl_scr_id))
                                                    {
                                                        // A matched ListLogic with an input-assist screen ID
                                                        // gets that ID in the label. Every other case,
                                                        // including no match at all, is labelled plain
                                                        // "ListLogic".
                                                        classPath = "入力補助画面対応ListLogic（" + logicInfo.ispnl_scr_id + "）";
                                                    }
                                                    else
                                                    {
                                                        classPath = "ListLogic";
                                                    }
                                                }
                                            }

                                            //リンク
                                            Tools.SetValAndUrl(sheet, row.Range[7], ele.m, null, null, classPath);

                                            // Column 7 has already received ele.m with the label
                                            // through SetValAndUrl. An empty input-name list is
                                            // replaced with one empty string, as are any missing
                                            // ';'-separated in-value, out-name or out-value lists,
                                            // so index 0 is always valid below.
                                            string[] inNm = ele.arr_l_in;
                                            if (Enumerable.Count(ele.arr_l_in) == 0)
                                                inNm = new string[] { "" };
                                            string[] inVal = new string[] { "" }, outNm = new string[] { "" }, outVal = new string[] { "" };

                                            if (!string.IsNullOrEmpty(ele.l_in_b))
                                                inVal = ele.l_in_b.Split(';');

                                            if (!string.IsNullOrEmpty(ele.m_out))
                                                outNm = ele.m_out.Split(';');

                                            if (!string.IsNullOrEmpty(ele.l_out_b))
                                                outVal = ele.l_out_b.Split(';');
                                            //max
                                            int iMax = Math.Max(Math.Max(inNm.Length, inVal.Length), Math.Max(outNm.Length, outVal.Length));

                                            // The element's first row takes entry 0 of each list.
                                            // For example, l_in_b "a;b;c" with m_out "x" gives
                                            // iMax 3, so two more rows follow that carry b and c
                                            // and leave the output columns empty.
                                            row.Range[8].Value = inVal[0];
                                            row.Range[9].Value = inNm[0];
                                            PanelSpecEleInfo oInEle = PanelSpecBlkInfo.GetEleInfoByName(blk, inNm[0]);

                                            // Column 14 is replaced when the first input name
                                            // resolves within the block and ele.refLevel > 0; it
                                            // then shows that input element's reference level. If
                                            // the input name does not resolve but outBy is set,
                                            // column 14 shows the reference source instead. In
                                            // every other case the ListLogic or embedding label
                                            // stays.
                                            if (null != oInEle)
                                            {
                                                row.Range[10].Value = oInEle.tip;

                                                if (ele.refLevel > 0)
                                                    classPath = string.Format("参照階層:{0}", oInEle.refLevel);
                                            }
                                            else if (!string.IsNullOrEmpty(ele.outBy))
                                            {
                                                classPath = string.Format("参照元:{0}", ele.outBy);
                                            }

                                            row.Range[11].Value = outVal[0];
                                            row.Range[12].Value = outNm[0];
                                            row.Range[13].Value = PanelSpecBlkInfo.GetEleTip(blk, outNm[0]);
                                            row.Range[14].Value = classPath;


                                            //19902 パネル解析仕様書作成 : 「項目情報」装飾付き入力情報内容
                                            if (null != ele.dictUp || null != ele.dictDown)
                                            {
                                                // The decoration text is built only when the element
                                                // has an up or a down dictionary.
                                                row.Range[15].Value = ele.GetUpDownStr(info);
                                            }

                                            childIndex++;
                                            ln++;

                                            // The extra rows cover the longest of the four lists.
                                            // Each row fills only the columns whose list is long
                                            // enough at that index.
                                            for (int x = 1; x < iMax; x++)
                                            {
                                                // classPath is cleared, so the extra rows show a
                                                // reference level only when their own input name
                                                // resolves.
                                                classPath = "";
                                                row = tbl.ListRows.AddEx(ln + 1);

                                                if (x < inVal.Length)
                                                {
                                                    row.Range[8].Value = inVal[x];

                                                }
                                                if (x < inNm.Length)
                                                {
                                                    row.Range[9].Value = inNm[x];
                                                    oInEle = PanelSpecBlkInfo.GetEleInfoByName(blk, inNm[x]);
                                                    if (null != oInEle)
                                                    {
                                                        row.Range[10].Value = oInEle.tip;

                                                        if (ele.refLevel > 0)
                                                            classPath = string.Format("参照階層:{0}", oInEle.refLevel);
                                                    }
                                                }

                                                if (x < outVal.Length)
                                                {
                                                    row.Range[11].Value = outVal[x];
                                                }
                                                if (x < outNm.Length)
                                                {
                                                    row.Range[12].Value = outNm[x];
                                                    row.Range[13].Value = PanelSpecBlkInfo.GetEleTip(blk, outNm[x]);
                                                }

                                                //クラスパスのコメント
                                                row.Range[14].Value = classPath;

                                                childIndex++;
                                                ln++;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }



                // No rows were written. In layout 1, a panel's header row alone counts, so this
                // appears only when no panel passed the filters.
                if (ln == 0)
                {
                    //該当する画面実装仕様書が見つかりませんでした。
                    System.Windows.Forms.MessageBox.Show(string.Format("MSG-101: {0}が見つかりません。", "該当する画面実装仕様書"), funcnm, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                }

                return;
            }
            catch (Exception ex)
            {
                // 例外処理
                Env.ExceptionProcess(funcnm, ex, null);
            }
            finally
            {
                //一時excelフラグを解放し
                if (xlappPanel != null)
                {
                    // The hidden instance exists only if a workbook was parsed. It is quit and its
                    // COM reference released, so no background Excel process is left behind after
                    // success or failure.
                    bool visible = xlappPanel.Visible;
                    xlappPanel.Quit();
                    Marshal.ReleaseComObject(xlappPanel);
                    xlappPanel = null;
                }

                // FinallyProcess runs on every exit and closes what Env.StartExcelProcess began.
                Env.FinallyProcess(ribbon);
            }
        }

        /// <summary>
        ///PSTNコードの説明を取得する
        /// </summary>
        private string getPstnRmk(string pstn)
        {
            // A null or empty code yields an empty string.
            if (string.IsNullOrEmpty(pstn))
                return string.Empty;
            // The table is rebuilt on every call; the same code strings serve both exact lookup
            // and substring replacement.
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("XC", "右並び");
            dic.Add("NW", "左上");
            dic.Add("NE", "右上"); dic.Add("SW", "左下"); dic.Add("SE", "右下");
            dic.Add("CT", "上ペイン"); dic.Add("CB", "下ペイン"); dic.Add("CL", "左ペイン"); dic.Add("CR", "右ペイン");
            dic.Add("C", "中\u3000↔、↕");
            dic.Add("N", "上\u3000↔"); dic.Add("S", "下\u3000↔"); dic.Add("W", "左"); dic.Add("E", "右");
            // A whole-code match ignores case, so "nw" returns the same label as "NW".
            foreach (string key in dic.Keys)
            {
                if (string.Equals(pstn, key, StringComparison.OrdinalIgnoreCase))
                    return dic[key];
            }
            // "CTC" has its own label because the replacement loop below would otherwise break it
            // into the "CT" and "C" pieces.
            if (string.Equals(pstn, "CTC", StringComparison.OrdinalIgnoreCase))
            {
                return "上ペイン ↔、↕";
            }
            // Anything else has each code replaced by its parenthesized label. When the keys come
            // out in insertion order, the two-letter codes go before single letters, so "NWE"
            // becomes "(左上)(右)". Replace is case-sensitive, so a lower-case code that failed the
            // exact match is returned unchanged.
            foreach (string key in dic.Keys)
            {
                pstn = pstn.Replace(key, "(" + dic[key] + ")");
            }
            // Any text that matches no code is kept as is around the parenthesized labels.
            return pstn;
        }
    }
}
