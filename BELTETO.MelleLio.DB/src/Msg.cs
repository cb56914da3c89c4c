/*
 * Holds the texts shown to the user, grouped by region with code ranges: 0xx information, 1xx
 * errors, 2xx warnings, 3xx confirmations, 4xx and 5xx other, 6xx sheet-change logs. When a text
 * is formatted with string.Format, passing fewer arguments than its highest placeholder index
 * needs throws FormatException. Texts without placeholders can be shown as they are.
 */
using System;
using System.Security.Cryptography;

namespace BELTETO.MelleLio.DB
{
    public class Msg
    {
        #region INFO
        /// <summary>
        /// {0} is the database server and {1} the schema, each on its own line.
        /// </summary>
        public const String MSG_DBCONNOK = "MSG-001: データベースに正しく接続できました。\nDBサーバー：{0}\nスキーマ：{1}";

        /// <summary>
        /// {0} names the operation being confirmed.
        /// </summary>
        public const string MSG_CONFIRM = "MSG-002: {0}を進めますか ?";

        public const String MSG_OPENSHEET = "MSG-003:本機能の操作シートを開きました。操作シートの画面案内に従って操作情報を入力し、操作ボタンを再度クリックしてください。";

        public const String MSG_COPYSHEET = "MSG-004:操作シートをコピーし、新しい操作シートを作成しました。";

        public const String MSG_SUCCESS = "MSG-010: 処理完了しました。";

        public const String MSG_REFRESH = "MSG-011: プロジェクトフォルダ、又は解析結果出力フォルダの設定が変わりました。設定を自動反映します。";

        public const String MSG_NOCHANGE = "MSG-012: 更新がありませんでした。";

        public const String MSG_TRANSNM_CLIPBOARD = "MSG-013: 置換する内容を「Cltl-C」でコピーしてください。\nコピーした後に「OK」ボタンを押すと、置換の結果がクリップボードに出力され、「Ctrl-V」で貼り付けてください。";

        public const String MSG_CLIPBOARD_NOTEXT = "MSG-014: クリップボードに置換する内容がないでした。";

        public const String MSG_DBMODIFIED = "MSG-015: MCFrameデータベースの更新がありました。最新情報を反映する場合、再解析を実行してください。";

        public const String MSG_DBPARSEMODIFIED = "MSG-016: MCFrameデータベース解析の更新がありました。再解析を実行してください。";

        public const String MSG_OTHERPARSEMODIFIED = "MSG-017: DB実装以外の解析の更新がありました。再解析を実行してください。";

        public const String MSG_CLIPBOARD_COPIED = "MSG-018: クリップボードにコピーしました。";

        /// <summary>
        /// {0} takes the number of updated rows.
        /// </summary>
        public const string MSG_COMMIT = "MSG-019: {0} 行データ更新しました";

        public const string MSG_COPY_CLIPBOARD = "MSG-020:「Cltl-C」で内容コピーして、「OK」ボタンを押してください。\n※既にクリップボードに内容コピーした場合は、そのまま「OK」ボタンを押してください。";

        /// <summary>
        /// {0} takes the collected warning text, shown after a line break.
        /// </summary>
        public const String MSG_SUCCESS_WITH_WARN = "MSG-021: 処理完了しました。処理中ワーニングがありました。\n{0}";

        public const String MSG_SUCCESS_WITH_NO_CHANGE = "MSG-022: 処理完了しました。更新がありませんでした。";

        public const String MSG_SUCCESS_WITH_CHANGE = "MSG-023: 処理完了しました。更新がありました。";

        public const String MSG_SUCCESS_PATCH = "MSG-024: {0}適用が完了しました。変更内容を確認してください。";

        /// <summary>
        /// {0} goes in the leading brackets. The remaining lines are fixed instructions joined with
        /// + between constants, so the result is still a single compile-time string.
        /// </summary>
        public const String MSG_CLOSE_EXCEL_02 = "MSG-025:[{0}]マージツールの制限により、開いているExcelファイルを閉じる必要があります。 \n" +
                          "「02_mergeSpec.bat」を実行し、「02_mergeSpec.log」に EndVbaBatch ReturnCode: 0 が出力されていることをご確認ください。\n" +
                          "その後、実装仕様書の「来歴」シートに手動で追記を行ってください。";

        /// <summary>
        /// Same as MSG-025, except that it also names the second batch step and its log.
        /// </summary>
        public const String MSG_CLOSE_EXCEL_03 = "MSG-026:[{0}]マージツールの制限により、開いているExcelファイルを閉じる必要があります。 \n"+
                          "「02_mergeSpec.bat」、「03_gen.bat」を実行し、それぞれの出力ログに EndVbaBatch ReturnCode: 0 が出力されていることをご確認ください。\n" +
                          "その後、実装仕様書の「来歴」シートに手動で追記を行ってください。";


        #endregion

        #region ERROR
        public const string MSG_NOTFOUND = "MSG-101: {0}が見つかりません。";

        public const string MSG_REQUIRED = "MSG-102: {0}を設定してください。";

        public const String MSG_DBCONNNG = "MSG-103: DB接続がオープンできません。";

        /// <summary>
        /// {0} is the only placeholder, for where to apply; the \n breaks and circled numbers lay
        /// out the update steps.
        /// </summary>
        public const string MSG_SUPPORT_EXPIRED = "MSG-104: バージョンのサポート期限が切れています。\n\n継続利用することには、有償サポートを申し込みしてください。\n申し込み方法について、以下のサイトを参照してください。：{0}\n\nなお、無償利用することもできます。同サイトから最新のバージョンを入手し、バージョンを更新してください。\n\n※バージョン更新する方法 :\n①最新バージョンをダウンロードし、ブロック解除して、解凍します。\n②解凍後のファイルを旧バージョンの格納フォルダに上書きます。";

        public const string MSG_BADSTEP_MSG105 = "MSG-105: 作成用SQLを生成した後に、実行してください。";

        public const string MSG_FAILTOMERGE = "MSG-106: [{0}]がマージ対応外となります。マージ後のSQLスクリプトを実行する場合、該当のモジュールをコピーして、実行してください。";

        public const string MSG_SUPPORT_LICENSE = "MSG-107: 本ソフトを利用するには、有償ライセンス又は無償試しライセンスの何れかが必要となります。\n有償ライセンスの場合は、使用機能無制限、問い合わせサポート、最新バージョン情報の案内サービスを提供いたします。\n\n詳細が次の紹介PDF資料を参照してください。";

        /// <summary>
        /// {0} is the expiry shown and {1} where to apply.
        /// </summary>
        public const string MSG_SUPPORT_LICENSE_REMIND = "MSG-108: ライセンスの使用期限：{0} となります。\n\n継続で使用する場合、早めてライセンスファイル(License.txt)を更新してください。\nライセンスの申し込み方法は、以下のサイトを参照してください。\n{1}";

        /// <summary>
        /// {0} takes the failure detail.
        /// </summary>
        public const string MSG_BAD_LICENSE = "MSG-109: ライセンス認証失敗。エラー内容：{0}。";

        public const string MSG_AGREEMENT = "MSG-110: 本ソフトのご利用にあたっては、利用前提条件をご確認いただき、同意のうえでご使用ください。\n\n「はい（Y）」をクリックすると、同意したものとみなされます。\n「いいえ（N）」をクリックすると、本ソフトは終了します。";

        public const string MSG_NOTTARGET = "MSG-111:選択の操作対象ではありません。";

        public const string MSG_CHOOSE_REQUIRED = "MSG-112: {0}を選択してください。";

        /// <summary>
        /// {0} and {1} name the two different template kinds that were selected together.
        /// </summary>
        public const string MSG_CHOOSE_MULTI_CATALOG = "MSG-113: 複数種類{0}、{1}のテンプレートを選択することができません。\n一つの種類のテンプレートを選択してください。";

        public const string MSG_NOTTARGET_SPEC = "MSG-114:選択の実装設計書に対応するテンプレートがありません。実装設計書種類を確認してください。";

        public const string MSG_LINK_EX = "MSG-115:Hyperlinksの設定中にシステムエラーが発生しました。{0}";

        public const string MSG_CONFIRM_SAVESETTING = "MSG-120: 設定シートが更新されました。設定内容を現在の設定ファイルに保存しますか ?";

        /// <summary>
        /// {0} is the value that failed, and {1} is the format it was parsed as.
        /// </summary>
        public const string MSG_BADFORMAT = "MSG-121: {0}が{1}として解析できません。";

        public const string MSG_REQUIRED2 = "MSG-122: {0}を入力してください。";

        public const string MSG_IMG_CLIPBOARD_NOTFOUND = "MSG-130: クリップボードに画像コピーされていません。";
        /// <summary>
        /// {0} takes the table name on its own line.
        /// </summary>
        public const string MSG_ORG_TABLE_NOTFOUND = "MSG-140: 更新前のデータが取得できなかったため、リバート SQL の生成ができませんでした。\nテーブル：{0}";

        #endregion

        #region WARNNING
        public const string MSG_ALTERTBLSCRIPT_EXIST = "MSG-201: 指定のスクリプトがすでにあります。そのまま上書きますか？\n\n" +
            "① そのまま上書きの場合、「はい」を押して、処理を継続します。\n\n" +
            "② 上書きしない場合、「いいえ」を押して、処理を終了します。既存スクリプトの格納フォルダ名を変更してから、本機能を再度実行してください。";

        #endregion

        #region CONFIRM

        public const string MSG_NOTFOUND_CREATE = "MSG-301: {0}が見つかりません。作成しますか？";

        /// <summary>
        /// {0} is the column name that was not found.
        /// </summary>
        public const string MSG_NOTFOUND_COLUMN = "MSG-302: テーブルソースからカラム{0}が見つかりませんでした。\nDBソースが自動生成しているかを確認してください。" +
                          "\n※カラム名に特殊記号 #,$,_ が使用可能です。";

        public const string MSG_AFTER = "MSG-303: {0}を実行した後に、実行してください。。";

        public const string MSG_NOTSET = "MSG-304: {0}が未設定です。";

        public const string MSG_CONFIRM_RECREATE = "MSG-305: {0}が既にありました、再作成しますか？";

        #endregion

        #region OTHER

        public const string MSG_SAMPLE = "MSG-401: {0}が未設定です。{1}例を出力します。" ;

        /// <summary>
        /// {0} names the settings file that failed to load.
        /// </summary>
        public const string MSG_BAD_FILE = "MSG-402: 設定ファイル:[{0}] が正しく読み込むことができませんでした。ファイルを確認してください。";

        public const string MSG_WAIT = "MSG-501: この処理は数分かかる場合があります。しばらくお待ちください。";

        /// <summary>
        /// Same wait notice as MSG-501, but without a code and starting with ※, so it can follow
        /// other text.
        /// </summary>
        public const string MSG_WAIT2 = "※この処理は数分かかる場合があります。しばらくお待ちください。";
        #endregion

        #region EXCEL
        /// <summary>
        /// {2} fills the row slot, and {5} and {6} hold the old and new values on each side of ⇒.
        /// </summary>
        public const string MSG_EXCEL_UPD01 = "MSG-601: [{0}][{1}][行{2}][{3}]値変更 [{4}]:「{5}」⇒「{6}」";

        /// <summary>
        /// Uses the same first four slots as MSG-601, for an inserted row.
        /// </summary>
        public const string MSG_EXCEL_UPD02 = "MSG-602: [{0}][{1}][行{2}][{3}]新規行挿入。";

        /// <summary>
        /// Uses only the first two slots of MSG-601, for an inserted sheet.
        /// </summary>
        public const string MSG_EXCEL_UPD03 = "MSG-603: [{0}][{1}]新規シート挿入。";
        #endregion
    }
}
