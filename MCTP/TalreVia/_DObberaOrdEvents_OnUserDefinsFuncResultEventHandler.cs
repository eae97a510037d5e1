/*
 * Same shape as the report-query handler, but with a third BSTR string, WorkID, after Results.
 */
using System.Runtime.InteropServices;

namespace TalreVia
{
  [ComVisible(false)]
  public delegate void _DObberaOrdEvents_OnUserDefinsFuncResultEventHandler(int RowCount, [MarshalAs(UnmanagedType.BStr)] string Results, [MarshalAs(UnmanagedType.BStr)] string WorkID);
}
