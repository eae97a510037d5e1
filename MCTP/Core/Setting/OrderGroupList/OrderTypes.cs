namespace Core.Setting.OrderGroupList
{
    /// <summary>
    /// How a market order of the group is handled.
    /// </summary>
    public enum MarketOrderType
    {
        All,
        NotAllowed,
    }

    /// <summary>
    /// How a limit order of the group is handled: sent as it is, washed into a market order,
    /// washed into a limit order with an allowance, or refused.
    /// </summary>
    public enum LimitOrderType
    {
        All,
        Market,
        Concession,
        NotAllowed,
    }

    /// <summary>
    /// How a stop order of the group is handled.
    /// </summary>
    public enum StopOrderType
    {
        Market,
        Concession,
        LimitAndTrigger,
        NotAllowed,
    }

    /// <summary>
    /// How a stop-limit order of the group is handled; any other value refuses it.
    /// </summary>
    public enum StopLimitOrderType
    {
        LimitAndTrigger = 1,
        LimitAndTriggerUseMinMax = 2,
    }

    /// <summary>
    /// 證券進出場模式
    /// </summary>
    public enum StockInOutMode
    {
        Cash,
        CreditAndShort,
        Repay,
    }

    /// <summary>
    /// Mode of the group's automatic change to a market order; stored as its number in the
    /// AutoChangeOrder entry.
    /// </summary>
    public enum EAutoMarketOrderMode
    {
    }

    /// <summary>
    /// Kinds of placeholder in an order setting's symbol.
    /// </summary>
    public enum SymbolSettingType
    {
        Group,
        SwitchMonth,
        StrikePrice,
    }
}
