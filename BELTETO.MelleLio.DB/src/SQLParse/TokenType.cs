/*
 * Enumerations for the SQL parser: the kind of each token and the kind of clause a part belongs
 * to.
 */
namespace BELTETO.MelleLio.DB.SQLParse
{
    /// <summary>
    /// 词元素类型
    /// </summary>
    public enum TokenType
    {
        /// <summary>
        /// 未判定（初期値）。前解析で種類が決まらない部分も同じ値で、後の数値・単語解析に回される
        /// </summary>
        Init = 0,
        /// <summary>
        /// Unknown is another name for Init, so both compare equal to 0.
        /// </summary>
        Unknown = Init,
        Empty,
        Word,
        String,
        Number,
        Symbol,
        LineComment,
        BuildLineComment,
        MultiLineComment,
        LineTerminator,
        SingleCharDelimitor,
        SpecailName,
        ReservedWord,
        ReservedMethod
    }

    /// <summary>
    /// SQL句の種類
    /// </summary>
    public enum PartType
    {
        Select,
        From,
        Where,
        With,
        /// <summary>
        /// 列（選択リストの列。解析では Select 句として設定される）
        /// </summary>
        Col = Select
    }
}
