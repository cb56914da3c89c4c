using BELTETO.MelleLio.DB;
using BELTETO.MelleLio.DB.Models;
using BELTETO.MelleLio.DB.KnowHow;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace MC7_DB_ASST.Tests.Core
{
    // knowhow-reload / specref-setting / svn-switch / java-buildpath
    public class SettingTests : CoreFx
    {
        [Fact]
        public void KnowHowReload_OrdersItemsByIndexPathAndPrefixesFilesWithDocId()
        {
            string json = Write("kh/knowhow.json", @"{""indexes"":{""E"":{""title"":""環境"",""display_order"":10},
 ""E-1"":{""parent_index_id"":""E"",""title"":""作業"",""display_order"":20}},
 ""items"":{""E-0001"":{""index_id1"":""E-1"",""display_order1"":10,""title"":""a"",""filename"":""a.txt""},
 ""E-0002"":{""index_id1"":""E"",""display_order1"":5,""title"":""b"",""filename"":""http://example.invalid/b""}}}");
            Write("kh/a.txt", "a");
            try
            {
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
            string path = Path.Combine(SpecRefPaste.GetWorkFolderInfo_SPECREF().FullName, "test_" + System.Guid.NewGuid().ToString("N") + ".json");
            try
            {
                BELTETO.MelleLio.DB.Tools.SaveJson(path, s, NullValueHandling.Include);
                SpecRefPaste x = BELTETO.MelleLio.DB.Tools.LoadJson(path, typeof(SpecRefPaste));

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
            Write("MA/.svn/id.txt", "s1");
            Write("SVN/s2/id.txt", "s2");
            var m = new Model_Svn_Syn { save_path = Folder, dict_proj_svn = new Dictionary<string, List<string>> { { "MA", new List<string> { "s1", "s2" } } } };
            Assert.Equal("s1", m.get_cur_svn_id("MA"));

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
            var saved = new[] { "CommonA", "MAUA" }.Select(sub => new SubProjJavaFInfo { subFolderNm = sub, md5 = BELTETO.MelleLio.DB.Tools.calcMd5(new DirectoryInfo(w.GetSubProjSrcFolder("MA", sub))) });
            File.WriteAllText(w.GetJavaSrcFldInfoJsonFI().FullName, JsonConvert.SerializeObject(saved));

            List<string> upd = new MakeJARClass().setBuildPath(w, Path.Combine(Folder, "eclipse"), "MA", null,
                MakeJARClass.SetBuildPathTyp.Auto, MakeJARClass.SetBuildPathChkTyp.Strict, true, null);

            Assert.Equal("MAUB", Assert.Single(upd));
            string line = File.ReadAllLines(classpath).Single(l => l.Contains("path=\"src\""));
            Assert.Contains("mcframe/CommonA/", line);
            Assert.Contains("mcframe/MAUB/", line);
            Assert.DoesNotContain("MAUA", line);
            Assert.Equal(2, Directory.GetFiles(Path.Combine(Folder, "eclipse/MA"), ".classpath*").Length);
        }
    }
}
