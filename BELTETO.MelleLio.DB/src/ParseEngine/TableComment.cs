/*
 * Reads COMMENT ON statements for tables and columns that appear as quoted text inside a line, and
 * turns them into TableInfo and TabColumnInfo values. Parse stores a table comment on the
 * workspace's TableInfo. ParseColumn extracts the column name and comment, splits an optional
 * //meta// section off the comment through RX_COL_META, and sets flags on the given TableInfo for
 * a fixed set of column names through UpdateColAttr. ParseColCmmt applies the same split to a bare
 * comment string with no statement around it.
 */
using System;
using System.Text.RegularExpressions;

namespace BELTETO.MelleLio.DB.ParseEngine
{
    public class TableComment
    {
        /// <summary>
        /// The statement sits inside a single-quoted literal, so the comment is delimited by
        /// doubled quotes. For example 'COMMENT ON TABLE ORDERS IS ''Orders''' ; gives tableNm
        /// ORDERS and comment Orders.
        /// </summary>
        private const string P_TABLE_COMMENT = @"'\s*COMMENT\s+ON\s+TABLE\s+(?<tableNm>\w+)\s+IS\s+''(?<comment>.*)'''\s*;";
        private const string P_COL_COMMENT = @"'\s*COMMENT\s+ON\s+COLUMN\s+(?<tableNm>\w+)\.(?<colNm>\w+)\s+IS\s+''(?<comment>.*)'''\s*;";
        /// <summary>
        /// Splits at the first // pair: comment is the part before it, meta runs to the next //
        /// pair, and anything after that is dropped. For example Order date //DATE// extra gives
        /// comment Order date and meta DATE; text without two // pairs does not match.
        /// </summary>
        private const string P_COL_META = @"^(?<comment>.*?)\s*/{2}(?<meta>\s*.+?)\s*/{2}\s*.*$";

        public static string[] RX_PARAMS = { "tableNm", "comment" };

        public Workspace w { get; set; }

        /// <summary>
        /// Column name that sets col_co_cd in UpdateColAttr.
        /// </summary>
        public static string CO_CD = "CO_CD";
        Regex RX_TABLE_COMMENT = new Regex(P_TABLE_COMMENT);
        Regex RX_COL_COMMENT = new Regex(P_COL_COMMENT);
        /// <summary>
        /// Static because both the static ParseColCmmt and the instance method ParseColumn use it.
        /// </summary>
        static Regex RX_COL_META = new Regex(P_COL_META);

        public TableComment(Workspace w)
        {
            this.w = w;
        }

        public TableInfo Parse(string s)
        {
            TableInfo oTableInfo = new TableInfo();

            var Mrpr = RX_TABLE_COMMENT.Match(s);
            if (Mrpr.Success)
            {
                GroupCollection oMrpCollection = Mrpr.Groups;
                // The comment is written onto the object GetTableInfo returns, and that same
                // object is returned.
                TableInfo tInfo = w.oEntity.GetTableInfo(oMrpCollection["tableNm"].Value, true);
                tInfo.cmmt = oMrpCollection["comment"].Value;
                return tInfo;
            }

            return null;
        }

        public static TabColumnInfo ParseColCmmt(string s)
        {
            TabColumnInfo oTabColumnInfo = new TabColumnInfo();
            // Columns start as nullable; nothing in this method changes that.
            oTabColumnInfo.nullable = true;

            // Trimmed before matching, so surrounding spaces do not reach cmmt on either path.
            s = s.Trim();
            var Mrpr2 = RX_COL_META.Match(s);

            if (Mrpr2.Success)
            {
                GroupCollection oMrpCollection = Mrpr2.Groups;
                oTabColumnInfo.cmmt = oMrpCollection["comment"].Value.Trim();
                oTabColumnInfo.meta = oMrpCollection["meta"].Value.Trim();
            }
            else
            {
                // Without a // section the whole trimmed text becomes the comment and meta is left
                // unset.
                oTabColumnInfo.cmmt = s;
            }
            return oTabColumnInfo;
        }

        /// <summary>
        /// Sets a "1" flag on tInfo for CO_CD, ST_DT, END_DT, DEL_FLG or CAN_FLG, matched without
        /// regard to case. Other names change nothing and flags are never cleared, so calling this
        /// for every column accumulates them.
        /// </summary>
        public static void UpdateColAttr(TableInfo tInfo, string col_nm)
        {
            if (String.Equals(col_nm, CO_CD, StringComparison.OrdinalIgnoreCase))
            {
                tInfo.col_co_cd = "1";
            }
            else if(String.Equals(col_nm, "ST_DT", StringComparison.OrdinalIgnoreCase))
            {
                tInfo.col_st_dt = "1";
            }
            else if (String.Equals(col_nm, "END_DT", StringComparison.OrdinalIgnoreCase))
            {
                tInfo.col_end_dt = "1";
            }
            else if (String.Equals(col_nm, "DEL_FLG", StringComparison.OrdinalIgnoreCase))
            {
                tInfo.col_del_flg = "1";
            }
            else if (String.Equals(col_nm, "CAN_FLG", StringComparison.OrdinalIgnoreCase))
            {
                tInfo.col_can_flg = "1";
            }
        }

        public TabColumnInfo ParseColumn(string s, TableInfo tInfo)
        {
            TabColumnInfo oTabColumnInfo = new TabColumnInfo();
            oTabColumnInfo.nullable = true;

            // Only the column form is tried here. A table COMMENT ON line gives a result with no
            // column name.
            var Mrpr = RX_COL_COMMENT.Match(s);

            if (Mrpr.Success)
            {
                GroupCollection oMrpCollection = Mrpr.Groups;
                string tableNm = oMrpCollection["tableNm"].Value;
                oTabColumnInfo.col_nm = oMrpCollection["colNm"].Value;
                string cmmt = oMrpCollection["comment"].Value;
                // The comment is trimmed only for the meta match; on the fallback path the
                // untrimmed comment is stored.
                var Mrpr2 = RX_COL_META.Match(cmmt.Trim());
                if (Mrpr2.Success)
                {
                    GroupCollection oMrpCollection2 = Mrpr2.Groups;
                    oTabColumnInfo.cmmt = oMrpCollection2["comment"].Value.Trim();
                    oTabColumnInfo.meta = oMrpCollection2["meta"].Value.Trim();
                }
                else
                {
                    oTabColumnInfo.cmmt = oMrpCollection["comment"].Value;
                }
                // The statement's table must be the one being built. A COMMENT ON COLUMN
                // CUSTOMER.ID line parsed while tInfo.tbl_nm is ORDERS throws.
                if (String.Equals(tInfo.tbl_nm,tableNm, StringComparison.OrdinalIgnoreCase))
                {
                    UpdateColAttr(tInfo, oTabColumnInfo.col_nm);
                }
                else
                {
                    throw new Exception(string.Format("ParseColumn: The Name of table :{0} is expected.", tInfo.tbl_nm));
                }

                return oTabColumnInfo;
            }
            // A line that does not match returns an empty, nullable TabColumnInfo with col_nm
            // unset rather than null.
            return oTabColumnInfo;
        }
    }
}
