/*
 * Holds screen search criteria and filters panel and logic specification blocks against them. The
 * criteria are a block name or the part types L and R, comma-separated element names, and a
 * descending flag. SearchPanel and SearchLogic clear their result lists, then build result blocks
 * from Clone() with a fresh element list and add the matching original element objects to it. They
 * return true when the criteria are empty or at least one block matched. Panel search keeps every
 * matching element, while logic search keeps one element per block through SearchEleNm, whose pick
 * depends on the name order the constructor may reverse.
 */
using System;
using System.Collections.Generic;

namespace BELTETO.MelleLio.DB
{
    /// <summary>
    /// 画面検索による値保存用
    /// </summary>
    public class LogicSpecFInfoSrch
    {
        public string srchBlkNm { get; set; }
        public string srchEleNmOrg { get; set; }
        /// <summary>
        /// srchEleNmOrg split on commas without trimming, so "a, b" gives "a" and " b", and the
        /// second then matches only a name with that leading space.
        /// </summary>
        public string[] srchEleNms { get; set; }
        public bool descFlg { get; set; }

        public List<LogicSpecBlkInfo> lstLogicRsltBlk = new List<LogicSpecBlkInfo>();
        public List<PanelSpecBlkInfo> lstPanelRsltBlk = new List<PanelSpecBlkInfo>();
        /// <summary>
        /// Panel elements matched through has_m_out rather than by varNm; only SearchPanel fills
        /// this list.
        /// </summary>
        public List<PanelSpecEleInfo> lstListLogicParams = new List<PanelSpecEleInfo>();


        public LogicSpecFInfoSrch(string srchBlkNm, string srchEleNm, bool descFlg)
        {
            this.srchBlkNm = srchBlkNm;
            this.srchEleNmOrg = srchEleNm;
            this.descFlg = descFlg;
            // A null or empty element name leaves an empty array, which SearchLogic treats as
            // having no element filter.
            this.srchEleNms =new string[]{ };
            if(!string.IsNullOrEmpty(srchEleNm))
            {
                this.srchEleNms = srchEleNm.Split(',');
            }
            // With descFlg, "a,b,c" becomes c, b, a, which changes the name SearchEleNm tries
            // first.
            if (descFlg)
            {
                //検索順番は逆にする。
                System.Array.Reverse(this.srchEleNms);
            }
        }

        /// <summary>
        /// With any criterion set, a match needs at least one result block; with none set, every
        /// sheet matches.
        /// </summary>
        protected bool isLogicMatch()
        {
            if(!string.IsNullOrEmpty(srchBlkNm) || !string.IsNullOrEmpty(srchEleNmOrg))
            {
                if (lstLogicRsltBlk.Count == 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same rule as isLogicMatch, applied to the panel results.
        /// </summary>
        protected bool isPanelMatch()
        {
            if (!string.IsNullOrEmpty(srchBlkNm) || !string.IsNullOrEmpty(srchEleNmOrg))
            {
                if (lstPanelRsltBlk.Count == 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// When this holds, both search methods return true at once and leave their result lists
        /// empty.
        /// </summary>
        public bool isEmpty()
        {
            if (string.IsNullOrEmpty(srchBlkNm) && string.IsNullOrEmpty(srchEleNmOrg))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// パネル仕様書チェック
        /// </summary>
        /// <param name="oPanelSpecFInfo"></param>
        /// <returns></returns>
        public bool SearchPanel(PanelSpecFInfo oPanelSpecFInfo)
        {
            lstPanelRsltBlk.Clear();
            lstListLogicParams.Clear();

            if (isEmpty()) return true;

            PanelSpecBlkInfo curBlk;
            foreach (var blkIn in oPanelSpecFInfo.lstBlk)
            {
                curBlk = null;

                if (!string.IsNullOrEmpty(srchBlkNm))
                {
                    // L and R are compared with the block's dTyp; any other value must equal the
                    // block name exactly, case included.
                    if(srchBlkNm == "L" || srchBlkNm == "R")
                    {
                        //部品区分チェック　
                        if (blkIn.dTyp != srchBlkNm)
                        {
                            continue;
                        }
                        curBlk = blkIn.Clone();
                        curBlk.lstEle = new List<PanelSpecEleInfo>();
                    }
                    else
                    {
                        // On a name match the block is cloned with a new empty element list.
                        if (!string.Equals(srchBlkNm, blkIn.nm))
                        {
                            continue;
                        }
                        curBlk = blkIn.Clone();
                        curBlk.lstEle = new List<PanelSpecEleInfo>();
                    }
                }

                // Each comma-split name is matched, as in SearchLogic, against varNm or m_out.
                if (!string.IsNullOrEmpty(srchEleNmOrg))
                {
                    foreach (var eleIn in blkIn.lstEle)
                    {
                        // Array.IndexOf tests only membership, so matched elements keep their
                        // block order, and descFlg has no effect on them.
                        bool bMatch = false;
                        if (Array.IndexOf(srchEleNms, eleIn.varNm) >= 0)
                        {
                            bMatch = true;
                        }
                        else if (Array.Exists(srchEleNms, eleIn.has_m_out))
                        {
                            bMatch = true;
                            lstListLogicParams.Add(eleIn);
                        }
                        if (bMatch)
                        {
                            // Without a block filter, the first matching element creates the
                            // clone; with one, the clone already exists.
                            if (curBlk == null)
                            {
                                curBlk = blkIn.Clone();
                                curBlk.lstEle = new List<PanelSpecEleInfo>();
                            }
                            curBlk.lstEle.Add(eleIn);
                        }
                    }
                }
                else
                {
                    // With a block filter and no element name, one element is kept to
                    // represent the block: the last one when descFlg is set, otherwise the first.
                    if (curBlk != null && blkIn.lstEle.Count > 0)
                    {
                        if (descFlg)
                        {
                            curBlk.lstEle.Add(blkIn.lstEle[blkIn.lstEle.Count - 1]);
                        }
                        else
                        {
                            curBlk.lstEle.Add(blkIn.lstEle[0]);
                        }
                    }
                }

                // A block that passed the block filter but kept no element, such as an empty block
                // or one with no element name hit, is dropped.
                if (curBlk != null && curBlk.lstEle.Count > 0)
                {
                    lstPanelRsltBlk.Add(curBlk);
                }
            }
            return isPanelMatch();
        }


        /// <summary>
        /// ロジック仕様書チェック
        /// </summary>
        /// <param name="oLSheetInfo"></param>
        /// <returns></returns>
        public bool SearchLogic(LogicSpecSheetInfo oLSheetInfo)
        {
            // Unlike SearchPanel, this leaves lstListLogicParams as it was.
            lstLogicRsltBlk.Clear();
            if (isEmpty()) return true;

            LogicSpecBlkInfo curBlk;
            foreach (var blkIn in oLSheetInfo.lstBlk)
            {
                curBlk = null;

                if (!string.IsNullOrEmpty(srchBlkNm))
                {
                    if (srchBlkNm == "L" || srchBlkNm == "R")
                    {
                        //部品区分チェック
                        if (blkIn.dTyp != srchBlkNm)
                        {
                            continue;
                        }
                        curBlk = blkIn.Clone();
                        curBlk.lstEle = new List<LogicSpecEleInfo>();
                    }
                    else
                    {
                        if (!string.Equals(srchBlkNm, blkIn.nm))
                        {
                            continue;
                        }
                        curBlk = blkIn.Clone();
                        curBlk.lstEle = new List<LogicSpecEleInfo>();
                    }
                }

                // Element names are matched against each element's nm through SearchEleNm, which
                // adds at most one element per block.
                if (srchEleNms != null && srchEleNms.Length > 0)
                {
                    curBlk = SearchEleNm(blkIn, srchEleNms, curBlk);
                }else
                {
                    if (curBlk != null && blkIn.lstEle.Count > 0)
                    {
                        //部品区分チェックされた場合、部品区分のチェックが一つを保有すればよい。
                        if (descFlg)
                        {
                            curBlk.lstEle.Add(blkIn.lstEle[blkIn.lstEle.Count - 1]);
                        }
                        else
                        {
                            curBlk.lstEle.Add(blkIn.lstEle[0]);
                        }
                    }
                }

                if (curBlk != null && curBlk.lstEle.Count > 0)
                {
                    lstLogicRsltBlk.Add(curBlk);
                }
            }
            return isLogicMatch();
        }


        /// <summary>
        /// Returns on the first hit, trying names in array order and elements in block order. With
        /// names b, a and elements a, b, element b is kept. With no hit, oCurBlk comes back as
        /// passed, either null or an empty clone that SearchLogic then drops. Matching is exact and
        /// case-sensitive.
        /// </summary>
        public LogicSpecBlkInfo SearchEleNm(LogicSpecBlkInfo oBlk, string[] srchEleNms, LogicSpecBlkInfo oCurBlk)
        {
            foreach (var eleNmIn in srchEleNms)
            {
                foreach (var eleIn in oBlk.lstEle)
                {
                    if (string.Equals(eleNmIn, eleIn.nm))
                    {
                        if (oCurBlk == null)
                        {
                            oCurBlk = oBlk.Clone();
                            oCurBlk.lstEle = new List<LogicSpecEleInfo>();
                        }

                        oCurBlk.lstEle.Add(eleIn);
                        return oCurBlk;
                    }
                }
            }
            return oCurBlk;
        }
    }
}
