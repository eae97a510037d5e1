/*
 * Match engine that fills each new order one lot at a time, one instance per symbol from
 * GetInstance. The ack and order replies are raised on the caller's thread before NewOrder
 * returns. Then each lot gets its own background thread that deals one unit and reports it at the
 * order's price. Cancels and modifies are always rejected on a background thread.
 */
using System;
using System.Collections.Generic;
using AlriNex.Model;
using AlriNex.Enum;

namespace AlriNex.MatchEngine
{
	internal class AllPartDealEngine : AMatchEngine
	{
        private static object _LOCK = new Object();
        private static IDictionary<string, AllPartDealEngine> _ENGINES = 
                                new Dictionary<string, AllPartDealEngine>();

        public static AllPartDealEngine GetInstance(string symbol)
        {
            AllPartDealEngine engine;
            // The lock keeps one engine per symbol even when several threads ask for a new symbol
            // at once.
            lock (_LOCK)
            {
                if (!_ENGINES.TryGetValue(symbol, out engine))
                {
                    engine = new AllPartDealEngine(symbol);
                    _ENGINES.Add(symbol, engine);
                }
            }

            return engine;
        }


        private AllPartDealEngine(string symbol) : base(symbol, EMatchMode.AllDeal)
        {
        }


		public override void NewOrder(string origKey, string account, string symbol, EOrderType ordType, EDirection direction, ETimeInForce tif, uint qty, decimal price, decimal triggerPrice = 0m)
		{
			var order = new NewOrder(account, symbol, ordType, direction, tif, qty, price, triggerPrice);
			this.OnAckReply(order, origKey);
			this.OnOrderReply(order);

			// Simulate 每次成交 1 口 
			for (uint i = order.Qty; i > 0; --i)
			{
				// Every lambda captures the same order, so qty 3 starts three threads that each
				// call Deal(1) on it. Their deal replies may arrive in any order, and qty 0 starts
				// no thread.
				new System.Threading.Thread(()=>{
					order.Deal(1);
					this.OnDealReply(order, order.Price, 1);
				}){ IsBackground = true }.Start();
			}
		}

		public override void CancelOrder(string origKey, string orderKey)
		{
			new System.Threading.Thread(()=>{
				// Orders are not kept, so each cancel and each modify is rejected with the target
				// order key.
				this.OnRejectReply(orderKey, "找不到指定委託: " + orderKey);
			}){ IsBackground = true }.Start();
		}

		public override void ModifyOrder(string sendKey, string orderKey, uint newQty, decimal newPrice, decimal newTriggerPrice = 0)
		{
			new System.Threading.Thread(()=>{
				this.OnRejectReply(orderKey, "找不到指定委託: " + orderKey);
			}){ IsBackground = true }.Start();
		}
	}
}
