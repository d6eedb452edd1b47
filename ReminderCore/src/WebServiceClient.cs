/*
 * Wraps a generated SOAP proxy for the reminder server and converts its request and response types
 * into plain values, Hashtables and Entity objects. The constructor keeps both configs and calls
 * UpdateSettings, which sets the endpoint URL, credentials, timeout and proxy. When a proxy is
 * enabled, UpdateSettings also asks the server for its auth mode, so building the client can
 * already make network calls. GetAuthType stores its answer in isAd, and Login later reads it to
 * decide whether to send the password as given or encrypted with the key from GetPublicKey. Entity
 * methods send each value as a name, a type tag from GetTypeTag and a string from GetValue, and
 * CreateValue turns a tag and string back into a value.
 */
using System;
using System.Net;
using System.IO;
using System.Web;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Collections.Generic;
using System.Collections;
using ReminderCore;
using ReminderCore.utils;


namespace ReminderCore
{
    public class WebServiceClient
    {
        /// <summary>
        /// Login matches this against config.Url to decide whether the client address comes from
        /// resolving this name or from the machine's host name.
        /// </summary>
        const string LOCALHOST = "localhost";
        /// <summary>
        /// Generated proxy created in the constructor; every call goes through it, and
        /// UpdateSettings reconfigures this same instance in place.
        /// </summary>
        ReminderCore.thesis.ReminderService webService;

        WebServiceConfig config;
        private CoreConfig coreConfig;
        /// <summary>
        /// Stays false until GetAuthType gets an AD answer; while it is false, Login sends the
        /// login and password without encryption.
        /// </summary>
        private bool isAd = false;

        /// <summary>Настройки ядра</summary>
        public CoreConfig CoreConfig
        {
            get { return coreConfig; }
            set { coreConfig = value; }
        }

        /// <summary>Конфигурация подключения к web-сервису</summary>
        public WebServiceConfig Config
        {
            get { return this.config; }
            set { this.config = value; }
        }

        /// <summary>Адрес web-сервиса</summary>
        public String WebServiceUrl
        {
            get
            {
                return webService.Url;
            }
            set
            {
                // The value passes through ReferenceHelper.addAnonymousParamIfNotDomainUser first,
                // so reading the property back may not return the exact string that was set.
                webService.Url = ReferenceHelper.addAnonymousParamIfNotDomainUser(value, false );
            }
        }

        #region public
        /// <param name="config">конфигурация подключения к web-сервису</param>
        public WebServiceClient(WebServiceConfig config, CoreConfig coreConfig)
        {
            // Any failure while storing the configs, creating the proxy or applying settings is
            // logged and rethrown as WebServiceException, so callers see a single exception type.
            try
            {
                this.config = config;
                this.coreConfig = coreConfig;

                webService = new ReminderCore.thesis.ReminderService();
                // UpdateSettings reads both config and coreConfig, so both must be assigned before
                // this call.
                UpdateSettings();
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
                throw new WebServiceException("Error create 'Reminder Web Service'", e);
            }
        }

        /// <summary>Обновление настроек</summary>
        public void UpdateSettings()
        {
            webService.Url = string.IsNullOrEmpty(config.Url) ? 
                "http://localhost:8080/app-portal/ws/assistant" : 
                StringUtils.TrimLastSymbols( config.Url, "/") + "-portal/ws/assistant";
            
            //SSL: принимаем только действительные сертификаты
            System.Net.ServicePointManager.ServerCertificateValidationCallback =
                new RemoteCertificateValidationCallback((sender, cert, chain, error) => error == SslPolicyErrors.None);

            webService.AllowAutoRedirect = config.AllowAutoRedirect;
            // ServicePointManager settings are process-wide, so this value and the certificate
            // callback above apply to every HttpWebRequest in the application, not only to this
            // proxy.
            ServicePointManager.Expect100Continue = config.Expect100Continue;

            webService.UserAgent = "PRISALIO Assistant";
            // Timeout in milliseconds, here 5000. setWebServiceTimeout can change it, but the next
            // run of this method resets it.
            webService.Timeout = 5 * 1000;
            // A new container on each run drops any cookies kept from earlier calls.
            webService.CookieContainer = new CookieContainer();

            // With the Windows user option, the current logon credentials are sent; otherwise
            // WebHelpers builds credentials from coreConfig. Credentials are set before the proxy
            // block because the auth-type query there already uses them.
            if (coreConfig.UseUserWindows)
            {
                webService.UseDefaultCredentials = true;
                webService.Credentials = CredentialCache.DefaultNetworkCredentials;
            }
            else
            {
                webService.Credentials = WebHelpers.createNetworkCredential(coreConfig);
            }

            //настраиваем прокси
            if (config.ProxyEnabled)
            {
                try
                {
                    // Both flags are cleared before the proxy is installed. The auth-type query
                    // then runs without preauthentication or connection sharing, even if an
                    // earlier run of this method turned them on.
                    webService.PreAuthenticate = false;
                    webService.UnsafeAuthenticatedConnectionSharing = false;
                    webService.Proxy = WebHelpers.getWebProxy(config);
                    // Network call: GetAuthTypeMod asks the server up to Core.ATTEMPTS_COUNT times
                    // and, through GetAuthType, also updates isAd.
                    Core.AuthType authType = GetAuthTypeMod(coreConfig);
                    // Preauthentication is on when the server reports AD or when no answer came
                    // back (NULL). Connection sharing is added only when preauthentication is on
                    // and WebHelpers.proxyAuthType is "NTLM".
                    webService.PreAuthenticate = authType.Equals(Core.AuthType.AD) || authType.Equals(Core.AuthType.NULL);
                    webService.UnsafeAuthenticatedConnectionSharing = webService.PreAuthenticate && "NTLM".Equals(WebHelpers.proxyAuthType);
                }
                catch (Exception e)
                {
                    // Any failure during proxy setup leaves the client with no proxy and both
                    // flags off, instead of failing UpdateSettings.
                    Core.WriteLog("ERROR:" + e.Message);
                    Core.WriteLog("STACK TRACE:" + e.StackTrace);
                    webService.Proxy = null;
                    webService.UnsafeAuthenticatedConnectionSharing = false;
                    webService.PreAuthenticate = false;
                }
            }
            else
            {
                // Proxy is set to null explicitly because an earlier run may have installed one.
                webService.Proxy = null;
                webService.UnsafeAuthenticatedConnectionSharing = false;
                webService.PreAuthenticate = false;
            }
        }

        /// <summary>
        /// Value in milliseconds. It lasts until UpdateSettings runs again, which also happens when
        /// the Url property is set.
        /// </summary>
        public void setWebServiceTimeout(int timeout)
        {
            webService.Timeout = timeout;
        }

        /// <summary>Тестовый вызов</summary>
        public String Echo(String text)
        {
            // Round-trip test: the server's reply is returned unchanged, and any failure surfaces
            // as WebServiceException.
            try
            {
                return webService.Echo(text);
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
                throw new WebServiceException("Echo error", e);
            }
        }

        /// <summary>Проверка режима аутентификации</summary>
        public Boolean GetAuthType()
        {
            try
            {
                thesis.GetAuthTypeResponse authType = thesis.GetAuthTypeResponse.STD;
                bool isAD = false;
                // AD is sent as the argument. Only an AD reply counts as true; any other reply
                // means the standard mode.
                authType = webService.GetAuthType(thesis.GetAuthTypeResponse.AD);
                if (authType == thesis.GetAuthTypeResponse.AD)
                    isAD = true;
                // Stored so that Login can choose the encryption branch. A call that throws leaves
                // the previous value unchanged.
                this.isAd = isAD;
                
                return isAD;
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
                throw new WebServiceException("GetAuthType error", e);
            }
        }

        /// <summary>Модифицированный метод проверки аутентификации</summary>
        public Core.AuthType GetAuthTypeMod(CoreConfig coreConfig)
        {
            // The anonymous parameter is added for these calls and removed again by
            // removeAnonymousParamFromUrl after the loop.
            webService.Url = ReferenceHelper.addAnonymousParamIfNotDomainUser(webService.Url, coreConfig);
            Core.AuthType authType = Core.AuthType.NULL;
            int i = 0;
            // The loop stops at the first answer or after Core.ATTEMPTS_COUNT tries. If every try
            // throws, NULL is returned, which UpdateSettings treats like AD when setting
            // preauthentication.
            while (authType == Core.AuthType.NULL && i < Core.ATTEMPTS_COUNT)
            {
                try
                {
                    authType = (GetAuthType() ? Core.AuthType.AD : Core.AuthType.STD);
                }
                catch (Exception e)
                {
                    // Only an exception whose message contains this text causes one extra try in
                    // the same iteration, after both ReferenceHelper flags are set to "true".
                    // Other exceptions are dropped and the loop moves on. The flags stay set after
                    // this method returns.
                    if (e.Message.Contains("Premature end of file"))
                    {
                        try
                        {
                            ReferenceHelper.useWindowsUser = "true";
                            ReferenceHelper.useWindowsUserBefore = "true";
                            authType = (GetAuthType() ? Core.AuthType.AD : Core.AuthType.STD);
                        }
                        catch (Exception ex)
                        {
                            Core.WriteLog("ERROR:" + ex.Message);
                            Core.WriteLog("STACK TRACE:" + ex.StackTrace);
                        }
                    }
                }
                ++i;
            }
            webService.Url = ReferenceHelper.removeAnonymousParamFromUrl(webService.Url);
            return authType;
        }

        /// <summary>Проверка режима шифрования</summary>
        public Boolean GetCryptType()
        {
            try
            {
                thesis.GetCryptTypeResponse cryptType = thesis.GetCryptTypeResponse.SHA;
                bool isSha = false;
                // As in GetAuthType, SHA is sent as the argument and only a SHA reply gives true;
                // unlike GetAuthType, nothing is stored on the client.
                cryptType = webService.GetCryptType(thesis.GetCryptTypeResponse.SHA);
                if (cryptType == thesis.GetCryptTypeResponse.SHA)
                    isSha = true;
                return isSha;
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
                throw new WebServiceException("GetCryptType error", e);
            }
        }

        /// <summary>Аутентификация</summary>
        public String Login(String login, String password, string locale)
        {
            try
            {
                thesis.LoginRequest req = new ReminderCore.thesis.LoginRequest();
                String userLogin = coreConfig.UserLogin;
                if (isAd)
                {
                    if (coreConfig.UseUserWindows)
                    {
                        try
                        {
                            req.login = System.Environment.UserDomainName + "\\" + System.Environment.UserName.ToLower();
                        }
                        catch (Exception e)
                        {
                            Core.WriteLog("ERROR:" + e.Message);
                            Core.WriteLog("STACK TRACE:" + e.StackTrace);
                            // If the environment lookup throws, the login passed by the caller is
                            // used instead.
                            req.login = login;
                        }
                    }
                    else
                        req.login = login;

                    // A null or empty password is sent as an empty string, and no key is requested
                    // from the server.
                    if (string.IsNullOrEmpty(password))
                    {
                        req.password = "";
                    }
                    else
                    {
                        // A null key covers both an unreachable key service and an undecodable
                        // key. In either case the login fails rather than send the plain password.
                        byte[] nodeKey = this.GetPublicKey();
                        if (nodeKey == null)
                            throw new WebServiceException("No public key for the password");
                        else
                        {
                            try
                            {
                                // CryptUtils encrypts with the server's key bytes. An exception
                                // here is written to the console and rethrown, and the outer catch
                                // then wraps it as a login error.
                                req.password = CryptUtils.EncryptString(password, nodeKey);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex);
                                throw;
                            }
                        }	
                    }
                }
                else
                {
                    // Outside AD mode, the Windows option sends only the user name, with no domain
                    // and no lower-casing. The password is sent as the caller gave it.
                    if (coreConfig.UseUserWindows)
                        req.login = System.Environment.UserName;
                    else
                        req.login = login;

                    req.password = password;
                }
                req.locale = locale;

                // config.Url must not be null here. The address sent is the first one DNS returns,
                // so with several adapters or both IP families the choice follows resolver order.
                if (config.Url.Contains(LOCALHOST))
                {
                    req.address = Dns.GetHostAddresses(LOCALHOST)[0].ToString();
                    if (req.address.Equals("::1")) // если IPv6 адрес
                        req.address = "0:0:0:0:0:0:0:1";
                }
                else
                    req.address = Dns.GetHostAddresses(Dns.GetHostName())[0].ToString();
                return webService.Login(req);
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
                throw new WebServiceException("Login error", e);
            }
        }

        /// <summary>Окончание сессии</summary>
        public void Logout(String sessionId)
        {
            try
            {
                // The server's response is ignored; only a failed call is reported.
                thesis.LogoutRequest req = new ReminderCore.thesis.LogoutRequest();
                req.sessionId = sessionId;
                webService.Logout(req);
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
                throw new WebServiceException("LogOut error", e);
            }
        }

        /// <summary>Проверка прав на объект(работает со свойствами приложений)</summary>
        public bool IsPermittedEntity(String sessionId, String target)
        {
            try
            {
                thesis.IsPermittedEntityRequest req = new ReminderCore.thesis.IsPermittedEntityRequest();
                req.sessionId = sessionId;
                req.target = target;
                // bool.Parse accepts "true" or "false" in any letter case. Any other reply,
                // including null, throws and is reported as WebServiceException. The two checks
                // below parse their replies the same way.
                return bool.Parse(webService.IsPermittedEntity(req));
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
                throw new WebServiceException("IsPermittedEntity error", e);
            }
        }

        /// <summary>Проверка признака изменения к версии</summary>
        public bool IsCreateNewAttachmentFromAttachmentEnabled(String sessionId, String entityId)
        {
            try
            {
                thesis.IsCreateNewAttachmentFromAttachmentEnabledRequest req = new ReminderCore.thesis.IsCreateNewAttachmentFromAttachmentEnabledRequest();
                req.sessionId = sessionId;
                req.entityId = entityId;
                return bool.Parse(webService.IsCreateNewAttachmentFromAttachmentEnabled(req));
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
                throw new WebServiceException("IsCreateVersionFromAttachmentEnabled error", e);
            }
        }

        /// <summary>Проверка признака возможности пользователя выбирать отображаемый файл в карточке</summary>
        public bool IsCurrentUserCanSelectMainAttachments(String sessionId, String entityId)
        {
            try
            {
                thesis.IsUserCanSelectMainAttachmentsRequest req = new ReminderCore.thesis.IsUserCanSelectMainAttachmentsRequest();
                req.sessionId = sessionId;
                req.entityId = entityId;
                return bool.Parse(webService.IsUserCanSelectMainAttachments(req));
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
                throw new WebServiceException("IsCurrentUserCanSelectMainAttachments error", e);
            }
        }

        /// <summary>Получение имени вложения</summary>
        public String GetAttachmentName(String sessionId, String attachmentId)
        {
            try
            {
                thesis.GetAttachmentNameRequest req = new ReminderCore.thesis.GetAttachmentNameRequest();
                req.sessionId = sessionId;
                req.attachmentId = attachmentId;
                return webService.GetAttachmentName(req).attachmentName;
            }
            catch (Exception e)
            {
                // Unlike the other calls here, a failure is wrapped without being logged.
                throw new WebServiceException("GetAttachmentName error", e);
            }
        }

        /// <summary>Проверка текущего действия по вложению, переданному приложению, есть ли в настройках контроль по версиям</summary>
        public String GetAttachActionStatuses(String sessionId, String attachId, String cardId)
        {
            try
            {
                thesis.ValidationAttachActionRequest req = new ReminderCore.thesis.ValidationAttachActionRequest();
                req.sessionId = sessionId;
                // Null ids are sent as empty strings, and the server's reply is returned without
                // parsing.
                req.attachId = (attachId == null) ? "" : attachId;
                req.cardId = (cardId == null) ? "" : cardId;
                return webService.ValidationAttachAction(req);
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
                throw new WebServiceException("IsAddAttachEnable error", e);
            }
        }

        /// <summary>Получение информации о сессии</summary>
        public thesis.GetInfoResponse GetInfo(String sessionId)
        {
            try
            {
                thesis.GetInfoRequest req = new ReminderCore.thesis.GetInfoRequest();
                req.sessionId = sessionId;
                // Returns the generated response object itself, so callers work with the proxy's
                // type.
                return webService.GetInfo(req);
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
                throw new WebServiceException("GetInfo error", e);
            }
        }
        
        /// <summary>Создание сущности</summary>
        public Hashtable CreateEntity(string sessionId, string entityName, Hashtable fields)
        {
            // The request is built outside the try. A null fields table or a non-string key
            // therefore throws its own exception, not WebServiceException.
            thesis.CreateEntityRequest req = new ReminderCore.thesis.CreateEntityRequest();
            req.sessionId = sessionId;
            req.entityName = entityName;
            req.fields = new thesis.fieldType[fields.Count];
            int i = 0;
            // Fields are sent in the Hashtable's enumeration order. Each value goes through
            // GetTypeTag and GetValue, so a null value is sent with a null type and a null value.
            foreach (String key in fields.Keys)
            {
                req.fields[i] = new ReminderCore.thesis.fieldType();
                req.fields[i].name = key;
                req.fields[i].type = GetTypeTag(fields[key]);
                req.fields[i].value = GetValue(fields[key]);
                ++i;
            }

            thesis.CreateEntityResponse result;
            try
            {
                result = webService.CreateEntity(req);
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
                throw new WebServiceException("GetInfo error", e);
            }

            // The result always has exactly the keys "id" and "url", holding the server's strings.
            return new Hashtable()
            {
                { "id", result.entityId },
                { "url", result.url }
            };
        }

        /// <summary>Получение сущности</summary>
        public Entity LoadEntity(string sessionId, string entityName, string entityId, List<String> fields)
        {
            thesis.LoadEntityRequest req = new ReminderCore.thesis.LoadEntityRequest();
            req.sessionId = sessionId;
            req.entityName = entityName;
            req.entityId = entityId;
            // Only field names are sent; the server fills in their types and values.
            req.fields = new thesis.simpleFieldType[fields.Count];
            int i = 0;
            foreach (String key in fields)
            {
                req.fields[i] = new ReminderCore.thesis.simpleFieldType();
                req.fields[i].name = key;
                ++i;
            }
            thesis.entityType[] result;
            try
            {
                result = webService.LoadEntity(req);
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
                throw new WebServiceException("GetInfo error", e);
            }

            List<Entity> resList = new List<Entity>();
            Entity resEntity;
            foreach (thesis.entityType entitySoap in result)
            {
                resEntity = new Entity();
                resEntity.Fields = new Hashtable();
                resEntity.Id = entitySoap.id;
                resEntity.Url = entitySoap.url;
                if (entitySoap.fields != null)
                {
                    foreach (thesis.fieldType fieldSoap in entitySoap.fields)
                    {
                        // Hashtable.Add throws if the server returns the same field name twice for
                        // one entity. Parse errors from CreateValue also escape without being
                        // wrapped.
                        resEntity.Fields.Add(fieldSoap.name, CreateValue(fieldSoap.type, fieldSoap.value));
                    }
                }
                resList.Add(resEntity);
            }
            // Only the first entity is returned, or null when the server sends none.
            return ((resList.Count > 0) ? resList[0] : null);
        }

        /// <summary>Получение списка сущностей</summary>
        public List<Entity> LoadListEntity(string sessionId, string entityName, Hashtable parameters, List<String> fields)
        {
            thesis.LoadListEntitiesRequest req = new ReminderCore.thesis.LoadListEntitiesRequest();
            req.sessionId = sessionId;
            req.entityName = entityName;
            req.fields = new thesis.simpleFieldType[fields.Count];
            int i = 0;
            foreach (String key in fields)
            {
                req.fields[i] = new ReminderCore.thesis.simpleFieldType();
                req.fields[i].name = key;
                ++i;
            }

            // подсчёт параметров
            i = 0;
            // The array must be sized before it is filled, so this first pass counts one slot per
            // plain value and one per element of a collection value. Strings are not ICollection
            // and count once; arrays, byte arrays included, count once per element.
            foreach (object p in parameters.Keys)
            {
                string key = (string)p;
                object value = parameters[key];
                if ((value is System.Collections.ICollection))
                {
                    foreach (object v in (System.Collections.ICollection)value)
                    {
                        ++i;
                    }

                }
                else
                {
                    ++i;
                }
            }
            req.@params = new thesis.fieldType[i];

            // запись параметров
            i = 0;
            foreach (object p in parameters.Keys)
            {
                string key = (string)p;
                object value = parameters[key];
                // A collection value becomes several parameters with the same name. For example,
                // {"state": ["A","B"], "n": 5} gives three entries: state=A and state=B tagged
                // STRING, and n=5 tagged INTEGER. Both passes walk the same unchanged table, so
                // the count matches.
                if ((value is System.Collections.ICollection))
                {
                    foreach (object v in (System.Collections.ICollection)value)
                    {
                        req.@params[i] = new thesis.fieldType();
                        req.@params[i].name = key;
                        req.@params[i].value = GetValue(v);
                        req.@params[i].type = GetTypeTag(v);
                        ++i;
                    }
                }
                else
                {
                    req.@params[i] = new thesis.fieldType();
                    req.@params[i].name = key;
                    req.@params[i].value = GetValue(value);
                    req.@params[i].type = GetTypeTag(value);
                    ++i;
                }
            }

            thesis.entityType[] result;
            try
            {
                result = webService.LoadListEntities(req);
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
                throw new WebServiceException("GetInfo error", e);
            }
 

            List<Entity> resList = new List<Entity>();
            Entity resEntity;
            foreach (thesis.entityType entitySoap in result)
            {
                resEntity = new Entity();
                resEntity.Fields = new Hashtable();
                resEntity.Id = entitySoap.id;
                resEntity.Url = entitySoap.url;
                if (entitySoap.fields != null)
                {
                    foreach (thesis.fieldType fieldSoap in entitySoap.fields)
                    {
                        resEntity.Fields.Add(fieldSoap.name, CreateValue(fieldSoap.type, fieldSoap.value));
                    }
                }
                resList.Add(resEntity);
            }
            // Unlike LoadEntity, every entity is returned, and an empty reply gives an empty list.
            return resList;
        }

        /// <summary>Сохранение сущности</summary>
        public Hashtable SaveEntity(String sessionId, String entityName, String entityId, Hashtable fields)
        {
            thesis.SaveEntityRequest req = new ReminderCore.thesis.SaveEntityRequest();
            req.sessionId = sessionId;
            req.entityName = entityName;
            req.entityId = entityId;
            req.fields = new thesis.fieldType[fields.Count];
            int i = 0;
            // Values are converted the same way as in CreateEntity; entityId selects the entity,
            // and only the fields in the table are sent.
            foreach (String key in fields.Keys)
            {
                req.fields[i] = new ReminderCore.thesis.fieldType();
                req.fields[i].name = key;
                req.fields[i].type = GetTypeTag(fields[key]);
                req.fields[i].value = GetValue(fields[key]);
                ++i;
            }

            thesis.SaveEntityResponse result;
            try
            {
                result = webService.SaveEntity(req);
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
                throw new WebServiceException("GetInfo error", e);
            }

            return new Hashtable()
            {
                { "id", result.entityId },
                { "url", result.url }
            };
        }

        /// <summary>
        /// Reverse of GetValue/GetTypeTag. Null or empty values become null, and a missing or blank
        /// type returns the raw string. Parse errors propagate to the caller.
        /// </summary>
        public static object CreateValue(String type, String value)
        {
            // This check comes first, so a STRING field sent as "" comes back as null, not "".
            if ((value == null) || ("".Equals(value)))
                return null;
            String trimmedType = (type != null) ? type.Trim() : type;
            // trimmedType only decides the blank case. The tags below are compared exactly, and
            // case-sensitively, against the untrimmed type, so "integer" or " INTEGER" fall
            // through to the raw string.
            if ((trimmedType == null) || ((trimmedType != null) && (trimmedType.Length == 0)))
                return value;
            
            Object result = null;
            // Tags not listed here, such as "Int64" from GetTypeTag for a long, also return the
            // raw string: type "Int64" with value "5" gives the string "5". DATE and DOUBLE are
            // parsed with the current culture.
            if ("INTEGER" == type)
                result = Int32.Parse(value);
            else if ("DOUBLE" == type)
                result = Double.Parse(value);
            else if ("STRING" == type)
                result = HttpUtility.UrlDecode(value, System.Text.Encoding.UTF8);
            else if ("DATE" == type)
                result = DateTime.Parse(value);
            else if ("BOOL" == type)
                result = Boolean.Parse(value);
            else if ("ID" == type)
                result = new UUID(value);
            else
                result = value;
            
            return result;
        }

        /// <summary>
        /// Produces the string sent next to the GetTypeTag tag. DateTime and other non-string
        /// values use ToString() with the current culture, which CreateValue parses back.
        /// </summary>
        public static String GetValue(object value)
        {
            if (value == null)
            {
                return null;
            }
            if (value is DateTime)
            {
                return value.ToString();
            }
            else if (value is string)
            {
                // Strings are URL-encoded as UTF-8, and every "+" is then changed to "%20".
                // UrlEncode writes a literal plus as %2b, so only spaces change: "a b+c" becomes
                // "a+b%2bc" and then "a%20b%2bc". An empty string stays empty.
                return ((value != null) && (((string)value).Length > 0)) ?
                    HttpUtility.UrlEncode((string)value, System.Text.Encoding.UTF8).Replace("+", "%20") : "";
            }
            else
            {
                return value.ToString();
            }
        }

        /// <summary>
        /// Checks run in order and the first match wins. Null gives null, and any unlisted type
        /// returns its CLR type name, e.g. a long gives "Int64", which CreateValue does not parse.
        /// </summary>
        public static String GetTypeTag(object value)
        {
            if (value == null)
            {
                return null;
            }
            else if (value is DateTime)
            {
                return "DATE";
            }
            else if (value is Int32)
            {
                return "INTEGER";
            }
            else if (value is Double)
            {
                return "DOUBLE";
            }
            else if (value is Boolean)
            {
                return "BOOL";
            }
            else if (value is UUID)
            {
                return "ID";
            }
            else if (value is String)
            {
                return "STRING";
            }
            return value.GetType().Name;
        }

        /// <summary>Создание сущности с сервлета</summary>
        public string CreateEntityFromServlet(string sessionId, string metaName, string docKindUUID, Hashtable parameters, Hashtable files)
        {
            try
            {
                Dictionary<string, object> values = new Dictionary<string, object>();
                // Only for this meta name is the document kind added, to the values sent and not to
                // the caller's table. A parameter of the same name then throws.
                if (metaName == CoreConstants.SIMPLE_DOC_METACLASS_NAME)
                    values.Add("docKindId", docKindUUID);

                if (parameters != null)
                {
                    foreach (object p in parameters.Keys)
                    {
                        string key = (string)p;
                        Object value = parameters[key];
                        // Every value is sent as its ToString(); a null value throws.
                        values.Add(key, value.ToString());
                    }
                }
                if (files != null)
                {
                    foreach (object p in files.Keys)
                    {
                        string key = (string)p;
                        // Each file value must be a byte array; any other type throws
                        // InvalidCastException, which is wrapped below.
                        values.Add(key, (byte[])files[key]);
                    }
                }
                string url = config.Url + "cc?" + "s=" + sessionId + "&m=" + metaName;
                // The whole response body is read into one string and returned; the using blocks
                // dispose both the response and the reader.
                using (System.Net.HttpWebResponse response = WebHelpers.MultipartFormDataPost(config, url, "Reminder", values))
                using (System.IO.StreamReader reader = new System.IO.StreamReader(response.GetResponseStream()))
                {
                    string result = reader.ReadToEnd();
                    response.Close();
                    return result;
                }
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
                throw new WebServiceException("CreateEntity error", e);
            }
        }

        #region extra
        /// <summary>
        /// Reads and writes the configured base address. WebServiceUrl, by contrast, is the derived
        /// service endpoint.
        /// </summary>
        public String Url
        {
            set
            {
                try
                {
                    config.Url = value;
                    // Setting the URL reruns UpdateSettings, which rebuilds the endpoint and
                    // replaces the cookie container. With a proxy enabled, it also asks the server
                    // for the auth type again.
                    UpdateSettings();
                }
                catch (Exception e)
                {
                    Core.WriteLog("ERROR:" + e.Message);
                    Core.WriteLog("STACK TRACE:" + e.StackTrace);
                    throw new WebServiceException("Error create 'Reminder Web Service'", e);
                }
            }
            get
            {
                return config.Url;
            }
        }

        /// <summary>Получить публичный ключ узла цэлевого сервера</summary>
        public byte[] GetPublicKey()
        {
            String response = null;
            try
            {
                // A failed call is only logged; the method then returns null, as it does for an
                // empty reply.
                response = webService.GetPublicKey("");
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
            }
            if (response == null)
                return null;
            if (string.IsNullOrEmpty(response))
                return null;
            try
            {
                // Text that is not valid Base64 is logged and gives null. Otherwise the decoded
                // bytes are the key that Login passes to CryptUtils.
                return Convert.FromBase64String(response);
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
                return null;
            }
        }

        /// <summary>получить штрих код (карточки)</summary>
        public System.Drawing.Bitmap GetBarcode(string sessionId, string entityName, string entityId, string cardId)
        {
            thesis.GetBarcodeRequest req = new ReminderCore.thesis.GetBarcodeRequest();
            req.sessionId = sessionId;
            req.entityName = entityName;
            // Null ids are sent as empty strings.
            req.entityId = (entityId == null) ? "" : entityId;
            req.cardId = (cardId == null) ? "" : cardId;

            byte[] barcodeBytes = null;
            try
            {
                thesis.GetBarcodeResponse result = webService.GetBarcode(req);
                // A null response or a null barcode field leaves barcodeBytes null, and the method
                // returns null without raising an error.
                barcodeBytes = (result != null) ? result.barcode : null;
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
                throw new WebServiceException("GetBarcode error", e);
            }
            System.Drawing.Bitmap image = null;
            if (barcodeBytes != null)
            {
                using (MemoryStream stream = new MemoryStream(barcodeBytes))
                {
                    try
                    {
                        // Image.FromStream needs its stream for as long as the image lives, so the
                        // decoded image is copied into a new Bitmap that stays usable after the
                        // stream is disposed. Bytes that cannot be decoded are logged and give
                        // null.
                        using (System.Drawing.Image decoded = System.Drawing.Image.FromStream(stream))
                            image = new System.Drawing.Bitmap(decoded);
                    }
                    catch (Exception e)
                    {
                        Core.WriteLog("ERROR:" + e.Message);
                        Core.WriteLog("STACK TRACE:" + e.StackTrace);
                    }
                }
            }
            return image;
        }

        public bool IsTaskFinished(String sessionId, String entityName, String fileId, String cardId)
        {
            thesis.IsTaskFinishedRequest req = new ReminderCore.thesis.IsTaskFinishedRequest();
            req.sessionId = sessionId;
            req.entityName = entityName;
            // Unlike GetBarcode, null ids are passed through unchanged.
            req.fileId = fileId;
            req.cardId = cardId;
            try
            {
                thesis.IsTaskFinishedResponse result = webService.IsTaskFinished(req);
                // A null response counts as not finished.
                return ((result != null) ? result.isFinished : false);
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
                throw new WebServiceException("IsTaskFinished error", e);
            }
        }

        /// <summary>Получить максимальный размер файла</summary>
        public long GetMaxFileSize()
        {
            try
            {
                // The server returns the size as text; a reply that long.Parse cannot read is
                // reported as WebServiceException.
                return long.Parse(webService.GetMaxFileSize(""));
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
                throw new WebServiceException("GetMaxFileSize error", e);
            }
        }

        /// <summary>Получить список допустимых типов карточек</summary>
        public List<thesis.allowCardType> GetAllowCardTypes(String sessionId)
        {
            List<thesis.allowCardType> allowCardsList = new List<thesis.allowCardType>();
            try
            {
                thesis.GetAllowCardTypesRequest req = new ReminderCore.thesis.GetAllowCardTypesRequest();
                req.sessionId = sessionId;
                thesis.allowCardType[] soapCardList = webService.GetAllowCardTypes(req);
                // A null array from the server throws inside the try and is reported as
                // WebServiceException. Otherwise a new list holding the returned cards is given to
                // the caller.
                foreach (thesis.allowCardType card in soapCardList)
                    allowCardsList.Add(card);
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
                throw new WebServiceException("GetAllowCardTypes error", e);
            }
            return allowCardsList;
        }

        #endregion

        #endregion
    }
}
