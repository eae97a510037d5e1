/*
 * Names the program components. Each member carries display text in a Description attribute, and
 * Unknown is -1.
 */
using System.ComponentModel;

namespace Core.BaseImplMCTP.OEM
{
    public enum OEMComponent
    {
        [Description("未知組件")]
        Unknown = -1,
        [Description("主程式")]
        MC = 0,
        [Description("下單元件")]
        BK = 1,
        [Description("行情元件")]
        DF = 2
    }
}
