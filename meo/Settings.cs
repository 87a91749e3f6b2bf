/*
 * Keeps the upload settings (signing certificate, service URL, list of service URLs and proxy
 * options) in memory and mirrors them to an XML file whose root is settings, with one child
 * element per key. LoadSettings reads the file, caches each element node and converts its text
 * into the public properties. SaveSettings first calls RestoreConfig so every node exists, then
 * copies the properties back into the nodes and writes the whole document out. CanUpload and
 * PrepareConnectionToOpen use the loaded values: the first checks that a certificate and URL are
 * present, the second builds a Connection with or without a proxy.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using CPW.API;
using CPW.Cryptography;
using System.Xml;
using System.IO;
using System.Net;
using GALRIRIX.Common;
using log4net;

namespace meo
{
    public class Settings
    {
        /// <summary>
        /// Element names under the settings root. LoadSettings selects them as /settings/NAME and
        /// RestoreConfig creates them under the same names, so renaming one makes existing files
        /// lose that value on load.
        /// </summary>
        private readonly string KEY_CERTIFICATE = "CERTIFICATE";
        private readonly string KEY_URL_CPW_SERVICE = "SERVICE";
        private readonly string KEY_SERVICES = "SERVICES";

        private readonly string KEY_USE_PROXY = "USE_PROXY";
        private readonly string KEY_PROXY_SERVER = "PROXY_SERVER";
        private readonly string KEY_PROXY_PORT = "PROXY_PORT";
        private readonly string KEY_AUTHORIZATION = "AUTHORIZATION";
        private readonly string KEY_PROXY_USER = "PROXY_USER";
        private readonly string KEY_PROXY_PASSWORD = "PROXY_PASSWORD";


        /// <summary>
        /// Document and nodes cached from the last load. Nodes missing from the file stay null
        /// until RestoreConfig appends them, and SaveSettings writes through these references.
        /// </summary>
        private XmlDocument m_XmlDocument;
        private XmlNode m_XmlNodeCertificate;
        private XmlNode m_XmlNodeUrlCPWService;
        private XmlNode m_XmlNodeServices;

        private XmlNode m_XmlNodeUseProxy;
        private XmlNode m_XmlNodeProxyServer;
        private XmlNode m_XmlNodeProxyPort;
        private XmlNode m_XmlNodeAuthorization;
        private XmlNode m_XmlNodeProxyUser;
        private XmlNode m_XmlNodeProxyPassword;

        public X509Certificate2 Certificate { get; set; }
        public String[] Services { get; set; }
        public String UrlService { get; set; }
        public bool IsUseProxy { get; set; }
        public String ProxyServer { get; set; }
        public String ProxyPort { get; set; }
        public bool IsAuthorization { get; set; }
        public String ProxyUser { get; set; }
        public String ProxyPassword { get; set; }

        /// <summary>
        /// Builds a throwaway instance and loads the default config_file on every read. Returns
        /// true only when the file exists, its certificate text matches an available certificate
        /// and the service URL is non-empty.
        /// </summary>
        public static bool CanUpload
        {
            get
            {
                Settings s = new Settings();

                return s.LoadSettings()
                    &&
                    (s.Certificate != null)
                    &&
                    !String.IsNullOrEmpty(s.UrlService);
            }
        }

        public static string default_url = "https://service.example/CPWapi/Service.asmx";
        
        /// <summary>
        /// Starts with two service URLs. A successful LoadSettings replaces this array with the
        /// file's list, or with a single default_url entry when the list element is missing or
        /// empty.
        /// </summary>
        public Settings()
        {
            Services = new String[] 
                { 
                    default_url,
                    "http://demo.service.example/cpw_kernel/Service.asmx"
                };
        }

        /// <summary>
        /// Makes sure a document and all nine elements exist before saving. With nothing loaded it
        /// starts from an empty settings root. With a loaded file it appends only the elements that
        /// file lacked, at the end of the root, and leaves the existing ones in place.
        /// </summary>
        private void RestoreConfig()
        {
            if (m_XmlDocument == null)
            {
                m_XmlDocument = new XmlDocument();
                m_XmlDocument.LoadXml("<settings></settings>");
            }

            if (m_XmlNodeCertificate == null)
                m_XmlNodeCertificate = m_XmlDocument.DocumentElement.AppendChild(m_XmlDocument.CreateElement(KEY_CERTIFICATE));

            if (m_XmlNodeUrlCPWService == null)
                m_XmlNodeUrlCPWService = m_XmlDocument.DocumentElement.AppendChild(m_XmlDocument.CreateElement(KEY_URL_CPW_SERVICE));

            if (m_XmlNodeServices == null)
                m_XmlNodeServices = m_XmlDocument.DocumentElement.AppendChild(m_XmlDocument.CreateElement(KEY_SERVICES));


            if (m_XmlNodeUseProxy == null)
                m_XmlNodeUseProxy = m_XmlDocument.DocumentElement.AppendChild(m_XmlDocument.CreateElement(KEY_USE_PROXY));

            if (m_XmlNodeProxyServer == null)
                m_XmlNodeProxyServer = m_XmlDocument.DocumentElement.AppendChild(m_XmlDocument.CreateElement(KEY_PROXY_SERVER));

            if (m_XmlNodeProxyPort == null)
                m_XmlNodeProxyPort = m_XmlDocument.DocumentElement.AppendChild(m_XmlDocument.CreateElement(KEY_PROXY_PORT));

            if (m_XmlNodeAuthorization == null)
                m_XmlNodeAuthorization = m_XmlDocument.DocumentElement.AppendChild(m_XmlDocument.CreateElement(KEY_AUTHORIZATION));

            if (m_XmlNodeProxyUser == null)
                m_XmlNodeProxyUser = m_XmlDocument.DocumentElement.AppendChild(m_XmlDocument.CreateElement(KEY_PROXY_USER));

            if (m_XmlNodeProxyPassword == null)
                m_XmlNodeProxyPassword = m_XmlDocument.DocumentElement.AppendChild(m_XmlDocument.CreateElement(KEY_PROXY_PASSWORD));
        }

        static public String config_file = "meo.config";

        /// <summary>
        /// A missing file is logged and yields false with all properties untouched. Otherwise
        /// ReadXML parses the file, and parse errors propagate as exceptions. Each property is then
        /// overwritten from its element, so an absent element gives a null string, a false flag, a
        /// null certificate or the one-entry default Services list.
        /// </summary>
        public bool LoadSettings(string config_file)
        {
            if (!File.Exists(config_file))
            {
                log.InfoFormat("Не найден файл {0}", config_file);
                return false;
            }

            m_XmlDocument = ReadXML(config_file);

            if (m_XmlDocument != null)
            {
                m_XmlNodeCertificate = m_XmlDocument.SelectSingleNode("/settings/" + KEY_CERTIFICATE);
                m_XmlNodeUrlCPWService = m_XmlDocument.SelectSingleNode("/settings/" + KEY_URL_CPW_SERVICE);
                m_XmlNodeServices = m_XmlDocument.SelectSingleNode("/settings/" + KEY_SERVICES);

                m_XmlNodeUseProxy = m_XmlDocument.SelectSingleNode("/settings/" + KEY_USE_PROXY);
                m_XmlNodeProxyServer = m_XmlDocument.SelectSingleNode("/settings/" + KEY_PROXY_SERVER);
                m_XmlNodeProxyPort = m_XmlDocument.SelectSingleNode("/settings/" + KEY_PROXY_PORT);
                m_XmlNodeAuthorization = m_XmlDocument.SelectSingleNode("/settings/" + KEY_AUTHORIZATION);
                m_XmlNodeProxyUser = m_XmlDocument.SelectSingleNode("/settings/" + KEY_PROXY_USER);
                m_XmlNodeProxyPassword = m_XmlDocument.SelectSingleNode("/settings/" + KEY_PROXY_PASSWORD);

                // The file stores only the certificate's ToString() text, which is matched back
                // against the available certificates. A certificate that is no longer available
                // therefore loads as null.
                Certificate = ConvertCertificate(XmlNodeToSettingsString(m_XmlNodeCertificate));
                UrlService = XmlNodeToSettingsString(m_XmlNodeUrlCPWService);
                Services = XmlNodeToSettingsStrings(m_XmlNodeServices);

                IsUseProxy = XmlNodeToSettingsBool(m_XmlNodeUseProxy);
                ProxyServer = XmlNodeToSettingsString(m_XmlNodeProxyServer);
                ProxyPort = XmlNodeToSettingsString(m_XmlNodeProxyPort);
                IsAuthorization = XmlNodeToSettingsBool(m_XmlNodeAuthorization);
                ProxyUser = XmlNodeToSettingsString(m_XmlNodeProxyUser);
                ProxyPassword = XmlNodeToSettingsString(m_XmlNodeProxyPassword);
            }

            return true;
        }

        public bool LoadSettings()
        {
            return LoadSettings(config_file);
        }

        /// <summary>
        /// Splits on ';' without trimming. For example, "a;b" gives ["a","b"], and "a;;b" gives
        /// three entries with an empty middle one.
        /// </summary>
        private string[] XmlNodeToSettingsStrings(XmlNode xml_node)
        {
            if ((xml_node != null) && !string.IsNullOrEmpty(xml_node.InnerText))
            {
                return xml_node.InnerText.Split(new [] { ';' });
            }

            return new string[] { default_url };
        }

        private string XmlNodeToSettingsString(XmlNode xml_node)
        {
            if (xml_node != null)
            {
                return xml_node.InnerText;
            }

            return null;
        }

        /// <summary>
        /// bool.Parse accepts only True or False, ignoring case. Any other text, including an empty
        /// element, throws FormatException out of LoadSettings.
        /// </summary>
        private bool XmlNodeToSettingsBool(XmlNode xml_node)
        {
            return (xml_node != null) && bool.Parse(xml_node.InnerXml);
        }

        private XmlDocument ReadXML(string fileName)
        {
            // With XmlResolver set to null, the reader does not fetch external resources such as
            // DTDs referenced by the file. The reader is closed in finally even when Load throws.
            XmlTextReader reader = new XmlTextReader(fileName);
            reader.XmlResolver = null;
            XmlDocument xmlDocument = new XmlDocument();
            try
            {
                xmlDocument.Load(reader);
            }
            finally
            {
                reader.Close();
            }

            return xmlDocument;
        }

        /// <summary>
        /// Returns the first certificate from Instance.GetPersonalCertificatesWithPrivateKey()
        /// whose ToString() equals the stored text. Returns null for empty text or when nothing
        /// matches.
        /// </summary>
        private X509Certificate2 ConvertCertificate(string scert)
        {
            if (!string.IsNullOrEmpty(scert))
            {
                foreach (X509Certificate2 cert in Instance.GetPersonalCertificatesWithPrivateKey())
                {
                    if (cert.ToString() == scert)
                    {
                        return cert;
                    }
                }
            }

            return null;
        }

        public void SaveSettings()
        {
            RestoreConfig();

            // A null Certificate leaves the stored certificate text unchanged, unlike the other
            // properties, which are always written.
            if ((m_XmlNodeCertificate != null) && (Certificate != null))
            {
                m_XmlNodeCertificate.InnerText = Certificate.ToString();
            }

            if (m_XmlNodeUrlCPWService != null)
            {
                m_XmlNodeUrlCPWService.InnerText = UrlService;
            }

            if (m_XmlNodeServices != null)
            {
                // Joins the entries with ';' and trims the outer separators. For example, ["",
                // "x", ""] becomes ";x;" and then "x". A null array saves an empty element, which
                // loads back as the default single-entry list.
                m_XmlNodeServices.InnerText = (Services != null) ? (string.Join(";", Services)).Trim(new[] { ';' }) : "";
            }

            if (m_XmlNodeUseProxy != null)
            {
                // Written as True or False, the form that bool.Parse reads back in LoadSettings.
                m_XmlNodeUseProxy.InnerXml = IsUseProxy.ToString();
            }

            if (m_XmlNodeProxyServer != null)
            {
                m_XmlNodeProxyServer.InnerText = ProxyServer;
            }

            if (m_XmlNodeProxyPort != null)
            {
                m_XmlNodeProxyPort.InnerText = ProxyPort;
            }

            if (m_XmlNodeAuthorization != null)
            {
                m_XmlNodeAuthorization.InnerXml = IsAuthorization.ToString();
            }

            if (m_XmlNodeProxyUser != null)
            {
                m_XmlNodeProxyUser.InnerText = ProxyUser;
            }

            if (m_XmlNodeProxyPassword != null)
            {
                m_XmlNodeProxyPassword.InnerText = ProxyPassword;
            }

            SaveXML(m_XmlDocument);
        }

        private static void SaveXML(XmlDocument xmlDocument)
        {
            // Always writes to the static config_file path, whatever path was loaded, using the
            // system default encoding and indentation.
            XmlTextWriter writer = new XmlTextWriter(config_file, Encoding.Default);
            writer.Formatting = Formatting.Indented;
            xmlDocument.Save(writer);
            writer.Close();
        }

        /// <summary>
        /// Brackets its progress messages with "{" and "}". The closing one is sent in finally, so
        /// it appears even when building the connection throws.
        /// </summary>
        public Connection PrepareConnectionToOpen(Connection.OnProgress p)
        {
            Connection.ShowProgress(p, "{");

            try
            {
                Connection.ShowProgress(p, "    Используем сервис по адресу " + UrlService);
                Connection connectionCPW = new Connection(new CPW.WEB.Kernel
                {
                    service = { Url = UrlService }
                });

                // A proxy is used only when IsUseProxy is set and both server and port are
                // non-empty. Otherwise SetProxy(null) clears any proxy.
                bool force_no_proxy = string.IsNullOrEmpty(ProxyPort) || string.IsNullOrEmpty(ProxyServer);

                if ((!IsUseProxy) || force_no_proxy)
                {
                    Connection.ShowProgress(p, "    Не используем прокси");
                    connectionCPW.kernel.SetProxy(null);
                }
                else
                {
                    Connection.ShowProgress(p, string.Format("    Используем прокси {0}:{1}", ProxyServer, ProxyPort));

                    // Int32.Parse throws FormatException for a non-numeric port. Without
                    // authorization, an empty NetworkCredential is attached.
                    WebProxy proxy = new WebProxy(ProxyServer, Int32.Parse(ProxyPort));
                    proxy.Credentials = IsAuthorization ? new NetworkCredential(ProxyUser, ProxyPassword) : new NetworkCredential();

                    connectionCPW.kernel.SetProxy(proxy);

                    // This ServicePointManager setting is process-wide, so it affects requests
                    // made afterwards, not only this connection.
                    System.Net.ServicePointManager.Expect100Continue = false;
                }
                    
                return connectionCPW;
            }
            finally
            {
                Connection.ShowProgress(p, "}");
            }
        }

        static log4net.ILog log = LogManager.GetLogger(typeof(Settings));
    }
}
