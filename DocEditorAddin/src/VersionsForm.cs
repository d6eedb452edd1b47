/*
 * Fills a list view from the attachments returned by DocEditorCore.GetVersions and stores each
 * Attachment in its row's Tag, so SelectedAttachment can hand it back after ShowDialog returns.
 * The OK button stays disabled until a row is selected, and double-clicking a selected row also
 * closes the dialog with OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace DocEditorAddin
{
    /// <summary>
    /// Lists the other versions of an attachment (newest first) for the user to pick one. With no
    /// other version the dialog closes at once with DialogResult.Abort.
    /// </summary>
    public class VersionsForm : Form
    {
        private ListView versionsListView;
        private Button okButton;
        private Button cancelButton;

        public VersionsForm(string attachId)
        {
            InitializeComponent();
            // The cast throws InvalidCastException if the shared core instance is not a
            // DocEditorCore.
            DocEditorCore core = (DocEditorCore)DocEditorCore.GetInstance(null);
            List<Attachment> versions = new List<Attachment>();
            foreach (Attachment attachment in core.GetVersions(attachId))
            {
                // The entry whose id matches attachId is skipped, so the version already open is
                // never offered.
                if (!attachId.Equals(attachment.Id)) versions.Add(attachment);
            }
            // Comparing b to a sorts in descending order: versions 1, 3, 2 end up as 3, 2, 1.
            versions.Sort((a, b) => b.Version.CompareTo(a.Version));
            foreach (Attachment attachment in versions)
            {
                // Values are given in the order of the three columns added in InitializeComponent.
                ListViewItem item = new ListViewItem(new[] { attachment.Version.ToString(), attachment.CreateDate, attachment.Creator });
                item.Tag = attachment;
                versionsListView.Items.Add(item);
            }
        }

        /// <summary>The version the user picked; null before a pick.</summary>
        public Attachment SelectedAttachment
        {
            // MultiSelect is false, so there is at most one selected item.
            get { return versionsListView.SelectedItems.Count > 0 ? (Attachment)versionsListView.SelectedItems[0].Tag : null; }
        }

        private void VersionsForm_Load(object sender, EventArgs e)
        {
            if (versionsListView.Items.Count == 0)
            {
                // Setting DialogResult during Load closes the modal form before the user can act
                // on it.
                DialogResult = DialogResult.Abort;
            }
        }

        private void versionsListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            okButton.Enabled = SelectedAttachment != null;
        }

        private void versionsListView_DoubleClick(object sender, EventArgs e)
        {
            if (SelectedAttachment != null) DialogResult = DialogResult.OK;
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AddinModule));
            this.versionsListView = new ListView();
            this.okButton = new Button();
            this.cancelButton = new Button();
            this.SuspendLayout();
            this.versionsListView.View = View.Details;
            this.versionsListView.FullRowSelect = true;
            this.versionsListView.MultiSelect = false;
            this.versionsListView.HideSelection = false;
            this.versionsListView.Columns.Add(resources.GetString("versionsFormVersion"), 70);
            this.versionsListView.Columns.Add(resources.GetString("versionsFormCreated"), 130);
            this.versionsListView.Columns.Add(resources.GetString("versionsFormCreator"), 150);
            this.versionsListView.SetBounds(12, 12, 370, 200);
            this.versionsListView.SelectedIndexChanged += new EventHandler(this.versionsListView_SelectedIndexChanged);
            this.versionsListView.DoubleClick += new EventHandler(this.versionsListView_DoubleClick);
            this.okButton.Text = resources.GetString("buttonOk");
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Enabled = false;
            this.okButton.SetBounds(206, 222, 85, 26);
            this.cancelButton.Text = resources.GetString("buttonCancel");
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.SetBounds(297, 222, 85, 26);
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(394, 260);
            this.Controls.AddRange(new Control[] { this.versionsListView, this.okButton, this.cancelButton });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = resources.GetString("versionsFormCaption");
            this.Load += new EventHandler(this.VersionsForm_Load);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
