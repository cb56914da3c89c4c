/*
 * Settings holder for one know-how list file path and an array of further list file paths.
 */
using Newtonsoft.Json;
using BELTETO.MelleLio.DB;

namespace MC7_DB_ASST
{
    class KnowHowSetting
    {
        public string confKnowHowFile { get; set; }  // ナレッジ1一覧ファイル
        public string[] confKnowHowFiles { get; set; }  // ナレッジ2一覧ファイル
    }
}
