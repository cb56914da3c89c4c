/*
 * Finds a declaration of the form X_R alias = something.create(...); anywhere in a line. It
 * returns the table name without the _R suffix, together with the alias, in a new TabAliasInfo, or
 * null when there is none.
 */
using System.Text.RegularExpressions;

namespace BELTETO.MelleLio.DB.ParseEngine
{
    class QueryMcTable
    {
        /// <summary>
        /// Not anchored, so only the first match anywhere in the line is used. For example ORDERS_R
        /// o = ORDERS_R.create(ctx); gives tbl ORDERS and alias o.
        /// </summary>
        private const string P_TABLE = @"\b(?<tbl>\w+)_R\s+(?<alias>\w+)\s+=\s*\w+\.create\s*\(.*?\s*\)\s*;";

        public Workspace w { get; set; }

        Regex RX_TABLE = new Regex(P_TABLE);

        public static string[] RX_PARAMS = { "tbl", "alias" };

        public QueryMcTable(Workspace w)
        {
            this.w = w;
        }

        public TabAliasInfo Parse(string s)
        {
            var Mrpr = RX_TABLE.Match(s);
            if (Mrpr.Success)
            {
                GroupCollection oMrpCollection = Mrpr.Groups;

                return  new TabAliasInfo()
                {
                    tblNm = oMrpCollection["tbl"].Value,
                    aliasNm = oMrpCollection["alias"].Value
                };
            }

            return null;
        }
    }
}
