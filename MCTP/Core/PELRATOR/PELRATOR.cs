/*
 * Builds and wires up the order-routing core for one broker kind. The constructor runs a fixed
 * sequence of stages. It picks the verification API and caption from the kind, then loads the
 * per-module settings and the notification credentials from the registry. Next it creates the wash
 * API and the loggers, optionally verifies permissions, and starts the background watcher threads.
 * After that it creates the strategy window, recovers stored master orders, starts the job queues
 * and the one-second broadcast thread, and migrates the old order-clear settings. Order and deal
 * replies go through handlers that push app notifications and replay any cancel or modify that was
 * held until the order was accepted. The fields hold shared state: master-order dictionaries,
 * per-second send buffers for the app, and lock objects.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Core.BaseBroker;
using Core.PELRATOR.WebApiForm;
using Core.BelveLia;
using Core.BelveLia.APPJson;
using Core.BelveLia.Enums;
using Core.MCOrderInterface;
using Core.Setting;
using Core.Strategy;
using Core.UI;
using PriteLio;
using DalraNix;
using AlriNex;
using libKWMApi;
using libOrderVerifyApi;
using Logger;
using RegistryKeyRepository;
#endregion

namespace Core.PELRATOR
{
    using GlobalData = Core.GlobalData.GlobalData;
    public partial class PELRATOR : IDisposable
    {
        #region 公開事件

        /// <summary>
        /// 委託回報 
        /// </summary>
        public event OrderReply OnOrderReply;
        /// <summary>
        /// 成交回報
        /// </summary>
        public event DealReply OnDealReply;
        /// <summary>
        /// 主機連線狀態
        /// </summary>
        public event BrokerState OnBrokerState;
        /// <summary>
        /// 主機帳號列表
        /// </summary>
        public event AccountList OnAccountList;
        /// <summary>
        /// 查詢歷史委託
        /// </summary>
        public event QueryOrderReply OnQueryOrderReply;
        /// <summary>
        /// 查詢庫存
        /// </summary>
        public event QueryInventoryReply OnQueryInventoryReply;
        public event OnModifyOrderFailedEvent OnModifyOrderFailed;
        public event OnExternalModifyOKEvent OnExternalModifyOK;
        public event OnNeedMCTPCloseConnectionEvent OnNeedMCTPCloseConnection;
        public event RequestMCTPVersionString OnRequestMCTPVersionString;

        /// <summary>
        /// A public delegate field, not an event. The log handler set up in InitializeLog calls it
        /// with each written log message text, after queueing that log for the app record.
        /// </summary>
        public PELRATORNormalLogEventHandler Onlog;
        #endregion
        #region 成員

        private MCKind _mcKind;

        private MCLogger _logger;
        private MCLogger _applogger;
        private MCLogger _quoteLogger;
        private MCLogger _washLogger;

        //api
        private string _caption = "";
        private OrderVerifyApi _verifyApi;
        private KWMApi _washApi;
        private System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer();
        private Control _ui_Control = new Control();

        //檔案
        private string _registryPath = "";
        private string _defaultLogPath = "";

        private SettingList.SettingList _settingList;

        private List<AccRec> _orderAccList = new List<AccRec>();

        private string _fenviviaSignalVersion = "";

        private Dictionary<string, BrokerWrapper> _brokerWrapperDic = new Dictionary<string, BrokerWrapper>();

        private Dictionary<string, BrokerWrapper> _enableBrokerDic = new Dictionary<string, BrokerWrapper>();

        private System.Timers.Timer _dayChangeLogTimer = new System.Timers.Timer();

        private const string _SUPER_ARK_ID = "ORDER_KW";
        private bool _enableClearOrder;
        private int _timeToCloseOrder;
        private bool _isConnected;
        private const int keepOrderDataDay = 90;

        private object _washFormLocker = new object();
        private string _lastQuoteJsonString = "";

        /// <summary>
        /// Master orders keyed by an int, built with the same constructor arguments as the
        /// classified dictionary below.
        /// </summary>
        private GARRERIADictionary<int, MasterOrder> _allMasterOrders = new GARRERIADictionary<int, MasterOrder>(10000, true);
        /// <summary>
        /// Three levels of nesting: a string key, then a DateTime key, then an int key mapping to a
        /// MasterOrder.
        /// </summary>
        private GARRERIADictionary<string, GARRERIADictionary<DateTime, GARRERIADictionary<int, MasterOrder>>> _classifiedMasterOrders = new GARRERIADictionary<string, GARRERIADictionary<DateTime, GARRERIADictionary<int, MasterOrder>>>(10000, true);
        /// <summary>
        /// The reply handlers look up the order ID here. An ID that is absent makes them return
        /// without notifying or resending.
        /// </summary>
        private ThreadSafeDictionary<int, MasterOrder> _masterOrders = new ThreadSafeDictionary<int, MasterOrder>();

        /// <summary>
        /// These queues are null until the constructor (or InitializeLog, for the logger queue)
        /// assigns them. Anything that enqueues before that point would hit a null reference.
        /// </summary>
        private AutoJobQueue<Tuple<string, MasterOrder_DataObject>> _masterOrderDataFileJobQueue;
        private AutoJobQueue<APPNotifyDataStruct> _appNotifyJobQueue;
        private AutoJobQueue<Tuple<string, string>> _publishAppDataJobQueue;
        private AutoJobQueue<MCLogger.LogInfo> _logger_OnWrittenJobQueue;
        private AutoJobQueue<StrategyLog_ForAPP> _strategyStateChangeJobQueue;
        #endregion
        #region 屬性

        /// <summary>
        /// Resolves the GlobalData singleton on every access instead of caching it.
        /// </summary>
        private GlobalData _globalData => GlobalData.GetInstance();

        /// <summary>
        /// Checked when the strategy window is created, to decide whether its log events are
        /// forwarded to InfoLog and ErrorLog.
        /// </summary>
        private bool MCKindHasStrategyFeature => GlobalData.GetInstance().HasPermission(_mcKind, EBonusFeature.Strategy);

        /// <summary>
        /// Creates the folder as a side effect of every read. The path is built by plain
        /// concatenation with no separator added, so RunningDirectoryPath must already end with one
        /// for the folder to sit inside it.
        /// </summary>
        private string _MC_ORDERS_DATA_FILEPATH
        {
            get
            {
                string path = _globalData.RunningDirectoryPath + "PELRATOROrderDatas";
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                return path;
            }
        }

        public BelveLiaAPI BelveLiaAPI => BelveLiaAPI.Instance;

        public AppSettingForm WebApiAppSettingForm { get; set; }

        /// <summary>
        /// Reports the version of the assembly that contains PELRATOR.
        /// </summary>
        public Version Version => Assembly.GetAssembly(typeof(PELRATOR)).GetName().Version;
        #endregion
        #region 基礎-建構函式
        /// <summary>
        /// Runs every initialization stage in order, and any exception is rethrown wrapped with the
        /// name of the failing stage. Settings load before the log, because InitializeLog reads the
        /// log path from the first setting.
        /// </summary>
        public PELRATOR(MCKind kind, ETradeModule[] modules, string regPath, string apiAllowKey, string defaultArkID, string defaultLogPath)
        {
            // Holds the label of the current stage for the catch block. A new stage should set it
            // before doing work, or a failure will be reported under the previous label.
            var step = "";
            try
            {
                step = "前置作業";
                _ui_Control.CreateControl();
                _defaultLogPath = defaultLogPath;
                _mcKind = kind;
                _registryPath = regPath;
                // Set early because StrategyWindow.InitializeRegistry later reads
                // ApplicationRegPath from the global data.
                _globalData.ApplicationRegPath = _registryPath;
                step = "初始化驗證Api";
                InitializeVerifyApi(apiAllowKey, kind);
                step = "讀取設定(委託參數、換月模組、連線參數...)";
                InitializeSettingLists(modules, kind, regPath, defaultLogPath);

                step = "讀取設定(Discord Webhook)";
                // Each of these registry values replaces the global value only when it is
                // non-empty. A missing or empty entry leaves whatever GlobalData already holds.
                string discordWebhook = RegistryHelper.GetValue(regPath, "DiscordWebhook", string.Empty);
                if (!string.IsNullOrEmpty(discordWebhook))
                    _globalData.DiscordWebhook = discordWebhook;

                step = "讀取設定(Telegram API)";
                string telegramAPI = RegistryHelper.GetValue(regPath, "TelegramAPI", string.Empty);
                if (!string.IsNullOrEmpty(telegramAPI))
                    _globalData.TelegramAPI = telegramAPI;

                step = "讀取設定(Telegram ChatID)";
                string telegramChatID = RegistryHelper.GetValue(regPath, "TelegramChatID", string.Empty);
                if (!string.IsNullOrEmpty(telegramChatID))
                    _globalData.TelegramChatID = telegramChatID;

                // Every setting overwrites VerifyOnStart, so the one enumerated last wins. With
                // two modules set to true and then false, the result is false. An empty list
                // leaves the global flag unchanged.
                foreach (var item in _settingList)
                {
                    _globalData.VerifyOnStart = item.Value.Common.VerifyOnStart;
                }
                step = "初始化洗價機";
                InitializeWashApi(apiAllowKey);
                step = "初始化Logger";
                InitializeLog(defaultLogPath);
                // Permission verification runs only when VerifyOnStart is true, and it is passed
                // the default ark ID with null as the second argument.
                if (_globalData.VerifyOnStart)
                {
                    step = "驗證下單機權限";
                    VerifyPermissions(defaultArkID, null);
                }
                step = "開啟轉單檢測機制";
                // Both watcher threads are background threads, so they do not keep the process
                // alive at shutdown.
                Thread newthreadAutoMarketSwitchOrder = new Thread(AutoMarketSwitchOrderThread) { IsBackground = true };
                newthreadAutoMarketSwitchOrder.Start();
                step = "開啟單一登入保護機制迴圈";
                Thread newThreadOrderNoResponseDisconnect = new Thread(OrderNoResponseDisconnectThread) { IsBackground = true };
                newThreadOrderNoResponseDisconnect.Start();
                step = "開啟Mock行情";
                // Mock-quote subscriptions are forwarded to the wash subscribe events. The
                // handlers below swap the argument order from (symbol, exch) to (exch, symbol).
                MockQuote mockQ = MockQuote.GetInstance();
                mockQ.OnSubscribe += MockQuote_OnSubscribe;
                mockQ.OnUnsubscribeSymbol += MockQuote_OnUnsubscribeSymbol;
                step = "初始化Kway網路傳輸服務";
                InitFenviviaPlus();
                InitializeAppSender();
                // The remote service login happens only for the Profession kind and only when
                // verification on start is enabled.
                if (kind == MCKind.Profession && _globalData.VerifyOnStart)
                {
                    step = "登入Kway網路傳輸服務";
                    // Runs the login on its own background thread so the constructor does not wait
                    // for it. Login errors are only logged, never rethrown into construction.
                    var webLoginThread = new Thread(() =>
                    {
                        try
                        {
                            BelveLiaAPI.ServicesLogin(false);
                            BelveLiaAPI.CheckRemotePwdExist();
                        }
                        catch (Exception ex)
                        {
                            InfoLog("登入Kway網路傳輸服務發生錯誤:" + ex.Message + "|" + ex.GetSimplifiedStackTrace());
                        }
                    });
                    webLoginThread.IsBackground = true;
                    webLoginThread.Start();

                    // A second background thread waits up to 10 seconds (1000 * 10 ms) for the
                    // login. On timeout it only logs, and the login keeps running. If even that
                    // log fails, it falls back to a message box.
                    new Thread(() =>
                    {
                        try
                        {
                            if (!webLoginThread.Join(1000 * 10))
                            {
                                InfoLog("登入Kway網路傳輸服務逾時(10秒)，後續作業仍於背景執行中");
                            }
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show("登入Kway網路傳輸服務逾時(10秒)且寫入Log發生錯誤:" + e.Message + "|" + e.GetSimplifiedStackTrace());
                        }
                    })
                    {
                        IsBackground = true
                    }.Start();
                }
                if (StrategyWindow == null)
                {
                    step = "初始化策略管理功能";
                    // Runs the creation through the dispatcher. Because of the null-conditional
                    // call, a null Dispatcher skips the whole block and StrategyWindow stays null.
                    IndependentUIThread.Dispatcher?.Invoke(() =>
                    {
                        StrategyWindow = new StrategyWindow(_strategyItems, _actionRules);
                        StrategyWindow.OnNeedUpdateMasterSymbolStrategyData += OnNeedUpdateMasterSymbolStrategyData;
                        // Strategy window log messages reach InfoLog and ErrorLog only when this
                        // broker kind has the Strategy permission.
                        if (MCKindHasStrategyFeature)
                        {
                            StrategyWindow.OnStrategyWindowLog += InfoLog;
                            StrategyWindow.OnStrategyWindowErrorLog += ErrorLog;
                        }
                        StrategyWindow.OnRegistStrategyItemEvents += StrategyWindow_OnRegistStrategyItemEvents;
                        StrategyWindow.InitializeRegistry(_globalData.ApplicationRegPath);
                    });
                }
                CallUpdateSettingsMenuUI();

                step = "讀取歷史委託資料";
                RecoverAllMasterOrderFromFile();
                ResetMCOrderID();

                // These handlers are added before OrederOKCheckResend further down, so on each
                // order reply the app notification runs before the pending cancel or modify is
                // resent.
                OnOrderReply += OrderRpleyAppNotify;
                OnDealReply += DealRpleyAppNotify;

                step = "啟動委託資料記錄服務";
                // Each queue is given the handler for its item type. The master-order file queue
                // unpacks the tuple into a key string and a data object.
                _masterOrderDataFileJobQueue = new AutoJobQueue<Tuple<string, MasterOrder_DataObject>>(item => MasterOrderDataFileProcess(item.Item1, item.Item2));
                step = "啟動上下架紀錄服務";
                _strategyStateChangeJobQueue = new AutoJobQueue<StrategyLog_ForAPP>(item => StrategyStateChangedForAPPRecord(item));
                step = "啟動APP推播服務";
                _appNotifyJobQueue = new AutoJobQueue<APPNotifyDataStruct>(item => BelveLiaAPI.SendAPPNotification(item.type, item.msg));
                step = "啟動洗價狀態視窗與APP洗價資訊更新服務";
                _updateWashPoolDataJob = new AutoJobQueue<Tuple<string, double>>(UpdateWashStateData);
                step = "啟動APP資料傳輸服務";
                // PublishAppData reports a result through an out parameter, and the queue handler
                // discards it.
                _publishAppDataJobQueue = new AutoJobQueue<Tuple<string, string>>(data =>
                {
                    string result;
                    PublishAppData(data.Item1, data.Item2, out result);
                });

                step = "登入APP主機";
                InitAppConnector();

                step = "啟動每秒訂閱推送服務";
                // Kept in a field so the broadcast thread can be referenced later. It is a
                // background thread, so it does not block process exit.
                _oneSecondBroadcastThread = new Thread(OneSecondPublishThreadProcess);
                _oneSecondBroadcastThread.IsBackground = true;
                _oneSecondBroadcastThread.Start();

                OnOrderReply += OrederOKCheckResend;
                step = "啟動連續月字典更新";
                // The loader's error and info events are hooked before Init, so messages raised
                // during Init are logged with the continuous-month prefix.
                DatafeedSYMBSLoader.OnError += new Action<string>(s => WarningLog($"[連續月定義]:{s}"));
                DatafeedSYMBSLoader.OnInfo += new Action<string>(s => InfoLog($"[連續月定義]:{s}"));
                DatafeedSYMBSLoader.Init(_mcKind);

                // The migration runs only with the IndividualSymbolClear permission, and it reads
                // its legacy values from the first setting alone.
                if (GlobalData.GetInstance().HasPermission(_mcKind, EBonusFeature.IndividualSymbolClear))
                {
                    // 舊版本轉換: 讀取舊的委託清除設定到新版本，避免更新到新版本後舊的委託清除設定消失
                    step = "檢查並轉移舊版委託清除設定到新版個別商品清除設定";
                    // On an empty setting list, FirstOrDefault yields a default pair whose Value
                    // is null. The property pattern below is false for null, so the migration is
                    // skipped.
                    var setting = _settingList.FirstOrDefault().Value;
                    if (setting is { Base.EnableClearOrder: true } && !string.IsNullOrWhiteSpace(setting.Base.TimeToClearOrder))
                    {
                        // 確認舊版委託清除時間是否正確
                        if (TimeSpan.TryParse(setting.Base.TimeToClearOrder, out TimeSpan cleaTime))
                        {
                            // Rebuilds the time from its hours, minutes and seconds. For example,
                            // "9:5" parses as 09:05:00 and becomes "09:05:00", and "1.02:00:00"
                            // becomes "02:00:00" because the day part is dropped.
                            var formattdTime = $"{cleaTime.Hours:D2}:{cleaTime.Minutes:D2}:{cleaTime.Seconds:D2}";
                            InfoLog($"舊版委託清除設定轉移: 時間={setting.Base.TimeToClearOrder} => {formattdTime}");

                            // 儲存舊版委託清除設定(有沒有啟用委託清除, 過去委託清除時間)到所有的個別商品委託清除設定中
                            foreach (var module in _settingList)
                            {
                                foreach (var og in module.Value.Base.OrderGroupList.Values)
                                {
                                    // Only blank CleanTime entries receive the old time, so
                                    // per-symbol times that are already set are kept.
                                    foreach (var os in og.Values.Where(os => string.IsNullOrWhiteSpace(os.CleanTime)))
                                    {
                                        os.CleanTime = formattdTime;
                                    }
                                    if (og.DefaultSetting != null && string.IsNullOrWhiteSpace(og.DefaultSetting.CleanTime))
                                    {
                                        og.DefaultSetting.CleanTime = formattdTime;
                                    }
                                }
                                // Each module is saved as soon as its groups are filled, before
                                // the legacy fields are cleared in the second pass.
                                module.Value.Base.SaveRegistry();
                            }
                            // 清除舊版委託清除設定
                            InfoLog("清除舊版委託清除設定");
                            // Turning EnableClearOrder off and blanking the time is what stops
                            // this migration from running again on the next start.
                            foreach (var module in _settingList)
                            {
                                module.Value.Base.EnableClearOrder = false;
                                module.Value.Base.TimeToClearOrder = string.Empty;
                                module.Value.Base.SaveRegistry();
                            }
                        }
                        else
                        {
                            // An unparsable legacy time leaves every setting untouched, so the
                            // same warning is logged again on each start.
                            WarningLog($"舊版委託清除時間格式錯誤，無法轉移: {setting.Base.TimeToClearOrder}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception, while the message is
                // prefixed with the stage label.
                throw new Exception($"{step}時發生錯誤:{ex.Message}", ex);
            }
        }
        #endregion


        /// <summary>
        /// Subscribed to order replies. Once an order reaches OrderOK, it sends a cancel or modify
        /// that was requested before the order was accepted. If both flags are set, the cancel goes
        /// first and the modify is still sent.
        /// </summary>
        private void OrederOKCheckResend(MasterOrderState state, int orderId, string orderNo, double orderPrice, double triggerPrice, string message)
        {
            if (!_masterOrders.TryGetValue(orderId, out MasterOrder masterOrder))
            {
                return;
            }

            // 進入已送出狀態就代表委託已受理，如果還有暫存的操作請求就直接送出
            if (masterOrder.State == MasterOrderState.OrderOK)
            {
                // 刪單
                if (masterOrder.IsPreCancelOrder)
                {
                    InfoLog($"刪單補送(PELRATOR):OrderID={orderId}");
                    // Each flag is reset before its call, so a later OrderOK reply for the same
                    // order does not send the request again.
                    masterOrder.IsPreCancelOrder = false;
                    CancelOrder(orderId);
                }

                // 改單
                if (masterOrder.IsPreModifyOrder && masterOrder.ModifyingData is not null)
                {
                    // ModifyingData is a nullable value, and the check above guarantees that Value
                    // exists here.
                    var modifyData = masterOrder.ModifyingData.Value;

                    InfoLog($"改單補送(PELRATOR):OrderID={orderId}");
                    masterOrder.IsPreModifyOrder = false;
                    ModifyOrder(orderId, modifyData.Price, modifyData.TriggerPrice, modifyData.Quantity);
                }
            }
        }
        /// <summary>
        /// Deal replies for orders whose strategy was taken off shelves are neither pushed to the
        /// app nor sent as a notification.
        /// </summary>
        private void DealRpleyAppNotify(MasterOrder masterOrder, string orderNp, DealReplyData deal, string message)
        {
            if (masterOrder.IsStrategyOffShelves)
            {
                //策略下架，不紀錄推播
                return;
            }
            OnMasterOrderDataChanged(masterOrder);//推送APP
            SendAppNotify(EAPPNotificationType.ECPOrderRecord, "成交回報:" + masterOrder.GetAppDataString_Notify());
        }
        /// <summary>
        /// Unlike the deal handler, this one receives only an order ID and resolves the order from
        /// _masterOrders, returning silently if the ID is absent.
        /// </summary>
        private void OrderRpleyAppNotify(MasterOrderState state, int orderId, string orderNo, double orderPrice, double triggerPrice, string message)
        {
            if (!_masterOrders.TryGetValue(orderId, out var order))
            {
                return;
            }
            if (order.IsStrategyOffShelves)
            {
                //策略下架，不紀錄推播
                return;
            }
            OnMasterOrderDataChanged(order);
            SendAppNotify(EAPPNotificationType.Order, "委託回報:" + order.GetAppDataString_Notify());
        }
        private void MockQuote_OnSubscribe(string symbol, string exch)
        {
            OnWashSubscribeQuotation?.Invoke(exch, symbol);
        }
        private void MockQuote_OnUnsubscribeSymbol(string symbol, string exch)
        {
            OnWashUnsubscribeQuotation?.Invoke(exch, symbol);
        }

        /// <summary>
        /// InitializeAppSender replaces this instance. Only the replacement has the notice handler
        /// attached.
        /// </summary>
        AppMsgSender _appSender = new AppMsgSender();
        private void InitializeAppSender()
        {
            _appSender = new AppMsgSender();
            _appSender.MsgNoticeEvent += AppSender_MsgNoticeEvent;
        }
        private void AppSender_MsgNoticeEvent(string notice)
        {
            InfoLog(notice);
        }
        /// <summary>
        /// Maps the broker kind to a brokerage enum and a window caption. Any kind not listed falls
        /// back to the same brokerage and caption as Profession.
        /// </summary>
        private void InitializeVerifyApi(string apiAllowKey, MCKind kind)
        {
            //api            
            switch (kind)
            {
                case MCKind.Profession:
                    _verifyApi = new OrderVerifyApi(EnBrokerage.BROKER_TPeapi, apiAllowKey);
                    _caption = "MultiCharts";
                    break;
                case MCKind.Obbera:
                    _verifyApi = new OrderVerifyApi(EnBrokerage.BROKER_Obbera, apiAllowKey);
                    _caption = "元大MultiCharts";
                    break;
                case MCKind.Capital:
                    _verifyApi = new OrderVerifyApi(EnBrokerage.BROKER_Capitals, apiAllowKey);
                    _caption = "群益MultiCharts";
                    break;
                case MCKind.Concord:
                    _verifyApi = new OrderVerifyApi(EnBrokerage.BROKER_KGI, apiAllowKey);
                    _caption = "康和MultiCharts";
                    break;
                case MCKind.Tallalio:
                    _verifyApi = new OrderVerifyApi(EnBrokerage.BROKER_FBI, apiAllowKey);
                    _caption = "華南MultiCharts";
                    break;
                case MCKind.President:
                    _verifyApi = new OrderVerifyApi(EnBrokerage.BROKER_UNI, apiAllowKey);
                    _caption = "統一MultiCharts";
                    break;
                case MCKind.KGI:
                    _verifyApi = new OrderVerifyApi(EnBrokerage.BROKER_DKJ, apiAllowKey);
                    _caption = "凱基MultiCharts";
                    break;
                case MCKind.MasterLink:
                    _verifyApi = new OrderVerifyApi(EnBrokerage.BROKER_Fugle, apiAllowKey);
                    _caption = "元富MultiCharts";
                    break;
                case MCKind.Taishin:
                    _verifyApi = new OrderVerifyApi(EnBrokerage.BROKER_Market, apiAllowKey);
                    _caption = "台新MultiCharts";
                    break;
                default:
                    _verifyApi = new OrderVerifyApi(EnBrokerage.BROKER_TPeapi, apiAllowKey);
                    _caption = "MultiCharts";
                    break;
            }

            _verifyApi.OnLogonState += VerifyApi_OnLogonState;
            _verifyApi.OnErrorLog += VerifyApi_OnErrorLog;
        }
        private void InitializeWashApi(string apiAllowKey)
        {
            //行情api
            _washApi = new KWMApi(apiAllowKey);

            _washApi.OnSubscribeWM += WashApi_OnSubscribeWM;
            _washApi.OnSubscribeWMState += WashApi_OnSubscribeWMState;
            _washApi.OnErrorLog += WashApi_OnErrorLog;
            _washApi.OnTraceLog += WashApi_OnTraceLog;
            _washApi.OnSubscribeQuote += WashApi_OnSubscribeQuote;
            _washApi.OnUnSubscribeQuote += WashApi_OnUnSubscribeQuote;

            // The trace-log flag is read once here. Later changes to IsWriteWashLog do not reach
            // this instance unless IsTraceLog is set again.
            _washApi.IsTraceLog = (GlobalData.GetInstance().IsWriteWashLog);
        }
        private void InitializeSettingLists(ETradeModule[] modules, MCKind kind, string regPath, string defaultLogPath)
        {
            // A null module array becomes an empty one, which gives an empty setting list without
            // throwing.
            modules = modules ?? [];
            _settingList = CreateSettings(modules, kind, regPath, defaultLogPath);
            foreach (var item in _settingList)
            {
                // Every module's base setting routes its icon clicks to the same handlers on this
                // instance.
                item.Value.Base.OnNotifyBindIconClick += OnNotifySettingShowIconClick;
                item.Value.Base.OnOrderShowIconClick += OnOrderShowIconClick;
                item.Value.Base.OnStrategyIconClick += OnStrategyIconClick;
                item.Value.Base.OnReloadSymbClick += OnReloadSymbClick;
                item.Value.Base.OnAppSettingIconClick += OnAppSettingIconClick;
                item.Value.Base.OnWebApiConnectIconClick += OnWebApiConnectIconClick;
            }
        }
        public bool IsConnectionBusy { get; private set; } = false;

        private object _connectionLocker = new object();
        private object _brokerReplyLocker = new object();

        private object _timeJobLocker = new object();
        /// <summary>
        /// 刪除過期的log檔
        /// </summary>
        /// <param name="LogPath">LOG檔路徑</param>
        /// <param name="keepDays">LOG保留天數</param>
        private void DeleteObsoleteLogFile(string LogPath, int keepDays)
        {
            DateTime today = DateTime.Today;
            if (Directory.Exists(LogPath) && keepDays > 0)
            {
                foreach (string path in Directory.GetFiles(LogPath))
                {
                    FileInfo file = new FileInfo(path);
                    if ((today - file.LastWriteTime.Date).Days > keepDays && Path.GetExtension(file.FullName) == ".log")
                    {
                        file.Delete();
                    }
                }
            }
        }
        private void InitializeLog(string defaultLogPath)
        {
            // Uses the first setting's log path when it is non-empty, otherwise the default path.
            // With no settings at all, the keep-days value becomes 0 and nothing is deleted.
            BaseSetting firstSetting = _settingList.Values.FirstOrDefault()?.Base;
            string LogPath;
            if (string.IsNullOrEmpty(firstSetting?.LogPath))
                LogPath = defaultLogPath;
            else
                LogPath = firstSetting.LogPath;

            DeleteObsoleteLogFile(LogPath, firstSetting?.LogKeepDays ?? 0);

            // If both the setting path and the default path are null, no logger or logger queue is
            // created, and those fields stay null.
            if ((LogPath) != null)
            {
                _logger_OnWrittenJobQueue = new AutoJobQueue<MCLogger.LogInfo>(Logger_OnWritten_ForAPPRecord);
                _globalData.LogDefaultPath = LogPath;
                // The process bitness goes into each logger name, so 32-bit and 64-bit processes
                // get separately named loggers.
                string bits = IntPtr.Size == 8 ? "x64" : "x86";
                _logger = MCLogger.GetInstance("PELRATOR_" + bits, LogPath, 500);
                // Every written log is queued for the app record and then passed to Onlog.
                _logger.OnWritten += (log) =>
                {
                    _logger_OnWrittenJobQueue.Enqueue(log);
                    Onlog?.Invoke(log.LogMsg);
                };
                _logger.Info("主執行序ID :" + Thread.CurrentThread.ManagedThreadId.ToString());

                _quoteLogger = MCLogger.GetInstance("QuoteApi_" + bits, LogPath, 500);
                _washLogger = MCLogger.GetInstance("WashApi_" + bits, LogPath, 500);
                _applogger = MCLogger.GetInstance("AppConnector_" + bits, LogPath, 500);
            }
        }

        private void VerifyApi_OnTraceLog(string cMsg)
        {
            InfoLog(cMsg);
        }

        private void VerifyApi_OnErrorLog(string cMsg)
        {
            ErrorLog(cMsg);
        }

        #region 解構子
        /// <summary>
        /// The finalizer passes false, following the standard dispose pattern for the finalizer
        /// path.
        /// </summary>
        ~PELRATOR()
        {
            Dispose(false);
        }
        #endregion

        #region 監控行情所需Job
        private Dictionary<string, bool> _subscribedDictionary = new Dictionary<string, bool>();
        public AutoJobQueue<Tuple<string, double>> _updateWashPoolDataJob;
        #endregion
        #region 實作Dispose

        private Core.UI.OrderShowWindow _orderShowWindow;
        // Held as an object, so that PELRATOR loads where WPF can't (Mono).
        private object _notifySettingsWindowObject;
        /// <summary>
        /// Casts on every read. A null stored object reads as null, while an object of any other
        /// type would throw InvalidCastException.
        /// </summary>
        private Core.UI.NotifySettingsWindow _notifySettingsWindow
        {
            get { return (Core.UI.NotifySettingsWindow)_notifySettingsWindowObject; }
            set { _notifySettingsWindowObject = value; }
        }
        private PopupNotification.NotificationForm StrategyPermissionHintNotification;
        private AppSettingForm settingForm = null;
        // To detect redundant calls
        private bool disposedValue;
        #endregion
        #region 邏輯-驗證

        /// <summary>
        /// Double-checked add. The unlocked Contains skips the lock when the broker is already
        /// listed, and the check inside the lock prevents a duplicate when two threads pass the
        /// first check together. Equality follows List.Contains, which uses Equals.
        /// </summary>
        private void AddWaitVerifyBrokers_ThreadSafe(BrokerWrapper bk)
        {
            if (!_waitVerifyBrokers.Contains(bk))
            {
                lock (_waitVerifyLock)
                {
                    if (!_waitVerifyBrokers.Contains(bk)) _waitVerifyBrokers.Add(bk);
                }
            }
        }
        #endregion
        #region 成員與屬性-驗證
        //線程Lock
        private object _waitVerifyLock = new object();
        private object _arkVerifyLock = new object();

        //驗證結果
        private DateTime _lastVerifyTime = DateTime.MinValue;
        private List<BrokerWrapper> _waitVerifyBrokers = new List<BrokerWrapper>();
        private Dictionary<string, VerifyStateFlag> _arkVerifyList = new Dictionary<string, VerifyStateFlag>();

        #endregion
        #region 成員與屬性-OrderShowWindow
        /// <summary>
        /// OrderWindow的Lock
        /// </summary>
        private object _orderShowWindowLocker = new object();
        /// <summary>
        /// OrderWindow上次顯示的項目
        /// </summary>
        private MasterOrder_DataObject[] _lastOrderShowViewItems = { };
        #endregion
        #region 成員與屬性 - 策略管理
        /// <summary>
        /// 策略項目列表-對應於策略管理視窗的資料項目
        /// </summary>
        private ThreadSafeDictionary<string, StrategyItem> _strategyItems = new ThreadSafeDictionary<string, StrategyItem>();
        /// <summary>
        /// 最後一次連續月轉換規則列表-對應於策略管理視窗的資料項目
        /// </summary>
        private ThreadSafeDictionary<string, RulePair> _actionRules = new ThreadSafeDictionary<string, RulePair>();
        #endregion
        #region 成員與屬性-未完成的委託
        /// <summary>
        /// 未完成的委託上次顯示的項目
        /// </summary>
        private MasterOrder_DataObject[] _lastIncompleteOrderViewItems = { };
        #endregion
        #region 成員與屬性-Datafeed檢查
        //連線狀態鍵
        private ThreadSafeDictionary<DatafeedConnectionStateKey, DatafeedConnectionState> _dataFeedConnectStates = new ThreadSafeDictionary<DatafeedConnectionStateKey, DatafeedConnectionState>();
        #endregion
        #region 成員與屬性-權限通知
        /// <summary>
        /// 要求顯示權限狀態通知。
        /// </summary>
        private bool NeedShowPermissionNotify = true;
        #endregion
        #region APP記錄(權限，委託，上下架)

        private object _logInfosForAPPLocker = new object();
        private object _strategyLogInfosForAPPLocker = new object();
        #endregion
        #region 成員與屬性-即時資料
        public const string PRE_ORDER_ORDERNUMBER_FLAG = "|-----|";

        #region 日誌訊息容器
        /// <summary>
        /// 日誌訊息暫存容器
        /// </summary>
        private ConcurrentQueue<MCLogger.LogInfo> _logInfos = new ConcurrentQueue<MCLogger.LogInfo>();
        /// <summary>
        /// 用於上傳至APP的委託異動日誌訊息暫存容器
        /// </summary>
        private ConcurrentQueue<MCLogger.LogInfo> _logInfosForAPP = new ConcurrentQueue<MCLogger.LogInfo>();
        /// <summary>
        /// 策略上下架日誌訊息暫存容器
        /// </summary>
        private ConcurrentQueue<StrategyLog_ForAPP> _strategyLogs = new ConcurrentQueue<StrategyLog_ForAPP>();
        /// <summary>
        /// 用於上傳至APP的策略上下架日誌訊息暫存容器
        /// </summary>
        private ConcurrentQueue<StrategyLog_ForAPP> _strategyLogsForAPP = new ConcurrentQueue<StrategyLog_ForAPP>();
        #endregion

        #region 每秒狀態拋送
        private const int LOGINFOS_APP_MAX = 200;
        private Thread _oneSecondBroadcastThread;
        private object _broadcastLocker = new object();

        //要拋上來的狀態暫存區
        /// <summary>
        /// 即時損益拋送資料容器
        /// </summary>
        private Realposition_ForAPP[] _realpositionsForAPP = { };
        /// <summary>
        /// 主機連線狀態列表發送內容暫存容器
        /// </summary>
        private ConnectState_ForApp[] _connectStatesForApp = { };
        /// <summary>
        /// 委託表發送容器
        /// </summary>
        private MasterOrder_DataObject[] _masterOrderDataForApp = { };
        /// <summary>
        /// 未完成的委託發送容器
        /// </summary>
        private MasterOrder_DataObject[] _incompleteOrdersForApp = { };
        /// <summary>
        /// 策略管理列表發送容器
        /// </summary>
        private StrategyItem_DataObject[] _strategyItemDatasForApp = { };
        /// <summary>
        /// 策略庫存清單發送容器
        /// </summary>
        private StrategyPosition_ForApp[] _strategyPositionDatasForApp = { };
        /// <summary>
        /// 各主機商品策略清單發送容器
        /// </summary>
        private MasterSymbolStrategy_ForAPP[] _masterSymbolStrategyDatasForApp = { };
        /// <summary>
        /// 各主機策略KPI清單列表發送容器
        /// </summary>
        private StrategyKPI_ForApp[] _strategyKPIDatasForApp = { };
        /// <summary>
        /// 洗價狀態發送容器
        /// </summary>
        private WashState_ForApp[] _wsashStatesForApp = { };
        /// <summary>
        /// 洗價狀態發送緩衝容器，收到洗價資訊時，會先放到此容器，於每秒一次的outputThread將資料搬移至洗價狀態發送容器
        /// </summary>
        private ThreadSafeDictionary<string, WashState_ForApp> _currentWsashStatesForApp = new ThreadSafeDictionary<string, WashState_ForApp>();
        #endregion
        #endregion
    }
}
