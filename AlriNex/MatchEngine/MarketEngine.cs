/*
 * Fills orders for one symbol against an imported market price rather than against each other.
 * GetInstance creates one engine per symbol and, on every call, registers it with MockQuote and
 * subscribes the symbol's '|'-separated parts, so quotes arrive through ImportMarketPrice. The
 * matching thread only routes orders. Market orders fill at once at MarketPrice when one is known,
 * while limit orders and stops go into their books. Each imported price is queued for the price
 * thread, which triggers stops and then fills resting orders that the price crosses, always for
 * the full quantity at that price. Four locks guard the four books, because the price thread and
 * the cancel and modify lookups touch them concurrently.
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
    /// 撮合引擎 #1
    /// 
    /// 先counter 立即成交 (引入 市場行情)
    ///    a. 市價單 立即成交
    ///    b. 停損/ 停損限價單 觸發後立即成交
    /// 
    /// 觸價同理(IOC 處理)
    /// 
    /// * 條件單：買賣盤價格如果接近，直到不能部分成交再剩餘掛單
    /// 
    /// </summary>
    class MarketEngine : AMatchEngine
    {
        #region Singleton

        private static object _LOCK = new object();
        /// <summary>
        /// The first lookup runs without the lock. A second lookup inside the lock keeps two
        /// callers from creating two engines for one symbol.
        /// </summary>
        private static IDictionary<string, MarketEngine> _ENGINES = new ConcurrentDictionary<string, MarketEngine>();
        public static MarketEngine GetInstance(string symbol)
        {
            MarketEngine _instance;
            if (!_ENGINES.TryGetValue(symbol, out _instance))
            {
                lock (_LOCK)
                {
                    if (!_ENGINES.TryGetValue(symbol, out _instance))
                    {
                        _instance = new MarketEngine(symbol);
                        _ENGINES.Add(symbol, _instance);
                    }
                }
            }
            // The symbol must split into at least two '|'-separated parts, or indexing
            // symbolInfo[1] throws. An input of "X|Y" subscribes "X" and "Y".
            var symbolInfo = symbol.Split('|');
            var mockQuote = MockQuote.GetInstance();
            // Registration and subscription run on every GetInstance call, not only when the
            // engine is created.
            mockQuote.RegisterMatchEngine(_instance);
            mockQuote.Subscribe(symbolInfo[0], symbolInfo[1]);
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
        /// 撮合執行緒 gate
        /// </summary>
        private bool _matchGate = true;
        /// <summary>
        /// 觸價執行緒 gate
        /// </summary>
        private bool _priceGate = true;
        /// <summary>
        ///  買單簿 lock object
        /// </summary>
        private object _buyLock = new object();
        /// <summary>
        ///  賣單簿 lock object
        /// </summary>
        private object _sellLock = new object();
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
        /// Field initializers run before this body, so the books, queues and locks exist before the
        /// two threads start polling.
        /// </summary>
        private MarketEngine(string symbol) : base(symbol, EMatchMode.Market)
        {
            // initial engine thread
            _matchThread = new Thread(Thread_Match);
            _matchThread.IsBackground = true;
            _matchThread.Start();
            _priceThread = new Thread(Thread_PriceTrigger);
            _priceThread.IsBackground = true;
            _priceThread.Start();
        }

        #endregion

        #region Thread & Function

        /// <summary>
        /// Thread Match on Queue
        /// </summary>
        private void Thread_Match()
        {
            // The loop runs while _matchGate is true, and nothing in this file clears it.
            while (this._matchGate)
            {
                AOrder order = _orderQueue.Dequeue();

                // A null from Dequeue means the queue is empty, and the thread polls again after
                // 10 ms.
                if (order == null)
                {
                    System.Threading.Thread.Sleep(10);
                    continue;
                }

                if (order is NewOrder)
                {
                    NewOrder newOrder = order as NewOrder;
                    // Only these four order types are routed, and no other type gets a reply from
                    // this switch.
                    switch (newOrder.OrdType)
                    {
                        case EOrderType.Market:  // 市價
                            #region
                            if (MarketPrice != null)  // 有市場價
                            {
                                // With a known price, a market order fills its whole Qty at that
                                // price and never enters a book.
                                OnDealReply(newOrder, MarketPrice.Value, newOrder.Qty);
                            }
                            else
                            {
                                if (newOrder.OrdTIF == ETimeInForce.IOC || newOrder.OrdTIF == ETimeInForce.FOK)
                                {
                                    // Without a price, IOC and FOK cancel their entire quantity.
                                    OnCancelReply(newOrder.OrderID, newOrder.Qty, newOrder.Qty, "IOC 退單");
                                }
                                else
                                {
                                    // add 至本方委託簿
                                    if (newOrder.Direction == EDirection.Buy)
                                    {
                                        lock (_buyLock)
                                        {
                                            // A market order resting here is filled by the price
                                            // thread on the next imported price, because that
                                            // sweep fills Market entries regardless of price.
                                            this.BuyBook.Add(newOrder);
                                        }
                                    }
                                    else
                                    {
                                        lock (_sellLock)
                                        {
                                            this.SellBook.Add(newOrder);
                                        }
                                    }
                                }
                            }
                            #endregion
                            break;
                        // Limit orders are never filled on arrival. They wait in their book for
                        // the next imported price.
                        case EOrderType.Limit:  // 限價
                            #region
                            if (newOrder.Direction == EDirection.Buy)
                            {
                                lock (_buyLock)
                                {
                                    this.BuyBook.Add(newOrder);
                                }
                            }
                            else
                            {
                                lock (_sellLock)
                                {
                                    this.SellBook.Add(newOrder);
                                }
                            }
                            #endregion
                            break;
                        // Stops wait in their stop books until Thread_PriceTrigger sees a price
                        // that triggers them.
                        case EOrderType.Stop:  // 停損
                        case EOrderType.StopLimit:  // 停損限價
                            #region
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
                            #endregion
                            break;
                    }
                }

                if (order is CancelOrder)
                {
                    #region
                    CancelOrder cancelOrder = order as CancelOrder;
                    NewOrder origOrder;
                    // The books are searched in this order: buy, sell, stop buy, stop sell. Each
                    // helper takes its own book's lock.
                    if (FindAndRemoveFromBuyOrderBook(cancelOrder.OrigOrderID, out origOrder)
                        || FindAndRemoveFromSellOrderBook(cancelOrder.OrigOrderID, out origOrder)
                        || FindAndRemoveFromStopBuyOrderBook(cancelOrder.OrigOrderID, out origOrder)
                        || FindAndRemoveFromStopSellOrderBook(cancelOrder.OrigOrderID, out origOrder))
                    {
                        var cancelQty = origOrder.PendingQty;
                        origOrder.Cancel();   // 做刪單動作

                        // The pending quantity read before Cancel decides between a cancel reply
                        // and a "nothing left to cancel" reject.
                        if (cancelQty > 0)
                        {
                            OnCancelReply(origOrder.OrderID, origOrder.Qty, cancelQty, "委託刪單完成，刪單單號" + cancelOrder.OrderID);
                        }
                        else
                        {
                            OnRejectReply(cancelOrder.OrderID, "委託刪單失敗，無可刪單量");
                        }
                    }
                    else
                    {
                        OnRejectReply(cancelOrder.OrderID, "委託刪單失敗，找不到此委託" + cancelOrder.OrigOrderID);
                    }
                    #endregion
                    continue;
                }

                if (order is ModifyOrder)
                {
                    #region
                    ModifyOrder ModifyOrder = order as ModifyOrder;
                    NewOrder origOrder;
                    if (FindAndRemoveFromBuyOrderBook(ModifyOrder.OrigOrderID, out origOrder)
                        || FindAndRemoveFromSellOrderBook(ModifyOrder.OrigOrderID, out origOrder)
                        || FindAndRemoveFromStopBuyOrderBook(ModifyOrder.OrigOrderID, out origOrder)
                        || FindAndRemoveFromStopSellOrderBook(ModifyOrder.OrigOrderID, out origOrder))
                    {
                        // Here the original is cancelled before the replacement is queued. If the
                        // queue is full, the original is gone and a cancel reply is sent along
                        // with the reject.
                        var cancelQty = origOrder.PendingQty;
                        origOrder.Cancel();   // 做刪單動作
                        // 重製一筆新的 NewOrder
                        NewOrder newOrder = new NewOrder(
                            origOrder.Account, origOrder.SymbolName, origOrder.OrdType, origOrder.Direction, 
                            origOrder.OrdTIF, ModifyOrder.Qty, ModifyOrder.Price, ModifyOrder.TriggerPrice);
                        // Uses the thread-safe enqueue because API threads also produce into
                        // this queue; the replacement goes through the NewOrder path again.
                        if (_orderQueue.ThreadSafeEnqueue(newOrder))
                        {
                            OnModifyReply(ModifyOrder.OrderID, origOrder.OrderID, newOrder.OrderID, ModifyOrder.Account, ModifyOrder.SymbolName, ModifyOrder.Qty, ModifyOrder.Price, ModifyOrder.TriggerPrice);
                        }
                        else
                        {
                            // The cancel is reported only if the original still had quantity open.
                            if (cancelQty > 0)
                            {
                                OnCancelReply(origOrder.OrderID, origOrder.Qty, cancelQty, "委託改單失敗，原委託已刪單");
                            }
                            OnRejectReply(ModifyOrder.OrderID, "委託改單失敗，佇列已滿" + ModifyOrder.OrigOrderID);
                        }
                    }
                    else
                    {
                        OnRejectReply(ModifyOrder.OrderID, "委託改單失敗，找不到原始委託" + ModifyOrder.OrigOrderID);
                    }
                    #endregion
                }
            }
        }

        private void Thread_PriceTrigger()
        {
            while (this._priceGate)
            {
                // Each price runs four sweeps in this order: sell stops, buy stops, resting sells,
                // resting buys. Stops converted to limit orders in the first two sweeps can
                // therefore fill in the later ones at the same price.
                decimal? buyerTrigger = _priceQueue.Dequeue();

                if (buyerTrigger == null)
                {
                    System.Threading.Thread.Sleep(10);
                    continue;   // 換下一筆
                }

                // 委託簿 buy side
                NewOrder buyerOrder;
                // The head is read outside the lock. Inside the lock it is checked again, and if
                // another thread changed the head, continue re-reads it.
                while ((buyerOrder = this.StopSellBook.First()) != null)
                {
                    // A sell stop triggers when the price is at or below its trigger.
                    if (buyerTrigger <= buyerOrder.TriggerPrice)
                    {
                        lock (_stopSellLock)
                        {
                            if (this.StopSellBook.First() != buyerOrder) continue;
                            this.StopSellBook.Remove(buyerOrder);
                        }

                        // StopMarket || StopLimit, 市價時，立即成交
                        if (buyerOrder.OrdType == EOrderType.Stop || buyerTrigger > buyerOrder.Price)
                        {
                            // A plain Stop, or a StopLimit whose limit is below the price, fills
                            // its whole Qty at the imported price. For example, a sell stop-limit
                            // with trigger 101 and limit 100 fills at a price of 100.5.
                            buyerOrder.Deal();
                            OnDealReply(buyerOrder, buyerTrigger.Value, buyerOrder.Qty);
                            continue;
                        }

                        // 剩下的轉為賣單簿
                        lock (_sellLock)
                        {
                            // Otherwise the StopLimit rests as a sell at its limit. At a price
                            // exactly equal to that limit, the sell sweep below fills it in this
                            // same pass.
                            this.SellBook.Add(buyerOrder);
                        }
                    }
                    else
                    {
                        break;
                    }
                }


                // 委託簿 sell
                NewOrder sellerOrder;
                while ((sellerOrder = this.StopBuyBook.First()) != null)
                {
                    // A buy stop triggers when the price is at or above its trigger.
                    if (buyerTrigger >= sellerOrder.TriggerPrice)
                    {
                        lock (_stopBuyLock)
                        {
                            if (this.StopBuyBook.First() != sellerOrder) continue;
                            this.StopBuyBook.Remove(sellerOrder);
                        }
                        // StopMarket || StopLimit, 市價時，立即成交
                        if (sellerOrder.OrdType == EOrderType.Stop || buyerTrigger < sellerOrder.Price)
                        {
                            // A plain Stop, or a StopLimit whose limit is above the price, fills
                            // in full at the imported price. For example, a buy with trigger 99
                            // and limit 100 fills at a price of 99.5.
                            sellerOrder.Deal();
                            OnDealReply(sellerOrder, buyerTrigger.Value, sellerOrder.Qty);
                            continue;
                        }

                        // 剩下的轉為買單簿
                        lock (_buyLock)
                        {
                            // Otherwise the StopLimit rests as a buy at its limit, where the buy
                            // sweep below can fill it.
                            this.BuyBook.Add(sellerOrder);
                        }
                    }
                    else
                    {
                        break;
                    }
                }


                // Is Crossed Quote ?
                NewOrder sellOrder;
                // A resting sell fills when it is a market order or the price is at or above its
                // limit: an ask of 100 fills at a price of 100.2. The loop stops at the first sell
                // that does not fill, so it relies on the book's sort.
                while ((sellOrder = this.SellBook.First()) != null)
                {
                    if (sellOrder.OrdType == EOrderType.Market ||  // market 成交
                        buyerTrigger >= sellOrder.Price)  // or limit price 成交
                    {
                        lock (_sellLock)
                        {
                            // The same head check as the stop sweeps guards against a concurrent
                            // cancel or modify taking the order first.
                            if (this.SellBook.First() != sellOrder) continue;
                            this.SellBook.Remove(sellOrder);
                        }
                        sellOrder.Deal();
                        OnDealReply(sellOrder, buyerTrigger.Value, sellOrder.Qty);
                    }
                    else
                    {
                        break;
                    }
                }


                NewOrder buyOrder;
                // A resting buy fills when it is a market order or the price is at or below its
                // limit: a bid of 100 fills at a price of 99.8.
                while ((buyOrder = this.BuyBook.First()) != null)
                {
                    if (buyOrder.OrdType == EOrderType.Market ||  // market 成交
                       buyerTrigger <= buyOrder.Price)  // or limit price 成交
                    {
                        lock (_buyLock)
                        {
                            if (this.BuyBook.First() != buyOrder) continue;
                            this.BuyBook.Remove(buyOrder);
                        }
                        buyOrder.Deal();
                        OnDealReply(buyOrder, buyerTrigger.Value, buyOrder.Qty);
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }
        #endregion

        #region OrderBook helper
        /// <summary>
        /// 同步 買單簿 檢查且刪除
        /// </summary>
        private bool FindAndRemoveFromBuyOrderBook(string orderID, out NewOrder origOrder)
        {
            // Holding the buy-book lock means this removal cannot interleave with the price
            // thread's check-and-remove on the same book.
            lock (_buyLock)
            {
                origOrder = BuyBook.Find(orderID);
                var rt = (origOrder != null);
                if (rt)
                {
                    BuyBook.Remove(origOrder);
                }
                return rt;
            }
        }
        /// <summary>
        /// 同步 賣單簿 檢查且刪除
        /// </summary>
        private bool FindAndRemoveFromSellOrderBook(string orderID, out NewOrder origOrder)
        {
            // This uses the sell-book lock that the price thread's sell sweeps also take.
            lock (_sellLock)
            {
                origOrder = SellBook.Find(orderID);
                var rt = (origOrder != null);
                if (rt)
                {
                    SellBook.Remove(origOrder);
                }
                return rt;
            }
        }
        /// <summary>
        /// 同步 買停損 檢查且刪除
        /// </summary>
        private bool FindAndRemoveFromStopBuyOrderBook(string orderID, out NewOrder origOrder)
        {
            // This uses the buy-stop lock that the price thread takes when it removes triggered
            // buy stops.
            lock (_stopBuyLock)
            {
                origOrder = StopBuyBook.Find(orderID);
                var rt = (origOrder != null);
                if (rt)
                {
                    StopBuyBook.Remove(origOrder);
                }
                return rt;
            }
        }
        /// <summary>
        /// 同步 賣停損 檢查且刪除
        /// </summary>
        private bool FindAndRemoveFromStopSellOrderBook(string orderID, out NewOrder origOrder)
        {
            // This uses the sell-stop lock that the price thread takes when it removes triggered
            // sell stops.
            lock (_stopSellLock)
            {
                origOrder = StopSellBook.Find(orderID);
                var rt = (origOrder != null);
                if (rt)
                {
                    StopSellBook.Remove(origOrder);
                }
                return rt;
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
            base.ImportMarketPrice(price);
            // The price is also queued for the price thread. If that queue is full, the enqueue
            // result is ignored and no sweep runs for this price.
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
            // The ack comes first. Every order type, stops included, then goes through the order
            // queue and is routed by the matching thread.
            OnAckReply(newOrder, origKey);

            // put into queue
            if (this._orderQueue.ThreadSafeEnqueue(newOrder))
            {
                OnOrderReply(newOrder);
            }
            else
            {
                OnRejectReply(newOrder.OrderID, "佇列已滿");
            }
        }

        /// <summary>
        /// 刪單
        /// </summary>
        public override void CancelOrder(string sendKey, string origOrderKey)
        {
            // The cancel is applied later by the matching thread, in queue order, using only the
            // target ID.
            var cancelOrder = new CancelOrder(origOrderKey);
            OnAckReply(cancelOrder, sendKey);
            if (!this._orderQueue.ThreadSafeEnqueue(cancelOrder))
            {
                OnRejectReply(cancelOrder.OrderID, "佇列已滿");
            }
        }

        public override void ModifyOrder(string sendKey, string orderKey, uint newQty, decimal newPrice, decimal newTriggerPrice = 0)
        {
            // The modify is queued behind earlier orders. The matching thread rebuilds the order
            // with the new quantity and prices and the original's other fields.
            var ModifyOrder = new ModifyOrder(orderKey, newQty, newPrice, newTriggerPrice);
            OnAckReply(ModifyOrder, sendKey);
            if (!this._orderQueue.ThreadSafeEnqueue(ModifyOrder))
            {
                OnRejectReply(ModifyOrder.OrderID, "佇列已滿");
            }
        }

        #endregion
    }
}
