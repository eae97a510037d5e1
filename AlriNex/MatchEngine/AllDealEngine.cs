/*
 * Match engine that fills every new order in full at once, one instance per symbol. NewOrder
 * builds the order on the caller's thread, then a background thread raises the ack, the order
 * reply and a single deal for the whole quantity, in that order. Cancels and modifies find no
 * order and are rejected, each on its own background thread.
 */
using System;
using System.Collections.Generic;
using AlriNex.Model;
using AlriNex.Enum;


namespace AlriNex.MatchEngine
{
	internal class AllDealEngine : AMatchEngine
	{
        private static object _LOCK = new Object();
        private static IDictionary<string, AllDealEngine> _ENGINES = 
                                    new Dictionary<string, AllDealEngine>();


        public static AllDealEngine GetInstance(string symbol)
        {
            AllDealEngine engine;
            // Creation under the lock keeps one engine per symbol for the process.
            lock (_LOCK)
            {
                if (!_ENGINES.TryGetValue(symbol, out engine))
                {
                    engine = new AllDealEngine(symbol);
                    _ENGINES.Add(symbol, engine);
                }
            }

            return engine;
        }


        private AllDealEngine(string symbol) : base(symbol, EMatchMode.AllDeal)
        {
        }


		public override void NewOrder(string origKey, string account, string symbol, EOrderType ordType, EDirection direction, ETimeInForce tif, uint qty, decimal price, decimal triggerPrice = 0m)
		{
			var order = new NewOrder(account, symbol, ordType, direction, tif, qty, price, triggerPrice);

			// The call returns before any reply is raised, so listeners get the replies on this
			// thread and not on the caller's.
			new System.Threading.Thread(()=>{
				this.OnAckReply(order, origKey);
				this.OnOrderReply(order);

				// Deal brings PendingQty to zero, and the deal is reported at the order's own
				// Price; e.g. qty 5 at limit 100 gives one deal of 5 at 100.
				order.Deal(order.Qty);
				this.OnDealReply(order, order.Price, order.Qty);

			}){ IsBackground = true }.Start();		
		}

		public override void CancelOrder(string origKey, string orderKey)
		{
			new System.Threading.Thread(()=>{
				// Orders are never kept here, so every cancel ends in a reject keyed by the target
				// order key.
				this.OnRejectReply(orderKey, "找不到指定委託: " + orderKey);
			}){ IsBackground = true }.Start();
		}

		public override void ModifyOrder(string sendKey, string orderKey, uint newQty, decimal newPrice, decimal newTriggerPrice = 0)
		{
			new System.Threading.Thread(()=>{
				// Same reject as a cancel, with no change to any order.
				this.OnRejectReply(orderKey, "找不到指定委託: " + orderKey);
			}){ IsBackground = true }.Start();
		}
	}
}
