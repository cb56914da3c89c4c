/*
 * Finds the code-snippet templates that apply to a client panel, or to one block or element in it,
 * and renders them into one HTML page. A caller first loads a panel spec with LoadModel, which
 * stores the parsed JSON as the shared model _oPanelM along with its current block and element.
 * Srch then filters candidate templates by version and by isMatched, which reads that model and
 * passes key comparisons to IsMatchSrchCon. CodeGen runs each matched template's code, spec and
 * remark through RazorEngine with the model, writes the page to the code-generation folder and
 * opens it. The matched list, the per-template match type and the element references stay in
 * fields between Srch and CodeGen, so these calls must run in that order on the same instance.
 */
using Newtonsoft.Json;
using RazorEngine;
using RazorEngine.Templating;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace BELTETO.MelleLio.DB
{
    public class CG_Panel
    {
        //=========================
        // クラス
        //=========================
        public class SrchParam : CG_Tools.ISrchParam
        {
            /// <summary>
            /// Search criteria that Title and Target read; Title formats all three names, and
            /// Target returns null when this is null.
            /// </summary>
            public ModelPanelSrch oModelPanelSrch;
            /// <summary>
            /// Carried with the criteria; no member of this class reads it.
            /// </summary>
            public bool refreshFlg;

            public string Key1
            {
                // Fixed primary key "P", the same value isMatched requires of a template's key1.
                get { return "P"; }
            }
            public string Title
            {
                get
                {
                    // String.Format renders a null name as empty, so a missing block or element
                    // leaves its brackets blank.
                    return String.Format("クライアント　PANEL [モジュールID：{0}] [ブロックID：{1}] [項目ID：{2}]"
                        , oModelPanelSrch.pnlId, oModelPanelSrch.blockNm, oModelPanelSrch.eleNm);
                }
            }
            public string Target
            {
                get
                {
                    // Reports the finest level given: "3" when an element name is set, else "2"
                    // for a block name, else "1" for a panel ID, the same codes isMatched compares
                    // with template targets. For example, pnlId "MSBCP0010" with blockNm "Rslt"
                    // and no element gives "2".
                    if (oModelPanelSrch != null)
                    {
                        if (!String.IsNullOrEmpty(oModelPanelSrch.eleNm))
                        {
                            return "3";
                        }
                        else if (!String.IsNullOrEmpty(oModelPanelSrch.blockNm))
                        {
                            return "2";
                        }
                        else if (!String.IsNullOrEmpty(oModelPanelSrch.pnlId))
                        {
                            return "1";
                        }
                    }
                    // Null when every name is empty.
                    return null;
                }
            }
        }

        //=========================
        // フィールド、プロパティ
        //=========================
        // サンプルで使うPANELID
        public static string SAMPLE_PANEL_ID = "MSBCP0010";

        // 変換メッセージ固定値
        public const string MSG_PANEL_TARGET = "PANEL [モジュールID：{0}] [ブロックID：{1}] [項目ID：{2}]";

        /// <summary>
        /// Workspace that supplies the version string, the panel spec folder and the status display
        /// used during loading and CodeGen.
        /// </summary>
        public Workspace w;

        /// <summary>
        /// Companion HTML generator, created by the constructor only under the dictExeTs condition;
        /// when set, its CodeGen runs before this one and its template count is added to
        /// CodeTmpltTotalCount.
        /// </summary>
        protected CG_Html _oCG_Html;

        /// <summary>
        /// Set true by the Srch overload that reads every template from JSON. When true, isMatched
        /// skips the widening of coarse targets and the forced match of sample "c", and CodeGen
        /// names the file without a template ID. Nothing shown sets it back to false, so it stays
        /// true for later calls on the same instance.
        /// </summary>
        protected bool _allFlg;
        /// <summary>
        /// Templates chosen by the last Srch or SrchSample; null before either of them, and CodeGen
        /// needs it to be set.
        /// </summary>
        protected List<CodeTemplate> _lstCodeTmplt;
        /// <summary>
        /// For each template, the blocks and elements that met its key3 conditions, filled by
        /// isMatched for target "1" templates and given to the model as oPanelRef in CodeGen.
        /// </summary>
        protected Dictionary<CodeTemplate, ModelPanelRef> _dictTemp_Ref;
        /// <summary>
        /// For each matched template, null when the primary key matched or "b" when the alternate
        /// key did; CodeGen copies it to the model's match_type.
        /// </summary>
        protected Dictionary<CodeTemplate, string> _dictMatch_Typ;
        /// <summary>
        /// Shared model: LoadModel replaces it, isMatched reads its current block and element, and
        /// CodeGen passes it to every Razor template.
        /// </summary>
        protected ModelPanel _oPanelM;

        //=========================
        // コンストラクタ
        //=========================

        /// <summary>
        /// CG_Panelオブジェクトを作ります。
        /// </summary>
        /// <param name="w"></param>
        /// <param name="co_cd">会社コード</param>
        public CG_Panel(Workspace w, string co_cd)
        {
            this.w = w;
            // Razor is set up here, before CodeGen compiles any template.
            CG_Tools.InitRazor();

            // A model exists from construction, so isMatched and CodeGen have one even before
            // LoadModel replaces it.
            _oPanelM = new ModelPanel();
            _oPanelM.co_cd = co_cd;
            _oPanelM.ver = w.MCVer;
            // The companion HTML search runs only when dictExeTs has neither the empty key nor
            // "T"; key2 is assigned before its Srch(true) call.
            if (!CG_Html.dictExeTs.ContainsKey(String.Empty) && !CG_Html.dictExeTs.ContainsKey("T"))
            {
                _oCG_Html = new CG_Html(w);
                _oCG_Html.key2 = "P";
                _oCG_Html.Srch(true);
            }
        }

        //=========================
        // プロパティ
        //=========================

        /// <summary>
        /// 今（将）出力対象コードスニペット一覧
        /// ※生成後に値が入る
        /// </summary>
        public List<CodeTemplate> lstMatchedCodeTmplt
        {
            // Null until Srch or SrchSample has run.
            get { return this._lstCodeTmplt; }
        }

        /// <summary>
        /// このトランザクション以外のクライアント処理の上書きも含めて、あり得るスニペットの総数をカウントする
        /// </summary>
        public int CodeTmpltTotalCount
        {
            get
            {
                // Adds this instance's matched templates to the companion generator's count, each
                // part only when present, so the result is 0 before any search when there is no
                // companion. Example: 3 matched here plus 5 in the companion gives 8.
                int count = 0;
                if(this._lstCodeTmplt != null)
                {
                    count += this._lstCodeTmplt.Count;
                }
                if(this._oCG_Html != null)
                {
                    count += this._oCG_Html.CodeTmpltTotalCount;
                }
                return count;
            }
        }

        //=========================
        // メソッド
        //=========================


        public ModelPanel LoadSampleModel(string co_cd)
        {
            // Fixed criteria of sample panel, block "Rslt" and element "itm_cd", so the model gets
            // both a current block and a current element when the spec has them.
            ModelPanelSrch oModelPanelSrch = new ModelPanelSrch();
            oModelPanelSrch.pnlId = SAMPLE_PANEL_ID;
            oModelPanelSrch.blockNm = "Rslt";
            oModelPanelSrch.eleNm = "itm_cd";
            // The result is also stored in _oPanelM; the sample flag is set only when a spec file
            // was found.
            _oPanelM = LoadModel(oModelPanelSrch, false, co_cd);
            if (_oPanelM != null)
            {
                _oPanelM.sampleModelFlg = true;
            }
            return _oPanelM;
        }

        public static ModelPanelSrch CreateModelPanelSrch(string[] paras, int firstParamIndx = 1)
        {
            // paras must have at least firstParamIndx+1 entries or the indexing throws; the panel
            // ID is upper-cased, and block and element names keep their case. Example:
            // ["1","msbbn0010","Head","btn_fnc01"] with index 1 gives MSBBN0010, Head and
            // btn_fnc01, while ["1","msbbn0010"] leaves block and element null.
            ModelPanelSrch oModelPanelSrch = new ModelPanelSrch();

            oModelPanelSrch.pnlId = paras[firstParamIndx].ToUpper();
            if (paras.Length > firstParamIndx + 1) { oModelPanelSrch.blockNm = paras[firstParamIndx + 1]; }
            if (paras.Length > firstParamIndx + 2) { oModelPanelSrch.eleNm = paras[firstParamIndx + 2]; }

            return oModelPanelSrch;
        }

        /// <summary>
        /// パラメータ付き呼出し時のメソッド。例）1 MSBBN0010 Head btn_fnc01（バッチコマンド）
        /// </summary>
        /// <param name="paras">コマンド行の分解した配列。1:MSBBN0010 2:Head 3:btn_fnc01</param>
        /// <param name="co_cd">会社コード</param>
        /// <param name="firstParamIndx">モデル情報の先頭(MSBBN0010)位置</param>
        /// <returns></returns>
        public ModelPanel LoadModel(string[] paras, string co_cd, int firstParamIndx = 1)
        {
            // Loads the same way as the criteria overload without refresh, then marks the model as
            // a sample, as LoadSampleModel does.
            ModelPanelSrch oModelPanelSrch = CreateModelPanelSrch(paras, firstParamIndx);

            _oPanelM = LoadModel(oModelPanelSrch, false, co_cd);
            if (_oPanelM != null)
            {
                _oPanelM.sampleModelFlg = true;
            }
            return _oPanelM;
        }

        public ModelPanel LoadModel(ModelPanelSrch oModelPanelSrch, bool refreshFlg, string co_cd)
        {
            // A new model replaces the previous one even when no spec is found, so after a null
            // return _oPanelM has no pInfo and no current block.
            _oPanelM = new ModelPanel();
            _oPanelM.co_cd = co_cd;
            _oPanelM.ver = w.MCVer;
            // モジュールを確定しているはずだが、サフィックスが違う場合は修正する
            FileInfo fMdlFoundInfo = Tools.GetSrchModuleID(ref oModelPanelSrch.pnlId);
            DirectoryInfo dPnlFolder = w.GetWorkFolderInfo_MC7SRC_PANEL();


            // Starts from pnlId as possibly rewritten by GetSrchModuleID, which receives it by ref
            // and so can change the caller's criteria object.
            string searchStr = oModelPanelSrch.pnlId;
            // When a module file was found or a refresh is requested, the search moves to the
            // sibling folder with "_TEMP" appended. It then uses the module file's name cut at its
            // first underscore, and a name starting with an underscore is left whole. Example: a
            // found file "ABC_1.json" gives searchStr "ABC".
            if (fMdlFoundInfo != null || refreshFlg)
            {
                if (fMdlFoundInfo != null) 
                    searchStr = fMdlFoundInfo.Name;
                if (searchStr.IndexOf("_") > 0)
                    searchStr = searchStr.Substring(0, searchStr.IndexOf("_"));
                dPnlFolder = new DirectoryInfo(dPnlFolder.FullName + "_TEMP");
            }

            // This is a prefix match, so "ABC" also picks up "ABCD.json"; with several hits the
            // first in file-system enumeration order wins, and no hit returns null.
            FileInfo fPnlFoundInfo = (dPnlFolder.EnumerateFiles(searchStr+"*.json")).FirstOrDefault();
            if (fPnlFoundInfo == null)
            {
                return null;
            }

            _oPanelM.pInfo = (PanelSpecFInfo)Tools.LoadJson(fPnlFoundInfo.FullName, typeof(PanelSpecFInfo));

            // 標準PANEL継承補完処理
            PanelSpecFInfo.UpdateSup(_oPanelM.pInfo);

            // Elements are looked up only inside a found block; an unknown block leaves both
            // current block and element null, which isMatched treats as panel level.
            _oPanelM.curBlkInfo = ModelPanel.getBlkInfo(_oPanelM.pInfo, oModelPanelSrch.blockNm);
            if (_oPanelM.curBlkInfo != null)
            {
                _oPanelM.curEleInfo = ModelPanel.getEleInfo(_oPanelM.curBlkInfo, oModelPanelSrch.eleNm);
            }

            return _oPanelM;
        }




        /// <summary>
        /// ロードしたトランザクションの情報を使って対象のクライアントスニペット情報を取得する
        /// </summary>
        /// <param name="lstTrgtCodeTmplt"></param>
        /// <returns></returns>
        public List<CodeTemplate> SrchSample(List<CodeTemplate> lstTrgtCodeTmplt)
        {
            // Copies every given template with no filtering or version check and leaves the match
            // dictionaries as they are.
            this._lstCodeTmplt = new List<CodeTemplate>();
            foreach (CodeTemplate temp2 in lstTrgtCodeTmplt)
            {
                _lstCodeTmplt.Add(temp2);
            }
            return this._lstCodeTmplt;
        }

        /// <summary>
        /// ロードしたトランザクションの情報を使って対象のクライアントスニペット情報を取得する
        /// </summary>
        /// <param name="oModelPanelSrch"></param>
        /// <returns></returns>
        public List<CodeTemplate> Srch(ModelPanelSrch oModelPanelSrch, bool refreshFlg, bool includeRefFlg)
        {
            // The candidates are the full template set from JSON, and _allFlg marks this as an
            // all-templates search for isMatched and CodeGen.
            List<CodeTemplate> lstTrgtCodeTmplt = CG_Tools.ReadCodeTemplatesFromJSON();
            this._allFlg = true;
            return Srch(oModelPanelSrch, refreshFlg, includeRefFlg, lstTrgtCodeTmplt);
        }

        /// <summary>
        /// ロードしたトランザクションの情報を使って対象のクライアントスニペット情報を取得する
        /// </summary>
        /// <param name="oModelPanelSrch"></param>
        /// <returns></returns>
        public List<CodeTemplate> Srch(ModelPanelSrch oModelPanelSrch, bool refreshFlg, bool includeRefFlg, List<CodeTemplate> lstTrgtCodeTmplt)
        {
            // Numeric form of the workspace version; CheckVer uses it to drop templates not valid
            // for that version.
            long ver = (MCVerTools.GetVerNum(w.MCVer, true));


            // These are reset for each search, so CodeGen sees only this search's matches and
            // references.
            this._dictTemp_Ref = new Dictionary<CodeTemplate, ModelPanelRef>();
            this._dictMatch_Typ = new Dictionary<CodeTemplate, string>();
            this._lstCodeTmplt = new List<CodeTemplate>();
            foreach (CodeTemplate temp in lstTrgtCodeTmplt)
            {
                if (!temp.CheckVer(ver))
                {
                    continue;
                }

                // Primary key for the template, requested with no variant argument.
                GCodeTemplateKey oGCodeTemplateKey = GCodeTemplateKey.getGCodeTemplateKey(temp, null);
                bool isMatchFlg = isMatched(temp, oGCodeTemplateKey, oModelPanelSrch);

                string match_Type = null;
                if (!isMatchFlg)
                {   // 「VB_NET_Panel」等で定義した内容でマッチできない場合、次は、定義した表示元がも１回マッチ確認
                    // match_Type becomes "b" even when no alternate key exists; it only matters if
                    // the template then matches, which needs that key.
                    oGCodeTemplateKey = GCodeTemplateKey.getGCodeTemplateKey(temp, "b");
                    match_Type = "b";
                    if (oGCodeTemplateKey != null)
                    {
                        isMatchFlg = isMatched(temp, oGCodeTemplateKey, oModelPanelSrch);
                    }
                }

                if (isMatchFlg)
                {
                    // A template listed twice among the candidates is added and recorded once,
                    // keeping the first match type.
                    if (!_dictMatch_Typ.ContainsKey(temp))
                    {
                        _dictMatch_Typ.Add(temp, match_Type);
                    }
                    if (!_lstCodeTmplt.Contains(temp))
                    {
                        _lstCodeTmplt.Add(temp);
                    }
                }
            }

            if (includeRefFlg)
            {
                // AddRefTemplt can extend the matches from the full candidate list; every template
                // in both lists must be a GCodeTemplate or the casts throw.
                _lstCodeTmplt = GCodeTemplate.AddRefTemplt(lstTrgtCodeTmplt.Cast<GCodeTemplate>(), this._lstCodeTmplt.Cast<GCodeTemplate>()).Cast<CodeTemplate>().ToList();
            }
            return this._lstCodeTmplt;
        }

        /// <summary>
        /// 入力したinfoとclpCodeTemplateのmatch条件で対象フィールド情報を取得する
        /// </summary>
        /// <param name="temp"></param>
        /// <param name="oGCodeTemplateKey"></param>
        /// <returns></returns>
        private ModelPanelRef GetTargetEleInfo(PanelSpecFInfo pInfo, CodeTemplate temp, GCodeTemplateKey oGCodeTemplateKey, ModelPanelSrch oModelPanelSrch)
        {
            // Scans every element of every block with target null, so key2, key3 and key3_val all
            // apply per element. Matches go into the two lists in pairs, so a block appears once
            // for each of its matching elements. Expects pInfo, lstBlk and each lstEle to be
            // non-null.
            ModelPanelRef oModelPanelRef = new ModelPanelRef();

            foreach(PanelSpecBlkInfo blkInfo in pInfo.lstBlk)
            {
                foreach(PanelSpecEleInfo eleInfo in blkInfo.lstEle)
                {
                    if (IsMatchSrchCon(temp, oGCodeTemplateKey, null, oModelPanelSrch, blkInfo, eleInfo))
                    {
                        oModelPanelRef.lstBlkInfo.Add(blkInfo);
                        oModelPanelRef.lstEleInfo.Add(eleInfo);
                    }

                }
            }

            return oModelPanelRef;
        }

        /// <summary>
        /// オブジェクトとテンプレートを合せるメソッドです。合せたらtrueを戻す
        /// </summary>
        /// <param name="temp"></param>
        /// <param name="oGCodeTemplateKey"></param>
        /// <returns></returns>
        public bool isMatched(CodeTemplate temp, GCodeTemplateKey oGCodeTemplateKey, ModelPanelSrch oModelPanelSrch)
        {
            // 一次KEYがP
            if (oGCodeTemplateKey.key1 != "P")
            {
                return false;
            }

            // ID無しは表示対象外
            if (string.IsNullOrEmpty(temp.id))
            {
                return false;
            }

            // 資料の粒度でマッチ
            bool isMatchFlg = true;
            // An empty target matches at any level. Otherwise "1" needs no current block, "2"
            // needs a block without an element, and "3" needs an element.
            if (!string.IsNullOrEmpty(temp.target))
            {
                isMatchFlg = false;
                if (temp.target == "1" && _oPanelM.curBlkInfo == null)
                {
                    isMatchFlg = true;
                }
                if (temp.target == "2" && _oPanelM.curBlkInfo != null && _oPanelM.curEleInfo == null)
                {
                    isMatchFlg = true;
                }
                if (temp.target == "3" && _oPanelM.curEleInfo != null)
                {
                    isMatchFlg = true;
                }

                // 「2」「3」は「１」にも表示する
                if (!_allFlg)
                {   // 全表示のタイミング（ブロック指定やフィールド指定無しでPANELのみ指定でコマンド実行した場合）では、過剰対象を除外しない
                    // The string comparison lets a coarser target also match a finer selection.
                    // With an element loaded, target "1" or "2" compares at or below "3" and
                    // passes; with only a block, "1" passes through the "2" test.
                    if (temp.target.CompareTo("2") <= 0 && _oPanelM.curBlkInfo != null && _oPanelM.curEleInfo == null)
                    {
                        isMatchFlg = true;
                    }
                    if (temp.target.CompareTo("3") <= 0 && _oPanelM.curEleInfo != null)
                    {
                        isMatchFlg = true;
                    }
                }
            }

            // Outside the all-templates search, sample "c" overrides the level result, though the
            // key conditions below still apply.
            if (!_allFlg && temp.sample == "c")
            {
                isMatchFlg = true;
            }

            if (!isMatchFlg)
            {
                return false;
            }

            // The target is passed on, so key2 checks are skipped for "1", and key3 and key3_val
            // checks are skipped for "1" and "2".
            isMatchFlg = IsMatchSrchCon(temp, oGCodeTemplateKey, temp.target, oModelPanelSrch, _oPanelM.curBlkInfo, _oPanelM.curEleInfo);

            if (!isMatchFlg)
            {
                return false;
            }

            // ブロック指定なしでフィールドを表示させるための条件設定（ラベルのなしかを確認）
            if (temp.target == "1")
            {   // トランザクション粒度の条件指定あり
                // IsMatchSrchCon skipped key3 conditions for target "1", so they are checked here
                // against every element in the panel, with key2 applied per block. The template
                // matches if any element does, and that element set is stored for CodeGen.
                // Example: key3 "BTN" on a panel with two buttons gives a reference holding both.
                // Requires pInfo to be loaded.
                if (!string.IsNullOrEmpty(oGCodeTemplateKey.key3) || !string.IsNullOrEmpty(oGCodeTemplateKey.key3_val))
                {
                    isMatchFlg = false;
                    ModelPanelRef oModelPanelRef = GetTargetEleInfo(_oPanelM.pInfo, temp, oGCodeTemplateKey, oModelPanelSrch);
                    if (oModelPanelRef.lstEleInfo.Count > 0)
                    {
                        isMatchFlg = true;

                        // 参照対象列リスト
                        if (!this._dictTemp_Ref.ContainsKey(temp))
                        {
                            this._dictTemp_Ref.Add(temp, oModelPanelRef);
                        }
                    }
                }

            }

            if (!isMatchFlg)
            {
                return false;
            }

            return true;
        }


        private bool IsMatchSrchCon(CodeTemplate temp2, GCodeTemplateKey oGCodeTemplateKey, string target, ModelPanelSrch oModelPanelSrch, PanelSpecBlkInfo curBlkInfo, PanelSpecEleInfo curEleInfo)
        {
            // Each non-empty key narrows the match and an empty key sets no condition, so a key
            // with only key1 set passes.
            bool flg = true;
            //キー2(KEY2)
            if (!string.IsNullOrEmpty(oGCodeTemplateKey.key2) && target != "1")
            {
                flg = false;
                // key2 is compared with the current block's dTyp, ignoring case; with no current
                // block it fails.
                if (curBlkInfo != null && oGCodeTemplateKey.key2.Equals(curBlkInfo.dTyp, StringComparison.OrdinalIgnoreCase))
                {
                    flg = true;
                }
            }
            if (!flg)
            {
                return flg;
            }

            //キー3(KEY3)
            if (!string.IsNullOrEmpty(oGCodeTemplateKey.key3) && target != "1" && target != "2")
            {
                // key3 needs a current element. It can be a category ("LL" or "BTN"), a regex
                // tested against pTyp ignoring case when it begins with "^", or a literal compared
                // with pTyp, or with dTyp when it begins with "#" or is "RI".
                flg = false;
                if (curEleInfo != null)
                {
                    if (string.Equals(oGCodeTemplateKey.key3, "LL", StringComparison.OrdinalIgnoreCase))
                    {
                        if (IsListLogic(curEleInfo))
                        {
                            flg = true;
                        }
                    }
                    else if (string.Equals(oGCodeTemplateKey.key3, "BTN", StringComparison.OrdinalIgnoreCase))
                    {
                        if (IsButton(curEleInfo))
                        {
                            flg = true;
                        }
                    }
                    else if (oGCodeTemplateKey.key3.StartsWith("^"))
                    {
                        if (Regex.IsMatch(curEleInfo.pTyp, oGCodeTemplateKey.key3, RegexOptions.IgnoreCase))
                        {
                            flg = true;
                        }
                    }
                    else if (oGCodeTemplateKey.key3.Equals(curEleInfo.pTyp, StringComparison.OrdinalIgnoreCase)
                        || (oGCodeTemplateKey.key3.StartsWith("#") && oGCodeTemplateKey.key3.Equals(curEleInfo.dTyp, StringComparison.OrdinalIgnoreCase))
                        || (oGCodeTemplateKey.key3.Equals("RI", StringComparison.OrdinalIgnoreCase) && oGCodeTemplateKey.key3.Equals(curEleInfo.dTyp, StringComparison.OrdinalIgnoreCase))
                        )
                    {
                        flg = true;
                    }
                }
            }
            if (!flg)
            {
                return flg;
            }

            // key3_val tests the current element's names. "@" needs a group name, and a value
            // starting with "^" is a regex on nm, case-sensitive here. Any other value matches m,
            // or nm exactly, as a prefix before "_" or "@", or as a suffix after "_", all ignoring
            // case. Example: "cd" matches nm "cd", "cd_1", "cd@x" and "itm_cd", but not "cdx"
            // unless m is "cd".
            if (!string.IsNullOrEmpty(oGCodeTemplateKey.key3_val) && target != "1" && target != "2")
            {
                flg = false;
                if (oGCodeTemplateKey.key3_val == "@")
                {
                    if (curEleInfo != null && !String.IsNullOrEmpty(curEleInfo.grpNm))
                    {
                        flg = true;
                    }
                }
                else if (curEleInfo != null)
                {
                    if (oGCodeTemplateKey.key3_val.StartsWith("^"))
                    {
                        if (Regex.IsMatch(curEleInfo.nm, oGCodeTemplateKey.key3_val))
                        {
                            flg = true;
                        }
                    }
                    else if (!String.IsNullOrEmpty(curEleInfo.m) && string.Equals(oGCodeTemplateKey.key3_val, curEleInfo.m, StringComparison.OrdinalIgnoreCase))
                    {
                        flg = true;
                    }
                    else if (curEleInfo.nm.Equals(oGCodeTemplateKey.key3_val, StringComparison.OrdinalIgnoreCase))
                    {
                        flg = true;
                    }
                    else if (curEleInfo.nm.StartsWith(oGCodeTemplateKey.key3_val + "_", StringComparison.OrdinalIgnoreCase))
                    {
                        flg = true;
                    }
                    else if (curEleInfo.nm.StartsWith(oGCodeTemplateKey.key3_val + "@", StringComparison.OrdinalIgnoreCase))
                    {
                        flg = true;
                    }
                    else if (curEleInfo.nm.EndsWith("_" + oGCodeTemplateKey.key3_val, StringComparison.OrdinalIgnoreCase))
                    {
                        flg = true;
                    }
                }
                return flg;
            }
            return flg;
        }

        public static bool IsListLogic(PanelSpecEleInfo eleInfo)
        {
            // List logic means an element with a non-empty m whose pTyp is not SC, CM, B or AB,
            // ignoring case.
            if (!String.IsNullOrEmpty(eleInfo.m) && !string.Equals(eleInfo.pTyp, "SC", StringComparison.OrdinalIgnoreCase) && !string.Equals(eleInfo.pTyp, "CM", StringComparison.OrdinalIgnoreCase) && !IsButton(eleInfo))
            {
                return true;
            }
            return false;
        }
        public static bool IsButton(PanelSpecEleInfo eleInfo)
        {
            // A button is an element whose pTyp is B or AB, ignoring case.
            if (string.Equals(eleInfo.pTyp, "B", StringComparison.OrdinalIgnoreCase) || string.Equals(eleInfo.pTyp, "AB", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// 信ランタイムページのコードスニペット生成
        /// </summary>
        public void CodeGen()
        {
            // Needs a prior Srch or SrchSample; with no matches nothing is generated, including
            // the companion page.
            if (this._lstCodeTmplt.Count == 0)
            {
                return;
            }

            if (this._oCG_Html != null)
            {
                this._oCG_Html.CodeGen();
            }

            // コード取得
            foreach (CodeTemplate temp in _lstCodeTmplt)
            {
                // Every template is completed before any of them is rendered.
                CG_Tools.CompleteCodeTemplate(temp);
            }

            // Htmlファイル作成
            StringBuilder strBuilder = new StringBuilder();
            // ファイル・スタート部
            strBuilder.AppendLine(CG_Tools.MakeHtml_BodyStart(CG_Tools.getCodeTemplateDir()));
            // 目次
            if (this._lstCodeTmplt.Count > 1)
            {
                // The index is added only when more than one template is shown.
                strBuilder.AppendLine(CG_Tools.MakeHtml_TemplateIndex(_lstCodeTmplt, "P", false));
            }

            // コード生成部
            strBuilder.AppendLine("<table>");
            string str = null;
            string str2 = null;
            // Label passed to each template's sub-description, and null when no spec is loaded.
            // Example: MSBCP0010, Rslt and itm_cd fill the three brackets, while a null block or
            // element leaves its bracket empty.
            if (_oPanelM != null && _oPanelM.pInfo != null)
            {
                string blkId = _oPanelM.curBlkInfo == null ? null : _oPanelM.curBlkInfo.nm;
                string eleId = _oPanelM.curEleInfo == null ? null : _oPanelM.curEleInfo.nm;
                str2 = string.Format(MSG_PANEL_TARGET, _oPanelM.pInfo.id, blkId, eleId);
            }

            foreach (CodeTemplate temp in _lstCodeTmplt)
            {
                w.ShowStatus("["+temp.id +":"+ temp.title_abbr + "]生成中 ...");
                // Cleared for each template, so a reference set for one template does not carry
                // into the next. match_type is assigned only when an entry exists; otherwise the
                // previous value stays on the model.
                this._oPanelM.oPanelRef = null;
                if (_dictTemp_Ref != null && _dictTemp_Ref.ContainsKey(temp))
                {
                    this._oPanelM.oPanelRef = _dictTemp_Ref[temp];
                }
                if (_dictMatch_Typ != null && _dictMatch_Typ.ContainsKey(temp))
                {
                    this._oPanelM.match_type = _dictMatch_Typ[temp];
                }

                strBuilder.AppendLine("<tr class='_src_ttl'>");
                strBuilder.AppendLine("<td colspan=2>");
                strBuilder.AppendLine("<h2 style='margin-top: 15px;margin-bottom:8px;' id='" + temp.id + "'>■" + temp.title + "</h2>");
                strBuilder.AppendLine(CG_Tools.MakeHtml_SubDesc(temp, str2));
                strBuilder.AppendLine("</td>");
                strBuilder.AppendLine("</tr>");
                strBuilder.AppendLine("<tr class='_src'>");

                strBuilder.AppendLine("<td class='_src _code'>");
                strBuilder.AppendLine(GCG_Tools.MakeHtml_PreStart(temp));
                string strModc = "pre";
                if (!String.IsNullOrEmpty(temp.code))
                {
                    try
                    {
                        // The cache key includes last_tsStr, so a template whose timestamp changes
                        // compiles under a new key instead of reusing the cached one. Any failure
                        // is logged and rethrown with the template id, which ends generation
                        // before the file is written.
                        str = Engine.Razor.RunCompile(temp.code, temp.id + "_" + temp.last_tsStr + ".code", typeof(ModelPanel), _oPanelM);
                    }
                    catch (Exception exp)
                    {
                        str = "解析異常：" + temp.id + ".code\n" + exp.ToString();
                        Log.WriteLine(exp.ToString(), Log.MessageType_ERROR);
                        throw new Exception(str);
                    }
                }
                else
                {
                    str = string.Empty;
                }
                strBuilder.AppendLine(GCG_Tools.ReplaceTagSymbol(str, strModc, false));
                strBuilder.AppendLine("</pre>");
                strBuilder.AppendLine("</td>");

                strBuilder.AppendLine("<td class='_src _spec'>");
                strModc = "pre";
                // An empty spec gives a plain pre, a spec without spec_format gives a prettyprint
                // pre, and a spec with spec_format gives a div of that class with md replacement.
                // The closing tag below follows the same choice.
                if (String.IsNullOrEmpty(temp.spec))
                {
                    strBuilder.AppendLine("<pre style=\"margin-top: 0;\">");
                    str = string.Empty;
                }
                else
                {
                    if (string.IsNullOrEmpty(temp.spec_format))
                    {
                        strBuilder.AppendLine("<pre class=\"prettyprint lang-none\" style=\"margin-top: 0;\">");
                    }
                    else
                    {
                        strModc = "md";
                        strBuilder.AppendLine("<div class=\"" + temp.spec_format + "\">");
                    }
                    try
                    {
                        str = Engine.Razor.RunCompile(temp.spec, temp.id + "_" + temp.last_tsStr + ".spec", typeof(ModelPanel), _oPanelM);
                    }
                    catch (Exception exp)
                    {
                        str = "解析異常：" + temp.id + ".spec\n" + exp.ToString();
                        Log.WriteLine(exp.ToString(), Log.MessageType_ERROR);
                        throw new Exception(str);
                    }
                }
                strBuilder.AppendLine(GCG_Tools.ReplaceTagSymbol(str, strModc, false));
                if (String.IsNullOrEmpty(temp.spec) || String.IsNullOrEmpty(temp.spec_format))
                {
                    strBuilder.AppendLine("</pre>");
                }
                else
                {
                    strBuilder.AppendLine("</div>");
                }
                strBuilder.AppendLine("</td>");

                strBuilder.AppendLine("</tr>");

                strBuilder.AppendLine("<tr class='_src_rmk'>");
                strBuilder.AppendLine("<td colspan=2 class='remark'>");
                if (!string.IsNullOrEmpty(temp.remark))
                {
                    // A remark starting with "@" is compiled as Razor with no model type or model;
                    // any other remark is appended as raw HTML.
                    if (temp.remark.StartsWith("@"))
                    {
                        strModc = "pre";
                        try
                        {
                            str = Engine.Razor.RunCompile(temp.remark, temp.id + "_" + temp.last_tsStr + ".rmk", null, null, null);
                            strBuilder.AppendLine(GCG_Tools.ReplaceTagSymbol(str, strModc, true));
                        }
                        catch (Exception exp)
                        {
                            str = "解析異常：" + temp.id + ".rmk\n" + exp.ToString();
                            Log.WriteLine(exp.ToString(), Log.MessageType_ERROR);
                            throw new Exception(str);
                        }
                    }
                    else
                    {
                        strBuilder.AppendLine(temp.remark);
                    }
                }
                strBuilder.AppendLine("</td>");
                strBuilder.AppendLine("</tr>");

            }

            strBuilder.AppendLine("</table>");
            strBuilder.AppendLine(GCG_Tools.MakeHtml_BodyEnd());

            // The file name is the panel ID plus the block name and the element name, using the
            // element's group name instead when it has one. Example: MSBCP0010, Rslt and itm_cd
            // with no group give MSBCP0010_Rslt_itm_cd.
            string outFileName = null;
            if (_oPanelM.pInfo != null)
            {
                outFileName = _oPanelM.pInfo.id;
                if (_oPanelM.curBlkInfo != null)
                {
                    outFileName += "_" + _oPanelM.curBlkInfo.nm;
                }
                if (_oPanelM.curEleInfo != null)
                {
                    if (string.IsNullOrEmpty(_oPanelM.curEleInfo.grpNm))
                    {
                        outFileName += "_" + _oPanelM.curEleInfo.nm;
                    }
                    else
                    {
                        outFileName += "_" + _oPanelM.curEleInfo.grpNm;
                    }
                }
            }

            string filePath;
            // Outside the all-templates search, the first template's id is appended, as in
            // MSBCP0010_Rslt_itm_cd_ followed by that id, or the id alone when no spec is loaded.
            // The all-templates search uses the name alone, which is just ".html" when no spec was
            // loaded.
            if (!_allFlg)
            {
                if (String.IsNullOrEmpty(outFileName))
                {
                    filePath = Path.Combine(CG_Tools.getCodeGenDir().FullName, this._lstCodeTmplt[0].id + ".html");
                }
                else
                {
                    filePath = Path.Combine(CG_Tools.getCodeGenDir().FullName, outFileName + "_" + this._lstCodeTmplt[0].id + ".html");
                }
            }
            else
            {
                filePath = Path.Combine(CG_Tools.getCodeGenDir().FullName, outFileName + ".html");

            }
            // Written as UTF-8 without a byte-order mark, then handed to Process.Start so the page
            // opens.
            File.WriteAllText(filePath, strBuilder.ToString(), new System.Text.UTF8Encoding(false));
            System.Diagnostics.Process.Start(filePath);

        }


    }

}
