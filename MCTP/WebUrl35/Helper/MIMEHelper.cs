/*
 * Maps file extensions to MIME types and back by reading the Windows registry under
 * HKEY_CLASSES_ROOT. Each lookup returns an empty string when the key or its value is absent,
 * never null.
 */
using System;
using Microsoft.Win32;

namespace WebUrl35.Helper
{
    internal static class MIMEHelper
    {
        public static string GetMimeType(string extension)
        {
            // A leading dot is added so that "png" and ".png" open the same registry key.
            if (!extension.StartsWith("."))
                extension = "." + extension;

            RegistryKey registryKey = Registry.ClassesRoot.OpenSubKey(extension, false);
            object value = (registryKey != null) ? registryKey.GetValue("Content Type", null) : null;
            return (value != null) ? value.ToString() : string.Empty;
        }

        public static string GetDefaultExtension(string mimeType)
        {
            // Reads the Extension value stored for the given type in the registry's MIME database,
            // for example the entry for image/png.
            RegistryKey registryKey = Registry.ClassesRoot.OpenSubKey("MIME\\Database\\Content Type\\" + mimeType, false);
            object value = (registryKey != null) ? registryKey.GetValue("Extension", null) : null;
            return (value != null) ? value.ToString() : string.Empty;
        }
    }
}
