/*
 * Runs the svn command line to list a repository's history filtered by a search string, count how
 * often each path changes within that list, and export changed files as of their revisions.
 * RunSvnLog builds SvnLogEntry objects with their SvnLogPath lists, and SetRngUpdCnt writes counts
 * into those same path objects. GetLstTtl and GetLstStr give a matching eight-column CSV header
 * and row, and RunSvnExport takes path objects back. Every svn call goes through RunSvn, which
 * throws on a non-zero exit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace MC7_DB_ASST
{
    /// <summary>
    /// SVNログの1リビジョン
    /// </summary>
    public class SvnLogEntry
    {
        public string Revision { get; set; }
        public string Author { get; set; }
        public DateTime Date { get; set; }
        public string Message { get; set; }
        //変更パス
        public List<SvnLogPath> lstPath { get; set; } = new List<SvnLogPath>();
    }

    /// <summary>
    /// SVNログの変更パス1件
    /// </summary>
    public class SvnLogPath
    {
        //変更したリビジョン（エクスポート時に使う）
        public string Revision { get; set; }
        //A:追加 M:変更 D:削除 R:置換
        public string Action { get; set; }
        //file / dir
        public string Kind { get; set; }
        //リポジトリルートからのパス（/trunk/a.txt）
        public string Path { get; set; }
        //取得範囲内の更新回数
        public int RngUpdCnt { get; set; }
    }

    /// <summary>
    /// svn コマンドでログ取得・エクスポートを行う
    /// </summary>
    public class SvnTools
    {
        //SVN保存場所（URL）
        public string Url { get; set; }
        //svn コマンドの格納フォルダ（空なら PATH から探す）
        public string Folder { get; set; }

        /// <summary>
        /// Repository root URL, fetched on the first RunSvnExport and reused after that; log paths
        /// are relative to it, so export URLs are built on it.
        /// </summary>
        private string reposRoot;

        public SvnTools()
        {
        }

        public SvnTools(string url)
        {
            Url = url;
        }

        //-----------------------------------------------------
        //ログ取得：メッセージかパスに検索文字列を含むリビジョンを古い順に返す
        //-----------------------------------------------------
        public List<SvnLogEntry> RunSvnLog(string searchString)
        {
            // -r 1:HEAD lists revisions oldest first and -v adds the changed paths; the whole
            // history is fetched and the search is applied in memory below.
            XDocument xml = XDocument.Parse(RunSvn("log", "--xml", "-v", "-r", "1:HEAD", Url));
            List<SvnLogEntry> lstLog = new List<SvnLogEntry>();
            foreach (XElement e in xml.Root.Elements("logentry"))
            {
                SvnLogEntry log = new SvnLogEntry();
                log.Revision = (string)e.Attribute("revision");
                // A missing element casts to null and ?? turns it into an empty string, so the
                // IndexOf in the filter never sees a null Message.
                log.Author = (string)e.Element("author") ?? string.Empty;
                // A missing date becomes DateTime.MinValue; DateTime.Parse turns a UTC stamp
                // ending in Z into local time.
                log.Date = e.Element("date") == null ? DateTime.MinValue : DateTime.Parse((string)e.Element("date"));
                log.Message = (string)e.Element("msg") ?? string.Empty;
                foreach (XElement p in e.Descendants("path"))
                {
                    log.lstPath.Add(new SvnLogPath { Revision = log.Revision, Action = (string)p.Attribute("action"), Kind = (string)p.Attribute("kind"), Path = p.Value });
                }
                // Keeps the entry when the search is null or empty, or when its message or any
                // changed path contains the search ignoring case; for example, "tbl" matches a
                // message "Add TBL_A".
                if (string.IsNullOrEmpty(searchString)
                    || log.Message.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0
                    || log.lstPath.Any(p => p.Path.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    lstLog.Add(log);
                }
            }
            return lstLog;
        }

        //-----------------------------------------------------
        //取得範囲内で同じパスが更新された回数を設定する
        //-----------------------------------------------------
        public void SetRngUpdCnt(List<SvnLogEntry> lstLog)
        {
            // Counts over exactly the entries passed in, so a filtered list gives counts within
            // that filter: a path changed in revisions 3, 7 and 9 of the list gets RngUpdCnt 3 on
            // each of its three path objects.
            List<SvnLogPath> lstAll = lstLog.SelectMany(l => l.lstPath).ToList();
            Dictionary<string, int> dictCnt = lstAll.GroupBy(p => p.Path).ToDictionary(g => g.Key, g => g.Count());
            foreach (SvnLogPath p in lstAll)
            {
                p.RngUpdCnt = dictCnt[p.Path];
            }
        }

        //-----------------------------------------------------
        //変更パスのファイルを、そのリビジョンの内容で出力フォルダへエクスポートする
        //overwriteFlg=false のとき既存ファイルは上書きしない
        //-----------------------------------------------------
        public void RunSvnExport(List<SvnLogPath> lstPath, DirectoryInfo di, bool overwriteFlg)
        {
            if (reposRoot == null)
            {
                reposRoot = RunSvn("info", "--show-item", "repos-root-url", Url).Trim();
            }
            foreach (SvnLogPath p in lstPath)
            {
                //削除されたパスはそのリビジョンに存在しない
                if (p.Action == "D") continue;
                // Maps the repository path under the output folder: /trunk/a.txt with C:\out gives
                // C:\out\trunk\a.txt. Without TrimStart, Path.Combine would treat the rooted
                // second part as absolute and drop the folder.
                string fn = System.IO.Path.Combine(di.FullName, p.Path.TrimStart('/').Replace('/', System.IO.Path.DirectorySeparatorChar));
                if (p.Kind == "dir")
                {
                    Directory.CreateDirectory(fn);
                    continue;
                }
                // With overwriteFlg false, the first file written for a path stays. With true, and
                // paths given in RunSvnLog's oldest-first order, the newest revision's content is
                // what remains.
                if (!overwriteFlg && File.Exists(fn)) continue;
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(fn));
                // The @revision peg fixes which revision's content is fetched, and --force lets
                // svn write over a file already there.
                RunSvn("export", "--force", "-q", reposRoot + p.Path + "@" + p.Revision, fn);
            }
        }

        /// <summary>
        /// CSVタイトル行
        /// </summary>
        public static List<string> GetLstTtl()
        {
            return new List<string> { "検索文字列", "リビジョン", "作成者", "日付", "アクション", "パス", "範囲内更新回数", "メッセージ" };
        }

        /// <summary>
        /// CSVデータ行（変更パス1件）
        /// </summary>
        public static List<string> GetLstStr(string searchString, SvnLogEntry log, SvnLogPath p)
        {
            return new List<string> { searchString ?? string.Empty, log.Revision, log.Author, log.Date.ToString("yyyy/MM/dd HH:mm:ss"), p.Action, p.Path, p.RngUpdCnt.ToString(), log.Message };
        }

        //svn コマンドを実行し標準出力を返す。失敗時は標準エラーを例外にする
        private string RunSvn(params string[] args)
        {
            ProcessStartInfo psi = new ProcessStartInfo(string.IsNullOrEmpty(Folder) ? "svn" : System.IO.Path.Combine(Folder, "svn"));
            // Every argument is wrapped in double quotes with inner quotes backslash-escaped, so a
            // path with spaces stays one argument. --non-interactive makes svn fail instead of
            // waiting for a prompt nobody can answer.
            psi.Arguments = "--non-interactive " + string.Join(" ", args.Select(a => "\"" + a.Replace("\"", "\\\"") + "\""));
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.StandardOutputEncoding = Encoding.UTF8;
            psi.StandardErrorEncoding = Encoding.UTF8;
            using (Process proc = Process.Start(psi))
            {
                // Standard error is drained asynchronously while standard output is read to the
                // end, so a full error pipe cannot block svn while this thread waits on output.
                var err = proc.StandardError.ReadToEndAsync();
                string output = proc.StandardOutput.ReadToEnd();
                proc.WaitForExit();
                if (proc.ExitCode != 0)
                {
                    throw new Exception("svn " + args[0] + ": " + err.Result.Trim());
                }
                return output;
            }
        }
    }
}
