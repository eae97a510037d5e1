/*
 * Provides the common broker base. Public Connect, SendOrder, CancelOrder and query calls stamp
 * and log the request, then hand it to the subclass's abstract do* methods. Replies come back as
 * ReplyWork items queued into the nested OrderPool, whose single background thread finds the
 * matching Order by any of its registered keys and calls the subclass's Process*Reply. Those
 * handlers use the pool's On* helpers to move order state and quantities. Each key registered
 * through them releases any replies held back because they arrived before their key.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Logger;

namespace Core.BaseBroker
{
    public delegate void ConnectionStateHandler(StateFlag flag, string message);
    public delegate void CanTradeAccListHandler(AccRecs accRecs, string message);
    public delegate void OrderReplyHandler(OrderReplyFlag flag, Order order, string message, int quantity);
    public delegate void DealReplyHandler(DealReplyFlag flag, Order order, DealReplyData deal, string message);
    public delegate void QueryInventoryReplyHandler(RpInventory[] inventories);
    public delegate void QueryOrderReplyHandler(Order[] orders);

    /// <summary>
    /// 所有券商的基底: 連線、送單、刪單、回報與查詢。
    /// 子類別實作 do* 與 Process*Reply，回報經委託池對到委託後再交給子類別處理。
    /// </summary>
    public abstract class BaseBroker
    {
        /// <summary>
        /// Per-instance counter behind GenerateRegID; it is only changed through Interlocked.
        /// </summary>
        private int _regid = 0;
        /// <summary>
        /// Created on the first log call through BrokerLogger.
        /// </summary>
        private MCLogger _logger;

        /// <summary>
        /// These are public delegate fields, so any holder can replace or invoke them; the calls
        /// made in this class use ?. so an unset handler is skipped.
        /// </summary>
        public ConnectionStateHandler OnConnectionState;
        public CanTradeAccListHandler OnCanTradeAccList;
        public OrderReplyHandler OnOrderReply;
        public DealReplyHandler OnDealReply;
        public QueryInventoryReplyHandler OnQueryInventoryReply;
        public QueryOrderReplyHandler OnQueryOrderReply;

        /// <summary>
        /// 券商 log 的目錄
        /// </summary>
        public static string LogDefaultPath { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");

        protected readonly AccRecs _AccRecs = new AccRecs();
        protected readonly OrderPool _orderPool;

        public abstract string BrokerID { get; }
        /// <summary>
        /// 券商在下單機權限中的代號
        /// </summary>
        public abstract string ArkOrdID { get; }
        public virtual bool HasReconnect => false;

        /// <summary>
        /// Reads the Description attribute of the concrete broker class and falls back to BrokerID
        /// when there is none.
        /// </summary>
        public string BrokerDesc => GetType().GetCustomAttribute<DescriptionAttribute>()?.Description ?? BrokerID;
        public string Title { get; private set; } = "";
        public string ConnectID { get; private set; } = "";
        public bool IsConnected { get; protected set; }
        public bool IsBrokerClosing { get; private set; }
        public AccRecs AccRecs => _AccRecs;

        /// <summary>
        /// 委託池中還在交易所的委託數
        /// </summary>
        public int OrderCount => _orderPool.WorkingOrders.Length;

        protected BaseBroker()
        {
            // Every broker owns one OrderPool, and constructing it starts the pool's background
            // thread, so reply processing is live before Connect is called.
            _orderPool = new OrderPool(this);
        }

        public virtual void Init(string title)
        {
            Title = title ?? "";
        }

        #region 連線
        protected abstract bool doConnect(IBrokerConnectParam cParam);
        protected abstract void doDisconnect();

        public bool Connect(IBrokerConnectParam cParam)
        {
            // ConnectID and the closing flag are reset before doConnect, so the subclass and its
            // state callbacks see the values for this attempt.
            ConnectID = cParam.ConnectID ?? "";
            IsBrokerClosing = false;
            InfoLog($"連線: ConnectID={ConnectID}");
            return doConnect(cParam);
        }

        public void Disconnect()
        {
            InfoLog("斷線");
            doDisconnect();
        }

        /// <summary>
        /// 關閉中的 Broker 斷線後不再重連
        /// </summary>
        public void SetBrokerClosing()
        {
            // Only sets the flag; the next Connect clears it again.
            IsBrokerClosing = true;
        }

        protected void doConnectionState(StateFlag flag, string message)
        {
            // Only Connected sets IsConnected; Error, AccError, Disconnecting and Disconnected
            // clear it, and other flags such as Connecting or LoggedIn leave it unchanged. The
            // state is updated and logged before handlers run, so a handler reading IsConnected
            // sees the new value.
            switch (flag)
            {
                case StateFlag.Connected:
                    IsConnected = true;
                    break;
                case StateFlag.Error:
                case StateFlag.AccError:
                case StateFlag.Disconnecting:
                case StateFlag.Disconnected:
                    IsConnected = false;
                    break;
            }
            InfoLog($"連線狀態: {flag}, {message}");
            OnConnectionState?.Invoke(flag, message);
        }
        #endregion

        #region 送單/刪單
        public abstract Order CreateOrder(AccRec acc, Symbol symb, double pri, int qty, OrderPType ptype, OrderEType etype, TimeInForce tif, string log = "");
        protected abstract bool doSendOrder(Order order);
        protected abstract bool doCancelOrder(Order order);

        /// <summary>
        /// 送出新單，成功傳回空字串，失敗傳回原因
        /// </summary>
        public string SendOrder(Order order)
        {
            // Broker, RegID, sending time and Pending state are set before doSendOrder, so the
            // subclass can use the RegID as a lookup key; if doSendOrder returns false, the order
            // is marked Failed and a fixed failure text is returned.
            order.Broker = this;
            order.RegID = GenerateRegID().ToString();
            order.SendingTime = DateTime.Now;
            order.State = OrderState.Pending;
            if (doSendOrder(order))
                return "";
            order.State = OrderState.Failed;
            return "送單失敗";
        }

        /// <summary>
        /// 洗價觸發後送出的新單
        /// </summary>
        public string SendOrderfromWashingprice(Order order)
        {
            InfoLog($"洗價觸發送單: {order}");
            return SendOrder(order);
        }

        public bool CancelOrder(Order order)
        {
            // The cancel time is stamped even when doCancelOrder then fails.
            order.LastCancelSendingTime = DateTime.Now;
            return doCancelOrder(order);
        }

        public void CancelAllOrder()
        {
            // WorkingOrders returns an array snapshot, so replies that change the pool during this
            // loop do not disturb it; the result of each cancel is ignored.
            foreach (var order in _orderPool.WorkingOrders)
                CancelOrder(order);
        }

        /// <summary>
        /// Increments before returning, so the first RegID is 1; numbering is per broker instance
        /// and stays unique across threads through Interlocked.
        /// </summary>
        protected virtual int GenerateRegID() { return Interlocked.Increment(ref _regid); }

        /// <summary>
        /// 新單簽章的原文
        /// </summary>
        protected virtual string GetSignNewOrderString(Order order) => "";

        /// <summary>
        /// 刪單簽章的原文
        /// </summary>
        protected virtual string GetSignCancelOrderString(Order order) => "";
        #endregion

        #region 回報
        protected abstract void ProcessSendReply(ReplyWork reply, Order order);
        protected abstract void ProcessCancelReply(ReplyWork reply, Order order);
        protected abstract void ProcessOrderReply(ReplyWork reply, Order order);
        protected abstract void ProcessDealReply(ReplyWork reply, Order order);
        #endregion

        #region 查詢
        protected abstract void doQueryInventory(AccRec acc);
        protected abstract void doQueryOrder(AccRec acc);

        public void QueryInventory()
        {
            // Iterates the copy made by AccRecs and issues one query per listed account.
            foreach (var acc in _AccRecs)
                QueryInventory(acc);
        }

        public void QueryInventory(AccRec acc)
        {
            InfoLog($"庫存查詢: {acc.AccKey}");
            doQueryInventory(acc);
        }

        public void QueryOrder(AccRec acc)
        {
            InfoLog($"委託查詢: {acc.AccKey}");
            doQueryOrder(acc);
        }

        protected void onQueryOrderReply(Order[] orders)
        {
            // Sets Broker on each returned order before handlers see them, so they can be
            // cancelled through this broker.
            foreach (var order in orders)
                order.Broker = this;
            OnQueryOrderReply?.Invoke(orders);
        }
        #endregion

        #region Log
        /// <summary>
        /// Created lazily with the name "Broker_" plus BrokerID; LogDefaultPath is read only at
        /// that first creation, so later changes do not move this broker's log.
        /// </summary>
        private MCLogger BrokerLogger => _logger ?? (_logger = MCLogger.GetInstance("Broker_" + BrokerID, LogDefaultPath));

        protected void InfoLog(string message) { BrokerLogger.Info(message); }
        protected void WarnLog(string message) { BrokerLogger.Warn(message); }
        protected void ErrorLog(string message) { BrokerLogger.Error(message); }
        #endregion

        /// <summary>
        /// 委託池: 以送單序號、委託鍵、委託書號等鍵找到委託，依序處理回報，
        /// 並依回報更新委託的狀態、成交量與取消量。找不到委託的回報先保留，等鍵登錄後再處理。
        /// </summary>
        protected class OrderPool
        {
            /// <summary>
            /// Cap on replies held without a matching order; beyond it the oldest is dropped.
            /// </summary>
            private const int MAX_UNMATCHED = 500;

            private readonly BaseBroker _broker;
            /// <summary>
            /// Maps every key registered through AddKey to its order; the lock on this dictionary
            /// also guards _orders and _unmatched.
            /// </summary>
            private readonly Dictionary<string, Order> _keys = new Dictionary<string, Order>();
            /// <summary>
            /// Every order passed to OnOrderSend, kept even after it finishes so WorkingOrders can
            /// filter it by state.
            /// </summary>
            private readonly List<Order> _orders = new List<Order>();
            /// <summary>
            /// Replies that found no order yet, in arrival order.
            /// </summary>
            private readonly List<ReplyWork> _unmatched = new List<ReplyWork>();
            /// <summary>
            /// Consumed only by the Process thread, so replies are handled one at a time in the
            /// order they were queued.
            /// </summary>
            private readonly BlockingCollection<ReplyWork> _works = new BlockingCollection<ReplyWork>();

            public OrderPool(BaseBroker broker)
            {
                _broker = broker;
                // A background thread, so it never keeps the process alive; it blocks on the queue
                // for the life of the pool.
                new Thread(Process) { IsBackground = true, Name = "OrderPool" }.Start();
            }

            public Order[] WorkingOrders
            {
                get
                {
                    // An order counts as working unless it is Filled, Cancelled or Failed, so
                    // PartDealed and IncompleteCancel orders still count.
                    lock (_keys)
                        return _orders.Where(o => o.State != OrderState.Filled && o.State != OrderState.Cancelled && o.State != OrderState.Failed).ToArray();
                }
            }

            public void SendWork(ReplyWork work)
            {
                _works.Add(work);
            }

            public void OnOrderSend(string key, Order order)
            {
                lock (_keys)
                {
                    // Sending the same Order object again does not list it twice.
                    if (!_orders.Contains(order)) _orders.Add(order);
                }
                AddKey(key, order);
            }

            public void OnOrderCancel(string key, Order order)
            {
                AddKey(key, order);
            }

            public void OnSendOk(ReplyWork reply, Order order)
            {
                order.AckKey = reply.ReportKey;
                order.LastMsg = reply.Message;
                // State moves only from Pending to Sent, so an acknowledgement handled after a
                // later reply never moves the order backwards; the report key also becomes a
                // lookup key.
                if (order.State == OrderState.Pending) order.State = OrderState.Sent;
                AddKey(reply.ReportKey, order);
            }

            public void OnSendFailed(ReplyWork reply, Order order)
            {
                order.LastMsg = reply.Message;
                order.State = OrderState.Failed;
            }

            public void OnOrderOk(ReplyWork reply, Order order)
            {
                order.ReplyKey = reply.ReportKey;
                // OrderNo is replaced only by a non-empty report key.
                if (!string.IsNullOrEmpty(reply.ReportKey)) order.OrderNo = reply.ReportKey;
                order.LastMsg = reply.Message;
                order.LastTime = DateTime.Now;
                // Advances only from Pending or Sent, leaving any cancel or fill state already
                // reached untouched.
                if (order.State == OrderState.Pending || order.State == OrderState.Sent) order.State = OrderState.Committed;
                AddKey(reply.ReportKey, order);
            }

            public void OnOrderFailed(ReplyWork reply, Order order)
            {
                order.ReplyKey = reply.ReportKey;
                order.LastMsg = reply.Message;
                order.LastTime = DateTime.Now;
                order.State = OrderState.Failed;
            }

            public void OnCancelOk(ReplyWork reply, Order order)
            {
                // Example: quantity 10, filled 3 and cancelled 0 gives remain 7. A CancelQty of 0,
                // or one above 7, cancels all 7 and sets Cancelled; a CancelQty of 4 cancels 4,
                // leaves 3 open and sets IncompleteCancel.
                int remain = order.O_Quantity - order.FilledQuantity - order.CanceledQuantity;
                int qty = (reply.CancelQty <= 0 || reply.CancelQty > remain) ? remain : reply.CancelQty;
                order.CanceledQuantity += qty;
                order.LastMsg = reply.Message;
                order.LastTime = DateTime.Now;
                order.State = (remain - qty <= 0) ? OrderState.Cancelled : OrderState.IncompleteCancel;
            }

            public void OnCancelFailed(ReplyWork reply, Order order)
            {
                // A failed cancel only records the message and time; state and quantities are
                // kept.
                order.LastMsg = reply.Message;
                order.LastTime = DateTime.Now;
            }

            public void OnDeal(DealReplyData deal, ReplyWork reply, Order order)
            {
                order.FilledQuantity += deal.ThisQty;
                order.FilledAmount += deal.ThisAmount;
                order.AddDeal(deal);
                order.LastMsg = reply.Message;
                order.LastTime = DateTime.Now;
                // Cancelled quantity counts toward completion: with quantity 10 and 2 cancelled,
                // the order becomes Filled once 8 are dealt, and stays PartDealed with fewer.
                order.State = (order.FilledQuantity + order.CanceledQuantity >= order.O_Quantity) ? OrderState.Filled : OrderState.PartDealed;
            }

            private void AddKey(string key, Order order)
            {
                // Empty keys are never registered, so a reply carrying only empty keys cannot
                // match.
                if (string.IsNullOrEmpty(key)) return;
                List<ReplyWork> retry;
                lock (_keys)
                {
                    // A later registration of the same key replaces the earlier order.
                    _keys[key] = order;
                    // Held replies that name this key are taken out under the lock and re-queued
                    // after it, so they pass through Find again on the Process thread.
                    retry = _unmatched.Where(w => w.SearchKeys.Contains(key)).ToList();
                    _unmatched.RemoveAll(retry.Contains);
                }
                foreach (var work in retry)
                    _works.Add(work);
            }

            private Order Find(ReplyWork work)
            {
                lock (_keys)
                {
                    foreach (var key in work.SearchKeys)
                    {
                        // Keys are tried in the reply's own order, and the first registered one
                        // wins.
                        if (!string.IsNullOrEmpty(key) && _keys.TryGetValue(key, out Order order))
                            return order;
                    }
                    // The miss is recorded under the same lock that AddKey takes, so a key
                    // registered right after this still finds and releases the held reply.
                    _unmatched.Add(work);
                    // Removing index 0 drops the oldest held reply.
                    if (_unmatched.Count > MAX_UNMATCHED) _unmatched.RemoveAt(0);
                    return null;
                }
            }

            private void Process()
            {
                foreach (var work in _works.GetConsumingEnumerable())
                {
                    var order = Find(work);
                    if (order == null)
                    {
                        // Unmatched replies are only logged here; Find has already held them, and
                        // AddKey brings them back.
                        _broker.InfoLog($"[委託池] 暫無對應委託的回報: {work.TypeString}, Keys={string.Join("|", work.SearchKeys)}");
                        continue;
                    }
                    try
                    {
                        // Reply types not listed here are ignored.
                        switch (work.Type)
                        {
                            case ReplyWork.ReplyType.Send: _broker.ProcessSendReply(work, order); break;
                            case ReplyWork.ReplyType.Cancel: _broker.ProcessCancelReply(work, order); break;
                            case ReplyWork.ReplyType.Order: _broker.ProcessOrderReply(work, order); break;
                            case ReplyWork.ReplyType.Deal: _broker.ProcessDealReply(work, order); break;
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception from a subclass handler is logged and the loop moves on to
                        // the next reply, so one bad reply does not stop the thread.
                        _broker.ErrorLog($"[委託池] 處理回報發生錯誤: {work.TypeString}, {e.Message}\n{e.StackTrace}");
                    }
                }
            }
        }
    }
}
