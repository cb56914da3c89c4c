/*
 * Reads a sub project's make3 batch script line by line and passes each line to
 * ParseEngine.ExceScript. Recognised objects are filed into the workspace entity. Objects whose
 * table name is already in dictTableInfo update that table's trigger names, path or object type.
 * Other objects, except _TYP objects and package bodies, are collected and appended to
 * w.oEntity.lstOthObj. Parse returns the count of recognised lines.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BELTETO.MelleLio.DB.FileParse
{
    /// <summary>
    /// 工程資料make\make3<cid>.sqlを取扱うFormクラス
    /// </summary>
    public class Make3
    {
        public Workspace w { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Make3(Workspace w) { this.w = w; }
        /// <summary>
        /// make/make3<サブプロジェクトID>.sqlを取得
        /// </summary>
        /// <param name="projID">工事ID</param>
        /// <param name="subProjID">サブプロジェクトID</param>
        /// @return make/make3<サブプロジェクトID>.sql
        #region getMake3FileNm
        public String getMake3FileNm(string projID, string subProjID)
        {
            // Path.Combine with a single element returns it unchanged; for sub project A1 the
            // result is the sub project DB folder followed by \make\make3A1.sql.
            return Path.Combine(new string[] { this.w.GetSubProjDBFolder(projID, subProjID) + @"\make\make3" + subProjID + ".sql" });
        }
        #endregion
        /// <summary>
        /// Make3<サブプロジェクトID>.sqlを解析（_TR_Kファイルを除く）
        /// </summary>
        /// <param name="projID">工事ID</param>
        /// <param name="subProjID">サブプロジェクトID</param>
        /// <param name="ptype">解析区分</param>
        #region Parse
        public int Parse(string projID, string subProjID, ParseMCWsDir.ParseType ptype)
        {
            string make3FileNm = getMake3FileNm(projID, subProjID);
            int cntBatch = 0;
            FileInfo fi = new FileInfo(make3FileNm);
            // Under Parse_SkipWhenParsed an existing file is not read and 1 is returned, which is
            // not a line count.
            if (ptype == ParseMCWsDir.ParseType.Parse_SkipWhenParsed && fi.Exists)
            {
                return 1;
            }
            if (!fi.Exists)
            {
                Log.WriteLine(string.Format("File is not exits. [SubProj={0}][FileName:{1}]", subProjID, fi.FullName), Log.MessageType_INFO);
                // A missing file returns 0, the same value as a file with no recognised lines.
                return 0;
            }
            string s = String.Format("Parsing Script Batch File (_TR_K、_TR_L) : [{0}][{1}]"
                                    , subProjID, fi.Name);
            this.w.ShowStatus(s);
            Log.WriteLine(s, Log.MessageType_INFO);

            ParseEngine.ExceScript scriptParser = new ParseEngine.ExceScript(w);
            SQLScriptInfo sqlInfo = null;

            string line;
            string tblName;
            List<SQLScriptInfo> lstOthObj = new List<SQLScriptInfo>();
            using (System.IO.StreamReader file = new System.IO.StreamReader(make3FileNm, w.MCFileEncode))
            {
                while ((line = file.ReadLine()) != null)
                {
                    // Lines the script parser does not recognise come back as null and are not
                    // counted.
                    sqlInfo = scriptParser.Parse(line);
                    if (sqlInfo != null)
                    {
                        cntBatch++;
                        sqlInfo.subProjID = subProjID;
                        // Names are upper-cased so the suffix checks and the table lookup all work
                        // in one case.
                        sqlInfo.objNm = sqlInfo.objNm.ToUpper();
                        tblName = Workspace.GetTableNm(sqlInfo.objNm);
                        if (w.oEntity.dictTableInfo.ContainsKey(tblName))
                        {
                            TableInfo oTableInfo = w.oEntity.dictTableInfo[tblName];
                            if (sqlInfo.objNm.EndsWith("_TR_K"))
                            {
                                oTableInfo.tri_k_nm = sqlInfo.objNm.ToUpper();
                                // A _TR_K script under a folder ending in \CO_VT sets the trigger
                                // name but leaves tri_k_path as it was.
                                if (!sqlInfo.path.EndsWith(@"\CO_VT", StringComparison.OrdinalIgnoreCase))
                                {
                                    oTableInfo.tri_k_path = sqlInfo.path;
                                }
                            }
                            else if (sqlInfo.objNm.EndsWith("_TR_L"))
                            {
                                oTableInfo.tri_l_nm = sqlInfo.objNm.ToUpper();
                            }
                            else
                            {
                                // A script under a folder ending in \OBJECT leaves the table
                                // unchanged. Any other script for a known table sets obj_typ to
                                // "V" and stores that script's path.
                                if( !sqlInfo.path.EndsWith(@"\OBJECT", StringComparison.OrdinalIgnoreCase))
                                {
                                    oTableInfo.obj_typ = "V";
                                    oTableInfo.tbl_nm = oTableInfo.tbl_nm;
                                    oTableInfo.path = sqlInfo.path;
                                }
                            }
                        }
                        else if (!sqlInfo.objNm.EndsWith("_BODY")
                               &&!sqlInfo.objNm.EndsWith("_TYP"))
                        {
                            // Only objects without a matching table entry reach this list.
                            lstOthObj.Add(sqlInfo);
                        }
                        else
                        {
                            if (sqlInfo.objNm.EndsWith("_BODY"))
                            {
                                // A package body removes the most recent collected object with the
                                // matching name. For example, PKG_A followed by PKG_A_BODY leaves
                                // neither in the list. A body with no earlier object is dropped,
                                // and _TYP objects are never kept.
                                for (var idx = lstOthObj.Count - 1; idx >= 0; idx--)
                                {
                                    if (lstOthObj[idx].objNm + "_BODY" == sqlInfo.objNm)
                                    {
                                        lstOthObj.RemoveAt(idx);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (lstOthObj.Count > 0)
            {
                // Only objects still in the local list are appended, so a body can remove entries
                // only from this same file.
                w.oEntity.lstOthObj.AddRange(lstOthObj);
            }
            return cntBatch;
        }
        #endregion
    }
}
