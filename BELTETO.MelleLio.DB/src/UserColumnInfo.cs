/*
 * A value type holding one row of table and column metadata. Table-level fields are repeated on
 * each column row, and the length is kept as a 16-bit integer.
 */
using System;

namespace BELTETO.MelleLio.DB
{
    public struct UserColumnInfo
    {
        public string tbl_nm { get; set; }
        public string obj_typ { get; set; }
        public string tbl_cmmt { get; set; }
        public string col_nm { get; set; }
        public string col_cmmt { get; set; }
        public string meta { get; set; }

        public string data_type { get; set; }
        public string nullable { get; set; }
        public System.Int16 data_length { get; set; }
        public string data_default { get; set; }
        public string char_used { get; set; }
    }
}
