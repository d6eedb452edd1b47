using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AddinExpress.MSO;
using DocEditorAddin;
using Microsoft.Win32;
using PrisalioServer;
using ReminderCore;
using Xunit;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;

namespace Assistant.Tests
{
    /// <summary>
    /// W4-W6: the Word/Excel add-in's create buttons as the host drives them, against the server stand-in on a free
    /// loopback port: what the server stored, which URL was opened, and the messages that refuse a create.
    /// </summary>
    [Collection("registry")]
    public class DocEditorCreateTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "assistant-create-tests-" + Guid.NewGuid().ToString("N"));
        readonly string opened;
        readonly int port;
        readonly StringWriter log = new StringWriter();
        readonly List<string> messages = new List<string>();
        Server server;

        public DocEditorCreateTests()
        {
            Directory.CreateDirectory(dir);
            opened = Path.Combine(dir, "opened.txt");
            string browser = Path.Combine(dir, "browser.exe");
            File.WriteAllText(browser, "#!/bin/sh\necho \"$1\" >> \"" + opened + "\"\n");
            Process.Start("chmod", "+x " + browser).WaitForExit();
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Singletons.Reset();
            Core.USERS_CONF_PATH = Path.Combine(dir, "userConfList.xml");
            Core.REMINDER_CONF_PATH = Path.Combine(dir, "assistantConf.xml");
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Welvobex\\Config\\"))
            {
                key.SetValue("APP_URL", Url);
                key.SetValue("APP_LOGIN", "admin");
                key.SetValue("APP_PASSWORD", Core.Encrypt("admin"));
                key.SetValue("DOMAIN", "");
                key.SetValue("BROWSER", browser);
            }
        }

        public void Dispose()
        {
            server?.Stop();
            Singletons.Reset();
            Registry.CurrentUser.DeleteSubKeyTree("Software\\Welvobex\\Config", false);
            Directory.Delete(dir, true);
        }

        string Url => "http://127.0.0.1:" + port + "/app";

        /// <summary>The server with the sample data, changed by edit (e.g. a permission taken away).</summary>
        void StartServer(Func<string, string> edit = null)
        {
            string data = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"));
            string path = Path.Combine(dir, "data.json");
            File.WriteAllText(path, edit == null ? data : edit(data));
            server = new Server(path) { Salt = "SALT_PLACEHOLDER", Log = TextWriter.Synchronized(log) };
            server.Start(port);
        }

        /// <summary>What OfficeHost does: create the module, hand it the host application, raise startup.</summary>
        static AddinModule Start(object app)
        {
            var module = new AddinModule();
            module.HostApplication = app;
            module.RaiseAddinStartupComplete();
            return module;
        }

        static ADXRibbonButton Ribbon(ADXAddinModule m, string caption) =>
            m.GetContainer().Components.OfType<ADXRibbonButton>().Single(b => b.Caption == caption);

        static ADXCommandBarButton Bar(ADXAddinModule m, string caption) =>
            m.GetContainer().Components.OfType<ADXCommandBarButton>().Single(b => b.Caption == caption);

        /// <summary>Runs click as a person would: each message box it shows is noted and closed with OK.</summary>
        void Click(Action click)
        {
            FieldInfo text = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic)
                .GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType() == text.DeclaringType && f.Visible).ToList())
                    {
                        messages.Add((string)text.GetValue(box));
                        box.Close();
                    }
                };
                timer.Start();
                click();
            }
        }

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

        string NewFile(string name, string text)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>The server's file by id, with the name it keeps for it.</summary>
        string Download(string session, string fileId, out string name)
        {
            using (var client = new WebClient())
            {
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
            doc.Saved = false;

            Click(() => Ribbon(m, "Create task").PerformClick());

            Assert.Empty(messages);
            Assert.True(doc.Saved);
            string url = OpenedUrl();
            Assert.StartsWith(Url + "/open?screen=tm$Task.edit&item=tm$Task-", url);
            string task = url.Split(new[] { "item=tm$Task-" }, StringSplitOptions.None)[1].Substring(0, 36);
            Core core = Core.GetInstance(null);
            core.Connect();
            try
            {
                Assert.Equal(",New,", core.LoadEntity("tm$Task", task, new List<string> { "state" }).Fields["state"]);
                Entity attachment = Assert.Single(core.LoadListEntity("wf$CardAttachment", new Hashtable { { "card.id", new UUID(task) } }, new List<string> { "name", "file" }));
                Assert.Equal("*report.docx", attachment.Fields["name"]);
                Assert.Equal("quarterly figures", Download(core.SessionId, attachment.Fields["file"].ToString(), out _));
            }
            finally
            {
                core.Disconnect();
            }
            Assert.Contains("-portal/wscc?s=", log.ToString());
            Assert.Contains("&m=tm$Task -> 200", log.ToString());
        }

        /// <summary>The upload behind a createCardFromEmail URL: its entity name and its one file's name and text.</summary>
        Tuple<string, string, string> Upload(string url)
        {
            Assert.StartsWith(Url + "/open?screen=createCardFromEmail&params=upload:", url);
            string[] param = url.Split(new[] { "params=" }, StringSplitOptions.None)[1].Split('&')[0].Split(',');
            Assert.Equal("actionId:create", param[2]);
            Core core = Core.GetInstance(null);
            core.Connect();
            try
            {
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

            Click(() => Bar(m, "Create document").PerformClick());

            Assert.Empty(messages);
            Assert.Equal(Tuple.Create("entityName:df$SimpleDoc", "*prices.xlsx", "price list"), Upload(OpenedUrl()));
        }

        [Fact]
        public void CreateContractOpensTheCardCreationScreenForAContract()
        {
            StartServer();
            var app = new Word.Application { Visible = true };
            AddinModule m = Start(app);
            app.Documents.Open(NewFile("lease.docx", "lease terms"), false, true, null);

            Click(() => Ribbon(m, "Create contract").PerformClick());

            Assert.Empty(messages);
            Assert.Equal(Tuple.Create("entityName:df$Contract", "*lease.docx", "lease terms"), Upload(OpenedUrl()));
        }

        [Fact]
        public void CreateTaskWithoutThePermissionIsRefused()
        {
            StartServer(data => data.Replace("\"tm$Task\": \"create,update\"", "\"tm$Task\": \"update\""));
            var app = new Word.Application { Visible = true };
            AddinModule m = Start(app);
            app.Documents.Open(NewFile("report.docx", "quarterly figures"), false, true, null);

            Click(() => Bar(m, "Create task").PerformClick());

            Assert.Equal(new[] { "You may not create tasks." }, messages);
            Assert.DoesNotContain("wscc", log.ToString());
            Assert.False(File.Exists(opened));
        }

        [Fact]
        public void FileOverTheServersLimitIsNotSent()
        {
            StartServer(data => data.Replace("\"maxFileSize\": 10", "\"maxFileSize\": 0"));
            var app = new Word.Application { Visible = true };
            AddinModule m = Start(app);
            app.Documents.Open(NewFile("report.docx", "quarterly figures"), false, true, null);

            Click(() => Ribbon(m, "Create document").PerformClick());

            Assert.Equal(new[] { "The document is larger than the server accepts." }, messages);
            Assert.DoesNotContain("wseuc", log.ToString());
            Assert.False(File.Exists(opened));
        }
    }
}
