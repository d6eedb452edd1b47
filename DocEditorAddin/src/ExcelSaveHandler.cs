/*
 * Sends Excel workbooks that carry a card id or attachment id, either after Excel saves them or
 * when the static CheckExcel methods are called directly. The BeforeSave handler either starts a
 * worker thread that waits for the save to finish and raises one of three events, or, when
 * isBeforeClose is set, runs CheckExcel synchronously under saveLock. CheckExcel sends a copy as a
 * new attachment or a new version after asking the user through SendForm and AttachmentNameForm.
 * CheckExcelByCardId sends a copy to a card and writes the returned string back into the workbook
 * as a custom property. The static flags isBeforeClose and WordSaveHandler.isMissedBeforeSave are
 * shared with callers and steer which path the next BeforeSave event takes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using AddinExpress.MSO;
using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.Office.Core;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using DocEditorAddin.utils;
using ReminderCore;
using Core = ReminderCore.Core;

namespace DocEditorAddin
{
    /// <summary>
    /// Watches Excel's WorkbookBeforeSave event and uploads linked workbooks after they are saved.
    /// The static CheckExcel methods read addinModule, so an instance must be constructed before they
    /// are called.
    /// </summary>
    class ExcelSaveHandler
    {
        /// <summary>
        /// Shared by all three events; the failure paths pass a null workbook with
        /// isRetryAfterError true, otherwise the saved workbook with false.
        /// </summary>
        public delegate void AfterSaveDelegate(Excel.Workbook workbook, String cardId, String attachId, Boolean isRetryAfterError);
        /// <summary>
        /// Raised once a save made with SaveAsUI set reports Saved.
        /// </summary>
        public event AfterSaveDelegate AfterUiSaveEvent;
        /// <summary>
        /// Raised after a non-UI save when the workbook still reports unsaved once the wait ends.
        /// </summary>
        public event AfterSaveDelegate AfterAutoSaveEvent;
        /// <summary>
        /// Raised after a non-UI save that completed, and with a null workbook when raising either
        /// non-UI event threw.
        /// </summary>
        public event AfterSaveDelegate AfterSaveEvent;

        /// <summary>
        /// When true, the next BeforeSave for a linked, unsaved workbook sends it synchronously
        /// through CheckExcel instead of waiting on a thread; the handler resets it on that path.
        /// </summary>
        public static bool isBeforeClose = false;
        
        /// <summary>
        /// While true, every BeforeSave is dropped by the handler's first check.
        /// </summary>
        private bool saveLock = false;

        private bool preserveBackgroundSave;


        /// <summary>
        /// Static so the static CheckExcel methods can reach it; each new instance overwrites it
        /// and adds another event subscription.
        /// </summary>
        private static AddinModule addinModule;

        public ExcelSaveHandler(AddinModule addinModule)
        {
            ExcelSaveHandler.addinModule = addinModule;
            addinModule.adxExcelEvents.WorkbookBeforeSave += new ADXHostBeforeSave_EventHandler(adxExcelEvents_WorkbookBeforeSave);
        }

        public static bool isMissedBeforeSave = false;

        /// <summary>
        /// Acts on Excel's active workbook, not on one taken from the event args.
        /// </summary>
        private void adxExcelEvents_WorkbookBeforeSave(object sender, ADXHostBeforeSaveEventArgs e)
        {
            Excel.Workbook workbook = getActiveWorkbook(addinModule.ExcelApp);
            // Early exits: no open workbooks, no active workbook (getActiveWorkbook returns null
            // on a COMException), nothing unsaved, or a save raised from inside the synchronous
            // send.
            if (addinModule.ExcelApp.Workbooks.Count == 0 || workbook == null || workbook.Saved || saveLock)
                return;

            // A pending skip flag, set by CheckExcelByCardId before its follow-up save, swallows
            // exactly this one event and is cleared.
            if (WordSaveHandler.isMissedBeforeSave)
            {
                WordSaveHandler.isMissedBeforeSave = false;
                return;
            }

            String cardId = DocEditorCore.GetCardId(workbook);
            String attachId = DocEditorCore.GetAttachId(workbook);

            // A workbook with neither id is not linked and is left alone; either id alone is
            // enough to continue.
            if (String.IsNullOrEmpty(cardId) && String.IsNullOrEmpty(attachId))
                return;

            Boolean UiSave = e.SaveAsUI;
            
            if (!isBeforeClose)
            {
                // Waiting must happen off this thread: the save itself runs only after this
                // handler returns, so Saved cannot become true while it is still executing.
                ThreadStart work = delegate { Handle_WaitForAfterSave(workbook, cardId, attachId, UiSave); };
                new Thread(work).Start();
            }
            else
            {
                // Reset before anything else, so one setting of the flag governs only one save
                // even if the send below throws.
                isBeforeClose = false;

                if (addinModule.ExcelApp == null || (addinModule.ExcelApp != null && addinModule.ExcelApp.Workbooks.Count == 0))
                {
                    return;
                }

                try
                {
                    try
                    {
                        try
                        {
                            // Must be set before CheckExcel, because CheckExcel may call
                            // workbook.Save() and raise this event again.
                            saveLock = true;
                            // doNotAskVisible true with SendMode.N means SendForm may be shown and
                            // its SaveAsNew answer picks new attachment versus new version.
                            CheckExcel(workbook, true, WordSaveHandler.SendMode.N);
                        }
                        catch (Exception ex)
                        {
                            ReminderCore.Core.WriteLog("ERROR:" + ex.Message);
                            ReminderCore.Core.WriteLog("STACK TRACE:" + ex.StackTrace);
                            // Rethrown after logging so the outer catch shows the failed-send
                            // message; the finally between them clears saveLock first.
                            throw;
                        }
                    }
                    finally
                    {
                        saveLock = false;
                    }
                }
                catch (Exception ex)
                {
                    ComponentResourceManager resources = new ComponentResourceManager(typeof(AddinModule));
                    MessageBox.Show(null, resources.GetString("error_FailedSend"), resources.GetString("dialogWindowCaption"), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    ReminderCore.Core.WriteLog("ERROR: " + ex.Message);
                    if (Core.GetInstance(null).Config.IsLog)
                    {
                        ReminderCore.Core.WriteLog("TRACE: " + ex.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread. An exception while waiting ends it without raising anything;
        /// afterwards it raises at most one event, plus a fallback call with a null workbook if
        /// raising that event throws.
        /// </summary>
        private void Handle_WaitForAfterSave(Excel.Workbook workbook, string cardId, string attachId, bool UiSave)
        {
            try
            {
                if (UiSave)
                {
                    // For a dialog save, keeps polling while COM calls on the workbook throw; this
                    // loop has no time limit.
                    while (isBusy(workbook))
                        Thread.Sleep(1);
                }
                // Polls every millisecond until the workbook reports Saved. A save that was cancelled
                // or failed never does, so the wait gives up after five seconds.
                DateTime end = DateTime.UtcNow.AddSeconds(5);
                while (!workbook.Saved && DateTime.UtcNow < end)
                    Thread.Sleep(1);
            }
            catch (Exception ex)
            {
                Core.WriteLog("ERROR:" + ex.Message);
                Core.WriteLog("STACK TRACE:" + ex.StackTrace);
                return;
            }
            try
            {
                if (UiSave)
                {
                    try
                    {
                        // A dialog save still unsaved after the five-second wait raises no event
                        // at all.
                        if (workbook.Saved)
                            AfterUiSaveEvent(workbook, cardId, attachId, false);
                    }
                    catch (Exception ex)
                    {
                        Core.WriteLog("ERROR:" + ex.Message);
                        Core.WriteLog("STACK TRACE:" + ex.StackTrace);
                        AfterUiSaveEvent(null, cardId, attachId, true);
                    }
                }
                else
                {
                    try
                    {
                        // Saved can turn false again if the workbook is edited after the wait loop
                        // ends; that case, like a save that never completed, is reported as an
                        // auto-save.
                        if (!workbook.Saved)
                            AfterAutoSaveEvent(workbook, cardId, attachId, false);
                        else
                            AfterSaveEvent(workbook, cardId, attachId, false);
                    }
                    catch (Exception ex)
                    {
                        Core.WriteLog("ERROR:" + ex.Message);
                        Core.WriteLog("STACK TRACE:" + ex.StackTrace);
                        AfterSaveEvent(null, cardId, attachId, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Core.WriteLog("ERROR:" + ex.Message);
                Core.WriteLog("STACK TRACE:" + ex.StackTrace);
            }
        }
        
        /// <summary>
        /// Probes the workbook with a COM property read; any exception counts as busy and is
        /// logged, so a long wait writes one log entry per poll.
        /// </summary>
        private bool isBusy(Excel.Workbook oWorkbook)
        {
            try
            {
                Excel.Application app = oWorkbook.Application;
                return false;
            }
            catch (Exception ex)
            {
                Core.WriteLog("ERROR:" + ex.Message);
                Core.WriteLog("STACK TRACE:" + ex.StackTrace);
                return true;
            }
        }

        /// <summary>
        /// Returns null, after logging, when reading ActiveWorkbook raises a COMException; other
        /// exceptions reach the caller.
        /// </summary>
        private Excel.Workbook getActiveWorkbook(Excel._Application app)
        {
            try
            {
                return app.ActiveWorkbook;
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                Core.WriteLog("TRACE: " + e.Message);
                Core.WriteLog("TRACE: " + e.StackTrace);
            }
            return null;
        }
        
        /// <summary>
        /// Reads the attach id from the workbook itself and delegates; does nothing without an
        /// Excel app or a workbook.
        /// </summary>
        public static void CheckExcel(Excel._Workbook workbook, Boolean doNotAskVisible, WordSaveHandler.SendMode sendMode)
        {
            if (addinModule.ExcelApp == null || workbook == null) return;
            
            String attachId = DocEditorCore.GetAttachId(workbook);

            CheckExcel(workbook, attachId, doNotAskVisible, sendMode);
        }

        /// <summary>
        /// Sends a copy of the saved workbook for attachId as a new version or a new attachment. An
        /// empty attachId or a read-only active workbook does nothing; a finished task only gets a
        /// message.
        /// </summary>
        public static void CheckExcel(Excel._Workbook workbook, string attachId, bool doNotAskVisible, WordSaveHandler.SendMode sendMode)
        {
            if (addinModule.ExcelApp == null || workbook == null) return;

            // Read-only is checked on the active workbook, not on the one passed in.
            if (!String.IsNullOrEmpty(attachId) && !addinModule.ExcelApp.ActiveWorkbook.ReadOnly)
            {
                DocEditorCore core = (DocEditorCore)DocEditorCore.GetInstance(null);
                ComponentResourceManager resources = new ComponentResourceManager(typeof(AddinModule));
                
                if (!core.IsTaskFinished(attachId, null))
                {
                    // When non-null it must hold both ADD_ATTACH_VERSION and ADD_ATTACH, because
                    // the indexer throws KeyNotFoundException on a missing key; null skips the
                    // dialog and both permission checks.
                    Dictionary<string, bool> statuses = core.GetStatuses(attachId);

                    // Created even when not shown, because isNew below may read its SaveAsNew.
                    SendForm sendForm = new SendForm(doNotAskVisible, statuses);
                    // The dialog appears only if adding a version or an attachment is allowed,
                    // DO_NOT_ASK is not set and the caller permits asking.
                    if (statuses != null
                            && (statuses[Core.ADD_ATTACH_VERSION] || statuses[Core.ADD_ATTACH])
                            && !Properties.Settings.Default.DO_NOT_ASK
                            && doNotAskVisible)
                    {
                        DialogResult result = sendForm.ShowDialog();
                        if (result == DialogResult.Cancel)
                        {
                            sendForm.Dispose();
                            return;
                        }
                    }
                    
                    // The conditional binds looser than &&: with DO_NOT_ASK set, doNotAskVisible
                    // false and mode N, the stored SAVE_AS_NEW decides; otherwise mode N uses the
                    // form's SaveAsNew, mode T always means new and any other mode means a new
                    // version.
                    bool isNew = Properties.Settings.Default.DO_NOT_ASK && (!doNotAskVisible) && WordSaveHandler.SendMode.N.Equals(sendMode) ? Properties.Settings.Default.SAVE_AS_NEW
                                          : (WordSaveHandler.SendMode.N.Equals(sendMode) ? sendForm.SaveAsNew : (WordSaveHandler.SendMode.T.Equals(sendMode) ? true : false));
                    
                    String attachName;
                    if (isNew)
                    {
                        AttachmentNameForm attachmentNameForm = new AttachmentNameForm(core.GetAttachmentName(attachId));
                        DialogResult result = attachmentNameForm.ShowDialog();
                        if (result == DialogResult.Cancel)
                        {
                            attachmentNameForm.Dispose();
                            sendForm.Dispose();
                            return;
                        }
                        // The typed name gets the workbook's extension, so "Report" for
                        // Budget.xlsx is sent as Report.xlsx.
                        attachName = attachmentNameForm.getAttachmentName() + Path.GetExtension(workbook.Name);
                        attachmentNameForm.Dispose();
                    }
                    else
                    {
                        attachName = workbook.Name;
                    }

                    if (!sendForm.IsDisposed)
                        sendForm.Dispose();

                    string filePath = workbook.FullName;
                    
                    // Clearing isBeforeClose first means the BeforeSave this Save() raises, unless
                    // saveLock blocks it, takes the worker-thread path instead of calling
                    // CheckExcel again.
                    if (!workbook.Saved)
                    {
                        isBeforeClose = false;
                        workbook.Save();
                    }
                    
                    // Permission checks run after the local save, so a refused send still leaves
                    // the workbook saved; the refusal message shows only when doNotAskVisible is
                    // false.
                    if (statuses != null && !statuses[Core.ADD_ATTACH_VERSION] && !isNew)
                    {
                        if (!doNotAskVisible)
                        {
                            MessageBox.Show(null, resources.GetString("warning_CantAddVersion"), resources.GetString("dialogWindowCaption"), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        }
                        return;
                    }
                    if (statuses != null && !statuses[Core.ADD_ATTACH] && isNew)
                    {
                        if (!doNotAskVisible)
                        {
                            MessageBox.Show(null, resources.GetString("creationOfNewAttachmentFromCurrentDisabled"), resources.GetString("dialogWindowCaption"), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        }
                        return;
                    }

                    // The copy goes to the temp directory as the workbook name plus .temp, e.g.
                    // Budget.xlsx.temp; clearing read-only first lets the overwriting copy succeed
                    // over a leftover read-only file.
                    String  tempfile = System.IO.Path.GetTempPath() + workbook.Name + ".temp";
                    FileAttributeHelper.removeReadOnlyAttr(tempfile);
                    System.IO.File.Copy(filePath, tempfile, true);

                    // The stream reads the copy, not the file Excel has open; the finally closes
                    // it and deletes the copy whatever SendFile does.
                    FileStream fileToSend = System.IO.File.OpenRead(tempfile);

                    Boolean isError = false;
                    Boolean? sendResult = null;
                    try
                    {
                        // null counts as a failure with no message here, false shows the
                        // failed-send message, true counts as success.
                        sendResult = SenderHelper.SendFile(attachName, attachId, fileToSend, isNew);
                        if (sendResult == null)
                        {
                            isError = true;
                        }
                        else if (!(bool)sendResult)
                        {
                            MessageBox.Show(null, resources.GetString("error_FailedSend"), resources.GetString("dialogWindowCaption"), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                            isError = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(null, resources.GetString("error_FailedSend"), resources.GetString("dialogWindowCaption"), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        ReminderCore.Core.WriteLog("ERROR: " + ex.Message);
                        if (core.Config.IsLog){
                            ReminderCore.Core.WriteLog("TRACE: " + ex.StackTrace);
                        }
                        isError = true;
                    }
                    finally
                    {
                        if (fileToSend != null)
                            fileToSend.Close();
                        FileAttributeHelper.removeReadOnlyAttr(tempfile);
                        System.IO.File.Delete(tempfile);
                    }
                    
                    if (!isError)
                        MessageBox.Show(null, resources.GetString("info_SendSuccessful"), resources.GetString("dialogWindowCaption"), MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                    
                    ReminderCore.Core.ClearMemory();
                }
                else
                {
                    MessageBox.Show(null, resources.GetString("task_finished"), resources.GetString("dialogWindowCaption"), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                }
            }
        }

        /// <summary>
        /// Reads the card id from the workbook and delegates; same early exit as CheckExcel.
        /// </summary>
        public static void CheckExcelByCardId(Excel._Workbook workbook)
        {
            if (addinModule.ExcelApp == null || workbook == null) return;

            String cardId = DocEditorCore.GetCardId(workbook);

            CheckExcelByCardId(workbook, cardId);
        }

        /// <summary>
        /// Sends a copy to a card: no SendForm, no name prompt and no permission dictionary.
        /// SendFile's string result is null or contains ERROR on failure, and is stored in the
        /// workbook otherwise.
        /// </summary>
        public static void CheckExcelByCardId(Excel._Workbook workbook, String cardId)
        {
            if (addinModule.ExcelApp == null || workbook == null) return;

            if (!"".Equals(cardId) && !addinModule.ExcelApp.ActiveWorkbook.ReadOnly)
            {
                DocEditorCore core = (DocEditorCore)DocEditorCore.GetInstance(null);

                ComponentResourceManager resources = new ComponentResourceManager(typeof(AddinModule));
                if (!core.IsTaskFinished(null, cardId))
                {
                    string filePath = workbook.FullName;
                    bool isError = false;    
                    string result;

                    if (!workbook.Saved)
                    {
                        isBeforeClose = false;
                        workbook.Save();
                    }
                        
                    String tempfile = System.IO.Path.GetTempPath() + workbook.Name + ".temp";
                    FileAttributeHelper.removeReadOnlyAttr(tempfile);
                    System.IO.File.Copy(filePath, tempfile, true);

                    FileStream fileToSend = System.IO.File.OpenRead(tempfile);

                    try
                    {
                        result = SenderHelper.SendFile(cardId, fileToSend, workbook.Name);
                        if (result == null)
                        {
                            isError = true;
                        }
                        else if (result.Contains("ERROR"))
                        {
                            MessageBox.Show(null, resources.GetString("error_FailedSend"), resources.GetString("dialogWindowCaption"), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                            isError = true;
                        }
                        if (!isError)
                        {
                            DocEditorCore.SetCustomProperty(workbook, "prisalio_attach_id", result);
                            // Forced false so the BeforeSave handler gets past its Saved check and
                            // consumes the skip flag set next; left true, the flag would stay set
                            // and swallow a later real save.
                            workbook.Saved = false;
                            // Makes the handler ignore exactly the BeforeSave raised by the Save()
                            // below, so this follow-up save starts no second send or wait thread.
                            WordSaveHandler.isMissedBeforeSave = true;
                            workbook.Save();
                        }
                    }
                    catch (Exception ex)
                    {
                        // A message containing 500 gets its own text; any other exception,
                        // including one from the follow-up Save(), shows the generic failed-send
                        // text.
                        if (ex.Message.Contains("500"))
                        {
                            MessageBox.Show(null, resources.GetString("error_500"), resources.GetString("dialogWindowCaption"), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        }
                        else
                        {
                            MessageBox.Show(null, resources.GetString("error_FailedSend"), resources.GetString("dialogWindowCaption"), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        }
                        Core.WriteLog("ERROR: " + ex.Message);
                        if (Core.GetInstance(null).Config.IsLog)
                        {
                            Core.WriteLog("TRACE: " + ex.StackTrace);
                        }
                        isError = true;
                    }
                    finally
                    {
                        if (fileToSend != null)
                            fileToSend.Close();

                        FileAttributeHelper.removeReadOnlyAttr(tempfile);
                        System.IO.File.Delete(tempfile);
                    }

                    if (!isError)
                        MessageBox.Show(null, resources.GetString("info_SendSuccessful"), resources.GetString("dialogWindowCaption"), MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                    
                    ReminderCore.Core.ClearMemory();
                }
                else
                {
                    MessageBox.Show(null, resources.GetString("task_finished"), resources.GetString("dialogWindowCaption"), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                }
            }
        }
    }
}
