/*
 * Asks how a saved file is sent, offering only the options its statuses allow. The constructor
 * enables each choice from the status flags and preselects one from the stored preference. On OK,
 * the choice is stored only when "do not ask" is ticked, and callers read it afterwards through
 * SaveAsNew.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using ReminderCore;

namespace DocEditorAddin
{
    /// <summary>
    /// Asks how a saved file goes to the server: as a new version of its attachment or as a new
    /// attachment. A choice is offered only when the statuses allow it. With "Do not ask again" the
    /// choice is stored (DO_NOT_ASK, SAVE_AS_NEW) and preselected for later saves.
    /// </summary>
    public class SendForm : Form
    {
        private RadioButton versionRadioButton;
        private RadioButton attachmentRadioButton;
        private CheckBox doNotAskCheckBox;
        private Button okButton;
        private Button cancelButton;

        public SendForm(bool doNotAskVisible, Dictionary<string, bool> statuses)
        {
            InitializeComponent();
            // A missing key or a null dictionary disables the option, just as a false flag does.
            versionRadioButton.Enabled = isAllowed(statuses, Core.ADD_ATTACH_VERSION);
            attachmentRadioButton.Enabled = isAllowed(statuses, Core.ADD_ATTACH);
            // Without a stored preference, a new attachment is preselected only when versioning is
            // disabled; with statuses {ADD_ATTACH_VERSION: true}, the version option is checked.
            attachmentRadioButton.Checked = Properties.Settings.Default.DO_NOT_ASK
                ? Properties.Settings.Default.SAVE_AS_NEW : !versionRadioButton.Enabled;
            versionRadioButton.Checked = !attachmentRadioButton.Checked;
            doNotAskCheckBox.Visible = doNotAskVisible;
        }

        /// <summary>True when the file goes as a new attachment.</summary>
        public bool SaveAsNew
        {
            get { return attachmentRadioButton.Checked; }
        }

        private static bool isAllowed(Dictionary<string, bool> statuses, string key)
        {
            // ContainsKey is checked first so that an absent key gives false instead of throwing
            // KeyNotFoundException.
            return statuses != null && statuses.ContainsKey(key) && statuses[key];
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            if (doNotAskCheckBox.Checked)
            {
                Properties.Settings.Default.DO_NOT_ASK = true;
                Properties.Settings.Default.SAVE_AS_NEW = SaveAsNew;
                // Save persists the user-scoped settings, which both this form and PropertyForm
                // read.
                Properties.Settings.Default.Save();
            }
            DialogResult = DialogResult.OK;
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AddinModule));
            this.versionRadioButton = new RadioButton();
            this.attachmentRadioButton = new RadioButton();
            this.doNotAskCheckBox = new CheckBox();
            this.okButton = new Button();
            this.cancelButton = new Button();
            this.SuspendLayout();
            this.versionRadioButton.Text = resources.GetString("sendFormVersion");
            this.versionRadioButton.SetBounds(12, 12, 330, 24);
            this.attachmentRadioButton.Text = resources.GetString("sendFormNewAttachment");
            this.attachmentRadioButton.SetBounds(12, 40, 330, 24);
            this.doNotAskCheckBox.Text = resources.GetString("sendFormDoNotAsk");
            this.doNotAskCheckBox.SetBounds(12, 76, 330, 24);
            this.okButton.Text = resources.GetString("buttonOk");
            this.okButton.SetBounds(166, 112, 85, 26);
            this.okButton.Click += new EventHandler(this.okButton_Click);
            this.cancelButton.Text = resources.GetString("buttonCancel");
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.SetBounds(257, 112, 85, 26);
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(354, 150);
            this.Controls.AddRange(new Control[] { this.versionRadioButton, this.attachmentRadioButton, this.doNotAskCheckBox, this.okButton, this.cancelButton });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = resources.GetString("sendFormCaption");
            this.ResumeLayout(false);
        }
        #endregion
    }
}
