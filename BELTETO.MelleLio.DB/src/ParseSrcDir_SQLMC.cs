/*
 * For each project, finds every file named Sql_MC.java under the project's source folder at any
 * depth and, except in a CountFile pass, hands each file and the project ID to each delegate in
 * turn. The workspace-wide and single-delegate overloads all end in the projID-plus-list overload.
 * The return value is the total number of matching files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace BELTETO.MelleLio.DB
{
    public class ParseSrcDir_SQLMC
    {
        public static int Parse(Workspace ws, ParseCommon.ParseType ptype)
        {
            List<Action<string, FileInfo, ParseCommon.ParseType>> lstFileParse = new List<Action<string, FileInfo, ParseCommon.ParseType>>();
            // Default entry point: the workspace's Sql_MC parser is the only delegate.
            lstFileParse.Add(ws.FP_SQLMc.Parse);
            return Parse(ws, lstFileParse, ptype);
        }

        public static int Parse(Workspace ws, Action<string, FileInfo, ParseCommon.ParseType> FileParse, ParseCommon.ParseType ptype)
        {
            List<Action<string, FileInfo, ParseCommon.ParseType>> lstFileParse = new List<Action<string, FileInfo, ParseCommon.ParseType>>();
            // A null delegate leaves the list empty, so files are still counted.
            if (FileParse != null) { lstFileParse.Add(FileParse); }
            return Parse(ws, lstFileParse, ptype);
        }

        public static int Parse(Workspace ws, List<Action<string, FileInfo, ParseCommon.ParseType>> lstFileParse, ParseCommon.ParseType ptype)
        {
            int count = 0;
            // Adds each project's file count.
            foreach (string projID in ws.projIDs) { count += ParseSrcDir_SQLMC.Parse(ws, projID, lstFileParse, ptype); }
            return count;
        }

        public static int Parse(Workspace ws, string projID, Action<string, FileInfo, ParseCommon.ParseType> FileParse, ParseCommon.ParseType ptype)
        {
            List<Action<string, FileInfo, ParseCommon.ParseType>> lstFileParse = new List<Action<string, FileInfo, ParseCommon.ParseType>>();
            if (FileParse != null) { lstFileParse.Add(FileParse); }
            return Parse(ws, projID, lstFileParse, ptype);
        }

        public static int Parse(Workspace ws, string projID, List<Action<string, FileInfo, ParseCommon.ParseType>> lstFileParse, ParseCommon.ParseType ptype)
        {
            int count = 0;
            DirectoryInfo diSrcFolder = new DirectoryInfo(ws.GetProjSrcFolder(projID));
            // Exact file name, searched recursively; the lazy enumeration is walked once by Count
            // and again by the loop.
            var fileInfos = diSrcFolder.EnumerateFiles("Sql_MC.java", SearchOption.AllDirectories);
            count = fileInfos.Count();
            // In a CountFile pass the delegates are skipped and only the count is returned.
            if (ptype != ParseCommon.ParseType.CountFile)
            {
                foreach (FileInfo diFile in fileInfos)
                {
                    // Every delegate sees every file, in list order within each file.
                    foreach (Action<string, FileInfo, ParseCommon.ParseType> FileParse in lstFileParse) { FileParse(projID, diFile, ptype); }
                }
            }
            return count;
        }
    }
}
