/*
 * Declares a void delegate receiving an int RowCount and a BSTR-marshaled Results string.
 */
namespace FenleRen
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void _DObberaOrdEvents_OnRfReportQueryEventHandler(int RowCount, [MarshalAs(UnmanagedType.BStr)] string Results);
}
