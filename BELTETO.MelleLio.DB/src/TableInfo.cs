/*
 * Describes one table or other database object: its names, general name, related objects and
 * triggers, the columns that carry logical constraints, and its execution order. Entity reads
 * instances from the table JSON list and keys them by tbl_nm. The methods derive display text and
 * test whether a _P object matches an existing table.
 */
using System;
using System.Collections.Generic;

namespace BELTETO.MelleLio.DB
{
    public class TableInfo
    {
        /// <summary>
        /// テーブル名
        /// </summary>
        public string tbl_nm { get; set; }

        /// <summary>
        /// テーブルのフォルダパス
        /// </summary>
        public string path { get; set; }

        //------------------

        /// <summary>
        /// （DB実装）テーブル情報Excelの記載
        /// </summary>
        public string obj_typ { get; set; }

        /// <summary>
        /// 汎用テーブル名
        /// </summary>
        public string g_tbl_nm { get; set; }

        /// <summary>
        /// テーブルの論理名、テーブルの説明
        /// </summary>
        public string cmmt { get; set; }

        // --------------

        /// <summary>
        /// プロジェクトID
        /// </summary>
        public string projID { get; set; }

        /// <summary>
        /// サブプロジェクトID
        /// </summary>
        public string subProjID { get; set; }

        /// <summary>
        /// 改廃対象テーブル
        /// </summary>
        public string tbl_nmR { get; set; }

        /// <summary>
        /// 業歴対象テーブル
        /// </summary>
        public string tbl_nmP { get; set; }

        /// <summary>
        /// 前日比較用テーブル
        /// </summary>
        public string tbl_nmK { get; set; }

        /// <summary>
        /// コードミスト名称参照VIEW
        /// </summary>
        public string v_nmV { get; set; }

        /// <summary>
        /// 二重管理ユニークチェック用キー制約
        /// </summary>
        public string tri_u_nm { get; set; }

        /// <summary>
        /// 改廃管理チェック制約
        /// </summary>
        public string tri_r_nm { get; set; }

        /// <summary>
        /// 前日対比用追加・変更・削除履歴取得TRIGGER
        /// </summary>
        public string tri_k_nm { get; set; }

        /// <summary>
        /// tri_k_nmの保存ファスパス
        /// </summary>
        public string tri_k_path { get; set; }

        /// <summary>
        /// 排他処理用索引TRIGGER
        /// </summary>
        public string tri_l_nm { get; set; }

        /// <summary>
        /// 削除時チェックTRIGGER
        /// </summary>
        public string tri_d_nm { get; set; }

        //----------------------

        /// <summary>
        /// 論理制約区分、会社コード
        /// </summary>
        public string col_co_cd { get; set; }

        /// <summary>
        /// 論理制約区分、削除
        /// </summary>
        public string col_del_flg { get; set; }

        /// <summary>
        /// 論理制約区分、取消
        /// </summary>
        public string col_can_flg { get; set; }

        /// <summary>
        /// 論理制約区分、期間（開始日時）
        /// </summary>
        public string col_st_dt { get; set; }

        /// <summary>
        /// 論理制約区分、期間（終了日時）
        /// </summary>
        public string col_end_dt { get; set; }

        /// <summary>
        /// Viewを定義しているかどうか
        /// </summary>
        public bool has_z_view_col { get; set; }

        /// <summary>
        /// 手動でTRIGGERを引用しているかどうか
        /// </summary>
        public bool has_manual_trigger { get; set; }
        /// <summary>
        /// テーブル作成、or 改廃の実行順番
        /// </summary>
        public int exe_order { get; set; }

        /// <summary>
        /// Joins short markers with ・ in a fixed order: period (only when both the start and end
        /// date columns are set), delete, cancel, Z view, manual trigger, history table. For
        /// example, col_del_flg set with has_manual_trigger true gives 削・Tr, and nothing set gives
        /// an empty string.
        /// </summary>
        public string GetFlgRemark()
        {
            var ret = string.Empty;
            if (!String.IsNullOrEmpty(col_st_dt) && !String.IsNullOrEmpty(col_end_dt))
            {
                if (!String.IsNullOrEmpty(ret))
                {
                    ret = ret + "・";
                }
                ret = ret + "期";
            }
            if (!String.IsNullOrEmpty(col_del_flg))
            {
                if (!String.IsNullOrEmpty(ret))
                {
                    ret = ret + "・";
                }
                ret = ret + "削";
            }
            if (!String.IsNullOrEmpty(col_can_flg))
            {
                if (!String.IsNullOrEmpty(ret))
                {
                    ret = ret + "・";
                }
                ret = ret + "キャン";
            }
            if (has_z_view_col)
            {
                if (!String.IsNullOrEmpty(ret))
                {
                    ret = ret + "・";
                }
                ret = ret + "Z";
            }
            if (has_manual_trigger)
            {
                if (!String.IsNullOrEmpty(ret))
                {
                    ret = ret + "・";
                }
                ret = ret + "Tr";
            }
            if (!string.IsNullOrEmpty(tbl_nmP))
            {
                if (!string.IsNullOrEmpty(ret))
                {
                    ret += "・";
                }
                ret += "業歴";
            }
            return ret;
        }

        /// <summary>
        /// Chooses the display name for raw: cmmt plus (Key) when raw is tbl_nmK, cmmt plus (R)
        /// when it is tbl_nmR, both compared ignoring case, else cmmt alone. tbl_nmK is tested
        /// first, so a name equal to both gets (Key).
        /// </summary>
        public string GetTableJNm(string raw)
        {
            if (String.Equals(raw, this.tbl_nmK, StringComparison.OrdinalIgnoreCase))
            {
                return this.cmmt + "(Key)";
            }
            else if (String.Equals(raw, this.tbl_nmR, StringComparison.OrdinalIgnoreCase))
            {
                return this.cmmt + "(R)";
            }
            else
            {
                return this.cmmt;
            }
        }

        /// <summary>
        /// Builds a candidate name by dropping _P from g_tbl_nm and appending what tbl_nm has
        /// beyond the length of g_tbl_nm: g_tbl_nm XYZ_P with tbl_nm XYZ_P01 gives XYZ01. It
        /// returns true only when that key exists and its obj_typ is T in any case.
        /// </summary>
        public bool IsPObj(SortedDictionary<string, TableInfo> dictTableInfo)
        {
            if (this.g_tbl_nm.EndsWith("_P"))
            {
                // tbl_nm must be at least as long as g_tbl_nm, or Substring throws
                // ArgumentOutOfRangeException; only the length of g_tbl_nm is used here, not its
                // text.
                var pObjNm = this.g_tbl_nm.Substring(0, this.g_tbl_nm.Length - 2) + this.tbl_nm.Substring(this.g_tbl_nm.Length);
                if (dictTableInfo.ContainsKey(pObjNm))
                {
                    var pObjInfo = dictTableInfo[pObjNm];
                    if (pObjInfo != null && String.Equals(pObjInfo.obj_typ, "T", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
