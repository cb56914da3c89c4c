using System;

using System.Web.UI;

namespace BELTETO.MelleLio.DB
{
    /// <summary>
    /// 履歴更新情報クラス。
    /// </summary>
    public class FctHstHeaderInfo
    {
        /// <summary>
        ///履歴ＩＤ
        /// </summary>
        public Decimal hst_id { get; set; }

        /// <summary>
        /// テーブル名
        /// </summary>
        public String table_name { get; set; }

        /// <summary>
        /// 操作ＩＤ
        /// </summary>
        public String action_id { get; set; }

        /// <summary>
        /// 更新操作
        /// </summary>
        public String hst_type { get; set; }

        /// <summary>
        /// 履歴作成日時
        /// </summary>
        public DateTime hst_time { get; set; }

        /// <summary>
        /// 履歴作成ユーザーID
        /// </summary>
        public String hst_user_id { get; set; }

        /// <summary>
        /// Not described by any shown code.
        /// </summary>
        public String tmp_pkeyStr { get; set; }
    }
}
