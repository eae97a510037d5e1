using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

using ATPluginInterface;
using Core.BaseBroker;
using Core.BaseImplMCTP.AP_Side;
using TraderAdditionalForm = Core.BaseImplMCTP.AP_Side.TraderAdditionalForm;
using Core.BaseImplMCTP.Tools;
using Core.PELRATOR;
using Core.MCOrderInterface;

using libKDFQuoteApi;

using DalraNix;

namespace Core.BaseImplMCTP
{
    using GlobalData = Core.GlobalData.GlobalData;
    [ComVisible(true)]
    public abstract class BaseImplMCTP : MTPA_ITradingPluginInfo,
                                         MTPA_ITradingPlugin,
                                         MTPA_ITradingPlugin3,
                                         MTPA_ITPSerializable,
                                         MTPA_ITradingPluginInfo2,
                                         MTPA_ITradingPluginSymbology,
                                         MTPA_ITradingPluginSymbology2,
                                         MTPA_ITradingPluginSymbology3,
                                         MTPA_ITradingPluginOrdersModify,
                                         MTPA_ITradingPluginOrders3Modify,
                                         MTPA_ITraderPropertiesInfo
    {
        #region 行情來源設定

        private const string _API_ALLOW_KEY = "YOUR-API-ALLOW-KEY";
        private libKDFQuoteApi.KDFQuoteApi QuoteApi = new libKDFQuoteApi.KDFQuoteApi(_API_ALLOW_KEY);

        private PELRATOR.PELRATOR pelratorApi;

        #endregion 行情來源設定

        private Dictionary<int, TempOrder> tempOrderList = new Dictionary<int, TempOrder>();
        private bool MCIsConnected_;
        private string commonRegKey_ = "";
        public const string ProgramDataPath = "";
        protected string m_ComSmybolPath = "C:\\\\ProgramData\\\\TS Support\\\\MultiCharts\\\\MAPX\\";

        /// <summary>
        /// 下單機商品代碼->MC SymbolInfo 緩衝
        /// </summary>
        private static Dictionary<string, MTPA_MCSymbolInfo2> MCSymbolInfo2List = new Dictionary<string, MTPA_MCSymbolInfo2>();

        private static Dictionary<string, string> Quote2MCSymbolNameSD = new Dictionary<string, string>(); //key=> 支援之報價商品名稱 value=>下單盒支援之MC商品名稱
        private static object _QUOTE_TO_MCSYMBOLNAME_SD_LOCK = new object();

        protected abstract string _DefaultArkID { get; }

        public abstract string PropertyWindowCLSID { get; }

        #region 計算委託

        private static Dictionary<int, int> OrderId2MCTraderId = new Dictionary<int, int>(); //OrderId對應到MCTraderId
        private static Dictionary<int, Dictionary<int, int>> MCTraderId2OrderId = new Dictionary<int, Dictionary<int, int>>(); //MCTraderId對應到OrderId
        private static object OrderListLocker = new object();//由於有共用的股數，所以需要加上thread lock，避免同時存取

        /// <summary>
        /// 新增MCTraderId、OrderId對應表
        /// </summary>
        private void funAddTraderId(int TraderID)
        {
            if (TraderID == -2)
            {//如果不是自動交易的委託就不處理
                return;
            }
            lock (MCTraderId2OrderId)
            {
                Dictionary<int, int> TmpOrderSD;
                if (!MCTraderId2OrderId.TryGetValue(TraderID, out TmpOrderSD))
                {
                    TmpOrderSD = new Dictionary<int, int>();
                    MCTraderId2OrderId.Add(TraderID, TmpOrderSD);
                }
            }
        }

        /// <summary>
        /// 刪除MCTraderId、OrderId對應表
        /// </summary>
        private void funDeleteTraderId(int TraderID)
        {
            lock (MCTraderId2OrderId)
            {
                Dictionary<int, int> TmpOrderSD;
                if (MCTraderId2OrderId.TryGetValue(TraderID, out TmpOrderSD))
                {//先刪除此TraderID的OrderId對應表
                    //刪除此MCTraderId對應的每個OrderId
                    foreach (int OrderId in TmpOrderSD.Values.ToArray())
                    {
                        funDeleteOrderId(TraderID, OrderId);
                    }
                }
                MCTraderId2OrderId.Remove(TraderID);//刪除此MCTraderId
            }
        }

        /// <summary>
        /// MCTraderId、OrderId對應
        /// </summary>
        /// <param name="TraderId"></param>
        /// <param name="OrderId"></param>
        private void funAddTraderIdOrderIdMap(int TraderId, int OrderId)
        {
            if (TraderId != -2)
            {//如果不是自動交易的委託就不處理
                lock (MCTraderId2OrderId)
                {
                    Dictionary<int, int> TmpOrderSD;
                    if (!MCTraderId2OrderId.TryGetValue(TraderId, out TmpOrderSD))
                    {
                        TmpOrderSD = new Dictionary<int, int>();
                        MCTraderId2OrderId.Add(TraderId, TmpOrderSD);
                    }
                    int TempOrderId;
                    if (!TmpOrderSD.TryGetValue(OrderId, out TempOrderId))
                    {
                        TmpOrderSD.Add(OrderId, OrderId);
                    }
                }
            }
            int TmpMCTrader;
            if (!OrderId2MCTraderId.TryGetValue(OrderId, out TmpMCTrader))
            {
                OrderId2MCTraderId.Add(OrderId, TraderId);
            }
            else
            {
                OrderId2MCTraderId[OrderId] = TraderId;
            }
        }

        /// <summary>
        /// 刪除MCTraderId、OrderId對應表
        /// </summary>
        private void funDeleteOrderId(int TraderId, int OrderId)
        {
            if (TraderId != -2)
            {//如果不是自動交易的委託就不處理
                lock (MCTraderId2OrderId)
                {
                    Dictionary<int, int> TmpOrderSD;
                    if (MCTraderId2OrderId.TryGetValue(TraderId, out TmpOrderSD))
                    {//先刪除此TraderID的OrderId對應表
                        int TempOrderId;
                        if (TmpOrderSD.TryGetValue(OrderId, out TempOrderId))
                        {
                            TmpOrderSD.Remove(OrderId);
                        }
                    }
                }
            }
            int TmpMCTrader;
            if (OrderId2MCTraderId.TryGetValue(OrderId, out TmpMCTrader))
            {
                OrderId2MCTraderId[OrderId] = -99;
            }
        }

        #endregion 計算委託

        protected MTPA_HOST_ITradingPluginEvents Adviser_;
        protected MTPA_HOST_ITradingPluginEvents3 Adviser3_;

        private object ConnectedTraderIDLocker = new object();

        #region 行情 (請依實際狀況修改)

        public void OnErrorLogEvent(string cMsg)
        {
            pelratorApi.QuoteErrorLog(cMsg);
            WriteLogMsg(MessageLevel.Error, cMsg);
        }
        public void OnLogEvent(string cMsg)
        {
            pelratorApi.QuoteInfoLog(cMsg);
        }
        public void OnTraceLogEvent(string cMsg)
        {
            pelratorApi.QuoteInfoLog(cMsg);
        }

        #endregion 行情 (請依實際狀況修改)

        private static void RemoveQuote2MCSymbolName(string SymbolName)
        {
            lock (_QUOTE_TO_MCSYMBOLNAME_SD_LOCK)
            {
                if (Quote2MCSymbolNameSD.ContainsKey(SymbolName))
                {
                    Quote2MCSymbolNameSD.Remove(SymbolName);
                }
            }
        }

        public static void AddQuote2MCSymbolName(string SymbolName, string BrokerSymbolName, bool IsModify)
        {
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

        public static string QuoteConvert2MCSymbolName(string SymbolName)
        {
            string MCSymbolName;
            if (Quote2MCSymbolNameSD.TryGetValue(SymbolName, out MCSymbolName))
            {
                return MCSymbolName;
            }
            else
                return null;
        }

        protected bool IsAdmin
        {
            get
            {
                WindowsIdentity idWindows = WindowsIdentity.GetCurrent();
                if (idWindows != null)
                {
                    WindowsPrincipal principal = new WindowsPrincipal(idWindows);
                    return principal.IsInRole(WindowsBuiltInRole.Administrator);
                }
                return false;
            }
        }

        public static TObj DeSerializeImpl<TObj>(byte[] Stream)
        {
            try
            {
                XmlTextReader xmlText = new XmlTextReader(new System.IO.MemoryStream(Stream));
                xmlText.DtdProcessing = DtdProcessing.Prohibit;
                XmlSerializer ser = new XmlSerializer(typeof(TObj));
                return (TObj)ser.Deserialize(xmlText);
            }
            catch
            {
                return default(TObj);
            }
        }

        public static byte[] SerializeImpl<TObj>(TObj Val)
        {
            if (Val != null)
            {
                System.IO.MemoryStream CStream = new System.IO.MemoryStream();
                XmlTextWriter xmlText = new XmlTextWriter(CStream,
                    System.Text.Encoding.Unicode);
                XmlSerializer ser = new XmlSerializer(typeof(TObj));
                ser.Serialize(xmlText, Val);
                xmlText.Flush();
                return CStream.ToArray();
            }
            return null;
        }

        #region 屬性
        ATPluginInterface.MTPA_OrdrsProcessingBasis MTPA_ITradingPluginInfo.OrdresProcessingBasis
        {
            get { return MTPA_OrdrsProcessingBasis.eMTPA_OPB_PerPositionBasis; }
        }

        #endregion 屬性

        #region 基本介面實作

        void MTPA_ITradingPlugin.Initialize(ATPluginInterface.MTPA_HOST_ITradingPluginEvents Host)
        {
            Adviser_ = Host;
            Adviser3_ = (MTPA_HOST_ITradingPluginEvents3)Adviser_;

            WriteLogMsg(MessageLevel.Information, "MTPA Plugin Initialize() 插件建立中...:" + System.Threading.Thread.CurrentThread.ManagedThreadId);
        }

        void MTPA_ITradingPlugin.Uninitialize()
        {
            Adviser_ = null;
            Adviser3_ = null;
            WriteLogMsg(MessageLevel.Information, "MTPA Plugin Uninitialize() 插件結束中...");
        }
        void MTPA_ITradingPlugin.CreateTrader(string BrokerSymbolName, int TraderID)
        {
            string SymbolName = BrokerSymbolName.Split('|')[2];
            GlobalData gData = GlobalData.GetInstance();
            gData.TraderMCSymbols[TraderID] = SymbolName;

            WriteLogMsg(MessageLevel.Information, string.Format("啟動自動交易(MCTP): BrokerSymbolName={0}, TraderID={1}", BrokerSymbolName, TraderID));
            funAddTraderId(TraderID);
            WriteLogMsg(MessageLevel.Information, string.Format("CreateTrader(): BrokerSymbolName={0}, TraderID={1},thread:{2}", BrokerSymbolName, TraderID, System.Threading.Thread.CurrentThread.ManagedThreadId));
        }

        void MTPA_ITradingPlugin.DeleteTrader(int TraderID)
        {
            GlobalData gData = GlobalData.GetInstance();
            if (gData.TraderMCSymbols.ContainsKey(TraderID))
            {
                gData.TraderMCSymbols.Remove(TraderID);
            }
            string key = "";
            foreach (var pair in gData.StrategySymbolTraderIDs)
            {
                if (pair.Value == TraderID)
                {
                    key = pair.Key;
                    break;
                }
            }
            if (!string.IsNullOrEmpty(key) && gData.StrategySymbolTraderIDs.ContainsKey(key))
            {
                gData.StrategySymbolTraderIDs.Remove(key);
            }

            WriteLogMsg(MessageLevel.Information, string.Format("結束自動交易(MCTP): TradeID={0}", TraderID));
            funDeleteTraderId(TraderID);
        }

        int MTPA_ITradingPlugin.PlaceOrder(int TraderID, string BrokerSymbolName, object AdditionalParams,
                                           MTPA_SOrder Order)
        {
            return 0;
        }

        void MTPA_ITradingPlugin.CancelOrder(int TraderID, int OrderID)
        {
            WriteLogMsg(MessageLevel.Information, string.Format("刪單(MCTP): TradeID={0}, OrderID={1}", TraderID, OrderID));
            funDeleteOrderId(TraderID, OrderID);
            pelratorApi.CancelOrder(OrderID);
        }


        void MTPA_ITradingPlugin.Connect(object ConnectionParams)
        {
            if (pelratorApi.IsConnectionBusy)
            {
                PopupNotification.NotificationManager.Information("連線或斷線執行中:禁止連線", 3000);
                return;
            }

            if (MCIsConnected_)
            {//已經連上的部分
                WriteLogMsg(MessageLevel.Information, "啟動連線(MCTP): 已連線");
                Adviser3_.OnConnectionState(MTPA_ConnectionState.eMTPA_CS_Connected, "已連線");
                pelratorApi.SendAppNotify_MCConnect();
                return;
            }

            try
            {
                pelratorApi.SendAppNotify_ExecuteMCConnect();
                Adviser3_.OnConnectionState(MTPA_ConnectionState.eMTPA_CS_Connecting, "連線中");
                pelratorApi.Start(false);//連線 啟動下單機
            }
            catch (Exception ex)
            {
                WriteLogMsg(MessageLevel.Warning, "啟動連線(MCTP) 失敗: Msg=" + ex);
            }
        }

        void MTPA_ITradingPlugin.Disconnect()
        {
            Disconnect();
        }

        private void Disconnect()
        {
            if (pelratorApi.IsConnectionBusy)
            {
                Adviser3_.OnConnectionState(MTPA_ConnectionState.eMTPA_CS_Connecting, "忙祿中");
                PopupNotification.NotificationManager.Information("連線或斷線執行中:禁止斷線", 3000);
                return;
            }

            QuoteApi.Disconnect();
            pelratorApi.SendAppNotify_ExecuteMCDisconnect();
            pelratorApi.Close();
            MCIsConnected_ = false;
        }

        bool MTPA_ITradingPlugin.IsConnected
        {
            get
            {
                WriteLogMsg(MessageLevel.Information,
                string.Format("Get MTPA_ITradingPlugin.IsConnected({0})", MCIsConnected_));
                return MCIsConnected_;
            }
        }

        int MTPA_ITradingPlugin3.PlaceOrder(int TraderId, string BrokerSymbolName, string Account,
                                            object AdditionalParams, MTPA_SOrder3 Order)
        {
            WriteLogMsg(MessageLevel.Information,
                string.Format(
                    "下單(MCTP): TradeId={0}, BrokerSymbolName={1}, Account={2}, AdditionalParams=[{3}], Order=[Action={4}, Category={5}, FromEntryID={6}, LimitPrice={7}, Quantity={8}, ReplacedOrderID={9}, StopPrice={10}, tag={11}, TIFGTDDate={12}, TIFType={13}, Type={14}]",
                    TraderId, BrokerSymbolName, Account,
                    AdditionalParams, Order.Action, Order.Category,
                    Order.FromEntryID, Order.LimitPrice, Order.Quantity, Order.ReplacedOrderID,
                    Order.StopPrice, Order.tag, Order.TIFGTDDate, Order.TIFType, Order.Type));


            #region 確認下單編號用

            //當下單數量到一定程度時會導致超過2147483647
            //故於此作確認
            int mcOrderId = pelratorApi.GetMCOrderID();
            if (mcOrderId >= int.MaxValue)
            {
                WriteLogMsg(MessageLevel.Error, string.Format(
                    "下單(MCTP)失敗:下單機可用委託序號不足，無法交易| TradeId={0}, BrokerSymbolName={1}, Account={2}, AdditionalParams=[{3}], Order=[Action={4}, Category={5}, FromEntryID={6}, LimitPrice={7}, Quantity={8}, ReplacedOrderID={9}, StopPrice={10}, tag={11}, TIFGTDDate={12}, TIFType={13}, Type={14}]",
                    TraderId, BrokerSymbolName, Account,
                    AdditionalParams, Order.Action, Order.Category,
                    Order.FromEntryID, Order.LimitPrice, Order.Quantity, Order.ReplacedOrderID,
                    Order.StopPrice, Order.tag, Order.TIFGTDDate, Order.TIFType, Order.Type)
                    );

                return mcOrderId;
            }

            #endregion 確認下單編號用

            MTPA_MCSymbolInfo2 MCSymbolInfo2 = BrokerSymbolNameConvert2MCSymbolInfo2(BrokerSymbolName);
            bool GotQuote = false;
            double LastDealPrice = 0;
            double StopPrice = 0;
            double Temp = 0;
            if (MTPA_OrdrCtgry.eMTPA_OC_Market == Order.Category)
            {
                if (QuoteApi.FunGetQuote(MCSymbolInfo2.SymbolExchange, MCSymbolInfo2.SymbolName, out Temp))
                {
                    WriteLogMsg(Core.BaseImplMCTP.Tools.MessageLevel.Information, string.Format("下單(MCTP) 取得報價: {0} {1} Price={2}", MCSymbolInfo2.SymbolExchange, MCSymbolInfo2.SymbolName, Temp));
                    GotQuote = true;
                    LastDealPrice = Temp;
                }
                else
                {
                    WriteLogMsg(Core.BaseImplMCTP.Tools.MessageLevel.Information, "下單(MCTP) 未取得報價: " + MCSymbolInfo2.SymbolExchange + " " + MCSymbolInfo2.SymbolName);
                }
            }

            OrderPType OrderType;
            switch (Order.Category)
            {
                case MTPA_OrdrCtgry.eMTPA_OC_Market:
                    //市價單
                    OrderType = OrderPType.Market;
                    if (!GotQuote)
                    {
                        Temp = Order.LimitPrice;
                    }
                    break;

                case MTPA_OrdrCtgry.eMTPA_OC_Stop:
                    //停損單
                    OrderType = OrderPType.Stop;
                    Temp = 0;
                    StopPrice = Order.StopPrice;
                    break;

                case MTPA_OrdrCtgry.eMTPA_OC_Limit:
                    //限價單
                    OrderType = OrderPType.Limit;
                    Temp = Order.LimitPrice;
                    StopPrice = 0;
                    break;

                case MTPA_OrdrCtgry.eMTPA_OC_StopLimit:
                    //停損限價單
                    OrderType = OrderPType.StopLimit;
                    Temp = Order.LimitPrice;
                    StopPrice = Order.StopPrice;
                    break;

                case MTPA_OrdrCtgry.eMTPA_OC_BracketOrder:
                default:
                    OrderType = OrderPType.Market;
                    break;
            }

            TimeInForce OrderTif = TimeInForce.IOC;
            switch (Order.TIFType)
            {
                case MTPA_OrdrTimeInForce.eMTPA_TIF_UNSPECIFIED:
                    //未定義
                    if (OrderType == OrderPType.Market)
                    {
                        OrderTif = TimeInForce.IOC;
                        Order.TIFType = MTPA_OrdrTimeInForce.eMTPA_TIF_IOC;
                    }
                    else if (OrderType == OrderPType.Limit || OrderType == OrderPType.Stop || OrderType == OrderPType.StopLimit)
                    {
                        OrderTif = TimeInForce.ROD;
                        Order.TIFType = MTPA_OrdrTimeInForce.eMTPA_TIF_DAY;
                    }
                    break;

                case MTPA_OrdrTimeInForce.eMTPA_TIF_DAY:
                    OrderTif = TimeInForce.ROD;
                    break;

                case MTPA_OrdrTimeInForce.eMTPA_TIF_IOC:
                    OrderTif = TimeInForce.IOC;
                    break;

                case MTPA_OrdrTimeInForce.eMTPA_TIF_FOK:
                    OrderTif = TimeInForce.FOK;
                    break;

                case MTPA_OrdrTimeInForce.eMTPA_TIF_AON:
                case MTPA_OrdrTimeInForce.eMTPA_TIF_Unsupported: //Unsupported的項目與LMX有衝突，不定義該項目
                default:

                    break;
            }

            OrderEType OEntryExit = OrderEType.Auto;
            switch (Order.Type)
            {
                case MTPA_OrdrType.eMTPA_OT_Entry:
                    OEntryExit = OrderEType.New;
                    break;

                case MTPA_OrdrType.eMTPA_OT_Exit:
                    OEntryExit = OrderEType.Cover;
                    break;

                case MTPA_OrdrType.eMTPA_OT_StopLimitLevels:
                default:
                    //缺失定義"停損限價"的委託類別
                    break;
            }

            BuySell BSorder = BuySell.UnKnown;
            switch (Order.Action)
            {
                case MTPA_OrdrActn.eMTPA_OA_Buy:
                    BSorder = BuySell.Buy;
                    break;

                case MTPA_OrdrActn.eMTPA_OA_Sell:
                    BSorder = BuySell.Sell;
                    break;

                case MTPA_OrdrActn.eMTPA_OA_BuyToCover:
                case MTPA_OrdrActn.eMTPA_OA_SellShort:
                default:
                    //實務上將不會發生這些狀況
                    break;
            }

            TraderAdditionalForm.TraderAdditionalParams ScriptData = AdditionalParams as TraderAdditionalForm.TraderAdditionalParams;

            WriteLogMsg(Core.BaseImplMCTP.Tools.MessageLevel.Information, string.Format("下單(MCTP) to PELRATOR: ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}, {12})",
                Account, MCSymbolInfo2.SymbolExchange, MCSymbolInfo2.SymbolName, ScriptData?.StrategyName,
                OrderType, OrderTif, BSorder, OEntryExit, Temp, StopPrice, Order.Quantity, TraderId, GotQuote));

            lock (OrderListLocker)
            {
                tempOrderList.Add(mcOrderId, new TempOrder(BrokerSymbolName, MCSymbolInfo2, Account, mcOrderId, Order));
            }

            bool result = pelratorApi.PlaceOrder(mcOrderId, Account, MCSymbolInfo2.SymbolExchange, MCSymbolInfo2.SymbolName, ScriptData?.StrategyName,
                                 OrderType, OrderTif, BSorder, OEntryExit, Temp, StopPrice, Order.Quantity, !(TraderId == -2), GotQuote, LastDealPrice,
                                 TraderId, ScriptData?.FenviviaSignalStrategyName);

            WriteLogMsg(Core.BaseImplMCTP.Tools.MessageLevel.Information, string.Format("下單(MCTP) to PELRATOR Result: {0}", result));
            if (result)
            {
                funAddTraderIdOrderIdMap(TraderId, mcOrderId);
            }
            return mcOrderId;
        }

        void MTPA_ITradingPlugin3.RequestUpdates(MTPA_UpdatableItems _update_cat)
        {
            switch (_update_cat)
            {
                case MTPA_UpdatableItems.eMTPA_UI_Accounts:
                    foreach (string Account in pelratorApi.GetAccountList())
                    {
                        Adviser3_.OnAccountUpdates(Account, MTPA_AccountAttribites.eMTPA_AA_BalancePrcnt, 0.0);
                        Adviser3_.OnAccountUpdates(Account, MTPA_AccountAttribites.eMTPA_AA_EquityPrcnt, 0.0);
                        Adviser3_.OnAccountUpdates(Account, MTPA_AccountAttribites.eMTPA_AA_OpenPL, 0.0);
                    }
                    break;

                case MTPA_UpdatableItems.eMTPA_UI_Positions:
                case MTPA_UpdatableItems.eMTPA_UI_Orders:
                case MTPA_UpdatableItems.eMTPA_UI_No_Updates:
                default:
                    break;
            }
        }

        public virtual byte[] SerializeConnectionParams(object Val)
        {
            return null;
        }

        public virtual object DeSerializeConnectionParams(byte[] Stream)
        {
            return null;
        }

        byte[] MTPA_ITPSerializable.SerializeTraderAdditionalParams(object Val)
        {
            return SerializeImpl((TraderAdditionalForm.TraderAdditionalParams)Val);
        }

        object MTPA_ITPSerializable.DeSerializeTraderAdditionalParams(byte[] Stream)
        {
            return DeSerializeImpl<TraderAdditionalForm.TraderAdditionalParams>(Stream);
        }

        string[] MTPA_ITradingPluginInfo2.AccountNames
        {
            get { return null; }
        }

        string[] MTPA_ITradingPluginInfo2.Accounts
        {
            get { return pelratorApi.GetAccountList(); }
        }

        MTPA_MCSymbolCategories MTPA_ITradingPluginSymbology2.this[string BrokerSymbolName]
        {
            get
            {
                WriteLogMsg(MessageLevel.Information,
                    "MCTP->ITradingPluginSymbology2.get_SymbolCategory:" + BrokerSymbolName);
                return BrokerSymbolNameConvert2MCSymbolInfo2(BrokerSymbolName).SymbolCategory;
            }
        }

        string MTPA_ITradingPluginSymbology3.get_BrokerSymbolName(MTPA_MCSymbolInfo2 MCSymbolInfo)
        {
            string BrokerSymbolName = MCSymbolInfo2MakeMCSymbolID(ref MCSymbolInfo);
            return BrokerSymbolName;
        }

        MTPA_MCSymbolInfo2 MTPA_ITradingPluginSymbology3.this[string BrokerSymbolName]
        {
            get
            {
                return BrokerSymbolNameConvert2MCSymbolInfo2(BrokerSymbolName);
            }
        }

        string MTPA_ITradingPluginSymbology.this[MTPA_MCSymbolInfo MCSymbolInfo]
        {
            get
            {
                WriteLogMsg(MessageLevel.Information,
                    string.Format("MCTP->ITradingPluginSymbology.get_BrokerSymbolName:Symbol:{0}, Root:{1},Exchange:{2},Expiry{3}", MCSymbolInfo.SymbolName, MCSymbolInfo.SymbolRoot, MCSymbolInfo.SymbolCategory, MCSymbolInfo.SymbolExchange, MCSymbolInfo.SymbolExpiry));
                string BrokerSymbolName = MCSymbolInfoMakeMCSymbolID(ref MCSymbolInfo);
                return BrokerSymbolName;
            }
        }

        /// <summary>
        /// 請MCTP先更新市場部位
        /// </summary>
        void MTPA_ITradingPluginSymbology.RequestMarketPosition(string BrokerSymbolName)
        {
        }

        /// <summary>
        /// 從MC接受監控商品之行情
        /// </summary>
        void MTPA_ITradingPluginSymbology.SubscribeToRT(string BrokerSymbolName)
        {
            try
            {
                MTPA_MCSymbolInfo2 MCSymbolInfo2 =
                    BrokerSymbolNameConvert2MCSymbolInfo2(BrokerSymbolName);
                // 此對應表是 1. 指定報價商品名稱與 2. MC檔字典內商品名稱 之對應表
                AddQuote2MCSymbolName(MCSymbolInfo2.SymbolName, BrokerSymbolName, true);

                WriteLogMsg(MessageLevel.Information, "MCTP->下單盒商品行情訂閱SubscribeToRT:" + BrokerSymbolName);
                QuoteApi.FunSubscribeCommodity(MCSymbolInfo2.SymbolExchange, MCSymbolInfo2.SymbolName, true, false);
            }
            catch (Exception Err)
            {
                WriteLogMsg(MessageLevel.Information, "MCTP->下單盒商品行情訂閱SubscribeToRT Exception：" + Err.Message + "\n" + Err.GetSimplifiedStackTrace());
            }
        }

        /// <summary>
        /// 停止接受監控商品之行情
        /// </summary>
        void MTPA_ITradingPluginSymbology.UnsubscribeFromRT(string BrokerSymbolName)
        {
            try
            {
                MTPA_MCSymbolInfo2 MCSymbolInfo2 =
                       BrokerSymbolNameConvert2MCSymbolInfo2(BrokerSymbolName);
                RemoveQuote2MCSymbolName(MCSymbolInfo2.SymbolName);

                WriteLogMsg(MessageLevel.Information, "MCTP->下單盒商品行情解訂閱UnsubscribeFromRT:" + BrokerSymbolName);
                QuoteApi.FunSubscribeCommodity(MCSymbolInfo2.SymbolExchange, MCSymbolInfo2.SymbolName, false, false);
            }
            catch (Exception Err)
            {
                WriteLogMsg(MessageLevel.Information, "MCTP->下單盒商品行情解訂閱UnsubscribeFromRT Exception：" + Err.Message + "\n" + Err.GetSimplifiedStackTrace());
            }
        }

        MTPA_ModifiableOrderFields MTPA_ITradingPluginOrdersModify.ModifiableFields
        {
            get
            {
                return MTPA_ModifiableOrderFields.eMTPA_MOF_Price | MTPA_ModifiableOrderFields.eMTPA_MOF_Quantity;
                //改價 與 改量
            }
        }

        void MTPA_ITradingPluginOrdersModify.ModifyOrder(int TraderId, int OrderID, string BrokerSymbolName,
                                                     string Account,
                                                     object AdditionalParams, MTPA_SOrder Order,
                                                     MTPA_ModifiableOrderFields fFields)
        {
            //not supported
        }

        void MTPA_ITradingPluginOrders3Modify.ModifyOrder(int TraderId, int OrderID, string BrokerSymbolName,
                                                     string Account,
                                                     object AdditionalParams, MTPA_SOrder3 Order,
                                                     MTPA_ModifiableOrderFields fFields)
        {
            WriteLogMsg(MessageLevel.Information,
                string.Format("改單(MCTP): ({0}, {1}, {2}, {3}, {4}, {5}, {6})",
                              TraderId, OrderID, BrokerSymbolName, Account, AdditionalParams, Order, fFields));

            TempOrder temporder;
            if (!tempOrderList.TryGetValue(OrderID, out temporder))
            {
                WriteLogMsg(MessageLevel.Warning,
                    string.Format("改單異常(MCTP):無法取得原始委託 ({0}, {1}, {2}, {3}, {4}, {5}, {6})",
                                TraderId, OrderID, BrokerSymbolName, Account, AdditionalParams, Order, fFields));
                return;
            }

            MTPA_SOrder3 oriOrder = temporder.Order;
            MTPA_SOrder3 newOrder = Order;
            double price = 0;
            double trigger = 0;

            switch (Order.Category)
            {
                case MTPA_OrdrCtgry.eMTPA_OC_Market:
                    price = temporder.OrderPrice;
                    trigger = temporder.OrderPrice;
                    break;

                case MTPA_OrdrCtgry.eMTPA_OC_Stop:
                    trigger = Order.StopPrice;
                    break;

                case MTPA_OrdrCtgry.eMTPA_OC_Limit:
                    price = Order.LimitPrice;
                    break;

                case MTPA_OrdrCtgry.eMTPA_OC_StopLimit:
                    price = Order.LimitPrice;
                    trigger = Order.StopPrice;
                    break;

                case MTPA_OrdrCtgry.eMTPA_OC_BracketOrder:
                default:
                    //缺失定義"停損限價"的委託類別
                    break;
            }
            //1.先改為新的
            temporder.Order = newOrder;

            //2.試圖讓下單盒修改
            if (pelratorApi.ModifyOrder(OrderID,
                                 price,
                                 trigger,
                                 Order.Quantity) == -4)
            {
                //不成功則回復原始值
                temporder.Order = oriOrder;

                if (Order.Category == MTPA_OrdrCtgry.eMTPA_OC_Market)
                {
                    WriteLogMsg(MessageLevel.Warning, string.Format(string.Format("改單失敗(MCTP):回復成原始委託|OrderId={0},數量由[{1}]恢復為[{2}]",
                        OrderID,
                        Order.Quantity,
                        temporder.Order.Quantity
                        )));
                }
                else
                {
                    WriteLogMsg(MessageLevel.Warning, string.Format(string.Format("改單失敗(MCTP):回復成原始委託|OrderId={0},數量由[{1}]恢復為[{2}],委託價由[{3}]恢復為[{4}],觸發價由[{5}]恢復為[{6}]",
                  OrderID,
                  Order.Quantity,
                  temporder.Order.Quantity,
                  Order.LimitPrice,
                  temporder.Order.LimitPrice,
                  Order.StopPrice,
                  temporder.Order.StopPrice
                  )));
                }

                Adviser3_.OnOrderState(BrokerSymbolName, temporder.Account, OrderID, temporder.Order, MTPA_OrdrsStatus.eMTPA_OS_Submitted, 0, 0, 0, string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// 交易者表頭的Tag
        /// </summary>
        /// <param name="TraderId"></param>
        /// <param name="_additional_params"></param>
        /// <param name="_property"></param>
        /// <returns></returns>
        object MTPA_ITraderPropertiesInfo.this[int TraderId, object _additional_params, MTPA_TraderProperties _property]
        {
            get
            {
                var _additional_paramsCapFut
                    = (TraderAdditionalForm.TraderAdditionalParams)_additional_params;
                //---------------------------------------
                #region 產生KwaySignalStrategyName

                string Symbol;
                GlobalData gData = GlobalData.GetInstance();
                if (_additional_paramsCapFut != null && gData.TraderMCSymbols.TryGetValue(TraderId, out Symbol))
                {
                    string FenviviaSignalStrategyName = _additional_paramsCapFut.FenviviaSignalStrategyName;
                    gData.StrategySymbolTraderIDs[Symbol + "_" + FenviviaSignalStrategyName] = TraderId;
                }
                #endregion 產生KwaySignalStrategyName
                //---------------------------------------

                MTPA_TraderProperties TraderProperties = _property;
                switch (TraderProperties)
                {
                    case MTPA_TraderProperties.eMTPA_TP_Account:
                        return _additional_paramsCapFut?.AcInfo ?? "";

                    default:
                        PopupNotification.NotificationManager.Error("Unsupported property " + _property.ToString(), null, 5000);
                        throw new NotSupportedException("Unsupported property " + _property.ToString());
                }
            }
        }
        #endregion 基本介面實作

        protected abstract void RegisterBroker(BrokerManager manager);

        public BaseImplMCTP(MCKind kind, string commonRegKey, string defaultLogPath, System.Drawing.Icon icon,
            string caption, bool checkWebVer, ETradeModule[] modules)
        {
            #region 檢查是否有使用系統管理者開啟

            try
            {
                if (!IsAdmin)
                {
                    throw new Exception("未使用系統管理員開啟程式，請以系統管理員身分與權限重啟程式");
                }
            }
            catch (Exception ex)
            {
                PopupNotification.NotificationManager.Error(ex.Message);

                //開啟說明視窗
                AdminHelpForm.HelpFormShow();
                return;
            }

            #endregion 檢查是否有使用系統管理者開啟

            //建立計時器
            m_TickTimer = new Timer();
            m_TickTimer.Interval = 1000;
            m_TickTimer.Tick += UpdateQuotesEverySecond;
            m_TickTimer.Start();

            int quoteKind;
            string pipeName;
            switch (kind)
            {
                case MCKind.Profession:
                    quoteKind = 0;
                    pipeName = IntPtr.Size == 8 ? "FenviviaGuidePipe64" : "FenviviaGuidePipe";
                    break;

                case MCKind.Concord:
                    quoteKind = 1;
                    pipeName = IntPtr.Size == 8 ? "ConordGuidePipe64" : "ConordGuidePipe";
                    break;

                case MCKind.Obbera:
                    quoteKind = 2;
                    pipeName = IntPtr.Size == 8 ? "ObbeRaGuidePipe64" : "ObbeRaGuidePipe";
                    break;

                case MCKind.Capital:
                    quoteKind = 3;
                    pipeName = IntPtr.Size == 8 ? "CapitalGuidePipe64" : "CapitalGuidePipe";
                    break;

                case MCKind.Tallalio:
                    quoteKind = 4;
                    pipeName = IntPtr.Size == 8 ? "TallaLioGuidePipe64" : "TallaLioGuidePipe";
                    break;

                case MCKind.President:
                    quoteKind = 5;
                    pipeName = IntPtr.Size == 8 ? "PresidentGuidePipe64" : "PresidentGuidePipe";
                    break;

                case MCKind.KGI:
                    quoteKind = 6;
                    pipeName = IntPtr.Size == 8 ? "KGIGuidePipe64" : "KGIGuidePipe";
                    break;

                case MCKind.MasterLink:
                    quoteKind = 7;
                    pipeName = IntPtr.Size == 8 ? "MasterLinkGuidePipe64" : "MasterLinkGuidePipe";
                    break;

                default:
                    PopupNotification.NotificationManager.Error("未經許可的版本: " + kind);
                    throw new ArgumentException("未經許可的版本: " + kind);
            }

            pipeName += "_v12";

            try
            {
                RegisterBroker(BrokerManager.Manager);
            }
            catch (Exception ex)
            {
                PopupNotification.NotificationManager.Error("下單機啟動失敗: " + ex.Message);
                return;
            }

            commonRegKey_ = commonRegKey;
            try
            {
                pelratorApi = new PELRATOR.PELRATOR(kind, modules, commonRegKey_, _API_ALLOW_KEY, _DefaultArkID, defaultLogPath);
                pelratorApi.OnAccountList += PelratorApi_OnAccountList;
                pelratorApi.OnBrokerState += PelratorApi_OnBrokerState;
                pelratorApi.OnDealReply += PelratorApi_OnDealReply;
                pelratorApi.OnOrderReply += PelratorApi_OnOrderReply;
                pelratorApi.OnWashSubscribeQuotation += PelratorApi_OnWashSubscribeQuotation;
                pelratorApi.OnWashUnsubscribeQuotation += PelratorApi_OnWashUnsubscribeQuotation;
                pelratorApi.OnModifyOrderFailed += PelratorApi_OnModifyFailed;
                pelratorApi.OnExternalModifyOK += PelratorApi_OnExternalModifyOK;
                pelratorApi.OnNeedMCTPCloseConnection += PelratorApi_OnNeedMCTPCloseConnection;
                pelratorApi.OnRequestMCTPVersionString += this.PelratorApi_OnRequestMCTPVersionString;

                #region Quote

                QuoteApi.OnLog += this.OnLogEvent;
                QuoteApi.OnTraceLog += this.OnTraceLogEvent;
                QuoteApi.OnErrorLog += this.OnErrorLogEvent;
                QuoteApi.OnConnectState += this.OnConnectStateEvent;
                QuoteApi.OnDisplay += this.OnDisplayEvent;
                QuoteApi.OnReceive += pelratorApi.QuoteApi_OnReceive;
                QuoteApi.OnSubscribeState += this.OnSubscribeStateEvent;

                QuoteApi.FunInitalQuot(quoteKind, pipeName);

                QuoteApi.OnDataFeedSourceState += this.QuoteApi_OnDataFeedSourceState;
                QuoteApi.OnDataFeedSourceStateLog += this.QuoteApi_OnDataFeedSourceStateLog;

                WriteLogMsg(MessageLevel.Information, "啟用行情API");

                #endregion Quote

                //啟動Kagic
                if (kind == MCKind.Profession)
                {
                    try
                    {
                        KagicCenter.KagicCenter.StartKagic();
                        KagicCenter.KagicCenter.OnKagicDataTriggered += OnKagicDataTriggered;
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("可能未獲得系統管理權限|詳細原因:" + ex.Message, ex);
                    }
                }

                VerionLog();

                WriteLogMsg(
                    Core.BaseImplMCTP.Tools.MessageLevel.Information,
                    string.Format("下單機(PELRATOR)啟用完成: Kind={0}, RegKey={1}", kind, commonRegKey_)
                    );
            }
            catch (Exception ex)
            {
                string Error = "下單機啟用失敗:" + ex.ToString() + "|regkey[" + commonRegKey_ + "]";
                PopupNotification.NotificationManager.Error(Error);
                WriteLogMsg(Core.BaseImplMCTP.Tools.MessageLevel.Warning, Error);
            }
        }

        private string PelratorApi_OnRequestMCTPVersionString()
        {
            var version = System.Reflection.Assembly.GetAssembly(GetType()).GetName().Version;

#if DEBUG
            var state = "Debug";
#else
            string state = "Release";
#endif
            return version + " - " + state;
        }

        private void PelratorApi_OnNeedMCTPCloseConnection()
        {
            Disconnect();
        }

        private Timer m_TickTimer;
        private SortedList<int, int> APTrder2MCTrader = new SortedList<int, int>(); //key-APTraderID,value-MCTraderID
        private SortedList<int, bool> ModifyOrderState = new SortedList<int, bool>(); //改單失敗的單號或是因為我們送出改單的單號都會放在這裡

        private void UpdateQuotesEverySecond(object sender, EventArgs e)
        {
            lock (_mcQuoteBufferLock)
            {
                foreach (KeyValuePair<string, MCQuoteBuffer> pair in _mcQuoteBufferCollection)
                {
                    MCQuoteBuffer buffer = pair.Value;
                    if (buffer.NewQuote)
                    {
                        UpdateOrderBoxQuote(buffer);
                        RenewPositionInfoCurrentPrice(buffer.SymbolName, buffer.TradePrice);
                        buffer.ResetNewQuote();
                    }
                }
            }
        }

        private void UpdateOrderBoxQuote(MCQuoteBuffer buffer)
        {
            Adviser_.OnRealTime(buffer.MCSymbolName, MTPA_RTPriceType.eMTPA_RTPT_Ask, buffer.AskPrice);
            Adviser_.OnRealTime(buffer.MCSymbolName, MTPA_RTPriceType.eMTPA_RTPT_Trade, buffer.TradePrice);
            Adviser_.OnRealTime(buffer.MCSymbolName, MTPA_RTPriceType.eMTPA_RTPT_Bid, buffer.BidPrice);
        }

        private double PelratorApi_OnQueryRealtimeQuotation(string exchange, string symbol)
        {
            double trade = 0.0;
            return QuoteApi.FunGetQuote(exchange, symbol, out trade) ? trade : 0.0;
        }

        public void OnSubscribeStateEvent(TradeSessionState iState, string cExch, string cComm)
        {
        }

        public void OnConnectStateEvent(int iState, string msg)
        {
        }

        public void OnDisplayEvent(string cExch, string cComm, double dTickPrice, double dBidPrice, double dAskPrice)
        {
            string McSymbolName;
            if (Quote2MCSymbolNameSD.TryGetValue(cComm, out McSymbolName))
            {
                MCQuoteBuffer buffer;

                lock (_mcQuoteBufferLock)
                {
                    if (!_mcQuoteBufferCollection.TryGetValue(cComm, out buffer))
                    {
                        buffer = new MCQuoteBuffer(cComm, McSymbolName);
                        _mcQuoteBufferCollection.Add(cComm, buffer);
                    }
                }

                buffer.UpdateQuote(dTickPrice, dTickPrice, dTickPrice);
            }
        }

        private void QuoteApi_OnDataFeedSourceState(string source, string iState, string msg)
        {
            pelratorApi.SetDataFeedConnectState(source, iState, msg);
        }

        private void QuoteApi_OnDataFeedSourceStateLog(string cMsg)
        {
            pelratorApi.InfoLog(cMsg);
        }

        private void OnKagicDataTriggered(string header, string value)
        {
            pelratorApi.ReportKagicData(header, value);
        }

        #region 回報

        //委託: 每來一次
        private void PelratorApi_OnOrderReply(MasterOrderState flag, int orderId, string orderNo, double orderPrice,
                                          double triggerPrice, string message)
        {
            int WorkOrderTag = orderId;

            WriteLogMsg(MessageLevel.Information, string.Format("委託回報(MCTP): 更新後狀態={0}, OrderID={1}, OrderNo={2}, Msg={3}", flag, orderId, orderNo, message));

            // 處理委託部分
            TempOrder temporder;
            if ((WorkOrderTag > 0) && tempOrderList.TryGetValue(WorkOrderTag, out temporder))
            {
                MTPA_OrdrsStatus Mstatus;
                switch (flag)
                {
                    case MasterOrderState.Null:
                    case MasterOrderState.MCSaved:
                        return;

                    case MasterOrderState.Sending: //下單要求
                    case MasterOrderState.SendOK: //商品狀態回報
                        Mstatus = MTPA_OrdrsStatus.eMTPA_OS_Sent;
                        break;

                    case MasterOrderState.OrderOK: //正常
                    case MasterOrderState.PreOrder: //下單機委託成功
                    case MasterOrderState.Cancelling: //刪單
                        {
                            temporder.OrderPrice = orderPrice;
                            temporder.TriggerPrice = triggerPrice;
                            Mstatus = MTPA_OrdrsStatus.eMTPA_OS_Submitted;
                        }
                        break;

                    case MasterOrderState.DealAll: //成功，刪除紀錄
                        {
                            Mstatus = MTPA_OrdrsStatus.eMTPA_OS_Filled;
                            FinishTempOrderToPosition(temporder);
                            lock (OrderListLocker)
                            {
                                tempOrderList.Remove(WorkOrderTag);
                            }
                        }
                        break;

                    case MasterOrderState.Canceled: //已撤
                        {
                            Mstatus = MTPA_OrdrsStatus.eMTPA_OS_Cancelled;
                            lock (OrderListLocker)
                            {
                                tempOrderList.Remove(WorkOrderTag);
                            }
                        }
                        break;

                    case MasterOrderState.Rejected: //失敗，刪除紀錄
                        {
                            Mstatus = MTPA_OrdrsStatus.eMTPA_OS_Rejected;
                            lock (OrderListLocker)
                            {
                                tempOrderList.Remove(WorkOrderTag);
                            }
                        }
                        break;

                    case MasterOrderState.PartDeal: //部分成交
                        {
                            Mstatus = MTPA_OrdrsStatus.eMTPA_OS_PartiallyFilled;
                        }
                        break;

                    case MasterOrderState.Modify_Cancelling: //尚未完成的改價
                    case MasterOrderState.Modify_Ordering: //已完成改價 or 改價失敗
                        {
                            Mstatus = MTPA_OrdrsStatus.eMTPA_OS_PreModified;
                        }
                        break;

                    case MasterOrderState.AutoSwitching: //沒平完
                    case MasterOrderState.Washing: //洗價中
                    default:
                        return;
                }

                WriteLogMsg(MessageLevel.Information, string.Format("更新委託狀態(MCTP): {0}, {1}, {2}, {3}, {4}, {5}", temporder.Symbol, temporder.Account, WorkOrderTag, Mstatus, orderNo, message));
                Adviser3_.OnOrderState(temporder.Symbol,
                                    temporder.Account,
                                    WorkOrderTag,
                                    temporder.Order,
                                    Mstatus,
                                    temporder.DealQty_Track,
                                    temporder.AvgPrice,
                                    temporder.LastDealPrice_Track,
                                    orderNo,
                                    message);
                WriteLogMsg(MessageLevel.Information, string.Format("更新委託狀態(MCTP) 完成: {0}, {1}, {2}, {3}, {4}, {5}", temporder.Symbol, temporder.Account, WorkOrderTag, Mstatus, orderNo, message));
            }
        }

        //成交回報
        private void PelratorApi_OnDealReply(MasterOrder masterOrder, string orderNo, DealReplyData deal, string message)
        {
            WriteLogMsg(MessageLevel.Information, string.Format("成交回報(MCTP): Flag={0}, TradeID={1}, OrderID={2}, OrderNo={3}, Msg={4}", masterOrder.State, masterOrder.TradeID, masterOrder.OrderID, orderNo, message));

            int WorkOrderTag = masterOrder.OrderID;
            if ((WorkOrderTag > 0) && tempOrderList.ContainsKey(WorkOrderTag))
            {
                TempOrder temporder = tempOrderList[WorkOrderTag];
                var action = temporder.Order.Action;
                var MCSymbolName = temporder.Symbol;
                var Account = temporder.Account;

                // 處理成交部分
                MTPA_OrdrsStatus Mstatus = MTPA_OrdrsStatus.eMTPA_OS_PartiallyFilled;
                switch (masterOrder.State)
                {
                    case MasterOrderState.PartDeal: //部分成交

                        Mstatus = MTPA_OrdrsStatus.eMTPA_OS_PartiallyFilled;
                        temporder.DealQty = action == MTPA_OrdrActn.eMTPA_OA_Buy ? masterOrder.OrigFilledQty : -masterOrder.OrigFilledQty;
                        temporder.TotalAmount = action == MTPA_OrdrActn.eMTPA_OA_Buy ? masterOrder.OrigTotalAmount : -masterOrder.OrigTotalAmount;
                        temporder.LastDealPrice = deal.ThisDealPrice;
                        UpdateTempOrderToPosition(temporder);
                        Adviser3_.OnOrderState(MCSymbolName, Account, WorkOrderTag, temporder.Order, Mstatus, temporder.DealQty_Track, temporder.AvgPrice, temporder.LastDealPrice_Track, orderNo, message);
                        break;

                    case MasterOrderState.DealAll: //成功
                        Mstatus = MTPA_OrdrsStatus.eMTPA_OS_Filled;
                        // 成交均價
                        if (masterOrder.IsPreOrder)
                        {
                            var orderPrice = (masterOrder.OriginalPtype == OrderPType.Stop)
                                ? masterOrder.OrigOrderTriggerPrice
                                : masterOrder.OrigOrderPrice;

                            temporder.DealQty = action == MTPA_OrdrActn.eMTPA_OA_Buy ? masterOrder.OrigOrderQty : -masterOrder.OrigOrderQty;
                            temporder.TotalAmount = action == MTPA_OrdrActn.eMTPA_OA_Buy ? orderPrice * masterOrder.OrigOrderQty : -(orderPrice * masterOrder.OrigOrderQty);
                            temporder.LastDealPrice = orderPrice;
                        }
                        else
                        {
                            if (masterOrder.IsAccountGroup)
                            {
                                temporder.DealQty = action == MTPA_OrdrActn.eMTPA_OA_Buy ? masterOrder.OrigOrderQty : -masterOrder.OrigOrderQty;
                                temporder.TotalAmount = action == MTPA_OrdrActn.eMTPA_OA_Buy ? deal.ThisAvgPrice * masterOrder.OrigOrderQty : -deal.ThisAvgPrice * masterOrder.OrigOrderQty;
                                temporder.LastDealPrice = deal.ThisDealPrice;
                            }
                            else if (masterOrder.IsGroupSymbol)
                            {
                                temporder.DealQty = action == MTPA_OrdrActn.eMTPA_OA_Buy ? masterOrder.OrigOrderQty : -masterOrder.OrigOrderQty;
                                temporder.TotalAmount = action == MTPA_OrdrActn.eMTPA_OA_Buy ? deal.ThisAvgPrice * masterOrder.OrigOrderQty : -deal.ThisAvgPrice * masterOrder.OrigOrderQty;
                                temporder.LastDealPrice = deal.ThisDealPrice;
                            }
                            else if (masterOrder.IsStrategyOffShelves)
                            {
                                temporder.DealQty = action == MTPA_OrdrActn.eMTPA_OA_Buy ? masterOrder.OrigOrderQty : -masterOrder.OrigOrderQty;
                                temporder.TotalAmount = action == MTPA_OrdrActn.eMTPA_OA_Buy ? deal.ThisAmount : -deal.ThisAmount;
                                temporder.LastDealPrice = deal.ThisDealPrice;
                            }
                            else
                            {
                                temporder.DealQty = action == MTPA_OrdrActn.eMTPA_OA_Buy ? masterOrder.OrigFilledQty : -masterOrder.OrigFilledQty;
                                temporder.TotalAmount = action == MTPA_OrdrActn.eMTPA_OA_Buy ? masterOrder.OrigTotalAmount : -masterOrder.OrigTotalAmount;
                                temporder.LastDealPrice = deal.ThisDealPrice;
                            }
                        }

                        FinishTempOrderToPosition(temporder);
                        Adviser3_.OnOrderState(MCSymbolName, Account, WorkOrderTag, temporder.Order, Mstatus, temporder.DealQty_Track, temporder.AvgPrice, temporder.LastDealPrice_Track, orderNo, message);

                        //單子完結
                        lock (OrderListLocker)
                        {
                            this.tempOrderList.Remove(WorkOrderTag);
                        }

                        break;

                    case MasterOrderState.Null:
                    case MasterOrderState.MCSaved:
                    case MasterOrderState.Sending: //下單要求
                    case MasterOrderState.SendOK: //商品狀態回報
                    case MasterOrderState.OrderOK: //正常
                    case MasterOrderState.PreOrder: //下單機委託成功
                    case MasterOrderState.Cancelling: //刪單
                    case MasterOrderState.Canceled: //已撤
                    case MasterOrderState.Rejected: //失敗，刪除紀錄
                    case MasterOrderState.Modify_Cancelling: //尚未完成的改價
                    case MasterOrderState.Modify_Ordering: //已完成改價 or 改價失敗
                    case MasterOrderState.AutoSwitching: //沒平完
                    case MasterOrderState.Washing: //洗價中
                    default:
                        break;
                }
            }
        }

        private void PelratorApi_OnBrokerState(StateFlag flag, string message)
        {
            WriteLogMsg(MessageLevel.Information, string.Format("連線狀態(MCTP): Flag={0}, Msg={1})", flag, message));
            MCIsConnected_ = false;
            switch (flag)
            {
                case StateFlag.Connected:
                    WriteLogMsg(MessageLevel.Information, "連線狀態(MCTP): 連線成功, Msg=" + message);
                    Adviser3_.OnConnectionState(MTPA_ConnectionState.eMTPA_CS_Connected, message);
                    pelratorApi.SendAppNotify_MCConnect();
                    MCIsConnected_ = true;
                    QuoteApi.Connect(3000);
                    break;

                case StateFlag.Error:
                case StateFlag.TimeoutDisconnected:
                case StateFlag.Disconnected:
                case StateFlag.LogonDisconnected:
                    lock (OrderListLocker)
                    {
                        tempOrderList.Clear();
                    }
                    lock (_positioninfos)
                    {
                        _positioninfos.Clear();
                    }
                    WriteLogMsg(MessageLevel.Information, "連線狀態(MCTP): 中斷連線, Msg=" + message);
                    Adviser3_.OnConnectionState(MTPA_ConnectionState.eMTPA_CS_Disconnected, message);
                    pelratorApi.SendAppNotify_MCDisconnect();
                    break;

                case StateFlag.NotConnected:
                    WriteLogMsg(MessageLevel.Information, "連線狀態(MCTP): 連線中, Msg=" + message);
                    Adviser3_.OnConnectionState(MTPA_ConnectionState.eMTPA_CS_Connecting, message);
                    break;

                case StateFlag.UserSigningIn:
                case StateFlag.UserSigningOut:
                    break;
            }
        }

        private void PelratorApi_OnAccountList(string broker, string[] accounts, string msg)
        {
        }

        private void PelratorApi_OnWashUnsubscribeQuotation(string exch, string symbol)
        {
            QuoteApi.FunSubscribeCommodity(exch, symbol, false, true);
        }

        private void PelratorApi_OnWashSubscribeQuotation(string exch, string symbol)
        {
            QuoteApi.FunSubscribeCommodity(exch, symbol, true, true);
        }

        private void PelratorApi_OnModifyFailed(int orderID, double oriPrice, double oriTriggerPrice, int oriQuantity)
        {
            UpdateOrderPriceAndQty(orderID, oriPrice, oriTriggerPrice, oriQuantity);
        }

        private void PelratorApi_OnExternalModifyOK(int orderID, double targetPrice, double targetTrigergPrice,
                                                int targetQuantity)
        {
            UpdateOrderPriceAndQty(orderID, targetPrice, targetTrigergPrice, targetQuantity);
        }

        private void UpdateOrderPriceAndQty(int orderID, double oriPrice, double oriTriggerPrice, int oriQuantity)
        {
            //1\委託單內容數量修改
            TempOrder temporder;
            if (!tempOrderList.TryGetValue(orderID, out temporder))
            {
                WriteLogMsg(MessageLevel.Warning, string.Format("更新委託單數量價格失敗"));
                return;
            }

            WriteLogMsg(MessageLevel.Warning, string.Format(string.Format("更新委託單數量價格|oriPrice={0},oriTriggerPrice={1},oriQuantity={2}",
                oriPrice,
                oriTriggerPrice,
                oriQuantity
                )));
            temporder.OrderPrice = oriPrice;
            temporder.TriggerPrice = oriTriggerPrice;
            temporder.Order.Quantity = oriQuantity;
            temporder.Order.LimitPrice = oriPrice;
            temporder.Order.StopPrice = oriTriggerPrice;
            //2.重新告知MC端此單狀態，且為建立完成
            Adviser3_.OnOrderState(
                brokerSymbolName: temporder.Symbol,
                account: temporder.Account,
                orderID: orderID,
                Order: temporder.Order,
                OrderStatus: MTPA_OrdrsStatus.eMTPA_OS_Submitted,
                FilledQuantity: 0,
                AvgFilledPrice: 0,
                LastFilledPrice: 0,
                BrokerOrderID: string.Empty,
                informativeMessage: string.Empty);
        }

        #endregion 回報

        protected void VerionLog()
        {
            var pluginVersion = System.Reflection.Assembly.GetAssembly(GetType()).GetName();
            var Version = pluginVersion.Version;
#if DEBUG
            var state = "Debug";
#else
            var state = "Release";
#endif

            System.Version apiVersion = pelratorApi.Version;

            WriteLogMsg(Core.BaseImplMCTP.Tools.MessageLevel.Information, string.Format(
                                "版本: {0} {1} {2} @ PELRATOR {3}",
                                pluginVersion.Name, Version, state, apiVersion));
        }

        private void WriteLogMsg(MessageLevel msgLevel, string txt)
        {
            switch (msgLevel)
            {
                case Core.BaseImplMCTP.Tools.MessageLevel.Information:
                    pelratorApi.InfoLog(txt);
                    break;

                case MessageLevel.Warning:
                    pelratorApi.WarningLog(txt);
                    break;

                case MessageLevel.Error:
                    pelratorApi.ErrorLog(txt);
                    break;

                default:
                    pelratorApi.InfoLog(txt);
                    break;
            }
        }

        #region 私有方法

        #region 自動交易中的計算部分

        /// <summary>
        /// 清算持倉單的佇列
        /// </summary>
        private Dictionary<string, BaseImplMCTP.PositionInfo> _positioninfos = new Dictionary<string, PositionInfo>();

        private PositionInfo FindOrCreatePositionInfo(TempOrder temp)
        {
            string key = temp.Key;
            PositionInfo found;
            lock (_positioninfos)
            {
                if (!this._positioninfos.TryGetValue(key, out found))
                {
                    found = new PositionInfo(temp.Symbol, temp.SymbolInfo, temp.Account);
                    this._positioninfos.Add(key, found);
                }
            }
            return found;
        }

        /// <summary>
        /// 在下單機回報後，記錄此新單
        /// </summary>
        /// <param name="temp"></param>
        private void UpdateTempOrderToPosition(TempOrder temp)
        {
            PositionInfo position = FindOrCreatePositionInfo(temp);
            position.RegistOrder(temp);

            WriteLogMsg(MessageLevel.Information, "更新部位(MCTP)" + position.View());

            Adviser3_.OnMarketPosition(
                brokerSymbolName: temp.Symbol,
                account: position.Account,
                marketPosition: position.Qty,
                price: position.AvgPrice);
        }

        /// <summary>
        /// 成交之後刷新本訂單到部位中
        /// </summary>
        /// <param name="temp"></param>
        private void FinishTempOrderToPosition(TempOrder temp)
        {
            PositionInfo position = FindOrCreatePositionInfo(temp);
            position.FinishOrder(temp);

            WriteLogMsg(MessageLevel.Information, "更新部位(MCTP)" + position.View());

            Adviser3_.OnMarketPosition(
                brokerSymbolName: temp.Symbol,
                account: position.Account,
                marketPosition: position.Qty,
                price: position.AvgPrice);
        }

        private void RenewPositionInfoCurrentPrice(string symbolName, double price)
        {
            PositionInfo[] positions;
            lock (_positioninfos)
            {
                positions = _positioninfos.Values.ToArray();
            }
            foreach (PositionInfo position in positions)
            {
                if (position.SymbolInfo.SymbolName != symbolName)
                    continue;
                position.SetCurrentPrice(price);
                Adviser3_.OnPositionUpdates(position.BrokerSymbolName, position.Account, MTPA_PositionAttribites.eMTPA_PA_OpenPL, position.OpenPL);
            }
        }

        /// <summary>
        /// 商品部位資訊
        /// </summary>
        public class PositionInfo
        {
            private object _qtyLock = new object();
            private HashSet<TempOrder> _workingTempOrders = new HashSet<TempOrder>();

            public string BrokerSymbolName { get; private set; }
            public MTPA_MCSymbolInfo2 SymbolInfo { get; private set; }
            public string Account { get; private set; }

            public double SubmittedQty { get; private set; }

            public double SubmittedAmount { get; private set; }

            public double BigPointValue => SymbolInfo.BigPointValue;

            /// <summary>
            /// 現價
            /// </summary>
            public double CurrentPrice { get; private set; }

            /// <summary>
            /// 均價
            /// </summary>
            public double AvgPrice
            {
                get
                {
                    if (Qty != 0)
                    {
                        return System.Math.Abs(TotalAmount / Qty);
                    }
                    return 0;
                }
            }

            /// <summary>
            /// 公式：(現價 * 持倉口數 - 持倉金額) * 點值
            /// </summary>
            public double OpenPL => (CurrentPrice * Qty - TotalAmount) * BigPointValue;

            /// <summary>
            /// 已實現損益
            /// </summary>
            public double RealizedPL => 0;//交給清算引擎去顯示就好

            /// <summary>
            /// 持倉量
            /// </summary>
            public int Qty
            {
                get
                {
                    double trackingDealQty = 0;
                    lock (_qtyLock)
                    {
                        foreach (TempOrder order in _workingTempOrders)
                        {
                            trackingDealQty += order.DealQty;
                        }
                    }
                    return (int)(SubmittedQty + trackingDealQty);
                }
            }

            /// <summary>
            /// 持倉金額
            /// </summary>
            public double TotalAmount
            {
                get
                {
                    double trackingDealAmount = 0;
                    lock (_qtyLock)
                    {
                        foreach (TempOrder order in _workingTempOrders)
                        {
                            trackingDealAmount += order.TotalAmount;
                        }
                    }
                    return SubmittedAmount + trackingDealAmount;
                }
            }

            public PositionInfo(string brokerSymbolName, MTPA_MCSymbolInfo2 symbolInfo, string account)
            {
                BrokerSymbolName = brokerSymbolName;
                SymbolInfo = symbolInfo;
                Account = account;
            }

            public void SetCurrentPrice(double price)
            {
                this.CurrentPrice = price;
            }

            /// <summary>
            /// 經由下單機發現已持有部位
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

            internal void FinishOrder(TempOrder order)
            {
                lock (_qtyLock)
                {
                    if (_workingTempOrders.Contains(order))
                    {
                        _workingTempOrders.Remove(order);
                    }

                    SubmittedQty += order.DealQty;
                    SubmittedAmount += order.TotalAmount;
                }
            }

            public string View()
            {
                return string.Format("Symbol={0}, Qty={1}, CurrentPrice={2}, TotalAmount={3}, AvgPrice={4}, OpenPL={5}",
                    SymbolInfo.SymbolName, Qty, CurrentPrice, TotalAmount, AvgPrice, OpenPL);
            }
        }

        #endregion 自動交易中的計算部分

        #region quotesbuffers

        private class MCQuoteBuffer
        {
            public MCQuoteBuffer(string symbolName, string mcSymbolName)
            {
                this.SymbolName = symbolName;
                this.MCSymbolName = mcSymbolName;
            }

            public bool NewQuote { get; private set; }

            public string SymbolName { get; }

            public string MCSymbolName { get; }

            public double AskPrice { get; private set; }

            public double BidPrice { get; private set; }

            public double TradePrice { get; private set; }

            public void UpdateQuote(double ask, double bid, double trade)
            {
                AskPrice = ask;
                BidPrice = bid;
                TradePrice = trade;
                NewQuote = true;
            }

            public void ResetNewQuote()
            {
                NewQuote = false;
            }
        }

        private object _mcQuoteBufferLock = new object();
        private Dictionary<string, MCQuoteBuffer> _mcQuoteBufferCollection = new Dictionary<string, MCQuoteBuffer>();

        #endregion quotesbuffers

        private MTPA_MCSymbolInfo2 BrokerSymbolNameConvert2MCSymbolInfo2(string BrokerSymbolName)
        {
            MTPA_MCSymbolInfo2 MCSymbolInfo2SD;
            if (MCSymbolInfo2List.TryGetValue(BrokerSymbolName, out MCSymbolInfo2SD))
            {
                return MCSymbolInfo2SD;
            }
            else
            {
                MCSymbolInfo2SD = new MTPA_MCSymbolInfo2();
                MakeMCSymbolInfo2(ref MCSymbolInfo2SD, BrokerSymbolName);
                MCSymbolInfo2List.Add(BrokerSymbolName, MCSymbolInfo2SD);
                return MCSymbolInfo2SD;
            }
        }

        private bool MakeMCSymbolInfo2(ref MTPA_MCSymbolInfo2 MCSymbolInfo2, string BrokerSymbolName)
        {
            while (!string.IsNullOrEmpty(BrokerSymbolName))
            {
                //  Contract中的 符號內容 .1 支援的Broker商品名稱 ex:屆別	交易所	數值	到期日	商品代碼	ROOT代碼	點值
                string[] SymbolParams = BrokerSymbolName.Split('|');

                int TryInt;
                //分割的字串符要>=4
                if (SymbolParams.Length < 4 || !int.TryParse(SymbolParams[0], out TryInt))
                {
                    break;
                }

                MCSymbolInfo2.SymbolCategory = (MTPA_MCSymbolCategories)TryInt;
                MCSymbolInfo2.SymbolExchange = SymbolParams[1];

                if (SymbolParams.Length > 6)
                {
                    try
                    {
                        MCSymbolInfo2.SymbolName = SymbolParams[4];

                        Double.TryParse(SymbolParams[8], out MCSymbolInfo2.BigPointValue);
                        if (!DateTime.TryParse(SymbolParams[6], out MCSymbolInfo2.SymbolExpiry))
                        {
                            break;
                        }
                    }
                    catch (Exception exp)
                    {
                        WriteLogMsg(MessageLevel.Error, "ToolsMCTP.MakeMCSymbolInfo2 Error:" + BrokerSymbolName + ",Exception:" + exp.Message);
                    }
                }
                else
                {
                    MCSymbolInfo2.SymbolName = SymbolParams[2];
                    Double.TryParse(SymbolParams[4], out MCSymbolInfo2.BigPointValue);
                    if (!DateTime.TryParse(SymbolParams[3], out MCSymbolInfo2.SymbolExpiry))
                    {
                        break;
                    }

                    if (SymbolParams.Length >= 6)
                    {
                        MCSymbolInfo2.SymbolRoot = SymbolParams[5];
                    }
                }

                return true;
            }

            MCSymbolInfo2.SymbolName = string.Empty;
            return false;
        }

        /// <summary>
        /// 組合KeyName 再丟回去lookup再MC 計算層中的MCSymbolList
        /// </summary>
        /// <param name="MCSymbolInfo2"></param>
        /// <returns></returns>
        public static string MCSymbolInfo2MakeMCSymbolID(ref MTPA_MCSymbolInfo2 MCSymbolInfo2)
        {
            if (string.IsNullOrEmpty(MCSymbolInfo2.SymbolName))
                return string.Empty;

            return string.Format("{0}|{1}|{2}|{3:yyyy/MM/dd}|{4}|{5}",
                (int)MCSymbolInfo2.SymbolCategory,
                MCSymbolInfo2.SymbolExchange,
                MCSymbolInfo2.SymbolName,
                MCSymbolInfo2.SymbolExpiry,
                MCSymbolInfo2.BigPointValue,
                MCSymbolInfo2.SymbolRoot);
        }

        public static string MCSymbolInfoMakeMCSymbolID(ref MTPA_MCSymbolInfo MCSymbolInfo)
        {
            if (string.IsNullOrEmpty(MCSymbolInfo.SymbolName))
                return string.Empty;

            return string.Format("{0}|{1}|{2}|{3:yyyy/MM/dd}|{4}|{5}",
                (int)MCSymbolInfo.SymbolCategory,
                MCSymbolInfo.SymbolExchange,
                MCSymbolInfo.SymbolName,
                MCSymbolInfo.SymbolExpiry,
                1, //PointValue
                MCSymbolInfo.SymbolRoot);
        }

        #endregion 私有方法
    }
}
