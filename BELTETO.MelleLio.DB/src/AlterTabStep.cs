/*
 * Describes the steps of a database change run and gives them display labels. SQLScriptInfo is a
 * plain record linking a script path to a sub-project and to the name and type of a database
 * object. AlterTabStep pairs a Catalog, the phase, with an ExeStep inside that phase, and adds an
 * object name, a script name and a remark. Its two static methods turn enum values into Japanese
 * labels for display.
 */
using Oracle.ManagedDataAccess.Client;
using Dapper;
using System.Data;
using System.Security.Cryptography;
using System.Net.NetworkInformation;
using Newtonsoft.Json;

namespace BELTETO.MelleLio.DB
{
    /// <summary>
    /// A field-only record of one SQL script: its sub-project, its path, and the name and type of
    /// the object it refers to. No logic is attached.
    /// </summary>
    public class SQLScriptInfo
    {
        public string subProjID { get; set; }

        public string path { get; set; }

        public string objNm { get; set; }

        public string objTyp { get; set; }
    }

    //ステップ一覧
    public class AlterTabStep
    {
        //カタログ
        public enum Catalog
        {
            NULL = -1, // 未設定
            /// <summary>
            /// None is 0, so default(Catalog) and the catalogId of a new AlterTabStep are None, not
            /// the NULL marker.
            /// </summary>
            None = 0,
            /// <summary>
            /// Later members take 1, 2, 3 and so on in declaration order, so inserting a member
            /// renumbers every member after it.
            /// </summary>
            DataBackup,
            TrStsBackup,
            Drop,
            AlterTable,
            CreateTable,
            TransferData,
            CreateRelatedObject,
            Postprocessing,
            ExeMakeSQL,
            Report,
            CompareData,
            ExeSQL
        }

        //ステップ
        public enum ExeStep
        {
            NULL = -1, // 未設定
            /// <summary>
            /// As with Catalog, None is the default value and NULL has to be assigned explicitly.
            /// </summary>
            None = 0,
            Table,
            RTable,
            Constraint,
            View,
            Comment,
            KeyTable,
            KTrigger,
            UTrigger,
            LTrigger,
            RTrigger,
            RTrigger_STS_ENABLE,       //s006
            RTrigger_STS_RECOVERY,     //s001 20161021
            DTrigger,
            Check,
            Unique,
            DEFWHistoryTriggENABLE,     //** 20150518 後処理から移動してきた。
            MST_CTL_BATCH,
            Recompile,
            AfterProcess,
            Stat,
            MakeSQL,
            Make2SQL,   //s014
            Make3SQL,
        }

        /// <summary>
        /// Both start as None (0) on a new instance, because no constructor sets them.
        /// </summary>
        public Catalog catalogId;
        public ExeStep stepId;

        public string objNm;
        public string scriptNm;
        public string remark;
        /// <summary>
        /// Compares against each named catalog in turn. NULL, None and any integer cast to Catalog
        /// without a name fall through to string.Empty; for example, (Catalog)99 gives an empty
        /// label.
        /// </summary>
        public static string GetCatalogNm(Catalog c)
        {
            if (c == Catalog.DataBackup)
            {
                return "データバックアップ";
            }
            if (c == Catalog.TrStsBackup)
            {
                return "Triggerステータスバックアップ";
            }
            if (c == Catalog.Drop)
            {
                return "ドロップ";
            }
            if (c == Catalog.AlterTable)
            {
                return "ALTER TABLE";
            }
            if (c == Catalog.CreateTable)
            {
                return "テーブル作成";
            }
            if (c == Catalog.TransferData)
            {
                return "データ移行";
            }
            if (c == Catalog.CreateRelatedObject)
            {
                return "関連オブジェクト作成/再作成";
            }
            if (c == Catalog.Postprocessing)
            {
                return "後処理";
            }
            if (c == Catalog.ExeMakeSQL)
            {
                return "make.sql実行";
            }
            if (c == Catalog.Report)
            {
                return "レポート";
            }
            if (c == Catalog.CompareData)
            {
                return "差分比較";
            }
            if (c == Catalog.ExeSQL)
            {
                return "SQLファイル実行";
            }
            return string.Empty;
        }
        /// <summary>
        /// Works like GetCatalogNm for ExeStep. Every named step except NULL and None has a label,
        /// and everything else gives string.Empty.
        /// </summary>
        public static string GetExeStep(ExeStep s)
        {
            if (s == ExeStep.Table)
            {
                return "テーブル";
            }
            if (s == ExeStep.RTable)
            {
                return "履歴テーブル";
            }
            if (s == ExeStep.Constraint)
            {
                return "テーブル制約作成";
            }
            if (s == ExeStep.View)
            {
                return "ビュー";
            }
            if (s == ExeStep.Comment)
            {
                return "コメント";
            }
            if (s == ExeStep.Check)
            {
                return "チェック";
            }
            if (s == ExeStep.Unique)
            {
                return "ユニーク";
            }
            if (s == ExeStep.KeyTable)
            {
                return "Key一時テーブル";
            }
            if (s == ExeStep.KTrigger)
            {
                return "会社コード(K)トリガー";
            }
            if (s == ExeStep.UTrigger)
            {
                return "排他制御（U）トリガー";
            }
            if (s == ExeStep.LTrigger)
            {
                return "ロケール（L）トリガー";
            }
            if (s == ExeStep.RTrigger)
            {
                return "履歴（R）トリガー";
            }
            if (s == ExeStep.RTrigger_STS_ENABLE)
            {
                return "履歴（R）トリガー・有効設定";
            }
            if (s == ExeStep.RTrigger_STS_RECOVERY)
            {
                return "履歴（R）トリガー・ステータス復旧";
            }
            if (s == ExeStep.DTrigger)
            {
                return "適用期間（D）トリガー";
            }
            if (s == ExeStep.DEFWHistoryTriggENABLE)
            {
                return "DEFW履歴トリガー有効化";
            }
            if (s == ExeStep.Recompile)
            {
                return "リコンパイル";
            }
            if (s == ExeStep.AfterProcess)
            {
                return "ユーザ指定後処理";
            }
            if (s == ExeStep.Stat)
            {
                return "アナライズ";
            }
            if (s == ExeStep.MST_CTL_BATCH)
            {
                return "マスタ制御設定に基づき、マスタビューを再作成";
            }
            if (s == ExeStep.MakeSQL)
            {
                return "make.sql";
            }
            if (s == ExeStep.Make2SQL)
            {
                // The angle-bracket part is literal text in the label, and nothing here puts a
                // sub-project ID in its place.
                return "make2<subProjId>.sql";
            }
            if (s == ExeStep.Make3SQL)
            {
                return "make3<subProjId>.sql";
            }
            return string.Empty;
        }
    }
}
