/*
 * Holds the lexical settings that Phase reads while tokenizing: comment markers, string quote and
 * escape characters, statement terminator, one-character delimiters, block markers, reserved words
 * and reserved method names. CreateSQLLangCfg and CreateQueryMcLangCfg build the two shown
 * configurations, and SQLLangCfg caches one SQL instance. The comment strings are also copied into
 * char arrays that only these two factories fill. A config built any other way keeps those arrays
 * null, yet ParsePrePrepare indexes them.
 */
using System;
using System.Collections.Generic;

namespace BELTETO.MelleLio.DB.SQLParse
{
    /// <summary>
    /// 语言控制类
    /// </summary>
    public class LangConfig
    {
        /// <summary>
        /// 关键字忽略大小写
        /// </summary>
        public bool ignoreCase = false;
        /// <summary>
        /// Build行注释标志
        /// </summary>
        public string BuildLineComment;
        /// <summary>
        /// 行注释标志
        /// </summary>
        public string LineComment;

        /// <summary>
        /// 块注释开始标志
        /// </summary>
        public string MultiLineCommentStart;
        /// <summary>
        /// 块注释结束标志
        /// </summary>
        public string MultiLineCommentEnd;

        /// <summary>
        /// 程序块起始符
        /// </summary>
        public string BlockStart;
        /// <summary>
        /// 程序块结束符
        /// </summary>
        public string BlockEnd;

        /// <summary>
        /// 单字符分隔符
        /// </summary>
        public string SingleCharDelimitor = "{}()[],:";

        /// <summary>
        /// 第二层单字符分隔符
        /// </summary>
        public string Leve2SingleCharDelimitor = ".";

        private char[] _LineCmmtCharArr = null;
        public char[] LineCmmtCharArr { get { return _LineCmmtCharArr; } }

        private char[] _MLineCmmtSCharArr = null;
        public char[] MLineCmmtSCharArr { get { return _MLineCmmtSCharArr; } }

        private char[] _MLineCmmtECharArr = null;
        public char[] MLineCmmtECharArr { get { return _MLineCmmtECharArr; } }

        /// <summary>
        /// 字符串起始符
        /// </summary>
        public char Quote;
        /// <summary>
        /// 字符串中转义字符
        /// </summary>
        public char StrEscChar;
        /// <summary>
        /// 语句终止符
        /// </summary>
        public char LineTerminator;
        /// <summary>
        /// 特殊标识符起始符
        /// </summary>
        public char SpecialNameChar;

        // 单字符分隔符
        public bool IsSingleCharDelimitor(char c)
        {
            // True when c occurs anywhere in SingleCharDelimitor. With the default set, a '(' or
            // ',' becomes its own token in ParsePrePrepare, but a '.' does not.
            if (SingleCharDelimitor.IndexOf(c) > -1)
            {
                return true;
            }
            return false;
        }

        // 第二层单字符分隔符
        public bool IsSingleCharDelimitorLevel2(char c)
        {
            // ParseSplitComplexSymbol calls this, always on SQLLangCfg, to cut a symbol run such
            // as ")." into ")" and ".".
            if (Leve2SingleCharDelimitor.IndexOf(c) > -1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 保留字列表
        /// </summary>
        public List<string> ReservedWords = new List<string>();

        /// <summary>
        /// 保留词前面带有 '.'的方法名称
        /// </summary>
        public Dictionary<string, string> ReservedMethodDict = new Dictionary<string, string>();

        /// <summary>
        /// Built on the first read and returned every time after that. Because this one instance is
        /// shared, changes to its public fields or lists reach every later reader.
        /// </summary>
        private static LangConfig _SQLLangCfg = null;
        public static LangConfig SQLLangCfg
        {
            get
            {
                if (_SQLLangCfg == null)
                {
                    _SQLLangCfg = CreateSQLLangCfg();
                }
                return _SQLLangCfg;
            }
        }

        public static LangConfig CreateSQLLangCfg()
        {
            // StrEscChar stays '\0', so ParsePrePrepare reads two quotes in a row inside a string
            // as one quote. BlockStart and BlockEnd stay null, so no token matches a block marker.
            // No reserved words or methods are loaded.
            LangConfig cfg = new LangConfig()
            {
                ignoreCase = true,
                LineComment = "--",
                MultiLineCommentStart = "/*",
                MultiLineCommentEnd = "*/",
                Quote = '\'',
                SpecialNameChar = '"'
            };

            // The arrays can only be taken after the initializer has set the strings they copy.
            cfg._LineCmmtCharArr = cfg.LineComment.ToCharArray();
            cfg._MLineCmmtSCharArr = cfg.MultiLineCommentStart.ToCharArray();
            cfg._MLineCmmtECharArr = cfg.MultiLineCommentEnd.ToCharArray();
            cfg.LineTerminator = ';';


            return cfg;
        }

        public static LangConfig CreateQueryMcLangCfg()
        {
            // '@' opens a build-line comment, and ParsePrePrepare compares only its first
            // character. Braces mark blocks for setBlockLevel and GetNextCodeLine. SpecialNameChar
            // and StrEscChar stay '\0'.
            LangConfig cfg = new LangConfig()
            {
                ignoreCase = true,
                BuildLineComment = "@",
                LineComment = "//",
                MultiLineCommentStart = "/*",
                MultiLineCommentEnd = "*/",
                Quote = '\"',
                BlockStart = "{",
                BlockEnd = "}"
            };

            cfg._LineCmmtCharArr = cfg.LineComment.ToCharArray();
            cfg._MLineCmmtSCharArr = cfg.MultiLineCommentStart.ToCharArray();
            cfg._MLineCmmtECharArr = cfg.MultiLineCommentEnd.ToCharArray();
            cfg.LineTerminator = ';';

            // 加载java语言保留字
            cfg.ReservedWords.Add("import");
            // ParseWord checks these with List.Contains, an exact, case-sensitive match. Matching
            // words get TokenType.ReservedWord instead of Word.
            cfg.ReservedWords.Add("package");
            cfg.ReservedWords.Add("class");
            cfg.ReservedWords.Add("interface");
            cfg.ReservedWords.Add("super");
            cfg.ReservedWords.Add("this");
            cfg.ReservedWords.Add("const");
            cfg.ReservedWords.Add("enum");
            cfg.ReservedWords.Add("protected");
            cfg.ReservedWords.Add("private");
            cfg.ReservedWords.Add("public");
            cfg.ReservedWords.Add("implements");
            cfg.ReservedWords.Add("extends");
            cfg.ReservedWords.Add("abstract");
            cfg.ReservedWords.Add("static");
            cfg.ReservedWords.Add("synchronized");
            cfg.ReservedWords.Add("final");
            cfg.ReservedWords.Add("new");
            cfg.ReservedWords.Add("void");
            cfg.ReservedWords.Add("return");
            cfg.ReservedWords.Add("instanceof");

            cfg.ReservedWords.Add("if");
            cfg.ReservedWords.Add("else");
            cfg.ReservedWords.Add("for");
            cfg.ReservedWords.Add("do");
            cfg.ReservedWords.Add("while");
            cfg.ReservedWords.Add("continue");
            cfg.ReservedWords.Add("break");
            cfg.ReservedWords.Add("switch");
            cfg.ReservedWords.Add("case");
            cfg.ReservedWords.Add("default");
            cfg.ReservedWords.Add("goto");
            cfg.ReservedWords.Add("try");
            cfg.ReservedWords.Add("catch");
            cfg.ReservedWords.Add("finally");
            cfg.ReservedWords.Add("throws");
            cfg.ReservedWords.Add("throw");
            cfg.ReservedWords.Add("assert");

            cfg.ReservedWords.Add("boolean");
            cfg.ReservedWords.Add("double");
            cfg.ReservedWords.Add("byte");
            cfg.ReservedWords.Add("int");
            cfg.ReservedWords.Add("short");
            cfg.ReservedWords.Add("char");
            cfg.ReservedWords.Add("long");
            cfg.ReservedWords.Add("float");

            // Keys are method names written after a dot. ParseWord marks one as ReservedMethod
            // only when the token before it is ".". setReservedMethodName then puts the mapped
            // full-width text in its dest and an empty dest on the dot, so ToString prints a.eq(b)
            // as a＝(b). Dictionary.Add throws on a repeated key.
            cfg.ReservedMethodDict.Add("eq", "＝");
            cfg.ReservedMethodDict.Add("neq", "≠");
            cfg.ReservedMethodDict.Add("lt", "＜");
            cfg.ReservedMethodDict.Add("lte", "＜＝");
            cfg.ReservedMethodDict.Add("le", "＜＝");
            cfg.ReservedMethodDict.Add("gt", "＞");
            cfg.ReservedMethodDict.Add("gte", "＞＝");
            cfg.ReservedMethodDict.Add("ge", "＞＝");

            return cfg;
        }

    }

}
