/*
 * Turns one Excel worksheet into nested dictionaries, driven by a list of leaf definitions. Parse
 * reads the sheet from A1 to the end of its used range into a cell matrix, finds dock rows marked
 * "*", and sorts them into row ranges. Each definition with a tagPass then writes under that
 * tagPass. It writes either one value read relative to a dock's first row, or one item per record
 * in a list. In a list, rows marked "**" switch the current section name and other "*"-prefixed
 * marks are skipped.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace BELTETO.MelleLio.DB
{
    /// <summary>
    /// シートを読み込む為のクラス
    /// </summary>
    public class GCGXlsxSheet
    {
        /// <summary>
        /// ワークスペース
        /// </summary>
        public Workspace w {
            get; set;
        }
        /// <summary>
        /// construct
        /// </summary>
        /// <param name="w"></param>
        public GCGXlsxSheet(Workspace w)
        {
            this.w = w;
        }

        /// <summary>
        /// シートを解析して値をセットする
        /// </summary>
        /// <param name="xlSheet">シートオブジェクト</param>
        /// <param name="lstLeafDef">Leaf定義リスト</param>
        /// <returns>解析した結果オブジェクト</returns>
        public Dictionary<string,object> Parse(Worksheet xlSheet, List<GCG_Xls_Leaf_Def> lstLeafDef) {
            // Keyed by tagPass; each value is a dictionary for single-value definitions or a list
            // of dictionaries for list definitions.
            Dictionary<string, object> dicObj = new Dictionary<string, object>();
            string crange = xlSheet.UsedRange.Address[Type.Missing, Type.Missing,
                XlReferenceStyle.xlA1, Type.Missing, Type.Missing];//使用シートのアドレスを取得
            string[] tmp = crange.Split(':');
            // The used range can start below or right of A1, so the start is forced to $A$1. That
            // keeps matrix indexes equal to sheet row and column numbers. This assumes the address
            // has a ":" part, or is a single cell that then serves as the end.
            crange = "$A$1:" + tmp[tmp.Length - 1];//startAddress as "$A$1"
            var cellmatrix = ExcelTools.GetMatrix(xlSheet.Range[crange, Type.Missing]);
            string sxValue = string.Empty;
            string sxSectionName = string.Empty;
            if (cellmatrix == null)
            {
                // A null matrix gives null, not an empty dictionary.
                return null;
            }
            // Holds one definition per (markCol, dockNameCol) pair, compared case-insensitively,
            // so each column pair is scanned for docks once.
            List<GCG_Xls_Leaf_Def> lstDockNameFindWith = new List<GCG_Xls_Leaf_Def>();
            List<GCG_Dock> lstDock = new List<GCG_Dock>();

            foreach (GCG_Xls_Leaf_Def oLeafDef in lstLeafDef)
            {
                if (!(string.IsNullOrEmpty(oLeafDef.markCol) || string.IsNullOrEmpty(oLeafDef.dockNameCol))
                    && lstDockNameFindWith.FirstOrDefault(x =>
                            string.Equals(x.markCol, oLeafDef.markCol, StringComparison.OrdinalIgnoreCase)
                         && string.Equals(x.dockNameCol, oLeafDef.dockNameCol, StringComparison.OrdinalIgnoreCase)) == null)
                {
                    lstDockNameFindWith.Add(oLeafDef);
                }
            }

            // Section definitions keyed by tagPass (case-sensitive). The first one per tagPass
            // supplies the mark and section-name columns for all list definitions sharing that
            // tagPass.
            Dictionary<string, GCG_Xls_Leaf_Def> dicList = new Dictionary<string, GCG_Xls_Leaf_Def>();
            foreach(GCG_Xls_Leaf_Def oLeafDef in lstLeafDef)
            {
                if (!(string.IsNullOrEmpty(oLeafDef.markCol) || string.IsNullOrEmpty(oLeafDef.sectionNameCol))
                    && !dicList.ContainsKey(oLeafDef.tagPass))
                {
                    dicList.Add(oLeafDef.tagPass, oLeafDef);
                }
            }

            foreach (GCG_Xls_Leaf_Def dockRange in lstDockNameFindWith)
            {
                sxValue = string.Empty;
                for (int iLine = 1; ExcelTools.checkRange(cellmatrix, iLine, dockRange.dockNameColIndex); iLine++)
                {
                    sxValue = (ExcelTools.GetValue(cellmatrix, iLine, dockRange.markColIndex)) as string;

                    // Only an exact "*" in a text cell starts a dock; non-text cells become null
                    // through the as cast.
                    if (sxValue == "*")
                    {
                        string sColDockNm = (ExcelTools.GetValue(cellmatrix, iLine, dockRange.dockNameColIndex)) as string;
                        //docknameの行番号を取得
                        GCG_Dock docknameObj = new GCG_Dock();
                        docknameObj.dockNm = sColDockNm;
                        docknameObj.lineFrom = iLine;
                        lstDock.Add(docknameObj);
                    }
                }
            }
            //開始行番号の小さい順
            lstDock = lstDock.OrderBy(item => item.lineFrom).ToList();
            // Docks from all names and columns form one sequence: each ends a row before the next
            // starts, and the last keeps lineTo 0. Example: starts 3, 10 and 25 give lineTo 9, 24
            // and 0.
            for (int i = 0; i < lstDock.Count - 1; i++) { lstDock[i].lineTo = lstDock[i + 1].lineFrom - 1; }

            foreach (GCG_Xls_Leaf_Def oLeafDef in lstLeafDef)
            {
                if (!String.IsNullOrEmpty(oLeafDef.tagPass))
                {
                    sxValue = string.Empty;
                    sxSectionName = string.Empty;
                    // The container type is fixed by the first definition seen for this tagPass.
                    if (!dicObj.ContainsKey(oLeafDef.tagPass))
                    {
                        if (oLeafDef.isList)
                        {
                            dicObj.Add(oLeafDef.tagPass, new List<Dictionary<string, object>>());
                        }
                        else
                        {
                            dicObj.Add(oLeafDef.tagPass, new Dictionary<string, object>());
                        }
                    }

                    List<GCG_Dock> docLst = new List<GCG_Dock>();

                    string dockNm = oLeafDef.dockName;

                    //dockNameが空の場合、xls_leaf_defの同一tagPassの中から定義値のあるのを取り出す
                    if (string.IsNullOrEmpty(dockNm)) {
                        // Falls back to the dockName of the first definition with the same tagPass
                        // (case-insensitive) that names a dock, so one dock name per tagPass is
                        // enough.
                        var oWithDockNm = lstLeafDef.Where(oLeafDefTmp => !string.IsNullOrEmpty(oLeafDefTmp.dockName) && string.Equals(oLeafDef.tagPass, oLeafDefTmp.tagPass, StringComparison.OrdinalIgnoreCase)).ToList();
                        if (oWithDockNm.Count > 0)
                        {
                            dockNm = oWithDockNm[0].dockName;
                        }
                    }

                    if (!string.IsNullOrEmpty(dockNm))
                    {
                        // Every dock with this name is used in row order, so a repeated dock name
                        // is read once per occurrence.
                        docLst = lstDock.Where(oDock => string.Equals(oDock.dockNm, dockNm, StringComparison.OrdinalIgnoreCase)).ToList();
                    }
                    if (docLst.Count == 0)
                    {
                        // Without a matching dock, an unnamed dock starting at row 1 is used, so
                        // getLine returns the definition's row unchanged.
                        GCG_Dock dock = new GCG_Dock();
                        dock.lineFrom = 1;
                        docLst.Add(dock);
                    }
                    
                    foreach (GCG_Dock doc in docLst)
                    {
                        if (oLeafDef.isList)
                        {
                            List<Dictionary<string, object>> oListTmp = dicObj[oLeafDef.tagPass] as List<Dictionary<string, object>>;
                            // i is the output record index and advances only when a record is
                            // written. j counts skipped marker rows and goes to getCellLine with
                            // i, while k stays 0. Each dock restarts i at 0, so docks sharing a
                            // name write into the same records.
                            for (int i = 0, j = 0, k = 0; ExcelTools.checkRange(cellmatrix, oLeafDef.getCellLine(doc, i, j), oLeafDef.getCellColIndex(i, k), doc); )
                            { 
                                //B列に「**」印がある場合、同じメソッドの中でセクションを分ける、（途中列を省略する）
                                if (dicList.ContainsKey(oLeafDef.tagPass))
                                {
                                    GCG_Xls_Leaf_Def oLeafDefTmp = dicList[oLeafDef.tagPass];
                                    sxValue = (ExcelTools.GetValue(cellmatrix, oLeafDefTmp.getCellLine(doc, i, j), oLeafDefTmp.getCellColIndex(oLeafDefTmp.markColIndex, i, k))) as string;
                                    if (!string.IsNullOrEmpty(sxValue))
                                    {
                                        if (sxValue == "**")
                                        {
                                            // The section name then applies to this definition's
                                            // following records until the next "**". It is reset
                                            // per definition, not per dock.
                                            sxSectionName = (ExcelTools.GetValue(cellmatrix, oLeafDefTmp.getCellLine(doc, i, j), oLeafDefTmp.getCellColIndex(oLeafDefTmp.sectionNameColIndex, i, k))) as string;
                                            // Raising j without i moves on, while the next record
                                            // still goes to the same list index.
                                            j++;
                                            continue;
                                        }
                                        else if (sxValue.StartsWith("*") && sxValue.Length >= 2) 
                                        {
                                            //C～Hに定義がある場合（すなわち、省略可能列に定義がある場合は、出力しない）
                                            j++;
                                            // Marks like "*A" are skipped the same way; a lone "*"
                                            // is not, since the length must be at least 2.
                                            continue;
                                        }
                                    }
                                }

                                // A record is appended when i reaches the list end. Later
                                // definitions with the same tagPass add their items to the
                                // existing record at that index.
                                if (oListTmp.Count <= i)
                                {
                                    oListTmp.Add(new Dictionary<string, object>());
                                }
                                Dictionary<string, object> oTmp = oListTmp[i];

                                //セクションをセットする、下位に重複する場合、セクションを覆わない
                                if (dicList.ContainsKey(oLeafDef.tagPass)
                                    && !oTmp.ContainsKey("section"))
                                {
                                    oTmp.Add("section", sxSectionName);
                                }

                                // A repeated itemName is overwritten, so the last definition or
                                // dock writing that index wins.
                                if (oTmp.ContainsKey(oLeafDef.itemName))
                                {
                                    oTmp[oLeafDef.itemName] = ExcelTools.GetValue(cellmatrix, oLeafDef.getCellLine(doc, i, j), oLeafDef.getCellColIndex(i, k));
                                }
                                else
                                {
                                    oTmp.Add(oLeafDef.itemName, ExcelTools.GetValue(cellmatrix, oLeafDef.getCellLine(doc, i, j), oLeafDef.getCellColIndex(i, k)));
                                }
                                i++;
                            }
                        }
                        else
                        {
                            Dictionary<string, object> oDictTmp = dicObj[oLeafDef.tagPass] as Dictionary<string, object>;

                            if (oDictTmp.ContainsKey(oLeafDef.itemName))
                            {
                                // getLine maps the dock-relative row as cellLine + lineFrom - 1,
                                // e.g. cellLine 2 in a dock starting at row 10 reads row 11. With
                                // several same-named docks, the last one's value stays.
                                oDictTmp[oLeafDef.itemName] = ExcelTools.GetValue(cellmatrix, doc.getLine(oLeafDef.cellLine), oLeafDef.cellColIndex);
                            }
                            else
                            {
                                oDictTmp.Add(oLeafDef.itemName, ExcelTools.GetValue(cellmatrix, doc.getLine(oLeafDef.cellLine), oLeafDef.cellColIndex));
                            }
                        }
                    }
                }
            }
            return dicObj;
        }
    }
}
