/*
 * Holds the client's connection, login and display settings as plain mutable properties with no
 * validation, each reading and writing its own backing field. ReferenceHelper.isDomainUser reads
 * UserLogin, UseUserWindows and WebServiceConfig.ProxyDomain from it. Changing those three values
 * therefore changes which URLs get the anonymous parameter.
 */
using System;

namespace ReminderCore
{
    public class CoreConfig
    {
        /// <summary>
        /// Null until assigned; isDomainUser checks it for null before reading ProxyDomain, and a
        /// non-empty ProxyDomain alone makes the user count as a domain user.
        /// </summary>
        private WebServiceConfig webServiceConfig;

        /// <summary>
        /// A null login makes isDomainUser return false before any other check, so every link
        /// passed through ReferenceHelper gets anon=1.
        /// </summary>
        private String userLogin;

        private String userPassword;

        /// <summary>
        /// The only field with a non-default starting value: encryption is on unless turned off.
        /// </summary>
        private bool encryptPassword = true;

        private String locale;

        private bool savePassword;

        /// <summary>
        /// Stored as a decimal with no range check, so zero or negative values are accepted as
        /// given.
        /// </summary>
        private decimal periodicitySynch;

        private bool callUpgrade;

        private bool autoConnect;

        private bool isLog;

        private String browserPath;

        /// <summary>
        /// When true, isDomainUser counts the user as a domain user whatever the login text is.
        /// </summary>
        private bool useUserWindows;

        private bool showFinishedTasks;

        public WebServiceConfig WebServiceConfig
        {
            get
            {
                return webServiceConfig;
            }

            set
            {
                this.webServiceConfig = value;
            }
        }

        public string UserLogin
        {
            get
            {
                return userLogin;
            }

            set
            {
                this.userLogin = value;
            }
        }

        public string UserPassword
        {
            get
            {
                return userPassword;
            }

            set
            {
                this.userPassword = value;
            }
        }

        public bool EncryptPassword
        {
            get
            {
                return encryptPassword;
            }

            set
            {
                this.encryptPassword = value;
            }
        }

        public string Locale
        {
            get
            {
                return locale;
            }

            set
            {
                this.locale = value;
            }
        }

        public bool SavePassword
        {
            get
            {
                return savePassword;
            }

            set
            {
                this.savePassword = value;
            }
        }

        public decimal PeriodicitySynch
        {
            get
            {
                return periodicitySynch;
            }

            set
            {
                this.periodicitySynch = value;
            }
        }

        public bool CallUpgrade
        {
            get
            {
                return callUpgrade;
            }

            set
            {
                this.callUpgrade = value;
            }
        }

        public bool AutoConnect
        {
            get
            {
                return autoConnect;
            }

            set
            {
                this.autoConnect = value;
            }
        }

        public bool IsLog
        {
            get
            {
                return isLog;
            }

            set
            {
                this.isLog = value;
            }
        }

        public String BrowserPath
        {
            get
            {
                return browserPath;
            }

            set
            {
                this.browserPath = value;
            }
        }

        public bool UseUserWindows
        {
            get
            {
                return useUserWindows;
            }

            set
            {
                this.useUserWindows = value;
            }
        }

        public bool ShowFinishedTasks
        {
            get
            {
                return showFinishedTasks;
            }

            set
            {
                this.showFinishedTasks = value;
            }
        }
    }
}
