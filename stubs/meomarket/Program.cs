// Стенд вместо сайта продукта meomarket: новости, дистрибутивы и запросы цен на 127.0.0.1.
using System;
using System.IO;

namespace meomarket
{
    static class Program
    {
        /// <summary>
        /// meomarket.exe [порт] [папка с данными]
        /// по умолчанию порт 8765 и папка data рядом с exe
        /// </summary>
        static int Main(string[] args)
        {
            int port = 8765;
            if (args.Length > 0 && !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: meomarket.exe [port] [data-dir]");
                return 1;
            }
            string data_folder = args.Length > 1
                ? args[1]
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

            using (var server = new MarketServer(port, data_folder))
            {
                server.Start();
                Console.WriteLine("meomarket: {0} (данные в {1}), Enter - остановить", server.BaseUrl, Path.GetFullPath(data_folder));
                // без консоли (запуск в фоне) ReadLine сразу вернёт null - тогда ждём до снятия процесса
                if (Console.ReadLine() == null)
                    System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
            return 0;
        }
    }
}
