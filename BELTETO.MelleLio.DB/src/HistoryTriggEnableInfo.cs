/*
 * Pairs a history trigger name with the sub-project whose script enables it.
 */
namespace BELTETO.MelleLio.DB
{
    /// <summary>
    /// DEFW履歴取得トリガーONの情報（makeHistoryTriggerEnable.sqlから）
    /// </summary>
    public class HistoryTriggEnableInfo
    {
        public string triggerNm { get; set; }
        public string subProjID { get; set; }
    }
}
