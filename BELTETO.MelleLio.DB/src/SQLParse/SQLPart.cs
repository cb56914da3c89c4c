/*
 * Holds one parsed part of a SQL statement: its PartType, a level in bLvl, a list of strings in
 * ftrL, and its column and from entries. lstPartAdd appends a new part to the end of the given
 * list.
 */
using System.Collections.Generic;

namespace BELTETO.MelleLio.DB.SQLParse
{
    public class SQLPart
    {

        public PartType pTyp;
        public int bLvl;
        public List<string> ftrL;
        public List<SQLPartCol> colL;
        public List<SQLPartFrom> fromL;

        public static void lstPartAdd(List<SQLPart> lstPart, SQLPart newPart)
        {
            int idx = lstPart.Count;
            for (int idx_p = idx - 1; idx_p >= 0; idx_p--)
            {
                var p = lstPart[idx_p];
                if (p.bLvl < newPart.bLvl)
                {
                    break;
                }
            }

            lstPart.Add(newPart);
        }
    }


}
