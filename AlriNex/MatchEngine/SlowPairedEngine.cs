/*
 * Runs one matching engine per symbol, with all engines cached in a static dictionary. Client
 * calls acknowledge a request, then enqueue it on a shared order queue, and each call returns
 * before matching happens. A background match thread drains that queue. It matches new orders
 * against the opposite book, and it handles cancels and modifies by searching the four books. Stop
 * and StopLimit orders wait in two stop books until triggered. Every deal price is fed back
 * through ImportMarketPrice into a price queue. A second thread reads that queue and moves
 * triggered stop orders into the order queue. The stop books have dedicated locks because client
 * threads, the trigger thread and the match thread all touch them.
 */
using AlriNex.Enum;
using AlriNex.Model;
using AlriNex.Support;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlriNex.MatchEngine
{
    class SlowPairedEngine : AMatchEngine
    {
        private static object _LOCK = new object();
        /// <summary>
        /// Maps symbol to engine. Nothing in this class removes an entry, so an engine and its two
        /// threads live for the rest of the process.
        /// </summary>
        private static IDictionary<string, SlowPairedEngine> _ENGINES = new System.Collections.Concurrent.ConcurrentDictionary<string, SlowPairedEngine>();

        /// <summary>
        /// Uses double-checked locking: a lock-free lookup first, then a second lookup inside the
        /// lock. This keeps two threads from both creating an engine for the same symbol. Without
        /// the second check, the Add would throw on the duplicate key.
        /// </summary>
        public static SlowPairedEngine GetInstance(string symbol)
        {
            SlowPairedEngine engine;
            if (!_ENGINES.TryGetValue(symbol, out engine))
            {
                lock (_LOCK)
                {
                    if (!_ENGINES.TryGetValue(symbol, out engine))
                    {
                        engine = new SlowPairedEngine(symbol);
                        _ENGINES.Add(symbol, engine);
                    }
                }
            }

            return engine;
        }

        /// <summary>
        /// Single inbound queue, built with 2048, for new, cancel and modify messages. Client
        /// threads and the trigger thread write to it through ThreadSafeEnqueue, and only the match
        /// thread dequeues. A false return from the enqueue is turned into a reject.
        /// </summary>
        private readonly CycleQueue<AOrder> _orderQueue = new CycleQueue<AOrder>(2048);
        /// <summary>
        /// Prices waiting to be checked against the stop books, consumed only by the trigger
        /// thread.
        /// </summary>
        private readonly CycleQueue<decimal?> _priceQueue = new CycleQueue<decimal?>(2048);
        /// <summary>
        /// Guard StopSellBook and StopBuyBook, which client, trigger and match threads all modify.
        /// </summary>
        private object _stopSellLock = new object();
        private object _stopBuyLock = new object();

        internal OrderBook BuyBook { get; } = new OrderBook(EDirection.Buy, OrderBook.SORT_BUY);
        internal OrderBook SellBook { get; } = new OrderBook(EDirection.Sell, OrderBook.SORT_SELL);
        internal OrderBook StopBuyBook { get; } = new OrderBook(EDirection.Buy, OrderBook.SORT_STOP_BUY);
        internal OrderBook StopSellBook { get; } = new OrderBook(EDirection.Sell, OrderBook.SORT_STOP_SELL);

        private System.Threading.Thread _matchThread;
        private System.Threading.Thread _priceThread;

        /// <summary>
        /// Both threads are background threads that loop forever, so they do not keep the process
        /// alive on exit.
        /// </summary>
        private SlowPairedEngine(string symbol)
            : base(symbol, EMatchMode.Paired)
        {
            // Start order thread
            this._matchThread = new System.Threading.Thread(this.Thread_Match);
            this._matchThread.IsBackground = true;
            this._matchThread.Start();

            // Start trigger thread
            this._priceThread = new System.Threading.Thread(this.Thread_StopOrderTrigger);
            this._priceThread.IsBackground = true;
            this._priceThread.Start();
        }

        /// <summary>
        /// Finds an order by ID and removes it in one locked step. Stop books use their dedicated
        /// locks, which are shared with the trigger thread and NewOrder, so a stop order cannot be
        /// triggered halfway through removal. Other books are locked on the book object itself.
        /// Returns false with origOrder null when the ID is absent.
        /// </summary>
        private bool FindAndRemoveFromOrderBook(string orderID, OrderBook book, out NewOrder origOrder)
        {
            lock (book == this.StopBuyBook ? this._stopBuyLock : book == this.StopSellBook ? this._stopSellLock : book)
            {
                origOrder = book.Find(orderID);

                bool found = origOrder != null;
                if (found)
                    book.Remove(origOrder);

                return found;
            }
        }

        /// <summary>
        /// The only consumer of the order queue, so new, cancel and modify messages are applied
        /// strictly one at a time in queue order.
        /// </summary>
        protected virtual void Thread_Match()
        {
            while (true)
            {
                // A null dequeue means nothing to process; the thread polls again after 10 ms.
                AOrder order = this._orderQueue.Dequeue();
                if (order == null)
                {
                    System.Threading.Thread.Sleep(10);
                    continue;
                }

                if (order is NewOrder)
                {
                    try
                    {
                        // Each record yields two deal replies, taker first and then maker, at the
                        // same price and quantity. For example, a buy for 5 against makers of 3
                        // and 2 gives four replies.
                        foreach (var rec in MatchOrder((NewOrder)order).Records)
                        {
                            NewOrder takerOrder = rec.TakerOrder;
                            this.OnDealReply(takerOrder, rec.Price, rec.Qty);

                            NewOrder makerOrder = rec.MakerOrder;
                            this.OnDealReply(makerOrder, rec.Price, rec.Qty);
                        }

                        // Whatever IOC or FOK quantity is left after matching is cancelled rather
                        // than booked.
                        if ((order.OrdTIF == ETimeInForce.IOC || order.OrdTIF == ETimeInForce.FOK) && order.PendingQty > 0)
                        {
                            this.OnCancelReply(order.OrderID, order.Qty, order.PendingQty, "IOC退單");
                        }
                    }
                    catch (ArgumentException e)
                    {
                        // Matching raises ArgumentException for an unknown direction or TIF; the
                        // order is rejected and the loop moves on.
                        this.OnRejectReply(order.OrderID, "委託參數錯誤: " + e.Message);
                        continue;
                    }
                }
                else if (order is CancelOrder)
                {
                    CancelOrder cancelOrder = order as CancelOrder;

                    NewOrder origOrder;
                    // Short-circuit order: BuyBook, SellBook, StopBuyBook, StopSellBook. The
                    // search stops at the first book holding the ID.
                    if (this.FindAndRemoveFromOrderBook(cancelOrder.OrigOrderID, this.BuyBook, out origOrder)
                        || this.FindAndRemoveFromOrderBook(cancelOrder.OrigOrderID, this.SellBook, out origOrder)
                        || this.FindAndRemoveFromOrderBook(cancelOrder.OrigOrderID, this.StopBuyBook, out origOrder)
                        || this.FindAndRemoveFromOrderBook(cancelOrder.OrigOrderID, this.StopSellBook, out origOrder)
                    )
                    {
                        // Read before Cancel() is called, so the reply reports the open quantity
                        // as it stood at cancel time.
                        uint origPendingQty = origOrder.PendingQty;

                        origOrder.Cancel();
                        if (origPendingQty > 0)
                        {
                            this.OnCancelReply(origOrder.OrderID, origOrder.Qty, origPendingQty, "委託刪單完成，刪單單號" + cancelOrder.OrderID);
                        }
                        else
                        {
                            // The order has already been taken out of its book at this point, even
                            // though the cancel is reported as failed.
                            this.OnRejectReply(cancelOrder.OrderID, "委託刪單失敗，無可刪單量");
                        }
                    }
                    else
                    {
                        this.OnRejectReply(cancelOrder.OrderID, "委託刪單失敗，找不到此委託" + cancelOrder.OrigOrderID);
                    }
                }
                else if (order is ModifyOrder)
                {
                    ModifyOrder modifyOrder = order as ModifyOrder;

                    NewOrder origOrder;
                    bool fromStopBook = false;
                    // fromStopBook is assigned only inside the stop-book terms. Because of
                    // short-circuiting, it stays false when the order was found in BuyBook or
                    // SellBook.
                    if (this.FindAndRemoveFromOrderBook(modifyOrder.OrigOrderID, this.BuyBook, out origOrder)
                        || this.FindAndRemoveFromOrderBook(modifyOrder.OrigOrderID, this.SellBook, out origOrder)
                        || (fromStopBook = this.FindAndRemoveFromOrderBook(modifyOrder.OrigOrderID, this.StopBuyBook, out origOrder))
                        || (fromStopBook = this.FindAndRemoveFromOrderBook(modifyOrder.OrigOrderID, this.StopSellBook, out origOrder))
                    )
                    {
                        // The replacement is a fresh order with its own ID. It keeps the original
                        // account, symbol, type, side and TIF. Its quantity is modifyOrder.Qty in
                        // full, with no reduction for what the original already dealt.
                        NewOrder newOrder = new NewOrder
                        (
                            origOrder.Account,
                            origOrder.SymbolName,
                            origOrder.OrdType,
                            origOrder.Direction,
                            origOrder.OrdTIF,
                            modifyOrder.Qty,
                            modifyOrder.Price,
                            modifyOrder.TriggerPrice
                        );
                        // Untriggered stop orders go back to the stop books; others use the locking
                        // enqueue, as client threads enqueue at the same time.
                        bool queued;
                        if (fromStopBook)
                        {
                            if (newOrder.Direction == EDirection.Buy)
                            {
                                lock (this._stopBuyLock)
                                {
                                    this.StopBuyBook.Add(newOrder);
                                }
                            }
                            else
                            {
                                lock (this._stopSellLock)
                                {
                                    this.StopSellBook.Add(newOrder);
                                }
                            }
                            queued = true;
                        }
                        else
                            queued = this._orderQueue.ThreadSafeEnqueue(newOrder);
                        if (queued)
                        {
                            // The original is cancelled only after its replacement is placed, so a
                            // refused enqueue leaves the original usable.
                            origOrder.Cancel();
                            this.OnModifyReply(
                                modifyOrder.OrderID,
                                origOrder.OrderID,
                                newOrder.OrderID,
                                modifyOrder.Account,
                                modifyOrder.SymbolName,
                                modifyOrder.Qty,
                                modifyOrder.Price,
                                modifyOrder.TriggerPrice
                            );
                        }
                        else
                        {
                            // Only a queued order can be refused: the original goes back to its
                            // own side's book.
                            (origOrder.Direction == EDirection.Buy ? this.BuyBook : this.SellBook).Add(origOrder);
                            this.OnRejectReply(modifyOrder.OrderID, "委託改單失敗，佇列已滿" + modifyOrder.OrigOrderID);
                        }
                    }
                    else
                    {
                        this.OnRejectReply(modifyOrder.OrderID, "委託改單失敗，找不到原始委託" + modifyOrder.OrigOrderID);
                    }
                }
            }
        }

        /// <summary>
        /// A buy takes makers from SellBook and rests in BuyBook; a sell does the reverse.
        /// </summary>
        private MatchResult MatchOrder(NewOrder order)
        {
            switch (order.Direction)
            {
                case EDirection.Buy:
                    return this.MatchOrder(order, this.SellBook, this.BuyBook);
                case EDirection.Sell:
                    return this.MatchOrder(order, this.BuyBook, this.SellBook);
                default:
                    throw new ArgumentException("Invalid direction");
            }
        }

        /// <summary>
        /// Match buying/selling order with opposite order
        /// </summary>
        /// <param name="takerOrder">the order from taker</param>
        /// <param name="makerBook">the book contains makers' order</param>
        /// <param name="homeBook">       the book contains taker's order</param>
        private MatchResult MatchOrder(NewOrder takerOrder, OrderBook makerBook, OrderBook homeBook)
        {
            MatchResult result = new MatchResult(takerOrder);

            // A fill-or-kill order only matches when the crossing makers can fill all of it.
            if (takerOrder.OrdTIF == ETimeInForce.FOK && !CanFillAll(takerOrder, makerBook))
                return result;

            while (true)
            {
                // Get first maker
                NewOrder makerOrder = makerBook.FirstOrDefault(b => b.Account != takerOrder.Account);
                if (makerOrder == null)
                    break;

                bool takerIsLimitOrder = takerOrder.OrdType == EOrderType.Limit || takerOrder.OrdType == EOrderType.StopLimit;
                bool makerIsLimitOrder = makerOrder.OrdType == EOrderType.Limit || makerOrder.OrdType == EOrderType.StopLimit;

                // Check price
                if (takerOrder.Direction == EDirection.Buy && takerIsLimitOrder && makerIsLimitOrder && takerOrder.Price < makerOrder.Price
                    || takerOrder.Direction == EDirection.Sell && takerIsLimitOrder && makerIsLimitOrder && takerOrder.Price > makerOrder.Price)
                    break;

                // Calculate deal price
                decimal dealPrice;
                // Two limit orders trade at the price of the earlier one: first by OrderTime, then
                // by smaller ID on a tie. For example, a maker selling at 99 placed before a taker
                // buying at 101 deals at 99. If only one side is a limit order, its price is used.
                // If neither side is, there is no price to deal at, so matching stops.
                if (takerIsLimitOrder && makerIsLimitOrder)
                {
                    if (makerOrder.OrderTime < takerOrder.OrderTime)
                        dealPrice = makerOrder.Price;
                    else if (takerOrder.OrderTime < makerOrder.OrderTime)
                        dealPrice = takerOrder.Price;
                    else if (makerOrder.ID < takerOrder.ID)
                        dealPrice = makerOrder.Price;
                    else
                        dealPrice = takerOrder.Price;
                }
                else if (makerIsLimitOrder)
                    dealPrice = makerOrder.Price;
                else if (takerIsLimitOrder)
                    dealPrice = takerOrder.Price;
                else
                    break;

                // Deal
                uint dealQty = Math.Min(takerOrder.PendingQty, makerOrder.PendingQty);
                // The record is added before either order's quantity changes.
                result.AddRecord(dealPrice, dealQty, makerOrder);
                // Updates the market price and queues it for the trigger thread. Stop orders it
                // fires enter the order queue and are matched after the current order.
                this.ImportMarketPrice(dealPrice);

                // Update order
                takerOrder.Deal(dealQty);
                makerOrder.Deal(dealQty);

                // Remove deal maker
                if (makerOrder.PendingQty == 0)
                    makerBook.Remove(makerOrder);

                if (takerOrder.PendingQty == 0)
                    break;
            }


            // If not deal all, keep ROD order in home book
            if (takerOrder.PendingQty != 0)
            {
                // Only ROD leftovers rest in the book; the match thread cancels IOC and FOK
                // leftovers after this returns.
                switch (takerOrder.OrdTIF)
                {
                    case ETimeInForce.IOC:
                        break;
                    case ETimeInForce.FOK:
                        break;
                    case ETimeInForce.ROD:
                        // Only the remaining quantity rests in the book, as the order has already
                        // been reduced by its deals.
                        homeBook.Add(takerOrder);
                        break;
                    default:
                        throw new ArgumentException("Invalid TIF");
                }
            }

            return result;
        }

        /// <summary>
        /// Consumes the price queue; a null means empty, and the thread sleeps 10 ms before polling
        /// again.
        /// </summary>
        private void Thread_StopOrderTrigger()
        {
            while (true)
            {
                decimal? price = this._priceQueue.Dequeue();
                if (price == null)
                {
                    System.Threading.Thread.Sleep(10);
                    continue;
                }

                this.TriggerStopOrder(price.Value);
            }
        }

        /// <summary>
        /// Sell stops fire when the price falls to or below their trigger, and buy stops fire when
        /// it rises to or above it. For example, a sell stop at 95 fires on a price of 94. Each
        /// loop stops at the first order that does not fire, so it relies on the book's sort to put
        /// the nearest trigger first.
        /// </summary>
        private void TriggerStopOrder(decimal price)
        {
            NewOrder order;
            lock (this._stopSellLock)
            {
                while ((order = this.StopSellBook.First()) != null && price <= order.TriggerPrice)
                {
                    // The order is enqueued before it is removed, so a refused enqueue leaves it
                    // in the stop book. It is retried only when a later price arrives.
                    if (!this._orderQueue.ThreadSafeEnqueue(order))
                        break;
                    this.StopSellBook.Remove(order);
                }
            }

            lock (this._stopBuyLock)
            {
                while ((order = this.StopBuyBook.First()) != null && price >= order.TriggerPrice)
                {
                    if (!this._orderQueue.ThreadSafeEnqueue(order))
                        break;
                    this.StopBuyBook.Remove(order);
                }
            }
        }

        /// <summary>
        /// Called both for outside prices and for every deal price produced by matching.
        /// </summary>
        public override void ImportMarketPrice(decimal price)
        {
            base.ImportMarketPrice(price);
            // The enqueue result is ignored, so a price the queue refuses triggers no stop orders.
            this._priceQueue.ThreadSafeEnqueue(price);
        }

        /// <summary>
        /// Acknowledges first, then routes the order. Stop types go straight into a stop book under
        /// its lock, and everything else goes on the order queue for the match thread. A stop order
        /// already crossed by the current price stays waiting until a new price is queued.
        /// </summary>
        public override void NewOrder(string origKey, string account, string symbol, EOrderType ordType, EDirection direction, ETimeInForce tif, uint qty, decimal price, decimal triggerPrice = 0)
        {
            NewOrder order = new NewOrder
            (
                account,
                symbol,
                ordType,
                direction,
                tif,
                qty,
                price,
                triggerPrice
            );
            this.OnAckReply(order, origKey);

            bool ok = false;
            switch (order.OrdType)
            {
                case EOrderType.Stop:
                case EOrderType.StopLimit:
                    if (order.Direction == EDirection.Buy)
                    {
                        lock (this._stopBuyLock)
                        {
                            this.StopBuyBook.Add(order);
                        }
                    }
                    else
                    {
                        lock (this._stopSellLock)
                        {
                            this.StopSellBook.Add(order);
                        }
                    }
                    ok = true;
                    break;
                default:
                    ok = this._orderQueue.ThreadSafeEnqueue(order);
                    break;
            }

            if (ok)
            {
                // Blocks the caller for 5 seconds before the order reply. By then the match thread
                // may already have sent deal or cancel replies for this order.
                System.Threading.Thread.Sleep(5000);
                this.OnOrderReply(order);
            }
            else
                this.OnRejectReply(order.OrderID, "佇列已滿");
        }

        /// <summary>
        /// Only acknowledges and queues the request. Lookup of the original order happens later on
        /// the match thread, so a missing order arrives as a later reject.
        /// </summary>
        public override void ModifyOrder(string sendKey, string orderNo, uint newQty, decimal newPrice, decimal newTriggerPrice = 0)
        {
            var order = new ModifyOrder(orderNo, newQty, newPrice, newTriggerPrice);
            this.OnAckReply(order, sendKey);

            if (!this._orderQueue.ThreadSafeEnqueue(order))
                this.OnRejectReply(order.OrderID, "佇列已滿");
        }

        /// <summary>
        /// Like ModifyOrder, the book search runs later on the match thread; this call only
        /// acknowledges the request and queues it.
        /// </summary>
        public override void CancelOrder(string sendKey, string origOrderKey)
        {
            var order = new CancelOrder(origOrderKey);
            this.OnAckReply(order, sendKey);

            if (!this._orderQueue.ThreadSafeEnqueue(order))
                this.OnRejectReply(order.OrderID, "佇列已滿");
        }
    }
}
