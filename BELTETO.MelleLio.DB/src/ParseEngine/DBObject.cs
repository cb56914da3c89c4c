/*
 * Classifies CREATE statements by object kind and splits column-definition lines into a name and
 * the rest of the definition. ParseTable first checks for a leading CREATE, then tries each kind
 * pattern in the lazily built dictRegex and returns the key of the one that matches: V for CREATE
 * OR REPLACE VIEW, T for CREATE TABLE, G for CREATE GLOBAL TEMPORARY TABLE. ParseColDef works on
 * one line at a time and reports blank lines separately from lines that are not column
 * definitions.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace BELTETO.MelleLio.DB.ParseEngine
{
    public class DBObject
    {
        private const string P_CREATE = @"^CREATE\s+";
        private const string P_CREATE_TABLE = @"^CREATE\s+TABLE\s+(?<name>\w+)\s*";
        private const string P_CREATE_VIEW = @"^CREATE\s+OR\s+REPLACE\s+VIEW\s+(?<name>\w+)\s*";
        private const string P_CREATE_TMP_TABLE = @"^CREATE\s+GLOBAL\s+TEMPORARY\s+TABLE\s+(?<name>\w+)\s*";
        /// <summary>
        /// The def group keeps its leading whitespace because \s+ sits inside it. For example ID
        /// NUMBER(10) NOT NULL gives colNm ID and def " NUMBER(10) NOT NULL".
        /// </summary>
        private const string P_COLDEF = @"^(?<colNm>\w+)(?<def>\s+.+)";

        public Workspace w { get; set; }

        Regex RX_CREATE = new Regex(P_CREATE);
        Regex RX_CREATE_TABLE = new Regex(P_CREATE_TABLE);
        Regex RX_CREATE_VIEW = new Regex(P_CREATE_VIEW);
        Regex RX_CREATE_TEM_TABLE = new Regex(P_CREATE_TMP_TABLE);
        Regex RX_COLDEF = new Regex(P_COLDEF);

        private Dictionary<string, Regex> _dictRegex;

        public DBObject(Workspace w)
        {
            this.w = w;
        }

        /// <summary>
        /// Built on first use and cached in _dictRegex; its keys are the codes ParseTable returns.
        /// </summary>
        Dictionary<string, Regex> dictRegex
        {
            get
            {
                if(_dictRegex == null)
                {
                    _dictRegex = new Dictionary<string, Regex>();
                    _dictRegex.Add("V", RX_CREATE_VIEW);
                    _dictRegex.Add("T", RX_CREATE_TABLE);
                    _dictRegex.Add("G", RX_CREATE_TEM_TABLE);
                }

                return _dictRegex;
            }
        }

        public string ParseTable(string s)
        {
            // Non-CREATE lines return null without trying each kind pattern. Matching is
            // case-sensitive because no RegexOptions are passed.
            if (RX_CREATE.Match(s).Success)
            {
                TableInfo oTableInfo = new TableInfo();
                // The three patterns cannot both match one line, so dictionary order does not
                // change the result. CREATE TABLE needs TABLE right after CREATE, and VIEW needs
                // OR REPLACE, so a GLOBAL TEMPORARY statement matches only G.
                foreach(KeyValuePair<string,Regex> kv in dictRegex)
                {
                    var Mrpr = kv.Value.Match(s);
                    if(Mrpr.Success)
                    {
                        return kv.Key;
                    }
                }
            }

            // Returns null for non-CREATE lines and for CREATE statements of other kinds, such as
            // CREATE INDEX.
            return null;
        }

        public ColDef ParseColDef(string s, out bool isEmptyLine)
        {
            ColDef oColDef = null;

            // Strips every leading ( and trailing comma, so (ID NUMBER, becomes ID NUMBER. Spaces
            // are not trimmed, and the column pattern needs a word character first, so callers
            // must pass a trimmed line.
            s = s.TrimStart('(').TrimEnd(',');
            isEmptyLine = false;
            // A line made only of parentheses and commas, such as a lone (, ends up empty and is
            // reported through isEmptyLine with a null result.
            if (string.IsNullOrEmpty(s))
            {
                isEmptyLine = true;
                return oColDef;
            }

            var Mrpr = RX_COLDEF.Match(s);
            if(Mrpr.Success)
            {
                oColDef = new ColDef();
                GroupCollection oMrpCollection = Mrpr.Groups;
                oColDef.colNm = oMrpCollection["colNm"].Value;
                oColDef.def = oMrpCollection["def"].Value;

                return oColDef;

            }

            // Null with isEmptyLine false means the line had text that was not a name followed by
            // whitespace and a definition, such as ) or a single word.
            return oColDef;
        }

        /// <summary>
        /// Pairs a column name with its raw definition text as captured by RX_COLDEF.
        /// </summary>
        public class ColDef
        {
            public string colNm { get; set; }
            public string def { get; set; }
        }
    }
}
