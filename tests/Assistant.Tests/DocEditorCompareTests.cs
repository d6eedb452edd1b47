/*
 * Tests the add-in's compare, barcode and close handling in Word against the test server, clicking
 * ribbon buttons while a WinForms timer answers the modal dialogs those clicks open. The server
 * writes each request line to HeldLog, which keeps the lines for assertions. HeldLog can also hold
 * a download request by blocking on its Open event until the test releases it. A compare shows the
 * versions dialog, downloads the chosen version into a folder named by its file id beside the
 * document, and opens a comparison. The tests check the listed versions, the downloaded bytes, the
 * documents left open and any message boxes shown. The closing tests check that a linked
 * document's downloaded versions are removed, and that a hidden host process exits once its last
 * document closes.
 */
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using DocEditorAddin;
using DocEditorAddin.forms;
using Word = Microsoft.Office.Interop.Word;

namespace Assistant.Tests
{
    /// <summary>
    /// Word with the add-in against the server stand-in: compare with an earlier version, the barcode,
    /// closing (downloaded versions removed, a hidden host ends), each through the add-in's buttons,
    /// and their refusals. The add-in's dialogs and message boxes are answered while their loops run.
    /// </summary>
    [Collection("registry")]
    public class DocEditorCompareTests : TestEnvironment
    {
        const string Attach3 = "76000000-0000-4000-8000-000000000003";         // card Doc1, version 3 of three
        const string Attach1 = "76000000-0000-4000-8000-000000000001";         // its version 1
        const string ContractAttach = "76000000-0000-4000-8000-000000000004";  // one version only
        const string File2 = "77000000-0000-4000-8000-000000000002";           // the file of version 2

        /// <summary>
        /// The same instance is given to the server in NewServer, so the test reads the lines the
        /// server threads write.
        /// </summary>
        readonly HeldLog log = new HeldLog();

        /// <summary>
        /// Every test here runs against a server started in the constructor.
        /// </summary>
        public DocEditorCompareTests() : base("assistant-compare-tests-", Setup.Core | Setup.Culture)
        {
            StartServer();
        }

        protected override Server NewServer(string path) => new Server(path) { Salt = "SALT_PLACEHOLDER", Log = log };

        /// <summary>
        /// Sets Open before the base cleanup runs, so no server thread is left blocked inside
        /// WriteLine.
        /// </summary>
        public override void Dispose()
        {
            log.Open.Set();
            base.Dispose();
        }

        /// <summary>The server's request log; a request for a file waits in it while Open is reset.</summary>
        class HeldLog : TextWriter
        {
            /// <summary>
            /// Starts set, so requests pass straight through unless a test resets it.
            /// </summary>
            public readonly ManualResetEventSlim Open = new ManualResetEventSlim(true);
            public readonly List<string> Lines = new List<string>();
            /// <summary>
            /// Written on the server's thread and read by the dialog callback on the UI thread.
            /// </summary>
            public volatile bool Downloading;
            public override Encoding Encoding => Encoding.UTF8;

            /// <summary>
            /// Every line is recorded. Only download requests then wait on Open, and Downloading is
            /// set before that wait, so a test can see that the request has arrived while it is
            /// held.
            /// </summary>
            public override void WriteLine(string format, params object[] arg)
            {
                string line = string.Format(format, arg);
                // Locked because server threads add lines while test code reads them through Saw.
                lock (Lines) Lines.Add(line);
                if (!line.Contains("/dispatch/download")) return;
                Downloading = true;
                Open.Wait();
            }

            public bool Saw(string text) { lock (Lines) return Lines.Any(l => l.Contains(text)); }
        }

        /// <summary>
        /// The file holds plain text under an Office extension, and the add-in goes by its name and
        /// folder.
        /// </summary>
        string NewFile(string name)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, "Vacation order, edited here.");
            return path;
        }

        /// <summary>
        /// Expected message texts are read from the add-in's own resources, so assertions compare
        /// against what the add-in would show.
        /// </summary>
        static string Text(string key) => new ComponentResourceManager(typeof(AddinModule)).GetString(key);

        /// <summary>
        /// Clicks the button. While the dialogs it opens run their loops, answer gets each VersionsForm and
        /// WaitingForm until it returns true; message boxes are read into messages and closed.
        /// </summary>
        void Click(ADXRibbonButton button, Func<Form, bool> answer)
        {
            // Forms already dealt with. A form is added only once answer returns true, so a form
            // that answered false is offered again on the next tick.
            var done = new HashSet<Form>();
            // A WinForms timer ticks on the UI thread, and the modal loops started by the click
            // keep processing its ticks, so the handler runs before PerformClick returns.
            using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => !done.Contains(f)).ToArray())
                    {
                        if (f.GetType().Name == "MessageBoxForm")
                        {
                            // The message box text is kept in a non-public field, read by
                            // reflection before the box is closed.
                            messages.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f));
                            f.Close();
                            done.Add(f);
                        }
                        else if ((f is VersionsForm || f is WaitingForm) && answer(f)) done.Add(f);
                    }
                };
                timer.Start();
                // Returns once the click handler has finished; disposing the timer then stops
                // further ticks.
                button.PerformClick();
            }
        }

        /// <summary>Picks the version in the list and clicks OK; any other dialog is let run.</summary>
        static Func<Form, bool> Choose(string version) => f =>
        {
            // Any other form, such as the waiting dialog, is marked handled and left to close by
            // itself.
            if (!(f is VersionsForm)) return true;
            // Single throws unless exactly one row has that text, so Choose("2") fails loudly if
            // version 2 is not listed.
            f.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Single(i => i.Text == version).Selected = true;
            ((Button)f.AcceptButton).PerformClick();
            return true;
        };

        /// <summary>Opens a linked document, has version 2 downloaded and compared with it.</summary>
        Word.Document OpenAndCompare(Word.Application app, AddinModule m, List<string[]> listed = null)
        {
            Word.Document doc = app.Documents.Open(NewFile(Attach3 + ".docx"), false, true, null);
            Until(() => Ribbon(m, "Compare").Enabled);
            Click(Ribbon(m, "Compare"), f =>
            {
                // Rows are recorded with trimmed text before the version is chosen, so the caller
                // gets the list exactly as the dialog showed it.
                if (f is VersionsForm && listed != null)
                    listed.AddRange(f.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>()
                        .Select(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(x => x.Text.Trim()).ToArray()));
                return Choose("2")(f);
            });
            return doc;
        }

        [Fact]
        public void CompareDownloadsTheChosenVersionBesideTheDocumentAndShowsTheComparison()
        {
            var app = new Word.Application { Visible = true };
            AddinModule m = Start(app);
            var listed = new List<string[]>();
            Word.Document doc = OpenAndCompare(app, m, listed);

            // Only versions 2 and 1 are offered, newest first; version 3 is the document that is
            // already open.
            Assert.Equal(new[] { "2|02.02.2025 14:20|Administrator", "1|01.02.2025 10:05|Administrator" }, listed.Select(r => string.Join("|", r)));
            string data = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"));
            // The expected bytes are the UTF-8 form of the text field in that file's entry in
            // data.json. The downloaded Version_2.docx, in a folder named by the file id, must
            // match them.
            string text = Regex.Match(data, "\"id\": \"" + File2 + "\", \"name\": \"[^\"]*\", \"text\": \"([^\"]*)\"").Groups[1].Value;
            Assert.Equal(Encoding.UTF8.GetBytes(text), File.ReadAllBytes(Path.Combine(dir, File2, "Version_2.docx")));
            // The download request must carry the version's file id as its f parameter.
            Assert.True(log.Saw("/dispatch/download?") && log.Saw("&f=" + File2));
            // The version was opened hidden for the comparison and closed again: the comparison is shown.
            Assert.Equal(new[] { Attach3 + ".docx", "Compare Result 1" }, app.Documents.Cast<Word.Document>().Select(d => d.Name));
            Assert.Equal("changed: (file)", app.ActiveDocument.Content);
            Assert.Empty(messages);
        }

        /// <summary>A server on a free port that answers one request with the start of a chunked body, then hangs up.</summary>
        static string BrokenOff()
        {
            // Port 0 lets the system pick a free port, read back from LocalEndpoint to build the
            // returned URL.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            listener.BeginAcceptTcpClient(r =>
            {
                using (TcpClient client = listener.EndAcceptTcpClient(r))
                {
                    client.GetStream().Read(new byte[4096], 0, 4096);
                    // The chunk header announces 0x100 = 256 bytes, but only the 7 bytes of
                    // "partial" follow before the connection closes, so the body ends short.
                    byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\n\r\n100\r\npartial");
                    client.GetStream().Write(answer, 0, answer.Length);
                }
                // The listener serves a single request, so each use needs a new BrokenOff, as the
                // test below does.
                listener.Stop();
            }, null);
            return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/app";
        }

        [Fact]
        public void ADownloadBrokenOffMidwayIsNeitherKeptNorCompared()
        {
            var app = new Word.Application { Visible = true };
            AddinModule m = Start(app);
            var core = (DocEditorCore)DocEditorCore.GetInstance(null);
            core.Config.WebServiceConfig.Url = BrokenOff();
            // A direct download from the broken server must yield no version file.
            Assert.Null(core.GetVersionFile(File2));

            app.Documents.Open(NewFile(Attach3 + ".docx"), false, true, null);
            Until(() => Ribbon(m, "Compare").Enabled);
            // The first listener is used up, so a fresh one serves the compare.
            core.Config.WebServiceConfig.Url = BrokenOff();
            Click(Ribbon(m, "Compare"), Choose("2"));

            // Only the original document stays open, no partial file is kept, and no message box
            // is shown.
            Assert.Equal(1, app.Documents.Count);
            Assert.False(File.Exists(Path.Combine(dir, File2, "Version_2.docx")));
            Assert.Empty(messages);
        }

        [Fact]
        public void AnAttachmentWithNoOtherVersionIsNotCompared()
        {
            var app = new Word.Application { Visible = true };
            AddinModule m = Start(app);
            app.Documents.Open(NewFile(ContractAttach + ".docx"), false, true, null);
            Until(() => Ribbon(m, "Save as version").Enabled);
            // With only one version, the add-in must show error_NotVersion and never request a
            // download.
            Click(Ribbon(m, "Compare"), f => true);
            Assert.Equal(new[] { Text("error_NotVersion") }, messages);
            Assert.Equal(1, app.Documents.Count);
            Assert.False(log.Saw("/dispatch/download"));
        }

        [Fact]
        public void CancelInEitherDialogStopsWithoutComparing()
        {
            var app = new Word.Application { Visible = true };
            AddinModule m = Start(app);
            app.Documents.Open(NewFile(Attach3 + ".docx"), false, true, null);
            Until(() => Ribbon(m, "Compare").Enabled);

            // First case: the versions dialog is cancelled before any download is asked for.
            Click(Ribbon(m, "Compare"), f => { ((Button)f.CancelButton).PerformClick(); return true; });
            Assert.False(log.Saw("/dispatch/download"));

            // The download is held at the server until the waiting dialog has been cancelled.
            log.Open.Reset();
            Click(Ribbon(m, "Compare"), f =>
            {
                if (f is VersionsForm) return Choose("2")(f);
                // The waiting dialog is cancelled only after the held request has reached the log;
                // returning false keeps the dialog for the next tick.
                if (!log.Downloading) return false;
                ((Button)f.CancelButton).PerformClick();
                return true;
            });
            Assert.Equal(1, app.Documents.Count);
            Assert.Empty(messages);
            // Releasing the held request lets the server finish. The file still appears, so
            // cancelling stopped only the comparison.
            log.Open.Set();
            Until(() => File.Exists(Path.Combine(dir, File2, "Version_2.docx")));
            Thread.Sleep(300);
        }

        [Fact]
        public void BarcodeIsPlacedOnPageOneTopRight()
        {
            var app = new Word.Application { Visible = true };
            AddinModule m = Start(app);
            Word.Document doc = app.Documents.Open(NewFile(Attach1 + ".docx"), false, true, null);
            Until(() => Ribbon(m, "Barcode").Enabled);
            // The barcode must be a floating shape of 77 by 77 points, placed 50 points in from
            // the right page edge and 5 from the top. On a 612-point page, Left is 612 - 77 - 50 =
            // 485.
            Click(Ribbon(m, "Barcode"), f => true);

            Assert.Empty(messages);
            Assert.Equal(0, doc.InlineShapes.Count);
            Word.Shape shape = Assert.Single(doc.Shapes);
            Assert.Equal(new[] { 77f, 77f, doc.PageSetup.PageWidth - 77 - 50, 5f }, new[] { shape.Width, shape.Height, shape.Left, shape.Top });
            Assert.Equal(Word.WdRelativeHorizontalPosition.wdRelativeHorizontalPositionPage, shape.RelativeHorizontalPosition);
            Assert.Equal(Word.WdWrapType.wdWrapTopBottom, shape.WrapFormat.Type);
            // The server's QR code for the card.
            Bitmap expected = ((DocEditorCore)DocEditorCore.GetInstance(null)).GetBarcode(Attach1, null), pasted = (Bitmap)shape.Picture;
            Assert.Equal(expected.Size, pasted.Size);
            // Pixel-by-pixel equality: index i maps to column i % Width and row i / Width.
            Assert.True(Enumerable.Range(0, expected.Width * expected.Height)
                .All(i => expected.GetPixel(i % expected.Width, i / expected.Width) == pasted.GetPixel(i % expected.Width, i / expected.Width)));
        }

        [Fact]
        public void NoBarcodeFromTheServerIsReported()
        {
            var app = new Word.Application { Visible = true };
            AddinModule m = Start(app);
            // A new random card id has no barcode on the server, so error_BarcodeMissed is
            // expected.
            Word.Document doc = app.Documents.Open(NewFile("card.docx"), false, true,
                new Dictionary<string, string> { { "prisalio_card_id", Guid.NewGuid().ToString() } });
            Click(Ribbon(m, "Barcode"), f => true);
            Assert.Equal(new[] { Text("error_BarcodeMissed") }, messages);
            Assert.Empty(doc.Shapes);
        }

        [Fact]
        public void AReadOnlyDocumentGetsNoBarcode()
        {
            var app = new Word.Application { Visible = true };
            AddinModule m = Start(app);
            // The second argument opens the document read-only. The barcode is still requested
            // from the server, but it must not be inserted.
            Word.Document doc = app.Documents.Open(NewFile(Attach1 + ".docx"), true, true, null);
            Click(Ribbon(m, "Barcode"), f => true);
            Assert.Equal(new[] { Text("error_ReadOnlyCantAddBarcode") }, messages);
            Assert.True(log.Saw("GetBarcode"));
            Assert.Empty(doc.Shapes);
        }

        [Fact]
        public void ClosingTheLinkedDocumentRemovesTheDownloadedVersions()
        {
            var app = new Word.Application { Visible = true };
            AddinModule m = Start(app);
            Word.Document doc = OpenAndCompare(app, m);
            // The version folder exists after the compare. Closing the linked document must delete
            // it and keep the document's own file.
            Assert.True(Directory.Exists(Path.Combine(dir, File2)));
            doc.Activate();
            object missing = Type.Missing;
            doc.Close(ref missing, ref missing, ref missing);
            Assert.False(Directory.Exists(Path.Combine(dir, File2)));
            Assert.True(File.Exists(Path.Combine(dir, Attach3 + ".docx")));
        }

        [Fact]
        public void ClosingADocumentThatIsNotLinkedKeepsTheVersions()
        {
            var app = new Word.Application { Visible = true };
            AddinModule m = Start(app);
            OpenAndCompare(app, m);
            object missing = Type.Missing;
            // The comparison result is not linked, so closing it leaves the downloaded version in
            // place.
            app.ActiveDocument.Close(ref missing, ref missing, ref missing);   // the comparison
            Assert.True(File.Exists(Path.Combine(dir, File2, "Version_2.docx")));
        }

        [Fact]
        public void AHiddenHostEndsWhenItsLastDocumentCloses()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            // Starts OfficeHost under mono as a hidden Word, with the add-in and two documents:
            // the linked one and plain.docx.
            var start = new ProcessStartInfo("mono", string.Format("\"{0}\" --hidden word \"{1}\" \"{2}\" \"{3}\"", Path.Combine(bin, "OfficeHost.exe"),
                Path.Combine(bin, "DocEditorAddin.dll"), NewFile(Attach3 + ".docx"), NewFile("plain.docx")))
            { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process host = Process.Start(start))
            {
                try
                {
                    // Output and error are drained asynchronously with empty handlers, so the host
                    // cannot stall on a full pipe.
                    host.OutputDataReceived += (s, e) => { };
                    host.ErrorDataReceived += (s, e) => { };
                    host.BeginOutputReadLine();
                    host.BeginErrorReadLine();
                    Until(() => log.Saw("ValidationAttachAction"));   // the host is up with its documents
                    host.StandardInput.WriteLine("close");   // plain.docx: one document is left
                    // With one document still open, the host must keep running for 5 seconds.
                    Assert.False(host.WaitForExit(5000));
                    host.StandardInput.WriteLine("close");   // the linked document, the last one
                    Assert.True(host.WaitForExit(20000));
                    // 137 is 128 + 9, the status of a process ended by signal 9.
                    Assert.Equal(137, host.ExitCode);   // killed (by the add-in), not a crash
                }
                finally
                {
                    // If an assertion failed first, the host is killed so that no process outlives
                    // the test.
                    if (!host.HasExited) host.Kill();
                }
            }
        }
    }
}
