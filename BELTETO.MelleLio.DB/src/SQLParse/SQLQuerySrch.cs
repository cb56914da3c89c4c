/*
 * Tests whether a parsed SQL query, including its nested subqueries, refers to up to two given
 * tables and two given columns, and records which FROM and column parts matched. The criteria are
 * fixed in the constructor. Exec resets the per-run flags and lists, treats every empty criterion
 * as already met, walks the query tree through Exec2, then asks isMatch whether every given
 * criterion was found. The static IsMatchedLNo helpers test whether a line number falls inside any
 * part of such a matched list.
 */
using System.Collections.Generic;
using System;
using System.Linq;

namespace BELTETO.MelleLio.DB.SQLParse
{
    public class SQLQuerySrch
    {
        /// <summary>
        /// Passed unchanged to Tools.compareVal and SQLPartCol.isMatch on every comparison.
        /// </summary>
        public bool srchPartFlg;

        /// <summary>
        /// A null or empty criterion counts as already met.
        /// </summary>
        public string srchTbl1;
        public string srchTbl2;
        public string srchCol1;
        public string srchCol2;
        /// <summary>
        /// When set, these only add FROM entries with the matching column flags to
        /// lstMatchedSQLPartFrom; isMatch does not consult them.
        /// </summary>
        public bool checkCanFlg;
        public bool checkStFlg;

        /// <summary>
        /// Per-run results. Exec resets the four table and column flags before each search.
        /// </summary>
        bool matchTbl1Flg;
        bool matchTbl2Flg;
        bool matchCol1Flg;
        bool matchCol2Flg;
        bool matchCanFlg;
        bool matchStFlg;

        /// <summary>
        /// Replaced with new lists at the start of every Exec. The later criteria check Contains
        /// first, so a part matched by several criteria is listed once.
        /// </summary>
        public List<SQLPartCol> lstMatchedSQLPartCol;
        public List<SQLPartFrom> lstMatchedSQLPartFrom;

        public static bool IsMatchedLNo(List<SQLPartCol> lstMatchedSQLPartCol, int lno)
        {
            if (lstMatchedSQLPartCol != null)
            {
                foreach (SQLPartCol oSQLPartCol in lstMatchedSQLPartCol)
                {
                    if (lno >= oSQLPartCol.fLn && lno <= oSQLPartCol.fLn + oSQLPartCol.l)
                    {
                        return true;
                    }

                    if (oSQLPartCol.refColL != null && oSQLPartCol.refColL.Count > 0)
                    {
                        foreach (SQLTableCol oSQLTableCol in oSQLPartCol.refColL)
                        {
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same inclusive span test as the column overload, applied to FROM parts.
        /// </summary>
        public static bool IsMatchedLNo(List<SQLPartFrom> lstMatchedSQLPartFrom, int lno)
        {
            if (lstMatchedSQLPartFrom != null)
            {
                foreach (SQLPartFrom oSQLPartFrom in lstMatchedSQLPartFrom)
                {
                    if (lno >= oSQLPartFrom.fLn && lno <= oSQLPartFrom.fLn + oSQLPartFrom.l)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public SQLQuerySrch(bool srchPartFlg, string srchTbl1, string srchTbl2, string srchCol1, string srchCol2, bool checkCanFlg, bool checkStFlg)
        {
            this.srchPartFlg = srchPartFlg;
            this.srchTbl1 = srchTbl1;
            this.srchTbl2 = srchTbl2;
            this.srchCol1 = srchCol1;
            this.srchCol2 = srchCol2;
            this.checkCanFlg = checkCanFlg;
            this.checkStFlg = checkStFlg;
        }

        /// <summary>
        /// Returns false at the first given criterion that was not found. With no criteria at all
        /// it returns true.
        /// </summary>
        protected bool isMatch()
        {
            if(!string.IsNullOrEmpty(srchTbl1) && matchTbl1Flg == false)
            {
                return false;
            }

            if (!string.IsNullOrEmpty(srchTbl2) && matchTbl2Flg == false)
            {
                return false;
            }

            if (!string.IsNullOrEmpty(srchCol1) && matchCol1Flg == false)
            {
                return false;
            }

            if (!string.IsNullOrEmpty(srchCol2) && matchCol2Flg == false)
            {
                return false;
            }

            return true;
        }

        public bool Exec(SQLQuery oSQLQuery)
        {
            // Resetting here lets one instance be reused across several queries.
            matchTbl1Flg = false;
            matchTbl2Flg = false;
            matchCol1Flg = false;
            matchCol2Flg = false;

            lstMatchedSQLPartCol = new List<SQLPartCol>();
            lstMatchedSQLPartFrom = new List<SQLPartFrom>();

            // For example srchTbl1 ORDERS with every other criterion empty makes the result depend
            // only on whether ORDERS is found.
            if (string.IsNullOrEmpty(srchTbl1))
            {
                matchTbl1Flg = true;
            }
            
            if (string.IsNullOrEmpty(srchTbl2))
            {
                matchTbl2Flg = true;
            }
            if (string.IsNullOrEmpty(srchCol1))
            {
                matchCol1Flg = true;
            }
            
            if (string.IsNullOrEmpty(srchCol2))
            {
                matchCol2Flg = true;
            }

            // Flags only move from false to true during the walk, so a criterion met in any
            // subquery counts for the whole query.
            Exec2(oSQLQuery);

            return isMatch();
        }

        protected void Exec2(SQLQuery oSQLQuery)
        {
            // Only From and Col parts are inspected; parts of other types are skipped.
            foreach (SQLPart oSQLPart in oSQLQuery.partL)
            {
                if (oSQLPart.pTyp == PartType.From)
                {
                    foreach (SQLPartFrom oSQLPartFrom in oSQLPart.fromL)
                    {
                        if (!string.IsNullOrEmpty(srchTbl1))
                        {
                            if (Tools.compareVal(srchPartFlg, srchTbl1, new string[] { oSQLPartFrom.nm }, new string[] { oSQLPartFrom.nm }, false))
                            {
                                lstMatchedSQLPartFrom.Add(oSQLPartFrom);

                                // Once set, the flag stays true even when later entries do not
                                // match.
                                matchTbl1Flg = true;
                            }
                        }

                        if (!string.IsNullOrEmpty(srchTbl2))
                        {
                            if (Tools.compareVal(srchPartFlg, srchTbl2, new string[] { oSQLPartFrom.nm }, new string[] { oSQLPartFrom.nm }, false))
                            {
                                // Contains keeps an entry from being listed twice when it matches
                                // both tables.
                                if (!lstMatchedSQLPartFrom.Contains(oSQLPartFrom))
                                {
                                    lstMatchedSQLPartFrom.Add(oSQLPartFrom);
                                }
                                matchTbl2Flg = true;
                            }
                        }

                        // Entries whose ti is null are skipped by both flag checks.
                        if (checkCanFlg && oSQLPartFrom.ti != null && !string.IsNullOrEmpty(oSQLPartFrom.ti.col_can_flg))
                        {
                            if (!lstMatchedSQLPartFrom.Contains(oSQLPartFrom))
                            {
                                lstMatchedSQLPartFrom.Add(oSQLPartFrom);
                            }
                            matchCanFlg = true;
                        }

                        if(checkStFlg && oSQLPartFrom.ti != null && !string.IsNullOrEmpty(oSQLPartFrom.ti.col_st_dt))
                        {
                            if (!lstMatchedSQLPartFrom.Contains(oSQLPartFrom))
                            {
                                lstMatchedSQLPartFrom.Add(oSQLPartFrom);
                            }
                            matchStFlg = true;
                        }
                    }
                }
                else if (oSQLPart.pTyp == PartType.Col)
                {
                    foreach (SQLPartCol oSQLPartCol in oSQLPart.colL)
                    {
                        // Unlike the table checks, the column checks run without an emptiness
                        // guard; an empty criterion's flag was already set in Exec.
                        if (SQLPartCol.isMatch(oSQLPartCol, srchPartFlg, srchCol1))
                        {
                            lstMatchedSQLPartCol.Add(oSQLPartCol);

                            matchCol1Flg = true;
                        }

                        if (SQLPartCol.isMatch(oSQLPartCol, srchPartFlg, srchCol2))
                        {
                            if (!lstMatchedSQLPartCol.Contains(oSQLPartCol))
                            {
                                lstMatchedSQLPartCol.Add(oSQLPartCol);
                            }

                            matchCol2Flg = true;
                        }
                    }
                }
            }

            // Recursion reaches nested queries at any depth, and their matches go into the same
            // lists.
            if (oSQLQuery.subQL != null)
            {
                foreach (SQLQuery oSQLQueryS in oSQLQuery.subQL)
                {
                    Exec2(oSQLQueryS);
                }
            }
        }
    }
}
