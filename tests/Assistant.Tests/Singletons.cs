using ReminderCore;

namespace Assistant.Tests
{
    /// <summary>Test helper: the cores are process-wide singletons; a test class that starts one lets it go when done.</summary>
    class Singletons : Core
    {
        Singletons() : base(null) { }

        public static void Reset()
        {
            core = null;
            CoreITSingleton.Reset();
        }

        class CoreITSingleton : CoreIT
        {
            CoreITSingleton() : base(null) { }

            public static void Reset()
            {
                core = null;
            }
        }
    }
}
