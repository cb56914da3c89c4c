/*
 * Groups update-history header records by table, attaches table and key metadata, and turns each
 * table's history rows into per-key row pairs from which undo, redo or insert SQL is built.
 * InitLstTabDBHists must run first: it creates one TabDBUpdHist per distinct table name in
 * lstHstHeaderInfo and collects that table's history ids. dt is not set here, but SetPkeyStr reads
 * it, so it must be filled before that call. SetPkeyStr then groups rows by a primary-key string,
 * fetches the pre-update row for a key whose first header is an update, and appends those original
 * rows to dt. HistRowDiff's static methods pick INSERT, UPDATE or DELETE from the row's hst_type
 * and whether an original row exists.
 */
using BELTETO.MelleLio.DB.DBO;
using BELTETO.MelleLio.DB.Models;
using BELTETO.MelleLio.DB.ParseEngine;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BELTETO.MelleLio.DB
{
    public class DBUpdHstInfo
    {
        /// <summary>
        /// History header records. InitLstTabDBHists groups them by table_name, and SetPkeyStr
        /// finds them by hst_id and writes tmp_pkeyStr on them.
        /// </summary>
        public List<FctHstHeaderInfo> lstHstHeaderInfo { get; set; }
        /// <summary>
        /// 更新履歴表示画面用の履歴明細
        /// </summary>
        public List<TabDBUpdHist> lstTabDBUpdHist { get; set; }
        /// <summary>
        /// 取り込み用の更新テーブル情報
        /// </summary>
        public List<TabDBUpd> lstTabDBUpd { get; set; }

        /// <summary>
        /// Returns the largest dt row count over both table lists, skipping a list that is null; 0
        /// when both are null or empty. For example, history tables with 3 and 7 rows and an update
        /// table with 5 rows give 7. Each entry's dt must be non-null.
        /// </summary>
        public int GetMaxRowCount()
        {
            int max = 0;
            if (lstTabDBUpdHist != null)
            {
                foreach (var his in lstTabDBUpdHist)
                {
                    if (his.dt.Rows.Count > max) max = his.dt.Rows.Count;
                }
            }
            if (lstTabDBUpd != null)
            {
                foreach (var upd in lstTabDBUpd)
                {
                    if (upd.dt.Rows.Count > max) max = upd.dt.Rows.Count;
                }
            }
            return max;
        }

        /// <summary>
        /// Rebuilds lstTabDBUpdHist with one entry per distinct table_name, in first-seen order,
        /// and appends each header's hst_id to its table's lstHstId.
        /// </summary>
        public void InitLstTabDBHists(Workspace w, User_Columns_dbo col_dbo)
        {
            // Keys are the table_name strings as given, so names that differ only in case get
            // separate entries.
            Dictionary<string, TabDBUpdHist> dictTables = new Dictionary<string, TabDBUpdHist>();
            lstTabDBUpdHist = new List<TabDBUpdHist>();
            foreach (FctHstHeaderInfo hst in lstHstHeaderInfo)
            {
                TabDBUpdHist tab;
                if (dictTables.ContainsKey(hst.table_name))
                {
                    tab = dictTables[hst.table_name];
                }
                else
                {
                    tab = new TabDBUpdHist();
                    tab.table_name = hst.table_name;
                    string generalNm = Workspace.GetGeneralTableNm(hst.table_name.ToUpper());
                    string realNm = Workspace.GetRealTableNm(hst.table_name.ToUpper());
                    // For a table known to the workspace entity, metadata comes from its
                    // dictionaries and lstPKeyColNm stays null, so SetPkeyStr later derives the
                    // key columns from lstSubTColInfo. The indexers throw if the real name or the
                    // sub project and table entries are missing.
                    if (w.oEntity.dictTableInfo.ContainsKey(generalNm))
                    {
                        tab.tInfo = w.oEntity.dictTableInfo[generalNm];
                        tab.realTInfo = w.oEntity.dictTableInfo[realNm];
                        tab.lstSubTColInfo = w.oEntity.dictColInfo[tab.tInfo.subProjID][tab.tInfo.tbl_nm];
                    }
                    else
                    {
                        // For any other table, the key columns are read through col_dbo under the
                        // real name. A key column equal to TableComment.CO_CD (case-insensitive)
                        // sets col_co_cd to "1". tInfo and lstSubTColInfo stay null on this path.
                        var pKeyLst = col_dbo.GetPKeyCols(realNm);
                        tab.realTInfo = new TableInfo();
                        tab.realTInfo.tbl_nm = realNm;
                        tab.lstPKeyColNm = new List<string>();
                        foreach (var col in pKeyLst)
                        {
                            tab.lstPKeyColNm.Add(col.col_nm);
                            if (string.Equals(col.col_nm, TableComment.CO_CD, StringComparison.OrdinalIgnoreCase))
                            {
                                tab.realTInfo.col_co_cd = "1";
                            }
                        }
                    }
                    tab.lstHstId = new List<decimal>();
                    lstTabDBUpdHist.Add(tab);
                    dictTables.Add(hst.table_name, tab);
                }
                // Each header adds its id, so a repeated hst_id is listed again.
                tab.lstHstId.Add(hst.hst_id);
            }
        }
        public class TabDBUpd
        {
            public string table_name { get; set; }
            public DataTable dt { get; set; }

            public TableInfo tInfo;
            public List<TabColumnInfo> lstSubTColInfo;
        }
        /// <summary>
        /// Pairs a history row dr (after SetPkeyStr, the last row seen for its key) with drOrg, the
        /// row before the key's first update. droOrgNotFounded is set when that original was looked
        /// up and not found.
        /// </summary>
        public class HistRowDiff
        {
            public DataRow dr;
            public DataRow drOrg;
            public bool droOrgNotFounded;
            /// <summary>
            /// Wraps one statement as a list. A null or empty statement gives an empty list, not
            /// null.
            /// </summary>
            private static List<string> ConvertToList(string s)
            {
                List<string> lst = new List<string>();
                if (!string.IsNullOrEmpty(s)) lst.Add(s);
                return lst;
            }
            /// <summary>
            /// Builds SQL that undoes the change. An inserted row with no original gives a DELETE
            /// by key. A deleted row gives an INSERT of the original, or of the history row when
            /// there is none. Otherwise, with no original, the result is an error or a DELETE. With
            /// an original, the result is an UPDATE that passes drOrg and dr in the opposite order
            /// to MakeRedoSQL. An "I" row that has an original falls through to that UPDATE.
            /// </summary>
            public static List<string> MakeReverseSQL(string tabNm, HistRowDiff oHistRowDiff, List<string> pkeyLst, bool ignoreExCtrlFlg, bool ignoreCoCd, List<string> clobColLst
                , OraDMLFactory.InsSQLTyp insSQLTyp, out string errMsg)
            {
                errMsg = string.Empty;
                if (oHistRowDiff.drOrg == null && oHistRowDiff.dr != null && oHistRowDiff.dr["hst_type"] as string == "I")
                {
                    //新規作成行は削除SQLを生成する
                    return ConvertToList(OraDMLFactory.MakeDeleteSQL(tabNm, oHistRowDiff.dr, pkeyLst));
                }
                else if (oHistRowDiff.dr != null && oHistRowDiff.dr["hst_type"] as string == "D")
                {
                    //削除行は削除前のデータでINSERT SQLを生成する
                    if (oHistRowDiff.drOrg != null) return OraDMLFactory.MakeInsertSQL(tabNm, oHistRowDiff.drOrg, ignoreExCtrlFlg, ignoreCoCd, clobColLst, insSQLTyp,pkeyLst);
                    else return OraDMLFactory.MakeInsertSQL(tabNm, oHistRowDiff.dr, ignoreExCtrlFlg, ignoreCoCd, clobColLst, insSQLTyp, pkeyLst);
                }
                else if (oHistRowDiff.drOrg == null)
                {
                    // True only when SetPkeyStr looked for the original of a key whose first
                    // header was "U" and got none. The method then returns null instead of a list,
                    // with MSG-140 in errMsg, so callers must check both.
                    if (oHistRowDiff.droOrgNotFounded)
                    {
                        errMsg = string.Format("MSG-140: 更新前のデータが取得できなかったため、リバート SQL の生成ができませんでした。\nテーブル：{0}", tabNm);
                        return null;
                    }
                    else
                    {
                        //drOrgが見つからない場合は削除
                        return ConvertToList(OraDMLFactory.MakeDeleteSQL(tabNm, oHistRowDiff.dr, pkeyLst));
                    }
                }
                else
                {
                    //対応する元データがある場合は更新SQLを作成
                    return ConvertToList(OraDMLFactory.MakeUpdateSQL(tabNm, oHistRowDiff.drOrg, oHistRowDiff.dr, pkeyLst, clobColLst));
                }
            }
            /// <summary>
            /// Replays the change: an inserted row with no original gives an INSERT of dr, and a
            /// deleted row gives a DELETE by key. Anything else, including an "I" row with an
            /// original, gives an UPDATE with dr and drOrg in the opposite order from
            /// MakeReverseSQL. There is no error path here, and drOrg may be null.
            /// </summary>
            public static List<string> MakeRedoSQL(string tabNm, HistRowDiff oHistRowDiff, List<string> pkeyLst, bool ignoreExCtrlFlg, bool ignoreCoCd, List<string> clobColLst
                , OraDMLFactory.InsSQLTyp insSQLTyp)
            {
                if (oHistRowDiff.drOrg == null && oHistRowDiff.dr != null && oHistRowDiff.dr["hst_type"] as string == "I")
                {
                    //新規作成行はINSERT作成
                    return OraDMLFactory.MakeInsertSQL(tabNm, oHistRowDiff.dr, ignoreExCtrlFlg, ignoreCoCd, clobColLst, insSQLTyp, pkeyLst);
                }
                else if (oHistRowDiff.dr != null && oHistRowDiff.dr["hst_type"] as string == "D")
                {
                    //削除行は削除SQLを生成する
                    return ConvertToList(OraDMLFactory.MakeDeleteSQL(tabNm, oHistRowDiff.dr, pkeyLst));
                }
                else
                {
                    //履歴データで作成
                    return ConvertToList(OraDMLFactory.MakeUpdateSQL(tabNm, oHistRowDiff.dr, oHistRowDiff.drOrg, pkeyLst, clobColLst));
                }
            }
            /// <summary>
            /// Builds INSERTs from the history row. Inserted and updated rows both insert dr. A
            /// deleted row returns null, not an empty list, so callers must handle null.
            /// </summary>
            public static List<string> MakeInsertSQL(string tabNm, HistRowDiff oHistRowDiff, List<string> pkeyLst, bool ignoreExCtrlFlg, bool ignoreCoCd, List<string> clobColLst
                , OraDMLFactory.InsSQLTyp insSQLTyp)
            {
                if (oHistRowDiff.drOrg == null && oHistRowDiff.dr != null && oHistRowDiff.dr["hst_type"] as string == "I")
                {
                    //新規作成行はINSERT作成
                    return OraDMLFactory.MakeInsertSQL(tabNm, oHistRowDiff.dr, ignoreExCtrlFlg, ignoreCoCd, clobColLst, insSQLTyp, pkeyLst);
                }
                else if (oHistRowDiff.dr != null && oHistRowDiff.dr["hst_type"] as string == "D")
                {
                    //削除行はSQLを生成しない
                    return null;
                }
                else
                {
                    //履歴データで作成
                    return OraDMLFactory.MakeInsertSQL(tabNm, oHistRowDiff.dr, ignoreExCtrlFlg, ignoreCoCd, clobColLst, insSQLTyp, pkeyLst);
                }
            }
        }
        /// <summary>
        /// History state for one table: the selected header ids, the loaded rows in dt, the key
        /// columns, and the per-key groupings filled by SetPkeyStr.
        /// </summary>
        public class TabDBUpdHist
        {
            public bool hstFlg = true;
            public string table_name { get; set; }
            public List<decimal> lstHstId { get; set; }
            public DataTable dt { get; set; }
            public List<string> lstPKeyColNm { get; set; }
            public List<string> lstCLOBColNm { get; set; }
            public TableInfo realTInfo;
            public TableInfo tInfo;
            public List<TabColumnInfo> lstSubTColInfo;
            public List<string> lstPkeyStr { get; set; }
            /// <summary>
            /// PKEY文字列をキーとして、ドメイン毎の履歴を形成
            /// </summary>
            public Dictionary<string, List<decimal>> dictPKeyStr;
            /// <summary>
            /// Keyed by the primary-key string built in SetPkeyStr.
            /// </summary>
            public Dictionary<string, HistRowDiff> dictHistRowDiff;
            /// <summary>
            /// Rows whose hst_id is among the selected headers are labelled by hst_type (I, U and D
            /// give 新規, 更新 and 削除; any other type gives null). All other rows, such as the original
            /// rows that SetPkeyStr imports, are labelled 元データ. The cast throws if hst_id is not a
            /// decimal.
            /// </summary>
            public string GetHstTypeStr(DataRow dr)
            {
                string hstType = null;
                decimal hstId = (decimal)dr["hst_id"];
                string typeStr = dr["hst_type"] as string;
                if (lstHstId.Contains(hstId))
                {
                    if (typeStr == "I") hstType = "新規";
                    if (typeStr == "U") hstType = "更新";
                    if (typeStr == "D") hstType = "削除";
                }
                else
                {
                    hstType = "元データ";
                }
                return hstType;
            }
        }
        /// <summary>
        /// If the key columns are not yet known, they are taken from the isKey columns of
        /// lstSubTColInfo, with CO_CD appended when col_co_cd is "1". The dt rows are then grouped
        /// by key string in row order.
        /// </summary>
        public void SetPkeyStr(TabDBUpdHist oTabDBUpdHist, Hst_Table_dbo r_dbo)
        {
            if (oTabDBUpdHist.lstPKeyColNm == null)
            {
                List<TabColumnInfo> lstT2 = oTabDBUpdHist.lstSubTColInfo.FindAll(delegate(TabColumnInfo n) { return n.isKey; });
                oTabDBUpdHist.lstPKeyColNm = new List<string>();
                foreach (TabColumnInfo col in lstT2) oTabDBUpdHist.lstPKeyColNm.Add(col.col_nm);
                if (oTabDBUpdHist.realTInfo != null && oTabDBUpdHist.realTInfo.col_co_cd == "1") oTabDBUpdHist.lstPKeyColNm.Add(TableComment.CO_CD);
            }
            if (oTabDBUpdHist.lstPKeyColNm != null)
            {
                oTabDBUpdHist.lstPkeyStr = new List<string>();
                oTabDBUpdHist.dictPKeyStr = new Dictionary<string, List<decimal>>();
                oTabDBUpdHist.dictHistRowDiff = new Dictionary<string, HistRowDiff>();
                List<DataRow> lstOrg = new List<DataRow>();
                foreach (DataRow dr in oTabDBUpdHist.dt.Rows)
                {
                    string tmpPkeyString = string.Empty;
                    // The key string joins the key column values with commas in lstPKeyColNm
                    // order: columns A and B holding 10 and X give "10,X". Without key columns,
                    // the data_surrogate value is used.
                    if (oTabDBUpdHist.lstPKeyColNm.Count > 0)
                    {
                        //キー列の定義があれば、キー列の値でキー文字列を生成
                        foreach (string keyNm in oTabDBUpdHist.lstPKeyColNm)
                        {
                            if (!string.IsNullOrEmpty(tmpPkeyString)) tmpPkeyString += ",";
                            tmpPkeyString += dr[keyNm].ToString();
                        }
                    }
                    else
                    {
                        //キー列の定義がなければ、surrogate値でキー文字列を生成
                        tmpPkeyString = dr["data_surrogate"].ToString();
                    }
                    // The header must exist for every row's hst_id. Otherwise GetHstHeaderInfo
                    // returns null and the next line throws.
                    var hstHeader = GetHstHeaderInfo((decimal)dr["hst_id"]);
                    hstHeader.tmp_pkeyStr = tmpPkeyString;
                    // Only the first row seen for a key creates its entries and can trigger the
                    // original-row lookup, so the order of rows in dt decides which header's
                    // hst_type is checked.
                    if (!oTabDBUpdHist.lstPkeyStr.Contains(tmpPkeyString))
                    {
                        oTabDBUpdHist.lstPkeyStr.Add(tmpPkeyString);
                        oTabDBUpdHist.dictPKeyStr.Add(tmpPkeyString, new List<decimal>());
                        oTabDBUpdHist.dictHistRowDiff.Add(tmpPkeyString, new HistRowDiff());
                        if (hstHeader.hst_type == "U")
                        {
                            //このドメインの一番最初の更新であれば、更新前の行を取得する
                            DataRow dr2 = r_dbo.GetOrgData(oTabDBUpdHist.table_name, oTabDBUpdHist.lstPKeyColNm, dr);
                            if (dr2 != null)
                            {
                                lstOrg.Add(dr2);
                                oTabDBUpdHist.dictHistRowDiff[tmpPkeyString].drOrg = dr2;
                                oTabDBUpdHist.dictHistRowDiff[tmpPkeyString].droOrgNotFounded = false;
                                // The original row's hst_id goes first in the key's id list, ahead
                                // of the history ids.
                                oTabDBUpdHist.dictPKeyStr[tmpPkeyString].Add((decimal)dr2["hst_id"]);
                            }
                            else
                            {
                                oTabDBUpdHist.dictHistRowDiff[tmpPkeyString].droOrgNotFounded = true;
                            }
                        }
                    }
                    // Every row's id is appended and dr is overwritten. For example, a key with
                    // "U" rows 5 then 9 does one lookup, gets ids [original, 5, 9] and keeps row 9
                    // as dr.
                    oTabDBUpdHist.dictPKeyStr[tmpPkeyString].Add(hstHeader.hst_id);
                    oTabDBUpdHist.dictHistRowDiff[tmpPkeyString].dr = dr;
                }
                // The originals are imported after the loop, because adding rows to dt while
                // enumerating dt.Rows would break the enumeration.
                foreach (DataRow dr in lstOrg)
                {
                    oTabDBUpdHist.dt.ImportRow(dr);
                }
            }
            else
            {
                oTabDBUpdHist.dictHistRowDiff = new Dictionary<string, HistRowDiff>();
                foreach (DataRow dr in oTabDBUpdHist.dt.Rows)
                {
                    string tmpPkeyString = dr["hst_id"].ToString();
                    oTabDBUpdHist.dictHistRowDiff.Add(tmpPkeyString, new HistRowDiff());
                    oTabDBUpdHist.dictHistRowDiff[tmpPkeyString].dr = dr;
                }
            }
        }
        /// <summary>
        /// Returns the first header with this hst_id, or null if none matches.
        /// </summary>
        protected FctHstHeaderInfo GetHstHeaderInfo(decimal hst_id)
        {
            return lstHstHeaderInfo.Find(delegate(FctHstHeaderInfo n) { return n.hst_id == hst_id; });
        }
    }
}
