/*
 * Enumerations for components, component version flags and update policies; the Description
 * attributes hold display text readable through System.ComponentModel.
 */
using System.ComponentModel;

namespace Core.BaseImplMCTP.OEM
{
    public enum OEMComponent
    {
        /// <summary>
        /// -1 keeps Unknown apart from the real component codes.
        /// </summary>
        [Description("未知組件")]
        Unknown = -1,
        [Description("主程式")]
        MC = 0,
        [Description("下單元件")]
        BK = 1,
        [Description("行情元件")]
        DF = 2
    }

    public enum OEMComponentFlag
    {
        Undefined = -1,
        Suggest = 0,
        NeedNew = 1,
        NeedOld = 2
    }

    public enum OEMUpdatePolicy
    {
        NoNeed = 0,
        Upgrade = 1,
        Downgrade = 2,
        Suggest = 3
    }
}
