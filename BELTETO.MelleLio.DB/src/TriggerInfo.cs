/*
 * Holds one trigger row with its name, owner table, status and defw_id. A static helper classifies
 * a trigger by its name suffix. CompareList uses status and defw_id to decide which matched
 * triggers to report.
 */
using System;

namespace BELTETO.MelleLio.DB
{
    /// <summary>
    /// USER_TRIGGERSからとってきた触発情報1件
    /// </summary>
    public class TriggerInfo
    {
        public enum TriType
        {
            _TR_K,
            _TR_R,
            _TR_U,
            _TR_L,
            _TR_D,
            OHTER
        }

        /// <summary>
        /// Suffixes are checked in order, ignoring case. For example, "ORD_tr_r" gives _TR_R, and
        /// any name without one of the five suffixes gives OHTER.
        /// </summary>
        public static TriType GetTriType(string trigger_name)
        {
            if (trigger_name.EndsWith("_TR_K", StringComparison.OrdinalIgnoreCase))
            {
                return TriType._TR_K;
            }
            if (trigger_name.EndsWith("_TR_R", StringComparison.OrdinalIgnoreCase))
            {
                return TriType._TR_R;
            }
            if (trigger_name.EndsWith("_TR_U", StringComparison.OrdinalIgnoreCase))
            {
                return TriType._TR_U;
            }
            if (trigger_name.EndsWith("_TR_L", StringComparison.OrdinalIgnoreCase))
            {
                return TriType._TR_L;
            }
            if (trigger_name.EndsWith("_TR_D", StringComparison.OrdinalIgnoreCase))
            {
                return TriType._TR_D;
            }
            else
            {
                return TriType.OHTER;
            }
        }

        public string trigger_name { get; set; }
        public string table_owner { get; set; }
        public string table_name { get; set; }
        /// <summary>
        /// CompareList compares this value with "INVALID" and "DISABLED" exactly, so case matters
        /// there.
        /// </summary>
        public string status { get; set; } // VALID | INVALID | DISABLED
        /// <summary>
        /// When non-empty, CompLstTrigg_Arr reports a matched DISABLED trigger whatever its suffix
        /// and sets its remark to DEFW.
        /// </summary>
        public string defw_id { get; set; }
    }
}
