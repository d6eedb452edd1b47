/*
 * Extends the shared Core with operations for an Office document editor. It reads and writes
 * custom properties on Word and Excel documents, and finds a document's attachment id from its
 * file name or a property. It also uploads file content to the web service with HTTP POST, creates
 * tasks and cards through multipart posts, and loads attachment versions, file downloads,
 * barcodes, permissions and allowed card types. Most network methods follow one pattern: Connect,
 * check the inherited sessionId, call the service, log any exception, and Disconnect in finally.
 * Failures mostly become false, null, an empty list or the text "ERROR", while the two permission
 * checks pass exceptions on to the caller.
 */
using DocEditorAddin.utils;
using ReminderCore;
using ReminderCore.thesis;
using ReminderCore.utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Office.Core;
using Excel = Microsoft.Office.Interop.Excel;
using Word = Microsoft.Office.Interop.Word;


namespace DocEditorAddin
{
    /// <summary>
    /// One instance is kept in the inherited static core field and handed out by GetInstance.
    /// Connection settings come from the inherited config, and the session comes from sessionId,
    /// which Connect and Disconnect manage.
    /// </summary>
    public class DocEditorCore : Core
    {
        public static String NAME = "DocEditorCore";
        /// <summary>
        /// Composite format used by GetAttachment for the creation time: two-digit day and month, a
        /// four-digit year, then 24-hour hours and minutes. The space after the colon is literal
        /// text, so every formatted value begins with a space.
        /// </summary>
        private static String FORMAT_TIME = "{0: dd.MM.yyyy HH:mm}";

        /// <summary>
        /// SaveConfig(true) executes this command, so it must be assigned through CommandValue
        /// before a save that refreshes the UI.
        /// </summary>
        Command commandValue;

        /// <summary>
        /// Adds no state of its own; the config goes straight to Core.
        /// </summary>
        public DocEditorCore(CoreConfig config)
            : base(config)
        {
        }

        /// <summary>
        /// Взять экземпляр класса
        /// </summary>
        /// <returns></returns>
        public static Core GetInstance(CoreConfig config)
        {
            // The config is used only on the first call, while core is still null. After that,
            // whatever instance core holds is returned and the argument is ignored, which is why
            // SendFile can call Core.GetInstance(null).
            if (core == null)
            {
                // A first call without a config fails, because there is nothing to build the
                // instance from.
                if (config == null) throw new Exception("Config is null");
                core = new DocEditorCore(config);
            }
            return core;
        }

        public Command CommandValue
        {
            get { return commandValue; }
            set { commandValue = value; }
        }
        #region Работа со встроенными свойствами документа
        /// <summary>
        /// A null workbook gives null. A missing card-id property also gives null, because
        /// GetCustomProperty returns null when nothing matches.
        /// </summary>
        public static String GetCardId(Excel._Workbook document)
        {
            if (document == null) return null;
            // The as cast yields null if the COM object does not convert, and GetCustomProperty
            // treats a null collection as "not found".
            var properties = document.CustomDocumentProperties as DocumentProperties;
            return GetCustomProperty(properties, "prisalio_card_id");
        }

        /// <summary>
        /// Same lookup as the Excel overload, for Word documents.
        /// </summary>
        public static String GetCardId(Word._Document document)
        {
            if (document == null) return null;
            var properties = document.CustomDocumentProperties as DocumentProperties;
            return GetCustomProperty(properties, "prisalio_card_id");
        }

        /// <summary>
        /// Updates the property in place when one with this exact name exists. Otherwise it adds a
        /// string property with LinkToContent false. Unlike the getters, there is no null check on
        /// the document, so the caller must pass one.
        /// </summary>
        public static void SetCustomProperty(Excel._Workbook document, string name, string value)
        {
            var properties = document.CustomDocumentProperties as DocumentProperties;
            if (!updateCustomProperty(properties, name, value))
            {
                properties.Add(name, false, MsoDocProperties.msoPropertyTypeString, value);
            }
        }

        /// <summary>
        /// Word counterpart of the Excel setter, with the same update-or-add order.
        /// </summary>
        public static void SetCustomProperty(Word._Document document, string name, string value)
        {
            var properties = document.CustomDocumentProperties as DocumentProperties;
            if (!updateCustomProperty(properties, name, value))
            {
                properties.Add(name, false, MsoDocProperties.msoPropertyTypeString, value);
            }
        }
        #endregion

        #region File Info   
        /// <summary>
        /// A null workbook gives null. For example, a name made of a 36-character id followed by
        /// ".xlsx" returns that id, while a name like "report.xlsx" falls back to the custom
        /// property.
        /// </summary>
        public static String GetAttachId(Excel._Workbook document)
        {
            if (document == null) return null;
            var properties = document.CustomDocumentProperties as DocumentProperties;

            // The id parsed from the file name takes precedence. The "prisalio_attach_id" custom
            // property is used only when the name does not start with a GUID-shaped prefix.
            string fileId = GetFileId(document.Name);
            //Если не смогли его получить по регекспу, то пробуем взять из СП
            return String.IsNullOrEmpty(fileId) ? GetCustomProperty(properties, "prisalio_attach_id") : fileId;
        }

        /// <summary>
        /// Word counterpart of the Excel overload, with the same name-first precedence and property
        /// fallback.
        /// </summary>
        public static String GetAttachId(Word._Document document)
        {
            if (document == null) return null;
            var properties = document.CustomDocumentProperties as DocumentProperties;

            string fileId = GetFileId(document.Name);
            //Если не смогли его получить по регекспу, то пробуем взять из СП
            return String.IsNullOrEmpty(fileId) ? GetCustomProperty(properties, "prisalio_attach_id") : fileId;

        }

        /// <summary>
        /// Scans the collection in order and returns the first property whose name matches with
        /// case-sensitive Equals, converting its value with ToString. A null collection or no match
        /// gives null.
        /// </summary>
        public static String GetCustomProperty(DocumentProperties docprops, string propName)
        {
            if (docprops != null)
            {
                DocumentProperty docProperty;
                // Each item of the COM collection is cast to DocumentProperty so that Name and
                // Value can be read.
                foreach (Object item in docprops)
                {
                    docProperty = (DocumentProperty)item;

                    if (docProperty.Name.Equals(propName))
                    {
                        return docProperty.Value.ToString();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the same matching rule as GetCustomProperty, so reading and writing address the
        /// same property. It returns true after assigning the value. False tells SetCustomProperty
        /// to add a new property.
        /// </summary>
        public static bool updateCustomProperty(DocumentProperties docprops, string propName, string propValue)
        {
            if (docprops != null)
            {
                DocumentProperty docProperty;
                foreach (Object item in docprops)
                {
                    docProperty = (DocumentProperty)item;

                    if (docProperty.Name.Equals(propName))
                    {
                        docProperty.Value = propValue;
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion

        #region File ID
        /// <summary>
        /// fileName must not be null, since Trim is called on it. Names shorter than 36 characters
        /// after trimming give an empty candidate, which fails the pattern, so "" is returned.
        /// </summary>
        public static string GetFileId(string fileName)
        {
            // 36 is the length of the hyphenated 8-4-4-4-12 form: 32 characters plus 4 hyphens.
            // Only this prefix is tested, so any extension or suffix after it is ignored.
            string fileID = fileName.Trim().Length >= 36 ? fileName.Trim().Substring(0, 36) : "";
            // \w accepts letters, digits and underscore, not only hex digits, so any name with
            // this shape is accepted. Anything else yields "", which GetAttachId treats as "not
            // found".
            if (Regex.IsMatch(fileID, @"^\w{8}-\w{4}-\w{4}-\w{4}-\w{12}$")) return fileID;
            else return "";
        }
        #endregion

        #region Основные методы
        /// <summary>
        /// Uploads the stream to the edit endpoint for an existing file id. The stream is read from
        /// its current position to its end and is not closed here, so the caller owns it. The
        /// request body is written in try. The finally block closes the request stream, reads the
        /// response (which completes the exchange) and disconnects. True means Connect succeeded,
        /// nothing threw and the response was read.
        /// </summary>
        public bool SendFile(String fileName, String fileId, FileStream fileStream, bool isNew, bool isMain)
        {
            //Возвращаемое значение
            bool result = false;

            //Поток запроса
            Stream requestStream = null;

            //Запрос
            HttpWebRequest request = null;

            try
            {
                // result starts as the Connect outcome and stays the return value unless an
                // exception or the response read in finally changes it. If Connect leaves no
                // sessionId, nothing is sent and this value is returned.
                result = Connect();

                if (!result) return false;

                if (sessionId != null)
                {
                    // fileId and the session id go in the query as f and s, after the -portal
                    // suffix is appended to the configured Url once TrimLastSymbols has been
                    // applied with "/".
                    var url = StringUtils.TrimLastSymbols(this.config.WebServiceConfig.Url, "/") + "-portal/edit" +
                                    "?f=" + fileId +
                                    "&s=" + sessionId;
                    // isMain and isNew only add the flags main=true and c=true to the query.
                    // Neither changes how the body is sent.
                    if (isMain)
                    {
                        url += "&main=true";
                    }
                    if (isNew) url += "&c=true";

                    url = ReferenceHelper.addAnonymousParamToUrl(url);

                    request = WebRequest.Create(url) as HttpWebRequest;
                    // The file name goes in a "name" header as Base64 of its UTF-8 bytes, so
                    // non-ASCII names survive in an ASCII header. For example, "a.docx" is sent as
                    // "YS5kb2N4". A null or empty name sends no header.
                    if (!String.IsNullOrEmpty(fileName))
                    {
                        request.Headers.Add("name:" + Convert.ToBase64String(Encoding.UTF8.GetBytes(fileName)));
                    }
                    //Если не смогли получить запрос, возвращаем false
                    if (request == null)
                    {
                        WriteLog("ERROR: request is null");
                        return false;
                    }
                    // AllowAutoRedirect is set on this request only. Expect100Continue is set on
                    // ServicePointManager, which is process-wide, so it affects every request
                    // created afterwards.
                    request.AllowAutoRedirect = config.WebServiceConfig.AllowAutoRedirect;
                    ServicePointManager.Expect100Continue = config.WebServiceConfig.Expect100Continue;
                    try
                    {
                        // With a proxy enabled, PreAuthenticate is on only for AD authentication.
                        // Connection sharing is on only when PreAuthenticate is on and the proxy
                        // auth type is "NTLM". If building the proxy throws, the request goes
                        // without any proxy, not even the system default.
                        if (config.WebServiceConfig.ProxyEnabled)
                        {
                            request.PreAuthenticate = Core.GetInstance(null).GetAuthType() == AuthType.AD;
                            request.UnsafeAuthenticatedConnectionSharing = request.PreAuthenticate
                                && "NTLM".Equals(WebHelpers.proxyAuthType);

                            request.Proxy = WebHelpers.getWebProxy(config.WebServiceConfig);
                        }
                        else
                        {
                            request.Proxy = null;
                        }

                    }
                    catch (Exception ex)
                    {
                        WriteLog("ERROR: " + ex.Message);
                        if (config.IsLog) WriteLog("TRACE: " + ex.StackTrace);
                        request.Proxy = null;
                    }
                    // The current Windows user's credentials are the default. They are replaced by
                    // credentials built from Config only for a domain user when UseUserWindows is
                    // off.
                    request.Credentials = CredentialCache.DefaultNetworkCredentials;

                    if (ReferenceHelper.isDomainUser(config, false))
                    {
                        if (!config.UseUserWindows)
                        {
                            request.Credentials = WebHelpers.createNetworkCredential(Config);
                        }
                    }

                    request.Method = "POST";
                    request.UserAgent = "PRISALIO Assistant";
                    request.KeepAlive = true;
                    // 30 * 1000 ms is 30 seconds. HttpWebRequest applies this timeout to both
                    // GetRequestStream and GetResponse.
                    request.Timeout = 30 * 1000;
                    // The content type is fixed for every upload through this method.
                    request.ContentType = "application/msword";
                    // A fresh CookieContainer lets this request accept cookies from the server
                    // without sharing them with any other request.
                    request.CookieContainer = new CookieContainer();
                    // The copy loop stops when Read returns 0. For example, a 2500-byte file goes
                    // out as 1024 + 1024 + 452 bytes.
                    byte[] block = new byte[1024];

                    requestStream = request.GetRequestStream();
                    while (true)
                    {
                        int bytesRead = fileStream.Read(block, 0, block.Length);
                        if (bytesRead == 0)
                        {
                            break;
                        }
                        requestStream.Write(block, 0, bytesRead);
                    }
                    requestStream.Flush();
                }

            }
            catch (Exception ex)
            {
                // An exception here returns false, but the finally block still runs, so the
                // response read and Disconnect still happen.
                WriteLog("ERROR: " + ex.Message);
                if (config.IsLog)
                {
                    WriteLog("TRACE: " + ex.StackTrace);
                }
                return false;
            }
            finally
            {
                // Closing the request stream ends the body, so the GetResponse inside
                // ReadResponseToEnd can finish the request and read the reply.
                if (requestStream != null) requestStream.Close();
                //Запрашиваем поток ответа, в противном случае создается соединение, что мешает работе Windows Search 
                if (request != null)
                {
                    // The response is read to the end because, without it, a connection stays open
                    // and interferes with Windows Search. This runs even when the upload threw; a
                    // failed GetResponse here is logged and makes the method return false.
                    if (!ReadResponseToEnd(request))
                        result = false;
                }
                // Runs on every path, including the early return after a failed Connect.
                Disconnect();
            }
            return result;
        }

        /// <summary>
        /// Creates a new file on the card cardId through the fileCreate endpoint. On success it
        /// returns the response body, which the code stores as attachmentId. It returns "ERROR"
        /// when Connect fails or anything throws, and "SUCSESS" when Connect succeeds without a
        /// sessionId, so callers must tell these two literals apart from a real body.
        /// </summary>
        public string SendFile(string cardId, FileStream fileStream, string name)
        {
            //Возвращаемое значение
            bool result = false;

            //Поток запроса
            Stream requestStream = null;

            //Запрос
            HttpWebRequest request = null;

            try
            {
                result = Connect();

                // The "ERROR" literal stands in for false because this overload returns text.
                if (!result) return "ERROR";

                if (sessionId != null)
                {
                    // The card id and session go in the query as c_id and s. This overload sends
                    // no name header; the name travels in the query instead.
                    var url = StringUtils.TrimLastSymbols(config.WebServiceConfig.Url, "/") + "-portal/fileCreate" +
                                    "?c_id=" + cardId +
                                    "&s=" + sessionId;
                    // name is URL-encoded, so spaces, '&' or non-ASCII characters in it reach the
                    // server unchanged.
                    if (name != null) url = url + "&name=" + Uri.EscapeDataString(name);


                    url = ReferenceHelper.addAnonymousParamToUrl(url);

                    request = WebRequest.Create(url) as HttpWebRequest;

                    //Если не смогли получить запрос, возвращаем false
                    if (request == null)
                    {
                        WriteLog("ERROR: request is null");
                        return "ERROR";
                    }
                    request.AllowAutoRedirect = config.WebServiceConfig.AllowAutoRedirect;
                    ServicePointManager.Expect100Continue = config.WebServiceConfig.Expect100Continue;
                    try
                    {
                        // Same proxy and pre-authentication rules as the edit upload.
                        if (config.WebServiceConfig.ProxyEnabled)
                        {
                            request.PreAuthenticate = Core.GetInstance(null).GetAuthType() == AuthType.AD;
                            request.UnsafeAuthenticatedConnectionSharing = request.PreAuthenticate
                                && "NTLM".Equals(WebHelpers.proxyAuthType);

                            request.Proxy = WebHelpers.getWebProxy(config.WebServiceConfig);
                        }
                        else
                        {
                            request.Proxy = null;
                        }

                    }
                    catch (Exception ex)
                    {
                        WriteLog("ERROR: " + ex.Message);
                        if (config.IsLog) WriteLog("TRACE: " + ex.StackTrace);
                        request.Proxy = null;
                    }
                    // Same credential rule as the edit upload: default Windows credentials,
                    // replaced from Config for a domain user when UseUserWindows is off.
                    request.Credentials = CredentialCache.DefaultNetworkCredentials;

                    if (ReferenceHelper.isDomainUser(config, false))
                    {
                        if (!config.UseUserWindows)
                        {
                            request.Credentials = WebHelpers.createNetworkCredential(Config);
                        }
                    }

                    request.Method = "POST";
                    request.UserAgent = "PRISALIO Assistant";
                    request.KeepAlive = true;
                    // 30 seconds, covering both opening the request stream and getting the
                    // response.
                    request.Timeout = 30 * 1000;
                    request.ContentType = "application/msword";
                    request.CookieContainer = new CookieContainer();
                    // Same 1024-byte copy loop as the edit upload. It reads the caller's stream
                    // from its current position and leaves it open.
                    byte[] block = new byte[1024];

                    requestStream = request.GetRequestStream();
                    while (true)
                    {
                        int bytesRead = fileStream.Read(block, 0, block.Length);
                        if (bytesRead == 0)
                        {
                            break;
                        }
                        requestStream.Write(block, 0, bytesRead);
                    }
                    requestStream.Flush();
                    //Close requestsream
                    if (requestStream != null) requestStream.Close();
                    //Запрашиваем поток ответа, в противном случае создается соединение, что мешает работе Windows Search 
                    String attachmentId = "";
                    // Here the response is read inside try, so its body becomes the return value.
                    // The StreamReader uses UTF-8 unless a byte order mark says otherwise.
                    if (request != null)
                    {
                        StreamReader sr = new StreamReader(request.GetResponse().GetResponseStream());
                        attachmentId = sr.ReadToEnd();
                    }
                    return attachmentId;
                }

            }
            catch (Exception ex)
            {
                WriteLog("ERROR: " + ex.Message);
                if (config.IsLog)
                {
                    WriteLog("TRACE: " + ex.StackTrace);
                }
                // Covers failures both while writing the body and while reading the response, such
                // as an error HTTP status, which GetResponse raises as a WebException.
                return "ERROR";
            }
            finally
            {
                if (requestStream != null) requestStream.Close();
                //Запрашиваем поток ответа, в противном случае создается соединение, что мешает работе Windows Search 
                if (request != null)
                {
                    // This runs even after the body above has already read the response and
                    // returned its text. That makes a second GetResponse call on the same request
                    // before Disconnect; after a failed upload it throws again and is only logged.
                    ReadResponseToEnd(request);
                }
                // Disconnects on every path, including after an early "ERROR" return.
                Disconnect();
            }
            // Reached only when Connect succeeded but no sessionId was set, so the upload block
            // was skipped.
            return "SUCSESS";
        }

        /// <summary>
        /// Reads the request's response to the end, which releases the connection. A failure is
        /// logged and gives false.
        /// </summary>
        private bool ReadResponseToEnd(HttpWebRequest request)
        {
            try
            {
                // GetResponse sends the body if it has not gone yet and waits for the reply.
                // Reading to the end and closing the reader releases the response. An error HTTP
                // status surfaces here as a WebException and turns into false.
                StreamReader sr = new StreamReader(request.GetResponse().GetResponseStream());
                sr.ReadToEnd();
                sr.Close();
                return true;
            }
            catch (Exception ex)
            {
                WriteLog("ERROR: " + ex.Message);
                if (config.IsLog) WriteLog("TRACE: " + ex.StackTrace);
                return false;
            }
        }


        #endregion

        #region Prisalio core
        /// <summary>
        /// The order matters: the base loads the shared settings first, and then the add-in's own
        /// LOGGING setting overwrites IsLog, so the add-in value wins.
        /// </summary>
        public void LoadConfig()
        {
            Core.LoadConfig(config);
            config.IsLog = DocEditorAddin.Properties.Settings.Default.LOGGING;
        }

        /// <summary>
        /// The base saves the shared settings first. Then the logging flag is persisted to the
        /// add-in settings, and WebHelpers.updateProxyAuthType receives the saved config. Only
        /// after that does the UI command run, when isRefreshUi is true.
        /// </summary>
        public void SaveConfig(bool isRefreshUi)
        {
            Core.SaveConfig(config);
            DocEditorAddin.Properties.Settings.Default.LOGGING = config.IsLog;
            DocEditorAddin.Properties.Settings.Default.Save();
            WebHelpers.updateProxyAuthType(config);
            if (isRefreshUi) commandValue.execute();
        }

        /// <summary>
        /// Создает задание к документу через интеграционный метод
        /// </summary>
        /// <param name="files">вложения</param> 
        /// <returns></returns>
        public bool CreateTask(Hashtable files)
        {
            //Возвращаемое значение
            bool result = false;
            // CreateEntity returns the response body, and that text is opened as a URL. True is
            // returned unless Connect fails or something throws. Logout runs in finally on every
            // path.
            try
            {
                result = Connect();

                if (!result) return false;

                if (sessionId != null)
                {
                    // The empty table must not be null, because CreateEntity may add docKindId to
                    // it. That happens only for the two document metaclass names.
                    Hashtable taskParameters = new Hashtable();
                    string url = CreateEntity(sessionId, CoreConstants.TASK_METACLASS_NAME, taskParameters, files);
                    // The session is closed before the URL is opened, and Logout still follows in
                    // finally.
                    Disconnect();
                    base.OpenUrl(url);
                }

            }
            catch (Exception ex)
            {
                WriteLog("ERROR: " + ex.Message);
                if (config.IsLog)
                {
                    WriteLog("TRACE: " + ex.StackTrace);
                }
                return false;
            }
            finally
            {
                Logout();
            }
            return true;
        }

        /// <summary>
        /// Shortcut for CreateDocument with the simple-document metaclass.
        /// </summary>
        public bool CreateDocument(Hashtable files)
        {
            return CreateDocument(files, CoreConstants.SIMPLE_DOC_METACLASS_NAME);
        }

        /// <summary>
        /// Shortcut for CreateDocument with the contract metaclass.
        /// </summary>
        public bool CreateContract(Hashtable files)
        {
            return CreateDocument(files, CoreConstants.CONTRACT_METACLASS_NAME);
        }
        public bool CreateDocument(Hashtable files, string documentMetaClass)
        {
            //Возвращаемое значение
            bool result = false;
            // Uploads the files, then opens the card-creation screen with the server's reply. On
            // every path, finally calls Logout and ClearMemory in that order. Failures always log
            // the stack trace, whether or not IsLog is set.
            try
            {
                result = Connect();

                if (!result) return false;

                // The sessionId is not checked here. A null session concatenates as an empty s
                // value.
                string url = StringUtils.TrimLastSymbols(config.WebServiceConfig.Url, "/") + "-portal/wseuc?s=" + sessionId;

                Dictionary<string, Object> filesToSend = new Dictionary<string, Object>();
                if (files != null)
                {
                    // Keys must be strings and values byte arrays. Otherwise the cast throws, the
                    // catch logs it and the method returns false.
                    foreach (string key in files.Keys)
                    {
                        filesToSend.Add(key, (byte[])files[key]);
                    }
                }
                HttpWebResponse response = WebHelpers.MultipartFormDataPost(config.WebServiceConfig, url, "Reminder", filesToSend);
                StreamReader sr = new StreamReader(response.GetResponseStream());
                string uploadResponseParams = sr.ReadToEnd();
                sr.Close();


                // The response body goes unchanged in front of the entity name and action. For
                // example, a body "x:1" with metaclass M gives
                // "params=x:1,entityName:M,actionId:create".
                string urlToOpen = StringUtils.TrimLastSymbols(config.WebServiceConfig.Url, "/") + "/open" +
                    "?screen=createCardFromEmail" +
                    "&params=" + uploadResponseParams +
                    ",entityName:" + documentMetaClass +
                    ",actionId:create";

                // Disconnects before the browser opens. Logout follows in finally.
                Disconnect();

                base.OpenUrlSimple(urlToOpen);
            }
            catch (Exception ex)
            {
                WriteLog("ERROR:" + ex.Message);
                WriteLog("STACK TRACE:" + ex.StackTrace);
                return false;
            }
            finally
            {
                Logout();
                ClearMemory();
            }
            return true;
        }


        /// <summary>
        /// Создает карточку через интеграционный метод
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="metaName"></param>
        /// <param name="parameters"></param>
        /// <param name="files"></param>
        /// <returns></returns>
        public string CreateEntity(string sessionId, string metaName, Hashtable parameters, Hashtable files)
        {
            // Builds one set of multipart fields from the parameters and files, posts it to the
            // wscc endpoint with the given session and metaclass, and returns the raw response
            // body. CreateTask uses that body as a URL.
            Dictionary<String, Object> filesToSend = new Dictionary<String, Object>();

            // For the two document metaclasses, docKindId is added before the null test below, so
            // parameters must not be null for them.
            if (metaName == CoreConstants.SIMPLE_DOC_METACLASS_NAME)
            {
                // Hashtable.Add throws ArgumentException if the caller already put a docKindId in
                // parameters.
                parameters.Add("docKindId", CardUtils.GetDocKindId(CoreConstants.CardTypes.SIMPLE_DOCUMENT));
            }
            else if (metaName == CoreConstants.CONTRACT_METACLASS_NAME)
            {
                parameters.Add("docKindId", CardUtils.GetDocKindId(CoreConstants.CardTypes.CONTRACT));
            }

            string key;
            Object value;

            if (parameters != null)
            {
                foreach (Object obj in parameters.Keys)
                {
                    key = (String)obj;
                    value = parameters[key];
                    // int, double and DateTime are converted with ToString, which follows the
                    // current culture. For example, 2.5 becomes "2,5" under a culture that uses a
                    // comma as decimal separator. Since the type has just been tested, the ??
                    // fallbacks are never used.
                    if (value is Int32)
                    {
                        filesToSend.Add(key, (value as int? ?? default(int)).ToString());
                    }
                    else if (value is Double)
                    {
                        filesToSend.Add(key, (value as double? ?? default(double)).ToString());
                    }
                    else if (value is DateTime)
                    {
                        filesToSend.Add(key, (value as DateTime? ?? default(DateTime)).ToString());
                    }
                    else
                    {
                        // Any other type is sent as its own ToString text, for example a bool as
                        // "True". A null value matches none of the is tests and throws on
                        // ToString.
                        filesToSend.Add(key, value.ToString());
                    }
                }
            }

            if (files != null)
            {
                foreach (Object obj in files.Keys)
                {
                    key = (String)obj;
                    // Files are added after the parameters. A file key equal to a parameter key
                    // makes Dictionary.Add throw ArgumentException.
                    filesToSend.Add(key, (byte[])files[key]);
                }
            }

            string url = StringUtils.TrimLastSymbols(config.WebServiceConfig.Url, "/") + "-portal/wscc?s=" + sessionId + "&m=" + metaName;
            HttpWebResponse response = WebHelpers.MultipartFormDataPost(config.WebServiceConfig, url, "Reminder", filesToSend);
            var sr = new StreamReader(response.GetResponseStream());
            var cardData = sr.ReadToEnd();
            // The body has already been read into cardData, so closing the response only releases
            // the connection.
            response.Close();
            return cardData;
        }

        /// <summary>
        /// Может ли пользователь создавать заадние
        /// </summary>
        /// <returns></returns>
        public bool IsPermittedTaskCreate()
        {
            bool result = false;
            try
            {
                // The Connect result is ignored. The sessionId check below decides whether the
                // service is asked.
                Connect();

                if (sessionId != null)
                {
                    if (config.IsLog)
                    {
                        WriteLog("Start IsPermittedTaskCreate: session id:" + sessionId);
                    }
                    // The permission is named as the metaclass followed by ":create". Without a
                    // session, the result stays false.
                    result = ws.IsPermittedEntity(sessionId, CoreConstants.TASK_METACLASS_NAME + ":create");
                    if (config.IsLog)
                    {
                        WriteLog("End IsPermittedTaskCreate: session id:" + sessionId);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog("ERROR: " + ex.Message);
                if (config.IsLog) WriteLog("Trace:" + ex.StackTrace);
                // Unlike most methods here, the exception reaches the caller after logging.
                // Disconnect still runs in finally.
                throw ex;
            }
            finally
            {
                Disconnect();
            }
            return result;
        }

        /// <summary>
        /// Может ли пользователь создавать карточки Документ
        /// </summary>
        /// <returns></returns>
        public bool IsPermittedDocumentCreate()
        {
            // Same flow as IsPermittedTaskCreate, asking about the simple-document metaclass
            // instead.
            bool result = false;
            try
            {
                Connect();

                if (sessionId != null)
                {
                    if (config.IsLog)
                    {
                        WriteLog("Start IsPermittedDocumentCreate: session id:" + sessionId);
                    }
                    result = ws.IsPermittedEntity(sessionId, CoreConstants.SIMPLE_DOC_METACLASS_NAME + ":create");
                    if (config.IsLog)
                    {
                        WriteLog("End IsPermittedDocumentCreate: session id:" + sessionId);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog("ERROR: " + ex.Message);
                if (config.IsLog) WriteLog("Trace:" + ex.StackTrace);
                // Logged, then passed to the caller, as in the task check.
                throw ex;
            }
            finally
            {
                Disconnect();
            }
            return result;
        }


        //Получить объект
        private Attachment GetAttachment(Entity entity)
        {
            // A null entity gives null. Missing file or versionOf fields become null, and a
            // missing createTs gives a null CreateDate.
            if (entity == null) return null;

            Attachment attachment = new Attachment();

            attachment.Id = entity.Id;
            // When present, createTs must be a DateTime, or the cast throws.
            attachment.CreateDate = entity.Fields["createTs"] != null ? String.Format(FORMAT_TIME,
                                (DateTime)entity.Fields["createTs"]) : null;

            attachment.Creator = (string)entity.Fields["createdBy"];
            attachment.FileId = entity.Fields["file"] != null ? entity.Fields["file"].ToString() : null;
            attachment.VersionOfId = entity.Fields["versionOf"] != null ? entity.Fields["versionOf"].ToString() : null;
            // A versionNum that is missing or not an int reads as version 0.
            if (entity.Fields["versionNum"] is int) attachment.Version = (int)entity.Fields["versionNum"];
            else attachment.Version = 0;

            return attachment;
        }

        /// <summary>
        /// Finds the attachment family around fileId. It takes the first card attachment with that
        /// id. If it has no versionOf, it is the root: every attachment whose versionOf is its id
        /// is loaded, then the root itself. Otherwise the same is done for its versionOf. Only
        /// entries pointing directly at the root are found. Connect failure or no match gives an
        /// empty list. After an exception, whatever was added so far is kept.
        /// </summary>
        public SortableSearchableList<Attachment> GetVersions(string fileId)
        {
            SortableSearchableList<Attachment> versions = new SortableSearchableList<Attachment>();
            try
            {
                if (!Connect()) return versions;
                Hashtable parameters = new Hashtable();
                // If the UUID cannot be built from fileId, the exception is caught below and the
                // list is returned as it stands.
                parameters.Add("id", new UUID(fileId));
                parameters.Add("card.deleteTs", "null");
                // The same property list serves all three loads and matches the fields
                // GetAttachment reads.
                List<string> propertyNames = new List<string>();
                propertyNames.Add("id");
                propertyNames.Add("createTs");
                propertyNames.Add("createdBy");
                propertyNames.Add("file");
                propertyNames.Add("versionOf");
                propertyNames.Add("versionNum");
                List<Entity> entities = LoadListEntity("wf$CardAttachment", parameters, propertyNames);
                if (entities == null || (entities != null && entities.Count == 0)) return versions;
                // Only the first matching entity is used, even if several match.
                Attachment currentAttachment = GetAttachment(entities[0]);
                if (currentAttachment.VersionOfId == null || "".Equals(currentAttachment.VersionOfId))
                {
                    parameters = new Hashtable();
                    parameters.Add("versionOf.id", new UUID(currentAttachment.Id));
                    entities = LoadListEntity("wf$Attachment", parameters, propertyNames);
                    if (entities != null)
                    {
                        foreach (Entity entity in entities)
                        {
                            versions.Add(GetAttachment(entity));
                        }
                    }
                    // The root is appended after its versions. For a root R with versions V1 and
                    // V2, the list comes out as the loaded versions followed by R.
                    Entity rootEntity = LoadEntity("wf$Attachment", currentAttachment.Id, propertyNames);
                    if (rootEntity != null) versions.Add(GetAttachment(rootEntity));
                }
                else
                {
                    parameters = new Hashtable();
                    parameters.Add("versionOf.id", new UUID(currentAttachment.VersionOfId));
                    entities = LoadListEntity("wf$Attachment", parameters, propertyNames);
                    if (entities != null)
                    {
                        foreach (Entity entity in entities)
                        {
                            versions.Add(GetAttachment(entity));
                        }
                    }
                    // When the current attachment is itself a version, loading by its root's id
                    // returns it too, among its siblings, and the root is added last.
                    Entity rootEntity = LoadEntity("wf$Attachment", currentAttachment.VersionOfId, propertyNames);
                    if (rootEntity != null) versions.Add(GetAttachment(rootEntity));
                }

            }
            catch (Exception ex)
            {
                WriteLog("ERROR: " + ex.Message);
                if (config.IsLog)
                {
                    WriteLog("TRACE: " + ex.StackTrace);
                }
            }
            finally
            {
                Disconnect();
            }
            return versions;
        }

        public string getFileDownloadUrl(string fileId)
        {
            // Built from the configured Url and the current sessionId, so the URL is useful only
            // while a session is connected. GetVersionFile builds it right after Connect.
            return config.WebServiceConfig.Url + "/dispatch/download" + "?s=" + sessionId + "&a=true" + "&f=" + fileId;
        }

        /// <summary>
        /// получить файл
        /// </summary>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public Stream GetVersionFile(string fileId)
        {
            // Downloads the file fully into memory and returns the stream rewound to position 0.
            // The caller owns it. Null means Connect failed or the download threw.
            MemoryStream mem = null;
            try
            {

                if (!Connect()) return mem;

                HttpWebResponse response = null;
                Stream instream = null;

                try
                {
                    string downloadUrl = getFileDownloadUrl(fileId);

                    response = WebHelpers.GetForm(downloadUrl, "Reminder");
                    instream = response.GetResponseStream();

                    mem = new MemoryStream();
                    // The body is copied in 256-byte reads until Read returns 0. For example, a
                    // 600-byte body could arrive as 256, 256 and 88 bytes.
                    byte[] buffer = new byte[256];

                    int readBytes = instream.Read(buffer, 0, buffer.Length);
                    while (readBytes > 0)
                    {
                        mem.Write(buffer, 0, readBytes);
                        readBytes = instream.Read(buffer, 0, buffer.Length);
                    }
                    mem.Position = 0;
                }
                catch (Exception ex)
                {
                    WriteLog("ERROR: " + ex.Message);
                    if (config.IsLog)
                    {
                        Core.WriteLog("TRACE: " + ex.StackTrace);
                    }
                    // A download broken off midway gives no file rather than a truncated one.
                    mem = null;
                }
                finally
                {
                    // The network stream and the response are closed whether or not the copy
                    // finished. The memory copy does not depend on them.
                    if (instream != null) instream.Close();
                    if (response != null) response.Close();

                }
            }
            catch (Exception ex)
            {
                WriteLog("ERROR:" + ex.Message);
                WriteLog("STACK TRACE:" + ex.StackTrace);
            }
            finally
            {
                // Runs even after the early return on a failed Connect.
                Disconnect();
            }
            //Возвращаем поток
            return mem;
        }

        public Bitmap GetBarcode(string attachmentId, string cardId)
        {
            Bitmap result = null;
            try
            {
                if (!Connect()) return result;
                // The service is asked only with a session and at least one non-empty id.
                // Otherwise the result stays null, as it does after any logged failure.
                if (sessionId != null && (!String.IsNullOrEmpty(attachmentId) || !String.IsNullOrEmpty(cardId)))
                {
                    result = ws.GetBarcode(sessionId, "wf$Card", attachmentId, cardId);
                }
            }
            catch (Exception ex)
            {
                WriteLog("ERROR:" + ex.Message);
                WriteLog("STACK TRACE:" + ex.StackTrace);
            }
            finally
            {
                Disconnect();
            }
            return result;
        }

        public List<allowCardType> GetAllowCardTypeList()
        {
            // The inherited allowCardTypes is reset to an empty list before connecting. The
            // Connect result is ignored. If the fetch fails, the empty list, or the one
            // GetAllowCardTypes left, is returned.
            Core.WriteLog("GetAllowCardTypeList started");
            allowCardTypes = new List<allowCardType>();
            try
            {
                Connect();
                allowCardTypes = GetAllowCardTypes();
            }
            catch (Exception e)
            {
                Core.WriteLog(e.Message);
            }
            finally
            {
                Disconnect();
            }
            Core.WriteLog("GetAllowCardTypeList finished");
            //Возвращаем список разрешенных типов карточек
            return allowCardTypes;
        }

        /// <summary>
        /// Does not connect on its own: the caller must already hold a session, as
        /// GetAllowCardTypeList does. On success the inherited allowCardTypes is set to the same
        /// list it returns. On failure the field becomes a new empty list, and the method returns
        /// its own initial empty list.
        /// </summary>
        public List<allowCardType> GetAllowCardTypes()
        {
            List<allowCardType> allowTypes = new List<allowCardType>();
            try
            {
                if (isLog)
                {
                    WriteLog("Start GetAllowCardTypes: session id:" + sessionId);
                }
                //Разрешенные типы карточек
                allowTypes = ws.GetAllowCardTypes(sessionId);
                //Обнвляем разрешенные типы карточек в Core
                allowCardTypes = allowTypes;
                if (isLog)
                {
                    WriteLog("End GetAllowCardTypes: session id:" + sessionId);
                }
            }
            catch (Exception ex)
            {
                allowCardTypes = new List<allowCardType>();
                // With isLog set, the stack trace is appended to the message. Otherwise only the
                // message is logged.
                if (isLog) WriteLog(ex.Message + " Trace:" + ex.StackTrace);
                else WriteLog(ex.Message);
            }
            //Возвращаем список разрешенных типов карточек
            return allowTypes;
        }

        //Задание выполнено
        public bool IsTaskFinished(string attachmentId, string cardId)
        {
            bool result = false;

            try
            {
                if (!Connect()) return result;
                // Needs a non-empty attachmentId. cardId is passed as is, even when null. Every
                // failure or skipped call leaves the result false.
                if (sessionId != null && attachmentId != null && !"".Equals(attachmentId))
                {
                    result = ws.IsTaskFinished(sessionId, CoreConstants.TASK_METACLASS_NAME, attachmentId, cardId);
                }
            }
            catch (Exception ex)
            {
                WriteLog("ERROR: " + ex.Message);
                if (config.IsLog)
                {
                    WriteLog("TRACE: " + ex.StackTrace);
                }
            }
            finally
            {
                Disconnect();
            }
            return result;
        }
        #endregion

        #region Запуск тезиса
        public void OpenPrisalio()
        {
            // Opens the configured Url through OpenUrlSimple without connecting or adding a
            // session.
            base.OpenUrlSimple(config.WebServiceConfig.Url);
        }
        #endregion
    }
}
