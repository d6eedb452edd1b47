/*
 * Decides whether a user counts as a domain user and, if not, marks URLs as anonymous with an
 * anon=1 parameter; adding and removing work by plain string matching.
 */
using System;

namespace ReminderCore.utils
{
    public class ReferenceHelper
    {
        public static string numUser = "";
        public static string useWindowsUser = "false";
        public static string useWindowsUserBefore = "false";

        public static string DOMAIN_SEPARATOR_1 = "\\";
        public static string DOMAIN_SEPARATOR_2 = "@";

        public static string addAnonymousParamIfNotDomainUser(string url, bool checkForCurrentUserLogin)
        {
            // Если пользователь не доменный, то отмечать все ссылки как анонимные
            // The Word/Excel add-in runs Core, the Outlook add-in CoreIT: the config is the running core's.
            CoreConfig config = Core.HasInstance ? Core.GetInstance(null).Config : CoreIT.GetInstance(null).Config;
            if (!isDomainUser(config, checkForCurrentUserLogin))
                url = addAnonymousParamToUrl(url);
            return url;
        }

        public static string addAnonymousParamIfNotDomainUser(string url, CoreConfig coreConfig)
        {
            // Если пользователь не доменный, то отмечать все ссылки как анонимные
            if (!isDomainUser(coreConfig, false))
                url = addAnonymousParamToUrl(url);
            return url;
        }

        public static string addAnonymousParamToUrl(string url)
        {
            return (url != null
                        ? !url.Contains("anon=1") ? (url.Contains("?") ? url + "&anon=1" : url + "/?anon=1") : url
                        : url);
        }

        public static string removeAnonymousParamFromUrl(string url)
        {
            return (url != null
                        ? url.Replace("/?anon=1", "").Replace("&anon=1", "")
                        : url);
        }

        public static bool isDomainUser(CoreConfig config, bool checkForCurrentUserLogin)
        {
            // A null login counts as non-domain before anything else is checked.
            if (config.UserLogin == null) { return false; }
            // Если тек. пользователь - доменный (это определяется по параметрам UseUserWindows и login-у)
            bool isCurrentWindowsUser = false;
            if (checkForCurrentUserLogin)
            {
                string login = config.UserLogin;
                if (login.Contains(DOMAIN_SEPARATOR_1))
                    login = login.Substring(login.IndexOf(DOMAIN_SEPARATOR_1) + 1);
                if (login.Contains(DOMAIN_SEPARATOR_2))
                    login = login.Substring(0, login.IndexOf(DOMAIN_SEPARATOR_2));
                isCurrentWindowsUser = Environment.UserName.ToLower().Equals(login.ToLower());
            }
            // Any one condition is enough: UseUserWindows, a login matching the Windows user, or a
            // non-empty proxy domain.
            return ((config.UseUserWindows || isCurrentWindowsUser)
                    || (config.WebServiceConfig!=null && config.WebServiceConfig.ProxyDomain != null && !config.WebServiceConfig.ProxyDomain.Equals("")));
        }
    }
}
