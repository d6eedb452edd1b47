/*
 * Shows a localized message box for a web-service exception by matching its exact Message text
 * against known strings. Unmatched messages fall back to a generic web-service error. Every dialog
 * uses the same caption, an OK button and an asterisk icon.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ReminderCore;
using CyraVan.Properties;
namespace CyraVan.utils {
    class ErrorMessegeHelper {
        public static void showWSErrorMessage(Exception ex)
        {
            // The caption comes from AddinModule's component resources, while message bodies come
            // from the strongly typed Resources class.
            var resources = new ComponentResourceManager(typeof(AddinModule));
            // The comparison is exact and case-sensitive, so differing case or extra text falls
            // through to the generic branch.
            if ("Login error".Equals(ex.Message) || "Error authorization".Equals(ex.Message))
                MessageBox.Show(null, Resources.error_BabLoginOrPassword, resources.GetString("dialogWindowCaption"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
            else if ("Active user count exceeded".Equals(ex.Message))
            {
                var user = ((string.IsNullOrEmpty(CoreIT.GetInstance(null).Config.WebServiceConfig.ProxyDomain))?"":CoreIT.GetInstance(null).Config.WebServiceConfig.ProxyDomain+"\\") + CoreIT.GetInstance(null).Config.UserLogin;
                MessageBox.Show(null, string.Format(Resources.error_ActiveUserCountExceeded, user), resources.GetString("dialogWindowCaption"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
            }
            else if ("error_WebServiceClient_OldVersion".Equals(ex.Message))
            {
                MessageBox.Show(null, Resources.error_WebServiceClient_OldVersion, resources.GetString("dialogWindowCaption"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
            }
            else if ("Open_url_is_failed".Equals(ex.Message))
            {
                MessageBox.Show(null, Resources.Open_url_is_failed, resources.GetString("dialogWindowCaption"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
            }
            else MessageBox.Show(null, Resources.error_WebServiceClient_Msg, resources.GetString("dialogWindowCaption"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
        }
    }
}
