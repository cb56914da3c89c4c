using System;

namespace BELTETO.MelleLio.DB
{
    /// <summary>
    /// シート起動情報
    /// </summary>
    public class GCG_Dock
    {
        /// <summary>
        /// dock名
        /// </summary>
        public String dockNm { get; set; }
        /// <summary>
        /// 開始行
        /// </summary>
        public Int32 lineFrom { get; set; }
        /// <summary>
        /// 終了行
        /// </summary>
        public Int32 lineTo { get; set; }

        /// <summary>
        /// Converts a 1-based row relative to the dock into a sheet row. For example, row 3 in a
        /// dock starting at row 10 gives row 12.
        /// </summary>
        public Int32 getLine(Int32 row)
        {
            return row + lineFrom - 1;
        }
    }
}
