/*
 * Module contracts that hold persistent strings and save or load them through a registry key, plus
 * enums for message levels, entry type, side and month codes.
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
        /// <summary>
        /// Both strings are passed by ref, so callers must supply initialized variables to be
        /// filled for the entry at idx.
        /// </summary>
        bool GetPersistentString(int idx, ref string modName, ref string modPersistentString);
        void SaveModsParams(RegistryKey rk);
        void LoadModsParams(RegistryKey rk);
    }

    public enum MessageLevel
    {
        Information = 0,
        Warning = 1,
        /// <summary>
        /// Error is 34, the same value as ApError, so the two compare equal.
        /// </summary>
        Error = 34,
        /// <summary>
        /// Connection levels use 16 to 19 and AP levels use 32 to 34. ConnectMessage and
        /// ConnectReady share 16, and ApMessage and ApInformation share 32.
        /// </summary>
        ConnectMessage = 16,
        ConnectReady = 16,
        ConnectBroken = 17,
        ConnectFail = 18,
        ConnectRetrying = 19,
        ApMessage = 32,
        ApInformation = 32,
        ApWarning = 33,
        ApError = 34,
    }

    public enum OrderEntryType
    {
        Entry = 1,
        Exit = 2,
    }

    public enum OrderSide
    {
        Buy = 0,
        Sell = 1,
    }

    public enum RFSymbolMonth
    {
        /// <summary>
        /// Letters map to month numbers, for example (int)RFSymbolMonth.H is 3 and Z is 12.
        /// </summary>
        F = 1,
        G = 2,
        H = 3,
        J = 4,
        K = 5,
        M = 6,
        N = 7,
        Q = 8,
        U = 9,
        V = 10,
        X = 11,
        Z = 12,
    }
}
