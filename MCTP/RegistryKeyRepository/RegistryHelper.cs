/*
 * GetValue opens the key read-only and falls back to defaultValue when the key or the value is
 * missing; SetValue creates any missing keys on the path before writing.
 */
using Microsoft.Win32;

namespace RegistryKeyRepository
{
    /// <summary>
    /// Reads and writes single string values under a key path of HKEY_CURRENT_USER.
    /// </summary>
    public static class RegistryHelper
    {
        public static string GetValue(string keyPath, string name, string defaultValue)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath))
            {
                // Any stored kind comes back as its ToString text; a DWORD of 5 gives "5".
                return key?.GetValue(name)?.ToString() ?? defaultValue;
            }
        }

        public static void SetValue(string keyPath, string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
            {
                // A null value is stored as an empty string, because RegistryKey.SetValue throws
                // on null.
                key.SetValue(name, value ?? "");
            }
        }
    }
}
