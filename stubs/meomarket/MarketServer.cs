// Стенд вместо сайта продукта meomarket: HTTP сервер на 127.0.0.1.
//   GET  {base}                                                       - страница новостей (меню помощи)
//   GET  {base}last.json.txt?version=..&pcname=..&last_message_num=N - новости новее N и дистрибутив
//   GET  {base}distr/<файл>                                          - файл дистрибутива
//   POST {base}price_request                                          - запрос цен (multipart/form-data)
// Данные в папке: news.json (номер версии дистрибутива и статьи), distr\SetupMeo_<N>.zip
// (собирается при старте, если его нет), price_requests\ (принятые запросы цен).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace meomarket
{
    public class MarketServer : IDisposable
    {
        public const string NewsFileName = "news.json";
        public const string DistrFolderName = "distr";
        public const string PriceRequestsFolderName = "price_requests";
        public const string MsiName = "SetupMeo.msi";
        /// <summary>поле статьи с её номером</summary>
        public const string ArticleNumberField = "number";

        readonly string m_DataFolder;
        readonly HttpListener m_Listener = new HttpListener();
        Thread m_Thread;

        public MarketServer(int port, string data_folder)
        {
            m_DataFolder = Path.GetFullPath(data_folder);
            BaseUrl = string.Format("http://127.0.0.1:{0}/", port);
            m_Listener.Prefixes.Add(BaseUrl);
        }

        public string BaseUrl { get; private set; }

        public string DataFolder
        {
            get { return m_DataFolder; }
        }

        public void Start()
        {
            BuildDistrib();
            m_Listener.Start();
            m_Thread = new Thread(Listen) { IsBackground = true, Name = "meomarket" };
            m_Thread.Start();
        }

        public void Dispose()
        {
            if (m_Listener.IsListening)
                m_Listener.Stop();
            m_Listener.Close();
        }

        void Listen()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = m_Listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (InvalidOperationException)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Process(context));
            }
        }

        void Process(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                string path = request.Url.AbsolutePath;
                Console.WriteLine("{0} {1}", request.HttpMethod, request.Url);

                if (request.HttpMethod == "GET" && path == "/")
                    WriteText(response, HttpStatusCode.OK, "text/html", NewsPage());
                else if (request.HttpMethod == "GET" && path == "/last.json.txt")
                    WriteText(response, HttpStatusCode.OK, "text/plain", LastNews(request.QueryString["last_message_num"]));
                else if (request.HttpMethod == "GET" && path.StartsWith("/distr/"))
                    SendDistrib(response, Uri.UnescapeDataString(path.Substring("/distr/".Length)));
                else if (request.HttpMethod == "POST" && path == "/price_request")
                    WriteText(response, HttpStatusCode.OK, "text/plain", PriceRequest(request));
                else
                    WriteText(response, HttpStatusCode.NotFound, "text/plain", "not found: " + path);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                try
                {
                    WriteText(response, HttpStatusCode.InternalServerError, "text/plain", e.Message);
                }
                catch (Exception)
                {
                }
            }
        }

        static void WriteText(HttpListenerResponse response, HttpStatusCode status, string content_type, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            response.StatusCode = (int)status;
            response.ContentType = content_type + "; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            using (var s = response.OutputStream)
                s.Write(bytes, 0, bytes.Length);
        }

        #region Новости

        /// <summary>
        /// news.json: { "distrib_version_number": N, "articles": [ { "number": .., ... }, ... ] }
        /// </summary>
        Dictionary<string, object> ReadNews()
        {
            string text = File.ReadAllText(Path.Combine(m_DataFolder, NewsFileName), Encoding.UTF8);
            return (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(text);
        }

        static int DistribVersionNumber(Dictionary<string, object> news)
        {
            return Convert.ToInt32(news["distrib_version_number"]);
        }

        static string DistribFileName(int version_number)
        {
            return string.Format("SetupMeo_{0}.zip", version_number);
        }

        /// <summary>
        /// ответ на last.json.txt: дистрибутив (размер и md5 по файлу) и статьи с номером больше last_message_num
        /// </summary>
        string LastNews(string last_message_num)
        {
            int last = 0;
            int.TryParse(last_message_num, out last);

            var news = ReadNews();
            var articles = ((IEnumerable)news["articles"]).Cast<Dictionary<string, object>>()
                .Where(a => Convert.ToInt32(a[ArticleNumberField]) > last)
                .ToList();

            var answer = new Dictionary<string, object>();
            answer["product"] = DistribParams(DistribVersionNumber(news));
            answer["articles"] = articles;
            return new JavaScriptSerializer().Serialize(answer);
        }

        /// <summary>
        /// страница со всеми новостями, её открывает пункт меню "последние новости"
        /// </summary>
        string NewsPage()
        {
            var sb = new StringBuilder("<html><head><meta charset=\"utf-8\"><title>meomarket</title></head><body>");
            foreach (var a in ((IEnumerable)ReadNews()["articles"]).Cast<Dictionary<string, object>>()
                .OrderByDescending(a => Convert.ToInt32(a[ArticleNumberField])))
            {
                sb.AppendFormat("<h3>{0} {1}</h3><p>{2}</p>", System.Security.SecurityElement.Escape(Convert.ToString(a["date"])),
                    System.Security.SecurityElement.Escape(Convert.ToString(a["title"])), System.Security.SecurityElement.Escape(Convert.ToString(a["text"])));
            }
            return sb.Append("</body></html>").ToString();
        }

        Dictionary<string, object> DistribParams(int version_number)
        {
            var fi = new FileInfo(Path.Combine(m_DataFolder, DistrFolderName, DistribFileName(version_number)));
            if (!fi.Exists)
                return null;

            var product = new Dictionary<string, object>();
            product["distrib_version_number"] = version_number;
            product["filename"] = fi.Name;
            product["size"] = fi.Length;
            using (var md5 = System.Security.Cryptography.MD5.Create())
            using (var s = fi.OpenRead())
                product["md5"] = BitConverter.ToString(md5.ComputeHash(s)).Replace("-", "").ToLower();
            return product;
        }

        #endregion

        #region Дистрибутив

        /// <summary>
        /// собирает distr\SetupMeo_N.zip (OPC пакет с частью SetupMeo.msi), если его ещё нет:
        /// из SetupMeo.msi в папке данных, а без него - из заглушки
        /// </summary>
        void BuildDistrib()
        {
            int version_number = DistribVersionNumber(ReadNews());
            string distr_folder = Path.Combine(m_DataFolder, DistrFolderName);
            string zip_path = Path.Combine(distr_folder, DistribFileName(version_number));
            if (File.Exists(zip_path))
                return;

            Directory.CreateDirectory(distr_folder);
            string msi_path = Path.Combine(m_DataFolder, MsiName);
            byte[] msi = File.Exists(msi_path)
                ? File.ReadAllBytes(msi_path)
                : Encoding.ASCII.GetBytes(string.Format("meomarket stand-in: placeholder of {0}, version {1}\r\n", MsiName, version_number));

            using (var package = System.IO.Packaging.Package.Open(zip_path, FileMode.Create))
            {
                var part_uri = System.IO.Packaging.PackUriHelper.CreatePartUri(new Uri(MsiName, UriKind.Relative));
                var part = package.CreatePart(part_uri, "application/x-msi", System.IO.Packaging.CompressionOption.Normal);
                using (var s = part.GetStream())
                    s.Write(msi, 0, msi.Length);
            }
        }

        void SendDistrib(HttpListenerResponse response, string file_name)
        {
            // только файлы из папки distr
            string path = Path.Combine(m_DataFolder, DistrFolderName, Path.GetFileName(file_name));
            if (!File.Exists(path))
            {
                WriteText(response, HttpStatusCode.NotFound, "text/plain", "no distribution " + file_name);
                return;
            }
            byte[] bytes = File.ReadAllBytes(path);
            response.StatusCode = (int)HttpStatusCode.OK;
            response.ContentType = "application/zip";
            response.ContentLength64 = bytes.Length;
            using (var s = response.OutputStream)
                s.Write(bytes, 0, bytes.Length);
        }

        #endregion

        #region Запрос цен

        /// <summary>
        /// сохраняет части запроса в price_requests\<время>\: поля в fields.json, файлы под их именами
        /// </summary>
        string PriceRequest(HttpListenerRequest request)
        {
            byte[] body;
            using (var ms = new MemoryStream())
            {
                request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            var parts = MultipartForm.Parse(request.ContentType, body);

            string id = DateTime.Now.ToString("yyyyMMdd_HHmmss_fff");
            string folder = Path.Combine(m_DataFolder, PriceRequestsFolderName, id);
            Directory.CreateDirectory(folder);

            var fields = new Dictionary<string, object>();
            var files = new List<string>();
            foreach (var part in parts)
            {
                if (part.FileName == null)
                {
                    fields[part.Name] = Encoding.UTF8.GetString(part.Content);
                }
                else
                {
                    string file_name = Path.GetFileName(part.FileName);
                    File.WriteAllBytes(Path.Combine(folder, file_name), part.Content);
                    fields[part.Name] = file_name;
                    files.Add(file_name);
                }
            }
            var serializer = new JavaScriptSerializer();
            File.WriteAllText(Path.Combine(folder, "fields.json"), serializer.Serialize(fields), new UTF8Encoding(false));

            // ответ страница показывает как есть
            return string.Format("запрос принят, номер {0}, файлы: {1}", id, string.Join(", ", files));
        }

        #endregion
    }
}
