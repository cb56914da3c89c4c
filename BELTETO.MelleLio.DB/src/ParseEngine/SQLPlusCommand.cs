/*
 * Splits a SQL*Plus script into blocks of SQL statements by dropping the client-side command lines
 * between them. IsSQLPlusCommand decides for each line, testing a lone slash and then an
 * upper-cased copy against the lazily built pattern list. ReadSQLCommand reads the file line by
 * line and starts a new block after each command line. It returns the blocks in file order, each
 * holding its original untrimmed lines.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace BELTETO.MelleLio.DB.ParseEngine
{
    class SQLPlusCommand
    {
        /// <summary>
        /// Any SELECT of a single-quoted literal FROM DUAL that ends in a semicolon counts as a
        /// command line and is left out of the blocks.
        /// </summary>
        private const string P_COMMENT = @"^SELECT\s+'.+'\s+FROM\s+DUAL\s*;";
        private const string P_SHOW_ERRORS = @"^SHOW\s+ERRORS\s*;";
        /// <summary>
        /// Matches SPOOL followed by a single-digit substitution variable such as &amp;1; SPOOL
        /// with a file name does not match.
        /// </summary>
        private const string P_SPOOL = @"^SPOOL\s+\&\d\s*;";
        private const string P_SPOOLOFF = @"^SPOOL\s+OFF\s*;";
        /// <summary>
        /// The negative lookahead rejects assignments, so SET HEADING OFF matches but SET HEADING =
        /// 1 does not. The option word must be followed by whitespace, so a bare SET HEADING does
        /// not match.
        /// </summary>
        private const string P_SET_HEADING = @"^SET\s+HEADING\s+(?!\s*=)";
        private const string P_SET_SERVEROUTPUT = @"^SET\s+SERVEROUTPUT\s+(?!\s*=)";
        private const string P_SET = @"^SET\s+[A-Za-z0-9_]+\s+(?!\s*=)";

        Regex RX_COMMENT = new Regex(P_COMMENT);
        Regex RX_SHOW_ERRORS = new Regex(P_SHOW_ERRORS);
        Regex RX_SPOOL = new Regex(P_SPOOL);
        Regex RX_SPOOLOFF = new Regex(P_SPOOLOFF);
        Regex RX_SET_HEADING = new Regex(P_SET_HEADING);
        Regex RX_SET_SERVEROUTPUT = new Regex(P_SET_SERVEROUTPUT);
        Regex RX_SET = new Regex(P_SET);

        /// <summary>
        /// Built on first use. The order only affects how soon a match is found, since any match
        /// returns true.
        /// </summary>
        private List<Regex> _lstRegex;

        List<Regex> lstRegex
        {
            get
            {
                if (_lstRegex == null)
                {
                    _lstRegex = new List<Regex>();
                    _lstRegex.Add(RX_COMMENT);
                    _lstRegex.Add(RX_SPOOL);
                    _lstRegex.Add(RX_SPOOLOFF);
                    _lstRegex.Add(RX_SET_HEADING);
                    _lstRegex.Add(RX_SET_SERVEROUTPUT);
                    _lstRegex.Add(RX_SHOW_ERRORS);
                    _lstRegex.Add(RX_SET);
                }
                return _lstRegex;
            }
        }

        public bool IsSQLPlusCommand(string s)
        {
            // A line holding only a slash is checked before the null test and counts as a command.
            if (s == "/")
            {
                return true;
            }
            else if (string.IsNullOrEmpty(s) == true)
            {
                // Null or empty is not a command. ReadSQLCommand never passes empty lines here
                // because it handles them first.
                return false;
            }

            // Upper-casing lets the case-sensitive patterns accept lower-case input such as show
            // errors; or spool off;.
            s = s.ToUpper();
            foreach (Regex oRegex in lstRegex)
            {
                if (oRegex.Match(s).Success)
                {
                    return true;
                }
            }

            return false;
        }

        public List<List<string>> ReadSQLCommand(string fileNm, Encoding encode)
        {
            List<List<string>> sqlCmdL = new List<List<string>>();

            List<string> paragraphList = new List<string>();
            // Tracks whether the current block has been added to sqlCmdL yet. It is reset after
            // every command line so that the next SQL line registers the new block.
            bool isPragmaSkipped = false;

            using (System.IO.StreamReader reader = new System.IO.StreamReader(fileNm, encode))
            {
                string strIn;
                string strCurr;
                while ((strIn = reader.ReadLine()) != null)
                {
                    strCurr = strIn.Trim();

                    if (string.IsNullOrEmpty(strCurr) == true)
                    {
                        // Blank lines join the current block but do not register it. A file of
                        // only blanks and commands therefore returns an empty list.
                        paragraphList.Add(strIn);
                    }
                    else if (IsSQLPlusCommand(strCurr) == true)
                    {
                        // A fresh list is started rather than clearing the old one, so blocks
                        // already added stay intact. Blank lines gathered in a list that was never
                        // added are discarded with it.
                        paragraphList = new List<string>();
                        isPragmaSkipped = false;
                        continue;
                    }
                    else
                    {
                        if (isPragmaSkipped == false)
                        {
                            // The list is added when its first SQL line arrives and keeps growing
                            // afterwards, because the same object is referenced. For example SET
                            // ECHO OFF, a blank line, SELECT 1, FROM T; and / give one block
                            // holding the blank line, SELECT 1 and FROM T;.
                            sqlCmdL.Add(paragraphList);

                            isPragmaSkipped = true;
                        }
                        // The untrimmed line is stored, which keeps the original indentation.
                        paragraphList.Add(strIn);
                    }
                }
            }

            return sqlCmdL;
        }
    }
}
