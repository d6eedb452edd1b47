/*
 * Edits the add-in's connection and behaviour settings through a dialog built in code. On load,
 * the stored configuration is reloaded from the core and copied into the fields, with the account
 * password decrypted for display. OK validates the address, login and password in that order,
 * writes every field back into the core's configuration object, and then lets the core apply and
 * save it. Until OK passes validation, nothing the user typed reaches the configuration, so
 * closing or cancelling leaves it as it was.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ReminderCore;

namespace DocEditorAddin
{
    /// <summary>
    /// Settings dialog: the connection to the server (address, account, proxy), logging and whether
    /// to ask how a saved file is sent. OK saves them (registry, userConfList.xml, settings) and
    /// refreshes the create buttons; Cancel keeps the stored ones.
    /// </summary>
    public class PropertyForm : Form
    {
        private TableLayoutPanel fieldsPanel;
        private TextBox urlTextBox;
        private TextBox loginTextBox;
        private TextBox passwordTextBox;
        private TextBox domainTextBox;
        private CheckBox useProxyCheckBox;
        private TextBox hostProxyTextBox;
        private NumericUpDown portProxyNumericUpDown;
        private TextBox loginProxyTextBox;
        private TextBox passwordProxyTextBox;
        private CheckBox loggingCheckBox;
        private CheckBox doNotAskCheckBox;
        private Button okButton;
        private Button cancelButton;
        /// <summary>
        /// Set on load and used again by the OK handler, so OK works only after Load has run.
        /// </summary>
        private DocEditorCore core;

        public PropertyForm()
        {
            InitializeComponent();
        }

        private void PropertyForm_Load(object sender, EventArgs e)
        {
            core = (DocEditorCore)DocEditorCore.GetInstance(null);
            // Reloading first means the fields show what is stored, not values from an earlier,
            // cancelled edit.
            core.LoadConfig();
            CoreConfig config = core.Config;
            urlTextBox.Text = config.WebServiceConfig.Url;
            loginTextBox.Text = config.UserLogin;
            // Only a non-empty stored password goes through Decrypt; an empty one is shown as
            // empty.
            passwordTextBox.Text = String.IsNullOrEmpty(config.UserPassword) ? "" : Core.Decrypt(config.UserPassword);
            domainTextBox.Text = config.WebServiceConfig.ProxyDomain;
            useProxyCheckBox.Checked = config.WebServiceConfig.ProxyEnabled;
            hostProxyTextBox.Text = config.WebServiceConfig.ProxyHost;
            // Value throws if the stored port is outside 0..65535, the range set in
            // InitializeComponent.
            portProxyNumericUpDown.Value = config.WebServiceConfig.ProxyPort;
            loginProxyTextBox.Text = config.WebServiceConfig.ProxyLogin;
            passwordProxyTextBox.Text = config.WebServiceConfig.ProxyPassword;
            loggingCheckBox.Checked = config.IsLog;
            doNotAskCheckBox.Checked = Properties.Settings.Default.DO_NOT_ASK;
            // Setting Checked raises CheckedChanged only when the value changes, so with proxy off
            // (the default) the proxy fields would stay enabled without this direct call.
            useProxyCheckBox_CheckedChanged(useProxyCheckBox, EventArgs.Empty);
        }

        private void useProxyCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            hostProxyTextBox.Enabled = useProxyCheckBox.Checked;
            portProxyNumericUpDown.Enabled = useProxyCheckBox.Checked;
            loginProxyTextBox.Enabled = useProxyCheckBox.Checked;
            passwordProxyTextBox.Enabled = useProxyCheckBox.Checked;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // The same rules as the Outlook add-in's Options page: an http(s) address, a login, and a
            // password unless the Windows account is used. A rejected entry keeps the dialog open.
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AddinModule));
            string error = !Regex.IsMatch(urlTextBox.Text.Trim().TrimEnd('/'),
                "^(http)(s?)\\:\\/\\/[0-9a-zA-Z]([-.\\w]*[0-9a-zA-Z])*(:(0-9)*)*(\\/?)([a-zA-Z0-9\\-\\.\\?\\,\n\\'\\/\\\\\\+&%\\$#_]*)?$") ? "error_empty_url_msg"
                : loginTextBox.Text.Trim().Length == 0 ? "error_empty_login_msg"
                : passwordTextBox.Text.Length == 0 && !core.Config.UseUserWindows ? "error_empty_password_msg" : null;
            if (error != null)
            {
                MessageBox.Show(this, resources.GetString(error), resources.GetString("dialogWindowCaption"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            CoreConfig config = core.Config;
            // The same trimmed form that passed validation is stored, so a saved URL never ends in
            // '/'.
            config.WebServiceConfig.Url = urlTextBox.Text.Trim().TrimEnd('/');
            config.UserLogin = loginTextBox.Text.Trim();
            // An empty password is stored as an empty string, unencrypted, which matches the empty
            // check made on load.
            config.UserPassword = passwordTextBox.Text.Length > 0 ? Core.Encrypt(passwordTextBox.Text) : "";
            config.WebServiceConfig.ProxyDomain = domainTextBox.Text.Trim();
            config.WebServiceConfig.ProxyEnabled = useProxyCheckBox.Checked;
            config.WebServiceConfig.ProxyHost = hostProxyTextBox.Text.Trim();
            // The control has no decimal places and a maximum of 65535, so the cast to int keeps
            // the full value.
            config.WebServiceConfig.ProxyPort = (int)portProxyNumericUpDown.Value;
            config.WebServiceConfig.ProxyLogin = loginProxyTextBox.Text.Trim();
            config.WebServiceConfig.ProxyPassword = passwordProxyTextBox.Text;
            config.IsLog = loggingCheckBox.Checked;
            Properties.Settings.Default.DO_NOT_ASK = doNotAskCheckBox.Checked;
            core.UpdateSettings();
            core.SaveConfig(true);
            // OK has no DialogResult of its own; assigning one here is what closes the modal
            // dialog, and only after saving.
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Each call appends one label-and-box row, because the two-column panel fills its cells
        /// left to right.
        /// </summary>
        private TextBox addField(string labelKey, ComponentResourceManager resources, bool password)
        {
            TextBox textBox = new TextBox();
            textBox.UseSystemPasswordChar = password;
            addRow(resources.GetString(labelKey), textBox);
            return textBox;
        }

        private void addRow(string label, Control control)
        {
            control.Dock = DockStyle.Fill;
            // The label goes into the first column and the control into the second, so these two
            // Adds must stay in this order.
            fieldsPanel.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            fieldsPanel.Controls.Add(control);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// The order of addField and addRow calls below is the on-screen order of the rows; the
        /// check boxes get an empty label to keep them in the second column.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AddinModule));
            this.fieldsPanel = new TableLayoutPanel();
            this.SuspendLayout();
            this.fieldsPanel.ColumnCount = 2;
            this.fieldsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 150));
            this.fieldsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            this.fieldsPanel.SetBounds(12, 12, 400, 330);
            this.urlTextBox = addField("propertyFormUrl", resources, false);
            this.loginTextBox = addField("propertyFormLogin", resources, false);
            this.passwordTextBox = addField("propertyFormPassword", resources, true);
            this.domainTextBox = addField("propertyFormDomain", resources, false);
            this.useProxyCheckBox = new CheckBox { Text = resources.GetString("propertyFormUseProxy") };
            this.useProxyCheckBox.CheckedChanged += new EventHandler(this.useProxyCheckBox_CheckedChanged);
            addRow("", this.useProxyCheckBox);
            this.hostProxyTextBox = addField("propertyFormProxyHost", resources, false);
            this.portProxyNumericUpDown = new NumericUpDown { Maximum = 65535 };
            addRow(resources.GetString("propertyFormProxyPort"), this.portProxyNumericUpDown);
            this.loginProxyTextBox = addField("propertyFormProxyLogin", resources, false);
            this.passwordProxyTextBox = addField("propertyFormProxyPassword", resources, true);
            this.loggingCheckBox = new CheckBox { Text = resources.GetString("propertyFormLogging") };
            addRow("", this.loggingCheckBox);
            this.doNotAskCheckBox = new CheckBox { Text = resources.GetString("propertyFormDoNotAsk") };
            addRow("", this.doNotAskCheckBox);
            this.okButton = new Button { Text = resources.GetString("buttonOk") };
            this.okButton.SetBounds(236, 350, 85, 26);
            this.okButton.Click += new EventHandler(this.okButton_Click);
            this.cancelButton = new Button { Text = resources.GetString("buttonCancel"), DialogResult = DialogResult.Cancel };
            this.cancelButton.SetBounds(327, 350, 85, 26);
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(424, 388);
            this.Controls.AddRange(new Control[] { this.fieldsPanel, this.okButton, this.cancelButton });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = resources.GetString("propertyFormCaption");
            this.Load += new EventHandler(this.PropertyForm_Load);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
