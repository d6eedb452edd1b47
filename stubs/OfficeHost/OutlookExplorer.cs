// Stand-in for an Outlook explorer window: the mails given on the command line in a list (the
// selection goes to Explorer.Selection), the reading pane, the add-in's ribbon and command bar, and
// the add-in's forms (FormClassName of every forms-manager item) docked in a region at the right.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AddinExpress.MSO;
using AddinExpress.OL;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OfficeHost
{
    class OutlookExplorer : Form
    {
        readonly OutlookSession session;
        readonly Outlook.Explorer explorer;
        readonly ListView mailList = new ListView();
        readonly TextBox readingPane = new TextBox();
        readonly List<ADXOlForm> forms = new List<ADXOlForm>();
        readonly Panel body = new Panel { Dock = DockStyle.Fill };

        public OutlookExplorer(OutlookSession session)
        {
            this.session = session;
            explorer = new Outlook.Explorer(session.App);
            Text = "Inbox - Outlook";
            Size = new Size(1200, 720);

            mailList.View = View.Details;
            mailList.FullRowSelect = true;
            mailList.HideSelection = false;
            mailList.Dock = DockStyle.Fill;
            mailList.Columns.Add("From", 180);
            mailList.Columns.Add("Subject", 260);
            mailList.Columns.Add("Received", 130);
            foreach (Outlook.MailItem mail in session.Mails)
            {
                ListViewItem row = new ListViewItem(new[] { mail.SenderName, mail.Subject, mail.ReceivedTime.ToString("g") });
                row.Tag = mail;
                mailList.Items.Add(row);
            }
            mailList.SelectedIndexChanged += delegate { SelectionChanged(); };
            mailList.DoubleClick += delegate
            {
                if (mailList.SelectedItems.Count == 1) ((Outlook.MailItem)mailList.SelectedItems[0].Tag).Display(false);
            };

            readingPane.Multiline = true;
            readingPane.ReadOnly = true;
            readingPane.ScrollBars = ScrollBars.Vertical;
            readingPane.Dock = DockStyle.Fill;

            SplitContainer folder = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            folder.Panel1.Controls.Add(mailList);
            folder.Panel2.Controls.Add(readingPane);
            body.Controls.Add(folder);
            Controls.Add(body);

            // The forms come with the window, as in Outlook: once it has a handle to dock them in.
            Load += delegate
            {
                // Every forms-manager item's form is created in every explorer window, whatever
                // folder, item types or layout the item names, unlike Add-in Express, which shows
                // a form only where those match.
                foreach (Component component in session.Module.GetContainer().Components)
                    if (component is ADXOlFormsCollectionItem item)
                        Dock(item);
            };

            // Every ribbon item is shown, whatever its Ribbons flags say, whereas Office shows a
            // tab only in the ribbons it is meant for.
            Controls.Add(new AddinBar(session.Module, item => true, bar => bar is ADXOlExplorerCommandBar));

            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem file = new ToolStripMenuItem("File");
            file.DropDownItems.Add("New Window", null, delegate { new OutlookExplorer(session).Show(); });
            file.DropDownItems.Add("Close", null, delegate { Close(); });
            ToolStripMenuItem tools = new ToolStripMenuItem("Tools");
            tools.DropDownItems.Add("Options...", null, delegate { new OutlookOptions(session.Module).ShowDialog(this); });
            menu.Items.Add(file);
            menu.Items.Add(tools);
            Controls.Add(menu);
            MainMenuStrip = menu;

            Activated += delegate { explorer.Activate(); };
            FormClosing += delegate
            {
                // Leaving the window takes the focus out of the panes: they deactivate, as in Outlook.
                ActiveControl = mailList;
            };
            FormClosed += delegate
            {
                explorer.Close();
                foreach (ADXOlForm form in forms) form.Dispose();
            };
        }

        public List<ADXOlForm> Forms { get { return forms; } }
        public ListView MailList { get { return mailList; } }

        void SelectionChanged()
        {
            explorer.ClearSelection();
            foreach (ListViewItem row in mailList.SelectedItems) explorer.AddToSelection(row.Tag);
            readingPane.Text = mailList.SelectedItems.Count == 1 ? ((Outlook.MailItem)mailList.SelectedItems[0].Tag).Body : "";
        }

        /// <summary>Creates the item's form from the add-in's assembly and docks it at the right.</summary>
        void Dock(ADXOlFormsCollectionItem item)
        {
            Type type = session.Module.GetType().Assembly.GetType(item.FormClassName, true);
            ADXOlForm form = (ADXOlForm)Activator.CreateInstance(type);
            form.TopLevel = false;
            form.FormBorderStyle = FormBorderStyle.None;
            form.Dock = DockStyle.Fill;
            form.RegionState = ADXRegionState.rsNormal;

            Panel region = new Panel { Dock = DockStyle.Right, Width = 440 };
            Label header = new Label { Dock = DockStyle.Top, Height = 22, Text = form.Text, TextAlign = ContentAlignment.MiddleLeft, BackColor = SystemColors.ActiveCaption, ForeColor = SystemColors.ActiveCaptionText, Visible = item.AlwaysShowHeader };
            form.TextChanged += delegate { header.Text = form.Text; };
            region.Controls.Add(form);
            region.Controls.Add(header);
            body.Controls.Add(region);

            // The region folds to a strip ("»"); the strip's "«" slides the form out over the
            // explorer until it loses the focus; "▮" docks it again.
            Panel strip = new Panel { Dock = DockStyle.Right, Width = 26, Visible = false };
            Button slideOut = new Button { Text = "«", Dock = DockStyle.Fill };
            Button dock = new Button { Text = "▮", Dock = DockStyle.Top, Height = 26 };
            strip.Controls.Add(slideOut);
            strip.Controls.Add(dock);
            body.Controls.Add(strip);
            Panel slide = new Panel { Width = 440, Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right, Visible = false };
            body.Controls.Add(slide);
            Button fold = new Button { Text = "»", Dock = DockStyle.Right, Width = 24 };
            header.Controls.Add(fold);
            fold.Click += delegate
            {
                form.RegionState = ADXRegionState.rsMinimized;
                slide.Controls.Add(form);
                region.Visible = false;
                strip.Visible = true;
            };
            slideOut.Click += delegate
            {
                form.RegionState = ADXRegionState.rsSliding;
                slide.SetBounds(strip.Left - slide.Width, 0, slide.Width, body.ClientSize.Height);
                slide.Visible = true;
                slide.BringToFront();
                form.SelectNextControl(form, true, true, true, true);
            };
            form.Deactivate += delegate
            {
                if (form.RegionState != ADXRegionState.rsSliding) return;
                form.RegionState = ADXRegionState.rsMinimized;
                slide.Visible = false;
            };
            dock.Click += delegate
            {
                form.RegionState = ADXRegionState.rsNormal;
                region.Controls.Add(form);
                header.SendToBack();
                strip.Visible = false;
                slide.Visible = false;
                region.Visible = true;
                region.Visible = form.Visible;
            };
            form.AllowDrop = item.IsDragDropAllowed;
            form.Show();
            forms.Add(form);
        }
    }
}
