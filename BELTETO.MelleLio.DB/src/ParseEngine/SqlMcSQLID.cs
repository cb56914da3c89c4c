/*
 * Returns the constant name from a line declaring public static final String NAME =, or null when
 * the line has any other form.
 */
using System;
using System.Text.RegularExpressions;

namespace BELTETO.MelleLio.DB.ParseEngine
{
    class SqlMcSQLID
    {
        /// <summary>
        /// The modifiers must appear in exactly this order. For example public static final String
        /// GET_ORDER = followed by a literal gives GET_ORDER.
        /// </summary>
        private const string P_SQLID = @"^\s*public\s+static\s+final\s+String\s+(?<sqlid>\w+)\s*=";

        public Workspace w { get; set; }

        Regex RX_SQLID = new Regex(P_SQLID);

        public static string[] RX_PARAMS = { "sqlid" };

        public SqlMcSQLID(Workspace w)
        {
            this.w = w;
        }

        public string Parse(string s)
        {
            var Mrpr = RX_SQLID.Match(s);
            if (Mrpr.Success)
            {
                GroupCollection oMrpCollection = Mrpr.Groups;
                return oMrpCollection["sqlid"].Value;
            }

            return null;
        }
    }
}
