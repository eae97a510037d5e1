namespace Core.BelveLia.APPJson
{
    /// <summary>
    /// rspCode of the answers to the app's requests; 0 is success, the description is the rspMsg
    /// sent when no other message is given.
    /// </summary>
    public enum EAppSolaceRspCode
    {
        [System.ComponentModel.Description("成功")]
        Success = 0,
        [System.ComponentModel.Description("不支援的請求")]
        Invalid = -1,
        [System.ComponentModel.Description("裝置尚未登入")]
        NoLogin = -2,
        [System.ComponentModel.Description("訂閱項目不存在")]
        SubscribeItemNotExist = -3,
        [System.ComponentModel.Description("未知的錯誤")]
        Unknow = -9998,
        [System.ComponentModel.Description("處理請求時發生錯誤")]
        Exception = -9999
    }
}
