// Stand-in for the Outlook object model (Microsoft.Office.Interop.Outlook): mail items, their
// recipients, attachments and sender. A mail is read from an .eml file with MimeKit; only the
// members the Outlook add-in calls, plus Load for the stand-in host.
using System.Collections.Generic;
using System.IO;
using MimeKit;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Items, recipients and attachments are plain in-memory lists, and SenderEmailType is always
    /// "SMTP", unlike Outlook, which reports "EX" for senders on an Exchange server.
    /// </summary>
    public enum OlAttachmentType { olByValue = 1 }

    public interface _MailItem
    {
        string To { get; set; }
        string Subject { get; set; }
        string Body { get; set; }
        string HTMLBody { get; set; }
        bool UnRead { get; set; }
        bool Saved { get; }
        Recipients Recipients { get; }
        Attachments Attachments { get; }
        Inspector GetInspector { get; }
        void Display(object Modal);
        void Close(OlInspectorClose SaveMode);
        void ClearConversationIndex();
    }

    public class MailItem : _MailItem
    {
        readonly Application app;
        Inspector inspector;

        public MailItem(Application application)
        {
            app = application;
            Recipients = new Recipients();
            Attachments = new Attachments();
            Subject = "";
            Body = "";
            HTMLBody = "";
            SenderEmailAddress = "";
            SenderName = "";
        }

        /// <summary>A saved, received mail read from an .eml file.</summary>
        public static MailItem Load(Application application, string emlPath)
        {
            MimeMessage message = MimeMessage.Load(emlPath);
            MailItem mail = new MailItem(application);
            mail.Subject = message.Subject ?? "";
            mail.Body = message.TextBody ?? "";
            mail.HTMLBody = message.HtmlBody ?? "";
            foreach (MailboxAddress to in message.To.Mailboxes)
                mail.Recipients.Add(to.ToString());
            MailboxAddress from = null;
            foreach (MailboxAddress box in message.From.Mailboxes) { from = box; break; }
            if (from != null)
            {
                mail.SenderEmailAddress = from.Address;
                mail.SenderName = string.IsNullOrEmpty(from.Name) ? from.Address : from.Name;
            }
            foreach (MimeEntity entity in message.Attachments)
            {
                MemoryStream data = new MemoryStream();
                string name;
                if (entity is MessagePart)
                {
                    ((MessagePart)entity).Message.WriteTo(data);
                    name = entity.ContentDisposition?.FileName ?? "message.eml";
                }
                else
                {
                    ((MimePart)entity).Content.DecodeTo(data);
                    name = ((MimePart)entity).FileName ?? "attachment";
                }
                mail.Attachments.Add(new Attachment(name, data.ToArray()));
            }
            mail.UnRead = false;
            mail.Saved = true;
            mail.ReceivedTime = message.Date.LocalDateTime;
            return mail;
        }

        /// <summary>The To recipients, joined with "; "; setting it replaces them.</summary>
        public string To
        {
            get { return Recipients.Joined(); }
            set
            {
                Recipients.Clear();
                InternetAddressList list;
                if (!string.IsNullOrEmpty(value) && InternetAddressList.TryParse(value.Replace(';', ','), out list))
                    foreach (MailboxAddress box in list.Mailboxes) Recipients.Add(box.ToString());
            }
        }

        public string Subject { get; set; }
        public string Body { get; set; }
        public string HTMLBody { get; set; }
        public bool UnRead { get; set; }
        public bool Saved { get; private set; }
        public System.DateTime ReceivedTime { get; private set; }
        public Recipients Recipients { get; private set; }
        public Attachments Attachments { get; private set; }

        public string SenderName { get; private set; }
        public string SenderEmailAddress { get; private set; }
        /// <summary>Mails read from files always come from internet addresses.</summary>
        public string SenderEmailType { get { return "SMTP"; } }
        public AddressEntry Sender { get { return new AddressEntry(SenderName, SenderEmailAddress); } }

        public Inspector GetInspector
        {
            get { return inspector ?? (inspector = new Inspector(this)); }
        }

        /// <summary>
        /// Modal is ignored here, unlike Outlook, which shows the inspector as a modal window when
        /// Modal is true.
        /// </summary>
        public void Display(object Modal)
        {
            app.Inspectors.Add(this);
            if (GetInspector.WindowState == OlWindowState.olMinimized)
                GetInspector.WindowState = OlWindowState.olNormalWindow;
        }

        /// <summary>Closes the item's window; olSave also marks the item saved.</summary>
        public void Close(OlInspectorClose SaveMode)
        {
            // olSave only sets Saved here and olPromptForSave closes without asking, unlike
            // Outlook, which writes the item on olSave and asks the user first on olPromptForSave.
            if (SaveMode == OlInspectorClose.olSave) Saved = true;
            if (inspector != null)
            {
                Inspector closing = inspector;
                inspector = null;
                closing.RaiseClosed();
            }
        }

        public string ConversationIndex { get; private set; } = "";

        public void ClearConversationIndex() { ConversationIndex = ""; }
    }

    public class Recipients
    {
        readonly List<Recipient> items = new List<Recipient>();

        public int Count { get { return items.Count; } }
        public Recipient Item(int Index) { return items[Index - 1]; }

        /// <summary>Takes "Name &lt;address&gt;" or a bare address.</summary>
        public Recipient Add(string Name)
        {
            MailboxAddress box;
            Recipient recipient = MailboxAddress.TryParse(Name, out box)
                ? new Recipient(string.IsNullOrEmpty(box.Name) ? box.Address : box.Name, box.Address, box.ToString())
                : new Recipient(Name, Name, Name);
            items.Add(recipient);
            return recipient;
        }

        internal void Clear() { items.Clear(); }
        internal string Joined() { return string.Join("; ", items.ConvertAll(r => r.Text)); }
    }

    public class Recipient
    {
        internal Recipient(string name, string address, string text) { Name = name; Address = address; Text = text; }
        public string Name { get; private set; }
        public string Address { get; private set; }
        internal string Text { get; private set; }
    }

    public class AddressEntry
    {
        internal AddressEntry(string name, string address) { Name = name; Address = address; }
        public string Name { get; private set; }
        public string Address { get; private set; }
    }

    public class Attachments
    {
        readonly List<Attachment> items = new List<Attachment>();

        public int Count { get { return items.Count; } }
        public Attachment Item(int Index) { return items[Index - 1]; }

        /// <summary>Attaches a copy of the file at Source; DisplayName, when given, names it.</summary>
        public Attachment Add(object Source, object Type, object Position, object DisplayName)
        {
            // Type and Position are ignored and every attachment is a copy of the file's bytes,
            // unlike Outlook, where Type can ask for a link to the file or an embedded item.
            string path = (string)Source;
            string name = DisplayName is string ? (string)DisplayName : Path.GetFileName(path);
            Attachment attachment = new Attachment(name, File.ReadAllBytes(path));
            items.Add(attachment);
            return attachment;
        }

        public void Remove(int Index) { items.RemoveAt(Index - 1); }

        internal void Add(Attachment attachment) { items.Add(attachment); }
    }

    public class Attachment
    {
        readonly byte[] data;

        public Attachment(string fileName, byte[] data)
        {
            FileName = fileName;
            this.data = data;
        }

        public string FileName { get; private set; }
        /// <summary>
        /// Always olByValue here; Outlook also reports linked, embedded and OLE attachments.
        /// </summary>
        public OlAttachmentType Type { get { return OlAttachmentType.olByValue; } }
        public int Size { get { return data.Length; } }

        public void SaveAsFile(string Path) { File.WriteAllBytes(Path, data); }
    }
}
