/*
 * Defines seven public static integer codes, numbered consecutively from 1600 to 1606 and grouped
 * into update, save and open actions.
 */
namespace DocEditorAddin.utils
{
	class Constants
	{
		public Constants()
		{
			
		}
        public static int UPDATE_BUTTONS_VISIBLE = 1600;
        public static int UPDATE_FIELDS_ENABLED = 1601;
        public static int UPDATE_FIELDS_DISABLED = 1602;

        public static int SAVE_AS_CURRENT_VERSION = 1603;
        public static int SAVE_AS_NEW_ATTACHMENT = 1604;

        public static int DOCUMENT_OPEN = 1605;
        public static int EXCEL_OPEN = 1606;

    }
}
