/*
 * Fixed metaclass names, the default kind identifiers CardUtils returns when the registry gives
 * none, and the card types CardUtils chooses between.
 */
namespace ReminderCore.utils
{
    public class CoreConstants
    {
        public const string SIMPLE_DOC_METACLASS_NAME = "df$SimpleDoc";
        public const string TASK_METACLASS_NAME = "tm$Task";
        public const string CONTRACT_METACLASS_NAME = "df$Contract";

        public const string DEFAULT_DOC_KIND_ID = "c40ea551-d399-4a11-b6be-347ca5f27837";
        public const string DEFAULT_CONTRACT_KIND_ID = "9cd678e3-7978-4f53-a503-a36bce3a76d6";

        public enum CardTypes { TASK, CONTRACT, SIMPLE_DOCUMENT };
    }
}
