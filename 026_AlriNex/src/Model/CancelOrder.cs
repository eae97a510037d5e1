/*
 * Carries only the ID of the order a cancel targets.
 */
namespace AlriNex.Model
{
    public class CancelOrder : AOrder
    {
	    public string OrigOrderID { get; }
	    
	    public CancelOrder(string origOrderID)
	    {
		    this.OrigOrderID = origOrderID;
	    }
    }
}
