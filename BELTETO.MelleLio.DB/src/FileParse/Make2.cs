/*
 * Splits the sub-project's make2 constraint script into one file per table. Each line goes to the
 * Constraint parser; a line naming a different table than the current group closes that group and
 * opens a new one, and every other line is appended to the current group. Groups whose table
 * passes Workspace.IsTargetTable are written as "<table>.constraint.sql", and the return value
 * counts those writes.
 */
using BELTETO.MelleLio.DB.ParseEngine;
using System.Collections.Generic;
using System.IO;

namespace BELTETO.MelleLio.DB.FileParse
{
    public class Make2
    {
        public Workspace w { get; set; }

        public Make2(Workspace w)
        {
            this.w = w;
        }

        public string getMake2SQLFileNm(string projID, string subProjID)
        {
            return Path.Combine(w.GetSubProjDBFolder(projID, subProjID)
                + @"\make\make2" + subProjID + ".sql");
        }

        public int Parse(string projID, string subProjID, ParseMCWsDir.ParseType ptype)
        {
            string sqlFileNm = getMake2SQLFileNm(projID, subProjID);

            int cnt = 0;
            FileInfo fi = new FileInfo(sqlFileNm);
            if (ptype == ParseMCWsDir.ParseType.Changed)
            {
                if (fi.Exists)
                {
                    return 1;
                }
            }
            if (!fi.Exists)
            {
                Log.WriteLine(string.Format("File is not exits. [SubProj={0}][FileName:{1}]", subProjID, fi.FullName), Log.MessageType_INFO);
                return 0;
            }

            string msg = string.Format("Parsing Constraint File : [{0}][{1}]", subProjID, fi.Name);
            w.ShowStatus(msg);
            Log.WriteLine(msg, Log.MessageType_INFO);
            Constraint cParser = new Constraint (w);

            TableInfo tInfo = null;
            TableInfo nInfo = null;
            List<string> sourcecList = new List<string>();

            string line;
            using (StreamReader sr = new StreamReader(sqlFileNm, w.MCFileEncode))
            {
                while ((line = sr.ReadLine()) != null)
                {
                    nInfo = cParser.Parse (line);
                    if (nInfo != null)
                    {
                        // Only a change of name against the current group opens a new group, so
                        // consecutive lines for one table stay together, while a table that
                        // reappears after another one gets a second group.
                        if( tInfo == null || nInfo.tbl_nm != tInfo.tbl_nm)
                        {
                            nInfo.projID = projID;
                            nInfo.subProjID = subProjID;
                            if (tInfo != null && w.IsTargetTable(tInfo))
                            {
                                cnt++;
                                w.WriteFile(tInfo,  tInfo.tbl_nm + ".constraint.sql", sourcecList, false);
                            }
                            tInfo = nInfo;
                            sourcecList.Clear();
                            sourcecList.Add(line);
                            continue;
                        }

                    }
                    // Lines before the first recognised table belong to no group and are dropped.
                    if (tInfo != null)
                    {
                        sourcecList.Add(line);
                    }

                }

                // The last group is flushed after the loop, passing true as WriteFile's final
                // argument where in-loop writes pass false.
                if (tInfo != null && w.IsTargetTable(tInfo))
                {
                    cnt++;
                    w.WriteFile(tInfo, tInfo.tbl_nm + ".constraint.sql", sourcecList, true);
                }
            }

            return cnt;
        }

    }
}
