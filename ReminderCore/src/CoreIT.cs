/*
 * Wraps a web service client in one shared instance that holds the settings, the login password
 * and the current session id, and offers permission, entity, card-type and URL-opening operations
 * on top of it. LoadConfig fills a CoreConfig from a user XML file or the registry, and SaveConfig
 * writes it back; GetInstance hands the config to the constructor, where UpdateSettings derives
 * the password and builds or refreshes the client. CreateTask, CreateDocument and
 * IsPermittedEntityCreate each log in, use sessionId, and log out in a finally block. A static
 * counter lets a nested Login reuse the open session, so only the Logout that brings it down from
 * one ends the server session. Static helpers hash or encrypt passwords, edit registry values,
 * append to a daily log file and delete log files older than 31 days.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Net;
using Microsoft.Win32;
using System.Xml.Serialization;
using System.Web;
using ReminderCore.xml;
using ReminderCore.utils;
using System.Runtime.CompilerServices;

namespace ReminderCore
{
    /// <summary>
    /// One shared instance comes from GetInstance: the config, client, password, sessionId, card
    /// types and listener lists are per instance, while the paths, DES key and login counter are
    /// static and shared by every caller.
    /// </summary>
    public class CoreIT
    {
        public static string NAME = "Core";
        /// <summary>
        /// Prefix of each daily log file name; LogName builds the name from it and
        /// RemoveOldLogFiles matches on it, so changing it stops the cleanup of files written under
        /// the old prefix.
        /// </summary>
        public static string LOG_NAME = "Outlook";
        /// <summary>
        /// Folder under the user's local application data that holds the logs folder and both XML
        /// config files; WriteLog and RemoveOldLogFiles create it when it is absent.
        /// </summary>
        public static string USER_PATH = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\welvobex\\assistant";
        public static string USER_LOGS_PATH = USER_PATH + "\\logs";
        public static long MAX_FILE_SIZE = 10000000;
        /// <summary>
        /// Number of passes of the GetAuthType loop before it gives up with AuthType.NULL; with 2,
        /// an error that is only logged gets exactly one more try.
        /// </summary>
        public static int ATTEMPTS_COUNT = 2;

        /// <summary>
        /// When this file exists, LoadConfig takes the connection settings from its entry whose
        /// numberConfig is "1" instead of from the registry, and SaveConfig rewrites that entry.
        /// </summary>
        public static string USERS_CONF_PATH = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\welvobex\\assistant\\userConfList.xml";
        /// <summary>
        /// When present, this file supplies the browser path, locale and sync period in LoadConfig,
        /// taking precedence over the registry, and SaveConfig updates it.
        /// </summary>
        public static string REMINDER_CONF_PATH = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\welvobex\\assistant\\assistantConf.xml";
        /// <summary>
        /// The same bytes serve as both DES key and IV in Encrypt and Decrypt, so stored values can
        /// be read back only while this array stays unchanged; DES needs exactly 8 bytes for each.
        /// </summary>
        static byte[] key = Encoding.ASCII.GetBytes("CHANGEME");
        /// <summary>
        /// Guards only the create-once check in GetInstance.
        /// </summary>
        private static readonly object instanceLock = new object();
        /// <summary>
        /// Result of GetAuthType: AD when the service answers true, STD when it answers false, NULL
        /// when no attempt got an answer; Login uses it to choose the password form and the login
        /// name.
        /// </summary>
        public enum AuthType
        {
            AD,
            STD,
            NULL
        };
        /// <summary>
        /// Used by ClearMemory; passing -1 for both sizes asks Windows to trim the working set of
        /// the process.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool SetProcessWorkingSetSize(IntPtr handle,
                                            int minimumWorkingSetSize,
                                            int maximumWorkingSetSize);
        [DllImport("user32.dll")]
        public static extern void FlashWindow(IntPtr a, bool b);
        /// <summary>
        /// Set once by GetInstance; CreateTask calls OpenUrl through this field rather than through
        /// this.
        /// </summary>
        protected static CoreIT core;
        protected CoreConfig config;
        /// <summary>
        /// Built once by UpdateSettings from config.WebServiceConfig; the auth-type, login, logout,
        /// entity, permission and card-type calls all go through it.
        /// </summary>
        protected WebServiceClient ws;
        /// <summary>
        /// Set by Login from ws.Login, and cleared by Logout when the last counted login ends or
        /// when logout fails; the entity methods send it as-is, and some of them return early when
        /// it is null or empty.
        /// </summary>
        protected string sessionId;
        /// <summary>
        /// Plain password derived by UpdateSettings: decrypted from the config when EncryptPassword
        /// is set (empty if decryption fails), otherwise copied; Login hashes it for STD servers.
        /// </summary>
        protected string password;
        /// <summary>
        /// Replaced by GetAllowCardTypes on success and reset to an empty list on failure, so it
        /// mirrors the last fetch.
        /// </summary>
        protected List<thesis.allowCardType> allowCardTypes = new List<thesis.allowCardType>();
        // список доступных типов карточек
        public List<thesis.allowCardType> AllowCardTypes { get => allowCardTypes; set => allowCardTypes = value; }

        /// <summary>
        /// Copied from config by UpdateSettings; when true, the methods add start and end markers
        /// and stack traces to the log, otherwise most of them log only the error message.
        /// </summary>
        protected bool isLog = false;
        /// <summary>
        /// Использование статичного счетчика Login-сессий.
        /// При попытке провести Login метод Login возвращает null, но фактически Login не проводится.
        /// </summary>
        protected static int loginCounter = 0;
        /// <summary>
        /// Interlocked keeps the static count consistent across threads. Login raises it for each
        /// nested call and before each real ws.Login call, lowering it again when that call throws;
        /// Logout lowers it once per call made while a session id is set.
        /// </summary>
        protected static void IncrementLoginCounter() { Interlocked.Increment(ref loginCounter); }
        protected static void DecrementLoginCounter() { Interlocked.Decrement(ref loginCounter); }

        /// <summary>
        /// The leading backslash lets callers append the name straight to USER_LOGS_PATH; the date
        /// part in yyyy-MM-dd gives one file per day, and the name is rebuilt on each call, so
        /// writes after midnight go to the next file.
        /// </summary>
        public static String LogName
        {
            get
            {
                return "\\" + LOG_NAME + "-" + DateTime.Now.ToString("yyyy-MM-dd") + ".log";
            }
        }

        public bool IsLog
        {
            get { return isLog; }
        }

        /// <summary>
        /// Listener lists exposed through the properties below for callers to fill; ChengeLocale
        /// notifies each entry of the culture list in order.
        /// </summary>
        protected List<IListenerCulture> listenersCulture = new List<IListenerCulture>();
        protected List<IListenerMessager> listenersMessager = new List<IListenerMessager>();
        protected List<IListenerConnector> listenersConnector = new List<IListenerConnector>();

        public List<IListenerCulture> ListenersCulture
        {
            set { listenersCulture = value; }
            get { return listenersCulture; }
        }
        public List<IListenerMessager> ListenersMessager
        {
            set { listenersMessager = value; }
            get { return listenersMessager; }
        }


        public List<IListenerConnector> ListenersConnector
        {
            set { listenersConnector = value; }
            get { return listenersConnector; }
        }


        public CoreConfig Config
        {
            get { return config; }
        }



        /// <summary>
        /// Public, so an instance can also be made without GetInstance; UpdateSettings must run
        /// here because it builds the client that the service calls depend on.
        /// </summary>
        public CoreIT(CoreConfig config)
        {

            this.config = config;
            UpdateSettings();
        }

        /// <summary>
        /// Safe to call again after the config changes: it re-reads IsLog and the password, and
        /// keeps the existing client, refreshing the proxy auth type and the client settings
        /// instead of replacing it.
        /// </summary>
        public void UpdateSettings()
        {
            // isLog
            isLog = config.IsLog;

            //password
            if (config.EncryptPassword)
            {
                try
                {
                    // A null or empty stored password stays empty without calling Decrypt; bad
                    // Base64 or data that does not decrypt goes to the catch below, which logs the
                    // error and also leaves the password empty.
                    password = config.UserPassword != null && config.UserPassword != "" ? Decrypt(config.UserPassword) : "";
                }
                catch (Exception ex)
                {
                    WriteLog("ERROR:" + ex.Message);
                    WriteLog("STACK TRACE:" + ex.StackTrace);
                    password = "";
                }
            }
            else
            {
                password = config.UserPassword;
            }

            // The first call creates the client and then updates the proxy auth type; later calls
            // update the proxy auth type first and then ask the existing client to re-read its
            // settings.
            if (ws == null)
            {
                ws = new WebServiceClient(config.WebServiceConfig, this.config);
                WebHelpers.updateProxyAuthType(config);
            }
            else
            {
                WebHelpers.updateProxyAuthType(config);
                ws.UpdateSettings();
            }
        }

        /// <summary>
        /// A config is required only on the first call; later calls return the existing instance
        /// and ignore the argument, even if it is a different config. The lock keeps two threads
        /// from constructing two instances.
        /// </summary>
        public static CoreIT GetInstance(CoreConfig config)
        {
            lock (instanceLock)
            {
                if (core == null)
                {
                    if (config == null) throw new Exception("Config is null");
                    core = new CoreIT(config);
                }
            }
            return core;
        }
        /// <summary>
        /// Login treats true as the PBKDF2 scheme (GetSHA1Hash) and false as MD5 (GetMd5Hash).
        /// </summary>
        public bool GetCryptType()
        {

            return ws.GetCryptType();
        }

        /// <summary>
        /// Probes the server with the anonymous URL parameter added and a 1000 ms timeout, retrying
        /// up to ATTEMPTS_COUNT times until an answer arrives. On the normal return path the
        /// parameter is removed and the timeout reset to 5000 ms.
        /// </summary>
        public CoreIT.AuthType GetAuthType()
        {
            this.ws.WebServiceUrl = ReferenceHelper.addAnonymousParamIfNotDomainUser(ws.WebServiceUrl, false);
            ws.setWebServiceTimeout(1000);
            CoreIT.AuthType authType = CoreIT.AuthType.NULL;
            int i = 0;
            while (authType == CoreIT.AuthType.NULL && i < CoreIT.ATTEMPTS_COUNT)
            {
                try
                {
                    if (isLog)
                    {
                        WriteLog("Start GetAuthType");
                    }
                    if (ws.GetAuthType())
                        authType = CoreIT.AuthType.AD;
                    else
                        authType = CoreIT.AuthType.STD;
                    if (isLog)
                    {
                        WriteLog("GetAuthType: " + authType);
                    }
                }
                catch (Exception e)
                {
                    // The anonymous-parameter step is applied again before any retry, both the
                    // special-case retries below and the next pass of the loop.
                    ws.WebServiceUrl = ReferenceHelper.addAnonymousParamIfNotDomainUser(ws.WebServiceUrl, false);
                    // A "Premature end of file" error triggers one immediate retry with both
                    // Windows-user flags forced to "true", and the flags stay set afterwards; if
                    // that retry also fails it is only logged, and the loop may try again.
                    if (e.Message.Contains("Premature end of file"))
                    {
                        try
                        {
                            ReferenceHelper.useWindowsUser = "true";
                            ReferenceHelper.useWindowsUserBefore = "true";
                            if (ws.GetAuthType())
                                authType = CoreIT.AuthType.AD;
                            else
                                authType = CoreIT.AuthType.STD;
                            if (isLog)
                            {
                                WriteLog("GetAuthType: " + authType);
                            }
                        }
                        catch (Exception ex)
                        {
                            if (isLog) WriteLog(ex.Message + " Trace:" + ex.StackTrace); else WriteLog(ex.Message);
                        }
                    }
                    else
                    {
                        // A 404 in the inner exception is taken as an old server: one probe is
                        // made against the URL with "-portal" removed, then the URL (without the
                        // anonymous parameter) and the 5000 ms timeout are restored and
                        // error_WebServiceClient_OldVersion is thrown whatever the probe returned;
                        // if the probe itself throws, that exception escapes instead.
                        if (e.InnerException != null && e.InnerException.Message.Contains("404"))
                        {
                            String backup = ws.WebServiceUrl;
                            ws.WebServiceUrl = ws.WebServiceUrl.Replace("-portal", "");
                            try
                            {
                                ws.GetAuthType();
                            }
                            finally
                            {
                                ws.WebServiceUrl = ReferenceHelper.removeAnonymousParamFromUrl(backup);
                                ws.setWebServiceTimeout(5000);
                            }
                            throw new Exception("error_WebServiceClient_OldVersion");
                        }
                        else
                        {
                            // Any other error is only logged, and the loop moves on to its next
                            // attempt.
                            if (isLog) WriteLog(e.Message + " Trace:" + e.StackTrace); else WriteLog(e.Message);
                        }

                    }

                }
                i = i + 1;
            }
            // Restores the URL and the 5000 ms timeout even when every attempt failed and NULL is
            // returned.
            ws.WebServiceUrl = ReferenceHelper.removeAnonymousParamFromUrl(ws.WebServiceUrl);
            ws.setWebServiceTimeout(5000);
            return authType;
        }

        /// <summary>
        /// Filled by getCurrentUserId during Connect; addUserInUrl attaches it to /open? links.
        /// </summary>
        private String currentUserId = null;
        private string addUserInUrl(string url)
        {
            if (currentUserId != null)
            {
                if (url != null && !url.Contains("&user=") && url.Contains("/open?"))
                {
                    url = url + "&user=" + currentUserId;
                }
            }
            return url;
        }
        /// <summary>
        /// Queries sec$User with id set to currentOrSubstitutedUserId and takes the Id of the first
        /// row; an empty result sets the field to null, while an exception keeps the previous value
        /// and is only logged. Returns null without a query when there is no session.
        /// </summary>
        public String getCurrentUserId(String sessionId)
        {
            if (sessionId == null || sessionId == "") return null;
            try
            {
                Hashtable queryParams = new Hashtable();
                queryParams.Add("id", "currentOrSubstitutedUserId");
                List<String> fields = new List<String>();
                fields.Add("id");
                List<Entity> userList = ws.LoadListEntity(sessionId, "sec$User", queryParams, fields);
                if (userList == null || userList.Count == 0)
                    currentUserId = null;
                else
                {
                    currentUserId = userList[0].Id;
                }
            }
            catch (Exception e)
            {
                WriteLog(e.Message + "\n" + e.StackTrace);
            }
            return currentUserId;
        }

        /// <summary>
        /// Returns true when Login reports no error. Login also returns null while a login is
        /// already counted, and then the existing session is reused. currentUserId is cleared
        /// before the lookup so a failed lookup leaves null rather than an old id. The session
        /// stays open until Disconnect; exceptions are logged and rethrown.
        /// </summary>
        public bool Connect()
        {
            bool res = false;
            try
            {
                ReferenceHelper.useWindowsUser = config.UseUserWindows.ToString();

                res = Login(config.UserLogin, password, config.Locale, config.WebServiceConfig.ProxyDomain) == null;
                currentUserId = null;
                getCurrentUserId(sessionId);
            }
            catch (Exception ex)
            {
                WriteLog("Error: " + ex.Message + "\n");
                WriteLog("Stack Trace: " + ex.StackTrace);
                throw ex;
            }
            return res;
        }


        /// <summary>
        /// Logout errors are logged and swallowed, so the caller cannot tell whether the server
        /// session ended.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                Logout();
            }
            catch (Exception ex)
            {
                WriteLog("Error: " + ex.Message + "\n");
                WriteLog("Stack Trace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns null on success and an error text otherwise; exceptions from ws.Login become
        /// return values rather than propagating. While loginCounter is above zero it only raises
        /// the counter and returns null, reusing the current sessionId, so each Login that returns
        /// null needs one matching Logout.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public String Login(String login, String password, String locale, String domain)
        {
            if (loginCounter > 0)
            {
                IncrementLoginCounter();
                return null;
            }

            ws.WebServiceUrl = ws.WebServiceUrl;
            CoreIT.AuthType authType = GetAuthType();
            // Leaves this path before the counter is raised, so the count is unchanged.
            if (authType == CoreIT.AuthType.NULL) return "Error authorization";
            String correctPass; // PBKDF2 or MD5
            // STD servers receive a hex hash instead of the plain password: PBKDF2 when
            // GetCryptType is true, MD5 otherwise. AD servers get the plain password and a
            // domain-qualified login.
            if (authType == CoreIT.AuthType.STD)
            {
                if (GetCryptType())
                //PBKDF2
                correctPass = GetSHA1Hash(password);
                else
                    correctPass = GetMd5Hash(password);
            }
            else
            {
                correctPass = password;
                if (this.config.UseUserWindows)
                {
                    try
                    {
                        login = (System.Environment.UserDomainName + "\\" + System.Environment.UserName.ToLower());
                    }
                    catch (Exception e)
                    {
                        WriteLog("ERROR:" + e.Message);
                        WriteLog("STACK TRACE:" + e.StackTrace);
                    }
                }
                else
                {
                    try
                    {
                        login = domain + "\\" + login;
                    }
                    catch (Exception e)
                    {
                        WriteLog("ERROR:" + e.Message);
                        WriteLog("STACK TRACE:" + e.StackTrace);
                    }

                }
            }


            try
            {
                if (isLog)
                {
                    WriteLog("Start LogIn: session id:" + sessionId);
                }
                // The flag is reset from the client's config just before the call, overriding any
                // value that GetAuthType's retry may have forced.
                ReferenceHelper.useWindowsUser = ws.CoreConfig.UseUserWindows.ToString();
                // Raised before ws.Login and lowered in each catch, so a failed login leaves the
                // count as it was.
                IncrementLoginCounter();
                sessionId = ws.Login(login, correctPass, locale);
                if (isLog)
                {
                    WriteLog("End LogIn: session id:" + sessionId);
                }

                return null;
            }
            catch (WebServiceException wse)
            {
                DecrementLoginCounter();
                if (isLog) WriteLog(wse.Message + " Trace:" + wse.StackTrace); else WriteLog(wse.Message);
                // The user-quota error is reported as a fixed text that callers can match; it is
                // looked for in the inner exception for WebServiceException and in the message for
                // any other exception.
                if (wse.InnerException != null && wse.InnerException.Message.Contains("active user count exceeded")) return "Active user count exceeded";
                return wse.Message;
            }
            catch (Exception ex)
            {
                DecrementLoginCounter();
                if (isLog) WriteLog(ex.Message + " Trace:" + ex.StackTrace); else WriteLog(ex.Message);
                if (ex.Message.Contains("active user count exceeded")) return "Active user count exceeded";
                return ex.Message;
            }
        }

        /// <summary>
        /// Does nothing when there is no session. When loginCounter is 1 it drops to 0 and the
        /// server session is ended and cleared; when it is higher it only decrements, leaving the
        /// session to the outer caller. On an error the session id is dropped locally.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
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
                        DecrementLoginCounter();
                        ws.Logout(sessionId);
                        sessionId = null;
                    }
                    else { DecrementLoginCounter(); }
                    if (isLog)
                    {
                        WriteLog("End LogOut: session id:" + sessionId);
                    }
                }
            }
            catch (Exception ex)
            {
                if (isLog) WriteLog(ex.Message + " Trace:" + ex.StackTrace); else WriteLog(ex.Message);
                sessionId = null;
            }
        }

        /// <summary>
        /// Logs in on its own, asks for the "&lt;entityName&gt;:create" permission (e.g. "x"
        /// becomes "x:create"), and logs out in finally even if the login failed. A login error is
        /// rethrown; a failure of the permission call itself is logged and gives false.
        /// </summary>
        public bool IsPermittedEntityCreate(String entityName)
        {
            bool res = false;
            try
            {
                
                    String error = null;
                    try
                    {
                        ReferenceHelper.useWindowsUser = config.UseUserWindows.ToString();
                        error = Login(config.UserLogin, password, config.Locale, config.WebServiceConfig.ProxyDomain);
                        if (error != null) throw new Exception(error);
                        try
                        {
                            if (isLog)
                            {
                                WriteLog("Start IsPermittedDocumentCreate: session id:" + sessionId);
                            }
                            res = ws.IsPermittedEntity(sessionId, entityName + ":create");
                            if (isLog)
                            {
                                WriteLog("End IsPermittedDocumentCreate: session id:" + sessionId);
                            }
                        }
                        catch (Exception ex)
                        {
                            if (isLog) WriteLog(ex.Message + " Trace:" + ex.StackTrace); else WriteLog(ex.Message);
                        }
                    }
                    catch (Exception e)
                    {
                        if (isLog) WriteLog(e.Message + " Trace:" + e.StackTrace); else WriteLog(e.Message);
                        throw e;
                    }
                    
               
            }
            finally
            {
                Logout();
            }
            return res;
        }
        /// <summary>
        /// Does not log in itself, so it depends on a session already opened by Connect or by an
        /// enclosing login; any error is logged and returns null.
        /// </summary>
        public Hashtable CreateEntity(String entityName, Hashtable fields)
        {
            Hashtable entity = null;
            try
            {
                
                    if (isLog)
                    {
                        WriteLog("Start CreateEntity: session id:" + sessionId);
                    }
                    entity = ws.CreateEntity(sessionId, entityName, fields);
                    if (isLog)
                    {
                        WriteLog("End CreateEntity: session id:" + sessionId);
                    }
               
            }
            catch (Exception ex)
            {
                if (isLog) WriteLog(ex.Message + " Trace:" + ex.StackTrace); else WriteLog(ex.Message);
            }
            return entity;
        }


        /// <summary>
        /// Same pattern as CreateEntity: no login of its own, and null on any error.
        /// </summary>
        public Entity LoadEntity(String entityName, String entityId, List<String> fields)
        {
            Entity res = null;
            try
            {

                if (isLog)
                {
                    WriteLog("Start LoadEntity: session id:" + sessionId);
                }
                res = ws.LoadEntity(sessionId, entityName, entityId, fields);
                if (isLog)
                {
                    WriteLog("End LoadEntity: session id:" + sessionId);
                }

            }
            catch (Exception ex)
            {
                if (isLog) WriteLog(ex.Message + " Trace:" + ex.StackTrace); else WriteLog(ex.Message);
            }
            return res;
        }
        /// <summary>
        /// The service value is taken as megabytes and converted to bytes, e.g. 10 becomes 10 *
        /// 1024 * 1024 = 10485760.
        /// </summary>
        public long GetMaxFileSize()
        {
            return ws.GetMaxFileSize() * 1024 * 1024;
        }

        /// <summary>
        /// Returns an empty list without calling the service when there is no session; on failure
        /// it also returns an empty list and resets AllowCardTypes.
        /// </summary>
        public List<thesis.allowCardType> GetAllowCardTypes()
        {
            List<thesis.allowCardType> list = new List<thesis.allowCardType>();
            if (sessionId == null || sessionId == "") return list;
            try
            {
                if (isLog)
                {
                    WriteLog("Start GetAllowCardTypes: session id:" + sessionId);
                }
                list = ws.GetAllowCardTypes(sessionId);
                allowCardTypes = list;

                if (isLog)
                {
                    WriteLog("End GetAllowCardTypes: session id:" + sessionId);
                }
            }
            catch (Exception ex)
            {
                allowCardTypes = new List<thesis.allowCardType>();
                if (isLog) WriteLog(ex.Message + " Trace:" + ex.StackTrace); else WriteLog(ex.Message);
            }
            return list;
        }

        /// <summary>
        /// Returns null at once when there is no session; service errors are logged and also give
        /// null.
        /// </summary>
        public List<Entity> LoadListEntity(String entityName, Hashtable parameters, List<String> fields)
        {
            if (sessionId == null || sessionId == "") return null;
            List<Entity> res = null;
            try
            {
                
                    if (isLog)
                    {
                        WriteLog("Start LoadListEntity: session id:" + sessionId);
                    }
                    res = ws.LoadListEntity(sessionId, entityName, parameters, fields);
                    if (isLog)
                    {
                        WriteLog("End LoadListEntity: session id:" + sessionId);
                    }
                
            }
            catch (Exception ex)
            {
                if (isLog) WriteLog(ex.Message + " Trace:" + ex.StackTrace); else WriteLog(ex.Message);
            }
            return res;
        }


        /// <summary>
        /// Uses the current session without logging in; errors are logged and return null.
        /// </summary>
        public Hashtable SaveEntity(String entityName, String entityId, Hashtable fields)
        {
            Hashtable res = null;
            try
            {
                if (isLog)
                {
                    WriteLog("Start SaveEntity: session id:" + sessionId);
                }
                res = ws.SaveEntity(sessionId, entityName, entityId, fields);
                if (isLog)
                {
                    WriteLog("End SaveEntity: session id:" + sessionId);
                }
            }

            catch (Exception ex)
            {
                if (isLog) WriteLog(ex.Message + " Trace:" + ex.StackTrace); else WriteLog(ex.Message);
            }
            return res;
        }


        public string GetUrl(string url)
        {
            int lastSlashIndex = 0, i = 0, slashCount = 0;
            while (i < url.Length && slashCount != 4)
            {
                if (url[i] == '/')
                {
                    slashCount++;
                    lastSlashIndex = i;
                }
                i++;
            }

            if (slashCount == 4)
            {
                return config.WebServiceConfig.Url + url.Substring(lastSlashIndex);
            }
            else
            {
                throw new Exception("ERROR: GetUrl error");
            }
        }
        /// <summary>
        /// Takes a full URL as-is, without the GetUrl rewrite: trailing slashes are removed and the
        /// user and anonymous parameters added, then it opens in the configured browser when that
        /// path is an existing .exe, otherwise through the shell. Any failure is logged when
        /// logging is on and rethrown as Open_url_is_failed.
        /// </summary>
        public void OpenUrlSimple(string url)
        {
            try
            {
                url = removeLastSlashes(url);
                url = addUserInUrl(url);
                url = ReferenceHelper.addAnonymousParamIfNotDomainUser(url, true);
                string browserPath = config.BrowserPath;
                if (string.IsNullOrEmpty(browserPath) || !browserPath.EndsWith(".exe") || !File.Exists(browserPath))
                {
                    Process.Start(url);
                }
                else
                {
                    Process p = new Process();
                    p.StartInfo.FileName = browserPath;
                    p.StartInfo.Arguments = url;
                    p.Start();
                }
            }
            catch (Exception e)
            {
                if (config.IsLog)
                    WriteLog(e.Message + " Trace:" + e.StackTrace);
                throw new Exception("Open_url_is_failed");
            }
        }

        /// <summary>
        /// Differs from OpenUrlSimple by rebasing the URL onto the configured service URL through
        /// GetUrl, keeping trailing slashes, and checking the browser path only for null, not for
        /// empty. GetUrl errors also come out as the generic open failure.
        /// </summary>
        public void OpenUrl(string url)
        {
            url = addUserInUrl(url);
            url = ReferenceHelper.addAnonymousParamIfNotDomainUser(url, true);
            try
            {
                string browserPath = config.BrowserPath;
                if (browserPath == null || !browserPath.EndsWith(".exe") || !File.Exists(browserPath))
                {
                    Process.Start(GetUrl(url));
                }
                else
                {
                    Process p = new Process();
                    p.StartInfo.FileName = browserPath;
                    p.StartInfo.Arguments = GetUrl(url);
                    p.Start();
                }
            }
            catch (Exception e)
            {
                if (config.IsLog)
                    WriteLog(e.Message + " Trace:" + e.StackTrace);
                throw new Exception("ERROR: Open url is failed");
            }
        }
        /// <summary>
        /// Drops the last two characters of the service URL once its trailing slashes are trimmed,
        /// then hands the rest to OpenUrl, which rebases it from the fourth slash onto the
        /// configured URL.
        /// </summary>
        public void OpenApp()
        {
            string url = removeLastSlashes(config.WebServiceConfig.Url);
            url = url.Substring(0, url.Length - 2);
            OpenUrl(url);
        }

        /// <summary>
        /// Drops three characters instead of two, then appends /open?screen=&lt;screen&gt;; because
        /// the result contains /open?, OpenUrl also attaches the user id when one is known.
        /// </summary>
        public void OpenScreen(String screen)
        {

            String url = removeLastSlashes(config.WebServiceConfig.Url);
            url = url.Substring(0, url.Length - 3);

            url = url + "/open?screen=" + screen;
            OpenUrl(url);
        }
        /// <summary>
        /// Notifies the culture listeners in list order; a listener that throws stops the ones
        /// after it.
        /// </summary>
        public void ChengeLocale()
        {
            foreach (IListenerCulture listener in listenersCulture)
                listener.ChangedCulture();
        }
        /// <summary>
        /// Called at the end of CreateDocument once the document has been sent.
        /// </summary>
        public static void ClearMemory()
        {
            SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);
        }
        /// <summary>
        /// Lower-case hex MD5 of the UTF-8 bytes, always 32 characters; Login sends it to STD
        /// servers when GetCryptType is false.
        /// </summary>
        public static string GetMd5Hash(string input)
        {

            // Create a new MD5 instance with MD5.Create().
            MD5 md5Hasher = MD5.Create();

            // Convert the input string to a byte array and compute the hash.
            byte[] data = md5Hasher.ComputeHash(Encoding.UTF8.GetBytes(input));

            // Create a new StringBuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }
        /// <summary>
        /// Derives 20 bytes with Rfc2898DeriveBytes (PBKDF2 with HMAC-SHA1 by default) from the
        /// input, a fixed salt and 20000 iterations, and returns them as 40 lower-case hex
        /// characters; changing the salt, iteration count or length changes every value produced.
        /// </summary>
        public static string GetSHA1Hash(string input)
        {

            string salt = "bae5b072f23b2417";
            int iterations = 20000;

            var deriveBytes = new Rfc2898DeriveBytes(input, Encoding.UTF8.GetBytes(salt), iterations);


            // Create a new StringBuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            byte[] data = deriveBytes.GetBytes(20);
            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }
        /// <summary>
        /// Writes the string through a DES CryptoStream into memory and Base64-encodes only the
        /// bytes actually written, since GetBuffer can return a larger array than Length. Null or
        /// empty input gives empty, which Decrypt maps back to empty.
        /// </summary>
        public static string Encrypt(string originalString)
        {
            if (string.IsNullOrEmpty(originalString))
                return "";

            DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();

            MemoryStream memoryStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoProvider.CreateEncryptor(key, key),
                CryptoStreamMode.Write);
            StreamWriter writer = new StreamWriter(cryptoStream);
            writer.Write(originalString);
            writer.Flush();
            cryptoStream.FlushFinalBlock();
            writer.Flush();

            return Convert.ToBase64String(memoryStream.GetBuffer(), 0, (int)memoryStream.Length);
        }
        /// <summary>
        /// Reverses Encrypt. Invalid Base64 throws FormatException and data that does not decrypt
        /// throws CryptographicException; UpdateSettings and LoadConfig catch these.
        /// </summary>
        public static string Decrypt(string cryptedString)
        {
            if (string.IsNullOrEmpty(cryptedString))
            {
                return "";
            }

            DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
            MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(cryptedString));
            CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoProvider.CreateDecryptor(key, key),
                CryptoStreamMode.Read);
            StreamReader reader = new StreamReader(cryptoStream);
            return reader.ReadToEnd();
        }
        /// <summary>
        /// Seeds the registry only on first run: if the per-user Config key exists it is just
        /// closed, and if Advapi32Utils.GetConfigKey finds a key nothing is written. Otherwise the
        /// key is created and filled with the same values SaveConfig writes, with nulls stored as
        /// empty strings and the proxy password encrypted.
        /// </summary>
        public static void InitDefaultConfig(CoreConfig config)
        {
            // Throws for a null config or a null WebServiceConfig; the second test runs only when
            // config is non-null.
            if (config == null || config != null && config.WebServiceConfig == null) throw new Exception("CoreConfig or WebServiceConfig is null");
            RegistryKey appKey = Registry.CurrentUser.OpenSubKey("Software\\Welvobex\\Config\\");

            if (appKey != null)
            {
                appKey.Close();
            }
            else
            {

                IntPtr hKey = Advapi32Utils.GetConfigKey();
                if (hKey != IntPtr.Zero) { return; }

                appKey = Registry.CurrentUser.CreateSubKey("Software\\Welvobex\\Config\\");
                try
                {

                    appKey.SetValue("APP_URL", config.WebServiceConfig.Url != null ? config.WebServiceConfig.Url : "", RegistryValueKind.String);
                    appKey.SetValue("APP_LOGIN", config.UserLogin != null ? config.UserLogin : "", RegistryValueKind.String);
                    appKey.SetValue("APP_PASSWORD", config.UserPassword != null ? config.UserPassword : "", RegistryValueKind.String);
                    appKey.SetValue("DOMAIN", config.WebServiceConfig.ProxyDomain != null ? config.WebServiceConfig.ProxyDomain : "", RegistryValueKind.String);
                    appKey.SetValue("LANGUAGE", config.Locale != null ? config.Locale : "", RegistryValueKind.String);
                    appKey.SetValue("USE_PROXY", config.WebServiceConfig.ProxyEnabled.ToString(), RegistryValueKind.String);
                    appKey.SetValue("PROXY_HOST", config.WebServiceConfig.ProxyHost != null ? config.WebServiceConfig.ProxyHost : "", RegistryValueKind.String);
                    appKey.SetValue("PROXY_PORT", config.WebServiceConfig.ProxyPort.ToString(), RegistryValueKind.String);
                    appKey.SetValue("PROXY_LOGIN", config.WebServiceConfig.ProxyLogin != null ? config.WebServiceConfig.ProxyLogin : "", RegistryValueKind.String);
                    appKey.SetValue("PROXY_PASSWORD", config.WebServiceConfig.ProxyPassword != null ? Encrypt(config.WebServiceConfig.ProxyPassword) : "", RegistryValueKind.String);
                    appKey.SetValue("BROWSER", config.BrowserPath != null ? config.BrowserPath : "", RegistryValueKind.String);
                    appKey.SetValue("IS_LOG", config.IsLog.ToString(), RegistryValueKind.String);
                    appKey.SetValue("USE_WINDOWS_USER", config.UseUserWindows.ToString(), RegistryValueKind.String);
                    appKey.SetValue("PERIODICITY_SYNCH", config.PeriodicitySynch.ToString(), RegistryValueKind.String);
                }
                catch (Exception e) { WriteLog("\nERROR: " + e.Message); WriteLog("\nTRACE: " + e.StackTrace); }
                finally { if (appKey != null) appKey.Close(); }
            }
        }
        /// <summary>
        /// метод считывает конфигурации из реестра в CoreConfig config
        /// </summary>
        /// <param name="config"></param>
        public static void LoadConfig(CoreConfig config)
        {
            // Connection settings come from the first available of: the users XML entry numbered
            // "1", the per-user registry key, or the key from Advapi32Utils.GetConfigKey. Missing
            // registry values default to an empty password, proxy off, port 0, locale ru, sync
            // period 10 and logging off. A parse error stops loading midway and is only logged,
            // leaving config partly updated.
            RegistryKey appKey = null;
            IntPtr hKey = IntPtr.Zero;
            try
            {
                if (File.Exists(USERS_CONF_PATH))
                {
                    // Every item is scanned and break leaves only the inner loop, so a later item
                    // with another "1" entry overwrites an earlier one. The proxy password is
                    // decrypted, the user password is copied as stored, and an empty flag or port
                    // string makes Parse throw.
                    configs userConfigs = UserConfigXmlWorker.LoadXml(USERS_CONF_PATH);
                    foreach (var item in userConfigs.Items)
                    {
                        foreach (var configItem in item.config)
                        {
                            if ("1".Equals(configItem.numberConfig))
                            {
                                config.WebServiceConfig.Url = configItem.url;
                                config.UserLogin = configItem.login;
                                config.UserPassword = configItem.password;
                                config.WebServiceConfig.ProxyDomain = configItem.domain;
                                config.WebServiceConfig.ProxyEnabled = bool.Parse(configItem.proxyEnabled);
                                config.WebServiceConfig.ProxyHost = configItem.proxyHost;
                                config.WebServiceConfig.ProxyLogin = configItem.proxyLogin;
                                config.WebServiceConfig.ProxyPort = int.Parse(configItem.proxyPort);
                                config.WebServiceConfig.ProxyPassword = Decrypt(configItem.proxyPassword);
                                config.UseUserWindows = bool.Parse(configItem.useWindowsLogin);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    appKey = Registry.CurrentUser.OpenSubKey("Software\\Welvobex\\Config\\");
                    if (appKey == null)
                    {
                        // The native key is read only when the per-user key is missing; hKey keeps
                        // its value so the display-settings branch below can read from it too.
                        hKey = Advapi32Utils.GetConfigKey();
                        if (hKey != IntPtr.Zero)
                        {
                            config.WebServiceConfig.Url = (string)Advapi32Utils.RegQueryValue(hKey, "APP_URL");
                            config.UserLogin = (string)Advapi32Utils.RegQueryValue(hKey, "APP_LOGIN");
                            config.UserPassword = (Advapi32Utils.RegQueryValue(hKey, "APP_PASSWORD") == null ? "" : (string)Advapi32Utils.RegQueryValue(hKey, "APP_PASSWORD"));
                            config.WebServiceConfig.ProxyDomain = (string)Advapi32Utils.RegQueryValue(hKey, "DOMAIN");
                            config.WebServiceConfig.ProxyEnabled = bool.Parse(Advapi32Utils.RegQueryValue(hKey, "USE_PROXY") == null ? "false" : (string)Advapi32Utils.RegQueryValue(hKey, "USE_PROXY"));
                            config.WebServiceConfig.ProxyHost = (string)Advapi32Utils.RegQueryValue(hKey, "PROXY_HOST");
                            // Prefixing "" turns the stored value into text before parsing, so a
                            // port held as a number or as a string parses the same way; a missing
                            // value gives 0.
                            config.WebServiceConfig.ProxyPort = int.Parse(Advapi32Utils.RegQueryValue(hKey, "PROXY_PORT") == null ? "0" : "" + Advapi32Utils.RegQueryValue(hKey, "PROXY_PORT"));
                            config.WebServiceConfig.ProxyLogin = (string)Advapi32Utils.RegQueryValue(hKey, "PROXY_LOGIN");
                            // A missing and an empty proxy password both become empty without
                            // calling Decrypt.
                            config.WebServiceConfig.ProxyPassword = ((string)Advapi32Utils.RegQueryValue(hKey, "PROXY_PASSWORD") == null || (string)Advapi32Utils.RegQueryValue(hKey, "PROXY_PASSWORD") == "" ? "" : Decrypt((string)Advapi32Utils.RegQueryValue(hKey, "PROXY_PASSWORD")));
                            config.UseUserWindows = bool.Parse(Advapi32Utils.RegQueryValue(hKey, "USE_WINDOWS_USER") == null ? "false" : (string)Advapi32Utils.RegQueryValue(hKey, "USE_WINDOWS_USER"));
                        }
                    }
                    else
                    {
                        config.WebServiceConfig.Url = (string)appKey.GetValue("APP_URL");
                        config.UserLogin = (string)appKey.GetValue("APP_LOGIN");
                        config.UserPassword = (appKey.GetValue("APP_PASSWORD") == null ? "" : (string)appKey.GetValue("APP_PASSWORD"));
                        config.WebServiceConfig.ProxyDomain = (string)appKey.GetValue("DOMAIN");
                        config.WebServiceConfig.ProxyEnabled = bool.Parse(appKey.GetValue("USE_PROXY") == null ? "false" : (string)appKey.GetValue("USE_PROXY"));
                        config.WebServiceConfig.ProxyHost = (string)appKey.GetValue("PROXY_HOST");
                        config.WebServiceConfig.ProxyPort = int.Parse(appKey.GetValue("PROXY_PORT") == null ? "0" : "" + appKey.GetValue("PROXY_PORT"));
                        config.WebServiceConfig.ProxyLogin = (string)appKey.GetValue("PROXY_LOGIN");
                        config.WebServiceConfig.ProxyPassword = (appKey.GetValue("PROXY_PASSWORD") == null || (string)appKey.GetValue("PROXY_PASSWORD") == "" ? "" : Decrypt((string)appKey.GetValue("PROXY_PASSWORD")));
                        config.UseUserWindows = bool.Parse(appKey.GetValue("USE_WINDOWS_USER") == null ? "false" : (string)appKey.GetValue("USE_WINDOWS_USER"));
                    }
                }

                // The assistant XML takes precedence for browser, locale and sync period, and in
                // that branch IsLog is not loaded at all, so it keeps whatever the config already
                // held.
                if (File.Exists(REMINDER_CONF_PATH))
                {
                    ReminderCore.xml.config reminderConfig = ReminderConfigXmlWorker.LoadXml(REMINDER_CONF_PATH);
                    config.BrowserPath = reminderConfig.browser;
                    config.Locale = reminderConfig.locale;
                    config.PeriodicitySynch = int.Parse(reminderConfig.periodisitySynch);
                }
                else
                {
                    // When the users XML supplied the connection settings, appKey is null and hKey
                    // is zero, so these settings keep their previous values here.
                    if (appKey != null)
                    {
                        config.Locale = (string)(appKey.GetValue("LANGUAGE") == null ? "ru" : appKey.GetValue("LANGUAGE"));
                        config.BrowserPath = (string)appKey.GetValue("BROWSER");
                        config.PeriodicitySynch = int.Parse(appKey.GetValue("PERIODICITY_SYNCH") == null ? "10" : "" + appKey.GetValue("PERIODICITY_SYNCH"));
                        config.IsLog = bool.Parse(appKey.GetValue("IS_LOG") == null ? "false" : (string)appKey.GetValue("IS_LOG"));
                    }
                    else if (hKey != IntPtr.Zero)
                    {
                        config.Locale = (string)(Advapi32Utils.RegQueryValue(hKey, "LANGUAGE") == null ? "ru" : Advapi32Utils.RegQueryValue(hKey, "LANGUAGE"));
                        config.BrowserPath = (string)Advapi32Utils.RegQueryValue(hKey, "BROWSER");
                        config.PeriodicitySynch = int.Parse(Advapi32Utils.RegQueryValue(hKey, "PERIODICITY_SYNCH") == null ? "10" : "" + Advapi32Utils.RegQueryValue(hKey, "PERIODICITY_SYNCH"));
                        config.IsLog = bool.Parse(Advapi32Utils.RegQueryValue(hKey, "IS_LOG") == null ? "false" : (string)Advapi32Utils.RegQueryValue(hKey, "IS_LOG"));
                    }
                }

            }
            catch (Exception e) { WriteLog("\nERROR: " + e.Message); WriteLog("\nTRACE: " + e.StackTrace); }
            finally
            {
                // Only the managed key is closed here.
                if (appKey != null) { appKey.Close(); }
            }
        }

        /// <summary>
        /// метод сохраняет конфигурации из CoreConfig config
        /// </summary>
        /// <param name="config"></param>
        public static void SaveConfig(CoreConfig config)
        {

            // Always writes every value to the per-user registry key, creating it if needed, then
            // mirrors the connection settings into the users XML and the display settings into the
            // assistant XML, but only when those files already exist. Registry errors are logged
            // and do not stop the XML updates; XML errors propagate to the caller.
            RegistryKey appKey = Registry.CurrentUser.CreateSubKey("Software\\Welvobex\\Config\\");

            try
            {

                appKey.SetValue("APP_URL", config.WebServiceConfig.Url != null ? config.WebServiceConfig.Url : "", RegistryValueKind.String);
                appKey.SetValue("APP_LOGIN", config.UserLogin != null ? config.UserLogin : "", RegistryValueKind.String);
                appKey.SetValue("APP_PASSWORD", config.UserPassword != null ? config.UserPassword : "", RegistryValueKind.String);
                appKey.SetValue("DOMAIN", config.WebServiceConfig.ProxyDomain != null ? config.WebServiceConfig.ProxyDomain : "", RegistryValueKind.String);
                appKey.SetValue("LANGUAGE", config.Locale != null ? config.Locale : "", RegistryValueKind.String);
                appKey.SetValue("USE_PROXY", config.WebServiceConfig.ProxyEnabled.ToString(), RegistryValueKind.String);
                appKey.SetValue("PROXY_HOST", config.WebServiceConfig.ProxyHost != null ? config.WebServiceConfig.ProxyHost : "", RegistryValueKind.String);
                appKey.SetValue("PROXY_PORT", config.WebServiceConfig.ProxyPort.ToString(), RegistryValueKind.String);
                appKey.SetValue("PROXY_LOGIN", config.WebServiceConfig.ProxyLogin != null ? config.WebServiceConfig.ProxyLogin : "", RegistryValueKind.String);
                appKey.SetValue("PROXY_PASSWORD", config.WebServiceConfig.ProxyPassword != null ? Encrypt(config.WebServiceConfig.ProxyPassword) : "", RegistryValueKind.String);
                appKey.SetValue("BROWSER", config.BrowserPath != null ? config.BrowserPath : "", RegistryValueKind.String);
                appKey.SetValue("IS_LOG", config.IsLog.ToString(), RegistryValueKind.String);
                appKey.SetValue("USE_WINDOWS_USER", config.UseUserWindows.ToString(), RegistryValueKind.String);
                appKey.SetValue("PERIODICITY_SYNCH", config.PeriodicitySynch.ToString(), RegistryValueKind.String);
            }
            catch (Exception e) { WriteLog("\nERROR: " + e.Message); WriteLog("\nTRACE: " + e.StackTrace); }
            finally { if (appKey != null) appKey.Close(); }

            configs userConfigs = null;
            if (File.Exists(USERS_CONF_PATH))
            {
                userConfigs = UserConfigXmlWorker.LoadXml(USERS_CONF_PATH);
                foreach (var item in userConfigs.Items)
                {
                    foreach (var configItem in item.config)
                    {
                        // As in LoadConfig, only entries numbered "1" are updated, each such entry
                        // in any item gets the same values, and the whole file is rewritten even
                        // when none matched.
                        if ("1".Equals(configItem.numberConfig))
                        {
                            configItem.url = config.WebServiceConfig.Url != null ? config.WebServiceConfig.Url : "";
                            configItem.login = config.UserLogin != null ? config.UserLogin : "";
                            configItem.password = config.UserPassword != null ? config.UserPassword : "";
                            configItem.domain = config.WebServiceConfig.ProxyDomain != null ? config.WebServiceConfig.ProxyDomain : "";
                            configItem.proxyEnabled = config.WebServiceConfig.ProxyEnabled.ToString();
                            configItem.proxyHost = config.WebServiceConfig.ProxyHost != null ? config.WebServiceConfig.ProxyHost : "";
                            configItem.proxyLogin = config.WebServiceConfig.ProxyLogin != null ? config.WebServiceConfig.ProxyLogin : "";
                            configItem.proxyPort = config.WebServiceConfig.ProxyPort.ToString();
                            configItem.proxyPassword = config.WebServiceConfig.ProxyPassword != null ? Encrypt(config.WebServiceConfig.ProxyPassword) : "";
                            configItem.useWindowsLogin = config.UseUserWindows.ToString();
                            break;
                        }
                    }
                }
                UserConfigXmlWorker.SaveXml(USERS_CONF_PATH, userConfigs);
            }

            ReminderCore.xml.config reminderConfig = null;
            if (File.Exists(REMINDER_CONF_PATH))
            {
                reminderConfig = ReminderConfigXmlWorker.LoadXml(REMINDER_CONF_PATH);
                reminderConfig.browser = config.BrowserPath != null ? config.BrowserPath : "";
                reminderConfig.locale = config.Locale != null ? config.Locale : "";
                reminderConfig.periodisitySynch = "" + config.PeriodicitySynch;
                ReminderConfigXmlWorker.SaveXml(REMINDER_CONF_PATH, reminderConfig);
            }
        }

        /// <summary>
        /// Adds or removes a value called name under the current user's Run key pointing at this
        /// executable; DeleteValue with false makes removing a missing value not an error. Returns
        /// false only when the write or delete throws.
        /// </summary>
        public static bool SetAutorunValue(bool autorun, string name)
        {
            string ExePath = Application.ExecutablePath;
            RegistryKey reg;
            reg = Registry.CurrentUser.CreateSubKey
                ("Software\\Microsoft\\Windows\\CurrentVersion\\Run\\");

            try
            {
                if (autorun)
                    reg.SetValue(name, ExePath);
                else
                    reg.DeleteValue(name, false);

                reg.Close();
            }
            catch (Exception e)
            {
                WriteLog("ERROR:" + e.Message);
                WriteLog("STACK TRACE:" + e.StackTrace);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Sets HideSharePwds to DWORD 1 under the current user's network policies key, or deletes
        /// it; like SetAutorunValue it logs and reports failure as false.
        /// </summary>
        public static bool SetPasswordValue(bool hidePass)
        {
            RegistryKey reg;

            String name = "HideSharePwds";
            reg = Registry.CurrentUser.CreateSubKey
                ("Software\\Microsoft\\Windows\\CurrentVersion\\Policies\\Network");

            try
            {
                if (hidePass)
                    reg.SetValue(name, 1, RegistryValueKind.DWord);
                else
                    reg.DeleteValue(name, false);

                reg.Close();
            }
            catch (Exception e)
            {
                WriteLog("ERROR:" + e.Message);
                WriteLog("STACK TRACE:" + e.StackTrace);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Never throws: errors in creating the folders or writing the line are swallowed, so a log
        /// line can be lost without notice. Each call opens the day's file in Append mode, which
        /// creates it when missing, writes one line prefixed with the local time and closes it.
        /// </summary>
        public static void WriteLog(string str)
        {
            try
            {
                if (!Directory.Exists(USER_PATH))
                    Directory.CreateDirectory(USER_PATH);
                if (!Directory.Exists(USER_LOGS_PATH))
                    Directory.CreateDirectory(USER_LOGS_PATH);
            }
            catch (Exception e) { }
            FileStream fileStream = null;
            StreamWriter sw = null;
            try
            {
                fileStream = new FileStream(USER_LOGS_PATH + LogName, FileMode.Append);
                sw = new StreamWriter(fileStream);
                sw.WriteLine(DateTime.Now.ToString() + ":" + str);
            }
            catch (Exception e) { }
            finally
            {
                if (sw != null) sw.Close();
                if (fileStream != null) fileStream.Close();
            }
        }


        /// <summary>
        /// Logs in, asks the service to create a task and opens the returned URL through OpenUrl,
        /// then logs out in finally; a login error or any later failure reaches the caller after
        /// the logout. The start and end markers are written even when logging is off.
        /// </summary>
        public void CreateTask(Hashtable parameters, Hashtable files)
        {
            ReferenceHelper.useWindowsUser = config.UseUserWindows.ToString();
            string error = "";

            try
            {
                error = Login(this.config.UserLogin, this.password, this.config.Locale, this.config.WebServiceConfig.ProxyDomain);
                if (error != null) throw new Exception(error);
                WriteLog("Start Create task: session id:" + sessionId);
                string url = ws.CreateEntityFromServlet(sessionId, CoreConstants.TASK_METACLASS_NAME, null, parameters, files);
                core.OpenUrl(url);

                WriteLog("End Create  task: session id:" + sessionId);
            }
            finally
            {
                Logout();
            }

        }

        public void CreateDocument(Hashtable parameters, Hashtable files)
        {
            CreateDocument(parameters, files, CoreConstants.SIMPLE_DOC_METACLASS_NAME);
        }
        public void CreateContract(Hashtable parameters, Hashtable files)
        {
            CreateDocument(parameters, files, CoreConstants.CONTRACT_METACLASS_NAME);
        }

        /// <summary>
        /// Logs in, posts the parameters and files as multipart form data to the -portal/wseuc
        /// endpoint with the session id, then opens the createCardFromEmail screen with the
        /// response text as params. Logout runs in finally, but ClearMemory runs only when every
        /// step succeeded.
        /// </summary>
        protected void CreateDocument(Hashtable parameters, Hashtable files, String metaClassName)
        {
            ReferenceHelper.useWindowsUser = config.UseUserWindows.ToString();
            string error = "";

            try
            {
                /* авторизуемся */
                error = Login(this.config.UserLogin, this.password, this.config.Locale, this.config.WebServiceConfig.ProxyDomain);
                if (error != null) throw new Exception(error);


                // "-portal" is attached directly to the end of the service URL after
                // StringUtils.TrimLastSymbols with "/", and the session id is sent in the s query
                // parameter.
                String dropEmailURL = StringUtils.TrimLastSymbols(this.config.WebServiceConfig.Url, "/") + "-portal/wseuc?s=" + sessionId;

                /* посылаем мультипарт-запрос на сервер */

                Dictionary<String, Object> multipartValues = new Dictionary<String, Object>();

                if (parameters != null)
                {
                    foreach (Object keyObj in parameters.Keys)
                    {
                        String key = (String)keyObj;
                        Object value = parameters[key];
                        // int, double and DateTime values become their ToString text in the
                        // current culture; other values are converted the same way, and only in
                        // that last branch is a "comment" key renamed to "body".
                        if (value is int)
                        {
                            multipartValues.Add(key, value.ToString());
                        }
                        else if (value is Double)
                        {

                            multipartValues.Add(key, value.ToString());
                        }
                        else if (value is DateTime)
                        {
                            multipartValues.Add(key, value.ToString());
                        }
                        else
                        {
                            multipartValues.Add(key.Equals("comment") ? "body" : key, value.ToString());
                        }
                    }
                }

                if (files != null)
                {
                    foreach (Object keyObj in files.Keys)
                    {
                        String key = (String)keyObj;
                        // Files go in as raw byte arrays under their own keys; a key already used
                        // by a parameter, or a "body" parameter next to a renamed "comment", makes
                        // Dictionary.Add throw.
                        multipartValues.Add(key, (byte[])files[key]);
                    }
                }




                /* отправляем клиенту экран добавления в проект */
                HttpWebResponse webResponse = WebHelpers.MultipartFormDataPost(config.WebServiceConfig, dropEmailURL, "Reminder", multipartValues);
                // The response body is read in full, the response is closed, and the text is
                // placed as-is after params= in the screen URL.
                StreamReader responseReader = new StreamReader(webResponse.GetResponseStream());
                String result = responseReader.ReadToEnd();
                webResponse.Close();

                // Goes through OpenUrlSimple, so this URL is not rebased by GetUrl; it still gets
                // &user= appended when a current user id is known.
                String url = this.config.WebServiceConfig.Url + "/open?screen=createCardFromEmail&params=" + result + ",entityName:" + metaClassName + ",actionId:create";
                this.OpenUrlSimple(url);
            }
            finally
            {
                Logout();
            }
            ClearMemory();
        }




        /// <summary>
        /// Prunes old log files in both the app folder and the logs folder, then makes sure both
        /// folders and today's log file exist; all errors are swallowed.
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
                FileStream fileStream = null;
                fileStream = new FileStream(USER_LOGS_PATH + LogName, FileMode.OpenOrCreate);
                fileStream.Close();
            }
            catch (Exception e) { }
        }
        /// <summary>
        /// Deletes files matching the log prefix and .log whose creation time, not last write, is
        /// more than 31 days old. The milliseconds are cast to long before the double divisions, so
        /// the age is a fraction of days, e.g. 32.5 days passes the test while exactly 31.0 does
        /// not.
        /// </summary>
        private static void RemoveOldLogFiles(String path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    string[] logFileNames = Directory.GetFiles(path, LOG_NAME + "*.log");
                    foreach (String fileName in logFileNames)
                    {
                        DateTime fileCreationTime = File.GetCreationTime(fileName);
                        if ((long)(DateTime.Now - fileCreationTime).TotalMilliseconds / 24.0 / 60.0 / 60.0 / 1000.0 > 31.0)
                            File.Delete(fileName);
                    }
                }
            }
            catch (Exception e) { }
        }

        private String removeLastSlashes(String url)
        {
            if (url == null) return url;
            while (url.EndsWith("/"))
                url = url.Substring(0, url.Length - 1);
            return url;
        }


    }
}
