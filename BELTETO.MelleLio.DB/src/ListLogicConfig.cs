/*
 * Column numbers of the fields in the list logic definition sheet, each paired with its
 * spreadsheet column letter.
 */
namespace BELTETO.MelleLio.DB
{
    public class ListLogicConfig
    {
        public const int PDEFFILE_COL_SYMBOL = 1;//A列
        public const int PDEFFILE_COL_NM = 4;//D列
        public const int PDEFFILE_COL_ID = 2;//B列
        public const int PDEFFILE_COL_TYP = 6;//F列
        public const int PDEFFILE_COL_SRCCLS = 7;//G列
        public const int PDEFFILE_COL_PNL_SRC_ID = 3;//C列
    }
}
