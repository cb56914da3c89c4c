/*
 * A search-key history entry with time, count and type, plus static helpers that find an entry by
 * key ignoring case and prune old entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MC7_DB_ASST
{
    class History_GCG_SearchKey_History
    {
        public string key { get; set; }
        public DateTime time { get; set; }
        public int count { get; set; }
        public string typ { get; set; }

        public static History_GCG_SearchKey_History GetHistory(List<History_GCG_SearchKey_History> lst, string key) =>
lst.FirstOrDefault(h => string.Equals(h.key, key, StringComparison.OrdinalIgnoreCase));

        public static void Rotation(List<History_GCG_SearchKey_History> lst)
        {
            // Pruning starts only once the list reaches 50 entries; it then removes every entry
            // older than ten days, so the list can still exceed 50 if its entries are recent.
            if (lst.Count >= 50)
            {
                DateTime threshold = DateTime.Now.AddDays(-10);
                lst.RemoveAll(h => h.time < threshold);
            }
        }
    }
}
