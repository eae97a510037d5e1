namespace Core.BelveLia.Enums
{
    /// <summary>
    /// The kind of a push notice sent to the phone app; the app groups its notices by it.
    /// </summary>
    public enum EAPPNotificationType
    {
        [System.ComponentModel.Description("連線")]
        Connection = 0,
        [System.ComponentModel.Description("資訊")]
        Info = 1,
        [System.ComponentModel.Description("委託回報")]
        Order = 2,
        [System.ComponentModel.Description("成交回報")]
        ECPOrderRecord = 3,
        [System.ComponentModel.Description("策略上下架")]
        SignalStateChanged = 4
    }
}
