using Core.BaseBroker;
using Core.Setting.OrderGroupList;

namespace Core.PELRATOR
{
    /// <summary>
    /// One leg of a master order: a plain symbol is one leg of quantity 1, a symbol group one leg
    /// per symbol of the group.
    /// </summary>
    public class OrderSymbolInfo
    {
        public string SymbolName { get; set; }
        public BuySell BS { get; set; }
        public int MultiplePrice { get; set; } = 1;
        /// <summary>
        /// Quantity of the leg for one unit of the master order.
        /// </summary>
        public int Qty { get; set; }
        public MarketType Market { get; set; }
        public SymbolMod SymbolMod { get; set; }
    }
}
