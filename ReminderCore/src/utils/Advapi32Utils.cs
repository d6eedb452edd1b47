/*
 * Reads the machine-wide configuration through advapi32 directly. The key is opened with
 * KEY_WOW64_64KEY, so a 32-bit process sees the same 64-bit view as a 64-bit one. GetConfigKey
 * returns the handle that RegQueryValue then takes.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ReminderCore.utils
{
    /// <summary>Reads the machine-wide configuration key (64-bit view of HKLM\Software\Welvobex\Config).</summary>
    public class Advapi32Utils
    {
        static readonly IntPtr HKEY_LOCAL_MACHINE = new IntPtr(unchecked((int)0x80000002));
        const int KEY_READ = 0x20019;
        const int KEY_WOW64_64KEY = 0x0100;
        const int REG_SZ = 1;
        const int REG_DWORD = 4;

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegOpenKeyExW")]
        static extern int RegOpenKeyEx(IntPtr hKey, string subKey, int options, int samDesired, out IntPtr phkResult);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegQueryValueExW")]
        static extern int RegQueryValueEx(IntPtr hKey, string valueName, IntPtr reserved, out int type, byte[] data, ref int dataSize);

        /// <summary>The opened key, or IntPtr.Zero where it is absent.</summary>
        public static IntPtr GetConfigKey()
        {
            IntPtr hKey;
            // Any nonzero status, such as a missing key or denied access, becomes IntPtr.Zero
            // instead of an exception.
            if (RegOpenKeyEx(HKEY_LOCAL_MACHINE, "Software\\Welvobex\\Config", 0, KEY_READ | KEY_WOW64_64KEY, out hKey) != 0)
                return IntPtr.Zero;
            return hKey;
        }

        /// <summary>A string or DWORD value of the key, null where it is absent.</summary>
        public static object RegQueryValue(IntPtr hKey, string name)
        {
            int type, size = 0;
            // The first call passes no buffer and only learns the value's size in bytes. A missing
            // value or a size of zero returns null.
            if (RegQueryValueEx(hKey, name, IntPtr.Zero, out type, null, ref size) != 0 || size <= 0)
                return null;
            byte[] data = new byte[size];
            if (RegQueryValueEx(hKey, name, IntPtr.Zero, out type, data, ref size) != 0)
                return null;
            if (type == REG_DWORD)
                return BitConverter.ToInt32(data, 0);
            // Every non-DWORD type is decoded as UTF-16, and the trailing terminator characters
            // are cut off.
            return Encoding.Unicode.GetString(data, 0, size).TrimEnd('\0');
        }
    }
}
