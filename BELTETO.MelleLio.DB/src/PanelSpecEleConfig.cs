using Newtonsoft.Json;
using System.Web.Caching;

using System.Web.UI;

namespace BELTETO.MelleLio.DB
{
    /// <summary>
    /// 画面項目定義ファイルのExcel情報を管理するクラス
    /// </summary>
    public class PanelSpecEleConfig
    {
        /// <summary>
        /// リスト(アウト側の他図参照)列番号
        /// </summary>
        public int PDEFFILE_COL_LIST_OUT_BASE;
        /// <summary>
        /// リスト(イン側)列番号
        /// </summary>
        public int PDEFFILE_COL_LIST_IN;
        /// <summary>
        /// リスト(イン側の他図参照)列番号
        /// </summary>
        public int PDEFFILE_COL_LIST_IN_BASE;
        /// <summary>
        /// オペレーション(操作)項目開始値
        /// </summary>
        public int PDEFFILE_COL_OPER_ST;
        /// <summary>
        /// オペレーション(操作)項目終了値
        /// </summary>
        public int PDEFFILE_COL_OPER_END;

        /// <summary>
        /// 画面項目定義ファイルのブロック情報ブロック列番号
        /// </summary>
        public int PDEFFILE_COL_BLOCKNO = PanelSpecBlkInfo.PDEFFILE_COL_BLOCKNO;

        /// <summary>
        /// 画面項目定義ファイルのブロック（エレメント）情報記号列番号
        /// </summary>
        public int PDEFFILE_COL_SYMBOL = PanelSpecBlkInfo.PDEFFILE_COL_SYMBOL;

        /// <summary>
        /// 画面項目定義ファイルのブロック（エレメント）情報エレメント名列番号
        /// </summary>
        public int PDEFFILE_COL_ELENM = 4;

        /// <summary>
        /// 画面項目定義ファイルのブロック（エレメント）情報メッセージ・ラベル列番号
        /// </summary>
        public int PDEFFILE_COL_MSGLBL = 6;

        /// <summary>
        /// 画面項目定義ファイルのブロック（エレメント）情報ラベル列番号
        /// </summary>
        public int PDEFFILE_COL_LBL = 7;

        /// <summary>
        /// 画面項目定義ファイルのブロック（エレメント）情報データタイプ列番号
        /// </summary>
        public int PDEFFILE_COL_DTYPE = 9;

        /// <summary>
        /// 画面項目定義ファイルのブロック（エレメント）情報部品タイプ列番号
        /// </summary>
        public int PDEFFILE_COL_PTYPE = 11;

        /// <summary>
        /// 画面項目定義ファイルのブロック（エレメント）情報長さ列番号
        /// </summary>
        public int PDEFFILE_COL_LEN = 12;

        /// <summary>
        /// 画面項目定義ファイルのブロック（エレメント）情報オプション列番号
        /// </summary>
        public int PDEFFILE_COL_OPT = 15;

        /// <summary>
        /// 画面項目定義ファイルのブロック（エレメント）情報メソッド記号列番号
        /// </summary>
        public int PDEFFILE_COL_METHOD = 17;
        /// <summary>
        /// 画面項目定義ファイルのブロック（エレメント）情報メソッド記号(イン側)列番号
        /// </summary>
        public int PDEFFILE_COL_METHOD_IN = 18;
        /// <summary>
        /// 画面項目定義ファイルのブロック（エレメント）情報メソッド記号(アウト側)列番号
        /// </summary>
        public int PDEFFILE_COL_METHOD_OUT = 19;

        /// <summary>
        /// 操作項目終了後の列数
        /// </summary>
        public int PDEFFILE_COL_NUM_AFTER_OPER_END = 2;


    }
}
