/*
 * Runs one simulated matching engine per symbol, which fills orders against an imported market
 * price rather than against each other. The public methods acknowledge new, cancel and modify
 * requests and push them onto a bounded order queue. A background match thread drains that queue,
 * filing orders into four sorted books or answering them at once. Each imported price goes through
 * the base class and onto a second queue, where a price thread triggers stop orders and fills
 * every resting order the price reaches, whole quantity at that price. The two threads share the
 * books, each guarded by its own lock, and all results leave through the base class reply
 * callbacks.
 */
using AlriNex.Enum;
using AlriNex.Model;
using AlriNex.Support;
using System;
using System.Collections.Generic;
using System.Threading;

namespace AlriNex.MatchEngine
{
    class MarketEngine : AMatchEngine
    {
        /// <summary>
        /// Guards _ENGINES so that concurrent GetInstance calls for one symbol create only one
        /// engine and start only one pair of threads.
        /// </summary>
        private static object _LOCK = new object();
        private static IDictionary<string, MarketEngine> _ENGINES = new Dictionary<string, MarketEngine>();
      
        /// <summary>
        /// Direction and sort order are fixed here; the price thread's loops stop at the first
        /// order that cannot fill, so they depend on these sorts to put the next fillable order
        /// first.
        /// </summary>
        internal OrderBook BuyBook { get; } = new OrderBook(EDirection.Buy, OrderBook.SORT_BUY);
        internal OrderBook SellBook { get; } = new OrderBook(EDirection.Sell, OrderBook.SORT_SELL);
        internal OrderBook StopBuyBook { get; } = new OrderBook(EDirection.Buy, OrderBook.SORT_STOP_BUY);
        internal OrderBook StopSellBook { get; } = new OrderBook(EDirection.Sell, OrderBook.SORT_STOP_SELL);

        /// <summary>
        /// Both queues are built with 200, and a false result from ThreadSafeEnqueue is what
        /// callers report as a full queue. New, cancel and modify requests share this one queue, so
        /// the match thread handles them strictly in arrival order.
        /// </summary>
        private readonly CycleQueue<AOrder> _orderQueue = new CycleQueue<AOrder>(200);
        private readonly CycleQueue<decimal?> _priceQueue = new CycleQueue<decimal?>(200);
        /// <summary>
        /// 可以提供多組MarketAgent執行，但需要確保佇列的訂單不會相互衝突。
        /// 例如：送單失敗回報的單號會找不到
        /// </summary>
        private Thread _matchThread = null;
        private Thread _priceThread = null;
        private bool _matchGate = true;
        private bool _priceGate = true;

        /// <summary>
        /// Private, so engines come only from GetInstance; both consumer threads start here as
        /// background threads and do not keep the process alive.
        /// </summary>
        private MarketEngine(string symbol)
            : base(symbol, EMatchMode.Market)
        {
            _matchThread = new Thread(Thread_Match);
            _matchThread.IsBackground = true;
            _matchThread.Start();

            _priceThread = new Thread(Thread_PriceTrigger);
            _priceThread.IsBackground = true;
            _priceThread.Start();
        }

        public static MarketEngine GetInstance(string symbol)
        {
            MarketEngine engine;
            lock (_LOCK)
            {
                if (!_ENGINES.TryGetValue(symbol, out engine))
                {
                    engine = new MarketEngine(symbol);
                    _ENGINES.Add(symbol, engine);
                }
            }

            // The symbol must contain '|', because the parts before and after it go to Subscribe;
            // a symbol without one throws on symbols[1] after the engine is already stored.
            // Registration and subscription run outside the lock and on every call, including
            // calls that return an existing engine.
            string[] symbols = symbol.Split('|');
            MockQuote quote = MockQuote.GetInstance();
            quote.RegisterMatchEngine(engine);
            quote.Subscribe(symbols[0], symbols[1]);

            return engine;
        }
        /// <summary>
        /// 撮合執行緒
        /// </summary>
        private void Thread_Match()
        {
            while (_matchGate)
            {
                AOrder order = _orderQueue.Dequeue();
                // Dequeue yields null when nothing is waiting, and the thread then polls again
                // every 10 ms.
                if (order == null)
                {
                    Thread.Sleep(10);
                    continue;
                }

                #region 處理-新單

                if (order is NewOrder)
                {
                    NewOrder newOrder = order as NewOrder;

                    switch (newOrder.OrdType)
                    {
                        case EOrderType.Market:
                            // With a known market price, a market order fills its full quantity at
                            // once at that price; it never enters a book.
                            if (MarketPrice.HasValue)
                            {
                                decimal matchPrice = MarketPrice.Value;
                                OnDealReply(newOrder, matchPrice, newOrder.Qty);
                            }
                            else if (newOrder.OrdTIF == ETimeInForce.IOC || newOrder.OrdTIF == ETimeInForce.FOK)
                            {
                                // With no price yet, an IOC or FOK market order is cancelled for
                                // its whole quantity. Any other time in force rests in the book
                                // and fills on the next imported price, since market orders never
                                // stop the price thread's loops.
                                OnCancelReply(newOrder.OrderID, newOrder.Qty, newOrder.Qty, "IOC 退單");
                            }
                            else
                            {
                                //市價單不會議歸併，同一個價格（市價）應該是按照先進先出的順序撮合
                                if (newOrder.Direction == EDirection.Buy)
                                {
                                    lock (_buyLock)
                                    {
                                        BuyBook.Add(newOrder);
                                    }
                                }
                                else
                                {
                                    lock (_sellLock)
                                    {
                                        SellBook.Add(newOrder);
                                    }
                                }
                            }

                            break;
                        case EOrderType.Limit:
                            // Limit orders are only filed here, even if the last price already
                            // reaches them; they fill when the price thread handles the next
                            // imported price.
                            if (newOrder.Direction == EDirection.Buy)
                            {
                                lock (_buyLock)
                                {
                                    BuyBook.Add(newOrder);
                                }
                            }
                            else
                            {
                                lock (_sellLock)
                                {
                                    SellBook.Add(newOrder);
                                }
                            }

                            break;
                        case EOrderType.Stop:
                        case EOrderType.StopLimit:
                            if (newOrder.Direction == EDirection.Buy)
                            {
                                lock (_stopBuyLock)
                                {
                                    StopBuyBook.Add(newOrder);
                                }
                            }
                            else
                            {
                                lock (_stopSellLock)
                                {
                                    StopSellBook.Add(newOrder);
                                }
                            }

                            break;
                    }
                    continue; //處理完畢退回迴圈開頭
                }

                #endregion

                #region 處理-取消

                if (order is CancelOrder)
                {
                    CancelOrder cancelOrder = order as CancelOrder;

                    NewOrder origOrder;
                    // The books are searched buy, sell, stop buy, then stop sell, and || stops at
                    // the first hit, so only one book loses the order. Each search takes that
                    // book's own lock.
                    if (FindAndRemoveFromBuyOrderBook(cancelOrder.OrigOrderID, out origOrder)
                        || FindAndRemoveFromSellOrderBook(cancelOrder.OrigOrderID, out origOrder)
                        || FindAndRemoveFromStopBuyOrderBook(cancelOrder.OrigOrderID, out origOrder)
                        || FindAndRemoveFromStopSellOrderBook(cancelOrder.OrigOrderID, out origOrder))
                    {
                        //找到原始委託單並取消
                        uint cancelQty = origOrder.PendingQty;                      
                        // cancelQty is read before Cancel() is called; a zero open quantity turns
                        // the request into a reject instead of a cancel reply.
                        origOrder.Cancel();
                        if (cancelQty != 0)
                            OnCancelReply(origOrder.OrderID, origOrder.Qty, cancelQty, "委託刪單完成，刪單單號" + cancelOrder.OrderID);
                        else OnRejectReply(cancelOrder.OrderID, "委託刪單失敗，無可刪單量");
                    }
                    else
                    { OnRejectReply(cancelOrder.OrderID, "委託刪單失敗，找不到此委託" + cancelOrder.OrigOrderID); }

                    continue; //處理完畢退回迴圈開頭
                }

                #endregion

                #region 處理-改單

                if (order is ModifyOrder)
                {
                    ModifyOrder modifyOrder = order as ModifyOrder;

                    NewOrder origOrder;
                    if (FindAndRemoveFromBuyOrderBook(modifyOrder.OrigOrderID, out origOrder)
                        || FindAndRemoveFromSellOrderBook(modifyOrder.OrigOrderID, out origOrder)
                        || FindAndRemoveFromStopBuyOrderBook(modifyOrder.OrigOrderID, out origOrder)
                        || FindAndRemoveFromStopSellOrderBook(modifyOrder.OrigOrderID, out origOrder))
                    {
                        //找到原始委託單並取消
                        uint cancelQty = origOrder.PendingQty;
                        origOrder.Cancel();
                        // The replacement keeps the original's account, symbol, type, direction
                        // and time in force, takes quantity, price and trigger from the request,
                        // and gets a new OrderID. It is re-queued rather than filed directly, so
                        // it passes through the new-order branch behind any requests already
                        // waiting.
                        NewOrder newOrder = new NewOrder(origOrder.Account
                            , origOrder.SymbolName
                            , origOrder.OrdType
                            , origOrder.Direction
                            , origOrder.OrdTIF
                            , modifyOrder.Qty
                            , modifyOrder.Price
                            , modifyOrder.TriggerPrice);

                        // On a full queue the original has already been removed and cancelled at
                        // this point, so its cancellation is reported along with the reject.
                        bool enqueueOk = _orderQueue.ThreadSafeEnqueue(newOrder);
                        if (enqueueOk)
                        {
                            // The reply links the modify request, the cancelled original and the
                            // replacement order IDs.
                            OnModifyReply(modifyOrder.OrderID, origOrder.OrderID, newOrder.OrderID, modifyOrder.Account
                                , modifyOrder.SymbolName, modifyOrder.Qty, modifyOrder.Price, modifyOrder.TriggerPrice);
                        }
                        else
                        {
                            if (cancelQty != 0)
                                OnCancelReply(origOrder.OrderID, origOrder.Qty, cancelQty, "委託改單失敗，原委託已刪除，改單單號" + modifyOrder.OrderID);
                            OnRejectReply(modifyOrder.OrderID, "委託改單失敗，佇列已滿" + modifyOrder.OrigOrderID);
                        }
                    }
                    else
                    { OnRejectReply(modifyOrder.OrderID, "委託改單失敗，找不到原始委託" + modifyOrder.OrigOrderID); }

                    continue; //處理完畢退回迴圈開頭
                }

                #endregion
            }
        }
        /// <summary>
        /// 處理觸發訂單
        /// </summary>
        private void Thread_PriceTrigger()
        {
            while (_priceGate)
            {
                decimal? price = _priceQueue.Dequeue();
                if (!price.HasValue)
                {
                    Thread.Sleep(10);
                    continue;
                }

                NewOrder stopSellOrder;
                // A stop sell triggers once the price is at or below its TriggerPrice; the first
                // untriggered order ends the pass.
                while ((stopSellOrder = StopSellBook.First()) != null)
                {
                    if (price > stopSellOrder.TriggerPrice) break;

                    lock (_stopSellLock)
                    {
                        StopSellBook.Remove(stopSellOrder);
                    }

                    // A triggered Stop fills at the current price, and a StopLimit fills only
                    // above its limit. Example: trigger 100, limit 98. Price 99 fills at 99. Price
                    // 97 moves it to SellBook, where it rests because 97 < 98. Price 98 moves it
                    // to SellBook, and the sell pass below fills it at 98 in the same tick.
                    if (stopSellOrder.OrdType == EOrderType.Stop || price > stopSellOrder.Price)
                    {
                        stopSellOrder.Deal();
                        OnDealReply(stopSellOrder, price.Value, stopSellOrder.Qty);
                    }
                    else
                    {
                        lock (_sellLock)
                        {
                            SellBook.Add(stopSellOrder);
                        }
                    }
                }

                NewOrder stopBuyOrder;
                // Mirror of the stop sell pass: a stop buy triggers at or above its TriggerPrice,
                // and a StopLimit fills at once only below its limit, otherwise it moves to
                // BuyBook.
                while ((stopBuyOrder = StopBuyBook.First()) != null)
                {
                    if (price < stopBuyOrder.TriggerPrice) break;

                    lock (_stopBuyLock)
                    {
                        StopBuyBook.Remove(stopBuyOrder);
                    }

                    if (stopBuyOrder.OrdType == EOrderType.Stop || price < stopBuyOrder.Price)
                    {
                        stopBuyOrder.Deal();
                        OnDealReply(stopBuyOrder, price.Value, stopBuyOrder.Qty);
                    }
                    else
                    {
                        lock (_buyLock)
                        {
                            BuyBook.Add(stopBuyOrder);
                        }
                    }
                }

                NewOrder sellOrder;
                // Runs after both stop passes, so stop-limit orders moved into the books during
                // this tick can fill at the same price.
                while (true)
                {
                    lock (_sellLock)
                    {
                        sellOrder = SellBook.First();
                        if (sellOrder == null) break;
                        // A resting sell fills when the price is at or above its limit, and market
                        // sells always fill. Example: a limit of 50 fills at 50 or 51, but at 49
                        // the loop stops and every order behind it waits for a later price.
                        if (sellOrder.OrdType != EOrderType.Market && price < sellOrder.Price) break;
                        // Peek, check and remove all happen under one lock, so the order handed to
                        // Deal is the one that was taken out of the book.
                        SellBook.Remove(sellOrder);
                    }

                    sellOrder.Deal();
                    OnDealReply(sellOrder, price.Value, sellOrder.Qty);
                }

                NewOrder buyOrder;
                while ((buyOrder = BuyBook.First()) != null)
                {
                    // A resting buy fills when the price is at or below its limit; market buys
                    // always fill.
                    if (buyOrder.OrdType != EOrderType.Market && price > buyOrder.Price) break;

                    lock (_buyLock)
                    {
                        BuyBook.Remove(buyOrder);
                    }

                    // Every fill is for the order's whole Qty at the imported price; there are no
                    // partial fills and no buy-against-sell matching.
                    buyOrder.Deal();
                    OnDealReply(buyOrder, price.Value, buyOrder.Qty);
                }
            }
        }

        /// <summary>
        /// One lock per book, so the match thread can take orders out of one book while the price
        /// thread works in another.
        /// </summary>
        private object _buyLock = new object();
        private object _sellLock = new object();
        private object _stopSellLock = new object();
        private object _stopBuyLock = new object();
        /// <summary>
        /// Find and Remove run under the same lock, so the price thread cannot take the order out
        /// of the book between the two. A false return leaves origOrder null.
        /// </summary>
        private bool FindAndRemoveFromBuyOrderBook(string orderID, out NewOrder origOrder)
        {
            lock (_buyLock)
            {
                origOrder = BuyBook.Find(orderID);
                bool find = origOrder != null;
                if (find) BuyBook.Remove(origOrder);
                return find;
            }
        }
        private bool FindAndRemoveFromSellOrderBook(string orderID, out NewOrder origOrder)
        {
            lock (_sellLock)
            {
                origOrder = SellBook.Find(orderID);
                bool find = origOrder != null;
                if (find) SellBook.Remove(origOrder);
                return find;
            }
        }
        private bool FindAndRemoveFromStopBuyOrderBook(string orderID, out NewOrder origOrder)
        {
            lock (_stopBuyLock)
            {
                origOrder = StopBuyBook.Find(orderID);
                bool find = origOrder != null;
                if (find) StopBuyBook.Remove(origOrder);
                return find;
            }
        }
        private bool FindAndRemoveFromStopSellOrderBook(string orderID, out NewOrder origOrder)
        {
            lock (_stopSellLock)
            {
                origOrder = StopSellBook.Find(orderID);
                bool find = origOrder != null;
                if (find) StopSellBook.Remove(origOrder);
                return find;
            }
        }         

        #region 公開

        /// <summary>
        /// The base class handles the price first, then the price is queued so triggering and fills
        /// happen on the price thread, never on the caller's thread.
        /// </summary>
        public override void ImportMarketPrice(decimal price)
        {
            base.ImportMarketPrice(price);
            _priceQueue.ThreadSafeEnqueue(price);
        }
        
        /// <summary>
        /// The ack is always sent first and carries the caller's key. OnOrderReply follows only
        /// when the order reached the queue; otherwise the same order ID gets a queue-full reject.
        /// </summary>
        public override void NewOrder(string origKey, string account, string symbol
            , EOrderType ordType, EDirection direction, ETimeInForce tif, uint qty, decimal price, decimal triggerPrice = 0)
        {
            NewOrder newOrder = new NewOrder(account, symbol
                , ordType, direction, tif, qty, price, triggerPrice);

            OnAckReply(newOrder, origKey);

            bool enqueueOk = _orderQueue.ThreadSafeEnqueue(newOrder);
            if (enqueueOk) OnOrderReply(newOrder);
            else OnRejectReply(newOrder.OrderID, "佇列已滿");
        }

        /// <summary>
        /// Only a failed enqueue is answered here; the cancel result or reject comes later from the
        /// match thread.
        /// </summary>
        public override void CancelOrder(string sendKey, string origOrderKey)
        {
            CancelOrder cancelOrder = new CancelOrder(origOrderKey);

            OnAckReply(cancelOrder, sendKey);

            bool enqueueOk = _orderQueue.ThreadSafeEnqueue(cancelOrder);
            if (!enqueueOk) OnRejectReply(cancelOrder.OrderID, "佇列已滿");
        }

        /// <summary>
        /// A zero newTriggerPrice is passed through as is. The outcome is reported later by the
        /// match thread, except for a queue-full reject here.
        /// </summary>
        public override void ModifyOrder(string sendKey, string orderKey, uint newQty, decimal newPrice, decimal newTriggerPrice = 0)
        {
            ModifyOrder modifyOrder = new ModifyOrder(orderKey, newQty, newPrice, newTriggerPrice);

            OnAckReply(modifyOrder, sendKey);

            bool enqueueOk = _orderQueue.ThreadSafeEnqueue(modifyOrder);
            if (!enqueueOk) OnRejectReply(modifyOrder.OrderID, "佇列已滿");
        }

        #endregion
    }
}
