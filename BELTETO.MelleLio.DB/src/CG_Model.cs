/*
 * Plain data holders that are handed to Razor templates for code generation. There is one model
 * each for tables, logic specs and panels, plus a panel search key and a container for matched
 * blocks and items. ModelPanel carries the current block and the current item alongside the whole
 * panel spec. Its two static helpers find a block by name within a panel and an item by name
 * within a block.
 */
using System;
using System.Collections.Generic;

namespace BELTETO.MelleLio.DB
{
    /// <summary>テーブルのコード生成（Razor）のモデル</summary>
    public class ModelTable
    {
        /// <summary>会社コード</summary>
        public string co_cd;
        /// <summary>MCバージョン</summary>
        public string ver;
        public TableInfo tInfo;
        public List<TabColumnInfo> lstCol;
        /// <summary>サンプルのモデルか</summary>
        public bool sampleModelFlg;
        public CG_Table_Setting setting;
    }

    /// <summary>ロジックのコード生成（Razor）のモデル</summary>
    public class ModelLogic
    {
        public string co_cd;
        public string ver;
        public LogicSpecSheetInfo lInfo;
        /// <summary>実装仕様書のシート名一覧</summary>
        public List<string> lstSheetNm;
        public bool sampleModelFlg;
    }

    /// <summary>パネルのコード生成（Razor）のモデル</summary>
    public class ModelPanel
    {
        public string co_cd;
        public string ver;
        /// <summary>マッチしたキー（null：一次キー、"b"：補助キー）</summary>
        public string match_type;
        public PanelSpecFInfo pInfo;
        public PanelSpecBlkInfo curBlkInfo;
        public PanelSpecEleInfo curEleInfo;
        /// <summary>PANEL粒度のテンプレートが参照する項目</summary>
        public ModelPanelRef oPanelRef;
        public bool sampleModelFlg;

        /// <summary>名称からブロックを取得する（大文字小文字無視、無い場合はnull）</summary>
        public static PanelSpecBlkInfo getBlkInfo(PanelSpecFInfo pInfo, string name)
        {
            // Walks the blocks in list order and returns the first one whose name equals name,
            // ignoring case. A null name matches only a block whose nm is also null, and no match
            // gives null.
            foreach (PanelSpecBlkInfo blk in pInfo.lstBlk)
            {
                if (string.Equals(blk.nm, name, StringComparison.OrdinalIgnoreCase))
                {
                    return blk;
                }
            }
            return null;
        }

        /// <summary>名称からブロック内の項目を取得する</summary>
        public static PanelSpecEleInfo getEleInfo(PanelSpecBlkInfo blkInfo, string name)
        {
            // Delegates to PanelSpecBlkInfo.GetEleInfoByName so that templates can reach the same
            // lookup through the model type.
            return PanelSpecBlkInfo.GetEleInfoByName(blkInfo, name);
        }
    }

    /// <summary>パネルの検索条件</summary>
    public class ModelPanelSrch
    {
        /// <summary>モジュールID（refで渡すためフィールド）</summary>
        public string pnlId;
        public string blockNm;
        public string eleNm;
    }

    /// <summary>テンプレートの条件に合った項目とそのブロック</summary>
    public class ModelPanelRef
    {
        public List<PanelSpecBlkInfo> lstBlkInfo = new List<PanelSpecBlkInfo>();
        public List<PanelSpecEleInfo> lstEleInfo = new List<PanelSpecEleInfo>();
    }
}
