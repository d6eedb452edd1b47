/*
 * Settings page for the Outlook add-in that edits the shared core configuration. PropertyPage_Load
 * asks the core to load its config, keeps a reference in config and copies each value into a
 * control. Every edit calls OnStatusChange so the host knows the page has changed. On Apply,
 * SaveSettings checks URL, login and password, writes the values back into config, then asks the
 * core to update settings, change locale and save, in that order. config is assigned only in Load,
 * so Load must run before Apply.
 */
using AddinExpress.MSO;
using Outlook = Microsoft.Office.Interop.Outlook;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ReminderCore;

namespace CyraVan
{
    [ProgId("CyraVan.PropertyPage")]
    [Guid("FBE303CA-8FC4-4E93-903D-4B3090F376E6")]
    public class PropertyPage : ADXOlPropertyPage
    {
        /// <summary>
        /// Shared core instance from GetInstance; supplies the config and persists it.
        /// </summary>
        private ImportantCardCore core;
        private CheckBox useUserWindowsCheckBox;

        public PropertyPage()
        {
            // Fetched before InitializeComponent so the core is available to handlers wired there.
            this.core = (ImportantCardCore)ImportantCardCore.GetInstance();
            this.InitializeComponent();
        }

        /// <summary>
        /// Null until PropertyPage_Load runs; SaveSettings writes straight into it.
        /// </summary>
        private CoreConfig config;
        private Label urlLabel;
        private Label loginLabel;
        private TextBox urlTextBox;
        private TextBox loginTextBox;
        private TextBox passwordTextBox;
        private Label passwordLabel;
        private TextBox domainTextBox;
        private Label domainLabel;
        private TextBox hostProxyTextBox;
        private Label hostProxyLabel;
        private Label portProxyLabel;
        private TextBox loginProxyTextBox;
        private Label loginProxyLabel;
        private TextBox passwordProxyTextBox;
        private Label passwordProxyLabel;
        private TextBox browserTextBox;
        private Label browserLabel;
        private Label languageLabel;
        private CheckBox useProxyCheckBox;
        private NumericUpDown periodNumericUpDown;
        private Label periodLabel;
        /// <summary>
        /// Read-only box that acts as a button: a click opens openFileDialog, and the chosen path
        /// goes into browserTextBox.
        /// </summary>
        private TextBox pathBrowserTextBox;
        private OpenFileDialog openFileDialog;
        private NumericUpDown portProxyNumericUpDown;

        /// <summary>
        /// Never assigned here, so Dispose finds it null unless something else sets it.
        /// </summary>
        private System.ComponentModel.Container components = null;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropertyPage));
            this.urlLabel = new System.Windows.Forms.Label();
            this.loginLabel = new System.Windows.Forms.Label();
            this.urlTextBox = new System.Windows.Forms.TextBox();
            this.loginTextBox = new System.Windows.Forms.TextBox();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.domainTextBox = new System.Windows.Forms.TextBox();
            this.domainLabel = new System.Windows.Forms.Label();
            this.hostProxyTextBox = new System.Windows.Forms.TextBox();
            this.hostProxyLabel = new System.Windows.Forms.Label();
            this.portProxyLabel = new System.Windows.Forms.Label();
            this.loginProxyTextBox = new System.Windows.Forms.TextBox();
            this.loginProxyLabel = new System.Windows.Forms.Label();
            this.passwordProxyTextBox = new System.Windows.Forms.TextBox();
            this.passwordProxyLabel = new System.Windows.Forms.Label();
            this.browserTextBox = new System.Windows.Forms.TextBox();
            this.browserLabel = new System.Windows.Forms.Label();
            this.languageLabel = new System.Windows.Forms.Label();
            this.useProxyCheckBox = new System.Windows.Forms.CheckBox();
            this.periodNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.periodLabel = new System.Windows.Forms.Label();
            this.pathBrowserTextBox = new System.Windows.Forms.TextBox();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.portProxyNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.logButton = new System.Windows.Forms.Button();
            this.useUserWindowsCheckBox = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.periodNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.portProxyNumericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // urlLabel
            // 
            this.urlLabel.AccessibleDescription = null;
            this.urlLabel.AccessibleName = null;
            resources.ApplyResources(this.urlLabel, "urlLabel");
            this.urlLabel.Name = "urlLabel";
            // 
            // loginLabel
            // 
            this.loginLabel.AccessibleDescription = null;
            this.loginLabel.AccessibleName = null;
            resources.ApplyResources(this.loginLabel, "loginLabel");
            this.loginLabel.Name = "loginLabel";
            // 
            // urlTextBox
            // 
            this.urlTextBox.AccessibleDescription = null;
            this.urlTextBox.AccessibleName = null;
            resources.ApplyResources(this.urlTextBox, "urlTextBox");
            this.urlTextBox.BackgroundImage = null;
            this.urlTextBox.Name = "urlTextBox";
            this.urlTextBox.TextChanged += new System.EventHandler(this.textBox_TextChanged);
            // 
            // loginTextBox
            // 
            this.loginTextBox.AccessibleDescription = null;
            this.loginTextBox.AccessibleName = null;
            resources.ApplyResources(this.loginTextBox, "loginTextBox");
            this.loginTextBox.BackgroundImage = null;
            this.loginTextBox.Name = "loginTextBox";
            this.loginTextBox.TextChanged += new System.EventHandler(this.textBox_TextChanged);
            // 
            // passwordTextBox
            // 
            this.passwordTextBox.AccessibleDescription = null;
            this.passwordTextBox.AccessibleName = null;
            resources.ApplyResources(this.passwordTextBox, "passwordTextBox");
            this.passwordTextBox.BackgroundImage = null;
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.TextChanged += new System.EventHandler(this.textBox_TextChanged);
            // 
            // passwordLabel
            // 
            this.passwordLabel.AccessibleDescription = null;
            this.passwordLabel.AccessibleName = null;
            resources.ApplyResources(this.passwordLabel, "passwordLabel");
            this.passwordLabel.Name = "passwordLabel";
            // 
            // domainTextBox
            // 
            this.domainTextBox.AccessibleDescription = null;
            this.domainTextBox.AccessibleName = null;
            resources.ApplyResources(this.domainTextBox, "domainTextBox");
            this.domainTextBox.BackgroundImage = null;
            this.domainTextBox.Name = "domainTextBox";
            this.domainTextBox.TextChanged += new System.EventHandler(this.textBox_TextChanged);
            // 
            // domainLabel
            // 
            this.domainLabel.AccessibleDescription = null;
            this.domainLabel.AccessibleName = null;
            resources.ApplyResources(this.domainLabel, "domainLabel");
            this.domainLabel.Name = "domainLabel";
            // 
            // hostProxyTextBox
            // 
            this.hostProxyTextBox.AccessibleDescription = null;
            this.hostProxyTextBox.AccessibleName = null;
            resources.ApplyResources(this.hostProxyTextBox, "hostProxyTextBox");
            this.hostProxyTextBox.BackgroundImage = null;
            this.hostProxyTextBox.Name = "hostProxyTextBox";
            this.hostProxyTextBox.TextChanged += new System.EventHandler(this.textBox_TextChanged);
            // 
            // hostProxyLabel
            // 
            this.hostProxyLabel.AccessibleDescription = null;
            this.hostProxyLabel.AccessibleName = null;
            resources.ApplyResources(this.hostProxyLabel, "hostProxyLabel");
            this.hostProxyLabel.Name = "hostProxyLabel";
            // 
            // portProxyLabel
            // 
            this.portProxyLabel.AccessibleDescription = null;
            this.portProxyLabel.AccessibleName = null;
            resources.ApplyResources(this.portProxyLabel, "portProxyLabel");
            this.portProxyLabel.Name = "portProxyLabel";
            // 
            // loginProxyTextBox
            // 
            this.loginProxyTextBox.AccessibleDescription = null;
            this.loginProxyTextBox.AccessibleName = null;
            resources.ApplyResources(this.loginProxyTextBox, "loginProxyTextBox");
            this.loginProxyTextBox.BackgroundImage = null;
            this.loginProxyTextBox.Name = "loginProxyTextBox";
            this.loginProxyTextBox.TextChanged += new System.EventHandler(this.textBox_TextChanged);
            // 
            // loginProxyLabel
            // 
            this.loginProxyLabel.AccessibleDescription = null;
            this.loginProxyLabel.AccessibleName = null;
            resources.ApplyResources(this.loginProxyLabel, "loginProxyLabel");
            this.loginProxyLabel.Name = "loginProxyLabel";
            // 
            // passwordProxyTextBox
            // 
            this.passwordProxyTextBox.AccessibleDescription = null;
            this.passwordProxyTextBox.AccessibleName = null;
            resources.ApplyResources(this.passwordProxyTextBox, "passwordProxyTextBox");
            this.passwordProxyTextBox.BackgroundImage = null;
            this.passwordProxyTextBox.Name = "passwordProxyTextBox";
            this.passwordProxyTextBox.TextChanged += new System.EventHandler(this.textBox_TextChanged);
            // 
            // passwordProxyLabel
            // 
            this.passwordProxyLabel.AccessibleDescription = null;
            this.passwordProxyLabel.AccessibleName = null;
            resources.ApplyResources(this.passwordProxyLabel, "passwordProxyLabel");
            this.passwordProxyLabel.Name = "passwordProxyLabel";
            // 
            // browserTextBox
            // 
            this.browserTextBox.AccessibleDescription = null;
            this.browserTextBox.AccessibleName = null;
            resources.ApplyResources(this.browserTextBox, "browserTextBox");
            this.browserTextBox.BackgroundImage = null;
            this.browserTextBox.Name = "browserTextBox";
            this.browserTextBox.TextChanged += new System.EventHandler(this.textBox_TextChanged);
            // 
            // browserLabel
            // 
            this.browserLabel.AccessibleDescription = null;
            this.browserLabel.AccessibleName = null;
            resources.ApplyResources(this.browserLabel, "browserLabel");
            this.browserLabel.Name = "browserLabel";
            // 
            // languageLabel
            // 
            this.languageLabel.AccessibleDescription = null;
            this.languageLabel.AccessibleName = null;
            resources.ApplyResources(this.languageLabel, "languageLabel");
            this.languageLabel.Name = "languageLabel";
            // 
            // useProxyCheckBox
            // 
            this.useProxyCheckBox.AccessibleDescription = null;
            this.useProxyCheckBox.AccessibleName = null;
            resources.ApplyResources(this.useProxyCheckBox, "useProxyCheckBox");
            this.useProxyCheckBox.BackgroundImage = null;
            this.useProxyCheckBox.Name = "useProxyCheckBox";
            this.useProxyCheckBox.UseVisualStyleBackColor = true;
            this.useProxyCheckBox.CheckedChanged += new System.EventHandler(this.useProxyCheckBox_CheckedChanged);
            // 
            // periodNumericUpDown
            // 
            this.periodNumericUpDown.AccessibleDescription = null;
            this.periodNumericUpDown.AccessibleName = null;
            resources.ApplyResources(this.periodNumericUpDown, "periodNumericUpDown");
            this.periodNumericUpDown.Maximum = new decimal(new int[] {
            120,
            0,
            0,
            0});
            this.periodNumericUpDown.Name = "periodNumericUpDown";
            this.periodNumericUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.periodNumericUpDown.ValueChanged += new System.EventHandler(this.textBox_TextChanged);
            // 
            // periodLabel
            // 
            this.periodLabel.AccessibleDescription = null;
            this.periodLabel.AccessibleName = null;
            resources.ApplyResources(this.periodLabel, "periodLabel");
            this.periodLabel.Name = "periodLabel";
            // 
            // pathBrowserTextBox
            // 
            this.pathBrowserTextBox.AccessibleDescription = null;
            this.pathBrowserTextBox.AccessibleName = null;
            resources.ApplyResources(this.pathBrowserTextBox, "pathBrowserTextBox");
            this.pathBrowserTextBox.BackColor = System.Drawing.SystemColors.Window;
            this.pathBrowserTextBox.BackgroundImage = null;
            this.pathBrowserTextBox.CausesValidation = false;
            this.pathBrowserTextBox.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.pathBrowserTextBox.HideSelection = false;
            this.pathBrowserTextBox.Name = "pathBrowserTextBox";
            this.pathBrowserTextBox.ReadOnly = true;
            this.pathBrowserTextBox.ShortcutsEnabled = false;
            this.pathBrowserTextBox.MouseClick += new System.Windows.Forms.MouseEventHandler(this.pathBrowserTextBox_MouseClick);
            // 
            // openFileDialog
            // 
            resources.ApplyResources(this.openFileDialog, "openFileDialog");
            // 
            // portProxyNumericUpDown
            // 
            this.portProxyNumericUpDown.AccessibleDescription = null;
            this.portProxyNumericUpDown.AccessibleName = null;
            resources.ApplyResources(this.portProxyNumericUpDown, "portProxyNumericUpDown");
            this.portProxyNumericUpDown.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            this.portProxyNumericUpDown.Name = "portProxyNumericUpDown";
            this.portProxyNumericUpDown.ValueChanged += new System.EventHandler(this.textBox_TextChanged);
            // 
            // logButton
            // 
            this.logButton.AccessibleDescription = null;
            this.logButton.AccessibleName = null;
            resources.ApplyResources(this.logButton, "logButton");
            this.logButton.BackgroundImage = null;
            this.logButton.Name = "logButton";
            this.logButton.UseVisualStyleBackColor = true;
            this.logButton.Click += new System.EventHandler(this.logButton_Click);
            // 
            // useUserWindowsCheckBox
            // 
            this.useUserWindowsCheckBox.AccessibleDescription = null;
            this.useUserWindowsCheckBox.AccessibleName = null;
            resources.ApplyResources(this.useUserWindowsCheckBox, "useUserWindowsCheckBox");
            this.useUserWindowsCheckBox.BackgroundImage = null;
            this.useUserWindowsCheckBox.Name = "useUserWindowsCheckBox";
            this.useUserWindowsCheckBox.UseVisualStyleBackColor = true;
            this.useUserWindowsCheckBox.CheckedChanged += new System.EventHandler(this.useUserWindowsCheckBox_CheckedChanged);
            // 
            // PropertyPage
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.BackgroundImage = null;
            this.Controls.Add(this.useUserWindowsCheckBox);
            this.Controls.Add(this.logButton);
            this.Controls.Add(this.portProxyNumericUpDown);
            this.Controls.Add(this.pathBrowserTextBox);
            this.Controls.Add(this.periodLabel);
            this.Controls.Add(this.periodNumericUpDown);
            this.Controls.Add(this.useProxyCheckBox);
            this.Controls.Add(this.languageLabel);
            this.Controls.Add(this.browserTextBox);
            this.Controls.Add(this.browserLabel);
            this.Controls.Add(this.passwordProxyTextBox);
            this.Controls.Add(this.passwordProxyLabel);
            this.Controls.Add(this.loginProxyTextBox);
            this.Controls.Add(this.loginProxyLabel);
            this.Controls.Add(this.portProxyLabel);
            this.Controls.Add(this.hostProxyTextBox);
            this.Controls.Add(this.hostProxyLabel);
            this.Controls.Add(this.domainTextBox);
            this.Controls.Add(this.domainLabel);
            this.Controls.Add(this.passwordTextBox);
            this.Controls.Add(this.passwordLabel);
            this.Controls.Add(this.loginTextBox);
            this.Controls.Add(this.urlTextBox);
            this.Controls.Add(this.loginLabel);
            this.Controls.Add(this.urlLabel);
            this.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.ForeColor = System.Drawing.SystemColors.ControlText;
            this.Name = "PropertyPage";
            this.Load += new System.EventHandler(this.PropertyPage_Load);
            this.Apply += new System.EventHandler(this.PropertyPage_Apply);
            ((System.ComponentModel.ISupportInitialize)(this.periodNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.portProxyNumericUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Disposes components only when called with disposing true, then always defers to the base
        /// class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// A chosen file is written to browserTextBox, whose TextChanged handler then marks the
        /// page changed. A cancelled dialog leaves the path untouched.
        /// </summary>
        private void pathBrowserTextBox_MouseClick(object sender, MouseEventArgs e)
        {
            browserTextBox.Focus();
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                browserTextBox.Text = openFileDialog.FileName;
            }
            openFileDialog.Dispose();
        }

        /// <summary>
        /// The four proxy fields are editable only while the proxy box is checked. Their values are
        /// still saved when it is unchecked.
        /// </summary>
        private void useProxyCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            bool enabled = checkBox.Checked;
            hostProxyTextBox.Enabled = enabled;
            portProxyNumericUpDown.Enabled = enabled;
            loginProxyTextBox.Enabled = enabled;
            passwordProxyTextBox.Enabled = enabled;
            OnStatusChange();
        }

        private void SaveSettings()
        {           
            if (urlTextBox.Text.Trim() != null && urlTextBox.Text.Trim().EndsWith("#!"))
            {
                urlTextBox.Text = urlTextBox.Text.Trim().Replace("#!", "");
            }
            while (urlTextBox.Text.EndsWith("/"))
            {
                urlTextBox.Text = urlTextBox.Text.Substring(0, urlTextBox.Text.LastIndexOf("/"));
            }
            ComponentResourceManager resManager = new ComponentResourceManager(typeof(AddinModule));            
            if (string.IsNullOrEmpty(urlTextBox.Text.Trim()) || !Regex.IsMatch(urlTextBox.Text.Trim(),
                "^(http)(s?)\\:\\/\\/[0-9a-zA-Z]([-.\\w]*[0-9a-zA-Z])*(:(0-9)*)*(\\/?)([a-zA-Z0-9\\-\\.\\?\\,\n\\'\\/\\\\\\+&%\\$#_]*)?$"))
            {
                MessageBox.Show(null,
                            CyraVan.Properties.Resources.error_empty_url_msg,
                            resManager.GetString("dialogWindowCaption"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Throwing stops Apply before any config field is written, so a rejected form
                // leaves config unchanged.
                throw new Exception("empty url");                                    
            }
            if (string.IsNullOrEmpty(loginTextBox.Text.Trim()))
            {
                MessageBox.Show(null,
                            CyraVan.Properties.Resources.error_empty_login_msg,
                            resManager.GetString("dialogWindowCaption"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                throw new Exception("empty login");
            }
            // A password is required only when Windows credentials are not in use.
            if (!useUserWindowsCheckBox.Checked && string.IsNullOrEmpty(passwordTextBox.Text))
            {
                MessageBox.Show(null,
                           CyraVan.Properties.Resources.error_empty_password_msg,
                           resManager.GetString("dialogWindowCaption"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                throw new Exception("empty password");
            }
            config.WebServiceConfig.Url = urlTextBox.Text.Trim();
            config.UserLogin = loginTextBox.Text.Trim();
            // An empty password is stored as "" without encryption; Load decrypts only non-empty
            // values.
            config.UserPassword = (passwordTextBox.Text.Length > 0) ? CoreIT.Encrypt(passwordTextBox.Text) : "";
            config.WebServiceConfig.ProxyDomain = domainTextBox.Text.Trim();
            config.UseUserWindows = useUserWindowsCheckBox.Checked;
            // The spinner allows 0 to 120, and its default DecimalPlaces of 0 keeps the value
            // whole.
            config.PeriodicitySynch = Convert.ToInt32(periodNumericUpDown.Value);
            config.WebServiceConfig.ProxyEnabled = useProxyCheckBox.Checked;
            config.WebServiceConfig.ProxyHost = hostProxyTextBox.Text.Trim();
            config.WebServiceConfig.ProxyPort = (int)portProxyNumericUpDown.Value;
            config.WebServiceConfig.ProxyLogin = loginProxyTextBox.Text.Trim();
            config.WebServiceConfig.ProxyPassword = (passwordProxyTextBox.Text.Length > 0) ?
                passwordProxyTextBox.Text : "";
            config.BrowserPath = browserTextBox.Text.Trim();
            // The core is updated and its locale changed before SaveConfig persists the file.
            this.core.UpdateSettings();
            this.core.ChengeLocale();
            this.core.SaveConfig();
        }

        private void PropertyPage_Apply(object sender, EventArgs e)
        {
            SaveSettings();            
        }

        /// <summary>
        /// Shared by all text boxes and both spinners; it only reports a change.
        /// </summary>
        private void textBox_TextChanged(object sender, EventArgs e)
        {
            OnStatusChange();
        }

        private Button logButton;

        private void logButton_Click(object sender, EventArgs e)
        {
            // The log file opens with its associated program only if it exists; otherwise the
            // click does nothing.
            if (File.Exists(CoreIT.USER_LOGS_PATH + CoreIT.LogName))
            {
                System.Diagnostics.Process.Start(CoreIT.USER_LOGS_PATH + CoreIT.LogName);
            }
        }

        private void PropertyPage_Load(object sender, EventArgs e)
        {
            core.LoadConfig();
            this.config = core.Config;
            this.urlTextBox.Text = this.config.WebServiceConfig.Url;
            this.loginTextBox.Text = this.config.UserLogin;
            this.passwordTextBox.Text = (this.config.UserPassword != "") ?
                CoreIT.Decrypt(this.config.UserPassword) : "";
            this.domainTextBox.Text = this.config.WebServiceConfig.ProxyDomain;
            // A stored value outside the spinner's range of 0 to 120 makes NumericUpDown throw.
            this.periodNumericUpDown.Value = this.config.PeriodicitySynch;
            this.useProxyCheckBox.Checked = this.config.WebServiceConfig.ProxyEnabled;
            this.hostProxyTextBox.Text = this.config.WebServiceConfig.ProxyHost;
            this.portProxyNumericUpDown.Value = (decimal)this.config.WebServiceConfig.ProxyPort;
            this.loginProxyTextBox.Text = this.config.WebServiceConfig.ProxyLogin;
            this.passwordProxyTextBox.Text = (this.config.WebServiceConfig.ProxyPassword != "") ?
                this.config.WebServiceConfig.ProxyPassword : "";
            this.browserTextBox.Text = this.config.BrowserPath;
            // If UseUserWindows is true, this change fires useUserWindowsCheckBox_CheckedChanged.
            // That replaces the loaded login and domain with the current Windows session values
            // and clears the password box.
            this.useUserWindowsCheckBox.Checked = config.UseUserWindows;
            loginTextBox.Enabled = !config.UseUserWindows;
        }

        private void useUserWindowsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            bool enabled = useUserWindowsCheckBox.Checked;
            if (enabled)
            {
                // The Windows user name is lower-cased, and the domain comes from the session.
                // Both are saved as ordinary values on Apply.
                loginTextBox.Text = System.Environment.UserName.ToLower();
                passwordTextBox.Clear();
                domainTextBox.Text = Environment.UserDomainName;
            }
            // These three fields are disabled while Windows credentials are in use. They are
            // re-enabled without restoring earlier values.
            loginTextBox.Enabled = !enabled;
            passwordTextBox.Enabled = !enabled;
            domainTextBox.Enabled = !enabled;
        }
    }
}
