/*
 * Declares the add-in module's COM identity and the state it shares with the host-event code of
 * the same class, and attaches every button and save-handler event in the constructor. It also
 * implements the button actions that send no file: inserting a barcode, comparing with a stored
 * version, core.OpenPrisalio and permission-checked card creation. The message ids defined here
 * are posted with SendMessage and dispatched in AddinModule_OnSendMessage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using AddinExpress.MSO;
using System.Runtime.ExceptionServices;
using DocEditorAddin.forms;
using DocEditorAddin.utils;
using System.Security;
using System.Drawing.Drawing2D;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;
using System.Diagnostics;
using System.Drawing;
using System.Net;
using ReminderCore;
using ReminderCore.utils;

namespace DocEditorAddin
{
    #region GUID and ProgID for the add-in
    // The GUID and ProgId are the identity under which the module is registered with COM; changing
    // them registers a different add-in.
    [GuidAttribute("D983E789-AD86-458C-8EC8-DE429D01805B")]
    [ProgId("DocEditorAddin.AddinModule")]
    #endregion
    public partial class AddinModule : AddinExpress.MSO.ADXAddinModule
    {
        /// <summary>
        /// Message ids passed to SendMessage and compared in AddinModule_OnSendMessage, so each
        /// needs a value distinct from the others.
        /// </summary>
        private const int BUTTONS_VISIBLE_EVENT = 1500;
        private const int BUTTONS_ENABLED_EVENT = 1501;
        private const int BUTTONS_DISABLED_EVENT = 1502;
        private const int SAVE_WORD_EVENT = 1503;
        private const int SAVE_EXCEL_EVENT = 1504;
        private const int KILL_PROCESS = 1505;

        /// <summary>
        /// Guard that is true while a send check or a card creation runs; the user commands,
        /// saveDoc and saveExcel return at once while it is set.
        /// </summary>
        private bool Lock = false;
        /// <summary>
        /// Set by InitializeConfig at startup and left null if that failed.
        /// </summary>
        private DocEditorCore core;
        /// <summary>
        /// Folder of versions downloaded through WaitingForm; adxWordEvents_DocumentBeforeClose
        /// deletes it and resets this to empty.
        /// </summary>
        private string documentsPath = "";
        private bool globalEditable = false;
        /// <summary>
        /// Carries a queued save's document and ids from saveDoc or saveExcel to the message
        /// handler, which clears it after use.
        /// </summary>
        private Dictionary<string, object> eventParameters = new Dictionary<string, object>();

        public AddinExpress.MSO.ADXExcelAppEvents adxExcelEvents;

        /// <summary>
        /// Handed to the core as CommandValue in InitializeConfig; execute reruns the create-button
        /// visibility refresh on a worker thread.
        /// </summary>
        public class ButtonsCommand : DocEditorAddin.utils.Command
        {
            private AddinModule parent;
            public ButtonsCommand() { }
            public ButtonsCommand(AddinModule parent)
            {
                this.parent = parent;
            }

            public override void execute()
            {
                AddinModule.parallelUpdateButtonsVisible();
            }
        }

        /// <summary>
        /// Visual styles are enabled before any form is created, and InitializeComponent runs
        /// before handlers are attached to the controls it creates. Both save handlers receive this
        /// module, and their after-save events route to the wsh_ and esh_ methods.
        /// </summary>
        public AddinModule()
        {
            Core.WriteLog("AddinModule Started");
            Application.EnableVisualStyles();
            InitializeComponent();
            this.AddinStartupComplete += new AddinExpress.MSO.ADXEvents_EventHandler(AddinModule_AddinStartupComplete);
            this.AddinFinalize += new AddinExpress.MSO.ADXEvents_EventHandler(AddinModule_AddinFinalize);

            // Each ribbon button and its command-bar partner call the same action method;
            // adxRibbonButton9 and adxCommandBarButton8 both create a contract.
            this.adxRibbonButton1.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(adxRibbonButton1_OnClick);
            this.adxCommandBarButton1.Click += new AddinExpress.MSO.ADXClick_EventHandler(adxCommandBarButton1_Click);
            this.adxRibbonButton2.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(adxRibbonButton2_OnClick);
            this.adxCommandBarButton2.Click += new AddinExpress.MSO.ADXClick_EventHandler(adxCommandBarButton2_Click);
            this.adxRibbonButton3.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(adxRibbonButton3_OnClick);
            this.adxCommandBarButton3.Click += new AddinExpress.MSO.ADXClick_EventHandler(adxCommandBarButton3_Click);
            this.adxRibbonButton4.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(adxRibbonButton4_OnClick);
            this.adxCommandBarButton4.Click += new AddinExpress.MSO.ADXClick_EventHandler(adxCommandBarButton4_Click);
            this.adxRibbonButton5.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(adxRibbonButton5_OnClick);
            this.adxCommandBarButton5.Click += new AddinExpress.MSO.ADXClick_EventHandler(adxCommandBarButton5_Click);
            this.adxRibbonButton6.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(adxRibbonButton6_OnClick);
            this.adxCommandBarButton6.Click += new AddinExpress.MSO.ADXClick_EventHandler(adxCommandBarButton6_Click);
            this.adxRibbonButton7.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(adxRibbonButton7_OnClick);
            this.adxCommandBarButton7.Click += new AddinExpress.MSO.ADXClick_EventHandler(adxCommandBarButton7_Click);
            this.adxRibbonButton8.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(adxRibbonButton8_OnClick);
            this.adxCommandBarButton8.Click += new AddinExpress.MSO.ADXClick_EventHandler(adxCommandBarButton8_Click);
            this.adxRibbonButton9.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(adxRibbonButton9_OnClick);
            WordSaveHandler wordSaveHandler = new WordSaveHandler(this);
            wordSaveHandler.AfterAutoSaveEvent += new WordSaveHandler.AfterSaveDelegate(wsh_AfterAutoSaveEvent);
            wordSaveHandler.AfterSaveEvent += new WordSaveHandler.AfterSaveDelegate(wsh_AfterSaveEvent);
            wordSaveHandler.AfterUiSaveEvent += new WordSaveHandler.AfterSaveDelegate(wsh_AfterUiSaveEvent);
            ExcelSaveHandler excelSaveHandler = new ExcelSaveHandler(this);
            excelSaveHandler.AfterAutoSaveEvent += new ExcelSaveHandler.AfterSaveDelegate(esh_AfterAutoSaveEvent);
            excelSaveHandler.AfterSaveEvent += new ExcelSaveHandler.AfterSaveDelegate(esh_AfterSaveEvent);
            excelSaveHandler.AfterUiSaveEvent += new ExcelSaveHandler.AfterSaveDelegate(esh_AfterUiSaveEvent);

            // Every id posted through SendMessage is dispatched in this handler.
            this.OnSendMessage += new ADXSendMessage_EventHandler(this.AddinModule_OnSendMessage);
            Core.WriteLog("AddinModule finished");
        }

        /// <summary>
        /// Builds the allowed protocols from Tls12 combined with every SecurityProtocolType value
        /// the running framework defines except Ssl3. Because the enum is read at run time, newer
        /// members are included whenever the framework has them. For example, the values
        /// SystemDefault, Ssl3, Tls, Tls11 and Tls12 give Tls | Tls11 | Tls12, since SystemDefault
        /// is zero and adds no bit.
        /// </summary>
        private void initSslProtocols()
        {
            try
            {
                //необходимо для .Net Framework 4.5
                var enumSecType = typeof(SecurityProtocolType);
                var vals = Enum.GetValues(enumSecType);
                SecurityProtocolType secTypes = SecurityProtocolType.Tls12;
                for (int i = 0; i < vals.Length; i++)
                {
                    var val = vals.GetValue(i);
                    if (SecurityProtocolType.Ssl3.Equals((SecurityProtocolType)val)) continue;
                    secTypes = secTypes | (SecurityProtocolType)val;
                }
                // The setting applies to the whole application domain, not only to this add-in's
                // own requests.
                ServicePointManager.SecurityProtocol = secTypes;
                ReminderCore.Core.WriteLog("INFO .Net version:" + Environment.Version.ToString());
                ReminderCore.Core.WriteLog("INFO Supported SecurityProtocol:" + ServicePointManager.SecurityProtocol);
            }
            catch (Exception e)
            {
                ReminderCore.Core.WriteLog("ERROR:" + e.Message);
                ReminderCore.Core.WriteLog("STACK TRACE:" + e.StackTrace);
            }
        }

        /// <summary>
        /// Same action as adxCommandBarButton6.
        /// </summary>
        private void adxRibbonButton7_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            addBarcode();
        }

        private void adxCommandBarButton6_Click(object sender)
        {
            addBarcode();
        }

        /// <summary>
        /// A failure is logged and then shown through showWSErrorMessage; adxCommandBarButton7
        /// behaves the same way.
        /// </summary>
        private void adxRibbonButton8_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            try
            {
                core.OpenPrisalio();
            }
            catch (System.Exception e)
            {
                ReminderCore.Core.WriteLog("ERROR:" + e.Message);
                ErrorMessegeHelper.showWSErrorMessage(e);
            }
        }

        private void adxCommandBarButton7_Click(object sender)
        {
            try
            {
                core.OpenPrisalio();
            }
            catch (System.Exception e)
            {
                ReminderCore.Core.WriteLog("ERROR:" + e.Message);
                ErrorMessegeHelper.showWSErrorMessage(e);
            }
        }

        /// <summary>
        /// Inserts the barcode for the active Word document at the top of the first page. The
        /// bitmap is put on the clipboard and pasted, and the document's first inline shape is
        /// converted into a floating shape near the top right. A square image becomes 77 by 77
        /// points; any other image is 55 points high and keeps its aspect ratio. The clipboard's
        /// previous content is lost. On failure, the unlicensed message is chosen when the
        /// exception text mentions an expired license.
        /// </summary>
        private void addBarcode()
        {
            if (WordApp == null) return;
            Word.Document doc = getActiveDocument();
            
            // A null bitmap leads to the error_BarcodeMissed message below.
            Bitmap barcode = core.GetBarcode(DocEditorCore.GetAttachId(doc), DocEditorCore.GetCardId(doc));
            try
            {
                if (barcode != null)
                {
                    float barCodeWidth = 0, barCodeHeight = 0;
                    Object missing = System.Reflection.Missing.Value;
                    if (barcode.Width.CompareTo(barcode.Height) == 0)
                    {
                        barCodeWidth = 77;
                        barCodeHeight = 77;
                    }
                    else
                    {
                        barCodeHeight = 55;
                        // The arithmetic is in float because barCodeHeight is float; for example,
                        // a 300 by 100 bitmap gives 55 * 300 / 100 = 165 points wide.
                        barCodeWidth = barCodeHeight * barcode.Width / barcode.Height;
                    }
                    Clipboard.Clear();
                    Clipboard.SetDataObject(barcode);
                    Object goToItem = Word.WdGoToItem.wdGoToPage;
                    Object goToDirection = Word.WdGoToDirection.wdGoToFirst;
                    Word.Range start = WordApp.ActiveWindow.Selection.GoTo(ref goToItem, ref goToDirection, ref missing, ref missing);
                    start.Paste();
                    // The collection is 1-based, and the code relies on the paste at the very
                    // start of the document making the barcode the first inline shape.
                    Word.InlineShape inlineShape = WordApp.ActiveDocument.InlineShapes[1];
                    Word.Shape shape = inlineShape.ConvertToShape();

                    shape.Width = barCodeWidth;
                    shape.Height = barCodeHeight;
                    shape.RelativeHorizontalPosition =
                        Word.WdRelativeHorizontalPosition.wdRelativeHorizontalPositionPage;
                    shape.RelativeVerticalPosition =
                        Word.WdRelativeVerticalPosition.wdRelativeVerticalPositionLine;
                    shape.WrapFormat.Type = Word.WdWrapType.wdWrapTopBottom;
                    shape.WrapFormat.Side = Word.WdWrapSideType.wdWrapRight;
                    shape.WrapFormat.DistanceTop = 2.0f; // Points
                    shape.WrapFormat.DistanceBottom = 2.0f; // Points
                    shape.WrapFormat.DistanceLeft = 2.0f; // Points
                    shape.WrapFormat.DistanceRight = 2.0f; // Points
                    // On a 595-point-wide page, a square code gets Left = 595 - 77 - 50 = 468
                    // points from the page edge, while Top is 5 points from the line.
                    shape.Left =WordApp.ActiveDocument.PageSetup.PageWidth - barCodeWidth - 50f;
                    shape.Top = 5f;
                }
                else
                {
                    ComponentResourceManager resources = new ComponentResourceManager(typeof(AddinModule));
                    MessageBox.Show(null, resources.GetString("error_BarcodeMissed"),
                        resources.GetString("dialogWindowCaption"),
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                }
            }
            catch (Exception e)
            {
                ReminderCore.Core.WriteLog(e.Message);
                string resourceKey = e.Message.Contains("license to use this application has expired") ?
                        "error_ReadOnlyCantAddBarcodeUnlicensed" : "error_ReadOnlyCantAddBarcode";
                ComponentResourceManager resources = new ComponentResourceManager(typeof(AddinModule));
                MessageBox.Show(null, resources.GetString(resourceKey),
                    resources.GetString("dialogWindowCaption"),
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
            }
        }

        private void adxRibbonButton6_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            ChooseVersion();
        }

        /// <summary>
        /// Compares the active Word document with a stored version. VersionsForm lets the user pick
        /// the version, and WaitingForm downloads it and reports the folder, which is kept in
        /// documentsPath so that closing the document can delete it. Word's CompareDocuments then
        /// shows the differences. Abort from the versions dialog shows error_NotVersion.
        /// </summary>
        private void ChooseVersion()
        {
            if (WordApp == null) return;
            Word.Document doc = getActiveDocument();
            if (doc != null)
            {
                ComponentResourceManager resources = new ComponentResourceManager(typeof(AddinModule));
                String attachId = DocEditorCore.GetAttachId(doc);
                if (!String.IsNullOrEmpty(attachId))
                {
                    VersionsForm versionsForm = new VersionsForm(attachId);
                    DialogResult result = versionsForm.ShowDialog();
                    if (result == DialogResult.OK)
                    {
                        WaitingForm waitingForm = new WaitingForm(versionsForm.SelectedAttachment, doc, documentsPath);
                        waitingForm.setInformationMessage(resources.GetString("downloadingVersion"));
                        DialogResult waitingResult = waitingForm.ShowDialog();
                        documentsPath = waitingForm.getDocumentsPath();
                        // A failed download or save closes the form with OK too, but leaves no
                        // version path.
                        if (waitingResult == DialogResult.OK && waitingForm.getVersionPath() != null)
                        {
                            // The enum types are looked up by name in the loaded Word interop
                            // assembly, and CompareDocuments is called through InvokeMember.
                            // Enum.ToObject gives the numeric arguments the enum types the call
                            // expects.
                            Type compareDestinationType = WordApp.GetType().Assembly.GetType("Microsoft.Office.Interop.Word.WdCompareDestination");
                            Type granularityType = WordApp.GetType().Assembly.GetType("Microsoft.Office.Interop.Word.WdGranularity");
                            Object missing = System.Type.Missing;
                            Object versionPath = waitingForm.getVersionPath();
                            Object readOnly = false;
                            // The twelfth positional argument of Documents.Open is its Visible
                            // parameter, so the version document opens without a window.
                            Word.Document versionDoc = WordApp.Documents.Open(ref versionPath, ref missing,
                                ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing,
                                ref missing, ref readOnly);
                            // The finally closes the version document even if the comparison
                            // throws, so it is not left open and hidden.
                            try
                            {
                                WordApp.GetType().InvokeMember(
                                    "CompareDocuments",
                                    System.Reflection.BindingFlags.InvokeMethod,
                                    null,
                                    WordApp,
                                    new Object[] { doc, versionDoc, Enum.ToObject(compareDestinationType, 0), Enum.ToObject(granularityType, 1),
                                            true, true, true, true, true, true, true, true, true, true, "", true });
                            }
                            finally
                            {
                                ((Word._Document)versionDoc).Close(ref missing, ref missing, ref missing);
                            }
                        }
                        waitingForm.Dispose();
                    }
                    else if (result == DialogResult.Abort)
                    {
                        MessageBox.Show(null, resources.GetString("error_NotVersion"),
                        resources.GetString("dialogWindowCaption"),
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    }
                    versionsForm.Dispose();
                }
            }
            // Runs on every path, including when no document is active.
            Core.ClearMemory();
        }

        /// <summary>
        /// Asks the core whether the current user may create a card of this metaclass, then runs
        /// CreateEntity or shows the given permission message. Exceptions from the permission check
        /// are shown through showWSErrorMessage, while CreateEntity handles its own errors.
        /// </summary>
        private void handleCreateCardAction(String cardMetaClassName, CoreConstants.CardTypes cardType, String errorCaptionName)
        {
            try
            {
                if (core.IsPermittedEntityCreate(cardMetaClassName))
                {
                    CreateEntity(cardType);
                }
                else
                {
                    ComponentResourceManager resources = new ComponentResourceManager(typeof(AddinModule));
                    MessageBox.Show(null, resources.GetString(errorCaptionName),
                    resources.GetString("dialogWindowCaption"),
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                }
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
                ErrorMessegeHelper.showWSErrorMessage(e);
            }

        }

        /// <summary>
        /// Each create handler passes a metaclass name, a card type and a permission message key;
        /// the metaclass names are the same keys updateButtonsVisible uses to show these buttons.
        /// </summary>
        private void adxCommandBarButton8_Click(object sender)
        {
            handleCreateCardAction(CoreConstants.CONTRACT_METACLASS_NAME, CoreConstants.CardTypes.CONTRACT, "error_PermissionCreateContract");
        }

        private void adxRibbonButton9_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            handleCreateCardAction(CoreConstants.CONTRACT_METACLASS_NAME, CoreConstants.CardTypes.CONTRACT, "error_PermissionCreateContract");
        }

        private void adxCommandBarButton5_Click(object sender)
        {
            handleCreateCardAction(CoreConstants.SIMPLE_DOC_METACLASS_NAME, CoreConstants.CardTypes.SIMPLE_DOCUMENT, "error_PermissionCreateDocument");
        }

        private void adxRibbonButton5_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            handleCreateCardAction(CoreConstants.SIMPLE_DOC_METACLASS_NAME, CoreConstants.CardTypes.SIMPLE_DOCUMENT, "error_PermissionCreateDocument");
        }

        private void adxCommandBarButton4_Click(object sender)
        {
            handleCreateCardAction(CoreConstants.TASK_METACLASS_NAME, CoreConstants.CardTypes.TASK, "error_PermissionCreateTask");
        }

        private void adxRibbonButton4_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            handleCreateCardAction(CoreConstants.TASK_METACLASS_NAME, CoreConstants.CardTypes.TASK, "error_PermissionCreateTask");
        }

        private void adxCommandBarButton1_Click(object sender)
        {
            SaveAsCurrentVersion();
        }

        private void adxCommandBarButton2_Click(object sender)
        {
            SaveAsNewAttachment();
        }

        private void adxCommandBarButton3_Click(object sender)
        {
            // Same as adxRibbonButton2: only OK starts the status reload.
            if (new PropertyForm().ShowDialog() == DialogResult.OK)
            {
                reloadThesisButtonsStatusesAndUpdateButtonsEnabled();
            }
        }

        /// <summary>
        /// Runs two collect-and-wait rounds. The first collection queues the finalizers of
        /// unreachable COM wrappers and the wait runs them. The second collection reclaims what
        /// those finalizers let go, so the add-in's references to the closing document are dropped.
        /// </summary>
        private void OnDocumentClosed()
        {
            Core.WriteLog("OnDocumentClosed Started");

            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Core.WriteLog("OnDocumentClosed finished");
        }
    }
}
