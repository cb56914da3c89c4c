/*
 * Holds one module operation from a project history, with static helpers over lists of these
 * records. getHistoryModule returns the first record for a module ID, ignoring case. getLineNum
 * sorts records into four groups by operation type and returns the size of the largest group.
 */
using System;
using System.Collections.Generic;
using BELTETO.MelleLio.DB;

namespace MC7_DB_ASST
{
    public class HistoryModule
    {
        public string prjId { get; set; }
        public DateTime time { get; set; }
        public string operTyp { get; set; }
        public string moduleId { get; set; }
        public string name { get; set; }

        /// <summary>
        /// モジュールIDが属するHistoryModuleを取得する
        /// </summary>
        /// <param name="lstHistoryModule">HistoryModule一覧</param>
        /// <param name="moduleId">モジュールID</param>
        public static HistoryModule getHistoryModule(List<HistoryModule> lstHistoryModule, string moduleId)
        {
            if (lstHistoryModule == null)
            {
                //ワーニングを回避
                return null;
            }
            // The first match wins, so with duplicate IDs the earlier entry hides later ones; a
            // null moduleId matches only records whose moduleId is also null.
            foreach (HistoryModule oHistoryModule in lstHistoryModule)
            {
                if(string.Equals(oHistoryModule.moduleId, moduleId,
                    StringComparison.OrdinalIgnoreCase))
                {
                    return oHistoryModule;
                }
            }
            return null;
        }

        /// <summary>
        /// 操作種別ごとの件数の最大値（行数）
        /// </summary>
        /// <param name="lstHistoryModule">HistoryModule一覧</param>
        public static int getLineNum(List<HistoryModule> lstHistoryModule)
        {
            // Uses one counter per group, and lineNum keeps the largest count seen so far. For
            // example, two "L" panel records, three other "L" records and one "C" give 3. Other
            // types are not counted, an empty list gives 0, and a null list throws.
            HistoryModule oHistoryModule;
            int numPanelSpecF = 0;
            int numFF_UI_Window = 0;
            int numClass_Control = 0;
            int numClass_ControlA = 0;
            int lineNum = 0;

            // The list is walked backwards, but the order has no effect on the counts.
            for (int ix = lstHistoryModule.Count - 1; ix >= 0; ix--)
            {
                oHistoryModule = lstHistoryModule[ix];

                if (oHistoryModule.operTyp == "L")
                {
                    // "L" records are split into two groups depending on whether
                    // PanelSpecFInfo.isPanelID accepts the module ID.
                    if (PanelSpecFInfo.isPanelID(oHistoryModule.moduleId))
                    {
                        numPanelSpecF++;
                        if(numPanelSpecF > lineNum)
                        {
                            lineNum = numPanelSpecF;
                        }
                    }
                    else
                    {
                        numFF_UI_Window++;
                        if (numFF_UI_Window > lineNum)
                        {
                            lineNum = numFF_UI_Window;
                        }
                    }
                }

                // Type checks are exact and case-sensitive, so "l" or "ll" fall into no group.
                if (oHistoryModule.operTyp == "C")
                {
                    numClass_Control++;
                    if (numClass_Control > lineNum)
                    {
                        lineNum = numClass_Control;
                    }
                }

                if (oHistoryModule.operTyp == "LL")
                {
                    numClass_ControlA++;
                    if (numClass_ControlA > lineNum)
                    {
                        lineNum = numClass_ControlA;
                    }
                }
            }
            return lineNum;
        }
    }
}
