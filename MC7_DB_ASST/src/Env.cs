/*
 * Holds the add-in's shared state and configuration as static members and drives its license
 * check, startup, settings files and history files. Workbook defined names and table column
 * positions are constants, and the settings properties read live cell text through ThisBook, so
 * ThisBook must be set before any of them, or the lazily created Workspace w, is used; initDisplay
 * does this first. SetValidationFlg fills the license text and date that initDisplay then writes
 * to the sheet, before initDisplay asks for usage agreement and loads the deploy, main and knowhow
 * setting files. Commands wrap their work in StartExcelProcess or StartProcess and finish with
 * FinallyProcess, which switch busy and Excel's cursor, events and calculation mode. Histories
 * load into lists or per-type cached dictionaries and are written back by the matching Save
 * method.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BELTETO.MelleLio.DB;
using Newtonsoft.Json;
using System.IO;
using Environment = System.Environment;
using System.Reflection;
using System.Diagnostics;

namespace MC7_DB_ASST
{
    /// <summary>
    /// Every member is static, so a value set here is shared by all callers for the life of the
    /// add-in's application domain.
    /// </summary>
    class Env
    {
        #region "定数、固定値"
        #region "Cursor名に使う定数の値を定義情報"
        /// <summary>
        /// Workbook defined names: each string is looked up with ThisBook.Names.Item, and the
        /// property readers, initDisplay and LoadSetting read or write the range it refers to, so
        /// renaming a name in the workbook requires changing the matching constant here.
        /// </summary>
        public const string NM_LICNM = "licNm";
        public const string NM_LICDTTO = "licDtTo";

        public const string NM_CONFPRJID = "confPrjId";
        public const string NM_CONFDBPWD = "confDBPwd";
        public const string NM_CONFMSVER = "confMSVer";
        public const string NM_CONFDBSEVER = "confDBServer";
        public const string NM_CONFDBPUSERNM = "confDBUserNm";
        public const string NM_CONFWKFOLDER = "confWkFolder";
        public const string NM_CONFWSFOLDER = "confWsFolder";
        public const string NM_CONFOUTPUTENCODE = "confOutputEncode";
        public const string NM_CONFFILENM = "configFnm";
        #endregion
        #region "DB仕様情報"
        /// <summary>
        /// Each SHEETNM_ constant is a sheet name and each TBL string below is a table name; the
        /// int constants are 1-based column positions used as indexes into a ListRow's Range, as
        /// OutputTableInfo does with the TBLTINFO_ positions.
        /// </summary>
        public const string SHEETNM_TABLESEARCH = "TableSearch";
        #region "テーブル名置換の辞書定義"
        #region "D_TBLTINFO(tblTInfo)のExcelシートの列定義"
        public const string TBLTINFO = "tblTInfo";

        /// <summary>
        /// Positions for tblTInfo; OutputTableInfo writes positions 5 to 15 of a row and leaves 2
        /// to 4 alone.
        /// </summary>
        public const int TBLTINFO_TABLE_NAME = 2;
        public const int TBLTINFO_TABLE_JP_NAME = 3;
        public const int TBLTINFO_OBJ_TYPE = 4;
        public const int TBLTINFO_COMMENT = 5;
        public const int TBLTINFO_CONSTRAINT = 6;
        public const int TBLTINFO_SUBPROJID = 7;
        public const int TBLTINFO_TABLE_NAME_R = 8;
        public const int TBLTINFO_TABLE_NAME_K = 9;
        public const int TBLTINFO_TRI_K = 10;
        public const int TBLTINFO_TRI_U = 11;
        public const int TBLTINFO_TRI_L = 12;
        public const int TBLTINFO_TRI_R = 13;
        public const int TBLTINFO_TRI_D = 14;
        public const int TBLTINFO_REMARK = 15;
        #endregion
        public const int DBDEFFILE_COL_SYMBOL = 1;		//DB定義ファイルのA列（置換文字）
        public const int DBDEFFILE_COL_NAME = 2;		//DB定義ファイルのB列（置換文字）
        #endregion
        public const string SHEETNM_COLUMNSEARCH = "ColumnSearch";
        #region "D_TBLCINFO(tblCInfo)のExcelシートの列定義"
        public const string TBLCOLINFO = "tblCInfo";
        /// <summary>
        /// Column count of tblCInfo, equal to the highest position defined below (COL_WHERE = 12);
        /// positions 1 and 10 have no constant.
        /// </summary>
        public const int TBLCOLINFO_COLNUM = 12;

        public const int TBLCOLINFO_TABLE_NAME = 2;
        public const int TBLCOLINFO_TABLE_JP_NAME = 3;
        public const int TBLCOLINFO_OBJ_TYPE = 4;
        public const int TBLCOLINFO_SUBPROJID = 5;
        public const int TBLCOLINFO_COL_NAME = 6;
        public const int TBLCOLINFO_COL_JP_NAME = 7;
        public const int TBLCOLINFO_COL_META = 8;
        public const int TBLCOLINFO_COL_REMARK = 9;

        public const int TBLCOLINFO_COL_VAL = 11;       //出力項目にない
        public const int TBLCOLINFO_COL_WHERE = 12;     //出力項目にない
        #endregion
        public const string SHEETNM_PANELSEARCH = "PanelSearch";
        #region "A_PANELSEARCH(tblPanel)のExcelシートの列定義"
        public const string TBLPANELSRCH = "tblPanel";

        public const int TBLPANELSRCH_NO = 1;
        public const int TBLPANELSRCH_MODULEID = 2;
        public const int TBLPANELSRCH_NM = 3;
        public const int TBLPANELSRCH_TIP = 4;
        public const int TBLPANELSRCH_DTYP = 5;
        public const int TBLPANELSRCH_PTYP = 6;
        public const int TBLPANELSRCH_MTHD = 7;
        public const int TBLPANELSRCH_IN_BASE = 8;
        public const int TBLPANELSRCH_IN = 9;
        public const int TBLPANELSRCH_IN_TIP = 10;
        public const int TBLPANELSRCH_OUT_BASE = 11;
        public const int TBLPANELSRCH_OUT = 12;
        public const int TBLPANELSRCH_OUT_TIP = 13;
        public const int TBLPANELSRCH_REMARK = 14;
        public const int TBLPANELSRCH_REMARK2 = 15;
        #endregion
        public const string SHEETNM_SPECREFPASTE = "SpecCopyPaste";
        #region "tblCopyPaste(A_REFRESH_ELEMENT)のExcelシートの列定義"
        public const string TBLREFPASTE = "tblCopyPaste";

        public const int TBLREFPASTE_NO = 1;
        public const int TBLREFPASTE_REFELENM = 2;
        public const int TBLREFPASTE_ELENM = 3;
        public const int TBLREFPASTE_ELENM_JP = 4;
        public const int TBLREFPASTE_ELE_META = 5;
        public const int TBLREFPASTE_TARGET = 6;
        public const int TBLREFPASTE_PARAM = 7;
        public const int TBLREFPASTE_REMARK = 8;
        #endregion
        #region "D_TBLSEARCH(tblRef)のExcelシートの列定義"
        public const string TBLREF = "tblRef";

        public const int TBLREF_NO = 1;
        public const int TBLREF_MARK = 2;
        public const int TBLREF_ID = 3;
        public const int TBLREF_NM = 4;

        /// <summary>
        /// These reuse positions 3 and 4 that TBLREF_ID and TBLREF_NM also name, so the same cells
        /// are read under whichever group of names a caller uses.
        /// </summary>
        public const int TBLREF_BLK_NM = 3;
        public const int TBLREF_SHARE_CLASS = 4;
        public const int TBLREF_ELE_NM = 5;
        public const int TBLREF_ELE_UPDOWN = 6;

        public const int TBLREF_REMARK = 7;
        #endregion
        public const string SHEETNM_SQLSEARCH = "SQLSearch";
        #region "tblSQL2(D_TBLSQL)のExcelシートの列定義"
        public const string TBLSQLSRCH = "tblSQL";

        public const int TBLSQLSRCH_NO = 1;
        public const int TBLSQLSRCH_MARK = 2;
        public const int TBLSQLSRCH_SQL = 3;
        public const int TBLSQLSRCH_SQL_J = 4;
        public const int TBLSQLSRCH_REMARK = 5;
        #endregion
        public const string SHEETNM_DBUPDHIST = "DBUpd";
        #region "tblDBHist"
        public const string TBLDBUPDHIST = "tblDBHist";
        public const int TBLDBUPDHIST_NO = 1;
        public const int TBLDBUPDHIST_TABLE_NAME = 2;
        public const int TBLDBUPDHIST_TABLE_JP_NAME = 3;
        public const int TBLDBUPDHIST_FLG = 4;
        public const int TBLDBUPDHIST_DATA1 = 5;

        public const string TBLDBUPDHIST_FLG_TABLE = "(Table)";
        public const string TBLDBUPDHIST_FLG_PKEY = "(Pkey)";
        #endregion
        #endregion
        #region "トランスフォーム変換の辞書定義"
        public const string SHEETNM_TRANSNM = "TransNm";
        #region "tblTransTbl(A_TABLENMTRANS)のExcelシートの列定義"
        public const string TBLTRANSTBL = "tblTransTbl";

        public const int TBLTRANSTBL_NO = 1;
        public const int TBLTRANSTBL_COL_TAB_NAME = 2;
        public const int TBLTRANSTBL_COL_ALIAS = 3;
        #endregion
        #region "tblTransSQL"
        public const string TBLTRANSSQL = "tblTransSQL";

        public const int TBLTRANSSQL_NO = 1;
        public const int TBLTRANSSQL_COL_T_FROM = 2;
        public const int TBLTRANSSQL_COL_C_FROM = 3;
        public const int TBLTRANSSQL_COL_T_TO = 4;
        public const int TBLTRANSSQL_COL_C_TO = 5;
        #endregion
        #endregion
        public const string SHEETNM_ALTERTBL = "AlterTbl";
        #region "tblAlterTbl(A_TABLEALTER)"
        public const string TBLALTERTBLCOL = "tblAlterTblCol";
        public const int TBLALTERTBLCOL_NO = 1;
        public const int TBLALTERTBLCOL_COLNM = 2;
        public const int TBLALTERTBLCOL_VAL = 3;
        public const int TBLALTERTBLCOL_REMARK = 4;
        #endregion
        #region "tblAlterTblScript"
        public const string TBLALTERTBLSCRIPT = "tblAlterTblScript";
        public const int TBLALTERTBLSCRIPT_NO = 1;
        public const int TBLALTERTBLSCRIPT_CATALOG = 2;
        public const int TBLALTERTBLSCRIPT_STEPNM = 3;
        public const int TBLALTERTBLSCRIPT_OBJNM = 4;
        public const int TBLALTERTBLSCRIPT_SCRIPT = 5;
        public const int TBLALTERTBLSCRIPT_REMARK = 6;
        #endregion
        public const string SHEETNM_TRIGGERCHECK = "TriggerCheck";

        #region "TriggerCheckシートのExcelシートの列定義"
        public const string TBLTRIGGER = "tblTrigger";

        public const int TBLTRIGGER_COL_TRI_NAME = 2;
        public const int TBLTRIGGER_COL_NOEXIST = 3;
        public const int TBLTRIGGER_COL_STATUS = 4;
        public const int TBLTRIGGER_COL_OTHERTABLE = 5;
        public const int TBLTRIGGER_COL_UNKNOWN = 6;
        public const int TBLTRIGGER_COL_REMARK = 7;
        #endregion
        #region "HistoryテーブルのExcelシートの列定義"
        public const string SHEETNM_TBLHISTORY = "History";

        public const string TBLHISTORY = "tblHistory";
        public const int TBLHISTORY_COL_NO = 1;
        public const int TBLHISTORY_TABLE_NAME = 2;
        public const int TBLHISTORY_TABLE_JP_NAM = 3;
        public const int TBLHISTORY_OBJ_TYPE = 4;
        public const int TBLHISTORY_SUBPROJID = 5;
        public const int TBLHISTORY_TIME = 6;
        public const int TBLHISTORY_REMARK = 7;
        public const int TBLHISTORY_COL1 = 8;
        public const int TBLHISTORY_COL1_JP_NAME = 9;
        public const int TBLHISTORY_COL2 = 10;
        public const int TBLHISTORY_COL2_JP_NAME = 11;
        public const int TBLHISTORY_COL3 = 12;
        public const int TBLHISTORY_COL3_JP_NAME = 13;
        public const int TBLHISTORY_COL4 = 14;
        public const int TBLHISTORY_COL4_JP_NAME = 15;
        public const int TBLHISTORY_COL5 = 16;
        public const int TBLHISTORY_COL5_JP_NAME = 17;
        #endregion
        #region "OtherHistoryシートのExcelシートの列定義"
        public const string SHEETNM_OTHERHISTORY = "OtherHistory";

        public const string TBLOTHERHISTORY = "tblOtherHistory";
        public const int OTHERHISTORY_COL_NO = 1;
        public const int OTHERHISTORY_PANEL_NAME = 2;
        public const int OTHERHISTORY_PANEL_JP_NAME = 3;
        public const int OTHERHISTORY_PANEL_REMARK = 4;
        public const int OTHERHISTORY_LOGIC_NAME = 5;
        public const int OTHERHISTORY_LOGIC_JP_NAME = 6;
        public const int OTHERHISTORY_LOGIC_REMARK = 7;
        public const int OTHERHISTORY_CONST_NAME = 8;
        public const int OTHERHISTORY_CONST_JP_NAME = 9;
        public const int OTHERHISTORY_CONST_REMARK = 10;
        public const int OTHERHISTORY_LISTLOGIC_NAME = 11;
        public const int OTHERHISTORY_LISTLOGIC_JP_NAME = 12;
        public const int OTHERHISTORY_LISTLOGIC_REMARK = 13;
        #endregion

        #region "KnowHowテーブルのExcelシートの列定義"
        public const string SHEETNM_TBLKNOWHOW = "KnowHow";

        public const string TBLKNOWHOW = "tblKnowHow";
        public const int KNOWHOW_COL_NO = 1;
        public const int KNOWHOW_CHAPTER = 2;
        public const int KNOWHOW_SECTION = 3;
        public const int KNOWHOW_TITLE = 4;
        public const int KNOWHOW_NOTE = 5;
        public const int KNOWHOW_VALIDFLG = 6;
        public const int KNOWHOW_REMARK = 7;
        #endregion
        #region "setting.jsonの出力シート"
        public const string SHEETNM_CONNECTUS = "ConnectUs";

        #endregion
        #endregion


        /// <summary>
        /// ライセンス認証成功の場合、true
        /// </summary>
        public static bool validationFlg = false;
        /// <summary>
        /// 試用ライセンスは、ツールリリースの日付から、サポート期限日を決める
        /// "SupportToDate=yyyy/MM/dd"でconfで設定する
        /// </summary>
        private static bool supportToNextDateFlg = false;


        #region "外部設定　ExcelSheet「Connectus」にある設定"
        /// <summary>
        /// 解析で使用しているライセンス情報
        /// </summary>
        private static string licNm;
        /// <summary>
        /// 解析で使用しているライセンス情報
        /// </summary>
        private static DateTime supportToDate;
        /// <summary>
        /// 設定の多段使用のため、実行Exe配下にある値を格納して、Excelに作る配下で使用する
        /// </summary>
        public static List<Setting> s_deploys = new List<Setting>();

        #endregion

        #region "Excel参照"
        /// <summary>
        /// 本シート情報
        /// </summary>
        public static Workbook ThisBook = null;
        #endregion

        #region "Workspace情報"
        /// <summary>
        /// ImportのParse成功したかどうか
        /// </summary>
        public static bool hasTableInfosJson = false;
        /// <summary>
        /// Importでタイムスタンプ
        /// </summary>
        public static string strParseTimeStamp = string.Empty;
        /// <summary>
        /// 解析結果の更新有無の表示
        /// </summary>
        public static string modifiedMark;
        /// <summary>
        /// Workspace情報
        /// </summary>
        private static Workspace _w = null;
        #endregion
        #region "解析で使用しているスレッド（バックグラウンド処理の実行中判断）"
        public static bool btnOpenExcel_Enable = false;
        public static bool btnExecTriSQL_Enable = false;
        /// <summary>
        ///2> メインスレッド実行中状態を判断するフラグ
        /// </summary>
        public static bool busy = false;

        #endregion
        #region "設定情報"
        private static string knowhowSettingFileNm = "knowhow_setting.json";
        /// <summary>
        /// Plain fields rather than cell reads; LoadSetting and SaveSetting move most conf fields
        /// between file and memory, while LoadKnowHowSetting and SaveKnowHowSetting handle the two
        /// KnowHow ones.
        /// </summary>
        public static string confJarFolder;
        public static string confAiapiRootUri;
        public static string eclipseWorkspaceFolder;
        public static string confDevModuleIds;
        public static string confDevCoid;
        public static string confKnowHowFile;
        public static string[] confKnowHowFiles;
        public static string confScriptAfterMake;
        // 自動生成用情報
        public static string confSvnRootUrl;
        public static string confSvnFolder;
        public static string confSvnSearchString;
        public static string confSvnSaveFolder;
        public static string confSrcGCGType;
        public static string confXlsxPageSetupXFNm;
        public static string confXlsxPageSetupExpFNm;
        public static string confXlsxPageSetupImpFNm;
        /// <summary>
        /// 設定を読み込み時の日時
        /// </summary>
        public static DateTime confLoadTimeStamp;
        public static string confPatchSaveFolder;
        #endregion
        #region "閲覧履歴情報"
        /// <summary>
        /// historyV2.json and historyModule.json resolve against the exe folder, while the TALNORIO
        /// and GCG history files resolve against Log.LogPath.
        /// </summary>
        private static string historyFileNm = "historyV2.json";
        public static int HISTORY_SEARCH_KEY_MAX_COUNT = 100;
        /// <summary>
        /// TALNORIO 検索文字履歴
        /// </summary>
        private static string historyTALNORIOSrchKey = "history_talnorio_search_key2.json";
        /// <summary>
        /// TALNORIO 選択履歴
        /// </summary>
        private static string historyTALNORIORef = "history_talnorio_ref.json";
        /// <summary>
        /// GCG 更新履歴：検索文字
        /// DictKey=SrcGCGType(CP/GCP/DCP/SCP/GC/GCG/DC/DCG/SC/SCG)
        /// </summary>
        private static Dictionary<string, List<History_GCG_SearchKey_History>> dictHistoryGCGSrchKey = new Dictionary<string, List<History_GCG_SearchKey_History>>();
        /// <summary>
        /// GCG 更新履歴：検索文字のテキストBox使用フォーマットに修正して控える
        /// DictKey=SrcGCGType(CP/GCP/DCP/SCP/GC/GCG/DC/DCG/SC/SCG)
        /// </summary>
        private static Dictionary<string, List<string>> dictHistoryGCGSrchKey_Value = new Dictionary<string, List<string>>();
        /// <summary>
        /// GCG 更新履歴：配置指示
        /// DictKey=SrcGCGType(CP/GCP/DCP/SCP/GC/GCG/DC/DCG/SC/SCG)
        /// </summary>
        private static Dictionary<string, List<DialogGCGTreeModel_SpecHistory>> dictHistoryGCGSpec = new Dictionary<string, List<DialogGCGTreeModel_SpecHistory>>();
        /// <summary>
        /// GCG 更新履歴：Ref
        /// DictKey=SrcGCGType(CP/GCP/DCP/SCP/GC/GCG/DC/DCG/SC/SCG)
        /// </summary>
        private static Dictionary<string, List<DialogGCGTreeModel_History>> dictHistoryGCGRef = new Dictionary<string, List<DialogGCGTreeModel_History>>();
        /// <summary>
        /// 各機能の参照・閲覧履歴
        /// </summary>
        public static List<History> lstHistory = new List<History>();
        /// <summary>
        /// 各機能の参照・閲覧履歴(モジュール一覧追加分)
        /// </summary>
        private static string historyModuleFileNm = "historyModule.json";
        /// <summary>
        /// Filled by LoadHistoryAll and written to historyModuleFileFNm by SaveHistoryModule.
        /// </summary>
        public static List<HistoryModule> lstHistoryModule = new List<HistoryModule>();
        /// <summary>
        /// TALNORIO 検索文字のファイルに記載されている情報を格納モデル
        /// </summary>
        public static List<History_GCG_SearchKey_History> lstHistoryTALNORIOSrchKey = new List<History_GCG_SearchKey_History>();
        /// <summary>
        /// TALNORIO 検索文字のテキストBox使用フォーマットに修正して控える
        /// </summary>
        public static List<string> lstHistoryTALNORIOSrchKey_Value = new List<string>();
        /// <summary>
        /// TALNORIO 参照履歴のファイルに記載されている情報を格納モデル
        /// </summary>
        public static List<DialogTALNORIOTreeModel_History> lstHistoryTALNORIORef = new List<DialogTALNORIOTreeModel_History>();
        #endregion

        #region "トランスフォームで使用する変数"
        public enum TransNmTyp
        {
            Sheet = 0     //シートを使用する
            ,
            Clipboard = 1   //クリップボードを使用する
            ,
            Selection = 2   //選択したセルを使用する
            ,
            /// <summary>
            /// List, Excel_Sheet and Active are aliases with value 0, so they compare equal to
            /// Sheet, and a switch can hold only one case label for the four of them.
            /// </summary>
            List = Sheet, Excel_Sheet = Sheet, Active = Sheet   //シート（一覧・アクティブ範囲）を使用する
        }
        /// <summary>
        /// Shared current choice of source, starting at Sheet.
        /// </summary>
        public static TransNmTyp transNmTyp = TransNmTyp.Sheet;
        #endregion

        /// <summary>
        /// ライセンス認可
        /// </summary>
        public static void SetValidationFlg()
        {
            // ライセンスチェック
            validationFlg = false;

            // 初期表現
            licNm = "ライセンスがありません。";
            // License state is decided in order: first a License.txt beside the exe, checked by
            // the license parser, then, only when supportToNextDateFlg is set, a trial that lasts
            // until a support end date. licNm and supportToDate end up holding the text and date
            // that initDisplay writes to the sheet, so this must run before initDisplay.
            if (supportToNextDateFlg)
            {
                licNm = "試用ライセンス期間";
            }
            // Default end date when neither the license nor the trial branch sets one; initDisplay
            // shows it as the support end.
            supportToDate = DateTime.Today;
            // Resolved against the add-in's base directory, not against the workbook's folder or
            // the current directory.
            FileInfo fi = new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "License.txt"));
            if (fi.Exists)
            {
                // The file's trimmed text is checked with a fixed product code and fixed trailing
                // arguments; the result carries an error message and an expiry date.
                BELTETO.License.CheckResult check
                    = BELTETO.License.Parser.Check(File.ReadAllText(fi.FullName).Trim(), "MDA", 0, null);

                // Any non-empty error message is a failure except one starting with "future" in
                // any case, which is accepted like a success. On failure the error is shown and
                // control falls through to the trial check below with validationFlg still false.
                if (!string.IsNullOrEmpty(check.errorMsg) && !check.errorMsg.StartsWith("future", StringComparison.OrdinalIgnoreCase))
                {
                    Env.ShowErr(string.Format("MSG-109: ライセンス認証失敗。エラー内容：{0}。", check.errorMsg), null, "ライセンス");
                }
                else
                {
                    //ライセンス認可成功
                    licNm = "公式ライセンス期間";
                    // From here supportToDate holds the license expiry instead of today.
                    supportToDate = check.expire;
                    // Warns when the expiry is less than 15 days away; for example, an expiry 10
                    // days from now is earlier than Now plus 15, so the notice appears. The
                    // license still validates.
                    if (DateTime.Now.AddDays(15) > check.expire)
                    {
                        MessageBox.Show(string.Format("MSG-108: ライセンスの使用期限：{0} となります。\n\n継続で使用する場合、早めてライセンスファイル(License.txt)を更新してください。\nライセンスの申し込み方法は、以下のサイトを参照してください。\n{1}", check.expire.ToShortDateString(), MC7_DB_ASST.Properties.Resources.DownloadSite), "ライセンス", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    validationFlg = true;
                    return;
                }
            }
            // Reached when there is no License.txt or it was rejected; without the trial flag
            // nothing more happens and the no-license text stays.
            if (!validationFlg)
            {
                if (supportToNextDateFlg)
                {
                    DateTime nextTime;

                    // A non-empty SupportToDate resource overrides the build-derived date;
                    // DateTime.Parse of a plain date gives midnight, and adding one day makes the
                    // whole stated day usable.
                    if (!string.IsNullOrEmpty(MC7_DB_ASST.Properties.Resources.SupportToDate))
                    {
                        supportToDate = DateTime.Parse(MC7_DB_ASST.Properties.Resources.SupportToDate);
                        nextTime = supportToDate.AddDays(1);
                    }
                    else
                    {
                        // The trial end comes from the Build part of the calling assembly's
                        // version, read as a day offset from the base date on the lines below.
                        System.Version ver = System.Reflection.Assembly.GetCallingAssembly().GetName().Version;
                        DateTime buildDate;
                        int build = ver.Build;
                        buildDate = new DateTime(2000, 1, 1).AddDays(build);
                        // Truncated to the first of its month, then moved two months on, less one
                        // day, which gives the last day of the month after the build month: a
                        // build day on the 20th of a month ends support on the last day of the
                        // next month.
                        buildDate = new DateTime(buildDate.Year, buildDate.Month, 1);
                        supportToDate = buildDate.AddMonths(2).AddDays(-1);
                        nextTime = supportToDate.AddDays(1);
                    }
                    // Valid until midnight after the end date; past that the expiry error below is
                    // shown and validationFlg stays false.
                    if (DateTime.Now < nextTime)
                    {
                        // バージョンチェック期間内の場合
                        validationFlg = true;
                        return;
                    }
                    // Shown only once the trial period has passed; the add-in's flag stays false.
                    Env.ShowErr("MSG-104: バージョンのサポート期限が切れています。\n"
                        + "\n"
                        + "継続利用することには、有償サポートを申し込みしてください。\n"
                        + "申し込み方法について、以下のサイトを参照してください。：" + MC7_DB_ASST.Properties.Resources.DownloadSite + "\n"
                        + "\n"
                        + "なお、無償利用することもできます。同サイトから最新のバージョンを入手し、バージョンを更新してください。\n"
                        + "\n"
                        + "※バージョン更新する方法 :\n"
                        + "①最新バージョンをダウンロードし、ブロック解除して、解凍します。\n"
                        + "②解凍後のファイルを旧バージョンの格納フォルダに上書きます。", null, "版数確認");
                }
            }
        }

        #region "使用辞書"
        /// <summary>
        /// Each reader takes the displayed Text of its named cell on every access, so values follow
        /// sheet edits at once and need ThisBook to be set; nothing here caches them.
        /// </summary>
        public static string confPrjId { get { return ThisBook.Names.Item(NM_CONFPRJID).RefersToRange.Text; } }

        public static string confDBPwd { get { return ThisBook.Names.Item(NM_CONFDBPWD).RefersToRange.Text; } }
        public static string confMCVer { get { return ThisBook.Names.Item(NM_CONFMSVER).RefersToRange.Text; } }

        public static string confDBServer { get { return ThisBook.Names.Item(NM_CONFDBSEVER).RefersToRange.Text; } }
        public static string confDBUserNm { get { return ThisBook.Names.Item(NM_CONFDBPUSERNM).RefersToRange.Text; } }
        public static string confWkFolder { get { return ThisBook.Names.Item(NM_CONFWKFOLDER).RefersToRange.Text; } }

        /// <summary>
        /// When the configured folder is itself named development (any case) and has no development
        /// subfolder, its parent is returned: C:\ws\development without
        /// C:\ws\development\development yields C:\ws. A string that DirectoryInfo rejects with
        /// ArgumentException is returned unchanged.
        /// </summary>
        public static string confWsFolder
        {
            get
            {
                var wsFolder = ThisBook.Names.Item(NM_CONFWSFOLDER).RefersToRange.Text;
                if (!string.IsNullOrEmpty(wsFolder))
                {
                    DirectoryInfo wsFolder_diri = null;
                    try { wsFolder_diri = new DirectoryInfo(wsFolder); } catch (ArgumentException) { }
                    if (wsFolder_diri != null && string.Equals("development", wsFolder_diri.Name, StringComparison.OrdinalIgnoreCase)
                        && !Directory.Exists(Path.Combine(wsFolder, "development")))
                    {
                        wsFolder = wsFolder_diri.Parent.FullName;
                    }
                }
                return wsFolder;
            }
        }
        /// <summary>
        /// Unlike the other readers this one takes the cell's value rather than its displayed text.
        /// </summary>
        public static string confOutputEncode { get { return ThisBook.Names.Item(NM_CONFOUTPUTENCODE).RefersToRange.get_Value(); } }

        /// <summary>
        /// 設定値<see cref="confAiapiRootUri"/> を返し、
        /// その値が取得できない場合に 配置用の設定ファイル（後に読み込んだもの優先）にある設定値を返します。
        /// </summary>
        public static string GetConfAiapiRootUri()
        {
            // The value loaded from the main setting file wins; otherwise s_deploys is searched
            // from its end, and since initDisplay adds deploy files in ascending name order,
            // setting.deploy.R2.json beats R1.json when both set a value. Null when none has one.
            if (!string.IsNullOrEmpty(confAiapiRootUri)) return confAiapiRootUri;
            for (int i = s_deploys.Count - 1; i >= 0; i--) if (!string.IsNullOrEmpty(s_deploys[i].confAiapiRootUri)) return s_deploys[i].confAiapiRootUri;
            return null;
        }
        #endregion

        #region "使用関数"
        /// <summary>
        /// 本Bookパラメータを取得
        /// </summary>
        /// <returns></returns>
        public static Workbook ActiveBook { get { return Globals.ThisWorkbook.Application.ActiveWorkbook; } }

        /// <summary>
        /// 本シートパラメータを取得
        /// </summary>
        /// <returns></returns>
        public static Worksheet ActiveSheet
        {
            get
            {
                return Globals.ThisWorkbook.Application.ActiveSheet;
            }
        }
        /// <summary>
        /// 本セルパラメータを取得
        /// </summary>
        /// <returns></returns>
        public static Range ActiveCell
        {
            get
            {
                return Globals.ThisWorkbook.Application.ActiveCell;
            }
        }

        /// <summary>
        /// Built once on first access from the current version and folder cells, then reused; later
        /// setting changes are pushed into the same instance with updateSetting. Reading it while
        /// ThisBook is null throws, because the cell readers go through the workbook.
        /// </summary>
        public static Workspace w
        {
            get
            {
                if (_w == null)
                {
                    _w = new Workspace(confMCVer, confWsFolder, confWkFolder);
                    // Runs only inside the null check, so CG_Html.InitSingleton is bound to this
                    // first instance.
                    CG_Html.InitSingleton(_w);
                }
                return _w;
            }
        }

        /// <summary>
        /// Compares the workspace's version and both folders with the sheet cells, ignoring case;
        /// any difference updates the workspace, and the setting file is rewritten only when the
        /// user answers OK.
        /// </summary>
        public static void CheckMCConfChange()
        {
            if (!string.Equals(w.MCVer, Env.confMCVer, StringComparison.OrdinalIgnoreCase)
                || !string.Equals(w.folder, confWsFolder, StringComparison.OrdinalIgnoreCase)
                || !string.Equals(w.workFolderOrg, confWkFolder, StringComparison.OrdinalIgnoreCase))
            {
                // Applied before the question, so Cancel leaves the workspace on the new values
                // and only the file unchanged.
                w.updateSetting(Env.confMCVer, confWsFolder, confWkFolder);
                if (System.Windows.Forms.MessageBox.Show("MSG-120: 設定シートが更新されました。設定内容を現在の設定ファイルに保存しますか ?", "設定シートの変更", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                {
                    Env.SaveSetting();
                }
            }
        }

        /// <summary>
        /// エラーメッセーを表示
        /// </summary>
        /// <param name="msg"></param>
        public static void ShowErr(string msg, Range rgn = null, string title = null)
        {
            // The range's sheet is activated before the range is selected, because Excel's
            // Range.Select only works on the active sheet; the message box then blocks until
            // dismissed.
            if (rgn != null)
            {
                rgn.Worksheet.Select(Type.Missing);
                rgn.Select();
            }
            System.Windows.Forms.MessageBox.Show(msg, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// 情報のメッセーを表示
        /// </summary>
        /// <param name="msg"></param>
        public static void ShowInfo(string msg, Range rgn = null, string funNm = null)
        {
            // Same as ShowErr but with the information icon, and funNm becomes the dialog title.
            if (rgn != null)
            {
                rgn.Worksheet.Select(Type.Missing);
                rgn.Select();
            }
            System.Windows.Forms.MessageBox.Show(msg, funNm, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Workspace情報があるか、及び情報に問題があるかをチェックし、エラーの場合に情報は表示する
        /// </summary>
        /// <returns></returns>
        public static bool CheckParseInfo(bool modifyChkFlg)
        {
            // Returns true only when modifyChkFlg is set and the workspace lists modified
            // sub-projects. Along the way it refreshes hasTableInfosJson, strParseTimeStamp and
            // modifiedMark, and with modifyChkFlg false it re-stamps and saves a changed parse
            // version.
            bool hasModify = false;
            //更新有りを退避
            string bckTxt = Env.modifiedMark;
            // The previous marker is kept so the update notice appears only on the change from "-"
            // or empty to the updated marker, not on every later call while updates remain.
            Env.modifiedMark = "-";

            //取込み時のタイムスタンプ取得
            FileInfo fiJson = w.GetTableInfosJsonFI();
            hasTableInfosJson = fiJson.Exists;
            // With checking on, a parse version change makes existing results count as absent, so
            // the block below is skipped and no timestamp is refreshed.
            if (modifyChkFlg && w.oParseVer.hasDBParseVerChanged())
            {
                // バージョンが異なる場合は、解析結果とみなさない
                hasTableInfosJson = false;
            }

            // 解析結果を使用する状況にある場合、以下の確認処理を行う
            // ・最終取込日を更新
            // ・DBパース用バージョン情報に変更がある場合に予防的に更新する
            // ・マスタの設定変更を確認する
            if (hasTableInfosJson)
            {
                // Month/day hour:minute of the results file's last write, e.g. 03/07 14:05.
                Env.strParseTimeStamp = fiJson.LastWriteTime.ToString("MM/dd HH:mm");

                //json生成後更新チェック
                if (modifyChkFlg)
                {
                    #region workspace.jsonのmodifiedSubProjIdsにある情報から 更新チェック処理
                    // Refreshes the modified sub-project list before the next step reads it.
                    w.CheckSubProjLastWriteTime();
                    #endregion
                    #region workspace.jsonのmodifiedSubProjIdsにある情報から更新チェック処理
                    if (w.oEntity.lstModifiedSubProj != null && w.oEntity.lstModifiedSubProj.Count > 0)
                    {
                        Env.modifiedMark = "更新有り";
                        hasModify = true;

                        if (string.IsNullOrEmpty(bckTxt) || bckTxt == "-")
                        {
                            MessageBox.Show("MSG-015: MCFrameデータベースの更新がありました。最新情報を反映する場合、再解析を実行してください。", "解析結果チェック", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                    #endregion
                }
                else
                {
                    // Reached only with modifyChkFlg false, where a version change did not discard
                    // the results; the stored version becomes the running assembly's file
                    // major.minor, e.g. 2.5, and is saved, so a later checked call no longer sees
                    // a change.
                    if (w.oParseVer.hasDBParseVerChanged())
                    {
                        //DBパース用のソフトver更新のみの場合
                        FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                        w.oParseVer.DBParseVer = fvi.FileMajorPart.ToString() + "." + fvi.FileMinorPart.ToString();
                        w.SaveParseVerToJSON(w.oParseVer);
                    }
                }
            }
            return hasModify;
        }

        /// <summary>
        /// Puts Excel into batch mode: busy is set, the cursor shows wait, events are off and
        /// calculation is manual. FinallyProcess restores each of these and has to follow, or
        /// events stay disabled and calculation stays manual.
        /// </summary>
        public static void StartProcess(string funNm)
        {
            Env.busy = true;
            Globals.ThisWorkbook.Application.Cursor = XlMousePointer.xlWait;
            Globals.ThisWorkbook.Application.EnableEvents = false;			// 変更が生じたときのイベント無しで高速に
            try
            {
                // Dirty the current sheet to make sure that it is recalculated before the while/endwhile loop.
                Env.ActiveCell.FindNext();
                // A failure here is only logged, and busy, cursor and events stay changed.
                Globals.ThisWorkbook.Application.Calculation = XlCalculation.xlCalculationManual;
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString(), Log.MessageType_ERROR);
            }
        }
        /// <summary>
        /// 処理の一時停止
        /// </summary>
        public static void PauseProcess()
        {
            // Restores the normal cursor, e.g. while a dialog waits for input; RestartProcess sets
            // the wait cursor again. Neither touches events or calculation.
            Globals.ThisWorkbook.Application.Cursor = XlMousePointer.xlDefault;
        }
        /// <summary>
        /// 処理の再開
        /// </summary>
        public static void RestartProcess()
        {
            Globals.ThisWorkbook.Application.Cursor = XlMousePointer.xlWait;
        }

        /// <summary>
        /// Checks the sheet against the workspace, possibly prompting to save, before the usual
        /// start with change checking on.
        /// </summary>
        public static void StartExcelProcess(string funNm)
        {
            Env.CheckMCConfChange();
            StartExcelProcess(funNm, true);
        }
        /// <summary>
        /// Starts batch mode, aligns the workspace folders with the sheet, then re-checks the
        /// analysis results with the given flag.
        /// </summary>
        public static void StartExcelProcess(string funNm, bool modifyChkFlg)
        {
            //開始前処理
            StartProcess(funNm);
            Workspace work = Env.w;
            // DB接続を更新
            work.MC7OraDB = new BELTETO.MelleLio.DB.DBO.MCFrmDB(Env.confDBUserNm, Env.confDBPwd, Env.confDBServer);
            if (!string.Equals(work.workFolderOrg, Env.confWkFolder, StringComparison.OrdinalIgnoreCase)
                || !string.Equals(work.folder, Env.confWsFolder, StringComparison.OrdinalIgnoreCase)
                )
            {
                // hasTableInfosJson still holds the result of the previous check at this point, so
                // the notice appears only when results had been found before.
                if (Env.hasTableInfosJson)
                {
                    System.Windows.Forms.MessageBox.Show("MSG-011: プロジェクトフォルダ、又は解析結果出力フォルダの設定が変わりました。設定を自動反映します。", funNm, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                // Assigned directly here, whereas CheckMCConfChange goes through updateSetting.
                work.workFolder = Env.confWkFolder;
                work.folder = Env.confWsFolder;
            }
            Env.CheckParseInfo(modifyChkFlg);
        }
        /// <summary>
        ///  処理の最後の処理
        /// </summary>
        public static void FinallyProcess(Microsoft.Office.Core.IRibbonUI ribbon)
        {
            // Clears busy before Invalidate, so the ribbon's callbacks, which Invalidate makes
            // Office call again, see the idle state; then screen updating, events and automatic
            // calculation are restored.
            Env.busy = false;
            ribbon.Invalidate();
            Globals.ThisWorkbook.Application.Cursor = XlMousePointer.xlDefault;
            Globals.ThisWorkbook.Application.ScreenUpdating = true;
            Globals.ThisWorkbook.Application.EnableEvents = true;
            try
            {
                // A failure to restore automatic calculation is logged, not thrown, so the status
                // bar reset and the collection still run.
                Globals.ThisWorkbook.Application.Calculation = XlCalculation.xlCalculationAutomatic;
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString(), Log.MessageType_ERROR);
            }
            Globals.ThisWorkbook.Application.StatusBar = "";
            // A full garbage collection after each command, once Excel is back in normal mode.
            System.GC.Collect();
        }
        /// <summary>
        /// The log gets ex.ToString(), which includes the stack trace, while the dialog shows only
        /// ex.Message; a non-empty complement is appended on a new line to both.
        /// </summary>
        public static void ExceptionProcess(string funNm, System.Exception ex, string complement = null)
        {
            string logTxt = ex.ToString();
            if (!string.IsNullOrEmpty(complement))
            {
                logTxt += Environment.NewLine + complement;
            }
            Log.WriteLine(logTxt, Log.MessageType_ERROR);
            logTxt = ex.Message;
            if (!string.IsNullOrEmpty(complement))
            {
                logTxt += Environment.NewLine + complement;
            }
            System.Windows.Forms.MessageBox.Show(logTxt, funNm, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        /// <summary>
        /// (別終了)TableInfoの情報を出力する
        /// </summary>
        /// <param name="w">Workspace情報</param>
        /// <param name="ti">テーブル情報</param>
        /// <param name="wk">SQL参照のSheet名</param>
        /// <param name="l">更新対象となる行列情報</param>
        public static void OutputTableInfo(BELTETO.MelleLio.DB.Workspace w, BELTETO.MelleLio.DB.TableInfo ti, Worksheet wk, ListRow l)
        {
            // Fills one tblTInfo row at positions 5 to 15; each link cell gets a name from ti, "-"
            // as the second text and the SQL file path the workspace builds for ti. The comment
            // cell is given "..." unconditionally, while the constraint cell gets "..." and a path
            // only when that SQL file exists, else empty strings.
            Tools.SetValAndUrl(wk, (Range)l.Range[TBLTINFO_COMMENT], "...", null, Env.w.GetCommentSQLFileName(ti));

            String constraint = "";
            string constraintFP = "";

            FileInfo fiConstraint = new FileInfo(Env.w.GetConstraintSQLFileName(ti));
            if (fiConstraint.Exists)
            {
                constraint = "...";
                constraintFP = fiConstraint.FullName;
            }

            Tools.SetValAndUrl(wk, (Range)l.Range[TBLTINFO_CONSTRAINT], constraint, "-", constraintFP);

            // Written as a plain value with no link.
            l.Range[TBLTINFO_SUBPROJID] = ti.subProjID;

            string commentFW1 = null;
            // The R-name cell gets a note only when an R trigger name exists and the entity model
            // classes it as a history trigger.
            if (!string.IsNullOrEmpty(ti.tri_r_nm))
            {
                if (w.oEntity.IsDEFWHistoryTrigg(ti.tri_r_nm))
                {
                    commentFW1 = "Data Entity FrameWork(データ履歴管理FW)テーブル";
                }
            }
            Tools.SetValAndUrl(wk, (Range)l.Range[TBLTINFO_TABLE_NAME_R], ti.tbl_nmR, "-", w.GetTableRSQLFileName(ti), commentFW1);

            Tools.SetValAndUrl(wk, (Range)l.Range[TBLTINFO_TABLE_NAME_K], ti.tbl_nmK, "-", w.GetTableKeySQLFileName(ti));

            string s = null;
            if (!string.IsNullOrEmpty(ti.tri_k_path))
            {
                s = "ソースフォルダ :" + ti.tri_k_path;
            }
            Tools.SetValAndUrl(wk, (Range)l.Range[TBLTINFO_TRI_K], ti.tri_k_nm, "-", w.GetTriggerKSQLFileName(ti), s);
            //TRI_Uの出力
            bool isTriUExclusive = false;
            // When IsPObj holds for the table and a U trigger name is set, the U cell gets no name
            // or link, only a note that the exclusive-control trigger is not needed; otherwise the
            // name and its SQL link are written.
            if (ti.IsPObj(w.oEntity.dictTableInfo) && !string.IsNullOrEmpty(ti.tri_u_nm)) 
            { 
                isTriUExclusive = true; 
            }

            if (isTriUExclusive)
            {
                Tools.SetValAndUrl(wk, (Range)l.Range[TBLTINFO_TRI_U], null, "-", null, "業務履歴テーブルの排他制御（U）トリガーが不要。");
            }
            else
            {
                Tools.SetValAndUrl(wk, (Range)l.Range[TBLTINFO_TRI_U], ti.tri_u_nm, "-", w.GetTriggerUSQLFileName(ti));
            }

            //TRI_Lの出力
            Tools.SetValAndUrl(wk, (Range)l.Range[TBLTINFO_TRI_L], ti.tri_l_nm, "-", w.GetTriggerLSQLFileName(ti));
            //TRI_Rの出力
            Tools.SetValAndUrl(wk, (Range)l.Range[TBLTINFO_TRI_R], ti.tri_r_nm, "-", w.GetTriggerRSQLFileName(ti));
            //TRI_Dの出力
            Tools.SetValAndUrl(wk, (Range)l.Range[TBLTINFO_TRI_D], ti.tri_d_nm, "-", w.GetTriggerDSQLFileName());
            //フラグ備考の出力
            l.Range[TBLTINFO_REMARK] = ti.GetFlgRemark();
        }

        /// <summary>
        /// 自動生成用の設定値の変更を反映する。変更があった場合、true
        /// </summary>
        /// <param name="dict">設定名と値</param>
        /// <param name="saveFlg">変更があった場合に設定ファイルへ保存するか</param>
        /// <returns></returns>
        public static bool CheckSettingChange(Dictionary<string, string> dict, bool saveFlg = false)
        {
            // Only the nine generation-related keys checked below are recognised and any other key
            // is ignored. A field changes only when the value differs by ordinal comparison, and
            // the file is rewritten only when saveFlg is set and at least one field changed.
            // Example: {confSvnFolder: "x"} while confSvnFolder is already "x" returns false and
            // saves nothing.
            bool changeFlg = false;
            foreach (KeyValuePair<string, string> fgSetting in dict)
            {
                if (string.Equals(fgSetting.Key, "confSvnRootUrl") && !string.Equals(fgSetting.Value, confSvnRootUrl)) { confSvnRootUrl = fgSetting.Value; changeFlg = true; }
                if (string.Equals(fgSetting.Key, "confSvnFolder") && !string.Equals(fgSetting.Value, confSvnFolder)) { confSvnFolder = fgSetting.Value; changeFlg = true; }
                if (string.Equals(fgSetting.Key, "confSrcGCGType") && !string.Equals(fgSetting.Value, confSrcGCGType)) { confSrcGCGType = fgSetting.Value; changeFlg = true; }
                if (string.Equals(fgSetting.Key, "confSvnSearchString") && !string.Equals(fgSetting.Value, confSvnSearchString)) { confSvnSearchString = fgSetting.Value; changeFlg = true; }
                if (string.Equals(fgSetting.Key, "confSvnSaveFolder") && !string.Equals(fgSetting.Value, confSvnSaveFolder)) { confSvnSaveFolder = fgSetting.Value; changeFlg = true; }
                if (string.Equals(fgSetting.Key, "confXlsxPageSetupXFNm") && !string.Equals(fgSetting.Value, confXlsxPageSetupXFNm)) { confXlsxPageSetupXFNm = fgSetting.Value; changeFlg = true; }
                if (string.Equals(fgSetting.Key, "confXlsxPageSetupExpFNm") && !string.Equals(fgSetting.Value, confXlsxPageSetupExpFNm)) { confXlsxPageSetupExpFNm = fgSetting.Value; changeFlg = true; }
                if (string.Equals(fgSetting.Key, "confXlsxPageSetupImpFNm") && !string.Equals(fgSetting.Value, confXlsxPageSetupImpFNm)) { confXlsxPageSetupImpFNm = fgSetting.Value; changeFlg = true; }
                if (string.Equals(fgSetting.Key, "confPatchSaveFolder") && !string.Equals(fgSetting.Value, confPatchSaveFolder)) { confPatchSaveFolder = fgSetting.Value; changeFlg = true; }
            }
            if (saveFlg)
            {
                if (changeFlg)
                {
                    Env.SaveSetting();
                }
            }
            return changeFlg;
        }

        /// <summary>
        /// ExcelのCNFシートにある設定情報をSetting形式にてObjectをsettingファイルに保存
        /// </summary>
        public static void SaveSetting()
        {
            //設定ファイルの中身を生成
            Setting s = new Setting();
            // Snapshots the current cell values through the readers above and the plain conf
            // fields into a Setting, then writes it as JSON, nulls included, beside the exe under
            // the workspace's setting file name. confWsFolder is saved after its
            // development-folder adjustment.
            s.confPrjId = confPrjId;

            s.confDBPwd = confDBPwd;
            s.confMCVer = confMCVer;
            s.confDBServer = confDBServer;
            s.confDBUserNm = confDBUserNm;
            s.confWkFolder = confWkFolder;
            s.confWsFolder = confWsFolder;
            s.confOutputEncode = confOutputEncode;
            s.confJarFolder = confJarFolder;
            s.confAiapiRootUri = confAiapiRootUri;
            s.confDevModuleIds = confDevModuleIds;
            s.confDevCoid = Env.confDevCoid;
            s.confScriptAfterMake = confScriptAfterMake;
            // 自動生成用情報
            s.confSvnRootUrl = confSvnRootUrl;
            s.confSvnFolder = confSvnFolder;
            s.confSvnSaveFolder = confSvnSaveFolder;
            s.confSvnSearchString = confSvnSearchString;
            s.confSrcGCGType = confSrcGCGType;
            s.confXlsxPageSetupXFNm = confXlsxPageSetupXFNm;
            s.confXlsxPageSetupExpFNm = confXlsxPageSetupExpFNm;
            s.confXlsxPageSetupImpFNm = confXlsxPageSetupImpFNm;
            s.confPatchSaveFolder = confPatchSaveFolder;
            string FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, w.oParseVer.getSettingFileNm());
            BELTETO.MelleLio.DB.Tools.SaveJson(FilePath, s, NullValueHandling.Include);
            // The file-name cell is relabelled with the setting file name and linked to the full
            // path just written.
            Tools.SetValAndUrl(null, ThisBook.Names.Item(NM_CONFFILENM).RefersToRange, "設定ファイル：" + w.oParseVer.getSettingFileNm(), "-", FilePath);
        }

        /// <summary>
        /// ExcelのCNFシートにあるknowhow設定情報をKnowHowSetting形式にてObjectをsettingファイルに保存
        /// </summary>
        public static void SaveKnowHowSetting()
        {
            //設定ファイルの中身を生成
            KnowHowSetting s = new KnowHowSetting();
            // Writes only the two KnowHow fields to knowhow_setting.json beside the exe, then
            // links the file-name cell to that file.
            s.confKnowHowFile = confKnowHowFile;
            s.confKnowHowFiles = confKnowHowFiles;

            string FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, knowhowSettingFileNm);
            BELTETO.MelleLio.DB.Tools.SaveJson(FilePath, s, NullValueHandling.Include);
            Tools.SetValAndUrl(null, ThisBook.Names.Item(NM_CONFFILENM).RefersToRange, "設定ファイル：" + w.oParseVer.getSettingFileNm(), "-", FilePath);
        }

        /// <summary>
        /// Full path of historyV2.json in the exe folder, used by SaveHistory and LoadHistoryAll.
        /// </summary>
        public static string historyFileFNm
        {
            get
            {
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, historyFileNm);
            }
        }
        /// <summary>
        /// Per-type file name: the type is lower-cased and followed by cg, so "GC" gives
        /// history_gccg_search_key2.json. The spec and ref names below follow the same pattern.
        /// </summary>
        private static string GetHistoryGCGSrchKey(string srcGCGType)
        {
            return "history_" + srcGCGType.ToLower() + "cg_search_key2.json";
        }
        private static string GetHistoryGCGSpec(string srcGCGType)
        {
            return "history_" + srcGCGType.ToLower() + "cg_spec.json";
        }
        private static string GetHistoryGCGRef(string srcGCGType)
        {
            return "history_" + srcGCGType.ToLower() + "cg_ref.json";
        }
        /// <summary>
        /// GCG 更新情報：テキストBox使用フォーマットに修正して控える
        /// </summary>
        /// <param name="srcGCGType"></param>
        /// <returns></returns>
        public static List<string> GetLstHistoryGCGSrchKey_Value(string srcGCGType)
        {
            // Built on the first request for a type as a list of the keys in the cached key list,
            // then the same list is returned on later calls without being rebuilt.
            List<History_GCG_SearchKey_History> lstHistoryGCGSrchKey = GetLstHistoryGCGSrchKey(srcGCGType);

            if (!dictHistoryGCGSrchKey_Value.ContainsKey(srcGCGType))
            {
                dictHistoryGCGSrchKey_Value.Add(srcGCGType, lstHistoryGCGSrchKey.Select(h => h.key).ToList());
            }
            return dictHistoryGCGSrchKey_Value[srcGCGType];
        }

        /// <summary>
        /// GCG 更新情報：検索文字
        /// </summary>
        /// <param name="srcGCGType"></param>
        /// <returns></returns>
        public static List<History_GCG_SearchKey_History> GetLstHistoryGCGSrchKey(string srcGCGType)
        {
            // Loads the type's file on the first request and caches the list in the dictionary; a
            // missing file or a null load gives an empty list, which is cached too, so the file is
            // read at most once per type. Callers edit the returned list and persist it with
            // SaveHistoryGCGSrchKey.
            List<History_GCG_SearchKey_History> lstHistoryGCGSrchKey = null;

            if (!dictHistoryGCGSrchKey.ContainsKey(srcGCGType))
            {
                // Read from Log.LogPath, not the exe folder.
                string fullFile = Path.Combine(Log.LogPath, GetHistoryGCGSrchKey(srcGCGType));
                FileInfo finfo = new FileInfo(fullFile);
                if (finfo.Exists)
                {
                    lstHistoryGCGSrchKey = BELTETO.MelleLio.DB.Tools.LoadJson(finfo.FullName, typeof(List<History_GCG_SearchKey_History>));
                }
                if (lstHistoryGCGSrchKey == null)
                {
                    lstHistoryGCGSrchKey = new List<History_GCG_SearchKey_History>();
                }
                dictHistoryGCGSrchKey.Add(srcGCGType, lstHistoryGCGSrchKey);
            }
            return dictHistoryGCGSrchKey[srcGCGType];
        }

        /// <summary>
        /// GCG 更新情報：配置指示
        /// </summary>
        /// <param name="srcGCGType"></param>
        /// <returns></returns>
        public static List<DialogGCGTreeModel_SpecHistory> GetLstHistoryGCGSpec(string srcGCGType)
        {
            // The cutoff is midnight at the start of the day 21 days back; it is computed on each
            // call but used only when the file is first loaded.
            List<DialogGCGTreeModel_SpecHistory> lstHistoryGCGSpec = null;
            DateTime del_time;
            DateTime now = DateTime.Now;
            now = now.AddDays(-21);
            del_time = now.Date;

            if (!dictHistoryGCGSpec.ContainsKey(srcGCGType))
            {
                string fullFile = Path.Combine(Log.LogPath, GetHistoryGCGSpec(srcGCGType));
                FileInfo finfo = new FileInfo(fullFile);
                if (finfo.Exists)
                {
                    lstHistoryGCGSpec = BELTETO.MelleLio.DB.Tools.LoadJson(finfo.FullName, typeof(List<DialogGCGTreeModel_SpecHistory>));
                }
                if (lstHistoryGCGSpec == null)
                {
                    lstHistoryGCGSpec = new List<DialogGCGTreeModel_SpecHistory>();
                }
                else
                {
                    // Sorted oldest first, then kept: every entry while the kept list has 50 or
                    // fewer entries, so the 51 oldest stay, and after that only entries newer than
                    // the cutoff. Example: 80 entries whose last 10 are newer than the cutoff keep
                    // 51 plus 10, i.e. 61; fewer than 51 entries are all kept.
                    var sorted = lstHistoryGCGSpec.OrderBy(x => x.time);
                    lstHistoryGCGSpec = new List<DialogGCGTreeModel_SpecHistory>();
                    foreach (DialogGCGTreeModel_SpecHistory ghs in sorted)
                    {
                        if (ghs.time > del_time || lstHistoryGCGSpec.Count <= 50)
                        {
                            lstHistoryGCGSpec.Add(ghs);
                        }
                    }
                }
                dictHistoryGCGSpec.Add(srcGCGType, lstHistoryGCGSpec);
            }
            return dictHistoryGCGSpec[srcGCGType];
        }
        /// <summary>
        /// GCG 更新情報：Ref
        /// </summary>
        /// <param name="srcGCGType"></param>
        /// <returns></returns>
        public static List<DialogGCGTreeModel_History> GetLstHistoryGCGRef(string srcGCGType)
        {
            // Same lazy per-type cache as the search keys, without any trimming.
            List<DialogGCGTreeModel_History> lstHistoryGCGRef = null;

            if (!dictHistoryGCGRef.ContainsKey(srcGCGType))
            {
                string fullFile = Path.Combine(Log.LogPath, GetHistoryGCGRef(srcGCGType));
                FileInfo finfo = new FileInfo(fullFile);
                if (finfo.Exists)
                {
                    lstHistoryGCGRef = BELTETO.MelleLio.DB.Tools.LoadJson(finfo.FullName, typeof(List<DialogGCGTreeModel_History>));
                }
                if (lstHistoryGCGRef == null)
                {
                    lstHistoryGCGRef = new List<DialogGCGTreeModel_History>();
                }
                dictHistoryGCGRef.Add(srcGCGType, lstHistoryGCGRef);
            }
            return dictHistoryGCGRef[srcGCGType];
        }

        /// <summary>
        /// Writes the in-memory list with null properties omitted, unlike SaveSetting, which
        /// includes them.
        /// </summary>
        public static void SaveHistory()
        {
            BELTETO.MelleLio.DB.Tools.SaveJson(historyFileFNm, lstHistory, NullValueHandling.Ignore);
        }
        public static string historyModuleFileFNm
        {
            get
            {
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, historyModuleFileNm);
            }
        }
        public static void SaveHistoryModule()
        {
            BELTETO.MelleLio.DB.Tools.SaveJson(historyModuleFileFNm, lstHistoryModule, NullValueHandling.Ignore);
        }
        /// <summary>
        /// Each GCG save goes through the matching getter, so saving a type that was never loaded
        /// first reads its file and writes it back, trimmed in the spec case.
        /// </summary>
        public static void SaveHistoryGCGSrchKey(string srcGCGType)
        {
            BELTETO.MelleLio.DB.Tools.SaveJson(Path.Combine(Log.LogPath, GetHistoryGCGSrchKey(srcGCGType)), GetLstHistoryGCGSrchKey(srcGCGType), NullValueHandling.Ignore);
        }
        public static void SaveHistoryGCGSpec(string srcGCGType)
        {
            BELTETO.MelleLio.DB.Tools.SaveJson(Path.Combine(Log.LogPath, GetHistoryGCGSpec(srcGCGType)), GetLstHistoryGCGSpec(srcGCGType), NullValueHandling.Ignore);
        }
        public static void SaveHistoryGCGRef(string srcGCGType)
        {
            BELTETO.MelleLio.DB.Tools.SaveJson(Path.Combine(Log.LogPath, GetHistoryGCGRef(srcGCGType)), GetLstHistoryGCGRef(srcGCGType), NullValueHandling.Ignore);
        }
        /// <summary>
        /// Records one use of a TALNORIO search key: a new key is appended, the list is re-sorted
        /// by key and the text-box list rebuilt, while an existing key keeps its place. In both
        /// cases the count grows by one, the time becomes now and the whole list is saved at once.
        /// </summary>
        public static void AndSaveHistoryTALNORIOSrchKey(string search_key)
        {
            History_GCG_SearchKey_History history = History_GCG_SearchKey_History.GetHistory(lstHistoryTALNORIOSrchKey, search_key);
            if (history == null)
            {
                history = new History_GCG_SearchKey_History();
                history.key = search_key;
                lstHistoryTALNORIOSrchKey.Add(history);
                // Ordinal comparison ignoring case, so "abc" and "ABC" sort next to each other.
                lstHistoryTALNORIOSrchKey.Sort((History_GCG_SearchKey_History a, History_GCG_SearchKey_History b) => String.Compare(a.key, b.key, StringComparison.OrdinalIgnoreCase));

                lstHistoryTALNORIOSrchKey_Value.Clear();
                lstHistoryTALNORIOSrchKey_Value.AddRange(lstHistoryTALNORIOSrchKey.Select(h => h.key).ToList());
            }
            history.count += 1;
            history.time = DateTime.Now;
            SaveHistoryTALNORIOSrchKey();
        }
        public static void SaveHistoryTALNORIOSrchKey()
        {
            BELTETO.MelleLio.DB.Tools.SaveJson(Path.Combine(Log.LogPath, historyTALNORIOSrchKey), lstHistoryTALNORIOSrchKey, NullValueHandling.Ignore);
        }
        public static void SaveHistoryTALNORIORef()
        {
            BELTETO.MelleLio.DB.Tools.SaveJson(Path.Combine(Log.LogPath, historyTALNORIORef), lstHistoryTALNORIORef, NullValueHandling.Ignore);
        }

        /// <summary>
        /// 画面の表示
        /// </summary>
        public static void initDisplay()
        {
            // ThisBook must be set first: the license cells below and every cell-reading property,
            // including the first construction of w a few lines down, go through it.
            Env.ThisBook = Env.ActiveBook;
            // Shows licNm and supportToDate as SetValidationFlg left them; the format prints a
            // prefix, the date and the full day name.
            Env.ThisBook.Names.Item(NM_LICNM).RefersToRange.set_Value(Type.Missing, Env.licNm);
            Env.ThisBook.Names.Item(NM_LICDTTO).RefersToRange.set_Value(Type.Missing, Env.supportToDate.ToString("～ yyyy/MM/dd (dddd)"));
            // Set when existing results predate the current parse version, either because the
            // stored version differs or because results exist without any stored version file; the
            // notice is shown at the end, after settings load.
            bool prjLastTimeChanged = false;
            FileInfo fi = w.GetParseVerLogJsonFI();
            if (fi.Exists)
            {
                w.oParseVer = w.ReadParseVerFromJSON();
                if (w.oParseVer.hasDBParseVerChanged())
                {
                    prjLastTimeChanged = true;
                }
            }
            else
            {
                w.oParseVer = new ParseVer();
                // 比較用の tableInfoJSONがある場合に Change判定する
                if (w.GetTableInfosJsonFI().Exists)
                {
                    prjLastTimeChanged = true;
                }
            }
            // Only informs; loading continues when unlicensed.
            if (!Env.validationFlg)
            {
                MessageBox.Show(String.Format("MSG-107: 本ソフトを利用するには、有償ライセンス又は無償試しライセンスの何れかが必要となります。\n有償ライセンスの場合は、使用機能無制限、問い合わせサポート、最新バージョン情報の案内サービスを提供いたします。\n\n詳細が次の紹介PDF資料を参照してください。", MC7_DB_ASST.Properties.Resources.DownloadSite), "ライセンス", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            // The quick-start PDF opens when no agreement has been recorded or the license is
            // invalid; a missing file is skipped and a failure to open it only logged.
            if (w.oParseVer.agreeDateTime == default(DateTime) || !Env.validationFlg)
            {
                try
                {
                    String qsPdf = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Doc\MDA_QuickStart.pdf");
                    if (new System.IO.FileInfo(qsPdf).Exists)
                    {
                        System.Diagnostics.Process.Start(qsPdf);
                    }
                }
                catch (Exception ex)
                {
                    BELTETO.MelleLio.DB.Log.WriteLine(ex.ToString(), BELTETO.MelleLio.DB.Log.MessageType_ERROR);
                }
            }
            // A default agreement time means no agreement yet: Yes records now and saves the parse
            // version file, so the prompt does not come back, while No closes the workbook without
            // saving, quits Excel and releases the COM object.
            if (w.oParseVer.agreeDateTime == default(DateTime))
            {
                if (MessageBox.Show(String.Format("MSG-110: 本ソフトのご利用にあたっては、利用前提条件をご確認いただき、同意のうえでご使用ください。\n\n「はい（Y）」をクリックすると、同意したものとみなされます。\n「いいえ（N）」をクリックすると、本ソフトは終了します。"),
                    "使用前提条件・使用規約の確認", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                {
                    w.oParseVer.agreeDateTime = DateTime.Now;
                    w.SaveParseVerToJSON(w.oParseVer);
                }
                else
                {
                    // 終了処理
                    Env.ThisBook.Close(false);

                    Microsoft.Office.Interop.Excel.Application excelApplication = Env.ThisBook.Application;
                    excelApplication.Quit();
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(excelApplication);
                }
            }
            // Deploy files matching setting.deploy.R*.json in the exe folder are loaded in
            // ascending name order and appended to s_deploys, which GetConfAiapiRootUri reads from
            // last to first.
            foreach (string file
                in (from x in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "setting.deploy.R*.json", SearchOption.TopDirectoryOnly) orderby x ascending select x).ToArray())
            {
                Setting s = BELTETO.MelleLio.DB.Tools.LoadJson(file, typeof(Setting));
                s_deploys.Add(s);
            }
            // The main setting file name comes from the parse version read above, so that must be
            // loaded first.
            Env.LoadSetting(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, w.oParseVer.getSettingFileNm()));
            Env.LoadKnowHowSetting();
            // Shown after every setting file is loaded, so it is the last message of startup.
            if (prjLastTimeChanged)
            {
                MessageBox.Show("MSG-016: MCFrameデータベース解析の更新がありました。再解析を実行してください。", "解析結果チェック", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// 設定ファイルを読み込み、Excel Sheetに反映する
        /// </summary>
        public static bool LoadSetting(string fileNm)
        {
            // Returns false when the file is missing or loads as null, otherwise whether the SVN
            // group was adopted. It writes the eight cell-backed values into their named cells,
            // pushes version and folders to the workspace through the cell readers, then assigns
            // the file-only fields.
            FileInfo fi = new System.IO.FileInfo(fileNm);
            if (fi.Exists)
            {
                Setting s = BELTETO.MelleLio.DB.Tools.LoadJson(fi.FullName, typeof(Setting));

                // The file name is recorded and labelled even when the content turns out
                // unreadable just below.
                w.oParseVer.settingFileNm = fi.Name;
                Env.ThisBook.Names.Item(NM_CONFFILENM).RefersToRange.set_Value(Type.Missing, "設定ファイル：" + w.oParseVer.getSettingFileNm());

                // A null result means the JSON did not become a Setting; apart from the file-name
                // label, no cell or field is changed in that case.
                if (s == null)
                {
                    MessageBox.Show(string.Format("MSG-402: 設定ファイル:[{0}] が正しく読み込むことができませんでした。ファイルを確認してください。", fi.FullName), "Setting", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                Env.ThisBook.Names.Item(NM_CONFPRJID).RefersToRange.set_Value(Type.Missing, s.confPrjId);

                Env.ThisBook.Names.Item(NM_CONFDBPWD).RefersToRange.set_Value(Type.Missing, s.confDBPwd);
                Env.ThisBook.Names.Item(NM_CONFMSVER).RefersToRange.set_Value(Type.Missing, s.confMCVer);
                Env.ThisBook.Names.Item(NM_CONFDBSEVER).RefersToRange.set_Value(Type.Missing, s.confDBServer);
                Env.ThisBook.Names.Item(NM_CONFDBPUSERNM).RefersToRange.set_Value(Type.Missing, s.confDBUserNm);
                Env.ThisBook.Names.Item(NM_CONFWKFOLDER).RefersToRange.set_Value(Type.Missing, s.confWkFolder);
                Env.ThisBook.Names.Item(NM_CONFWSFOLDER).RefersToRange.set_Value(Type.Missing, s.confWsFolder);
                Env.ThisBook.Names.Item(NM_CONFOUTPUTENCODE).RefersToRange.set_Value(Type.Missing, s.confOutputEncode);

                // Reads back through the cell properties, so the workspace receives confWsFolder
                // after its development adjustment.
                w.updateSetting(Env.confMCVer, Env.confWsFolder, Env.confWkFolder);

                //設定ファイルが読み込んだ時間を表す
                Env.confLoadTimeStamp = DateTime.Now;

                confAiapiRootUri = s.confAiapiRootUri;
                confJarFolder = s.confJarFolder;
                confDevModuleIds = s.confDevModuleIds;
                confDevCoid = s.confDevCoid;
                confScriptAfterMake = s.confScriptAfterMake;


                // SVN fields already in memory are replaced only by a complete set from the file:
                // a root URL or a folder, plus a search string and a save folder. Example: memory
                // holds a root URL and the file lacks a save folder, so memory is kept and false
                // is returned. When memory has none of the four, the file's values are taken even
                // if empty.
                bool isUseSvnSetting = true;
                if (!string.IsNullOrEmpty(confSvnRootUrl) || !string.IsNullOrEmpty(confSvnFolder) || !string.IsNullOrEmpty(confSvnSearchString) || !string.IsNullOrEmpty(confSvnSaveFolder))
                {
                    if ((string.IsNullOrEmpty(s.confSvnRootUrl) && string.IsNullOrEmpty(s.confSvnFolder))
                       || string.IsNullOrEmpty(s.confSvnSearchString) || string.IsNullOrEmpty(s.confSvnSaveFolder))
                    {
                        isUseSvnSetting = false;
                    }
                }
                if (isUseSvnSetting)
                {
                    // 自動生成用情報
                    confSvnRootUrl = s.confSvnRootUrl;
                    confSvnFolder = s.confSvnFolder;
                    confSvnSearchString = s.confSvnSearchString;
                    confSvnSaveFolder = s.confSvnSaveFolder;
                }
                // These five are taken from the file regardless of the SVN check.
                confSrcGCGType = s.confSrcGCGType;
                confXlsxPageSetupXFNm = s.confXlsxPageSetupXFNm;
                confXlsxPageSetupExpFNm = s.confXlsxPageSetupExpFNm;
                confXlsxPageSetupImpFNm = s.confXlsxPageSetupImpFNm;
                confPatchSaveFolder = s.confPatchSaveFolder;
                return isUseSvnSetting;
            }
            return false;
        }

        /// <summary>
        /// knowhow設定ファイルを読み込み、KnowHowSettingの形式にてObject化する
        /// </summary>
        public static void LoadKnowHowSetting()
        {
            // Leaves both fields unchanged when knowhow_setting.json is absent.
            FileInfo fi = new System.IO.FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, knowhowSettingFileNm));
            if (fi.Exists)
            {
                KnowHowSetting s = BELTETO.MelleLio.DB.Tools.LoadJson(fi.FullName, typeof(KnowHowSetting));
                confKnowHowFile = s.confKnowHowFile;
                confKnowHowFiles = s.confKnowHowFiles;
            }
        }
        #region "履歴・削除対象追加"
        /// <summary>
        /// 履歴情報をファイルから取得
        /// </summary>
        public static void LoadHistoryAll()
        {
            //履歴情報 + 削除対象追加
            FileInfo fi = new System.IO.FileInfo(historyFileFNm);
            // The main and module histories are appended to the existing lists rather than
            // replacing them, with the same rule as the GCG spec history: oldest first, the first
            // 51 kept, later ones only if newer than midnight 21 days back. The TALNORIO lists are
            // replaced and end up non-null whether or not their files exist.
            DateTime del_time;
            DateTime now = DateTime.Now;
            now = now.AddDays(-21);
            del_time = now.Date;
            if (fi.Exists)
            {
                List<History> histories = BELTETO.MelleLio.DB.Tools.LoadJson(fi.FullName, typeof(List<History>));
                if (histories == null) { histories = new List<History>(); }
                // Sorted oldest first before the keep rule below runs.
                histories = histories.OrderBy(x => x.time).ToList();
                foreach (History h in histories)
                {
                    if (h.time > del_time || Env.lstHistory.Count <= 50)
                    {
                        Env.lstHistory.Add(h);
                    }
                }
            }
            // The module history uses the same cutoff and keep rule, counted against
            // lstHistoryModule.
            fi = new System.IO.FileInfo(historyModuleFileFNm);
            if (fi.Exists)
            {
                List<HistoryModule> modules = BELTETO.MelleLio.DB.Tools.LoadJson(fi.FullName, typeof(List<HistoryModule>));
                if (modules == null) { modules = new List<HistoryModule>(); }
                foreach (HistoryModule h in modules.OrderBy(x => x.time))
                {
                    if (h.time > del_time || Env.lstHistoryModule.Count <= 50)
                    {
                        Env.lstHistoryModule.Add(h);
                    }
                }
            }
            // TALNORIO files live under Log.LogPath.
            fi = new System.IO.FileInfo(Path.Combine(Log.LogPath, historyTALNORIOSrchKey));
            if (fi.Exists)
            {
                Env.lstHistoryTALNORIOSrchKey = BELTETO.MelleLio.DB.Tools.LoadJson(fi.FullName, typeof(List<History_GCG_SearchKey_History>));
                if (Env.lstHistoryTALNORIOSrchKey == null) { Env.lstHistoryTALNORIOSrchKey = new List<History_GCG_SearchKey_History>(); }
                // The text-box key list is rebuilt from the keys after Rotation has been applied,
                // so it reflects the list as Rotation left it.
                History_GCG_SearchKey_History.Rotation(Env.lstHistoryTALNORIOSrchKey);
                Env.lstHistoryTALNORIOSrchKey_Value.Clear();
                Env.lstHistoryTALNORIOSrchKey_Value.AddRange(Env.lstHistoryTALNORIOSrchKey.Select(h => h.key).ToList());
            }

            // Ensures a list even when the file is absent and an earlier load left null.
            if (Env.lstHistoryTALNORIOSrchKey == null) { Env.lstHistoryTALNORIOSrchKey = new List<History_GCG_SearchKey_History>(); }

            fi = new System.IO.FileInfo(Path.Combine(Log.LogPath, historyTALNORIORef));
            if (fi.Exists)
            {
                Env.lstHistoryTALNORIORef = BELTETO.MelleLio.DB.Tools.LoadJson(fi.FullName, typeof(List<DialogTALNORIOTreeModel_History>));
            }
            if (Env.lstHistoryTALNORIORef == null) { Env.lstHistoryTALNORIORef = new List<DialogTALNORIOTreeModel_History>(); }
        }

        #endregion

        /// <summary>
        /// KnowHowをファイルから取得
        /// </summary>
        public static BELTETO.MelleLio.DB.KnowHow.ModelKnowHow LoadKnowHow()
        {
            // Returns what the model's static JSON reader produces; the instance created on this
            // line is replaced by it.
            BELTETO.MelleLio.DB.KnowHow.ModelKnowHow knowhow = new BELTETO.MelleLio.DB.KnowHow.ModelKnowHow();
            knowhow = BELTETO.MelleLio.DB.KnowHow.ModelKnowHow.ReadModelKnowHowFromJSON();
            return knowhow;
        }

        /// <summary>
        /// 仕様書/設計書：コピー/ペースト設定
        /// </summary>
        public static string GetSpecRefPasteSettingFileFullName()
        {
            // A relative name is first resolved against the process's current directory; if no
            // file exists there, it is combined with the spec work folder, and that path is
            // returned whether or not a file exists there.
            FileInfo fi = new FileInfo(w.oParseVer.getSpecRefPasteSettingFileNm());
            if (fi.Exists) return fi.FullName;
            return Path.Combine(BELTETO.MelleLio.DB.Models.SpecRefPaste.GetWorkFolderInfo_SPECREF().FullName, w.oParseVer.getSpecRefPasteSettingFileNm());
        }
        /// <summary>
        /// Returns null when no file exists at the resolved path; otherwise the loaded model
        /// records its full path in fileFullName.
        /// </summary>
        public static BELTETO.MelleLio.DB.Models.SpecRefPaste LoadSpecRefPasteSetting()
        {
            FileInfo fi = new FileInfo(GetSpecRefPasteSettingFileFullName());
            if (fi.Exists)
            {
                BELTETO.MelleLio.DB.Models.SpecRefPaste x = BELTETO.MelleLio.DB.Tools.LoadJson(GetSpecRefPasteSettingFileFullName(), typeof(BELTETO.MelleLio.DB.Models.SpecRefPaste));
                x.fileFullName = fi.FullName;
                return x;
            }
            return null;
        }
        #endregion
    }
}
