/*
 * Sends app-facing data through a publish channel as per-topic messages under
 * "UserGuid/DeviceID/Data/<topic>". PrepareSubscribe marks a topic true in _subscribedDictionary,
 * clears that topic's last-sent baseline and broadcasts at once. OneSecondPublishThreadProcess
 * then repeats most broadcasters every second. Snapshot topics diff the current data against the
 * last-sent array with DiffDataSnapshot, publish only add/mod/del when something changed, and then
 * keep the current array as the new baseline. Log topics drain queues instead of diffing.
 * OnAppConnectorInited must build _subscribedDictionary before any broadcaster runs, because every
 * broadcaster reads it through the indexer, which throws for a missing key.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.BaseBroker;
using Core.BusinessLogic.Concession;
using Core.BusinessLogic.OrderSplit;
using Core.PELRATOR.SettingList;
using Core.Setting;
using Core.Setting.Inventory;
using ExtLib.Enum;
using EvbeLia.JsonSupport;
using DalraNix;
using Logger;
using Core.GlobalData;
using Core.BelveLia.APPJson;
using Core.BelveLia.Enums;
using Core.MCOrderInterface;
using Core.Strategy;
using Core.UI.OrderShow;
using AlriNex;
using PopupNotification;
using PriteLio;
using DiffSnapshotLib;
using RegistryKeyRepository;
using Core.BelveLia;

namespace Core.PELRATOR
{
    public partial class PELRATOR
    {
        /// <summary>
		/// 準備開始發送
		/// </summary>
        private void PrepareSubscribe(string subscribeName)
        {
            // Unrecognised names fall through to default and change nothing, so the topic stays
            // unsubscribed.
            switch (subscribeName)
            {
                case "Log":
                    {
                        //Log初始化
                        if (this._logger_OnWrittenJobQueue != null)
                        {
                            // The previous queue is disposed before it is replaced, so a repeated
                            // "Log" subscription leaves one live queue rather than two feeding the
                            // app record handler.
                            this._logger_OnWrittenJobQueue.Dispose();
                        }
                        // Each item that reaches this queue is handed to
                        // Logger_OnWritten_ForAPPRecord in turn.
                        this._logger_OnWrittenJobQueue = new AutoJobQueue<Logger.MCLogger.LogInfo>(Logger_OnWritten_ForAPPRecord);
                        this._subscribedDictionary["Log"] = true;
                        lock (_logInfosForAPPLocker)
                        {
                            // Seeds the outgoing queue with a copy of the retained _logInfos, so
                            // the first push after subscribing carries the backlog. The lock is
                            // the same one BroadcastAPPData_SubscribeLog holds while it drains
                            // this queue, so the swap cannot happen halfway through a drain.
                            this._logInfosForAPP = new ConcurrentQueue<Logger.MCLogger.LogInfo>(this._logInfos);
                        }
                        // Pushes at once instead of waiting up to a second for the timer loop.
                        BroadcastAPPData_SubscribeLog();
                    }
                    break;
                case "RealPosition":
                    {
                        // An empty baseline makes the next diff report every current item as
                        // added, so a new subscriber receives the full set rather than only later
                        // changes. The other snapshot topics below reset their baselines for the
                        // same reason.
                        _realpositionsForAPP = new Realposition_ForAPP[0];
                        _subscribedDictionary["RealPosition"] = true;
                        BroadcastAPPData_SubscribeRealPosition();
                    }
                    break;
                case "ConnectState":
                    {
                        _connectStatesForApp = new BelveLia.APPJson.ConnectState_ForApp[0];
                        // Clearing the remembered quote JSON keeps the "nothing changed" early
                        // return in BroadcastAPPData_SubscribeConnect from suppressing the first
                        // send.
                        _lastQuoteJsonString = string.Empty;
                        this._subscribedDictionary["ConnectState"] = true;
                        // ConnectState is not part of the one-second loop, so this call is what
                        // delivers its initial state.
                        BroadcastAPPData_SubscribeConnect();
                    }
                    break;
                case "StrategyActionLog":
                    {
                        if (this._strategyStateChangeJobQueue != null)
                        {
                            this._strategyStateChangeJobQueue.Dispose();
                        }
                        this._strategyStateChangeJobQueue = new AutoJobQueue<StrategyLog_ForAPP>((item) =>
                        {
                            StrategyStateChangedForAPPRecord(item);
                        });
                        this._subscribedDictionary["StrategyActionLog"] = true;
                        //透過hardcode的方式讀取當前運作功能的記錄訊息
                        foreach (var item in ShelvesLogStorageFile.LoadShelvesLogToList())
                        {
                            // Trims before each enqueue: when the count exceeds LOGINFOS_APP_MAX,
                            // the oldest entry is dropped. A queue holding LOGINFOS_APP_MAX+1
                            // entries drops to LOGINFOS_APP_MAX and is refilled to
                            // LOGINFOS_APP_MAX+1, so it never grows past that.
                            if (this._strategyLogs.Count > LOGINFOS_APP_MAX)
                            {
                                StrategyLog_ForAPP log;
                                this._strategyLogs.TryDequeue(out log);
                            }
                            // The time is a 14-digit year-to-second string, the same format the
                            // log broadcaster uses.
                            this._strategyLogs.Enqueue(new StrategyLog_ForAPP()
                            {
                                msg = item.Msg,
                                s_symb = item.StrategySymbol,
                                time = item.LogTime.ToString("yyyyMMddHHmmss")
                            });
                        }
                        lock (_strategyLogInfosForAPPLocker)
                        {
                            // Copies the retained strategy logs into the outgoing queue under the
                            // lock the strategy log broadcaster drains with, so the next push
                            // sends the whole backlog.
                            this._strategyLogsForAPP = new ConcurrentQueue<StrategyLog_ForAPP>(this._strategyLogs);
                        }
                        BroadcastAPPData_SubscribeStrategyLog();
                    }
                    break;
                case "Wash":
                    {
                        _wsashStatesForApp = new BelveLia.APPJson.WashState_ForApp[0];
                        this._subscribedDictionary["Wash"] = true;
                        BroadcastAPPData_SubscribeWashState();
                    }
                    break;
                case "Order":
                    {
                        _masterOrderDataForApp = new MasterOrder_DataObject[0];
                        this._subscribedDictionary["Order"] = true;
                        BroadcastAPPData_SubscribeOrder();
                    }
                    break;
                case "StrategyList":
                    {
                        _strategyItemDatasForApp = new StrategyItem_DataObject[0];
                        this._subscribedDictionary["StrategyList"] = true;
                        BroadcastAPPData_StrategyList();
                    }
                    break;
                case "WarnOrder":
                    {
                        _incompleteOrdersForApp = new MasterOrder_DataObject[0];
                        this._subscribedDictionary["WarnOrder"] = true;
                        BroadcastAPPData_WarnOrder();
                    }
                    break;
                case "StrategyPosition":
                    {
                        _strategyPositionDatasForApp = new StrategyPosition_ForApp[0];
                        this._subscribedDictionary["StrategyPosition"] = true;
                        BroadcastAPPData_StrategyPosition();
                    }
                    break;
                case "StrategyMain":
                    {
                        _masterSymbolStrategyDatasForApp = new MasterSymbolStrategy_ForAPP[0];
                        this._subscribedDictionary["StrategyMain"] = true;
                        BroadcastAPPData_StrategyMain();
                    }
                    break;
                case "StrategyKPI":
                    {
                        _strategyKPIDatasForApp = new StrategyKPI_ForApp[0];
                        this._subscribedDictionary["StrategyKPI"] = true;
                        BroadcastAPPData_StrategyKPI();
                    }
                    break;
                default:
                    break;
            }
        }
        #region 定時推送
        /// <summary>
        /// Never exits. It is meant to run on its own thread, and the sleep at the end makes each
        /// pass roughly one second plus the time the calls themselves take.
        /// </summary>
        private void OneSecondPublishThreadProcess()
        {
            while (true)
            {
                // The log topics only send what has been queued since the last pass. The snapshot
                // topics send diffs, and any of them returns early when it has nothing new.
                BroadcastAPPData_SubscribeLog();
                BroadcastAPPData_SubscribeWashState();
                BroadcastAPPData_SubscribeStrategyLog();

                BroadcastAPPData_SubscribeRealPosition();
                BroadcastAPPData_SubscribeOrder();
                BroadcastAPPData_StrategyList();
                BroadcastAPPData_WarnOrder();
                BroadcastAPPData_StrategyPosition();
                BroadcastAPPData_StrategyMain();
                BroadcastAPPData_StrategyKPI();

                // The local UI refreshes share this loop, so they run after the app broadcasts in
                // each pass.
                UpdateOrderShowWindow();
                UpdateIncompleteOrderToStrategyUI();

                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Sends two parts in one message: the quote connection states, sent whole every time, and
        /// the broker connection states, sent as a diff against _connectStatesForApp.
        /// </summary>
        private void BroadcastAPPData_SubscribeConnect()
        {
            if (BelveLiaAPI.SendApp == false)
                return;
            if (this._subscribedDictionary["ConnectState"] == false)
                return;
            lock (_broadcastLocker)
            {
                List<ConnectState_ForApp> quoteConnectStatesForApp = new List<ConnectState_ForApp>();
                foreach (var item in this._dataFeedConnectStates)
                {
                    // The state is 1 only when the datafeed connection is Complete; every other
                    // DatafeedConnectionState is sent as 0.
                    quoteConnectStatesForApp.Add(new ConnectState_ForApp() { idx = item.Key.ToString(), name = item.Key.GetEnumDescription(), state = item.Value == DatafeedConnectionState.Complete ? 1 : 0 });
                }
                var quoteJsonStr = JsonHelper.Serialize<ConnectState_ForApp[]>(quoteConnectStatesForApp.ToArray());
                var connectStatesForApp = this.GetAllBrokerConnectStateForApp();
                DiffDataSnapshot<string, ConnectState_ForApp> snapshot = new DiffDataSnapshot<string, ConnectState_ForApp>(connectStatesForApp, _connectStatesForApp);
                // Skips publishing only when the broker list is unchanged and the serialized quote
                // states match the last ones sent. A quote change alone still sends a message,
                // with empty broker diffs.
                if (snapshot.IsClear && _lastQuoteJsonString == quoteJsonStr)
                    return;
                var broadcastJsonStr = JsonHelper.Serialize<ConnectState_PublishData>(new ConnectState_PublishData()
                {
                    quote = quoteConnectStatesForApp.ToArray(),
                    add = snapshot.Add,
                    mod = snapshot.Mod,
                    del = snapshot.Del
                });


                // Both baselines are updated after the publish job is queued. If serialization
                // throws first, they keep their old values and the next call computes the same
                // diff again.
                PublishAppDataTaskJob(BelveLiaAPI.UserGuid + "/" + BelveLiaAPI.CurrentDeviceID + "/Data/ConnectState", broadcastJsonStr);
                this._connectStatesForApp = connectStatesForApp;
                _lastQuoteJsonString = quoteJsonStr;
            }
        }
        /// <summary>
        /// The baseline is only replaced after a publish, so changes accumulate until a diff is
        /// actually sent.
        /// </summary>
        private void BroadcastAPPData_SubscribeRealPosition()
        {
            if (BelveLiaAPI.SendApp == false)
                return;
            if (this._subscribedDictionary["RealPosition"] == false)
                return;
            lock (_broadcastLocker)
            {
                // Returns an empty array on error, and that empty array then diffs as every
                // previously sent position deleted.
                var realPosition = this.GetAllRealPositionForAPP();
                DiffDataSnapshot<string, Realposition_ForAPP> snapshot = new DiffDataSnapshot<string, Realposition_ForAPP>(realPosition, _realpositionsForAPP);
                if (snapshot.IsClear)
                    return;
                var broadcastJsonStr = JsonHelper.Serialize<RealPosition_PublishData>(new RealPosition_PublishData()
                {
                    add = snapshot.Add,
                    mod = snapshot.Mod,
                    del = snapshot.Del
                });

                PublishAppDataTaskJob(BelveLiaAPI.UserGuid + "/" + BelveLiaAPI.CurrentDeviceID + "/Data/RealPosition", broadcastJsonStr);
                this._realpositionsForAPP = realPosition;
            }
        }
        /// <summary>
        /// Unlike the connect and wash broadcasters, this one checks the flags inside
        /// _broadcastLocker. Either way, returning early leaves the baseline untouched.
        /// </summary>
        private void BroadcastAPPData_SubscribeOrder()
        {
            lock (_broadcastLocker)
            {
                if (BelveLiaAPI.SendApp == false)
                    return;
                if (this._subscribedDictionary["Order"] == false)
                    return;

                var orders = this.GetNowAllMasterOrderDatasForDisplay();
                // Orders are keyed by int, so the deleted keys are converted to strings for the
                // del field below.
                DiffDataSnapshot<int, MasterOrder_DataObject> snapshot = new DiffDataSnapshot<int, MasterOrder_DataObject>(orders, _masterOrderDataForApp);
                if (snapshot.IsClear)
                    return;

                string[] newDel = new string[snapshot.Del.Length];
                for (int i = 0; i < snapshot.Del.Length; i++)
                {
                    newDel[i] = snapshot.Del[i].ToString();
                }

                var broadcastJsonStr = JsonHelper.Serialize<OrderState_PublishData>(new OrderState_PublishData()
                {
                    add = snapshot.Add,
                    mod = snapshot.Mod,
                    del = newDel
                });

                PublishAppDataTaskJob(BelveLiaAPI.UserGuid + "/" + BelveLiaAPI.CurrentDeviceID + "/Data/Order", broadcastJsonStr);
                this._masterOrderDataForApp = orders;
            }
        }
        private void BroadcastAPPData_StrategyPosition()
        {
            lock (_broadcastLocker)
            {
                if (BelveLiaAPI.SendApp == false)
                    return;
                if (this._subscribedDictionary["StrategyPosition"] == false)
                    return;
                // Each call fetches the strategy items afresh. StrategyList and StrategyKPI fetch
                // them again separately in the same pass.
                var strategyItemDatas = this.GetNowAllStrategyItemDatas();
                List<StrategyPosition_ForApp> list = new List<StrategyPosition_ForApp>();
                foreach (var item in strategyItemDatas)
                {
                    // Projects each strategy item into its position view. The new array becomes
                    // the baseline, so the next diff compares position views rather than raw
                    // items.
                    list.Add(new StrategyPosition_ForApp(item));
                }
                var bin = list.ToArray();
                DiffDataSnapshot<string, StrategyPosition_ForApp> snapshot = new DiffDataSnapshot<string, StrategyPosition_ForApp>(bin, _strategyPositionDatasForApp);
                if (snapshot.IsClear)
                    return;

                // Copies the deleted keys as strings, which is the shape every topic's del field
                // is given in this file.
                string[] newDel = new string[snapshot.Del.Length];
                for (int i = 0; i < snapshot.Del.Length; i++)
                {
                    newDel[i] = snapshot.Del[i].ToString();
                }

                var broadcastJsonStr = JsonHelper.Serialize<StrategyPosition_PublishData>(new StrategyPosition_PublishData()
                {
                    add = snapshot.Add,
                    mod = snapshot.Mod,
                    del = newDel
                });

                PublishAppDataTaskJob(BelveLiaAPI.UserGuid + "/" + BelveLiaAPI.CurrentDeviceID + "/Data/StrategyPosition", broadcastJsonStr);
                this._strategyPositionDatasForApp = bin;
            }
        }
        private void BroadcastAPPData_StrategyKPI()
        {
            lock (_broadcastLocker)
            {
                if (BelveLiaAPI.SendApp == false)
                    return;
                if (this._subscribedDictionary["StrategyKPI"] == false)
                    return;
                var GetNowAllStrategyItemDataForAPP = GetNowAllStrategyItemDatas();
                List<StrategyKPI_ForApp> list = new List<StrategyKPI_ForApp>();
                foreach (var item in GetNowAllStrategyItemDataForAPP)
                {
                    // The same source data as StrategyPosition, projected into KPI views. It is
                    // diffed and baselined independently, so one topic can publish while the other
                    // stays silent.
                    list.Add(new StrategyKPI_ForApp(item));
                }
                var bin = list.ToArray();
                DiffDataSnapshot<string, StrategyKPI_ForApp> snapshot = new DiffDataSnapshot<string, StrategyKPI_ForApp>(bin, _strategyKPIDatasForApp);
                if (snapshot.IsClear)
                    return;

                string[] newDel = new string[snapshot.Del.Length];
                for (int i = 0; i < snapshot.Del.Length; i++)
                {
                    newDel[i] = snapshot.Del[i].ToString();
                }

                var broadcastJsonStr = JsonHelper.Serialize<StrategyKPI_PublishData>(new StrategyKPI_PublishData()
                {
                    add = snapshot.Add,
                    mod = snapshot.Mod,
                    del = newDel
                });

                PublishAppDataTaskJob(BelveLiaAPI.UserGuid + "/" + BelveLiaAPI.CurrentDeviceID + "/Data/StrategyKPI", broadcastJsonStr);
                this._strategyKPIDatasForApp = bin;
            }
        }

        private void BroadcastAPPData_StrategyMain()
        {
            lock (_broadcastLocker)
            {
                if (BelveLiaAPI.SendApp == false)
                    return;
                if (this._subscribedDictionary["StrategyMain"] == false)
                    return;

                // Keyed by string. The baseline is reset to an empty array when "StrategyMain" is
                // subscribed.
                var data = this.GetNowAllMasterSymbolStrategyDatas();
                DiffDataSnapshot<string, MasterSymbolStrategy_ForAPP> snapshot = new DiffDataSnapshot<string, MasterSymbolStrategy_ForAPP>(data, _masterSymbolStrategyDatasForApp);
                if (snapshot.IsClear)
                    return;

                string[] newDel = new string[snapshot.Del.Length];
                for (int i = 0; i < snapshot.Del.Length; i++)
                {
                    newDel[i] = snapshot.Del[i].ToString();
                }

                var broadcastJsonStr = JsonHelper.Serialize<StrategyMain_PublishData>(new StrategyMain_PublishData()
                {
                    add = snapshot.Add,
                    mod = snapshot.Mod,
                    del = newDel
                });

                PublishAppDataTaskJob(BelveLiaAPI.UserGuid + "/" + BelveLiaAPI.CurrentDeviceID + "/Data/StrategyMain", broadcastJsonStr);
                this._masterSymbolStrategyDatasForApp = data;
            }
        }

        private void BroadcastAPPData_StrategyList()
        {
            lock (_broadcastLocker)
            {
                if (BelveLiaAPI.SendApp == false)
                    return;
                if (this._subscribedDictionary["StrategyList"] == false)
                    return;

                var data = this.GetNowAllStrategyItemDatas();
                // Diffs raw strategy item objects directly, with no projection, unlike the
                // position and KPI topics.
                DiffDataSnapshot<string, StrategyItem_DataObject> snapshot = new DiffDataSnapshot<string, StrategyItem_DataObject>(data, _strategyItemDatasForApp);
                if (snapshot.IsClear)
                    return;

                string[] newDel = new string[snapshot.Del.Length];
                for (int i = 0; i < snapshot.Del.Length; i++)
                {
                    newDel[i] = snapshot.Del[i].ToString();
                }

                var broadcastJsonStr = JsonHelper.Serialize<StrategyList_PublishData>(new StrategyList_PublishData()
                {
                    add = snapshot.Add,
                    mod = snapshot.Mod,
                    del = newDel
                });

                PublishAppDataTaskJob(BelveLiaAPI.UserGuid + "/" + BelveLiaAPI.CurrentDeviceID + "/Data/StrategyList", broadcastJsonStr);
                this._strategyItemDatasForApp = data;
            }
        }
        private void BroadcastAPPData_WarnOrder()
        {
            lock (_broadcastLocker)
            {
                if (BelveLiaAPI.SendApp == false)
                    return;
                if (this._subscribedDictionary["WarnOrder"] == false)
                    return;

                // Uses the same int-keyed order type as the Order topic but takes only incomplete
                // orders, against its own baseline _incompleteOrdersForApp.
                var orders = GetNowAllIncompleteOrderDatas();
                DiffDataSnapshot<int, MasterOrder_DataObject> snapshot = new DiffDataSnapshot<int, MasterOrder_DataObject>(orders, _incompleteOrdersForApp);
                if (snapshot.IsClear)
                    return;

                string[] newDel = new string[snapshot.Del.Length];
                for (int i = 0; i < snapshot.Del.Length; i++)
                {
                    newDel[i] = snapshot.Del[i].ToString();
                }

                var broadcastJsonStr = JsonHelper.Serialize<WarnOrder_PublishData>(new WarnOrder_PublishData()
                {
                    add = snapshot.Add,
                    mod = snapshot.Mod,
                    del = newDel
                });

                PublishAppDataTaskJob(BelveLiaAPI.UserGuid + "/" + BelveLiaAPI.CurrentDeviceID + "/Data/WarnOrder", broadcastJsonStr);
                this._incompleteOrdersForApp = orders;
            }
        }
        /// <summary>
        /// Drains rather than diffs: every entry queued since the last call is sent once and then
        /// removed.
        /// </summary>
        private void BroadcastAPPData_SubscribeLog()
        {
            lock (_broadcastLocker)
            {
                if (BelveLiaAPI.SendApp == false)
                    return;
                if (this._subscribedDictionary["Log"] == false)
                    return;
                var dataForApp = new List<LogInfo_ForApp>();
                // Locks are always taken here in the order _broadcastLocker, then
                // _logInfosForAPPLocker. Any other code that needs both must take them in the same
                // order.
                lock (_logInfosForAPPLocker)
                {
                    while (_logInfosForAPP.Count > 0)
                    {
                        Logger.MCLogger.LogInfo log;
                        _logInfosForAPP.TryDequeue(out log);
                        // The level is the numeric value of the log Type enum, and the message is
                        // OrigMsg.
                        dataForApp.Add(new LogInfo_ForApp()
                        {
                            level = (int)log.Type,
                            log = log.OrigMsg,
                            time = log.LogTime.ToString(@"yyyyMMddHHmmss")
                        });
                    }
                }
                var broadcastData = new Log_PublishData()
                {
                    log = dataForApp.ToArray()
                };
                // Returns when nothing was drained, so no empty message is published. The check
                // comes after the drain, so queued entries are consumed either way.
                if (dataForApp.Count <= 0)
                    return;

                var broadcastJsonStr = JsonHelper.Serialize<Log_PublishData>(broadcastData);

                PublishAppDataTaskJob(BelveLiaAPI.UserGuid + "/" + BelveLiaAPI.CurrentDeviceID + "/Data/Log", broadcastJsonStr);
            }
        }
        /// <summary>
        /// Follows the same drain-and-send pattern as the log topic, using
        /// _strategyLogInfosForAPPLocker as the inner lock. Entries are forwarded without any
        /// conversion.
        /// </summary>
        private void BroadcastAPPData_SubscribeStrategyLog()
        {
            lock (_broadcastLocker)
            {
                if (BelveLiaAPI.SendApp == false)
                    return;
                if (this._subscribedDictionary["StrategyActionLog"] == false)
                    return;
                var dataForApp = new List<StrategyLog_ForAPP>();
                lock (_strategyLogInfosForAPPLocker)
                {
                    while (_strategyLogsForAPP.Count > 0)
                    {
                        StrategyLog_ForAPP log;
                        _strategyLogsForAPP.TryDequeue(out log);
                        dataForApp.Add(log);
                    }
                }
                var broadcastData = new StrategyLog_PublishData()
                {
                    log = dataForApp.ToArray()
                };
                if (dataForApp.Count <= 0)
                    return;

                var broadcastJsonStr = JsonHelper.Serialize<StrategyLog_PublishData>(broadcastData);

                PublishAppDataTaskJob(BelveLiaAPI.UserGuid + "/" + BelveLiaAPI.CurrentDeviceID + "/Data/StrategyActionLog", broadcastJsonStr);
            }
        }
        /// <summary>
        /// Reads wash states from the live _currentWsashStatesForApp dictionary.
        /// </summary>
        private void BroadcastAPPData_SubscribeWashState()
        {
            if (BelveLiaAPI.SendApp == false)
                return;
            if (this._subscribedDictionary["Wash"] == false)
                return;
            lock (_broadcastLocker)
            {
                // Copies the dictionary values into a new array, so the stored baseline is not
                // affected by later changes to the dictionary's contents.
                var washStatesForApp = this._currentWsashStatesForApp.Values.ToArray();
                DiffDataSnapshot<string, WashState_ForApp> snapshot = new DiffDataSnapshot<string, WashState_ForApp>(washStatesForApp, _wsashStatesForApp);
                if (snapshot.IsClear)
                    return;

                var broadcastJsonStr = JsonHelper.Serialize<WashState_PublishData>(new WashState_PublishData()
                {
                    add = snapshot.Add,
                    mod = snapshot.Mod,
                    del = snapshot.Del
                });

                PublishAppDataTaskJob(BelveLiaAPI.UserGuid + "/" + BelveLiaAPI.CurrentDeviceID + "/Data/Wash", broadcastJsonStr);
                this._wsashStatesForApp = washStatesForApp;
            }
        }
        #endregion
        #region Private Helper Function
        /// <summary>
        /// Builds a response with no data. rspMsg is customMsg when one is given, otherwise the
        /// description of the matching EAppSolaceRspCode. For example, (3, null) gives rspCode "3"
        /// with the enum's description for 3.
        /// </summary>
        private FenviviaPlusBaseResponse BuildAPPResponse(int rspCode, string customMsg = null)
        {
            try
            {
                var rspMsg = string.IsNullOrEmpty(customMsg) ? ((EAppSolaceRspCode)rspCode).GetEnumDescription() : customMsg;
                return new FenviviaPlusBaseResponse() { rspCode = rspCode.ToString(), rspMsg = rspMsg, data = null };
            }
            catch
            {
                // If building the response throws, the fallback reports code -9998 with the
                // description of EAppSolaceRspCode.Unknow.
                return new FenviviaPlusBaseResponse()
                {
                    rspCode = (-9998).ToString(),
                    rspMsg = ((EAppSolaceRspCode)EAppSolaceRspCode.Unknow).GetEnumDescription(),
                    data = null
                };
            }
        }
        /// <summary>
        /// Maps one inventory state to the app position shape. inv.Key becomes idx, which is the
        /// key the RealPosition diff matches on.
        /// </summary>
        private Realposition_ForAPP? GenerateRealpositionByInventoryState(InventoryState inv)
        {
            var rp = new Realposition_ForAPP()
            {
                acct = inv.Account.AccKey,
                qty = inv.RealQuantity,
                symb = inv.SymbolCode,
                idx = inv.Key
            };
            return rp;
        }
        private Realposition_ForAPP[] GetAllRealPositionForAPP()
        {
            try
            {
                var invs = new List<InventoryState>();
                // Gathers the inventory lists of every setting into one list before deduplicating.
                foreach (var item in this._settingList)
                {
                    var setting = item.Value.Base;
                    invs.AddRange(setting.InventoryGroup.InventoryList);
                }
                Dictionary<string, Realposition_ForAPP> rpDic = new Dictionary<string, Realposition_ForAPP>();
                foreach (var inv in invs)
                {
                    Realposition_ForAPP? rp = GenerateRealpositionByInventoryState(inv);
                    if (rp == null)
                        continue;
                    // Keying by idx collapses inventories that share a key across settings, and
                    // the one seen last wins.
                    rpDic[((Realposition_ForAPP)rp).idx] = (Realposition_ForAPP)rp;
                }
                return rpDic.Values.ToArray<Realposition_ForAPP>();
            }
            catch (Exception ex)
            {
                // The error is logged and an empty array returned, which the RealPosition
                // broadcaster treats as every position removed.
                ErrorLog(@"獲取真實部位資訊時發生錯誤:" + ex.Message + "|" + ex.GetSimplifiedStackTrace());
                return new Realposition_ForAPP[0];
            }

        }

        /// <summary>
        /// MasterOrder的IsApiQueuing有值改變的時候
        /// </summary>
        private void OnMasterOrderDataChanged(MasterOrder masterOrder)
        {
            // Stamps the change time and flag before queuing, so the persisted data object carries
            // the updated values.
            masterOrder.LastUpdateTime = DateTime.Now;
            masterOrder.APPDataChanged = true;
            EnqueueModifyMasterOrderTask(masterOrder);
        }
        private void EnqueueModifyMasterOrderTask(MasterOrder masterOrder)
        {
            // Pairs the order's LinkDataPath with a fresh data object taken now, so the queued job
            // holds the state at enqueue time.
            var Job = new Tuple<string, MasterOrder_DataObject>(masterOrder.LinkDataPath, masterOrder.MakeDataObject());
            this._masterOrderDataFileJobQueue.Enqueue(Job);
        }
        private void EnqueueDeleteMasterOrderTask(string filePath)
        {
            // Delete jobs go into the same queue as modify jobs but carry a null data object in
            // place of the order snapshot.
            var Job = new Tuple<string, MasterOrder_DataObject>(filePath, null);
            this._masterOrderDataFileJobQueue.Enqueue(Job);
        }
        private void EnqueueDeleteMasterOrderTask(MasterOrder masterOrder)
        {
            var Job = new Tuple<string, MasterOrder_DataObject>(masterOrder.LinkDataPath, null);
            this._masterOrderDataFileJobQueue.Enqueue(Job);
        }
        private void SendAppNotify(EAPPNotificationType msgType, string notifyMsg)
        {
            var notifyData = new APPNotifyDataStruct()
            {
                type = msgType,
                msg = notifyMsg
            };
            // Notifications are queued rather than sent here, so callers do not wait on delivery.
            this._appNotifyJobQueue.Enqueue(notifyData);
        }
        /// <summary>
        /// Returns one entry per enabled broker. idx is BrokerKey, name is "BrokerDesc-ConnectID",
        /// and state is 1 only when IsConnected is true.
        /// </summary>
        public ConnectState_ForApp[] GetAllBrokerConnectStateForApp()
        {
            var brokerStateListForApp = new List<ConnectState_ForApp>();
            foreach (var item in _enableBrokerDic)
            {
                var brokerWrapper = item.Value;
                brokerStateListForApp.Add(new ConnectState_ForApp()
                {
                    idx = brokerWrapper.BrokerKey,
                    name = brokerWrapper.Broker.BrokerDesc + "-" + brokerWrapper.Broker.ConnectID,
                    state = brokerWrapper.Broker.IsConnected == true ? 1 : 0
                });
            }
            return brokerStateListForApp.ToArray();
        }

        private void OnAppConnectorInited()
        {
            //1. 創建訂閱準備名單
            string[] targetNames = GetConstValuesOfStaticClass(typeof(BelveLia.APPJson.SolacePublishTypeNames));
            // Replacing the dictionary sets every topic back to unsubscribed. Add throws if two
            // constants share a value.
            _subscribedDictionary = new Dictionary<string, bool>();
            foreach (var item in targetNames)
            {
                _subscribedDictionary.Add(item, false);
            }

        }
        private string[] GetConstValuesOfStaticClass(Type staticClassType)
        {
            try
            {
                // Takes the public static fields, including inherited ones. IsLiteral &&
                // !IsInitOnly keeps only const fields, not static readonly ones, and each value is
                // read with a null target because the field is static.
                string[] names = staticClassType.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.FlattenHierarchy)
                    .Where(field => field.IsLiteral && !field.IsInitOnly).Select(field => field.GetValue(null).ToString()).ToArray();
                String s = "APP目前支援的訂閱列表:";
                foreach (String name in names)
                {
                    // Builds the logged list with a trailing ", " after the last name.
                    s += name + ", ";
                }
                _applogger?.Info(s);
                return names;
            }
            catch (Exception e)
            {
                _applogger?.Error(@"初始化取得APP支援訂閱列表失敗:" + e.Message + "|" + e.GetSimplifiedStackTrace());
                // On failure, an empty list leaves _subscribedDictionary empty, so every later
                // broadcaster lookup throws.
                return new string[0];
            }
        }

        private BelveLia.APPJson.AcctInfo_ForAPP[] GetAcctInfosForApp()
        {
            Dictionary<string, BelveLia.APPJson.AcctInfo_ForAPP> dic = new Dictionary<string, BelveLia.APPJson.AcctInfo_ForAPP>();
            foreach (var item in this._enableBrokerDic)
            {
                // Reads each broker's Acclist under that broker's own Acclist_Lock and skips
                // brokers whose list is null.
                lock (item.Value.Acclist_Lock)
                {
                    if (item.Value.Acclist != null)
                    {
                        foreach (var acc in item.Value.Acclist)
                        {
                            var info = new BelveLia.APPJson.AcctInfo_ForAPP()
                            {
                                acct = acc.AccKey,
                                bk = item.Value.Broker.BrokerDesc,
                            };
                            // Keyed by HashKey, so an account reported more than once collapses to
                            // one entry, and the last broker seen wins.
                            dic[info.HashKey] = info;
                        }
                    }
                }
            }
            List<BelveLia.APPJson.AcctInfo_ForAPP> list = new List<BelveLia.APPJson.AcctInfo_ForAPP>();
            foreach (var item in dic)
            {
                list.Add(item.Value);
            }
            return list.ToArray();
        }

        private string[] GetBrokerListNames()
        {
            var manager = BrokerManager.Manager;
            BrokerTypeInfo[] futureBrokerList = manager.FutureTypeInfos;
            BrokerTypeInfo[] stockBrokerList = manager.StockTypeInfos;

            // A HashSet removes names that appear in both the futures and the stock broker lists.
            // The order of the returned array is not guaranteed.
            HashSet<string> hashset = new HashSet<string>();
            foreach (BrokerTypeInfo brokerInfo in futureBrokerList)
            {
                hashset.Add(brokerInfo.Name);
            }
            foreach (BrokerTypeInfo brokerInfo in stockBrokerList)
            {
                hashset.Add(brokerInfo.Name);
            }
            return hashset.ToArray();
        }
        #endregion
    }
}
