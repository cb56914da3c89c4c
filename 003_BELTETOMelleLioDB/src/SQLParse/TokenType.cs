namespace BELTETO.MelleLio.DB.SQLParse
{
    /// <summary>
    /// 词元素类型
    /// </summary>
    public enum TokenType
    {
        /// <summary>
        /// 未判定（初期値）
        /// </summary>
        Init = 0,
        Empty,
        Word,
        String,
        Number,
        Symbol,
        Unknown,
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
        Col
    }
}
