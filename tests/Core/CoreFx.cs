/*
 * Builds a fresh temporary tree for each test instance and writes small fixture files into it. The
 * tree holds a project folder "ws" and a work folder "work". The fixtures are a 7.0.2
 * sub-project's param.json and Oracle SQL scripts, a panel spec workbook and a Java SQL constants
 * class. Parse702 writes the sub-projects and then runs the parse passes, returning a ready
 * Workspace. Test classes inherit this class, so xUnit builds a new instance for every test method
 * and calls Dispose afterwards, which deletes the whole root.
 */
using BELTETO.MelleLio.DB;
using ClosedXML.Excel;
using System;
using System.IO;
using System.Text;
using System.Threading;

// コアのジョブはログ（ツールのフォルダの log\info.log）とツールのフォルダ直下の設定ファイルを共有するため、テストは順に実行する。
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MC7_DB_ASST.Tests.Core
{
    /// <summary>
    /// 一時フォルダに小さな mcframe プロジェクトフォルダ（ws）と作業フォルダ（work）を作る。
    /// </summary>
    public class CoreFx : IDisposable
    {
        /// <summary>
        /// Tests read generated scripts and write the meta JSON in this encoding, for example
        /// make.sql and the *.data.sql files.
        /// </summary>
        public static readonly Encoding SJIS = Encoding.GetEncoding("Shift_JIS");
        /// <summary>
        /// The GUID in "N" format (32 hex digits, no hyphens) gives every instance its own root, so
        /// two tests never share files.
        /// </summary>
        public readonly string root = Path.Combine(Path.GetTempPath(), "core_" + Guid.NewGuid().ToString("N"));
        public string Folder { get { return Path.Combine(root, "ws"); } }
        public string Work { get { return Path.Combine(root, "work"); } }

        /// <summary>
        /// Only the project folder is created here; the work folder is left to the code under test
        /// or to the test itself, for example by creating workFolder_MC7_DB.
        /// </summary>
        public CoreFx()
        {
            Directory.CreateDirectory(Folder);
        }

        /// <summary>
        /// Attaches a new ParseVer so each workspace starts from its default parse versions;
        /// RuleTests later overwrites OtherParseVer on it.
        /// </summary>
        public Workspace NewWorkspace(string ver)
        {
            var w = new Workspace(ver, Folder, Work);
            w.oParseVer = new ParseVer();
            return w;
        }

        /// <summary>プロジェクトフォルダ下の相対パスにファイルを書く</summary>
        public string Write(string rel, string text)
        {
            // rel uses forward slashes, as in the paths from Db. CreateDirectory builds any
            // missing parent folders and does nothing if they already exist.
            string path = Path.Combine(Folder, rel);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public static string Db(string sub, string rel)
        {
            // For example, Db("MAUA", "param.json") yields development/MA/tools/database joined
            // with MAUA and param.json, relative to Folder.
            return Path.Combine("development/MA/tools/database", sub, rel);
        }

        /// <summary>
        /// 7.0.2 のサブプロジェクト：param.json（MAM_ITEM 表と PLSQL シートのトリガー）と oracle_sqlfile の SQL（CREATE TABLE は1行1列）
        /// </summary>
        public void WriteSubProj702(string sub, string tbl = "MAM_ITEM")
        {
            // The table declares two key columns, CO_CD and ITEM_CD, and one plain column; ITEM_CD
            // carries the meta MA.ITEM_CD. The JSON also lists a work table and one trigger taken
            // from the PLSQL sheet.
            WriteT(tbl, Db(sub, "param.json"), @"{""tableList"":[{""tableName"":""MAM_ITEM"",""tableType"":""T"",""jpName"":""品目マスタ"",
 ""hasCocd"":true,""createView"":true,""createHistory"":true,""columnList"":[
  {""columnName"":""CO_CD"",""jpName"":""会社コード"",""primaryKey"":true,""notNull"":true},
  {""columnName"":""ITEM_CD"",""jpName"":""品目コード"",""primaryKey"":true,""notNull"":true,""meta"":""MA.ITEM_CD""},
  {""columnName"":""ITEM_NM"",""jpName"":""品目名""}]},
 {""tableName"":""MAW_ITEM_WK"",""tableType"":""*w"",""jpName"":""ワーク"",""columnList"":[]}],
 ""otherObjectList"":[{""type"":""TR"",""sheetName"":""PLSQL"",""name"":""MAM_ITEM_TR_X""}]}");
            WriteT(tbl, Db(sub, "oracle_sqlfile/CREATE_TABLE/MAM_ITEM.sql"), "CREATE TABLE MAM_ITEM\n(CO_CD VARCHAR2(10),\nITEM_CD VARCHAR2(20),\nITEM_NM VARCHAR2(100)\n);");
            WriteT(tbl, Db(sub, "oracle_sqlfile/MAKE_COMMENT/MAM_ITEM_comment.sql"), "COMMENT ON TABLE MAM_ITEM IS '品目マスタ';");
            WriteT(tbl, Db(sub, "oracle_sqlfile/CREATE_R_TABLE/MAM_ITEM_R.sql"), "CREATE TABLE MAM_ITEM_R\n(HST_ID NUMBER,\nCO_CD VARCHAR2(10),\nITEM_CD VARCHAR2(20),\nITEM_NM VARCHAR2(100)\n);");
            WriteT(tbl, Db(sub, "oracle_sqlfile/CREATE_R_TRIGGER/MAM_ITEM_TR_R.sql"), "CREATE OR REPLACE TRIGGER MAM_ITEM_TR_R BEGIN NULL; END;");
            WriteT(tbl, Db(sub, "oracle_sqlfile/CREATE_K_TRIGGER/MAM_ITEM_TR_K.sql"), "CREATE OR REPLACE TRIGGER MAM_ITEM_TR_K BEGIN NULL; END;");
        }

        /// <summary>
        /// Replaces every "MAM_ITEM" in both the path and the text. With tbl "MAM_UNIT", the file
        /// becomes CREATE_TABLE/MAM_UNIT.sql containing CREATE TABLE MAM_UNIT, and MAM_UNIT_TR_R is
        /// renamed the same way. The Japanese names and MAW_ITEM_WK are left unchanged.
        /// </summary>
        private void WriteT(string tbl, string rel, string text)
        {
            Write(rel.Replace("MAM_ITEM", tbl), text.Replace("MAM_ITEM", tbl));
        }

        /// <summary>画面と同じ順：件数確認、エンティティのクリア、解析、テーブル情報の補完</summary>
        public Workspace Parse702(params string[] subs)
        {
            // Every named sub-project is written before the workspace exists, so the CheckModule
            // pass already sees all of them.
            foreach (string sub in subs) WriteSubProj702(sub);
            Workspace w = NewWorkspace("7.0.2");
            ParseMCWsDir_702.Parse(w, ParseMCWsDir.ParseType.CheckModule);
            w.oEntity.ClearEntity(w, false);
            ParseMCWsDir_702.Parse(w, ParseMCWsDir.ParseType.Analysis);
            w.CompleteTableInfo();
            return w;
        }

        /// <summary>画面項目定義：ヘッダー（画面ID）、ブロック HEAD（レコード）とそのエレメント</summary>
        public string WritePanelSpec()
        {
            // Each triple is (row, column, value). Row 3 opens block HEAD with type R, and rows 4
            // and 5 are its elements with metas MA.ITEM_CD and MA.ITEM_NM.
            return Xlsx(Path.Combine(Folder, "development/MA/spec/MAUA/MAUAP0010_画面.xlsx"), "MAUAP0010",
                1, 1, "*", 1, 4, "P", 1, 19, "-",
                2, 1, "*", 2, 7, "ScreenID", 2, 9, "MAUAP0010",
                3, 1, "1", 3, 2, "*", 3, 4, "HEAD", 3, 7, "ヘッダ", 3, 9, "R",
                4, 1, "1", 4, 4, "item_cd", 4, 7, "品目コード", 4, 9, "MA.ITEM_CD", 4, 11, "T",
                5, 1, "1", 5, 4, "item_nm", 5, 7, "品目名", 5, 9, "MA.ITEM_NM", 5, 11, "T");
        }

        public string WriteSqlMc()
        {
            return Write("development/MA/src/mcframe/MAUA/Sql_MC.java", string.Join("\n",
                "public class Sql_MC {",
                "    public static final String SQL_GET_ITEM =",
                "        \"SELECT A.ITEM_CD, A.ITEM_NM \" +",
                "        \"FROM MAM_ITEM A \" +",
                "        \"WHERE A.CO_CD = ?\";",
                "}"));
        }

        /// <summary>Workspace.WriteFile の書き込みは後から走るため、ファイルが現れるまで待って読む</summary>
        public static string WaitText(string path, Encoding enc)
        {
            // Polls at most 100 times at 50 ms, about 5 s. If the file never appears, ReadAllText
            // throws FileNotFoundException. The extra 50 ms gives the writer time to finish after
            // the file first shows up.
            for (int i = 0; i < 100 && !File.Exists(path); i++) Thread.Sleep(50);
            Thread.Sleep(50);
            return File.ReadAllText(path, enc);
        }

        /// <summary>1シートの .xlsx を書く。cells は (行, 列, 値) の並び</summary>
        public static string Xlsx(string path, string sheetNm, params object[] cells)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var wb = new XLWorkbook())
            {
                var ws = wb.AddWorksheet(sheetNm);
                // The loop stops once fewer than three items remain, so a trailing one or two
                // values are ignored. Rows and columns must be boxed ints and values strings, or
                // the casts throw InvalidCastException.
                for (int i = 0; i + 2 < cells.Length; i += 3)
                {
                    ws.Cell((int)cells[i], (int)cells[i + 1]).Value = (string)cells[i + 2];
                }
                wb.SaveAs(path);
            }
            return path;
        }

        public virtual void Dispose()
        {
            // The pause lets asynchronous writes end before the tree is deleted. Only IOException
            // is swallowed; any other failure still fails the test.
            Thread.Sleep(100);
            try { Directory.Delete(root, true); } catch (IOException) { }
        }
    }
}
