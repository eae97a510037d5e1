/*
 * Service response codes, each with a Description attribute saying how the receiver should react.
 */
namespace Core.BelveLia.Enums
{
    public enum EServicesRspCodeType
    {
        [System.ComponentModel.Description("代表成功，且應該消除所有警告")]
        Success = 0,
        [System.ComponentModel.Description("代表失敗，但是不為強制剔除的狀況，通常為伺服器端的問題，標記警告，但暫時不做處理，直到多次不成功才會強制剔除")]
        Warn = 1,
        [System.ComponentModel.Description("代表失敗，而且應該強制剔除，並不幫忙重新連線")]
        Kick = 2,
        [System.ComponentModel.Description("代表伺服器要求重新連線，收到時下單機應進行重連")]
        Reconnect = 3
    }
}
