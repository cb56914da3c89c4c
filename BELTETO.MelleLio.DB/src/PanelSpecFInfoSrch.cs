/*
 * Filters the blocks of a panel spec by block type, element text, or both, and keeps the matches
 * in lstRsultBlk. Search clears the previous result, copies each qualifying block with only its
 * matching elements, and reports whether anything matched. With no criteria it returns true and
 * leaves the result empty.
 */
using System.Collections.Generic;

namespace BELTETO.MelleLio.DB
{
    public class PanelSpecFInfoSrch
    {
        public string srchBlkTyp { get; set; }
        public string srchItmNm { get; set; }

        public bool srchPartFlg;
        public List<PanelSpecBlkInfo> lstRsultBlk = new List<PanelSpecBlkInfo>();

        public PanelSpecFInfoSrch(bool srchPartFlg, string srchBlkTyp, string srchItmNm)
        {
            this.srchPartFlg = srchPartFlg;
            this.srchBlkTyp = srchBlkTyp;
            this.srchItmNm = srchItmNm;
        }

        /// <summary>
        /// When a criterion is set, a match needs at least one result block.
        /// </summary>
        protected bool isMatch()
        {
            if (!string.IsNullOrEmpty(srchBlkTyp) || !string.IsNullOrEmpty(srchItmNm))
            {
                if (lstRsultBlk.Count == 0)
                {
                    return false;
                }
            }
            return true;
        }

        public bool isEmpty()
        {
            if (string.IsNullOrEmpty(srchBlkTyp)
               && string.IsNullOrEmpty(srchItmNm)
               )
            {
                return true;
            }
            return false;
        }

        public bool Search(PanelSpecFInfo oPFInfo)
        {
            lstRsultBlk.Clear();
            // With no criteria, every panel matches but no blocks are listed.
            if (isEmpty())
            {
                return true;
            }

            PanelSpecBlkInfo oBlk;
            foreach (PanelSpecBlkInfo oBlkInfo in oPFInfo.lstBlk)
            {
                oBlk = null;
                // The type must equal dTyp exactly, with case counted. The copy gets its own new
                // element list, so results are collected apart from the source block.
                if (!string.IsNullOrEmpty(srchBlkTyp))
                {
                    if (oBlkInfo.dTyp != srchBlkTyp)
                    {
                        continue;
                    }

                    oBlk = oBlkInfo.Clone();
                    oBlk.lstEle = new List<PanelSpecEleInfo>();
                }

                if (!string.IsNullOrEmpty(srchItmNm))
                {
                    // Each element is tested through Tools.compareVal against two sets of its
                    // fields. When no type filter is set, the copy is made at the first match.
                    foreach (PanelSpecEleInfo oEleInfo in oBlkInfo.lstEle)
                    {
                        if (Tools.compareVal(srchPartFlg, srchItmNm, new string[] { oEleInfo.nm, oEleInfo.varNm, oEleInfo.lbl, oEleInfo.tip, oEleInfo.m, oEleInfo.dTyp, oEleInfo.pTyp },
                                                                     new string[] { oEleInfo.nm, oEleInfo.lbl, oEleInfo.tip, oEleInfo.m, oEleInfo.dTyp, oEleInfo.pTyp }, false
                          ))
                        {
                            if (oBlk == null)
                            {
                                oBlk = oBlkInfo.Clone();
                                oBlk.lstEle = new List<PanelSpecEleInfo>();
                            }
                            oBlk.lstEle.Add(oEleInfo);
                        }
                    }
                }

                if (oBlk != null)
                {
                    // With only a type filter, every block of that type is kept with an empty
                    // element list. With an element filter, a block needs at least one matching
                    // element.
                    if (string.IsNullOrEmpty(srchItmNm) ||  oBlk.lstEle.Count>0)
                    {
                        lstRsultBlk.Add(oBlk);
                    }
                }
            }

            return isMatch();
        }

    }
}
