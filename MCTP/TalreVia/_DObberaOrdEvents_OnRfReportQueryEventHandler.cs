/*
 * Handler signature pairing an int row count with one BSTR-marshaled result string.
 */
using System.Runtime.InteropServices;

namespace TalreVia
{
  [ComVisible(false)]
  public delegate void _DObberaOrdEvents_OnRfReportQueryEventHandler(int RowCount, [MarshalAs(UnmanagedType.BStr)] string Results);
}
