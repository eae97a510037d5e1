namespace Core.BaseImplMCTP.OEM
{
    /// <summary>
    /// Undefined is -1 so that 0 can mean Suggest.
    /// </summary>
    public enum OEMComponentFlag
    {
        Undefined = -1,
        /// <summary>
        /// 建議辨識 [使用原本的File Version為耡識依據] [File Version: 如 2.1.0.1]
        /// </summary>
        Suggest = 0,
        /// <summary>
        /// 需要新版
        /// </summary>
        NeedNew = 1,
        /// <summary>
        /// 需要舊版
        /// </summary>
        NeedOld = 2
    }
}
