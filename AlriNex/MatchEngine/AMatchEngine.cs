using AlriNex.Enum;
using AlriNex.Model;
using System.Collections.Generic;
using System.Linq;


namespace AlriNex.MatchEngine
{
	/// <summary>
	/// Base engine: holds symbol, mode and last market price, and turns orders into reply events.
	/// </summary>
	internal abstract class AMatchEngine : IMatchEngine
	{
		public event RejectReply OnReject;
		public event AckReply OnAck;
		public event OrderReply OnOrder;
		public event DealReply OnDeal;
		public event CancelReply OnCancel;
		public event ModifyReply OnModify;


		public string Symbol { get; }
		public EMatchMode Mode { get; }

		public decimal? MarketPrice { get; private set; }

		/// <summary>
		/// Account and symbol of each order by its order key, for the cancels and modifies that act on it.
		/// </summary>
		private readonly System.Collections.Concurrent.ConcurrentDictionary<string, AOrder> _owners =
			new System.Collections.Concurrent.ConcurrentDictionary<string, AOrder>();


		internal AMatchEngine(string symbol, EMatchMode mode)
		{
			this.Symbol = symbol;
			this.Mode = mode;
		}


		// following methods are abstract
		public abstract void NewOrder(string sendKey, string account, string symbol, EOrderType ordType, EDirection direction, ETimeInForce tif,
											uint qty, decimal price, decimal triggerPrice = 0);
		public abstract void ModifyOrder(string sendKey, string orderKey, uint newQty, decimal newPrice, decimal newTriggerPrice = 0);
		public abstract void CancelOrder(string sendKey, string origOrderKey);


		/// <summary>
		/// Whether the makers, in book order, can fill all of a fill-or-kill order: those of other
		/// accounts count as far as they cross the taker's price and are not, like the taker,
		/// unpriced.
		/// </summary>
		protected static bool CanFillAll(NewOrder takerOrder, IEnumerable<NewOrder> makers)
		{
			bool takerLimit = takerOrder.OrdType == EOrderType.Limit || takerOrder.OrdType == EOrderType.StopLimit;
			ulong available = 0;
			foreach (NewOrder makerOrder in makers.Where(b => b.Account != takerOrder.Account))
			{
				bool makerLimit = makerOrder.OrdType == EOrderType.Limit || makerOrder.OrdType == EOrderType.StopLimit;
				if (!takerLimit && !makerLimit)
					break;
				if (takerLimit && makerLimit
					&& (takerOrder.Direction == EDirection.Buy ? takerOrder.Price < makerOrder.Price : takerOrder.Price > makerOrder.Price))
					break;
				available += makerOrder.PendingQty;
				if (available >= takerOrder.PendingQty)
					return true;
			}
			return false;
		}


		public virtual void ImportMarketPrice(decimal price)
		{
			// Only stores the price; neither engine here reads it when filling.
			this.MarketPrice = price;
		}



		protected virtual void OnAckReply(AOrder order, string sendKey)
		{
			// A cancel or modify takes the account and symbol of the order it acts on.
			var origID = (order as CancelOrder)?.OrigOrderID ?? (order as ModifyOrder)?.OrigOrderID;
			AOrder orig;
			if (origID == null) _owners[order.OrderID] = order;
			else if (_owners.TryGetValue(origID, out orig)) { order.Account = orig.Account; order.SymbolName = orig.SymbolName; }
			this.OnAck?.Invoke(sendKey, order.OrderID, order.Account, order.SymbolName);
		}

		protected virtual void OnOrderReply(AOrder order)
		{
			this.OnOrder?.Invoke(order.OrderID, order.Account, order.SymbolName, order.OrdType,
								order.Direction, order.Qty, order.Price, order.TriggerPrice);
		}

		protected virtual void OnRejectReply(string orderKey, string msg)
		{
			this.OnReject?.Invoke(orderKey, msg);
		}

		protected virtual void OnDealReply(AOrder order, decimal dealPrice, uint dealQty)
		{
			// The last argument is the full order quantity, not what remains.
			this.OnDeal?.Invoke(order.OrderID, order.Account, order.SymbolName, order.Direction, dealPrice, dealQty, order.Qty);
		}

		protected virtual void OnCancelReply(string orderKey, uint orderQty, uint cancelQty, string msg)
		{
			this.OnCancel?.Invoke(orderKey, orderQty,cancelQty, msg);
		}

		protected virtual void OnModifyReply(string modifyOrderKey, string origOrderKey, string newOrderKey, string acct, 
							string symb, uint newQty, decimal newPrice, decimal newTrigger)
		{
			AOrder orig;
			if (_owners.TryGetValue(origOrderKey, out orig)) _owners[newOrderKey] = orig;
			this.OnModify?.Invoke(modifyOrderKey, origOrderKey, newOrderKey, acct, symb,
									newQty, newPrice, newTrigger);
		}
	}
}
