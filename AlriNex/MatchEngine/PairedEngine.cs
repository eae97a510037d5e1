/*
 * Runs one order matching engine per symbol on two background polling threads. Callers submit new,
 * modify and cancel requests, which are acknowledged and put on a bounded order queue. Stop and
 * stop-limit orders are the exception: they are parked in a stop book until triggered. The match
 * thread takes requests one at a time, matches new orders against the opposite book, and reports
 * deals, cancels and rejects. Every trade price goes back through ImportMarketPrice onto a price
 * queue, where the trigger thread reads it and moves triggered stop orders onto the order queue to
 * be matched like fresh orders.
 */
using AlriNex.Enum;
using AlriNex.Model;
using AlriNex.Support;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace AlriNex.MatchEngine
{
    /// <summary>
    /// 一個成對撮合比對引擎
    /// </summary>
    internal class PairedEngine : AMatchEngine
    {
        /// <summary>
        /// Serialises engine creation only; lookups of an existing engine go through the concurrent
        /// dictionary without taking this lock.
        /// </summary>
        private static object _LOCK = new object();
        private static IDictionary<string, PairedEngine> _ENGINES = new ConcurrentDictionary<string, PairedEngine>();

        /// <summary>
        /// 依 symbol 取得對應的比對引擎
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        public static PairedEngine GetInstance(string symbol)
        {
            PairedEngine engine;

            // Double-checked lookup: the common path finds the engine without locking, and the
            // second check under the lock stops two racing callers from both creating one.
            if (!_ENGINES.TryGetValue(symbol, out engine))
            {
                lock (_LOCK)
                {
                    if (!_ENGINES.TryGetValue(symbol, out engine))
                    {
                        engine = new PairedEngine(symbol);
                        // Runs only after the re-check under the lock, so each symbol gets exactly
                        // one engine and one pair of threads.
                        _ENGINES.Add(symbol, engine);
                    }
                }
            }

            return engine;
        }

        /// <summary>
        /// 買方委託簿
        /// </summary>
        internal OrderBook BuyBook { get; } = new OrderBook(EDirection.Buy, OrderBook.SORT_BUY);
        /// <summary>
        /// 賣方委託簿
        /// </summary>
        internal OrderBook SellBook { get; } = new OrderBook(EDirection.Sell, OrderBook.SORT_SELL);
        /// <summary>
        /// 停損單買方委託簿
        /// </summary>
        internal OrderBook StopBuyBook { get; } = new OrderBook(EDirection.Buy, OrderBook.SORT_STOP_BUY);
        /// <summary>
        /// 停損單賣方委託簿
        /// </summary>
        internal OrderBook StopSellBook { get; } = new OrderBook(EDirection.Sell, OrderBook.SORT_STOP_SELL);

        /// <summary>
        /// 委託佇列
        /// </summary>
        private readonly CycleQueue<AOrder> _orderQueue = new CycleQueue<AOrder>(200);

        /// <summary>
        /// 市價佇列
        /// </summary>
        private readonly CycleQueue<decimal?> _priceQueue = new CycleQueue<decimal?>(200);

        /// <summary>
        /// 比對執行緒
        /// </summary>
        private Thread _matchThread;

        /// <summary>
        /// 停損委託觸發執行緒
        /// </summary>
        private Thread _priceThread;

        /*
         * 同步化鎖
         */
        private object _stopSellLock = new object();
        private object _stopBuyLock = new object();

        /// <summary>
        /// 初始化撮合引擎
        /// </summary>
        /// <param name="symbol">執行此引擎的商品代碼</param>
        private PairedEngine(string symbol)
            : base(symbol, EMatchMode.Paired)
        {
            // Both threads start as soon as the engine is built and loop forever; as background
            // threads they don't keep the process alive.
            _matchThread = new Thread(Thread_Match);
            _matchThread.IsBackground = true;
            _matchThread.Start();

            _priceThread = new Thread(Thread_StopOrderTrigger);
            _priceThread.IsBackground = true;
            _priceThread.Start();
        }

        /// <summary>
        /// 尋找指定委託簿中委託書號對應的委託，並自委託簿中刪除
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="book"></param>
        /// <param name="origOrder"></param>
        /// <returns></returns>
        private bool FindAndRemoveFromOrderBook(string orderID, OrderBook book, out NewOrder origOrder)
        {
            // Stop books are shared with the caller threads and the trigger thread, so they use
            // their dedicated lock objects; the buy and sell books are locked on the book instance
            // itself.
            var bookLock = book == StopBuyBook ? _stopBuyLock : book == StopSellBook ? _stopSellLock : book;

            lock (bookLock)
            {
                // A null result means the ID is not in this book, and nothing is removed.
                origOrder = book.Find(orderID);

                var result = origOrder != null;

                if (result)
                {
                    book.Remove(origOrder);
                }

                return result;
            }
        }

        /// <summary>
        /// 執行比對相關之作業
        /// </summary>
        protected virtual void Thread_Match()
        {
            while (true)
            {
                // A null from Dequeue is treated as an empty queue; the thread sleeps 10 ms and
                // polls again.
                var aOrder = _orderQueue.Dequeue();

                if (aOrder == null)
                {
                    Thread.Sleep(10);
                }
                else if (aOrder is NewOrder)
                {
                    try
                    {
                        var matchResult = MatchOrder((NewOrder)aOrder);

                        // Each trade record produces two deal replies at the same price and
                        // quantity, first for the incoming order, then for the resting order it
                        // hit.
                        foreach (var rec in matchResult.Records)
                        {
                            var newOrder = rec.TakerOrder;

                            OnDealReply(newOrder, rec.Price, rec.Qty);

                            var matchedOriger = rec.MakerOrder;

                            OnDealReply(matchedOriger, rec.Price, rec.Qty);
                        }

                        //IOC/FOK 委託剩餘可成交量不為 0 則送取消單
                        if ((aOrder.OrdTIF == ETimeInForce.IOC || aOrder.OrdTIF == ETimeInForce.FOK) && aOrder.PendingQty != 0)
                        {
                            // Reports the order's full quantity and the part left unfilled; for a
                            // FOK order refused by CanFillAll that is its whole pending quantity.
                            OnCancelReply(aOrder.OrderID, aOrder.Qty, aOrder.PendingQty, "IOC退單");
                        }
                    }
                    catch (ArgumentException ex)
                    {
                        // An invalid direction or time-in-force surfaces here as an
                        // ArgumentException and is turned into a reject reply for the order.
                        OnRejectReply(aOrder.OrderID, "委託參數錯誤: " + ex.Message);
                    }

                    continue;
                }
                else if (aOrder is CancelOrder)
                {
                    var cancelOrder = aOrder as CancelOrder;
                    NewOrder origOrder;

                    // Books are searched in the order buy, sell, stop buy, stop sell;
                    // short-circuiting stops at the first book holding the ID, and that book has
                    // already had the order removed.
                    if (
                        FindAndRemoveFromOrderBook(cancelOrder.OrigOrderID, BuyBook, out origOrder) ||
                        FindAndRemoveFromOrderBook(cancelOrder.OrigOrderID, SellBook, out origOrder) ||
                        FindAndRemoveFromOrderBook(cancelOrder.OrigOrderID, StopBuyBook, out origOrder) ||
                        FindAndRemoveFromOrderBook(cancelOrder.OrigOrderID, StopSellBook, out origOrder))
                    {
                        // Read before Cancel() so the reply carries the quantity that was still
                        // open; an order with nothing left open is rejected instead.
                        var cancelQty = origOrder.PendingQty;

                        origOrder.Cancel();

                        if (cancelQty != 0)
                            OnCancelReply(origOrder.OrderID, origOrder.Qty, cancelQty, "委託刪單完成，刪單單號" + cancelOrder.OrderID);
                        else
                            OnRejectReply(cancelOrder.OrderID, "委託刪單失敗，無可刪單量");
                    }
                    else
                    {
                        OnRejectReply(cancelOrder.OrderID, "委託刪單失敗，找不到此委託" + cancelOrder.OrigOrderID);
                    }

                    continue;
                }
                else if (aOrder is ModifyOrder)
                {
                    var modifyOrder = aOrder as ModifyOrder;
                    NewOrder origOrder;
                    // Set only by the two stop-book checks; a failed stop-buy check resets it to
                    // false before the stop-sell check, so it ends true only when a stop book held
                    // the order.
                    bool fromStopBook = false;

                    if (
                        FindAndRemoveFromOrderBook(modifyOrder.OrigOrderID, BuyBook, out origOrder) ||
                        FindAndRemoveFromOrderBook(modifyOrder.OrigOrderID, SellBook, out origOrder) ||
                        (fromStopBook = FindAndRemoveFromOrderBook(modifyOrder.OrigOrderID, StopBuyBook, out origOrder)) ||
                        (fromStopBook = FindAndRemoveFromOrderBook(modifyOrder.OrigOrderID, StopSellBook, out origOrder)))
                    {
                        // The replacement keeps the original's account, symbol, type, direction
                        // and time-in-force, takes the new quantity, price and trigger price, and
                        // gets its own order ID.
                        var newOrder = new NewOrder(origOrder.Account, origOrder.SymbolName, origOrder.OrdType,
                                        origOrder.Direction, origOrder.OrdTIF,
                                        modifyOrder.Qty, modifyOrder.Price, modifyOrder.TriggerPrice);
                        bool result;

                        // A replacement for a stop order goes straight back to the stop book of
                        // its direction without being matched, so this path cannot be refused.
                        if (fromStopBook)
                        {
                            lock (newOrder.Direction == EDirection.Buy ? _stopBuyLock : _stopSellLock)
                            {
                                (newOrder.Direction == EDirection.Buy ? StopBuyBook : StopSellBook).Add(newOrder);
                            }
                            result = true;
                        }
                        else
                            result = _orderQueue.ThreadSafeEnqueue(newOrder);

                        // The original is cancelled and the modify reply sent only after the
                        // replacement is placed, so a full queue leaves the original order
                        // resting.
                        if (result)
                        {
                            origOrder.Cancel();
                            OnModifyReply(modifyOrder.OrderID, origOrder.OrderID, newOrder.OrderID, modifyOrder.Account, modifyOrder.SymbolName, modifyOrder.Qty, modifyOrder.Price, modifyOrder.TriggerPrice);
                        }
                        else
                        {
                            // Only a queued order can be refused: the original goes back to its
                            // own side's book.
                            (origOrder.Direction == EDirection.Buy ? BuyBook : SellBook).Add(origOrder);
                            OnRejectReply(modifyOrder.OrderID, "委託改單失敗，佇列已滿" + modifyOrder.OrigOrderID);
                        }
                    }
                    else
                    {
                        OnRejectReply(modifyOrder.OrderID, "委託改單失敗，找不到原始委託" + modifyOrder.OrigOrderID);
                    }

                    continue;
                }
                else
                {
                    continue;
                }
            }
        }

        /// <summary>
        /// 開始嘗試撮合一張委託單
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        private MatchResult MatchOrder(NewOrder order)
        {
            // The taker matches against the opposite side's book, and any unfilled ROD remainder
            // rests on its own side.
            switch (order.Direction)
            {
                case EDirection.Buy:
                    return MatchOrder(order, SellBook, BuyBook);

                case EDirection.Sell:
                    return MatchOrder(order, BuyBook, SellBook);
            }

            throw new ArgumentException("Invalid direction");
        }

        /// <summary>
        /// 撮合一張委託單
        /// </summary>
        /// <param name="takerOrder"></param>
        /// <param name="makerBook"></param>
        /// <param name="homeBook"></param>
        /// <returns></returns>
        private MatchResult MatchOrder(NewOrder takerOrder, OrderBook makerBook, OrderBook homeBook)
        {
            var result = new MatchResult(takerOrder);

            // A FOK order that CanFillAll says cannot be filled completely gets an empty result
            // and is left untouched; the match thread then cancels its pending quantity.
            if (takerOrder.OrdTIF == ETimeInForce.FOK && !CanFillAll(takerOrder, makerBook))
                return result;

            while (true)
            {
                // Orders from the taker's own account are skipped, so an account never trades
                // against itself here; the first other-account order in the book's own ordering is
                // the candidate.
                var makerOrder = makerBook.FirstOrDefault(b => b.Account != takerOrder.Account);

                if (makerOrder == null)
                {
                    break;
                }

                // Stop-limit orders price like limit orders; any other type is treated as carrying
                // no usable price.
                bool takerLimit = takerOrder.OrdType == EOrderType.Limit || takerOrder.OrdType == EOrderType.StopLimit;
                bool makerLimit = makerOrder.OrdType == EOrderType.Limit || makerOrder.OrdType == EOrderType.StopLimit;

                //check Limit and price
                if (takerOrder.Direction == EDirection.Buy && takerLimit && makerLimit && takerOrder.Price < makerOrder.Price)
                {
                    // Example: a buy limit at 99 against a resting sell limit at 100 does not
                    // cross, so matching stops; the sell case mirrors this.
                    break;
                }
                else if (takerOrder.Direction == EDirection.Sell && takerLimit && makerLimit && takerOrder.Price > makerOrder.Price)
                {
                    break;
                }

                decimal tradePrice;

                if (takerLimit && makerLimit)
                {
                    // When both orders carry prices, the older order's price wins. For example, a
                    // resting sell at 100 entered before a buy at 102 trades at 100.
                    if (makerOrder.OrderTime < takerOrder.OrderTime)
											tradePrice = makerOrder.Price;
										else if (takerOrder.OrderTime < makerOrder.OrderTime)
											tradePrice = takerOrder.Price;
										else
										{
											// For equal order times, the lower ID decides whose
											// price is used.
											if (makerOrder.ID < takerOrder.ID)
												tradePrice = makerOrder.Price;
											else
												tradePrice = takerOrder.Price;
										}
                }
                else if (makerLimit)
                {
                    // A priceless taker trades at the resting order's limit price.
                    tradePrice = makerOrder.Price;
                }
                else if (takerLimit)
                {
                    tradePrice = takerOrder.Price;
                }
                else
                {
                    // Two priceless orders have no price to trade at, so matching ends and the
                    // remainder is handled by time-in-force below.
                    break;
                }

                // Example: a taker with 10 pending against a maker with 4 trades 4; the maker
                // leaves the book and the loop continues with 6 pending.
                uint qty = Math.Min(takerOrder.PendingQty, makerOrder.PendingQty);

                result.AddRecord(tradePrice, qty, makerOrder);

                // Each trade price becomes the latest market price and is queued for the
                // stop-trigger thread, which may push triggered stop orders behind the current
                // request.
                ImportMarketPrice(tradePrice);
                       
                takerOrder.Deal(qty);
                makerOrder.Deal(qty);

                //將成交了的單從 maker 的 book 移除
                if (makerOrder.PendingQty == 0)
                    makerBook.Remove(makerOrder);

                //如果剩餘可成交量為 0 則不進入 book
                if (takerOrder.PendingQty == 0)
                {
                    break;
                }
            }

            //如果剩餘可成交量不為 0 
            if (takerOrder.PendingQty != 0)
            {
                // Only ROD remainders rest in the home book; IOC and FOK remainders are dropped
                // here and cancelled by the match thread.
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
        /// 委託觸發執行緒作業內容
        /// </summary>
        private void Thread_StopOrderTrigger()
        {
            while(true)
            {
                // As with the order queue, a null means no price is waiting and the thread polls
                // again after 10 ms.
                var price = _priceQueue.Dequeue();

                if (price == null)
                {
                    Thread.Sleep(10);
                }
                else
                    TriggerStopOrder(price.Value);
            }
        }

        /// <summary>
        /// 依市價觸發停損委託
        /// </summary>
        /// <param name="price"></param>
        private void TriggerStopOrder(decimal price)
        {
            NewOrder item;

            // Only the front entry is examined on each pass. A stop sell fires when the price is
            // at or below its trigger: with a trigger of 100, a price of 99 enqueues it and 101
            // stops the loop.
            lock (_stopSellLock)
            {
                while ((item = StopSellBook.First()) != null)
                {
                    if (price > item.TriggerPrice)
                    {
                        break;
                    }

                    // If the order queue refuses the order, it stays in the stop book and is
                    // retried on a later price.
                    if (!_orderQueue.ThreadSafeEnqueue(item))
                        break;
                    StopSellBook.Remove(item);
                }
            }

            NewOrder item1;

            lock (_stopBuyLock)
            {
                while ((item1 = StopBuyBook.First()) != null)
                {
                    // A stop buy fires when the price is at or above its trigger; returning ends
                    // the method because the buy side is the last step.
                    if (price < item1.TriggerPrice) return;

                    if (!_orderQueue.ThreadSafeEnqueue(item1))
                        return;
                    StopBuyBook.Remove(item1);
                }
            }
        }

        public override void ImportMarketPrice(decimal price)
        {
            base.ImportMarketPrice(price);

            // The base class records the price first; the trigger thread sees it only if this
            // enqueue succeeds.
            _priceQueue.ThreadSafeEnqueue(price);
        }

        public override void NewOrder(string origKey, string account, string symbol, EOrderType ordType, EDirection direction, ETimeInForce tif, uint qty, decimal price, decimal triggerPrice = 0)
        {
            var order = new NewOrder(account, symbol, ordType, direction, tif, qty, price, triggerPrice);

            // The acknowledgement is sent before placement, so it always precedes the order or
            // reject reply for the same order.
            OnAckReply(order, origKey);

            bool result = false;

            switch (order.OrdType)
            {
                case EOrderType.Stop:
                case EOrderType.StopLimit:
                    // Stop orders are not matched on entry; they wait in the stop book of their
                    // direction until a market price triggers them.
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

                    result = true;
                    break;

                default:
                    // Every other order type is matched later by the match thread, so acceptance
                    // here only means it was queued.
                    result = _orderQueue.ThreadSafeEnqueue(order);
                    break;
            }

            // A successful placement gets an order reply; a refused enqueue is rejected with a
            // full-queue message.
            if (result)
                OnOrderReply(order);
            else
                OnRejectReply(order.OrderID, "佇列已滿");
        }

        public override void ModifyOrder(string sendKey, string orderNo, uint newQty, decimal newPrice, decimal newTriggerPrice = 0)
        {
            var order = new ModifyOrder(orderNo, newQty, newPrice, newTriggerPrice);

            OnAckReply(order, sendKey);

            // Only queuing happens here; the modify result, or the original not being found, is
            // reported later by the match thread.
            var result = _orderQueue.ThreadSafeEnqueue(order);

            if (!result)
                OnRejectReply(order.OrderID, "佇列已滿");
        }

        public override void CancelOrder(string sendKey, string origOrderKey)
        {
            var order = new CancelOrder(origOrderKey);

            OnAckReply(order, sendKey);

            // As with modify, the cancel outcome is reported asynchronously by the match thread
            // once it processes this request.
            var result = _orderQueue.ThreadSafeEnqueue(order);

            if (!result)
                OnRejectReply(order.OrderID, "佇列已滿");
        }
    }
}
