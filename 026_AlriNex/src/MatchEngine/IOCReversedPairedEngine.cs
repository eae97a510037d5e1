/*
 * Runs order matching for one symbol per engine, with the engines kept in a static registry. The
 * public NewOrder, ModifyOrder and CancelOrder calls send an ack and put the request on a bounded
 * queue. A background match thread drains that queue one item at a time, so in this class the buy
 * and sell books are changed only from that thread. Stop orders skip the queue and wait in stop
 * books. A second background thread, fed each trade price through ImportMarketPrice, moves
 * triggered stop orders onto the order queue. Every fill sends deal replies to both sides, and a
 * taker's leftover quantity rests in the book, is cancelled, or is rejected according to its time
 * in force.
 */
using AlriNex.Enum;
using AlriNex.Model;
using AlriNex.Support;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace AlriNex.MatchEngine
{
    class IOCReversedPairedEngine : AMatchEngine
    {
        #region static member
        /// <summary>
        /// Guards the registry below. Engines are never removed from it, so each engine and its two
        /// threads last for the life of the process.
        /// </summary>
        private static  object _LOCK = new object();
        private static IDictionary<string, IOCReversedPairedEngine> _ENGINES = new Dictionary<string, IOCReversedPairedEngine>();
        #endregion


        #region constructor
        /// <summary>
        /// A lookup under the lock gives one engine per symbol. The TryGetValue inside the
        /// lock keeps two racing callers from both constructing an engine and hitting a
        /// duplicate-key Add.
        /// </summary>
        public static IOCReversedPairedEngine GetInstance(string symbol)
        {
            IOCReversedPairedEngine engine;
            lock (_LOCK)
                {
                    if (!_ENGINES.TryGetValue(symbol, out engine))
                    {
                        engine = new IOCReversedPairedEngine(symbol);
                        _ENGINES.Add(symbol, engine);
                    }
                }
            return engine;
        }
        #endregion

        private Thread _matchThread, _priceThread;

        // use to send order event to MatchEngine
        private readonly CycleQueue<AOrder> _orderQueue = new CycleQueue<AOrder>(200);
        /// <summary>
        /// Carries trade prices from ImportMarketPrice to the stop-trigger thread, which treats a
        /// null Dequeue result as an empty queue.
        /// </summary>
        private readonly CycleQueue<decimal?> _priceQueue = new CycleQueue<decimal?>(200);

        /// <summary>
        /// Holds resting buy orders that sell-side takers match against. The sort constant passed
        /// in decides which entry counts as best.
        /// </summary>
        internal OrderBook BuyBook { get; } = new OrderBook(EDirection.Buy, OrderBook.SORT_BUY);

        internal OrderBook SellBook { get; } = new OrderBook(EDirection.Sell, OrderBook.SORT_SELL);

        /// <summary>
        /// Holds waiting stop orders, which caller threads, the match thread and the trigger thread
        /// all touch. Every access in this class goes through _stopBuyLock or _stopSellLock.
        /// </summary>
        internal OrderBook StopBuyBook { get; } = new OrderBook(EDirection.Buy, OrderBook.SORT_STOP_BUY);

        internal OrderBook StopSellBook { get; } = new OrderBook(EDirection.Sell, OrderBook.SORT_STOP_SELL);

        private object _stopSellLock = new object();
        private object _stopBuyLock = new object();


        /// <summary>
        /// The constructor is private, so instances come only from GetInstance. Both loops start
        /// here and run forever as background threads, so they do not keep the process alive.
        /// </summary>
        private IOCReversedPairedEngine(string symbol)
            : base(symbol, EMatchMode.Paired)
        {
            _matchThread = new Thread(Thread_Match);
            _matchThread.IsBackground = true;
            _matchThread.Start();
            _priceThread = new Thread(Thread_StopOrderTrigger);
            _priceThread.IsBackground = true;
            _priceThread.Start();
        }

		/// <summary>
		/// Used without a lock on the buy and sell books, which only the match thread changes.
		/// origOrder is whatever Find returns, and the order counts as found only when that value
		/// is not null.
		/// </summary>
		private bool FindAndRemoveFromOrderBook(string orderID, OrderBook book, out NewOrder origOrder)
        {
            origOrder = book.Find(orderID);
            bool found = (origOrder != null);
            if (found)
                book.Remove(origOrder);
            return found;
        }

        /// <summary>
        /// Searches and removes under one lock, so the trigger thread cannot release the same stop
        /// order between the two steps.
        /// </summary>
        private bool FindAndRemoveFromStopBook(string orderID, OrderBook book, object bookLock, out NewOrder origOrder)
        {
            lock (bookLock)
            {
                return FindAndRemoveFromOrderBook(orderID, book, out origOrder);
            }
        }

        /// <summary>
        /// Checks ahead of an FOK match. It walks the maker book in its own order, skips the
        /// taker's account as MatchOrder does, and sums maker quantity until it covers the taker's
        /// pending quantity. It stops at the first maker the taker could not trade with: both sides
        /// unpriced, or two limit prices that do not cross. Example: a buy limit at 100 for 10
        /// against sells of 99x4, 100x5 and 101x3 sums 4, then 9, stops at 101 and returns false.
        /// </summary>
        private bool CanFillAll(NewOrder takerOrder, OrderBook makerBook)
        {
            bool takerLimit = takerOrder.OrdType == EOrderType.Limit || takerOrder.OrdType == EOrderType.StopLimit;
            ulong available = 0;
            foreach (NewOrder maker in makerBook.Where((b) => b.Account != takerOrder.Account))
            {
                bool makerLimit = maker.OrdType == EOrderType.Limit || maker.OrdType == EOrderType.StopLimit;
                if (!takerLimit && !makerLimit)
                    break;
                if (takerLimit && makerLimit && (takerOrder.Direction == EDirection.Buy ? takerOrder.Price < maker.Price : takerOrder.Price > maker.Price))
                    break;
                available += maker.PendingQty;
                if (available >= takerOrder.PendingQty)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Is the only reader of _orderQueue. It handles new, cancel and modify requests one at a
        /// time in queue order and ignores any other AOrder type.
        /// </summary>
        protected virtual void Thread_Match()
        {
            while (true)
            {
                // A null result means the queue is empty, so the thread sleeps 10 ms and polls
                // again.
                AOrder order = _orderQueue.Dequeue();
                if (order == null)
                {
                    Thread.Sleep(10);
                    continue;
                }

                if (order is NewOrder)
                {
                    // New Order coming
                    try
                    {
                        MatchResult result = MatchOrder((NewOrder)order);

                        // This runs after MatchOrder, so any IOC or FOK quantity still pending was never
                        // booked and is reported cancelled.
                        if ((order.OrdTIF == ETimeInForce.IOC || order.OrdTIF == ETimeInForce.FOK) && order.PendingQty != 0)
                            OnCancelReply(order.OrderID, order.Qty, order.PendingQty, "IOC退單");

                        // Each record gets two deal replies at the same price and quantity, first
                        // for the taker and then for the maker. For IOC and FOK, the cancel reply
                        // above goes out before these.
                        foreach (MatchRecord record in result.Records)
                        {
                            NewOrder takerOrder = record.TakerOrder;
                            OnDealReply(takerOrder, record.Price, record.Qty);
                            NewOrder makerOrder = record.MakerOrder;
                            OnDealReply(makerOrder, record.Price, record.Qty);

                        }
                    }
                    catch (ArgumentException ex)
                    {
                        OnRejectReply(order.OrderID, "委託參數錯誤: "+ex.Message);
                    }
                }
                else if (order is CancelOrder)
                {
                    // Cancel
                    CancelOrder d = order as CancelOrder;

                    NewOrder origOrder;
                    // The four books are searched in this order, and || stops at the first hit, so
                    // an order is removed from at most one book.
                    if (FindAndRemoveFromOrderBook(d.OrigOrderID, BuyBook, out origOrder) ||
                        FindAndRemoveFromOrderBook(d.OrigOrderID, SellBook, out origOrder) ||
                        FindAndRemoveFromStopBook(d.OrigOrderID, StopBuyBook, _stopBuyLock, out origOrder) ||
                        FindAndRemoveFromStopBook(d.OrigOrderID, StopSellBook, _stopSellLock, out origOrder))
                    {
                        // Pending quantity is read before Cancel, and the cancel reply carries
                        // that figure. If it is zero, the order is still removed and cancelled,
                        // but the request gets a reject reply.
                        uint pendingQty = origOrder.PendingQty;
                        origOrder.Cancel();
                        if (pendingQty!=0) OnCancelReply(origOrder.OrderID, origOrder.Qty, pendingQty, "委託刪單完成，刪單單號"+d.OrderID);
                        else OnRejectReply(d.OrderID, "委託刪單失敗，無可刪單量");
                    }
                    else
                    {
                        OnRejectReply(d.OrderID, "委託刪單失敗，找不到此委託" + d.OrigOrderID);
                    }
                }
                else if (order is ModifyOrder)
                {
                    ModifyOrder d = order as ModifyOrder;

                    NewOrder origOrder;
                    bool fromStopBook = false;
                    // Only the stop-book searches set fromStopBook. If the first one misses it
                    // writes false, and the second writes true on a hit, so the flag ends true
                    // only when a stop book held the order.
                    if (FindAndRemoveFromOrderBook(d.OrigOrderID, BuyBook, out origOrder) ||
                        FindAndRemoveFromOrderBook(d.OrigOrderID, SellBook, out origOrder) ||
                        (fromStopBook = FindAndRemoveFromStopBook(d.OrigOrderID, StopBuyBook, _stopBuyLock, out origOrder)) ||
                        (fromStopBook = FindAndRemoveFromStopBook(d.OrigOrderID, StopSellBook, _stopSellLock, out origOrder)))
                    {
                        // An amendment cancels the original and queues a fresh order with a new
                        // OrderID, or returns it to its stop book if the original was waiting there.
                        // Account, type, direction and TIF are kept, and time priority is
                        // lost. The plain Enqueue is used because this runs on the match thread
                        // that dequeues.
                        origOrder.Cancel();
                        // The new quantity and prices come from the modify request, not from the
                        // original's remaining quantity.
                        NewOrder newOrder = new NewOrder(origOrder.Account, origOrder.SymbolName, origOrder.OrdType, origOrder.Direction, origOrder.OrdTIF, d.Qty, d.Price, d.TriggerPrice);
                        bool success;
                        if (fromStopBook)
                        {
                            lock (newOrder.Direction == EDirection.Buy ? _stopBuyLock : _stopSellLock)
                            {
                                (newOrder.Direction == EDirection.Buy ? StopBuyBook : StopSellBook).Add(newOrder);
                            }
                            success = true;
                        }
                        else
                            success = _orderQueue.Enqueue(newOrder);
                        if (success)
                        {
                            OnModifyReply(d.OrderID, origOrder.OrderID, newOrder.OrderID, d.Account, d.SymbolName, d.Qty, d.Price, d.TriggerPrice);
                        }
                        else
                        {
                            OnRejectReply(d.OrderID, "委託改單失敗，佇列已滿" + d.OrigOrderID);
                        }
                    }                    
                    else
                    {
                        OnRejectReply(d.OrderID, "委託改單失敗，找不到原始委託" + d.OrigOrderID);
                    }
                }
                else
                {
                    // Unknown order type
                }
            }
        }

        /// <summary>
        /// Sends the taker against the opposite book and names its own side's book as the place to
        /// rest. Any direction other than Buy or Sell throws, and Thread_Match reports that as a
        /// reject.
        /// </summary>
        private MatchResult MatchOrder(NewOrder order)
        {
            switch (order.Direction)
            {
                case EDirection.Buy:
                    return MatchOrder(order, SellBook, BuyBook);
                case EDirection.Sell:
                    return MatchOrder(order, BuyBook, SellBook);
                default:
                    throw new ArgumentException("Invalid direction");
            }
        }

        /// <summary>
        /// Loops: take the best maker not from the taker's account, check prices, and trade the
        /// smaller pending quantity. It stops when the taker is filled, no eligible maker remains,
        /// or prices no longer allow a trade. An FOK that CanFillAll rejects returns an empty
        /// result and leaves both books untouched.
        /// </summary>
        private MatchResult MatchOrder(NewOrder takerOrder, OrderBook makerBook, OrderBook homeBook)
        {
            MatchResult result = new MatchResult(takerOrder);
            if (takerOrder.OrdTIF == ETimeInForce.FOK && !CanFillAll(takerOrder, makerBook))
                return result;

            while (true)
            {
                // Same-account makers are skipped, not removed, so they stay in the book while the
                // taker trades only with other accounts.
                NewOrder bestMakerOrder = makerBook.Where((b) => b.Account != takerOrder.Account).FirstOrDefault();
                if (bestMakerOrder == null)
                {
                    // No match record
                    break;
                }

                // makerOrderType is read from the taker, so in the checks below it holds the
                // taker's type and bestMakerOrderType holds the maker's. StopLimit counts as
                // priced, like Limit, and any other type counts as unpriced.
                EOrderType makerOrderType = takerOrder.OrdType, bestMakerOrderType = bestMakerOrder.OrdType;  
                // Price condition
                if (takerOrder.Direction == EDirection.Buy && (makerOrderType == EOrderType.Limit || makerOrderType == EOrderType.StopLimit)
                    && (bestMakerOrderType == EOrderType.Limit || bestMakerOrderType == EOrderType.StopLimit) && takerOrder.Price < bestMakerOrder.Price)
                {
                    // Taker's buy price lower than Maker's best sell price
                    break;
                }
                if (takerOrder.Direction == EDirection.Sell && (makerOrderType == EOrderType.Limit || makerOrderType == EOrderType.StopLimit)
                    && (bestMakerOrderType == EOrderType.Limit || bestMakerOrderType == EOrderType.StopLimit) && takerOrder.Price > bestMakerOrder.Price)
                {
                    // Taker's sell price higher than Maker's best buy price
                    break;
                }

                decimal matchPrice;
                // When both orders are priced, the earlier order by OrderTime sets the price, and
                // ID breaks a tie. For example, a resting sell at 99 entered before a buy at 101
                // trades at 99. When only one side is priced, its price is used, and two unpriced
                // orders end matching.
                if ((makerOrderType == EOrderType.Limit || makerOrderType == EOrderType.StopLimit) && (bestMakerOrderType == EOrderType.Limit || bestMakerOrderType == EOrderType.StopLimit))
                {
                    if (bestMakerOrder.OrderTime < takerOrder.OrderTime)
                        matchPrice = bestMakerOrder.Price;
                    else if (takerOrder.OrderTime < bestMakerOrder.OrderTime)
                        matchPrice = takerOrder.Price;
                    else
                        matchPrice = (bestMakerOrder.ID < takerOrder.ID) ? bestMakerOrder.Price : takerOrder.Price;
                    
                }   
                else if (bestMakerOrderType == EOrderType.Limit || bestMakerOrderType == EOrderType.StopLimit)
                    matchPrice = bestMakerOrder.Price;
                else if (makerOrderType == EOrderType.Limit || makerOrderType == EOrderType.StopLimit)
                    matchPrice = takerOrder.Price;
                else
                    break;
                
                // match!
                uint matchQty = (uint)Math.Min(takerOrder.PendingQty, bestMakerOrder.PendingQty);
                result.AddRecord(matchPrice, matchQty, bestMakerOrder);
                // Each fill price goes to ImportMarketPrice, which also queues it for the
                // stop-trigger thread. Stop orders it releases go onto the order queue behind the
                // current taker.
                ImportMarketPrice(matchPrice);
                takerOrder.Deal(matchQty);
                bestMakerOrder.Deal(matchQty);

                // remove bestMakerOrder if it is complete
                if (bestMakerOrder.PendingQty == 0)
                    makerBook.Remove(bestMakerOrder);

                // stop matching when no pending qty
                if (takerOrder.PendingQty == 0)
                    break;
            }
            // Leftover quantity rests in the book only for ROD. IOC and FOK leftovers are dropped
            // here, and Thread_Match sends the cancel reply for both. Any other TIF throws,
            // which Thread_Match turns into a reject.
            if (takerOrder.PendingQty != 0)
            {
                switch (takerOrder.OrdTIF)
                {
                    case ETimeInForce.ROD:
                        homeBook.Add(takerOrder);
                        break;
                    case ETimeInForce.IOC:
                    case ETimeInForce.FOK:
                        break;
                    default:
                        throw new ArgumentException("Invalid TIF");
                }
            }
            return result;
        }

        /// <summary>
        /// Polls like Thread_Match: a null price means the queue is empty and the thread sleeps 10
        /// ms. Otherwise it handles prices in arrival order.
        /// </summary>
        private void Thread_StopOrderTrigger()
        {
            while (true)
            {
                decimal? price = _priceQueue.Dequeue();
                if (price == null)
                {
                    Thread.Sleep(10);
                    continue;                    
                }
                TriggerStopOrder(price.Value);
            }
        }

        /// <summary>
        /// Releases stop sells first, then stop buys. Each pass checks only the first entry of a
        /// book, so scanning ends at the first order not yet triggered. A stop sell fires when the
        /// price is at or below its trigger, and a stop buy when the price is at or above its
        /// trigger. Example: at price 50, a sell triggered at 52 fires, while a buy triggered at 55
        /// keeps waiting.
        /// </summary>
        private void TriggerStopOrder(decimal price)
        {
            NewOrder order;
            while (true)
            {
                lock (_stopSellLock)
                {
                    if ((order = StopSellBook.First()) == null || price > order.TriggerPrice)
                        break;
                    StopSellBook.Remove(order);
                }
                // A triggered stop order is re-queued as a NewOrder and matched by its own type.
                // It is read and removed from the stop book under the lock that NewOrder also
                // uses, then enqueued; a full queue gets a reject reply.
                if (!_orderQueue.ThreadSafeEnqueue(order))
                    OnRejectReply(order.OrderID, "佇列已滿");
            }

            while (true)
            {
                lock (_stopBuyLock)
                {
                    if ((order = StopBuyBook.First()) == null || price < order.TriggerPrice)
                        return;
                    StopBuyBook.Remove(order);
                }
                if (!_orderQueue.ThreadSafeEnqueue(order))
                    OnRejectReply(order.OrderID, "佇列已滿");
            }
        }

        /// <summary>
        /// Called by the match thread for each fill and open to outside callers. ThreadSafeEnqueue
        /// is used because the trigger thread dequeues at the same time.
        /// </summary>
        public override void ImportMarketPrice(decimal price)
        {
            base.ImportMarketPrice(price);
            _priceQueue.ThreadSafeEnqueue(price);
        }

        /// <summary>
        /// Runs on the caller's thread and sends the ack before the order is placed anywhere. Stop
        /// types go straight into their stop book under its lock and always succeed, and they reach
        /// the match queue only once triggered. All other types go on the order queue, and the
        /// order reply or a reject follows the result.
        /// </summary>
        public override void NewOrder(string origKey, string account, string symbol, EOrderType ordType, EDirection direction, ETimeInForce tif, uint qty, decimal price,
            decimal triggerPrice = 0)
        {
            NewOrder order = new NewOrder(account, symbol, ordType, direction, tif, qty, price, triggerPrice);
            OnAckReply(order, origKey);

            bool success = false;
            switch (order.OrdType)
            {
                case EOrderType.StopLimit:
                case EOrderType.StopMarket:
                    if (order.Direction == EDirection.Buy)
                    {
                        lock (_stopBuyLock)
                        {
                            StopBuyBook.Add(order);
                        }                        
                    }
                    else
                    {
                        lock (_stopSellLock)
                        {
                            StopSellBook.Add(order);
                        }                        
                    }
                    success = true;
                    break;
                default:
			        success = _orderQueue.ThreadSafeEnqueue(order);
                    break;
            }
            if (success)
                OnOrderReply(order);
            else
                OnRejectReply(order.OrderID, "佇列已滿");
        }

        /// <summary>
        /// Only enqueues the request. Finding the original, cancelling it and re-entering it happen
        /// later on the match thread, which sends the modify or reject reply. A reject here means
        /// only that the queue was full.
        /// </summary>
        public override void ModifyOrder(string sendKey, string orderNo, uint newQty, decimal newPrice, decimal newTriggerPrice = 0)
        {
            ModifyOrder order = new ModifyOrder(orderNo, newQty, newPrice, newTriggerPrice);
            OnAckReply(order, sendKey);

            bool success = _orderQueue.ThreadSafeEnqueue(order);
            if (!success)
                OnRejectReply(order.OrderID, "佇列已滿");
        }

        /// <summary>
        /// Works like ModifyOrder: the search and the cancel or reject reply happen later on the
        /// match thread.
        /// </summary>
        public override void CancelOrder(string sendKey, string origOrderKey)
        {
            CancelOrder order = new CancelOrder(origOrderKey);
            OnAckReply(order, sendKey);

            bool success = _orderQueue.ThreadSafeEnqueue(order);
            if (!success)
                OnRejectReply(order.OrderID, "佇列已滿");
        }
    }
}
