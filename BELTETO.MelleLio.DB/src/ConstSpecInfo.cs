/*
 * Holds a constant group or meta key split into a project ID and an ID. const_id joins them, so
 * "MA" and "DAY_WEEK_TYP" give "MA.DAY_WEEK_TYP", or just the ID when the project ID is empty.
 */
namespace BELTETO.MelleLio.DB
{
    /// <summary>
    /// 定数グループ・メタの検索キー（プロジェクトID＋ID）と検索結果の名称
    /// </summary>
    public class ConstSpecInfo
    {
        public string projId { get; set; }
        public string id { get; set; }
        public string nm { get; set; }

        /// <summary>
        /// 履歴に残す定数ID（例：MA.DAY_WEEK_TYP）
        /// </summary>
        public string const_id
        {
            get { return string.IsNullOrEmpty(projId) ? id : projId + "." + id; }
        }
    }
}
