/*
 * Recognises a SQL line that begins with SELECT and a quoted comment opener followed by a table
 * name. It returns the workspace's TableInfo for that name, and any other line yields null.
 */
using System.Text.RegularExpressions;
using System.Data;

namespace BELTETO.MelleLio.DB.ParseEngine
{
    class Constraint
    {
        private const string P_CONSTRAINT = @"^SELECT\s+'/\*+\s(?<tableNm>\w+)\s+";

        public Workspace w { get; set; }

        Regex RX_CONSTRAINT = new Regex(P_CONSTRAINT);

        public static string[] RX_PARAMS = { "tableNm" };

        public Constraint(Workspace w)
        {
            this.w = w;
        }

        public TableInfo Parse(string s)
        {
            TableInfo oTableInfo = new TableInfo();

            var Mrpr = RX_CONSTRAINT.Match(s);
            if (Mrpr.Success)
            {
                GroupCollection oMrpCollection = Mrpr.Groups;
                // Only the table name is used. Text after it is ignored because the pattern is
                // anchored only at the start.
                return w.oEntity.GetTableInfo(oMrpCollection["tableNm"].Value, true);
            }

            return null;
        }
    }
}
