/*
 * Issues order IDs, prunes stored order history, validates and builds orders, and shuts brokers
 * down for the PELRATOR class. An order ID is an int made of an MMdd prefix and a six-digit
 * counter. GetMCOrderID hands IDs out under _MC_ORDER_ID_LOCK. When the date changes or the
 * current ID fails validation, it calls ResetMCOrderID, which deletes history folders older than
 * keepOrderDataDay, drops stale cached MasterOrder entries and reseeds the counter from disk.
 * PlaceOrder resolves the order setting, the accounts and the symbol legs, reports each rejection
 * through OnOrderReply, then builds a MasterOrder and hands it to SendOrderStep_1.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.IO;
using Core.BaseBroker;
using Core.Setting;
using Core.Setting.OrderGroupList;
using Core.Setting.SymbolGroup;
using Core.Setting.OrderAccount;
using Core.GlobalData;
using DalraNix;
using PopupNotification;
using Core.PELRATOR.OrderID;
using Core.MCOrderInterface;
using Core.PELRATOR.SettingList;
using Core.Strategy;
using static Logger.MCLogger;
using PriteLio;

namespace Core.PELRATOR
{
    /// <summary>
    ///     行情與交易接口.
    /// </summary>
    public partial class PELRATOR : IDisposable
    {
        #region Private Method
        /// <summary>
        /// Disconnects a broker. When checkOrder is set and the broker still holds working orders,
        /// the user is asked first. Choosing OK cancels all orders, marks the broker closing and
        /// starts the waiter thread, so the method returns before the disconnect happens. Choosing
        /// Cancel, or having no orders, disconnects at once and leaves any orders alive at the
        /// broker.
        /// </summary>
        private void CloseBroker(BrokerWrapper broker, bool checkOrder)
        {
            System.Threading.Thread usedThread1 = null;
            // The waiter polls OrderCount every 100 ms. It disconnects as soon as the count
            // reaches zero, or after about 10 seconds have elapsed. It is a background thread so
            // it does not keep the process alive on exit, and it is only started in the OK branch.
            usedThread1 = new Thread(() =>
            {
                double prevspan = 0;
                DateTime dtn = DateTime.Now;
                // Budget in milliseconds. Each pass subtracts the measured time around the sleep
                // rather than a fixed 100, so late wakeups still count fully against the 10-second
                // limit.
                double remain = 10000;
                while (remain >= 0)
                {
                    dtn = DateTime.Now;
                    Thread.Sleep(100);
                    if (broker.OrderCount <= 0)
                    {
                        InfoLog(broker.BrokerName + ":已清空所有暫存委託單，執行斷線程序");
                        broker.Disconnect();
                        return;
                    }
                    prevspan = (DateTime.Now - dtn).TotalMilliseconds;
                    remain -= prevspan;
                }
                InfoLog(broker.BrokerName + ":超過刪單等待時間，執行斷線程序");
                broker.Disconnect();
                return;
            })
            { IsBackground = true };
            if (checkOrder && broker.OrderCount > 0)
            {
                // The prompt blocks the calling thread until the user answers.
                var dialogResult = MessageBox.Show(string.Format("[{0}]尚有{1}筆委託未成交，是否取消委託？\n保留的委託，將無法在MultiCharts內刪改", broker.BrokerName, broker.OrderCount), "提示", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                if (dialogResult == DialogResult.OK)
                {
                    broker.CancelAllOrder();
                    // Runs after CancelAllOrder and before the waiter starts, so the broker is
                    // already marked closing while the cancellations are being confirmed.
                    broker.Broker.SetBrokerClosing();
                    usedThread1.Start();
                }
                else
                {
                    broker.Disconnect();
                }
            }
            else
            {
                broker.Disconnect();
            }
        }
        /// <summary>
        /// Returns the full paths of subfolders whose names are MMdd dates older than
        /// keepOrderDataDay days. Each name is given the current year, or the previous year if that
        /// would lie in the future. Example: on 3 January with keepOrderDataDay = 3, folder "1230"
        /// becomes 30 December of last year. That is before the 31 December cutoff, so the folder
        /// is returned.
        /// </summary>
        private List<string> ObsoleteOrderDataFolder()
        {
            string baseFolder = _MC_ORDERS_DATA_FILEPATH;
            // Pre-filters month 01–12 and day 01–31. TryParseExact then rejects impossible dates
            // such as 0231, and any name failing either test is ignored.
            Regex dateRegex = new Regex(@"^(0[1-9]|1[0-2])(0[1-9]|[12][0-9]|3[01])$");
            List<string> oldFolders = new List<string>();
            try
            {
                DateTime today = DateTime.Today;
                foreach (string folder in Directory.GetDirectories(baseFolder))
                {
                    string folderName = Path.GetFileName(folder);
                    if (dateRegex.IsMatch(folderName) &&
                        DateTime.TryParseExact(folderName, "MMdd", null, System.Globalization.DateTimeStyles.None, out DateTime folderDate))
                    {
                        // 將年份設置為當前年份
                        folderDate = folderDate.AddYears(today.Year - folderDate.Year);
                        // 確保不會設置到未來（因為可能跨年）
                        if (folderDate > today)
                        {
                            folderDate = folderDate.AddYears(-1);
                        }
                        // 與保留天數前的日期進行比較
                        if (folderDate < today.AddDays(-keepOrderDataDay))
                        {
                            oldFolders.Add(folder);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On any error, such as a missing base folder, the message only goes to the
                // console and the folders found so far are returned. Callers can therefore get a
                // partial or empty list.
                Console.WriteLine("The process failed: {0}", ex.ToString());
            }
            return oldFolders;
        }
        /// <summary>
        /// Returns the highest order ID already stored in today's MMdd folder, creating the folder
        /// if it is absent. With no matching file it returns the prefix followed by six zeros. A
        /// file counts when its name without extension is one of three prefixes followed by exactly
        /// six digits. Example: on 5 March the prefixes are 0305, 0336 and 0367, so a file named
        /// 0336000004 gives 336000004, which beats 305000017.
        /// </summary>
        private int FindTodayLastOrderID()
        {
            string baseFolder = _MC_ORDERS_DATA_FILEPATH;
            //分別為今日、明日、後日
            string todayFolderStr = DateTime.Now.Date.Month.ToString("D2") + DateTime.Now.Date.Day.ToString("D2");
            // The day part is offset by 31 instead of moving to the next calendar day. This
            // matches the +31000000 step GetMCOrderID takes when the six-digit counter runs out:
            // day 05 becomes 36, and 67 for the next step.
            string tomorrowFolderStr = DateTime.Now.Date.Month.ToString("D2") + (DateTime.Now.Date.Day +31).ToString("D2");
            string dayAfterTomorrowFolderStr = DateTime.Now.Date.Month.ToString("D2") + (DateTime.Now.Date.Day + 31 +31).ToString("D2");
            string todayFolder = Path.Combine(baseFolder, todayFolderStr);
            Regex todayRegex = new Regex(@"^" + todayFolderStr + @"\d{6}$");
            Regex tomorrowRegex = new Regex(@"^" + tomorrowFolderStr + @"\d{6}$");
            Regex dayAfterTomorrowRegex = new Regex(@"^" + dayAfterTomorrowFolderStr + @"\d{6}$");
            if (!Directory.Exists(todayFolder))
            {
                Directory.CreateDirectory(todayFolder);
                // int.Parse drops the month's leading zero, so "0305" + "000000" gives 305000000,
                // and the first ID issued afterwards is 305000001.
                return int.Parse(todayFolderStr + "000000"); // 如果最後 6 碼不足，補足
            }
            string[] files = Directory.GetFiles(todayFolder);
            int lastOrderId = int.Parse(todayFolderStr + "000000");
            foreach (string file in files)
            {
                string fileName = Path.GetFileNameWithoutExtension(file);
                if (todayRegex.IsMatch(fileName) || tomorrowRegex.IsMatch(fileName) || dayAfterTomorrowRegex.IsMatch(fileName))
                {
                    if (int.TryParse(fileName, out int orderId))
                    {
                        if (orderId > lastOrderId)
                        {
                            lastOrderId = orderId;
                        }
                    }
                }
            }
            return lastOrderId;
        }
        #endregion
        #region Public Method
        /// <summary>
        /// Prunes expired history and reseeds the ID counter under _MC_ORDER_ID_LOCK. GetMCOrderID
        /// calls it while already holding that lock, which works because a C# lock is re-entrant on
        /// the same thread.
        /// </summary>
        public void ResetMCOrderID()
        {
            lock (_MC_ORDER_ID_LOCK)
            {
                //移除老舊紀錄
                try
                {
                    // 獲取所有舊資料夾
                    List<string> oldFolders = ObsoleteOrderDataFolder();
                    // 刪除舊資料夾
                    foreach (string folder in oldFolders)
                    {
                        // Recursive delete. If it throws, the cache cleanup below is skipped, but
                        // the counter is still reseeded after the catch.
                        Directory.Delete(folder, true);
                    }
                    // 接下來移除快取中的舊資料
                    List<int> removekeys = new List<int>();
                    // Keys are gathered first and removed in a second loop, so the collection is
                    // not modified while it is being enumerated.
                    foreach (var master in _allMasterOrders)
                    {
                        if (!OrderIDSystem.IsActiveOrderID(master.Key, keepOrderDataDay))
                        {
                            removekeys.Add(master.Key);
                        }
                    }
                    foreach (var key in removekeys)
                    {
                        MasterOrder ms = _allMasterOrders[key];
                        _allMasterOrders.Remove(key);
                        // Each removed master order is also taken out of the classified lookups so
                        // the two caches stay in step.
                        RemoveDataFromClassfiedMasterOrders(ms);
                    }
                }
                catch (Exception ex)
                {
                    WarningLog("刪除過期的委託歷史資訊時發生問題:" + ex.Message + "|" + ex.GetSimplifiedStackTrace());
                }
                // Reseeding from disk makes IDs continue after the highest one already written
                // today instead of restarting the counter.
                _MC_ORDER_ID = FindTodayLastOrderID();
                _LAST_ORDERID_DATE = DateTime.Now.Date;
            }
        }
        /// <summary>
        /// Issues the next order ID. The loop first resets on a date change or when the current
        /// value fails IsValidOrderID. If the six-digit counter is below 999999, it returns the
        /// incremented value. When the counter is full, it adds 31 to the day part, clears the
        /// counter and loops again. Example: 305999999 + 31000000 = 336999999, truncated to
        /// 336000000, so the ID returned is 336000001.
        /// </summary>
        public int GetMCOrderID()
        {
            lock (_MC_ORDER_ID_LOCK)
            {
                while (true)
                {
                    if (DateTime.Now.Date != _LAST_ORDERID_DATE.Date || !OrderIDSystem.IsValidOrderID(_MC_ORDER_ID))
                    {
                        ResetMCOrderID();
                    }
                    if ((_MC_ORDER_ID % 1000000) < 999999)
                    {
                        break;
                    }
                    _MC_ORDER_ID += 31000000;
                    if (!OrderIDSystem.IsValidOrderID(_MC_ORDER_ID))
                    {
                        NotificationManager.Error("下單機可用委託序號不足，無法交易", null, 5000);
                        ErrorLog("下單機可用委託序號不足，無法交易");
                        // When the shifted value fails validation, the user is notified, the error
                        // is logged and callers receive int.MaxValue instead of an ID.
                        return int.MaxValue;
                    }
                    // Integer division followed by multiplication zeroes the last six digits:
                    // 336999999 → 336 → 336000000.
                    _MC_ORDER_ID /= 1000000;
                    _MC_ORDER_ID *= 1000000;
                }
                // Pre-increment, so the stored counter always holds the last ID handed out.
                return ++_MC_ORDER_ID;
            }
        }
        /// <summary>
        /// Validates an order request and, if it passes, builds a MasterOrder, starts the send
        /// pipeline with SendOrderStep_1 and returns true. Each rejection logs a warning, raises
        /// OnOrderReply with MasterOrderState.Null and the reason text, and returns false without
        /// sending anything. Checks run in this order: connection, order module, account or account
        /// group, market-specific entry type, symbol legs, alarm limits, allowance quote, then
        /// total order count.
        /// </summary>
        public bool PlaceOrder(int orderId, string account, string exch, string symbol, string orderGroupName,
          OrderPType ptype, TimeInForce tif, BuySell action, OrderEType etype, double price,
          double triggerPrice, int quantity, bool isAutoOrder = true, bool bGetMarketPri = true, double bMarketPri = 0, int tradeID = -1, string fenviviaSignalStrategyName = "")
        {
            if (!IsConnected)
            {
                string info1 = "下單失敗-CSTC目前處於離線狀態";
                WarningLog(info1);
                OnOrderReply?.Invoke(MasterOrderState.Null, orderId, "", price, triggerPrice, info1);
                return false;
            }
            InfoLog($"下單(PELRATOR): 主圖流水號={tradeID}, 帳號={account}, 交易所={exch}, 商品={symbol}, 交易模組={orderGroupName}, 委託單別={ptype}, TIF={tif}, 買賣別={action}, 進出場方式={etype}, 委託價(市價/限價)={price}, 觸發價(停止價)={triggerPrice}, 口數={quantity}, 自動交易={isAutoOrder}, 取得報價={bGetMarketPri}, 策略名稱={fenviviaSignalStrategyName}");
            //從帳號檔取得正確的委託模組名稱，如果帳號檔有設定
            TryGetOrderSettingFormSettingList(_settingList, symbol, ref orderGroupName, out OrderSetting orderSetting, out SettingList.Setting setting);

            // TryGetOrderSettingFormSettingList may replace orderGroupName through ref with the
            // name from the account file. A null setting means no module was found, and
            // orderSetting is only dereferenced after this check.
            if (setting == null)
            {
                string info1 = $"下單失敗-取得委託模組失敗";
                WarningLog(info1);
                OnOrderReply?.Invoke(MasterOrderState.Null, orderId, "", price, triggerPrice, info1);
                return false;
            }
            InfoLog($"下單檢核-委託模組內容[{orderGroupName}:{symbol}]: 商品代碼={orderSetting.MasterSymbol}, 商品模組={orderSetting.SymbolMod.Original}, 市場別={orderSetting.Market}, 市價單模式={orderSetting.MarketOrder}, 限價單模式={orderSetting.LimitOrder}, 停止單模式={orderSetting.StopOrder}, 停止限價單模式={orderSetting.StopLimitOrder}, 洗價時段=({orderSetting.WashStartTime}~{orderSetting.WashEndTime}), 讓價點數={orderSetting.AllowancePoint}, 委託價回報成交={orderSetting.PreDeal}, 自動拆單={orderSetting.AutoSpliteOrder}, 當沖={orderSetting.DayTrade}, 價格倍數={orderSetting.MultiplePrice}, 進出場模式(證)={orderSetting.StockMode}");
            BaseSetting baseSet = setting.Base;
            // doWash and doAllowance depend on the module's handling of this price type and are
            // copied onto the MasterOrder. doWash may later be forced on for an off-shelf
            // strategy.
            orderSetting.GetOrderType(ptype, out bool doWash, out bool doAllowance);
            InfoLog($"下單檢核-委託模組內容[{orderGroupName}:{symbol}]: 洗價={doWash}, 讓價={doAllowance}, 讓價點數={orderSetting.AllowancePoint}");

            bool isAccountGroup = false;
            // The name is checked as a single account first, so if both lookups succeed the single
            // account is used and the group is ignored.
            OrderAccountInfo orderAccountInfo = setting.GetOrderAccount(account);
            OrderAccountGroup orderAccountInfos = setting.GetOrderAccountGroup(account);
            OrderAccountInfo[] accountInfos;
            if (orderAccountInfo != null) //為帳號
            {
                InfoLog("下單檢核-載入下單帳號[" + account + "]: " + orderAccountInfo.Key);
                accountInfos = new OrderAccountInfo[] { orderAccountInfo };
            }
            else if (orderAccountInfos != null)//為帳號群組
            {
                isAccountGroup = true;
                if (orderAccountInfos.Count <= 0) //群組中沒有任何帳號
                {
                    string info1 = "下單失敗-無法從帳號群組載入帳號: " + account;
                    WarningLog(info1);
                    OnOrderReply?.Invoke(MasterOrderState.Null, orderId, "", price, triggerPrice, info1);
                    return false;
                }
                // Every account in the group receives the order. An empty group has already been
                // rejected above.
                accountInfos = orderAccountInfos.Values.ToArray();
                string tstr = "";
                string pre = "";
                // Builds a comma-separated list of account keys, used only for the log line.
                foreach (var info in accountInfos)
                {
                    tstr += pre + info.Key;
                    pre = ", ";
                }
                InfoLog("下單檢核-載入群組帳號[" + account + "]: { " + tstr + " }");
            }
            else //沒有找到
            {
                string info1 = "下單失敗-找不到下單帳號(群組) " + account + ", " + symbol;
                WarningLog(info1);
                OnOrderReply?.Invoke(MasterOrderState.Null, orderId, "", price, triggerPrice, info1);
                return false;
            }
            //自動進出場方式
            SettingType atype = baseSet.Type;
            // For stock settings, TrySetStockOrder maps the incoming entry type and side through
            // the module's StockMode, and both values are replaced by its results.
            if (atype == SettingType.Stock)
            {
                StockInOutMode mode = orderSetting.StockMode;
                if (!TrySetStockOrder(mode, etype, action, out OrderEType tradeOrderEType, out BuySell tradeBuySell))
                {
                    string info1 = $"下單失敗-證券市場更新交易參數失敗: 證券進出場模式={mode}, 進出場別={etype}, 買賣別={action}";
                    WarningLog(info1);
                    OnOrderReply?.Invoke(MasterOrderState.Null, orderId, "", price, triggerPrice, info1);
                    return false;
                }
                InfoLog($"下單檢核-證券市場更新交易參數: 進出場別={etype}=>{tradeOrderEType}, 買賣別={action}=>{tradeBuySell}");
                etype = tradeOrderEType; action = tradeBuySell;
            }
            else if (atype == SettingType.Future)
            {
                //當沖判斷
                if (orderSetting.DayTrade)
                {
                    // For futures the caller's entry type is discarded. It becomes DayTrade when
                    // the module enables day trading, otherwise New.
                    InfoLog($"下單檢核-期貨市場更新交易參數: 當沖={orderSetting.DayTrade}, 進出場別={etype}=>{OrderEType.DayTrade}");
                    etype = OrderEType.DayTrade;
                }
                else
                {
                    InfoLog($"下單檢核-期貨市場更新交易參數: 當沖={orderSetting.DayTrade}, 進出場別={etype}=>{OrderEType.New}");
                    etype = OrderEType.New;
                }
            }
            bool isGroupSymbol = false;
            string groupSymbol = symbol;
            SymbolMod mod = orderSetting.SymbolMod;
            OrderSymbolInfo[] orderSymbolInfos = new OrderSymbolInfo[0];
            // A Group entry in the symbol module turns the order into a set of legs taken from the
            // named SymbolGroup. Otherwise a single leg is built from the order itself.
            if (mod.Modes.ContainsKey(SymbolSettingType.Group)) //組合商品
            {
                isGroupSymbol = true;
                string SymbolGroupName = mod.Modes[SymbolSettingType.Group];
                SymbolGroup SymbolGroup = setting.Base.GetSymbolGroup(SymbolGroupName);
                // Combination orders accept exactly one unit per call, because the per-leg
                // quantities come from the group.
                if (quantity != 1)
                {
                    string info1 = $"下單失敗-組合商品單次交易數量限制為 1";
                    WarningLog(info1);
                    OnOrderReply?.Invoke(MasterOrderState.Null, orderId, "", price, triggerPrice, info1);
                    return false;
                }
                if (SymbolGroup == null)
                {
                    string info1 = "下單失敗-未找到組合商品模組 " + SymbolGroupName;
                    WarningLog(info1);
                    OnOrderReply?.Invoke(MasterOrderState.Null, orderId, "", price, triggerPrice, info1);
                    return false;
                }
                if (!CheckGroupSymbolOrder(ptype, orderSetting))
                {
                    string info1 = $"下單失敗-組合商品設定錯誤(僅支援  [市價單/委託-市價]、[限價單/洗價-市價]、[停止單/洗價-市價]   ): 委託單別={ptype}, 限價單模式={orderSetting.LimitOrder}, 停止單模式={orderSetting.StopOrder}, 停止限價單模式={orderSetting.StopLimitOrder}";
                    WarningLog(info1);
                    OnOrderReply?.Invoke(MasterOrderState.Null, orderId, "", price, triggerPrice, info1);
                    return false;
                }
                IList<SymbolSetting> orderLists = null;
                // SellShort selects the group's short list. Every other action value uses the buy
                // list.
                if (action == BuySell.SellShort)
                    orderLists = SymbolGroup.SellShortSymbolGroup;
                else
                    orderLists = SymbolGroup.BuySymbolGroup;
                InfoLog("下單檢核-組合商品模組: 模組名稱=" + SymbolGroupName + ", 下單數量=" + quantity);
                var info = new List<OrderSymbolInfo>();
                foreach (var SymbolSetting in orderLists)
                {
                    string symbol1 = symbol;
                    BuySell bs1;
                    int quantity1;
                    // The sign of a leg's OrderQuantity sets its side and the magnitude sets its
                    // size. For example, -2 becomes SellShort with Qty 2, and 0 becomes Buy with
                    // Qty 0.
                    if (SymbolSetting.OrderQuantity >= 0)
                    {
                        bs1 = BuySell.Buy;
                        quantity1 = SymbolSetting.OrderQuantity;
                    }
                    else
                    {
                        bs1 = BuySell.SellShort;
                        quantity1 = -SymbolSetting.OrderQuantity;
                    }
                    // Every leg carries the caller's symbol name. Legs differ only by their own
                    // market, multiplier, symbol module, side and quantity.
                    info.Add(new OrderSymbolInfo() { SymbolName = symbol1, BS = bs1, MultiplePrice = SymbolSetting.MultiplePrice, Qty = quantity1, Market = SymbolSetting.Market, SymbolMod = SymbolSetting.SymbolMod });
                }
                orderSymbolInfos = info.ToArray();
            }
            else
            {
                //停止限價/洗價市價 尚未開發
                if (!CheckNonGroupSymbolOrder(ptype, orderSetting))
                {
                    string info1 = $"下單失敗-一般商品設定錯誤(不支援 停止限價/洗價-市價): 委託單別={ptype}, 限價單模式={orderSetting.LimitOrder}, 停止單模式={orderSetting.StopOrder}, 停止限價單模式={orderSetting.StopLimitOrder}";
                    WarningLog(info1);
                    OnOrderReply?.Invoke(MasterOrderState.Null, orderId, "", price, triggerPrice, info1);
                    return false;
                }
                symbol = groupSymbol;
                // A plain order is a single leg with the requested side, Qty 1 and multiplier 1.
                // The requested size is stored separately in the MasterOrder's Quantity.
                orderSymbolInfos = orderSymbolInfos.Append(new OrderSymbolInfo() { SymbolName = symbol, BS = action, MultiplePrice = 1, Qty = 1, Market = orderSetting.Market, SymbolMod = mod }).ToArray();
            }
            if (orderSymbolInfos.Length == 0)
            {
                string info1 = $"下單檢核-無可交易商品";
                WarningLog(info1);
                OnOrderReply?.Invoke(MasterOrderState.Null, orderId, "", price, triggerPrice, info1);
                return false;
            }
            // Combination orders pass 0 to the alarm check because their quantity here is always
            // 1. Plain orders pass the requested count before any ×1000 conversion.
            int checkQuantity = isGroupSymbol ? 0 : quantity;
            if (!baseSet.AlarmManager.CheckOrder(orderId, orderGroupName, accountInfos.Select(a => a.Key).ToArray(), checkQuantity))
            {
                string info1 = $"下單失敗-超過警示設定，不可委託";
                WarningLog(info1);
                OnOrderReply?.Invoke(MasterOrderState.Null, orderId, "", price, triggerPrice, info1);
                return false;
            }

            int trueQuantity = quantity;
            // TwStock quantities are multiplied by 1000, so 3 becomes 3000 in Quantity while
            // OrigOrderQty keeps 3.
            if (orderSetting.Market == MarketType.TwStock)
            {
                trueQuantity = quantity * 1000;
                InfoLog($"下單檢核-證券更新數量(*1000) {quantity} => {trueQuantity}");
            }
            //自動下單的市價單予以轉換為 IOC
            if (isAutoOrder && ptype == OrderPType.Market)
            {
                // Automatic market orders are forced to IOC whatever TIF the caller passed. Manual
                // market orders keep theirs.
                InfoLog($"下單檢核-自動市價單轉單別 {tif} => IOC");
                tif = TimeInForce.IOC;
            }

            // Price and TriggerPrice start equal to the original values. OriginalPtype,
            // OrigOrderPrice, OrigOrderTriggerPrice and OrigOrderQty are separate fields that keep
            // the request as received.
            MasterOrder ms = new MasterOrder();
            ms.IsAutoOrder = isAutoOrder;
            ms.OrderGroupName = orderGroupName;
            ms.TradeID = tradeID;
            ms.OrderID = orderId;
            ms.Account = account;
            ms.Exchange = exch;
            ms.OrderSetting = orderSetting;
            ms.DoWash = doWash;
            ms.DoAllowance = doAllowance;
            ms.MC_SymbolName = symbol;
            ms.Setting = setting;
            ms.Action = action;
            ms.Ptype = ptype;
            ms.OriginalPtype = ptype;
            ms.Etype = etype;
            ms.Tif = tif;
            ms.OrigOrderPrice = price;
            ms.OrigOrderTriggerPrice = triggerPrice;
            ms.OrderSymbolInfos = orderSymbolInfos;
            ms.SettingType = atype;
            ms.AccountInfos = accountInfos;
            ms.Price = price;
            ms.TriggerPrice = triggerPrice;
            ms.IsGroupSymbol = isGroupSymbol;
            ms.IsAccountGroup = isAccountGroup;
            ms.Quantity = trueQuantity;
            ms.OrigOrderQty = quantity;
            //add log events
            ms.InfoLog += InfoLog;
            // Routes the master order's log events to this class's loggers.
            ms.WarningLog += WarningLog;
            ms.ErrorLog += ErrorLog;
            ms.OrderGenerateTime = DateTime.Now;
            // Allowance on a market order is rejected when bGetMarketPri is false, because no
            // market price was supplied with the order.
            if (ms.DoAllowance && ms.OriginalPtype == OrderPType.Market && !bGetMarketPri)
            {
                string info1 = $"委託失敗-委託讓價未取得報價";
                WarningLog(info1);
                OnOrderReply?.Invoke(MasterOrderState.Null, orderId, "", price, triggerPrice, info1);
                return false;
            }
            // GetTrueOrderCount runs on the fully populated MasterOrder, so this check has to stay
            // after all fields are set.
            if (ms.GetTrueOrderCount() <= 0)
            {
                string info1 = $"下單失敗-實際總委託數量為0";
                WarningLog(info1);
                OnOrderReply?.Invoke(MasterOrderState.Null, orderId, "", price, triggerPrice, info1);
                return false;
            }
            //策略上/下架判斷
            if (_globalData.StrategyPermissions)
            {
                // Strategy items are looked up by "symbol_strategyName", for example "ABC_S1". The
                // lock stays held while the replies for an off-shelf strategy are raised.
                lock (_strategyItems.Lock)
                {
                    if (_strategyItems.TryGetValue($"{symbol}_{fenviviaSignalStrategyName}", out StrategyItem stratetyitem))
                    {
                        ms.LinkedStrategyName = stratetyitem.StrategyName; //下單緊偶連結的策略名稱
                        // An off-shelf strategy flags the order and forces washing. A market order
                        // is either closed as a simulated full fill at bMarketPri for the
                        // requested count, or reported with MasterOrderState.Null when no quote
                        // was supplied. Other price types are left to the wash process.
                        if (!stratetyitem.IsOnShelves)
                        {
                            ms.IsStrategyOffShelves = true;
                            ms.DoWash = true;
                            if (ptype == OrderPType.Market)
                            {
                                if (bGetMarketPri)
                                {
                                    InfoLog($"策略商品:[{stratetyitem.StrategySymbol}]未上架 狀態={stratetyitem.StrategyState}");
                                    OnOrderReply?.Invoke(MasterOrderState.PreOrder, orderId, PRE_ORDER_ORDERNUMBER_FLAG, price, triggerPrice, $"下架模擬狀態成交");
                                    double dealPrice = bMarketPri;
                                    int dealQty = quantity;
                                    // The fill timestamp uses the HHmmssfff format, for example
                                    // 093015250.
                                    DealReplyData drd = DealReplyData.BuildDealbySingle(DateTime.Now.ToString("HHmmssfff"), dealPrice, dealQty);
                                    ms.State = MasterOrderState.DealAll;
                                    ms.DealedQty = dealQty;
                                    OnDealReply?.Invoke(ms, $"下架模擬狀態成交", drd, $"未上架自動結案,狀態={stratetyitem.StrategyStateDisplay}");
                                    // Both market branches remove the ID from _masterOrders if
                                    // present, and execution still continues to SendOrderStep_1
                                    // below.
                                    if (_masterOrders.ContainsKey(ms.OrderID))
                                        _masterOrders.Remove(ms.OrderID);
                                }
                                else
                                {
                                    InfoLog($"策略商品:[{stratetyitem.StrategySymbol}]未上架 狀態={stratetyitem.StrategyState}");
                                    OnOrderReply?.Invoke(MasterOrderState.Null, orderId, PRE_ORDER_ORDERNUMBER_FLAG, price, triggerPrice, $"自動下架取消處理");
                                    if (_masterOrders.ContainsKey(ms.OrderID))
                                        _masterOrders.Remove(ms.OrderID);
                                }
                            }
                            else
                            {
                                InfoLog($"策略商品:[{stratetyitem.StrategySymbol}]未上架 狀態={stratetyitem.StrategyState}|將送往洗價機模擬成交情形");
                            }
                        }
                    }
                }
            }
            InfoLog("下單程序開始：" + ms.ToString());
            //開始第一步
            SendOrderStep_1(ms);
            // true means the order entered the send pipeline, not that a broker acknowledged or
            // filled it.
            return true;
        }
        #endregion
    }
}
