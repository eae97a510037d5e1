/*
 * A COM property dialog reusing ImplMCTP's registry key, icon and caption. Its CLSID is its Guid
 * wrapped in braces, stored into CLSID_ and exposed to callers.
 */
using System;
using System.Runtime.InteropServices;

namespace MCTP.TallaLio
{
    [ComVisible(true)]
    [Guid(YFPropertyDlg.Guid)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
	public class YFPropertyDlg : Core.BaseImplMCTP.MCPropertyDlg
	{
		public const string Guid = "AA353B24-2324-40de-A139-F518650C53B7";
		public const string CLSID = "{" + Guid + "}";

        public YFPropertyDlg() : base(ImplMCTP.CommonRegKey, DallaTix.Properties.Resources.HNMCLogo, ImplMCTP.AppCaption)
        {
            CLSID_ = CLSID;
        }
        public string PropertyWindowCLSID
        {
            get { return CLSID; }
        }
	}
}
