namespace BELTETO.MelleLio.DB
{
    public class ParseCommon
    {
        /// <summary>
        /// CountFile only counts target files; the other values pass through to each file parser.
        /// </summary>
        public enum ParseType
        {
            CountFile,
            Parse,
            Parse_SkipWhenLock,
        }
    }
}
