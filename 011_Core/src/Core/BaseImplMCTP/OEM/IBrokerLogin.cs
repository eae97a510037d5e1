/*
 * Contract for broker login. It builds OEMLoginInfo from an account and password, derives a
 * strategy string from that info, and saves future and stock broker connection parameters, login
 * info and the strategy.
 */
namespace Core.BaseImplMCTP.OEM
{
    public interface IBrokerLogin
    {
        OEMLoginInfo GetOEMLoginInformation(string acct, string pwd, object param = null);

        string GetOEMStrategy(OEMLoginInfo info);

        void SaveFutureBrokerConnectParam(string bkAcct, string bkPwd, string host, string param1 = "", string param2 = "");

        void SaveStockBrokerConnectParam(string bkAcct, string bkPwd, string host, string param1 = "", string param2 = "");

        void SaveLoginInfoForDF(OEMLoginInfo info);

        void SaveStrategyForMC(string strategy);
    }
}
