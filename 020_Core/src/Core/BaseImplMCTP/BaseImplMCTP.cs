/*
 * Bridges a host trading-plugin interface (the MTPA_ interfaces) to the PELRATOR order engine and
 * the KDFQuoteApi quote feed. Host calls such as Connect, PlaceOrder, ModifyOrder, CancelOrder and
 * SubscribeToRT are turned into pelratorApi or QuoteApi calls. The engine's order, deal and
 * broker-state events come back through handlers that report to the host via Adviser3_. Live
 * orders are shared between those paths in tempOrderList, keyed by the MC order ID that PlaceOrder
 * hands out, and fills are folded into PositionInfo objects that drive market-position and
 * open-P/L updates. Quotes from OnDisplayEvent are buffered per symbol and pushed to the host once
 * a second by a Windows Forms timer. The constructor must finish creating pelratorApi before
 * anything else runs, since connecting, ordering and even logging go through it.
 */
using ATPluginInterface;
using Core.BaseBroker;
using Core.BaseImplMCTP.AP_Side;
using Core.BaseImplMCTP.AP_Side.TraderAdditionalForm;
using Core.BaseImplMCTP.Tools;
using Core.BaseImplMCTP.TraderSetting;
using Core.PELRATOR;
using DalraNix;
using EvbeLia;
using libKDFQuoteApi;
using PopupNotification;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace Core.BaseImplMCTP
{
    /// <summary>
    /// Exposed to COM so the host can reach it through the listed interfaces. The class is
    /// abstract: a subclass supplies PropertyWindowCLSID, _DefaultArkID and RegisterBroker, and the
    /// base constructor calls the last two before the subclass constructor body runs.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public abstract class BaseImplMCTP : MTPA_ITradingPluginInfo, MTPA_ITradingPlugin, MTPA_ITradingPlugin3, MTPA_ITPSerializable,
        MTPA_ITradingPluginInfo2, MTPA_ITradingPluginSymbology, MTPA_ITradingPluginSymbology2, MTPA_ITradingPluginSymbology3,
        MTPA_ITradingPluginOrdersModify, MTPA_ITradingPluginOrders3Modify, MTPA_ITraderPropertiesInfo
    {

        /// <summary>
        /// 下單機啟用碼
        /// </summary>
        private const string _API_ALLOW_KEY = "YOUR-API-ALLOW-KEY";

        /// <summary>
        /// 下單機核心
        /// </summary>
        private PELRATOR.PELRATOR pelratorApi = null;

        /// <summary>
        /// MCTP 下單機API
        /// </summary>
        KDFQuoteApi QuoteApi = new KDFQuoteApi(_API_ALLOW_KEY);

        /// <summary>
        /// Key: MC_ID
        /// _tempOrderList
        /// </summary>
        Dictionary<int, TempOrder> tempOrderList = new Dictionary<int, TempOrder>();

        /// <summary>
        /// Set to true only by PelratorApi_OnBrokerState on CONNECTION_OK, and set to false by
        /// every other broker-state event and by Disconnect. Connect and IsConnected read it.
        /// </summary>
        private bool MCIsConnected_;

        /// <summary>
        /// MC Trader addr
        /// </summary>
        private static object _MC_ORDER_ID_LOCK = new object();
        /// <summary>
        /// Static, so every plugin instance in the process draws from one counter. GetMCOrderID
        /// advances it under _MC_ORDER_ID_LOCK, and starting from 0 makes the first ID handed out
        /// equal to 1.
        /// </summary>
        private static int _MC_ORDER_ID = 0;

        /// <summary>
        /// MultiCharts 商品快取
        /// - 因為會大量使用 SymbolInfoList，所以透過字典當緩衝
        /// - 商品應該不會在使用期間更新，要更更換需重新啟動 MC
        /// </summary>
        private static Dictionary<string, MTPA_MCSymbolInfo2> MCSymbolInfo2List = new Dictionary<string, MTPA_MCSymbolInfo2>();

        /// <summary>
        /// 即時報價 : 快取
        /// </summary>
        private static Dictionary<string, string> Quote2MCSymbolNameSD = new Dictionary<string, string>();

        /// <summary>
        /// 即時報價 : 鎖
        /// </summary>
        private static object _QUOTE_TO_MCSYMBOLNAME_SD_LOCK = new object();

        /// <summary>
        /// Filled in by the constructor after RegisterBroker succeeds and then handed to the
        /// PELRATOR constructor.
        /// </summary>
        protected string commonRegKey_ = "";

        /// <summary>
        /// 委託快取: k = MC ID, v = PELRATOR ID
        /// </summary>
        SortedList<int, int> APTrder2MCTrader = new SortedList<int, int>();

        /// <summary>
        /// 更新委託暫存
        /// </summary>
        SortedList<int, bool> ModifyOrderState = new SortedList<int, bool>();


        /// <summary>
        /// Maps an MC order ID to the trader ID it was placed under. funDeleteOrderId overwrites
        /// the value with -99 instead of removing the entry, so a lookup for a finished order still
        /// succeeds and returns that marker.
        /// </summary>
        private static Dictionary<int, int> OrderId2MCTraderId = new Dictionary<int, int>();
        /// <summary>
        /// 委託單交易商暫存
        /// </summary>
        private static Dictionary<int, Dictionary<int, int>> MCTraderId2OrderId = new Dictionary<int, Dictionary<int, int>>();
        /// <summary>
        /// 委託單交易商暫存鎖
        /// </summary>
        private static object OrderListLocker = new object();



        /// <summary>
        /// 更新報價程式
        /// </summary>
        private System.Windows.Forms.Timer m_TickTimer;
        /// <summary>
        /// Guards _mcQuoteBufferCollection between OnDisplayEvent, which adds buffers, and the
        /// timer tick, which walks them.
        /// </summary>
        private object _mcQuoteBufferLock = new object();
        /// <summary>
        /// Keyed by the quote feed's commodity code (cComm in OnDisplayEvent), not by the host's
        /// broker symbol name.
        /// </summary>
        private Dictionary<string, MCQuoteBuffer> _mcQuoteBufferCollection = new Dictionary<string, MCQuoteBuffer>();

        /// <summary>
        /// Holds the latest prices for one symbol plus a dirty flag, so the one-second timer
        /// forwards only symbols that changed since the last tick.
        /// </summary>
        class MCQuoteBuffer
        {
            /// <summary>
            /// SymbolName is the quote feed's code and MCSymbolName the broker symbol name the host
            /// subscribed with; both are fixed for the buffer's lifetime.
            /// </summary>
            public MCQuoteBuffer(string symbolName, string mcSymbolName)
            {
                SymbolName = symbolName;
                MCSymbolName = mcSymbolName;
            }

            /// <summary>
            /// Raised by UpdateQuote and lowered by ResetNewQuote after the tick has pushed the
            /// values. Several updates inside one second therefore collapse into a single push of
            /// the last prices.
            /// </summary>
            public bool NewQuote { get; private set; }
            /// <summary>
            /// Matched against PositionInfo.SymbolInfo.SymbolName when the tick refreshes open P/L.
            /// </summary>
            public string SymbolName { get; }
            /// <summary>
            /// Passed to the host in OnRealTime, so it must be the same string the host gave to
            /// SubscribeToRT.
            /// </summary>
            public string MCSymbolName { get; }
            public double AskPrice { get; private set; }
            public double BidPrice { get; private set; }
            public double TradePrice { get; private set; }

            /// <summary>
            /// Overwrites all three prices at once and marks the buffer dirty.
            /// </summary>
            public void UpdateQuote(double ask, double bid, double trade)
            {
                AskPrice = ask;
                BidPrice = bid;
                TradePrice = trade;
                NewQuote = true;
            }

            /// <summary>
            /// Called by the tick only after UpdateOrderBoxQuote and RenewPositionInfoCurrentPrice
            /// have used the prices.
            /// </summary>
            public void ResetNewQuote()
            {
                NewQuote = false;
            }
        }

        /// <summary>
        /// Net position for one TempOrder.Key. Quantities and amounts are signed: OnDealReply
        /// stores buys as positive and sells as negative, so a short position has a negative Qty
        /// and TotalAmount. Settled figures live in SubmittedQty/SubmittedAmount, and partially
        /// filled orders still in progress are added live from _workingTempOrders.
        /// </summary>
        public class PositionInfo
        {
            public string BrokerSymbolName { get; private set; }
            public MTPA_MCSymbolInfo2 SymbolInfo { get; private set; }
            public string Account { get; private set; }

            /// <summary>
            /// Quantity from orders already finished through FinishOrder, or set directly by
            /// SetPosition.
            /// </summary>
            public double SubmittedQty { get; private set; }
            /// <summary>
            /// Signed money amount matching SubmittedQty; in the host's P/L it is multiplied by
            /// BigPointValue.
            /// </summary>
            public double SubmittedAmount { get; private set; }

            /// <summary>
            /// Read through SymbolInfo each time, so it reflects whatever the symbol cache parsed
            /// for this broker symbol.
            /// </summary>
            public double BigPointValue { get { return SymbolInfo.BigPointValue; } }
            public double CurrentPrice { get; private set; }
            /// <summary>
            /// Average entry price. Example: Qty 2 with TotalAmount 200 gives 100; a short Qty -2
            /// with TotalAmount -200 also gives 100 because of Math.Abs. A flat position returns 0
            /// instead of dividing by zero.
            /// </summary>
            public double AvgPrice { get { return Qty == 0 ? 0 : Math.Abs(TotalAmount / Qty); } }
            /// <summary>
            /// Example: CurrentPrice 105, Qty 2, TotalAmount 200, BigPointValue 50 gives (210 -
            /// 200) * 50 = 500. For the short side, Qty -2 and TotalAmount -200 at 105 give (-210 +
            /// 200) * 50 = -500, so a rising price shows a loss.
            /// </summary>
            public double OpenPL { get { return (CurrentPrice * Qty - TotalAmount) * BigPointValue; } }
            /// <summary>
            /// Fixed at 0; no realized profit is tracked here.
            /// </summary>
            public double RealizedPL { get { return 0; } }

            /// <summary>
            /// Protects _workingTempOrders, and the settled totals while FinishOrder moves an order
            /// out of the working set.
            /// </summary>
            private object _qtyLock = new object();
            /// <summary>
            /// Orders that have reported a partial fill but not finished. The same TempOrder object
            /// is updated in place by later deal replies, so the sums below always see its latest
            /// cumulative DealQty and TotalAmount.
            /// </summary>
            private HashSet<TempOrder> _workingTempOrders = new HashSet<TempOrder>();
            /// <summary>
            /// Settled quantity plus the current fills of working orders, truncated to int.
            /// Example: SubmittedQty 3 and working orders with DealQty 1 and -2 give 2.
            /// </summary>
            public int Qty
            {
                get
                {
                    double trackingQty = 0;
                    lock (_qtyLock)
                    {
                        foreach (var order in _workingTempOrders)
                        {
                            trackingQty += order.DealQty;
                        }
                    }
                    return (int)(SubmittedQty + trackingQty);
                }
            }
            /// <summary>
            /// Same summation as Qty, applied to the signed amounts, without truncation.
            /// </summary>
            public double TotalAmount
            {
                get
                {
                    double trackingTotalAmount = 0;
                    lock (_qtyLock)
                    {
                        foreach (var order in _workingTempOrders)
                        {
                            trackingTotalAmount += order.TotalAmount;
                        }
                    }
                    return SubmittedAmount + trackingTotalAmount;
                }
            }

            /// <summary>
            /// Used only to build log lines when a position changes.
            /// </summary>
            public string View()
            {
                return $"Symbol={SymbolInfo.SymbolName}, Qty={Qty}, CurrentPrice={CurrentPrice}, TotalAmount={TotalAmount}, AvgPrice={AvgPrice}, OpenPL={OpenPL}";
            }

            /// <summary>
            /// Starts flat: every quantity and amount is 0 until orders are registered or finished.
            /// </summary>
            public PositionInfo(string brokerSymbolName, MTPA_MCSymbolInfo2 symbolInfo, string account)
            {
                BrokerSymbolName = brokerSymbolName;
                SymbolInfo = symbolInfo;
                Account = account;
            }
            /// <summary>
            /// Called by the quote tick; OpenPL then uses the new price.
            /// </summary>
            public void SetCurrentPrice(double price)
            {
                CurrentPrice = price;
            }

            /// <summary>
            /// Replaces the settled quantity outright. Qty here already includes working orders, so
            /// the settled amount is reset to 0 only when settled and working fills net to zero;
            /// otherwise totalAmount is taken as given.
            /// </summary>
            public void SetPosition(int filledQty, double totalAmount)
            {
                SubmittedQty = filledQty;
                if (Qty == 0)
                {
                    SubmittedAmount = 0;
                }
                else
                {
                    SubmittedAmount = totalAmount;
                }
            }

            /// <summary>
            /// Adds the order to the working set once; HashSet plus the Contains check makes
            /// repeated partial-fill reports for the same order harmless.
            /// </summary>
            internal void RegistOrder(TempOrder order)
            {
                lock (_qtyLock)
                {
                    if (!_workingTempOrders.Contains(order))
                    {
                        _workingTempOrders.Add(order);
                    }
                }
            }

            /// <summary>
            /// Moves the order's final fills into the settled totals. If the order was never
            /// registered (filled in one report), it is still added to the settled figures, so an
            /// order does not need a partial fill first.
            /// </summary>
            internal void FinishOrder(TempOrder order)
            {
                lock (_qtyLock)
                {
                    if (_workingTempOrders.Contains(order))
                    {
                        _workingTempOrders.Remove(order);
                    }
                    // Example: SubmittedQty 2 and a finished sell with DealQty -2 leave
                    // SubmittedQty 0; the amount adds the order's signed TotalAmount the same way.
                    SubmittedQty += order.DealQty;
                    SubmittedAmount += order.TotalAmount;
                }
            }
        }

        /// <summary>
        /// One PositionInfo per TempOrder.Key, created on first fill and locked on the dictionary
        /// itself. Cleared when the engine reports a disconnect, logout or failed reconnect.
        /// </summary>
        Dictionary<string, PositionInfo> _positioninfos = new Dictionary<string, PositionInfo>();
        protected string m_ComSmybolPath = @"C:\\ProgramData\\TS Support\\MultiCharts64\\MAPX\";
        /// <summary>
        /// 多軍提供的預設程式路徑
        /// </summary>

        public const string ProgramDataPath = "";

        /// <summary>
        /// CLSID of the property window, provided by the subclass.
        /// </summary>
        public abstract string PropertyWindowCLSID { get; }

        // Internal properties
        #region MTPA_ITradingPluginInfo methods
        MTPA_OrdrsProcessingBasis MTPA_ITradingPluginInfo.OrdresProcessingBasis { get { return MTPA_OrdrsProcessingBasis.eMTPA_OPB_PerPositionBasis; } }
        #endregion

        #region MTPA_ITradingPlugin methods
        // Interface pointer that must be stored until Uninitialize is called.
        protected MTPA_HOST_ITradingPluginEvents Adviser_ = null;
        /// <summary>
        /// The same host object as Adviser_, cast to the version-3 event interface that most
        /// reports here use.
        /// </summary>
        protected MTPA_HOST_ITradingPluginEvents3 Adviser3_ = null;
        /// <summary>
        /// Stores the host callback first, because every later report to the host needs it. The
        /// explicit cast throws InvalidCastException if the host object does not implement
        /// MTPA_HOST_ITradingPluginEvents3.
        /// </summary>
        void MTPA_ITradingPlugin.Initialize(MTPA_HOST_ITradingPluginEvents Host)
        {
            Adviser_ = Host;
            Adviser3_ = (MTPA_HOST_ITradingPluginEvents3)Adviser_;
            WriteLogMsg(MessageLevel.Information, @"MTPA Plugin Initialize() 插件建立中...:" + Thread.CurrentThread.ManagedThreadId);
        }
        /// <summary>
        /// Drops both host references.
        /// </summary>
        void MTPA_ITradingPlugin.Uninitialize()
        {
            Adviser_ = null;
            Adviser3_ = null;
            WriteLogMsg(MessageLevel.Information, @"MTPA Plugin Uninitialize() 插件結束中...");
        }
        #region Trader: 版本雖無傳入 Login 但分送 Trader 時，會帶入 TraderId
        /// <summary>
        /// 在 MC 端開啟交易，此時 TraderId 值為 -2，從 UI 開啟交易時傳入
        /// </summary>
        /// <param name="TraderID"></param>
        private void funAddTraderId(int TraderID)
        {
            // -2 marks a trade opened from the host's UI, per the summary above; such traders get
            // no per-trader order list.
            if (TraderID != -2)
            {
                // Locking the dictionary itself is what funAddTraderIdOrderIdMap,
                // funDeleteTraderId and funDeleteOrderId also do, so all trader-list changes are
                // serialized on one monitor.
                lock (MCTraderId2OrderId)
                {
                    if (!MCTraderId2OrderId.TryGetValue(TraderID, out Dictionary<int, int> MCOrderIdList))
                    {
                        MCOrderIdList = new Dictionary<int, int>();
                        MCTraderId2OrderId.Add(TraderID, MCOrderIdList);
                    }
                }
            }
        }

        /// <summary>
        /// 將交易帳戶啟停狀態刪除
        /// </summary>
        /// <param name="TraderID"></param>
        private void funDeleteTraderId(int TraderID)
        {
            // funDeleteOrderId locks the same dictionary again; Monitor locks are re-entrant on
            // the same thread, so the nested lock does not deadlock.
            lock (MCTraderId2OrderId)
            {
                if (MCTraderId2OrderId.TryGetValue(TraderID, out Dictionary<int, int> MCOrderIdList))
                {
                    // ToArray takes a snapshot because funDeleteOrderId removes entries from this
                    // same inner dictionary, and removing while enumerating it directly would
                    // throw InvalidOperationException.
                    foreach (int _OrderId in MCOrderIdList.Values.ToArray())
                    {
                        funDeleteOrderId(TraderID, _OrderId);
                    }
                }
                // Removing a trader that was never added is a no-op, so DeleteTrader with an
                // unknown ID does nothing beyond logging.
                MCTraderId2OrderId.Remove(TraderID);
            }
        }

        /// <summary>
        /// 依據 TraderID 新增 OrderID 對應值，當 TraderID == -2 時，
        /// 只會將 OrderID 放入 OrderId2MCTraderId
        /// </summary>
        /// <param name="OrderId"></param>
        private void funAddTraderIdOrderIdMap(int TraderId, int OrderId)
        {
            // For -2 the per-trader list is skipped and only OrderId2MCTraderId is written.
            if (TraderId != -2)
            {
                lock (MCTraderId2OrderId)
                {
                    if (!MCTraderId2OrderId.TryGetValue(TraderId, out Dictionary<int, int> MCOrderIdList))
                    {
                        MCOrderIdList = new Dictionary<int, int>();
                        MCTraderId2OrderId.Add(TraderId, MCOrderIdList);
                    }

                    // The inner dictionary stores the order ID as both key and value, so it works
                    // as a set; a duplicate ID is left as is.
                    if (!MCOrderIdList.TryGetValue(OrderId, out int o_Val))
                    {
                        MCOrderIdList.Add(OrderId, OrderId);
                    }
                }
            }

            // Adds or overwrites, so the last trader ID recorded for an order wins. Placed outside
            // the lock on MCTraderId2OrderId.
            if (!OrderId2MCTraderId.TryGetValue(OrderId, out int i_Val))
            {
                OrderId2MCTraderId.Add(OrderId, TraderId);
            }
            else
            {
                OrderId2MCTraderId[OrderId] = TraderId;
            }
        }
        /// <summary>
        /// Undoes funAddTraderIdOrderIdMap: removes the order from the trader's list if present and
        /// marks the global entry with -99. Missing trader or order entries are ignored.
        /// </summary>
        private void funDeleteOrderId(int TraderId, int OrderId)
        {
            if (TraderId != -2)
            {
                lock (MCTraderId2OrderId)
                {
                    if (MCTraderId2OrderId.TryGetValue(TraderId, out Dictionary<int, int> MCOrderIdList) &&
                        MCOrderIdList.TryGetValue(OrderId, out int o_val))
                    {
                        MCOrderIdList.Remove(OrderId);
                    }
                }
            }

            if (OrderId2MCTraderId.TryGetValue(OrderId, out int i_Val))
            {
                OrderId2MCTraderId[OrderId] = -99;
            }
        }

        /// <summary>
        /// 在 Datafeed 交易管理員設定一個帳戶對應一個正在交易的商品名稱
        /// </summary>
        void MTPA_ITradingPlugin.CreateTrader(string BrokerSymbolName, int TraderID)
        {
            // Only records the trader; no engine call happens until an order is placed.
            WriteLogMsg(MessageLevel.Information, $"啟動自動交易(MCTP): BrokerSymbolName={BrokerSymbolName}, TraderID={TraderID}");

            funAddTraderId(TraderID);
            WriteLogMsg(MessageLevel.Information, $"CreateTrader(): BrokerSymbolName={BrokerSymbolName}, TraderID={TraderID},thread:{Thread.CurrentThread.ManagedThreadId}");
        }
        /// <summary>
        /// 在 Datafeed 交易管理員倒銷時，刪除相對應帳戶的交易商資訊
        /// </summary>
        void MTPA_ITradingPlugin.DeleteTrader(int TraderID)
        {
            // Removes the trader's order list and marks each of its orders as deleted in
            // OrderId2MCTraderId; orders at the engine are not cancelled here.
            WriteLogMsg(MessageLevel.Information, $"結束自動交易(MCTP): TradeID={TraderID}");

            funDeleteTraderId(TraderID);
        }
        /// <summary>
        /// The older PlaceOrder sends nothing and returns 0; orders reach the engine through
        /// MTPA_ITradingPlugin3.PlaceOrder.
        /// </summary>
        int MTPA_ITradingPlugin.PlaceOrder(int TraderID, string BrokerSymbolName, object AdditionalParams, MTPA_SOrder Order)
        {
            return 0;
        }
        /// <summary>
        /// The trader mapping is removed before the cancel is sent. The order stays in
        /// tempOrderList until the engine's CANCEL reply, which is what reports Cancelled to the
        /// host.
        /// </summary>
        void MTPA_ITradingPlugin.CancelOrder(int TraderID, int OrderID)
        {
            WriteLogMsg(MessageLevel.Information, $"刪單(MCTP): TradeID={TraderID}, OrderID={OrderID}");

            funDeleteOrderId(TraderID, OrderID);

            pelratorApi.CancelOrder(OrderID);
        }
        #endregion

        #region OperatetWorkstation: 登入與登出
        /// <summary>
        /// 登入券商下單服務
        /// </summary>
        void MTPA_ITradingPlugin.Connect(object ConnectionParams)
        {
            // While the engine is already connecting or disconnecting, the request is refused with
            // a short popup and nothing is reported to the host.
            if (pelratorApi.IsConnectionBusy)
            {
                PopupNotification.NotificationManager.Information("連線或斷線執行中:禁止連線", 3000);
                return;
            }

            // A repeated Connect just reports Connected again without touching the engine.
            if (MCIsConnected_)
            {
                WriteLogMsg(MessageLevel.Information, $"啟動連線(MCTP): 已連線");
                Adviser3_.OnConnectionState(MTPA_ConnectionState.eMTPA_CS_Connected, "已連線");
            }
            else
            {
                try
                {
                    // The host is told Connecting first; Connected is reported later, from
                    // PelratorApi_OnBrokerState when the engine sends CONNECTION_OK.
                    Adviser3_.OnConnectionState(MTPA_ConnectionState.eMTPA_CS_Connecting, "連線中");
                    pelratorApi.Start(false);
                }
                catch (Exception e)
                {
                    // A failure is only logged; this method reports no further state to the host.
                    WriteLogMsg(MessageLevel.Warning, $"啟動連線(MCTP) 失敗: Msg={e}");
                }
            }
        }
        /// <summary>
        /// 中斷卷商下單服務
        /// </summary>
        void MTPA_ITradingPlugin.Disconnect()
        {
            // Same busy guard as Connect, but here the host is also told Connecting before the
            // popup.
            if (pelratorApi.IsConnectionBusy)
            {
                Adviser3_.OnConnectionState(MTPA_ConnectionState.eMTPA_CS_Connecting, "忙祿中");
                PopupNotification.NotificationManager.Information("連線或斷線執行中:禁止斷線", 3000);
                return;
            }

            // The quote feed is closed before the engine, and the flag is cleared directly. This
            // method itself sends no Disconnected state to the host.
            QuoteApi.Disconnect();
            pelratorApi.Close();
            MCIsConnected_ = false;
        }
        /// <summary>
        /// Each query from the host is logged with the current flag.
        /// </summary>
        bool MTPA_ITradingPlugin.IsConnected { get { WriteLogMsg(MessageLevel.Information, $"Get MTPA_ITradingPlugin.IsConnected({MCIsConnected_})"); return MCIsConnected_; } }
        #endregion

        #region EHPlugIn: 送出委託
        /// <summary>
        /// Read by the base constructor when it builds PELRATOR. That happens before the subclass
        /// constructor body runs, so an override must not rely on state set in that body.
        /// </summary>
        protected abstract string _DefaultArkID { get; }



        /// <summary>
        /// 產生一組新的 MC 委託索引標籤
        /// </summary>
        /// <returns></returns>
        private int GetMCOrderID()
        {
            // Example: when the counter stands at int.MaxValue it is reset to 0 and the call
            // returns 1. IDs therefore stay in 1..int.MaxValue and are never 0 or negative, which
            // the reply handlers rely on with their MC_OrderID > 0 check.
            lock (_MC_ORDER_ID_LOCK)
            {
                if (_MC_ORDER_ID == int.MaxValue)
                {
                    _MC_ORDER_ID = 0;
                }
                return _MC_ORDER_ID += 1;
            }
        }

        /// <summary>
        /// 進行自動/手動交易時委託進入實際交易系統之前，確認與服務中止來送出委託
        /// </summary>
        int MTPA_ITradingPlugin3.PlaceOrder(int TraderId, string BrokerSymbolName, string Account, object AdditionalParams, MTPA_SOrder3 Order)
        {
            // Logs the full host request, then draws a new MC order ID, resolves the symbol,
            // converts category, time in force, entry kind and side into engine types, stores a
            // TempOrder and sends the order. The MC order ID is returned whether or not the engine
            // accepted it.
            WriteLogMsg(MessageLevel.Information, $"下單(MCTP): TradeId={TraderId}, BrokerSymbolName={BrokerSymbolName}, " +
                $"Account={Account}, AdditionalParams=[{AdditionalParams}], Order=[Action={Order.Action}, Category={Order.Category}, FromEntryID={Order.FromEntryID}, " +
                $"LimitPrice={Order.LimitPrice}, Quantity={Order.Quantity}, ReplacedOrderID={Order.ReplacedOrderID}, StopPrice={Order.StopPrice}, tag={Order.tag}, " +
                $"TIFGTDDate={Order.TIFGTDDate}, TIFType={Order.TIFType}, Type={Order.Type}]");

            // 取得委託單號
            int MC_OrderID = GetMCOrderID();

            // product name ==> Broker Symbol
            MTPA_MCSymbolInfo2 MCSymbolInfo2 = BrokerSymbolNameConvert2MCSymbolInfo2(BrokerSymbolName);
            // IOC時，或市價單 ， 需要報價
            bool isUsedDisplayPrice = false;
            // Filled with a live quote when one is fetched below, then overwritten per category in
            // the switch that follows.
            double dQuotePrice = 0.0;
            //300331: 報價單值會亂送, 因些直接判定是否是市價IOC單
            double dStopPrice = 0.0;

            // Get Quote: IOC || Market
            if (TraderId == -2
                || MTPA_OrdrCtgry.eMTPA_OC_Market == Order.Category
                )
            {
                // A quote is requested for UI-opened trades (TraderId -2) and for market orders.
                // Only market orders keep it as their price, since the category switch replaces
                // dQuotePrice for stop, limit and stop-limit. isUsedDisplayPrice stays true
                // whenever the quote was obtained and is passed to the engine.
                if (QuoteApi.FunGetQuote(MCSymbolInfo2.SymbolExchange, MCSymbolInfo2.SymbolName, out dQuotePrice))
                {
                    WriteLogMsg(MessageLevel.Information,
                        $"下單(MCTP) 取得報價: {MCSymbolInfo2.SymbolExchange} {MCSymbolInfo2.SymbolName}"
                        + $" Price={dQuotePrice}");
                    isUsedDisplayPrice = true;
                }
                else
                {
                    WriteLogMsg(MessageLevel.Information,
                        $"下單(MCTP) 未取得報價: {MCSymbolInfo2.SymbolExchange} {MCSymbolInfo2.SymbolName}");
                }
            }

            // OrderPriceCategory: 轉換定價方式
            OrderPType OrderPriceCategory;
            // Example: a stop-limit order with LimitPrice 101 and StopPrice 100 is sent as
            // StopLimit with price 101 and trigger 100; a plain stop is sent with price 0 and
            // trigger 100.
            switch (Order.Category)
            {
                case MTPA_OrdrCtgry.eMTPA_OC_Market:
                    {
                        OrderPriceCategory = OrderPType.Market;
                        // A market order with no live quote falls back to the host's LimitPrice as
                        // its price.
                        if (!isUsedDisplayPrice) { dQuotePrice = Order.LimitPrice; }
                        break;
                    }

                case MTPA_OrdrCtgry.eMTPA_OC_Stop:
                    {
                        OrderPriceCategory = OrderPType.Stop;
                        dQuotePrice = 0;
                        dStopPrice = Order.StopPrice;
                        break;
                    }

                case MTPA_OrdrCtgry.eMTPA_OC_Limit:
                    {
                        OrderPriceCategory = OrderPType.Limit;
                        dQuotePrice = Order.LimitPrice;
                        dStopPrice = 0;
                        break;
                    }

                case MTPA_OrdrCtgry.eMTPA_OC_StopLimit:
                    {
                        OrderPriceCategory = OrderPType.StopLimit;
                        dQuotePrice = Order.LimitPrice;
                        dStopPrice = Order.StopPrice;
                        break;
                    }

                // Any other category is sent as Market with whatever dQuotePrice already holds:
                // the fetched quote, or 0.
                default:
                    OrderPriceCategory = OrderPType.Market;
                    break;
            }

            // OrderTimeInForce: 轉換有效指示方式
            TimeInForce OrderTimeInForce = TimeInForce.IOC;
            // Starts at IOC, so eMTPA_TIF_Unsupported, eMTPA_TIF_AON and any unlisted value are
            // sent as IOC.
            switch (Order.TIFType)
            {
                case MTPA_OrdrTimeInForce.eMTPA_TIF_UNSPECIFIED:
                    {
                        // - 市價單 and 未指定 -> IOC
                        //   其他     and 未指定 -> ROD
                        if (OrderPriceCategory == OrderPType.Market)
                        {
                            OrderTimeInForce = TimeInForce.IOC;
                            // The resolved TIF is written back into Order before the TempOrder is
                            // built from it, so later host notifications carry IOC or DAY instead
                            // of UNSPECIFIED.
                            Order.TIFType = MTPA_OrdrTimeInForce.eMTPA_TIF_IOC;
                        }
                        else if (OrderPriceCategory == OrderPType.Limit || OrderPriceCategory == OrderPType.Stop || OrderPriceCategory == OrderPType.StopLimit)
                        {
                            OrderTimeInForce = TimeInForce.ROD;
                            Order.TIFType = MTPA_OrdrTimeInForce.eMTPA_TIF_DAY;
                        }
                        break;
                    }
                case MTPA_OrdrTimeInForce.eMTPA_TIF_DAY: { OrderTimeInForce = TimeInForce.ROD; break; }
                case MTPA_OrdrTimeInForce.eMTPA_TIF_IOC: { OrderTimeInForce = TimeInForce.IOC; break; }
                case MTPA_OrdrTimeInForce.eMTPA_TIF_FOK: { OrderTimeInForce = TimeInForce.FOK; break; }
                case MTPA_OrdrTimeInForce.eMTPA_TIF_Unsupported: break;
                case MTPA_OrdrTimeInForce.eMTPA_TIF_AON: break;
            }

            // OrderEType: 轉換倉位動作
            OrderEType OrderEntryKind = OrderEType.ET_AUTO;
            // Entry maps to ET_NEW and Exit to ET_COVER; any other type is left as ET_AUTO.
            switch (Order.Type)
            {
                case MTPA_OrdrType.eMTPA_OT_Entry: OrderEntryKind = OrderEType.ET_NEW; break;
                case MTPA_OrdrType.eMTPA_OT_Exit: OrderEntryKind = OrderEType.ET_COVER; break;
            }

            // BuySell: 轉換倉位方向
            BuySell OrderBuySell = BuySell.None;
            // Any action other than Buy or Sell is sent as BuySell.None.
            switch (Order.Action)
            {
                case MTPA_OrdrActn.eMTPA_OA_Buy: OrderBuySell = BuySell.Buy; break;
                case MTPA_OrdrActn.eMTPA_OA_Sell: OrderBuySell = BuySell.Sell; break;
            }

            // The as-cast yields null when the host passes no additional parameters or another
            // type, and the null-conditional then sends a null strategy name.
            AP_Side.TraderAdditionalForm.TraderAdditionalParams AdditionalParams2 = AdditionalParams as TraderAdditionalParams;

            WriteLogMsg(MessageLevel.Information, $"下單(MCTP) to PELRATOR: ({Account}, {MCSymbolInfo2.SymbolExchange}, {MCSymbolInfo2.SymbolName}, " +
                $"{AdditionalParams2?.StrategyName}, {OrderPriceCategory}, {OrderTimeInForce}, {OrderBuySell}, {OrderEntryKind}, {dQuotePrice}," +
                $" {dStopPrice}, {Order.Quantity}, {TraderId}, {isUsedDisplayPrice})");

            // The TempOrder is stored before the engine call so that a reply raised while
            // PlaceOrder is still running can already find it. Add throws if the ID is already
            // present.
            lock (OrderListLocker)
            {
                tempOrderList.Add(MC_OrderID, new TempOrder(BrokerSymbolName, MCSymbolInfo2, Account, MC_OrderID, Order));
            }

            // The fourth-from-last argument is true for every trader except the UI one (-2), and
            // the TraderId itself is passed on so the engine can refer back to the trader.
            bool bResult = pelratorApi.PlaceOrder(
                 MC_OrderID,                                    // 委託單號, MultiCharts 專用
                 Account,                                       // 帳號
                 MCSymbolInfo2.SymbolExchange,                  // 交易所
                 MCSymbolInfo2.SymbolName,                      // 商品名稱
                 AdditionalParams2?.StrategyName,               // 請於配置區設定, 券商代碼或名稱部分支援填寫
                 OrderPriceCategory,                            // 委託條件
                 OrderTimeInForce,                              // 委託效期 (Time in force)
                 OrderBuySell,                                  // 買 / 賣
                 OrderEntryKind,                                // 倉位動作 (新倉 / 平倉)
                 dQuotePrice,                                   // 委託價格 : Limit Price
                 dStopPrice,                                    // 委託價格 : Trigger Price
                 Order.Quantity,                                // 數量
                 TraderId != -2,                                // 下單類型的交易帳戶啟動與否，這與多軍交易帳戶無關, 若為 false，僅能透過 OeWebsite 看到報價費率
                 isUsedDisplayPrice,                            // 市價單與IOC的報價來源，若帶入 false ，實際送出時會帶配置或報價
                 TraderId                                       // 交易帳戶參照, 與 万軍提供的交易帳戶索引值相同, 取消委託時, 從此取得券商定義的商品名稱
                 );

            WriteLogMsg(MessageLevel.Information, $"下單(MCTP) to PELRATOR Result: {bResult}");
            // Only accepted orders are mapped to their trader; on failure the TempOrder stays in
            // tempOrderList and the ID is still returned.
            if (bResult)
            {
                funAddTraderIdOrderIdMap(TraderId, MC_OrderID);
            }

            // 回傳 MC 委託單 ID
            return MC_OrderID;
        }

        /// <summary>
        /// For the accounts category each engine account is reported with balance percent, equity
        /// percent and open P/L all set to 0. Other update categories are ignored.
        /// </summary>
        void MTPA_ITradingPlugin3.RequestUpdates(MTPA_UpdatableItems _update_cat)
        {
            switch (_update_cat)
            {
                case MTPA_UpdatableItems.eMTPA_UI_Accounts:
                    {
                        foreach (string acc in pelratorApi.GetAccountList())
                        {
                            Adviser3_.OnAccountUpdates(acc, MTPA_AccountAttribites.eMTPA_AA_BalancePrcnt, 0.0);
                            Adviser3_.OnAccountUpdates(acc, MTPA_AccountAttribites.eMTPA_AA_EquityPrcnt, 0.0);
                            Adviser3_.OnAccountUpdates(acc, MTPA_AccountAttribites.eMTPA_AA_OpenPL, 0.0);
                        }
                        break;
                    }
            }
        }
        #endregion

        #region MTPA_ITradingPlugin interface methods
        /// <summary>
        /// Returns null; virtual so a subclass can persist its connection parameters.
        /// </summary>
        public virtual byte[] SerializeConnectionParams(object Val)
        {
            return null;
        }
        public virtual object DeSerializeConnectionParams(byte[] Stream)
        {
            return null;
        }

        /// <summary>
        /// 當送出委託時，會進行自訂資料項目(Serialize)序化為位元組陣列
        /// </summary>
        byte[] MTPA_ITPSerializable.SerializeTraderAdditionalParams(object Val)
        {
            // The direct cast throws InvalidCastException for any other object type; a null Val
            // casts fine and SerializeImpl then returns null.
            return SerializeImpl((TraderAdditionalParams)Val);
        }

        /// <summary>
        /// 從自訂資料項目(Serialize)位元組陣列轉換為實際物件
        /// </summary>
        object MTPA_ITPSerializable.DeSerializeTraderAdditionalParams(byte[] Stream)
        {
            // Unreadable bytes come back as null, since DeSerializeImpl swallows the error and
            // returns default.
            return (TraderAdditionalParams)DeSerializeImpl<TraderAdditionalParams>(Stream);
        }
        #endregion

        #region MTPA_ITPSerializable methods
        /// <summary>
        /// No display names are offered; Accounts gives the engine's account list directly.
        /// </summary>
        string[] MTPA_ITradingPluginInfo2.AccountNames { get { return null; } }
        string[] MTPA_ITradingPluginInfo2.Accounts { get { return pelratorApi.GetAccountList(); } }
        /// <summary>
        /// Category comes from the parsed symbol cache; a broker symbol that fails to parse yields
        /// a default-initialized category.
        /// </summary>
        MTPA_MCSymbolCategories MTPA_ITradingPluginSymbology2.this[string BrokerSymbolName]
        {
            get
            {
                WriteLogMsg(MessageLevel.Information, $"MCTP->ITradingPluginSymbology2.get_SymbolCategory:{BrokerSymbolName}");

                MTPA_MCSymbolInfo2 MCSymbolInfo2 = BrokerSymbolNameConvert2MCSymbolInfo2(BrokerSymbolName);
                return MCSymbolInfo2.SymbolCategory;
            }
        }
        #endregion

        #region MTPA_ITradingPluginSymbology
        // This methods is needed when TradeStation retrieves the TradeStation Trading Plugin's
        // unique broker symbol name. When the TradeStation Trading Plugin receives messages
        // from a trader, it might request additional information about the symbols that trader
        // is using. This routine allows TradeStation to map the trader's symbol to the one used
        // by the trader's trade server, and request additional information about that symbol in
        // a manner that doesn't rely on the symbol's name.
        string MTPA_ITradingPluginSymbology3.get_BrokerSymbolName(MTPA_MCSymbolInfo2 MCSymbolInfo)
        {
            // Builds the pipe-separated broker symbol string from the host's symbol description;
            // see MCSymbolInfoMakeMCSymbolID for the layout.
            return MCSymbolInfo2MakeMCSymbolID(ref MCSymbolInfo);
        }
        /// <summary>
        /// Goes through the static cache, so each broker symbol string is parsed once per process.
        /// </summary>
        MTPA_MCSymbolInfo2 MTPA_ITradingPluginSymbology3.this[string BrokerSymbolName] { get { return BrokerSymbolNameConvert2MCSymbolInfo2(BrokerSymbolName); } }
        // This methods is needed when TradeStation retrieves the TradeStation Trading Plugin's
        // unique broker symbol name. When the TradeStation Trading Plugin receives messages
        // from a trader, it might request additional information about the symbols that trader
        // is using. This routine allows TradeStation to map the trader's symbol to the one used
        // by the trader's trade server, and request additional information about that symbol in
        // a manner that doesn't rely on the symbol's name.
        string MTPA_ITradingPluginSymbology.this[MTPA_MCSymbolInfo MCSymbolInfo]
        {
            // Older symbol description without BigPointValue; the generated string carries 1 in
            // that field.
            get
            {
                WriteLogMsg(MessageLevel.Information, $"MCTP->ITradingPluginSymbology.get_BrokerSymbolName:" +
                    $"Symbol:{MCSymbolInfo.SymbolName}, Root:{MCSymbolInfo.SymbolRoot},Exchange:{MCSymbolInfo.SymbolCategory}," +
                    $"Expiry{MCSymbolInfo.SymbolExchange}");

                // Returns an empty string when SymbolName is empty.
                return MCSymbolInfoMakeMCSymbolID(ref MCSymbolInfo);
            }
        }

        /// <summary>
        /// Nothing is queried here; positions reach the host through OnMarketPosition after fills.
        /// </summary>
        void MTPA_ITradingPluginSymbology.RequestMarketPosition(string BrokerSymbolName)
        {
        }

        /// <summary>
        /// 即時商品報價初始化
        /// </summary>
        /// <param name="BrokerSymbolName"></param>
        void MTPA_ITradingPluginSymbology.SubscribeToRT(string BrokerSymbolName)
        {
            // The feed-code-to-broker-symbol mapping is registered before subscribing, so the
            // first OnDisplayEvent for this symbol can already be routed. IsModify true replaces a
            // previous broker symbol for the same feed code. Any exception is logged and
            // swallowed.
            try
            {
                MTPA_MCSymbolInfo2 MCSymbolInfo2 = BrokerSymbolNameConvert2MCSymbolInfo2(BrokerSymbolName);
                AddQuote2MCSymbolName(MCSymbolInfo2.SymbolName, BrokerSymbolName, true);
                WriteLogMsg(MessageLevel.Information, $"MCTP->下單盒商品行情訂閱SubscribeToRT:{BrokerSymbolName}");
                QuoteApi.FunSubscribeCommodity(MCSymbolInfo2.SymbolExchange, MCSymbolInfo2.SymbolName, true, false);
            }
            catch (Exception ex)
            {
                WriteLogMsg(MessageLevel.Information, $"MCTP->下單盒商品行情訂閱SubscribeToRT Exception：{ex.Message}\n{ex.GetSimplifiedStackTrace()}");
            }
        }

        /// <summary>
        /// Removing the mapping stops OnDisplayEvent from updating the symbol's buffer; the buffer
        /// object itself stays in _mcQuoteBufferCollection. Exceptions are logged and swallowed.
        /// </summary>
        void MTPA_ITradingPluginSymbology.UnsubscribeFromRT(string BrokerSymbolName)
        {
            try
            {
                MTPA_MCSymbolInfo2 MCSymbolInfo2 = BrokerSymbolNameConvert2MCSymbolInfo2(BrokerSymbolName);
                RemoveQuote2MCSymbolName(MCSymbolInfo2.SymbolName);
                WriteLogMsg(MessageLevel.Information, $"MCTP->下單盒商品行情解訂閱UnsubscribeFromRT:{BrokerSymbolName}");
                QuoteApi.FunSubscribeCommodity(MCSymbolInfo2.SymbolExchange, MCSymbolInfo2.SymbolName, false, false);
            }
            catch (Exception ex)
            {
                WriteLogMsg(MessageLevel.Information, $"MCTP->下單盒商品行情解訂閱UnsubscribeFromRT Exception：{ex.Message}\n{ex.GetSimplifiedStackTrace()}");
            }
        }
        #endregion
        #region MTPA_ITradingPluginOrdersModify
        /// <summary>
        /// Tells the host that limit and stop prices may be modified.
        /// </summary>
        MTPA_ModifiableOrderFields MTPA_ITradingPluginOrdersModify.ModifiableFields { get { return MTPA_ModifiableOrderFields.eMTPA_MOF_LimitPrice | MTPA_ModifiableOrderFields.eMTPA_MOF_StopPrice; } }
        /// <summary>
        /// The older modify interface does nothing.
        /// </summary>
        void MTPA_ITradingPluginOrdersModify.ModifyOrder(int TraderId, int OrderID, string BrokerSymbolName, string Account, object AdditionalParams, MTPA_SOrder Order, MTPA_ModifiableOrderFields fFields)
        {

        }

        /// <summary>
        /// Looks up the stored order, swaps in the new order, and asks the engine to change price,
        /// trigger and quantity. If the engine answers -4, the stored order is restored and the
        /// host is told the order is Submitted with its original values.
        /// </summary>
        void MTPA_ITradingPluginOrders3Modify.ModifyOrder(int TraderId, int OrderID, string BrokerSymbolName, string Account, object AdditionalParams, MTPA_SOrder3 Order, MTPA_ModifiableOrderFields fFields)
        {
            WriteLogMsg(MessageLevel.Information, $"改單(MCTP): ({TraderId}, {OrderID}, {BrokerSymbolName}, {Account}, {AdditionalParams}, {Order}, {fFields})");

            // Covers orders already removed after a fill, cancel, rejection or disconnect; the
            // request is logged and dropped.
            if (!tempOrderList.TryGetValue(OrderID, out TempOrder oriOrder))
            {
                WriteLogMsg(MessageLevel.Warning, $"改單異常(MCTP):無法取得原始委託 ({TraderId}, {OrderID}, {BrokerSymbolName}, {Account}, {AdditionalParams}, {Order}, {fFields})");
                return;
            }

            // Kept so the stored order can be put back if the engine refuses the change.
            MTPA_SOrder3 oldOrder = oriOrder.Order;
            MTPA_SOrder3 newOrder = Order;
            double dOldOrderPrice = 0.0;
            double dOldTriggerPrice = 0.0;
            // Price and trigger are taken from the new order by category. A market order resends
            // the stored OrderPrice as both values, and any other category sends 0 for both.
            switch (Order.Category)
            {
                case MTPA_OrdrCtgry.eMTPA_OC_Market:
                    dOldOrderPrice = oriOrder.OrderPrice;
                    dOldTriggerPrice = oriOrder.OrderPrice;
                    break;
                case MTPA_OrdrCtgry.eMTPA_OC_Stop:
                    dOldTriggerPrice = Order.StopPrice;
                    break;
                case MTPA_OrdrCtgry.eMTPA_OC_Limit:
                    dOldOrderPrice = Order.LimitPrice;
                    break;
                case MTPA_OrdrCtgry.eMTPA_OC_StopLimit:
                    dOldOrderPrice = Order.LimitPrice;
                    dOldTriggerPrice = Order.StopPrice;
                    break;
            }

            // Stored before the engine call, so replies arriving during the call already report
            // the new order.
            oriOrder.Order = newOrder;
            // Only a result of -4 triggers the rollback; any other result leaves the new order in
            // place.
            if (pelratorApi.ModifyOrder(OrderID,
                                        dOldOrderPrice,
                                        dOldTriggerPrice,
                                        Order.Quantity) == -4)
            {
                // After the rollback, oriOrder.Order holds the original values that the log lines
                // and the Submitted report below show.
                oriOrder.Order = oldOrder;
                if (Order.Category == MTPA_OrdrCtgry.eMTPA_OC_Market)
                {
                    WriteLogMsg(MessageLevel.Warning, String.Format($"改單失敗(MCTP):回復成原始委託|OrderId={OrderID},數量由[{Order.Quantity}]恢復為[{oriOrder.Order.Quantity}]"));
                }
                else
                {
                    WriteLogMsg(MessageLevel.Warning, String.Format($"改單失敗(MCTP):回復成原始委託|OrderId={OrderID},數量由[{Order.Quantity}]恢復為[{oriOrder.Order.Quantity}],委託價由[{Order.LimitPrice}]恢復為[{oriOrder.Order.LimitPrice}],觸發價由[{Order.StopPrice}]恢復為[{oriOrder.Order.StopPrice}]"));
                }
                Adviser3_.OnOrderState(BrokerSymbolName,
                                       oriOrder.Account,
                                       OrderID,
                                       oriOrder.Order,
                                       MTPA_OrdrsStatus.eMTPA_OS_Submitted,
                                       0, 0.0, 0.0, String.Empty, String.Empty);
            }
        }
         #endregion

        #region MTPA_ITraderPropertiesInfo
        /// <summary>
        /// 有些版本設定中，會直接啟動額外檢視交易對應值
        /// </summary>
        object MTPA_ITraderPropertiesInfo.this[int TraderId, object _additional_params, MTPA_TraderProperties _property]
        {
            // Only the trader-account property is answered: AcInfo when it is set, otherwise an
            // empty string. Any other property raises a popup and then NotSupportedException; a
            // non-TraderAdditionalParams object makes the cast throw, while null gives an empty
            // string.
            get
            {
                TraderAdditionalParams addParam = (TraderAdditionalParams)_additional_params;

                switch (_property)
                {
                    case MTPA_TraderProperties.eMTPA_TP_TraderAccount:
                        if (!string.IsNullOrEmpty(addParam?.AcInfo))
                            return addParam.AcInfo;
                        return "";
                }

                PopupNotification.NotificationManager.Error("Unsupported property " + _property.ToString(), null, 5000);
                throw new NotSupportedException("Unsupported property " + _property.ToString());
            }
        }
        #endregion

        #region public class BaseImplMCTP
        public BaseImplMCTP(MCKind kind, string commonRegKey, string defaultLogPath, Icon icon, string caption, bool checkWebVer, PELRATOR.ETradeModule[] modules)
        {
            // The Windows Forms timer raises Tick on the thread that created it, through that
            // thread's message loop. It starts before anything else, so ticks can arrive even if
            // the rest of construction fails; with no buffers they do nothing.
            m_TickTimer = new System.Windows.Forms.Timer();
            m_TickTimer.Interval = 1000;
            m_TickTimer.Tick += UpdateQuotesEverySecond;
            m_TickTimer.Start();

            // kindId and the pipe name depend on the kind, and IntPtr.Size == 8 picks the 64-bit
            // pipe name in a 64-bit process. An unlisted kind shows an error popup and throws
            // ArgumentException, aborting construction.
            int kindId = -1;
            string pipeName = IntPtr.Size == 8 ? "FenviviaGuidePipe64" : "FenviviaGuidePipe";
            switch (kind)
            {
                case MCKind.MIND_K: kindId = 0; pipeName = IntPtr.Size == 8 ? "FenviviaGuidePipe64" : "FenviviaGuidePipe"; break;
                case MCKind.MIND_C: kindId = 1; pipeName = IntPtr.Size == 8 ? "TorrevelGuidePipe64" : "TorrevelGuidePipe"; break;
                case MCKind.MIND_Y: kindId = 2; pipeName = IntPtr.Size == 8 ? "ObbeRaGuidePipe64" : "ObbeRaGuidePipe"; break;
                case MCKind.MIND_F: kindId = 3; pipeName = IntPtr.Size == 8 ? "CapitalGuidePipe64" : "CapitalGuidePipe"; break;
                case MCKind.MIND_H: kindId = 4; pipeName = IntPtr.Size == 8 ? "TallaLioGuidePipe64" : "TallaLioGuidePipe"; break;
                case MCKind.MIND_P: kindId = 5; pipeName = IntPtr.Size == 8 ? "PresidentGuidePipe64" : "PresidentGuidePipe"; break;
                case MCKind.MIND_KGI: kindId = 6; pipeName = IntPtr.Size == 8 ? "KGIGuidePipe64" : "KGIGuidePipe"; break;
                default:
                    PopupNotification.NotificationManager.Error(string.Format($"未經許可的版本: {kind}"));
                    throw new ArgumentException(string.Format($"未經許可的版本: {kind}"));
            }
            // The suffix is appended to whichever pipe name was chosen above.
            pipeName += "_v12";

            try
            {
                // Calls the subclass before commonRegKey_ and pelratorApi are set, so the override
                // cannot use them.
                RegisterBroker(BrokerManager.Manager);
            }
            catch (Exception e)
            {
                // A popup is the only trace of this failure, since the engine that writes logs
                // does not exist yet.
                PopupNotification.NotificationManager.Error("下單機啟動失敗: " + e.Message);
                // If RegisterBroker fails, the constructor returns before pelratorApi is created and
                // before any events are wired.
                return;
            }



            // Stored before the engine is built because it is passed to the PELRATOR constructor.
            commonRegKey_ = commonRegKey;

            try
            {
                // The engine receives the kind, modules, registry key, allow key, default ark ID
                // and log path, all fixed for its lifetime.
                pelratorApi = new PELRATOR.PELRATOR(
                    kind,
                    modules,
                    commonRegKey_,
                    _API_ALLOW_KEY,
                    _DefaultArkID,
                    defaultLogPath);


                // Engine events are wired right after construction and before the quote feed is
                // initialised.
                pelratorApi.OnAccountList += PelratorApi_OnAccountList;
                pelratorApi.OnBrokerState += PelratorApi_OnBrokerState;
                pelratorApi.OnDealReply += PelratorApi_OnDealReply;
                pelratorApi.OnOrderReply += PelratorApi_OnOrderReply;

                // The engine can ask the plugin to subscribe or unsubscribe quotes itself through
                // these two events.
                pelratorApi.OnWashSubscribeQuotation += PelratorApi_OnWashSubscribeQuotation;
                pelratorApi.OnWashUnsubscribeQuotation += PelratorApi_OnWashUnsubscribeQuotation;

                // A failed modify and a modify made outside the host both end in
                // UpdateOrderPriceAndQty, which overwrites the stored order with the engine's
                // figures.
                pelratorApi.OnModifyOrderFailed += PelratorApi_OnModifyFailed;
                pelratorApi.OnExternalModifyOK += PelratorApi_OnExternalModifyOK;

                // Quote-feed log events are forwarded to the engine's quote logs.
                QuoteApi.OnLog += new KDFQuoteApi.OnLogEvent(OnLogEvent);
                QuoteApi.OnTraceLog += new KDFQuoteApi.OnTraceLogEvent(OnTraceLogEvent);
                QuoteApi.OnErrorLog += new KDFQuoteApi.OnErrorLogEvent(OnErrorLogEvent);
                QuoteApi.OnConnectState += new KDFQuoteApi.OnConnectStateEvent(OnConnectStateEvent);
                QuoteApi.OnDisplay += new KDFQuoteApi.OnDisplayEvent(OnDisplayEvent);
                // Raw quote data goes straight to pelratorApi, while display updates come back through
                // OnDisplayEvent.
                QuoteApi.OnReceive += new KDFQuoteApi.OnReceiveEvent(pelratorApi.QuoteApi_OnReceive);
                // The handler is empty, so subscription state changes have no effect.
                QuoteApi.OnSubscribeState += new KDFQuoteApi.OnSubscribeStateEvent(OnSubscribeStateEvent);
                // Initialised with the kind index and pipe name chosen above; the feed is
                // connected later, when the engine reports CONNECTION_OK.
                QuoteApi.FunInitalQuot(kindId, pipeName);

                WriteLogMsg(MessageLevel.Information, $"啟用行情API");

                // Writes the plugin and engine versions to the log once the engine exists.
                VerionLog();

                WriteLogMsg(MessageLevel.Information, $"下單機(PELRATOR)啟用完成: Kind={kind}, RegKey={commonRegKey_}");
            }
            catch (Exception e)
            {
                // Construction does not rethrow here, so the object is still created.
                string msg = $"下單機啟用失敗: regkey[{commonRegKey_}], err={e}";
                PopupNotification.NotificationManager.Error(msg);
                WriteLogMsg(MessageLevel.Warning, msg);
            }
        }

        /// <summary>
        /// Runs on the timer's thread. For each buffer marked new it pushes ask, trade and bid to
        /// the host, refreshes open P/L of positions in that symbol, then clears the mark. The
        /// whole pass holds _mcQuoteBufferLock.
        /// </summary>
        private void UpdateQuotesEverySecond(object sender, EventArgs e)
        {
            lock (_mcQuoteBufferLock)
            {
                foreach (var kvp in _mcQuoteBufferCollection)
                {
                    var buffer = kvp.Value;
                    if (buffer.NewQuote)
                    {
                        UpdateOrderBoxQuote(buffer);
                        RenewPositionInfoCurrentPrice(buffer.SymbolName, buffer.TradePrice);
                        buffer.ResetNewQuote();
                    }
                }
            }
        }

        /// <summary>
        /// Uses Adviser_ rather than Adviser3_ and sends three real-time updates in the order ask,
        /// trade, bid.
        /// </summary>
        private void UpdateOrderBoxQuote(MCQuoteBuffer buffer)
        {
            Adviser_.OnRealTime(buffer.MCSymbolName, MTPA_RTPriceType.eMTPA_RTPT_Ask, buffer.AskPrice);
            Adviser_.OnRealTime(buffer.MCSymbolName, MTPA_RTPriceType.eMTPA_RTPT_Trade, buffer.TradePrice);
            Adviser_.OnRealTime(buffer.MCSymbolName, MTPA_RTPriceType.eMTPA_RTPT_Bid, buffer.BidPrice);
        }

        /// <summary>
        /// Returns the feed's current price for the symbol, or 0 when no quote is available.
        /// </summary>
        private double PelratorApi_OnQueryRealtimeQuotation(string exchange, string symbol)
        {
            double price = 0;
            if (QuoteApi.FunGetQuote(exchange, symbol, out price))
            {
                return price;
            }
            return 0;
        }

        #region   即時報價 : 訂閱程序
        /// <summary>
        /// 將 GreenLight 商品代碼和 MC 商品代碼進行快取
        /// </summary>
        /// <param name="SymbolName"></param>
        /// <param name="BrokerSymbolName"></param>
        public static void AddQuote2MCSymbolName(string SymbolName, string BrokerSymbolName, bool IsModify)
        {
            // Static and shared by all instances. A new feed code is always added; an existing one
            // is replaced only when IsModify is true.
            lock (_QUOTE_TO_MCSYMBOLNAME_SD_LOCK)
            {
                if (Quote2MCSymbolNameSD.ContainsKey(SymbolName))
                {
                    if (IsModify)
                    {
                        Quote2MCSymbolNameSD[SymbolName] = BrokerSymbolName;
                    }
                }
                else
                {
                    Quote2MCSymbolNameSD.Add(SymbolName, BrokerSymbolName);
                }
            }
        }

        /// <summary>
        /// 將 GreenLight 商品代碼和 MC 商品代碼進行刪除
        /// </summary>
        /// <param name="SymbolName"></param>
        private static void RemoveQuote2MCSymbolName(string SymbolName)
        {
            // Removing an unknown code is a no-op.
            lock (_QUOTE_TO_MCSYMBOLNAME_SD_LOCK)
            {
                if (Quote2MCSymbolNameSD.ContainsKey(SymbolName))
                {
                    Quote2MCSymbolNameSD.Remove(SymbolName);
                }
            }
        }

        /// <summary>
        /// 依據 GreenLight 商品代碼, 轉換成 MC 商品代碼
        /// </summary>
        /// <param name="SymbolName"></param>
        public static string QuoteConvert2MCSymbolName(string SymbolName)
        {
            // Returns null when the feed code has no mapping. Reads without taking the lock.
            return Quote2MCSymbolNameSD.TryGetValue(SymbolName, out string BrokerSymbolName) ? BrokerSymbolName : null;
        }

        /// <summary>
        /// Subscription state changes are ignored.
        /// </summary>
        public void OnSubscribeStateEvent(TradeSessionState iState, string cExch, string cComm)
        {
        }
        #endregion 即時報價 : 訂閱程序

        public void OnConnectStateEvent(int iState, string msg)
        {
            // nothing
        }

        /// <summary>
        /// Called for each display update from the feed. Codes with no mapping from SubscribeToRT
        /// are ignored; otherwise the symbol's buffer is created on first use and updated, and the
        /// timer forwards it later.
        /// </summary>
        public void OnDisplayEvent(string cExch, string cComm, double dTickPrice, double dBidPrice, double dAskPrice)
        {
            if (Quote2MCSymbolNameSD.TryGetValue(cComm, out string mcSymbolName))
            {
                MCQuoteBuffer buffer;
                lock (_mcQuoteBufferLock)
                {
                    if (!_mcQuoteBufferCollection.TryGetValue(cComm, out buffer))
                    {
                        buffer = new MCQuoteBuffer(cComm, mcSymbolName);
                        _mcQuoteBufferCollection.Add(cComm, buffer);
                    }
                }

                buffer.UpdateQuote(dTickPrice, dTickPrice, dTickPrice);
            }
        }

        #region   下單程序 : 委託、成交回報

        #region PELRATOR : 委託／成交回報
        /// <summary>
        /// Used for partial fills: registers the order as working and reports the position's new
        /// quantity and average price to the host.
        /// </summary>
        private void UpdateTempOrderToPosition(TempOrder temp)
        {
            var position = FindOrCreatePositionInfo(temp);
            position.RegistOrder(temp);
            WriteLogMsg(MessageLevel.Information, $"更新部位(MCTP){position.View()}");
            Adviser3_.OnMarketPosition(temp.Symbol, position.Account, position.Qty, position.AvgPrice);
        }

        /// <summary>
        /// Used for complete fills: moves the order into the settled totals and reports the
        /// resulting position.
        /// </summary>
        private void FinishTempOrderToPosition(TempOrder temp)
        {
            var position = FindOrCreatePositionInfo(temp);
            position.FinishOrder(temp);
            WriteLogMsg(MessageLevel.Information, $"更新部位(MCTP){position.View()}");
            Adviser3_.OnMarketPosition(temp.Symbol, position.Account, position.Qty, position.AvgPrice);
        }
        /// <summary>
        /// Creates the position on the first fill for a key; later calls for the same key share the
        /// object.
        /// </summary>
        private PositionInfo FindOrCreatePositionInfo(TempOrder temp)
        {
            string key = temp.Key;
            lock (_positioninfos)
            {
                if (!_positioninfos.TryGetValue(key, out PositionInfo info))
                {
                    info = new PositionInfo(temp.Symbol, temp.SymbolInfo, temp.Account);
                    _positioninfos.Add(key, info);
                }
                return info;
            }
        }
        /// <summary>
        /// The positions are copied under the lock and the host is called outside it, so a slow
        /// host callback does not block fills updating _positioninfos.
        /// </summary>
        private void RenewPositionInfoCurrentPrice(string symbolName, double price)
        {
            PositionInfo[] infos;
            lock (_positioninfos)
            {
                infos = _positioninfos.Values.ToArray();
            }
            foreach (var info in infos)
            {
                // Matches on the parsed symbol name, the same value SubscribeToRT used as the feed
                // code, so every account holding that symbol gets the new price.
                if (info.SymbolInfo.SymbolName != symbolName)
                {
                    continue;
                }
                info.SetCurrentPrice(price);
                Adviser3_.OnPositionUpdates(info.BrokerSymbolName, info.Account, MTPA_PositionAttribites.eMTPA_PA_OpenPL, info.OpenPL);
            }
        }

        /// <summary>
        /// 透過 pelratorApi 發送委託並接收遞送委回報
        /// </summary>
        /// <param name="flag">用於表示委託回應的狀態。確定了已送出／異常／成功等狀態描述</param>
        /// <param name="orderId">在發送委託時代入的 SC 委託 ID : OrderNo，供 SC 端識別使用</param>
        /// <param name="orderNo">委託編號，此值將由交易所建立，供交易所識別此委託</param>
        /// <param name="orderPrice">委託價格</param>
        /// <param name="triggerPrice">觸發價格</param>
        /// <param name="message">回報標示</param>
        private void PelratorApi_OnOrderReply(MasterOrderState flag, int orderId, string orderNo, double orderPrice, double triggerPrice, string message)
        {
            // Converts the engine's order state into the host's order status and reports it with
            // the order's current fill figures. Orders that reach a final state (filled,
            // cancelled, rejected) are removed from tempOrderList.
            int MC_OrderID = orderId;
            WriteLogMsg(MessageLevel.Information, $"委託回報(MCTP): 更新後狀態={flag}, OrderID={orderId}, OrderNo={orderNo}, Msg={message}");

            // Replies with a non-positive ID or an ID not in tempOrderList, such as orders already
            // removed or cleared on disconnect, are ignored.
            if (MC_OrderID > 0 && tempOrderList.TryGetValue(MC_OrderID, out TempOrder temp))
            {
                MTPA_OrdrsStatus symbolState;
                switch (flag)
                {
                    // Waiting for confirmation and sent are both reported as Sent.
                    case MasterOrderState.WAITCONFIRM:
                    case MasterOrderState.SENDED:
                        symbolState = MTPA_OrdrsStatus.eMTPA_OS_Sent;
                        break;
                    // Pre-orders, stop orders and the OFF state count as Submitted, and the
                    // engine's current price and trigger are stored on the order.
                    case MasterOrderState.PREORDER:
                    case MasterOrderState.STOPORDER:
                    case MasterOrderState.OFF:
                        symbolState = MTPA_OrdrsStatus.eMTPA_OS_Submitted;
                        temp.OrderPrice = orderPrice;
                        temp.TriggerPrice = triggerPrice;
                        break;
                    // The position is settled before the order is dropped from tempOrderList, and
                    // the local temp still carries the figures for the report below.
                    case MasterOrderState.FILLED:
                        symbolState = MTPA_OrdrsStatus.eMTPA_OS_Filled;
                        FinishTempOrderToPosition(temp);
                        lock (OrderListLocker)
                        {
                            tempOrderList.Remove(MC_OrderID);
                        }
                        break;
                    // Cancelled and rejected orders are removed without touching positions; fills
                    // already registered for them stay in the working set.
                    case MasterOrderState.CANCEL:
                        symbolState = MTPA_OrdrsStatus.eMTPA_OS_Cancelled;
                        lock (OrderListLocker)
                        {
                            tempOrderList.Remove(MC_OrderID);
                        }
                        break;
                    case MasterOrderState.UNSUCCESSFUL:
                        symbolState = MTPA_OrdrsStatus.eMTPA_OS_Rejected;
                        lock (OrderListLocker)
                        {
                            tempOrderList.Remove(MC_OrderID);
                        }
                        break;
                    case MasterOrderState.PARTFILLED:
                        symbolState = MTPA_OrdrsStatus.eMTPA_OS_PartiallyFilled;
                        break;
                    // A pending delete or update is reported as PreModified.
                    case MasterOrderState.DELETING:
                    case MasterOrderState.UPDATE:
                        symbolState = MTPA_OrdrsStatus.eMTPA_OS_PreModified;
                        break;
                    // INIT and any unlisted state return without telling the host anything.
                    case MasterOrderState.INIT:
                        return;
                    default:
                        return;
                }

                WriteLogMsg(MessageLevel.Information, $"更新委託狀態(MCTP): {temp.Symbol}, {temp.Account}, {MC_OrderID}, {symbolState}, {orderNo}, {message}");

                // Reports with the tracked fill quantity, average price and last deal price held
                // by the TempOrder.
                Adviser3_.OnOrderState(temp.Symbol,
                                       temp.Account,
                                       MC_OrderID,
                                       temp.Order,
                                       symbolState,
                                       temp.DealQty_Track,
                                       temp.AvgPrice,
                                       temp.LastDealPrice,
                                       orderNo,
                                       message);


                WriteLogMsg(MessageLevel.Information, $"更新委託狀態(MCTP) 完成: {temp.Symbol}, {temp.Account}, {MC_OrderID}, {symbolState}, {orderNo}, {message}");

            }
        }

        /// <summary>
        /// 成交回報
        /// </summary>
        /// <param name="masterOrder">成交所屬的委託</param>
        /// <param name="orderNo">交易所的委託編號</param>
        /// <param name="deal">此筆成交資料</param>
        /// <param name="message">回報訊息</param>
        private void PelratorApi_OnDealReply(MasterOrder masterOrder, string orderNo, DealReplyData deal, string message)
        {
            // Handles fills: copies the engine's fill figures onto the TempOrder with
            // buy-positive, sell-negative signs, updates the position and reports to the host.
            // Only PARTFILLED and FILLED states are acted on.
            WriteLogMsg(MessageLevel.Information, $"成交回報(MCTP): Flag={masterOrder.State}, TradeID={masterOrder.TradeID}, OrderID={masterOrder.OrderID}, OrderNo={orderNo}, Msg={message}");

            int MC_OrderID = masterOrder.OrderID;

            // Same filter as the order reply: unknown or non-positive IDs are ignored.
            if (MC_OrderID > 0 && tempOrderList.TryGetValue(MC_OrderID, out TempOrder temp))
            {
                MTPA_OrdrActn orderAction = temp.Order.Action;
                string brokerSymbolName = temp.Symbol;
                string CM_Account = temp.Account;

                // Any state besides the two cases below falls out of the switch with nothing done.
                MTPA_OrdrsStatus symbolState = MTPA_OrdrsStatus.eMTPA_OS_PartiallyFilled;
                switch (masterOrder.State)
                {
                    case MasterOrderState.PARTFILLED:
                        //給定新狀態
                        symbolState = MTPA_OrdrsStatus.eMTPA_OS_PartiallyFilled;

                        // Values are assigned, not added, so each reply replaces the order's
                        // previous figures; since RegistOrder keeps one entry per order, the
                        // position counts only the latest ones. Example: a buy whose engine totals
                        // read 2 then 3 ends with DealQty 3, not 5.
                        temp.DealQty = orderAction == MTPA_OrdrActn.eMTPA_OA_Buy ? masterOrder.OrigFilledQty : -masterOrder.OrigFilledQty;
                        temp.TotalAmount = orderAction == MTPA_OrdrActn.eMTPA_OA_Buy ? masterOrder.OrigTotalAmount : -masterOrder.OrigTotalAmount;
                        temp.LastDealPrice = deal.ThisDealPrice;
                        UpdateTempOrderToPosition(temp);

                        Adviser3_.OnOrderState(
                                                brokerSymbolName,
                                                CM_Account,
                                                MC_OrderID,
                                                temp.Order,
                                                symbolState,
                                                temp.DealQty_Track,
                                                temp.AvgPrice,
                                                temp.LastDealPrice_Track,
                                                orderNo,
                                                message);
                        break;
                    case MasterOrderState.FILLED:
                        //给定新状态
                        symbolState = MTPA_OrdrsStatus.eMTPA_OS_Filled;
                        // For a pre-order the fill is valued at the order's own price: the trigger
                        // for an original stop type, else the order price, over the full order
                        // quantity. Example: a sell stop for 2 with trigger 95 gives DealQty -2,
                        // TotalAmount -190 and LastDealPrice 95.
                        if (masterOrder.IsPreOrder)
                        {
                            double dPrice = masterOrder.OriginalPtype == OrderPType.Stop ? masterOrder.OrigOrderTriggerPrice : masterOrder.OrigOrderPrice;
                            temp.DealQty = orderAction == MTPA_OrdrActn.eMTPA_OA_Buy ? masterOrder.OrigOrderQty : -masterOrder.OrigOrderQty;
                            temp.TotalAmount = orderAction == MTPA_OrdrActn.eMTPA_OA_Buy ? dPrice * masterOrder.OrigOrderQty : -(dPrice * masterOrder.OrigOrderQty);
                            temp.LastDealPrice = dPrice;
                        }
                        else if (masterOrder.IsAccountGroup || masterOrder.IsGroupSymbol)
                        {
                            temp.DealQty = orderAction == MTPA_OrdrActn.eMTPA_OA_Buy ? masterOrder.OrigOrderQty : -masterOrder.OrigOrderQty;
                            temp.TotalAmount = orderAction == MTPA_OrdrActn.eMTPA_OA_Buy ? deal.ThisAvgPrice * masterOrder.OrigOrderQty : -deal.ThisAvgPrice * masterOrder.OrigOrderQty;
                            temp.LastDealPrice = deal.ThisDealPrice;
                        }
                        else
                        {
                            // Otherwise the engine's filled quantity and total amount are used,
                            // signed by side as for partial fills.
                            temp.DealQty = orderAction == MTPA_OrdrActn.eMTPA_OA_Buy ? masterOrder.OrigFilledQty : -masterOrder.OrigFilledQty;
                            temp.TotalAmount = orderAction == MTPA_OrdrActn.eMTPA_OA_Buy ? masterOrder.OrigTotalAmount : -masterOrder.OrigTotalAmount;
                            temp.LastDealPrice = deal.ThisDealPrice;
                        }
                        // Settles the position, reports Filled, and only then drops the order from
                        // tempOrderList.
                        FinishTempOrderToPosition(temp);

                        Adviser3_.OnOrderState(
                                                brokerSymbolName,
                                                CM_Account,
                                                MC_OrderID,
                                                temp.Order,
                                                symbolState,
                                                temp.DealQty_Track,
                                                temp.AvgPrice,
                                                temp.LastDealPrice_Track,
                                                orderNo,
                                                message);

                        lock (OrderListLocker)
                        {
                            tempOrderList.Remove(MC_OrderID);
                        }
                        break;
                }
            }
        }
        #endregion

        #region PELRATOR : 經紀商基本服務狀態通知
        /// <summary>
        /// The connected flag is cleared on every event and set again only for CONNECTION_OK, so
        /// connecting and any unlisted flag leave the plugin reported as not connected.
        /// </summary>
        private void PelratorApi_OnBrokerState(StateFlag flag, string message)
        {
            WriteLogMsg(MessageLevel.Information, $"連線狀態(MCTP): Flag={flag}, Msg={message})");

            MCIsConnected_ = false;
            switch (flag)
            {
                case StateFlag.CONNECTION_OK:
                    {
                        WriteLogMsg(MessageLevel.Information, $"連線狀態(MCTP): 連線成功, Msg={message}");
                        // The host hears Connected here, and the quote feed is connected only
                        // after the engine is up.
                        Adviser3_.OnConnectionState(MTPA_ConnectionState.eMTPA_CS_Connected, message);
                        MCIsConnected_ = true;

                        // 連接報價 API
                        QuoteApi.Connect(3000);
                        break;
                    }
                case StateFlag.CONNECTION_SHUTDOWN:
                case StateFlag.LOGOUT:
                case StateFlag.USERID_UNUSABLE:
                case StateFlag.RECONNECTION_FAILED:
                    {
                        // All tracked orders and positions are discarded, so replies that arrive
                        // later for those order IDs are ignored and fills start from zero after
                        // reconnecting. The host's own position display is not reset here.
                        lock (OrderListLocker)
                        {
                            tempOrderList.Clear();
                        }
                        lock (_positioninfos)
                        {
                            _positioninfos.Clear();
                        }

                        WriteLogMsg(MessageLevel.Information, $"連線狀態(MCTP): 中斷連線, Msg={message}");
                        Adviser3_.OnConnectionState(MTPA_ConnectionState.eMTPA_CS_Disconnected, message);
                        break;
                    }
                // Only reported to the host; nothing is cleared.
                case StateFlag.CONNECTEING:
                    WriteLogMsg(MessageLevel.Information, $"連線狀態(MCTP): 連線中, Msg={message}");
                    Adviser3_.OnConnectionState(MTPA_ConnectionState.eMTPA_CS_Connecting, message);
                    break;
            }
        }
        /// <summary>
        /// 醫囑取消禁止訂閱的行情
        /// e.g. 期貨個股: 亞歷
        /// 在訂閱行情後會回送該訊息，用以讓我方訂閱最佳賣出賣進檔數
        /// </summary>
        /// <param name="symbol"></param>
        private void PelratorApi_OnWashUnsubscribeQuotation(string exch, string symbol)
        {
            // Engine-driven subscription changes pass true as the last argument, where host-driven
            // ones in SubscribeToRT and UnsubscribeFromRT pass false.
            QuoteApi.FunSubscribeCommodity(exch, symbol, false, true);
        }
        /// <summary>
        /// 醫囑禁止訂閱的行情
        /// e.g. 期貨個股: 亞歷
        /// 在重新訂閱行情後會回送該訊息，用以讓我方訂閱最佳賣出賣進檔數
        /// </summary>
        /// <param name="symbol"></param>
        private void PelratorApi_OnWashSubscribeQuotation(string exch, string symbol)
        {
            // Same call as the unsubscribe handler, with the subscribe argument set to true.
            QuoteApi.FunSubscribeCommodity(exch, symbol, true, true);
        }
        #endregion

        #endregion 下單程序 : 委託、成交回報
        #endregion MTPA_ITradingPlugin interface methods
        /// <summary>
        /// 多軍導入入口
        /// </summary>
        protected abstract void RegisterBroker(BrokerManager manager);

        #region 輔助函式
        /// <summary>
        /// 將字元組合成 MC 需求的字元
        /// [1|2]0700|TX|TX|0|TX202112|TX00|7|Y|TAIFEX|TSE
        /// index:kind: 0:FX 1:FU 2:FT 3:FO 4:ES 5:EF 6:ET 7:EO
        /// index:DayTrade: 是否為當沖單: 是 1, 否: 0
        /// </summary>
        /// <param name="MCSymbolInfo2"></param>
        public static string MCSymbolInfo2MakeMCSymbolID(ref MTPA_MCSymbolInfo2 MCSymbolInfo2)
        {
            // 如果沒有資訊，訂單傳送時會無法使用失敗

            return string.IsNullOrEmpty(MCSymbolInfo2.SymbolName)
                        ? string.Empty

                        : $"{(int)MCSymbolInfo2.SymbolCategory}"
                        + $"|{MCSymbolInfo2.SymbolExchange}"
                        + $"|{MCSymbolInfo2.SymbolName}"
                        + $"|{MCSymbolInfo2.SymbolExpiry:yyyy/MM/dd}"
                        + $"|{MCSymbolInfo2.BigPointValue}"
                        + $"|{MCSymbolInfo2.SymbolRoot}";
        }
        /// <summary>
        /// Both ID builders produce category|exchange|name|expiry|BigPointValue|root, with the
        /// expiry formatted yyyy/MM/dd; the slash in that format is the current culture's date
        /// separator. This older variant writes 1 for BigPointValue. Example: category 3, exchange
        /// EX, name AB and root AB give "3|EX|AB|&lt;expiry&gt;|1|AB". An empty SymbolName yields
        /// an empty string.
        /// </summary>
        public static string MCSymbolInfoMakeMCSymbolID(ref MTPA_MCSymbolInfo MCSymbolInfo)
        {
            // 如果沒有資訊，訂單傳送時會無法使用失敗

            return string.IsNullOrEmpty(MCSymbolInfo.SymbolName)
                    ? string.Empty

                    : $"{(int)MCSymbolInfo.SymbolCategory}"
                    + $"|{MCSymbolInfo.SymbolExchange}"
                    + $"|{MCSymbolInfo.SymbolName}"
                    + $"|{MCSymbolInfo.SymbolExpiry:yyyy/MM/dd}"
                    + $"|{1}"
                    + $"|{MCSymbolInfo.SymbolRoot}";
        }
        /// <summary>
        /// 將 MultiCharts 提供商品屬性轉入 MTPA_MCSymbolInfo2 再進行解析
        /// </summary>
        /// <param name="MCSymbolInfo2"></param>
        /// <param name="BrokerSymbolName"></param>
        private bool MakeMCSymbolInfo2(ref MTPA_MCSymbolInfo2 MCSymbolInfo2, string BrokerSymbolName)
        {
            // The while loop is a breakable block: every path either returns true or breaks within
            // the first pass. On any break SymbolName is cleared and false is returned.
            while (!string.IsNullOrEmpty(BrokerSymbolName))
            {
                string[] bsArray = BrokerSymbolName.Split('|');
                // At least four fields and a numeric first field are required. Category and
                // exchange are always taken from fields 0 and 1, whichever layout follows.
                if (bsArray.Length >= 4 && int.TryParse(bsArray[0], out int symbolCategory))
                {
                    MCSymbolInfo2.SymbolCategory = (MTPA_MCSymbolCategories)symbolCategory;
                    MCSymbolInfo2.SymbolExchange = bsArray[1];

                    // More than six fields selects the longer layout, with name at index 4, expiry
                    // at 6 and BigPointValue at 8. Any exception inside is logged and the method
                    // then returns true with whatever fields were already set.
                    if (bsArray.Length > 6)
                    {
                        //支援 MultiCharts 64 - 11
                        try
                        {
                            MCSymbolInfo2.SymbolName = bsArray[4];
                            // An unparsable BigPointValue leaves it at 0, which makes OpenPL 0 for
                            // positions in that symbol.
                            double.TryParse(bsArray[8], out MCSymbolInfo2.BigPointValue);
                            // An unparsable expiry breaks out, so the symbol is treated as failed.
                            if (!DateTime.TryParse(bsArray[6], out MCSymbolInfo2.SymbolExpiry))
                            {
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            WriteLogMsg(MessageLevel.Error, $"ToolsMCTP.MakeMCSymbolInfo2 Error:{BrokerSymbolName},Exception:{ex.Message}");
                        }
                    }
                    else
                    {
                        // The short layout mirrors the ID builders: name at 2, expiry at 3,
                        // BigPointValue at 4 and, with six or more fields, root at 5. Example:
                        // "3|EX|AB|<expiry>|200|AB" has six fields and gives name AB,
                        // BigPointValue 200 and root AB.
                        MCSymbolInfo2.SymbolName = bsArray[2];
                        double.TryParse(bsArray[4], out MCSymbolInfo2.BigPointValue);
                        if (!DateTime.TryParse(bsArray[3], out MCSymbolInfo2.SymbolExpiry))
                        {
                            break;
                        }
                        if (bsArray.Length >= 6)
                        {
                            MCSymbolInfo2.SymbolRoot = bsArray[5];//為了取得不同交便是兩張商品號一樣追加
                        }
                    }
                    return true;
                }

                break;
            }
            // Clearing the name marks the result as unusable: the ID builders return an empty
            // string for it.
            MCSymbolInfo2.SymbolName = string.Empty;
            return false; ;
        }

        /// <summary>
        /// 將字串代號轉換成 MTPA_MCSymbolInfo2 型態內容
        /// </summary>
        /// <param name="BrokerSymbolName"></param>
        /// <returns></returns>
        private MTPA_MCSymbolInfo2 BrokerSymbolNameConvert2MCSymbolInfo2(string BrokerSymbolName)
        {
            // The static cache means each broker symbol string is parsed once per process and
            // shared by all instances. The parse result is ignored, so a failed parse is cached
            // too, as an entry with an empty SymbolName.
            if (MCSymbolInfo2List.TryGetValue(BrokerSymbolName, out MTPA_MCSymbolInfo2 MCSymbolInfo2))
            {
                return MCSymbolInfo2;
            }

            MCSymbolInfo2 = new MTPA_MCSymbolInfo2();
            MakeMCSymbolInfo2(ref MCSymbolInfo2, BrokerSymbolName);
            MCSymbolInfo2List.Add(BrokerSymbolName, MCSymbolInfo2);

            return MCSymbolInfo2;
        }
        #endregion

        #region SerializeImpl
        /// <summary>
        /// XML 解碼
        /// </summary>
        /// <typeparam name="TObj"></typeparam>
        /// <param name="Stream"></param>
        public static TObj DeSerializeImpl<TObj>(byte[] Stream)
        {
            // DTD processing is prohibited and no resolver is set, so the XML cannot pull in
            // external entities. Any error, including a null byte array, returns default(TObj)
            // instead of throwing.
            try
            {
                XmlTextReader textReader = new XmlTextReader(new MemoryStream(Stream));
                textReader.DtdProcessing = DtdProcessing.Prohibit;
                textReader.XmlResolver = null;
                var xmlSerializer = new XmlSerializer(typeof(TObj));
                return (TObj)xmlSerializer.Deserialize(textReader);
            }
            catch
            {
                return default(TObj);
            }
        }

        /// <summary>
        /// Writes UTF-16 XML through a new XmlSerializer for TObj; a null value returns null so the
        /// host gets no bytes. DeSerializeImpl reads back the same format.
        /// </summary>
        public static byte[] SerializeImpl<TObj>(TObj Val)
        {
            if (Val != null)
            {
                var msm = new MemoryStream();
                XmlTextWriter textWriter = new XmlTextWriter(msm, Encoding.Unicode);

                var xmlSerializer = new XmlSerializer(typeof(TObj));
                xmlSerializer.Serialize(textWriter, Val);
                textWriter.Flush();

                return msm.ToArray();
            }
            return null;
        }
        #endregion

        #region 診斷與狀態紀錄

        /// <summary>
        /// 提供使用此下單機之驅動程式版本
        /// </summary>
        protected void VerionLog()
        {
            // Logs this assembly's name and version together with the engine's version.
            var selfVersion = Assembly.GetAssembly(this.GetType()).GetName();
            var libVersion = pelratorApi.Version;

            // v12.1.15.100 @ PELRATOR v7.7.0.100
            WriteLogMsg(MessageLevel.Information, $"版本: {selfVersion.Name} {selfVersion.Version} {"Release"} @ PELRATOR {libVersion}");
        }
        /// <summary>
        /// 記錄常寫入點
        /// </summary>
        /// <param name="msgLevel"></param>
        /// <param name="txt"></param>
        private void WriteLogMsg(MessageLevel msgLevel, string txt)
        {
            // Every log line goes through pelratorApi; an unknown level is written as information.
            switch (msgLevel)
            {
                case MessageLevel.Information: pelratorApi.InfoLog(txt); break;
                case MessageLevel.Warning: pelratorApi.WarningLog(txt); break;
                case MessageLevel.Error: pelratorApi.ErrorLog(txt); break;
                default: pelratorApi.InfoLog(txt); break;
            }
        }

        /// <summary>
        /// Quote-feed errors go to the engine's quote error log and its main error log.
        /// </summary>
        public void OnErrorLogEvent(string cMsg)
        {
            pelratorApi.QuoteErrorLog(cMsg);
            WriteLogMsg(MessageLevel.Error, cMsg);
        }
        /// <summary>
        /// Informational feed messages go only to the engine's quote log.
        /// </summary>
        public void OnLogEvent(string cMsg)
        {
            pelratorApi.QuoteInfoLog(cMsg);
        }
        /// <summary>
        /// Trace messages from the feed are discarded.
        /// </summary>
        public void OnTraceLogEvent(string cMsg)
        {
        }

        /// <summary>
        /// 回送改單失敗所需的原因
        /// </summary>
        private void PelratorApi_OnModifyFailed(int orderID, double oriPrice, double oriTriggerPrice, int oriQuantity)
        {
            // The engine supplies the order's original values, and they are written back onto the
            // stored order.
            UpdateOrderPriceAndQty(orderID, oriPrice, oriTriggerPrice, oriQuantity);
        }

        private void PelratorApi_OnExternalModifyOK(int orderID, double targetPrice, double targetTrigergPrice, int targetQuantity)
        {
            // The engine supplies the new target values of a change made outside the host.
            UpdateOrderPriceAndQty(orderID, targetPrice, targetTrigergPrice, targetQuantity);
        }

        /// <summary>
        /// Overwrites both the TempOrder's tracked prices and its order's quantity, limit and stop,
        /// then reports the order as Submitted with no fill figures. Orders no longer in
        /// tempOrderList are only logged.
        /// </summary>
        private void UpdateOrderPriceAndQty(int orderID, double oriPrice, double oriTriggerPrice, int oriQuantity)
        {
            if (!tempOrderList.TryGetValue(orderID, out TempOrder temp))
            {
                WriteLogMsg(MessageLevel.Warning, $"更新委託單數量價格失敗");
                return;
            }

            // Logged at warning level whether or not the update succeeds.
            WriteLogMsg(MessageLevel.Warning, $"更新委託單數量價格");

            temp.OrderPrice = oriPrice;
            temp.TriggerPrice = oriTriggerPrice;
            temp.Order.Quantity = oriQuantity;
            temp.Order.LimitPrice = oriPrice;
            temp.Order.StopPrice = oriTriggerPrice;

            Adviser3_.OnOrderState(temp.Symbol,
                                   temp.Account,
                                   orderID,
                                   temp.Order,
                                   MTPA_OrdrsStatus.eMTPA_OS_Submitted,
                                   0,
                                   0.0,
                                   0.0,
                                   string.Empty,
                                   string.Empty);
        }
        #endregion

        #region PELRATOR Handler

        /// <summary>
        /// 通報會員 ACC 狀態
        /// </summary>
        /// <param name="broker"></param>
        /// <param name="accounts"></param>
        /// <param name="msg"></param>
        private void PelratorApi_OnAccountList(string broker, string[] accounts, string msg)
        {
            // do nothing
        }

        #endregion PELRATOR Handler
        #endregion public class BaseImplMCTP
    }
}
