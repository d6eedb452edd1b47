/*
 * Round-trip tests for saved state: a notification list is written to an XML file and read back
 * field by field, and a connection config is saved and reloaded through Core and through CoreIT,
 * first from the registry and then, with the registry key deleted, from the user config list file.
 * The config tests set the static config paths into the test directory before any save. They share
 * the current user's registry key, so the collection keeps them from running in parallel with
 * other registry tests.
 */
using Microsoft.Win32;
using ReminderCore.notification;

namespace Assistant.Tests
{
    /// <summary>Notifications file and configuration round trip (registry and userConfList.xml).</summary>
    [Collection("registry")]
    public class CoreConfigTests : TestEnvironment
    {
        /// <summary>
        /// The base is set up with ClearConfig and supplies dir, the directory that receives every
        /// file these tests write.
        /// </summary>
        public CoreConfigTests() : base("assistant-tests-", Setup.ClearConfig) { }

        [Fact]
        public void NotificationsAreSavedAndLoadedBack()
        {
            DateTime time = new DateTime(2026, 3, 4, 5, 6, 7);
            // The two entries differ in each field: the first has a bracketed user and a Time one
            // hour after Date, and the second has an empty User and a Time equal to Date. A save
            // or load that dropped empty strings or mixed up the two times would fail.
            var saved = new List<Notification>
            {
                new Notification { Id = "n1", Date = time, Description = "Sign the contract", CardId = "c1", CardUrl = "http://x/open?c1", CardDescription = "Contract 1", State = Notification.States.Postpane, Time = time.AddHours(1), User = "Ann [ann]" },
                new Notification { Id = "n2", Date = time, Description = "Read", CardId = "c2", CardUrl = "http://x/open?c2", CardDescription = "Doc 2", State = Notification.States.Old, Time = time, User = "" },
            };
            string path = Path.Combine(dir, "notifications.xml");
            NotificationsXml.SaveXml(path, saved);
            List<Notification> loaded = NotificationsXml.LoadXml(path);

            // Entries are compared by index, so LoadXml must return them in the order SaveXml
            // wrote them.
            Assert.Equal(2, loaded.Count);
            for (int i = 0; i < 2; i++)
            {
                Assert.Equal(saved[i].Id, loaded[i].Id);
                Assert.Equal(saved[i].Date, loaded[i].Date);
                Assert.Equal(saved[i].Description, loaded[i].Description);
                Assert.Equal(saved[i].CardId, loaded[i].CardId);
                Assert.Equal(saved[i].CardUrl, loaded[i].CardUrl);
                Assert.Equal(saved[i].CardDescription, loaded[i].CardDescription);
                Assert.Equal(saved[i].State, loaded[i].State);
                Assert.Equal(saved[i].Time, loaded[i].Time);
                Assert.Equal(saved[i].User, loaded[i].User);
            }
        }

        /// <summary>
        /// The user password goes in already passed through Core.Encrypt, while the proxy password
        /// is given as plain text, which the registry check then looks for.
        /// </summary>
        static CoreConfig Sample()
        {
            return new CoreConfig
            {
                UserLogin = "ann",
                UserPassword = Core.Encrypt("secret"),
                Locale = "en",
                BrowserPath = "/usr/bin/browser.exe",
                WebServiceConfig = new WebServiceConfig
                {
                    Url = "http://127.0.0.1:8080/app",
                    ProxyEnabled = true,
                    ProxyHost = "proxy.local",
                    ProxyPort = 3128,
                    ProxyLogin = "pl",
                    ProxyPassword = "proxy-secret",
                    ProxyDomain = "CORP",
                },
            };
        }

        /// <summary>
        /// Compares every connection field that both stores must carry; Locale, BrowserPath and
        /// PeriodicitySynch are checked only by the tests that need them.
        /// </summary>
        static void AssertSameConnection(CoreConfig expected, CoreConfig actual)
        {
            Assert.Equal(expected.WebServiceConfig.Url, actual.WebServiceConfig.Url);
            Assert.Equal(expected.UserLogin, actual.UserLogin);
            Assert.Equal(expected.UserPassword, actual.UserPassword);
            Assert.Equal(expected.WebServiceConfig.ProxyDomain, actual.WebServiceConfig.ProxyDomain);
            Assert.Equal(expected.WebServiceConfig.ProxyEnabled, actual.WebServiceConfig.ProxyEnabled);
            Assert.Equal(expected.WebServiceConfig.ProxyHost, actual.WebServiceConfig.ProxyHost);
            Assert.Equal(expected.WebServiceConfig.ProxyPort, actual.WebServiceConfig.ProxyPort);
            Assert.Equal(expected.WebServiceConfig.ProxyLogin, actual.WebServiceConfig.ProxyLogin);
            Assert.Equal(expected.WebServiceConfig.ProxyPassword, actual.WebServiceConfig.ProxyPassword);
        }

        [Fact]
        public void CoreConfigRoundTripsThroughRegistry()
        {
            // These paths are static fields, so they are set before SaveConfig to keep both files
            // inside dir.
            Core.USERS_CONF_PATH = Path.Combine(dir, "userConfList.xml");
            Core.REMINDER_CONF_PATH = Path.Combine(dir, "assistantConf.xml");
            CoreConfig saved = Sample();
            Core.SaveConfig(saved);

            // The registry value for the proxy password must not be the plain text that was given.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Welvobex\\Config"))
                Assert.NotEqual("proxy-secret", key.GetValue("PROXY_PASSWORD"));
            // Core.Decrypt must invert Core.Encrypt for the stored user password.
            Assert.Equal("secret", Core.Decrypt(saved.UserPassword));

            // The reload starts from a fresh config with an empty WebServiceConfig, so the
            // compared values must come from LoadConfig and not from Sample.
            CoreConfig loaded = new CoreConfig { WebServiceConfig = new WebServiceConfig() };
            Core.LoadConfig(loaded);
            AssertSameConnection(saved, loaded);
            Assert.Equal("en", loaded.Locale);
            Assert.Equal(saved.BrowserPath, loaded.BrowserPath);
        }

        [Fact]
        public void CoreConfigRoundTripsThroughUserConfList()
        {
            Core.USERS_CONF_PATH = Path.Combine(dir, "userConfList.xml");
            Core.REMINDER_CONF_PATH = Path.Combine(dir, "assistantConf.xml");
            // The list already holds entry 2 with its own url, ahead of an empty entry 1. The last
            // assertion requires that saving leaves entry 2 in place.
            File.WriteAllText(Core.USERS_CONF_PATH,
                "<configs><configList><config numberConfig=\"2\"><url>other</url></config><config numberConfig=\"1\"/></configList></configs>");
            CoreConfig saved = Sample();
            Core.SaveConfig(saved);
            // With false, the call raises no error if the key is missing. Once the key is gone,
            // LoadConfig can only read the list file.
            Registry.CurrentUser.DeleteSubKeyTree("Software\\Welvobex\\Config", false);

            CoreConfig loaded = new CoreConfig { WebServiceConfig = new WebServiceConfig() };
            Core.LoadConfig(loaded);
            AssertSameConnection(saved, loaded);
            Assert.Contains("<url>other</url>", File.ReadAllText(Core.USERS_CONF_PATH));
        }

        [Fact]
        public void CoreITConfigRoundTripsThroughRegistryAndUserConfList()
        {
            CoreIT.USERS_CONF_PATH = Path.Combine(dir, "userConfList.xml");
            CoreIT.REMINDER_CONF_PATH = Path.Combine(dir, "assistantConf.xml");
            CoreConfig saved = Sample();
            // Encrypted with CoreIT's own Encrypt, not Core's, for the CoreIT round trip.
            saved.UserPassword = CoreIT.Encrypt("secret");
            saved.PeriodicitySynch = 7;
            CoreIT.SaveConfig(saved);
            CoreConfig loaded = new CoreConfig { WebServiceConfig = new WebServiceConfig() };
            CoreIT.LoadConfig(loaded);
            AssertSameConnection(saved, loaded);
            Assert.Equal(7, loaded.PeriodicitySynch);

            // Second half: the list is reset to one empty entry and the registry key is removed,
            // so this reload must come from the file that CoreIT.SaveConfig just wrote.
            File.WriteAllText(CoreIT.USERS_CONF_PATH, "<configs><configList><config numberConfig=\"1\"/></configList></configs>");
            CoreIT.SaveConfig(saved);
            Registry.CurrentUser.DeleteSubKeyTree("Software\\Welvobex\\Config", false);
            loaded = new CoreConfig { WebServiceConfig = new WebServiceConfig() };
            CoreIT.LoadConfig(loaded);
            AssertSameConnection(saved, loaded);
        }
    }
}
