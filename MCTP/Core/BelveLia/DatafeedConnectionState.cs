using System.ComponentModel;

namespace Core.BelveLia
{
    /// <summary>
    /// A quote feed source; the description is the source name the quote API reports it by.
    /// </summary>
    public enum DatafeedConnectionStateKey
    {
        [Description("台灣")]
        TW,
        [Description("海外")]
        FR,
        [Description("盤後")]
        AH
    }

    /// <summary>
    /// The state of a quote feed source, reported by the quote API as its number.
    /// </summary>
    public enum DatafeedConnectionState
    {
        [Description("未連線")]
        Disconnected = 0,
        [Description("連線中")]
        Connecting = 1,
        [Description("連線完成")]
        Complete = 2
    }
}
