/*
 * Drives the add-in end to end for card creation. Start raises startup, waits for message 1600 and
 * then for the core's lock to go quiet. Select writes a multipart .eml to disk, loads it and adds
 * the mail to the explorer selection. A ribbon click or a file drop on the pane grid then makes
 * the add-in open a URL, which OpenedUrl reads from the file the environment writes. Look logs in
 * a separate server session to load what was stored, and Download fetches a stored file's name and
 * text. A message box blocks inside the click, so Answer must be started before the click and Text
 * read after it.
 */
using System.ComponentModel;
using System.Net;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CyraVan;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Assistant.Tests
{
    /// <summary>
    /// Cards created from the selected mail and a file dropped on the pane, with the Outlook add-in driven as
    /// the host stand-in drives it (module, application, explorer selection, startup, ribbon clicks, the docked pane),
    /// against the server stand-in on a free loopback port; message boxes are answered by clicking their buttons.
    /// </summary>
    [Collection("registry")]
    public class OutlookCreateTests : TestEnvironment
    {
        /// <summary>
        /// Message number the module sends once startup has made the create buttons follow the
        /// allowed card types; Start waits for it.
        /// </summary>
        const int ButtonsVisibleEvent = 1600;
        /// <summary>
        /// The non-public form type MessageBox shows, looked up by name so Answer can pick the open
        /// box out of Application.OpenForms and read its private fields.
        /// </summary>
        static readonly Type BoxType = typeof(Form).Assembly.GetType("System.Windows.Forms.MessageBox+MessageBoxForm");
        /// <summary>
        /// The add-in assembly's string resources, used to compare a box's text with the expected
        /// message key.
        /// </summary>
        static readonly ResourceManager Texts = new ResourceManager("CyraVan.Properties.Resources", typeof(AddinModule).Assembly);

        /// <summary>
        /// Set by Start and used by Select to load and select mails, so Start must run before
        /// Select.
        /// </summary>
        Outlook.Application app;
        Outlook.Explorer explorer;

        public OutlookCreateTests() : base("assistant-outlook-create-tests-", Setup.Browser | Setup.CoreIT) { }

        /// <summary>What OfficeHost does: module, application, explorer, startup; returns once the add-in is idle.</summary>
        AddinModule Start()
        {
            app = new Outlook.Application("16.0.0.0");
            explorer = new Outlook.Explorer(app);
            var module = new AddinModule();
            module.HostApplication = app;
            bool ready = false;
            // The handler is attached before RaiseAddinStartupComplete so message 1600 cannot be
            // missed; |= keeps ready true when other messages follow it.
            module.OnSendMessage += (s, e) => ready |= e.Message == ButtonsVisibleEvent;
            module.RaiseAddinStartupComplete();
            Until(() => ready);
            // The pane's refresh holds the core's lock for a while after startup.
            var core = (ImportantCardCore)ImportantCardCore.GetInstance();
            // Quiet is given the lock flag so the test's own create does not meet the startup
            // refresh and get the busy message.
            Quiet(() => core.IsLock);
            return module;
        }

        /// <summary>A mail read from an .eml file with the given attachments, selected in the explorer.</summary>
        Outlook.MailItem Select(string subject, params (string name, byte[] data)[] attachments)
        {
            // Builds multipart/mixed with boundary b1: a plain text part, then one base64 part per
            // attachment; InsertLineBreaks wraps the base64 every 76 characters as MIME lines
            // expect.
            var eml = new StringBuilder("From: Ivan Petrov <ivan@example.org>\r\nTo: admin@example.org\r\nSubject: " + subject
                + "\r\nMIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"b1\"\r\n\r\n--b1\r\nContent-Type: text/plain; charset=utf-8\r\n\r\nPlease look at it.\r\n");
            foreach (var a in attachments)
                eml.Append("--b1\r\nContent-Type: application/octet-stream\r\nContent-Disposition: attachment; filename=\"" + a.name
                    + "\"\r\nContent-Transfer-Encoding: base64\r\n\r\n" + Convert.ToBase64String(a.data, Base64FormattingOptions.InsertLineBreaks) + "\r\n");
            // A new GUID name on each call, so several mails selected in one test never overwrite
            // each other's file.
            string path = Path.Combine(dir, Guid.NewGuid().ToString("N") + ".eml");
            File.WriteAllText(path, eml.Append("--b1--\r\n").ToString());
            Outlook.MailItem mail = Outlook.MailItem.Load(app, path);
            // Each call adds to the selection, so two calls give the multi-selection case.
            explorer.AddToSelection(mail);
            return mail;
        }

        string OpenedUrl()
        {
            // The file may exist before its line is written, so it must also be non-empty;
            // Assert.Single then fails if more than one URL was opened.
            Until(() => File.Exists(opened) && File.ReadAllText(opened).Length > 0);
            return Assert.Single(File.ReadAllLines(opened));
        }

        /// <summary>Answers the next message box from another thread by clicking its button; gives back its text.</summary>
        static Task<string> Answer(string button) => Task.Run(() =>
        {
            // Polls every 20 ms for up to 20 seconds and returns null if no box appears, which the
            // caller's text comparison then reports.
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 20000)
            {
                Form box = null;
                // OpenForms can change while it is enumerated from this pool thread; the
                // InvalidOperationException is swallowed and the next pass retries. Only a visible
                // box with a handle can take the Invoke below.
                try { box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType() == BoxType && f.Visible && f.IsHandleCreated); }
                catch (InvalidOperationException) { }
                if (box != null)
                {
                    const BindingFlags field = BindingFlags.NonPublic | BindingFlags.Instance;
                    // First throws when no button has the given caption, which faults the task and
                    // fails the test at Text.
                    Button pressed = ((Button[])BoxType.GetField("buttons", field).GetValue(box)).First(b => b != null && b.Text == button);
                    // The click is marshalled to the box's own thread with Invoke; it ends the
                    // modal loop that holds the ribbon click.
                    box.Invoke((MethodInvoker)pressed.PerformClick);
                    // The text is read after the click, from the form object that still holds it.
                    return (string)BoxType.GetField("msgbox_text", field).GetValue(box);
                }
                Thread.Sleep(20);
            }
            return null;
        });

        string Text(Task<string> box)
        {
            // The box has already been answered when the click returns; this waits for the task to
            // end, and GetResult rethrows anything Answer threw.
            Until(() => box.IsCompleted);
            return box.GetAwaiter().GetResult();
        }

        /// <summary>A session of its own on the server, to look at what the add-in stored.</summary>
        (WebServiceClient ws, string session) Look()
        {
            // Takes the server address from the add-in's own configuration but logs in separately,
            // leaving the add-in's session alone.
            CoreConfig config = CoreIT.GetInstance(null).Config;
            var ws = new WebServiceClient(config.WebServiceConfig, config);
            // The auth type is queried first, then the login is made with the hashed admin
            // password.
            ws.GetAuthType();
            return (ws, ws.Login("admin", CoreIT.GetMd5Hash("admin"), "en"));
        }

        /// <summary>A stored file: its name and text.</summary>
        (string name, string text) Download(string session, string fileId)
        {
            var web = new WebClient();
            // Session, file id and a=true go in the query string; the body is decoded as UTF-8, so
            // the comparison suits text files.
            string text = Encoding.UTF8.GetString(web.DownloadData(Url + "/dispatch/download?s=" + session + "&f=" + fileId + "&a=true"));
            // The name is the quoted filename in Content-Disposition; a header without quotes
            // gives an empty name.
            return (Regex.Match(web.ResponseHeaders["Content-Disposition"], "filename=\"(.*)\"").Groups[1].Value, text);
        }

        /// <summary>
        /// Makes an attachment tuple for Select, UTF-8 encoded so Download gives the same text
        /// back.
        /// </summary>
        static (string, byte[]) Bytes(string name, string text) => (name, Encoding.UTF8.GetBytes(text));

        [Fact]
        public void CreateTaskSendsTheSelectedMailAndOpensTheNewCard()
        {
            StartServer();
            AddinModule m = Start();
            Outlook.MailItem mail = Select("Supplier offer", Bytes("offer.pdf", "offer"), Bytes("price.txt", "prices"));

            // The caption is the ribbon button's text from the add-in's Russian resources.
            Ribbon(m, "Создать задачу").PerformClick();

            string url = OpenedUrl();
            Assert.StartsWith(Url + "/open?screen=tm$Task.edit&item=tm$Task-", url);
            // The card id is the 36-character GUID after tm$Task- in the opened URL.
            string id = Regex.Match(url, "item=tm\\$Task-([0-9a-f-]{36})").Groups[1].Value;
            var (ws, session) = Look();
            Entity task = ws.LoadEntity(session, "tm$Task", id, new List<string> { "subject", "comment", "sender" });
            Assert.Equal("Supplier offer", task.Fields["subject"]);
            // The comment must equal the body as the loaded MailItem reports it, not the raw .eml
            // text.
            Assert.Equal(mail.Body, task.Fields["comment"]);
            Assert.Equal("ivan@example.org", task.Fields["sender"]);
            var attachments = ws.LoadListEntity(session, "wf$CardAttachment", new Hashtable { { "card.id", new UUID(id) } }, new List<string> { "name" });
            // Names are sorted before comparing, so the order the server returns does not matter.
            Assert.Equal(new[] { "offer.pdf", "price.txt" }, attachments.Select(a => (string)a.Fields["name"]).OrderBy(n => n));
        }

        [Theory]
        [InlineData("Создать документ", "df$SimpleDoc")]
        [InlineData("Создать договор", "df$Contract")]
        public void CreateDocumentOrContractUploadsTheMailAndOpensTheCreationScreen(string button, string entityName)
        {
            StartServer();
            AddinModule m = Start();
            Outlook.MailItem mail = Select("Lease terms", Bytes("terms.txt", "the terms"));

            Ribbon(m, button).PerformClick();

            string url = OpenedUrl();
            // The URL names the ws$Upload record and the entity to create; the trailing & means
            // more parameters follow.
            Match screen = Regex.Match(url, "^" + Regex.Escape(Url + "/open?screen=createCardFromEmail&params=upload:") + "([0-9a-f-]{36}),entityName:(.*),actionId:create&");
            Assert.True(screen.Success, url);
            Assert.Equal(entityName, screen.Groups[2].Value);
            var (ws, session) = Look();
            Entity upload = ws.LoadEntity(session, "ws$Upload", screen.Groups[1].Value, new List<string> { "subject", "body", "sender", "comment", "files" });
            Assert.Equal("Lease terms", upload.Fields["subject"]);
            Assert.Equal(mail.Body, upload.Fields["body"]);
            Assert.Equal("ivan@example.org", upload.Fields["sender"]);
            // The upload carries the mail text in body, so no comment field comes back.
            Assert.False(upload.Fields.ContainsKey("comment"));
            // With one attachment, files holds a single stored file id, which downloads as the
            // original name and text.
            Assert.Equal(("terms.txt", "the terms"), Download(session, (string)upload.Fields["files"]));
        }

        [Fact]
        public void FileDroppedOnThePaneGoesToANewDocument()
        {
            StartServer();
            Start();
            // The explorer docks the forms-manager item's form, as OfficeHost does.
            var pane = new ImportantCardsPane();
            pane.Show();
            string file = Path.Combine(dir, "report.txt");
            File.WriteAllText(file, "quarterly report");
            DataGridView grid = Descendants(pane).OfType<DataGridView>().Single();
            // As a file window hands the dropped file over: its full path; the stored name is the file name alone.
            var drop = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { file }), 0, 10, 10, DragDropEffects.Copy, DragDropEffects.None);
            // Enter before drop, as a real drag raises them; the protected On... methods are
            // reached by reflection.
            foreach (string raise in new[] { "OnDragEnter", "OnDragDrop" })
                typeof(Control).GetMethod(raise, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { drop });

            string url = OpenedUrl();
            // A dropped file opens the add-file screen with the new file descriptor's id, which
            // downloads as the dropped file.
            Match screen = Regex.Match(url, "^" + Regex.Escape(Url + "/open?screen=addFileInDocument&params=fileDescriptor:core$FileDescriptor-") + "([0-9a-f-]{36})&");
            Assert.True(screen.Success, url);
            Assert.Equal(("report.txt", "quarterly report"), Download(Look().session, screen.Groups[1].Value));
        }

        [Fact]
        public void AFileDroppedDuringARefreshGoesWhenTheRefreshEnds()
        {
            StartServer();
            Start();
            var core = (ImportantCardCore)ImportantCardCore.GetInstance();
            var pane = new ImportantCardsPane();
            pane.Show();
            string file = NewFile("report.txt", "quarterly report");
            DataGridView grid = Descendants(pane).OfType<DataGridView>().Single();
            var drop = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { file }), 0, 10, 10, DragDropEffects.Copy, DragDropEffects.None);

            // A refresh on its own thread holds the core's lock for a while.
            core.IsLock = true;
            // Read on the helper thread after two seconds: true if a URL had already been opened
            // while the lock was held.
            bool sentDuringRefresh = false;
            Task refresh = Task.Run(() =>
            {
                Thread.Sleep(2000);
                sentDuringRefresh = File.Exists(opened);
                // Releasing the lock is what lets the waiting drop go ahead.
                core.IsLock = false;
            });
            foreach (string raise in new[] { "OnDragEnter", "OnDragDrop" })
                typeof(Control).GetMethod(raise, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { drop });

            // OpenedUrl keeps waiting past the two seconds until the drop's URL appears.
            Assert.StartsWith(Url + "/open?screen=addFileInDocument&params=fileDescriptor:core$FileDescriptor-", OpenedUrl());
            Until(() => refresh.IsCompleted);
            Assert.False(sentDuringRefresh);
        }

        [Fact]
        public void AFolderDroppedOnThePaneIsLeftWithoutAnError()
        {
            StartServer();
            Start();
            var pane = new ImportantCardsPane();
            // What the drop posts to the pane for a dropped folder.
            typeof(ImportantCardsPane).GetMethod("OpenFile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(pane, new object[] { dir });
            // The path is a folder, so nothing may be opened; an exception inside OpenFile would
            // come out of Invoke and fail the test.
            Assert.False(File.Exists(opened));
        }

        /// <summary>
        /// Depth first, each control before its children, so the grid is found however deeply the
        /// pane nests it.
        /// </summary>
        static IEnumerable<Control> Descendants(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Descendants(x)));

        [Theory]
        [InlineData("Yes")]
        [InlineData("No")]
        public void AttachmentsOverTheServerLimitAreDroppedAfterAsking(string answer)
        {
            // Lowers maxFileSize from 10 to 1; the scan is one byte over 1024 × 1024, while the
            // note is a few bytes.
            StartServer(data => data.Replace("\"maxFileSize\": 10", "\"maxFileSize\": 1"));
            AddinModule m = Start();
            Select("Big scan", ("scan.bin", new byte[1024 * 1024 + 1]), Bytes("note.txt", "small note"));

            // Started before the click, because the question box is modal and PerformClick returns
            // only once it is answered.
            Task<string> question = Answer(answer);
            Ribbon(m, "Создать задачу").PerformClick();

            Assert.Equal(new ComponentResourceManager(typeof(AddinModule)).GetString("tooBigAttachments"), Text(question));
            var (ws, session) = Look();
            if (answer == "No")
            {
                // No is awaited by no URL, so a short sleep gives a late open the time to appear
                // before checking that none did.
                Thread.Sleep(500);
                Assert.False(File.Exists(opened));
                Assert.Empty(ws.LoadListEntity(session, "tm$Task", new Hashtable { { "subject", "Big scan" } }, new List<string> { "id" }));
                return;
            }
            string id = Regex.Match(OpenedUrl(), "item=tm\\$Task-([0-9a-f-]{36})").Groups[1].Value;
            var attachments = ws.LoadListEntity(session, "wf$CardAttachment", new Hashtable { { "card.id", new UUID(id) } }, new List<string> { "name" });
            // On Yes the task is created with only the attachment under the limit.
            Assert.Equal("note.txt", Assert.Single(attachments).Fields["name"]);
        }

        [Theory]
        [InlineData(0, "error_SelectItem")]
        [InlineData(2, "error_MultySelectedItem")]
        public void NoOrSeveralSelectedMailsGiveAMessage(int selected, string message)
        {
            StartServer();
            AddinModule m = Start();
            // selected is 0 or 2: an empty selection, or two mails in it.
            for (int i = 0; i < selected; i++)
                Select("Mail " + i);

            Task<string> box = Answer("OK");
            Ribbon(m, "Создать задачу").PerformClick();

            Assert.Equal(Texts.GetString(message), Text(box));
            Assert.False(File.Exists(opened));
        }

        [Theory]
        [InlineData("Создать задачу", "\"tm$Task\": \"create,update\"", "error_PermissionCreateTask")]
        [InlineData("Создать документ", "\"df$SimpleDoc\": \"create,update,main\"", "error_PermissionCreateDocument")]
        [InlineData("Создать договор", "\"df$Contract\": \"create,update\"", "error_PermissionCreateContract")]
        public void RefusedPermissionGivesItsMessage(string button, string permission, string message)
        {
            // Drops create from the card type's permission string, e.g. "create,update" becomes
            // "update".
            StartServer(data => data.Replace(permission, permission.Replace("create,", "")));
            AddinModule m = Start();
            Select("Supplier offer");

            Task<string> box = Answer("OK");
            Ribbon(m, button).PerformClick();

            Assert.Equal(Texts.GetString(message), Text(box));
            Assert.False(File.Exists(opened));
        }

        [Fact]
        public void CreateWhileTheCoreIsBusyIsRefused()
        {
            StartServer();
            AddinModule m = Start();
            Select("Supplier offer");
            // What a running create or refresh holds.
            var core = (ImportantCardCore)ImportantCardCore.GetInstance();
            core.IsLock = true;

            Task<string> box = Answer("OK");
            Ribbon(m, "Создать задачу").PerformClick();
            // Released after the click, once the box has been shown under the lock.
            core.IsLock = false;

            Assert.Equal(new ComponentResourceManager(typeof(AddinModule)).GetString("adxLockSession.Caption"), Text(box));
            Assert.False(File.Exists(opened));
        }
    }
}
