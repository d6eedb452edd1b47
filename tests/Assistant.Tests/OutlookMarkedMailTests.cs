/*
 * Checks how the add-in treats mails opened in an inspector. A saved mail whose HTML holds the
 * hidden marker input is swapped for a new unsent copy with the same recipients, subject, bodies
 * and attachments; under version 9, an unsent mail whose only attachment is a marked .eml is
 * swapped for a copy read from that .eml. Start hooks each new inspector to the module's
 * NewInspector handler, the add-in then works through window messages, and Settle runs the UI loop
 * until its own message 0 comes back. Shown and Attachments read the item left on screen.
 */
using CyraVan;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Assistant.Tests
{
    /// <summary>
    /// A marked mail opened in Outlook is replaced by a clean unsent copy; in version 9 a single
    /// .eml attachment of an unsent mail is read through CDO. Driven as the host stand-in drives the
    /// add-in: the module gets the application, and every opened inspector raises NewInspector.
    /// </summary>
    [Collection("registry")]
    public class OutlookMarkedMailTests : TestEnvironment
    {
        /// <summary>
        /// The hidden input the add-in treats as the mark; tests check the originals keep it.
        /// </summary>
        const string Marker = "<input type=\"hidden\" id=\"prisalio\" name=\"prisalio\" value=\"THESIS\"/>";

        /// <summary>
        /// An alternative part with a base64 koi8-r plain body and a quoted-printable HTML body
        /// whose marker is split by a soft line break, then a text and a binary attachment;
        /// AssertCleanCopy states the decoded results the copy must have.
        /// </summary>
        static readonly string Eml = string.Join("\r\n",
            "From: Ivan Petrov <ivan@example.org>",
            "To: Anna <anna@example.org>, bob@example.org",
            "Subject: =?utf-8?B?0JTQvtCz0L7QstC+0YA=?=",
            "MIME-Version: 1.0",
            "Content-Type: multipart/mixed; boundary=\"b1\"",
            "",
            "--b1",
            "Content-Type: multipart/alternative; boundary=\"b2\"",
            "",
            "--b2",
            "Content-Type: text/plain; charset=koi8-r",
            "Content-Transfer-Encoding: base64",
            "",
            "9MXL09Q=",
            "--b2",
            "Content-Type: text/html; charset=utf-8",
            "Content-Transfer-Encoding: quoted-printable",
            "",
            "<p>=D0=A2=D0=B5=D0=BA=D1=81=D1=82</p><input type=3D\"hidden\" id=3D\"prisalio\" name=3D\"prisa=",
            "lio\" value=3D\"THESIS\"/>",
            "--b2--",
            "--b1",
            "Content-Type: text/plain; name=\"note.txt\"",
            "Content-Disposition: attachment; filename=\"note.txt\"",
            "",
            "hello",
            "--b1",
            "Content-Type: application/octet-stream; name=\"data.bin\"",
            "Content-Disposition: attachment; filename=\"data.bin\"",
            "Content-Transfer-Encoding: base64",
            "",
            "AAECAwT/",
            "--b1--",
            "");

        /// <summary>
        /// Message numbers the module sends; Settle adds its own 0 and removes it.
        /// </summary>
        readonly List<int> sent = new List<int>();

        public OutlookMarkedMailTests() : base("assistant-marked-mail-tests-", Setup.Reset) { }

        /// <summary>What OfficeHost does: the module gets the application; an opened inspector raises NewInspector.</summary>
        Outlook.Application Start(string version)
        {
            var app = new Outlook.Application(version);
            var module = new AddinModule();
            module.HostApplication = app;
            module.OnSendMessage += (sender, e) => sent.Add(e.Message);
            ADXOutlookAppEvents events = module.GetContainer().Components.OfType<ADXOutlookAppEvents>().Single();
            // Each opened inspector raises the add-in's NewInspector with the folder name Inbox.
            app.Inspectors.NewInspector += inspector => events.RaiseNewInspector(inspector, "Inbox");
            return app;
        }

        /// <summary>Runs the UI thread's messages until the add-in has handled the ones queued so far.</summary>
        void Settle()
        {
            // Message 0 goes in behind what the add-in has already posted; when it comes back
            // through OnSendMessage, those earlier ones have run.
            AddinModule.CurrentInstance.SendMessage(0, IntPtr.Zero, IntPtr.Zero);
            var watch = Stopwatch.StartNew();
            // DoEvents runs the queued messages on this thread; the loop fails after 20 seconds.
            while (!sent.Contains(0))
            {
                Assert.True(watch.ElapsedMilliseconds < 20000, "timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // One 0 is removed so the next Settle waits for its own.
            sent.Remove(0);
        }

        static Outlook.MailItem Shown(Outlook.Application app)
        {
            // Exactly one inspector: the original's was replaced, not joined by a second one.
            Assert.Equal(1, app.Inspectors.Count);
            return (Outlook.MailItem)app.Inspectors.Item(1).CurrentItem;
        }

        Dictionary<string, string> Attachments(Outlook.MailItem mail)
        {
            var files = new Dictionary<string, string>();
            for (int i = 1; i <= mail.Attachments.Count; i++)
            {
                Outlook.Attachment attachment = mail.Attachments.Item(i);
                // Only by-value attachments are expected; each is saved to its own file and
                // recorded as BitConverter's hyphen-separated hex.
                Assert.Equal(Outlook.OlAttachmentType.olByValue, attachment.Type);
                string path = Path.Combine(dir, "saved-" + i);
                attachment.SaveAsFile(path);
                files[attachment.FileName] = BitConverter.ToString(File.ReadAllBytes(path));
            }
            return files;
        }

        void AssertCleanCopy(Outlook.MailItem copy, string to)
        {
            // Saved is false because the copy is new and not yet stored.
            Assert.False(copy.Saved);
            // Display names are quoted and recipients separated by "; ".
            Assert.Equal(to, copy.To);
            Assert.Equal("Договор", copy.Subject);
            Assert.Equal("Текст", copy.Body.Trim());
            Assert.Equal("<p>Текст</p>", copy.HTMLBody.Trim());
            Assert.Equal(new Dictionary<string, string> { { "note.txt", "68-65-6C-6C-6F" }, { "data.bin", "00-01-02-03-04-FF" } }, Attachments(copy));
        }

        [Fact]
        public void SavedMarkedMailIsReplacedByACleanUnsentCopy()
        {
            Outlook.Application app = Start("16.0.0.0");
            Outlook.MailItem mail = Outlook.MailItem.Load(app, NewFile("marked.eml", Eml));
            mail.Display(false);
            Settle();

            Outlook.MailItem copy = Shown(app);
            Assert.NotSame(mail, copy);
            AssertCleanCopy(copy, "\"Anna\" <anna@example.org>; bob@example.org");
            // Only the copy is clean; the original still has the marker.
            Assert.Contains(Marker, mail.HTMLBody);
        }

        [Fact]
        public void Version9ReadsTheMarkedEmlAttachmentOfAnUnsentMail()
        {
            Outlook.Application app = Start("9.0.0.3821");
            var mail = (Outlook.MailItem)app.CreateItem(Outlook.OlItemType.olMailItem);
            // The .eml is attached with its To header taken out, so the add-in must choose a
            // recipient.
            mail.Attachments.Add(NewFile("marked.eml", Eml.Replace("To: Anna <anna@example.org>, bob@example.org\r\n", "")), Outlook.OlAttachmentType.olByValue, Type.Missing, Type.Missing);
            mail.Display(false);
            Settle();

            Outlook.MailItem copy = Shown(app);
            Assert.NotSame(mail, copy);
            // No To in the .eml: the sender becomes the recipient.
            AssertCleanCopy(copy, "\"Ivan Petrov\" <ivan@example.org>");
            // The copy is unread, has an empty conversation index, and the .eml is removed from
            // the carrier mail.
            Assert.True(copy.UnRead);
            Assert.Equal("", copy.ConversationIndex);
            Assert.Equal(0, mail.Attachments.Count);
        }

        [Fact]
        public void UnmarkedOrUnsavedMailsAreLeftAlone()
        {
            Outlook.Application app = Start("9.0.0.3821");
            // The same message with another value in the hidden input, so it carries no mark.
            string unmarked = NewFile("unmarked.eml", Eml.Replace("THESIS", "OTHER"));
            Outlook.MailItem plain = Outlook.MailItem.Load(app, unmarked);
            var draft = (Outlook.MailItem)app.CreateItem(Outlook.OlItemType.olMailItem);
            // Marked but never saved, so it must be left as it is.
            draft.HTMLBody = "<p>draft</p>" + Marker;
            var carrier = (Outlook.MailItem)app.CreateItem(Outlook.OlItemType.olMailItem);
            // Its attachment is the unmarked .eml, so nothing is read from it.
            carrier.Attachments.Add(unmarked, Outlook.OlAttachmentType.olByValue, Type.Missing, Type.Missing);

            foreach (Outlook.MailItem mail in new[] { plain, draft, carrier })
                mail.Display(false);
            Settle();

            // Still three inspectors in display order, each showing its own original item.
            Assert.Equal(3, app.Inspectors.Count);
            Assert.Equal(new object[] { plain, draft, carrier }, Enumerable.Range(1, 3).Select(i => app.Inspectors.Item(i).CurrentItem));
            Assert.Equal(1, carrier.Attachments.Count);
            Assert.Contains(Marker, draft.HTMLBody);
        }
    }
}
