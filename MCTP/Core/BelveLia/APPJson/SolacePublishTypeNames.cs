/*
 * Holds the item names the app subscribes with, one constant per item. Each value becomes the last
 * level of that item's topic, so changing a value moves the item to a different topic, and the
 * value must stay equal to the name the app asks for.
 */
namespace Core.BelveLia.APPJson
{
    /// <summary>
    /// The items the app can subscribe to; each is published on {userGuid}/{device}/Data/{name}.
    /// </summary>
    public static class SolacePublishTypeNames
    {
        public const string Log = "Log";
        public const string StrategyActionLog = "StrategyActionLog";
        public const string ConnectState = "ConnectState";
        public const string RealPosition = "RealPosition";
        public const string Wash = "Wash";
        public const string Order = "Order";
        public const string WarnOrder = "WarnOrder";
        public const string StrategyList = "StrategyList";
        public const string StrategyMain = "StrategyMain";
        public const string StrategyPosition = "StrategyPosition";
        public const string StrategyKPI = "StrategyKPI";
    }
}
