/*
 * Builds a read-only snapshot of one master order for the order window's list. The constructor
 * copies each shown field from the data object once, and the get-only properties never change
 * afterwards, so a later update to the order needs a new item.
 */
using Core.MCOrderInterface;
using System;

namespace Core.UI
{
    /// <summary>
    /// One master order as the order window lists it.
    /// </summary>
    public class OrderShowViewItem
    {
        /// <summary>
        /// A null data object throws on the first read. Price, trigger price and the three
        /// quantities are taken from the data's Orig fields.
        /// </summary>
        public OrderShowViewItem(MasterOrder_DataObject data)
        {
            OrderID = data.OrderID;
            TradeID = data.TradeID;
            OrderTime = data.OrderGenerateTime;
            LastUpdateTime = data.LastUpdateTime;
            Symbol = data.MC_SymbolName;
            Account = data.Account;
            Strategy = data.LinkedStrategyName;
            BS = data.BS;
            PriceType = data.OriginalPriceType;
            Price = data.OrigOrderPrice;
            TriggerPrice = data.OrigOrderTriggerPrice;
            Qty = data.OrigQty;
            FilledQty = data.OrigFilledQty;
            CanceledQty = data.OrigCanceledQty;
            State = data.State;
            IsAutoOrder = data.IsAutoOrder;
            DoWash = data.DoWash;
        }

        public int OrderID { get; }
        public int TradeID { get; }
        public DateTime OrderTime { get; }
        public DateTime LastUpdateTime { get; }
        public string Symbol { get; }
        public string Account { get; }
        public string Strategy { get; }
        public int BS { get; }
        public int PriceType { get; }
        public double Price { get; }
        public double TriggerPrice { get; }
        public double Qty { get; }
        public double FilledQty { get; }
        public double CanceledQty { get; }
        public MasterOrderState State { get; }
        public bool IsAutoOrder { get; }
        public bool DoWash { get; }
    }
}
