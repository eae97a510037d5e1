using System;
using System.Collections.Generic;
using Core.BaseBroker;

namespace Core.Setting.OrderGroupList
{
    /// <summary>
    /// One symbol's order rules in an order group. Written as comma-separated Name=Value pairs;
    /// the reader also takes '|' as a separator, as the default text uses for CleanTime.
    /// </summary>
    public class OrderSetting
    {
        public string MasterSymbol { get; set; } = "";
        public SymbolMod SymbolMod { get; set; } = new SymbolMod("");
        public MarketType Market { get; set; }
        public MarketOrderType MarketOrder { get; set; }
        public LimitOrderType LimitOrder { get; set; }
        public StopOrderType StopOrder { get; set; }
        public StopLimitOrderType StopLimitOrder { get; set; }
        public int AllowancePoint { get; set; }
        public bool PreDeal { get; set; }
        public int AutoSpliteOrder { get; set; }
        public bool DayTrade { get; set; }
        /// <summary>
        /// Wash period bounds as HHmmss numbers; -1 means no bound.
        /// </summary>
        public int WashStartTime { get; set; } = -1;
        public int WashEndTime { get; set; } = -1;
        public int MultiplePrice { get; set; } = 1;
        public StockInOutMode StockMode { get; set; }
        /// <summary>
        /// Times of day ("HH:mm:ss;HH:mm:ss") at which open orders of this setting are cancelled.
        /// </summary>
        public string CleanTime { get; set; } = "";

        public OrderSetting(string txt)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string pair in txt.Split(',', '|'))
            {
                int i = pair.IndexOf('=');
                if (i > 0)
                    values[pair.Substring(0, i)] = pair.Substring(i + 1);
            }
            // A text without a master symbol is not a setting; the group reader skips it.
            MasterSymbol = values["MasterSymbol"];
            string value;
            if (values.TryGetValue("SymbolMod", out value)) SymbolMod = new SymbolMod(value);
            if (values.TryGetValue("Market", out value)) Market = (MarketType)int.Parse(value);
            if (values.TryGetValue("MarketOrder", out value)) MarketOrder = (MarketOrderType)int.Parse(value);
            if (values.TryGetValue("LimitOrder", out value)) LimitOrder = (LimitOrderType)int.Parse(value);
            if (values.TryGetValue("StopOrder", out value)) StopOrder = (StopOrderType)int.Parse(value);
            if (values.TryGetValue("StopLimitOrder", out value)) StopLimitOrder = (StopLimitOrderType)int.Parse(value);
            if (values.TryGetValue("AllowancePoint", out value)) AllowancePoint = int.Parse(value);
            if (values.TryGetValue("PreDeal", out value)) PreDeal = bool.Parse(value);
            if (values.TryGetValue("AutoSpliteOrder", out value)) AutoSpliteOrder = int.Parse(value);
            if (values.TryGetValue("DayTrade", out value)) DayTrade = bool.Parse(value);
            if (values.TryGetValue("WashStartTime", out value)) WashStartTime = int.Parse(value);
            if (values.TryGetValue("WashEndTime", out value)) WashEndTime = int.Parse(value);
            if (values.TryGetValue("MultiplePrice", out value)) MultiplePrice = int.Parse(value);
            if (values.TryGetValue("StockMode", out value)) StockMode = (StockInOutMode)int.Parse(value);
            if (values.TryGetValue("CleanTime", out value)) CleanTime = value;
        }

        /// <summary>
        /// Tells whether an order of this price type goes through the wash machine, and whether
        /// it is washed into a limit order with the allowance points.
        /// </summary>
        public void GetOrderType(OrderPType ptype, out bool doWash, out bool doAllowance)
        {
            doWash = false;
            doAllowance = false;
            if (ptype == OrderPType.Limit)
            {
                doWash = LimitOrder == LimitOrderType.Market || LimitOrder == LimitOrderType.Concession;
                doAllowance = LimitOrder == LimitOrderType.Concession;
            }
            else if (ptype == OrderPType.Stop)
            {
                doWash = StopOrder == StopOrderType.Market || StopOrder == StopOrderType.Concession;
                doAllowance = StopOrder == StopOrderType.Concession;
            }
        }

        public override string ToString()
        {
            return String.Format("MasterSymbol={0},SymbolMod={1},Market={2},MarketOrder={3},LimitOrder={4},StopOrder={5},StopLimitOrder={6},AllowancePoint={7},PreDeal={8},AutoSpliteOrder={9},DayTrade={10},WashStartTime={11},WashEndTime={12},MultiplePrice={13},StockMode={14},CleanTime={15}",
                MasterSymbol, SymbolMod, (int)Market, (int)MarketOrder, (int)LimitOrder, (int)StopOrder, (int)StopLimitOrder,
                AllowancePoint, PreDeal, AutoSpliteOrder, DayTrade, WashStartTime, WashEndTime, MultiplePrice, (int)StockMode, CleanTime);
        }
    }
}
