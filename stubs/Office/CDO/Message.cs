// Stand-in for CDO (Collaboration Data Objects for Windows 2000): a message read from an .eml
// handed over in an ADODB stream, parsed with MimeKit. Only the members the Outlook add-in calls.
using System.Collections.Generic;
using System.IO;
using MimeKit;

namespace CDO
{
    public interface IDataSource
    {
        void OpenObject(object source, string InterfaceName);
        void Save();
    }

    public interface IBodyPart
    {
        string Charset { get; set; }
        string ContentMediaType { get; set; }
        string ContentTransferEncoding { get; set; }
        string FileName { get; }
        void SaveToFile(string FileName);
    }

    public interface IBodyParts
    {
        int Count { get; }
        /// <summary>One-based.</summary>
        IBodyPart this[object Index] { get; }
    }

    public interface IMessage
    {
        bool AutoGenerateTextBody { get; set; }
        string Subject { get; }
        string From { get; }
        string To { get; }
        string TextBody { get; }
        string HTMLBody { get; }
        IBodyPart BodyPart { get; }
        IBodyPart TextBodyPart { get; }
        IBodyPart HTMLBodyPart { get; }
        IBodyParts Attachments { get; }
        IDataSource DataSource { get; }
        ADODB._Stream GetStream();
    }

    public interface Message : IMessage { }

    public class MessageClass : Message, IDataSource
    {
        MimeMessage message = new MimeMessage();
        ADODB.StreamClass source;

        public bool AutoGenerateTextBody { get; set; }
        public string Subject { get { return message.Subject ?? ""; } }
        public string From { get { return message.From.ToString(); } }
        public string To { get { return message.To.ToString(); } }
        /// <summary>The plain text; with AutoGenerateTextBody, a message with only HTML gives "".</summary>
        public string TextBody { get { return message.TextBody ?? ""; } }
        public string HTMLBody { get { return message.HtmlBody ?? ""; } }

        public IBodyPart BodyPart { get { return message.Body == null ? null : new BodyPart(message.Body); } }
        public IBodyPart TextBodyPart { get { return Part(message.BodyParts, "plain"); } }
        public IBodyPart HTMLBodyPart { get { return Part(message.BodyParts, "html"); } }
        public IBodyParts Attachments { get { return new BodyParts(message.Attachments); } }
        public IDataSource DataSource { get { return this; } }

        /// <summary>The whole message as a stream.</summary>
        public ADODB._Stream GetStream()
        {
            MemoryStream data = new MemoryStream();
            message.WriteTo(data);
            return new ADODB.StreamClass(data.ToArray());
        }

        /// <summary>Binds the message to an ADODB stream holding an .eml ("_Stream").</summary>
        public void OpenObject(object source, string InterfaceName)
        {
            // InterfaceName is ignored and source must be this stub's ADODB.StreamClass or the
            // cast throws, whereas CDO uses that name to bind to other kinds of source as well.
            this.source = (ADODB.StreamClass)source;
            message = MimeMessage.Load(new MemoryStream(this.source.Data));
        }

        /// <summary>
        /// Does nothing here, whereas CDO's Save writes the message back into the source it was
        /// opened from.
        /// </summary>
        public void Save() { }

        static IBodyPart Part(IEnumerable<MimeEntity> parts, string subtype)
        {
            foreach (MimeEntity entity in parts)
                if (entity is TextPart && entity.ContentType.MediaSubtype == subtype && !entity.IsAttachment)
                    return new BodyPart(entity);
            return null;
        }
    }

    class BodyParts : IBodyParts
    {
        readonly List<MimeEntity> parts = new List<MimeEntity>();
        public BodyParts(IEnumerable<MimeEntity> parts) { this.parts.AddRange(parts); }
        public int Count { get { return parts.Count; } }
        public IBodyPart this[object Index] { get { return new BodyPart(parts[(int)Index - 1]); } }
    }

    class BodyPart : IBodyPart
    {
        readonly MimeEntity entity;
        public BodyPart(MimeEntity entity) { this.entity = entity; }

        string charset;

        /// <summary>The part's charset; the text read through the message is decoded already.</summary>
        public string Charset
        {
            get { return charset ?? entity.ContentType.Charset; }
            set { charset = value; }
        }
        /// <summary>
        /// These two start null and never touch the part in this stub, whereas CDO reads and sets
        /// the part's Content-Type and Content-Transfer-Encoding headers through them.
        /// </summary>
        public string ContentMediaType { get; set; }
        public string ContentTransferEncoding { get; set; }
        public string FileName
        {
            get { return entity is MimePart ? ((MimePart)entity).FileName : entity.ContentDisposition?.FileName; }
        }

        /// <summary>Writes the decoded content (an attached message as it stands).</summary>
        public void SaveToFile(string FileName)
        {
            using (FileStream file = File.Create(FileName))
            {
                if (entity is MessagePart) ((MessagePart)entity).Message.WriteTo(file);
                else ((MimePart)entity).Content.DecodeTo(file);
            }
        }
    }
}
