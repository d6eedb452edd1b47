/*
 * Looks up the kind identifier for a card type in the current user's registry Config key. It falls
 * back to the defaults in CoreConstants when the key or value is missing, empty or unreadable.
 * SIMPLE_DOCUMENT reads DOC_KIND_ID; TASK and CONTRACT both read CONTRACT_KIND_ID.
 */
using Microsoft.Win32;
using System;

namespace ReminderCore.utils
{
    public class CardUtils
    {
        public static string GetDocKindId(CoreConstants.CardTypes cardType)
        {
            string result = null;
            RegistryKey configKey = Registry.CurrentUser.OpenSubKey(@"Software\Welvobex\Config\");
            if (configKey != null)
            {
                try
                {
                    try {
                        if (cardType.Equals(CoreConstants.CardTypes.SIMPLE_DOCUMENT))
                        {
                            // A non-string registry value makes the cast throw; the catch logs it
                            // and the fallback below supplies the default.
                            result = (string)configKey.GetValue("DOC_KIND_ID");
                            // An empty string counts as unset and is replaced by the default.
                            if (result == null || (result != null && result.Length == 0))
                                result = CoreConstants.DEFAULT_DOC_KIND_ID;
                        }
                        else
                        {
                            result = (string)configKey.GetValue("CONTRACT_KIND_ID");
                            if (result == null || (result != null && result.Length == 0))
                                result = CoreConstants.DEFAULT_CONTRACT_KIND_ID;
                        }
                    }
                    catch (Exception e)
                    {
                        Core.WriteLog("\nERROR: " + e.Message);
                        Core.WriteLog("\nTRACE: " + e.StackTrace);
                    }
                }
                finally
                {
                    // Closes the key on every path, including after a logged error.
                    configKey.Close();
                }
            }
            // Covers a missing Config key and a lookup that threw, so the method never returns
            // null.
            if (result == null)
                result = cardType.Equals(CoreConstants.CardTypes.SIMPLE_DOCUMENT)
                    ? CoreConstants.DEFAULT_DOC_KIND_ID
                    : CoreConstants.DEFAULT_CONTRACT_KIND_ID;
            return result;
        }
    }
}
