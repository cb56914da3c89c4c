/*
 * Splits a Java query source file into one SQL file per SQL ID. It tokenizes the whole file and
 * walks its code lines; when QueryMcSQLID recognises an ID, it takes the following block. That
 * block is written as "<dir>_<id>.sql", parsed into an SQLQuery, and translated into
 * "<dir>_<id>_J.sql". With a project ID, unchanged files are skipped by MD5 and results go into
 * the project's shared parse dictionary; without one, a local dictionary is used. ParseQuery
 * collects table aliases and hands each createQueryPlan()/subQuery() span to QueryStructureParse,
 * which fills the query's select and from parts.
 */
using System;
using System.Collections.Generic;
using BELTETO.MelleLio.DB.ParseEngine;
using BELTETO.MelleLio.DB.SQLParse;
using SQL_PARSER = BELTETO.MelleLio.DB.SQLParse.Phase;
using static BELTETO.MelleLio.DB.SQLParse.Phase;
using System.IO;

namespace BELTETO.MelleLio.DB.FileParse
{
    public class QueryMcFile
    {
        /// <summary>
        /// Alias mode passed to TranslateToJ_Strict when producing the _J.sql output.
        /// </summary>
        public string transTableAliasTyp = "3";
        public QueryMcFile(Workspace w)
        {
            this.w = w;
        }

        public Workspace w
        {
            get;
            set;
        }

        /// <summary>
        /// Prefixes the SQL ID with the folder name unless it already starts with
        /// "&lt;folder&gt;_". In folder "ord", ID "find" becomes "ord_find", while "ord_find" stays
        /// as it is.
        /// </summary>
        private string GetOutputFileName(string sqlid, FileInfo fi)
        {
            string oFileNm;
            //↑は、ディレクトリとSQLIDとしたい。ファイル名かぶりを避けるため
            if (sqlid.StartsWith(fi.Directory.Name + "_"))
            {
                oFileNm = sqlid;
            }
            else
            {
                oFileNm = fi.Directory.Name + "_" + sqlid;
            }
            return oFileNm;
        }
        /// <summary>
        /// Convenience overload whose per-ID results are discarded.
        /// </summary>
        public void Parse(string projID, FileInfo fi,  ParseCommon.ParseType ptype)
        {
            List<SQLMcFile.ParseResult> lstir = new List<SQLMcFile.ParseResult>();
            Parse(projID, fi, ptype, lstir);
        }

        public void Parse(string projID, FileInfo fi, ParseCommon.ParseType ptype, List<SQLMcFile.ParseResult> lstParseResult)
        {
            string msg = string.Format("Parsing Query.java File : [{0}]", fi.Directory.Name + "\\" + fi.Name);
            w.ShowStatus(msg);
            Log.WriteLine(string.Format("Parsing Query.java File : [{0}]", fi.FullName), Log.MessageType_INFO);

            QueryMcSQLID qmSQLId = new QueryMcSQLID(w);

            string sqlId = null;
            string outFileName;
            List<string> lstJOut = new List<string>();
            bool bSetParseInfoToEntity = true;
            SortedDictionary<string, SQLQuery> dictSQLParsed;
            SQLFInfo oSQLFInfo = null;
            string curFileMd5 = null;

            #region ファイル内容取得
            //出力対象SQLのみ出力
            if (!String.IsNullOrEmpty(projID)) //新規APにおいて
            {
                // The MD5 cache is keyed by the folder name, not the file name, so files in the
                // same folder share one entry.
                string sDir = fi.Directory.Name;
                curFileMd5 = Tools.calcMd5(fi);
                if (w.oEntity.dicSQLFileInfo.ContainsKey(sDir))
                {
                    oSQLFInfo = w.oEntity.dicSQLFileInfo[sDir];
                    // A file is re-parsed when another parse version has changed or its MD5
                    // differs; otherwise the method returns before writing anything.
                    if (w.oParseVer.hasOtherParseVerChanged() || (curFileMd5 != oSQLFInfo.QueryMd5))
                    {

                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    oSQLFInfo = new SQLFInfo();
                    oSQLFInfo.QueryileNm = fi.Name;
                    w.oEntity.dicSQLFileInfo.Add(sDir, oSQLFInfo);
                }
                dictSQLParsed = w.oEntity.GetSQLParseInfoByProj(projID, true);
                // In project mode, bSetParseInfoToEntity is false, and WriteFile_SQLMC's return
                // value then decides below whether the query is re-parsed.
                bSetParseInfoToEntity = false;
            }
            else
            {
                //初期化
                dictSQLParsed = new SortedDictionary<string, SQLQuery>();
            }
            #endregion

            List<Element> lstEleTmp = new List<Element>();
            string line;
            int iLine = 0;
            LangConfig langCfg = LangConfig.CreateQueryMcLangCfg();
            SQL_PARSER oSqlParser = new SQL_PARSER();
            // Opened without an explicit encoding, so StreamReader's UTF-8 default with BOM
            // detection applies.
            using (System.IO.StreamReader dr = new System.IO.StreamReader(fi.FullName))
            {
                while ((line = dr.ReadLine()) != null)
                {
                    iLine = iLine + 1;
                    List<Element> lstEle = oSqlParser.Parse(line, true, langCfg);
                    Phase.setLineNo(lstEle, iLine);
                    lstEleTmp.AddRange(lstEle);
                }
            }
            // Levels are computed once over the whole token list, so brackets and blocks spanning
            // several lines are levelled consistently.
            Phase.setBracketLevel(lstEleTmp);
            Phase.setBlockLevel(lstEleTmp, langCfg);
            Phase.setReservedMethodName(lstEleTmp, langCfg);
            int s0 = 0;
            int s1 = 0;
            LangConfig oLangCfgForSplit = LangConfig.CreateQueryMcLangCfg();
            // s0 is the current element index and s1 receives how many elements a call consumed;
            // adding s1 after GetBlockRange skips the block, so it is not scanned again for SQL
            // IDs.
            while (true)
            {
                CodeLine cl = Phase.GetNextCodeLine(lstEleTmp, s0, ref s1, oLangCfgForSplit);//結構ここかかりそう
                s0 = s0 + s1;
                if (cl == null)
                {
                    break;
                }

                line = cl.getCode();
                sqlId = qmSQLId.Parse(line);
                if (!string.IsNullOrEmpty(sqlId))
                {
                    List<Element> lstEle = Phase.GetBlockRange(lstEleTmp, s0, ref s1);
                    s0 = s0 + s1;

                    //出力SQLの基のコードと結合
                    List<Element> lstEleOut = new List<Element>();
                    // The output starts with the elements of the line that declared the SQL ID,
                    // followed by its block; line numbers are then renumbered from the start.
                    lstEleOut.AddRange(cl.lstEleOrg);
                    lstEleOut.AddRange(lstEle);
                    Phase.reSetLineNo(lstEleOut);

                    bool bSetParseInfo = true;
                    outFileName = GetOutputFileName(sqlId, fi);

                    SQLMcFile.ParseResult pr = new SQLMcFile.ParseResult();
                    pr.sqlFileNm = outFileName;
                    lstParseResult.Add(pr);

                    string drmp = "// " + sqlId;
                    // The first line of the output is "// <sqlId>". Outside project mode, the
                    // return value is ignored and the query is always treated as needing parsing.
                    bSetParseInfo = w.WriteFile_SQLMC(outFileName + ".sql", drmp + Phase.ToString(lstEleOut, true), true, bSetParseInfoToEntity);
                    if (bSetParseInfoToEntity)
                    {
                        bSetParseInfo = true;
                    }

                    SQLQuery oSQLQuery = new SQLQuery();
                    // The query is parsed when no entry exists or bSetParseInfo is set. The old
                    // entry is removed first because SortedDictionary.Add throws on a duplicate
                    // key. pr.sQuery stays null when parsing is skipped.
                    if (!(dictSQLParsed.ContainsKey(outFileName)) | bSetParseInfo)
                    {
                        if (dictSQLParsed.ContainsKey(outFileName))
                        {
                            dictSQLParsed.Remove(outFileName);
                        }
                        ParseQuery(lstEle, oSQLQuery, oLangCfgForSplit);
                        dictSQLParsed.Add(outFileName, oSQLQuery);
                        pr.sQuery = oSQLQuery;
                    }
                    if (bSetParseInfo)
                    {
                        // bSetParseInfo being true means the branch above ran, so oSQLQuery here
                        // is always the freshly parsed query.
                        oSQLQuery.SetTableInfo(w.oEntity);
                        lstJOut.Add(w.TranslateToJ_Strict(oSQLQuery, lstEleOut, transTableAliasTyp, true));
                        w.WriteFile_SQLMC(outFileName + "_J.sql", lstJOut, false, bSetParseInfoToEntity);
                        // The buffer is cleared after every write, so each _J.sql file holds
                        // exactly one translation.
                        lstJOut.Clear();
                    }
                }
            }
            if (oSQLFInfo != null)
            {
                // The MD5 is stored only after the whole file has been processed, so a run that
                // stops midway re-parses the file next time.
                oSQLFInfo.QueryMd5 = curFileMd5;
            }
        }

        /// <summary>
        /// Walks the block's code lines. Lines that QueryMcTable recognises add a table alias. A
        /// Method line containing createQueryPlan() or subQuery() at an index above 0 sends the
        /// elements from that line's start (s00) to just before s0 to QueryStructureParse; a match
        /// at index 0 counts as absent.
        /// </summary>
        private void ParseQuery(List<Element> lstEle, SQLQuery oSQLQuery, LangConfig langCfg)
        {
            int s0 = 0;
            int s1 = 0;
            int s00 = 0;
            CodeLine cl;
            string line;

            ParseEngine.QueryMcTable qmTable = new ParseEngine.QueryMcTable(w);
            List<TabAliasInfo> lstTabAl = new List<TabAliasInfo>();
            while (true)
            {
                s00 = s0;
                cl = Phase.GetNextCodeLine(lstEle, s0, ref s1, langCfg);
                s0 = s0 + s1;
                if (cl == null)
                {
                    break;
                }

                line = cl.getCode();
                TabAliasInfo tai = qmTable.Parse(line);
                if (tai != null) {
                    lstTabAl.Add(tai);
                }
                else if (cl.codeLineType == CodeLineType.Method) {
                    if (line.IndexOf("createQueryPlan()", StringComparison.OrdinalIgnoreCase) <= 0) {
                        if (line.IndexOf("subQuery()", StringComparison.OrdinalIgnoreCase) <= 0) {
                            continue;
                        }
                    }
                    // The alias list is assigned by reference, so aliases found on later lines
                    // also become visible to this query.
                    oSQLQuery.reflstTabAlias = lstTabAl;
                    QueryStructureParse(lstEle, oSQLQuery, s00, s0 - 1);
                }

            }
            return;
        }
        /// <summary>
        /// Scans elements fIdx through tIdx inclusive, with idx pre-incremented from fIdx-1. A
        /// "select" or "selectDistinct" word opens a Select part, and a "from" or "view" word opens
        /// a From part; each part is recorded at the keyword's bracket level, and the scan then
        /// jumps to the next opening bracket. Tokens are collected into lstWK until a separator
        /// closes an entry.
        /// </summary>
        public static void QueryStructureParse(List<Phase.Element> lstEle, SQLQuery oSQLQuery, int fIdx, int tIdx)
        {
            int idx = fIdx - 1;
            bool flg_Continue = false;

            //現在解析中のPart及び要素
            SQLPart oSQLPart = null;
            List<Phase.Element> lstWK = new List<Phase.Element>();
            SQLPart oSQLPart_from = null;//fromはあとから追加したいため
            Element ele0 = null;
            while (idx + 1 <= tIdx)
            {
                idx = idx + 1;
                flg_Continue = false;

                Element ele = lstEle[idx];
                if (ele0 == null) {
                    ele0 = ele;
                }
                if (ele.tType == TokenType.Word)
                {
                    if (flg_Continue == false)
                    {
                        if (string.Equals(ele.raw, "select", StringComparison.OrdinalIgnoreCase) || 
                            string.Equals(ele.raw, "selectdistinct", StringComparison.OrdinalIgnoreCase))
                        {
                            oSQLPart = new SQLPart();
                            oSQLPart.pTyp = PartType.Select;
                            oSQLPart.bLvl = ele.bracketLevel;
                            oSQLPart.colL = new List<SQLPartCol>();
                            oSQLPart.ftrL = new List<string>();
                            if (string.Equals(ele.raw, "selectdistinct", StringComparison.OrdinalIgnoreCase))
                            {
                                // selectDistinct is recorded as the "distinct" filter on the part
                                // rather than as a separate token.
                                oSQLPart.ftrL.Add("distinct");
                            }
                            SQLPart.lstPartAdd(oSQLQuery.partL, oSQLPart);
                            idx = Phase.GetNextBracketStartPosition(lstEle, idx);
                            continue;
                        }
                    }
                    if (flg_Continue == false)
                    {
                        if (string.Equals(ele.raw, "from", StringComparison.OrdinalIgnoreCase) || string.Equals(ele.raw, "view", StringComparison.OrdinalIgnoreCase))
                        {
                            oSQLPart = new SQLPart();
                            oSQLPart_from = oSQLPart; //fromはあとから追加したいため
                            oSQLPart.pTyp = PartType.From;
                            oSQLPart.bLvl = ele.bracketLevel;
                            oSQLPart.fromL = new List<SQLPartFrom>();
                            oSQLPart.ftrL = new List<string>();
                            SQLPart.lstPartAdd(oSQLQuery.partL, oSQLPart);
                            idx = Phase.GetNextBracketStartPosition(lstEle, idx);
                            lstWK = new List<Phase.Element>();
                            continue;
                        }
                    }
                }


                if (oSQLPart != null)
                {
                    if (oSQLPart.pTyp == PartType.Select)
                    {
                        //空白以外の区切り文字
                        if (ele.raw == "," || ele.raw == ")")
                        {
                            //対象ブロック内なら
                            if (ele.bracketLevel == oSQLPart.bLvl + 1)
                            {
                                SQLPartCol oSQLPCol = SQLPartCol.CreateSQLPartColForQuery(lstWK);
                                if (oSQLPCol != null)
                                {
                                    oSQLPart.colL.Add(oSQLPCol);
                                }
                                lstWK = new List<Phase.Element>();
                                continue;
                            }
                        }
                        // Leading Empty tokens are dropped, but once collection has started every
                        // token is kept.
                        if (ele.tType != TokenType.Empty || lstWK.Count > 0)
                        {
                            lstWK.Add(ele);
                        }
                    }
                    else if (oSQLPart.pTyp == PartType.From)
                    {
                        // Because && binds tighter than ||, an entry is closed either by a join
                        // keyword or by a ")" one level below the From part.
                        if ((ele.tType == TokenType.Word && IsJoinKeyWorkForQuery(ele.raw)) || ele.raw == ")" && ele.bracketLevel == oSQLPart.bLvl + 1)
                        {
                            SQLPartFrom oSQLPFrom = SQLPartFrom.CreateSQLPartFromForQuery(oSQLQuery.reflstTabAlias, lstWK);
                            if (oSQLPFrom != null)
                            {
                                oSQLPart.fromL.Add(oSQLPFrom);
                            }
                            lstWK = new List<Phase.Element>();
                            continue;
                        }
                        if (ele.tType != TokenType.Empty || lstWK.Count > 0)
                        {
                            lstWK.Add(ele);
                        }
                    }
                }
            }

            // Only the last From part is kept; it is linked back to the elements starting at the
            // first one scanned.
            if (oSQLPart_from != null && ele0 != null)
            {
                //from partを再設定
                Phase.SetRefFromPartForEle(lstEle, oSQLPart_from, ele0, null);
                oSQLPart_from = null;
                ele0 = null;
            }

            return;
        }

        /// <summary>
        /// Accepts the five join method names, ignoring case.
        /// </summary>
        protected static bool IsJoinKeyWorkForQuery(string str)
        {
            return string.Equals(str, "innerJoin", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(str, "rightOuterJoin", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(str, "leftOuterJoin", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(str, "fullOuterJoin", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(str, "crossOuterJoin", StringComparison.OrdinalIgnoreCase);

        }

    }

}
