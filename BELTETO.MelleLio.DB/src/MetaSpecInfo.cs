namespace BELTETO.MelleLio.DB
{
    /// <summary>
    /// メタ定義（データ項目定義）の1行
    /// </summary>
    public class MetaSpecInfo
    {
        public string id { get; set; }
        /// <summary>
        /// データタイプ
        /// </summary>
        public string typ { get; set; }
        public string len { get; set; }
        /// <summary>
        /// 書式
        /// </summary>
        public string fmt { get; set; }
        public string nm { get; set; }
    }
}
