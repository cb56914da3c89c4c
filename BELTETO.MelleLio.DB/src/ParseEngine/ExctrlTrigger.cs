using System;
using System.Text.RegularExpressions;

namespace BELTETO.MelleLio.DB.ParseEngine
{
    class ExctrlTrigger
    {
        private const string P_UPDTRIGGER = @"^SELECT\s+'/\*+\s*(?<tableNm>\w+)\s+UPD\s+TRIGGER\s*\*+/\s*'\s+FROM\s+DUAL";

        public Workspace w { get; set; }

        Regex RX_UPDTRIGGER = new Regex(P_UPDTRIGGER);

        public static string[] RX_PARAMS = { "tableNm" };

        public ExctrlTrigger(Workspace w)
        {
            this.w = w;
        }

        public TableInfo Parse(string s)
        {
            TableInfo oTableInfo = new TableInfo();

            var Mrpr = RX_UPDTRIGGER.Match(s);
            if (Mrpr.Success)
            {
                GroupCollection oMrpCollection = Mrpr.Groups;
                string tName = oMrpCollection["tableNm"].Value;
                if (!String.Equals(tName, "DROP", StringComparison.OrdinalIgnoreCase))
                {
                    TableInfo tInfo = w.oEntity.GetTableInfo(tName, true);
                    // Built from tbl_nm of the looked-up object, not from the captured text. For
                    // example tbl_nm ORDERS gives tri_u_nm ORDERS_TR_U, set on the object that is
                    // then returned.
                    tInfo.tri_u_nm = tInfo.tbl_nm + "_TR_U";
                    return tInfo;
                }
            }

            return null;
        }
    }
}
