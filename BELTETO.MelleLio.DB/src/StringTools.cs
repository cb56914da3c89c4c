/*
 * Static text helpers for code and report generation. CSV text is split into rows by ParseCsv,
 * which calls ParseCsvLine again and again with a shared position that each call moves to the
 * start of the next record, or sets to -1 at the end. The PaddingTab overloads all lead to the
 * single-string PaddingTab, which measures display width through LenB, IsZenkaku and optionally
 * RemoveHtmlTags, and pads to 4-column tab stops. ReadAllText and ReadAllLines read a file's
 * bytes, let the GetEncoding byte heuristics choose an Encoding, and decode with it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace BELTETO.MelleLio.DB
{
    public class StringTools
    {
        /// <summary>
        /// Entries that are null, empty or only whitespace are dropped before joining, so no
        /// doubled delimiters appear; ("\n", "a", "", "b") gives "a\nb".
        /// </summary>
        public static string JoinLines( string delimit, params string[] values) {
            return string.Join(delimit, values.Where(s =>!string.IsNullOrWhiteSpace(s)));
        }

        /// <summary>
        /// Returns an empty string on the first call and clears the caller's flag, then returns s
        /// on every later call; used as a separator, it puts s before each item but the first.
        /// </summary>
        public static string GetFirstStr(ref bool firstFlg, string s)
        {
            if (firstFlg)
            {
                firstFlg = false;
                return string.Empty;
            }
            else
            {
                return s;
            }
        }

        /// <summary>
        /// Only "true" in any casing, or "1", gives true; null and every other text give false.
        /// </summary>
        public static bool ConvertBool(string s)
        {
            if (string.Equals(s, "TRUE", StringComparison.OrdinalIgnoreCase)) return true;
            if (string.Equals(s, "1", StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }
        public static string[] ParseCsvLine(string line, ref int pos)
        {
            return ParseCsvLine(line,',',ref pos);
        }
        /// <summary>
        /// Parses one record starting at pos and returns its fields. On return, pos holds the index
        /// where the next record begins, or -1 when the input has no more records. Quote characters
        /// switch quoted mode and are not kept. Inside quoted mode, delimiters and line breaks stay
        /// in the field.
        /// </summary>
        public static string[] ParseCsvLine(string line, char delimiter ,ref int pos)
        {
            List<string> list = new List<string>();

            bool blnQuoteMode = false;
            bool lineEnded = false;
            string strTmp = string.Empty;
            // If pos is already at or past the end, the loop does not run, and the method returns
            // one empty field with pos set to -1.
            for (int i = pos; i < line.Length; i++)
            {
                char ch = line[i];
                if (ch == '"')
                {
                    if (blnQuoteMode)
                    {
                        // The bounds check lets a closing quote at the very end of the input be
                        // read without peeking past the end.
                        if (i < line.Length - 1)
                        {
                            if (line[i + 1] == '"')
                            {
                                // A doubled quote inside quoted mode gives one literal quote, and
                                // both characters are consumed.
                                strTmp += ch;
                                i++;
                                continue;
                            }
                        }
                    }

                    // Any other quote toggles the mode, even in the middle of a field: a"b,c"d
                    // gives the single field ab,cd.
                    blnQuoteMode = !blnQuoteMode;
                    continue;
                }

                if ((ch == delimiter) && (!blnQuoteMode))
                {
                    list.Add(strTmp);
                    strTmp = string.Empty;
                    continue;
                }

                // A CR or LF outside quotes ends the record. A CR followed by LF is consumed as
                // one break, so pos skips both characters.
                if ( (ch == '\r' || ch == '\n') && !blnQuoteMode)
                {
                    pos = i + 1;
                    if (ch == '\r' && i < line.Length -1)
                    {
                        if(line[i+1] == '\n')
                        {
                            pos++;
                        }
                    }
                    // A break that is the last character of the input leaves nothing to parse.
                    // Setting -1 here stops ParseCsv from adding an extra row holding one empty
                    // field.
                    if (pos == line.Length)
                    {
                        pos = -1;
                    }
                    lineEnded = true;
                    break;
                }
                strTmp += ch;
            }
            // The last field is always added, so an empty line or input still gives one
            // empty-string field.
            list.Add(strTmp);

            // Reaching the end of the input without a line break means no record follows.
            if (!lineEnded)
            {
                pos = -1;
            }

            return list.ToArray();
        }


        /// <summary>
        /// Collects records until ParseCsvLine sets pos negative. For example, "a,b\r\nc" gives
        /// [["a","b"],["c"]], and an empty string gives one row holding one empty field.
        /// </summary>
        public static List<string[]> ParseCsv( string s,char delimiter)
        {

            List<string[]> result = new List<string[]>();
            string[] xx;
            int pos = 0;
            do{
                xx = ParseCsvLine( s,delimiter,ref pos);
                result.Add(xx);
            }
            while( pos >= 0);

            return result;
        }

        /// <summary>
        /// Drops the first underscore segment, lowercases the second and capitalizes each later
        /// one: "T_USER_NAME" gives "userName".
        /// </summary>
        public static string GetVarNm(string tbl_nm)
        {
            string varNm = null;
            string[] nmArr = tbl_nm.Split('_');
            for (int k = 1; k < nmArr.Length; k++)
            {

                if (k == 1)
                {
                    varNm = nmArr[k].ToLower();
                }
                else
                {
                    varNm = varNm + char.ToUpper(nmArr[k][0]) + nmArr[k].Substring(1).ToLower();
                }
            }
            // With no underscore the loop adds nothing, so the whole name is capitalized instead
            // ("user" gives "User"). "X_" gives an empty segment, so it falls back to "X_".
            if (String.IsNullOrEmpty(varNm))
            {
                varNm = char.ToUpper(tbl_nm[0]) + tbl_nm.Substring(1).ToLower();
            }
            return varNm;
        }

        public static string Slice(string s, int from,bool rtnSrcWhenNoPart = true) {
            return Slice(s, from,0,rtnSrcWhenNoPart);
        }

        /// <summary>
        /// Joins underscore segments from position from to position to, both 1-based and inclusive;
        /// to at 0 or past the count means the last segment. Slice("A_B_C_D", 2, 3) gives "B_C".
        /// </summary>
        public static string Slice(string s,int from,int to,bool rtnSrcWhenNoPart = true)
        {
            if (string.IsNullOrEmpty(s)) return s;
            string ret = "";
            string[] arr = s.Split('_');
            // When from is past the segment count, the result is the source or an empty string,
            // depending on the flag.
            if( arr.Length < from)
            {
                if (rtnSrcWhenNoPart) return s;
                else return string.Empty;
            }
            if( to == 0 || to > arr.Length)
            {
                to = arr.Length;
            }

            for ( int i = from -1; i <= to -1 ;i++)
            {
                // ConcatWith skips empty segments, so empty parts disappear from the result:
                // "A__B" sliced from 1 gives "A_B".
                ConcatWith(ref ret, "_", arr[i]);
            }
            return ret;
        }

        public static string indent(string src,int toIndent)
        {
            return indent(src, toIndent, 1, 1);
        }

        /// <summary>
        /// Shifts a block so that its smallest leading-tab count becomes toIndent. The first pass
        /// takes the tab count of line baseLineNo, counting lines from 1 and splitting on "\n",
        /// then lowers it to the minimum over the later lines. Lines before the base line are not
        /// measured, and an empty later line counts as zero tabs.
        /// </summary>
        public static string indent(string src,int toIndent,int baseLineNo ,int fromLineNo = 1)
        {
            int i = -1;
            string sIndent;
            string[] arrSrc = src.Split('\n');
            string s;

            int ix = 0;
            foreach( string ss in arrSrc)
            {
                ix++;
                s = ss.TrimStart('\t');

                if (i == -1 && ix == baseLineNo)
                {
                    i = ss.Length - s.Length;
                    continue;
                }
                else if (ix > baseLineNo && ss.Length - s.Length < i)
                {
                    i = ss.Length - s.Length;
                }
            }
            // A base line past the end of the text leaves nothing measured, so the text is
            // returned unchanged.
            if (i == -1) return src;

            ix = 0;

            // The second pass runs only when the measured indent differs from the target. Lines
            // before fromLineNo are kept as they are.
            if (i != -1 && i != toIndent)
            {
                int fi = toIndent - i;
                sIndent = string.Empty;
                if (fi > 0) sIndent = new string('\t', fi);

                foreach (string ss in arrSrc)
                {
                    ix++;
                    if (ix >= fromLineNo)
                    {
                        if (fi > 0)
                        {
                            s = sIndent + ss;
                        }
                        else
                        {
                            // Removes the first -fi characters. For measured lines these are tabs,
                            // because -fi is at most the measured minimum. For example, a minimum
                            // of 2 tabs with toIndent 1 removes one leading tab.
                            s = ss.Substring(-fi);
                        }
                    }
                    else
                    {
                        s = ss;
                    }

                    if (ix == 1)
                    {
                        // The text is rebuilt line by line with "\n". Any "\r" stays at the end of
                        // its line because splitting was on "\n" only.
                        src = s;
                    }
                    else
                    {
                        src = src + "\n" + s;
                    }

                }
            }
            return src;

        }

        public static string ConvertToFullWidth(string input)
        {
            StringBuilder sb = new StringBuilder(input.Length);
            foreach (char c in input)
            {
                if (c >= '!' && c <= '~')  // 半角の範囲をチェック
                {
                    // Printable ASCII from '!' to '~' maps to the full-width forms block by adding
                    // 0xFEE0, so 'A' (0x41) becomes 0xFF21. The space is not in the range and is
                    // left as it is.
                    sb.Append((char)(c + 0xFEE0));  // 全角に変換
                }
                else
                {
                    sb.Append(c); // 変換対象外の文字はそのまま追加
                }
            }
            return sb.ToString();
        }


        public static string ConvertToHalfWidth(string input)
        {
            StringBuilder sb = new StringBuilder(input.Length);
            foreach (char c in input)
            {
                // 全角範囲（！～～）を半角に変更
                if (c >= '！' && c <= '～')  // 全角の範囲
                {
                    sb.Append((char)(c - 0xFEE0));  // 半角に変換
                }
                else
                {
                    sb.Append(c); // 変換対象外の文字はそのまま追加
                }
            }
            return sb.ToString();
        }

        public static bool IsZenkaku(string str)
        {
            if (str == null)
            {
                return false;
            }
            // True when no character falls in the class of ASCII space to tilde or the half-width
            // katakana block. An empty string therefore gives true, and any single half-width
            // character in a longer string gives false.
            return !Regex.IsMatch(str, @"[ -~｡-ﾟ]");
        }

        /// <summary>
        /// Counts 2 for each character IsZenkaku accepts and 1 for the rest. Control characters
        /// such as tab are outside the half-width class, so they count 2. "Aあ" gives 3.
        /// </summary>
        public static int LenB(string str,bool removeHtmlTagFlg= false)
        {
            if (string.IsNullOrEmpty(str))
            {
                return 0;
            }
            int length = 0;
            if (removeHtmlTagFlg) str = RemoveHtmlTags(str);
            foreach (char c in str)
            {
                if (IsZenkaku(c.ToString() ))
                {
                    length += 2;
                }
                else
                {
                    length += 1;
                }
            }
            return length;
        }

        /// <summary>
        /// Reads the arguments as repeated triples of string, bool flag for tag removal, and int
        /// width; ("Id", false, 3, "Name", true, 4) pads both columns. A non-string in a string
        /// slot becomes null, and a wrong type in the other slots throws on the cast.
        /// </summary>
        public static string PaddingTab3(params object[] strIntArr)
        {

            int ix = 0;

            List<string> strList = new List<string>() ;
            List<bool> htmlFlgList = new List<bool>();
            List<int> numList = new List<int>() ;

            foreach (object a in strIntArr)
            {
                if (ix % 3 == 0)
                {
                    strList.Add( a as string );
                }
                else if (ix % 3 == 1)
                {
                    htmlFlgList.Add( (bool)a);
                }
                else
                {
                    numList.Add((int)a);
                }
                ix++;
            }

            return PaddingTab(strList.ToArray(), htmlFlgList.ToArray(), numList.ToArray());
        }

        /// <summary>
        /// Reads the arguments as pairs of string and width. The padding that follows uses no tag
        /// removal.
        /// </summary>
        public static string PaddingTab2(params object[] strIntArr)
        {

            int ix = 0;

            List<string> strList = new List<string>();
            List<int> numList = new List<int>();

            foreach (object a in strIntArr)
            {
                if (ix % 2 == 0)
                {
                    strList.Add(a as string);
                }
                else
                {
                    numList.Add((int)a);
                }
                ix++;
            }

            return PaddingTab( strList.ToArray(), numList.ToArray());
        }

        public static string PaddingTab(string[] s,bool[] htmlFlg,int[] num)
        {

            return PaddingTab(s, htmlFlg, num, 0);


        }
        /// <summary>
        /// Pads each string to its own width num[i]. Strings with no width are appended as they
        /// are, and a missing or short flag array means tags are not removed. beginPos is added to
        /// every column's measured length and does not build up from column to column.
        /// </summary>
        public static string PaddingTab(string[] s, bool[] htmlFlg, int[] num , int beginPos)
        {
            string ret = string.Empty;

            for (int i = 0; i < s.Length; i++)
            {
                if (i < num.Length)
                {
                    if (htmlFlg == null || i >= htmlFlg.Length)
                    {
                        ret += PaddingTab(s[i], num[i], beginPos);
                    }
                    else
                    {
                        ret += PaddingTab(s[i], num[i], beginPos, htmlFlg[i]);
                    }
                }
                else
                {
                    ret += s[i];
                }
            }
            return ret;
        }

        public static string PaddingTab(string[] s ,int[] num)
        {

            return PaddingTab(s, num, 0);


        }
        public static string PaddingTab(string[] s, int[] num, int beginPos)
        {

            return PaddingTab(s,null,num, beginPos);


        }
        public static string PaddingTab(string s,int num,bool removeHtmlTagFlg = false)
        {
            return PaddingTab(s, num, 0, removeHtmlTagFlg);
        }

        public static string RemoveHtmlTags(string input)
        {
            // The lazy pattern removes each <...> tag found on one line. '.' does not match a
            // newline, so a tag that spans lines stays.
            return System.Text.RegularExpressions.Regex.Replace(input, @"<.*?>", string.Empty);
        }

        /// <summary>
        /// Pads s to num tab stops of 4 columns each, measuring display width with LenB plus
        /// beginPos.
        /// </summary>
        public static string PaddingTab(string s,int num,int beginPos ,bool removeHtmlTagFlg = false)
        {
            int numChars = num * 4;

            if (s == null)
            {
                s = string.Empty;
            }

            // 文字列の右端の半角スペースを取り除く
            s = s.TrimEnd(System.Array.Empty<char>());

            int len = LenB(s, removeHtmlTagFlg)  + beginPos;
            // Text already at or past the column still gets one tab, so the next column is always
            // separated.
            if (len >= numChars)
            {
                return s + "\t";
            }
            // The tab count rounds the remaining columns up to whole tabs. For "Hello" with num 3,
            // 12 - 5 = 7 and ceil(7/4) gives 2 tabs, so the next text starts at column 12.
            return s + string.Concat(Enumerable.Repeat("\t", ((int)Math.Ceiling((double)((numChars - len)) / 4))));
        }


        /// <summary>
        /// Returns the first argument that is neither null nor empty. If there is none, it returns
        /// the last argument, which may be null or empty; a null array gives null.
        /// </summary>
        public static string Coalesce( params string[] args) {
            if (args == null)
            {
                return null;
            }

            foreach (string a in args)
            {
                if (!String.IsNullOrEmpty(a))
                {
                    return a;
                }
            }

            return args[args.Length - 1];
        }

        public static string ToFirstUpper(string s)
        {
            return new string ( char.ToUpper(s[0]),1) + s.Substring(1);
          
        }

        public static string ToProperCase(string text,bool removeUnderBar = false)
        {
            if (String.IsNullOrEmpty(text))
            { 
                return text;
            }
            // The whole text is lowercased first, so existing capitals inside words are lost.
            // Title-casing follows the current culture's rules.
            text = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(text.ToLower());

            if (removeUnderBar)
            {
                text = text.Replace("_", "");
            }

            return text;
        }

        public static string ToFirstLower(string s)
        {
            return "" + char.ToLower(s[0]) + s.Substring(1);

        }

        public static bool IsEqual(string s1, string s2)
        {
            // Treats null and empty as equal to each other. Non-empty strings are compared
            // ordinally, ignoring case.
            if (string.IsNullOrEmpty(s1) && string.IsNullOrEmpty(s2)) return true;
            if ( !string.IsNullOrEmpty(s1) && !string.IsNullOrEmpty(s2)  && string.Equals(s1,s2,StringComparison.OrdinalIgnoreCase)) return true;

            return false;
        }

        public static bool IsBlankChar(char c)
        {
            if (c == ' ' || c == '\t')
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tests whether chArrT appears in chArrS at index start. The length check stops the loop
        /// from reading past the end of chArrS.
        /// </summary>
        public static bool CharArrayEquals(int start, char[] chArrS, char[] chArrT)
        {
            if (start + chArrT.Length > chArrS.Length)
            {
                return false;
            }

            for (int i = 0; i < chArrT.Length; i++)
            {
                if (chArrT[i] != chArrS[start + i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Removes at most one trailing copy of trimStr. EndsWith with a string argument compares
        /// using the current culture.
        /// </summary>
        public static string TrimEnd(string s, string trimStr)
        {

            if (s.EndsWith(trimStr))
            {
                s = s.Substring(0, s.Length - trimStr.Length);
            }

            return s;
        }



        /// <summary>
        /// Counts of zero or less add no lines. The lines use Environment.NewLine, so the result
        /// depends on the platform.
        /// </summary>
        public static string AddEmptyLine(string text, int beginEmptyLNum, int endEmptyLNum)
        {
            string s_beginempty = string.Empty;

            if (beginEmptyLNum > 0)
            {
                s_beginempty = string.Concat(Enumerable.Repeat(Environment.NewLine, beginEmptyLNum));
            }

            string s_endempty = string.Empty;
            if (endEmptyLNum > 0)
            {
                s_endempty = string.Concat(Enumerable.Repeat(Environment.NewLine, endEmptyLNum));
            }

            return s_beginempty + text + s_endempty;

        }

        public static string ConcatWith2(string s1, string delimiter, string s2, string appendStr = "")
        {
            string s = s1;
            ConcatWith(ref s, delimiter, s2, appendStr);
            return s;
        }

        /// <summary>
        /// An empty s2 leaves s1 unchanged. An empty s1 takes s2 with no delimiter and no suffix.
        /// Only when both are non-empty are the delimiter and appendStr used: ("a", ",", "b", ";")
        /// gives "a,b;".
        /// </summary>
        public static void ConcatWith(ref string s1, string delimiter, string s2, string appendStr = "")
        {
            if (string.IsNullOrEmpty(s2))
            {
                return;
            }

            if (string.IsNullOrEmpty(s1))
            {
                s1 = s2;
                return;
            }
            s1 = s1 + delimiter + s2 + appendStr;
        }

        /// <summary>
        /// Evaluated lazily. Quotes are always doubled, but the value is wrapped only when it
        /// contains a comma, LF or quote.
        /// </summary>
        public static IEnumerable<string> DoubleQuote(IEnumerable<string> items)
        {
            // The wrap test runs on text whose quotes are already doubled, so a"b becomes "a""b"
            // with the outer quotes added.
            return
            items
                .Select(i => i.Replace("\"", "\"\""))
                .Select(i => i.Contains(",") || i.Contains("\n") || i.Contains("\"") ? "\"" + i + "\"" : i)
                ;
        }

        /// <summary>
        /// Null or empty input is returned unchanged, even when forceFlg is set, so an empty value
        /// never becomes a pair of quotes.
        /// </summary>
        public static string DoubleQuote(string s, bool forceFlg)
        {
            if (String.IsNullOrEmpty(s)) return s;

            string s_new = s.Replace("\"", "\"\"");
            if (forceFlg)
            {
                return "\"" + s_new + "\"";
            }

            if (!s_new.Contains(",") && !s_new.Contains("\n") && !s_new.Contains("\""))
            {
                return s_new;
            }

            return "\"" + s_new + "\"";
        }

        /// <summary>
        /// Excelの仕様に合わせます。
        ///  なのでdbnull とstringのみが、特別対応
        /// dbnull → ""
        /// string → ""
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string DoubleQuote(object org , string s)
        {
            // Only the type of org is checked: string values are always wrapped, and other values
            // are wrapped only when their text needs it. s is the text that is written out.
            if (org is string)
            {
                return DoubleQuote(s, true);
            }

            return DoubleQuote(s, false);

        }

        /// <summary>
        /// Excelの仕様に合わせます。
        ///  なのでdbnull とstringのみが、特別対応
        /// dbnull → ""
        /// string → ""
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string DoubleQuote_Excel(object org, string s,bool displayPriorityFlg)
        {
            // displayPriorityFlg chooses the given display text s over org.ToString(). String
            // values are always wrapped, and other types are wrapped only when needed.
            if (org is string)
            {
                if (displayPriorityFlg) return DoubleQuote(s, true);
                if (org == null) return DoubleQuote(string.Empty, true);
                return DoubleQuote(org.ToString(), true);
            }
            if (displayPriorityFlg) return DoubleQuote(s, false);
            // For a null org this returns an empty string, because DoubleQuote returns empty input
            // unchanged.
            if (org == null) return DoubleQuote(string.Empty, true);

            return DoubleQuote(org.ToString(), false);
        }


        /// <summary>
        /// Guesses an encoding in stages, each of which can return early. First, control-range
        /// bytes are screened and UTF-16 may be returned. Next, pure 7-bit text with no ESC gives
        /// ASCII. Then ESC sequences give code page 50220. Last, lead and trail byte pairs are
        /// counted for three multibyte schemes and the highest count wins. An empty array gives
        /// ASCII.
        /// </summary>
        public static Encoding GetEncoding(byte[] bytes)
        {
            int bytesLength = bytes.Length;
            byte b1;
            byte b2;
            byte b3;
            byte b4;
            Boolean UNICODE_FLAG = false;

            for (int i = 0; i < bytesLength; i++)
            {

                b1 = bytes[i];
                if (b1 <= 0x06 || b1 == 0x7F || b1 == 0xFF)
                {

                    // 'UNICODE'
                    // 0x06 and 0x7F are masy control characters hat heldom occure in Japanese text.
                    // 0x FF is invalid character for UTF-8. So it is not single byte character.
                    UNICODE_FLAG = true;
                    // The first zero byte followed by a byte up to 0x7F returns UTF-16
                    // little-endian (Encoding.Unicode) at once.
                    if (b1 == 0x00 && i < bytesLength - 1 && bytes[i + 1] <= 0x7F)
                    {
                        // weak 'UNICODE' decision

                        return Encoding.Unicode;
                    }
                }
            }
            // Control bytes with no such zero pair give null, so callers get no encoding.
            if (UNICODE_FLAG)
            {
                // return Default Encoding

                return null;
            }
            Boolean SJIS_DECTECT = true;
            for (int i = 0; i < bytesLength; i++)
            {

                b1 = bytes[i];
                if (b1 == ESC || 0x80 <= b1)
                {

                    // 'Not ASCII'
                    SJIS_DECTECT = false;
                    break;
                }
            }
            if (SJIS_DECTECT)
            {

                // 'ASCII'

                return Encoding.ASCII;
            }
            // The bound i < length - 2 keeps b3 in range; the longer escape checks below test the
            // length again before reading further bytes.
            for (int i = 0; i < bytesLength - 2; i++)
            {

                b1 = bytes[i];
                b2 = bytes[i + 1];
                b3 = bytes[i + 2];
                if (b1 == ESC)
                {

                    // ISO-2022-JPでの文字コード範囲による判定方法を取る。

                    if (b2 == 0x24 && b3 == 0x40)
                    {
                        return Encoding.GetEncoding(50220);
                    }
                    else if (b2 == 0x24 && b3 == 0x42)
                    {
                        return Encoding.GetEncoding(50220);
                    }
                    else if (b2 == 0x28)
                    {
                        if (b3 == 0x42 || b3 == 0x4A)
                        {
                            return Encoding.GetEncoding(50220);
                        }
                    }
                    if (b2 == 0x28 && b3 == 0x49)
                    {
                        return Encoding.GetEncoding(50220);
                    }
                    if (i < bytesLength - 3)
                    {
                        b4 = bytes[i + 3];
                        if (b2 == 0x24 && b3 == 0x28 && b4 == 0x44)
                        {
                            return Encoding.GetEncoding(50220);
                        }
                        else if (i < bytesLength - 5 && b2 == 0x26 && b3 == 0x40 && b4 == ESC && bytes[i + 4] == 0x24 && bytes[i + 5] == 0x42)
                        {// 'JIS X 0213' 2000

                            return Encoding.GetEncoding(50220);
                        }
                    }
                }
            }
            int SJIS_cnt = 0;
            int EUC_cnt = 0;
            int UTF8_cnt = 0;
            // Each matching pair adds 2 and skips its trail byte, so that byte is not read again
            // as a lead byte.
            for (int i = 0; i < bytesLength - 1; i++)
            {

                b1 = bytes[i];
                b2 = bytes[i + 1];
                if (((0x81 <= b1 && b1 <= 0x9F) || (0xE0 <= b1 && b1 <= 0xFC)) && ((0x40 <= b2 && b2 <= 0x7E) || (0x80 <= b2 && b2 <= 0xFC)))
                {

                    // SJIS_C 
                    SJIS_cnt += 2;
                    i++;
                }
            }
            // Besides two-byte pairs, a 0x8F prefix followed by two high bytes counts as a
            // three-byte sequence.
            for (int i = 0; i < bytesLength - 1; i++)
            {

                b1 = bytes[i];
                b2 = bytes[i + 1];
                if (((0xA1 <= b1 && b1 <= 0xFE) && (0xA1 <= b2 && b2 <= 0xFE)) || (b1 == 0x8E && (0xA1 <= b2 && b2 <= 0xDF)))
                {

                    // EUC_C
                    // EUC_KANA
                    EUC_cnt += 2;
                    i++;
                }
                else if (i < bytesLength - 2)
                {
                    b3 = bytes[i + 2];
                    if (b1 == 0x8F && (0xA1 <= b2 && b2 <= 0xFE) && (0xA1 <= b3 && b3 <= 0xFE))
                    {
                        // EUC_C
                        EUC_cnt += 3;
                        i += 2;
                    }
                }
            }
            // Only two- and three-byte sequences are counted; a leading byte-order mark EF BB BF
            // counts as one three-byte sequence.
            for (int i = 0; i < bytesLength - 1; i++)
            {

                b1 = bytes[i];
                b2 = bytes[i + 1];
                if ((0xC0 <= b1 && b1 <= 0xDF) && (0x80 <= b2 && b2 <= 0xBF))
                {

                    // UTF-8 
                    UTF8_cnt += 2;
                    i++;
                }
                else if (i < bytesLength - 2)
                {
                    b3 = bytes[i + 2];
                    if ((0xE0 <= b1 && b1 <= 0xEF) && (0x80 <= b2 && b2 <= 0xBF) && (0x80 <= b3 && b3 <= 0xBF))
                    {

                        // UTF-8 
                        UTF8_cnt += 3;
                        i += 2;
                    }
                }
            }
            // Does SJIS win, or EUC win?
            if (EUC_cnt > SJIS_cnt && EUC_cnt > UTF8_cnt)
            {

                return Encoding.GetEncoding(51932);
            }
            else if (SJIS_cnt > EUC_cnt && SJIS_cnt > UTF8_cnt)
            {

                return Encoding.GetEncoding(932);
            }
            else if (UTF8_cnt > EUC_cnt && UTF8_cnt > SJIS_cnt)
            {
                return Encoding.UTF8;
            }

            // Default Encoding
            return new UTF8Encoding(false);
        }

        /// <summary>
        /// The escape byte that starts ISO-2022-JP shift sequences, and that rules out the
        /// plain-ASCII result.
        /// </summary>
        const byte ESC = 0x1b;

        /// <summary>
        /// Reads the whole file into memory so that detection sees all of its content.
        /// </summary>
        public static Encoding GetEncoding(FileInfo fi)
        {
            return GetEncoding(System.IO.File.ReadAllBytes(fi.FullName));
        }

        public static string ReadAllText(string fileNm)
        {
            // The whole file is read at once, and the encoding is chosen from all of its bytes.
            byte[] buffer = System.IO.File.ReadAllBytes(fileNm);

            Encoding enc = GetEncoding(buffer);

            // GetString does not strip a byte-order mark, so a leading U+FEFF is dropped here.
            return enc.GetString(buffer).TrimStart('\uFEFF');
        }

        public static string[] ReadAllLines(string fileNm)
        {
            byte[] buffer = System.IO.File.ReadAllBytes(fileNm);

            Encoding enc = GetEncoding(buffer);

            string s = enc.GetString(buffer);

            // Splits only on CRLF, so a file that uses LF alone comes back as one element. Unlike
            // ReadAllText, a leading U+FEFF stays on the first line.
            return s.Split(new string[] { "\r\n" }, StringSplitOptions.None);
        }




    }
}
