/*
 * Checks a configured server for news and for a newer installer archive, downloads and verifies
 * it, and offers to install it. CheckReadNews drives the sequence: it builds a URL holding the
 * assembly version, machine name and last seen message number, fetches the text, drops lines
 * starting with //, and parses the JSON into Responce. It then shows the articles, stores the
 * server's distribution parameters in the registry under HKCU, downloads if needed and prompts to
 * install. The download and install steps read those stored values, so they can act on a response
 * from an earlier run. Archives sit in the relative "distr" folder, and an archive's version is
 * the number in its trailing _N.zip suffix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using log4net;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Windows.Forms;

namespace meo
{
	public class NewsHelper
	{
		public static string distr_folder = "distr";
		/// <summary>
		/// Every persisted value is stored as a string under this HKCU subkey, which is built from
		/// the application's company and product names.
		/// </summary>
		private static string _RegKeyRoot
			= string.Format(@"SOFTWARE\{0}\{1}"
				, Application.CompanyName
				, Application.ProductName
				);

		private static ILog log = LogManager.GetLogger(typeof(NewsHelper));
		/// <summary>
		/// Filled both from the server response (filename) and from a disk scan (file_path); md5 is
		/// compared as lowercase hex without dashes.
		/// </summary>
		public class DistribParams
		{
			public int distrib_version_number;
			public String filename;
			public int size;
			public String md5;
			public string file_path;
		}
		public class Responce
		{
			public DistribParams product;
			public List<Forms.News.Article> articles;

			/// <summary>
			/// Returns null for null or empty text; parse errors are logged with the full text and
			/// rethrown.
			/// </summary>
			public static Responce FromJsonString(string txt_string)
			{
				if (string.IsNullOrEmpty(txt_string))
				{
					return null;
				}
				try
				{
					return JsonHelper.CreateSerializer().Deserialize<Responce>(txt_string);
				}
				catch (Exception)
				{
					log.ErrorFormat("can not parse json\r\n{0}", txt_string);
					throw;
				}
			}
		}

		/// <summary>
		/// убирает строки комментариев (из json файла)
		/// </summary>
		/// <param name="txt"></param>
		/// <returns></returns>
		private static string clear_line_comments(string txt)
		{
			using (StringWriter sw = new StringWriter())
			{
				using (StringReader sr = new StringReader(txt))
				{
					string l = sr.ReadLine();
					while (l != null)
					{
						if (!l.StartsWith("//"))
						{
							sw.WriteLine(l);
						}
						l = sr.ReadLine();
					}
					return sw.ToString();
				}
			}
		}

		/// <summary>
		/// Проверяем новости
		/// 
		/// </summary>
		public static void CheckReadNews(IWin32Window owner)
		{
			// The closing "}" message is in finally, so the progress log brackets stay paired even
			// on failure.
			Forms.Progress.ShowMessage("{ Запрашиваем последние новости системы SysaNo Медосмотры..");
			try
			{
				string url = BuildNewsUrl();
				Forms.Progress.ShowMessage(string.Format("url:\r\n{0}", url));
				string news_responce_text = RequestNews(url);
				string txt_json = clear_line_comments(news_responce_text);

				// May be null; the steps below tolerate that, and download and install still run
				// from previously stored registry values.
				Responce responce = Responce.FromJsonString(txt_json);

				SafeShowNews(owner, responce);
				SafeStoreNewsResponceInfo(responce);
				// Download comes before install, so the install step sees a newly fetched archive.
				SafeDownloadNewVersion();
				SafeInstallNewVersion(owner);
			}
			catch (Exception e)
			{
				Forms.Progress.ShowMessage("исключительная ситуация при работе с последними новостями!");
				log.Error("can not read news!", e);
			}
			finally
			{
				Forms.Progress.ShowMessage("} Закончили работать с новостями.");
			}
		}

		private static void SafeShowNews(IWin32Window owner, Responce responce)
		{
			if (responce != null)
			{
				meo.Forms.News.ShowModal(owner, responce.articles);
				int max_message_number = meo.Forms.News.MaxMessageNumber(responce.articles);
				if (0 != max_message_number)
				{
					// Only a non-zero maximum is stored, so a response without numbered articles
					// keeps the old counter, which the next news URL reports.
					LastMessageNumber = max_message_number;
				}
			}
		}

		public static void DownloadNewVersion()
		{
			string download_url = ServerArm_url;
			Forms.Progress.ShowMessage("Скачиваем дистрибутив с url ом\r\n" + download_url);
			// The local name is the URL tail starting at "SetupMeo", e.g. a URL ending
			// "/distr/SetupMeo_12.zip" gives "SetupMeo_12.zip".
			int bs_idx = download_url.IndexOf("SetupMeo");
			string download_filename = download_url.Substring(bs_idx);
			Forms.Progress.ShowMessage("Имя файла " + download_filename);

			Forms.Progress.ShowMessage("Проверяем наличие папки с дистрибутивами\r\n" + distr_folder);
			if (!Directory.Exists(distr_folder))
			{
				Forms.Progress.ShowMessage("создаём папку поскольку она не существует");
				Directory.CreateDirectory(distr_folder);
			}

			string file_name = Path.Combine(distr_folder, download_filename);
			Forms.Progress.ShowMessage("Запускаем загрузку файла");
			using (WebClient wc = new WebClient())
				wc.DownloadFile(ServerArm_url, file_name);

			Forms.Progress.ShowMessage("Загрузили дистрибутив, проверяем его параметры..");
			// Проверяем подлинность загруженного файла
			if (!CheckDownloadedDidtribParamsTheSameAsOnTheServer(GetDistribParamsFromDisk()))
			{
				Forms.Progress.ShowMessage("Параметры не соответствует сайту, удаляем сбойный файл");
				// удаляем сбойный файл
				File.Delete(file_name);
				return;
			}
			else
			{
				Forms.Progress.ShowMessage("Параметры загруженного дистрибутива соответствут сайту");
			}

			Forms.Progress.ShowMessage("Удаляем всё кроме скачанного..");

			// удалением всех старых
			DirectoryInfo di = new DirectoryInfo(distr_folder);
			FileInfo[] files = di.GetFiles();
			foreach (var fi in files)
			{
				// The comparison ignores case; every other file in the folder is deleted,
				// including an msi extracted earlier.
				if (0 != string.Compare(fi.Name, download_filename, true))
				{
					fi.Delete();
				}
			}
		}

		/// <summary>
		/// False for null; version, size and md5 must all equal the values stored in the registry.
		/// </summary>
		private static bool CheckDownloadedDidtribParamsTheSameAsOnTheServer(DistribParams downloaded_on_disk_distrib_params)
		{
			return
				downloaded_on_disk_distrib_params != null &&
				downloaded_on_disk_distrib_params.distrib_version_number == ServerArmOrderNumber &&
				downloaded_on_disk_distrib_params.size == ServerArmSize &&
				downloaded_on_disk_distrib_params.md5 == ServerArm_md5;
		}

		private static void SafeInstallNewVersion(IWin32Window owner)
		{
			// Определяем локальную версию
			if (ProductOrderNumber < ServerArmOrderNumber)
			{
				// Определяем версию скачанного дистрибутива на диске
				DistribParams distr_par = GetDistribParamsFromDisk();
				// The prompt appears only when the archive on disk matches the stored server
				// parameters.
				if (distr_par != null && CheckDownloadedDidtribParamsTheSameAsOnTheServer(distr_par))
				{
					DialogResult dr = MessageBox.Show(owner, "Доступна для установки новая версия \"АРМ Медосмотр\".\r\nЗапустить установку прямо сейчас?", "Запрос на установку новой версии \"АРМ Медосмотр\"", MessageBoxButtons.YesNo);
					if (DialogResult.Yes == dr)
					{
						// Устанавливаем новую систему
						InstallNewVersionOfDistrib();
					}
				}
			}
		}


		private static void SafeDownloadNewVersion()
		{
			// Определяем локальную версию
			if (ProductOrderNumber < ServerArmOrderNumber)
			{
				Forms.Progress.ShowMessage("Версия запущенной программы меньше версии дистрибутива, опубликованного на сайте!");

				Forms.Progress.ShowMessage("{ Проверяем актуальность скачанного дистрибутива..");
				Forms.Progress.ShowMessage("Собираем информацию о скачанном на диск дистрибутиве");
				DistribParams distr_par = GetDistribParamsFromDisk();

				Forms.Progress.ShowMessage("Сравниваем информацию о дистрибутиве с информацией на сайте..");
				// то проверяем наличие актуального дистрибутива на диске
				if (CheckDownloadedDidtribParamsTheSameAsOnTheServer(distr_par))
				{
					Forms.Progress.ShowMessage("На диске последний дистрибутив с сервера.");
				}
				else
				{
					DownloadNewVersion();
				}

				Forms.Progress.ShowMessage("} Проверили актуальность скачанного дистрибутива");
			}
		}

		/// <summary>
		/// Picks the *.zip with the highest suffix number; the first file is taken as is, later
		/// files with a lower number are skipped, and equal ones overwrite. Example: SetupMeo_7.zip
		/// then SetupMeo_9.zip gives 9. Returns null when the folder is missing or holds no zip. An
		/// MD5 is computed for each file that wins along the way.
		/// </summary>
		public static DistribParams GetDistribParamsFromDisk()
		{
			DistribParams distr_par = null;
			DirectoryInfo di = new DirectoryInfo(distr_folder);
			if (di.Exists)
			{
				foreach (var fi in di.GetFiles("*.zip"))
				{
					int ver_num_from_file = OrderNumberByFileName(fi.Name);
					if (distr_par == null)
					{
						distr_par = new DistribParams();
					}
					else if (ver_num_from_file < distr_par.distrib_version_number)
					{
						continue;
					}

					// заполняем
					distr_par.size = (int)fi.Length;
					// вычисляем md5
					using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
					{
						using (System.IO.Stream s = System.IO.File.OpenRead(fi.FullName))
						{
							byte[] b_md5 = md5.ComputeHash(s);
							distr_par.md5 = BitConverter.ToString(b_md5).Replace("-", "").ToLower();
						}
					}
					distr_par.distrib_version_number = OrderNumberByFileName(fi.Name);
					distr_par.file_path = fi.FullName;
				}

			}
			return distr_par;
		}

		private static int OrderNumberByFileName(string fname)
		{
			// Needs an underscore, digits and ".zip" at the end; "SetupMeo_15.zip" gives 15, while
			// "_.zip" or a name without the suffix gives 0.
			Regex re = new Regex(@"_(\d*)\.zip$");
			Match m = re.Match(fname);
			if (m != null && m.Groups != null && 2 == m.Groups.Count)
			{
				string num_txt = m.Groups[1].Value;
				int num = 0;
				if (int.TryParse(num_txt, out num))
				{
					return num;
				}
			}
			return 0;
		}

		private static void SafeStoreNewsResponceInfo(Responce responce)
		{
			if (responce != null && responce.product != null)
			{
				DistribParams product = responce.product;
				ServerArmOrderNumber = product.distrib_version_number;
				ServerArmSize = product.size;
				ServerArm_md5 = product.md5;
				// Прямая ссылка на скачивание файла дистрибутива
				ServerArm_url = GetMeoMarketBaseUrl() + @"distr/" + product.filename;
			}
		}

		public static int ProductOrderNumber
		{
			get
			{
				int pon;
				// A missing or non-numeric config value gives 0.
				if (int.TryParse(System.Configuration.ConfigurationManager.AppSettings["product.order_number"], out pon))
				{
					return pon;
				}
				return 0;
			}
		}
		/// <summary>
		/// запрашивает новости по url и возвращает текст ответа
		/// (при ответе с ошибкой - не более 100 первых строк)
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		private static string RequestNews(string url)
		{
			Forms.Progress.ShowMessage("Создаём web запрос..");
			HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(url);
			Forms.Progress.ShowMessage("Настраиваем прокси..");
			//установить .Proxy
			webrequest.Proxy = WebRequest.DefaultWebProxy;

			Forms.Progress.ShowMessage("Получаем ответ..");
			// HttpWebRequest throws WebException for error statuses such as 404; CheckReadNews
			// catches it.
			using (HttpWebResponse response = (HttpWebResponse)webrequest.GetResponse())
			{
				Forms.Progress.ShowMessage("Получили ответ");
				HttpStatusCode statusCode = response.StatusCode;
				Forms.Progress.ShowMessage(string.Format("status={0}.", statusCode));

				Forms.Progress.ShowMessage("Открываем ответ..");
				using (var stream = response.GetResponseStream())
				using (var sr = new StreamReader(stream, Encoding.UTF8))
				{
					Forms.Progress.ShowMessage("Читаем ответ..");
					if (HttpStatusCode.OK == statusCode)
					{
						string whole_json = sr.ReadToEnd();
						Forms.Progress.ShowMessage(string.Format("прочитали все {0} символов ответа", whole_json.Length));
						return whole_json;
					}
					else
					{
						StringBuilder buf_sb = new StringBuilder();
						int line;
						// Keeps at most 100 lines; the caller still tries to parse this text as
						// JSON.
						for (line = 0; line < 100; line++)
						{
							string readLine = sr.ReadLine();
							if (readLine == null)
							{
								break;
							}
							buf_sb.AppendLine(readLine);
						}
						Forms.Progress.ShowMessage(string.Format("прочитали {0} символов ответа ({1} строк)", buf_sb.Length, line));
						return buf_sb.ToString();
					}
				}
			}

		}

		/// <summary>
		/// Получить базовый url к серверу - корректируем последний "/"
		/// </summary>
		/// <returns></returns>
		public static string GetMeoMarketBaseUrl()
		{
			// The setting must exist. Anything after the last slash is cut, so "a/b/page" becomes
			// "a/b/", and a value already ending in "/" is unchanged.
			string meo_market_base_url = System.Configuration.ConfigurationManager.AppSettings["meomarket.base_url"];
			int last_slash_index = meo_market_base_url.LastIndexOf('/');
			if (last_slash_index != meo_market_base_url.Length - 1)
			{
				meo_market_base_url = meo_market_base_url.Substring(0, last_slash_index + 1);
			}

			return meo_market_base_url;

		}
		private static string BuildNewsUrl()
		{
			System.Reflection.AssemblyName an = System.Reflection.Assembly.GetEntryAssembly().GetName();
			string version = an.Version.ToString();
			string host = Environment.MachineName;
			int last_message_num = LastMessageNumber;

			string meo_market_base_url = GetMeoMarketBaseUrl();
			string url = string.Format(
				"{0}last.json.txt?version={1}&pcname={2}&last_message_num={3}",
				meo_market_base_url,
				version,
				host,
				last_message_num);
			return url;
		}
		// Учёт номера последнего сообщения
		public static int LastMessageNumber
		{
			get
			{
				string val = NewsHelper.ReadFromHKCU(_RegKeyRoot, "last_message_num");
				// A missing or empty registry value reads as 0.
				return string.IsNullOrEmpty(val) ? 0 : Int16.Parse(val);
			}
			set
			{
				NewsHelper.WriteToHKCU(_RegKeyRoot, "last_message_num", value.ToString());
			}
		}

		public static int ServerArmOrderNumber
		{
			get
			{
				string val = ReadFromHKCU(_RegKeyRoot, "server_arm_order_num");
				// A missing or empty registry value reads as 0.
				return string.IsNullOrEmpty(val) ? 0 : Int16.Parse(val);
			}
			set
			{
				WriteToHKCU(_RegKeyRoot, "server_arm_order_num", value.ToString());
			}
		}
		public static int ServerArmSize
		{
			get
			{
				string val = ReadFromHKCU(_RegKeyRoot, "server_arm_size");
				return string.IsNullOrEmpty(val) ? 0 : int.Parse(val);
			}
			set
			{
				WriteToHKCU(_RegKeyRoot, "server_arm_size", value.ToString());
			}
		}
		public static string ServerArm_md5
		{
			get
			{
				// Returns an empty string when absent, since ReadFromHKCU maps a missing value to
				// "".
				string val = ReadFromHKCU(_RegKeyRoot, "server_arm_md5");
				return val;
			}
			set
			{
				WriteToHKCU(_RegKeyRoot, "server_arm_md5", value.ToString());
			}
		}
		public static string ServerArm_url
		{
			get
			{
				return ReadFromHKCU(_RegKeyRoot, "server_arm_url");
			}
			set
			{
				WriteToHKCU(_RegKeyRoot, "server_arm_url", value.ToString());
			}
		}

		private static string ReadFromHKCU(string key, string param)
		{
			// CreateSubKey opens the key or creates it, so even a read leaves the key in place; a
			// missing value returns "".
			Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(key);
			try
			{
				object v = rk.GetValue(param);
				return null == v ? "" : v.ToString();
			}
			finally
			{
				rk.Close();
			}
		}
		private static void WriteToHKCU(string key, string param, string value)
		{
			Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(key);
			try
			{
				rk.SetValue(param, value);
			}
			finally
			{
				rk.Close();
			}
		}

		/// <summary>
		/// базовая функция для копирования двух потоков
		/// </summary>
		/// <param name="input"></param>
		/// <param name="output"></param>
		private static void CopyStream(Stream input, Stream output)
		{
			// Copies in 32 KB chunks and restores the input's Position afterwards, which needs a
			// seekable input stream.
			byte[] buffer = new byte[32768];
			long offset = input.Position;
			while (true)
			{
				int read = input.Read(buffer, 0, buffer.Length);
				if (read <= 0)
					break;
				output.Write(buffer, 0, read);
			}
			input.Position = offset;
		}
		public static void InstallNewVersionOfDistrib()
		{
			// Определяем версию скачанного дистрибутива на диске
			DistribParams distr_par = GetDistribParamsFromDisk();
			if (distr_par != null)
			{
				// Получаем msi из zip
				string msi_name = @"SetupMeo.msi";
				string zip_path = distr_par.file_path;
				// The msi is extracted next to the zip; an existing one is deleted first because
				// FileMode.CreateNew fails if the file exists.
				string msi_file_path = Path.Combine(Path.GetDirectoryName(zip_path), msi_name);
				if (File.Exists(msi_file_path))
					File.Delete(msi_file_path);

				using (System.IO.Packaging.Package zip = System.IO.Packaging.Package.Open(zip_path, FileMode.Open))
				{
					// The zip is opened as an Open Packaging Conventions package and must contain
					// a root part named SetupMeo.msi.
					Uri partUriDocument = System.IO.Packaging.PackUriHelper.CreatePartUri(new Uri(msi_name, UriKind.Relative));
					using (Stream from = zip.GetPart(partUriDocument).GetStream())
					{
						using (Stream to = new FileStream(msi_file_path, FileMode.CreateNew))
						{
							CopyStream(from, to);
						}
					}
				}

				// Запускаем msi
				Process.Start(msi_file_path);
				// Закрываем себя
				Application.Exit();
			}
		}
	}
}
