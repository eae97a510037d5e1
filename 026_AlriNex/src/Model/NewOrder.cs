/*
 * Represents a submitted order and tracks its unfilled quantity. At construction, PendingQty
 * equals Qty and the order is stamped with OrderTime. Deal(uint) subtracts a partial fill, while
 * Deal() and Cancel() set PendingQty to zero. Each of these three also records its time.
 */
using AlriNex.Enum;

namespace AlriNex.Model
{
	/// <summary>
	/// 委託單。
	/// </summary>
	public class NewOrder : AOrder
	{
		public NewOrder(string account, string symbol, EOrderType ordType, EDirection direction, ETimeInForce tif, uint qty,
			decimal price, decimal triggerPrice)
		{
			this.Account = account;
			this.SymbolName = symbol;
			this.OrdType = ordType;
			this.Direction = direction;
			this.OrdTIF = tif;
			this.Qty = qty;
			this.PendingQty = qty;
			this.Price = price;
			this.TriggerPrice = triggerPrice;
			// OrderTime is set before the key is built, so Key.OrderTime and OrderTime match
			// exactly.
			this.OrderTime = System.DateTime.Now;
			this.Key = new OrderKey(this.ID, OrderTime, price, triggerPrice, OrdType);
		}

		/// <summary>
		/// 成交 
		/// </summary>
		/// <param name="dealQty"></param>
		public void Deal(uint dealQty)
		{
			// Example: Qty 3 with Deal(1) twice leaves PendingQty at 1.
			this.PendingQty -= dealQty;
			this.LastDealTime = System.DateTime.Now;
		}

		/// <summary>
		/// 成交完畢
		/// </summary>
		public void Deal()
		{
			this.PendingQty = 0;
			this.LastDealTime = System.DateTime.Now;
		}
		
		/// <summary>
		/// 刪單
		/// </summary>
		public void Cancel()
		{
			this.PendingQty = 0;
			this.CancelTime = System.DateTime.Now;
		}

		#region [ Object Override ]
		/// <returns>String.</returns>
		public override string ToString()
		{
			return string.Format("[{0}: {1}, {2}, {3}, {4}, {5}, {6}, {7}]",
				this.ID, this.SymbolName, this.OrdType, this.Direction, this.OrdTIF, this.Qty, this.Price, this.TriggerPrice);
		}
		#endregion [ Object Override ]
	}
}
