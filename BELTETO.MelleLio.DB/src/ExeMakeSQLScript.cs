/*
 * Generates a Windows batch file, ExeMakeSQL.bat, that runs SQL*Plus over each subproject's make
 * scripts. The constructor creates a folder named by the day's date in yyyyMMdd form plus
 * "_ExeMakeSQL" under the script save folder. MakeScript walks every project, and Parse picks the
 * subprojects to include. MakeExeMakeScript writes each subproject's commands through batchLine
 * and records an AlterTabStep. The result is wrapped between the prompts of MakeScriptStart and
 * the PAUSE of MakeScriptEnd, and the returned step list follows the batch order.
 */
using BELTETO.MelleLio.DB.FileParse;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BELTETO.MelleLio.DB
{
    /// <summary>
    /// Oraclに切り替わるときのスクリップ
    /// </summary>
    public class ExeMakeSQLScript
    {
        public Workspace w;
        public string seq;

        /// <summary>
        /// make sql フォルダ
        /// </summary>
        public DirectoryInfo scriptDir;

        public DirectoryInfo scriptSaveDir;
        /// <summary>
        /// Table Backup
        /// </summary>
        string backupTableNmPrefix;

        string connStr;
        string _logFileNm;
        public ExeMakeSQLScript(Workspace w, string connStr, string backupTableNmPrefix)
        {
            this.w = w;
            this.backupTableNmPrefix = backupTableNmPrefix;
            this.connStr = connStr;
            // Eight-digit day stamp naming the output folder, so runs on the same day share one
            // folder and overwrite its batch file.
            this.seq = System.DateTime.Today.ToString("yyyyMMdd");


            this.scriptSaveDir = AlterTblScript.GetScriptSaveDir(w.workFolder);
            this.scriptDir = new DirectoryInfo(Path.Combine(scriptSaveDir.FullName, seq + "_ExeMakeSQL"));

            if (!this.scriptDir.Exists)
            {
                this.scriptDir.Create();
            }
        }

        private string MakeScriptStart()
        {
            StringBuilder scriptSb = new StringBuilder();
            scriptSb.AppendLine("");
            scriptSb.AppendLine("@ECHO OFF");
            // Switches the console to the UTF-8 code page and sets NLS_LANG to AL32UTF8, matching
            // the UTF-8 encoding MakeScript writes the batch file in.
            scriptSb.AppendLine("CHCP 65001");
            scriptSb.AppendLine("SET NLS_LANG=Japanese_Japan.AL32UTF8");
            scriptSb.AppendLine("@ECHO -------------------------");
            scriptSb.AppendLine("@ECHO makeスクリプト実行ツール");
            scriptSb.AppendLine("@ECHO -------------------------");
            scriptSb.AppendLine("@ECHO makeの実行順番");
            scriptSb.AppendLine("@ECHO make1<subProjID>.sql\t\t\tテーブル作成");
            scriptSb.AppendLine("@ECHO make1<subProjID>-s.sql\t\t\tシーケンス作成");
            scriptSb.AppendLine("@ECHO make2<subProjID>.sql\t\t\tテーブルチェック作成");
            scriptSb.AppendLine("@ECHO make3<subProjID>.sql\t\t\tプロシージャ、ファンクション、トリガ、ビュー");
            scriptSb.AppendLine("@ECHO makeComment_<subProjID>.sql\t\tコメント作成");
            scriptSb.AppendLine("@ECHO makeHistoryTab_<subProjID>.sql\t\t履歴テーブル作成");
            scriptSb.AppendLine("@ECHO makeHistoryTrigg_<subProjID>.sql\t\t履歴トリガ作成");
            scriptSb.AppendLine("@ECHO makeExctrlTrigg_<subProjID>.sql\t\t登録担当者登録用トリガ作成");
            scriptSb.AppendLine("@ECHO mk<subProjID>.sql\t\t定義されたメニュー、定数、メッセージの登録SQL文");
            scriptSb.AppendLine("@ECHO;");
            scriptSb.AppendLine("");
            scriptSb.AppendLine("REM -------------------------");
            scriptSb.AppendLine("@ECHO パラメータ設定");
            // Each parameter first gets a default, then SET /P prompts for it; pressing Enter
            // leaves the default in place.
            scriptSb.AppendLine("SET ORA_CONN_STR=" + connStr);
            scriptSb.AppendLine("SET /P ORA_CONN_STR=\"・ORACLE接続文字列:[%ORA_CONN_STR%]\"");
            scriptSb.AppendLine("");
            scriptSb.AppendLine("REM mcframeの開発フォルダ");
            scriptSb.AppendLine("SET MFDEVDIR=" + w.GetMCDevFolder());
            scriptSb.AppendLine("SET /P MFDEVDIR=\"・ mcframeの開発フォルダ:[%MFDEVDIR%]\"");
            scriptSb.AppendLine("REM 実行内容");
            scriptSb.AppendLine("SET EXESQL=A");
            // EXESQL is prompted for and the generated per-subproject lines pick the SQL file by it.
            scriptSb.AppendLine("SET /P EXESQL=\"・実行内容:[A=ALL][2=テーブルチェック作成][3=プロシージャ、ファンクション、トリガ、ビュー]:\"");
            scriptSb.AppendLine("REM -------------------------");
            scriptSb.AppendLine("");
            scriptSb.AppendLine("@ECHO;");
            scriptSb.AppendLine("@ECHO ON");
            scriptSb.AppendLine("");
            // Later lines PUSHD into %MFDEVDIR% followed by a relative path, which is why
            // subproject folders have the dev folder prefix removed.
            scriptSb.AppendLine("PUSHD %MFDEVDIR%");

            return scriptSb.ToString();
        }

        /// <summary>
        /// PAUSE keeps the console window open after the last command.
        /// </summary>
        private string MakeScriptEnd()
        {
            StringBuilder scriptSb = new StringBuilder();
            scriptSb.AppendLine("PAUSE");

            return scriptSb.ToString();
        }

        public FileInfo GetSQLFileInfo(string name)
        {
            return new FileInfo(Path.Combine(this.scriptDir.FullName, name));
        }

        /// <summary>
        /// Oracl切り替えのバッチファイル
        /// </summary>
        public FileInfo scriptFInfo { get { return GetSQLFileInfo("ExeMakeSQL.bat"); } }
        /// <summary>
        /// %~dp0 expands to the batch file's own drive and folder. Appending "&gt;&gt;
        /// %~dp0make.log 2&gt;&amp;1" therefore adds both normal output and errors to make.log
        /// beside the batch file.
        /// </summary>
        public string logFileNm
        {
            get {
                if (string.IsNullOrEmpty(_logFileNm))
                {
                    _logFileNm = "%~dp0make.log 2>&1";
                }
                return _logFileNm;
            }
        }
        private void batchLine(StringBuilder sb, string line)
        {
            if (line.StartsWith("@ECHO"))
            {
                sb.AppendLine(line);

                sb.AppendLine(line + " >> " + logFileNm);
            }
            else
            {
                sb.AppendLine(string.Format("@ECHO {0} >> {1}", line, logFileNm));
                sb.AppendLine(string.Format("{0} >> {1}", line, logFileNm));
            }

        }

        private string MakeExeMakeScript(string projID, string subProjID, List<AlterTabStep> lstAlterTblStep)
        {
            var sqlDbParamBaseDir = DBParam_R702.GetOracle_sqlfile_Dir(w, projID, subProjID);

            // Strips the dev folder prefix so the path can follow %MFDEVDIR%, which assumes the
            // SQL folder starts with GetMCDevFolder(). With a dev folder of D:\mc and a SQL folder
            // of D:\mc\db\p\s, this leaves \db\p\s.
            sqlDbParamBaseDir = sqlDbParamBaseDir.Substring(w.GetMCDevFolder().Length);

            StringBuilder sb = new StringBuilder();

            // One step is recorded per included subproject, with objNm set to "projID/subProjID".
            var alterTabStep = new AlterTabStep();
            lstAlterTblStep.Add(alterTabStep);
            alterTabStep.catalogId = AlterTabStep.Catalog.ExeMakeSQL;
            alterTabStep.stepId = AlterTabStep.ExeStep.MakeSQL;
            alterTabStep.objNm = string.Format("{0}/{1}", projID, subProjID);


            batchLine(sb, "@ECHO " + string.Format("----- {0}/{1} -----", projID, subProjID));
            batchLine(sb, "PUSHD %MFDEVDIR%" + sqlDbParamBaseDir);
            // make.sql runs for A or any value other than 2 and 3; those two select make2 or make3
            // below instead.
            batchLine(sb, string.Format("IF NOT \"%EXESQL%\"==\"2\" IF NOT \"%EXESQL%\"==\"3\" SQLPLUS %ORA_CONN_STR% @{0}", "make.sql"));
            // POPD is appended directly rather than through batchLine, so it is neither echoed to
            // make.log nor has its output logged.
            sb.AppendLine("POPD");
            // make2/make3 lie in the subproject's make folder, and the paths in them are relative to it.
            batchLine(sb, "PUSHD %MFDEVDIR%" + Path.Combine(w.GetSubProjDBFolder(projID, subProjID), "make").Substring(w.GetMCDevFolder().Length));
            batchLine(sb, string.Format("IF \"%EXESQL%\"==\"2\" SQLPLUS %ORA_CONN_STR% @make2{0}.sql", subProjID));
            batchLine(sb, string.Format("IF \"%EXESQL%\"==\"3\" SQLPLUS %ORA_CONN_STR% @make3{0}.sql", subProjID));
            sb.AppendLine("POPD");

            return sb.ToString();
        }

        /// <summary>
        /// バッチファイルExeMakeSQL.batを作成する。
        /// </summary>
        /// <returns></returns>
        public List<AlterTabStep> MakeScript()
        {
            var lstAlterTblStep = new List<AlterTabStep>();

            StringBuilder sb = new StringBuilder();

            // Each project's block is appended in projIDs order, and the step list fills in that
            // same order.
            foreach (string projID in w.projIDs)
            {
                string scriptBuf = Parse(projID, lstAlterTblStep).ToString();
                sb.Append(scriptBuf);
            }
            // The whole batch is rebuilt and overwritten on each call, written as UTF-8 without a
            // byte order mark.
            File.WriteAllText(scriptFInfo.FullName, MakeScriptStart() + sb.ToString() + MakeScriptEnd(), new UTF8Encoding(false));

            return lstAlterTblStep;
        }

        private StringBuilder Parse(string projID, List<AlterTabStep> lstAlterTblStep)
        {
            StringBuilder builderScript = new StringBuilder();

            string sqlFileDir = w.GetProjDBFolder(projID);

            DirectoryInfo sqlDirInfo = new DirectoryInfo(sqlFileDir);

            // Only direct subfolders of the project DB folder are treated as subprojects.
            IEnumerable<DirectoryInfo> subProjEnum = sqlDirInfo.EnumerateDirectories("*", SearchOption.TopDirectoryOnly);


            // This separator line is written for every project, even one with no qualifying
            // subproject.
            builderScript.AppendLine("@ECHO -------------------------");
            foreach (var subProjDi in subProjEnum)
            {
                // A subproject is skipped when its folder is hidden, when its parameter JSON file
                // is missing, or when it has no make folder.
                if ((subProjDi.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden) continue;
                FileInfo paramFileInfo = new FileInfo(DBParam_R702.getParamJsonFileNm(w, projID, subProjDi.Name));
                if (!paramFileInfo.Exists) continue;

                var mkSqlDir = new DirectoryInfo(Path.Combine(w.GetSubProjDBFolder(projID, subProjDi.Name), "make"));
                if(!mkSqlDir.Exists) continue;

                builderScript.AppendLine(MakeExeMakeScript(projID, subProjDi.Name, lstAlterTblStep));
            }


            return builderScript;
        }
    }
}
