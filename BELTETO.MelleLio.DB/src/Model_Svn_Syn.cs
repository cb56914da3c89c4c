/*
 * Switches which stored Subversion metadata folder is active in a project, and keeps its settings
 * in a JSON file beside the application. Under save_path, the live metadata of a project is at
 * <proj>/.svn, and inactive copies are at SVN/<svn_id>. get_cur_svn_id works out the active id
 * from which stash is missing, and chg_svn stashes the live folder under that id before moving in
 * the requested one.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Dapper;
using System.IO;

namespace BELTETO.MelleLio.DB
{
    public class Model_Svn_Syn
    {
        public string save_path;

        /// <summary>
        /// Maps each project to the metadata ids it can switch between.
        /// </summary>
        public Dictionary<string, List<string>> dict_proj_svn;

        //.svnフォルダ固定
        public static string svnDirNm_Real = ".svn";

        //.svnフォルダ固定
        public static string svnDirNm = "SVN";

        //現在のProjectが、どうのプロジェクトフォルダ配下に格納されてるか？
        public string get_cur_svn_id(string proj)
        {
            // Returns null when the project has no .svn folder. Otherwise proj must be a key of
            // dict_proj_svn.
            if (!Directory.Exists(System.IO.Path.Combine(save_path, proj, svnDirNm_Real)))
            {
                return null;
            }
            // The first listed id without a stash is taken as active. With ids [a, b], where SVN/a
            // exists and SVN/b does not, the result is "b"; if every stash exists, the result is
            // null.
            foreach (string svn_id in dict_proj_svn[proj])
            {
                if (!Directory.Exists(System.IO.Path.Combine(save_path, svnDirNm, svn_id)))
                {
                    return svn_id;
                }
            }
            return null;
        }

        public void chg_svn(string proj, string svn_id)
        {
            DirectoryInfo t;

            //プロジェクトフォルダを取得し、フォルダSVNを設定する。
            string proj_svn_folder = System.IO.Path.Combine(save_path, proj, svnDirNm_Real);
            t = new DirectoryInfo(proj_svn_folder);

            string svnoldfolder;
            // This has to be read before the move, because after the move its stash exists and the
            // id could no longer be found.
            string id_old = get_cur_svn_id(proj);
            if (t.Exists)
            {
                //フォルダを移動する。
                svnoldfolder = System.IO.Path.Combine(save_path, svnDirNm, id_old);
                t.MoveTo(svnoldfolder);
            }

            //退避したフォルダを移行する
            string svn_newfolder = System.IO.Path.Combine(save_path, svnDirNm, svn_id);
            t = new DirectoryInfo(svn_newfolder);
            // If the requested id has no stash, the project is left without a .svn folder. Asking
            // for the active id moves it out and straight back in.
            if (t.Exists)
            {
                t.MoveTo(proj_svn_folder);
            }
        }

        public static FileInfo GetSvnSynJsonFI()
        {
            return new FileInfo(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "svn_syn.json"));
        }
        /// <summary>
        /// Model_Svn_Syn SaveToJSON
        /// </summary>
        /// <param name="oModel_Svn_Syn"></param>
        public static void SaveToJSON(Model_Svn_Syn oModel_Svn_Syn)
        {
            JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                NullValueHandling = NullValueHandling.Ignore
            });

            // Overwrites the file, writing indented UTF-8 without a byte order mark and leaving
            // out null fields.
            StreamWriter sw = new StreamWriter(GetSvnSynJsonFI().FullName, false, new System.Text.UTF8Encoding(false));
            serializer.Serialize(sw, oModel_Svn_Syn);
            sw.Close();
        }

        public static Model_Svn_Syn ReadModel_Svn_SynFromJSON()
        {
            FileInfo fiJson = GetSvnSynJsonFI();
            // A missing file gives an empty model, so callers get a non-null dictionary on the
            // first run.
            if (!fiJson.Exists)
            {
                // File exists check.
                Model_Svn_Syn oModel_Svn_Syn = new Model_Svn_Syn();
                oModel_Svn_Syn.save_path = "";
                oModel_Svn_Syn.dict_proj_svn = new Dictionary<string, List<string>>();
                return oModel_Svn_Syn;
            }

            using (StreamReader r = new StreamReader(fiJson.FullName, Encoding.UTF8))
            {
                JsonSerializer select_serializer = new JsonSerializer();
                return (Model_Svn_Syn)select_serializer.Deserialize(r, typeof(Model_Svn_Syn));
            }
        }

    }
}
