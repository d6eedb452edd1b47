/*
 * Declares a one-method callback that ImportantCardCore runs at the end of SaveConfig.
 */
using ReminderCore.utils;
using ReminderCore;
using System.Windows.Forms;

namespace CyraVan.utils
{
    public abstract class Command
    {
        public abstract void execute();
    }
}
