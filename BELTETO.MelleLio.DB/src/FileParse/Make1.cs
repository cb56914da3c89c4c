/*
 * Reads a sub-project's make1 script line by line and counts the lines that ExceScript recognises
 * as script executions. For each recognised script whose name ends in "_KEY", it finds the table
 * of the same sub-project whose derived key name matches and whose tbl_nmK is still empty. It then
 * records the key-table name and marks that table's key columns with isKey. It relies on the
 * TableInfo entries already held in the workspace entity, such as those created by
 * DBParam_R702.Parse.
 */
using System;
using System.Collections.Generic;
using static BELTETO.MelleLio.DB.ParseEngine.DBObject;
using System.IO;

namespace BELTETO.MelleLio.DB.FileParse
{
    public class Make1
    {
        public Make1(Workspace w)
        {
            this.w = w;
        }

        public Workspace w { get; set; }

        public string getMake1FileNm(string projID, string subProjID)
        {
            // For sub-project S01, this yields "<DB folder>\make\make1S01.sql"; Path.Combine with
            // a single element just returns it unchanged.
            string reverseFileNm = Path.Combine(new string[] { w.GetSubProjDBFolder(projID, subProjID) + @"\make\make1" + subProjID + ".sql"});
            return reverseFileNm;
        }

        /// <summary>
        /// Returns 1 without parsing for a Quickly run when the file exists, 0 when it is missing,
        /// and otherwise the number of recognised lines, which may itself be 0.
        /// </summary>
        public int Parse(string projID, string subProjID, ParseMCWsDir.ParseType ptype)
        {
            string make1FileNm = getMake1FileNm(projID, subProjID);
            int cnt = 0;
            FileInfo fi = new FileInfo(make1FileNm);
            if (ptype == ParseMCWsDir.ParseType.Quickly && fi.Exists) {
                return 1;
            }
            if (!fi.Exists)
            {
                Log.WriteLine(string.Format("File is not exits. [SubProj={0}][FileName:{1}]", subProjID, fi.FullName), Log.MessageType_INFO);
                return 0;
            }

            string msg = string.Format("Parsing Main Exce SQL : [{0}][{1}]", subProjID, fi.Name);
            w.ShowStatus(msg);
            Log.WriteLine(msg, Log.MessageType_INFO);

            ParseEngine.ExceScript pes = new ParseEngine.ExceScript(w);
            SQLScriptInfo sri = null;

            SortedDictionary<string, List<TabColumnInfo>> dickey = w.oEntity.GetColInfoBySubProj(subProjID, true);
            MakeObject oMakeObj = new MakeObject(w);

            string line;
            using (System.IO.StreamReader dr = new System.IO.StreamReader(make1FileNm, w.MCFileEncode))
            {
                while ((line = dr.ReadLine()) != null)
                {
                    sri = pes.Parse(line);
                    if (sri != null)
                    {
                        cnt = cnt + 1;
                        // Names of four characters or fewer are skipped. The "_KEY" suffix test
                        // ignores case, but the table match below compares objNm exactly.
                        if (sri.objNm.Length > 4)
                        {
                            string KTRKB = sri.objNm.Substring(sri.objNm.Length - 4).ToUpper();
                            if ("_KEY" == KTRKB)
                            {
                                // Only tables of the same sub-project are considered. The loop
                                // breaks at the first match, so each key script is linked to at
                                // most one table, and tables that already have tbl_nmK are left
                                // alone.
                                foreach (TableInfo tbl1 in w.oEntity.dictTableInfo.Values) {
                                    if (tbl1.subProjID != subProjID)
                                    {
                                        continue;
                                    }
                                    if (String.IsNullOrEmpty(tbl1.tbl_nmK) && tbl1.tbl_nm.Substring(0, 2) + "W" + tbl1.tbl_nm.Substring(3) + "_KEY" == sri.objNm)
                                    {
                                        tbl1.tbl_nmK = sri.objNm;
                                        List<TabColumnInfo> lstKyTmp = w.oEntity.GetColInfoLst(dickey, tbl1.g_tbl_nm, false);
                                        // Each column listed in the table's key SQL file is marked
                                        // isKey in the g_tbl_nm column list.
                                        foreach (ColDef cd1 in oMakeObj.ParseColDef(w.GetTableKeySQLFileName(tbl1)))
                                        {
                                            TabColumnInfo col = MCDBTools.getColInfo(lstKyTmp, cd1.colNm);
                                            col.isKey = true;
                                            MCDBTools.replaceColInfo(lstKyTmp, col.col_nm, col);
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return cnt;

        }



    }

}
