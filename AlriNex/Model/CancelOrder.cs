/*
 * Names the order to cancel by its key; account and symbol are copied onto it at ack.
 */
namespace AlriNex.Model
{
	public class CancelOrder : AOrder
    {
        public string OrigOrderID { get;  }

        public CancelOrder(string origOrderID)
        {
            this.OrigOrderID = origOrderID;
        }

	}
}
