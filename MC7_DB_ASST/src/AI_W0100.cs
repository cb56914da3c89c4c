/*
 * Posts an A0110 request as JSON to a route built from uri_root and returns the deserialized A0110
 * response. getUri builds the route, and the single-argument execAsync passes version -1 so the
 * unversioned route is called.
 */
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using System.Threading.Tasks;
using BELTETO.TALNORIO.AIAPI;

/// <summary>
/// Web API を叩くクラス
/// </summary>
namespace MC7_DB_ASST {
    public class AI_W0100 {
        public string uri_root = "http://localhost:5000";
        public AI_W0100(string uri_root) {
            this.uri_root = uri_root;
        }

        /// <summary>
        /// 指定のバージョンがない場合、常に最新版を呼び出す
        /// </summary>
        public string getUri(string rounte_id , int ver) {
            string uri = string.Format("{0}/{1}", this.uri_root, rounte_id);
            // A non-negative ver adds a version segment: ver 2 gives {root}/A0110/2, while -1
            // gives {root}/A0110.
            if ( 0 <= ver ) {
                uri = string.Format("{0}/{1}/{2}", this.uri_root, rounte_id, ver);
            }

            return uri;
        }

        public Task<A0110> execAsync(A0110 input) {
            return execAsync(-1, input);
        }

        public async Task<A0110> execAsync(int ver , A0110 input) {
            string route_id = "A0110";
            string uri = getUri(route_id, ver);

            var client = new HttpClient();
            // 出力時に Null を無視 で 冗長な表現を避けている
            var jsonSetting = new JsonSerializerSettings {
                NullValueHandling = NullValueHandling.Ignore
            };
            string json = JsonConvert.SerializeObject(input, jsonSetting);
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            var response = await client.PostAsync(uri, content);

            if ( response.IsSuccessStatusCode ) {
                // Json 文字列
                string resString = await response.Content.ReadAsStringAsync();
                // クラスに戻す
                A0110 resData = JsonConvert.DeserializeObject<A0110>(resString);

                return resData;
            }

            // Any non-success status yields null rather than an exception, so callers must check
            // the result for null.
            return null;
        }
    }
}
