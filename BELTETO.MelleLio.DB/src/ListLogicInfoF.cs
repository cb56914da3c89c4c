/*
 * Holds the list logic entries read from one definition file, with the file's name and md5. Static
 * helpers strip the prefix from a full list logic id, find the entries that match an id in one
 * file, and locate a definition file on disk under its sub project's list logic folder.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using System.IO;
using BELTETO.MelleLio.DB.ParseEngine;

namespace BELTETO.MelleLio.DB
{
    public class ListLogicInfoF
    {
        public string md5 { get; set; }
        public string fileNm { get; set; }
        public List<ListLogicInfo> lstLLInfo { get; set; }

        /// <summary>
        /// Drops at most two leading dot-separated segments: "AB.L001" and "AB.pkg.L001" both give
        /// "L001", and "AB.x.y.z" gives "y.z". A string without a dot, or starting with one, is
        /// returned unchanged.
        /// </summary>
        public static string GetListLogicID(string fullListLogicID)
        {
            string ret = fullListLogicID;
            if (ret.IndexOf(".") > 0)
            {
                ret = ret.Substring(ret.IndexOf(".") + 1);
                if (ret.IndexOf(".") > 0) ret = ret.Substring(ret.IndexOf(".") + 1);
            }
            return ret;
        }
        /// <summary>
        /// Returns the first entry from Matchs, or null when nothing matches.
        /// </summary>
        public static ListLogicInfo Match(ListLogicInfoF lLogicF,string listLogicId, string fullListLogicID)
        {
            List<ListLogicInfo> lInfos=Matchs(lLogicF, listLogicId, fullListLogicID);
            if (lInfos.Count > 0) return lInfos[0];
            return null;
        }
        public static List<ListLogicInfo> Matchs(ListLogicInfoF lLogicF, string listLogicId, string fullListLogicID)
        {
            List<ListLogicInfo> lInfos = new List<ListLogicInfo>();
            string subProjIdBymatch=null;
            // When the full id has a dot after its first character, its first two characters act
            // as a sub project prefix that the file name must start with (ignoring case);
            // otherwise the file yields nothing. Without such a dot, every file is searched. An
            // entry matches when its id or nm equals listLogicId, or its srcCls equals
            // fullListLogicID, ignoring case.
            if (fullListLogicID.IndexOf(".") > 0) subProjIdBymatch=fullListLogicID.Substring(0, 2);
            if (subProjIdBymatch==null || lLogicF.fileNm.StartsWith(subProjIdBymatch,StringComparison.OrdinalIgnoreCase))
            {
                foreach (ListLogicInfo l in lLogicF.lstLLInfo)
                {
                    if (string.Equals(l.id, listLogicId, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(l.srcCls, fullListLogicID, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(l.nm, listLogicId, StringComparison.OrdinalIgnoreCase))
                    {
                        lInfos.Add(l);
                    }
                }
            }
            return lInfos;
        }
        /// <summary>
        /// The first two characters of fileNm pick the sub project folder. That folder is searched
        /// recursively for files matching fileNm, and the first hit is returned, or null if there
        /// is none.
        /// </summary>
        public static FileInfo GetListLogicFile(Workspace ws, string fileNm)
        {
            string subProjId = fileNm.Substring(0, 2);
            string pFolder = ws.GetProjListLogicFolder(subProjId);
            DirectoryInfo di = new DirectoryInfo(pFolder);
            var fileList = di.EnumerateFiles(fileNm, SearchOption.AllDirectories);
            if (fileList.Count() > 0)
            {
                return fileList.First();
            }
            return null;
        }
    }
}
