/*
 * Generates SQL*Plus scripts that rebuild, drop, alter or create a group of Oracle tables and
 * their related objects, and writes them into a dated folder under the workspace's Script
 * directory. The second constructor loads the table group and prepares that folder. The group
 * overload of MakeScript then walks fixed phases: backup, drop, create, data transfer,
 * constraints, views, comments, key tables, triggers, indexes, checks, post-processing, recompile
 * and statistics. In each phase it copies the source SQL files into the folder and appends an @@
 * call for each to Make.sql, recording one AlterTabStep per step so the returned list mirrors the
 * script order. The MakeLogTitle counter, the last printed step header and the restore text are
 * instance state that carries over between calls, and Restore.sql is written only when a full
 * table backup was emitted.
 */
using BELTETO.MelleLio.DB.FileParse;
using static BELTETO.MelleLio.DB.ParseEngine.DBObject;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace BELTETO.MelleLio.DB
{
    /// <summary>
    /// Each instance works either on one table group (second constructor) or on an existing script
    /// folder (first constructor). The fields below hold that context and the state shared by the
    /// generator methods.
    /// </summary>
    public class AlterTblScript
    {
        /// <summary>
        /// 変換方式
        /// </summary>
        public enum MakeScriptTyp
        {
            /// <summary>
            /// CREATE一連
            /// </summary>
            CREATE,
            /// <summary>
            /// DROP一連
            /// </summary>
            DROP,
            /// <summary>
            /// ALTER一連
            /// </summary>
            ALTER,
            /// <summary>
            /// データ保障付き ReCREATE一連
            /// </summary>
            RECREATE,
            /// <summary>
            /// DROP & CREATE 新規ファイルをドロップして作成す
            /// </summary>
            DROP_CREATE,
            // 画面側の呼び名
            ReCreateTbl = RECREATE,
            /// <summary>
            /// These names are aliases of the values above, so NewTblWithDrop equals DROP_CREATE
            /// and comparing against either gives the same result.
            /// </summary>
            NewTblWithDrop = DROP_CREATE,
            NewTbl = CREATE,
            AlterTbl = ALTER
        }
        /// <summary>
        /// データ転送定義
        /// </summary>
        public class ColDataTransfer
        {
            /// <summary>
            /// 列名
            /// </summary>
            public string colNm;
            /// <summary>
            /// 転送値
            /// </summary>
            public string val;
            /// <summary>
            /// 元の入力値
            /// </summary>
            public object org;
            /// <summary>
            /// 合成フラグ
            /// </summary>
            public bool sqlFlg;
            /// <summary>
            /// DB型情報
            /// </summary>
            public UserColumnInfo dbColInfo;

        }
        /// <summary>
        /// 転送対象テーブルデータ例
        /// </summary>
        public List<TableInfo> lstTInfo;
        /// <summary>
        /// ワークスペース
        /// </summary>
        public Workspace w;
        /// <summary>
        /// テーブル名
        /// </summary>
        public string tblNm;
        /// <summary>
        /// シーケンス
        /// </summary>
        public string seq;
        /// <summary>
        /// スクリプト保存DIR
        /// </summary>
        public DirectoryInfo scriptSaveDir;
        /// <summary>
        /// スクリプトDIR
        /// </summary>
        public DirectoryInfo scriptDir;
        /// <summary>
        /// Make.sql is the main script; its path is rebuilt from scriptDir on every read, so
        /// changing scriptDir also moves where it is written.
        /// </summary>
        public FileInfo scriptFInfo
        {
            get { return GetSQLFileInfo("Make.sql"); }
        }
        /// <summary>
        /// Restore.sql collects the rename steps that put backup tables back in place; only the
        /// table-group MakeScript overload writes it, and only if a backup was generated.
        /// </summary>
        public FileInfo restoreFInfo
        {
            get { return GetSQLFileInfo("Restore.sql"); }
        }
        /// <summary>
        /// Opening of the PL/SQL block that comment files are wrapped in when IsMC702AndAfter is
        /// false. It declares COM_STR, which RUN_COMMENT_END prints together with SQLCODE and
        /// SQLERRM when a statement in the block raises, so the error is reported from inside the
        /// block.
        /// </summary>
        private const string RUN_COMMENT_BEGIN = "DECLARE COM_STR VARCHAR(3000); BEGIN";
        private const string RUN_COMMENT_END = "EXCEPTION WHEN OTHERS THEN\r\nDBMS_OUTPUT.PUT_LINE(COM_STR);\r\nDBMS_OUTPUT.PUT_LINE('SQL CODE = ' || sqlcode);DBMS_OUTPUT.PUT_LINE('DESCRIPTION = ' || sqlerrm(sqlcode));\r\nEND;\r\n/";

        /// <summary>
        /// Requested transfer column names that no table definition matched. CheckChangeTbl refills
        /// this list and MakeInsertSQL removes each name it uses, so after MakeScript it holds only
        /// the leftovers, which a caller can read.
        /// </summary>
        public List<string> lstNoTransCol = new List<string>();

        /// <summary>
        /// Restore.sql body, built up by MakeBackupTable one table at a time; its length decides
        /// whether the header still has to be written and whether the file is saved at all.
        /// </summary>
        private StringBuilder sb_restore = new StringBuilder();
        /// <summary>
        /// Running counter for MakeLogTitle; it is never reset, so numbers keep rising across calls
        /// on the same instance.
        /// </summary>
        private int lineNo = 0;
        /// <summary>
        /// Controls trigger status handling. "1" saves each table's trigger statuses to a _TR_STS
        /// table and restores them at the end, or just enables them for CREATE and DROP_CREATE. "2"
        /// enables history triggers unconditionally. Any other value does neither.
        /// </summary>
        private string backupRTrTyp;

        /// <summary>
        /// Optional DateTime format string used to name backup tables; when it is empty,
        /// BackupTableNm falls back to BK plus seq.
        /// </summary>
        private string backupTableNmPrefix;

        /// <summary>
        /// Used for an existing script folder: only w and scriptDir are set, and lstTInfo, tblNm
        /// and seq stay null, which the table-group MakeScript overload reads.
        /// </summary>
        public AlterTblScript(Workspace w, DirectoryInfo scriptDir)
        {
            this.w = w;
            this.scriptDir = scriptDir;
        }

        /// <summary>
        /// Loads every object of the table group named tblNm and creates
        /// Script\&lt;yyyyMMdd&gt;_&lt;tblNm&gt; under the workspace folder. Scripts generated on
        /// the same day for the same group therefore land in the same folder and replace files of
        /// the same name.
        /// </summary>
        public AlterTblScript(Workspace w, string tblNm, string backupTableNmPrefix, string backupRTrTyp)
        {
            this.w = w;
            this.tblNm = tblNm;
            this.backupTableNmPrefix = backupTableNmPrefix;
            this.backupRTrTyp = backupRTrTyp;
            lstTInfo = w.oEntity.GetTableInfosByGeneralTableNm(tblNm);

            // seq is today's date as eight digits; it names the folder and, when no prefix is
            // given, the backup tables.
            seq = DateTime.Today.ToString("yyyyMMdd");

            scriptSaveDir = GetScriptSaveDir(w.workFolder);
            scriptDir = new DirectoryInfo(Path.Combine(scriptSaveDir.FullName, seq + "_" + tblNm));
            if (!scriptDir.Exists)
            {
                scriptDir.Create();
            }


        }

        /// <summary>
        /// Returns &lt;workFolder&gt;\Script and creates it if needed; the method is static so
        /// callers can locate the folder without building an instance.
        /// </summary>
        public static DirectoryInfo GetScriptSaveDir(string workFolder)
        {
            DirectoryInfo di = new DirectoryInfo(Path.Combine(workFolder, "Script"));
            if (!di.Exists)
            {
                di.Create();
            }
            return di;
        }



        /// <summary>
        /// Copies a source SQL file into scriptDir under its own name and returns the copy. It
        /// returns null when the source does not exist, so callers can skip optional scripts. The
        /// copy is always written in outputEncode, so Make.sql and every file it calls share one
        /// encoding. Two sources with the same file name overwrite each other.
        /// </summary>
        private FileInfo CopyFile(string fileFullName)
        {
            FileInfo fr = new FileInfo(fileFullName);
            if (!fr.Exists)
            {
                return null;
            }
            FileInfo fw = GetSQLFileInfo(fr.Name);

            string str;
            // Files under the workFolder_MC7_DB folder are read with outputEncode and all others
            // with MCFileEncode. The appended backslash makes the prefix match a whole folder name
            // rather than any path that merely starts with the same text.
            if (fr.FullName.StartsWith(w.workFolder_MC7_DB + @"\"))
            {
                str = File.ReadAllText(fr.FullName, w.outputEncode);
            }
            else
            {
                str = File.ReadAllText(fr.FullName, w.MCFileEncode);
            }

            File.WriteAllText(fw.FullName, str, w.outputEncode);
            return fw;
        }

        /// <summary>
        /// Copies a comment SQL file into scriptDir, always reading it as outputEncode; unlike
        /// CopyFile, a missing source throws from File.ReadAllText. Under IsMC702AndAfter the text
        /// is only padded with newlines; otherwise it is wrapped between RUN_COMMENT_BEGIN and
        /// RUN_COMMENT_END so it runs as one PL/SQL block.
        /// </summary>
        private FileInfo CopyCommentSQLFile(string fileFullName)
        {
            FileInfo fr = new FileInfo(fileFullName);
            FileInfo fw = GetSQLFileInfo(fr.Name);
            string str = File.ReadAllText(fr.FullName, w.outputEncode);
            if (w.IsMC702AndAfter())
            {
                File.WriteAllText(fw.FullName, Environment.NewLine + str + Environment.NewLine, w.outputEncode);
            }
            else
            {
                File.WriteAllText(fw.FullName, RUN_COMMENT_BEGIN + Environment.NewLine + str + Environment.NewLine + RUN_COMMENT_END, w.outputEncode);
            }
            return fw;
        }

        /// <summary>
        /// All generated and copied files sit flat in scriptDir, which is what lets the @@ calls in
        /// Make.sql find them by bare file name.
        /// </summary>
        public FileInfo GetSQLFileInfo(string name)
        {
            return new FileInfo(Path.Combine(scriptDir.FullName, name));
        }

        private string MakeRunSQLCmmd(FileInfo fi, string param = null)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(MakeLogTitle("Run " + fi.Name));
            if (string.IsNullOrEmpty(param))
            {
                sb.AppendLine("@@" + fi.Name);
            }
            else
            {
                sb.AppendLine("@@" + fi.Name + " " + param);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds the data transfer INSERT for each base table (obj_typ "T") of the group, keyed by
        /// table name, and also for its history table when tbl_nmR is set. A table is included only
        /// if its INSERT is non-null, except under DROP_CREATE, where every base table is included
        /// and the value may be null. Tables left out are later neither backed up, dropped nor
        /// recreated by MakeScript. Dictionary.Add throws if two entries share a name.
        /// </summary>
        private Dictionary<string, string> CheckChangeTbl(List<ColDataTransfer> lstColDataTransfer, MakeScriptTyp typ)
        {
            Dictionary<string, string> rs = new Dictionary<string, string>();

            BELTETO.MelleLio.DB.FileParse.MakeObject makeObj = new BELTETO.MelleLio.DB.FileParse.MakeObject(w);

            // The list is reset on every call so leftovers from an earlier run are not reported;
            // "*" is not a column name and is never added.
            lstNoTransCol = new List<string>();
            foreach (ColDataTransfer colDt in lstColDataTransfer)
            {
                if (colDt.colNm != "*")
                {
                    lstNoTransCol.Add(colDt.colNm);
                }
            }

            List<ColDef> lstColDef;
            foreach (TableInfo ti in lstTInfo)
            {
                if (ti.obj_typ == "T")
                {
                    lstColDef = makeObj.ParseColDef(w.GetObjectSQLFileName(ti, null));
                    string str = MakeInsertSQL(ti.tbl_nm, lstColDef, lstColDataTransfer);
                    // Under RECREATE, a null INSERT means no requested column exists in this table
                    // and there is no "*" entry, so the table is left untouched.
                    if (!string.IsNullOrEmpty(str) || typ == MakeScriptTyp.DROP_CREATE)
                    {
                        rs.Add(ti.tbl_nm, str);
                        if (!string.IsNullOrEmpty(ti.tbl_nmR))
                        {
                            lstColDef = makeObj.ParseColDef(w.GetTableRSQLFileName(ti));
                            str = MakeInsertSQL(ti.tbl_nmR, lstColDef, lstColDataTransfer);
                            // The history table gets its own INSERT when a requested column
                            // matches it; otherwise it falls back to a "*" transfer, so history
                            // rows are copied column for column whenever the base table is
                            // rebuilt.
                            if (str == null)
                            {
                                str = MakeInsertSQL(ti.tbl_nmR, lstColDef, new List<ColDataTransfer> { new ColDataTransfer { colNm = "*" } });
                            }
                            rs.Add(ti.tbl_nmR, str);
                        }
                    }
                }
            }
            return rs;
        }

        /// <summary>
        /// Builds an INSERT INTO tblNm listing every column of the new definition, with SELECT
        /// values taken from the backup table. Each column copies itself by name unless the
        /// transfer list names it; then its val is inserted verbatim, or NULL when val is empty.
        /// For columns A, B, C and a transfer of B with val 0, the result is INSERT INTO T( A, B, C
        /// ) SELECT A, 0, C FROM &lt;backup of T&gt;. Returns null when no column matched and no
        /// "*" entry was given.
        /// </summary>
        private string MakeInsertSQL(string tblNm, List<ColDef> lstColDef, List<ColDataTransfer> lstColDataTransfer)
        {
            StringBuilder sb = new StringBuilder();

            List<string> lstColNm = new List<string>();
            List<string> lstVal = new List<string>();

            // ツールパラメータでinsert処理指定可能
            bool found = false;
            // A "*" entry means the table is copied even though no column is overridden.
            bool allColFlg = false;
            foreach (ColDataTransfer colDataTransfer in lstColDataTransfer)
            {
                if (colDataTransfer.colNm == "*")
                {
                    allColFlg = true;
                    break;
                }
            }

            foreach (ColDef colDef in lstColDef)
            {
                lstColNm.Add(colDef.colNm);
                ColDataTransfer colDT = GetColDataTransfer(lstColDataTransfer, colDef.colNm);
                if (colDT == null)
                {
                    lstVal.Add(colDef.colNm);
                }
                else
                {
                    found = true;
                    // Removing the matched name is how CheckChangeTbl learns which requested
                    // columns no table used.
                    if (lstNoTransCol.Contains(colDef.colNm))
                    {
                        lstNoTransCol.Remove(colDef.colNm);
                    }
                    if (string.IsNullOrEmpty(colDT.val))
                    {
                        lstVal.Add("NULL");
                    }
                    else
                    {
                        lstVal.Add(colDT.val);
                    }
                }
            }

            if (!found && !allColFlg)
            {
                return null;
            }

            sb.AppendLine("INSERT INTO " + tblNm + "(");
            sb.AppendLine("  " + string.Join(",\n  ", lstColNm.ToArray()));
            sb.AppendLine(")");
            sb.AppendLine("SELECT");
            sb.AppendLine("  " + string.Join(",\n  ", lstVal.ToArray()));
            // The source is the table named by BackupTableNm, so this INSERT has to run after
            // MakeBackupTable's CREATE TABLE AS SELECT and after the new table has been created.
            sb.AppendLine("FROM " + BackupTableNm(tblNm) + ";");
            return sb.ToString();
        }

        /// <summary>
        /// Linear search with ordinal, case-sensitive comparison, so a transfer name must match the
        /// parsed column name exactly; when names repeat, the first entry wins.
        /// </summary>
        private ColDataTransfer GetColDataTransfer(List<ColDataTransfer> lstColDataTransfer, string colNm)
        {
            foreach (ColDataTransfer colDataTransfer in lstColDataTransfer)
            {
                if (colDataTransfer.colNm == colNm)
                {
                    return colDataTransfer;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a SELECT of a literal from DUAL so the label shows up in the spooled log, where
        /// headings are off. Each call advances lineNo, so the third title for table ABC reads --
        /// [ABC] No.3 : &lt;title&gt;. With the first constructor tblNm is null and the brackets
        /// print empty.
        /// </summary>
        private string MakeLogTitle(string title)
        {
            lineNo++;
            // Oracle11gへの対応
            return "SELECT '-- [" + tblNm + "] No." + lineNo.ToString() + " : " + title + " ' FROM DUAL ;";
        }

        /// <summary>
        /// Header of Make.sql. WHENEVER SQLERROR EXIT stops at the first failing statement until
        /// the body switches to CONTINUE before the related objects. SQLBLANKLINES lets copied
        /// scripts contain blank lines inside statements, and all output is appended to Make.log.
        /// </summary>
        private string MakeScriptStart()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("WHENEVER SQLERROR EXIT SQL.SQLCODE");
            sb.AppendLine("SET SQLBLANKLINES ON;");
            sb.AppendLine("SET HEADING OFF;");
            sb.AppendLine("SET FEEDBACK OFF;");
            sb.AppendLine("SET TIMING ON;");
            sb.AppendLine("SET SERVEROUTPUT ON;");
            sb.AppendLine("set escchar @;");
            sb.AppendLine("");
            sb.AppendLine("SPOOL Make.log APPEND");
            sb.AppendLine("");
            return sb.ToString();
        }

        /// <summary>
        /// Closes the spool opened by MakeScriptStart; Make.sql is always written as start, then
        /// body, then end.
        /// </summary>
        private string MakeScriptEnd()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SPOOL OFF");
            return sb.ToString();
        }
        /// <summary>
        /// Names the backup copy of a table. With a prefix, K is escaped so DateTime formatting
        /// keeps it as a letter rather than the time zone specifier, while other specifiers still
        /// expand: BKyyyyMMdd_ gives BK, today's eight digits, an underscore, then the upper-cased
        /// table name. Without a prefix the name is BK + seq + _ + the upper-cased name. Backup,
        /// transfer, restore and trigger recovery all call this, so they agree on the name.
        /// </summary>
        private string BackupTableNm(string tblNm)
        {
            if (!string.IsNullOrEmpty(backupTableNmPrefix))
            {
                string str = backupTableNmPrefix.Replace("K", @"\K");
                return (DateTime.Today.ToString(str) + tblNm.ToUpper());
            }
            return "BK" + seq + "_" + tblNm.ToUpper();
        }

        /// <summary>
        /// Produces a commented template only: sample ALTER statements using the first table name
        /// (or my_table when the group is empty), plus one commented ALTER TABLE line per base and
        /// history table for the user to fill in. Nothing in it runs until lines are uncommented.
        /// </summary>
        private string MakeAlterTableSQL()
        {
            StringBuilder sb = new StringBuilder();
            string TName = "my_table";
            if (lstTInfo.Count > 0)
            {
                TName = lstTInfo[0].tbl_nm;
            }
            sb.AppendLine("-- EXAMPLE : ");
            sb.AppendLine("-- テーブルのCreate文を確認してください ");
            sb.AppendLine("-- ALTER TABLE " + TName + " ADD ( time_col TIMESTAMP(3) ) ;");
            sb.AppendLine("-- ALTER TABLE " + TName + " MODIFY ( char_col VARCHAR2(20 char)) ;");
            sb.AppendLine("-- ALTER TABLE " + TName + " MODIFY ( char_col NOT NULL ) ;");
            sb.AppendLine("-- ALTER TABLE " + TName + " RENAME COLUMN time_col TO date_col ;");
            sb.AppendLine("-- ALTER TABLE " + TName + " DROP (char_col) CASCADE CONSTRAINT INVALIDATE;");
            sb.AppendLine("");
            foreach (TableInfo ti in lstTInfo)
            {
                if (ti.obj_typ == "T")
                {
                    sb.AppendLine("-- ALTER TABLE " + ti.tbl_nm);
                    sb.AppendLine("");
                }
                if (!string.IsNullOrEmpty(ti.tbl_nmR))
                {
                    sb.AppendLine("-- ALTER TABLE " + ti.tbl_nmR);
                    sb.AppendLine("");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Emits the backup of one table into Make.sql and, unless backupRTrOnlyFlg is set, its
        /// reversal into sb_restore. It first prints the table's triggers and non-SYS constraints
        /// as CSV into the log. With backupRTrTyp "1" it then saves trigger statuses as
        /// &lt;backup&gt;_TR_STS. Finally it copies all rows with CREATE TABLE AS SELECT. With
        /// backupRTrOnlyFlg, only the log output and the status table are produced.
        /// </summary>
        private string MakeBackupTable(string tblNm, bool backupRTrOnlyFlg)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(MakeLogTitle(tblNm + " BACKUP"));
            sb.AppendLine(string.Format("SELECT 'TRIGGER_NAME,TABLE_NAME,STATUS' FROM DUAL;"));
            sb.AppendLine(string.Format("SELECT TRIGGER_NAME || ',' || TABLE_NAME || ',' || STATUS FROM USER_TRIGGERS WHERE TABLE_NAME = '{0}';", tblNm.ToUpper()));
            sb.AppendLine(string.Format("SELECT 'TABLE_NAME,CONSTRAINT_NAME,CONSTRAINT_TYPE,SEARCH_CONDITION' FROM DUAL;"));
            sb.AppendLine(string.Format("SELECT table_name || ',' || constraint_name || ',' || constraint_type , search_condition FROM USER_CONSTRAINTS WHERE table_name = '{0}' AND constraint_name not like 'SYS%';", tblNm.ToUpper()));
            if (backupRTrTyp == "1")
            {
                sb.AppendLine("CREATE TABLE " + BackupTableNm(tblNm) + "_TR_STS AS "
                        + string.Format("SELECT TRIGGER_NAME, TABLE_NAME, STATUS FROM USER_TRIGGERS WHERE TABLE_NAME = '{0}'", tblNm.ToUpper())
                        + ";");
            }

            if (!backupRTrOnlyFlg)
            {
                sb.AppendLine("CREATE TABLE " + BackupTableNm(tblNm) + " AS SELECT * FROM " + tblNm.ToUpper() + ";");
                // The first table backed up writes the Restore.sql header, with HEADING ON so the
                // row counts are labelled; later tables are only separated by a blank line.
                if (sb_restore.Length == 0)
                {
                    sb_restore.AppendLine("WHENEVER SQLERROR EXIT SQL.SQLCODE");
                    sb_restore.AppendLine("SET SQLBLANKLINES ON;");
                    sb_restore.AppendLine("SET HEADING ON;");
                    sb_restore.AppendLine("SET FEEDBACK OFF;");
                    sb_restore.AppendLine("SET TIMING ON;");
                    sb_restore.AppendLine("SET SERVEROUTPUT ON;");
                    sb_restore.AppendLine("set escchar @;");
                    sb_restore.AppendLine("");
                    sb_restore.AppendLine("SPOOL Restore.log APPEND");
                    sb_restore.AppendLine("");
                }
                else
                {
                    sb_restore.AppendLine("");
                }

                // Restore swaps the tables. For ABC it counts the backup rows, renames ABC to
                // TMP_ABC, renames the backup to ABC and drops TMP_ABC, so the current table
                // survives until the backup has taken its name.
                sb_restore.AppendLine(string.Format("-- {0}", tblNm.ToUpper()));
                sb_restore.AppendLine(string.Format("SELECT count(*) FROM {0};", BackupTableNm(tblNm)));
                sb_restore.AppendLine(string.Format("RENAME {0} TO TMP_{1};", tblNm.ToUpper(), tblNm.ToUpper()));
                sb_restore.AppendLine(string.Format("RENAME {0} TO {1};", BackupTableNm(tblNm), tblNm.ToUpper()));
                sb_restore.AppendLine(string.Format("DROP TABLE TMP_{0};", tblNm.ToUpper()));
            }
            return sb.ToString();
        }

        /// <summary>
        /// PL/SQL block that enables triggNm only if the saved status row says ENABLED. When no row
        /// exists it enables the trigger anyway, and any other saved status leaves the trigger
        /// unchanged. trBackupTblNm must be the _TR_STS table made by MakeBackupTable.
        /// </summary>
        private string MakeRTrRecovery(string trBackupTblNm, string triggNm)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("DECLARE");
            sb.AppendLine("\tstatus VARCHAR2(50);");
            sb.AppendLine("\tCOM_STR VARCHAR(3000);");
            sb.AppendLine("BEGIN");
            sb.AppendLine("\tCOM_STR:= '" + string.Format("ALTER TRIGGER {0} ENABLE", triggNm) + "';");
            sb.AppendLine("");
            sb.AppendLine("\tSELECT status");
            sb.AppendLine("\tINTO status");
            sb.AppendLine("\tFROM " + trBackupTblNm);
            sb.AppendLine("\tWHERE TRIGGER_NAME = '" + triggNm.ToUpper() + "';");
            sb.AppendLine("");
            sb.AppendLine("\tIF status = 'ENABLED' THEN");
            sb.AppendLine("\t\texecute immediate COM_STR;");
            sb.AppendLine("\tEND IF;");
            sb.AppendLine("EXCEPTION");
            sb.AppendLine("\tWHEN NO_DATA_FOUND THEN");
            sb.AppendLine("\t\texecute immediate COM_STR;");
            sb.AppendLine("END;");
            sb.AppendLine("");
            sb.AppendLine("/");
            sb.AppendLine("show errors;");

            return sb.ToString();
        }
        /// <summary>
        /// Recompiles the current schema; the FALSE argument asks COMPILE_SCHEMA to recompile only
        /// invalid objects.
        /// </summary>
        private string MakeRecompile()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(MakeLogTitle("DBMS_UTILITY.COMPILE_SCHEMA"));
            sb.AppendLine("EXEC DBMS_UTILITY.COMPILE_SCHEMA(SYS_CONTEXT('USERENV','CURRENT_SCHEMA'),FALSE);");
            return sb.ToString();
        }
        /// <summary>
        /// Unconditional enable of one trigger, preceded by its own numbered log title.
        /// </summary>
        private string MakeAlterHistoryTriggENABLE(string triggNm)
        {
            string sql = string.Format("ALTER TRIGGER {0} ENABLE", triggNm);
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(MakeLogTitle(sql));
            sb.AppendLine(sql + ";");
            return sb.ToString();
        }

        /// <summary>
        /// Emits a fixed call to MAPA_MASTER.P_MST_CTL_BATCH; MakeScript adds it only for groups
        /// whose g_tbl_nm starts with MAM_.
        /// </summary>
        private string MakeRunMST_CTL_BATCH()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(MakeLogTitle("EXEC MAPA_MASTER.P_MST_CTL_BATCH"));
            sb.AppendLine("EXEC MAPA_MASTER.P_MST_CTL_BATCH;");
            return sb.ToString();
        }

        /// <summary>
        /// Inserts the caller's text verbatim after a log title, so the text must already be a
        /// complete SQL*Plus command with its own terminator.
        /// </summary>
        private string MakeRunUserDefProess(string process)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(MakeLogTitle(process));
            sb.AppendLine(process);
            return sb.ToString();
        }

        /// <summary>
        /// Drops a table after deleting its rows from FCM_DELETE_BINARY and, for names ending in _R
        /// after upper-casing, from FCM_HISTORY_TABLE. CASCADE CONSTRAINTS also removes foreign
        /// keys of other tables that point at it.
        /// </summary>
        private string MakeDropTable(string tblNm)
        {
            tblNm = tblNm.ToUpper();
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(MakeLogTitle(tblNm + " DROP"));
            if (tblNm.EndsWith("_R"))
            {
                sb.AppendLine("DELETE FCM_HISTORY_TABLE WHERE HISTORY_TABLE_NAME = '" + tblNm + "';");
            }
            sb.AppendLine("DELETE FCM_DELETE_BINARY WHERE TABLE_NAME = '" + tblNm + "';");
            sb.AppendLine("DROP TABLE " + tblNm + " CASCADE CONSTRAINTS;");
            return sb.ToString();
        }

        /// <summary>
        /// Prints a catalog header only when the catalog changes, and a step header only when the
        /// step changes, compared against priorExeStep. This is why the phases keep their steps
        /// contiguous, such as all history tables after all base tables.
        /// </summary>
        private void MakeScriptTitle(StringBuilder sb, AlterTabStep exeStep)
        {
            if (priorExeStep == null || priorExeStep.catalogId != exeStep.catalogId)
            {
                sb.AppendLine("-- ****** " + AlterTabStep.GetCatalogNm(exeStep.catalogId) + " ******");
            }

            if (priorExeStep == null || priorExeStep.stepId != exeStep.stepId)
            {
                sb.AppendLine("-- *** " + AlterTabStep.GetExeStep(exeStep.stepId) + " ***");
            }
            priorExeStep = exeStep;
        }
        /// <summary>
        /// Last step seen by MakeScriptTitle; it is never reset, so a second MakeScript call on the
        /// same instance can omit a header that matches the previous call's last step.
        /// </summary>
        private AlterTabStep priorExeStep;

        /// <summary>
        /// Adds one view script step when the source file exists and returns without a step
        /// otherwise. kbn null means the plain view; "S" and "U" are passed to GetObjectSQLFileName
        /// and suffix the step name with _$S or _$U. The remark on plain views is set only when
        /// IsMC702AndAfter is false and more than one view is queued.
        /// </summary>
        private void OutputViewScript(List<AlterTabStep> lstAlterTblStep, AlterTabStep.Catalog catalogId, AlterTabStep.ExeStep stepId, StringBuilder sbScript, List<TableInfo> lstInfoDesc, TableInfo ti, string kbn)
        {
            FileInfo fiSQL = CopyFile(w.GetObjectSQLFileName(ti, kbn));
            if (fiSQL == null)
            {
                return;
            }

            AlterTabStep exeStep = new AlterTabStep();
            lstAlterTblStep.Add(exeStep);
            exeStep.catalogId = catalogId;
            exeStep.stepId = stepId;
            if (string.IsNullOrEmpty(kbn))
            {
                exeStep.objNm = ti.tbl_nm;
            }
            else
            {
                exeStep.objNm = ti.tbl_nm + "_$" + kbn;
            }
            if (string.IsNullOrEmpty(kbn) && !w.IsMC702AndAfter() && lstInfoDesc.Count > 1)
            {
                exeStep.remark = "ビューの実行順序を確認。";
            }
            else
            {
                if (kbn == "S")
                {
                    exeStep.remark = "検索ビュー";
                }
                else if (kbn == "U")
                {
                    exeStep.remark = "更新ビュー";
                }
            }
            exeStep.scriptNm = fiSQL.Name;
            MakeScriptTitle(sbScript, exeStep);
            sbScript.AppendLine(MakeRunSQLCmmd(fiSQL));
        }

        /// <summary>
        /// Script生成（再作成）
        /// </summary>
        /// <param name="sqlNms"></param>
        /// <returns></returns>
        public List<AlterTabStep> MakeScript(List<string> sqlNms)
        {
            // Builds Make.sql from SQL files already in scriptDir, in the given order, all under
            // the ExeSQL catalog with no step, and ends with COMMIT.
            List<AlterTabStep> lstAlterTblStep = new List<AlterTabStep>();

            AlterTabStep.Catalog catalogId;
            AlterTabStep.ExeStep stepId;
            AlterTabStep exeStep;

            StringBuilder sbScript = new StringBuilder();

            catalogId = AlterTabStep.Catalog.ExeSQL;
            stepId = AlterTabStep.ExeStep.None;
            foreach (string sqlNm in sqlNms)
            {
                exeStep = new AlterTabStep();
                lstAlterTblStep.Add(exeStep);
                exeStep.catalogId = catalogId;
                exeStep.stepId = stepId;
                exeStep.objNm = sqlNm;

                // Files are looked up in scriptDir by name. A file whose detected encoding is
                // neither US-ASCII nor outputEncode is rewritten in outputEncode, so SQL*Plus
                // reads every called file the same way.
                FileInfo fiSQL = new FileInfo(Path.Combine(scriptDir.FullName, sqlNm));
                Encoding encodingOld = StringTools.GetEncoding(fiSQL);
                if (encodingOld.EncodingName != "US-ASCII" && encodingOld.EncodingName != w.outputEncode.EncodingName)
                {
                    string str = StringTools.ReadAllText(fiSQL.FullName);
                    File.WriteAllText(fiSQL.FullName, str, w.outputEncode);
                }

                exeStep.scriptNm = fiSQL.Name;
                MakeScriptTitle(sbScript, exeStep);
                sbScript.AppendLine(MakeRunSQLCmmd(fiSQL));
            }



            sbScript.AppendLine("");
            // COMMIT makes the rows changed by the called scripts permanent before the spool
            // closes.
            sbScript.AppendLine("COMMIT;");
            sbScript.AppendLine("");

            File.WriteAllText(scriptFInfo.FullName, MakeScriptStart() + sbScript.ToString() + MakeScriptEnd(), w.outputEncode);
            return lstAlterTblStep;
        }

        /// <summary>
        /// Script生成
        /// </summary>
        /// <param name="typ"></param>
        /// <param name="lstColDataTransfer"></param>
        /// <returns></returns>
        public List<AlterTabStep> MakeScript(MakeScriptTyp typ, List<ColDataTransfer> lstColDataTransfer, string afterProess)
        {
            // Builds Make.sql for one table group in a fixed phase order, and Restore.sql when
            // backups were made. typ selects the phases: ALTER writes a template, RECREATE backs
            // up, drops, recreates and copies data back, DROP_CREATE drops and recreates without
            // copying, CREATE only creates, and DROP runs the backup and drop phases.
            // lstColDataTransfer is read only for RECREATE and DROP_CREATE, and afterProess is raw
            // SQL run after post-processing.
            List<AlterTabStep> lstAlterTblStep = new List<AlterTabStep>();

            AlterTabStep.Catalog catalogId;
            AlterTabStep.ExeStep stepId;
            AlterTabStep exeStep;

            StringBuilder sbScript = new StringBuilder();

            // History triggers that get an explicit enable in post-processing; they are then
            // excluded from status recovery and from blanket enabling.
            List<string> lstRTrName = new List<string>();

            /////////////////////
            // データ保障前処理
            Dictionary<string, string> dicInsertSQLs = null;
            // The transfer dictionary doubles as the set of tables to rebuild. It stays null for
            // CREATE, ALTER and DROP, and later phases test for null to tell those modes apart.
            if (typ == MakeScriptTyp.RECREATE || typ == MakeScriptTyp.DROP_CREATE)
            {
                dicInsertSQLs = CheckChangeTbl(lstColDataTransfer, typ);
            }

            /////////////////////
            // 元数ファイル
            if (typ == MakeScriptTyp.ALTER)
            {
                catalogId = AlterTabStep.Catalog.AlterTable;
                stepId = AlterTabStep.ExeStep.Table;
                exeStep = new AlterTabStep();
                lstAlterTblStep.Add(exeStep);
                exeStep.catalogId = catalogId;
                exeStep.stepId = stepId;
                exeStep.objNm = "～";
                exeStep.remark = "ALERT文を作成してください。";
                // The template file is named after the first entry's g_tbl_nm, so lstTInfo must
                // hold at least one entry.
                FileInfo fiTemplate = GetSQLFileInfo(lstTInfo[0].g_tbl_nm + ".alter.sql");
                File.WriteAllText(fiTemplate.FullName, MakeAlterTableSQL(), w.outputEncode);
                exeStep.scriptNm = fiTemplate.Name;
                MakeScriptTitle(sbScript, exeStep);
                sbScript.AppendLine(MakeRunSQLCmmd(fiTemplate));
            }

            /////////////////////
            // パックアップ
            if (typ == MakeScriptTyp.RECREATE || typ == MakeScriptTyp.DROP)
            {
                catalogId = AlterTabStep.Catalog.DataBackup;
                // Two passes emit base tables first and history (_R) tables second, keeping each
                // step header contiguous. Under DROP the dictionary is null, so the loop exits at
                // once.
                for (int i = 0; i < 2; i++)
                {
                    if (dicInsertSQLs == null)
                    {
                        break;
                    }
                    foreach (KeyValuePair<string, string> kv in dicInsertSQLs)
                    {
                        if (i == 0)
                        {
                            if (kv.Key.EndsWith("_R"))
                            {
                                continue;
                            }
                            stepId = AlterTabStep.ExeStep.Table;
                        }
                        else
                        {
                            if (!kv.Key.EndsWith("_R"))
                            {
                                continue;
                            }
                            stepId = AlterTabStep.ExeStep.RTable;
                        }
                        exeStep = new AlterTabStep();
                        lstAlterTblStep.Add(exeStep);
                        exeStep.catalogId = catalogId;
                        exeStep.stepId = stepId;
                        exeStep.objNm = kv.Key;

                        MakeScriptTitle(sbScript, exeStep);

                        // The backup is placed before the drop below, and the same call also feeds
                        // sb_restore.
                        sbScript.AppendLine(MakeBackupTable(kv.Key, false));
                    }
                }

            }



            /////////////////////
            // ドロップ処理
            if (typ == MakeScriptTyp.RECREATE || typ == MakeScriptTyp.DROP || typ == MakeScriptTyp.DROP_CREATE || typ == MakeScriptTyp.ALTER)
            {
                catalogId = AlterTabStep.Catalog.Drop;

                // Same two-pass order as the backup, so all base tables are dropped before any
                // history table.
                for (int i = 0; i < 2; i++)
                {
                    if (dicInsertSQLs != null)
                    {
                        foreach (KeyValuePair<string, string> kv in dicInsertSQLs)
                        {
                            if (i == 0)
                            {
                                if (kv.Key.EndsWith("_R"))
                                {
                                    continue;
                                }
                                stepId = AlterTabStep.ExeStep.Table;
                            }
                            else
                            {
                                if (!kv.Key.EndsWith("_R"))
                                {
                                    continue;
                                }
                                stepId = AlterTabStep.ExeStep.RTable;
                            }
                            exeStep = new AlterTabStep();
                            lstAlterTblStep.Add(exeStep);
                            exeStep.catalogId = catalogId;
                            exeStep.stepId = stepId;
                            exeStep.objNm = kv.Key;

                            MakeScriptTitle(sbScript, exeStep);

                            sbScript.AppendLine(MakeDropTable(kv.Key));
                        }
                    }
                }
                // With status backup on, base tables that are not being rebuilt still get their
                // trigger statuses saved, so the recovery step at the end can read their _TR_STS
                // table.
                if (backupRTrTyp == "1")
                {
                    foreach (TableInfo ti in lstTInfo)
                    {
                        if (string.Equals(ti.obj_typ, "T", StringComparison.CurrentCultureIgnoreCase))
                        {
                            if (dicInsertSQLs == null || !dicInsertSQLs.ContainsKey(ti.tbl_nm))
                            {
                                exeStep = new AlterTabStep();
                                lstAlterTblStep.Add(exeStep);
                                exeStep.catalogId = AlterTabStep.Catalog.TrStsBackup;
                                exeStep.stepId = AlterTabStep.ExeStep.Table;
                                exeStep.objNm = ti.tbl_nm;

                                MakeScriptTitle(sbScript, exeStep);

                                sbScript.AppendLine(MakeBackupTable(ti.tbl_nm, true));
                            }
                        }
                    }
                }

                // Objects of type G are dropped only when the dictionary is null or empty, for
                // example under ALTER, under DROP, or when RECREATE matched no table.
                if (dicInsertSQLs == null || dicInsertSQLs.Count == 0)
                {
                    foreach (TableInfo ti in lstTInfo)
                    {
                        if (ti.obj_typ == "G")
                        {
                            exeStep = new AlterTabStep();
                            lstAlterTblStep.Add(exeStep);
                            exeStep.catalogId = catalogId;
                            exeStep.stepId = AlterTabStep.ExeStep.Table;
                            exeStep.objNm = ti.tbl_nm;

                            MakeScriptTitle(sbScript, exeStep);

                            sbScript.AppendLine(MakeDropTable(ti.tbl_nm));
                        }
                    }
                }

            }

            if (typ == MakeScriptTyp.CREATE ||
                typ == MakeScriptTyp.RECREATE ||
                typ == MakeScriptTyp.DROP_CREATE)
            {
                /////////////////////
                // 作成処理
                catalogId = AlterTabStep.Catalog.CreateTable;
                stepId = AlterTabStep.ExeStep.Table;
                // Base tables are created when the dictionary is null (CREATE) or names them; G
                // objects are created every time this phase runs.
                foreach (TableInfo ti in lstTInfo)
                {
                    if (ti.obj_typ == "T")
                    {
                        if (dicInsertSQLs == null || dicInsertSQLs.ContainsKey(ti.tbl_nm))
                        {
                            exeStep = new AlterTabStep();
                            lstAlterTblStep.Add(exeStep);
                            exeStep.catalogId = catalogId;
                            exeStep.stepId = stepId;
                            exeStep.objNm = ti.tbl_nm;
                            FileInfo fiSQL = CopyFile(w.GetObjectSQLFileName(ti, null));
                            exeStep.scriptNm = fiSQL.Name;
                            MakeScriptTitle(sbScript, exeStep);
                            sbScript.AppendLine(MakeRunSQLCmmd(fiSQL));
                        }
                    }
                    if (ti.obj_typ == "G")
                    {
                        exeStep = new AlterTabStep();
                        lstAlterTblStep.Add(exeStep);
                        exeStep.catalogId = catalogId;
                        exeStep.stepId = stepId;
                        exeStep.objNm = ti.tbl_nm;
                        FileInfo fiSQL = CopyFile(w.GetObjectSQLFileName(ti, null));
                        exeStep.scriptNm = fiSQL.Name;
                        MakeScriptTitle(sbScript, exeStep);
                        sbScript.AppendLine(MakeRunSQLCmmd(fiSQL));
                    }
                }
                // History tables are created after all base tables, with the same selection rule
                // applied to tbl_nmR.
                stepId = AlterTabStep.ExeStep.RTable;
                foreach (TableInfo ti in lstTInfo)
                {
                    if (!string.IsNullOrEmpty(ti.tbl_nmR))
                    {
                        if (dicInsertSQLs == null || dicInsertSQLs.ContainsKey(ti.tbl_nmR))
                        {
                            exeStep = new AlterTabStep();
                            lstAlterTblStep.Add(exeStep);
                            exeStep.catalogId = catalogId;
                            exeStep.stepId = stepId;
                            exeStep.objNm = ti.tbl_nmR;
                            FileInfo fiSQL = CopyFile(w.GetTableRSQLFileName(ti));
                            exeStep.scriptNm = fiSQL.Name;
                            MakeScriptTitle(sbScript, exeStep);
                            sbScript.AppendLine(MakeRunSQLCmmd(fiSQL));
                        }
                    }
                }

                /////////////////////
                // 転送処理
                if (typ == MakeScriptTyp.RECREATE && dicInsertSQLs.Count > 0)
                {
                    // Data is copied back only under RECREATE. Each INSERT is written to
                    // <table>.data.sql and run, base tables first and history tables second.
                    catalogId = AlterTabStep.Catalog.TransferData;
                    for (int i = 0; i < 2; i++)
                    {
                        foreach (KeyValuePair<string, string> kv in dicInsertSQLs)
                        {
                            if (i == 0)
                            {
                                if (kv.Key.EndsWith("_R"))
                                {
                                    continue;
                                }
                                stepId = AlterTabStep.ExeStep.Table;
                            }
                            else
                            {
                                if (!kv.Key.EndsWith("_R"))
                                {
                                    continue;
                                }
                                stepId = AlterTabStep.ExeStep.RTable;
                            }
                            exeStep = new AlterTabStep();
                            lstAlterTblStep.Add(exeStep);
                            exeStep.catalogId = catalogId;
                            exeStep.stepId = stepId;
                            exeStep.objNm = kv.Key;

                            FileInfo fi = GetSQLFileInfo(kv.Key + ".data.sql");
                            File.WriteAllText(fi.FullName, kv.Value, w.outputEncode);
                            exeStep.scriptNm = fi.Name;
                            MakeScriptTitle(sbScript, exeStep);

                            sbScript.AppendLine(MakeRunSQLCmmd(fi));
                        }
                    }

                }


                /////////////////////
                // 制約作成
                stepId = AlterTabStep.ExeStep.Constraint;
                // Constraint scripts run after the data transfer; tables without a constraint file
                // get no step.
                foreach (TableInfo ti in lstTInfo)
                {
                    if (ti.obj_typ == "T")
                    {
                        if (dicInsertSQLs == null || dicInsertSQLs.ContainsKey(ti.tbl_nm))
                        {
                            FileInfo fiSQL = CopyFile(w.GetConstraintSQLFileName(ti));
                            if (fiSQL != null)
                            {
                                exeStep = new AlterTabStep();
                                lstAlterTblStep.Add(exeStep);
                                exeStep.catalogId = catalogId;
                                exeStep.stepId = stepId;
                                exeStep.objNm = ti.tbl_nm;
                                exeStep.scriptNm = fiSQL.Name;
                                MakeScriptTitle(sbScript, exeStep);
                                sbScript.AppendLine(MakeRunSQLCmmd(fiSQL));
                            }
                        }
                    }
                }
            }

            if (typ == MakeScriptTyp.CREATE ||
                typ == MakeScriptTyp.RECREATE ||
                typ == MakeScriptTyp.ALTER ||
                typ == MakeScriptTyp.DROP_CREATE)
            {
                // From here on SQL errors no longer end the run, so a failing view, comment,
                // trigger or index script is logged and the remaining steps still execute.
                sbScript.AppendLine("WHENEVER SQLERROR CONTINUE");
                sbScript.AppendLine("");

                catalogId = AlterTabStep.Catalog.CreateRelatedObject;
                stepId = AlterTabStep.ExeStep.View;

                // Views (type V) run in ascending exe_order, with ties broken by descending name.
                // The object named by v_nmV of the last such view is looked up in the workspace
                // and appended at the end, both here and to lstTInfo, so the later phases process
                // it too.
                List<TableInfo> lstInfoDesc = new List<TableInfo>();
                TableInfo vTableInfo = null;
                foreach (TableInfo ti in lstTInfo)
                {
                    if (ti.obj_typ == "V")
                    {
                        lstInfoDesc.Add(ti);
                        if (!string.IsNullOrEmpty(ti.v_nmV))
                        {
                            vTableInfo = w.oEntity.dictTableInfo[ti.v_nmV];
                        }
                    }
                }

                lstInfoDesc = lstInfoDesc.OrderBy(i => i.exe_order).ThenByDescending(i => i.tbl_nm).ToList();
                if (vTableInfo != null)
                {
                    lstInfoDesc.Add(vTableInfo);
                    lstTInfo.Add(vTableInfo);
                }

                foreach (TableInfo ti in lstInfoDesc)
                {
                    // Under IsMC702AndAfter, the S and U variants of each view run before its
                    // plain form.
                    if (w.IsMC702AndAfter())
                    {
                        OutputViewScript(lstAlterTblStep, catalogId, stepId, sbScript, lstInfoDesc, ti, "S");
                        OutputViewScript(lstAlterTblStep, catalogId, stepId, sbScript, lstInfoDesc, ti, "U");
                    }
                    OutputViewScript(lstAlterTblStep, catalogId, stepId, sbScript, lstInfoDesc, ti, null);
                }

                /////////////////////
                // コメント作成
                stepId = AlterTabStep.ExeStep.Comment;
                // Each object with a cmmt entry gets its comment script, copied through
                // CopyCommentSQLFile rather than CopyFile. scriptNm is set to cmmt first and then
                // replaced by the copied file name.
                foreach (TableInfo ti in lstTInfo)
                {
                    if (!string.IsNullOrEmpty(ti.cmmt))
                    {
                        exeStep = new AlterTabStep();
                        lstAlterTblStep.Add(exeStep);
                        exeStep.catalogId = catalogId;
                        exeStep.stepId = stepId;
                        exeStep.objNm = ti.tbl_nm;
                        exeStep.scriptNm = ti.cmmt;
                        FileInfo fiSQL = CopyCommentSQLFile(w.GetCommentSQLFileName(ti));
                        exeStep.scriptNm = fiSQL.Name;
                        MakeScriptTitle(sbScript, exeStep);
                        sbScript.AppendLine(MakeRunSQLCmmd(fiSQL));
                    }
                }

                /////////////////////
                // キー表作成
                stepId = AlterTabStep.ExeStep.KeyTable;
                // Key tables are dropped by an inline PL/SQL block if USER_TABLES already lists
                // them, then recreated, so the step also works where the key table exists. This
                // step writes its own log title and @@ call instead of using MakeRunSQLCmmd.
                foreach (TableInfo ti in lstTInfo)
                {
                    if (!string.IsNullOrEmpty(ti.tbl_nmK))
                    {
                        exeStep = new AlterTabStep();
                        lstAlterTblStep.Add(exeStep);
                        exeStep.catalogId = catalogId;
                        exeStep.stepId = stepId;
                        exeStep.objNm = ti.tbl_nmK;
                        FileInfo fiSQL = CopyFile(w.GetTableKeySQLFileName(ti));
                        exeStep.scriptNm = fiSQL.Name;
                        MakeScriptTitle(sbScript, exeStep);
                        sbScript.AppendLine(MakeLogTitle("Run " + fiSQL.Name));
                        sbScript.AppendLine("DECLARE");
                        sbScript.AppendLine("  v_tbl_nm VARCHAR2(128) := '" + ti.tbl_nmK + "';");
                        sbScript.AppendLine("  v_cnt      NUMBER;");
                        sbScript.AppendLine("BEGIN");
                        sbScript.AppendLine("  SELECT COUNT(*) INTO v_cnt FROM USER_TABLES WHERE TABLE_NAME = UPPER(v_tbl_nm);");
                        sbScript.AppendLine("  IF v_cnt > 0 THEN");
                        sbScript.AppendLine("    EXECUTE IMMEDIATE 'DROP TABLE ' || v_tbl_nm;");
                        sbScript.AppendLine("  END IF;");
                        sbScript.AppendLine("END;");
                        sbScript.AppendLine("/");
                        sbScript.AppendLine("");
                        sbScript.AppendLine("@@" + fiSQL.Name);
                    }
                }

                /////////////////////
                // キートリガーー作成
                stepId = AlterTabStep.ExeStep.KTrigger;
                // Key, update, logical-delete and history triggers follow one pattern: each object
                // naming such a trigger gets its script copied and called, one phase per trigger
                // kind.
                foreach (TableInfo ti in lstTInfo)
                {
                    if (!string.IsNullOrEmpty(ti.tri_k_nm))
                    {
                        exeStep = new AlterTabStep();
                        lstAlterTblStep.Add(exeStep);
                        exeStep.catalogId = catalogId;
                        exeStep.stepId = stepId;
                        exeStep.objNm = ti.tri_k_nm;
                        FileInfo fiSQL = CopyFile(w.GetTriggerKSQLFileName(ti));
                        exeStep.scriptNm = fiSQL.Name;
                        MakeScriptTitle(sbScript, exeStep);
                        sbScript.AppendLine(MakeRunSQLCmmd(fiSQL));
                    }
                }

                /////////////////////
                // 更新トリガー作成
                stepId = AlterTabStep.ExeStep.UTrigger;
                foreach (TableInfo ti in lstTInfo)
                {
                    bool isPObj = false;
                    // Update triggers are skipped for objects that IsPObj reports as true against
                    // the workspace's table dictionary.
                    if (ti.IsPObj(w.oEntity.dictTableInfo) && !string.IsNullOrEmpty(ti.tri_u_nm))
                    {
                        isPObj = true;
                    }
                    if (!isPObj && !string.IsNullOrEmpty(ti.tri_u_nm))
                    {
                        exeStep = new AlterTabStep();
                        lstAlterTblStep.Add(exeStep);
                        exeStep.catalogId = catalogId;
                        exeStep.stepId = stepId;
                        exeStep.objNm = ti.tri_u_nm;
                        FileInfo fiSQL = CopyFile(w.GetTriggerUSQLFileName(ti));
                        exeStep.scriptNm = fiSQL.Name;
                        MakeScriptTitle(sbScript, exeStep);
                        sbScript.AppendLine(MakeRunSQLCmmd(fiSQL));
                    }
                }

                /////////////////////
                // 論理削除トリガー作成
                stepId = AlterTabStep.ExeStep.LTrigger;
                foreach (TableInfo ti in lstTInfo)
                {
                    if (!string.IsNullOrEmpty(ti.tri_l_nm))
                    {
                        exeStep = new AlterTabStep();
                        lstAlterTblStep.Add(exeStep);
                        exeStep.catalogId = catalogId;
                        exeStep.stepId = stepId;
                        exeStep.objNm = ti.tri_l_nm;
                        FileInfo fiSQL = CopyFile(w.GetTriggerLSQLFileName(ti));
                        exeStep.scriptNm = fiSQL.Name;
                        MakeScriptTitle(sbScript, exeStep);
                        sbScript.AppendLine(MakeRunSQLCmmd(fiSQL));
                    }
                }


                /////////////////////
                // 履歴トリガー作成
                stepId = AlterTabStep.ExeStep.RTrigger;
                foreach (TableInfo ti in lstTInfo)
                {
                    if (!string.IsNullOrEmpty(ti.tri_r_nm))
                    {
                        exeStep = new AlterTabStep();
                        lstAlterTblStep.Add(exeStep);
                        exeStep.catalogId = catalogId;
                        exeStep.stepId = stepId;
                        exeStep.objNm = ti.tri_r_nm;

                        // History triggers that IsDEFWHistoryTrigg accepts are collected for the
                        // explicit enable in post-processing; every history trigger step carries
                        // the same remark.
                        if (w.oEntity.IsDEFWHistoryTrigg(ti.tri_r_nm))
                        {
                            lstRTrName.Add(ti.tri_r_nm);
                        }

                        exeStep.remark = "実行後履歴トリガーの状態が無効となる。";

                        FileInfo fiSQL = CopyFile(w.GetTriggerRSQLFileName(ti));
                        exeStep.scriptNm = fiSQL.Name;
                        MakeScriptTitle(sbScript, exeStep);
                        sbScript.AppendLine(MakeRunSQLCmmd(fiSQL));
                    }
                }

                /////////////////////
                // 削除トリガー作成
                stepId = AlterTabStep.ExeStep.DTrigger;
                // The delete trigger script comes from GetTriggerDSQLFileName, which takes no
                // table. It is therefore added once, for the first object with tri_d_nm, and the
                // loop then breaks. When IsMC702AndAfter is false, it is called with a log file
                // name argument.
                foreach (TableInfo ti in lstTInfo)
                {
                    if (!string.IsNullOrEmpty(ti.tri_d_nm))
                    {
                        exeStep = new AlterTabStep();
                        lstAlterTblStep.Add(exeStep);
                        exeStep.catalogId = catalogId;
                        exeStep.stepId = stepId;
                        exeStep.objNm = ti.tri_d_nm;
                        FileInfo fiSQL = CopyFile(w.GetTriggerDSQLFileName());
                        exeStep.scriptNm = fiSQL.Name;
                        if (w.IsMC702AndAfter())
                        {
                            MakeScriptTitle(sbScript, exeStep);
                            sbScript.AppendLine(MakeRunSQLCmmd(fiSQL));
                        }
                        else
                        {
                            exeStep.remark = "単一SQLスクリプトマージ対応外";
                            MakeScriptTitle(sbScript, exeStep);
                            sbScript.AppendLine(MakeRunSQLCmmd(fiSQL, "makeDtTrigg_ma.log"));
                        }
                        break;
                    }
                }

                /////////////////////
                // Uniqueインデックス作成
                stepId = AlterTabStep.ExeStep.Unique;
                // For each base table, a file named <table>_unique.sql in the TABLE folder of its
                // Oracle SQL directory becomes a step. If that folder is missing, the whole loop
                // stops, so later tables are not checked either.
                foreach (TableInfo ti in lstTInfo)
                {
                    if (string.Equals(ti.obj_typ, "T", StringComparison.CurrentCultureIgnoreCase))
                    {
                        MCDBDir mcDir = new MCDBDir(w.MCVer);
                        string name = ti.tbl_nm + "_unique.sql";
                        string indexSQLDir = Path.Combine(DBParam_R702.GetOracle_sqlfile_Dir(w, ti.projID, ti.subProjID), mcDir.TABLE);
                        if (!Directory.Exists(indexSQLDir))
                        {
                            break;
                        }

                        string[] strFiles = Directory.GetFiles(indexSQLDir, name);
                        foreach (string strFile in strFiles)
                        {
                            exeStep = new AlterTabStep();
                            lstAlterTblStep.Add(exeStep);
                            exeStep.catalogId = catalogId;
                            exeStep.stepId = stepId;
                            exeStep.objNm = ti.tbl_nm;

                            FileInfo fiSQL = CopyFile(strFile);
                            exeStep.scriptNm = fiSQL.Name;

                            MakeScriptTitle(sbScript, exeStep);

                            sbScript.AppendLine(MakeRunSQLCmmd(fiSQL));
                        }
                    }
                }

                /////////////////////
                // Check制約作成
                stepId = AlterTabStep.ExeStep.Check;
                // Check constraint files matching <table>_CK*.sql in the CHECK folder each become
                // a step, in the order Directory.GetFiles returns them; a missing folder again
                // ends the loop for all remaining tables.
                foreach (TableInfo ti in lstTInfo)
                {
                    if (string.Equals(ti.obj_typ, "T", StringComparison.CurrentCultureIgnoreCase))
                    {
                        MCDBDir mcDir = new MCDBDir(w.MCVer);
                        string name = ti.tbl_nm + "_CK*.sql";
                        string indexSQLDir = Path.Combine(DBParam_R702.GetOracle_sqlfile_Dir(w, ti.projID, ti.subProjID), mcDir.CHECK);
                        if (!Directory.Exists(indexSQLDir))
                        {
                            break;
                        }

                        string[] strFiles = Directory.GetFiles(indexSQLDir, name);
                        foreach (string strFile in strFiles)
                        {
                            exeStep = new AlterTabStep();
                            lstAlterTblStep.Add(exeStep);
                            exeStep.catalogId = catalogId;
                            exeStep.stepId = stepId;
                            exeStep.objNm = ti.tbl_nm;

                            FileInfo fiSQL = CopyFile(strFile);
                            exeStep.scriptNm = fiSQL.Name;

                            MakeScriptTitle(sbScript, exeStep);

                            sbScript.AppendLine(MakeRunSQLCmmd(fiSQL));
                        }
                    }
                }
            }

            /////////////////////
            // 後処理
            catalogId = AlterTabStep.Catalog.Postprocessing;

            // Post-processing runs for every typ. Each collected history trigger gets an
            // unconditional ALTER TRIGGER ENABLE, and each such step writes two log titles: one
            // with the step name and one with the SQL.
            if (lstRTrName.Count > 0)
            {
                foreach (string rTrName in lstRTrName)
                {
                    stepId = AlterTabStep.ExeStep.DEFWHistoryTriggENABLE;
                    exeStep = new AlterTabStep();
                    lstAlterTblStep.Add(exeStep);
                    exeStep.catalogId = catalogId;
                    exeStep.stepId = stepId;
                    exeStep.objNm = rTrName;

                    MakeScriptTitle(sbScript, exeStep);

                    sbScript.AppendLine(MakeLogTitle(AlterTabStep.GetExeStep(exeStep.stepId)));
                    sbScript.AppendLine(MakeAlterHistoryTriggENABLE(rTrName));
                }
            }

            // With status backup "1" and any typ other than CREATE or DROP_CREATE, each remaining
            // history trigger is restored from <backup>_TR_STS through MakeRTrRecovery. Under
            // CREATE and DROP_CREATE no status table was saved, so with "1" they are simply
            // enabled, as with "2". Triggers in lstRTrName are skipped in both branches because
            // they were enabled above.
            if (backupRTrTyp == "1" && typ != MakeScriptTyp.CREATE && typ != MakeScriptTyp.DROP_CREATE)
            {
                stepId = AlterTabStep.ExeStep.RTrigger_STS_RECOVERY;
                foreach (TableInfo ti in lstTInfo)
                {
                    if (!string.IsNullOrEmpty(ti.tri_r_nm) && !lstRTrName.Contains(ti.tri_r_nm))
                    {
                        stepId = AlterTabStep.ExeStep.RTrigger_STS_RECOVERY;
                        exeStep = new AlterTabStep();
                        lstAlterTblStep.Add(exeStep);
                        exeStep.catalogId = catalogId;
                        exeStep.stepId = stepId;
                        exeStep.objNm = ti.tri_r_nm;

                        MakeScriptTitle(sbScript, exeStep);

                        sbScript.AppendLine(MakeLogTitle(AlterTabStep.GetExeStep(exeStep.stepId)));
                        sbScript.AppendLine(MakeRTrRecovery(BackupTableNm(ti.tbl_nm) + "_TR_STS", ti.tri_r_nm));
                    }
                }

            }
            else if (backupRTrTyp == "2" || (backupRTrTyp == "1" && (typ == MakeScriptTyp.CREATE || typ == MakeScriptTyp.DROP_CREATE)))
            {
                stepId = AlterTabStep.ExeStep.RTrigger_STS_ENABLE;
                foreach (TableInfo ti in lstTInfo)
                {
                    if (!string.IsNullOrEmpty(ti.tri_r_nm) && !lstRTrName.Contains(ti.tri_r_nm))
                    {
                        stepId = AlterTabStep.ExeStep.RTrigger_STS_ENABLE;
                        exeStep = new AlterTabStep();
                        lstAlterTblStep.Add(exeStep);
                        exeStep.catalogId = catalogId;
                        exeStep.stepId = stepId;
                        exeStep.objNm = ti.tri_r_nm;

                        MakeScriptTitle(sbScript, exeStep);

                        sbScript.AppendLine(MakeLogTitle(AlterTabStep.GetExeStep(exeStep.stepId)));
                        sbScript.AppendLine(MakeAlterHistoryTriggENABLE(ti.tri_r_nm));
                    }
                }

            }

            /////////////////////
            // パック処理
            if (lstTInfo[0].g_tbl_nm.StartsWith("MAM_"))
            {
                // Groups whose g_tbl_nm starts with MAM_ also run the fixed batch procedure, again
                // with two log titles.
                stepId = AlterTabStep.ExeStep.MST_CTL_BATCH;
                exeStep = new AlterTabStep();
                lstAlterTblStep.Add(exeStep);
                exeStep.catalogId = catalogId;
                exeStep.stepId = stepId;
                exeStep.objNm = "MAPA_MASTER.P_MST_CTL_BATCH";

                MakeScriptTitle(sbScript, exeStep);

                sbScript.AppendLine(MakeLogTitle(AlterTabStep.GetExeStep(exeStep.stepId))); //MAM処理
                sbScript.AppendLine(MakeRunMST_CTL_BATCH()); //MAM処理
            }


            // Caller text runs after all generated steps but before recompiling, so objects it
            // invalidates are recompiled as well.
            if (!string.IsNullOrEmpty(afterProess))
            {
                stepId = AlterTabStep.ExeStep.AfterProcess;
                exeStep = new AlterTabStep();
                lstAlterTblStep.Add(exeStep);
                exeStep.catalogId = catalogId;
                exeStep.stepId = stepId;
                exeStep.objNm = afterProess;

                MakeScriptTitle(sbScript, exeStep);

                sbScript.AppendLine(MakeRunUserDefProess(afterProess));
            }

            /////////////////////
            // コンパイル・統計
            stepId = AlterTabStep.ExeStep.Recompile;
            // The recompile and statistics steps are always emitted last, for every typ.
            exeStep = new AlterTabStep();
            lstAlterTblStep.Add(exeStep);
            exeStep.catalogId = catalogId;
            exeStep.stepId = stepId;
            exeStep.objNm = "RECOMPILE";

            MakeScriptTitle(sbScript, exeStep);

            sbScript.AppendLine(MakeRecompile());
            stepId = AlterTabStep.ExeStep.Stat;
            exeStep = new AlterTabStep();
            lstAlterTblStep.Add(exeStep);
            exeStep.catalogId = catalogId;
            exeStep.stepId = stepId;
            exeStep.objNm = "ANALYZE TABLE ～";

            MakeScriptTitle(sbScript, exeStep);

            sbScript.AppendLine(MakeLogTitle("ANALYZE TABLE ～"));
            // Statistics are gathered for every base table and then every history table in the
            // group, including ones this run did not rebuild.
            foreach (TableInfo ti in lstTInfo)
            {
                if (ti.obj_typ == "T")
                {
                    sbScript.AppendLine("ANALYZE TABLE " + ti.tbl_nm + " COMPUTE STATISTICS;");
                }
            }
            foreach (TableInfo ti in lstTInfo)
            {
                if (!string.IsNullOrEmpty(ti.tbl_nmR))
                {
                    sbScript.AppendLine("ANALYZE TABLE " + ti.tbl_nmR + " COMPUTE STATISTICS;");
                }
            }
            sbScript.AppendLine("");

            // Make.sql is written in outputEncode, with the header before the body and SPOOL OFF
            // after it. Restore.sql is written only if some table was fully backed up during this
            // or an earlier call on the instance.
            File.WriteAllText(scriptFInfo.FullName, MakeScriptStart() + sbScript.ToString() + MakeScriptEnd(), w.outputEncode);
            if (sb_restore.Length > 0)
            {
                File.WriteAllText(restoreFInfo.FullName, sb_restore.ToString());
            }
            return lstAlterTblStep;
        }

    }
}
