/*
 * Plain record of a template id, a reference count and a time, with no behaviour of its own.
 */
using BELTETO.MelleLio.DB;
using System;

namespace MC7_DB_ASST
{
    public class DialogTALNORIOTreeModel_History
    {
        public string TemplateId { get; set; }
        public int ReferenceCount { get; set; }
        public DateTime time { get; set; }
    }
}
