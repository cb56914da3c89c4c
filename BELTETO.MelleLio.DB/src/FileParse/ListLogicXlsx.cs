/*
 * Reads ListLogic definition workbooks, where each row whose first column is "*" starts an entry.
 * The entry takes its ID from column 2, name from column 4, type from column 6 and source folder
 * from column 7. Search finds an entry by ID and selects its row in an open workbook. Parse opens
 * the file read-only and rebuilds that file's entry in w.oEntity.dictListLogicFInfo. For type "3"
 * entries it takes an ispnl_scr_id value from the description column of the rows that follow.
 * Parse does nothing when the file's MD5 and the parse versions are unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Excel;


namespace BELTETO.MelleLio.DB.FileParse
{
    /// <summary>
    /// 工程資料ListLogic.xlsxフォームクラス
    /// </summary>
    public class ListLogicXlsx
    {
        /// <summary>
        /// Without the Multiline option, ^ anchors to the start of the whole cell text. For
        /// example, ispnl_scr_id : "AB12" captures AB12 as scr_id, while a quoted value containing
        /// non-word characters does not match.
        /// </summary>
        private const string P_ISPNL_SCR_ID = @"^\s*ispnl_scr_id\s*:\s*""(?<scr_id>\w+)""";
        public Workspace w { get; set; }
        /// <summary>
        /// Instance field used by Parse to pull the screen ID out of description cells.
        /// </summary>
        private Regex RX_ISPNL_SCR_ID = new Regex(P_ISPNL_SCR_ID, RegexOptions.None);

        #region construction functions
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ListLogicXlsx(Workspace w) { this.w = w; }
        #endregion
        /// @return 是否ListLogicXlsx.项目：定义行
        #region IsDefRow
        public static bool IsDefRow(object[,] matrix, int r)
        {
            // Row 1 is the header row and never counts as a definition row.
            if (r > 1)
            {
                var headItm = matrix.GetValue(r, 1) as string; //項目タイプ
                if (headItm == "*")
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
        
        /// <summary>
        /// ListLogic文件检索
        /// </summary>
        /// <param name="xlBook">Excel Workbook</param>
        /// <param name="lLogicId">检索的ListLogic ID</param>
        /// @return 检索结果（true：检索成功, false：检索失败）
        #region Search
        public static bool Search(Workbook xlBook, string lLogicId)
        {
            foreach (Worksheet currentSheet in xlBook.Worksheets)
            {
                object[,] xlObj = ExcelTools.GetMatrix(currentSheet.UsedRange);

                if (xlObj != null)
                {

                    for (int ridx = 1; ridx <= xlObj.GetLength(0); ridx++)
                    {
                        if (IsDefRow(xlObj, ridx))
                        {
                            var scrId = xlObj.GetValue(ridx, 2) as string;     //スクリーンID取得
                            // The comparison ignores case. Because "as string" yields null for
                            // empty or non-text cells, a null lLogicId matches a definition row
                            // whose column 2 is empty or not text.
                            if (string.Equals(scrId, lLogicId, StringComparison.OrdinalIgnoreCase))
                            {
                                // If the matching sheet is already active, the sheet from
                                // Tools.GetWorkSheet(xlBook, 0) is activated first, so the next
                                // Activate switches to the hit sheet.
                                if ((currentSheet == xlBook.ActiveSheet)) //リダイレクト調整：メインシートが表示されないため
                                {
                                    (Tools.GetWorkSheet(xlBook, 0)).Activate();
                                }
                                currentSheet.Activate();
                                (currentSheet.Cells[currentSheet.UsedRange.Row + ridx - 1, 2] as Range).Select();
                                return true; //見つかったら終了
                            }
                        }
                    }
                }
            }
            return false;
        }
        #endregion
        /// <summary>
        /// 解析ListLogic.xlsx
        ///  ListLogic.xlsx / Sheet1にある特徴
        ///   (1) 第1列は 「 * 」タイプ 
        ///   (2) 第2列はListLogicのID（スクリーンID）
        ///   (3) 第4列は「ListLogic名」
        ///   (4) 第6列「種別」
        ///   (5) 第7列「Source保存フォルダ」
        ///  
        /// </summary>
        /// <param name="fi">FileInfo listLogic.xlsx</param>
        /// <param name="ptype">解析区分</param>
        #region Parse
        public bool Parse(FileInfo fi, ParseCommon.ParseType ptype)
        {
            string s = String.Format("Parsing Panel listLogic File : [{0}]", fi.Directory.Name + "\\" + fi.Name);
            w.ShowStatus(s);
            Log.WriteLine(String.Format("Parsing listLogic xlsx File : [{0}]", fi.FullName), Log.MessageType_INFO);

            string fi_json = Path.Combine(w.GetWorkFolderInfo_MC7SRC().FullName, fi.Name + ".json");
            string md5 = string.Empty;
            // Under Parse_SkipWhenLock, an unreadable file returns false before any cached state
            // is touched.
            if (ptype == ParseCommon.ParseType.Parse_SkipWhenLock && !Tools.canRead(fi))
            {
                return false;
            }
            md5 = Tools.calcMd5(fi);
            ListLogicInfoF oListLogicFInfo;
            if (w.oEntity.dictListLogicFInfo.ContainsKey(fi.Name))
            {
                oListLogicFInfo = (ListLogicInfoF)w.oEntity.dictListLogicFInfo[fi.Name];
                // If the MD5 is unchanged and no other parse version changed, the cached entry is
                // kept and false is returned. Otherwise the old entry is dropped and rebuilt.
                if (oListLogicFInfo.md5 == md5 && !w.oParseVer.hasOtherParseVerChanged())
                {
                    return false;
                }
                w.oEntity.dictListLogicFInfo.Remove(fi.Name);
            }
            oListLogicFInfo = new ListLogicInfoF();
            oListLogicFInfo.lstLLInfo = new List<ListLogicInfo>();
            oListLogicFInfo.fileNm = fi.Name;
            oListLogicFInfo.md5 = md5;
            // The new entry is registered before the workbook is opened, and its list is filled in
            // place while rows are read.
            w.oEntity.dictListLogicFInfo.Add(fi.Name, oListLogicFInfo);
            
            ListLogicInfo oListLogicInf = null;
            // The third argument opens the workbook read-only; every other argument keeps the
            // Excel default.
            Workbook book = w.xlApp.Workbooks.Open(fi.FullName
                                                , Type.Missing, true, Type.Missing, Type.Missing, Type.Missing, Type.Missing
                                                , Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing
                                                , Type.Missing, Type.Missing);
            // oListLogicInf is not reset per sheet, so rows at the top of a later sheet, before
            // its first "*" row, still belong to the previous sheet's last entry.
            foreach (Worksheet currentSheet in book.Worksheets)
            {
                object[,] xlObj = ExcelTools.GetMatrix(currentSheet.UsedRange);
                if (xlObj != null)
                {
                    for (int ridx = 1; ridx <= xlObj.GetLength(0); ridx++)
                    {
                        if (IsDefRow(xlObj, ridx))                                      //(Step1)定義行取得
                        {
                            oListLogicInf = new ListLogicInfo();
                            oListLogicFInfo.lstLLInfo.Add(oListLogicInf);
                            oListLogicInf.id = xlObj.GetValue(ridx, 2) as string;       //ID取得
                            oListLogicInf.nm = xlObj.GetValue(ridx, 4) as string;       //名称取得
                            // The type is read with ToString because Excel can return a number
                            // here. A numeric 3 becomes "3", which the type "3" test below relies
                            // on.
                            oListLogicInf.typ = xlObj.GetValue(ridx, 6)?.ToString();    //種別取得
                            oListLogicInf.srcCls = xlObj.GetValue(ridx, 7) as string;   //Source保存フォルダ

                        }else if(oListLogicInf != null
                              && oListLogicInf.typ != null 
                              && oListLogicInf.typ == "3") {                            //(Step2)列行を取得列行
                            var sDesc = xlObj.GetValue(ridx, 3) as string;              //説明を取得
                            if (!string.IsNullOrEmpty(sDesc))
                            {
                                var match = RX_ISPNL_SCR_ID.Match(sDesc);               //ispnl_scr_idを検索
                                if (match.Success)
                                {
                                    var groups = match.Groups;                          //ispnl_scr_idを取得
                                    // A later matching description overwrites this value, so the
                                    // last match among the entry's rows is kept.
                                    oListLogicInf.ispnl_scr_id = groups["scr_id"].Value;//ispnl_scr_id
                                }
                            }
                        }
                    }
                }
            }

            // Returns true whenever the file was reparsed, even if it contained no definition row.
            ExcelTools.Close(book);
            return true;
        }
        #endregion
    }
}
