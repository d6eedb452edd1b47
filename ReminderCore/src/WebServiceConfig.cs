using System;

namespace ReminderCore
{
    /// <summary>
    /// A plain settings holder that WebServiceClient reads when applying its settings. Changes take
    /// effect only after UpdateSettings runs again.
    /// </summary>
    public class WebServiceConfig
    {
        /// <summary>Адрес Сервера</summary>
        private String url;
        /// <summary>Признак использования прокси сервера</summary>
        private bool proxyEnabled;
        /// <summary>Адрес прокси сервера</summary>
        private String proxyHost;
        /// <summary>Порт прокси сервера</summary>
        private int proxyPort;
        /// <summary>Домен прокси сервера</summary> 
        private String proxyDomain;
        /// <summary>Список исключений для прокси сервера</summary> 
        private String[] proxyBypassList;
        /// <summary>Данные пользователя в системе прокси</summary> 
        private String proxyLogin;
        /// <summary>Пароль пользователя в системе прокси</summary> 
        private String proxyPassword;
        
        /// <summary>
        /// Only AllowAutoRedirect and Expect100Continue from these flags are read by
        /// WebServiceClient. The proxy-related flags are passed whole to WebHelpers.
        /// </summary>
        private Boolean proxyLocal;
        private Boolean allowAutoRedirect;
        private Boolean expect100Continue;
        /// <summary>
        /// WebServiceClient does not read this; it derives PreAuthenticate itself from the auth
        /// type.
        /// </summary>
        private Boolean preAuthenticate;

        /// <summary>Адрес Сервера</summary>
        public String Url
        {
            set { url = value; }
            get { return url; }
        }

        /// <summary>Признак использования прокси сервера</summary>
        public bool ProxyEnabled
        {
            set { proxyEnabled = value; }
            get { return proxyEnabled; }
        }

        /// <summary>Адрес прокси сервера</summary>
        public String ProxyHost
        {
            set { proxyHost = value; }
            get { return proxyHost; }
        }

        /// <summary>Порт прокси сервера</summary>
        public int ProxyPort
        {
            set { proxyPort = value; }
            get { return proxyPort; }
        }

        /// <summary>Домен прокси сервера</summary>
        public String ProxyDomain
        {
            set { proxyDomain = value; }
            get { return proxyDomain; }
        }

        /// <summary>Использовать прокси для локальных адресов</summary>
        public bool ProxyLocal
        {
            set { proxyLocal = value; }
            get { return proxyLocal; }
        }

        /// <summary>Список исключений для прокси сервера</summary>
        public String[] ProxyBypassList
        {
            // Stores the array as given, without copying it.
            set { proxyBypassList = value; }
            get { return proxyBypassList; }
        }

        /// <summary>Данные пользователя в системе прокси</summary>
        public String ProxyLogin
        {
            set { proxyLogin = value; }
            get { return proxyLogin; }
        }

        /// <summary>Пароль пользователя в системе прокси</summary>
        public String ProxyPassword
        {
            set { proxyPassword = value; }
            get { return proxyPassword; }
        }

        public Boolean AllowAutoRedirect
        {
            set { allowAutoRedirect = value; }
            get { return allowAutoRedirect; }
        }

        public Boolean Expect100Continue
        {
            set { expect100Continue = value; }
            get { return expect100Continue; }
        }

        public Boolean PreAuthenticate
        {
            set { preAuthenticate = value; }
            get { return preAuthenticate; }
        }
    }
}
