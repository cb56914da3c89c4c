/*
 * Finds list-logic definition workbooks under each project's list-logic folder and either counts
 * them or runs parser callbacks on them. Every overload funnels into the per-project form, which
 * scans each immediate subfolder. In CountFile mode and its aliases it returns the number of files
 * found without calling any parser. In the other modes it returns how many parser calls returned
 * true, summed over projects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BELTETO.MelleLio.DB
{
    public class ParseListLogic
    {

        /// <summary>
        /// Uses the workspace's FP_ListLogicXlsx.Parse as the only callback.
        /// </summary>
        public static int Parse(Workspace ws, ParseCommon.ParseType ptype)
        {
            var lstFileParse = new List<Func<FileInfo, ParseCommon.ParseType, bool>>();
            lstFileParse.Add(ws.FP_ListLogicXlsx.Parse);
            return Parse(ws, lstFileParse, ptype);
        }

        /// <summary>
        /// A null parser yields an empty callback list: folders are still scanned, but a parsing
        /// mode then returns 0.
        /// </summary>
        public static int Parse(Workspace ws, Func<FileInfo, ParseCommon.ParseType, bool> FileParse, ParseCommon.ParseType ptype)
        {
            var lstFileParse = new List<Func<FileInfo, ParseCommon.ParseType, bool>>();
            if (FileParse != null)
            {
                lstFileParse.Add(FileParse);
            }
            return Parse(ws, lstFileParse, ptype);
        }

        /// <summary>
        /// Sums the per-project results over ws.projIDs.
        /// </summary>
        public static int Parse(Workspace ws, List<Func<FileInfo, ParseCommon.ParseType, bool>> lstFileParse, ParseCommon.ParseType ptype)
        {
            int fileCnt = 0;
            foreach (var pj in ws.projIDs)
            {
                fileCnt += Parse(ws, pj, lstFileParse, ptype);
            }
            return fileCnt;
        }

        public static int Parse(Workspace ws, string projID, Func<FileInfo, ParseCommon.ParseType, bool> FileParse, ParseCommon.ParseType ptype)
        {
            var lstFileParse = new List<Func<FileInfo, ParseCommon.ParseType, bool>>();
            if (FileParse != null)
            {
                lstFileParse.Add(FileParse);
            }
            return Parse(ws, projID, lstFileParse, ptype);
        }

        /// <summary>
        /// Takes the segment after the first dot, up to the next dot: A.B.C gives B, A.B gives B,
        /// AB stays AB. A leading dot (index 0) is not treated as a separator, so .B is returned
        /// unchanged.
        /// </summary>
        public static string GetPanelID(string fullPanelID)
        {
            var panelID = fullPanelID;
            if (panelID.IndexOf(".") > 0)
            {
                panelID = panelID.Substring(panelID.IndexOf(".") + 1);
                if (panelID.IndexOf(".") > 0)
                {
                    panelID = panelID.Substring(0, panelID.IndexOf("."));
                }
            }
            return panelID;
        }

        public static int Parse(Workspace ws, string projID, List<Func<FileInfo, ParseCommon.ParseType, bool>> lstFileParse, ParseCommon.ParseType ptype)
        {
            int fileCnt = 0;
            int resCnt = 0;
            var dirLL = new DirectoryInfo(ws.GetProjListLogicFolder(projID));
            foreach (var secDir in dirLL.EnumerateDirectories("*", SearchOption.TopDirectoryOnly))
            {
                // File names are exact per subfolder: subfolder X yields only XListLogicDef.xlsx
                // and XListLogicDef_PJ.xlsx, so there are at most two files per subfolder.
                var lstFiles = secDir.EnumerateFiles(secDir.Name + "ListLogicDef.xlsx", SearchOption.TopDirectoryOnly);
                lstFiles = lstFiles.Concat(secDir.EnumerateFiles(secDir.Name + "ListLogicDef_PJ.xlsx", SearchOption.TopDirectoryOnly));

                fileCnt += lstFiles.Count();
                if (ptype != ParseCommon.ParseType.CountFile)
                {
                    foreach (var fi in lstFiles)
                    {
                        foreach (var FileParse in lstFileParse)
                        {
                            // Each file is handed to every callback, so with two callbacks one
                            // file can count twice.
                            if (FileParse(fi, ptype))
                            {
                                resCnt++;
                            }
                        }
                    }
                }
            }
            if (ptype == ParseCommon.ParseType.CountFile)
            {
                return fileCnt;
            }
            return resCnt;
        }
    }
}
