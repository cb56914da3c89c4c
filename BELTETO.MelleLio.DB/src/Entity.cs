/*
 * Holds the in-memory model the analysis works on: table metadata keyed by table name, column
 * lists per sub-project and table, SQL parse results per project, and list-logic, script and
 * meta-spec details. The accessors that take createWhenNotFound add an empty entry on a miss, so
 * callers can fill it in place. ReadTabInfosFromJSON loads tables, other objects and history
 * triggers from the workspace's JSON files. ClearEntity either empties the model or reloads the
 * JSON and drops only the entries of modified sub-projects. GetTableInfo links each table to its
 * companion view (v_nmV) by a naming rule applied in both directions.
 */
using Newtonsoft.Json;
using BELTETO.MelleLio.DB.SQLParse;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BELTETO.MelleLio.DB
{
    /// <summary>
    /// データベースのスキーマ情報
    /// メタ定義のシートの情報
    /// 帳票、データリストの定義の情報
    /// 他
    /// </summary>
    public class Entity
    {
        /// <summary>
        /// テーブル情報
        /// </summary>
        public SortedDictionary<string, TableInfo> dictTableInfo { get; set; }

        /// <summary>
        /// ソースフォルダから読み込んだtableJsonにあるその他のオブジェクト情報
        /// </summary>
        public List<SQLScriptInfo> lstOthObj;

        /// <summary>
        /// ソースフォルダから読み込んだtableJsonにあるDEFW履歴取得トリガーONの情報
        /// </summary>
        public List<HistoryTriggEnableInfo> lstDEFWHistTrigger;

        /// <summary>
        /// 解析スタートから成果物を格納する一時フォルダと実行SQL格納フォルダ
        /// </summary>
        public List<SubProjDBFolderInfo> lstSubProjDBFolderInfo { get; set; }

        /// <summary>
        /// テーブルにある列情報
        /// </summary>
        public Dictionary<string, SortedDictionary<string, List<TabColumnInfo>>> dictColInfo { get; set; }

        /// <summary>
        /// SQL解析情報
        /// </summary>
        public Dictionary<string, SortedDictionary<string, SQLQuery>> dictSQLParseInfo { get; set; }

        /// <summary>
        /// データリストの定義の情報
        /// </summary>
        public SortedDictionary<string, ListLogicInfoF> dictListLogicFInfo { get; set; }

        /// <summary>
        /// データベーススクリプトの情報
        /// </summary>
        public SortedDictionary<string, SQLFInfo> dicSQLFileInfo { get; set; }

        /// <summary>
        /// メタ定義ファイルの情報　<FID, info>
        /// </summary>
        public Dictionary<string, FInfo> dicMetaFInfo { get; set; }

        /// <summary>
        /// メタ定義情報　<FID, <SheetNm, info>
        /// </summary>
        public Dictionary<string, SortedDictionary<string, MetaSpecInfo>> dicMetaInfo { get; set; }

        /// <summary>
        /// 更新があったサブプロジェクト
        /// </summary>
        public List<string> lstModifiedSubProj;

        /// <summary>
        /// Every collection starts empty except lstModifiedSubProj, which stays null; ClearEntity
        /// reads that null as a request for a full clear.
        /// </summary>
        public Entity()
        {
            dictTableInfo = new SortedDictionary<string, TableInfo>();
            lstOthObj = new List<SQLScriptInfo>();
            lstDEFWHistTrigger = new List<HistoryTriggEnableInfo>();
            lstSubProjDBFolderInfo = new List<SubProjDBFolderInfo>();
            dictColInfo = new Dictionary<string, SortedDictionary<string, List<TabColumnInfo>>>();
            dictSQLParseInfo = new Dictionary<string, SortedDictionary<string, SQLQuery>>();
            dictListLogicFInfo = new SortedDictionary<string, ListLogicInfoF>();
            dicSQLFileInfo = new SortedDictionary<string, SQLFInfo>();
            dicMetaFInfo = new Dictionary<string, FInfo>();
            dicMetaInfo = new Dictionary<string, SortedDictionary<string, MetaSpecInfo>>();
        }

        /// <summary>
        /// Linear scan with a case-insensitive match on triggerNm; false when the list is empty.
        /// </summary>
        public bool IsDEFWHistoryTrigg(string triggerNm)
        {
            foreach (var h in lstDEFWHistTrigger)
            {
                if (String.Equals(h.triggerNm, triggerNm, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Column lists are nested as sub-project ID, then table name (see GetColInfoLst). With
        /// createWhenNotFound the new empty inner dictionary is stored before it is returned, so
        /// later additions through it land in dictColInfo; otherwise a missing sub-project gives
        /// null.
        /// </summary>
        public SortedDictionary<string, List<TabColumnInfo>> GetColInfoBySubProj(string subProj, bool createWhenNotFound)
        {
            SortedDictionary<string, List<TabColumnInfo>> ret = null;
            if (dictColInfo.ContainsKey(subProj))
            {
                return dictColInfo[subProj];
            }
            if (createWhenNotFound)
            {
                ret = new SortedDictionary<string, List<TabColumnInfo>>();
                dictColInfo.Add(subProj, ret);
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Same get-or-create pattern as GetColInfoBySubProj, keyed by project ID, for the SQL
        /// parse results.
        /// </summary>
        public SortedDictionary<string, SQLQuery> GetSQLParseInfoByProj(string projID, bool createWhenNotFound)
        {
            SortedDictionary<string, SQLQuery> ret = null;
            if (dictSQLParseInfo.ContainsKey(projID))
            {
                return dictSQLParseInfo[projID];
            }
            if (createWhenNotFound)
            {
                ret = new SortedDictionary<string, SQLQuery>();
                dictSQLParseInfo.Add(projID, ret);
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Works on an inner dictionary taken from GetColInfoBySubProj. The SortedDictionary uses
        /// the default string comparer, so two table names that differ only in case are separate
        /// keys, unlike the case-insensitive lookups elsewhere in this class.
        /// </summary>
        public List<TabColumnInfo> GetColInfoLst(SortedDictionary<string, List<TabColumnInfo>> dict, string tableNm, bool createWhenNotFound)
        {
            if (dict.ContainsKey(tableNm))
            {
                return dict[tableNm];
            }
            else if (createWhenNotFound)
            {
                var ret = new List<TabColumnInfo>();
                dict.Add(tableNm, ret);
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Returns the existing entry, or with createWhenNotFound builds one, fills tbl_nm and the
        /// general name, wires the view links and stores it under tbl_nm; otherwise null. Because
        /// the links are made in both directions, they end up set whichever of a table and its view
        /// is created first.
        /// </summary>
        public TableInfo GetTableInfo(string tableNm, bool createWhenNotFound)
        {
            if (dictTableInfo.ContainsKey(tableNm))
            {
                return dictTableInfo[tableNm];
            }
            else if (createWhenNotFound)
            {
                var ret = new TableInfo();
                ret.tbl_nm = tableNm;
                ret.g_tbl_nm = Workspace.GetGeneralTableNm(ret.tbl_nm);
                // The forward link is built only for a table that is its own general name. For
                // example ABV_CD gives ABVV_CD, which is used if that key exists, else ABVV_CD_MST
                // if that key exists, so the plain name wins over the _MST one.
                if (String.Equals(ret.tbl_nm, ret.g_tbl_nm, StringComparison.OrdinalIgnoreCase))
                {
                    var coViewVNm = GetV_nmV(ret.tbl_nm);
                    if (!string.IsNullOrEmpty(coViewVNm))
                    {
                        if (dictTableInfo.ContainsKey(coViewVNm))
                        {
                            ret.v_nmV = coViewVNm;
                        }
                        else
                        {
                            coViewVNm = coViewVNm + "_MST";
                            if (dictTableInfo.ContainsKey(coViewVNm))
                            {
                                ret.v_nmV = coViewVNm;
                            }
                        }
                    }

                }
                // A view such as ABVV_CD(_MST) keeps its own name as general name, so the reverse
                // link runs for every new name.
                var isMst = ret.tbl_nm.EndsWith("_MST", StringComparison.Ordinal);
                // Reverse link: strip _MST, then undo the inserted V, e.g. ABVV_CD_MST to ABVV_CD
                // to ABV_CD, and if that table exists point its v_nmV at the new name. An _MST
                // view only fills an empty v_nmV, so a plain view set earlier is kept, while a
                // plain view always overwrites.
                var coVNm = GetCoVnmOfCoVV(isMst ? ret.tbl_nm.Substring(0, ret.tbl_nm.Length - 4) : ret.tbl_nm);
                if (!String.IsNullOrEmpty(coVNm) && dictTableInfo.ContainsKey(coVNm)
                    && (!isMst || String.IsNullOrEmpty(dictTableInfo[coVNm].v_nmV)))
                {
                    dictTableInfo[coVNm].v_nmV = ret.tbl_nm;
                }
                dictTableInfo.Add(ret.tbl_nm, ret);
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Inserts V after the first two characters, e.g. ABV_CD to ABVV_CD; names of four
        /// characters or fewer give null, so they get no forward view link.
        /// </summary>
        private string GetV_nmV(string coViewNm)
        {
            if (coViewNm.Length > 4)
            {
                return coViewNm.Substring(0, 2) + "V" + coViewNm.Substring(2);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Inverse of GetV_nmV: needs more than five characters, V (any case) at index 3 and _ at
        /// index 4, then drops the character at index 2, e.g. ABVV_CD to ABV_CD. Index 2 itself is
        /// not checked, and any other name gives null.
        /// </summary>
        private string GetCoVnmOfCoVV(string coViewVNm)
        {
            if (coViewVNm.Length > 5 &&
                String.Equals(coViewVNm.Substring(3, 1), "V", StringComparison.OrdinalIgnoreCase) &&
                coViewVNm[4] == '_')
            {
                return coViewVNm.Substring(0, 2) + coViewVNm.Substring(3);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Loads only once: if tables are already present, the call returns without reading unless
        /// forceFlg first clears the three collections read here. Each JSON file is read with the
        /// workspace's output encoding and only when it exists; a missing file leaves its
        /// collection as it was.
        /// </summary>
        public void ReadTabInfosFromJSON(Workspace w, bool forceFlg = false)
        {
            if (dictTableInfo.Count > 0)
            {
                if (forceFlg)
                {
                    dictTableInfo.Clear();
                    lstOthObj.Clear();
                    lstDEFWHistTrigger.Clear();
                }
                else
                {
                    return;
                }
            }
            // A fresh FileInfo is built from the path, so Exists checks the disk now rather than
            // any state held by the object the workspace returned.
            var fi = new FileInfo(w.GetTableInfosJsonFI().FullName);
            if (fi.Exists)
            {
                using (var sr = new StreamReader(fi.FullName, w.outputEncode))
                {
                    var serializer = new JsonSerializer();
                    List<TableInfo> lstTables = (List<TableInfo>)serializer.Deserialize(sr, typeof(List<TableInfo>));
                    foreach (var tb in lstTables)
                    {
                        // Tables are keyed by tbl_nm with Add, so two entries with the same name
                        // in the file throw ArgumentException.
                        dictTableInfo.Add(tb.tbl_nm, tb);
                    }
                }
            }

            fi = new FileInfo(w.GetOthObjsJsonFI().FullName);
            if (fi.Exists)
            {
                using (var sr = new StreamReader(fi.FullName, w.outputEncode))
                {
                    var serializer = new JsonSerializer();
                    // The other-object and history-trigger lists are replaced outright rather than
                    // merged, so entries added before the call are lost when the file exists.
                    lstOthObj = (List<SQLScriptInfo>)serializer.Deserialize(sr, typeof(List<SQLScriptInfo>));
                }
            }

            fi = new FileInfo(w.GetDEFWHistTriggersJsonFI().FullName);
            if (fi.Exists)
            {
                using (var sr = new StreamReader(fi.FullName, w.outputEncode))
                {
                    var serializer = new JsonSerializer();
                    lstDEFWHistTrigger = (List<HistoryTriggEnableInfo>)serializer.Deserialize(sr, typeof(List<HistoryTriggEnableInfo>));
                }
            }
        }

        /// <summary>
        /// With cleanFlg, or when no modified sub-projects were recorded, this clears tables, other
        /// objects, history triggers, column info and folder info and resets lstModifiedSubProj to
        /// null. The SQL parse, list-logic, script and meta-spec collections are left untouched in
        /// both branches.
        /// </summary>
        public void ClearEntity(Workspace w, bool cleanFlg)
        {
            if (cleanFlg || lstModifiedSubProj == null)
            {
                dictTableInfo.Clear();
                lstOthObj.Clear();
                lstDEFWHistTrigger.Clear();
                dictColInfo.Clear();
                lstSubProjDBFolderInfo.Clear();
                lstModifiedSubProj = null;
                return;
            }
            else
            {
                // Otherwise the JSON is loaded first (a no-op if tables are already present) so
                // the model holds every sub-project, and then only the entries of each modified
                // sub-project are removed; lstModifiedSubProj itself is kept.
                ReadTabInfosFromJSON(w, false);
                List<string> lstTableNmRM;
                foreach (var subProj in lstModifiedSubProj)
                {
                    // Keys are gathered first and removed afterwards, because removing from a
                    // collection while a foreach runs over it throws InvalidOperationException;
                    // each list below uses the same two-pass pattern. Sub-project IDs are compared
                    // with ==, so case must match.
                    lstTableNmRM = new List<string>();
                    foreach (var t in dictTableInfo)
                    {
                        if (subProj == t.Value.subProjID)
                        {
                            lstTableNmRM.Add(t.Key);
                        }
                    }
                    foreach (var tableNm in lstTableNmRM)
                    {
                        dictTableInfo.Remove(tableNm);
                    }
                    if (dictColInfo.ContainsKey(subProj))
                    {
                        dictColInfo.Remove(subProj);
                    }
                    var LstRMOthObjects = new List<SQLScriptInfo>();
                    foreach (var r in lstOthObj)
                    {
                        if (subProj == r.subProjID)
                        {
                            LstRMOthObjects.Add(r);
                        }
                    }
                    foreach (var r in LstRMOthObjects)
                    {
                        lstOthObj.Remove(r);
                    }
                    var lstRMDEFWHist = new List<HistoryTriggEnableInfo>();
                    foreach (var r in lstDEFWHistTrigger)
                    {
                        if (subProj == r.subProjID)
                        {
                            lstRMDEFWHist.Add(r);
                        }
                    }
                    foreach (var r in lstRMDEFWHist)
                    {
                        lstDEFWHistTrigger.Remove(r);
                    }
                    var lstRMDBFolder = new List<SubProjDBFolderInfo>();
                    foreach (var r in lstSubProjDBFolderInfo)
                    {
                        if (subProj == r.subProj)
                        {
                            lstRMDBFolder.Add(r);
                        }
                    }
                    foreach (var r in lstRMDBFolder)
                    {
                        lstSubProjDBFolderInfo.Remove(r);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first object whose objNm matches ignoring case, or null.
        /// </summary>
        public SQLScriptInfo GetOthObj(string objNm)
        {
            foreach (var s in lstOthObj)
            {
                if (String.Equals(s.objNm, objNm, StringComparison.OrdinalIgnoreCase))
                {
                    return s;
                }
            }
            return null;
        }

        /// <summary>
        /// The project ID is the first two characters of each sub-project, kept once each in
        /// first-seen order: AB01, AB02, CD01 give AB, CD. A sub-project shorter than two
        /// characters throws ArgumentOutOfRangeException.
        /// </summary>
        public List<string> GetLstProjIDFromSProjDBFolderInfo()
        {
            var projIDs = new List<string>();
            string projID;
            foreach (var s in lstSubProjDBFolderInfo)
            {
                projID = s.subProj.Substring(0, 2);
                if (!projIDs.Contains(projID))
                {
                    projIDs.Add(projID);
                }
            }
            return projIDs;
        }

        /// <summary>
        /// Exact, case-sensitive match on g_tbl_nm; results come in table-name key order, and the
        /// list is empty, not null, when nothing matches.
        /// </summary>
        public List<TableInfo> GetTableInfosByGeneralTableNm(string tblNm_g)
        {
            var lstRes = new List<TableInfo>();
            foreach (var t in dictTableInfo.Values)
            {
                if (t.g_tbl_nm == tblNm_g)
                {
                    lstRes.Add(t);
                }
            }
            return lstRes;
        }

        /// <summary>
        /// Looks up tbl_nm plus _SUB, e.g. XX_TBL to XX_TBL_SUB, and returns it only when its cmmt
        /// contains 補助マスタ; otherwise, or when the key is missing, it returns null.
        /// </summary>
        public TableInfo GetMstSubTInfo(TableInfo tInfo)
        {
            TableInfo mstInfo = null;
            var mstNm = tInfo.tbl_nm + "_SUB";
            if (dictTableInfo.ContainsKey(mstNm))
            {
                mstInfo = dictTableInfo[mstNm];
                if (mstInfo.cmmt == null || mstInfo.cmmt.IndexOf("補助マスタ") == -1)
                {
                    mstInfo = null;
                }
            }
            return mstInfo;
        }
    }
}
