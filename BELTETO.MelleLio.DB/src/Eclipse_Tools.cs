/*
 * Rewrites an Eclipse setup so it points at a moved development folder. The constructor normalizes
 * the old and new root paths, builds four parallel text variants of each, and derives each root's
 * eclipse subfolder. CopyEclipseFolderTo copies the old eclipse tree to the new one and can leave
 * out project bin folders under the workspace. Eclipse_Workspace_Chg_Src_Fld then rewrites the old
 * root into the new one inside the workspace's settings files. fromDirLst and toDirLst are
 * index-aligned, so entry i of one is replaced by entry i of the other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace BELTETO.MelleLio.DB
{
    /// <summary>
    /// Eclipseデータフォルダを利用して、開発フォルダを変更ます。
    /// </summary>
    public class Eclipse_Tools
    {
        /// <summary>
        /// Old and new development roots, normalized to backslashes with one trailing backslash;
        /// for example, "C:/dev/a" becomes "C:\dev\a\".
        /// </summary>
        public string fromDir;
        public string toDir;

        public string fromEclipseDir;
        public string toEclipseDir;

        /// <summary>
        /// The same root written four ways, filled in the same order for old and new, because
        /// Chg_Src_Fld pairs the entries by position.
        /// </summary>
        protected List<string> fromDirLst;
        protected List<string> toDirLst;

        /// <summary>
        /// Eclipseデータフォルダを作成する。開発フォルダの開発パスを変更の場合
        /// </summary>
        /// <param name="fromDir"></param>
        /// <param name="toDir"></param>
        public Eclipse_Tools(string fromDir, string toDir)
        {
            this.fromDir = fromDir.Replace("/", "\\");
            this.toDir = toDir.Replace("/", "\\");
            if (!this.fromDir.EndsWith("\\"))
            {
                this.fromDir += "\\";
            }
            if (!this.toDir.EndsWith("\\"))
            {
                this.toDir += "\\";
            }

            fromDirLst = new List<string>();
            toDirLst = new List<string>();

            fromDirLst.Add(this.fromDir);
            toDirLst.Add(this.toDir);

            // From here the parameters are reused for the derived forms, while the fields keep the
            // backslash form. For "C:\dev\a\" the list then gets "C:/dev/a/", then "C:\/dev\/a\/",
            // then "C\:/dev/a/".
            fromDir = this.fromDir.Replace("\\", "/");
            toDir = this.toDir.Replace("\\", "/");
            fromDirLst.Add(fromDir);
            toDirLst.Add(toDir);

            var fromDir9 = fromDir.Replace("/", "\\/");
            var toDir9 = toDir.Replace("/", "\\/");
            fromDirLst.Add(fromDir9);
            toDirLst.Add(toDir9);


            // The colon escape is applied to the forward-slash form, not to the escaped-slash
            // form.
            fromDir = fromDir.Replace(":", "\\:");
            toDir = toDir.Replace(":", "\\:");
            fromDirLst.Add(fromDir);
            toDirLst.Add(toDir);

            // For example "C:\dev\a\eclipse"; these are the source and destination used by
            // CopyEclipseFolderTo(bool).
            fromEclipseDir = Path.Combine(this.fromDir, "eclipse");
            toEclipseDir = Path.Combine(this.toDir, "eclipse");
        }

        /// <summary>
        /// ワークスペースフォルダーを削除するチェック
        /// </summary>
        /// <param name="workspaceDi"></param>
        /// <param name="di"></param>
        /// <returns></returns>
        public bool CanRemoveDir(DirectoryInfo workspaceDi, DirectoryInfo di)
        {
            // True only for a folder named bin (in any case) whose grandparent is the workspace,
            // that is workspace\<project>\bin. A deeper one such as workspace\p\sub\bin is kept.
            // FullName is compared as an exact string.
            if (string.Equals(di.Name, "bin", StringComparison.OrdinalIgnoreCase)
                && di.Parent != null && di.Parent.Parent != null
                && di.Parent.Parent.FullName == workspaceDi.FullName)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Eclipse ワークスペースフォルダーをコピーます。
        /// 自動生成されたフォルダを削除の利用が可能。
        /// </summary>
        /// <param name="cleanFlg">自動生成されたフォルダを削除</param>
        public void CopyEclipseFolderTo(bool cleanFlg)
        {
            CopyEclipseFolderTo(new DirectoryInfo(fromEclipseDir), new DirectoryInfo(toEclipseDir), cleanFlg);
        }
        /// <summary>
        ///  Eclispseフォルダーをコピーます。
        /// </summary>
        /// <param name="eclipseDi"></param>
        /// <param name="toEclipseDi"></param>
        /// <param name="cleanFlg"></param>
        public void CopyEclipseFolderTo(DirectoryInfo eclipseDi, DirectoryInfo toEclipseDi, bool cleanFlg)
        {
            // The workspace is taken on the destination side because CanRemoveDir is later called
            // with destination paths.
            DirectoryInfo workspaceDi = new DirectoryInfo(Path.Combine(toEclipseDi.FullName, "workspace"));

            CopyEclipseFolderTo(workspaceDi, eclipseDi, toEclipseDi, cleanFlg);
        }

        /// <summary>
        ///  Eclispseフォルダーをコピーます。
        /// </summary>
        /// <param name="workspaceDi"></param>
        /// <param name="fromDi"></param>
        /// <param name="toDi"></param>
        /// <param name="cleanFlg"></param>
        protected void CopyEclipseFolderTo(DirectoryInfo workspaceDi, DirectoryInfo fromDi, DirectoryInfo toDi, bool cleanFlg)
        {
            // Files are copied with overwrite, and files already in the destination that the
            // source lacks stay as they are.
            if (!toDi.Exists) toDi.Create();

            var fromDirPath = fromDi.FullName;
            var toDirPath = toDi.FullName;

            foreach (var fromFilePath in Directory.GetFiles(fromDirPath))
            {
                var toFilePath = Path.Combine(toDirPath, Path.GetFileName(fromFilePath));
                File.Copy(fromFilePath, toFilePath, true);
            }

            foreach (var di1In in Directory.GetDirectories(fromDirPath))
            {
                var di1In_fromDi = new DirectoryInfo(di1In);
                var di1In_toDi = new DirectoryInfo(Path.Combine(toDirPath, Path.GetFileName(di1In)));

                // A skipped bin folder is neither created nor descended into, so its whole subtree
                // is left out of the copy.
                if (cleanFlg && CanRemoveDir(workspaceDi, di1In_toDi)) continue;

                CopyEclipseFolderTo(workspaceDi, di1In_fromDi, di1In_toDi, cleanFlg);
            }
        }

        /// <summary>
        /// Eclipseワークスペース内の設定ファイルのソースフォルダを変更します。
        /// </summary>
        /// <param name="workspaceDir"></param>
        public void Eclipse_Workspace_Chg_Src_Fld(string workspaceDir)
        {
            // Only files matching these patterns are rewritten, searched through every subfolder
            // of the workspace.
            var fltLst = new List<string>();
            fltLst.Add("*.project");
            fltLst.Add("*.prefs");
            fltLst.Add("*.launch");
            fltLst.Add("*.xmi");
            fltLst.Add("*.xml");

            foreach (var fltIn in fltLst)
            {
                var fileEnu = Directory.EnumerateFiles(workspaceDir, fltIn, SearchOption.AllDirectories);

                var encoding = new UTF8Encoding(false);
                foreach (var filePath in fileEnu)
                {
                    Chg_Src_Fld(filePath, encoding, false);
                }
            }
        }

        /// <summary>
        /// ファイルに含まれる変更前のソースフォルダを、変更後のソースフォルダに変更。
        /// </summary>
        /// <param name="path"></param>
        /// <param name="encoding"></param>
        /// <param name="xmlEncodeFlg"></param>
        public void Chg_Src_Fld(string path, Encoding encoding, bool xmlEncodeFlg)
        {
            string buf = File.ReadAllText(path, encoding);

            bool isWrite = false;

            // Variants are tried in list order, and each one the check finds has all its
            // occurrences replaced, ignoring case.
            for (int i = 0; i < fromDirLst.Count; i++)
            {
                if (buf.IndexOf(fromDirLst[i], StringComparison.OrdinalIgnoreCase) > 0)
                {
                    isWrite = true;

                    // Regex.Escape makes the old path match literally, and doubling "$" keeps the
                    // new path from being read as a substitution reference.
                    buf = Regex.Replace(buf, Regex.Escape(fromDirLst[i]), toDirLst[i].Replace("$", "$$"), RegexOptions.IgnoreCase);

                    Log.WriteLine("[Path Replacement. (IgnoreCase) " + fromDirLst[i] + "⇒" + toDirLst[i] + "\n\u3000" + path, Log.MessageType_INFO);
                }
            }
            // The file is written only when a replacement took place, so files without the old
            // root are not rewritten.
            if (isWrite)
            {
                File.WriteAllText(path, buf, encoding);
            }
        }
    }

}
