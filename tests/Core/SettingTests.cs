/*
 * Checks the settings jobs by writing files under the CoreFx fixture's Folder with Write, which
 * returns the written path, then running the job and asserting on what it leaves behind. Where a
 * job lives in a screen handler, the test repeats that handler's calls in the same order instead
 * of calling it, so that order is part of what is tested. The knowhow test sets a static JSON path
 * and clears it in finally, so no later test reads it.
 */
using BELTETO.MelleLio.DB;
using BELTETO.MelleLio.DB.Models;
using BELTETO.MelleLio.DB.KnowHow;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xunit;

namespace MC7_DB_ASST.Tests.Core
{
    // knowhow-reload / specref-setting / svn-switch / java-buildpath / create-jar / copy-jar / move-eclipse-ws / apply-patch
    public class SettingTests : CoreFx
    {
        [Fact]
        public void KnowHowReload_OrdersItemsByIndexPathAndPrefixesFilesWithDocId()
        {
            // There are two indexes, E with order 10 and its child E-1 with order 20. Item E-0001
            // sits under E-1 with order 10, and E-0002 sits under E with order 5. The expected
            // order strings are therefore 0010.0005 and 0010.0020.0010: each index order along the
            // path, then the item order, four digits apiece.
            string json = Write("kh/knowhow.json", @"{""indexes"":{""E"":{""title"":""環境"",""display_order"":10},
 ""E-1"":{""parent_index_id"":""E"",""title"":""作業"",""display_order"":20}},
 ""items"":{""E-0001"":{""index_id1"":""E-1"",""display_order1"":10,""title"":""a"",""filename"":""a.txt""},
 ""E-0002"":{""index_id1"":""E"",""display_order1"":5,""title"":""b"",""filename"":""http://example.invalid/b""}}}");
            // Only the local file is written. The reload is expected to copy it with the item id
            // as prefix and to leave the URL filename of E-0002 as it is.
            Write("kh/a.txt", "a");
            try
            {
                // SetKnowHowJsonFile keeps the path in static state, which is why finally resets
                // it to null even when an assertion fails.
                ModelKnowHow.SetKnowHowJsonFile(json);
                ModelKnowHow kh = ModelKnowHow.ReadModelKnowHowFromJSON();

                Assert.Equal(new[] { "0010.0005", "0010.0020.0010" }, kh.itmExLst.Select(x => x.display_order_str));
                Assert.Equal(new[] { "E", "E-1" }, kh.itmExLst[1].oModelIndex.index_id_full_lst);
                Assert.True(File.Exists(Path.Combine(Folder, "kh/E-0001_a.txt")));
                Assert.Equal("http://example.invalid/b", kh.items["E-0002"].filename);
            }
            finally
            {
                ModelKnowHow.SetKnowHowJsonFile(null);
            }
        }

        [Fact]
        public void SpecRefSetting_SaveAndLoadKeepsSearchAndRowDefinitions()
        {
            var s = new SpecRefPaste { srchModuleID = "MAUAP0010", srchEleNm = "R.item_cd", srchElePos = "H", revCmmt = "追加",
                lstEleRefDef = new List<SpecRefPaste.EleRefDef> { new SpecRefPaste.EleRefDef { eleNm = "unit_cd", eleNmJp = "単位", meta = "MA.UNIT_CD" } } };
            // A GUID-named file in the spec-reference work folder keeps this test's file apart
            // from any other, and finally deletes it.
            string path = Path.Combine(SpecRefPaste.GetWorkFolderInfo_SPECREF().FullName, "test_" + System.Guid.NewGuid().ToString("N") + ".json");
            try
            {
                BELTETO.MelleLio.DB.Tools.SaveJson(path, s, NullValueHandling.Include);
                SpecRefPaste x = BELTETO.MelleLio.DB.Tools.LoadJson(path, typeof(SpecRefPaste));

                // getBlkNm is expected to be the part of srchEleNm before the dot, R from
                // R.item_cd, while getEleNm gives back the whole name.
                Assert.Equal(new[] { "MAUAP0010", "R", "R.item_cd", "追加" }, new[] { x.srchModuleID, x.getBlkNm, x.getEleNm, x.revCmmt });
                Assert.False(x.getDescFlg);
                Assert.Equal("単位", Assert.Single(x.lstEleRefDef).eleNmJp);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void SvnSwitch_ParksActiveSvnFolderAndActivatesChosenOne()
        {
            // MA/.svn is the active SVN folder holding id s1, and SVN/s2 is a parked one; the id
            // files let the test tell which folder ended up where.
            Write("MA/.svn/id.txt", "s1");
            Write("SVN/s2/id.txt", "s2");
            var m = new Model_Svn_Syn { save_path = Folder, dict_proj_svn = new Dictionary<string, List<string>> { { "MA", new List<string> { "s1", "s2" } } } };
            Assert.Equal("s1", m.get_cur_svn_id("MA"));

            // The switch is expected to move the active MA/.svn aside to SVN/s1 and bring SVN/s2
            // in as MA/.svn, which the next three assertions check.
            m.chg_svn("MA", "s2");

            Assert.Equal("s2", m.get_cur_svn_id("MA"));
            Assert.Equal("s2", File.ReadAllText(Path.Combine(Folder, "MA/.svn/id.txt")));
            Assert.Equal("s1", File.ReadAllText(Path.Combine(Folder, "SVN/s1/id.txt")));
        }

        [Fact]
        public void JavaBuildPath_Auto_IncludesChangedAndCommonFoldersOnly()
        {
            foreach (string sub in new[] { "CommonA", "MAUA", "MAUB" }) Write("development/MA/src/mcframe/" + sub + "/X.java", "class X {}");
            string classpath = Write("eclipse/MA/.classpath", "<classpath>\n\t<classpathentry kind=\"src\" path=\"src\"/>\n</classpath>\n");
            Workspace w = NewWorkspace("7.0.2");
            // Records are saved only for CommonA and MAUA, with MD5s taken from their current
            // sources, so both count as unchanged. MAUB has no record, so it counts as changed.
            var saved = new[] { "CommonA", "MAUA" }.Select(sub => new SubProjJavaFInfo { subFolderNm = sub, md5 = BELTETO.MelleLio.DB.Tools.calcMd5(new DirectoryInfo(w.GetSubProjSrcFolder("MA", sub))) });
            File.WriteAllText(w.GetJavaSrcFldInfoJsonFI().FullName, JsonConvert.SerializeObject(saved));

            // In Auto mode with the Strict check, the call returns the sub folders it treats as
            // updated; only MAUB is expected.
            List<string> upd = new MakeJARClass().setBuildPath(w, Path.Combine(Folder, "eclipse"), "MA", null,
                MakeJARClass.SetBuildPathTyp.Auto, MakeJARClass.SetBuildPathChkTyp.Strict, true, null);

            Assert.Equal("MAUB", Assert.Single(upd));
            string line = File.ReadAllLines(classpath).Single(l => l.Contains("path=\"src\""));
            Assert.Contains("mcframe/CommonA/", line);
            Assert.Contains("mcframe/MAUB/", line);
            Assert.DoesNotContain("MAUA", line);
            // Two files match .classpath*: the rewritten .classpath and one more written beside
            // it.
            Assert.Equal(2, Directory.GetFiles(Path.Combine(Folder, "eclipse/MA"), ".classpath*").Length);
        }

        [Fact]
        public void CreateJar_CountsClassFolders_AndLeavesUnchangedJarToItsRecord()
        {
            // onActionBtnCreateJAR と同じ順：数えるだけの1回目、作る2回目。ソースも JAR も記録どおりなので Jar.exe は動かない
            string jarExeFolder = Path.GetDirectoryName(Write("jdk/Jar.exe", ""));
            // MAUA's bin holds a class file and MAUB's bin is empty, so the counting run is
            // expected to find one class folder, not two.
            Write("eclipse/workspace/MA/bin/mcframe/MAUA/X.class", "x");
            Directory.CreateDirectory(Path.Combine(Folder, "eclipse/workspace/MA/bin/mcframe/MAUB"));
            Write("development/MA/src/mcframe/MAUA/X.java", "class X {}");
            string jar = Write("development/MA/jar/MAUA.jar", "jar");
            Workspace w = NewWorkspace("7.0.2");
            // The record's source MD5 and jar_md5 are both computed from the current files, so
            // both match and the build has nothing to redo.
            var rec = new SubProjJavaFInfo { subFolderNm = "MAUA", md5 = BELTETO.MelleLio.DB.Tools.calcMd5(new DirectoryInfo(w.GetSubProjSrcFolder("MA", "MAUA"))), jar_md5 = BELTETO.MelleLio.DB.Tools.calcMd5(new FileInfo(jar)) };
            w.WriteEntity_JavaSrcFld_JSON(new List<SubProjJavaFInfo> { rec });

            var mjc = new MakeJARClass();
            Assert.Null(mjc.exec(w, jarExeFolder, w.GetMCEclipseWorkspaceFolder(), true, true));
            Assert.Equal(1, mjc.totalCount);
            Assert.Null(mjc.exec(w, jarExeFolder, w.GetMCEclipseWorkspaceFolder(), false, true));

            Assert.Equal("jar", File.ReadAllText(jar));
            // The run rewrites the record list: one entry with the same source MD5 and a filled
            // md5_size.
            SubProjJavaFInfo saved = Assert.Single(w.ReadJavaSrcFldInfoJsonFI());
            Assert.Equal(rec.md5, saved.md5);
            Assert.False(string.IsNullOrEmpty(saved.md5_size));
        }

        [Fact]
        public void CopyJar_CopiesJarFolderOfEachProjectUnderTarget()
        {
            Write("development/MA/jar/MAUA.jar", "jar");
            Workspace w = NewWorkspace("7.0.2");
            string toFolder = Path.Combine(root, "to");
            // onActionBtnCopyJAR と同じ：jar フォルダのあるプロジェクトだけ、コピー先の development\<id>\jar へ
            foreach (string id in Workspace.allProjIDs)
            {
                // Only MA has a jar folder here, so every other project id is skipped and the
                // target's development folder ends up holding MA alone.
                DirectoryInfo di = new DirectoryInfo(w.GetMCJarFolder(id));
                if (di.Exists) Tools.CopyDirectory(di.FullName, Path.Combine(toFolder, "development\\" + id + "\\jar"));
            }
            Assert.Equal("jar", File.ReadAllText(Path.Combine(toFolder, "development/MA/jar/MAUA.jar")));
            Assert.Equal(new[] { "MA" }, Directory.GetDirectories(Path.Combine(toFolder, "development")).Select(Path.GetFileName));
        }

        [Fact]
        public void MoveEclipseWs_CopiesEclipseFolderWithoutBin_AndRewritesOldPaths()
        {
            // before is the old location; the ../old paths written below resolve to it, one level
            // up from Folder.
            string before = Path.Combine(root, "old");
            string oldWin = before.Replace("/", "\\") + "\\";
            // The old location appears in three forms: with backslashes and a trailing one in
            // .project, and with forward slashes in the preferences file and in eclipse.ini.
            Write("../old/eclipse/workspace/MA/.project", "<location>" + oldWin + "development\\MA</location>");
            Write("../old/eclipse/workspace/MA/bin/X.class", "x");
            Write("../old/eclipse/configuration/org.eclipse.ui.ide/a.prefs", "RECENT_WORKSPACES=" + before + "/eclipse/workspace");
            Write("../old/eclipse/eclipse.ini", "-vm\n" + before + "/jdk/bin");

            // onActionBtnMoveEclipseWK と同じ順：入力した移動前のフォルダと設定のプロジェクトフォルダ（末尾に \）
            var ec = new Eclipse_Tools(oldWin, Folder.Replace("/", "\\") + "\\");
            Assert.True(Directory.Exists(ec.fromEclipseDir) && !Directory.Exists(ec.toEclipseDir));
            ec.CopyEclipseFolderTo(true);
            ec.Eclipse_Workspace_Chg_Src_Fld(Path.Combine(ec.toEclipseDir, "workspace"));
            ec.Eclipse_Workspace_Chg_Src_Fld(Path.Combine(ec.toEclipseDir, "configuration"));
            ec.Chg_Src_Fld(Path.Combine(ec.toEclipseDir, "eclipse.ini"), new UTF8Encoding(false), false);

            string to = Path.Combine(Folder, "eclipse");
            // Each reference is expected to keep the separator style it had, with only the old
            // prefix replaced by Folder; the bin folder is expected not to be copied.
            Assert.Equal("<location>" + Folder.Replace("/", "\\") + "\\development\\MA</location>", File.ReadAllText(Path.Combine(to, "workspace/MA/.project")));
            Assert.False(Directory.Exists(Path.Combine(to, "workspace/MA/bin")));
            Assert.Equal("RECENT_WORKSPACES=" + Folder + "/eclipse/workspace", File.ReadAllText(Path.Combine(to, "configuration/org.eclipse.ui.ide/a.prefs")));
            Assert.Equal("-vm\n" + Folder + "/jdk/bin", File.ReadAllText(Path.Combine(to, "eclipse.ini")));
        }

        [Fact]
        public void ApplyPatch_ExtractsZipAndPutsPatchIntoProjectUpToCopyBat()
        {
            // Under root/zip, the tree work/patch/work/MS7022#001 holds bin/01_copy.bat and
            // src/X.java. CreateFromDirectory leaves the zip folder itself out, so the entries
            // start at work.
            Write("../zip/work/patch/work/MS7022#001/bin/01_copy.bat", "copy");
            Write("../zip/work/patch/work/MS7022#001/src/X.java", "class X {}");
            string zip = Path.Combine(root, "MS7022#001.zip");
            ZipFile.CreateFromDirectory(Path.Combine(root, "zip"), zip);
            Workspace w = NewWorkspace("7.0.2");

            // onActionBtnUnZipPatch と同じ順：MC_Patch\<zip 名> に解凍し、01_copy.bat から bin、開発ID、work、patch と辿って、
            // patch をプロジェクトの patch へ、その親を patch\work\<開発ID> の下へコピーする。次がその bin の 01_copy.bat の実行
            string targetDir = Path.Combine(w.GetWorkFolderInfo_MCPatch().FullName, Path.GetFileNameWithoutExtension(zip));
            ZipFile.ExtractToDirectory(zip, targetDir);
            // 01_copy.bat must appear exactly once anywhere under the extracted tree. Its folder
            // is bin, and three levels up from bin, through the development id and work, is patch.
            DirectoryInfo bin = new FileInfo(Assert.Single(Directory.GetFiles(targetDir, "01_copy.bat", SearchOption.AllDirectories))).Directory;
            string developId = bin.Parent.Name;
            DirectoryInfo patch = bin.Parent.Parent.Parent;
            Assert.Equal(new[] { "bin", "MS7022#001", "work", "patch" }, new[] { bin.Name, developId, bin.Parent.Parent.Name, patch.Name });
            string wsPatch = Path.Combine(w.folder, "patch");
            Tools.CopyDirectory(patch.FullName, wsPatch);
            // patch's parent, the outer work folder, is copied whole under patch/work/<id>/work,
            // which is why the last assertion finds X.java at a doubly nested path.
            Tools.CopyDirectory(patch.Parent.FullName, Path.Combine(Path.Combine(wsPatch, "work\\" + developId), patch.Parent.Name));

            Assert.Equal("copy", File.ReadAllText(Path.Combine(wsPatch, "work\\" + developId + "\\bin", "01_copy.bat")));
            Assert.True(File.Exists(Path.Combine(wsPatch, "work/MS7022#001/src/X.java")));
            Assert.True(File.Exists(Path.Combine(wsPatch, "work/MS7022#001/work/patch/work/MS7022#001/src/X.java")));
        }
    }
}
