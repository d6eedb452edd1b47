/*
 * Tests drive the add-in's create buttons through real Word and Excel instances against a local
 * server started by the base class, then check what reached that server. Each test opens a file,
 * clicks a ribbon or command bar button inside Answering, and asserts on the collected messages
 * and on the URL the add-in hands on, read back from the file at opened. Successful creates are
 * checked end to end by loading the new entities and their stored file through a fresh core
 * connection. Refused creates are checked by absence: no matching request in the server log and no
 * opened file.
 */
using System.Net;
using DocEditorAddin;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;

namespace Assistant.Tests
{
    /// <summary>
    /// The Word/Excel add-in's create buttons as the host drives them, against the server stand-in on a free
    /// loopback port: what the server stored, which URL was opened, and the messages that refuse a create.
    /// </summary>
    [Collection("registry")]
    public class DocEditorCreateTests : TestEnvironment
    {
        /// <summary>
        /// Collects the server's request log; NewServer wraps it with TextWriter.Synchronized so
        /// concurrent writes by the server cannot interleave, and tests search its text for request
        /// lines.
        /// </summary>
        readonly StringWriter log = new StringWriter();

        public DocEditorCreateTests() : base("assistant-create-tests-", Setup.Browser | Setup.Core) { }

        protected override Server NewServer(string path) => new Server(path) { Salt = "SALT_PLACEHOLDER", Log = TextWriter.Synchronized(log) };

        /// <summary>
        /// Polls the opened file every 20 ms until it exists and holds non-blank text, failing
        /// after 20 seconds; the blank check covers a file that exists before its text is written.
        /// </summary>
        string OpenedUrl()
        {
            var watch = Stopwatch.StartNew();
            while (!File.Exists(opened) || File.ReadAllText(opened).Trim().Length == 0)
            {
                Assert.True(watch.ElapsedMilliseconds < 20000, "no URL opened");
                Thread.Sleep(20);
            }
            return File.ReadAllText(opened).Trim();
        }

        /// <summary>The server's file by id, with the name it keeps for it.</summary>
        string Download(string session, string fileId, out string name)
        {
            using (var client = new WebClient())
            {
                // The file name is the text between the first pair of double quotes in
                // Content-Disposition, e.g. attachment; filename="report.docx" gives report.docx.
                string text = client.DownloadString(Url + "/dispatch/download?s=" + session + "&f=" + fileId + "&a=true");
                name = client.ResponseHeaders["Content-Disposition"].Split('"')[1];
                return text;
            }
        }

        [Fact]
        public void CreateTaskUploadsTheSavedFileAndOpensTheNewTask()
        {
            StartServer();
            var app = new Word.Application { Visible = true };
            AddinModule m = Start(app);
            Word.Document doc = app.Documents.Open(NewFile("report.docx", "quarterly figures"), false, true, null);
            // Marking the document unsaved lets the test show that creating a task saves it first,
            // since Saved must be true afterwards.
            doc.Saved = false;

            Answering(() => Ribbon(m, "Create task").PerformClick());

            Assert.Empty(messages);
            Assert.True(doc.Saved);
            string url = OpenedUrl();
            Assert.StartsWith(Url + "/open?screen=tm$Task.edit&item=tm$Task-", url);
            // The task id is the 36 characters after "item=tm$Task-", the length of a hyphenated
            // GUID, so anything after it in the URL is cut off.
            string task = url.Split(new[] { "item=tm$Task-" }, StringSplitOptions.None)[1].Substring(0, 36);
            Core core = Core.GetInstance(null);
            core.Connect();
            try
            {
                // The server keeps the state wrapped in commas, so a new task reads ",New,".
                Assert.Equal(",New,", core.LoadEntity("tm$Task", task, new List<string> { "state" }).Fields["state"]);
                Entity attachment = Assert.Single(core.LoadListEntity("wf$CardAttachment", new Hashtable { { "card.id", new UUID(task) } }, new List<string> { "name", "file" }));
                Assert.Equal("*report.docx", attachment.Fields["name"]);
                // The attachment's file field is the file id that Download passes in its f
                // parameter.
                Assert.Equal("quarterly figures", Download(core.SessionId, attachment.Fields["file"].ToString(), out _));
            }
            finally
            {
                core.Disconnect();
            }
            // The log must show a request carrying a session to a path ending in -portal/wscc, and
            // one for m=tm$Task answered with 200.
            Assert.Contains("-portal/wscc?s=", log.ToString());
            Assert.Contains("&m=tm$Task -> 200", log.ToString());
        }

        /// <summary>The upload behind a createCardFromEmail URL: its entity name and its one file's name and text.</summary>
        Tuple<string, string, string> Upload(string url)
        {
            Assert.StartsWith(Url + "/open?screen=createCardFromEmail&params=upload:", url);
            // The parameters run from "params=" to the next '&' and are split on commas, e.g.
            // params=upload:ID,entityName:df$Contract,actionId:create gives upload:ID,
            // entityName:df$Contract and actionId:create.
            string[] param = url.Split(new[] { "params=" }, StringSplitOptions.None)[1].Split('&')[0].Split(',');
            Assert.Equal("actionId:create", param[2]);
            Core core = Core.GetInstance(null);
            core.Connect();
            try
            {
                // The ws$Upload id is the first parameter without its "upload:" prefix; its files
                // field is used directly as the file id to download.
                string files = core.LoadEntity("ws$Upload", param[0].Substring("upload:".Length), new List<string> { "files" }).Fields["files"].ToString();
                string text = Download(core.SessionId, files, out string name);
                return Tuple.Create(param[1], name, text);
            }
            finally
            {
                core.Disconnect();
            }
        }

        [Fact]
        public void CreateDocumentFromAWorkbookOpensTheCardCreationScreen()
        {
            StartServer();
            var app = new Excel.Application { Visible = true };
            AddinModule m = Start(app);
            app.Workbooks.Open(NewFile("prices.xlsx", "price list"), false, null);

            Answering(() => Bar(m, "Create document").PerformClick());

            Assert.Empty(messages);
            // A workbook's "Create document" must lead to the df$SimpleDoc entity, with the
            // uploaded file named "*prices.xlsx".
            Assert.Equal(Tuple.Create("entityName:df$SimpleDoc", "*prices.xlsx", "price list"), Upload(OpenedUrl()));
        }

        [Fact]
        public void CreateContractOpensTheCardCreationScreenForAContract()
        {
            StartServer();
            var app = new Word.Application { Visible = true };
            AddinModule m = Start(app);
            app.Documents.Open(NewFile("lease.docx", "lease terms"), false, true, null);

            Answering(() => Ribbon(m, "Create contract").PerformClick());

            Assert.Empty(messages);
            Assert.Equal(Tuple.Create("entityName:df$Contract", "*lease.docx", "lease terms"), Upload(OpenedUrl()));
        }

        [Fact]
        public void CreateTaskWithoutThePermissionIsRefused()
        {
            // The server data is edited before start so the user's tm$Task rights are only
            // "update", which takes away create.
            StartServer(data => data.Replace("\"tm$Task\": \"create,update\"", "\"tm$Task\": \"update\""));
            var app = new Word.Application { Visible = true };
            AddinModule m = Start(app);
            app.Documents.Open(NewFile("report.docx", "quarterly figures"), false, true, null);

            Answering(() => Bar(m, "Create task").PerformClick());

            Assert.Equal(new[] { "You may not create tasks." }, messages);
            // No wscc request in the log and no opened file show that the refusal came before any
            // task creation request or browser launch.
            Assert.DoesNotContain("wscc", log.ToString());
            Assert.False(File.Exists(opened));
        }

        [Fact]
        public void FileOverTheServersLimitIsNotSent()
        {
            // Lowering maxFileSize from 10 to 0 makes even this short file exceed the server's
            // limit.
            StartServer(data => data.Replace("\"maxFileSize\": 10", "\"maxFileSize\": 0"));
            var app = new Word.Application { Visible = true };
            AddinModule m = Start(app);
            app.Documents.Open(NewFile("report.docx", "quarterly figures"), false, true, null);

            Answering(() => Ribbon(m, "Create document").PerformClick());

            Assert.Equal(new[] { "The document is larger than the server accepts." }, messages);
            // The refusal must come before any request containing "wseuc" is made.
            Assert.DoesNotContain("wseuc", log.ToString());
            Assert.False(File.Exists(opened));
        }
    }
}
