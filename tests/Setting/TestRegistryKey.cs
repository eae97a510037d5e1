using System;
using Microsoft.Win32;

namespace SettingTests
{
    /// <summary>
    /// A registry path under HKCU used by one test only, deleted afterwards.
    /// </summary>
    public sealed class TestRegistryKey : IDisposable
    {
        public string Path { get; } = @"Software\MCTPTest_" + Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(Path, false);
        }
    }
}
