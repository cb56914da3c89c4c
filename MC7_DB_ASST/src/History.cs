/*
 * Plain data holder for one history record, with five string properties, a DateTime, and a
 * string-to-string dictionary that starts empty for each instance.
 */
using System;
using System.Collections.Generic;

namespace MC7_DB_ASST
{
    class History
    {
        public string prjId { get; set; }

        public string tbl_nm { get; set; }

        public string obj_typ { get; set; }

        public string cmmt { get; set; }

        public string subProjID { get; set; }

        public DateTime time { get; set; }

        public Dictionary<string, string> dictCol = new Dictionary<string, string>();
    }
}
