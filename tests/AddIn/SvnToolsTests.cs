using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace MC7_DB_ASST.Tests.AddIn
{
    // SVN: svnadmin で作った file:// リポジトリに対するログ検索とエクスポート
    public class SvnToolsTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "svn_" + Guid.NewGuid().ToString("N"));
        private readonly string url;

        public SvnToolsTests()
        {
            // r1: ABC-1 で a.txt, b.txt 追加 / r2: a.txt 変更 / r3: ABC-2 で a.txt 変更, b.txt 削除
            string wc = Path.Combine(dir, "wc");
            Directory.CreateDirectory(dir);
            Run(dir, "svnadmin", "create", "repo");
            url = new Uri(Path.Combine(dir, "repo")).AbsoluteUri;
            // All later commits are made from this working copy. trunk is an ordinary folder added
            // in the first commit, not something svnadmin creates.
            Run(dir, "svn", "checkout", "-q", url, wc);
            Directory.CreateDirectory(Path.Combine(wc, "trunk"));
            File.WriteAllText(Path.Combine(wc, "trunk", "a.txt"), "v1");
            File.WriteAllText(Path.Combine(wc, "trunk", "b.txt"), "b");
            Run(wc, "svn", "add", "-q", "trunk");
            Run(wc, "svn", "commit", "-q", "-m", "ABC-1 first");
            File.WriteAllText(Path.Combine(wc, "trunk", "a.txt"), "v2");
            // This message contains neither "ABC" nor "abc", so r2 is the revision the ABC search
            // must leave out.
            Run(wc, "svn", "commit", "-q", "-m", "other fix");
            File.WriteAllText(Path.Combine(wc, "trunk", "a.txt"), "v3");
            Run(wc, "svn", "rm", "-q", "trunk/b.txt");
            // The lowercase "abc-2" is still found by the ABC search in the tests, so message
            // matching ignores case.
            Run(wc, "svn", "commit", "-q", "-m", "abc-2 again");
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private static void Run(string cwd, string exe, params string[] args)
        {
            // Each argument is wrapped in double quotes so that paths containing spaces stay one
            // argument.
            ProcessStartInfo psi = new ProcessStartInfo(exe, string.Join(" ", args.Select(a => "\"" + a + "\""))) { WorkingDirectory = cwd, UseShellExecute = false };
            using (Process p = Process.Start(psi))
            {
                p.WaitForExit();
                // Any non-zero exit code fails at once, so a broken setup step stops the test
                // instead of leaving a half-built repository.
                Assert.Equal(0, p.ExitCode);
            }
        }

        [Fact]
        public void LogExport_FindsMatchingRevisionsAndExportsTheirFiles()
        {
            // Although the URL points at trunk, the changed paths in the log still come back as
            // /trunk/..., as the lookup below relies on.
            SvnTools svn = new SvnTools(null) { Url = url + "/trunk" };
            var lstLog = svn.RunSvnLog("ABC");
            svn.SetRngUpdCnt(lstLog);

            // The result is in ascending revision order, with r2 missing.
            Assert.Equal(new[] { "1", "3" }, lstLog.Select(l => l.Revision));
            // lstLog[1] is r3, and the row has as many values as GetLstTtl has column titles.
            var row = SvnTools.GetLstStr("ABC", lstLog[1], lstLog[1].lstPath.Single(p => p.Path == "/trunk/a.txt"));
            Assert.Equal(SvnTools.GetLstTtl().Count, row.Count);
            // Positions 2 and 3 are skipped. The remaining values are the search word, revision 3,
            // action M, the path, 2 and the log message.
            Assert.Equal(new[] { "ABC", "3", "M", "/trunk/a.txt", "2", "abc-2 again" }, row.Where((s, i) => i != 2 && i != 3));

            foreach (var log in lstLog)
            {
                // Each revision is exported to its own folder r<rev>, so r1's copy of a.txt reads
                // v1 and r3's reads v3.
                svn.RunSvnExport(log.lstPath, new DirectoryInfo(Path.Combine(dir, "out", "r" + log.Revision)), false);
            }
            Assert.Equal("v1", File.ReadAllText(Path.Combine(dir, "out", "r1", "trunk", "a.txt")));
            Assert.Equal("v3", File.ReadAllText(Path.Combine(dir, "out", "r3", "trunk", "a.txt")));
            // 削除されたパスは出力しない
            Assert.False(File.Exists(Path.Combine(dir, "out", "r3", "trunk", "b.txt")));
        }

        [Fact]
        public void Log_MatchesPathsToo_AndEmptySearchTakesAll()
        {
            SvnTools svn = new SvnTools { Url = url };
            // b.txt appears only in r1 (added) and r3 (deleted), so searching "b.txt" returns
            // those two even though neither message names it.
            Assert.Equal(new[] { "1", "3" }, svn.RunSvnLog("b.txt").Select(l => l.Revision));
            // An empty search word takes all three revisions.
            Assert.Equal(3, svn.RunSvnLog("").Count);
        }

        [Fact]
        public void Export_OverwritesOnlyWhenFlagged()
        {
            SvnTools svn = new SvnTools { Url = url };
            var lstLog = svn.RunSvnLog(null);
            DirectoryInfo di = new DirectoryInfo(Path.Combine(dir, "out"));
            // Trace: r1 exported with overwrite writes v1. Then r3 without overwrite leaves v1 on
            // disk. Then r3 with overwrite replaces it with v3.
            svn.RunSvnExport(lstLog[0].lstPath, di, true);
            svn.RunSvnExport(lstLog[2].lstPath, di, false);
            Assert.Equal("v1", File.ReadAllText(Path.Combine(di.FullName, "trunk", "a.txt")));
            svn.RunSvnExport(lstLog[2].lstPath, di, true);
            Assert.Equal("v3", File.ReadAllText(Path.Combine(di.FullName, "trunk", "a.txt")));
        }

        [Fact]
        public void Log_ReportsSvnErrorForMissingRepository()
        {
            // Appending "_missing" gives a URL with no repository behind it. The failure surfaces
            // as a plain Exception whose message carries svn's error code E170013.
            SvnTools svn = new SvnTools { Url = url + "_missing" };
            Exception exc = Assert.Throws<Exception>(() => svn.RunSvnLog("ABC"));
            Assert.Contains("E170013", exc.Message);
        }
    }
}
