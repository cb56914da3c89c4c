/*
 * Deserialization shape of a sub-project's param.json for 7.0.2 and later, plus static converters
 * into the common model. Tables with their columns, and the other objects, are read into the
 * nested classes. GetObjTyp maps a table type to T, V or G, CreateTabColumnInfo turns a column
 * into a TabColumnInfo, and CreateSQLScriptInfo turns another object into a SQLScriptInfo for its
 * sub-project. isTrigger and isOtherTrigger classify the other objects.
 */
using System;
using System.Collections.Generic;

namespace BELTETO.MelleLio.DB.FileParse
{
    /// <summary>
    /// 7.0.2以降のサブプロジェクトのparam.json（テーブル一覧とその他オブジェクト一覧）
    /// </summary>
    public class DBParamEntity_R702
    {
        /// <summary>
        /// Both lists start empty, so a file that lacks either key still deserializes to lists that
        /// can be iterated.
        /// </summary>
        public List<R702_TableInfo> tableList { get; set; } = new List<R702_TableInfo>();
        public List<R702_OtherObjInfo> otherObjectList { get; set; } = new List<R702_OtherObjInfo>();

        /// <summary>
        /// テーブル定義
        /// </summary>
        public class R702_TableInfo
        {
            public string tableName { get; set; }
            /// <summary>
            /// 種類：T=表、V=ビュー、G=一時表、*w=ワーク（解析対象外）
            /// </summary>
            public string tableType { get; set; }
            public string jpName { get; set; }
            public List<R702_TabColumnInfo> columnList { get; set; } = new List<R702_TabColumnInfo>();
            public bool hasCocd { get; set; }
            public bool createView { get; set; }
            public bool createMulti { get; set; }
            public bool createHistory { get; set; }
        }

        /// <summary>
        /// 列定義
        /// </summary>
        public class R702_TabColumnInfo
        {
            public string columnName { get; set; }
            public string jpName { get; set; }
            public string explanation { get; set; }
            public string dataType { get; set; }
            public bool primaryKey { get; set; }
            public bool notNull { get; set; }
            public string meta { get; set; }
        }

        /// <summary>
        /// その他オブジェクト（ビュー・トリガー・パッケージ等）
        /// </summary>
        public class R702_OtherObjInfo
        {
            /// <summary>
            /// 種類：V=ビュー、TR=トリガー、その他
            /// </summary>
            public string type { get; set; }
            /// <summary>
            /// 定義シート（スクリプトのフォルダ名）
            /// </summary>
            public string sheetName { get; set; }
            public string name { get; set; }
        }

        /// <summary>
        /// オブジェクト種類をTableInfo.obj_typ（T/V/G）に変換する
        /// </summary>
        public static string GetObjTyp(string typ)
        {
            // The input is trimmed and upper-cased, with null treated as empty. VIEW is checked
            // before the W rule, and anything unmatched, including empty, becomes T. For example,
            // " v " gives V, "*w" gives G and "X" gives T.
            string t = (typ ?? string.Empty).Trim().ToUpper();
            if (t == "V" || t == "VIEW") return "V";
            if (t == "G" || t.EndsWith("W")) return "G";
            return "T";
        }

        public static bool isTrigger(string type)
        {
            // Both spellings are accepted, ignoring case; null matches neither.
            return string.Equals(type, "TR", StringComparison.OrdinalIgnoreCase) || string.Equals(type, "TRIGGER", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 定義シートで作成するトリガー（K/U/R/Lの自動生成トリガー以外）
        /// </summary>
        public static bool isOtherTrigger(string type, string sheetName)
        {
            return isTrigger(type) && !string.IsNullOrEmpty(sheetName);
        }

        public static TabColumnInfo CreateTabColumnInfo(R702_TabColumnInfo col)
        {
            // Only the column name is upper-cased. nullable is the inverse of notNull, so a column
            // without notNull comes out nullable.
            return new TabColumnInfo()
            {
                col_nm = col.columnName?.ToUpper(),
                isKey = col.primaryKey,
                cmmt = col.jpName,
                expl = col.explanation,
                mcDTyp = col.dataType,
                meta = col.meta,
                nullable = !col.notNull
            };
        }

        public static SQLScriptInfo CreateSQLScriptInfo(string subProjID, R702_OtherObjInfo obj)
        {
            // The object name is upper-cased but the type is copied as written, so objTyp may
            // arrive in any case, such as "tr".
            return new SQLScriptInfo()
            {
                subProjID = subProjID,
                objNm = obj.name?.ToUpper(),
                objTyp = obj.type
            };
        }
    }
}
