/*
 * Declares a broker-login contract: turn an account and password into OEMLoginInfo, derive a
 * strategy string from it, and store futures and stock broker connection parameters, credentials
 * and a strategy.
 */
namespace Core.BaseImplMCTP.OEM
{
    public interface IBrokerLogin
    {
        OEMLoginInfo GetOEMLoginInformation(string acct, string pwd, object param = null);
        string GetOEMStrategy(OEMLoginInfo info);

        void SaveFutureBrokerConnectParam(string bkAcct, string bkPwd, string host, string param1 = "", string param2 = "");
        void SaveStockBrokerConnectParam(string bkAcct, string bkPwd, string host, string param1 = "", string param2 = "");
        void SaveLoginInfoForDF(string dfAcct, string dfPwd);
        void SaveStrategyForMC(string strategy);
    }
}
