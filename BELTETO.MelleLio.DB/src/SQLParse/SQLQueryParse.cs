/*
 * Tokenizes SQL text line by line and, when asked, builds an SQLQuery tree from the tokens. The
 * constructor joins the tokens of all lines with their line numbers, assigns bracket levels, runs
 * StructureParse and may save the tree as JSON. StructureParse makes one pass with a cursor:
 * select, from, where and with open parts, the tokens in between collect in lstPartEle, and a
 * comma, join word or next keyword turns them into an SQLPartCol or SQLPartFrom. A select deeper
 * than the query's own bracket level is cut out, parsed recursively into subQL and replaced by a
 * "(n)" token that SQLQuery.SetTableInfo later resolves.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using BELTETO.MelleLio.DB;
using BELTETO.MelleLio.DB.SQLParse;

namespace BELTETO.MelleLio.DB.SQLParse
{
    public class SQLQueryParse
    {
        public string[] lines;
        public bool parseSQLStructureFlg;
        /// <summary>
        /// All tokens of all lines in order, each stamped with its line number.
        /// </summary>
        public List<Phase.Element> lstEle = new List<Phase.Element>();
        public SQLQuery oSQLQuery;
        public SQLQueryParse(Workspace w, string[] lines, bool parseSQLStructureFlg, string saveFileNm, string folderNm, string memo)
        {
            this.lines = lines;
            this.parseSQLStructureFlg = parseSQLStructureFlg;

            Phase phase = new Phase();
            oSQLQuery = new SQLQuery();
            oSQLQuery.fld = folderNm;
            oSQLQuery.memo = memo;
            oSQLQuery.fL = 0;

            // lno is raised before each line is parsed, so the first line is 1; these numbers feed
            // fLn, l and fL.
            int lno = 0;
            LangConfig lcfg = LangConfig.SQLLangCfg;
            foreach (string line in lines)
            {
                lno++;
                
                List<Phase.Element> lstSubEle = phase.Parse(line, parseSQLStructureFlg, lcfg);
                Phase.setLineNo(lstSubEle, lno);
                lstEle.AddRange(lstSubEle);


            }

            // Without the flag only the tokens are kept, and oSQLQuery stays an empty query with
            // only its folder, memo and fL set.
            if (parseSQLStructureFlg)
            {
                Phase.setBracketLevel(lstEle);
                StructureParse(lstEle, oSQLQuery, 0);

                // The JSON is written to the work folder, which is created if missing, as
                // saveFileNm plus ".json", with null values left out.
                if (!string.IsNullOrEmpty(saveFileNm))
                {
                    DirectoryInfo dirInf = w.GetWorkFolderInfo_MC7SRC_SQL_TEMP();
                    if (!dirInf.Exists)
                    {
                        dirInf.Create();
                    }

                    Tools.SaveJson
                        (Path.Combine(dirInf.FullName, saveFileNm + ".json"), oSQLQuery, NullValueHandling.Ignore);
                }
            }
        }

        /// <summary>
        /// Counts the tokens after start up to and including the next "$$$", or up to the end if
        /// none follows. For "$$$", "a", "b", "$$$" from 0 it returns 3, so the caller lands on the
        /// closing marker and resumes after it, and text between markers is never parsed.
        /// </summary>
        private static int GetNext_3Dollar(int start, List<Phase.Element> lstEle)
        {
            int size = 0;
            for (int i = start + 1; i < lstEle.Count; i++)
            {
                Phase.Element ele = lstEle[i];
                size++;
                if (string.Equals(ele.raw, "$$$", StringComparison.OrdinalIgnoreCase))
                {
                    break;
                }
            }
            return size;
        }

        public static void StructureParse(List<Phase.Element> lstEle, SQLQuery oSQLQuery, int baseBracketLevel)
        {
            // Needs a non-empty list, since it reads the first token before anything else.
            oSQLQuery.fL = lstEle[0].lno;

            // curSQLPart is the part now collecting tokens, and lstPartEle holds its pending item.
            // fromSQLPart and fromEle_start mark a From part whose scope runs from fromEle_start
            // to the next select, a same-level union or the end. At that point the part and the
            // range are handed to SetRefFromPartForEle.
            SQLPart curSQLPart = null;
            int curNo = -1;
            // Set when a clause keyword arrives while an item is pending: the item is flushed, and
            // the cursor steps back so the keyword is read again with an empty list.
            bool bNextLooping = false;
            List<Phase.Element> lstPartEle = new List<Phase.Element>();
            SQLQuery oPartSQLQuery = null;
            SQLPart fromSQLPart = null;
            Phase.Element fromEle_start = null;

            // Skips leading comments, blanks and brackets: for "(", "select" curNo becomes 0, the
            // first read is select, and its level replaces the baseBracketLevel passed in.
            curNo += SQLPartFrom.GetBeginBrackLevel(lstEle);
            baseBracketLevel = lstEle[curNo + 1].bracketLevel;

            while (curNo + 1 < lstEle.Count)
            {
                curNo += 1;

                bNextLooping = false;

                Phase.Element curEle = lstEle[curNo];

                // The first token read after a reset starts the next From scope range.
                if (fromEle_start == null)
                {
                    fromEle_start = curEle;
                }
                if (string.Equals(curEle.raw, "$$$", StringComparison.OrdinalIgnoreCase))
                {
                    curNo += GetNext_3Dollar(curNo, lstEle);
                    continue;
                }

                if (curEle.tType == TokenType.Word)
                {
                    // with opens a With part that is not added to partL; it only collects the CTE
                    // name words for the subquery that follows.
                    if (bNextLooping == false && string.Equals(curEle.raw, "with", StringComparison.OrdinalIgnoreCase))
                    {
                        lstPartEle = new List<Phase.Element>();
                        curSQLPart = new SQLPart();
                        curSQLPart.pTyp = PartType.With;
                        curSQLPart.bLvl = curEle.bracketLevel;

                        continue;
                    }
                    if (bNextLooping == false && string.Equals(curEle.raw, "select", StringComparison.OrdinalIgnoreCase))
                    {
                        // A select deeper than this query's level is a subquery: GetBracketRange
                        // returns its tokens and moves curNo, and the recursive call parses them
                        // with their own level.
                        if (curEle.bracketLevel > baseBracketLevel)
                        {
                            int removeCount;
                            List<Phase.Element> lstSubEle = Phase.GetBracketRange(lstEle, ref curNo, out removeCount);
                            oPartSQLQuery = new SQLQuery();
                            StructureParse(lstSubEle, oPartSQLQuery, curEle.bracketLevel);

                            if (oSQLQuery.subQL == null)
                            {
                                oSQLQuery.subQL = new List<SQLQuery>();
                            }
                            oSQLQuery.subQL.Add(oPartSQLQuery);

                            {
                                if (curSQLPart != null)
                                {
                                    // Under WITH the last collected word names the subquery, so
                                    // "with X as (select ...)" gives subQNm X.
                                    if (curSQLPart.pTyp == PartType.With)
                                    {
                                        oPartSQLQuery.subQNm = lstPartEle[lstPartEle.Count - 1].raw;
                                        lstPartEle.Clear();
                                        continue;
                                    }


                                    // Otherwise the last removeCount pending tokens are dropped,
                                    // and a Word-typed token such as "(0)" takes their place with
                                    // the new subquery's index in subQL; CreateSQLPartFrom later
                                    // keeps it as the entry's name.
                                    if (removeCount > 0 && lstPartEle.Count >= removeCount)
                                    {
                                        lstPartEle.RemoveRange(lstPartEle.Count - removeCount, removeCount);
                                    }

                                    Phase.Element ele = new Phase.Element();
                                    ele.tType = TokenType.Word;
                                    if (oSQLQuery.subQL != null)
                                    {
                                        ele.raw = "(" + (oSQLQuery.subQL.Count - 1).ToString() + ")";
                                    }
                                    lstPartEle.Add(ele);
                                }
                                continue;
                            }
                        }
                        else
                        {
                            // A select at this query's own level, as after a union, closes the
                            // open From scope at this token.
                            if (fromSQLPart != null)
                            {
                                Phase.SetRefFromPartForEle(lstEle, fromSQLPart, fromEle_start, curEle);
                                fromSQLPart = null;
                            }
                            fromEle_start = null;
                            // Pending tokens are flushed first, and select is read again.
                            if (lstPartEle.Count > 0)
                            {
                                bNextLooping = true;
                            }
                            else
                            {
                                curSQLPart = new SQLPart();
                                curSQLPart.pTyp = PartType.Select;
                                curSQLPart.bLvl = curEle.bracketLevel;
                                curSQLPart.colL = new List<SQLPartCol>();
                                curSQLPart.ftrL = new List<string>();
                                SQLPart.lstPartAdd(oSQLQuery.partL, curSQLPart);
                                continue;
                            }
                        }
                    }
                    if (bNextLooping == false && string.Equals(curEle.raw, "from", StringComparison.OrdinalIgnoreCase))
                    {
                        // from flushes a pending select item itself instead of stepping back, then
                        // opens the From part and records it as the owner of the new scope.
                        if (curSQLPart != null && curSQLPart.pTyp == PartType.Select && lstPartEle.Count > 0)
                        {
                            SQLPartCol oPartCol = SQLPartCol.CreateSQLPartCol(lstPartEle);
                            if (oPartCol != null)
                            {
                                curSQLPart.colL.Add(oPartCol);
                            }
                            lstPartEle = new List<Phase.Element>();
                        }

                        curSQLPart = new SQLPart();
                        fromSQLPart = curSQLPart;
                        curSQLPart.pTyp = PartType.From;
                        curSQLPart.bLvl = curEle.bracketLevel;
                        curSQLPart.fromL = new List<SQLPartFrom>();
                        curSQLPart.ftrL = new List<string>();
                        SQLPart.lstPartAdd(oSQLQuery.partL, curSQLPart);
                        continue;
                    }
                    if (bNextLooping == false && string.Equals(curEle.raw, "where", StringComparison.OrdinalIgnoreCase))
                    {
                        if (lstPartEle.Count > 0)
                        {
                            bNextLooping = true;
                        }
                        else
                        {
                            curSQLPart = new SQLPart();
                            curSQLPart.pTyp = PartType.Where;
                            curSQLPart.bLvl = curEle.bracketLevel;
                            SQLPart.lstPartAdd(oSQLQuery.partL, curSQLPart);
                            continue;
                        }
                    }

                    if (bNextLooping == false && string.Equals(curEle.raw, "union", StringComparison.OrdinalIgnoreCase))
                    {
                        int unionNo = curNo;
                        // For union all, "all" is skipped by reading two tokens ahead, which is
                        // the word after one blank.
                        if (string.Equals(lstEle[curNo + 2].raw, "all", StringComparison.OrdinalIgnoreCase))
                        {
                            curNo += 2;
                        }
                        // A From part at the union's level ends its scope here; a deeper one stays
                        // open.
                        if (fromSQLPart != null && fromSQLPart.bLvl == curEle.bracketLevel)
                        {
                            Phase.SetRefFromPartForEle(lstEle, fromSQLPart, fromEle_start, curEle);
                            fromSQLPart = null;
                            fromEle_start = null;
                        }
                        // Pending tokens with no open From scope: the cursor is set back to the
                        // union, undoing any jump over "all", and the token is read again.
                        if (lstPartEle.Count > 0 && fromSQLPart == null)
                        {
                            bNextLooping = true;
                            curNo = unionNo;
                        }
                        else
                        {
                            if (curSQLPart != null)
                            {
                                // A union inside a deeper bracket than the current part leaves
                                // that part collecting. At the same or a shallower level the part
                                // ends, and tokens are ignored until the next keyword opens a
                                // part.
                                if (curSQLPart.bLvl < curEle.bracketLevel)
                                {
                                    continue;
                                }
                                else
                                {
                                    curSQLPart = null;
                                }
                            }
                        }
                    }

                    // group and order end the current part, so GROUP BY and ORDER BY tokens are
                    // not collected; a pending item is flushed first.
                    if (bNextLooping == false && string.Equals(curEle.raw, "group", StringComparison.OrdinalIgnoreCase))
                    {
                        if (lstPartEle.Count > 0)
                        {
                            bNextLooping = true;
                        }
                        else
                        {
                            curSQLPart = null;
                        }
                    }

                    if (bNextLooping == false && string.Equals(curEle.raw, "order", StringComparison.OrdinalIgnoreCase))
                    {
                        if (lstPartEle.Count > 0)
                        {
                            bNextLooping = true;
                        }
                        else
                        {
                            curSQLPart = null;
                        }
                    }

                }

                // While a With part is open, words at its level other than "as" are kept as name
                // candidates for the coming subquery.
                if (bNextLooping == false
                    && curSQLPart != null && curSQLPart.pTyp == PartType.With)
                {
                    if (curEle.tType == TokenType.Word && curEle.bracketLevel == curSQLPart.bLvl)
                    {
                        if (!string.Equals(curEle.raw, "as", StringComparison.OrdinalIgnoreCase))
                        {
                            lstPartEle.Add(curEle);
                        }
                    }
                }

                if (curSQLPart != null && curSQLPart.pTyp == PartType.Select && bNextLooping == false)
                {
                    // distinct is recorded as a filter word, not as part of an item.
                    if (curEle.tType == TokenType.Word && string.Equals(curEle.raw, "distinct", StringComparison.OrdinalIgnoreCase))
                    {
                        curSQLPart.ftrL.Add(curEle.raw);
                        continue;
                    }

                    // Only a comma at the part's own level ends an item, so "NVL(A, 0), B" splits
                    // into two items, not three. Leading blanks are not collected.
                    if (curEle.raw == "," && curEle.bracketLevel == curSQLPart.bLvl)
                    {
                        SQLPartCol oPartCol = SQLPartCol.CreateSQLPartCol(lstPartEle);
                        if (oPartCol != null)
                        {
                            curSQLPart.colL.Add(oPartCol);
                        }
                        lstPartEle = new List<Phase.Element>();
                    }
                    else if (curEle.tType != TokenType.Empty || lstPartEle.Count > 0)
                    {
                        lstPartEle.Add(curEle);
                    }
                }
                else if (curSQLPart != null && curSQLPart.pTyp == PartType.From)
                {
                    if (bNextLooping == false)
                    {
                        // A comma at the part's level ends one table item, and the next one starts
                        // empty.
                        if (curEle.raw == "," && curEle.bracketLevel == curSQLPart.bLvl)
                        {
                            SQLPartFrom oPartFrom = SQLPartFrom.CreateSQLPartFrom(lstPartEle);
                            if (oPartFrom != null)
                            {
                                curSQLPart.fromL.Add(oPartFrom);
                            }
                            lstPartEle = new List<Phase.Element>();
                            continue;
                        }

                        // A join word at the part's level ends the current table item, and
                        // GetJoinDef skips the blanks and join or outer words after it. The ON
                        // condition tokens that follow are collected, but CreateSQLPartFrom drops
                        // them.
                        if (curEle.tType == TokenType.Word && curEle.bracketLevel == curSQLPart.bLvl)
                        {
                            if (SQLPartFrom.IsJoinKeyWork(curEle.raw))
                            {
                                SQLPartFrom oPartFrom = SQLPartFrom.CreateSQLPartFrom(lstPartEle);
                                if (oPartFrom != null)
                                {
                                    curSQLPart.fromL.Add(oPartFrom);
                                }
                                lstPartEle = new List<Phase.Element>();

                                curNo += SQLPartFrom.GetJoinDef(curNo, lstEle);
                                continue;
                            }
                        }

                        // Blanks before a table item's first token are not collected.
                        if (curEle.tType == TokenType.Empty && lstPartEle.Count <= 0)
                        {
                            continue;
                        }

                        lstPartEle.Add(curEle);

                        continue;
                    }
                    else
                    {
                        // When a keyword is read again, the pending table item is flushed here,
                        // and the step back below resets the list.
                        if (lstPartEle.Count > 0)
                        {
                            SQLPartFrom oPartFrom = SQLPartFrom.CreateSQLPartFrom(lstPartEle);
                            if (oPartFrom != null)
                            {
                                curSQLPart.fromL.Add(oPartFrom);
                            }
                        }
                    }
                }
                // Flushes a pending select item, then steps back one token so the keyword is
                // handled again with an empty list. For "select a where", where first flushes a,
                // and on the second read it opens a Where part.
                if (bNextLooping == true)
                {
                    if (curSQLPart != null && curSQLPart.pTyp == PartType.Select && lstPartEle.Count > 0)
                    {
                        SQLPartCol oPartCol = SQLPartCol.CreateSQLPartCol(lstPartEle);
                        if (oPartCol != null)
                        {
                            curSQLPart.colL.Add(oPartCol);
                        }
                    }
                    curNo--;
                    lstPartEle = new List<Phase.Element>();
                }
            }

            // The last item has no closing comma or keyword, so it is flushed here.
            if (curSQLPart != null && curSQLPart.pTyp == PartType.Select)
            {
                SQLPartCol oPartCol = SQLPartCol.CreateSQLPartCol(lstPartEle);
                if (oPartCol != null)
                {
                    curSQLPart.colL.Add(oPartCol);
                }
            }
            if (curSQLPart != null && curSQLPart.pTyp == PartType.From)
            {
                SQLPartFrom oPartFrom = SQLPartFrom.CreateSQLPartFrom(lstPartEle);
                if (oPartFrom != null)
                {
                    curSQLPart.fromL.Add(oPartFrom);
                }
            }
            // A From scope still open at the end runs to the last token, which is passed as a null
            // end.
            if (fromSQLPart != null && fromEle_start != null)
            {
                Phase.SetRefFromPartForEle(lstEle, fromSQLPart, fromEle_start, null);
                fromSQLPart = null;
                fromEle_start = null;
            }
        }
    }
}
