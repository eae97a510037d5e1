/*
 * Enums for component kind, version flag and update policy. Description attributes hold the
 * display labels, and Unknown and Undefined use -1 so that zero stays a real member.
 */
using System.ComponentModel;

namespace Core.BaseImplMCTP.OEM
{
    public enum OEMComponent
    {
        [Description("未知組件")]
        Unknown = -1,
        [Description("主程式")]
        MC,
        [Description("下單元件")]
        BK,
        [Description("行情元件")]
        DF
    }

    public enum OEMComponentFlag
    {
        Undefined = -1,
        Suggest = 0,
        NeedNew,
        NeedOld,
    }

    public enum OEMUpdatePolicy
    { 
        NoNeed = 0,
        Upgrade,
        Downgrade,
        Suggest,
    }
}
