/*
 * Walks every project's DB folder. For each visible sub-project it records the state of its make
 * folder, then runs a list of file parsers on it and sums the counts they return. The overloads
 * narrow step by step: the full parser set, a single parser, all project IDs, then one project ID.
 * Each parser receives the project ID, the sub-project folder name and the parse type.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BELTETO.MelleLio.DB
{
    /// <summary>
    /// 7.0.2より前のプロジェクト：各サブプロジェクトのmakeフォルダのスクリプトを解析する。
    /// </summary>
    public class ParseMCWsDir
    {
        /// <summary>
        /// 解析区分。件数確認ではフォルダ情報を記録し、各ファイルは有無だけを数える。
        /// </summary>
        public enum ParseType
        {
            CountFolder,
            ParseTableInfo,
            /// <summary>
            /// These names share a value with CountFolder, and Analysis shares one with
            /// ParseTableInfo, so at run time they cannot be told apart. A check for ParseTableInfo
            /// is therefore also true for Analysis.
            /// </summary>
            CheckModule = CountFolder,
            Quickly = CountFolder,
            Changed = CountFolder,
            Parse_SkipWhenParsed = CountFolder,
            Analysis = ParseTableInfo,
        }

        /// <summary>
        /// コメント（テーブル・列の登録）を先に、その後キー・制約・トリガー・履歴のスクリプトを解析する。
        /// </summary>
        public static int Parse(Workspace ws, ParseType ptype)
        {
            return Parse(ws, new List<Func<string, string, ParseType, int>>() {
                ws.FP_Comment.Parse, ws.FP_TAB_KEY.Parse, ws.FP_Constraint.Parse, ws.FP_TR_K_L.Parse, ws.FP_ExctrlTrigg.Parse,
                ws.FP_HistoryTab.Parse, ws.FP_HistoryTrigg.Parse, ws.FP_ExecOtherSql.Parse, ws.FP_HistoryTriggEnable.Parse }, ptype);
        }

        public static int Parse(Workspace ws, Func<string, string, ParseType, int> FileParse, ParseType ptype)
        {
            List<Func<string, string, ParseType, int>> lstFileParse = new List<Func<string, string, ParseType, int>>();
            // A null parser gives an empty list, so folders are still walked and their folder info
            // recorded, and 0 is returned.
            if (FileParse != null) { lstFileParse.Add(FileParse); }
            return Parse(ws, lstFileParse, ptype);
        }

        public static int Parse(Workspace ws, List<Func<string, string, ParseType, int>> lstFileParse, ParseType ptype)
        {
            int count = 0;
            foreach (string projID in ws.projIDs) { count += Parse(ws, projID, lstFileParse, ptype); }
            return count;
        }

        public static int Parse(Workspace ws, string projID, List<Func<string, string, ParseType, int>> lstFileParse, ParseType ptype)
        {
            int count = 0;
            DirectoryInfo diDBProj = new DirectoryInfo(ws.GetProjDBFolder(projID));
            foreach (DirectoryInfo diSubProj in diDBProj.EnumerateDirectories("*", SearchOption.TopDirectoryOnly))
            {
                if ((diSubProj.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden) { continue; }
                // A null lstModifiedSubProj means every sub-project is processed; otherwise only
                // the listed folder names are.
                if (ws.oEntity.lstModifiedSubProj != null && !ws.oEntity.lstModifiedSubProj.Contains(diSubProj.Name)) { continue; }

                // makeフォルダの最終更新日時とファイルサイズ構成で変更を判定する
                SubProjDBFolderInfo subProjDBFolderInfo = new SubProjDBFolderInfo() { subProj = diSubProj.Name };
                DirectoryInfo diMake = new DirectoryInfo(Path.Combine(diSubProj.FullName, "make"));
                // Without a make folder the entry is still added, keeping its default time and
                // hash.
                if (diMake.Exists)
                {
                    subProjDBFolderInfo.lastWriteTime = Tools.GetLastWriteTime(diMake, diMake.LastWriteTime);
                    subProjDBFolderInfo.sumMs = (ulong)Tools.calcMd5_Size(diMake, out _).GetHashCode();
                }
                ws.oEntity.lstSubProjDBFolderInfo.Add(subProjDBFolderInfo);

                foreach (Func<string, string, ParseType, int> act in lstFileParse) { count += act(projID, diSubProj.Name, ptype); }
                // parseTime is set only after all parsers for this sub-project have run.
                if (ptype == ParseType.ParseTableInfo)
                    subProjDBFolderInfo.parseTime = DateTime.Now;
            }
            return count;
        }
    }
}
