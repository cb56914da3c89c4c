// AI API サービスの代替（stand-in）の起動。使い方: mono AiApiService.exe [ポート番号（既定 5000）]
// ブックの設定 confAiapiRootUri を http://127.0.0.1:<ポート番号> にするとアドインがここを呼ぶ。
using System;

namespace AiApiService
{
    class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5000;
            using (AiApiServer server = new AiApiServer(port))
            {
                server.Start();
                Console.WriteLine("AI API service: http://127.0.0.1:{0}/ (Ctrl+C で終了)", port);
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }
    }
}
