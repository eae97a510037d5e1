using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Core.BelveLia.Models;
using Core.PELRATOR.APP;
using EvbeLia.JsonSupport;

namespace Core.PELRATOR
{
    /// <summary>
    /// Posts the reports for the app (accounts at broker sign-in, positions, orders) as JSON to the
    /// app push server. Each Send returns the server's answer, or the error when the post fails.
    /// </summary>
    public class AppMsgSender
    {
        public delegate void MsgNoticeHandler(string notice);

        /// <summary>
        /// Raised with the reason when a report could not be posted.
        /// </summary>
        public event MsgNoticeHandler MsgNoticeEvent;

        public string SendUserInfoMsg(List<AppUserInfo> users)
        {
            return Post("UserInfo", users);
        }

        public string SendInventMsg(AppInventories inventories)
        {
            return Post("Inventory", inventories);
        }

        public string SendOrdMsg(AppOrdData order)
        {
            return Post("Order", order);
        }

        private string Post<T>(string item, T data)
        {
            try
            {
                using (var client = new WebClient { Encoding = Encoding.UTF8 })
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    return client.UploadString(AppPushServer.Url + item, JsonHelper.Serialize(data));
                }
            }
            catch (Exception ex)
            {
                MsgNoticeEvent?.Invoke($"App推播({item})失敗:{ex.Message}");
                return ex.Message;
            }
        }
    }

    /// <summary>
    /// The positions a broker connection reported, for the app.
    /// </summary>
    public class AppInventories
    {
        public string brokerID { get; set; }
        public string status { get; set; }
        public string userID { get; set; }
        public List<AppInventoryData> inventories { get; set; }
    }

    /// <summary>
    /// One position: bs "B" or "S", kind the market type.
    /// </summary>
    public class AppInventoryData
    {
        public string accNo { get; set; }
        public string bs { get; set; }
        public string id { get; set; }
        public string kind { get; set; }
        public int qty { get; set; }
        public string symbol { get; set; }
    }

    /// <summary>
    /// An order report for the app: dates are yyyyMMdd and times HHmmss (HHmm for a broker order's
    /// times) as numbers; ordstatus is an AppOrderStateEnum name.
    /// </summary>
    public class AppOrdData
    {
        public string orderKey { get; set; }
        public int orderID { get; set; }
        public string Market { get; set; }
        public string ordstatus { get; set; }
        public int sendTime { get; set; }
        public string LastMsg { get; set; }
        public bool DisableOrder { get; set; }
        public string symbol { get; set; }
        public string bs { get; set; }
        public int orderQty { get; set; }
        public string orderPType { get; set; }
        public string eType { get; set; }
        public string limitPrice { get; set; }
        public string stopPrice { get; set; }
        public int orderDate { get; set; }
        public int orderTime { get; set; }
        public string orderNo { get; set; }
        public int canceledQty { get; set; }
        public string sigleFilledPrice { get; set; }
        public int sigleFilledQty { get; set; }
        public string filledPrice { get; set; }
        public int filledQty { get; set; }
        public int filledDate { get; set; }
        public int filledTime { get; set; }
        public string UserID { get; set; }
        public string accNo { get; set; }
        public string brokerID { get; set; }
    }
}
