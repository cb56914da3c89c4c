/*
 * Two ribbon handlers that search the workspace and write the results into Excel list tables. The
 * SQL search takes a module ID or a picked Java/SQL/text file plus table and column conditions
 * from named cells on the SQLSearch sheet. It parses the file, or loads the stored SQL parse info,
 * collects matching queries in a list of ParseResult entries, and writes each as rows linking the
 * source SQL to its "_J" result file. The column search lists columns whose table or column names
 * match the ColumnSearch sheet inputs, adding table metadata. Both handlers share Env.w and the
 * _RestoreDirectory field, and each begins with Env.StartExcelProcess and ends in
 * Env.FinallyProcess.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BELTETO.MelleLio.DB;
using System.Runtime.InteropServices;
using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools.Excel;
using Microsoft.Office.Tools;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using BELTETO.MelleLio.DB.FileParse;
using BELTETO.MelleLio.DB.ParseEngine;
using System.Windows.Forms;
using System.Data;
using BELTETO.MelleLio.DB.SQLParse;


namespace MC7_DB_ASST
{
    public partial class Ribbon : Microsoft.Office.Core.IRibbonExtensibility
    {
        /// <summary>
        /// Flow of a run: find the operating sheet, optionally pick a file into srchModuleID, read
        /// and normalise the conditions, parse or load queries into merged, match them with
        /// SQLQuerySrch, give each entry a file, then fill tblSQL.
        /// </summary>
        public void OnActionBtnSrchSQL(Microsoft.Office.Core.IRibbonControl control)
        {
            string ActionStatus = "SQL検索";
            try
            {
                Env.StartExcelProcess(ActionStatus);

                Excel.Worksheet ws;
                if (Tools.IsNamedSheet(Env.ActiveSheet, "SQLSearch"))
                {
                    ws = Env.ActiveSheet;
                }
                else
                {
                    ws = Tools.GetFirstNamedSheet("SQLSearch");
                    if (ws == null)
                    {
                        Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。", "SQLSearchシート"), null, ActionStatus);
                        return;
                    }
                    else
                    {
                        ws.Select();
                        // When the sheet had to be opened here, only the four file-picker buttons
                        // carry on, because they supply the module ID themselves; any other button
                        // just opens the sheet and shows guidance.
                        if (control.Id != "btnSQLSrchSQLFile" && control.Id != "btnSQLSrchQueryFile" && control.Id != "btnSQLSrchJavaFile" && control.Id != "btnSQLSrchSQLTxtFile")
                        {
                            Env.ShowInfo(String.Format("MSG-003:本機能の操作シートを開きました。操作シートの画面案内に従って操作情報を入力し、操作ボタンを再度クリックしてください。"), null, ActionStatus);
                            return;
                        }
                    }
                }
                Workspace w = Env.w;


                Boolean blnAll = false;

                if (control.Id == "btnSQLSrchSQLFile")
                {
                    var dialog = new OpenFileDialog();

                    // The dialog starts in w.folder when no folder is remembered or the remembered
                    // one lies outside w.folder; otherwise InitialDirectory is left unset.
                    if (string.IsNullOrEmpty(_RestoreDirectory) ||!_RestoreDirectory.StartsWith(w.folder))
                    {
                        dialog.InitialDirectory = w.folder;
                    }
                    dialog.RestoreDirectory = true;
                    // A wildcard file name shows in the name box and limits the listing to names
                    // like SqlXXX.java.
                    dialog.FileName = "Sql*.java";
                    dialog.FilterIndex = 1;

                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        FileInfo fi_Selected = new FileInfo(dialog.FileName);
                        // The folder of the chosen file is kept in the shared field so the next
                        // dialog, from any of these buttons, can be checked against it.
                        _RestoreDirectory = fi_Selected.Directory.FullName;
                        // The full path goes into the srchModuleID cell and is read back below
                        // like a typed module ID. It is later upper-cased too.
                        Tools.SetNameValue(ws, "srchModuleID", dialog.FileName);
                    }
                    else
                    {
                        return;
                    }
                    // blnAll marks a run started from a file button, which turns off the
                    // file-name-based choice of parser further down.
                    blnAll = true;
                }
                if (control.Id == "btnSQLSrchQueryFile" || control.Id == "btnSQLSrchJavaFile")
                {
                    var dialog = new OpenFileDialog();
                    if (string.IsNullOrEmpty(_RestoreDirectory) || !_RestoreDirectory.StartsWith(w.folder))
                    {
                        dialog.InitialDirectory = w.folder;
                    }
                    dialog.RestoreDirectory = true;
                    if (control.Id == "btnSQLSrchJavaFile")
                    {
                        dialog.FileName = "*.java";
                    }
                    else
                    {
                        // The Query button and the Java button share this dialog; only the preset
                        // pattern differs.
                        dialog.FileName = "Query*.java";
                    }
                    dialog.FilterIndex = 1;

                        if (dialog.ShowDialog() == DialogResult.OK)
                        {
                            FileInfo fi_Selected = new FileInfo(dialog.FileName);
                            _RestoreDirectory = fi_Selected.Directory.FullName;
                            Tools.SetNameValue(ws, "srchModuleID", dialog.FileName);
                        }
                        else
                        {
                            return;
                        }
                        blnAll = true;
                    }

                if (control.Id == "btnSQLSrchSQLTxtFile")
                {
                    var dialog = new OpenFileDialog();
                    if (string.IsNullOrEmpty(_RestoreDirectory) || !_RestoreDirectory.StartsWith(w.folder))
                    {
                        dialog.InitialDirectory = w.folder;
                    }
                    dialog.RestoreDirectory = true;
                    dialog.Filter = "SQLファイル(*.sql)|*.sql;*.txt|すべてのファイル(*.*)|*.*";
                    // FilterIndex is 1-based, so 2 preselects the all-files filter rather than the
                    // .sql/.txt one.
                    dialog.FilterIndex = 2;

                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        FileInfo fi_Selected = new FileInfo(dialog.FileName);
                        _RestoreDirectory = fi_Selected.Directory.FullName;
                        Tools.SetNameValue(ws, "srchModuleID", dialog.FileName);
                    }
                    else
                    {
                        return;
                    }
                    blnAll = true;
                }
                String txSrchModuleID = Tools.GetNameValue(ws, "srchModuleID");
                String strSrchTbl1 = Tools.GetNameValue(ws, "srchTbl1");
                String strSrchCol1 = Tools.GetNameValue(ws, "srchCol1");
                String strSrchTbl2 = Tools.GetNameValue(ws, "srchTbl2");
                String strSrchCol2 = Tools.GetNameValue(ws, "srchCol2");
                // These named cells are cast straight to bool, so they must hold TRUE/FALSE. An
                // empty or text cell makes the cast throw, and the catch block reports it.
                Boolean srchType = (bool)ws.Names.Item("srchType").RefersToRange.Value;
                Boolean srchChkCanFlg = (bool)ws.Names.Item("srchChkCanFlg").RefersToRange.Value;
                Boolean srchChkStFlg = (bool)ws.Names.Item("srchChkStFlg").RefersToRange.Value;
                String strTransTableAliasTyp = Tools.GetNameValue(ws, "transTableAliasTyp");
                // Only the part before the first colon is kept, trimmed. For example, "2 : xxx"
                // becomes "2". A value without a colon makes Substring throw.
                strTransTableAliasTyp = strTransTableAliasTyp.Substring(0, strTransTableAliasTyp.IndexOf(":")).Trim();
                txSrchModuleID = txSrchModuleID.Trim().ToUpper();
                strSrchTbl1 = strSrchTbl1.Trim().ToUpper();
                strSrchCol1 = strSrchCol1.Trim().ToUpper();
                strSrchTbl2 = strSrchTbl2.Trim().ToUpper();
                strSrchCol2 = strSrchCol2.Trim().ToUpper();

                // At least one of the five conditions must be set; the error points at the module
                // ID cell.
                if (string.IsNullOrEmpty(txSrchModuleID) && string.IsNullOrEmpty(strSrchTbl1) && string.IsNullOrEmpty(strSrchCol1) && string.IsNullOrEmpty(strSrchTbl2) && string.IsNullOrEmpty(strSrchCol2))
                {
                    Env.ShowErr(string.Format("MSG-102: {0}を設定してください。", "検索条件"), ws.Names.Item("srchModuleID").RefersToRange, ActionStatus);
                    return;
                }

                Globals.ThisWorkbook.Application.StatusBar = "Searching ...";
                // Screen updating is turned off before the many row writes below.
                Globals.ThisWorkbook.Application.ScreenUpdating = false;

                // The ID is passed by ref, so the value used from here on may differ from what the
                // cell held. A null or missing file sends the run to the stored parse info.
                FileInfo fi = BELTETO.MelleLio.DB.Tools.GetSrchModuleID(ref txSrchModuleID);
                String strLogId = PanelSpecFInfo.GetLogicId(txSrchModuleID);
                // When a logical ID is found, it replaces the module ID both in memory and on the
                // sheet.
                if (!String.IsNullOrEmpty(strLogId))
                {
                    txSrchModuleID = strLogId;
                    Tools.SetNameValue(ws, "srchModuleID", txSrchModuleID);
                }

                // Each entry in merged later becomes either every line of one SQL file or a single
                // summary row.
                List<SQLMcFile.ParseResult> merged = new List<SQLMcFile.ParseResult>();
                Boolean IsParseSrc = false;
                if (fi != null && fi.Exists)
                {
                    // Table and column info are loaded before any parser runs, so the parsers can
                    // resolve names against w.oEntity.
                    w.oEntity.ReadTabInfosFromJSON(w);
                    w.ReadTabColumnInfosFromJSON();

                    // Parser choice, for example: the Query button, or a typed QueryABC.java, goes
                    // to QueryMcFile. The SQL button, or any other typed .java file, goes to
                    // SQLMcFile. Anything else, including a file picked with the Java button or
                    // the text button (blnAll is true and neither ID matches), is copied and
                    // parsed as raw SQL text.
                    if (control.Id == "btnSQLSrchQueryFile" || (!blnAll && fi.Name.StartsWith("Query", StringComparison.OrdinalIgnoreCase)))
                    {
                        IsParseSrc = true;
                        QueryMcFile queryMcFile = new QueryMcFile(w);
                        // The alias-type code read from the sheet is set before Parse so the
                        // output can use it.
                        queryMcFile.transTableAliasTyp = strTransTableAliasTyp;
                        // merged is handed to Parse to collect the results of the file.
                        queryMcFile.Parse(null, fi, ParseCommon.ParseType.ANALYSIS, merged);
                    }
                    else if (control.Id == "btnSQLSrchSQLFile" || (!blnAll && fi.Extension.Equals(".java", StringComparison.OrdinalIgnoreCase)))
                    {
                        IsParseSrc = true;
                        SQLMcFile sqlMcFile = new SQLMcFile(w);
                        sqlMcFile.Parse(null, fi, ParseCommon.ParseType.ANALYSIS, merged);
                    }
                    else
                    {
                        DirectoryInfo diTemp = Env.w.GetWorkFolderInfo_MC7SRC_SQL_TEMP();
                        // The copy goes into the temp SQL folder and overwrites any older copy, so
                        // the "_J" output sits beside it.
                        FileInfo fiTempJava = fi.CopyTo(Path.Combine(diTemp.FullName, fi.Name), true);
                        var queryMcFileResult = new SQLMcFile.ParseResult();
                        queryMcFileResult.fi = fiTempJava;
                        // The entry is added before parsing, so the copied file is listed even
                        // when it holds no query.
                        merged.Add(queryMcFileResult);
                        String strData = StringTools.ReadAllText(fiTempJava.FullName);
                        // CRLF is turned into CR, then the text is split on CR. For example,
                        // "A\r\nB\rC" gives three lines: A, B and C.
                        var arr = strData.Replace(System.Environment.NewLine, "\r").Split(new[] { "\r" }, StringSplitOptions.None);

                        SQLQueryParse oSQLQueryParse = new SQLQueryParse(w, arr, true, "SQLTemp", fiTempJava.Directory.Name, null);
                        // Only text with a FROM part counts as parsed SQL. Otherwise IsParseSrc
                        // stays false and sQuery stays null.
                        if (SQLQuery.HasFromPart(oSQLQueryParse.oSQLQuery, true))
                        {
                            IsParseSrc = true;
                            queryMcFileResult.sQuery = oSQLQueryParse.oSQLQuery;
                            oSQLQueryParse.oSQLQuery.SetTableInfo(w.oEntity);
                        }

                        // The result file name adds "_J" before the extension, for example X.sql
                        // gives X_J.sql in the same folder.
                        string outputFile = fiTempJava.FullName.Substring(0, fiTempJava.FullName.Length - fiTempJava.Extension.Length) + "_J" + fiTempJava.Extension;
                        var alList = new List<TabAliasInfo>();
                        var tableInfosOfTransTableName = new List<TableInfo>();
                        string fileContentsTrans = TransText(strData, w, true, strTransTableAliasTyp, tableInfosOfTransTableName, alList);
                        // The translated text is written with the workspace output encoding, which
                        // is also used to read it back for display.
                        File.WriteAllText(outputFile, fileContentsTrans, w.outputEncode);
                    }
                }
                else
                {
                    // With no file, the stored SQL parse info is loaded, and IsParseSrc makes the
                    // dictionary search below run.
                    w.ReadSQLParseInfosFromJSON();
                    IsParseSrc = true;
                }



                Excel.ListObject tbl = Tools.GetListObject(ws, "tblSQL");
                // The result table is reset before rows are added from position 1.
                Tools.InitTab(tbl, 3);
                // ctSQL counts the rows written and also gives the insert position for each new
                // row.
                Int32 ctSQL = 0;

                // The matched SQL parts are copied off srch right after each successful Exec,
                // before the next query is checked.
                SQLQuerySrch srch = new SQLQuerySrch(srchType, strSrchTbl1, strSrchTbl2, strSrchCol1, strSrchCol2, srchChkCanFlg, srchChkStFlg);
                {
                    if (IsParseSrc)
                    {
                        if (fi == null)
                        {
                            // Stored queries are grouped by key. A group is searched only when its
                            // key and the module ID are prefixes of one another, or when no ID is
                            // given.
                            foreach (KeyValuePair<String, SortedDictionary<String, SQLQuery>> kv1 in w.oEntity.dictSQLParseInfo)
                            {
                                SortedDictionary<String, SQLQuery> dictServiceQuery = kv1.Value;
                                // For example, ID ABC12 keeps group ABC, ID AB keeps group ABC,
                                // and ID ABX skips group ABC, case-insensitively.
                                if (!string.IsNullOrEmpty(txSrchModuleID)
                                    && ((txSrchModuleID.Length < kv1.Key.Length || !txSrchModuleID.StartsWith(kv1.Key, StringComparison.OrdinalIgnoreCase)) && (txSrchModuleID.Length >= kv1.Key.Length || !kv1.Key.StartsWith(txSrchModuleID, StringComparison.OrdinalIgnoreCase))))
                                {
                                    continue;
                                }
                                foreach (KeyValuePair<String, SQLQuery> kv in dictServiceQuery)
                                {
                                    // Inside a group, each query key must start with the module
                                    // ID.
                                    if (!string.IsNullOrEmpty(txSrchModuleID) && !kv.Key.StartsWith(txSrchModuleID, StringComparison.OrdinalIgnoreCase))
                                    {
                                        continue;
                                    }

                                    if (srch.Exec(kv.Value))
                                    {
                                        SQLMcFile.ParseResult r = new SQLMcFile.ParseResult();
                                        r.sQuery = kv.Value;
                                        // The query key is stored as the file name; the .sql file
                                        // itself is found later in dirSQLs.
                                        r.sqlFileNm = kv.Key;
                                        r.lstMatchedSQLPartCol = srch.lstMatchedSQLPartCol;
                                        r.lstMatchedSQLPartFrom = srch.lstMatchedSQLPartFrom;
                                        merged.Add(r);
                                    }
                                }
                            }

                        }
                        else if (merged.Count > 0)
                        {
                            // A file with no SQL gives no result, and nothing is checked.
                            if (srch.Exec(merged[0].sQuery))
                            {
                                // In the file case, only the first parsed result is matched, and
                                // its matched parts are stored for marking lines.
                                merged[0].lstMatchedSQLPartCol = srch.lstMatchedSQLPartCol;
                                merged[0].lstMatchedSQLPartFrom = srch.lstMatchedSQLPartFrom;

                            }
                        }
                    }

                    DirectoryInfo dirSQLs;
                    // A searched file's copy and its "_J" output live in the temp folder; stored
                    // queries use the main SQL folder.
                    if (fi != null && fi.Exists)
                    {
                        dirSQLs = Env.w.GetWorkFolderInfo_MC7SRC_SQL_TEMP();
                    }
                    else
                    {
                        dirSQLs = Env.w.GetWorkFolderInfo_MC7SRC_SQL();
                    }
                    if (merged.Count == 0 && !IsParseSrc)
                    {

                        // dirSQL既存SQL一覧
                        List<FileInfo> lstSQLXML = new List<FileInfo>();

                        // Files whose names start with the ID are tried first, for example
                        // ABC*.sql. If none match, names containing "_ABC" are tried.
                        lstSQLXML.AddRange(dirSQLs.EnumerateFiles(txSrchModuleID + "*.sql"));
                        if (lstSQLXML.Count == 0) { lstSQLXML.AddRange(dirSQLs.EnumerateFiles("*_" + txSrchModuleID + "*.sql")); }

                        foreach (FileInfo fiSQLX in lstSQLXML)
                        {
                            var r = new SQLMcFile.ParseResult();
                            r.fi = fiSQLX;
                            merged.Add(r);
                        }
                    }
                    else
                    {
                        foreach (var m in merged)
                        {
                            // Entries from the stored-info search have no file yet. They get the
                            // exact file "<key>.sql", and a missing one stops the run before any
                            // row is written.
                            if (m.fi == null)
                            {
                                // dirSQL既存SQL一覧
                                List<FileInfo> lstSQLXML = new List<FileInfo>();
                                var sqlFileName = m.sqlFileNm + ".sql";
                                lstSQLXML.AddRange(dirSQLs.EnumerateFiles(sqlFileName));

                                if (lstSQLXML.Count == 0)
                                {
                                    Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。", sqlFileName), null, ActionStatus);
                                    return;
                                }
                                m.fi = lstSQLXML[0];
                            }
                        }
                    }

                    Int32 ct = 0;
                    foreach (var m in merged)
                    {
                        FileInfo fiMsgSql = m.fi;
                        // Files that are already "_J" outputs are skipped, so they are neither
                        // numbered nor shown.
                        if (fiMsgSql.Name.EndsWith("_J" + fiMsgSql.Extension)) { continue; }
                        ct = ct + 1;
                        // Same naming rule as for the temp copy: the result file is the source
                        // name with "_J" added before the extension.
                        string outputFile = fiMsgSql.FullName.Substring(0, fiMsgSql.FullName.Length - fiMsgSql.Extension.Length) + "_J" + fiMsgSql.Extension;
                        FileInfo fiMsgSqlResult = new FileInfo(outputFile);

                        // Full line-by-line display is used for the first file, for a searched
                        // file, or when the first entry's name starts with "ID_" or contains
                        // "_ID_". For example, with ID AB and files ABC_01 and ABC_02, only ABC_01
                        // is expanded and ABC_02 gets a summary row.
                        if (ct == 1 || (fi != null && fi.Exists) || txSrchModuleID.IndexOf("_") > 0 && merged[0].fi.Name.StartsWith(txSrchModuleID + "_", StringComparison.OrdinalIgnoreCase)
                            || (merged[0].fi.Name.StartsWith(txSrchModuleID + "_", StringComparison.OrdinalIgnoreCase)
                                || merged[0].fi.Name.IndexOf("_" + txSrchModuleID + "_", StringComparison.OrdinalIgnoreCase) > 0))
                        {
                            // Sheetを1行1枚SQL
                            string[] srcLines = StringTools.ReadAllLines(fiMsgSql.FullName);
                            // The "_J" file must exist here; its lines are matched to source lines
                            // by index.
                            string[] srcLinesResult = File.ReadAllLines(outputFile, w.outputEncode);

                            // One table row is added per source line, so the two columns show the
                            // source and translated SQL side by side.
                            for (int iline = 0; iline < srcLines.Length; iline++)
                            {

                                var row = tbl.ListRows.AddEx(ctSQL + 1);
                                if (iline == 0)
                                {
                                    // The first line's row carries the file number and links to
                                    // the source and result files.
                                    row.Range[1] = ct.ToString();
                                    Tools.SetValAndUrl(ws, row.Range[3], srcLines[iline], null, fiMsgSql.FullName);

                                    string value = srcLinesResult[iline];
                                    // An empty or tab-only first result line is replaced with a
                                    // placeholder so the link cell has text.
                                    if (string.IsNullOrEmpty(value) || value == "\t")
                                    {
                                        value = "論理名表示のSQL";
                                    }
                                    Tools.SetValAndUrl(ws, row.Range[4], value, null, outputFile);
                                    // Folder and memo come only from a parsed query; a raw text
                                    // file without a FROM part leaves them blank.
                                    if (m.sQuery != null)
                                    {
                                        row.Range[2] = m.sQuery.fld;
                                        row.Range[5] = m.sQuery.memo;
                                    }
                                }
                                else
                                {
                                    int iNo = -1;
                                    // Match line numbers are 1-based, hence iline + 1. A matched
                                    // line gets "*" and passes 7 instead of -1 to SetValAndUrl.
                                    if (SQLQuerySrch.IsMatchedLNo(m.lstMatchedSQLPartCol, iline + 1) || SQLQuerySrch.IsMatchedLNo(m.lstMatchedSQLPartFrom, iline + 1))
                                    {
                                        iNo = 7;
                                        row.Range[1] = "*";
                                    }

                                    Tools.SetValAndUrl(ws, row.Range[3], srcLines[iline], null, null, null, iNo);
                                    // The result file may have fewer lines than the source, so
                                    // extra source rows leave the result cell empty.
                                    if (iline < srcLinesResult.Length)
                                    {
                                        Tools.SetValAndUrl(ws, row.Range[4], srcLinesResult[iline], null, null, null, iNo);
                                    }
                                }

                                ctSQL = ctSQL + 1;
                            }
                        }
                        else
                        {
                            // Sheetを1行1枚SQL
                            var row = tbl.ListRows.AddEx(ctSQL + 1);
                            // Summary row: file number, then both file names linked to their full
                            // paths.
                            row.Range[1] = ct.ToString();
                            Tools.SetValAndUrl(ws, row.Range[3], fiMsgSql.Name, null, fiMsgSql.FullName);
                            Tools.SetValAndUrl(ws, row.Range[4], fiMsgSqlResult.Name, null, outputFile);
                            if (m.sQuery != null)
                            {
                                row.Range[2] = m.sQuery.fld;
                                row.Range[5] = m.sQuery.memo;
                            }
                            ctSQL = ctSQL + 1;
                        }
                    }
                }

                // ctSQL counts rows, not files, so this shows only when nothing at all was
                // written.
                if (ctSQL == 0)
                {
                    MessageBox.Show(string.Format("MSG-101: {0}が見つかりません。", "該当SQL文"), ActionStatus, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                return;
            }
            catch (Exception ex)
            {
                Env.ExceptionProcess(ActionStatus, ex, null);
            }
            finally
            {
                // This runs on every path, including the early returns inside try.
                Env.FinallyProcess(this.ribbon);
            }

            return;
        }

        /// <summary>
        /// Lists the columns of user tables whose names match the ColumnSearch inputs into
        /// tblCInfo. It starts automatically when opened from the TableSearch sheet with a table
        /// name set.
        /// </summary>
        public void OnActionBtnSrchColInfoDB(Microsoft.Office.Core.IRibbonControl control)
        {
            string ActionStatus = "DB・カラム検索";
            Boolean blnAutoStartMode = false;
            try
            {
                Env.StartExcelProcess(ActionStatus);

                // Without table info JSON, the run stops before any sheet is touched.
                if (!Env.hasTableInfosJson) { return; }

                Excel.Worksheet ws;
                if (Tools.IsNamedSheet(Env.ActiveSheet, "ColumnSearch"))
                {
                    ws = Env.ActiveSheet;
                }
                else
                {
                    ws = Tools.GetFirstNamedSheet("ColumnSearch");
                    if (ws == null)
                    {
                        Env.ShowErr(string.Format("MSG-101: {0}が見つかりません。", "ColumnSearchシート"), null, ActionStatus);
                        return;
                    }
                    else
                    {
                        if (Tools.IsNamedSheet(Env.ActiveSheet, "TableSearch"))
                        {
                            // The table name is taken from column 2 of tblTInfo on the active
                            // TableSearch sheet.
                            string strActiveTblNm = Tools.GetTabCellText(Env.ActiveSheet, "tblTInfo", 2);
                            // テーブル物理名をColumnSearchシートにセットした場合のみ、自動的に開始
                            if (!string.IsNullOrEmpty(strActiveTblNm))
                            {
                                Tools.SetNameValue(ws, "srchTblNm", strActiveTblNm);
                                // The column filter is cleared so the automatic run lists every
                                // column of that table.
                                Tools.SetNameValue(ws, "srchColNm", string.Empty);
                                blnAutoStartMode = true;
                            }
                        }

                        ws.Select();

                        // Without an automatic start, opening the sheet only shows guidance, and
                        // the user clicks again.
                        if (!blnAutoStartMode)
                        {
                            Env.ShowInfo(String.Format("MSG-003:本機能の操作シートを開きました。操作シートの画面案内に従って操作情報を入力し、操作ボタンを再度クリックしてください。"), null, ActionStatus);
                            return;
                        }
                    }
                }

                Boolean srchType = (bool)ws.Names.Item("srchType").RefersToRange.Value;
                String strSrchTblNm = Tools.GetNameValue(ws, "srchTblNm");
                String strSrchColNm = Tools.GetNameValue(ws, "srchColNm");

                // This check runs on the raw cell values, before the trimming and upper-casing
                // below.
                if (string.IsNullOrEmpty(strSrchTblNm) && string.IsNullOrEmpty(strSrchColNm))
                {
                    Env.ShowErr(string.Format("MSG-102: {0}を設定してください。", "テーブル名又はカラム名"), ws.Names.Item("srchTblNm").RefersToRange, ActionStatus);
                    return;
                }

                strSrchTblNm = strSrchTblNm.Trim().ToUpper();
                strSrchColNm = strSrchColNm.Trim().ToUpper();

                // A false result from the DB setting check ends the run.
                if (!CheckDBSetting(ActionStatus)) { return; }

                Globals.ThisWorkbook.Application.StatusBar = "Searching ...";
                Globals.ThisWorkbook.Application.ScreenUpdating = false;

                Workspace w = Env.w;
                // Table info is loaded so each column row can look up its table's subProjID.
                w.oEntity.ReadTabInfosFromJSON(w);

                List<UserColumnInfo> LstUCi = w.GetUserCols(srchType, strSrchTblNm, strSrchColNm);
                Excel.ListObject tbl = Tools.GetListObject(ws, "tblCInfo");
                Tools.InitTab(tbl, 3);
                Int32 ct = 0;

                TableInfo tiPre = null;
                foreach (UserColumnInfo uci in LstUCi)
                {
                    // ct is both the insert position and the 1-based row number shown in column 1.
                    Excel.ListRow r = tbl.ListRows.AddEx(ct + 1);
                    r.Range[1] = ct + 1;
                    r.Range[2] = uci.tbl_nm;
                    r.Range[3] = uci.tbl_cmmt;
                    r.Range[4] = Tools.GetObjTypeFullName(uci.obj_typ);
                    // Column 5 is filled only for tables found in dictTableInfo; tiPre remembers
                    // the last table looked up.
                    if (tiPre != null && tiPre.tbl_nm == uci.tbl_nm || w.oEntity.dictTableInfo.ContainsKey(uci.tbl_nm))
                    {
                        tiPre = w.oEntity.dictTableInfo[uci.tbl_nm];
                        r.Range[5] = tiPre.subProjID;
                    }
                    r.Range[6] = uci.col_nm;
                    // The column comment is split into a comment part and a meta part for columns
                    // 7 and 8; an empty comment leaves both blank.
                    if (!String.IsNullOrEmpty(uci.col_cmmt))
                    {
                        TabColumnInfo ulm = TableComment.ParseColCmmt(uci.col_cmmt);
                        r.Range[7] = ulm.cmmt;
                        r.Range[8] = ulm.meta;
                    }
                    ct++;
                }

                // ct stays 0 only when GetUserCols returned no columns.
                if (ct == 0)
                {
                    MessageBox.Show(string.Format("MSG-101: {0}が見つかりません。", "該当するカラム"), ActionStatus, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

                return;
            }
            catch (Exception ex)
            {
                Env.ExceptionProcess(ActionStatus, ex, null);
            }
            finally
            {
                Env.FinallyProcess(this.ribbon);
            }

            return;
        }
    }
}
