/*
 * Reads panel definition workbooks, recognising a sheet by "*" in column 1 and "P" in column 4 of
 * the first used row. Search walks one sheet's block and element rows to select a named block or
 * PG variable. Parse opens or reuses the workbook and turns each qualifying sheet into a
 * PanelSpecFInfo of blocks, elements and LOAD_PARAM values. It writes that result to a JSON file
 * named after the workbook. The stored MD5 lets a later Parse return early when the file and parse
 * versions are unchanged. Header rows above the first block can adjust the column positions held
 * in a PanelSpecEleConfig.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Excel;

namespace BELTETO.MelleLio.DB.FileParse
{
    /// <summary>
    /// 工程資料_Panel.xlsxフォームクラス
    /// </summary>
    public class PanelXlsx
    {
        public Workspace w { get; set; }
        /// <summary>
        /// Path of the JSON file used by the last Parse call.
        /// </summary>
        public FileInfo fi_json;
        /// <summary>
        /// Result of the last sheet that produced at least one block; it is not updated when Parse
        /// returns early from the cache.
        /// </summary>
        public PanelSpecFInfo pInfo;
        #region Construction functions
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PanelXlsx(Workspace w) { this.w = w; }
        #endregion
        /// <summary>
        /// 画面定義書_Panel.xlsxファイルの検索
        /// </summary>
        /// <param name="xlSheet">対象Excelシート</param>
        /// <param name="blkNm">"Block名称"</param>
        /// <param name="eleNm">"PG変数名"</param>
        /// @return 是否找到
        #region Search
        public static bool Search(Worksheet xlSheet, string blkNm, string eleNm)
        {
            object[,] xlObj = ExcelTools.GetMatrix(xlSheet.UsedRange);
            Workbook xlbook = xlSheet.Parent;
            if (xlObj == null) return false;
            PanelSpecBlkInfo blk = null;
            PanelSpecBlkInfo target_blk = null;
            // Requiring at least 4 used columns keeps the read of column 4 in range.
            if (xlObj.GetLength(1) >= 4 && (xlObj[1, 1] as string) == "*" && (xlObj[1, 4] as string) == "P")
            {
                PanelSpecEleConfig conf = new PanelSpecEleConfig();
                for (int i = 2; i <= xlObj.GetLength(0); i++)
                {
                    if (PanelSpecBlkInfo.IsBlkRow(xlObj, i))
                    {
                        blk = PanelSpecBlkInfo.Parse(conf, xlObj, i);
                        // Block names compare case-insensitively. An empty blkNm never matches a
                        // block, so only an element row can be found then.
                        if (!string.IsNullOrEmpty(blkNm) && string.Equals(blk.nm, blkNm, StringComparison.InvariantCultureIgnoreCase))
                        {
                            target_blk = blk;
                            // With no element name, the block row itself is selected, in the
                            // element-name column.
                            if (string.IsNullOrEmpty(eleNm))
                            {
                                // If this sheet is already active, another sheet is activated
                                // first so the following Activate is a real switch.
                                if (xlSheet == xlbook.ActiveSheet) //リダイレクト調整：メインシートが表示されないため
                                {
                                    (Tools.GetWorkSheet(xlbook, 0)).Activate();
                                }
                                xlSheet.Activate();
                                ((xlSheet.Cells[xlSheet.UsedRange.Row + i - 1, conf.PDEFFILE_COL_ELENM]) as Range).Select();
                                return true;
                            }
                        }
                    }
                    else if (PanelSpecEleInfo.IsEleOrLPRow(conf, xlObj, i, false))
                    {
                        // Elements qualify when no block was named, or once the named block has
                        // been seen. target_blk is not cleared at later block rows, so elements
                        // under any following block also qualify.
                        if (string.IsNullOrEmpty(blkNm) || target_blk !=null)
                        {
                            PanelSpecEleInfo ele = PanelSpecEleInfo.Parse(conf, xlObj, i);
                            if (string.Equals(ele.varNm, eleNm, StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (xlSheet == xlbook.ActiveSheet) //リダイレクト調整：メインシートが表示されないため
                                {
                                    (Tools.GetWorkSheet(xlbook, 0)).Activate();
                                }
                                xlSheet.Activate();
                                ((xlSheet.Cells[xlSheet.UsedRange.Row + i - 1, conf.PDEFFILE_COL_ELENM]) as Range).Select();
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
        #endregion
        /// <summary>
        /// Panel xlsxを解析(Sub関数）
        /// </summary>
        /// <param name="projID">工事ID</param>
        /// <param name="fi">FileInfo Panel xlsx</param>
        /// <param name="ptype">解析区分</param>
        #region Parse
        public void Parse(string projID, FileInfo fi, ParseCommon.ParseType ptype)
        {
            // Parses with the JSON cache enabled.
            Parse(projID, fi, ptype, true);
        }
        #endregion
        /// <summary>
        /// Panel xlsxを解析(正処理）
        /// </summary>
        /// <param name="projID">工事ID</param>
        /// <param name="fi">FileInfo Panel xlsx</param>
        /// <param name="ptype">解析区分</param>
        /// <param name="jsonSave">jsonSave</param>
        #region Parse
        public void Parse(string projID, FileInfo fi, ParseCommon.ParseType ptype, bool jsonSave)
        {
            string s = String.Format("Parsing Panel xlsx File : [{0}]", fi.Directory.Name + "\\" + fi.Name);
            w.ShowStatus(s);
            Log.WriteLine(String.Format("Parsing Panel xlsx File : [{0}]", fi.FullName), Log.MessageType_INFO);

            string jsonPath = w.GetWorkFolderInfo_MC7SRC_PANEL().FullName;
            if (string.IsNullOrEmpty(projID))
            {
                // Without a project ID, the JSON goes to a folder with the "_TEMP" suffix.
                jsonPath = jsonPath + "_TEMP";
            }

            string fi_json = Path.Combine(jsonPath, fi.Name + ".json");
            string md5 = null;
            // When jsonSave is false, no MD5 is computed and the cache is never checked, so the
            // workbook is always read.
            if (jsonSave)
            {
                md5 = Tools.calcMd5(fi);
            }
            this.fi_json = new FileInfo(fi_json);
            if (this.fi_json.Exists)
            {
                if (jsonSave)
                {
                    PanelSpecFInfo oPanelSpecFInfo = Tools.LoadJson(fi_json, typeof(PanelSpecFInfo));
                    // If the cached MD5 matches and no other parse version changed, Parse returns
                    // before opening Excel.
                    if (oPanelSpecFInfo.md5 == md5 && !w.oParseVer.hasOtherParseVerChanged())
                    {
                        return;
                    }
                }
            }

            // A workbook already open in w.xlApp is reused and left open. isOpened records which
            // case applies, so only a workbook opened here is closed.
            Workbook xlbook = ExcelTools.GetOpenedWorkBook(w.xlApp, fi.FullName, true);
            bool isOpened = true;
            if (xlbook == null) {
                isOpened = false;
                xlbook = ExcelTools.OpenWorkBook(w.xlApp, fi.FullName, false, true);
            }
            foreach (Worksheet currentSheet in xlbook.Worksheets)
            {
                object[,] xlObj = ExcelTools.GetMatrix(currentSheet.UsedRange);
                if (xlObj != null)
                {
                    PanelSpecBlkInfo blk = null;
                    // Each sheet gets its own result object, so lstBlk holds only that sheet's
                    // blocks.
                    PanelSpecFInfo pInfo = new PanelSpecFInfo();
                    pInfo.md5               = md5;
                    pInfo.sheetNm           = currentSheet.Name;
                    if (xlObj.GetLength(1) >= 4 && (xlObj[1, 1] as string) == "*" && (xlObj[1, 4] as string) == "P")
                    {
                        PanelSpecEleConfig conf = new PanelSpecEleConfig();
                        pInfo.conf = conf;
                        bool metaDone = false;      //情報行取得済みフラグ
                        for (int i = 2; i <= xlObj.GetLength(0); i++)
                        {
                            // Only the first meta row is parsed, and it is tested before the
                            // block-row test.
                            if(!metaDone && PanelSpecFInfo.IsMetaRow(xlObj, i))             //メタ情報行
                            {
                                metaDone = true;
                                pInfo.Parse(conf, xlObj, i);
                            }
                            else if (PanelSpecBlkInfo.IsBlkRow(xlObj, i))               //Block名が存在する行
                            {
                                blk = PanelSpecBlkInfo.Parse(conf, xlObj, i);
                                blk.pInfo       = pInfo;
                                pInfo.lstBlk.Add(blk);
                                // The position level is derived from the blocks added so far on
                                // this sheet, including this one.
                                blk.pstn_level  = PanelSpecBlkInfo.getPstnLevel(pInfo.lstBlk, blk.nm);
                            }
                            else if (blk != null && PanelSpecEleInfo.IsEleOrLPRow(conf, xlObj, i, false))             //PG名が存在する行
                            {
                                PanelSpecEleInfo ele = PanelSpecEleInfo.Parse(conf, xlObj, i);
                                blk.lstEle.Add(ele);
                            }
                            else if (blk != null && PanelSpecEleInfo.IsEleOrLPRow(conf, xlObj, i, true))             //LOAD_PARAM名が存在する行
                            {
                                blk.lstLP.Add(ExcelTools.ToString(xlObj[i, conf.PDEFFILE_COL_OPT]));
                            }
                            else if (blk == null && xlObj[i, conf.PDEFFILE_COL_BLOCKNO] != null)
                            {
                                var um = (string)xlObj[i, conf.PDEFFILE_COL_BLOCKNO ];
                                // A "*" row with a key in column 7 supplies the screen ID, class
                                // or name from column 9, matched by key prefix ignoring case.
                                if (um == "*" && xlObj[i, 7] != null){
                                    var meta = (string)xlObj[i, 7];
                                    if(meta.StartsWith("ScreenID", StringComparison.OrdinalIgnoreCase)){
                                        pInfo.id = (string)xlObj[i, 9];
                                    }else if(meta.StartsWith("ScreenClass", StringComparison.OrdinalIgnoreCase)){
                                        pInfo.cls = (string)xlObj[i, 9];
                                    }else if(meta.StartsWith("ScreenName", StringComparison.OrdinalIgnoreCase)){
                                        pInfo.nm = (string)xlObj[i, 9];
                                    }
                                }else if(conf.PDEFFILE_COL_LIST_IN == 0 && um == "#"){
                                    //config未取得
                                    for(var colIdx = 1; colIdx <= xlObj.GetLength(1); colIdx ++){
                                        if (xlObj[i, colIdx] != null && xlObj[i, colIdx] is string){
                                            var meta = (string)xlObj[i, colIdx];
                                            if(string.Equals(meta, "LIST_OUT_BASE", StringComparison.OrdinalIgnoreCase)){
                                                conf.PDEFFILE_COL_LIST_OUT_BASE = colIdx;
                                            }else if(string.Equals(meta, "LIST_IN", StringComparison.OrdinalIgnoreCase)){
                                                conf.PDEFFILE_COL_LIST_IN = colIdx;
                                            }else if(string.Equals(meta, "LIST_IN_BASE", StringComparison.OrdinalIgnoreCase)){
                                                conf.PDEFFILE_COL_LIST_IN_BASE = colIdx;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // A sheet without any block produces no JSON. Every qualifying sheet writes
                    // the same fi_json path, so the last such sheet is what remains in the file
                    // and in this.pInfo.
                    if (pInfo.lstBlk.Count > 0)
                    {
                        if (jsonSave)
                        {
                            if (!Directory.Exists(jsonPath))
                            {
                                Directory.CreateDirectory(jsonPath);
                            }
                            Tools.SaveJson(fi_json, pInfo, Newtonsoft.Json.NullValueHandling.Ignore);
                            this.fi_json = new FileInfo(fi_json);
                        }
                        this.pInfo = pInfo;
                    }
                }
            }
            // Only a workbook opened by this call is closed.
            if(!isOpened) ExcelTools.Close(xlbook);
        }
        #endregion
    }
}
