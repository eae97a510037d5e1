/*
 * Runs a per-symbol order matching engine on two background threads. Public calls (NewOrder,
 * ModifyOrder, CancelOrder) ack each request, then either put stop orders straight into a stop
 * book or push orders, modifies and cancels onto a bounded order queue. The match thread drains
 * that queue in order, matches new orders against the opposite book, books ROD remainders, and
 * handles cancels and modifies by searching the four books. Every fill price passes through
 * ImportMarketPrice to a price queue. The trigger thread drains that queue and moves crossed stop
 * orders back onto the order queue for matching.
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
    class PairedEngine : AMatchEngine
    {

        #region Singleton
        /// <summary>
        /// _LOCK serializes engine creation only; the per-symbol map is read without it.
        /// </summary>
        static object _LOCK = new object();
        static IDictionary<string, PairedEngine> _ENGINES = new ConcurrentDictionary<string, PairedEngine>();

        /// <summary>
        /// Creates one engine per symbol on first request. The unlocked lookup is safe alongside an
        /// Add made under the lock, as the dictionary is concurrent.
        /// </summary>
        public static PairedEngine GetInstance(string symbol)
        {
            PairedEngine engine;
            if (!_ENGINES.TryGetValue(symbol, out engine))
            {
                lock (_LOCK)
                {
                    // Second check under the lock: another thread may have created the engine
                    // between the first lookup and taking the lock, and without this check Add
                    // would throw on the duplicate key.
                    if (!_ENGINES.TryGetValue(symbol, out engine))
                    {
                        engine = new PairedEngine(symbol);
                        _ENGINES.Add(symbol, engine);
                    }
                }
            }
            return engine;
        }

        #endregion
        
        /// <summary>
        /// This is the single inbound stream for new, modify and cancel orders and for triggered
        /// stop orders, built with a capacity argument of 2048. Several threads enqueue through
        /// ThreadSafeEnqueue, while only Thread_Match dequeues, and a false return from
        /// ThreadSafeEnqueue is reported as a reject.
        /// </summary>
        private readonly CycleQueue<AOrder> _orderQueue = new CycleQueue<AOrder>(2048);
        /// <summary>
        /// Holds fill prices, produced on the match thread and consumed only by
        /// Thread_StopOrderTrigger; decimal? lets Dequeue return null when there is no item.
        /// </summary>
        private readonly CycleQueue<decimal?> _priceQueue = new CycleQueue<decimal?>(2048);

        private Thread _matchThread;
        private Thread _priceThread;
        //鎖住停損單集合
        private object _stopSellLock = new object();
        /// <summary>
        /// These locks guard changes to StopBuyBook and StopSellBook, which are written from caller
        /// threads, the match thread and the trigger thread; BuyBook and SellBook are only changed
        /// on the match thread.
        /// </summary>
        private object _stopBuyLock = new object();
        #region Order Book

        /// <summary>
        /// Resting limit and market orders, best first: BuyBook by highest price, SellBook by
        /// lowest price, with market orders ahead of limit orders in both.
        /// </summary>
        internal OrderBook BuyBook { get; }
            = new OrderBook(EDirection.Buy, OrderBook.SORT_BUY);
        internal OrderBook SellBook { get; }
            = new OrderBook(EDirection.Sell, OrderBook.SORT_SELL);

        /// <summary>
        /// Waiting stop orders, sorted so the order nearest to triggering comes first: StopBuyBook
        /// by lowest trigger price, StopSellBook by highest.
        /// </summary>
        internal OrderBook StopBuyBook { get; }
            = new OrderBook(EDirection.Buy, OrderBook.SORT_STOP_BUY);
        internal OrderBook StopSellBook { get; }
            = new OrderBook(EDirection.Sell, OrderBook.SORT_STOP_SELL);

        #endregion

        /// <summary>
        /// Both worker threads start here and loop forever; IsBackground lets the process exit
        /// without stopping them.
        /// </summary>
        private PairedEngine(string symbol)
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
        /// Removes the order with the given ID if present and returns whether it was found;
        /// origOrder is null when the result is false. Stop books are locked with the same lock
        /// objects that NewOrder and TriggerStopOrder use, while the limit books are locked on
        /// themselves.
        /// </summary>
        private bool FindAndRemoveFromOrderBook(string orderID, OrderBook book, out NewOrder origOrder)
        {
            lock (book == StopBuyBook ? _stopBuyLock : book == StopSellBook ? _stopSellLock : book)
            {
                origOrder = book.Find(orderID);
                bool has = origOrder != null;

                if (has)
                {
                    book.Remove(origOrder);
                }

                return has;
            }
        }

        /// <summary>
        /// As the only consumer of _orderQueue, this loop applies matches, cancels and modifies one
        /// at a time in the order they were enqueued.
        /// </summary>
        protected virtual void Thread_Match()
        {
            while (true)
            {
                var o = _orderQueue.Dequeue();
                //如果是null，休息
                if (o == null)
                {
                    Thread.Sleep(10);
                }
                else
                {
                    //新單
                    if (o is NewOrder)
                    {
                        try
                        {
                            //撮合，撮合結果為撮合記錄集合
                            foreach (MatchRecord record in MatchOrder((o as NewOrder)).Records)
                            {
                                // Each record is reported twice, once for the taker and once for
                                // the maker, at the same price and quantity.
                                NewOrder tkOrder = record.TakerOrder;
                                OnDealReply(tkOrder, record.Price, record.Qty);

                                NewOrder mkOrder = record.MakerOrder;
                                OnDealReply(mkOrder, record.Price, record.Qty);
                            }

                            // After the fills are reported, any unfilled rest of an IOC or FOK
                            // order is cancelled. MatchOrder never books IOC or FOK orders.
                            if ((o.OrdTIF == ETimeInForce.IOC || o.OrdTIF == ETimeInForce.FOK) && o.PendingQty > 0)
                            {
                                // An FOK order rejected by CanFillAll still has its whole arrival
                                // quantity pending, so it is cancelled in full here.
                                OnCancelReply(o.OrderID, o.Qty, o.PendingQty, "IOC退單");
                            }
                        }
                        catch (ArgumentException e)
                        {
                            // Catches ArgumentException thrown by MatchOrder for an unknown
                            // direction or TIF, or by a book Add with a duplicate key, and turns
                            // it into a reject of the order.
                            OnRejectReply(o.OrderID, "委託參數錯誤: " + e.Message);
                        }
                    }
                    //刪單
                    else if (o is CancelOrder)
                    {
                        var co = o as CancelOrder;

                        NewOrder origOrder;
                        // The books are searched in this order and || stops at the first hit, so
                        // origOrder comes from the book that held it.
                        if (FindAndRemoveFromOrderBook(co.OrigOrderID, BuyBook, out origOrder) ||
                        //找委託簿
                            FindAndRemoveFromOrderBook(co.OrigOrderID, SellBook, out origOrder) ||
                        //找停損
                            FindAndRemoveFromOrderBook(co.OrigOrderID, StopBuyBook, out origOrder) ||
                            FindAndRemoveFromOrderBook(co.OrigOrderID, StopSellBook, out origOrder))
                        {
                            //把舊單改成失敗狀態
                            uint cancelQty = origOrder.PendingQty;
                            // cancelQty is read before this call, so the reply reports the
                            // quantity that was still open whatever Cancel() does to the order.
                            origOrder.Cancel();

                            if (cancelQty > 0)
                            {
                                //不知道為什麼，但照紀錄表回報
                                OnCancelReply(origOrder.OrderID, origOrder.Qty, cancelQty, "委託刪單完成，刪單單號" + co.OrderID);
                            }
                            else
                            {
                                // Reached when the found order had no open quantity; it has still
                                // been removed from its book and cancelled above.
                                OnRejectReply(co.OrderID, "委託刪單失敗，無可刪單量");
                            }
                        }
                        else
                        {
                            // IOC, FOK and fully filled orders are never left in a book, so
                            // cancelling them ends here.
                            OnRejectReply(co.OrderID, "委託刪單失敗，找不到此委託" + co.OrigOrderID);
                        }
                    }
                    else if (o is ModifyOrder)
                    {
                        var mo = o as ModifyOrder;

                        NewOrder origOrder;
                        OrderBook origBook;
                        // Each operand assigns origBook before its search, so after the first hit
                        // origBook names the book that held the order.
                        if (FindAndRemoveFromOrderBook(mo.OrigOrderID, origBook = BuyBook, out origOrder) ||
                        //找委託簿
                            FindAndRemoveFromOrderBook(mo.OrigOrderID, origBook = SellBook, out origOrder) ||
                        //找停損
                            FindAndRemoveFromOrderBook(mo.OrigOrderID, origBook = StopBuyBook, out origOrder) ||
                            FindAndRemoveFromOrderBook(mo.OrigOrderID, origBook = StopSellBook, out origOrder))
                        {
                            // The modify cancels the old order and places a new order with a new
                            // ID: stop orders go back to their stop book, others are queued. If the
                            // queue is full, the old order is put back in its book.
                            NewOrder modifyOrder = new NewOrder(origOrder.Account, origOrder.SymbolName, origOrder.OrdType, origOrder.Direction, origOrder.OrdTIF, mo.Qty, mo.Price, mo.TriggerPrice);

                            bool ok;
                            // A stop order's replacement goes straight into the same stop book
                            // under its lock and cannot fail; Limit and Market replacements go
                            // through the queue, so the new price is matched against the opposite
                            // side like a fresh order.
                            if (origBook == StopBuyBook || origBook == StopSellBook)
                            {
                                lock (origBook == StopBuyBook ? _stopBuyLock : _stopSellLock)
                                {
                                    origBook.Add(modifyOrder);
                                }
                                ok = true;
                            }
                            else
                            {
                                ok = _orderQueue.ThreadSafeEnqueue(modifyOrder);
                            }

                            //成功修改
                            if (ok)
                            {
                                origOrder.Cancel();
                                OnModifyReply(mo.OrderID, origOrder.OrderID, modifyOrder.OrderID, mo.Account, mo.SymbolName, mo.Qty, mo.Price, mo.TriggerPrice);
                            }
                            else
                            //失敗，佇列已滿
                            {
                                // The old order goes back into the book it came from and is not
                                // cancelled.
                                origBook.Add(origOrder);
                                OnRejectReply(mo.OrderID, "委託改單失敗，佇列已滿" + mo.OrigOrderID);
                            }
                        }
                        else
                        {
                            OnRejectReply(mo.OrderID, "委託改單失敗，找不到原始委託" + mo.OrigOrderID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 委託價格若大於目標單則成交，撮合結果為delta
        /// </summary>
        private MatchResult MatchOrder(NewOrder order)
        {
            // A buy matches against SellBook and rests in BuyBook, and a sell does the reverse;
            // any other direction throws, which Thread_Match turns into a reject.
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
        /// Fills takerOrder against makerBook, best maker first, records each fill in the result
        /// and leaves any ROD remainder in homeBook; both orders' quantities are updated in place
        /// through Deal().
        /// </summary>
        private MatchResult MatchOrder(NewOrder takerOrder, OrderBook makerBook, OrderBook homeBook)
        {
            //成交紀錄
            MatchResult res = new MatchResult(takerOrder);

            // When CanFillAll says the book cannot cover an FOK order, an empty result is returned
            // before any order or book is touched.
            if (takerOrder.OrdTIF == ETimeInForce.FOK && !CanFillAll(takerOrder, makerBook))
            {
                return res;
            }

            // Each pass takes the first maker in book order from a different account, so orders of
            // the taker's own account are skipped and never traded against.
            while (true)
            {
                //撮合對象
                NewOrder makerOrder = makerBook.FirstOrDefault(b => { return b.Account != takerOrder.Account; });

                //如果沒人交易，結束撮合
                if (makerOrder == null)
                {
                    break;
                }
                //如果有人交易，但配對成功就無法交易
                else
                {
                    //如果是不同人
                    //雙方都是限價單
                    bool takerLimit = (takerOrder.OrdType == EOrderType.Limit || takerOrder.OrdType == EOrderType.StopLimit);
                    bool makerLimit = (makerOrder.OrdType == EOrderType.Limit || makerOrder.OrdType == EOrderType.StopLimit);

                    //限價單因委託簿供應量不足沒有成交
                    if ((takerOrder.Direction == EDirection.Buy) //買限價
                    && (takerLimit && makerLimit)//雙方都有價且
                    && takerOrder.Price < makerOrder.Price       //自己出價比較低
                    || (takerOrder.Direction == EDirection.Sell)//賣限價
                    && (takerLimit && makerLimit)//雙方都有價且
                    && takerOrder.Price > makerOrder.Price       //自己出價比較高
                        )
                    {
                        // Because the book is sorted best price first, once the best eligible
                        // limit maker is priced beyond a limit taker, no later maker can trade
                        // either. Example: a buy at 100 against a best ask of 101 stops here.
                        break;
                    }

                    //成交價以先上架的一方為準
                    //一樣是限價單
                    decimal execPrice;

                    if (takerLimit && makerLimit)
                    {
                        // Between two limit orders the older order's price wins, and the lower ID
                        // breaks a time tie. Example: a sell at 100 resting from earlier meets a
                        // new buy at 105, so they trade at 100.
                        if (makerOrder.OrderTime < takerOrder.OrderTime)
                        {
                            //maker先上架,取maker
                            execPrice = makerOrder.Price;
                        }
                        else if (takerOrder.OrderTime < makerOrder.OrderTime)
                        {
                            //taker先上架,取taker
                            execPrice = takerOrder.Price;
                        }
                        else if (makerOrder.ID < takerOrder.ID)
                        {
                            //兩個Order時間相同，取ID較小者
                            execPrice = makerOrder.Price;
                        }
                        else
                        {
                            execPrice = takerOrder.Price;
                        }
                    }
                    //給予市價方最佳成交價格
                    else if (makerLimit && ! takerLimit)
                    {
                        execPrice = makerOrder.Price;
                    }
                    else if ( ! makerLimit && takerLimit)
                    { 
                        execPrice = takerOrder.Price;
                    }
                    else
                    {
                        // Two market orders have no price to trade at, so matching ends here even
                        // if limit makers sit behind this one in the book.
                        break;
                    }

                    //以對手交易數量為主，大box拆小box或小box裝大box或等量等價交易
                    //交易量
                    uint execQty = Math.Min(takerOrder.PendingQty, makerOrder.PendingQty);

                    //新增交易紀錄
                    res.AddRecord(execPrice, execQty, makerOrder);

                    //毎一次交易成功則是更新市場價格執行條件委託單判斷
                    ImportMarketPrice(execPrice);

                    //成交量，要把掛在市場上與交易的委託單狀態更新
                    takerOrder.Deal(execQty);
                    // Example: taker pending 10 and maker pending 4 give execQty 4; the maker
                    // drops to 0 and is removed, and the loop continues with the taker at 6.
                    makerOrder.Deal(execQty);

                    //成交後刪除已經成交的委託單
                    if (makerOrder.PendingQty == 0)
                    {
                        // Removing a filled maker is required: left in the book, it would be
                        // picked again with PendingQty 0, giving execQty 0 and a loop that never
                        // ends.
                        makerBook.Remove(makerOrder);
                    }
                    //當自動交易刪除為0結束交易
                    if (takerOrder.PendingQty == 0)
                    {
                        break;
                    }
                }
            }

            //未成交量的話
            if (takerOrder.PendingQty != 0)
            {
                switch (takerOrder.OrdTIF)
                {
                    //immediate or cancel即時成交
                    case ETimeInForce.IOC:
                        break;
                    //沒有全成立刻刪除
                    case ETimeInForce.FOK:
                        // An FOK order reaches here only when nothing was filled, and the
                        // order is not booked.
                        break;
                    //當日有效則掛到交易簿,now以外都可能在交易簿
                    case ETimeInForce.ROD:
                        // Only ROD remainders rest in the book, where they later act as makers for
                        // orders from the other side.
                        homeBook.Add(takerOrder);
                        break;
                    default:
                        throw new ArgumentException("Invalid TIF");
                }
            }
            //之交易完成的撮合
            return res;
        }

        /// <summary>
        /// Dry run of the matching loop: walks makers from other accounts in book order, stops at
        /// the same price and market-to-market limits that MatchOrder uses, and returns true once
        /// their open quantity adds up to the taker's. The sum is a ulong, so adding many uint
        /// quantities cannot overflow. Example: a buy limit of 10 at 100 against asks of 4 at 99, 5
        /// at 100 and 3 at 101 reaches 9, then stops at 101 and returns false.
        /// </summary>
        private bool CanFillAll(NewOrder takerOrder, OrderBook makerBook)
        {
            bool takerLimit = (takerOrder.OrdType == EOrderType.Limit || takerOrder.OrdType == EOrderType.StopLimit);
            ulong avail = 0;
            foreach (NewOrder makerOrder in makerBook.Where(b => b.Account != takerOrder.Account))
            {
                bool makerLimit = (makerOrder.OrdType == EOrderType.Limit || makerOrder.OrdType == EOrderType.StopLimit);
                if (takerLimit && makerLimit
                    && (takerOrder.Direction == EDirection.Buy ? takerOrder.Price < makerOrder.Price : takerOrder.Price > makerOrder.Price))
                {
                    break;
                }
                if (!takerLimit && !makerLimit)
                {
                    break;
                }
                avail += makerOrder.PendingQty;
                if (avail >= takerOrder.PendingQty)
                {
                    return true;
                }
            }
            // Also returned for an empty book or one holding only the taker's own orders.
            return false;
        }

        #region 執行條件委託處理

        /// <summary>
        /// Runs TriggerStopOrder once per fill price, in the order the prices were queued, and
        /// polls again after 10 ms when Dequeue gives null.
        /// </summary>
        private void Thread_StopOrderTrigger()
        {
            while (true)
            {
                var price = _priceQueue.Dequeue();
                //如果是null，休息
                if (price == null)
                {
                    Thread.Sleep(10);
                }
                else
                {
                    TriggerStopOrder(price.Value);
                }
            }
        }
        /// <summary>
        /// 執行條件委託新驅動投入佇列
        /// </summary>
        private void TriggerStopOrder(decimal price)
        {

            // StopSellBook's first order has the highest trigger, so orders are released one at a
            // time while the price is at or below their trigger. Example: triggers of 98 and 95
            // with a price of 96 release the 98 order and stop at 95.
            NewOrder stopSellOrder;
            //第一個
            while ((stopSellOrder = StopSellBook.First()) != null)
            {
                //當目前市場價格小於第一個市場價格
                if (price <= stopSellOrder.TriggerPrice)
                {
                    //引動停損賣單成為正式委託SEll
                    if (!_orderQueue.ThreadSafeEnqueue(stopSellOrder))
                    {
                        // The order is enqueued before it is removed, so when the queue is full it
                        // stays in the stop book and is checked again at the next price.
                        break;
                    }
                    lock (_stopSellLock)
                    {
                        StopSellBook.Remove(stopSellOrder);
                    }
                    continue; // Recheck
                }
                break;
            }

            NewOrder stopBuyOrder;
            // StopBuyBook's first order has the lowest trigger and is released while the price is
            // at or above it. Example: triggers of 102 and 105 with a price of 103 release only
            // the 102 order.
            while ((stopBuyOrder = StopBuyBook.First()) != null)
            {
                if (price >= stopBuyOrder.TriggerPrice)
                {
                    if (!_orderQueue.ThreadSafeEnqueue(stopBuyOrder))
                    {
                        break;
                    }
                    lock (_stopBuyLock)
                    {
                        StopBuyBook.Remove(stopBuyOrder);
                    }
                    continue; // Recheck
                }
                break;
            }
        }

        #endregion

        #region 資料進出口處理
        /// <summary>
        /// 市場當前價格
        /// </summary>
        public override void ImportMarketPrice(decimal price)
        {
            // MatchOrder calls this on every fill; the price is also queued so that stop orders
            // are checked on the trigger thread, not inside the matching loop.
            base.ImportMarketPrice(price);

            //市場朝新交易
            _priceQueue.ThreadSafeEnqueue(price);
        }


        /// <summary>
        /// The order is acked before it is routed, so a reject can follow the ack. Stop orders go
        /// straight to a stop book and are never rejected here; Limit and Market orders are queued
        /// and rejected only when the queue refuses them.
        /// </summary>
        public override void NewOrder(string origKey, string account, string symbol, EOrderType ordType, EDirection direction, ETimeInForce tif, uint qty, decimal price, decimal triggerPrice = 0)
        {
            //新增市場掛單
            NewOrder order = new NewOrder(account, symbol, ordType, direction, tif, qty, price, triggerPrice);

            OnAckReply(order, origKey);

            // ok stays false for any order type not listed below, and that order is then rejected.
            bool ok = false;

            switch (order.OrdType)
            {
                case EOrderType.StopLimit:
                case EOrderType.StopMarket:

                    //依買超停損和賣超停損把新增的單放到對應的停損委託簿位置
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
                    ok = true;
                    break;

                case EOrderType.Limit:
                case EOrderType.Market:
                    ok = _orderQueue.ThreadSafeEnqueue(order);
                    break;
            }
            //成功
            if (ok)
            {
                // For a stop order this reply means it is waiting in a stop book; for other orders
                // it means queued, not yet matched.
                OnOrderReply(order);
            }
            //失敗
            else
            {
                OnRejectReply(order.OrderID, "佇列已滿");
            }
        }

        /// <summary>
        /// Only queues the request; the search for the original order and the replacement happen
        /// later on the match thread, so a missing original shows up as a reject from Thread_Match.
        /// </summary>
        public override void ModifyOrder(string sendKey, string orderNo, uint newQty, decimal newPrice, decimal newTriggerPrice = 0)
        {
            ModifyOrder order = new ModifyOrder(orderNo, newQty, newPrice, newTriggerPrice);

            OnAckReply(order, sendKey);

            if (!_orderQueue.ThreadSafeEnqueue(order))
            {
                OnRejectReply(order.OrderID, "佇列已滿");
            }
        }

        /// <summary>
        /// As with ModifyOrder, the lookup of the original order waits until the match thread
        /// reaches this request, after every item queued before it.
        /// </summary>
        public override void CancelOrder(string sendKey, string origOrderKey)
        {
            CancelOrder co = new CancelOrder(origOrderKey);

            OnAckReply(co, sendKey);

            if (!_orderQueue.ThreadSafeEnqueue(co))
            {
                OnRejectReply(co.OrderID, "佇列已滿");
            }
        }
        #endregion
    }
}
