/*
 * Holds a modify request as the target order ID plus new quantity, price and trigger, stored in
 * inherited fields.
 */
namespace AlriNex.Model
{
	/// <summary>
	/// 委託異動類別。
	/// </summary>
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
