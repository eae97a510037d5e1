/*
 * Defines the handler signature for an event that delivers 31 text fields, each marshaled as a COM
 * BSTR into a managed string. No parsing happens here, so any numeric or date meaning in fields
 * such as O_Qty or O_Date must be parsed by the handler.
 */
using System.Runtime.InteropServices;

namespace TalreVia
{
  /// <summary>
  /// ComVisible(false) keeps this delegate out of COM type-library export. Every parameter is a
  /// string, so the compiler accepts any 31-string method and cannot catch a handler that reads the
  /// fields in the wrong order.
  /// </summary>
  [ComVisible(false)]
  public delegate void _DObberaOrdEvents_OnRfOrdRptRFEventHandler([MarshalAs(UnmanagedType.BStr)] string Exchange, [MarshalAs(UnmanagedType.BStr)] string Omkt, [MarshalAs(UnmanagedType.BStr)] string Statusc, [MarshalAs(UnmanagedType.BStr)] string Ts_Code, [MarshalAs(UnmanagedType.BStr)] string Ts_Msg, [MarshalAs(UnmanagedType.BStr)] string Bhno, [MarshalAs(UnmanagedType.BStr)] string AcNo, [MarshalAs(UnmanagedType.BStr)] string Suba, [MarshalAs(UnmanagedType.BStr)] string Symb, [MarshalAs(UnmanagedType.BStr)] string Scnam, [MarshalAs(UnmanagedType.BStr)] string O_Kind, [MarshalAs(UnmanagedType.BStr)] string Buys, [MarshalAs(UnmanagedType.BStr)] string S_Buys, [MarshalAs(UnmanagedType.BStr)] string PriceType, [MarshalAs(UnmanagedType.BStr)] string O_Prc1, [MarshalAs(UnmanagedType.BStr)] string O_Prc2, [MarshalAs(UnmanagedType.BStr)] string O_Qty, [MarshalAs(UnmanagedType.BStr)] string Work_Qty, [MarshalAs(UnmanagedType.BStr)] string Kill_Qty, [MarshalAs(UnmanagedType.BStr)] string Deal_Qty, [MarshalAs(UnmanagedType.BStr)] string Order_No, [MarshalAs(UnmanagedType.BStr)] string O_Date, [MarshalAs(UnmanagedType.BStr)] string O_Time, [MarshalAs(UnmanagedType.BStr)] string O_Src, [MarshalAs(UnmanagedType.BStr)] string O_Lin, [MarshalAs(UnmanagedType.BStr)] string A_Prc, [MarshalAs(UnmanagedType.BStr)] string Oseq_No, [MarshalAs(UnmanagedType.BStr)] string Err_Code, [MarshalAs(UnmanagedType.BStr)] string Err_Msg, [MarshalAs(UnmanagedType.BStr)] string R_Time, [MarshalAs(UnmanagedType.BStr)] string D_Flag);
}
