/*
 * Contracts for modules that keep a persistent parameter string, and for a collection that saves
 * or loads them through a registry key, plus message-level and order enums.
 */
using Microsoft.Win32;

namespace Core.BaseImplMCTP.Tools
{
    public interface IMod
    {
        string PersistentString { get; set; }
    }

    public interface IMods
    {
        void Clear();
        void Add(string modName, string modPersistentString);
        bool GetPersistentString(int idx, ref string modName, ref string modPersistentString);
        void SaveModsParams(RegistryKey rk);
        void LoadModsParams(RegistryKey rk);
    }

    /// <summary>
    /// Several names share values (16, 32, 34), so turning such a value back into a name yields
    /// only one of its aliases.
    /// </summary>
    public enum MessageLevel
    {
        Information = 0,
        Warning = 1,
        Error = 34,
        ConnectMessage = 16,
        ConnectReady = 16,
        ConnectBroken = 17,
        ConnectFail = 18,
        ConnectRetrying = 19,
        ApMessage = 32,
        ApInformation = 32,
        ApWarning = 33,
        ApError = 34
    }

    public enum OrderEntryType
    {
        Entry = 1,
        Exit = 2
    }

    public enum OrderSide
    {
        Buy = 0,
        Sell = 1
    }
}
