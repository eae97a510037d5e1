using System;
using Core.BelveLia.Enums;

namespace Core.BelveLia.Models
{
    /// <summary>
    /// The cloud services' answer to a sign-in.
    /// </summary>
    public class ServicesLoginResponse
    {
        public EServicesRspCodeType rspCode { get; set; }
        public string rspMsg { get; set; }
        public ServicesLoginData data { get; set; }
    }

    /// <summary>
    /// What a sign-in grants: the user's GUID and the message router the app connector uses
    /// (host, vpn), the web API (app) and strategy permissions with their messages, and the day the
    /// strategy permission ends.
    /// </summary>
    public class ServicesLoginData
    {
        public string userGuid { get; set; }
        public string host { get; set; }
        public string vpn { get; set; }
        public bool webApi { get; set; }
        public string webApiMsg { get; set; }
        public bool strategy { get; set; }
        public string strategyMsg { get; set; }
        public DateTime? strategyLimit { get; set; }
    }

    /// <summary>
    /// The outcome of ServicesLogin: Msg tells why it failed.
    /// </summary>
    public class ServicesLoginResult
    {
        public bool Success { get; set; }
        public string Msg { get; set; }
    }
}
