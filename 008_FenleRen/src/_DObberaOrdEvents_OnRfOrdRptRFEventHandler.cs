/*
 * Declares a void delegate type whose handlers receive 31 string arguments in a fixed order, from
 * Exchange through D_Flag, with fields such as O_Qty and O_Prc1 passed as text rather than
 * numbers.
 */
namespace FenleRen
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// ComVisible(false) keeps this delegate out of COM type export. Each parameter is marshaled as
    /// a BSTR, and all 31 share the string type, so reordering them still compiles but silently
    /// shifts every value a handler reads.
    /// </summary>
    [ComVisible(false)]
    public delegate void _DObberaOrdEvents_OnRfOrdRptRFEventHandler([MarshalAs(UnmanagedType.BStr)] string Exchange, [MarshalAs(UnmanagedType.BStr)] string Omkt, [MarshalAs(UnmanagedType.BStr)] string Statusc, [MarshalAs(UnmanagedType.BStr)] string Ts_Code, [MarshalAs(UnmanagedType.BStr)] string Ts_Msg, [MarshalAs(UnmanagedType.BStr)] string Bhno, [MarshalAs(UnmanagedType.BStr)] string AcNo, [MarshalAs(UnmanagedType.BStr)] string Suba, [MarshalAs(UnmanagedType.BStr)] string Symb, [MarshalAs(UnmanagedType.BStr)] string Scnam, [MarshalAs(UnmanagedType.BStr)] string O_Kind, [MarshalAs(UnmanagedType.BStr)] string Buys, [MarshalAs(UnmanagedType.BStr)] string S_Buys, [MarshalAs(UnmanagedType.BStr)] string PriceType, [MarshalAs(UnmanagedType.BStr)] string O_Prc1, [MarshalAs(UnmanagedType.BStr)] string O_Prc2, [MarshalAs(UnmanagedType.BStr)] string O_Qty, [MarshalAs(UnmanagedType.BStr)] string Work_Qty, [MarshalAs(UnmanagedType.BStr)] string Kill_Qty, [MarshalAs(UnmanagedType.BStr)] string Deal_Qty, [MarshalAs(UnmanagedType.BStr)] string Order_No, [MarshalAs(UnmanagedType.BStr)] string O_Date, [MarshalAs(UnmanagedType.BStr)] string O_Time, [MarshalAs(UnmanagedType.BStr)] string O_Src, [MarshalAs(UnmanagedType.BStr)] string O_Lin, [MarshalAs(UnmanagedType.BStr)] string A_Prc, [MarshalAs(UnmanagedType.BStr)] string Oseq_No, [MarshalAs(UnmanagedType.BStr)] string Err_Code, [MarshalAs(UnmanagedType.BStr)] string Err_Msg, [MarshalAs(UnmanagedType.BStr)] string R_Time, [MarshalAs(UnmanagedType.BStr)] string D_Flag);
}
