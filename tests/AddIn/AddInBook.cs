/*
 * Copies the shipped workbook into a folder unique to each instance, opens it through the Excel
 * interop types and installs it as Env.ThisBook. On first use it also becomes the document behind
 * the ThisWorkbook host item, with this object acting as its service provider. Tests then read and
 * write named cells through Cell and drop setting files through WriteSetting. They must Dispose it
 * to close the book, clear the SVN settings held in Env and remove the folder.
 */
using BELTETO.MelleLio.DB;
using Newtonsoft.Json;
using System;
using System.IO;
using Excel = Microsoft.Office.Interop.Excel;

namespace MC7_DB_ASST.Tests.AddIn
{
    /// <summary>
    /// ツールのブック（MC7_DB_ASST.xlsx の写し）を Excel の代替で開き、Env.ThisBook にする。
    /// 設定ファイルは一時フォルダに置く（Env は静的なので、テストは順に実行される）。
    /// </summary>
    class AddInBook : IDisposable, IServiceProvider
    {
        /// <summary>
        /// A new GUID per instance gives each test its own folder, so copies and setting files from
        /// different tests never share a path.
        /// </summary>
        public readonly string root = Path.Combine(Path.GetTempPath(), "addin_" + Guid.NewGuid().ToString("N"));
        public readonly Excel.Workbook book;

        public AddInBook()
        {
            Directory.CreateDirectory(root);
            string xlsx = Path.Combine(root, "MC7_DB_ASST.xlsx");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MC7_DB_ASST.xlsx"), xlsx);
            book = new Excel.Application().Workbooks.Open(xlsx);
            Env.ThisBook = book;
            // VSTO ランタイムと同じくホスト項目 ThisWorkbook を起動し、Globals.ThisWorkbook にする
            // (Globals は一度しか設定されないため、ブックはそのときの Env.ThisBook を渡す)
            if (Globals.ThisWorkbook == null) ((Microsoft.VisualStudio.Tools.Applications.Runtime.IStartup)new ThisWorkbook(null, this)).Initialize();
            // Workspace は最初に参照したときのセルの値で作られるため、作業フォルダを先に一時フォルダへ向ける
            Cell(Env.NM_CONFWKFOLDER, Path.Combine(root, "work"));
            // SaveSetting writes to this file, which EnvTests expects at root/setting.json.
            Env.w.oParseVer = new ParseVer { settingFileNm = Path.Combine(root, "setting.json") };
        }

        public string Cell(string name)
        {
            // Text returns what the cell displays, so assertions compare formatted strings, not
            // raw values.
            return book.Names.Item(name).RefersToRange.Text;
        }

        public void Cell(string name, string val)
        {
            book.Names.Item(name).RefersToRange.set_Value(Type.Missing, val);
        }

        /// <summary>ユーザーが保存した設定ファイル</summary>
        public string WriteSetting(Setting s)
        {
            string path = Path.Combine(root, Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path, JsonConvert.SerializeObject(s));
            return path;
        }

        /// <summary>
        /// Every service type is answered with the current Env.ThisBook; ThisWorkbook asks for the
        /// Excel workbook through this.
        /// </summary>
        public object GetService(Type serviceType)
        {
            return Env.ThisBook;
        }

        public void Dispose()
        {
            // false closes the book without saving, so the copied file keeps its shipped contents.
            book.Close(false);
            Env.confSvnRootUrl = Env.confSvnFolder = Env.confSvnSearchString = Env.confSvnSaveFolder = null;
            // An IOException while deleting, such as a file still held open, is swallowed so
            // Dispose still completes.
            try { Directory.Delete(root, true); } catch (IOException) { }
        }
    }
}
