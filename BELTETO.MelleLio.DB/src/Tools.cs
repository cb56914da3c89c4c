/*
 * Static helpers shared across the DB library. They match values for searches, compute MD5 digests
 * of files, strings and folder trees, save and load JSON, locate the work folder and search files,
 * and read folder times and Excel worksheets. The digests come out as lowercase hex through toHex.
 * Folder digests are built from a sorted listing, so they depend only on relative paths and on
 * content or size.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Excel = Microsoft.Office.Interop.Excel;

namespace BELTETO.MelleLio.DB
{
    /// <summary>
    /// 共通ツール（検索値比較、MD5、JSON保存・読込、作業フォルダ）
    /// </summary>
    public static class Tools
    {
        /// <summary>
        /// 検索値比較。srchPartFlg=false：vals1のいずれかと完全一致（大文字小文字無視）、
        /// srchPartFlg=true：vals2のいずれかに部分一致。caseFlg=trueの場合は大文字小文字を区別する。
        /// </summary>
        public static bool compareVal(bool srchPartFlg, string srch, string[] vals1, string[] vals2 = null, bool caseFlg = false)
        {
            // A null search value never matches, and null entries in the chosen array are skipped.
            if (srch == null) return false;
            StringComparison cmp = caseFlg ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            // Only one of the arrays is consulted. With srchPartFlg false, "abc" matches a vals1
            // entry "ABC"; with it true, "b" matches a vals2 entry "abc".
            string[] vals = srchPartFlg ? vals2 : vals1;
            if (vals == null) return false;
            foreach (string v in vals)
            {
                if (v == null) continue;
                if (srchPartFlg ? v.IndexOf(srch, cmp) >= 0 : string.Equals(v, srch, cmp)) return true;
            }
            return false;
        }

        private static string toHex(byte[] hash)
        {
            // BitConverter writes "A1-B2-..."; dropping the dashes and lowering the case gives the
            // 32-character form.
            return BitConverter.ToString(hash).Replace("-", "").ToLower();
        }

        private static string md5(byte[] data)
        {
            using (MD5 m = MD5.Create()) { return toHex(m.ComputeHash(data)); }
        }

        /// <summary>
        /// ファイル内容のMD5。ファイルが無い場合は空文字。
        /// </summary>
        public static string calcMd5(FileInfo fi)
        {
            if (!fi.Exists) return string.Empty;
            // Opening with FileShare.ReadWrite lets a file that is still open for writing
            // elsewhere be hashed.
            using (MD5 m = MD5.Create())
            using (FileStream fs = new FileStream(fi.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return toHex(m.ComputeHash(fs));
            }
        }

        /// <summary>
        /// 文字列を指定エンコードでファイルに書いた場合と同じMD5。
        /// </summary>
        public static string calcMd5(ref string text, Encoding enc)
        {
            // text is passed by ref but never changed, and null hashes as the empty string.
            return md5(enc.GetBytes(text ?? string.Empty));
        }

        /// <summary>
        /// フォルダ配下の全ファイル（相対パスと内容）のMD5。フォルダが無い場合は空文字。
        /// </summary>
        public static string calcMd5(DirectoryInfo di)
        {
            return calcDirMd5(di, fi => calcMd5(fi), out _);
        }

        /// <summary>
        /// フォルダ配下の全ファイル（相対パスとサイズ）のMD5。tmには合計バイト数を返す。
        /// </summary>
        public static string calcMd5_Size(DirectoryInfo di, out string tm)
        {
            return calcDirMd5(di, fi => fi.Length.ToString(), out tm);
        }

        /// <summary>
        /// ファイルのサイズ。ファイルが無い場合は空文字。
        /// </summary>
        public static string calcMd5_Size(FileInfo fi)
        {
            return fi.Exists ? fi.Length.ToString() : string.Empty;
        }

        private static string calcDirMd5(DirectoryInfo di, Func<FileInfo, string> val, out string totalBytes)
        {
            totalBytes = "0";
            if (!di.Exists) return string.Empty;
            long total = 0;
            StringBuilder sb = new StringBuilder();
            // Sorting full paths while ignoring case fixes the order, so the same tree always
            // gives the same digest whatever order the file system lists it in.
            foreach (FileInfo fi in di.EnumerateFiles("*", SearchOption.AllDirectories).OrderBy(f => f.FullName, StringComparer.OrdinalIgnoreCase))
            {
                total += fi.Length;
                // Each line is the path relative to di plus the value, such as "\sub\a.sql:120"
                // when the value is the size. Renaming or moving a file therefore also changes the
                // digest.
                sb.Append(fi.FullName.Substring(di.FullName.Length)).Append(':').Append(val(fi)).Append('\n');
            }
            totalBytes = total.ToString();
            return md5(Encoding.UTF8.GetBytes(sb.ToString()));
        }

        /// <summary>
        /// 他のプロセスにロックされず読めるか
        /// </summary>
        public static bool canRead(FileInfo fi)
        {
            try
            {
                // FileShare.Read makes the open fail while another process holds the file for
                // writing. Only IOException is caught, so errors such as denied access still
                // throw.
                using (fi.Open(FileMode.Open, FileAccess.Read, FileShare.Read)) { return true; }
            }
            catch (IOException)
            {
                return false;
            }
        }

        public static void SaveJson(string path, object obj, NullValueHandling nullValueHandling = NullValueHandling.Ignore)
        {
            var serializer = JsonSerializer.Create(new JsonSerializerSettings()
            {
                Formatting = Formatting.Indented,
                NullValueHandling = nullValueHandling,
            });
            // Overwrites the file as UTF-8 without a byte order mark. With the default setting,
            // null members are left out.
            using (var sw = new StreamWriter(path, false, new UTF8Encoding(false)))
            {
                serializer.Serialize(sw, obj);
            }
        }

        public static dynamic LoadJson(string path, Type type)
        {
            using (var sr = new StreamReader(path, Encoding.UTF8))
            {
                return new JsonSerializer().Deserialize(sr, type);
            }
        }

        /// <summary>
        /// 作業フォルダ。相対パスはツールのフォルダから、空の場合はツールのフォルダ下のwork。無ければ作成する。
        /// </summary>
        public static DirectoryInfo GetWorkFolderInfo(string folder)
        {
            // Path.Combine returns a rooted folder unchanged, so only relative names are based on
            // the tool folder; for example, "out" becomes <tool folder>\out.
            string path = string.IsNullOrEmpty(folder) ? "work" : folder;
            DirectoryInfo di = new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path));
            if (!di.Exists) di.Create();
            return di;
        }

        /// <summary>
        /// 検索キーが既存ファイルのパスなら、そのファイルを返し、キーをモジュールID（ファイル名の最初の「_」まで）に直す。
        /// ファイルでなければnull。
        /// </summary>
        public static FileInfo GetSrchModuleID(ref string moduleId)
        {
            if (string.IsNullOrEmpty(moduleId)) return null;
            string path = moduleId.Trim().Trim('"');
            // Relative or malformed input is not taken as a path and leaves moduleId unchanged.
            if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || !Path.IsPathRooted(path)) return null;
            FileInfo fi = new FileInfo(path);
            if (!fi.Exists) return null;
            string id = Path.GetFileNameWithoutExtension(fi.Name);
            // The check IndexOf > 0 keeps a name that starts with "_" whole. "C:\x\ABC_01.xlsx"
            // gives the moduleId "ABC".
            if (id.IndexOf("_") > 0) id = id.Substring(0, id.IndexOf("_"));
            moduleId = id;
            return fi;
        }

        /// <summary>
        /// フォルダ配下で最も新しい更新日時（dtより古ければdt）
        /// </summary>
        public static DateTime GetLastWriteTime(DirectoryInfo di, DateTime dt)
        {
            if (di.LastWriteTime > dt) dt = di.LastWriteTime;
            // Every file and subfolder at any depth is checked, not just the direct children.
            foreach (FileSystemInfo fsi in di.EnumerateFileSystemInfos("*", SearchOption.AllDirectories))
            {
                if (fsi.LastWriteTime > dt) dt = fsi.LastWriteTime;
            }
            return dt;
        }

        /// <summary>
        /// index番目（0始まり）のシート
        /// </summary>
        public static Excel.Worksheet GetWorkSheet(Excel.Workbook xlBook, int index)
        {
            // The Worksheets collection is 1-based, hence the +1: index 0 gives the first sheet.
            return (Excel.Worksheet)xlBook.Worksheets[index + 1];
        }
    }
}
