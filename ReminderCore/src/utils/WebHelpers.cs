/*
 * Gathers the HTTP plumbing used around the web service. updateProxyAuthType probes the configured
 * proxy and leaves its scheme in the shared static proxyAuthType. createNetworkCredential and
 * getWebProxy build credentials and the proxy object from the configuration. MultipartFormDataPost
 * and GetForm send requests through CreateRequest, which applies the timeout, redirect and proxy
 * settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace ReminderCore
{
    /// <summary>HTTP helpers shared by the cores and the add-ins: proxy, credentials, servlet calls.</summary>
    public class WebHelpers
    {
        /// <summary>Scheme the proxy asks for ("NTLM", "Basic", ...), null when there is no proxy or it asks none.</summary>
        public static string proxyAuthType;

        /// <summary>Asks the configured proxy which authentication scheme it wants.</summary>
        public static void updateProxyAuthType(CoreConfig config)
        {
            // The old value is cleared first, so a missing proxy, a success without a challenge or
            // a failed probe all leave null.
            proxyAuthType = null;
            WebServiceConfig wsConfig = config.WebServiceConfig;
            if (wsConfig == null || !wsConfig.ProxyEnabled || string.IsNullOrEmpty(wsConfig.Url))
                return;
            try
            {
                // A plain request through the proxy with a 5-second timeout. Only a 407 challenge
                // carries the scheme; a normal response is simply closed.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(wsConfig.Url);
                request.Proxy = new WebProxy(wsConfig.ProxyHost, wsConfig.ProxyPort);
                request.Timeout = 5000;
                request.GetResponse().Close();
            }
            catch (WebException e)
            {
                HttpWebResponse response = e.Response as HttpWebResponse;
                if (response != null && response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                {
                    string header = response.Headers["Proxy-Authenticate"];
                    if (!string.IsNullOrEmpty(header))
                        proxyAuthType = header.Trim().Split(' ')[0];
                }
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
            }
        }

        /// <summary>The user's own account on the server (login, stored password, domain).</summary>
        public static NetworkCredential createNetworkCredential(CoreConfig config)
        {
            string password = config.UserPassword;
            // The stored password is first tried with Core's decryption, then with CoreIT's. If
            // both fail, the credential gets an empty password instead of an exception.
            if (config.EncryptPassword && !string.IsNullOrEmpty(password))
            {
                try
                {
                    password = Core.Decrypt(password);
                }
                catch (Exception)
                {
                    try { password = CoreIT.Decrypt(password); }
                    catch (Exception) { password = ""; }
                }
            }
            // The domain is taken from the proxy settings, and is null when there is no service
            // configuration.
            string domain = config.WebServiceConfig != null ? config.WebServiceConfig.ProxyDomain : null;
            return new NetworkCredential(config.UserLogin, password, domain);
        }

        public static IWebProxy getWebProxy(WebServiceConfig config)
        {
            WebProxy proxy = new WebProxy(config.ProxyHost, config.ProxyPort);
            proxy.BypassProxyOnLocal = config.ProxyLocal;
            if (config.ProxyBypassList != null)
                proxy.BypassList = config.ProxyBypassList;
            // Without a proxy login, the current Windows account's default credentials are offered
            // to the proxy.
            if (string.IsNullOrEmpty(config.ProxyLogin))
                proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
            else
                proxy.Credentials = new NetworkCredential(config.ProxyLogin, config.ProxyPassword, config.ProxyDomain);
            return proxy;
        }

        /// <summary>
        /// Posts the values as multipart/form-data: a byte array goes as a file named by its key,
        /// anything else as a text field.
        /// </summary>
        public static HttpWebResponse MultipartFormDataPost(WebServiceConfig config, string url, string userAgent, Dictionary<string, object> values)
        {
            // A fresh 32-hex-digit boundary for each post. It is unlikely to occur inside the
            // data.
            string boundary = "----------" + Guid.NewGuid().ToString("N");
            MemoryStream body = new MemoryStream();
            // UTF-8 without a byte-order mark, so no preamble bytes appear in the headers or text
            // fields.
            Encoding utf8 = new UTF8Encoding(false);
            foreach (KeyValuePair<string, object> value in values)
            {
                string header;
                if (value.Value is byte[])
                    header = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n", boundary, value.Key);
                else
                    header = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n", boundary, value.Key);
                byte[] bytes = utf8.GetBytes(header);
                body.Write(bytes, 0, bytes.Length);
                // Non-byte values go through Convert.ToString, so 5 becomes "5" and null becomes
                // an empty field. Parts follow the dictionary's order.
                bytes = value.Value is byte[] ? (byte[])value.Value : utf8.GetBytes(Convert.ToString(value.Value));
                body.Write(bytes, 0, bytes.Length);
                body.Write(utf8.GetBytes("\r\n"), 0, 2);
            }
            // The closing boundary ends with two dashes; without it the server cannot tell where
            // the last part ends.
            byte[] end = utf8.GetBytes("--" + boundary + "--\r\n");
            body.Write(end, 0, end.Length);

            // The body is built in memory first so that ContentLength is known before any byte is
            // sent.
            HttpWebRequest request = CreateRequest(config, url, userAgent);
            request.Method = "POST";
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            request.ContentLength = body.Length;
            using (Stream stream = request.GetRequestStream())
                body.WriteTo(stream);
            return (HttpWebResponse)request.GetResponse();
        }

        public static HttpWebResponse GetForm(string url, string userAgent)
        {
            // A null configuration leaves the request with the framework's default proxy and
            // redirect behaviour.
            HttpWebRequest request = CreateRequest(null, url, userAgent);
            request.Method = "GET";
            return (HttpWebResponse)request.GetResponse();
        }

        static HttpWebRequest CreateRequest(WebServiceConfig config, string url, string userAgent)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.UserAgent = userAgent;
            // Requests authenticate as the current Windows account and give up after 30 seconds.
            request.Credentials = CredentialCache.DefaultNetworkCredentials;
            request.Timeout = 30 * 1000;
            if (config != null)
            {
                request.AllowAutoRedirect = config.AllowAutoRedirect;
                // Setting the proxy to null when it is disabled makes the request go direct, even
                // if a system proxy is set.
                request.Proxy = config.ProxyEnabled ? getWebProxy(config) : null;
            }
            return request;
        }
    }
}
