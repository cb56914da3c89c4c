/*
 * Each test starts an AiApiServer on a free loopback port and builds the base URL that AI_API
 * posts to. The first test follows the tree dialog's AI search in order. It builds a request from
 * templates, sends it, maps the answer's text_id values back to templates, then sends a second
 * request with only the returned index id and a new query. The second test shows that an unknown
 * index id fails on the server side. Dispose stops the server after each test.
 */
using AiApiService;
using BELTETO.MelleLio.DB;
using BELTETO.TALNORIO.AIAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace MC7_DB_ASST.Tests.AddIn
{
    // AI API: 木の画面の AI 検索が送る要求 (AI_A0100) と、AI_API が読み戻す答え (代替サービスへ)
    public class AiApiTests : IDisposable
    {
        private readonly AiApiServer server;
        private readonly string root;

        public AiApiTests()
        {
            // Port 0 lets the OS choose a free port; the listener is stopped again so the server
            // can bind that port right after.
            TcpListener tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            server = new AiApiServer(port);
            server.Start();
            root = "http://127.0.0.1:" + port + "/api";
        }

        public void Dispose()
        {
            server.Dispose();
        }

        // 木の画面の AI 検索 (DialogTALNORIOTree.SrchLeaf_AI) と同じ順に通す。順位は代替サービスが決めるので見ない
        [Fact]
        public void A0100_RequestFromTemplates_AnswerReadBackToTemplates_ThenIndexIdOnly()
        {
            // The third template has a null id and must be left out of the request, as the next
            // assertions check.
            var lstTmplt = new List<CodeTemplate>
            {
                new CodeTemplate { id = "T1", title = "SQL実行", desc = "選択したSQLを実行する" },
                new CodeTemplate { id = "T2", title = "テーブル一覧" },
                new CodeTemplate { id = null, title = "テーブル" },
            };
            // 1回目: id のあるテンプレートごとに「タイトル\n説明」を送る
            A0100 input = AI_A0100.CreateInputObject(lstTmplt, "テーブル定義");
            Assert.Equal(new[] { "T1", "T2" }, input.contexts.Select(c => c.text_id));
            Assert.Equal(new[] { "SQL実行\n選択したSQLを実行する", "テーブル一覧" }, input.contexts.Select(c => c.text));
            Assert.Equal("テーブル定義", input.text.query_text);
            // A first request carries the texts themselves and no index id yet.
            Assert.Null(input.idxId);

            // 答えの text_id から木の葉にするテンプレートを引き、索引IDを残す
            AI_API api = new AI_API(root);
            // Result blocks on the async call; a failure arrives wrapped in an AggregateException,
            // which the second test relies on.
            A0100 output = api.execAsync(input).Result;
            // Answers are sorted before comparing because only the set of matched templates is
            // checked, not their rank.
            Assert.Equal(new[] { "T1", "T2" }, output.results.Select(r => CG_Tools.GetCodeTemplate(lstTmplt, r.text_id).id).OrderBy(id => id));
            Assert.False(string.IsNullOrEmpty(output.idxId.vector_index_id));

            // 2回目以降: 索引IDと検索語だけを送り、答えは同じテンプレートを指す
            A0100 again = AI_A0100.CreateInputObject(output.idxId.vector_index_id, "SQLを実行");
            // A follow-up request made from an index id sends no contexts; the server must find
            // the texts by that id.
            Assert.Null(again.contexts);
            Assert.Equal(new[] { "T1", "T2" }, api.execAsync(again).Result.results.Select(r => r.text_id).OrderBy(id => id));
        }

        [Fact]
        public void A0100_UnknownIndexIdFails()
        {
            AI_API api = new AI_API(root);
            var exc = Assert.Throws<AggregateException>(() => api.execAsync(AI_A0100.CreateInputObject("nope", "SQL")).Result);
            // The server's not-found reply reaches the caller as the inner exception's message.
            Assert.Contains("Not Found", exc.InnerException.Message);
        }
    }
}
