/*
 * Defines parse modes; each alias takes the value of CountFile or Parse, so it compares equal to
 * and behaves as that mode.
 */
namespace BELTETO.MelleLio.DB
{
    public class ParseCommon
    {
        public enum ParseType
        {
            CountFile,
            Parse,
            Parse_SkipWhenLock,
            // 画面側の呼び名（件数取得・解析）
            GetMaxRow = CountFile,
            CheckMetaSpec = CountFile,
            ANALYSIS = Parse,
            ParseMetaSpec = Parse,
            SPEC = Parse,
            TargetFolder = Parse,
        }
    }
}
