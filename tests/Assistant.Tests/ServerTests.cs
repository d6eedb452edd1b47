/*
 * Integration tests for the core library's calls against a Server started on the environment's
 * port from the data.json sample data. Start builds the server and configures the Core singleton
 * through Configure, but it does not connect. Tests that need a session call Connect and
 * disconnect in a finally block. URLs the cores open are checked through Opened, which reads them
 * back from the opened file. The id constants name sample records that the assertions expect.
 */
using System.Net;
using System.Reflection;
using System.Text;

namespace Assistant.Tests
{
    /// <summary>The core library's calls against the server stand-in started on a free loopback port with its sample data.</summary>
    [Collection("registry")]
    public class ServerTests : TestEnvironment
    {
        /// <summary>
        /// User is the id that the server appends as the user parameter to URLs opened from the
        /// core.
        /// </summary>
        const string User = "60000000-0000-4000-8000-000000000001";
        const string Task1 = "71000000-0000-4000-8000-000000000001", Task2 = "71000000-0000-4000-8000-000000000002", Task3 = "71000000-0000-4000-8000-000000000003";
        const string Doc1 = "72000000-0000-4000-8000-000000000001", Contract1 = "73000000-0000-4000-8000-000000000001", Memo1 = "74000000-0000-4000-8000-000000000001";
        /// <summary>
        /// Attach1v2 and Attach1v3 are the records whose versionOf is Attach1, as the version
        /// filter test shows.
        /// </summary>
        const string Attach1 = "76000000-0000-4000-8000-000000000001", Attach1v2 = "76000000-0000-4000-8000-000000000002", Attach1v3 = "76000000-0000-4000-8000-000000000003";
        /// <summary>
        /// This attachment belongs to a card with deleteTs set, so a card.deleteTs null filter must
        /// exclude it.
        /// </summary>
        const string DeletedCardAttach = "76000000-0000-4000-8000-000000000005";

        public ServerTests() : base("assistant-server-tests-", Setup.Browser | Setup.Reset) { }

        /// <summary>
        /// The server reads data.json from the test binaries' folder and is started before the core
        /// is configured, so the first request finds it listening. The password is encrypted with
        /// Core.Encrypt because Configure sets EncryptPassword to true.
        /// </summary>
        Core Start(string auth = "STD", string crypt = "MD5", int maxUsers = 10, string password = "admin", string domain = null)
        {
            server = new Server(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"))
            {
                Auth = auth, Crypt = crypt, Salt = "SALT_PLACEHOLDER", MaxUsers = maxUsers,
            };
            server.Start(port);
            Core core = Core.GetInstance(new CoreConfig { WebServiceConfig = new WebServiceConfig() });
            Configure(core.Config, Core.Encrypt(password), domain);
            // UpdateSettings runs after Configure so that the core uses the values just written to
            // its config.
            core.UpdateSettings();
            return core;
        }

        /// <summary>
        /// ProxyDomain carries the domain only for the AD case; null leaves it unset. BrowserPath
        /// points at the environment's browser, whose opened URLs Opened later reads.
        /// </summary>
        void Configure(CoreConfig config, string encryptedPassword, string domain = null)
        {
            config.WebServiceConfig.Url = Url;
            config.WebServiceConfig.ProxyEnabled = false;
            config.WebServiceConfig.ProxyDomain = domain;
            config.UserLogin = "admin";
            config.UserPassword = encryptedPassword;
            config.EncryptPassword = true;
            config.UseUserWindows = false;
            config.Locale = "en";
            config.BrowserPath = browser;
        }

        string[] Opened(int count)
        {
            // The loop polls up to 100 times at 50 ms, about five seconds in all, until the file
            // exists with at least count lines. After a timeout it still reads the file, so a
            // missing file throws and a short file returns fewer lines.
            for (int i = 0; i < 100 && (!File.Exists(opened) || File.ReadAllLines(opened).Length < count); i++)
                Thread.Sleep(50);
            return File.ReadAllLines(opened);
        }

        static List<string> Ids(List<Entity> entities, string field = null)
        {
            // The result is sorted so that comparisons do not depend on the order the server
            // returns. With a field name, the field's value is compared as a string instead of the
            // entity id.
            return entities.Select(e => field == null ? e.Id : e.Fields[field].ToString()).OrderBy(x => x).ToList();
        }

        /// <summary>
        /// The cases cover STD auth with both hash kinds and AD auth with a proxy domain.
        /// </summary>
        [Theory]
        [InlineData("STD", "MD5", null)]
        [InlineData("STD", "SHA", null)]
        [InlineData("AD", "MD5", "CORP")]
        public void ConnectsAndDisconnects(string auth, string crypt, string domain)
        {
            Core core = Start(auth, crypt, domain: domain);
            Assert.True(core.Connect());
            string session = core.SessionId;
            Assert.NotNull(session);
            var ws = new WebServiceClient(core.Config.WebServiceConfig, core.Config);
            Assert.Equal("admin", ws.GetInfo(session).login);

            core.Disconnect();
            Assert.Null(core.SessionId);
            // Once disconnected, the old session id is rejected by the server.
            Assert.Throws<WebServiceException>(() => ws.GetInfo(session));
        }

        [Fact]
        public void WrongPasswordAndUserLimitGiveTheAddinsMessages()
        {
            // MaxUsers 1 leaves room for one user, and the wrong password makes the first Connect
            // fail with a login error.
            Core core = Start(maxUsers: 1, password: "wrong");
            Assert.Equal("Login error", Assert.Throws<Exception>(() => core.Connect()).Message);

            // The limit counts users: the one logged-in user gets more sessions, a second user is refused.
            var other = new WebServiceClient(core.Config.WebServiceConfig, core.Config);
            Assert.False(other.GetAuthType());
            Assert.NotNull(other.Login("clerk", Core.GetMd5Hash("clerk"), "en"));
            Assert.NotNull(other.Login("clerk", Core.GetMd5Hash("clerk"), "en"));
            // The correct password is restored, so the refusal that follows comes from the user
            // limit and not from a login error.
            core.Config.UserPassword = Core.Encrypt("admin");
            Assert.Equal("Active user count exceeded", Assert.Throws<Exception>(() => core.Connect()).Message);
        }

        [Fact]
        public void IsPermittedEntityCreateFollowsThePermissions()
        {
            Core core = Start();
            Assert.True(core.IsPermittedEntityCreate("tm$Task"));
            Assert.False(core.IsPermittedEntityCreate("df$Memo"));
            // The permission check needs no prior Connect and leaves no session behind.
            Assert.Null(core.SessionId);
        }

        [Fact]
        public void LoadListEntityAppliesTheFilters()
        {
            Core core = Start();
            core.Connect();
            try
            {
                var important = core.LoadListEntity("wf$CardUserInfo",
                    new Hashtable { { "important", true }, { "user.id", "currentOrSubstitutedUserId" } }, new List<string> { "card" });
                Assert.Equal(new[] { Task1, Task2, Task3, Doc1, Contract1, Memo1 }.OrderBy(x => x), Ids(important, "card"));
                // The card field arrives as a UUID, which is what the cast to UUID below depends
                // on.
                Assert.IsType<UUID>(important[0].Fields["card"]);

                var ids = important.Select(e => (UUID)e.Fields["card"]).ToList();
                // The id filter takes a list of UUIDs. Each state is wrapped in commas. Of the six
                // cards only Task1 and Task2 are tasks in those states.
                var tasks = core.LoadListEntity("tm$Task",
                    new Hashtable { { "id", ids }, { "state", new List<string> { ",New,", ",Assigned,", ",InWork," } } },
                    new List<string> { "taskName", "createDateTime" });
                Assert.Equal(new[] { Task1, Task2 }, Ids(tasks));
                Assert.Equal("Prepare the quarterly report", tasks.First(t => t.Id == Task1).Fields["taskName"]);
                // createDateTime comes back as a DateTime, not as text.
                Assert.Equal(new DateTime(2025, 2, 3, 9, 30, 0), tasks.First(t => t.Id == Task1).Fields["createDateTime"]);
                Assert.EndsWith("/app/open?screen=tm$Task.edit&item=tm$Task-" + Task1, tasks.First(t => t.Id == Task1).Url);

                var versions = core.LoadListEntity("wf$Attachment", new Hashtable { { "versionOf.id", new UUID(Attach1) } }, new List<string> { "versionNum" });
                Assert.Equal(new[] { Attach1v2, Attach1v3 }, Ids(versions));
                // versionNum comes back as the number 3 for the third version.
                Assert.Equal(3, versions.First(v => v.Id == Attach1v3).Fields["versionNum"]);

                // The string "null" asks for cards whose deleteTs is unset.
                var attachment = core.LoadListEntity("wf$CardAttachment", new Hashtable { { "id", new UUID(Attach1) }, { "card.deleteTs", "null" } }, new List<string> { "id" });
                Assert.Equal(Attach1, Assert.Single(attachment).Id);
                Assert.Empty(core.LoadListEntity("wf$CardAttachment", new Hashtable { { "id", new UUID(DeletedCardAttach) }, { "card.deleteTs", "null" } }, new List<string> { "id" }));
            }
            finally
            {
                core.Disconnect();
            }
        }

        [Fact]
        public void SaveEntityChangesWhatIsLoaded()
        {
            Core core = Start();
            core.Connect();
            try
            {
                Hashtable saved = core.SaveEntity("wf$CardUserInfo", "75000000-0000-4000-8000-000000000001", new Hashtable { { "important", false } });
                // SaveEntity returns the saved record with its id.
                Assert.Equal("75000000-0000-4000-8000-000000000001", saved["id"]);
                // There is no user filter here, so every important record is counted. Task1
                // disappears only because of the save above.
                var important = core.LoadListEntity("wf$CardUserInfo", new Hashtable { { "important", true } }, new List<string> { "card" });
                Assert.DoesNotContain(Task1, Ids(important, "card"));
                Assert.Contains(Task2, Ids(important, "card"));
            }
            finally
            {
                core.Disconnect();
            }
        }

        [Fact]
        public void GetStatusesAfterReloadThesisStatus()
        {
            Core core = Start();
            // The first argument is a card id and the second an attachment id. Each call fills the
            // statuses that GetStatuses reads back below without a session.
            core.ReloadThesisStatus(null, Attach1v2);
            core.ReloadThesisStatus(Task3, null);

            var attachment = core.GetStatuses(Attach1v2);
            Assert.True(attachment[Core.QR_CODE]);
            Assert.True(attachment[Core.COMPARE]);
            Assert.True(attachment[Core.ADD_ATTACH]);
            Assert.True(attachment[Core.ADD_ATTACH_VERSION]);
            var finishedTask = core.GetStatuses(Task3);
            Assert.False(finishedTask[Core.QR_CODE]);
            Assert.False(finishedTask[Core.COMPARE]);
            Assert.False(finishedTask[Core.ADD_ATTACH]);
            // The finished task has every flag off, and adding an attachment version is refused
            // too.
            Assert.False(core.isAddAttachOVersionEnabled(Task3, null));
            Assert.Null(core.SessionId);
        }

        [Fact]
        public void CreateTaskPostsToTheServletAndOpensTheNewCard()
        {
            Core core = Start();
            // CoreIT is a separate singleton and is configured like Core. Start still has to run
            // first so the server is listening.
            CoreIT coreIT = CoreIT.GetInstance(new CoreConfig { WebServiceConfig = new WebServiceConfig() });
            Configure(coreIT.Config, CoreIT.Encrypt("admin"));
            coreIT.UpdateSettings();

            // Files are passed as a name-to-bytes table. The server attaches them to the new card.
            coreIT.CreateTask(new Hashtable { { "taskName", "Call the supplier" } }, new Hashtable { { "offer.pdf", Encoding.UTF8.GetBytes("offer") } });

            string url = Assert.Single(Opened(1));
            Assert.StartsWith(Url + "/open?screen=tm$Task.edit&item=tm$Task-", url);
            // 36 characters after the item prefix is the length of a UUID in its dashed text form.
            string id = url.Split(new[] { "item=tm$Task-" }, StringSplitOptions.None)[1].Substring(0, 36);
            core.Connect();
            try
            {
                Assert.Equal("Call the supplier", core.LoadEntity("tm$Task", id, new List<string> { "taskName" }).Fields["taskName"]);
                var attachments = core.LoadListEntity("wf$CardAttachment", new Hashtable { { "card.id", new UUID(id) } }, new List<string> { "name" });
                Assert.Equal("offer.pdf", Assert.Single(attachments).Fields["name"]);
            }
            finally
            {
                core.Disconnect();
            }
        }

        [Fact]
        public void CreateTaskAndDocumentLeaveASessionHeldElsewhereOpen()
        {
            Start();
            CoreIT coreIT = CoreIT.GetInstance(new CoreConfig { WebServiceConfig = new WebServiceConfig() });
            Configure(coreIT.Config, CoreIT.Encrypt("admin"));
            coreIT.UpdateSettings();
            // Login returns null here and leaves a session stored in CoreIT's private sessionId
            // field, which the next line reads.
            Assert.Null(coreIT.Login("admin", "admin", "en", null));
            string held = (string)typeof(CoreIT).GetField("sessionId", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(coreIT);

            coreIT.CreateTask(new Hashtable { { "taskName", "Call the supplier" } }, null);
            coreIT.CreateDocument(new Hashtable(), new Hashtable { { "offer.pdf", Encoding.UTF8.GetBytes("offer") } });

            // Both creations open a card. The session held before them must still answer GetInfo
            // afterwards.
            Assert.Equal(2, Opened(2).Length);
            var ws = new WebServiceClient(coreIT.Config.WebServiceConfig, coreIT.Config);
            Assert.Equal("admin", ws.GetInfo(held).login);
            coreIT.Logout();
            // Only Logout ends the held session.
            Assert.Throws<WebServiceException>(() => ws.GetInfo(held));
        }

        [Fact]
        public void OpenUrlAndOpenScreenBuildTheUrlFromTheConfiguredOne()
        {
            Core core = Start();
            core.Connect();
            // The contract's Url is taken while connected and then opened after Disconnect.
            Entity contract = core.LoadEntity("df$Contract", Contract1, new List<string> { "description" });
            core.Disconnect();

            core.OpenUrl(contract.Url);
            core.OpenScreen("tm$Task.browse");

            string[] urls = Opened(2);
            Assert.Contains(urls, u => u.StartsWith(Url + "/open?screen=df$Contract.edit&item=df$Contract-" + Contract1 + "&user=" + User));
            string screen = Assert.Single(urls, u => u.StartsWith(Url + "/open?screen=tm$Task.browse&user=" + User));
            // Fetching the opened screen URL shows that the server serves a page for that screen.
            Assert.Contains("screen: tm$Task.browse", new WebClient().DownloadString(screen));
        }
    }
}
