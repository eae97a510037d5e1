/*
 * Levels fall in bands: 0–1 general, 16–19 connection and 32–34 application. Equal values are
 * aliases, so ConnectMessage equals ConnectReady and Error equals ApError.
 */
namespace Core.BaseImplMCTP.Tools
{
    public enum MessageLevel
    {
        Information = 0,
        Warning = 1,
        Error = 34,
        ConnectMessage = 16,
        /// <summary>連線成功</summary>
        ConnectReady = 16,
        /// <summary>連線中斷</summary>
        ConnectBroken = 17,
        /// <summary>連線失敗</summary>
        ConnectFail = 18,
        /// <summary>
        /// 連線重試中
        /// </summary>
        ConnectRetrying = 19,
        ApMessage = 32,
        ApInformation = 32,
        ApWarning = 33,
        ApError = 34
    }
}
