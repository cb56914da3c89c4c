/*
 * Compares two lists by walking both in sorted order side by side, like a sorted merge join, and
 * sorts each item into one of three cases: in both lists, only in the source, or only in the
 * destination. MergeJoin does this for any objects with a comparer passed in by the caller, and it
 * records every row. CompLstTrigg and CompLstTrigg_Arr do the same for triggers read from the
 * database against trigger entries from source text, keyed by trigger_name, and they keep only the
 * rows that need attention. Each pass of either loop advances at least one index, so a run takes
 * at most the sum of the two list lengths.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BELTETO.MelleLio.DB
{
    public class CompareList
    {

				/*
２つの array list を sorted merge join 風に変換を行う。
*/
        public enum MergeJoinRsltType
        {
            /// <summary>
            /// MergeJoin never assigns the result field, so every row it returns carries this
            /// default value.
            /// </summary>
            None,
            NotFound,
            Unknown,
            Modified
        }

        /// <summary>
        /// One output row of MergeJoin. Both fields are set for a match, dest is null when the item
        /// is only in the source, and src is null when it is only in the destination.
        /// </summary>
        public class MergeJoinRslt
        {
            public object dest;
            public object src;
            public MergeJoinRsltType result;            
        }

        // "destination"とは処理の終端となる配列を意味する
        public static List<MergeJoinRslt> MergeJoin(List<object> sortedLstDest, List<object> sortedLstSrc, Func<object, object, int> funComp)
        {
            int iDest = 0;
            int iSrc = 0;
            int lastResult = 0;
            List<MergeJoinRslt> rsltLst = new List<MergeJoinRslt>();
            object dest = null;
            object src = null;
            // 0: 同じ物があった、1:src に値はあるが dest にない、-1:dest に値はあるが src にない

            while (iDest < sortedLstDest.Count() || iSrc < sortedLstSrc.Count)
            {
                // Once one list is used up, its variable keeps the last item read. This does no
                // harm because the branches below then compare nothing and use only the other
                // side.
                if (iDest < sortedLstDest.Count())
                {
                    dest = sortedLstDest[iDest];
                }
                if (iSrc < sortedLstSrc.Count)
                {
                    src = sortedLstSrc[iSrc];
                }

                if (iDest < sortedLstDest.Count() && (iSrc < sortedLstSrc.Count))
                {
                    // funComp must return a negative number when dest sorts first, zero when the
                    // two are equal and a positive number when src sorts first, in the same order
                    // both lists are sorted by. Otherwise matches are missed.
                    lastResult = funComp(dest, src);
                }
                else if (iDest == sortedLstDest.Count()) // 配列終端にソース側の値が余っている。
                {
                    lastResult = 1;
                }
                else // iSrc == sortedLstSrc.Count なので ソース配列終端にデスティネーション側の値が余っている
                {
                    lastResult = -1;
                }

                MergeJoinRslt rslt;
                // Example with an integer-difference comparer, dest [1,3] and src [1,2]. The first
                // pass compares 1 with 1 and pairs them. The second compares 3 with 2, gets a
                // positive result and emits src 2 alone. With the source used up, the third pass
                // emits dest 3 alone, giving {1,1},{null,2},{3,null}.
                if (lastResult == 0) // 同じ物があった
                {
                    rslt = new MergeJoinRslt { dest = dest, src = src };
                    rsltLst.Add(rslt);
                    iDest++;
                    iSrc++;
                }
                if (lastResult > 0)
                {
                    rslt = new MergeJoinRslt { dest = null, src = src };
                    rsltLst.Add(rslt);
                    iSrc++;
                }
                if (lastResult < 0)
                {
                    rslt = new MergeJoinRslt { dest = dest, src = null };
                    rsltLst.Add(rslt);
                    iDest++;
                }
            }
            return rsltLst;
        }



        //
        // DB上の trigger_nameリストと SrcTxt 上のtrigger_nameリストの比較
        // trigger_nameの順で処理する
        //
		    public struct CompLstTriggRslt
        {
            public TableInfo tInfo;
            public string trigger_name;
            public string trigger_full_file_name;
            public string remark; // DEFW/ MCFRAME 
            /// <summary>
            /// Set when a trigger appears in the source entries but not in the database list.
            /// </summary>
            public bool noExist;
            /// <summary>
            /// Copied from the database status when a matched trigger is reported or an unmatched
            /// INVALID one is.
            /// </summary>
            public string status;
            public bool otherTable;

            /// <summary>
            /// Set on rows for triggers that exist in the database but have no source entry.
            /// </summary>
            public bool unknown;
        }

        public static List<CompLstTriggRslt> CompLstTrigg(List<TriggerInfo> lstDest, List<CompLstTriggRslt> lstSrc, List<string> lstProj, Entity oEntity)
        {
            if (lstProj == null)
            {
                // A null project list stays null, and CompLstTrigg_Arr then applies no project
                // filter.
                return CompLstTrigg_Arr(lstDest, lstSrc, null, oEntity);
            }
            else
            {
                return CompLstTrigg_Arr(lstDest, lstSrc, lstProj.ToArray(), oEntity);
            }
        }
        
		public static List<CompareList.CompLstTriggRslt> CompLstTrigg_Arr(List<TriggerInfo> lstDest, List<CompLstTriggRslt> lstSrc, string[] ProjIDs, Entity oEntity)
        {
            int iDest = 0;
            int iSrc = 0;
            int lastResult = 0;
            
            List<CompLstTriggRslt> rsltLst = new List<CompLstTriggRslt>();
            CompLstTriggRslt rslt = new CompLstTriggRslt();
            // Both lists are sorted by trigger_name here, so callers may pass them in any order.
            // The merge relies on OrderBy and string.Compare below ranking names the same way.
            List<CompLstTriggRslt> srcLst = lstSrc.OrderBy(x => x.trigger_name).ToList();
            List<TriggerInfo> destLst = lstDest.OrderBy(x => x.trigger_name).ToList();

            // merge join 方式
            TriggerInfo destRslt = null;
            while (iDest < destLst.Count || iSrc < srcLst.Count)
            {
                if (iDest < destLst.Count)
                {
                    destRslt = destLst[iDest];
                }
                if (iSrc < srcLst.Count)
                {
                    // rslt is a struct, so this takes a copy. Setting status, remark or noExist on
                    // it leaves the entries of lstSrc unchanged, and each Add stores its own copy.
                    rslt = srcLst[iSrc];
                }

                if (iDest < destLst.Count && (iSrc < srcLst.Count))
                {
                    lastResult = string.Compare(destRslt.trigger_name, rslt.trigger_name);
                }
                else if (iDest == destLst.Count) // 配列終端にソース側の値が余っている
                {
                    lastResult = 1;
                }
                else  // iSrc == srcLst.Count なので ソース配列終端にデスティネーション側の値が余っている。
                {
                    lastResult = -1;
                }

                if (lastResult == 0) // 同じ物があった
                {

                    //destRslt trigger側 destination
                    //rslt     srcTxt側  source

                    if (destRslt.status == "INVALID" || ((destRslt.status == "DISABLED" && (!rslt.trigger_name.EndsWith("_TR_R") || (!string.IsNullOrEmpty(destRslt.defw_id))))))
                    {
                        rslt.status = destRslt.status;
                        if (!string.IsNullOrEmpty(destRslt.defw_id))
                        {
                            rslt.remark = "DEFW";
                        }
                        
                        rsltLst.Add(rslt);
                    }
                    iDest++;
                    iSrc++;
                }
                if (lastResult > 0)
                {
                    rslt.noExist = true;
                    // Source-only entries are always reported, flagged noExist.
                    rsltLst.Add(rslt);
                    iSrc++;
                }
                if (lastResult < 0)
                {
                    CompLstTriggRslt rslt2 = new CompLstTriggRslt();
                    rslt2.trigger_name = destRslt.trigger_name;

                    // A database-only trigger is reported right away when INVALID. Otherwise it
                    // must pass the project filter on the first two characters of its name, and
                    // oEntity.GetOthObj must return null for it.
                    if (destRslt.status == "INVALID")
                    {
                        rslt2.status = destRslt.status;
                        rslt2.unknown = true;
                        rsltLst.Add(rslt2);
                    }
                    else
                    {
                        if (ProjIDs == null || ProjIDs.Contains(destRslt.trigger_name.Substring(0,2)))
                        {
                            // DB上から消えたとしても、他のテーブルが使っている場合がある。
                            if (oEntity.GetOthObj(rslt2.trigger_name) == null)
                            {
                                rslt2.unknown = true;
                                rsltLst.Add(rslt2);
                            }
                        }
                    }
                    iDest++;
                }
            }
            return rsltLst;
        }

    }

}
