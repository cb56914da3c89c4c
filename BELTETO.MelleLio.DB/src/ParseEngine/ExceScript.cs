/*
 * Recognises a line that begins with @" and names a .sql file. It returns the folder path and the
 * file name without extension in a new SQLScriptInfo, and any other line yields null.
 */
using System.Text.RegularExpressions;

namespace BELTETO.MelleLio.DB.ParseEngine
{
    class ExceScript
    {
        /// <summary>
        /// The greedy path group runs up to the last backslash, and the lazy objNm stops before
        /// .sql. For example @"scripts\tables\ORDERS.sql" gives path scripts\tables and objNm
        /// ORDERS.
        /// </summary>
        private const string P_EXECSQL = @"^@""(?<path>.+)\\(?<objNm>\w+?)\.sql""";

        public Workspace w { get; set; }

        Regex RX_EXECSQL = new Regex(P_EXECSQL);

        public static string[] RX_PARAMS = { "path", "objNm" };

        public ExceScript(Workspace w)
        {
            this.w = w;
        }

        public SQLScriptInfo Parse(string s)
        {
            SQLScriptInfo executeScrip = new SQLScriptInfo();

            var Mrpr = RX_EXECSQL.Match(s);
            if (Mrpr.Success)
            {
                GroupCollection oMrpCollection = Mrpr.Groups;

                executeScrip.path = oMrpCollection["path"].Value;
                executeScrip.objNm = oMrpCollection["objNm"].Value;

                return executeScrip;
            }

            return null;
        }
    }
}
