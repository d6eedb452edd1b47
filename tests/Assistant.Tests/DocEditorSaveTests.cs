/*
 * Tests drive the add-in's save paths through real Word and Excel instances against a local
 * server, answering the add-in's modal dialogs from a WinForms timer that scans the open forms
 * every 20 ms. Each visible form is answered once: a message box's text is read by reflection and
 * recorded in messages, and the per-test answer delegate picks the reply, so the sequence of
 * messages shows which dialogs appeared and in what order. Results are checked by reading the
 * card's attachments back through a fresh core connection, and by the add-in's static settings,
 * which are reset before and after each test so a stored choice cannot carry over. Files are named
 * with an attachment id from the server data so that the opened file stands for that attachment.
 */
using System.ComponentModel;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using DocEditorAddin;
using Microsoft.Win32;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;

namespace Assistant.Tests
{
    /// <summary>
    /// The Word/Excel add-in's saves to the server, as the host stand-in drives it, against the server stand-in:
    /// save as version, save as new attachment, upload after the user's own save, the settings dialog,
    /// and the rules they rest on. The add-in's modal dialogs are answered as they open.
    /// </summary>
    [Collection("registry")]
    public class DocEditorSaveTests : TestEnvironment
    {
        /// <summary>
        /// Card ids from the server data: Doc1 holds Attach1, and Contract1 holds ContractAttach.
        /// </summary>
        const string Doc1 = "72000000-0000-4000-8000-000000000001", Contract1 = "73000000-0000-4000-8000-000000000001";
        const string Attach1 = "76000000-0000-4000-8000-000000000001";         // Doc1's attachment, three versions; the user may choose the main one
        const string ContractAttach = "76000000-0000-4000-8000-000000000004";  // Contract1's attachment; no main choice

        /// <summary>
        /// Expected messages come from the add-in's own resources, so the tests compare against the
        /// same texts the add-in shows.
        /// </summary>
        static readonly ComponentResourceManager Resources = new ComponentResourceManager(typeof(AddinModule));
        /// <summary>
        /// Reached by reflection from the add-in assembly's
        /// DocEditorAddin.Properties.Settings.Default and typed as ApplicationSettingsBase, so
        /// values are read and written by key, as in Settings["DO_NOT_ASK"].
        /// </summary>
        static readonly ApplicationSettingsBase Settings = (ApplicationSettingsBase)typeof(AddinModule).Assembly
            .GetType("DocEditorAddin.Properties.Settings").GetProperty("Default").GetValue(null);

        /// <summary>
        /// Keeps each form answered only once: a dialog can stay in OpenForms over several ticks
        /// while it closes, and answering it again would set its result twice and record its text
        /// twice.
        /// </summary>
        readonly HashSet<Form> seen = new HashSet<Form>();
        /// <summary>
        /// A WinForms timer ticks on its creating thread through the message loop, and a modal
        /// dialog runs such a loop, so ticks still fire while ShowDialog blocks the add-in's code.
        /// </summary>
        readonly System.Windows.Forms.Timer dialogs = new System.Windows.Forms.Timer { Interval = 20 };
        /// <summary>Answers a dialog the add-in shows: the form and, for a message box, its text.</summary>
        Action<Form, string> answer;

        public DocEditorSaveTests() : base("assistant-save-tests-", Setup.Core)
        {
            // Settings are static and persist, so a DO_NOT_ASK left by another test would skip the
            // send dialog here.
            Settings.Reset();
            dialogs.Tick += (s, e) =>
            {
                // OpenForms is copied with ToList because answering a form can close it and change
                // the collection during enumeration.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (!form.Visible || !seen.Add(form)) continue;
                    // Only message boxes have the private msgbox_text field; for any other form
                    // the null-conditional gives null and nothing is recorded.
                    string text = (string)form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(form);
                    if (text != null) messages.Add(text);
                    answer(form, text);
                }
            };
            // Default reply: the question about making the attachment main gets No, and any other
            // form gets Answer's defaults, meaning version, ask again, name unchanged, OK.
            answer = (form, text) =>
            {
                if (text == Text("doesMakeAttachmentMain")) form.DialogResult = DialogResult.No;
                else Answer(form);
            };
            dialogs.Start();
        }

        /// <summary>
        /// The timer is disposed first so no tick answers forms during teardown, and settings are
        /// reset last to undo anything the test or the add-in stored.
        /// </summary>
        public override void Dispose()
        {
            dialogs.Dispose();
            base.Dispose();
            Settings.Reset();
        }

        protected override Server NewServer(string path) => new Server(path) { Salt = "SALT_PLACEHOLDER" };

        static string Text(string key) => Resources.GetString(key);

        /// <summary>The user's answer: in the send dialog version or new attachment and "do not ask again", in the name dialog the name; OK.</summary>
        void Answer(Form form, bool asNew = false, bool doNotAsk = false, string name = null)
        {
            if (form is SendForm)
            {
                // "send" is recorded so the send dialog's place in the dialog order shows in
                // messages.
                messages.Add("send");
                // The radio button is chosen by its resource text; Single throws unless exactly
                // one matches.
                Controls(form).OfType<RadioButton>().Single(r => r.Text == Text(asNew ? "sendFormNewAttachment" : "sendFormVersion")).Checked = true;
                Controls(form).OfType<CheckBox>().Single().Checked = doNotAsk;
            }
            else if (form is AttachmentNameForm)
            {
                TextBox field = Controls(form).OfType<TextBox>().Single();
                // The proposed name is recorded before it is overwritten, e.g. "name:
                // vacation-order"; a null name keeps the proposal.
                messages.Add("name: " + field.Text);
                field.Text = name ?? field.Text;
            }
            // Clicking the accept button runs the form's own OK handling, such as validation and
            // storing choices; a form without one just gets DialogResult.OK, which closes a modal
            // dialog.
            if (form.AcceptButton != null) ((Button)form.AcceptButton).PerformClick();
            else form.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Depth-first walk listing each control before its children, over the whole control tree.
        /// </summary>
        static IEnumerable<Control> Controls(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));

        /// <summary>The settings dialog's field labelled with the resource text, or its check box of that text.</summary>
        static Control Field(Form form, string key)
        {
            // A check box carries its own text; any other match is taken as a label, and its field
            // is the next control in the parent's Controls collection, so this depends on each
            // input following its label there.
            Control labelled = Controls(form).First(c => c.Text == Text(key));
            return labelled is CheckBox ? labelled : labelled.Parent.Controls[labelled.Parent.Controls.GetChildIndex(labelled) + 1];
        }

        /// <summary>Changes a card's state on the server (as another user of the web client would).</summary>
        void SetState(string meta, string card, string state)
        {
            Idle();
            Core core = Core.GetInstance(null);
            core.Connect();
            try
            {
                // States are stored wrapped in commas, e.g. ",Finished,".
                core.SaveEntity(meta, card, new Hashtable { { "state", state } });
            }
            finally
            {
                core.Disconnect();
            }
        }

        /// <summary>The card's attachments as the server keeps them, read through the add-in's core.</summary>
        List<Entity> Attachments(string card)
        {
            Idle();
            Core core = Core.GetInstance(null);
            core.Connect();
            try
            {
                return core.LoadListEntity("wf$CardAttachment", new Hashtable { { "card.id", new UUID(card) } },
                    new List<string> { "id", "name", "file", "versionOf", "versionNum", "main" });
            }
            finally
            {
                core.Disconnect();
            }
        }

        static string Content(Entity attachment)
        {
            // The attachment's file id is read back through the add-in core's GetVersionFile; the
            // cast is needed because GetInstance returns the base core type.
            using (var reader = new StreamReader(((DocEditorCore)DocEditorCore.GetInstance(null)).GetVersionFile(attachment.Fields["file"].ToString())))
                return reader.ReadToEnd();
        }

        [Fact]
        public void SaveAsVersionButtonStoresANewMainVersionInWord()
        {
            StartServer();
            var app = new Word.Application { Visible = true };
            AddinModule m = Start(app);
            app.Documents.Open(NewFile(Attach1 + ".docx", "fourth draft"), false, true, null);
            Until(() => Ribbon(m, "Save as version").Enabled);
            // Yes to the question about making the attachment main, OK to everything else.
            answer = (form, text) => form.DialogResult = text == Text("doesMakeAttachmentMain") ? DialogResult.Yes : DialogResult.OK;

            Ribbon(m, "Save as version").PerformClick();

            // The button itself picks "version", so no send dialog appears: only the main question
            // and the success message.
            Assert.Equal(new[] { Text("doesMakeAttachmentMain"), Text("info_SendSuccessful") }, messages);
            // Attach1 already has three versions, so the new one is number 4 and points back to
            // Attach1 through versionOf.
            Entity added = Attachments(Doc1).Single(a => a.Fields["versionNum"].Equals(4));
            Assert.Equal(Attach1, added.Fields["versionOf"].ToString());
            Assert.Equal(true, added.Fields["main"]);
            Assert.Equal("fourth draft", Content(added));
        }

        [Fact]
        public void SaveAsNewAttachmentButtonAddsANamedAttachmentBesideTheOneInExcel()
        {
            StartServer();
            var app = new Excel.Application { Visible = true };
            AddinModule m = Start(app);
            app.Workbooks.Open(NewFile(ContractAttach + ".xlsx", "annex"), false, null);
            Until(() => Ribbon(m, "Save as new attachment").Enabled);
            // The name typed here comes back as "annex.xlsx", so the add-in appends the file's
            // extension.
            answer = (form, text) => Answer(form, name: "annex");

            Ribbon(m, "Save as new attachment").PerformClick();

            // The name dialog first proposes "supply-contract", taken from the server's data,
            // before the typed name replaces it.
            Assert.Equal(new[] { "name: supply-contract", Text("info_SendSuccessful") }, messages);
            Entity added = Attachments(Contract1).Single(a => a.Id != ContractAttach);
            Assert.Equal("annex.xlsx", added.Fields["name"]);
            Assert.Null(added.Fields["versionOf"]);
            Assert.Equal("annex", Content(added));
        }

        [Fact]
        public void SaveAsNewAttachmentOfACardFileStoresTheNewIdInTheFileAndUploadsOnce()
        {
            StartServer();
            var app = new Word.Application { Visible = true };
            AddinModule m = Start(app);
            string path = NewFile("card.docx", "");
            // The file carries the card id as a document property but no attachment id, so it
            // belongs to Contract1 without being an attachment yet, and "Save as version" stays
            // disabled.
            Word.Document doc = app.Documents.Open(path, false, true, Props("prisalio_card_id", Contract1));
            Until(() => Ribbon(m, "Save as new attachment").Enabled);
            Assert.False(Ribbon(m, "Save as version").Enabled);

            Bar(m, "Save as new attachment").PerformClick();

            Assert.Equal(new[] { Text("info_SendSuccessful") }, messages);
            // "Save as version" becomes enabled once the file holds the new attachment's id.
            Until(() => Ribbon(m, "Save as version").Enabled);
            Entity added = Attachments(Contract1).Single(a => a.Id != ContractAttach);
            Assert.Equal("card.docx", added.Fields["name"]);
            Assert.True(doc.Saved);
            // Reopening the file from disk in a second Word instance shows that the new id was
            // saved into the file; the unchanged messages show that this save did not upload a
            // second time.
            Assert.Equal(added.Id, DocEditorCore.GetAttachId(new Word.Application().Documents.Open(path, false, true, null)));
            Assert.Equal(new[] { Text("info_SendSuccessful") }, messages);
        }

        [Fact]
        public void ANewAttachmentOfACardKeepsTheWholeFileName()
        {
            StartServer();
            var app = new Word.Application { Visible = true };
            AddinModule m = Start(app);
            // Spaces, an ampersand and a non-ASCII letter must all survive into the attachment's
            // name unchanged.
            app.Documents.Open(NewFile("plan & notes ü.docx", ""), false, true, Props("prisalio_card_id", Contract1));
            Until(() => Ribbon(m, "Save as new attachment").Enabled);

            Bar(m, "Save as new attachment").PerformClick();

            Assert.Equal(new[] { Text("info_SendSuccessful") }, messages);
            Assert.Equal("plan & notes ü.docx", Attachments(Contract1).Single(a => a.Id != ContractAttach).Fields["name"]);
        }

        [Fact]
        public void UploadsThatCannotReachTheServerFailAndLogOut()
        {
            StartServer();
            Start(new Word.Application { Visible = true });
            Idle();
            var core = (DocEditorCore)DocEditorCore.GetInstance(null);
            // Binding to port 0 gets a free port, and stopping the listener leaves nothing on it,
            // so requests to that URL fail to connect.
            var dead = new TcpListener(IPAddress.Loopback, 0);
            dead.Start();
            core.Config.WebServiceConfig.Url = "http://127.0.0.1:" + ((IPEndPoint)dead.LocalEndpoint).Port + "/app";
            dead.Stop();

            using (FileStream file = File.OpenRead(NewFile("a.docx")))
            {
                // Both SendFile overloads must report failure, one with false and the other with
                // "ERROR".
                Assert.False(core.SendFile("a.docx", Attach1, file, false, false));
                Assert.Equal("ERROR", core.SendFile(Doc1, file, "a.docx"));
            }
            Idle();
        }

        [Fact]
        public void WordSaveAsksAndRemembersANewAttachment()
        {
            StartServer();
            var app = new Word.Application { Visible = true };
            AddinModule m = Start(app);
            Word.Document doc = app.Documents.Open(NewFile(Attach1 + ".docx", "notes"), false, true, null);
            Until(() => Ribbon(m, "Save as version").Enabled);
            // New attachment and "do not ask again": the choice must be stored and used for later
            // saves.
            answer = (form, text) => Answer(form, asNew: true, doNotAsk: true);

            doc.Saved = false;
            // The user's own save brings the send dialog, the name dialog and the success message,
            // so the test waits for three messages.
            doc.Save();
            Until(() => messages.Count == 3);

            Assert.Equal(new[] { "send", "name: vacation-order", Text("info_SendSuccessful") }, messages);
            Assert.Equal(true, Settings["DO_NOT_ASK"]);
            Assert.Equal(true, Settings["SAVE_AS_NEW"]);
            Assert.Single(Attachments(Doc1), a => a.Fields["name"].Equals("vacation-order.docx") && a.Fields["versionOf"] == null && a.Id != Attach1);

            messages.Clear();
            // With the choice stored, a second save skips the send dialog: only the name dialog
            // and success, and a second new attachment.
            doc.Saved = false;
            doc.Save();
            Until(() => messages.Count == 2);

            Assert.Equal(new[] { "name: vacation-order", Text("info_SendSuccessful") }, messages);
            Assert.Equal(2, Attachments(Doc1).Count(a => a.Fields["versionOf"] == null && a.Id != Attach1));
        }

        [Fact]
        public void ExcelSaveAsAsksAndSendsAVersion()
        {
            StartServer();
            var app = new Excel.Application { Visible = true };
            AddinModule m = Start(app);
            Excel.Workbook workbook = app.Workbooks.Open(NewFile(ContractAttach + ".xlsx", "prices"), false, null);
            Until(() => Ribbon(m, "Save as version").Enabled);
            answer = (form, text) => Answer(form, asNew: false, doNotAsk: false);

            workbook.Saved = false;
            // Save As to a new path sends a version named after that path; ContractAttach has one
            // version, so this becomes version 2.
            workbook.SaveAs(Path.Combine(dir, "prices.xlsx"));
            Until(() => messages.Count == 2);

            // The user may not choose the contract's main attachment: no question about it.
            Assert.Equal(new[] { "send", Text("info_SendSuccessful") }, messages);
            Entity added = Attachments(Contract1).Single(a => a.Id != ContractAttach);
            Assert.Equal(ContractAttach, added.Fields["versionOf"].ToString());
            Assert.Equal(2, added.Fields["versionNum"]);
            Assert.Equal("prices.xlsx", added.Fields["name"]);
            // Leaving "do not ask again" unchecked must keep DO_NOT_ASK false.
            Assert.Equal(false, Settings["DO_NOT_ASK"]);
        }

        [Fact]
        public void AFailedSaveAsLeavesNoWaitForTheWorkbookBehind()
        {
            StartServer();
            var app = new Excel.Application { Visible = true };
            AddinModule m = Start(app);
            Excel.Workbook workbook = app.Workbooks.Open(NewFile(ContractAttach + ".xlsx", "prices"), false, null);
            Until(() => Ribbon(m, "Save as version").Enabled);

            workbook.Saved = false;
            // The target folder does not exist, so Save As fails.
            Assert.ThrowsAny<IOException>(() => workbook.SaveAs(Path.Combine(dir, "gone", "prices.xlsx")));
            Thread.Sleep(6000);
            // A wait still running would take this for the end of that Save As and send the workbook.
            workbook.Saved = true;
            // Gives any delayed send two seconds to show up as a message; Until ends either way.
            var watch = Stopwatch.StartNew();
            Until(() => messages.Count > 0 || watch.ElapsedMilliseconds > 2000);

            Assert.Empty(messages);
            Assert.Single(Attachments(Contract1));
        }

        [Fact]
        public void StoredChoiceDecidesOnlyTheUsersOwnSave()
        {
            // The stored choice, new attachment without asking, must not change what the button
            // does: it still makes version 4 and asks the main question, while the user's own save
            // follows the choice with no send dialog.
            Settings["DO_NOT_ASK"] = true;
            Settings["SAVE_AS_NEW"] = true;
            StartServer();
            var app = new Word.Application { Visible = true };
            AddinModule m = Start(app);
            Word.Document doc = app.Documents.Open(NewFile(Attach1 + ".docx"), false, true, null);
            Until(() => Ribbon(m, "Save as version").Enabled);

            Ribbon(m, "Save as version").PerformClick();
            Assert.Equal(new[] { Text("doesMakeAttachmentMain"), Text("info_SendSuccessful") }, messages);
            Assert.Single(Attachments(Doc1), a => a.Fields["versionNum"].Equals(4));

            messages.Clear();
            doc.Saved = false;
            doc.Save();
            Until(() => messages.Count == 2);
            Assert.Equal(new[] { "name: vacation-order", Text("info_SendSuccessful") }, messages);
            Assert.Single(Attachments(Doc1), a => a.Fields["versionOf"] == null && a.Id != Attach1);
        }

        [Fact]
        public void VersionIsRefusedWhenTheStatusesForbidIt()
        {
            const string deletedCardAttach = "76000000-0000-4000-8000-000000000005";
            StartServer();
            var app = new Excel.Application { Visible = true };
            AddinModule m = Start(app);
            app.Workbooks.Open(NewFile(deletedCardAttach + ".xlsx"), false, null);
            // Waits until the add-in has loaded statuses for this attachment, so the click is
            // judged by them.
            Until(() => Core.GetInstance(null).GetStatuses(deletedCardAttach) != null);

            Bar(m, "Save as version").PerformClick();

            Assert.Equal(new[] { Text("warning_CantAddVersion") }, messages);
            Assert.Single(Attachments("72000000-0000-4000-8000-000000000003"));
        }

        [Fact]
        public void VersionIsRefusedWhenTheCardsTaskIsFinished()
        {
            const string taskAttach = "76000000-0000-4000-8000-0000000000a1", task1 = "71000000-0000-4000-8000-000000000001";
            // Inserts an attachment of task1 at the start of the server data's entity list, so a
            // task card has a file that can be opened.
            StartServer(data => data.Replace("\"entities\": [", "\"entities\": [ { \"type\": \"wf$CardAttachment\", \"id\": \"" + taskAttach
                + "\", \"card\": \"" + task1 + "\", \"name\": \"report.docx\", \"file\": \"77000000-0000-4000-8000-000000000001\", \"versionNum\": 1, \"main\": true },"));
            var app = new Word.Application { Visible = true };
            AddinModule m = Start(app);
            app.Documents.Open(NewFile(taskAttach + ".docx"), false, true, null);
            Until(() => Ribbon(m, "Save as version").Enabled);
            // The task is finished only after the button is enabled, so the refusal comes from the
            // server's state at click time.
            SetState("tm$Task", task1, ",Finished,");

            Ribbon(m, "Save as version").PerformClick();

            Assert.Equal(new[] { Text("task_finished") }, messages);
            Assert.Single(Attachments(task1));
        }

        [Fact]
        public void NewAttachmentIsRefusedWhenTheServerForbidsIt()
        {
            StartServer();
            var app = new Word.Application { Visible = true };
            AddinModule m = Start(app);
            app.Documents.Open(NewFile(ContractAttach + ".docx"), false, true, null);
            Until(() => Ribbon(m, "Save as new attachment").Enabled);
            // Finishing the contract after the button is enabled leaves the name dialog to appear
            // first, then the refusal.
            SetState("df$Contract", Contract1, ",Finished,");

            Ribbon(m, "Save as new attachment").PerformClick();

            Assert.Equal(new[] { "name: supply-contract", Text("creationOfNewAttachmentFromCurrentDisabled") }, messages);
            Assert.Single(Attachments(Contract1));
        }

        [Fact]
        public void SettingsDialogShowsValidatesAndSavesTheConnectionAndRefreshesTheCreateButtons()
        {
            var dead = new TcpListener(IPAddress.Loopback, 0);
            dead.Start();
            string deadUrl = "http://127.0.0.1:" + ((IPEndPoint)dead.LocalEndpoint).Port + "/app";
            dead.Stop();
            // The user config points at a closed port with the password "wrong", so the add-in
            // starts with an unusable connection and the create buttons hidden.
            File.WriteAllText(Core.USERS_CONF_PATH, "<configs><configList><config numberConfig=\"1\"><url>" + deadUrl + "</url><login>admin</login><password>"
                + Core.Encrypt("wrong") + "</password><domain /><proxyEnabled>False</proxyEnabled><proxyHost /><proxyLogin /><proxyPort>0</proxyPort>"
                + "<proxyPassword /><useWindowsLogin>False</useWindowsLogin></config></configList></configs>");
            StartServer();
            var app = new Word.Application { Visible = true };
            AddinModule m = Start(app);
            Until(() => !Ribbon(m, "Create task").Visible);
            string[] shown = null;
            answer = (form, text) =>
            {
                if (!(form is PropertyForm)) { Answer(form); return; }
                // Typed after this tick: the rejected OK's message box is answered by a later one.
                form.BeginInvoke((MethodInvoker)delegate
                {
                    // Records the fields as the dialog shows them, which must match the config
                    // written above.
                    shown = new[] { Field(form, "propertyFormUrl").Text, Field(form, "propertyFormLogin").Text, Field(form, "propertyFormPassword").Text };
                    // An ftp URL is rejected with a message box; PerformClick stays inside that
                    // box until a later tick answers it.
                    Field(form, "propertyFormUrl").Text = "ftp://127.0.0.1/app";
                    ((Button)form.AcceptButton).PerformClick();
                    // The trailing slash is dropped on saving, since the registry and config must
                    // hold Url without it.
                    Field(form, "propertyFormUrl").Text = Url + "/";
                    Field(form, "propertyFormPassword").Text = "admin";
                    ((CheckBox)Field(form, "propertyFormLogging")).Checked = true;
                    ((Button)form.AcceptButton).PerformClick();
                });
            };

            Ribbon(m, "Settings").PerformClick();

            Assert.Equal(new[] { deadUrl, "admin", "wrong" }, shown);
            Assert.Equal(new[] { Text("error_empty_url_msg") }, messages);
            // After saving, the create buttons reappear on both the ribbon and the command bar.
            Until(() => Ribbon(m, "Create task").Visible && Bar(m, "Create contract").Visible);
            // The saved connection must reach the current user's registry key, with the password
            // stored encrypted.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Welvobex\\Config"))
            {
                Assert.Equal(Url, key.GetValue("APP_URL"));
                Assert.Equal("admin", Core.Decrypt((string)key.GetValue("APP_PASSWORD")));
            }
            Assert.Contains("<url>" + Url + "</url>", File.ReadAllText(Core.USERS_CONF_PATH));
            Assert.Equal(true, Settings["LOGGING"]);
        }

        [Fact]
        public void SettingsDialogCancelChangesNothing()
        {
            StartServer();
            var app = new Excel.Application { Visible = true };
            AddinModule m = Start(app);
            // Waits until the card types are loaded, so start-up is over before the dialog opens.
            Until(() => Core.GetInstance(null).AllowCardTypes.Count > 0);
            answer = (form, text) =>
            {
                if (!(form is PropertyForm)) { Answer(form); return; }
                form.BeginInvoke((MethodInvoker)delegate
                {
                    Field(form, "propertyFormUrl").Text = "http://127.0.0.1:1/other";
                    // A login of one space is rejected on OK, and Cancel then closes the dialog
                    // without storing anything.
                    Field(form, "propertyFormLogin").Text = " ";
                    ((CheckBox)Field(form, "propertyFormLogging")).Checked = true;
                    ((Button)form.AcceptButton).PerformClick();
                    ((Button)form.CancelButton).PerformClick();
                });
            };

            Bar(m, "Settings").PerformClick();

            Assert.Equal(new[] { Text("error_empty_login_msg") }, messages);
            // Registry, the LOGGING setting and the core's URL must all still hold their values
            // from before the dialog.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Welvobex\\Config"))
            {
                Assert.Equal(Url, key.GetValue("APP_URL"));
                Assert.Equal("admin", key.GetValue("APP_LOGIN"));
            }
            Assert.Equal(false, Settings["LOGGING"]);
            Assert.Equal(Url, Core.GetInstance(null).Config.WebServiceConfig.Url);
        }
    }
}
