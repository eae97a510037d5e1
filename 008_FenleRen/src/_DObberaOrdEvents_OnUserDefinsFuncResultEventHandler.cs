/*
 * Declares a void delegate taking an int RowCount plus Results and WorkID strings, each marshaled
 * as BSTR.
 */
namespace FenleRen
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void _DObberaOrdEvents_OnUserDefinsFuncResultEventHandler(int RowCount, [MarshalAs(UnmanagedType.BStr)] string Results, [MarshalAs(UnmanagedType.BStr)] string WorkID);
}
