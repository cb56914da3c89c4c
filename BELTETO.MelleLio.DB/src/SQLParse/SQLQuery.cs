/*
 * Holds one parsed query or subquery: its clause parts in order, its nested queries in subQL, and
 * the name a WITH clause gave it. After StructureParse fills the tree, SetTableInfo binds each
 * From entry either to a TableInfo from the Entity or to the subquery that a "(n)" placeholder
 * indexes. A TableInfo matches when its table name, one of several suffixed forms or tbl_nmK
 * equals the entry's name. The GetRefTableInfoLst overloads then read those bindings to gather the
 * tables and aliases a query can see, walking into derived tables and subqueries, so SetTableInfo
 * must run before them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace BELTETO.MelleLio.DB.SQLParse
{
    public class SQLQuery
    {
        public string fld { get; set; }

        public string memo { get; set; }

        /// <summary>
        /// Nested queries in the order StructureParse met them; the number in a "(n)" placeholder
        /// of a From entry is an index into this list.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public List<SQLQuery> subQL { get; set; }

        /// <summary>
        /// Name a WITH clause gave this subquery, taken from the last word collected before its
        /// select.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string subQNm { get; set; }

        /// <summary>
        /// Matches a placeholder such as "(2)" at the start of a From name, allowing leading
        /// whitespace, and captures the digits.
        /// </summary>
        private const string P_SUBQID = @"^\s*\((?<SubQId>\d+)\)";
        private static Regex RX_SUBQID = new Regex(P_SUBQID, RegexOptions.None);

        /// <summary>
        /// Line number of the first token of this query.
        /// </summary>
        public int fL { get; set; }
        public List<SQLPart> partL { get; set; }
        public List<TabAliasInfo> reflstTabAlias { get; set; }

        public SQLQuery()
        {
            partL = new List<SQLPart>();
        }

        /// <summary>
        /// Binds any reflstTabAlias entries first, then every From entry in this query and its
        /// subqueries. For a table named ORDERS, an alias entry whose tblNm equals ORDERS,
        /// ORDERS_L, ORDERS__R, tbl_nmK or another listed form gets that TableInfo. The first match
        /// in dictionary order is kept.
        /// </summary>
        public void SetTableInfo(Entity oEntity)
        {
            if (reflstTabAlias != null)
            {
                foreach (TabAliasInfo tabAliasInfo in reflstTabAlias)
                {
                    foreach (TableInfo tInfo in oEntity.dictTableInfo.Values)
                    {
                        if (Tools.compareVal(false, tabAliasInfo.tblNm,
                            new string[] {
                            tInfo.tbl_nm,
                            tInfo.tbl_nm + "_$S",
                            tInfo.tbl_nm + "_$U",
                            tInfo.tbl_nm + "_L",
                            tInfo.tbl_nm + "_R",
                            tInfo.tbl_nm + "__L",
                            tInfo.tbl_nm + "__R",
                            tInfo.tbl_nmK }, null, false))
                        {
                            tabAliasInfo.tInfo = tInfo;
                            break;
                        }
                    }
                }
            }

            SetTableInfo(this, oEntity);
        }

        /// <summary>
        /// With topLevelOnly true only this query's own parts are checked; otherwise subqueries are
        /// searched depth first.
        /// </summary>
        public static bool HasFromPart(SQLQuery oSQLQuery, bool topLevelOnly)
        {
            if (oSQLQuery.partL != null)
            {
                foreach (SQLPart oSQLPart in oSQLQuery.partL)
                {
                    if (oSQLPart.pTyp == PartType.From)
                    {
                        return true;
                    }
                }
            }

            if (topLevelOnly == false && oSQLQuery.subQL != null)
            {
                foreach (SQLQuery oSubSQLQuery in oSQLQuery.subQL)
                {
                    if (HasFromPart(oSubSQLQuery, topLevelOnly))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A name starting with "(" is a placeholder. One that RX_SUBQID matches, such as "(1)",
        /// takes subQL[1] of this same query, the list StructureParse counted against when it made
        /// the placeholder. Other names are compared with the same forms as in the public
        /// SetTableInfo. The method then recurses, so each nested query binds against its own
        /// subQL.
        /// </summary>
        private static void SetTableInfo(SQLQuery oSQLQuery, Entity oEntity)
        {
            if (oSQLQuery.partL != null)
            {
                foreach (SQLPart oSQLPart in oSQLQuery.partL)
                {
                    if (oSQLPart.pTyp == PartType.From)
                    {
                        foreach (SQLPartFrom oSQLPartFrom in oSQLPart.fromL)
                        {
                            if (oSQLPartFrom.nm.StartsWith("("))
                            {
                                Match match = RX_SUBQID.Match(oSQLPartFrom.nm);
                                if (match.Success)
                                {
                                    string subQId = match.Groups["SubQId"].Value;
                                    int nSubQId = int.Parse(subQId);
                                    oSQLPartFrom.oSQLQuery = oSQLQuery.subQL[nSubQId];
                                }
                            }
                            else
                            {
                                foreach (TableInfo tInfo in oEntity.dictTableInfo.Values)
                                {
                                    if (Tools.compareVal(false, oSQLPartFrom.nm,
                                        new string[] {
                                        tInfo.tbl_nm,
                                        tInfo.tbl_nm + "_$S",
                                        tInfo.tbl_nm + "_$U",
                                        tInfo.tbl_nm + "_L",
                                        tInfo.tbl_nm + "_R",
                                        tInfo.tbl_nm + "__L",
                                        tInfo.tbl_nm + "__R",
                                        tInfo.tbl_nmK }, null, false))
                                    {
                                        oSQLPartFrom.ti = tInfo;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (oSQLQuery.subQL != null)
            {
                foreach (SQLQuery oSubSQLQuery in oSQLQuery.subQL)
                {
                    SetTableInfo(oSubSQLQuery, oEntity);
                }
            }
        }

        /// <summary>
        /// Tells whether two tokens share the same From context. It is true when either token has
        /// none, or when both lists start with the same SQLPart object and have the same count;
        /// parts are compared by reference, not by content.
        /// </summary>
        public static bool IsSameRefTableInfoLst(Phase.Element ele_prior, Phase.Element ele_cur)
        {
            if (ele_prior.lstFromPart == null || ele_cur.lstFromPart == null 
                || ele_prior.lstFromPart.Count == 0 || ele_cur.lstFromPart.Count == 0)
            {
                return true;
            }
            
            if (object.ReferenceEquals(ele_prior.lstFromPart[0], ele_cur.lstFromPart[0])
                && ele_prior.lstFromPart.Count == ele_cur.lstFromPart.Count)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rebuilds both lists from the From parts attached to ele and returns true. When ele has
        /// none, the lists are left as they were and false is returned, so the caller keeps what it
        /// had.
        /// </summary>
        public static bool GetRefTableInfoLst(List<TableInfo> lstTInfo, List<TabAliasInfo> lstTabAlias, Phase.Element ele)
        {
            if (ele.lstFromPart != null && ele.lstFromPart.Count > 0)
            {
                lstTInfo.Clear();
                lstTabAlias.Clear();
                    
                foreach (SQLPart oPart in ele.lstFromPart)
                {
                    GetRefTableInfoLst(lstTInfo, lstTabAlias, oPart.fromL);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds each bound table once and one alias record for each new alias. If the alias is
        /// missing or already listed, a record without an alias is added when the table name is
        /// new. An unbound entry, such as a derived table, adds only its alias. The tables inside a
        /// derived table are added too, so an outer query sees what its derived tables read.
        /// </summary>
        public static void GetRefTableInfoLst(List<TableInfo> lstTInfo, List<TabAliasInfo> lstTabAlias, List<SQLPartFrom> fromL)
        {
            if (fromL != null)
            {
                foreach (SQLPartFrom oFrom in fromL)
                {
                    if (oFrom.ti != null)
                    {
                        if (lstTInfo.Contains(oFrom.ti) == false)
                        {
                            lstTInfo.Add(oFrom.ti);
                        }

                        if (string.IsNullOrEmpty(oFrom.a) == false && !TabAliasInfo.ExistsAliasNm(lstTabAlias, oFrom.a))
                        {
                            TabAliasInfo info = new TabAliasInfo();
                            info.tblNm = oFrom.nm;
                            info.aliasNm = oFrom.a;
                            info.tInfo = oFrom.ti;
                            lstTabAlias.Add(info);
                        }
                        else if (!TabAliasInfo.ExistsTabNm(lstTabAlias, oFrom.nm))
                        {
                            TabAliasInfo info = new TabAliasInfo();
                            info.tblNm = oFrom.nm;
                            info.aliasNm = null;
                            info.tInfo = oFrom.ti;
                            lstTabAlias.Add(info);
                        }
                    }
                    else if (string.IsNullOrEmpty(oFrom.a) == false && !TabAliasInfo.ExistsAliasNm(lstTabAlias, oFrom.a))
                    {
                        TabAliasInfo info = new TabAliasInfo();
                        info.aliasNm = oFrom.a;
                        lstTabAlias.Add(info);
                    }

                    if (oFrom.oSQLQuery != null && oFrom.oSQLQuery.partL != null)
                    {
                        foreach (SQLPart oPart in oFrom.oSQLQuery.partL)
                        {
                            if (oPart.pTyp == PartType.From)
                            {
                                GetRefTableInfoLst(lstTInfo, lstTabAlias, oPart.fromL);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Accumulates without clearing, over every From part of this query and then over each
        /// subquery, so the result holds the tables of all nesting levels.
        /// </summary>
        public static void GetRefTableInfoLst(List<TableInfo> lstTInfo, List<TabAliasInfo> lstTabAlias, SQLQuery oSQLQuery)
        {
            if (oSQLQuery.partL != null)
            {
                foreach (SQLPart oPart in oSQLQuery.partL)
                {
                    if (oPart.pTyp == PartType.From)
                    {
                        GetRefTableInfoLst(lstTInfo, lstTabAlias, oPart.fromL);
                    }
                }
            }


            if (oSQLQuery.subQL != null)
            {
                foreach (SQLQuery oSubSQLQuery in oSQLQuery.subQL)
                {
                    GetRefTableInfoLst(lstTInfo, lstTabAlias, oSubSQLQuery);
                }
            }
        }

    }
}
