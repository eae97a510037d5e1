/*
 * Simulates a market where each order fills one unit at a time at its own price. Engines are
 * per-symbol instances from GetInstance. NewOrder sends the ack and the order replies on the
 * caller's thread before returning. It then starts one background thread per unit, and each thread
 * deals 1 and raises a deal reply. Cancel and modify are always answered with a "not found" reject
 * from a background thread.
 */
using System.Collections.Generic;
using System.Threading;
using AlriNex.Enum;
using AlriNex.Model;

namespace AlriNex.MatchEngine
{
	internal class AllPartDealEngine : AMatchEngine
	{
		private static object _LOCK = new object();
		private static IDictionary<string, AllPartDealEngine> _ENGINES = new Dictionary<string, AllPartDealEngine>();
		
		public static AllPartDealEngine GetInstance(string symbol)
		{
			// A first lookup is made without the lock. The lookup is repeated under the lock
			// before any Add, so two racing callers cannot both insert the same symbol.
			if (!(_ENGINES.TryGetValue(symbol, out var meg))) {
				lock (_LOCK) {
					if (!_ENGINES.TryGetValue(symbol, out meg)) {
						meg = new AllPartDealEngine(symbol);
						_ENGINES.Add(symbol, meg);
					}
				}
			}	
			return meg;
		}
		
		private AllPartDealEngine(string symbol) : base(symbol, EMatchMode.AllDeal)
		{		
		}

		public override void NewOrder(string origKey, string account, string symbol, EOrderType ordType,
			EDirection direction, ETimeInForce tif, uint qty, decimal price, decimal triggerPrice = 0)
		{
			var order = new NewOrder(account, symbol, ordType, direction, tif, qty, price, triggerPrice);
			OnAckReply(order, origKey);
			OnOrderReply(order);

			// Starts one thread per unit of quantity. For example, qty 3 starts three threads,
			// each reporting dealQty 1, in whatever order they happen to run. A qty of 0 starts
			// none and sends no deal.
			for (uint i =order.Qty, j = 0; j < i; j++) {
				Thread thread = new Thread(() => {
					order.Deal(1);
					OnDealReply(order, order.Price, 1);
				});
				thread.IsBackground = true;
				thread.Start();	
			}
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
