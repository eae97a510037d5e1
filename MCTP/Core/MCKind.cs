namespace Core
{
    /// <summary>
    /// 交易通道
    /// </summary>
    public enum MCKind
    {
        /// <summary>
        /// 無
        /// </summary>
        None,

        /// <summary>
        /// 專業戶
        /// </summary>
        Profession,

        /// <summary>
        /// 元大
        /// </summary>
        Obbera,


        /// <summary>
        /// 群益
        /// </summary>
        Capital,


        /// <summary>
        /// 康和 
        /// </summary>
        Concord,

        /// <summary>
        /// 華南
        /// </summary>
        Tallalio,

        /// <summary>
        /// 犇創 [富邦(上層)]
        /// </summary>
        President,

        /// <summary>
        /// 凱基
        /// </summary>
        KGI,


        /// <summary>
        /// 元富
        /// </summary>
        MasterLink,

        /// <summary>
        /// 台新
        /// </summary>
        Taishin,

        /// <summary>
        /// XQ
        /// </summary>
        XQ,

        /// <summary>
        /// XQ 夜盤(無多盤), 聯絡資料遮罩版
        /// </summary>
        XQPoolNightNoMultRadio,

        /// <summary>
        /// 下單機 (order tool, no chart)
        /// </summary>
        ORDER_KW,

        STOCK_MC_PLUS,

        FUTURE_MC_PLUS,

        FUTURE_ALPHA,

        FUTURE_CLASSIC,

        STOCK_NEO,

        FUTURE_NEO,

        FUTURE_OPTION_CLASSIC,

        FUTURE_OPTION_NEO,

        /// <summary>
        /// The order engine run on its own
        /// </summary>
        PELRATOR,


    }
}
