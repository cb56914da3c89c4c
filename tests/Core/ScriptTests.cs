using BELTETO.MelleLio.DB;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace MC7_DB_ASST.Tests.Core
{
    // make-table-sql / make-exe-batch: 作業フォルダ\Script 下のスクリプト作成
    public class ScriptTests : CoreFx
    {
        [Fact]
        public void MakeTableSql_NewTable_CopiesObjectScriptsIntoMakeSql()
        {
            Workspace w = Parse702("MAUA");
            WaitText(w.GetCommentSQLFileName(w.oEntity.dictTableInfo["MAM_ITEM"]), SJIS);
            var maker = new AlterTblScript(w, "MAM_ITEM", "BK", "1");

            List<AlterTabStep> steps = maker.MakeScript(AlterTblScript.MakeScriptTyp.NewTbl, new List<AlterTblScript.ColDataTransfer>(), null);

            Assert.Contains(steps, s => s.catalogId == AlterTabStep.Catalog.CreateTable && s.stepId == AlterTabStep.ExeStep.Table && s.objNm == "MAM_ITEM");
            Assert.DoesNotContain(steps, s => s.catalogId == AlterTabStep.Catalog.Drop);
            string make = File.ReadAllText(maker.scriptFInfo.FullName, SJIS);
            Assert.Contains("MAM_ITEM.sql", make);
            Assert.Contains("CREATE TABLE MAM_ITEM", File.ReadAllText(maker.GetSQLFileInfo("MAM_ITEM.sql").FullName, SJIS));
        }

        [Fact]
        public void MakeExeBatch_ListsSubProjectsWithParamAndMakeFolder()
        {
            WriteSubProj702("MAUA");
            WriteSubProj702("MAUB");
            Directory.CreateDirectory(Path.Combine(Folder, Db("MAUA", "make")));
            Workspace w = NewWorkspace("7.0.2");

            var exe = new ExeMakeSQLScript(w, "user/pwd@db", "BK");
            List<AlterTabStep> steps = exe.MakeScript();

            Assert.Equal("MA/MAUA", Assert.Single(steps).objNm);
            string bat = File.ReadAllText(exe.scriptFInfo.FullName);
            Assert.Contains("SET ORA_CONN_STR=user/pwd@db", bat);
            Assert.Contains("----- MA/MAUA -----", bat);
            Assert.DoesNotContain("MAUB", bat);
        }
    }
}
