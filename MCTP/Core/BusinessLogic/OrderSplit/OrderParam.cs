using Core.BaseBroker;

namespace Core.BusinessLogic.OrderSplit
{
    /// <summary>
    /// What a broker order is made of. Quantity is signed: a negative quantity sells.
    /// </summary>
    public class OrderParam
    {
        public AccRec AccRec { get; set; }
        public Symbol Symbol { get; set; }
        public double Price { get; set; }
        public int Quantity { get; set; }
        public OrderPType Ptype { get; set; }
        public OrderEType Etype { get; set; }
        public TimeInForce Tif { get; set; }
        public string Log { get; set; } = "";
    }

    /// <summary>
    /// An order parameter that also carries the master order's keys and multiples, given to every
    /// broker order split from it.
    /// </summary>
    public class AdvancedOrderParam : OrderParam
    {
        public BaseBroker.BaseBroker Broker { get; set; }
        public string OrderGroupName { get; set; }
        public int TradeID { get; set; }
        public int OrderID { get; set; }
        public double O_TriggerPrice { get; set; }
        public int MultipleQty { get; set; } = 1;
        public double MultiplePrice { get; set; } = 1;
        public double OrigPrice { get; set; }
        public bool PreDeal { get; set; }
        /// <summary>
        /// Quantity of the order this one replaces or stands for.
        /// </summary>
        public int OrigQty { get; set; }
    }
}
