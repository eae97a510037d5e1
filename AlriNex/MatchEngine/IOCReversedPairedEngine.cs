/*
 * Runs one engine per symbol that matches each incoming order against the opposite side's book,
 * and only against makers from a different account. Client calls build order objects, send an ack
 * and put them on a bounded queue. A background matching thread takes them off one at a time and
 * matches, cancels or modifies them. Each fill is fed back as a market price into a second queue,
 * where a trigger thread moves stop and stop-limit orders out of their stop books into the order
 * queue once that price reaches them. IOC and FOK remainders are cancelled, ROD remainders rest in
 * the taker's own book, and the stop books are shared across threads under per-book locks.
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
    /// <summary>
    /// 撮合引擎 #3
    /// 
    /// IOC 一律刪單，限制對手方需為不同 account
    /// 市價、觸價單 比照 １--１ 撮合
    /// 
    /// </summary>
    class IOCReversedPairedEngine : AMatchEngine
    {
        #region Singleton

        /// <summary>
        /// Guards every lookup, so two threads asking for a new symbol end up sharing one engine.
        /// </summary>
        private static object _LOCK = new object();
        /// <summary>
        /// Engines are created on first request and are never removed. This is a plain Dictionary,
        /// so every read and write goes through _LOCK.
        /// </summary>
        private static IDictionary<string, IOCReversedPairedEngine> _ENGINES = new Dictionary<string, IOCReversedPairedEngine>();
        public static IOCReversedPairedEngine GetInstance(string symbol)
        {
            IOCReversedPairedEngine _instance;
            lock (_LOCK)
            {
                // The check and the add sit under one lock, so the constructor and its two threads
                // run only once per symbol.
                if (!_ENGINES.TryGetValue(symbol, out _instance))
                {
                    _instance = new IOCReversedPairedEngine(symbol);
                    _ENGINES.Add(symbol, _instance);
                }
            }
            return _instance;
        }

        #endregion Singleton

        #region Eigen/Attribute/Member
        /// <summary>
        /// 買單簿
        /// </summary>
        internal OrderBook BuyBook { get; } = new OrderBook(EDirection.Buy, OrderBook.SORT_BUY);
        /// <summary>
        /// 賣單簿
        /// </summary>
        internal OrderBook SellBook { get; } = new OrderBook(EDirection.Sell, OrderBook.SORT_SELL);
        /// <summary>
        /// 買停損簿
        /// </summary>
        internal OrderBook StopBuyBook { get; } = new OrderBook(EDirection.Buy, OrderBook.SORT_STOP_BUY);
        /// <summary>
        /// 賣停損簿
        /// </summary>
        internal OrderBook StopSellBook { get; } = new OrderBook(EDirection.Sell, OrderBook.SORT_STOP_SELL);
        /// <summary>
        /// 委託佇列
        /// </summary>
        private readonly CycleQueue<AOrder> _orderQueue = new CycleQueue<AOrder>(2048);
        /// <summary>
        /// 市價觸發價格佇列
        /// </summary>
        private readonly CycleQueue<decimal?> _priceQueue = new CycleQueue<decimal?>(2048);
        /// <summary>
        /// 撮合執行緒
        /// </summary>
        private Thread _matchThread;
        /// <summary>
        ///  觸價單市價觸發執行緒
        /// </summary>
        private Thread _priceThread;
        /// <summary>
        ///  賣停損簿 lock object
        /// </summary>
        private object _stopSellLock = new object();
        /// <summary>
        ///  買停損簿 lock object
        /// </summary>
        private object _stopBuyLock = new object();

        #endregion Eigen/Attribute/Member

        #region Constructors

        /// <summary>
        /// Field initializers run before this body, so the books and both queues exist before the
        /// two polling threads start.
        /// </summary>
        private IOCReversedPairedEngine(string symbol) : base(symbol, EMatchMode.Paired)
        {
            // initial engine thread
            _matchThread = new Thread(Thread_Match);
            _matchThread.IsBackground = true;
            _matchThread.Start();
            _priceThread = new Thread(Thread_StopOrderTrigger);
            _priceThread.IsBackground = true;
            _priceThread.Start();
        }
        #endregion

        /// <summary>
        /// 同步檢查且刪除
        /// </summary>
        private bool FindAndRemoveFromOrderBook(string orderID, OrderBook book, out NewOrder origOrder) {
            // The stop books take the locks that NewOrder and TriggerStopOrder use; the other
            // books are only changed by the matching thread.
            lock (book == StopBuyBook ? _stopBuyLock : book == StopSellBook ? _stopSellLock : book) {
                // A null from Find means the ID is not in this book, and the caller moves on to
                // the next book.
                origOrder = book.Find(orderID);
                var rt = origOrder != null;
                if (rt) {
                    book.Remove(origOrder);
                }
                return rt;
            }
        }

        #region Thread & Function

        /// <summary>
        /// Thread loop for deal
        /// </summary>
        protected virtual void Thread_Match()
        {
            // The loop has no exit condition. The thread is marked background, so it does not keep
            // the process alive.
            while (true)
            {
                // A null from Dequeue is treated as an empty queue, and the thread polls again
                // after a 10 ms sleep.
                AOrder order = _orderQueue.Dequeue();
                if (order == null)
                {
                    System.Threading.Thread.Sleep(10);
                    continue;
                }

                if (order is NewOrder)
                {
                    #region NewOrder
                    try
                    {
                        // MatchOrder both trades and, for ROD, books the remainder, so afterwards
                        // PendingQty is the unfilled amount.
                        MatchResult result = MatchOrder((NewOrder)order);

                        // IOC 一律刪單
                        if ((order.OrdTIF == ETimeInForce.IOC || order.OrdTIF == ETimeInForce.FOK) && order.PendingQty > 0)
                        {
                            // An FOK order that could not be filled in full reaches here with
                            // nothing traded, so the whole quantity is cancelled. The cancel reply
                            // is sent before any deal replies for the same order.
                            this.OnCancelReply(order.OrderID, order.Qty, order.PendingQty, "IOC退單");
                        }

                        // Each record produces two deal replies at the same price and quantity,
                        // taker first and then maker.
                        foreach (var rec in result.Records)
                        {
                            // TakerOrder
                            var take = rec.TakerOrder;
                            OnDealReply(take, rec.Price, rec.Qty);
                            // MakerOrder
                            var make = rec.MakerOrder;
                            OnDealReply(make, rec.Price, rec.Qty);
                        }
                        continue;
                    }
                    catch (ArgumentException err)
                    {
                        // Only ArgumentException is caught here. MatchOrder throws it for an
                        // unknown direction or TIF, and the order is then rejected.
                        OnRejectReply(order.OrderID, "委託參數錯誤: " + err.Message);
                        continue;
                    }
                    #endregion NewOrder
                }

                if (order is CancelOrder)
                {
                    #region CancelOrder
                    CancelOrder cancelOrder = order as CancelOrder;
                    NewOrder origOrder;
                    // The books are searched in this order: buy, sell, stop buy, stop sell.
                    // Short-circuiting stops at the first hit, so origOrder comes from the book
                    // that matched.
                    if (FindAndRemoveFromOrderBook(cancelOrder.OrigOrderID, BuyBook, out origOrder)
                        || FindAndRemoveFromOrderBook(cancelOrder.OrigOrderID, SellBook, out origOrder)
                        || FindAndRemoveFromOrderBook(cancelOrder.OrigOrderID, StopBuyBook, out origOrder)
                        || FindAndRemoveFromOrderBook(cancelOrder.OrigOrderID, StopSellBook, out origOrder))
                    {
                        // The pending quantity is read before Cancel is called, and that value is
                        // what the cancel reply reports.
                        var cancelQty = origOrder.PendingQty;
                        origOrder.Cancel();

                        if (cancelQty > 0)
                        {
                            OnCancelReply(origOrder.OrderID, origOrder.Qty, cancelQty, "委託刪單完成，刪單單號" + cancelOrder.OrderID);
                        }
                        else
                        {
                            // An order found in a book with no pending quantity is answered as a
                            // failed cancel, not a cancel.
                            OnRejectReply(cancelOrder.OrderID, "委託刪單失敗，無可刪單量");
                        }
                    }
                    else
                    {
                        OnRejectReply(cancelOrder.OrderID, "委託刪單失敗，找不到此委託" + cancelOrder.OrigOrderID);
                    }
                    #endregion CancelOrder
                    continue;
                }

                if (order is ModifyOrder)
                {
                    #region ModifyOrder
                    ModifyOrder ModifyOrder = order as ModifyOrder;
                    NewOrder origOrder;
                    bool fromStopBook = false;
                    // fromStopBook is set only by the last two lookups. If a regular book matches
                    // first, it stays false.
                    if (FindAndRemoveFromOrderBook(ModifyOrder.OrigOrderID, BuyBook, out origOrder)
                        || FindAndRemoveFromOrderBook(ModifyOrder.OrigOrderID, SellBook, out origOrder)
                        || (fromStopBook = FindAndRemoveFromOrderBook(ModifyOrder.OrigOrderID, StopBuyBook, out origOrder))
                        || (fromStopBook = FindAndRemoveFromOrderBook(ModifyOrder.OrigOrderID, StopSellBook, out origOrder)))
                    {
                        // The original is cancelled and the replacement gets a new OrderID; the
                        // reply links the old and new IDs so the client can follow the order.
                        // 重製一筆新的 NewOrder
                        NewOrder newOrder = new NewOrder(
                            origOrder.Account, origOrder.SymbolName, origOrder.OrdType, origOrder.Direction, 
                            origOrder.OrdTIF, ModifyOrder.Qty, ModifyOrder.Price, ModifyOrder.TriggerPrice);
                        // An untriggered stop goes back to its stop book; otherwise the locking
                        // enqueue is used, as client threads enqueue at the same time, and the
                        // replacement is matched again later as a fresh order.
                        bool queued;
                        if (fromStopBook)
                        {
                            // The replacement has the original's direction, so it goes back into
                            // the same stop book the original came from, under that book's lock.
                            lock (newOrder.Direction == EDirection.Buy ? _stopBuyLock : _stopSellLock)
                            {
                                (newOrder.Direction == EDirection.Buy ? StopBuyBook : StopSellBook).Add(newOrder);
                            }
                            // Adding to a stop book cannot be refused, so this path always counts
                            // as queued.
                            queued = true;
                        }
                        else
                            queued = _orderQueue.ThreadSafeEnqueue(newOrder);
                        if (queued)
                        {
                            // The original is cancelled only after its replacement has been
                            // placed, so a refused replacement leaves the original usable.
                            origOrder.Cancel();  // 做刪單動作
                            OnModifyReply(ModifyOrder.OrderID, origOrder.OrderID, newOrder.OrderID, ModifyOrder.Account, ModifyOrder.SymbolName, ModifyOrder.Qty, ModifyOrder.Price, ModifyOrder.TriggerPrice);
                        }
                        else
                        {
                            // Only a queued order can be refused, so the original goes back to
                            // its own side's book, keeping its time priority.
                            (origOrder.Direction == EDirection.Buy ? BuyBook : SellBook).Add(origOrder);
                            // The reject carries the original order ID so the client can tell
                            // which modify failed.
                            OnRejectReply(ModifyOrder.OrderID, "委託改單失敗，佇列已滿" + ModifyOrder.OrigOrderID);
                        }
                    }
                    else
                    {
                        OnRejectReply(ModifyOrder.OrderID, "委託改單失敗，找不到原始委託" + ModifyOrder.OrigOrderID);
                    }
                    #endregion ModifyOrder
                    continue;
                }
            }
        }

        /// <summary>
        /// 撮合：市價、限價、停損、觸價
        /// </summary>
        /// <param name="order">需撮合單</param>
        /// <returns>撮合結果</returns>
        private MatchResult MatchOrder(NewOrder order)
        {
            // A buy takes liquidity from SellBook and rests in BuyBook, and a sell does the
            // reverse.
            switch (order.Direction)
            {
                case EDirection.Buy:
                    return MatchOrder(order, SellBook, BuyBook);
                case EDirection.Sell:
                    return MatchOrder(order, BuyBook, SellBook);
                default:
                    // Any other direction throws, and the matching thread turns that into a reject
                    // reply.
                    throw new ArgumentException("Invalid direction");
            }
        }

        private MatchResult MatchOrder(NewOrder takerOrder, OrderBook makerBook, OrderBook homeBook)
        {
            // The result starts with the taker and no records. An early return below yields this
            // empty result.
            MatchResult result = new MatchResult(takerOrder);
            // Only the makers MatchOrder would take: an unpriced taker skips unpriced makers.
            bool takerIsPriced = takerOrder.OrdType == EOrderType.Limit || takerOrder.OrdType == EOrderType.StopLimit;
            // For FOK, CanFillAll decides up front. When it returns false, nothing trades and
            // nothing is booked, and the matching thread then cancels the full quantity.
            if (takerOrder.OrdTIF == ETimeInForce.FOK
                && !CanFillAll(takerOrder, makerBook.Where(b => takerIsPriced || b.OrdType == EOrderType.Limit || b.OrdType == EOrderType.StopLimit)))
                return result;

            while (true)
            {
                bool tkLmt = (takerOrder.OrdType == EOrderType.Limit || takerOrder.OrdType == EOrderType.StopLimit);  // is taker a `price` order
                // The first eligible maker in book order is taken, skipping the taker's own
                // account. When the taker is unpriced, only priced makers pass the filter, so at
                // least one side of every pair has a price.
                NewOrder makerOrder = makerBook.Where(b => b.Account != takerOrder.Account
                    && (tkLmt || b.OrdType == EOrderType.Limit || b.OrdType == EOrderType.StopLimit)).FirstOrDefault();
                if (makerOrder == null) { break; }  // 對手簿為空值，不可撮合

                bool mkLmt = (makerOrder.OrdType == EOrderType.Limit || makerOrder.OrdType == EOrderType.StopLimit);  // is maker a `price` order
                // Matching stops at the first eligible maker whose price does not cross. For
                // example, a buy limit at 100 against an ask of 101 ends the loop.
                if (
                    (takerOrder.Direction == EDirection.Buy && tkLmt && mkLmt && takerOrder.Price < makerOrder.Price) ||
                    (takerOrder.Direction == EDirection.Sell && tkLmt && mkLmt && takerOrder.Price > makerOrder.Price))
                {
                    break; // 有價格類型委託，應已立即撮合
                }

                decimal matchPrice;
                if (tkLmt && mkLmt)  // 都是限價、停損限價
                {
                    // The older order's price wins. A maker resting at 99 that is older than a buy
                    // taker at 100 trades at 99. Equal times fall back to the lower ID.
                    if (makerOrder.OrderTime < takerOrder.OrderTime)
                    {
                        matchPrice = makerOrder.Price;
                    }
                    else if (takerOrder.OrderTime < makerOrder.OrderTime)
                    {
                        matchPrice = takerOrder.Price;
                    }
                    else
                    {
                        if (makerOrder.ID < takerOrder.ID)
                        {
                            matchPrice = makerOrder.Price;
                        }
                        else
                        {
                            matchPrice = takerOrder.Price;
                        }
                    }
                }
                else if (tkLmt && !mkLmt)  // taker 是限價、停損限價
                {
                    // A priced taker against an unpriced maker trades at the taker's price.
                    matchPrice = takerOrder.Price;
                }
                else if (!tkLmt && mkLmt)  // maker 是限價、停損限價
                {
                    // An unpriced taker trades at the maker's price.
                    matchPrice = makerOrder.Price;
                }
                else // get another one
                {
                    continue;
                }

                // The fill is the smaller of the two pending quantities. With taker 10 and maker
                // 4, the fill is 4, the maker leaves the book, and the taker continues with 6.
                var fillQty = Math.Min(takerOrder.PendingQty, makerOrder.PendingQty);

                result.AddRecord(matchPrice, fillQty, makerOrder);
                // Every fill is published as the market price, which queues it for the stop
                // trigger thread.
                ImportMarketPrice(matchPrice);

                // IOC 撮合流程
                takerOrder.Deal(fillQty);
                makerOrder.Deal(fillQty);
                // A maker with quantity left keeps its place at the front of the book for the next
                // taker.
                if (makerOrder.PendingQty == 0)
                {
                    makerBook.Remove(makerOrder);
                }

                if (takerOrder.PendingQty == 0)
                {
                    // A fully filled taker ends the loop. Otherwise the next eligible maker is
                    // fetched.
                    break;  // IOC 撮合完畢
                }
            }

            // IOC 剩餘直接刪單
            if (takerOrder.PendingQty != 0)
            {
                // An FOK order gets here only when nothing was filled; like IOC it is not booked.
                switch (takerOrder.OrdTIF)
                {
                    // IOC remainders are not booked, and the matching thread then sends their
                    // cancel reply.
                    case ETimeInForce.IOC:
                        break;  // 不 add 簿底
                    case ETimeInForce.FOK:
                        break;  // 不 add 簿底
                    // Only ROD leaves its remainder resting in its own side's book.
                    case ETimeInForce.ROD:
                        homeBook.Add(takerOrder);
                        break;
                    default:
                        // Any other TIF throws, and the matching thread reports it as a parameter
                        // error.
                        throw new ArgumentException("Invalid TIF");
                }
            }

            return result;
        }

        private void Thread_StopOrderTrigger()
        {
            while (true)
            {
                // Each dequeued price is checked against both stop books. Prices come from fills
                // via ImportMarketPrice.
                decimal? buyerTrigger = _priceQueue.Dequeue();

                if (buyerTrigger == null)
                {
                    System.Threading.Thread.Sleep(10);
                    continue;   // 換下一筆
                }

                // A null is treated as an empty price queue, so only real prices reach
                // TriggerStopOrder.
                TriggerStopOrder(buyerTrigger.Value);
            }
        }

        private void TriggerStopOrder(decimal price)
        {
            NewOrder stopOrder;
            lock (_stopSellLock)
            {
                // A sell stop triggers when the price falls to or below its trigger: with trigger
                // 95, a price of 94 sends it on. The loop stops at the first stop that does not
                // trigger, so it relies on the stop book's sort putting the first to trigger at
                // the head.
                while ((stopOrder = StopSellBook.First()) != null)
                {
                    if (price <= stopOrder.TriggerPrice)
                    {
                        // Triggered stops go back through the order queue and are matched by the
                        // matching thread as ordinary orders of the same type; a stop the full
                        // queue refuses stays in its book.
                        if (!this._orderQueue.ThreadSafeEnqueue(stopOrder))
                            break;
                        // The stop leaves its book only after it has been enqueued.
                        this.StopSellBook.Remove(stopOrder);
                    }
                    else
                    {
                        break;
                    }
                }
            }

            lock (_stopBuyLock)
            {
                while ((stopOrder = StopBuyBook.First()) != null)
                {
                    // A buy stop triggers when the price rises to or above its trigger: with
                    // trigger 105, a price of 106 sends it on.
                    if (price >= stopOrder.TriggerPrice)
                    {
                        if (!this._orderQueue.ThreadSafeEnqueue(stopOrder))
                            break;
                        // Removal after a successful enqueue means that a refused stop keeps its
                        // place at the head of the book.
                        this.StopBuyBook.Remove(stopOrder);
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// 市場價格 import
        /// </summary>
        /// <param name="price"></param>
        public override void ImportMarketPrice(decimal price)
        {
            // The price is also queued for the trigger thread. If that queue is full, the return
            // value is ignored and this price triggers nothing.
            base.ImportMarketPrice(price);
            this._priceQueue.ThreadSafeEnqueue(price);
        }

        /// <summary>
        /// New Order entry
        /// </summary>
        /// <param name="account"></param>
        /// <param name="symbol"></param>
        /// <param name="ordType"></param>
        /// <param name="price"></param>
        /// <param name="qty"></param>
        /// <param name="tif"></param>
        /// <param name="direction"></param>
        public override void NewOrder(string origKey, string account, string symbol, EOrderType ordType, EDirection direction, ETimeInForce tif, UInt32 qty, decimal price, decimal triggerPrice = 0)
        {
            // reply ACK
            var newOrder = new NewOrder(account, symbol, ordType, direction, tif, qty, price, triggerPrice);
            // The ack is sent before queueing, so a "queue full" reject can follow an ack for the
            // same order.
            OnAckReply(newOrder, origKey);

            // put into queue
            var isOK = false;
            // Stop types go straight into their stop books and skip matching. They reach
            // MatchOrder only after TriggerStopOrder queues them.
            switch (newOrder.OrdType)
            {
                case EOrderType.Stop:  // fall thru
                case EOrderType.StopLimit:
                    if (newOrder.Direction == EDirection.Buy)
                    {
                        lock (_stopBuyLock)
                        {
                            this.StopBuyBook.Add(newOrder);
                        }
                    }
                    else
                    {
                        lock (_stopSellLock)
                        {
                            this.StopSellBook.Add(newOrder);
                        }
                    }
                    isOK = true;
                    break;
                default:
                    isOK = this._orderQueue.ThreadSafeEnqueue(newOrder);
                    break;
            }
            // reply Order
            if (isOK)
            {
                OnOrderReply(newOrder);
            }
            else
            {
                // A refused order gets a reject after its ack, and no order reply.
                OnRejectReply(newOrder.OrderID, "佇列已滿");
            }
        }

        /// <summary>
        /// 刪單
        /// </summary>
        public override void CancelOrder(string sendKey, string origOrderKey)
        {
            // The cancel carries only the target ID. It is handled in queue order, behind anything
            // enqueued before it.
            var cancelOrder = new CancelOrder(origOrderKey);
            OnAckReply(cancelOrder, sendKey);
            if (!this._orderQueue.ThreadSafeEnqueue(cancelOrder))
            {
                OnRejectReply(cancelOrder.OrderID, "佇列已滿");
            }
        }

        public override void ModifyOrder(string sendKey, string orderNo, uint newQty, decimal newPrice, decimal newTriggerPrice = 0)
        {
            // The modify is likewise applied later by the matching thread, which rebuilds the
            // order from the original's account, type, direction and TIF.
            var ModifyOrder = new ModifyOrder(orderNo, newQty, newPrice, newTriggerPrice);
            OnAckReply(ModifyOrder, sendKey);
            if (!this._orderQueue.ThreadSafeEnqueue(ModifyOrder))
            {
                OnRejectReply(ModifyOrder.OrderID, "佇列已滿");
            }
        }

        #endregion
    }
}
