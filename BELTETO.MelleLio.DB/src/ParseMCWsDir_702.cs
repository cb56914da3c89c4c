/*
 * Walks each project's DB folder and, for each visible subproject directory that passes the
 * modified-subproject filter, records folder metadata and runs a list of per-subproject parser
 * delegates, summing the integers they return. The public overloads funnel into one another: the
 * workspace-wide ones loop over ws.projIDs, and the single-delegate ones wrap the delegate in a
 * list (left empty when null), so all real work happens in the projID-plus-list overload. Metadata
 * goes into the shared ws.oEntity.lstSubProjDBFolderInfo list. Only the CountFolder and
 * ParseTableInfo types do any work; every other type visits the folders and returns 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace BELTETO.MelleLio.DB
{
    public class ParseMCWsDir_702
    {
        /// <summary>
        /// Default entry point: the workspace's R702 parameter parser is the only delegate.
        /// </summary>
        public static int Parse(Workspace ws, ParseMCWsDir.ParseType ptype)
        {
            List<Func<string, string, ParseMCWsDir.ParseType, int>> lstFileParse = new List<Func<string, string, ParseMCWsDir.ParseType, int>>();
            lstFileParse.Add(ws.FP_DBParam_R702.Parse);
            return Parse(ws, lstFileParse, ptype);
        }

        public static int Parse(Workspace ws, Func<string, string, ParseMCWsDir.ParseType, int> FileParse, ParseMCWsDir.ParseType ptype)
        {
            List<Func<string, string, ParseMCWsDir.ParseType, int>> lstFileParse = new List<Func<string, string, ParseMCWsDir.ParseType, int>>();
            // A null delegate leaves the list empty, so subprojects are still visited and their
            // metadata still appended, but nothing is added to the count.
            if (FileParse != null) { lstFileParse.Add(FileParse); }
            return Parse(ws, lstFileParse, ptype);
        }

        public static int Parse(Workspace ws, List<Func<string, string, ParseMCWsDir.ParseType, int>> lstFileParse, ParseMCWsDir.ParseType ptype)
        {
            int count = 0;
            // Totals the per-project counts in ws.projIDs order.
            foreach (string projID in ws.projIDs) { count += ParseMCWsDir_702.Parse(ws, projID, lstFileParse, ptype); }
            return count;
        }

        public static int Parse(Workspace ws, string projID, Func<string, string, ParseMCWsDir.ParseType, int> FileParse, ParseMCWsDir.ParseType ptype)
        {
            List<Func<string, string, ParseMCWsDir.ParseType, int>> lstFileParse = new List<Func<string, string, ParseMCWsDir.ParseType, int>>();
            if (FileParse != null) { lstFileParse.Add(FileParse); }
            return Parse(ws, projID, lstFileParse, ptype);
        }

        public static int Parse(Workspace ws, string projID, List<Func<string, string, ParseMCWsDir.ParseType, int>> lstFileParse, ParseMCWsDir.ParseType ptype)
        {
            int count = 0;
            DirectoryInfo diDBProj = new DirectoryInfo(ws.GetProjDBFolder(projID));
            foreach (DirectoryInfo diSubProj in diDBProj.EnumerateDirectories("*", SearchOption.TopDirectoryOnly))
            {
                // Hidden subdirectories are skipped before any filtering or metadata work.
                if ((diSubProj.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden) { continue; }
                // A null modified list means no filter, so every subproject is processed;
                // otherwise only names found by an exact Contains match are processed.
                if (ws.oEntity.lstModifiedSubProj == null || ws.oEntity.lstModifiedSubProj.Contains(diSubProj.Name))
                {
                    SubProjDBFolderInfo subProjDBFolderInfo = null;
                    if (ptype == ParseMCWsDir.ParseType.CountFolder || ptype == ParseMCWsDir.ParseType.ParseTableInfo)
                    {
                        FileInfo fileConfig = new FileInfo(MelleLio.DB.FileParse.DBParam_R702.getParamJsonFileNm(ws, projID, diSubProj.Name));
                        if (fileConfig.Exists)
                        {
                            DirectoryInfo diSql = new DirectoryInfo(Path.Combine(ws.GetSubProjDBFolder(projID, diSubProj.Name), "oracle_sqlfile"));
                            // The timestamp starts at the config file's write time, and
                            // Tools.GetLastWriteTime receives it as the starting value when the
                            // oracle_sqlfile folder exists.
                            DateTime dt = fileConfig.LastWriteTime;
                            if (diSql.Exists)
                                dt = Tools.GetLastWriteTime(diSql, dt);
                            subProjDBFolderInfo = new SubProjDBFolderInfo()
                            {
                                subProj = diSubProj.Name,
                                lastWriteTime = dt,
                                sumMs = (ulong)Tools.calcMd5(fileConfig).GetHashCode()
                            };
                            ws.oEntity.lstSubProjDBFolderInfo.Add(subProjDBFolderInfo);
                        }
                        else
                        {
                            // Without the config file, an entry holding only the name is still
                            // added, so lastWriteTime, sumMs and parseTime keep their defaults.
                            subProjDBFolderInfo = new SubProjDBFolderInfo() { subProj = diSubProj.Name };
                            ws.oEntity.lstSubProjDBFolderInfo.Add(subProjDBFolderInfo);
                        }
                    }
                    // Same condition as the metadata block, so delegates run only for these two
                    // types; each delegate adds its own return value for each matching subproject.
                    if (ptype == ParseMCWsDir.ParseType.CountFolder || ptype == ParseMCWsDir.ParseType.ParseTableInfo)
                        foreach (Func<string, string, ParseMCWsDir.ParseType, int> act in lstFileParse) { count += act(projID, diSubProj.Name, ptype); }
                    // Set after every delegate for this subproject has returned, and only for
                    // ParseTableInfo, so CountFolder entries never get a parse time.
                    if (ptype == ParseMCWsDir.ParseType.ParseTableInfo && subProjDBFolderInfo != null)
                        subProjDBFolderInfo.parseTime = DateTime.Now;
                }
            }
            return count;
        }
    }
}
