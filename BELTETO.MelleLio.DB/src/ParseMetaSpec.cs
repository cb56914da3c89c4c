/*
 * Decides, per project, whether either MetaSpec workbook has changed and, only if one has,
 * re-parses both into ws.oEntity.dicMetaInfo and writes the project's metadata JSON. The two
 * candidates are {projID}MetaSpec.xlsm and {projID}MetaSpec_PJ.xlsm in the project spec folder. A
 * CountFile pass hashes each existing file, compares the hash with the FInfo stored in
 * ws.oEntity.dicMetaFInfo, and marks changed files as expired. Any other parse type reads those
 * flags without rehashing, so a CountFile pass must have registered each existing file first, or
 * the dictionary lookup throws KeyNotFoundException. The overloads funnel down to the
 * projID-plus-list overload, as in the other parsers.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BELTETO.MelleLio.DB
{
    public class ParseMetaSpec
    {
        public static int Parse(Workspace ws, ParseCommon.ParseType ptype)
        {
            List<Func<FileInfo, ParseCommon.ParseType, bool>> lstFileParse = new List<Func<FileInfo, ParseCommon.ParseType, bool>>();
            // Default entry point: the workspace's MetaSpec workbook parser is the only delegate.
            lstFileParse.Add(ws.FP_MetaSpecXlsx.Parse);
            return Parse(ws, lstFileParse, ptype);
        }

        public static int Parse(Workspace ws, Func<FileInfo, ParseCommon.ParseType, bool> FileParse, ParseCommon.ParseType ptype)
        {
            List<Func<FileInfo, ParseCommon.ParseType, bool>> lstFileParse = new List<Func<FileInfo, ParseCommon.ParseType, bool>>();
            // A null delegate gives an empty list; an expired project still has its metadata
            // cleared and its JSON written, but it returns 0.
            if (FileParse != null) { lstFileParse.Add(FileParse); }
            return Parse(ws, lstFileParse, ptype);
        }

        public static int Parse(Workspace ws, List<Func<FileInfo, ParseCommon.ParseType, bool>> lstFileParse, ParseCommon.ParseType ptype)
        {
            int count = 0;
            // Totals across projects; a project with no expired file adds 0.
            foreach (string projID in ws.projIDs) { count += ParseMetaSpec.Parse(ws, projID, lstFileParse, ptype); }
            return count;
        }

        public static int Parse(Workspace ws, string projID, Func<FileInfo, ParseCommon.ParseType, bool> FileParse, ParseCommon.ParseType ptype)
        {
            List<Func<FileInfo, ParseCommon.ParseType, bool>> lstFileParse = new List<Func<FileInfo, ParseCommon.ParseType, bool>>();
            if (FileParse != null) { lstFileParse.Add(FileParse); }
            return Parse(ws, projID, lstFileParse, ptype);
        }

        public static int Parse(Workspace ws, string projID, List<Func<FileInfo, ParseCommon.ParseType, bool>> lstFileParse, ParseCommon.ParseType ptype)
        {
            int count = 0;
            DirectoryInfo diProjSpecFolder = new DirectoryInfo(ws.GetProjSpecFolder(projID));
            var fileNonPJ = new FileInfo(Path.Combine(diProjSpecFolder.FullName, $"{projID}MetaSpec.xlsm"));
            List<FileInfo> lstFile = new List<FileInfo>();
            // Set when either file is stale; both existing files are then handled together, not
            // only the changed one.
            bool bExpired = false;

            if (fileNonPJ.Exists)
            {
                lstFile.Add(fileNonPJ);
                FInfo fInfo;
                if (ptype == ParseCommon.ParseType.CountFile)
                {
                    string md5 = Tools.calcMd5(fileNonPJ);
                    // The first time a file name is seen, its FInfo starts with a null md5, so the
                    // comparison below always marks a new file as expired.
                    if (!ws.oEntity.dicMetaFInfo.ContainsKey(fileNonPJ.Name))
                    {
                        fInfo = new FInfo();
                        fInfo.fileNm = fileNonPJ.Name;
                        ws.oEntity.dicMetaFInfo.Add(fileNonPJ.Name, fInfo);
                    }
                    fInfo = ws.oEntity.dicMetaFInfo[fileNonPJ.Name];
                    // A hash that differs from the stored one saves the new hash and sets expired;
                    // nothing in this method sets expired back to false.
                    if (!string.Equals(md5, fInfo.md5))
                    {
                        bExpired = true;
                        fInfo.md5 = md5;
                        fInfo.expired = true;
                    }
                }
                else
                {
                    // A non-counting pass only reads the flag; the indexer throws if no earlier
                    // CountFile pass added this file name.
                    fInfo = ws.oEntity.dicMetaFInfo[fileNonPJ.Name];
                    if (fInfo.expired)
                        bExpired = true;
                }
            }

            var fileProj = new FileInfo(Path.Combine(diProjSpecFolder.FullName, $"{projID}MetaSpec_PJ.xlsm"));
            if (fileProj.Exists)
            {
                lstFile.Add(fileProj);
                // Same logic as for the plain workbook, with its own FInfo entry because the file
                // name differs.
                FInfo fInfo;
                if (ptype == ParseCommon.ParseType.CountFile)
                {
                    string md5 = Tools.calcMd5(fileProj);
                    if (!ws.oEntity.dicMetaFInfo.ContainsKey(fileProj.Name))
                    {
                        fInfo = new FInfo();
                        fInfo.fileNm = fileProj.Name;
                        ws.oEntity.dicMetaFInfo.Add(fileProj.Name, fInfo);
                    }
                    fInfo = ws.oEntity.dicMetaFInfo[fileProj.Name];
                    if (!string.Equals(md5, fInfo.md5))
                    {
                        bExpired = true;
                        fInfo.md5 = md5;
                        fInfo.expired = true;
                    }
                }
                else
                {
                    fInfo = ws.oEntity.dicMetaFInfo[fileProj.Name];
                    if (fInfo.expired)
                        bExpired = true;
                }
            }

            if (bExpired)
            {
                if (ptype == ParseCommon.ParseType.CountFile)
                {
                    // A counting pass stops here and returns the number of existing files; for
                    // example, if both exist and only the _PJ file changed, it returns 2.
                    return lstFile.Count();
                }
                if (!ws.oEntity.dicMetaInfo.ContainsKey(projID))
                {
                    // The project's sorted dictionary is created the first time the project is
                    // parsed.
                    var dic = new SortedDictionary<string, MetaSpecInfo>();
                    ws.oEntity.dicMetaInfo.Add(projID, dic);
                }
                var metaDic = ws.oEntity.dicMetaInfo[projID];
                // Emptied before the delegates run, so no entries from an earlier parse remain.
                metaDic.Clear();
                foreach (FileInfo diFile in lstFile)
                {
                    foreach (Func<FileInfo, ParseCommon.ParseType, bool> FileParse in lstFileParse)
                    {
                        // Each delegate runs once per file, and only true results are counted; for
                        // example, 2 files, 1 delegate and one failure gives 1.
                        bool success = FileParse(diFile, ptype);
                        if (success)
                            count++;
                    }
                }
                // Written after all files have been tried, whether or not any delegate succeeded.
                ws.WriteEntity_Meta_JSON(projID);
                return count;
            }
            else
            {
                // Nothing is stale, so nothing is parsed and no JSON is written.
                return 0;
            }
        }
    }
}
