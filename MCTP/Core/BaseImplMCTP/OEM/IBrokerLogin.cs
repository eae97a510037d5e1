/*
 * Login contract that the order component implements. It builds OEM login info from an account and
 * password, derives a strategy string from that info, and saves broker, market-data and strategy
 * settings.
 */
using Core.BaseImplMCTP.Tools;

namespace Core.BaseImplMCTP.OEM
{
    /// <summary>
    /// 此介面，一定需要由委託元件負責實作【Copy過去就可以了】
    /// </summary>
    public interface IBrokerLogin
    {
        OEMLoginInfo GetOEMLoginInformation(string acct, string pwd, object param = null);
        string GetOEMStrategy(OEMLoginInfo info);
        /// <summary>
        /// param1 and param2 default to empty strings, so callers can leave them out.
        /// </summary>
        void SaveFutureBrokerConnectParam(string bkAcct, string bkPwd, string host, string param1 = "", string param2 = "");
        void SaveStockBrokerConnectParam(string bkAcct, string bkPwd, string host, string param1 = "", string param2 = "");
        void SaveLoginInfoForDF(OEMLoginInfo info);
        void SaveStrategyForMC(string strategy);
    }
}
