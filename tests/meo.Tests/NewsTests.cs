// News and updates (job 12) and the price request (job 10) against the stand-in for the product's
// site meomarket, started on a free port of 127.0.0.1 with a temporary data folder.
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using meo.Forms;
using Xunit;

namespace meo.Tests
{
    public class NewsTests : IDisposable
    {
        const string NewsJson = @"{ ""distrib_version_number"": 2, ""articles"": [
            { ""number"": 1, ""date"": ""15.01.2024"", ""title"": ""Первая новость"", ""text"": ""уже прочитана"" },
            { ""number"": 2, ""date"": ""01.03.2024"", ""title"": ""Вторая новость"", ""text"": ""подбор ЛПУ"" },
            { ""number"": 3, ""date"": ""20.05.2024"", ""title"": ""Третья новость"", ""text"": ""версия 2"" } ] }";

        readonly string m_Folder = Path.Combine(Path.GetTempPath(), "meo_news_" + Guid.NewGuid().ToString("N"));
        readonly string m_MarketData;
        readonly meomarket.MarketServer m_Market;

        public NewsTests()
        {
            m_MarketData = Path.Combine(m_Folder, "market");
            Directory.CreateDirectory(m_MarketData);
            File.WriteAllText(Path.Combine(m_MarketData, meomarket.MarketServer.NewsFileName), NewsJson);

            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            m_Market = new meomarket.MarketServer(port, m_MarketData);
            m_Market.Start();
        }

        public void Dispose()
        {
            m_Market.Dispose();
            Directory.Delete(m_Folder, true);
        }

        string ServerDistrib
        {
            get { return Path.Combine(m_MarketData, meomarket.MarketServer.DistrFolderName, "SetupMeo_2.zip"); }
        }

        /// <summary>
        /// Runs a news job in its own domain, as meo.exe runs it: with appSettings of its own (the
        /// stand-in's address, product.order_number 1) and an entry assembly (BuildNewsUrl reads its
        /// version; the test runner's domain has none; its company and product name the registry key).
        /// The domain's data carries the folders in and the results out.
        /// </summary>
        Dictionary<string, object> RunNewsJob(CrossAppDomainDelegate job)
        {
            string config = Path.Combine(m_Folder, "meo.config");
            File.WriteAllText(config, string.Format(
                "<configuration><appSettings><add key=\"meomarket.base_url\" value=\"{0}\" />" +
                "<add key=\"product.order_number\" value=\"1\" /></appSettings></configuration>", m_Market.BaseUrl));

            string entry = Path.Combine(m_Folder, "meo_news_entry.exe");
            CompilerResults compiled = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(
                new CompilerParameters { GenerateExecutable = true, OutputAssembly = entry },
                "[assembly: System.Reflection.AssemblyCompany(\"meo.Tests\")]\n" +
                "[assembly: System.Reflection.AssemblyProduct(\"NewsTests\")]\n" +
                "static class Program { static void Main() {} }");
            Assert.False(compiled.Errors.HasErrors);

            AppDomain domain = AppDomain.CreateDomain("news", null, new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = config,
            });
            try
            {
                domain.SetData("distr_folder", Path.Combine(m_Folder, "distr"));
                domain.SetData("server_distrib", ServerDistrib);
                domain.ExecuteAssembly(entry);
                domain.DoCallBack(job);
                return new[] { "shown", "last_message_num", "files" }.ToDictionary(k => k, k => domain.GetData(k));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// In the news domain: the distribution folder, news 1 already read, and the dialogs the
        /// job opens answered at once (the install offer with "no"); their texts are kept.
        /// </summary>
        static Timer AnswerDialogs(List<string> shown)
        {
            NewsHelper.distr_folder = (string)AppDomain.CurrentDomain.GetData("distr_folder");
            NewsHelper.LastMessageNumber = 1;

            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    shown.Add(f.Text + ": " + string.Join(" ", f.Controls.Cast<Control>().Select(c => c.Text)));
                    f.Close();
                }
            };
            timer.Start();
            return timer;
        }

        static void KeepResults(List<string> shown)
        {
            AppDomain.CurrentDomain.SetData("shown", shown.ToArray());
            AppDomain.CurrentDomain.SetData("last_message_num", NewsHelper.LastMessageNumber);
            AppDomain.CurrentDomain.SetData("files",
                Directory.GetFiles(NewsHelper.distr_folder).Select(Path.GetFileName).ToArray());
        }

        static void CheckNewsTwice()
        {
            var shown = new List<string>();
            using (AnswerDialogs(shown))
            {
                NewsHelper.CheckReadNews(null);
                NewsHelper.CheckReadNews(null);
            }
            KeepResults(shown);
        }

        [Fact]
        public void CheckReadNews_ShowsUnreadNews_RemembersLast_DownloadsNewerDistribution()
        {
            var result = RunNewsJob(CheckNewsTwice);

            var shown = (string[])result["shown"];
            // the second check gets no news: only the install offer is shown again
            Assert.Equal(3, shown.Length);
            Assert.Contains("Вторая новость", shown[0]);
            Assert.Contains("Третья новость", shown[0]);
            Assert.DoesNotContain("Первая новость", shown[0]);
            Assert.StartsWith("Запрос на установку новой версии", shown[1]);
            Assert.StartsWith("Запрос на установку новой версии", shown[2]);
            Assert.Equal(3, result["last_message_num"]);

            Assert.Equal(new[] { "SetupMeo_2.zip" }, (string[])result["files"]);
            Assert.Equal(File.ReadAllBytes(ServerDistrib),
                File.ReadAllBytes(Path.Combine(m_Folder, "distr", "SetupMeo_2.zip")));
        }

        static void DownloadDamaged()
        {
            var shown = new List<string>();
            using (AnswerDialogs(shown))
            {
                NewsHelper.CheckReadNews(null);
            }
            // the site's file changes after its news: same size, so only the md5 tells
            string server_distrib = (string)AppDomain.CurrentDomain.GetData("server_distrib");
            byte[] bytes = File.ReadAllBytes(server_distrib);
            bytes[bytes.Length / 2] ^= 0xFF;
            File.WriteAllBytes(server_distrib, bytes);
            NewsHelper.DownloadNewVersion();
            KeepResults(shown);
        }

        [Fact]
        public void DownloadNewVersion_DeletesDistributionNotMatchingTheNews()
        {
            var result = RunNewsJob(DownloadDamaged);

            Assert.Empty((string[])result["files"]);
        }

        [Fact]
        public void PriceRequest_MultipartPostReachesTheSite()
        {
            // file bytes with a line break and dashes, as a zip may hold
            byte[] mec = Encoding.ASCII.GetBytes("PK\r\n--\r\n\r\nlist.xml");
            HttpStatusCode status;
            string answer = ExternalHelper.HttpUPostploadFile(m_Market.BaseUrl + "price_request", out status,
                "СписокКонтингента.mec", "СписокКонтингента", "application/zip",
                s => s.Write(mec, 0, mec.Length),
                "Адресаты", "clinic@example.ru", "Комментарий", "до 1 июля");

            Assert.Equal(HttpStatusCode.OK, status);
            string folder = Directory.GetDirectories(Path.Combine(m_MarketData, meomarket.MarketServer.PriceRequestsFolderName)).Single();
            Assert.Contains(Path.GetFileName(folder), answer);
            var fields = new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(
                File.ReadAllText(Path.Combine(folder, "fields.json")));
            Assert.Equal("clinic@example.ru", fields["Адресаты"]);
            Assert.Equal("до 1 июля", fields["Комментарий"]);
            Assert.Equal(mec, File.ReadAllBytes(Path.Combine(folder, "СписокКонтингента.mec")));
        }
    }
}
