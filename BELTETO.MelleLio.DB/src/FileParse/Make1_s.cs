/*
 * Reads the sub-project's make1<subProjID>-s.sql script batch file line by line and counts the
 * lines the ExceScript parser recognises. The Workspace supplies the folder, the file encoding and
 * the status display.
 */
using BELTETO.MelleLio.DB.ParseEngine;
using System.IO;

namespace BELTETO.MelleLio.DB.FileParse
{
    public class Make1_s
    {
        public Workspace w { get; set; }

        public Make1_s(Workspace w)
        {
            this.w = w;
        }

        public string getMake1sSQLFileNm(string projID, string subProjID)
        {
            // Path.Combine gets a single string here, so the path is plain concatenation;
            // sub-project "AB" gives "<db folder>\make\make1AB-s.sql".
            return Path.Combine(w.GetSubProjDBFolder(projID, subProjID)
                + @"\make\make1" + subProjID + "-s.sql");
        }

        public int Parse(string projID, string subProjID, ParseMCWsDir.ParseType ptype)
        {
            string sqlFileNm = getMake1sSQLFileNm(projID, subProjID);

            int cnt = 0;
            FileInfo fi = new FileInfo(sqlFileNm);
            // A Changed run does not parse: an existing file returns 1 only to signal that it
            // exists, and a missing one falls through to return 0.
            if (ptype == ParseMCWsDir.ParseType.Changed)
            {
                if (fi.Exists)
                {
                    return 1;
                }
            }

            if (!fi.Exists)
            {
                Log.WriteLine(string.Format("File is not exits. [SubProj={0}][FileName:{1}]",subProjID ,fi.FullName), Log.MessageType_INFO);
                return 0;
            }

            string msg = string.Format("Parsing Script Batch File : [{0}][{1}]", subProjID, fi.Name);
            w.ShowStatus(msg);
            Log.WriteLine(msg, Log.MessageType_INFO);
            ExceScript script = new ExceScript(w);

            string line;

            using (StreamReader sr = new StreamReader(sqlFileNm, w.MCFileEncode))
            {
                while ((line = sr.ReadLine()) != null)
                {
                    // Lines for which ExceScript.Parse returns null are not counted.
                    if( script.Parse(line) != null)
                    {
                        cnt++;
                    }

                }
            }

            return cnt;
        }

    }
}
