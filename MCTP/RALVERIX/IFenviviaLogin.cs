/*
 * Login interface exposed to COM through IDispatch, so late-bound clients call its members by
 * DispId. The numbers 1 and 2 must therefore stay fixed.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using ATPluginInterface;
using Core.BaseImplMCTP.OEM;
using Core.BaseImplMCTP.Tools;
using Core.BaseImplMCTP.AP_Side.TraderAdditionalForm;

namespace RALVERIX
{
    [ComVisible(true)]
    [Guid("A580EC08-C9B1-46ab-82F6-73CB954CF8AD")] 
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IFenviviaLogin : IFenviviaLoginBase
    {
        /// <summary>
        /// Returns a bool and passes the user and licence strings back through out parameters.
        /// </summary>
        [DispId(1)] bool ShowLoginDialog(out string mcUser, out string mcLicence);
        [DispId(2)] int getmonth();
    }
}
