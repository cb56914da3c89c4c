/*
 * Extracts SQL statements embedded as string literals in a SQL.java source file. Before each
 * statement, lines starting with "*" are scanned for an @memo block and other lines go to
 * SqlMcSQLID until it returns a SQL ID; the lines after it are unquoted and collected until one
 * ends with a quote and semicolon. Each statement is written as "<dir>_<id>.sql", parsed into a
 * cached SQLQuery, and, when WriteFile_SQLMC returns true, translated and written as
 * "<dir>_<id>_J.sql".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BELTETO.MelleLio.DB.ParseEngine;
using System.Collections.Generic;
using System.IO;

namespace BELTETO.MelleLio.DB.FileParse
{
    public class SQLMcFile
    {
        public Workspace w { get; set; }
        /// <summary>
        /// Passed unchanged to every translation call below.
        /// </summary>
        public string transTableAliasTyp = "3";

        public SQLMcFile(Workspace w)
        {
            this.w = w;
        }
        /// <summary>
        /// Turns the source escapes \t and \" into a tab and a double quote; no other escapes are
        /// handled.
        /// </summary>
        private string ReplaceEscape(string s)
        {
            s = s.Replace(@"\t", "\t");
            s = s.Replace(@"\""", "\"");
            return s;
        }

        public class ParseResult
        {
            public string sqlFileNm;
            public SQLParse.SQLQuery sQuery;
            public FileInfo fi;
            public List<SQLParse.SQLPartCol> lstMatchedSQLPartCol;
            public List<SQLParse.SQLPartFrom> lstMatchedSQLPartFrom;
        }

        public void Parse(string projID, FileInfo fi, ParseCommon.ParseType ptype)
        {
            List<SQLMcFile.ParseResult> lstPRes = new List<ParseResult>();

            Parse(projID, fi, ptype, lstPRes);

        }

        public void Parse(string projID, FileInfo fi, ParseCommon.ParseType ptype, List<SQLMcFile.ParseResult> lstParseResult)
        {
            string msg = string.Format("Parsing SQL.java File : [{0}]", fi.Directory.Name + @"\" + fi.Name);
            w.ShowStatus(msg);
            Log.WriteLine(string.Format("Parsing SQL.java File : [{0}]", fi.FullName), Log.MessageType_INFO);
            string sqlFuncNm = null;
            string sqlFileNm;
            List<string> lstSourceSQL = new List<string>();
            List<string> lstJSQL = new List<string>();
            ParseEngine.SqlMcSQLID sqlMcSQLIDParser = new ParseEngine.SqlMcSQLID(w);
            bool clearSQLParseInfo = true;

            SortedDictionary<string, SQLParse.SQLQuery> curSQLQuery;
            string memo = null;
            bool parseMemo = false;
            // With a project ID, the project's cached queries from the entity are used and
            // updated, and clearSQLParseInfo is false for both writes; without one, a new empty
            // dictionary means every statement is parsed afresh.
            if (!string.IsNullOrEmpty(projID))
            {
                curSQLQuery = w.oEntity.GetSQLParseInfoByProj(projID, true);
                clearSQLParseInfo = false;
            }
            else
            {
                curSQLQuery = new SortedDictionary<string, SQLParse.SQLQuery>();
            }
            string line;
            // The encoding is detected from a byte order mark, with UTF-8 as the default, instead
            // of coming from w.MCFileEncode.
            using (StreamReader sr = new StreamReader (fi.FullName , true))
            {
                while ((line = sr.ReadLine()) != null)
                {

                    if (string.IsNullOrEmpty(sqlFuncNm))
                    {
                        line = line.Trim();

                        // Memo text is the lines after "@memo", stripped of "*" and surrounding
                        // spaces and joined by single spaces, up to the "</PRE>" line, which
                        // itself is excluded.
                        if (line.StartsWith(@"*"))
                        {
                            line = line.TrimStart(@"*".ToCharArray()).TrimStart();
                            if (parseMemo)
                            {
                                if (line.StartsWith(@"</PRE>"))
                                {
                                    parseMemo = false;
                                }
                                if (parseMemo)
                                {
                                    if (string.IsNullOrEmpty(memo))
                                    {
                                        memo = line;
                                    }
                                    else
                                    {
                                        memo += " " + line;
                                    }
                                }

                            }
                            else if (line.StartsWith(@"@memo"))
                            {
                                parseMemo = true;
                            }

                        }
                        else
                        {

                            // Any other line before a SQL ID goes to the ID parser; a null or
                            // empty result keeps the scan in this header state.
                            sqlFuncNm = sqlMcSQLIDParser.Parse(line);
                        }
                    }
                    else
                    {
                        // Strips Java literal syntax: "SELECT * " + becomes SELECT * once the
                        // opening quote, trailing plus and closing quote are removed, and "FROM
                        // T\n" + becomes FROM T once the literal \n is dropped. A last line "WHERE
                        // A = 1"; keeps its closing quote, because the semicolon shields it from
                        // TrimEnd.
                        line = line.Trim().TrimStart(@"""".ToCharArray()).TrimEnd(@"+".ToCharArray()).TrimEnd().TrimEnd(@"""".ToCharArray());
                        if (line.EndsWith(@"\n"))
                        {
                            line = line.Substring(0, line.Length - 2).TrimEnd();
                        }
                        line = ReplaceEscape(line);
                        // The closing quote and semicolon end the statement; those two characters
                        // are cut before the line is added.
                        if (line.EndsWith(@""";"))
                        {
                            lstSourceSQL.Add(line.Substring(0, line.Length - 2).TrimEnd());
                            bool writeFl = true;
                            // The directory name is prefixed unless the ID already carries it:
                            // directory "ORD" with ID "GetList" gives "ORD_GetList", while
                            // "ORD_GetList" stays as it is.
                            if (sqlFuncNm.StartsWith(fi.Directory.Name + @"_"))
                                sqlFileNm = sqlFuncNm;
                            else
                                sqlFileNm = fi.Directory.Name + @"_" + sqlFuncNm;

                            ParseResult pResult = new ParseResult();
                            pResult.sqlFileNm = sqlFileNm;

                            lstParseResult.Add(pResult);

                            writeFl = w.WriteFile_SQLMC(sqlFileNm + ".sql", lstSourceSQL, true, clearSQLParseInfo);

                            SQLParse.SQLQueryParse sQParse = null;
                            // The statement is parsed again when it is not cached or when the
                            // write returned true; otherwise the cached SQLQuery is reused and
                            // sQParse stays null.
                            if ((!curSQLQuery.ContainsKey(sqlFileNm)) | writeFl)
                            {
                                if (curSQLQuery.ContainsKey(sqlFileNm))
                                {
                                    curSQLQuery.Remove(sqlFileNm);
                                }
                                sQParse = new SQLParse.SQLQueryParse(w, lstSourceSQL.ToArray(), true, null, fi.Directory.Name, memo);
                                curSQLQuery.Add(sqlFileNm, sQParse.oSQLQuery);
                            }
                            pResult.sQuery = curSQLQuery[sqlFileNm];

                            if (writeFl)
                            {
                                // With a FROM part, the parsed query is translated as a whole.
                                // Otherwise each source line is translated in two passes sharing
                                // the same table and alias lists: the first pass's results are
                                // discarded, and the second pass's results form the _J file.
                                if (sQParse != null && SQLParse.SQLQuery.HasFromPart(sQParse.oSQLQuery, true))
                                {
                                    sQParse.oSQLQuery.SetTableInfo(w.oEntity);
                                    lstJSQL.Add(w.TranslateToJ_Strict(sQParse.oSQLQuery, sQParse.lstEle, transTableAliasTyp, false));
                                }
                                else
                                {
                                    List<TableInfo> lstTInfo = new List<TableInfo>();
                                    List<TabAliasInfo> lstTAInfo = new List<TabAliasInfo>();
                                    foreach (string s in lstSourceSQL)
                                    {
                                        w.Translate(lstTInfo, lstTAInfo, s, true, true, false, transTableAliasTyp);
                                    }
                                    foreach (string s in lstSourceSQL)
                                    {
                                        lstJSQL.Add(w.Translate(lstTInfo, lstTAInfo, s, true, true, true, transTableAliasTyp));
                                    }
                                }
                                w.WriteFile_SQLMC(sqlFileNm + "_J.sql", lstJSQL, false, clearSQLParseInfo);
                            }

                            // State is reset so that the next statement starts from the header
                            // scan again; lines after the last closing quote and semicolon are
                            // never written.
                            lstSourceSQL.Clear();
                            lstJSQL.Clear();
                            sqlFuncNm = null;
                            memo = null;
                            parseMemo = false;
                        }
                        else
                        {
                            lstSourceSQL.Add(line);
                        }
                    }
                }
            }
        }


    }
}
