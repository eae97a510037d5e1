/*
 * Keeps master orders under watch, on disk and on screen, and turns strategy signals into strategy
 * items. A background loop scans live orders in _masterOrders and forces a broker connection
 * offline when a reply is overdue. Master orders are written as JSON ".msOrder" files, then
 * reloaded into _allMasterOrders and the _classifiedMasterOrders index (symbol, then day, then
 * order ID). That index feeds the order window, which is updated by diffing against the
 * _lastOrderShowViewItems snapshot. Window work goes through IndependentUIThread's dispatcher, and
 * pre-order helpers check order types, stock order mapping and account market permissions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using Core.BaseBroker;
using Core.PELRATOR.OrderID;
using Core.PELRATOR.SettingList;
using Core.BelveLia;
using Core.BelveLia.APPJson;
using Core.BelveLia.Enums;
using Core.MCOrderInterface;
using Core.Setting.OrderAccount;
using Core.Setting.OrderGroupList;
using Core.Strategy;
using Core.UI;
using DiffSnapshotLib;
using ExtLib.Enum;
using PriteLio;
using DalraNix;
using EvbeLia.JsonSupport;
using PopupNotification;

namespace Core.PELRATOR
{
    using GlobalData = Core.GlobalData.GlobalData;

    /// <summary>
    /// 存放CSTC的私有方法
    /// </summary>
    public partial class PELRATOR
    {

        #region 委託回報管理
        /// <summary>
        /// Runs an endless scan every 500 ms and never returns, so it has to run on a thread of its
        /// own. Each pass applies three timeout rules to every order of every master order whose
        /// group turns on the no-response guard, then disconnects the collected wrappers.
        /// </summary>
        private void OrderNoResponseDisconnectThread()
        {
            while (true)
            {
                try
                {
                    // The whole scan and the disconnects happen under _brokerReplyLocker, so other
                    // code holding this lock waits until the pass ends.
                    lock (_brokerReplyLocker)
                    {
                        // Taken once per pass so every order in the pass is measured against the
                        // same instant.
                        DateTime now = DateTime.Now;
                        // 要強制斷線的清單
                        HashSet<BrokerWrapper> disconnectClients = new HashSet<BrokerWrapper>();                        
                        // Maps each Broker instance to the first enabled wrapper using it,
                        // skipping null wrappers and null brokers. An order's Broker is looked up
                        // here to find which connection to drop. If several wrappers share one
                        // broker, only the first one met is disconnected.
                        Dictionary<object, BrokerWrapper> disconnectBroker      // 斷線顧問清單
                            = _enableBrokerDic.Values.Where(w => w?.Broker != null) // {Broker實體 : BrokerWrapper集合}映射表
                                                     .GroupBy(w => w.Broker)
                                                     .ToDictionary(g => (object)g.Key, g => g.First());

                        // Group settings decide the rule: a group with UseNoResponse off is
                        // skipped entirely.
                        foreach (MasterOrder mOrder in _masterOrders.Values)
                        {
                            if (mOrder.OrderGroup.UseNoResponse == false)
                                continue;
                            // Seconds to milliseconds, e.g. NoResponseSeconds 3 gives 3000 ms,
                            // compared against TotalMilliseconds below.
                            double mSecond = mOrder.OrderGroup.NoResponseSeconds * 1000;
                            foreach (Order order in mOrder.Orders)
                            {
                                // 確認是委託回報                                                                                                  
                                bool orderTypeIsWaitNewReply = (order.State == OrderState.Sending || order.State == OrderState.WaitNewReply);    // 未結案狀態且沒有收到刪單回補
                                // GwReceived and PreBook orders are accepted but not yet finished;
                                // only IOC/FOK orders in these states are timed.
                                bool orderTypeIsNeedFinished = (order.State == OrderState.GwReceived || order.State == OrderState.PreBook);     // 未結案狀態                                
                                // WaitNewReply also counts as waiting for a new-order reply above.
                                // Which rule applies then depends on LastCancelSendingTime: null
                                // selects the first rule and a value selects the third.
                                bool orderTypeIsWaitCancelReply = (order.State == OrderState.WaitCancelReply || order.State == OrderState.WaitNewReply);// 刪單中
                                // IOC and FOK orders are expected to finish at once, so a long
                                // stay in GwReceived or PreBook counts as a fault.
                                bool orderTifTypeIsIOCorFOK= (order.O_TIF == TimeInForce.FOK || order.O_TIF == TimeInForce.IOC);
                                
                                // 預設沒有斷線
                                string disconnectReason = null; 

                                // 若顧問有連上線，才執行檢查斷線的步驟
                                if (order.Broker.IsConnected)
                                {
                                    // Rule one: the order was sent, no cancel has been sent, and
                                    // the time since SendingTime is over the limit. Example: limit
                                    // 3000 ms, sent 3.5 s ago gives 3500 > 3000, so a reason is
                                    // set.
                                    if (orderTypeIsWaitNewReply && order.LastCancelSendingTime == null &&
                                        (now - order.SendingTime).TotalMilliseconds > mSecond)
                                    {
                                        // The rules are tried in else-if order, so only the first
                                        // match supplies the reason; the text is used only in the
                                        // log line.
                                        disconnectReason = "長時間無委託回報";   // 原因：長時間無委託回報
                                    }
                                    else if (orderTypeIsNeedFinished && orderTifTypeIsIOCorFOK &&
                                        (now - order.LastTime).TotalMilliseconds > mSecond)
                                    {
                                        // Rule two measures from LastTime, the order's latest
                                        // update, not from when it was sent.
                                        disconnectReason = "IOC/FOK單未及時結案"; // 原因：IOC/FOK單未及時結案
                                    }
                                    else if (orderTypeIsWaitCancelReply && order.LastCancelSendingTime != null &&
                                        (now - order.LastCancelSendingTime.Value).TotalMilliseconds > mSecond)
                                    {
                                        // Rule three measures from the last cancel send time, so
                                        // repeated cancels restart the clock.
                                        disconnectReason = "刪單未獲得結果";   // 原因：刪單未獲得結果
                                    }

                                    // 檢查是否需要斷線
                                    if (disconnectReason != null)
                                    {
                                        // An order whose broker has no enabled wrapper is neither
                                        // logged nor disconnected.
                                        if (disconnectBroker.TryGetValue(order.Broker, out BrokerWrapper cWrapper))
                                        {
                                            WarningLog($"單一登入代號斷線保護機制-偵測到{disconnectReason}，即將進行強制斷線處理" +
                                                $": OrderID={order.OrderID}, RegID={order.RegID}, State={order.State}, SendingTime={order.SendingTime}, Now={now}");
                                            // A HashSet, so a connection hit by many late orders
                                            // is disconnected only once per pass.
                                            disconnectClients.Add(cWrapper);
                                        }
                                    }
                                }
                            }
                        }
                        // 實際強制斷線
                        foreach (var cWrapper in disconnectClients)
                        {
                            // Names the connection by broker name and ConnectID so the user can
                            // tell which login was dropped.
                            var disconnectMsg = "[" + cWrapper.ConnectInformation.BrokerName + "-" + cWrapper.ConnectID + "]:" + "斷線保護機制已啟動，執行斷線，請確認交易異常狀況。";
                            WarningLog(disconnectMsg);
                            NotificationManager.Warning(disconnectMsg);
                            // Disconnect runs while _brokerReplyLocker is still held.
                            cWrapper.Disconnect();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception ends only the current pass; it is logged and shown, and the
                    // loop goes on, so a repeating error is reported every pass.
                    var disconnectMsg = "單一登入代號斷線保護機制-過程發生問題:Msg=" + ex.Message + ",StackTrace" + ex.GetSimplifiedStackTrace();
                    WarningLog(disconnectMsg);
                    NotificationManager.Warning(disconnectMsg);
                }
                // The pause between passes means a timeout is noticed up to about 500 ms after it
                // expires, plus scan time.
                Thread.Sleep(500);
            }
        }
        #endregion

        #region 委託視窗
        /// <summary>
        /// 委託視窗icon按下後的顯示邏輯
        /// </summary>
        private void OnOrderShowIconClick()
        {
            // The window is created once on the UI thread and reused on later clicks. If the
            // dispatcher is null, nothing happens.
            IndependentUIThread.Dispatcher?.Invoke(() =>
            {
                if (_orderShowWindow == null)
                {
                    // The window gets the reset callback so it can ask for a full reload.
                    _orderShowWindow = new OrderShowWindow(OnOrderShowWindowReset);
                    // The Closing handler clears _orderShowWindow, so the next click builds a
                    // fresh window.
                    _orderShowWindow.Closing += OrderShowWindowClosing;
                }
                _orderShowWindow.Show();
            });
        }

        /// <summary>
        /// 委託視窗重置
        /// </summary>
        private void OnOrderShowWindowReset()
        {
            // An empty snapshot makes the next diff treat every current order as new, so the
            // window gets the full list again.
            _lastOrderShowViewItems = new MasterOrder_DataObject[0];
            UpdateOrderShowWindow();
        }

        /// <summary>
        /// 委託視窗關閉
        /// </summary>
        private void OrderShowWindowClosing(object sender, EventArgs e)
        {
            // The snapshot is emptied so a reopened window is filled from scratch instead of
            // receiving only later changes.
            _lastOrderShowViewItems = new MasterOrder_DataObject[0];
            // The reference is cleared on the UI thread, the same thread that creates the window.
            IndependentUIThread.Dispatcher?.Invoke(() =>
            {
                _orderShowWindow = null;
            });
        }

        /// <summary>
        /// 依差異更新委託視窗
        /// </summary>
        private void UpdateOrderShowWindow()
        {
            // Updates are serialized so the snapshot and the rows in the window stay in step.
            lock (_orderShowWindowLocker)
            {
                // With no window open the snapshot is not advanced; the reset on close makes the
                // next window start full anyway.
                if (_orderShowWindow == null)
                    return;

                try
                {
                    MasterOrder_DataObject[] nowItems = GetNowAllMasterOrderDatasForDisplay();
                    // Compares the current data with the last snapshot and gives arrays of added
                    // and modified objects plus int keys of removed ones.
                    DiffDataSnapshot<int, MasterOrder_DataObject> diff = new DiffDataSnapshot<int, MasterOrder_DataObject>(nowItems, _lastOrderShowViewItems);

                    // View items are built here, off the UI thread, so the dispatcher call only
                    // hands over finished arrays.
                    OrderShowViewItem[] addItems = new OrderShowViewItem[diff.Add.Length];
                    for (int i = 0; i < addItems.Length; i++)
                        addItems[i] = new OrderShowViewItem(diff.Add[i]);

                    OrderShowViewItem[] modItems = new OrderShowViewItem[diff.Mod.Length];
                    for (int i = 0; i < modItems.Length; i++)
                        modItems[i] = new OrderShowViewItem(diff.Mod[i]);

                    int[] delItems = diff.Del;

                    // Empty arrays are skipped so the window is not called for nothing.
                    IndependentUIThread.Dispatcher?.Invoke(() =>
                    {
                        if (addItems.Length != 0)
                            _orderShowWindow.Add(addItems);
                        if (modItems.Length != 0)
                            _orderShowWindow.Modify(modItems);
                        if (delItems.Length != 0)
                            _orderShowWindow.Delete(delItems);
                    });

                    // The snapshot is stored only after the window was updated. If anything throws
                    // first, the old snapshot stays and the same diff is tried on the next call.
                    _lastOrderShowViewItems = nowItems;
                }
                catch (Exception ex)
                {
                    ErrorLog("定期更新委託狀態視窗發生錯誤" + ex.Message + "|" + ex.GetSimplifiedStackTrace());
                }
            }
        }

        /// <summary>
        /// 取得目前要顯示的委託資料(今日及最近兩個歷史日期)
        /// </summary>
        public MasterOrder_DataObject[] GetNowAllMasterOrderDatasForDisplay()
        {
            // For each symbol, collects orders of today and of the two latest earlier days that
            // hold orders, then drops orders whose strategy is off shelves.
            try
            {
                List<MasterOrder> orders = new List<MasterOrder>();
                List<MasterOrder_DataObject> datas = new List<MasterOrder_DataObject>();

                foreach (KeyValuePair<string, GARRERIADictionary<DateTime, GARRERIADictionary<int, MasterOrder>>> symbolPair in _classifiedMasterOrders)
                {
                    int historyDayCount = 0;
                    GARRERIADictionary<DateTime, GARRERIADictionary<int, MasterOrder>> symbolBox = symbolPair.Value;
                    // Time is stripped, so date keys are compared by day.
                    DateTime today = DateTime.Now.Date;
                    List<DateTime> dates = symbolBox.Keys.ToList();

                    // Any day key later than today is moved back one year in this local list
                    // before sorting.
                    for (int i = 0; i < dates.Count; i++)
                    {
                        if (dates[i].Date > today)
                            dates[i] = dates[i].AddYears(-1);
                    }
                    dates.Sort();

                    // Walks from newest day to oldest. Only days other than today count toward the
                    // limit of two. Example: keys today, d-1, d-3 and d-7 give today, d-1 and d-3;
                    // d-7 is not read.
                    for (int i = dates.Count - 1; i >= 0 && historyDayCount < 2; i--)
                    {
                        // A day changed by the shift above is read only if the shifted day is also
                        // a key.
                        if (symbolBox.ContainsKey(dates[i]))
                        {
                            orders.AddRange(symbolBox[dates[i]].Values);
                            if (dates[i].Date != today.Date)
                                historyDayCount++;
                        }
                    }
                }

                // Orders of strategies taken off shelves are left out of the display.
                foreach (MasterOrder order in orders)
                {
                    if (order.IsStrategyOffShelves == false)
                        datas.Add(order.MakeDataObject());
                }
                return datas.ToArray();
            }
            catch (Exception ex)
            {
                // Any error gives an empty array, which a caller that diffs against it treats as
                // no orders.
                ErrorLog("獲取歷史委託資料發生錯誤:" + ex.Message + "|" + ex.GetSimplifiedStackTrace());
                return new MasterOrder_DataObject[0];
            }
        }

        /// <summary>
        /// 取得所有策略訊號資料
        /// </summary>
        private StrategyItem_DataObject[] GetNowAllStrategyItemDatas()
        {
            List<StrategyItem_DataObject> datas = new List<StrategyItem_DataObject>();
            // _strategyItems is locked so the enumeration can't overlap changes made under the
            // same lock.
            lock (_strategyItems.Lock)
            {
                foreach (KeyValuePair<string, StrategyItem> pair in _strategyItems)
                    datas.Add(pair.Value.MakeData());
            }
            return datas.ToArray();
        }

        /// <summary>
        /// 取得所有主商品策略資料
        /// </summary>
        private MasterSymbolStrategy_ForAPP[] GetNowAllMasterSymbolStrategyDatas()
        {
            List<MasterSymbolStrategy_ForAPP> datas = new List<MasterSymbolStrategy_ForAPP>();
            // Each app object is built from a view item of the strategy window as it is at this
            // moment.
            foreach (MasterSymbolStrategyViewItem viewItem in StrategyWindow.MasterSymbolStrategyViewItems)
                datas.Add(new MasterSymbolStrategy_ForAPP(viewItem));
            return datas.ToArray();
        }
        #endregion

        #region 推撥通知設定視窗
        /// <summary>
        /// 推撥通知設定icon按下後的顯示邏輯
        /// </summary>
        private void OnNotifySettingShowIconClick()
        {
            // The notify settings window is created once and reused; Topmost is set on every click
            // so it comes to the front.
            IndependentUIThread.Dispatcher?.Invoke(() =>
            {
                if (_notifySettingsWindow == null)
                {
                    // The window is given the application registry path from the GlobalData
                    // singleton.
                    _notifySettingsWindow = new NotifySettingsWindow(GlobalData.GetInstance().ApplicationRegPath);
                    // Closed clears the reference so the next click creates a new window.
                    _notifySettingsWindow.Closed += OnNotifySettingsWindowClosed;
                }
                _notifySettingsWindow.Topmost = true;
                _notifySettingsWindow.Show();
            });
        }

        /// <summary>
        /// 推撥通知設定視窗關閉
        /// </summary>
        private void OnNotifySettingsWindowClosed(object sender, EventArgs e)
        {
            IndependentUIThread.Dispatcher?.Invoke(() =>
            {
                _notifySettingsWindow = null;
            });
        }
        #endregion

        #region 策略M檔

        #region 委託M檔檔案處理
        /// <summary>
        /// 萬能M檔檔案處理
        /// </summary>
        private void MasterOrderDataFileProcess(string filePath, MasterOrder_DataObject target)
        {
            // One method both saves and deletes: a null target deletes the order's file if it
            // exists, and any other target overwrites the file with its JSON in UTF-8.
            if (target == null)
            {
                if (File.Exists(filePath))
                    File.Delete(filePath);
                return;
            }
            string dataStr = JsonHelper.Serialize(target);
            // Append is false, so the file always holds exactly one object.
            using (StreamWriter write = new StreamWriter(filePath, false, Encoding.UTF8))
            {
                write.Write(dataStr);
                write.Close();
            }
        }

        /// <summary>
        /// 復原所有MasterOrder
        /// </summary>
        private void RecoverAllMasterOrderFromFile()
        {
            // Loads every ".msOrder" file. A file that fails to load or has an invalid order ID is
            // skipped, and the rest go on loading.
            List<string> msOrderFilePaths = GetMsOrderFilePaths();
            foreach (string path in msOrderFilePaths)
            {
                MasterOrder masterOrder = GetRecoverMasterOrderByFile(path);
                if (masterOrder != null)
                {
                    // After a restore, any state except DealAll, Sending and Rejected is set
                    // to Null, so an order that was in flight is not taken as still live.
                    if (masterOrder.State != MasterOrderState.DealAll &&
                        masterOrder.State != MasterOrderState.Sending &&
                        masterOrder.State != MasterOrderState.Rejected)
                    {
                        masterOrder.State = MasterOrderState.Null;
                    }
                    // Orders are stored by OrderID, so a later file with the same ID replaces an
                    // earlier one in both _allMasterOrders and the day index.
                    _allMasterOrders[masterOrder.OrderID] = masterOrder;
                    InsertDataToClassfiedMasterOrders(masterOrder);
                }
            }
        }

        /// <summary>
        /// 插入資料到Classfied盒子內
        /// </summary>
        private void InsertDataToClassfiedMasterOrders(MasterOrder order)
        {
            // 取出所有要寫入下單檔案的參數
            string symbolName = order.MC_SymbolName;
            // Only the date is kept, so all orders created on the same day share one day box.
            DateTime createTime = order.OrderGenerateTime.Date;
            int orderID = order.OrderID;

            // Index layout: symbol name, then day, then order ID, matching what
            // GetNowAllMasterOrderDatasForDisplay walks.
            GARRERIADictionary<DateTime, GARRERIADictionary<int, MasterOrder>> symbolBox;
            // 取出或新建商品盒子
            if (_classifiedMasterOrders.ContainsKey(symbolName) == false)
            {
                // The symbol box is created on first use for a symbol.
                symbolBox = new GARRERIADictionary<DateTime, GARRERIADictionary<int, MasterOrder>>(10000, true);
                _classifiedMasterOrders[symbolName] = symbolBox;
            }
            else
            {
                symbolBox = _classifiedMasterOrders[symbolName];
            }

            // 取出或新建歷史日期盒子
            GARRERIADictionary<int, MasterOrder> historyBox;
            // The day box is created on first use for that symbol and day.
            if (symbolBox.ContainsKey(createTime) == false)
            {
                historyBox = new GARRERIADictionary<int, MasterOrder>(10000, true);
                symbolBox[createTime] = historyBox;
            }
            else
            {
                historyBox = symbolBox[createTime];
            }

            // 把萬能委託寫入盒子中
            historyBox[orderID] = order;
        }

        /// <summary>
        /// 把分類好的委託單移除
        /// </summary>
        private void RemoveDataFromClassfiedMasterOrders(MasterOrder order)
        {
            // Removal rebuilds the same three keys from the order. If the symbol or generate time
            // has changed since insertion, nothing is removed, and emptied boxes are kept.
            string symbolName = order.MC_SymbolName;
            DateTime createTime = order.OrderGenerateTime.Date;
            int orderID = order.OrderID;

            // Each level is checked first so a missing symbol, day or ID is a no-op instead of an
            // exception.
            if (_classifiedMasterOrders.ContainsKey(symbolName) &&
                _classifiedMasterOrders[symbolName].ContainsKey(createTime) &&
                _classifiedMasterOrders[symbolName][createTime].ContainsKey(orderID))
            {
                _classifiedMasterOrders[symbolName][createTime].Remove(orderID);
            }
        }

        /// <summary>
        /// 獲得復原式下單檔案
        /// </summary>
        private MasterOrder GetRecoverMasterOrderByFile(string filePath)
        {            
            // Read, parse and rebuild failures all end in the catch, which logs at info level and
            // returns null.
            try
            {
                string data_str;

                using (StreamReader read = new StreamReader(filePath, Encoding.UTF8))
                {
                    data_str = read.ReadToEnd();
                    read.Close();
                }

                MasterOrder_DataObject data = JsonHelper.Deserialize<MasterOrder_DataObject>(data_str);

                if (data == null)
                {
                    // A null parse result is turned into an exception so it is logged with the raw
                    // text, like any other failure.
                    throw new Exception("資料轉出為Null|data_str=" + data_str);
                }

                // An order with an invalid ID is dropped without a log line.
                if (OrderIDSystem.IsValidOrderID(data.OrderID) == false)
                {
                    return null;
                }

                return MasterOrder.GenerateByDataObject(data);
            }
            catch (Exception ex)
            {
                InfoLog($"還原MasterOrder失敗:{ex.Message}|{ex.GetSimplifiedStackTrace()}");
                return null;
            }
        }

        /// <summary>
        /// 獲得下單檔案路徑集合
        /// </summary>
        private List<string> GetMsOrderFilePaths()
        {
            // Subfolders are searched too. A missing folder makes GetFiles throw, and this method
            // does not catch it.
            List<string> files = new List<string>(Directory.GetFiles(_MC_ORDERS_DATA_FILEPATH, "*.msOrder",
                SearchOption.AllDirectories));
            return files;
        }
        #endregion

        #region 訂閱資料獲取
        /// <summary>
        /// 嘗試從訂單表單取得下單序號和輸送帶
        /// 若商品支援團單則使用團單的委託序號、輸送帶
        /// </summary>
        private void TryGetOrderSettingFormSettingList(SettingList.SettingList settingList, string masterSymbol, ref string orderGroupName, out OrderSetting orderSetting, out SettingList.Setting setting)
        {
            // orderGroupName is passed by ref, so GetOrderSetting may replace it and the caller
            // then sees the group name that was used.
            InfoLog("下單檢核-取得委託模組: " + orderGroupName + ":" + masterSymbol);
            orderSetting = settingList.GetOrderSetting(ref orderGroupName, masterSymbol,out setting);           
        }

       #endregion

        #region 衍生商品轉換函式
        /// <summary>
        /// 把TXO衍生商品轉換成即將到來的週選商品
        /// </summary>
        private string TransToExpiringWeekOptionSymbol(string symbol)
        {
            // Counts Wednesdays from the first of the month up to today to get a week number for
            // the expiring weekly option.
            DateTime today = DateTime.Now;
            DateTime date = new DateTime(today.Year, today.Month, 1, 0, 0, 0);
            DateTime lastDate = date.AddMonths(1).AddDays(-1);

            // The number goes up the day after a Wednesday, not on the Wednesday itself. Example:
            // in a month starting on Monday, the 3rd gives week 1 and the 4th gives week 2.
            int weekNum = 1;
            bool foundSkip = false;
            while (true)
            {
                if (foundSkip)
                {
                    weekNum = weekNum + 1;
                    foundSkip = false;
                    // The count wraps to 1 when it reaches 5 with fewer than six days left.
                    // Example: a 30-day month starting Monday reaches 5 on the 25th with 5 days
                    // left, so it goes back to 1.
                    if (weekNum >= 5 && (lastDate - date).TotalDays < 6.0)
                        weekNum = 1;
                }
                if (date.DayOfWeek == DayOfWeek.Wednesday)
                    foundSkip = true;
                if (date.Day == today.Day)
                    break;

                date = date.AddDays(1);
            }
            // Week 3 maps to the monthly series "TXO."; other weeks map to "TX" plus the number.
            // Substring(5) drops the first five characters, so the symbol must have at least five.
            if (weekNum == 3)
                symbol = "TXO." + symbol.Substring(5);
            else
                symbol = $"TX{weekNum}.{symbol.Substring(5)}";
            return symbol;
        }

        /// <summary>
        /// 把TXO衍生商品轉換成當週週選
        /// </summary>
        private string TransToNowWeekOptionSymbol(string symbol)
        {
            // Same walk as TransToExpiringWeekOptionSymbol, but the count goes up on the Wednesday
            // itself, and the wrap test allows fewer than seven days left.
            DateTime today = DateTime.Now;
            DateTime date = new DateTime(today.Year, today.Month, 1, 0, 0, 0);
            DateTime lastDate = date.AddMonths(1).AddDays(-1);

            int weekNum = 1;
            while (true)
            {
                if (date.DayOfWeek == DayOfWeek.Wednesday)
                {
                    weekNum++;
                    // Example: a 30-day month starting Monday reaches 5 on Wednesday the 24th with
                    // 6 days left, so the 24th to the 30th give week 1.
                    if (weekNum >= 5 && (lastDate - date).TotalDays < 7)
                        weekNum = 1;
                }
                if (date.Day == today.Day)
                    break;

                date = date.AddDays(1);
            }
            if (weekNum == 3)
                symbol = "TXO." + symbol.Substring(5);
            else
                symbol = $"TX{weekNum}.{symbol.Substring(5)}";
            return symbol;
        }
       #endregion

        #region <市場檢核函式>

        /// <summary>
        /// 非單一登入代號下單前報價再行前檢核
        /// </summary>
        private bool CheckNonGroupSymbolOrder(OrderPType ptype, OrderSetting oSetting)
        {
            // 非群組單的停損限價單僅支援限價加觸發
            if (ptype == OrderPType.StopLimit)
            {
                // Only stop-limit orders are limited here, and they need one of the two
                // limit-and-trigger settings; all other price types pass.
                if (oSetting.StopLimitOrder != StopLimitOrderType.LimitAndTrigger &&
                    oSetting.StopLimitOrder != StopLimitOrderType.LimitAndTriggerUseMinMax)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 單一登入代號下單前報價再行前檢核
        /// </summary>
        private bool CheckGroupSymbolOrder(OrderPType ptype, OrderSetting oSetting)
        {
            // Each price type passes only if its setting is the one shown; StopLimit and any other
            // type always fail for grouped symbols.
            if (ptype == OrderPType.Market)
            {
                if (oSetting.MarketOrder == MarketOrderType.All)
                    return true;
                else
                    return false;
            }
            else if (ptype == OrderPType.Limit)
            {
                if (oSetting.LimitOrder == LimitOrderType.All)
                    return true;
                else
                    return false;
            }
            else if (ptype == OrderPType.Stop)
            {
                if (oSetting.StopOrder == StopOrderType.LimitAndTrigger)
                    return true;
                else
                    return false;
            }
            return false;
        }

        #region 股票權證特殊委託設置

        /// <summary>
        /// 設置股票單元格
        /// </summary>
        private bool TrySetStockOrder(StockInOutMode type, OrderEType etype, BuySell action, 
            out OrderEType o_etype, out BuySell o_action)
        {
            // 填入原本訊息
            o_action = action;
            // The outputs start as the inputs, so a branch that matches nothing leaves the order
            // as given.
            o_etype = etype;

            // 處理現股和全部
            if (type == StockInOutMode.Cash)
            {
                // 做出處理
                if (action == BuySell.Buy && etype == OrderEType.New)
                {
                    // In cash mode only Buy+New and Sell+Cover are allowed; any other pair returns
                    // false.
                    o_etype = OrderEType.Cash;
                    o_action = BuySell.Buy;
                }
                else if (action == BuySell.Sell && etype == OrderEType.Cover)
                {
                    o_etype = OrderEType.Cash;
                    o_action = BuySell.Sell;
                }
                else
                {
                    return false;
                }
            }
            // 處理融資融券單元格
            else if (type == StockInOutMode.CreditAndShort)
            {
                // 做出處理
                if (action == BuySell.Buy && etype == OrderEType.New)
                {
                    // These four checks are separate ifs, and only the four listed pairs change
                    // the output; any other pair keeps the inputs and still returns true.
                    o_etype = OrderEType.MarginBuy;
                    o_action = BuySell.Buy;
                }
                if (action == BuySell.Sell && etype == OrderEType.Cover)
                {
                    o_etype = OrderEType.MarginBuy;
                    o_action = BuySell.Sell;
                }
                if (action == BuySell.Sell && etype == OrderEType.New)
                {
                    o_etype = OrderEType.ShortSell;
                    o_action = BuySell.Sell;
                }
                if (action == BuySell.Buy && etype == OrderEType.Cover)
                {
                    o_etype = OrderEType.ShortSell;
                    o_action = BuySell.Buy;
                }
            }
            // 處理自動還款單元格
            else if (type == StockInOutMode.Repay)
            {
                // In repay mode etype is ignored: buys become cash buys and sells become AutoRepay
                // sells.
                if (action == BuySell.Buy)
                {
                    o_etype = OrderEType.Cash;
                    o_action = BuySell.Buy;
                }
                if (action == BuySell.Sell)
                {
                    o_etype = OrderEType.AutoRepay;
                    o_action = BuySell.Sell;
                }
            }
            // 處理自動補券單元格
            else
            {
                // Any other mode maps buys to MarginBuy and sells to ShortSell, whatever etype is.
                if (action == BuySell.Buy)
                {
                    o_etype = OrderEType.MarginBuy;
                    o_action = BuySell.Buy;
                }
                if (action == BuySell.Sell)
                {
                    o_etype = OrderEType.ShortSell;
                    o_action = BuySell.Sell;
                }
            }

            // Only the cash-mode mismatch returns false; every other path reports success.
            return true;
        }
        #endregion

        #endregion

        #region <帳號及商品市場是否匹配>
        /// <summary>
        /// Every account must have permission for the market of every symbol. The first missing
        /// permission returns false with its message. Empty arrays return true with an empty
        /// message.
        /// </summary>
        private bool CheckMarketPermission(OrderAccountInfo[] accs, OrderSymbolInfo[] orderSymbolInfos,out string errMsg)
        {
            errMsg = string.Empty;
            foreach (var acc in accs)
            {
                foreach (var orderSymbolInfo in orderSymbolInfos)
                {

                    switch (orderSymbolInfo.Market)
                    {
                        case MarketType.TwFuture:
                            if(acc.AccRec.AccMarket.IsContain(AccMarket.Future) == false)
                            {
                                errMsg = "下單檢核-此帳號不具有內期權限";
                                return false;
                            }
                            break;
                        case MarketType.NightFuture:
                            if (acc.AccRec.AccMarket.IsContain(AccMarket.是海外期貨) == false)
                            {
                                errMsg = "下單檢核-此帳號不具有外期權限";
                                return false;
                            }
                            break;
                        case MarketType.TwStock:
                            if (acc.AccRec.AccMarket.IsContain(AccMarket.Stock) == false)
                            {
                                errMsg = "下單檢核-此帳號不具有國內證券權限";
                                return false;
                            }
                            break;
                        case MarketType.NightStock:
                            if (acc.AccRec.AccMarket.IsContain(AccMarket.是海外股票) == false)
                            {
                                errMsg = "下單檢核-此帳號不具有國外證券權限";
                                return false;
                            }
                            break;
                        // A symbol whose market is none of the four listed types fails the check.
                        default:
                            errMsg = "下單檢核-下單商品無市場別";
                            return false;                                
                    }
                }
            }
            return true;
        }
        #endregion

        #region 萬能展開單一管理
        /// <summary>
        /// 從萬能委託單檢查移除
        /// </summary>
        private void CheckMasterOrdersRemove(int orderID)
        {
            // Removes the master order only once it is finished. A missing ID, a null entry or an
            // unfinished order leaves _masterOrders as it is.
            if(_masterOrders.ContainsKey(orderID))
            {
                MasterOrder masterOrder = _masterOrders[orderID];

                if (masterOrder != null)
                {
                    //委託結案進行刪除
                    if (masterOrder.Finished)
                    {
                        _masterOrders.Remove(orderID);
                    }
                }
            }
        }
        #endregion

        #region 策略方法
        /// <summary>
        /// 上下架管理介面
        /// </summary>
        public Core.Strategy.StrategyWindow StrategyWindow { get; set; }

        /// <summary>
        /// 上下架icon按下後的顯示邏輯
        /// </summary>
        private void OnStrategyIconClick()
        {
            // 若目前有啟動上下架管理功能
            if (_globalData.StrategyPermissions)
            {
                // With permission, the window is shown, restored from minimized and raised.
                // Setting Topmost true and then false brings it forward without keeping it on top.
                IndependentUIThread.Dispatcher?.Invoke(() =>
                {
                    StrategyWindow.Visibility = Visibility.Visible;
                    StrategyWindow.WindowState = WindowState.Normal;
                    StrategyWindow.Topmost = true;
                    StrategyWindow.Topmost = false;
                });
            }
            // 當尚未啟動上下架管理功能時
            else
            {
                // Without permission, a dialog asks the user to log in again or buy a licence.
                FenviviaPlusPermissionForm strForm = new FenviviaPlusPermissionForm();
                var result = strForm.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.Yes)
                {
                    // After the service login, the permission is checked again. The call below
                    // recurses only when permission is now granted, so it goes to the first branch
                    // and stops.
                    BelveLiaAPI.ServicesLogin(true);
                    if (_globalData.StrategyPermissions)
                    {
                        OnStrategyIconClick();
                    } else
                    {
                        System.Windows.Forms.MessageBox.Show("您的帳號沒有策略管理權限");
                    }
                }
                else if (result == System.Windows.Forms.DialogResult.No)
                {
                    // 在用戶未啟動上下架前
                    // 點選「購買授權」按鈕時 
                    // 轉跳到該頁面
                    try
                    {
                        // Opens the purchase page in the default browser; a failure is only
                        // logged.
                        Process.Start("https://www.vendor.example/WannaBuy.aspx");
                    }
                    catch (Exception ex)
                    {
                        WarningLog("Error opening URL: " + ex.Message);
                    }
                }
            }
        }


        #region 更新StrategyItemViewModel(新訊號來的時候)        
        /// <summary>
        /// 把輸入的字串(A=B&C=E)拆成字典存入資料
        /// </summary>
        private Dictionary<string, string> SplitDataToDictionary(string inputData,char nextDataFlag, char splitKeyFlag)
        {
            // Example: "A=B&C=E" with '&' and '=' gives {A:B, C:E}. For a repeated key the first
            // value is kept. Only the text between the first and second key separator is kept, so
            // "A=B=C" gives B. A part with no key separator, empty input included, throws on index
            // 1.
            string[] dataArray = inputData.Split(nextDataFlag);

            Dictionary<string, string> dataDicitonary = new Dictionary<string, string>();

            foreach (string item in dataArray)
            {
                string[] inputDataPair = item.Split(splitKeyFlag);
                if (dataDicitonary.ContainsKey(inputDataPair[0]) == false)
                    dataDicitonary.Add(inputDataPair[0], inputDataPair[1]);
            }

            return dataDicitonary;
        }
        
        /// <summary>
        /// 建立卡機訊號字典
        /// </summary>
        private Dictionary<string, string> BuildValueDictionaryForStrategyItem(string header, string value)
        {
            // The header is split on the unit separator 0x1F. Fields 1 to 3 become fixed keys that
            // overwrite same-named keys from the value text; field 0 is not used. A header with
            // fewer than four fields throws.
            Dictionary<string, string> valueDic = SplitDataToDictionary(value, '&', '=');

            char splitVal = '\x1F';
            
            string msName = header.Split(splitVal)[1];
            string strategyName = header.Split(splitVal)[2];
            string actionRuleName = header.Split(splitVal)[3];
            
            valueDic["MasterSymbolName"] = msName;
            valueDic["StrategyName"] = strategyName;
            valueDic["ActionRuleName"] = actionRuleName;

            return valueDic;
        }


        /// <summary>
        /// 卡機事件
        /// </summary>
        public void ReportKagicData(string header, string value)
        {            
            try
            {
                // Signals are ignored unless the user has strategy permission.
                if (_globalData.StrategyPermissions == false)
                    return;
                
                char splitVal = '\x1F';

                string[] dataArray = header.Split(splitVal);
                string msName = dataArray[1];
                string strategyName = dataArray[2];

                // Items are keyed by master symbol and strategy name, e.g. "TXF" and "S1" give
                // "TXF_S1".
                string strategySymbol = msName + "_" + strategyName;

                // 取出字典
                Dictionary<string, string> valueDic = BuildValueDictionaryForStrategyItem(header,value);
                              

                // A new key creates the item on the UI thread and registers it, its events and its
                // view model, and refreshes the counts. A known key only updates its values.
                if (_strategyItems.TryGetValue(strategySymbol, out StrategyItem item) == false)
                {                    
                    IndependentUIThread.Dispatcher?.Invoke(() =>
                    {
                        item = new StrategyItem();                        
                        _strategyItems[strategySymbol] = item;
                        // 將訊息轉為StrategyItem
                        item.SetValue(valueDic);
                        // 訂閱StrategyItem的events
                        StrategyWindow_OnRegistStrategyItemEvents(ref item);
                        // 建立一個StrategyItemViewModel
                        StrategyWindow.AddMasterSymbolStrategyViewItems(item);
                        // 計算未過期訊號總數
                        StrategyWindow.RefreshStrategyItemIncompleteCount(item.StrategySymbol);
                        StrategyWindow.RefreshMasterSymbolIncompleteCount(item.MasterSymbolName);
                        StrategyWindow.UpdateStrategyItemViewModels();
                    });
                }
                else
                {
                    IndependentUIThread.Dispatcher?.Invoke(() =>
                    {
                        // 更新StrategyItem
                        item.SetValue(valueDic);
                    });
                }                    

                // 秀出新版本
                if (_fenviviaSignalVersion != item.SignalVersion)
                {
                    _fenviviaSignalVersion = item.SignalVersion;
                    ShowFenviviaSignalVersion();
                }                    
                
                IndependentUIThread.Dispatcher?.Invoke(() =>
                {
                    // Every signal, new or known, ends with the item re-checking its state against
                    // its action rule.
                    item.UpdateStateByActionRule(false);
                });
            }
            catch (Exception ex)
            {
                // Any parse or update error drops this signal with a warning holding only the
                // message.
                WarningLog("訊號資料異常 原因:" + ex.Message);
            }
        }

        /// <summary>
        /// 更新狀態事件
        /// </summary>
        private void OnStrategyItemStateChanged(DateTime time,string name,string msg)
        {
            // A state change goes four ways: the info log, a push notification to the app, the app
            // log queue and the shelves log in the strategy window.
            try
            {
                // 更新上下架紀錄
                ShelvesLogItem log = ShelvesLogItem.BuildShelvesLog(time, name, msg);
                InfoLog("上下架狀態變更:" + log);
                // 推撥通知給App提示用戶有商品狀態發生變化
                SendAppNotify(EAPPNotificationType.SignalStateChanged, log.ToString());

                // 紀錄上下架log
                StrategyLog_ForAPP strategyLog = new StrategyLog_ForAPP()
                {
                    msg = log.Msg,
                    s_symb = log.StrategySymbol,
                    time = log.LogTime.ToString("yyyyMMddHHmmss")
                };
                _strategyStateChangeJobQueue.Enqueue(strategyLog);

                IndependentUIThread.Dispatcher?.Invoke(() =>
                {
                    StrategyWindow.InsertShelvesLog(log);
                });
            }
            catch (Exception ex)
            {
                // Errors are logged with a short stack trace; any step after the failing one is
                // skipped for this change.
                ErrorLog("更新上下架紀錄發生問題:" + ex.Message + "|" + ex.GetSimplifiedStackTrace());
            }           
        }

        /// <summary>
        /// 策略版本顯示更新
        /// </summary>
        private void ShowFenviviaSignalVersion()
        {
            InfoLog("FenviviaSignalVersion:" + _fenviviaSignalVersion);

            IndependentUIThread.Dispatcher?.Invoke(() =>
            {
                // Shows the program Version and the last signal version on two lines.
                StrategyWindow.UpdateVersionString(
                    ($"PELRATOR Version:{Version}\n") +
                    ($"FenviviaSignalVersion:{_fenviviaSignalVersion}"));
            });
        }
        #endregion

        #endregion

        #endregion
    }
}
