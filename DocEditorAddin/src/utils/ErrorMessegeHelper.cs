/*
 * Turns a failed server call into a localized message box. The resource key is chosen by comparing
 * the exception's Message with fixed texts, and every branch shows the same caption and icon.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ReminderCore;

namespace DocEditorAddin.utils
{
    class ErrorMessegeHelper
    {
        /// <summary>
        /// Shows the message for a failed server call. The known messages are matched by exact text;
        /// any other one gets the general service error.
        /// </summary>
        public static void showWSErrorMessage(Exception ex)
        {
            // The strings come from the AddinModule resource set, which the other dialogs use too.
            var resources = new ComponentResourceManager(typeof(AddinModule));
            // Both texts show the same bad-login message. Matching is exact and case-sensitive.
            if ("Login error".Equals(ex.Message) || "Error authorization".Equals(ex.Message))
                MessageBox.Show(null, resources.GetString("error_BabLoginOrPassword"), resources.GetString("dialogWindowCaption"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
            else if ("Active user count exceeded".Equals(ex.Message))
            {
                var config = Core.GetInstance(null).Config;
                var user = (string.IsNullOrEmpty(config.WebServiceConfig.ProxyDomain) ? "" : config.WebServiceConfig.ProxyDomain + "\\") + config.UserLogin;
                // The resource text holds a {0} placeholder for the account.
                MessageBox.Show(null, string.Format(resources.GetString("error_ActiveUserCountExceeded"), user), resources.GetString("dialogWindowCaption"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
            }
            else if ("error_WebServiceClient_OldVersion".Equals(ex.Message))
                MessageBox.Show(null, resources.GetString("error_WebServiceClient_OldVersion"), resources.GetString("dialogWindowCaption"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
            else if ("Open_url_is_failed".Equals(ex.Message))
                MessageBox.Show(null, resources.GetString("Open_url_is_failed"), resources.GetString("dialogWindowCaption"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
            else
                MessageBox.Show(null, resources.GetString("error_WebServiceClient_Msg"), resources.GetString("dialogWindowCaption"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
        }
    }
}
