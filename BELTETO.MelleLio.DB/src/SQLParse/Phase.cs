/*
 * Turns source text into lists of Element tokens and offers static helpers that annotate, cut and
 * print those lists. Parse scans character by character in ParsePrePrepare, then splits the
 * remaining untyped chunks with ParseNumber and ParseWord. ParseWord in turn uses
 * ParseSplitComplexSymbol for symbol runs and ParseMultiWord for compound names. The instance
 * field ele_p carries an unfinished string or block comment from one Parse call to the next, so
 * the lines of one text must be parsed in order on the same Phase. The static helpers set line
 * numbers, bracket and block levels and reserved method text, find bracket and block ranges, group
 * tokens into CodeLine statements, and join elements back into text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace BELTETO.MelleLio.DB.SQLParse
{
    /// <summary>
    /// 词法分析
    /// </summary>
    public class Phase
    {
        /// <summary>
        /// 词法分析元素
        /// </summary>
        public class Element
        {
            /// <summary>
            /// 原始字符串
            /// </summary>
            public string raw;
            /// <summary>
            /// Set by setBlockLevel and setBracketLevel. An opening marker and its closing marker
            /// carry the inner level, so f(a)b gives f 0, ( 1, a 1, ) 1, b 0.
            /// </summary>
            public int blockLevel;
            public int bracketLevel;
            /// <summary>
            /// 词元素类型
            /// </summary>
            public TokenType tType;

            /// <summary>
            /// 是否具有起始符的结束符
            /// </summary>
            public bool hasEndDelimit;

            /// <summary>
            /// 是否别名定义节点中的一个字段的定义。
            /// </summary>
            public int aliasDefTyp;   // 0-非别名定义中内容，1-别名定义表的定义， 2-别名定义中字段的定义
            /// <summary>
            /// 目标字符串
            /// </summary>
            public string dest;
            public string destTyp;
            public TableInfo ti;
            // 行号
            public int lno;
            /// <summary>
            /// Set by setLineNo as the sum of the raw lengths of the elements before this one in
            /// the same list.
            /// </summary>
            public int charAt;

            /// <summary>
            /// 由该词元素合成的元素集合，多列一起变为一个词元素
            /// </summary>
            public List<Element> lstE;

            /// <summary>
            /// Filled by SetRefFromPartForEle, one entry per call whose range covers this word, so
            /// a word inside nested ranges collects several parts.
            /// </summary>
            public List<SQLPart> lstFromPart;

        }

        /// <summary>
        /// Walks from the end and stops at the first non-Empty element, so only the trailing run of
        /// Empty tokens is removed; an all-Empty list ends up empty.
        /// </summary>
        public static void RemoveEndEmpty(List<Element> lstEle)
        {
            for (int i = lstEle.Count - 1; i >= 0; i--)
                if (lstEle[i].tType == TokenType.Empty)
                    lstEle.RemoveAt(i);
                else
                    return;
        }
        /// <summary>
        /// i ends as the index of the last leading Empty element, or -1 when the first element is
        /// not Empty, so RemoveRange drops exactly the leading run.
        /// </summary>
        public static void RemoveBeginEmpty(List<Element> lstEle)
        {
            int i = -1;
            foreach (Element ele in lstEle)
            {
                if (ele.tType != TokenType.Empty)
                    break;
                i++;
            }
            if (i > -1)
                lstEle.RemoveRange(0, i + 1);
        }
        /// <summary>
        /// Scanning backwards keeps RemoveAt from shifting elements that have not been checked yet.
        /// </summary>
        public static void RemoveCmmt(List<Element> lstEle)
        {
            for (int i = lstEle.Count - 1; i >= 0; i--)
                if (lstEle[i].tType == TokenType.LineComment
                    || lstEle[i].tType == TokenType.BuildLineComment
                    || lstEle[i].tType == TokenType.MultiLineComment)
                    lstEle.RemoveAt(i);
        }

        public static void RemoveEmpty(List<Element> lstEle)
        {
            for (int i = lstEle.Count - 1; i >= 0; i--)
                if (lstEle[i].tType == TokenType.Empty)
                    lstEle.RemoveAt(i);
        }

        /// <summary>
        /// Counts consecutive Empty elements from the end and removes each one after the first of a
        /// run, so every run shrinks to its rightmost element: [w, E, E, E, w] becomes [w, E, w].
        /// </summary>
        public static void RemoveDoublcEmpty(List<Element> lstEle)
        {
            int cnt = lstEle.Count;
            int emC = 0;
            for (int i = cnt - 1; i >= 0; i--)
                if (lstEle[i].tType == TokenType.Empty)
                {
                    emC++;
                    if (emC > 1)
                        lstEle.RemoveAt(i);
                }
                else
                    emC = 0;
        }
        public static void RemoveNotWord(List<Element> lstEle)
        {
            for (int i = lstEle.Count - 1; i >= 0; i--)
                if (lstEle[i].tType != TokenType.Word)
                    lstEle.RemoveAt(i);
        }
        /// <summary>
        /// A rise in lno between neighbours adds that many line breaks; an equal or lower lno adds
        /// none. With outputRawFlg set, raw is used. Otherwise any non-null dest, even an empty
        /// one, replaces raw, which is how setReservedMethodName hides the dot and prints the
        /// mapped symbol.
        /// </summary>
        public static string ToString(List<Element> lstEle, bool outputRawFlg)
        {
            StringBuilder sb = new StringBuilder();
            Element preEle = null;
            foreach (Element ele in lstEle)
            {
                // 前后行不同 增加换行符
                if (preEle != null)
                {
                    if (ele.lno != preEle.lno)
                    {
                        for (int i = 0; i < ele.lno - preEle.lno; i++)
                            sb.AppendLine();
                    }
                }
                // 输出原始字符串
                if (outputRawFlg)
                    sb.Append(ele.raw);
                else
                {
                    if (ele.tType == TokenType.Word || ele.tType == TokenType.String)
                    {
                        if (!string.IsNullOrEmpty(ele.dest))
                        {
                            sb.Append(ele.dest);
                            preEle = ele;
                            continue;
                        }
                    }
                    if (ele.dest != null)
                        sb.Append(ele.dest);
                    else
                        sb.Append(ele.raw);
                }
                preEle = ele;
            }
            return sb.ToString();
        }

        /// <summary>
        /// 在多行语句中，如果前一个词元素尚未完结，则该值会被设置。主要判断多行字符串和多行注释语句。
        /// </summary>
        protected Element ele_p = null;

        #region 数字解析
        /// <summary>
        /// Matches integers, decimals and exponents such as 42, 3.14 or 1e-5. The word boundaries
        /// keep digits inside identifiers like col1 or 12abc from matching.
        /// </summary>
        private const string P_NUMBER = @"\b[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?\b";
		private Regex RX_NUMBER = new Regex(P_NUMBER, RegexOptions.None);
        /// <summary>
        /// Splits s into Number elements for the matches and Unknown elements for the text around
        /// them; "a+12" gives Unknown "a+" then Number "12".
        /// </summary>
        public List<Element> ParseNumber(string s)
        {

            int p = 0;
            List<Element> lstEle = new List<Element>();
            foreach (Match m in RX_NUMBER.Matches(s))
            {

                // The text between matches keeps type Unknown, the same value as Init, so Parse
                // passes it on to ParseWord.
                if (m.Index > p)
                {
                    Element tmp = new Element();
                    tmp.raw = s.Substring(p, m.Index - p);
                    tmp.tType = TokenType.Unknown;
                    lstEle.Add(tmp);
                }
                Element ele = new Element();
                ele.raw = m.Value;
                ele.tType = TokenType.Number;
                lstEle.Add(ele);
                p = m.Index + m.Length;
            }
            if (p < s.Length)
            {
                Element ele = new Element();
                ele.raw = s.Substring(p);
                ele.tType = TokenType.Unknown;
                lstEle.Add(ele);
            }
            return lstEle;
        }
        #endregion

        #region 单词解析

        /// <summary>
        /// One or more word characters, '|' or '$'; everything between matches is treated as symbol
        /// text.
        /// </summary>
        private const string P_WORD = @"[\w|\$]+";

		private Regex RX_WORD = new Regex(P_WORD, RegexOptions.None);

        /// <summary>
        /// A one-character gap between matches becomes a Symbol, and a longer gap goes through
        /// ParseSplitComplexSymbol. If any gap is exactly ・, ／ or （, the finished list is handed to
        /// ParseMultiWord to join compound names.
        /// </summary>
        public List<Element> ParseWord(string s, LangConfig langCfg)
        {
            int p = 0;
            List<Element> lstEle = new List<Element>();
            MatchCollection mc = RX_WORD.Matches(s);
            Element ele = null;
            bool hasMultiWord = false;

            foreach (Match m in mc)
            {
                if (m.Index > p)
                {
                    ele = new Element();
                    ele.raw = s.Substring(p, m.Index - p);

                    if (!hasMultiWord)
                    {
                        // The whole gap is compared, so these characters count only when they
                        // stand alone between two matches.
                        if (ele.raw == "・" || ele.raw == "／" || ele.raw == "（")
                            hasMultiWord = true;
                    }

                    if (ele.raw.Length == 1)
                    {
                        ele.tType = TokenType.Symbol;
                        lstEle.Add(ele);
                    }
                    else
                    {
                        lstEle.AddRange(ParseSplitComplexSymbol(ele.raw));
                    }
                }
                ele = new Element();
                ele.raw = m.Value;
                if (langCfg != null)
                {
                    if (langCfg.ReservedWords.Contains(ele.raw))
                    {
                        ele.tType = TokenType.ReservedWord;
                    }
                    else
                    {
                        // A reserved method name counts only directly after a "." element in this
                        // call's list, as in a.eq; a bare eq stays a Word.
                        if (langCfg.ReservedMethodDict.ContainsKey(ele.raw))
                        {
                            if (lstEle.Count > 0)
                            {
                                if (lstEle[lstEle.Count - 1].raw == ".")
                                {
                                    ele.tType = TokenType.ReservedMethod;
                                }
                            }
                        }
                    }
                        
                }
                if (ele.tType == TokenType.Init)
                    ele.tType = TokenType.Word;
                lstEle.Add(ele);
                p = m.Index + m.Length;
            }
            if (p < s.Length)
            {
                ele = new Element();
                ele.raw = s.Substring(p);
                if (ele.raw.Length == 1)
                {
                    ele.tType = TokenType.Symbol;
                    lstEle.Add(ele);
                }
                else
                {
                    lstEle.AddRange(ParseSplitComplexSymbol(ele.raw));
                }
            }
            if (hasMultiWord)
            {
                return ParseMultiWord(lstEle);
            }
            else
            {
                return lstEle;
            }
        }

        /// <summary>
        /// Works in two passes and edits lst in place. The first pass merges Word ・ Word and Word ／
        /// Word; idx stays put after a merge, so A・B・C collapses step by step into one Word. The
        /// second pass merges （ Word ） with a Word directly before it, after it, or both. Each
        /// merged Word keeps its source elements in lstE.
        /// </summary>
        public List<Element> ParseMultiWord(List<Element> lst)
        {
            int idx = 1;
            int cnt = lst.Count;

            while (idx < cnt - 1)
            {
                if (lst[idx].raw == "・" || lst[idx].raw == "／")
                {
                    if (lst[idx - 1].tType == TokenType.Word && lst[idx + 1].tType == TokenType.Word)
                    {
                        var ele = new Element();
                        ele.raw = lst[idx - 1].raw + lst[idx].raw + lst[idx + 1].raw;
                        ele.tType = TokenType.Word;
                        ele.lstE = new List<Element>();
                        ele.lstE.Add(lst[idx - 1]);
                        ele.lstE.Add(lst[idx]);
                        ele.lstE.Add(lst[idx + 1]);
                        lst.RemoveRange(idx - 1, 3);
                        lst.Insert(idx - 1, ele);
                        cnt = cnt - 2;
                        continue;
                    }
                }
                idx++;
            }

            cnt = lst.Count;
            idx = 0;

            bool hasFront = false;
            bool hasBack = false;

            while (idx < cnt - 2)
            {
                if (lst[idx].raw == "（" && lst[idx + 1].tType == TokenType.Word && lst[idx + 2].raw == "）")
                {
                    hasFront = false;
                    hasBack = false;

                    if (idx - 1 >= 0) // 前一个词元素存在
                    {
                        if (lst[idx - 1].tType == TokenType.Word) // 且前一个词元素为词语 
                        {
                            hasFront = true;
                        }
                    }

                    if (idx + 3 < cnt) // 后一个词元素存在
                    {
                        if (lst[idx + 3].tType == TokenType.Word) // 且后一个词元素为词语 
                        {
                            hasBack = true;
                        }
                    }

                    if (hasFront || hasBack) // 前后至少一个条件成立
                    {
                        var ele = new Element();
                        ele.tType = TokenType.Word;
                        ele.lstE = new List<Element>();

                        if (hasFront)
                        {
                            ele.raw = lst[idx - 1].raw;
                            ele.lstE.Add(lst[idx - 1]);
                        }
                        else
                        {
                            ele.raw = string.Empty;
                        }
                        ele.raw = ele.raw + lst[idx].raw + lst[idx + 1].raw + lst[idx + 2].raw;
                        ele.lstE.Add(lst[idx]);
                        ele.lstE.Add(lst[idx + 1]);
                        ele.lstE.Add(lst[idx + 2]);
                        if (hasBack)
                        {
                            ele.raw = ele.raw + lst[idx + 3].raw;
                            ele.lstE.Add(lst[idx + 3]);
                        }
                        // For [A, （, B, ）, C] at idx 1 both neighbours are taken, giving raw
                        // "A（B）C" with five parts in lstE, and cnt drops from 5 to 1.
                        cnt = cnt - ele.lstE.Count + 1;

                        // With a front word the merged element sits at idx-1, so idx already
                        // points past it; without one it sits at idx, so idx must advance.
                        if (hasFront)
                        {
                            lst.RemoveRange(idx - 1, ele.lstE.Count);
                            lst.Insert(idx - 1, ele);
                        }
                        else
                        {
                            lst.RemoveRange(idx, ele.lstE.Count);
                            lst.Insert(idx, ele);
                            idx++;
                        }
                    }
                    else
                    {
                        idx++;
                    }
                }
                else
                {
                    idx++;
                }
            }
            return lst;
        }
        #endregion

        /// <summary>
        /// Stamps every element with the same line number and a running character offset: raws
        /// "SELECT", " ", "a" get charAt 0, 6 and 7.
        /// </summary>
        public static void setLineNo(List<Element> lstEle, int lno)
        {
            int charAt = 0;
            foreach (Element ele in lstEle)
            {
                ele.lno = lno;
                ele.charAt = charAt;
                charAt = charAt + ele.raw.Length;
            }
        }

        public static void reSetLineNo(List<Element> lstEle)
        {
            int sLno = lstEle[0].lno - 1;
            foreach (Element ele in lstEle)
            {
                ele.lno = ele.lno - sLno;
            }
        }

        /// <summary>
        /// Appends curFromPart to every Word element from eleFromPartBegin up to, but not
        /// including, eleFromPartEnd_Ex, or to the end of the list when that is null. Both bounds
        /// are found by reference with IndexOf, so eleFromPartBegin has to be in the list.
        /// </summary>
        public static void SetRefFromPartForEle(List<Element> lstEle, SQLPart curFromPart, Element eleFromPartBegin, Element eleFromPartEnd_Ex)
        {
            int s = lstEle.IndexOf(eleFromPartBegin);
            int e = 0;

            if (eleFromPartEnd_Ex != null)
                e = lstEle.IndexOf(eleFromPartEnd_Ex);
            else
                e = lstEle.Count;
            
            for (int i = s; i < e; i++)
            {
                var ele = lstEle[i];

                if (ele.tType == TokenType.Word)
                {
                    if (ele.lstFromPart == null)
                    {
                        ele.lstFromPart = new List<SQLPart>();
                    }
                    ele.lstFromPart.Add(curFromPart);
                }
            }
        }

        /// <summary>
        /// Incrementing before the assignment and decrementing after it gives a bracket pair the
        /// level of its contents, so a range found by level includes both brackets.
        /// </summary>
        public static void setBracketLevel(List<Element> lstEle)
        {
            int bracketLevel = 0;
            foreach (Element ele in lstEle)
            {
                if (ele.raw == "(")
                    bracketLevel++;

                ele.bracketLevel = bracketLevel;

                if (ele.raw == ")")
                    bracketLevel--;
            }
        }

        /// <summary>
        /// For each ReservedMethod element, this puts the mapped text in its dest and an empty dest
        /// on the element before it. In ParseWord's output, that element is the dot.
        /// </summary>
        public static void setReservedMethodName(List<Element> lstEle, LangConfig langCfg)
        {
            int i = 0;
            if (langCfg.ReservedMethodDict.Count == 0)
                return;
            while (i < lstEle.Count)
            {
                var ele = lstEle[i];
                if (ele.tType == TokenType.ReservedMethod)
                {
                    ele.dest = langCfg.ReservedMethodDict[ele.raw];
                    lstEle[i - 1].dest = string.Empty;
                }
                i++;
            }
        }

        /// <summary>
        /// Uses the same counting as setBracketLevel with the configured block markers, so a { ...
        /// } pair and its contents share one level.
        /// </summary>
        public static void setBlockLevel(List<Element> lstEle, LangConfig langCfg)
        {
            int blockLevel = 0;
            foreach (Element ele in lstEle)
            {
                if (ele.raw == langCfg.BlockStart)
                    blockLevel++;

                ele.blockLevel = blockLevel;

                if (ele.raw == langCfg.BlockEnd)
                    blockLevel--;
            }
        }

        /// <summary>
        /// Finds the run around cur whose bracketLevel is at least cur's: it walks back to the
        /// first lower-level element, then forward to the next lower one. Levels [0,1,1,1,0] with
        /// cur 2 return elements 1 to 3, set cur to 3 and set priorCnt to 1, the count of range
        /// elements before cur. If no lower level lies before cur, the result is empty and cur is
        /// kept. If the run reaches the end of the list, cur becomes lstEle.Count.
        /// </summary>
        public static List<Element> GetBracketRange(List<Element> lstEle, ref int cur, out int priorCnt)
        {
            var ret = new List<Element>();

            int curBracLvl = lstEle[cur].bracketLevel;
            int curIdx = cur;

            priorCnt = -1;
            bool isFindEnd = false;

            while (curIdx > 0)
            {
                curIdx--;
                priorCnt++;

                if (curBracLvl > lstEle[curIdx].bracketLevel)
                {
                    isFindEnd = true;
                    curIdx++;
                    break;
                }
            }

            if (isFindEnd)
            {
                while (curIdx < lstEle.Count)
                {
                    if (curBracLvl <= lstEle[curIdx].bracketLevel)
                        ret.Add(lstEle[curIdx]);
                    else
                    {
                        cur = curIdx - 1;
                        return ret;
                    }
                    curIdx++;
                }
            }
            if (ret.Count > 0)
                cur = curIdx;
            return ret;
        }

        /// <summary>
        /// Returns the index of the first "(" after fIdx, not fIdx itself, or -1 when none follows.
        /// </summary>
        public static int GetNextBracketStartPosition(List<Element> lstEle, int fIdx)
        {
            var t = fIdx + 1;

            while (t < lstEle.Count)
            {
                if (lstEle[t].raw == "(")
                {
                    return t;
                }
                t++;
            }

            return -1;
        }

        /// <summary>
        /// Starting at fIdx itself, finds the first "(", moves fIdx to it, and collects it with
        /// every following element of equal or deeper level; tIdx becomes the last collected index.
        /// With no "(" the result is empty and both indexes are unchanged. If the range reaches the
        /// end of the list, tIdx keeps the value passed in.
        /// </summary>
        public static List<Element> GetNextBracketRange(List<Element> lstEle, ref int fIdx, ref int tIdx)
        {
            var ret = new List<Element>();
            SQLParse.Phase.Element ele;
            int curBracLvl = -1;

            for (int i = fIdx; i < lstEle.Count; i++)
            {
                ele = lstEle[i];

                if (curBracLvl == -1)
                {
                    // 发现第一个左括号
                    if (ele.raw == "(")
                    {
                        curBracLvl = ele.bracketLevel;
                        ret.Add(ele);
                        fIdx = i;
                    }
                }
                else
                {
                    if (curBracLvl <= ele.bracketLevel)
                        ret.Add(ele);
                    else
                    {
                        tIdx = i - 1;
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Collects elements from startPos while blockLevel is at least that of startPos, and len
        /// gets the number collected. Starting at a "{", which carries the inner level, the range
        /// ends with its matching "}".
        /// </summary>
        public static List<Element> GetBlockRange(List<Element> lstEle, int startPos, ref int len)
        {
            var ret = new List<Element>();
            int curBlkLvl = lstEle[startPos].blockLevel;
            int curIdx = startPos;
            while (curIdx < lstEle.Count)
            {
                if (curBlkLvl <= lstEle[curIdx].blockLevel)
                    ret.Add(lstEle[curIdx]);
                else
                {
                    len = curIdx - startPos;
                    return ret;
                }
                curIdx++;
            }
            if (ret.Count > 0)
                len = curIdx - startPos;
            return ret;
        }

        /// <summary>
        /// One statement or block marker cut out by GetNextCodeLine; lstEleOrg keeps every token,
        /// blanks and comments included.
        /// </summary>
        public class CodeLine
        {
            public List<Element> lstEleOrg;
            public CodeLineType codeLineType;
            /// <summary>
            /// Set only for ControlBegin and ControlEnd lines, to the level of the brace, so a
            /// block's opening and closing lines share the same value; other lines keep 0.
            /// </summary>
            public int blockLevel;

            /// <summary>
            /// Builds a cleaned copy and leaves lstEleOrg untouched. The trailing trim has to run
            /// first so that, for ControlBegin and ControlEnd lines, the last element is the brace
            /// itself, which is then dropped before both ends are trimmed again.
            /// </summary>
            public List<Element> getEleLst()
            {
                List<Element> lst = new List<Element>();

                lst.AddRange(this.lstEleOrg);
                RemoveCmmt(lst);
                RemoveEndEmpty(lst);
                RemoveDoublcEmpty(lst);

                if (this.codeLineType == CodeLineType.ControlBegin
                    || this.codeLineType == CodeLineType.ControlEnd)
                    lst.RemoveAt(lst.Count - 1);
                RemoveEndEmpty(lst);
                RemoveBeginEmpty(lst);

                return lst;
            }

            /// <summary>
            /// For the tokens of "if (x) {" on a ControlBegin line this gives "if (x)".
            /// </summary>
            public string getCode()
            {
                StringBuilder sb = new StringBuilder();
                foreach (Element ele in this.getEleLst())
                {
                    sb.Append(ele.raw);
                }
                return sb.ToString();
            }

        }

        /// <summary>
        /// Statement is the first member and therefore the default value, which a line ending
        /// without a terminator or a brace keeps.
        /// </summary>
        public enum CodeLineType
        {
            Statement,
            ControlBegin,
            ControlEnd,
            /// <summary>
            /// メソッド呼出しで終わる文（例：createQueryPlan();）
            /// </summary>
            Method
        }


        /// <summary>
        /// 由Sql语句或者McSQL生成CodeLine集合
        /// </summary>
        /// <param name="lstEle"></param>
        /// <param name="startPos"></param>
        /// <param name="len"></param>
        /// <param name="langCfg"></param>
        /// <returns></returns>
        public static CodeLine GetNextCodeLine(List<Element> lstEle, int startPos, ref int len, LangConfig langCfg)
        {
            // Collects tokens from startPos until a statement ends. A terminator is included; the
            // line is a Method when the last non-blank, non-comment token before it is ")",
            // otherwise a Statement. A "}" that is the first token collected forms a ControlEnd
            // line. A "{" is included and ends a ControlBegin line unless it opens a lambda body.
            // len returns how many tokens were consumed.
            CodeLine cLd = new CodeLine();
            cLd.lstEleOrg = new List<Element>();

            int curIdx = startPos;

            while (curIdx < lstEle.Count)
            {
                Element ele = lstEle[curIdx];

                if (ele.tType == TokenType.LineTerminator)
                {
                    // 終端前の最後の要素が「)」ならメソッド呼出し文
                    Element last = cLd.lstEleOrg.LastOrDefault(e => e.tType != TokenType.Empty && e.tType != TokenType.LineComment
                        && e.tType != TokenType.BuildLineComment && e.tType != TokenType.MultiLineComment);
                    cLd.lstEleOrg.Add(lstEle[curIdx]);
                    cLd.codeLineType = (last != null && last.raw == ")") ? CodeLineType.Method : CodeLineType.Statement;
                    curIdx++;
                    break;
                }

                if (ele.raw == langCfg.BlockEnd)
                {
                    if (cLd.lstEleOrg.Count == 0)
                    {
                        cLd.lstEleOrg.Add(lstEle[curIdx]);
                        cLd.codeLineType = CodeLineType.ControlEnd;
                        cLd.blockLevel = ele.blockLevel;
                        curIdx++;
                        break;
                    }
                    else
                    {
                        // The brace is not consumed here, so the next call starts on it and
                        // returns it as a ControlEnd line.
                        cLd.codeLineType = CodeLineType.Statement;
                        break;
                    }
                }
                else if (ele.raw == langCfg.BlockStart)
                {
                    // A lambda body after "->" is copied whole into this line, so its inner
                    // terminators and braces do not end the statement.
                    if (isLamda(lstEle, curIdx))
                    {
                        int l = 0;
                        List<Element> lstE = GetBlockRange(lstEle, curIdx, ref l);
                        cLd.lstEleOrg.AddRange(lstE);
                        curIdx = curIdx + l;
                        continue;
                    }

                    cLd.lstEleOrg.Add(lstEle[curIdx]);
                    cLd.codeLineType = CodeLineType.ControlBegin;
                    cLd.blockLevel = ele.blockLevel;
                    curIdx++;
                    break;
                }
                else
                {
                    cLd.lstEleOrg.Add(lstEle[curIdx]);
                    curIdx++;
                }
            }

            // Every branch adds at least one token when startPos is inside the list, so null with
            // len 0 comes only from a startPos at or past its end.
            if (cLd.lstEleOrg.Count > 0)
            {
                len = curIdx - startPos;
                return cLd;
            }

            len = 0;
            return null;
        }

        /// <summary>
        /// Looks back from cur over Empty tokens only. It is true when the first other token is
        /// exactly "-&gt;", which ParseSplitComplexSymbol keeps as one symbol; a comment in between
        /// makes it false.
        /// </summary>
        public static bool isLamda(List<Element> lstEle, int cur)
        {
            int idx = cur - 1;
            while (idx >= 0)
            {
                var ele = lstEle[idx];
                if (ele.tType == TokenType.Empty)
                {
                    idx--;
                }
                else
                {
                    if (ele.raw == "->")
                    {
                        return true;
                    }
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Without ParseStructureFlg, the whole text goes straight to ParseWord. With it,
        /// ParsePrePrepare first cuts out comments, strings, special names, blanks and delimiters,
        /// and only the chunks left untyped are split into numbers and then words. The last element
        /// is kept in ele_p so the next call can continue an unfinished string or block comment.
        /// Empty input returns before ele_p is touched.
        /// </summary>
        public List<Element> Parse(string s, bool ParseStructureFlg, LangConfig langCfg)
        {
            List<Element> lstEle = new List<Element>();
            if (string.IsNullOrEmpty(s))
                return lstEle;

            if (!ParseStructureFlg)
            {
                lstEle = ParseWord(s, langCfg);
            }
            else
            {
                List<Element> lstEleTmp = ParsePrePrepare(s, langCfg);
                foreach (Element el_tmp in lstEleTmp)
                {
                    // 结构单词需额外解析
                    if (el_tmp.tType == TokenType.Init)
                    {
                        List<Element> lstEle_number = ParseNumber(el_tmp.raw);
                        foreach (Element el_number in lstEle_number)
                        {
                            // 结构单词需额外解析
                            if (el_number.tType == TokenType.Init)
                            {
                                lstEle.AddRange(ParseWord(el_number.raw, langCfg));
                            }
                            else
                                lstEle.Add(el_number);
                        }
                    }
                    else
                        lstEle.Add(el_tmp);
                }
            }

            // 保存语句的最后一个元素
            ele_p = lstEle[lstEle.Count - 1];
            return lstEle;
        }

        #region 语句预解析
        /// <summary>
        /// Splits a run of non-word characters at each level-2 delimiter taken from SQLLangCfg.
        /// Every '.' becomes its own SingleCharDelimitor, and the text between dots stays one
        /// Symbol: ")." gives ")" and ".", while "&lt;=" stays one Symbol. s needs at least one
        /// character.
        /// </summary>
        private List<Element> ParseSplitComplexSymbol(string s)
        {
            LangConfig langCfg = LangConfig.SQLLangCfg;

            int p = -1;
            int charBegin = 0;

            char c_p;
            char[] cs = s.ToCharArray();

            List<Element> lstEle = new List<Element>();

            var ele = new Element();
            ele.tType = TokenType.Symbol;
            lstEle.Add(ele);
            bool resetEleFlg = false;
            do
            {
                p++;
                resetEleFlg = false;
                c_p = cs[p];
                if (ele == null)
                {
                    ele = new Element();
                    ele.tType = TokenType.Symbol;
                    lstEle.Add(ele);

                    charBegin = p;
                }
                if (langCfg.IsSingleCharDelimitorLevel2(c_p))
                {
                    if (charBegin != p)
                    {
                        resetEleFlg = true;
                    }
                    else
                    {
                        ele.tType = TokenType.SingleCharDelimitor;
                        ele.raw = new string(cs, charBegin, p - charBegin + 1);
                        ele = null;
                        continue;
                    }
                }

                if (resetEleFlg)
                {
                    p--;
                    ele.raw = new string(cs, charBegin, p - charBegin + 1);
                    ele = null;
                }
            } while (p < cs.Length - 1);

            if ((ele != null) && (charBegin <= cs.Length - 1))
            {
                ele.raw = new string(cs, charBegin, cs.Length - charBegin);
            }

            return lstEle;
        }

        /// <summary>
        /// Each element runs from charBegin until a rule closes it. After that ele is null, and the
        /// next character starts a new Unknown element. A block comment or string that is not
        /// closed stays open to the end of the text with hasEndDelimit false.
        /// </summary>
        private List<Element> ParsePrePrepare(string s, LangConfig langCfg)
        {

            int p = -1;
            int charBegin = 0;

            char c;
            char[] cs = s.ToCharArray();

            List<Element> lstEle = new List<Element>();

            var ele = new Element();
            lstEle.Add(ele);

            // When the previous Parse call left a string or block comment open, the first element
            // inherits that type and scans for its closing marker from character 0.
            if (ele_p != null)
            {
                if (!ele_p.hasEndDelimit)
                {
                    if (ele_p.tType == TokenType.MultiLineComment
                        || ele_p.tType == TokenType.String)
                    {
                        ele.tType = ele_p.tType;
                    }
                }
            }

            bool resetEleFlg = false;
            do
            {
                p++;
                resetEleFlg = false;
                c = cs[p];
                if (ele == null)
                {
                    ele = new Element();
                    ele.tType = TokenType.Unknown;
                    lstEle.Add(ele);
                    charBegin = p;
                }

                if (ele.tType == TokenType.MultiLineComment)
                {
                    // Once the end marker is found, p moves onto its last character so the whole
                    // marker becomes part of the comment.
                    if ((c == langCfg.MLineCmmtECharArr[0]) && StringTools.CharArrayEquals(p, cs, langCfg.MLineCmmtECharArr))
                    {
                        p = p + langCfg.MLineCmmtECharArr.Length - 1;
                        ele.raw = new string(cs, charBegin, p - charBegin + 1);
                        ele.hasEndDelimit = true;
                        ele = null;
                    }
                }
                else if (ele.tType == TokenType.String)
                {
                    if (c == langCfg.Quote)
                    {
                        // With no escape character, a doubled quote stays inside the string, so
                        // 'it''s' is one element.
                        if (langCfg.StrEscChar == '\0')
                        {
                            if (cs.Length > (p + 1) && cs[p + 1] == langCfg.Quote)
                            {
                                p++; // 字符串中双写的quote一体，跳过后一个quote
                                continue;
                            }
                        }
                        else
                        {
                            // The character before is only checked when one exists; a string
                            // carried over from the previous call may begin with a quote.
                            if (p > 0 && cs[p - 1] == langCfg.StrEscChar)
                            {
                                continue;
                            }
                        }
                        ele.raw = new string(cs, charBegin, p - charBegin + 1);
                        ele.hasEndDelimit = true;
                        ele = null;
                    }
                }
                else if (ele.tType == TokenType.SpecailName)
                {
                    if (c == langCfg.SpecialNameChar)
                    {
                        ele.raw = new string(cs, charBegin, p - charBegin + 1);
                        ele = null;
                    }
                }
                else if (ele.tType == TokenType.Empty)
                {
                    // A blank run ends at the first non-blank character, and p steps back so that
                    // character is scanned again as the start of the next element.
                    if (!StringTools.IsBlankChar(c))
                    {
                        ele.raw = new string(cs, charBegin, p - charBegin);
                        p--;
                        ele = null;
                    }
                }
                else
                {
                    // 预处理Build行注释
                    if (!string.IsNullOrEmpty(langCfg.BuildLineComment))
                    {
                        // A marker that appears after other characters first closes the current
                        // element; on the next pass the marker is at charBegin and the branch
                        // applies. Line comments break out of the loop, and the code after it
                        // gives the element the rest of the text.
                        if (langCfg.BuildLineComment[0].Equals(c))
                        {
                            if (charBegin != p)
                            {
                                resetEleFlg = true;
                            }
                            else
                            {
                                ele.tType = TokenType.BuildLineComment;
                                break;
                            }
                        }
                    }

                    // 预处理行注释
                    if (!resetEleFlg && (c == langCfg.LineCmmtCharArr[0] && StringTools.CharArrayEquals(p, cs, langCfg.LineCmmtCharArr)))
                    {
                        if (charBegin != p)
                        {
                            resetEleFlg = true;
                        }
                        else
                        {
                            ele.tType = TokenType.LineComment;
                            break;
                        }
                    }
                    // 预处理块注释开始
                    if (!resetEleFlg && (cs[p] == langCfg.MLineCmmtSCharArr[0] && StringTools.CharArrayEquals(p, cs, langCfg.MLineCmmtSCharArr)))
                    {
                        if (charBegin != p)
                        {
                            resetEleFlg = true;
                        }
                        else
                        {
                            ele.tType = TokenType.MultiLineComment;
                            p = p + langCfg.LineCmmtCharArr.Length - 1;
                            continue;
                        }
                    }
                    // 预处理字符串开始
                    if (!resetEleFlg && (cs[p] == langCfg.Quote))
                    {
                        if (charBegin != p)
                        {
                            resetEleFlg = true;
                        }
                        else
                        {
                            ele.tType = TokenType.String;
                            continue;
                        }
                    }

                    // 预处理空格
                    if (!resetEleFlg && StringTools.IsBlankChar(c))
                    {
                        if (charBegin != p)
                        {
                            resetEleFlg = true;
                        }
                        else
                        {
                            ele.tType = TokenType.Empty;
                            continue;
                        }

                    }
                    // 预处理单字符分隔符
                    if (!resetEleFlg)
                    {
                        // Terminators and single-character delimiters become one-character
                        // elements at once; one that follows other characters first closes those.
                        if (c == langCfg.LineTerminator || langCfg.IsSingleCharDelimitor(c))
                        {
                            if (charBegin != p)
                            {
                                resetEleFlg = true;
                            }
                            else
                            {
                                if (cs[p] == langCfg.LineTerminator)
                                    ele.tType = TokenType.LineTerminator;
                                else
                                    ele.tType = TokenType.SingleCharDelimitor;

                                ele.raw = new string(cs, charBegin, p - charBegin + 1);
                                ele = null;
                                continue;
                            }
                        }
                    }
                    // 预处理特殊标识符
                    if (!resetEleFlg && (c == langCfg.SpecialNameChar))
                    {
                        if (charBegin != p)
                        {
                            resetEleFlg = true;
                        }
                        else
                        {
                            ele.tType = TokenType.SpecailName;
                            continue;
                        }
                    }
                    // p steps back so the character that caused the reset is processed again, with
                    // ele null, as the first character of a new element.
                    if (resetEleFlg)
                    {
                        p--;
                        ele.raw = new string(cs, charBegin, p - charBegin + 1);
                        ele = null;
                    }
                }
            } while (p < cs.Length - 1);

            // Whatever element is still open when the text runs out, such as a line comment, an
            // unclosed string or a trailing word, takes the remaining characters.
            if ((ele != null) && (charBegin <= cs.Length - 1))
            {
                ele.raw = new string(cs, charBegin, cs.Length - charBegin);
            }

            return lstEle;
        }
        #endregion
    }
}
