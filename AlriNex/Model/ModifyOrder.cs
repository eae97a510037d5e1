/*
 * Carries the key of the order to change with its new quantity, price and trigger price.
 * PendingQty stays 0, and account and symbol are copied from that order at ack.
 */
namespace AlriNex.Model
{
	public class ModifyOrder : AOrder
    {
        public string OrigOrderID { get; }

        public ModifyOrder(string origOrderID, uint newQty, decimal newPrice, decimal newTriggerPrice)
        {
            this.OrigOrderID = origOrderID;
            this.Qty = newQty;
            this.Price = newPrice;
            this.TriggerPrice = newTriggerPrice;
        }
    }
}
