// News and updates and the price request against the stand-in for the product's
// site meomarket; the news checks run in a domain of their own as meo.exe runs them (ProgramDomain).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using meo.Forms;
using Xunit;

namespace meo.Tests
{
    public class NewsTests : ProgramDomain
    {
        const string NewsJson = @"{ ""distrib_version_number"": 2, ""articles"": [
            { ""number"": 1, ""date"": ""15.01.2024"", ""title"": ""Первая новость"", ""text"": ""уже прочитана"" },
            { ""number"": 2, ""date"": ""01.03.2024"", ""title"": ""Вторая новость"", ""text"": ""подбор ЛПУ"" },
            { ""number"": 3, ""date"": ""20.05.2024"", ""title"": ""Третья новость"", ""text"": ""версия 2"" } ] }";

        public NewsTests() : base(NewsJson) { }

        static string ServerDistrib(string folder)
        {
            return Path.Combine(folder, "market", meomarket.MarketServer.DistrFolderName, "SetupMeo_2.zip");
        }

        /// <summary>
        /// In the news domain: the distribution folder named as Program names it (the app-data
        /// folder + @"Selnoria\Meo" + "distr"), news 1 already read, and the dialogs the job opens
        /// answered at once (the install offer with "no"); their texts are kept.
        /// </summary>
        static Timer AnswerNewsDialogs(Dictionary<string, object> results)
        {
            NewsHelper.distr_folder = Path.Combine(Path.Combine(Folder, @"Selnoria\Meo"), "distr");
            NewsHelper.LastMessageNumber = 1;
            return AnswerDialogs(results);
        }

        static void KeepResults(Dictionary<string, object> results)
        {
            results["last_message_num"] = NewsHelper.LastMessageNumber;
            results["files"] = Directory.GetFiles(NewsHelper.distr_folder).Select(Path.GetFileName).ToArray();
            Keep(results);
        }

        static void CheckNewsTwice()
        {
            var r = new Dictionary<string, object>();
            using (AnswerNewsDialogs(r))
            {
                NewsHelper.CheckReadNews(null);
                NewsHelper.CheckReadNews(null);
            }
            KeepResults(r);
        }

        [Fact]
        public void CheckReadNews_ShowsUnreadNews_RemembersLast_DownloadsNewerDistribution()
        {
            var result = RunInDomain(CheckNewsTwice);

            var shown = (string[])result["dialogs"];
            // the second check gets no news: only the install offer is shown again
            Assert.Equal(3, shown.Length);
            Assert.Contains("Вторая новость", shown[0]);
            Assert.Contains("Третья новость", shown[0]);
            Assert.DoesNotContain("Первая новость", shown[0]);
            Assert.StartsWith("Запрос на установку новой версии", shown[1]);
            Assert.StartsWith("Запрос на установку новой версии", shown[2]);
            Assert.Equal(3, result["last_message_num"]);

            Assert.Equal(new[] { "SetupMeo_2.zip" }, (string[])result["files"]);
            Assert.Equal(File.ReadAllBytes(ServerDistrib(m_Folder)),
                File.ReadAllBytes(Path.Combine(m_Folder, "Selnoria", "Meo", "distr", "SetupMeo_2.zip")));
        }

        static void DownloadDamaged()
        {
            var r = new Dictionary<string, object>();
            using (AnswerNewsDialogs(r))
            {
                NewsHelper.CheckReadNews(null);
            }
            // the site's file changes after its news: same size, so only the md5 tells
            string server_distrib = ServerDistrib(Folder);
            byte[] bytes = File.ReadAllBytes(server_distrib);
            bytes[bytes.Length / 2] ^= 0xFF;
            File.WriteAllBytes(server_distrib, bytes);
            NewsHelper.DownloadNewVersion();
            KeepResults(r);
        }

        [Fact]
        public void DownloadNewVersion_DeletesDistributionNotMatchingTheNews()
        {
            var result = RunInDomain(DownloadDamaged);

            Assert.Empty((string[])result["files"]);
        }

        [Fact]
        public void PriceRequest_MultipartPostReachesTheSite()
        {
            // file bytes with a line break and dashes, as a zip may hold
            byte[] mec = Encoding.ASCII.GetBytes("PK\r\n--\r\n\r\nlist.xml");
            HttpStatusCode status;
            string answer = ExternalHelper.HttpPostUploadFile(m_Market.BaseUrl + "price_request", out status,
                "СписокКонтингента.mec", "СписокКонтингента", "application/zip",
                s => s.Write(mec, 0, mec.Length),
                "Адресаты", "clinic@example.ru", "Комментарий", "до 1 июля");

            Assert.Equal(HttpStatusCode.OK, status);
            string folder = Directory.GetDirectories(Path.Combine(m_Market.DataFolder, meomarket.MarketServer.PriceRequestsFolderName)).Single();
            Assert.Contains(Path.GetFileName(folder), answer);
            var fields = new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(
                File.ReadAllText(Path.Combine(folder, "fields.json")));
            Assert.Equal("clinic@example.ru", fields["Адресаты"]);
            Assert.Equal("до 1 июля", fields["Комментарий"]);
            Assert.Equal(mec, File.ReadAllBytes(Path.Combine(folder, "СписокКонтингента.mec")));
        }
    }
}
