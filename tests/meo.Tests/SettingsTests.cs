/*
 * Checks that connection settings survive a save and load through the settings file.
 * Settings.config_file is a static path. Each test points it into its own temporary directory, and
 * Dispose restores the value captured when the instance was built. The collection attribute keeps
 * these tests from running at the same time as other tests in that collection, which change the
 * same static.
 */
using System;
using System.IO;
using Xunit;

namespace meo.Tests
{
    /// <summary>
    /// Connection settings kept in the settings file (Settings.config_file is static, hence the
    /// collection).
    /// </summary>
    [Collection("Settings.config_file")]
    public class SettingsTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "meo-settings-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The path is captured at construction, before a test changes the static, so Dispose can
        /// put the original back.
        /// </summary>
        private readonly string saved_config_file = Settings.config_file;

        public SettingsTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Settings.config_file = saved_config_file;
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SavedSettings_LoadBack()
        {
            Settings.config_file = Path.Combine(dir, "meo.config");
            new Settings
            {
                // The values include &, ?, < and >, which checks that characters special in URLs
                // and markup are written and read back unchanged.
                UrlService = "https://cpw.example/Service.asmx?client=meo&v=2",
                Services = new[] { "https://cpw.example/Service.asmx?client=meo&v=2", "file:///tmp/cpw.db", "" },
                IsUseProxy = true,
                ProxyServer = "proxy.local",
                ProxyPort = "3128",
                IsAuthorization = true,
                ProxyUser = "user",
                ProxyPassword = "p&ss<1>",
            }.SaveSettings();

            var loaded = new Settings();
            // LoadSettings returns true here because the file was just written. For a missing file
            // it returns false, as the next test shows.
            Assert.True(loaded.LoadSettings());
            Assert.Equal("https://cpw.example/Service.asmx?client=meo&v=2", loaded.UrlService);
            // The trailing empty service is not kept.
            Assert.Equal(new[] { "https://cpw.example/Service.asmx?client=meo&v=2", "file:///tmp/cpw.db" }, loaded.Services);
            Assert.True(loaded.IsUseProxy);
            Assert.Equal("proxy.local", loaded.ProxyServer);
            Assert.Equal("3128", loaded.ProxyPort);
            Assert.True(loaded.IsAuthorization);
            Assert.Equal("user", loaded.ProxyUser);
            Assert.Equal("p&ss<1>", loaded.ProxyPassword);
            Assert.Null(loaded.Certificate);
            // Without a certificate nothing can be uploaded.
            Assert.False(Settings.CanUpload);
        }

        [Fact]
        public void MissingFile_KeepsDefaults()
        {
            Settings.config_file = Path.Combine(dir, "missing.config");
            var settings = new Settings();
            Assert.False(settings.LoadSettings());
            // Without a file, the service list still starts with the default address, while the
            // chosen service stays unset.
            Assert.Equal(Settings.default_url, settings.Services[0]);
            Assert.Null(settings.UrlService);
        }
    }
}
