/*
 * Runs the document editor add-in inside Word and Excel against a test server on a loopback port.
 * The tests check which ribbon and command bar buttons appear at startup and how they become
 * enabled as documents are opened and activated. A document is linked either by an attachment GUID
 * at the start of its file name or by a custom property. The server's answer for that id, or a
 * cached answer, sets the version, attachment, compare and barcode buttons. Button states change
 * only after startup or a server reply, so tests poll with Until before asserting. The file also
 * checks how file ids are parsed, and that the web client button launches the configured address.
 */
using DocEditorAddin;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;

namespace Assistant.Tests
{
    /// <summary>
    /// The Word/Excel add-in as the host stand-in drives it (module, host application, startup, File actions),
    /// against the server stand-in on a free loopback port: startup, linked files, the web client, and the
    /// rules they rest on.
    /// </summary>
    [Collection("registry")]
    public class DocEditorAddinTests : TestEnvironment
    {
        const string Attach1 = "76000000-0000-4000-8000-000000000001";         // card Doc1: three versions, barcode
        const string ContractAttach = "76000000-0000-4000-8000-000000000004";  // card Contract1: one version
        const string Contract1 = "73000000-0000-4000-8000-000000000001";

        public DocEditorAddinTests() : base("assistant-addin-tests-", Setup.Browser | Setup.Core | Setup.Culture) { }

        protected override Server NewServer(string path) => new Server(path) { Salt = "SALT_PLACEHOLDER" };

        /// <summary>
        /// Each status is checked on both the ribbon and the command bar, except Compare, which is
        /// checked only on the ribbon.
        /// </summary>
        static void AssertStatusButtons(ADXAddinModule m, bool version, bool attachment, bool compare, bool barcode)
        {
            Assert.Equal(version, Ribbon(m, "Save as version").Enabled);
            Assert.Equal(version, Bar(m, "Save as version").Enabled);
            Assert.Equal(attachment, Ribbon(m, "Save as new attachment").Enabled);
            Assert.Equal(attachment, Bar(m, "Save as new attachment").Enabled);
            Assert.Equal(compare, Ribbon(m, "Compare").Enabled);
            Assert.Equal(barcode, Ribbon(m, "Barcode").Enabled);
            Assert.Equal(barcode, Bar(m, "Barcode").Enabled);
        }

        [Fact]
        public void StartupShowsTheAllowedCreateButtonsAndCompareAndBarcodeOnlyInWord()
        {
            // The server data is edited before the server starts, so the contract form type is
            // served with allowCreate false and only its create button should be hidden.
            StartServer(data => data.Replace("\"name\": \"df$Contract\", \"allowCreate\": true", "\"name\": \"df$Contract\", \"allowCreate\": false"));
            AddinModule word = Start(new Word.Application { Visible = true });
            // Polls, since the hidden state appears only once startup has taken effect.
            Until(() => !Ribbon(word, "Create contract").Visible);
            Assert.False(Bar(word, "Create contract").Visible);
            Assert.True(Ribbon(word, "Create task").Visible && Bar(word, "Create task").Visible);
            Assert.True(Ribbon(word, "Create document").Visible && Bar(word, "Create document").Visible);
            // Create task is shown but disabled here; the next test finds it enabled once a linked
            // document is active.
            Assert.False(Ribbon(word, "Create task").Enabled);
            Assert.True(Ribbon(word, "Compare").Visible && Ribbon(word, "Barcode").Visible && Bar(word, "Barcode").Visible);

            // The same add-in in Excel hides the same create button, but Compare and Barcode are
            // not shown at all.
            AddinModule excel = Start(new Excel.Application { Visible = true });
            Until(() => !Ribbon(excel, "Create contract").Visible);
            Assert.True(Ribbon(excel, "Create document").Visible && Bar(excel, "Create task").Visible);
            Assert.False(Ribbon(excel, "Compare").Visible || Ribbon(excel, "Barcode").Visible || Bar(excel, "Barcode").Visible);
        }

        [Fact]
        public void WordButtonsFollowTheServerStatusesOfTheActiveDocument()
        {
            StartServer();
            var app = new Word.Application { Visible = true };
            AddinModule m = Start(app);

            // The file name begins with an attachment GUID that the server knows, so all four
            // statuses turn on once its answer is in.
            Word.Document attached = app.Documents.Open(NewFile(Attach1 + ".docx"), false, true, null);
            Until(() => Ribbon(m, "Save as version").Enabled);
            AssertStatusButtons(m, version: true, attachment: true, compare: true, barcode: true);
            Assert.True(Ribbon(m, "Create task").Enabled);

            // This document is linked only by a card id property: a new attachment and a barcode
            // are allowed, but a version and a comparison are not.
            app.Documents.Open(NewFile("card.docx"), false, true, Props("prisalio_card_id", Contract1));
            Until(() => Ribbon(m, "Save as new attachment").Enabled);
            AssertStatusButtons(m, version: false, attachment: true, compare: false, barcode: true);

            // Asserted without waiting: a document with no id turns every status button off at
            // once.
            app.Documents.Open(NewFile("plain.docx"), false, true, null);
            AssertStatusButtons(m, version: false, attachment: false, compare: false, barcode: false);

            // Going back to the first document must restore its statuses.
            attached.Activate();
            Until(() => Ribbon(m, "Save as version").Enabled);
            AssertStatusButtons(m, version: true, attachment: true, compare: true, barcode: true);
        }

        [Fact]
        public void ExcelButtonsFollowTheServerStatusesOnActivate()
        {
            StartServer();
            var app = new Excel.Application { Visible = true };
            AddinModule m = Start(app);

            // In Excel only the version and attachment buttons are checked; the workbook is linked
            // by its name, as in Word.
            Excel.Workbook attached = app.Workbooks.Open(NewFile(ContractAttach + ".xlsx"), false, null);
            Until(() => Ribbon(m, "Save as version").Enabled);
            Assert.True(Ribbon(m, "Save as new attachment").Enabled && Bar(m, "Save as version").Enabled);

            app.Workbooks.Open(NewFile("plain.xlsx"), false, null);
            // An unlinked workbook turns both buttons off without a wait.
            Assert.False(Ribbon(m, "Save as version").Enabled || Ribbon(m, "Save as new attachment").Enabled);

            attached.Activate();
            Until(() => Ribbon(m, "Save as version").Enabled && Bar(m, "Save as new attachment").Enabled);
        }

        [Fact]
        public void PrisalioButtonOpensTheWebClient()
        {
            // No server is started for this test. The click must write the launched address to
            // opened, and that address must begin with the configured Url.
            AddinModule m = Start(new Word.Application { Visible = true });
            Ribbon(m, "PRISALIO").PerformClick();
            Until(() => File.Exists(opened) && File.ReadAllText(opened).Length > 0);
            Assert.StartsWith(Url, File.ReadAllText(opened).Trim());
        }

        [Fact]
        public void FileIdIsTheGuidThatStartsTheName()
        {
            // The GUID must start the name once leading spaces are trimmed, and a suffix such as "
            // (2)" is allowed. A GUID anywhere else, or none at all, gives an empty id.
            Assert.Equal(Attach1, DocEditorCore.GetFileId(Attach1 + ".docx"));
            Assert.Equal(Attach1, DocEditorCore.GetFileId(" " + Attach1 + " (2).docx"));
            Assert.Equal("", DocEditorCore.GetFileId("report.docx"));
            Assert.Equal("", DocEditorCore.GetFileId("copy of " + Attach1 + ".docx"));
        }

        [Fact]
        public void AttachIdFromTheFileNameComesBeforeTheCustomProperty()
        {
            var app = new Word.Application();
            // Both documents carry the contract attachment id as a property; only the one without
            // a GUID in its name falls back to it.
            Word.Document named = app.Documents.Open(NewFile(Attach1 + ".docx"), false, true, Props("prisalio_attach_id", ContractAttach));
            Word.Document plain = app.Documents.Open(NewFile("plain.docx"), false, true, Props("prisalio_attach_id", ContractAttach));
            Assert.Equal(Attach1, DocEditorCore.GetAttachId(named));
            Assert.Equal(ContractAttach, DocEditorCore.GetAttachId(plain));
        }

        [Fact]
        public void StatusesMissingFromTheServerAnswerTurnTheirButtonsOff()
        {
            var app = new Word.Application { Visible = true };
            AddinModule m = Start(app);
            Word.Document doc = app.Documents.Open(NewFile("card.docx"), false, true, Props("prisalio_card_id", Contract1));
            // A card id no reload has touched, whose cached answer holds only the version status.
            string card = Guid.NewGuid().ToString();
            // A fresh card id replaces the one used to open the document.
            DocEditorCore.SetCustomProperty(doc, "prisalio_card_id", card);
            // Seeds the statuses cache with only ADD_ATTACH_VERSION set to true. On activation,
            // every status missing from that answer must count as off.
            Core.GetInstance(null).FileFromPrisalioStatuses[card] = Core.ADD_ATTACH_VERSION + "=true";
            doc.Activate();
            AssertStatusButtons(m, version: true, attachment: false, compare: false, barcode: false);
        }
    }
}
