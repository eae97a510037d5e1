/*
 * Turns an order engine order into the row the strategy window lists as an incomplete order. Every
 * value is copied once in the constructor and exposed read-only. A change to the order therefore
 * comes in as a new item that replaces the old one by OrderID, through ModIncompleteOrderViewItem.
 */
using Core.MCOrderInterface;
using Logger.Extensions;

namespace Core.Strategy
{
    /// <summary>
    /// A strategy order not yet fully dealt, as the strategy window lists it.
    /// </summary>
    public class IncompleteOrderViewItem
    {
        public IncompleteOrderViewItem(MasterOrder_DataObject data)
        {
            OrderID = data.OrderID;
            MasterSymbolName = data.MC_SymbolName;
            StrategySymbol = data.LinkedStrategySymbol;
            Account = data.Account;
            BS = data.BS;
            Price = data.OrigOrderPrice;
            Qty = data.OrigQty;
            // The quantity and fill are taken from the order's original figures.
            DealedQty = data.OrigFilledQty;
            // The state is shown as its enum description rather than its name.
            State = data.State.GetEnumDescription();
            // Only the time of day is kept, so orders from different days show no date.
            OrderTime = data.OrderGenerateTime.ToString("HH:mm:ss");
        }

        public int OrderID { get; }
        public string MasterSymbolName { get; }
        public string StrategySymbol { get; }
        public string Account { get; }
        public int BS { get; }
        public double Price { get; }
        public double Qty { get; }
        public double DealedQty { get; }
        public string State { get; }
        public string OrderTime { get; }
    }
}
