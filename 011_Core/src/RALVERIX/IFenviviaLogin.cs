/*
 * COM-visible dispatch interface that extends IFenviviaLoginBase. It adds a login dialog that
 * returns user and licence strings through out parameters, plus getmonth, with fixed DispIds.
 */
using System.Runtime.InteropServices;
using Core.BaseImplMCTP.OEM;

namespace RALVERIX
{
    [GuidAttribute("88600B3A-FC3A-4058-89F1-BE23CCDFB8A5")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface IFenviviaLogin : IFenviviaLoginBase
    {
        [DispId(1)]
        bool ShowLoginDialog(out string mcUser, out string mcLicence);

        [DispId(2)]
        int getmonth();
    }
}
