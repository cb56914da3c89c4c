/*
 * Returns the name of a static method declared with return type MCQueryPlan or MCSingleView at the
 * start of a line, or null otherwise.
 */
using System.Text.RegularExpressions;

namespace BELTETO.MelleLio.DB.ParseEngine
{
    class QueryMcSQLID
    {
        /// <summary>
        /// The empty first alternative allows no access modifier, and private is not accepted. For
        /// example public static MCSingleView FindOrder( gives FindOrder.
        /// </summary>
        private const string P_SQLID = @"^\s*(|public\s+|protected\s+)static\s+(MCQueryPlan|MCSingleView)\s+(?<sqlid>\w+)\s*\(";

        public Workspace w { get; set; }

        Regex RX_SQLID = new Regex(P_SQLID);

        public static string[] RX_PARAMS = { "sqlid" };

        public QueryMcSQLID(Workspace w)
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
