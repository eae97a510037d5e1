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


    }
}
