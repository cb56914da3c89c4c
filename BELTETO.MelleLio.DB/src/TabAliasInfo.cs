/*
 * Keeps table names with their aliases, and merges alias lists without duplicating an alias or a
 * table name, ignoring case.
 */
using System;
using System.Collections.Generic;

namespace BELTETO.MelleLio.DB
{
    public class TabAliasInfo
    {
        public string tblNm { get; set; }
        public string aliasNm { get; set; }

        public TableInfo tInfo;


        public static bool ExistsTabNm(List<TabAliasInfo> lstTabAlias, string tabNm)
        {
            foreach (TabAliasInfo oItem in lstTabAlias)
            {
                if (string.Equals(oItem.tblNm, tabNm, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Does nothing for a null list. Pass one appends items whose alias is new, and pass two
        /// appends items whose table is new. For example, [T1 a] merged with [T1 b, T2 a] becomes
        /// [T1 a, T1 b, T2 a].
        /// </summary>
        public static void Merge(List<TabAliasInfo> lstTabAlias, List<TabAliasInfo> lstTabAlias_Append)
        {
            if (lstTabAlias_Append != null)
            {
                foreach (TabAliasInfo item in lstTabAlias_Append)
                {
                    if (!ExistsAliasNm(lstTabAlias, item.aliasNm))
                    {
                        lstTabAlias.Add(item);
                    }
                }
                foreach (TabAliasInfo item in lstTabAlias_Append)
                {
                    if (!ExistsTabNm(lstTabAlias, item.tblNm))
                    {
                        lstTabAlias.Add(item);
                    }
                }
            }
        }

        public static bool ExistsAliasNm(List<TabAliasInfo> lstTabAlias, string aliasNm)
        {
            foreach (TabAliasInfo oItem in lstTabAlias)
            {
                if (string.Equals(oItem.aliasNm, aliasNm, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
