/*
 * Holds the exclusive-control and delete-control column name sets, with helpers to test a name
 * against them and to find or replace a column in a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BELTETO.MelleLio.DB
{
    public class MCDBTools
    {
        /// <summary>
        /// MCFrameで排他制御対象のカラムである。
        /// </summary>
        public static string[] EXCTRL_COLS = {
            "INS_USR_ID" 
            ,"INS_USR_NM" 
            ,"INS_TS"
            ,"INS_FUNC_ID" 
            ,"UPD_CNTR" 
            ,"UPD_USR_ID" 
            ,"UPD_USR_NM" 
            ,"UPD_TS"
            ,"UPD_FUNC_ID"
            ,"UPD_SRV_REQ_NO"
        };

        /// <summary>
        /// MCFrameの物理削除制御対象のカラムである。
        /// </summary>
        public static string[] DEL_COLS = {
             "DEL_FLG" 
            ,"DEL_USR_ID" 
            ,"DEL_USR_NM" 
            ,"DEL_TS"
        };

        /// <summary>
        /// Linq Contains on a string array uses ordinal, case-sensitive equality, so a lower-case
        /// name is not recognised, unlike getColInfo, which ignores case.
        /// </summary>
        public static bool isExctrlCol(string colNm)
        {
            if (EXCTRL_COLS.Contains(colNm))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same case-sensitive test, against DEL_COLS.
        /// </summary>
        public static bool isDelCol(string colNm)
        {
            if (DEL_COLS.Contains(colNm))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Never returns null: when no column matches (ignoring case), it returns a new placeholder
        /// with nullable set and every other field at its default, and that placeholder is not
        /// added to the list.
        /// </summary>
        public static TabColumnInfo getColInfo(List<TabColumnInfo> lstColInfo, string colNm)
        {
            foreach (var c in lstColInfo)
            {
                if (String.Equals(c.col_nm, colNm, StringComparison.OrdinalIgnoreCase))
                {
                    return c;
                }
            }
            return new TabColumnInfo() { nullable = true };
        }

        /// <summary>
        /// Replaces only the first match, ignoring case; if none matches, the list is left
        /// unchanged and tmp is not appended.
        /// </summary>
        public static void replaceColInfo(List<TabColumnInfo> lstColInfo, string colNm, TabColumnInfo tmp)
        {
            for (int i = 0; i < lstColInfo.Count; i++)
            {
                if (String.Equals(lstColInfo[i].col_nm, colNm, StringComparison.OrdinalIgnoreCase))
                {
                    lstColInfo[i] = tmp;
                    return;
                }
            }
        }
    }
}
