/*
 * Finds each project's panel workbooks and hands every one of them to a list of Action delegates.
 * It also provides helpers that split dotted IDs into panel or logic, action, block and element
 * parts, and that locate a panel's workbook on disk. The overloads funnel down to the
 * projID-plus-list overload. The returned count is the number of matched files for every parse
 * type, but the delegates run only when the type is not CountFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace BELTETO.MelleLio.DB
{
    public class ParseSpecDir
    {
        public static int Parse(Workspace ws, ParseCommon.ParseType ptype)
        {
            List<Action<string, FileInfo, ParseCommon.ParseType>> lstFileParse = new List<Action<string, FileInfo, ParseCommon.ParseType>>();
            // Default entry point: the workspace's panel workbook parser is the only delegate.
            lstFileParse.Add(ws.FP_PanelXlsx.Parse);
            return Parse(ws, lstFileParse, ptype);
        }

        public static int Parse(Workspace ws, Action<string, FileInfo, ParseCommon.ParseType> FileParse, ParseCommon.ParseType ptype)
        {
            List<Action<string, FileInfo, ParseCommon.ParseType>> lstFileParse = new List<Action<string, FileInfo, ParseCommon.ParseType>>();
            // A null delegate gives an empty list, so files are counted but none are parsed.
            if (FileParse != null) { lstFileParse.Add(FileParse); }
            return Parse(ws, lstFileParse, ptype);
        }

        public static int Parse(Workspace ws, List<Action<string, FileInfo, ParseCommon.ParseType>> lstFileParse, ParseCommon.ParseType ptype)
        {
            int count = 0;
            foreach (string projID in ws.projIDs) { count += ParseSpecDir.Parse(ws, projID, lstFileParse, ptype); }
            return count;
        }

        public static int Parse(Workspace ws, string projID, Action<string, FileInfo, ParseCommon.ParseType> FileParse, ParseCommon.ParseType ptype)
        {
            List<Action<string, FileInfo, ParseCommon.ParseType>> lstFileParse = new List<Action<string, FileInfo, ParseCommon.ParseType>>();
            if (FileParse != null) { lstFileParse.Add(FileParse); }
            return Parse(ws, projID, lstFileParse, ptype);
        }

        /// <summary>
        /// Splits by segment count: no separator leaves the whole ID as the element; 2 parts are
        /// block.element; 3 parts start with a panel if isPanelID accepts it, otherwise an action;
        /// 4 parts are panel.action.block.element. With 5 or more parts the element stays the whole
        /// ID and the block stays null. For example, "A.B.C" with "A" not a panel ID gives action
        /// A, block B, element C and returns "".
        /// </summary>
        public static string GetPanelOrLogicIDReverse(string fullID, out string actionId, out string blkNm, out string eleNm)
        {
            string panelID = string.Empty;
            actionId = null;
            blkNm = null;
            eleNm = fullID;
            // IndexOf > 0 means a dot at position 0 alone does not trigger splitting.
            if (fullID.IndexOf(".") > 0)
            {
                string[] a = fullID.Split('.');
                if (a.Length == 2)
                {
                    blkNm = a[0];
                    eleNm = a[1];
                }
                else if (a.Length == 3)
                {
                    blkNm = a[1];
                    eleNm = a[2];
                    if (PanelSpecFInfo.isPanelID(a[0]))
                        panelID = a[0];
                    else
                        actionId = a[0];
                }
                else if (a.Length == 4)
                {
                    panelID = a[0];
                    actionId = a[1];
                    blkNm = a[2];
                    eleNm = a[3];
                }
            }
            return panelID;
        }

        /// <summary>
        /// Reads the segments left to right: it skips a first segment of two characters or fewer,
        /// then takes the panel or logic ID, then an action only when IsLogicId accepts that ID,
        /// then the block and the element. Extra segments are ignored. For example, "AB.P1.blk.ele"
        /// with P1 not a logic ID returns P1 with block blk and element ele.
        /// </summary>
        public static string GetPanelOrLogicID(string fullID, out string actionId, out string blkNm, out string eleNm)
        {
            string panelID = fullID;
            actionId = null;
            blkNm = null;
            eleNm = null;
            int index = 0;
            if (panelID.IndexOf(".") > 0)
            {
                string[] a = fullID.Split('.');
                if (a[0].Length <= 2)
                    index++;
                if (a.Length > index)
                {
                    panelID = a[index];
                    index++;
                }
                // For a non-logic ID the next segment goes straight to the block.
                if (PanelSpecFInfo.IsLogicId(panelID))
                {
                    if (a.Length > index)
                    {
                        actionId = a[index];
                        index++;
                    }
                }
                if (a.Length > index)
                {
                    blkNm = a[index];
                    index++;
                }
                if (a.Length > index)
                {
                    eleNm = a[index];
                    index++;
                }
            }
            return panelID;
        }

        public static FileInfo GetPanelFile(Workspace ws, string panelID)
        {
            // GetSrchModuleID may rewrite panelID through ref, and the fallback search below uses
            // the rewritten value.
            FileInfo file = Tools.GetSrchModuleID(ref panelID);
            if (file != null && file.Exists) { return file; }

            // panelID needs at least two characters here, or Substring throws; the first two
            // characters pick the spec folder that is searched.
            string area = panelID.Substring(0, 2);
            DirectoryInfo diSpecFolder = new DirectoryInfo(ws.GetProjSpecFolder(area));
            try
            {
                foreach (var fi in diSpecFolder.EnumerateFiles(panelID + "_*.xlsx", SearchOption.AllDirectories))
                {
                    // Accepts a file only when its first dot starts the extension, so a name such
                    // as X_a.b.xlsx is skipped; the first match in enumeration order wins.
                    if (fi.Name.IndexOf(".") == fi.Name.Length - fi.Extension.Length) { return fi; }
                }
            }catch(DirectoryNotFoundException){ }
            return null;
        }

        public static int Parse(Workspace ws, string projID, List<Action<string, FileInfo, ParseCommon.ParseType>> lstFileParse, ParseCommon.ParseType ptype)
        {
            int count = 0;
            DirectoryInfo dirProjSpec = new DirectoryInfo(ws.GetProjSpecFolder(projID));

            //DCC、DEV、FW等子目录
            foreach (DirectoryInfo diSubProj in dirProjSpec.EnumerateDirectories("*", SearchOption.TopDirectoryOnly))
            {
                // Both patterns are searched recursively from the project spec folder, not from
                // the subfolder. For subfolder DEV they match DEVP01.xlsx and DEVXP01.xlsx; a name
                // that matches both, such as DEVPP1.xlsx, is counted and parsed twice.
                var fileInfos = dirProjSpec.EnumerateFiles(diSubProj.Name + "P*.xlsx", SearchOption.AllDirectories);
                fileInfos = fileInfos.Concat(dirProjSpec.EnumerateFiles(diSubProj.Name + "?P*.xlsx", SearchOption.AllDirectories));
                // Counted for every parse type; the lazy enumeration is walked again by the loop
                // below.
                count += fileInfos.Count();
                if (ptype != ParseCommon.ParseType.CountFile)
                {
                    foreach (FileInfo diFile in fileInfos)
                    {
                        foreach (Action<string, FileInfo, ParseCommon.ParseType> FileParse in lstFileParse) { FileParse(projID, diFile, ptype); }
                    }
                }
            }
            return count;
        }
    }
}
