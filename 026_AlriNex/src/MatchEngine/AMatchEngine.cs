/*
 * Provides the common base for per-symbol matching engines. It holds the symbol, the match mode
 * and the last imported market price, and it declares the six reply events. Subclasses implement
 * NewOrder, ModifyOrder and CancelOrder. They report results only through the protected On*Reply
 * helpers, which copy fields from an AOrder into the event arguments. MarketPrice stays null until
 * ImportMarketPrice is first called.
 */
using AlriNex.Enum;
using AlriNex.Model;

namespace AlriNex.MatchEngine
{
	internal abstract class AMatchEngine : IMatchEngine
	{   
		#region [ Property ]
		/// <summary>
		/// 商品名稱
		/// </summary>
		public string Symbol { get; }
		
		/// <summary>
		/// 比對模式
		/// </summary>
		public EMatchMode Mode { get; }
		
		/// <summary>
		/// 市場價格
		/// </summary>
		public decimal? MarketPrice { get; private set; }
		#endregion [ Property ]
		
		#region [ Event ]
		/// <summary>
		/// 拒絕訊息
		/// </summary>
		public event RejectReply OnReject;

		/// <summary>
		/// 委託確認通知
		/// </summary>
		public event AckReply OnAck;
		
		/// <summary>
		/// 委託回報
		/// </summary>
		public event OrderReply OnOrder;
		
		/// <summary>
		/// 成交通知
		/// </summary>
		public event DealReply OnDeal;

		/// <summary>
		/// 刪單回報
		/// </summary>
		public event CancelReply OnCancel;
		
		/// <summary>
		/// 改單回報
		/// </summary>
		public event ModifyReply OnModify;
		
		#endregion [ Event ]

		#region [ 委託 ]
		/// <summary>
		/// 新建委託單
		/// </summary>
		public abstract void NewOrder(string sendKey, string account, string symbol, EOrderType ordType, 
			EDirection direction, ETimeInForce tif, uint qty, decimal  price, decimal  triggerPrice = 0);

		/// <summary>
		/// 改單
		/// </summary>
		/// <param name="orderKey">委託識別key</param>
		/// <param name="newQty">新申報數量</param>
		/// <param name="newPrice">新委託價格</param>
		/// <param name="newTriggerPrice">新觸發價格</param>
		public abstract void ModifyOrder(string sendKey, string orderKey, uint newQty, decimal newPrice, decimal newTriggerPrice = 0);

		/// <summary>
		/// 刪單
		/// </summary>
		/// <param name="origOrderKey">委託識別key</param>
		public abstract void CancelOrder(string sendKey, string origOrderKey);
		#endregion [ 委託 ]
		
		#region [ Constructor ]
		
		internal AMatchEngine(string symbol, EMatchMode mode)
		{
			Symbol = symbol;
			Mode = mode;
		}
		#endregion [ Constructor ]

		#region [ ImportMarketPrice ]
		/// <summary>
		/// Stores the price as given. Overriders that want MarketPrice updated must call this base
		/// method.
		/// </summary>
		public virtual void ImportMarketPrice(decimal price)
		{
			MarketPrice = price;
		}
		#endregion [ ImportMarketPrice ]

		#region [ OnReply ]
		
		/// <summary>
		/// Passes the caller's sendKey together with the engine-assigned OrderID, so a listener can
		/// pair its own request key with the exchange order number. With no subscriber, the
		/// ?.Invoke call does nothing.
		/// </summary>
		protected virtual void OnAckReply(AOrder order, string sendKey)
		{
			OnAck?.Invoke(sendKey, order.OrderID,  order.Account, order.SymbolName);
		}
		protected virtual void OnOrderReply(AOrder order)
		{
			OnOrder?.Invoke(order.OrderID, order.Account, order.SymbolName, order.OrdType, order.Direction, order.Qty, order.Price, order.TriggerPrice);
		}
		
		protected virtual void OnRejectReply(string orderKey, string msg)
		{
			OnReject?.Invoke(orderKey, msg);
		}

		/// <summary>
		/// The last argument is order.Qty, the original order quantity, not the remaining
		/// PendingQty. For example, a 1-lot fill of a 3-lot order reports dealQty 1 and orderQty 3.
		/// </summary>
		protected virtual void OnDealReply(AOrder order, decimal dealPrice, uint dealQty)
		{
			OnDeal?.Invoke(order.OrderID, order.Account, order.SymbolName, order.Direction, dealPrice, dealQty, order.Qty);
		}

		protected virtual void OnCancelReply(string orderKey, uint orderQty, uint cancelQty, string msg)
		{
			OnCancel?.Invoke(orderKey, orderQty, cancelQty, msg);
		}

		/// <summary>
		/// Only forwards the values it is given. Unlike the other helpers, it takes no AOrder, so
		/// the caller must supply every field.
		/// </summary>
		protected virtual void OnModifyReply(string modifyOrderKey, string origOrderKey, string newOrderKey, string acct, string symb, uint newQty, decimal newPrice, decimal newTrigger)
		{
			OnModify?.Invoke(modifyOrderKey, origOrderKey, newOrderKey, acct,  symb,  newQty,  newPrice,  newTrigger);
		}
		
		#endregion [ OnReply ]
	}
}
