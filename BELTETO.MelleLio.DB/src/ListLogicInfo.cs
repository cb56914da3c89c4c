/*
 * Data holder for one list logic entry: id, name, type, source class and ispnl_scr_id, with an
 * empty constructor.
 */
using BELTETO.MelleLio.DB.ParseEngine;

namespace BELTETO.MelleLio.DB
{
    public class ListLogicInfo
    {
        public string id { get; set; }
        public string nm { get; set; }
        public string typ { get; set; }
        public string srcCls { get; set; }
        public string ispnl_scr_id { get; set; }

        public ListLogicInfo()
        {
            ;
        }
    }
}
