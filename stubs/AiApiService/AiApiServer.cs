// AI API サービスの代替（stand-in）。本物の類似文章検索サービスは手元にないため、
// 127.0.0.1 で POST {root}/A0100[/ver] と {root}/A0110[/ver] を受け、
// リクエストの各文脈をクエリ文字列との類似度（文字バイグラムのコサイン類似度）で順位付けして返す。
using BELTETO.TALNORIO.AIAPI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace AiApiService
{
    public class AiApiServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        //vector_index_id → 登録済み文脈
        private readonly Dictionary<string, A0100.ContextR[]> dictIdx = new Dictionary<string, A0100.ContextR[]>();
        private static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        public AiApiServer(int port)
        {
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
        }

        public void Start()
        {
            listener.Start();
            Task.Run(Loop);
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                Handle(ctx);
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            int status = 200;
            string body;
            try
            {
                //パスの末尾が A0100 / A0110、またはその後にバージョン
                string[] seg = ctx.Request.Url.AbsolutePath.Trim('/').Split('/');
                string api = seg.LastOrDefault(s => s == "A0100" || s == "A0110");
                string req = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                if (ctx.Request.HttpMethod != "POST" || api == null || Array.IndexOf(seg, api) < seg.Length - 2)
                {
                    status = 404;
                    body = "not found";
                }
                else
                {
                    body = api == "A0100" ? RunA0100(req) : RunA0110(req);
                }
            }
            catch (KeyNotFoundException exc)
            {
                status = 404;
                body = exc.Message;
            }
            catch (Exception exc)
            {
                status = 400;
                body = exc.Message;
            }
            byte[] buf = Encoding.UTF8.GetBytes(body);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = status == 200 ? "application/json; charset=utf-8" : "text/plain; charset=utf-8";
            ctx.Response.ContentLength64 = buf.Length;
            ctx.Response.OutputStream.Write(buf, 0, buf.Length);
            ctx.Response.Close();
        }

        //類似文章検索：文脈を登録（または登録済みの索引を使用）して順位付け
        private string RunA0100(string req)
        {
            A0100 input = JsonConvert.DeserializeObject<A0100>(req);
            A0100.ContextR[] contexts = input.contexts;
            string idxId;
            lock (dictIdx)
            {
                if (contexts != null)
                {
                    idxId = Md5(JsonConvert.SerializeObject(contexts));
                    dictIdx[idxId] = contexts;
                }
                else
                {
                    idxId = input.idxId?.vector_index_id;
                    if (idxId == null || !dictIdx.TryGetValue(idxId, out contexts))
                    {
                        throw new KeyNotFoundException("vector_index_id not found: " + idxId);
                    }
                }
            }
            A0100 output = new A0100();
            output.idxId = new A0100.IdxIdR { vector_index_id = idxId, md5 = idxId };
            output.text = input.text;
            output.results = Rank(contexts.Select(c => Tuple.Create(c.text_id, c.text)), input.text.query_text, input.text.top_row_num)
                .Select(r => new A0100.ResultR { text_id = r.Item1, similarity = r.Item2 }).ToArray();
            return JsonConvert.SerializeObject(output, jsonSettings);
        }

        //類似文章検索（文脈は毎回リクエストで渡す）
        private string RunA0110(string req)
        {
            A0110 input = JsonConvert.DeserializeObject<A0110>(req);
            A0110 output = new A0110();
            output.results = Rank((input.contexts ?? new A0110.ContextR[0]).Select(c => Tuple.Create(c.text_id, c.text)), input.text.query_text, input.text.top_row_num)
                .Select(r => new A0110.ResultR { text_id = r.Item1, similarity = r.Item2 }).ToArray();
            return JsonConvert.SerializeObject(output, jsonSettings);
        }

        /// <summary>
        /// 類似度の高い順に並べ、top_row_num 件（未指定なら全件）に絞る
        /// </summary>
        private static List<Tuple<string, double>> Rank(IEnumerable<Tuple<string, string>> contexts, string query, int? top)
        {
            Dictionary<string, int> q = Bigrams(query);
            return contexts
                .Select(c => Tuple.Create(c.Item1, Cosine(q, Bigrams(c.Item2))))
                .OrderByDescending(r => r.Item2)
                .Take(top ?? int.MaxValue)
                .ToList();
        }

        //文字バイグラムの出現数（1文字ならその文字）
        private static Dictionary<string, int> Bigrams(string s)
        {
            s = (s ?? string.Empty).ToLowerInvariant();
            Dictionary<string, int> dict = new Dictionary<string, int>();
            if (s.Length == 1) dict[s] = 1;
            for (int i = 0; i < s.Length - 1; i++)
            {
                string g = s.Substring(i, 2);
                dict[g] = dict.TryGetValue(g, out int n) ? n + 1 : 1;
            }
            return dict;
        }

        private static double Cosine(Dictionary<string, int> a, Dictionary<string, int> b)
        {
            double dot = a.Where(kv => b.ContainsKey(kv.Key)).Sum(kv => (double)kv.Value * b[kv.Key]);
            double norm = Math.Sqrt(a.Values.Sum(v => (double)v * v)) * Math.Sqrt(b.Values.Sum(v => (double)v * v));
            return norm == 0 ? 0 : dot / norm;
        }

        private static string Md5(string s)
        {
            using (MD5 md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("x2")));
            }
        }
    }
}
