/*
 * Reads the sub-project's makeHistoryTriggerEnable.sql and records each trigger name the
 * HistoryTriggEnable parser finds, tagged with the sub-project, in the entity's lstDEFWHistTrigger
 * list. The return value is the number of names recorded.
 */
using BELTETO.MelleLio.DB.ParseEngine;
using System.IO;

namespace BELTETO.MelleLio.DB.FileParse
{
    public class MakeHistoryTriggEnable
    {
        public Workspace w { get; set; }

        public MakeHistoryTriggEnable(Workspace w)
        {
            this.w = w;
        }

        public string getMakeHistoryTriggEnableSQLFileNm(string projID, string subProjID)
        {
            // The file name is fixed; only the DB folder from GetSubProjDBFolder varies with
            // projID and subProjID.
            return Path.Combine(w.GetSubProjDBFolder(projID, subProjID)
                + @"\make\DEFW\makeHistoryTriggerEnable.sql");
        }

        public int Parse(string projID, string subProjID, ParseMCWsDir.ParseType ptype)
        {
            string sqlFileNm = getMakeHistoryTriggEnableSQLFileNm(projID, subProjID);

            int cnt = 0;
            FileInfo fi = new FileInfo(sqlFileNm);
            // A Changed run returns 1 for an existing file without reading it, so nothing is added
            // to the list.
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

            string msg = string.Format("Parsing makeHistoryTriggerEnable File : [{0}][{1}]", subProjID, fi.Name);
            w.ShowStatus(msg);
            Log.WriteLine(msg, Log.MessageType_INFO);
            HistoryTriggEnable hteParser = new HistoryTriggEnable(w);

            string line;
            string triggNm;

            using (StreamReader sr = new StreamReader(sqlFileNm, w.MCFileEncode))
            {
                while ((line = sr.ReadLine()) != null)
                {
                    triggNm = hteParser.Parse(line);
                    // Parse returns null for lines that name no trigger.
                    if (triggNm!=null)
                    {
                        cnt++;
                        HistoryTriggEnableInfo hti = new HistoryTriggEnableInfo();
                        hti.triggerNm = triggNm;
                        hti.subProjID = subProjID;
                        // Entries are appended with no duplicate check, so parsing the same file
                        // twice lists each trigger twice.
                        w.oEntity.lstDEFWHistTrigger.Add(hti);
                    }

                }
            }

            return cnt;
        }

    }
}
