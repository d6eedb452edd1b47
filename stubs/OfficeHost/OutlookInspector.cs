// Stand-in for an Outlook inspector window: shows one mail (recipients, subject, body, attachments)
// and follows the inspector's window state and closing.
using System;
using System.Drawing;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OfficeHost
{
    class OutlookInspector : Form
    {
        bool closing;

        public OutlookInspector(Outlook.Inspector inspector)
        {
            Outlook.MailItem mail = (Outlook.MailItem)inspector.CurrentItem;
            Text = (string.IsNullOrEmpty(mail.Subject) ? "Untitled" : mail.Subject) + (mail.Saved ? " - Message" : " - Message (unsent)");
            Size = new Size(700, 500);
            string attachments = "";
            for (int i = 1; i <= mail.Attachments.Count; i++) attachments += mail.Attachments.Item(i).FileName + "; ";
            TextBox body = new TextBox
            {
                Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill,
                Text = "To: " + mail.To + "\r\nSubject: " + mail.Subject + "\r\nAttachments: " + attachments + "\r\n\r\n" + mail.Body
            };
            Controls.Add(body);

            inspector.Changed += delegate
            {
                WindowState = inspector.WindowState == Outlook.OlWindowState.olMinimized ? FormWindowState.Minimized : FormWindowState.Normal;
            };
            inspector.Closed += delegate { closing = true; Close(); };
            FormClosed += delegate { if (!closing) mail.Close(Outlook.OlInspectorClose.olDiscard); };
        }
    }
}
