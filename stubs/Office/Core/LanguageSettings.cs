// Stand-in for Office's language settings (Microsoft.Office.Core.LanguageSettings): the user-interface
// language is the culture this process runs in.
using System.Globalization;

namespace Microsoft.Office.Core
{
    public enum MsoAppLanguageID
    {
        msoLanguageIDUI = 2
    }

    public class LanguageSettings
    {
        public int get_LanguageID(MsoAppLanguageID id)
        {
            return CultureInfo.CurrentUICulture.LCID;
        }
    }
}
