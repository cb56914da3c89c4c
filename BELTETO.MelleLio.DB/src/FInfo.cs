/*
 * Pairs a definition file name with its MD5 digest and a flag that marks the file as needing to be
 * parsed again.
 */
namespace BELTETO.MelleLio.DB
{
    /// <summary>
    /// 定義ファイルの変更管理情報（MetaFile.json）
    /// </summary>
    public class FInfo
    {
        public string fileNm { get; set; }
        public string md5 { get; set; }
        /// <summary>
        /// 前回解析から変更があり、再解析が必要
        /// </summary>
        public bool expired { get; set; }
    }
}
