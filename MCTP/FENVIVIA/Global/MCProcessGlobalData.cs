using System.Collections.Concurrent;

namespace FENVIVIA.Global
{
    /// <summary>
    /// Data shared by every plug-in object in the MC process.
    /// </summary>
    public static class MCProcessGlobalData
    {
        /// <summary>
        /// The account and order group that the property window set for each "symbol_signal strategy".
        /// </summary>
        public static StrategySymbolAccount MCProcessGlobalStrategySymbolAccount { get; } = new StrategySymbolAccount();
    }

    public class StrategySymbolAccount
    {
        private readonly ConcurrentDictionary<string, string> _accountInfos = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, string> _orderGroups = new ConcurrentDictionary<string, string>();

        public void InsertAccountInfoData(string strategySymbol, string accountInfo)
        {
            _accountInfos[strategySymbol] = accountInfo;
        }

        public void InsertOrderGroupData(string strategySymbol, string orderGroup)
        {
            _orderGroups[strategySymbol] = orderGroup;
        }
    }
}
