/*
 * Connects the order book and settings to the strategy tool window and to the BelveLiaAPI web
 * service. Incomplete orders are taken from the most recent date buckets, compared with the
 * previous snapshot, and only the differences are sent to the window on its UI dispatcher.
 * Per-item strategy events become position-fix orders or cancellations, and per-symbol figures
 * come from summing module positions and scanning `_masterOrders` under its lock. Data-feed and
 * permission callbacks update shared flags in `_globalData` and `_dataFeedConnectStates`, reset
 * the app connector and notify the modules and the app.
 */
using Core.BaseBroker;
using Core.PELRATOR.SettingList;
using Core.PELRATOR.WebApiForm;
using Core.GlobalData;
using Core.BelveLia;
using Core.BelveLia.Enums;
using Core.MCOrderInterface;
using Core.Setting;
using Core.Setting.Future.StrikePrice;
using Core.Setting.OrderGroupList;
using Core.Strategy;
using Core.UI;
using DiffSnapshotLib;
using ExtLib.Enum;
using PriteLio;
using DalraNix;
using Logger;
using PopupNotification;
using AlriNex;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Core.PELRATOR
{
    public partial class PELRATOR : IDisposable
    {
        /// <summary>
        /// 取得所有非完全成交委託資料，若成交數為零的刪單、送單失敗、完全成交除外
        /// </summary>
        /// <returns></returns>
        private MasterOrder_DataObject[] GetNowAllIncompleteOrderDatas()
        {
            // Any exception is logged and turns into an empty array, so callers never receive
            // null.
            try
            {
                List<MasterOrder> all = new List<MasterOrder>();
                List<MasterOrder_DataObject> incompleteOrders = new List<MasterOrder_DataObject>();
                
                // Each symbol's buckets are keyed by date; only the newest buckets of each symbol
                // are read.
                foreach (var symbolKvp in _classifiedMasterOrders)
                {
                    int queryCountEnoughCount = 0;
                    var items = symbolKvp.Value;
                    // Today's bucket does not count toward this limit, so today plus up to two
                    // earlier dates are collected per symbol.
                    int max_trading_day_keep_count = 2;

                    var now = DateTime.Now.Date;

                    // `keys` is changed for sorting only, while `origKeys` keeps the real
                    // dictionary keys that are later used for lookups.
                    var keys = items.Keys.ToList();
                    var origKeys = keys.ToArray();

                    for (int i = 0; i < keys.Count; i++)
                    {
                        // A key dated after today is treated as belonging to the previous year for
                        // ordering. For example, when today is Jan 2, a Dec 30 key becomes last
                        // year's Dec 30 and sorts before Jan 2.
                        if (keys[i].Date > now)
                        {
                            keys[i] = keys[i].AddYears(-1);
                        }
                    }
                    
                    //排序
                    var shiftedKeys = keys.ToArray();
                    // Sorts the real keys in the order of their shifted dates, then walks them
                    // from newest to oldest below.
                    Array.Sort(shiftedKeys, origKeys);
                    keys = origKeys.ToList();

                    for (int i = keys.Count - 1; i >= 0 && queryCountEnoughCount < max_trading_day_keep_count; i--)
                    {
                        // A key that is no longer present in the dictionary is skipped.
                        if (items.ContainsKey(keys[i]))
                        {
                            all.AddRange(items[keys[i]].Values.ToList());
                            // Only dates other than today advance the counter, so a symbol with
                            // buckets for today, yesterday and the day before yields all three.
                            if (keys[i].Date != now.Date)
                            {
                                queryCountEnoughCount++;
                            }
                        }
                    }
                }

                foreach (var order in all)
                {
                    // Incomplete means less was dealt than originally ordered. Rejected and
                    // canceled orders are hidden even if nothing was dealt, as are orders without
                    // a strategy symbol and orders of off-shelved strategies.
                    bool isIncomplete = order.MasterOrderDealedQtyForAPP < order.OrigOrderQty;
                    bool noDisplayOrder = order.State == MasterOrderState.Rejected ||
                        order.State == MasterOrderState.Canceled;

                    if (isIncomplete && !noDisplayOrder && order.HasStrategySymbol && !order.IsStrategyOffShelves)
                    {
                        incompleteOrders.Add(order.MakeDataObject());
                    }
                }

                return incompleteOrders.ToArray();
            }
            catch (Exception ex)
            {
                ErrorLog("獲取未完全成交委託資料發生錯誤:" + ex.Message + "|" + ex.GetSimplifiedStackTrace());
                return new MasterOrder_DataObject[0];
            }
        }

        /// <summary>
        /// 暫時丟出所有目前ClassifiedMasterOrders儲存的所有委託
        /// </summary>
        private void UpdateIncompleteOrderToStrategyUI()
        {
            //未開啟策略工具視窗時跳出
            if (StrategyWindow == null)
            {
                return;
            }

            MasterOrder_DataObject[] nowViewItems = GetNowAllIncompleteOrderDatas();
            // The snapshot is keyed by int and splits the current items into added, modified and
            // deleted entries relative to the last pushed array.
            var snapshot = new DiffDataSnapshot<int, MasterOrder_DataObject>(nowViewItems, _lastIncompleteOrderViewItems);
            IncompleteOrderViewItem[] adds = new IncompleteOrderViewItem[snapshot.Add.Length];
            for (int i = 0; i < adds.Length; i++)
            {
                adds[i] = new IncompleteOrderViewItem(snapshot.Add[i]);
            }
            IncompleteOrderViewItem[] mods = new IncompleteOrderViewItem[snapshot.Mod.Length];
            for (int i = 0; i < mods.Length; i++)
            {
                mods[i] = new IncompleteOrderViewItem(snapshot.Mod[i]);
            }
            // Deletions carry only keys, not view items.
            int[] dels = snapshot.Del;
            var dispatcher = IndependentUIThread.Dispatcher;
            if (dispatcher!=null)
            {
                // `Invoke` blocks until the window has applied all three batches on the
                // independent UI thread; empty batches are not sent.
                dispatcher.Invoke(() =>
                {
                    if (adds.Length > 0)
                    {
                        StrategyWindow.AddIncompleteOrderViewItem(adds);
                    }
                    if (mods.Length > 0)
                    {
                        StrategyWindow.ModIncompleteOrderViewItem(mods);
                    }
                    if (dels.Length > 0)
                    {
                        StrategyWindow.DeleteIncompleteOrderViewItem(dels);
                    }
                });
            }
           
            // The baseline is replaced even when the dispatcher is null, so the next diff is taken
            // against this array. When the window is closed the method returns earlier and the
            // baseline stays unchanged.
            _lastIncompleteOrderViewItems = nowViewItems;
        }

        /// <summary>
        /// 策略工具更新UI的查詢結果
        /// </summary>
        /// <returns></returns>
        private RulePair GetRulePair(string RulePairName)
        {
            RulePair ret = null;
            // Returns null when no rule pair has that name.
            _actionRules.TryGetValue(RulePairName, out ret);
            return ret;
        }

        /// <summary>
        /// Fills the item's position and order counters for one master symbol. The item is passed
        /// by ref and written only at the end.
        /// </summary>
        private void OnNeedUpdateMasterSymbolStrategyData(ref MasterSymbolStrategyViewItem item)
        {
            int total_symbol_position = 0;

            // The position is summed over every order group of every trade module.
            foreach (KeyValuePair<ETradeModule, SettingList.Setting> kvp in _settingList)
            {
                foreach (global::OrderGroup orderGroup in kvp.Value.Base.OrderGroupList.Values)
                {
                    orderGroup.TryGetValue(item.MasterSymbolName, out OrderSetting orderSetting);
                    string symbolName = "";
                    // A group with no setting for this symbol is counted under the plain master
                    // symbol name only when the group uses defaults; otherwise it is skipped.
                    if (orderSetting == null)
                    {
                        if (!orderGroup.UseDefault)
                        {
                            continue;
                        }
                        symbolName = item.MasterSymbolName;
                    }
                    else
                    {
                        // The translation runs with order price 0, and its bool result is not
                        // checked here.
                        TryTransSymbolNameForMasterSymbolUpdate(kvp.Value.Base, orderSetting.SymbolMod, 0d, out symbolName);
                    }

                    int symbolQty = kvp.Value.Base.OutPutSymbolQtyByName(symbolName);
                    // Taiwan stock quantities are converted to lots with integer division, so 2500
                    // becomes 2 and 999 becomes 0.
                    if (orderSetting != null && orderSetting.Market == MarketType.TwStock)
                    {
                        symbolQty /= 1000;
                    }
                    total_symbol_position += symbolQty;
                }
            }

            int washCount = 0, brokerWorkingCount = 0, brokerWorkingMarketOrderCount = 0;

            // The lock keeps `_masterOrders` stable while it is enumerated and while its entries
            // are looked up again by key.
            lock (_masterOrders.Lock)
            {
                foreach (KeyValuePair<int, MasterOrder> iItem in _masterOrders)
                {
                    this._masterOrders.TryGetValue(iItem.Key, out MasterOrder orderItem);
                    var bookOrder = orderItem;

                    if (bookOrder == null)
                    {
                        continue;
                    }

                    if (bookOrder.IsStrategyOffShelves)
                    {
                        continue;
                    }

                    if (bookOrder.MC_SymbolName != item.MasterSymbolName)
                    {
                        continue;
                    }

                    //洗單
                    if (bookOrder.State == MasterOrderState.Cancelling || bookOrder.State == MasterOrderState.Canceled)
                    {
                        // Master orders that are cancelling or already canceled are counted as
                        // wash orders.
                        washCount++;
                    }

                    foreach (Order order in bookOrder.Orders)
                    {
                        // A child order is counted as working at the broker unless it failed, is
                        // an incomplete cancel or is filled; market-priced working orders are
                        // counted a second time in their own counter.
                        if (order.State == OrderState.Failed ||
                            order.State == OrderState.IncompleteCancel ||
                            order.State == OrderState.Filled)
                        {
                            continue;
                        }
                        brokerWorkingCount++;

                        if (order.O_PType == OrderPType.Market)
                        {
                            brokerWorkingMarketOrderCount++;
                        }
                    }
                }
            }

            item.TruePosition = total_symbol_position;
            item.WashCount = washCount;
            item.BrokerWorkingMarketOrderCount = brokerWorkingMarketOrderCount;
            item.BrokerWorkingCount = brokerWorkingCount;
        }

        /// <summary>
        /// When a strategy goes on the shelf, sends a position-fix order that recreates its current
        /// market position.
        /// </summary>
        private void OnShevlesPositionFix(StrategyItem sender)
        {
            InfoLog("策略功能上架補倉:StrategySymbol=" + sender.StrategySymbol);
            if (sender.MarketPosition == 0)
            {
                return;
            }
            // A positive position is rebuilt with a buy and a negative one with a sell of the
            // absolute size, so a position of -3 sends a sell of 3; a flat position sends nothing.
            if (sender.MarketPosition > 0)
            {
                var AccountInfo = sender.AccountInfo;
                var MasterSymbolName = sender.MasterSymbolName;
                var OrderGroup = sender.OrderGroup;
                var StrategyName = sender.StrategyName;
                var qty = Math.Abs(sender.MarketPosition);
                var buyOrSell = BuySell.Buy;
                PositionFix(
                    AccountInfo,
                    MasterSymbolName, OrderGroup, StrategyName,
                    buyOrSell,
                    qty);


            }
            else
            {
                var AccountInfo = sender.AccountInfo;
                var MasterSymbolName = sender.MasterSymbolName;
                var OrderGroup = sender.OrderGroup;
                var StrategyName = sender.StrategyName;
                var qty = Math.Abs(sender.MarketPosition);
                var buyOrSell = BuySell.Sell;
                PositionFix(
                    AccountInfo,
                    MasterSymbolName, OrderGroup, StrategyName,
                    buyOrSell,
                    qty);


            }
        }


        /// <summary>
        /// When a strategy is taken off the shelf, sends a position-fix order that flattens its
        /// market position.
        /// </summary>
        private void OffShevlesPositionFix(StrategyItem sender)
        {
            InfoLog("策略功能下架平倉:StrategySymbol=" + sender.StrategySymbol);
            if (sender.MarketPosition == 0)
            {
                return;
            }
            // This is the opposite side of the shelving case: a position of 2 sends a sell of 2
            // and a position of -2 sends a buy of 2.
            if (sender.MarketPosition > 0)
            {
                var AccountInfo = sender.AccountInfo;
                var MasterSymbolName = sender.MasterSymbolName;
                var OrderGroup = sender.OrderGroup;
                var StrategyName = sender.StrategyName;
                var qty = Math.Abs(sender.MarketPosition);
                var buysell = BuySell.Sell;
                PositionFix(
                    AccountInfo,
                    MasterSymbolName, OrderGroup, StrategyName,
                        buysell,
                    qty);
            }
            else
            {

                var AccountInfo = sender.AccountInfo;
                var MasterSymbolName = sender.MasterSymbolName;
                var OrderGroup = sender.OrderGroup;
                var StrategyName = sender.StrategyName;
                var qty = Math.Abs(sender.MarketPosition);
                var buysell = BuySell.Buy;
                PositionFix(
                    AccountInfo,
                    MasterSymbolName, OrderGroup, StrategyName,
                        buysell,
                    qty);
            }
        }

        /// <summary>
        /// Cancels the in-flight orders linked to a strategy symbol.
        /// </summary>
        private void ShevlesOrderCancelFix(StrategyItem sender)
        {
            InfoLog("策略功能取消在途委託:StrategySymbol=" + sender.StrategySymbol);
            MasterOrder[] masterOrders;
            // The orders are copied under the lock and cancelled outside it, so `CancelOrder` does
            // not run while `_masterOrders` is locked.
            lock (_masterOrders.Lock)
            {
                masterOrders = _masterOrders.Values.ToArray();
            }
            foreach (MasterOrder m in masterOrders)
            {
                // Position-fix master orders are kept. The order state is not checked here, so
                // every other linked order is passed to `CancelOrder`.
                if (m.LinkedStrategySymbol == sender.StrategySymbol &&
                    !m.IsPositionFixMasterOrder)
                {
                    CancelOrder(m.OrderID);
                }
            }
        }

        /// <summary>
        /// 在策略功能開啟後，註冊策略項目的事件
        /// </summary>
        /// <param name="item"></param>
        private void StrategyWindow_OnRegistStrategyItemEvents(ref StrategyItem item)
        {
            // Each call adds another handler, so registering the same item twice runs every
            // handler twice.
            item.OffShevlesClosePosition += new StrategyItem.ShevlesPositionFixEventHandler(OffShevlesPositionFix);
            item.OnShevlesCoverPosition += new StrategyItem.ShevlesPositionFixEventHandler(OnShevlesPositionFix);
            item.ShevlesOrderCancelFix += new StrategyItem.ShevlesPositionFixEventHandler(ShevlesOrderCancelFix);
            item.OnStrategyStateChanged += OnStrategyItemStateChanged;
            item.OnErrLog += (string msg) =>
            {
                ErrorLog(msg);
            };
            item.GetRulePairEvent += GetRulePair;
        }

        /// <summary>
        /// Resolves a symbol template into a concrete name by filling each mode placeholder in
        /// order. Returns false as soon as a mode cannot be resolved or has an unhandled type.
        /// </summary>
        private bool TryTransSymbolNameForMasterSymbolUpdate(BaseSetting setting, SymbolMod symbolMod,double OrderPrice, out string symbolName)
        {
            symbolName = "";

            string tmpSymbolName = symbolMod.Original;
            // For TXOW. symbols, local time is compared as HHMM against 1440. At 14:39 it is 1439,
            // so the expiring week is used; from 14:40 on, the current week is used.
            if (tmpSymbolName.StartsWith("TXOW."))
            {
                var now = DateTime.Now;
                if (now.Hour*100+now.Minute< 14*100+40)
                {
                    tmpSymbolName = TransToExpiringWeekOptionSymbol(tmpSymbolName);
                }
                else
                {
                    tmpSymbolName = TransToNowWeekOptionSymbol(tmpSymbolName);
                }
            }
            // This check runs after the TXOW. step, so it sees the already-transformed name.
            if (tmpSymbolName.StartsWith("TXON."))
            {
                tmpSymbolName = TransToNowWeekOptionSymbol(tmpSymbolName);
            }

            // With no modes, the loop is skipped and the prefix-transformed original name is
            // returned with true.
            foreach (var iMode in symbolMod.Modes)
            {
                switch (iMode.Key)
                {
                    case SymbolSettingType.SwitchMonth:

                        // The placeholder is the mode value wrapped in `CHARACTER_SWITCH_MONTH` on
                        // both sides, and it is replaced with the year-month from the settings.
                        if (!setting.TryGetSwitchMonthModeYM(iMode.Value, out string ym))
                        {
                            return false;
                        }
                        string key = $"{SymbolMod.CHARACTER_SWITCH_MONTH}{iMode.Value}{SymbolMod.CHARACTER_SWITCH_MONTH}";
                        tmpSymbolName = tmpSymbolName.Replace(key, ym);
                        symbolName = tmpSymbolName;

                        break;

                    case SymbolSettingType.StrikePrice:
                        string prefixWord = iMode.Value;
                        //有帶偏移量
                        int offset = 0;
                        // A strike value may carry one offset. "ABC+2" gives prefix ABC and offset
                        // 2, and "ABC-1" gives offset -1. If there is no number, parsing fails and
                        // the offset stays 0. With two signs there are three fields, so the whole
                        // value is used as the prefix.
                        char[] splitChars = { '+', '-' };
                        string[] fields = prefixWord.Split(splitChars);
                        if (fields.Count() == 2)
                        {
                            int.TryParse(fields[1], out offset);
                            if (prefixWord.Contains("-"))
                            {
                                offset = -offset;
                            }
                            prefixWord = fields[0];
                        }
                        // `Find` adjusts `OrderPrice` by ref, so any later strike-price mode in
                        // the same loop starts from that adjusted price.
                        if (!setting.StrikePriceModelGroup.TryGetValue(prefixWord, out StrikePriceMode strikePriceMode) ||
                            !strikePriceMode.Find(ref OrderPrice, offset))
                        {
                            return false;
                        }
                        string sKey = $"{SymbolMod.CHARACTER_STRIKE_PRICE}{iMode.Value}{SymbolMod.CHARACTER_STRIKE_PRICE}";
                        // The placeholder is built from the raw mode value including its offset
                        // text, for example ABC+2 wrapped in the strike character.
                        tmpSymbolName = tmpSymbolName.Replace(sKey, strikePriceMode.ToTwNormal(OrderPrice));
                        symbolName = tmpSymbolName;
                        break;

                    default:
                        // Mode types other than switch-month and strike-price make the whole
                        // translation fail.
                        return false;
                }
            }
            symbolName = tmpSymbolName;
            return true;
        }

#region CSTC的APP連動功能-DataFeedConnect

        /// <summary>
        /// Looks up an enum member by the exact, case-sensitive text of its `DescriptionAttribute`.
        /// </summary>
        private static bool TryGetEnumFromDescription<T>(string description, out T result) where T : struct, IConvertible
        {
            // A non-enum type argument throws instead of returning false.
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("T must be an enumerated type");
            }

            // Only public fields that carry a Description are scanned, and the first match wins.
            foreach (FieldInfo field in
                typeof(T).GetFields().Where(f => Attribute.IsDefined(f, typeof(DescriptionAttribute))))
            {
                if ((Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) as DescriptionAttribute)
                    .Description == description)
                {
                    result = (T)field.GetValue(null);
                    return true;
                }
            }

            // When nothing matches, the result is the enum's default value.
            result = default(T);
            return false;
        }

        /// <summary>
        /// 更新當前行情連線狀態，並通知各模組與APP
        /// </summary>
        /// <param name="source">string.TargetName</param>
        /// <param name="iState">int.DatafeedConnectionState.</param>
        /// <param name="msg"></param>
        public void SetDataFeedConnectState(string source, string iState, string msg)
        {
            // `Enum.TryParse` accepts member names and also numeric strings, including numbers
            // that are not defined members. `source` is matched against key descriptions, not
            // names.
            bool isstateParse = Enum.TryParse(iState, out DatafeedConnectionState state);
            bool isEnumDescriptionParse = TryGetEnumFromDescription(source, out DatafeedConnectionStateKey feedConnectionStateKey);

            // If either the state or the source fails to parse, the event is logged and nothing is
            // stored or broadcast.
            if (!isstateParse || !isEnumDescriptionParse)
            {
                WarningLog($"數據源接收到未定義的連線狀態:source = [{source}], iState = [{iState}]");
                return;
            }

            _dataFeedConnectStates[feedConnectionStateKey] = state;
            string allDataFeedState = "";
            string getString = "";

            // The lambda reuses the captured `state` variable for each key's lookup. Keys not yet
            // in the dictionary are left out of the summary.
            var toStateString = new Action<DatafeedConnectionStateKey>(key =>
            {
                if (_dataFeedConnectStates.TryGetValue(key, out state))
                {
                    try
                    {
                        getString = state.GetEnumDescription();
                        allDataFeedState += $"{key.GetEnumDescription()}:{getString}" + " \t";
                    }
                    catch
                    {
                        WarningLog($"數據源接收到未定義的連線狀態[{state}]");
                    }
                }
            });
            // The summary always lists TW, FR and AH in this order, each as `key:state` followed
            // by a tab.
            toStateString?.Invoke(DatafeedConnectionStateKey.TW);
            toStateString?.Invoke(DatafeedConnectionStateKey.FR);
            toStateString?.Invoke(DatafeedConnectionStateKey.AH);

            // Every module receives the same combined text, and then the app is notified and the
            // subscription data is broadcast.
            foreach (KeyValuePair<ETradeModule, SettingList.Setting> kvp in _settingList)
            {
                kvp.Value.SetDataFeedConnectState(allDataFeedState);
            }

            SendAppNotify(EAPPNotificationType.Info, "行情連線狀態:" + allDataFeedState);

            BroadcastAPPData_SubscribeConnect();
        }

        #endregion CSTC的APP連動功能-DataFeedConnect

        #region WebAPI部分

        private void InitFenviviaPlus()
        {
            // The callbacks are positional; they route the API's logs, permission changes,
            // connector init, app messages and service login back into this class.
            BelveLiaAPI.BelveLiaAPICallbackContainer callbacks = new BelveLiaAPI.BelveLiaAPICallbackContainer(
                FenviviaPlusInfoLog,
                FenviviaPlusWarnLog,
                FenviviaPlusErrorLog,
                OnPermissionsUpdate,
                OnNotifyPermissionTimeLimit,
                OnStrategyPermissionErrorHint,
                OnAppConnectorInited,
                (msg) => { InfoLog(msg); },
                BelveLiaAPI_OnAppMsgRecv,
                OnServicesLogin);
            // Initialization receives the product kind and the application registry path.
            BelveLiaAPI.Initialize(_mcKind, callbacks, _globalData.ApplicationRegPath);
        }

        /// <summary>
        /// Shows the expiry reminder at most once while seven or fewer days remain, and re-arms it
        /// once more than seven remain.
        /// </summary>
        private void OnNotifyPermissionTimeLimit(DateTime limit)
        {
            //試算表：當使用者權限到期日(UTC天)剩餘<=7，需出現提醒訊息且只顯示一次。
            int subOfDateTime = (int)(limit - DateTime.Now).TotalDays;
            // The day count is truncated toward zero, so 7.9 days gives 7 and shows the reminder,
            // while half a day past expiry also gives 0 and reports expiry as today.
            if (NeedShowPermissionNotify && subOfDateTime <= 7 && subOfDateTime >= 0)
            {
                NeedShowPermissionNotify = false;
                string permissionLimitMsg;
                if (subOfDateTime == 0)
                {
                    permissionLimitMsg = $"您的策略管理權限將在今天到期，請盡速至官網續約";
                }
                else
                {
                    permissionLimitMsg = $"您的策略管理權限將在{limit.ToShortDateString()}到期，剩餘{subOfDateTime}天，請盡速至官網續約";
                }
                NotificationManager.Warning(permissionLimitMsg);
            }

            //試算表：當使用者權限剩餘天數>7時，提醒訊息可再顯示。
            if (subOfDateTime > 7)
            {
                NeedShowPermissionNotify = true;
            }
        }
  

        private void OnPermissionsUpdate(PermissionState webApiPermissionState, PermissionState strategyPermissionState, bool forceShowPopup = false)
        {
            bool WebApiPermissionsOk = webApiPermissionState.Enable;
            bool globalDataFenviviaPlusPermissions = _globalData.FenviviaPlusPermissions;
            string webApiPermissionMsg = webApiPermissionState.StateMsg ?? "";

            bool strategyPermissionOk = strategyPermissionState.Enable;
            bool globalDataStrategyPermissions = _globalData.StrategyPermissions;
            string strategyPermissionMsg = strategyPermissionState.StateMsg ?? "";
            // Without the strategy feature, strategy permission is treated as denied whatever the
            // service reports.
            if (!MCKindHasStrategyFeature)
            {
                strategyPermissionOk = false;
            }

            if (MCKindHasStrategyFeature)
            {
                InfoLog($"權限更新 - web:{webApiPermissionState.ToString()}] strategy:{strategyPermissionState.ToString()}");
            }

#region 若供應商換了 台灣電洽連線的報錯要移除
            // A restored strategy permission closes the stored error hint, if any.
            if (strategyPermissionOk)
            {
                if (StrategyPermissionHintNotification != null)
                {
                    NotificationManager.CloseNotification(StrategyPermissionHintNotification);
                }
            }
#endregion

            // Only a change in web API permission updates the global flag and resets the app
            // connector. A loss always warns, while a gain shows a message only when forced.
            if (globalDataFenviviaPlusPermissions != WebApiPermissionsOk)
            {
                //觸發，權限資訊
                _globalData.FenviviaPlusPermissions = WebApiPermissionsOk;

                InfoLog("WebApi權限異動，重設APPConnector的狀態");
                InitAppConnector();

                if (!WebApiPermissionsOk)
                {
                    NotificationManager.Warning(webApiPermissionMsg);
                }
                else
                {
                    if (forceShowPopup)
                    {
                        NotificationManager.Information(webApiPermissionMsg);
                    }
                }
            }
            else
            {
                // When nothing changed, messages appear only if the caller forces the popup.
                if (forceShowPopup)
                {
                    if (WebApiPermissionsOk)
                    {
                        NotificationManager.Information(webApiPermissionMsg);
                    }
                    else
                    {
                        NotificationManager.Warning(webApiPermissionMsg);
                    }
                }
            }

            // The strategy flag follows the same change-or-force pattern as the web API flag.
            if (globalDataStrategyPermissions != strategyPermissionOk)
            {
                _globalData.StrategyPermissions = strategyPermissionOk;

                if (!strategyPermissionOk)
                {
                    // Losing strategy permission closes the window only when it is open; with no
                    // window open, no warning is shown.
                    if (StrategyWindow != null)
                    {
                        NotificationManager.Warning(strategyPermissionMsg);

                        // The window is closed synchronously on its UI thread before the option is
                        // read, and that option decides whether the whole connection is asked to
                        // close.
                        IndependentUIThread.Dispatcher?.Invoke(() =>
                        {
                            StrategyWindow.CallWindowClose();
                            
                            if (StrategyWindow.ClosePELRATORWhenPermissionError)
                            {
                                OnNeedMCTPCloseConnection?.Invoke();
                            }
                            
                        });
                    }
                }
                else
                {
                    if (forceShowPopup)
                    {
                        NotificationManager.Information(strategyPermissionMsg);
                    }
                }
            }
            else
            {
                if (forceShowPopup)
                {
                    if (strategyPermissionOk)
                    {
                        NotificationManager.Information(strategyPermissionMsg);
                    }
                    else
                    {
                        NotificationManager.Warning(strategyPermissionMsg);
                    }
                }
            }
            //如果任一個功能權限狀態有改，通知各模組的webapimenu更新icon
            CallUpdateSettingsMenuUI();
        }

        /// <summary>
        /// Runs at the end of every permission update, even when nothing changed, and refreshes
        /// every module's web API menu icons on the control's UI thread; it is skipped when
        /// `_ui_Control` is null.
        /// </summary>
        private void CallUpdateSettingsMenuUI()
        {
            _ui_Control?.Invoke(new Action(() =>
            {
                foreach (KeyValuePair<ETradeModule, SettingList.Setting> kvp in _settingList)
                {
                    kvp.Value.Base.CallUpdateWebApiMenuIcons();
                }
            }));
        }

        /// <summary>
        /// Keeps at most one error hint on screen and stores it so a later restored permission can
        /// close it.
        /// </summary>
        private void OnStrategyPermissionErrorHint()
        {
            if (StrategyPermissionHintNotification != null)
            {
                NotificationManager.CloseNotification(StrategyPermissionHintNotification);
            }
            StrategyPermissionHintNotification = NotificationManager.Warning("您的權限驗證發生問題，請洽凱衛");
        }

        /// <summary>
        /// Each log forwarder drops its message silently when `_applogger` is null.
        /// </summary>
        private void FenviviaPlusInfoLog(string msg)
        {
            _applogger?.Info(msg);
        }

        private void FenviviaPlusWarnLog(string msg)
        {
            _applogger?.Warn(msg);
        }

        private void FenviviaPlusErrorLog(string msg)
        {
            _applogger?.Error(msg);
        }

        private void OnAppSettingIconClick()
        {
            // An open settings form is reused instead of opening a second one.
            if (settingForm != null && !settingForm.IsDisposed)
            {
                settingForm.BringToFront();
            }
            else
            {
                settingForm = new AppSettingForm(BelveLiaAPI);
                settingForm.TopMost = true;

                // Without web API permission, the form is disposed before it is shown.
                if (!_globalData.FenviviaPlusPermissions)
                {
                    settingForm.Dispose();
                    settingForm = null;
                    return;
                }
                var result = settingForm.ShowDialog();
                // This is evaluated after the dialog closes but before `SendApp` is applied, so it
                // compares the form's choice with the current API value whatever the dialog
                // result.
                var isModified = settingForm.PwdModified || settingForm.SendAPP != BelveLiaAPI.SendApp;

                if (result == DialogResult.OK)
                {
                    BelveLiaAPI.SendApp = settingForm.SendAPP;
                }

                // A password change or a send-app change resets the connector.
                if (isModified)
                {
                    InitAppConnector();
                }

                // The field is cleared after disposal so the next click builds a new form.
                settingForm.Dispose();
                settingForm = null;
            }
        }
        private void OnWebApiConnectIconClick()
        {
            var frm = new WebApiLoginForm();
            var frmResult = frm.ShowDialog();
            // A login is attempted only when the form returns Yes, and failures are shown as a
            // warning with the API's message.
            if (frmResult == DialogResult.Yes)
            {
                var loginResult = BelveLiaAPI.ServicesLogin(true);
                if (!loginResult.Success)
                {
                    NotificationManager.Warning("登入失敗:" + loginResult.Msg, 3000);
                }
            }
        }

        private void InitAppConnector()
        {
            // The local connector-initialized handler runs before the API reinitializes its
            // connector.
            OnAppConnectorInited();
            BelveLiaAPI.InitAppConnector();
        }

        /// <summary>
        /// Queues a topic/message pair for later sending. The message is always logged, but when
        /// `SendApp` is off it is dropped without being queued.
        /// </summary>
        private void PublishAppDataTaskJob(string topic, string msg)
        {
            _applogger?.Info($"推送APP訊息工作排程:{msg}");

            if (BelveLiaAPI.SendApp)
            {
                _publishAppDataJobQueue.Enqueue(new Tuple<string, string>(topic, msg));
            }
        }

        /// <summary>
        /// Sends immediately rather than through the queue. Any error text from the API is returned
        /// to the caller and logged only when non-empty.
        /// </summary>
        private void PublishAppData(string topic, string msg, out string err)
        {
            _applogger?.Info($"實際送出APP訊息:{msg}");
            BelveLiaAPI.PublishAppData(topic, msg, out err);
            if (!string.IsNullOrEmpty(err))
            {
                _applogger?.Info($"送出APP訊息Error:{err}");
            }
        }

#endregion WebAPI部分

    }
}
