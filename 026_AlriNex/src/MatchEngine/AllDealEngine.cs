/*
 * Simulates a market where every new order fills completely at its own price. There is one engine
 * per symbol, handed out by GetInstance. NewOrder returns at once, and the ack, order and deal
 * replies then fire in that order on a new background thread. Cancel and modify keep no order
 * book, so each is answered with a "not found" reject, also from a background thread.
 */
using System.Collections.Generic;
using System.Threading;
using AlriNex.Enum;
using AlriNex.Model;

namespace AlriNex.MatchEngine
{
	internal class AllDealEngine : AMatchEngine
	{
		private static object _LOCK = new object();
		private static IDictionary<string, AllDealEngine> _ENGINES = new Dictionary<string, AllDealEngine>();
		
		/// <summary>
		/// Lookup and insert happen under one static lock, so concurrent calls for the same symbol
		/// get the same instance.
		/// </summary>
		public static AllDealEngine GetInstance(string symbol)
		{
			AllDealEngine meg;
			lock (_LOCK) {
				if (!_ENGINES.TryGetValue(symbol, out meg)) {
					meg = new AllDealEngine(symbol);
					_ENGINES.Add(symbol, meg);
				}
			}
			return meg;
		}
		private AllDealEngine(string symbol) : base(symbol, EMatchMode.AllDeal)
		{		
		}

		public override void NewOrder(string origKey, string account, string symbol, EOrderType ordType, EDirection direction, ETimeInForce tif, uint qty, decimal price, decimal triggerPrice = 0)
		{
			var order = new NewOrder(account, symbol, ordType, direction, tif, qty, price, triggerPrice);

			// Runs all four steps on one thread, so the listeners see ack, then order, then deal
			// for this order. Because the thread is a background thread, it does not keep the
			// process alive.
			Thread thread = new Thread(() => {
				OnAckReply(order, origKey);
				OnOrderReply(order);
				// Fills the full quantity at once. For a qty of 5, PendingQty goes from 5 to 0 and
				// one deal reply reports 5 at order.Price.
				order.Deal(order.Qty);
				OnDealReply(order, order.Price, order.Qty);
			});
			thread.IsBackground = true;
			thread.Start();		
		}

		public override void CancelOrder(string origKey, string orderKey)
		{
			Thread thread = new Thread(() => {
				OnRejectReply(orderKey, "找不到指定委託: " + orderKey);
			});
			thread.IsBackground = true;
			thread.Start();
		}

		public override void ModifyOrder(string sendKey, string orderKey, uint newQty, decimal newPrice, decimal newTriggerPrice = 0)
		{
			Thread thread = new Thread(() => {
				OnRejectReply(orderKey, "找不到指定委託: " + orderKey);
			});
			thread.IsBackground = true;
			thread.Start();
		}
	}
}
