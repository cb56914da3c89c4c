using System.Text.RegularExpressions;

namespace BELTETO.MelleLio.DB.ParseEngine
{
    class HistoryTab
    {
        private const string P_HISTORYTAB = @"^SELECT\s+'/\*+\s*(?<tableNm>\w+)\s+HISTORY\s+TABLE\s*\*+/\s*'\s+FROM\s+DUAL";

        public Workspace w { get; set; }

        Regex RX_HISTORYTAB = new Regex(P_HISTORYTAB);

        public static string[] RX_PARAMS = { "tableNm" };

        public HistoryTab(Workspace w)
        {
            this.w = w;
        }

        public TableInfo Parse(string s)
        {
            TableInfo oTableInfo = new TableInfo();

            var Mrpr = RX_HISTORYTAB.Match(s);
            if (Mrpr.Success)
            {
                GroupCollection oMrpCollection = Mrpr.Groups;
                TableInfo tInfo = w.oEntity.GetTableInfo(oMrpCollection["tableNm"].Value, true);
                // The suffix is appended to tbl_nm of the looked-up object, so ORDERS becomes
                // ORDERS_R. The object is changed in place and also returned.
                tInfo.tbl_nmR = tInfo.tbl_nm + "_R";
                return tInfo;
            }

            return null;
        }
    }
}
