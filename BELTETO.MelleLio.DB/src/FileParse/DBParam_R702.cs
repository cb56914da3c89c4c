/*
 * Reads a sub-project's param.json and merges its table list and other-object list into the
 * workspace entity, copying the related Oracle SQL scripts into each table's output through
 * w.WriteFile. Parse is the entry point. It uses the two static path helpers to find param.json
 * and the oracle_sqlfile folder, calls ParseConstraint once per table, and calls getViewPath to
 * resolve where a view's script lives. All state is shared through the Workspace passed to the
 * constructor: its oEntity collects TableInfo objects, column lists and other objects. Tables are
 * processed in table-name order, then other objects in JSON order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using BELTETO.MelleLio.DB.SQLParse;
using SQLPARSER = BELTETO.MelleLio.DB.SQLParse.Phase;
using System.IO;

namespace BELTETO.MelleLio.DB.FileParse
{
    public class DBParam_R702
    {
        public Workspace w { get; set; }
        public DBParam_R702(Workspace w)
        {
            this.w = w;
        }

        /// <summary>
        /// リバースエクセルファイルの名称取得
        /// </summary>
        public static string getParamJsonFileNm(Workspace w, string projID, string subProjID)
        {
            // The JSON sits directly in the sub-project DB folder, next to the oracle_sqlfile
            // folder returned by GetOracle_sqlfile_Dir.
            string reverseFileNm = System.IO.Path.Combine(w.GetSubProjDBFolder(projID, subProjID), "param.json");
            return reverseFileNm;
        }

        public static string GetOracle_sqlfile_Dir(Workspace w, string projID, string subProjID)
        {
            return System.IO.Path.Combine(w.GetSubProjDBFolder(projID, subProjID), "oracle_sqlfile");
        }

        /// <summary>
        /// Concatenates every file in the ADD_CHECK_IN folder (top level only) matching
        /// "&lt;tbl_nm&gt;_CK*.sql" into one "&lt;tbl_nm&gt;.constraint.sql" output; for table T_A,
        /// both T_A_CK1.sql and T_A_CK2.sql end up in one list, in enumeration order. Nothing is
        /// written when the folder is absent.
        /// </summary>
        public void ParseConstraint(string oracle_sqlfile_dir, TableInfo tInfo)
        {
            DirectoryInfo d1 = new DirectoryInfo(Path.Combine(oracle_sqlfile_dir, "ADD_CHECK_IN"));
            if (!d1.Exists) {
                return ;
            }

            IEnumerable<FileInfo> fiENs = d1.EnumerateFiles(tInfo.tbl_nm + "_CK*.sql", SearchOption.TopDirectoryOnly);
            string extractLine;
            List<string> lineLst = new List<string>();
            foreach (var fi in fiENs) {
                // Files are read with the workspace encoding, unlike param.json, which is read as
                // UTF-8.
                using (StreamReader dr = new StreamReader(fi.FullName, w.MCFileEncode))
                {
                    while ((extractLine = dr.ReadLine()) != null)
                    {
                        lineLst.Add(extractLine);
                    }
                }
            }
            // When no file matches, or all matching files are empty, no constraint file is
            // produced at all.
            if (lineLst.Count > 0) {
                w.WriteFile(tInfo, tInfo.tbl_nm + ".constraint.sql", lineLst, false);
            }
            

        }

        /// <summary>
        /// リバースエクセルファイルをパースする
        /// </summary>
        public int Parse(string projID, string subProjID, ParseMCWsDir.ParseType ptype)
        {
            string jsonFile = getParamJsonFileNm(this.w, projID, subProjID);
            MCDBDir oMCDBDir = new MCDBDir(w.MCVer);
            FileInfo fi = new FileInfo(jsonFile);
            if (ptype == ParseMCWsDir.ParseType.Quickly && fi.Exists) {
                return 1;
            }
            if (!fi.Exists)
            {
                Log.WriteLine(string.Format("File is not exits. [SubProj={0}][FileName:{1}]", subProjID, fi.FullName), Log.MessageType_INFO);
                return 0;
            }

            string oracle_sqlfile_dir = GetOracle_sqlfile_Dir(w, projID, subProjID);
            string temp_dir = System.IO.Path.Combine(oracle_sqlfile_dir, oMCDBDir.TEMP_TABLE);
            string k_trg_dir = System.IO.Path.Combine(oracle_sqlfile_dir, oMCDBDir.K_TRIGGER);
            string u_trg_dir = System.IO.Path.Combine(oracle_sqlfile_dir, oMCDBDir.U_TRIGGER);
            string r_tab_dir = System.IO.Path.Combine(oracle_sqlfile_dir, oMCDBDir.R_TABLE);
            string r_trg_dir = System.IO.Path.Combine(oracle_sqlfile_dir, oMCDBDir.R_TRIGGER);
            string comment_dir = System.IO.Path.Combine(oracle_sqlfile_dir, oMCDBDir.COMMENT);
            string view_dir = System.IO.Path.Combine(oracle_sqlfile_dir, oMCDBDir.REPLACE_VIEW);
            string subProjectFolder = w.GetSubProjDBFolder(projID, subProjID);
            //処理パスを確定
            string tableDir;
            // When MCDBDir has no PLSQL folder name, the scripts live under PLSQL\ORACLE in the
            // sub-project folder, not under oracle_sqlfile; getViewPath applies the same rule, so
            // the two must be kept consistent.
            if (string.IsNullOrEmpty(oMCDBDir.PLSQL))
            {
                //DOC_01_T_CUST_K_TR.sql R643,R653 の場合
                tableDir = System.IO.Path.Combine(w.GetSubProjDBFolder(projID, subProjID), @"PLSQL\ORACLE");
            }
            else
            {
                tableDir = System.IO.Path.Combine(oracle_sqlfile_dir, oMCDBDir.PLSQL);
            }
            DirectoryInfo oPLSQLFInfo = new DirectoryInfo(tableDir);

            string msg = string.Format("Parsing param.json File : [{0}][{1}]", subProjID, fi.Name);
            w.ShowStatus(msg);

            Log.WriteLine(msg, Log.MessageType_INFO);

            DBParamEntity_R702 oParEnt = DBParam_R702.ReadTabInfosFromJSON(jsonFile);
            // Column lists keyed by table name for this sub-project; they are passed to
            // GetColInfoLst for each table below.
            SortedDictionary<string, List<TabColumnInfo>> dickey = w.oEntity.GetColInfoBySubProj(subProjID, true);
            List<TabColumnInfo> lstCInfo = null; //コード列情報リスト
             //パース & エンティティ格納
            List<TabColumnInfo> lstCInfo_NonCode = null; //非コード列情報リスト
            lstCInfo = null;
            TableInfo oTableInfo;
            List<string> lstJikeyObj = new List<string>();

            // Sorting by tableName fixes the processing order; entries whose tableType is "*w", in
            // any case, are skipped entirely.
            foreach (DBParamEntity_R702.R702_TableInfo tbl in oParEnt.tableList.OrderBy(itm => { return itm.tableName; } ))
            {
                if (String.Equals(tbl.tableType, "*w", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                // Both lists are reset for each table, so a list from the previous table is never
                // appended to.
                lstCInfo = null;
                lstCInfo_NonCode = null;  
                //格納用テーブル情報生成
                oTableInfo = w.oEntity.GetTableInfo(tbl.tableName, true);
                oTableInfo.cmmt = tbl.jpName;
                oTableInfo.projID = projID;
                oTableInfo.subProjID = subProjID;
                oTableInfo.obj_typ = DBParamEntity_R702.GetObjTyp(tbl.tableType);

                // A table whose name equals its g_tbl_nm owns its columns, and the JSON columns
                // are appended to that list. Otherwise the table's columns live under g_tbl_nm,
                // and only column comments are copied across.
                if (oTableInfo.tbl_nm == oTableInfo.g_tbl_nm) {
                    lstCInfo = w.oEntity.GetColInfoLst(dickey, oTableInfo.tbl_nm, true);
                }
                else
                {
                    lstCInfo_NonCode = w.oEntity.GetColInfoLst(dickey, oTableInfo.g_tbl_nm, false);
                }
                if (oTableInfo.obj_typ == "V")
                {
                    oTableInfo.path = this.getViewPath(oMCDBDir, view_dir, tableDir, oTableInfo.tbl_nm);
                }
                foreach (DBParamEntity_R702.R702_TabColumnInfo oColumn in tbl.columnList)
                {
                    TabColumnInfo oColInfo = DBParamEntity_R702.CreateTabColumnInfo(oColumn);
                    if (lstCInfo != null) {
                        lstCInfo.Add(oColInfo);
                    } else if (lstCInfo_NonCode != null && !string.IsNullOrEmpty(oColInfo.expl))
                    {
                        //カラムcommentのみA1テーブルのデータを転記
                        TabColumnInfo oColInfoOrg = MCDBTools.getColInfo(lstCInfo_NonCode, oColInfo.col_nm);
                        // getColInfo's result counts as found only when its col_nm is non-empty,
                        // and an explanation that already exists is never overwritten; only blank
                        // ones are filled.
                        if (!String.IsNullOrEmpty(oColInfoOrg.col_nm) && String.IsNullOrEmpty(oColInfoOrg.expl))
                        {
                            oColInfoOrg.expl = oColInfo.expl;
                            MCDBTools.replaceColInfo(lstCInfo_NonCode, oColInfo.col_nm, oColInfoOrg);
                        }
                    }
                    ParseEngine.TableComment.UpdateColAttr(oTableInfo, oColInfo.col_nm);
                    // For "_LCL" tables, each JSON column that also exists in the g_tbl_nm list is
                    // flagged isLcl there; columns not found are ignored.
                    if (oTableInfo.tbl_nm.EndsWith("_LCL"))
                    {
                        List<TabColumnInfo> lstCInfo_NonCodeLCL = w.oEntity.GetColInfoLst(dickey, oTableInfo.g_tbl_nm, false);
                        TabColumnInfo oColInfoLCL = MCDBTools.getColInfo(lstCInfo_NonCodeLCL, oColInfo.col_nm);
                        if (!String.IsNullOrEmpty(oColInfoLCL.col_nm))
                        {
                            oColInfoLCL.isLcl = true;
                            MCDBTools.replaceColInfo(lstCInfo_NonCodeLCL, oColInfo.col_nm, oColInfoLCL);
                        }
                    }
                }
                // Derives the temp key-table name by replacing the third character with "W" and
                // appending "_KEY". For example, M_X_ORDER becomes "M_" + "W" + "_ORDER" + "_KEY",
                // which is M_W_ORDER_KEY. Table names must be at least three characters long for
                // Substring(3).
                string commonKey = oTableInfo.tbl_nm.Substring(0, 2) + "W" + oTableInfo.tbl_nm.Substring(3) + "_KEY";
                FileInfo fiKey = new FileInfo(Path.Combine(temp_dir, commonKey + ".sql"));
                // tbl_nmK is set only when that script exists in the temp-table folder;
                // Make1.Parse fills it in later for tables where it is still empty.
                if (fiKey.Exists) {
                    oTableInfo.tbl_nmK = commonKey;
                }

                //TRの指定
                if (oTableInfo.obj_typ == "T" && tbl.hasCocd)
                {
                    if (tbl.createView) {
                        oTableInfo.tri_k_nm = oTableInfo.tbl_nm + "_TR_K"; //トリガがない場合も標準でDATE型に変更するコードがあるので、KTRが存在しなくとも値は入れておく
                    }
                    else { 
                        // Without createView, the name is set only if "<tbl>_TR_K.sql" exists in
                        // the K_TRIGGER folder or in tableDir; the first folder checked that has
                        // the file is enough.
                        List<string> strLst = new List<string>();
                        strLst.Add(Path.Combine(k_trg_dir, oTableInfo.tbl_nm + "_TR_K.sql"));
                        strLst.Add(Path.Combine(tableDir, oTableInfo.tbl_nm + "_TR_K.sql"));
                        foreach (string str1 in strLst)
                        {
                            if (File.Exists(str1))
                            {
                                oTableInfo.tri_k_nm = oTableInfo.tbl_nm + "_TR_K";
                                break;
                            }
                        }
                    }
                    // The path is recorded, and the name remembered in upper case, only when the
                    // script is in tableDir itself. The other-object loop below uses that list to
                    // skip the same trigger.
                    if (!String.IsNullOrEmpty(oTableInfo.tri_k_nm) && oPLSQLFInfo.Exists && File.Exists(Path.Combine(tableDir, oTableInfo.tri_k_nm + ".sql"))) {
                        oTableInfo.tri_k_path = oPLSQLFInfo.FullName;
                        lstJikeyObj.Add(oTableInfo.tri_k_nm.ToUpper());
                    }
                }
                if (oTableInfo.obj_typ == "T")
                {
                    // The U trigger script is copied into the table output only when it exists in
                    // the U_TRIGGER folder.
                    string strFull = Path.Combine(u_trg_dir, oTableInfo.tbl_nm + "_TR_U.sql");
                    if (File.Exists(strFull))
                    {
                        oTableInfo.tri_u_nm = oTableInfo.tbl_nm + "_TR_U";
                        w.WriteFile(oTableInfo, oTableInfo.tri_u_nm + ".sql", strFull);
                    }
                }
                if (tbl.createMulti) {
                    // Only the L trigger name is set; no script is copied for it.
                    oTableInfo.tri_l_nm = oTableInfo.tbl_nm + "_TR_L";
                }
                if (tbl.createHistory)
                {
                    // For history tables, both the "_R" table and the "_TR_R" trigger names are
                    // set, and their scripts are copied from the R_TABLE and R_TRIGGER folders.
                    oTableInfo.tbl_nmR = oTableInfo.tbl_nm + "_R";
                    oTableInfo.tri_r_nm = oTableInfo.tbl_nm + "_TR_R";
                    w.WriteFile(oTableInfo, oTableInfo.tbl_nmR + ".sql", Path.Combine(r_tab_dir, oTableInfo.tbl_nmR + ".sql"));
                    w.WriteFile(oTableInfo, oTableInfo.tri_r_nm + ".sql", Path.Combine(r_trg_dir, oTableInfo.tri_r_nm + ".sql"));
                }
                if (oTableInfo != null && w.IsTargetTable(oTableInfo)) {
                    // The source comment script is named "<tbl>_comment.sql", and it is written as
                    // "<tbl>.comment.sql" only for tables the workspace targets.
                    w.WriteFile(oTableInfo, oTableInfo.tbl_nm + ".comment.sql", Path.Combine(comment_dir, oTableInfo.tbl_nm + "_comment.sql"));
                }
                this.ParseConstraint(oracle_sqlfile_dir, oTableInfo);
            }

            // i counts every entry in otherObjectList, triggers and skipped ones included, so a
            // view's exe_order is its 1-based position in the whole list; a view in third place
            // gets 3.
            int i = 0;
            foreach (DBParamEntity_R702.R702_OtherObjInfo oQueryDat in oParEnt.otherObjectList)
            {
                i = i + 1;
                if (DBParamEntity_R702.isTrigger(oQueryDat.type)) {
                    // A trigger is registered only if isOtherTrigger accepts it and it was not
                    // already claimed as a table's K trigger; the name is compared in upper case.
                    if (DBParamEntity_R702.isOtherTrigger(oQueryDat.type, oQueryDat.sheetName) && !lstJikeyObj.Contains(oQueryDat.name.ToUpper()))
                    {
                        //JIKEY TRIGGER
                        SQLScriptInfo sci = DBParamEntity_R702.CreateSQLScriptInfo(subProjID, oQueryDat);
                        // The script path is built from the sheet name, as "<DB
                        // folder>\<sheetName>\ORACLE\<name>.sql".
                        sci.path = Path.Combine(w.GetSubProjDBFolder(projID, subProjID), oQueryDat.sheetName + @"\ORACLE\" + oQueryDat.name + ".sql");
                        w.oEntity.lstOthObj.Add(sci);
                    }
                } else if (DBParamEntity_R702.GetObjTyp(oQueryDat.type) == "V")
                {
                    // Views are looked up by upper-case name. Their fields are filled only when
                    // projID is still empty, so a view already set up by the table loop keeps its
                    // values, but exe_order is always overwritten.
                    oTableInfo = w.oEntity.GetTableInfo(oQueryDat.name.ToUpper(), true);
                    if (String.IsNullOrEmpty(oTableInfo.projID)) {
                        oTableInfo.projID = projID;
                        oTableInfo.subProjID = subProjID;
                        oTableInfo.obj_typ = oQueryDat.type.ToUpper();
                        oTableInfo.path = getViewPath(oMCDBDir, view_dir, tableDir, oTableInfo.tbl_nm);
                    }
                    oTableInfo.exe_order = i;
                }
            }

            return 1;

        }

        /// <summary>
        /// Returns the view script's folder relative to the sub-project DB folder, or null when the
        /// script is in neither folder. The PL/SQL folder is checked first, so a script present in
        /// both resolves to it.
        /// </summary>
        protected string getViewPath(MCDBDir oMCDBDir, string create_or_replace_view_dir, string plsql_dir, string tbl_nm)
        {
            string viewPath = null;
            if (File.Exists(System.IO.Path.Combine(plsql_dir, tbl_nm + ".sql")))
            {
                //PLS
                if (String.IsNullOrEmpty(oMCDBDir.PLSQL))
                {
                    //DOC_01_T_CUST_K_TR.sql R643,R653 の場合
                    viewPath = @"PLSQL\ORACLE";
                }
                else
                {
                    viewPath = @"oracle_sqlfile\" + oMCDBDir.PLSQL;
                }
            }
            else if (File.Exists(System.IO.Path.Combine(create_or_replace_view_dir, tbl_nm + ".sql")))
            {
                viewPath = @"oracle_sqlfile\" + oMCDBDir.REPLACE_VIEW;
            }
            return viewPath;
        }

        /// <summary>
        /// リバースエクセルファイル(json)読み取り
        /// </summary>
        public static DBParamEntity_R702 ReadTabInfosFromJSON(string fullName)
        {
            DBParamEntity_R702 dpe;
            using (StreamReader sr = new StreamReader(fullName, Encoding.UTF8))
            {
                JsonSerializer js = new JsonSerializer();
                object obj = js.Deserialize(sr, typeof(DBParamEntity_R702));
                dpe = (DBParamEntity_R702)obj;
            }
            return dpe;
        }
    }

}
