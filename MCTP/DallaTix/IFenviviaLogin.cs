/*
 * COM-visible IDispatch contract letting late-bound clients show a login dialog that returns user
 * and licence strings.
 */
using System;
using System.Runtime.InteropServices;
using Core.BaseImplMCTP.OEM;

namespace DallaTix
{
    [Guid("AF297774-BCA2-4233-B95A-36962D95D7AE")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface IFenviviaLogin : IFenviviaLoginBase
    {
        /// <summary>
        /// 顯示登入對話窗
        /// </summary>
        [DispId(1)]
        bool ShowLoginDialog(out string mcUser, out string mcLicence);

        /// <summary>
        /// Late-bound callers bind by DispId, so these numbers must stay fixed.
        /// </summary>
        [DispId(2)]
        int getmonth();
    }
}
