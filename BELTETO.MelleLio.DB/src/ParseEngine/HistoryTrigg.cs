using System.Text.RegularExpressions;

namespace BELTETO.MelleLio.DB.ParseEngine
{
    class HistoryTrigg
    {
        private const string P_HISTORYTRIGG = @"^SELECT\s+'/\*+\s*(?<tableNm>\w+)\s+HISTORY\s+TRIGGER\s*\*+/\s*'\s+FROM\s+DUAL";

        public Workspace w { get; set; }

        Regex RX_HISTORYTRIGG = new Regex(P_HISTORYTRIGG);

        public static string[] RX_PARAMS = { "tableNm" };

        public HistoryTrigg(Workspace w)
        {
            this.w = w;
        }

        public TableInfo Parse(string s)
        {
            TableInfo oTableInfo = new TableInfo();

            var Mrpr = RX_HISTORYTRIGG.Match(s);
            if (Mrpr.Success)
            {
                GroupCollection oMrpCollection = Mrpr.Groups;
                TableInfo tInfo = w.oEntity.GetTableInfo(oMrpCollection["tableNm"].Value, true);
                // For example tbl_nm ORDERS gives tri_r_nm ORDERS_TR_R. The change is made on the
                // object GetTableInfo returned, which is then handed back.
                tInfo.tri_r_nm = tInfo.tbl_nm + "_TR_R";
                return tInfo;
            }

            return null;
        }
    }
}
