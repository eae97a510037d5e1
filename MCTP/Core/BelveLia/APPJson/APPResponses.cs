using Core.BelveLia.Enums;

namespace Core.BelveLia.APPJson
{
    /// <summary>
    /// The answer to a request of the app: rspCode is an EAppSolaceRspCode value as text.
    /// </summary>
    public class FenviviaPlusBaseResponse
    {
        public string rspCode { get; set; }
        public string rspMsg { get; set; }
        public object data { get; set; }
    }

    /// <summary>
    /// The answer to a query whose result is a list.
    /// </summary>
    public class FenviviaPlusBaseResponse_Array
    {
        public string rspCode { get; set; }
        public string rspMsg { get; set; }
        public object[] data { get; set; }
    }

    /// <summary>
    /// Published on {userGuid}/{device}/signon: state 0 signed on, -1 signed off (another device
    /// signed on); time is yyyyMMddhhmmss.
    /// </summary>
    public class APPSignOn_Publish
    {
        public int state { get; set; }
        public string msg { get; set; }
        public string time { get; set; }
    }

    /// <summary>
    /// A push notice waiting to be sent to the app.
    /// </summary>
    public struct APPNotifyDataStruct
    {
        public EAPPNotificationType type { get; set; }
        public string msg { get; set; }
    }
}
