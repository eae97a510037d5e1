using System;
using System.Net;

namespace Core.Setting.LogUpload
{
    /// <summary>
    /// Asks the broker's web service for the e-mail of the salesperson who serves a login ID.
    /// </summary>
    public static class CapitalSalesGetter
    {
        private const string SalesMailUrl = "https://sales.capital.example/salesmail?id=";

        /// <summary>
        /// On success result is the e-mail; otherwise it is the message to show.
        /// </summary>
        public static bool GetSalesMail(string id, out string result)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    result = client.DownloadString(SalesMailUrl + Uri.EscapeDataString(id ?? "")).Trim();
                }
                if (result.Contains("@"))
                    return true;
                result = "查無營業員e-mail";
                return false;
            }
            catch (Exception ex)
            {
                result = "取得營業員e-mail失敗: " + ex.Message;
                return false;
            }
        }
    }
}
