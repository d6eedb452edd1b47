/*
 * Connects Outlook ribbon and explorer command-bar buttons to the add-in's actions: showing or
 * hiding the pane forms, opening through core, and creating task, contract or document cards from
 * the single selected mail. Startup work runs on worker threads, which post custom message ids
 * through SendMessage; AddinModule_OnSendMessage then applies button images, hides the command bar
 * and sets the per-type button visibility fetched into core. The same handler swaps mail windows:
 * the NewInspector handler spots mails carrying HIDDEN_FIELD, parks them in oldMail and _newMail,
 * and posts a message so the handler opens a marker-free copy and discards the original. Exchange
 * senders are turned into SMTP addresses through the Outlook object model first and raw MAPI calls
 * second.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using AddinExpress.MSO;
using AddinExpress.OL;
using Outlook = Microsoft.Office.Interop.Outlook;
using CyraVan.utils;
using CyraVan.Properties;
using System.Net;
using System.Reflection;
using CDO;
using ADODB;

namespace CyraVan
{
	/// <summary>
	///   Represents the entry point for the Outlook add-in.
	/// </summary>
	[Guid("FF0500F0-9A47-4F51-9488-1575437060F0")]
	[ProgId("CyraVan.AddinModule")]
	public partial class AddinModule : ADXAddinModule
	{
        #region My Code
        /// <summary>
        /// Message ids for CurrentInstance.SendMessage, matched by value in
        /// AddinModule_OnSendMessage; the worker threads in this file change buttons only by
        /// posting these. Any other id, such as the 9999 posted from the inspector handler, skips
        /// these branches and goes straight to the mail swap logic.
        /// </summary>
        const int BUTTONS_VISIBLE_EVENT = 1600;
        const int DISABLE_IMPORTANT_BUTTON = 1700;
        const int ENABLE_IMPORTANT_BUTTON = 1701;
        const int HIDE_COMMAND_BAR = 1650;
        /// <summary>
        /// Name of the scratch file joined to the temp folder path in the NewInspector handler: the
        /// single attachment is saved there, parsed by LoadEML and deleted afterwards.
        /// </summary>
        const string emlTempFile = @"\OL2000ITAddin.eml";
        /// <summary>
        /// Exact markup searched for with string Contains in mail HTML bodies. A body only counts
        /// as marked when it holds this text character for character, so a different quote style or
        /// attribute order does not match. Both copy builders remove every occurrence with Replace.
        /// </summary>
        static string HIDDEN_FIELD = @"<input type=""hidden"" id=""prisalio"" name=""prisalio"" value=""THESIS""/>";

        /// <summary>
        /// Set to the instance in its constructor. addForm and getSingleSelectedMail reach the
        /// module through it, so a call to addForm before any instance exists throws inside its
        /// try, and the form is only logged, not registered.
        /// </summary>
        public static AddinModule addinModule;

        /// <summary>
        /// Re-entry guard for handleCreateCardAction, raised for the duration of one call and
        /// lowered in finally. The create methods start their worker thread and return, so the
        /// guard covers only the part that runs on the calling thread.
        /// </summary>
        bool lockAddin = false;
        bool isFirst = true;

        /// <summary>
        /// Every pane form passed to addForm; the toggle handlers walk it and skip null or disposed
        /// entries. Nothing in this file removes entries, so disposed forms stay in the list and
        /// are skipped on each pass.
        /// </summary>
        private static List<ADXOlForm> forms = new List<ADXOlForm>();
        /// <summary>
        /// Hold the pane toggle buttons, one list for the command bar and one for the ribbon. Both
        /// are filled on the startup thread, and each toggle handler updates only its own list's
        /// images before flipping the setting.
        /// </summary>
        private static List<ADXCommandBarButton> barImportantVisibleButtons = new List<ADXCommandBarButton>();
        private static List<ADXRibbonButton> ribbonImportantVisibleButtons = new List<ADXRibbonButton>();
        
        /// <summary>
        /// Replacing the list through the setter changes which list addForm appends to and the
        /// toggles iterate.
        /// </summary>
        public static List<ADXOlForm> Forms
        {
            get { return AddinModule.forms; }
            set { AddinModule.forms = value; }
        }

        /// <summary>
        /// Hooks Shown, Activated and Deactivate to pane_SyncVisibility so each of those events
        /// re-applies the saved visibility to the form, then records the form for the toggle
        /// handlers. The hooks come first, so a failure while hooking leaves the form out of the
        /// list and is only logged.
        /// </summary>
        public static void addForm(ADXOlForm form)
        {
            try {
                form.Shown += addinModule.pane_SyncVisibility;
                form.Activated += addinModule.pane_SyncVisibility;
                form.Deactivate += addinModule.pane_SyncVisibility;
                forms.Add(form);
            } catch (Exception e)
            {
                ReminderCore.CoreIT.WriteLog("ERROR:" + e.Message);
                ReminderCore.CoreIT.WriteLog("STACK TRACE:" + e.StackTrace);
            }
        }

        /// <summary>
        /// Makes the sending form match Settings.Default.VISIBLE_PANE and resets both toggle
        /// images: index 0 (the "fav" image in each list) when visible, index 1 (the "favG" image)
        /// when hidden. A sender that is not an ADXOlForm fails the cast, and the error is only
        /// logged.
        /// </summary>
        public void pane_SyncVisibility(object sender, EventArgs e)
        {
            try {
                ((ADXOlForm)sender).Visible = Settings.Default.VISIBLE_PANE;
                if (Settings.Default.VISIBLE_PANE) {
                    adxRibbonButton1.Image = 0;
                    adxCommandBarButton2.Image = 0;
                }
                else {
                    adxRibbonButton1.Image = 1;
                    adxCommandBarButton2.Image = 1;
                }
            } catch (Exception ex)
            {
                ReminderCore.CoreIT.WriteLog("ERROR:" + ex.Message);
                ReminderCore.CoreIT.WriteLog("STACK TRACE:" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sets the process-wide ServicePointManager.SecurityProtocol to Tls12 OR-ed with every
        /// value the runtime's SecurityProtocolType enum defines, except Ssl3. For example, an enum
        /// of Ssl3, Tls, Tls11 and Tls12 yields Tls | Tls11 | Tls12. The enum is read at run time,
        /// so values that a newer runtime defines are included as well. Failures are logged; if one
        /// happens before the assignment, the previous setting stays.
        /// </summary>
        private void initSslProtocols()
        {
            try
            {
                var protocolType = typeof(SecurityProtocolType);
                var allProtocols = Enum.GetValues(protocolType);
                var enabledProtocols = SecurityProtocolType.Tls12;
                for (var i = 0; i < allProtocols.Length; i++)
                {
                    var item = allProtocols.GetValue(i);
                    if (SecurityProtocolType.Ssl3.Equals((SecurityProtocolType)item))
                    {
                        continue;
                    }
                    enabledProtocols = enabledProtocols | (SecurityProtocolType)item;
                }
                ServicePointManager.SecurityProtocol = enabledProtocols;
                ReminderCore.CoreIT.WriteLog("INFO .Net version:" + Environment.Version.ToString());
                ReminderCore.CoreIT.WriteLog("INFO Supported SecurityProtocol:" + ServicePointManager.SecurityProtocol);
            }
            catch (Exception e)
            {
                ReminderCore.CoreIT.WriteLog("ERROR:" + e.Message);
                ReminderCore.CoreIT.WriteLog("STACK TRACE:" + e.StackTrace);
            }
        }

		/// <summary>
		/// Visual styles are enabled before InitializeComponent creates any controls. Each ribbon
		/// button is paired with a command-bar button for the same action: ribbon 1 and bar 2
		/// toggle the pane, ribbon 2 and bar 1 create a document, the two number 3 buttons attach a
		/// file, the 4s create a task, the 5s open through core, and the 6s create a contract. The
		/// static addinModule is set here, so anything that uses it must run after construction.
		/// </summary>
		public AddinModule() {

            System.Windows.Forms.Application.EnableVisualStyles();

            InitializeComponent();

            AddinStartupComplete += new AddinExpress.MSO.ADXEvents_EventHandler(AddinModule_AddinStartupComplete);

            adxRibbonButton1.OnClick += new ADXRibbonOnAction_EventHandler(adxRibbonButton1_OnClick);
            adxCommandBarButton2.Click += new ADXClick_EventHandler(adxCommandBarButton2_Click);


            OnSendMessage += AddinModule_OnSendMessage;
            
            addinModule = this;


            adxRibbonButton2.OnClick += new ADXRibbonOnAction_EventHandler(adxRibbonButton2_OnClick);
            adxCommandBarButton1.Click += new ADXClick_EventHandler(adxCommandBarButton1_Click);

            adxRibbonButton3.OnClick += new ADXRibbonOnAction_EventHandler(adxRibbonButton3_OnClick);
            adxCommandBarButton3.Click += new ADXClick_EventHandler(adxCommandBarButton3_Click);

            adxRibbonButton4.OnClick += new ADXRibbonOnAction_EventHandler(adxRibbonButton4_OnClick);
            adxCommandBarButton4.Click += new ADXClick_EventHandler(adxCommandBarButton4_Click);

            adxRibbonButton5.OnClick += new ADXRibbonOnAction_EventHandler(adxRibbonButton5_OnClick);
            adxCommandBarButton5.Click += new ADXClick_EventHandler(adxCommandBarButton5_Click);

            adxRibbonButton6.OnClick += new ADXRibbonOnAction_EventHandler(adxRibbonButton6_OnClick);
            adxCommandBarButton6.Click += new ADXClick_EventHandler(adxCommandBarButton6_Click);
        }

        /// <summary>
        /// Command-bar pane toggle. The images are set from the old value: with VISIBLE_PANE true
        /// they become 1, the setting flips to false, and the new value is saved before every live
        /// form is hidden. Only the command-bar list is updated here. The ribbon image follows the
        /// next time pane_SyncVisibility runs for a form.
        /// </summary>
        private void adxCommandBarButton2_Click(object sender)
        {
            foreach (ADXCommandBarButton button in barImportantVisibleButtons)
            {
                button.Image = Settings.Default.VISIBLE_PANE ? 1 : 0;
            }

            Settings.Default.VISIBLE_PANE = !Settings.Default.VISIBLE_PANE;
            Settings.Default.Save();

            foreach (ADXOlForm importantPane in forms)
            {
                if (importantPane != null && !importantPane.IsDisposed)
                {
                    importantPane.Visible = Settings.Default.VISIBLE_PANE;
                }
            }
        }
        /// <summary>
        /// Opens through core.OpenPrisalio. An exception is logged and shown to the user through
        /// ErrorMessegeHelper rather than propagating out of the click.
        /// </summary>
        private void adxCommandBarButton5_Click(object sender)
        {
            try {
                core.OpenPrisalio();
            } catch (Exception e) {
                ReminderCore.CoreIT.WriteLog("ERROR:" + e.Message);
                ErrorMessegeHelper.showWSErrorMessage(e);
            }
        }
        /// <summary>
        /// Ribbon twin of adxCommandBarButton5_Click, with the same error handling.
        /// </summary>
        private void adxRibbonButton5_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            try {
                core.OpenPrisalio();
            } catch (Exception e) {
                ReminderCore.CoreIT.WriteLog("ERROR:" + e.Message);
                ErrorMessegeHelper.showWSErrorMessage(e);
            }
        }
        /// <summary>
        /// Single dispatch point for the three create actions on both surfaces. A call that arrives
        /// while lockAddin is raised returns at once; this covers, for example, a click handled
        /// while an earlier call's message box is pumping messages. Card types not in the switch do
        /// nothing. Exceptions that escape the create methods re-enable the buttons and show the
        /// exception text in a message box.
        /// </summary>
        private void handleCreateCardAction(ReminderCore.utils.CoreConstants.CardTypes cardType)
        {
            if (lockAddin)
                return;

            try
            {
                lockAddin = true;

                switch (cardType)
                {
                    case ReminderCore.utils.CoreConstants.CardTypes.TASK:
                        createTask();
                        break;
                    case ReminderCore.utils.CoreConstants.CardTypes.CONTRACT:
                        createContract();
                        break;
                    case ReminderCore.utils.CoreConstants.CardTypes.SIMPLE_DOCUMENT:
                        createDocument();
                        break;
                }
            }
            catch (Exception ex)
            {
                ReminderCore.CoreIT.WriteLog("ERROR:" + ex.Message);
                enableButtons();
                ComponentResourceManager resources = new ComponentResourceManager(typeof(AddinModule));
                MessageBox.Show(null, ex.Message,
                    resources.GetString("dialogWindowCaption"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk,
                    MessageBoxDefaultButton.Button1);
            }
            finally
            {
                lockAddin = false;
            }
        }

        /// <summary>
        /// The contract, document and task buttons on both surfaces only pass their card type on,
        /// so all of them share one guard and one error path.
        /// </summary>
        private void adxRibbonButton6_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            handleCreateCardAction(ReminderCore.utils.CoreConstants.CardTypes.CONTRACT);
        }

        private void adxCommandBarButton6_Click(object sender)
        {
            handleCreateCardAction(ReminderCore.utils.CoreConstants.CardTypes.CONTRACT);
        }

        private void adxCommandBarButton1_Click(object sender)
        {
            handleCreateCardAction(ReminderCore.utils.CoreConstants.CardTypes.SIMPLE_DOCUMENT);
        }

        private void adxRibbonButton2_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            handleCreateCardAction(ReminderCore.utils.CoreConstants.CardTypes.SIMPLE_DOCUMENT);
        }

        private void adxCommandBarButton4_Click(object sender)
        {
            handleCreateCardAction(ReminderCore.utils.CoreConstants.CardTypes.TASK);
        }

        private void adxRibbonButton4_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            handleCreateCardAction(ReminderCore.utils.CoreConstants.CardTypes.TASK);
        }

        /// <summary>
        /// Both attach-file buttons run the same file-picker flow; InitializeComponent creates both
        /// of them invisible.
        /// </summary>
        private void adxCommandBarButton3_Click(object sender)
        {
            addFileInDocument();
        }

        private void adxRibbonButton3_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            addFileInDocument();
        }

        /// <summary>
        /// Disables the create buttons of both surfaces (toggle, open and attach stay enabled) and
        /// sets core.IsLock, which createTask and createDocument check before doing anything.
        /// enableButtons undoes both. The create methods call it in finally right after starting
        /// their worker thread, so the buttons come back while CreateCard may still be running.
        /// Overlapping card creations are then serialized by lock (core).
        /// </summary>
        private void disableButtons() {
            adxRibbonButton6.Enabled = false;
            adxCommandBarButton6.Enabled = false;
            adxRibbonButton4.Enabled = false;
            adxCommandBarButton4.Enabled = false;
            adxRibbonButton2.Enabled = false;
            adxCommandBarButton1.Enabled = false;
            core.IsLock = true;
        }
        private void enableButtons() {
            adxRibbonButton6.Enabled = true;
            adxCommandBarButton6.Enabled = true;
            adxRibbonButton4.Enabled = true;
            adxCommandBarButton4.Enabled = true;
            adxRibbonButton2.Enabled = true;
            adxCommandBarButton1.Enabled = true;
            core.IsLock = false;
        }
        /// <summary>
        /// Shows a file picker and hands the chosen path to OpenFile; Cancel does nothing. Errors
        /// while reading the file are not caught here.
        /// </summary>
        private void addFileInDocument() {
            OpenFileDialog openFileDlg = new OpenFileDialog();
            if (openFileDlg.ShowDialog() == DialogResult.OK) {
                OpenFile(openFileDlg.FileName);
            }
            openFileDlg.Dispose();

        }
        private void OpenFile(string sFile) {
            
            // The whole file is read into memory before core.addFileInDocument receives the bytes.
            byte[] content = File.ReadAllBytes(sFile);
            // The name is the file name of the path.
            string name = Path.GetFileName(sFile);

            core.addFileInDocument(name, content);

        }
        /// <summary>
        /// Returns the selected item only when exactly one item is selected and it is a MailItem.
        /// Zero items or a non-mail item show error_SelectItem, several items show
        /// error_MultySelectedItem, and a failure while reading Selection shows error_SelectItem;
        /// each of these cases returns null. With no active explorer it returns null without any
        /// message.
        /// </summary>
        private Outlook.MailItem getSingleSelectedMail()
        {
            Outlook.Explorer explorer = addinModule.OutlookApp.ActiveExplorer();
            if (explorer != null)
            {
                ComponentResourceManager resources = new ComponentResourceManager(typeof(AddinModule));
                Outlook.Selection selection = null;
                try
                {
                    selection = explorer.Selection;
                }
                catch (Exception e)
                {
                    ReminderCore.CoreIT.WriteLog("ERROR:" + e.Message);
                    ReminderCore.CoreIT.WriteLog("STACK TRACE:" + e.StackTrace);
                    MessageBox.Show(null, Resources.error_SelectItem,
                    resources.GetString("dialogWindowCaption"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk,
                    MessageBoxDefaultButton.Button1);
                }
                if (selection != null)
                {
                    if (selection.Count == 1)
                    {
                        // Outlook collections are 1-based, so Item(1) is the single selected item.
                        // The return statement reads explorer.Selection again rather than using
                        // the selection variable.
                        if (selection.Item(1) is Outlook.MailItem)
                            return explorer.Selection.Item(1) as Outlook.MailItem;
                        else
                            MessageBox.Show(null, Resources.error_SelectItem,
                                resources.GetString("dialogWindowCaption"),
                                MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                                MessageBoxDefaultButton.Button1);
                    }
                    else if (selection.Count > 1)
                    {
                        MessageBox.Show(null, Resources.error_MultySelectedItem,
                            resources.GetString("dialogWindowCaption"),
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk, 
                            MessageBoxDefaultButton.Button1);
                    }
                    else
                    {
                        MessageBox.Show(null, Resources.error_SelectItem, 
                            resources.GetString("dialogWindowCaption"),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Asterisk,
                            MessageBoxDefaultButton.Button1);
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// What a card is created from: the one selected mail's subject, body and sender as
        /// parameters, its attachments as files by name, and the card type. Null when no single
        /// mail is selected (the user has seen why).
        /// </summary>
        private Hashtable getDataFromCreateCard(ReminderCore.utils.CoreConstants.CardTypes cardType)
        {
            Outlook.MailItem mail = getSingleSelectedMail();
            if (mail == null)
                return null;

            // For an Exchange sender ("EX"), SenderEmailAddress is not an SMTP address. The object
            // model is tried first, and the MAPI lookup runs only when that yields an empty
            // string. A MAPI initialization failure in that lookup, or an exception from
            // GetExchangeUser, throws out of this method to the caller's catch.
            string sender = mail.SenderEmailAddress;
            if ("EX".Equals(mail.SenderEmailType))
            {
                sender = GetSMTPAddressViaOutlookObjectModel(mail.Sender);
                if (string.IsNullOrEmpty(sender))
                    sender = GetSMTPAddress(mail.SenderEmailAddress);
            }
            Hashtable parameters = new Hashtable();
            // A missing subject, body or sender becomes an empty string, so the card parameters
            // never hold null.
            parameters.Add("subject", mail.Subject ?? "");
            parameters.Add("comment", mail.Body ?? "");
            parameters.Add("sender", sender ?? "");

            Hashtable files = new Hashtable();
            string tempdir = System.IO.Path.GetTempPath();
            // Attachments are 1-based. Each one is saved under its own file name in the temp
            // folder, read back as bytes and deleted. The files table is keyed by file name and
            // filled with the indexer, so two attachments both named "scan.pdf" leave only the
            // later one instead of throwing.
            for (int i = 1; i <= (mail.Attachments == null ? 0 : mail.Attachments.Count); i++)
            {
                Outlook.Attachment attach = mail.Attachments.Item(i);
                string tempfile = tempdir + System.IO.Path.GetFileName(attach.FileName);
                attach.SaveAsFile(tempfile);
                files[System.IO.Path.GetFileName(attach.FileName)] = File.ReadAllBytes(tempfile);
                File.Delete(tempfile);
            }

            // These three keys are what CreateCard reads back from its state object.
            Hashtable cardData = new Hashtable();
            cardData.Add("parameters", parameters);
            cardData.Add("files", files);
            cardData.Add("cardType", cardType);
            return cardData;
        }
        /// <summary>
        /// Worker-thread body, started by createTask and createDocument with a table from
        /// getDataFromCreateCard; lock (core) serializes card creations. Files larger than
        /// core.GetMaxFileSize() bytes are collected first and removed after the loop, because a
        /// Hashtable may not change while it is enumerated. Example: with a limit of 1000 and files
        /// of 500 and 1500 bytes, the 1500-byte file is dropped and the user is asked. No cancels
        /// the whole card; Yes creates it with the 500-byte file only.
        /// </summary>
        private void CreateCard(object state)
        {
            Hashtable cardData = (Hashtable)state;
            Hashtable parameters = (Hashtable)cardData["parameters"];
            Hashtable files = (Hashtable)cardData["files"];
            try
            {
               

                lock (core)
                {
                    Boolean proceed = true;
                    long maxFileSize = core.GetMaxFileSize();
                    List<object> keysForRemove = new List<object>();
                    foreach (DictionaryEntry entry in files)
                    {
                        if (((byte[])entry.Value).Length > maxFileSize)
                        {
                            keysForRemove.Add(entry.Key);
                        }
                    }
                    foreach (object key in keysForRemove)
                    {
                        files.Remove(key);
                    }
                    if (keysForRemove.Count != 0)
                    {
                        ComponentResourceManager resources = new ComponentResourceManager(typeof(AddinModule));
                        // The question is shown from the worker thread with no owner window, while
                        // the lock on core is still held.
                        DialogResult dialogResult = MessageBox.Show(
                            resources.GetString("tooBigAttachments"),
                            resources.GetString("dialogWindowCaption"),
                            MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                            MessageBoxDefaultButton.Button1);
                        if (dialogResult.Equals(DialogResult.No))
                        {
                            proceed = false;
                        }
                    }

                    if (proceed)
                    {
                        switch ((ReminderCore.utils.CoreConstants.CardTypes)cardData["cardType"])
                        {
                            case ReminderCore.utils.CoreConstants.CardTypes.TASK: core.CreateTask(parameters, files); break;
                            case ReminderCore.utils.CoreConstants.CardTypes.CONTRACT: core.CreateContract(parameters, files); break;
                            case ReminderCore.utils.CoreConstants.CardTypes.SIMPLE_DOCUMENT: core.CreateDocument(parameters, files); break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ComponentResourceManager resources = new ComponentResourceManager(typeof(AddinModule));
                ReminderCore.CoreIT.WriteLog("ERROR:" + e.Message);
            // The error text is looked up by card type, for example "error_FailedCreate_TASK", so
            // every CardTypes value needs a matching resource.
            MessageBox.Show(null, resources.GetString("error_FailedCreate_" + cardData["cardType"].ToString()),
                resources.GetString("dialogWindowCaption"),
                MessageBoxButtons.OK,
                MessageBoxIcon.Asterisk,
                MessageBoxDefaultButton.Button1);
            }
        }
        /// <summary>
        /// Documents and contracts share one creation path. These two wrappers choose the metaclass
        /// checked for permission and the card type handed to CreateCard.
        /// </summary>
        private void createDocument() { createDocument(ReminderCore.utils.CoreConstants.SIMPLE_DOC_METACLASS_NAME, ReminderCore.utils.CoreConstants.CardTypes.SIMPLE_DOCUMENT); }
        private void createContract() { createDocument(ReminderCore.utils.CoreConstants.CONTRACT_METACLASS_NAME, ReminderCore.utils.CoreConstants.CardTypes.CONTRACT); }
        /// <summary>
        /// Refuses with the "adxLockSession.Caption" text when core.IsLock is set. Otherwise it
        /// locks the buttons, checks permission for metaClassName, reads the selected mail on the
        /// calling thread and starts CreateCard on a new thread, so the worker only handles
        /// Hashtables, strings and byte arrays. The buttons are unlocked in finally whether the
        /// thread started, the user was refused or an exception was shown.
        /// </summary>
        private void createDocument(string metaClassName, ReminderCore.utils.CoreConstants.CardTypes cardType)
        {
            if (!core.IsLock)
            {
                try
                {
                    disableButtons();


                    if (core.IsPermittedEntityCreate(metaClassName))
                    {
                        Hashtable cardData = getDataFromCreateCard(cardType);
                        if (cardData != null)
                        {
                            Thread thread = new Thread(CreateCard);
                            thread.Start(cardData);
                        }
                    }
                    else
                    {
                        ComponentResourceManager resources = new ComponentResourceManager(typeof(AddinModule));
                        // Only SIMPLE_DOCUMENT gets the document permission text; every other card
                        // type sent here gets the contract text.
                        string mes = cardType.Equals(ReminderCore.utils.CoreConstants.CardTypes.SIMPLE_DOCUMENT) ? Resources.error_PermissionCreateDocument : Resources.error_PermissionCreateContract;
                        MessageBox.Show(null, mes,
                        resources.GetString("dialogWindowCaption"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk,
                        MessageBoxDefaultButton.Button1);
                    }
                }
                catch (Exception e)
                {
                    ReminderCore.CoreIT.WriteLog("ERROR:" + e.Message);
                    ReminderCore.CoreIT.WriteLog("STACK TRACE:" + e.StackTrace);
                    ErrorMessegeHelper.showWSErrorMessage(e);
                }
                finally
                {
                    enableButtons();
                }

            }
            else
            {
                ComponentResourceManager resources = new ComponentResourceManager(typeof(AddinModule));
                MessageBox.Show(null, resources.GetString("adxLockSession.Caption"),
                    resources.GetString("dialogWindowCaption"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk,
                    MessageBoxDefaultButton.Button1);
            }
        }
        /// <summary>
        /// Same flow as createDocument, for the task metaclass; only the refusal text differs.
        /// </summary>
        private void createTask()
        {
            if (!core.IsLock)
            {
                try
                {
                    disableButtons();
                    if (core.IsPermittedEntityCreate(ReminderCore.utils.CoreConstants.TASK_METACLASS_NAME))
                    {
                        Hashtable cardData = getDataFromCreateCard(ReminderCore.utils.CoreConstants.CardTypes.TASK);
                        if (cardData != null)
                        {
                            Thread thread = new Thread(CreateCard);
                            thread.Start(cardData);
                        }
                    }
                    else {
                        ComponentResourceManager resources = new ComponentResourceManager(typeof(AddinModule));

                        // On a refused permission, the text depends on the captions. If
                        // adxCommandBarButton1 or adxRibbonButton1 has a caption containing
                        // "Show", the document permission text is shown; otherwise the task text
                        // is shown.
                        if ((adxCommandBarButton1 != null && adxCommandBarButton1.Caption.Contains("Show"))
                            || (adxRibbonButton1 != null && adxRibbonButton1.Caption.Contains("Show")))
                            MessageBox.Show(null, Resources.error_PermissionCreateDocument,
                                resources.GetString("dialogWindowCaption"),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Asterisk,
                                MessageBoxDefaultButton.Button1);
                        else
                            MessageBox.Show(null, Resources.error_PermissionCreateTask,
                                resources.GetString("dialogWindowCaption"),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Asterisk,
                                MessageBoxDefaultButton.Button1);
                    }
                }
                catch (Exception e)
                {
                    ReminderCore.CoreIT.WriteLog("ERROR:" + e.Message);
                    ReminderCore.CoreIT.WriteLog("STACK TRACE:" + e.StackTrace);
                    ErrorMessegeHelper.showWSErrorMessage(e);
                }
                finally {
                    enableButtons();
                }
            }
            else
            { 
                ComponentResourceManager resources = new ComponentResourceManager(typeof(AddinModule));
                MessageBox.Show(null, resources.GetString("adxLockSession.Caption"),
                    resources.GetString("dialogWindowCaption"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk,
                    MessageBoxDefaultButton.Button1);
            }
        }

        public bool IsFirst
        {
            get { return isFirst; }
            set { isFirst = value; }
        }

        /// <summary>
        /// Ribbon pane toggle with the same steps as adxCommandBarButton2_Click; it updates only
        /// the ribbon image list.
        /// </summary>
        private void adxRibbonButton1_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            foreach(ADXRibbonButton button in ribbonImportantVisibleButtons)
            {
                button.Image = Settings.Default.VISIBLE_PANE ? 1 : 0;
            }

            Settings.Default.VISIBLE_PANE = !Settings.Default.VISIBLE_PANE;
            Settings.Default.Save();

            foreach (ADXOlForm importantPane in forms)
            {
                if (importantPane != null && !importantPane.IsDisposed)
                {
                    importantPane.Visible = Settings.Default.VISIBLE_PANE;
                }
            }
        }


        #endregion



        #region Designer generated code
        private AddinExpress.MSO.ADXOlExplorerCommandBar adxOlExplorerCommandBar;
        private AddinExpress.MSO.ADXCommandBarButton adxCommandBarButton2;
        private AddinExpress.MSO.ADXOutlookAppEvents adxOutlookEvents;
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButton2;
        private AddinExpress.MSO.ADXCommandBarButton adxCommandBarButton1;
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButton3;
        private AddinExpress.MSO.ADXCommandBarButton adxCommandBarButton3;
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButton4;
        private AddinExpress.MSO.ADXCommandBarButton adxCommandBarButton4;
        /// <summary>
        /// Indices in imageListPng32 and imageList16png2 are used by position. Entries 0 and 1 are
        /// the two pane toggle images switched at run time, and entries 2 to 5 are the open,
        /// document, task and contract icons. Reordering either list changes what the buttons
        /// display.
        /// </summary>
        private System.Windows.Forms.ImageList imageListPng32;
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButton5;
        private AddinExpress.MSO.ADXCommandBarButton adxCommandBarButton5;
        private System.Windows.Forms.ImageList imageList16png2;
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButton6;
        private AddinExpress.MSO.ADXCommandBarButton adxCommandBarButton6;
        /// <summary>
        /// Creates the pane forms. InitializeComponent gives it a single item that names
        /// CyraVan.ImportantCardsPane as the form class.
        /// </summary>
        private AddinExpress.OL.ADXOlFormsManager FormsManager;
        private AddinExpress.OL.ADXOlFormsCollectionItem ImportantTasksCollectionItem;
        private AddinExpress.MSO.ADXOlFolderPage adxOlFolderPage1;
        private AddinExpress.MSO.ADXRibbonTab adxRibbonTab;
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.ImageList imageList16;
        private AddinExpress.MSO.ADXRibbonGroup adxRibbonGroup2;
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButton1;
        /// <summary>
        /// Assigned only in InitializeConfig on the startup thread, so it is null until that method
        /// has run. The create, open, lock and button-visibility code all read it.
        /// </summary>
        private ImportantCardCore core;
        /// <summary>
        /// Required by Designer
        /// </summary>
        private System.ComponentModel.IContainer components;
		/// <summary>
		/// Hand-off between adxOutlookEvents_NewInspector and AddinModule_OnSendMessage. oldMail is
		/// the mail whose window gets replaced. _newMail is a replacement already built from an
		/// .eml attachment, and it stays null on the other path. The message handler clears both
		/// after the swap.
		/// </summary>
		private Outlook.MailItem oldMail;
		private Outlook.MailItem _newMail;

		/// <summary>
		/// Builds every component: the ribbon tab and group holding the six ribbon buttons, the
		/// explorer command bar with the six matching buttons, the image lists loaded from
		/// resources, the forms manager with its pane item, the NewInspector subscription and the
		/// folder page. Captions and other localized values come from ApplyResources.
		/// InitializeConfig repeats that call for the module itself after choosing a culture. Both
		/// attach-file buttons are created invisible.
		/// </summary>
		private void InitializeComponent() {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddinModule));
            this.FormsManager = new AddinExpress.OL.ADXOlFormsManager(this.components);
            this.ImportantTasksCollectionItem = new AddinExpress.OL.ADXOlFormsCollectionItem(this.components);
            this.adxOlFolderPage1 = new AddinExpress.MSO.ADXOlFolderPage(this.components);
            this.adxRibbonTab = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.adxRibbonGroup2 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.adxRibbonButton1 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.imageListPng32 = new System.Windows.Forms.ImageList(this.components);
            this.adxRibbonButton5 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonButton4 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonButton2 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonButton3 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.adxRibbonButton6 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.imageList16 = new System.Windows.Forms.ImageList(this.components);
            this.adxOlExplorerCommandBar = new AddinExpress.MSO.ADXOlExplorerCommandBar(this.components);
            this.adxCommandBarButton2 = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.imageList16png2 = new System.Windows.Forms.ImageList(this.components);
            this.adxCommandBarButton5 = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxCommandBarButton4 = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxCommandBarButton1 = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxCommandBarButton3 = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxCommandBarButton6 = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxOutlookEvents = new AddinExpress.MSO.ADXOutlookAppEvents(this.components);
            // 
            // FormsManager
            // 
            this.FormsManager.Items.Add(this.ImportantTasksCollectionItem);
            this.FormsManager.SetOwner(this);
            // 
            // ImportantTasksCollectionItem
            // 
            this.ImportantTasksCollectionItem.AlwaysShowHeader = true;
            this.ImportantTasksCollectionItem.ExplorerAllowedDropRegions = ((AddinExpress.OL.ADXOlExplorerAllowedDropRegions)131070);
            this.ImportantTasksCollectionItem.ExplorerItemTypes = ((AddinExpress.OL.ADXOlExplorerItemTypes)13);
            this.ImportantTasksCollectionItem.ExplorerLayout = ((AddinExpress.OL.ADXOlExplorerLayout)3);
            this.ImportantTasksCollectionItem.FormClassName = "CyraVan.ImportantCardsPane";
            this.ImportantTasksCollectionItem.IsDragDropAllowed = true;
            // 
            // adxOlFolderPage1
            // 
            this.adxOlFolderPage1.PageControl = null;
            // 
            // adxRibbonTab
            // 
            this.adxRibbonTab.Controls.Add(this.adxRibbonGroup2);
            resources.ApplyResources(this.adxRibbonTab, "adxRibbonTab");
            this.adxRibbonTab.Id = "adxRibbonTab_bb1ddac6d3e243b3b12a233687d78578";
            this.adxRibbonTab.Ribbons = ((AddinExpress.MSO.ADXRibbons)117948400L);
            // 
            // adxRibbonGroup2
            // 
            this.adxRibbonGroup2.Controls.Add(this.adxRibbonButton1);
            this.adxRibbonGroup2.Controls.Add(this.adxRibbonButton5);
            this.adxRibbonGroup2.Controls.Add(this.adxRibbonButton4);
            this.adxRibbonGroup2.Controls.Add(this.adxRibbonButton2);
            this.adxRibbonGroup2.Controls.Add(this.adxRibbonButton3);
            this.adxRibbonGroup2.Controls.Add(this.adxRibbonButton6);
            this.adxRibbonGroup2.Id = "adxRibbonGroup_fbcee799ecd04769a04ef76388acecae";
            this.adxRibbonGroup2.ImageList = this.imageList;
            this.adxRibbonGroup2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroup2.Ribbons = ((AddinExpress.MSO.ADXRibbons)117948400L);
            resources.ApplyResources(this.adxRibbonGroup2, "adxRibbonGroup2");
            // 
            // adxRibbonButton1
            // 
            this.adxRibbonButton1.Id = "adxRibbonButton_024041bde2f445d28a1f41327b4d3c70";
            this.adxRibbonButton1.Image = 0;
            this.adxRibbonButton1.ImageList = this.imageListPng32;
            this.adxRibbonButton1.ImageTransparentColor = System.Drawing.Color.White;
            this.adxRibbonButton1.Ribbons = ((AddinExpress.MSO.ADXRibbons)117948400L);
            this.adxRibbonButton1.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonControlSizeLarge;
            resources.ApplyResources(this.adxRibbonButton1, "adxRibbonButton1");
            // 
            // imageListPng32
            // 
            this.imageListPng32.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListPng32.ImageStream")));
            this.imageListPng32.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListPng32.Images.SetKeyName(0, "fav32.png");
            this.imageListPng32.Images.SetKeyName(1, "favG32.png");
            this.imageListPng32.Images.SetKeyName(2, "tezismainB.png");
            this.imageListPng32.Images.SetKeyName(3, "createDoc32.png");
            this.imageListPng32.Images.SetKeyName(4, "createTask32.png");
            this.imageListPng32.Images.SetKeyName(5, "createC32.png");
            // 
            // adxRibbonButton5
            // 
            this.adxRibbonButton5.Id = "adxRibbonButton_bddc9499adfe4b99ab9769f592bce845";
            this.adxRibbonButton5.Image = 2;
            this.adxRibbonButton5.ImageList = this.imageListPng32;
            this.adxRibbonButton5.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButton5.Ribbons = ((AddinExpress.MSO.ADXRibbons)117948400L);
            this.adxRibbonButton5.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonControlSizeLarge;
            resources.ApplyResources(this.adxRibbonButton5, "adxRibbonButton5");
            // 
            // adxRibbonButton4
            // 
            this.adxRibbonButton4.Id = "adxRibbonButton_e54b7da3218445629ec92e72370673c0";
            this.adxRibbonButton4.Image = 4;
            this.adxRibbonButton4.ImageList = this.imageListPng32;
            this.adxRibbonButton4.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButton4.Ribbons = ((AddinExpress.MSO.ADXRibbons)117948400L);
            this.adxRibbonButton4.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonControlSizeLarge;
            resources.ApplyResources(this.adxRibbonButton4, "adxRibbonButton4");
            // 
            // adxRibbonButton2
            // 
            this.adxRibbonButton2.Id = "adxRibbonButton_97079efb0f8a4d1f8da659e342fff811";
            this.adxRibbonButton2.Image = 3;
            this.adxRibbonButton2.ImageList = this.imageListPng32;
            this.adxRibbonButton2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButton2.Ribbons = ((AddinExpress.MSO.ADXRibbons)117948400L);
            this.adxRibbonButton2.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonControlSizeLarge;
            resources.ApplyResources(this.adxRibbonButton2, "adxRibbonButton2");
            // 
            // adxRibbonButton3
            // 
            this.adxRibbonButton3.Id = "adxRibbonButton_6b30cd2d85be4832823d16dbb58bbb50";
            this.adxRibbonButton3.Image = 3;
            this.adxRibbonButton3.ImageList = this.imageList;
            this.adxRibbonButton3.ImageTransparentColor = System.Drawing.Color.White;
            this.adxRibbonButton3.Ribbons = ((AddinExpress.MSO.ADXRibbons)117948400L);
            this.adxRibbonButton3.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonControlSizeLarge;
            this.adxRibbonButton3.Visible = false;
            resources.ApplyResources(this.adxRibbonButton3, "adxRibbonButton3");
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "bullet_green.png");
            this.imageList.Images.SetKeyName(1, "bullet_grey.png");
            this.imageList.Images.SetKeyName(2, "document_add.png");
            this.imageList.Images.SetKeyName(3, "attach_32.png");
            this.imageList.Images.SetKeyName(4, "notebook_add.png");
            // 
            // adxRibbonButton6
            // 
            this.adxRibbonButton6.Id = "adxRibbonButton_c4ca9631831c48eeb6051e9e7386b58b";
            this.adxRibbonButton6.Image = 5;
            this.adxRibbonButton6.ImageList = this.imageListPng32;
            this.adxRibbonButton6.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButton6.Ribbons = ((AddinExpress.MSO.ADXRibbons)117948400L);
            this.adxRibbonButton6.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonControlSizeLarge;
            resources.ApplyResources(this.adxRibbonButton6, "adxRibbonButton6");
            // 
            // imageList16
            // 
            this.imageList16.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList16.ImageStream")));
            this.imageList16.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList16.Images.SetKeyName(0, "bullet_green_small.png");
            this.imageList16.Images.SetKeyName(1, "bullet_grey_small.png");
            this.imageList16.Images.SetKeyName(2, "document_add.png");
            this.imageList16.Images.SetKeyName(3, "attach_16.png");
            this.imageList16.Images.SetKeyName(4, "notebook_add.png");
            // 
            // adxOlExplorerCommandBar
            // 
            resources.ApplyResources(this.adxOlExplorerCommandBar, "adxOlExplorerCommandBar");
            this.adxOlExplorerCommandBar.CommandBarTag = "e4b41e50-4507-48a2-af3c-bd3bb6f42f2f";
            this.adxOlExplorerCommandBar.Controls.Add(this.adxCommandBarButton2);
            this.adxOlExplorerCommandBar.Controls.Add(this.adxCommandBarButton5);
            this.adxOlExplorerCommandBar.Controls.Add(this.adxCommandBarButton4);
            this.adxOlExplorerCommandBar.Controls.Add(this.adxCommandBarButton1);
            this.adxOlExplorerCommandBar.Controls.Add(this.adxCommandBarButton3);
            this.adxOlExplorerCommandBar.Controls.Add(this.adxCommandBarButton6);
            this.adxOlExplorerCommandBar.UpdateCounter = 17;
            // 
            // adxCommandBarButton2
            // 
            resources.ApplyResources(this.adxCommandBarButton2, "adxCommandBarButton2");
            this.adxCommandBarButton2.ControlTag = "7dd7c032-94df-4cbd-bda7-6e45cac614cb";
            this.adxCommandBarButton2.Image = 0;
            this.adxCommandBarButton2.ImageList = this.imageList16png2;
            this.adxCommandBarButton2.ImageTransparentColor = System.Drawing.Color.Black;
            this.adxCommandBarButton2.OlItemTypeAction = ((AddinExpress.MSO.ADXOLItemTypeAction)1);
            this.adxCommandBarButton2.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIcon;
            this.adxCommandBarButton2.UpdateCounter = 81;
            // 
            // imageList16png2
            // 
            this.imageList16png2.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList16png2.ImageStream")));
            this.imageList16png2.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList16png2.Images.SetKeyName(0, "fav16.png");
            this.imageList16png2.Images.SetKeyName(1, "favG16.png");
            this.imageList16png2.Images.SetKeyName(2, "prisalioMainSt.png");
            this.imageList16png2.Images.SetKeyName(3, "createDoc16.png");
            this.imageList16png2.Images.SetKeyName(4, "createTask16.png");
            this.imageList16png2.Images.SetKeyName(5, "createC16.png");
            // 
            // adxCommandBarButton5
            // 
            resources.ApplyResources(this.adxCommandBarButton5, "adxCommandBarButton5");
            this.adxCommandBarButton5.ControlTag = "bdc756b6-6c42-4379-81e4-24c6dca880b8";
            this.adxCommandBarButton5.Image = 2;
            this.adxCommandBarButton5.ImageList = this.imageList16png2;
            this.adxCommandBarButton5.ImageTransparentColor = System.Drawing.Color.Black;
            this.adxCommandBarButton5.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIcon;
            this.adxCommandBarButton5.UpdateCounter = 22;
            // 
            // adxCommandBarButton4
            // 
            resources.ApplyResources(this.adxCommandBarButton4, "adxCommandBarButton4");
            this.adxCommandBarButton4.ControlTag = "16be2595-8dd0-43e4-831b-20776103b379";
            this.adxCommandBarButton4.DisableStandardAction = true;
            this.adxCommandBarButton4.Image = 4;
            this.adxCommandBarButton4.ImageList = this.imageList16png2;
            this.adxCommandBarButton4.ImageTransparentColor = System.Drawing.Color.Black;
            this.adxCommandBarButton4.OlItemTypeAction = ((AddinExpress.MSO.ADXOLItemTypeAction)1);
            this.adxCommandBarButton4.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIcon;
            this.adxCommandBarButton4.UpdateCounter = 24;
            // 
            // adxCommandBarButton1
            // 
            resources.ApplyResources(this.adxCommandBarButton1, "adxCommandBarButton1");
            this.adxCommandBarButton1.ControlTag = "b228e898-b5bb-44dc-8991-7821cefe0c30";
            this.adxCommandBarButton1.Image = 3;
            this.adxCommandBarButton1.ImageList = this.imageList16png2;
            this.adxCommandBarButton1.ImageTransparentColor = System.Drawing.Color.Black;
            this.adxCommandBarButton1.OlItemTypeAction = ((AddinExpress.MSO.ADXOLItemTypeAction)1);
            this.adxCommandBarButton1.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIcon;
            this.adxCommandBarButton1.UpdateCounter = 17;
            // 
            // adxCommandBarButton3
            // 
            resources.ApplyResources(this.adxCommandBarButton3, "adxCommandBarButton3");
            this.adxCommandBarButton3.ControlTag = "1da1ee0c-261b-40be-9368-c48a57eb7b76";
            this.adxCommandBarButton3.DisableStandardAction = true;
            this.adxCommandBarButton3.Image = 3;
            this.adxCommandBarButton3.ImageList = this.imageList16;
            this.adxCommandBarButton3.ImageTransparentColor = System.Drawing.Color.Black;
            this.adxCommandBarButton3.OlItemTypeAction = ((AddinExpress.MSO.ADXOLItemTypeAction)1);
            this.adxCommandBarButton3.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIcon;
            this.adxCommandBarButton3.UpdateCounter = 19;
            this.adxCommandBarButton3.Visible = false;
            // 
            // adxCommandBarButton6
            // 
            resources.ApplyResources(this.adxCommandBarButton6, "adxCommandBarButton6");
            this.adxCommandBarButton6.ControlTag = "f597e5c0-3e42-47e1-900c-dd3ebf22c022";
            this.adxCommandBarButton6.Image = 5;
            this.adxCommandBarButton6.ImageList = this.imageList16png2;
            this.adxCommandBarButton6.ImageTransparentColor = System.Drawing.Color.Black;
            this.adxCommandBarButton6.OlItemTypeAction = ((AddinExpress.MSO.ADXOLItemTypeAction)1);
            this.adxCommandBarButton6.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIcon;
            this.adxCommandBarButton6.UpdateCounter = 8;
            // 
            // adxOutlookEvents
            // 
            this.adxOutlookEvents.NewInspector += new AddinExpress.MSO.ADXOlInspector_EventHandler(this.adxOutlookEvents_NewInspector);
            // 
            // $this
            // 
            this.FolderPages.Add(this.adxOlFolderPage1);
            resources.ApplyResources(this, "$this");
            this.HandleShortcuts = true;
            this.PageType = "CyraVan.PropertyPage";
            this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
        }

        /// <summary>
        /// Runs during COM registration of the assembly; Add-in Express does the registration, and
        /// AddinUnregister does the removal the same way.
        /// </summary>
        [ComRegisterFunction()]
        public static void AddinRegister(Type t)
        {
            ADXAddinModule.ADXRegister(t);
        }

        [ComUnregisterFunction()]
        public static void AddinUnregister(Type t)
        {
            ADXAddinModule.ADXUnregister(t);
        }

        public override void UninstallControls()
        {
            base.UninstallControls();
        }

        #endregion

        #region Add-in Express automatic code

        // Required by Add-in Express - do not modify
        // the methods within this region

        public override IContainer GetContainer()
        {
            // Creates the container on first request if InitializeComponent has not already done
            // so.
            if (components == null)
                components = new Container();
            return components;
        }

        /// <summary>
        /// Null when the current Add-in Express instance is not an AddinModule. Worker threads and
        /// the copy builders reach the module through it.
        /// </summary>
        public new static AddinModule CurrentInstance
        {
            get
            {
                return ADXAddinModule.CurrentInstance as AddinModule;
            }
        }

        /// <summary>
        /// The Version string read from this object drives both version checks: a "14" prefix hides
        /// the command bar, and a "9" prefix enables the .eml path in the NewInspector handler.
        /// </summary>
        public Outlook._Application OutlookApp
        {
            get
            {
                return HostApplication as Outlook._Application;
            }
        }


        #endregion

        /// <summary>
        /// Runs all startup work on a new thread so the handler returns at once. The order matters.
        /// The toggle buttons go into their lists first. InitializeConfig assigns core before the
        /// fetch thread starts, and updateButtonsVisible reads that field when its message arrives.
        /// The protocol setting is in place before the fetch begins. Culture changes made by
        /// InitializeConfig apply to this worker thread only.
        /// </summary>
        private void AddinModule_AddinStartupComplete(object sender, EventArgs e)
        {
            ThreadStart initialize = () =>  {
                ReminderCore.CoreIT.RemoveOldLogFiles();

                barImportantVisibleButtons.Add(adxCommandBarButton2);
                ribbonImportantVisibleButtons.Add(adxRibbonButton1);

                InitializeConfig();
                initSslProtocols();
                try
                {
                    parallelUpdateButtonsVisible();
                }
                catch (Exception ex)
                {
                    ReminderCore.CoreIT.WriteLog("ERROR:" + ex.Message);
                    ReminderCore.CoreIT.WriteLog("STACK TRACE:" + ex.StackTrace);
                }
            };
            new Thread(initialize).Start();

        }



        /// <summary>
        /// Hides the three create buttons on both surfaces, then shows a type's pair only when
        /// core.AllowCardTypes has an entry with its metaclass name and allowCreate true; names
        /// other than the three constants are ignored. Example: entries for the task name (true)
        /// and the contract name (false) leave only the two task buttons visible, and an empty list
        /// leaves all six hidden. A null list throws after the buttons are hidden, and the message
        /// handler logs it.
        /// </summary>
        protected void updateButtonsVisible()
        {
            List<ReminderCore.thesis.allowCardType> allowCardTypes = core.AllowCardTypes;

            Dictionary<string, ADXCommandBarButton> barButtonsByType = new Dictionary<string, ADXCommandBarButton>();
            Dictionary<string, ADXRibbonButton> ribbonButtonsByType = new Dictionary<string, ADXRibbonButton>();
            
            barButtonsByType.Add(ReminderCore.utils.CoreConstants.TASK_METACLASS_NAME, adxCommandBarButton4);
            barButtonsByType.Add(ReminderCore.utils.CoreConstants.SIMPLE_DOC_METACLASS_NAME, adxCommandBarButton1);
            barButtonsByType.Add(ReminderCore.utils.CoreConstants.CONTRACT_METACLASS_NAME, adxCommandBarButton6);
            ribbonButtonsByType.Add(ReminderCore.utils.CoreConstants.TASK_METACLASS_NAME, adxRibbonButton4);
            ribbonButtonsByType.Add(ReminderCore.utils.CoreConstants.SIMPLE_DOC_METACLASS_NAME, adxRibbonButton2);
            ribbonButtonsByType.Add(ReminderCore.utils.CoreConstants.CONTRACT_METACLASS_NAME, adxRibbonButton6);

            foreach (ADXRibbonButton ribbonButton in ribbonButtonsByType.Values)
            {
                ribbonButton.Visible = false;
            }
            foreach (ADXCommandBarButton button in barButtonsByType.Values)
            {
                button.Visible = false;
            }

            foreach (ReminderCore.thesis.allowCardType cardType in allowCardTypes)
            {
                if (cardType.allowCreate)
                {
                    ADXRibbonButton ribbonButton;
                    if (ribbonButtonsByType.TryGetValue(cardType.name, out ribbonButton))
                    {
                        ribbonButton.Visible = true;
                    }
                    ADXCommandBarButton button;
                    if (barButtonsByType.TryGetValue(cardType.name, out button))
                    {
                        button.Visible = true;
                    }
                }


            }
        }
        /// <summary>
        /// Takes the core singleton, gives it a ButtonsCommand so it can trigger a new visibility
        /// fetch, and picks a culture from config.Locale. An empty value gives "ru-RU". A
        /// two-letter value is doubled, so "de" becomes "de-DE", except that "en" becomes "en-US".
        /// Longer names such as "pt-BR" are used as they are. An unknown culture name throws and is
        /// logged, which skips the resource and message steps.
        /// </summary>
        private void InitializeConfig()
        {
            try
            {
                core = (ImportantCardCore)ImportantCardCore.GetInstance();
                core.CommandValue = new ButtonsCommand(this);

                ReminderCore.CoreConfig config = core.Config;

                string cultureName = string.IsNullOrEmpty(config.Locale) ? "ru-RU" :
                    (config.Locale.Length == 2) ? config.Locale + "-" + config.Locale.ToUpper() : config.Locale;
                if ("en".Equals(config.Locale))
                    cultureName = "en-US";

                System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo(cultureName);
                System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureName);
                ComponentResourceManager resources = new ComponentResourceManager(typeof(AddinModule));
                resources.ApplyResources(this, "$this");

                // Same mapping as pane_SyncVisibility. A visible pane posts
                // DISABLE_IMPORTANT_BUTTON, which selects image 0; a hidden pane posts
                // ENABLE_IMPORTANT_BUTTON, which selects image 1.
                CurrentInstance.SendMessage(Settings.Default.VISIBLE_PANE ? DISABLE_IMPORTANT_BUTTON : ENABLE_IMPORTANT_BUTTON, IntPtr.Zero, IntPtr.Zero);

                if (OutlookApp.Version.StartsWith("14"))
                {
                    CurrentInstance.SendMessage(HIDE_COMMAND_BAR, IntPtr.Zero, IntPtr.Zero);
                }
            }
            catch (Exception e)
            {
                ReminderCore.CoreIT.WriteLog("ERROR:" + e.Message);
                ReminderCore.CoreIT.WriteLog("STACK TRACE:" + e.StackTrace);
            }

        }
        /// <summary>
        /// Applies the posted request. The two image ids set both toggle images, HIDE_COMMAND_BAR
        /// hides the explorer bar and its toggle button, and BUTTONS_VISIBLE_EVENT updates the
        /// create buttons and returns. Every other id, including the three above, goes on to the
        /// mail swap. With only oldMail set, a copy is built from it; with both fields set, the
        /// prepared _newMail is used. Either way, the old window is minimized, the new mail is
        /// shown without blocking, the old one is closed discarding changes, and the fields are
        /// cleared. If oldMail is null, nothing more happens.
        /// </summary>
        private void AddinModule_OnSendMessage(object sender, ADXSendMessageEventArgs e)
		{
            try
            {
                if (e.Message == DISABLE_IMPORTANT_BUTTON)
                {
                    adxCommandBarButton2.Image = 0;
                    adxRibbonButton1.Image = 0;
                }

                if (e.Message == ENABLE_IMPORTANT_BUTTON)
                {
                    adxCommandBarButton2.Image = 1;
                    adxRibbonButton1.Image = 1;
                }

                if (e.Message == HIDE_COMMAND_BAR)
                {
                    adxOlExplorerCommandBar.Visible = false;
                    adxCommandBarButton2.Visible = false;
                }

                if (e.Message == BUTTONS_VISIBLE_EVENT)
                {
                    updateButtonsVisible();
                    return;
                }

                Outlook.MailItem newMail;
                if ((oldMail != null) && (_newMail == null))
                {
                    newMail = CreateNewMailItem(oldMail);
                    oldMail.GetInspector.WindowState = Outlook.OlWindowState.olMinimized;
                    newMail.Display(false);
                    ((Outlook._MailItem)oldMail).Close(Outlook.OlInspectorClose.olDiscard);
                    oldMail = null;
                    return;
                }

                if ((oldMail != null) && (_newMail != null))
                {
                    newMail = _newMail;
                    oldMail.GetInspector.WindowState = Outlook.OlWindowState.olMinimized;
                    newMail.Display(false);
                    ((Outlook._MailItem)oldMail).Close(Outlook.OlInspectorClose.olDiscard);
                    oldMail = null;
                    _newMail = null;
                    return;
                }
            } catch (Exception ex)
            {
                ReminderCore.CoreIT.WriteLog("ERROR:" + ex.Message);
                ReminderCore.CoreIT.WriteLog("STACK TRACE:" + ex.StackTrace);
            }
        }

		/// <summary>
		/// Builds an unsaved mail from source. It copies To, Subject, Body and the HTML body with
		/// the marker removed. If setting To produced no recipients, it adds each source
		/// recipient's address. Attachments pass through a temp file named after each attachment
		/// and keep their source attachment type. Each temp file is deleted right after it is
		/// added, so attachments with the same name can reuse the path in turn.
		/// </summary>
		private Outlook.MailItem CreateNewMailItem(Outlook.MailItem source)
		{
			Outlook.MailItem copy = (Outlook.MailItem)CurrentInstance.OutlookApp.CreateItem(Outlook.OlItemType.olMailItem);
			string tempdir;
			string tempfile;
			int i;

			copy.To = source.To;
			copy.Subject = source.Subject;
			copy.Body = source.Body;
			// Removing the marker keeps the copy from matching the saved-mail marker check in the
			// NewInspector handler when the copy is displayed.
			copy.HTMLBody = source.HTMLBody.Replace(HIDDEN_FIELD, "");

			if (copy.Recipients == null || copy.Recipients.Count == 0)
				for (i = 1; i <= source.Recipients.Count; i++)
					copy.Recipients.Add(source.Recipients.Item(i).Address);
			// теперь копируем виложения
			tempdir = System.IO.Path.GetTempPath();
			for (i = 1; i <= (source.Attachments == null ? 0 : source.Attachments.Count); i++)
			{
				// сохраняем
				Outlook.Attachment oldAttach = source.Attachments.Item(i);
				tempfile = tempdir + System.IO.Path.GetFileName(oldAttach.FileName);
				oldAttach.SaveAsFile(tempfile);

				copy.Attachments.Add(tempfile, oldAttach.Type, System.Type.Missing, System.Type.Missing);

				System.IO.File.Delete(tempfile);
			}
			return copy;
		}

		/// <summary>
		/// Builds an unsaved mail from a parsed .eml message. The text and HTML body parts are
		/// switched to UTF-8 before their bodies are read, and the HTML part is set to
		/// quoted-printable text/html. If setting To gave no recipients, the message's From value
		/// is added as a recipient. Each attachment part is forced to base64
		/// application/octet-stream, saved to a temp file, attached by value and deleted. The
		/// conversation index is cleared before Subject is set, and the result is marked unread.
		/// </summary>
		private Outlook.MailItem CreateNewMailItemFromEml(CDO.Message source)
		{
			Outlook.MailItem copy = (Outlook.MailItem)CurrentInstance.OutlookApp.CreateItem(Outlook.OlItemType.olMailItem);
			string tempdir;
			string tempfile;
			int i;

			copy.To = source.To;
			if (source.TextBody != null && source.TextBody.Length > 0)
			{
				source.TextBodyPart.Charset = "UTF-8";
				source.BodyPart.Charset = "UTF-8";
			}
			copy.Body = source.TextBody;

			// The HTML part is re-encoded only when there is an HTML body; the marker Replace
			// below runs either way.
			if (source.HTMLBody.Length > 0)
			{
				source.HTMLBodyPart.Charset = "UTF-8";
				source.HTMLBodyPart.ContentMediaType = "text/html; charset=UTF-8";
				source.HTMLBodyPart.ContentTransferEncoding = "quoted-printable";
				if (source.BodyPart != null)
					source.BodyPart.Charset = "UTF-8";
			}
			copy.HTMLBody = source.HTMLBody.Replace(HIDDEN_FIELD, "");


			if (copy.Recipients == null || copy.Recipients.Count == 0)
				copy.Recipients.Add(source.From);
			// теперь копируем виложения
			tempdir = System.IO.Path.GetTempPath();
			for (i = 1; i <= (source.Attachments == null ? 0 : source.Attachments.Count); i++)
			{
				// сохраняем
				CDO.IBodyPart oldAttach = source.Attachments[i];
				oldAttach.Charset = "UTF-8";
				oldAttach.ContentMediaType = "application/octet-stream;";
				oldAttach.ContentTransferEncoding = "base64";
				tempfile = tempdir + System.IO.Path.GetFileName(oldAttach.FileName);
				oldAttach.SaveToFile(tempfile);

				copy.Attachments.Add(tempfile, Outlook.OlAttachmentType.olByValue, System.Type.Missing, System.Type.Missing);

				System.IO.File.Delete(tempfile);
			}
			copy.ClearConversationIndex();
			copy.Subject = source.Subject;
			copy.UnRead = true;

			return copy;
		}

		/// <summary>
		/// Two ways a newly opened mail is queued for a swap. A saved mail whose HTML contains
		/// HIDDEN_FIELD becomes oldMail at once. On Outlook versions starting with "9", an unsaved
		/// mail with exactly one attachment has that attachment parsed as an .eml. If the parsed
		/// HTML holds the marker, the attachment is removed, _newMail is built from it, and the
		/// mail becomes oldMail. Both paths post message 9999, so the window swap happens in
		/// AddinModule_OnSendMessage after this event has returned. On the second path the message
		/// is posted even when nothing matched.
		/// </summary>
		private void adxOutlookEvents_NewInspector(object sender, object inspector, string folderName)
		{
			try
			{
				Outlook.Inspector newInspector = (Outlook.Inspector)inspector;
				object item = newInspector.CurrentItem;
				if (item is Outlook.MailItem)
				{
					Outlook.MailItem mail = (Outlook.MailItem)item;
					if (mail.Saved && mail.HTMLBody != null && mail.HTMLBody.Contains(HIDDEN_FIELD))
					{
						oldMail = mail;
						CurrentInstance.SendMessage(9999, IntPtr.Zero, IntPtr.Zero);
					}
					else if (OutlookApp.Version.StartsWith("9") && mail.Saved == false && mail.Attachments != null && mail.Attachments.Count == 1)
					{
						string tempdir = System.IO.Path.GetTempPath();
						try
						{
							mail.Attachments.Item(1).SaveAsFile(tempdir + emlTempFile);
							CDO.Message msg = LoadEML(tempdir + emlTempFile);
							// The HTML part is re-encoded as UTF-8 before its body is searched for
							// the marker.
							if (msg.HTMLBody.Length > 0)
							{
								msg.HTMLBodyPart.Charset = "UTF-8";
								msg.HTMLBodyPart.ContentMediaType = "text/html; charset=UTF-8";
								msg.HTMLBodyPart.ContentTransferEncoding = "quoted-printable";
							}

							if (msg.HTMLBody != null && msg.HTMLBody.Contains(HIDDEN_FIELD))
							{
								// The attachment is removed before the copy is built, and oldMail
								// is set last. A failure while building therefore leaves oldMail
								// and _newMail as they were.
								mail.Attachments.Remove(1);
								_newMail = CreateNewMailItemFromEml(msg);
								oldMail = mail;
							}
						}
						catch (Exception e)
						{
							ReminderCore.CoreIT.WriteLog("ERROR:" + e.Message);
							ReminderCore.CoreIT.WriteLog("STACK TRACE:" + e.StackTrace);
						}
						// Runs after the inner try, so the temp file is removed whether parsing
						// worked or not. File.Delete does not throw when the file is missing.
						File.Delete(tempdir + emlTempFile);
						CurrentInstance.SendMessage(9999, IntPtr.Zero, IntPtr.Zero);
					}
					mail = null;
				}
				item = null;
				newInspector = null;
			}
			catch (Exception ex)
			{
				ReminderCore.CoreIT.WriteLog("ERROR:" + ex.Message);
				ReminderCore.CoreIT.WriteLog("STACK TRACE:" + ex.StackTrace);
			}
		}

		/// <summary>
		/// Reads an .eml file into a new CDO message. An ADODB stream is opened with UTF-8 as its
		/// charset and the file is loaded into it. The message's data source is bound to the stream
		/// and saved, and the stream is closed before the message is returned. AutoGenerateTextBody
		/// makes CDO produce a text body from the HTML one.
		/// </summary>
		private CDO.Message LoadEML(string emlFileName)
		{
			CDO.Message msg = new CDO.MessageClass();
			msg.AutoGenerateTextBody = true;
			ADODB.Stream stream = new ADODB.StreamClass();
			if (msg.BodyPart != null)
				msg.BodyPart.Charset = "UTF-8";
			stream.Open(System.Type.Missing, ADODB.ConnectModeEnum.adModeUnknown, ADODB.StreamOpenOptionsEnum.adOpenStreamUnspecified, "", "");
			stream.Charset = "UTF-8";
			stream.LoadFromFile(emlFileName);
			stream.Charset = "UTF-8";
			stream.Flush();

			msg.DataSource.OpenObject(stream, "_Stream");
			msg.GetStream().Charset = "UTF-8";
			msg.DataSource.Save();
			if (msg.BodyPart != null)
				msg.BodyPart.Charset = "UTF-8";
			stream.Close();

			return msg;
		}


        /// <summary>
        /// Called from the startup thread and from ButtonsCommand.execute. It starts a thread that
        /// asks core for the allowed card types and then posts BUTTONS_VISIBLE_EVENT, whose handler
        /// reads core.AllowCardTypes. On failure nothing is posted, and the create buttons keep
        /// their current visibility.
        /// </summary>
        public static void parallelUpdateButtonsVisible()
        {
            ThreadStart fetchAllowCardTypes = () =>
            {
                try
                {
                    ImportantCardCore core = (ImportantCardCore)ImportantCardCore.GetInstance();

                    core.GetAllowCardTypeList();
                    CurrentInstance.SendMessage(BUTTONS_VISIBLE_EVENT, IntPtr.Zero, IntPtr.Zero);

                }
                catch (Exception e)
                {
                    ReminderCore.CoreIT.WriteLog("ERROR:" + e.Message);
                    ReminderCore.CoreIT.WriteLog("STACK TRACE:" + e.StackTrace);
                }
            };
            new Thread(fetchAllowCardTypes).Start();
        }

        /// <summary>
        /// GetExchangeUser and PrimarySmtpAddress are reached by name through reflection rather
        /// than through the interop types. The result is empty when entry is null, when
        /// GetExchangeUser gives null, or when reading the address fails. An exception from the
        /// GetExchangeUser call itself is not caught here. The ExchangeUser object is released in
        /// finally whether the read worked or not.
        /// </summary>
        private string GetSMTPAddressViaOutlookObjectModel(Microsoft.Office.Interop.Outlook.AddressEntry entry)
        {
            if (entry != null)
            {
                var exUser = entry.GetType().InvokeMember("GetExchangeUser", BindingFlags.InvokeMethod, null,
                    entry, new object[] { });

                if (exUser != null)
                {
                    try
                    {

                        var primaryAddress = exUser.GetType().InvokeMember("PrimarySmtpAddress", BindingFlags.GetProperty,
                            null, exUser, new object[] { });

                        return primaryAddress.ToString();
                    }
                    catch (Exception ex)
                    {
                        ReminderCore.CoreIT.WriteLog("ERROR:" + ex.Message);
                        ReminderCore.CoreIT.WriteLog("STACK TRACE:" + ex.StackTrace);
                    }
                    finally
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(exUser);
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Resolves an Exchange address to SMTP with raw MAPI calls on the address book from
        /// GetAddrBook. Two 16-byte unmanaged blocks are built by hand. pxTag holds one property: a
        /// tag, a zero, and the address string pointer in the 8-byte value slot. pxTaggedValue
        /// holds a count of one entry, a zero, a count of one property and the pointer to pxTag.
        /// The method returns an empty string when no address book is available or nothing
        /// resolves.
        /// </summary>
        private string GetSMTPAddress(string exchangeAddress)
        {

            string sSMTPAddress = string.Empty;
            IAddrBook addrBook = GetAddrBook();
            if (addrBook != null)
            {
                try
                {
                    IntPtr pExchangeAddress = IntPtr.Zero;
                    IntPtr pxTag = Marshal.AllocHGlobal(16);
                    IntPtr pxTaggedValue = Marshal.AllocHGlobal(16);
                    Marshal.WriteInt32(pxTag, 0x3001001E);
                    Marshal.WriteInt32(new IntPtr(pxTag.ToInt32() + 4), 0);
                    pExchangeAddress = Marshal.StringToHGlobalAnsi(exchangeAddress);
                    Marshal.WriteInt64(new IntPtr(pxTag.ToInt32() + 8), pExchangeAddress.ToInt32());
                    Marshal.WriteInt32(pxTaggedValue, 1);
                    Marshal.WriteInt32(new IntPtr(pxTaggedValue.ToInt32() + 4), 0);
                    Marshal.WriteInt32(new IntPtr(pxTaggedValue.ToInt32() + 8), 1);
                    Marshal.WriteInt32(new IntPtr(pxTaggedValue.ToInt32() + 12), pxTag.ToInt32());
                    try
                    {
                        // ResolveName writes its result back through the same block. The count at
                        // offset 8 and the pointer at offset 12 are then read as the resolved
                        // properties, which lie 16 bytes apart.
                        if (addrBook.ResolveName(0, 8, null, pxTaggedValue) == 0)
                        {

                            SPropValue spropvalue;//结果值
                            int vals = Marshal.ReadInt32(new IntPtr(pxTaggedValue.ToInt32() + 8));
                            IntPtr addr = new IntPtr(Marshal.ReadInt32(new IntPtr(pxTaggedValue.ToInt32() + 12)));

                            for (int i = 0; i < vals; i++)
                            {
                                //取结果
                                spropvalue = (SPropValue)Marshal.PtrToStructure(new IntPtr(addr.ToInt32() + i * 16),
                                    typeof(SPropValue));

                                if (spropvalue.ulPropTag == 0x0FFF0102)
                                {
                                    IntPtr pMailUser=IntPtr.Zero;
                                    IntPtr pval=IntPtr.Zero;
                                    uint ulObjType = 0;
                                    // For the matched property, the low 32 bits of Value are
                                    // passed to OpenEntry as the length and the high 32 bits as
                                    // the pointer.
                                    uint lpcbEntryID = (uint)(spropvalue.Value & 0xffffffff);
                                    IntPtr lpEntryID = new IntPtr((int)(spropvalue.Value >> 32));
                                    if (addrBook.OpenEntry(lpcbEntryID, lpEntryID, IntPtr.Zero, 0, out ulObjType, out pMailUser) == 0)
                                    {
                                        try
                                        {
                                            if (MAPI.HrGetOneProp(pMailUser, 0x800F101E, out pval) == 0)
                                            {
                                                // The property read from the opened entry is treated
                                                // as a count in its low 32 bits and, in its high 32
                                                // bits, a pointer to an array of 4-byte string
                                                // pointers. Each ANSI string is checked for a
                                                // leading, case-sensitive "SMTP:", and those five
                                                // characters are cut off the first match, leaving
                                                // only the address. If no string matches,
                                                // sSMTPAddress keeps the last string read.
                                                SPropValue pmail = (SPropValue)Marshal.PtrToStructure(pval,typeof(SPropValue));
                                                int valscont = (int)pmail.Value;

                                                IntPtr addrs =new IntPtr((int)(pmail.Value>>32));
                                                IntPtr pAddress=IntPtr.Zero;
                                                for (int j = 0; j < valscont; j++)
                                                {
                                                    pAddress = new IntPtr(Marshal.ReadInt32(new IntPtr(addrs.ToInt32() + j * 4)));
                                                    sSMTPAddress= Marshal.PtrToStringAnsi(pAddress);


                                                    if(sSMTPAddress.IndexOf("SMTP:")==0)
                                                    {

                                                        sSMTPAddress=sSMTPAddress.Substring(5,sSMTPAddress.Length-5);
                                                        break;
                                                    }
                                                }

                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            ReminderCore.CoreIT.WriteLog("ERROR:" + ex.Message);
                                            ReminderCore.CoreIT.WriteLog("STACK TRACE:" + ex.StackTrace);
                                        }
                                        finally
                                        {

                                            // The buffer from HrGetOneProp is freed with
                                            // MAPIFreeBuffer and the opened entry is released,
                                            // even when the scan throws.
                                            if (pval != IntPtr.Zero)
                                                MAPI.MAPIFreeBuffer(pval);
                                            if (pMailUser != IntPtr.Zero)
                                                Marshal.Release(pMailUser);
                                        }

                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ReminderCore.CoreIT.WriteLog("ERROR:" + ex.Message);
                        ReminderCore.CoreIT.WriteLog("STACK TRACE:" + ex.StackTrace);
                    }
                    finally
                    {
                        // The three unmanaged blocks are freed once the resolve attempt is over,
                        // whether it worked or threw.
                        Marshal.FreeHGlobal(pExchangeAddress);
                        Marshal.FreeHGlobal(pxTag);
                        Marshal.FreeHGlobal(pxTaggedValue);
                    }
                }
                catch (Exception ex)
                {
                    ReminderCore.CoreIT.WriteLog("ERROR:" + ex.Message);
                    ReminderCore.CoreIT.WriteLog("STACK TRACE:" + ex.StackTrace);
                }
                finally
                {
                    Marshal.ReleaseComObject(addrBook);
                }
            }

            return sSMTPAddress;

        }

        /// <summary>
        /// Initializes MAPI, throwing ApplicationException if that fails, then logs on with one
        /// flag value and retries with another when no session comes back. The session pointer is
        /// wrapped as an IMAPISession, and its address book is opened and wrapped as IAddrBook. The
        /// raw pointers and the session wrapper are released on the way out. The returned wrapper
        /// keeps its own reference, because GetObjectForIUnknown adds one. Any failure after
        /// initialization returns null.
        /// </summary>
        private IAddrBook GetAddrBook()
        {
            int ulResult = MAPI.MAPIInitialize(IntPtr.Zero);
            if (ulResult == 0)
            {
                IntPtr pSession = IntPtr.Zero;

                MAPI.MAPILogonEx(0, null, null, 40, out pSession);

                if (pSession == IntPtr.Zero)
                    MAPI.MAPILogonEx(0, null, null, 98, out pSession);


                if (pSession != IntPtr.Zero)
                {
                    try
                    {
                        var session = Marshal.GetObjectForIUnknown(pSession);
                        if (session != null)
                        {
                            try
                            {
                                IMAPISession mapiSession = session as IMAPISession;
                                if (mapiSession != null)
                                {
                                    IntPtr ptrAb = IntPtr.Zero;
                                    mapiSession.OpenAddressBook(0, IntPtr.Zero, 1, out ptrAb);

                                    if (ptrAb != IntPtr.Zero)
                                    {
                                        try
                                        {
                                            var objectAb = Marshal.GetObjectForIUnknown(ptrAb);
                                            if (objectAb != null)
                                                return objectAb as IAddrBook;
                                        }
                                        catch (Exception ex)
                                        {
                                            ReminderCore.CoreIT.WriteLog("ERROR:" + ex.Message);
                                            ReminderCore.CoreIT.WriteLog("STACK TRACE:" + ex.StackTrace);
                                        }
                                        finally
                                        {
                                            Marshal.Release(ptrAb);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                ReminderCore.CoreIT.WriteLog("ERROR:" + ex.Message);
                                ReminderCore.CoreIT.WriteLog("STACK TRACE:" + ex.StackTrace);
                            }
                            finally
                            {
                                Marshal.ReleaseComObject(session);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ReminderCore.CoreIT.WriteLog("ERROR:" + ex.Message);
                        ReminderCore.CoreIT.WriteLog("STACK TRACE:" + ex.StackTrace);
                    }
                    finally
                    {
                        Marshal.Release(pSession);
                    }
                }
            }
            else
                throw new System.ApplicationException("MAPI can not be initialized.");

            return null;

        }


        /// <summary>
        /// Reads one string property from a COM object through MAPI. It queries for the interface
        /// whose id is guidIMAPIProp, fetches the tag with HrGetOneProp and treats the value as a
        /// pointer to an ANSI string. It returns "" for a null object, a failed query or a missing
        /// value. The inner catch logs and rethrows to the outer one, which logs again, so errors
        /// also end in "". The finally block releases whatever was obtained on every path,
        /// including the early returns.
        /// </summary>
        private string GetMAPIProp(object oMAPIObject, uint uiPropertyTag)
        {
            if (oMAPIObject == null)
                return "";

            string sValue = "";
            IntPtr pPropVal = IntPtr.Zero;
            IntPtr pIUnknown = IntPtr.Zero;
            IntPtr pUnknown = IntPtr.Zero;

            try
            {
                MAPI.MAPIInitialize(IntPtr.Zero);
                pIUnknown = Marshal.GetIUnknownForObject(oMAPIObject);
                Guid guidIMAPIProp = new Guid("00020303-0000-0000-C000-000000000046");

                if (Marshal.QueryInterface(pIUnknown, ref guidIMAPIProp, out pUnknown) != 0)
                    return "";

                try
                {
                    MAPI.HrGetOneProp(pUnknown, uiPropertyTag, out pPropVal);
                    if (pPropVal == IntPtr.Zero) return "";

                    SPropValue oSPropValue = (SPropValue)Marshal.PtrToStructure(pPropVal, typeof(SPropValue));
                    sValue = Marshal.PtrToStringAnsi(new IntPtr(oSPropValue.Value));
                }
                catch (Exception ex)
                {
                    ReminderCore.CoreIT.WriteLog("ERROR:" + ex.Message);
                    ReminderCore.CoreIT.WriteLog("STACK TRACE:" + ex.StackTrace);
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                ReminderCore.CoreIT.WriteLog("ERROR:" + ex.Message);
                ReminderCore.CoreIT.WriteLog("STACK TRACE:" + ex.StackTrace);
            }
            finally
            {
                if (pPropVal != IntPtr.Zero) MAPI.MAPIFreeBuffer(pPropVal);
                if (pUnknown != IntPtr.Zero) Marshal.Release(pUnknown);
                if (pIUnknown != IntPtr.Zero) Marshal.Release(pIUnknown);
            }

            return sValue;
        }
        #region Nested type: ButtonsCommand

        /// <summary>
        /// Command handed to core through CommandValue; execute starts a fresh allowed-types fetch
        /// and button update. The stored parent plays no part in this, because the update goes
        /// through the static method.
        /// </summary>
        public class ButtonsCommand : CyraVan.utils.Command
		{
			AddinModule parent;
			public ButtonsCommand() { }
			public ButtonsCommand(AddinModule parent) { this.parent = parent; }
			public override void execute()
			{
                AddinModule.parallelUpdateButtonsVisible();
			}
		}

		#endregion

    }
}
