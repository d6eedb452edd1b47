/*
 * Exercises the important cards pane, the ribbon and command bar buttons and the Options page
 * through the add-in's own objects, then the core's rules directly. Start makes the module and
 * application, docks one pane per explorer window, raises startup and waits for message 1600. The
 * core is a single instance reached through a private static field; its timer refreshes the cards,
 * and an IsLock flag makes removals and drops wait. Pane state is read through private fields by
 * reflection, boxes are closed by Pump, and opened URLs are read from the environment's file.
 * Settings are reset around each test and the core's timer is stopped on Dispose.
 */
using System.ComponentModel;
using System.Configuration;
using System.Reflection;
using System.Resources;
using AddinExpress.OL;
using CyraVan;
using Microsoft.Win32;
using ReminderCore.utils;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Assistant.Tests
{
    /// <summary>
    /// The Outlook add-in's important cards pane and Options page as the host stand-in drives
    /// them (module, application, explorers with the pane docked, startup, clicks), against the server stand-in on
    /// a free loopback port; then the rules under them.
    /// </summary>
    [Collection("registry")]
    public class OutlookPaneTests : TestEnvironment
    {
        /// <summary>
        /// Id of the task card the open and remove tests act on.
        /// </summary>
        const string Task1 = "71000000-0000-4000-8000-000000000001";
        /// <summary>
        /// Id of the card-user record whose important flag another client sets to add a card at the
        /// next refresh.
        /// </summary>
        const string Task4Info = "75000000-0000-4000-8000-000000000004";
        // The ribbon and command bar captions (the add-in's resources are Russian).
        const string Important = "Важные", Prisalio = "PRISALIO", CreateTask = "Создать задачу", CreateDocument = "Создать документ", CreateContract = "Создать договор";

        static readonly ResourceManager Texts = new ResourceManager("CyraVan.Properties.Resources", typeof(AddinModule).Assembly);
        /// <summary>
        /// The type text the pane shows for task rows, from the module's resources.
        /// </summary>
        static readonly string TaskType = new ComponentResourceManager(typeof(AddinModule)).GetString("taskType");
        /// <summary>
        /// The add-in's Settings.Default, reached by reflection through the assembly.
        /// </summary>
        static readonly ApplicationSettingsBase Settings = (ApplicationSettingsBase)typeof(AddinModule).Assembly
            .GetType("CyraVan.Properties.Settings").GetProperty("Default").GetValue(null);

        /// <summary>
        /// Kept so Dispose can put back the log folder the log button test changes.
        /// </summary>
        readonly string logsPath = CoreIT.USER_LOGS_PATH;
        /// <summary>
        /// Explorer and Options windows the tests open; Dispose disposes each.
        /// </summary>
        readonly List<Form> windows = new List<Form>();

        public OutlookPaneTests() : base("assistant-outlook-tests-", Setup.Browser | Setup.CoreIT)
        {
            // Defaults with the pane visible, saved so the add-in reads them.
            Settings.Reset();
            Settings["VISIBLE_PANE"] = true;
            Settings.Save();
        }

        public override void Dispose()
        {
            foreach (Form window in windows) window.Dispose();
            // The core and its timer may not exist yet; the timer is stopped before the base
            // environment is disposed so no refresh runs after.
            RunningCore?.Timer?.Stop();
            base.Dispose();
            Settings.Reset();
            CoreIT.USER_LOGS_PATH = logsPath;
        }

        /// <summary>The running core, if one has been created.</summary>
        static ImportantCardCore RunningCore =>
            (ImportantCardCore)typeof(CoreIT).GetField("core", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        /// <summary>What OfficeHost does: the module gets the application, the explorers dock the pane, then startup.</summary>
        AddinModule Start(int explorers, out List<ImportantCardsPane> panes)
        {
            var module = new AddinModule();
            module.HostApplication = new Outlook.Application("16.0.0.0");
            // explorers can be 0 for tests that need only the buttons.
            panes = Enumerable.Range(0, explorers).Select(i => Explorer(module)).ToList();
            var sent = new List<int>();
            module.OnSendMessage += (sender, e) => sent.Add(e.Message);
            module.RaiseAddinStartupComplete();
            // Startup is over once the create buttons follow the allowed card types (message 1600).
            Until(() => sent.Contains(1600));
            return module;
        }

        /// <summary>An explorer window: a mail list and, docked at the right, the forms manager item's form.</summary>
        ImportantCardsPane Explorer(AddinModule module)
        {
            // The module has exactly one forms collection item; its FormClassName names the pane
            // class to create.
            ADXOlFormsCollectionItem item = module.GetContainer().Components.OfType<ADXOlFormsCollectionItem>().Single();
            var pane = (ImportantCardsPane)Activator.CreateInstance(module.GetType().Assembly.GetType(item.FormClassName, true));
            // A borderless child form filling a right-docked 440-pixel panel; the ListView fills
            // the rest and gives tests a place to move the focus.
            pane.TopLevel = false;
            pane.FormBorderStyle = FormBorderStyle.None;
            pane.Dock = DockStyle.Fill;
            var window = new Form { Width = 1000, Height = 500 };
            var region = new Panel { Dock = DockStyle.Right, Width = 440 };
            region.Controls.Add(pane);
            window.Controls.Add(new ListView { Dock = DockStyle.Fill });
            window.Controls.Add(region);
            window.Show();
            pane.Show();
            windows.Add(window);
            return pane;
        }

        /// <summary>No server configured: the core fetches nothing (and so shows no connection error).</summary>
        static void NoServer()
        {
            // An empty APP_URL under the add-in's registry key means no server.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Welvobex\\Config\\"))
                key.SetValue("APP_URL", "");
        }

        /// <summary>A core made while no server is configured, once its first fetch (which finds nothing to do) has run.</summary>
        ImportantCardCore IdleCore()
        {
            NoServer();
            var core = (ImportantCardCore)ImportantCardCore.GetInstance();
            // What the core shows once its first fetch is over: the saved list is no longer the
            // main source's data source, and the lock is free.
            Until(() => core.GetSavedInCoreImportantCards() != core.MainSource.DataSource && !core.IsLock);
            return core;
        }

        /// <summary>An idle core, then pointed at the server.</summary>
        ImportantCardCore ServerCore()
        {
            ImportantCardCore core = IdleCore();
            // UpdateSettings makes the core take the new URL; until then it keeps the empty one.
            core.Config.WebServiceConfig.Url = Url;
            core.UpdateSettings();
            return core;
        }

        /// <summary>
        /// Reads a private instance field by name; a wrong name makes GetField return null and
        /// throws a NullReferenceException.
        /// </summary>
        static T Part<T>(object owner, string field) =>
            (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        static DataGridView Grid(ImportantCardsPane pane) => Part<DataGridView>(pane, "ImportantTasksGrid");

        /// <summary>
        /// Task names in the grid's current row order.
        /// </summary>
        static List<string> Names(ImportantCardsPane pane) =>
            Grid(pane).Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["TaskName"].Value).ToList();

        /// <summary>Raises a grid event as the mouse does (the grid's own On... method).</summary>
        static void Mouse(DataGridView grid, string on, int column, int row, MouseButtons button)
        {
            // The cell-relative point 5,5 stands for the pointer; row -1 is the header row.
            typeof(DataGridView).GetMethod(on, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(grid, new object[] { new DataGridViewCellMouseEventArgs(column, row, 5, 5, new MouseEventArgs(button, 1, 5, 5, 0)) });
        }

        /// <summary>
        /// -1 when no row has the name.
        /// </summary>
        static int Row(ImportantCardsPane pane, string name) => Names(pane).IndexOf(name);

        /// <summary>Until also closes the message boxes and raises idle (BeginInvoke, SendMessage, timers, idle).</summary>
        protected override void Pump()
        {
            // Boxes are closed first so a modal one cannot stall the pump; their texts are what
            // Apply reads back from messages.
            CloseMessageBoxes();
            Application.DoEvents();
            Application.RaiseIdle(EventArgs.Empty);
        }

        string[] Opened(int count)
        {
            // Each opened URL adds a line, so this waits for at least count of them and returns
            // all, the newest last.
            Until(() => File.Exists(opened) && File.ReadAllLines(opened).Length >= count);
            return File.ReadAllLines(opened);
        }

        /// <summary>Another client of the server: logs in as admin, makes the call, logs out.</summary>
        T OtherClient<T>(Func<WebServiceClient, string, T> call)
        {
            // A fresh config with only the server URL, sharing nothing with the core; the finally
            // logs out even when the call throws.
            var config = new CoreConfig { WebServiceConfig = new WebServiceConfig { Url = Url } };
            var ws = new WebServiceClient(config.WebServiceConfig, config);
            string session = ws.Login("admin", CoreIT.GetMd5Hash("admin"), "en");
            try
            {
                return call(ws, session);
            }
            finally
            {
                ws.Logout(session);
            }
        }

        /// <summary>
        /// Ids of the cards whose user info is flagged important, as another session sees them.
        /// </summary>
        List<string> ImportantOnServer() => OtherClient((ws, session) =>
            ws.LoadListEntity(session, "wf$CardUserInfo", new Hashtable { { "important", true } }, new List<string> { "card" })
                .Select(e => e.Fields["card"].ToString()).ToList());

        /// <summary>The Options page as the host's Options dialog shows it.</summary>
        PropertyPage Options(AddinModule module)
        {
            // The page class named by PageType, hosted in a plain form with a margin around it.
            var page = (PropertyPage)Activator.CreateInstance(module.GetType().Assembly.GetType(module.PageType, true));
            var dialog = new Form { Width = page.Width + 40, Height = page.Height + 80 };
            dialog.Controls.Add(page);
            dialog.Show();
            windows.Add(dialog);
            return page;
        }

        /// <summary>OK in the Options dialog: the page's Apply; a refused Apply throws and keeps the dialog open.</summary>
        string Apply(PropertyPage page)
        {
            // Cleared so only the box from this Apply is counted.
            messages.Clear();
            bool refused = false;
            // PerformApply runs under Answering; an exception from it is the refusal.
            Answering(() =>
            {
                try { page.PerformApply(); }
                catch (Exception) { refused = true; }
            });
            // A refusal must give exactly one message and a success none, so success returns null.
            Assert.Equal(refused, messages.Count == 1);
            return messages.SingleOrDefault();
        }

        static void Enter(PropertyPage page, string field, string text) => Part<TextBox>(page, field).Text = text;

        [Fact]
        public void StartupShowsTheAllowedCreateButtonsAndTheIconOfTheSavedPaneVisibility()
        {
            // allowCreate off for contracts must hide both contract buttons.
            StartServer(data => data.Replace("\"name\": \"df$Contract\", \"allowCreate\": true", "\"name\": \"df$Contract\", \"allowCreate\": false"));
            // Saved pane visibility off, so startup must show image 1 on the Important buttons.
            Settings["VISIBLE_PANE"] = false;
            Settings.Save();
            AddinModule m = Start(0, out _);

            Assert.False(Ribbon(m, CreateContract).Visible || Bar(m, CreateContract).Visible);
            Assert.True(Ribbon(m, CreateTask).Visible && Bar(m, CreateTask).Visible);
            Assert.True(Ribbon(m, CreateDocument).Visible && Bar(m, CreateDocument).Visible);
            // Image 1 goes with the pane hidden and 0 with it shown, as the toggle test checks.
            Assert.Equal(1, Ribbon(m, Important).Image);
            Assert.Equal(1, Bar(m, Important).Image);
            Assert.Equal(Url, RunningCore.Config.WebServiceConfig.Url);
            // The browser path comes from Setup.Browser.
            Assert.EndsWith("browser.exe", RunningCore.Config.BrowserPath);
            Assert.Empty(messages);
        }

        [Fact]
        public void PaneListsTheImportantCardsOfEveryTypeInEveryExplorerAndPicksUpAServerChangeAtTheNextRefresh()
        {
            StartServer();
            Start(2, out List<ImportantCardsPane> panes);
            // Six important cards in the server data; both panes list all of them.
            Until(() => panes.All(p => Grid(p).Rows.Count == 6));

            DataGridViewRow task = Grid(panes[0]).Rows[Row(panes[0], "Prepare the quarterly report")];
            // Cells in column order: type, create date with a leading space, name, comment, state,
            // actor.
            Assert.Equal(new object[] { TaskType, " 03.02.2025", "Prepare the quarterly report", "Figures for Q1, due Friday", "In work", "Administrator" },
                task.Cells.Cast<DataGridViewCell>().Select(c => c.Value).ToArray());
            Assert.Equal(new[] { TaskType, TaskType, TaskType, "Order", "Contract", "Memo" },
                Grid(panes[1]).Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["Type"].Value).ToArray());
            Assert.Contains("Archive last year's letters", Names(panes[1]));

            // Another client flags the fourth task important; no pane shows it until a refresh.
            OtherClient((ws, session) => ws.SaveEntity(session, "wf$CardUserInfo", Task4Info, new Hashtable { { "important", true } }));
            Assert.DoesNotContain("Book the meeting room", Names(panes[0]));
            // A 100 ms interval brings the next refresh on quickly.
            RunningCore.Timer.Interval = 100;
            Until(() => panes.All(p => Names(p).Contains("Book the meeting room")));
            // The fast refresh stops, and the fetches it has started end before the server does.
            RunningCore.Timer.Stop();
            Quiet(() => RunningCore.IsLock);
            // Six cards plus the one just flagged.
            Assert.Equal(7, Grid(panes[1]).Rows.Count);
            Assert.Empty(messages);
        }

        [Fact]
        public void DoubleClickOrMenuOpenOpensTheCardInTheBrowser()
        {
            StartServer();
            Start(1, out List<ImportantCardsPane> panes);
            ImportantCardsPane pane = panes[0];
            Until(() => Grid(pane).Rows.Count == 6);

            // Column 2 is the task name; a left double click opens the card's edit screen as the
            // first URL.
            Mouse(Grid(pane), "OnCellMouseDoubleClick", 2, Row(pane, "Prepare the quarterly report"), MouseButtons.Left);
            Assert.StartsWith(Url + "/open?screen=tm$Task.edit&item=tm$Task-" + Task1, Opened(1)[0]);

            // A right click shows the row menu; Open there opens the contract, written as the
            // second URL.
            Mouse(Grid(pane), "OnCellMouseClick", 2, Row(pane, "Supply contract No. 17"), MouseButtons.Right);
            Assert.True(Part<ContextMenuStrip>(pane, "popupMenu").Visible);
            Part<ToolStripMenuItem>(pane, "openItem").PerformClick();
            Assert.StartsWith(Url + "/open?screen=df$Contract.edit&item=df$Contract-73000000-0000-4000-8000-000000000001", Opened(2)[1]);
            Assert.Empty(messages);
        }

        [Fact]
        public void MenuRemoveClearsTheServerFlagAndTheRowGoesInEveryPane()
        {
            StartServer();
            Start(2, out List<ImportantCardsPane> panes);
            Until(() => panes.All(p => Grid(p).Rows.Count == 6));

            // Removed from the second pane; the row must go from both.
            Mouse(Grid(panes[1]), "OnCellMouseClick", 0, Row(panes[1], "Prepare the quarterly report"), MouseButtons.Right);
            Part<ToolStripMenuItem>(panes[1], "removeItem").PerformClick();
            Until(() => panes.All(p => !Names(p).Contains("Prepare the quarterly report")));
            Assert.All(panes, p => Assert.Equal(5, Grid(p).Rows.Count));
            // The card's important flag is cleared on the server too.
            Assert.DoesNotContain(Task1, ImportantOnServer());
            Assert.Empty(messages);
        }

        [Fact]
        public void RemoveDuringARefreshWaitsUntilTheRefreshEnds()
        {
            StartServer();
            Start(1, out List<ImportantCardsPane> panes);
            ImportantCardsPane pane = panes[0];
            Until(() => Grid(pane).Rows.Count == 6);
            // Any refresh left from startup ends before the test takes the lock itself.
            Quiet(() => RunningCore.IsLock);

            // What a running refresh holds.
            RunningCore.IsLock = true;
            Mouse(Grid(pane), "OnCellMouseClick", 0, Row(pane, "Prepare the quarterly report"), MouseButtons.Right);
            Part<ToolStripMenuItem>(pane, "removeItem").PerformClick();
            var watch = Stopwatch.StartNew();
            // The removal waits while the lock is held, so after 1.5 seconds the card is still
            // important on the server.
            Until(() => watch.ElapsedMilliseconds > 1500);
            Assert.Contains(Task1, ImportantOnServer());

            RunningCore.IsLock = false;
            Until(() => !Names(pane).Contains("Prepare the quarterly report"));
            // The removal runs once the lock is free; Quiet lets it finish before the server is
            // checked.
            Quiet(() => RunningCore.IsLock);
            Assert.DoesNotContain(Task1, ImportantOnServer());
            Assert.Empty(messages);
        }

        [Fact]
        public void HeaderMenuHidesColumnsAndTheWidthsAndVisibilityComeBackAfterARestart()
        {
            StartServer();
            AddinModule m = Start(1, out List<ImportantCardsPane> panes);
            DataGridView grid = Grid(panes[0]);
            ContextMenuStrip columns = Part<ContextMenuStrip>(panes[0], "columnMenu");

            // A right click on the header of column 3 shows the column menu, not the row menu.
            Mouse(grid, "OnColumnHeaderMouseClick", 3, -1, MouseButtons.Right);
            Assert.True(columns.Visible);
            Assert.False(Part<ContextMenuStrip>(panes[0], "popupMenu").Visible);
            // Each item toggles one column; these three hide create date, comment and state.
            Part<ToolStripMenuItem>(panes[0], "createDateItem").PerformClick();
            Assert.False(grid.Columns["CreateDate"].Visible);
            Part<ToolStripMenuItem>(panes[0], "commentItem").PerformClick();
            Part<ToolStripMenuItem>(panes[0], "stateItem").PerformClick();
            Assert.Equal(new[] { "Type", "TaskName", "CurrentActor" }, grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).Select(c => c.Name));
            grid.Columns["TaskName"].Width = 150;
            columns.Close();

            // The pane saves its layout when it loses the focus, as when the explorer closes.
            windows[0].Activate();
            grid.Focus();
            Until(() => panes[0].ContainsFocus);
            windows[0].Controls.OfType<ListView>().Single().Focus();
            // COLUMN_V1 holds the create-date column's visibility; it stops being true once the
            // layout is saved.
            Until(() => !Settings["COLUMN_V1"].Equals(true));
            windows[0].Close();

            // Reload reads back what was saved, which a new pane in the same module must restore.
            Settings.Reload();
            DataGridView after = Grid(Explorer(m));
            Assert.Equal(new[] { "Type", "TaskName", "CurrentActor" }, after.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).Select(c => c.Name));
            Assert.Equal(150, after.Columns["TaskName"].Width);
            Assert.Empty(messages);
        }

        [Fact]
        public void RibbonAndBarToggleEveryPaneAndTheClosePictureHidesTheSlidingPane()
        {
            StartServer();
            AddinModule m = Start(2, out List<ImportantCardsPane> panes);

            // The pane starts shown; one ribbon click hides it in every explorer and switches to
            // image 1.
            Ribbon(m, Important).PerformClick();
            Assert.All(panes, p => Assert.False(p.Visible));
            Assert.Equal(1, Ribbon(m, Important).Image);
            Bar(m, Important).PerformClick();
            Assert.All(panes, p => Assert.True(p.Visible));
            Assert.Equal(0, Bar(m, Important).Image);
            // The visibility is saved, not just applied.
            Settings.Reload();
            Assert.Equal(true, Settings["VISIBLE_PANE"]);

            // The host folds the region (the pane loses the focus) and slides the pane out (the pane gets it): the
            // pane then shows its caption and close picture.
            ImportantCardsPane sliding = panes[1];
            SplitContainer header = Part<SplitContainer>(sliding, "splitContainer");
            windows[1].Activate();
            windows[1].Controls.OfType<ListView>().Single().Focus();
            Until(() => !sliding.ContainsFocus);
            Application.RaiseIdle(EventArgs.Empty);
            // Sliding state plus the focus coming back is what shows the caption panel.
            sliding.RegionState = ADXRegionState.rsSliding;
            Grid(sliding).Focus();
            Until(() => !header.Panel1Collapsed);
            PictureBox close = Part<PictureBox>(sliding, "pictureBox1");
            // The close picture's OnMouseClick hides the sliding pane and saves it as hidden.
            typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(close, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });
            Assert.False(sliding.Visible);
            Settings.Reload();
            Assert.Equal(false, Settings["VISIBLE_PANE"]);
            Assert.Empty(messages);
        }

        [Fact]
        public void PrisalioButtonOpensTheWebClient()
        {
            StartServer();
            AddinModule m = Start(0, out _);
            Ribbon(m, Prisalio).PerformClick();
            // Each click adds a line; the second URL is read at index 1.
            Assert.StartsWith(Url, Opened(1)[0]);
            Bar(m, Prisalio).PerformClick();
            Assert.StartsWith(Url, Opened(2)[1]);
            Assert.Empty(messages);
        }

        [Fact]
        public void OptionsPageLoadsValidatesSavesAndRestartsTheRefreshWithTheNewPeriod()
        {
            // The Windows user of this machine, known to the server with an empty password.
            string user = Environment.UserName.ToLower();
            // Adds a user whose login is the lower-case Windows user name with an empty password,
            // so the Windows-user option can log in.
            StartServer(data => data.Replace("\"users\": [", "\"users\": [ { \"id\": \"60000000-0000-4000-8000-000000000002\", \"login\": \"" + user
                + "\", \"password\": \"\", \"name\": \"Windows user\", \"permissions\": { } },"));
            AddinModule m = Start(1, out List<ImportantCardsPane> panes);
            Until(() => Grid(panes[0]).Rows.Count == 6);
            PropertyPage page = Options(m);
            // The page loads the current URL, login, password and a period of 10.
            Assert.Equal(Url, Part<TextBox>(page, "urlTextBox").Text);
            Assert.Equal("admin", Part<TextBox>(page, "loginTextBox").Text);
            Assert.Equal("admin", Part<TextBox>(page, "passwordTextBox").Text);
            Assert.Equal(10, Part<NumericUpDown>(page, "periodNumericUpDown").Value);

            // ftp is refused with the URL message; a URL ending in a slash is accepted.
            Enter(page, "urlTextBox", "ftp://127.0.0.1/app");
            Assert.Equal(Texts.GetString("error_empty_url_msg"), Apply(page));
            Enter(page, "urlTextBox", Url + "/");
            // A blank login and then an empty password are each refused with their own message.
            Enter(page, "loginTextBox", " ");
            Assert.Equal(Texts.GetString("error_empty_login_msg"), Apply(page));
            Enter(page, "loginTextBox", "admin");
            Enter(page, "passwordTextBox", "");
            Assert.Equal(Texts.GetString("error_empty_password_msg"), Apply(page));
            // The refused applies left the stored password as it was, encrypted.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Welvobex\\Config\\"))
                Assert.Equal(CoreIT.Encrypt("admin"), key.GetValue("APP_PASSWORD"));

            // With the Windows user on, the login stored is the Windows user name and the password
            // is stored empty.
            Part<CheckBox>(page, "useUserWindowsCheckBox").Checked = true;
            Part<NumericUpDown>(page, "periodNumericUpDown").Value = 3;
            Assert.Null(Apply(page));
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Welvobex\\Config\\"))
            {
                Assert.Equal(Url, key.GetValue("APP_URL"));
                Assert.Equal(user, key.GetValue("APP_LOGIN"));
                Assert.Equal("", key.GetValue("APP_PASSWORD"));
                Assert.Equal("True", key.GetValue("USE_WINDOWS_USER"));
                Assert.Equal("3", key.GetValue("PERIODICITY_SYNCH"));
            }
            Settings.Reload();
            // Settings hold the period as a decimal; the core's timer runs again with period 3.
            Assert.Equal(3m, Settings["PERIOD"]);
            Assert.True(RunningCore.Timer.Enabled);
            Assert.Equal(3, RunningCore.Period);
            // The refresh ran at once as the new user, who has no important cards.
            Until(() => Grid(panes[0]).Rows.Count == 0);
            Assert.Empty(messages);
        }

        [Fact]
        public void SavingAPeriodAfterAStartWithoutOneStartsTheRefresh()
        {
            StartServer();
            // A period of 0 at startup leaves the core without a timer.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Welvobex\\Config\\"))
                key.SetValue("PERIODICITY_SYNCH", "0");
            AddinModule m = Start(0, out _);
            Assert.Null(RunningCore.Timer);

            PropertyPage page = Options(m);
            Part<NumericUpDown>(page, "periodNumericUpDown").Value = 5;
            // Saving 5 creates the timer and starts it.
            Assert.Null(Apply(page));
            Assert.True(RunningCore.Timer.Enabled);
            Assert.Equal(5, RunningCore.Period);
            // The refresh and the rights reload that the save started have ended.
            Quiet(() => RunningCore.IsLock);
        }

        [Fact]
        public void LogButtonStartsTodaysLogWhenThereIsOne()
        {
            NoServer();
            CoreIT.USER_LOGS_PATH = Path.Combine(dir, "logs");
            Directory.CreateDirectory(CoreIT.USER_LOGS_PATH);
            // The log path is the folder and LogName joined without a separator, as
            // CoreIT.USER_LOGS_PATH is set here.
            string log = CoreIT.USER_LOGS_PATH + CoreIT.LogName, marker = Path.Combine(dir, "started");
            PropertyPage page = Options(new AddinModule());
            Button button = Part<Button>(page, "logButton");

            // No log for today: the click starts nothing and creates no file.
            button.PerformClick();
            Assert.False(File.Exists(log));

            // Mono hands a file to the desktop's opener only when the file can run by itself (its xdg-open fallback
            // never starts): today's log is a script that notes it was started.
            File.WriteAllText(log, "#!/bin/sh\ntouch \"" + marker + "\"\n");
            // Made executable so it can be started; the marker file shows it ran.
            Process.Start("chmod", "+x \"" + Path.GetFullPath(log) + "\"").WaitForExit();
            button.PerformClick();
            Until(() => File.Exists(marker));
        }

        [Fact]
        public void OnlyAllowedCardTypesAreListed()
        {
            // Renaming the Memo type to one the server does not allow leaves five of the six
            // cards.
            StartServer(data => data.Replace("\"name\": \"df$Memo\"", "\"name\": \"df$Other\""));
            ImportantCardCore core = ServerCore();
            List<ImportantCard> cards = core.GetImportantTasks().ToList();
            Assert.Equal(new[] { "Archive last year's letters", "Check the supply contract", "Order on the vacation schedule", "Prepare the quarterly report", "Supply contract No. 17" },
                cards.Select(c => c.TaskName).OrderBy(n => n));
        }

        [Fact]
        public void FinishedTasksAreLeftOutOnRequestButOtherCardsInAnyState()
        {
            // The contract's state becomes Finished; with ShowFinishedTasks off the finished task
            // is left out but the contract stays, giving five.
            StartServer(data => data.Replace("\"description\": \"Supply contract No. 17\", \"state\": \",InWork,\"", "\"description\": \"Supply contract No. 17\", \"state\": \",Finished,\""));
            ImportantCardCore core = ServerCore();
            core.Config.ShowFinishedTasks = false;
            List<string> names = core.GetImportantTasks().Select(c => c.TaskName).ToList();
            Assert.DoesNotContain("Archive last year's letters", names);
            Assert.Contains("Supply contract No. 17", names);
            Assert.Contains("Prepare the quarterly report", names);
            Assert.Equal(5, names.Count);
        }

        [Fact]
        public void RefreshRemovesTheCardsGoneAddsTheNewAndKeepsTheOthers()
        {
            ImportantCardCore core = IdleCore();
            // RunGetTasks merges a fetched list into MainSource; it is private, so it is called by
            // reflection.
            MethodInfo sync = typeof(ImportantCardCore).GetMethod("RunGetTasks", BindingFlags.NonPublic | BindingFlags.Instance);
            ImportantCard a = new ImportantCard { Id = "a", TaskName = "A", State = "New", Comment = "old" };
            ImportantCard b = new ImportantCard { Id = "b", TaskName = "B", State = "New" };
            sync.Invoke(core, new object[] { new SortableSearchableList<ImportantCard> { a, b } });

            // Only A's comment changes: the existing object stays, old comment and all, B goes and
            // C is added.
            ImportantCard changedComment = new ImportantCard { Id = "a", TaskName = "A", State = "New", Comment = "new" };
            ImportantCard c = new ImportantCard { Id = "c", TaskName = "C", State = "New" };
            sync.Invoke(core, new object[] { new SortableSearchableList<ImportantCard> { changedComment, c } });
            Assert.Equal(new[] { a, c }, core.MainSource.Cast<ImportantCard>());
            Assert.Same(a, core.MainSource[0]);
            Assert.Equal("old", ((ImportantCard)core.MainSource[0]).Comment);

            // A state change puts A, with the new state, at index 1, and there are still two rows.
            ImportantCard changedState = new ImportantCard { Id = "a", TaskName = "A", State = "InWork" };
            sync.Invoke(core, new object[] { new SortableSearchableList<ImportantCard> { changedState, c } });
            Assert.Equal("InWork", ((ImportantCard)core.MainSource[1]).State);
            Assert.Equal(2, core.MainSource.Count);
        }

        [Fact]
        public void TheLastVisibleColumnCannotBeHidden()
        {
            NoServer();
            ImportantCardsPane pane = Explorer(new AddinModule());
            DataGridView grid = Grid(pane);
            // The type column is not in the menu; a saved layout can have it off.
            grid.Columns["Type"].Visible = false;
            // Hides four of the five menu columns, leaving only CurrentActor.
            foreach (string item in new[] { "createDateItem", "taskNameItem", "commentItem", "stateItem" })
                Part<ToolStripMenuItem>(pane, item).PerformClick();
            Assert.Equal(new[] { "CurrentActor" }, grid.Columns.Cast<DataGridViewColumn>().Where(col => col.Visible).Select(col => col.Name));

            ToolStripMenuItem last = Part<ToolStripMenuItem>(pane, "currentActorItem");
            // Clicking the last visible column's item keeps it shown and checked.
            last.PerformClick();
            Assert.True(grid.Columns["CurrentActor"].Visible);
            Assert.True(last.Checked);
        }

        [Fact]
        public void TheColumnMenuMarksFollowTheRestoredColumns()
        {
            NoServer();
            // A saved layout without the create-date and comment columns.
            Settings["COLUMN_V1"] = false;
            Settings["COLUMN_V3"] = false;
            // The new pane must hide those columns, and each menu check must match its column.
            ImportantCardsPane pane = Explorer(new AddinModule());
            DataGridView grid = Grid(pane);
            Assert.False(grid.Columns["CreateDate"].Visible);
            var items = new Dictionary<string, string> { { "createDateItem", "CreateDate" }, { "taskNameItem", "TaskName" },
                { "commentItem", "Comment" }, { "stateItem", "State" }, { "currentActorItem", "CurrentActor" } };
            foreach (var item in items)
                Assert.True(grid.Columns[item.Value].Visible == Part<ToolStripMenuItem>(pane, item.Key).Checked, item.Key);
        }

        [Fact]
        public void ServerAddressMustBeAnHttpUrl()
        {
            NoServer();
            PropertyPage page = Options(new AddinModule());
            // An empty login makes every good URL stop at the login check, so each case gives the
            // URL message or the login message.
            Enter(page, "loginTextBox", "");
            string badUrl = Texts.GetString("error_empty_url_msg"), noLogin = Texts.GetString("error_empty_login_msg");
            var cases = new Dictionary<string, string>
            {
                { "http://127.0.0.1:8080/app", noLogin },
                { "https://server.example.org:8443/app", noLogin },
                { "http://server/app?id=1", badUrl },
                { "http://server/app/#!", noLogin },
                { "", badUrl },
                { "ftp://server/app", badUrl },
                { "server.example.org/app", badUrl },
                { "http://-server/app", badUrl },
                { "http://server name/app", badUrl },
            };
            foreach (var c in cases)
            {
                Enter(page, "urlTextBox", c.Key);
                Assert.True(c.Value == Apply(page), c.Key);
            }
            Enter(page, "urlTextBox", "http://server/app//#!");
            Apply(page);
            Assert.Equal("http://server/app", Part<TextBox>(page, "urlTextBox").Text);
        }
    }
}
