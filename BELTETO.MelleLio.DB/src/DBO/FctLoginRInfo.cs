/*
 * Holds one row of the FCT_LOGIN_R login and execution history. Both timestamps are nullable
 * DateTime, so a row may have no last request time or no login time.
 */
using System;

namespace BELTETO.MelleLio.DB.DBO
{
    /// <summary>
    /// FCT_LOGIN_R（ログイン・実行履歴）の1行
    /// </summary>
    public class FctLoginRInfo
    {
        public Decimal hst_id { get; set; }
        public String user_id { get; set; }
        public DateTime? last_req_tm { get; set; }
        /// <summary>
        /// '1'=実行開始、'0'=実行終了
        /// </summary>
        public String exec_flg { get; set; }
        public DateTime? login_tm { get; set; }
        public Decimal login_seq { get; set; }
    }
}
