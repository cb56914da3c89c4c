/*
 * Holds data only, in settable properties with no logic: an index identifier with an md5 string,
 * arrays of context and result entries that each carry a text_id, and a text block.
 */
namespace BELTETO.TALNORIO.AIAPI
{
    public class A0100
    {
        public IdxIdR idxId { get; set; }
        /// <summary>
        /// Both arrays stay null until assigned.
        /// </summary>
        public ContextR[] contexts { get; set; }
        public TextR text { get; set; }
        public ResultR[] results { get; set; }

        public class IdxIdR
        {
            public string vector_index_id { get; set; }
            public string md5 {  get; set; }
        }

        public class ContextR
        {
            public string text_id { get; set; }
            public string text { get; set; }
        }

        public class TextR
        {
            public string query_text { get; set; }
            /// <summary>
            /// Nullable, so an unset value stays distinct from zero.
            /// </summary>
            public int? top_row_num { get; set; }
            public string sentence { get; set; }
            public string object_phrase { get; set; }
        }

        public class ResultR
        {
            public string text_id { get; set; }
            public double? similarity { get; set; }
        }
    }
}
