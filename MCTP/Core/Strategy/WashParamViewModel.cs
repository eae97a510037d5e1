using Core.BaseBroker;
using Core.PELRATOR;

namespace Core.Strategy
{
    /// <summary>
    /// An order that waits in the price trigger ("wash") until the market reaches its price.
    /// Hide marks the orders of a strategy that is off the shelves.
    /// </summary>
    public class WashParamViewModel
    {
        public int OrderID { get; set; }
        public int Qty { get; set; }
        public string Symbol { get; set; } = "";
        public double Price { get; set; }
        public OrderPType PType { get; set; }
        public BuySell BuySell { get; set; }
        public EWashDirection WashDirection { get; set; }
        public double WashRange { get; set; }
        public bool Hide { get; set; }
    }
}
