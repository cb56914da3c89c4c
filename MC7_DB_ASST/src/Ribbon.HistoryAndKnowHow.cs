/*
 * Keeps two recent-use lists and shows them in Excel tables: tables the user worked on
 * (Env.lstHistory) and other modules such as panel IDs, device IDs and drawing numbers
 * (Env.lstHistoryModule). It also lays out the know-how category view and converts text for the
 * case buttons. The Add methods update an entry's time or append a new entry, persist the list
 * through Env.Save*, and redraw or patch the matching sheet. Both lists are kept oldest first and
 * shown newest first. DisplayOtherHistory fills lst_latest_OtherHistory_moduleId, which
 * AddHistoryModule reads to decide whether a redraw is needed.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools.Ribbon;
using BELTETO.MelleLio.DB;
using BELTETO.MelleLio.DB.KnowHow;

namespace MC7_DB_ASST
{
    public partial class Ribbon : Microsoft.Office.Core.IRibbonExtensibility
    {
        /// <summary>
        /// その他操作履歴を、最近実施したものが一番上になるように、シートに表示します。
        /// </summary>
        protected void DisplayOtherHistory()
        {
            // 操作時間を降順でソートする。
            List<HistoryModule> hList = new List<HistoryModule>();
            // Only entries with no project ID, or with the configured project ID
            // (case-insensitive, current culture), are listed; entries of other projects stay in
            // the list but are not shown.
            foreach (HistoryModule hm in Env.lstHistoryModule)
            {
                if (string.IsNullOrEmpty(hm.prjId) || string.Equals(Env.confPrjId ,hm.prjId ,StringComparison.CurrentCultureIgnoreCase))
                {
                    hList.Add(hm);
                }
            }
            // Ascending time order lets the backward loop below visit the newest entry first;
            // List.Sort is not stable, so entries with identical times may appear in either order.
            hList.Sort((x1, x2) => x1.time.CompareTo(x2.time));        // O(n*logn)
            
            HistoryModule hm2;
            int colWid = 13;                                // 列数
            // HistoryModule.getLineNum over the filtered list sets both the array height and the
            // number of sheet rows written.
            int lineNum = HistoryModule.getLineNum(hList);  // 行数
            // Column 0 holds the serial number, and the pairs 1-2, 4-5, 7-8 and 10-11 hold id and
            // name for four groups; columns 3, 6, 9 and 12 are never written and stay empty.
            object[,] otherHist = new object[lineNum, colWid];
            // Rebuilt on every call, it ends up with the newest module ID of each group that has
            // entries, so at most four IDs.
            lst_latest_OtherHistory_moduleId = new List<string>();
            // Each group has its own row counter, so the four lists fill top-down independently;
            // e.g. newest entries "C", panel "L", "C" put the two "C" entries in rows 0 and 1 of
            // column 7 and the panel in row 0 of column 1.
            int li1 = 0;    // 一覧1行目の行数
            int li2 = 0;    // 一覧2行目の行数
            int li3 = 0;    // 一覧3行目の行数
            int li4 = 0;    // 一覧4行目の行数
            // 通し番号をセット
            for (int i = 0; i < lineNum; i++)
            {
                // Serial numbers go on every row up to lineNum, even where some groups have no
                // entry on that row.
                otherHist[i, 0] = i + 1;
            }

            // 最近操作の降順で、シートに表示
            for (int i = hList.Count - 1; i >= 0; i--)
            {
                hm2 = hList[i];
                // Type "L" is split into panel IDs and other IDs by PanelSpecFInfo.isPanelID;
                // types other than "L", "C" and "LL" are not listed here.
                if (hm2.operTyp == "L")
                {
                    if (BELTETO.MelleLio.DB.PanelSpecFInfo.isPanelID(hm2.moduleId))
                    {
                        // PANEL ID
                        otherHist[li1, 1] = hm2.moduleId;
                        otherHist[li1, 2] = hm2.name;
                        li1++;
                        // A counter that has just become 1 means this is the group's newest entry,
                        // the only one recorded as latest.
                        if (li1 == 1)
                        {
                            lst_latest_OtherHistory_moduleId.Add(hm2.moduleId);
                        }
                    }
                    else
                    {
                        // 機器ID2
                        otherHist[li2, 4] = hm2.moduleId;
                        otherHist[li2, 5] = hm2.name;
                        li2++;
                        if (li2 == 1)
                        {
                            lst_latest_OtherHistory_moduleId.Add(hm2.moduleId);
                        }
                    }
                }
                if (hm2.operTyp == "C")
                {
                    // 部品図面番号
                    otherHist[li3, 7] = hm2.moduleId;
                    otherHist[li3, 8] = hm2.name;
                    li3++;
                    if (li3 == 1)
                    {
                        lst_latest_OtherHistory_moduleId.Add(hm2.moduleId);
                    }
                }
                // The comparison is exact, so "LL" entries never match the "L" branch above and
                // vice versa.
                if (hm2.operTyp == "LL")
                {
                    // 機器ID
                    otherHist[li4, 10] = hm2.moduleId;
                    otherHist[li4, 11] = hm2.name;
                    li4++;
                    if (li4 == 1)
                    {
                        lst_latest_OtherHistory_moduleId.Add(hm2.moduleId);
                    }
                }
            }

            // The named cell histMFnm gets the module history file name both as its text and as
            // its link.
            Excel.Worksheet wsKH = Tools.GetFirstNamedSheet("OtherHistory");
            Tools.SetValAndUrl(wsKH, wsKH.Names.Item("histMFnm").RefersToRange
                , Env.historyModuleFileFNm, "-", Env.historyModuleFileFNm);

            Excel.ListObject lstOter = Tools.GetListObject(wsKH, "tblOtherHistory");
            // The table is prepared with at least three rows, or lineNum + 2 when that is larger;
            // e.g. lineNum 5 gives 7.
            int tabLine = 3;
            if (tabLine < lineNum + 2)
            {
                tabLine = lineNum + 2;
            }
            
            Tools.InitTab(lstOter, tabLine);
            Excel.Range cellTbl = lstOter.DataBodyRange;
            // Only the top-left lineNum x colWid block is written, so the array shape matches the
            // range exactly. With no entries nothing is written.
            if (lineNum > 0)
            {
                cellTbl = cellTbl.Worksheet.Range[cellTbl.Cells[1, 1]
                    , cellTbl.Cells[lineNum, colWid]];
                // A failed write is logged and not rethrown, leaving the table as InitTab left it.
                try
                {
                    cellTbl.Value = otherHist;
                }
                catch (Exception e)
                {
                    Log.WriteLine(e.ToString(), Log.MessageType_ERROR);
                }
            }

        }
        
        #region 知見カテゴリービューに知見を表示します。

        /// <summary>
        /// 知見カテゴリーを表示します。
        /// </summary>
        protected void DisplayKnowHow(Workspace w, ModelKnowHow oModelKnowHow)
        {
            Excel.Worksheet wsKH = Tools.GetFirstNamedSheet("KnowHow");
            
            // With a null model the sheet is looked up but the table is left untouched.
            if (oModelKnowHow != null)
            {
                Excel.ListObject lstKH = Tools.GetListObject(wsKH, "tblKnowHow");
                Tools.InitTab(lstKH, 3);

                Excel.ListRow f;
                string ca1 = null;
                string ca2 = null;
                string ca3 = null;
                int ca1n = 0;   // 中項目の番号
                int ca2n = 0;   // 小項目の番号
                int ca3n = 0;   // リスト項目の番号
                int blockNo = 0;  // 知見のインデックス
                int lineNo = 0;   // 行数のインデックス用
                int ca3nCnt = 0; // 追加済みの行数

                // Starting at -1 makes the first big category number 0; its parity picks the left
                // (0) or right (1) block.
                int catalogCnt = -1;   // 大項目の数
                int catalogNo = -1;  // 表示ブロックの番号(0:左, 1:右)
                // Each block spans seven columns, so block 1 starts at column 8; inside a block,
                // column 1 is the number, 2 the middle title, 3 the small title or mark, 4 the big
                // title or item link, 5 the note, 6 the invalid mark, 7 the remark.
                int blockWid = 7;
                // Holds the last used row of each block, so the left and right blocks grow
                // independently down the same table.
                Dictionary<int, int> dictLineOfsset = new Dictionary<int, int>();

                dictLineOfsset.Add(0, 0);
                dictLineOfsset.Add(1, 0);
                
                // Rebuilt on every call; only items not flagged invalid are added.
                modelItemExLst = new List<ModelItemEx>();
                // blockNo advances only when an item row is written, so the same item is examined
                // again after each header row; an item opening new big, middle and small
                // categories costs four passes and produces one header line plus three rows.
                while (blockNo < oModelKnowHow.itmExLst.Count)
                {
                    ModelItemEx oModelItemEx = oModelKnowHow.itmExLst[blockNo];

                    if (oModelItemEx.oModelIndex.index_id_full_lst.Count > 0 && !string.Equals(ca1, oModelItemEx.oModelIndex.index_id_full_lst[0], StringComparison.OrdinalIgnoreCase))
                    {
                        // [1]大項目
                        ca1 = oModelItemEx.oModelIndex.index_id_full_lst[0];
                        ca2 = null;
                        ca3 = null;
                        ca1n = 0;
                        ca2n = 0;
                        ca3n = 0;
                        // 大項目の数を数える。
                        catalogCnt++;
                        // 偶数番目は左、奇数番目は右のブロックに表示
                        catalogNo = catalogCnt % 2;

                        // 大項目の番号に応じて Ⅰ～Ⅳ を割り当てる。
                        string cg = "I";
                        // Only counts 1 to 3 change the label, so a fifth or later big category is
                        // labelled "I" like the first.
                        if (catalogCnt == 1)
                        {
                            cg = "Ⅱ";
                        }
                        if (catalogCnt == 2)
                        {
                            cg = "Ⅲ";
                        }
                        if (catalogCnt == 3)
                        {
                            cg = "Ⅳ";
                        }
                        
                        // 表示行数
                        lineNo = dictLineOfsset[catalogNo];
                        
                        // Row 0 means the block is still empty, so its first big category title
                        // goes into the table header row rather than a data row.
                        if (lineNo == 0)
                        {
                            lstKH.HeaderRowRange.Cells[1, 4 + catalogNo * blockWid] = cg + "."
                                    + oModelKnowHow.indexes[ca1].title;

                        }
                        else
                        {
                            // ca3nCnt is the number of data rows the table has gained, shared by
                            // both blocks; a block at or past it inserts a new row, otherwise it
                            // reuses the row the other block already created; e.g. after the left
                            // block fills rows 1-5, the right block writes into rows 1, 2, ...
                            // without inserting.
                            if (lineNo >= ca3nCnt)
                            {
                                f = lstKH.ListRows.AddEx(lineNo + 1, Type.Missing);
                                lineNo += 1;
                                dictLineOfsset[catalogNo] = lineNo;
                                ca3nCnt = lineNo;
                            }
                            else
                            {
                                lineNo += 1;
                                dictLineOfsset[catalogNo] = lineNo;
                                f = lstKH.ListRows[lineNo];
                            }

                            f.Range[4 + catalogNo * blockWid] = cg + "."
                                    + oModelKnowHow.indexes[ca1].title;
                        }
                    }
                    else if (oModelItemEx.oModelIndex.index_id_full_lst.Count > 1 && !string.Equals(ca2, oModelItemEx.oModelIndex.index_id_full_lst[1], StringComparison.OrdinalIgnoreCase))
                    {
                        // [2]中項目
                        ca2 = oModelItemEx.oModelIndex.index_id_full_lst[1];
                        // ca1n counts middle categories within the current big category; the lower
                        // counters restart under it.
                        ca1n = ca1n + 1;
                        ca3 = null;
                        ca2n = 0;
                        ca3n = 0;

                        if (lineNo >= ca3nCnt)
                        {
                            f = lstKH.ListRows.AddEx(lineNo + 1, Type.Missing);
                            lineNo += 1;
                            dictLineOfsset[catalogNo] = lineNo;
                            ca3nCnt = lineNo;
                        }
                        else
                        {
                            lineNo += 1;
                            dictLineOfsset[catalogNo] = lineNo;
                            f = lstKH.ListRows[lineNo];
                        }

                        // The middle category shows only its own number; its title comes from the
                        // model's index dictionary by ID.
                        f.Range[1 + catalogNo * blockWid] = ca1n.ToString();
                        f.Range[2 + catalogNo * blockWid] = oModelKnowHow.indexes[ca2].title;

                    }
                    else if (oModelItemEx.oModelIndex.index_id_full_lst.Count > 2 && !string.Equals(ca3, oModelItemEx.oModelIndex.index_id_full_lst[2], StringComparison.OrdinalIgnoreCase))
                    {
                        // [3]小項目
                        ca3n = 0;
                        ca3 = oModelItemEx.oModelIndex.index_id_full_lst[2];
                        ca2n = ca2n + 1;

                        if (lineNo >= ca3nCnt)
                        {
                            f = lstKH.ListRows.AddEx(lineNo + 1, Type.Missing);
                            lineNo += 1;
                            dictLineOfsset[catalogNo] = lineNo;
                            ca3nCnt = lineNo;
                        }
                        else
                        {
                            lineNo += 1;
                            dictLineOfsset[catalogNo] = lineNo;
                            f = lstKH.ListRows[lineNo];
                        }

                        // A small category is labelled middle and small number, e.g. "2-3".
                        f.Range[1 + catalogNo * blockWid] = ca1n + "-" + ca2n;
                        f.Range[3 + catalogNo * blockWid] = oModelKnowHow.indexes[ca3].title;
                    }
                    else
                    {
                        // 知見の内容
                        ca3n = ca3n + 1;

                        if (lineNo >= ca3nCnt)
                        {
                            f = lstKH.ListRows.AddEx(lineNo + 1, Type.Missing);
                            lineNo += 1;
                            dictLineOfsset[catalogNo] = lineNo;
                            ca3nCnt = lineNo;
                        }
                        else
                        {
                            lineNo += 1;
                            dictLineOfsset[catalogNo] = lineNo;
                            f = lstKH.ListRows[lineNo];
                        }


                        // インデックスNo
                        string indexNo = string.Empty;
                        // Zero counters are skipped, so an item directly under a middle category 2
                        // with ca3n 3 gets "2-3" rather than "2-0-3".
                        indexNo = makeBookIndexNo(indexNo, ca1n);
                        indexNo = makeBookIndexNo(indexNo, ca2n);
                        indexNo = makeBookIndexNo(indexNo, ca3n);
                        // A document ID is added after a dot, e.g. "2-1-4.X".
                        if (!string.IsNullOrEmpty(oModelItemEx.oItem.doc_id))
                        {
                            indexNo = indexNo + "." + oModelItemEx.oItem.doc_id;
                        }
                        f.Range[1 + catalogNo * blockWid] = indexNo;
                        f.Range[3 + catalogNo * blockWid] = oModelItemEx.oItem.mark;

                        // 項目

                        if (string.IsNullOrEmpty(oModelItemEx.oItem.filename))
                        {
                            // Without a file name the title links to the item's folder path.
                            Tools.SetValAndUrl(wsKH, f.Range[4 + catalogNo * blockWid], oModelItemEx.oItem.title, null, oModelItemEx.oItem.folder_path);
                        }
                        else
                        {
                            // A file name beginning with "http" (any case) is used as the link as
                            // it stands; other names link to the item's FullName.
                            if (oModelItemEx.oItem.filename.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                            {
                                Tools.SetValAndUrl(wsKH, f.Range[4 + catalogNo * blockWid], oModelItemEx.oItem.title, null, oModelItemEx.oItem.filename);
                            }
                            else
                            {
                                Tools.SetValAndUrl(wsKH, f.Range[4 + catalogNo * blockWid], oModelItemEx.oItem.title, null, oModelItemEx.FullName);
                            }
                        }
                        f.Range[5 + catalogNo * blockWid] = oModelItemEx.oItem.note;
                        // Stores the row and the block side on the item; the catalogCnt field
                        // receives the side (0 or 1), not the big category count.
                        oModelItemEx.lineCnt = lineNo;
                        oModelItemEx.catalogCnt = catalogNo;


                        // 無効フラグ
                        if (oModelItemEx.oItem.invalidFlg)
                        {
                            // Invalid items are marked with "×" and left out of modelItemExLst.
                            f.Range[6 + catalogNo * blockWid] = "×";
                        }
                        else
                        {
                            modelItemExLst.Add(oModelItemEx);
                        }
                        f.Range[7 + catalogNo * blockWid] = oModelItemEx.oItem.remark;
                        blockNo++;
                    }
                }
            }

            return;
        }

        /// <summary>
        /// Appends idxCnt to strNo with a "-" separator only when idxCnt is positive; e.g. ("", 2)
        /// gives "2", ("2", 0) stays "2", ("2", 3) gives "2-3".
        /// </summary>
        protected string makeBookIndexNo(string strNo, int idxCnt)
        {
            if (idxCnt > 0)
            {
                if (string.IsNullOrEmpty(strNo))
                {
                    strNo = idxCnt.ToString();
                }
                else
                {
                    strNo = strNo + "-" + idxCnt.ToString();
                }
            }
            return strNo;
        }

        #endregion

        /// <summary>
        /// 操作履歴を、最近操作したものが一番上になるように、シートに表示します。
        /// </summary>
        protected void DisplayHistory(Workspace w)
        {
            List<History> hList = Env.lstHistory;
            int colWid = 7;                 // 列の本数
            // The array has a row for every list entry even though some are skipped below; rows
            // left unfilled stay null and are written as empty cells.
            object[,] his = new object[hList.Count, colWid];
            
            // 表示が古い順番になっているので、新しい順にシートに表示するために
            // Nを0から指定するように逆順で加工する。
            int li = 0; // 行の位置
            History h;
            // Walking backwards lists the newest first; li counts only accepted entries, so serial
            // numbers stay consecutive.
            for (int n = hList.Count - 1; n >= 0; n--)
            {
                h = hList[n];
                if (!string.IsNullOrEmpty(h.tbl_nm)   // 処理の入り切りにより項目が存在しなくなる不具合が発生したため。
                    && (string.IsNullOrEmpty(h.prjId) || string.Equals(Env.confPrjId, h.prjId, StringComparison.CurrentCultureIgnoreCase)))
                {
                    his[li, 0] = li + 1;
                    his[li, 1] = h.tbl_nm;
                    his[li, 2] = h.cmmt;
                    his[li, 3] = Tools.GetObjTypeFullName(h.obj_typ);
                    his[li, 4] = h.subProjID;
                    his[li, 5] = h.time;
                    // The flag remark appears only for tables known to the workspace entity;
                    // otherwise column 7 stays empty.
                    if (w.oEntity.dictTableInfo.ContainsKey(h.tbl_nm))
                    {
                        TableInfo t = w.oEntity.dictTableInfo[h.tbl_nm];
                        his[li, 6] = t.GetFlgRemark();
                    }
                    li++;
                }
            }
            Excel.Worksheet wsH = Tools.GetFirstNamedSheet("History");
            Tools.SetValAndUrl(wsH, wsH.Names.Item("histFnm").RefersToRange, Env.historyFileFNm, "-", Env.historyFileFNm);

            Excel.ListObject lstHist = Tools.GetListObject(wsH, "tblHistory");
            int tabLine = 3;
            // Table size follows the full list count, like the array, with a minimum of three
            // rows.
            if (tabLine < hList.Count + 2)
            {
                tabLine = hList.Count + 2;
            }
            
            Tools.InitTab(lstHist, tabLine);
            Excel.Range cellTbl = lstHist.DataBodyRange;
            if (hList.Count > 0)
            {
                cellTbl = cellTbl.Worksheet.Range[cellTbl.Cells[1, 1]
                    , cellTbl.Cells[hList.Count, colWid]];
                cellTbl.Value = his;
            }


            // PanelSearchの最新履歴パネルIDを表示します。
            HistoryModule hmHis;
            // Takes the "L" or "P" entry nearest the end of the list, which is the order entries
            // were added, not sorted by time, and with no project filter.
            for (int n = Env.lstHistoryModule.Count - 1; n >= 0; n--)
            {
                hmHis = Env.lstHistoryModule[n];
                if (hmHis.operTyp == "L" || hmHis.operTyp == "P")
                {
                    Tools.SetNameValue(Tools.GetFirstNamedSheet("PanelSearch"), "srchModuleID", hmHis.moduleId);
                    break;
                }
            }
        }

        /// <summary>
        /// 単独の試験パネルの機器IDが一覧、盤単位の仕様書のパネルIDを読んだ場合は
        /// その他操作履歴リストを更新して、シート表示を上にスクロールして、最近の操作が上に来るようにします。
        /// </summary>
        protected void AddHistoryModule(string operTyp, string moduleId, string name, bool forceSilent = false)
        {
            List<HistoryModule> hList = Env.lstHistoryModule;
            HistoryModule his = null;
            // Upper-casing makes matching case-insensitive and stores new IDs in upper case; a
            // null moduleId throws here.
            moduleId = moduleId.ToUpper();
            
            bool exist = false;
            // OtherHistoryのシートで変更操作をしているかによって、表示更新の要否判定をしている。
            if(Tools.IsNamedSheet(Env.ActiveSheet, "OtherHistory"))
            {
                // Off the OtherHistory sheet, forceSilent is forced on, so the sheet is redrawn
                // without a message.
                exist = true;
            }
            else
            {
                forceSilent = true;
            }
            // 今回のセッションで操作している機器IDとパネルIDは表示更新せず、前回のセッションで操作が終わっているものから、表示更新するための判定フラグ。
            bool changeDisplay = false;   // 新しい、その他操作履歴をシートに表示するため判定フラグ

            // 操作したパネルID、機器IDが存在した場合は先頭に移動する。（表示上のことを考慮し、知見の更新時刻をセットし直す。昇順に格納される。）
            foreach (HistoryModule hm in hList)
            {
                // Both sides are compared in upper case, and the project rule matches
                // DisplayOtherHistory's filter.
                if (hm.moduleId.ToUpper() == moduleId)
                {
                    if (string.IsNullOrEmpty(hm.prjId) || string.Equals(hm.prjId, Env.confPrjId, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // The entry keeps its place in the list; only its time changes, which
                        // moves it up at the next sorted display.
                        hm.time = DateTime.Now;
                        // 今回の操作パネルが最近操作パネルに表示されているなら、操作パネルを再表示する必要なし
                        // 最近操作パネルに表示されていないのであれば、表示処理が必要
                        if(lst_latest_OtherHistory_moduleId.Contains(moduleId))
                        {
                            // An ID that is already the newest of its group needs no message; a
                            // redraw happens only if the name also changed.
                            forceSilent = true;
                        }
                        else
                        {
                            changeDisplay = true;
                        }
                        // A new, different name is stored and forces a redraw even when the ID was
                        // already shown as latest.
                        if (!string.IsNullOrEmpty(name) && hm.name != name)
                        {
                            hm.name = name;
                            // hm.name が最新の操作パネルに、表示されていないなら、表示処理が必要
                            changeDisplay = true;
                        }
                        his = hm;
                        break;
                    }
                }
            }
            if (his == null)
            {
                his = new HistoryModule();
                // New entries are appended with the configured project and the given operation
                // type; an existing entry keeps its original type.
                hList.Add(his);
                his.prjId = Env.confPrjId;
                his.moduleId = moduleId;
                his.name = name;
                his.operTyp = operTyp;
                his.time = DateTime.Now;
                changeDisplay = true;
            }

            if (changeDisplay)
            {
                #region シートへの表示処理
                
                // その他操作履歴のシートに条件によって、最新のその他操作を表示処理する際に
                // シートに新しい知見が追加された旨を表示している。
                if (!forceSilent)
                {
                    // The message is shown only when the active sheet is OtherHistory and the ID
                    // was not already shown as latest.
                    Env.ShowInfo("新たなその他操作履歴がありました。操作時間の逆順で再表示します。");
                }
                
                // Because !exist always sets forceSilent, this reduces to forceSilent; e.g. a new
                // ID added while OtherHistory is active shows the message but does not redraw
                // here.
                if (!exist || forceSilent)
                {
                    DisplayOtherHistory();
                }

                #endregion
            }
            
            // ~ 最後に操作したパネルIDをファイルに保存する~
            Env.SaveHistoryModule();
        }

        protected void AddOtherHistoryTable(Workspace w, string table_nm)
        { 
            List<HistoryModule> hmList = Env.lstHistoryModule;
            Excel.Worksheet wsH = Tools.GetFirstNamedSheet("OtherHistory");
            Excel.ListObject lstHist = Tools.GetListObject(wsH, "tblOtherHistory");
        }
            /// <summary>
            /// 操作したテーブルを[操作した、時刻が新しい]ように、操作履歴リストの末尾に更新する。
            /// 操作履歴リストを降順で、変更点のみシートに出力する。
            /// </summary>
            /// <param name="w"></param>
            protected void AddHistoryTable (Workspace w, string table_nm)
        {
            List<History> hList = Env.lstHistory;
            Excel.ListRow r;

            Excel.Worksheet wsH = Tools.GetFirstNamedSheet("History");
            Excel.ListObject lstHist = Tools.GetListObject(wsH, "tblHistory");
            
            History h = null;
            // The normalized name is used both to find an entry and as the new entry's key.
            table_nm = Workspace.GetGeneralTableNm(table_nm);

            // 操作したテーブルが存在した場合は先頭に移動する。（表示上のことを考慮し、知見の更新時刻をセットし直す。昇順に格納される。）
            foreach (History h2 in hList)
            {
                // Unlike the module history, table names and project IDs are compared
                // case-sensitively here.
                if (h2.tbl_nm == table_nm)
                {
                    if (string.IsNullOrEmpty(h2.prjId) || h2.prjId == Env.confPrjId)
                    {
                        h2.time = DateTime.Now;
                        h = h2;
                        // The sheet lists newest first, so list index i maps to data row Count -
                        // i; e.g. with 5 entries the last (index 4) is row 1 and index 0 is row 5.
                        r = lstHist.ListRows[hList.Count - hList.IndexOf(h2)];
                        r.Range[6] = h.time;
                        // 操作履歴リストの末尾へ移し、最新としてシートの先頭に表示し直す
                        hList.Remove(h2);
                        hList.Add(h2);
                        DisplayHistory(w);

                        break;
                    }
                }
            }

            if (h == null)
            {
                // 新たに操作したテーブルが出きた場合は、先頭に追加する。（知見の更新時刻をセットする。）
                h = new History();
                hList.Add(h);   // 操作履歴に登録（データセット時に降順で操作履歴を表示するため先頭に表示される。）
                // The dictionary indexer throws KeyNotFoundException when the table is not in the
                // workspace entity.
                TableInfo t = w.oEntity.dictTableInfo[table_nm];
                h.prjId = Env.confPrjId;
                h.tbl_nm = table_nm;
                h.cmmt = t.cmmt;
                h.obj_typ = t.obj_typ;
                h.subProjID = t.subProjID;
                h.time = DateTime.Now;

                int cnt = 1;
                // Instead of a full redraw the sheet is patched: the new entry gets a row inserted
                // at the top and the existing rows are only renumbered.
                for (int n = hList.Count - 1; n >= 0; n--)
                {
                    h = hList[n];
                    if (n == hList.Count - 1)
                    {
                        // Inserting at position 1 pushes the existing rows down one; e.g. three
                        // shown rows plus a new table become rows 2-4 under the new row 1.
                        r = lstHist.ListRows.AddEx(1, Type.Missing);
                        r.Range[2] = h.tbl_nm;
                        r.Range[3] = h.cmmt;
                        r.Range[4] = Tools.GetObjTypeFullName(h.obj_typ);
                        r.Range[5] = h.subProjID;
                        r.Range[6] = h.time;
                        r.Range[7] = t.GetFlgRemark();
                    }
                    else
                    {
                        // After the insert, row cnt holds the next-older entry, so it needs only
                        // its serial number.
                        r = lstHist.ListRows[cnt];
                    }

                    r.Range[1] = cnt;
                    cnt++;
                }

            }
            
            // 最後に操作したテーブルをファイルに保存する。(同一操作でも行った場合は、時刻が変わるので変更点となる。）
            Env.SaveHistory();
        }

        /// <summary>
        /// 押されたボタンに応じて文字列を変換します。
        /// </summary>
        protected string convertSpell(Microsoft.Office.Core.IRibbonControl control, string s)
        {
            // Null or empty input is returned as it is, without checking the button.
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }
            else
            {
                if (control.Id == "btnLower")
                {
                    // ToLower and ToUpper use the current culture.
                    return s.ToLower();
                }

                if (control.Id == "btnUpper")
                {
                    return s.ToUpper();
                }

                if (control.Id == "btnAsc")
                {
                    // Excel's ASC turns full-width characters into half-width ones; DBCS below
                    // does the reverse.
                    return Globals.ThisWorkbook.Application.WorksheetFunction.Asc(s);
                }

                if (control.Id == "btnJis")
                {
                    return Globals.ThisWorkbook.Application.WorksheetFunction.Dbcs(s);
                }

                if (control.Id == "btnTrim")
                {
                    return s.Trim();
                }

                // A control ID that matches none of the five buttons returns the input unchanged.
                return s;
            }
        }
    }
}
