/*
 * Locates an item in a constant-definition workbook and selects its cell in Excel. A row whose
 * first column is "*" or "*s" opens a definition block, with the ID in column 3 and the name in
 * column 2. Rows with an empty first column and text in columns 3 and 5 hold that block's values.
 * Search applies these two row tests to every sheet, keeps the matched definition or value row,
 * then activates that sheet and selects the row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Excel;

namespace BELTETO.MelleLio.DB.FileParse
{
    /// <summary>
    /// 工程資料Const.xlsxフォームクラス
    /// </summary>
    public class ConstXlsx
    {
        public Workspace w { get; set; }
        
        #region Construction functions
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ConstXlsx(Workspace w){ this.w = w; }
        #endregion
        /// @return 是否ConstXlsx.项目：定义行
        #region IsDefRow
        public static bool IsDefRow(object[,] matrix, int r){

            // Row 1 of the used range never counts as a definition row.
            if (r > 1){
                string a = matrix.GetValue(r, 1) as string;
                if (a == "*s" || a == "*"){
                    return true;
                }
            }
            return false;
        }
        #endregion

        /// @return 是否是ConstXlsx.项目：数据行
        #region IsValRow
        public static bool IsValRow(object[,] matrix, int r){

            if (r > 1){
                string info     = matrix.GetValue(r, 1) as string;
                string defVal   = matrix.GetValue(r, 3) as string;
                string pValName = matrix.GetValue(r, 5) as string;  
                // A value row needs an empty type column plus a code in column 3 and a constant
                // name in column 5, so a row marked "*" can never also pass as a value row.
                if( string.IsNullOrEmpty(info) 
                &&  !string.IsNullOrEmpty(defVal) 
                &&  !string.IsNullOrEmpty(pValName) ){
                    return true;
                }                
            }
            return false;
        }
        #endregion
        
        /// <summary>
        /// Constant文件检索
        /// </summary>
        /// <param name="xlBook">Excel Workbook</param>
        /// <param name="oConstSpecInfo">Constant规格信息</param>
        /// <param name="srchItmNm">检索的Item名称</param>
        /// @return 检索结果（true：检索成功, false：检索失败）
        #region Search
        public static bool Search(Workbook xlBook, ConstSpecInfo oConstSpecInfo, string srchItmNm = null){
            string defVal1, defVal2, codeStr, constStr;
            // Constant规格定义搜索完了标志位
            bool    blnSrchDefSucceed = false;
            // Constant规格定义行
            int defLocationRow    = 0;
            // Constant数据定义行
            int valLocationRow     = 0;
            List<int> lstKakutaiRow = new List<int>();
            string matchedConstID = null;
            List<string> lstConstID = new List<string>();

            foreach (Worksheet currentSheet in xlBook.Worksheets){
                object[,] xlObj = ExcelTools.GetMatrix(currentSheet.UsedRange);
                defLocationRow = 0;
                valLocationRow = 0;
                lstKakutaiRow.Clear();
                matchedConstID = null;
                lstConstID.Clear();
                if (xlObj != null){
                    blnSrchDefSucceed = false;
                    for (int ridx = 1; ridx <= xlObj.GetLength(0); ridx++){
                        // Once the definition is found, the loop looks for value rows. It stops at
                        // the first match when a specific ID was given, and at the next definition
                        // row, which ends that ID's block.
                        if (blnSrchDefSucceed == true) {
                            // Without an item name the definition row itself is the result. If no
                            // ID was given either, defLocationRow stays 0 and nothing is selected
                            // on this sheet.
                            if (string.IsNullOrEmpty(srchItmNm)) break;
                            if (IsValRow(xlObj, ridx)) {
                                codeStr = xlObj.GetValue(ridx, 3) as string;
                                constStr = xlObj.GetValue(ridx, 5) as string;
                                if( string.Equals(srchItmNm, codeStr, StringComparison.OrdinalIgnoreCase) 
                                 || string.Equals(srchItmNm, constStr, StringComparison.OrdinalIgnoreCase)) {
                                    valLocationRow = ridx;
                                    // With no ID given, defLocationRow is 0, so the loop continues
                                    // and later matches overwrite valLocationRow; the last
                                    // matching value row on the sheet wins.
                                    if (defLocationRow > 0) break;
                                    lstKakutaiRow.Add(valLocationRow);
                                    lstConstID.Add(matchedConstID);
                                }
                            }
                            if (IsDefRow(xlObj, ridx)) {
                                if (defLocationRow > 0) break;
                                defVal1 = xlObj.GetValue(ridx, 3) as string;
                                defVal2 = xlObj.GetValue(ridx, 2) as string;
                                matchedConstID = defVal1 + ":" + defVal2;
                            }
                        }else if (IsDefRow(xlObj, ridx)) {
                            defVal1 = xlObj.GetValue(ridx, 3) as string;
                            defVal2 = xlObj.GetValue(ridx, 2) as string;
                            matchedConstID = defVal1 + ":" + defVal2;
                            // An empty ID accepts the first definition row but records no row, so
                            // only a value match can produce a result.
                            if (string.IsNullOrEmpty(oConstSpecInfo.id)) {
                                blnSrchDefSucceed = true;
                            } else if (string.Equals(defVal1, oConstSpecInfo.id, StringComparison.OrdinalIgnoreCase)) {
                                blnSrchDefSucceed = true;
                                defLocationRow = ridx;
                                // The found definition's name is written into the caller's
                                // ConstSpecInfo even when no value row matches afterwards.
                                oConstSpecInfo.nm = xlObj.GetValue(ridx, 2) as string;
                            }
                        }
                    }

                    // 抽出した行番号をチェック
                    Int32 targetRow = defLocationRow;        //検索対象の行番号保存ワーク変数
                    // A matched value row takes precedence over its definition row.
                    if (valLocationRow > 0) targetRow = valLocationRow;
                    if (targetRow > 0) {
                        // When the hit sheet is already active, the sheet from
                        // Tools.GetWorkSheet(xlBook, 0) is activated first, so activating the hit
                        // sheet is a real switch.
                        if (currentSheet == xlBook.ActiveSheet) { //リダイレクト調整：メインシートが表示されないため
                            (Tools.GetWorkSheet(xlBook, 0)).Activate();
                        }
                        currentSheet.Activate();
                        ((currentSheet.Cells[currentSheet.UsedRange.Row + targetRow - 1, 2]) as Range).Select();
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion
    }
}
