/*
 * Keeps the settings, paths, loaded metadata and helper objects for one source tree (folder) and
 * one output work folder, and does most of the file, JSON and Oracle work around them. Table,
 * column, meta and SQL-parse data live in oEntity, which is saved to and reloaded from JSON files.
 * oEntity is replaced whenever the resolved work folder changes, so the folders should be set
 * before anything is loaded. Generated SQL is handed to a single background write queue. Oracle
 * calls each open their own connection from MC7OraDB. The update-history search keeps its paging
 * position in static fields, which all instances share across calls. The Translate methods rewrite
 * SQL tokens between physical table or column names and the comments stored for them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Text;
using System.Text.RegularExpressions;
using Dapper;
using BELTETO.MelleLio.DB.DBO;
using BELTETO.MelleLio.DB.FileParse;
using BELTETO.MelleLio.DB.ParseEngine;
using BELTETO.MelleLio.DB.SQLParse;
using static BELTETO.MelleLio.DB.SQLParse.Phase;
using Newtonsoft.Json;
using Oracle.ManagedDataAccess.Client;
using static BELTETO.MelleLio.DB.ParseMCWsDir;
using static BELTETO.MelleLio.DB.ParseMCWsDir_702;

namespace BELTETO.MelleLio.DB
{


    public class Workspace
    {
        public List<String> warnings = new List<String>();
        /// <summary>
        /// Current version string; updateSetting replaces an empty value with MCVer_DEFAULT, and
        /// IsMC702AndAfter on this value chooses between the two directory layouts used by the
        /// file-name helpers.
        /// </summary>
        public string MCVer = MCVer_DEFAULT;
        /// <summary>
        /// CompleteTableInfo runs ParseTable only when MCVer starts with this text, so a version
        /// such as 7.0.0 is parsed there while 7.0.2 is not.
        /// </summary>
        public const string MCVer_DEFAULT = "7.0.0";
        private string _folder;
        /// <summary>
        /// Holds the raw text last assigned to workFolder, before resolution; the setter compares
        /// against it, so assigning the same text again does no work at all.
        /// </summary>
        public string workFolderOrg;
        private string _workFolder;
        /// <summary>
        /// Read by WriteFile_SQLMC when modChk finds an existing file with identical content; it
        /// must be set before such a call, since it is dereferenced without a null check.
        /// </summary>
        public ParseVer oParseVer = null;
        /// <summary>
        /// Optional progress callback; ShowStatus does nothing while this is null.
        /// </summary>
        public System.Action<string> ShowStatusAction = null;

        /// <summary>
        /// Candidate project codes; projIDs keeps only those whose
        /// development\&lt;id&gt;\tools\database folder exists under the current folder.
        /// </summary>
        static public string[] allProjIDs = { "MA", "MB", "MG", "MS", "PA", "PC", "PF", "PG" };
        /// <summary>
        /// Checked in this order with EndsWith, and the first hit wins, so longer suffixes must
        /// precede their tails: for MAM_ITEM_LCL_ALL_R, _LCL_ALL_R matches and gives MAM_ITEM,
        /// whereas _R first would have left MAM_ITEM_LCL_ALL. The last entry, a lone underscore,
        /// strips a trailing underscore. TargetTables_Extend appends every entry to each target
        /// name.
        /// </summary>
        private static string[] lstFamilySubfix = { "_LCL_ALL_R", "_LCL_CMN_R", "_ALL_R", "_CMN_R", "_LCL_ALL", "_LCL_CMN", "_LCL_R", "_LCL", "_ALL", "_CMN_", "_CMN_UPD", "_SRCH", "_CMN", "_R", "_" };
        /// <summary>
        /// Trigger-name suffixes that GetTableNm removes to get back to the table name.
        /// </summary>
        private static string[] lstTriSubfix = { "_TR_U", "_TR_K", "_TR_R", "_TR_L" ,"_TR_D"};
        /// <summary>
        /// Cache for projIDs; null means not yet computed, and the folder setter resets it.
        /// </summary>
        private string[] _projIDs = null;
        public Microsoft.Office.Interop.Excel.Application xlApp;
        /// <summary>
        /// Cache for TargetTables_Extend, built once from lstTargetTable on first use.
        /// </summary>
        private List<string> _TargetTables_Extend = null;
        /// <summary>
        /// Source of the connection string for every Oracle method here that opens its own
        /// connection; it must be set before any of them runs.
        /// </summary>
        public MCFrmDB MC7OraDB;
        /// <summary>
        /// Same pattern text as RX_PLSQLBLOCK_END.
        /// </summary>
        private const string P_PLSQLBLOCK_END = @"\b\s*END\s*;$";
        /// <summary>
        /// The value Translate stores in Element.destTyp for a token resolved to a table; the code
        /// there compares against the literal "T".
        /// </summary>
        public const string DestTyp_Table = "T";

        /// <summary>
        /// True selects the layout built from DBParam_R702 and MCDBDir in the file-name helpers and
        /// ParseMCWsDir_702 in CheckSubProjLastWriteTime; false selects the older make\ subfolders
        /// and ParseMCWsDir.
        /// </summary>
        public bool IsMC702AndAfter()
        {
            return MCVerTools.IsMC702AndAfter(this.MCVer);
        }

        public string folder
        {
            get
            {
                return _folder;
            }

            set
            {
                // Compared case-insensitively, as Windows paths are. Only a real change clears the
                // cached projIDs and the entity's modified sub-project list, so the next projIDs
                // read rescans the disk. oEntity is still null during the constructor, because
                // updateSetting sets folder before the workFolder setter creates the entity, hence
                // the null check.
                if( string.Equals(_folder, value, StringComparison.OrdinalIgnoreCase) == false )
                {
                    _folder = value;
                    _projIDs = null;
                    if (this.oEntity != null)
                    {
                        this.oEntity.lstModifiedSubProj = null;
                    }
                }
            }
        }

        public string workFolder
        {
            get
            {
                return _workFolder;
            }
            set
            {
                // Two comparisons are made. The raw text against workFolderOrg skips path
                // resolution when the same value is assigned again. The resolved full path against
                // _workFolder decides whether a fresh Entity is needed. Two spellings of one
                // folder therefore keep the loaded data, while any other folder discards every
                // table, column, meta and SQL entry held in oEntity.
                if (string.Equals(workFolderOrg, value, StringComparison.OrdinalIgnoreCase) == false)
                {
                    workFolderOrg = value;
                    string newV = Tools.GetWorkFolderInfo(value).FullName;
                    if (string.Equals(_workFolder, newV, StringComparison.OrdinalIgnoreCase) == false)
                    {
                        _workFolder = newV;
                        oEntity = new Entity();
                    }
                }
            }
        }

        public string workFolder_MC7_DB
        {
            get
            {
                // Root for per-table generated SQL, tables.csv and the TABLES, OTHER,
                // DEFWHistTriggers, FOLDERS and COL_ JSON files. The getter does not create the
                // folder; WriteFile creates the per-table subfolders beneath it on demand.
                return Path.Combine(this.workFolder, "MC7_DB");
            }
        }

        /// <summary>
        /// Creates both levels when they are missing, so the result always exists; for SubFolder
        /// "X" this gives &lt;workFolder&gt;\KH_CHK\X.
        /// </summary>
        public DirectoryInfo GetWorkFolderInfo_KH_CHK(string SubFolder)
        {
            var di = new DirectoryInfo(Path.Combine(this.workFolder, "KH_CHK"));
            if (di.Exists == false)
            {
                di.Create();
            }

            var di2 = new DirectoryInfo(Path.Combine(di.FullName, SubFolder));
            if (di2.Exists == false)
            {
                di2.Create();
            }

            return di2;
        }

        /// <summary>
        /// Creates &lt;workFolder&gt;\MC_Patch if it is missing, then returns a new DirectoryInfo
        /// for the same path.
        /// </summary>
        public DirectoryInfo GetWorkFolderInfo_MCPatch()
        {
            var path = Path.Combine(this.workFolder, "MC_Patch");
            var di = new DirectoryInfo(path);
            if (di.Exists == false)
            {
                di.Create();
            }

            return new DirectoryInfo(path);
        }

        /// <summary>
        /// Creates &lt;workFolder&gt;\MC7_SRC if it is missing; the SQL, SQL_TEMP and PANEL helpers
        /// and the SQL JSON file paths all build on this call, so each of them ensures this parent
        /// exists.
        /// </summary>
        public DirectoryInfo GetWorkFolderInfo_MC7SRC()
        {
            var path = Path.Combine(this.workFolder, "MC7_SRC");
            var di = new DirectoryInfo(path);
            if (di.Exists == false)
            {
                di.Create();
            }

            return new DirectoryInfo(path);
        }

        /// <summary>
        /// Only the MC7_SRC parent is created here; the SQL folder itself is created by
        /// WriteFile_SQLMC before its first write.
        /// </summary>
        public DirectoryInfo GetWorkFolderInfo_MC7SRC_SQL()
        {
            return new DirectoryInfo(Path.Combine(GetWorkFolderInfo_MC7SRC().FullName, "SQL"));
        }

        /// <summary>
        /// Unlike the SQL folder, SQL_TEMP is created at once, because WriteFile_SQLMC writes
        /// temporary files into it synchronously.
        /// </summary>
        public DirectoryInfo GetWorkFolderInfo_MC7SRC_SQL_TEMP()
        {
            var path = Path.Combine(GetWorkFolderInfo_MC7SRC().FullName, "SQL_TEMP");
            var di = new DirectoryInfo(path);
            if (di.Exists == false)
            {
                di.Create();
            }

            return new DirectoryInfo(path);
        }

        /// <summary>
        /// The PANEL folder is not created here; only its MC7_SRC parent is.
        /// </summary>
        public DirectoryInfo GetWorkFolderInfo_MC7SRC_PANEL()
        {
            return new DirectoryInfo(Path.Combine(GetWorkFolderInfo_MC7SRC().FullName, "PANEL"));
        }


        /// <summary>
        /// Encoding for reading source files in the tree, set by the constructor to UTF-8 without a
        /// byte order mark.
        /// </summary>
        public Encoding MCFileEncode { get; set; }
        /// <summary>
        /// Encoding for every generated SQL, CSV and JSON file written here, set to Shift_JIS; most
        /// JSON and work-folder SQL is also read back with it, so both sides must stay the same.
        /// </summary>
        public Encoding outputEncode { get; set; }
        public string[] projIDs
        {
            get
            {
                // Built lazily, keeping allProjIDs order and only the projects whose database
                // tools folder exists; the result stays cached until folder changes. An unset
                // folder makes GetProjDBFolder fail here.
                if(_projIDs == null)
                {
                    var lstProjIDs = new List<string>();
                    foreach (var projId in allProjIDs)
                    {
                        if (new DirectoryInfo(GetProjDBFolder(projId)).Exists)
                        {
                            lstProjIDs.Add(projId);
                        }
                    }
                    _projIDs = lstProjIDs.ToArray();
                }

                return _projIDs;
            }
        }
        /// <summary>
        /// Optional filter of general table names; when it is empty or null, IsTargetTable accepts
        /// every table.
        /// </summary>
        public List<String> lstTargetTable { get; set; }
        /// <summary>
        /// Replaced with a new Entity by the workFolder setter, so any reference to an older
        /// instance stops reflecting this workspace.
        /// </summary>
        public Entity oEntity { get; set; }

        /// <summary>
        /// updateSetting runs first so that folder, workFolder and, through the workFolder setter,
        /// oEntity exist before the FP_ helpers are built; every helper receives this workspace.
        /// </summary>
        public Workspace(string MCVer, string folder, string workFolderOrg)
        {
            updateSetting(MCVer, folder ,workFolderOrg);

            MCFileEncode = new UTF8Encoding(false);
            outputEncode = Encoding.GetEncoding("Shift_JIS");

            lstTargetTable = new List<string>();

            FP_DBParam_R702 = new DBParam_R702(this);
            FP_Comment = new MakeComment(this);
            FP_Constraint = new Make2(this);
            FP_ExctrlTrigg = new MakeExctrlTrigg(this);
            FP_HistoryTab = new MakeHistoryTab(this);
            FP_HistoryTrigg = new MakeHistoryTrigg(this);
            FP_TAB_KEY = new Make1(this);
            FP_TR_K_L = new Make3(this);
            FP_ExecOtherSql = new Make1_s(this);
            FP_HistoryTriggEnable = new MakeHistoryTriggEnable(this);
            FP_SQLMc = new SQLMcFile(this);
            FP_QueryMc = new QueryMcFile(this);
            FP_PanelXlsx = new PanelXlsx(this);
            FP_ListLogicXlsx = new ListLogicXlsx(this);
            FP_MetaSpecXlsx = new MetaSpecXlsx(this);
        }

        public DBParam_R702 FP_DBParam_R702 { get; set; }
        public MakeComment FP_Comment { get; set; }
        public Make2 FP_Constraint { get; set; }
        public MakeExctrlTrigg FP_ExctrlTrigg { get; set; }
        public MakeHistoryTab FP_HistoryTab { get; set; }
        public MakeHistoryTrigg FP_HistoryTrigg { get; set; }
        public Make1 FP_TAB_KEY { get; set; }
        public Make3 FP_TR_K_L { get; set; }
        public Make1_s FP_ExecOtherSql { get; set; }
        public MakeHistoryTriggEnable FP_HistoryTriggEnable { get; set; }
        public SQLMcFile FP_SQLMc { get; set; }
        public QueryMcFile FP_QueryMc { get; set; }
        public PanelXlsx FP_PanelXlsx { get; set; }
        public ListLogicXlsx FP_ListLogicXlsx { get; set; }
        public MetaSpecXlsx FP_MetaSpecXlsx { get; set; }

        /// <summary>
        /// The order matters: folder is assigned before workFolder, and a changed work folder
        /// replaces oEntity, losing anything loaded into the previous entity.
        /// </summary>
        public void updateSetting(string MCVer, string folder, string workFolderOrg)
        {
            if (string.IsNullOrEmpty(MCVer))
            {
                this.MCVer = MCVer_DEFAULT;
            }
            else
            {
                this.MCVer = MCVer;
            }
            this.folder = folder;
            this.workFolder = workFolderOrg;
        }

        /// <summary>
        /// Forwards the text to ShowStatusAction when one is set, otherwise it does nothing.
        /// </summary>
        public void ShowStatus( string s )
        {
            if (ShowStatusAction != null)
            {
                ShowStatusAction(s);
            }
        }

        /// <summary>
        /// Every path helper below builds on folder by string concatenation and checks nothing on
        /// disk unless stated.
        /// </summary>
        public string GetMCDevFolder()
        {
            return Path.Combine(folder, "development");
        }
        public string GetMCEclipseFolder()
        {
            // The trailing backslash makes the result usable as a directory prefix when
            // concatenated.
            return Path.Combine(folder, @"eclipse\");
        }
        public string GetMCEclipseWorkspaceFolder()
        {
            return Path.Combine(folder, @"eclipse\workspace\");
        }

        /// <summary>
        /// Example: workspace folder W and project MA give W\MA\bin\mcframe.
        /// </summary>
        public string GetMCEclipseBinMcFrameFolder(string eclipseWorkspaceFolder, string projID)
        {
            return Path.Combine(eclipseWorkspaceFolder, projID + @"\bin\mcframe");
        }

        /// <summary>
        /// Example: project MA gives &lt;folder&gt;\development\MA\jar.
        /// </summary>
        public string GetMCJarFolder(string projID)
        {
            return Path.Combine(folder, "development\\" + projID + @"\jar");
        }

        /// <summary>
        /// projIDs uses the existence of this folder to decide which projects are present.
        /// </summary>
        public string GetProjDBFolder(string projID)
        {
            return Path.Combine(folder, "development\\" + projID + @"\tools\database");
        }
        public string GetProjConstFolder(string projID)
        {
            return Path.Combine(folder, "development\\" + projID + @"\tools\const");
        }
        public string GetProjListLogicFolder(string projID)
        {
            return Path.Combine(folder, "development\\" + projID + @"\tools\listLogic");
        }
        public string GetProjSrcFolder(string projID)
        {
            return Path.Combine(folder, "development\\" + projID + @"\src\mcframe");
        }
        public string GetSubProjSrcFolder( string projID, string subProjID)
        {
            return Path.Combine(GetProjSrcFolder(projID),subProjID);
        }
        /// <summary>
        /// The first two characters give the project and the first four the sub-project, so logicId
        /// must have at least four characters or Substring throws. Example: MAUA0010 gives
        /// &lt;folder&gt;\development\MA\src\mcframe\server\MAUA\MAUA0010.
        /// </summary>
        public string GetLogicSrcFolder(string logicId )
        {
            var projID = logicId.Substring(0, 2);
            var subProjId = logicId.Substring(0, 4);
            return Path.Combine(folder, @"development\" + projID + @"\src\mcframe\server\" + subProjId + @"\" + logicId);
        }
        /// <summary>
        /// Same split as GetLogicSrcFolder, but under client instead of server.
        /// </summary>
        public string GetPanelSrcFolder(string logicId)
        {
            var projID = logicId.Substring(0, 2);
            var subProjId = logicId.Substring(0, 4);
            return Path.Combine(folder, @"development\" + projID + @"\src\mcframe\client\" + subProjId + @"\" + logicId);
        }
        public string GetProjSpecFolder(string projID)
        {
            return Path.Combine(folder, "development\\" + projID + @"\spec\");
        }
        public string GetSubProjDBFolder(string projID,string subProjID)
        {
            return Path.Combine(GetProjDBFolder(projID) , subProjID);
        }

        /// <summary>
        /// Removes the first matching trigger suffix: MAM_ITEM_TR_U gives MAM_ITEM. A name without
        /// one of these suffixes is returned unchanged.
        /// </summary>
        public static string GetTableNm(string tableNm)
        {
            foreach (var subfix in lstTriSubfix)
            {
                if (tableNm.EndsWith(subfix))
                {
                    return tableNm.Substring(0, tableNm.Length - subfix.Length);
                }
            }
            return tableNm;

        }
        /// <summary>
        /// Drops the last two characters regardless of their content: MAM_ITEM_R gives MAM_ITEM. A
        /// name shorter than two characters makes Substring throw.
        /// </summary>
        public static string GetRealTableNm(string tableNmR)
        {
            return tableNmR.Substring(0, tableNmR.Length - 2);
        }
        /// <summary>
        /// Reduces a family member to its general name. Null or empty input comes back unchanged.
        /// If the text before the first underscore is longer than three characters, the name is
        /// kept as it is: ABCD_X_R stays ABCD_X_R. Otherwise the first suffix of lstFamilySubfix
        /// that matches is removed: MAM_ITEM_LCL_ALL_R gives MAM_ITEM. A name without any
        /// underscore also goes through the suffix loop.
        /// </summary>
        public static string GetGeneralTableNm(string tableNm)
        {
            if (string.IsNullOrEmpty(tableNm))
            {
                return tableNm;
            }

            var pos = tableNm.IndexOf("_");
            if (pos > 0 && tableNm.Substring(0,pos).Length > 3)
            {
                return tableNm;
            }
                
            foreach (var subfix in lstFamilySubfix)
            {
                if (tableNm.EndsWith(subfix))
                {
                    return tableNm.Substring(0, tableNm.Length - subfix.Length);
                }
            }
            return tableNm;
        }
        /// <summary>
        /// Takes the text before the first underscore minus its last character, adds W_, then the
        /// rest after the underscore and _KEY: MAM_ITEM gives MA + W_ + ITEM + _KEY = MAW_ITEM_KEY.
        /// A name without an underscore makes Substring throw, since pos is -1.
        /// </summary>
        public static string GetKeyTableNm(string generalTableName)
        {
            var pos = generalTableName.IndexOf("_");
            return generalTableName.Substring(0, pos - 1) + "W_" + generalTableName.Substring(pos + 1) + "_KEY";
        }
        /// <summary>
        /// Tries three keys in order: the upper-cased name, its general name, and the general name
        /// plus _ALL. It returns the first tbl_nmR that is not empty, or null. For mam_item_lcl it
        /// tries MAM_ITEM_LCL, MAM_ITEM and MAM_ITEM_ALL.
        /// </summary>
        public string GetRTableNm(string tableNm) {


            var lstTableNm  = new List<string>();
            
            var tableNmUp = tableNm.ToUpper();
            lstTableNm.Add(tableNmUp);

            tableNmUp = GetGeneralTableNm(tableNmUp);
            lstTableNm.Add(tableNmUp);
            lstTableNm.Add(tableNmUp + "_ALL");

            foreach ( var tableName in lstTableNm)
            {
                if (this.oEntity.dictTableInfo.ContainsKey(tableName))
                {
                    var tInfo = this.oEntity.dictTableInfo[tableName];
                    if (!string.IsNullOrEmpty(tInfo.tbl_nmR))
                    {
                        return tInfo.tbl_nmR;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Expands each target into the 15 suffixed names plus the name itself, so MAM_ITEM becomes
        /// 16 entries. The list is built on the first call and then reused, so lstTargetTable
        /// should be complete before the first call; an empty or null target list returns null
        /// every time.
        /// </summary>
        public List<string> TargetTables_Extend()
        {
            if (this.lstTargetTable == null || this.lstTargetTable.Count == 0)
            {
                return null;
            }
            if (_TargetTables_Extend == null)
            {
                var tempList = new List<string>();
                foreach (var tableName in lstTargetTable)
                {
                    foreach (var subfix in lstFamilySubfix)
                    {
                        tempList.Add(tableName+subfix);
                    }
                    tempList.Add(tableName);
                }
                _TargetTables_Extend = tempList;
            }
            return _TargetTables_Extend;
        }

        /// <summary>
        /// Returns true for every table when there is no target list; otherwise the exact tbl_nm
        /// must be in the expanded list.
        /// </summary>
        public bool IsTargetTable(TableInfo tInfo)
        {
            if ((TargetTables_Extend() == null) || (TargetTables_Extend().Contains(tInfo.tbl_nm) == true))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// One pending write: the full file path and the complete text to write.
        /// </summary>
        struct _WriteFile_Que
        {
           public string fileNm;
           public string context;
        }
        /// <summary>
        /// Shared by WriteFile_SQLMC and both WriteFile overloads; ConcurrentQueue lets callers on
        /// several threads enqueue while the drain task dequeues.
        /// </summary>
        ConcurrentQueue<_WriteFile_Que> que = new System.Collections.Concurrent.ConcurrentQueue<_WriteFile_Que>();

        /// <summary>
        /// Matches END followed by an optional space and a semicolon at the very end of a trimmed
        /// statement, case-sensitively as written; ExceSQLFile uses it to keep the terminator of
        /// PL/SQL blocks.
        /// </summary>
        private Regex RX_PLSQLBLOCK_END = new Regex(@"\b\s*END\s*;$");

        /// <summary>
        /// Writes the SQL text into MC7_SRC\SQL through the shared background write queue (the file
        /// may not exist yet when this returns), or into MC7_SRC\SQL_TEMP at once when tmpFlg is set,
        /// since the search lists that folder straight after.
        /// The method returns false only when modChk is set, the file already holds the same bytes,
        /// and no other parse version has changed. In every other case it queues the write and
        /// returns true.
        /// </summary>
        public bool WriteFile_SQLMC(string fileNm, string str, bool modChk, bool tmpFlg)
        {
            String sqlDir = null;
            if (tmpFlg)
            {
                sqlDir = this.GetWorkFolderInfo_MC7SRC_SQL_TEMP().FullName;
            }
            else
            {
                sqlDir = this.GetWorkFolderInfo_MC7SRC_SQL().FullName;
            }
            // The SQL folder getter does not create the folder, so this is what guarantees that
            // the queued writer finds the directory.
            if (System.IO.Directory.Exists(sqlDir) == false)
            {
                System.IO.Directory.CreateDirectory(sqlDir);
            }

            string filePath = Path.Combine(sqlDir, fileNm);


            // Only an existing file is checked. The new text is hashed as outputEncode bytes, the
            // encoding the file was written in, so that identical content gives equal hashes; a
            // missing file goes straight to the write.
            if (modChk)
            {
                var fi = new FileInfo(filePath);
                if (fi.Exists == true)
                {
                    var newMd5 = Tools.calcMd5(ref str, this.outputEncode);
                    var oldMd5 = Tools.calcMd5(fi);


                    if (newMd5 == oldMd5)
                    {
                        // On this path the method returns true without writing or queueing
                        // anything, so the file keeps its current, identical, content.
                        if (this.oParseVer.hasOtherParseVerChanged())
                        {
                            return true;
                        }
                        return false;
                    }
                    // Reached only when the content differs; the write below then replaces the
                    // file.
                    Log.WriteLine(string.Format("SQL : [{0}] is modified.", fi.FullName), Log.MessageType_INFO);

                }
            }

            // Temporary files are written synchronously and bypass the queue.
            if (tmpFlg)
            {
                File.WriteAllText(filePath, str, this.outputEncode);
                return true;
            }
            // Every other file write in this class goes through one queue. The drain task is started
            // only when this enqueue made the queue hold exactly one entry. While a drain is
            // running, later entries are picked up by that same loop in enqueue order, so files
            // are written one at a time.
            que.Enqueue(new _WriteFile_Que() { fileNm = filePath, context = str });
            if( que.Count == 1)
            {
                System.Threading.Tasks.Task.Run(() =>
               {
                   _WriteFile_Que elm;
                   while (que.TryDequeue(out elm))
                   {
                       File.WriteAllText(elm.fileNm, elm.context, this.outputEncode);
                   }
               });
            }
            return true ;
        }
        /// <summary>
        /// Joins the lines with Environment.NewLine and delegates, so the modChk hash covers
        /// exactly the text that would be written.
        /// </summary>
        public bool WriteFile_SQLMC(string fileNm, List<string> context, bool modChk, bool tmpFlg)
        {
            var str = String.Join(Environment.NewLine, context);
            return WriteFile_SQLMC(fileNm, str, modChk, tmpFlg);
        }

        /// <summary>
        /// Copies a source file into the table's work folder: it reads lines with MCFileEncode and
        /// writes them with outputEncode through the queue, with no SPOOL trimming.
        /// </summary>
        public void WriteFile(TableInfo tInfo, string fileNm, string copyFileNm)
        {

            string line;
            var context = new List<string>();

            using (StreamReader input = new StreamReader(copyFileNm, MCFileEncode))
            {
                while ((line = input.ReadLine()) != null)
                {
                    context.Add(line);
                }
            }
            WriteFile(tInfo, fileNm, context, false);
        }

        /// <summary>
        /// Writes into &lt;workFolder&gt;\MC7_DB\&lt;g_tbl_nm&gt;\fileNm. The folder is created
        /// synchronously before the enqueue, so the background writer never meets a missing
        /// directory. With trimEndFlg, TrimEndSpoolOff edits the caller's list in place before the
        /// lines are joined.
        /// </summary>
        public void WriteFile(TableInfo tInfo, string fileNm, List<string> context, bool trimEndFlg)
        {
            string tableDir = null;
            tableDir = Path.Combine(this.workFolder_MC7_DB, tInfo.g_tbl_nm);
            if (System.IO.Directory.Exists(tableDir) == false)
            {
                System.IO.Directory.CreateDirectory(tableDir);
            }

            if (trimEndFlg)
            {
                TrimEndSpoolOff(context);
            }

            que.Enqueue(new _WriteFile_Que() { fileNm = Path.Combine(tableDir, fileNm), context = String.Join(Environment.NewLine, context) });
            // Same queue and single-drainer start as WriteFile_SQLMC, so SQL-folder files and
            // per-table files are written by one loop in enqueue order.
            if (que.Count == 1)
            {
                System.Threading.Tasks.Task.Run(() =>
                {
                    _WriteFile_Que elm;
                    while (que.TryDequeue(out elm))
                    {
                        File.WriteAllText(elm.fileNm, elm.context, this.outputEncode);
                    }
                });
            }
        }

        /// <summary>
        /// Opens tables.csv in append mode, so each call adds a full set of rows after whatever is
        /// already there. Each row holds 11 comma-separated fields in the order given below, with
        /// no quoting.
        /// </summary>
        public void WriteTableInfos()
        {

            var sw = new System.IO.StreamWriter(Path.Combine(this.workFolder_MC7_DB, "tables.csv"), true, this.outputEncode);

            foreach (var val in this.oEntity.dictTableInfo.Values)
            {
                sw.WriteLine(string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10}",
                   val.projID, val.subProjID, val.g_tbl_nm, val.tbl_nm, val.cmmt, val.tbl_nmR, val.tbl_nmK, val.tri_u_nm
                   , val.tri_r_nm, val.tri_k_nm, val.tri_l_nm
                   ));
            }
            sw.Close();
        }
        /// <summary>
        /// Writes one SQL_&lt;project&gt;.json in MC7_SRC for each project key, overwriting it;
        /// null properties are left out, which Json.NET reads back as the property defaults.
        /// </summary>
        public void WriteEntity_SQLParseInfo_JSON()
        {
            foreach (var projInfo in this.oEntity.dictSQLParseInfo)
            {
                // JsonSerializer
                var serializer = JsonSerializer.Create(new JsonSerializerSettings()
                {
                    Formatting = Newtonsoft.Json.Formatting.Indented,
                    NullValueHandling = NullValueHandling.Ignore,
                });

                // ファイル出力
                var sw = new System.IO.StreamWriter(this.GetProjSQLParseInfosJsonFI(projInfo.Key).FullName, false, this.outputEncode);
                serializer.Serialize(sw, projInfo.Value);
                sw.Close();
            }
        }
        /// <summary>
        /// Overwrites ListLogic.json with the whole dictListLogicFInfo; ReadListLogicInfosFromJSON
        /// reads it back with the same settings.
        /// </summary>
        public void WriteEntity_ListLogic_JSON()
        {
            var serializer = JsonSerializer.Create(new JsonSerializerSettings()
            {
                Formatting = Newtonsoft.Json.Formatting.Indented,
                NullValueHandling = NullValueHandling.Ignore,
            });

            // ファイル出力
            var sw = new System.IO.StreamWriter(this.GetListLogicInfosJsonFI().FullName, false, this.outputEncode);
            serializer.Serialize(sw, this.oEntity.dictListLogicFInfo);
            sw.Close();
        }

        /// <summary>
        /// Overwrites SQL.json in MC7_SRC with the whole dicSQLFileInfo.
        /// </summary>
        public void WriteEntity_SQLFile_JSON()
        {
            var serializer = JsonSerializer.Create(new JsonSerializerSettings()
            {
                Formatting = Newtonsoft.Json.Formatting.Indented,
                NullValueHandling = NullValueHandling.Ignore,
            });

            // ファイル出力
            var sw = new System.IO.StreamWriter(this.GetSQLFileInfoJsonFI().FullName, false, this.outputEncode);
            serializer.Serialize(sw, this.oEntity.dicSQLFileInfo);
            sw.Close();
        }

        /// <summary>
        /// Writes JavaSrcFld.json into the development folder of the source tree, not into the work
        /// folder.
        /// </summary>
        public void WriteEntity_JavaSrcFld_JSON(List<SubProjJavaFInfo> lstSubProjJavaFInfo)
        {
            var serializer = JsonSerializer.Create(new JsonSerializerSettings()
            {
                Formatting = Newtonsoft.Json.Formatting.Indented,
                NullValueHandling = NullValueHandling.Ignore,
            });

            // ファイル出力
            var sw = new System.IO.StreamWriter(this.GetJavaSrcFldInfoJsonFI().FullName, false, this.outputEncode);
            serializer.Serialize(sw, lstSubProjJavaFInfo);
            sw.Close();
        }

        /// <summary>
        /// Writes MetaFile.json only when at least one entry is marked expired. All expired flags
        /// are cleared during the scan, before the file is opened, so a failure while writing
        /// leaves them cleared.
        /// </summary>
        public void WriteEntity_MetaF_JSON()
        {
            var execWrite = false;
            foreach( FInfo fInfo in this.oEntity.dicMetaFInfo.Values ) {
                if ( fInfo.expired )
                {
                    execWrite = true;
                    fInfo.expired = false;
                }
            }
            if (execWrite)
            {
                var serializer = JsonSerializer.Create(new JsonSerializerSettings()
                {
                    Formatting = Newtonsoft.Json.Formatting.Indented,
                    NullValueHandling = NullValueHandling.Ignore,
                });

                // ファイル出力
                var sw = new System.IO.StreamWriter(this.GetProjMetaInfosJsonFI(null).FullName, false, this.outputEncode);
                serializer.Serialize(sw, this.oEntity.dicMetaFInfo.Values);
                sw.Close();

            }
        }
        /// <summary>
        /// projID must already be a key of dicMetaInfo; only that project's entries are written, to
        /// Meta_&lt;projID&gt;.json.
        /// </summary>
        public void WriteEntity_Meta_JSON(string projID)
        {
            var serializer = JsonSerializer.Create(new JsonSerializerSettings()
            {
                Formatting = Newtonsoft.Json.Formatting.Indented,
                NullValueHandling = NullValueHandling.Ignore,
            });

            // ファイル出力
            var sw = new System.IO.StreamWriter(this.GetProjMetaInfosJsonFI(projID).FullName, false, this.outputEncode);
            serializer.Serialize(sw, this.oEntity.dicMetaInfo[projID].Values);
            sw.Close();
        }

        /// <summary>
        /// One serializer is reused for five kinds of output: table infos, other objects, history
        /// triggers, folder infos, and one COL_&lt;subProj&gt;.json for each sub-project in
        /// dictColInfo. Every file is overwritten.
        /// </summary>
        public void WriteEntity_JSON()
        {
            // JsonSerializer
            var serializer = JsonSerializer.Create(new JsonSerializerSettings()
            {
                Formatting = Newtonsoft.Json.Formatting.Indented,
                NullValueHandling = NullValueHandling.Ignore,
            });

            // ファイル出力
            var sw = new System.IO.StreamWriter(this.GetTableInfosJsonFI().FullName, false, this.outputEncode);
            serializer.Serialize(sw, this.oEntity.dictTableInfo.Values);
            sw.Close();

            sw = new System.IO.StreamWriter(this.GetOthObjsJsonFI().FullName, false, this.outputEncode);
            serializer.Serialize(sw, this.oEntity.lstOthObj);
            sw.Close();

            sw = new System.IO.StreamWriter(this.GetDEFWHistTriggersJsonFI().FullName, false, this.outputEncode);
            serializer.Serialize(sw, this.oEntity.lstDEFWHistTrigger);
            sw.Close();

            sw = new System.IO.StreamWriter(this.GetSubProjDBFolderInfosJsonFI().FullName, false, this.outputEncode);
            serializer.Serialize(sw, this.oEntity.lstSubProjDBFolderInfo);
            sw.Close();

            foreach (var colInfo in this.oEntity.dictColInfo)
            {
                sw = new System.IO.StreamWriter(this.GetSubProjTabColInfosJsonFI(colInfo.Key).FullName, false, this.outputEncode);
                serializer.Serialize(sw, colInfo.Value);
                sw.Close();
            }
        }
        public System.IO.FileInfo GetTableInfosJsonFI()
        {
           return new System.IO.FileInfo(Path.Combine(this.workFolder_MC7_DB, "TABLES.json"));
        }
        public System.IO.FileInfo GetOthObjsJsonFI()
        { 
            return new System.IO.FileInfo(Path.Combine(this.workFolder_MC7_DB, "OTHER.json"));
        }
        public System.IO.FileInfo GetDEFWHistTriggersJsonFI()
        {
            return new System.IO.FileInfo(Path.Combine(this.workFolder_MC7_DB, "DEFWHistTriggers.json"));
        }
        public System.IO.FileInfo GetSubProjDBFolderInfosJsonFI()
        {
            return new System.IO.FileInfo(Path.Combine(this.workFolder_MC7_DB, "FOLDERS.json"));
        }

        public System.IO.FileInfo GetSubProjTabColInfosJsonFI(string subProj)
        { 
            return new System.IO.FileInfo(Path.Combine(this.workFolder_MC7_DB, "COL_" + subProj + ".json"));
        }
        /// <summary>
        /// A null or empty projId selects the shared MetaFile.json used for file entries; any other
        /// value selects Meta_&lt;projId&gt;.json, which holds that project's meta specs.
        /// </summary>
        public System.IO.FileInfo GetProjMetaInfosJsonFI(string projId)
        {
            if (string.IsNullOrEmpty(projId))
            {
                return new System.IO.FileInfo(Path.Combine(this.workFolder_MC7_DB, "MetaFile.json"));
            }
            return new System.IO.FileInfo(Path.Combine(this.workFolder_MC7_DB, "Meta_" + projId + ".json"));
        }

        public System.IO.FileInfo GetProjSQLParseInfosJsonFI(string projID)
        {
            return new System.IO.FileInfo(Path.Combine(this.GetWorkFolderInfo_MC7SRC().FullName, "SQL_" + projID + ".json"));
        }
        public System.IO.FileInfo GetSQLFileInfoJsonFI()
        {
            return new System.IO.FileInfo(Path.Combine(this.GetWorkFolderInfo_MC7SRC().FullName, "SQL.json"));
        }
        public System.IO.FileInfo GetJavaSrcFldInfoJsonFI()
        {
            return new System.IO.FileInfo(Path.Combine(new System.IO.DirectoryInfo(this.GetMCDevFolder()).FullName, "JavaSrcFld.json"));
        }

        public System.IO.FileInfo GetListLogicInfosJsonFI()
        {
            return new System.IO.FileInfo(Path.Combine(this.GetWorkFolderInfo_MC7SRC().FullName, "ListLogic.json"));
        }

        /// <summary>
        /// A non-empty list is kept unless forceFlg is set; an empty list is always read.
        /// FOLDERS.json must exist, since StreamReader throws FileNotFoundException otherwise. The
        /// deserialized list replaces the entity's list object.
        /// </summary>
        public void ReadSubProjDBFolderInfosFromJSON(bool forceFlg)
        {
            if (this.oEntity.lstSubProjDBFolderInfo.Count > 0)
            {
                if (forceFlg)
                {
                    this.oEntity.lstSubProjDBFolderInfo.Clear();
                }
                else
                {
                    return;
                }
            }
            using (var sr = new System.IO.StreamReader(this.GetSubProjDBFolderInfosJsonFI().FullName, this.outputEncode))
            {
                JsonSerializer serializer = new JsonSerializer();
                this.oEntity.lstSubProjDBFolderInfo = (List<SubProjDBFolderInfo>)serializer.Deserialize(sr, typeof(List<SubProjDBFolderInfo>));
            }
        }

        /// <summary>
        /// Creates the log folder first, so that SaveParseVerToJSON can open the file for writing.
        /// </summary>
        public FileInfo GetParseVerLogJsonFI()
        {
            if (System.IO.Directory.Exists(Log.LogPath) == false)
            {
                System.IO.Directory.CreateDirectory(Log.LogPath);
            }

            return new System.IO.FileInfo(Path.Combine(Log.LogPath, "ParseVerLog.json"));
        }
        /// <summary>
        /// Throws when ParseVerLog.json does not exist; nothing here checks for it.
        /// </summary>
        public ParseVer ReadParseVerFromJSON()
        {
            ParseVer oParseVer;
            using (var sr = new System.IO.StreamReader(this.GetParseVerLogJsonFI().FullName, this.outputEncode))
            {
                JsonSerializer serializer = new JsonSerializer();
                oParseVer = (ParseVer)serializer.Deserialize(sr, typeof(ParseVer));
            }
            return oParseVer;
        }
        public void SaveParseVerToJSON(ParseVer oParseVer)
        {
            var serializer = JsonSerializer.Create(new JsonSerializerSettings()
            {
                Formatting = Newtonsoft.Json.Formatting.Indented,
                NullValueHandling = NullValueHandling.Ignore,
            });

            // ファイル出力
            var sw = new System.IO.StreamWriter(this.GetParseVerLogJsonFI().FullName, false, this.outputEncode);
            serializer.Serialize(sw, oParseVer);
            sw.Close();
        }

        /// <summary>
        /// Depends on lstSubProjDBFolderInfo already being loaded, since the sub-project keys come
        /// only from that list. Sub-projects already present are kept unless forceFlg is set, and a
        /// missing COL_ file leaves that sub-project absent, which makes later dictColInfo lookups
        /// for it throw.
        /// </summary>
        public void ReadTabColumnInfosFromJSON(bool forceFlg = false)
        {
            foreach (var folderInfo in this.oEntity.lstSubProjDBFolderInfo)
            {
                if (forceFlg && this.oEntity.dictColInfo.ContainsKey(folderInfo.subProj))
                {
                    this.oEntity.dictColInfo.Remove(folderInfo.subProj);
                }
                if (this.oEntity.dictColInfo.ContainsKey(folderInfo.subProj) == false)
                {
                    var fi = this.GetSubProjTabColInfosJsonFI(folderInfo.subProj);
                    if (fi.Exists)
                    {
                        using (var sr = new System.IO.StreamReader(fi.FullName, this.outputEncode))
                        {
                            JsonSerializer serializer = new JsonSerializer();
                            SortedDictionary<string, List<TabColumnInfo>> dictSubColInfo = (SortedDictionary<string, List<TabColumnInfo>>)serializer.Deserialize(sr, typeof(SortedDictionary<string, List<TabColumnInfo>>));
                            this.oEntity.dictColInfo.Add(folderInfo.subProj, dictSubColInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A meta whose constant spec has no project id comes back as a new MetaSpecInfo carrying
        /// only typ. Otherwise the meta files are loaded on the first call, and the result is the
        /// stored spec, or null when the project or id is unknown.
        /// </summary>
        public MetaSpecInfo GetMetaInfo(string meta)
        {
            var cSpecInfo = ConstSpecInfoF.GetConstSpecInfo(meta);
            if (string.IsNullOrEmpty(cSpecInfo.projId))
            {
                return new MetaSpecInfo() { typ=meta};
            }

            // An empty dicMetaInfo triggers a forced load of every present project's Meta_ file;
            // if none exist, every lookup here keeps reloading and returning null.
            if (this.oEntity.dicMetaInfo.Count == 0)
            {
                this.ReadMetaInfosFromJSON(true);
            }
            if (this.oEntity.dicMetaInfo.ContainsKey(cSpecInfo.projId))
            {
                var dictMSo = this.oEntity.dicMetaInfo[cSpecInfo.projId];
                if (dictMSo.ContainsKey(cSpecInfo.id))
                {
                    return dictMSo[cSpecInfo.id];
                }
            }

            return null;
        }



        /// <summary>
        /// Loads MetaFile.json only if it exists and either forceFlg is set or nothing is loaded
        /// yet. Entries are keyed by fileNm after the old ones are cleared.
        /// </summary>
        public void ReadMeteFFromJSON(bool forceFlg)
        {
            var fi = new System.IO.FileInfo(this.GetProjMetaInfosJsonFI(null).FullName);
            if (fi.Exists)
            {
                if (forceFlg || (this.oEntity.dicMetaFInfo.Count == 0))
                {
                    this.oEntity.dicMetaFInfo.Clear();
                    using (var sr = new System.IO.StreamReader(fi.FullName, this.outputEncode))
                    {
                        JsonSerializer serializer = new JsonSerializer();
                        List<FInfo> lstFInfo = (List<FInfo>)serializer.Deserialize(sr, typeof(List<FInfo>));
                        foreach (var fInfo in lstFInfo)
                        {
                            this.oEntity.dicMetaFInfo.Add(fInfo.fileNm, fInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each present project with a Meta_ file, it loads the file when forced or not yet
        /// loaded. The new dictionary is registered before it is filled, so a duplicate id makes
        /// SortedDictionary.Add throw ArgumentException and leaves that project partly loaded.
        /// </summary>
        public void ReadMetaInfosFromJSON(bool forceFlg)
        {
            foreach (var projId in this.projIDs)
            {
                var fi = new System.IO.FileInfo(this.GetProjMetaInfosJsonFI(projId).FullName);
                if (fi.Exists)
                {
                    if (forceFlg || (this.oEntity.dicMetaInfo.ContainsKey(projId) == false))
                    {
                        using (var sr = new System.IO.StreamReader(fi.FullName, this.outputEncode))
                        {
                            JsonSerializer serializer = new JsonSerializer();
                            List<MetaSpecInfo> lstMSo = (List<MetaSpecInfo>)serializer.Deserialize(sr, typeof(List<MetaSpecInfo>));
                            var dictMSo = new SortedDictionary<string, MetaSpecInfo>();
                            this.oEntity.dicMetaInfo.Remove(projId);
                            this.oEntity.dicMetaInfo.Add(projId, dictMSo);
                            foreach (var msInfo in lstMSo)
                            {
                                dictMSo.Add(msInfo.id, msInfo);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The project list comes from the loaded folder infos, so ReadSubProjDBFolderInfosFromJSON
        /// must run first. Cached projects are skipped unless forced; a forced project whose file
        /// is missing ends up absent instead of keeping stale data.
        /// </summary>
        public void ReadSQLParseInfosFromJSON(bool forceFlg = false)
        {
            foreach (var projID in this.oEntity.GetLstProjIDFromSProjDBFolderInfo())
            {
               if (this.oEntity.dictSQLParseInfo.ContainsKey(projID))
                {
                    if (forceFlg == false)
                    {
                        continue;
                    }
                    this.oEntity.dictSQLParseInfo.Remove(projID);
                }

                var fi = this.GetProjSQLParseInfosJsonFI(projID);
                if (fi.Exists)
                {
                    using (var sr = new System.IO.StreamReader(fi.FullName, this.outputEncode))
                    {
                        JsonSerializer serializer = new JsonSerializer();
                        SortedDictionary<string, SQLQuery> dictSQLQuery = (SortedDictionary<string, SQLQuery>)serializer.Deserialize(sr, typeof(SortedDictionary<string, SQLQuery>));
                        this.oEntity.dictSQLParseInfo.Add(projID, dictSQLQuery);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the whole dictionary on load. A missing file returns early even when forced, so
        /// previously loaded data stays in place.
        /// </summary>
        public void ReadListLogicInfosFromJSON(bool forceFlg)
        {
            if (forceFlg || this.oEntity.dictListLogicFInfo.Count == 0)
            {
                var fi = this.GetListLogicInfosJsonFI();
                if (fi.Exists == false)
                {
                    return;
                }
                using (var sr = new System.IO.StreamReader(fi.FullName, this.outputEncode))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    SortedDictionary<string, ListLogicInfoF> dictListLogicInfo =
                        (SortedDictionary<string, ListLogicInfoF>)serializer.Deserialize(sr, typeof(SortedDictionary<string, ListLogicInfoF>));
                    this.oEntity.dictListLogicFInfo = dictListLogicInfo;
                }
            }

        }

        /// <summary>
        /// Same rule as ReadListLogicInfosFromJSON, applied to SQL.json and dicSQLFileInfo.
        /// </summary>
        public void ReadSQLFileInfosFromJSON(bool forceFlg)
        {
            if (forceFlg || this.oEntity.dicSQLFileInfo.Count == 0)
            {
                var fi = this.GetSQLFileInfoJsonFI();
                if (fi.Exists == false)
                {
                    return;
                }
                using (var sr = new System.IO.StreamReader(fi.FullName, this.outputEncode))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    SortedDictionary<string, SQLFInfo> dictListLogicInfo =
                        (SortedDictionary<string, SQLFInfo>)serializer.Deserialize(sr, typeof(SortedDictionary<string, SQLFInfo>));
                    this.oEntity.dicSQLFileInfo = dictListLogicInfo;
                }
            }

        }

        /// <summary>
        /// A missing file gives a new empty list instead of an exception; the file is read as
        /// UTF-8.
        /// </summary>
        public List<SubProjJavaFInfo> ReadJavaSrcFldInfoJsonFI()
        {
            List<SubProjJavaFInfo> lstSubProjJavaFInfo;
            if (System.IO.File.Exists(this.GetJavaSrcFldInfoJsonFI().FullName))
            {
                using (var sr = new System.IO.StreamReader(this.GetJavaSrcFldInfoJsonFI().FullName, System.Text.Encoding.UTF8))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    lstSubProjJavaFInfo = (List<SubProjJavaFInfo>)serializer.Deserialize(sr, typeof(List<SubProjJavaFInfo>));
                }
            }
            else
            {
                return new List<SubProjJavaFInfo>();
            }
            return lstSubProjJavaFInfo;


        }

        /// <summary>
        /// Fills derived names on the table infos, limited to tables of modified sub-projects; a
        /// null lstModifiedSubProj, as left by the folder setter, means every table.
        /// CheckSubProjLastWriteTime is what sets that list.
        /// </summary>
        public void CompleteTableInfo()
        {

            var makeObject = new MakeObject(this);
            Log.WriteLine("[CompleteTableInfo] Start.", Log.MessageType_INFO);
            foreach (var tInfo in this.oEntity.dictTableInfo.Values)
            {
                if(this.oEntity.lstModifiedSubProj == null || this.oEntity.lstModifiedSubProj.Contains(tInfo.subProjID))
                {
                    // ParseTable runs only for an empty version or one starting with 7.0.0, while
                    // the _TR_D and _P names below are recomputed for every selected table.
                    if( string.IsNullOrEmpty(this.MCVer) || this.MCVer.StartsWith(MCVer_DEFAULT))
                    {
                        makeObject.ParseTable(tInfo);
                    }
                    // Only a table-type object whose name starts with MAM, case-insensitively, and
                    // whose col_st_dt and col_end_dt flags are both "1" gets a date trigger name:
                    // MAM_ITEM gives MAM_ITEM_TR_D. All others are reset to null, so a table that
                    // no longer qualifies loses its old name.
                    if (tInfo.obj_typ == "T" && tInfo.tbl_nm.StartsWith("MAM", StringComparison.OrdinalIgnoreCase) && tInfo.col_st_dt == "1" && tInfo.col_end_dt == "1")
                    {
                        tInfo.tri_d_nm = tInfo.tbl_nm + "_TR_D";
                    }
                    else
                    {
                        tInfo.tri_d_nm = null;
                    }

                    // A view gets tbl_nmP only when a general name plus _P entry exists in
                    // dictTableInfo, for example MAM_ITEM_P for general name MAM_ITEM; otherwise
                    // it is reset to null.
                    if (tInfo.obj_typ == "V" && this.oEntity.dictTableInfo.ContainsKey(tInfo.g_tbl_nm + "_P"))
                    {
                        tInfo.tbl_nmP = tInfo.g_tbl_nm + "_P";
                    }
                    else
                    {
                        tInfo.tbl_nmP = null;
                    }
                }

            }
            Log.WriteLine("[CompleteTableInfo] End.", Log.MessageType_INFO);
        }

        /// <summary>
        /// Returns an empty string on success or the exception message on any failure, so callers
        /// can collect errors without try/catch.
        /// </summary>
        public string ExceDDLSQLFileNE(FileInfo fi)
        {
            var ret = string.Empty ;
            try
            {
                this.ExceSQLFile(fi);
            }
            catch (Exception ex)
            {
                ret = ex.Message ;
            }
            return ret;
        }

        /// <summary>
        /// Uses the connection already held by oraDb, so opening and closing it stay with the
        /// caller.
        /// </summary>
        public int ExceSQLFileEx(MCFrmDB oraDb, FileInfo fi, bool cntFlg, Encoding encoding, FileInfo csvFi )
        {
            return this.ExceSQLFile(oraDb.db_conn, fi, cntFlg, encoding, csvFi);
        }

        /// <summary>
        /// Runs each command that SQLPlusCommand reads from the file, or, with cntFlg, counts the
        /// rows each one would return. The result is the total row count in count mode and 0
        /// otherwise.
        /// </summary>
        public int ExceSQLFile(OracleConnection conn, FileInfo fi, bool cntFlg, Encoding encoding, FileInfo csvFi)
        {
            decimal intCount = 0;

            SQLPlusCommand sqlPlusCmd = new SQLPlusCommand();
            var user_tables_dbo = new User_Tables_dbo(conn);
            // A null encoding is replaced by the one StringTools detects from the file.
            if ( encoding == null)
            {
                encoding = StringTools.GetEncoding(fi);
            }

            foreach (var exesql in sqlPlusCmd.ReadSQLCommand(fi.FullName, encoding))
            {
                // The lines of one command are joined with a bare newline, and the whole text is
                // trimmed before the terminator check.
                var sql = string.Join("\n", exesql);
                sql = sql.Trim();
                // The Oracle client rejects a trailing semicolon on a plain statement, but a
                // PL/SQL block needs its END; terminator, so semicolons are stripped only when the
                // statement does not end like a block. SELECT 1 FROM DUAL; loses its semicolon,
                // BEGIN x; END; keeps it.
                if (!RX_PLSQLBLOCK_END.Match(sql).Success)
                {
                    sql = sql.TrimEnd(';');
                }

                // Each statement becomes a subquery: SELECT COUNT(*) FROM (<sql>) T; this requires
                // every command in the file to be a query.
                if (cntFlg)
                {
                    var oSql = sql;
                    sql = @"SELECT COUNT(*) FROM (" + "\n" + sql + "\n" + ") T";
                    Log.WriteLine(sql, Log.MessageType_LOG);
                    intCount += conn.ExecuteScalar<decimal>(sql);
                    if (Convert.ToDecimal(intCount) > 0) { 
                        // When a CSV target is given and the running total is above zero, the
                        // original, unwrapped statement is run again as a DataTable and exported
                        // to that file.
                        if( csvFi != null )
                        {
                            BELTETO.MelleLio.DB.DBO.User_Tables_dbo.ExportToCsv(user_tables_dbo.GetDataTable(oSql), csvFi.FullName);
                        }
                    }
                }
                else
                {
                    conn.Execute(sql);
                }
            }
            // Convert.ToInt32 throws OverflowException when the summed count exceeds
            // Int32.MaxValue.
            return Convert.ToInt32(intCount);
        }
        /// <summary>
        /// Files under the MC7_DB work folder were written by this class in outputEncode, so they
        /// are read back in it; any other file is read as a source file with MCFileEncode. The
        /// appended backslash keeps a sibling folder such as MC7_DB2 from matching.
        /// </summary>
        public void ExceSQLFile(FileInfo fi)
        {
            var di = new DirectoryInfo(this.workFolder_MC7_DB);
            Encoding encoding = this.MCFileEncode;
            if (fi.FullName.StartsWith(di.FullName + @"\"))
            {
                encoding = this.outputEncode;
            }

            using (OracleConnection conn = new OracleConnection())
            {
                conn.ConnectionString = this.MC7OraDB.ConnectionString();
                conn.Open();
                this.ExceSQLFile(conn, fi, false, encoding, null);
            }
        }

        /// <summary>
        /// Logs the statement first, then returns the affected-row count from Dapper's Execute on a
        /// connection opened for this one call.
        /// </summary>
        public int ExecSQL(string strSQL)
        {

            int intCount = 0;
            using (OracleConnection conn = new OracleConnection())
            {
                conn.ConnectionString = this.MC7OraDB.ConnectionString();
                conn.Open();

                Log.WriteLine("[SQL]" + strSQL,Log.MessageType_LOG);
                intCount += conn.Execute(strSQL);
            }
            return intCount;
        }

        /// <summary>
        /// preSQL runs on the same connection before the query, so any session setting it makes
        /// applies to strSQL. The DataTable is returned after the connection is disposed.
        /// </summary>
        public DataTable GetDataTable(string preSQL,string strSQL)
        {
            using (OracleConnection conn = new OracleConnection())
            {
                conn.ConnectionString = this.MC7OraDB.ConnectionString();
                conn.Open();

                if (!string.IsNullOrEmpty(preSQL))
                {
                    conn.Execute(preSQL);
                }
                var user_tables_dbo = new User_Tables_dbo(conn);
                return user_tables_dbo.GetDataTable(strSQL);
            }
        }

        /// <summary>
        /// Decides which sub-projects changed since they were last parsed and stores their ids in
        /// oEntity.lstModifiedSubProj. The saved list stays in the entity; a fresh scan is used
        /// only for comparison. An unset or missing folder returns after loading the saved list,
        /// leaving the modified list as it was.
        /// </summary>
        public void CheckSubProjLastWriteTime()
        {

            // Loads FOLDERS.json unless the list is already in memory, which makes this file a
            // precondition of the check.
            this.ReadSubProjDBFolderInfosFromJSON(false);
            if (string.IsNullOrEmpty(this.folder))
            {
                return;
            }
            if (new DirectoryInfo(this.folder).Exists == false)
            {
                return;
            }

            // The parser fills oEntity.lstSubProjDBFolderInfo, so the saved list is swapped out to
            // give it an empty list, then swapped back after the scan.
            var oldSubProjDBFolderInfo = this.oEntity.lstSubProjDBFolderInfo;
            this.oEntity.lstSubProjDBFolderInfo = new List<SubProjDBFolderInfo>();
            // Reset to null before the scan, so an exception in the parse leaves the "all
            // sub-projects" meaning in place.
            this.oEntity.lstModifiedSubProj = null;
            if (this.IsMC702AndAfter())
            {

                // CountFolder with no callback collects folder statistics only; the 7.0.2 parser
                // is chosen by version.
                ParseMCWsDir_702.Parse(this, (Func<string, string, ParseMCWsDir.ParseType, int>)null, ParseMCWsDir.ParseType.CountFolder);
            }
            else
            {
                ParseMCWsDir.Parse(this, (Func<string, string, ParseMCWsDir.ParseType, int>)null, ParseMCWsDir.ParseType.CountFolder);
            }
            var currSubProjDBFolderInfo = this.oEntity.lstSubProjDBFolderInfo;
            this.oEntity.lstSubProjDBFolderInfo = oldSubProjDBFolderInfo;

            // Both lists are sorted by subProj because MergeJoin pairs entries that compare equal
            // under the key comparer given below.
            var list1 = currSubProjDBFolderInfo.OrderBy(x => x.subProj).ToList();
            var list2 = oldSubProjDBFolderInfo.OrderBy(x => x.subProj).ToList();
            var rsltConp = CompareList.MergeJoin(list1.ToList<object>(), list2.ToList<object>(), (x, y) => string.Compare((x as SubProjDBFolderInfo).subProj, (y as SubProjDBFolderInfo).subProj));
            this.oEntity.lstModifiedSubProj = new List<string>();
            foreach (var rslt in rsltConp)
            {
                var dest = (SubProjDBFolderInfo)rslt.dest;
                var src = (SubProjDBFolderInfo)rslt.src;
                // An entry found on only one side counts as modified, which covers both new and
                // removed sub-projects.
                if (dest == null)
                {
                    rslt.result = CompareList.MergeJoinRsltType.NotFound;
                    this.oEntity.lstModifiedSubProj.Add(src.subProj);
                    continue;
                }
                else if (src == null)
                {
                    rslt.result = CompareList.MergeJoinRsltType.Unknown;
                    this.oEntity.lstModifiedSubProj.Add(dest.subProj);
                    continue;
                }
                else if ((dest.lastWriteTime != src.lastWriteTime) || (dest.sumMs != src.sumMs) || (src.parseTime == DateTime.MinValue))
                {
                    rslt.result = CompareList.MergeJoinRsltType.Modified;
                    this.oEntity.lstModifiedSubProj.Add(src.subProj);
                }
            }
        }

        /// <summary>
        /// Queries the database table list on a connection opened for this call; matching rules
        /// belong to User_Tables_dbo.
        /// </summary>
        public List<TableInfo> GetUserTables( bool srchPartFlg,string table_name)
        {
            using (OracleConnection conn = new OracleConnection(this.MC7OraDB.ConnectionString()))
            {
                conn.Open();
                var user_tables_dbo = new User_Tables_dbo(conn);
                return user_tables_dbo.GetUserTables(srchPartFlg, table_name);
            }
        }

        /// <summary>
        /// These three ids are static, so every Workspace shares one paging state across
        /// DBUpdHstInfo calls. end_hst_id is the highest id of the last result. last_hst_id is the
        /// last accepted header. last_hst_id_nofound is the last header scanned when no login could
        /// be tied to the search.
        /// </summary>
        public static decimal end_hst_id = 0;
        public static decimal last_hst_id = 0;
        public static decimal last_hst_id_nofound = 0;

        /// <summary>
        /// Rebuilds one group of database updates from the history headers and returns it with the
        /// changed table data. The group comes from an operation history, from a table row's
        /// history, or from a scan of the user's headers. A resetLastHstIdFlg call starts from the
        /// beginning; later calls continue from the static ids.
        /// </summary>
        public DBUpdHstInfo DBUpdHstInfo ( string srchModuleID, string srchUsrId, string srchActionId, string srchSrvReqNo, string srchTblNm, string srchPkey, string srchUpdCntr, bool srchOperHistFlg, bool resetLastHstIdFlg, bool dac_flg, bool desc_flg)
        {
            DBUpdHstInfo dbUpdHstInfo = new DBUpdHstInfo();
            Dictionary<string, bool> tblUpdSrvFlg = new Dictionary<string, bool>();
            Boolean historyMode = false;
            DateTime? startDt = null;
            DateTime? endDt = null;

            // A reset zeros all three paging ids. Without a reset, an id of zero in
            // last_hst_id_nofound switches to history mode.
            if( resetLastHstIdFlg)
            {
                Workspace.end_hst_id = 0;
                Workspace.last_hst_id = 0;
                Workspace.last_hst_id_nofound = 0;
            }
            else if( Workspace.last_hst_id_nofound == 0)
            {
                historyMode = true;
            }

            // History mode drops the action and server request filters, so the search relies on
            // the user and table conditions alone.
            if (historyMode)
            {
                srchActionId = string.Empty;
                srchSrvReqNo = string.Empty;
            }

            using (OracleConnection conn = new OracleConnection(this.MC7OraDB.ConnectionString()))
            {
                conn.Open();
                var user_columns_dbo = new User_Columns_dbo(conn);
                var fct_Hst_Header_dbo = new Fct_Hst_Header_dbo(conn);

                DataTable srchOprHistory = null;
                if (srchOperHistFlg)
                {
                    srchOprHistory = fct_Hst_Header_dbo.SrchOprHistory(srchUsrId, srchModuleID, srchActionId, srchSrvReqNo);
                }
                // When the operation history search returns rows, the first row's action id
                // defines the group, and every other branch is skipped.
                if ((srchOprHistory != null) && (srchOprHistory.Rows.Count > 0))
                {
                    /*操作履歴を元にして検索*/
                    dbUpdHstInfo.lstHstHeaderInfo = fct_Hst_Header_dbo.GetHstHeaderByActionId((string)srchOprHistory.Rows[0]["ACTION_ID"]);
                }
                else
                {
                    // A server request number supplies the START_DT and END_DT window and, when no
                    // user was given, the user id.
                    if (!string.IsNullOrEmpty(srchSrvReqNo))
                    {
                        var fct_Srv_Request_dbo = new Fct_Srv_Request_dbo(conn);

                        DataTable fct_Srv_Request = fct_Srv_Request_dbo.GeByUpdSrvReqNo(srchSrvReqNo);
                        if ((fct_Srv_Request != null) && (fct_Srv_Request.Rows.Count > 0))
                        {
                            startDt = (DateTime?)fct_Srv_Request.Rows[0]["START_DT"];
                            endDt = (DateTime?)fct_Srv_Request.Rows[0]["END_DT"];
                            if (string.IsNullOrEmpty(srchUsrId))
                            {
                                srchUsrId = (string)fct_Srv_Request.Rows[0]["USER_ID"];
                            }
                        }
                    }

                    var hst_Table_dbo = new Hst_Table_dbo(conn);
                    dbUpdHstInfo.lstHstHeaderInfo = new List<FctHstHeaderInfo>();
                    // With a table name, the group is built around the first history header of
                    // that table's row. The header search starts after the larger of last_hst_id
                    // and last_hst_id_nofound, so repeated calls step forward through later
                    // changes.
                    if (!string.IsNullOrEmpty(srchTblNm))
                    {
                        
                        List<TabColumnInfo> keyCols = null;
                        keyCols = this.GetPKeyCols(srchTblNm);
                        var lst = fct_Hst_Header_dbo.GetHstHeaderByTableName(srchUsrId, srchTblNm, srchSrvReqNo, keyCols, srchPkey, srchUpdCntr, Math.Max(last_hst_id,last_hst_id_nofound));

                        if (lst.Count > 0)
                        {
                            srchUsrId = lst[0].hst_user_id;

                            // The server request number is taken from the first history row only
                            // if its table has an upd_srv_req_no column; otherwise it becomes
                            // null.
                            var firstHstDataT = hst_Table_dbo.GetDataTableByHistID(lst[0].table_name, lst[0].hst_id, null, null, false, null, null, null ,null);
                            srchSrvReqNo = firstHstDataT.Columns.Contains("upd_srv_req_no") ? firstHstDataT.Rows[0]["upd_srv_req_no"] as string : null;

                            // Reads the user's headers in ascending order starting one id before
                            // the found header, so lst2[0] is that header or the one just before
                            // it. The first entry's action id, when present, decides the grouping
                            // method.
                            var lst2 = fct_Hst_Header_dbo.GetHstHeaderByUserIdAsc(srchUsrId, lst[0].hst_id - 1,dac_flg);
                            // A real action id, neither empty nor "0", groups by action;
                            // last_hst_id then moves to the first header of that group.
                            if (!string.IsNullOrEmpty(lst2[0].action_id) && lst2[0].action_id != "0")
                            {
                                dbUpdHstInfo.lstHstHeaderInfo = fct_Hst_Header_dbo.GetHstHeaderByActionId(lst2[0].action_id);
                                last_hst_id = dbUpdHstInfo.lstHstHeaderInfo[0].hst_id;

                            }
                            else
                            {
                                decimal execHistId;
                                decimal logInHistID;
                                execHistId = 0;
                                logInHistID = 0;

                                var fct_Login_R_dbo = new Fct_Login_R_dbo(conn);
                                // Without an action id, the login record of the execution is
                                // looked up; a positive execution id groups the headers by that
                                // execution and login.
                                fct_Login_R_dbo.GetExecHistId(srchUsrId, lst2[0].hst_id, out execHistId, out logInHistID);
                                if (execHistId > 0)
                                {
                                    dbUpdHstInfo.lstHstHeaderInfo = fct_Hst_Header_dbo.GetHstHeaderByExecHistId(srchUsrId, execHistId, logInHistID);
                                    last_hst_id = dbUpdHstInfo.lstHstHeaderInfo[0].hst_id;
                                }
                                else
                                {
                                    // Failing that, the first pause longer than 30 seconds ends
                                    // the group. With times 10:00:00, 10:00:10 and 10:01:00, the
                                    // 50-second gap sits after index 1, so last_hst_id becomes
                                    // lst2[1].hst_id + 1 and no headers are added here.
                                    for(var i = 1; i < lst2.Count; i++)
                                    {
                                        if(lst2[i-1].hst_time.AddSeconds(30) < lst2[i].hst_time)
                                        {
                                            last_hst_id = lst2[i-1].hst_id + 1;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // No history for the table returns the empty result at once, without
                            // touching end_hst_id.
                            return dbUpdHstInfo;
                        }
                    }
                    // The user scan runs when the branches above produced no headers, including
                    // the table branch falling through with an empty list.
                    if (dbUpdHstInfo.lstHstHeaderInfo.Count == 0)
                    {
                        List<FctHstHeaderInfo> lstLogInLogOut = null;
                        List<FctHstHeaderInfo> lstHstHeaderInfo;
                        // Descending order scans back from the larger paging id; ascending order
                        // continues after end_hst_id, the end of the previous result.
                        if (desc_flg)
                        {
                            lstHstHeaderInfo = fct_Hst_Header_dbo.GetHstHeaderByUserId(srchUsrId, startDt, endDt, Math.Max(last_hst_id, last_hst_id_nofound), dac_flg, true);
                        }
                        else
                        {
                            lstHstHeaderInfo = fct_Hst_Header_dbo.GetHstHeaderByUserId(srchUsrId, startDt, endDt, end_hst_id, dac_flg, false);
                        }
                        bool loginFound = false;
                        bool actFound = false;
                        // With neither a module id nor a server request number, there is nothing
                        // to resolve besides the user, so the login is treated as found from the
                        // start.
                        if (string.IsNullOrEmpty(srchModuleID) && string.IsNullOrEmpty(srchSrvReqNo))
                        {
                            loginFound = true;
                        }
                        if ( lstHstHeaderInfo.Count > 0)
                        {
                            if (loginFound)
                            {
                                if (string.IsNullOrEmpty(srchUsrId))
                                {
                                    srchUsrId = lstHstHeaderInfo[0].hst_user_id;
                                }
                                // The login and logout ids of the user around the newest header
                                // mark where the session began.
                                lstLogInLogOut = fct_Hst_Header_dbo.GetLoginHstId(srchUsrId, lstHstHeaderInfo[0].hst_id);
                            }
                        }

                        foreach (FctHstHeaderInfo fctHstHeaderInfo in lstHstHeaderInfo)
                        {
                            DataTable histDataT = null;
                            if ((lstLogInLogOut != null) && (lstLogInLogOut.Count > 0))
                            {
                                // When scanning backwards, reaching the session's first login or
                                // logout id ends the scan.
                                if( desc_flg && fctHstHeaderInfo.hst_id <= lstLogInLogOut[0].hst_id)
                                {
                                    break;
                                }
                            }

                            // Rows of type D are read only once the login is resolved, and only
                            // while they fall within 30 seconds of the last accepted header's
                            // time; an empty result accepts the first one.
                            if (fctHstHeaderInfo.hst_type == "D")
                            {
                                /*ログイン履歴*/
                                if (loginFound)
                                {
                                    if ((dbUpdHstInfo.lstHstHeaderInfo.Count == 0) || (dbUpdHstInfo.lstHstHeaderInfo.Last().hst_time.AddSeconds(-30) < fctHstHeaderInfo.hst_time))
                                    {
                                        histDataT = hst_Table_dbo.GetDataTableByHistID(fctHstHeaderInfo.table_name, fctHstHeaderInfo.hst_id, null, null, false, null, null, null ,null);
                                    }
                                }
                                else
                                {
                                    /*履歴テーブルにモジュールIDがないので検索対象外*/
                                }
                            }
                            else
                            {
                                // Whether a table carries upd_srv_req_no is checked once per table
                                // name by reading an empty row, then cached in tblUpdSrvFlg; a
                                // missing column is logged as a warning once.
                                if (tblUpdSrvFlg.ContainsKey(fctHstHeaderInfo.table_name) == false)
                                {
                                    var emptyRow = hst_Table_dbo.GetEmptyRow(fctHstHeaderInfo.table_name);
                                    if (emptyRow.Columns.Contains("upd_srv_req_no"))
                                    {
                                        tblUpdSrvFlg.Add(fctHstHeaderInfo.table_name, true);
                                    }
                                    else
                                    {
                                        tblUpdSrvFlg.Add(fctHstHeaderInfo.table_name, false);
                                        Log.WriteLine(
                                            string.Format(
                                                "{0} に [upd_srv_req_no]カラムがないです。", fctHstHeaderInfo.table_name),
                                            Log.MessageType_WARN);
                                    }
                                }

                                histDataT = null;
                                if (tblUpdSrvFlg[fctHstHeaderInfo.table_name])
                                {
                                    /*変更テーブルデータを取得*/
                                    histDataT = hst_Table_dbo.GetDataTableByHistID(fctHstHeaderInfo.table_name, fctHstHeaderInfo.hst_id, srchModuleID, srchSrvReqNo, actFound, null, null, null ,null);
                                    // The first matching row resolves the remaining conditions.
                                    // Its server request number becomes the filter for later rows,
                                    // actFound is set, and if the login was not yet known it is
                                    // looked up from the row's update user.
                                    if ((!loginFound || string.IsNullOrEmpty(srchSrvReqNo)) && (histDataT != null) && (histDataT.Rows.Count > 0))
                                    {
                                        /*ユーザさえ離れていなければ履歴IDは連続しているはずなので解決済みとする*/
                                        srchSrvReqNo = histDataT.Rows[0]["upd_srv_req_no"] as string;
                                        actFound = true;
                                        if (!loginFound)
                                        {
                                            loginFound = true;
                                            lstLogInLogOut = fct_Hst_Header_dbo.GetLoginHstId(histDataT.Rows[0]["upd_usr_id"] as string, fctHstHeaderInfo.hst_id);
                                        }
                                        Log.WriteLine(
                                                string.Format(
                                                    "ユーザID以外の条件が解決しました。hst_id:[{0}] usr_id:[{1}] upd_srv_req_no:[{2}]", fctHstHeaderInfo.hst_id,histDataT.Rows[0]["upd_usr_id"] as string, histDataT.Rows[0]["upd_srv_req_no"] as string),
                                                Log.MessageType_LOG);
                                    }
                                }
                                else if ((dbUpdHstInfo.lstHstHeaderInfo.Count == 0) || (dbUpdHstInfo.lstHstHeaderInfo.Last().hst_time.AddSeconds(-30) < fctHstHeaderInfo.hst_time))
                                {
                                    /*プロパティしかないテーブルでは更新サーバリクエストNoがない場合があるので*/
                                    histDataT = hst_Table_dbo.GetDataTableByHistID(fctHstHeaderInfo.table_name, fctHstHeaderInfo.hst_id, srchModuleID, null, false, null, null, null ,null);
                                }
                            }
                            // A header with data joins the group and moves last_hst_id to it.
                            if ((histDataT != null) && (histDataT.Rows.Count > 0))
                            {
                                string upd_srv_req_no = null;
                                if (histDataT.Columns.Contains("upd_srv_req_no"))
                                {
                                    upd_srv_req_no = histDataT.Rows[0]["upd_srv_req_no"] as string;
                                }

                                dbUpdHstInfo.lstHstHeaderInfo.Add(fctHstHeaderInfo);
                                last_hst_id = fctHstHeaderInfo.hst_id;
                                // The batch log header and its messages are added once, for the
                                // first server request number found; later ones do not add more.
                                if (!string.IsNullOrEmpty(upd_srv_req_no) && (dbUpdHstInfo.lstTabDBUpd == null))
                                {
                                    dbUpdHstInfo.lstTabDBUpd = new List<DBUpdHstInfo.TabDBUpd>();
                                    var fct_Batch_Log_H_dbo = new Fct_Batch_Log_H_dbo(conn);
                                    var fct_Batch_Log_H = fct_Batch_Log_H_dbo.GeByUpdSrvReqNo(upd_srv_req_no);
                                    if (fct_Batch_Log_H != null & fct_Batch_Log_H.Rows.Count > 0)
                                    {
                                        var tabDBUpd = new DBUpdHstInfo.TabDBUpd();
                                        tabDBUpd.table_name = "FCT_BATCH_LOG_H_ALL";
                                        tabDBUpd.dt = fct_Batch_Log_H;
                                        dbUpdHstInfo.lstTabDBUpd.Add(tabDBUpd);

                                        DataTable fct_Batch_Log_Msg;
                                        var fct_Batch_Log_Msg_dbo = new Fct_Batch_Log_Msg_dbo(conn);
                                        fct_Batch_Log_Msg = fct_Batch_Log_Msg_dbo.GeByBatchLogNo(fct_Batch_Log_H.Rows[0]["BATCH_LOG_NO"] as string);
                                        if (fct_Batch_Log_Msg != null & fct_Batch_Log_Msg.Rows.Count > 0)
                                        {
                                            tabDBUpd = new DBUpdHstInfo.TabDBUpd();
                                            tabDBUpd.table_name = "FCT_BATCH_LOG_MSG_ALL";
                                            tabDBUpd.dt = fct_Batch_Log_Msg;
                                            dbUpdHstInfo.lstTabDBUpd.Add(tabDBUpd);
                                        }
                                    }
                                }
                            }
                            else if ((dbUpdHstInfo.lstHstHeaderInfo.Count > 0) && ((dbUpdHstInfo.lstHstHeaderInfo[dbUpdHstInfo.lstHstHeaderInfo.Count - 1].hst_time.AddSeconds(-30) > fctHstHeaderInfo.hst_time)))
                            {
                                // A header more than 30 seconds earlier than the last accepted one
                                // ends the scan, since the updates are no longer part of the same
                                // burst.
                                break; // foreach
                            }
                        }
                        // When no login could be tied to the search, the last scanned id is stored
                        // so that the next call resumes after it and history mode stays off.
                        if( lstHstHeaderInfo.Count > 0 && !loginFound)
                        {
                            last_hst_id_nofound = lstHstHeaderInfo[lstHstHeaderInfo.Count-1].hst_id;
                        }
                    }
                }
                // The result is sorted by hst_id, and end_hst_id is set to its largest id, which
                // the next ascending scan starts after.
                if( dbUpdHstInfo.lstHstHeaderInfo != null && dbUpdHstInfo.lstHstHeaderInfo.Count > 0)
                {
                    dbUpdHstInfo.lstHstHeaderInfo = dbUpdHstInfo.lstHstHeaderInfo.OrderBy(x => x.hst_id).ToList();
                    end_hst_id = dbUpdHstInfo.lstHstHeaderInfo.Last().hst_id;

                    // InitLstTabDBHists groups the headers by table; each table's history rows are
                    // then read by their id list and given key strings.
                    dbUpdHstInfo.InitLstTabDBHists(this, user_columns_dbo);
                    var hst_Table_dbo = new Hst_Table_dbo(conn);
                    foreach (var tabDBHists in dbUpdHstInfo.lstTabDBUpdHist)
                    {
                        tabDBHists.dt = hst_Table_dbo.GetDataTableByHistID(tabDBHists.table_name, tabDBHists.lstHstId);
                        dbUpdHstInfo.SetPkeyStr(tabDBHists, hst_Table_dbo);
                    }
                }
            }
            return dbUpdHstInfo;
        }



        /// <summary>
        /// Opens its own connection; matching by part of a name follows srchPartFlg in
        /// User_Columns_dbo.
        /// </summary>
        public List<UserColumnInfo> GetUserCols(bool srchPartFlg, string table_name, string col_name)
        {
            using (OracleConnection conn = new OracleConnection(this.MC7OraDB.ConnectionString()))
            {
                conn.Open();
                var user_columns_dbo = new User_Columns_dbo(conn);
                return user_columns_dbo.GetUserCols(srchPartFlg, table_name, col_name);
            }
        }
        public List<UserColumnInfo> GetPKeyColsFromDB(string table_name)
        {
            using (OracleConnection conn = new OracleConnection(this.MC7OraDB.ConnectionString()))
            {
                conn.Open();
                var user_columns_dbo = new User_Columns_dbo(conn);
                return user_columns_dbo.GetPKeyCols(table_name);
            }
        }
        /// <summary>
        /// Answers from the loaded column JSON, not from the database. The table is found by its
        /// upper-cased general name, and the column list comes from dictColInfo under its
        /// sub-project and tbl_nm; a missing sub-project entry throws. An unknown table returns
        /// null.
        /// </summary>
        public List<TabColumnInfo> GetPKeyCols(string table_name)
        {

            string targetTableNm = GetGeneralTableNm(table_name.ToUpper());
            if (this.oEntity.dictTableInfo.ContainsKey(targetTableNm))
            {
                var tInfo = this.oEntity.dictTableInfo[targetTableNm];
                return this.oEntity.dictColInfo[tInfo.subProjID][tInfo.tbl_nm].FindAll(n => n.isKey == true);
            }
            return null;
        }

        /// <summary>
        /// Builds the list of expected triggers with their SQL file paths and hands it, together
        /// with the triggers found in the database, to CompareList.CompLstTrigg.
        /// </summary>
        public List<CompareList.CompLstTriggRslt> CheckUserTriggers(string talbe_name)
        {

            List<TriggerInfo> oraLstTrigger = null;

            var trigger_types = new List<string>();
            List<string> lstProjId = null;

            var lstCompLstTriggRslt = new List<CompareList.CompLstTriggRslt>();

            // With a table name, the filter is the names of every table-type member of that
            // general family.
            if (!string.IsNullOrEmpty(talbe_name))
            {
                foreach (var srchTableInfo in this.oEntity.GetTableInfosByGeneralTableNm(talbe_name))
                {
                    if (srchTableInfo.obj_typ == "T")
                    {

                        trigger_types.Add(srchTableInfo.tbl_nm);
                    }
                }
            }
            else
            {
                // Without a table name, trigger scripts from the other objects are expected as
                // well, with no table info attached.
                foreach (var oSQLScriptInfo in this.oEntity.lstOthObj)
                {

                    if (DBParamEntity_R702.isTrigger(oSQLScriptInfo.objTyp))
                    {
                        lstCompLstTriggRslt.Add(new CompareList.CompLstTriggRslt()
                        {
                            tInfo = null,
                            trigger_name = oSQLScriptInfo.objNm,
                            trigger_full_file_name = oSQLScriptInfo.path
                        });
                    }
                }
            }
            using (OracleConnection conn = new OracleConnection())
            {
                conn.ConnectionString =this.MC7OraDB.ConnectionString();
                conn.Open();

                // The project list is passed to the database query only for an unfiltered check;
                // with a table filter it stays null.
                if (trigger_types.Count == 0)
                {
                    lstProjId = this.oEntity.GetLstProjIDFromSProjDBFolderInfo();
                }
                var user_triggers_dbo = new User_Triggers_dbo(conn);

                oraLstTrigger = user_triggers_dbo.GetUserTriggers(this.MCVer, lstProjId, trigger_types);
            }

            // Each selected table adds one entry per trigger name it carries: K, U, L, R and D.
            foreach (var tInfo in this.oEntity.dictTableInfo.Values)
            {
                if (trigger_types.Count <= 0 || trigger_types.Contains(tInfo.tbl_nm))
                {
                    if (!string.IsNullOrEmpty(tInfo.tri_k_nm))
                    {
                        lstCompLstTriggRslt.Add(new CompareList.CompLstTriggRslt()
                        {
                            tInfo = tInfo,
                            trigger_name = tInfo.tri_k_nm,
                            trigger_full_file_name = this.GetTriggerKSQLFileName(tInfo)
                        });

                    }
                    // The U trigger is not expected for a table that IsPObj reports as a P object.
                    if (!string.IsNullOrEmpty(tInfo.tri_u_nm) && tInfo.IsPObj(this.oEntity.dictTableInfo)==false )
                    {
                        lstCompLstTriggRslt.Add(new CompareList.CompLstTriggRslt()
                        {
                            tInfo = tInfo,
                            trigger_name = tInfo.tri_u_nm,
                            trigger_full_file_name = this.GetTriggerUSQLFileName(tInfo)
                        });

                    }
                    if (!string.IsNullOrEmpty(tInfo.tri_l_nm))
                    {
                        lstCompLstTriggRslt.Add(new CompareList.CompLstTriggRslt()
                        {
                            tInfo = tInfo,
                            trigger_name = tInfo.tri_l_nm,
                            trigger_full_file_name = this.GetTriggerLSQLFileName(tInfo)
                        });
                    }
                    if (!string.IsNullOrEmpty(tInfo.tri_r_nm))
                    {
                        lstCompLstTriggRslt.Add(new CompareList.CompLstTriggRslt()
                        {
                            tInfo = tInfo,
                            trigger_name = tInfo.tri_r_nm,
                            trigger_full_file_name = this.GetTriggerRSQLFileName(tInfo)
                        });

                    }
                    if (!string.IsNullOrEmpty(tInfo.tri_d_nm))
                    {
                        lstCompLstTriggRslt.Add(new CompareList.CompLstTriggRslt()
                        {
                            tInfo = tInfo,
                            trigger_name = tInfo.tri_d_nm,
                            trigger_full_file_name = this.GetTriggerDSQLFileName()
                        });

                    }
                }
            }

            return CompareList.CompLstTrigg(oraLstTrigger, lstCompLstTriggRslt, lstProjId, this.oEntity);
        }

        /// <summary>
        /// Walks from the last line backwards and removes lines that are empty or that read SPOOL
        /// OFF; or SET SERVEROUTPUT OFF; once upper-cased with spaces removed, stopping at the
        /// first other line. For "SELECT 1 FROM DUAL;", "spool off ;", "" the last two lines are
        /// removed. A list of only such lines becomes empty.
        /// </summary>
        public void TrimEndSpoolOff(List<string> context)
        {
            /* SPOOL off をコメントで更新してしまった場合 */
            for (var i = context.Count - 1; i >= 0; i--)
            {
                var c = context[i].ToUpper().Replace(" ", "");
                if (!string.IsNullOrEmpty(c) && c != "SPOOLOFF;" && c != "SETSERVEROUTPUTOFF;")
                {
                    break;
                }
                context.RemoveAt(i);
            }
        }

        /// <summary>
        /// The project is the first two characters, so MAUA resolves under project MA.
        /// </summary>
        public string GetSubProjDBFolder(string subProjID)
        {
            string projID = subProjID.Substring(0, 2);
            return GetSubProjDBFolder(projID, subProjID);
        }

        /// <summary>
        /// Example: sub-project MAUA gives &lt;MA database folder&gt;\MAUA\MAUADBDef.xlsm.
        /// </summary>
        public string GetDBDefFileName(string subProjID)
        {
            return Path.Combine(GetSubProjDBFolder(subProjID), subProjID + @"DBDef.xlsm");
        }

        /// <summary>
        /// Returns the first table, in dictionary order, whose name or comment matches src under
        /// Tools.compareVal, or null when none does.
        /// </summary>
        public TableInfo GetTableInfo(string src)
        {
            foreach(var tInfo in this.oEntity.dictTableInfo.Values)
            {
                if ( Tools.compareVal(false, src, new string[] { tInfo.tbl_nm, tInfo.cmmt }, null, false))
                {
                    return tInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// Appends every table that lstTInfo lacks, keeping the existing order ahead of the added
        /// ones.
        /// </summary>
        private void AppendRemarkLstInfo(List<TableInfo> lstTInfo_All, List<TableInfo> lstTInfo)
        {
            foreach (var t in lstTInfo_All)
            {
                if (!lstTInfo.Contains(t))
                {
                    lstTInfo.Add(t);
                }
            }
        }

        public string TranslateToJ_Strict(SQLQuery oSQLQuery, List<Element> lstEle, string transTableAliasTyp, bool convertStrFlg, int orgLno)
        {
            return StringTools.AddEmptyLine(
                  TranslateToJ_Strict(oSQLQuery, lstEle, transTableAliasTyp, convertStrFlg),
                  lstEle[0].lno - 1,
                  orgLno - lstEle[lstEle.Count - 1].lno);
        }

        /// <summary>
        /// Splits the elements into runs that reference the same tables, and translates each run
        /// into comment names with only the tables visible to it, so a column resolves against its
        /// own subquery's tables first. Blank lines are inserted between runs to keep the source
        /// line count.
        /// </summary>
        public string TranslateToJ_Strict(SQLQuery oSQLQuery, List<Element> lstEle , string transTableAliasTyp, bool convertStrFlg )
        {
            
            StringBuilder sbRslt = new StringBuilder();
            List<TableInfo> lstTInfo = new List<TableInfo> ();
            List<TabAliasInfo> lstTabAlias = new List<TabAliasInfo>();
            Element oLastEle = null;
            Element oEle = null;
            List<Element> lstEleCalc = new List<Element>();
            int iCalcEnd = -1;
            bool chkTableFlg = false;
            Element parentEle = null;

            List<TableInfo> lstTInfo_All = new List<TableInfo>();
            List<TabAliasInfo> lstTabAlias_All = new List<TabAliasInfo>();
            // Every table referenced anywhere in the query; AppendRemarkLstInfo adds these after
            // each run's own tables as a fallback for column lookup.
            SQLQuery.GetRefTableInfoLst(lstTInfo_All, lstTabAlias_All, oSQLQuery);

            while (iCalcEnd + 1 < lstEle.Count)
            {
                iCalcEnd += 1;
                oEle = lstEle[iCalcEnd];

                chkTableFlg = false;
                // An element stays in the current run when it is the first element, when no parent
                // element with table references exists yet, or when it references the same tables
                // as the parent.
                if (iCalcEnd == 0 || parentEle == null || SQLQuery.IsSameRefTableInfoLst(parentEle, oEle))
                {
                    /* 参照テーブルが全部同じの時 */
                    lstEleCalc.Add(oEle);
                    if( parentEle == null )
                    {
                        // The first element of a run that yields table references becomes the
                        // parent the following elements are compared with.
                        if ( SQLQuery.GetRefTableInfoLst(lstTInfo,lstTabAlias, oEle))
                        {
                            parentEle = oEle;
                        }
                    }


                }
                else
                {
                    chkTableFlg = true;
                }

                // A differing element closes the current run: the run is translated, and the
                // differing element starts a new run.
                if (chkTableFlg)
                {
                    AppendRemarkLstInfo(lstTInfo_All, lstTInfo);
                    TabAliasInfo.Merge(lstTabAlias, oSQLQuery.reflstTabAlias);
                    sbRslt.Append(Translate(lstTInfo, lstTabAlias, lstEleCalc, true, false, false, true, transTableAliasTyp, convertStrFlg));

                    if( oLastEle.lno != oEle.lno)
                    {
                        for(var miss = 0 ; miss < (oEle.lno - oLastEle.lno) ; miss++)
                        {
                            sbRslt.AppendLine();
                        }
                    }

                    lstEleCalc = new List<Element>();
                    lstEleCalc.Add(oEle);

                    parentEle = null ;
                    // The table and alias lists are not cleared between runs, so references
                    // gathered earlier stay available to later runs.
                    if (SQLQuery.GetRefTableInfoLst(lstTInfo, lstTabAlias, oEle))
                    {
                        parentEle = oEle;
                    }
                }

                // After the last element, whatever run remains is translated the same way.
                if (iCalcEnd == lstEle.Count - 1 && lstEleCalc.Count > 0)
                {
                    /* 残りの処理を実行 */
                    if (parentEle == null)
                    {
                        SQLQuery.GetRefTableInfoLst(lstTInfo, lstTabAlias, oEle);
                    }

                    AppendRemarkLstInfo(lstTInfo_All, lstTInfo);
                    TabAliasInfo.Merge(lstTabAlias, oSQLQuery.reflstTabAlias);

                    sbRslt.Append(Translate(lstTInfo, lstTabAlias, lstEleCalc, true, false, false, true, transTableAliasTyp, convertStrFlg));
                }
                oLastEle = oEle;
            }

            return sbRslt.ToString() ;
        }

        /// <summary>
        /// Rewrites each word token, and each string token when convertStrFlg is set, in place by
        /// setting its dest: first through the known aliases, then, with chkTblNm, through every
        /// loaded table, and then, with chkColNm, through the columns of the tables in scope. JFlg
        /// selects comment names as the output; otherwise physical names are produced. lstTInfo and
        /// lstTabAlias are changed in place as tables and aliases are met.
        /// </summary>
        public string Translate(List<TableInfo> lstTInfo,List<TabAliasInfo> lstTabAlias, List<Element> lstEle, bool JFlg, bool linebyLineFlg, bool chkTblNm , bool chkColNm ,string transTableAliasTyp, bool convertStrFlg  )
        {
            var sb = new StringBuilder();
            int i;

            Dictionary<Element, TableInfo> dictTrans = new Dictionary<Element, TableInfo> ();


            for (i = 0; i < lstEle.Count; i++)
            {
                Element oEle = lstEle[i];
                // Only words and, when enabled, quoted strings can be translated; other tokens
                // keep their text.
                if ( (oEle.tType == TokenType.Word) || (convertStrFlg && (oEle.tType == TokenType.String)))
                {
                    Element oNextWordTokken;
                    Element oPmWordTokken;
                    Boolean transFlg = false;
                    Boolean partTableFlg = false;
                    TableInfo oPartTableInfo = null;

                    if (lstTabAlias !=null && lstTabAlias.Count > 0 && (oEle.tType == TokenType.Word) )
                    {
                        // Aliases are tried from the last added backwards, so the most recently
                        // seen alias with a given name wins.
                        for (var j = lstTabAlias.Count - 1; j >= 0; j--)
                        {
                            var oTabAlias = lstTabAlias[j];
                            /* エイリアスから変換 */
                            var oRef = oTabAlias.tInfo;
                            if (oRef == null)
                            {
                                continue;
                            }

                            if (JFlg)
                            {

                                // In JFlg mode a token equal to an alias name is resolved through
                                // that alias. Its table is moved to the end of lstTInfo in
                                // line-by-line mode, or added if absent.
                                if (!String.IsNullOrEmpty(oTabAlias.aliasNm) && Tools.compareVal(false, oEle.raw, new string[] { oTabAlias.aliasNm }, null, false))
                                {
                                    /* エイリアスを先にチェック */
                                    if (linebyLineFlg &&
                                       lstTInfo.Contains(oRef))
                                    {
                                        lstTInfo.Remove(oRef);
                                    }
                                    if (!lstTInfo.Contains(oRef))
                                    {
                                        lstTInfo.Add(oRef);
                                    }

                                    oEle.aliasDefTyp = 2;  // エイリアスが指定なし -> 実テーブル名変換 -> エイリアスのみ
                                    // Looks two tokens back to tell an alias definition from an
                                    // alias use.
                                    if (i >= 2)
                                    {
                                        oNextWordTokken = lstEle[i - 1];
                                        oPmWordTokken = lstEle[i - 2];
                                        // A table name followed by a separator and then this alias
                                        // means the alias is being declared right after its table;
                                        // aliasDefTyp 1 keeps the alias text unchanged. The same
                                        // holds when the previous token is Empty and the one
                                        // before it is already a table.
                                        if (oNextWordTokken.tType != TokenType.Word && oPmWordTokken.tType == TokenType.Word && !String.Equals(oNextWordTokken.raw, ".", StringComparison.OrdinalIgnoreCase) && Tools.compareVal(false, oPmWordTokken.dest, new string[] { oRef.tbl_nm, oRef.cmmt }, null, false)
                                        || oNextWordTokken.tType == TokenType.Empty && oPmWordTokken.destTyp == "T" )
                                        {
                                            oEle.aliasDefTyp = 1; // エイリアスが, スペースで実テーブル名 -> 暗黙的にエイリアスあり -> 実テーブル名を追加
                                        }
                                        else if (String.Equals(oNextWordTokken.raw, ".", StringComparison.OrdinalIgnoreCase) && (oPmWordTokken.destTyp == "T"))
                                        {
                                            // After a dot that follows a table, this token is a
                                            // column rather than an alias, so the next alias is
                                            // tried.
                                            continue;
                                        }
                                    }
                                }
                                else
                                {
                                    // A non-alias token is matched against the alias's table name
                                    // or its _$S, _$U, _L, _R, __L and __R variants, unless
                                    // chkTblNm is set, in which case the table scan below handles
                                    // it.
                                    if (chkTblNm || !Tools.compareVal(false, oEle.raw, new string[] { oTabAlias.tblNm, oRef.tbl_nm + "_$S", oRef.tbl_nm + "_$U", oRef.tbl_nm + "_L", oRef.tbl_nm + "_R", oRef.tbl_nm + "__L", oRef.tbl_nm + "__R" }, null, false))
                                    {
                                        continue;
                                    }
                                }
                            }
                            else
                            {
                                /* テーブル名から解決 */
                                if (!Tools.compareVal(false, oEle.raw, new string[] { oTabAlias.tInfo.tbl_nm, oTabAlias.tInfo.cmmt }, null, false))
                                {
                                    continue;
                                }
                                // When translating to physical names, the token must match the
                                // alias table's name or comment; that table is then moved to the
                                // end of lstTInfo.
                                if (lstTInfo.Contains(oRef))
                                {
                                    lstTInfo.Remove(oRef);
                                }
                                lstTInfo.Add(oRef);
                                // A non-word separator followed by the alias name marks a "table
                                // alias" declaration, which gets aliasDefTyp 1.
                                if (lstEle.Count > i + 2)
                                {
                                    var nextToken = lstEle[i + 1];
                                    var next2Token = lstEle[i + 2];
                                    if (nextToken.tType != TokenType.Word && next2Token.tType == TokenType.Word && Tools.compareVal(false, next2Token.raw, new string[] { oTabAlias.aliasNm }, null, false))
                                    {
                                        oEle.aliasDefTyp = 1; // 引用元 ： テーブル名 エイリアス
                                    }
                                }
                            }

                            oEle.destTyp = "T";
                            oEle.ti = oRef;
                            // The output depends on aliasDefTyp: 1 keeps the comment text in JFlg
                            // mode and writes the physical table name otherwise, while any other
                            // value writes a comment name or the alias.
                            if (oEle.aliasDefTyp != 1)
                            {
                                if (JFlg)
                                {
                                    if (oEle.aliasDefTyp == 2)
                                    {
                                        // For an alias-only token A whose table comment name is N,
                                        // option "1" writes A, "2" writes N, and any other value
                                        // writes [A]N.
                                        if (transTableAliasTyp == "1")
                                        { 
                                            oEle.dest = oEle.raw ;
                                        }
                                        else if (transTableAliasTyp == "2")
                                        { 
                                            oEle.dest = oRef.GetTableJNm(oEle.raw);
                                        }
                                        else
                                        { 
                                            oEle.dest = "["+oEle.raw + "]" + oRef.GetTableJNm(oEle.raw);
                                        }
                                    }
                                    else
                                    { 
                                        oEle.dest = oRef.GetTableJNm(oEle.raw);
                                    }
                                }
                                else
                                {
                                    oEle.dest = oTabAlias.aliasNm;
                                }
                            }
                            else
                            {
                                if (!JFlg)
                                {
                                    oEle.dest = oRef.tbl_nm;
                                }
                            }
                           
                            transFlg = true;
                            break;
                        }
                    }

                    if (!transFlg )
                    {


                        // The full scan accepts the physical name, its suffix variants and the
                        // comment, and records the match in dictTrans so that the alias inference
                        // below can use it.
                        if ( chkTblNm && oEle.tType == TokenType.Word)
                        {
                            /* エイリアスをスキップしてテーブル名から変換 */
                            foreach (TableInfo tInfo in this.oEntity.dictTableInfo.Values)
                            {
                                if (Tools.compareVal(false, oEle.raw, new string[] { tInfo.tbl_nm, tInfo.tbl_nm + "_$S", tInfo.tbl_nm + "_$U", tInfo.tbl_nm + "_L", tInfo.tbl_nm + "_R", tInfo.tbl_nm+"__L", tInfo.tbl_nm+"__R", tInfo.cmmt }, null, false))
                                {
                                    if (lstTInfo.Contains(tInfo))
                                    {
                                        lstTInfo.Remove(tInfo);
                                    }
                                    lstTInfo.Add(tInfo);
                                    dictTrans.Add(oEle, tInfo);
                                    if (JFlg)
                                    {
                                        oEle.dest = tInfo.GetTableJNm(oEle.raw);
                                    }
                                    else
                                    {
                                        oEle.dest = tInfo.tbl_nm;
                                    }
                                    oEle.destTyp = "T";
                                    transFlg = true;
                                    break;
                                }
                                else if (!JFlg)
                                {

                                    // In physical mode, a token that equals a comment only after
                                    // （全社） or （共通） is appended is kept as a candidate instead of a
                                    // match.
                                    if (Tools.compareVal(false, oEle.raw + "（全社）", new string[] { tInfo.cmmt }, null, false)
                                     || Tools.compareVal(false, oEle.raw + "（共通）", new string[] { tInfo.cmmt }, null, false))
                                    {
                                        partTableFlg = true;
                                        // Among several candidates, the one with the shortest
                                        // physical name is kept.
                                        if (oPartTableInfo == null || oPartTableInfo.tbl_nm.Length > tInfo.tbl_nm.Length)
                                        {
                                            oPartTableInfo = tInfo;
                                        }
                                    }
                                }
                            }
                            if (!transFlg)
                            {
                                if (partTableFlg )
                                {
                                    if (lstTInfo.Contains(oPartTableInfo))
                                    {
                                        lstTInfo.Remove(oPartTableInfo);
                                    }
                                    lstTInfo.Add(oPartTableInfo);
                                    oEle.dest = oPartTableInfo.tbl_nm;
                                    oEle.destTyp = "T";

                                }
                            }
                        }

                        // Column translation runs only when no table or alias matched this token.
                        if (!transFlg & chkColNm )
                        {
                            /* カラム名から変換 */
                            List<TableInfo> lstCheckTInfo = null;
                            /* アルファベットテーブル名. 構文でテーブルエイリアスが変換できていない場合も解決する */
                            if ((i > 2))
                            {

                                oNextWordTokken = lstEle[i - 1];
                                oPmWordTokken = lstEle[i - 2];
                                // A token after "X." where X was resolved to a table is checked
                                // against that table alone.
                                if (String.Equals(oNextWordTokken.raw, ".", StringComparison.OrdinalIgnoreCase) && (oPmWordTokken.destTyp == "T") && (oPmWordTokken.ti != null))
                                {
                                    lstCheckTInfo = new List<TableInfo>();
                                    lstCheckTInfo.Add(oPmWordTokken.ti);
                                }
                            }
                            if (lstCheckTInfo == null)
                            {
                                // In line-by-line mode the most recently met table is tried first;
                                // otherwise lstTInfo order is used.
                                if (linebyLineFlg)
                                {
                                    lstCheckTInfo = new List<TableInfo>();
                                    for (var j = lstTInfo.Count - 1; j >= 0; j--)
                                    {
                                        lstCheckTInfo.Add(lstTInfo[j]);
                                    }
                                }
                                else
                                {
                                    lstCheckTInfo = lstTInfo;
                                }
                            }

                            for (var x = 0; x < lstCheckTInfo.Count; x++)
                            {
                                // Columns are looked up by sub-project and general table name; a
                                // table whose column JSON is not loaded makes this lookup throw.
                                var lstTabColInfo = this.oEntity.dictColInfo[lstCheckTInfo[x].subProjID][lstCheckTInfo[x].g_tbl_nm];

                                string valChk = oEle.raw;
                                // A quoted string is compared without its quotes: 'ITEM_CD'
                                // becomes ITEM_CD.
                                if (oEle.tType == TokenType.String)
                                {
                                    valChk = oEle.raw.Substring(1, oEle.raw.Length - 2);
                                }
                                // A leading $ is ignored in the comparison, so $ITEM_CD matches
                                // ITEM_CD.
                                if( valChk.StartsWith("$"))
                                { 
                                    valChk = valChk.Substring(1);
                                }
                                  foreach (var cInfo in lstTabColInfo)
                                    {
                                        if (Tools.compareVal(false, valChk, new string[] { cInfo.col_nm , cInfo.cmmt }, null, false))
                                        {
                                            if (JFlg)
                                        {
                                            if (oEle.tType == TokenType.String)
                                            {
                                                // A string token keeps quoting, wrapped in double
                                                // quotes around the comment.
                                                oEle.dest = "\"" + cInfo.cmmt + "\"";
                                            }
                                            else
                                            {
                                                oEle.dest = cInfo.cmmt;
                                            }
                                        }
                                        else
                                        {
                                            oEle.dest = cInfo.col_nm;
                                        }

                                        transFlg = true;
                                        break;
                                    }
                                }
                                if (transFlg)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // Without column checks, a table matched by the full scan and followed by whitespace
            // and an untranslated word that is not a join keyword is taken to declare an alias.
            // The alias is added to lstTabAlias for later calls.
            if (!chkColNm)
            {

                for (var j = 0; j < lstEle.Count; j++)
                {
                    Element xEle = lstEle[j];
                    if (xEle.destTyp == "T" && dictTrans.ContainsKey(xEle) && lstEle.Count > j + 2)
                    {
                        Element ele1 = lstEle[j + 1];
                        Element ele2 = lstEle[j + 2];
                        if (ele1.tType != TokenType.Word && string.IsNullOrWhiteSpace(ele1.raw) &&
                            ele2.tType == TokenType.Word && string.IsNullOrEmpty(ele2.dest) && !SQLPartFrom.IsJoinKeyWork(ele2.raw))
                        {
                            /* エイリアス推測 */
                            var aliasInfo = new TabAliasInfo();
                            aliasInfo.tblNm = xEle.raw;
                            aliasInfo.aliasNm = ele2.raw;
                            aliasInfo.tInfo = dictTrans[xEle];
                            lstTabAlias.Add(aliasInfo);
                        }

                    }
                }
            }

            // The translated text is rebuilt from the element list, not from the original source
            // string.
            return Phase.ToString(lstEle,false);
        }

        /// <summary>
        /// Parses the source text into elements first, then translates line by line without
        /// converting strings; empty or null text returns an empty string.
        /// </summary>
        public string Translate(List<TableInfo> lstTInfo, List<TabAliasInfo> lstTabAlias , string src, bool JFlg, bool chkTblNm, bool chkColNm, string transTableAliasTyp)
        {

            if (string.IsNullOrEmpty(src))
            {
                return string.Empty;
            }

            Phase oPhase = new Phase();
            var lstEle = oPhase.Parse(src, false, null);
            return this.Translate(lstTInfo, lstTabAlias, lstEle, JFlg ,true, chkTblNm, chkColNm,  transTableAliasTyp , false);
        }

        public string GetDBDefFileName(string projID,string subProjID)
        {
            return Path.Combine(GetSubProjDBFolder(projID,subProjID), subProjID + @"DBDef.xlsm");
        }

        /// <summary>
        /// Locates a table's or view's source SQL file under the sub-project's database folder. kbn
        /// adds _@&lt;kbn&gt; to the name of a non-table object's file.
        /// </summary>
        public string GetObjectSQLFileName(TableInfo tInfo, string kbn = null)
        {
            if (this.IsMC702AndAfter())
            {
                MCDBDir mCDirs = new MCDBDir(this.MCVer);

                var oSubProjDir =  DBParam_R702.GetOracle_sqlfile_Dir(this, tInfo.projID, tInfo.subProjID);

                var tableDir = Path.Combine(oSubProjDir, mCDirs.TABLE);
                var coviewDir = Path.Combine(oSubProjDir, mCDirs.CO_VIEW);

                // From 7.0.2 on, a table always lives in the TABLE directory, under its own name.
                if (tInfo.obj_typ == "T")
                {
                    return Path.Combine(tableDir, tInfo.tbl_nm + ".sql");
                }

                String fileNm ;
   
                if( string.IsNullOrEmpty(kbn))
                {
                    fileNm = tInfo.tbl_nm + ".sql";
                }
                else
                 {
                    fileNm = tInfo.tbl_nm + "_@" + kbn + ".sql";
                }
                
                // A recorded path is tried first, relative to the sub-project database folder; if
                // no file exists there, the CO_VIEW directory is used instead.
                if ( !string.IsNullOrEmpty(tInfo.path))
                { 
                    var path = Path.Combine(GetSubProjDBFolder(tInfo.projID, tInfo.subProjID), tInfo.path + "\\" + fileNm);
                    if( !File.Exists(path) )
                    {
                        path = Path.Combine(coviewDir, fileNm);
                    }
                    return path;
                }
                else
                {
                    return Path.Combine(coviewDir, fileNm);
                }

            }

            // Before 7.0.2, objects live under make\OBJECT, or under make\<path> when the table
            // info records a path.
            String subPath;

            if (string.IsNullOrEmpty(tInfo.path))
            {

                subPath = @"make\OBJECT\";

            }
            else
            {
                subPath = @"make\" + tInfo.path + @"\";
            }
            return Path.Combine(GetSubProjDBFolder(tInfo.projID,tInfo.subProjID), subPath + tInfo.tbl_nm + ".sql");
        }

        /// <summary>
        /// The R table SQL is generated in the work folder, next to the other files of its general
        /// table.
        /// </summary>
        public string GetTableRSQLFileName(TableInfo tInfo)
        {
            return Path.Combine(this.workFolder_MC7_DB , tInfo.g_tbl_nm + @"\" + tInfo.tbl_nmR + ".sql");
        }
        /// <summary>
        /// The key table file sits in the TEMP_TABLE directory from 7.0.2 on, or in make\OBJECT
        /// before that, named after tbl_nmK.
        /// </summary>
        public string GetTableKeySQLFileName(TableInfo tInfo)
        {

            if (this.IsMC702AndAfter())
            {
                MCDBDir mCDirs = new MCDBDir(this.MCVer);
                return Path.Combine(Path.Combine(DBParam_R702.GetOracle_sqlfile_Dir(this, tInfo.projID, tInfo.subProjID) , mCDirs.TEMP_TABLE), tInfo.tbl_nmK + ".sql");
            }

            return Path.Combine(GetSubProjDBFolder(tInfo.projID, tInfo.subProjID), @"make\OBJECT\" + tInfo.tbl_nmK + ".sql");
        }

        /// <summary>
        /// Comment and constraint scripts are generated files, placed under MC7_DB\&lt;g_tbl_nm&gt;
        /// with their own extensions.
        /// </summary>
        public string GetCommentSQLFileName(TableInfo tInfo)
        {
            return Path.Combine(this.workFolder_MC7_DB, tInfo.g_tbl_nm + @"\" + tInfo.tbl_nm + ".comment.sql");
        }

        public string GetConstraintSQLFileName(TableInfo tInfo)
        {
            return Path.Combine(this.workFolder_MC7_DB, tInfo.g_tbl_nm + @"\" + tInfo.tbl_nm + ".constraint.sql");
        }
        /// <summary>
        /// U and R trigger scripts are also read from the work folder, where the generators write
        /// them.
        /// </summary>
        public string GetTriggerUSQLFileName(TableInfo tInfo)
        {
            return Path.Combine(this.workFolder_MC7_DB, tInfo.g_tbl_nm + @"\" + tInfo.tri_u_nm + ".sql");
        }
        public string GetTriggerRSQLFileName(TableInfo tInfo)
        {
            return Path.Combine(this.workFolder_MC7_DB, tInfo.g_tbl_nm + @"\" + tInfo.tri_r_nm + ".sql");
        }
        /// <summary>
        /// The K trigger file comes from the sub-project's source tree, unlike the U and R
        /// triggers.
        /// </summary>
        public string GetTriggerKSQLFileName(TableInfo tInfo)
        {

            string subPath;

            if (this.IsMC702AndAfter())
            {
                MCDBDir mCDirs = new MCDBDir(this.MCVer);
                if (string.IsNullOrEmpty(tInfo.tri_k_path))
                {
                    return Path.Combine(Path.Combine(DBParam_R702.GetOracle_sqlfile_Dir(this, tInfo.projID, tInfo.subProjID), mCDirs.K_TRIGGER), tInfo.tri_k_nm + ".sql");
                }
                else
                {
                    // From 7.0.2 on, tri_k_path is used as a complete directory; before that it is
                    // a folder name under make\.
                    return Path.Combine(tInfo.tri_k_path, tInfo.tri_k_nm + ".sql");
                }
            }
            else
            {
                if (string.IsNullOrEmpty(tInfo.tri_k_path))
                {
                    subPath = @"CO_VT\";
                }
                else
                {
                    subPath = @"make\" + tInfo.tri_k_path + @"\";
                }
            }
            
            return Path.Combine(GetSubProjDBFolder(tInfo.projID, tInfo.subProjID), subPath + tInfo.tri_k_nm + ".sql");
        }

        /// <summary>
        /// The L trigger file sits in the L_TRIGGER directory from 7.0.2 on, or in make\OBJECT
        /// before that.
        /// </summary>
        public string GetTriggerLSQLFileName(TableInfo tInfo)
        {

            if (this.IsMC702AndAfter())
            {
                MCDBDir mCDirs = new MCDBDir(this.MCVer);

                return Path.Combine(Path.Combine(DBParam_R702.GetOracle_sqlfile_Dir(this, tInfo.projID, tInfo.subProjID), mCDirs.L_TRIGGER), tInfo.tri_l_nm + ".sql");

            }


            return Path.Combine(GetSubProjDBFolder(tInfo.projID, tInfo.subProjID), @"make\OBJECT\" + tInfo.tri_l_nm + ".sql");
        }

        /// <summary>
        /// All date triggers share one script in the MA project's MAUA sub-project, whatever table
        /// they belong to.
        /// </summary>
        public string GetTriggerDSQLFileName()
        {
            if (this.IsMC702AndAfter())
            {
                return Path.Combine(GetSubProjDBFolder("MA", "MAUA"), @"SQL\ORACLE\makeDtTrigg_ma.sql");
            }
            return Path.Combine(GetSubProjDBFolder("MA", "MAUA"), @"make\makeDtTrigg_ma.sql");
        }
    }
}
