/*
 * Builds an A0110 request: each code template with a non-empty id becomes one context, and the
 * query string goes into a separate text record.
 */
using BELTETO.MelleLio.DB;
using System.Collections.Generic;

namespace MC7_DB_ASST {
    public class AI_A0110 {
        public static BELTETO.TALNORIO.AIAPI.A0110 CreateInputObject(List<CodeTemplate> tmpltLst, string query_text) {
            BELTETO.TALNORIO.AIAPI.A0110 a0110 = new BELTETO.TALNORIO.AIAPI.A0110();
            List<BELTETO.TALNORIO.AIAPI.A0110.ContextR> lst = new List<BELTETO.TALNORIO.AIAPI.A0110.ContextR>();
            foreach ( CodeTemplate tmplt in tmpltLst ) {
                // Templates with a null or empty id are skipped, so contexts can be shorter than
                // tmpltLst, and an empty list gives an empty array.
                if ( string.IsNullOrEmpty(tmplt.id) == false ) {
                    BELTETO.TALNORIO.AIAPI.A0110.ContextR contextR = new BELTETO.TALNORIO.AIAPI.A0110.ContextR();
                    lst.Add(contextR);
                    contextR.text_id = tmplt.id;
                    contextR.text = tmplt.title;
                    if ( string.IsNullOrEmpty(tmplt.desc) == false ) {
                        // Title "Sort" with desc "orders rows" gives "Sort,orders rows"; with no
                        // desc the text is the title alone.
                        contextR.text = contextR.text + "," + tmplt.desc;
                    }
                }
            }
            a0110.contexts = lst.ToArray();
            BELTETO.TALNORIO.AIAPI.A0110.TextR textR = new BELTETO.TALNORIO.AIAPI.A0110.TextR();
            a0110.text = textR;
            textR.query_text = query_text;
            return a0110;
        }
    }
}
