/*
 * Splits the sub-project's makeExctrlTrigg_ script into one file per trigger, named after the
 * TableInfo's tri_u_nm. Every line the ExctrlTrigger parser recognises opens a new group and
 * flushes the previous one if Workspace.IsTargetTable accepts it; the other lines are appended to
 * the current group. The return value counts the files written.
 */
using BELTETO.MelleLio.DB.ParseEngine;
using System.Collections.Generic;
using System.IO;

namespace BELTETO.MelleLio.DB.FileParse
{
    public class MakeExctrlTrigg
    {
        public Workspace w { get; set; }

        public MakeExctrlTrigg(Workspace w)
        {
            this.w = w;
        }

        public string getExctrlTriggSQLFileNm(string projID, string subProjID)
        {
            return Path.Combine(w.GetSubProjDBFolder(projID, subProjID)
                + @"\make\makeExctrlTrigg_" + subProjID + ".sql");
        }

        public int Parse(string projID, string subProjID, ParseMCWsDir.ParseType ptype)
        {
            string sqlFileNm = getExctrlTriggSQLFileNm(projID, subProjID);

            int cnt = 0;
            FileInfo fi = new FileInfo(sqlFileNm);
            // A Changed run returns 1 for an existing file without parsing it.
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
                return 0; // skip
            }

            string msg = string.Format("Parsing ExctrlTrigg File : [{0}][{1}]", subProjID, fi.Name);
            w.ShowStatus(msg);
            Log.WriteLine(msg, Log.MessageType_INFO);
            ExctrlTrigger etParser = new ExctrlTrigger(w);

            TableInfo tInfo = null;
            TableInfo nInfo = null;
            List<string> sourcecList = new List<string>();

            string line;
            using (StreamReader sr = new StreamReader(sqlFileNm, w.MCFileEncode))
            {
                while ((line = sr.ReadLine()) != null)
                {
                    nInfo = etParser.Parse (line);
                    // No name comparison is made: each recognised line opens its own group, even
                    // if it repeats the previous trigger.
                    if (nInfo != null)
                    {
                        // projID and subProjID are set before the TableInfo becomes current, so
                        // every TableInfo that is written carries them.
                        nInfo.projID = projID;
                        nInfo.subProjID = subProjID;
                        if (tInfo != null && w.IsTargetTable(tInfo))
                        {
                            cnt++;
                            w.WriteFile(tInfo, tInfo.tri_u_nm + ".sql", sourcecList, false);
                        }
                        tInfo = nInfo;
                        sourcecList.Clear();
                        sourcecList.Add(line);

                    }
                    else if (tInfo != null)
                    {
                        // Reached only once a group exists; lines before the first recognised one
                        // are dropped.
                        sourcecList.Add(line);
                    }

                }
                // The final group is written after the loop, passing true where in-loop writes
                // pass false.
                if (tInfo != null && w.IsTargetTable(tInfo))
                {
                    cnt++;
                    w.WriteFile(tInfo, tInfo.tri_u_nm + ".sql", sourcecList, true);
                }

            }

            return cnt;
        }

    }
}
