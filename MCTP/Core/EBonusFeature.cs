namespace Core
{
    /// <summary>
    /// Values are implicit 0 to 5, not flags; reordering changes them.
    /// </summary>
    public enum EBonusFeature
    {
        /// <summary>
        /// 策略下單
        /// </summary>
        Strategy,

        /// <summary>
        /// 通知
        /// </summary>
        Notify,

        /// <summary>
        /// 續軋
        /// </summary>
        ContinueApply,

        /// <summary>
        /// 單節
        /// </summary>
        OrderClean,

        /// <summary>
        /// 進階成交資料
        /// </summary>
        AdvancedSTDEALData,

        /// <summary>
        /// 個別商品清除
        /// </summary>
        IndividualSymbolClear,
    }
}
