/*
 * Builds request objects for the A0100 similar-text search and posts them to an AI server. Each
 * CreateInputObject overload fills one A0100 object with a query text. Two of them supply the
 * texts to search as context entries built from template lists. The third names a vector index id
 * instead. AI_API joins a base path, the route id and an optional version into a URI, then posts
 * the object as JSON with null properties left out. It returns the server's JSON reply as a new
 * A0100 object, or throws when the status is not a success.
 */
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using BELTETO.MelleLio.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace MC7_DB_ASST
{
    public class AI_A0100
    {
        /// <summary>
        /// 入力オブジェクト作成
        /// </summary>
        /// <param name="tmpltLst"></param>
        /// <param name="query_text"></param>
        /// <returns></returns>
        public static BELTETO.TALNORIO.AIAPI.A0100 CreateInputObject(List<BELTETO.MelleLio.DB.GCodeTemplate> tmpltLst, string query_text)
        {
            BELTETO.TALNORIO.AIAPI.A0100 input = new BELTETO.TALNORIO.AIAPI.A0100();

            //キーワード検索対象文章リスト
            List<BELTETO.TALNORIO.AIAPI.A0100.ContextR> lstContext = new List<BELTETO.TALNORIO.AIAPI.A0100.ContextR>();
            foreach (var t in tmpltLst)
            {
                // Templates with a null or empty id are dropped without notice, so every context
                // entry carries a non-empty text_id.
                if (string.IsNullOrEmpty(t.id)) continue;
                BELTETO.TALNORIO.AIAPI.A0100.ContextR oContext = new BELTETO.TALNORIO.AIAPI.A0100.ContextR();
                // The entry is added before its fields are set; the list holds the same reference,
                // so the assignments below still show in the list.
                lstContext.Add(oContext);
                oContext.text_id = t.id;
                oContext.text = t.title;
                if (!string.IsNullOrEmpty(t.desc))
                {
                    // The description is appended after a newline, so title "A" with description
                    // "B" gives "A\nB"; with no description the text is the title alone.
                    oContext.text = oContext.text + "\n" + t.desc;
                }

            }
            // An empty or fully skipped template list still yields an empty array rather than
            // null, so contexts is sent as an empty list.
            input.contexts = lstContext.ToArray();

            //クエリ文字列
            BELTETO.TALNORIO.AIAPI.A0100.TextR oTxt = new BELTETO.TALNORIO.AIAPI.A0100.TextR();
            input.text = oTxt;

            //クエリ文字列
            oTxt.query_text = query_text;


            return input;
        }

        /// <summary>
        /// 入力オブジェクト作成
        /// </summary>
        /// <param name="tmpltLst"></param>
        /// <param name="query_text"></param>
        /// <returns></returns>
        public static BELTETO.TALNORIO.AIAPI.A0100 CreateInputObject(List<BELTETO.MelleLio.DB.CodeTemplate> tmpltLst, string query_text)
        {
            BELTETO.TALNORIO.AIAPI.A0100 input = new BELTETO.TALNORIO.AIAPI.A0100();

            //キーワード検索対象文章リスト
            List<BELTETO.TALNORIO.AIAPI.A0100.ContextR> lstContext = new List<BELTETO.TALNORIO.AIAPI.A0100.ContextR>();
            foreach (var t in tmpltLst)
            {
                // Same rules as the GCodeTemplate overload: entries without an id are skipped, and
                // title and description are joined by a newline.
                if (string.IsNullOrEmpty(t.id)) continue;
                BELTETO.TALNORIO.AIAPI.A0100.ContextR oContext = new BELTETO.TALNORIO.AIAPI.A0100.ContextR();
                lstContext.Add(oContext);
                oContext.text_id = t.id;
                oContext.text = t.title;
                if (!string.IsNullOrEmpty(t.desc))
                {
                    oContext.text = oContext.text + "\n" + t.desc;
                }

            }
            input.contexts = lstContext.ToArray();

            //クエリ文字列
            BELTETO.TALNORIO.AIAPI.A0100.TextR oTxt = new BELTETO.TALNORIO.AIAPI.A0100.TextR();
            input.text = oTxt;

            //クエリ文字列
            oTxt.query_text = query_text;


            return input;
        }

        /// <summary>
        /// 入力オブジェクト作成
        /// </summary>
        /// <param name="vector_index_id"></param>
        /// <param name="query_text"></param>
        /// <returns></returns>
        public static BELTETO.TALNORIO.AIAPI.A0100 CreateInputObject(string vector_index_id, string query_text)
        {
            BELTETO.TALNORIO.AIAPI.A0100 input = new BELTETO.TALNORIO.AIAPI.A0100();

            //キーワード検索対象文章リスト
            BELTETO.TALNORIO.AIAPI.A0100.IdxIdR oIdx = new BELTETO.TALNORIO.AIAPI.A0100.IdxIdR();
            // This overload sets idxId in place of contexts and does not assign contexts at all,
            // so the server is pointed at a stored index.
            input.idxId = oIdx;
            oIdx.vector_index_id = vector_index_id;


            //クエリ文字列
            BELTETO.TALNORIO.AIAPI.A0100.TextR oTxt = new BELTETO.TALNORIO.AIAPI.A0100.TextR();
            input.text = oTxt;

            //クエリ文字列
            oTxt.query_text = query_text;


            return input;
        }

    }

    /// <summary>
    /// 機能：AI処理の実施および、パス作成を処理します
    /// </summary>
    public class AI_API
    {
        /// <summary>
        /// getUri inserts "/" after this value, so a base path ending in a slash produces a double
        /// slash.
        /// </summary>
        public string uri_root;

        /// <summary>
        /// ベースパスを指定してインスタンスを生成
        /// </summary>
        /// <param name="uri_root"></param>
        public AI_API(string uri_root)
        {
            //AIサーバーのベースパスを指定してください
            this.uri_root = uri_root;

        }
        /// <summary>
        /// AI機能呼び出し用パス取得
        /// </summary>
        /// <param name="route_id">機能ID</param>
        /// <param name="ver">バージョン</param>
        /// <returns></returns>
        public string getUri(string route_id, int ver)
        {
            string uri = string.Format("{0}/{1}", uri_root, route_id);
            // Any negative version leaves out the version segment: route "A0100" with ver 2 gives
            // "root/A0100/2", and with ver -1 gives "root/A0100".
            if (ver >= 0)
            {
                uri = string.Format("{0}/{1}/{2}", uri_root, route_id, ver);
            }
            return uri;
        }

        /// <summary>
        /// 類似文章検索（非同期呼出）を実行
        /// （バージョン指定しない場合)
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<BELTETO.TALNORIO.AIAPI.A0100> execAsync(BELTETO.TALNORIO.AIAPI.A0100 input)
        {
            // -1 selects the URI without a version segment.
            return await execAsync(-1, input);
        }


        /// <summary>
        /// 類似文章検索（非同期呼出）を実行
        /// </summary>
        /// <param name="ver">バージョン指定</param>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<BELTETO.TALNORIO.AIAPI.A0100> execAsync(int ver, BELTETO.TALNORIO.AIAPI.A0100 input)
        {
            string APIID = "A0100";
            string uri = getUri(APIID, ver);

            HttpClient client = new HttpClient();

            JsonSerializerSettings jsonSettings = new JsonSerializerSettings();

            // Null properties are left out of the JSON, so only the fields filled by the chosen
            // CreateInputObject overload reach the server, for example idxId or contexts but not
            // both.
            jsonSettings.NullValueHandling = NullValueHandling.Ignore;

            //引数に与えるbodyを作る
            StringContent content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(input, jsonSettings), Encoding.UTF8, @"application/json");

            //APIの呼び出し結果を待ち受けるタスク
            HttpResponseMessage res = await client.PostAsync(uri, content);
            // On a non-success status the response body is not read; the exception text holds only
            // the reason phrase and the request message.
            if (res.IsSuccessStatusCode)
            {
                //成功した場合
                string str = await res.Content.ReadAsStringAsync();

                //デシリアライズ(Jsonから特定オブジェクトに変換する)
                return Newtonsoft.Json.JsonConvert.DeserializeObject<BELTETO.TALNORIO.AIAPI.A0100>(str);
            }
            else
            {
                //失敗した場合
                //例外に対してメッセージを設定して完了状態のタスクを表現
                throw new Exception(string.Format("{0}：{1}", res.ReasonPhrase, res.RequestMessage));
            }


        }
    }
}
