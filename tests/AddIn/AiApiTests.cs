using AiApiService;
using BELTETO.MelleLio.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace MC7_DB_ASST.Tests.AddIn
{
    // AI API: クライアント (AI_API / AI_W0100) から代替サービスへ類似文章検索
    public class AiApiTests : IDisposable
    {
        private readonly AiApiServer server;
        private readonly string root;

        public AiApiTests()
        {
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

        [Fact]
        public void A0100_RanksContextsBestFirst_ThenReusesTheIndex()
        {
            var lstTmplt = new List<GCodeTemplate>
            {
                new GCodeTemplate { id = "T1", title = "SQL実行", desc = "選択したSQLを実行する" },
                new GCodeTemplate { id = "T2", title = "テーブル定義書出力", desc = "テーブルの定義を出力する" },
                new GCodeTemplate { id = "T3", title = "テーブル一覧" },
                new GCodeTemplate { id = null, title = "テーブル定義" },
            };
            var input = AI_A0100.CreateInputObject(lstTmplt, "テーブル定義を出力");
            input.text.top_row_num = 2;
            AI_API api = new AI_API(root);
            var output = api.execAsync(input).Result;

            Assert.Equal(new[] { "T2", "T3" }, output.results.Select(r => r.text_id));
            Assert.True(output.results[0].similarity > output.results[1].similarity);

            // 2回目以降は索引IDだけを送る
            var again = api.execAsync(1, AI_A0100.CreateInputObject(output.idxId.vector_index_id, "SQLを実行")).Result;
            Assert.Equal("T1", again.results[0].text_id);
            Assert.Equal(3, again.results.Length);
        }

        [Fact]
        public void A0100_UnknownIndexIdFails()
        {
            AI_API api = new AI_API(root);
            var exc = Assert.Throws<AggregateException>(() => api.execAsync(AI_A0100.CreateInputObject("nope", "SQL")).Result);
            Assert.Contains("Not Found", exc.InnerException.Message);
        }

        [Fact]
        public void A0110_RanksContexts_AndAFailedCallGivesNull()
        {
            var lstTmplt = new List<CodeTemplate>
            {
                new CodeTemplate { id = "C1", title = "ファイルを開く" },
                new CodeTemplate { id = "C2", title = "ウィンドウを閉じる", desc = "画面を閉じる" },
            };
            AI_W0100 api = new AI_W0100(root);
            var output = api.execAsync(AI_A0110.CreateInputObject(lstTmplt, "画面を閉じる")).Result;
            Assert.Equal(new[] { "C2", "C1" }, output.results.Select(r => r.text_id));

            var bad = AI_A0110.CreateInputObject(lstTmplt, "x");
            bad.text = null;
            Assert.Null(api.execAsync(bad).Result);
        }
    }
}
