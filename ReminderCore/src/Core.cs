using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;
using System.Text;
using System.Runtime.InteropServices;
using System.Reflection;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Security.Principal;
using ReminderCore.utils;
using ReminderCore.xml;
using ReminderCore.thesis;

namespace ReminderCore
{
    /// <summary>
    /// Holds the config, ws and the server session for the whole process through one shared
    /// instance. Each server query logs in, makes one call and logs out. Logins nest through
    /// loginCounter, so only the outermost pair opens and closes the session.
    /// </summary>
    public class Core
    {
        #region Fields
        /// <summary>
        /// These strings are the names GetStatuses parses out of the server's status text. SendForm
        /// and isAddAttachOVersionEnabled look them up by these exact names.
        /// </summary>
        public static String QR_CODE = "addQrCodeEnabled";
        public static String COMPARE = "compareVersionsEnaled";
        public static String ADD_ATTACH = "addAttachEnabled";
        public static String ADD_ATTACH_VERSION = "addAttachVersionEnabled";

        public static string NAME = "Core";

        public static string LOG_NAME = "WordExcel";
        /// <summary>
        /// Logs and both XML config files live under the user's local application data folder.
        /// </summary>
        public static string USER_PATH = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\welvobex\\assistant";
        public static string USER_LOGS_PATH = USER_PATH + "\\logs";
        public static long MAX_FILE_SIZE = 10000000;
        /// <summary>
        /// GetAuthType tries at most this many times while it still has no result.
        /// </summary>
        public static int ATTEMPTS_COUNT = 2;

        public static string USERS_CONF_PATH = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\welvobex\\assistant\\userConfList.xml";
        public static string REMINDER_CONF_PATH = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\welvobex\\assistant\\assistantConf.xml";
        public static string PERMISSION_DENIED = "permissionDenied";

        protected static Core core;
        protected CoreConfig config;
        protected WebServiceClient ws;
        protected string sessionId;
        protected bool isLog;
        /// <summary>
        /// Counts the nested logins that are open. The server session is closed only when a Logout
        /// finds the counter at 1.
        /// </summary>
        protected int loginCounter = 0;

        protected List<IListenerCulture> listenersCulture = new List<IListenerCulture>();
        protected List<IListenerMessager> listenersMessager = new List<IListenerMessager>();
        protected List<IListenerConnector> listenersConnector = new List<IListenerConnector>();
        protected List<allowCardType> allowCardTypes = new List<allowCardType>();

        /// <summary>
        /// Static, so it is shared by every instance. The key is the attachment id, or the card id
        /// when there is none. The value has the form "name=true;name=false". Every access takes a
        /// lock on this dictionary.
        /// </summary>
        protected static Dictionary<String, String> fileFromPrisalioStatuses = new Dictionary<String, String>();
        protected static Dictionary<String, bool> fileGlobalEditable = new Dictionary<String, bool>();

        /// <summary>
        /// Keys whose status reload is under way. A second reload for the same key returns at once
        /// instead of waiting.
        /// </summary>
        protected SynchronizedList<String> reloadedFiles = new SynchronizedList<String>();

        /// <summary>
        /// Every member takes the same lock. AddIfAbsent checks and adds under one lock, so two
        /// threads cannot both add the same item.
        /// </summary>
        protected class SynchronizedList<T>
        {
            private System.Collections.Generic.List<T> _list = new System.Collections.Generic.List<T>();
            private object _sync = new object();

            public void Add(T value)
            {
                lock (_sync)
                {
                    _list.Add(value);
                }
            }

            public bool Contains(T item)
            {
                lock (_sync)
                {
                    return _list.Contains(item);
                }
            }

            public bool AddIfAbsent(T item)
            {
                lock (_sync)
                {
                    if (_list.Contains(item))
                    {
                        return false;
                    }
                    else
                    {
                        _list.Add(item);
                        return true;
                    }
                }
            }

            public bool Remove(T item)
            {
                lock (_sync)
                {
                    return _list.Remove(item);
                }
            }
        }

        /// <summary>
        /// Encrypt and Decrypt use this as both key and IV. DES takes exactly 8 bytes here, and any
        /// other length makes both methods throw. Changing it makes every password already stored
        /// unreadable.
        /// </summary>
        private static Byte[] key = Encoding.ASCII.GetBytes("KEY_HERE");

        #endregion

        #region Properties

        public static string LogName
        {
            get
            {
                // One file per day, named "\WordExcel-yyyy-MM-dd.log". The leading backslash lets
                // it be appended straight to USER_LOGS_PATH.
                return string.Format("\\{0}-{1}.log", LOG_NAME, DateTime.Now.ToString("yyyy-MM-dd"));
            }
        }

        public Dictionary<string, string> FileFromPrisalioStatuses
        {
            get
            {
                return fileFromPrisalioStatuses;
            }
            set
            {
                fileFromPrisalioStatuses = value;
            }
        }

        public static Dictionary<string, Boolean> FileGlobalEditable
        {
            get
            {
                return fileGlobalEditable;
            }
            set
            {
                fileGlobalEditable = value;
            }
        }

        public bool IsLog
        {
            get
            {
                return isLog;
            }
        }

        public long GetMaxFileSize() {
            // The value from ws is taken as megabytes: 10 gives 10 * 1024 * 1024 = 10485760 bytes.
            return ws.GetMaxFileSize() * 1024L * 1024L;
        }


        public string SessionId
        {
            get
            {
                return sessionId;
            }
        }

        public List<IListenerCulture> ListenersCulture
        {
            get { return listenersCulture; }
            set { listenersCulture = value; }
        }

        public List<allowCardType> AllowCardTypes
        {
            get { return allowCardTypes; }
            set { allowCardTypes = value; }
        }

        public List<IListenerMessager> ListenersMessager
        {
            get { return listenersMessager; }
            set { listenersMessager = value; }
        }

        public List<IListenerConnector> ListenersConnector
        {
            get { return listenersConnector; }
            set { listenersConnector = value; }
        }

        public CoreConfig Config
        {
            get
            {
                return config;
            }
        }

        #endregion

        #region Constructor

        public Core(CoreConfig config)
        {
            this.config = config;

            // Runs at once so that ws exists before any call.
            UpdateSettings();
        }

        #endregion


        [DllImport("kernel32.dll")]
        public static extern bool SetProcessWorkingSetSize(IntPtr handle, int minimumWorkingSetSize, int maximumWorkingSetSize);

        [DllImport("user32.dll")]
        public static extern void FlashWindow(IntPtr a, bool b);

        protected void IncrementLoginCounter()
        {
            // Interlocked, because logins and logouts come from several threads.
            Interlocked.Increment(ref loginCounter);
        }

        protected void DecrementLoginCounter()
        {
            Interlocked.Decrement(ref loginCounter);
        }

        /// <summary>
        /// With EncryptPassword set, the stored text is decrypted first. A failed decrypt is logged
        /// and gives "", so the login goes ahead with an empty password. Otherwise the stored text
        /// is returned as it is.
        /// </summary>
        protected String getPassword()
        {
            if ( config.EncryptPassword )
            {
                try
                {
                    return config.UserPassword != null && config.UserPassword != "" ? Decrypt(config.UserPassword) : "";
                }
                catch( Exception ex )
                {
                    WriteLog("ERROR:" + ex.Message);
                    WriteLog("STACK TRACE:" + ex.StackTrace);
                    return "";
                }
            }
            return config.UserPassword;
        }


        public void UpdateSettings()
        {
            // The proxy auth type is updated before ws takes the settings.
            WebHelpers.updateProxyAuthType(config);

            isLog = config.IsLog;

            // ws is created once and reused. Later calls only refresh its settings.
            if (ws == null) ws = new WebServiceClient(config.WebServiceConfig, config);
            ws.UpdateSettings();
            // Cached statuses belong to the previous connection and are dropped.
            ClearThesisStatus();
        }

        internal static bool HasInstance
        {
            get { return core != null; }
        }

        /// <summary>
        /// Only the first call needs a config and throws without one. Later calls ignore the
        /// argument.
        /// </summary>
        public static Core GetInstance(CoreConfig config)
        {
            if (core == null)
            {
                if (config == null)
                    throw new Exception("Config is null");
                core = new Core(config);
            }
            return core;
        }

        #region Connection methods

        public Boolean GetCryptType()
        {
            return ws.GetCryptType();
        }

        public enum AuthType
        {
            AD,
            STD,
            NULL
        }

        /// <summary>
        /// Returns AuthType.AD when ws.GetAuthType() is true, STD when it is false, and NULL when
        /// every attempt fails. The probe runs with the anonymous parameter and a 1000 ms timeout.
        /// The parameter is removed and the timeout set back to 5000 ms before the method returns
        /// or throws.
        /// </summary>
        public AuthType GetAuthType()
        {
            ws.WebServiceUrl = ReferenceHelper.addAnonymousParamIfNotDomainUser(ws.WebServiceUrl, false);
            ws.setWebServiceTimeout(1000);

            AuthType result = AuthType.NULL;
            int count = 0;
            while (result == AuthType.NULL && count < ATTEMPTS_COUNT)
            {
                try
                {

                    if (isLog)
                    {
                        WriteLog("Start GetAuthType");
                    }
                    ReferenceHelper.useWindowsUser = ws.CoreConfig.UseUserWindows.ToString();
                    if (ws.GetAuthType())
                        result = AuthType.AD;
                    else
                        result = AuthType.STD;
                    if (isLog)
                    {
                        WriteLog("GetAuthType: " + result);
                    }
                }
                catch (Exception e)
                {
                    WriteLog("ERROR:" + e.Message);
                    WriteLog("STACK TRACE:" + e.StackTrace);
                    // For this error the probe is retried once with both Windows-user flags forced
                    // to "true".
                    if (e.Message.Contains("Premature end of file"))
                    {
                        try
                        {
                            ReferenceHelper.useWindowsUser = "true";
                            ReferenceHelper.useWindowsUserBefore = "true";
                            if (ws.GetAuthType())
                                result = AuthType.AD;
                            else
                                result = AuthType.STD;
                            if (isLog)
                            {
                                WriteLog("GetAuthType: " + result);
                            }
                        }
                        catch (Exception ex)
                        {
                            if (isLog)
                                WriteLog(ex.Message + " Trace:" + ex.StackTrace);
                            else
                                WriteLog(ex.Message);
                        }
                    }
                    if (e.Message.Contains("Not Found [404]"))
                    {
                        try
                        {
                            // The "/ws" address that succeeds stays on ws for every later call.
                            ws.Url = ws.Config.Url + "/ws"; //use old url for old versions
                        if (ws.GetAuthType())
                                result = AuthType.AD;
                            else
                                result = AuthType.STD;
                            WriteLog("Used server is old");
                        }
                        catch (Exception ex) {
                            if (isLog)
                                WriteLog(ex.Message + " Trace:" + ex.StackTrace);
                            else
                                WriteLog(ex.Message);
                        }
                    }
                    else
                    {
                        // An inner 404 probes once more without "-portal" in the address and then
                        // reports the server as too old. The caller matches
                        // "error_WebServiceClient_OldVersion" by its exact text.
                        if (e.InnerException != null && e.InnerException.Message.Contains("404"))
                        {
                            string temp = ws.WebServiceUrl;
                            ws.WebServiceUrl = ws.WebServiceUrl.Replace("-portal", "");
                            try
                            {
                                // If this call throws, its exception leaves the method instead of
                                // the one below. Either way the finally restores the address and
                                // the timeout.
                                ws.GetAuthType(); //Require to cause inner exception
                            }
                            finally
                            {
                                ws.WebServiceUrl = ReferenceHelper.removeAnonymousParamFromUrl(temp);
                                ws.setWebServiceTimeout(5000);
                            }
                            throw new Exception("error_WebServiceClient_OldVersion");
                        }
                        else
                        {
                            if (isLog)
                                WriteLog(e.Message + " Trace:" + e.StackTrace);
                            else
                                WriteLog(e.Message);
                        }
                    }
                }
                count++;
            }
                // The address and timeout used for the probe are restored only after all attempts.
                ws.WebServiceUrl = ReferenceHelper.removeAnonymousParamFromUrl(ws.WebServiceUrl);
                ws.setWebServiceTimeout(5000);
            return result;
        }

        /// <summary>
        /// Leaves the session open and the counter raised, and Disconnect closes it. It returns
        /// true only on success. A failure is logged and rethrown with Login's message.
        /// </summary>
        public bool Connect()
        {
            bool result = false;
            try
            {
                ReferenceHelper.useWindowsUser = config.UseUserWindows.ToString();
                String mes = Login(config.UserLogin, getPassword(), config.Locale, config.WebServiceConfig.ProxyDomain);
                result = mes == null;
                if (mes != null)
                    throw new Exception(mes);

                // Cleared first, so a failed lookup leaves null instead of the previous account's
                // id.
                currentUserId = null;
                this.getCurrentUserId(sessionId);
            }
            catch (Exception e)
            {
                WriteLog(("Error: " + e.Message + "\n"));
                WriteLog("Stack Trace: " + e.StackTrace);
                throw e;
            }
            return result;
        }

        public void Disconnect()
        {
            try
            {
                Logout();
            }
            catch (Exception e)
            {
                WriteLog(("Error: " + e.Message + "\n"));
                WriteLog("Stack Trace: " + e.StackTrace);
            }
        }

        #endregion

        #region Callings methods

        /// <summary>
        /// Returns null on success and an error text otherwise. When a login is already counted,
        /// the existing session is reused and only the counter goes up. For STD the password is
        /// hashed: GetSHA1Hash when GetCryptType() is true, GetMd5Hash otherwise. For AD it is sent
        /// as given, with the login prefixed by the domain.
        /// </summary>
        public String Login(String login, String password, String locale, String domain)
        {
            // Waits out a login that is under way, so two callers do not both open a session.
            waitForSession();
            if (loginCounter > 0)
            {
                IncrementLoginCounter();
                return null;
            }

            ws.WebServiceUrl = ws.WebServiceUrl;

            AuthType type = GetAuthType();
            if (type == AuthType.NULL)
                return "Error authorization";

            string pass;
            if (type == AuthType.STD)
            {
                pass = GetCryptType() ? GetSHA1Hash(password) : GetMd5Hash(password);
            }
            else
            {
                pass = password;
                if (config.UseUserWindows)
                {
                    try
                    {
                        login = System.Environment.UserDomainName + "\\" + System.Environment.UserName.ToLower();
                    }
                    catch (Exception ex)
                    {
                        WriteLog("ERROR:" + ex.Message);
                        WriteLog("STACK TRACE:" + ex.StackTrace);
                    }
                }
                else
                {
                    try
                    {
                        login = domain + "\\" + login;
                    }
                    catch (Exception ex)
                    {
                        WriteLog("ERROR:" + ex.Message);
                        WriteLog("STACK TRACE:" + ex.StackTrace);
                    }
                }
            }
            try
            {
                if (isLog)
                {
                    WriteLog("Start LogIn: session id:" + sessionId);
                }
                ReferenceHelper.useWindowsUser = ws.CoreConfig.UseUserWindows.ToString();

                // The counter goes up before the call, so other callers see a login in flight and
                // wait in waitForSession. Both catch blocks bring it down again on failure.
                IncrementLoginCounter();
                sessionId = ws.Login(login, pass, locale);

                if (isLog)
                {
                    WriteLog("End LogIn: session id:" + sessionId);
                }
                return null;
            }
            catch (WebServiceException ex)
            {
                DecrementLoginCounter();
                if (isLog)
                    WriteLog(ex.Message + " Trace:" + ex.StackTrace);
                else
                    WriteLog(ex.Message);

                // Turned into the exact text that ErrorMessegeHelper recognises.
                if (ex.InnerException != null && ex.InnerException.Message.Contains("active user count exceeded"))
                    return "Active user count exceeded";

                return ex.Message;
            }
            catch (Exception ex)
            {
                DecrementLoginCounter();
                if (isLog)
                    WriteLog(ex.Message + " Trace:" + ex.StackTrace);
                else
                    WriteLog(ex.Message);

                if (ex.Message.Contains("active user count exceeded"))
                    return "Active user count exceeded";

                return ex.Message;
            }
        }

        /// <summary>
        /// Only the last nested logout, with the counter at 1, ends the server session. The others
        /// only count down.
        /// </summary>
        public void Logout()
        {
            try
            {
                if (sessionId != null && sessionId.Length > 0)
                {
                    if (isLog)
                    {
                        WriteLog("Start LogOut: session id:" + sessionId);
                    }


                    if (loginCounter == 1)
                    {
                        String closing = sessionId;
                        // The id is cleared before the server call, so no caller picks up a
                        // session that is being closed.
                        sessionId = null;
                        DecrementLoginCounter();
                        ws.Logout(closing);
                    }
                    else
                    {
                        DecrementLoginCounter();
                    }



                    if (isLog)
                    {
                        WriteLog("End LogOut: session id:" + sessionId);
                    }
                }
            }
            catch (Exception ex)
            {
                if (isLog)
                    WriteLog(ex.Message + " Trace:" + ex.StackTrace);
                else
                    WriteLog(ex.Message);
                // After any failure the session id is dropped, so the next Login opens a new one.
                sessionId = null;
            }
        }

        protected void waitForSession()
        {
            if (isLog)
            {
                WriteLog(string.Format("Checking if session is ready (loginCounter={0}, sessionId={1})", loginCounter, sessionId));
            }
            // Polls every 100 ms while a login is counted but has no session id yet.
            while (loginCounter > 0 && sessionId == null)
                Thread.Sleep(100);
        }
        /// <summary>
        /// Login, one call, then Logout in the finally. A failed login is rethrown with its
        /// message. A failed call is only logged and gives false.
        /// </summary>
        public bool IsCreateNewAttachmentFromAttachmentEnabled(String fileId)
        {
            ReferenceHelper.useWindowsUser = config.UseUserWindows.ToString();
            bool result = false;
            try
            {
                String mes = Login(config.UserLogin, getPassword(), config.Locale, config.WebServiceConfig.ProxyDomain);
                if (mes != null)
                    throw new Exception(mes);
                try
                {
                    if (isLog)
                    {
                        WriteLog("Start IsMainAttachment: session id:" + sessionId);
                    }

                    result = ws.IsCreateNewAttachmentFromAttachmentEnabled(sessionId, fileId);

                    if (isLog)
                    {
                        WriteLog("End IsMainAttachment: session id:" + sessionId);
                    }
                }
                catch (Exception ex)
                {
                    if (isLog)
                        WriteLog(ex.Message + " Trace:" + ex.StackTrace);
                    else
                        WriteLog(ex.Message);
                }
            }
            catch (Exception e)
            {
                if (isLog)
                    WriteLog(e.Message + " Trace:" + e.StackTrace);
                else
                    WriteLog(e.Message);
                throw e;
            }
            finally
            {
                Logout();
            }

            return result;
        }

        /// <summary>
        /// Same pattern as IsCreateNewAttachmentFromAttachmentEnabled. A failed call gives false.
        /// </summary>
        public bool IsCurrentUserCanSelectMainAttachments(String fileId)
        {
            ReferenceHelper.useWindowsUser = config.UseUserWindows.ToString();
            bool result = false;
            try
            {
                String mes = Login(config.UserLogin, getPassword(), config.Locale, config.WebServiceConfig.ProxyDomain);
                if (mes != null)
                    throw new Exception(mes);
                try
                {
                    if (isLog)
                    {
                        WriteLog("Start IsCurrentUserCanSelectMainAttachments: session id:" + sessionId);
                    }

                    result = ws.IsCurrentUserCanSelectMainAttachments(sessionId, fileId);

                    if (isLog)
                    {
                        WriteLog("End IsCurrentUserCanSelectMainAttachments: session id:" + sessionId);
                    }
                }
                catch (Exception ex)
                {
                    if (isLog)
                        WriteLog(ex.Message + " Trace:" + ex.StackTrace);
                    else
                        WriteLog(ex.Message);
                }
            }
            catch (Exception e)
            {
                if (isLog)
                    WriteLog(e.Message + " Trace:" + e.StackTrace);
                else
                    WriteLog(e.Message);
                throw e;
            }
            finally
            {
                Logout();
            }

            return result;
        }

        /// <summary>
        /// Same pattern. A failed call gives "".
        /// </summary>
        public string GetAttachmentName(String fileId)
        {
            ReferenceHelper.useWindowsUser = config.UseUserWindows.ToString();
            string result = "";
            try
            {
                String mes = Login(config.UserLogin, getPassword(), config.Locale, config.WebServiceConfig.ProxyDomain);
                if (mes != null)
                    throw new Exception(mes);
                try
                {
                    if (isLog)
                    {
                        WriteLog("Start GetAttachmentName: session id:" + sessionId + " attachment id:" + fileId);
                    }
                    result = ws.GetAttachmentName(sessionId, fileId);


                    if (isLog)
                    {
                        WriteLog("End IsCurrentUserCanSelectMainAttachments: session id:" + sessionId);
                    }
                }
                catch (Exception ex)
                {
                    if (isLog)
                        WriteLog(ex.Message + " Trace:" + ex.StackTrace);
                    else
                        WriteLog(ex.Message);
                }
            }
            catch (Exception e)
            {
                if (isLog)
                    WriteLog(e.Message + " Trace:" + e.StackTrace);
                else
                    WriteLog(e.Message);
                throw e;
            }
            finally
            {
                Logout();
            }

            return result;
        }





        /// <summary>
        /// The permission is named entityName + ":create", so "doc" asks for "doc:create". A failed
        /// call gives false.
        /// </summary>
        public bool IsPermittedEntityCreate(string entityName)
        {
            ReferenceHelper.useWindowsUser = config.UseUserWindows.ToString();
            bool result = false;
            try
            {
                String mes = Login(config.UserLogin, getPassword(), config.Locale, config.WebServiceConfig.ProxyDomain);
                if (mes != null)
                    throw new Exception(mes);
                try
                {
                    if (isLog)
                    {
                        WriteLog("Start IsPermittedDocumentCreate: session id:" + sessionId);
                    }

                    result = ws.IsPermittedEntity(sessionId, entityName + ":create");

                    if (isLog)
                    {
                        WriteLog("End IsPermittedDocumentCreate: session id:" + sessionId);
                    }
                }
                catch (Exception ex)
                {
                    if (isLog)
                        WriteLog(ex.Message + " Trace:" + ex.StackTrace);
                    else
                        WriteLog(ex.Message);
                }
            }
            catch (Exception e)
            {
                if (isLog)
                    WriteLog(e.Message + " Trace:" + e.StackTrace);
                else
                    WriteLog(e.Message);
                throw e;
            }
            finally
            {
                Logout();
            }

            return result;
        }

        public void ReloadThesisStatus(String cardId, String attachId)
        {
            WriteLog("ReloadThesisStatus started");
            // Anything after the first 36 characters is cut: a 36-character id followed by ".docx"
            // keeps only the id.
            if (attachId != null && attachId.Trim().Length >= 36)
            {
                attachId = attachId.Trim().Substring(0, 36);
            }
            // Runs only with a non-empty card id or an attachment id shaped 8-4-4-4-12.
            if ((cardId != null && !"".Equals(cardId)) || (attachId != null && Regex.IsMatch(attachId, @"^\w{8}-\w{4}-\w{4}-\w{4}-\w{12}$")))
            {
                // Same key rule as isAddAttachOVersionEnabled: the attachment id wins over the
                // card id.
                String key = String.IsNullOrEmpty(attachId)
                    ? cardId
                    : attachId;

                // A reload for a key already in progress is dropped, not queued. This return comes
                // before any login, so no logout is needed.
                if (!reloadedFiles.AddIfAbsent(key))
                {
                    return;
                }

                try
                {
                    ReferenceHelper.useWindowsUser = config.UseUserWindows.ToString();
                    String mes = this.Login(config.UserLogin, getPassword(), config.Locale, config.WebServiceConfig.ProxyDomain);
                    if (mes != null)
                        throw new Exception(mes);
                    string combinedStatus = ws.GetAttachActionStatuses(sessionId, attachId, cardId);
                    lock (fileFromPrisalioStatuses)
                    {
                        if (fileFromPrisalioStatuses.ContainsKey(key))
                        {
                            fileFromPrisalioStatuses.Remove(key);
                        }
                        fileFromPrisalioStatuses.Add(key, combinedStatus);
                    }
                }
                catch (Exception ex)
                {
                    // A failed reload removes the entry, so GetStatuses gives null rather than
                    // stale statuses.
                    lock (fileFromPrisalioStatuses)
                        fileFromPrisalioStatuses.Remove(key);
                    if (isLog)
                        WriteLog(ex.Message + " Trace:" + ex.StackTrace);
                    else
                        WriteLog(ex.Message);
                }
                finally
                {
                    // Frees the key for the next reload, whatever the outcome.
                    if (reloadedFiles.Contains(key))
                    {
                        reloadedFiles.Remove(key);
                    }
                    Logout();
                }
            }
            WriteLog("ReloadThesisStatus finished");
        }

        /// <summary>
        /// Parses "a=true;b=false" into {a: true, b: false}. A null key or an unknown key gives
        /// null. Each part must be name=true or name=false, and a repeated name throws.
        /// </summary>
        public Dictionary<String, bool> GetStatuses(String key)
        {
            Dictionary<String, bool> statuses = null;

            String combinedStatus;
            lock (fileFromPrisalioStatuses)
            {
                if (key != null && fileFromPrisalioStatuses.ContainsKey(key) &&
                fileFromPrisalioStatuses.TryGetValue(key, out combinedStatus))
                {
                    statuses = new Dictionary<String, bool>();
                    String[] splittedStatuses = combinedStatus.Split(';');
                    foreach (String submenuStatus in splittedStatuses)
                    {
                        String[] actionStatuses = submenuStatus.Split('=');

                        statuses.Add(actionStatuses[0], bool.Parse(actionStatuses[1]));
                    }
                }
            }

            return statuses;
        }

        public bool isAddAttachOVersionEnabled(String cardId, String attachId)
        {
            Dictionary<String, bool> statuses = GetStatuses((
                String.IsNullOrEmpty(attachId)
                    ? cardId
                    : attachId));

            // Both names must be present in the parsed statuses, or the indexer throws
            // KeyNotFoundException.
            return statuses != null
                && (statuses[ADD_ATTACH]
                    || statuses[ADD_ATTACH_VERSION]);
        }

        public void ClearThesisStatus()
        {
            lock (fileFromPrisalioStatuses)
                fileFromPrisalioStatuses.Clear();
        }

        /// <summary>
        /// Uses the current sessionId without logging in, so the caller must already hold a
        /// session, for example after Connect. Failures are logged and give null. The three methods
        /// below work the same way.
        /// </summary>
        public Hashtable CreateEntity(String entityName, Hashtable fields)
        {
            Hashtable result = null;
            try
            {
                if (isLog)
                {
                    WriteLog("Start CreateEntity: session id:" + sessionId);
                }

                result = ws.CreateEntity(sessionId, entityName, fields);

                if (isLog)
                {
                    WriteLog("End CreateEntity: session id:" + sessionId);
                }
            }
            catch (Exception ex)
            {
                if (isLog)
                    WriteLog(ex.Message + " Trace:" + ex.StackTrace);
                else
                    WriteLog(ex.Message);
            }

            return result;
        }

        public Entity LoadEntity(String entityName, String entityId, List<string> fields)
        {
            Entity result = null;
            try
            {
                if (isLog)
                {
                    WriteLog("Start LoadEntity: session id:" + sessionId);
                }

                result = ws.LoadEntity(sessionId, entityName, entityId, fields);

                if (isLog)
                {
                    WriteLog("End LoadEntity: session id:" + sessionId);
                }
            }
            catch (Exception ex)
            {
                if (isLog)
                    WriteLog(ex.Message + " Trace:" + ex.StackTrace);
                else
                    WriteLog(ex.Message);
            }

            return result;
        }

        public List<Entity> LoadListEntity(String entityName, Hashtable parameters, List<string> fields)
        {
            List<Entity> result = null;

            // Without a session this returns null before any call.
            if (sessionId == null || sessionId == "")
                return null;

            try
            {
                if (isLog)
                {
                    WriteLog("Start LoadListEntity: session id:" + sessionId);
                }

                result = ws.LoadListEntity(sessionId, entityName, parameters, fields);

                if (isLog)
                {
                    WriteLog("End LoadListEntity: session id:" + sessionId);
                }
            }
            catch (Exception ex)
            {
                if (isLog)
                    WriteLog(ex.Message + " Trace:" + ex.StackTrace);
                else
                    WriteLog(ex.Message);
            }

            return result;
        }

        public Hashtable SaveEntity(String entityName, String entityId, Hashtable fields)
        {
            Hashtable result = null;
            try
            {
                if (isLog)
                {
                    WriteLog("Start SaveEntity: session id:" + sessionId);
                }

                result = ws.SaveEntity(sessionId, entityName, entityId, fields);

                if (isLog)
                {
                    WriteLog("End SaveEntity: session id:" + sessionId);
                }
            }
            catch (Exception ex)
            {
                if (isLog)
                    WriteLog(ex.Message + " Trace:" + ex.StackTrace);
                else
                    WriteLog(ex.Message);
            }

            return result;
        }

        #endregion

        public String GetUrl(String url)
        {
            int index = 0, i = 0, quantity = 0;

            while (i < url.Length && quantity != 4)
            {
                if (url[i] == '/')
                {
                    quantity++;
                    index = i;
                }
                i++;
            }
            if (quantity == 4)
            {
                url = config.WebServiceConfig.Url + url.Substring(index);
                return url;
            }
            throw new Exception("ERROR: GetUrl error");
        }

        String currentUserId = null;
        private String addUserInUrl(String url)
        {
            // "&user=" is appended only once the user id is known, only to "/open?" links, and
            // never twice.
            if (currentUserId != null)
            {
                if (url != null && !url.Contains("&user=") && url.Contains("/open?"))
                {
                    url = url + "&user=" + currentUserId;
                }
            }
            return url;
        }

        private String removeLastSlashes(String url)
        {
            if (url == null)
                return url;

            while (url.EndsWith("//") || url.EndsWith("/"))
                url = url.Substring(0, url.Length - 1);

            return url;
        }

        /// <summary>
        /// Looks up sec$User with id "currentOrSubstitutedUserId" and keeps the first row's id. An
        /// empty result gives null. A failure is logged and leaves the previous value.
        /// </summary>
        public String getCurrentUserId(String sessionId)
        {
            if (sessionId == null || sessionId == "")
                return null;
            try
            {
                Hashtable sqlParams = new Hashtable();
                sqlParams.Add("id", "currentOrSubstitutedUserId");

                List<string> fields = new List<string>();
                fields.Add("id");

                List<Entity> result = ws.LoadListEntity(sessionId, "sec$User", sqlParams, fields);
                if (result == null || result.Count == 0)
                    currentUserId = null;
                else
                {
                    currentUserId = result[0].Id;
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex.Message + "\n" + ex.StackTrace);
            }

            return currentUserId;
        }

        /// <summary>
        /// Uses the address as given. OpenUrl instead moves it onto the configured server through
        /// GetUrl. Any failure becomes "Open_url_is_failed", which ErrorMessegeHelper shows with
        /// its own message.
        /// </summary>
        public void OpenUrlSimple(String url)
        {
            try
            {
                url = removeLastSlashes(url);
                url = addUserInUrl(url);
                url = ReferenceHelper.addAnonymousParamIfNotDomainUser(url, true);

                String path = config.BrowserPath;
                // The configured browser is used only when its path ends in ".exe" and the file
                // exists. Otherwise the shell opens the URL with the default handler.
                if (path != null && path.EndsWith(".exe") && File.Exists(path))
                {
                    new Process()
                    {
                        StartInfo = {
                                        FileName = path,
                                        Arguments = url
                                    }
                    }.Start();
                }
                else
                {
                    Process.Start(url);
                }
            }
            catch (Exception ex)
            {
                if (config.IsLog)
                {
                    WriteLog(ex.Message + " Trace:" + ex.StackTrace);
                }
                throw new Exception("Open_url_is_failed");
            }
        }

        public void OpenUrl(String url)
        {
            url = addUserInUrl(url);
            url = ReferenceHelper.addAnonymousParamIfNotDomainUser(url, true);
            try
            {
                String path = config.BrowserPath;
                if (path != null && path.EndsWith(".exe") && File.Exists(path))
                {
                    new Process()
                    {
                        StartInfo = {
                                        FileName = path,
                                        Arguments = GetUrl(url)
                                    }
                    }.Start();
                }
                else
                {
                    Process.Start(GetUrl(url));
                }
            }
            catch (Exception ex)
            {
                if (config.IsLog)
                {
                    WriteLog(ex.Message + " Trace:" + ex.StackTrace);
                }
                // ErrorMessegeHelper does not match this text, so it shows the general service
                // error.
                throw new Exception("ERROR: Open url is failed");
            }
        }

        public void OpenApp()
        {
            String url = config.WebServiceConfig.Url;
            url = removeLastSlashes(url);
            url = url.Substring(0, url.Length - 2);
            OpenUrl(url);
        }

        public void OpenScreen(String screen)
        {
            String url = config.WebServiceConfig.Url;
            url = removeLastSlashes(url);
            url = url.Substring(0, url.Length - 3) + "/open?screen=" + screen;
            OpenUrl(url);
        }


        public void ChengeLocale()
        {
            foreach (IListenerCulture listener in listenersCulture)
                listener.ChangedCulture();
        }

        public static void ClearMemory()
        {
            // Passing -1 for both sizes asks Windows to trim the process working set.
            SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);
        }

        /// <summary>
        /// Lowercase hex, 32 characters. The server must compute the same digest for the login to
        /// match.
        /// </summary>
        public static String GetMd5Hash(String input)
        {
            MD5 md5Hasher = MD5.Create();
            byte[] data = md5Hasher.ComputeHash(Encoding.UTF8.GetBytes(input));
            StringBuilder sBuilder = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString("x2"));
            }
            return sBuilder.ToString();
        }

        /// <summary>
        /// PBKDF2 through Rfc2898DeriveBytes with a fixed salt, 20000 iterations and 20 bytes,
        /// giving 40 lowercase hex characters. Changing the salt, the count or the length breaks
        /// STD logins.
        /// </summary>
        public static String GetSHA1Hash(String input)
        {
            String salt = "SALT_PLACEHOLDER"; //salt
            int iterations = 20000; //количество итераций
            Rfc2898DeriveBytes bytes = new Rfc2898DeriveBytes(input, Encoding.UTF8.GetBytes(salt), iterations);
            StringBuilder sBuilder = new StringBuilder();

            byte[] byteval = bytes.GetBytes(20); //Длина ключа 20
            for (int i = 0; i < byteval.Length; i++)
            {
                sBuilder.Append(byteval[i].ToString("x2"));
            }
            return sBuilder.ToString();
        }

        /// <summary>
        /// A null or empty string throws. The text is written through DES and returned as Base64.
        /// </summary>
        public static String Encrypt(String originalString)
        {
            if (String.IsNullOrEmpty(originalString))
            {
                throw new ArgumentNullException("Null string");
            }
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            MemoryStream memoryStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, des.CreateEncryptor(key, key), CryptoStreamMode.Write);
            StreamWriter writer = new StreamWriter(cryptoStream);
            writer.Write(originalString);
            writer.Flush();
            // FlushFinalBlock writes the padded last block, and without it that block would be
            // missing. The writer is flushed first so all the text has reached the crypto stream.
            cryptoStream.FlushFinalBlock();
            writer.Flush();
            // GetBuffer can be longer than the data, so only Length bytes are encoded.
            return Convert.ToBase64String(memoryStream.GetBuffer(), 0, (int)memoryStream.Length);
        }

        public static String Decrypt(String cryptedString)
        {
            // An empty string comes back as "". Null throws. Text that is not Base64, or was made
            // with another key, throws from the conversion or the decryption.
            if ("".Equals(cryptedString))
                return "";
            if (String.IsNullOrEmpty(cryptedString))
            {
                throw new ArgumentNullException("Null string");
            }
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(cryptedString));
            CryptoStream cryptoStream = new CryptoStream(memoryStream, des.CreateDecryptor(key, key), CryptoStreamMode.Read);
            StreamReader reader = new StreamReader(cryptoStream);
            return reader.ReadToEnd();
        }

        /// <summary>
        /// Writes defaults only when neither the current-user key nor the key from
        /// Advapi32Utils.GetConfigKey exists. Settings already stored are never overwritten.
        /// </summary>
        public static void InitDefaultConfig(CoreConfig config)
        {
            if (config == null || (config != null && config.WebServiceConfig == null))
                throw new Exception("CoreConfig or WebServiceConfig is null");

            RegistryKey app = Registry.CurrentUser.OpenSubKey("Software\\Welvobex\\Config\\");
            if (null != app)
            {
                app.Close();
            }
            else
            {
                IntPtr hKey = Advapi32Utils.GetConfigKey();
                if (hKey != IntPtr.Zero)
                    return;
                app = Registry.CurrentUser.CreateSubKey("Software\\Welvobex\\Config\\");
                try
                {
                    app.SetValue("APP_URL", config.WebServiceConfig.Url != null ? config.WebServiceConfig.Url : "", RegistryValueKind.String);
                    app.SetValue("APP_LOGIN", config.UserLogin != null ? config.UserLogin : "", RegistryValueKind.String);
                    app.SetValue("APP_PASSWORD", config.UserPassword != null ? config.UserPassword : "", RegistryValueKind.String);
                    app.SetValue("DOMAIN", config.WebServiceConfig.ProxyDomain != null ? config.WebServiceConfig.ProxyDomain : "", RegistryValueKind.String);
                    app.SetValue("LANGUAGE", config.Locale != null ? config.Locale : "", RegistryValueKind.String);
                    app.SetValue("USE_PROXY", config.WebServiceConfig.ProxyEnabled.ToString(), RegistryValueKind.String);
                    app.SetValue("PROXY_HOST", config.WebServiceConfig.ProxyHost != null ? config.WebServiceConfig.ProxyHost : "", RegistryValueKind.String);
                    app.SetValue("PROXY_PORT", config.WebServiceConfig.ProxyPort.ToString(), RegistryValueKind.DWord);
                    app.SetValue("PROXY_LOGIN", config.WebServiceConfig.ProxyLogin != null ? config.WebServiceConfig.ProxyLogin : "", RegistryValueKind.String);
                    app.SetValue("PROXY_PASSWORD", String.IsNullOrEmpty(config.WebServiceConfig.ProxyPassword) ? "" : Encrypt(config.WebServiceConfig.ProxyPassword), RegistryValueKind.String);
                    app.SetValue("BROWSER", config.BrowserPath != null ? config.BrowserPath : "", RegistryValueKind.String);
                    app.SetValue("USE_WINDOWS_USER", config.UseUserWindows.ToString(), RegistryValueKind.String);
                }
                catch (Exception e)
                {
                    WriteLog("\nERROR: " + e.Message);
                    WriteLog("\nTRACE: " + e.StackTrace);
                }
                finally
                {
                    if (app != null)
                        app.Close();
                }
            }
        }

        /// <summary>
        /// Sources in order: the userConfList.xml entry numbered "1", then the current-user key,
        /// then the key from Advapi32Utils.GetConfigKey. Locale, browser and sync period come from
        /// assistantConf.xml, or else from the registry with defaults "ru" and 10. IsLog always
        /// comes from the registry. A parse error is logged, and fields already set keep their new
        /// values.
        /// </summary>
        public static void LoadConfig(CoreConfig config)
        {
            RegistryKey app = null;
            IntPtr hKey = IntPtr.Zero;
            try
            {
                app = Registry.CurrentUser.OpenSubKey("Software\\Welvobex\\Config\\");
                if (File.Exists(USERS_CONF_PATH))
                {
                    configs userConfig = UserConfigXmlWorker.LoadXml(USERS_CONF_PATH);
                    foreach (var configList in userConfig.Items)
                    {
                        foreach (var entry in configList.config)
                        {

                            if ("1".Equals(entry.numberConfig))
                            {
                                config.WebServiceConfig.Url = entry.url;
                                config.UserLogin = entry.login;
                                config.UserPassword = entry.password;
                                config.WebServiceConfig.ProxyDomain = entry.domain;
                                config.WebServiceConfig.ProxyEnabled = Boolean.Parse(entry.proxyEnabled);
                                config.WebServiceConfig.ProxyHost = entry.proxyHost;
                                config.WebServiceConfig.ProxyLogin = entry.proxyLogin;
                                config.WebServiceConfig.ProxyPort = int.Parse(entry.proxyPort);
                                config.WebServiceConfig.ProxyPassword = Decrypt(entry.proxyPassword);
                                config.UseUserWindows = bool.Parse(entry.useWindowsLogin);
                                // break ends only the inner loop, so an entry numbered "1" in a
                                // later list overwrites this one.
                                break;
                            }
                        }
                    }
                }
                else
                {
                    if (null == app)
                    {
                        hKey = Advapi32Utils.GetConfigKey();
                        if (hKey != IntPtr.Zero)
                        {
                            config.WebServiceConfig.Url = (String)Advapi32Utils.RegQueryValue(hKey, "APP_URL");
                            config.UserLogin = (String)Advapi32Utils.RegQueryValue(hKey, "APP_LOGIN");
                            config.UserPassword = Advapi32Utils.RegQueryValue(hKey, "APP_PASSWORD") == null ? "" : (String)Advapi32Utils.RegQueryValue(hKey, "APP_PASSWORD");
                            config.WebServiceConfig.ProxyDomain = (String)Advapi32Utils.RegQueryValue(hKey, "DOMAIN");
                            config.WebServiceConfig.ProxyEnabled = Boolean.Parse(Advapi32Utils.RegQueryValue(hKey, "USE_PROXY") == null ? "false" : (String)Advapi32Utils.RegQueryValue(hKey, "USE_PROXY"));
                            config.WebServiceConfig.ProxyHost = (String)Advapi32Utils.RegQueryValue(hKey, "PROXY_HOST");
                            config.WebServiceConfig.ProxyPort = Int32.Parse(Advapi32Utils.RegQueryValue(hKey, "PROXY_PORT") == null ? "0" : "" + Advapi32Utils.RegQueryValue(hKey, "PROXY_PORT"));
                            config.WebServiceConfig.ProxyLogin = (String)Advapi32Utils.RegQueryValue(hKey, "PROXY_LOGIN");
                            config.WebServiceConfig.ProxyPassword = Advapi32Utils.RegQueryValue(hKey, "PROXY_PASSWORD") != null && (String)Advapi32Utils.RegQueryValue(hKey, "PROXY_PASSWORD") != "" ? Decrypt((String)Advapi32Utils.RegQueryValue(hKey, "PROXY_PASSWORD")) : "";
                            config.UseUserWindows = Boolean.Parse(Advapi32Utils.RegQueryValue(hKey, "USE_WINDOWS_USER") == null ? "false" : (String)Advapi32Utils.RegQueryValue(hKey, "USE_WINDOWS_USER"));
                        }
                    }
                    else
                    {
                        config.WebServiceConfig.Url = (String)app.GetValue("APP_URL");
                        config.UserLogin = (String)app.GetValue("APP_LOGIN");
                        config.UserPassword = app.GetValue("APP_PASSWORD") == null ? "" : (String)app.GetValue("APP_PASSWORD");
                        config.WebServiceConfig.ProxyDomain = (String)app.GetValue("DOMAIN");
                        config.WebServiceConfig.ProxyEnabled = Boolean.Parse(app.GetValue("USE_PROXY") == null ? "false" : (String)app.GetValue("USE_PROXY"));
                        config.WebServiceConfig.ProxyHost = (String)app.GetValue("PROXY_HOST");
                        config.WebServiceConfig.ProxyPort = Int32.Parse(app.GetValue("PROXY_PORT") == null ? "0" : "" + app.GetValue("PROXY_PORT"));
                        config.WebServiceConfig.ProxyLogin = (String)app.GetValue("PROXY_LOGIN");
                        config.WebServiceConfig.ProxyPassword = app.GetValue("PROXY_PASSWORD") != null && (String)app.GetValue("PROXY_PASSWORD") != "" ? Decrypt((String)app.GetValue("PROXY_PASSWORD")) : "";
                        config.UseUserWindows = Boolean.Parse(app.GetValue("USE_WINDOWS_USER") == null ? "false" : (String)app.GetValue("USE_WINDOWS_USER"));
                    }
                }
                if (File.Exists(REMINDER_CONF_PATH))
                {
                    config reminderConfigs = ReminderConfigXmlWorker.LoadXml(REMINDER_CONF_PATH);
                    config.BrowserPath = reminderConfigs.browser;
                    config.Locale = reminderConfigs.locale;
                    config.PeriodicitySynch = Int32.Parse(reminderConfigs.periodisitySynch);
                }
                else
                {
                    if (app != null)
                    {
                        config.Locale = (String)(app.GetValue("LANGUAGE") == null ? "ru" : app.GetValue("LANGUAGE"));
                        config.BrowserPath = (String)app.GetValue("BROWSER");
                        config.PeriodicitySynch = Int32.Parse(app.GetValue("PERIODICITY_SYNCH") == null ? "10" : "" + app.GetValue("PERIODICITY_SYNCH"));
                    }
                    else if (hKey != IntPtr.Zero)
                    {
                        config.Locale = (String)(Advapi32Utils.RegQueryValue(hKey, "LANGUAGE") == null ? "ru" : Advapi32Utils.RegQueryValue(hKey, "LANGUAGE"));
                        config.BrowserPath = (String)Advapi32Utils.RegQueryValue(hKey, "BROWSER");
                        config.PeriodicitySynch = Int32.Parse(Advapi32Utils.RegQueryValue(hKey, "PERIODICITY_SYNCH") == null ? "10" : "" + Advapi32Utils.RegQueryValue(hKey, "PERIODICITY_SYNCH"));
                    }
                }
                if (app != null)
                {
                    config.IsLog = Boolean.Parse(app.GetValue("IS_LOG") == null ? "false" : (String)app.GetValue("IS_LOG"));
                }
                else if (hKey != IntPtr.Zero)
                {
                    config.IsLog = Boolean.Parse(Advapi32Utils.RegQueryValue(hKey, "IS_LOG") == null ? "false" : (String)Advapi32Utils.RegQueryValue(hKey, "IS_LOG"));
                }
            }
            catch (Exception e)
            {
                WriteLog("\nERROR: " + e.Message);
                WriteLog("\nTRACE: " + e.StackTrace);
            }
            finally
            {
                if (app != null)
                {
                    app.Close();
                }
            }
        }

        /// <summary>
        /// The registry key is always written. The two XML files are updated only if they already
        /// exist, and never created. In userConfList.xml only the entry numbered "1" changes.
        /// IS_LOG and PERIODICITY_SYNCH are not written here.
        /// </summary>
        public static void SaveConfig(CoreConfig config)
        {
            //Сохранение значений констант в файлах конфигурации
            RegistryKey app = Registry.CurrentUser.CreateSubKey("Software\\Welvobex\\Config\\");
            try
            {
                app.SetValue("APP_URL", config.WebServiceConfig.Url != null ? config.WebServiceConfig.Url : "", RegistryValueKind.String);
                app.SetValue("APP_LOGIN", config.UserLogin != null ? config.UserLogin : "", RegistryValueKind.String);
                // UserPassword is written as held. PropertyForm encrypts it before saving, while
                // the proxy password is encrypted here.
                app.SetValue("APP_PASSWORD", config.UserPassword != null ? config.UserPassword : "", RegistryValueKind.String);
                app.SetValue("DOMAIN", config.WebServiceConfig.ProxyDomain != null ? config.WebServiceConfig.ProxyDomain : "", RegistryValueKind.String);
                app.SetValue("LANGUAGE", config.Locale != null ? config.Locale : "", RegistryValueKind.String);
                app.SetValue("USE_PROXY", config.WebServiceConfig.ProxyEnabled.ToString(), RegistryValueKind.String);
                app.SetValue("PROXY_HOST", config.WebServiceConfig.ProxyHost != null ? config.WebServiceConfig.ProxyHost : "", RegistryValueKind.String);
                app.SetValue("PROXY_PORT", config.WebServiceConfig.ProxyPort.ToString(), RegistryValueKind.String);
                app.SetValue("PROXY_LOGIN", config.WebServiceConfig.ProxyLogin != null ? config.WebServiceConfig.ProxyLogin : "", RegistryValueKind.String);
                app.SetValue("PROXY_PASSWORD", String.IsNullOrEmpty(config.WebServiceConfig.ProxyPassword) ? "" : Encrypt(config.WebServiceConfig.ProxyPassword), RegistryValueKind.String);
                app.SetValue("BROWSER", config.BrowserPath != null ? config.BrowserPath : "", RegistryValueKind.String);
                app.SetValue("USE_WINDOWS_USER", config.UseUserWindows.ToString(), RegistryValueKind.String);
            }
            catch (Exception e)
            {
                WriteLog("\nERROR: " + e.Message);
                WriteLog("\nTRACE: " + e.StackTrace);
            }
            finally
            {
                if (app != null)
                    app.Close();
            }
            configs userConfigs = null;
            if (File.Exists(USERS_CONF_PATH))
            {
                userConfigs = UserConfigXmlWorker.LoadXml(USERS_CONF_PATH);
                foreach(var configList in userConfigs.Items)
                {
                    foreach (var entry in configList.config)
                    {
                        if ("1".Equals(entry.numberConfig))
                        {
                            entry.url = config.WebServiceConfig.Url != null ? config.WebServiceConfig.Url : "";
                            entry.login = config.UserLogin != null ? config.UserLogin : "";
                            entry.password = config.UserPassword != null ? config.UserPassword : "";
                            entry.domain = config.WebServiceConfig.ProxyDomain != null ? config.WebServiceConfig.ProxyDomain : "";
                            entry.proxyEnabled = config.WebServiceConfig.ProxyEnabled.ToString();
                            entry.proxyHost = config.WebServiceConfig.ProxyHost != null ? config.WebServiceConfig.ProxyHost : "";
                            entry.proxyLogin = config.WebServiceConfig.ProxyLogin != null ? config.WebServiceConfig.ProxyLogin : "";
                            entry.proxyPort = config.WebServiceConfig.ProxyPort.ToString();
                            entry.proxyPassword = String.IsNullOrEmpty(config.WebServiceConfig.ProxyPassword) ? "" : Encrypt(config.WebServiceConfig.ProxyPassword);
                            entry.useWindowsLogin = config.UseUserWindows.ToString();
                            break;
                        }

                    }
                }
                UserConfigXmlWorker.SaveXml(USERS_CONF_PATH, userConfigs);
            }
            config reminderConfigs = null;
            if (File.Exists(REMINDER_CONF_PATH))
            {
                reminderConfigs = ReminderConfigXmlWorker.LoadXml(REMINDER_CONF_PATH);
                reminderConfigs.browser = config.BrowserPath != null ? config.BrowserPath : "";
                reminderConfigs.locale = config.Locale != null ? config.Locale : "";
                ReminderConfigXmlWorker.SaveXml(REMINDER_CONF_PATH, reminderConfigs);
            }
        }

        /// <summary>
        /// Adds or removes this program under the per-user Run key with name as the value name. It
        /// returns false when the registry write fails. A missing value causes no error on removal.
        /// </summary>
        public static bool SetAutorunValue(bool autorun, String name)
        {
            //Добавление программы в автозапуск
            string ExePath = Application.ExecutablePath;
            RegistryKey reg;
            reg = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run\\");
            try
            {
                if (autorun)
                    reg.SetValue(name, ExePath);
                else
                    reg.DeleteValue(name, false);
                reg.Close();
            }
            catch (Exception ex)
            {
                WriteLog("ERROR:" + ex.Message);
                WriteLog("STACK TRACE:" + ex.StackTrace);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets HideSharePwds to 1 or removes it. It returns false when the registry write fails.
        /// </summary>
        public static bool SetPasswordValue(bool hidePass)
        {
            RegistryKey reg;
            String name = "HideSharePwds";
            reg = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Policies\\Network");
            try
            {
                if (hidePass)
                    reg.SetValue(name, 1, RegistryValueKind.DWord);
                else
                    reg.DeleteValue(name, false);
                reg.Close();
            }
            catch (Exception ex)
            {
                WriteLog("ERROR:" + ex.Message);
                WriteLog("STACK TRACE:" + ex.StackTrace);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Never throws. Failures go to the console. Each call appends one line, prefixed with the
        /// local time, to the file for the current day.
        /// </summary>
        public static void WriteLog(String str)
        {
            try
            {
                if (!Directory.Exists(USER_PATH))
                    Directory.CreateDirectory(USER_PATH);
                if (!Directory.Exists(USER_LOGS_PATH))
                    Directory.CreateDirectory(USER_LOGS_PATH);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            FileStream fs = null;
            StreamWriter sw = null;
            try
            {
                fs = new FileStream(USER_LOGS_PATH + LogName, FileMode.Append);
                sw = new StreamWriter(fs);
                sw.WriteLine(DateTime.Now.ToString() + ":" + str);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            finally
            {
                if (sw != null)
                    sw.Close();
                if (fs != null)
                    fs.Close();
            }
        }

        /// <summary>
        /// Deletes old logs in both folders, then makes sure the file for the current day exists.
        /// </summary>
        public static void RemoveOldLogFiles()
        {
            RemoveOldLogFiles(USER_PATH);
            RemoveOldLogFiles(USER_LOGS_PATH);
            try
            {
                if (!Directory.Exists(USER_PATH))
                    Directory.CreateDirectory(USER_PATH);
                if (!Directory.Exists(USER_LOGS_PATH))
                    Directory.CreateDirectory(USER_LOGS_PATH);
                FileStream fs = new FileStream(USER_LOGS_PATH + LogName, FileMode.OpenOrCreate);
                fs.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        private static void RemoveOldLogFiles(String path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    // Only files named LOG_NAME*.log are considered.
                    String[] logs = Directory.GetFiles(path, LOG_NAME + "*.log");
                    foreach (String log in logs)
                    {
                        DateTime created = File.GetCreationTime(log);
                        // Age in days from the creation time: milliseconds / 1000 / 60 / 60 / 24.
                        // A file created 32 days ago is deleted, one created 31 days ago is kept.
                        if(((long)(DateTime.Now - created).TotalMilliseconds) / 24d / 60d / 60d / 1000d > 31d)
                            File.Delete(log);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        public static void LogStackTrace()
        {
            try
            {
                String fullStackTrace = "";
                String method = "";
                StackTrace trace = new StackTrace();
                StackFrame[] frames = trace.GetFrames();
                foreach (StackFrame frame in frames)
                {
                    method = frame.GetMethod().Name;
                    // This method's own frame is skipped. The first remaining frame names the
                    // header and the rest are listed under it, indented.
                    if (MethodInfo.GetCurrentMethod().Name.Equals(method))
                        continue;
                    if (!String.IsNullOrEmpty(fullStackTrace))
                        fullStackTrace += "\n    " + frame.GetMethod().Name;
                    else fullStackTrace = "Stack trace for " + method + ":";
                }
                if (!String.IsNullOrEmpty(fullStackTrace))
                    WriteLog(fullStackTrace);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        public static void UpdateFileGlobalEditableById(String fileId, bool globalEditable)
        {
            // Removed first because Dictionary.Add throws on a key that already exists.
            RemoveGlobalEditableById(fileId);
            fileGlobalEditable.Add(fileId, globalEditable);
        }

        public static void RemoveGlobalEditableById(String fileId)
        {
            if (fileGlobalEditable.ContainsKey(fileId))
            {
                fileGlobalEditable.Remove(fileId);
            }
        }

        public static Boolean GetGlobalEditableById(String fileId)
        {
            Boolean globalEditable;
            // An unknown id leaves the default, so it gives false.
            fileGlobalEditable.TryGetValue(fileId, out globalEditable);
            return globalEditable;
        }
    }
}
