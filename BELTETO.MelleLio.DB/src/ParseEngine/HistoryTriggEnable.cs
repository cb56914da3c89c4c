/*
 * Extracts the trigger name from an ALTER TRIGGER name ENABLE line and returns it as a plain
 * string, or null for any other line. It reads no TableInfo and changes none.
 */
using System.Text.RegularExpressions;

namespace BELTETO.MelleLio.DB.ParseEngine
{
    class HistoryTriggEnable
    {
        /// <summary>
        /// Case-sensitive and anchored at the start, so the keywords must be upper case and ALTER
        /// must begin the line. For example ALTER TRIGGER ORDERS_TR_R ENABLE gives ORDERS_TR_R.
        /// </summary>
        private const string P_HISTORYTRIGGENABLE = @"^ALTER\s+TRIGGER\s+(?<triggerNm>\w+)\s+ENABLE";

        public Workspace w { get; set; }

        Regex RX_HISTORYTRIGGENABLE = new Regex(P_HISTORYTRIGGENABLE);

        public static string[] RX_PARAMS = { "triggerNm" };

        public HistoryTriggEnable(Workspace w)
        {
            this.w = w;
        }

        public string Parse(string s)
        {
            TableInfo oTableInfo = new TableInfo();

            var Mrpr = RX_HISTORYTRIGGENABLE.Match(s);
            if (Mrpr.Success)
            {
                GroupCollection oMrpCollection = Mrpr.Groups;

                return oMrpCollection["triggerNm"].Value;
            }

            return null;
        }
    }
}
