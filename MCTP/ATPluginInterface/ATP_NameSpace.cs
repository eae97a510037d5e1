/*
 * Declares the account attribute codes, connection states and COM-imported host interfaces that a
 * trading plugin shares with its host. The host exposes a plugin object with a parameter bag and
 * the plugin itself, and it delivers real-time ticks through a separate event interface.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace ATPluginInterface
{
    public enum MTPA_AccountAttribites
    {
        eMTPA_AA_None = 0,
        eMTPA_AA_Balance = 1,
        eMTPA_AA_Equity = 2,
        eMTPA_AA_OpenPL = 3,
        eMTPA_AA_BalancePrcnt = 4,
        eMTPA_AA_EquityPrcnt = 5,
        eMTPA_AA_Margin = 6,
        eMTPA_AA_MarginPrcnt = 7,
        eMTPA_AA_AvailableForTrade = 8,
    }
    /// <summary>
    /// The connection states are 256, 512 and 768, so none of them overlaps the 0 to 8 range of the
    /// account attribute codes.
    /// </summary>
    public enum MTPA_ConnectionState
    {
        eMTPA_CS_Disconnected = 256,
        eMTPA_CS_Connecting = 512,
        eMTPA_CS_Connected = 768,
    }
    /// <summary>
    /// ComImport with this GUID binds the interface to an existing COM type. The members have no
    /// managed body and are dispatched through COM.
    /// </summary>
    [Guid("BF551C9A-55D0-4338-BF17-D23DDE9B4B34"), ComImport]
    public interface MTPA_HOST_ITradingPlugin
    {
        /// <summary>
        /// Marshalled as a VARIANT in both directions, so any value that a VARIANT can hold can
        /// pass through this property.
        /// </summary>
        [DispId(2)]
        object TraderAdditionalParams
        {
            [DispId(2), MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
            [DispId(2), MethodImpl(MethodImplOptions.InternalCall)]
            [param: In, MarshalAs(UnmanagedType.Struct)]
            set;
        }
        [DispId(3)]
        object Plugin
        {
            // Read-only, and returned as an IDispatch pointer, so callers reach the plugin through
            // late binding.
            [DispId(3), MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }
    }
    [Guid("F6723988-6699-464C-B508-C30E7AF3CF7F"), ComImport]
    public interface MTPA_HOST_ITradingPluginEvents
    {
        /// <summary>
        /// The broker symbol arrives as a BSTR, together with the tick kind and its price value.
        /// </summary>
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall)]
        void OnRealTime([In, MarshalAs(UnmanagedType.BStr)] string BrokerSymbolName, [In] MTPA_RTPriceType TickType, [In] double TickValue);
    }
}
