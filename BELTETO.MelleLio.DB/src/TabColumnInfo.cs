/*
 * Value type of auto-properties describing one table column, with three boolean flags and several
 * string fields. Being a struct, it is copied on each assignment.
 */
namespace BELTETO.MelleLio.DB
{
    /// <summary>
    /// DBテーブルカラム情報
    /// </summary>
    public struct TabColumnInfo
    {
        public string col_nm { get; set; }
        public bool isKey { get; set; }
        public bool isLcl { get; set; }
        public string cmmt { get; set; }
        public string expl { get; set; }
        public string mcDTyp { get; set; }
        public string meta { get; set; } // index|audit|...
        public bool nullable { get; set; }
    }
}
