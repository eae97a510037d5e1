/*
 * Carries one broker reply in a uniform shape so the order pool can match it to an order. Each
 * kind (send, cancel, order, deal) has factories, success and failure variants, and single-key
 * overloads that wrap the key into a one-element array. Every property has a private setter, so a
 * reply is fixed once a factory returns it; fields a kind does not use stay at their defaults,
 * such as 0 for CancelQty on a failed cancel.
 */
namespace Core.BaseBroker
{
    /// <summary>
    /// 券商的一筆回報，由委託池依 SearchKeys 找到對應的委託後交給 Broker 處理
    /// </summary>
    public class ReplyWork
    {
        public enum ReplyType
        {
            Send,
            Cancel,
            Order,
            Deal,
        }

        public ReplyType Type { get; private set; }
        public bool RequestSuccess { get; private set; }
        /// <summary>
        /// 用來找委託的鍵，依序比對
        /// </summary>
        public string[] SearchKeys { get; private set; }
        public string RequestKey { get; private set; }
        /// <summary>
        /// 券商給的鍵 (送單回報: 委託鍵；委託回報: 委託書號)
        /// </summary>
        public string ReportKey { get; private set; }
        public string Message { get; private set; }
        public object OriginalData { get; private set; }
        public int CancelQty { get; private set; }
        public double CancelPrice { get; private set; }
        public string DealTime { get; private set; }
        public double DealPrice { get; private set; }
        public int DealQty { get; private set; }

        /// <summary>
        /// Deal is the text of the default branch.
        /// </summary>
        public string TypeString
        {
            get
            {
                switch (Type)
                {
                    case ReplyType.Send: return "送單";
                    case ReplyType.Cancel: return "刪單";
                    case ReplyType.Order: return "委託";
                    default: return "成交";
                }
            }
        }

        /// <summary>
        /// Null keys become an empty array and a null message an empty string, so SearchKeys and
        /// Message are never null after construction.
        /// </summary>
        private ReplyWork(ReplyType type, bool success, string[] keys, string message, object original)
        {
            Type = type;
            RequestSuccess = success;
            SearchKeys = keys ?? new string[0];
            Message = message ?? "";
            OriginalData = original;
        }

        /// <summary>
        /// A send reply is searched by the send key alone, which is also kept as RequestKey; the
        /// broker's key goes to ReportKey.
        /// </summary>
        public static ReplyWork BuildSendOKReply(string sendKey, string reportKey, string message, object original)
        {
            return new ReplyWork(ReplyType.Send, true, new[] { sendKey }, message, original) { RequestKey = sendKey, ReportKey = reportKey };
        }

        /// <summary>
        /// Same shape as the OK reply with RequestSuccess false, so a failed send still carries
        /// whatever report key the broker gave.
        /// </summary>
        public static ReplyWork BuildSendFailedReply(string sendKey, string reportKey, string message, object original)
        {
            return new ReplyWork(ReplyType.Send, false, new[] { sendKey }, message, original) { RequestKey = sendKey, ReportKey = reportKey };
        }

        /// <summary>
        /// qty 為這次取消的數量，0 表示取消全部剩餘量
        /// </summary>
        public static ReplyWork BuildCancelOKReply(string[] keys, int qty, double price, string message, object original)
        {
            // Cancel replies set no RequestKey or ReportKey; they are matched only through the
            // keys passed in.
            return new ReplyWork(ReplyType.Cancel, true, keys, message, original) { CancelQty = qty, CancelPrice = price };
        }

        public static ReplyWork BuildCancelOKReply(string key, int qty, double price, string message, object original)
        {
            return BuildCancelOKReply(new[] { key }, qty, price, message, original);
        }

        public static ReplyWork BuildCancelFailedReply(string[] keys, string message, object original)
        {
            // A failed cancel carries only keys and message; CancelQty and CancelPrice stay 0.
            return new ReplyWork(ReplyType.Cancel, false, keys, message, original);
        }

        public static ReplyWork BuildCancelFailedReply(string key, string message, object original)
        {
            return BuildCancelFailedReply(new[] { key }, message, original);
        }

        /// <summary>
        /// Order replies may pass several search keys, while RequestKey and ReportKey are stored
        /// apart from them.
        /// </summary>
        public static ReplyWork BuildOrderOKReply(string[] keys, string requestKey, string reportKey, string message, object original)
        {
            return new ReplyWork(ReplyType.Order, true, keys, message, original) { RequestKey = requestKey, ReportKey = reportKey };
        }

        public static ReplyWork BuildOrderOKReply(string key, string requestKey, string reportKey, string message, object original)
        {
            return BuildOrderOKReply(new[] { key }, requestKey, reportKey, message, original);
        }

        public static ReplyWork BuildOrderFailedReply(string[] keys, string requestKey, string reportKey, string message, object original)
        {
            return new ReplyWork(ReplyType.Order, false, keys, message, original) { RequestKey = requestKey, ReportKey = reportKey };
        }

        public static ReplyWork BuildOrderFailedReply(string key, string requestKey, string reportKey, string message, object original)
        {
            return BuildOrderFailedReply(new[] { key }, requestKey, reportKey, message, original);
        }

        public static ReplyWork BuildDealReply(string[] keys, int qty, double price, string time, string message, object original)
        {
            // Deal replies are always built as successful; no failed deal factory exists.
            return new ReplyWork(ReplyType.Deal, true, keys, message, original) { DealQty = qty, DealPrice = price, DealTime = time };
        }

        public static ReplyWork BuildDealReply(string key, int qty, double price, string time, string message, object original)
        {
            return BuildDealReply(new[] { key }, qty, price, time, message, original);
        }
    }
}
