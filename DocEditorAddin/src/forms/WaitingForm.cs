using System;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using System.Net;
using Microsoft.Office.Interop.Word;
using ReminderCore;
using DocEditorAddin.utils;

namespace DocEditorAddin.forms
{
	/// <summary>
	/// Progress dialog that downloads the version of the attachment into a local folder, then waits
	/// until that file is no longer locked. The caller reads the result through getVersionPath.
	/// </summary>
	public class WaitingForm : Form
	{
        private ProgressBar progressBar;
        private Label informationMessage;
        private Button cancelButton;
        private Label percentLoading;
        private string fileId;
        private long fileSize;
        private _Document doc;
        private Attachment attachment;
        private string documentsPath;
        private string versionPath;
        private System.ComponentModel.IContainer components = null;
        private BackgroundWorker downloadWorker = new BackgroundWorker();

        public WaitingForm(Attachment attachment, _Document doc, string documentsPath)
		{
			InitializeComponent();
            cancelButton.Click += new EventHandler(Button_Cancel);
            downloadWorker.DoWork += new DoWorkEventHandler(downloadWorker_DoWork);
            downloadWorker.ProgressChanged += new ProgressChangedEventHandler(downloadWorker_ProgressChanged);
            downloadWorker.WorkerReportsProgress = true;
            // The download starts only once the form is shown, so progress reports always have a
            // visible form to update.
            this.Shown += new System.EventHandler(WaitingForm_Shown);
            this.attachment = attachment;
            this.doc = doc;
            this.documentsPath = documentsPath;

            fileId = attachment.FileId;
            // Size of the local open document, used as a fallback divisor when the server sends no
            // Content-Length.
            fileSize = new System.IO.FileInfo(doc.FullName).Length;
		}

        private void WaitingForm_Shown(object sender, System.EventArgs e)
        {
            // Start the time-consuming operation.
            downloadWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Обработка нажатия кнопки закрыть
        /// </summary>
        private void Button_Cancel(object sender, EventArgs e)
        {
            // Setting DialogResult on a modal form closes it as well; Close is called anyway.
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Текст уведомления пользователя об операции.
        /// </summary>
        public void setInformationMessage(string value)
        {
            informationMessage.Text = value;
        }

        /// <summary>
        /// Получаем файл с сервера и пишем его в MemoryStream
        /// </summary>
        private void downloadWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            DocEditorCore core = (DocEditorCore)DocEditorCore.GetInstance(null);
            MemoryStream ms = null;
            try
            {
                Stream stream = null;
                if (!core.Connect()) return;
                HttpWebResponse webResponse = null;

                try
                {
                    string url = core.getFileDownloadUrl(this.fileId);
                    webResponse = WebHelpers.GetForm(url, "Reminder");
                    stream = webResponse.GetResponseStream();
                    // ContentLength is -1 when the server sends no length, so the local file size
                    // stands in for it below.
                    long totalSize = webResponse.ContentLength;

                    if (this.fileSize > 0 && totalSize <= 0)
                    {
                        totalSize = this.fileSize;
                    }

                    // Bytes read so far; the percentage below is worked out from it.
                    Int64 bytesRead = 0;
                    ms = new MemoryStream();

                    byte[] buffer = new byte[256];
                    int n = stream.Read(buffer, 0, buffer.Length);
                    while (n > 0)
                    {
                        bytesRead += n;
                        ms.Write(buffer, 0, n);
                        n = stream.Read(buffer, 0, buffer.Length);
                        // Integer math, e.g. 512 of 2048 bytes gives 25. If both sizes are zero
                        // this divides by zero; that exception ends up in the catch below and
                        // nothing is saved.
                        Int64 percent = bytesRead * 100 / totalSize;
                        // Clamped because the local fallback size can differ from the server file,
                        // which would push the ratio outside 0..100.
                        if (percent < 0) percent = 0;
                        if (percent > 100) percent = 100;
                        downloadWorker.ReportProgress((int)percent);
                    }
                    // Rewound so saveAndCheckVersion reads the buffer from the start.
                    ms.Position = 0;
                }
                catch (Exception ex)
                {
                    ReminderCore.Core.WriteLog("ERROR: " + ex.Message);
                    if (core.Config.IsLog)
                    {
                        ReminderCore.Core.WriteLog("TRACE: " + ex.StackTrace);
                    }
                    // A download broken off midway is not saved as the version.
                    ms = null;
                }
                finally
                {
                    if (stream != null) stream.Close();
                    if (webResponse != null) webResponse.Close();
                }
            }
            catch (Exception ex)
            {
                ReminderCore.Core.WriteLog("ERROR:" + ex.Message);
                ReminderCore.Core.WriteLog("STACK TRACE:" + ex.StackTrace);
            }
            finally
            {
                // Disconnect runs even when Connect failed; in that case ms stays null and nothing
                // is saved.
                core.Disconnect();
            }
            // Runs on the worker thread, so the unlock waits below never block the UI thread.
            saveAndCheckVersion(ms, core);
           
            // The form closes with OK even when the download or save failed; callers tell these
            // apart by getVersionPath returning null. It is closed on its own (UI) thread.
            this.Invoke((MethodInvoker)delegate
            {
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
                this.Close();
            });
        }

        /// <summary>
        /// Метод сохраняет скаченный файл версии в папку документов
        /// и ожидает, пока файл не будет разблокирован.
        /// </summary>
        /// <param name="ms">MemoryStream с файлом в нём</param>
        /// <param name="core">Ядро для логирования.</param>
        protected void saveAndCheckVersion(MemoryStream ms, DocEditorCore core)
        {
            // Messages come from the AddinModule resources, not from this form.
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AddinModule));
            if (ms != null)
            {
                string path = this.doc.Path;
                string filename = this.doc.Name;
                int dotIndex = filename.LastIndexOf(".");
                // Extension including the dot, e.g. "report.docx" gives ".docx"; a name without a
                // dot gives none.
                string extension = dotIndex < 0 ? "" : filename.Substring(dotIndex, filename.Length - dotIndex);
                //если каталог не существует,
                //то он создастся,
                //если существует,
                //просто получит на него ссылку
                if (string.IsNullOrEmpty(documentsPath))
                {
                    documentsPath = path + "\\" + fileId;
                    Directory.CreateDirectory(documentsPath);
                }
                FileStream versionFile = null;
                try
                {
                    // Path like "<documentsPath>\Version_3.docx"; the same version number always
                    // maps to the same file, which is why an open copy must be waited on.
                    versionPath = this.documentsPath + "\\Version_" + attachment.Version + extension;
                    if (FileAttributeHelper.isFileBlocked(versionPath))
                    {
                        // 101 is a sentinel outside the 0..100 range; downloadWorker_ProgressChanged
                        // shows the "waiting for unlock" text instead of moving the bar.
                        downloadWorker.ReportProgress(101);
                        System.Threading.Thread.Sleep(500);
                        // Polls every 500 ms with no timeout, so this waits as long as another
                        // process holds the file.
                        while (FileAttributeHelper.isFileBlocked(versionPath))
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                    }
                    versionFile = File.Create(this.versionPath);
                    //считываем MemoryStream и пишем в файл, чтоб переменные освободить и освоить памяти не досталось
                    byte[] buffer = new byte[256];
                    int n = ms.Read(buffer, 0, buffer.Length);
                    while (n > 0)
                    {
                        versionFile.Write(buffer, 0, n);
                        n = ms.Read(buffer, 0, buffer.Length);
                    }
                    versionFile.Flush();
                }
                catch (Exception ex)
                {
                    // A null versionPath is the failure signal read by getVersionPath.
                    versionPath = null;
                    ReminderCore.Core.WriteLog("ERROR: " + ex.Message);
                    if (core.Config.IsLog)
                    {
                        ReminderCore.Core.WriteLog("TRACE: " + ex.StackTrace);
                    }
                }
                finally
                {
                    if (versionFile != null) versionFile.Close();
                    // ms is always closed here, so it cannot be reused after this call.
                    ms.Close();
                }
                if (this.versionPath != null)
                {
                    try
                    {
                        // Checks again after writing, so the method returns only once no other
                        // process holds the new file.
                        if (FileAttributeHelper.isFileBlocked(versionPath))
                        {
                            downloadWorker.ReportProgress(101);
                            System.Threading.Thread.Sleep(500);
                            while (FileAttributeHelper.isFileBlocked(versionPath))
                            {
                                System.Threading.Thread.Sleep(500);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ReminderCore.Core.WriteLog("ERROR:" + ex.Message);
                        ReminderCore.Core.WriteLog("STACK TRACE:" + ex.StackTrace);
                        System.Windows.Forms.MessageBox.Show(null,
                            resources.GetString("error_DoNotCompare"),
                            resources.GetString("dialogWindowCaption"),
                            System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Asterisk,
                            System.Windows.Forms.MessageBoxDefaultButton.Button1);
                    }
                }
            }
        }

        /// <summary>
        /// Обработчик для назначения хода в прогрессбаре и label % загрузки файла.
        /// </summary>
        private void downloadWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Must return before touching the bar: ProgressBar.Value throws for 101, above its
            // default Maximum of 100.
            if (e.ProgressPercentage == 101)
            {
                ComponentResourceManager resources = new ComponentResourceManager(typeof(AddinModule));
                setInformationMessage(resources.GetString("WaitingUnlock"));
                return;
            }
            this.progressBar.Value = e.ProgressPercentage;
            this.percentLoading.Text = progressBar.Value + "%";
        }

        /// <summary>
        /// Путь к скаченному файлу
        /// </summary>
        public string getVersionPath()
        {
            // Null until a version was saved successfully, and after any write failure.
            return this.versionPath;
        }

        /// <summary>
        /// Папка скаченных версий (создаётся при первой загрузке)
        /// </summary>
        public string getDocumentsPath()
        {
            return this.documentsPath;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WaitingForm));
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.informationMessage = new System.Windows.Forms.Label();
            this.cancelButton = new System.Windows.Forms.Button();
            this.percentLoading = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // progressBar
            // 
            resources.ApplyResources(this.progressBar, "progressBar");
            this.progressBar.Name = "progressBar";
            // 
            // informationMessage
            // 
            resources.ApplyResources(this.informationMessage, "informationMessage");
            this.informationMessage.Name = "informationMessage";
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // percentLoading
            // 
            resources.ApplyResources(this.percentLoading, "percentLoading");
            this.percentLoading.Name = "percentLoading";
            // 
            // WaitingForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.percentLoading);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.informationMessage);
            this.Controls.Add(this.progressBar);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WaitingForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion
    }
}
