/*
 * Turns the tokens of one clause item into records. SQLPartFrom holds a table or derived-table
 * name with its alias and line span. SQLPartCol holds a select item's alias, the table and column
 * names it reads, and flags for bind markers and function or CASE use. StructureParse in
 * SQLQueryParse.cs gathers an item's tokens until a comma, join word or clause keyword at the
 * clause's bracket level, then calls CreateSQLPartFrom or CreateSQLPartCol. It adds the counts
 * that GetBeginBrackLevel and GetJoinDef return to its cursor, to skip leading brackets and join
 * words.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace BELTETO.MelleLio.DB.SQLParse
{
    public class SQLPartFrom
    {
        /// <summary>
        /// Table name as written, with any schema prefix and dots, or a "(n)" placeholder for a
        /// derived table; SQLQuery.SetTableInfo reads it to fill ti or oSQLQuery.
        /// </summary>
        public string nm;
        public string a;
        /// <summary>
        /// Kept out of Newtonsoft JSON; SQLQuery.SetTableInfo fills it with the first TableInfo
        /// whose name forms match nm.
        /// </summary>
        [JsonIgnore]
        public TableInfo ti;
        /// <summary>
        /// Kept out of JSON; it points at the subQL entry that a "(n)" placeholder names, and that
        /// subquery is already serialized under its owning query.
        /// </summary>
        [JsonIgnore]
        public SQLQuery oSQLQuery;
        public int fLn;
        public int l;

        public List<string> refTblL;
        public List<string> lstConditions;

        /// <summary>
        /// Builds an entry by looking up an existing alias. It returns null for empty input, input
        /// made only of comments and blanks, or an alias not in lstTabAlias.
        /// </summary>
        public static SQLPartFrom CreateSQLPartFromForQuery(List<TabAliasInfo> lstTabAlias, List<Phase.Element> lstEleOrg)
        {
            SQLPartFrom oSQLPartFrom = new SQLPartFrom();

            Phase.RemoveEndEmpty(lstEleOrg);
            if (lstEleOrg.Count == 0)
            {
                return null;
            }
            oSQLPartFrom.fLn = lstEleOrg[0].lno;
            oSQLPartFrom.l = lstEleOrg[lstEleOrg.Count - 1].lno - lstEleOrg[0].lno;

            Phase.RemoveCmmt(lstEleOrg);
            Phase.RemoveEmpty(lstEleOrg);
            if (lstEleOrg.Count == 0)
            {
                return null;
            }

            string strAlias = null;

            // A lone token, or a token followed by a dot, is itself the alias, and a run starting
            // with "(" takes its second token; otherwise strAlias stays null.
            if (lstEleOrg.Count == 1 || (lstEleOrg.Count == 2 && lstEleOrg[1].raw == "."))
            {
                strAlias = lstEleOrg[0].raw;
            }
            else if (lstEleOrg[0].raw == "(")
            {
                strAlias = lstEleOrg[1].raw;
            }

            // The first alias that is equal ignoring case wins, and the result takes that entry's
            // spelling of the alias and its table name.
            foreach (TabAliasInfo tabAliasInfo in lstTabAlias)
            {
                if (string.Equals(strAlias, tabAliasInfo.aliasNm, StringComparison.OrdinalIgnoreCase))
                {
                    oSQLPartFrom.a = tabAliasInfo.aliasNm;
                    oSQLPartFrom.nm = tabAliasInfo.tblNm;
                    return oSQLPartFrom;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds a From entry from one table item's tokens. Tokens from ON onward are dropped, so
        /// join conditions never reach the name, and the rest is cut down to words and dots. It
        /// returns null only for an empty list; a run with no words left yields nm "" and no alias.
        /// </summary>
        public static SQLPartFrom CreateSQLPartFrom(List<Phase.Element> lstEleOrg)
        {
            SQLPartFrom oSQLPartFrom = new SQLPartFrom();

            Phase.RemoveEndEmpty(lstEleOrg);
            if (lstEleOrg.Count == 0)
            {
                return null;
            }
            oSQLPartFrom.fLn = lstEleOrg[0].lno;
            oSQLPartFrom.l = lstEleOrg[lstEleOrg.Count - 1].lno - lstEleOrg[0].lno;


            List<Phase.Element> lstEle = new List<Phase.Element>();
            foreach (Phase.Element oEle in lstEleOrg)
            {
                if (string.Equals(oEle.raw, "ON", StringComparison.OrdinalIgnoreCase))
                {
                    break;
                }
                lstEle.Add(oEle);
            }

            Phase.RemoveCmmt(lstEle);
            Phase.RemoveEmpty(lstEle);
            // 「.」は修飾名の区切りとして残す
            lstEle.RemoveAll(e => e.tType != TokenType.Word && e.raw != ".");


            // The "(n)" token that StructureParse puts in for a subquery is typed Word, so it
            // survives the filter above and becomes nm, for example "(0)".
            oSQLPartFrom.nm = "";
            if (lstEle.Count == 1)
            {
                oSQLPartFrom.nm = lstEle[0].raw;
            }
            else
            {
                // The words before the last, with their dots, form the name, and the last word
                // becomes the alias unless a dot stands before it. For example, "dbo", ".", "T1"
                // and "a" give nm "dbo.T1" and alias "a"; "dbo", ".", "T1" give nm "dbo.T1".
                int nmCnt = lstEle.Count > 1 && lstEle[lstEle.Count - 2].raw == "." ? lstEle.Count : lstEle.Count - 1;
                for (int j = 0; j < nmCnt; j++)
                {
                    Phase.Element ele = lstEle[j];
                    oSQLPartFrom.nm += ele.raw;
                }
                if (lstEle.Count > 1 && nmCnt < lstEle.Count && lstEle[lstEle.Count - 1].tType == TokenType.Word)
                {
                    oSQLPartFrom.a = lstEle[lstEle.Count - 1].raw;
                }
            }

            return oSQLPartFrom;
        }

        /// <summary>
        /// True for six words that start or continue a join; StructureParse ends the current table
        /// item at each one. "outer" is not among them and is skipped by GetJoinDef instead.
        /// </summary>
        public static bool IsJoinKeyWork(string str)
        {
            return (string.Equals(str, "inner", StringComparison.OrdinalIgnoreCase)
                || string.Equals(str, "right", StringComparison.OrdinalIgnoreCase)
                || string.Equals(str, "left", StringComparison.OrdinalIgnoreCase)
                || string.Equals(str, "join", StringComparison.OrdinalIgnoreCase)
                || string.Equals(str, "full", StringComparison.OrdinalIgnoreCase)
                || string.Equals(str, "cross", StringComparison.OrdinalIgnoreCase));

        }

        /// <summary>
        /// Counts leading comment, blank and "(" tokens up to the first other token, and returns
        /// that count, not a depth. For "(", " ", "select" it returns 2, and StructureParse adds
        /// this to its start index of -1 so its next read lands on select.
        /// </summary>
        public static int GetBeginBrackLevel(List<Phase.Element> lstEle)
        {
            int iRet = 0;
            foreach (Phase.Element ele in lstEle)
            {
                if (ele.tType == TokenType.MultiLineComment
                    || ele.tType == TokenType.LineComment
                    || ele.tType == TokenType.Empty
                    || ele.raw == "(")
                {
                    iRet++;
                }
                else
                {
                    break;
                }
            }
            return iRet;
        }

        /// <summary>
        /// Counts the blanks and "join" or "outer" words right after the join keyword at start. For
        /// "left", " ", "outer", " ", "join", " ", "T2" with start at left it returns 5, so the
        /// caller's next read is T2.
        /// </summary>
        public static int GetJoinDef(int start, List<Phase.Element> lstEle)
        {
            int iRet = 0;
            for (int i = start + 1; i < lstEle.Count; i++)
            {
                Phase.Element ele = lstEle[i];
                if (ele.tType == TokenType.Empty)
                {
                    iRet++;
                }
                else if (ele.tType == TokenType.Word && (string.Equals(ele.raw, "join", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(ele.raw, "outer", StringComparison.OrdinalIgnoreCase)))
                {
                    iRet++;
                }
                else
                {
                    break;
                }
            }
            return iRet;
        }
    }

    public class SQLTableCol
    {
        public string tblNm { get; set; }

        public string colNm { get; set; }

        public SQLTableCol()
        {
        }

        /// <summary>
        /// len is the token count of the name starting at cur. With 3 or more, the first token
        /// becomes tblNm and the third colNm, so "T", ".", "C" gives tblNm T and colNm C; a single
        /// token gives only colNm.
        /// </summary>
        public SQLTableCol(List<Phase.Element> lstEle, int cur, int len)
        {
            if (len >= 3)
            {
                this.tblNm = lstEle[cur].raw;
                this.colNm = lstEle[cur + 2].raw;
            }
            else
            {
                this.colNm = lstEle[cur].raw;
            }
        }
    }

    /// <summary>
    /// Summary of one select-list item: its alias, the distinct table and column pairs it reads,
    /// and flags for bind parameters and function or CASE expressions.
    /// </summary>
    public class SQLPartCol
    {
        public string a { get; set; }

        /// <summary>
        /// With IgnoreAndPopulate and a default of false, false is left out of the JSON and filled
        /// back in when the field is missing on read.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [DefaultValue(false)]
        public bool hasBinding { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [DefaultValue(false)]
        public bool hasFun { get; set; }

        public int fLn { get; set; }
        public int l { get; set; }

        public List<SQLTableCol> refColL { get; set; }

        /// <summary>
        /// Upper-cased words that are values, not column references; CreateSQLPartCol skips them.
        /// </summary>
        public static string[] ORA_RES_VAL = { "NULL", "SYSDATE" };
        /// <summary>
        /// Upper-cased CASE and block keywords; meeting any of them sets hasFun.
        /// </summary>
        public static string[] ORA_RES_EXP = { "CASE", "WHEN", "THEN", "ELSE", "BEGIN", "END" };

        /// <summary>
        /// Parses a generated query form. Exactly three tokens are read as table, dot, column.
        /// Otherwise the next-to-last token must be a quoted string, and the string without its
        /// first and last characters becomes the alias. Such an item of eight tokens records its
        /// first and third tokens as table and column, and any other length sets hasFun. Every
        /// other shape returns null.
        /// </summary>
        public static SQLPartCol CreateSQLPartColForQuery(List<Phase.Element> lstEle)
        {
            SQLPartCol oSQLPartCol = new SQLPartCol();

            Phase.RemoveEndEmpty(lstEle);
            if (lstEle.Count == 0)
            {
                return null;
            }
            oSQLPartCol.fLn = lstEle[0].lno;
            oSQLPartCol.l = lstEle[lstEle.Count - 1].lno - lstEle[0].lno;

            Phase.RemoveCmmt(lstEle);
            if (lstEle.Count == 0)
            {
                return null;
            }
            oSQLPartCol.refColL = new List<SQLTableCol>();


            Phase.RemoveEmpty(lstEle);
            if (lstEle.Count == 3)
            {
                SQLTableCol oTableCol = new SQLTableCol(lstEle, 0, lstEle.Count);

                LstRefColAdd(oSQLPartCol.refColL, oTableCol);
            }
            else if (lstEle.Count >= 2 && lstEle[lstEle.Count - 2].tType == TokenType.String)
            {
                Phase.Element ele = lstEle[lstEle.Count - 2];
                oSQLPartCol.a = ele.raw.Substring(1, ele.raw.Length - 2);

                if (lstEle.Count == 8)
                {
                    SQLTableCol oTableCol = new SQLTableCol(lstEle, 0, lstEle.Count);

                    LstRefColAdd(oSQLPartCol.refColL, oTableCol);
                }
                else
                {
                    oSQLPartCol.hasFun = true;
                }
            }
            else
            {
                return null;
            }

            return oSQLPartCol;
        }

        /// <summary>
        /// Parses one select-list item in two steps: it first peels off a trailing alias, then
        /// scans the rest for bind markers, reserved words, function calls and dotted names. It
        /// removes tokens from the list it is given.
        /// </summary>
        public static SQLPartCol CreateSQLPartCol(List<Phase.Element> lstEle)
        {
            SQLPartCol oSQLPartCol = new SQLPartCol();

            Phase.RemoveEndEmpty(lstEle);
            if (lstEle.Count == 0)
            {

                return null;
            }
            oSQLPartCol.fLn = lstEle[0].lno;
            oSQLPartCol.l = lstEle[lstEle.Count - 1].lno - lstEle[0].lno;

            Phase.RemoveCmmt(lstEle);
            Phase.RemoveEndEmpty(lstEle);
            // 先頭の空白を除き、別名の判定で空白だけが前に残る語を別名にしない
            Phase.RemoveBeginEmpty(lstEle);
            if (lstEle.Count == 0)
            {
                return null;
            }

            oSQLPartCol.refColL = new List<SQLTableCol>();


            // A last word with a blank before it is the alias, as in "A", " ", "X". For "A", " ",
            // "as", " ", "X" the alias is X, and the "as" left at the end is dropped as well; a
            // remainder of two tokens or fewer keeps its last token.
            if (lstEle[lstEle.Count - 1].tType == TokenType.Word && lstEle.Count > 2 && lstEle[lstEle.Count - 2].tType == TokenType.Empty)
            {
                oSQLPartCol.a = lstEle[lstEle.Count - 1].raw;
                lstEle.RemoveAt(lstEle.Count - 1);
                Phase.RemoveEndEmpty(lstEle);
                if (lstEle.Count > 2 && string.Equals(lstEle[lstEle.Count - 1].raw, "as", StringComparison.OrdinalIgnoreCase))
                {
                    lstEle.RemoveAt(lstEle.Count - 1);
                }
            }

            Phase.RemoveEmpty(lstEle);

            int i = -1;
            // The do-while reads lstEle[0] without a check. Leading and trailing blanks were
            // removed before the count check, so at least one non-blank token remains.
            do
            {
                i++;

                Phase.Element ele = lstEle[i];

                // A ":" followed by a word is a bind parameter. GetBindingPara returns 1 in that
                // case, so the name is stepped over rather than read as a column.
                if (ele.raw == ":")
                {
                    i += GetBindingPara(i, lstEle);
                    oSQLPartCol.hasBinding = true;
                }
                else if (ele.tType == TokenType.Word
                    && !ORA_RES_VAL.Contains(ele.raw.ToUpper()))
                {
                    if (ORA_RES_EXP.Contains(ele.raw.ToUpper()))
                    {
                        oSQLPartCol.hasFun = true;
                    }
                    else
                    {
                        // len counts the dot and word tokens after this word, and a "(" right
                        // after the name marks a function call. i then moves onto the "(" and the
                        // arguments are still scanned, so "NVL", "(", "A", ",", "0", ")" sets
                        // hasFun and records A as a column.
                        int len = GetFullName(i, lstEle);
                        if (lstEle.Count > (i + len + 2) && lstEle[i + len + 1].raw == "(")
                        {
                            oSQLPartCol.hasFun = true;
                            i = i + len + 1;
                        }
                        else
                        {
                            // Otherwise the name is a column reference, and i moves past its dots
                            // and words.
                            SQLTableCol oTableCol = new SQLTableCol(lstEle, i, len + 1);

                            LstRefColAdd(oSQLPartCol.refColL, oTableCol);

                            i += len;
                        }
                    }
                }
            } while (i < (lstEle.Count - 1));

            return oSQLPartCol;
        }

        /// <summary>
        /// Adds tableCol only when no entry has both the same column and the same table name by
        /// StringTools.IsEqual, so a column read twice in one item is listed once.
        /// </summary>
        protected static void LstRefColAdd(List<SQLTableCol> lstRefCol, SQLTableCol tableCol)
        {
            foreach (SQLTableCol oSQLTableCol in lstRefCol)
            {
                if (StringTools.IsEqual(oSQLTableCol.colNm, tableCol.colNm)
                    && StringTools.IsEqual(oSQLTableCol.tblNm, tableCol.tblNm))
                {
                    return ;
                }
            }
            lstRefCol.Add(tableCol);
        }

        /// <summary>
        /// Returns 1 when the token after the ":" at start is a word, and 0 otherwise, including
        /// when ":" is the last token.
        /// </summary>
        public static int GetBindingPara(int start, List<Phase.Element> lstEle)
        {
            if (start + 1 >= lstEle.Count)
            {
                return 0;
            }
            if (lstEle[start + 1].tType == TokenType.Word)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Counts the tokens after start that alternate a dot, then a word or "*". "T", ".", "C"
        /// and "T", ".", "*" from 0 both give 2; a dot followed by anything else still counts the
        /// dot, so "T", ".", "(" gives 1.
        /// </summary>
        public static int GetFullName(int start, List<Phase.Element> lstEle)
        {
            bool wordFlg = true;
            int iRet = 0;
            for (int i = start + 1; i < lstEle.Count; i++)
            {
                Phase.Element ele = lstEle[i];
                if (wordFlg)
                {
                    if (ele.raw != ".")
                    {
                        break;
                    }
                    iRet++;
                    wordFlg = false;
                }
                else
                {
                    if (ele.tType != TokenType.Word && ele.raw != "*")
                    {
                        break;
                    }
                    iRet++;
                    wordFlg = true;
                }
            }
            return iRet;
        }

        /// <summary>
        /// Matches srchCol against the item's alias and the column names it reads through
        /// Tools.compareVal, passing srchPartFlg along. An empty srchCol, or an item with no alias
        /// and no columns, gives false.
        /// </summary>
        public static bool isMatch(SQLPartCol oSQLPartCol, bool srchPartFlg, string srchCol)
        {
            bool flg = false;

            if (string.IsNullOrEmpty(srchCol))
            {
                return false;
            }

            string[] colNmL;
            List<string> nmL = new List<string>();
            if (!string.IsNullOrEmpty(oSQLPartCol.a))
            {
                nmL.Add(oSQLPartCol.a);
            }
            foreach (SQLTableCol oSQLTableCol in oSQLPartCol.refColL)
            {
                nmL.Add(oSQLTableCol.colNm);
            }

            if (nmL.Count > 0)
            {
                colNmL = nmL.ToArray();
                flg = Tools.compareVal(srchPartFlg, srchCol, colNmL, colNmL, false);
            }

            return flg;
        }
    }
}
